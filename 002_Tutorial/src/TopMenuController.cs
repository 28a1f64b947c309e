/*
 * Drives the persistent top bar of the menu UI: gold, gem, essence and energy-or-ticket counters,
 * notification badges, and a stack of BottomMenuController screens opened above it. Screens enter
 * through pushInitialBottomMenuController from Start or through pushBottomMenuController from
 * buttons and the static PushBottomMenu. They leave through popBottomMenuController, process_clear
 * or Process_showStageSafely, which keep _ctrlStack, UIStackManager depth order and the top-menu,
 * valuables, back and chat visibility in step, and most finish by calling refreshTopMenu and
 * refreshWithCurrCtrl. The static wrappers find the live instance through the UIStackManager tag
 * UISTACK_TOP and do nothing when it is missing. _inButtonTransaction blocks the guarded buttons
 * until onBottomMenuAnimationDone clears it, and LateUpdate counts down the visible rest time
 * every frame.
 */
using PridaRix;
using obritia.Comm;
using obritia.Common;
using obritia.Game;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements CommClient.IUIObject so chat and invite callbacks reach it; Awake registers it with
/// AddView and OnDestroy removes it with RemoveView.
/// </summary>
public class TopMenuController : UIStackContent, CommClient.IUIObject
{
    /// <summary>
    /// Placed in UIStackManager by applyStackRootPos, either nearest or just farther than the top
    /// screen, keyed by its hash code string when first added.
    /// </summary>
    public GameObject _stackRoot;
    /// <summary>
    /// Background objects slid between local y 0 and 84 by the show and hide coroutines;
    /// initAnimation deactivates them all.
    /// </summary>
    public GameObject[] _animRoots;
    /// <summary>
    /// Hidden in Awake; turned on in Start when nothing was pushed, or by push and pop according to
    /// each screen's NeedTopMenu flag.
    /// </summary>
    public GameObject _topMenuRoot;

    public TileButtonHandler _topShopButton;
    public GameObject _topShopNotiIcon;
    public GameObject _topShopEventIcon;
    public TileButtonHandler _topInvenButton;
	public GameObject _topInvenNotiIcon;
    public TileButtonHandler _topSkillButton;
    public GameObject _topSkillNotiIcon;
    public TileButtonHandler _topAchievementButton;
    public SpriteText _topAchievementNotiCount;
    /// <summary>
    /// Follows the same rules as _topMenuRoot, driven by NeedTopValuables instead of NeedTopMenu.
    /// </summary>
    public GameObject _valuablesRoot;
    public TileButtonHandler _goldButton;
    public TileButtonHandler _gemButton;
    public TileButtonHandler _energyButton;
    public TileButtonHandler _ticketButton;
    /// <summary>
    /// One countdown label shared by the energy and ticket panels; whichever panel is updated last
    /// sets it, and it is hidden when the rest time is zero.
    /// </summary>
    public SpriteText _nextTime;
    public TileButtonHandler _chattingButton;
    public GameObject _chattingNotiIcon;
    public TileButtonHandler _backButton;
    public TileButtonHandler _settingButton;
	public RecentChattingController _recentChatting;
	/// <summary>
	/// Visibility is recomputed on every updateStat call, not left as set in the editor.
	/// </summary>
	public SpriteText essence_text;

    /// <summary>
    /// Screen stack with the top at the last index; every push appends here and pop, clear and
    /// Process_showStageSafely remove from the end, and callers check Count before reading
    /// _ctrlStack[Count - 1].
    /// </summary>
    private List<BottomMenuController> _ctrlStack = new List<BottomMenuController>();

    /// <summary>
    /// Effect prefabs indexed by the integer value of UIEffectType in instantiateEffect; an index
    /// past the end yields null.
    /// </summary>
    public List<Transform> _UIEffects;

    public enum UIEffectType
    {
        /// <summary>
        /// Value 0 selects _UIEffects[0].
        /// </summary>
        TYPE_IDENTIFY = 0,
    }

    /// <summary>
    /// Runs in pushBottomMenuCtrlImpl on the new top controller after the top-bar visibility is set
    /// and before Show is called, so it can configure the screen before it appears.
    /// </summary>
    public delegate void BottomMenuModifier<T>(T ctrl);

    #region CommClient.IUIObject members
    /// <summary>
    /// Left empty: friend and guild list updates change nothing in the top bar.
    /// </summary>
    void CommClient.IUIObject.UpdateFriendsList() {
    }
    void CommClient.IUIObject.UpdateGuildMemberList() {
    }
    /// <summary>
    /// The message content is ignored; only the chat badge is refreshed from
    /// CommClient.RequestDirty.
    /// </summary>
    void CommClient.IUIObject.DisplayMessage(CommClient.ChatItem chatItem) {
        _chattingNotiIcon.SetActive(CommClient.Instance.RequestDirty);
    }
    void CommClient.IUIObject.SelectWhisperTarget(uint csn, string charName, obritia.Common.Lang langId) {
    }

    void CommClient.IUIObject.InviteUser(CommClient.InviteState state, FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel) {
        // Only a received invite opens a dialog; every other invite state is ignored here.
        if (state == CommClient.InviteState.RecvInvite) {
            GameInviteDialogController.ShowRecvInvite(info, roomNo, matchType, energyTicket, crackIndex, crackLevel);
        }
    }
    #endregion

    /// <summary>
    /// Sets the localized captions, hides the top menu and valuables until Start or a push decides
    /// them, registers with CommClient so chat callbacks arrive, and deactivates the background
    /// roots.
    /// </summary>
    void Awake() {
        TorchStringTable st = (TorchStringTable.Instance);
        _topShopButton.Text = st.GetString("top_shop");
        _topInvenButton.Text = st.GetString("top_inven");
        _topSkillButton.Text = st.GetString("top_skill");
        _topAchievementButton.Text = st.GetString("top_achievement");

        _topMenuRoot.SetActive(false);
        _valuablesRoot.SetActive(false);

        CommClient comm = CommClient.Instance;
        comm.AddView(this);
        _chattingNotiIcon.SetActive(comm.RequestDirty);

        initAnimation();
    }

    /// <summary>
    /// Handles a pending level-up first, then reopens the screen named by SceneManager.TopContent.
    /// The while loop runs at most once and exists only so each match can break out; an empty
    /// TopContent skips it and an unmatched one hits the final break. Example:
    /// "DEATHMATCH_TAB_GUILD" pushes Menu_DeathMatch under tag UISTACK_DEATHMATCH at minDepth 0.
    /// </summary>
    void Start() {
		SceneManager sm = SceneManager.Instance;

        string topContent = sm.TopContent;

        if (sm.HasEventMask(SceneManager.EventMask.MASK_LEVEL_UP)) {
            // The flag is cleared before the handling, so a later Start does not queue the same
            // banners again.
            sm.ClearEventMask(SceneManager.EventMask.MASK_LEVEL_UP);
            onLevelup(sm);
        }

        while (topContent.Length > 0){
            if (topContent.Equals("UISTACK_STAGE")) {
				// Init runs before the stage menu is instantiated by the following push.
				ProtoLevelSceneHandler.Instance.Init();
                pushInitialBottomMenuController("Menu_Stage", "UISTACK_STAGE", 450f);
                break;
            }
            if (topContent.Equals("DEATHMATCH_TAB_PERSONAL")||
                topContent.Equals("DEATHMATCH_TAB_ONEONONE")||
                topContent.Equals("DEATHMATCH_TAB_GUILD")||
                topContent.Equals("UISTACK_DEATHMATCH")) {
                pushInitialBottomMenuController("Menu_DeathMatch", "UISTACK_DEATHMATCH");
                break;
            }
            if (topContent.Equals("UISTACK_DEATHMATCHROOM")) {
                pushInitialBottomMenuController("Menu_DeathMatchRoom", "UISTACK_DEATHMATCHROOM", 450f);
                break;
            }
            if (topContent.Equals("UISTACK_ONEONONEMATCHROOM")) {
                pushInitialBottomMenuController("Menu_OneOnOneRoom", "UISTACK_ONEONONEMATCHROOM", 450f);
                break;
            }
            if (topContent.Equals("UISTACK_BOSSRAID")) {
                pushInitialBottomMenuController("Menu_BossRaid", "UISTACK_BOSSRAID");
                break;
            }
            if (topContent.Equals("UISTACK_BOSSRAIDROOM")) {
                pushInitialBottomMenuController("Menu_BossRaidRoom", "UISTACK_BOSSRAIDROOM", 450f);
                break;
            }
            if (topContent.Equals("UISTACK_DAILY")) {
                pushInitialBottomMenuController("Menu_Daily", "UISTACK_DAILY");
                break;
            }
            if (topContent.Equals("UISTACK_LABYRINTH")) {
                pushInitialBottomMenuController("Menu_Labyrinth", "UISTACK_LABYRINTH");
                break;
            }
			if (topContent.Equals("UISTACK_GUILDTOWER")) {
				pushInitialBottomMenuController("Menu_GuildTower", "UISTACK_GUILDTOWER");
				break;
			}
			if (topContent.Equals("UISTACK_GUILDTOWERLIST")) {
				pushInitialBottomMenuController("Menu_GuildTowerList", "UISTACK_GUILDTOWERLIST");
				break;
			}
            break;
        }
        // Unless something have pushed
        if (_ctrlStack.Count == 0) {
            // When a screen was pushed, pushInitialBottomMenuController has already set these from
            // the screen's own flags.
            _topMenuRoot.SetActive(true);
            _valuablesRoot.SetActive(true);
        }
        updateStat();
        // Passing null brings _stackRoot to nearest even when a screen was pushed, overriding the
        // placement chosen inside pushInitialBottomMenuController.
        applyStackRootPos(UIStackManager.Instance, null);
        showDailyRewardIfCan();
    }

    /// <summary>
    /// Both skill checks append opened slot indices to one shared list, and each entry queues one
    /// PB_OPEN_SKILL banner. Setting MASK_SKILL_ACTIVE or MASK_SKILL_PASSIVE lights the skill badge
    /// the next time updateStat runs, which happens right away when either check reports a change.
    /// </summary>
    void onLevelup(SceneManager sm) {
        SkillTable st = SkillTable.Instance;
        bool bStatChanged = false;
        List<int> listOpenedSkillSlot = new List<int>();
        if (st.CheckActiveSkillChanged(listOpenedSkillSlot)) {
            sm.SetEventMask(SceneManager.EventMask.MASK_SKILL_ACTIVE);
            bStatChanged = true;
        }
        if (st.CheckPassiveSkillChanged(listOpenedSkillSlot)) {
            sm.SetEventMask(SceneManager.EventMask.MASK_SKILL_PASSIVE);
            bStatChanged = true;
        }
        if (bStatChanged) {
            updateStat();
        }
        foreach(int skillSlot in listOpenedSkillSlot) {
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_SKILL, skillSlot, 0);
        }
        
        // Each unlock test is an exact equality, so a banner is queued only when the current level
        // equals that unlock level at the moment this runs.
        int currLevel = (int)PridaRix.JDGameData.Level;
        if (currLevel == JDConfig.DEATHMATCH_AI_OPEN_LEVEL) {
            // Two banners are queued for this one level.
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_VS_AI, 0, 0);
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_VS_FRIENDLY, 0, 0);
        }
        if (currLevel == JDConfig.CRAFT_OPEN_LEVEL) {
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_CRAFT, 0, 0);
        }
        if (currLevel == JDConfig.DEATHMATCH_PERSONAL_OPEN_LEVEL) {
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_VS_PERSONAL, 0, 0);
        }
        if (currLevel == JDConfig.DEATHMATCH_GUILD_OPEN_LEVEL) {
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_VS_GUILD, 0, 0);
        }
        if (currLevel == JDConfig.BOSSRAID_OPEN_LEVEL) {
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_BOSSRAID, 0, 0);
        }
        if (currLevel == JDConfig.DAILYDUNGEON_OPEN_LEVEL) {
            sm.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_DAILYDUNGEON, 0, 0);
        }
    }

	/// <summary>
	/// Unity calls this after Awake and before Start on first activation, when the stack is still
	/// empty; on later re-enables it reapplies counters and the flags of the screen on top.
	/// </summary>
	void OnEnable()
	{
        updateStat();
        refreshWithCurrCtrl();
	}

    /// <summary>
    /// Undoes the AddView from Awake; skipped when CommClient.Instance is null.
    /// </summary>
    void OnDestroy() {
        CommClient comm = CommClient.Instance;
        if (comm != null) {
            comm.RemoveView(this);
        }
    }

    /// <summary>
    /// Back shows only with a screen on top and setting only without one. NeedEmpty then hides back
    /// and chat, and ShowTopBack turns back on again, so ShowTopBack wins for the back button. The
    /// chat button is never re-enabled here; popBottomMenuController and process_clear restore it.
    /// _showTicket follows the top screen's NeedTicketCount, and updateStat runs only when that
    /// flag actually changes.
    /// </summary>
    void refreshWithCurrCtrl() {
        BottomMenuController ctrl = (_ctrlStack.Count == 0) ? null : _ctrlStack[_ctrlStack.Count - 1];
        _backButton.gameObject.SetActive(ctrl != null);
        _settingButton.gameObject.SetActive(ctrl == null);

        if (ctrl == null) {
            if (_showTicket) {
                _showTicket = false;
                updateStat();
            }
            // With no screen on top, party chat is no longer skipped in the recent-chat strip.
            _recentChatting._skipPartyChatting = false;
        }
        else {
            if (ctrl.NeedEmpty) {
                _backButton.gameObject.SetActive(false);
                _chattingButton.gameObject.SetActive(false);
            }
            if (ctrl.ShowTopBack) {
                _backButton.gameObject.SetActive(true);
            }
            if (_showTicket != ctrl.NeedTicketCount) {
                _showTicket = ctrl.NeedTicketCount;
                updateStat();
            }
            _recentChatting._skipPartyChatting = !ctrl.ShowRecentPartyChat;
        }
    }

    public void SetBackButton(bool active)
    {
        _backButton.gameObject.SetActive(active);
    }

    /// <summary>
    /// Rewrites every counter and badge from JDGameData. essense_show forces the essence label on;
    /// otherwise the label shows while an InventoryController, ModifyController or
    /// CombineController is active, or while an active DeathMatchController is in MODE_ONEONONE.
    /// FindObjectOfType searches the scene on each call that reaches that branch.
    /// </summary>
    public void updateStat(bool essense_show = false) {
        _goldButton.Text = JDGameData.Gold.ToString();
        _gemButton.Text = JDGameData.Gem.ToString();
        essence_text.Text   = JDGameData.Essence.ToString();

        if (essense_show || UnityUtil.IsMonobehaviourActived<InventoryController>() ||
                            UnityUtil.IsMonobehaviourActived<ModifyController>() ||
                            UnityUtil.IsMonobehaviourActived<CombineController>()) {
            essence_text.gameObject.SetActive(true);
        } else {
            DeathMatchController dataMatch = 
                FindObjectOfType<DeathMatchController>();
            if (dataMatch != null && dataMatch.gameObject.activeSelf 
                && dataMatch._matchMode ==
                        DeathMatchController.DeathMatchMode.MODE_ONEONONE) {
                essence_text.gameObject.SetActive(true);
            } else {
                essence_text.gameObject.SetActive(false);
            }
        }
        bool bNewProduct = false;
        // The shop badge lights when any new product code has no daily check under the key
        // shop_tab_pid_<code>. Example: codes A and B with only A checked gives true at B.
        foreach(string code in JDGameData.NewProductCodes) {
            if (!UIUtility.GetDailyChecked(string.Format("shop_tab_pid_{0}", code))) {
                bNewProduct = true;
                break;
            }
        }
        // An active shop event shows the event icon in place of the badge, so the two never show
        // together.
        _topShopNotiIcon.SetActive(bNewProduct && !JDGameData.HasShopEvent);
        _topShopEventIcon.SetActive(JDGameData.HasShopEvent);

        _topInvenNotiIcon.SetActive(JDGameData.HasNewItem);

        SceneManager sm = SceneManager.Instance;
        _topSkillNotiIcon.SetActive(sm.HasEventMask(SceneManager.EventMask.MASK_SKILL_ACTIVE) ||
                sm.HasEventMask(SceneManager.EventMask.MASK_SKILL_PASSIVE) ||
                SkillController.NeedHeroTabNoti());

        uint rewardCount = JDGameData.AchivRewardCount;
        // The count badge is hidden at zero, and its text is written only when the count is
        // nonzero.
        _topAchievementNotiCount.gameObject.SetActive(rewardCount != 0);
        if (rewardCount > 0u) {
            _topAchievementNotiCount.Text = rewardCount.ToString();
        }

        // The energy and ticket buttons are exclusive. The float rest time is truncated to whole
        // seconds before display, so 125.7 becomes 125.
        _energyButton.gameObject.SetActive(!_showTicket);
        _ticketButton.gameObject.SetActive(_showTicket);
        if (!_showTicket) {
            updateEnergyPanel((uint)JDGameData.EnergyRestTime);
        }
        else {
            updateTicketPanel((uint)JDGameData.TicketRestTime);
        }

        _chattingNotiIcon.SetActive(CommClient.Instance.RequestDirty);
    }

    /// <summary>
    /// With no top screen, or one that sets NeedTopAtFront, _stackRoot is moved or added nearest;
    /// otherwise it is moved or inserted just farther than the top screen's object. The chat button
    /// is then made nearest in every case, which is what canTopMenuInvoked tests.
    /// </summary>
    void applyStackRootPos(UIStackManager uim, BottomMenuController topCtrl) {
        if (topCtrl == null || topCtrl.NeedTopAtFront) {
            if (uim.Contains(_stackRoot)) {
                uim.MakeNearest(_stackRoot);
            }
            else {
                uim.AddNearest(_stackRoot.GetHashCode().ToString(), _stackRoot);
            }
        }
        else {
            if (uim.Contains(_stackRoot)) {
                uim.MakeFarther(_stackRoot, topCtrl.gameObject);
            }
            else {
                uim.InsertFarther(topCtrl.gameObject, _stackRoot.GetHashCode().ToString(), _stackRoot);
            }
        }

        GameObject chatObj = _chattingButton.gameObject;
        if (uim.Contains(chatObj)) {
            uim.MakeNearest(chatObj);
        }
        else {
            uim.AddNearest(chatObj.GetHashCode().ToString(), chatObj);
        }
    }

    /// <summary>
    /// Top-bar buttons act only while the chat button is the nearest UIStackManager entry, so
    /// anything placed nearer than it blocks them.
    /// </summary>
    bool canTopMenuInvoked()
    {
        return UIStackManager.Instance.IsNearest(_chattingButton.gameObject);
    }

    /// <summary>
    /// Called from Start. It always instantiates from the cached prefab and inserts the object just
    /// nearer than this top menu at minDepth. Unlike pushBottomMenuCtrlImpl, it shows the
    /// background at once without animation and only turns the top menu and valuables on, never
    /// off, because Awake left them off.
    /// </summary>
    void pushInitialBottomMenuController(string prefabName, string tagName, float minDepth = 0f) {
        UIStackManager uim = UIStackManager.Instance;
        GameObject contentObj = uim.InstantiateWithCachedPrefab(prefabName, null);
        BottomMenuController ctrl = contentObj.GetComponent<BottomMenuController>();
        PushCtrl(ctrl);
        uim.InsertNearer(this.gameObject, tagName, contentObj, minDepth);
        applyStackRootPos(uim, ctrl);
        uim.Position();

        if (ctrl.NeedTopBackground) {
            showBackground();
        }
        if (ctrl.NeedTopMenu) {
            _topMenuRoot.SetActive(true);
        }
        if (ctrl.NeedTopValuables) {
            _valuablesRoot.SetActive(true);
        }
        // NeedEmpty hides back and chat, and ShowTopBack re-shows back afterwards, matching
        // refreshWithCurrCtrl.
        if (ctrl.NeedEmpty) {
            _backButton.gameObject.SetActive(false);
            _chattingButton.gameObject.SetActive(false);
        }
        if (ctrl.ShowTopBack) {
            _backButton.gameObject.SetActive(true);
        }
        ctrl.Show(true);
        refreshTopMenu();
        refreshWithCurrCtrl();
    }

    /// <summary>
    /// Reuses an object already registered under tagName and brings it nearest, or instantiates the
    /// prefab and adds it nearest at minDepth. no_show is forwarded only in the reuse branch, so a
    /// freshly created screen is always shown.
    /// </summary>
    void pushBottomMenuController<T>(string prefabName, string tagName, BottomMenuModifier<T> modifier = null, float minDepth = 0f, bool no_show = false) 
                                                                        where T : BottomMenuController {
        UIStackManager uim = UIStackManager.Instance;

        GameObject contentObj = uim.ObjectByTag(tagName);
        if (contentObj == null) {
            contentObj = uim.InstantiateWithCachedPrefab(prefabName, null);
            uim.AddNearest(tagName, contentObj, minDepth);
            pushBottomMenuCtrlImpl(uim, contentObj, modifier);
        }
        else {
            uim.MakeNearest(contentObj);
            pushBottomMenuCtrlImpl(uim, contentObj, modifier, no_show);
        }
    }

    /// <summary>
    /// orgCtrl is the previous top. When the content is a different object, the new controller is
    /// pushed and the top bar follows its flags. The background animates only when
    /// NeedTopBackground differs between the old and new screen, or when the new one needs it over
    /// an empty stack. When the content is already on top, nothing is pushed and only top-menu and
    /// valuables visibility is toggled where the two controllers' flags differ.
    /// </summary>
    void pushBottomMenuCtrlImpl<T>(UIStackManager uim, GameObject contentObj, 
                                    BottomMenuModifier<T> modifier, bool no_show = false)
                                    where T : BottomMenuController {
        BottomMenuController orgCtrl = (_ctrlStack.Count == 0) ? null : _ctrlStack[_ctrlStack.Count - 1];

        T ctrl = contentObj.GetComponent<T>();

        // Placement happens before the push using the new controller, so its NeedTopAtFront
        // decides where _stackRoot goes.
        applyStackRootPos(uim, ctrl);
        uim.Position();
        if (orgCtrl == null || orgCtrl.gameObject != contentObj) {
            PushCtrl(ctrl);

            _topMenuRoot.SetActive(ctrl.NeedTopMenu);
            // Valuables are only turned off here, never on; a screen that needs them keeps
            // whatever state they already had.
            if (!ctrl.NeedTopValuables) {
                _valuablesRoot.SetActive(false);
            }
            if (ctrl.NeedEmpty) {
                _backButton.gameObject.SetActive(false);
                _chattingButton.gameObject.SetActive(false);
            }
            if (ctrl.ShowTopBack) {
                _backButton.gameObject.SetActive(true);
            }

            if (orgCtrl != null) {
                if (orgCtrl.NeedTopBackground && !ctrl.NeedTopBackground) {
                    StartCoroutine(processHideAnimation());
                }
                else if (!orgCtrl.NeedTopBackground && ctrl.NeedTopBackground) {
                    StartCoroutine(processShowAnimation());
                }
            }
            else if (ctrl.NeedTopBackground) {
                StartCoroutine(processShowAnimation());
            }
        }
        else {
            if (!orgCtrl.NeedTopMenu && ctrl.NeedTopMenu) {
                _topMenuRoot.SetActive(true);
            }
            else if (orgCtrl.NeedTopMenu && !ctrl.NeedTopMenu) {
                _topMenuRoot.SetActive(false);
            }
            if (!orgCtrl.NeedTopValuables && ctrl.NeedTopValuables) {
                _valuablesRoot.SetActive(true);
            }
            else if (orgCtrl.NeedTopValuables && !ctrl.NeedTopValuables) {
                _valuablesRoot.SetActive(false);
            }
        }

        if (modifier != null) {
            modifier(ctrl);
        }
        if (!no_show) {
            ctrl.Show(true, true);
        }
        refreshTopMenu();
        refreshWithCurrCtrl();
    }

    /// <summary>
    /// Clears the transaction flag so the guarded buttons and PushBottomMenu respond again. With at
    /// least two screens stacked, it calls OnAfterNearContentShown on the one just below the top.
    /// </summary>
    void onBottomMenuAnimationDone()
    {
        _inButtonTransaction = false;
        if(_ctrlStack.Count > 1)
        {
            _ctrlStack[_ctrlStack.Count-2].OnAfterNearContentShown();
        }
    }

    /// <summary>
    /// The caller must ensure the stack is non-empty; on an empty list the index -1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    BottomMenuController PopAndRemoveCtrl() {
        BottomMenuController ret = _ctrlStack[_ctrlStack.Count - 1];
        _ctrlStack.RemoveAt(_ctrlStack.Count - 1);
        return ret;
    }

    void PushCtrl(BottomMenuController ctrl) {
        _ctrlStack.Add(ctrl);
    }

    /// <summary>
    /// An empty stack returns with no change. When the pop empties the stack, anything the popped
    /// screen had hidden is restored, its background is hidden and chat is re-shown after
    /// NeedEmpty. Otherwise each change follows flag differences between the popped and the newly
    /// exposed screen. The popped controller is hidden last with Show(false, true) and is not
    /// removed from UIStackManager here, unlike in process_clear.
    /// </summary>
    void popBottomMenuController() {
        if (_ctrlStack.Count == 0) {
            return;
        }
        UIStackManager uim = UIStackManager.Instance;

        BottomMenuController orgCtrl = PopAndRemoveCtrl();
        if (_ctrlStack.Count == 0) {
            if (!orgCtrl.NeedTopMenu) {
                _topMenuRoot.SetActive(true);
            }
            if (!orgCtrl.NeedTopValuables) {
                _valuablesRoot.SetActive(true);
            }
            if (orgCtrl.NeedTopBackground) {
                StartCoroutine(processHideAnimation());
            }
            if (orgCtrl.NeedEmpty) {
                _backButton.gameObject.SetActive(false);
                _chattingButton.gameObject.SetActive(true);
            }
            if (orgCtrl.ShowTopBack) {
                _backButton.gameObject.SetActive(true);
            }
            applyStackRootPos(uim, null);
        }
        else {
            // With the stack non-empty after the pop, this is the screen that becomes the top.
            BottomMenuController newCtrl = _ctrlStack[_ctrlStack.Count - 1];
            if (!orgCtrl.NeedTopMenu && newCtrl.NeedTopMenu) {
                _topMenuRoot.SetActive(true);
            }
            else if (orgCtrl.NeedTopMenu && !newCtrl.NeedTopMenu) {
                _topMenuRoot.SetActive(false);
            }
            if (!orgCtrl.NeedTopValuables && newCtrl.NeedTopValuables) {
                _valuablesRoot.SetActive(true);
            }
            else if (orgCtrl.NeedTopValuables && !newCtrl.NeedTopValuables) {
                _valuablesRoot.SetActive(false);
            }
            if (orgCtrl.NeedTopBackground && !newCtrl.NeedTopBackground) {
                StartCoroutine(processHideAnimation());
            }
            else if (!orgCtrl.NeedTopBackground && newCtrl.NeedTopBackground) {
                StartCoroutine(processShowAnimation());
            }

            // The exposed screen is shown before _stackRoot is placed relative to it.
            newCtrl.Show(true);
            applyStackRootPos(uim, newCtrl);
        }
        orgCtrl.Show(false, true);
        uim.Position();
        refreshTopMenu();
        refreshWithCurrCtrl();
    }

    /// <summary>
    /// Static entry that does nothing when no top menu is registered under UISTACK_TOP.
    /// </summary>
    public static void Clear() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) tmc.clear();
    }

    /// <summary>
    /// Runs the clear as a coroutine because it waits for the background hide animation.
    /// </summary>
    public void clear()
    {
        StartCoroutine(process_clear());
    }

    /// <summary>
    /// An empty stack exits at once. Otherwise every controller is hidden from the top down and
    /// removed from UIStackManager, and the stack is emptied. The former top's flags are then used
    /// to restore the top bar, as popBottomMenuController does for an emptied stack. Its object is
    /// reactivated before Show(false, true), and the refresh calls wait for the hide animation to
    /// finish.
    /// </summary>
    IEnumerator process_clear()
    {
        if (_ctrlStack.Count == 0) {
            yield break;
        }
        // Kept before the loop because the stack is emptied before its flags are read.
        BottomMenuController currCtrl = _ctrlStack[_ctrlStack.Count - 1];

        UIStackManager uim = UIStackManager.Instance;
        for (int i = _ctrlStack.Count - 1; i >= 0; i--) {
            BottomMenuController ctrl = _ctrlStack[i];
            ctrl.Show(false);
            uim.RemoveByObject(ctrl.gameObject);
        }
        _ctrlStack.Clear();
        SceneManager.PlaceLocalPCForVillage(true);
        currCtrl.gameObject.SetActive(true);
        if (!currCtrl.NeedTopMenu) {
            _topMenuRoot.SetActive(true);
        }
        if (!currCtrl.NeedTopValuables) {
            _valuablesRoot.SetActive(true);
        }
        if (currCtrl.NeedEmpty) {
            _backButton.gameObject.SetActive(false);
            _chattingButton.gameObject.SetActive(true);
        }
        if (currCtrl.ShowTopBack) {
            _backButton.gameObject.SetActive(true);
        }
        currCtrl.Show(false, true);

        yield return StartCoroutine(processHideAnimation());
        refreshTopMenu();
        refreshWithCurrCtrl();
    }

    /// <summary>
    /// Asks the cost table for the next expansion from the current maximum (rune or normal). When
    /// allowed, the dialog lists cancel, a gold button when goldCost &gt; 0 and a gem button when
    /// gemCost &gt; 0; the gem button returns DIALOG_BACKGROUND_NO, which the callbacks treat as
    /// paying with gem. Example: goldCost 0 and gemCost 50 gives cancel plus one gem button. When
    /// not allowed, only cancel is offered.
    /// </summary>
    void showInvenExpandDialog(bool isRune) {
        TorchStringTable st = TorchStringTable.Instance;
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        uint newSize;
        uint goldCost;
        uint gemCost;
        bool canExpand = (InvenExpandCostTable.Instance.GetExpandCost(isRune?JDGameData.MaxRuneInvenSize:JDGameData.MaxInvenSize, 
            out newSize, out goldCost, out gemCost));

        db._TitleText.Text = st.GetString("inven_dialog_expand_title");
        if (canExpand) {
            List<DialogBackground.ButtonInfo> infos = new List<DialogBackground.ButtonInfo>();

            if (isRune) {
                // Format arguments are the current used size, then the maximum.
                db._ContentText.Text = string.Format(st.GetString("inven_expand_ask"), JDGameData.CurRuneInvenSize, JDGameData.MaxRuneInvenSize);
            } else {
                db._ContentText.Text = string.Format(st.GetString("inven_expand_ask"), JDGameData.CurInvenSize, JDGameData.MaxInvenSize);
            }

            infos.Add(new DialogBackground.ButtonInfo(st.GetString("cancel"), "DIALOG_BACKGROUND_BACK"));
            if (goldCost > 0) {
                infos.Add(new DialogBackground.ButtonInfo(st.GetString("inven_expand_yes"), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GOLD, goldCost.ToString()));
            }
            if (gemCost > 0) {
                infos.Add(new DialogBackground.ButtonInfo(st.GetString("inven_expand_yes"), "DIALOG_BACKGROUND_NO", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, gemCost.ToString()));
            }
            db._ButtonInfos = infos.ToArray();
        }
        else {
            db._ContentText.Text = st.GetString("inven_expand_need_clean");
            db._ButtonInfos = new DialogBackground.ButtonInfo[]{
                new DialogBackground.ButtonInfo(st.GetString("cancel"), "DIALOG_BACKGROUND_BACK")
            };
        }
        if (isRune) {            
            db._Callback = onRuneInvenExpandDialogCallback;
        } else {
            db._Callback = onInvenExpandDialogCallback;
        }
        db.Apply();
        db.Show();
    }

    /// <summary>
    /// Recomputes the costs because the values from the dialog build are not kept. YES is the gold
    /// button and NO the gem button; BACK or any other result does nothing beyond the default
    /// callback.
    /// </summary>
    void onInvenExpandDialogCallback(DialogBackground db) {
        DialogBackground.DEFAULT_CALLBACK(db);

        uint newSize;
        uint goldCost;
        uint gemCost;
        InvenExpandCostTable.Instance.GetExpandCost(JDGameData.MaxInvenSize, out newSize, out goldCost, out gemCost);

        if (db.Result == "DIALOG_BACKGROUND_YES") {
            // 900005u is the item id passed for the gold choice and 900006u for the gem choice;
            // processInvenExpand receives useGem true exactly when costType is 900006u.
            showInvenExpandConfirmDialog(900005u, goldCost, false);
        }
        else if (db.Result == "DIALOG_BACKGROUND_NO") {
            showInvenExpandConfirmDialog(900006u, gemCost, false);
        }
    }

    /// <summary>
    /// Looks up the cost item by costType to render its colored name together with the amount, then
    /// asks yes or no. Yes starts processInvenExpand; the isRune argument passes straight through
    /// to it.
    /// </summary>
    void showInvenExpandConfirmDialog(uint costType, uint cost, bool isRune) {
        TorchItemDef.ItemData costItemData = JDItemTable.GetItemData(costType);
        string costItemName = TorchColorTag.ColoredItemName(costItemData.grade, costItemData.displayName, ItemStatus.IS_NONE, cost, true);

        DialogBackground db = DialogBackground.CreateClassicDialogBackground();
        TorchStringTable st = TorchStringTable.Instance;

        db._TitleText.Text = st.GetString("inven_dialog_expand_title");
        db._ContentText.Text = string.Format(st.GetString("inven_expand_confirm"), costItemName);
        db._ButtonInfos = new DialogBackground.ButtonInfo[]{
            new DialogBackground.ButtonInfo(st.GetString("no"), "DIALOG_BACKGROUND_NO"),
            new DialogBackground.ButtonInfo(st.GetString("yes"), "DIALOG_BACKGROUND_YES")
        };
        db._Callback = (dialog) => {
            DialogBackground.DEFAULT_CALLBACK(dialog);

            if (dialog.Result == "DIALOG_BACKGROUND_YES") {
                StartCoroutine(processInvenExpand(costType == 900006u, isRune));
            }
        };
        db.Apply();
        db.Show();
    }

    /// <summary>
    /// Same flow as onInvenExpandDialogCallback, but costs come from the rune maximum and isRune is
    /// true.
    /// </summary>
    void onRuneInvenExpandDialogCallback(DialogBackground db) {
        DialogBackground.DEFAULT_CALLBACK(db);

        uint newSize;
        uint goldCost;
        uint gemCost;
        InvenExpandCostTable.Instance.GetExpandCost(JDGameData.MaxRuneInvenSize, out newSize, out goldCost, out gemCost);

        if (db.Result == "DIALOG_BACKGROUND_YES") {
            showInvenExpandConfirmDialog(900005u, goldCost, true);
        }
        else if (db.Result == "DIALOG_BACKGROUND_NO") {
            showInvenExpandConfirmDialog(900006u, gemCost, true);
        }
    }
    /// <summary>
    /// Shows the spinner for the whole RPC and hides it before any error check. Errors handled by
    /// ErrorDialog.CheckDefaultError, or a non-NONE errorCode in the answer, end the coroutine
    /// before any data changes. On success, the new maximum is stored and ans.rest is written to
    /// gem or gold according to the answer's useGem rather than the requested choice. Finally, the
    /// matching inventory view and the top-bar counters are refreshed.
    /// </summary>
    IEnumerator processInvenExpand(bool useGem, bool isRune) {
        TorchSpinner.Instance.ShowSpinner();

        RPCContext rpc = new RPCContext();
        if (isRune) {
            yield return StartCoroutine(Network.Instance.RPC_RuneInvenExpandReq(rpc, useGem));
        } else {
            yield return StartCoroutine(Network.Instance.RPC_InvenExpandReq(rpc, useGem));
        }

        TorchSpinner.Instance.ShowSpinner(false);
        RPCContext.RPCError rErr = rpc._errorCode;
        if (ErrorDialog.CheckDefaultError(rpc._errorCode)) {
            yield break;
        }

        if (isRune) {
            RuneInvenExpandAns ans = Network.Instance.Deserialize<RuneInvenExpandAns>(rpc._ans);
            if (ans.errorCode != ErrorCode.NONE) {
                ErrorDialog.ShowCommonError(ans.errorCode);
                yield break;
            }
            // The message is formatted before the assignment, so it receives the old maximum first
            // and the new one second.
            DialogBackground.ShowOKDialog("notice", "inven_expand_ok", JDGameData.MaxRuneInvenSize.ToString(), ans.expandSize.ToString());
            JDGameData.MaxRuneInvenSize = ans.expandSize;
            if (ans.useGem) {
                JDGameData.Gem = ans.rest;
            }
            else {
                JDGameData.Gold = ans.rest;
            }
            // The rune branch refreshes through SkillController, and the normal branch through
            // InventoryController.
            SkillController.RefreshInvenSize();
        } else {
            InvenExpandAns ans = Network.Instance.Deserialize<InvenExpandAns>(rpc._ans);
            if (ans.errorCode != ErrorCode.NONE) {
                ErrorDialog.ShowCommonError(ans.errorCode);
                yield break;
            }
            DialogBackground.ShowOKDialog("notice", "inven_expand_ok", JDGameData.MaxInvenSize.ToString(), ans.expandSize.ToString());
            JDGameData.MaxInvenSize = ans.expandSize;
            if (ans.useGem) {
                JDGameData.Gem = ans.rest;
            }
            else {
                JDGameData.Gold = ans.rest;
            }
            InventoryController.RefreshInvenSize();
        }

        updateStat();
    }

    /// <summary>
    /// Yes switches tabs when a ShopController is already on top; otherwise it opens the shop at
    /// that tab.
    /// </summary>
    void showLowItemDialog(string titleKey, string askKey, ShopController.TabType shopTabType) {
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();
        TorchStringTable st = TorchStringTable.Instance;

        db._TitleText.Text = st.GetString(titleKey);
        db._ContentText.Text = st.GetString(askKey);
        db._ButtonInfos = new DialogBackground.ButtonInfo[]{
            new DialogBackground.ButtonInfo(st.GetString("no"), "DIALOG_BACKGROUND_NO"),
            new DialogBackground.ButtonInfo(st.GetString("yes"), "DIALOG_BACKGROUND_YES")
        };
        db._Callback = (dialog) => {
            DialogBackground.DEFAULT_CALLBACK(dialog);

            if (dialog.Result == "DIALOG_BACKGROUND_YES") {
                if (!showShopTab(shopTabType)) {
                    ShopController.ShowShop(shopTabType);
                }
            }
        };
        db.Apply();
        db.Show();
    }

    /// <summary>
    /// Returns true only when the top controller is a ShopController, after switching its tab;
    /// callers fall back to opening the shop.
    /// </summary>
    bool showShopTab(ShopController.TabType type) {
        if (_ctrlStack.Count > 0) {
            ShopController sc = _ctrlStack[_ctrlStack.Count - 1] as ShopController;
            if (sc != null) {
                sc.ShowTab(type);
                return true;
            }
        }
        return false;
    }

    #region UI button callback functions
    /// <summary>
    /// When the shop is already on top, only its tab changes and no transaction starts. Otherwise
    /// the village page is closed and the transaction flag is set before opening the shop;
    /// onBottomMenuAnimationDone clears it.
    /// </summary>
    void onButtonShop() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        if (!showShopTab(ShopController.TabType.TYPE_EVENT)) {

            RalraTialageController ctrl = getVillageCtrl();
            if(ctrl != null)
            {
                ctrl.ClosePage();
            }
            
            _inButtonTransaction = true;
            ShopController.ShowShop(ShopController.TabType.TYPE_EVENT);
        }
    }
    /// <summary>
    /// Always pushes; the tag UISTACK_INVEN lets a later push reuse the existing object instead of
    /// instantiating again.
    /// </summary>
    void onButtonInven() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        RalraTialageController ctrl = getVillageCtrl();
        if (ctrl != null) {
            ctrl.ClosePage();
        }

        _inButtonTransaction = true;
        pushBottomMenuController<BottomMenuController>("Menu_Inventory", "UISTACK_INVEN", null, 450f);
    }
	
	/// <summary>
	/// Same guard and flag as the inventory button, pushed at minDepth 0.
	/// </summary>
	void onButtonSkill() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        RalraTialageController ctrl = getVillageCtrl();
        if (ctrl != null) {
            ctrl.ClosePage();
        }

        _inButtonTransaction = true;

		pushBottomMenuController<BottomMenuController>("Menu_Skill", "UISTACK_SKILL");
    }

    /// <summary>
    /// Neither checks nor sets _inButtonTransaction; it still requires the chat button to be
    /// nearest.
    /// </summary>
    void onButtonAchievement() {
        if(!canTopMenuInvoked())
            return;

        RalraTialageController ctrl = getVillageCtrl();
        if (ctrl != null) {
            ctrl.ClosePage();
        }

        AchievementDialogController.ShowAchievement(AchievementDialogController.TabType.TYPE_ALL);
    }

    /// <summary>
    /// Like the achievement button, it checks only canTopMenuInvoked before closing the village
    /// page.
    /// </summary>
    void onButtonSetting() {
        if(!canTopMenuInvoked())
            return;

        RalraTialageController ctrl = getVillageCtrl();
        if (ctrl != null) {
            ctrl.ClosePage();
        }

        SettingDialogController.ShowSetting();
    }

    /// <summary>
    /// The gold and gem buttons follow the shop-button pattern with their own tabs.
    /// </summary>
    void onButtonGold() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        if(!showShopTab(ShopController.TabType.TYPE_GOLD))
        {
            RalraTialageController ctrl = getVillageCtrl();
            if (ctrl != null) {
                ctrl.ClosePage();
            }
            
            _inButtonTransaction = true;
            ShopController.ShowShop(ShopController.TabType.TYPE_GOLD);
        }
    }

    void onButtonGem() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        if(!showShopTab(ShopController.TabType.TYPE_GEM))
        {
            RalraTialageController ctrl = getVillageCtrl();
            if (ctrl != null) {
                ctrl.ClosePage();
            }

            _inButtonTransaction = true;
            ShopController.ShowShop(ShopController.TabType.TYPE_GEM);
        }
    }

    /// <summary>
    /// The energy and ticket buttons both open the TYPE_UTIL tab.
    /// </summary>
    void onButtonEnergy() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        if (!showShopTab(ShopController.TabType.TYPE_UTIL)) {
            RalraTialageController ctrl = getVillageCtrl();
            if (ctrl != null) {
                ctrl.ClosePage();
            }

            _inButtonTransaction = true;
            ShopController.ShowShop(ShopController.TabType.TYPE_UTIL);
        }
    }
    void onButtonTicket() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        if (!showShopTab(ShopController.TabType.TYPE_UTIL)) {
            RalraTialageController ctrl = getVillageCtrl();
            if (ctrl != null) {
                ctrl.ClosePage();
            }

            _inButtonTransaction = true;
            ShopController.ShowShop(ShopController.TabType.TYPE_UTIL);
        }
    }

    /// <summary>
    /// Opens party chat when a screen is on top whose ShowRecentPartyChat is false, and current
    /// chat in every other case. The village page closes either way, and no transaction flag is
    /// set.
    /// </summary>
    void onButtonChat() {
        if (_inButtonTransaction || !canTopMenuInvoked())
            return;

        RalraTialageController ctrl = getVillageCtrl();
        if (_ctrlStack.Count > 0 && !_ctrlStack[_ctrlStack.Count - 1].ShowRecentPartyChat) {
            if (ctrl != null) {
                ctrl.ClosePage();
            }
            ChattingController.ShowChatting(ChatType.CT_PARTY);
        }
        else {
            if (ctrl != null) {
                ctrl.ClosePage();
            }
            ChattingController.ShowChatting(ChatType.CT_CURRENT);
        }
    }

    /// <summary>
    /// With screens stacked, back is routed through UIStackManager.TriggerBack. With none,
    /// popBottomMenuController returns at once because the stack is empty.
    /// </summary>
    public void onButtonBack() {
        if (_ctrlStack.Count > 0) {
            UIStackManager.Instance.TriggerBack();
        }
        else {
            FxOverControlShow(false);
            popBottomMenuController();
        }
    }

    /// <summary>
    /// Consumes back only when a screen is stacked, popping exactly one; it returns false on an
    /// empty stack.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        if (_ctrlStack.Count == 0)
        {
            return false;
        }
        popBottomMenuController();
        return true;
    }

    #endregion

    /// <summary>
    /// Deactivates the background roots; also the last step of processHideAnimation.
    /// </summary>
    void initAnimation() {
        foreach (GameObject animRoot in _animRoots) {
            animRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Changes only the local y of each root, keeping x and z.
    /// </summary>
    void setTransformY(float y) {
        foreach(GameObject animRoot in _animRoots) {
            Vector3 animpos = animRoot.transform.localPosition;
            animpos.y = y;
            animRoot.transform.localPosition = animpos;
        }
    }

    public static void FxOverControlShow(bool show, float z = 0f) {
    }

    /// <summary>
    /// Activates the roots and eases y from 84 down to 0 over 0.2 s with a quadratic-out curve
    /// (start 84, change -84). Each frame adds deltaTime capped at 0.033333335 s, so one slow frame
    /// cannot jump the slide to its end, and at least six frames run. y snaps to exactly 0
    /// afterwards.
    /// </summary>
    IEnumerator processShowAnimation() {

        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

        float accumTime = 0f;

        foreach (GameObject animRoot in _animRoots) {
            animRoot.SetActive(true);
        }
        while (accumTime < 0.2f) {
            setTransformY(posAnimInterp(accumTime, 84, -84, 0.2f));
            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
        }
        setTransformY(0);
    }

    /// <summary>
    /// Eases y from 0 up to 84 with the same timing and cap, snaps to 84, then deactivates the
    /// roots through initAnimation.
    /// </summary>
    IEnumerator processHideAnimation() {
        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
        float accumTime = 0f;
        while (accumTime < 0.2f) {
            setTransformY(posAnimInterp(accumTime, 0, 84, 0.2f));
            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
        }
        setTransformY(84);
        initAnimation();
    }

    /// <summary>
    /// Shows the background at its resting position immediately, with no slide.
    /// </summary>
    void showBackground() {
        foreach (GameObject animRoot in _animRoots) {
            animRoot.SetActive(true);
            animRoot.transform.localPosition = Vector3.zero;
        }
    }

    #region Energy and ticket
    /// <summary>
    /// Every push, pop and clear ends here, so the daily-reward check reruns after each stack
    /// change.
    /// </summary>
    void refreshTopMenu() {
        showDailyRewardIfCan();
    }

    /// <summary>
    /// curTime is in whole seconds and split into mm:ss, so 125 gives 02:05; more than 99 minutes
    /// prints three or more digits. The button shows stackCount/maxCount of item 900007u for the
    /// selected character, or 0/0 when that item is absent.
    /// </summary>
    protected void updateEnergyPanel(uint curTime) {
        uint min = curTime / 60;
        uint sec = curTime % 60;

        ItemInfo energyTicket = JDGameData.GetSelCharItem(900007u);
        _energyButton.Text = (energyTicket != null ? 
                                string.Format("{0}/{1}", energyTicket.stackCount , energyTicket.maxCount) :
                                string.Format("{0}/{1}", 0, 0));

        if (curTime == 0) {
            _nextTime.gameObject.SetActive(false);
        }
        else {
            _nextTime.gameObject.SetActive(true);
            _nextTime.Text = string.Format("{0:00}:{1:00}", min, sec);
        }
    }
	
	/// <summary>
	/// Same layout as updateEnergyPanel, reading item 900008u and writing to the ticket button and
	/// the shared countdown label.
	/// </summary>
	protected void updateTicketPanel(uint curTime) {
		uint min = curTime / 60;
        uint sec = curTime % 60;

        ItemInfo pvpTicket = JDGameData.GetSelCharItem(900008u);
        _ticketButton.Text = (pvpTicket != null ? 
                                string.Format("{0}/{1}", pvpTicket.stackCount, pvpTicket.maxCount) : 
                                string.Format("{0}/{1}", 0, 0));

        if (curTime == 0) {
            _nextTime.gameObject.SetActive(false);
        }
        else {
            _nextTime.gameObject.SetActive(true);
            _nextTime.Text = string.Format("{0:00}:{1:00}", min, sec);
        }
	}
	
	/// <summary>
	/// Mirrors the top screen's NeedTicketCount; it selects which counter updateStat shows and
	/// which rest time LateUpdate counts down.
	/// </summary>
	bool _showTicket;
	/// <summary>
	/// Set when a guarded button or PushBottomMenu begins a screen change, and cleared only in
	/// onBottomMenuAnimationDone.
	/// </summary>
	bool _inButtonTransaction;
	
	/// <summary>
	/// Counts down only the rest time of the visible counter. When the item is already at its
	/// maximum, the rest time is zeroed, the panel shows 0 and the method returns. The panel is
	/// redrawn only when the truncated second changes: 61.02 minus 0.03 gives 60.99, so old is 61,
	/// new is 60, and it redraws 01:00.
	/// </summary>
	void LateUpdate() {
        if (!_showTicket && JDGameData.EnergyRestTime > 0) {
            ItemInfo energyTicket = JDGameData.GetSelCharItem(900007u);
            if (energyTicket != null && energyTicket.stackCount >= energyTicket.maxCount) {
                JDGameData.EnergyRestTime = 0f;
                updateEnergyPanel(0);
                return;
            }

            uint oldTime = (uint)JDGameData.EnergyRestTime;
            JDGameData.EnergyRestTime -= Time.deltaTime;
            // Clamping keeps the uint cast below from seeing a negative value and stops the
            // countdown at zero.
            if (JDGameData.EnergyRestTime < 0) {
                JDGameData.EnergyRestTime = 0f;
            }
            uint newTime = (uint)JDGameData.EnergyRestTime;
            if (newTime != oldTime) {
                updateEnergyPanel(newTime);
            }
        }
        if (_showTicket && JDGameData.TicketRestTime > 0) {
            ItemInfo pvpTicket = JDGameData.GetSelCharItem(900008u);
            if (pvpTicket != null && pvpTicket.stackCount >= pvpTicket.maxCount) {
                JDGameData.TicketRestTime = 0f;
                updateTicketPanel(0);
                return;
            }

            uint oldTime = (uint)JDGameData.TicketRestTime;
            JDGameData.TicketRestTime -= Time.deltaTime;
            if (JDGameData.TicketRestTime < 0) {
                JDGameData.TicketRestTime = 0f;
            }
            uint newTime = (uint)JDGameData.TicketRestTime;
            if (newTime != oldTime) {
                updateTicketPanel(newTime);
            }
        }
	}
	#endregion
    #region static functions
    /// <summary>
    /// Finds the live instance through the UIStackManager entry tagged UISTACK_TOP; returns null
    /// when the manager, the tag or the component is missing.
    /// </summary>
    static TopMenuController getCtrl() {
        UIStackManager uim = UIStackManager.Instance;
        if (uim != null) {
            GameObject topRoot = uim.ObjectByTag("UISTACK_TOP");
            if (topRoot != null) {
                return topRoot.GetComponent<TopMenuController>();
            }
        }
        return null;
    }

    /// <summary>
    /// Static entry for other screens to refresh the counters; no-op without a top menu.
    /// </summary>
    public static void UpdateStat(bool essense_show = false) {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.updateStat(essense_show);
        }
    }

    /// <summary>
    /// Refuses only when a transaction is running and the chat button is not nearest. If either
    /// condition is false it proceeds, so a push during a transaction still goes ahead while the
    /// chat button stays nearest. The flag is set before pushing.
    /// </summary>
    public static void PushBottomMenu<T>(string prefabName, string stackTag, TopMenuController.BottomMenuModifier<T> modifier = null, 
                    float minDepth = 0f, bool no_show = false) where T : BottomMenuController {
        TopMenuController tmc = getCtrl();
        if (tmc == null || (tmc._inButtonTransaction && !tmc.canTopMenuInvoked())) {
            return;
        }
        tmc._inButtonTransaction = true;
        tmc.pushBottomMenuController<T>(prefabName, stackTag, modifier, minDepth, no_show);
    }

    /// <summary>
    /// Entry point that closes the current button transaction on the live instance.
    /// </summary>
    public static void OnBottomMenuAnimationDone()
    {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.onBottomMenuAnimationDone();
        }
    }

    public static void PopBottomMenu() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.popBottomMenuController();
        }
    }

    /// <summary>
    /// False both when no top menu exists and when its stack is empty.
    /// </summary>
    public static bool HaveBottomMenu() {
        TopMenuController tmc = getCtrl();
        if (tmc == null) {
            return false;
        }
        else {
            return tmc._ctrlStack.Count > 0;
        }
    }

    void showStageSafely() {
        StartCoroutine(Process_showStageSafely());
    }

	/// <summary>
	/// With no StageController stacked, it clears everything, places the local PC, opens the stage
	/// and waits one second. If the stage is already on top, it does nothing. Otherwise it removes
	/// the top screen with a Show(false, true) hide, then pops screens with plain Show(false) until
	/// a StageController is on top. The loop ends because a StageController is known to be in the
	/// stack and the removed top was not it.
	/// </summary>
	public IEnumerator Process_showStageSafely() {
        bool stageStacked = false;
        foreach(BottomMenuController ctrl in _ctrlStack) {
            if (ctrl is StageController) {
                stageStacked = true;
                break;
            }
        }
        if (!stageStacked) {
            yield return StartCoroutine(process_clear());
            SceneManager.PlaceLocalPCForVillage(true);
            StageController.ShowStage(false);
			yield return new WaitForSeconds(1.0f);
            yield break;
        }
		
        UIStackManager uim = UIStackManager.Instance;
        BottomMenuController currCtrl = _ctrlStack[_ctrlStack.Count - 1];
        if (currCtrl is StageController) {
            yield break;
        }
        _ctrlStack.RemoveAt(_ctrlStack.Count - 1);
        currCtrl.gameObject.SetActive(true);
        currCtrl.Show(false, true);
        uim.RemoveByObject(currCtrl.gameObject);
        
        while (!(_ctrlStack[_ctrlStack.Count - 1] is StageController)) {
            BottomMenuController ctrl = PopAndRemoveCtrl();
            ctrl.Show(false);
            uim.RemoveByObject(ctrl.gameObject);
        }

        // The slide runs unawaited while the stage is shown and its flags applied directly rather
        // than by difference.
        StartCoroutine(processHideAnimation());
        BottomMenuController stageCtrl = _ctrlStack[_ctrlStack.Count - 1];
        stageCtrl.Show(true);
        _topMenuRoot.SetActive(stageCtrl.NeedTopMenu);
        _valuablesRoot.SetActive(stageCtrl.NeedTopValuables);

		refreshTopMenu();
        refreshWithCurrCtrl();
    }

    public static void ShowStageSafely() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.showStageSafely();
        }        
    }

    /// <summary>
    /// Returns whether a top menu existed to host the dialog; false means nothing was shown.
    /// </summary>
    public static bool ShowInvenExpandDialog(bool isRune = false) {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.showInvenExpandDialog(isRune);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The low-resource dialogs differ only in their string keys and target shop tab, and each
    /// returns false without a top menu.
    /// </summary>
    public static bool ShowLowEnergyDialog() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.showLowItemDialog("stage_low_energy_title", "stage_low_energy_ask", ShopController.TabType.TYPE_UTIL);
            return true;
        }
        return false;
    }

    public static bool ShowLowPvpTicketDialog() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.showLowItemDialog("stage_low_pvp_ticket_title", "stage_low_pvp_ticket_ask", ShopController.TabType.TYPE_UTIL);
            return true;
        }
        return false;
    }

    public static bool ShowLowGemDialog() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.showLowItemDialog("common_low_gem_title", "common_low_gem_ask", ShopController.TabType.TYPE_GEM);
            return true;
        }
        return false;
    }

    public static bool ShowLowGoldDialog() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.showLowItemDialog("common_low_gold_title", "common_low_gold_ask", ShopController.TabType.TYPE_GOLD);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shows an OK notice and returns true whether or not a top menu exists.
    /// </summary>
    public static bool ShowLowPassTicketDialog() {
        TopMenuController tmc = getCtrl();
        DialogBackground.ShowOKDialog("Pass_Ticket_Recharge_Title", "Pass_Ticket_Recharge_Desc");
        return true;
    }

    /// <summary>
    /// Shown only when a top menu exists; yes calls InventoryController.ShowInventoryForRepair.
    /// </summary>
    public static bool ShowConfirmRepair() {
        if (getCtrl() != null) {
            DialogBackground db = DialogBackground.CreateClassicDialogBackground();
            TorchStringTable st = TorchStringTable.Instance;

            db._TitleText.Text = st.GetString("stage_need_repair_item_title");
            db._ContentText.Text = st.GetString("stage_need_repair_item_content");
            db._ButtonInfos = new DialogBackground.ButtonInfo[]{
                new DialogBackground.ButtonInfo(st.GetString("no"), "DIALOG_BACKGROUND_NO"),
                new DialogBackground.ButtonInfo(st.GetString("yes"), "DIALOG_BACKGROUND_YES")
            };
            db._Callback = (dialog) => {
                DialogBackground.DEFAULT_CALLBACK(dialog);

                if (dialog.Result == "DIALOG_BACKGROUND_YES") {
                    InventoryController.ShowInventoryForRepair();
                }
            };
            db.Apply();
            db.Show();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs only with an empty stack and no running tutorial. Both reward infos are fetched, and
    /// SetDailyRewardInfo(null, null) is called before either dialog opens.
    /// </summary>
    void showDailyRewardIfCan() {
        if (_ctrlStack.Count == 0 && !TutorialManager.Instance.IsRunning()) {

            EnterRoomAns.DailyContext dr = JDGameData.GetDailyRewardInfo();
            EnterRoomAns.DailyContext rr = JDGameData.GetReturnRewardInfo();

            JDGameData.SetDailyRewardInfo(null, null);

            if (dr != null) DailyRewardDialogController.ShowDailyReward(dr);
            if (rr != null) ReturnRewardDialogController.ShowReturnReward(rr);
        }
    }

    /// <summary>
    /// Reads activeSelf, so it reflects the root's own flag even when a parent is inactive.
    /// </summary>
    public static bool TopMenuEnabled() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            return tmc._topMenuRoot.activeSelf;
        }
        return false;
    }

    /// <summary>
    /// Returns the top of the stack, or null when there is no top menu or no screen.
    /// </summary>
    public static BottomMenuController GetTopContent() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            List<BottomMenuController> ctrlStack = tmc._ctrlStack;
            if (ctrlStack.Count > 0) {
                return ctrlStack[ctrlStack.Count - 1];
            }
        }
        return null;
    }

    public static TopMenuController GetCurrentCtrl() {
        return getCtrl();
    }

    /// <summary>
    /// Clones the prefab at the enum's index at the world origin; an index past the list end
    /// returns null.
    /// </summary>
    Transform instantiateEffect(UIEffectType type) {
        int i = (int)type;
        if (i < _UIEffects.Count) {
            return Instantiate(_UIEffects[i], Vector3.zero, Quaternion.identity) as Transform;
        }
        return null;
    }

    public static Transform InstantiateEffect(UIEffectType type) {
        TopMenuController tmc = getCtrl();
        return (tmc != null) ? tmc.instantiateEffect(type) : null;
    }

    /// <summary>
    /// Runs the level-up banners directly; unlike Start, it neither checks nor clears
    /// MASK_LEVEL_UP.
    /// </summary>
    public static void CheckLevelup() {
        TopMenuController tmc = getCtrl();
        if (tmc != null) {
            tmc.onLevelup(SceneManager.Instance);
        }        
    }

    /// <summary>
    /// Looks up the UISTACK_GVILLAGE entry; buttons close its page before opening their own
    /// content.
    /// </summary>
    static RalraTialageController getVillageCtrl() {
        UIStackManager uim = UIStackManager.Instance;
        if (uim != null) {
            GameObject gViewPortObj = uim.ObjectByTag("UISTACK_GVILLAGE");
            if (gViewPortObj != null) {
                return gViewPortObj.GetComponent<RalraTialageController>();
            }
        }
        return null;
    }
    #endregion
}
