/*
 * Replays a remote player character on this client from network input instead of local controls.
 * Casts, skill ends, move targets and damage notices arrive through Skill_Simulated,
 * SkillEnd_Simulated, MoveChar_Simulated and the public damage queues. Update and LateUpdate tick
 * cooldowns, the buff ball, movement toward _moveDestPos, root motion, wall and floor checks and
 * mana regeneration. Coroutines started by name run the timed animation sequences for attacks,
 * moves, hits and death, all sharing _charState, _selectedSkillIndex and the combo indexes, so a
 * coroutine that starts resets the others through StopAttackCoroutine, ResetSkillAttackState or
 * ResetPCHitState. Locally detected hits enter through ProcessHit_Local, which may send a hit
 * request, and server results enter through ProcessHit_Simulated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PridaRix;
using obritia;
using obritia.Game;
using obritia.Common;
using obritia.Client;
using ItemData = TorchItemDef.ItemData;
using DamageType = TorchCharacterController.DamageType;
using DebuffType = TorchCharacterController.DebuffType;


using ChargeSkillType = TorchPCSkillMgr.ChargeSkillType;
using SkillCategory = TorchPCSkillMgr.SkillCategory;
using SkillPurpose = TorchPCSkillMgr.SkillPurpose;
using MeleeHitDetectMethod = TorchPCSkillMgr.MeleeHitDetectMethod;
using WeaponUseCase = TorchPCSkillMgr.WeaponUseCase;
using ComboData = TorchPCSkillMgr.ComboData;
using HitDetectContext = TorchPCSkillMgr.HitDetectContext;
using ProjectileComboData = TorchPCSkillMgr.ProjectileComboData;

/// <summary>
/// Unity adds an AudioSource to the GameObject whenever this component is attached, so the
/// component never exists without one.
/// </summary>
[RequireComponent (typeof(AudioSource))]
public class TorchPCSimulatedController : TorchCharacterController
{
    /// <summary>
    /// Sizes _currMeleeVictims and caps how many characters a single melee hit-detect window can
    /// damage; an eleventh valid target found in the same window is skipped.
    /// </summary>
    private const int MAX_TARGET_COUNT = 10;
    /// <summary>
    /// Number of slots in _currDamageSyncProjectiles; RegisterDamageSyncProjectile drops a
    /// registration when all ten slots are already taken.
    /// </summary>
    private const int MAX_DAMAGE_SYNC_PROJECTILE_COUNT = 10;

    /// <summary>
    /// Compared with _levelData.SkillGroup to tell ultimate skills apart: their preloads ignore the
    /// pool limit, in PVP they need the matching buff ball, and casting one removes that buff ball.
    /// </summary>
    private const int ULTIMATE_SKILL_GROUPINDEX = 4;

    /// <summary>
    /// Upper bound, in seconds, on how long a PVP skill coroutine waits for a knockdown before
    /// forcing the hit state off; at 0 the wait loop ends on its first check and the hit is reset
    /// at once.
    /// </summary>
    private const float MAX_HIT_KNOCKDOWN_WAIT_TIME = 0.0f;
    #region [serializable public att]
    /// <summary>
    /// Full record handed to Init; skills, items and language are read from it later, and
    /// ChangeParts and UnequipParts edit its item list in place.
    /// </summary>
    public CharacterTotalInfo _info;
    /// <summary>
    /// Built in Init. MoveSpeedFactor copes with it being null, but CalcMpRegen and
    /// GetAttackSpeedRate read it directly, so they need Init to have run first.
    /// </summary>
    public CharStatBuilder CharStat;
    #endregion [serializable public att]

    #region [move speed-related]
    /// <summary>
    /// Speed for the current frame, recomputed as MoveSpeedFactor times runSpeed while moving and
    /// zeroed while attacking, idle or dead.
    /// </summary>
    private float _moveSpeed;
    /// <summary>
    /// Flat unit vector from the character toward _moveDestPos, rebuilt every movement frame with y
    /// forced to 0.
    /// </summary>
    private Vector3 _targetDirection;
    /// <summary>
    /// Facing that turns gradually toward _targetDirection; while attacking it is reset to the
    /// current forward, so movement afterwards starts without a turn.
    /// </summary>
    private Vector3 _moveDirection = Vector3.zero;
    /// <summary>
    /// Latest destination received from the network. ClearPosSync sets it to the current position,
    /// which NeedPosSync then reads as nothing pending.
    /// </summary>
    private Vector3 _moveDestPos = Vector3.zero;
    /// <summary>
    /// PlayCinematicAnim sets this and Start clears it; while it is true, Update, LateUpdate,
    /// moves, casts, skill ends, hits and forced repositioning are all ignored.
    /// </summary>
    private bool _doNotUpdate;
    /// <summary>
    /// Extra yaw in degrees per second, applied in LateUpdate during attacks whose skill has a
    /// positive _maxRotationSpeed; set through SetRotYSpeed and cleared by ResetSkillAttackState.
    /// </summary>
    private float _rotYSpeed;

    /// <summary>
    /// Base factor scaled by the character's move-speed stat, treated as 1 before stats exist. For
    /// example 1.0 × 0.8 gives 0.8; a negative product clamps to 0 so the character stops rather
    /// than running backward.
    /// </summary>
    public override float MoveSpeedFactor {
        get {
            float speedRate = base.MoveSpeedFactor * (CharStat == null ? 1.0f : CharStat.MoveSpeedRate);
            if (speedRate < 0.0f) {
                speedRate = 0.0f;
            }
            return speedRate;
        }
    }
    #endregion [move speed-related]

    #region [skill-related]
    public List<TorchPCSkillMgr.Skill> _listSkills;
    /// <summary>
    /// Per-character copy of the class skill table keyed by skill index, filled with levels, costs,
    /// buffs and debuffs by InitSkillList. Most reads use the indexer directly, so an index missing
    /// from the table throws.
    /// </summary>
    public Dictionary<int /*skill index*/, TorchPCSkillMgr.Skill> _skillList;
    /// <summary>
    /// Skill currently or most recently played; -1 means none. ResetSkillAttackState does not set
    /// it back to -1, so after an attack it still names the last skill.
    /// </summary>
    private int _selectedSkillIndex = -1;
    private Vector3 _projSkillTargetPos = Vector3.zero;

    private bool _isBlendOutProjectileAttack = false;

    /// <summary>
    /// True from the start of a melee combo's hit-detect loop until that loop ends or the attack is
    /// reset; IsStartedPreMeleeHitDetect reports it.
    /// </summary>
    protected bool _isPreMeleeHitDetect;

    #region [skill-anim related]
    /// <summary>
    /// Combo being played within the melee skill; -1 when no melee combo is active, which several
    /// handlers check before indexing the combo array.
    /// </summary>
    private int _currMeleeComboIndex = -1;
    /// <summary>
    /// Combo being played within a projectile combo skill; -1 after a forced reset.
    /// </summary>
    private int _currProjectileComboIndex = -1;

    /// <summary>
    /// Cleared after each hit-detect window, so the same character takes damage at most once per
    /// window but can be hit again in the next one.
    /// </summary>
    private Transform[] _currMeleeVictims = new Transform[MAX_TARGET_COUNT];             // hit detect 밖에서도 hit 효과가 필요한 경우를 처리하기 위해 추가
    /// <summary>
    /// Projectiles registered through RegisterDamageSyncProjectile; a projectile damage notice is
    /// held back while a registered projectile with the same skill and combo is present.
    /// </summary>
    private ProjectileBase[] _currDamageSyncProjectiles = new ProjectileBase[MAX_DAMAGE_SYNC_PROJECTILE_COUNT];
    /// <summary>
    /// Scratch list filled by the overlap queries of the current hit-detect window; cleared before
    /// each query.
    /// </summary>
    private List<Transform> _currHitDetects = new List<Transform>();
    /// <summary>
    /// Holds only the latest spawned projectile (cleared before each add); ResetSkillAttackState
    /// returns it to the pool when the skill asks for that.
    /// </summary>
    private List<Transform> _currProjectiles = new List<Transform>();
    #endregion [skill-anim related]
    #endregion [skill-related]

    #region [damage processing-related]
    public int _level;
    #endregion [damage processing-related]

    #region [etc]
    public Transform _counterBlockEffect;
    public AudioClip _blockSound;
    public AudioClip[] _dieSounds;
    /// <summary>
    /// Unused by this class's regeneration code, which handles mana only.
    /// </summary>
    public float _hpRegenRate = 0.005f;
    /// <summary>
    /// Fraction of max mana regained per second before the stat bonus; see CalcMpRegen.
    /// </summary>
    public float _manaRegenRate = 0.01f;

    public Transform _levelUpEffectPrefab;
    /// <summary>
    /// True while ProcessSkillAttack_Melee runs; Skill_Simulated queues new melee casts instead of
    /// restarting while it is set, and Process_MoveChar_Simulated waits on it.
    /// </summary>
    private bool _isSkillAttackMelee;
    /// <summary>
    /// Projectile counterpart of _isSkillAttackMelee, set for the whole life of
    /// ProcessSkillAttack_Projectile.
    /// </summary>
    private bool _isSkillAttackProjectile;
    /// <summary>
    /// Copied from the current combo; lets a cast with a different skill index interrupt the
    /// running attack instead of being queued.
    /// </summary>
    private bool _isCurrSkillCancelable_ByOtherAttack;

    /// <summary>
    /// Set by Process_PCDeath once the death clip has started; Update checks it each frame it gets
    /// past the dead-reserved check and restarts the death coroutine, and Resurrect clears it.
    /// </summary>
    private bool _isDeadAnimPlayed;
    /// <summary>
    /// Remembers whether the death was a ring-out, so Update can restore _isWaitForRingOut before
    /// restarting the death coroutine.
    /// </summary>
    private bool _isDeadAnimPlayedRingOut;
    /// <summary>
    /// Tracks whether a skill's custom material is on the character, so it can be removed when the
    /// time window ends or the attack is cancelled.
    /// </summary>
    private bool _isCustomMaterialApplied;

    /// <summary>
    /// Live instance of the legend set body effect; ApplyLegendSetItemEffect destroys it before
    /// creating a new one.
    /// </summary>
    private Transform _setItemLegendEffect;

    private Vector3 _comboStartDir = Vector3.zero;

    /// <summary>
    /// Guards PreLoadSkillEffect so the preload runs once; it is set only after every equipped
    /// skill has been walked.
    /// </summary>
    public bool _isPreloadSkillComplete;

    #region [* pvp mode]
    /// <summary>
    /// True only while Process_BuffRage runs; CalcResist_PVP then drops both hit state and
    /// push-back.
    /// </summary>
    protected bool _isRageMode;

    /// <summary>
    /// Buff ball item currently active on this character, or null; replaced by UseItem and cleared
    /// by removeItemAbnormal.
    /// </summary>
    private ItemData _curBuffBall;
    /// <summary>
    /// Seconds the buff ball has been active, starting from the value passed to UseItem; the ball
    /// expires once it passes the duration.
    /// </summary>
    private float _curBuffBallElapsedTime;
    #endregion [* pvp mode]
    #endregion [etc]

    #region [temporary buffer]
    /// <summary>
    /// Pending melee casts. Entry 0 is the one playing; later entries are follow-up combos or new
    /// skills that arrived before it finished.
    /// </summary>
    public List<MeleeSkillContext> _meleeSkillQ = new List<MeleeSkillContext>();
    /// <summary>
    /// Pending projectile casts, same layout as _meleeSkillQ; a charge skill's release arrives here
    /// as a second entry with the same skill index.
    /// </summary>
    public List<ProjectileSkillContext> _projectileSkillQ = new List<ProjectileSkillContext>();
    /// <summary>
    /// Arguments for Process_PCHit, which takes no parameters because it is started by name;
    /// StartHitState fills these fields just before starting it.
    /// </summary>
    private PCHitArg _pcHitArg = new PCHitArg();
    public List<PCHitReqLocalResult> _listHitLocalResult = new List<PCHitReqLocalResult>();
    /// <summary>
    /// Server damage notices for this character's melee attacks, applied by
    /// Process_QueueMeleeDamageNoti as hit-detect windows finish.
    /// </summary>
    public Queue<DamageNoti> _queueDamageNoties_Melee = new Queue<DamageNoti>();
    /// <summary>
    /// Server damage notices for this character's projectiles, applied when the projectile hits
    /// locally or when no registered projectile matches them any more.
    /// </summary>
    public List<DamageNoti> _listDamageNoties_Projectile = new List<DamageNoti>();

    /// <summary>
    /// Scratch list reused by GetAvailableSkillInRange and cleared at the start of each call.
    /// </summary>
    private List<int> _availableSkillIndexes = new List<int>();

    /// <summary>
    /// Total damage each attacker object id has dealt to this character in PVP, summed in ChangeHp
    /// and read in Kill for the kill-steal feedback.
    /// </summary>
    private Dictionary<uint, int /*from local pc*/> _damageMap = new Dictionary<uint, int>();

    private List<ItemData> _tempRemoveAbnormals = new List<ItemData>();
    #endregion [temporary buffer]

    /// <summary>
    /// Percent chance that CalcResist_PVP goes on to evaluate a hit. Random.Range(1, 100) returns 1
    /// to 99, so at 50 the values 51 to 99 (49 of 99) cancel both hit state and push-back.
    /// </summary>
    public int _PVPPushRandomPercent = 50;

    #region * context objects
    /// <summary>
    /// One melee cast as received from the network, queued in _meleeSkillQ; rotation is the yaw in
    /// degrees the character faces when the combo starts.
    /// </summary>
    public class MeleeSkillContext
    {
        public Transform mainTarget;
        public int skillIndex;
        public uint comboIndex;
        public float rotation;
        public uint skillStartTick;
    }

    /// <summary>
    /// One projectile cast as received from the network; chargeRatio is passed on to the spawned
    /// projectile scripts.
    /// </summary>
    public class ProjectileSkillContext
    {
        public Transform mainTarget;
        public int skillIndex;
        public int comboIndex;
        public Vector3 skillPos;
        public float rotation;
        public float chargeRatio;
        public uint skillStartTick;
    }

    /// <summary>
    /// Holder for the arguments of the next Process_PCHit run.
    /// </summary>
    public class PCHitArg
    {
        public Transform attacker;
        public HitStatusAttr attr;
        public float pushRotation;
    }

    public class PCHitReqLocalResult
    {
        public Transform attacker;
        public uint skillIndex;
        public uint comboIndex;
        public uint hitDetectIndex;
        public DamageType damageType;
        public HitStatusAttr applyAttr;
        public float skillStartRotY;
        public uint tickHitLocal;
    }
    #endregion * context objects

    /// <summary>
    /// Marks the controller as a player character and seeds _moveDirection with the current facing,
    /// so the first RotateTowards step starts from where the model looks.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _isPC = true;

        _moveDirection = transform.TransformDirection(Vector3.forward);

    }

    protected override void Start() {
        base.Start();

        // Only in a running, server-controlled room outside the village does a spawned character
        // get temporary invincibility: 2 seconds in juggernaut mode, 3 otherwise.
        if (JDConfig.Instance.IsServerControl() && false == JDConfig.Instance.IsVillage() && null != ProtoLevelSceneHandler.Instance && Network.Instance._roomContext.state_ == RoomState.e_Running) {
            // 최초에 너무 길면 다른 유저가 들어 왔을때 겹쳐 보이는 문제가 있음...
            float resurrectInvincibleDuration = JDConfig.Instance.IsPVP_JuggernautMode() ? 2f : 3f;
            // Started by name so it can later be stopped with StopCoroutine using the same string.
            StartCoroutine("Process_ResurrectInvincible", resurrectInvincibleDuration);
        }

        if (JDConfig.Instance.IsVillage()) {
            // Swaps in the village idle and run clips before the idle clip is played below, so the
            // first idle is already the village one.
            SetVillageMotion();
        }

        // Off-screen rendering stays on in every mode except the village.
        SetActiveOffScreenRender(!JDConfig.Instance.IsVillage());

        _charState = eCharState.e_Idle;
        GetComponent<Animation>().Play(_animContext.idleAnim.name);

        // Makes the destination equal to the spawn position, so NeedPosSync does not start a move
        // before the first movement packet arrives.
        ClearPosSync();
        // Empties the projectile damage-sync slots and any notices left over from an earlier life.
        ClearDamageSyncProjectileInfos();

        // PreLoadSkillEffect walks _skillList, so Init has to have filled it before this coroutine
        // gets past the level-loading wait outside the village.
        StartCoroutine("processPreload");

        _doNotUpdate = false;

        // In Tower mode this player's HP is shown on the boss HP bar, and the local player is
        // added to the leaderboard at 0 points.
        if (JDConfig.Instance.IsTower()) {
            InGameBossHPController.CreateBossHP(TowerContext.Instance.user_name, true);
            InGameBossHPController.SetVisible(true);
            InGameBossHPController.HideBossHPEnchantAll();
            InGameBossHPController.SetHP((float)_currHP, (float)_MaxHP);

            BossRaidContext.Instance.AddPlayer(ObjectManager.Instance.GetLocalPCObjectId());
            BossRaidContext.Instance.ShowLeaderBoard(true);
            BossRaidContext.Instance.SetPoint(ObjectManager.Instance.GetLocalPCObjectId(), 0);
        }
    }

    /// <summary>
    /// Checks Application.isLoadingLevel once per frame and preloads the skill effects in the first
    /// frame the level is no longer loading.
    /// </summary>
    private IEnumerator processPreload() {
        while (Application.isLoadingLevel) {
            yield return null;
        }

        PreLoadSkillEffect();
    }

	/// <summary>
	/// Creates pooled instances of every effect the equipped skills can spawn, so the first cast
	/// does not have to instantiate them.
	/// </summary>
	public void PreLoadSkillEffect() {
		if (_isPreloadSkillComplete) {
			return;
		}

		if (JDConfig.Instance.IsVillage()) {
			return;
		}

		// Registers this character class with the room the first time such a character appears in
		// a server-controlled room.
		if (JDConfig.Instance.IsServerControl()) {
			if (!Network.Instance.IsAlreadyExistInRoom(_objectType)) {
				Network.Instance.RegisterCharClassInRoom(_objectType);
			}
		}

        // Instances are created 1000 units above the character, out of view.
        Vector3 preloadPos = 1000 * Vector3.up;
		foreach (KeyValuePair<int /*skill index*/, TorchPCSkillMgr.Skill> kvp in _skillList) {
			int index = kvp.Key;
			TorchPCSkillMgr.Skill data = kvp.Value;

            // Only equipped skills are preloaded; InitSkillList marks every active skill from the
            // character's list as equipped.
            if (false == data._equiped) continue;

            // Ultimate skills pass true, which EffectFactory takes as the ignore-limit flag for
            // their preloads.
            bool isIgnoreLimit = data._levelData.SkillGroup == ULTIMATE_SKILL_GROUPINDEX;
			
            // Melee skills preload, for each combo, the start effect, each hit-detect weapon
            // effect and each animation-synced effect.
            if (data._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee) {
				TorchPCSkillMgr.ComboData[] combos = data._meleeContext._combos;
				foreach (TorchPCSkillMgr.ComboData combo in combos) {
                    EffectFactory.Instance.PreloadObject(combo._attackStartEffect, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);

					TorchPCSkillMgr.HitDetectContext[] hitDetects = combo._hitDetects;
					foreach (TorchPCSkillMgr.HitDetectContext hitDetect in hitDetects) {
                        EffectFactory.Instance.PreloadObject(hitDetect._attackWeaponEffect, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);
					}

					AnimSyncEffectContext[] animSyncEffects = combo._animEffectContexts;
					foreach (AnimSyncEffectContext animSyncEffect in animSyncEffects) {
                        EffectFactory.Instance.PreloadObject(animSyncEffect._effectPrefab, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);
					}
				}
			} else if (data._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile) {
                // Projectile skills preload the main projectile, then either the combo projectiles
                // or the charge effects; a skill flagged as both gets only the combo projectiles.
                EffectFactory.Instance.PreloadObject(data._projContext._prefab_Projectile, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);
						
				if (data._projContext._isProjectileCombo) {
					TorchPCSkillMgr.ProjectileComboData[] projCombos = data._projContext._projCombos;
					foreach (TorchPCSkillMgr.ProjectileComboData projCombo in projCombos) {
                        EffectFactory.Instance.PreloadObject(projCombo._prefab_Projectile, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);
					}
				} else if (data._chargeContext._isChargeSkill) {
                    EffectFactory.Instance.PreloadObject(data._chargeContext._chargingWeaponEffect, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);
                    EffectFactory.Instance.PreloadObject(data._chargeContext._prefab_Projectile_ChargeEnd, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);
				}

                EffectFactory.Instance.PreloadObject(data._projContext._attackStartEffect, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);

				AnimSyncEffectContext[] animSyncEffects = data._projContext._animEffectContexts;
				foreach (AnimSyncEffectContext animSyncEffect in animSyncEffects) {
                    EffectFactory.Instance.PreloadObject(animSyncEffect._effectPrefab, preloadPos + transform.position, Quaternion.identity, isIgnoreLimit);
				}
			}
		}

		// Set after the loop completes, so an exception part way through leaves it false and a
		// later call walks the list again.
		_isPreloadSkillComplete = true;
	}

    /// <summary>
    /// The swap happens only when both the village idle and run clips exist; runToIdleAnim is
    /// copied even when null, which MoveToIdle treats as having no transition clip.
    /// </summary>
    public void SetVillageMotion() {
        if (null != _animContext._villageAnimContext._idleAnim && null != _animContext._villageAnimContext._runAnim) {
            _animContext.idleAnim = _animContext._villageAnimContext._idleAnim;
            _animContext.runAnim = _animContext._villageAnimContext._runAnim;
            _animContext.runToIdleAnim = _animContext._villageAnimContext._runToIdleAnim;
            _animContext.runSpeed = _animContext._villageAnimContext._runSpeed;
        }
    }

    /// <summary>
    /// Order matters: the stat builder is built and recalculated first, then object type and id,
    /// then HP and mana, and last the skill list, which reads _info.skills and _objectType.
    /// </summary>
    public void Init(CharacterTotalInfo info) {
        _info = info;
        _OwnerNetId = _info.simpleInfo.name;
        _level = (int)_info.simpleInfo.level;

        CharStat = new CharStatBuilder();
        CharStat.SetChar(_info.simpleInfo.objectType, _info.simpleInfo.level);
        CharStat.SetItems(_info.items, _info.runeSetNo, _info.runeInfos);
        CharStat.SetSkills(_info.skills);
        CharStat.SetSetItemInfos(_info.setItemInfos);
        CharStat.Recalculate();

        // In Tower mode the received max HP becomes _MaxHP; elsewhere _MaxHP is taken from the
        // received current HP.
        uint initHp = _info.instanceInfo.curHp;
        if (JDConfig.Instance.IsTower()) {
            initHp = _info.instanceInfo.curHp;
            _MaxHP = (float)_info.instanceInfo.maxHp;
        } else {
            _MaxHP = (float)_info.instanceInfo.curHp;
        }
        // Max mana is taken from the received current MP in every mode.
        _MaxMana = (float)_info.instanceInfo.curMp;

        SetObjectType((TorchRaceContext.eRaceID)_info.simpleInfo.objectType);
        SetObjectId(_info.instanceInfo.objectId);
        InitStatus(initHp, _info.instanceInfo.curMp);
        InitSkillList();
    }

    /// <summary>
    /// Gets the UI controller lazily through SetCamController; if it is still missing afterwards
    /// nothing is shown.
    /// </summary>
    public void ShowPartyPCName() {
        if (null == _uiController) {
            SetCamController();
        }

        if (null != _uiController) {
            _uiController.ShowPartyPCName(transform, LangID);
        }
    }

    public Lang LangID {
        get { return _info.simpleInfo.langId; }
    }

    /// <summary>
    /// Animation-event handler. eventIndex picks an entry from the current melee combo's list or,
    /// for projectile skills, from the skill-level list whatever combo is playing; an index past
    /// the list end is ignored.
    /// </summary>
    private void OnPlayAnimSyncEffect(int eventIndex) {
		if (_selectedSkillIndex == -1) {
			return;
		}

		// The indexer throws for an unknown key; the null check only covers a stored null.
		TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
		if (null == currSkill) return;

		AnimSyncEffectContext animEffectCtx = null;
		if (currSkill._skillCategory == SkillCategory.e_Melee) {
			if (-1 == _currMeleeComboIndex) return;
			if (currSkill._meleeContext._combos[_currMeleeComboIndex]._animEffectContexts.Length <= eventIndex) return;

			animEffectCtx = currSkill._meleeContext._combos[_currMeleeComboIndex]._animEffectContexts[eventIndex];
		} else if (currSkill._skillCategory == SkillCategory.e_Projectile) {
			if (currSkill._projContext._animEffectContexts.Length <= eventIndex) return;

			animEffectCtx = currSkill._projContext._animEffectContexts[eventIndex];
		}

		if (null == animEffectCtx._effectPrefab) {
			return;
        }

        // The offset is rotated by the character's facing; an offset of (0, 0, 1) places the
        // effect one unit in front whichever way the character looks.
        Transform effectInst = EffectFactory.Instance.BorrowObject(animEffectCtx._effectPrefab, transform.position + transform.rotation * animEffectCtx._offset, transform.rotation).transform;
        if (null != effectInst) {
            TorchEffectQuality effectQuality = effectInst.GetComponent<TorchEffectQuality>();
            if (null != effectQuality) {
                effectQuality.DecideQuality();
            }

            // Three attach modes: parented to the character, following a named child through each
            // FollowParent in the effect, or left in world space.
            if (animEffectCtx._attachToParent) {
				effectInst.parent = transform;
			} else if (!string.IsNullOrEmpty(animEffectCtx._attachTransformName)) {
				// If no child has that name the lookup returns null, and each FollowParent then
				// gets a null parent.
				Transform attachTransform = transform.FindChild(animEffectCtx._attachTransformName);
				FollowParent[] followScripts = effectInst.GetComponentsInChildren<FollowParent>();
				foreach (FollowParent followScript in followScripts) {
					if (null != followScript) {
						followScript._parent = attachTransform;
					}
				}
			}

            // FollowParentByName scripts are initialised with the character in every attach mode.
            foreach (FollowParentByName followScript in effectInst.GetComponentsInChildren<FollowParentByName>()) {
                followScript.Init(transform);
            }

            EffectFactory.ReplayRecursively(effectInst.gameObject);
		}
	}

	/// <summary>
	/// Builds this character's skill copies from the class table and the skills in _info; in the
	/// village no skill list is built.
	/// </summary>
	private void InitSkillList() {
        if (JDConfig.Instance.IsVillage()) {
            return;
        }

		_skillList = TorchPCSkillMgr.Instance.CloneSkillList(_objectType, true);

        // In solo PVP the rage skill and skill index 100 are added to _info.skills with status
        // NOT_ATTACH when they are missing, so they get levels and equipped flags in the loop
        // below.
        if (JDConfig.Instance.IsPVP_Solo()) {
            ActiveSkillLevelData rageSkillLevelData = SkillTable.Instance.GetRageSkillLevelData(_objectType);
			int rageSkillIndex = rageSkillLevelData.SkillIndex;

			// List.Find returns null when no entry matches, so the skill is added only once.
			if (_info.skills.Find(skillinfo => {return skillinfo.skillIndex == rageSkillIndex;}) == null) {
				SkillInfo skillinfo = new SkillInfo();
				skillinfo.skillIndex = (uint)rageSkillIndex;
				skillinfo.skillLevel = (uint)rageSkillLevelData.SkillLevel;
				skillinfo.status = SkillStatus.NOT_ATTACH;
				_info.skills.Add(skillinfo);
			}

			ActiveSkillLevelData pvpSkillLevelData = SkillTable.Instance.GetActiveSkillLevelData(_objectType, 100, 1);
			if (_info.skills.Find(skillinfo => {return skillinfo.skillIndex == 100;}) == null) {
				SkillInfo skillinfo = new SkillInfo();
				skillinfo.skillIndex = 100;
				skillinfo.skillLevel = (uint)pvpSkillLevelData.SkillLevel;
				skillinfo.status = SkillStatus.NOT_ATTACH;
				_info.skills.Add(skillinfo);
			}
        }

		// Set skill info
		foreach (SkillInfo skillinfo in _info.skills) {
			// Passive skills and indexes the class table does not contain are skipped.
			if (SkillTable.Instance.IsPassiveSkill(skillinfo.skillIndex)) {
				continue;
			}
			if (!_skillList.ContainsKey((int)skillinfo.skillIndex)) {
				continue;
			}

			TorchPCSkillMgr.Skill skill = _skillList[(int)skillinfo.skillIndex];
			skill._level = (int)skillinfo.skillLevel;
			// Every remaining skill is marked equipped and learned whatever its status, including
			// the NOT_ATTACH entries added above, so preload and GetAvailableSkillInRange see it.
			skill._equiped = true;
			skill._learned = true;

            ActiveSkillLevelData levelData = SkillTable.Instance.GetActiveSkillLevelData(GetObjectType(), skillinfo.skillIndex, skillinfo.skillLevel);
            // Without level data the skill stays equipped but keeps the cooldown, mana cost and
            // buff values it was cloned with.
            if (null == levelData) {
                continue;
            }

            skill._levelData = levelData;

			// Cooldown and mana cost come from the level table; both are charged only when combo 0
			// starts.
			skill._coolTime = levelData.Cooltime;
			skill._requiredMana = levelData.ManaCost;

			if (skill._skillCategory == SkillCategory.e_Melee) {
                skill._meleeContext._skillBuff._buffType = levelData.BuffType;
                skill._meleeContext._skillBuff._buffDuration = levelData.BuffDuration;
                skill._meleeContext._skillBuff._buffValue = levelData.BuffValue;
                skill._meleeContext._skillBuff._buffInterval = levelData.BuffInterval;

				foreach (obritia.Client.TableSkillData_Active.Debuff debuff in levelData.Debuffs) {
					// Each debuff row names a combo and a hit-detect slot; comboIndex 1 and
					// hitDetectIndex 0 write into the first hit detect of the second combo. An
					// index outside the arrays throws.
					TorchCharacterController.DebuffContext debuffContext = skill._meleeContext._combos[debuff.comboIndex]._hitDetects[debuff.hitDetectIndex]._applyAttr._debuffContext;
                    debuffContext._debuffType = (DebuffType)debuff.debuffType;
					debuffContext._debuffDuration = debuff.debuffDuration;
					debuffContext._debuffInterval = debuff.debuffInterval;
					debuffContext._debuffValue = debuff.debuffValue;
				}
			} else {
                skill._projContext._skillBuff._buffType = levelData.BuffType;
                skill._projContext._skillBuff._buffDuration = levelData.BuffDuration;
                skill._projContext._skillBuff._buffValue = levelData.BuffValue;
                skill._projContext._skillBuff._buffInterval = levelData.BuffInterval;

                // Projectile combo skills take a debuff per combo; skills that spawn the
                // projectile directly take only the first debuff row.
                if (skill._projContext._projCombos.Length > 0) {
                    foreach (obritia.Client.TableSkillData_Active.Debuff debuff in levelData.Debuffs) {
                        TorchCharacterController.DebuffContext debuffContext = skill._projContext._projCombos[debuff.comboIndex]._applyAttr._debuffContext;
                        debuffContext._debuffType = (DebuffType)debuff.debuffType;
                        debuffContext._debuffDuration = debuff.debuffDuration;
                        debuffContext._debuffInterval = debuff.debuffInterval;
                        debuffContext._debuffValue = debuff.debuffValue;
                    }
                } else if (0 < levelData.Debuffs.Count) {
					// 투사체 바로 생성 스킬의 경우 디버프 가진 것은 0 밖에 없어야 함
					obritia.Client.TableSkillData_Active.Debuff debuff = levelData.Debuffs[0];
                    TorchCharacterController.DebuffContext debuffContext = skill._projContext._applyAttr._debuffContext;
                    debuffContext._debuffType = (DebuffType)debuff.debuffType;
                    debuffContext._debuffDuration = debuff.debuffDuration;
                    debuffContext._debuffInterval = debuff.debuffInterval;
                    debuffContext._debuffValue = debuff.debuffValue;
				}
			}
		}
		TorchPCSkillEventManager.Init(_objectType, true);
	}

    /// <summary>
    /// True only while in the melee attack state, on the given skill and combo, and inside that
    /// combo's hit-detect loop.
    /// </summary>
    public bool IsStartedPreMeleeHitDetect(int skillIndex, int comboIndex) {
        if (_charState != eCharState.e_SkillAttack_Melee) {
            return false;
        }

        if (_selectedSkillIndex == skillIndex && _currMeleeComboIndex == comboIndex && _isPreMeleeHitDetect) {
            return true;
        }

        return false;
    }

    // projectile-damage-sync
    public bool IsNeededToDisplayDamageSyncWithProjectile(DamageNoti noti) {
        foreach (ProjectileBase projectile in _currDamageSyncProjectiles) {
            if (null != projectile && projectile.IsSameProjectile(noti.skillIndex, noti.comboIndex)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fills the first empty slot; when all slots are in use the projectile is not registered.
    /// </summary>
    public void RegisterDamageSyncProjectile(ProjectileBase proj) {
        for (int i = 0; i < _currDamageSyncProjectiles.Length; i++) {
            if (null == _currDamageSyncProjectiles[i]) {
                _currDamageSyncProjectiles[i] = proj;
                break;
            }
        }
    }

    /// <summary>
    /// Empties every slot and drops all pending projectile damage notices without applying them.
    /// </summary>
    private void ClearDamageSyncProjectileInfos() {
        for (int i = 0; i < _currDamageSyncProjectiles.Length; i++) {
            _currDamageSyncProjectiles[i] = null;
        }

        _listDamageNoties_Projectile.Clear();
    }

	/// <summary>
	/// Animation-event handler for skill sounds; skipped during hit states and when no skill is
	/// selected.
	/// </summary>
	private void OnPlaySkillSound(int soundIndex) {
		if (IsHitState()) {
			return;
		}

		if (_selectedSkillIndex == -1) {
			return;
		}

		TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
		if (null == currSkill) return;

		// Clip, volume and offset come from the current melee combo, the current projectile combo,
		// or the projectile skill; a sound index past the list end plays nothing.
		AudioClip clipToPlay = null;
        float volumeMultiplier = 0.0f;
        float offsetTime = 0.0f;
		if (currSkill._skillCategory == SkillCategory.e_Melee) {
			if (-1 == _currMeleeComboIndex) return;
			TorchPCSkillMgr.ComboData combo = currSkill._meleeContext._combos[_currMeleeComboIndex];
			if (soundIndex >= combo._sounds.Length) return;

			clipToPlay = combo._sounds[soundIndex].clipToPlay;
            volumeMultiplier = combo._sounds[soundIndex].volumeMultiplier;
            offsetTime = combo._sounds[soundIndex].offsetTime;
		} else if (currSkill._skillCategory == SkillCategory.e_Projectile) {
			if (currSkill._projContext._isProjectileCombo) {
				if (-1 != _currProjectileComboIndex && _currProjectileComboIndex < currSkill._projContext._projCombos.Length) {
					TorchPCSkillMgr.ProjectileComboData combo = currSkill._projContext._projCombos[_currProjectileComboIndex];
					
					if (soundIndex >= combo._sounds.Length) return;

					clipToPlay = combo._sounds[soundIndex].clipToPlay;
				    volumeMultiplier = combo._sounds[soundIndex].volumeMultiplier;
                    offsetTime = combo._sounds[soundIndex].offsetTime;
				}
			} else {
				if (soundIndex >= currSkill._projContext._sounds.Length) return;

				clipToPlay = currSkill._projContext._sounds[soundIndex].clipToPlay;
				volumeMultiplier = currSkill._projContext._sounds[soundIndex].volumeMultiplier;
                offsetTime = currSkill._projContext._sounds[soundIndex].offsetTime;
			}
		}

        // Volume depends on the flat XZ distance to the local player; at 25 units or more nothing
        // plays.
        Vector3 dist = ObjectManager.Instance.GetLocalPC().position - transform.position;
        dist.y = 0;
        float distMagnitude = dist.magnitude;

        if (distMagnitude < 25f) {
            // At 10 units this gives 1 − 10/25 = 0.6; at 24 units it would be 0.04 and is raised
            // to the 0.2 floor.
            float distVolume = Mathf.Max(1f - distMagnitude / 25f, 0.2f);

		    if (null != clipToPlay) {
                // A configured multiplier (say 0.5) is scaled by a random value in distVolume ±
                // 0.15; without one that random value is used directly. The result is capped at
                // 0.8 and the pitch varies between 0.98 and 1.02.
                if (volumeMultiplier > 0f) {
                    volumeMultiplier *= Random.Range(distVolume - 0.15f, distVolume + 0.15f);
                } else {
                    volumeMultiplier = Random.Range(distVolume - 0.15f, distVolume + 0.15f);
                }

			    AudioManager.Instance.Play3DSound(clipToPlay, transform.position, Mathf.Min(volumeMultiplier, 0.8f), Random.Range(0.98f, 1.02f), offsetTime, -1f);
		    }
        }
	}

    /// <summary>
    /// Removes the party name label before the character is destroyed.
    /// </summary>
    public override void OnPreDestroy() {
        if (null != _uiController) {
            _uiController.RemovePartyPCName(transform);
        }
    }

    public float GetMeleeComboStartRotation() {
        return Quaternion.LookRotation(_comboStartDir).eulerAngles.y;
    }

    /// <summary>
    /// Rage mode applies the rage speed modifier and effect; switching it off restores the normal
    /// speed modifier.
    /// </summary>
    public void SetActivate_RageMode(bool isActivate) {
        if (isActivate) {
            SetSpeedModifier(_RAGE_MODE_SPEEDMODIFIER);
            ShowRageEffect(true);
        } else {
            ResetSpeedModifier();
            ShowRageEffect(false);
        }
    }

    #region [move]
    /// <summary>
    /// Steps the character toward _moveDestPos by speed × deltaTime. It stops when the step would
    /// pass the destination or the character is already close enough; the position is not snapped
    /// to the destination.
    /// </summary>
    private void UpdateMovement_Simulated() {
        _targetDirection.x = _moveDestPos.x - transform.position.x;
        _targetDirection.y = 0;
        _targetDirection.z = _moveDestPos.z - transform.position.z;
        _targetDirection.Normalize();

        _moveSpeed = MoveSpeedFactor * _animContext.runSpeed;

        Vector3 moveDist = (_moveSpeed * Time.deltaTime) * _targetDirection;
        // A step shorter than 0.01 units (speed 0, for instance) does nothing, so a stopped
        // character stays in its move state.
        if (moveDist.sqrMagnitude < 0.0001f) {
            return;
        }

        Vector3 currStepRemainDelta = _moveDestPos - transform.position;
        currStepRemainDelta.y = 0;
        Vector3 nextStepRemainDelta = _moveDestPos - (transform.position + moveDist);
        nextStepRemainDelta.y = 0;

        // 0.16 is 0.4 units squared; PVP uses the shared sync threshold instead.
        float remainSqrMagnitudeThreshold = 0.16f;
        if (JDConfig.Instance.IsPVP()) {
            remainSqrMagnitudeThreshold = sqr_MaxSyncDistThreshold;
        }

        // A negative dot product means the next step would pass the destination: 1 unit away with
        // a 1.5 unit step, the remaining vector flips from +1 to −0.5 and arrival is declared.
        bool reachToDestPos = Vector3.Dot(currStepRemainDelta, nextStepRemainDelta) < 0.0f || currStepRemainDelta.sqrMagnitude < remainSqrMagnitudeThreshold;

        if (reachToDestPos) {
            // 접속 후 첫 패킷이 장거리이고 그동안 character-creation 완료되엇다면 이전 스탠스 다 지워지므로 idle 바로 시작하도록.
            if (JDConfig.Instance.IsVillage()) {
                StopCoroutine("MoveToIdle");
                StartCoroutine("MoveToIdle");
            } else {
                GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f);
                _charState = eCharState.e_Idle;
            }
        } else {
            // Turning is limited to rotateSpeed degrees per second (converted to radians for
            // RotateTowards); the large magnitude limit lets the vector's length change freely.
            _moveDirection = Vector3.RotateTowards(_moveDirection, _targetDirection, _animContext.rotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 1000f);
            _moveDirection.y = 0.0f;

            transform.rotation = Quaternion.LookRotation(_moveDirection);

            // _prevPos is recorded before the step, so LateUpdate can roll back if the new
            // position has no floor.
            _prevPos = transform.position;
            transform.Translate(moveDist, Space.World);
        }
    }

    /// <summary>
    /// Plays the run-to-idle clip, with root motion only in the village, for its length minus the
    /// blend time, then hands over to root-motion easing and fades to idle.
    /// </summary>
    private IEnumerator MoveToIdle() {
        _charState = eCharState.e_Idle;

		if (null != _animContext.runToIdleAnim) {
			_isMoveToIdleTransit = true;
            _applyRootMotion = JDConfig.Instance.IsVillage();
			_isEasingOutRootMotion = false;

            float blendOutTime = 0.1f;
			GetComponent<Animation>().CrossFade(_animContext.runToIdleAnim.name, blendOutTime, PlayMode.StopAll);
			yield return new WaitForSeconds(_animContext.runToIdleAnim.length - blendOutTime);
			_isMoveToIdleTransit = false;

			_isEasingOutRootMotion = _applyRootMotion;
			_applyRootMotion = false;
		}

        // The state may have changed during the wait (startMove, for instance), so idle is
        // restarted only if the character is still idle.
        if (eCharState.e_Idle == _charState) {
            GetComponent<Animation>()[_animContext.idleAnim.name].time = 0;
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f);
            yield return new WaitForSeconds(0.1f);
        }

        _isEasingOutRootMotion = false;
    }

    private bool IsMoveSyncState() {
        return eCharState.e_Move_Sync == _charState ? true : false;
    }

    /// <summary>
    /// A move is needed when the character is free to move and more than 0.8 units (0.64 squared)
    /// away on the flat plane.
    /// </summary>
    private bool NeedPosSync() {
        if (IsMoveRestrictedState() || IsDeadReserved()) {
            return false;
        }

        Vector3 delta = _moveDestPos - transform.position;
        delta.y = 0f;

        return delta.sqrMagnitude > 0.64f ? true : false;
    }

    private void ClearPosSync() {
        _moveDestPos = transform.position;
    }
    #endregion [move]

    #region [skill-related]
    /// <summary>
    /// Counts every cooldown down by deltaTime and clamps it at 0.
    /// </summary>
    private void UpdateSkillCoolTimes() {
        if (null == _skillList)
            return;

        foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> kvp in _skillList) {
            TorchPCSkillMgr.Skill skill = kvp.Value;

            // The charge state is shared, not per skill, so while any charge is in progress every
            // charge skill's cooldown pauses.
            if (skill._chargeContext._isChargeSkill && ChargeSkillType.e_Charge_Ing == _currChargeSkillType) {
                continue;
            }

			if (skill._currCoolTime > Mathf.Epsilon) {
                skill._currCoolTime = Mathf.Max(0, skill._currCoolTime - Time.deltaTime);
			}
		}
	}

    #region [update-related]
    /// <summary>
    /// Runs the per-frame order: buff ball expiry, skill buffs, cooldowns, movement or idle sync,
    /// idle fallback, then projectile damage fallback.
    /// </summary>
    private void Update() {
        if (_doNotUpdate) {
            return;
        }

        if (IsDeadReserved()) {
			return;
		}

        // Once the death clip has started, the death coroutine is restarted by name each frame
        // this point is reached, with the ring-out flag restored first.
        if (_isDeadAnimPlayed) {
            _isWaitForRingOut = _isDeadAnimPlayedRingOut;
            StopCoroutine("Process_PCDeath");
            StartCoroutine("Process_PCDeath");
			return;
        }

        UpdateItemAbnormal();

        UpdateSkillBuffStates();
        UpdateSkillCoolTimes();

        // While attacking the character does not move, and its move direction follows its facing.
        if (IsAttackState()) {
            _moveSpeed = 0f;
            _moveDirection = transform.TransformDirection(Vector3.forward);
        } else if (IsMovingState() || IsMoveSyncState()) {
            UpdateMovement_Simulated();
        } else if (eCharState.e_Idle == _charState) {
            // An idle character far from its destination starts a Move_Sync run with a 0.1 s
            // blend.
            if (NeedPosSync()) {
                startMove(eCharState.e_Move_Sync, 0.1f);
                SetMove(_moveDestPos);
                SetOnFloor();
            } else {
                _moveSpeed = 0.0f;
                // If the idle clip's weight has dropped below 0.1 (after some other clip faded in,
                // for example) it is faded back in.
                if (GetComponent<Animation>()[_animContext.idleAnim.name].weight < 0.1f) {
                    GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0.1f);
                }
            }
        }

        // If nothing is playing, idle is restarted so the character is never left without a clip.
        if (!GetComponent<Animation>().isPlaying && false == IsDeadReserved()) {
            GetComponent<Animation>().Play(_animContext.idleAnim.name);
        }
            
        Update_LocalHitReqResult();
        Update_ProjectileSyncedDamage();
    }

    /// <summary>
    /// Called when a projectile from this character hits target locally. It applies the first
    /// pending notice with the same skill, combo and hit-detect index that lists the target, then
    /// removes that whole notice.
    /// </summary>
    public void Process_NetworkDamageSyncWithProjectile(TorchCharacterController targetController, uint skillIndex, uint comboIndex, uint hitDetectIndex) {
        int removeIndex = -1;
        for (int i = 0; i < _listDamageNoties_Projectile.Count; i++) {
            if (_listDamageNoties_Projectile[i].skillIndex != skillIndex
                || _listDamageNoties_Projectile[i].comboIndex != comboIndex
                || _listDamageNoties_Projectile[i].hitDetectIndex != hitDetectIndex) {
                continue;
            }

            bool alreadyProcessed = false;
            foreach (DamageNoti.TargetInfo targetInfo in _listDamageNoties_Projectile[i].targets) {
                if (targetController.GetObjectId() == targetInfo.objectId) {
                    Vector3 attackPos = Network.ToVector(_listDamageNoties_Projectile[i].attackPos);

                    targetController.ProcessHit_Simulated(transform, attackPos, skillIndex, comboIndex, hitDetectIndex, (DamageType)_listDamageNoties_Projectile[i].damageType, targetInfo, _listDamageNoties_Projectile[i].debuff);

                    // In boss raid and Tower modes the notice also carries the attacker's updated
                    // score.
                    if (JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsTower()) {
                        BossRaidContext.Instance.SetPoint(_listDamageNoties_Projectile[i].objectId, _listDamageNoties_Projectile[i].bossRaidPoint);
                    }

                    alreadyProcessed = true;
                    break;
                }
            }

            if (alreadyProcessed) {
                removeIndex = i;
                break;
            }
        }

        if (-1 != removeIndex) {
            _listDamageNoties_Projectile.RemoveAt(removeIndex);
        }
    }

    private void Update_LocalHitReqResult() {
    }

    /// <summary>
    /// Each frame, applies at most one pending projectile notice that no registered projectile
    /// matches any more, to all the targets it lists, and removes it.
    /// </summary>
    private void Update_ProjectileSyncedDamage() {
        int removeIndex = -1;

        for (int i = 0; i < _listDamageNoties_Projectile.Count; i++) {
            bool isValid = false;
            // Unity's null check is also true for destroyed objects, so a destroyed projectile no
            // longer counts as a match.
            foreach (ProjectileBase projectile in _currDamageSyncProjectiles) {
                if (null != projectile && projectile.IsSameProjectile(_listDamageNoties_Projectile[i].skillIndex, _listDamageNoties_Projectile[i].comboIndex)) {
                    isValid = true;
                    break;
                }
            }

            if (!isValid) {
                removeIndex = i;
                
                Vector3 attackPos = Network.ToVector(_listDamageNoties_Projectile[i].attackPos);

                foreach (DamageNoti.TargetInfo targetInfo in _listDamageNoties_Projectile[i].targets) {
                    Transform targetTransform = ObjectManager.Instance.FindObject(targetInfo.objectId);
                    // Targets that are no longer in the object table are skipped; the notice is
                    // still removed.
                    if (null == targetTransform) {
                        continue;
                    }

                    TorchCharacterController targetController = targetTransform.GetComponent<TorchCharacterController>();
                    if (null != targetController) {
                        targetController.ProcessHit_Simulated(transform, attackPos, _listDamageNoties_Projectile[i].skillIndex, _listDamageNoties_Projectile[i].comboIndex, _listDamageNoties_Projectile[i].hitDetectIndex, (DamageType)_listDamageNoties_Projectile[i].damageType, targetInfo, _listDamageNoties_Projectile[i].debuff);
                    }
                }

                if (JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsTower()) {
                    BossRaidContext.Instance.SetPoint(_listDamageNoties_Projectile[i].objectId, _listDamageNoties_Projectile[i].bossRaidPoint);
                }
                
                break;
            }
        }

        if (-1 != removeIndex) {
            _listDamageNoties_Projectile.RemoveAt(removeIndex);
        }
    }
    #endregion [update-related]

    /// <summary>
    /// Runs after animation so it can move the character by the clip's root motion, switch skill
    /// materials, undo steps into walls, snap to the floor and add mana regeneration.
    /// </summary>
    private void LateUpdate() {
        if (_doNotUpdate) {
            return;
        }

        // During a ring-out the stored rotation is forced every frame, overriding any animation
        // turn.
        if (_isWaitForRingOut) {
            transform.rotation = _ringOutRot;
        }

        bool isRootMotionApplied = false;
        if (IsAttackState()) {
            if (-1 != _selectedSkillIndex) {
                TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
                bool isOccuredPosRollBack = false;
                if (currSkill._skillCategory == SkillCategory.e_Melee) {
                    ComboData currCombo = currSkill._meleeContext._combos[_currMeleeComboIndex];
                    
                    // Melee root motion follows the combo's force flag; without it,
                    // ApplyRootMotion stops the character short of its main target.
                    if (currSkill._meleeContext._isRootMotion) {
                        isRootMotionApplied = true;
                        ApplyRootMotion(currCombo._forceApplyRootMotion);
                        isOccuredPosRollBack = true;
                    }

					#region [custom-material]
					// The combo material is applied in the first frame the clip time is inside
					// (start, end) and removed in the first frame past end. With start 0.2 and end
					// 0.6 it is on from just after 0.2 s until just after 0.6 s.
					if (null != currCombo._customMaterial) {
						if (!_isCustomMaterialApplied) {
							if ((GetComponent<Animation>()[_currAttackAnimName].time > currCombo._customMaterialStartTime)
									&& (GetComponent<Animation>()[_currAttackAnimName].time < currCombo._customMaterialEndTime)) {
								_isCustomMaterialApplied = true;
		                        // The hit-color coroutine and debuff effects are stopped so they
		                        // do not overwrite the skill material.
		                        StopCoroutine("UpdateCharHitColor");
		                        StopAllDebuffEffects();
								SetMaterial(currCombo._customMaterial, PART_MATERIAL_TYPE.ALL);
							}
						} else if (GetComponent<Animation>()[_currAttackAnimName].time > currCombo._customMaterialEndTime) {
							_isCustomMaterialApplied = false;
							SetMaterial(null, PART_MATERIAL_TYPE.ALL);
						}
					}
					#endregion [custom-material]
                } else if (currSkill._skillCategory == SkillCategory.e_Projectile) {
                    if (currSkill._projContext._isRootMotion) {
                        isRootMotionApplied = true;
                        ApplyRootMotion(true);
                        isOccuredPosRollBack = true;
                    }

                    #region [custom-material]
                    // Projectile skills can have several material windows, each for one part type;
                    // the flag records whether any window is active this frame.
                    if (null != currSkill._projContext._customMaterials && 0 < currSkill._projContext._customMaterials.Length) {
                        bool bApplyCustomMat = false;
                        foreach (TorchPCSkillMgr.CustomMaterialContext contex in currSkill._projContext._customMaterials) {
                            if ((GetComponent<Animation>()[_currAttackAnimName].time > contex._startTime) && (GetComponent<Animation>()[_currAttackAnimName].time < contex._endTime)) {
                                bApplyCustomMat = true;
                                StopCoroutine("UpdateCharHitColor");
                                StopAllDebuffEffects();
                                SetMaterial(contex._material, contex._type);
                            } else if (GetComponent<Animation>()[_currAttackAnimName].time > contex._endTime) {
                                SetMaterial(null, contex._type);
                            }
                        }
                        _isCustomMaterialApplied = bApplyCustomMat;
                    }
                    #endregion [custom-material]
                }

                // Raycasts from the previous position along this frame's step, extended by the
                // collider's half depth; hitting a background or vertical collision layer puts the
                // character back at _prevPos.
                if (isOccuredPosRollBack || isRootMotionApplied) {
                    Vector3 currStepMoveDist = transform.position - _prevPos;
                    currStepMoveDist.y = 0;
                    
                    // 벽으로 뚫림을 방지하기 위해
                    RaycastHit hitInfo;
                    if (Physics.Raycast(_prevPos, currStepMoveDist.normalized, out hitInfo, currStepMoveDist.magnitude + GetComponent<Collider>().bounds.extents.z, bgObjLayerMask|bgVerticalCollisionLayerMask|pcCheckVerticalCollisionLayerMask)) {
                        transform.position = _prevPos;
                    }
                }
                
                // rotation for storm skill
                if (currSkill._maxRotationSpeed > 0 && Mathf.Abs(_rotYSpeed) > Mathf.Epsilon) {
                    transform.Rotate(new Vector3(0, _rotYSpeed * Time.deltaTime, 0));
                }
            }
        } else if (IsHitState()) {
            // Hit states move the character by root motion or by push-back; either one triggers
            // the same wall rollback below.
            isRootMotionApplied = _applyRootMotion || _isPushedByHit;

            if (_applyRootMotion) {
                ApplyRootMotion(true);
            }

            if (isRootMotionApplied) {
                Vector3 currStepMoveDist = transform.position - _prevPos;
                currStepMoveDist.y = 0;

                RaycastHit hitInfo;
                if (Physics.Raycast(_prevPos, currStepMoveDist, out hitInfo, currStepMoveDist.magnitude + GetComponent<Collider>().bounds.extents.z, bgObjLayerMask|bgVerticalCollisionLayerMask|pcCheckVerticalCollisionLayerMask)) {
                    transform.position = _prevPos;
                }
            }
        } else if (IsDeadReserved() || _isMoveToIdleTransit) {
            // Death and the run-to-idle transition apply root motion only when _applyRootMotion
            // was set.
            if (_applyRootMotion) {
                isRootMotionApplied = _isMoveToIdleTransit;
                ApplyRootMotion(true);
            }
        }

        // While easing out of root motion, the pelvis's horizontal local offset is zeroed each
        // frame, so the body stays over the root.
        if (false == _applyRootMotion && _isEasingOutRootMotion && null != _rootMotionComputer) {
            Vector3 localPelvisPos = _rootMotionComputer.pelvis.localPosition;
            localPelvisPos.x = 0;
            localPelvisPos.z = 0;
            _rootMotionComputer.pelvis.localPosition = localPelvisPos;
        }

        // Floor snapping: the character is moved to the floor height under its position; if there
        // is no floor there, and (while moving) none at the destination either, it returns to
        // _prevPos.
        if (IsMovingState() || isRootMotionApplied) {
            if (false == IsMoveRestrictedState()) {
                RaycastHit hitInfo;
                if (GetFloor(out hitInfo)) {
                    _floorConfirmationPos.x = transform.position.x;
                    _floorConfirmationPos.y = hitInfo.point.y;
                    _floorConfirmationPos.z = transform.position.z;
                    transform.position = _floorConfirmationPos;
                } else {
                    // 혹시나 하여 moveDestPos에 대해서도 조사한다
                    if (!(IsMovingState() && GetFloor(_moveDestPos, out hitInfo))) {
                        transform.position = _prevPos;
                    }
                }
            }

        }

        // Mana grows by CalcMpRegen and is capped at _MaxMana.
        float manaCurr = Mathf.Min((float)_MaxMana, _currMana + CalcMpRegen(Time.deltaTime));
        float delta = Mathf.Abs(manaCurr - _currMana);
        _currMana = manaCurr;
    }

    /// <summary>
    /// Mana regained over timeDelta seconds: max 1000, rate 0.01, bonus 0.2 and 0.02 s give 1000 ×
    /// 0.01 × 1.2 × 0.02 = 0.24.
    /// </summary>
    public float CalcMpRegen(float timeDelta) {
        return (float)_MaxMana * _manaRegenRate * (1 + CharStat.AddMPRegenPer) * timeDelta;
    }

    /// <summary>
    /// Moves the character by this frame's root-motion delta, turned into world space and
    /// flattened; without a root-motion computer nothing moves.
    /// </summary>
    private void ApplyRootMotion(bool forceApply) {
        if (null == _rootMotionComputer) {
            return;
        }

        _rootMotionComputer.ComputeRootMotion();

        Vector3 currStepMoveDist = transform.TransformDirection(_rootMotionComputer.deltaPosition);
        currStepMoveDist.y = 0;

        // _prevPos is set before any step, even one that is then refused, so the wall check in
        // LateUpdate measures from here.
        _prevPos = transform.position;

        // Unless forced, the step is taken only if the character would stay outside both
        // colliders' combined half depths and the target would still be ahead. With half depths
        // 0.5 and 0.5 the squared limit is 1, so a remaining distance of 0.8 blocks the step.
        if (null != _mainTarget && false == forceApply) {
            TorchCharacterController mainTargetController = _mainTarget.GetComponent<TorchCharacterController>();
            Vector3 nextStepRemainDist = _mainTarget.position - (transform.position + currStepMoveDist);
            nextStepRemainDist.y = 0;
            
            float collisionBoundingSqrSum = _mainTarget.GetComponent<Collider>().bounds.extents.z + GetComponent<Collider>().bounds.extents.z;
            collisionBoundingSqrSum *= collisionBoundingSqrSum;
            bool safeZoneFromReqTarget = collisionBoundingSqrSum <= nextStepRemainDist.sqrMagnitude && 0 < Vector3.Dot(transform.forward, nextStepRemainDist);        // 타겟에 충분히 가까워 질 때까진 이동 보정
            if (safeZoneFromReqTarget) {
                transform.Translate(currStepMoveDist, Space.World);
            }
        } else {
            transform.Translate(currStepMoveDist, Space.World);
        }
    }

    /// <summary>
    /// Ignored while dead or move-restricted, so a destination sent during a hit or knockdown is
    /// dropped.
    /// </summary>
    public void SetMove(Vector3 goalPos) {
        if (eCharState.e_Dead == _charState || IsMoveRestrictedState()) {
            return;
        }

        _moveDestPos = goalPos;
    }

    /// <summary>
    /// Enters a run state with the run clip's speed scaled by MoveSpeedFactor, so speed buffs and
    /// slows show in the stride; it does nothing while dead or knocked down.
    /// </summary>
    private void startMove(eCharState state, float blendTime) {
        if (eCharState.e_Dead == _charState || IsKnockdowned()) {
            return;
        }

        // An unfinished run-to-idle transition is cut off and the run starts without blending.
        if (_isMoveToIdleTransit) {
            StopCoroutine("MoveToIdle");
            blendTime = 0;
        }

        _charState = state;
        // 이속 감소, 증가 디버프 표시 처리
        GetComponent<Animation>()[_animContext.runAnim.name].speed = _animContext.runAnimPlayRate * MoveSpeedFactor;
        GetComponent<Animation>().CrossFade(_animContext.runAnim.name, blendTime, PlayMode.StopSameLayer);
    }

    /// <summary>
    /// Stores the destination and restarts the move coroutine, so only one move coroutine is
    /// waiting at a time; false selects the 1-second sync window.
    /// </summary>
    public override void MoveChar_Simulated(Vector3 goalPos) {
        if (_doNotUpdate) {
            return;
        }

        if (IsMoveRestrictedState() || IsDeadReserved()) {
            return;
        }
        SetMove(goalPos);
        StopCoroutine("Process_MoveChar_Simulated");
        StartCoroutine("Process_MoveChar_Simulated", false);
    }

	/// <summary>
	/// Returns true once a melee combo may be cut short. Move-cancelable combos allow it after the
	/// last hit window ends; combos with a tail cut allow it in their final tail seconds (length
	/// 1.2, tail 0.3: after 0.9 s); all others in the last 0.1 s.
	/// </summary>
	private bool CheckCancelableState_MeleeAttack(TorchPCSkillMgr.ComboData combo) {
		if (combo._isCancelable_ByMove) {
            if (GetComponent<Animation>()[_currAttackAnimName].time > combo._hitDetects[combo._hitDetects.Length-1]._hitFrameEnd) {
                return true;
            }

            return false;
		}

		if (combo._customTailCutTime > Mathf.Epsilon) {
			if (GetComponent<Animation>()[_currAttackAnimName].time > GetComponent<Animation>()[_currAttackAnimName].length - combo._customTailCutTime) {
				return true;
			}

			return false;
		}

		return GetComponent<Animation>()[_currAttackAnimName].time > GetComponent<Animation>()[_currAttackAnimName].length - 0.1f;
	}

	/// <summary>
	/// Projectile combos that allow move-cancel may be cut after their spawn delay; other
	/// projectile skills may be cut in their tail-cut window or in the last 0.15 s.
	/// </summary>
	private bool CheckCancelableState_ProjectileAttack(TorchPCSkillMgr.Skill_Projectile projSkill) {
		if (projSkill._isProjectileCombo && -1 != _currProjectileComboIndex && projSkill._projCombos[_currProjectileComboIndex]._isCancelable_ByMove) {
            // 딜레이 지난 시점부터 이속 가능...
            if (GetComponent<Animation>()[_currAttackAnimName].time > projSkill._projCombos[_currProjectileComboIndex]._spawnDelay) {
                return true;
            }

            return false;
		} else {
			if (projSkill._customTailCutTime > Mathf.Epsilon) {
				if (GetComponent<Animation>()[_currAttackAnimName].time > GetComponent<Animation>()[_currAttackAnimName].length - projSkill._customTailCutTime) {
					return true;
				}

				return false;
			}

			return GetComponent<Animation>()[_currAttackAnimName].time > GetComponent<Animation>()[_currAttackAnimName].length - 0.15f;
		}
	}

	/// <summary>
	/// Waits until the current attack or hit can be interrupted, then chooses idle, an instant
	/// teleport, Move_Sync or a normal run toward _moveDestPos.
	/// </summary>
	private IEnumerator Process_MoveChar_Simulated(bool skillEnd) {
		float blendTime = 0.15f;
        bool forceMove = false;
        // The skill and combo are captured so the wait loops can stop when a newer cast has taken
        // over.
        int skillIndex = _selectedSkillIndex;

        if (eCharState.e_SkillAttack_Melee == _charState) {
			TorchPCSkillMgr.Skill skill = _skillList[skillIndex];
            if (null == skill || -1 == _currMeleeComboIndex) {
                yield break;
            }

			int meleeComboIndex = _currMeleeComboIndex;
            TorchPCSkillMgr.ComboData combo = skill._meleeContext._combos[meleeComboIndex];
            if (null == combo) {
                yield break;
            }

			while (_isSkillAttackMelee) {
				yield return null;
                if (_selectedSkillIndex != skillIndex || _currMeleeComboIndex != meleeComboIndex) {
                    // 원래 있던 코루틴이 마무리 지었음을 암시
                    yield break;
                }

				// Once the combo is cancelable, the attack is stopped and the run starts at once
				// with no blend.
				if (CheckCancelableState_MeleeAttack(combo)) {
                    blendTime = 0f;
					StopAttackCoroutine();
                    forceMove = true;
					break;
                }
            }
        } else if (eCharState.e_SkillAttack_Projectile == _charState) {
			TorchPCSkillMgr.Skill skill = _skillList[skillIndex];
			if (null == skill) {
				yield break;
			}

			while (_isSkillAttackProjectile) {
				yield return null;
				if (_selectedSkillIndex != skillIndex) {
					// 원래 있던 코루틴이 마무리 지었음을 암시
					yield break;
				}

				if (CheckCancelableState_ProjectileAttack(skill._projContext)) {
					blendTime = 0f;
					StopAttackCoroutine();
					forceMove = true;
					break;
				}
            }
        } else if (IsHitState()) {
            // Knockdown and stun are waited out in full; a standing hit is cut off once 0.4 s of
            // its clip has played.
            if (IsKnockdowned() || eCharState.e_Hit_Stunned == _charState) {
                while (IsHitState()) {
                    yield return null;
                }
            } else if (null != _animContext.hit_standingAnim) {
                // 서있는 동작은 히트 상태가 짧기 때문에 맞고 있는 시간의 특정 비율까지 기다림
                while (IsHitState() && GetComponent<Animation>()[_animContext.hit_standingAnim.name].time < 0.4f) {
                    yield return null;
                }

                if (IsHitState()) {
                    StopCoroutine("Process_PCHit");
                    ResetPCHitState();
                }
            }
            // After any hit the next animation starts without a blend, which also selects
            // Move_Sync below.
            blendTime = 0f;
        } else if (IsDeadReserved()) {
			yield break;
		}

        if (forceMove) {
            startMove(eCharState.e_Move_Running, 0.0f);
            yield break;
        }

		Vector3 delta = _moveDestPos - transform.position;
		delta.y = 0;
		// Within about 0.71 units (0.5 squared) the character just goes idle.
		if (delta.sqrMagnitude < 0.5f) {
			_charState = eCharState.e_Idle;
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, blendTime);
		} else {
            if (JDConfig.Instance.IsAvatarMode()) {
                startMove(eCharState.e_Move_Running, blendTime);
                yield break;
            }

			// With runSpeed 6, a skill end gives 0.5 s and a 3-unit limit; a destination farther
			// than that (squared distance above 9) is teleported to outside the village.
			float moveSyncDuration = skillEnd ? 0.5f : 1.0f;
			float maxMoveDist = _animContext.runSpeed * moveSyncDuration;
			// 너무 멀리 이동하는 경우 Move_Sync 상태를 거치지 않고 바로 위치를 이동시킴
            // 마을 에서는 시간이 오래 걸리더라도 _moveDestPos로 transit 시킴
			if (false == JDConfig.Instance.IsVillage() && delta.sqrMagnitude > maxMoveDist * maxMoveDist) {
				// The teleport keeps the current height and then snaps to the floor.
				_prevPos.x = _moveDestPos.x;
				_prevPos.z = _moveDestPos.z;
				transform.position = _prevPos;
				SetOnFloor();

                _charState = eCharState.e_Idle;
                GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, blendTime);
            } else if (blendTime < 0.01f) {
                // 기본 공격 후 딜레이가 최소화 되게 해야함
                startMove(eCharState.e_Move_Sync, blendTime);
			} else {
				startMove(eCharState.e_Move_Running, blendTime);
			}
		}
	}

	/// <summary>
	/// Faces the yaw, in degrees, sent with the cast.
	/// </summary>
	private void lookMainTarget(float rotation, bool isReqTarget) {
		transform.rotation = Quaternion.Euler(0, rotation, 0);
	}

	/// <summary>
	/// Entry point for a remote cast. It either starts the cast now, replacing the running attack
	/// coroutine, or adds it to the matching queue for the running coroutine to pick up.
	/// </summary>
	public void Skill_Simulated(Vector3 pos, Transform target, Vector3 skillPos, float rotation, int skillIndex, uint comboIndex, float chargeRatio, uint skillStartTick) {
        TorchPCSkillMgr.Skill currOldSkill = null;
		if (_selectedSkillIndex >= 0 && _skillList.Count > _selectedSkillIndex) {
			currOldSkill = _skillList[_selectedSkillIndex];
		}

		if (_doNotUpdate) {
			return;
		}

		if (_isWaitForRingOut) {
			return;
		}

		// The class template is used only to read the category; the played data comes from
		// _skillList.
		TorchPCSkillMgr.Skill skill = TorchPCSkillMgr.Instance.GetSkill(_objectType, skillIndex, true);
		if (null == skill) {
			return;
		}

		// The running attack counts as replaceable by any new cast once its clip is inside its
		// tail-cut window.
		bool isOldSkillCancelable_ByNew = false;
        if (IsAttackState() && -1 != _selectedSkillIndex) {
            TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
			if (null != currSkill) {
				if (eCharState.e_SkillAttack_Melee == _charState && -1 != _currMeleeComboIndex) {
					TorchPCSkillMgr.ComboData combo = currSkill._meleeContext._combos[_currMeleeComboIndex];
					if (null != combo && combo._customTailCutTime > Mathf.Epsilon) {
                        isOldSkillCancelable_ByNew = GetComponent<Animation>()[combo._anim.name].time >= combo._anim.length - combo._customTailCutTime;
                    }
				} else if (eCharState.e_SkillAttack_Projectile == _charState) {
					TorchPCSkillMgr.Skill_Projectile projCtx = currSkill._projContext;
					if (null != projCtx && projCtx._customTailCutTime > Mathf.Epsilon) {
                        isOldSkillCancelable_ByNew = GetComponent<Animation>()[projCtx._anim.name].time >= projCtx._anim.length - projCtx._customTailCutTime;
					}
				}
			}
        }

        if (SkillCategory.e_Projectile == skill._skillCategory) {   // projectile skill
			ProjectileSkillContext ctx = new ProjectileSkillContext();
			ctx.mainTarget = target;
			ctx.skillIndex = skillIndex;
			ctx.comboIndex = (int)comboIndex;
			ctx.skillPos = skillPos;
			ctx.rotation = rotation;
			ctx.chargeRatio = chargeRatio;
			ctx.skillStartTick = skillStartTick;

			// A projectile cast starts now if no projectile attack is running, if it is another
			// skill and the current combo allows that, or if the old attack is in its tail;
			// starting clears the queue.
			if (!_isSkillAttackProjectile || (skillIndex != _selectedSkillIndex && _isCurrSkillCancelable_ByOtherAttack) || isOldSkillCancelable_ByNew) {
				SetMove(pos);
				_selectedSkillIndex = skillIndex;

				_currMeleeComboIndex = 0;
                _currProjectileComboIndex = (int)comboIndex;
				_projSkillTargetPos = skillPos;
	
				_mainTarget = target;
            
                _projectileSkillQ.Clear();

                StopCoroutine("ProcessSkillAttack_Projectile");
                StartCoroutine("ProcessSkillAttack_Projectile", ctx);
			} else {
				_projectileSkillQ.Add(ctx);
			}
        } else {
			MeleeSkillContext ctx = new MeleeSkillContext();
			ctx.mainTarget = target;
			ctx.skillIndex = skillIndex;
			ctx.comboIndex = comboIndex;
			ctx.rotation = rotation;
			ctx.skillStartTick = skillStartTick;
            // A melee cast uses the same rules as projectiles, with a successful counter-attack
            // combo as one more reason to start now.
            if (!_isSkillAttackMelee || ((skillIndex != _selectedSkillIndex && _isCurrSkillCancelable_ByOtherAttack) || (isOldSkillCancelable_ByNew || IsCounterAttackSucceed(skillIndex, (int)comboIndex)))) {
                SetMove(pos);

				if (IsAttackState() && 0 != skillIndex && null != currOldSkill && null != currOldSkill._projContext && currOldSkill._projContext._isProjectileCombo && 0 == currOldSkill._skillIndex) {
					// 아우트 레인지의 콤보 스킬이 시작할 경우에 대해서만 해당
					StopCoroutine("ProcessSkillAttack_Projectile");
					StopAttackCoroutine();
				} else {
					// Outside the case above, only a running melee coroutine is stopped before the
					// new one starts.
					StopCoroutine("ProcessSkillAttack_Melee");
				}

				StartCoroutine("ProcessSkillAttack_Melee", ctx);
            } else {
				_meleeSkillQ.Add(ctx);
			}
        }
        
	}

    /// <summary>
    /// For the two races listed, skill indexes 60, 61 and 62 count a cast of combo 1 as a
    /// successful counter-attack.
    /// </summary>
    public bool IsCounterAttackSucceed(int skillIndex, int comboIndex) {
        if (TorchRaceContext.eRaceID.e_Warrior == _objectType || TorchRaceContext.eRaceID.e_Kunoichi == _objectType) {
            if (60 == skillIndex || 61 == skillIndex || 62 == skillIndex) {
                return 1 == comboIndex ? true : false;
            }
        }

        return false;
    }

    /// <summary>
    /// A skill end stops a counter-attack skill at once; every other skill is left to finish
    /// through the move coroutine, started with the 0.5-second sync window.
    /// </summary>
    public void SkillEnd_Simulated(int skillIndex, Vector3 pos, float rot_y) {
        if (_doNotUpdate) {
            return;
        }

        if (_isWaitForRingOut) {
            return;
        }

        if (IsAttackState() && _selectedSkillIndex == skillIndex) {
            TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
            if (null != skill && skill._meleeContext._isCounterAttack) {
                StopAttackCoroutine();
            }
        }

        SetMove(pos);
        StopCoroutine("Process_MoveChar_Simulated");
        StartCoroutine("Process_MoveChar_Simulated", true);
    }

    /// <summary>
    /// Picks a skill index that could be used now against a target at distToTarget, or -1.
    /// Candidates must be equipped, off cooldown and have mana left over after the cost; one is
    /// chosen at random.
    /// </summary>
    public int GetAvailableSkillInRange(float distToTarget) {
		_availableSkillIndexes.Clear();

        foreach (KeyValuePair<int /*skill index*/, TorchPCSkillMgr.Skill> kvp in _skillList) {
            TorchPCSkillMgr.Skill skill = kvp.Value;

			if (!skill._equiped) continue;
            // 쿨 다운 중이면
            if (skill._currCoolTime > Mathf.Epsilon) continue;
            // 필요한 마나가 부족하면
			if ((_currMana - skill._requiredMana) < Mathf.Epsilon) continue;

            bool isAvailableInRange = false;
            // Buff skills always qualify below 40% HP and otherwise on a 50% roll.
            if (SkillPurpose.e_Buff == skill._skillPurpose) {
                if (_currHP < 0.4f * _MaxHP) {
                    isAvailableInRange = true;
                } else {
                    isAvailableInRange = Random.Range(0, 100) < 50;
                }
            } else if (SkillPurpose.e_DamageDeal == skill._skillPurpose && distToTarget < skill._skillPurposeArg) {
                isAvailableInRange = true;
            } else if (SkillPurpose.e_Evade == skill._skillPurpose) {
                // Evade skills look for any character within 7 units targeting this one: if it is
                // attacking, a 50% roll returns the evade at once, otherwise the evade becomes a
                // candidate; a cancelable attacker also makes it a candidate.
                Collider[] cols = Physics.OverlapSphere(transform.position, 7f/*ATTACK_HITDETECT_DISTANCE*/);
                foreach (Collider col in cols) {
                    TorchCharacterController mobController = col.transform.GetComponent<TorchCharacterController>();
                    if (null != mobController && mobController.GetMainTarget() == transform) {
                        if (mobController.IsAttackState()) {
                            if (50 > Random.Range(0, 100)) {
                                return skill._levelData.SkillIndex;
                            } else {
                                isAvailableInRange = true;
                                break;
                            }
                        } else if (mobController.IsCancelableState()) {
                            isAvailableInRange = true;
                            break;
                        }
                    }
                }
            }

			if (isAvailableInRange) {
                // In PVP an ultimate skill is returned at once when IsUltimateSkillAvailable
                // allows it and is never added to the random pool.
                if (skill._levelData.SkillGroup == ULTIMATE_SKILL_GROUPINDEX && JDConfig.Instance.IsPVP()) {
					if (IsUltimateSkillAvailable()) {
						return skill._levelData.SkillIndex;
					}
				} else {
					_availableSkillIndexes.Add(skill._levelData.SkillIndex);
				}
			}
        }

        return _availableSkillIndexes.Count > 0 ? _availableSkillIndexes[Random.Range(0, _availableSkillIndexes.Count)] : -1;
    }

    private static System.Predicate<SkillInfo> asb;

    /// <summary>
    /// Copies the current combo's animation, timing, projectile, damage and hit attributes into the
    /// skill's shared _projContext, so the rest of the coroutine can read one context; it therefore
    /// holds the last combo played.
    /// </summary>
    private void SetCurrProjectileComboContext(TorchPCSkillMgr.Skill currSkill, TorchPCSkillMgr.Skill_Projectile currProjCtx) {
        if (-1 == _currProjectileComboIndex || _currProjectileComboIndex >= currSkill._projContext._projCombos.Length) {
            return;
        }
        
        // _currProjectileComboIndex 위치에서 currSkill에서 currProjCtx에 필요한 스킬 정보 설정해준다
		ProjectileComboData projCombo = currSkill._projContext._projCombos[_currProjectileComboIndex];
        currProjCtx._anim = projCombo._anim;
        currProjCtx._animPlaySpeed = projCombo._animSpeed;
        currProjCtx._prefab_Projectile = projCombo._prefab_Projectile;
        currProjCtx._spawnDelay = projCombo._spawnDelay;
        currProjCtx._spawnOffset = projCombo._spawnOffset;
        currProjCtx._resistPriority = projCombo._resistPriority.Clone();
        currProjCtx._sounds = projCombo._sounds;
        projCombo._applyAttr.CopyTo(currProjCtx._applyAttr);
        currProjCtx._damage = projCombo._damage;
        currProjCtx._isRootMotion = projCombo._isRootMotion;
        currProjCtx._manualBlendOutTime = projCombo._manualBlendOutTime;
        currProjCtx._customTailCutTime = projCombo._customTailCutTime;
		currProjCtx._isCamShake_MaxCam = projCombo._isMaxSkillCam;
		currProjCtx._camShakeName = projCombo._customMaxSkillCamName;
		currProjCtx._singleAdditiveHitStatePriority = projCombo._singleAdditiveHitStatePriority;
		currProjCtx._singleAdditivePushPriority = projCombo._singleAdditivePushPriority;

        // Whether another skill may interrupt comes from the combo itself.
        _isCurrSkillCancelable_ByOtherAttack = projCombo._isCancelable_ByOtherAttack;
    }

    /// <summary>
    /// Plays queued projectile casts one after another from _projectileSkillQ, covering charging,
    /// combos, tail cuts and the blend back to idle.
    /// </summary>
    private IEnumerator ProcessSkillAttack_Projectile(ProjectileSkillContext projectileContext) {
		// The flag is set before any waiting, so Skill_Simulated queues casts that arrive
		// meanwhile.
		_isSkillAttackProjectile = true;
        _isCurrSkillCancelable_ByOtherAttack = false;

        if (IsDeadReserved()) {
            _isSkillAttackProjectile = false;
            yield break;
        }

		// In PVP a hit state is cleared at once; elsewhere the cast waits until the hit state
		// ends.
		if (JDConfig.Instance.IsPVP()) {
			float accumTime = 0;
			while (IsKnockdowned() && accumTime < MAX_HIT_KNOCKDOWN_WAIT_TIME) {
				yield return null;
				accumTime += Time.deltaTime;
			}

			if (IsHitState()) {
				StopCoroutine("Process_PCHit");
				ResetPCHitState();
			}
		} else {
			while (IsHitState()) {
                yield return 0;
            }
		}

        // Teleports when far off, resets any attack (which clears both queues), and stops
        // locomotion clips from blending into the attack.
        SnapToDestSyncPos();
        ResetSkillAttackState(true);
        ZeroOutMoveAnimWeights();

        // After the reset this cast is the only queue entry; later casts are added behind it.
        _projectileSkillQ.Add(projectileContext);

        bool DidntRecvNextComboPacket = false;
		// One attribute object is reused for every cast in the loop and refilled by CopyTo each
		// time.
		HitStatusAttr applyAttr = new HitStatusAttr();

        while (_projectileSkillQ.Count > 0) {
            if (IsDeadReserved()) {
                ResetSkillAttackState(true);
                _isSkillAttackProjectile = false;
                yield break;
            }

            ProjectileSkillContext context = _projectileSkillQ[0];

            _charState = eCharState.e_SkillAttack_Projectile;

            _mainTarget = context.mainTarget;
            _selectedSkillIndex = context.skillIndex;
            _currProjectileComboIndex = context.comboIndex;
            _projSkillTargetPos = context.skillPos;
            _isBlendOutProjectileAttack = false;
            DidntRecvNextComboPacket = false;

			TorchPCSkillMgr.Skill selectedSkill = _skillList[_selectedSkillIndex];
            TorchPCSkillMgr.Skill_Projectile currProjectileCtx = selectedSkill._projContext;
            TorchPCSkillMgr.SkillChargeContext currChargeCtx = selectedSkill._chargeContext;

			// determine blend-in time
			float blendInTime = currProjectileCtx._blendInTime > 0 ? currProjectileCtx._blendInTime : 0.1f;

            // A charge skill's first cast enters charging (charging clip, weapon effect, no
            // projectile); the next cast releases it with the release clip and projectile, returns
            // the charging effects and plays the fire sound.
            if (selectedSkill._chargeContext._isChargeSkill) {
                if (ChargeSkillType.e_None == _currChargeSkillType || ChargeSkillType.e_Charge_End == _currChargeSkillType) {
                    _currChargeSkillType = ChargeSkillType.e_Charge_Ing;
                    currProjectileCtx._anim = currChargeCtx._animCharging;
                    currProjectileCtx._animPlaySpeed = currChargeCtx._animChargingSpeed;
                    currProjectileCtx._spawnDelay = currChargeCtx._spawnDelay_Charging;
                    currProjectileCtx._projectileSpawnEffect = currChargeCtx._chargingWeaponEffect;
                    
                    currProjectileCtx._prefab_Projectile = null;
                } else if (ChargeSkillType.e_Charge_Ing == _currChargeSkillType) {
                    _currChargeSkillType = ChargeSkillType.e_Charge_End;
                    currProjectileCtx._anim = currChargeCtx._animChargeEnd;
                    currProjectileCtx._animPlaySpeed = currChargeCtx._animChargeEndSpeed;
                    currProjectileCtx._spawnDelay = currChargeCtx._spawnDelay_ChargeEnd;
                    currProjectileCtx._spawnOffset = currChargeCtx._spawnOffset_ChargeEnd;
                    currProjectileCtx._projectileSpawnEffect = null;
                    currProjectileCtx._prefab_Projectile = currChargeCtx._prefab_Projectile_ChargeEnd;
					blendInTime = selectedSkill._chargeContext._blendInTimeToChargeEnd;

                    if (null != selectedSkill._chargeContext._inst_chargingWeaponEffect1) {
                        EffectFactory.Instance.ReturnObject(selectedSkill._chargeContext._inst_chargingWeaponEffect1);
                    }

                    if (null != selectedSkill._chargeContext._inst_chargingWeaponEffect2) {
                        EffectFactory.Instance.ReturnObject(selectedSkill._chargeContext._inst_chargingWeaponEffect2);
                    }

                    if (null != currChargeCtx._chargeFireSound) {
                        PlaySound(currChargeCtx._chargeFireSound);
                    }
                }

            } else {
                _currChargeSkillType = ChargeSkillType.e_None;
            }

            if (currProjectileCtx._isProjectileCombo) {
                SetCurrProjectileComboContext(selectedSkill, currProjectileCtx);
            }

            currProjectileCtx._applyAttr.CopyTo(applyAttr);

            // 코스트 이펙트는 처음만
            if (0 == _currProjectileComboIndex) {
                if (ChargeSkillType.e_None == _currChargeSkillType || ChargeSkillType.e_Charge_End == _currChargeSkillType) {
                    selectedSkill._currCoolTime = selectedSkill._coolTime;
                    _currMana = Mathf.Max(0, _currMana - selectedSkill._requiredMana);
                } else {
                    selectedSkill._currCoolTime = 0;
                }
            } 

			lookMainTarget(context.rotation, currProjectileCtx._isReqTarget);

            _applyRootMotion = selectedSkill._projContext._isRootMotion;
            _isEasingOutRootMotion = false;

            // pvp : 궁극기(스킬 액티베이션 효과) - 궁극기 발동 시 버프볼 제거
            if (JDConfig.Instance.IsPVP() && selectedSkill._levelData.SkillGroup == ULTIMATE_SKILL_GROUPINDEX) {
                if (_curBuffBall != null && _curBuffBall.id == 900906) {
                    removeItemAbnormal();
                }
            }

            if (currProjectileCtx._hideWeaponElementalEffect) {
                ShowWeaponElementalEffect(false);
            }

            ApplySkillBuffState(currProjectileCtx._skillBuff, false, true);

			string animName = selectedSkill._projContext._anim.name;
            _currAttackAnimName = animName;

            // The attack clip plays on layer 1, above locomotion, from time 0 with StopAll.
            GetComponent<Animation>()[animName].layer = 1;
            GetComponent<Animation>()[animName].time = 0f;
            // Playback speed is attack speed times the skill's rate, and every wait below divides
            // clip seconds by it.
            GetComponent<Animation>()[animName].speed = GetAttackSpeedRate() * selectedSkill._projContext._animPlaySpeed;
			GetComponent<Animation>().CrossFade(animName, blendInTime, PlayMode.StopAll);

            // Start effects and the first charging effect attach to the left weapon for left or
            // both hands, the right weapon for right, and the body otherwise.
            Transform effectParent;
            if (WeaponUseCase.e_Left == currProjectileCtx._weaponUseCase 
                || WeaponUseCase.e_Both == currProjectileCtx._weaponUseCase) {
				effectParent = _leftWeaponEffectRoot;
            } else if (WeaponUseCase.e_Right == currProjectileCtx._weaponUseCase) {
                effectParent = _rightWeaponEffectRoot;
			} else {
				effectParent = transform;
			}

			if (null != selectedSkill._projContext._attackStartEffect) {
                Transform effect = EffectFactory.Instance.BorrowObject(selectedSkill._projContext._attackStartEffect, effectParent.position, transform.rotation).transform;
				if (selectedSkill._projContext._linkAttackStartEffect) {
					effect.parent = effectParent;
					effect.localPosition = Vector3.zero;
					effect.localRotation = Quaternion.identity;
				}

				AnimSpeedSyncEffectHandler handler = effect.GetComponentInChildren<AnimSpeedSyncEffectHandler>();
				if (null != handler) {
					handler.Initialize(this, GetComponent<Animation>()[animName].length, GetComponent<Animation>()[animName].speed);
				}

                TorchEffectQuality effectQuality = effect.GetComponent<TorchEffectQuality>();
                if (null != effectQuality) {
                    effectQuality.DecideQuality();
                }

                EffectFactory.ReplayRecursively(effect);
			}

            if (null != selectedSkill._projContext._afterImageEffect) {
                Transform effect = EffectFactory.Instance.BorrowObject(selectedSkill._projContext._afterImageEffect, transform.position, transform.rotation).transform;
                AnimSpeedSyncEffectHandler handler = effect.GetComponentInChildren<AnimSpeedSyncEffectHandler>();
                if (null != handler) {
                    handler.Initialize(this, GetComponent<Animation>()[animName].length, GetComponent<Animation>()[animName].speed);
                }

                TorchEffectQuality effectQuality = effect.GetComponent<TorchEffectQuality>();
                if (null != effectQuality) {
                    effectQuality.DecideQuality();
                }

                EffectFactory.ReplayRecursively(effect);
            }

			// 스킬 발동 딜레이 (투사체 생성 강제) 처리
            if (currProjectileCtx._spawnDelay > 0) {
                yield return new WaitForSeconds(currProjectileCtx._spawnDelay / GetComponent<Animation>()[animName].speed);

                // On release, the charging effects are detached and returned once the spawn delay
                // has passed.
                if (ChargeSkillType.e_Charge_End == _currChargeSkillType) {
                    if (null != currChargeCtx._inst_chargingWeaponEffect1) {
                        currChargeCtx._inst_chargingWeaponEffect1.transform.parent = null;
                        EffectFactory.Instance.ReturnObject(currChargeCtx._inst_chargingWeaponEffect1);
                    }

                    if (null != currChargeCtx._inst_chargingWeaponEffect2) {
                        currChargeCtx._inst_chargingWeaponEffect2.transform.parent = null;
                        EffectFactory.Instance.ReturnObject(currChargeCtx._inst_chargingWeaponEffect2);
                    }
                }
            }

			// projectile 발사체 존재 여부에 따라 구분되는 경우
			if (null != currProjectileCtx._projectileSpawnEffect) {
				Transform instance = EffectFactory.Instance.BorrowObject(selectedSkill._projContext._projectileSpawnEffect, effectParent.position, transform.rotation).transform;

				// While charging, the spawn effect is attached to the weapon and kept as a
				// charging effect; for two-handed skills a second copy goes on the right weapon.
				if (ChargeSkillType.e_Charge_Ing == _currChargeSkillType) {
					instance.parent = effectParent;
					instance.localPosition = Vector3.zero;
					instance.localRotation = Quaternion.identity;
					currChargeCtx._inst_chargingWeaponEffect1 = instance.gameObject;
                    EffectFactory.ReplayRecursively(instance);

                    if (WeaponUseCase.e_Both == currProjectileCtx._weaponUseCase) {
                        effectParent = _rightWeaponEffectRoot;
                        instance = EffectFactory.Instance.BorrowObject(selectedSkill._projContext._projectileSpawnEffect, effectParent.position, effectParent.rotation).transform;
                        instance.parent = effectParent;
                        instance.localPosition = Vector3.zero;
                        instance.localRotation = Quaternion.identity;
					    currChargeCtx._inst_chargingWeaponEffect2 = instance.gameObject;
                        EffectFactory.ReplayRecursively(instance);
                    }
				}
			}

			if (null != selectedSkill._projContext._prefab_Projectile) {
				if (ChargeSkillType.e_None != _currChargeSkillType) {
					// Charge skills spawn their projectile from the body rather than the weapon.
					effectParent = transform;
				}
				Transform projectile = EffectFactory.Instance.BorrowObject(selectedSkill._projContext._prefab_Projectile, effectParent.position + transform.rotation * selectedSkill._projContext._spawnOffset, transform.rotation).transform;
                _currProjectiles.Clear();
                _currProjectiles.Add(projectile);
				FollowParent[] followScripts = projectile.GetComponentsInChildren<FollowParent>();
				foreach (FollowParent followScript in followScripts) {
					if (null != followScript) {
                        followScript._parent = transform;
					}
				}

                // Non-combo projectiles always report combo 0 for damage sync.
                uint damageSyncComboIndex = (uint)(currProjectileCtx._isProjectileCombo ? _currProjectileComboIndex : 0);

				ProjectileBase[] projectileScripts = projectile.GetComponentsInChildren<ProjectileBase>();
				foreach (ProjectileBase script in projectileScripts) {
                    // Damage is scaled by the level rate in percent and rounded: 101 × 115 / 100 =
                    // 116.15, plus 0.5, truncates to 116.
                    script.Initialize(selectedSkill._projContext._damageType, (int)((selectedSkill._projContext._damage * selectedSkill._levelData.DamageRate100 / 100f) + 0.5f), transform, _mainTarget, (uint)_selectedSkillIndex, damageSyncComboIndex, applyAttr, selectedSkill._maxRotationSpeed > Mathf.Epsilon ? transform : null, false, ChargeSkillType.e_Charge_End == _currChargeSkillType, context.chargeRatio, GetComponent<Animation>()[animName].speed, selectedSkill._projContext._needToSyncDamageDisplay);
                }

                TorchEffectQuality effectQuality = projectile.GetComponent<TorchEffectQuality>();
                if (null != effectQuality) {
                    effectQuality.DecideQuality();
                }

                EffectFactory.ReplayRecursively(projectile);
			}
			
			const float ATTACK_ANIM_BLENDOUT_TIME = 0.15f;
			const float CHARGE_ATTACK_ANIM_BLENDOUT_TIME = 0.2f;
			float blendOutTime = ATTACK_ANIM_BLENDOUT_TIME;
			// A manual blend-out time of 0 or more wins; otherwise charging uses 0.2 s and
			// everything else 0.15 s.
			if (currProjectileCtx._manualBlendOutTime >= 0) {
				blendOutTime = currProjectileCtx._manualBlendOutTime;
            } else {
                blendOutTime = ChargeSkillType.e_Charge_Ing == _currChargeSkillType ? CHARGE_ATTACK_ANIM_BLENDOUT_TIME : ATTACK_ANIM_BLENDOUT_TIME;
            }

			if (currProjectileCtx._isProjectileCombo) {
                // 다음 콤보 존재하면 
                if (_currProjectileComboIndex != currProjectileCtx._projCombos.Length - 1) {
                    if (_currProjectileComboIndex < 0 || _currProjectileComboIndex >= currProjectileCtx._projCombos.Length) {
                        ResetSkillAttackState(true);
                        _isSkillAttackProjectile = false;
                        yield break;
                    }

                    ProjectileComboData currCombo = currProjectileCtx._projCombos[_currProjectileComboIndex];

                    // 시전 시간에 따라 서버에서 다음 패킷이 왔는지에 따른 처리
                    float waitTimeForNextCombo = currCombo._nextFrameTime - GetComponent<Animation>()[animName].time;
                    // When the clip is already past the next-combo time, the blend-out is dropped
                    // so a following skill end can move the character at once.
                    if (waitTimeForNextCombo > 0.01f) {
                        yield return new WaitForSeconds(waitTimeForNextCombo / GetComponent<Animation>()[animName].speed);
                    } else {
                        blendOutTime = 0; // 여기서 시간을 마무리 지어서 SkillEnd가 오면 바로 이동할 수 있게 한다
                    }

                    if (1 == _projectileSkillQ.Count) {
                        // 마지막 콤보 끝났을 경우 패킷 기다림
                        float waitTimeForComboEnd = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - blendOutTime;
                        if (waitTimeForComboEnd > 0.01f) {
                            yield return new WaitForSeconds(waitTimeForComboEnd / GetComponent<Animation>()[animName].speed);
                        } else {
                            blendOutTime = 0;
                        }

                        DidntRecvNextComboPacket = 1 == _projectileSkillQ.Count;
                    }

                    if (!DidntRecvNextComboPacket) {
                        if (_projectileSkillQ.Count > 0) {
                            _projectileSkillQ.RemoveAt(0);
                            continue;
                        } else {
                            ResetSkillAttackState(true);
                            break;
                        }
                    }

                } else {
                    // The last combo plays to its end minus the blend-out.
                    float waitTimeForComboEnd = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - blendOutTime;
                    if (waitTimeForComboEnd > 0.01f) {
                        yield return new WaitForSeconds(waitTimeForComboEnd / GetComponent<Animation>()[animName].speed);
                    } else {
                        blendOutTime = 0;
                    }
                }
			} else {
                // 차징 공격 시
                float waitTime = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - blendOutTime;
                float adjustedWaitTime = waitTime / GetComponent<Animation>()[animName].speed;
                // While charging, wait up to the clip remainder plus 2 s for a later queue entry
                // with the same skill index; past the remainder the clip is slowed to 0.01 to hold
                // the pose. A release found in time is played next.
                if (ChargeSkillType.e_Charge_Ing == _currChargeSkillType) {
                    float accumTime = 0;
                    bool recvChargeEnd = false;
                    blendOutTime = 0.03f;
                    while (accumTime < adjustedWaitTime + 2f/* 타임 아웃 */) {
						// 차징 공격은 큐에 들어온 쿨단에서 원래 스킬의 차지 (0) skillIndex에 대해 차지 끝이 들어 온 것인지 확인
                        int recvSkillIndex = -1;
						for (int i = 0; i < _projectileSkillQ.Count; i++) {
                            if (i >= 1) {
                                recvSkillIndex = _projectileSkillQ[i].skillIndex;
                                if (recvSkillIndex == _selectedSkillIndex) {
                                    recvChargeEnd = true;
                                    break;
                                }
                            }
                        }
                        
                        if (recvChargeEnd) {
                            break;
                        }

                        yield return null;
                        accumTime += Time.deltaTime;
                        if (accumTime > adjustedWaitTime) {
                            GetComponent<Animation>()[animName].speed = 0.01f;  // constant 가 0이 되면 생성한 차징 effect가 마무리 지어지지 않음
                        }
                    }

                    if (recvChargeEnd) {
                        if (_projectileSkillQ.Count > 0) {
                            _projectileSkillQ.RemoveAt(0);
                            continue;
                        } else {
                            ResetSkillAttackState(true);
                            break;
                        }
                    }
                } else {
    				// With a tail cut, wait until the tail starts; if another cast is queued it
    				// starts at once, otherwise the rest of the clip is waited out.
    				float tailCutWaitTime = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - currProjectileCtx._customTailCutTime;
					if (currProjectileCtx._customTailCutTime > Mathf.Epsilon) {
						if (tailCutWaitTime < waitTime) {
							yield return new WaitForSeconds(tailCutWaitTime / GetComponent<Animation>()[animName].speed);

							// 마무리 짓는 동작을 줄여서라도 다음 스킬이 바로 동작되어야 할 경우
							if (_projectileSkillQ.Count > 1) {
								_projectileSkillQ.RemoveAt(0);
                                continue;
							} else {
                                float remainTime = waitTime - tailCutWaitTime;
                                if (remainTime > 0.01f) {
                                    yield return new WaitForSeconds(remainTime / GetComponent<Animation>()[animName].speed);
                                }
                            }
						}
					} else {
                        if (waitTime > 0.01f) {
                            yield return new WaitForSeconds(adjustedWaitTime);
                        }
					}

                    // Finishing a release returns the charge state to none.
                    if (ChargeSkillType.e_Charge_End == _currChargeSkillType) {
                        _currChargeSkillType = ChargeSkillType.e_None;
                    }
                }
			}

            // Root-motion easing covers the fade from the attack clip to idle, which is restarted
            // at time 0.
            _isEasingOutRootMotion = _applyRootMotion;

            GetComponent<Animation>()[_animContext.idleAnim.name].time = 0;
            GetComponent<Animation>()[animName].layer = 0;
			// The blend-out is in clip seconds and is converted to real seconds by the clip speed.
			float adjustedBlendOutTime = blendOutTime / GetComponent<Animation>()[animName].speed;
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, adjustedBlendOutTime);
            if (adjustedBlendOutTime > 0.01f) {
                yield return new WaitForSeconds(adjustedBlendOutTime);
            }
            
            _applyRootMotion = false;
            _isEasingOutRootMotion = false;

            // A normal end leaves the queues intact, so the next entry after this one can still
            // play.
            ResetSkillAttackState(false);
            
            if (_projectileSkillQ.Count > 0) {
                _projectileSkillQ.RemoveAt(0);
            }
        }
        
        _projectileSkillQ.Clear();
		_isSkillAttackProjectile = false;
    }

    /// <summary>
    /// Teleports to the sync destination when it is more than 4 units away (16 squared), keeping
    /// height and then snapping to the floor.
    /// </summary>
    private void SnapToDestSyncPos() {
        Vector3 toMoveDestDist = _moveDestPos - transform.position;
        toMoveDestDist.y = 0;
        if (toMoveDestDist.sqrMagnitude > 16f) {
			_prevPos.x = _moveDestPos.x;
			_prevPos.z = _moveDestPos.z;
			transform.position = _prevPos;
			SetOnFloor();
        }
    }

    /// <summary>
    /// Applies queued melee damage notices up to and including the first one matching the current
    /// skill, combo and hit window (-1 matches any window). With [A other, B match, C], A and B are
    /// applied and C stays; with no match every notice is applied.
    /// </summary>
    private void Process_QueueMeleeDamageNoti(int hitDetectIndex) {
        if (0 == _queueDamageNoties_Melee.Count) {
            return;
        }

        System.Collections.IEnumerator enumerator = ((System.Collections.IEnumerable)_queueDamageNoties_Melee).GetEnumerator();
        int matchIndex = 0;
        while (enumerator.MoveNext()) {
            matchIndex++;

            DamageNoti noti = (DamageNoti)enumerator.Current;
            // The match is found by position only; the dequeue loop below applies the notices in
            // queue order.
            if (noti.skillIndex == _selectedSkillIndex && noti.comboIndex == _currMeleeComboIndex && (-1 == hitDetectIndex || noti.hitDetectIndex == hitDetectIndex)) {
                break;
            }
        }

        while (matchIndex-- > 0) {
            DamageNoti noti = _queueDamageNoties_Melee.Dequeue();
            
            Vector3 attackPos = Network.ToVector(noti.attackPos);

            foreach (DamageNoti.TargetInfo targetInfo in noti.targets) {
                Transform targetTransform = ObjectManager.Instance.FindObject(targetInfo.objectId);
                if (null == targetTransform) {
                    continue;
                }

                TorchCharacterController targetController = targetTransform.GetComponent<TorchCharacterController>();
                if (null != targetController) {
                    targetController.ProcessHit_Simulated(transform, attackPos, noti.skillIndex, noti.comboIndex, noti.hitDetectIndex , (DamageType)noti.damageType, targetInfo, noti.debuff);
                }
            }

            // Boss raid and Tower notices also update the attacker's score.
            if (JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsTower()) {
                BossRaidContext.Instance.SetPoint(noti.objectId, noti.bossRaidPoint);
            }
        }
    }

    /// <summary>
    /// Plays queued melee casts from _meleeSkillQ, running each combo's hit-detect windows on the
    /// clip's timing, applying server damage after each window, and handling next combos, tail cuts
    /// and the blend to idle.
    /// </summary>
    private IEnumerator ProcessSkillAttack_Melee(MeleeSkillContext meleeContext) {
        _isSkillAttackMelee = true;
        _isCurrSkillCancelable_ByOtherAttack = false;

        if (IsDeadReserved()) {
            _isSkillAttackMelee = false;
            yield break;
        }

		if (JDConfig.Instance.IsPVP()) {
			float accumTime = 0;
			while (IsKnockdowned() && accumTime < MAX_HIT_KNOCKDOWN_WAIT_TIME) {
				yield return null;
				accumTime += Time.deltaTime;
			}

			if (IsHitState()) {
				StopCoroutine("Process_PCHit");
				ResetPCHitState();
			}
		} else {
			while (IsHitState()) {
				yield return 0;
			}
		}

        SnapToDestSyncPos();
        ResetSkillAttackState(true);        // 현재 살아 있는 공격 상태 커루틴 초기화
        ZeroOutMoveAnimWeights();           // 이동 애니메이션과 블랜딩 되는 것을 강제로 막기 위해

        _meleeSkillQ.Add(meleeContext);
        // Melee casts end any charge state left by a projectile skill.
        _currChargeSkillType = ChargeSkillType.e_None;

        TorchPCSkillMgr.Skill_Melee currMeleeData = null;
        ComboData currCombo = null;
        string animName = null;
        float animSpeed = 1;
		float blendOutTime = 0.1f;
        bool DidntRecvNextComboPacket = false;
        bool isOccuredLaggedAnimEnd = false;

        while (_meleeSkillQ.Count > 0) {
            MeleeSkillContext context = _meleeSkillQ[0];
            // A negative skill index ends the whole melee sequence.
            if (context.skillIndex < 0) {
                // 원래 스킬이 없었으므로 마무리한다
                ResetSkillAttackState(true);
                _isSkillAttackMelee = false;
                yield break;
            }

            _charState = eCharState.e_SkillAttack_Melee;
            DidntRecvNextComboPacket = false;
            isOccuredLaggedAnimEnd = false;

            _mainTarget = context.mainTarget;
            _selectedSkillIndex = context.skillIndex;
            _currMeleeComboIndex = (int)context.comboIndex;

            TorchPCSkillMgr.Skill selectedSkill = _skillList[_selectedSkillIndex];
            currMeleeData = selectedSkill._meleeContext;
            if (null == currMeleeData) {
                _isSkillAttackMelee = false;
                yield break;
            }

            lookMainTarget(context.rotation, currMeleeData._isReqTarget);

            // pvp : 궁극기(스킬 액티베이션 효과) - 궁극기 발동 시 버프볼 제거
            if (JDConfig.Instance.IsPVP() && selectedSkill._levelData.SkillGroup == ULTIMATE_SKILL_GROUPINDEX) {
                if (_curBuffBall != null && _curBuffBall.id == 900906) {
                    removeItemAbnormal();
                }
            }

			// 코스트 이펙트는 처음만
            if (0 == _currMeleeComboIndex) {			
                selectedSkill._currCoolTime = selectedSkill._coolTime;
                _currMana = Mathf.Max(0, _currMana - selectedSkill._requiredMana);
            }

            // For counter-attack skills the block effect appears with combo 0 and is destroyed
            // when a later combo starts.
            if (currMeleeData._isCounterAttack && null != _counterBlockEffect) {
                if (0 == _currMeleeComboIndex) {
                    currMeleeData._counterAttackCtx._preCounterAttackEffect = Instantiate(_counterBlockEffect, transform.position, transform.rotation) as Transform;
                    currMeleeData._counterAttackCtx._preCounterAttackEffect.parent = transform;
                    currMeleeData._counterAttackCtx._preCounterAttackEffect.localPosition = Vector3.zero;
                    currMeleeData._counterAttackCtx._preCounterAttackEffect.localRotation = Quaternion.identity;
                } else if (null != currMeleeData._counterAttackCtx._preCounterAttackEffect) {
                    Destroy(currMeleeData._counterAttackCtx._preCounterAttackEffect.gameObject);
                }
            }

            _applyRootMotion = currMeleeData._isRootMotion;
            _isEasingOutRootMotion = false;

            currCombo = currMeleeData._combos[_currMeleeComboIndex];
            if (null == currCombo) {
                _isSkillAttackMelee = false;
                yield break;
            }

            _isCurrSkillCancelable_ByOtherAttack = currCombo._isCancelable_ByOtherAttack;

            if (currCombo._hideWeaponElementalEffect) {
                ShowWeaponElementalEffect(false);
            }

            ApplySkillBuffState(currMeleeData._skillBuff, true, true);
            
            animSpeed = GetAttackSpeedRate() * currCombo._animPlaySpeed;
            // The blend-out defaults to 0.15 s when unset, while the blend-in accepts 0 and falls
            // back to 0.1 s only when negative.
            blendOutTime = currCombo._blendOutTime > 0 ? currCombo._blendOutTime : 0.15f;
            animName = currCombo._anim.name;
            _currAttackAnimName = animName;

            GetComponent<Animation>()[animName].layer = 1;
            GetComponent<Animation>()[animName].time = 0f;
            GetComponent<Animation>()[animName].speed = animSpeed;
            float blendInTime = (currCombo._blendInTime >= 0) ? currCombo._blendInTime : 0.1f;
			GetComponent<Animation>().CrossFade(animName, blendInTime, PlayMode.StopAll);

			if (currCombo._attackStartEffect != null) {
                Transform effect = EffectFactory.Instance.BorrowObject(currCombo._attackStartEffect, transform.position, transform.rotation).transform;
				if (currCombo._linkAttackStartEffect) {
					effect.parent = transform;
					effect.localPosition = currCombo._attackStartEffect.localPosition;
					effect.localRotation = currCombo._attackStartEffect.localRotation;
				}

				AnimSpeedSyncEffectHandler handler = effect.GetComponentInChildren<AnimSpeedSyncEffectHandler>();
				if (null != handler) {
					handler.Initialize(this, GetComponent<Animation>()[animName].length, animSpeed);
				}

                TorchEffectQuality effectQuality = effect.GetComponent<TorchEffectQuality>();
                if (null != effectQuality) {
                    effectQuality.DecideQuality();
                }

                EffectFactory.ReplayRecursively(effect);
            }

            if (null != currCombo._afterImageEffect) {
                Transform effect = EffectFactory.Instance.BorrowObject(currCombo._afterImageEffect, transform.position, transform.rotation).transform;
                AnimSpeedSyncEffectHandler handler = effect.GetComponentInChildren<AnimSpeedSyncEffectHandler>();
                if (null != handler) {
                    handler.Initialize(this, GetComponent<Animation>()[animName].length, animSpeed);
                }

                TorchEffectQuality effectQuality = effect.GetComponent<TorchEffectQuality>();
                if (null != effectQuality) {
                    effectQuality.DecideQuality();
                }

                EffectFactory.ReplayRecursively(effect);
            }

            // For each hit window: wait until its start frame, spawn the weapon effect, maybe
            // shake the camera, collect overlaps, damage each new valid target, wait until its end
            // frame, then clear victims and apply that window's server notices.
            _isPreMeleeHitDetect = true;
            for (int i = 0; i < currCombo._hitDetects.Length; i++) {
                if (isOccuredLaggedAnimEnd) {
                    break;
                }

                HitDetectContext hitDetect = currCombo._hitDetects[i];
                
                // A window whose start the clip has already passed runs at once.
                float remainedTimeToHitDetect = hitDetect._hitFrameStart - GetComponent<Animation>()[animName].time;
				if (remainedTimeToHitDetect > 0) {
					yield return new WaitForSeconds(remainedTimeToHitDetect / animSpeed);
				}

                // 모션 이펙트
                if (null != hitDetect._attackWeaponEffect) {
                    Transform effectRoot = transform;
                    if (hitDetect._useWeaponEffectRoot) {
                        effectRoot = (WeaponUseCase.e_Left == hitDetect._currUsedWeapon) ? _leftWeaponEffectRoot : _rightWeaponEffectRoot;
                    }
                    // The effect is offset from the weapon root or body by the offset rotated with
                    // the character's facing.
                    Transform effectInst = EffectFactory.Instance.BorrowObject(hitDetect._attackWeaponEffect, effectRoot.position + transform.rotation * hitDetect._weaponEffectOffset, transform.rotation).transform;
                    if (hitDetect._followEffectRoot) {
                        effectInst.parent = effectRoot;
				        effectInst.localRotation = Quaternion.Euler(hitDetect._attackWeaponEffect.eulerAngles);
                    }

                    TorchEffectQuality effectQuality = effectInst.GetComponent<TorchEffectQuality>();
                    if (null != effectQuality) {
                        effectQuality.DecideQuality();
                    }

                    EffectFactory.ReplayRecursively(effectInst);
                }

				// 카메라 쉐이킹
				if (hitDetect._hitShakeCamDuration > 0.01f && JDConfig.Instance.IsPVP() && ObjectManager.Instance.GetLocalPC() == _mainTarget) {
					_camController.AddCamShake_iTweenPath(hitDetect._hitShakeCamPathName, hitDetect._hitShakeCamDuration);
				}
                
                int targetCount = 0;
                float hitDetectRadii = hitDetect._hitDetectRadii;
                Vector3 frontVec = transform.TransformDirection(Vector3.forward);

                ProcessHitDetect_MeleeCombo(hitDetect);
				for (int j = 0; j < _currHitDetects.Count; j++) {
                    // Nulls and the attacker's own transform are skipped.
                    if (null == _currHitDetects[j] || transform == _currHitDetects[j]) {
                        continue;
                    }

                    bool isProcessedHit = false;
                    for (int k = 0; k < MAX_TARGET_COUNT; k++) {
                        if (null != _currMeleeVictims[k] && _currHitDetects[j] == _currMeleeVictims[k]) {
                            isProcessedHit = true;
                            break;
                        }
                    }

                    if (isProcessedHit) {
                        continue;
                    }

					// Only targets that accept this damage type from this attacker are hit, up to
					// MAX_TARGET_COUNT per window.
					if (targetCount < MAX_TARGET_COUNT) {
						TorchCharacterController victimController = _currHitDetects[j].GetComponent<TorchCharacterController>();
						if (null != victimController && victimController.IsValidAttackTarget(this, hitDetect._damageType)) {
                            if (null == _currHitDetects[j]) {
                                continue;
                            }

                            _currMeleeVictims[targetCount] = _currHitDetects[j];
							++targetCount;

							Quaternion attackRot = Quaternion.LookRotation(_currHitDetects[j].position - transform.position);

                            // Note: 클라이언트간 상호 작용에서 네트웍 지연에 따른 문제 해결 전까지는 로컬 처리한다.
							victimController.ProcessHit_Local(transform, (uint)_selectedSkillIndex, (uint)_currMeleeComboIndex, (uint)i, hitDetect._damageType, (int)((hitDetect._damage * selectedSkill._levelData.DamageRate100 / 100f) + 0.5f), hitDetect._applyAttr, false, false, transform.position, attackRot.eulerAngles.y);
						}
					}
				}

				// Waits out the rest of the window so the notices below are applied after it
				// closes.
				float hitDetectDuration = hitDetect._hitFrameEnd - GetComponent<Animation>()[animName].time;
				if (hitDetectDuration > 0) {
					yield return new WaitForSeconds(hitDetectDuration / animSpeed);
				}

				for (int j = 0; j < MAX_TARGET_COUNT; j++) {
                    _currMeleeVictims[j] = null;
				}

                Process_QueueMeleeDamageNoti(i);
            }
            _isPreMeleeHitDetect = false;
            // After the last window, every notice left for this combo is applied.
            Process_QueueMeleeDamageNoti(-1);

            // Non-final combos wait for the next combo the same way the projectile path does.
            if (_currMeleeComboIndex != currMeleeData._combos.Length - 1) {     // 다음 콤보가 있는 경우
                // 시전 시간에 따라 서버에서 다음 패킷이 온시점에 따른 처리
                float waitTimeForNextCombo = currCombo._nextFrameTime - GetComponent<Animation>()[animName].time;
                if (waitTimeForNextCombo > 0.01f && false == isOccuredLaggedAnimEnd) {
                    yield return new WaitForSeconds(waitTimeForNextCombo / animSpeed);
                } else {
                    blendOutTime = 0; // 여기서 시간을 마무리 지어서 SkillEnd가 오면 바로 이동할 수 있게 한다
                }

                if (1 == _meleeSkillQ.Count) {
                    // 시전 시간 지났는데 다음 콤보 공격이 없는 경우 기다림 
                    float waitTimeForComboEnd = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - blendOutTime;
                    if (waitTimeForComboEnd > 0.01f && false == isOccuredLaggedAnimEnd) {
                        yield return new WaitForSeconds(waitTimeForComboEnd / animSpeed);
                    } else {
                        blendOutTime = 0;
                    }

                    DidntRecvNextComboPacket = 1 == _meleeSkillQ.Count;
                }
            } else {    // 콤보 마지막
                // _meleeSkillQ.Count <= 1 에 대해서 SkillEnd로 다음 스킬을 받을 지 있는지 기다려준다. (최초 근접 스킬 콤보 시작 후에 여기까지 도달한 경우)
                float waitTimeForComboEnd = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - blendOutTime;
                float tailCutWaitTime = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - currCombo._customTailCutTime;
                // On the last combo, a tail cut lets a queued cast start as soon as the tail
                // begins; otherwise the clip plays to its end minus the blend-out.
                if (currCombo._customTailCutTime > Mathf.Epsilon) {
                    if (tailCutWaitTime < waitTimeForComboEnd && false == isOccuredLaggedAnimEnd) {
                        yield return new WaitForSeconds(tailCutWaitTime / GetComponent<Animation>()[animName].speed);

                        // 마무리 짓는 동작을 줄여서라도 다음 스킬이 바로 동작되어야 할 경우
                        if (_meleeSkillQ.Count > 1) {
                            _meleeSkillQ.RemoveAt(0);
                            continue;
                        } else {
                            float remainTime = waitTimeForComboEnd - tailCutWaitTime;
                            if (remainTime > 0.01f) {
                                yield return new WaitForSeconds(remainTime / GetComponent<Animation>()[animName].speed);
                            }
                        }
                    } else if (waitTimeForComboEnd > 0.01f && false == isOccuredLaggedAnimEnd) {
                        yield return new WaitForSeconds(waitTimeForComboEnd / animSpeed);
                    } else {
                        blendOutTime = 0;
                    }
                } else if (waitTimeForComboEnd > 0.01f && false == isOccuredLaggedAnimEnd) {
                    yield return new WaitForSeconds(waitTimeForComboEnd / animSpeed);
                } else {
                    blendOutTime = 0;
                }
                
				// Idle로 빠지는 제어 동작
				GetComponent<Animation>()[_animContext.idleAnim.name].time = 0;
                // The blend-out is converted to real seconds by the clip speed before fading to
                // idle.
                float waitTime = blendOutTime / GetComponent<Animation>()[animName].speed;
				
				_isEasingOutRootMotion = _applyRootMotion;
				GetComponent<Animation>()[animName].layer = 0;
                GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, waitTime);
				
                if (waitTime > 0.01f) {
                    yield return new WaitForSeconds(waitTime);
                }
                // The attack clip's weight is forced to 0 so it cannot linger on layer 0 after the
                // fade.
                GetComponent<Animation>()[animName].weight = 0f;
                _isEasingOutRootMotion = false;
                _applyRootMotion = false;
                
                ResetSkillAttackState(false);
            }

            if (_meleeSkillQ.Count > 0) {
                _meleeSkillQ.RemoveAt(0);
            }
        }

        _isSkillAttackMelee = false;

        // When a non-final combo got no follow-up, the character blends to idle here after the
        // loop.
        if (DidntRecvNextComboPacket) {
            GetComponent<Animation>()[animName].layer = 0;

            _isEasingOutRootMotion = _applyRootMotion;
            _applyRootMotion = false;

            // Idle로 빠지는 제어 동작
            float waitTime = blendOutTime / animSpeed;
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, blendOutTime);
            
            if (waitTime > 0.01f) {
                yield return new WaitForSeconds(waitTime);
            }
            
            GetComponent<Animation>()[animName].weight = 0;
            _isEasingOutRootMotion = false;

            ResetSkillAttackState(false);
        }
    }

    /// <summary>
    /// Approximates a capsule with spheres spaced one radius apart along the facing, plus one at
    /// the far end. Length 3 and radius 1 give spheres at 0, 1 and 2, then 3.
    /// </summary>
    private void HitDetectBy_OverlapCapsule(HitDetectContext hitDetect) {
        Vector3 currTransitVec = transform.position + transform.rotation * hitDetect._hitDetectOffset;
        Vector3 pivotTemp = currTransitVec;
        float oneFrameLen = 0;
        while (oneFrameLen < hitDetect._hitDetectCapsuleLen) {
            pivotTemp = currTransitVec + oneFrameLen * transform.forward;
            Collider[] cols = Physics.OverlapSphere(pivotTemp, hitDetect._hitDetectRadii, charLayerMask);
            foreach (Collider col in cols) {
                // Overlapping spheres find the same collider more than once, so duplicates are
                // filtered.
                if (!_currHitDetects.Contains(col.transform)) {
                    _currHitDetects.Add(col.transform);
                }
            }

            oneFrameLen += hitDetect._hitDetectRadii;
        }
        if (oneFrameLen >= hitDetect._hitDetectCapsuleLen) {
            pivotTemp = currTransitVec + hitDetect._hitDetectCapsuleLen * transform.forward;
            Collider[] cols = Physics.OverlapSphere(pivotTemp, hitDetect._hitDetectRadii, charLayerMask);
            foreach (Collider col in cols) {
                if (!_currHitDetects.Contains(col.transform)) {
                    _currHitDetects.Add(col.transform);
                }
            }
        }
    }

    /// <summary>
    /// One sphere one unit above the rotated offset, with its radius widened by the attacker's
    /// collider half depth.
    /// </summary>
    private void HitDetectBy_OverlapSphere(HitDetectContext hitDetect) {
        Vector3 pivot = transform.rotation * hitDetect._hitDetectOffset + Vector3.up;
        Vector3 pos = transform.position + pivot;
        Collider[] cols = Physics.OverlapSphere(pos, GetComponent<Collider>().bounds.extents.z + hitDetect._hitDetectRadii, charLayerMask);
        foreach (Collider col in cols) {
            _currHitDetects.Add(col.transform);
        }
    }

    /// <summary>
    /// Clears the previous window's results, then runs the combo's detection method; any other
    /// method leaves the list empty.
    /// </summary>
    private void ProcessHitDetect_MeleeCombo(HitDetectContext hitDetect) {
        _currHitDetects.Clear();
        
        if (MeleeHitDetectMethod.e_HitDetect_Sphere == hitDetect._hitDetectMethod) {
            HitDetectBy_OverlapSphere(hitDetect);
        } else if (MeleeHitDetectMethod.e_HitDetect_Capsule == hitDetect._hitDetectMethod) {
            HitDetectBy_OverlapCapsule(hitDetect);
        }
    }
    #endregion [skill-related]

    #region [cam-ctrl-related]
    /// <summary>
    /// Stops movement and whatever hit, attack or run is active, hands over to the base cinematic,
    /// then freezes this controller with _doNotUpdate.
    /// </summary>
    public override void PlayCinematicAnim(string animName, float animSpeed, Vector3 pos, Quaternion rot, AnimationClip animClipToQueue) {
        StopCoroutine("Process_MoveChar_Simulated");
        if (IsHitState()) {
            StopCoroutine("Process_PCHit");
            ResetPCHitState();
        } else if (IsAttackState()) {
            StopAttackCoroutine();
        } else if (IsMovingState()) {
            _moveSpeed = 0;
            _moveDestPos = pos;

            GetComponent<Animation>()[_animContext.idleAnim.name].weight = 0f;
            GetComponent<Animation>()[_animContext.runAnim.name].weight = 0f;
        }

        base.PlayCinematicAnim(animName, animSpeed, pos, rot, animClipToQueue);

        _doNotUpdate = true;
    }

	/// <summary>
	/// With forceIdle, any hit or attack is stopped and idle (village or normal) starts before the
	/// base moves the character.
	/// </summary>
	public override void SetPositionForcely(Vector3 pos, bool forceIdle = true, bool applyVillageAnim = false) {
        if (_doNotUpdate) {
            return;
        }

		if (forceIdle) {
			if (IsHitState()) {
                StopCoroutine("Process_PCHit");
                ResetPCHitState();
			} else if (IsAttackState()) {
                StopAttackCoroutine();
			}

			_moveSpeed = 0;
			_moveDestPos = pos;

            GetComponent<Animation>().CrossFade(applyVillageAnim ? _animContext._villageAnimContext._idleAnim.name : _animContext.idleAnim.name, 0.1f, PlayMode.StopAll);
		}

		base.SetPositionForcely(pos, forceIdle, applyVillageAnim);
	}
    #endregion [cam-ctrl-related]

    /// <summary>
    /// True aborts the attack (clears queues, pelvis offset, material, clip weights, victims,
    /// effects, charge effects); false is a normal end. Both apply pending melee damage, remove the
    /// counter effect and, when flagged, the projectiles.
    /// </summary>
    private void ResetSkillAttackState(bool bForceCancel) {
        if (bForceCancel) {
            _meleeSkillQ.Clear();
            _projectileSkillQ.Clear();

            if (_applyRootMotion && null != _rootMotionComputer) {
                Vector3 localPelvisPos = _rootMotionComputer.pelvis.localPosition;
                localPelvisPos.x = 0;
                localPelvisPos.z = 0;
                _rootMotionComputer.pelvis.localPosition = localPelvisPos;
            }
            _isEasingOutRootMotion = false;
            _applyRootMotion = false;

            if (_isCustomMaterialApplied) {
				SetMaterial(null, PART_MATERIAL_TYPE.ALL);
				_isCustomMaterialApplied = false;
            }
        }

        // Uses the last selected skill; with -1 or an unknown index the skill-specific cleanup is
        // skipped.
        if (_skillList.ContainsKey(_selectedSkillIndex)) {
            TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
            if (SkillCategory.e_Melee == skill._skillCategory) {
                Process_QueueMeleeDamageNoti(-1);
                _isPreMeleeHitDetect = false;

                // The block effect is destroyed here only while still on combo 0; later combos
                // destroy it when they start.
                if (skill._meleeContext._isCounterAttack && 0 == _currMeleeComboIndex && null != skill._meleeContext._counterAttackCtx._preCounterAttackEffect) {
                    Destroy(skill._meleeContext._counterAttackCtx._preCounterAttackEffect.gameObject);
                }

                if (bForceCancel) {
                    ComboData[] combos = skill._meleeContext._combos;
                    foreach (ComboData combo in combos) {
                        GetComponent<Animation>()[combo._anim.name].layer = 0;
                        GetComponent<Animation>()[combo._anim.name].weight = 0;
                    }

                    _currMeleeComboIndex = -1;

                    for (int i = 0; i < MAX_TARGET_COUNT; i++) {
                        _currMeleeVictims[i] = null;
                    }

                    DestroySkillEffect();
                }
            } else if (SkillCategory.e_Projectile == skill._skillCategory) {
                if (bForceCancel) {
                    if (null != skill._projContext._anim) {				
                    GetComponent<Animation>()[skill._projContext._anim.name].layer = 0;
                    GetComponent<Animation>()[skill._projContext._anim.name].weight = 0;
                    }

                    if (null != skill._chargeContext._inst_chargingWeaponEffect1) {
                        EffectFactory.Instance.ReturnObject(skill._chargeContext._inst_chargingWeaponEffect1);
                    }

                    if (null != skill._chargeContext._inst_chargingWeaponEffect2) {
                        EffectFactory.Instance.ReturnObject(skill._chargeContext._inst_chargingWeaponEffect2);
                    }

                    _currProjectileComboIndex = -1;

                    ShowWeapons(true);
                }
                
                // Projectiles flagged to vanish on reset are returned in both modes.
                if (skill._projContext._destroyProjectileWhenReset) {
                    foreach (Transform proj in _currProjectiles) {
                        if (proj) {
                            EffectFactory.Instance.ReturnObject(proj.gameObject);
                        }
                    }
                }
            }
            ShowWeaponElementalEffect(true);
		}
		
        // Only an attack state is switched to idle, so a reset during a hit leaves the hit state
        // alone; in avatar mode the destination is pinned to where the character stands.
        if (IsAttackState()) {
            _charState = eCharState.e_Idle;

            if (JDConfig.Instance.IsAvatarMode()) {
                SetMove(transform.position);
            }
        }

        _rotYSpeed = 0;
    }

    /// <summary>
    /// Clears the death flags, snaps to idle, restores the name label, drops stale projectile
    /// damage and optionally restarts spawn invincibility.
    /// </summary>
    public override void Resurrect(int resultHp, int resultMp, bool bInvincible = true) {
        base.Resurrect(resultHp, resultMp, bInvincible);

        _isDeadAnimPlayed = false;
        _isDeadAnimPlayedRingOut = false;
        SmoothTransitToIdle(0f, true);
        
        _uiController.ShowPartyPCName(transform, LangID);

        ClearDamageSyncProjectileInfos();

        if (bInvincible) {
            // 최초에 너무 길면 리스폰 후에 아이들 상태처럼 보이는 문제가 있음...
            float resurrectInvincibleDuration = JDConfig.Instance.IsPVP_JuggernautMode() ? 2f : 3f;
            StartCoroutine("Process_ResurrectInvincible", resurrectInvincibleDuration);
        }
    }

    /// <summary>
    /// Zeroing the move clip weights first keeps run clips from blending into idle.
    /// </summary>
    private void SmoothTransitToIdle(float fadeInTime, bool bZeroOutMoveWeights) {
        if (bZeroOutMoveWeights) {
            ZeroOutMoveAnimWeights();
        }

        GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, fadeInTime, PlayMode.StopAll);
    }

    /// <summary>
    /// Becoming the juggernaut removes any active buff ball.
    /// </summary>
    public override void ToggleJuggernautState(bool active, uint maxHP, uint curHP, float speedFactor) {
        base.ToggleJuggernautState(active, maxHP, curHP, speedFactor);

        if (active) {
            removeItemAbnormal();
        }
    }

    /// <summary>
    /// Besides the base death, handles Tower HP visibility, label removal for ring-outs and
    /// labyrinth or tower rooms, the death coroutine, and PVP feedback when the local player scored
    /// the kill.
    /// </summary>
    public override void Kill(Transform attacker, Vector3 attackPos) {
        if (JDConfig.Instance.IsTower()) {
            InGameBossHPController.SetVisible(false);
        }

		base.Kill(attacker, attackPos);

		if (_isWaitForRingOut || JDConfig.Instance.IsLabyrinthOrTowerRoom()) {
			_uiController.HideMobHP(transform);
			_uiController.RemovePartyPCName(transform);
		}

		StartCoroutine("Process_PCDeath");

        if (JDConfig.Instance.IsPVP() && attacker == ObjectManager.Instance.GetLocalPC()) {
            if (null != DeathMatchHUD.Instance) {
                TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
                TorchCharacterController.TeamID attackerTeamID = attackerController.GetTeamID();
                // Savior feedback is given once for each teammate of the killer that this
                // character was attacking and that passes IsDDALPI.
                foreach (System.Collections.DictionaryEntry itor in ObjectManager.Instance.GetObjectTable()) {
                    Transform tr = itor.Value as Transform;
                    if (null == tr) {
                        continue;
                    }

                    TorchCharacterController controller = tr.GetComponent<TorchCharacterController>();
                    if (controller == attackerController) {
                        continue;
                    }

                    if (controller.GetTeamID() != attackerTeamID) {
                        continue;
                    }

                    if (controller.GetCurrAttacker() == transform && controller.IsDDALPI()) {
                        DeathMatchHUD.Instance.AddPvPActionFeedback(DeathMatchHUD.PVPActionFeedback.e_Savior, 0, 0);
                    }
                }

                // Kill-steal feedback needs some attacker to have dealt at least 60% of max HP
                // while the local player dealt at most 20%. With max 1000, 700 from one attacker
                // and 150 from the local player, the rates 0.7 and 0.15 trigger it.
                bool steelSuspect = false;
                float localPcApportionRate = 0;
                foreach (KeyValuePair<uint, int> kvp in _damageMap) {
                    float apportionRate = (float)kvp.Value / _MaxHP;

                    if (apportionRate >= 0.6f) {
                        steelSuspect = true;
                    }

                    if (kvp.Key == ObjectManager.Instance.GetLocalPCObjectId()) {
                        localPcApportionRate = (float)kvp.Value / _MaxHP;
                    }
                }

                if (steelSuspect && localPcApportionRate <= 0.2f) {
                    DeathMatchHUD.Instance.AddPvPActionFeedback(DeathMatchHUD.PVPActionFeedback.e_KillSteal, 0, 0);
                }
            }
        }
	}

    /// <summary>
    /// After the base change, PVP shows the HP bar to enemy teams and adds damage to _damageMap
    /// (hpDelta −35 adds 35); boss raid, labyrinth and tower show the bar and update the Tower boss
    /// bar.
    /// </summary>
    public override void ChangeHp(Transform attacker, int hpDelta, bool bCritical, DamageType dmgType, DebuffType debuffType, int resultHp) {
        base.ChangeHp(attacker, hpDelta, bCritical, dmgType, debuffType, resultHp);

        if (JDConfig.Instance.IsPVP()) {
			TorchPCLocalController localController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
			if (localController.GetTeamID() != GetTeamID()) {
				_uiController.ShowMobHP(transform);
			}

            // PVP : KillSteal률 판정을 위해
            if (null != attacker && hpDelta < 0) {
                TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
                if (JDConfig.Instance.IsPVP() && null != attackerController) {
                    if (_damageMap.ContainsKey(attackerController.GetObjectId())) {
                        _damageMap[attackerController.GetObjectId()] += -hpDelta;
                    } else {
                        _damageMap.Add(attackerController.GetObjectId(), -hpDelta);
                    }
                }
            }
        } else if (JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsLabyrinthOrTowerRoom()) {
            _uiController.ShowMobHP(transform);
            
            if (JDConfig.Instance.IsTower()) {
                InGameBossHPController.SetHP((float)_currHP, (float)_MaxHP);
            }
        }
    }

    public void OnDestory() {
        StopAllCoroutines();
    }

    /// <summary>
    /// A destroyed character stops all of this controller's coroutines, including attacks, and is
    /// removed from the victim slots.
    /// </summary>
    public override void OnDestoryChar(Transform deadChar) {
        base.OnDestoryChar(deadChar);

        StopAllCoroutines();

        for (int i = 0; i < MAX_TARGET_COUNT; i++) {
            if (null != _currMeleeVictims[i] && _currMeleeVictims[i] == deadChar) {
                _currMeleeVictims[i] = null;
            }
        }

        if (JDConfig.Instance.IsTower()) {
            InGameBossHPController.SetVisible(false);
        }
    }

	#region [hit - related]
    /// <summary>
    /// Returns hit clips to layer 0 with no weight, turns off the stun effect and fades instantly
    /// to idle, unless death is reserved.
    /// </summary>
    private void ResetPCHitState() {
        _applyRootMotion = false;

        EnableStunEffect(false);
        if (false == IsDeadReserved()) {
            GetComponent<Animation>()[_animContext.hit_knockdownAnim.name].layer = 0;
            GetComponent<Animation>()[_animContext.hit_standingAnim.name].layer = 0;
            GetComponent<Animation>()[_animContext.hit_stunAnim.name].layer = 0;
            GetComponent<Animation>()[_animContext.hit_falldownAnim.name].layer = 0;
            GetComponent<Animation>()[_animContext.hit_knockdownAnim.name].weight = 0;
            GetComponent<Animation>()[_animContext.hit_standingAnim.name].weight = 0;
            GetComponent<Animation>()[_animContext.hit_stunAnim.name].weight = 0;
            GetComponent<Animation>()[_animContext.hit_falldownAnim.name].weight = 0;
            _charState = eCharState.e_Idle;
            GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0);
        }
    }

    /// <summary>
    /// Plays one hit reaction from _pcHitArg: it stops attacks, picks the clip and state from the
    /// hit case, waits for the clip or stun time, then blends to idle.
    /// </summary>
    private IEnumerator Process_PCHit() {
        if (IsAttackState()) {
            StopAttackCoroutine();
        }
        ResetPCHitState();

		Transform attacker = _pcHitArg.attacker;
		HitStatusAttr attr = _pcHitArg.attr;
        float pushRotation = _pcHitArg.pushRotation;

		bool isKnockdowned = HitStateCase.e_HitState_Knockdown == attr.hitStateCase || HitStateCase.e_HitState_FallDown == attr.hitStateCase;
		if (isKnockdowned) {
			// Knockdowns face away from the push direction (180 + pushRotation).
			transform.rotation = Quaternion.Euler(0, 180 + pushRotation, 0);	// 공격자로부터 끌려간다는 느낌...
		}

		string hitAnimName = string.Empty;
		float hitAnimSpeed = 1.0f;
        _applyRootMotion = isKnockdowned;
		if (HitStateCase.e_HitState_Standing == attr.hitStateCase) {
			_charState = eCharState.e_Hit_Standing;
			hitAnimName = _animContext.hit_standingAnim.name;
			hitAnimSpeed = _animContext.hit_standingAnimPlayRate;
		} else if (HitStateCase.e_HitState_Knockdown == attr.hitStateCase) {
			_charState = eCharState.e_Hit_Knockdowned;
            // The extra knockdown clips are used only outside server control and when an index is
            // given.
            if (false == JDConfig.Instance.IsServerControl() && -1 != attr.extraKnockdownAnimIndex) {
                hitAnimName = _animContext._extraHitKnockdownAnims[attr.extraKnockdownAnimIndex].name;
            } else {
			    hitAnimName = _animContext.hit_knockdownAnim.name;
            }
			hitAnimSpeed = _animContext.hit_knockdownAnimPlayRate;
		} else if (HitStateCase.e_HitState_FallDown == attr.hitStateCase) {
			_charState = eCharState.e_Hit_FallDown;
			hitAnimName = _animContext.hit_falldownAnim.name;
			hitAnimSpeed = _animContext.hit_falldownAnimPlayRate;
		} else if (HitStateCase.e_HitState_Stunned == attr.hitStateCase) {
			_charState = eCharState.e_Hit_Stunned;
			if (string.IsNullOrEmpty(attr.customStunAnimName)) {
				hitAnimName = _animContext.hit_stunAnim.name;
				EnableStunEffect(true);
			} else {
                _applyRootMotion = true;
				hitAnimName = attr.customStunAnimName;
			}
            hitAnimSpeed = _animContext.hit_stunAnimPlayRate;
        }

		AnimationState hitAnimState = GetComponent<Animation>()[hitAnimName];
		hitAnimState.layer = 1;
		hitAnimState.time = 0;
		// A play rate of 0 is treated as 1, which keeps the waits below finite.
		hitAnimState.speed = 0 == hitAnimSpeed ? 1 : hitAnimSpeed;
		GetComponent<Animation>().CrossFade(hitAnimState.name, 0.1f, PlayMode.StopAll);

		const float HIT_ANIM_BLEND_OUT_MARGIN_TIME = 0.2f;
		float playTime = hitAnimState.length - HIT_ANIM_BLEND_OUT_MARGIN_TIME;
		// Stun lasts the attribute's duration; other hits last the clip length minus the 0.2 s
		// margin. Both are divided by speed: a 2.0 s knockdown at rate 1.25 waits 1.44 s and then
		// blends for 0.16 s.
		float hitStateDuration = eCharState.e_Hit_Stunned == _charState ? attr.stunDuration : playTime;
		yield return new WaitForSeconds(hitStateDuration / hitAnimState.speed);

		// A near-zero weight means another clip already took over, so idle starts without a fade.
		bool isOccuredLagAnimEnd = GetComponent<Animation>()[hitAnimState.name].weight < 0.01f;

        EnableStunEffect(false);
        _isEasingOutRootMotion = _applyRootMotion;
		_applyRootMotion = false;

        GetComponent<Animation>()[hitAnimState.name].layer = 0;
        GetComponent<Animation>()[_animContext.idleAnim.name].time = 0;

		if (isOccuredLagAnimEnd) {
			GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, 0f);
		} else {
			float adjustedBlendOutTime = HIT_ANIM_BLEND_OUT_MARGIN_TIME / hitAnimState.speed;
			GetComponent<Animation>().CrossFade(_animContext.idleAnim.name, adjustedBlendOutTime);   // not stopAll
			yield return new WaitForSeconds(adjustedBlendOutTime);
		}

        GetComponent<Animation>()[hitAnimState.name].weight = 0;
        _isEasingOutRootMotion = false;
        if (false == IsDeadReserved()) {
            _charState = eCharState.e_Idle;
        }
    }

    /// <summary>
    /// Starts from the default priorities, or the solo PVP ones, then takes the skill's:
    /// hitSkillIndex, or the current attack when it is -1; projectiles use the skill's values,
    /// melee those of the given or current combo.
    /// </summary>
    public override ResistPriority GetResistPriority(int hitSkillIndex, int comboIndex) {
        ResistPriority hitResistPriority = new ResistPriority(_resistPriority._hitStateResistPriority, _resistPriority._pushResistPriority);

        if (JDConfig.Instance.IsPVP_Solo()) {
            hitResistPriority = new ResistPriority(_resistPVPSoloPriority._hitStateResistPriority, _resistPVPSoloPriority._pushResistPriority);
        }

        // _selectedSkillIndex와 hitSkillIndex 은 다를 수 있다(경우 ...)
        int skillIndex = -1;
        if (-1 != hitSkillIndex) {
            skillIndex = hitSkillIndex;
        } else if (IsAttackState()) {
            skillIndex = _selectedSkillIndex;
        }

        if (false == _skillList.ContainsKey(skillIndex)) {
            return hitResistPriority;
        }

        TorchPCSkillMgr.Skill skill = _skillList[skillIndex];
        if (null == skill) {
            return hitResistPriority;
        }

		if (SkillCategory.e_Projectile == skill._skillCategory) {
            // 투사체 공격인 경우
            hitResistPriority._hitStateResistPriority = skill._projContext._resistPriority._hitStateResistPriority;
            hitResistPriority._pushResistPriority = skill._projContext._resistPriority._pushResistPriority;
        } else if (SkillCategory.e_Melee == skill._skillCategory) {
            int meleeComboIndex = comboIndex != -1 ? comboIndex : _currMeleeComboIndex;
            if (meleeComboIndex < 0 || comboIndex >= skill._meleeContext._combos.Length) return hitResistPriority;

            ComboData combo = skill._meleeContext._combos[meleeComboIndex];
            if (null == combo) {
                return hitResistPriority;
            }

            hitResistPriority._hitStateResistPriority = combo._resistPriority._hitStateResistPriority;
            hitResistPriority._pushResistPriority = combo._resistPriority._pushResistPriority;
        }

        return hitResistPriority;
    }

    /// <summary>
    /// Decides whether a hit starts the full hit reaction. Invincible attacks ignore it; in PVP a
    /// current skill with a higher priority than the last hit keeps attacking. A hit while knocked
    /// down starts nothing.
    /// </summary>
    private void StartHitState(Transform attacker, HitStatusAttr attr, ref bool isGoToHitState, ref bool isPushBack, float pushRotation) {
        bool inIvcAtkState = IsInvincibleAttackState();
        if (inIvcAtkState) {
            isGoToHitState = false;
            isPushBack = false;
            return;
        }

        if (JDConfig.Instance.IsPVP()) {
            if (isGoToHitState && IsAttackState() && -1 != _selectedSkillIndex) {
                TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
                if (null != currSkill && currSkill._pvpPriority > _lastHit_PVPPriority) {
                    isGoToHitState = false;
                }
            }  
        }

        bool isHitFromHitState = isGoToHitState;
        if (isHitFromHitState && false == IsKnockdowned()) {
            // 히트 상태가 아닐 때 때리면
            if (IsAttackState()) {
                StopAttackCoroutine();
            }

            StopCoroutine("Process_PCHit");
            ResetPCHitState();
            _pcHitArg.attacker = attacker;
            _pcHitArg.attr = attr;
            _pcHitArg.pushRotation = pushRotation;
            StartCoroutine("Process_PCHit");
        } else if (!isHitFromHitState && null != attacker && false == attr.doNotApplyDamage && false == IsAttackState() && CanHitReacting()) {
            // 히트 상태는 아니지만 히트 상태에 들어가지 않으면
            StopCoroutine("Process_HitReaction");
            StartCoroutine("Process_HitReaction");
        }
    }

    /// <summary>
    /// Applies the PVP gates in order: juggernaut target, random roll or rage, attacker needing a
    /// local controller (otherwise flags stay as they are), the character's own invincible or
    /// resisting skill, buff resistance, then the PVP priority comparison.
    /// </summary>
    public void CalcResist_PVP(Transform attacker, int hitSkillIndex, int comboIndex, HitStatusAttr attr, ref bool isGotoHitState, ref bool isPushBack) {
        if (JDConfig.Instance.IsPVP_JuggernautMode() && _objectId == DeathMatchContext.Instance._deathMatchInfo.juggernautInfo.objectId) {
            isGotoHitState = false;
            isPushBack = attr.forcePushBack;
            return;
        }

        int randomValue = Random.Range(1, 100);
        if (randomValue > _PVPPushRandomPercent || _isRageMode) {
            isGotoHitState = false;
            isPushBack = false;
            return;
        }
        
        const int ATTACK_HARDNESS_LEVEL = 2;

        int attackerPVPPriority = ATTACK_HARDNESS_LEVEL;
        int locPlayerPVPPriority = ATTACK_HARDNESS_LEVEL;

        TorchPCLocalController locPlayerController = attacker.GetComponent<TorchPCLocalController>();
        if (null == locPlayerController) {
            return;
        }

        if (IsAttackState() && -1 != _selectedSkillIndex) {
            bool isAttackCurrSkillHitPushResist = false == locPlayerController.IsInvincibleAttackState(true) && _skillList[_selectedSkillIndex]._isHitPushResist;
            if (_skillList[_selectedSkillIndex]._isInvincible) {
                isGotoHitState = false;
                isPushBack = false;
                return;
            } else if (isAttackCurrSkillHitPushResist) {
                isGotoHitState = false;
                isPushBack = attr.forcePushBack;
                return;
            }
        }

        if (_isBuffHitPushResistState.Value) {
            isGotoHitState = false;
            isPushBack = false;
            return;
        }
        
        TorchPCSkillMgr.Skill attackerCurrSkill = locPlayerController.GetSkill(hitSkillIndex);
        if (null != attackerCurrSkill) {
            attackerPVPPriority = attackerCurrSkill._pvpPriority;
        }
        
        TorchPCSkillMgr.Skill targetCurrSkill = null;
        if (IsAttackState() && -1 != _selectedSkillIndex) {
            targetCurrSkill = _skillList[_selectedSkillIndex];
            if (null != targetCurrSkill) {
                locPlayerPVPPriority = targetCurrSkill._pvpPriority;
            }
        }

        // On equal priority, a lower attacker hit priority cancels the hit state, and push-back is
        // cancelled when the attacker's push priority is not higher, unless forced.
        if (attackerPVPPriority == locPlayerPVPPriority) {
            // 동일 경직도인 경우 프레임 체크

            ResistPriority locPlayerResistPriority = GetResistPriority(-1, -1);
            ResistPriority attackerResistPriority = locPlayerController.GetResistPriority(hitSkillIndex, comboIndex);
            
			if (isGotoHitState && ((attackerResistPriority._hitStateResistPriority) < (locPlayerResistPriority._hitStateResistPriority))) {
                isGotoHitState = false;
            }

            if (isPushBack && false == attr.forcePushBack && ((attackerResistPriority._pushResistPriority) <= (locPlayerResistPriority._pushResistPriority))) {
                isPushBack = false;
            }
        } else if (attackerPVPPriority > locPlayerPVPPriority) {
            // Do nothing
        } else {
            isGotoHitState = false;
            isPushBack = attr.forcePushBack;
        }
    }

	public override int GetCurrAttackSkillIndex() {
		return _selectedSkillIndex;
	}

    /// <summary>
    /// Applies a hit's reaction: PVP skips local-response hits from player attackers and may
    /// trigger the counter block; other modes use CalcResist. Then the hit state, push-back and
    /// debuffs are applied.
    /// </summary>
    public override void HitEffect(Transform attacker, int hitSkillIndex, int comboIndex, DamageType damageType, HitStatusAttr attr, float pushRotation, bool applyLocalHitResponse, bool applyNetSyncResponse = false) {
        Vector3 attackerPos = attacker.position;

        bool isGoToHitState = HitStateCase.e_HitState_None != attr.hitStateCase;
        bool isPushBack = attr.pushBackDuration > 0.01f;
        bool isIvcAtkState = IsInvincibleAttackState() || _isBuffInvincibleState.Value;     // 히트 여부 결정에 영향을 주는 또다른 무적 상태(투기 - 스매시 차지 공격)
        bool isPVP = JDConfig.Instance.IsPVP();

        bool isAttackerPC = false;
        if (IsDeadReserved()) {
            return;
        }

        if (null != attacker) {
            TorchPCLocalController attackerController = attacker.GetComponent<TorchPCLocalController>();
            bool isAvatarSimul = JDConfig.Instance.IsAvatarMode();
            if (null != attackerController || isAvatarSimul) {
                isAttackerPC = true;
            }
        }

        if (isPVP) {
            if (isAttackerPC) {
                if (applyLocalHitResponse) {
                    return;
                } else if (false == isIvcAtkState) {
                    ApplySkillDebuffState(attacker, attr);
                }
            }

            if (eCharState.e_SkillAttack_Melee == _charState && -1 != _selectedSkillIndex) {
                TorchPCSkillMgr.Skill_Melee currMeleeSkill = _skillList[_selectedSkillIndex]._meleeContext;
                // On combo 0 of a counter-attack skill, once the clip has reached the next-combo
                // time, the character turns to the attacker and plays the block reaction.
                if (currMeleeSkill._isCounterAttack && 0 == _currMeleeComboIndex && GetComponent<Animation>()[_currAttackAnimName].time >= currMeleeSkill._combos[_currMeleeComboIndex]._nextFrameTime) {
                    Vector3 delta = attacker.position - transform.position;
                    delta.y = 0;
                    transform.rotation = Quaternion.LookRotation(delta);

                    StartCoroutine(Process_BlockReaction());
                }
            }
        } else {
            CalcResist(attacker, hitSkillIndex, comboIndex, attr, ref isGoToHitState, ref isPushBack);
        }

		if (null != attr && false == attr.doNotApplyDamage) {	
			StartHitState(attacker, attr, ref isGoToHitState, ref isPushBack, pushRotation);

            // Push-back is skipped while knocked down unless the push distance is negative.
            bool needPushByHit = false == IsKnockdowned() && isPushBack;
            if (attr.pushBackDist < -0.01f) {
                needPushByHit = isPushBack;
            }

			if (needPushByHit) {
				TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
				if (null != attackerController) {
					StopCoroutine("Process_PushByHit");
					_currPushContext.SetContext(attackerController.GetObjectId(), pushRotation, attr.pushBackDist, attr.pushBackDuration, transform);
					StartCoroutine("Process_PushByHit", attacker);
				}
			}

            if (false == isPVP || false == isAttackerPC || (isPVP && false == applyLocalHitResponse)) {
                if (false == isIvcAtkState) {
                    ApplySkillDebuffState(attacker, attr);
                }
            }
		}
    }

    protected override void ClearSyncMove() {
        ClearPosSync();
    }

	/// <summary>
	/// A hit confirmed by the base during a ring-out also ends any running attack.
	/// </summary>
	public override bool ProcessHit_Simulated(Transform attacker, Vector3 attackPos, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType,DamageNoti.TargetInfo targetInfo, obritia.Common.DebuffInfo debuffInfo) {
        if (_doNotUpdate) {
            return false;
        }

        if (!base.ProcessHit_Simulated(attacker, attackPos, skillIndex, comboIndex, hitDetectIndex, damageType, targetInfo, debuffInfo)) {
            return false;
        }

        if (_isWaitForRingOut) {
            StopAttackCoroutine();
        }

        return true;
    }

    /// <summary>
    /// Both attack coroutines are stopped by name, which works because they are also started by
    /// name, and the flags and charge state reset.
    /// </summary>
    private void StopAttackCoroutine() {
        StopCoroutine("ProcessSkillAttack_Melee");
        _isSkillAttackMelee = false;

        StopCoroutine("ProcessSkillAttack_Projectile");
        _isSkillAttackProjectile = false;

        ResetSkillAttackState(true);
        _currChargeSkillType = ChargeSkillType.e_None;
    }

	/// <summary>
	/// Stops attacks and hits, retargets the local player if it targeted this character, clears
	/// effects and the buff ball, then plays the death or ring-out clip.
	/// </summary>
	private IEnumerator Process_PCDeath() {
        ClearPosSync();
        StopAttackCoroutine();

        TorchPCLocalController pcController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if (null != pcController && pcController.GetMainTarget() == transform) {
            // The local player picks a new automatic target within 15 units.
            pcController.SetAutoTarget(15f);
        }

        if (IsHitState()) {
            StopCoroutine("Process_PCHit");
            ResetPCHitState();
        }

		turnOffAllInGameEffects();

        removeItemAbnormal();

        if (null != _dieSounds && 0 < _dieSounds.Length) {
            PlaySound(_dieSounds[Random.Range(0, _dieSounds.Length)]);
        }

        _charState = eCharState.e_Dead;
        _moveSpeed = 0;
        _isDeadAnimPlayed = true;
        _isDeadAnimPlayedRingOut = _isWaitForRingOut;
        _mainTarget = null;
        _isUpdatingElementalHitColor = false;

        string deadAnim = _isWaitForRingOut ? _animContext.ringOutAnim.name : _animContext.dead_standingAnim.name;

        _applyRootMotion = _isWaitForRingOut;
        // Layer 30 puts the death clip above everything else, and ClampForever holds its last
        // frame.
        GetComponent<Animation>()[deadAnim].layer = 30;
        GetComponent<Animation>()[deadAnim].speed = _animContext.deadAnimPlayRate;
        GetComponent<Animation>()[deadAnim].time = 0;
        GetComponent<Animation>()[deadAnim].wrapMode = WrapMode.ClampForever;
        GetComponent<Animation>().CrossFade(deadAnim, 0.1f, PlayMode.StopAll);
        // The coroutine ends 8 seconds after the clip, clearing the ring-out flag and root motion.
        yield return new WaitForSeconds(GetComponent<Animation>()[deadAnim].length/GetComponent<Animation>()[deadAnim].speed + 8f);
        _isWaitForRingOut = false;
        _applyRootMotion = false;
    }

    #endregion [hit - related]

    #region [pcs-custom-schema]
    /// <summary>
    /// Instantiates a fresh level-up effect parented 0.1 units above the character's origin.
    /// </summary>
    public void LevelUpEffect() {
        Transform effect = Instantiate(_levelUpEffectPrefab, transform.position, transform.rotation) as Transform;
        effect.parent = transform;
        effect.localPosition = 0.1f * Vector3.up + Vector3.zero;
    }
    #endregion [pcs-custom-schema]

    #region [pvp - logic]
    /// <summary>
    /// True while attacking with an invincible skill; with checkUltimateSkill only invincible
    /// ultimate skills count.
    /// </summary>
    public override bool IsInvincibleAttackState(bool checkUltimateSkill = false) {
        if (IsAttackState() && -1 != _selectedSkillIndex) {
            bool cond = checkUltimateSkill ? _skillList[_selectedSkillIndex]._levelData.SkillGroup == ULTIMATE_SKILL_GROUPINDEX : true;
            
            return _skillList[_selectedSkillIndex]._isInvincible && cond;
        }

        return false;
    }
    #endregion [pvp - logic]

    /// <summary>
    /// Returns the stored final charge ratio for charge skills and 0 for any other skill or an
    /// unknown index.
    /// </summary>
    public override float GetCurrSkillChargeRatio(int skillIndex) {
        float ratio = 0f;
        if (_skillList.ContainsKey(skillIndex) && _skillList[skillIndex]._chargeContext._isChargeSkill) {
            ratio = _skillList[skillIndex]._chargeContext._finalChargeRatio;
        }

        return ratio;
    }

    /// <summary>
    /// Handles a hit detected on this client after the base accepts it: avatar-mode counter, hit
    /// sound, red flash, a hit request to the server when needed, projectile damage sync, and the
    /// attacker's AI notification.
    /// </summary>
    public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, int damage, HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY) {
        if (!base.ProcessHit_Local(attacker, skillIndex, comboIndex, hitDetectIndex, damageType, damage, applyAttr, isProjectile, isCritical, skillStartPos, skillStartRotY)) {
            return false;
        }

        // 카운터 어택 성공 시 다음 콤보 시전
        if (JDConfig.Instance.IsAvatarMode()) {
            if (eCharState.e_SkillAttack_Melee == _charState && -1 != _selectedSkillIndex) {
                TorchPCSkillMgr.Skill_Melee currMeleeSkill = _skillList[_selectedSkillIndex]._meleeContext;
                if (currMeleeSkill._isCounterAttack && 0 == _currMeleeComboIndex) {
                    // In avatar mode a hit before the counter combo's next-combo time triggers
                    // combo 1 as the counter; a later hit plays the block reaction.
                    if (GetComponent<Animation>()[_currAttackAnimName].time < currMeleeSkill._combos[0]._nextFrameTime) {
                        // simulated(target) try counter attack
                        Skill_Simulated(transform.position, attacker, attacker.position, transform.rotation.eulerAngles.y, _selectedSkillIndex, 1, 1.0f, Network.Instance._currRoomSyncTick);
                    } else {
                        Vector3 delta = attacker.position - transform.position;
                        delta.y = 0;
                        transform.rotation = Quaternion.LookRotation(delta);

                        StartCoroutine(Process_BlockReaction());
                    }
                }
            }
        }

        PlayHitSound(attacker, (int)skillIndex);

        bool isLocalPCAttacked = attacker == ObjectManager.Instance.GetLocalPC();

        // Red color flicker effect
        if (false == IsInvincibleAttackState() && false == applyAttr.doNotApplyDamage) {
            StopCoroutine("UpdateCharHitColor");
            StartCoroutine("UpdateCharHitColor", applyAttr);
            if (isLocalPCAttacked) {
                showHitEffect(damageType, applyAttr._hitEffectIndex);
            }
        }

        bool mustSendHitReq = false;
        if (JDConfig.Instance.IsServerControl()) {
            // A hit request goes out when the local player is the attacker or in avatar mode.
            mustSendHitReq = isLocalPCAttacked || JDConfig.Instance.IsAvatarMode();
            if (mustSendHitReq) {
                TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
                if (null != attackerController) {
                    float chargeRatio = attackerController.GetCurrSkillChargeRatio((int)skillIndex);

                    uint ringOutID = 0;
                    Vector3 ringOutPos = Vector3.zero;

                    bool isGoToHitState = HitStateCase.e_HitState_None != applyAttr.hitStateCase;
                    bool isPushBack = applyAttr.pushBackDuration > 0.01f;
                    CalcResist_PVP(attacker, (int)skillIndex, (int)comboIndex, applyAttr, ref isGoToHitState, ref isPushBack);

                    if (isGoToHitState) {
                        if (applyAttr.hitStateCase == HitStateCase.e_HitState_Knockdown || isPushBack) {
                            const float DEFAULT_KNOCKDOWN_RAYCAST_DIST = 5.5f;

                            float raycastLen = applyAttr.hitStateCase == HitStateCase.e_HitState_Knockdown ? DEFAULT_KNOCKDOWN_RAYCAST_DIST : applyAttr.pushBackDist;
                            if (raycastLen > Mathf.Epsilon) {
                                // The ray starts 0.3 units up and follows the attacker's
                                // skill-start yaw; knockdowns check 5.5 units and pushes check
                                // their push distance.
                                Vector3 rayDir = Quaternion.Euler(0, skillStartRotY, 0) * Vector3.forward;
                                RaycastHit hit;
                                if (Physics.Raycast(transform.position + 0.3f * Vector3.up, rayDir, out hit, raycastLen, bgRingOutCollisionLayerMask)) {
                                    RingOutObjBehaviour ringOutObj = hit.transform.parent.GetComponent<RingOutObjBehaviour>();
                                    if (null != ringOutObj) {
                                        ringOutID = (uint)ringOutObj._objectId;
                                        ringOutPos = hit.point;

                                        mustSendHitReq = false; // 링아웃 링크 아웃이 이미 반영되었으므로 별도 패킷 필요 없음
                                    }
                                }
                            }
                        }
                    }

                    // 스턴 상태는 자체로 공격 할 수 없으므로....
                    if (HitStateCase.e_HitState_Stunned == applyAttr.hitStateCase) {
                        mustSendHitReq = false;
                    }

                    if (JDConfig.Instance.IsAvatarMode()) {
                        HitEffect(attacker, (int)skillIndex, (int)comboIndex, damageType, applyAttr, skillStartRotY, false/*applyLocalHitApply*/);
                        if (false == IsInvincibleAttackState()) {
                            Network.Instance.SendHitReq(attackerController, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical, chargeRatio, ringOutPos, ringOutID, false/*projectileNeedDamageSync*/, isGoToHitState, isPushBack/*isPushBack*/, false /* applyNetSyncResponse */);
                        }
                    } else {
                        Network.Instance.SendHitReq(attackerController, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical, chargeRatio, ringOutPos, ringOutID, false/*projectileNeedDamageSync*/, isGoToHitState, isPushBack/*isPushBack*/, false /* applyNetSyncResponse */);
                    }
                }
            }
        }

        // Lets the attacking remote controller apply the matching server notice for this
        // projectile hit.
        if (isProjectile) {
            // projectile-damage-sync
            // attacker must be e_Character_Simulated
            TorchPCSimulatedController simulAttacker = attacker.GetComponent<TorchPCSimulatedController>();
            if (null != simulAttacker) {
                simulAttacker.Process_NetworkDamageSyncWithProjectile(this, skillIndex, comboIndex, hitDetectIndex);
            }
        }

        if (null != attacker) {
            TorchAIStrategy attackerAI = attacker.GetComponent<TorchAIStrategy>();
            if (null != attackerAI) {
                attackerAI.AttackHit_Local(this, skillIndex, comboIndex, hitDetectIndex, damage, applyAttr);
            }
        }

        return true;
    }

    /// <summary>
    /// Records the attacker and attributes with zero damage for debuffed hits before the base
    /// applies them.
    /// </summary>
    protected override bool ApplySkillDebuffState(Transform attacker, HitStatusAttr attr) {
        if (null == attacker) {
            return false;
        }

		if (DebuffType.Debuff_None != attr._debuffContext._debuffType) {
			_debuffAttackContext.attacker = attacker;
			_debuffAttackContext.damage = 0;
			_debuffAttackContext.attr = attr;
		}

		return base.ApplySkillDebuffState(attacker, attr);
	}

    /// <summary>
    /// Item ids 900901 and 900902 leave the buff ball alone. Every other id first removes the
    /// current ball; the four ids below then show their PVP effect and become the new ball, and
    /// 900905 also sets the buff-ball speed factor to 1.2.
    /// </summary>
    public override void UseItem(ItemData itemData, float elapsedTime) {
        // 소환수 사용 시 버프볼 제거하지 않음
        switch (itemData.id) {
        case 900901:
        case 900902:
            return;
        }

        if (null != _curBuffBall) {
            removeItemAbnormal();
        }

        switch (itemData.id) {
        case 900903:
            Show_PVPEffect(PVPEffectType.e_PowerUp, true);
            AddItemAbnormal(itemData, elapsedTime);
            break;

        case 900904:
            Show_PVPEffect(PVPEffectType.e_DefenseUp, true);
            AddItemAbnormal(itemData, elapsedTime);
            break;

        case 900905:
            SetBuffBallMoveSpeedFactor(1.2f);
            Show_PVPEffect(PVPEffectType.e_MoveSpeedUp, true);
            AddItemAbnormal(itemData, elapsedTime);
            break;

        case 900906:
            Show_PVPEffect(PVPEffectType.e_AcquireUltimateSkill, true);
            AddItemAbnormal(itemData, elapsedTime);
            break;
        }
    }

    /// <summary>
    /// Reverses what UseItem set up for the current ball, then clears it and its elapsed time.
    /// </summary>
    private void removeItemAbnormal() {
        if (null == _curBuffBall) {
            return;
        }

        switch (_curBuffBall.id) {
        case 900903:
            Show_PVPEffect(PVPEffectType.e_PowerUp, false);
            break;

        case 900904:
            Show_PVPEffect(PVPEffectType.e_DefenseUp, false);
            break;

        case 900905:
            ResetBuffBallMoveSpeedFactor();
            Show_PVPEffect(PVPEffectType.e_MoveSpeedUp, false);

            break;

        case 900906:
            Show_PVPEffect(PVPEffectType.e_AcquireUltimateSkill, false);
            break;
        }

        _curBuffBall = null;
        _curBuffBallElapsedTime = 0;
    }

    /// <summary>
    /// Sets the duration on the passed item data: 600 s for 900906, 30 s otherwise. elapsedTime is
    /// time already used, so 12 s of a 30 s ball leaves 18 s.
    /// </summary>
    private void AddItemAbnormal(ItemData itemData, float elapsedTime) {
        _curBuffBall = itemData;
        _curBuffBallElapsedTime = elapsedTime;

        // PVP - 버프볼 지속시간 10분 => 버프볼 사용 시 임시 변경... ㅠㅠ
        if (itemData.id == 900906) {
            _curBuffBall.duration = 60.0f * 10;
        } else {
            _curBuffBall.duration = 30.0f;
        }
    }

    /// <summary>
    /// Advances the buff ball's time each frame and removes it once the duration is passed.
    /// </summary>
    private void UpdateItemAbnormal() {
        if (null == _curBuffBall) {
            return;
        }

        _curBuffBallElapsedTime += Time.deltaTime;
        if (_curBuffBallElapsedTime > _curBuffBall.duration) {
            removeItemAbnormal();
        }
    }

	/// <summary>
	/// Shows the avatar weapon effect when the avatar weapon is visible; otherwise the first
	/// equipped weapon shows each elemental option, or MAX_OPTION when it has none.
	/// </summary>
	public override void ShowWeaponEffect(bool showScaleUpEffect) {
        if (IsAvatarWeaponVisible()) {
            DisplayAvatarWeaponEffect(showScaleUpEffect);
        } else {
            foreach (ItemInfo itemInfo in _info.items) {
                ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
                if (null != itemData && itemData.IsWeapon() && itemInfo.status == ItemStatus.EQUIPED) {
                    bool elementalWeapon = false;
                    foreach (ItemOption option in itemInfo.options) {
                        switch ((ItemData.OptionName)(int)option.index) {
                        case ItemData.OptionName.ADD_DEBUFF_FIRE:
                        case ItemData.OptionName.ADD_DEBUFF_ICE:
                        case ItemData.OptionName.ADD_DEBUFF_POISON:
                        case ItemData.OptionName.ADD_DEBUFF_LIGHT:
                            DisplayWeaponElemental((ItemData.OptionName)(int)option.index, showScaleUpEffect);
                            elementalWeapon = true;
                            break;
                        default:
                            break;
                        }
                    }
                    if (false == elementalWeapon) {
                        DisplayWeaponElemental(ItemData.OptionName.MAX_OPTION, showScaleUpEffect);
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Attack speed combines the base factor with the stat rate; skill clip speeds multiply by it.
    /// </summary>
    public override float GetAttackSpeedRate() {
        return AttackSpeedFactor * CharStat.AttackSpeedRate;
    }

    public TorchPCSkillMgr.Skill GetSkill(int skillIndex) {
        if (!_skillList.ContainsKey(skillIndex)) {
            return null;
        }
        return _skillList[skillIndex];
    }

    #region [item equip]
    /// <summary>
    /// Replaces the first item of the same category, whatever its status, and then re-equips every
    /// part.
    /// </summary>
    public void ChangeParts(ItemInfo itemInfo) {
        ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
        if (null == itemData) {
            return;
        }

        ItemInfo detachedItemInfo = null;

        foreach (ItemInfo item in _info.items) {
            ItemData searchData = JDItemTable.GetItemData(item.itemType);
            if (null == searchData) {
                continue;
            }

            if (searchData.category == itemData.category) {
                detachedItemInfo = item;
                break;
            }
        }

        if (null != detachedItemInfo) {
            _info.items.Remove(detachedItemInfo);
        }

        _info.items.Add(itemInfo);

        EquipAllParts();
    }

    /// <summary>
    /// Only wings and avatar items can be removed; avatar weapon and costume data are cleared
    /// before every part is re-equipped.
    /// </summary>
    public void UnequipParts(ItemInfo itemInfo) {
        ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
        if (null == itemData) {
            Debug.LogError("cannot find item type - " + itemInfo.itemType);
            return;
        }

        if (false == itemData.IsWing() && false == itemData.IsAvatar()) {
            return;
        }

        ItemInfo detachedItemInfo = null;

        foreach (ItemInfo item in _info.items) {
            ItemData searchData = JDItemTable.GetItemData(item.itemType);
            if (null == searchData) {
                Debug.LogError("cannot find item type - " + item.itemType);
                continue;
            }

            if (itemData.category == searchData.category) {
                detachedItemInfo = item;
                break;
            }
        }
            
        if (itemData.IsAvatarWeapon()) {
            AvatarWeaponItemData = null;
        } else if (itemData.IsAvatarCostume()) {
            AvatarCostumeItemData = null;
        }

        if (null != detachedItemInfo) {
            _info.items.Remove(detachedItemInfo);
        }

        EquipAllParts();
    }

    /// <summary>
    /// Recreates the legend body effect for the first set with at least four equipped armour
    /// pieces; the inventory version is placed 40 units above the pelvis instead of 0.4.
    /// </summary>
    public void ApplyLegendSetItemEffect(bool isInven) {
        if (null != _setItemLegendEffect) {
            _setItemLegendEffect.parent = null;
            Destroy(_setItemLegendEffect.gameObject);
            _setItemLegendEffect = null;
        }

        if (null == _rootMotionComputer) {
            _rootMotionComputer = transform.GetComponent<RootMotionComputer>();
        }

        foreach (TorchGlobalPrefabs.LegendSetItemEffect setEffect in TorchGlobalPrefabs.Instance._setItemEffects) {
            if (GetEquipedSetItemCount((uint)setEffect._setId, true) >= 4) {
                if (isInven) {
                    _setItemLegendEffect = (Instantiate(setEffect._setItemBodyEffectInven, _rootMotionComputer.pelvis.position + 40 * Vector3.up, transform.rotation) as Transform);
                    _setItemLegendEffect.parent = _rootMotionComputer.pelvis;
                } else {
                    _setItemLegendEffect = (Instantiate(setEffect._setItemBodyEffect, _rootMotionComputer.pelvis.position + 0.4f * Vector3.up, transform.rotation) as Transform);
                    _setItemLegendEffect.parent = _rootMotionComputer.pelvis;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Unloads wing and costume, equips WEARED avatar items before EQUIPED ones, swaps the shader
    /// on all skinned meshes in PVP and boss raid, then refreshes the set effect and the mesh list.
    /// </summary>
    public void EquipAllParts() {
        TorchCharacterCustomizer charCustomizer = transform.GetComponent<TorchCharacterCustomizer>();
        if (null == charCustomizer) {
            return;
        }

        charCustomizer.UnloadWing();
        charCustomizer.UnloadAvatarCostume();

        // 아바타 아이템 먼저 장착
        foreach (ItemInfo itemInfo in _info.items) {
            if (itemInfo.status == ItemStatus.WEARED) {
                equipParts(this.transform, itemInfo);
            }
        }

        foreach (ItemInfo itemInfo in _info.items) {
            if (itemInfo.status == ItemStatus.EQUIPED) {
                equipParts(this.transform, itemInfo);
            }
        }

        bool fixShader = false;
        fixShader = JDConfig.Instance.IsPVP() || JDConfig.Instance.IsBossRaid();
        Shader dest = Shader.Find("Diffuse");
        if (fixShader && null != dest) {
            SkinnedMeshRenderer[] skinnedMeshes = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedMesh in skinnedMeshes) {
                // Renderer.material gives each renderer its own material instance before the
                // shader is changed.
                skinnedMesh.material.shader = dest;
            }
        }

        ApplyLegendSetItemEffect(false);

        CollectAllSkinnedMeshes();
    }

    /// <summary>
    /// The loading loops iterate these copies across yields, so changes to _info.items during
    /// loading do not break the enumeration.
    /// </summary>
    private List<ItemInfo> _copiedItemInfos = new List<ItemInfo>();
    private List<ItemInfo> _copiedAvatarItemInfos = new List<ItemInfo>();
    /// <summary>
    /// Loads parts one at a time with the shadow hidden, avatar items first, then shows meshes,
    /// restores the shadow and applies the scene's rim lighting.
    /// </summary>
    public IEnumerator EquipAllPartsAsync() {
        if (null == _info) {
            yield break;
        }

        _inEquipAsync = true;

        if (null != _charShadow) {
            _charShadow.gameObject.SetActive(false);
        }

        _copiedAvatarItemInfos.Clear();
        _copiedItemInfos.Clear();

        foreach (ItemInfo equipedItem in _info.items) {
            if (ItemStatus.EQUIPED == equipedItem.status) {
                _copiedItemInfos.Add(equipedItem);
            } else if (ItemStatus.WEARED == equipedItem.status) {
                _copiedAvatarItemInfos.Add(equipedItem);
            }
        }

        // 아바타 아이템 먼저 장착
        foreach (ItemInfo wearedItem in _copiedAvatarItemInfos) {
            if (null == wearedItem) {
                continue;
            }

            yield return StartCoroutine(equipPartsAsync(this.transform, wearedItem));
        }

        foreach (ItemInfo equipedItem in _copiedItemInfos) {
            if (null == equipedItem) {
                continue;
            }

            yield return StartCoroutine(equipPartsAsync(this.transform, equipedItem));
        }

        ApplyLegendSetItemEffect(false);

        CollectAllSkinnedMeshes();
        showAllSkinnedMeshes(true);

        if (null != _charShadow) {
            _charShadow.gameObject.SetActive(true);
        }

        if (ProtoLevelSceneHandler.Instance != null) {
            ApplyLevelRimSetting(ProtoLevelSceneHandler.Instance._lightSetting);
        }

        _inEquipAsync = false;
    }

    private bool _inEquipAsync = false;
    public bool IsInEquipAsync() {
        return _inEquipAsync;
    }

    /// <summary>
    /// Loads one part asynchronously: weapons and clothes only when the avatar versions are hidden,
    /// seals never, and avatar data is recorded even when the avatar is hidden.
    /// </summary>
    public IEnumerator equipPartsAsync(Transform pc, ItemInfo itemInstance) {
        TorchCharacterCustomizer charCustomizer = pc.GetComponent<TorchCharacterCustomizer>();
        if (null == charCustomizer) {
            yield break;
        }

        ItemData itemData = TorchItemManager.Instance.GetItemData(itemInstance.itemType);
        if (null == itemData) {
            yield break;
        }

        if (itemData.IsWeapon() && false == IsAvatarWeaponVisible()) {
            yield return StartCoroutine(charCustomizer.LoadWeaponAsync(itemData.name, itemData.GetItemElementalOption(itemInstance.options)));
        } else if (itemData.IsWing()) {
            yield return StartCoroutine(charCustomizer.LoadWingAsync(itemData.name));
        } else if (itemData.IsSeal()) {
            yield break;
        } else if (itemData.IsCloth() && false == IsAvatarCostumeVisible()) {
            // 문서에는 합성 패치 스킴인데 사실 문신 패치스킴 텍스쳐 (*.tga)를 별도로 입혀주고 있음
            yield return StartCoroutine(charCustomizer.LoadAsyncCustomizingPart(itemData));
        } else if (itemData.IsAvatarWeapon()) {
            AvatarWeaponItemData = itemData;
            if (IsAvatarVisible()) {
                yield return StartCoroutine(charCustomizer.LoadAvatarWeaponAsync(itemData));
            }
        } else if (itemData.IsAvatarCostume()) {
            AvatarCostumeItemData = itemData;
            if (IsAvatarVisible()) {
                yield return StartCoroutine(charCustomizer.LoadAvatarCostumeAsync(itemData));
            }
        }
    }

    /// <summary>
    /// Synchronous version of equipPartsAsync with the same rules, except that it has no separate
    /// case for seals.
    /// </summary>
    public void equipParts(Transform pc, ItemInfo itemInstance) {
        TorchCharacterCustomizer charCustomizer = pc.GetComponent<TorchCharacterCustomizer>();
        if (null == charCustomizer) {
            return;
        }

        ItemData itemData = TorchItemManager.Instance.GetItemData(itemInstance.itemType);
        if (null == itemData) {
            return;
        }

        if (itemData.IsWeapon() && false == IsAvatarWeaponVisible()) {
            charCustomizer.LoadWeapon(itemData.name, itemData.GetItemElementalOption(itemInstance.options));
        } else if (itemData.IsWing()) {
            charCustomizer.LoadWing(itemData.name);
        } else if (itemData.IsCloth() && false == IsAvatarCostumeVisible()) {
            charCustomizer.LoadCustomizingPart(itemData);
        } else if (itemData.IsAvatarWeapon()) {
            AvatarWeaponItemData = itemData;
            if (IsAvatarVisible()) {
                charCustomizer.LoadAvatarWeapon(itemData);
            }
        } else if (itemData.IsAvatarCostume()) {
            AvatarCostumeItemData = itemData;
            if (IsAvatarVisible()) {
                charCustomizer.LoadAvatarCostume(itemData);
            }
        }
    }
    #endregion [item equip]

    /// <summary>
    /// In PVP an ultimate needs the buff ball with id 900906; outside PVP it is always allowed.
    /// </summary>
    public bool IsUltimateSkillAvailable() {
		if (JDConfig.Instance.IsPVP()) {
			if (null != _curBuffBall && _curBuffBall.id == 900906) {
				return true;
			}
			return false;
		}

		return true;
    }

	/// <summary>
	/// Replaces the idle clip too, so every later return to idle uses it.
	/// </summary>
	public void PlayNIdle() {
		_animContext.idleAnim = GetComponent<Animation>().GetClip("nidle");
		GetComponent<Animation>().CrossFade("nidle", 0f, PlayMode.StopAll);
    }

	public void PlayAVIdle() {
		_animContext.idleAnim = GetComponent<Animation>().GetClip("av_idle");
		GetComponent<Animation>().CrossFade("av_idle", 0f, PlayMode.StopAll);
	}

    // PVP : 세트 아이템 장착 개수 확인
    public uint GetEquipedSetItemCount(uint setId, bool onlyArmor = false) {
        uint count = 0;

        if (null == _info) {
            return 0;
        }

        foreach (ItemInfo itemInfo in _info.items) {
            if (itemInfo.status != ItemStatus.EQUIPED) continue;
            ItemData item = JDItemTable.GetItemData(itemInfo.itemType);
            if (item == null) {
                continue;
            }

            if (onlyArmor && false == item.IsCloth()) continue;

            if (item.setId == setId) {
                count++;
            }
        }

        return count;
    }

    public void SetRotYSpeed(float rotYSpeed) {
        _rotYSpeed = rotYSpeed;
    }

    /// <summary>
    /// Both branches re-equip every part; hiding the avatar unloads the costume first so the normal
    /// clothing loads.
    /// </summary>
    public override void SetAvatarVisible(bool visible, bool needScaleUp) {
        base.SetAvatarVisible(visible, needScaleUp);

        TorchCharacterCustomizer charCustomizer = GetComponent<TorchCharacterCustomizer>();
        if (visible) {
            EquipAllParts();
        } else {
            charCustomizer.UnloadAvatarCostume();
            EquipAllParts();
        }

        ShowWeaponEffect(needScaleUp);
    }

    protected override IEnumerator Process_BuffRage(float fDuration) {
        _isRageMode = true;

        // Unity runs a yielded IEnumerator as a nested coroutine, so rage mode stays on for the
        // whole base buff.
        yield return base.Process_BuffRage(fDuration);

        _isRageMode = false;
    }

    private void OnDisable() {
        // activeSelf ignores parents, so the boss HP bar is destroyed when only this component is
        // disabled or a parent is deactivated.
        if (gameObject.activeSelf && JDConfig.Instance.IsTower()) {
            InGameBossHPController.DestroyBossHP();
        }
    }
}
