/*
 * Adds ShelobQueen behaviour. A grab attack is allowed only when no background obstacle lies
 * between the queen and her main target. A "grabbed_shelob" stun hit holds the victim at _grabRoot
 * for a fixed time. LateUpdate re-applies that hold each frame until the time runs out.
 */
using UnityEngine;

public class TorchAIStrategy_ShelobQueen : TorchAIStrategy
{
    public Transform _grabRoot;      
    public float _grabRootLinkDuration = 1.06f;  // animation attack_11 duration
    private float _grabRootLinkAccumTime;
    private TorchCharacterController _grabTargetController;

    /// <summary>
    /// Only obstacles nearer than this distance block the grab.
    /// </summary>
    private float _grabCollisionCheckDist = 6.5f;
	
    public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
    {
        bool isGrab = ctx.attackAnim.name == "skill_grab";
        if (isGrab)
        {
            // The direction is flattened so the ray runs level, from 0.5 units above the queen's
            // position.
            Vector3 toTargetDir = _aiController.GetMainTarget().position - transform.position;
            toTargetDir.y = 0.0f;

            int layerMask = TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;
            RaycastHit hitInfo;
            if (Physics.Raycast(transform.position + 0.5f * Vector3.up, toTargetDir.normalized, out hitInfo, _grabCollisionCheckDist, layerMask))
            {
                return false;
            }
            return true;
        }

        return true;
    }

    public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
    {
        if (ctx.attackAnim.name == "skill_crazy")
        {
            // 광폭 공격 시 일단 PERF entity를 활용해본다. 
            ctx.projDetectors[0].parent = currTarget;
        }
    }

    public override void AttackHit_Local(TorchCharacterController targetController, uint skillIndex, uint comboIndex, uint hitDetectIndex, int damage, TorchCharacterController.HitStatusAttr applyAttr)
    {
        if (targetController._charState == TorchCharacterController.eCharState.e_Hit_Stunned &&
            applyAttr.customStunAnimName == "grabbed_shelob")
        {
            _grabTargetController = targetController;
            SetLinkToGrabRoot();

            // Starts the hold timer. Example: 1.06 seconds at 60 frames per second gives about 64
            // re-links.
            _grabRootLinkAccumTime = _grabRootLinkDuration;
        }
    }

    private void SetLinkToGrabRoot()
    {
        // A missing or dying victim ends the hold at once.
        if (null == _grabTargetController || _grabTargetController.IsDeadReserved())
        {
            _grabTargetController = null;
            _grabRootLinkAccumTime = 0.0f;
            return;
        }

        Vector3 grabTargetPos = _grabRoot.position;
        // The victim keeps its own height; only its horizontal position follows the grab root.
        grabTargetPos.y = _grabTargetController.transform.position.y;
        
        RaycastHit hitInfo;
        // The victim is moved only if the spot is on the floor; otherwise it stays where it is
        // that frame.
        if (UnityUtil.IsInFloor(grabTargetPos, out hitInfo ))
        {
            _grabTargetController.transform.position = grabTargetPos;

            // The victim is turned to face the queen on the horizontal plane.
            Vector3 targetRotDir = transform.position - _grabTargetController.transform.position;
            targetRotDir.y = 0.0f;
            _grabTargetController.transform.rotation = Quaternion.LookRotation(targetRotDir);
        }
    }

    void LateUpdate()
    {
        if (_grabRootLinkAccumTime > 0.0f)
        {
            SetLinkToGrabRoot();
            _grabRootLinkAccumTime -= Time.deltaTime;
        }
        else
        {
            // Clamps the timer to zero so it never stays negative.
            _grabRootLinkAccumTime = 0.0f;
        }
    }
}
