/*
 * Adds StoneGolem behaviour. On clients, attack02 is allowed only while the local player is
 * attacking this golem. Starting attack02 applies an invincible buff and starts a coroutine. That
 * coroutine waits for the jump point in the animation, turns the golem toward the target and
 * slides it up to _chaseDistance toward the target. The owner then syncs the new position. A kill
 * stops that coroutine by name.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_StoneGolem : TorchAIStrategy
{
    public TorchCharacterController.SkillBuffContext _invincibleBuff;
    private Transform _currTarget;

    private Transform _guardEffect;
    public Transform _guardEffectPrefab;

    /// <summary>
    /// Caps how far the leap moves; a closer target is reached exactly.
    /// </summary>
    public float _chaseDistance = 5.0f;

    private const float _guardStartFrame = 1.2f;
    /// <summary>
    /// Times in seconds at play rate 1; they are divided by the animation play rate.
    /// </summary>
    private const float _specialLeapJumpStartFrame = 5.667f;
    private const float _specialLeapJumpEndFrame = 6.0f;

	public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
    {
        // condition triggered attack에 진입조건을 타겟이 직접 공격을 해야하는 상황으로 제한한다.
        if (!JDConfig.Instance.IsServerControl())
        {
            if (ctx.attackAnim.name == "attack02")
            {
                TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();
                if (null != pc &&
                    pc.IsAttackState() &&
                    pc.GetMainTarget() == transform)
                {
                    return true;
                }
                return false;
            }
        }
        return true;
    }

	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
    {
        base.NotifyKillStart(attacker, attackPos);

        // Stops the leap so a dying golem doesn't keep moving.
        StopCoroutine("GuardAndMoveToTargetInSpecialLeap");
    }

    public override void StartAttack(Transform target, TorchMobAIController.AttackContext ctx)
    {
        // search 패턴
        if (ctx.attackAnim.name != "attack02")   // probSwitch로 구분된게 아니라 단순히 이번 attackAnim이 무엇인가로 분기
        {
            return;
        }

        _currTarget = target;

        _aiController.ApplySkillBuffState(_invincibleBuff, true, true);
        // Started by its string name so NotifyKillStart can stop it by the same name.
        StartCoroutine("GuardAndMoveToTargetInSpecialLeap", ctx);
    }

    IEnumerator GuardAndMoveToTargetInSpecialLeap(TorchMobAIController.AttackContext ctx)
    {
        // Example: at play rate 1.5 the wait is 5.667 / 1.5, about 3.78 seconds.
        yield return new WaitForSeconds(_specialLeapJumpStartFrame / ctx.attackAnimPlayRate);
        if (null != _currTarget)
        {
            // 목표를 향해 회전
            Vector3 currTargetDir = _currTarget.position - transform.position;
            currTargetDir.y = 0.0f;
            // A 180 degree step is enough to reach any heading, so the golem turns fully at once.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(currTargetDir), 180.0f);

            // 이동
            float duration = 0.33300018f / ctx.attackAnimPlayRate;
            // Example: a target 8 units away with a chase distance of 5 gives a move of 5; a
            // target 3 away gives 3. The move direction is not flattened.
            float dist = Mathf.Min(_chaseDistance, (_currTarget.position - transform.position).magnitude);
            Vector3 dir = (_currTarget.position - transform.position).normalized;
            iTween.MoveTo(gameObject, iTween.Hash("position", transform.position + dir*dist,
                                                    "easeType", "linear",
                                                    "time", duration));
            yield return new WaitForSeconds(duration);
            // Only the owning client reports the final position, after the tween has had its full
            // duration.
            if (null != _aiController && _aiController.IsOwnedByLocalPC())
            {
                Network.Instance.SendSyncPosRotReq(_aiController.GetObjectId(), transform.position, transform.rotation, true);
            }
        }
    }
}
