/*
 * Drops a burst of projectile prefabs around a ground point over time and can also deal area
 * damage there. Start turns and places the object, snapping its height to the background surface,
 * then starts a self-destruct timer and, if enabled, the area-damage coroutine. Update spawns one
 * randomly chosen prefab per trigger interval and fans the positions outward in four directions.
 * Its first spawn sets hitDetectEnabled, which releases the waiting damage coroutine. Each spawned
 * child that has a ProjectileBase is initialized with this object's damage settings.
 */
using UnityEngine;
using System.Collections;

public class FallingProjectileUpdater : ProjectileBase {
	public Vector3		targetOffset;
	public bool			deviateDir;
	public AudioClip 	_fallingSound;
	
	public GameObject[] projectilePrefabs;
	public int 	thisManyTimes;
	public float overThisTime;
	public float spawnRadii;
	public float xRotMax;
	public float yRotMax;
	public float zRotMax;
	public bool  allUseSameRotation;
	public bool  detachToWorld;

	public bool applyGlobalHitDetect = true;
	public bool applyMultipleHitDetectOnSameTarget = true;
	public float hitDetectRadii = 1.0f;
	public float hitDetectInterval = 0.3f;
	public float hitDetectDelay = 0.1f;
	public float hitDetectEndTime = 1.0f;
	public float destroyDelay = 1.5f;


private bool  allRotationDecided;
private int   randNumber;
private Vector3 currPos;
private float currXRot;
private float currYRot;
private float currZRot;

private float timeCounter;
private int	  effectCounter;
private float trigger;

/// <summary>
/// Indexed by effectCounter modulo its length, so every fourth spawn reuses a direction one ring
/// further out.
/// </summary>
private Vector3[] spawnDirs = 
{
	Vector3.forward,
	Vector3.left,
	Vector3.right,
	Vector3.back
};

/// <summary>
/// Set by the first spawn in Update; Process_GlobalHitDetect waits on it before its first sweep.
/// </summary>
private bool hitDetectEnabled = false;
private IsometricCameraController camController;
/// <summary>
/// Targets already processed by the sweep; it is only consulted to skip repeats when
/// applyMultipleHitDetectOnSameTarget is false.
/// </summary>
private System.Collections.Generic.List<Transform> _targetList		= new System.Collections.Generic.List<Transform>();


    void Start() {
        camController = Camera.main.transform.GetComponent<IsometricCameraController>();

		bool checkHitDetectEnable = true;

		// Spawn interval: 2 seconds over 8 spawns gives 0.25. With no spawns the interval stays 0,
		// and the damage coroutine does not wait for a spawn.
		if( 0 < thisManyTimes ) {
			trigger = overThisTime / thisManyTimes;
		} else {
			checkHitDetectEnable = false;
		}

	// Half the time the object rotates 45 degrees around up before targetOffset is applied, so the
	// offset follows the turned heading.
	if( deviateDir && UnityEngine.Random.Range(0, 100) < 50 ) {
		base.transform.Rotate(Vector3.up, 45);
	}

	Vector3 targetPos = base.transform.position + base.transform.rotation * targetOffset;

	RaycastHit hit;
	// Casts down from 3 units above across 5 units, so ground anywhere from 3 above to 2 below
	// sets the target height; on a miss the offset point's own height is kept.
	if( Physics.Raycast(base.transform.position + 3.0f * Vector3.up, Vector3.down, out hit, 5.0f, TorchCharacterController.bgLayerMask) ) {
		targetPos.y = hit.point.y;
	}

	base.transform.position = targetPos;


		base.StartCoroutine("Process_AutoDestroy");

	if( applyGlobalHitDetect ) {
		base.StartCoroutine("Process_GlobalHitDetect", checkHitDetectEnable);
	}

}


	/// <summary>
	/// Destroys the object destroyDelay seconds after the spawn period ends, and any attached
	/// children go with it.
	/// </summary>
	IEnumerator Process_AutoDestroy() {
		yield return new WaitForSeconds(overThisTime + destroyDelay);
		Destroy(transform.gameObject);
	}

	/// <summary>
	/// After the wait and delay, each tick hits the characters within hitDetectRadii, shakes the
	/// camera and waits hitDetectInterval. Ticks run while accumulated time is below
	/// hitDetectEndTime: with an end time of 1.0 and an interval of 0.3 they fall at 0, 0.3, 0.6
	/// and 0.9, four in all.
	/// </summary>
	IEnumerator Process_GlobalHitDetect(bool checkHitDetectEnable) {
		while( checkHitDetectEnable && !hitDetectEnabled ) {
			yield return null;
		}

		if( 0.0f < hitDetectDelay ) {
			yield return new WaitForSeconds(hitDetectDelay);
		}

		_targetList.Clear();

		// Without an owner no damage can be attributed, so no tick runs.
		if( null == _Owner ) {
			yield break;
		}

		TorchPCLocalController pcController = _Owner.GetComponent<TorchPCLocalController>();
		bool isCampaignLocalAttacker = (JDConfig.Instance.IsSingleNormal() && null != pcController);

		float accumTime = 0.0f;
		while( accumTime < hitDetectEndTime ) {
			Collider[] targetColliders = Physics.OverlapSphere(base.transform.position, hitDetectRadii, TorchCharacterController.charLayerMask);
			foreach(Collider target in targetColliders) {
				bool isHitDetected = false;
				if( false == applyMultipleHitDetectOnSameTarget ) {
					for( int i=0; i<_targetList.Count; i++ ) {
						if( target.transform == _targetList[i] ) {
							isHitDetected = true;
							break;
						}
					}
				}
				if( isHitDetected ) {
					continue;
				}

				TorchCharacterController controller = target.transform.GetComponent<TorchCharacterController>();
				// Dead characters and those the owner may not attack with this damage type are
				// skipped; when the owner has a local player controller, that controller scales
				// the base damage.
				if( null!=controller && TorchCharacterController.eCharState.e_Dead!=controller.GetCharState() ) {
					int damage = _damage;
					TorchCharacterController ownerController = _Owner.GetComponent<TorchCharacterController>();
					if( false==controller.IsValidAttackTarget(ownerController, _damageType) ) continue;

					if( null != pcController ) {
						damage = pcController.CalcAttack((int)_skillIndex, _damage);
					}

					float pushRotation = _skillStartRotY;
					if( _pushFromAttackPosToTarget ) {
						Vector3 targetDir = (target.transform.position - base.transform.position);
						targetDir.y = 0;

						Quaternion attackRot = Quaternion.LookRotation(targetDir);
						pushRotation = attackRot.eulerAngles.y;
					}

					// Feedback callbacks fire only for a player-controlled owner in single-normal
					// mode.
					if( isCampaignLocalAttacker && null!=_callBack_PreHitTarget ) {
						_callBack_PreHitTarget(controller, (int)_skillIndex, (int)_comboIndex);
					}
					if( true==controller.ProcessHit_Local(_Owner, _skillIndex, _comboIndex, 0, _damageType, damage, _applyAttr, true, _critical, _skillStartPos, pushRotation) ) {
						if( null!=pcController && false==_applyAttr.doNotApplyDamage ) {
							pcController.AddRageCount(1);

							if( isCampaignLocalAttacker && null!=_callBack_HitSuccess ) {
								_callBack_HitSuccess(pcController, controller, (int)_skillIndex, (int)_comboIndex, 0, _critical);
							}
						}
					}

					// The target is recorded whether or not ProcessHit_Local reports a hit;
					// clearing the critical flag means only the first processed target can take a
					// critical hit.
					_targetList.Add(target.transform);
					_critical	= false;
				}
			}

			camController.AddCamShake_iTweenPath("Critical", Mathf.Min(0.3f, hitDetectInterval), 0, true);
			yield return new WaitForSeconds(hitDetectInterval);
			accumTime += hitDetectInterval;
		}
	}

void Update () {

	timeCounter += Time.deltaTime;

	// The counter runs from 0 through thisManyTimes, with at most one spawn per frame. Subtracting
	// trigger instead of zeroing keeps the leftover time, so the cadence stays even across uneven
	// frames.
	if(		timeCounter > trigger
		&&	effectCounter <= thisManyTimes ) {

		hitDetectEnabled = true;

		randNumber = UnityEngine.Random.Range(0, projectilePrefabs.Length);
		
		if( 0 == effectCounter ) {
			currPos = base.transform.position;

		} else {
			// Rings widen every four spawns. With thisManyTimes 8 there are 8/4+1 = 3 rings: spawn
			// 1 goes left at weight 1/3, spawn 4 goes forward at 2/3, and spawn 8 goes forward at
			// the full spawnRadii.
			int spawnDirCount = thisManyTimes / spawnDirs.Length + 1;
			int spawnDirIndex = effectCounter / spawnDirs.Length + 1;

			float weight = (float)spawnDirIndex / (float)spawnDirCount;
			
			currPos = base.transform.position + base.transform.rotation * ( weight * spawnRadii * spawnDirs[effectCounter % spawnDirs.Length] );
		}

		// The sound plays on spawns 0, 4, 8 and so on, once per ring.
		if( null!=_fallingSound && 0 == effectCounter % spawnDirs.Length ) {
			AudioManager.Instance.Play3DSound(_fallingSound, currPos, 1.0f, 1.0f, 20.0f, 60.0f);
		}

	// With allUseSameRotation the random tilt is drawn once and reused for every spawn; otherwise
	// each spawn draws its own, within plus or minus each max.
	if( false==allUseSameRotation || false==allRotationDecided ) {
		currXRot = base.transform.rotation.x + UnityEngine.Random.value * xRotMax * 2 - xRotMax;
		currYRot = base.transform.rotation.y + UnityEngine.Random.value * yRotMax * 2 - yRotMax;
		currZRot = base.transform.rotation.z + UnityEngine.Random.value * zRotMax * 2 - zRotMax;
		allRotationDecided = true;
	}
		
		GameObject currEffect =  Instantiate(projectilePrefabs[randNumber], currPos, base.transform.rotation) as GameObject;
		currEffect.transform.Rotate(currXRot, currYRot, currZRot);


		ProjectileBase projectileBase = currEffect.transform.GetComponentInChildren<ProjectileBase>();
		if( null != projectileBase ) {
			projectileBase.Initialize (_damageType, _damage, _Owner, _target, _skillIndex, _comboIndex, _applyAttr, _Socket, _critical
										, _isChargeAttack, _chargePct, _speedModifier, _needToSyncWithDamage, false);
		}

	// Attached children move and are destroyed with this object; detached ones outlive it.
	if( false==detachToWorld ) {
		currEffect.transform.parent = transform;
	}

		timeCounter -= trigger;
		effectCounter += 1;
	}

}

}
