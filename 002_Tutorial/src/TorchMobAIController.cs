/*
 * Runs a mob as named coroutines that stand for AI states (spawn, idle, chase, attack, hit, warp,
 * phase transition, death), switching by stopping one coroutine by name, calling a Reset helper to
 * clear flags such as root motion, and starting the next. Update recomputes the flat direction to
 * the main target, turns and moves the mob while chasing and, in local mode, makes timed warp,
 * melee or range decisions; LateUpdate applies root motion and floor snapping. Stats load from a
 * MobTable row once Level is set. Under server control, local decisions, damage and kills are
 * skipped, and sync, move and hit requests are sent when the local PC owns the mob.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SecureTypeForUnity;
using Pathfinding;
using obritia.Common;

public class TorchMobAIController : TorchCharacterController
{
    /// <summary>
    /// Decides how Process_AIStateAttack runs an attack: Melee and Summon walk the hitDetects list,
    /// while Projectile and Projectile_Attached walk projDetectors. Start treats Projectile
    /// entries, plus any entry with forceRangeAttack, as range attacks. Num_Of_AIAttackTypes is a
    /// count marker and has no branch in this class.
    /// </summary>
    public enum AIAttackType
    {
        Melee,
        Projectile,
        Projectile_Attached,
        Summon,
        Num_Of_AIAttackTypes,
    }

    /// <summary>
    /// The numeric order matters: UpdateRingOutState tests (int)aiGrade &lt; 2, so only
    /// Grade_Normal and Grade_Chief can be rung out. Grade_Boss keeps its shadow at any quality and
    /// never shows the floating HP bar from ChangeHp. Grade_Dust yields zero exp and no kill count.
    /// </summary>
    [System.Serializable]
    public enum AIGrade
    {
        Grade_Normal,
        Grade_Chief,
        Grade_Elite,
        Grade_Boss,
        Grade_Dust,
    }

    /// <summary>
    /// aiState is a plain field written by the state coroutines and by Update. Update, LateUpdate,
    /// the decision methods and ResetAIAttackState read it, so the value must match whichever
    /// coroutine is actually running.
    /// </summary>
    public enum AIState
    {
        Spawning,
        Idle,
        AckEnemy_Chase_Run,
        AckEnemy_Attack,
        AckEnemy_IdleAfterAttack,
        AckEnemy_Summon_Idle,
        AckEnemy_Summon_Casting,
        AckEnemy_Hit,
        AckEnemy_Stunned,
        AckEnemy_SyncAfterAction,
        PhaseTrans,
        Dead_Normal,
        Dead_Flying,
        Num_Of_AIStates,
    }

    public enum HPBarType
    {
        TYPE_NORMAL,
        TYPE_ELITE,
    }

    /// <summary>
    /// One timed hit check inside a melee or summon attack. detectTime is measured on the attack
    /// clip's own timeline and is compared with AnimationState.time. A detectAdditionalDuration
    /// above 0.1 repeats the check every frame for that many seconds. A hitRadii below 0.01 still
    /// triggers the cam shake but skips the overlap test.
    /// </summary>
    [System.Serializable]
    public class HitDetectContext
    {
        public float detectTime;
        public float detectAdditionalDuration;

        public DamageType hitDamageType;
        public int hitDamage;
        /// <summary>
        /// Rotated by the mob's rotation and added to the detector position, so the offset is
        /// expressed in the mob's local frame.
        /// </summary>
        public Vector3 hitDetectorOffset = Vector3.zero;
        public Transform hitDetector;
        public Transform hitDetectEffect;
        public float hitRadii;
        public TorchCharacterController.HitStatusAttr applyAttr;

        public string camShakeName;
        public float camShakeDuration;
        public float camShakeDelay;
        public bool allowAttackRotation;
        public bool stopHitDetectIfSucceed;
    }

    /// <summary>
    /// One projectile spawn inside a ranged attack. spawnTime is on the attack clip's timeline.
    /// Unless the projectile continues from the attack start effect, parent supplies the spawn
    /// position, so it has to be set. For Projectile_Attached the parent is also handed to the
    /// projectile.
    /// </summary>
    [System.Serializable]
    public class ProjectileSpawnContext
    {
        public float spawnTime;
        public bool isContinuedFromAttackStartEffect;
        public bool forceMainTargetRot;
        public Vector3 spawnOffset = Vector3.zero;
        public Transform projectilePrefab;
        public Transform parent;
        public TorchCharacterController.HitStatusAttr applyAttr;
        public string camShakeName;
        public float camShakeDuration;
        public float camShakeDelay;
        public TorchCharacterController.DamageType damageType;
        public int damage;
        public bool allowAttackRotation;
        public bool considerHeight;
    }

    /// <summary>
    /// One attack entry. Instances are shared serialized objects, so lastAttackTime,
    /// hitDetectEnded, customAttackBlendInTime and lazily defaulted hit detectors are runtime state
    /// written back onto them. minDist and maxDist bound the squared-distance range test in
    /// checkTargetInSkillRange.
    /// </summary>
    [System.Serializable]
    public class AttackContext
    {
        public AnimationClip attackAnim;
        public float attackAnimPlayRate;
        public AnimationClip attackCamAnim;
        public float attackAnimFadeOutTime;
        /// <summary>
        /// After the attack ends in local mode, the mob idles for a random time between 0.8 and 1.2
        /// times this value before Process_AIStateIdle starts; for example 2 gives 1.6 to 2.4
        /// seconds.
        /// </summary>
        public float attackDelay = 2f;
        public bool isRootMotion;
        public bool forceApplyRootMotion = true;
        /// <summary>
        /// Cooldown in seconds, compared with Time.time - lastAttackTime. lastAttackTime is stamped
        /// when the attack finishes, so the cooldown runs from the end of the attack, not its
        /// start.
        /// </summary>
        public float customAttackCoolTime;
        /// <summary>
        /// Written only by Process_AIStateAttack at the end of each attack. It starts at 0, so the
        /// first use passes any cooldown shorter than the elapsed game time.
        /// </summary>
        [HideInInspector]
        public float lastAttackTime;
        /// <summary>
        /// Set false when the attack starts and true once every hit detect or projectile spawn has
        /// run, so other code can tell whether damage can still occur.
        /// </summary>
        [HideInInspector]
        public bool hitDetectEnded;
        // animtion is rotaion while playing
        public float attackRotationTime;
        public bool applyRotationFromRootMotion;
        public bool skipBlendBefore;
        public bool skipBlendAfter;
        /// <summary>
        /// A negative value means the default blend-in of 0.15 seconds. AttackTarget overwrites
        /// this field on every call with its blendInTime argument, whose default is also -1.
        /// </summary>
        public float customAttackBlendInTime = -1f;
        /// <summary>
        /// When positive, the attack stops all animation once the blend-out point is reached and
        /// adds this many degrees to the mob's yaw.
        /// </summary>
        public float applyRotationInFinishRot;
        public AIAttackType attackType;
        public bool forceRangeAttack;
        public Transform attackStartEffect;
        public Transform attackStartEffectParent;
        public HitDetectContext[] hitDetects;
        public ProjectileSpawnContext[] projDetectors;
        public TorchCharacterController.ResistPriority resistPriority;
        /// <summary>
        /// An attack counts as in range when minDist² &lt;= d² &lt;= maxDist². When maxDist is
        /// about zero, the upper bound becomes the mob's engagement distance _minDistToTarget
        /// instead.
        /// </summary>
        public float minDist;
        public float maxDist;
        public TorchCharacterController.SoundData[] hitSounds;
        /// <summary>
        /// Only read when phases are defined but none has been entered yet; the attack is then
        /// unusable until the first StartPhaseTransit.
        /// </summary>
        public bool forceCheckPhase;
        /// <summary>
        /// A flocking attack needs approval from TorchAIManager_Single, and the spawn trigger's
        /// flocking limit applies unless IgnoreFlockingAttack is set. Its animation speed is
        /// randomized between 0.8 and 1.1 times.
        /// </summary>
        public bool isFlockingAttack;
        public float retryIntervalForFlockingAttack;
        public bool doNotCheckMobSpawnerFlocking;

        /// <summary>
        /// Re-asserts the -1 default so a context created in code, as ProtoMobContext does, also
        /// means the default blend.
        /// </summary>
        public AttackContext()
        {
            customAttackBlendInTime = -1f;
        }
    }

    /// <summary>
    /// A spawner that a summoner triggers. Without _repeatSummon it fires once, because SummonMobs
    /// sets _isSummoned; the flag is never cleared in this class.
    /// </summary>
    [System.Serializable]
    public class SummonSpawnerContext
    {
        public Transform _summonSpawner;
        public bool _repeatSummon;
        [HideInInspector]
        public bool _isSummoned;
    }

    [System.Serializable]
    public class SummonContext
    {
        public float _summonCoolTime;
        /// <summary>
        /// A value of 0 or less makes Process_AIStateSummon exit at once, so -1 disables periodic
        /// summoning.
        /// </summary>
        public float _summonCheckInterval = -1f;
        /// <summary>
        /// A value of 0 or less turns into a threshold of 0 in IsUnderSummonThresMobCount, which
        /// can then never be true, so only the unconditional first summon happens.
        /// </summary>
        public int _summonThresMobCnt = -1;
        public SummonSpawnerContext[] _summonSpawnerContexts;

        /// <summary>
        /// Called from PlayCharDeath. Dropping the spawner list and setting the interval to -1
        /// means a later Process_AIStateSummon start on this instance exits immediately unless the
        /// context is reconfigured.
        /// </summary>
        public void Clear()
        {
            _summonCheckInterval = -1f;
            _summonCoolTime = 0f;
            _summonThresMobCnt = -1;
            _summonSpawnerContexts = null;
        }
    }

    /// <summary>
    /// Chooses what ends one spawn state. _endCaseArg is a radius for PCApproach, a maximum count
    /// of other spawners' living mobs for RemainingMobCount, and seconds for TimeIsExpired.
    /// SpawnAnimEnd ignores the arg and waits for the spawn clip.
    /// </summary>
    public enum SpawnStateEndCase
    {
        eStateEnd_SpawnAnimEnd,
        eStateEnd_PCApproach,
        eStateEnd_RemainingMobCount,
        eStateEnd_TimeIsExpired,
    }

    /// <summary>
    /// One step of a spawn sequence. _spawnEffectAttached is overwritten with the instance created
    /// from _spawnEffectPrefab, so the shared context holds a live object that ResetSpawnState can
    /// destroy. KillSummonOwningMobs also reads _endCaseArg as an animation time when
    /// _ringoutMobInSpawnState is set.
    /// </summary>
    [System.Serializable]
    public class SpawnStateContext
    {
        public AnimationClip _spawnAnim;
        public WrapMode _playMode;
        public bool _isRootMotion;
        public bool _applyPelvisRotation;
        public bool _checkGroundCollision;
        public Transform _spawnEffectAttached;
        public Transform _spawnEffectPrefab;
        public bool _destroySpawnEffectWhenSpawnEnded;
        public bool _spawnInvincible;
        /// <summary>
        /// See SpawnStateEndCase for how _endCaseArg is read in each case.
        /// </summary>
        public SpawnStateEndCase _endCase;
        public float _endCaseArg;
        public Transform _strategyPrefab;
        public bool _ringoutMobInSpawnState;
    }

    [System.Serializable]
    public class SpawnType
    {
        public SpawnStateContext[] _states;

        /// <summary>
        /// -1 means the sequence has not started. Process_AIStateSpawn sets it to 0 and increments
        /// it past the last state. ResetSpawnState and LateUpdate check it against _states.Length
        /// before indexing.
        /// </summary>
        [HideInInspector]
        public int _currStateIndex = -1;
    }

    /// <summary>
    /// Describes one boss phase. Entering it replaces _animContext.idleAnim and runAnim for good.
    /// The assigned index arrays limit which normal or special attacks are usable, each index being
    /// a position in its own array, and a null array allows all of them.
    /// </summary>
    [System.Serializable]
    public class PhaseTransContext
    {
        public AnimationClip _phaseTransAnim;
        public AnimationClip _phaseIdleAnim;
        public AnimationClip _phaseMoveAnim;
        public bool _phaseTransAnimIsRootMotion = true;
        public float _phaseTransAnimSpeed = 1.0f;
        public float _phaseMoveAnimSpeed = 1.0f;
        public int[] _assignedNormalAttacks;
        public int[] _assignedSpecialAttacks;
    }

    public enum EnchantBuffType
    {
        Buff_FromStartToEnd,
        Buff_BelowHPRatio,
    }

    /// <summary>
    /// _buffApplied lives on the serialized context and keeps Process_ApplyEnchants from applying a
    /// below-HP buff more than once.
    /// </summary>
    [System.Serializable]
    public class EnchantBuffContext
    {
        public EnchantBuffType _buffType;
        public float _buffArg;
        public TorchCharacterController.SkillBuffContext _buffContext;
        [HideInInspector]
        public bool _buffApplied;
    }

    /// <summary>
    /// Chosen when enchantIndex equals aiContext._currEnchantType; type 0 means no enchant and is
    /// never matched. The scale, resist priority and material replace the mob's own until Recycle
    /// restores them.
    /// </summary>
    [System.Serializable]
    public class EnchantContext
    {
        public int enchantIndex;
        public Vector3 enchantScale;
        public Material enchantMat;
        public TorchCharacterController.ResistPriority _enchantPriority;
        public EnchantBuffContext[] _enchantBuffList;
        public int[] _enchantIconList;
        public float hpBarScale = 1.0f;
    }

    /// <summary>
    /// Mixes designer configuration with hidden runtime state such as spawn type, phase index, warp
    /// target and dash flags, so one instance's aiContext also carries its live progress.
    /// </summary>
    [System.Serializable]
    public class AIContext
    {
        public float _aiSightDist = 7f;
        [HideInInspector]
        public int _currSpawnType;
        public SpawnType[] _spawnTypes;
        [HideInInspector]
        public int _currEnchantType;
        public EnchantContext[] _enchantList;
        public float decisionInterval = 2f;
        public float prob_NormalAttack = 0.5f;
        public float prob_SpecialAttack = 0f;
        public AttackContext[] normalAttacks;
        public AttackContext[] specialAttacks;
        /// <summary>
        /// A warp is only rolled while the target is closer than this. FindWarpTargetPos also
        /// rejects any landing point closer than this to the target.
        /// </summary>
        public float _warpStartDistFromPC = 3f;
        public float _warpEndDistFromPC = 8f;
        public float _warpDuration = 1.0f;
        /// <summary>
        /// Compared with a roll of 0.00 to 0.99 in steps of 0.01; the warp proceeds when the roll
        /// is below it, so 0.3 passes on 30 of 100 rolls.
        /// </summary>
        public float _warpProb;
        [HideInInspector]
        public Vector3 _warpTargetPos;
        [HideInInspector]
        public bool _isWarping;
        public AnimationClip _warpAnim;
        public float _warpTransitTime;
        /// <summary>
        /// -1 means no phase entered. StartPhaseTransit only ever raises it.
        /// </summary>
        [HideInInspector]
        public int _currPhaseIndex = -1;
        /// <summary>
        /// When it reaches _currPhaseIndex during Process_AIPhaseTrans, the transition animation
        /// wait ends early.
        /// </summary>
        [HideInInspector]
        public int _transEndPhaseIndex = -1;
        public PhaseTransContext[] phaseContexts_;
        public AnimationClip _dashMoveAnim;
        public float _dashMoveSpeed = 1f;
        /// <summary>
        /// Squared before use, so the default -1 behaves like 1: the dash animation is used
        /// whenever the target is farther than one unit.
        /// </summary>
        public float _dashMinDistToTarget = -1f;
        public bool _needDashToIdleTransit;
        [HideInInspector]
        public bool _isDashMove;
        [HideInInspector]
        public bool _isDashToMoveBlending;
        /// <summary>
        /// Negative means the engagement distance is derived from both colliders' z extents plus
        /// 0.1; otherwise this value is used directly.
        /// </summary>
        public float _customMinDistToTarget = -1f;
        public bool _isSummoner;
        public bool _doNotKillSummonOwningMobs;
        public bool _deathDissolve = true;
        public float _deathDissolveTime = 2.5f;
        [HideInInspector]
        public HPBarType _hpBarType;
        public bool _doNotFaceMainTarget;
        public bool _doNotFaceHitDirWhenHit;
        /// <summary>
        /// Blocks push-back from hits in HitEffect regardless of the attack's push settings.
        /// </summary>
        public bool _doNotPushedAlways;
        public Transform _customFaceMainTargetBone;
        [HideInInspector]
        public Vector3 _customFaceMainTargetBoneForward;
        [HideInInspector]
        public uint killSpawnObjectId;
        /// <summary>
        /// Captured before the first kill so Recycle can undo enchant scale and resist changes when
        /// the mob comes back without an enchant.
        /// </summary>
        [HideInInspector]
        public Vector3 _originalScale = Vector3.one;
        [HideInInspector]
        public ResistPriority _orignalResist = new ResistPriority(0, 0);
    }

    /// <summary>
    /// Snapshot of per-race tuning (run speed, run play rate, rotate speed, decision interval, and
    /// each attack's play rate and delay) taken from the first instance of a race in Awake.
    /// ToMobController copies the snapshot back onto a controller, matching attacks by index, so
    /// the target controller needs attack arrays of the same lengths.
    /// </summary>
    private class ProtoMobContext
    {
        private TorchCharacterController.AnimContext _animContext = new TorchCharacterController.AnimContext();
        private AIContext _aiContext = new AIContext();

        public ProtoMobContext(TorchMobAIController controller)
        {
            _animContext.runSpeed = controller._animContext.runSpeed;
            _animContext.runAnimPlayRate = controller._animContext.runAnimPlayRate;
            _animContext.rotateSpeed = controller._animContext.rotateSpeed;
            _aiContext.decisionInterval = controller.aiContext.decisionInterval;
            _aiContext.normalAttacks = new AttackContext[controller.aiContext.normalAttacks.Length];
            _aiContext.specialAttacks = new AttackContext[controller.aiContext.specialAttacks.Length];

            for (int i = 0; i < controller.aiContext.normalAttacks.Length; i++)
            {
                _aiContext.normalAttacks[i] = new AttackContext();
                _aiContext.normalAttacks[i].attackAnimPlayRate = controller.aiContext.normalAttacks[i].attackAnimPlayRate;
                _aiContext.normalAttacks[i].attackDelay = controller.aiContext.normalAttacks[i].attackDelay;
            }

            for (int i = 0; i < controller.aiContext.specialAttacks.Length; i++)
            {
                _aiContext.specialAttacks[i] = new AttackContext();
                _aiContext.specialAttacks[i].attackAnimPlayRate = controller.aiContext.specialAttacks[i].attackAnimPlayRate;
                _aiContext.specialAttacks[i].attackDelay = controller.aiContext.specialAttacks[i].attackDelay;
            }
        }

        public void ToMobController(TorchMobAIController controller)
        {
            controller._animContext.runSpeed = _animContext.runSpeed;
            controller._animContext.runAnimPlayRate = _animContext.runAnimPlayRate;
            controller._animContext.rotateSpeed = _animContext.rotateSpeed;
            controller.aiContext.decisionInterval = _aiContext.decisionInterval;

            for (int i = 0; i < _aiContext.normalAttacks.Length; i++)
            {
                controller.aiContext.normalAttacks[i].attackAnimPlayRate = _aiContext.normalAttacks[i].attackAnimPlayRate;
                controller.aiContext.normalAttacks[i].attackDelay = _aiContext.normalAttacks[i].attackDelay;
            }

            for (int i = 0; i < controller.aiContext.specialAttacks.Length; i++)
            {
                controller.aiContext.specialAttacks[i].attackAnimPlayRate = _aiContext.specialAttacks[i].attackAnimPlayRate;
                controller.aiContext.specialAttacks[i].attackDelay = _aiContext.specialAttacks[i].attackDelay;
            }
        }
    }

    /// <summary>
    /// Movement settings for path following: endReachedDistance ends the path at the last waypoint,
    /// forwardLook sets the look-ahead in CalculateTargetPoint, pickNextWaypointDist advances
    /// waypoints and slowdownDistance scales speed near a point.
    /// </summary>
    protected MovePathBehaviour move_path_behaviour;

    /// <summary>
    /// Lower bound for the facing factor in CalculateVelocity, so a mob facing away from its path
    /// still creeps forward at 5% speed instead of stopping or backing up.
    /// </summary>
    protected float minMoveScale = 0.05f;
    public AIGrade aiGrade;
    public float endReachedDistance = 0.2f;
    public float forwardLook = 1f;
    public float pickNextWaypointDist = 2f;
    public float slowdownDistance = 0.6f;

    // can be sync with network
    [HideInInspector]
    public AttackContext _currAttackContext;
    public AIState aiState = AIState.Idle;
    public AIContext aiContext;
    [HideInInspector]
    public SummonContext summonContext;

    // can`t be sync with network
    protected bool _isNetRecvAirState;
    /// <summary>
    /// Set by Kill and never cleared here. Recycle uses it to decide whether to re-capture original
    /// scale and resist, and whether to restart the spawn, idle and summon coroutines itself.
    /// </summary>
    protected bool _isKilledOnce;
    public bool _isSummonedMob;
    [HideInInspector]
    public float _timeEaredWhenKill;
    /// <summary>
    /// Time.time of the last local attack or warp decision in Update, compared with
    /// decisionInterval.
    /// </summary>
    private float _lastDecisionTime;
    private float _moveSpeed;
    /// <summary>
    /// Lead time before an attack animation starts. Process_AIStateAttack treats the first 0.15
    /// seconds as blend and waits only the rest. AttackTarget stores its argument here but raises
    /// anything below 0.15 to 0.15.
    /// </summary>
    private float _preAttackDelay = 0.15f;
    // attack
    private bool _allowRotationWhenAttack;
    /// <summary>
    /// While set and _currAttackBlockTime is under _attackBlockDuration, CalcDamage zeroes damage.
    /// Update also cuts the decision interval to 1% while it is set.
    /// </summary>
    protected bool _isLastAttackBlocked;
    protected float _currAttackBlockTime;
    protected float _attackBlockDuration = 0.3f;

    [HideInInspector]
    public TorchAIStrategy _aiStrategy;
    /// <summary>
    /// Engagement distance set in EngageTarget and in networked attacks. It stays 0 until then, and
    /// checkTargetInSkillRange refuses every skill while it is below epsilon.
    /// </summary>
    [HideInInspector]
    public float _minDistToTarget;

    public bool _displayHPColliderCenter;

    /// <summary>
    /// Seconds since path following last reset. UpdatePathFinding only requests a new path once
    /// this exceeds _pathFindingThreshold (0.2 s) and no request is pending.
    /// </summary>
    private float _currPathFindingAccum;
    public Vector3 last_move_enable_position = Vector3.zero;
    private float _pathFindingThreshold = 0.2f;
    /// <summary>
    /// True while UpdateChaseThruPath is steering along _foundPath; set by OnPathComplete and
    /// cleared when the path ends, is dropped, or the mob stops running.
    /// </summary>
    private bool _isMoveAlongPath;
    /// <summary>
    /// Set when a path request is queued with TorchAIManager_Single and cleared in
    /// ProcessPathFinding, so only one request is outstanding at a time.
    /// </summary>
    private bool _isReqPathFinding;
    /// <summary>
    /// Index into _foundPath.vectorPath of the waypoint being approached; -1 when there is no path.
    /// </summary>
    private int _currWayPointIndex = -1;
    protected Seeker _pathFinderLogic;
    private Path _foundPath;
    /// <summary>
    /// Static and shared by every mob. Keyed by race, and only the first instance of each race to
    /// reach Awake fills its entry.
    /// </summary>
    private static Dictionary<TorchRaceContext.eRaceID, ProtoMobContext> _protoObjs = new Dictionary<TorchRaceContext.eRaceID, ProtoMobContext>();

    /// <summary>
    /// Flat (y = 0) vector from the mob to its target. While chasing, Update adds a sideways
    /// flanking bias to it. Range checks use its squared length, and DoWarpMove and
    /// UpdateChaseThruPath read it as last computed.
    /// </summary>
    private Vector3 _mainTargetDir;
    /// <summary>
    /// 0 to 4, from EngageTarget's targetingIdx % 5. It selects the flanking side and strength in
    /// Update: 0 none, 1 and 3 one side, 2 and 4 the other, with 3 and 4 scaled by 1.3.
    /// </summary>
    private int _chaseDirBiasIdx;
    private bool _isEngagedTarget;
    [HideInInspector]
    public Transform _defaultTarget;
    /// <summary>
    /// Colliders already damaged by the current hit detect entry. It is cleared before each entry,
    /// so a target can be hit once per entry but not repeatedly within one entry's duration window.
    /// </summary>
    private List<Transform> _currHitDetects = new List<Transform>();

    public Vector3 _uiDamageDisplayPos = Vector3.zero;

    public AudioClip[] _deadSoundClips;
    public string _deadCamShakeName;
    public float _deadCamshakeDelayTime;
    public float _deadCamshakeDuration = 2f;
    /// <summary>
    /// Destination for AckEnemy_SyncAfterAction movement; ClearSyncMove sets it to the current
    /// position.
    /// </summary>
    private Vector3 _syncPos = Vector3.zero;
    protected bool _isBigExplosionDeath;
    public AnimationClip[] _animBigExplosions;
    public List<int> _dropBoxIds = new List<int>();

    public string _footstepCamShakeName;
    public float _footstepCamshakeProb;
    public float _footstepCamshakeDuration = 0.3f;
    /// <summary>
    /// Attacks whose type is Projectile or that set forceRangeAttack, normal ones first, gathered
    /// in Start.
    /// </summary>
    protected AttackContext[] _rangeAttacks;

    /// <summary>
    /// SecureInt and SecureFloat wrap the stored values, which are read and written through casts
    /// here just like plain numbers.
    /// </summary>
    public SecureInt _level = 0;
    public SecureFloat _attack = 0.0f;
    public SecureFloat _armor = 0.0f;
    /// <summary>
    /// Accepts a value only while the level is still 0, so a second assignment is ignored until
    /// Recycle resets it. If the table has no row yet, Process_RetryLoadMobDataByLevel keeps
    /// retrying.
    /// </summary>
    public int Level
    {
        get { return this._level; }
        set
        {
            if (_level == 0)
            {
                _level = value;
                if (!LoadMobDataByLevel())
                {
                    StartCoroutine("Process_RetryLoadMobDataByLevel");
                }
            }
        }
    }

    /// <summary>
    /// Static and shared by every mob, together with warpDirIdx, so successive warps by any mob
    /// rotate through back, left, right and forward relative to the target's facing.
    /// </summary>
    private static readonly Vector3[] warpDirs = new Vector3[] {Vector3.back, Vector3.left, Vector3.right, Vector3.forward};

    private static int warpDirIdx = 0;

    /// <summary>
    /// Set by AttackTarget and passed to every hit detect and projectile of attacks started
    /// afterwards, including ones picked by local decisions, until the next AttackTarget call.
    /// </summary>
    private bool _isCurrAttackCritical;
    private bool _isRunningInChaseState;
    private bool _isApplyingMoveRootMotion;
    /// <summary>
    /// The Animation culling setting captured in Start. Spawn and warp force AlwaysAnimate, and the
    /// reset paths go back to BasedOnRenderers only when this was false.
    /// </summary>
    private bool _isAnimAlwaysAnimate;
    /// <summary>
    /// Counts frames in which LateUpdate snapped the mob but found no floor; above 10 in local mode
    /// the mob is killed.
    /// </summary>
    private int ring_out_check_count;
    private Transform currTarget;

    /// <summary>
    /// Waits 0.2 seconds before each attempt and stops once the table returns a row. It runs for as
    /// long as the row stays missing.
    /// </summary>
    System.Collections.IEnumerator Process_RetryLoadMobDataByLevel()
    {
        do
        {
            yield return new WaitForSeconds(0.2f);
        }
         while (!LoadMobDataByLevel());
    }

    /// <summary>
    /// Resets level and phase so the Level setter accepts a value and phase transitions start from
    /// -1. Registers the race snapshot on first sight and hides the shadow until spawning ends.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _level = 0;
        aiContext._currPhaseIndex = -1;
        ProtoMobContext protoMob;

        if (!_protoObjs.ContainsKey(_objectType))
        {
            protoMob = new ProtoMobContext(this);
            _protoObjs.Add(_objectType, protoMob);
        }
        EnableCharShadow(false);
    }

    [HideInInspector]
    public TorchMobSpawner _mobSpawner;
    [HideInInspector]
    public TorchTrigger _mobSpawnTrigger;

    /// <summary>
    /// The spawner groups mobs for the remaining-count and summon checks; the trigger enforces
    /// flocking limits and tracks active attackers through AddMobAttacker and RemoveMobAttacker.
    /// </summary>
    public void SetMobSpawnInfo(TorchTrigger spawnTrigger, TorchMobSpawner mobSpawner)
    {
        _mobSpawner = mobSpawner;
        _mobSpawnTrigger = spawnTrigger;
    }

    /// <summary>
    /// Sets the target and its flat direction without starting a chase or changing aiState. A null
    /// target leaves _mainTargetDir at its previous value.
    /// </summary>
    public void SetTargetForcely(Transform target)
    {
        _mainTarget = target;
        if (null != _mainTarget)
        {
            _mainTargetDir = target.position - transform.position;
            _mainTargetDir.y = 0f;
        }
    }

    public void SetCurrSpawnType(int spawnType)
    {
        aiContext._currSpawnType = spawnType;
    }

    public void SetCurrEnchantType(int enchantType)
    {
        aiContext._currEnchantType = enchantType;
    }

    private MobInfo _mobInfo;

    /// <summary>
    /// Looks up by race, section, enchant type and level, and returns false when there is no row so
    /// the caller can retry. Exp is rounded half away from zero, so 12.5 becomes 13. Enchanted mobs
    /// get the enchant HP bar as soon as stats are known.
    /// </summary>
    private bool LoadMobDataByLevel()
    {
        MobInfo mobInfo = MobTable.Instance.GetMobInfo((uint)GetObjectType(), (uint)Network.Instance._roomContext.sectionType_, (uint)aiContext._currEnchantType, (uint)(int)_level);
        if (mobInfo == null)
        {
            return false;
        }

        _currHP = _MaxHP = (float)mobInfo.hp;

        if (aiContext._currEnchantType > 0)
        {
            if (null == _uiController)
            {
                _uiController = UIRootController.Instance;
            }
            _uiController.ShowEnchantMobHP(transform);
        }

        _attack = (float)mobInfo.att;
        _armor = (float)mobInfo.armor;
        _gainedExpWhenKill = (int)(System.Math.Round((double)mobInfo.exp, 0, System.MidpointRounding.AwayFromZero));
        _mobInfo = mobInfo;
        return true;
    }

    /// <summary>
    /// Order matters here: range attacks are collected before any decision runs, the floor snap
    /// happens before the original scale is captured, and that capture comes before ApplyEnchants
    /// changes scale and resist. The state coroutines start last.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        _pathFinderLogic = transform.GetComponent<Seeker>();
        if (null == _pathFinderLogic)
        {
            DebugConsole.LogWarning("can`t perform pathfinding you should attach pathFiner in AI");
        }

        SetTeamID(TorchCharacterController.TeamID.e_Mob);

        System.Collections.Generic.List<AttackContext> attacks = new List<AttackContext>();

        foreach (AttackContext atkContext in aiContext.normalAttacks)
        {
            // A range attack is any Projectile entry or any entry forced to range; normal attacks
            // are added before special ones.
            if (atkContext.attackType == AIAttackType.Projectile || atkContext.forceRangeAttack)
            {
                attacks.Add(atkContext);
            }
        }

        foreach (AttackContext atkContext in aiContext.specialAttacks)
        {
            if (atkContext.attackType == AIAttackType.Projectile || atkContext.forceRangeAttack)
            {
                attacks.Add(atkContext);
            }
        }

        _rangeAttacks = attacks.ToArray();

        if (null != aiContext._dashMoveAnim)
        {
            // The dash clip is set to loop because the chase coroutine and Update replay it only
            // when its weight drops to zero.
            aiContext._dashMoveAnim.wrapMode = WrapMode.Loop;
        }

        //adjust hight
        RaycastHit hit;
        // Keeps x and z and takes the floor height below, so the mob does not start floating or
        // sunk in.
        if (GetFloor(out hit))
        {
            _floorConfirmationPos.x = transform.position.x;
            _floorConfirmationPos.y = hit.point.y;
            _floorConfirmationPos.z = transform.position.z;
            transform.position = _floorConfirmationPos;
        }

        _aiStrategy = transform.GetComponent<TorchAIStrategy>();
        _isAnimAlwaysAnimate = GetComponent<Animation>().cullingType == AnimationCullingType.AlwaysAnimate;
        
        // Only on a fresh instance. Recycle handles pooled ones, re-capturing originals only
        // before the first kill.
        if (!_isRecycled)
        {
            aiContext._originalScale = transform.localScale;
            aiContext._orignalResist._hitStateResistPriority = _resistPriority._hitStateResistPriority;
            aiContext._orignalResist._pushResistPriority = _resistPriority._pushResistPriority;
            ApplyEnchants();
        }

        ClearSyncMove();
        EnableDynamicShadow(true);
        
        if (null != aiContext._customFaceMainTargetBone)
        {
            aiContext._customFaceMainTargetBoneForward = aiContext._customFaceMainTargetBone.forward;
        }

        // Periodic summoning runs without a strategy component, or when the strategy allows
        // summoning without an animation.
        if (null == _aiStrategy || _aiStrategy._enableSummonWithoutAnim)
        {
            StopCoroutine("Process_AIStateSummon");
            StartCoroutine("Process_AIStateSummon");
        }

        // With spawn types the spawn coroutine runs first and starts idle at its end; otherwise
        // the mob goes straight to idle.
        if (aiContext._spawnTypes.Length > 0)
        {
            StopCoroutine("Process_AIStateSpawn");
            StartCoroutine("Process_AIStateSpawn");
        }
        else
        {
            StopCoroutine("Process_AIStateIdle");
            StartCoroutine("Process_AIStateIdle");
        }
    }

    /// <summary>
    /// Type 0 means no enchant and returns before touching anything. Otherwise the first matching
    /// enchant entry applies scale, resist, material and buffs, and the buff monitor is restarted
    /// so only one copy runs.
    /// </summary>
    private void ApplyEnchants()
    {
        if (aiContext._currEnchantType == 0)
        {
            return;
        }

        if (null == _uiController)
        {
            _uiController = UIRootController.Instance;
        }
        _uiController.ShowEnchantMobHP(transform);

        foreach (EnchantContext enchantCtx in aiContext._enchantList)
        {
            if (aiContext._currEnchantType == enchantCtx.enchantIndex)
            {
                transform.localScale = enchantCtx.enchantScale;
                _resistPriority._hitStateResistPriority = enchantCtx._enchantPriority._hitStateResistPriority;
                _resistPriority._pushResistPriority = enchantCtx._enchantPriority._pushResistPriority;

                if (null != enchantCtx.enchantMat)
                {
                    SetMaterial(enchantCtx.enchantMat, TorchCharacterController.PART_MATERIAL_TYPE.ALL);
                }

                if (enchantCtx._enchantBuffList.Length > 0)
                {
                    StopCoroutine("Process_ApplyEnchants");
                    StartCoroutine("Process_ApplyEnchants", enchantCtx._enchantBuffList);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Start-to-end buffs are applied immediately with a 10000-second duration. Below-HP buffs are
    /// checked every 2 seconds and applied once when current HP over max HP drops below _buffArg;
    /// for example arg 0.3 with 290/1000 HP gives 0.29 and applies. The loop runs until Kill stops
    /// it.
    /// </summary>
    System.Collections.IEnumerator Process_ApplyEnchants(EnchantBuffContext[] buffList)
    {
        // make enchant buff from "Buff_FromStartToEnd"
        foreach (EnchantBuffContext ctx in buffList)
        {
            if (ctx._buffType == EnchantBuffType.Buff_FromStartToEnd)
            {
                ctx._buffContext._buffDuration = 10000f;
				ctx._buffApplied = true;
                ApplySkillBuffState(ctx._buffContext);
            }
            else
            {
                ctx._buffApplied = false;
            }
        }
        
        // monitor hp state
        while (true)
        {
            // Skips the check when max or current HP is about zero, which avoids dividing by zero
            // and applying buffs to a dead mob.
            if ((float)_MaxHP > Mathf.Epsilon && (float)_currHP > Mathf.Epsilon)
            {
                float hpRatio = (float)_currHP / (float)_MaxHP;
                foreach (EnchantBuffContext ctx in buffList)
                {
                    if (!ctx._buffApplied && ctx._buffType == EnchantBuffType.Buff_BelowHPRatio)
                    {
                        if (hpRatio < ctx._buffArg)
                        {
                            ctx._buffContext._buffDuration = 10000f;
                            ctx._buffApplied = true;
                            ApplySkillBuffState(ctx._buffContext);
                        }
                    }
                }
            }

            yield return new WaitForSeconds(2f);
        }
    }
    
    /// <summary>
    /// Resets targeting, root motion and death flags, re-fetches components and clears the level so
    /// the spawner can set it again. After a previous kill it also restarts the summon, spawn or
    /// idle coroutine, because Start does not run again for a pooled instance.
    /// </summary>
    public override void Recycle()
    {
        base.Recycle();

        _mainTarget = null;
        _isEngagedTarget = false;
        _isSummonedMob = false;
        _applyRootMotion = false;
        _isEasingOutRootMotion = false;
        _isBigExplosionDeath = false;

        ResetAIAttackState();
        
        _pathFinderLogic = transform.GetComponent<Seeker>();
        _aiStrategy = transform.GetComponent<TorchAIStrategy>();
        _rootMotionComputer = transform.GetComponent<RootMotionComputer>();

        _level = 0;
        aiContext._currPhaseIndex = -1;

        if (null != _aiStrategy)
        {
            _aiStrategy.enabled = true;
            _aiStrategy.Recycle();
        }

        // adjust hight
        RaycastHit hit;
        if (GetFloor(out hit))
        {
            _floorConfirmationPos.x = transform.position.x;
            _floorConfirmationPos.y = hit.point.y;
            _floorConfirmationPos.z = transform.position.z;
            transform.position = _floorConfirmationPos;
        }

        ClearSyncMove();

        // Originals are captured only before the first kill, because afterwards the transform may
        // still carry enchant scale and resist from the previous life.
        if (!_isKilledOnce)
        {
            CollectAllSkinnedMeshes();
            aiContext._originalScale = transform.localScale;
            aiContext._orignalResist._hitStateResistPriority = _resistPriority._hitStateResistPriority;
            aiContext._orignalResist._pushResistPriority = _resistPriority._pushResistPriority;
        }

        // Without an enchant, scale, resist and material go back to the captured originals; with
        // one, ApplyEnchants reapplies the enchant's values.
        if (aiContext._currEnchantType == 0)
        {
            transform.localScale = aiContext._originalScale;
            _resistPriority._hitStateResistPriority = aiContext._orignalResist._hitStateResistPriority;
            _resistPriority._pushResistPriority = aiContext._orignalResist._pushResistPriority;
            SetMaterial(null, TorchCharacterController.PART_MATERIAL_TYPE.ALL);
        }
        else
        {
            ApplyEnchants();
        }


        if (_isKilledOnce)
        {
            if (null == _aiStrategy || _aiStrategy._enableSummonWithoutAnim)
            {
                StopCoroutine("Process_AIStateSummon");
                StartCoroutine("Process_AIStateSummon");
            }

            if (aiContext._spawnTypes.Length > 0)
            {
                StopCoroutine("Process_AIStateSpawn");
                StartCoroutine("Process_AIStateSpawn");
            }
            else
            {
                StopCoroutine("Process_AIStateIdle");
                StartCoroutine("Process_AIStateIdle");
            }
        }
    }

    public bool IsEngagedWithTaget()
    {
        return _isEngagedTarget;
    }

    /// <summary>
    /// Shows the shadow only when asked and when the mob is a boss or quality is high; otherwise it
    /// is hidden.
    /// </summary>
    public void EnableCharShadow(bool enable)
    {
        if (null == _charShadow)
        {
            return;
        }

        bool isHighQuality = aiGrade == AIGrade.Grade_Boss || TorchQualitySetting.Instance.IsHighQuality();
        _charShadow.gameObject.SetActiveRecursively(enable && isHighQuality);
    }

    /// <summary>
    /// Runs the chosen spawn type's states in order. Each state sets invincibility, effects and the
    /// animation, then waits according to its end case. Afterwards root motion is eased back to
    /// idle, culling is restored and the idle coroutine starts.
    /// </summary>
    private IEnumerator Process_AIStateSpawn()
    {
        if (IsDeadReserved())
        {
            yield break;
        }

        aiState = AIState.Spawning;
        _charState = eCharState.e_Idle;
        _moveSpeed = 0f;
        // AlwaysAnimate keeps the spawn animation and its root motion running while the mob is
        // off-screen; it is put back at the end or in ResetSpawnState.
        GetComponent<Animation>().cullingType = AnimationCullingType.AlwaysAnimate;

        if (-1 == aiContext._currSpawnType || aiContext._currSpawnType >= aiContext._spawnTypes.Length)
        {
            yield break;
        }

        SpawnType selectSpawnType = aiContext._spawnTypes[aiContext._currSpawnType];
        if (null == selectSpawnType)
        {
            yield break;
        }

        // Meshes and shadow stay hidden until the first state's animation has blended in.
        // Invincibility is cleared here so only each state's own flag decides it.
        showAllSkinnedMeshes(false);
        EnableCharShadow(false);
        EnableInvincible(this, false);

        // process multiple spawn states from spawn to endcase
        selectSpawnType._currStateIndex = 0;
        while (selectSpawnType._currStateIndex < selectSpawnType._states.Length)
        {
            SpawnStateContext currState = selectSpawnType._states[selectSpawnType._currStateIndex];
            if (null == currState)
            {
                yield break;
            }

            // update
            EnableInvincible(this, currState._spawnInvincible);

            // apply attached effects
            if (null != currState._spawnEffectAttached)
            {
                EmitLegacyEffect(currState._spawnEffectAttached, true);
            }

            if (null != currState._spawnEffectPrefab)
            {
                // The instance replaces the prefab reference in the shared state context, so the
                // later destroy step and ResetSpawnState act on the spawned object.
                currState._spawnEffectAttached = (Transform)Instantiate(currState._spawnEffectPrefab, transform.position, transform.rotation);
            }

            // play animation
            float blendInTime = currState._isRootMotion ? 0f : 0.1f;
            if (null != currState._spawnAnim)
            {
                _applyRootMotion = currState._isRootMotion;
                _rootMotionComputer.computeRotation = currState._applyPelvisRotation;
                AnimationState spawnState = GetComponent<Animation>()[currState._spawnAnim.name];
                spawnState.wrapMode = currState._playMode;
                GetComponent<Animation>().CrossFade(currState._spawnAnim.name, blendInTime, PlayMode.StopAll);

                if (blendInTime > 0.01f)
                {
                    yield return new WaitForSeconds(blendInTime);
                }

                if (0 == selectSpawnType._currStateIndex)
                {
					showAllSkinnedMeshes(true);
                }

                if (null != currState._strategyPrefab)
                {
                    Transform strategy = (Transform)Instantiate(currState._strategyPrefab, transform.position, transform.rotation);
                    strategy.parent = transform;
                }
            }

            // wait for fading
            switch (currState._endCase)
            {
                case SpawnStateEndCase.eStateEnd_SpawnAnimEnd:
                    {
                        float blendOutTime = 0.15f;
                        // Waits until 0.15 seconds before the clip ends, counting the blend-in
                        // already waited: a 2-second non-root clip gives 2 - (0.1 + 0.15) = 1.75
                        // seconds, then a 0.15-second fade to idle.
                        yield return new WaitForSeconds(currState._spawnAnim.length - (blendInTime + blendOutTime));
                        GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, blendOutTime, PlayMode.StopAll);
                        yield return new WaitForSeconds(blendOutTime);
                    }
                    break;
                case SpawnStateEndCase.eStateEnd_PCApproach:
                    // Polls every 0.2 seconds for any PC collider within _endCaseArg of the mob.
                    while (true)
                    {
                        Collider[] nearbyPCs = Physics.OverlapSphere(transform.position, currState._endCaseArg, TorchCharacterController.charPCLayerMask);
                        if (null != nearbyPCs && nearbyPCs.Length > 0)
                        {
                            break;
                        }
                        yield return new WaitForSeconds(0.2f);
                    }
                    break;
                case SpawnStateEndCase.eStateEnd_RemainingMobCount:
                    // After a fixed 5-second wait, counts every living mob that has a controller,
                    // is not this mob and comes from a different spawner. It rechecks every second
                    // until the count is at or below _endCaseArg; for example with arg 2, three
                    // such mobs keep it waiting.
                    yield return new WaitForSeconds(5.0f);
                    while (true)
                    {
                        int mobCount = 0;
                        foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable())
                        {
                            Transform mob = entry.Value as Transform;
                            if (null == mob || mob == transform)
                            {
                                continue;
                            }

                            var mobController = mob.GetComponent<TorchMobAIController>();
                            if (null != mobController && mobController._mobSpawner != _mobSpawner && !mobController.IsDeadReserved())
                            {
                                ++mobCount;
                            }
                        }
                        if (mobCount <= currState._endCaseArg)
                        {
                            break;
                        }
                        yield return new WaitForSeconds(1.0f);
                    }
                    break;
                case SpawnStateEndCase.eStateEnd_TimeIsExpired:
                    if (currState._endCaseArg > 0f)
                    {
                        yield return new WaitForSeconds(currState._endCaseArg);
                    }
                    break;
            }

            // Effects flagged for destruction, such as warp-in visuals, are removed once the state
            // ends; others keep running.
            if (null != currState._spawnEffectAttached)
            {
                // destroy only spawn effect - ex. warp in out
                if (currState._destroySpawnEffectWhenSpawnEnded)
                {
                    Destroy(currState._spawnEffectAttached.gameObject, 0f);
                }
            }

            ++selectSpawnType._currStateIndex;
        }

        // A root-motion spawn blends to idle over 0.1 seconds before pelvis rotation is switched
        // off, so the final root motion step is still applied.
        if (_applyRootMotion)
        {
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f, PlayMode.StopAll);
            yield return new WaitForSeconds(0.1f);
            _rootMotionComputer.computeRotation = false;
        }

        if (!_isAnimAlwaysAnimate)
        {
            GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;
        }
        _applyRootMotion = false;
        EnableInvincible(this, false);
        _isEasingOutRootMotion = false;

        if (null != _aiStrategy)
        {
            _aiStrategy.SpawnEnd();
        }
        // -1 tells LateUpdate, ResetSpawnState and KillSummonOwningMobs that no spawn sequence is
        // active.
        aiContext._currSpawnType = -1;
        EnableCharShadow(true);
        StartCoroutine("Process_AIStateIdle");
    }

    public void ForcelyApplyRootMotion(bool apply)
    {
        _applyRootMotion = apply;
    }

    /// <summary>
    /// Loops the idle clip, waiting one clip length between cross-fades, until another coroutine or
    /// Update changes aiState. The Idle check only happens after each wait, so a stopped idle can
    /// run out its current cycle unless stopped by name.
    /// </summary>
    private IEnumerator Process_AIStateIdle()
    {
        aiState = AIState.Idle;
        _charState = eCharState.e_Idle;
        _moveSpeed = 0f;
        _applyRootMotion = false;
        _isEasingOutRootMotion = false;
        _isApplyingMoveRootMotion = _animContext.isMoveRootMotion;

        do
        {
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f);
            yield return new WaitForSeconds(GetComponent<Animation>()[_animContext.idleAnim.name].length);
        } while (AIState.Idle == aiState);
    }

    // return true if skill target in skill`s attackRange region
    private bool checkTargetInSkillRange(AttackContext atkContext, float sqrTargetDist)
    {
        // Nothing is in range before EngageTarget has set an engagement distance.
        if (_minDistToTarget < Mathf.Epsilon)
        {
            return false;
        }

        float skill_minDist_sqr = atkContext.minDist * atkContext.minDist;
        float skill_maxDist_sqr = atkContext.maxDist * atkContext.maxDist;

        if (skill_minDist_sqr <= sqrTargetDist)
        {
            // With no maximum configured, the mob's engagement distance is the upper limit:
            // minDist 0, maxDist 0 and _minDistToTarget 1.2 accept targets within 1.2 units.
            if (skill_maxDist_sqr < 0.0001f && sqrTargetDist <= _minDistToTarget *_minDistToTarget)
            {
                return true;
            }
            else if (sqrTargetDist <= skill_maxDist_sqr)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Casts from the target position along the flattened direction up to dist and stops at the
    /// first background or obstacle hit. The landing point is rejected when it is closer than
    /// _warpStartDistFromPC, for example a wall 2 units away with a start distance of 3, or when
    /// there is no floor below it. On success warpTargetPos is placed on the floor.
    /// </summary>
    public bool FindWarpTargetPos(Vector3 pos, Vector3 warpDir, float dist, ref Vector3 warpTargetPos)
    {
        warpDir = warpDir.normalized;
        warpDir.y = 0;

        RaycastHit hit;
        if (Physics.Raycast(pos, warpDir, out hit, dist, TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask))
        {
            warpTargetPos = hit.point;
        }
        else
        {
            warpTargetPos = pos + warpDir * dist;
        }

        float dist_sqr = (warpTargetPos - pos).sqrMagnitude;
        if (dist_sqr < aiContext._warpStartDistFromPC * aiContext._warpStartDistFromPC)
        {
            return false;
        }

        if (GetFloor(warpTargetPos, out hit))
        {
            warpTargetPos = hit.point;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rolls against _warpProb, and only warps a mob already closer than the warp start distance.
    /// It then tries up to four directions relative to the target's rotation, in the shared
    /// round-robin order, and starts Process_Warp on the first valid landing point.
    /// </summary>
    public bool DoWarpMove()
    {
        float rdmProb = 0.01f * Random.Range(0, 100);
        if (rdmProb >= aiContext._warpProb)
        {
            return false;
        }

        if (null == _mainTarget)
		{
			return false;
		}

        float pcDistSqrt = _mainTargetDir.sqrMagnitude;
        if (pcDistSqrt >= aiContext._warpStartDistFromPC * aiContext._warpStartDistFromPC)
        {
            return false;
        }

        for (int i = 0; i < warpDirs.Length; ++i)
        {
            // The index is wrapped before use and post-incremented in the call, so it keeps
            // counting across calls and across mobs.
            warpDirIdx %= warpDirs.Length;
            if (FindWarpTargetPos(_mainTarget.position, _mainTarget.rotation * warpDirs[warpDirIdx++], aiContext._warpEndDistFromPC, ref aiContext._warpTargetPos))
            {
                StartCoroutine("Process_Warp");
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Skips the chance and distance checks and warps to the given point. aiState is set to chase
    /// before the warp starts; Process_Warp's cleanup sets it back to Idle.
    /// </summary>
    public void ForceDoWarp(Vector3 warpTargetPos)
    {
        aiContext._warpTargetPos = warpTargetPos;
        aiState = AIState.AckEnemy_Chase_Run;
        StopCoroutine("Process_Warp");
        StartCoroutine("Process_Warp");
    }

    public override void ChangeHp(Transform attacker, int hpDelta, bool bCritical, DamageType dmgType, DebuffType debuffType, int resultHp = -1)
    {
        // While a buff makes the mob invincible in local mode, damage is zeroed before the base
        // handles it; healing still goes through.
        if (_isBuffInvincibleState && !JDConfig.Instance.IsServerControl() && hpDelta < 0)
		{
			hpDelta = 0;
		}
        base.ChangeHp(attacker, hpDelta, bCritical, dmgType, debuffType, resultHp);

        // Damage or zero change shows the floating HP bar, except for bosses and during a warp,
        // when the bar is hidden.
        if (hpDelta <= 0 && null != _uiController && !aiContext._isWarping && this.aiGrade != AIGrade.Grade_Boss)
        {
            ShowHPBar();
        }
    }

    /// <summary>
    /// Interrupts chase, attack and hit, hides HP bar and shadow, and plays the warp clip on layer
    /// 1 until _warpTransitTime, then freezes it. Meshes dissolve out over _warpDuration with slice
    /// capped at 0.7, the mob teleports and faces the target, then dissolves back in over the same
    /// duration before the clip resumes. Update and LateUpdate return early while _isWarping is
    /// set.
    /// </summary>
    private IEnumerator Process_Warp()
    {
        StopCoroutine("Process_AIStateChase");
        StopCoroutine("Process_AIStateAttack");
        ResetAIAttackState();
        StopCoroutine("Process_AIStateHit");
        ResetAIHitState();

        aiContext._isWarping = true;
        _charState = eCharState.e_Idle;
        HideHPBar();
        EnableCharShadow(false);
        var orignialCulling = GetComponent<Animation>().cullingType;
        GetComponent<Animation>().cullingType = AnimationCullingType.AlwaysAnimate;
        
        if (null != _aiStrategy)
        {
            _aiStrategy.StartWarp();
        }

        if (null != aiContext._warpAnim)
        {
            GetComponent<Animation>()[aiContext._warpAnim.name].layer = 1;
            GetComponent<Animation>()[aiContext._warpAnim.name].speed = 1f;
            GetComponent<Animation>()[aiContext._warpAnim.name].time = 0f;
            GetComponent<Animation>().CrossFade(aiContext._warpAnim.name, 0.1f, PlayMode.StopAll);
            yield return new WaitForSeconds(aiContext._warpTransitTime);
            GetComponent<Animation>()[aiContext._warpAnim.name].speed = 0f;
        }
        else
        {
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f, PlayMode.StopAll);
        }

        for (int i = 0; i < _skinnedMeshes.Length; ++i)
        {
            if (null == _skinnedMeshes[i])
            {
                continue;
            }

            // Texture and tint are copied onto the shared dissolve material so the mob keeps its
            // look while the slice amount changes.
            Texture mainTex = _skinnedMeshes[i].GetComponent<Renderer>().material.mainTexture;
            Color mainColor = _skinnedMeshes[i].GetComponent<Renderer>().material.GetColor("_Color");
            _skinnedMeshes[i].GetComponent<Renderer>().material = TorchGlobalPrefabs.Instance._deathDissolveMat;
            _skinnedMeshes[i].GetComponent<Renderer>().material.mainTexture = mainTex;
            _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_Color", mainColor);
        }

        float accumTime = 0.0f;
        while (accumTime < aiContext._warpDuration)
        {
            for (int i = 0; i < _skinnedMeshes.Length; ++i)
            {
                if (null == _skinnedMeshes[i])
                {
                    continue;
                }
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_SliceAmount", Mathf.Min(0.7f, accumTime / aiContext._warpDuration));
            }
            yield return null;
            accumTime += Time.deltaTime;
        }

        // Uses the target's position at arrival, so the mob faces where the target is after the
        // fade, not where it was when the warp began.
        transform.position = aiContext._warpTargetPos;

        Vector3 targetDir = _mainTarget.position - transform.position;
        targetDir.y = 0f;
        transform.rotation = Quaternion.LookRotation(targetDir);

        float fadeOutDuration = 0.5f;
        accumTime = 0f;
        while (accumTime < aiContext._warpDuration)
        {
            for (int i = 0; i < _skinnedMeshes.Length; ++i)
            {
                if (null == _skinnedMeshes[i])
                {
                    continue;
                }
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_SliceAmount", 1f - accumTime / aiContext._warpDuration);
            }
            yield return null;
            accumTime += Time.deltaTime;
        }

        if (null != aiContext._warpAnim)
        {
            GetComponent<Animation>()[aiContext._warpAnim.name].speed = 1f;
            // Plays out the rest of the clip: length minus the transit time already played minus
            // the 0.1-second blend to idle.
            yield return new WaitForSeconds(GetComponent<Animation>()[aiContext._warpAnim.name].length - aiContext._warpTransitTime - 0.1f);
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f, PlayMode.StopAll);
        }

        GetComponent<Animation>().cullingType = orignialCulling;
        ResetWarpState();
    }

    /// <summary>
    /// Also called from PlayCharDeath. It restores per-mesh materials and colors saved by the base,
    /// clears the warp flag and sets aiState to Idle without starting the idle coroutine.
    /// </summary>
    private void ResetWarpState()
    {
        EnableCharShadow(true);

        if (null != _aiStrategy)
        {
            _aiStrategy.EndWarp();
        }
        
        for (int i = 0; i < _skinnedMeshes.Length; ++i)
        {
            if (null == _skinnedMeshes[i])
            {
                continue;
            }

            _skinnedMeshes[i].GetComponent<Renderer>().material = _skinnedMeshMaterials[i];
            _skinnedMeshes[i].GetComponent<Renderer>().material.color = _skinnedMeshColors[i];
        }

        aiContext._isWarping = false;
        _isRunningInChaseState = false;
        aiState = AIState.Idle;
    }

    /// <summary>
    /// Picks a range skill for the current distance, then applies cooldown, IsAttackable and, for
    /// flocking attacks, approval from TorchAIManager_Single before starting the attack coroutine.
    /// </summary>
    public bool DoRangeAttack()
    {
        if (null == _mainTarget)
        {
            return false;
        }

        float sqrTargetDist = _mainTargetDir.sqrMagnitude;
        var atkContext = selectAvailableRangeSkill(sqrTargetDist);
        if (null != atkContext && (Time.time - atkContext.lastAttackTime > atkContext.customAttackCoolTime))
        {
            bool isAttackable = IsAttackable(atkContext);
            if (isAttackable)
            {
                if (!IgnoreFlockingAttack && atkContext.isFlockingAttack)
                {
                    int skillIndex = (int)GetSkillIndexByAttackContext(atkContext);
                    if (!TorchAIManager_Single.Instance.RequestFlockingAttack(_objectType, skillIndex, atkContext))
                    {
                        return false;
                    }
                }
                StartCoroutine("Process_AIStateAttack", atkContext);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false when the mob has no range attacks and true otherwise, leaving foundLocation
    /// unchanged.
    /// </summary>
    private bool FindAnotherLocationForRangeAttack(ref Vector3 foundLocation)
    {
        if (_rangeAttacks.Length == 0)
        {
            return false;
        }

        float targetDistAim = _rangeAttacks[0].minDist + _rangeAttacks[0].maxDist;
        float attackMaxRange = _rangeAttacks[0].maxDist;
        float distFromMainTarget = _rangeAttacks[0].minDist - _mainTargetDir.magnitude;

        return true;
    }

    /// <summary>
    /// Tries a special attack first and falls back to a normal attack only when no special one
    /// started. Selection here does not filter by attack type, so projectile entries in range can
    /// also be chosen.
    /// </summary>
    public bool DoMeleeAttack()
    {
        if (aiContext.specialAttacks.Length == 0 && aiContext.normalAttacks.Length == 0)
        {
            return false;
        }
        if (null == _mainTarget)
        {
            return false;
        }

        float sqrTargetDist = _mainTargetDir.sqrMagnitude;
        if (!doSpecialMeleeAttack(sqrTargetDist))
        {
            return doNormalMeleeAttack(sqrTargetDist);
        }
        return true;
    }

    private bool doSpecialMeleeAttack(float sqrTargetDist)
    {
        if (aiContext.specialAttacks.Length == 0)
        {
            return false;
        }

        float rdmProb = 0.01f * Random.Range(0, 100);
        // Strict comparison: a probability of 0 never passes, because the lowest roll is 0.00.
        if (rdmProb < aiContext.prob_SpecialAttack)
        {
            AttackContext atkContext = selectAvailableSkillRandomly(aiContext.specialAttacks, sqrTargetDist, true);
            if (null != atkContext && (Time.time - atkContext.lastAttackTime > atkContext.customAttackCoolTime))
            {
                bool isAttackable = IsAttackable(atkContext);
                if (isAttackable)
                {
                    if (!IgnoreFlockingAttack && atkContext.isFlockingAttack)
                    {
                        int skillIndex = (int)GetSkillIndexByAttackContext(atkContext);
                        if (!TorchAIManager_Single.Instance.RequestFlockingAttack(_objectType, skillIndex, atkContext))
                        {
                            return false;
                        }
                    }
                    StartCoroutine("Process_AIStateAttack", atkContext);
                    return true;
                }
            }
        }
        return false;
    }

    private bool doNormalMeleeAttack(float sqrTargetDist)
    {
        if (aiContext.normalAttacks.Length == 0)
        {
            return false;
        }

        float rdmProb = 0.01f * Random.Range(0, 100);
        // Proceeds when the roll is at or below the probability, so 0.5 passes on rolls 0.00 to
        // 0.50, 51 of 100.
        if (rdmProb > aiContext.prob_NormalAttack)
        {
            return false;
        }

        AttackContext atkContext = selectAvailableSkillRandomly(aiContext.normalAttacks, sqrTargetDist, false);
        if (null != atkContext && (Time.time - atkContext.lastAttackTime > atkContext.customAttackCoolTime))
        {
            bool isAttackable = IsAttackable(atkContext);
            if (isAttackable)
            {
                if (!IgnoreFlockingAttack && atkContext.isFlockingAttack)
                {
                    int skillIndex = (int)GetSkillIndexByAttackContext(atkContext);
                    if (!TorchAIManager_Single.Instance.RequestFlockingAttack(_objectType, skillIndex, atkContext))
                    {
                        return false;
                    }
                }
                StartCoroutine("Process_AIStateAttack", atkContext);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each gate can refuse: the spawn trigger's flocking limit (unless IgnoreFlockingAttack), the
    /// strategy's own check, and a dead character state.
    /// </summary>
    private bool IsAttackable(AttackContext ctx)
	{
        if (null != _mobSpawnTrigger && !IgnoreFlockingAttack)
        {
            if (!_mobSpawnTrigger.IsFlockingAttackable(ctx))
            {
                return false;
            }
        }

        if (null != _aiStrategy)
        {
            if (!_aiStrategy.IsAttackable(ctx))
            {
                return false;
            }
        }

        return !(_charState == eCharState.e_Dead);
    }

    /// <summary>
    /// Rolls for special first, then separately for normal. Only projectile or forced-range entries
    /// are considered, filtered by phase and range. Each later match replaces the current pick with
    /// 50% chance, so with three matches the picks come out 1/4, 1/4 and 1/2, favouring later
    /// entries.
    /// </summary>
    private AttackContext selectAvailableRangeSkill(float sqrTargetDist)
    {
        AttackContext selectedCtx = null;

        float rdmProb = 0.01f * Random.Range(0, 100);
        bool isSpecialAttack = (rdmProb < aiContext.prob_SpecialAttack);
        if (!isSpecialAttack)
        {
            float normalProb = 0.01f * Random.Range(0, 100);
            if (normalProb > aiContext.prob_NormalAttack)
            {
                return selectedCtx;
            }
        }
        else
        {
            // A missing special list returns no skill instead of falling back to normal attacks.
            if (aiContext.specialAttacks == null)
            {
                return selectedCtx;
            }
        }

        AttackContext[] ctxList = (isSpecialAttack) ? aiContext.specialAttacks : aiContext.normalAttacks;
        for (int skillIndex = 0; skillIndex < ctxList.Length; skillIndex++)
        {
            AttackContext skillCtx = ctxList[skillIndex];
            if (skillCtx.attackType == AIAttackType.Projectile || skillCtx.forceRangeAttack)
            {
                if (!IsSkillUsableInThisPhase(skillIndex, isSpecialAttack))
                {
                    continue;
                }

                if (checkTargetInSkillRange(skillCtx, sqrTargetDist))
                {
                    if (selectedCtx == null)
                    {
                        selectedCtx = skillCtx;
                    }
                    else if (Random.Range(0, 100) < 50)
                    {
                        selectedCtx = skillCtx;
                    }
                }
            }
        }

        return selectedCtx;
    }

    /// <summary>
    /// Indices are positions within the normal or special array, not the combined skill index. With
    /// no phases every skill is usable; once a phase is active, a null list for that kind allows
    /// all of its skills.
    /// </summary>
    private bool IsSkillUsableInThisPhase(int skillIndex, bool isSpecialAttack)
    {
        if (null == aiContext.phaseContexts_ || aiContext.phaseContexts_.Length == 0)
        {
            return true;
        }

        // phase transition is not defined so far
        if (aiContext._currPhaseIndex < 0)
        {
            AttackContext[] atkContextList = (isSpecialAttack) ? aiContext.specialAttacks : aiContext.normalAttacks;
            return !atkContextList[skillIndex].forceCheckPhase;
        }

        PhaseTransContext phase = aiContext.phaseContexts_[aiContext._currPhaseIndex];
        int[] usableAttacks = (isSpecialAttack) ? phase._assignedSpecialAttacks : phase._assignedNormalAttacks;
        if (usableAttacks == null)
        {
            return true;
        }

        foreach (int index in usableAttacks)
        {
            if (index == skillIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same 50% replacement scheme as the range selection, but over every entry in the given list
    /// regardless of attack type.
    /// </summary>
    private AttackContext selectAvailableSkillRandomly(AttackContext[] attacks, float sqrTargetDist, bool isSpecialAttack)
    {
        AttackContext selectedCtx = null;

        for (int skillIndex = 0; skillIndex < attacks.Length; skillIndex++)
        {
            AttackContext skillCtx = attacks[skillIndex];
            if (!IsSkillUsableInThisPhase(skillIndex, isSpecialAttack))
            {
                continue;
            }
            if (checkTargetInSkillRange(skillCtx, sqrTargetDist))
            {
                if (selectedCtx == null)
                {
                    selectedCtx = skillCtx;
                }
                else if (Random.Range(0, 100) < 50)
                {
                    selectedCtx = skillCtx;
                }
            }
        }

        return selectedCtx;
    }

    // return enable chase state 
    public bool Update_ChaseDecision(Transform target)
    {
        // Only a mob at rest and not warping may start chasing; the target argument does not
        // affect the answer.
        if (aiState == AIState.Idle || aiState == AIState.AckEnemy_Summon_Idle)
        {
            return !aiContext._isWarping;
        }

        return false;
    }

    /// <summary>
    /// Ignored for mobs already reserved for death. Sets target, flat direction, flanking index
    /// (for example targetingIdx 7 gives 2) and engagement distance, then starts the chase
    /// coroutine.
    /// </summary>
    public void EngageTarget(Transform target, int targetingIdx)
    {
        if (IsDeadReserved())
        {
            return;
        }

        _mainTarget = target;
        _mainTargetDir = _mainTarget.transform.position - this.transform.position;
        _mainTargetDir.y = 0f;
        _isEngagedTarget = true;
        _chaseDirBiasIdx = targetingIdx % 5;

        if (!JDConfig.Instance.IsServerControl())
        {
            _chaseDirBiasIdx = targetingIdx % 5;
        }
        else
        {
            _chaseDirBiasIdx = targetingIdx % 5;
        }

        if (aiContext._customMinDistToTarget < 0f)
        {
            // Sum of both colliders' z extents plus 0.1; for example 0.5 and 0.6 give 1.2 units.
            _minDistToTarget = _mainTarget.GetComponent<Collider>().bounds.extents.z + transform.GetComponent<Collider>().bounds.extents.z + 0.1f;
        }
        else
        {
            _minDistToTarget = aiContext._customMinDistToTarget;
        }

        StartCoroutine("Process_AIStateChase");
    }

    /// <summary>
    /// Counts mobs, other than this one, whose spawner is one of this summoner's spawners, adding
    /// up over all summon spawner entries. Mobs reserved for death are counted too. Returns true
    /// only when the count is below a positive threshold; for example a threshold of 3 with 2 such
    /// mobs gives true.
    /// </summary>
    public bool IsUnderSummonThresMobCount()
    {
        int mobCount = 0;
        foreach (SummonSpawnerContext summonSpawnerCtx in summonContext._summonSpawnerContexts)
        {
            if (null == summonSpawnerCtx._summonSpawner)
			{
				continue;
			}
            var mobSpawner = summonSpawnerCtx._summonSpawner.GetComponent<TorchMobSpawner>();
            if (null == mobSpawner)
            {
                continue;
            }

            foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable())
            {
                Transform mob = entry.Value as Transform;
                if (null == mob || mob == transform)
                {
                    continue;
                }

                var mobController = mob.GetComponent<TorchMobAIController>();
                if (null != mobController && mobController._mobSpawner == mobSpawner)
                {
                    ++mobCount;
                }
            }
        }

        int thresMobCnt = 0;
        if (summonContext._summonThresMobCnt > 0)
        {
            thresMobCnt = summonContext._summonThresMobCnt;
        }

        return (mobCount < thresMobCnt);
    }

    /// <summary>
    /// Each cycle waits _summonCheckInterval by summing deltaTime. The first completed interval
    /// summons unconditionally; later ones summon only while under the mob threshold, followed by
    /// the cool time. For example interval 5 and cool time 10 give a first summon at about 5
    /// seconds, then checks every 5 seconds after each 10-second cooldown.
    /// </summary>
    private IEnumerator Process_AIStateSummon()
    {
        if (summonContext._summonCheckInterval <= 0f)
        {
            yield break;
        }

        bool isFirstSummon = false;
        while (true)
        {
            float accumTime = 0f;
            while (true)
            {
                accumTime += Time.deltaTime;
                if (accumTime > summonContext._summonCheckInterval)
                {
                    break;
                }
                yield return null;
            }

            if (IsUnderSummonThresMobCount() || !isFirstSummon)
            {
                SummonMobs();
                isFirstSummon = true;
                if (summonContext._summonCoolTime > 0f)
                {
                    yield return new WaitForSeconds(summonContext._summonCoolTime);
                }
            }
        }
    }

    /// <summary>
    /// Fires every TorchMobSpawner under each eligible spawner, passing the spawn trigger if any. A
    /// one-shot entry is marked summoned even when its spawner reference is empty.
    /// </summary>
    public void SummonMobs()
    {
        if (null == summonContext._summonSpawnerContexts)
        {
            return;
        }

        foreach (SummonSpawnerContext summonCtx in summonContext._summonSpawnerContexts)
        {
            if (summonCtx._repeatSummon || !summonCtx._isSummoned)
            {
                if (null != summonCtx._summonSpawner)
                {
                    TorchMobSpawner[] mobSpawners = summonCtx._summonSpawner.GetComponentsInChildren<TorchMobSpawner>();
                    foreach (TorchMobSpawner MobSpawner in mobSpawners)
                    {
                        MobSpawner.SpawnMobs(_mobSpawnTrigger ? _mobSpawnTrigger.transform : null, true);
                    }
                }
                summonCtx._isSummoned = true;
            }
        }
    }

    /// <summary>
    /// Counterpart of AddMobAttacker at attack start. It is called from ResetAIAttackState and at
    /// normal attack end, so each started attack reports removal once.
    /// </summary>
    public void DecreaseMobFlockingCount()
    {
        if (null != _mobSpawnTrigger)
        {
            _mobSpawnTrigger.RemoveMobAttacker(_currAttackContext);
        }
    }

    /// <summary>
    /// Stops an attack in progress with a 0.15-second blend to idle. It sets aiState to Idle after
    /// the reset, because the reset only acts while the state is still AckEnemy_Attack.
    /// </summary>
    public void CancelAttack()
    {
        if (IsAttackState())
        {
            StopCoroutine("Process_AIStateAttack");
            ResetAIAttackState(false, 0.15f);
            _charState = eCharState.e_Idle;
            aiState = AIState.Idle;
        }
    }

    /// <summary>
    /// Does nothing unless aiState is AckEnemy_Attack, so callers reset before changing aiState.
    /// With isContinuingAttack the current attack clip only loses its weight, letting the next
    /// attack cross-fade from the current pose instead of through idle.
    /// </summary>
    private void ResetAIAttackState(bool isContinuingAttack = false, float idleBlendTime = 0f)
    {
        if (aiState == AIState.AckEnemy_Attack)
        {
            _applyRootMotion = false;
            _isEasingOutRootMotion = false;
            DecreaseMobFlockingCount();

            if (null != _aiStrategy)
            {
                _aiStrategy.CancelAttack(_mainTarget);
            }

            DestroySkillEffect();

            if (isContinuingAttack && null != _currAttackContext && null != _currAttackContext.attackAnim)
            {
                GetComponent<Animation>()[_currAttackContext.attackAnim.name].weight = 0f;
            }
            else
            {
                GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, idleBlendTime, PlayMode.StopAll);
            }
        }
    }

    /// <summary>
    /// Cancels spawn, idle and attack. In server mode it first waits out a knockdown and clears the
    /// hit state. The loop then drives only animation: far from the target it plays the run or dash
    /// clip for one full cycle, near it holds idle and rechecks every 0.2 seconds. Update does the
    /// actual movement and decisions.
    /// </summary>
    private IEnumerator Process_AIStateChase()
    {
        if (AIState.Spawning == aiState)
        {
            StopCoroutine("Process_AIStateSpawn");
            ResetSpawnState();
        }

        StopCoroutine("Process_AIStateIdle");
        StopCoroutine("Process_AIStateAttack");
        ResetAIAttackState();

        if (JDConfig.Instance.IsServerControl())
        {
            while (IsKnockdowned())
            {
               yield return null;
            }

            StopCoroutine("Process_AIStateHit");
            ResetAIHitState();
        }

        aiState = AIState.AckEnemy_Chase_Run;
        _charState = eCharState.e_Move_Running;

        // perform dash move at start
        while (true)
        {
            float sqrDistToTarget = _mainTargetDir.sqrMagnitude;
            float sqrCombatDist = _minDistToTarget * _minDistToTarget;
            
            if (sqrDistToTarget > sqrCombatDist && null != _animContext.runAnim)
            {
                _isRunningInChaseState = true;
                bool applyDashMove = false;
                float blendTime = 0.15f;

                // Dash is only chosen in local mode, when the target is farther than the dash
                // distance.
                if (!JDConfig.Instance.IsServerControl())
                {
                    if (null != aiContext._dashMoveAnim)
                    {
                        float sqrDashDist = aiContext._dashMinDistToTarget * aiContext._dashMinDistToTarget;
                        if (sqrDistToTarget > sqrDashDist)
                        {
                            applyDashMove = true;
                        }
                    }

                    bool IsDashToMoveTransit = (aiContext._isDashMove && !applyDashMove);
                    aiContext._isDashMove = applyDashMove;

                    // fade between dash and run move. dash anim need to return to base pelvis position
                    if (IsDashToMoveTransit && aiContext._needDashToIdleTransit)
                    {
                        aiContext._isDashToMoveBlending = true;
                        GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.15f, PlayMode.StopAll);
                        yield return new WaitForSeconds(0.15f);
                        blendTime = 0.15f;
                    }

                    // Cleared after any blend so Update resumes moving.
                    aiContext._isDashToMoveBlending = false;
                }

                string chaseAnimName = applyDashMove ? aiContext._dashMoveAnim.name : _animContext.runAnim.name;
                GetComponent<Animation>()[chaseAnimName].time = 0f;
                GetComponent<Animation>()[chaseAnimName].speed = _animContext.runAnimPlayRate * MoveSpeedFactor;
                GetComponent<Animation>().CrossFade(chaseAnimName, blendTime, PlayMode.StopAll);
                // One full cycle in real time is clip length divided by speed, so a 0.8-second
                // clip at speed 1.25 waits 0.64 seconds.
                yield return new WaitForSeconds(GetComponent<Animation>()[chaseAnimName].length / GetComponent<Animation>()[chaseAnimName].speed);
            }
            else
            {
                // force cross fade to idle pose if decision is done based on decision interval and play length of chase anim is too short 
                if (GetComponent<Animation>()[_animContext.idleAnim.name].weight < Mathf.Epsilon)
                {
                    // Only cross-fades when idle has no weight, so repeated passes do not restart
                    // the idle blend.
                    GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f, PlayMode.StopAll);
                }

                _isRunningInChaseState = false;
                _moveSpeed = 0f;
                yield return new WaitForSeconds(0.2f);  // reduce rechecking time
            }
        }
    }

    public uint GetSkillCount()
    {
        return (uint)(aiContext.normalAttacks.Length + aiContext.specialAttacks.Length);
    }

    /// <summary>
    /// Combined indexing puts normal attacks first, then special. With 3 normal and 2 special,
    /// index 4 maps to specialAttacks[1] and index 5 returns null.
    /// </summary>
    public AttackContext GetAttackContextBySkillIndex(uint skillIndex)
    {
        AttackContext[] attacks;
        int offset;

        if (skillIndex < aiContext.normalAttacks.Length)
        {
            attacks = aiContext.normalAttacks;
            offset = (int)skillIndex;
        }
        else if (skillIndex < aiContext.normalAttacks.Length + aiContext.specialAttacks.Length)
        {
            attacks = aiContext.specialAttacks;
            offset = (int)(skillIndex - aiContext.normalAttacks.Length);
        }
        else
        {
            return null;
        }

        return attacks[offset];
    }

    /// <summary>
    /// Any index at or past the normal count counts as special, including indices beyond the
    /// combined range.
    /// </summary>
    public bool IsSpecialAttack(uint skillIndex)
    {
        if (skillIndex < aiContext.normalAttacks.Length)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Matches by reference and returns the combined index. A context not found in either list
    /// returns 0, the same as the first normal attack.
    /// </summary>
    public uint GetSkillIndexByAttackContext(AttackContext atkContext)
    {
        uint skillIndex = 0;

        foreach (AttackContext ctx in aiContext.normalAttacks)
        {
            if (ctx == atkContext)
            {
                return skillIndex;
            }
            skillIndex++;
        }

        foreach (AttackContext ctx in aiContext.specialAttacks)
        {
            if (ctx == atkContext)
            {
                return skillIndex;
            }
            skillIndex++;
        }

        return 0;
    }

    /// <summary>
    /// Runs one attack from start to idle: optional server-side approach wait, state setup and
    /// flocking registration, pre-attack delay, animation and rotation window, then timed hit
    /// detects or projectile spawns, blend-out, cleanup and cooldown stamp. Stopping it midway
    /// leaves cleanup to ResetAIAttackState, which needs aiState still set to attack.
    /// </summary>
    private IEnumerator Process_AIStateAttack(AttackContext atkContext)
    {
        float preAttackDelay = _preAttackDelay;

        bool networkMode = JDConfig.Instance.IsServerControl();

        // Networked attacks arrive before the mob is in place. It waits a frame at a time until
        // inside the engagement distance or until the pre-attack delay runs out. A timeout sets
        // the delay to 0.05, so the later blend is 0.05 seconds and the extra wait is skipped.
        if (networkMode)
        {
            if (aiContext._customMinDistToTarget < 0f)
            {
                _minDistToTarget = _mainTarget.GetComponent<Collider>().bounds.extents.z + this.transform.GetComponent<Collider>().bounds.extents.z + 0.1f;
            }
            else
            {
                _minDistToTarget = aiContext._customMinDistToTarget;
            }

            while (true)
            {
                yield return null;
                float sqrDistToTarget = _mainTargetDir.sqrMagnitude;
                float sqrCombatDist = _minDistToTarget * _minDistToTarget;
                if (sqrDistToTarget < sqrCombatDist)
                {
                    break;
                }

                preAttackDelay -= Time.deltaTime;
                if (preAttackDelay <= 0.01f)
                {
                    preAttackDelay = 0.05f;
                    break;
                }
            }
        }

        if (atkContext.attackType == AIAttackType.Summon)
        {
            // A summon attack with no spawners aborts before any state changes, so whatever was
            // running continues.
            if (null == summonContext._summonSpawnerContexts || summonContext._summonSpawnerContexts.Length <= 0)
            {
                yield break;
            }
        }

        StopCoroutine("Process_AIStateIdle");
        StopCoroutine("Process_AIStateChase");

        _moveSpeed = 0f;
        // Set before aiState changes because LateUpdate and GetResistPriority read the current
        // context while the state is attack.
        _currAttackContext = atkContext;
        _currAttackContext.hitDetectEnded = false;
        
        aiState = AIState.AckEnemy_Attack;
        uint skillIndex = GetSkillIndexByAttackContext(atkContext);

        if (AIAttackType.Melee == atkContext.attackType || AIAttackType.Summon == atkContext.attackType) 
        {
            _charState = eCharState.e_SkillAttack_Melee;
        }
        else
        {
            _charState = eCharState.e_SkillAttack_Projectile;
        }

        // Registers this attack with the trigger; DecreaseMobFlockingCount removes it at the end
        // or on reset.
        if (null != _mobSpawnTrigger)
        {
            _mobSpawnTrigger.AddMobAttacker(_currAttackContext);
        }

        if (networkMode)
        {
            float blendingTime = System.Math.Min(0.15f, preAttackDelay);
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, blendingTime);
            if (blendingTime > 0)
            {
                yield return new WaitForSeconds(blendingTime);
            }
        }

        // The first 0.15 seconds of the delay count as blend time, so only the rest is waited: a
        // delay of 0.5 waits 0.35 seconds, and the default 0.15 waits nothing.
        float delay = preAttackDelay - 0.15f;
        if (delay > 0.01f)
        {
            yield return new WaitForSeconds(delay);
        }
        
        string attackAnimName = atkContext.attackAnim.name;
        _currAttackAnimName = attackAnimName;
        _applyRootMotion = atkContext.isRootMotion;
        _isEasingOutRootMotion = false;
        _allowRotationWhenAttack = false;
        _rootMotionComputer.computeRotation = atkContext.applyRotationFromRootMotion;
        
        // Final clip speed is flocking jitter times AttackSpeedFactor times the entry's play rate;
        // for example jitter 1.0, factor 1.0 and play rate 1.2 give 1.2.
        float speedFactor = (atkContext.isFlockingAttack) ? Random.Range(0.8f, 1.1f) : 1f;
        speedFactor *= AttackSpeedFactor;
        // Layer 1 places the attack above base-layer locomotion, and time 0 restarts it even if it
        // was still fading from a previous use.
        GetComponent<Animation>()[attackAnimName].layer = 1;
        GetComponent<Animation>()[attackAnimName].time = 0f;
        GetComponent<Animation>()[attackAnimName].speed = speedFactor * atkContext.attackAnimPlayRate;

        float blendInTime = (atkContext.customAttackBlendInTime >= 0) ? atkContext.customAttackBlendInTime : 0.15f;
        if (atkContext.skipBlendBefore)
        {
            blendInTime = 0f;
        }
        GetComponent<Animation>().CrossFade(attackAnimName, blendInTime, PlayMode.StopAll);

        if (null != atkContext.attackCamAnim)
        {
            _camController.AddCamShake_MaxCam(atkContext.attackCamAnim, GetComponent<Animation>()[attackAnimName].speed);
        }

        if (null != _aiStrategy)
        {
            _aiStrategy.StartAttack(_mainTarget, atkContext);
        }

        _mainTargetDir = _mainTarget.transform.position - this.transform.position;
        _mainTargetDir.y = 0f;

        // The rotation window is in clip time, so 0.5 at speed 2 allows turning for 0.25 real
        // seconds.
        if (atkContext.attackRotationTime > 0f)
        {
            _allowRotationWhenAttack = true;
            yield return new WaitForSeconds(atkContext.attackRotationTime / GetComponent<Animation>()[attackAnimName].speed);
            _allowRotationWhenAttack = false;
        }

        Transform atkStartEffect = null;
        if (null != atkContext.attackStartEffect)
        {
            // With a parent, the prefab's own position and rotation become local offsets under
            // that parent. Without one, the prefab's local position is added to the mob position
            // unrotated and the effect is parented to the mob.
            Transform parent = atkContext.attackStartEffectParent;
            if (null != parent)
            {
                atkStartEffect = (Transform)Instantiate(atkContext.attackStartEffect, parent.position, parent.rotation);
                atkStartEffect.parent = parent;
                atkStartEffect.localPosition = atkContext.attackStartEffect.position;
                atkStartEffect.localRotation = atkContext.attackStartEffect.rotation;
            }
            else
            {
                atkStartEffect = (Transform)Instantiate(atkContext.attackStartEffect, transform.position + atkContext.attackStartEffect.localPosition, transform.rotation * atkContext.attackStartEffect.localRotation);
                atkStartEffect.parent = transform;
            }
        }

        if (atkContext.attackType == AIAttackType.Melee || atkContext.attackType == AIAttackType.Summon)
        {
            for (int i = 0; i < atkContext.hitDetects.Length; i++)
            {
                // Converts the gap between the detect time and the current clip time into real
                // seconds: detectTime 0.6, clip time 0.2 and speed 2 sleep 0.2 seconds. A detect
                // time already passed fires at once.
                float sleepTime = (atkContext.hitDetects[i].detectTime - GetComponent<Animation>()[attackAnimName].time) / GetComponent<Animation>()[attackAnimName].speed;
                if (sleepTime > 0f)
                {
                    yield return new WaitForSeconds(sleepTime);
                }

                _currHitDetects.Clear();
                if (null != atkContext.hitDetects[i].hitDetectEffect)
                {
                    // The default detector is written back onto the shared context, so later uses
                    // of the same attack skip this branch.
                    if (null == atkContext.hitDetects[i].hitDetector)
                    {
                        atkContext.hitDetects[i].hitDetector = transform;
                    }

                    Transform effect = (Transform)Instantiate(atkContext.hitDetects[i].hitDetectEffect, atkContext.hitDetects[i].hitDetector.position, transform.rotation);
                    if (null != effect)
                    {
                        FollowParent followScript = effect.GetComponent<FollowParent>();
                        if (null != followScript)
                        {
                            followScript._parent = transform;
                        }
                    }
                }

                bool stopHitDetect = false;
                float hitDetectDuration = atkContext.hitDetects[i].detectAdditionalDuration;
                // A window above 0.1 seconds re-runs detection each frame for its length. Stopping
                // on success also ends all remaining entries of this attack, not just the current
                // one.
                if (hitDetectDuration > 0.1f)
                {
                    float accumTime = 0f;
                    while (accumTime < hitDetectDuration)
                    {
                        ProcessHitDetect(skillIndex, atkContext.hitDetects[i], _isCurrAttackCritical);
                        if (_currHitDetects.Count > 0 && atkContext.hitDetects[i].stopHitDetectIfSucceed)
                        {
                            stopHitDetect = true;
                            break;
                        }

                        yield return null;
                        accumTime += Time.deltaTime;
                    }
                }
                else
                {
                    ProcessHitDetect(skillIndex, atkContext.hitDetects[i], _isCurrAttackCritical);
                    if (_currHitDetects.Count > 0 && atkContext.hitDetects[i].stopHitDetectIfSucceed)
                    {
                        stopHitDetect = true;
                        break;
                    }
                }

                if (stopHitDetect)
                {
                    break;
                }
            }
        }
        else if (atkContext.attackType == AIAttackType.Projectile_Attached || atkContext.attackType == AIAttackType.Projectile)
        {
            for (int i = 0; i < atkContext.projDetectors.Length; i++)
            {
                // Same timing conversion as the hit detects, using spawnTime on the clip timeline.
                float sleepTime = (atkContext.projDetectors[i].spawnTime - GetComponent<Animation>()[attackAnimName].time) / GetComponent<Animation>()[attackAnimName].speed;
                if (sleepTime > 0f)
                {
                    yield return new WaitForSeconds(sleepTime);
                }
                ProcessProjDetector(skillIndex, atkContext.projDetectors[i], atkContext.attackType, _isCurrAttackCritical, atkStartEffect);
            }
        }
        else
        {
            DebugConsole.LogWarning("invalid ai\tattackType" + atkContext.attackType);
        }
        
        _currAttackContext.hitDetectEnded = true;
        
        // play blendout for attack animation
        float fadeOutTime = (atkContext.attackAnimFadeOutTime > 0.01f ? atkContext.attackAnimFadeOutTime : 0.2f) / GetComponent<Animation>()[attackAnimName].speed;
        float remainedTime = (GetComponent<Animation>()[attackAnimName].length - GetComponent<Animation>()[attackAnimName].time) / GetComponent<Animation>()[attackAnimName].speed - fadeOutTime;
        // With a finish rotation the wait is taken even when the remaining time is negative, and
        // all animation is stopped before the yaw is turned, so the following cross-fade starts
        // from a cleared state.
        if (_currAttackContext.applyRotationInFinishRot > 0f)
        {
            yield return new WaitForSeconds(remainedTime);
            GetComponent<Animation>().Stop();
            Vector3 prev_angle = transform.rotation.eulerAngles;
            transform.rotation = Quaternion.Euler(prev_angle.x, (prev_angle.y + _currAttackContext.applyRotationInFinishRot), prev_angle.z);
        }
        else if (remainedTime > 0f)
        {
            yield return new WaitForSeconds(remainedTime);
        }

        DecreaseMobFlockingCount();
        
        if (null != _aiStrategy)
        {
            _aiStrategy.EndAttack(_mainTarget, atkContext);
        }

        _applyRootMotion = false;
        // The cooldown is stamped at the end of the attack, so it runs from completion.
        atkContext.lastAttackTime = Time.time;

        // The owning client reports the post-attack position so other clients can correct
        // root-motion drift.
        if (IsOwnedByLocalPC())
        {
            Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, true);
        }

        // AckEnemy_IdleAfterAttack still lets Update turn toward the target but blocks chase
        // movement and decisions until idle starts.
        aiState = AIState.AckEnemy_IdleAfterAttack;
        if (atkContext.skipBlendAfter)
        {
            fadeOutTime = 0f;
        }
        GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, fadeOutTime, PlayMode.StopAll);
        yield return new WaitForSeconds(fadeOutTime);
        _isEasingOutRootMotion = false;
        GetComponent<Animation>()[attackAnimName].weight = 0;

        // Local mobs hold idle for a random 80–120% of attackDelay before idling;
        // server-controlled mobs go to idle at once and wait for the next order.
        if (!JDConfig.Instance.IsServerControl())
        {
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.2f);
            float attackDelay = atkContext.attackDelay;
            yield return new WaitForSeconds(Random.Range(0.8f * attackDelay, 1.2f * attackDelay));
            StartCoroutine("Process_AIStateIdle");
        }
        else
        {
            StartCoroutine("Process_AIStateIdle");
            // server controlled mob does not invoke AI state changing
        }
    }

    private void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Runs once per call, and repeatedly during a detect window. Cam shake is queued on every
    /// call, so a window shakes each frame. Victims must be characters of another team that are not
    /// knocked down and not already hit in this entry. Damage comes from CalcAttack using hitDamage
    /// as a percentage, and only victims that accept the hit are recorded.
    /// </summary>
    private void ProcessHitDetect(uint skillIndex, HitDetectContext hit_ctx, bool critical)
    {
        _allowRotationWhenAttack = hit_ctx.allowAttackRotation;
        if (null != _camController && hit_ctx.camShakeName.Length > 0)
        {
            _camController.AddCamShake_iTweenPath(hit_ctx.camShakeName, hit_ctx.camShakeDuration, hit_ctx.camShakeDelay, true);
        }

        if (hit_ctx.hitRadii < 0.01f)
        {
            return;
        }

        if (null == hit_ctx.hitDetector)
        {
            hit_ctx.hitDetector = transform;
        }

        // Sphere centre is the detector position plus the offset rotated into the mob's frame.
        var colliders = Physics.OverlapSphere(hit_ctx.hitDetector.position + (transform.rotation * hit_ctx.hitDetectorOffset), hit_ctx.hitRadii, TorchCharacterController.charLayerMask);
        foreach (Collider collider in colliders)
        {
            TorchCharacterController victim = collider.transform.GetComponent<TorchCharacterController>();
            if (null == victim || victim.IsKnockdowned())
            {
                continue;
            }
            if (victim.GetTeamID() == this.GetTeamID())
            {
                continue;
            }

            bool alreadyHit = false;
            for (int i = 0; i < _currHitDetects.Count; i++)
            {
                if (_currHitDetects[i] == collider.transform)
                {
                    // An already-hit target is skipped, and colliders after it in this overlap
                    // are still checked this frame.
                    alreadyHit = true;
                    break;
                }
            }

            if (!alreadyHit)
            {
                int attack_damage = CalcAttack((int)skillIndex, hit_ctx.hitDamage);
                bool applied = victim.ProcessHit_Local(transform, skillIndex, 0, 0, hit_ctx.hitDamageType, attack_damage, hit_ctx.applyAttr, false, critical, transform.position, transform.rotation.eulerAngles.y);
                if (applied)
                {
                    _currHitDetects.Add(collider.transform);
                }
            }
        }
    }

    /// <summary>
    /// Spawns the projectile prefab at the start effect when continuing from it, otherwise at the
    /// configured parent, offset in the mob's frame. Its rotation follows the mob, or the target
    /// direction when forced. Every ProjectileBase in the spawned hierarchy is initialized, and
    /// only Projectile_Attached passes the parent to follow.
    /// </summary>
    private void ProcessProjDetector(uint skillIndex, ProjectileSpawnContext proj_ctx, AIAttackType attackType, bool critical, Transform atkStartEffect)
    {
        _allowRotationWhenAttack = proj_ctx.allowAttackRotation;
        if (null != _camController && proj_ctx.camShakeName.Length > 0)
        {
            _camController.AddCamShake_iTweenPath(proj_ctx.camShakeName, proj_ctx.camShakeDuration, proj_ctx.camShakeDelay, true);
        }

        Transform projectileTransform = null;

        if (null != proj_ctx.projectilePrefab)
        {
            if (null != atkStartEffect && proj_ctx.isContinuedFromAttackStartEffect)
            {
                projectileTransform = (Transform)Instantiate(proj_ctx.projectilePrefab, atkStartEffect.position + (transform.rotation * proj_ctx.spawnOffset), transform.rotation);
            }
            else
            {
                Quaternion spawnRot = transform.rotation;
                if (proj_ctx.forceMainTargetRot)
                {
                    spawnRot = Quaternion.LookRotation(_mainTargetDir);
                }
                projectileTransform = (Transform)Instantiate(proj_ctx.projectilePrefab, proj_ctx.parent.transform.position + (transform.rotation * proj_ctx.spawnOffset), spawnRot);
            }
        }

        if (null == projectileTransform)
        {
            return;
        }

        ProjectileBase[] projectiles = projectileTransform.GetComponentsInChildren<ProjectileBase>();
        foreach (ProjectileBase pr in projectiles)
        {
            pr.Initialize(proj_ctx.damageType, proj_ctx.damage, transform, _mainTarget, skillIndex, 0, proj_ctx.applyAttr, (AIAttackType.Projectile_Attached == attackType) ? proj_ctx.parent : null, critical, false, 1f, 1f, false, proj_ctx.considerHeight);
        }
    }

    /// <summary>
    /// Dust mobs and attackers at the maximum level get nothing; otherwise the table exp loaded for
    /// this mob is returned unchanged.
    /// </summary>
    private int CalcGainedExp(int attackerLevel)
    {
        int baseExp = _gainedExpWhenKill;

        if (aiGrade == AIGrade.Grade_Dust)
        {
            return 0;
        }

        if (attackerLevel == (int)PridaRix.JDLevelUpTable.GetMaxLevel())
        {
            return 0;
        }
        else
        {
            int levelDiff = attackerLevel - (int)_level;
            return baseExp;
        }
    }

    /// <summary>
    /// Only summoners with a real attacker and summon spawners act. For each spawner, pending
    /// spawns are cancelled and its mobs are killed, except that living mobs are kept when
    /// _doNotKillSummonOwningMobs is set. Mobs still in a ring-out spawn state are killed only
    /// before _endCaseArg seconds of their spawn clip, and are turned into ring-out deaths at their
    /// pelvis position.
    /// </summary>
    private void KillSummonOwningMobs(Transform attacker, Vector3 attackPos)
    {
        if (null == attacker)
        {
            return;
        }

        if (!aiContext._isSummoner)
        {
            return;
        }

        if (null == summonContext._summonSpawnerContexts || summonContext._summonSpawnerContexts.Length == 0)
        {
            return;
        }

        foreach (SummonSpawnerContext summonSpawnerCtx in summonContext._summonSpawnerContexts)
        {
            if (null == summonSpawnerCtx._summonSpawner)
            {
                continue;
            }

            TorchMobSpawner mobSpawner = summonSpawnerCtx._summonSpawner.GetComponent<TorchMobSpawner>();
            if (null != mobSpawner)
            {
                mobSpawner.CancelMobSpawn();
            }

            foreach (DictionaryEntry pair in ObjectManager.Instance.GetObjectTable())
            {
                Transform mob = pair.Value as Transform;
                if (null == mob)
                    continue;

                TorchMobAIController mobController = mob.GetComponent<TorchMobAIController>();
                if (null != mobController && mobController._mobSpawner == mobSpawner)
                {
                    if (mobController.aiState != AIState.Spawning)
                    {
                        if (aiContext._doNotKillSummonOwningMobs)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        TorchMobAIController.AIContext ctx = mobController.aiContext;
                        if (-1 != ctx._currSpawnType)
                        {
                            TorchMobAIController.SpawnType spawnType = ctx._spawnTypes[ctx._currSpawnType];
                            if (null != spawnType && -1 != spawnType._currStateIndex)
                            {
                                TorchMobAIController.SpawnStateContext spawnState = spawnType._states[spawnType._currStateIndex];
                                if (spawnState._ringoutMobInSpawnState)
                                {
                                    if (mobController.GetComponent<Animation>()[spawnState._spawnAnim.name].time < spawnState._endCaseArg)
                                    {
                                        // Making the mob vulnerable and moving it to the animated
                                        // pelvis lets PlayCharDeath pick the ring-out animation
                                        // from where the mob visibly is.
                                        mobController._isWaitForRingOut = true;
                                        mobController._isInvincible = false;
                                        Vector3 pelvisPos = mobController._rootMotionComputer.pelvis.position;
                                        mobController.SetPositionForcely(pelvisPos, false, false);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    
                    mobController.Kill(attacker, attackPos);
                }
            }
        }
    }

    /// <summary>
    /// The base kill runs first. Then every state coroutine is stopped with its reset, in the order
    /// that still sees aiState as attack for ResetAIAttackState. Summoned mobs follow, colors are
    /// restored, the strategy is told, and PlayCharDeath runs. In single normal mode a null
    /// attacker is credited to the local PC so the kill reward still flows.
    /// </summary>
    public override void Kill(Transform attacker, Vector3 attackPos)
    {
        base.Kill(attacker, attackPos);
        _isKilledOnce = true;

        StopCoroutine("Process_AIStateSpawn");
        ResetSpawnState();

        StopCoroutine("Process_AIStateIdle");
        StopCoroutine("Process_AIStateChase");
        StopCoroutine("Process_AIStateAttack");
        ResetAIAttackState();
        StopCoroutine("Process_AIStateHit");
        ResetAIHitState();
        StopCoroutine("Process_AIPhaseTrans");
        StopCoroutine("Process_ApplyEnchants");

        KillSummonOwningMobs(attacker, attackPos);

        for (int i = 0; i < _skinnedMeshes.Length; ++i)
        {
            if (null == _skinnedMeshes[i])
            {
                continue;
            }

            _skinnedMeshes[i].GetComponent<Renderer>().material.color = _skinnedMeshColors[i];
        }

        if (null != _aiStrategy)
        {
            _aiStrategy.NotifyKillStart(attacker, attackPos);
        }

        if (JDConfig.Instance.IsSingleNormal() && null == attacker)
            attacker = ObjectManager.Instance.GetLocalPC();

        StartCoroutine("PlayCharDeath", attacker);
    }

    /// <summary>
    /// Sets the flag first so PlayCharDeath picks an explosion animation, then kills with no
    /// attacker.
    /// </summary>
    public void PlayBigExplosionDeath()
    {
        _isBigExplosionDeath = true;
        Kill(null, transform.position);
    }

    /// <summary>
    /// Returns a new ResistPriority rather than the field itself. A known skill index uses that
    /// attack's resist values; an index past the combined range falls back to the mob's own. With
    /// -1, the current attack's values apply while attacking.
    /// </summary>
    public override ResistPriority GetResistPriority(int hitSkillIndex, int comboIndex)
    {
        ResistPriority priority = new ResistPriority(_resistPriority._hitStateResistPriority, _resistPriority._pushResistPriority);
        if (hitSkillIndex != -1)
        {
            AttackContext atkContext = GetAttackContextBySkillIndex((uint)hitSkillIndex);
            if (atkContext == null)
            {
                return priority;
            }
            priority._pushResistPriority = atkContext.resistPriority._pushResistPriority;
            priority._hitStateResistPriority = atkContext.resistPriority._hitStateResistPriority;
        }
        else if (aiState == AIState.AckEnemy_Attack && _currAttackContext != null)
        {
            priority._pushResistPriority = _currAttackContext.resistPriority._pushResistPriority;
            priority._hitStateResistPriority = _currAttackContext.resistPriority._hitStateResistPriority;
        }

        return priority;
    }

    protected override void ClearSyncMove()
    {
        _syncPos = transform.position;
    }

    /// <summary>
    /// Handles the visible reaction once damage is settled: resist calculation, strategy veto, kill
    /// at zero HP (local only), knockdown or light hit reaction, push-back and debuffs. When
    /// applyLocalHitResponse is false, no visible reaction is done.
    /// </summary>
    public override void HitEffect(Transform attacker, int hitSkillIndex, int comboIndex, DamageType damageType, HitStatusAttr attr, float pushRotation, bool applyLocalHitResponse, bool applyNetSyncResponse = false)
    {
        if (!applyLocalHitResponse)
        {
            return;
        }
        
        Vector3 hitOwnerPos = attacker.position;
        bool isKnockdowned = (attr.hitStateCase != HitStateCase.e_HitState_None);
        bool isPushedByHit = (attr.pushBackDuration > 0.01f);
        // May clear the knockdown or push flags according to resist priority before any reaction
        // is chosen.
        CalcResist(attacker, hitSkillIndex, comboIndex, attr, ref isKnockdowned, ref isPushedByHit);

        if (null != this._aiStrategy)
        {
            bool ret = this._aiStrategy.ProcessHit_StatusAttr(attr);
            if (!ret)
                return;
        }

        // Ladders and Ballistas are never pushed by hits.
        if (_objectType == TorchRaceContext.eRaceID.e_Ladder || _objectType == TorchRaceContext.eRaceID.e_Ballista)
        {
            isPushedByHit = false;
        }

        // remain_hp is 0 by ChangeHp		            // recv last hit from PC
        if ((int)(float)_currHP <= 0)
        {
            // Server-controlled mobs wait for the server to confirm death and do not die locally
            // here.
            if (JDConfig.Instance.IsServerControl())
                return;

            StopCoroutine("UpdateCharHitColor");
            StartCoroutine("UpdateCharHitColor", attr);
            showHitEffect(damageType, attr._hitEffectIndex);

            Kill(attacker, hitOwnerPos);
        }
        else
        {
            // A push-back distance below -0.1 forces a push even onto a mob lying knocked down.
            bool forcePushOut = isPushedByHit && attr.pushBackDist < -0.1f;
            // While knocked down and not yet standing up, further hits only flash and show
            // effects; the mob is not re-knocked or pushed.
            if (_charState == eCharState.e_Hit_Knockdowned && !_knockdownStandUp && !forcePushOut)
            {
                if (!_isLastAttackBlocked && !attr.doNotApplyDamage)
                {
                    StopCoroutine("UpdateCharHitColor");
                    StartCoroutine("UpdateCharHitColor", attr);
                    showHitEffect(damageType, attr._hitEffectIndex);
                }
                return;
            }
            else
            {
                if (!_isLastAttackBlocked && !aiContext._isWarping)
                {
                    if (!attr.doNotApplyDamage)
                    {
                        bool bProcessCustomHitNotify = false;
                        if (null != _aiStrategy)
                        {
                            // handle special hit notity
                            bProcessCustomHitNotify = _aiStrategy.Process_CustomHitNotify(attacker, attr, damageType);
                        }
                        if (!bProcessCustomHitNotify)
                        {
                            StopCoroutine("UpdateCharHitColor");
                            StartCoroutine("UpdateCharHitColor", attr);
							showHitEffect(damageType, attr._hitEffectIndex);
                        }
                    }

                    Vector3 vecTargetDist = hitOwnerPos - transform.position;
                    vecTargetDist.y = 0f;
                    // Being hit from outside sight range widens the sight distance to 100 for
                    // good, so the mob keeps reacting to far attackers.
                    if (vecTargetDist.sqrMagnitude >= aiContext._aiSightDist * aiContext._aiSightDist)
                    {
                        aiContext._aiSightDist = 100f;
                    }

                    // During the stand-up part of a knockdown a new knockdown is ignored.
                    bool bHitReactionDisabled = (_charState == eCharState.e_Hit_Knockdowned && _knockdownStandUp);
                    if (isKnockdowned && !bHitReactionDisabled)
                    {
                        StopCoroutine("Process_AIStateIdle");
                        StopCoroutine("Process_AIStateChase");
                        StopCoroutine("Process_AIStateAttack");
                        ResetAIAttackState();
                        StopCoroutine("Process_AIStateHit");
                        
                        // take hit force rotation
                        if (!aiContext._doNotFaceHitDirWhenHit)
                        {
                            // Faces opposite to the push direction, so the mob looks toward the
                            // hit.
                            transform.rotation = Quaternion.Euler(0f, (180f + pushRotation), 0f);
                        }
                        StartCoroutine("Process_AIStateHit", attr);
                    }
                    else if (null != attacker && !attr.doNotApplyDamage)
                    {
                        // Lighter hits only play a reaction outside attacks; a mob still spawning
                        // drops its spawn sequence and goes to idle first.
                        if (aiState != AIState.AckEnemy_Attack && CanHitReacting())
                        {
                            if (AIState.Spawning == aiState)
                            {
                                StopCoroutine("Process_AIStateSpawn");
                                ResetSpawnState();
                                StartCoroutine("Process_AIStateIdle");
                            }

                            StopCoroutine("Process_HitReaction");
                            StartCoroutine("Process_HitReaction");
                        }
                    }
                }

                // A normal push requires the mob not to be knocked down; a negative push distance
                // allows it even then. Warping or _doNotPushedAlways blocks both.
                bool applyPushOut = !IsKnockdowned() && isPushedByHit && !aiContext._isWarping && !aiContext._doNotPushedAlways;
                if (attr.pushBackDist < -0.01f)
                {
                    applyPushOut = isPushedByHit && !aiContext._isWarping && !aiContext._doNotPushedAlways;
                }

                if (applyPushOut)
                {
                    TorchCharacterController knockingPC = attacker.GetComponent<TorchCharacterController>();
                    if (null != knockingPC)
                    {
                        StopCoroutine("Process_PushByHit");
                        _currPushContext.SetContext(knockingPC.GetObjectId(), pushRotation, attr.pushBackDist, attr.pushBackDuration, transform);
                        StartCoroutine("Process_PushByHit", attacker);
                    }
                }

                // Debuffs apply only in local mode and when the hit was not blocked; the strategy
                // may consume the debuff instead.
                if (!_isLastAttackBlocked && !JDConfig.Instance.IsServerControl())
                {
                    bool bProcessCustomDebuff = false;
                    if (null != _aiStrategy)
                    {
                        bProcessCustomDebuff = _aiStrategy.Process_CustomDebuff(attr._debuffContext._debuffType, attr._debuffContext._debuffDuration);
                    }
                    if (!bProcessCustomDebuff)
                    {
                        ApplySkillDebuffState(attacker, attr);
                    }

                    // hit sound process in base class
                }
            }
        }
    }
      
    /// <summary>
    /// Pre-computes the damage for a debuff from the attacker's CalcAttack with the debuff value as
    /// a percentage; under server control the damage is 0. The base then applies the debuff.
    /// </summary>
    protected override bool ApplySkillDebuffState(Transform attacker, TorchCharacterController.HitStatusAttr attr)
    {
        if (null == attacker)
        {
            return false;
        }

        TorchCharacterController ownerPCController = attacker.GetComponent<TorchCharacterController>();
        if (null == ownerPCController)
        {
            return false;
        }

        if (DebuffType.Debuff_None != attr._debuffContext._debuffType)
        {
            if (!JDConfig.Instance.IsServerControl())
            {
                _debuffAttackContext.damage = ownerPCController.CalcAttack(0, (int)attr._debuffContext._debuffValue);
            }
            else
            {
                _debuffAttackContext.damage = 0;
            }
            _debuffAttackContext.attacker = attacker;
            _debuffAttackContext.attr = attr;
        }

        return base.ApplySkillDebuffState(attacker, attr);
    }

    /// <summary>
    /// Falls back through missing animations: falldown becomes knockdown, knockdown becomes
    /// standing, and a missing standing clip sends the mob straight to idle. Stun uses stunDuration
    /// instead of clip length. After the hit, _knockdownStandUp marks the stand-up blend, the
    /// owning client syncs position, and idle restarts.
    /// </summary>
    private IEnumerator Process_AIStateHit(TorchCharacterController.HitStatusAttr attr)
    {
        bool isKnockdowned = (attr.hitStateCase == HitStateCase.e_HitState_Knockdown || attr.hitStateCase == HitStateCase.e_HitState_FallDown);

        if (attr.hitStateCase == HitStateCase.e_HitState_FallDown && null == _animContext.hit_falldownAnim)
        {
            attr.hitStateCase = HitStateCase.e_HitState_Knockdown;
        }
        if (attr.hitStateCase == HitStateCase.e_HitState_Knockdown && null == _animContext.hit_knockdownAnim)
        {
            isKnockdowned = false;
            attr.hitStateCase = HitStateCase.e_HitState_Standing;
        }
        if (attr.hitStateCase == HitStateCase.e_HitState_Standing && null == _animContext.hit_standingAnim)
        {
            StartCoroutine("Process_AIStateIdle");
            yield break;
        }

        if (AIState.Spawning == aiState)
        {
            StopCoroutine("Process_AIStateSpawn");
            ResetSpawnState();
        }

        EnableStunEffect(false);
        _moveSpeed = 0f;
        aiState = AIState.AckEnemy_Hit;

        string hitAnimName = string.Empty;
        float hitAnimSpeed = 1f;
        _knockdownStandUp = false;
        _isEasingOutRootMotion = false;
        // Root motion carries knockdowns and falldowns across the ground; standing hits stay in
        // place.
        _applyRootMotion = isKnockdowned;

        if (null != _rootMotionComputer)
        {
            _rootMotionComputer.computeRotation = false;
        }

        if (attr.hitStateCase == HitStateCase.e_HitState_Standing)
        {
            _charState = eCharState.e_Hit_Standing;
            hitAnimName = _animContext.hit_standingAnim.name;
            hitAnimSpeed = _animContext.hit_standingAnimPlayRate;
        }
        else if (attr.hitStateCase == HitStateCase.e_HitState_Knockdown)
        {
            _charState = eCharState.e_Hit_Knockdowned;
            if (!JDConfig.Instance.IsServerControl() && _animContext._extraHitKnockdownAnims.Length > 0 && Random.Range(0f, 1f) > 0.5f)
            {
                hitAnimName = _animContext._extraHitKnockdownAnims[Random.Range(0, _animContext._extraHitKnockdownAnims.Length)].name;
            }
            else
            {
                hitAnimName = _animContext.hit_knockdownAnim.name;
            }
            hitAnimSpeed = _animContext.hit_knockdownAnimPlayRate;
        }
        else if (attr.hitStateCase == HitStateCase.e_HitState_FallDown)
        {
            _charState = eCharState.e_Hit_FallDown;
            hitAnimName = _animContext.hit_falldownAnim.name;
            hitAnimSpeed = _animContext.hit_falldownAnimPlayRate;
        }
        else if (attr.hitStateCase == HitStateCase.e_HitState_Stunned)
        {
            _charState = eCharState.e_Hit_Stunned;
            hitAnimSpeed = _animContext.hit_stunAnimPlayRate;

            if (string.IsNullOrEmpty(attr.customStunAnimName))
            {
                hitAnimName = _animContext.hit_stunAnim.name;
                EnableStunEffect(true);
            }
            else
            {
                _applyRootMotion = true;
                hitAnimName = attr.customStunAnimName;
            }
        }

        AnimationState hitAnimState = GetComponent<Animation>()[hitAnimName];
        hitAnimState.layer = 1;
        hitAnimState.time = 0f;
        hitAnimState.speed = (hitAnimSpeed == 0f ? 1f : hitAnimSpeed);
        const float SPECIES_SPORNPOINT = 0.1f;
        // Spreads hit speeds by object id so a group does not react in lockstep: 0.8 + (id % 6) ×
        // 0.1 gives 0.8 to 1.3; id 14 gives 1.0.
        float animSpeedSpreadRate = 0.8f + ((float)(_objectId % 6) * SPECIES_SPORNPOINT);
        hitAnimState.speed *= animSpeedSpreadRate;
        float saveHitAnimSpeed = hitAnimState.speed;
        float blendOutTime = 0.25f;
        float hitPlayLength = hitAnimState.length - blendOutTime;
        float hitStateDuration = (_charState == eCharState.e_Hit_Stunned) ? attr.stunDuration : hitPlayLength;
        GetComponent<Animation>().CrossFade(hitAnimState.name, 0.1f, PlayMode.StopAll);
        // Both durations are divided by the final speed, so a 1.25-second clip at speed 1.1 waits
        // (1.25 - 0.25) / 1.1 ≈ 0.91 seconds, and a 2-second stun at speed 1.25 lasts 1.6 seconds.
        yield return new WaitForSeconds(hitStateDuration / hitAnimState.speed);

        // Marks the stand-up blend, during which HitEffect ignores new knockdowns.
        _knockdownStandUp = isKnockdowned;
        EnableStunEffect(false);

        if (IsOwnedByLocalPC())
        {
            Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, true);
        }

        float adjustedBlendOutTime = blendOutTime / hitAnimState.speed;
        GetComponent<Animation>()[_animContext.idleAnim.name].time = 0f;
        GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, adjustedBlendOutTime, PlayMode.StopAll);
        yield return new WaitForSeconds(adjustedBlendOutTime);
        hitAnimState.weight = 0f;
        _applyRootMotion = false;

        if (null != _aiStrategy)
        {
            _aiStrategy.EndHitState(attr);
        }

        _knockdownStandUp = false;
        StartCoroutine("Process_AIStateIdle");
    }

    public Vector3 GetMainTargetDir()
    {
        return _mainTargetDir;
    }

    /// <summary>
    /// Hits from non-character objects: the push rotation points away from the attacker, base
    /// processing runs as skill 0, the server is told in networked mode, and the reaction uses
    /// skill -1 so resist falls back to the current attack.
    /// </summary>
    public override bool ProcessHit_Local_ByObj(Transform attacker, DamageType damageType, int damage, HitStatusAttr applyAttr)
    {
        Vector3 knockDir = transform.position - attacker.position;
        knockDir.y = 0f;
        Quaternion destRot = Quaternion.LookRotation(knockDir);

        bool r_applay = base.ProcessHit_Local(attacker, 0, 0, 0, damageType, damage, applyAttr, false, false, attacker.position, destRot.eulerAngles.y);
        if (!r_applay)
        {
            return false;
        }

        if (JDConfig.Instance.IsServerControl())
        {
            Network.Instance.SendHitReq(attacker.GetComponent<TorchCharacterController>(), this, 0, 0, 0, destRot.eulerAngles.y);
        }

        HitEffect(attacker, -1, -1, damageType, applyAttr, destRot.eulerAngles.y, true);
        return true;
    }

    /// <summary>
    /// Leaves damage as is under server control. A blocked hit within the block window does no
    /// damage. For the local PC, elemental bonuses are added. Armor then scales damage by 1 - A/(A
    /// + B), where A is armor (or element resist) times 1 + AddArmorPer and B the base value. Crit,
    /// rage and level gaps follow, and the strategy adjusts last.
    /// </summary>
    protected override void CalcDamage(Transform attacker, DamageType damageType, ref int damage, ref bool isCritical, TorchCharacterController.HitStatusAttr attr)
    {
        if (JDConfig.Instance.IsServerControl())
            return;

        if (_isLastAttackBlocked && this._currAttackBlockTime < this._attackBlockDuration)
        {
            // 몬스터 방어 데미지 절감
            damage = 0;
            return;
        }
        
        // && binds tighter than ||, so this matches the local PC, or a null attacker in single
        // normal mode.
        if (attacker == ObjectManager.Instance.GetLocalPC()|| JDConfig.Instance.IsSingleNormal() && null == attacker)
        {
            switch (damageType)
            {
                case DamageType.Damage_Fire:
                    damage = (int)(damage * (1f + PridaRix.JDGameData.CharStat.AddFireAttackPer) + 0.5f);
                    break;

                case DamageType.Damage_Ice:
                    damage = (int)(damage * (1f + PridaRix.JDGameData.CharStat.AddIceAttackPer) + 0.5f);
                    break;

                case DamageType.Damage_Lightning:
                    damage = (int)(damage * (1f + PridaRix.JDGameData.CharStat.AddLightAttackPer) + 0.5f);
                    break;

                case DamageType.Damage_Poision:
                    damage = (int)(damage * (1f + PridaRix.JDGameData.CharStat.AddPoisonAttackPer) + 0.5f);
                    break;
            }
        }

        // Only cleared once the block window has passed; inside it the early return keeps the flag
        // set.
        _isLastAttackBlocked = false;

        float struct_armor = (float)_armor;
        float struct_baseArmor = _mobInfo.baseArmor;
        switch (damageType)
        {
            case DamageType.Damage_Fire:
                struct_armor = _mobInfo.fireResist;
                struct_baseArmor = _mobInfo.baseResist;
                break;
            case DamageType.Damage_Ice:
                struct_armor = _mobInfo.iceResist;
                struct_baseArmor = _mobInfo.baseResist;
                break;
            case DamageType.Damage_Lightning:
                struct_armor = _mobInfo.lightResist;
                struct_baseArmor = _mobInfo.baseResist;
                break;
            case DamageType.Damage_Poision:
                struct_armor = _mobInfo.poisonResist;
                struct_baseArmor = _mobInfo.baseResist;
                break;
        }

        float adjusted_armor = struct_armor * (1f + AddArmorPer);

        // Rounded to nearest: damage 100, armor 50, base 150 and no bonus give 100 × (1 - 50/200)
        // = 75.
        damage = (int)(damage * (1f - (adjusted_armor) / (adjusted_armor + struct_baseArmor)) + 0.5f);
        if (damage < 0)
            damage = 0;

        if (ObjectManager.Instance.GetLocalPC() == attacker)
        {
            if (isCritical)
            {
                damage = (int)(damage * PridaRix.JDGameData.CharStat.CritDmgPer + 0.1f);
            }

            TorchPCLocalController pcController = attacker.GetComponent<TorchPCLocalController>();
            if (pcController.IsRageMode())
            {
                damage = (int)(damage * pcController.GetRageDmgRate() + 0.1f);
            }

            damage = calcAdjustDamageByPcLevel(damage);
        }
        else
        {
            if (isCritical)
            {
                // Attacks from anything but the local PC simply double on a critical.
                damage *= 2;
            }
        }

        if (null != _aiStrategy)
        {
            _aiStrategy.CalcDamage(attacker, damageType, ref damage, ref isCritical, attr);
        }
    }

    /// <summary>
    /// Returns 0 under server control. Locally it is attack × (1 + AddAttackPer) × skillPer / 100
    /// plus 0.5, then times the strategy's factor, then truncated: 200 attack, 0.1 bonus and 150%
    /// give 330.5, which becomes 330 with a factor of 1.
    /// </summary>
    public override int CalcAttack(int skillIndex, int skillPer)
    {
        if (!JDConfig.Instance.IsServerControl())
        {
            float value_f = (float)_attack * (1.0f + AddAttackPer) * (skillPer / 100f) + 0.5f;
            if (this._aiStrategy != (TorchAIStrategy)null)
            {
                value_f *= this._aiStrategy.AddAttackPer;
            }
            return (int)value_f;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Cleans up an interrupted spawn: restores culling, destroys the current state's live effect,
    /// marks no spawn type, and makes the mob visible, shadowed and vulnerable.
    /// </summary>
    private void ResetSpawnState()
    {
        if (!_isAnimAlwaysAnimate)
        {
            GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;
        }

        if (-1 == aiContext._currSpawnType || aiContext._currSpawnType >= aiContext._spawnTypes.Length)
        {
            // nothing to do
        }
        else
        {
            SpawnType currSpawnType = aiContext._spawnTypes[aiContext._currSpawnType];
            if (null != currSpawnType && -1 != currSpawnType._currStateIndex && currSpawnType._currStateIndex < currSpawnType._states.Length)
            {
                Transform attached = currSpawnType._states[currSpawnType._currStateIndex]._spawnEffectAttached;
                if (null != attached)
                {
                    Destroy(attached.gameObject, 0f);
                    currSpawnType._states[currSpawnType._currStateIndex]._spawnEffectAttached = null;
                }
            }
        }

        aiContext._currSpawnType = -1;
        showAllSkinnedMeshes(true);
        EnableCharShadow(true);
        EnableInvincible(this, false);
    }

    /// <summary>
    /// Either the strategy or the base can refuse the hit. A hit with no attacker only kills
    /// locally at zero HP and reports false. Hits from the local PC add rage shake, hit sounds for
    /// the first three multi-hit indices and, in network mode, a hit request carrying charge ratio.
    /// Any PC hit then runs HitEffect.
    /// </summary>
    public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, int damage, HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY)
    {
        // custom procesing about special hit - free block camera
        if (null != _aiStrategy && !_aiStrategy.ProcessHit_Local(attacker, skillIndex, comboIndex, hitDetectIndex, damageType, damage, applyAttr, isProjectile, isCritical, skillStartPos, skillStartRotY))
        {
            return false;
        }

        if (!base.ProcessHit_Local(attacker, skillIndex, comboIndex, hitDetectIndex, damageType, damage, applyAttr, isProjectile, isCritical, skillStartPos, skillStartRotY))
        {
            return false;
        }

        if (null == attacker)
        {
            if (!JDConfig.Instance.IsServerControl() && (int)(float)_currHP <= 0)
            {
                Kill(null, transform.position + transform.forward);
            }
            return false;
        }

        TorchPCLocalController pcController = attacker.GetComponent<TorchPCLocalController>();
        if (null != pcController)
        {
            // camshake
            if (pcController.IsRageMode() && null != _camController)
            {
                _camController.AddCamShake_iTweenPath("Critical", 0.35f, 0f, false);
            }

            // play sound by block fx
            int currHitIndex = pcController.GetCurrentMultiHitIndex();
            if (currHitIndex < 3 && !_isLastAttackBlocked)
            {
                PlayHitSound(attacker, (int)skillIndex, currHitIndex);
            }

            // send npc hit request by local pc controller immediately
            if (JDConfig.Instance.IsServerControl())
            {
                float attack_charge_ratio = 1f;
                // A charged skill reports its final charge ratio so the server can scale damage;
                // others report 1.
                if (pcController._skillList[(int)skillIndex]._chargeContext._isChargeSkill)
                {
                    attack_charge_ratio = pcController._skillList[(int)skillIndex]._chargeContext._finalChargeRatio;
                }
                Network.Instance.SendHitReq(pcController, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical, attack_charge_ratio);
            }
        }

        TorchPCSimulatedController pc_other = attacker.GetComponent<TorchPCSimulatedController>();
        if (null != pcController || null != pc_other)
        {
            HitEffect(attacker, (int)skillIndex, (int)comboIndex, damageType, applyAttr, skillStartRotY, true);
        }

        // In network mode a projectile from another player's PC also drives that player's damage
        // sync for this mob.
        if (JDConfig.Instance.IsServerControl() && isProjectile && null != pc_other)
        {
            pc_other.Process_NetworkDamageSyncWithProjectile(this, skillIndex, comboIndex, hitDetectIndex);
        }

        return true;
    }

    /// <summary>
    /// Networked hits: the strategy may veto. Debuffs go to the strategy with duration10 read as
    /// tenths plus one second, so 25 gives 3.5 seconds. The boss HP display is refreshed before the
    /// base applies the hit.
    /// </summary>
    public override bool ProcessHit_Simulated(Transform attacker, Vector3 attackPos, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, obritia.Game.DamageNoti.TargetInfo targetInfo, DebuffInfo debuffInfo)
    {
        if (null != _aiStrategy && !_aiStrategy.ProcessHit_Simulated(attacker, attackPos, skillIndex, comboIndex, hitDetectIndex, targetInfo, debuffInfo))
        {
            return false;
        }

        if (null != debuffInfo && debuffInfo.type != 0)
        {
            if (null != _aiStrategy)
            {
                _aiStrategy.Process_CustomDebuff((DebuffType)(int)debuffInfo.type, (float)debuffInfo.duration10 / 10f + 1f);
            }
        }

        if (null != _aiStrategy)
        {
            _aiStrategy.RefreshBossHPContext();
        }

        return base.ProcessHit_Simulated(attacker, attackPos, skillIndex, comboIndex, hitDetectIndex, damageType, targetInfo, debuffInfo);
    }

    private void PlayDeathAnim(string animName)
    {
        // Layer 20 puts the death clip above other layers, and ClampForever holds its last frame
        // until the mob is destroyed.
        GetComponent<Animation>()[animName].layer = 20;
        GetComponent<Animation>()[animName].wrapMode = WrapMode.ClampForever;
        GetComponent<Animation>().CrossFade(animName, 0.1f, PlayMode.StopAll);
    }

    /// <summary>
    /// Overwritten from the table in LoadMobDataByLevel; 50 applies only until a row loads.
    /// </summary>
    [HideInInspector]
    public int _gainedExpWhenKill = 50;
    
    #region Reward Drop Items
    public void ClearItemDropList()
    {
        _dropBoxIds.Clear();
    }

    /// <summary>
    /// Non-positive ids are ignored. Drops happen in ReceiveMobKillReward, at the mob's position.
    /// </summary>
    public void AddItemDropList(int dropBoxId)
    {
        if (dropBoxId <= 0)
            return;

        _dropBoxIds.Add(dropBoxId);
    }
    #endregion

    /// <summary>
    /// Kill count and, in single modes, exp go only to a locally controlled PC and not for dust or
    /// summoned mobs; exp is scaled by AddXPPer and rounded, so 40 with 0.2 gives 48. Drop boxes
    /// are spawned whenever this runs.
    /// </summary>
    private void ReceiveMobKillReward(Transform localPC)
    {
        TorchPCLocalController pcLocalController = localPC.GetComponent<TorchPCLocalController>();
        if (null != pcLocalController && this.aiGrade != AIGrade.Grade_Dust && !_isSummonedMob)
        {
            CampaignManager.Instance.AddKillCount(GetObjectType(), (uint)aiContext._currEnchantType, (uint)(int)_level, GetObjectId());
            if (JDConfig.Instance.IsSingleNormal() || JDConfig.Instance.IsSingleTimeAttack())
            {
                int gained_exp_origin = CalcGainedExp(pcLocalController.Level);
                int gained_exp = (int)(gained_exp_origin * (1f + PridaRix.JDGameData.CharStat.AddXPPer) + 0.5f);
                DebugExpManager.Instance.AddExp(_mobInfo, gained_exp, GetObjectType(), gained_exp_origin);
                pcLocalController.UpdateExp(gained_exp, true);
            }
        }

        foreach (var dropBoxId in _dropBoxIds)
        {
            TorchItemManager.Instance.DropItemToStage(dropBoxId, transform.position);
        }
    }

    // local pc process mob exp and level up, dust mob - no exp
    private IEnumerator PlayCharDeath(Transform currAttacker)
    {
        if (_charState == eCharState.e_Dead)
            yield break;

        ObjectManager.Instance.GetLocalPCController().ReCheckAutoTarget();
        _charState = eCharState.e_Dead;
        // Without an attacker the hit is assumed to come from half a unit behind, so the mob faces
        // forward while flying back.
        Vector3 attackerPos = (null != currAttacker) ? currAttacker.position : (transform.position - (0.5f * transform.forward));
        _mainTarget = null;
        _isPushedByHit = false;
        
        if (null != aiContext._customFaceMainTargetBone)
        {
            aiContext._customFaceMainTargetBone.localRotation = Quaternion.identity;
        }
        StopAllDebuffEffects();

        Transform localPC = ObjectManager.Instance.GetLocalPC();
        if (currAttacker == localPC)
        {
            TorchPCLocalController ctrl = localPC.GetComponent<TorchPCLocalController>();
            if (null != ctrl && ctrl._callBack_TargetIsKilled != null)
            {
                ctrl._callBack_TargetIsKilled(this);
            }
        }

        if (null != _stunEffect)
        {
            _stunEffect.gameObject.SetActive(false);
        }

        HideHPBar();
        StopCoroutine("Process_AIStateSummon");
        StopCoroutine("Process_Warp");
        ResetWarpState();
        // Stops further summons for this instance.
        summonContext.Clear();

        // play dead sound
        if (_deadSoundClips.Length > 0)
        {
            PlaySound(_deadSoundClips[Random.Range(0, _deadSoundClips.Length)], 1f);
        }

        // Solid colliders are switched off so the body no longer blocks movement or takes hits;
        // triggers stay on.
        Collider[] colliders = transform.GetComponentsInChildren<Collider>();
        foreach (Collider collider in colliders)
        {
            if (!collider.isTrigger)
            {
                collider.enabled = false;
            }
        }

        // determine general dead anim
        float deadAnimBlendOutTime = _animContext.deadAnimBlendOutTime;
        float deathDelaySec = aiContext._deathDissolveTime;
        float deathAnimSpeed = _animContext.deadAnimPlayRate;
        _applyRootMotion = false;
        string deadAnimName;
        // A fly animation, a pending ring-out or an explosion all choose the flying death, which
        // faces the attacker first.
        if (null != _animContext.dead_FlyAnim || _isWaitForRingOut || _isBigExplosionDeath)
        {
            aiState = AIState.Dead_Flying;
            Vector3 attackDir = transform.position - attackerPos;
            attackDir.y = 0f;
            if (attackDir.sqrMagnitude > Mathf.Epsilon && !aiContext._doNotFaceHitDirWhenHit)
            {
                transform.rotation = Quaternion.LookRotation(-attackDir);
            }
                
            if (_isWaitForRingOut)
            {
                deadAnimName = _animContext.ringOutAnim.name;
                EnableCharShadow(false);
            }
            else if (_isBigExplosionDeath && _animBigExplosions.Length > 0)
            {
                deadAnimName = _animBigExplosions[Random.Range(0, _animBigExplosions.Length)].name;
                // Explosion deaths play at a random speed between 0.75 and 1.3.
                deathAnimSpeed = Random.Range(0.75f, 1.3f);
                EnableCharShadow(false);
            }
            else
            {
                // Only the regular fly death uses root motion; half the time an extra die clip
                // replaces it when one exists.
                _applyRootMotion = true;
                if (_animContext._extraDieAnims.Length > 0 && Random.Range(0f, 1f) > 0.5f)
                {
                    deadAnimName = _animContext._extraDieAnims[Random.Range(0, _animContext._extraDieAnims.Length)].name;
                }
                else
                {
                    deadAnimName = _animContext.dead_FlyAnim.name;
                }
            }
        }
        else
        {
            aiState = AIState.Dead_Normal;
            deadAnimName = _animContext.dead_standingAnim.name;
        }

        GetComponent<Animation>()[deadAnimName].speed = deathAnimSpeed;
        PlayDeathAnim(deadAnimName);

        // Waiting one frame lets the death animation start before rewards and kill handling run.
        yield return null;

        bool isNeedToWaitForCinematicStageEnd = false;
        // death animation is played. handle dead reward
        if (currAttacker == localPC)
        {
            if (!ProtoLevelSceneHandler.Instance._levelConfig.IsLevelCleared())
            {
                ReceiveMobKillReward(localPC);
            }
            else
            {
                isNeedToWaitForCinematicStageEnd = true;
            }
        }
        
        // Uses the context's death play rate: a 2-second clip with a 0.3 blend-out at rate 1 waits
        // 1.7 seconds.
        float duration = (GetComponent<Animation>()[deadAnimName].length - deadAnimBlendOutTime) / _animContext.deadAnimPlayRate;
        if (duration > 0)
        {
            yield return new WaitForSeconds(duration);
        }

        // Hands remaining root motion to the easing-out branch in LateUpdate, which zeroes pelvis
        // drift.
        _isEasingOutRootMotion = _applyRootMotion;
        _applyRootMotion = false;
        _isApplyingMoveRootMotion = false;

        // if kill is triggered in cinematic scene - do not earn reward & pending earning until leve is clear
        if (isNeedToWaitForCinematicStageEnd)
        {
            while (_camController.IsInCinematicMode())
            {
                yield return null;
            }
            ReceiveMobKillReward(localPC);
        }
        
        // With dissolve enabled and high quality, the slice rises from 0 to 1 over
        // _deathDissolveTime; the temporary materials are then destroyed and the originals put
        // back. Otherwise it simply waits that long.
        if (aiContext._deathDissolve && TorchQualitySetting.Instance.IsHighQuality())
        {
            for (int i = 0; i < _skinnedMeshes.Length; ++i)
            {
                if (null == _skinnedMeshes[i])
                {
                    continue;
                }

                Texture mainTex = _skinnedMeshes[i].GetComponent<Renderer>().material.mainTexture;
                Color mainColor = _skinnedMeshes[i].GetComponent<Renderer>().material.GetColor("_Color");
                _skinnedMeshes[i].GetComponent<Renderer>().material = TorchGlobalPrefabs.Instance._deathDissolveMat;
                _skinnedMeshes[i].GetComponent<Renderer>().material.mainTexture = mainTex;
                _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_Color", mainColor);
            }

            float accumTime = 0.0f;
            while (accumTime < deathDelaySec)
            {
                for (int i = 0; i < _skinnedMeshes.Length; ++i)
                {
                    if (null == _skinnedMeshes[i])
                    {
                        continue;
                    }
                    _skinnedMeshes[i].GetComponent<Renderer>().material.SetFloat("_SliceAmount", accumTime / deathDelaySec);
                }
                yield return null;
                accumTime += Time.deltaTime;
            }

            for (int i = 0; i < _skinnedMeshes.Length; ++i)
            {
                if (null == _skinnedMeshes[i])
                {
                    continue;
                }

                // combine mesh deletes mat unexpectedly - skip this if mtrl is deleted
                if (null != _skinnedMeshes[i].GetComponent<Renderer>().material && _skinnedMeshes[i].GetComponent<Renderer>().material != _skinnedMeshMaterials[i])
                {
                    Destroy(_skinnedMeshes[i].GetComponent<Renderer>().material, 0f);
                    _skinnedMeshes[i].GetComponent<Renderer>().material = _skinnedMeshMaterials[i];
                }
            }
        }
        else if (deathDelaySec > 0f)
        {
            yield return new WaitForSeconds(deathDelaySec);
        }

        if (null != _aiStrategy)
        {
            _aiStrategy.NotifyKillEnd();
        }

        // Stopping every coroutine ends the enchant monitor and any leftover state coroutine
        // before the character is destroyed.
        _isWaitForRingOut = false;
        turnOffAllInGameEffects();
        StopAllCoroutines();
        DestroyChar(transform, 0f);
    }

    /// <summary>
    /// Entry point for externally ordered attacks by combined skill index. It enforces the
    /// 0.15-second minimum pre-attack delay, cooldown, IsAttackable and, when checkFlocking is
    /// true, flocking approval. It then interrupts any current attack without blending through idle
    /// and starts the new one.
    /// </summary>
    public void AttackTarget(uint skillIndex, bool critical = false, float preAttackDelay = 0f, bool checkFlocking = true, float blendInTime = -1f)
    {
        _isCurrAttackCritical = critical;
        _preAttackDelay = preAttackDelay;
        if (_preAttackDelay < 0.15f)
        {
            _preAttackDelay = 0.15f;
        }
        AttackContext atkContext = GetAttackContextBySkillIndex(skillIndex);
        if (atkContext == null || (Time.time - atkContext.lastAttackTime < atkContext.customAttackCoolTime))
        {
            return;
        }

        if (!IsAttackable(atkContext))
            return;

        if (!IgnoreFlockingAttack && atkContext.isFlockingAttack && checkFlocking)
        {
            if (!TorchAIManager_Single.Instance.RequestFlockingAttack(_objectType, (int)skillIndex, atkContext))
            {
                return;
            }
        }

        atkContext.customAttackBlendInTime = blendInTime;
        StopCoroutine("Process_AIStateAttack");
        ResetAIAttackState(true);

        StartCoroutine("Process_AIStateAttack", atkContext);
    }

    /// <summary>
    /// Decides which client drives this mob under server control: the client whose local PC is the
    /// target, or the host when there is no target or the target is not a PC.
    /// </summary>
    public bool IsOwnedByLocalPC()
    {
        if (!JDConfig.Instance.IsServerControl())
        {
            return false;
        }

        if (_mainTarget == ObjectManager.Instance.GetLocalPC())
        {
            return true;
        }

        if (null == _mainTarget && Network.Instance._roomContext.hostObjectId_ == ObjectManager.Instance.GetLocalPCObjectId())
        {
            return true;
        }

        if (null != _mainTarget && Network.Instance._roomContext.hostObjectId_ == ObjectManager.Instance.GetLocalPCObjectId())
        {
            TorchCharacterController mainTargetController = _mainTarget.GetComponent<TorchCharacterController>();
            if (null != mainTargetController && !mainTargetController._isPC)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Follows the found path while chasing and returns true when it moved the mob this frame.
    /// Running stopped or near-zero speed drops the path and syncs position. A waypoint counts as
    /// reached within 0.03 × speed (0.15 at speed 5) or when this frame's step would pass it. On
    /// reaching one, the mob turns toward the next, drops the path if the straight line to the
    /// target is clear, or else reports the next segment to the server.
    /// </summary>
    private bool UpdateChaseThruPath()
    {
        if (null == _pathFinderLogic || !_isMoveAlongPath)
        {
            return false;
        }

        if (!_isRunningInChaseState || _moveSpeed < 0.01f)
        {
            _foundPath = null;
            _currWayPointIndex = -1;
            _currPathFindingAccum = 0f;
            _isMoveAlongPath = false;

            if (IsOwnedByLocalPC())
            {
                Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, false);
            }

            return false;
        }

        Vector3 currWayPoint = _foundPath.vectorPath[_currWayPointIndex];
        float moveDist = _moveSpeed * Time.deltaTime;

        Vector3 toWayPointDir = currWayPoint - transform.position;
        toWayPointDir.y = 0f;

        Vector3 toPostMoveWayPointDir = currWayPoint - (transform.position + (moveDist * transform.forward));
        toPostMoveWayPointDir.y = 0f;

        float dstOffset = 0.03f * _moveSpeed;
        if (toWayPointDir.sqrMagnitude < dstOffset * dstOffset || Vector3.Dot(toWayPointDir, toPostMoveWayPointDir) < -0.97f)
        {
            ++_currWayPointIndex;
            if (_currWayPointIndex == _foundPath.vectorPath.Count)
            {
                _currPathFindingAccum = 0f;
                _isMoveAlongPath = false;
                return false;
            }

            Vector3 dirToNextWayPoint = _foundPath.vectorPath[_currWayPointIndex] - transform.position;
            dirToNextWayPoint.y = 0f;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dirToNextWayPoint), 900 * Time.deltaTime);

            RaycastHit hit;
            // A clear line of sight to the target ends path following, so Update goes back to
            // direct chasing.
            if (!Physics.Raycast(transform.position + (Vector3.up * 0.1f), _mainTargetDir, out hit, _mainTargetDir.magnitude, TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask))
            {
                _foundPath = null;
                _currWayPointIndex = -1;
                _currPathFindingAccum = 0f;
                _isMoveAlongPath = false;

                if (IsOwnedByLocalPC())
                {
                    Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, false);
                }

                return false;
            }

            if (IsOwnedByLocalPC())
            {               
                Network.Instance.SendMoveReq(transform.position, _foundPath.vectorPath[_currWayPointIndex], _moveSpeed, GetObjectId());
            }
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toWayPointDir), 900 * Time.deltaTime);
            if (!_isApplyingMoveRootMotion)
            {
                // Moves along the facing direction; the side-step check then slides around
                // anything in the way.
                transform.Translate(moveDist * Vector3.forward);
                CheckSideStep(moveDist);
            }
        }

        return true;
    }

    /// <summary>
    /// When forced or when an obstacle is within max(0.1, moveDelta) ahead, the mob is put back to
    /// its previous position and tries to step right by moveDelta onto a floor, then left. If
    /// neither side has a floor it stays at the previous position.
    /// </summary>
    private void CheckSideStep(float moveDelta, bool force = false)
    {
        RaycastHit hit;
        if (force || Physics.Raycast(transform.position, transform.forward, out hit, Mathf.Max(0.1f, moveDelta), TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask | TorchCharacterController.pcCheckVerticalCollisionLayerMask))
        {
            transform.position = _prevPos;
            Vector3 checkPos = transform.position + (transform.right * moveDelta);
            if (GetFloor(checkPos, out hit))
            {
                _floorConfirmationPos.x = checkPos.x;
                _floorConfirmationPos.y = hit.point.y;
                _floorConfirmationPos.z = checkPos.z;
                transform.position = _floorConfirmationPos;
                _prevPos = _floorConfirmationPos;
            }
            else
            {
                checkPos = transform.position + (-transform.right * moveDelta);
                if (GetFloor(checkPos, out hit))
                {
                    _floorConfirmationPos.x = checkPos.x;
                    _floorConfirmationPos.y = hit.point.y;
                    _floorConfirmationPos.z = checkPos.z;
                    transform.position = _floorConfirmationPos;
                    _prevPos = _floorConfirmationPos;
                }
            }
        }
    }

    /// <summary>
    /// Computes a velocity along _foundPath: the waypoint index is clamped into the valid range,
    /// advanced past points within pickNextWaypointDist, and steered toward a look-ahead point on
    /// the current segment. Speed is scaled by facing and by slowdown near the point, and capped to
    /// cover half the remaining distance per frame. At the final point within endReachedDistance
    /// the path is reset and zero returned.
    /// </summary>
    protected Vector3 CalculateVelocity()
    {
        if (_foundPath.vectorPath.Count == 0)
        {
            return Vector3.zero;
        }

        Vector3 currPos = Vector3.zero;
        currPos = transform.position;

        // If there is only one point in the path add the current position as well to avoid errors
        if (_foundPath.vectorPath.Count == 1)
        {
            _foundPath.vectorPath.Insert(0, currPos);
        }

        // Check if we have reached the next point
        // We avoid using the Vector3.Distance function as it is slow
        // (it uses a square root to calculate the actual distance, which for just a comparison is unnecessary, so we use SqrMagnitude)
        if (_currWayPointIndex >= _foundPath.vectorPath.Count)
            _currWayPointIndex = _foundPath.vectorPath.Count - 1;
        if (_currWayPointIndex <= 1)
            _currWayPointIndex = 1;

        while (true)
        {
            if (_currWayPointIndex < _foundPath.vectorPath.Count - 1)
            {
                // There is a next point, check distance to it
                float dist = XZSqrMagnitude(_foundPath.vectorPath[_currWayPointIndex], currPos);
                if (dist < pickNextWaypointDist * pickNextWaypointDist)
                {
                    _currWayPointIndex++;
                }
                else
                {
                    // Target this waypoint, not the next one
                    break;
                }
            }
            else
            {
                break;
            }
        }

        Vector3 dir = _foundPath.vectorPath[_currWayPointIndex] - _foundPath.vectorPath[_currWayPointIndex - 1];

        // The direction that the agent should move
        Vector3 trueDir = CalculateTargetPoint(currPos, _foundPath.vectorPath[_currWayPointIndex - 1], _foundPath.vectorPath[_currWayPointIndex]);
        dir = trueDir - currPos;
        dir.y = 0;

        float distToPoint = dir.magnitude;

        // For example 0.3 units left with slowdownDistance 0.6 halves the speed.
        float slowdown = Mathf.Clamp01(distToPoint / slowdownDistance);
        if (_currWayPointIndex == (_foundPath.vectorPath.Count - 1) && distToPoint <= this.endReachedDistance)
        {
            if (_isMoveAlongPath)
            {
                ResetPathFinding();
                if (IsOwnedByLocalPC())
                {
                    Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, false);
                }
            }
            return Vector3.zero;
        }
        
        Vector3 forward = transform.forward;

        float dot = Vector3.Dot(dir.normalized, forward);
        // Facing away still gives at least minMoveScale of speed, never reverse movement.
        float forwardSpeed = _moveSpeed * Mathf.Max(dot, minMoveScale) * slowdown;

        if (Time.deltaTime > 0)
        {
            forwardSpeed = Mathf.Clamp(forwardSpeed, 0, distToPoint / (Time.deltaTime * 2));
        }

        return forward * forwardSpeed;
    }

    /// <summary>
    /// Clears every path-following field together so UpdateChaseThruPath and UpdatePathFinding
    /// start fresh.
    /// </summary>
    private void ResetPathFinding()
    {
        _foundPath = null;
        _currWayPointIndex = -1;
        _currPathFindingAccum = 0f;
        _isMoveAlongPath = false;
    }

    /// <summary>
    /// The end position arrives while an action may still be playing; the coroutine waits until hit
    /// and attack states end, then Update walks the mob to the position in
    /// AckEnemy_SyncAfterAction.
    /// </summary>
    public void SetActionEndSyncPos(Vector3 syncVec)
    {
        StopCoroutine("Process_ActionEndSync");
        StartCoroutine("Process_ActionEndSync", syncVec);
    }

    private IEnumerator Process_ActionEndSync(Vector3 targetPos)
    {
        while (IsHitState() || IsAttackState())
        {
            yield return null;
        }

        aiState = AIState.AckEnemy_SyncAfterAction;
        _syncPos = targetPos;
    }

    private void updateMoveSync(float moveDelta)
    {
        if (!JDConfig.Instance.IsServerControl())
        {
            return;
        }

        // Throttled to every sixth frame and only from the owning client.
        if ((Time.frameCount % 6) == 0 && IsOwnedByLocalPC())
        {
            Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, false);
        }
    }

    /// <summary>
    /// Per-frame AI. Nothing runs while paused, dead, pushed or warping. It walks to a sync
    /// position when ordered, otherwise refreshes the target direction with flanking, turns in the
    /// allowed states, and while chasing follows a path, moves directly or stops in range, and in
    /// local mode makes decisions at the decision interval.
    /// </summary>
    private void Update()
    {
        if (Time.timeScale < 0.01f)
        {
            return;
        }

        if (eCharState.e_Dead == _charState || _isPushedByHit || aiContext._isWarping)
        {
            return;
        }

        UpdateSkillBuffStates();

        if (_isLastAttackBlocked)
        {
            _currAttackBlockTime += Time.deltaTime;
        }

        if (AIState.AckEnemy_Chase_Run == aiState || AIState.AckEnemy_Attack == aiState)
        {
            if (null == _mainTarget)
            {
                LostTarget();
                return;
            }
        }

        if (aiState == AIState.AckEnemy_SyncAfterAction)
        {
            _mainTargetDir = _syncPos - transform.position;
            _mainTargetDir.y = 0f;
            // Moves until within one unit of the sync position, then returns to idle.
            if (_mainTargetDir.sqrMagnitude > 1f)
            {
                if (!aiContext._doNotFaceMainTarget)
                {
                    transform.rotation = Quaternion.LookRotation(_mainTargetDir);
                }

                bool isDashMove = false;
                if (null != aiContext._dashMoveAnim)
                {
                    float sqrDashDist = aiContext._dashMinDistToTarget * aiContext._dashMinDistToTarget;
                    if (_mainTargetDir.sqrMagnitude > sqrDashDist)
                    {
                        isDashMove = true;
                    }
                }
                aiContext._isDashMove = isDashMove;
                string chaseAnimName = isDashMove ? aiContext._dashMoveAnim.name : _animContext.runAnim.name;
                float moveSpeed = isDashMove ? aiContext._dashMoveSpeed : _animContext.runSpeed;
                _moveSpeed = MoveSpeedFactor * moveSpeed;
                float moveDist = _moveSpeed * Time.deltaTime;

                if (GetComponent<Animation>()[chaseAnimName].weight < Mathf.Epsilon)
                {
                    GetComponent<Animation>()[chaseAnimName].speed = _animContext.runAnimPlayRate * MoveSpeedFactor;
                    GetComponent<Animation>().CrossFade(chaseAnimName, 0.15f, PlayMode.StopAll);
                }
                UpdateMove(moveDist);
                return;
            }
            else
            {
                GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f);
                aiState = AIState.Idle;
            }
        }

        bool chaseWithFlanking = (aiState == AIState.AckEnemy_Chase_Run);
        if (null != _mainTarget && aiState != AIState.AckEnemy_Hit)
        {
            _mainTargetDir = _mainTarget.transform.position - transform.position;
            _mainTargetDir.y = 0f;

            // set forcely chase offset when status is chase
            if (chaseWithFlanking)
            {
                Vector3 mainTargetDirBias = Vector3.zero;
                // Holds the plain distance to the target, not its square.
                float sqrMagDist = _mainTargetDir.magnitude;

                // bias only far from target
                if (!aiContext._isDashMove && sqrMagDist > _minDistToTarget + 1.0f)
                {
                    float scale = (_chaseDirBiasIdx > 2) ? 1.3f : 1f;

                    if (_chaseDirBiasIdx == 1 || _chaseDirBiasIdx == 3)
                    {
                        // The two cross products give opposite perpendiculars, so indices 1 and 3
                        // flank one side and 2 and 4 the other.
                        mainTargetDirBias = scale * Vector3.Cross(_mainTargetDir, Vector3.up).normalized;
                    }
                    else if (_chaseDirBiasIdx == 2 || _chaseDirBiasIdx == 4)
                    {
                        mainTargetDirBias = scale * Vector3.Cross(Vector3.up, _mainTargetDir).normalized;
                    }

                    mainTargetDirBias.y = 0;
                }

                float biasApplyScale = (sqrMagDist < _minDistToTarget + 3.0f) ? 0.7f : 1.0f;
                // Lateral offset is 0.7 or 1 times min(distance, engagement distance) times the
                // bias: with engagement 1.2, distance 6 and index 3 the offset is 1.3 × 1.2 = 1.56
                // units.
                _mainTargetDir += biasApplyScale * Mathf.Min(sqrMagDist, _minDistToTarget) * mainTargetDirBias;
            }

            if (_mainTargetDir.sqrMagnitude > Mathf.Epsilon)
            {
                bool bMobRotation = false;
                if (aiState == AIState.AckEnemy_Attack)
                {
                    if (_allowRotationWhenAttack)
                    {
                        bMobRotation = true;
                    }
                }
                else if (IsCancelableState() || aiState == AIState.AckEnemy_IdleAfterAttack)
                {
                    bMobRotation = true;
                }

                float rotationThreshold = _animContext.rotateSpeed * Time.deltaTime;
                if (bMobRotation && !aiContext._doNotFaceMainTarget)
                {                    
                    if (rotationThreshold > 0.0001f)
                    {
                        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(_mainTargetDir), _animContext.rotateSpeed * Time.deltaTime);
                    }
                }
                else if (bMobRotation && null != aiContext._customFaceMainTargetBone)
                {
                    aiContext._customFaceMainTargetBone.rotation = Quaternion.RotateTowards(aiContext._customFaceMainTargetBone.rotation, Quaternion.LookRotation(_mainTargetDir) * Quaternion.FromToRotation(Vector3.forward, aiContext._customFaceMainTargetBoneForward), _animContext.rotateSpeed * Time.deltaTime);
                }
            }
        }

        if (chaseWithFlanking && !aiContext._isDashToMoveBlending)
        {
            float moveSpeed = aiContext._isDashMove ? aiContext._dashMoveSpeed : _animContext.runSpeed;
            // Speed eases toward the run or dash speed by speedSmoothing, instead of jumping.
            _moveSpeed = Mathf.Lerp(_moveSpeed, MoveSpeedFactor * moveSpeed, _animContext.speedSmoothing * Time.deltaTime);

            // Path following takes over movement for this frame when a path is active.
            if (UpdateChaseThruPath())
            {
                return;
            }

            if (_mainTargetDir.sqrMagnitude < _minDistToTarget * _minDistToTarget)
            {
                float idleBlendTime = 0.1f;
                if (_isRunningInChaseState)
                {
                    GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, idleBlendTime, PlayMode.StopAll);
                    _moveSpeed = 0f;
                    _isRunningInChaseState = false;
                }
            }

            if (!JDConfig.Instance.IsServerControl())
            {
                // After a blocked attack, decisions come a hundred times as often: an interval of
                // 2 becomes 0.02 seconds.
                float decisionInterval = (_isLastAttackBlocked) ? 0.01f * aiContext.decisionInterval : aiContext.decisionInterval;
                if (Time.time - _lastDecisionTime >= decisionInterval)
                {
                    _lastDecisionTime = Time.time;
                    // do either attack or move decision
                    if (DoWarpMove())
                    {
                        _isRunningInChaseState = false;
                    }
                    else if (DoMeleeAttack())
                    {
                        _isRunningInChaseState = false;
                    }
                    else if (DoRangeAttack())
                    {
                        _isRunningInChaseState = false;
                    }
                }
            }

            if (_isRunningInChaseState && _moveSpeed > 0.01f)
            {
                float moveDelta = _moveSpeed * Time.deltaTime;
                UpdateMove(moveDelta);
                string chaseAnimName = aiContext._isDashMove ? aiContext._dashMoveAnim.name : _animContext.runAnim.name;
                if (GetComponent<Animation>()[chaseAnimName].weight < Mathf.Epsilon)
                {
                    GetComponent<Animation>().CrossFade(chaseAnimName, 0.1f, PlayMode.StopAll);
                }
            }
        }
        else
        {
            // Leaving chase drops path following.
            _isMoveAlongPath = false;
        }
    }

    /// <summary>
    /// After the blend time, ends pelvis easing only if the mob is chasing again; otherwise the
    /// flag stays set.
    /// </summary>
    private IEnumerator Process_RootMotionEasingOut(float blendTime)
    {
        if (blendTime > 0f)
        {
            yield return new WaitForSeconds(blendTime);
        }

        if (AIState.AckEnemy_Chase_Run == aiState)
        {
            _isEasingOutRootMotion = false;
        }
    }

    /// <summary>
    /// Moves straight ahead when there is floor under the next step and no obstacle within the step
    /// plus the collider's z extent. Otherwise it side-steps (forced when the floor is missing) and
    /// asks for a path.
    /// </summary>
    private void UpdateMove(float moveDelta)
    {
        RaycastHit hit1;
        RaycastHit hit2;
        bool r1 = GetFloor(this.transform.position + (this.transform.forward * moveDelta), out hit2);
        if (r1)
        {
            if (!Physics.Raycast(transform.position + (Vector3.up * 0.1f), transform.forward, out hit1, moveDelta + transform.GetComponent<Collider>().bounds.extents.z, TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask))
            {
                if (!_isApplyingMoveRootMotion)
                {
                    transform.Translate(moveDelta * Vector3.forward);
                }
                updateMoveSync(moveDelta);
                return;
            }
        }

        CheckSideStep(moveDelta, !r1);
        UpdatePathFinding();
    }

    /// <summary>
    /// Releases the claim taken in OnPathComplete so the path can return to the pathfinding pool.
    /// </summary>
    public void OnDisable()
    {
        if (_foundPath != null)
		{
			_foundPath.Release(this);
		}
        _foundPath = null;
    }

    public void OnPathComplete(Path p)
    {
        // Claim and Release pair up for the pathfinding library's path pooling: an error path is
        // released at once, and a new path releases the one it replaces.
        p.Claim(this);
        if (p.error)
        {
            _foundPath = null;
            _currWayPointIndex = -1;
            p.Release(this);
        }
        else
        {
            if (_foundPath != null)
			{
				_foundPath.Release(this);
			}
            _foundPath = p;

            // A path with points starts following from its first waypoint and reports the first
            // segment to the server when owned.
            if (_foundPath.vectorPath.Count > 0)
            {
                if (IsOwnedByLocalPC())
                {
                    Network.Instance.SendMoveReq(transform.position, _foundPath.vectorPath[0], _moveSpeed, GetObjectId());
                }

                _isMoveAlongPath = true;
                _currWayPointIndex = 0;
            }
        }
    }

    /// <summary>
    /// Called back by the AI manager after RequestPathFinding. It clears the pending flag and
    /// throttle timer before asking the Seeker for a path to the target.
    /// </summary>
    public void ProcessPathFinding()
    {
        _isReqPathFinding = false;
        _currPathFindingAccum = 0f;

        if (null != _mainTarget && null != AstarPath.active)
        {
            _pathFinderLogic.StartPath(transform.position, _mainTarget.transform.position, OnPathComplete);
        }
    }

    /// <summary>
    /// Requests a path at most once per 0.2 seconds of blocked movement and never while a request
    /// is pending.
    /// </summary>
    private void UpdatePathFinding()
    {
        _currPathFindingAccum += Time.deltaTime;
        if (null == _pathFinderLogic || _currPathFindingAccum < _pathFindingThreshold || _isReqPathFinding)
        {
            return;
        }

        TorchAIManager_Single.Instance.RequestPathFinding(GetObjectId());
        _isReqPathFinding = true;
    }

    /// <summary>
    /// Moves in local space, then, unless ringing out or exploding, casts along the flat movement
    /// from the previous position. On a hit the mob is placed the collider's z extent plus 0.3
    /// short of it; with extent 0.5 and a hit 2 units away, it ends 1.2 units along.
    /// </summary>
    private void MoveWithCollisionCheck(Vector3 movement)
    {
        transform.Translate(movement, Space.Self);

        if (!_isWaitForRingOut && !_isBigExplosionDeath)
        {
            Vector3 deltaDir = transform.position - _prevPos;
            deltaDir.y = 0f;
            float moveDelta = deltaDir.magnitude;
            deltaDir.Normalize();
            RaycastHit hit;
            if (Physics.Raycast(_prevPos, deltaDir, out hit, moveDelta + transform.GetComponent<Collider>().bounds.extents.z, TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask))
            {
                Vector3 confirmPos = hit.point;
                confirmPos.y = transform.position.y;
                transform.position = confirmPos - ((transform.GetComponent<Collider>().bounds.extents.z + 0.3f) * deltaDir);
            }
        }
    }

    /// <summary>
    /// Computes this frame's root motion and, when a target exists and motion is not forced,
    /// applies it only if the mob would still be outside both colliders' extents and the target
    /// stays ahead. This keeps attacks from carrying the mob through its target. Pelvis rotation is
    /// added separately when asked.
    /// </summary>
    private void ApplyRootMotion(bool forceApplyRootMotion, bool applyPelvisRotation = false)
    {
        _rootMotionComputer.ComputeRootMotion();
        Vector3 rootMotion = _rootMotionComputer.deltaPosition;

        if (null != _mainTarget && !forceApplyRootMotion)
        {
            TorchCharacterController mainTargetController = _mainTarget.GetComponent<TorchCharacterController>();
            Vector3 afterRootMotionPos = _mainTarget.position - (transform.position + (transform.rotation * rootMotion));
            afterRootMotionPos.y = 0f;

            // apply root motion with strait to target point
            float distConsiderMargin = _mainTarget.GetComponent<Collider>().bounds.extents.z + this.GetComponent<Collider>().bounds.extents.z;
            if (afterRootMotionPos.sqrMagnitude >= distConsiderMargin * distConsiderMargin && Vector3.Dot(transform.forward, afterRootMotionPos) > 0f)
            {
                MoveWithCollisionCheck(rootMotion);
            }
        }
        else
        {
            MoveWithCollisionCheck(rootMotion);
        }

        // update only rotation from
        if (applyPelvisRotation)
        {
            transform.localRotation = transform.localRotation * _rootMotionComputer.deltaRotation;
        }
    }

    /// <summary>
    /// Runs after animation so root motion reflects this frame's pose. It applies root motion or
    /// eases the pelvis back to centre, checks ring-out, snaps to the floor while moving, pushed,
    /// root-moving or in a ground-checking spawn state, and refreshes the shadow color.
    /// </summary>
    private void LateUpdate()
    {
        if (aiContext._isWarping)
        {
            return;
        }

        bool isApplyingRootMotion = false;

        if (_applyRootMotion || _isApplyingMoveRootMotion)
        {
            if (null != _rootMotionComputer)
            {
                isApplyingRootMotion = true;
                bool forceApplyRootMotion = true;
                bool applyPelvisRotation = false;

                if (aiState == AIState.AckEnemy_Attack)
                {
                    forceApplyRootMotion = _currAttackContext.forceApplyRootMotion;
                    applyPelvisRotation = _currAttackContext.applyRotationFromRootMotion;
                }
                else if (AIState.Spawning == aiState)
                {
                    applyPelvisRotation = true;
                }

                ApplyRootMotion(forceApplyRootMotion, applyPelvisRotation);
            }
        }
        else if (null != _rootMotionComputer && _isEasingOutRootMotion)
        {
            // Zeroing the pelvis x and z removes leftover animated offset after root motion ends.
            Vector3 pelvisLocPos = _rootMotionComputer.pelvis.localPosition;
            pelvisLocPos.x = 0.0f;
            pelvisLocPos.z = 0.0f;
            _rootMotionComputer.pelvis.localPosition = pelvisLocPos;
            if (aiState == AIState.AckEnemy_IdleAfterAttack)
            {
                if (_currAttackContext.applyRotationFromRootMotion)
                {
                    _rootMotionComputer.ComputeRootMotion();
                }
            }
        }

        if (Time.timeScale < 0.01f)
        {
            return;
        }
        
        UpdateRingOutState();

        bool synchronizeToForceGround = (AIState.AckEnemy_Chase_Run == aiState || _isPushedByHit || isApplyingRootMotion);
        bool checkGroundOnSpawnState = false;
        if (AIState.Spawning == aiState && -1 != aiContext._currSpawnType)
        {
            SpawnType spawnType = aiContext._spawnTypes[aiContext._currSpawnType];
            if (spawnType._currStateIndex >= 0 && spawnType._currStateIndex < spawnType._states.Length)
            {
                checkGroundOnSpawnState = spawnType._states[spawnType._currStateIndex]._checkGroundCollision;
            }
        }

        if ((synchronizeToForceGround || checkGroundOnSpawnState) && !_isWaitForRingOut)
        {
            RaycastHit hit;
            if (GetFloor(out hit))
            {
                _floorConfirmationPos.x = transform.position.x;
                _floorConfirmationPos.y = hit.point.y;
                _floorConfirmationPos.z = transform.position.z;
                transform.position = _floorConfirmationPos;
                _prevPos = _floorConfirmationPos;
            }
            else
            {
                // No floor under the mob: it goes back to its last grounded position and stops
                // path following.
                transform.position = _prevPos;
                _isMoveAlongPath = false;
                
                if (_charState != eCharState.e_Dead && aiState != AIState.Spawning && this.gameObject.activeSelf)
                {
                    if (!GetFloor(out hit))
                    {
                        // The counter is reset only in frames without ground snapping, so
                        // floorless frames add up while snapping continues; after more than 10,
                        // local mobs die.
                        ring_out_check_count++;
                        if (ring_out_check_count > 10)
                        {
                            if (!JDConfig.Instance.IsServerControl())
                            {
                                Kill(_currAttacker, transform.position);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            ring_out_check_count = 0;
        }
        
        if (AIState.Spawning == aiState || (AIState.AckEnemy_Chase_Run == aiState && _moveSpeed > 0f) || _isPushedByHit || isApplyingRootMotion)
        {
            UpdateCharShadowColor();
        }
    }

    /// <summary>
    /// Server-controlled mobs only hold the ring-out rotation. Local Normal and Chief mobs that are
    /// pushed or knocked down cast 1.5 units backwards from half a unit up; hitting the ring-out
    /// layer starts a ring-out death.
    /// </summary>
    private void UpdateRingOutState()
    {
        if (JDConfig.Instance.IsServerControl())
        {
            if (_isWaitForRingOut)
            {
                transform.rotation = _ringOutRot;
            }
        }
        else
        {
            bool checkRingOut = ((int)aiGrade < 2) && (_isPushedByHit || _charState == eCharState.e_Hit_Knockdowned);
            RaycastHit hit;
            if (!_isWaitForRingOut && checkRingOut && Physics.Raycast(transform.position + (0.5f * Vector3.up), -transform.forward, out hit, 1.5f, TorchCharacterController.bgRingOutCollisionLayerMask))
            {
                _isWaitForRingOut = true;
                Kill(_currAttacker, transform.position);
            }
        }
    }

    /// <summary>
    /// Returns 0 when there is no target or the target has no character controller.
    /// </summary>
    public uint GetTargetObjectId()
    {
        if (null != _mainTarget)
        {
            TorchCharacterController targetController = _mainTarget.GetComponent<TorchCharacterController>();
            if (null != targetController)
            {
                return targetController.GetObjectId();
            }
        }
        return 0;
    }

    private void ResetAIHitState()
    {
        _applyRootMotion = false;
        _knockdownStandUp = false;
    }

    /// <summary>
    /// With forceIdle, whichever hit, attack or move state is active is stopped with its reset
    /// before the base moves the mob, and idle starts afterwards. Without it only the position
    /// changes.
    /// </summary>
    public override void SetPositionForcely(Vector3 pos, bool forceIdle = true, bool applyVillageAnim = false)
    {
        if (forceIdle)
        {
            if (IsHitState())
            {
                StopCoroutine("Process_AIStateHit");
                ResetAIHitState();
            }
            else if (IsAttackState())
            {
                StopCoroutine("Process_AIStateAttack");
                ResetAIAttackState();
            }
            else if (IsMovingState())
            {
                StopCoroutine("Process_AIStateChase");
                _moveSpeed = 0f;
            }
        }

        base.SetPositionForcely(pos, forceIdle, false);

        if (forceIdle)
        {
            StartCoroutine("Process_AIStateIdle");
        }
    }

    /// <summary>
    /// Clears the target and returns to idle, stopping chase, attack and hit with their resets.
    /// </summary>
    public void LostTarget()
    {
        _mainTarget = null;
        StopCoroutine("Process_AIStateChase");
        StopCoroutine("Process_AIStateAttack");
        ResetAIAttackState();
        StopCoroutine("Process_AIStateHit");
        ResetAIHitState();
        StartCoroutine("Process_AIStateIdle");
    }

    /// <summary>
    /// Phases only move forward: with current phase 1, index 1 is ignored and index 2 starts a
    /// transition. The index is set before the coroutine starts, so skill filtering sees the new
    /// phase at once.
    /// </summary>
    public void StartPhaseTransit(int phaseIndex, float customPhaseDuration = -1f)
    {
        if (aiContext._currPhaseIndex >= phaseIndex)
        {
            return;
        }

        aiContext._currPhaseIndex = phaseIndex;

        StopCoroutine("Process_AIPhaseTrans");
        StartCoroutine("Process_AIPhaseTrans", customPhaseDuration);
    }

    public void SyncPhaseTrans(int phaseIndex)
    {
        if (aiContext._currPhaseIndex >= phaseIndex)
        {
            return;
        }
    }

    /// <summary>
    /// Stops other states, then swaps idle and run clips to the phase's for the rest of the mob's
    /// life. The transition clip plays on layer 1 with no blend, for the custom duration or the
    /// clip length minus 0.06 seconds, ending early when _transEndPhaseIndex catches up. After a
    /// 0.06-second blend, idle restarts.
    /// </summary>
    private IEnumerator Process_AIPhaseTrans(float customPhaseDuration)
    {
        StopCoroutine("Process_AIStateIdle");
        StopCoroutine("Process_AIStateChase");
        StopCoroutine("Process_AIStateAttack");
        ResetAIAttackState();
        StopCoroutine("Process_AIStateHit");
        ResetAIHitState();

        aiState = AIState.PhaseTrans;
        PhaseTransContext ctx = aiContext.phaseContexts_[aiContext._currPhaseIndex];
        _animContext.idleAnim = ctx._phaseIdleAnim;
        _animContext.runAnim = ctx._phaseMoveAnim;
        _animContext.idleAnim.wrapMode = WrapMode.Loop;
        _animContext.runAnim.wrapMode = WrapMode.Loop;

        if (null != _aiStrategy)
        {
            _aiStrategy.StartPhaseTrans(ctx);
        }

        if (null != ctx._phaseTransAnim)
        {
            _applyRootMotion = ctx._phaseTransAnimIsRootMotion;
            GetComponent<Animation>()[ctx._phaseTransAnim.name].layer = 1;
            GetComponent<Animation>().CrossFade(ctx._phaseTransAnim.name, 0f, PlayMode.StopAll);
            float blendOutTime = 0.06f;

            if (customPhaseDuration > 0)
            {
                yield return new WaitForSeconds(customPhaseDuration);
            }
            else
            {
                float accumTime = 0f;
                while (accumTime < ctx._phaseTransAnim.length - blendOutTime)
                {
                    if (aiContext._transEndPhaseIndex >= aiContext._currPhaseIndex)
                    {
                        break;
                    }
                    accumTime += Time.deltaTime;
                    yield return null;
                }
            }

            if (null != _aiStrategy)
            {
                _aiStrategy.EndPhaseTrans();
            }
            GetComponent<Animation>()[_animContext.idleAnim.name].time = 0f;
            GetComponent<Animation>()[ctx._phaseTransAnim.name].layer = 0;
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, blendOutTime, PlayMode.StopAll);
            if (blendOutTime > 0)
            {
                yield return new WaitForSeconds(blendOutTime);
            }
            _applyRootMotion = false;
        }

        StartCoroutine("Process_AIStateIdle");
    }

    /// <summary>
    /// Keeps the dash clip's speed in step with the run play rate when the move speed factor
    /// changes.
    /// </summary>
    public override void UpdateMoveSpeedAnim()
    {
        base.UpdateMoveSpeedAnim();

        if (null != aiContext._dashMoveAnim)
        {
            GetComponent<Animation>()[aiContext._dashMoveAnim.name].time = 0f;
            GetComponent<Animation>()[aiContext._dashMoveAnim.name].speed = _animContext.runAnimPlayRate * MoveSpeedFactor;
        }
    }

    /// <summary>
    /// A warping mob cannot be targeted.
    /// </summary>
    public bool IsOutOfTargeting()
    {
        return aiContext._isWarping;
    }

    /// <summary>
    /// Enchanted mobs use the enchant HP bar; other mobs use the normal one.
    /// </summary>
    public void ShowHPBar()
    {
        if (aiContext._currEnchantType == 0)
        {
            _uiController.ShowMobHP(transform);
        }
        else
        {
            _uiController.ShowEnchantMobHP(transform);
        }
    }

    public void HideHPBar()
    {
        if (null == _uiController)
        {
            // 용병 재추가시 삭제시점이 불명확하여(!) wait 동안 로컬에 여전히 존재하는 몬스터쪽 Hide폰트에서 폭파할 수 있음
            return;
        }

        // The enchant bar is addressed by object id, while the normal bar is addressed by
        // transform.
        if (aiContext._currEnchantType == 0)
        {
            _uiController.HideMobHP(transform);
        }
        else
        {
            _uiController.HideEnchantMobHP(GetObjectId());
        }
    }

    /// <summary>
    /// When true, both the spawn trigger's flocking check and the manager's flocking approval are
    /// skipped.
    /// </summary>
    public bool IgnoreFlockingAttack
    {
        get;
        set;
    }

    /// <summary>
    /// Scales by 1 + rate, clamps at zero and rounds: 100 with -0.1 gives 90.
    /// </summary>
    private int calcAdjustDamage(int damage, float rate, int lvdt)
    {
        float dmg_f = damage * (1f + rate);
        if (dmg_f < 0f)
        {
            dmg_f = 0f;
        }
        int dmg = (int)(dmg_f + 0.5f);
        return dmg;
    }

    /// <summary>
    /// lvdt is mob level minus PC level. A gap of 2 or more lowers damage by 10% per level beyond
    /// one, capped at 6: gap 2 gives 90%, gap 6 or more gives 50%. Gaps of 0 and 1 leave it
    /// unchanged, -1 gives 115%, -2 gives 130% and lower gives 150%.
    /// </summary>
    private int calcAdjustDamageByPcLevel(int damage)
    {
        // 몹레벨 = pc레벨 + 2이하              데미지 100% (상쇄가 2보다 크지 않으므로 데미지 상쇄 없음)
        int lvdt = this.Level - (int)PridaRix.JDGameData.Level;
        if (lvdt >= 2)
        {
            return calcAdjustDamage(damage, -0.1f * (Mathf.Min(lvdt, 6) - 1), lvdt);
        }

        // 몹레벨 = pc레벨 ~ pc레벨 + 1         데미지 100% (lvdt 값이 2이상에서 시작하므로 lvdt=1에서 데미지 증감으로 잡지 말것)
        if (0 <= lvdt && lvdt <= 1)
        {
            return damage;
        }

        // 몹레벨 = pc레벨 - 1                  데미지  85%
        if (lvdt == -1)
        {
            return calcAdjustDamage(damage, +0.15f, lvdt);
        }

        // 몹레벨 = pc레벨 - 2                  데미지  70%
        if (lvdt == -2)
        {
            return calcAdjustDamage(damage, +0.30f, lvdt);
        }

        // 몹레벨 = pc레벨 - 3 이상             데미지  50%
        return calcAdjustDamage(damage, +0.50f, lvdt);
    }

    #region AI pathfinding

    public Transform _currTarget
    {
        get
        {
            return currTarget;
        }
        set
        {
            currTarget = value;
        }
    }

    public bool IsLocalPC()
    {
        return false;
    }

    public void ResetCurrTarget()
    {
    }

    /// <summary>
    /// Squared distance on the ground plane, ignoring height, as used for waypoint picking.
    /// </summary>
    protected float XZSqrMagnitude(Vector3 a, Vector3 b)
    {
        float dx = b.x - a.x;
        float dz = b.z - a.z;
        return dx * dx + dz * dz;
    }

    /// <summary>
    /// Flattens the segment to the agent's height, finds the closest point on it, and looks ahead
    /// along it by forwardLook minus the distance off the segment. For a = (0,0,0), b = (10,0,0), p
    /// = (2,0,0.5) and forwardLook 1: closest factor 0.2, look-ahead 0.5 adds 0.05, giving
    /// (2.5,0,0).
    /// </summary>
    protected Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
    {
        a.y = p.y;
        b.y = p.y;

        float magn = (a - b).magnitude;
        // A zero-length segment returns its start point, which avoids dividing by zero.
        if (magn == 0)
        {
            return a;
        }

        float closest01 = Mathf.Clamp01(VectorMath.ClosestPointOnLineFactor(a, b, p));
        Vector3 closest = (b - a) * closest01 + a;
        float distance = (closest - p).magnitude;

        float lookAhead = Mathf.Clamp(forwardLook - distance, 0, forwardLook);
        float t = lookAhead / magn;
        t = Mathf.Clamp(t + closest01, 0, 1);

        return (b - a) * t + a;
    }
    #endregion
}
