/*
 * Pulls nearby player characters toward a mob every 0.2 seconds and, for one race, slides the mob
 * toward an assigned target each frame. StartPulling runs from Start and again from Recycle. It
 * sizes the shared _pullAttr from the local player's run speed and restarts the Process_PullPC
 * loop. That loop applies the attribute as a zero-damage hit to players farther than 1.5 units,
 * and snaps closer players onto the mob and attacks them.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_DesertHall : TorchAIStrategy
{
    public TorchCharacterController.HitStatusAttr	_pullAttr;
	public Transform	target;	

	float _pullInterval = 0.2f;
	public float move_speed = 5f;

    #region Unity built-in callbacks
    protected override void Start()
    {
        base.Start();

        StartPulling();
    }

    public override void Recycle()
    {
        StartPulling();
    }

    void StartPulling()
    {
        TorchPCLocalController targetController = ObjectManager.Instance.GetLocalPCController();
        if(null != targetController)
        {
            if(_aiController._objectType == TorchRaceContext.eRaceID.e_Desert_Hall_Krogoth)
            {
                // The distance is negative, so the push-back runs opposite to a normal knockback.
                // With runSpeed 6 it is -0.2 * 3 = -0.6 units over 0.2 s.
                _pullAttr.pushBackDist = -(_pullInterval) * (targetController._animContext.runSpeed / 2f);
                _pullAttr.pushBackDuration = _pullInterval;
            }
			else
			{
				// Every other race pulls harder: runSpeed 6 gives -0.2 * 5.1 = -1.02 units per
				// interval.
				_pullAttr.pushBackDist = -(_pullInterval) * (targetController._animContext.runSpeed - 0.9f);
                _pullAttr.pushBackDuration = _pullInterval;
			}
        }

        // Stopping the coroutine by name first keeps only one pull loop running when Recycle calls
        // this again.
        StopCoroutine("Process_PullPC");
        StartCoroutine("Process_PullPC");
    }

    protected override void Update()
    {
        base.Update();
		
		var script = transform.GetComponentInCache<TorchMobAIController>(true);
		
		if (target != null && _aiController._objectType == TorchRaceContext.eRaceID.e_Ruin_Hall_Thanatus_2 && script != null)
		{
			// The mob moves at most one step per frame and snaps onto the target when closer than
			// that, so it never overshoots. For example, move_speed 5 at 0.02 s per frame gives
			// 0.1 units.
			float step = move_speed * Time.deltaTime;
			Vector3 newPos = target.transform.position;
			Vector3 distance = newPos - transform.position;
			if (distance.magnitude < step)
			{
				transform.position =  newPos;
			}
			else
			{
				distance.Normalize();
				transform.position = (distance * step) + transform.position;
			}
		}
    }

    void LateUpdate()
    {
    }
    #endregion

    #region Coroutines
    IEnumerator Process_PullPC()
    {
        while(true)
        {
            // The loop ends once the mob's death is pending, and it stays stopped until Recycle
            // starts it again.
            if (_aiController.IsDeadReserved()) break;

            Collider[] colliders = Physics.OverlapSphere(transform.position, 10f, TorchCharacterController.charPCLayerMask);
            foreach (Collider col in colliders)
            {
                TorchCharacterController targetController = col.transform.GetComponent<TorchCharacterController>();
                if (null != targetController && !targetController.IsHitState())
                {
                    Vector3 targetDir = col.transform.position - transform.position;
                    // Height is ignored, and 2.25 is 1.5 squared, so the snap range is 1.5 units
                    // on the ground plane.
                    targetDir.y = 0.0f;
                    if (targetDir.sqrMagnitude < 2.25f)
                    {
                        // Inside that range the player is moved onto the mob and becomes its
                        // forced target for attack 0.
                        targetController.SetPositionForcely(transform.position);
                        _aiController.SetTargetForcely(col.transform);
                        _aiController.AttackTarget(0, false, 0f, false, -1f);
                    }
                    else
                    {
                        TorchPCLocalController targetPCController = targetController as TorchPCLocalController;
                        // Only a local player not under auto control gets the pull hit, aimed
                        // along the yaw from the mob to that player.
                        if (null != targetPCController && !targetPCController.IsAutoControl())
                        {
                            Quaternion srcRot = Quaternion.LookRotation(targetDir);
                            targetController.ProcessHit_Local
                            (
                                transform,
                                0, 0, 0,
                                TorchCharacterController.DamageType.Damage_None,
                                0,
                                _pullAttr,
                                false, false,
                                transform.position,
                                srcRot.eulerAngles.y
                            );
                        }
                    }
                }
            }
            
            yield return new WaitForSeconds(_pullInterval);
        }
    }
    #endregion
}
