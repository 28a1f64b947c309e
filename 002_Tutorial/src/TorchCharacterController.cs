/*
 * Base MonoBehaviour for every combat character: it holds HP, mana, team, object id and a state
 * enum, and turns hits, buffs and debuffs into HP changes, stat modifiers and visual feedback.
 * Hits arrive on one of two paths. ProcessHit_Local computes damage on the client.
 * ProcessHit_Simulated applies a result the server has already decided, including death, ring-out
 * and push flags. Each timed buff or debuff runs as a coroutine started and stopped by its string
 * name, so a new application restarts the old one; the coroutines share the modifier fields that
 * MoveSpeedFactor and the Add*Per properties combine. Tinting, x-ray swaps and rim lighting all
 * work on a per-index cache of up to nine skinned meshes and their original materials, which
 * CollectAllSkinnedMeshes fills in Start and OnDestroy releases.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SecureTypeForUnity;

/// <summary>
/// Subclasses such as the mob AI and the local and simulated PC controllers override the virtual
/// hooks (HitEffect, CalcDamage, Kill, DestroyChar and others), while this class keeps the shared
/// state and the coroutines that act on it.
/// </summary>
public class TorchCharacterController : MonoBehaviour {
    /// <summary>
    /// A squared distance, 4 × 0.01 = 0.04, which equals 0.2 squared, so it can be compared against
    /// Vector3.sqrMagnitude without taking a square root.
    /// </summary>
    protected const float sqr_MaxSyncDistThreshold = 4f * 0.01f;
    #region Define
    [System.Serializable]
    public enum DamageType {
        Damage_Physical = 0,
        Damage_Fire,
        Damage_Ice,
        Damage_Poision,
        Damage_Lightning,
        Damage_None,
        Damage_MaxType,
    }

    [System.Serializable]
    public enum DebuffType
    {
        Debuff_None = 0,
        Debuff_Fire,
        Debuff_Ice,
        Debuff_Poison,
        Debuff_Lightning,
        Debuff_Slow,
        Debuff_Bleed,
        Debuff_AddHP,
        Debuff_AddMP,
        Debuff_AddArmor,
        Debuff_AddAttack,
        Debuff_AddAllResist,
        Debuff_AddFireResist,
        Debuff_AddIceResist,
        Debuff_AddPoisonResist,
        Debuff_AddLightningResist,
        Debuff_BloodSuck,
        Debuff_BloodSuck_Savage,
        Debuff_MaxType,
    }

    [System.Serializable]
    public enum HitStateCase
    {
        e_HitState_None = 0,
        e_HitState_Standing,
        e_HitState_Knockdown,
        e_HitState_Stunned,
        e_HitState_FallDown,
    }

    /// <summary>
    /// Filter used by checkType so material swaps can target only the weapons, only the body, or
    /// all cached meshes.
    /// </summary>
    public enum PART_MATERIAL_TYPE {
        ALL = 0,
        LEFT_WEAPON = 1,
        RIGHT_WEAPON = 2,
        BODY = 3,
    }

    /// <summary>
    /// Selects which lazily created PVP effect Show_PVPEffect toggles under _buffEffectPlacer.
    /// </summary>
    public enum PVPEffectType {
        e_PowerUp = 0,
        e_DefenseUp,
        e_AcquireUltimateSkill,
        e_MoveSpeedUp,
    }

    [System.Serializable]
    public enum eCharState
    {
        e_Idle = 0,
        e_Move_Sync,    // 자신의 캐릭터에을 이동하기 전에 계산하여 이동시키는 상태(MoveChar_Simulated상태) - 타 유저 캐릭터, AI
        e_Move_Running,
        e_SkillAttack_Melee,
        e_SkillAttack_Projectile,
        e_Hit_Standing,
        e_Hit_Knockdowned,
        e_Hit_Stunned,
        e_Hit_FallDown,
        e_Dead,

        Num_of_CharState
    }

    [System.Serializable]
    public enum SkillBuffType {
        Buff_None = 0,
        Buff_AddArmor,
        Buff_AddHP,
        Buff_AddMP,
        Buff_Inc_AttackSpeed,
        Buff_Inc_MoveSpeed,
        Buff_Inc_OverallSpeed,
        Buff_AddAttack,
        Buff_Invincible,
        Buff_AddAllResist,
        Buff_AddFireResist,
        Buff_AddIceResist,
        Buff_AddPoisonResist,
        Buff_AddLightningResist,
        Buff_SuperArmor,
        Buff_AddAttackSuperArmor,
        Buff_Rage,
        Buff_MaxType,
    }

    /// <summary>
    /// Team comparison decides heal versus attack validity in IsValidAttackTarget and which
    /// characters lightning splash can reach.
    /// </summary>
    public enum TeamID {
        e_NoTeam = 0,
        e_SingleTeam = 1,
        e_RedTeam = 2,
        e_BlueTeam = 3,

        e_Mob = 9,
		e_BgObject = 10,
    }
    #endregion
 
    /// <summary>
    /// Raw backing field, public so the inspector can show it; code should write through the
    /// _charState property.
    /// </summary>
    public eCharState __charState;
    public AnimContext _animContext;
    public DebugContext _debugContext;
    /// <summary>
    /// Looked up in Start and switched to externally managed XZ-only translation.
    /// </summary>
    protected RootMotionComputer _rootMotionComputer;
    protected bool _applyRootMotion;
    protected bool _knockdownStandUp;
    protected bool _isEasingOutRootMotion;
    protected Transform _mainTarget;
    protected Transform _currAttacker;
    protected string _currAttackAnimName; // only used when syncing projectiles

    /// <summary>
    /// Set by Recycle so a later Start does not re-collect skinned meshes and overwrite the cached
    /// original materials.
    /// </summary>
    protected bool _isRecycled;
    /// <summary>
    /// These flags are shared by the fire, ice and poison coroutines; each one tints the body only
    /// while the other elements are not tinting, and the hit-colour coroutine gives way while any
    /// of them is set.
    /// </summary>
    protected bool _isUpdatingElementalHitColor;
    protected bool _isUpdatingElementalFireColor;
    protected bool _isUpdatingElementalIceColor;
    protected bool _isUpdatingElementalPoisonColor;

    /// <summary>
    /// While set, PlayCinematicAnim stops the "MoveToIdle" coroutine and clears root-motion easing.
    /// </summary>
    public bool _isMoveToIdleTransit;

    public Transform _rageModeEffect;

    private TorchItemDef.ItemData _avatarWeaponItemData;
    private TorchItemDef.ItemData _avatarCostumeItemData;

    /// <summary>
    /// Compared against the attacker's priority in CalcResist; the PVP solo variant is used when
    /// the game is in PVP solo mode.
    /// </summary>
    public ResistPriority _resistPriority;
    public ResistPriority _resistPVPSoloPriority;
    /// <summary>
    /// ProcessHit_Simulated sets this to the attacking skill's PVP priority for light hits and to
    /// 100 for everything else.
    /// </summary>
    protected int _lastHit_PVPPriority = 10; // 숫자가 클수록 높은 값이다.

    public Transform _charShadow;
    [HideInInspector]
    public bool _isDynamicShadow;
    public Transform _dynamicShadow;
    public Transform _hitReactionParentBone;    // hitReaction을 mixingTransform으로 적용할 때 hit reaction애니메이션을 mixing할 bone
    public bool _doNotApplyHitReaction;         // trigger등에나 적용시키기 위한 hitReaction 무시플래그

    public bool _isHitReacting;
    protected bool _isHitReactingByMixingTransform;

    [HideInInspector]
    public bool _isPC;      // PC인지 Mob인지 indication(MOB인 경우 serverPos기준으로 데미지 판정)
    [HideInInspector]
    public int _objectId;   // MOB인 경우 serverPos 백업용, PC인경우 애니메이션 판정 용(PCLocalController)
    public TorchRaceContext.eRaceID _objectType;
	/// <summary>
	/// Only reachable through SetTeamID and GetTeamID.
	/// </summary>
	private TeamID _teamID;
    protected IsometricCameraController _camController;

    /// <summary>
    /// Stored as SecureFloat and converted implicitly wherever float arithmetic is done on them.
    /// </summary>
    public SecureFloat _MaxHP;//input.
    public SecureFloat _currHP;//input.
    // 기본 Hp와 Mana는 정석적으로 바뀔 일이 없으니까, 추후에 아바타의 경우에만 별도의 처리를 해줄 예정

    [HideInInspector]
    public SecureFloat _MaxMana;//input
    [HideInInspector]
    public SecureFloat _currMana;//input.

    // X_ray processing.
    protected bool _isXRayed;

    public Color _charHitColor;           // 일반 공격을 받았을 때 캐릭터의 컬러
    protected bool _isUpdatingHitColor;
    private bool _isUpdatingShadowColor;

    public Transform _hitEffectPos;         // :: mana shield가 deactive상태일때만 처리됨
    protected int _hitDamage;
    public Color _hitDamageColor;     // 일반 공격을 받았을 때 Damage Text에 사용되는 컬러
	
    protected UIRootController _uiController;

    public Transform _debuffEffectPlacer_HeadUp;

    /// <summary>
    /// Debuff and buff effect instances are created on first use by the matching coroutine and
    /// afterwards only toggled active, so each type has at most one instance per character.
    /// </summary>
    protected Transform _debuffEffect_Fire;
    protected Transform _debuffEffect_Ice;
    protected Transform _debuffEffect_Poison;
    protected Transform _debuffEffect_Bleed;
    protected Transform _debuffEffect_Slow;
    protected Transform _debuffEffect_AddHP;
    protected Transform _debuffEffect_AddMP;
    protected Transform _debuffEffect_AddAttack;
    protected Transform _debuffEffect_AddArmor;
    protected Transform _debuffEffect_AddAllResist;
    protected Transform _debuffEffect_AddFireResist;
    protected Transform _debuffEffect_AddIceResist;
    protected Transform _debuffEffect_AddPoisonResist;
    protected Transform _debuffEffect_AddLightningResist;
    public Transform _debuffEffect_Lightning;
    protected Transform _stunEffect;

    /// <summary>
    /// RepositionBuffEffect and the buff coroutines fall back to _debuffEffectPlacer_HeadUp when
    /// this is not assigned.
    /// </summary>
    public Transform _buffEffectPlacer;
    protected Transform _pvpEffect_DefenseUp;
    protected Transform _pvpEffect_Acquire_UltimateSkill;
    protected Transform _pvpEffect_MoveSpeedUp;
    protected Transform _pvpEffect_PowerUp;

    public Transform _leftWeaponSocket;
    public Transform _rightWeaponSocket;
    public Transform _leftWeaponEffectRoot;
    public Transform _rightWeaponEffectRoot;

    /// <summary>
    /// checkType compares cached mesh transforms against these two to tell weapons from body parts.
    /// </summary>
    [HideInInspector]
    public Transform _leftWeapon;       // weapon transform in left-weapon-socket
    [HideInInspector]
    public Transform _rightWeapon;      // weapon transform in right-weapon-socket

    // Weapon材質
    [HideInInspector]
    public Material _weaponMat;

    // Weapon효과 : 무기쪽에 붙는 효과(돌격병의 랜스 화염, 메즈가이어의 양손검 각성 등)
    protected Transform _leftWeaponElemental;
    /// <summary>
    /// Replaced (old instance destroyed) every time DisplayWeaponElemental or
    /// DisplayAvatarWeaponEffect runs.
    /// </summary>
    protected Transform _rightWeaponElemental;
    protected TorchItemDef.ItemData.OptionName _currWeaponElementalOption;


    public Transform _wingSocket;
    [HideInInspector]
    public Transform _attachedWing;

    [HideInInspector]
    public bool _isPushedByHit;
    [HideInInspector]
    public bool _isWaitForRingOut;

    protected TorchPCSkillMgr.ChargeSkillType _currChargeSkillType;

    #region private_member
    private string _owner_netid;
    /// <summary>
    /// Toggled only by ToggleJuggernautState; Process_FlickerJuggernautState stops early once it
    /// turns false.
    /// </summary>
    private bool _juggernautState;
    #endregion

    #region Function_Object
    // PVP > Warlock>FreezingZone
    // IsInvincible, EnableInvincible에 의해서 Mob(TorchMobAIController)의 경우공 함수포인트를 바꾸어준 뒤,, 그 함수가 HitSim에서 호출되도록.
    // PC은 쓸일 없음.
    // LOCAL_HIT SIM 양쪽에서 모두 쓰인다는 것을 확인하지만, Mob이 아직 서버에서 완벽히 동작하지 않으니까, 조금 기다려보자.
    public System.Func<TorchCharacterController, bool> IsInvincible = (controller) =>
    {
        // For mobs the character counts as invincible while either its own flag is set or its AI
        // context reports warping; others use only _isInvincible. The delegate is an instance
        // field, so it can be swapped per character.
        TorchMobAIController mobController = controller as TorchMobAIController;
        if (null != mobController) return mobController._isInvincible || mobController.aiContext._isWarping;
        return controller._isInvincible;
    };

    /// <summary>
    /// Default setter used by the resurrect-invincibility coroutine, StopResurrectInvincible and
    /// the juggernaut toggle.
    /// </summary>
    public System.Action<TorchCharacterController, bool> EnableInvincible = (controller, enable) =>
    {
        controller._isInvincible = enable;
    };

    /// <summary>
    /// Raised from Start with the character's own transform once the controller begins running.
    /// </summary>
    public delegate void OnCharCreated(Transform charTransform);
    public event OnCharCreated EvtCharCreate;

    public delegate void OnCharDestroyed(Transform charTransform);
    public event OnCharDestroyed EvtCharDestroy;
    #endregion
    #region property_get_set
    /// <summary>
    /// Keyed by buff type; UpdateSkillBuffStates counts each entry down and ClearSkillBuffState
    /// undoes its modifier when it expires.
    /// </summary>
    protected Dictionary<SkillBuffType, SkillBuffContext> _skillBuffList = new Dictionary<SkillBuffType, SkillBuffContext>();
    /// <summary>
    /// Buff and debuff modifiers are kept apart so a debuff ending (StopAllDebuffEffects zeroes all
    /// debuff fields) leaves active buffs untouched; the properties below combine them.
    /// </summary>
    protected SecureFloat _buffAddMoveSpeedPer = 0f;
    protected SecureFloat _buffAddAttackSpeedPer = 0f;
    protected SecureFloat _buffAddAllResistPer = 0f;
    protected SecureFloat _buffAddFireResistPer = 0f;
    protected SecureFloat _buffAddIceResistPer = 0f;
    protected SecureFloat _buffAddPoisonResistPer = 0f;
    protected SecureFloat _buffAddLightningResistPer = 0f;
    protected SecureFloat _debuffAddMoveSpeedPer = 0f;
    protected SecureFloat _debuffAddAttackSpeedPer = 0f;
    protected SecureFloat _buffBallMoveSpeedFactor = 1f;
    /// <summary>
    /// Speed multiplier applied by Process_BuffRage through SetSpeedModifier and undone by
    /// ResetSpeedModifier.
    /// </summary>
    protected SecureFloat _RAGE_MODE_SPEEDMODIFIER = 1.1f;
    protected SecureFloat _rageSpeedFactor = 1f;

    protected SecureFloat _buffAddAttackPer = 0f;
    protected SecureFloat _buffAddArmorPer = 0f;
    protected SecureFloat _debuffAddAttackPer = 0f;
    protected SecureFloat _debuffAddArmorPer = 0f;
    //기존 Resist 컨트롤, 강퀵 별로 측정할 수 있는 벨런스가 아니니까 최대최소값 조절해주기
    protected SecureFloat _debuffAddAllResistPer = 0f;
    protected SecureFloat _debuffAddFireResistPer = 0f;
    protected SecureFloat _debuffAddIceResistPer = 0f;
    protected SecureFloat _debuffAddPoisonResistPer = 0f;
    protected SecureFloat _debuffAddLightningResistPer = 0f;

    /// <summary>
    /// Starts at 1 and is reset to 1 by ResetDamageReductionModifier.
    /// </summary>
    protected SecureFloat _damageReductionModifier = 1f;
    /// <summary>
    /// While true, ResetBodyColor and UpdateCharShadowColor return early so the super-armor
    /// material is not recoloured.
    /// </summary>
    protected SecureBool _isBuffInvincibleState = false;
    protected SecureBool _isBuffHitPushResistState = false;
    protected SecureBool _isInvincible = false;

    /// <summary>
    /// Describes the push or pull that Process_PushByHit consumes frame by frame, including its own
    /// elapsed time.
    /// </summary>
    protected PushBackContext _currPushContext = new PushBackContext();
    protected Vector3 _originalLocalScale = Vector3.one;
    protected Vector3 _floorConfirmationPos = Vector3.zero;
    /// <summary>
    /// Last known position that had floor under it; Kill and Process_PushByHit fall back to it when
    /// no floor is found.
    /// </summary>
    public Vector3 _prevPos = Vector3.zero;
    public float _intervalForXRayCheck = 0.3f;
    protected Color _baseColorXRay = Color.white;
    /// <summary>
    /// These four arrays are parallel by index: a mesh transform, its original material instance,
    /// its original colour and its original rim colour.
    /// </summary>
    protected Transform[] _skinnedMeshes = new Transform[MAX_PART_CNT];
    public float _hitColorUpdateDuration = 0.6f;
    public float _charHitColorBoost = 1f;
    protected Material[] _skinnedMeshMaterials = new Material[MAX_PART_CNT];
    protected Color[] _skinnedMeshColors = new Color[MAX_PART_CNT];
    protected Color[] _skinnedMeshRimColors = new Color[MAX_PART_CNT];
    public float _hitEffectScale = 1f;
    public Color _addHPColor = Color.green;
    public Color _addMPColor = Color.cyan;
    [HideInInspector]
    public HitStatusAttr _tweakedAttr = new HitStatusAttr();
    protected Quaternion _ringOutRot = Quaternion.identity;
    protected DebuffAttackContext _debuffAttackContext = new DebuffAttackContext();

    /// <summary>
    /// Layer numbers must match the project's layer settings; each mask below is 1 shifted by its
    /// layer number.
    /// </summary>
    public static int TransparentFXLayer = 1;
    public static int charPCLayer = 8;
    public static int charMobLayer = 13;
    public static int charInteractiveObjLayer = 20;
    public static int bgLayer = 10;
    public static int uiInteractiveLayer = 11;
    public static int spawnLayer = 14;
    public static int itemLayer = 15;
    public static int bgObjLayer = 16;
    public static int bgVericalCollisionLayer = 17;
    public static int uiStaticLayer = 18;
    public static int bgFarPlaneLayer = 21;
    public static int bgDynamicObstacleLayer = 22;
    public static int bgXRayCollisionLayer = 23;
    public static int pcCheckVerticalCollisionLayer = 24;
    public static int bgRingOutCollisionLayer = 26;
    public static int shadowReceiveLayer = 27;
    public static int shadowCasterLayer = 28;
    public static int uiCutSceneLayer = 30;
    public static int charShadowCollisionLayer = 31;
    public static int TransparentFXLayerMask = 1 << TransparentFXLayer;
    public static int charPCLayerMask = 1 << charPCLayer;
    public static int charMobLayerMask = 1 << charMobLayer;
    public static int charInteractiveObjLayerMask = 1 << charInteractiveObjLayer;
    /// <summary>
    /// With layers 8, 13 and 20 this is 256 + 8192 + 1048576 = 1057024, which lets the lightning
    /// splash overlap test find PCs, mobs and interactive objects in one query.
    /// </summary>
    public static int charLayerMask = charPCLayerMask | charMobLayerMask | charInteractiveObjLayerMask;
    public static int bgLayerMask = 1 << bgLayer;
    public static int uiInteractiveLayerMask = 1 << uiInteractiveLayer;
    public static int uiStaticLayerMask = 1 << uiStaticLayer;
    public static int uiCutSceneLayerMask = 1 << uiCutSceneLayer;
    public static int spawnLayerMask = 1 << spawnLayer;
    public static int itemLayerMask = 1 << itemLayer;
    public static int bgObjLayerMask = 1 << bgObjLayer;
    public static int bgVerticalCollisionLayerMask = 1 << bgVericalCollisionLayer;
    public static int bgFarPlaneLayerMask = 1 << bgFarPlaneLayer;
    public static int bgDynamicObstacleLayerMask = 1 << bgDynamicObstacleLayer;
    public static int bgXRayCollisionLayerMask = 1 << bgXRayCollisionLayer;
    public static int pcCheckVerticalCollisionLayerMask = 1 << pcCheckVerticalCollisionLayer;
    public static int uiLayerMask = uiInteractiveLayerMask | uiStaticLayerMask;
    public static int bgRingOutCollisionLayerMask = 1 << bgRingOutCollisionLayer;
    public static int shadowReceiveLayerMask = 1 << shadowReceiveLayer;
    public static int shadowCasterLayerMask = 1 << shadowCasterLayer;
    public static int charShadowCollisionLayerMask = 1 << charShadowCollisionLayer;
    /// <summary>
    /// Upper bound on cached skinned meshes; CollectAllSkinnedMeshes stops after this many.
    /// </summary>
    private static int MAX_PART_CNT = 9;
    private static Vector3[] linkBiasVecs = new Vector3[] { Vector3.zero, Vector3.forward, Vector3.right, 0.5f * Vector3.up, Vector3.left };

    public TorchItemDef.ItemData AvatarWeaponItemData
    {
        get
        {
            return _avatarWeaponItemData;
        }
        set
        {
            _avatarWeaponItemData = value;
        }
    }
    public TorchItemDef.ItemData AvatarCostumeItemData
    {
        get
        {
            return _avatarCostumeItemData;
        }
        set
        {
            _avatarCostumeItemData = value;
        }
    }

    /// <summary>
    /// Multiplies all speed sources and clamps below at 0. Example: buff 0.2, debuff -0.5, rage
    /// 1.1, buff ball 1 gives 1.2 × 0.5 × 1.1 × 1 = 0.66; a debuff of -1.5 gives a negative product
    /// that is clamped to 0.
    /// </summary>
    public virtual float MoveSpeedFactor {
        get
        {
            float val = (1 + _buffAddMoveSpeedPer) * (1 + _debuffAddMoveSpeedPer) * _rageSpeedFactor * _buffBallMoveSpeedFactor;
            if(val < 0f)
                val = 0;
            return val;
        }
    }
    /// <summary>
    /// Same rule as MoveSpeedFactor without the buff-ball factor; GetAttackSpeedRate exposes it.
    /// </summary>
    protected float AttackSpeedFactor {
        get
        {
            float val = (1 + _buffAddAttackSpeedPer) * (1 + _debuffAddAttackSpeedPer) * _rageSpeedFactor;
            if(val < 0f)
                val = 0;
            return val;
        }       
    }
    /// <summary>
    /// Buff and debuff percentages are added, so a buff of 0.3 and a debuff of -0.1 give 0.2.
    /// </summary>
    public float AddAttackPer
    {
		get
		{
			return _buffAddAttackPer + _debuffAddAttackPer;
		}
    }
    public float AddArmorPer
    {
		get
		{
			return _buffAddArmorPer + _debuffAddArmorPer;
		}
    }

    public float AddAllResistPer {
		get
		{
			return _buffAddAllResistPer + _debuffAddAllResistPer;
		}
    }
    public float AddFireResistPer {
		get
		{
			return _buffAddFireResistPer + _debuffAddFireResistPer;
		}
    }
    public float AddIceResistPer {
		get
		{
			return _buffAddIceResistPer + _debuffAddIceResistPer;
		}
    }
    public float AddPoisonResistPer{
		get
		{
			return _buffAddPoisonResistPer + _debuffAddPoisonResistPer;
		}
    }
    public float AddLightningResistPer{
		get
		{
			return _buffAddLightningResistPer + _debuffAddLightningResistPer;
		}
    }
    public string _OwnerNetId
    {
		get
		{
			return _owner_netid;
		}
		set
		{
			_owner_netid = value;
		}
    }
    #endregion


    /// <summary>
    /// Same value as the _charState property.
    /// </summary>
    public eCharState GetCharState()
    {
        return _charState;
    }
    /// <summary>
    /// The setter writes only when the value changes, so assigning the current state again does
    /// nothing.
    /// </summary>
    public eCharState _charState {
        get { return __charState; }
        set { if(__charState != value) {
                if(__charState == eCharState.e_Dead)
                {
                    if (!_isPC)
                    {
                    }
                }
                __charState = value; 
            }
        }
    }
    

    /// <summary>
    /// Stored as int; the unchecked cast keeps the bit pattern, so GetObjectId casts back to the
    /// original uint even for ids above int.MaxValue.
    /// </summary>
    public void SetObjectId(uint objectId) {
        _objectId = (int)objectId;
    }
    public uint GetObjectId() {
        return (uint)_objectId;
    }
    public void SetObjectType(TorchRaceContext.eRaceID objectType) {
        _objectType = objectType;
    }
    public TorchRaceContext.eRaceID GetObjectType() {
        return this._objectType;
    }
	public void SetTeamID( TeamID teamId )
	{
		this._teamID = teamId;
	}
	public TeamID GetTeamID()
	{
		return this._teamID;
	}
	/// <summary>
	/// Asks ObjectManager for the local PC and compares its team with this character's.
	/// </summary>
	public bool IsLocalPCTeam()
	{
        TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (localPCController.GetTeamID() == GetTeamID()) { return true; }
        return false;
	}

    //Kill or Destory시 호출되는 함수들만 따로 모아둔다
    public virtual void OnPreDestroy() {
        // Stops every coroutine on this character (debuffs, hit reaction, x-ray) before marking it
        // dead, then lets the local PC pick a new auto target now that this one is gone.
        this.StopAllCoroutines();
        _charState = eCharState.e_Dead;
        ObjectManager.Instance.GetLocalPCController().ReCheckAutoTarget();
    }

	/// <summary>
	/// Lets skinned meshes keep updating their bounds while off screen; empty slots and parts
	/// without a SkinnedMeshRenderer are skipped.
	/// </summary>
	public void SetActiveOffScreenRender( bool active)
	{
		for (int i = 0; i < _skinnedMeshes.Length; i++) {
			if (null == _skinnedMeshes [i])
				continue;

			SkinnedMeshRenderer smRenderer = _skinnedMeshes [i].GetComponentInChildren<SkinnedMeshRenderer>();
            if (null != smRenderer)
            {
                smRenderer.updateWhenOffscreen = active;
            }
		}
	}
	public Transform GetMainTarget()
	{
		return _mainTarget;
	}
	public Transform GetCurrAttacker()
	{
		return _currAttacker;
	}

	/// <summary>
	/// True only for the two skill-attack states.
	/// </summary>
	public bool IsAttackState()
	{
		return (_charState == TorchCharacterController.eCharState.e_SkillAttack_Melee || _charState == TorchCharacterController.eCharState.e_SkillAttack_Projectile);
	}

	/// <summary>
	/// Covers all four hit states; ProcessHit_Simulated uses it in PVP to decide whether to correct
	/// the position.
	/// </summary>
	public bool IsHitState()
	{
        return (_charState == eCharState.e_Hit_Standing ||
                _charState == eCharState.e_Hit_Knockdowned ||
                _charState == eCharState.e_Hit_FallDown ||
                _charState == eCharState.e_Hit_Stunned);
	}

    /// <summary>
    /// Also updates _prevPos so a later floor check falls back to the new spot rather than the old
    /// one.
    /// </summary>
    public virtual void SetPositionForcely(Vector3 pos, bool forceIdle = true, bool applyVillageAnim = false) {
        if(forceIdle)
            _charState = eCharState.e_Idle;
        _prevPos = pos;
        this.transform.position = pos;
    }

    /// <summary>
    /// Fall-down counts as knocked down along with knockdown.
    /// </summary>
    public bool IsKnockdowned()
    {
        return (_charState == eCharState.e_Hit_Knockdowned || _charState == eCharState.e_Hit_FallDown);
    }

    /// <summary>
    /// True once the state is e_Dead, which OnPreDestroy and Kill paths set.
    /// </summary>
    public bool IsDeadReserved() {
		if(eCharState.e_Dead == _charState) {
			return true;
		}

		return false;
    }

    public TorchPCSkillMgr.ChargeSkillType GetCurrChargeSkillType() {
        return _currChargeSkillType;
    }

    public virtual void OnDestoryChar(Transform deadChar) { }
    public string GetCurrentAttackAnimName() {
        return _currAttackAnimName;
    }

    #region Unity_Function
    /// <summary>
    /// Records the scale before any juggernaut resize and makes sure every effect starts hidden.
    /// </summary>
    protected virtual void Awake() {
        // 원래의 로컬 스케일 기억
        _originalLocalScale = this.transform.localScale;
        // effect 모두 Off
        turnOffAllInGameEffects();
    }

    /// <summary>
    /// The first enable instantiates the stun prefab under the head-up placer; later enables
    /// reactivate it and restart its legacy particle emitters.
    /// </summary>
    protected void EnableStunEffect(bool enable) {
        if(enable) {
            if(null == _stunEffect) {
                _stunEffect = UnityEngine.Object.Instantiate( TorchGlobalPrefabs.Instance._hitStunEffect );
                _stunEffect.parent = _debuffEffectPlacer_HeadUp;
                _stunEffect.localPosition = new Vector3( 0f, 0f, 0f );
                _stunEffect.localRotation = Quaternion.identity;
                
            }
            else 
			{
				// Clearing and emitting again makes the stun particles replay from the start
				// instead of resuming.
				_stunEffect.gameObject.SetActive( true );

                //particle재 재생시키기.
                ParticleEmitter[] ple = _stunEffect.GetComponentsInChildren<ParticleEmitter>();
                foreach(ParticleEmitter pl in ple) {
                    pl.ClearParticles();
                    pl.Emit();
                }
            }
        }
        else {			
            // Disabling only when active avoids redundant SetActive calls on an already hidden
            // effect.
            if (null != _stunEffect) {
				if( true == _stunEffect.gameObject.activeSelf) {
					_stunEffect.gameObject.SetActive( false );
                    // legacy의 경우에는 gameObject자체를 disable해주고, 이펙트 재생시키는 코드를 넣어주어도 다시는 effect가 제생되지 않는다.
				}
            }
        }
    }

    /// <summary>
    /// Called from Awake and Recycle so a fresh or reused character shows no leftover rage, debuff,
    /// PVP or stun visuals.
    /// </summary>
    protected void turnOffAllInGameEffects() {
        ShowRageEffect(false);
        StopAllDebuffEffects();
        TurnOffPVPEffects();
        if( null != _stunEffect ) _stunEffect.gameObject.SetActive( false );
        
    }
    /// <summary>
    /// Toggles both the GameObject and the emit flag of every legacy ParticleEmitter below it; a
    /// null effect is ignored.
    /// </summary>
    protected void EmitLegacyEffect(Transform effect, bool bEmit) {
        if ((null != effect)) {
            effect.gameObject.SetActive(bEmit);
            ParticleEmitter[] ple = effect.GetComponentsInChildren<ParticleEmitter>();
            foreach (ParticleEmitter pe in ple) 
                pe.emit = bEmit;
        }
    }


    /// <summary>
    /// Clearing first drops any live particles so showing again replays from the beginning.
    /// </summary>
    protected void ShowRageEffect(bool bShow) {
        if(null == _rageModeEffect) return;

        _rageModeEffect.gameObject.SetActive(bShow);
        ParticleSystem[] pss = _rageModeEffect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss){
            ps.Clear(true);
            if (bShow) ps.Play(true);
            else       ps.Stop();
        }
    }
    /// <summary>
    /// Stops every debuff coroutine by the same string name it was started with, then zeroes the
    /// debuff modifiers they would otherwise have reset at their own end.
    /// </summary>
    public void StopAllDebuffEffects() {

        base.StopCoroutine("Process_Debuff_Ice");
        base.StopCoroutine("Process_Debuff_Fire");
        base.StopCoroutine("Process_Debuff_Poison");
        base.StopCoroutine("Process_Debuff_Lightning");
        base.StopCoroutine("Process_Debuff_Bleed");
        base.StopCoroutine("Process_Debuff_Slow");
        base.StopCoroutine("Process_Debuff_AddArmor");
        base.StopCoroutine("Process_Debuff_AddAttack");
        base.StopCoroutine("Process_Debuff_AddHP");
        base.StopCoroutine("Process_Debuff_AddMP");
        base.StopCoroutine("Process_Debuff_AddAllResist");
        base.StopCoroutine("Process_Debuff_AddFireResist");
        base.StopCoroutine("Process_Debuff_AddIceResist");
        base.StopCoroutine("Process_Debuff_AddPoisonResist");
        base.StopCoroutine("Process_Debuff_AddLightningResist");


        // These resets are needed because a stopped coroutine never reaches its own cleanup lines.
        _debuffAddArmorPer = 0f;
        _debuffAddAttackPer = 0f;
        _debuffAddMoveSpeedPer = 0f;
        _debuffAddAttackSpeedPer = 0f;

        _debuffAddAllResistPer = 0f;
        _debuffAddFireResistPer = 0f;
        _debuffAddIceResistPer = 0f;
        _debuffAddPoisonResistPer = 0f;
        _debuffAddLightningResistPer = 0f;

        // Without this, attackers whose splash coroutines were stopped would stay listed and keep
        // blocking splash from them.
        _debuffLightningSplashAttackers.Clear();

        // Reapplies run-animation speed now that the slow or ice modifier is gone.
        UpdateMoveSpeedAnim();

        if (null != _debuffEffect_AddArmor) _debuffEffect_AddArmor.gameObject.SetActive(false);
        if (null != _debuffEffect_AddAttack) _debuffEffect_AddAttack.gameObject.SetActive(false);
        if (null != _debuffEffect_AddHP) _debuffEffect_AddHP.gameObject.SetActive(false);
        if (null != _debuffEffect_AddMP) _debuffEffect_AddMP.gameObject.SetActive(false);
        if (null != _debuffEffect_Bleed) _debuffEffect_Bleed.gameObject.SetActive(false);
        if (null != _debuffEffect_Slow) _debuffEffect_Slow.gameObject.SetActive(false);
        if (null != _debuffEffect_Fire) _debuffEffect_Fire.gameObject.SetActive(false);
        if (null != _debuffEffect_Ice) _debuffEffect_Ice.gameObject.SetActive(false);
        if (null != _debuffEffect_Lightning) _debuffEffect_Lightning.gameObject.SetActive(false);
        if (null != _debuffEffect_Poison) _debuffEffect_Poison.gameObject.SetActive(false);

        _isUpdatingElementalHitColor = false;
        _isUpdatingElementalFireColor = false;
        _isUpdatingElementalIceColor = false;
        _isUpdatingElementalPoisonColor = false;
    }

    /// <summary>
    /// The power-up effect is not included here, so it stays as it was.
    /// </summary>
    private void TurnOffPVPEffects() {
        if(null != _pvpEffect_DefenseUp) _pvpEffect_DefenseUp.gameObject.SetActive(false);
        if(null != _pvpEffect_Acquire_UltimateSkill) _pvpEffect_Acquire_UltimateSkill.gameObject.SetActive(false);
        if(null != _pvpEffect_MoveSpeedUp) _pvpEffect_MoveSpeedUp.gameObject.SetActive(false);
    }

    /// <summary>
    /// Effects are created only when asked to show; a hide request for an effect that was never
    /// created finds null and does nothing.
    /// </summary>
    public void Show_PVPEffect(PVPEffectType effectIdx, bool bShow) {
        Transform pvpEffect = null;

        switch (effectIdx) {
            case PVPEffectType.e_DefenseUp:
                if (null == _pvpEffect_DefenseUp && bShow) {
                    _pvpEffect_DefenseUp = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance._pvpEffect_Armor);
                    _pvpEffect_DefenseUp.parent = _buffEffectPlacer;
                    _pvpEffect_DefenseUp.localPosition = Vector3.zero;
                    _pvpEffect_DefenseUp.localRotation = Quaternion.identity;
                }
                pvpEffect = _pvpEffect_DefenseUp;
                break;

            case PVPEffectType.e_AcquireUltimateSkill:
                if (null == _pvpEffect_Acquire_UltimateSkill && bShow) {
                    _pvpEffect_Acquire_UltimateSkill = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance._pvpEffect_AcquireUltimateSkill);
                    _pvpEffect_Acquire_UltimateSkill.parent = _buffEffectPlacer;
                    _pvpEffect_Acquire_UltimateSkill.localPosition = Vector3.zero;
                    _pvpEffect_Acquire_UltimateSkill.localRotation = Quaternion.identity;
                }
                pvpEffect = _pvpEffect_Acquire_UltimateSkill;
                break;

            case PVPEffectType.e_MoveSpeedUp:
                if (null == _pvpEffect_MoveSpeedUp && bShow) {
                    _pvpEffect_MoveSpeedUp = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance._buffEffect_MoveSpeed);
                    _pvpEffect_MoveSpeedUp.parent = _buffEffectPlacer;
                    _pvpEffect_MoveSpeedUp.localPosition = Vector3.zero;
                    _pvpEffect_MoveSpeedUp.localRotation = Quaternion.identity;
                }
                pvpEffect = _pvpEffect_MoveSpeedUp;
                break;

			case PVPEffectType.e_PowerUp:
				if (null == _pvpEffect_PowerUp && bShow) {
					_pvpEffect_PowerUp = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance._buffEffect_AddAttack);
					_pvpEffect_PowerUp.parent = _buffEffectPlacer;
					_pvpEffect_PowerUp.localPosition = Vector3.zero;
					_pvpEffect_PowerUp.localRotation = Quaternion.identity;
				}
				pvpEffect = _pvpEffect_PowerUp;
				break;
        }

        // Showing also clears and replays every ParticleSystem so the effect restarts from the
        // start each time.
        if (null != pvpEffect) {
            pvpEffect.gameObject.SetActive(bShow);
            if (bShow) {
                ParticleSystem[] pss = pvpEffect.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in pss) {
                    ps.Clear(true);
                    ps.Play(true);
                }
            }
        }
    }

    /// <summary>
    /// Uses the first rim setting whose class matches this character's object type and falls back
    /// to the scene's default rim values when none matches or the list is empty.
    /// </summary>
    public void ApplyLevelRimSetting(TorchLightSetting lightSetting) {
        bool bApplied = false;
        if (null != lightSetting._charClassRimSetting && lightSetting._charClassRimSetting.Length > 0) {
            foreach (TorchLightSetting.CharClassRimSetting setting in lightSetting._charClassRimSetting) {
                if (setting._charClass == _objectType) {
                    SetRimLightConfig(setting._rimColor, setting._rimPower, setting._rimIntensity);
                    bApplied = true;
                    break;
                }
            }
        }
        if (!bApplied) {
            SetRimLightConfig(lightSetting._charDefaultRimColor, lightSetting._charDefaultRimPower, lightSetting._charDefaultRimIntensity);
        }
    }

    /// <summary>
    /// Writes only properties the current material has, and records the rim colour per slot so
    /// ResetBodyColor(resetRimColor: true) can restore it later.
    /// </summary>
    public void SetRimLightConfig(Color rimColor, float rimPower, float rimIntensity) {
        for (int i = 0; i < _skinnedMeshes.Length; i++) {
            if (null == _skinnedMeshes[i])
                continue;
            
            if(_skinnedMeshes[i].GetComponent<Renderer>().material.HasProperty("_RimColor")) {
                _skinnedMeshRimColors[i] = rimColor;
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_RimColor", rimColor);
            }

            if (_skinnedMeshes[i].GetComponent<Renderer>().material.HasProperty("_RimPower"))
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_RimPower", rimPower);

            if (_skinnedMeshes[i].GetComponent<Renderer>().material.HasProperty("_RimIntensity"))
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_RimIntensity", rimIntensity);
        }
    }

	/// <summary>
	/// Clears all slots, then fills them in the order GetComponentsInChildren returns renderers,
	/// skipping any named "shadow_plane" and stopping at MAX_PART_CNT.
	/// </summary>
	public virtual void CollectAllSkinnedMeshes() {
		SkinnedMeshRenderer[] meshes = base.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
		for (int i = 0; i < MAX_PART_CNT; i++) {
			_skinnedMeshes[i] = null;
			_skinnedMeshMaterials[i] = null;
		}

        int idx = 0;
		foreach (SkinnedMeshRenderer mesh in meshes) {
			if(idx == MAX_PART_CNT) break;
			if(string.Equals(mesh.transform.name, "shadow_plane", System.StringComparison.OrdinalIgnoreCase))
				continue;

			_skinnedMeshes[idx] = mesh.transform;
			// Reading Renderer.material gives this renderer its own material instance; that
			// instance and its colours become the originals every later reset goes back to.
			_skinnedMeshMaterials[idx] = _skinnedMeshes[idx].GetComponent<Renderer>().material;
			_skinnedMeshColors[idx] = _skinnedMeshes[idx].GetComponent<Renderer>().material.color;
			if(_skinnedMeshes[idx].GetComponent<Renderer>().material.HasProperty("_RimColor")) {
                _skinnedMeshRimColors[idx] = _skinnedMeshes[idx].GetComponent<Renderer>().material.GetColor("_RimColor");
            }

			idx++;
		}
	}
    /// <summary>
    /// Unlike ShowCharacter, this reaches every SkinnedMeshRenderer below the character, cached or
    /// not.
    /// </summary>
    protected void showAllSkinnedMeshes(bool isShow) {
        SkinnedMeshRenderer[] meshes = base.transform.GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach(SkinnedMeshRenderer mesh in meshes) {
            mesh.enabled = isShow;
        }
    }

    /// <summary>
    /// Skips while disabled, during a hit flash, while x-rayed or under super armor, so it never
    /// fights those colour effects.
    /// </summary>
    protected void UpdateCharShadowColor() {
        if(!_isUpdatingShadowColor) return;
        if(_isUpdatingHitColor) return;
        if(_isXRayed) return;
        if(_isBuffHitPushResistState) return;

        Color shadowReceiverColor = Color.white;

        RaycastHit hitInfo;
        // Casts from 2 units above the feet straight down for 3 units against the character-shadow
        // layer to read the colour of the surface underneath.
        if(Physics.Raycast(transform.position+2f*Vector3.up, Vector3.down, out hitInfo, 3f, charShadowCollisionLayerMask)) {
            ColorPicker colPicker = hitInfo.transform.GetComponent<ColorPicker>();
            if(null != colPicker) {
                shadowReceiverColor = colPicker._pickColor;
                shadowReceiverColor.a = 1f;
            }
        }

        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;
            
            // Moves halfway toward the tinted original colour each call, so repeated calls ease
            // the body into the floor colour instead of snapping.
            _skinnedMeshes[i].GetComponent<Renderer>().material.color = Color.Lerp(_skinnedMeshes[i].GetComponent<Renderer>().material.color, shadowReceiverColor*_skinnedMeshColors[i], 0.5f);
            if(_skinnedMeshes[i].GetComponent<Renderer>().material.HasProperty("_RimColor")) {
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_RimColor", shadowReceiverColor*_skinnedMeshRimColors[i]);
            }
        }
    }

    /// <summary>
    /// Destroys the material instances cached by CollectAllSkinnedMeshes, which Unity does not free
    /// with the GameObject.
    /// </summary>
    protected virtual void OnDestroy() {
		// 생성된 MATERIAL 해제
		for (int i = 0; i < _skinnedMeshMaterials.Length; i++) {
			if (null != _skinnedMeshMaterials[i]) {
				Destroy( _skinnedMeshMaterials[i], 0.0f );
			}
		}
	}

    /// <summary>
    /// No-op when the state is unchanged, so the periodic x-ray check can call it every pass.
    /// </summary>
    protected void SetXRayState(bool isOcculded) {
        if(_isXRayed == isOcculded) return;

        _isXRayed = isOcculded;
        if(_isXRayed) {
            for(int i=0; i<_skinnedMeshes.Length; i++) {
                if(null == _skinnedMeshes[i])
                    continue;
                
                _skinnedMeshes[i].GetComponent<Renderer>().material = TorchGlobalPrefabs.Instance._xRayMat;
            }
        }
        else {
            for(int i=0; i<_skinnedMeshes.Length; i++) {
                if(null == _skinnedMeshes[i] || null ==_skinnedMeshes[i].GetComponent<Renderer>())
                    continue;

                // Any material that is not the cached original is destroyed before the original is
                // put back.
                if (null != _skinnedMeshes[i].GetComponent<Renderer>().material && _skinnedMeshes[i].GetComponent<Renderer>().material != _skinnedMeshMaterials[i])
                {
                    Destroy(_skinnedMeshes[i].GetComponent<Renderer>().material, 0f);
                }
                _skinnedMeshes[i].GetComponent<Renderer>().material = _skinnedMeshMaterials[i];
            }
            // Restores the normal tint, which may have been left at the x-ray base colour.
            ResetBodyColor(false);
        }
    }

	/// <summary>
	/// ALL accepts everything, BODY rejects both weapon transforms, and each weapon type accepts
	/// only its own transform.
	/// </summary>
	private bool checkType( Transform t, PART_MATERIAL_TYPE materialType )
	{
		switch (materialType) {
		case PART_MATERIAL_TYPE.ALL:
			return true;
		case PART_MATERIAL_TYPE.BODY:
			return _leftWeapon != t && _rightWeapon != t;
		case PART_MATERIAL_TYPE.LEFT_WEAPON:
			return _leftWeapon == t;
		case PART_MATERIAL_TYPE.RIGHT_WEAPON:
			return _rightWeapon == t;
		}
		return false;
	}
	/// <summary>
	/// A non-null material first gets the original colour written into each cached material, then
	/// replaces the renderer's material for the selected parts; null puts the cached originals and
	/// colours back.
	/// </summary>
	public virtual void SetMaterial(Material mat, PART_MATERIAL_TYPE materialType = PART_MATERIAL_TYPE.ALL)
    {
		if(mat) {
			for (int i = 0; i < _skinnedMeshes.Length; i++) {
				if(null == _skinnedMeshes[i] || false == checkType(_skinnedMeshes[i], materialType))
					continue;
					
				_skinnedMeshMaterials[i].SetColor("_Color", _skinnedMeshColors[i]);
				_skinnedMeshes[i].GetComponent<Renderer>().material = mat;
			}
		}
		else {
			for (int i = 0; i < _skinnedMeshes.Length; i++) {
				if(null == _skinnedMeshes[i] || false == checkType(_skinnedMeshes[i], materialType))
					continue;
				
				_skinnedMeshes[i].GetComponent<Renderer>().material = _skinnedMeshMaterials[i];
                _skinnedMeshes[i].GetComponent<Renderer>().material.color = _skinnedMeshColors[i];
            }
            ResetBodyColor(false);
		}
    }

    /// <summary>
    /// Sets a float on whatever material each slot currently shows (original, x-ray or a
    /// replacement) and then resets the body colour.
    /// </summary>
    public void SetMaterialValue(string key, float value) {
        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;
                
            _skinnedMeshMaterials[i].SetColor("_Color", _skinnedMeshColors[i]);
            _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat(key, value);
        }

        ResetBodyColor(false);
    }

    /// <summary>
    /// Raises the created event first, then prepares animation wrap modes, the mesh cache, root
    /// motion, the x-ray coroutine, shadow tinting and camera links.
    /// </summary>
    protected virtual void Start() {
        if(null != EvtCharCreate) EvtCharCreate(base.transform);

		// Without idle and run clips everything below is skipped, including mesh collection and
		// the x-ray check.
		if( null == _animContext.idleAnim || null == _animContext.runAnim ) return;

		_animContext.idleAnim.wrapMode = WrapMode.Loop;
		_animContext.runAnim.wrapMode = WrapMode.Loop;
        if(null != _animContext.hit_stunAnim)
            _animContext.hit_stunAnim.wrapMode = WrapMode.Loop;

		if( null != _animContext._villageAnimContext._idleAnim )
			_animContext._villageAnimContext._idleAnim.wrapMode = WrapMode.Loop;
		if( null != _animContext._villageAnimContext._runAnim )
			_animContext._villageAnimContext._runAnim.wrapMode = WrapMode.Loop;
		
        // A recycled character already holds its original materials; collecting again would cache
        // the currently shown, possibly tinted, ones.
        if(false == _isRecycled) {
            CollectAllSkinnedMeshes();
        }


		// RootMotion for isometric character (XZ-motion only)
		_rootMotionComputer = base.transform.GetComponent<RootMotionComputer>();
		// Root motion is computed but not applied automatically, so the controller decides when to
		// move the transform.
		if( null != _rootMotionComputer ) {
			_rootMotionComputer.applyMotion = false;
			_rootMotionComputer.isManagedExternally = true;
			_rootMotionComputer.computationMode = RootMotionComputationMode.XZTranslation;
			_rootMotionComputer.Initialize();
		}
		
        _baseColorXRay = TorchGlobalPrefabs.Instance._xRayMat.color;
        
        // Started by name so OnLevelWasLoaded can stop it by the same name.
        StartCoroutine("Process_CheckXRay");

        // Floor-colour shadow tinting is turned on only when the level uses lightmaps.
        if(null != ProtoLevelSceneHandler.Instance)
            _isUpdatingShadowColor = ProtoLevelSceneHandler.Instance._lightSetting._useLightMap;


        // Called here for the base setup; subclasses can call it again later because it returns
        // false when a camera or UI piece is not ready.
        SetCamController();
	}

    /// <summary>
    /// controller의 startup이 PC, MOB, AVATAR마다 서로 다르기 때문에, start에서 call 할 수 없다.
    /// </summary>
    /// <returns></returns>
    protected bool SetCamController() {
        // Each reference is looked up only once; the method returns false as soon as the main
        // camera controller, UI manager, first UI camera or UIRootController is missing.
        if(null == _camController && null != UnityEngine.Camera.main) {
            _camController = UnityEngine.Camera.main.transform.GetComponent<IsometricCameraController>();
            if(false == _camController)
                return false;
        }
            
        if(null == _uiController) {
            if(null == UIManager.instance || UIManager.instance.uiCameras.Length == 0)
                return false;
            
            Camera uiCam = UIManager.instance.uiCameras[0].camera;
            if(null == uiCam)
                return false;
            
            _uiController = uiCam.GetComponent<UIRootController>();
            if(null == _uiController)
                return false;
        }

        return true;
    }

    // character가 Destroy될 때의 dispose logic & event
    public virtual void DestroyChar(Transform charTransform, float delaySec) {
        // Base version only raises the destroy event; subclasses handle disposal.
        if(null != EvtCharDestroy)
            EvtCharDestroy(charTransform);
    }

    /// <summary>
    /// Assigns the handler only when none is registered, so a second call does not replace the
    /// first.
    /// </summary>
    public void SetOnDestroy(OnCharDestroyed onDestroyHandler) {
        if(null == EvtCharDestroy)
            EvtCharDestroy = onDestroyHandler;
    }

    #endregion

    public virtual void MoveChar_Simulated(Vector3 goalPos) {
        // Base behaviour teleports to the goal without forcing idle or village animation.
        SetPositionForcely(goalPos, false, false);
    }
	public virtual void ChaseTarget_Simulated(Transform target, float offsetToTarget) {}

    /// <summary>
    /// A Damage_None (heal) action is valid only between same-team characters and any other damage
    /// type only between different teams; either way the target must be alive with an enabled
    /// collider.
    /// </summary>
    public virtual bool IsValidAttackTarget(TorchCharacterController attackerController, DamageType damageType) {
		bool isHealType = (damageType == DamageType.Damage_None);
		bool isSameTeam = (GetTeamID() == attackerController.GetTeamID());
		// Example: a heal from a red-team attacker on a blue-team target fails the first half, and
		// being a heal also fails the second, so it returns false.
		if( (isHealType && isSameTeam) || ( isHealType == false && isSameTeam == false) ) {
	        return (_charState != eCharState.e_Dead) && (transform.GetComponent<Collider>().enabled); 
		}

		return false;
    }

    public bool IsCancelableState() {
        if(eCharState.e_Idle == _charState || eCharState.e_Move_Running == _charState) return true;

        return false;
    }

    public bool IsMovingState() {
        if(eCharState.e_Move_Running == _charState || eCharState.e_Move_Sync == _charState)
            return true;

        return false;
    }


    #region Function_Common


    /// <summary>
    /// Base version rejects hits only while invincible; it applies nothing itself.
    /// </summary>
    public virtual bool ProcessHit_Local_ByObj( Transform attacker, DamageType damageType, int damage, HitStatusAttr applyAttr ) {
        if (IsInvincible(this)) return false;

        return true;

    }

    public virtual bool ProcessHit_Simulated_ByObj()
    {
		if( IsInvincible(this) ) { return false; }
        return true;
	}

	/// <summary>
	/// Local damage path: checks death and invincibility, shakes the camera on criticals, then
	/// computes and applies damage unless the game is in server-control mode.
	/// </summary>
	public virtual bool ProcessHit_Local( Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, int damage, HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY
        ) {
        // The invincibility check applies only in single-normal mode; elsewhere invincibility is
        // not checked here.
        if (_charState == eCharState.e_Dead) return false;
        if( JDConfig.Instance.IsSingleNormal() && IsInvincible(this) ) { return false; }

        _currAttacker = attacker;

        // Shake runs only when the client owns hit results and a camera controller has been found.
        if(isCritical && false == JDConfig.Instance.IsServerControl() && null != _camController)
            _camController.AddCamShake_iTweenPath("Critical", 0.45f, 0f, true);

        if (false == JDConfig.Instance.IsServerControl()){//극악판(serverControl)에서는 local hitsim처리가 금지된다.
			// A debuff with both duration and value below epsilon is treated as no debuff, so
			// ChangeHp shows a plain damage number for it.
			DebuffType debuffType = applyAttr._debuffContext._debuffType;
			if( debuffType != DebuffType.Debuff_None
				&& applyAttr._debuffContext._debuffDuration < Mathf.Epsilon
				&& applyAttr._debuffContext._debuffValue < Mathf.Epsilon) {
				debuffType = DebuffType.Debuff_None;
			}

			// Heal and stat-boost debuffs (see doNotApplyDamage) skip damage entirely.
			if(false == applyAttr.doNotApplyDamage) {
				// Outside the intro, single-normal runs record the largest raw hit the local PC
				// dealt, before CalcDamage changes it.
				if(JDConfig.Instance.IsSingleNormal() && !JDConfig.Instance.IsIntro()) {
					if( attacker == ObjectManager.Instance.GetLocalPC() ) {
						CampaignManager.Instance.MaxDeal = System.Math.Max(CampaignManager.Instance.MaxDeal, damage);                    
					}
				}
				//strategy 계산된 데미지로 하자.
				CalcDamage( attacker, damageType, ref damage, ref isCritical, applyAttr );
				// The damage as adjusted by CalcDamage is negated into an HP delta; -1 tells
				// ChangeHp to apply the delta instead of a server result.
				ChangeHp( attacker, -damage, isCritical, damageType, debuffType, -1 ); // 최종 데미지 계산되도록
			}
		}

        return true;
    }

    //그 당시 스킬의 캐스팅비율을 구하는 함수. 0 ~ 1사이의 비율을 return한다.(하나밖에없는 스킬이니까)
    public virtual float GetCurrSkillChargeRatio (int skillIndex) {
        // Base characters have no chargeable skill, so the ratio is 0.
        return 0f;
    }

	/// <summary>
	/// Server-driven hit path: position, HP change, critical, death and ring-out come from
	/// targetInfo, and only the hit attributes are looked up locally from the attacker.
	/// </summary>
	public virtual bool ProcessHit_Simulated( Transform attacker,
											  Vector3 attackPos,											  
											  uint skillIndex, 
											  uint comboIndex, 
											  uint hitDetectIndex,
											  DamageType damageType,
											  obritia.Game.DamageNoti.TargetInfo targetInfo,
											  obritia.Common.DebuffInfo debuffInfo
    ) {

        // Server position of the target after the hit; used to snap ring-outs and to correct large
        // PVP drift.
        Vector3 goalPos = Network.ToVector(targetInfo.pos);
        int hpDelta = (int)targetInfo.hpDelta;
        bool critical = (bool)targetInfo.critical;
        bool dead = targetInfo.dead;

        // Any nonzero ring-out object id means the server decided this hit knocks the target out
        // of the arena.
        bool ringedOut = targetInfo.ringOutObjId != 0 ? true : false;

        HitStatusAttr hitAttrTweaked = null;

        // A character already waiting for ring-out or already dead ignores further hits.
        if (_isWaitForRingOut) return false;
        if(IsDeadReserved()) return false;

        _currAttacker = attacker;
        if (JDConfig.Instance.IsServerControl()) {//equipItem 조정된 데미지 처리.(몹일때는 skillAttr을 바로 가져오므로)
            TorchCharacterController pcController = attacker.GetComponent<TorchCharacterController>();
            if (null != pcController && pcController._isPC) {
                TorchPCSkillMgr.Skill attackedSkill = null;
                TorchPCLocalController localController = pcController as TorchPCLocalController;
                if (null != localController) attackedSkill = localController.GetSkill((int)skillIndex);
                TorchPCSimulatedController simController = pcController as TorchPCSimulatedController;
                if (null != simController) attackedSkill = simController.GetSkill((int)skillIndex);


                // Melee hits index combo and hit-detect arrays; out-of-range indices reject the
                // whole hit rather than throw.
                if (attackedSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee) {
                    if (comboIndex >= attackedSkill._meleeContext._combos.Length) { return false; }
                    TorchPCSkillMgr.ComboData combo = attackedSkill._meleeContext._combos[comboIndex];

                    if (hitDetectIndex >= combo._hitDetects.Length) return false;
                    TorchPCSkillMgr.HitDetectContext hitDetectCtx = combo._hitDetects[hitDetectIndex];
                    hitAttrTweaked = hitDetectCtx._applyAttr;
                }
                else {
                    if (attackedSkill._projContext._isProjectileCombo)
                        hitAttrTweaked = attackedSkill._projContext._projCombos[comboIndex]._applyAttr;
                    else
                        hitAttrTweaked = attackedSkill._projContext._applyAttr;
                }

                // A SkillGroup 1 skill that causes no hit state or only a standing hit records its
                // own PVP priority; any other hit records 100.
                if (attackedSkill._levelData.SkillGroup == 1 && (hitAttrTweaked.hitStateCase == HitStateCase.e_HitState_None || hitAttrTweaked.hitStateCase == HitStateCase.e_HitState_Standing)) {
                    _lastHit_PVPPriority = attackedSkill._pvpPriority;
                }
                else
                    _lastHit_PVPPriority = 100;

            }
        }

        // Attribute sources are checked in order PC skill, mob attack context, breakable
        // background object, and a later match overrides an earlier one.
        TorchMobAIController mobController = attacker.GetComponent<TorchMobAIController>();
        if( mobController != null ) {
            TorchMobAIController.AttackContext ctx = mobController.GetAttackContextBySkillIndex(skillIndex);
            if( ctx == null) {
                return false;
            }
            if( ctx.attackType == TorchMobAIController.AIAttackType.Melee || ctx.attackType == TorchMobAIController.AIAttackType.Summon ) {
                hitAttrTweaked = ctx.hitDetects[hitDetectIndex].applyAttr;
            } else {
                hitAttrTweaked = ctx.projDetectors[hitDetectIndex].applyAttr;
            }
        }
		// A breakable background object supplies its own fixed hit attributes.
		BgBreakableBehaviour bgObjController = attacker.GetComponent<BgBreakableBehaviour>();
		if( null != bgObjController ) {
            hitAttrTweaked = bgObjController._hitStatusAttr;
		}

        // Set before ChangeHp and Kill run so they can see the ring-out.
        _isWaitForRingOut = ringedOut;

        // HP is applied only when hit attributes were found and they do damage; a zero delta that
        // merely reports death or a push is not shown as a hit.
        if(null != hitAttrTweaked && hitAttrTweaked.doNotApplyDamage == false) {
            if (hpDelta == 0 && dead) { }
            else if (hpDelta == 0 && targetInfo.pushed) { }
            else {
				ChangeHp( attacker, hpDelta, critical, damageType, (DebuffType)((debuffInfo != null) ? debuffInfo.type : 0) );
			}
        }
        
        // A death that is not a ring-out kills right away; a ring-out death is handled further
        // down after the target is turned and placed.
        if(dead && false == ringedOut) {
            Kill(attacker, attackPos);
        }
        else if(hitAttrTweaked != null) {        
            // Server result HP overrides whatever ChangeHp computed.
            this._currHP = targetInfo.resultHp;

	        // When the server refuses the push or the hit state, a copy of the attributes is taken
	        // so the shared skill data is not changed; a refused push zeroes distance and
	        // duration, a refused hit state becomes none.
	        if(!targetInfo.pushed || !targetInfo.gotoHitState)
	        {
	            hitAttrTweaked.CopyTo(_tweakedAttr);
	            
	            if(!targetInfo.pushed)
	            {
	                _tweakedAttr.pushBackDist = 0f;
	                _tweakedAttr.pushBackDuration = 0f;
	            }
	            if(!targetInfo.gotoHitState)
	            {
	                _tweakedAttr.hitStateCase = HitStateCase.e_HitState_None;
	            }
	            
	            hitAttrTweaked = _tweakedAttr;
	        }
			if( debuffInfo != null && debuffInfo.type != 0 ) {
				_tweakedAttr._debuffContext._debuffType = (DebuffType)debuffInfo.type;
				// Server fields are fixed-point: interval10 and duration10 are tenths of a second
				// and value100 is hundredths, and one second is added to duration. Example:
				// duration10 = 30, interval10 = 10, value100 = 25 gives a 4 s duration, 1 s
				// interval and 0.25 value.
				_tweakedAttr._debuffContext._debuffInterval = debuffInfo.interval10 / 10f;
				_tweakedAttr._debuffContext._debuffDuration = debuffInfo.duration10 / 10f + 1f;
				_tweakedAttr.doNotTriggerDebuffState = false;
				_tweakedAttr._debuffContext._debuffValue = debuffInfo.value100 / 100f;

				ApplySkillDebuffState( attacker, _tweakedAttr );
			}

            float attackRotation = targetInfo.attackRotation;
            // Ring-out: a local attacker drops this character as its target; otherwise the target
            // is snapped to the server position when it is at least 1 unit away on the ground
            // plane, keeping its height.
            if (_isWaitForRingOut) {
                bool isLocalAttacker = _currAttacker == ObjectManager.Instance.GetLocalPC();
                if( isLocalAttacker ) {
                    TorchPCLocalController attackerController = _currAttacker.GetComponent<TorchPCLocalController>();
                    if( null != attackerController && attackerController.GetMainTarget() == transform ) {
                        attackerController.MarkAsTarget(null);
                    }
                } else {
                    Vector3 distToPos = goalPos-transform.position;
                    distToPos.y = 0;
                    if( distToPos.sqrMagnitude >= 1.0f ) {                        
                        Vector3 outPos = goalPos;
                        outPos.y = transform.position.y;
                        transform.position = outPos;
                    }
                }

                // Faces the target away from the attack direction by adding 180 degrees to the
                // server's attack rotation.
                _ringOutRot = Quaternion.Euler(0f, 180f + attackRotation, 0f);
                transform.rotation = _ringOutRot;

                Kill(_currAttacker, (null != _currAttacker) ? _currAttacker.position : transform.position);
            }

            // Avatar mode stops here, after state changes and before any hit effects.
            if(JDConfig.Instance.IsAvatarMode()) return true;
            
			// A local hit response is forced for ring-outs and stuns.
			bool applyLocalHitResponse = _isWaitForRingOut || hitAttrTweaked.hitStateCase == HitStateCase.e_HitState_Stunned;
			HitEffect(attacker, (int)skillIndex, (int)comboIndex, damageType, hitAttrTweaked, attackRotation, false, applyLocalHitResponse);

            // In PVP a target in a hit state that is 5 or more units (squared 25) from the server
            // position is moved there, so small drift is left alone.
            if (JDConfig.Instance.IsPVP() && IsHitState()) {
                Vector3 distToPos = goalPos-transform.position;
                distToPos.y = 0;
                const float kGap = 5f;
                if (distToPos.sqrMagnitude >= kGap * kGap) {
                    MoveChar_Simulated(goalPos);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Waits 0.1 s and then kills the character, doing nothing if no ring-out is pending.
    /// </summary>
    IEnumerator Process_WaitRingOut(bool isLocalAttacker) {
        if( !_isWaitForRingOut ) { yield break;	}
        
        const float ringOutDuration = 0.1f;
        yield return new WaitForSeconds( ringOutDuration );
        Kill( _currAttacker, (null != _currAttacker) ? _currAttacker.position : transform.position );
    }

    /// <summary>
    /// Visual and animation reaction to a hit; empty here and supplied by subclasses.
    /// </summary>
    public virtual void HitEffect(Transform attacker, int hitSkillIndex, int comboIndex, DamageType damageType, HitStatusAttr attr, float pushRotation, bool applyLocalHitResponse, bool applyNetSyncResponse = false) {}
    /// <summary>
    /// Cancels the hit state when the attacker's skill priority is below this character's hit-state
    /// resist, and cancels the push when it is below the push resist, unless the attack forces
    /// push-back. Example: attacker priority 2 against resist 3 cancels; 3 against 3 does not.
    /// </summary>
    public virtual void CalcResist(Transform attacker, int hitSkillIndex, int comboIndex, HitStatusAttr attr, ref bool isGotoHitState, ref bool isPushBack) {
        if(null == attacker) return;
        TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
        if(null == attackerController) return;

        ResistPriority resistPriority = this.GetResistPriority(-1, -1);
        ResistPriority attackerSkillPriority = attackerController.GetResistPriority(hitSkillIndex, comboIndex);
        if(isGotoHitState && attackerSkillPriority._hitStateResistPriority < resistPriority._hitStateResistPriority)
            isGotoHitState = false;
        if(isPushBack && !attr.forcePushBack && attackerSkillPriority._pushResistPriority < resistPriority._pushResistPriority)
            isPushBack = false;
    }

    /// <summary>
    /// Base version returns the input unchanged; subclasses turn a skill percentage or raw value
    /// into damage.
    /// </summary>
    public virtual int CalcAttack(int skillIndex, int skillDamagePercOrDamage) {
        return skillDamagePercOrDamage;
    }

    /// <summary>
    /// Empty hook; whatever a subclass writes into damage and isCritical is what ProcessHit_Local
    /// and the lightning splash apply.
    /// </summary>
    protected virtual void CalcDamage(Transform attacker, DamageType damageType, ref int damage, ref bool isCritical, HitStatusAttr attr) {}

    /// <summary>
    /// Movement is blocked while waiting for ring-out, or outside the village whenever the network
    /// room state is anything other than Loading.
    /// </summary>
    public bool IsMoveRestrictedState() {
        if(_isWaitForRingOut || (false == JDConfig.Instance.IsVillage() && Network.Instance._roomContext.state_ != obritia.Game.RoomState.Loading))
            return true;

        return false;
    }

    /// <summary>
    /// Resets state to idle and treats the given HP and MP as both current and maximum, then shows
    /// the blob shadow hidden by Kill.
    /// </summary>
    public virtual void Resurrect(int resultHp, int resultMp, bool bInvincible = true) {
        _charState = eCharState.e_Idle;

        _currHP = resultHp;
        _currMana = resultMp;
        _MaxHP = _currHP;
        _MaxMana = _currMana;
        _isWaitForRingOut = false;

        if(null != _charShadow) _charShadow.gameObject.SetActive(true);
    }
    /// <summary>
    /// Applies an HP delta, or a server result when resultHp is 0 or more, clamps to 0..max, and
    /// shows damage, block/dodge or heal numbers; also raises PVP feedback and the heal effect.
    /// </summary>
    public virtual void ChangeHp(Transform attacker, int hpDelta, bool bCritical, DamageType dmgType, DebuffType debuffType, int resultHp = -1 ) {
        // Characters already at (near) zero HP ignore further changes.
        if(_currHP < 0.01f) {
            // 도력파괴 이후에 호출되는 경우가 가끔 있음
            return;
        }

		// For a large heal on the local PC in PVP, the HP ratio before the heal picks the
		// feedback. Example: max 1000, current 40, heal 500 gives heal ratio 0.5 and current ratio
		// 0.04, so e_Recover; at current 250 the ratio 0.25 gives e_LifeSaver.
		if( JDConfig.Instance.IsPVP() && ObjectManager.Instance.GetLocalPC() == transform && hpDelta > 0 && null != DeathMatchHUD.Instance ) {
			float ratio = hpDelta / _MaxHP;
			if( ratio >= 0.49f ) {
				float currRatio = _currHP / _MaxHP;
				if( currRatio <= 0.05 ) {
					DeathMatchHUD.Instance.AddPvPActionFeedback( DeathMatchHUD.PVPActionFeedback.e_Recover );
				} else if( currRatio <= 0.30 ) {
					DeathMatchHUD.Instance.AddPvPActionFeedback( DeathMatchHUD.PVPActionFeedback.e_LifeSaver );
				}
			}
		}

        // A heal coming from an AddHP debuff shows the heal effect, creating it on first use.
        if(hpDelta >= 0 && debuffType == DebuffType.Debuff_AddHP) {
            if (null != _debuffEffect_AddHP) {
                if (!_debuffEffect_AddHP.gameObject.activeSelf) {
                    _debuffEffect_AddHP.gameObject.SetActive(true);
                    RepositionBuffEffect(_debuffEffect_AddHP);
                }
            }
            else {
                _debuffEffect_AddHP = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddHP));
                RepositionBuffEffect(_debuffEffect_AddHP);
            }
        }

        // Damage actually absorbed, capped by current HP. Example: HP 30 hit for 50 gives 30.
        int redundantDamage = 0;
        if (hpDelta <= 0) {
            redundantDamage = Mathf.Min((int)_currHP, -hpDelta);
        }
        
        // resultHp below 0 means apply the delta; otherwise the result is taken as given and only
        // capped at max.
        if (resultHp < 0) {                                            
            _currHP = Mathf.Max(0f, (float)_currHP + (float)hpDelta);
            if(_currHP > _MaxHP)
                _currHP = _MaxHP;
        }
        else {
            _currHP = Mathf.Min(_MaxHP, resultHp);
        }

        Color hitDmgColor = _hitDamageColor;
        // Looked up on demand because ChangeHp can run before SetCamController has found the UI.
        if(null == _uiController)
            _uiController = UIManager.instance.uiCameras[0].camera.GetComponent<UIRootController>();

        if (hpDelta <= 0) {                        
            bool showDamage = true;
            
            TorchPCSimulatedController pcSimController =  null;
            TorchPCLocalController pcLocalController = null;
            if(null != attacker) {
                pcSimController = attacker.GetComponent<TorchPCSimulatedController>();
                pcLocalController = attacker.GetComponent<TorchPCLocalController>();
            }
            
            // Damage from a simulated PC is shown only in PVP, labyrinth or tower rooms and only
            // when this character is the local PC.
            if (null != pcSimController) { 
                if (JDConfig.Instance.IsPVP() || JDConfig.Instance.IsLabyrinthOrTowerRoom()) {
                    if (_objectId != ObjectManager.Instance.GetLocalPCController().GetObjectId())
                        showDamage = false;
                }
                else
                    showDamage = false; 
            }
            else if(null != pcLocalController) {
                // Damage the local PC deals is added to the campaign total using the capped amount
                // above.
                CampaignManager.Instance.TotalDamage += redundantDamage;
            }

            if(showDamage) {
                TorchRaceContext.eRaceID attackerType = TorchRaceContext.eRaceID.e_None;
                if (null != attacker) {
                    TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
                    if (null != attackerController)
                        attackerType = attackerController.GetObjectType();
                }

                // A zero-damage hit of a real damage type shows a block on PCs and a dodge on
                // others.
                if(hpDelta == 0) {
                    if(dmgType != DamageType.Damage_None) {
                        UIRootController.DefenseType type = (_isPC) ? UIRootController.DefenseType.e_Block : UIRootController.DefenseType.e_Dodge;
                        _uiController.ShowDefenseInfo(this.transform, attackerType, type);
                    }
                }
                else {
                    _uiController.ShowHitDamage(this.transform, attackerType, -hpDelta, hitDmgColor, bCritical, null != pcLocalController, dmgType, debuffType, false);
                }
            }
        }
        else {
            // Positive deltas always show a heal number, whoever the source.
            _uiController.ShowHitDamage(this.transform, TorchRaceContext.eRaceID.e_None, hpDelta, _addHPColor, false, false, DamageType.Damage_None, DebuffType.Debuff_None, true);
        }
    }

    /// <summary>
    /// Caps the server or computed result at max mana; only positive deltas are shown.
    /// </summary>
    public virtual void ChangeMp( int mpDelta, int resultMp) {
        _currMana = Mathf.Min(_MaxMana, resultMp);

        //회복량 표시
        if(mpDelta > 0) {
            _uiController.ShowHitDamage(this.transform, TorchRaceContext.eRaceID.e_None, mpDelta, _addMPColor, false, false, DamageType.Damage_None, DebuffType.Debuff_None, true);
        }
    }

    // 죽이기
    public virtual void Kill(Transform attacker, Vector3 attackPos) {
        // Zeroes HP, drops any hit reaction and buffs, and restores normal materials before the
        // death presentation that subclasses add.
        _currHP = 0.0f;
        
        _isHitReacting = false;
        // Buff modifiers and buff effect instances are removed so nothing carries into death or a
        // later resurrection.
        ClearAllSkillBuffStates();
        SetXRayState(false);
        
        if(null != _charShadow) _charShadow.gameObject.SetActive(false);
        
        //혹시 잘못 높은 곳으로 짤려서 이상한곳에서 죽은 경우에 대해서는, 마지막으로 저장된 위치에서 죽도록 한다.
        if(false == _isWaitForRingOut) {
            RaycastHit hit;
            // A non-ring-out death with no floor below is moved back to the last safe position.
            if(false == GetFloor(out hit)) {
                transform.position = _prevPos;
            }
        }
        else {
            // During ring-out any push in progress is stopped so it does not move the body
            // further.
            if(_isPushedByHit) {
                StopCoroutine("Process_PushByHit");
                _isPushedByHit = false;
            }
        }
    }

    public Vector3 GetCollisionSafePos() {
        return _prevPos;
    }

    /// <summary>
    /// Also records whether accumulated root motion should be applied from here on.
    /// </summary>
    public void SetCollisionSafePos(Vector3 pos, bool applyRootMotionAccum = false) {
        this._prevPos = pos;
        this._applyRootMotion = applyRootMotionAccum;
    }
    /// <summary>
    /// Replays all particles and grows the duration to the longest particle life, with a minimum of
    /// 0.1 s. Example: a system with duration 1, start delay 0.2 and lifetime 0.5 makes it 1.7.
    /// </summary>
    private void EmitHitEffect(Transform hitEffect, ref float hitEffectDuration) {
        hitEffectDuration = Mathf.Max(0.1f, hitEffectDuration);

        ParticleEmitter[] pes = hitEffect.GetComponentsInChildren<ParticleEmitter>();
        foreach (ParticleEmitter pe in pes) {
            pe.ClearParticles();
            pe.Emit();
            hitEffectDuration = Mathf.Max(hitEffectDuration, pe.maxEnergy);
        }

        ParticleSystem[] pss = hitEffect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss) {
            ps.Clear(true);
            ps.Play(true);
            hitEffectDuration = Mathf.Max(hitEffectDuration, ps.duration + ps.startDelay + ps.startLifetime);
        }
    }

    /// <summary>
    /// Plays the block clip on layer 5 limited to the hit-reaction bone's hierarchy, then waits the
    /// clip length.
    /// </summary>
    protected IEnumerator Process_BlockReaction()
    {
        if(null != _animContext.hit_blockReactionAnim) {
            AnimationState blockAnimState = this.GetComponent<Animation>()[_animContext.hit_blockReactionAnim.name];
            blockAnimState.layer = 5;
            blockAnimState.time = 0f;
            blockAnimState.AddMixingTransform(this._hitReactionParentBone, true);
            this.GetComponent<Animation>().CrossFade(blockAnimState.name, 0.1f);

            yield return new WaitForSeconds(blockAnimState.length);
        }
    }

    /// <summary>
    /// A new hit reaction needs no reaction in progress, a standing-hit clip, no buff invincibility
    /// and the reaction not disabled for this character.
    /// </summary>
    protected bool CanHitReacting() {
        return !_isHitReacting 
            && null != _animContext.hit_standingAnim
            && _isBuffInvincibleState == false
            && false == _doNotApplyHitReaction;
    }

    /// <summary>
    /// Zeroes the standing-hit clip's layer and weight, removes the bone mixing if it was added,
    /// and stops the coroutine so the cleanup below is not left half done.
    /// </summary>
    protected void StopHitReaction() {
        if(null == _animContext.hit_standingAnim) return;

        AnimationState state = this.GetComponent<Animation>()[_animContext.hit_standingAnim.name];
        state.layer = 0;
        state.weight = 0;
        
        if(_isHitReactingByMixingTransform && null != this._hitReactionParentBone) {
            state.RemoveMixingTransform(this._hitReactionParentBone);
            _isHitReactingByMixingTransform = false;
        }

        StopCoroutine("Process_HitReaction");
        _isHitReacting = false;
    }

    /// <summary>
    /// Flags the reaction as running for 60% of the clip, then eases out for 40% more before
    /// removing mixing. Example: a 1 s clip blocks a new reaction for 0.6 s and cleans up at 1.0 s.
    /// </summary>
    protected IEnumerator Process_HitReaction() {
        _isHitReacting = true;

        AnimationState hitAnimState = this.GetComponent<Animation>()[this._animContext.hit_standingAnim.name];
        hitAnimState.layer = 1;
        hitAnimState.time = 0f;

        bool addMixingTransform = false;
        // When not idle, the reaction is limited to the hit-reaction bone's hierarchy so the rest
        // of the body keeps its current animation.
        if(_charState != eCharState.e_Idle && null != this._hitReactionParentBone) {
            hitAnimState.AddMixingTransform(this._hitReactionParentBone, true);
            addMixingTransform = true;
        }

        _isHitReactingByMixingTransform = addMixingTransform;
        this.GetComponent<Animation>().CrossFade(hitAnimState.name, 0.1f);

        const float kHitReactionDuration = 0.6f;
        yield return new WaitForSeconds(kHitReactionDuration * hitAnimState.length);

        _isHitReacting = false;

        const float kHitReactionEaseOutDuration = 0.4f;
        yield return new WaitForSeconds(kHitReactionEaseOutDuration * hitAnimState.length);

        if(_isHitReactingByMixingTransform) {
            hitAnimState.RemoveMixingTransform(this._hitReactionParentBone);
            _isHitReactingByMixingTransform = false;
        }
    }

    public void SetCharColor(Color color) {
        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;
            
            _skinnedMeshes[i].GetComponent<Renderer>().material.color = color;
        }
    }

	/// <summary>
	/// With moveToAndromeda, hiding also moves the character to y = -300 and showing puts it back
	/// at y = 0 and snaps it to the floor.
	/// </summary>
	public virtual void ShowCharacter( bool show, bool moveToAndromeda = false )
    {
        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;            
                
            _skinnedMeshes[i].GetComponent<Renderer>().enabled = show;
        }

        if(null != _leftWeaponElemental) {
            Renderer[] elementalParticles = _leftWeaponElemental.GetComponentsInChildren<Renderer>();
            foreach(Renderer rend in elementalParticles) {
                rend.enabled = show;
            }
        }

        if(null != _rightWeaponElemental) {
            Renderer[] elementalParticles = _rightWeaponElemental.GetComponentsInChildren<Renderer>();
            foreach(Renderer rend in elementalParticles) {
                rend.enabled = show;
            }
        }

		// Only x and z are kept across the hide and show; the floor snap finds the height again.
		if( moveToAndromeda ) {
			if( show ) {
				Vector3 pos = transform.position;
				pos.y = 0f;
				transform.position = pos;
				SetOnFloor();
			} else {
				Vector3 pos = transform.position;
				pos.y = -300f;
				transform.position = pos;
			}
		}

    }

    /// <summary>
    /// Lightning restarts its own effect coroutine; other types borrow a pooled effect from the
    /// global list at _hitEffectPos.
    /// </summary>
    protected void showHitEffect(DamageType damageType, int hitEffectIndex) {
        if (DamageType.Damage_Lightning == damageType) {
            StopCoroutine("WaitForDebuffLightningEnd");
            StartCoroutine("WaitForDebuffLightningEnd");
        }
        else {
            if(null == _hitEffectPos) return;
            // Indices outside the global hit-effect list are ignored.
            if(hitEffectIndex<0 || hitEffectIndex >= TorchGlobalPrefabs.Instance._hitEffectList.Length) return;


            // The borrowed effect is parented to this character and scaled by _hitEffectScale
            // before it is replayed.
            Transform hitEffectInst = EffectFactory.Instance.BorrowObject(TorchGlobalPrefabs.Instance._hitEffectList[hitEffectIndex], _hitEffectPos.position, _hitEffectPos.rotation).transform;
            if( null != hitEffectInst ) {
                hitEffectInst.parent = this.transform;
                hitEffectInst.localScale = _hitEffectScale * Vector3.one;

                EffectFactory.ReplayRecursively(hitEffectInst);
            }
        }
    }

    /// <summary>
    /// Shows the lightning effect for as long as EmitHitEffect reports its particles live, then
    /// hides it.
    /// </summary>
    protected IEnumerator WaitForDebuffLightningEnd() {
        if (null == _debuffEffect_Lightning) yield break;
        
        float hitEffectDuration = .1f;
        _debuffEffect_Lightning.gameObject.SetActive(true);
        EmitHitEffect(_debuffEffect_Lightning, ref hitEffectDuration);
        yield return new WaitForSeconds(hitEffectDuration);
        _debuffEffect_Lightning.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hit flash gives way while any element tint (fire, ice or poison) is active.
    /// </summary>
    private bool IsUpdatingElementalColor() {
        return (_isUpdatingElementalFireColor || _isUpdatingElementalIceColor || _isUpdatingElementalPoisonColor);
    }

    /// <summary>
    /// Element tints used by the debuff coroutines; each is set on every cached mesh while its
    /// debuff runs.
    /// </summary>
    public static Color _elementalFireColor = new Color(255f/255f, 76f/255f, 76f/255f);             // 255 0 0
    public static Color _elementalIceColor = new Color(82f/255f, 235f/255f, 255f/255f);             // 0 0 255
    public static Color _elementalPoisonColor = new Color(104f/255f, 162f/255f, 68f/255f);          // 0 255 0
    public static Color _pvpLocalAttackDamageColor = new Color(255f/255f, 216f/255f, 0f/255f);
    
    /// <summary>
    /// Flashes the body with the hit colour for the full duration, then fades back to the original
    /// (or x-ray) colour over half that time. Example: duration 0.6 holds for 0.6 s and fades over
    /// 0.3 s.
    /// </summary>
    protected IEnumerator UpdateCharHitColor(HitStatusAttr hitAttr) {
        float colorUpdateDuration = _hitColorUpdateDuration;
        Color hitColor = _charHitColor;
        if(null != hitAttr) {
            // A hit carrying a debuff first clears any earlier tint.
            if(DebuffType.Debuff_None != hitAttr._debuffContext._debuffType)
                ResetBodyColor(false);

            // A custom colour and duration on the hit attributes replace the defaults when the
            // duration is above 0.01.
            if(hitAttr._customHitColorDuration > 0.01f) {
                colorUpdateDuration = hitAttr._customHitColorDuration;
                hitColor = hitAttr._customHitColor;
            }
        }

        // A duration of 0.01 s or less means no flash at all, only a reset.
        if(colorUpdateDuration < 0.01f) {
            ResetBodyColor(false);
            yield break;
        }
        
        // The flash ends early whenever an element tint starts, leaving that tint in place.
        if(IsUpdatingElementalColor())
            yield break;

        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;
            
            _skinnedMeshes[i].GetComponent<Renderer>().material.color = _charHitColorBoost*hitColor;
        }
        _isUpdatingHitColor = true;

        float accumTime = 0f;
        float duration = colorUpdateDuration;
        while(accumTime < duration) {
            yield return null;
            accumTime += Time.deltaTime;

            if(IsUpdatingElementalColor()) {
                _isUpdatingHitColor = false;
                yield break;
            }
        }                
        accumTime = 0f;
        duration = 0.5f*colorUpdateDuration;
        while(accumTime < duration) {
            yield return null;
            accumTime += Time.deltaTime;
            
            if(IsUpdatingElementalColor()) {
                _isUpdatingHitColor = false;
                yield break;
            }

            for(int i=0; i<_skinnedMeshes.Length; i++) {
                if(null == _skinnedMeshes[i])
                    continue;
                
                _skinnedMeshes[i].GetComponent<Renderer>().material.color = Color.Lerp(_charHitColorBoost*hitColor, _isXRayed ? _baseColorXRay : _skinnedMeshColors[i], accumTime / duration);
            }
        }

        ResetBodyColor(false);
    }

    /// <summary>
    /// Puts every cached mesh back to its original colour, or the x-ray base colour while x-rayed;
    /// it is skipped entirely during super armor.
    /// </summary>
    public void ResetBodyColor(bool doNotUpdateShadow = false, bool resetRimColor = false) {
        if(_isBuffHitPushResistState) return;

        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;
            
            _skinnedMeshes[i].GetComponent<Renderer>().material.color = _isXRayed ? _baseColorXRay : _skinnedMeshColors[i];

            if(resetRimColor)
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_RimColor", _skinnedMeshRimColors[i]);
        }
        _isUpdatingHitColor = false;
        // Passing doNotUpdateShadow turns off floor-colour tinting until something enables it
        // again.
        if(doNotUpdateShadow) _isUpdatingShadowColor = false;
    }

    public int GetHitDamage() {
        return _hitDamage;
    }

    /// <summary>
    /// Assumes _animContext.runAnim is set.
    /// </summary>
    protected void ZeroOutMoveAnimWeights() {
        GetComponent<Animation>()[_animContext.runAnim.name].weight = 0f;
    }

    public bool GetFloor(out RaycastHit hit) {
        return GetFloor(this.transform.position, out hit);
    }

	// virtual을 없에면 Bench!! version에서 firstpass에서는 정상적으로 커가 되지만, 다른 D,ll에서 참조하지 못해 오류가 발생한다.
    protected bool GetFloor(Vector3 pos, out RaycastHit hit) {
		// Floor detection is delegated to UnityUtil.IsInFloor.
		return UnityUtil.IsInFloor( pos, out hit );
    }

    /// <summary>
    /// Casts from 100 units above straight down for 200 units against the background layer and
    /// keeps x and z, changing only height.
    /// </summary>
    public bool SetOnFloor() {
        RaycastHit hit;

        if(Physics.Raycast(this.transform.position+100f*Vector3.up, Vector3.down, out hit, 200f, bgLayerMask)) {
            Vector3 pos = transform.position;
            pos.y = hit.point.y;
            transform.position = pos;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops a slow and undoes both speed modifiers it sets, because ice and slow write the same
    /// fields.
    /// </summary>
    private void StopDebuff_Slow() {
        StopCoroutine("Process_Debuff_Slow");
        if(null != _debuffEffect_Slow) 
            _debuffEffect_Slow.gameObject.SetActive(false);

        _debuffAddMoveSpeedPer = 0f;
        _debuffAddAttackSpeedPer = 0f;

        UpdateMoveSpeedAnim();
    }

    /// <summary>
    /// Only the local PC has its debuff duration shortened by its stat. Example: 4 s with
    /// DecAbnormalPer 0.25 becomes 3 s.
    /// </summary>
    private void ApplyDecAbnormalPer(DebuffContext ctx) {
        if (GetObjectId() == ObjectManager.Instance.GetLocalPCObjectId())
        {
            ctx._debuffDuration = ctx._debuffDuration * (1 - PridaRix.JDGameData.CharStat.DecAbnormalPer);   
        }
    }

    /// <summary>
    /// Ice replaces a running slow, then waits one interval before showing the effect and lowering
    /// move speed for the rest of the duration.
    /// </summary>
    protected IEnumerator Process_Debuff_Ice() {
        StopDebuff_Slow();

        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        // The context is cloned so shortening it for the local PC leaves the hit's shared
        // attributes untouched.
        DebuffContext ctx = attr._debuffContext.Clone();
        ApplyDecAbnormalPer(ctx);


        _isUpdatingElementalHitColor = true;
        _isUpdatingElementalIceColor = true;

        ResetBodyColor(false);

        // The first interval of the duration passes before the debuff takes effect; the loop below
        // starts its clock at that interval.
        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_Ice) {
            if(false == _debuffEffect_Ice.gameObject.activeSelf) {
                _debuffEffect_Ice.gameObject.SetActive(true);
                RepositionDebuffEffect(_debuffEffect_Ice);
            }
        }
        else {
            _debuffEffect_Ice = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_Ice));
            RepositionDebuffEffect(_debuffEffect_Ice);
        }

        // _debuffValue is added to 1 in MoveSpeedFactor, so -0.4 makes movement 60% speed.
        _debuffAddMoveSpeedPer = ctx._debuffValue;
        UpdateMoveSpeedAnim();

        _isUpdatingElementalHitColor = true;
        _isUpdatingElementalIceColor = true;        
        bool isOtherElementalUpdating = false;
        float accumTime = ctx._debuffInterval;
        // Retints every frame, but only while fire and poison are not tinting, so the most recent
        // other element wins.
        while (accumTime <= ctx._debuffDuration) {
            isOtherElementalUpdating = _isUpdatingElementalFireColor || _isUpdatingElementalPoisonColor;
            if(!isOtherElementalUpdating) {
                for(int i=0; i<_skinnedMeshes.Length; i++) {
                    if(null == _skinnedMeshes[i])
                        continue;

                    _skinnedMeshes[i].GetComponent<Renderer>().material.color = _elementalIceColor;
                }
            }

            yield return null;
            accumTime += Time.deltaTime;
        }

        if(null != _debuffEffect_Ice) _debuffEffect_Ice.gameObject.SetActive(false);

        // The body colour and the shared elemental flag are restored only when no other element is
        // still tinting.
        isOtherElementalUpdating = _isUpdatingElementalFireColor || _isUpdatingElementalPoisonColor;
        if(!isOtherElementalUpdating){
            for(int i=0; i<_skinnedMeshes.Length; i++) {
                if(null == _skinnedMeshes[i])
                    continue;

                _skinnedMeshes[i].GetComponent<Renderer>().material.color = _skinnedMeshColors[i];
            }

            _isUpdatingElementalHitColor = false;
        }

        _isUpdatingElementalIceColor = false;
        
        _debuffAddMoveSpeedPer = 0f;
        UpdateMoveSpeedAnim();
    }

    /// <summary>
    /// Damage over time: after the first interval, each pass tints for half an interval, applies
    /// one local damage tick and shows normal colour for the other half.
    /// </summary>
    protected IEnumerator Process_Debuff_Fire() {
        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext.Clone();
        ApplyDecAbnormalPer(ctx);
        // The damage-over-time attributes carry the debuff context and doNotTriggerDebuffState,
        // and ProcessHit_Local passes them on.
        HitStatusAttr dotDamageAttr = new HitStatusAttr();
        dotDamageAttr._debuffContext = ctx;
        dotDamageAttr.doNotTriggerDebuffState = true;

        _isUpdatingElementalHitColor = true;
        _isUpdatingElementalFireColor = true;

        ResetBodyColor(false);

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_Fire) {
            if(false == _debuffEffect_Fire.gameObject.activeSelf) {
                _debuffEffect_Fire.gameObject.SetActive(true);
                RepositionDebuffEffect(_debuffEffect_Fire);
            }
        }
        else {
            _debuffEffect_Fire = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_Fire));
            RepositionDebuffEffect(_debuffEffect_Fire);
        }

        float accumTime = ctx._debuffInterval; // MOB은 Lcoal을 타지 않으니까, 2번 Damage를 입지 않지!
        float currTime = 0f;
        while (accumTime <= ctx._debuffDuration) {
            bool isOtherElementalUpdating = _isUpdatingElementalIceColor || _isUpdatingElementalPoisonColor;
            if(!isOtherElementalUpdating) {
                for(int i=0; i<_skinnedMeshes.Length; i++) {
                    if(null == _skinnedMeshes[i])
                        continue;

                    _skinnedMeshes[i].GetComponent<Renderer>().material.color = _elementalFireColor;
                }
            }

            // In server-control mode damage comes from the server, so only the visuals run here.
            if(false == JDConfig.Instance.IsServerControl())
                ProcessHit_Local(null, 0, 0, 0, DamageType.Damage_Fire, damage, dotDamageAttr, false, false, this.transform.position, 0); 
            

            // Elapsed time is measured with Time.time around both waits; with interval 1 and
            // duration 4 the clock starts at 1 and grows by a little over 1 per pass, so three or
            // four ticks happen depending on frame timing.
            currTime = Time.time;
            yield return new WaitForSeconds(ctx._debuffInterval*0.5f);

            isOtherElementalUpdating = _isUpdatingElementalIceColor || _isUpdatingElementalPoisonColor;
            if(!isOtherElementalUpdating) {
                for(int i=0; i<_skinnedMeshes.Length; i++) {
                    if(null == _skinnedMeshes[i])
                        continue;

                    _skinnedMeshes[i].GetComponent<Renderer>().material.color = _skinnedMeshColors[i];
                }
            }

            yield return new WaitForSeconds(ctx._debuffInterval*0.5f);
            accumTime += Time.time-currTime;
        }

        if(null != _debuffEffect_Fire) _debuffEffect_Fire.gameObject.SetActive(false);

        _isUpdatingElementalFireColor = false;
        if(!_isUpdatingElementalIceColor && !_isUpdatingElementalPoisonColor) {
            _isUpdatingElementalHitColor = false;
        }
    }

    /// <summary>
    /// Same structure and timing as the fire coroutine, with poison damage and tint.
    /// </summary>
    protected IEnumerator Process_Debuff_Poison() {
        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext.Clone();
        ApplyDecAbnormalPer(ctx);
        HitStatusAttr dotDamageAttr = new HitStatusAttr();
        dotDamageAttr._debuffContext = ctx;
        dotDamageAttr.doNotTriggerDebuffState = true;

        _isUpdatingElementalHitColor = true;
        _isUpdatingElementalPoisonColor = true;

        ResetBodyColor(false);

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_Poison) {
            if(false == _debuffEffect_Poison.gameObject.activeSelf) {
                _debuffEffect_Poison.gameObject.SetActive(true);
                RepositionDebuffEffect(_debuffEffect_Poison);
            }
        }
        else {
            _debuffEffect_Poison = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_Poison));
            RepositionDebuffEffect(_debuffEffect_Poison);
        }

        float accumTime = ctx._debuffInterval; // MOB은 Lcoal을 타지 않으니까, 2번 Damage를 입지 않지!
        float currTime = 0f;
        // Poison tints only while fire and ice are not tinting.
        while (accumTime <= ctx._debuffDuration) {
            bool isOtherElementalUpdating = _isUpdatingElementalFireColor || _isUpdatingElementalIceColor;
            if(!isOtherElementalUpdating) {
                for(int i=0; i<_skinnedMeshes.Length; i++) {
                    if(null == _skinnedMeshes[i])
                        continue;

                    _skinnedMeshes[i].GetComponent<Renderer>().material.color = _elementalPoisonColor;
                }
            }

            if(false == JDConfig.Instance.IsServerControl())
                ProcessHit_Local(null, 0, 0, 0, DamageType.Damage_Poision, damage, dotDamageAttr, false, false, this.transform.position, 0); 

            currTime = Time.time;
            yield return new WaitForSeconds(ctx._debuffInterval*0.5f);

            isOtherElementalUpdating = _isUpdatingElementalFireColor || _isUpdatingElementalIceColor;
            if(!isOtherElementalUpdating) {
                for(int i=0; i<_skinnedMeshes.Length; i++) {
                    if(null == _skinnedMeshes[i])
                        continue;

                    _skinnedMeshes[i].GetComponent<Renderer>().material.color = _skinnedMeshColors[i];
                }
            }

            yield return new WaitForSeconds(ctx._debuffInterval*0.5f);
            accumTime += Time.time-currTime;
        }

        _isUpdatingElementalPoisonColor = false;
        if(!_isUpdatingElementalFireColor && !_isUpdatingElementalIceColor) {
            _isUpdatingElementalHitColor = false;
        }

        if(null != _debuffEffect_Poison) _debuffEffect_Poison.gameObject.SetActive(false);
    }

    /// <summary>
    /// Attackers whose lightning is currently active on this character; used to stop a splash from
    /// hitting the same character again for the same attacker.
    /// </summary>
    protected List<Transform> _debuffLightningSplashAttackers = new List<Transform>();
    public bool IsInLightningSplashDamage(Transform attacker) {
        return _debuffLightningSplashAttackers.Contains(attacker);
    }

    /// <summary>
    /// Registers the attacker for the debuff duration; a repeat from an already listed attacker
    /// damages this character, and a first application spreads splash damage to nearby enemies of
    /// the attacker.
    /// </summary>
    protected IEnumerator Process_Debuff_Lightning(Transform attacker) {
        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        bool alreadyInSplashDamage = false;
        if(false == _debuffLightningSplashAttackers.Contains(attacker)) {
            _debuffLightningSplashAttackers.Add(attacker);
        }
        else {
            alreadyInSplashDamage = true;
        }

        // Splash-origin hits carry doNotTriggerDebuffState and do not spread again, which keeps
        // the splash to one hop.
        if(false == attr.doNotTriggerDebuffState) {            
            TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();

            if(false == JDConfig.Instance.IsServerControl()) {
                DebuffContext ctx = attr._debuffContext.Clone();
                HitStatusAttr splashDamageAttr = new HitStatusAttr();
                splashDamageAttr._debuffContext = ctx;
                splashDamageAttr.doNotTriggerDebuffState  = true;
                
                // The damage is adjusted by CalcDamage before being applied as a negative delta.
                if(alreadyInSplashDamage) {
                    bool isCritical = false;
                    CalcDamage(attacker, DamageType.Damage_Lightning, ref damage, ref isCritical, splashDamageAttr);
                    ChangeHp(attacker, -damage, false, DamageType.Damage_Lightning, ctx._debuffType, -1);                
                }

                const float kLightningSplashDamageRange = 5.0f;
                // Looks for PCs, mobs and interactive objects within 5 units of this character.
                Collider[] charColliders = Physics.OverlapSphere(transform.position, kLightningSplashDamageRange, charLayerMask);
                foreach(Collider charCollider in charColliders) {
                    if(charCollider.transform == transform)
                        continue;

                    TorchCharacterController targetController = charCollider.transform.GetComponent<TorchCharacterController>();
                    // Skips the attacker's teammates and anyone already in this attacker's splash,
                    // so each target is hit at most once per application.
                    if(null != targetController && null != attackerController && targetController.GetTeamID() != attackerController.GetTeamID() && !targetController.IsInLightningSplashDamage(attacker))
                        targetController.ProcessHit_Local(attacker, 0, 0, 0, DamageType.Damage_Lightning, damage, splashDamageAttr, false, false, charCollider.transform.position, 0);
               }
            }
        }

        // Restarting by name replays the splash visual even if it was still playing.
        StopCoroutine("Process_Debuff_Lightning_SplashEffect");
        StartCoroutine("Process_Debuff_Lightning_SplashEffect");

        // Reads the duration from the shared context, so the local-PC reduction does not apply to
        // how long the attacker stays listed.
        yield return new WaitForSeconds(_debuffAttackContext.attr._debuffContext._debuffDuration);
        _debuffLightningSplashAttackers.Remove(attacker);
    }

    /// <summary>
    /// Waits for the particle system's duration plus start delay plus lifetime before hiding, or
    /// hides at once if the effect has no ParticleSystem on its root.
    /// </summary>
    protected IEnumerator Process_Debuff_Lightning_SplashEffect() {
        if(null != _debuffEffect_Lightning) {
            _debuffEffect_Lightning.gameObject.SetActive(true);
			ParticleSystem psm = _debuffEffect_Lightning.GetComponent<ParticleSystem>();
            if(null != psm)
                yield return new WaitForSeconds(psm.duration + psm.startDelay + psm.startLifetime);

            _debuffEffect_Lightning.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Physical damage over time with full-interval ticks and no body tint.
    /// </summary>
    protected IEnumerator Process_Debuff_Bleed() {
        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext.Clone();
        ApplyDecAbnormalPer(ctx);
        HitStatusAttr dotDamageAttr = new HitStatusAttr();
        dotDamageAttr._debuffContext = ctx;
        dotDamageAttr.doNotTriggerDebuffState = true;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_Bleed) {
            if(false == _debuffEffect_Bleed.gameObject.activeSelf) {
                _debuffEffect_Bleed.gameObject.SetActive(true);
                RepositionDebuffEffect(_debuffEffect_Bleed);
            }
        }
        else {
            _debuffEffect_Bleed = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_Bleed));
            RepositionDebuffEffect(_debuffEffect_Bleed);
        }

        // 출혈
        float accumTime = ctx._debuffInterval;
        float currTime = 0f;
        // Measures each wait with Time.time like the fire loop, so tick count depends on frame
        // timing near the end.
        while (accumTime <= ctx._debuffDuration) {
            if(false == JDConfig.Instance.IsServerControl())
                ProcessHit_Local(null, 0, 0, 0, DamageType.Damage_Physical, damage, dotDamageAttr, false, false, this.transform.position, 0); 
            
            currTime = Time.time;
            yield return new WaitForSeconds(ctx._debuffInterval);
            accumTime += Time.time-currTime;
        }

        if(null != _debuffEffect_Bleed) _debuffEffect_Bleed.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counterpart of StopDebuff_Slow; also clears the shared elemental flag and the move-speed
    /// modifier.
    /// </summary>
    private void StopDebuff_Ice() {
        StopCoroutine("Process_Debuff_Ice");

        if(null != _debuffEffect_Ice)
            _debuffEffect_Ice.gameObject.SetActive(false);

        _isUpdatingElementalIceColor = false;
        _isUpdatingElementalHitColor = false;

        _debuffAddMoveSpeedPer = 0f;
        UpdateMoveSpeedAnim();
    }

    /// <summary>
    /// Slow replaces a running ice debuff, then after one interval lowers both move and attack
    /// speed by the debuff value for the remaining duration. Example: duration 5, interval 1
    /// applies the slow from 1 s to 5 s.
    /// </summary>
    protected IEnumerator Process_Debuff_Slow() {
        StopDebuff_Ice();

        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext.Clone();
        ApplyDecAbnormalPer(ctx);
        HitStatusAttr dotDamageAttr = new HitStatusAttr();
        dotDamageAttr._debuffContext = ctx;
        dotDamageAttr.doNotTriggerDebuffState = true;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_Slow) {
            if(false == _debuffEffect_Slow.gameObject.activeSelf) {
                _debuffEffect_Slow.gameObject.SetActive(true);
                RepositionDebuffEffect(_debuffEffect_Slow);
            }
        }
        else {
            _debuffEffect_Slow = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_Slow));
            RepositionDebuffEffect(_debuffEffect_Slow);
        }

        _debuffAddMoveSpeedPer = ctx._debuffValue;
        _debuffAddAttackSpeedPer = ctx._debuffValue;
        UpdateMoveSpeedAnim();

        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        
        _debuffAddMoveSpeedPer = 0f;
        _debuffAddAttackSpeedPer = 0f;
        UpdateMoveSpeedAnim();

        if(null != _debuffEffect_Slow) _debuffEffect_Slow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Heals a fraction of max HP every interval, rounded to the nearest integer and capped at max.
    /// Example: HP 500, max 1000, value 0.1 gives (int)(500 + 100 + 0.5) = 600, so +100.
    /// </summary>
    protected IEnumerator Process_Debuff_AddHP() {
        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext.Clone();

        yield return new WaitForSeconds(ctx._debuffInterval);

        float accumTime = ctx._debuffInterval; // MOB은 Lcoal을 타지 않으니까, 2번 Damage를 입지 않지!
        float currTime = 0f;
        while (accumTime <= ctx._debuffDuration) {
            // 최대체력비를 비율로 한 체력회복
            if(false == JDConfig.Instance.IsServerControl()){
                // HP maths runs only when the client owns results; the effect below is shown
                // either way.
                int resultHp = Mathf.Min((int)(_currHP + _MaxHP * ctx._debuffValue + 0.5f), (int)_MaxHP);
                int addHp = resultHp - (int)_currHP;
                ChangeHp(_debuffAttackContext.attacker, addHp, false, DamageType.Damage_None, DebuffType.Debuff_None, resultHp);
            }

            if(null != _debuffEffect_AddHP) {
                if(false == _debuffEffect_AddHP.gameObject.activeSelf) {
                    _debuffEffect_AddHP.gameObject.SetActive(true);
                    RepositionBuffEffect(_debuffEffect_AddHP);
                }
            }
            else {
                _debuffEffect_AddHP = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddHP));
                RepositionBuffEffect(_debuffEffect_AddHP);
            }

            currTime = Time.time;
            yield return new WaitForSeconds(ctx._debuffInterval);
            accumTime += Time.time-currTime;
        }
    }

    /// <summary>
    /// Same tick and rounding as the HP heal, applied to mana through ChangeMp.
    /// </summary>
    protected IEnumerator Process_Debuff_AddMP() {
        int damage = _debuffAttackContext.damage;
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext.Clone();

        yield return new WaitForSeconds(ctx._debuffInterval);

        float accumTime = ctx._debuffInterval; // MOB은 Lcoal을 타지 않으니까, 2번 Damage를 입지 않지!
        float currTime = 0f;
        while (accumTime <= ctx._debuffDuration) {
            if(false == JDConfig.Instance.IsServerControl()){
                int resultMp = Mathf.Min((int)(_currMana + _MaxMana * ctx._debuffValue + 0.5f), (int)_MaxMana);
                int addMp = resultMp - (int)_currMana;
                ChangeMp(addMp, resultMp);
            }

            if(null != _debuffEffect_AddMP) {
                if(false == _debuffEffect_AddMP.gameObject.activeSelf) {
                    _debuffEffect_AddMP.gameObject.SetActive(true);
                    RepositionBuffEffect(_debuffEffect_AddMP);
                }
            }
            else {
                _debuffEffect_AddMP = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddMP));
                RepositionBuffEffect(_debuffEffect_AddMP);
            }

            currTime = Time.time;
            yield return new WaitForSeconds(ctx._debuffInterval);
            accumTime += Time.time-currTime;
        }
    }

    /// <summary>
    /// Stat boost: after one interval sets the armor modifier for the rest of the duration, then
    /// clears it; the context is read directly and not shortened for the local PC.
    /// </summary>
    protected IEnumerator Process_Debuff_AddArmor() {
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_AddArmor) {
            if(false == _debuffEffect_AddArmor.gameObject.activeSelf) {
                _debuffEffect_AddArmor.gameObject.SetActive(true);
                RepositionDebuffEffect(_debuffEffect_AddArmor);
            }
        }
        else {
            _debuffEffect_AddArmor = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddArmor));
            RepositionDebuffEffect(_debuffEffect_AddArmor);
        }

        _debuffAddArmorPer = ctx._debuffValue;
        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        if(null != _debuffEffect_AddArmor) _debuffEffect_AddArmor.gameObject.SetActive(false);
        _debuffAddArmorPer = 0f;
    }

    /// <summary>
    /// Same pattern as the armor boost for attack.
    /// </summary>
    protected IEnumerator Process_Debuff_AddAttack() {
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_AddAttack) {
            if(false == _debuffEffect_AddAttack.gameObject.activeSelf) {
                _debuffEffect_AddAttack.gameObject.SetActive(true);
                RepositionDebuffEffect(_debuffEffect_AddAttack);
            }
        }
        else {
            _debuffEffect_AddAttack = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddAttack));
            RepositionDebuffEffect(_debuffEffect_AddAttack);
        }

        _debuffAddAttackPer = ctx._debuffValue;
        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        if(null != _debuffEffect_AddAttack) _debuffEffect_AddAttack.gameObject.SetActive(false);
        _debuffAddAttackPer = 0f;
    }

    /// <summary>
    /// Same pattern for all resistances, using the buff placer for its effect.
    /// </summary>
    protected IEnumerator Process_Debuff_AddAllResist() {
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_AddAllResist) {
            if(false == _debuffEffect_AddAllResist.gameObject.activeSelf) {
                _debuffEffect_AddAllResist.gameObject.SetActive(true);
                RepositionBuffEffect(_debuffEffect_AddAllResist);
            }
        }
        else {
            _debuffEffect_AddAllResist = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddAllResist));
            RepositionBuffEffect(_debuffEffect_AddAllResist);
        }

        _debuffAddAllResistPer = ctx._debuffValue;
        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        if(null != _debuffEffect_AddAllResist) _debuffEffect_AddAllResist.gameObject.SetActive(false);
        _debuffAddAllResistPer = 0f;
    }

    protected IEnumerator Process_Debuff_AddFireResist() {
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_AddFireResist) {
            if(false == _debuffEffect_AddFireResist.gameObject.activeSelf) {
                _debuffEffect_AddFireResist.gameObject.SetActive(true);
                RepositionBuffEffect(_debuffEffect_AddFireResist);
            }
        }
        else {
            _debuffEffect_AddFireResist = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddFireResist));
            RepositionBuffEffect(_debuffEffect_AddFireResist);
        }

        _debuffAddFireResistPer = ctx._debuffValue;
        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        if(null != _debuffEffect_AddFireResist) _debuffEffect_AddFireResist.gameObject.SetActive(false);
        _debuffAddFireResistPer = 0f;
    }

    protected IEnumerator Process_Debuff_AddIceResist() {
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_AddIceResist) {
            if(false == _debuffEffect_AddIceResist.gameObject.activeSelf) {
                _debuffEffect_AddIceResist.gameObject.SetActive(true);
                RepositionBuffEffect(_debuffEffect_AddIceResist);
            }
        }
        else {
            _debuffEffect_AddIceResist = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddIceResist));
            RepositionBuffEffect(_debuffEffect_AddIceResist);
        }

        _debuffAddIceResistPer = ctx._debuffValue;
        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        if(null != _debuffEffect_AddIceResist) _debuffEffect_AddIceResist.gameObject.SetActive(false);
        _debuffAddIceResistPer = 0f;
    }

    protected IEnumerator Process_Debuff_AddPoisonResist() {
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_AddPoisonResist) {
            if(false == _debuffEffect_AddPoisonResist.gameObject.activeSelf) {
                _debuffEffect_AddPoisonResist.gameObject.SetActive(true);
                RepositionBuffEffect(_debuffEffect_AddPoisonResist);
            }
        }
        else {
            _debuffEffect_AddPoisonResist = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddPoisonResist));
            RepositionBuffEffect(_debuffEffect_AddPoisonResist);
        }

        _debuffAddPoisonResistPer = ctx._debuffValue;
        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        if(null != _debuffEffect_AddPoisonResist) _debuffEffect_AddPoisonResist.gameObject.SetActive(false);
        _debuffAddPoisonResistPer = 0f;
    }

    protected IEnumerator Process_Debuff_AddLightningResist() {
        HitStatusAttr attr = _debuffAttackContext.attr;
        DebuffContext ctx = attr._debuffContext;

        yield return new WaitForSeconds(ctx._debuffInterval);

        if(null != _debuffEffect_AddLightningResist) {
            if(false == _debuffEffect_AddLightningResist.gameObject.activeSelf) {
                _debuffEffect_AddLightningResist.gameObject.SetActive(true);
                RepositionBuffEffect(_debuffEffect_AddLightningResist);
            }
        }
        else {
            _debuffEffect_AddLightningResist = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_AddLightningResist));
            RepositionBuffEffect(_debuffEffect_AddLightningResist);
        }

        _debuffAddLightningResistPer = ctx._debuffValue;
        yield return new WaitForSeconds(ctx._debuffDuration - ctx._debuffInterval);
        if(null != _debuffEffect_AddLightningResist) _debuffEffect_AddLightningResist.gameObject.SetActive(false);
        _debuffAddLightningResistPer = 0f;
    }

    /// <summary>
    /// Starts the coroutine for the hit's debuff type, stopping any running one by name first so
    /// reapplication restarts the timer.
    /// </summary>
    protected virtual bool ApplySkillDebuffState(Transform attacker, HitStatusAttr attr) {
        if(null == attr) return true;
        // A duration shorter than its interval would never tick, so such debuffs are ignored, as
        // are hits whose attacker has no controller.
        if(attr._debuffContext._debuffDuration < attr._debuffContext._debuffInterval) return true;

        TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
        if(null == attackerController) return true;

        // Damage-over-time and splash hits do not start new debuffs, except that lightning still
        // runs so its attacker bookkeeping and effect continue.
        if (attr.doNotTriggerDebuffState) {
            if(attr._debuffContext._debuffType == DebuffType.Debuff_Lightning) {
                StopCoroutine("Process_Debuff_Lightning");
                StartCoroutine("Process_Debuff_Lightning", attacker);
            }

            return true;
        }

        // Ice and slow each stop the other inside their coroutines, so only one of them controls
        // move speed at a time.
        if (attr._debuffContext._debuffType == DebuffType.Debuff_Ice) {
            StopCoroutine("Process_Debuff_Ice");
            StartCoroutine("Process_Debuff_Ice");                
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_Fire) {
            StopCoroutine("Process_Debuff_Fire");
            StartCoroutine("Process_Debuff_Fire");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_Poison) {
            StopCoroutine("Process_Debuff_Poison");
            StartCoroutine("Process_Debuff_Poison");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_Lightning) {
            StopCoroutine("Process_Debuff_Lightning");
            StartCoroutine("Process_Debuff_Lightning", attacker);
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_Bleed) {
            StopCoroutine("Process_Debuff_Bleed");
            StartCoroutine("Process_Debuff_Bleed");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_Slow) {
            StopCoroutine("Process_Debuff_Slow");
            StartCoroutine("Process_Debuff_Slow");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddHP) {
            StopCoroutine("Process_Debuff_AddHP");
            StartCoroutine("Process_Debuff_AddHP");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddMP) {
            StopCoroutine("Process_Debuff_AddMP");
            StartCoroutine("Process_Debuff_AddMP");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddArmor) {
            StopCoroutine("Process_Debuff_AddArmor");
            StartCoroutine("Process_Debuff_AddArmor");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddAttack) {
            StopCoroutine("Process_Debuff_AddAttack");
            StartCoroutine("Process_Debuff_AddAttack");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddAllResist) {
            StopCoroutine("Process_Debuff_AddAllResist");
            StartCoroutine("Process_Debuff_AddAllResist");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddFireResist) {
            StopCoroutine("Process_Debuff_AddFireResist");
            StartCoroutine("Process_Debuff_AddFireResist");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddIceResist) {
            StopCoroutine("Process_Debuff_AddIceResist");
            StartCoroutine("Process_Debuff_AddIceResist");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddPoisonResist) {
            StopCoroutine("Process_Debuff_AddPoisonResist");
            StartCoroutine("Process_Debuff_AddPoisonResist");
        }
        else if(attr._debuffContext._debuffType == DebuffType.Debuff_AddLightningResist) {
            StopCoroutine("Process_Debuff_AddLightningResist");
            StartCoroutine("Process_Debuff_AddLightningResist");
        }

        return true;
    }

    public void SetWeaponElementalOption(TorchItemDef.ItemData.OptionName elementalOption) {
        _currWeaponElementalOption = elementalOption;
    }

    /// <summary>
    /// Sets the rage or juggernaut speed factor used in both speed properties and refreshes run
    /// animation speed.
    /// </summary>
    public void SetSpeedModifier(float val) {
        _rageSpeedFactor = val;
        
        UpdateMoveSpeedAnim();
    }

    public void SetBuffBallMoveSpeedFactor(float val) {
        _buffBallMoveSpeedFactor = val;
        UpdateMoveSpeedAnim();
    }

    public void ResetBuffBallMoveSpeedFactor() {
        SetBuffBallMoveSpeedFactor(1f);
    }

    public void SetDamageReductionModifier(float val) {
        _damageReductionModifier = val;
    }

    public void ResetDamageReductionModifier() {
        _damageReductionModifier = 1f;
    }

    public void ResetSpeedModifier() {
        _rageSpeedFactor = 1f;

        UpdateMoveSpeedAnim();
    }

    /// <summary>
    /// Resets the effect's local transform under the buff placer, or the head-up placer when no
    /// buff placer exists.
    /// </summary>
    protected void RepositionBuffEffect(Transform buffEffectInst) {
        if(null == buffEffectInst) return;

        buffEffectInst.parent = (null != _buffEffectPlacer) ? _buffEffectPlacer : _debuffEffectPlacer_HeadUp;
        buffEffectInst.localPosition = Vector3.zero;
        buffEffectInst.localRotation = Quaternion.identity;
        buffEffectInst.localScale = Vector3.one;
    }

    /// <summary>
    /// Spreads active head-up effects along local Z by how many are active, including this one:
    /// counts 1, 2, 3, 4 give Z = 0.3, -0.3, 0.9, -0.9.
    /// </summary>
    protected void RepositionDebuffEffect(Transform debuffEffect) {
        if(null == debuffEffect) return;

        debuffEffect.parent = _debuffEffectPlacer_HeadUp;
        debuffEffect.localPosition = Vector3.zero;
        debuffEffect.localRotation = Quaternion.identity;

        int numDebuffEffects = 0;
        for(int i=0; i<_debuffEffectPlacer_HeadUp.childCount; i++) {
            if(_debuffEffectPlacer_HeadUp.GetChild(i).gameObject.activeSelf) {
                numDebuffEffects++;
            }
        }

        float effectPosZ = (numDebuffEffects % 2 == 1) ? .3f * (numDebuffEffects) : -.3f*(numDebuffEffects-1);
        debuffEffect.localPosition = effectPosZ*Vector3.forward;
    }

    /// <summary>
    /// Only sets the maxima; current values are clamped separately by InitStatus.
    /// </summary>
    public void SetMaxHpMp(uint maxHp, uint maxMp) {
        _MaxHP = (float)maxHp;
        _MaxMana = (float)maxMp;
    }

    /// <summary>
    /// The dynamic shadow replaces the blob shadow only at VeryHigh quality with render-texture
    /// support and an assigned dynamic shadow; otherwise the dynamic shadow object is destroyed.
    /// </summary>
    public void EnableDynamicShadow(bool enable = true) {
        if(enable && TorchQualitySetting.Instance.GetCurrSetting() == TorchQualitySetting.Quality.VeryHigh && null != _dynamicShadow && SystemInfo.supportsRenderTextures) {
            if(null != _charShadow) {
                UnityEngine.Object.Destroy(_charShadow.gameObject, 0f);
                _charShadow = null;
            }

            _isDynamicShadow = true;
            TorchCharacterShadow shadowComponent = transform.GetComponent<TorchCharacterShadow>();
            if(null != shadowComponent)
                shadowComponent.enabled = true;
        }
        else if(null != _dynamicShadow) {
            UnityEngine.Object.Destroy(_dynamicShadow.gameObject, 0f);
            _dynamicShadow = null;
        }

    }

    /// <summary>
    /// hp = 0 means start full on both HP and mana; values above the maxima are clamped. Also
    /// records the current position as the safe position.
    /// </summary>
    public void InitStatus(uint hp, uint mp) {
        if(0 == hp) {
            hp = (uint)_MaxHP;
            mp = (uint)_MaxMana;
        }

        _currHP = Mathf.Min(hp, _MaxHP);
        _currMana = Mathf.Min(mp, _MaxMana);
        _prevPos = transform.position;
    }

    /// <summary>
    /// Prepares a pooled character for reuse: stops coroutines and animation, restores colours and
    /// effects, and keeps the cached meshes.
    /// </summary>
    public virtual void Recycle() {
        _isRecycled = true;
        _charState = eCharState.e_Idle;

        StopAllCoroutines();
        this.GetComponent<Animation>().Stop();
		for(int i=0; i<_skinnedMeshes.Length; i++) {
			if(null == _skinnedMeshes[i])
				continue;

			_skinnedMeshes[i].GetComponent<Renderer>().material.color = _skinnedMeshColors[i];
		}
		turnOffAllInGameEffects();
        _isHitReacting = false;

        // StopAllCoroutines above also ended the x-ray check, so it is started again.
        StartCoroutine("Process_CheckXRay");
    }

    protected void PlaySound(AudioClip sound, float volume = 1.0f) {
        if(null == sound) return;

        // Pitch varies between 0.98 and 1.02 so repeated sounds do not sound identical.
        AudioManager.Instance.Play3DSound(sound, this.transform.position, volume, Random.Range(0.98f, 1.02f));
    }

    public virtual void AddHP(float hp) {
        _currHP = Mathf.Min(_currHP + hp, _MaxHP);
    }

    public virtual void AddMana(float mana) {
        _currMana = Mathf.Min(_currMana + mana, _MaxMana);
    }

    public virtual void Update_ItemUI(uint itemId, int itemCount, bool isUsed) { }

    /// <summary>
    /// Returns a new copy, so callers can change it without touching the serialized priorities.
    /// </summary>
    public virtual ResistPriority GetResistPriority(int hitSkillIndex = -1, int comboIndex = -1) {
        if (JDConfig.Instance.IsPVP_Solo()) {
            return new ResistPriority(_resistPVPSoloPriority._hitStateResistPriority, _resistPVPSoloPriority._pushResistPriority);
        }
        else {
            return new ResistPriority(_resistPriority._hitStateResistPriority, _resistPriority._pushResistPriority);
        }
    }

    public virtual int GetCurrAttackSkillIndex() {
        return -1;
    }

    protected virtual void ClearSyncMove() { }

    /// <summary>
    /// Moves the character along the eased push or pull in _currPushContext each frame, with wall
    /// collision, floor snapping and, for the local PC under server control, periodic position
    /// sync.
    /// </summary>
    protected IEnumerator Process_PushByHit(Transform attacker) {                
        _isPushedByHit = true;
        float accumTime = 0f;
        bool localPush = false;
        bool isPull = false;
        Vector3 originalPos = transform.position;
        Vector3 newPos = transform.position;
        bool applySoftPush = false;
        bool applyPushedPos;
        // Evaluated once at the start; when true, push progress is reported through
        // SendPushSyncToServer and a final position is sent at the end.
        bool isLocalSendPacketCase = JDConfig.Instance.IsServerControl() && ObjectManager.Instance.IsLocalPC(GetObjectId()) && !_isWaitForRingOut;

        //Ppushed time만큼 반복 *주의
        while(true) {
            // Waiting first means the first move happens on the frame after the push starts.
            yield return null;

            float deltaTime = Time.deltaTime;

            localPush = false;
            isPull = false;
            newPos = transform.position;
            applyPushedPos = true;

            if(ObjectManager.Instance.IsLocalPC(_currPushContext._attackerObjectId))
                localPush = true;

            // A negative push distance means a pull toward the attacker.
            isPull = _currPushContext._pushDist < -Mathf.Epsilon;

            //전체시간보다 작은 시간 경우 
            if(_currPushContext._accumTime < _currPushContext._pushDuration ){
                // compute delta pos.                
                float easeBefore = TorchEaseFunctions.easeOutQuad(0f, 1f,  _currPushContext._accumTime/_currPushContext._pushDuration);
                // Each frame moves by the change in the eased fraction, so the steps add up to
                // exactly the full amount. Example: fractions 0.5 then 0.75 move the character by
                // a quarter of the push.
                _currPushContext._accumTime += deltaTime;
                float easeAfter = TorchEaseFunctions.easeOutQuad(0f, 1f, Mathf.Min(1f, _currPushContext._accumTime/_currPushContext._pushDuration));

                if(isPull && null != attacker) {
                    Vector3 hitDir = transform.position - attacker.position;
                    hitDir.y = 0;
                    newPos += (easeAfter-easeBefore)*_currPushContext._pushDist*hitDir.normalized;
                }
                else {                                        
                    // applySoftPush is never set in this method, so the ratio is 1.
                    float ratio = (applySoftPush) ? .3f : 1f;
                    Quaternion lookRotation = Quaternion.Euler(0f, _currPushContext._pushRotation, 0f);
                    newPos += lookRotation * ((easeAfter-easeBefore)*ratio*_currPushContext._pushAmount);
                }
            }
            //전체시간보다 큰 시간일 경우, while탈출.
            else{
                break;
            }
            
            // A pull ends once the character would pass the attacker (the direction to it flips)
            // and keeps its old position, or once it is within 2 units, where it takes the new
            // position.
            if(isPull && null != attacker) {
                Vector3 originalDistToAttacker = originalPos - attacker.position;
                originalDistToAttacker.y = 0f;
                Vector3 distToAttacker = newPos - attacker.position;
                distToAttacker.y = 0f;

                bool isPullEnded = false;
                Vector3 pulledPos = transform.position;
                
                if(Vector3.Dot(originalDistToAttacker, distToAttacker) < 0f) {
                    isPullEnded = true;
                }
                else if(distToAttacker.sqrMagnitude < 2f*2f) {
                    isPullEnded = true;
                    pulledPos = newPos;
                }
                
                if(isPullEnded) {
                    transform.position = pulledPos;
                    // A mob pulled by the local PC under server control reports where it stopped.
                    if(JDConfig.Instance.IsServerControl() && !_isPC && localPush)
                        Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, true);
                    break;
                }
            }
            else {
                // Collision is tested from behind the collider along the move for the move length
                // plus twice the collider's Z extent, against background, vertical and dynamic
                // obstacles, plus the PC-only vertical layer for PCs.
                Vector3 moveDir = newPos-transform.position;
                moveDir.y = 0f;
                float moveMagnitude = moveDir.magnitude;
                Vector3 moveUnitVec = moveDir.normalized;

                int collisionLayerMask = bgObjLayerMask | bgVerticalCollisionLayerMask | bgDynamicObstacleLayerMask;
                if(_isPC)
                    collisionLayerMask |= pcCheckVerticalCollisionLayerMask;

                RaycastHit hit;
                bool isCollided = Physics.Raycast(transform.position+0.5f*Vector3.up-transform.GetComponent<Collider>().bounds.extents.z*moveUnitVec, moveUnitVec, out hit, moveMagnitude+2*transform.GetComponent<Collider>().bounds.extents.z, collisionLayerMask);
                if(isCollided) {
                    Vector3 collidePos = hit.point;
                    collidePos.y = transform.position.y;
                    // On a hit, the character stops its Z extent plus 0.8 units short of the
                    // contact point and skips the normal move.
                    transform.position = collidePos-(transform.GetComponent<Collider>().bounds.extents.z+0.8f)*moveUnitVec;
                    if(JDConfig.Instance.IsServerControl() && !_isPC && localPush) {
                        Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, true);
                        break;
                    }
                    applyPushedPos = false;
                }
            }
            
            // The old position is saved as the safe spot before moving, so a step that leaves the
            // floor can be undone.
            if(applyPushedPos) {
                _prevPos = transform.position;
                transform.position = newPos;

                RaycastHit hit;
                if(GetFloor(out hit)) {
                    _floorConfirmationPos.x = transform.position.x;
                    _floorConfirmationPos.y = hit.point.y;
                    _floorConfirmationPos.z = this.transform.position.z;
                    transform.position = _floorConfirmationPos;
                }
                else {
                    // Without floor, the step is undone unless a ring-out is pending, which lets a
                    // ringed-out body leave the arena.
                    if(false == _isWaitForRingOut)
                        transform.position = _prevPos;
                }
            }

            //while문안에서 일정시간간격으로 계속 position을 보내는 과정. 
            if (isLocalSendPacketCase) {
                // accumTime is passed by reference so the local controller can decide when to send
                // and reset it.
                accumTime += deltaTime;
                TorchPCLocalController controller = this as TorchPCLocalController;
                if (controller!= null) {
                    controller.SendPushSyncToServer(ref accumTime, false);
                }
            }
        }

        if (isLocalSendPacketCase) {
            Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, false);
        }

        _isPushedByHit = false;
    }

    /// <summary>
    /// Chooses a random hit sound from the local PC's skill, or, in PVP, a simulated PC's skill;
    /// mob attackers play nothing here.
    /// </summary>
    public void PlayHitSound(Transform attacker, int skillIndex, int multiHitIndex = 0) {
        if(skillIndex == -1 || null == attacker) return;

        TorchRaceContext.eRaceID attackerType = TorchRaceContext.eRaceID.e_None;
        bool isSimulated = false;
        TorchPCLocalController localController = attacker.GetComponent<TorchPCLocalController>();
        if (null != localController) {
            attackerType = localController.GetObjectType();
        }
        if (JDConfig.Instance.IsPVP()) {
            TorchPCSimulatedController simController = attacker.GetComponent<TorchPCSimulatedController>();
            if (null != simController) {
                attackerType = simController.GetObjectType();
                isSimulated = true;
            }
        }

        if(attackerType != TorchRaceContext.eRaceID.e_None ) {
            TorchPCSkillMgr.Skill skill = TorchPCSkillMgr.Instance.GetSkill(attackerType, skillIndex, isSimulated);
            SoundData[] hitSounds = skill._hitSounds;
            if(hitSounds.Length > 0) {
                SoundData soundData = hitSounds[UnityEngine.Random.Range(0, hitSounds.Length)];

                // A zero volume multiplier in the data means use a random 0.8 to 1.2.
                float randVolumeMultiplier = (soundData.volumeMultiplier == 0f) ? UnityEngine.Random.Range(0.8f, 1.2f) : soundData.volumeMultiplier;
                float multiHitAdjustedVolume = 1f;
                // Later hits of a multi-hit get quieter: index 0 or below plays at 0.6, index 1 at
                // 0.45, later ones at 0.3.
                if(multiHitIndex <= 0) { multiHitAdjustedVolume = .6f; }
                else if(multiHitIndex == 1) { multiHitAdjustedVolume = 0.45f; }
                else { multiHitAdjustedVolume = 0.3f; }

                PlaySound(soundData.clipToPlay, multiHitAdjustedVolume*randVolumeMultiplier);
            }        
        }
    }
	public virtual bool IsInvincibleAttackState( bool checkUltimateSkill=false ) { return false; }
	
    /// <summary>
    /// Replaces both weapon elementals with the avatar weapon's prefabs, looked up by item name,
    /// for each hand that has a weapon.
    /// </summary>
    public void DisplayAvatarWeaponEffect( bool needToScaleUp ) {
        if (null != _leftWeaponElemental)
            UnityEngine.Object.Destroy(_leftWeaponElemental.gameObject, 0f);
        if(null != _rightWeaponElemental)
            UnityEngine.Object.Destroy(_rightWeaponElemental.gameObject, 0f);

        // New instances are created at this far point and then parented and placed, rather than at
        // the world origin.
        Vector3 dummyFarawayPos;
        dummyFarawayPos.x = -9999f;
        dummyFarawayPos.y = -9999f;
        dummyFarawayPos.z = -9999f;

        if( null != _leftWeapon ) {
            Transform prefab = TorchAvatarPrefabs.Instance.GetPrefab_LeftWeapon( _avatarWeaponItemData.name, needToScaleUp );
            if( null != prefab ) {
                _leftWeaponElemental = (Transform)GameObject.Instantiate(prefab, dummyFarawayPos, Quaternion.identity);
                _leftWeaponElemental.parent = _leftWeapon;
                // The prefab's offset is rotated 90 degrees about X and scaled by the instance's
                // uniform scale before becoming the local position.
                _leftWeaponElemental.localPosition = Quaternion.Euler(90f, 0f, 0f) * prefab.position * _leftWeaponElemental.localScale.x;
                _leftWeaponElemental.localRotation = Quaternion.Euler(90f, 0f, 0f) * prefab.rotation;
            }
        }
        
        if(null != _rightWeapon) {
            Transform prefab = TorchAvatarPrefabs.Instance.GetPrefab_RightWeapon( _avatarWeaponItemData.name, needToScaleUp );
            if( null != prefab ) {
                _rightWeaponElemental = (Transform)GameObject.Instantiate(prefab, dummyFarawayPos, Quaternion.identity);
                _rightWeaponElemental.parent = _rightWeapon;
                _rightWeaponElemental.localPosition = Quaternion.Euler(90f, 0f, 0f) * prefab.position * _rightWeaponElemental.localScale.x;
                _rightWeaponElemental.localRotation = Quaternion.Euler(90f, 0f, 0f) * prefab.rotation;
            }
        }
    }

    /// <summary>
    /// Picks the prefab for this character class and option, using the menu variant when
    /// needToScaleUp, and attaches it to one or both hands by class.
    /// </summary>
    public void DisplayWeaponElemental(TorchItemDef.ItemData.OptionName elementalOption, bool needToScaleUp) {
        if(null != _leftWeaponElemental)
            UnityEngine.Object.Destroy(_leftWeaponElemental.gameObject, 0f);
        if(null != _rightWeaponElemental)
            UnityEngine.Object.Destroy(_rightWeaponElemental.gameObject, 0f);        
        
        Transform prefabToPlay = null;
        // Every matching class entry is checked, so a later matching entry overrides an earlier
        // one.
        foreach(TorchGlobalPrefabs.CharClassWeaponElemental charClassWeaponElemental in TorchGlobalPrefabs.Instance._charWeaponElementalDisplay) {
            if(_objectType == charClassWeaponElemental._charClass) {
                if(elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_FIRE)
                    prefabToPlay = needToScaleUp ? charClassWeaponElemental._elementalEffect_Fire_Menu : charClassWeaponElemental._elementalEffect_Fire_InGame;
                else if(elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_ICE)
                    prefabToPlay = needToScaleUp ? charClassWeaponElemental._elementalEffect_Ice_Menu : charClassWeaponElemental._elementalEffect_Ice_InGame;
                else if(elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_POISON)
                    prefabToPlay = needToScaleUp ? charClassWeaponElemental._elementalEffect_Poison_Menu : charClassWeaponElemental._elementalEffect_Poison_InGame;
                else if(elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_LIGHT)
                    prefabToPlay = needToScaleUp ? charClassWeaponElemental._elementalEffect_Lightning_Menu : charClassWeaponElemental._elementalEffect_Lightning_InGame;
                else
                    prefabToPlay = needToScaleUp ? charClassWeaponElemental._elementalEffect_Default_Menu : charClassWeaponElemental._elementalEffect_Default_InGame;
            }
        }

        if(null == prefabToPlay) return;

        Vector3 dummyFarawayPos;
        dummyFarawayPos.x = -9999f;
        dummyFarawayPos.y = -9999f;
        dummyFarawayPos.z = -9999f;
        
        if(_objectType == TorchRaceContext.eRaceID.e_Shaman || _objectType == TorchRaceContext.eRaceID.e_Savage) { // 양손잡이
            if(null != _leftWeapon && null != prefabToPlay) {
                _leftWeaponElemental = (Transform)GameObject.Instantiate(prefabToPlay, dummyFarawayPos, Quaternion.identity);
                _leftWeaponElemental.parent = _leftWeapon;
                _leftWeaponElemental.localPosition = prefabToPlay.position;
                _leftWeaponElemental.localRotation = prefabToPlay.rotation;
            }

            if(null != _rightWeapon && null != prefabToPlay) {
                _rightWeaponElemental = (Transform)GameObject.Instantiate(prefabToPlay, prefabToPlay.position, prefabToPlay.rotation);
                _rightWeaponElemental.parent = _rightWeapon;
                _rightWeaponElemental.localPosition = prefabToPlay.position;
                _rightWeaponElemental.localRotation = prefabToPlay.rotation;
            }
        }
        else if(_objectType == TorchRaceContext.eRaceID.e_DevilHunter) { // 왼손잡이
            if(null != _leftWeapon && null != prefabToPlay) {
                _leftWeaponElemental = (Transform)GameObject.Instantiate(prefabToPlay, dummyFarawayPos, Quaternion.identity);
                _leftWeaponElemental.parent = _leftWeapon;
                _leftWeaponElemental.localPosition = prefabToPlay.position;
                _leftWeaponElemental.localRotation = prefabToPlay.rotation;
            }
        }
        else { // 오른손잡이
            if(null != _rightWeapon && null != prefabToPlay) {
                _rightWeaponElemental = (Transform)GameObject.Instantiate(prefabToPlay, dummyFarawayPos, Quaternion.identity);
                _rightWeaponElemental.parent = _rightWeapon;
                _rightWeaponElemental.localPosition = prefabToPlay.position;
                _rightWeaponElemental.localRotation = prefabToPlay.rotation;
            }
        }
    }
    
    public virtual void UseItem( TorchItemDef.ItemData itemData, float elapsedTime ) {}
    public virtual void ShowWeaponEffect( bool isInvenOrShop ) {}	
    /// <summary>
    /// In these two scenes the x-ray check is stopped when the level loads.
    /// </summary>
    void OnLevelWasLoaded(int level) {
		if(Application.loadedLevelName == "DA2_char" || Application.loadedLevelName == "DA2_village_frost") {
            StopCoroutine("Process_CheckXRay");
		}
	}

    /// <summary>
    /// Every _intervalForXRayCheck seconds, casts from the camera toward the collider centre
    /// against the x-ray layer and x-rays the character while something blocks it; stops and clears
    /// x-ray once a ring-out is pending.
    /// </summary>
    private IEnumerator Process_CheckXRay() {
        yield return new WaitForSeconds(0.1f);

        while(false == _isWaitForRingOut) {
            if(null != Camera.main) {
	            Vector3 dirVec = transform.GetComponent<Collider>().bounds.center - Camera.main.transform.position;
	            if(Physics.Raycast(Camera.main.transform.position, dirVec, dirVec.magnitude, bgXRayCollisionLayerMask)) {
	                SetXRayState(true);
	            }
	            else {
	                SetXRayState(false);
	            }	
            }

            yield return new WaitForSeconds(_intervalForXRayCheck);
        }

        SetXRayState(false);
    }
    public void DisplayWeaponEnchant(TorchItemDef.ItemData.Grade itemGrade, int enchantLevel) {}

    /// <summary>
    /// Destroys only the first object tagged "skillEffect" whose parent is this character.
    /// </summary>
    protected void DestroySkillEffect() {
		GameObject[] effects = GameObject.FindGameObjectsWithTag( "skillEffect" );
		foreach(GameObject effect in effects) {
			if(effect.transform.parent == this.transform) {
				UnityEngine.Object.Destroy(effect, 0f);
                break;
			}
		}       
    }

    /// <summary>
    /// Makes the character invincible and flickers between boosted white and original colours every
    /// 0.1 s; a 3 s duration gives 30 toggles before colours and invincibility are restored.
    /// </summary>
    protected IEnumerator Process_ResurrectInvincible(float duration) {
        EnableInvincible(this, true);
        float accumTime = 0f;
        float flickerInterval = 0.1f;
        Color colorWhite = Color.white;

        bool isFlickering = true;
        while(accumTime < duration) {
            for(int i=0; i<_skinnedMeshes.Length; i++) {
                if(null == _skinnedMeshes[i])
                    continue;
                _skinnedMeshes[i].GetComponent<Renderer>().material.color = isFlickering
                    ? _charHitColorBoost*colorWhite
                    : _skinnedMeshColors[i];
            }

            yield return new WaitForSeconds(flickerInterval);
            accumTime += flickerInterval;
            isFlickering = !isFlickering;
        }

        ResetBodyColor(false);
        EnableInvincible(this, false);
    }

    /// <summary>
    /// Does nothing unless currently invincible; otherwise ends the flicker early and restores
    /// colours.
    /// </summary>
    public void StopResurrectInvincible() {
        if(false == IsInvincible(this))
            return;

        StopCoroutine("Process_ResurrectInvincible");

        ResetBodyColor(false);
        EnableInvincible(this, false);
    }

    /// <summary>
    /// A duration of 0 or less sets and clears the flag in the same frame.
    /// </summary>
    protected IEnumerator Process_BuffInvincible(float duration) {
        _isBuffInvincibleState = true;

        if(duration > 0f)
            yield return new WaitForSeconds(duration);

        _isBuffInvincibleState = false;
    }

    /// <summary>
    /// Shows the super-armor material on body parts only, then after the duration puts all cached
    /// original materials back, weapons included.
    /// </summary>
    protected IEnumerator Process_BuffHitPushResist(float duration) {
        _isBuffHitPushResistState = true;

        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i] || checkType(_skinnedMeshes[i], PART_MATERIAL_TYPE.LEFT_WEAPON) || checkType(_skinnedMeshes[i], PART_MATERIAL_TYPE.RIGHT_WEAPON))
                continue;
            
            _skinnedMeshes[i].GetComponent<Renderer>().material = TorchGlobalPrefabs.Instance._superArmorMat;
        }

        yield return new WaitForSeconds(duration);

        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;
            
            _skinnedMeshes[i].GetComponent<Renderer>().material = _skinnedMeshMaterials[i];
        }

        _isBuffHitPushResistState = false;
        ResetBodyColor(false);
    }

    /// <summary>
    /// Heals a fraction of max HP now and then every interval while the buff's remaining time,
    /// counted down by UpdateSkillBuffStates, is positive; a near-zero interval heals once. A new
    /// effect instance is created on each tick.
    /// </summary>
    protected IEnumerator Process_BuffAddHP(SkillBuffContext ctx) {
        do {
            Transform buffEffectPrefab = TorchGlobalPrefabs.Instance.GetPrefab_BuffEffect(ctx._buffType);
            if(null != buffEffectPrefab) {
                ctx._buffEffectInst = GameObject.Instantiate(buffEffectPrefab, this.transform.position, this.transform.rotation) as Transform;            
                ctx._buffEffectInst.parent = (null != _buffEffectPlacer) ? _buffEffectPlacer : _debuffEffectPlacer_HeadUp;
                ctx._buffEffectInst.localPosition = Vector3.zero;
                ctx._buffEffectInst.localRotation = Quaternion.identity;
                ctx._buffEffectInst.localScale = Vector3.one;
            }
            // Buff처리
            int resultHp = Mathf.Min((int)(_currHP + _MaxHP * ctx._buffValue + 0.5f), (int)_MaxHP);
            // Same rounding as the AddHP debuff: add the fraction, round half up, cap at max.
            int addHp = resultHp - (int)_currHP;
            ChangeHp(this.transform, addHp, false, DamageType.Damage_None, DebuffType.Debuff_None, resultHp);

            if(ctx._buffInterval <= Mathf.Epsilon)
                yield break;
            else
                yield return new WaitForSeconds(ctx._buffInterval);

        } while(ctx._buffRemainingDuration > 0f);
    }

	/// <summary>
	/// For the rage duration the character is invincible, faster by _RAGE_MODE_SPEEDMODIFIER and
	/// shows the rage effect; all three revert afterwards.
	/// </summary>
	protected virtual IEnumerator Process_BuffRage(float fDuration)
    {                
        _isInvincible = true;
        SetSpeedModifier(_RAGE_MODE_SPEEDMODIFIER);        
        ShowRageEffect(true);
        yield return new WaitForSeconds(fDuration);
        ShowRageEffect(false);
        ResetSpeedModifier();        
        _isInvincible = false;
	}

    /// <summary>
    /// Mana counterpart of Process_BuffAddHP with the same tick and rounding rules.
    /// </summary>
    protected IEnumerator Process_BuffAddMP(SkillBuffContext ctx) {
        do {
            Transform buffEffectPrefab = TorchGlobalPrefabs.Instance.GetPrefab_BuffEffect(ctx._buffType);
            if(null != buffEffectPrefab) {
                ctx._buffEffectInst = GameObject.Instantiate(buffEffectPrefab, this.transform.position, this.transform.rotation) as Transform;            
                ctx._buffEffectInst.parent = (null != _buffEffectPlacer) ? _buffEffectPlacer : _debuffEffectPlacer_HeadUp;
                ctx._buffEffectInst.localPosition = Vector3.zero;
                ctx._buffEffectInst.localRotation = Quaternion.identity;
                ctx._buffEffectInst.localScale = Vector3.one;
            }
            // Buff처리
            int resultMp = Mathf.Min((int)(_currMana + _MaxMana * ctx._buffValue + 0.5f), (int)_MaxMana);
            int addMp = resultMp - (int)_currMana;
            ChangeMp(addMp, resultMp);

            if(ctx._buffInterval <= Mathf.Epsilon)
                yield break;
            else
                yield return new WaitForSeconds(ctx._buffInterval);
        } while(ctx._buffRemainingDuration > 0f);
    }

    /// <summary>
    /// Resets each weapon socket scale to 1 before toggling the weapon renderer and its elemental.
    /// </summary>
    public void ShowWeapons(bool show) {
        if(null != _leftWeapon) {
            // Weapon show동작의 특별관리
            _leftWeaponSocket.localScale = Vector3.one;

            Renderer r = _leftWeapon.GetComponentInChildren<Renderer>();
            r.enabled = show;

            if(null != _leftWeaponElemental)
                _leftWeaponElemental.gameObject.SetActive(show);
        }

        if(null != _rightWeapon) {
            _rightWeaponSocket.localScale = Vector3.one;

            Renderer r = _rightWeapon.GetComponentInChildren<Renderer>();
            r.enabled = show;

            if(null != _rightWeaponElemental)
                _rightWeaponElemental.gameObject.SetActive(show);
        }
    }

    public void ShowWeaponElementalEffect(bool show) {
        if(null != _leftWeaponElemental) _leftWeaponElemental.gameObject.SetActive(show);
        if(null != _rightWeaponElemental) _rightWeaponElemental.gameObject.SetActive(show);
    }

    /// <summary>
    /// Base rate is the combined attack speed factor.
    /// </summary>
    public virtual float GetAttackSpeedRate() {
        return AttackSpeedFactor;
    }

    /// <summary>
    /// Moves only x and z to the hit detector's position, keeping the character's height.
    /// </summary>
    private void SetHitDetectorLinkPos(Transform hitDetector) {
        if(null == hitDetector) return;

        Vector3 pos = this.transform.position;
        pos.x = hitDetector.position.x;
        pos.z = hitDetector.position.z;
        this.transform.position = pos;
    }

    /// <summary>
    /// Shows the HP bar of a non-local juggernaut every 4 s until it dies.
    /// </summary>
    private IEnumerator Process_AlwaysShow_JuggernautHP() {
        if(_objectId != ObjectManager.Instance.GetLocalPCObjectId()) {
            while(_charState != TorchCharacterController.eCharState.e_Dead) {
                _uiController.ShowMobHP(this.transform);
                yield return new WaitForSeconds(4f);
            }
        }
    }

    /// <summary>
    /// Switching only on a change, sets new HP limits keeping mana, grants 3 s invincibility when
    /// turning on (unless already invincible), updates visuals, moves to red team when active and
    /// blue otherwise, and tells the match context.
    /// </summary>
    public virtual void ToggleJuggernautState(bool active, uint maxHP, uint curHP, float speedFactor) {        
        if(active == _juggernautState) return;

        _juggernautState = active;
        SetMaxHpMp(maxHP, (uint)_MaxMana);
        InitStatus(curHP, (uint)_MaxMana);
        SetSpeedModifier(speedFactor);

        if(active) {
            if(false == IsInvincible(this))                
                StartCoroutine("Process_ResurrectInvincible", 3f);
        }

        ChangeJuggernautState(active, 0, maxHP, curHP);

        SetTeamID(active ? TeamID.e_RedTeam : TeamID.e_BlueTeam);
        DeathMatchContext.Instance.ChangeTeam((uint)_objectId, GetTeamID());
    }

    /// <summary>
    /// Sets HP from the given values, scales the character (1.5 active, 1 inactive) and sets a blue
    /// rim when active or black otherwise, skipping weapon meshes.
    /// </summary>
    public virtual void ChangeJuggernautState(bool active, uint juggernautState, uint maxHp, uint curHp) {
        const float kActiveScale = 1.5f;
        const float kInActiveScale = 1f;
        float scaleToUpdate = kInActiveScale;

        Color rimColor = (active) ? new Color(77f/255f, 78f/255f, 1f, 1f) : Color.black;
        float rimPower = 1f;

        _MaxHP = (float)maxHp;
        _currHP = (float)curHp;
        
        StopCoroutine("Process_AlwaysShow_JuggernautHP");
        if(active) {
            scaleToUpdate = kActiveScale;
            // Rim power rises with the juggernaut level: 0 gives 0.6, 1 gives 0.9, 2 and above
            // give 1.2.
            switch(juggernautState) {
                case 0:
                    rimPower = 0.6f;
                    break;
                case 1:
                    rimPower = 0.9f;
                    break;
                case 2:
                    rimPower = 1.2f;
                    break;
                default:
                case 3:
                    rimPower = 1.2f;
                    break;
            }

            // Levels above 0 flicker the rim first; the HP display coroutine restarts on every
            // active call.
            if(juggernautState != 0)
                StartCoroutine(Process_FlickerJuggernautState(rimColor, rimPower));

            StartCoroutine("Process_AlwaysShow_JuggernautHP");
        }

        transform.localScale = scaleToUpdate*Vector3.one;
        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;

            if (_skinnedMeshes[i] == this._leftWeapon || _skinnedMeshes[i] == this._rightWeapon)
                continue;

            _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_RimColor", rimColor);
            _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_RimPower", rimPower);
        }
    }

    /// <summary>
    /// Alternates rim power between 0.5 and 10 every 0.1 s for 3 s, stopping early if the state
    /// turns off, then settles on the given power.
    /// </summary>
    private IEnumerator Process_FlickerJuggernautState(Color rimColor, float rimPower) {
        float accumTime = 0f;
        float duration = 3f;
        float flickerInterval = 0.1f;

        bool isFlickering = true;
        while(accumTime < duration && _juggernautState) {
            for(int i=0; i<_skinnedMeshes.Length; i++) {
                if(null == _skinnedMeshes[i])
                    continue;

                if (_skinnedMeshes[i] == this._leftWeapon || _skinnedMeshes[i] == this._rightWeapon)
                    continue;

                _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_RimColor", rimColor);
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_RimPower", isFlickering ? .5f : 10f);
            }

            yield return new WaitForSeconds(flickerInterval);
            accumTime += flickerInterval;
            isFlickering = !isFlickering;
        }

        for(int i=0; i<_skinnedMeshes.Length; i++) {
            if(null == _skinnedMeshes[i])
                continue;

            if (_skinnedMeshes[i] == this._leftWeapon || _skinnedMeshes[i] == this._rightWeapon)
                continue;

            _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_RimPower", rimPower);
        }
    }

    public bool IsJuggernautState() {
        return _juggernautState;
    }

    /// <summary>
    /// Adds or replaces the buff of this type with a fresh clone whose remaining time is the full
    /// duration, shows its effect, and applies its modifier or starts its coroutine.
    /// </summary>
    public virtual void ApplySkillBuffState(SkillBuffContext buff, bool forceApply = false, bool displayBuffEffect = true) {
        if(buff._buffType == SkillBuffType.Buff_None) return;

        // Under server control buffs come only through forceApply.
        if(false == forceApply && JDConfig.Instance.IsServerControl()) return;

        SkillBuffContext newBuffCtx = buff.Clone();
        newBuffCtx._buffRemainingDuration = newBuffCtx._buffDuration;
        // A repeat of the same type destroys the old effect and replaces its entry, restarting the
        // countdown.
        if (_skillBuffList.ContainsKey(newBuffCtx._buffType)) {
            // 중복된다면 update
            if (null != _skillBuffList[newBuffCtx._buffType]._buffEffectInst) {
                _skillBuffList[newBuffCtx._buffType]._buffEffectInst.parent = null;
                UnityEngine.Object.Destroy(_skillBuffList[newBuffCtx._buffType]._buffEffectInst.gameObject, 0f);
            }

            _skillBuffList[newBuffCtx._buffType] = newBuffCtx;
        }
        else {
            // 중복되지 않으면 add
            _skillBuffList.Add(newBuffCtx._buffType, newBuffCtx);
        }


        // HP and MP buffs create their effect on each tick inside their coroutines, so no effect
        // is created here for them.
        if(displayBuffEffect && !buff._hideEffect && buff._buffType != SkillBuffType.Buff_AddHP && buff._buffType != SkillBuffType.Buff_AddMP) {
            Transform buffEffectPrefab = TorchGlobalPrefabs.Instance.GetPrefab_BuffEffect(newBuffCtx._buffType);
            if(null != buffEffectPrefab) {
                newBuffCtx._buffEffectInst = GameObject.Instantiate(buffEffectPrefab, this.transform.position, this.transform.rotation) as Transform;            
                newBuffCtx._buffEffectInst.parent = (null != _buffEffectPlacer) ? _buffEffectPlacer : _debuffEffectPlacer_HeadUp;
                newBuffCtx._buffEffectInst.localPosition = Vector3.zero;
                newBuffCtx._buffEffectInst.localRotation = Quaternion.identity;
                newBuffCtx._buffEffectInst.localScale = Vector3.one;
            }
        }

        if (newBuffCtx._buffType == SkillBuffType.Buff_AddArmor) {
            _buffAddArmorPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddHP) {
            // 보호막의 버프 효과 처리
            if(false == JDConfig.Instance.IsServerControl()) {
                StopCoroutine("Process_BuffAddHP");
                StartCoroutine("Process_BuffAddHP", newBuffCtx);
            }
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddMP) {
            // 보호막의 버프 효과 처리
            if(false == JDConfig.Instance.IsServerControl()) {
                StopCoroutine("Process_BuffAddMP");
                StartCoroutine("Process_BuffAddMP", newBuffCtx);
            }
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_Inc_AttackSpeed) {
            _buffAddAttackSpeedPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_Inc_MoveSpeed) {
            _buffAddMoveSpeedPer = (float)newBuffCtx._buffValue;
            UpdateMoveSpeedAnim();
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_Inc_OverallSpeed) {
            _buffAddAttackSpeedPer = (float)newBuffCtx._buffValue;
            _buffAddMoveSpeedPer = (float)newBuffCtx._buffValue;
            UpdateMoveSpeedAnim();
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddAttack) {
            _buffAddAttackPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_Invincible) {
            StopCoroutine("Process_BuffInvincible");
            StartCoroutine("Process_BuffInvincible", newBuffCtx._buffDuration);
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddAllResist) {
            _buffAddAllResistPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddIceResist) {
            _buffAddIceResistPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddFireResist) {
            _buffAddFireResistPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddPoisonResist) {
            _buffAddPoisonResistPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddLightningResist) {
            _buffAddLightningResistPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_SuperArmor) {
            StopCoroutine("Process_BuffHitPushResist");
            StartCoroutine("Process_BuffHitPushResist", newBuffCtx._buffDuration);
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_AddAttackSuperArmor) {
            StopCoroutine("Process_BuffHitPushResist");
            StartCoroutine("Process_BuffHitPushResist", newBuffCtx._buffDuration);
            _buffAddAttackPer = (float)newBuffCtx._buffValue;
        }
        else if (newBuffCtx._buffType == SkillBuffType.Buff_Rage) {
            // Rage is started without a name, so it cannot be stopped by name and a second rage
            // runs alongside the first.
            StartCoroutine( Process_BuffRage(newBuffCtx._buffDuration) );
        }
    }

    /// <summary>
    /// Destroys the buff's effect and resets the modifier its type set; invincibility, super armor
    /// and rage end through their own coroutines.
    /// </summary>
    private void ClearSkillBuffState(SkillBuffContext ctx) {
        if (null != ctx._buffEffectInst) {
            ctx._buffEffectInst.parent = null;
            UnityEngine.Object.Destroy(ctx._buffEffectInst.gameObject, 0f);
        }

        if (ctx._buffType == SkillBuffType.Buff_AddArmor) {
            _buffAddArmorPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddHP || ctx._buffType == SkillBuffType.Buff_AddMP) {
            // no-op
        }
        else if (ctx._buffType == SkillBuffType.Buff_Inc_AttackSpeed) {
            _buffAddAttackSpeedPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_Inc_MoveSpeed) {
            _buffAddMoveSpeedPer = 0f;
            UpdateMoveSpeedAnim();
        }
        else if(ctx._buffType == SkillBuffType.Buff_Inc_OverallSpeed) {
            _buffAddAttackSpeedPer = 0f;
            _buffAddMoveSpeedPer = 0f;
            UpdateMoveSpeedAnim();
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddAttack) {
            _buffAddAttackPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddAllResist) {
            _buffAddAllResistPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddIceResist) {
            _buffAddIceResistPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddFireResist) {
            _buffAddFireResistPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddPoisonResist) {
            _buffAddPoisonResistPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddLightningResist) {
            _buffAddLightningResistPer = 0f;
        }
        else if (ctx._buffType == SkillBuffType.Buff_AddAttackSuperArmor) {
            _buffAddAttackPer = 0f;
        }
    }

    /// <summary>
    /// Counts as active only with more than 0.01 s remaining.
    /// </summary>
    public bool IsSkillBuffState(SkillBuffType buffType) {
        if(_skillBuffList.ContainsKey(buffType) && _skillBuffList[buffType]._buffRemainingDuration > 0.01f) return true;
        return false;
    }

    /// <summary>
    /// Call once per frame: decrements each buff by the frame time and, at most once per call,
    /// clears one expired buff.
    /// </summary>
    public void UpdateSkillBuffStates() {
        SkillBuffType finishedBuffType = SkillBuffType.Buff_None;
        foreach(KeyValuePair<SkillBuffType, SkillBuffContext> kvp in _skillBuffList) {
            SkillBuffContext buffCtx = kvp.Value;
            if(buffCtx._buffRemainingDuration > 0f) {
                buffCtx._buffRemainingDuration -= Time.deltaTime;
            }
            else {
                finishedBuffType = kvp.Key;
                ClearSkillBuffState(buffCtx);
                // Removal waits until after the loop because changing a Dictionary during foreach
                // throws; any other expired buff is handled on a later call.
                break;
            }
        }
        if(finishedBuffType != SkillBuffType.Buff_None)
            _skillBuffList.Remove(finishedBuffType);
    }

    /// <summary>
    /// Undoes every buff and stops the HP and MP tick coroutines.
    /// </summary>
    public void ClearAllSkillBuffStates() {
        foreach(KeyValuePair<SkillBuffType, SkillBuffContext> kvp in _skillBuffList) {
            SkillBuffContext buffCtx = kvp.Value;
            ClearSkillBuffState(buffCtx);
        }

        _skillBuffList.Clear();

        StopCoroutine("Process_BuffAddHP");
        StopCoroutine("Process_BuffAddMP");
    }

    /// <summary>
    /// Run clip speed is the configured play rate times MoveSpeedFactor, and the clip restarts from
    /// time 0. Example: rate 1.2 with factor 0.5 plays at 0.6.
    /// </summary>
    public virtual void UpdateMoveSpeedAnim() {
        if(null != _animContext.runAnim) {
            GetComponent<Animation>()[_animContext.runAnim.name].time = 0f;
            GetComponent<Animation>()[_animContext.runAnim.name].speed = _animContext.runAnimPlayRate * MoveSpeedFactor;
        }
    }

    /// <summary>
    /// Takes the server result directly; the regen amount is not used here.
    /// </summary>
    public virtual void RegenHp(uint regenHp, uint resultHp) {
        _currHP = (float)resultHp;
    }

    /// <summary>
    /// True for a living character at 15% HP or less. Example: 150 of 1000 qualifies, 151 does not.
    /// </summary>
    public bool IsDDALPI() {
        float hpRatio = _currHP / _MaxHP;
        return !IsDeadReserved() && hpRatio <= 0.15f;
    }

    /// <summary>
    /// Forces idle, cancels any move-to-idle transition, plays the clip on layer 10 with no blend
    /// while stopping others, then places the character and queues an optional follow-up clip.
    /// </summary>
    public virtual void PlayCinematicAnim(string animName, float animSpeed, Vector3 pos, Quaternion rot, AnimationClip animClipToQueue = null) {
        _charState = eCharState.e_Idle;
        if(_isMoveToIdleTransit) {
            this.StopCoroutine("MoveToIdle");
            _applyRootMotion = false;
            _isEasingOutRootMotion = false;
            _isMoveToIdleTransit = false;
        }

        GetComponent<Animation>().Stop();
        GetComponent<Animation>()[animName].layer = 10;
        GetComponent<Animation>()[animName].speed = animSpeed;
        GetComponent<Animation>().CrossFade(animName, 0f, PlayMode.StopAll);

        _prevPos = pos;
        transform.position = pos;
        transform.rotation = rot;

        if(null != animClipToQueue)
            GetComponent<Animation>().CrossFadeQueued(animClipToQueue.name);
    }

    /// <summary>
    /// Spawns a blood-suck projectile at each target flying to this character with the matching
    /// amount; the two lists must be parallel and at least as long as targets.
    /// </summary>
    public void BloodSuck(uint skillIndex, uint comboIndex, List<Transform> targets, List<int> suckedAmounts) {
        for(int i=0, iEnd=targets.Count; i<iEnd; i++) {
            Transform target = targets[i];
            int amount = suckedAmounts[i];

            Transform bloodSuck = (Transform)UnityEngine.Object.Instantiate(TorchGlobalPrefabs.Instance.GetPrefab_DebuffEffect(DebuffType.Debuff_BloodSuck), target.position, Quaternion.identity);
            // A failed spawn, or one without a BloodSuckProjectileUpdater, ends the loop so later
            // targets get no projectile.
            if(null == bloodSuck) return;

            BloodSuckProjectileUpdater updater = bloodSuck.GetComponent<BloodSuckProjectileUpdater>();
            if(null == updater) {
                UnityEngine.Object.Destroy(bloodSuck);
                return;
            }

            updater.Initialize(DamageType.Damage_None, amount, target, transform, skillIndex, comboIndex);
        }
    }

    /// <summary>
    /// Refreshes the local PC's enemy HP and MP bars.
    /// </summary>
    public void UpdateUI_HPMP() {
        TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
        if (null != localPCController) {
            TorchPCLocalController controller = localPCController.GetComponent<TorchPCLocalController>();
            if (null != controller) {
                controller.UpdateEnemyUI_HP();
                controller.UpdateEnemyUI_MP();
            }
        }
    }
    /// <summary>
    /// Visible means an item is equipped and avatar display is turned on.
    /// </summary>
    public bool IsAvatarWeaponVisible() {
        return IsAvatarWeaponWear() && IsAvatarVisible();
    }
    public bool IsAvatarCostumeVisible() {
        return IsAvatarCostumeWear() && IsAvatarVisible();
    }

    public bool IsAvatarWeaponWear() {
        return ( null != _avatarWeaponItemData );
    }
    
    public bool IsAvatarCostumeWear() {
        return ( null != _avatarCostumeItemData );
    }
	
	private bool _isAvatarVisible = true;
    public bool IsAvatarVisible() {
		return _isAvatarVisible;
    }

    public bool IsRunningState() {
        return ( _charState == eCharState.e_Move_Running );
    }
    public bool IsIdleState() {
        return _charState == eCharState.e_Idle;
    }

    public bool isMoveToIdleTransit() {
        return _isMoveToIdleTransit;
    }

	public virtual void SetAvatarVisible( bool visible, bool needScaleUp ) {
        _isAvatarVisible = visible;
    }
    #endregion

    /// <summary>
    /// Serialized start and end pair.
    /// </summary>
    [System.Serializable]
    public class AnimInternal {
		public float _start;
		public float _end;
	}

    /// <summary>
    /// Village-only idle, run and stop clips plus run speed.
    /// </summary>
    [System.Serializable]
    public class VillageAnimContext {
        public AnimationClip _idleAnim;
        public AnimationClip _runAnim;
        public AnimationClip _runToIdleAnim;
        public float _runSpeed;
    }

    /// <summary>
    /// Animation clips and tuning for one character; Start makes idle, run, stun and village loops
    /// wrap.
    /// </summary>
    [System.Serializable]
    public class AnimContext {
        public AnimationClip idleAnim;
        public AnimationClip runAnim;
        public AnimationClip runToIdleAnim;
        public AnimationClip hit_standingAnim;
        public AnimationClip hit_knockdownAnim;
        public AnimationClip hit_stunAnim;
        public AnimationClip hit_falldownAnim;
        public AnimationClip dead_standingAnim;
        public AnimationClip dead_FlyAnim;
        public AnimationClip ringOutAnim;
        public AnimationClip hit_blockReactionAnim;
        public AnimationClip[] _extraHitKnockdownAnims;
        public AnimationClip[] _extraDieAnims;
		public AnimationClip _winPoseIdle;
        /// <summary>
        /// Play rates default to 1; runAnimPlayRate is scaled by MoveSpeedFactor in
        /// UpdateMoveSpeedAnim.
        /// </summary>
        public float hit_standingAnimPlayRate = 1f;
        public float hit_knockdownAnimPlayRate = 1f;
        public float hit_stunAnimPlayRate = 1f;
        public float hit_falldownAnimPlayRate = 1f;
        public float runAnimPlayRate;
        public float deadAnimPlayRate;
        public float deadAnimBlendOutTime = 0.3f;
        public float runSpeed;
        public float speedSmoothing;
        public float rotateSpeed;
		public bool isMoveRootMotion;		

		public VillageAnimContext _villageAnimContext;
	}

    /// <summary>
    /// Debug settings for drawing hit detection.
    /// </summary>
    [System.Serializable]
    public class DebugContext {
        public bool _drawHitDetect;
        public Material _hitDetectMat;
        [HideInInspector]
        public List<GameObject> _hitDetectSpheres = new List<GameObject>();
    }

    /// <summary>
    /// Serialized definition of a skill buff; ApplySkillBuffState clones it so the shared
    /// definition is never counted down.
    /// </summary>
    [System.Serializable]
    public class SkillBuffContext {
        public SkillBuffType _buffType;
        public float _buffDuration;
        public float _buffInterval;
        [HideInInspector]
        public float _buffRemainingDuration;
        public float _buffValue;
        public bool _hideEffect;
        [HideInInspector]
        public Transform _buffEffectInst;

        /// <summary>
        /// Copies every field; the effect instance is a shared Transform reference, not a duplicate
        /// object.
        /// </summary>
        public SkillBuffContext Clone() {
            SkillBuffContext newBuff = new SkillBuffContext();
            newBuff._buffType = this._buffType;
            newBuff._buffDuration = this._buffDuration;
            newBuff._buffInterval = this._buffInterval;
            newBuff._buffRemainingDuration = this._buffRemainingDuration;
            newBuff._buffValue = this._buffValue;
            newBuff._buffEffectInst = this._buffEffectInst;
            newBuff._hideEffect = this._hideEffect;
            return newBuff;
        }

        /// <summary>
        /// HP and MP buffs count as heals.
        /// </summary>
        public bool IsHeal() {
            return _buffType == SkillBuffType.Buff_AddHP || _buffType == SkillBuffType.Buff_AddMP;
        }
    }

    /// <summary>
    /// Timing and strength of a debuff; duration and interval are seconds and the value's meaning
    /// depends on type.
    /// </summary>
    [System.Serializable]
    public class DebuffContext {
        public DebuffType _debuffType;
        public float _debuffDuration;
        public float _debuffInterval;
        public float _debuffValue;
        
        /// <summary>
        /// Clones are taken before a coroutine changes timing so the hit's shared data stays
        /// unchanged.
        /// </summary>
        public DebuffContext Clone()
        {            
            DebuffContext newDebuff = new DebuffContext();
            newDebuff._debuffType = _debuffType;
            newDebuff._debuffDuration = _debuffDuration;
            newDebuff._debuffInterval = _debuffInterval;
            newDebuff._debuffValue = _debuffValue;

            return newDebuff;
        }

        /// <summary>
        /// Elemental debuffs map to their element and every other type, heals and boosts included,
        /// to physical.
        /// </summary>
        public DamageType GetDamageType_FromDebuff() {
            if (_debuffType == DebuffType.Debuff_Fire) return DamageType.Damage_Fire;
            else if (_debuffType == DebuffType.Debuff_Ice) return  DamageType.Damage_Ice;
            else if (_debuffType == DebuffType.Debuff_Lightning) return DamageType.Damage_Lightning;
            else if (_debuffType == DebuffType.Debuff_Poison) return DamageType.Damage_Poision;
            else return DamageType.Damage_Physical;                                    
        }
    }

    /// <summary>
    /// Input read by the debuff coroutines at start; damage and attr must be filled before a debuff
    /// coroutine is started.
    /// </summary>
    public class DebuffAttackContext {
        public Transform attacker;
        public int damage;
        public HitStatusAttr attr;
    }

    /// <summary>
    /// Per-hit reaction settings: hit state, stun, push-back, debuff, effect index and hit colour.
    /// </summary>
    [System.Serializable]
    public class HitStatusAttr {
        public HitStateCase hitStateCase; // 0:NONE, 1:Standing, 2:Knockdown(animation-based), 3:Stunned(time-based), 4:FallDown
        public float stunDuration;
        public string customStunAnimName = string.Empty;
        /// <summary>
        /// -1 leaves the knockdown animation choice to the default.
        /// </summary>
        public int extraKnockdownAnimIndex = -1;
        public bool ignoreServerDistCheck;
        public bool forcePushBack;
        public float pushBackDist;
        public float pushBackDuration;

        [HideInInspector]
        public bool doNotTriggerDebuffState;

        public DebuffContext _debuffContext = new DebuffContext();
        public int _hitEffectIndex;

        /// <summary>
        /// Any value at or below 0.01 keeps the default hit colour and duration.
        /// </summary>
        public float _customHitColorDuration = -1f;
        public Color _customHitColor = Color.white;

        /// <summary>
        /// True for heal and stat-boost debuffs, which ProcessHit_Local and ProcessHit_Simulated
        /// must not turn into HP loss.
        /// </summary>
        public bool doNotApplyDamage
        {
            get
            {
                return _debuffContext._debuffType == DebuffType.Debuff_AddHP
                    || _debuffContext._debuffType == DebuffType.Debuff_AddMP
                    || _debuffContext._debuffType == DebuffType.Debuff_AddArmor
                    || _debuffContext._debuffType == DebuffType.Debuff_AddAttack
                    || _debuffContext._debuffType == DebuffType.Debuff_AddAllResist
                    || _debuffContext._debuffType == DebuffType.Debuff_AddFireResist
                    || _debuffContext._debuffType == DebuffType.Debuff_AddIceResist
                    || _debuffContext._debuffType == DebuffType.Debuff_AddPoisonResist
                    || _debuffContext._debuffType == DebuffType.Debuff_AddLightningResist;
            }
        }

        /// <summary>
        /// Deep-copies the debuff context so the target can be changed without touching the source.
        /// </summary>
        public void CopyTo(HitStatusAttr target)
        {
            target.hitStateCase = this.hitStateCase;
            target.stunDuration = this.stunDuration;
            target.customStunAnimName = this.customStunAnimName;
            target.extraKnockdownAnimIndex = this.extraKnockdownAnimIndex;
            target.ignoreServerDistCheck = this.ignoreServerDistCheck;
            target.forcePushBack = this.forcePushBack;
            target.pushBackDist = this.pushBackDist;
            target.pushBackDuration = this.pushBackDuration;
            target._debuffContext = this._debuffContext.Clone();
            target.doNotTriggerDebuffState = this.doNotTriggerDebuffState;
            target._hitEffectIndex = this._hitEffectIndex;
            target._customHitColorDuration = this._customHitColorDuration;
            target._customHitColor = this._customHitColor;
        }

        /// <summary>
        /// Knockdown and fall-down count as knockback states.
        /// </summary>
        public bool IsKnockbackHitState()
        {
            return hitStateCase == HitStateCase.e_HitState_Knockdown || hitStateCase == HitStateCase.e_HitState_FallDown;
        }
    }

    /// <summary>
    /// State for one push or pull; _accumTime advances in Process_PushByHit until it reaches
    /// _pushDuration.
    /// </summary>
    public class PushBackContext {
        public uint _attackerObjectId;
        public float _pushRotation;
        public float _pushDist;
        public float _pushDuration;
        public float _accumTime;
        public Vector3 _pushAmount;

        /// <summary>
        /// Resets progress and stores the push as a forward vector of length pushDist, which is
        /// rotated by pushRotation when applied.
        /// </summary>
        public void SetContext(uint attackerId, float pushRotation, float pushDist, float pushDuration, Transform mob) {
            _attackerObjectId = attackerId;
            _pushRotation = pushRotation;
            _pushDist = pushDist;
            _pushDuration = pushDuration;
            _accumTime = 0f;
            _pushAmount = pushDist*Vector3.forward;
        }
    }

    public enum eResistLevel { eBody, eHyperArmor, eExtreme }

    /// <summary>
    /// Hit-state and push resist levels compared in CalcResist; higher numbers resist more.
    /// </summary>
    [System.Serializable]
    public class ResistPriority {
        public int _hitStateResistPriority;
        public int _pushResistPriority;

        public ResistPriority(int hitStateResistPriority, int pushResistPriority) {
            _hitStateResistPriority = hitStateResistPriority;
            _pushResistPriority = pushResistPriority;
        }

        public ResistPriority Clone() {
            return new ResistPriority(_hitStateResistPriority, _pushResistPriority);
        }

        /// <summary>
        /// Returns a new instance on every access, so callers can change it freely.
        /// </summary>
        public static ResistPriority zero
        {
            get
            {
                return new ResistPriority(0, 0);
            }
        }
    }

    /// <summary>
    /// Sound entry for hit sounds; a zero volumeMultiplier triggers a random volume in
    /// PlayHitSound.
    /// </summary>
    [System.Serializable]
    public class SoundData {
        public AudioClip clipToPlay;
        public float playTime;
        public float volumeMultiplier;
        public float offsetTime;
    }

    /// <summary>
    /// Serialized radial-blur timing, offset and strength.
    /// </summary>
    [System.Serializable]
    public class RadialBlurEvent {
        public float startTime;
        public float duration;
        public Vector3 centerOffset;
        public float sampleDist;
        public float sampleStrength = 1f;
    }

    /// <summary>
    /// Effect spawned at a given time into an animation, optionally attached to a named transform.
    /// </summary>
    [System.Serializable]
    public class AnimSyncEffectContext {
        public float _time;
        public Transform _effectPrefab;
        public Vector3 _offset;
        public bool _attachToParent;
        public string _attachTransformName;
    }
}
