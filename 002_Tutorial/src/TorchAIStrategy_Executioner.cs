/*
 * Pins a grabbed, stunned target to _grabRoot each frame, facing this mob, until a countdown ends,
 * then orders attack 0 unless the server is in control.
 */
using UnityEngine;

public class TorchAIStrategy_Executioner : TorchAIStrategy
{
	public	Transform	_grabRoot;
	public	float		_grabLinkEndTime = 1.8f;

	private	float		_grabRootLinkAccumTime;
	private	TorchCharacterController	_grabTargetController;

    public override void AttackHit_Local(TorchCharacterController targetController, uint skillIndex, uint comboIndex, uint hitDetectIndex, int damage, TorchCharacterController.HitStatusAttr applyAttr)
    {
        // 잡기
		if (targetController.GetCurrAttacker() == transform &&
			targetController.GetCharState() == TorchCharacterController.eCharState.e_Hit_Stunned)
        {
			_grabTargetController	= targetController;

			SetLinkToGrabRoot();

			// The link lasts until "attack02" reaches _grabLinkEndTime, e.g. 1.8 − 0.6 s already
			// played = 1.2 s; an animation already past that end gives zero and no link.
			_grabRootLinkAccumTime = Mathf.Max(0.0f,
												_grabLinkEndTime - GetComponent<Animation>()["attack02"].time);
        }
    }

	private void SetLinkToGrabRoot()
	{
		if (null == _grabTargetController || _grabTargetController.IsDeadReserved())
		{
			_grabTargetController	= null;			
			_grabRootLinkAccumTime	= 0.0f;
			
			return;
		}

		// Link to GrabRoot
		Vector3	attackerPos = _grabRoot.position;
		// Keeping the target's own height moves it only horizontally, and only if a floor is found
		// under that spot.
		attackerPos.y = _grabTargetController.transform.position.y;

		RaycastHit	hitInfo;
		if (UnityUtil.IsInFloor(attackerPos, out hitInfo))
		{
			_grabTargetController.transform.position = attackerPos;

			// Look at me!
			Vector3	toLookAt = transform.position - _grabTargetController.transform.position;
			// Flattening keeps the target upright while it turns toward the mob.
			toLookAt.y = 0.0f;

			_grabTargetController.transform.rotation = Quaternion.LookRotation(toLookAt);
		}
	}

	private void LateUpdate()
	{
		if (_grabRootLinkAccumTime > 0.0f)
		{
			// set link to grab root
			SetLinkToGrabRoot();

			_grabRootLinkAccumTime -= Time.deltaTime;
			// The countdown is negative on one frame only, since the next frame takes the else
			// branch and clears the grab.
			if (_grabRootLinkAccumTime < 0.0f && false == JDConfig.Instance.IsServerControl())
			{
				_aiController.AttackTarget(0);
			}
		}
		else
		{
			_grabRootLinkAccumTime	= 0.0f;
			_grabTargetController	= null;	
		}	
	}
}
