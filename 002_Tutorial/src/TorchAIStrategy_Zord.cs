/*
 * Performs a leap attack on "attack03": the body's shadow and collider are off for the whole leap.
 * After the warning time it locks onto a point 1.5 units in front of the target and spawns the
 * warning effect there. At the impact time it restores shadow and collider and spawns the impact
 * effect. While locked, LateUpdate pins the transform to that point every frame, overriding any
 * other movement.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TorchAIStrategy_Zord : TorchAIStrategy
{
	public float					_groundImpactWarningTime;
	public float					_groundImpactTime;
	public Transform				_groundImpactWarningEffect;
	public Transform				_groundImpactEffect;

	private Vector3					_groundImpactPos = Vector3.zero;
	private bool					_isGroundImpactPosLocked;
	private float					_isGroundImpactWaitAccumTime;

	//--------------------------------------------
	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		if ("attack03" != ctx.attackAnim.name) return;

		StartCoroutine(Process_LandImpactAttack(currTarget, ctx));
	}

	//--------------------------------------
	IEnumerator Process_LandImpactAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		_aiController.EnableCharShadow(false);
		transform.GetComponent<Collider>().enabled = false;

		if (_groundImpactWarningTime > 0) yield return new WaitForSeconds(_groundImpactWarningTime);

		// Sampled once, so the target can still move away before the impact lands.
		_groundImpactPos = currTarget.position + 1.5f * currTarget.forward;
		_isGroundImpactPosLocked = true;
		_isGroundImpactWaitAccumTime = 0;

		if (null != _groundImpactWarningEffect)
			Instantiate(_groundImpactWarningEffect, _groundImpactPos, Quaternion.identity);

		// Impact time counts from attack start; warning 0.5 and impact 1.2 wait 0.7 more seconds.
		float waitTime = _groundImpactTime - _groundImpactWarningTime;
		if (waitTime > 0) yield return new WaitForSeconds(waitTime);

		_aiController.EnableCharShadow(true);
		transform.GetComponent<Collider>().enabled = true;

		if (null != _groundImpactEffect)
			Instantiate(_groundImpactEffect, _groundImpactPos, Quaternion.identity);

		_isGroundImpactPosLocked = false;
	}

	//--------------------------------------------
	void LateUpdate()
	{
		if (_isGroundImpactPosLocked)
			transform.position = _groundImpactPos;
	}

}
