/*
 * Holds the shared state of a skill projectile: the owner, skill and combo, damage, hit
 * attributes, charge and critical flags, and the feedback callbacks that subclasses use when they
 * hit characters. Initialize fills this state when the projectile is fired. Recycle clears owner,
 * target, skill and charge state when a pooled instance is returned. LateUpdate either steers
 * toward a target or pins the object to the owner's socket, then advances root motion.
 */
using UnityEngine;

public class ProjectileBase : ReusableBehaviour {
	public				bool						_pushFromAttackPosToTarget;
	public				bool						_chaseTarget;
	public				bool						_applySocketRotation;
	public				bool						_dontDestroyWhenAttackEnded;

	/// <summary>
	/// Compared with the dot product of the forward axis and the flat direction to the target;
	/// chasing continues only while the dot product exceeds it.
	/// </summary>
	public				float						_chaseThresholdCos = 0.17f;

	protected			TorchCharacterController.DamageType	_damageType;
	protected			int							_damage = 50;
	protected			Transform					_Owner;
	protected			Transform					_Socket;
	protected			Transform					_target;
	protected			uint						_skillIndex		= 0;
	protected			uint						_comboIndex		= 0;
	protected			TorchCharacterController.HitStatusAttr		_applyAttr;
	protected			bool						_bChaseFinished;
	protected			bool						_critical;
	protected			Vector3						_skillStartPos;
	protected			float						_skillStartRotY;
	protected			bool						_isChargeAttack;
	protected			float						_chargePct			= 1.0f;
	/// <summary>
	/// Scales damage in subclasses; Initialize sets it from chargePct, and UpdateChargeDamageRatio
	/// can override it afterwards.
	/// </summary>
	protected			float						_chargeDamageMultiplier	= 1.0f;
	protected			float						_speedModifier		= 1.0f;
	protected			bool						_needToSyncWithDamage;

	protected			bool						_considerHeight;

	protected			bool						_isInitialized;

/// <summary>
/// Assigned by Initialize only in single-normal mode when the owner has a TorchPCActionFeedbacker;
/// subclasses check for null before calling.
/// </summary>
public				TorchPCLocalController.OnDelegate_PreHitTarget		_callBack_PreHitTarget;
public				TorchPCLocalController.OnDelegate_HitSuccess		_callBack_HitSuccess;

		// for root motion
		protected 	RootMotionComputer			_rootMotionComputer;
		public		bool						root_motion_apply	= true;


	public virtual void Initialize(	TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target
									, uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr, Transform socket, bool critical
									, bool isChargeAttack, float chargePct, float speedModififer, bool syncWithDamage, bool considerHeight = false ) {
		_damageType = damageType;
		_damage = damage;
		_Owner = owner;
		_target = target;
		_Socket = socket;
		_skillIndex = skillIndex;
		_comboIndex	= comboIndex;

		setHitStatusAttr(owner, skillIndex, attr);

		_bChaseFinished	= false;
		_critical = critical;

		_skillStartPos	= owner.position;
		_skillStartRotY	= owner.rotation.eulerAngles.y;

		_isChargeAttack	= isChargeAttack;
		_chargePct		= chargePct;
		_speedModifier	= speedModififer;

		_needToSyncWithDamage = syncWithDamage;
		_considerHeight = considerHeight;

		// Charge is bucketed into three steps: up to 0.33 gives 0.1, up to 0.66 gives 0.6, and
		// anything above gives 1.0, so a chargePct of 0.5 yields 0.6.
		if( chargePct <= 0.33f ) {
			_chargeDamageMultiplier	= 0.1f;
		} else if( chargePct <= 0.66f ) {
			_chargeDamageMultiplier	= 0.6f;
		} else {
			_chargeDamageMultiplier	= 1.0f;
		}

		// Registers with the owner's simulated controller when damage sync is requested; owners
		// without that component are not registered.
		if( _needToSyncWithDamage ) {
			TorchPCSimulatedController controller = _Owner.GetComponent<TorchPCSimulatedController>();
			if( null != controller ) {
				controller.RegisterDamageSyncProjectile(this);
			}
		}

		_rootMotionComputer = transform.GetComponent<RootMotionComputer>();
		if( null != _rootMotionComputer && root_motion_apply ) {
			_rootMotionComputer.Initialize();
		}

		if( JDConfig.Instance.IsSingleNormal() ) {
			TorchPCActionFeedbacker feedBacker = _Owner.GetComponent<TorchPCActionFeedbacker>();
			if( null != feedBacker ) {
				_callBack_PreHitTarget = new TorchPCLocalController.OnDelegate_PreHitTarget(feedBacker.OnPreHitTarget);
				_callBack_HitSuccess = new TorchPCLocalController.OnDelegate_HitSuccess(feedBacker.OnHitSuccess);
			}
		}

		_isInitialized	= true;
	}

	/// <summary>
	/// Matches on skill and combo index only, so two instances from the same combo step compare
	/// equal.
	/// </summary>
	public bool IsSameProjectile(uint skillIndex, uint comboIndex) {
		return ( _skillIndex == skillIndex && _comboIndex == comboIndex );
	}

	/// <summary>
	/// Stores attr only when it is non-null; a null attr leaves the previous _applyAttr in place.
	/// </summary>
	protected void	setHitStatusAttr(Transform owner, uint skillIndex, TorchCharacterController.HitStatusAttr attr) {
		if( null != attr ) {
			_applyAttr = attr;

			Transform	localPC = ObjectManager.Instance.GetLocalPC();
			if( false==JDConfig.Instance.IsServerControl()	&& localPC == owner ) {	// for stage :)
				TorchPCLocalController	localPCController = localPC.GetComponent<TorchPCLocalController>();
				if( localPCController._skillList.ContainsKey((int)skillIndex) ) {
				}
			}
		}
	}

	public void	UpdateChargeDamageRatio(float ratio) {
		_chargeDamageMultiplier	= ratio;
	}

	public Vector3 SkillStartPos	{ get { return _skillStartPos; } }
	public float SkillStartRotY		{ get { return _skillStartRotY; } }

	public Transform	GetOwner() {
		return _Owner;
	}

	protected virtual void LateUpdate () {
		// Chasing takes precedence over socket following. Once the target leaves the threshold
		// cone, _bChaseFinished stays set until Initialize or Recycle, so the projectile keeps its
		// last heading.
		if( _chaseTarget && _target && !_bChaseFinished ) {
			Vector3 dirToTarget = _target.transform.position - base.transform.position;
			dirToTarget.y = 0;
			
			float thresholdDot = Vector3.Dot( base.transform.forward, dirToTarget.normalized );
			if( thresholdDot > _chaseThresholdCos ) {
				// Turns at up to 600 degrees per second in the horizontal plane.
				base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.LookRotation(dirToTarget), 600 * Time.deltaTime);
			} else {
				_bChaseFinished = true;
			}
		} else if( null != _Socket ) {
			TorchCharacterController owner = _Owner.GetComponent<TorchCharacterController>();
			if( null!=owner ) {
				if( false==owner.IsAttackState() && false==_dontDestroyWhenAttackEnded ) {
					EffectFactory.Instance.ReturnObject(base.gameObject);
				} else {
					base.transform.position = _Socket.position;
					base.transform.rotation = _applySocketRotation ? _Socket.rotation : _Owner.rotation;
				}
			}
		}

		// Runs after any repositioning above, so root motion builds on this frame's final
		// placement.
		if( null != _rootMotionComputer && root_motion_apply ) {
			_rootMotionComputer.ComputeRootMotion();
		}
	}

	/// <summary>
	/// Activation plays every child particle system; deactivation stops and clears them, so no
	/// particles are left when the object shows again.
	/// </summary>
	protected void ActivateEffect(Transform root, bool active) {
		UnityEngine.ParticleSystem[] ps = root.GetComponentsInChildren<UnityEngine.ParticleSystem>();
		if( null != ps ) {
			foreach (var p in ps) {
				if (active) {
					p.Play();
				} else {
					p.Stop();
					p.Clear();
				}
			}
		}

		UnityEngine.ParticleEmitter[] pe = root.GetComponentsInChildren<UnityEngine.ParticleEmitter>();
		if (null != pe) {
			foreach (var p in pe) {
				p.emit = active;
			}
		}
	}


	/// <summary>
	/// Returns the fields above to their initial values so a pooled object reused by EffectFactory
	/// starts fresh before its next Initialize.
	/// </summary>
	public override void Recycle() {
		base.Recycle();

		_damageType = TorchCharacterController.DamageType.Damage_None;
		_Owner = null;
		_Socket = null;
		_target = null;
		_skillIndex = 0;
		_comboIndex	= 0;
		_applyAttr = null;
		_bChaseFinished = false;
		_critical = false;
		_isChargeAttack = false;
		_chargePct = 1.0f;
		_chargeDamageMultiplier	= 1.0f;
		_speedModifier = 1.0f;
		_needToSyncWithDamage = false;

		_considerHeight = false;

		_isInitialized	= false;


		// cancel coroutine
		StopAllCoroutines();	// for GroundStickyProjectileUpdater
	}

	public override void Replay() {
		base.Replay();
	}

}
