/*
 * Makes a guardian's "attack04" leap onto the spot where its target stood when the attack began. A
 * coroutine shows a warning effect there for the rotation time, then slides the guardian to that
 * spot until the first hit detection. Under server control, when the local player owns it, the
 * coroutine then sends the final position and rotation. EndAttack stops the slide and removes any
 * warning still shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TorchAIStrategy_Guardian : TorchAIStrategy {
    public Transform _landImpactWarningEffect = null;
    private Vector3 _targetPos = Vector3.zero;
    private Transform _warningEffect = null;

    public override void StartAttack(Transform target, TorchMobAIController.AttackContext ctx) {
        if (ctx.attackAnim.name != "attack04") return;
        // The target is dereferenced here, so StartAttack needs a non-null target for attack04.
        _targetPos = target.position;

        StartCoroutine("Process_DelayLandImpact", ctx);
    }

    public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx) {
        if (ctx.attackAnim.name != "attack04") return;
        StopCoroutine("Process_DelayLandImpact");
        if (null != _warningEffect) {
            Destroy(_warningEffect.gameObject, 0f);
            _warningEffect = null;
        }
    }

    IEnumerator Process_DelayLandImpact(TorchMobAIController.AttackContext ctx) {
        Transform warningEffect = null;
        if (null != _landImpactWarningEffect) {
            warningEffect = Instantiate(_landImpactWarningEffect, _targetPos, transform.rotation) as Transform;
            _warningEffect = warningEffect;
        }

        float rotationTime = ctx.attackRotationTime / ctx.attackAnimPlayRate;
        yield return new WaitForSeconds(rotationTime);
        if (null != warningEffect) {
            Destroy(warningEffect.gameObject, 0f);
        }

        // remaining time만큼 effect를 향해 서서히 움직임
        float animDuration = ctx.hitDetects[0].detectTime / ctx.attackAnimPlayRate;
        // Example at play rate 1: rotation time 0.5 and first hit detection at 1.1 give a 0.6 s
        // slide; if the detection is not later than the rotation time the loop does not run and
        // the guardian does not move.
        float remainingTime = animDuration - rotationTime;

        float accumTime = 0f;
        Vector3 initialPos = transform.position;
        while (accumTime < remainingTime) {
            yield return 0;
            accumTime += Time.deltaTime;

            // Lerp clamps its fraction at 1, so the last frame lands exactly on _targetPos even
            // when accumTime overshoots.
            _aiController.SetPositionForcely(Vector3.Lerp(initialPos, _targetPos, accumTime / remainingTime), false, false);
        }

        if (JDConfig.Instance.IsServerControl()) {
            TorchMobAIController ai = transform.GetComponent<TorchMobAIController>();
            if (null != ai && ai.IsOwnedByLocalPC()) {
                Network.Instance.SendSyncPosRotReq(ai.GetObjectId(), transform.position, transform.rotation, true);
            }
        }
    }
}
