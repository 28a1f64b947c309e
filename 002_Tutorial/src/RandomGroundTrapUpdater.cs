/*
 * Places a ground trap around the target and damages characters in a sphere after two delays.
 * Initialize positions it, then Process_DetectEnemies waits _spawnDelay, shows the effect, waits
 * _hitDetectDelay, plays the hit effect and sound, and checks the sphere for _hitDetectDuration.
 * Start schedules destruction after the sum of all phases plus _extraRemainTime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RandomGroundTrapUpdater : ProjectileBase
{
	public int		_spawnDirIndex;

	public float 	_spawnDelay 							= 1.0f;
	public float	_spawnDistFromTarget					= 5.0f;
	public float	_spawnDirDegree							= 90.0f;

	public float	_hitDetectDelay							= 2.0f;
	public bool		_hitDetectSameTarget;
	public Vector3	_hitDetectOffsetVec						= Vector3.zero;
	public float	_hitDetectRadii							= 1.6f;
	public float	_hitDetectDuration						= 1.2f;
	public float	_hitDetectIntervalForSameTarget			= 0.8f;

	public float	_extraRemainTime						= 1.0f;

	public Transform	_hitDetectEffectPrefab;
	public AudioClip	_hitDetectSound;

	public bool		_doNotApplyRandomPos;

	void Start()
	{
		Destroy( transform.gameObject, _spawnDelay + _hitDetectDelay + _hitDetectDuration + _extraRemainTime);
	}

	// pos
	private void SetSpawnPos()
	{
		if( _doNotApplyRandomPos)
		{
			return;
		}

		Vector3	spawnPos = _spawnDistFromTarget * Vector3.forward;
		Vector3	newPos = _target.position;

		if( _spawnDirIndex != 0)
		{
			newPos += _target.rotation * Quaternion.Euler(0, _spawnDirIndex * _spawnDirDegree, 0 ) * spawnPos;
		}
		
		transform.position = newPos;

		RaycastHit		hit;
		// A trap with no ground within 3 units above to 2 below is destroyed.
		if( Physics.Raycast( newPos + 3.0f * Vector3.up, -Vector3.up, out hit, 5.0f, TorchCharacterController.bgLayerMask))
		{
			transform.position = newPos;
		}
		else
		{
			Destroy( transform.gameObject, 0.0f);
			return;
		}
	}

	public override void Initialize (TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target,
	                                 uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr, Transform socket,
	                                 bool critical, bool isChargeAttack, float chargePct, float speedModifier, bool syncWithDamage, bool considerHeight = false)
	{
		base.Initialize(damageType, damage, owner, target, skillIndex, comboIndex, attr, socket, critical, isChargeAttack, chargePct, speedModifier, syncWithDamage, considerHeight);

		SetSpawnPos();

		StartCoroutine( Process_DetectEnemies());
	}

	/// <summary>
	/// The detection center is fixed once, after the delays, from the position and offset.
	/// </summary>
	IEnumerator Process_DetectEnemies()
	{
		if ( _spawnDelay > 0.0f)
		{
			yield return new WaitForSeconds( _spawnDelay);
		}

		ActivateEffect( transform, true);

		if( _hitDetectDelay > 0.0f)
		{
			yield return new WaitForSeconds( _hitDetectDelay);
		}

		if( null != _hitDetectEffectPrefab)
		{
			Instantiate( _hitDetectEffectPrefab, transform.position, transform.rotation);
		}

		if( null != _hitDetectSound)
		{
			AudioManager.Instance.Play3DSound( _hitDetectSound, transform.position);
		}

		if( null == _Owner)
		{
			yield break;
		}

		TorchPCLocalController	pcController = _Owner.GetComponent<TorchPCLocalController>();
		bool	isCampaignLocalAttacker = JDConfig.Instance.IsSingleNormal() && null != pcController;
		
		Vector3	hitDetectPos = transform.position + transform.rotation * _hitDetectOffsetVec;

		float accumTime = 0.0f;
		Dictionary<int, GameObject> targets = new Dictionary<int, GameObject>();
		while( accumTime < _hitDetectDuration)
		{
			if( null == _Owner)
			{
				yield break;
			}
			Collider[] cols = Physics.OverlapSphere( hitDetectPos, _hitDetectRadii, TorchCharacterController.charLayerMask);
			foreach( Collider hit in cols)
			{
				TorchCharacterController controller = hit.transform.GetComponent<TorchCharacterController> ();
				if( null != controller)
				{
					if( controller.GetCharState() != TorchCharacterController.eCharState.e_Dead)
					{
						uint		targetObjectId = controller.GetObjectId();
						TorchCharacterController ownerController = _Owner.GetComponent<TorchCharacterController>();
						
						if( null != ownerController)
						{
							if( !controller.IsValidAttackTarget( ownerController, _damageType))
							{
								continue;
							}

							GameObject	hitObj = hit.transform.gameObject;


							// Objects are keyed by hash code. When same-target hits are off, each
							// object is damaged at most once.
							if( targets.ContainsKey( hitObj.GetHashCode()))
							{
								continue;
							}
							
							// By default, the push uses the skill's start yaw;
							// push-from-attack-pos uses the yaw from the detection center to the
							// target.
							float pushRotation = _skillStartRotY;
							if( _pushFromAttackPosToTarget)
							{
								Vector3			targetDir = hit.transform.position - hitDetectPos;
								targetDir.y = 0.0f;
								Quaternion		attackRot = Quaternion.LookRotation( targetDir);
								pushRotation = attackRot.eulerAngles.y;
							}

							
							if( isCampaignLocalAttacker && _callBack_PreHitTarget != null)
							{
								_callBack_PreHitTarget( controller, (int)_skillIndex, (int)_comboIndex);
							}
							
							int		damage = (int)( _chargeDamageMultiplier * ownerController.CalcAttack( (int)_skillIndex, _damage) + 0.5f);
							if( controller.ProcessHit_Local( _Owner, _skillIndex, _comboIndex, 0, _damageType, damage, _applyAttr, true, _critical, _skillStartPos, pushRotation))
							{
								if( null != pcController && !_applyAttr.doNotApplyDamage)
								{
									pcController.AddRageCount(1);
									
									// send campaign attack result
									if( isCampaignLocalAttacker && _callBack_HitSuccess != null)
									{
										_callBack_HitSuccess( pcController, controller, (int)_skillIndex, (int)_comboIndex, 0, _critical);
									}
								}
							}

							if( !_hitDetectSameTarget)
							{
								targets.Add( hitObj.GetHashCode(), hitObj);
							}
						}
					}
				}
			}

			// With same-target hits on, each pass waits the interval and accumTime adds that
			// interval, so detection lasts about _hitDetectDuration.
			if( _hitDetectSameTarget && _hitDetectIntervalForSameTarget > 0.01f)
			{
				yield return new WaitForSeconds( _hitDetectIntervalForSameTarget);
				accumTime += _hitDetectIntervalForSameTarget;
			}
			else
			{
				yield return null;
				accumTime += Time.deltaTime;
			}
		}
	}
}
