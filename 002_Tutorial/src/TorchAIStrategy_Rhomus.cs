/*
 * Handles a grab and a combo follow-up. When this mob's hit leaves the target stunned, LateUpdate
 * holds the target at _grabRoot, facing this mob, until attack02 reaches _grabLinkEndTime; it then
 * starts the attack at index 1 unless the server controls the mob. A skill 0 hit on a target that
 * isn't stunned sets a combo flag instead, and the same attack starts every frame the controller
 * is cancelable. StartAttack clears that flag.
 */
using UnityEngine;

public class TorchAIStrategy_Rhomus : TorchAIStrategy
{
	//! members >>> ==============================================================================
	public Transform _grabRoot = null;
	/// <summary>
	/// Seconds into attack02 at which the hold ends.
	/// </summary>
	public float _grabLinkEndTime = 1.8f;

	float _grabRootLinkAccumTime = 0.0f;
	TorchCharacterController _grabTargetController = null;
	
	bool _hitByComboAttack = false;
	//! members <<< ==============================================================================
	
	//! methods >>> ==============================================================================
	public override void AttackHit_Local (TorchCharacterController targetController, uint skillIndex, uint comboIndex, uint hitDetectIndex, int damage, TorchCharacterController.HitStatusAttr applyAttr)
	{
		if(targetController.GetCurrAttacker() == this.transform)
		{
			if(targetController.GetCharState() == TorchCharacterController.eCharState.e_Hit_Stunned)
			{				
				_grabTargetController = targetController;
				SetLinkToGrabRoot();
				
				// Remaining hold time; e.g. with the default 1.8 and attack02 at 0.5 seconds, the
				// hold lasts 1.3 seconds, never below 0.
				_grabRootLinkAccumTime = Mathf.Max(0.0f, _grabLinkEndTime - GetComponent<Animation>()["attack02"].time);
			}
			else if(skillIndex == 0)
			{
				_hitByComboAttack = true;
			}
		}
	}

	public override void StartAttack (Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		_hitByComboAttack = false;
	}

	void SetLinkToGrabRoot()
	{
		// A missing or dead-reserved target ends the hold at once.
		if(null == _grabTargetController || _grabTargetController.IsDeadReserved())
		{
			_grabTargetController = null;
			_grabRootLinkAccumTime = 0.0f;
			return;
		}
		
		Vector3 linkPos = _grabRoot.position;
		// Keeps the target's own height; the target moves only if UnityUtil.IsInFloor accepts the
		// spot, otherwise it stays put this frame.
		linkPos.y = _grabTargetController.transform.position.y;
		
		RaycastHit hitInfo;
		if(UnityUtil.IsInFloor(linkPos, out hitInfo))
		{
			_grabTargetController.transform.position = linkPos;
			
			Vector3 pcDir = transform.position - _grabTargetController.transform.position;
			pcDir.y = 0.0f;
			// Turns the held target to face this mob on the horizontal plane.
			_grabTargetController.transform.rotation = Quaternion.LookRotation(pcDir);
		}		
	}
	
	void LateUpdate()
	{
		if(_grabRootLinkAccumTime > Mathf.Epsilon)
		{
			SetLinkToGrabRoot();
			_grabRootLinkAccumTime -= Time.deltaTime;
			
			// Fires on the frame the timer first goes below zero; the next frame takes the else
			// branch and clears the grab.
			if(_grabRootLinkAccumTime < 0.0f && !JDConfig.Instance.IsServerControl())
			{
				_aiController.AttackTarget(1, false, 0.0f, false, 0.1f);
			}
		}
		else
		{
			_grabRootLinkAccumTime = 0.0f;
			_grabTargetController = null;
		}
		
		// Only StartAttack clears the combo flag, so this fires each frame the controller is
		// cancelable until the next attack starts.
		if(null != _aiController && _aiController.IsCancelableState() && _hitByComboAttack)		_aiController.AttackTarget(1, false, 0.0f, false, 0.1f);
	}
	//! methods <<< ==============================================================================
}
