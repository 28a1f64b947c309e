/*
 * Damages the player character whenever any child trigger detector reports a contact, with a
 * cooldown between hits. The animation starts at a random point in its clip, so several
 * guillotines do not swing in step.
 */
using UnityEngine;

public class GuillotineBehaviour : MonoBehaviour {
	
	public TorchCharacterController.HitStatusAttr _hitAttr;

	public int _damageToDeal = 100;
	public float _damageDealInterval = 0.5f;

	/// <summary>
	/// Set only when a hit succeeds, so a rejected hit does not start the _damageDealInterval
	/// cooldown.
	/// </summary>
	private float _lastPCHitTime = 0.0f;
	
	void Awake()
	{
		TriggerDetector[] triggerDetectors = transform.GetComponentsInChildren<TriggerDetector>();

		foreach( TriggerDetector triggerDetector in triggerDetectors)
		{
			triggerDetector.EvtCollisionTrigger += new TriggerDetector.OnCollisionTriggered(this.HandleCollision);
		}

		// Starting at a random time between 0 and the clip length puts each instance at a
		// different phase of the swing.
		GetComponent<Animation>()[ GetComponent<Animation>().clip.name ].time = UnityEngine.Random.Range(0.0f, GetComponent<Animation>()[ GetComponent<Animation>().clip.name ].length);
		GetComponent<Animation>().Play();
	}

	void HandleCollision(Collider other)
	{
		if( other.gameObject.layer != TorchCharacterController.charPCLayer )	return;
		if( Time.time - _lastPCHitTime < _damageDealInterval ) return;

		TorchCharacterController pcCharController = other.transform.GetComponent<TorchCharacterController>();
		if( null != pcCharController )
		{
			if( pcCharController.GetCharState() != TorchCharacterController.eCharState.e_Dead )
			{
				bool success = pcCharController.ProcessHit_Local_ByObj(transform, TorchCharacterController.DamageType.Damage_Physical, _damageToDeal, _hitAttr);
				if( success )
				{
					_lastPCHitTime = Time.time;
				}
			}
		}
	}
}
