/*
 * Switches the worm between surfaced and ground chasing. When the disappear attack ends, the chase
 * mode swaps the idle and run clips, sets the run speed, adds a chase effect, hides the HP bar and
 * makes the worm invincible. While it chases, only attack02 can be chosen. LateUpdate, client
 * only, times the chase and, once the worm is within 1 unit or 5 seconds have passed, starts
 * attack index 2; when attack02 starts, the chase ends. A hit from skill 2 moves the worm onto its
 * target and restarts the idle effect's particles.
 */
using System.Collections.Generic;
using UnityEngine;

public class TorchAIStrategy_Worm : TorchAIStrategy
{
  /// <summary>
  /// Effect shown while the worm is surfaced and hidden while it chases.
  /// </summary>
  public Transform _wormIdleEffect;
  public AnimationClip _groundIdleAnim;
  public AnimationClip _groundMoveAnim;
  public Transform _groundChasePrefab;
  /// <summary>
  /// Chase effect created as a child when a chase begins and destroyed when the chase ends.
  /// </summary>
  private Transform _groundChaseInst;
  /// <summary>
  /// Chase time in seconds; it is reset on every switch.
  /// </summary>
  private float _accumGroundChaseTime;

  /// <summary>
  /// The surfaced idle and run clips, saved at Start so they can be put back when a chase ends.
  /// </summary>
  private AnimationClip _normalIdleAnim;
  private AnimationClip _normalMoveAnim;

  /// <summary>
  /// Chase flag that decides what IsAttackable allows and whether LateUpdate acts.
  /// </summary>
  private bool _isGroundChasing;
  public float _groundChaseSpeed = 9.0f;
  public float _maxGroundChaseTime = 5.0f;

  // ==================================================================================
  // life cycle
  // ==================================================================================
  protected override void Start()
  {
    base.Start();
    _normalIdleAnim = _aiController._animContext.idleAnim;
    _normalMoveAnim = _aiController._animContext.runAnim;
  }

  public override void Recycle()
  { }

  /// <summary>
  /// attack02 is allowed only while chasing, and every other attack only while surfaced.
  /// </summary>
  public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
  {
    // server only interest to attack02
    if (ctx.attackAnim.name == "attack02")
    {
      return _isGroundChasing;
    }
    else
    {
      return (!_isGroundChasing);
    }
  }

  public override void SpawnEnd()
  {
    if (null != _wormIdleEffect)
    {
      _wormIdleEffect.gameObject.SetActiveRecursively(true);
    }
  }

  private void SetGroundChaseContext(bool isGroundChase)
  {
    _isGroundChasing = isGroundChase;

    // A surfaced worm gets run speed 0; only a chasing worm moves at _groundChaseSpeed.
    _aiController._animContext.runSpeed = _isGroundChasing ? _groundChaseSpeed : 0.0f;
    _aiController._animContext.idleAnim = _isGroundChasing ? _groundIdleAnim : _normalIdleAnim;
    _aiController._animContext.runAnim  = _isGroundChasing ? _groundMoveAnim : _normalMoveAnim;

    if (_isGroundChasing)
    {
      // The effect is placed 0.1 units above the worm and follows it as a child.
      _groundChaseInst = Instantiate(_groundChasePrefab, transform.position, transform.rotation) as Transform;
      _groundChaseInst.parent = transform;
      _groundChaseInst.localPosition = 0.1f * Vector3.up;

      _aiController.HideHPBar();
    }
    else
    {
      if (null != _groundChaseInst)
      {
        // Destroyed after a 0.4 second delay; the field is cleared at once.
        Destroy(_groundChaseInst.gameObject, 0.4f);
        _groundChaseInst = null;
      }
    }

    if (null != _wormIdleEffect)
    {
      _wormIdleEffect.gameObject.SetActiveRecursively(!isGroundChase);
    }

    // The worm is invincible only during a chase, and each switch restarts the timer.
    _aiController.EnableInvincible(_aiController, _isGroundChasing);
    _accumGroundChaseTime = 0;
  }

  public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
  {
    if (ctx.attackAnim.name == "attack02")
    {
      SetGroundChaseContext(false);
    }
  }

  public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
  {
    if (ctx.attackAnim.name == "disappear")
    {
      SetGroundChaseContext(true);
    }
  }

  public override void AttackHit_Local(TorchCharacterController targetController,
                                      uint skillIndex, uint comboIndex, uint hitDetectIndex,
                                      int damage, TorchCharacterController.HitStatusAttr applyAttr)
  {
    // For skill 2, the worm moves onto the hit target, and Clear then Play restarts every particle
    // system under the idle effect.
    if (skillIndex == 2)
    {
      _aiController.SetPositionForcely(targetController.transform.position, false, false);

      if (null != _wormIdleEffect)
      {
        ParticleSystem[] emitter = _wormIdleEffect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem em in emitter)
        {
          em.Clear();
          em.Play();
        }
      }
    }
  }

  private void LateUpdate()
  {
    // Under server control this method does nothing, so the chase is never ended from here.
    if (JDConfig.Instance.IsServerControl())
      return;

    Transform mainTarget = _aiController.GetMainTarget();
    if (_isGroundChasing && (null != mainTarget))
    {
      _accumGroundChaseTime += Time.deltaTime;

      Vector3 targetPos = _aiController.GetMainTarget().position;
      Vector3 diff = targetPos - transform.position; diff.y = 0;
      // A squared distance below 1.0 means within 1 unit on the ground plane; for example,
      // (0.6,0,0.6) gives 0.72, which counts as near.
      bool nearTarget = diff.sqrMagnitude < 1.0f;

      // When near, the worm moves onto the target first. Then attack index 2 starts, and it starts
      // again on every frame the condition still holds while the flag stays set.
      if ( nearTarget || (_accumGroundChaseTime >= _maxGroundChaseTime)) // reached to target or time out
      {
        if (nearTarget)
          _aiController.SetPositionForcely(targetPos, false, false);

        // auto-target high skill
        // targetting skill's cooltime is servie-disabled
        if (mainTarget == ObjectManager.Instance.GetLocalPC())
        {
          TorchPCLocalController localPC = mainTarget.GetComponent<TorchPCLocalController>();

          if ((null != localPC) && localPC.IsAutoControl())
          {
            // Uses the first equipped skill that has no cooldown left and is in the ultimate or
            // dealing group; the loop stops after it.
            foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> entry in localPC._skillList)
            {
              TorchPCSkillMgr.Skill skill = entry.Value;
              if ((skill._equiped == false) || (skill._currCoolTime > Mathf.Epsilon))
                continue;

              if (skill._levelData.SkillGroup != (int)GameCommonController.SkillGroup.GROUP_ULTIMATE &&
                  skill._levelData.SkillGroup != (int)GameCommonController.SkillGroup.GROUP_DEALING)
              {
                continue;
              }

              localPC.StartSkillAttack(skill._skillIndex);
              break;
            }
          }
        }
        // trigger attack-bump
        _aiController.AttackTarget(2, false, 0, true, -1f);
      }
    }
  }
}
