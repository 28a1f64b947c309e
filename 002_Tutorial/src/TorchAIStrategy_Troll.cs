/*
 * Adds animation events so that configured points in attack clips chain into follow-up attacks. In
 * single-normal mode, IsAttackable switches the troll to a rage pattern built on the attack04 dash
 * once its health falls below a ratio. StartAttack arms a dash check, and LateUpdate casts a ray
 * ahead during the dash; after 1.23 seconds, a hit shakes the camera and starts attack 5.
 * EndAttack disarms the check.
 */
using System;
using UnityEngine;

public class TorchAIStrategy_Troll : TorchAIStrategy
{
  // analyze data
  [Serializable]
  public class AttackTransitContext
  {
    public AnimationClip _anim;
    public float _transitTime;
    public int _attackIndex;
    public float _blendTime;
  }
  /// <summary>
  /// Each entry gives one event on its clip, at its time, that calls AttackTransit with the entry's
  /// array index.
  /// </summary>
  public AttackTransitContext[] _atkTransitContexts;

  // for dash
  private float _dashAttackStartTime = 1.23f;
  /// <summary>
  /// Length of the forward ray used during the dash.
  /// </summary>
  private float _collsionCheckDist = 2.5f;
  /// <summary>
  /// Mask of the background-object, vertical-collision and dynamic-obstacle layers the dash ray can
  /// hit.
  /// </summary>
  private int _collisionCheckLayerMask = TorchCharacterController.bgObjLayerMask |
                                         TorchCharacterController.bgVerticalCollisionLayerMask |
                                         TorchCharacterController.bgDynamicObstacleLayerMask;
  /// <summary>
  /// Time since attack04_start began; it grows only while _dashAttacking is true.
  /// </summary>
  private float _currDashAttackTime;
  private bool _dashAttacking;

  // for rage
  public float _rageHPRatio = 0.35f; 

  // ==================================================================================
  // life cycle
  // ==================================================================================
  protected override void Start()
  {
    base.Start();

    // i has to follow the array order, because AttackTransit uses the event's int parameter as the
    // index.
    int i = 0;
    foreach (AttackTransitContext ctx in _atkTransitContexts)
    {
      AnimationEvent evt = new AnimationEvent();
      evt.functionName = "AttackTransit";
      evt.time = ctx._transitTime;
      evt.intParameter = i;

      // Looks for an event with the same name, index and time, so a later Start on the same clip
      // does not add a second event that would call AttackTransit twice.
      bool exists = false;
      foreach (AnimationEvent e in ctx._anim.events)
        if (e.functionName == evt.functionName && e.intParameter == i && Mathf.Approximately(e.time, evt.time))
          exists = true;
      if (!exists)
        ctx._anim.AddEvent(evt);
      i++;
    }
  }

  /// <summary>
  /// Called by the clip events, so index must be a valid position in _atkTransitContexts.
  /// </summary>
  private void AttackTransit(int index)
  {
    AttackTransitContext ctx = _atkTransitContexts[index];
    _aiController.AttackTarget((uint)ctx._attackIndex, false, 0, false, ctx._blendTime);
  }

  public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
  {
    if (JDConfig.Instance.IsSingleNormal() == true)
    {
      // The float casts avoid integer division; for example, 30 of 100 HP gives 0.3, which is
      // below the default 0.35 and turns on rage.
      float hpRatio = (float)_aiController._currHP / (float)_aiController._MaxHP;
      if (hpRatio < _rageHPRatio)
      {
        // While in rage, every call writes a faster decision interval and sets all attack
        // probability to special attacks.
        _aiController.aiContext.decisionInterval = 0.3f;
        _aiController.aiContext.prob_NormalAttack = 0.0f;
        _aiController.aiContext.prob_SpecialAttack = 1.0f;

        // In rage only attack04_start is allowed, plus attack04_end while attack04_start is the
        // current attack.
        if (ctx.attackAnim.name == "attack04_start")
          return true;

        else if ((_aiController.GetCurrentAttackAnimName() == "attack04_start") &&
                 (ctx.attackAnim.name == "attack04_end"))
          return true;

        return false;
      }
      else
      {
        // Above the ratio, both dash animations are excluded.
        return ((ctx.attackAnim.name != "attack04_start") &&
                (ctx.attackAnim.name != "attack04_end"));
      }
    }
    else // torch, single torch
    {
      // In other modes every attack except attack04_end is allowed.
      return (ctx.attackAnim.name != "attack04_end");
    }
  }

  public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
  {
    // The facing lock is cleared at the start of each attack; only attack04_end sets it again.
    _aiController.aiContext._doNotFaceMainTarget = false;

    if (JDConfig.Instance.IsSingleNormal() == false)
      return;

    // Each dash start resets the timer, so the 1.23 second delay counts from this point.
    if (ctx.attackAnim.name == "attack04_start")
    {
      _dashAttacking = true;
      _currDashAttackTime = 0.0f;
    }
    else
    {
      _dashAttacking = false;
      if (ctx.attackAnim.name == "attack04_end")
      {
        _aiController.aiContext._doNotFaceMainTarget = true;
        Transform localPC = ObjectManager.Instance.GetLocalPC();

        // The position and rotation are sent only under server control and only by the client that
        // owns this mob.
        if (JDConfig.Instance.IsServerControl() == true &&
            _aiController.IsOwnedByLocalPC() == true)
        {
          Network.Instance.SendSyncPosRotReq(
            _aiController.GetObjectId(),
            transform.position, transform.rotation, false);
        }
      }
    }
  }

  public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
  {
    // Any attack end turns off the dash ray check.
    _dashAttacking = false;
  }

  private void LateUpdate()
  {
    if (_dashAttacking)
    {
      RaycastHit hit;
      // The ray is skipped for the first 1.23 seconds of the dash; after that, a hit within 2.5
      // units shakes the camera and starts attack 5.
      if ((_currDashAttackTime > _dashAttackStartTime) &&
         Physics.Raycast(transform.position, transform.forward, out hit, _collsionCheckDist, _collisionCheckLayerMask))
      {
        _camController.AddCamShake_iTweenPath("EmberJump", 0.7f, 0, true);
        _aiController.AttackTarget(5, false, 0, false, -1f);
      }
      _currDashAttackTime += Time.deltaTime;
    }
  }
}
