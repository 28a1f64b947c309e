/*
 * Drives the in-game HUD: it pre-instantiates pools of world-space UI objects (damage texts, HP
 * bars, gained-value texts, item labels, off-screen indicators), and the Show methods claim an
 * inactive entry, growing a pool when none is free. LateUpdate moves active entries after their
 * targets, counts down timers and deactivates expired entries, which returns them to their pool;
 * coroutines run the fades. Initialize must run once the level config and UI cameras exist, and
 * ClearInGameInstances destroys several of the pools. Notices are queued and shown one at a time,
 * and static helpers build modal dialogs and locate the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Pathfinding;

using UnityEngine;
[AddComponentMenu("Game/InGame/UI Root Controller")]
public class UIRootController : PanelInGameControllerBase
{
    private const int DEFAULT_POOL_SIZE = 6;
    private const int DEFAULT_SMALL_POOL_SIZE = 3;

    public Transform _localPCHurtUI;

    /// <summary>
    /// Template for floating damage text. AddHitDamageContext returns without adding any entries
    /// while this is null.
    /// </summary>
    public UnityEngine.Transform _hitDamagePrefab;
    /// <summary>
    /// Font asset and material put on a damage text whenever it shows attack damage. Defense and
    /// gain texts switch to the current language font in PrepareHitDamageInfo instead.
    /// </summary>
    public TextAsset _damageFontTextAsset;
    public Material _damageFontMat;
    public float _targetAlpha = 0.1f;
    public float _hitDmgFadeOutStartTime = 1.0f;

    /// <summary>
    /// One pooled floating text. The damage root has an Animation on child 0, whose own first child
    /// is the node the animation moves, and an AutoSimpleSprite icon on child 1. An entry counts as
    /// in use while its damage object is active in the hierarchy.
    /// </summary>
    protected class HitDamageInfo
    {
        public Transform damage;
        public Transform victim;
        public Animation damageAnim;
        public Transform damageAnimNode;
        public AutoSimpleSprite damageTypeObj;
        public TorchRaceContext.eRaceID attackerRace;
        public TorchCharacterController.DamageType damageType;
        public TorchCharacterController.DebuffType debuffType;
        /// <summary>
        /// Records which font the SpriteText currently holds, so PrepareHitDamageInfo calls SetFont
        /// only when the kind changes. When false, LateUpdate also keeps the text over the victim's
        /// current x and z.
        /// </summary>
        public bool isAttackDamage;
        public bool isLocalAttack;
        /// <summary>
        /// Seconds the entry stays visible, taken from the clip length in FadeOutDamage. It stays
        /// zero when no clip matched, and LateUpdate then hides the entry on its next pass.
        /// </summary>
        public float damageAnimDuration;
        public float currAccumTime;
        /// <summary>
        /// World anchor captured when the entry is prepared. Each frame LateUpdate adds the
        /// animated node's offset to it.
        /// </summary>
        public Vector3 originalPos;
    }

    /// <summary>
    /// Entries are never removed one by one. The pool only grows in steps of six and is emptied by
    /// ClearInGameInstances.
    /// </summary>
    protected List<HitDamageInfo> _hitDamagePool = new List<HitDamageInfo>();

    public UnityEngine.Color _hitDamageColorStart;
    public UnityEngine.Color _hitDamageColorEnd;

    public UnityEngine.Transform _gainedExpPrefab;
    /// <summary>
    /// Total visible life of a gained-value text. The first 20% is spent still and the rest fading
    /// and rising; with 1.4 that is 0.28 s still, then 1.12 s of fade.
    /// </summary>
    public float _gainedExpFadeOutStartTime = 1.4f;
    /// <summary>
    /// World units the text rises over the fade part of its life.
    /// </summary>
    public float _gainedExpDisapperHeight = 0.5f;
    public float _gainedExpShowDelay = 0.1f;
    /// <summary>
    /// Free gained-value texts. ShowGainedSomething takes the first one and moves it to
    /// _usingGainedExpPool, and FadeGainedExpOrPoint moves it back when done, so each text is in
    /// exactly one of the two lists.
    /// </summary>
    protected List<Transform> _gainedExpPool = new List<Transform>();
    private List<Transform> _usingGainedExpPool = new List<Transform>();

    public UnityEngine.Transform _partyPCNamePrefab;

    /// <summary>
    /// One name label per character transform, plus the network-status icon that showPcName parents
    /// under the label.
    /// </summary>
    protected class PartyPCName
    {
        public Transform partyPC;
        public Transform partyPCNameSprite;
        public NetStatInfo netStatInfo;
    }

    protected List<PartyPCName> _partyPCNameList = new List<PartyPCName>();

    public UnityEngine.Transform _mobHPPrefab;
    public Transform _enchantMobHPPrefab;

    /// <summary>
    /// Seconds an HP bar stays up after the latest ShowMobHP for its mob. Each call resets the
    /// bar's countdown to this value.
    /// </summary>
    public float _mobHPShowDuration = 5.0f;

    /// <summary>
    /// The numeric value is written straight into the background sprite's TileIndex: 0 normal, 1
    /// chief, 2 elite. Reordering the members changes which tile is drawn.
    /// </summary>
    protected enum MobHPType
    {
        e_Normal = 0,
        e_Chief,
        e_Elite,
    }

    protected List<MobHpInfo> _mobHpPool = new List<MobHpInfo>();
    /// <summary>
    /// Maps a boxed uint object id to a boxed int pool index. Every lookup uses a uint key; a boxed
    /// int key with the same value would not match. Victims without a TorchCharacterController all
    /// get id 0 and share one entry.
    /// </summary>
    protected Hashtable _mobTo_HPBarTable = new Hashtable();

    /// <summary>
    /// A pooled HP bar. mobHpBg is child 0 of mobHp. hpBarType caches the tile currently on the
    /// background, so ShowMobHP touches the sprite only when the grade changes.
    /// </summary>
    [Serializable]
    protected class MobHpInfo
    {
        public Transform mobHp;
        public Transform mobHpBg;
        public Transform victimMob;
        public float showDuration;
        /// <summary>
        /// When true, LateUpdate centres the bar on the collider's bounds centre in x and z instead
        /// of on the transform's pivot.
        /// </summary>
        public bool isUsingColliderCenter = false;

        public MobHPType hpBarType = MobHPType.e_Normal;
    }
    /// <summary>
    /// HP bar for enchanted mobs, keyed by the mob id stored in the entry itself rather than in a
    /// table. HideEnchantMobHP sets the id to 0, and it holds up to three buff icons found by child
    /// name.
    /// </summary>
    [Serializable]
    protected class EnchantMobHPInfo
    {
        public Transform mobHp;
        public Transform victimMob;
        public uint mobObjectId;

        public Transform buff_1;
        public Transform buff_2;
        public Transform buff_3;
    }

    protected List<EnchantMobHPInfo> _enchantMobHPPool = new List<EnchantMobHPInfo>();

    /// <summary>
    /// The fill ratio is mapped into the span between these two UV offsets. The range is 1 - 0.026
    /// = 0.974, so half HP truncates at 0.974 * 0.5 + 0.026 = 0.513.
    /// </summary>
    protected float _mobHPBarMat_LeftOffset = 0.026f;
    protected float _mobHPBarMat_RightOffset = 0f;

    [Serializable]
    protected class ItemToName
    {
        public Transform item;
        public Transform itemNameText;
    }

    /// <summary>
    /// Item name labels. An entry is free while its text object is inactive, and item stays set
    /// while the label tracks a dropped item.
    /// </summary>
    protected List<ItemToName> _itemDisplayNamePool = new List<ItemToName>();

    [Serializable]
    protected class NoticeContext
    {
        public string noticeMsg;
        public float duration;
    }

    /*
     * displayDuration of first item in the queue will be start to decrease after finishing existing displaying item.
     */
    protected Queue<NoticeContext> _noticeMsgs = new Queue<NoticeContext>();
    public float _itemPickUpDisplayDuration = 2.0f;
    /// <summary>
    /// An empty string means no notice is on screen. IsDisplayingNoticeMsg and the notice step of
    /// LateUpdate both test this.
    /// </summary>
    protected string _currNoticeMsg = string.Empty;
    /// <summary>
    /// Time left for the current notice. LateUpdate counts it down and pulls the next queued notice
    /// once it reaches zero or below.
    /// </summary>
    protected float _remainingDisplayDuration = 2.0f;

    /// <summary>
    /// Same mapping as the HP bar. The range is 1 - (0.112 + 0.069) = 0.819, so a half-charged
    /// gauge truncates at 0.819 * 0.5 + 0.112 = 0.5215.
    /// </summary>
    protected float _chargeGaugeMat_LeftOffset = 0.112f;
    protected float _chargeGaugeMat_RightOffset = 0.069f;

    public Transform _itemDisplayNamePrefab;
    public Transform _itemPickUpDisplay;
    public Transform _notifyMessageLayer;
    public Transform _itemMessageLayer;

    public Transform _inputControllerParent;

    public InGameCharStatController _charStatController;
    public InGameCharStatController _pvpMyStatController;
    public InGameCharStatController _pvpEnemyStatController;

    public SpriteRoot _chargeGaugeInfo;
    protected bool _isShowingChargeGauge;
    /// <summary>
    /// Charge fraction in [0, 1] written each frame by Process_ShowChargeGauge. Callers read it
    /// through GetCurrChargeGaugePct.
    /// </summary>
    protected float _currChargeGaugePct;

    /// <summary>
    /// Time of the last friend-indicator colour toggle. The colour flips at most once every 0.5 s.
    /// </summary>
    private float _lastColorFlickeredTime;
    public Transform _enemyIndicatorPrefab;
    public Transform _friendIndicatorPrefab;
    public Transform _juggernautIndicatorPrefab;
    public Transform _mapIndicatorPrefab;

    public Color _defaultFriendColor;

    /// <summary>
    /// Indicators are reused by position each frame. Every frame all of them are hidden, then
    /// entries from index 0 up are shown, one per off-screen character.
    /// </summary>
    private List<Transform> _enemyIndicators = new List<Transform>();
    private List<Transform> _friendIndicators = new List<Transform>();
    /// <summary>
    /// The single map arrow. When it is null, DisplayMapIndicators does nothing.
    /// </summary>
    private Transform _mapIndicators;
    private Transform _juggernautIndicator;

    public Transform _actionFeedbackMsgRoot;
    public Transform _actionFeedbackMsgPrefab;
    private InGameActionFeedbackMsgController _actionFeedbackMsgController;

    //OX NetworkProfiler
    [Serializable]
    protected enum NetStatType
    {
        e_Unknown = 0,
        e_Bad,
        e_Normal,
        e_Good,
    }

    [Serializable]
    protected class NetStatInfo
    {
        public AutoSimpleSprite netStatUI;
        public NetStatType netStatType;
        public float showDuration;
    }
    /// <summary>
    /// Icon for the local player, made on first use by ShowNetStat. It is not parented to a name
    /// label, so LateUpdate places it itself. Initialize drops the reference.
    /// </summary>
    private NetStatInfo _myNetStatInfo;

    public Transform _netStatPrefab;
    public Material _netStatIconMat;

    /// <summary>
    /// Thresholds compared against the rtt value passed to ShowNetStat: 150 or more is bad, 90 to
    /// 149 is normal, and anything lower is good.
    /// </summary>
    public int _netStatBadLine = 150;
    public int _netStatNormalLine = 90;

    public float _netStatShowDuration = 300f;
    //OX NetworkProfiler

    public Transform _uiFPS;
    /// <summary>
    /// Initialize sets this to false before starting ShowFPS, so that coroutine hides the counter
    /// and ends.
    /// </summary>
    public bool _showFPS = true;

    public InGameChallengeHUD _chalHud;

    public SpriteText _btnTimer;

    public TileButtonHandler _btnPause;
    public AutoSimpleSprite _btnAuto;
    public SpriteTransitionHandler _btnAutoFx;

    // for campaign-result countdown
    public AutoSimpleSprite _btnCampaignResultCountdown;

    public InGameLeaderBoard _leaderBoard;

    public TileButtonHandler _rageModeBtn;

    public Transform _uiNetworkUnstableUI;

    public Material[] enemyFaceMatList = new Material[5]; // These get assigned in the editor.

    /// <summary>
    /// Static, so the loaded prefab and the spawned HUD outlive this component and are reused by
    /// later Initialize calls. Once destroyed, Unity's null comparison treats them as null and they
    /// are made again.
    /// </summary>
    static GameObject _uiPvpPrefab = null;
    static GameObject _uiPvpObj = null;

    /// <summary>
    /// World-unit gaps added above the target's collider height for HP bars, name labels and damage
    /// texts.
    /// </summary>
    private float _hpDisplayOffset = 0.35f;
    private float _partyNameDisplayOffset = 1.2f;
    private float _damageDisplayOffset = 1.7f;

    /// <summary>
    /// Localized strings cached once in Awake, so the per-hit display paths do no table lookups.
    /// </summary>
    private string _strGold;
    private string _strExp;
    private string _strCrit;
    private string _strDodge;
    private string _strBlock;
    private string _strResist;
    private string _strSec;
    
    private Color _colorGainedSec = new Color(1,0.6196f,0.8901f);

    public enum DefenseType
    {
        e_Dodge = 0,
        e_Block,
        e_Resist,
    }
    

	/// <summary>
	/// Added to this GameObject only the first time Initialize runs outside the village.
	/// </summary>
	Seeker _pathFinderLogic = null;

    /// <summary>
    /// Every trigger of every queue in the level, flattened in queue order. DisplayMapIndicators
    /// scans this list in order and points at the first trigger not yet signaled.
    /// </summary>
    private List<TorchLevelConfig.TorchLevelTrigger> triggerPoints;

    /// <summary>
    /// Shared counter whose value modulo 3 staggers successive gold and point texts into three
    /// heights.
    /// </summary>
    private static int _tempPointSeq;

    /// <summary>
    /// Turns IME composition on for text input and caches the localized labels before any Show
    /// method can need them.
    /// </summary>
    void Awake()
    {
        Input.imeCompositionMode = IMECompositionMode.On;

        _strGold = TorchStringTable.Instance.GetString("gold");
        _strExp = TorchStringTable.Instance.GetString("exp");
        _strCrit = TorchStringTable.Instance.GetString("critical");
        _strDodge = TorchStringTable.Instance.GetString("dodged");
        _strBlock = TorchStringTable.Instance.GetString("blocked");
        _strResist = TorchStringTable.Instance.GetString("resisted");
        _strSec = TorchStringTable.Instance.GetString("gained_sec");
    }

    /// <summary>
    /// In solo PvP only, calls EquipAllParts(null) once on the local player controller when one
    /// exists.
    /// </summary>
    void Start()
    {
        if (JDConfig.Instance.IsPVP_Solo())
        {
			TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();

			if(pc != null)
			{
				pc.EquipAllParts(null);
			}
        }
    }

    /// <summary>
    /// Destroys the objects of the hit-damage, mob HP, enchant HP and enemy-indicator pools and
    /// empties those lists. The other pools are kept. Show methods grow the emptied pools again on
    /// demand, but enemy indicators stay absent until Initialize runs, because
    /// DisplayOutOfFrustrumIndicators returns on an empty list.
    /// </summary>
    public void ClearInGameInstances()
    {
        {
            for (int i = 0; i < _hitDamagePool.Count; i++)
            {
                if (null != _hitDamagePool[i].damage)
                {
                    GameObject.Destroy(_hitDamagePool[i].damage.gameObject, 0);
                }
            }
            _hitDamagePool.Clear();
        }

        {
            for (int i = 0; i < _mobHpPool.Count; i++)
            {
                if (null != _mobHpPool[i].mobHp)
                {
                    GameObject.Destroy(_mobHpPool[i].mobHp.gameObject, 0);
                }
            }
            _mobHpPool.Clear();
        }

        {
            for (int i = 0; i < _enchantMobHPPool.Count; i++)
            {
                if (null != _enchantMobHPPool[i].mobHp)
                {
                    GameObject.Destroy(_enchantMobHPPool[i].mobHp.gameObject, 0);
                }
            }
            _enchantMobHPPool.Clear();
        }

        {
            for (int i = 0; i < _enemyIndicators.Count; i++)
            {
                if (null != _enemyIndicators[i])
                {
                    GameObject.Destroy(_enemyIndicators[i].gameObject, 0);
                }
            }
            _enemyIndicators.Clear();
        }

        // Only the reference is dropped, which makes DisplayMapIndicators return early until
        // Initialize makes a new arrow.
        _mapIndicators = null;
    }

    /// <summary>
    /// Builds the pools and sets which HUD parts are visible for the current mode. It must run
    /// after the level config is loaded and UIManager has a UI camera, because the indicator setup
    /// reads uiCameras[0]. The village gets none of the combat pools or the trigger list.
    /// </summary>
    public void Initialize()
    {
        bool isVillage = JDConfig.Instance.IsVillage();

        if (!isVillage)
        {
            // Starting sizes: six damage texts, six HP bars, three enchant bars, six enemy and
            // three friend indicators. Each pool grows later if it runs out.
            AddHitDamageContext(6);
            AddMobHPBar(6);
            AddEnchantMobHPBar(3);
            AddOutOfFrustrumIndicator(6, true);
            AddOutOfFrustrumIndicator(3, false);
            AddOutOfFrustrumMapIndicator();

            #region Atomic-Map Trigger Points Container
            // create container for iteration
            TorchLevelConfig.TorchLevelTriggerQueue[] triggerQueue = ProtoLevelSceneHandler.Instance._levelConfig._triggerQueueList;
            // Collects each queue's trigger array first and then copies the arrays into
            // triggerPoints, so the list keeps queue order, then trigger order within a queue.
            List<TorchLevelConfig.TorchLevelTrigger[]> queueContainer = new List<TorchLevelConfig.TorchLevelTrigger[]>();

            foreach (TorchLevelConfig.TorchLevelTriggerQueue x in triggerQueue)
            {
                queueContainer.Add(x._triggers);
            }

            triggerPoints = new List<TorchLevelConfig.TorchLevelTrigger>();
            foreach (TorchLevelConfig.TorchLevelTrigger[] triggerArray in queueContainer)
            {
                foreach (TorchLevelConfig.TorchLevelTrigger every in triggerArray)
                {
                    triggerPoints.Add(every);
                }
            }
            // the TriggerPoints list now contains all the trigger points

            if(null == _pathFinderLogic)
		    {
			    // Guarded so that a repeated Initialize does not add a second Seeker.
			    _pathFinderLogic = gameObject.AddComponent<Seeker>();
		    }

            foreach (TorchLevelConfig.TorchLevelTrigger p in triggerPoints)
            {
                // One pass flag per trigger object, all false. A fresh array on each Initialize
                // discards the progress DisplayMapIndicators had recorded.
                p._mapIndicatorPass = new bool[p._triggerObjs.Length];
            }
            #endregion

            AddGainedExpContext(3);
        }

        if (null != _itemPickUpDisplay)
        {
            _itemPickUpDisplay.gameObject.SetActive(false);
        }
        // Looks up the chat button's new-message effect by its fixed path under this root and
        // hides it if it exists.
        Transform chattingNewFx = transform.FindChild("AnchorRT/Btn_Chatting/UI_NewAnim");
        if (null != chattingNewFx)
        {
            chattingNewFx.gameObject.SetActive(false);
        }

        ResetChargeGauge();

        if (null != _rageModeBtn)
        {
            _rageModeBtn.gameObject.SetActive(false);
        }

        if (null != _btnCampaignResultCountdown)
        {
            _btnCampaignResultCountdown.gameObject.SetActive(false);
        }

        _showFPS = false;
        StartCoroutine(ShowFPS());

        // Destroys any controller left from an earlier Initialize, so feedback controllers do not
        // stack up.
        if (null != _actionFeedbackMsgController)
        {
            GameObject.Destroy(_actionFeedbackMsgController.gameObject, 0);
            _actionFeedbackMsgController = null;
        }
        if (JDConfig.Instance.IsSingleNormal())
        {
            // Created at the root's pose and then parented with zeroed local position and
            // rotation. The component is then taken from the new object.
            Transform actionFeedbackMsgObj = GameObject.Instantiate(_actionFeedbackMsgPrefab, _actionFeedbackMsgRoot.position, _actionFeedbackMsgRoot.rotation) as Transform;
            if (null != actionFeedbackMsgObj)
            {
                actionFeedbackMsgObj.parent = _actionFeedbackMsgRoot;
                actionFeedbackMsgObj.localPosition = Vector3.zero;
                actionFeedbackMsgObj.localRotation = Quaternion.identity;
            }

            _actionFeedbackMsgController = actionFeedbackMsgObj.GetComponent<InGameActionFeedbackMsgController>();

            CampaignManager.Instance.UpdateChallenge();
        }
        else
        {
            if (null != _chalHud)
            {
                _chalHud.gameObject.SetActive(false);
            }
        }

        // The timer shows in time-attack mode only once the run has started. In every other mode
        // it is hidden.
        if (JDConfig.Instance.IsSingleTimeAttack() && null != TimeAttackContext.Instance)
        {
            if (null != _btnTimer)
            {
                _btnTimer.gameObject.SetActive(TimeAttackContext.Instance.IsStarted());
            }
        }
        else
        {
            if (null != _btnTimer)
            {
                _btnTimer.gameObject.SetActive(false);
            }
        }

        // PVP
        // 여기서 display ui
        if (JDConfig.Instance.IsPVP())
        {
            if (null == _uiPvpPrefab)
            {
                _uiPvpPrefab = Resources.Load("Game_Hud_PVP") as GameObject;
            }

            if (null == _uiPvpObj)
            {
                _uiPvpObj = GameObject.Instantiate(_uiPvpPrefab) as GameObject;
            }

            // Reparented and zeroed on every Initialize, because the static PvP HUD may have been
            // created under an earlier root.
            _uiPvpObj.transform.parent         = transform;
            _uiPvpObj.transform.localRotation  = Quaternion.identity;
            _uiPvpObj.transform.localPosition  = Vector2.zero;

            DeathMatchHUD.Instance.Show( true );
        }

        // Solo PvP shows the two PvP stat panels and hides the normal one. Every other mode does
        // the reverse.
        if (null != _charStatController)
        {
            _charStatController.gameObject.SetActive(!JDConfig.Instance.IsPVP_Solo());
        }

        if ( null != _pvpMyStatController )
        {
            _pvpMyStatController.gameObject.SetActive( JDConfig.Instance.IsPVP_Solo() );
        }

        if ( null != _pvpEnemyStatController )
        {
            _pvpEnemyStatController.gameObject.SetActive( JDConfig.Instance.IsPVP_Solo() );
        }

        _myNetStatInfo = null;
    }

    public void AddActionFeedBackMsg(TorchPCActionFeedbacker.ActionFeedbackCase feedbackCase)
    {
        if (null != _actionFeedbackMsgController)
        {
            _actionFeedbackMsgController.AddActionFeedbackMsg(feedbackCase);
        }
    }

    #region Rage Feature
    /// <summary>
    /// Turns on rage mode for the local player in normal single play or solo PvP, but not while
    /// death is reserved or the player is invincible. In solo PvP it also does nothing once the
    /// match has ended.
    /// </summary>
    void OnBtnRage()
    {
        TorchPCLocalController pcController = ObjectManager.Instance.GetLocalPCController();
        if (null != pcController)
        {
            if (JDConfig.Instance.IsSingleNormal())
            {
                if (!pcController.IsDeadReserved() && !pcController.IsInvincible(pcController))
                {
                    pcController.SetActivateRageMode(true);
                }
            }
            else if (JDConfig.Instance.IsPVP_Solo())
            {
                if (!pcController.IsDeadReserved() && !pcController.IsInvincible(pcController) && !DeathMatchContext.Instance.IsGameEnded())
                {
                    pcController.SetActivateRageMode(true);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Opens in-game chat, except in solo PvP after the match has ended.
    /// </summary>
    void OnBtnChatting()
    {
        // forbit chatting while challenge view (not support game-over rtt)
        if (JDConfig.Instance.IsPVP_Solo() && DeathMatchContext.Instance.IsGameEnded()) return;

        ChattingController.ShowChattingForInGame();
    }

    /// <summary>
    /// Parameterless form for callers that pass no arguments. It runs the toggle without forcing it
    /// on.
    /// </summary>
    public void OnBtnAuto()
    {
        OnBtnAuto(false);
    }

    /// <summary>
    /// Does nothing when the mode disallows auto play or there is no local player. Otherwise it
    /// toggles auto control, passing force_true through, and sets the button tile from the
    /// resulting state.
    /// </summary>
    public void OnBtnAuto(bool force_true = false)
    {
        if (!JDConfig.Instance.CanUseAuto())
        {
            return;
        }

        TorchPCLocalController controller = ObjectManager.Instance.GetLocalPCController();
        if (null == controller)
        {
            return;
        }

		controller.ToggleAutoControl(force_true);
        SetAutoButtonState(controller.IsAutoControl() ? AutoState.STATE_ACTIVE : AutoState.STATE_NORMAL);
    }

    /// <summary>
    /// Every 0.3 s writes the frame rate from the latest frame's delta, so a delta of 0.02 shows
    /// "50fps". In PvP it appends the network counters: the average and current RTT multiplied by
    /// 1000, the lost keep-alive count, the transport, and the raw average RTT.
    /// </summary>
    IEnumerator ShowFPS()
    {
        if (null == _uiFPS)
        {
            yield break;
        }

        if (!_showFPS)
        {
            _uiFPS.gameObject.SetActive(false);
            yield break;
        }

        float accumTime = 0;
        float stepTime = 0.3f;
        while (true)
        {
            yield return null;

            accumTime += Time.deltaTime;

            if (accumTime > stepTime)
            {
                SpriteText fpsText = _uiFPS.GetComponent<SpriteText>();
                if (null != fpsText)
                {
                    fpsText.Text = ((int)(1.0f / Time.deltaTime)).ToString() + "fps";

                    // debug info
                    if(JDConfig.Instance.IsPVP())
                    {
                        fpsText.Text += "\navg_ping:" + (Network.Instance._avgInGameRtt * 1000).ToString();
                        fpsText.Text += "\ncur_ping:" + (Network.Instance._currInGameRtt * 1000).ToString();
                        fpsText.Text += "\nlost_count:" + Network.Instance._keepAliveLostCount.ToString();
                        fpsText.Text += "\n" + (Network.Instance.UDPConnected ? "udp" : "tcp");
                        fpsText.Text += "\naction delay:" + Network.Instance._avgInGameRtt.ToString();
                    }
                }

                accumTime = 0;
            }
        }
    }
    #region -Resource- Allocation

    /// <summary>
    /// New texts are parented to this root at its pose, left inactive and appended to the free
    /// list.
    /// </summary>
    void AddGainedExpContext(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Transform gainedExp = GameObject.Instantiate(_gainedExpPrefab, Vector3.zero, Quaternion.identity) as Transform;
            gainedExp.parent = transform;
            gainedExp.position = transform.position;
            gainedExp.rotation = transform.rotation;
            gainedExp.gameObject.SetActive(false);

            _gainedExpPool.Add(gainedExp);
        }
    }

    /// <summary>
    /// Each new text gets the attack-damage font up front, which is why isAttackDamage starts as
    /// true. Entries go on the end of the pool, so a caller that saw no free slot can use the old
    /// count as the index of the first new entry.
    /// </summary>
    void AddHitDamageContext(int count)
    {
        if (null == _hitDamagePrefab)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            HitDamageInfo hitDamageInfo = new HitDamageInfo();

            Transform damageText = GameObject.Instantiate(_hitDamagePrefab, Vector3.zero, Quaternion.identity) as Transform;
            damageText.parent = transform;

            SpriteText spriteText = damageText.GetComponent<SpriteText>();
            if (null != spriteText)
            {
                spriteText.SetFont(_damageFontTextAsset, _damageFontMat);
            }

            damageText.gameObject.SetActive(false);

            hitDamageInfo.damage = damageText;
            hitDamageInfo.isAttackDamage = true;

            _hitDamagePool.Add(hitDamageInfo);
        }
    }

    /// <summary>
    /// The prefab's child 0 must be the background sprite, since it is stored as mobHpBg. Each bar
    /// starts inactive with a full countdown.
    /// </summary>
    void AddMobHPBar(int count)
    {
        if (null == _mobHPPrefab)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            MobHpInfo mobHpInfo = new MobHpInfo();

            Transform mobHpText = GameObject.Instantiate(_mobHPPrefab, Vector3.zero, Quaternion.identity) as Transform;
            mobHpText.parent = transform;

            mobHpText.position = transform.position;
            mobHpText.rotation = transform.rotation;

            mobHpInfo.mobHp = mobHpText;
            mobHpInfo.mobHpBg = mobHpText.GetChild(0);

            mobHpInfo.showDuration = _mobHPShowDuration;
            mobHpText.gameObject.SetActive(false);

            _mobHpPool.Add(mobHpInfo);
        }
    }

    /// <summary>
    /// Each new bar looks up its three buff icons by the child names buff1, buff2 and buff3.
    /// </summary>
    void AddEnchantMobHPBar(int count)
    {
        if (null == _enchantMobHPPrefab)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            EnchantMobHPInfo enchantMobHP = new EnchantMobHPInfo();

            Transform mobHpText = GameObject.Instantiate(_enchantMobHPPrefab, Vector3.zero, Quaternion.identity) as Transform;
            mobHpText.parent = transform;

            mobHpText.position = transform.position;
            mobHpText.rotation = transform.rotation;

            enchantMobHP.mobHp = mobHpText;
            enchantMobHP.buff_1 = UnityUtil.FindChild(mobHpText, "buff1");
            enchantMobHP.buff_2 = UnityUtil.FindChild(mobHpText, "buff2");
            enchantMobHP.buff_3 = UnityUtil.FindChild(mobHpText, "buff3");

            mobHpText.gameObject.SetActive(false);

            _enchantMobHPPool.Add(enchantMobHP);
        }
    }

    /// <summary>
    /// Adds inactive labels at the end, so the old pool count becomes the index of the first new
    /// label.
    /// </summary>
    void AddItemDisplayNames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            ItemToName itemName = new ItemToName();
            Transform itemNameText = GameObject.Instantiate(_itemDisplayNamePrefab, Vector3.zero, Quaternion.identity) as Transform;
            itemNameText.parent = transform;
            itemNameText.position = transform.position;
            itemNameText.rotation = transform.rotation;
            itemNameText.gameObject.SetActive(false);
            itemName.itemNameText = itemNameText;

            _itemDisplayNamePool.Add(itemName);
        }
    }

    #region craete indicators
    /// <summary>
    /// The arrow's first child renders with the first UI camera. The arrow stays hidden until
    /// DisplayMapIndicators turns it on.
    /// </summary>
    private void AddOutOfFrustrumMapIndicator()
    {
        if (_mapIndicatorPrefab != null)
        {
            Transform indicator = GameObject.Instantiate(_mapIndicatorPrefab, Vector3.zero, Quaternion.identity) as Transform;
            if (indicator != null)
            {
                indicator.parent = transform;
                indicator.position = transform.position;
                indicator.rotation = transform.rotation;

                indicator.GetChild(0).GetComponent<SimpleSprite>().renderCamera = UIManager.instance.uiCameras[0].camera;
                indicator.gameObject.SetActive(false);
                _mapIndicators = indicator;
            }
        }
    }

    /// <summary>
    /// The flag picks both the prefab and the list. Each indicator renders with the first UI camera
    /// and starts hidden.
    /// </summary>
    private void AddOutOfFrustrumIndicator(int count, bool isEnemy)
    {
        for (int i = 0; i < count; i++)
        {
            Transform indicator = GameObject.Instantiate(isEnemy ? _enemyIndicatorPrefab : _friendIndicatorPrefab, Vector3.zero, Quaternion.identity) as Transform;
            indicator.parent = transform;
            indicator.position = transform.position;
            indicator.rotation = transform.rotation;

            indicator.GetComponent<SimpleSprite>().renderCamera = UIManager.instance.uiCameras[0].camera;
            indicator.gameObject.SetActive(false);
            if (isEnemy)
            {
                _enemyIndicators.Add(indicator);
            }
            else
            {
                _friendIndicators.Add(indicator);
            }
        }
    }

    /// <summary>
    /// Made lazily by DisplayOutOfFrustrumIndicators the first time a juggernaut is off screen.
    /// </summary>
    private void AddOutOfFrustrumIndicator_Juggernaut()
    {
        _juggernautIndicator = GameObject.Instantiate(_juggernautIndicatorPrefab, Vector3.zero, Quaternion.identity) as Transform;
        _juggernautIndicator.parent = transform;
        _juggernautIndicator.position = transform.position;
        _juggernautIndicator.rotation = transform.rotation;
        _juggernautIndicator.GetComponent<SimpleSprite>().renderCamera = UIManager.instance.uiCameras[0].camera;
        _juggernautIndicator.gameObject.SetActive(false);
    }
    #endregion

    #endregion
    #region Apis

    /// <summary>
    /// Shows the gauge and restarts its coroutine. It is started by name so that ResetChargeGauge
    /// and later calls can stop it by that same name.
    /// </summary>
    public void ShowChargeGauge(float maxChargeDuration)
    {
        _isShowingChargeGauge = true;

        if (null != _chargeGaugeInfo)
        {
            _chargeGaugeInfo.gameObject.SetActive(true);
        }

        StopCoroutine("Process_ShowChargeGauge");
        StartCoroutine("Process_ShowChargeGauge", maxChargeDuration);
    }

    public float GetCurrChargeGaugePct()
    {
        return _currChargeGaugePct;
    }

    /// <summary>
    /// Each frame sets the fraction to elapsed time over the maximum, places the gauge one unit
    /// above the top of the local player's collider, truncates it and passes the fraction to the
    /// player's charge button. With a 2 s maximum, after 0.5 s the fraction is 0.25 and the
    /// truncation is 0.819 * 0.25 + 0.112, about 0.317. The gauge hides when the time runs out.
    /// </summary>
    IEnumerator Process_ShowChargeGauge(float maxChargeDuration)
    {
        float accumTime = 0f;
        float range = 1 - (_chargeGaugeMat_LeftOffset + _chargeGaugeMat_RightOffset);
        Transform localPC = ObjectManager.Instance.GetLocalPC();
        TorchPCLocalController pcController = localPC.GetComponent<TorchPCLocalController>();

        Vector3 offsetVec = (1f + localPC.GetComponent<Collider>().bounds.size.y) * Vector3.up;
        _currChargeGaugePct = 0f;
        while (accumTime < maxChargeDuration)
        {
            _currChargeGaugePct = Mathf.Min(accumTime / maxChargeDuration, 1f);

            _chargeGaugeInfo.transform.position = localPC.position + offsetVec;
            _chargeGaugeInfo.TruncateRight(range * _currChargeGaugePct + _chargeGaugeMat_LeftOffset);
            pcController.ShowChargeGaugeButton(_currChargeGaugePct);

            yield return null;

            accumTime += Time.deltaTime;
        }

        _isShowingChargeGauge = false;
        _chargeGaugeInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the gauge and stops the fill coroutine. _currChargeGaugePct keeps its last value.
    /// </summary>
    public void ResetChargeGauge()
    {
        _isShowingChargeGauge = false;

        if (null != _chargeGaugeInfo)
        {
            _chargeGaugeInfo.gameObject.SetActive(false);
        }

        StopCoroutine("Process_ShowChargeGauge");
    }

    /// <summary>
    /// Out-of-range indices are ignored. Otherwise the bar is cleared and hidden, then the first
    /// table entry pointing at this index is removed. The loop stops right after Remove, so the
    /// enumerator is never advanced over the changed table.
    /// </summary>
    private void ReleaseMobHP(int poolIndex)
    {
        if (poolIndex < 0 || poolIndex >= _mobHpPool.Count )
        {
            return;
        }
        
        _mobHpPool[poolIndex].victimMob = null;
        _mobHpPool[poolIndex].mobHp.gameObject.SetActive(false);

        IDictionaryEnumerator e = _mobTo_HPBarTable.GetEnumerator(); 
        while( e.MoveNext() )
        {
            DictionaryEntry de = (DictionaryEntry)e.Current;
            int refValue = (int)de.Value;
            
            if( refValue == poolIndex )
            {
                _mobTo_HPBarTable.Remove( de.Key );
                break;
            }
        }
    }

    /// <summary>
    /// Finds the bar through the id table and releases it. Victims without a character controller
    /// look up id 0.
    /// </summary>
    public void HideMobHP(Transform victim)
    {
        uint objectID = 0;
        TorchCharacterController cont = victim.GetComponent<TorchCharacterController>();
        if( null != cont )
        {
            objectID = cont.GetObjectId();
        }

        int poolIndex = -1;

        if( _mobTo_HPBarTable.ContainsKey( objectID ) )
        {
            poolIndex = (int)_mobTo_HPBarTable[objectID];
            ReleaseMobHP(poolIndex);
        }
    }

    /// <summary>
    /// Reuses the bar already mapped to the victim's id, or else takes the first inactive bar,
    /// growing the pool by six when none is free. It then restarts the countdown, sets the
    /// background tile and scale for the mob's grade, and truncates the fill to the HP ratio.
    /// Without a character controller it uses id 0, HP 0 and max 1.
    /// </summary>
    public void ShowMobHP(Transform victim)
    {
        // ㅡ 고유 id 생성
        uint objectID = 0;
        float curHP = 0;
        float maxHP = 1;
        TorchCharacterController c = victim.GetComponent<TorchCharacterController>();
        if( c )
        {
            objectID = c.GetObjectId();
            curHP = (float)c._currHP;
            maxHP = (float)c._MaxHP;
        }
        
        int poolIndex = -1;


        // ㅡ refTable에 있는지 확인.
        if( _mobTo_HPBarTable.ContainsKey( objectID ) )
        {
            // A mob that already has a bar and whose HP is below 0.01 loses the bar at once. A mob
            // without a bar gets one even at zero HP.
            poolIndex = (int)_mobTo_HPBarTable[objectID];
            
            // (if) curHP가 0이면 (if) release
            if( curHP < 0.01f )
            {
                ReleaseMobHP( poolIndex );
                return;
            }
        }
        else
        {
            
            // table에 없으면
            // ㅡ 비어있는거 확인
            int i = 0;
            for (; i < _mobHpPool.Count; i++)
            {
                if (!_mobHpPool[i].mobHp.gameObject.activeInHierarchy)
                {
                    break;
                }
            }

            if (i == _mobHpPool.Count)
            {
                AddMobHPBar(6);
            }

            // When the scan found no free bar, i equals the old count, which is the first of the
            // six bars just added. That index is what the table records.
            poolIndex = i;

            // ㅡ table 추가
            _mobTo_HPBarTable.Add( objectID, i );
        }
        
        
        MobHpInfo target = _mobHpPool[poolIndex];
        target.showDuration = _mobHPShowDuration;
        target.mobHp.gameObject.SetActive(true);
        target.victimMob = victim;
        target.isUsingColliderCenter = false;

        {
            // Elite bars are drawn at 1.3 times normal size and chief bars at 1.16. Every other
            // case, including victims that are not AI mobs, uses 1.
            float mobHpBar_scale = 1.0f;
            TorchMobAIController mobCont = c as TorchMobAIController;
            if (null != mobCont)
            {
                target.isUsingColliderCenter = mobCont._displayHPColliderCenter;

                if (mobCont.aiGrade == TorchMobAIController.AIGrade.Grade_Elite)
                {
                    if(target.hpBarType != MobHPType.e_Elite)
                    {
                        target.hpBarType = MobHPType.e_Elite;
                        target.mobHpBg.GetComponent<AutoSimpleSprite>().TileIndex = (int)target.hpBarType;
                    }
                    mobHpBar_scale = 1.3f;
                }
                else if (mobCont.aiGrade == TorchMobAIController.AIGrade.Grade_Chief)
                {
                    if (target.hpBarType != MobHPType.e_Chief)
                    {
                        target.hpBarType = MobHPType.e_Chief;
                        target.mobHpBg.GetComponent<AutoSimpleSprite>().TileIndex = (int)target.hpBarType;
                    }
                    mobHpBar_scale = 1.16f;
                }
                else
                {
                    if( target.hpBarType != MobHPType.e_Normal )
                    {
                        target.hpBarType = MobHPType.e_Normal;
                        target.mobHpBg.GetComponent<AutoSimpleSprite>().TileIndex = (int)target.hpBarType;
                    }
                }
            }
            else
            {
                if (target.hpBarType != MobHPType.e_Normal)
                {
                    target.hpBarType = MobHPType.e_Normal;
                    target.mobHpBg.GetComponent<AutoSimpleSprite>().TileIndex = (int)target.hpBarType;
                }
            }

            target.mobHp.localScale = mobHpBar_scale * Vector3.one;
        }
        SpriteRoot spriteRoot = target.mobHp.GetComponent<SpriteRoot>();
        if (null != spriteRoot)
        {
            float range = 1 - (_mobHPBarMat_LeftOffset + _mobHPBarMat_RightOffset);
            // Example: 300 of 1200 HP gives 0.974 * 0.25 + 0.026, about 0.27.
            spriteRoot.TruncateRight(range * curHP / maxHP + _mobHPBarMat_LeftOffset);
        }
    }

    /// <summary>
    /// Clears and hides every entry holding this id. A freed entry is marked by id 0.
    /// </summary>
    public void HideEnchantMobHP(uint objectId)
    {
        for (int i = 0; i < _enchantMobHPPool.Count; i++)
        {
            if (_enchantMobHPPool[i].mobObjectId == objectId)
            {
                _enchantMobHPPool[i].mobObjectId = 0;
                _enchantMobHPPool[i].mobHp.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ignores non-mobs and bosses. A mob that already has a bar only gets its fill refreshed, or
    /// loses the bar once its HP is below 0.01. A new mob gets the first free bar, or a slot from
    /// three added ones, and its scale and buff icons are set up once.
    /// </summary>
    public void ShowEnchantMobHP(Transform victim)
    {
        TorchMobAIController mobController = victim.GetComponent<TorchMobAIController>();
        if (null == mobController || mobController.aiGrade == TorchMobAIController.AIGrade.Grade_Boss)
        {
            return;
        }

        uint objectId = mobController.GetObjectId();
        float curHP = mobController._currHP;
        float maxHP = mobController._MaxHP;

        int i = -1;
        bool bExist = false;
        for (int j = 0; j < _enchantMobHPPool.Count; j++)
        {
            if (_enchantMobHPPool[j].mobObjectId == objectId)
            {
                if (curHP < 0.01f)
                {
                    HideEnchantMobHP(objectId);
                    return;
                }
                i = j;
                bExist = true;
                break;
            }
        }

        // When no bar holds this id, the first inactive bar is taken.
        if (i == -1)
        {
            for (int j = 0; j < _enchantMobHPPool.Count; j++)
            {
                if (!_enchantMobHPPool[j].mobHp.gameObject.activeInHierarchy)
                {
                    i = j;
                    break;
                }
            }
        }

        if (i == -1)
        {
            // No free bar, so the index becomes the old count, which is the first of the three
            // bars about to be added.
            i = _enchantMobHPPool.Count;
            AddEnchantMobHPBar(3);
        }
        EnchantMobHPInfo target = _enchantMobHPPool[i];


        if (!bExist)
        {
            target.mobObjectId = objectId;
            target.victimMob = victim;

            float scale = 1.0f;
            // Scale comes from the enchant entry that matches the mob's current enchant type. A
            // scale below Mathf.Epsilon keeps the default of 1.
            if ((int)mobController.aiContext._currEnchantType > 0)
            {
                foreach (TorchMobAIController.EnchantContext enchantInfo in mobController.aiContext._enchantList)
                {
                    if (enchantInfo.enchantIndex == mobController.aiContext._currEnchantType)
                    {
                        scale = enchantInfo.hpBarScale < Mathf.Epsilon ? scale : enchantInfo.hpBarScale;
                        break;
                    }
                }
            }
            target.mobHp.localScale = scale * Vector3.one;

            target.mobHp.gameObject.SetActive(true);
            target.buff_1.gameObject.SetActive(false);
            target.buff_2.gameObject.SetActive(false);
            target.buff_3.gameObject.SetActive(false);

            int enchantEnum = mobController.aiContext._currEnchantType;
            if (enchantEnum > 0)
            {
                foreach (TorchMobAIController.EnchantContext enchantInfo in mobController.aiContext._enchantList)
                {
                    if (enchantInfo.enchantIndex == enchantEnum)
                    {
                        int count = 0;
                        Transform buffTarget = null;
                        // Icons fill buff_1, buff_2 and buff_3 in list order, and each gets its
                        // tile index. A list longer than three keeps writing to buff_3, so that
                        // icon ends up with the last index.
                        foreach (int index in enchantInfo._enchantIconList)
                        {
                            if (count == 0)
                            {
                                buffTarget = target.buff_1;
                            }
                            else if (count == 1)
                            {
                                buffTarget = target.buff_2;
                            }
                            else if (count == 2)
                            {
                                buffTarget = target.buff_3;
                            }
                            if (null != buffTarget)
                            {
                                AutoSimpleSprite spr = buffTarget.GetComponent<AutoSimpleSprite>();
                                buffTarget.gameObject.SetActive(true);
                                if (null != spr)
                                {
                                    spr.TileIndex = index;
                                }
                            }
                            count++;
                        }
                        break;
                    }
                }
            }
        }

        SpriteRoot spriteRoot = target.mobHp.GetComponent<SpriteRoot>();
        // The maxHP check keeps the ratio from dividing by zero. When it fails, the fill is left
        // as it was.
        if (null != spriteRoot && maxHP > Mathf.Epsilon)
        {
            //progressing bar uv 0.026(origin) ~ 1(full).
            float range = 1 - (_mobHPBarMat_LeftOffset + _mobHPBarMat_RightOffset);
            spriteRoot.TruncateRight(range * curHP / maxHP + _mobHPBarMat_LeftOffset);
        }
    }

    #region APIs

    /// <summary>
    /// Scans for the first inactive text while counting the active texts already on this victim
    /// that lie before it. Only entries ahead of the free slot are counted. With no free slot, the
    /// pool grows by six and the first new entry is used. It then swaps the font if the kind
    /// changed, records the context and positions the text.
    /// </summary>
    HitDamageInfo PrepareHitDamageInfo(Transform victim, TorchRaceContext.eRaceID attackerRace,
        bool isAttackDamage, bool isLocalAttack, TorchCharacterController.DamageType damageType, TorchCharacterController.DebuffType debuffType)
    {
        int victimDamagedCount = 0;
        int i = 0;
        HitDamageInfo hitDamageInfo = null;
        for (; i < _hitDamagePool.Count; i++)
        {
            if (_hitDamagePool[i].damage.gameObject.activeInHierarchy)
            {
                if (_hitDamagePool[i].victim == victim)
                {
                    victimDamagedCount++;
                }
            }
            else
            {
                hitDamageInfo = _hitDamagePool[i];
                break;
            }
        }

        if (hitDamageInfo == null)
        {
            AddHitDamageContext(6);
            hitDamageInfo = _hitDamagePool[i];
        }

        // 타입이 틀리면 폰트 바꾸기
        {
            // Attack damage uses the damage font. Anything else uses the language font from
            // TorchStringTable.
            SpriteText txt = hitDamageInfo.damage.GetComponent<SpriteText>();
            if (null != txt)
            {
                if (hitDamageInfo.isAttackDamage != isAttackDamage)
                {
                    if (isAttackDamage)
                    {
                        txt.SetFont(_damageFontTextAsset, _damageFontMat);
                    }
                    else
                    {
                        txt.SetFont(TorchStringTable.Instance.GetFont(TorchStringTable.Instance.GetLangId()), TorchStringTable.Instance.GetFontMaterial(TorchStringTable.Instance.GetLangId()));
                    }
                }
            }
        }

        hitDamageInfo.victim = victim;
        // Cached from the prefab layout: child 0 holds the Animation, its first child is the
        // animated node, and child 1 holds the type icon.
        hitDamageInfo.damageAnim = hitDamageInfo.damage.GetChild(0).GetComponent<Animation>();
        hitDamageInfo.damageAnimNode = hitDamageInfo.damageAnim.transform.GetChild(0);
        hitDamageInfo.damageTypeObj = (hitDamageInfo.damage.GetChild(1)).GetComponent<AutoSimpleSprite>();
        hitDamageInfo.damageType = damageType;
        hitDamageInfo.debuffType = debuffType;
        hitDamageInfo.attackerRace = attackerRace;
        hitDamageInfo.isAttackDamage = isAttackDamage;
        hitDamageInfo.isLocalAttack = isLocalAttack;
        hitDamageInfo.currAccumTime = 0;

        Transform damageTextObj = hitDamageInfo.damage;
        damageTextObj.rotation = transform.rotation;

        // 이미 떠있는게 있으면 높이를 올려줌
        Vector3 displayPos = (victim.GetComponent<Collider>().bounds.size.y + _damageDisplayOffset) * Vector3.up;
        TorchMobAIController mobCont = victim.GetComponent<TorchMobAIController>();

        if (null != mobCont)
        {
            // A mob with a custom display position uses it instead. Its AI strategy may place the
            // text itself and return true, in which case the stacking offset below is skipped.
            if (mobCont._uiDamageDisplayPos != Vector3.zero)
            {
                displayPos = mobCont._uiDamageDisplayPos;
                if (null != mobCont._aiStrategy)
                {
                    if (mobCont._aiStrategy.DisplayCustomHitDamage(damageTextObj, victimDamagedCount))
                    {
                        hitDamageInfo.originalPos = damageTextObj.position;
                        return hitDamageInfo;
                    }
                }
            }
        }

        // Each text already on this victim raises the new one by 0.4; with two earlier texts the
        // new one sits 0.8 higher.
        damageTextObj.position = victim.position + victim.rotation * displayPos + victimDamagedCount * 0.4f * Vector3.up;
        hitDamageInfo.originalPos = damageTextObj.position;

        return hitDamageInfo;
    }

    /// <summary>
    /// Shows a dodge, block or resist word over the victim. It is treated as non-attack, non-local
    /// text and plays the "ev" clip.
    /// </summary>
    public void ShowDefenseInfo(Transform victim, TorchRaceContext.eRaceID attackerRace, DefenseType type)
    {
        HitDamageInfo hitDamageInfo = PrepareHitDamageInfo(victim, attackerRace, false, false,
            TorchCharacterController.DamageType.Damage_None, TorchCharacterController.DebuffType.Debuff_None);
        FadeDefenseInfo(hitDamageInfo, type);
    }

    /// <summary>
    /// Shows a damage number. isGain marks the text as non-attack, so it uses the language font and
    /// follows the victim. FadeHitDamage also passes isGain on as the defense flag, so a gain plays
    /// the "ev" clip.
    /// </summary>
    public void ShowHitDamage(Transform victim, TorchRaceContext.eRaceID attackerRace, int damage, Color hitColor, bool bCritical, 
        bool isLocalAttack, TorchCharacterController.DamageType dmgType, TorchCharacterController.DebuffType debuffType, bool isGain = false)
    {
        HitDamageInfo hitDamageInfo = PrepareHitDamageInfo(victim, attackerRace, !isGain, isLocalAttack, dmgType, debuffType);
        FadeHitDamage(hitDamageInfo, damage, hitColor, bCritical, isGain);
    }

    public void ShowGainedExp(Transform victim, int gainedExp)
    {
        ShowGainedSomething(victim, gainedExp, Color.white, _strExp, true);
    }
    
    public void ShowGainedTime(Transform victim, int gainedTime)
    {
    }
    /// <summary>
    /// Green and with an empty prefix, so the text reads " +N".
    /// </summary>
    public void ShowGainedPoint(Transform victim, int gainedPoint)
    {
        ShowGainedSomething(victim, gainedPoint, Color.green, string.Empty, false );
    }

    public void ShowGainedGold(Transform victim, int gainedGold)
    {
        ShowGainedSomething(victim, gainedGold, Color.yellow, _strGold, false);
    }
    /// <summary>
    /// Takes the first free text, adding three when the free list is empty, marks it in use and
    /// starts the fade coroutine that returns it.
    /// </summary>
    public void ShowGainedSomething(Transform victim, int point, Color color, string prefix, bool isExp)
    {
        if (_gainedExpPool.Count == 0)
        {
            AddGainedExpContext(3);
        }
        Transform gainedExp = _gainedExpPool[0];
        _gainedExpPool.RemoveAt(0);
        _usingGainedExpPool.Add(gainedExp);


        StartCoroutine(FadeGainedExpOrPoint(gainedExp, victim, point, color, prefix, isExp));
    }

    /// <summary>
    /// A simulated player gets a name coloured by its team relation and labelled with its owner id.
    /// The local player gets a green label with the local player name. Anything else gets nothing.
    /// </summary>
    public void ShowPartyPCName(Transform partyPC, obritia.Common.Lang langID)
    {
        TorchPCSimulatedController partyPcController = partyPC.GetComponent<TorchPCSimulatedController>();
        if ( null != partyPcController )
        {
            bool isLocalTeam = partyPcController.IsLocalPCTeam();
            showPcName(partyPC, langID, isLocalTeam, partyPcController._OwnerNetId);
            return;
        }

		TorchPCLocalController partyPcControllerLocal = partyPC.GetComponent<TorchPCLocalController>();
		if( null != partyPcControllerLocal )
		{
			showPcName( partyPC, langID , true, PridaRix.JDGameData.Name );
			return;
		}
    }

    /// <summary>
    /// A character that already has a label is only recoloured. Otherwise a new label is made on
    /// the character layer with the font for the language, red for other teams and green for the
    /// local team. The label is not parented, and LateUpdate moves it above the character each
    /// frame.
    /// </summary>
    private void showPcName(Transform partyPC, obritia.Common.Lang landID, bool isLocalTeam, string name )
    {
		for( int i = 0 ; i < _partyPCNameList.Count ; ++i )
		{
			if( _partyPCNameList[i].partyPC == partyPC )
			{
				UpdatePartyPCNameColor(partyPC);
				
				return;
			}
		}

        if (null == _partyPCNamePrefab)
        {
            return;
        }

        PartyPCName newPartyPCName = new PartyPCName();
        newPartyPCName.partyPC = partyPC;

        Transform partyPCNameSprite = GameObject.Instantiate(_partyPCNamePrefab, Vector3.zero, Quaternion.identity) as Transform;
		partyPCNameSprite.gameObject.layer = TorchCharacterController.charPCLayer;

        newPartyPCName.partyPCNameSprite = partyPCNameSprite;

        SpriteText textSprite = partyPCNameSprite.GetComponent<SpriteText>();
        textSprite.SetFont(TorchStringTable.Instance.GetFont(landID), TorchStringTable.Instance.GetFontMaterial(landID));
        if (!isLocalTeam)
        {
            textSprite.Color = Color.red;
        }
        else
        {
            textSprite.Color = Color.green;
        }

        //OX NetworkProfiler
        Transform netStatUI = GameObject.Instantiate(_netStatPrefab, Vector3.zero, Quaternion.identity) as Transform;
        netStatUI.transform.parent = newPartyPCName.partyPCNameSprite.transform;

        newPartyPCName.netStatInfo = new NetStatInfo();

        newPartyPCName.netStatInfo.netStatUI = netStatUI.GetComponent<AutoSimpleSprite>();
        newPartyPCName.netStatInfo.netStatUI.GetComponent<Renderer>().sharedMaterial = _netStatIconMat;
        newPartyPCName.netStatInfo.netStatUI.gameObject.SetActive(false);
        //OX NetworkProfiler

        UIUtility.SetTextWithIconOnLeft( textSprite, name );
        _partyPCNameList.Add(newPartyPCName);
    }

    /// <summary>
    /// Recolours the label only for simulated players. The local player's label keeps its colour.
    /// </summary>
    public void UpdatePartyPCNameColor(Transform partyPC)
    {
        TorchPCSimulatedController partyPcController = partyPC.GetComponent<TorchPCSimulatedController>();

        if (null == partyPcController)
        {
            return;
        }

        foreach (PartyPCName ppcv in _partyPCNameList)
        {
            if (ppcv.partyPC == partyPC)
            {
                SpriteText textSprite = ppcv.partyPCNameSprite.GetComponent<SpriteText>();

                if (null == textSprite)
                {
                    return;
                }

                if (!partyPcController.IsLocalPCTeam())
                {
                    textSprite.Color = Color.red;
                }
                else
                {
                    textSprite.Color = Color.green;
                }

                return;
            }
        }
    }

    public void ActivatePartyPCNameDisplay(bool bActive)
    {
        for (int i = 0; i < _partyPCNameList.Count; i++)
        {
            _partyPCNameList[i].partyPCNameSprite.GetComponent<Renderer>().enabled = bActive;
        }
    }

    /// <summary>
    /// Only characters that have a TorchCharacterController are handled. The label is detached,
    /// then destroyed together with its child status icon, and its list entry is removed.
    /// </summary>
    public void RemovePartyPCName(Transform partyPC)
    {
        TorchCharacterController character = partyPC.GetComponent<TorchCharacterController>();

        if (null == character)
        {
            return;
        }

        for (int i = 0; i < _partyPCNameList.Count; i++)
        {
            if (_partyPCNameList[i].partyPC == partyPC)
            {
                _partyPCNameList[i].partyPCNameSprite.parent = null;
                GameObject.Destroy(_partyPCNameList[i].partyPCNameSprite.gameObject);
                _partyPCNameList.RemoveAt(i);
                break;
            }
        }
    }

    public bool IsDisplayingNoticeMsg()
    {
        return _currNoticeMsg != string.Empty; 
    }

    public int GetQueuedNoticeMsgCount()
    {
        return _noticeMsgs.Count;
    }

    /*
     * return value is lasting time from when the message begins to be displayed.
     */
    public float ShowNotice(string notice, float duration, bool checkDuplicated = false)
    {
        // With checkDuplicated, a notice equal to the one on screen or to any queued one is
        // dropped and 0 is returned.
        if(checkDuplicated)
        {
            if(_currNoticeMsg == notice)
            {
                return 0.0f;
            }
        }

        // Sums the remaining time of the current notice (floored at zero), the new duration and
        // every queued duration. Example: 1.5 s remaining, queued 2 s and 3 s, new 2 s gives 1.5 +
        // 2 + 2 + 3 = 8.5 s.
        float totalDuration = _currNoticeMsg.Length > 0 ? Mathf.Max(0.0f, _remainingDisplayDuration) + duration : duration;
        
        IEnumerator e = _noticeMsgs.GetEnumerator();
        while (e.MoveNext())
        {
            NoticeContext noticeContext = (NoticeContext)e.Current;
            if (checkDuplicated)
            {
                if (noticeContext.noticeMsg == notice)
                {
                    return 0.0f;
                }
            }

            totalDuration += noticeContext.duration;
        }

        NoticeContext newNoticeContext = new NoticeContext();
        newNoticeContext.noticeMsg = notice;
        newNoticeContext.duration = duration;
        _noticeMsgs.Enqueue(newNoticeContext);

        return totalDuration;
    }

    /// <summary>
    /// Outside PvP, queues a pickup banner on the item message layer. The banner's callback fills
    /// its first text with the localized format and the coloured item name.
    /// </summary>
    public void ShowItemPickUpMsg(TorchItemDef.ItemData itemData, obritia.Common.ItemInfo itemInfo )
    {
        if ( false == JDConfig.Instance.IsPVP() )
        {
			if( null != _itemMessageLayer )
			{
				BannerController.EnqueueBannerAt( _itemMessageLayer.transform , "Game_Banner_Pickup" , delegate( BannerController ctrl ){
					ctrl._texts[ 0 ].Text = string.Format( TorchStringTable.Instance.GetString( "pick_up_item_a" ) , 
					                                      TorchColorTag.PrefixedColoredItemName( itemData , itemInfo , true ) );
				});
			}
        }
    }

    /// <summary>
    /// Picks the first inactive label, or the first of six new ones, and binds it to the item. The
    /// coroutine activates the label before its first yield, so a second call in the same frame
    /// finds a different free label.
    /// </summary>
    public void ShowItemName(Transform item, string itemName)
    {
        int i = 0;
        for (; i < _itemDisplayNamePool.Count; i++)
        {
            if (!_itemDisplayNamePool[i].itemNameText.gameObject.activeInHierarchy)
            {
                break;
            }
        }

        if (i == _itemDisplayNamePool.Count)
        {
            AddItemDisplayNames(6);
        }

        _itemDisplayNamePool[i].item = item;
        Transform itemNameText = _itemDisplayNamePool[i].itemNameText;

        StartCoroutine(Process_Show(itemNameText, itemName));
    }

    /// <summary>
    /// Activates the label at once, then after 0.03 s resets its colour, scale and rotation, which
    /// the disappear fade may have changed, and writes the text.
    /// </summary>
    IEnumerator Process_Show(Transform itemNameText, string itemName)
    {
        itemNameText.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.03f);

        itemNameText.GetComponent<Renderer>().material.color = Color.white;
        itemNameText.localScale = Vector3.one;
        itemNameText.localRotation = Quaternion.identity;

        SpriteText spriteNameText = itemNameText.GetComponent<SpriteText>();
        if (null != spriteNameText)
        {
            spriteNameText.Text = itemName;
        }
    }

    #region routine - PickUp Display Of EXP & Point
    /// <summary>
    /// Sets colour and text, places the text over the victim, waits for the show delay, then
    /// detaches it so it stays still in world space. It fades alpha from 1 to 0.3 while rising,
    /// then reparents, hides and returns the text to the free list. A text without a SpriteText is
    /// returned at once.
    /// </summary>
    IEnumerator FadeGainedExpOrPoint(Transform expUI, Transform victim, int point, Color color, string prefix, bool isExp)
    {
        SpriteText expUIText = expUI.GetComponent<SpriteText>();

        if (null == expUIText)
        {
            _usingGainedExpPool.Remove(expUI);
            _gainedExpPool.Add(expUI);
            yield break;
        }

        expUI.GetComponent<Renderer>().material.color = color;

        string newExpText = prefix + " +" + point;
        if (newExpText != expUIText.Text)
        {
            expUIText.Text = newExpText;
        }

        // Exp sits at 1.2 times the collider height, or 1.2 times the mob's custom display
        // position. Other values add 0.35, 0.65 or 0.95 by the counter; a counter of 4 gives 4 % 3
        // = 1, so 0.3 + 0.35 = 0.65.
        Vector3 offsetPos = victim.GetComponent<Collider>().bounds.size.y * Vector3.up;
        if (isExp)
        {
            // exceptional mob
            TorchMobAIController aiController = victim.GetComponent<TorchMobAIController>();
            if (null != aiController && aiController._uiDamageDisplayPos != Vector3.zero)
            {
                offsetPos = aiController._uiDamageDisplayPos;
            }

            offsetPos *= 1.2f;

        }
        else
        {
            offsetPos *= 1.2f;
            offsetPos.y += (_tempPointSeq++ % 3 * 0.3f + 0.35f);
        }
        expUI.position = victim.position + offsetPos;

        if (_gainedExpShowDelay > 0f)
        {
            // 일정시간 뒤에 보일 수 있도록
            yield return new WaitForSeconds(_gainedExpShowDelay);
        }

        // Keeps the colour set above but forces alpha to 1 before the text appears.
        Color orignalColor = expUI.GetComponent<Renderer>().material.color;
        orignalColor.a = 1;

        expUI.gameObject.SetActive(true);
        expUI.GetComponent<Renderer>().material.color = orignalColor;
        // Detached so the text holds its world position while the HUD root moves with the camera.
        expUI.parent = null;
        expUI.rotation = transform.rotation;

        float moveStartTime = 0.2f * _gainedExpFadeOutStartTime;
        yield return new WaitForSeconds(moveStartTime);

        float accumTime = 0;
        Vector3 originalLocalPos = expUI.localPosition;
        float remainedTime = _gainedExpFadeOutStartTime - moveStartTime;
        while (accumTime < remainedTime)
        {
            yield return null;

            accumTime += Time.deltaTime;

            orignalColor.a = Mathf.Lerp(1.0f, 0.3f, accumTime / remainedTime);
            expUI.GetComponent<Renderer>().material.color = orignalColor;

            expUI.localPosition = originalLocalPos + Mathf.Lerp(0, _gainedExpDisapperHeight, accumTime / remainedTime) * Vector3.up;
        }

        // Back under the root at its origin and inactive, ready for the next ShowGainedSomething.
        expUI.parent = transform;
        expUI.localPosition = Vector3.zero;
        expUI.localRotation = Quaternion.identity;
        expUI.gameObject.SetActive(false);

        _usingGainedExpPool.Remove(expUI);
        _gainedExpPool.Add(expUI);
    }

    #endregion

    #region routine - disappear of item pick up display

    /// <summary>
    /// Clears the item binding first, so LateUpdate stops tracking the item and DisappearItemName
    /// cannot match it again. Over 0.3 s it then fades the label to alpha 0.3, shrinks it to 0.4
    /// scale and moves it to half the owner's collider height. Deactivating it returns it to the
    /// pool.
    /// </summary>
    IEnumerator Process_Disappear(int idx, Transform itemOwner)
    {
        _itemDisplayNamePool[idx].item = null;

        float fadeOutTime = 0.3f;
        Transform itemName = _itemDisplayNamePool[idx].itemNameText;
        float accumTime = 0f;
        Vector3 originalPos = itemName.position;
        Color orignalColor = itemName.GetComponent<Renderer>().material.color;
        Vector3 oneVec = Vector3.one;

        while (accumTime < fadeOutTime)
        {
            yield return null;

            accumTime += Time.deltaTime;

            float ratio = accumTime / fadeOutTime;

            orignalColor.a = Mathf.Lerp(1.0f, 0.3f, ratio);
            itemName.GetComponent<Renderer>().material.color = orignalColor;

            itemName.position = Vector3.Lerp(originalPos, itemOwner.transform.position + itemOwner.GetComponent<Collider>().bounds.extents.y * Vector3.up, ratio);
            itemName.localScale = Vector3.Lerp(oneVec, 0.4f * oneVec, ratio);
        }

        itemName.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the fade for the first label bound to this item. An item without a label is ignored.
    /// </summary>
    public void DisappearItemName(Transform item, Transform itemOwner)
    {
        for (int i = 0; i < _itemDisplayNamePool.Count; i++)
        {
            if (_itemDisplayNamePool[i].item == item)
            {
                StartCoroutine(Process_Disappear(i, itemOwner));
                break;
            }
        }
    }

    #endregion

    #region FadeDamages

    /// <summary>
    /// Writes the defense word in white and hides the type icon. It starts the animation with the
    /// defense flag, which selects the "ev" clip.
    /// </summary>
    private void FadeDefenseInfo(HitDamageInfo dmgInfo, DefenseType type)
    {
        Transform damageText = dmgInfo.damage;

        SpriteText spriteText = damageText.GetComponent<SpriteText>();
        if (null == spriteText)
        {
            return;
        }

        Color txtColor = Color.white;

        switch (type)
        {
            case DefenseType.e_Block:
                spriteText.Text = _strBlock;
                break;
            case DefenseType.e_Dodge:
                spriteText.Text = _strDodge;
                break;
            case DefenseType.e_Resist:
            default:
                spriteText.Text = _strResist;
                break;
        }

        spriteText.SetColor(txtColor);
        if (null != dmgInfo.damageTypeObj)
        {
            dmgInfo.damageTypeObj.gameObject.SetActive(false);
        }
        FadeOutDamage(dmgInfo, false, true);
    }

    /// <summary>
    /// Critical hits get the word "Critical" above the number, and turn white only when the local
    /// player dealt them. Fire, ice, poison and lightning show icon tiles 0 to 3. Bleed or
    /// blood-suck debuffs show tile 4, and any other case hides the icon.
    /// </summary>
    private void FadeHitDamage(HitDamageInfo dmgInfo, int damage, Color hitColor, bool isCritical, bool isGain)
    {
        Transform damageText = dmgInfo.damage;

        SpriteText spriteText = damageText.GetComponent<SpriteText>();
        if (null == spriteText)
        {
            return;
        }

        spriteText.Text = (isCritical) ? "Critical\n" + damage : damage.ToString();

        spriteText.Color = (isCritical && dmgInfo.isLocalAttack) ? Color.white : hitColor;

        bool isDamageTypeObjActive = true;
        int damageObjTileIndex = -1;
        switch (dmgInfo.damageType)
        {
            case TorchCharacterController.DamageType.Damage_Fire:
                damageObjTileIndex = 0;
                break;
            case TorchCharacterController.DamageType.Damage_Ice:
                damageObjTileIndex = 1;
                break;
            case TorchCharacterController.DamageType.Damage_Poision:
                damageObjTileIndex = 2;
                break;
            case TorchCharacterController.DamageType.Damage_Lightning:
                damageObjTileIndex = 3;
                break;
            default:
                if (dmgInfo.debuffType == TorchCharacterController.DebuffType.Debuff_Bleed
                    || dmgInfo.debuffType == TorchCharacterController.DebuffType.Debuff_BloodSuck)
                {
                    damageObjTileIndex = 4;
                }
                else
                {
                    isDamageTypeObjActive = false;
                }
                break;
        }
        dmgInfo.damageTypeObj.gameObject.SetActive(isDamageTypeObjActive);
        if (isDamageTypeObjActive)
        {
            dmgInfo.damageTypeObj.TileIndex = damageObjTileIndex;
        }

        FadeOutDamage(dmgInfo, isCritical, isGain);
    }
    #endregion

    #endregion

    #endregion

    /// <summary>
    /// Runs after all Update calls, so pooled UI follows where targets ended up this frame. The
    /// indicator and notice steps come last, and both are skipped while the menu phase is on.
    /// </summary>
    void LateUpdate()
    {
        //Hit Damage
        {
            for (int i = 0; i < _hitDamagePool.Count; i++)
            {
                if (_hitDamagePool[i].damage.gameObject.activeInHierarchy && null != _hitDamagePool[i].damageAnim)
                {
                    if (_hitDamagePool[i].currAccumTime < _hitDamagePool[i].damageAnimDuration)
                    {
                        _hitDamagePool[i].currAccumTime += Time.deltaTime;

                        Vector3 position = _hitDamagePool[i].originalPos;

                        // Defense and gain texts follow the victim's current x and z but keep the
                        // captured height. Attack texts stay where they appeared.
                        if( false == _hitDamagePool[i].isAttackDamage && null != _hitDamagePool[i].victim)
                        {
                            position.x = _hitDamagePool[i].victim.position.x;
                            position.z = _hitDamagePool[i].victim.position.z;
                        }

                        // The root is not parented to the animated node. The node's local offset,
                        // turned by its parent's local rotation, is added to the anchor, and the
                        // node's scale is copied.
                        _hitDamagePool[i].damage.position = position + (_hitDamagePool[i].damageAnim.transform.localRotation) * _hitDamagePool[i].damageAnimNode.localPosition;
                        _hitDamagePool[i].damage.localScale = _hitDamagePool[i].damageAnimNode.localScale;
                    }
                    else
                    {
                        // When the animation time is up, the text goes back under the root, is
                        // hidden and loses its victim, which frees it.
                        _hitDamagePool[i].damage.parent = transform;
                        _hitDamagePool[i].damage.gameObject.SetActive(false);
                        _hitDamagePool[i].victim = null;
                    }
                }
            }
        }

        // Mob HP
        {
            for (int i = 0; i < _mobHpPool.Count; i++)
            {
                if (_mobHpPool[i].mobHp.gameObject.activeInHierarchy)
                {
                    // A bar is released when its countdown ends or when the victim transform has
                    // been destroyed, which Unity's null comparison reports as null.
                    if (_mobHpPool[i].showDuration > 0.01f && null != _mobHpPool[i].victimMob)
                    {
                        _mobHpPool[i].showDuration -= Time.deltaTime;

                        Vector3 newMobHPPos = _mobHpPool[i].victimMob.position;
                        if (_mobHpPool[i].isUsingColliderCenter)
                        {
                            newMobHPPos = _mobHpPool[i].victimMob.GetComponent<Collider>().bounds.center;
                            newMobHPPos.y = _mobHpPool[i].victimMob.position.y;
                        }

                        // Placed 0.35 above the top of the victim's collider, counting from the
                        // pivot or the collider centre.
                        _mobHpPool[i].mobHp.position = newMobHPPos + (_hpDisplayOffset + _mobHpPool[i].victimMob.GetComponent<Collider>().bounds.size.y) * Vector3.up;
                    }
                    else
                    {
                        ReleaseMobHP(i);
                    }
                }
            }
        }

        // Enchant Mob HP
        {
            for (int i = 0; i < _enchantMobHPPool.Count; i++)
            {
                // Enchant bars have no countdown. They follow their mob until HideEnchantMobHP or
                // ShowEnchantMobHP hides them.
                if (_enchantMobHPPool[i].mobHp.gameObject.activeInHierarchy && null != _enchantMobHPPool[i].victimMob)
                {
                    Vector3 pos = _enchantMobHPPool[i].victimMob.position;

                    _enchantMobHPPool[i].mobHp.position = pos + (_hpDisplayOffset + _enchantMobHPPool[i].victimMob.GetComponent<Collider>().bounds.size.y) * Vector3.up;
                }
            }
        }

        // Item Name Display
        {
            for (int i = 0; i < _itemDisplayNamePool.Count; i++)
            {
                Transform targetPoint = _itemDisplayNamePool[i].itemNameText;
                if (targetPoint.gameObject.activeInHierarchy && null != _itemDisplayNamePool[i].item)
                {
                    // A bound label floats two units above its item's pivot.
                    targetPoint.position = _itemDisplayNamePool[i].item.position + 2.0f * Vector3.up;
                }
            }
        }

        bool isPVP = JDConfig.Instance.IsPVP();

        // PVP Party PC Name
        {
			// Labels whose character transform has been destroyed are skipped but left in the
			// list.
			for( int i = 0 ; i < _partyPCNameList.Count; ++i)
			{
				PartyPCName targetInfo = _partyPCNameList[i];
				
				// 로컬pc의 reference가 사라짐.
				if( null == targetInfo.partyPC )
				{
					continue;
				}

				// Each label faces the same way as the main camera, so its text stays readable.
				targetInfo.partyPCNameSprite.position = _partyPCNameList[i].partyPC.position + (_partyPCNameList[i].partyPC.GetComponent<Collider>().bounds.size.y + _partyNameDisplayOffset) * Vector3.up;
				targetInfo.partyPCNameSprite.rotation = Camera.main.transform.rotation;
                //OX NetworkProfiler
                if (targetInfo.netStatInfo.netStatUI.gameObject.activeSelf)
                {
                    targetInfo.netStatInfo.showDuration -= Time.deltaTime;
                    if (targetInfo.netStatInfo.showDuration < Mathf.Epsilon)
                    {
                        targetInfo.netStatInfo.netStatUI.gameObject.SetActive(false);
                    }
                }
                //OX NetworkProfiler
            }

            //OX NetworkProfiler
            if (_myNetStatInfo != null && _myNetStatInfo.netStatUI.gameObject.activeSelf)
            {
                // The local icon counts down and hides the same way as the label icons. It is
                // placed above the local player only while it is active.
                _myNetStatInfo.showDuration -= Time.deltaTime;
                if (_myNetStatInfo.showDuration < Mathf.Epsilon)
                {
                    _myNetStatInfo.netStatUI.gameObject.SetActive(false);
                }

                Transform localpc = ObjectManager.Instance.GetLocalPC();

                _myNetStatInfo.netStatUI.transform.position = localpc.position + (localpc.GetComponent<Collider>().bounds.size.y + _partyNameDisplayOffset) * Vector3.up;
                _myNetStatInfo.netStatUI.transform.rotation = Camera.main.transform.rotation;
            }
            //OX NetworkProfiler
        }

        // InGame Indicators
        {
            // Returning here skips both the indicators and the notice queue, so notices pause
            // during the menu phase.
            if (JDConfig.Instance.MenuPhase)
            {
                return;
            }

            if (JDConfig.Instance.IsSingleNormal())
            {
                DisplayMapIndicators();
            }

            // Outside PvP this tracks enemy mobs; in PvP it tracks teammates.
            DisplayOutOfFrustrumIndicators(!isPVP);
        }

        // 메세지 등등 보여주기 관련
        {
            // Once the current notice's time is up, or when nothing is shown, ShowNoticeMsg pulls
            // the next queued notice or clears the display.
            if (_currNoticeMsg.Length > 0)
            {
                _remainingDisplayDuration -= Time.deltaTime;
                if (_remainingDisplayDuration <= 0)
                {
                    ShowNoticeMsg();
                }
            }
            else
            {
                ShowNoticeMsg();
            }
        }
    }

    #region OX NetworkProfiler
    /// <summary>
    /// Finds the label entry for a character, skipping entries whose character has been destroyed.
    /// It returns null when there is none.
    /// </summary>
    PartyPCName getPartyPCName(Transform target)
    {
        foreach (PartyPCName info in _partyPCNameList)
        {
            if (null == info.partyPC)
            {
                continue;
            }

            if (info.partyPC == target)
            {
                return info;
            }
        }
        return null;
    }
    #endregion

    #region Map Indicator

    /// <summary>
    /// Hides the arrow each frame. It is shown again only when the local player is moving, no mob
    /// is nearby and no off-screen indicator is visible. It then points at the first object not yet
    /// passed, in the first trigger not yet signaled, and only that one trigger is checked per
    /// frame.
    /// </summary>
    void DisplayMapIndicators()
    {
        Transform localpc = ObjectManager.Instance.GetLocalPC();
        if (localpc == null)
        {
            return;
        }

		Transform mApi = _mapIndicators;
		if (null == mApi)
		{
			return;
		}
        mApi.gameObject.SetActive(false);

        TorchPCLocalController pccon = ObjectManager.Instance.GetLocalPCController();
        if (pccon.GetCharState() != TorchCharacterController.eCharState.e_Move_Sync &&
            pccon.GetCharState() != TorchCharacterController.eCharState.e_Move_Running)
        {
            return;
        }

        if (ObjectManager.Instance.GetNearByMob(false) != null)
        {
            return;
        }

        foreach (Transform indicator in _enemyIndicators)
        {
            if (indicator.gameObject.activeSelf)
            {
                return;
            }
        }

        foreach (Transform indicator in _friendIndicators)
        {
            if (indicator.gameObject.activeSelf)
            {
                return;
            }
        }

        if (null != triggerPoints)
        {
            bool mApiIsSee = false;

            foreach (TorchLevelConfig.TorchLevelTrigger p in triggerPoints)
            {
                if (!p._isSignaled)
                {
                    Vector3 triggerPos = Vector3.zero;

					Vector3 locPos = Vector3.zero;

                    bool stop = true; //for cross checking

                    int ctr = 0;

                    // ctr walks the trigger objects and the pass flags together. Passed objects
                    // are skipped, and the loop stops at the first object that has an
                    // ActivateTrigger.
                    foreach (Transform tr in p._triggerObjs)
                    {
                        if (ctr >= p._mapIndicatorPass.Length)
                        {
                            break;
                        }

                        if (p._mapIndicatorPass[ctr])
                        {
                            ctr++;
                            continue;
                        }

                        if (tr.GetComponent<ActivateTrigger>() != null)
                        {
                            stop = false;
                            if (!mApiIsSee)
                            {
                                mApi.gameObject.SetActive(true); 
                                mApiIsSee = true;
                            }

                            triggerPos = tr.position;
                            locPos = localpc.transform.position;

                            //length 계산
                            double length = System.Math.Pow((locPos.x - triggerPos.x), 2) + System.Math.Pow((locPos.y - triggerPos.y), 2) + System.Math.Pow((locPos.z - triggerPos.z), 2);
                            // An object within 10 units of the player, or whose trigger has fired,
                            // is marked passed. The arrow still points at it this frame and moves
                            // on from the next.
                            length = System.Math.Sqrt(length);

                            if (tr.GetComponent<ActivateTrigger>() != null)
                            {
                                if (length <= 10 || tr.GetComponent<ActivateTrigger>()._triggered)
                                {
                                    p._mapIndicatorPass[ctr] = true;
                                }
                            }

                            //Rotation Tracking
                            Vector3 PC_Pos = Camera.main.WorldToViewportPoint(locPos);
                            Vector3 Point_Pos = Camera.main.WorldToViewportPoint(triggerPos);

                            //Work if (beind PC).
                            if (PC_Pos.z < 0)
                            {
                                PC_Pos.x = -PC_Pos.x;
                                PC_Pos.y = -PC_Pos.y;
                            }
                            if (Point_Pos.z < 0)
                            {
                                Point_Pos.x = -Point_Pos.x;
                                Point_Pos.y = -Point_Pos.y;
                            }

                            // Direction from the player to the target in viewport space. Points
                            // behind the camera are mirrored first, so the direction does not
                            // flip.
                            Vector3 dist;
                            dist.y = (Point_Pos.y) - PC_Pos.y;
                            dist.x = (Point_Pos.x) - PC_Pos.x;
                            dist.z = 0;
                            dist.Normalize();

                            // Measured from straight up, so a target directly to the right gives
                            // atan2(0, 1) = 0, minus 90 = -90 degrees.
                            float Deg = (float)(System.Math.Atan2(dist.y, dist.x) * (180 / System.Math.PI)) - 90.0f;

                            // Only x is clamped and centred to [-0.5, 0.5]; y keeps the player's
                            // viewport height.
                            PC_Pos.x = Mathf.Min(1.0f, Mathf.Max(0, PC_Pos.x));

                            PC_Pos.x -= 0.5f;
                            PC_Pos.z = 0;
                            mApi.localPosition = PC_Pos;
                            mApi.localRotation = Quaternion.Euler(0, 0, Deg);

                            //Size function;
                            float distVal = Time.frameCount % 30.0f;
                            // The scale pulses on a 30-frame cycle. Frame 10 of the cycle adds
                            // 0.05, and frame 20 adds 0.1 - 0.025 = 0.075.
                            float scaleVal = distVal < 15 ? 0.005f * distVal : 0.1f - 0.005f * (distVal - 15);
                            mApi.localScale = (1.0f + scaleVal) * Vector3.one;

                            break;

                        }
                        ctr++;
                    }

                    // A trigger with no unpassed ActivateTrigger object left is marked signaled,
                    // so the next frame moves on to the following trigger.
                    if (stop)
                    {
                        p._isSignaled = true;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Hides all indicators of the chosen kind, then walks every tracked object and shows one
    /// indicator per off-screen match, from index 0 up, adding indicators when they run out. The
    /// enemy mode takes live, active, collider-enabled mobs other than a few race ids; the friend
    /// mode takes the local team. In juggernaut mode, another juggernaut character uses its own
    /// single indicator.
    /// </summary>
    void DisplayOutOfFrustrumIndicators(bool isEnemy)
    {
        Transform localpc = ObjectManager.Instance.GetLocalPC();
        if (null == localpc)
        {
            return;
        }

        TorchCharacterController.TeamID localTeamID = localpc.GetComponent<TorchPCLocalController>().GetTeamID();

        int displayCount = 0;
        Vector3 newPos = Vector3.zero;

        // True at most once per 0.5 s. Friends that are being hit swap between red and the default
        // colour on those frames.
        bool bFlickerColor = Time.time - _lastColorFlickeredTime > 0.5f;
        if (bFlickerColor)
        {
            _lastColorFlickeredTime = Time.time;
        }

        List<Transform> indicators = isEnemy ? _enemyIndicators : _friendIndicators;
        if (indicators.Count == 0)
        {
            return;
        }
        for (int i = 0; i < indicators.Count; i++)
        {
            indicators[i].gameObject.SetActive(false);
        }

        if (null != _juggernautIndicator)
        {
            _juggernautIndicator.gameObject.SetActive(false);
        }

        IDictionaryEnumerator e = ObjectManager.Instance.GetObjectTable().GetEnumerator();
        while (e.MoveNext())
        {
            Transform character = e.Value as Transform;
            if (null == character)
            {
                continue;
            }

            TorchCharacterController cont = character.GetComponent<TorchCharacterController>();
            if ((null == cont) || cont.IsDeadReserved())
            {
                continue;
            }

            bool isJuggernaut = false;

            if (JDConfig.Instance.IsPVP_JuggernautMode() && cont.IsJuggernautState() && cont.GetObjectId() != ObjectManager.Instance.GetLocalPCObjectId())
            {
                isJuggernaut = true;
            }

            if (isJuggernaut)
            {

            }
            else if (isEnemy)
            {
                if (cont.GetTeamID() != TorchCharacterController.TeamID.e_Mob)
                {
                    continue;
                }
                else
                {
                    TorchRaceContext.eRaceID characterID = cont.GetObjectType();
                    if (characterID == TorchRaceContext.eRaceID.e_Ladder || characterID == TorchRaceContext.eRaceID.e_Desert_Hall ||
                        characterID == TorchRaceContext.eRaceID.e_Desert_Hall_Krogoth)
                    {
                        continue;
                    }

                    TorchMobAIController mobController = character.GetComponent<TorchMobAIController>();
                    // Mobs whose aiState casts to 0 are skipped.
                    if (null != mobController && (int)mobController.aiState == 0)
                    {
                        continue;
                    }

                    if (!character.GetComponent<Collider>().enabled)
                    {
                        continue;
                    }
                }
            }
            else if (cont.GetTeamID() != localTeamID)
            {
                // In friend mode only characters on the local player's team qualify.
                continue;
            }


            Vector3 viewPortPos = Camera.main.WorldToViewportPoint(character.position);
            // Characters strictly inside the viewport need no indicator.
            if (viewPortPos.x > 0 && viewPortPos.x < 1 && viewPortPos.y > 0 && viewPortPos.y < 1)
            {
                continue;
            }

            // Behind the camera the projection is mirrored, so x and y are negated to keep the
            // arrow on the correct side.
            if (viewPortPos.z < 0)
            {
                viewPortPos.x = -viewPortPos.x;
                viewPortPos.y = -viewPortPos.y;
            }

            SimpleSprite displayItem = null;
            if (isJuggernaut)
            {
                if (null == _juggernautIndicator)
                {
                    AddOutOfFrustrumIndicator_Juggernaut();
                }
                displayItem = _juggernautIndicator.GetComponent<SimpleSprite>();
            }
            else
            {
                // Every indicator is taken, so the pool grows by six for enemies or three for
                // friends. The new entries start at the current count.
                if (displayCount == indicators.Count)
                {
                    if (isEnemy)
                    {
                        AddOutOfFrustrumIndicator(6, isEnemy);
                    }
                    else
                    {
                        AddOutOfFrustrumIndicator(3, false);
                    }
                }

                displayItem = indicators[displayCount].GetComponent<SimpleSprite>();
            }

            float _rotationZ = 0f;
            // Arrow rotation by edge: right -90, left 90, bottom -180 and top 0. The left and
            // right edges take precedence over top and bottom.
            if (viewPortPos.x > 1)
            {
                _rotationZ = -90;
            }
            else if (viewPortPos.x < 0)
            {
                _rotationZ = 90;
            }
            else
            {
                _rotationZ = viewPortPos.y < 0 ? -180 : 0;
            }

            viewPortPos.x = Mathf.Min(1.0f, Mathf.Max(0, viewPortPos.x));
            viewPortPos.x -= 0.5f;

            // The UI is laid out for a screen height of 768. On a 1920x1080 screen the factor is
            // 1.40625, so the width is about 1365 units, and x = +0.5 maps to about 683, clamped
            // to half the width minus the sprite width.
            float tempAdjudstScaleCoff = ((float)Screen.height) / 768.0f;
            newPos.x = viewPortPos.x * Screen.width / tempAdjudstScaleCoff;
            float scopeX = 0.5f * (Screen.width / tempAdjudstScaleCoff - displayItem.width);
            newPos.x = Mathf.Min(scopeX, Mathf.Max(-scopeX, newPos.x));

            viewPortPos.y = Mathf.Min(1.0f, Mathf.Max(0, viewPortPos.y));
            viewPortPos.y -= 0.5f;

            newPos.y = viewPortPos.y * Screen.height / tempAdjudstScaleCoff;
            float scopeY = 0.5f * (Screen.height / tempAdjudstScaleCoff - displayItem.height);
            newPos.y = Mathf.Min(scopeY, Mathf.Max(-scopeY, newPos.y));

            if (isJuggernaut)
            {
                newPos.z = 2.5f;
                _juggernautIndicator.gameObject.SetActive(true);
                _juggernautIndicator.localPosition = newPos;
                _juggernautIndicator.localRotation = Quaternion.Euler(0, 0, _rotationZ);
            }
            else
            {
                // Each additional indicator sits 0.5 further along z, which keeps them apart in
                // depth. The juggernaut indicator uses 2.5.
                newPos.z = 2.0f + 0.5f * displayCount;
                indicators[displayCount].gameObject.SetActive(true);
                indicators[displayCount].localPosition = newPos;
                indicators[displayCount].localRotation = Quaternion.Euler(0, 0, _rotationZ);
            }
            
            if(isJuggernaut)
            {

            }
            else if (!isEnemy)
            {
                if (cont.IsHitState())
                {
                    if (bFlickerColor)
                    {
                        displayItem.Color = displayItem.Color == _defaultFriendColor ? Color.red : _defaultFriendColor;
                    }
                }
                else
                {
                    if (displayItem.Color != _defaultFriendColor)
                    {
                        displayItem.Color = _defaultFriendColor;
                    }
                }
            }   
            else if(isEnemy)
            {
                // Enemy arrows pulse on a 30-frame cycle. Frame 5 of the cycle gives scale 1.1,
                // and frame 20 gives 1 + 0.3 - 0.1 = 1.2.
                float value = Time.frameCount % 30.0f;
                float scale = value < 15 ? 0.02f * value : 0.3f - 0.02f * (value - 15);
                indicators[displayCount].localScale = (1.0f + scale) * Vector3.one;
            }

            displayCount++;
        }
    }
    #endregion

    #region Handling NoticeMsg

    /// <summary>
    /// Dequeues the next notice and shows it with its duration. With an empty queue it hides the
    /// display and clears the current text.
    /// </summary>
    private void ShowNoticeMsg()
    {
        if (_noticeMsgs.Count > 0)
        {
            NoticeContext noticeContext = _noticeMsgs.Dequeue();
            _currNoticeMsg = noticeContext.noticeMsg;
            _remainingDisplayDuration = noticeContext.duration;

            if (null != _itemPickUpDisplay)
            {
                _itemPickUpDisplay.gameObject.SetActive(true);
                SpriteText text = _itemPickUpDisplay.GetComponent<SpriteText>();
                if (null != text)
                {
                    text.Text = _currNoticeMsg;
                }
            }
        }
        else
        {
            if (null != _itemPickUpDisplay)
            {
                _itemPickUpDisplay.gameObject.SetActive(false);
            }

            _currNoticeMsg = string.Empty;
        }
    }

    /// <summary>
    /// Empties the queue and hides the display. The current text is kept, so LateUpdate still runs
    /// out its time before ShowNoticeMsg clears it.
    /// </summary>
    public void HideNoticeMsg()
    {
        _noticeMsgs.Clear();
        _itemPickUpDisplay.gameObject.SetActive( false );
    }
    #endregion

    #region FadeOutDamages
    /// <summary>
    /// Does nothing when the entry has no victim. Otherwise it detaches and shows the text, chooses
    /// a clip prefix ("ev" for defense, "cr" for critical, a race prefix for the local player's
    /// hits, "ev" otherwise), and plays the first clip whose name starts with those two letters,
    /// ignoring case. The clip length then sets how long LateUpdate keeps the text up.
    /// </summary>
    private void FadeOutDamage(HitDamageInfo dmgInfo, bool isCritical, bool isDefense)
    {
        if (null == dmgInfo.victim)
        {
            return;
        }

        dmgInfo.damage.gameObject.SetActive(true);
        // Detached so the text keeps its world anchor while the root moves.
        dmgInfo.damage.parent = null;
        dmgInfo.damage.rotation = transform.rotation;

        float animDuration = 0.0f;
        float speedScale = 1.0f;

        string animName = "ev";
        if (!isDefense)
        {
            if (isCritical)
            {
                animName = "cr";
            }
            else if (dmgInfo.isLocalAttack)
            {
                if (dmgInfo.attackerRace == TorchRaceContext.eRaceID.e_Warrior)
                {
                    animName = "wa";
                }
                else if (dmgInfo.attackerRace == TorchRaceContext.eRaceID.e_Kunoichi)
                {
                    animName = "ku";
                }
                else if (dmgInfo.attackerRace == TorchRaceContext.eRaceID.e_DevilHunter)
                {
                    animName = "de";
                }
                else
                {
                    animName = "se";
                }
            }
        }

        foreach (AnimationState animState in dmgInfo.damageAnim)
        {
            // Compares only the first two characters, so a clip named "cr_big" matches the prefix
            // "cr".
            if (string.Compare(animName, 0, animState.name, 0, 2, true) == 0)
            {
                animState.speed = speedScale;
                animDuration = animState.length / speedScale;

                dmgInfo.damageAnim.Play(animState.name);
                break;
            }
        }

        dmgInfo.damageAnimDuration = animDuration;
    }
    #endregion

    /// <summary>
    /// Enables or disables the renderers of damage texts, gained-value texts and item labels that
    /// are currently active. Inactive pooled objects are not touched.
    /// </summary>
    public void ShowGameInfoText(bool bShow)
    {
        for (int i = 0; i < _hitDamagePool.Count; i++)
        {
            if (_hitDamagePool[i].damage.gameObject.activeSelf)
            {
                MeshRenderer meshRenderer = _hitDamagePool[i].damage.GetComponentInChildren<MeshRenderer>();
                if (null != meshRenderer)
                {
                    meshRenderer.enabled = bShow;
                }
            }
        }

        for (int i = 0; i < _usingGainedExpPool.Count; i++)
        {
            if (_usingGainedExpPool[i].gameObject.activeSelf)
            {
                MeshRenderer meshRenderer = _usingGainedExpPool[i].GetComponentInChildren<MeshRenderer>();
                if (null != meshRenderer)
                {
                    meshRenderer.enabled = bShow;
                }
            }
        }

        for (int i = 0; i < _itemDisplayNamePool.Count; i++)
        {
            if (_itemDisplayNamePool[i].itemNameText.gameObject.activeSelf)
            {
                MeshRenderer meshRenderer = _itemDisplayNamePool[i].itemNameText.GetComponentInChildren<MeshRenderer>();
                if (null != meshRenderer)
                {
                    meshRenderer.enabled = bShow;
                }
            }
        }
    }

    public void ShowLevelUpEffect()
    {
        BannerController.EnqueueBannerAt( _notifyMessageLayer , "Game_Banner_Level_Up" );
    }

    /// <summary>
    /// Waits one second, then queues the clear or fail banner on the notify layer.
    /// </summary>
    public IEnumerator Process_ShowStageClearEffect(bool isSuccess)
    {
        yield return new WaitForSeconds(1.0f);

        BannerController.EnqueueBannerAt( _notifyMessageLayer , isSuccess ? "Game_Banner_Stage_Clear" : "Game_Banner_Stage_Fail" );
    }

    /// <summary>
    /// Reuses a child named "_popupsel" under the dialog, or creates one from the prefab (loaded
    /// once). It places that child 0.1 in front of the dialog and activates it, then sets the
    /// dialog's own active state.
    /// </summary>
    public static void ShowLikeModal( Transform dialog , bool isShow )
    {
        if( isShow )
        {
            if( null == _popupSelPrefab )
            {
                _popupSelPrefab = Resources.Load( "UI_dialog_popup_sel" ) as GameObject;
            }

            GameObject likeModal = null;

            Transform childObject = UnityUtil.FindChild( dialog , "_popupsel" );
            if( childObject != null )
            {
                likeModal = childObject.gameObject;
            }
            else 
            {
                likeModal = GameObject.Instantiate( _popupSelPrefab ) as GameObject;
            }

            likeModal.transform.parent = dialog;
            likeModal.transform.localPosition = Vector3.forward * 0.1f;
            likeModal.transform.localRotation = Quaternion.identity;
            likeModal.transform.name = "_popupsel";

            likeModal.SetActive( true );
        }

        dialog.gameObject.SetActive( isShow );
    }

    /// <summary>
    /// Parents the new dialog to the given transform, or to the first UI camera, at local z equal
    /// to depth. It then unparents the dialog, which keeps that world pose. The prefab is loaded
    /// once and cached in a static field.
    /// </summary>
    public static ModalDialogController CreateSimpleModalDialog(Transform parent, float depth = -1f)
    {
        if (null == _simpleDialogPrefab)
        {
            _simpleDialogPrefab = Resources.Load("UI_SimpleModalDialog") as GameObject;
        }

        if(null == parent)
        {
            if(null != UIManager.instance && UIManager.instance.uiCameras.Length > 0)
            {
                parent = UIManager.instance.uiCameras[0].camera.transform;
            }
        }

        GameObject dialog = GameObject.Instantiate(_simpleDialogPrefab) as GameObject;

        dialog.transform.parent = parent;
        dialog.transform.localPosition = Vector3.forward * depth;
        dialog.transform.localRotation = Quaternion.identity;

        dialog.transform.parent = null;

        return dialog.GetComponent<ModalDialogController>();
    }

    public static ModalDialogController CreateLargeModalDialog(Transform parent, float depth = -1f)
    {
        if (null == _largeDialogPrefab)
        {
            _largeDialogPrefab = Resources.Load("UI_LargeModalDialog") as GameObject;
        }

        if (null == parent)
        {
            if (null != UIManager.instance && UIManager.instance.uiCameras.Length > 0)
            {
                parent = UIManager.instance.uiCameras[0].camera.transform;
            }
        }

        GameObject dialog = GameObject.Instantiate(_largeDialogPrefab) as GameObject;

        dialog.transform.parent = parent;
        dialog.transform.localPosition = Vector3.forward * depth;
        dialog.transform.localRotation = Quaternion.identity;

        dialog.transform.parent = null;

        return dialog.GetComponent<ModalDialogController>();
    }

    static GameObject _popupSelPrefab = null;
    static GameObject _simpleDialogPrefab = null;
    static GameObject _largeDialogPrefab = null;

    /// <summary>
    /// Found on the first UI camera. It is null when UIManager or its cameras are missing or that
    /// camera has no UIRootController.
    /// </summary>
    static public UIRootController Instance
    {
        get
        {
            if( null == UIManager.instance || UIManager.instance.uiCameras.Length == 0 )
            {
                return null;
            }

            Camera uiCamera = UIManager.instance.uiCameras[0].camera;

            return (null != uiCamera) ? uiCamera.GetComponent<UIRootController>() : null;
        }
    }

    /// <summary>
    /// Clears the UI layers from the first UI camera's culling mask and adds the cut-scene UI
    /// layers. ShowHiddenUI restores only the UI layers.
    /// </summary>
    public void HideAllUI()
    {
		int mask = TorchCharacterController.uiLayerMask;
		UIManager.instance.uiCameras[0].camera.cullingMask &= ~mask;
		UIManager.instance.uiCameras[0].camera.cullingMask |= TorchCharacterController.uiCutSceneLayerMask;
    }

    public void ShowHiddenUI()
    {
		int mask = TorchCharacterController.uiLayerMask;
		UIManager.instance.uiCameras[0].camera.cullingMask |= mask;
    }
    #region Auto Button
    /// <summary>
    /// Shows the auto button only in modes that allow auto play, starting it in the normal state.
    /// </summary>
    public void InitAutoButton()
    {
        bool use_auto = JDConfig.Instance.CanUseAuto();
        if (null != _btnAuto)
        {
            _btnAuto.gameObject.SetActive(use_auto);
            if( use_auto )
            {
                if( JDConfig.Instance.IsDailyDungeon() || JDConfig.Instance.IsLabyrinthOrTowerRoom() )
                {
                    SetAutoButtonState(AutoState.STATE_NORMAL);
                }
				else
				{
					SetAutoButtonState(AutoState.STATE_NORMAL); 
				}
            }
        }
    }

    /// <summary>
    /// Each value is written as the button's tile index, so the order matches the sprite tiles.
    /// </summary>
    enum AutoState
    {
        STATE_NORMAL,
        STATE_ACTIVE,
        STATE_DISABLED,
    }

    /// <summary>
    /// Sets the tile, stops the effect and replays it only for the active state; in any other state
    /// it hides the effect object.
    /// </summary>
    void SetAutoButtonState(AutoState state)
    {
        _btnAuto.TileIndex = (int)state;
        _btnAutoFx.Stop();

        if (state == AutoState.STATE_ACTIVE)
        {
            _btnAutoFx.Play(0);
        }
        else
        {
            _btnAutoFx.gameObject.SetActive(false);
        }
    }
    #endregion

    public void EnqueueDeathMatchStart()
    {
        BannerController.EnqueueBannerAt( Instance._notifyMessageLayer , "Game_Banner_PvP_Start" );
    }

    /// <summary>
    /// A positive result shows banner object 0, zero shows object 1 and a negative result shows
    /// object 2. Objects 3 and 4 choose between the normal and the timeout ending. In solo PvP the
    /// banner is moved to y = -55.
    /// </summary>
    public void EnqueueDeathMatchEnd( int result , bool isTimeout )
    {
        BannerController.EnqueueBannerAt( Instance._notifyMessageLayer , "Game_Banner_PvP_End" , delegate( BannerController ctrl ){

            ctrl._objs[ 0 ].SetActive( result > 0 );
            ctrl._objs[ 1 ].SetActive( result == 0 );
            ctrl._objs[ 2 ].SetActive( result < 0 );
            
            ctrl._objs[ 3 ].SetActive( !isTimeout );
            ctrl._objs[ 4 ].SetActive( isTimeout );

			if( JDConfig.Instance.IsPVP_Solo() )
			{
				Vector3 pos = ctrl.transform.localPosition;
				pos.y = -55.0f;
				ctrl.transform.localPosition = pos;
			}
        });
    }

    /// <summary>
    /// Shows a localized string in the given colour on the crack banner.
    /// </summary>
    public void EnqueueDeathMatchBanner( string key , Color color )
    {
        BannerController.EnqueueBannerAt( Instance._notifyMessageLayer , "Game_Banner_Crack" , delegate( BannerController ctrl ){
            SpriteText text = ctrl._texts[ 0 ];
            text.Color = color;
            text.Text = TorchStringTable.Instance.GetString( key );
        });
    }

    /// <summary>
    /// Waits for the delay when it is above epsilon, then restarts the transition from its start,
    /// waits one second and hides the warning.
    /// </summary>
    IEnumerator process_NetworkWorking( float hideAfterSeconds )
    {
        if (null == _uiNetworkUnstableUI)
        {
            yield break;
        }

        if(hideAfterSeconds > Mathf.Epsilon)
        {
            yield return new WaitForSeconds(hideAfterSeconds);
        }

        SpriteTransitionHandler stHdlr = _uiNetworkUnstableUI.GetComponent<SpriteTransitionHandler>();
        if (null != stHdlr)
        {
            stHdlr.Stop();
            stHdlr.Play(0);
        }

        yield return new WaitForSeconds(1.0f);
        _uiNetworkUnstableUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops any pending hide, shows the warning at full alpha and schedules the fade-out only for
    /// a positive delay.
    /// </summary>
    public void ShowNetworkWarning(float autoHideAfterSeconds = 0f)
    {
        if (null == _uiNetworkUnstableUI)
        {
            return;
        }

        StopCoroutine("process_NetworkWorking");
        _uiNetworkUnstableUI.gameObject.SetActive(true);
        UIUtility.SetAlpha(_uiNetworkUnstableUI, 1f, true);
        
        if(autoHideAfterSeconds > Mathf.Epsilon)
        {
            StartCoroutine("process_NetworkWorking", autoHideAfterSeconds);
        }
    }

    /// <summary>
    /// Either starts the fade-out coroutine at once or hides the warning immediately.
    /// </summary>
    public void HideNetworkWarning(bool fadeOut = true)
    {
        if (null == _uiNetworkUnstableUI)
        {
            return;
        }

        StopCoroutine("process_NetworkWorking");
        if (fadeOut)
        {
            StartCoroutine("process_NetworkWorking", (int)0);
        }
        else
        {
            _uiNetworkUnstableUI.gameObject.SetActive(false);
        }
    }

    public bool IsShowNetworkWarning()
    {
        if (null == _uiNetworkUnstableUI)
        {
            return false;
        }
        return _uiNetworkUnstableUI.gameObject.activeSelf;
    }

    /// <summary>
    /// Updates the status icon of a labelled character, or of the local player through
    /// _myNetStatInfo, made on first use. Any other target is ignored. Bad and normal RTT show
    /// tiles 1 and 2 for 300 s, while good shows tile 0 for 5 s.
    /// </summary>
    public void ShowNetStat(Transform target, uint rtt)
    {
        PartyPCName partyPC = getPartyPCName(target);
        NetStatInfo targetStatInfo = null;

        if(null == partyPC)
        {
            TorchPCLocalController partyPcController = target.GetComponent<TorchPCLocalController>();
            if(null == partyPcController)
            {
                return;
            }
            
            if(null == _myNetStatInfo)
            {
                Transform netStatUI = GameObject.Instantiate(_netStatPrefab, Vector3.zero, Quaternion.identity) as Transform;

                _myNetStatInfo = new NetStatInfo();
                _myNetStatInfo.netStatUI = netStatUI.GetComponent<AutoSimpleSprite>();
                _myNetStatInfo.netStatUI.GetComponent<Renderer>().sharedMaterial = _netStatIconMat;
                _myNetStatInfo.netStatUI.gameObject.SetActive(true);
            }

            targetStatInfo = _myNetStatInfo;
        }
        else
        {
            targetStatInfo = partyPC.netStatInfo;
        }

        targetStatInfo.netStatUI.gameObject.SetActive(true);
        if (rtt >= _netStatBadLine)
        {
            targetStatInfo.netStatType = NetStatType.e_Bad;
            targetStatInfo.showDuration = 300f;
            targetStatInfo.netStatUI.TileIndex = 1;
        }
        else if (rtt >= _netStatNormalLine)
        {
            targetStatInfo.netStatType = NetStatType.e_Normal;
            targetStatInfo.showDuration = 300f;
            targetStatInfo.netStatUI.TileIndex = 2;
        }
        else
        {
            // A target that is already good keeps its countdown, so repeated good samples do not
            // extend the 5 s display.
            if (targetStatInfo.netStatType != NetStatType.e_Good) //good유지
            {
                targetStatInfo.netStatType = NetStatType.e_Good;
                targetStatInfo.showDuration = 5f;
                targetStatInfo.netStatUI.TileIndex = 0;
            }
        }
    }
}
