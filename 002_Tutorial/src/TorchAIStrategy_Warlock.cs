/*
 * Steers the warlock's attack2 beam. StartAttack cancels any earlier tracking, turns at most 60
 * degrees toward the target, and starts a coroutine. The coroutine waits until the first
 * projectile detector spawns, holds its heading for 0.6 seconds, and then turns toward the target
 * each frame until the animation ends. If the local player owns the mob, it then sends the final
 * position and rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TorchAIStrategy_Warlock : TorchAIStrategy
{
  /// <summary>
  /// Target kept for the coroutine, which reads its position every frame.
  /// </summary>
  private Transform _currTarget;
  /// <summary>
  /// Turn speed in degrees per second.
  /// </summary>
  public float _specialBeamAngularSpeed = 30;
  /// <summary>
  /// Set to 0.67 for any target that is not a warrior, so 30 becomes about 20 degrees per second.
  /// </summary>
  private float _angularSpeedRatio = 1.0f;

  // ==================================================================================
  // life cycle
  // ==================================================================================
  protected override void Start()
  {
    base.Start();
  }

  public override void StartAttack(Transform target, TorchMobAIController.AttackContext ctx)
  {
    if (ctx.attackAnim.name != "attack2")
      return;

    // Stops a beam still tracking from an earlier cast, along with any other coroutine on this
    // component.
    StopAllCoroutines();
    _currTarget = target;

    TorchCharacterController targetController = _currTarget.GetComponent<TorchCharacterController>();
    if (null != targetController)
    {
      if (targetController._objectType != TorchRaceContext.eRaceID.e_Warrior)
        _angularSpeedRatio = 0.67f;
      else
        _angularSpeedRatio = 1.0f;
    }

    Vector3 currTargetDir = _currTarget.position - transform.position; currTargetDir.y = 0;
    // The rotation changes by at most 60 degrees in this single step.
    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(currTargetDir), 60.0f);

    StartCoroutine("RotateSpecialBeam", ctx);
  }

  IEnumerator RotateSpecialBeam(TorchMobAIController.AttackContext ctx)
  {
    // Dividing by the play rate turns the spawn time into real time; at play rate 2, a spawn time
    // of 1 gives a 0.5 second wait.
    float attackTime = ((float)(ctx.projDetectors[0].spawnTime) / ctx.attackAnimPlayRate);
    yield return new WaitForSeconds(attackTime);

    float animDuration = GetComponent<Animation>()[ctx.attackAnim.name].length / ctx.attackAnimPlayRate;
    float stayInTime = 0.6f;
    // The rest of the animation after the spawn; if this is zero or less, the loop does not run.
    float remainingTime = animDuration - attackTime;

    float accumTime = 0;
    while (accumTime < remainingTime)
    {
      // The heading stays fixed for the first 0.6 seconds after the spawn.
      if (accumTime > stayInTime)
      {
        Vector3 currTargetDir = _currTarget.position - transform.position; currTargetDir.y = 0;
        Quaternion targetRot = Quaternion.LookRotation(currTargetDir);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot,
          _angularSpeedRatio * _specialBeamAngularSpeed * Time.deltaTime);
      }
      yield return null;
      // Time is added after each frame's yield, so the loop runs until the real remaining time has
      // passed.
      accumTime += Time.deltaTime;
    }

    TorchMobAIController ai = transform.GetComponent<TorchMobAIController>();
    // The sync is sent only by the client that owns this mob.
    if ((null != ai) && (ai.IsOwnedByLocalPC() == true))
    {
      Network.Instance.SendSyncPosRotReq(ai.GetObjectId(),
                                          transform.position, transform.rotation, true);

    }
  }
}
