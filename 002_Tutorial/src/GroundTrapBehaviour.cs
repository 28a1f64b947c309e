/*
 * Runs a repeating ground trap. After an optional initial delay, each cycle waits the activation
 * interval, then shows an effect prefab or plays an animation clip depending on the trap type, and
 * plays a sound. For the hit-detection duration it then samples a sphere every frame and damages
 * each character it finds at most once per cycle. The coroutine is started on enable and stopped
 * on disable by its string name, so that name must match the method. Damage scales with the stage
 * number read from the shared config.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GroundTrapBehaviour : MonoBehaviour
{
	public enum TrapType
	{
		Trap_Effect,
		Trap_Animation
	}

	public TrapType _trapType = TrapType.Trap_Effect;
	public Transform _trapActivateEffectPrefab;
	public AnimationClip _trapActivateAnimClip;
	public AudioClip _trapActivateSound;

	public TorchCharacterController.HitStatusAttr _hitAttr;
	public bool _hurtPCOnly = true;
	public float _trapInitialDelay = 1.0f;
	public float _trapActivateInterval = 5.0f;
	public int _damageToDeal = 100;

	public float _damgeCheckRadius = 1.0f;
	/// <summary>
	/// Values at or below 0.01 turn off the distance limit along the trap's forward axis used in
	/// the hit loop.
	/// </summary>
	public float _damageCheckProjDist = -1.0f;
	public float _trapHitDetectDuration = 1.0f;

	/// <summary>
	/// Characters already hit in the current activation; it is cleared at the start of each cycle,
	/// so a character takes damage at most once per activation.
	/// </summary>
	List<Transform> _listTrapVictims = new List<Transform>();

	void OnEnable()
	{
		StartCoroutine("Process_ActivateTrap");
	}

	void OnDisable()
	{
		StopCoroutine("Process_ActivateTrap");
	}

	IEnumerator Process_ActivateTrap()
	{
		if( _trapInitialDelay > 0.0f )
		{
			yield return new WaitForSeconds(_trapInitialDelay);
		}
		while( true )
		{
			yield return new WaitForSeconds(_trapActivateInterval);

			Renderer renderer = transform.GetComponentInChildren<Renderer>();
			Transform trapEffect = null;
			if( _trapType == TrapType.Trap_Effect )
			{
				if( null != _trapActivateEffectPrefab )
				{
					trapEffect = Instantiate(_trapActivateEffectPrefab, transform.position, transform.rotation) as Transform;
				}
			}
			else if( _trapType == TrapType.Trap_Animation )
			{
				if( null != _trapActivateAnimClip )
				{
					// Rewinding to time zero restarts the clip even if it is still playing from
					// the previous cycle.
					GetComponent<Animation>()[_trapActivateAnimClip.name].time = 0.0f;
					GetComponent<Animation>().Play(_trapActivateAnimClip.name);
				}
			}

			if( null != _trapActivateSound )
			{
				AudioManager.Instance.Play3DSound(_trapActivateSound,
													transform.position,
													UnityEngine.Random.Range(0.45f,0.52f),
													UnityEngine.Random.Range(0.98f,1.02f),
													-1.0f, -1.0f);
			}

			_listTrapVictims.Clear();
			float accumTime = 0.0f;
			// With _hurtPCOnly only player characters are sampled; otherwise any character layer
			// in the mask is.
			int checkLayerMask = (_hurtPCOnly ? TorchCharacterController.charPCLayerMask : TorchCharacterController.charLayerMask);
			while( accumTime < _trapHitDetectDuration )
			{
				// The radius is scaled by the x scale only: a trap with x scale 2 and radius 1
				// samples a sphere of radius 2.
				Collider[] colliders = Physics.OverlapSphere( transform.position, _damgeCheckRadius*transform.localScale.x, checkLayerMask );
				foreach(Collider collider in colliders)
				{
					bool isDuplicateHitDetect = false;
					for(int i=0; i<_listTrapVictims.Count; i++)
					{
						if( null != _listTrapVictims[i] && _listTrapVictims[i] == collider.transform )
						{
							isDuplicateHitDetect = true;
							break;
						}
					}

					if( isDuplicateHitDetect )	continue;

					Vector3 dirToTarget = collider.transform.position - transform.position;
					// Height is dropped so the projection below measures only horizontal distance
					// along the trap's forward axis.
					dirToTarget.y = 0.0f;
					if( _damageCheckProjDist > 0.01f )
					{
						Vector3 projDirToTarget = Vector3.Project(dirToTarget, transform.forward);
						// A target beyond the limit in front of or behind the trap is skipped this
						// frame, but it can still be hit on a later frame of the same window.
						if( (projDirToTarget).sqrMagnitude > (_damageCheckProjDist*_damageCheckProjDist) )	continue;
					}

					TorchCharacterController charController = collider.transform.GetComponent<TorchCharacterController>();
					if( null != charController )
					{
						int currentStage = (int)JDConfig.Instance._stageNo;
						// Integer division gives one step per five stages: stage 12 gives 12/5+1 =
						// 3, so 3*100 = 300; stage 27 gives 6*100 = 600, and the bracket below
						// raises that to 1080.
						float damage = ((currentStage / 5) + 1) * _damageToDeal;

						if( currentStage >= 15 && currentStage < 25 )
						{
							damage *= 1.25f;
						}
						else if( currentStage >= 25 && currentStage < 30 )
						{
							damage *= 1.8f;
						}
						else if( currentStage >= 30 )
						{
							damage *= 2.5f;
						}
						charController.ProcessHit_Local_ByObj(transform, TorchCharacterController.DamageType.Damage_Physical, (int)damage, _hitAttr);
						// Only colliders with a character controller are recorded; any other
						// collider is tested again every frame.
						_listTrapVictims.Add(collider.transform);
					}
				}

				yield return null;
				// Time is added after the yield, so the first overlap test runs in the same frame
				// as the activation.
				accumTime += Time.deltaTime;
			}

			if( null != trapEffect )
			{
				// The effect is removed one second after the detection window ends, not at the
				// next activation.
				Destroy(trapEffect.gameObject, 1.0f);
			}
		}
	}
}
