/*
 * On death, a coroutine tints the mob with the poison colour for a delay scaled by the death
 * animation's play rate, then spawns an explosion effect set up with this mob, the explosion
 * attributes and poison damage, and destroys the mob.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_FrogChief : TorchAIStrategy
{
	public Transform				_explosionEffectPrefab;
	public float					_explosionDelay = 1.0f;
	public TorchCharacterController.HitStatusAttr	_explosionAttr;
	public int						_explosionDamage = 250;


	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
	{		
		StartCoroutine("Process_Explosion", _aiController._animContext.deadAnimPlayRate);
	}
	
	IEnumerator Process_Explosion(float animSpeed)
	{
		float	accumTime = 0.0f;
		float	ratio = 0.0f;
		// E.g. a 1.0 s delay at death play rate 2 lasts 0.5 s.
		float	delay = _explosionDelay / animSpeed;

		while (accumTime < delay)
		{
			yield return null;

			accumTime += Time.deltaTime;
			// The factor holds at 1 for the first half of the delay and climbs to 2 at its end.
			ratio = Mathf.Max(1.0f, 2.0f * (accumTime / delay));

			_aiController.SetCharColor(ratio * TorchCharacterController._elementalPoisonColor);
		}

		Transform	explosion = Instantiate(_explosionEffectPrefab, transform.position, transform.rotation) as Transform;
		if (null != explosion)
		{
			SelfExplosionHandler	explosionHandler = explosion.GetComponent<SelfExplosionHandler>();
			if (null != explosionHandler)
			{
				explosionHandler.Initialize(transform,
											_explosionAttr, 
											TorchCharacterController.DamageType.Damage_Poision, 
											_aiController.CalcAttack(0, _explosionDamage));
			}
		}
		
		if (_aiController.GetObjectType() == TorchRaceContext.eRaceID.e_Frog_Chief)
		{
			// Only the Frog_Chief race lowers the flocking count.
			_aiController.DecreaseMobFlockingCount();
		}

		Destroy(transform.gameObject, 0.0f);
	}
}
