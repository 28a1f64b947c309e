/*
 * Makes a mob glow and turn toward the local player as it dies, then explode. NotifyKillStart
 * starts two coroutines scaled by the dead animation play rate. One ramps the body material's
 * _IllumBoost and _Amount over _changeIllumDuration while rotating toward the local player. The
 * other waits _explosionDelay, spawns the explosion with damage from CalcAttack, lowers the
 * flocking count and destroys the mob once the explosion's hit detection has run.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_OrcZombie : TorchAIStrategy
{
	//! members >>> ==============================================================================
	public Transform _explosionEffectPrefab;
	public TorchCharacterController.HitStatusAttr _explosionAttr;
	
	/// <summary>
	/// First SkinnedMeshRenderer in the children; Start reads its _IllumBoost as the ramp's start
	/// value.
	/// </summary>
	SkinnedMeshRenderer _bodyRenderer = null;
	float _originalIllumBoost = 0.0f;
	public float _maxIllumBoost = 30.0f;
	public float _changeIllumDuration = 1.0f;	
	
	public float _explosionDelay = 1.0f;
	public int _explosionDamage = 250;
	//! members <<< ==============================================================================
	
	//! methods >>> ==============================================================================
	protected override void Start()
	{
		base.Start();
		
		_bodyRenderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
		_originalIllumBoost = _bodyRenderer.material.GetFloat("_IllumBoost");
	}

	IEnumerator Change_IllumBoost(float animSpeed)
	{
		float accumTime = 0.0f;
		// Dividing by the play rate keeps the ramp in step with the dead animation; e.g. 1 second
		// at rate 2 lasts 0.5 seconds.
		float duration = _changeIllumDuration / animSpeed;
		
		float ratio = 0.0f;
		
		while(accumTime < duration)
		{
			ratio = accumTime / duration;
			// Both shader values follow the same ratio, _Amount going from 0 to 0.2.
			_bodyRenderer.material.SetFloat("_IllumBoost", Mathf.Lerp(_originalIllumBoost, _maxIllumBoost, ratio));
			_bodyRenderer.material.SetFloat("_Amount", Mathf.Lerp(0.0f, 0.2f, ratio));
			
			yield return null;
			
			accumTime += Time.deltaTime;
			
			Vector3 mainTargetDir = ObjectManager.Instance.GetLocalPC().position - transform.position;
			mainTargetDir.y = 0;
			// Turns at most 600 degrees per second toward the local player, on the horizontal
			// plane only.
			transform.rotation = Quaternion.RotateTowards (transform.rotation, Quaternion.LookRotation(mainTargetDir), 600 * Time.deltaTime);
										
		}
		
		// Sets the end value exactly, since the loop stops before the ratio reaches 1.
		_bodyRenderer.material.SetFloat("_IllumBoost", _maxIllumBoost);
	}

	public override void NotifyKillStart (Transform attacker, Vector3 attackPos)
	{
		StartCoroutine("Change_IllumBoost", _aiController._animContext.deadAnimPlayRate);
		StartCoroutine("Process_Explosion", _aiController._animContext.deadAnimPlayRate);
	}
	
	IEnumerator Process_Explosion(float animSpeed)
	{
		float delay = _explosionDelay / animSpeed;
		if(delay > 0.0f)		yield return new WaitForSeconds(delay);
		
		// Stays 0 when no handler is found, so the mob is destroyed at once.
		float explosionDuration = 0.0f;
		
		Transform explosion = Instantiate(_explosionEffectPrefab, transform.position, transform.rotation) as Transform;				
		if(null != explosion)
		{
			SelfExplosionHandler explosionHandler = explosion.GetComponent<SelfExplosionHandler>();
			if(null != explosionHandler)	
			{
				// Explosion damage is physical and runs _explosionDamage through the controller's
				// CalcAttack.
				explosionHandler.Initialize(transform, _explosionAttr, TorchCharacterController.DamageType.Damage_Physical, _aiController.CalcAttack(0, _explosionDamage));			
			
				explosionDuration = explosionHandler._hitDetectDuration;
			}
		}		
		
		_aiController.DecreaseMobFlockingCount();
		
		Destroy(transform.gameObject, explosionDuration);
	}
	//! methods <<< ==============================================================================
}
