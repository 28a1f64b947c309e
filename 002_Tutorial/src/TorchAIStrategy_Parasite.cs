/*
 * Turns attack02 into a burrow-and-emerge strike. The coroutine hides the shadow and disables the
 * collider, spawns a ground spike where the mob sinks after _disappearTime, then at
 * _emergeWarningTime locks the target's current position and shows a warning there. At _emergeTime
 * it restores the clip speed, collider and shadow and spawns a second spike at the locked spot.
 * While the position is locked, LateUpdate pins the mob to it. All three times count from the
 * attack start, so each wait subtracts the previous time; e.g. 0.5, 1.2 and 2.0 give waits of 0.5,
 * 0.7 and 0.8 seconds.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_Parasite : TorchAIStrategy
{
	//! members >>> ==============================================================================
	public Transform _groundSpikeEffect = null;
	public Transform _warningEffect = null;	
	public float _disappearTime = 0.0f;
	public float _emergeWarningTime = 0.0f;
	public float _emergeTime = 0.0f;

	
	bool _isEmergingPosLocked = false;
	Vector3 _emergingPos = Vector3.zero; 
	//! members <<< ==============================================================================
	
	//! methods >>> ==============================================================================
	static string att2AnimName = "attack02";
	public override void StartAttack (Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		// Every attack other than attack02 keeps the base behaviour.
		if(ctx.attackAnim.name != att2AnimName)		return;
		
		StartCoroutine(Process_Attack(currTarget, ctx));
	}
	
	IEnumerator Process_Attack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		_aiController.EnableCharShadow(false);
		GetComponent<Collider>().enabled = false;
		
		if(_disappearTime > 0.0f)		yield return new WaitForSeconds(_disappearTime);
		
        if(null != _groundSpikeEffect)	Instantiate(_groundSpikeEffect, transform.position, transform.rotation);
		
		float waitTime = _emergeWarningTime - _disappearTime;
		if(waitTime > 0.0f)				yield return new WaitForSeconds(waitTime);
		
		// The target's position is taken once here; later target movement doesn't change the
		// emerge point.
		_emergingPos = currTarget.position;
		_isEmergingPosLocked = true;
		Instantiate(_warningEffect, _emergingPos, Quaternion.identity);
		
		float animSpeed = 1.0f;
		// animSpeed is fixed at 1, so the clip plays at normal speed and the wait is unscaled
		// until the emerge.
		GetComponent<Animation>()[ctx.attackAnim.name].speed = animSpeed;
		
		waitTime = _emergeTime - _emergeWarningTime;
		if(waitTime > 0.0f)				yield return new WaitForSeconds(waitTime / animSpeed);
		
		// Puts back the attack's own play rate for the emerge.
		GetComponent<Animation>()[ctx.attackAnim.name].speed = ctx.attackAnimPlayRate;
		
		GetComponent<Collider>().enabled = true;
		
		if(null != _groundSpikeEffect)	Instantiate(_groundSpikeEffect, _emergingPos, Quaternion.identity);		
		
		_isEmergingPosLocked = false;
		
		_aiController.EnableCharShadow(true);		
	}
	
	public override void NotifyKillStart (Transform attacker, Vector3 attackPos)
	{
		base.NotifyKillStart (attacker, attackPos);
		StopCoroutine("Process_Attack");
	}
	
	void LateUpdate()
	{	
		// Runs after Update, overriding any movement while the position is locked.
		if(_isEmergingPosLocked)		transform.position = _emergingPos;
	}	
	//! methods <<< ==============================================================================
}
