/*
 * Runs a mob that waits apart in phase 0 while other mobs fight, then lands near the local player
 * and moves to phase 1. Start keeps the mob's facing as an axis and sets the minimum target
 * distance to 100. Under server control it jumps straight to phase 1; otherwise it starts phase 0
 * and a coroutine that polls the object table until few enough other live mobs remain. During
 * phase 0, IsAttackable allows attacks by where the target lies along the axis. The coroutine
 * chooses a landing point that LateUpdate holds the mob on during the transit to phase 1, and
 * EndPhaseTrans clears the facing lock and invincibility that the coroutine set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TorchAIStrategy_TribeHunter : TorchAIStrategy
{
  /// <summary>
  /// Upper bound on other live mobs: the coroutine ends its wait once the count falls to this value
  /// or below.
  /// </summary>
  private int _remainingMobCount;
  /// <summary>
  /// Holds the value Start replaced with 100; the coroutine puts it back before phase 1 begins.
  /// </summary>
  private float _originalMinDistToTarget;
  
  /// <summary>
  /// Axis set from the mob's forward at Start and Recycle; IsAttackable measures the target along
  /// it and StartAttack turns along plus or minus it.
  /// </summary>
  private Vector3 _projNormalDir = Vector3.forward;
  private Vector3 _projectedVec = Vector3.forward;
  /// <summary>
  /// Least distance along the axis for the run attacks; other attacks in phase 0 use this plus 1.5,
  /// which gives 5.0.
  /// </summary>
  private float _projDistThreshold = 3.5f;

  /// <summary>
  /// Point picked by the coroutine; LateUpdate forces the mob onto it every frame of the transit to
  /// phase 1.
  /// </summary>
  private Vector3 _landingPos = Vector3.zero;

  // ==================================================================================
  // life cycle
  // ==================================================================================
  public TorchAIStrategy_TribeHunter() { }

  public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
  {
    // Under server control no attack is filtered here.
    if (JDConfig.Instance.IsServerControl() == true)
      return true;

    if (_aiController.aiContext._currPhaseIndex == 0)
    {
      Vector3 normalDir = _aiController.GetMainTargetDir(); normalDir.y = 0;
      // Keeps only the part of the flattened target direction along the axis; with direction
      // (2,0,5) and axis (0,0,1) the result is (0,0,5) with squared length 25.
      _projectedVec = Vector3.Project(normalDir, _projNormalDir);
      float sqrProjDist = _projectedVec.sqrMagnitude;

      if (ctx.attackAnim.name == "run_6m" || ctx.attackAnim.name == "run_6m_02")
      {
        float projDot = Vector3.Dot(_projectedVec, _projNormalDir);
        // Squared lengths are compared to avoid a square root: 3.5 becomes 12.25, so the example's
        // 25 passes.
        if ((sqrProjDist >= _projDistThreshold * _projDistThreshold))
        {
          // The sign of the dot product picks the side: run_6m only for a target ahead on the
          // axis, run_6m_02 only for one behind, matching the turn StartAttack makes.
          if (ctx.attackAnim.name == "run_6m")
            return projDot > 0;
          else
            return projDot < 0;
        }
        else
        {
          // A target closer than 3.5 along the axis rules out both run attacks.
          return false;
        }
      }
      else
      {
        float maxProjectedDist = _projDistThreshold + 1.5f;
        // Any other attack needs less than 5.0 along the axis, so a squared length under 25.
        return sqrProjDist < maxProjectedDist * maxProjectedDist;
      }
    }
    else if (_aiController.aiContext._currPhaseIndex == -1)
    {
      // In phase -1 only the three named attack animations are allowed.
      if ((ctx.attackAnim.name == "attack01" ||
        ctx.attackAnim.name == "attack02" ||
        ctx.attackAnim.name == "attack03"))
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    else
    {
      return true;
    }
  }

  /// <summary>
  /// Turns the mob to face along the axis for run_6m and against it for run_6m_02, the same side
  /// IsAttackable checked.
  /// </summary>
  public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
  {
    if (ctx.attackAnim.name == "run_6m")
    {
      transform.rotation = Quaternion.LookRotation(_projNormalDir);
    }
    else if (ctx.attackAnim.name == "run_6m_02")
    {
      transform.rotation = Quaternion.LookRotation(-_projNormalDir);
    }
  }

  public override void Recycle()
  {
    _projNormalDir = transform.forward;
  }

  public override void EndPhaseTrans()
  {
    _aiController.aiContext._doNotFaceMainTarget = false;
    _aiController.EnableInvincible(_aiController, false);
  }

  protected override void Start()
  {
    base.Start();
    _projNormalDir = transform.forward;

    // Only spawn type 0 goes on, so every other spawn type skips the wait and the landing.
    if (_aiController.aiContext._currSpawnType != 0)
      return;

    TorchMobAIController.SpawnType spawnCtx = _aiController.aiContext._spawnTypes[_aiController.aiContext._currSpawnType];
    if (spawnCtx != null)
    {
      // The end-case argument of state 0 is truncated to an int; for example, 2.0 means the wait
      // ends at two or fewer other mobs.
      _remainingMobCount = (int)spawnCtx._states[0]._endCaseArg;
    }

    _originalMinDistToTarget = _aiController.aiContext._customMinDistToTarget;
    // The minimum distance is raised to 100 while the mob waits; the coroutine restores the saved
    // value.
    _aiController.aiContext._customMinDistToTarget = 100;

    if (_aiController.IsDeadReserved() == true)
      return;

    if (JDConfig.Instance.IsServerControl() == true)
    {
      // Under server control the phase is set directly, with no transit and no coroutine.
      _aiController.aiContext._currPhaseIndex = 1;
    }
    else
    {
      _aiController.StartPhaseTransit(0, -1f);
      // The coroutine is started by its name as a string, so renaming the method would stop it
      // from starting with no build error.
      StartCoroutine("Process_CheckPhaseTransit");
    }
  }

  public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex,
                                        TorchCharacterController.DamageType damageType,
                                        int damage, TorchCharacterController.HitStatusAttr applyAttr,
                                        bool isProjectile, bool isCritical,
                                        Vector3 skillStartPos, float skillStartRotY)
  {
    // Returns false during phase 0 and true in every other phase.
    if (_aiController.aiContext._currPhaseIndex == 0)
      return false;

    return true;
  }

  // ==================================================================================
  // custom
  // ==================================================================================
  IEnumerator Process_CheckPhaseTransit()
  {
    // Waits 5 seconds before the first count, then checks once every second.
    yield return new WaitForSeconds(5.0f);
    while (true)
    {
      int mobCount = 0;
      // Counts other live mob controllers, but skips mobs of this same object type still in phase
      // 0. With a threshold of 2, three counted mobs keep the loop waiting and two end it.
      foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable())
      {
        Transform mob = entry.Value as Transform;
        if ((null == mob) || (mob == transform)) continue;

        TorchMobAIController mobController = mob.GetComponent<TorchMobAIController>();
        if ((null != mobController) && (mobController.IsDeadReserved() == false))
        {
          if ((mobController.GetObjectType() == _aiController.GetObjectType()) && (mobController.aiContext._currPhaseIndex == 0))
            continue;

          mobCount++;
        }
      }
      if (mobCount <= _remainingMobCount)
        break;

      yield return new WaitForSeconds(1.0f);
    }

    // A mob that died during the wait stops here without landing.
    if (_aiController.IsDeadReserved() == true)
      yield break;

    // rotates monster in the direction of local pc
    Vector3 targetDir = ObjectManager.Instance.GetLocalPC().position - transform.position; targetDir.y = 0;
    transform.rotation = Quaternion.LookRotation(targetDir);

    // ray cast to ground & monster aims localpc
    Vector3 targetPos = transform.position +
                        Mathf.Max(11.0f, targetDir.magnitude) * transform.forward;

    RaycastHit hit;
    // Casts down from 5 units above the aim point, over 30 units, against the background mask; a
    // hit moves the mob onto the ground there.
    if (Physics.Raycast(targetPos + 5.0f * Vector3.up, Vector3.down, out hit, 30.0f, TorchCharacterController.bgLayerMask))
    {
      Vector3 pos = targetPos;
      pos.y = hit.point.y;

      _landingPos = hit.point;
      _aiController.SetPositionForcely(hit.point, false, false);
    }
    else
    {
      // When the cast misses, the mob is not moved now, but LateUpdate will hold it at the
      // player's position during the transit.
      _landingPos = ObjectManager.Instance.GetLocalPC().position;
    }

    // These settings are restored or set before StartPhaseTransit(1), so the transit begins with
    // the facing lock on and the mob invincible.
    _aiController.aiContext._customMinDistToTarget = _originalMinDistToTarget;
    _aiController.aiContext._doNotFaceMainTarget = true;
    _aiController.EnableInvincible(_aiController, true);
    _aiController.StartPhaseTransit(1, -1f);
  }

  private void LateUpdate()
  {
    // Runs after other updates each frame and keeps the mob at the landing point for the whole of
    // the phase 1 transit.
    if ((_aiController.aiState == TorchMobAIController.AIState.PhaseTrans) &&
        (_aiController.aiContext._currPhaseIndex == 1))
    {
      _aiController.SetPositionForcely(_landingPos, false, false);
    }
  }
}
