/*
 * Runs a goblin thief's two special moves. The "disappear" animation makes it invincible and hides
 * its HP bar, and when that animation ends the whole object is destroyed. Any other attack turns
 * the thief away from its target, probing left then right to avoid walls, and sets
 * _doNotFaceMainTarget. Under server control it also sends its position and rotation about every
 * 0.3 s. Ending or cancelling the attack clears the flag and stops the sends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TorchAIStrategy_GoblinThief : TorchAIStrategy {
    /// <summary>
    /// Reach of each wall probe; a direction counts as open when nothing on the vertical-collision
    /// or dynamic-obstacle layers is hit within this distance.
    /// </summary>
    public float _fleeDist = 12f;

    public override void StartAttack(Transform target, TorchMobAIController.AttackContext ctx) {
        if (ctx.attackAnim.name == "disappear") {
            // 사라지기
            _aiController.EnableInvincible(_aiController, true);
            _aiController.HideHPBar();
        }
        else {
            // 플레이어 반대편 방향으로 회전
            Transform confTarget = (null != target) ? target : ObjectManager.Instance.GetLocalPC();
            // Flattened direction away from the target, which falls back to the local player
            // character when null.
            Vector3 ignoreYDir = transform.position - confTarget.position;
            ignoreYDir.y = 0f;
            ignoreYDir.Normalize();

            int flag = TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;
            RaycastHit hit;

            // Rays start one unit above the feet; if straight away is blocked, left is tried, then
            // right, and if all three are blocked the thief still faces straight away.
            if (Physics.Raycast(transform.position + Vector3.up, ignoreYDir, out hit, _fleeDist, flag)) {
                Vector3 leftDir = Vector3.Cross(ignoreYDir, Vector3.up);
                leftDir.y = 0f;
                if (Physics.Raycast(transform.position + Vector3.up, leftDir, out hit, _fleeDist, flag)) {
                    Vector3 rightDir = -leftDir;
                    if (Physics.Raycast(transform.position + Vector3.up, rightDir, out hit, _fleeDist, flag)) {
                        transform.rotation = Quaternion.LookRotation(ignoreYDir);
                    }
                    else {
                        // Faces the right side, whose ray was clear.
                        transform.rotation = Quaternion.LookRotation(rightDir);
                    }
                }
                else {
                    transform.rotation = Quaternion.LookRotation(leftDir);
                }
            }
            else {
                transform.rotation = Quaternion.LookRotation(ignoreYDir);
            }

            _aiController.aiContext._doNotFaceMainTarget = true;
            StopCoroutine("Process_SendSyncPosRot");
            // The attack duration in real seconds is animation length over play rate.
            StartCoroutine("Process_SendSyncPosRot", ctx.attackAnim.length / ctx.attackAnimPlayRate);
        }
    }

    /// <summary>
    /// Sends after each 0.3 s wait, so a 1.0 s animation at play rate 2 gives a 0.5 s duration and
    /// two sends, at 0.3 s and 0.6 s.
    /// </summary>
    IEnumerator Process_SendSyncPosRot(float attackDuration) {
        float accumTime = 0f;
        while (accumTime < attackDuration) {
            yield return new WaitForSeconds(0.3f);
            accumTime += 0.3f;

            if (JDConfig.Instance.IsServerControl()) {
                Network.Instance.SendSyncPosRotReq(_aiController.GetObjectId(), transform.position, transform.rotation, false);
            }
        }
    }

    public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx) {
        if (ctx.attackAnim.name == "disappear") {
            // Nothing else is reset here because the whole object is destroyed.
            Destroy(transform.gameObject, 0f);
            return;
        }

        _aiController.aiContext._doNotFaceMainTarget = false;
        StopCoroutine("Process_SendSyncPosRot");
    }

    public override void CancelAttack(Transform currTarget) {
        _aiController.aiContext._doNotFaceMainTarget = false;
        StopCoroutine("Process_SendSyncPosRot");
    }
}
