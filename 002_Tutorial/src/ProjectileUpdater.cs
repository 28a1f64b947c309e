/*
 * Moves a pooled projectile forward each frame and damages the characters it touches. Initialize
 * scales it for the charge level, sets its life time and speed from the owner, and hooks
 * HandleCollision onto every child TriggerDetector. Replay starts FireProjectile, which moves the
 * projectile, opens and closes the hit-detect window and may run extra raycast or sphere probes.
 * Start calls Replay only for objects not flagged for reuse. HandleCollision filters contacts,
 * calls ProcessDamage and records each target in _targetList; a single-hit projectile then either
 * goes back to EffectFactory or hands over to Process_SplashDamage. Recycle undoes the per-shot
 * changes so the object can fire again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProjectileUpdater : ProjectileBase
{
	/// <summary>
	/// When _doWarp is set, FireProjectile moves the projectile beside the target before flight,
	/// with _warpOffset turned by the facing it takes there.
	/// </summary>
	[System.Serializable]
	public class WarpToTargetContext
	{
		public bool			_doWarp;
		public Vector3		_warpOffset = Vector3.zero;
	}

	/// <summary>
	/// After a single-hit projectile lands, Process_SplashDamage damages other characters near the
	/// first target for _splashDamageHitDetectTime seconds. A time at or below Mathf.Epsilon turns
	/// the splash off.
	/// </summary>
	[System.Serializable]
	public class SplashAttackContext
	{
		public Transform	_mainProjectileEffect;
		public float		_splashDamageRadii;
		public float		_splashDamageHitDetectDelay;
		public float		_splashDamageHitDetectTime;

		/// <summary>
		/// True while the splash runs. It ends the FireProjectile loop and stops that loop from
		/// returning the object; Recycle clears it.
		/// </summary>
		[HideInInspector]
		public bool			_isSplashHit;
	}

	/// <summary>
	/// One entry per character already hit, with the Time.time of its latest hit, used by the
	/// repeat-interval and same-target checks.
	/// </summary>
	public class TargetInfo
	{
		public Transform	_target;
		public float		_lastHitTime;
	}

	public float LifeTime = 2.0f;

	public float Speed = 5.0f;

	/// <summary>
	/// Collisions count only after _initialDelay seconds from launch and before the last
	/// _endHitDetectCut seconds of life.
	/// </summary>
	public float		_initialDelay;
	public float		_endHitDetectCut;

	public bool			_autoDestruct;
	public bool			_adjustLifeTimeBySkillLevelUp;
	public bool			_ackGroundCollision;
	public bool			_pushAttackerForward;
	public bool			_hitDetectConsiderDir;
	/// <summary>
	/// This is compared with the dot of forward and the flat, unnormalized vector to the target, so
	/// the same value is a stricter test for nearer targets.
	/// </summary>
	public float		_hitDetectConsiderDot;
	public WarpToTargetContext	_warpToTargetCtx;

	/// <summary>
	/// Height above the ground, measured in Replay and held by LateUpdate; it stays zero when no
	/// ground was found.
	/// </summary>
	private float		_initialGroundHeight;

	public ParticleSystem[] Trails;

	public bool			bRepeatHitDetect;
	public bool			_isRepeatHitDetectDifferentTargetOnly;

	public float		_repeatHitDetectInterval	= 0.01f;

	/// <summary>
	/// Charge levels split evenly over 0..1; the entry whose band holds chargePct scales the trails
	/// and transform.
	/// </summary>
	public float[]		_chargeRatios;
	
	private bool		bHitDetected;
	private bool		_startHitDetect;
	private List<TargetInfo>	_targetList = new List<TargetInfo>();

	/// <summary>
	/// The duration counts from _initialDelay. The extra probes run only while the length is
	/// positive, so the -1 defaults turn them off.
	/// </summary>
	public float		_subHitDetectDuration 		= -1.0f;
	public float		_subHitDetectLength 		= -1.0f;

	public bool			_subHitDetectByRayCast		= true;
	public Vector3		_subHitDetectOffset			= Vector3.zero;

	public bool			_intialAccel;

	public string		_hitCamShakeName;
	public float		_hitCamShakeDuration = -1.0f;

	// effect
	public Transform	_hitEffectPrefab;
	public bool			_playHitEffectOnTarget;

	// hit skill
	public SplashAttackContext	_splashHitContext;

	/// <summary>
	/// Per-shot values from Initialize; LifeTime and Speed keep the authored values.
	/// </summary>
	private float 		_lifeTime;
	private float		_speed;

	/// <summary>
	/// Captured once in Awake so that Recycle can undo per-shot position, scale and trail changes.
	/// </summary>
	private Vector3		_originalPosition;
	private Quaternion	_originalRotation;
	private Vector3		_originalScale;
	private float[]		_originalTrailSizes;

	/// <summary>
	/// Awake runs before any Initialize, so these snapshots hold the prefab values, not charged
	/// ones.
	/// </summary>
	void Awake()
	{
		_originalPosition	= transform.localPosition;
		_originalRotation	= transform.localRotation;
		_originalScale		= transform.localScale;
		_originalTrailSizes	= new float[Trails.Length];
		for( int iTrail = 0; iTrail < Trails.Length; ++iTrail)
		{
			_originalTrailSizes[iTrail] = Trails[iTrail].startSize;
		}
	}

	void Start() 
	{
		if (!EffectFactory.IsForReuse(gameObject))
		{
			Replay();
		}
	}

	/// <summary>
	/// Base setup runs first so _isChargeAttack and _Owner are set before they are read. If no
	/// skill level data is found, the object goes straight back to the pool.
	/// </summary>
	public override void Initialize(TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target, uint skillIndex, uint comboIndex,
		TorchCharacterController.HitStatusAttr attr, Transform socket, bool critical, bool isChargeAttack, float chargePct, float speedModifier, bool syncWithDamage, bool considerHeight = false)
	{
		base.Initialize(damageType, damage, owner, target, skillIndex, comboIndex, attr, socket, critical, isChargeAttack, chargePct, speedModifier, syncWithDamage, considerHeight);

		if( _isChargeAttack)
		{
			float		skillRate = 1.0f;
			// With three ratios the bands end at 1/3, 2/3 and 1, so a chargePct of 0.5 picks
			// _chargeRatios[1]. A chargePct above 1, or an empty array, keeps the rate at 1.
			if( _chargeRatios.Length > 0)
			{
				for( int iRatio = 0; iRatio < _chargeRatios.Length; ++iRatio)
				{
					float threshold = (float)(iRatio+1) / (float)_chargeRatios.Length;
					if( chargePct <= threshold)
					{
						skillRate = _chargeRatios[iRatio];
						break;
					}
				}
			}
			
			if( Trails.Length > 0)
			{
				for( int iTrail = 0; iTrail < Trails.Length; ++iTrail)
				{
					// Trail size is multiplied in place; Recycle restores it along with the
					// transform scale.
					Trails[iTrail].startSize = skillRate * Trails[iTrail].startSize;
				}
			}
			// Scaling is multiplicative, so Recycle must reset the scale before the next charged
			// shot.
			transform.localScale *= skillRate;
		}

		TorchCharacterController controller = _Owner.GetComponent<TorchCharacterController> ();
		if( _adjustLifeTimeBySkillLevelUp )
		{
			uint skillLevel = 1;
			// The local player's level comes from the selected character's skill data; other
			// players' levels come from their simulated controller. Everyone else stays at level
			// 1.
			if( _Owner == ObjectManager.Instance.GetLocalPC())
			{
				obritia.Common.SkillInfo skillInfo = PridaRix.JDGameData.GetSelCharSkill( skillIndex);
				skillLevel = skillInfo.skillLevel;
			}
			else
			{
				TorchPCSimulatedController simController = controller as TorchPCSimulatedController;
				if( null != simController)
				{
					for( int iSkill = 0; iSkill < simController._info.skills.Count; ++iSkill)
					{
						if( simController._info.skills[iSkill].skillIndex == skillIndex)
						{
							skillLevel = simController._info.skills[iSkill].skillLevel;
							break;
						}
					}
				}
			}
			
			ActiveSkillLevelData skillLevelData = SkillTable.Instance.GetActiveSkillLevelData( controller.GetObjectType(), skillIndex, skillLevel);
			if( null == skillLevelData)
			{
				EffectFactory.Instance.ReturnObject( gameObject);
				return;
			}
			
			// Life time comes from the level data in hundredths of a second, e.g. 150 becomes 1.5
			// seconds.
			_lifeTime = (int)skillLevelData.DamageRate100 / 100.0f;
		}
		else
		{
			_lifeTime = LifeTime;
		}

		// Speed scales with the owner's attack speed rate, e.g. 5 at rate 1.2 gives 6 units per
		// second.
		_speed = Speed * controller.GetAttackSpeedRate();

		TriggerDetector[] detectors = transform.GetComponentsInChildren<TriggerDetector>();
		// The early return leaves the life time and speed set, but nothing will call
		// HandleCollision.
		if( null == detectors || detectors.Length == 0)
		{
			DebugConsole.LogWarning("can`t detect projectile collision. attach TriggerDetector script in one of children");
			return;
		}
		
		foreach( TriggerDetector d in detectors)
		{
			// Any earlier handler is removed first so a reused object keeps only one.
			d.EvtCollisionTrigger -= new TriggerDetector.OnCollisionTriggered( HandleCollision);
			d.EvtCollisionTrigger += new TriggerDetector.OnCollisionTriggered( HandleCollision);
		}
	}
	
	/// <summary>
	/// Started by Replay. It runs until the life time passes or a splash begins, then returns the
	/// object to the pool unless the splash coroutine will.
	/// </summary>
	IEnumerator FireProjectile()
	{
		if( Trails.Length > 0)
		{
			for( int iTrail = 0; iTrail < Trails.Length; ++iTrail)
			{
				Trails[iTrail].Play();
			}
		}

		if( _warpToTargetCtx._doWarp)
		{
			if( null != _target)
			{
				// The projectile faces along the line from the target toward the owner, and the
				// offset is turned into that frame.
				Vector3		targetDir = _Owner.position - _target.position;
				targetDir.y = 0.0f;
				transform.rotation = Quaternion.LookRotation( targetDir);
				transform.position = _target.position + transform.rotation * _warpToTargetCtx._warpOffset;
			}
			else
			{
				// Without a target, it lands 8 units in front of the owner and takes the owner's
				// facing.
				transform.position = _Owner.position + 8.0f * _Owner.forward;
				transform.rotation = _Owner.rotation;
			}
		}
		
		bHitDetected = false;

		float			moveDuration = _lifeTime;
		float			accumTime = 0.0f;
		Vector3			originalPos = transform.position;

		if( null != _target && _considerHeight)
		{
			// It aims 2 units above the target's position, so it can climb or dive.
			transform.rotation = Quaternion.LookRotation( (_target.position + 2 * Vector3.up - originalPos).normalized);
		}
		// The end point is fixed once at launch; changes to the life time alter the easing timing
		// but not this point.
		Vector3			targetPos = originalPos + _speed * moveDuration * transform.forward;
		Vector3			currPos = originalPos;	

		// Hits from a previous flight of a reused object must not block this one.
		_targetList.Clear();

		while( accumTime < moveDuration && !_splashHitContext._isSplashHit)
		{
			// With a life of 2, a delay of 0.2 and a cut of 0.5, hits count while accumTime is
			// between 0.2 and 1.5. At exactly the delay, the flag keeps its previous value.
			if( accumTime > _initialDelay && accumTime < _lifeTime - _endHitDetectCut)
			{
				_startHitDetect = true;
			}
			else if( accumTime >= _lifeTime - _endHitDetectCut)
			{
				_startHitDetect = false;
			}

			if( _startHitDetect && accumTime - _initialDelay <= _subHitDetectDuration && _subHitDetectLength > 0.0f)
			{
				Vector3		hitDetectPos = transform.position;
				// Without push-from-projectile, the probe starts at the owner's ground position
				// but at the projectile's height.
				if( !_pushFromAttackPosToTarget && null != _Owner)
				{
					hitDetectPos.x = _Owner.position.x;
					hitDetectPos.z = _Owner.position.z;
				}
				if( _subHitDetectByRayCast)
				{
					RaycastHit		hit;
					if( Physics.Raycast( hitDetectPos + transform.rotation * _subHitDetectOffset, transform.forward, out hit, _subHitDetectLength, TorchCharacterController.charLayerMask))
					{
						HandleCollision( hit.collider);
					}
				}
				else
				{
					Collider[]		cols = Physics.OverlapSphere( hitDetectPos + transform.rotation * _subHitDetectOffset, _subHitDetectLength, TorchCharacterController.charLayerMask);
					foreach( Collider hit in cols)
					{
						HandleCollision( hit);
					}
				}
			}

			if( _intialAccel)
			{
				// Ease-out cubic covers most of the distance early and slows toward targetPos as
				// the ratio nears 1.
				float		ratio = accumTime / moveDuration;
				currPos.x = TorchEaseFunctions.easeOutCubic( originalPos.x, targetPos.x, ratio);
				currPos.y = TorchEaseFunctions.easeOutCubic( originalPos.y, targetPos.y, ratio);
				currPos.z = TorchEaseFunctions.easeOutCubic( originalPos.z, targetPos.z, ratio);
				transform.position = currPos;
			}
			else
			{
				transform.position += _speed * Time.deltaTime * transform.forward;
			}

			yield return null;
			accumTime += Time.deltaTime;

			// reflect change in life time immediately
			moveDuration = _lifeTime;
		}

		// A running splash returns the object itself when it finishes.
		if( !_splashHitContext._isSplashHit)
		{
			EffectFactory.Instance.ReturnObject( transform.gameObject);
		}
	}

	/// <summary>
	/// Returns true only when ProcessHit_Local accepts the hit. Callers use false to skip recording
	/// the target.
	/// </summary>
	private bool	ProcessDamage( TorchCharacterController targetController)
	{
		if( null == _Owner)
		{
			return false;
		}

		if( null == targetController)
		{
			return false;
		}
		
		TorchCharacterController		ownerController = _Owner.GetComponent<TorchCharacterController>();
		if( null != ownerController && !targetController.IsValidAttackTarget( ownerController, _damageType))
		{
			return false;
		}

		// Rounds to the nearest integer, e.g. 1.5 × 101 = 151.5, plus 0.5 gives 152.
		int		damage = (int)( _chargeDamageMultiplier * ownerController.CalcAttack( (int)_skillIndex, _damage) + 0.5f);
		
		Vector3			targetDir = targetController.transform.position - ( _pushFromAttackPosToTarget ? transform.position : _Owner.position);
		targetDir.y = 0.0f;
		if( _hitDetectConsiderDir && Vector3.Dot( transform.forward, targetDir) < _hitDetectConsiderDot)
		{
			return false;
		}

		// The direction test above still uses the real target direction; only the push direction
		// changes.
		if( _pushAttackerForward)
		{
			targetDir = _Owner.forward;
		}

		Quaternion		attackRot = Quaternion.LookRotation( targetDir);
		
		// The yaw of the attack direction is passed as the side the hit came from.
		float		hitSideDir = attackRot.eulerAngles.y;
		
		TorchPCLocalController	playerController = ownerController as TorchPCLocalController;
		bool isCampaignLocalAttacker = JDConfig.Instance.IsSingleNormal() && null != playerController;
		if( isCampaignLocalAttacker && _callBack_PreHitTarget != null)
		{
			_callBack_PreHitTarget( targetController, (int)_skillIndex, (int)_comboIndex);
		}
		
		bool		isHitSuccess = targetController.ProcessHit_Local( _Owner, _skillIndex, _comboIndex, 0, _damageType, damage, _applyAttr, true, _critical, SkillStartPos, hitSideDir);

		// Blood suck is checked only for the local player's own projectile, and skill indices 0
		// and 100 are excluded.
		if( null != _Owner && null != playerController && _Owner.gameObject == playerController.gameObject && _skillIndex != 0 && _skillIndex != 100)
		{
			playerController.CheckPVPBloodSuck( 0, damage, _skillIndex, _comboIndex);
		}

		if( isHitSuccess)
		{
			if( null != playerController && !_applyAttr.doNotApplyDamage)
			{
				playerController.AddRageCount(1);

				// campaign
				if( isCampaignLocalAttacker && _callBack_HitSuccess != null)
				{
					_callBack_HitSuccess( playerController, targetController, (int)_skillIndex, (int)_comboIndex, 0, _critical);
				}

				IsometricCameraController	camController = Camera.main.GetComponent<IsometricCameraController>();
				if(null != camController && _hitCamShakeDuration > 0.0f)
				{
					if( null != playerController || targetController.transform == ObjectManager.Instance.GetLocalPC())
					{
						camController.AddCamShake_iTweenPath( _hitCamShakeName, _hitCamShakeDuration); 
					}
				}
			}

			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Checks run in order: owner, hit window, single-hit lock, character layers, repeat interval,
	/// already-hit list, then alive state.
	/// </summary>
	void HandleCollision( Collider other)
	{
		if( null == _Owner || other.gameObject.transform == _Owner)
		{
			return;
		}

		if( !_startHitDetect)
		{
			return;
		}

		if( !bRepeatHitDetect && bHitDetected)
		{
			return;
		}

		if( other.gameObject.layer == TorchCharacterController.charMobLayer
			|| other.gameObject.layer == TorchCharacterController.charPCLayer
			|| other.gameObject.layer == TorchCharacterController.charInteractiveObjLayer)
		{
			if( bRepeatHitDetect)
			{
				// In repeat mode, the same target can be hit again only once
				// _repeatHitDetectInterval has passed since its last hit.
				for( int iTarget = 0; iTarget < _targetList.Count; ++iTarget)
				{
					if( Time.time - _targetList[iTarget]._lastHitTime < _repeatHitDetectInterval && other.transform == _targetList[iTarget]._target)
					{
						return;
					}
				}
			}

			// Single-hit projectiles and repeat projectiles limited to different targets never hit
			// an already-listed target twice.
			if( !bRepeatHitDetect || _isRepeatHitDetectDifferentTargetOnly)
			{
				for( int iTarget = 0; iTarget < _targetList.Count; ++iTarget)
				{
					if( other.transform == _targetList[iTarget]._target)
					{
						return;
					}
				}
			}

			TorchCharacterController	targetController = other.transform.GetComponent<TorchCharacterController>();
			if( null != targetController && targetController.GetCharState() != TorchCharacterController.eCharState.e_Dead)
			{
				if( !ProcessDamage( targetController))
				{
					return;
				}

				// Only the first successful hit can be critical.
				_critical = false;
				bHitDetected = true;

				// add hit target
				bool containsAlready = false;
				for( int iTarget = 0; iTarget < _targetList.Count; ++iTarget)
				{
					if( other.transform == _targetList[iTarget]._target)
					{
						containsAlready = true;
						_targetList[iTarget]._lastHitTime = Time.time;
						break;
					}
				}
				if( !containsAlready)
				{
					TargetInfo		newTargetInfo = new TargetInfo();
					newTargetInfo._target = other.transform;
					newTargetInfo._lastHitTime = Time.time;
					_targetList.Add( newTargetInfo);
				}

				if( null != _hitEffectPrefab)
				{
					if( _playHitEffectOnTarget)
					{
						Instantiate( _hitEffectPrefab, other.transform.position + Vector3.up, transform.rotation);
					}
					else
					{
						Instantiate( _hitEffectPrefab, transform.position, transform.rotation);
					}
				}

				// A single-hit projectile that doesn't auto-destruct ends here: trails are
				// cleared, then it either splashes or goes back to the pool at once.
				if( !bRepeatHitDetect && !_autoDestruct)
				{
					if( Trails.Length > 0)
					{
						for( int iTrail = 0; iTrail < Trails.Length; ++iTrail)
						{
							Trails[iTrail].Stop();
							Trails[iTrail].Clear();
						}
					}

					if( _splashHitContext._splashDamageHitDetectTime > Mathf.Epsilon)
					{
						StopCoroutine("FireProjectile");
						StartCoroutine("Process_SplashDamage");
					}
					else
					{
						StopAllCoroutines();
						EffectFactory.Instance.ReturnObject( gameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs only after a hit has been recorded, so _targetList[0] is the target that triggered it.
	/// </summary>
	IEnumerator Process_SplashDamage()
	{
		_splashHitContext._isSplashHit = true;

		// The splash hits nothing, and the main effect stays, until the hit-detect delay has passed.
		if( _splashHitContext._splashDamageHitDetectDelay > 0.0f)
			yield return new WaitForSeconds( _splashHitContext._splashDamageHitDetectDelay);

		float		accumTime = 0.0f;
		while( accumTime < _splashHitContext._splashDamageHitDetectTime)
		{
			// With a delay set, the main effect is stopped and hidden on the first pass, right
			// after the wait.
			if( _splashHitContext._splashDamageHitDetectDelay > 0.0f &&
			    null != _splashHitContext._mainProjectileEffect && _splashHitContext._mainProjectileEffect.gameObject.activeSelf)
			{
				ParticleSystem psm = _splashHitContext._mainProjectileEffect.GetComponent<ParticleSystem>();
				if( null != psm)
				{
					psm.Stop( true);
					psm.Clear( true);
				}
				_splashHitContext._mainProjectileEffect.gameObject.SetActiveRecursively(false);
			}

			// The sphere is centered 1 unit above the first target. Targets already in the list,
			// including that one, are skipped, so each takes splash damage at most once.
			Collider[]		cols = Physics.OverlapSphere( _targetList[0]._target.position + Vector3.up, _splashHitContext._splashDamageRadii, TorchCharacterController.charLayerMask);
			foreach( Collider hit in cols)
			{
				bool	isAlreadyContained = false;
				for( int iTarget = 0; iTarget < _targetList.Count; ++iTarget)
				{
					if( hit.transform == _targetList[iTarget]._target)
					{
						isAlreadyContained = true;
						break;
					}
				}
				
				// don`t damage to already damaged target
				if( isAlreadyContained)
				{
					continue;
				}

				TargetInfo		newTargetInfo = new TargetInfo();
				newTargetInfo._target = hit.transform;
				newTargetInfo._lastHitTime = Time.time;
				_targetList.Add( newTargetInfo);

				ProcessDamage( hit.transform.GetComponent<TorchCharacterController>());
			}

			yield return null;
			accumTime += Time.deltaTime;
		}

		EffectFactory.Instance.ReturnObject( transform.gameObject);
	}

	// ack ground collision
	protected override void LateUpdate ()
	{
		base.LateUpdate ();

		// The ray starts 3 units up and reaches 5 down, so the projectile keeps its starting
		// height over ground found within 3 above to 2 below.
		if( _ackGroundCollision)
		{
			Vector3		startPos = transform.position + 3.0f * Vector3.up;
			RaycastHit		hit;
			if( Physics.Raycast( startPos, -Vector3.up, out hit, 5.0f, TorchCharacterController.bgLayerMask))
			{
				Vector3		pos = transform.position;
				pos.y = hit.point.y + _initialGroundHeight;
				transform.position = pos;
			}
		}
	}

	/// <summary>
	/// Takes effect mid-flight, because FireProjectile rereads _lifeTime every frame.
	/// </summary>
	public void SetLifeTime( float lifeTime)
	{
		_lifeTime = lifeTime;
	}

	/// <summary>
	/// Stopping the coroutines also ends any flight or splash still running on a reused object.
	/// </summary>
	public override void Recycle ()
	{
		base.Recycle ();

		transform.localPosition			= _originalPosition;
		transform.localRotation			= _originalRotation;
		transform.localScale			= _originalScale;
		for( int iTrail = 0; iTrail < Trails.Length && iTrail < _originalTrailSizes.Length; ++iTrail)
		{
			Trails[iTrail].startSize = _originalTrailSizes[iTrail];
		}

		_splashHitContext._isSplashHit = false;
		_initialGroundHeight	= 0.0f;
		bHitDetected			= false;
		_startHitDetect			= false;
		StopAllCoroutines();
	}

	public override void Replay()
	{
		base.Replay();
		// An uninitialized object has nothing to fire, so it goes straight back to the pool.
		if( _isInitialized)
		{
			if( _ackGroundCollision)
			{
				// Records the starting height above the ground for LateUpdate to hold.
				Vector3		startPos = transform.position + 3.0f * Vector3.up;
				RaycastHit		hit;
				if( Physics.Raycast( startPos, -Vector3.up, out hit, 5.0f, TorchCharacterController.bgLayerMask))
				{
					_initialGroundHeight = transform.position.y - hit.point.y;
				}
			}

			StartCoroutine( "FireProjectile");
		}
		else
		{
			EffectFactory.Instance.ReturnObject( transform.gameObject);
		}
	}
}
