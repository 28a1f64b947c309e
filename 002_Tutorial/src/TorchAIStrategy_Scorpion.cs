/*
 * Spawns a poison explosion when the mob starts dying. NotifyKillStart starts a coroutine that
 * waits _explosionDelay seconds, then instantiates the prefab at the mob and initializes its
 * SelfExplosionHandler with this mob, _explosionAttr and damage from CalcAttack.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_Scorpion : TorchAIStrategy
{
	//! members >>> ==============================================================================
	public Transform _explosionEffectPrefab;
	public TorchCharacterController.HitStatusAttr _explosionAttr;
	
	public float _explosionDelay = 1.0f;
	public int _explosionDamage = 250;
	//! members <<< ==============================================================================
	
	//! methods >>> ==============================================================================
	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
	{
		StartCoroutine("Process_Explosion", _aiController._animContext.deadAnimPlayRate);
	}
	
	IEnumerator Process_Explosion(float animSpeed)
	{
		// With a zero or negative delay the explosion spawns on the same frame.
		if(_explosionDelay > 0.0f)		yield return new WaitForSeconds(_explosionDelay);
		
		Transform explosion = Instantiate(_explosionEffectPrefab, transform.position, transform.rotation) as Transform;				
		if(null != explosion)
		{
			SelfExplosionHandler explosionHandler = explosion.GetComponent<SelfExplosionHandler>();
			// Damage type here is poison, with _explosionDamage run through the controller's
			// CalcAttack.
			if(null != explosionHandler)	explosionHandler.Initialize(transform, _explosionAttr, TorchCharacterController.DamageType.Damage_Poision, _aiController.CalcAttack(0, _explosionDamage));			
		}
	}
	//! methods <<< ==============================================================================
}
