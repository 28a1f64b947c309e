/*
 * Keeps skill tables for each race and hands out copies of them. A race's table is built by
 * instantiating a prefab named PCSkill_ plus the race enum name without its first two characters,
 * with _Simulated added for the simulated set. The code reads the TorchPCActiveSkill component on
 * that instance, deep-clones its skills and destroys the instance. Results are cached in one of
 * two lists chosen by the isSimulated flag, so a race loads once per list. GetPCSkill loads from
 * Resources on a cache miss, while PreLoadSkillTableAsync fills the same cache from an asset
 * bundle ahead of time. The nested serializable classes describe melee, projectile and charge
 * skills, and their Clone methods set how much a copy shares with its source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SecureTypeForUnity;
using System.Xml.Serialization;


public class TorchPCSkillMgr : MonoBehaviour {

	/// <summary>
	/// Cache for the normal skill set, searched by race with a linear scan where the first matching
	/// entry wins.
	/// </summary>
	protected List<PCSkill> _pcSkills = new List<PCSkill>();

	/// <summary>
	/// One hit-detection window of a melee combo step: shape and size, damage, the time range in
	/// which hits count, hit-freeze, weapon effect and camera shake settings, and the status
	/// attributes applied on hit.
	/// </summary>
	[System.Serializable]
	public class HitDetectContext
	{
		public Vector3 _hitDetectOffset			  = Vector3.zero;
		public TorchCharacterController.DamageType _damageType;

		public int _damage;

		public TorchPCSkillMgr.MeleeHitDetectMethod _hitDetectMethod;
		public float _hitDetectRadii;
		public float _hitDetectCapsuleLen;

		public float _hitFrameStart;
		public float _hitFrameEnd;

		public float _frameFreezingTime;
		public float _frameFreezingDuration;
		public int _frameFreezingTargetCount;

		public WeaponUseCase _currUsedWeapon;
		public Transform _attackWeaponEffect;
		public bool _useWeaponEffectRoot		  = true;
		public bool _followEffectRoot			  = false;
		public Vector3 _weaponEffectOffset		  = Vector3.zero;

		public string _hitShakeCamPathName;
		public float _hitShakeCamDuration;

		public TorchCharacterController.HitStatusAttr _applyAttr;

		public bool _applyRageComboCnt			  = true;

		/// <summary>
		/// Copies every value field and shares the Transform and string references. _applyAttr gets
		/// a fresh HitStatusAttr filled through CopyTo, so changing the clone's attributes leaves
		/// the source alone. A null _applyAttr makes the CopyTo call throw.
		/// </summary>
		public HitDetectContext Clone()
		{
			HitDetectContext _clone			  = new HitDetectContext ();

			_clone._damageType				  = _damageType;
			_clone._damage					  = _damage;

			_clone._hitDetectMethod			  = _hitDetectMethod;
			_clone._hitDetectOffset			  = _hitDetectOffset;
			_clone._hitDetectRadii			  = _hitDetectRadii;
			_clone._hitDetectCapsuleLen		  = _hitDetectCapsuleLen;

			_clone._hitFrameStart			  = _hitFrameStart;
			_clone._hitFrameEnd				  = _hitFrameEnd;

			_clone._frameFreezingTime		  = _frameFreezingTime;
			_clone._frameFreezingDuration	  = _frameFreezingDuration;
			_clone._frameFreezingTargetCount  = _frameFreezingTargetCount;

			_clone._currUsedWeapon			  = _currUsedWeapon;
			_clone._attackWeaponEffect		  = _attackWeaponEffect;
			_clone._useWeaponEffectRoot		  = _useWeaponEffectRoot;
			_clone._followEffectRoot		  = _followEffectRoot;
			_clone._weaponEffectOffset		  = _weaponEffectOffset;

			_clone._hitShakeCamPathName		  = _hitShakeCamPathName;
			_clone._hitShakeCamDuration		  = _hitShakeCamDuration;

			_clone._applyAttr				  = new TorchCharacterController.HitStatusAttr();
			_applyAttr.CopyTo( _clone._applyAttr );

			_clone._applyRageComboCnt		  = _applyRageComboCnt;

			return _clone;
		}
	}

	[System.Serializable]
	public class Illusion_FadeOutInfo
	{
		public string _subMeshName;

		public float _showTime;
		public float _fadeOutEndTime;

		public Illusion_FadeOutInfo()
		{
			// Both times default to -1 rather than 0 when the object is constructed in code.
			_showTime		= -1f;
			_fadeOutEndTime	= -1f;
		}
	}

	[System.Serializable]
	public class Skill_Illusion
	{
		//1행위 action 기간동안 에피페이즘 이펙트를 출력한다.
		public Transform _illusionEffectPrefab;

		public Illusion_FadeOutInfo[] _illusionFadeOutInfos;



		/// <summary>
		/// Shallow copy: the clone shares the same _illusionFadeOutInfos array, so editing an entry
		/// through either object changes both.
		/// </summary>
		public Skill_Illusion Clone()
		{
			return	new Skill_Illusion()
					{
						_illusionEffectPrefab = _illusionEffectPrefab,

						_illusionFadeOutInfos = _illusionFadeOutInfos
					};
		}
	}

	
	[System.Serializable]
	public class ComboTransitData
	{
		public bool _allowedTransit;

		public float _transitStartTime;
		public int _transitSkillIndex;

		/// <summary>
		/// Start time and target skill index default to -1 when the object is constructed in code;
		/// _allowedTransit stays false.
		/// </summary>
		public ComboTransitData() { _transitStartTime = -1f; _transitSkillIndex = -1; }

		/// <summary>
		/// Every field is a value type, so this copy is fully independent of its source.
		/// </summary>
		public ComboTransitData Clone()
		{
			return	new ComboTransitData
					{
						_allowedTransit		= _allowedTransit,

						_transitStartTime	= _transitStartTime,
						_transitSkillIndex	= _transitSkillIndex
					};
		}
	}

	/// <summary>
	/// One step of a melee combo: its animation and blend timings, transition data, effects, hit
	/// windows, camera shake, sounds, custom material timing and cancel rules.
	/// </summary>
	[System.Serializable]
	public class ComboData
	{
		public AnimationClip _anim;
		public float _blendInTime = -1f;
		public float _blendOutTime = -1f;
		public float _nextFrameTime = -1f;
		public float _animPlaySpeed				  = 1f;

		public ComboTransitData _comboTransitData;

		public Transform _attackStartEffect;//weapon에 연결될 수도 있으니 그 경우엔 skipAttachment를 켤것

		public bool _linkAttackStartEffect;

		public Transform _afterImageEffect;	//잔영효과		

		public HitDetectContext[] _hitDetects;

		public bool _isCamShake_MaxCam			  = true;
		public string _camShakeName;

		public TorchCharacterController.ResistPriority _resistPriority;
		public bool _forceApplyRootMotion;

		public TorchCharacterController.SoundData[] _sounds;

		public TorchCharacterController.RadialBlurEvent[] _radialBlurEvents;

		public TorchCharacterController.AnimSyncEffectContext[] _animEffectContexts;

		public Material _customMaterial;
		public float _customMaterialStartTime;
		public float _customMaterialEndTime;

		public int _maxAllowHitCountPerTarget	  = 1;

		public bool _isCancelable_ByOtherAttack;
		public bool _isCancelable_ByMove;

		public float _customTailCutTime			  = 0f;

		public bool _hideWeaponElementalEffect;

		public int _singleAdditiveHitStatePriority;
		public int _singleAdditivePushPriority;

		/// <summary>
		/// Deep-copies the transit data, the resist priority and each hit-detect context. The clone
		/// shares the _sounds, _radialBlurEvents and _animEffectContexts arrays and every asset
		/// reference with the source. A null _comboTransitData, _hitDetects or _resistPriority
		/// makes it throw.
		/// </summary>
		public ComboData Clone()
		{
			ComboData _clone			= new ComboData();

			_clone._anim				= _anim;
			_clone._attackStartEffect	= _attackStartEffect;
			_clone._linkAttackStartEffect
										= _linkAttackStartEffect;
			_clone._afterImageEffect	= _afterImageEffect;

			_clone._blendInTime			  = _blendInTime;
			_clone._blendOutTime		  = _blendOutTime;
			_clone._nextFrameTime		  = _nextFrameTime;

			_clone._comboTransitData	  = _comboTransitData.Clone ();

			_clone._animPlaySpeed		  = _animPlaySpeed;

			// Array.Clone gives a same-length array holding the same references, and the loop then
			// replaces each slot with its own copy. Example: three hit detects give a new array of
			// three new contexts, none shared with the source.
			_clone._hitDetects			  = (HitDetectContext[])_hitDetects.Clone ();
			for ( int i = 0; i < _hitDetects.Length; ++i )
			{
				_clone._hitDetects[ i ]	  = _hitDetects[ i ].Clone ();
			}

			_clone._isCamShake_MaxCam	  = _isCamShake_MaxCam;
			_clone._camShakeName		  = _camShakeName;

			_clone._resistPriority		  = _resistPriority.Clone ();

			_clone._forceApplyRootMotion  = _forceApplyRootMotion;

			_clone._sounds				  = _sounds;

			_clone._radialBlurEvents	  = _radialBlurEvents;

			_clone._animEffectContexts	  = _animEffectContexts;

			_clone._customMaterial		  = _customMaterial;
			_clone._customMaterialStartTime
										  = _customMaterialStartTime;
			_clone._customMaterialEndTime = _customMaterialEndTime;

			_clone._isCancelable_ByOtherAttack
										  = _isCancelable_ByOtherAttack;
			_clone._isCancelable_ByMove	  = _isCancelable_ByMove;

			_clone._customTailCutTime	  = _customTailCutTime;

			_clone._maxAllowHitCountPerTarget
										  = _maxAllowHitCountPerTarget;

			_clone._hideWeaponElementalEffect
										  = _hideWeaponElementalEffect;

			_clone._singleAdditiveHitStatePriority
										  = _singleAdditiveHitStatePriority;

			_clone._singleAdditivePushPriority
										  = _singleAdditivePushPriority;


			return _clone;
		}
	}

	/// <summary>
	/// Timing and time-scale values for a counter attack; the time scale and duration both default
	/// to 0.1.
	/// </summary>
	[System.Serializable]
	public class CounterAttackContext
	{
		public float _minCounterBlockDuration;
		public float _counterSlowDelay;
		public float _counterSlowTimeScale		  = 0.1f;
		public float _counterSlowDuration		  = 0.1f;
		public float _counterSlowFadeOutTime;

		[HideInInspector]public Transform _preCounterAttackEffect;

		/// <summary>
		/// _preCounterAttackEffect is not copied, so the clone's value is null.
		/// </summary>
		public CounterAttackContext Clone()
		{
			return	new CounterAttackContext()
					{
						_minCounterBlockDuration= _minCounterBlockDuration,
						_counterSlowDelay		= _counterSlowDelay,
						_counterSlowTimeScale	= _counterSlowTimeScale,
						_counterSlowDuration	= _counterSlowDuration,
						_counterSlowFadeOutTime = _counterSlowFadeOutTime
					};
		}
	};

	[System.Serializable]
	public enum MeleeHitDetectMethod
	{
		e_HitDetect_Sphere,
		e_HitDetect_Capsule,
	};

	/// <summary>
	/// A melee skill: an ordered array of combo steps plus targeting, buff and counter-attack
	/// settings.
	/// </summary>
	[System.Serializable]
	public class Skill_Melee
	{
		public ComboData[] _combos;

		public bool _isRootMotion			  = true;
		public bool _isReqTarget			  = true;
		public float _autoTargetAngle		  = 90f;

		public TorchCharacterController.SkillBuffContext _skillBuff;

		public bool _isChasingTarget;
		public bool _isCounterAttack;
		public CounterAttackContext _counterAttackCtx;

		/// <summary>
		/// Deep-copies each combo step, the skill buff and the counter-attack context. _combos,
		/// _skillBuff and _counterAttackCtx must all be non-null, even when _isCounterAttack is
		/// false, or this throws.
		/// </summary>
		public Skill_Melee Clone()
		{
			Skill_Melee _clone				  = new Skill_Melee();

			// The array is cloned first only to get the right length; every slot is overwritten by
			// the loop below.
			_clone._combos					  = (ComboData[])_combos.Clone();
			for( int i = 0; i < _combos.Length; ++i )
			{
				_clone._combos[ i ]			  = _combos[ i ].Clone();
			}
			_clone._skillBuff				  = _skillBuff.Clone();

			_clone._isRootMotion			  = _isRootMotion;
			_clone._isReqTarget				  = _isReqTarget;
			_clone._autoTargetAngle			  = _autoTargetAngle;

			_clone._isChasingTarget			  = _isChasingTarget;
			_clone._isCounterAttack			  = _isCounterAttack;
			_clone._counterAttackCtx		  = _counterAttackCtx.Clone();

			return	_clone;
		}
	}

	/// <summary>
	/// One step of a projectile combo: animation, transition timing, projectile prefab with spawn
	/// delay and offset, damage, hit attributes and cancel rules.
	/// </summary>
	[System.Serializable]
	public class ProjectileComboData
	{
		public AnimationClip _anim;
		public float _animSpeed					  = 1f;

		public float _nextFrameTime				  = -1f;

		public ComboTransitData _comboTransitData;

		public float _manualBlendOutTime		  = -1f;	//Not used.

		public bool _isRootMotion				  = true;

		public Transform _prefab_Projectile;
		public float _spawnDelay;
		public Vector3 _spawnOffset;

		public TorchCharacterController.ResistPriority _resistPriority;

		public TorchCharacterController.SoundData[] _sounds;

		public TorchCharacterController.HitStatusAttr _applyAttr;

		public int _damage;

		public int _maxAllowHitCountPerTarget	  = 1;

		public bool _isCancelable_ByMove		  = true;
		public bool _isCancelable_ByOtherAttack	  = true;

		public float _customTailCutTime			  = 0f;

		public bool _isMaxSkillCam				  = false;
		public string _customMaxSkillCamName;

		public int _singleAdditiveHitStatePriority;
		public int _singleAdditivePushPriority;

		/// <summary>
		/// Deep-copies the transit data, the resist priority and the hit status attributes.
		/// _sounds, the animation and the projectile prefab are shared with the source. A null
		/// _comboTransitData, _resistPriority or _applyAttr makes it throw.
		/// </summary>
		public ProjectileComboData Clone()
		{
			ProjectileComboData _clone	  = new ProjectileComboData();

			_clone._anim				  = _anim;
			_clone._animSpeed			  = _animSpeed;

			_clone._nextFrameTime		  = _nextFrameTime;

			_clone._comboTransitData	  = _comboTransitData.Clone ();

			_clone._manualBlendOutTime	  = _manualBlendOutTime;

			_clone._prefab_Projectile	  = _prefab_Projectile;
			_clone._spawnDelay			  = _spawnDelay;
			_clone._spawnOffset			  = _spawnOffset;

			_clone._resistPriority		  = _resistPriority.Clone ();

			_clone._sounds				  = _sounds;

			_clone._applyAttr			  = new TorchCharacterController.HitStatusAttr();
			_applyAttr.CopyTo( _clone._applyAttr );

			_clone._damage				  = _damage;

			_clone._isRootMotion		  = _isRootMotion;

			_clone._isCancelable_ByMove	  = _isCancelable_ByMove;
			_clone._isCancelable_ByOtherAttack
										  = _isCancelable_ByOtherAttack;

			_clone._maxAllowHitCountPerTarget
										  = _maxAllowHitCountPerTarget;

			_clone._customTailCutTime	  = _customTailCutTime;

			_clone._isMaxSkillCam		  = _isMaxSkillCam;
			_clone._customMaxSkillCamName = _customMaxSkillCamName;

			_clone._singleAdditiveHitStatePriority
										  = _singleAdditiveHitStatePriority;

			_clone._singleAdditivePushPriority
										  = _singleAdditivePushPriority;

			return _clone;
		}
	};


	/// <summary>
	/// A material with a start time, an end time and a part type. It has no Clone, so every holder
	/// that copies the array shares these objects.
	/// </summary>
	[System.Serializable]
	public class CustomMaterialContext
	{
		public Material _material;
		public float _startTime;
		public float _endTime;

		public TorchCharacterController.PART_MATERIAL_TYPE _type;
	};

	/// <summary>
	/// A projectile skill: effects, projectile prefab, animation timing, damage, camera shake,
	/// custom materials, a buff and optional projectile combo steps.
	/// </summary>
	[System.Serializable]
	public class Skill_Projectile
	{
		public WeaponUseCase _weaponUseCase;

		public Transform _attackStartEffect;//weapon에 연결될 수도 있으니 그 경우엔 skipAttachment를 켤것
		public bool _linkAttackStartEffect;

		public Transform _afterImageEffect;	//잔영효과
		public Transform _projectileSpawnEffect;
		public Transform _prefab_Projectile;
		public bool _destroyProjectileWhenReset;

		public float _targetSearchAngle;

		public bool _isRootMotion				  = true;

		public bool _isReqTarget				  = true;

		public AnimationClip _anim;
		public float _animPlaySpeed				  = 1f;
		public float _blendInTime = -1f;
		public float _spawnDelay;

		public float _manualBlendOutTime		  = -1f;	//Not used.

		public bool _isCancelable_ByMove		  = true;
		public bool _isCancelable_ByOtherAttack	  = true;

		public float _customTailCutTime			  = 0f;

		public Vector3 _spawnOffset;

		public TorchCharacterController.ResistPriority _resistPriority;

		public TorchCharacterController.SoundData[] _sounds;

		public TorchCharacterController.HitStatusAttr _applyAttr;

		public TorchCharacterController.DamageType _damageType;
		public int _damage;

		public bool _isCamShake_MaxCam;
		public string _camShakeName;

		public CustomMaterialContext[] _customMaterials;

		public TorchCharacterController.SkillBuffContext _skillBuff;

		public bool _isProjectileCombo;
		public ProjectileComboData[] _projCombos;

		public TorchCharacterController.RadialBlurEvent[] _radialBlurEvents;

		public bool _needToSyncDamageDisplay	  = false;

		public int _maxAllowHitCountPerTarget	  = 1;

		public bool _hideWeaponElementalEffect;

		public int _singleAdditiveHitStatePriority;
		public int _singleAdditivePushPriority;

		public TorchCharacterController.AnimSyncEffectContext[] _animEffectContexts;

		/// <summary>
		/// Deep-copies the resist priority, the hit status attributes, the skill buff and each
		/// projectile combo step. The _customMaterials, _sounds, _radialBlurEvents and
		/// _animEffectContexts arrays are shared. _projCombos is cloned whatever _isProjectileCombo
		/// holds, so it must be non-null even for non-combo skills.
		/// </summary>
		public Skill_Projectile Clone()
		{
			Skill_Projectile _clone		  = new Skill_Projectile();

			_clone._weaponUseCase		  = _weaponUseCase;

			_clone._attackStartEffect	  = _attackStartEffect;
			_clone._linkAttackStartEffect		  = _linkAttackStartEffect;

			_clone._afterImageEffect	  = _afterImageEffect;
			_clone._projectileSpawnEffect
										  = _projectileSpawnEffect;

			_clone._prefab_Projectile	  = _prefab_Projectile;
			_clone._destroyProjectileWhenReset
										  = _destroyProjectileWhenReset;

			_clone._targetSearchAngle	  = _targetSearchAngle;

			_clone._animPlaySpeed		  = _animPlaySpeed;
			_clone._anim				  = _anim;
			_clone._spawnDelay			  = _spawnDelay;
			_clone._blendInTime			  = _blendInTime;
			_clone._manualBlendOutTime	  = _manualBlendOutTime;
			_clone._customTailCutTime	  = _customTailCutTime;
			_clone._isCancelable_ByMove	  = _isCancelable_ByMove;
			_clone._isCancelable_ByOtherAttack
										  = _isCancelable_ByOtherAttack;
			_clone._spawnOffset			  = _spawnOffset;
			
			_clone._resistPriority		  = _resistPriority.Clone ();

			_clone._sounds				  = _sounds;

			_clone._applyAttr			  = new TorchCharacterController.HitStatusAttr();
			_applyAttr.CopyTo( _clone._applyAttr );

			_clone._damageType			  = _damageType;
			_clone._damage				  = _damage;

			_clone._isCamShake_MaxCam	  = _isCamShake_MaxCam;
			_clone._camShakeName		  = _camShakeName;

			_clone._customMaterials		  = _customMaterials;

			_clone._skillBuff			  = _skillBuff.Clone ();

			_clone._isRootMotion		  = _isRootMotion;
			_clone._isProjectileCombo	  = _isProjectileCombo;
			// As in the melee clone, the copied array only sets the length, and each slot then
			// gets its own ProjectileComboData copy.
			_clone._projCombos			  = (ProjectileComboData[])_projCombos.Clone();
			for( int i = 0; i < _projCombos.Length; ++i )
			{
				_clone._projCombos[i]	  = _projCombos[i].Clone();
			}

			_clone._isReqTarget			  = _isReqTarget;
			_clone._maxAllowHitCountPerTarget
										  = _maxAllowHitCountPerTarget;

			_clone._radialBlurEvents	  = _radialBlurEvents;

			_clone._needToSyncDamageDisplay
										  = _needToSyncDamageDisplay;

			_clone._hideWeaponElementalEffect
										  = _hideWeaponElementalEffect;

			_clone._singleAdditiveHitStatePriority
										  = _singleAdditiveHitStatePriority;

			_clone._singleAdditivePushPriority
										  = _singleAdditivePushPriority;

			_clone._animEffectContexts	  = _animEffectContexts;

			return _clone;
		}
	};

	/// <summary>
	/// Settings for a skill that charges before firing: charging and charge-end animations with
	/// their speeds, weapon effect, end-projectile spawn values, transition and blend times, fire
	/// sound and oscillation values.
	/// </summary>
	[System.Serializable]
	public class SkillChargeContext
	{
		public bool _isChargeSkill;

		public AnimationClip _animCharging;
		public float _animChargingSpeed					= 1f;

		public AnimationClip _animChargeEnd;
		public float _animChargeEndSpeed				= 1f;

		public Transform _chargingWeaponEffect;

		/// <summary>
		/// Runtime slots hidden from the inspector. Clone does not copy them, so each clone starts
		/// with both set to null.
		/// </summary>
		[HideInInspector]public GameObject _inst_chargingWeaponEffect1;
		[HideInInspector]public GameObject _inst_chargingWeaponEffect2;

		public float _spawnDelay_Charging;
		public Vector3 _spawnOffset_Charging;

		public Transform _prefab_Projectile_ChargeEnd;
		public float _spawnDelay_ChargeEnd;
		public Vector3 _spawnOffset_ChargeEnd;

		public float _chargingToEndTransitTime;

		public float _blendInTimeToChargeEnd;

		public AudioClip _chargeFireSound;

		[HideInInspector]public float _finalChargeRatio					= 1f;

		public Vector3 _chargeOscillationMag				= Vector3.zero;
		public float _chargeOscillationNumber;
		public float _chargeOscillationBlendOutNumber;
		public float _chargeOscillationBlendOutTime			= 1f;
		public int _chargeOscillationStep					= 3;

		/// <summary>
		/// Copies every field except the two _inst_ effect objects. The clone carries the current
		/// _finalChargeRatio rather than resetting it to 1.
		/// </summary>
		public SkillChargeContext Clone()
		{
			return	new SkillChargeContext()
					{
						_isChargeSkill					= _isChargeSkill,

						_animCharging					= _animCharging,
						_animChargeEnd					= _animChargeEnd,

						_animChargingSpeed				= _animChargingSpeed,
						_animChargeEndSpeed				= _animChargeEndSpeed,

						_chargingWeaponEffect			= _chargingWeaponEffect,
						
						_spawnDelay_Charging			= _spawnDelay_Charging,
						_spawnOffset_Charging			= _spawnOffset_Charging,

						_prefab_Projectile_ChargeEnd	= _prefab_Projectile_ChargeEnd,
						_spawnDelay_ChargeEnd			= _spawnDelay_ChargeEnd,
						_spawnOffset_ChargeEnd			= _spawnOffset_ChargeEnd,

						_chargingToEndTransitTime		= _chargingToEndTransitTime,

						_blendInTimeToChargeEnd			= _blendInTimeToChargeEnd,

						_chargeFireSound				= _chargeFireSound,

						_finalChargeRatio				= _finalChargeRatio,

						_chargeOscillationMag			= _chargeOscillationMag,
						_chargeOscillationNumber		= _chargeOscillationNumber,
						_chargeOscillationBlendOutNumber= _chargeOscillationBlendOutNumber,
						_chargeOscillationBlendOutTime	= _chargeOscillationBlendOutTime,
						_chargeOscillationStep			= _chargeOscillationStep
					};
		}
	}

	[System.Serializable]
	public enum WeaponUseCase
	{
		e_Left,
		e_Right,
		e_Both,
		e_None
	}

	[System.Serializable]
	public enum ChargeSkillType
	{
		e_None,
		e_Charge_Ing,
		e_Charge_End
	}
	
	[System.Serializable]
	public enum SkillCategory
	{
		e_Melee,
		e_Projectile
	};

	[System.Serializable]
	public enum SkillPurpose
	{
		e_DamageDeal,
		e_Evade,
		e_Buff,
		e_LinkFromOtherSkill,
	}

	/// <summary>
	/// One skill entry as authored in a race's prefab: category, the three context objects, mana
	/// and cool time, level and ownership flags, UI materials and purpose.
	/// </summary>
	[System.Serializable]
	public class Skill
	{
		public string _comment;
		public int _skillIndex;

		public SkillCategory _skillCategory;

		public Skill_Melee _meleeContext;

		public Skill_Projectile _projContext;

		public SkillChargeContext _chargeContext;

		public SecureTypeForUnity.SecureFloat _requiredMana;

		public SecureTypeForUnity.SecureFloat _coolTime;

		public TorchCharacterController.SoundData[] _hitSounds;

		/// <summary>
		/// Runtime cool-time value hidden from the inspector; Clone resets it to 0 instead of
		/// copying it.
		/// </summary>
		[HideInInspector] public SecureTypeForUnity.SecureFloat _currCoolTime;
		public int _level						  = 1;

		public bool _equiped;
		public bool _learned;

		[HideInInspector] public ActiveSkillLevelData _levelData;

		public int _pvpPriority;

		public Material _uiMat;
		public Material _uiCooltimeMat;

		public bool _isInvincible;
		public bool _isHitPushResist;
		public float _maxRotationSpeed;

		public SkillPurpose _skillPurpose;
		public float _skillPurposeArg; /* for e_DamageDeal : damage percent value, for e_Evade : moving distance,*/

		/// <summary>
		/// Deep-copies the melee, projectile and charge contexts, so all three must be non-null
		/// whatever _skillCategory says. _comment is not copied, _currCoolTime starts at 0, and
		/// _levelData and _hitSounds are shared with the source.
		/// </summary>
		public Skill Clone()
		{
			return	new Skill()
					{
						_skillIndex		= _skillIndex,
						_skillCategory	= _skillCategory,

						_meleeContext	= _meleeContext.Clone(),

						_projContext	= _projContext.Clone (),

						_chargeContext	= _chargeContext.Clone (),

						_requiredMana	= _requiredMana,
						_coolTime		= _coolTime,

						_hitSounds		= _hitSounds,
						_currCoolTime	= (SecureFloat)0f,
						_level			= _level,
						_equiped		= _equiped,
						_learned		= _learned,
				
						_levelData		= _levelData,

						_pvpPriority	= _pvpPriority,

						_uiMat			= _uiMat,
						_uiCooltimeMat	= _uiCooltimeMat,

						_isInvincible	= _isInvincible,
						_isHitPushResist= _isHitPushResist,

						_maxRotationSpeed=_maxRotationSpeed,

						_skillPurpose	= _skillPurpose,
						_skillPurposeArg= _skillPurposeArg
					};
		}
	}

	/// <summary>
	/// A race id paired with that race's skills. The _skillList here can be null when the source
	/// prefab lacked a matching component.
	/// </summary>
	[System.Serializable]
	public class PCSkill
	{
		public TorchRaceContext.eRaceID _raceID;
		public Skill[] _skillList;
	}

	/// <summary>
	/// Resolves the singleton lazily. It uses the field set by Awake, else the first
	/// TorchPCSkillMgr found in the scene, else a new GameObject named TorchPCSkillMgr with the
	/// component added.
	/// </summary>
	private static TorchPCSkillMgr _instance		= null;
	public static TorchPCSkillMgr Instance
	{
		get
		{
			if( _instance == null )
			{
			    _instance	= FindObjectOfType( typeof ( TorchPCSkillMgr ) ) as TorchPCSkillMgr;

			    if( _instance == null )
				{
					GameObject _mgrObj	= new GameObject ();

					// AddComponent on an active new object runs Awake at once, which already sets
					// _instance; the FindObjectOfType below then assigns the same object again.
					_mgrObj.AddComponent< TorchPCSkillMgr >();

					_mgrObj.name		= "TorchPCSkillMgr";

					_instance			= FindObjectOfType( typeof ( TorchPCSkillMgr ) ) as TorchPCSkillMgr;
				}

			}

			return _instance;
		}
	}
	
	/// <summary>
	/// Separate cache for the simulated set, loaded from the _Simulated prefab variant. Every
	/// public method's isSimulated flag chooses between this list and _pcSkills.
	/// </summary>
	protected List< PCSkill > _pcSkills_Simulated = new List< PCSkill > ();
	/// <summary>
	/// Returns a new dictionary keyed by _skillIndex, holding a deep copy of each skill, so callers
	/// can change levels or cool times without touching the cached table. It loads synchronously on
	/// a cache miss and returns null when no prefab exists. Two skills with the same _skillIndex
	/// make Dictionary.Add throw, and a null _skillList makes the Length read throw.
	/// </summary>
	public Dictionary<int, Skill> CloneSkillList( TorchRaceContext.eRaceID raceId, bool isSimulated = false )
	{
		PCSkill _classSkill					  = GetPCSkill( raceId, isSimulated );

		if( _classSkill == null ) return null;

		Dictionary< int, Skill > _skillList	  = new Dictionary<int, Skill>();
		for ( int i = 0; i < (int)_classSkill._skillList.Length; ++i )
		{
			_skillList.Add ( _classSkill._skillList[ i ]._skillIndex, _classSkill._skillList[ i ].Clone ()  );
		}
			
		return _skillList;
	}

	/// <summary>
	/// Returns the cached array itself, not a copy, so changes made through it show up in every
	/// later lookup and clone. Returns null when there is no prefab; the array can also be null
	/// when the prefab had no matching component.
	/// </summary>
	public Skill[] GetSkillList( TorchRaceContext.eRaceID raceId, bool isSimulated = false )
	{
		PCSkill _classSkill					  = GetPCSkill( raceId, isSimulated );

		if( _classSkill == null ) return null;

		return _classSkill._skillList;
	}

	/// <summary>
	/// Linear search of the cached table where the first matching index wins. A negative index
	/// returns null before any loading. The Skill returned is the cached instance, not a copy.
	/// </summary>
	public Skill GetSkill( TorchRaceContext.eRaceID raceId, int skillIndex, bool isSimulated = false )
	{
		PCSkill _classSkill					  = GetPCSkill( raceId, isSimulated );

		if( _classSkill == null ) return null;

		if( skillIndex < 0 ) return null;

		foreach ( Skill _skill in _classSkill._skillList ) {
			if( _skill._skillIndex == skillIndex )
			{
				return _skill;
			}
		}

		return null;
	}

	/// <summary>
	/// Coroutine that fills the same cache as GetPCSkill but loads through the asset bundle manager
	/// instead of Resources. It ends at once if the race is already cached; otherwise it waits for
	/// the request, unloads the bundle by asset name, builds the table and caches it.
	/// </summary>
	public IEnumerator PreLoadSkillTableAsync( TorchRaceContext.eRaceID raceId, bool isSimulated = false )
	{
		List< PCSkill > pcSkills			= isSimulated? _pcSkills_Simulated : _pcSkills;

		for( int i = 0; i < pcSkills.Count; ++i )
		{
			if( pcSkills[i]._raceID == raceId ) yield break;
		}

		// Substring(2) drops the first two characters of the enum name. Example: a value named
		// e_Abc gives Abc, then PCSkill_Abc, or PCSkill_Abc_Simulated. A name shorter than two
		// characters makes Substring throw.
		string className	= raceId.ToString().Substring(2);

		string prefabName	= "PCSkill_" + className;

		if( isSimulated ) prefabName += "_Simulated";

		AssetBundleRequest request	= AssetBundleManager.Instance.getGameObjectAsync( prefabName, null );

		yield return request;

		GameObject prefab			= request.asset as GameObject;

		AssetBundleManager.Instance.unloadAssetBundleByAssetName( prefabName );

		PCSkill classSkill			= createClassSkill( raceId, prefab );

		pcSkills.Add( classSkill );
	}

	/// <summary>
	/// Cache lookup with a synchronous fallback to Resources.Load under the same name rule as the
	/// async loader. When the prefab is missing it returns null and caches nothing, so each later
	/// call tries the load again.
	/// </summary>
	private PCSkill GetPCSkill( TorchRaceContext.eRaceID raceId, bool isSimulated = false )
	{
		List< PCSkill > pcSkills			= isSimulated? _pcSkills_Simulated : _pcSkills;

		for( int i = 0; i < pcSkills.Count; ++i )
		{
			if( pcSkills[i]._raceID == raceId ) return pcSkills[i];
		}

		string className	= raceId.ToString().Substring(2);

		string prefabName	= "PCSkill_" + className;

		if( isSimulated ) prefabName += "_Simulated";

		GameObject prefab	= Resources.Load( prefabName ) as GameObject;

		if( null == prefab ) return null;

		PCSkill classSkill	= createClassSkill( raceId, prefab );

		pcSkills.Add( classSkill );

		return classSkill;
	}

	/// <summary>
	/// Instantiates the prefab only to read its TorchPCActiveSkill component, then destroys the
	/// instance. Skills are copied only when the component exists and its race matches raceId;
	/// otherwise the returned PCSkill keeps a null _skillList, and callers still cache it.
	/// </summary>
	private PCSkill createClassSkill( TorchRaceContext.eRaceID raceId, GameObject prefab )
	{
		PCSkill classSkill			= new PCSkill();

		classSkill._raceID			= raceId;

		GameObject inst				= GameObject.Instantiate( prefab ) as GameObject;

		TorchPCActiveSkill pcSkill	= inst.GetComponent< TorchPCActiveSkill > ();

		if ( null != pcSkill && pcSkill._pcSkill._raceID == raceId )
		{
			PCSkill _oPcSkill		= pcSkill._pcSkill;
			
			// Each skill is cloned so the cache keeps no references into the temporary instance
			// that is destroyed below.
			classSkill._skillList	= (Skill[]) _oPcSkill._skillList.Clone();
			for ( int i = 0; i < _oPcSkill._skillList.Length; ++i )
			{
				classSkill._skillList[ i ] = _oPcSkill._skillList[ i ].Clone ();
			}
		}

		// Destroy is deferred to the end of the frame and is only allowed in play mode, so
		// edit-mode calls use DestroyImmediate instead.
		if( Application.isPlaying ) Destroy( inst );
		else DestroyImmediate( inst );

		return classSkill;
	}

	/// <summary>
	/// Claims the singleton slot and marks the object to persist across scene loads, so the cached
	/// tables outlive scene changes.
	/// </summary>
	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(transform.gameObject);
		DontDestroyOnLoad(this);

		// PreLoading 할 table.
		SkillTable _skillTable = SkillTable.Instance;
	}
}
