/*
 * Drives the village overlay UI: shortcut buttons with notification badges, bottom content buttons
 * with timed event banners, premium buff and sales buttons, the versus and dungeon selection
 * dialogs, tap handling for players and NPCs, and a sliding top-right menu panel. updateNotify
 * rebuilds badges, banners and sales buttons from JDGameData, CommClient and InGameSalesManager.
 * Other code reaches it through static wrappers that find the live instance by its UI stack tag.
 * Network flows run as coroutines that share the _inTransaction flag, so the boss raid, death
 * match and bless-list flows refuse to start while it is set, and character taps are ignored
 * meanwhile. Update routes the first touch to a camera look-at, a player popup or the engaged NPC.
 * Repeating timers are coroutines started by name, each stopped first, so one copy keeps banners,
 * buff countdowns and the guild ladder clock ticking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using PridaRix;
using obritia.Game;
using obritia.Common;
using obritia.Shop;
using obritia.Comm;
using obritia.Login;

/// <summary>
/// Lives on the UI stack as a UIStackContent. getCtrl finds it through the tag UISTACK_GVILLAGE, so
/// the static entry points at the end do nothing while no object carries that tag.
/// </summary>
public class RalraTialageController : UIStackContent
{
    /// <summary>
    /// Inspector group for one shortcut button and its badge. NoticeIcon tile 0 is the plain badge
    /// and tile 1 is the badge that also shows NoticeCount.
    /// </summary>
    [System.Serializable]
    public class Shortcut
    {
        public TileButtonHandler Button;
        public AutoSimpleSprite NoticeIcon;
        public SpriteText NoticeCount;

        /// <summary>
        /// Starts with the badge hidden; Awake calls this for all ten shortcuts before the first
        /// notification refresh.
        /// </summary>
        public void Init()
        {
            NoticeIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Button visibility and badge visibility are set separately, so a hidden button can still
        /// hold hasNoti. With hasNoti and a zero count the badge uses tile 0 and hides the number;
        /// with a count, e.g. 3 unread mails, it switches to tile 1 and shows "3". When hasNoti is
        /// false the count label and tile stay as they were under the hidden badge.
        /// </summary>
        public void Show(bool show, bool hasNoti = false, uint notiCount = 0)
        {
            Button.gameObject.SetActive(show);
            NoticeIcon.gameObject.SetActive(hasNoti);
            if (hasNoti)
            {
                NoticeCount.gameObject.SetActive(notiCount != 0);
                if (notiCount == 0)
                {
                    NoticeIcon.TileIndex = 0;
                }
                else
                {
                    NoticeIcon.TileIndex = 1;
                    NoticeCount.Text = notiCount.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Bottom content button whose state tiles can switch between normal and locked art, with an
    /// event banner (EventPanel) framed by left and right end pieces. The Anchored manipulators are
    /// re-placed after each layout so anything anchored to the banner follows its new size.
    /// </summary>
    [System.Serializable]
    public class BottomButton
    {
        public TileButtonHandler Button;
        /// <summary>
        /// Limit for the banner's half width. A positive value stops it from extending right of
        /// this x, a negative value stops it from extending left of it, and zero always centres it.
        /// </summary>
        public float EventAlignOffset;
        public GameObject EventPanel;
        public SpriteText EventText;
        public GameObject EventLeftMost;
        public GameObject EventRightMost;
        public AnchoredManipulator[] Anchored;

        /// <summary>
        /// Event window converted to local time. Only eventEnd is read by RefreshEvent, and a null
        /// eventText means there is no event.
        /// </summary>
        private System.DateTime eventStart;
        private System.DateTime eventEnd;
        private string eventText;

        /// <summary>
        /// tileIndex, when given, is copied entry by entry into the button's state array, so it
        /// must hold at least as many entries as there are states; null keeps the current art. A
        /// null event clears the banner text, and the forced refresh at the end lays out or hides
        /// the banner at once.
        /// </summary>
        public void Show(int[] tileIndex, OpEvent e)
        {
            if (tileIndex != null)
            {
                TileButtonHandler.StateInfo[] st = Button._stateInfo;
                for (int i = 0; i < st.Length; i++)
                {
                    st[i].TileIndex = tileIndex[i];
                }
                Button.SetStateInfo(st);
            }

            if (e != null)
            {
                eventStart = TimeUtil.ToDateTimeLocal(e.startTime);
                eventEnd = TimeUtil.ToDateTimeLocal(e.endTime);
                eventText = TorchStringTable.Instance.GetString(e.eventStrKey, true);
            }
            else
            {
                eventText = null;
            }

			RefreshEvent(true);
        }

		/// <summary>
		/// Called with force from Show, and without it once a second from processRefreshOpEvents.
		/// The unforced path returns while the banner is already visible, so layout runs only when
		/// the banner first appears; its other effect is hiding the panel once DateTime.Now passes
		/// eventEnd.
		/// </summary>
		public void RefreshEvent(bool force = false)
		{
			if (eventText != null && System.DateTime.Now < eventEnd)
            {
				if(!force && EventPanel.activeSelf)
				{
					return;
				}
                EventPanel.SetActive(true);
                EventText.Text = eventText;
                // Single-pass block: every branch ends in break, so exactly one of the three
                // layouts below is applied.
                for (; ; )
                {
                    float width = EventText.TotalWidth;
                    // Banner too wide for a right limit. With EventAlignOffset 50 and a text width
                    // of 140, half is 70 > 50, so the text is right-anchored at x 50, the right
                    // cap sits at 50 and the left cap at 50 − 140 = −90.
                    if (EventAlignOffset > 0 && width / 2 > EventAlignOffset)
                    {
                        EventText.SetAlignment(SpriteText.Alignment_Type.Right);
                        EventText.SetAnchor(SpriteText.Anchor_Pos.Middle_Right);
                        Vector3 pos = EventText.transform.localPosition;
                        pos.x = EventAlignOffset;
                        EventText.transform.localPosition = pos;
                        pos = EventRightMost.transform.localPosition;
                        pos.x = EventAlignOffset;
                        EventRightMost.transform.localPosition = pos;
                        pos = EventLeftMost.transform.localPosition;
                        pos.x = EventAlignOffset - EventText.TotalWidth;
                        EventLeftMost.transform.localPosition = pos;
                        break;
                    }
                    else if (EventAlignOffset < 0 && -width / 2 < EventAlignOffset)
                    {
                        EventText.SetAlignment(SpriteText.Alignment_Type.Left);
                        EventText.SetAnchor(SpriteText.Anchor_Pos.Middle_Left);
                        Vector3 pos = EventText.transform.localPosition;
                        pos.x = EventAlignOffset;
                        EventText.transform.localPosition = pos;
                        pos = EventLeftMost.transform.localPosition;
                        pos.x = EventAlignOffset;
                        EventLeftMost.transform.localPosition = pos;
                        pos = EventRightMost.transform.localPosition;
                        pos.x = EventAlignOffset + EventText.TotalWidth;
                        EventRightMost.transform.localPosition = pos;
                        break;
                    }

                    // Fits within the limit. The caps go symmetrically at ±width/2, e.g. width 80
                    // puts them at −40 and 40; the text's alignment and position are not touched
                    // here.
                    Vector3 leftPos = EventLeftMost.transform.localPosition;
                    leftPos.x = -width / 2;
                    EventLeftMost.transform.localPosition = leftPos;
                    Vector3 rightPos = EventRightMost.transform.localPosition;
                    rightPos.x = width / 2;
                    EventRightMost.transform.localPosition = rightPos;
                    break;
                }
                // Runs after the caps move so anchored elements pick up the banner's new extent.
                foreach (AnchoredManipulator am in Anchored)
                {
                    am.Position();
                }
            }
            else
            {
                EventPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// One offer button. ProductCode both matches offers by prefix in updateNotify and keys the
    /// daily-checked flag village_{ProductCode} that drives NotiIcon.
    /// </summary>
    [System.Serializable]
    public class SalesButton
    {
        public TileButtonHandler Button;
        public GameObject NotiIcon;
        public string ProductCode;
        public string TipKey;

        /// <summary>
        /// Offer bound by the last Show. Hide clears it, and ShowSales then does nothing.
        /// </summary>
        protected InGameSalesNoti _noti;

        public void Hide()
        {
            _noti = null;
            Button.gameObject.SetActive(false);
        }

        /// <summary>
        /// Activates the button and shows NotiIcon unless village_{ProductCode} already reads as
        /// checked, then binds the offer for ShowSales.
        /// </summary>
        public void Show(InGameSalesNoti noti, float posX)
        {
            Vector3 pos = Button.transform.localPosition;
            Button.transform.localPosition = pos;
            Button.gameObject.SetActive(true);
            NotiIcon.SetActive(!UIUtility.GetDailyChecked(string.Format("village_{0}", ProductCode), false, false));
            _noti = noti;
        }

        /// <summary>
        /// Opens the sales dialog for the bound offer, passing TipKey only when it is non-null and
        /// non-empty. The first open while NotiIcon is visible hides the icon and marks
        /// village_{ProductCode} checked, so later Show calls keep it hidden while that flag reads
        /// as checked.
        /// </summary>
        public void ShowSales()
        {
            if (_noti != null)
            {
                if (TipKey != null && !TipKey.Equals(string.Empty))
                {
                    SalesDialogController.ShowSales(_noti, TipKey);
                }
                else
                {
                    SalesDialogController.ShowSales(_noti, null);
                }
                if (NotiIcon.activeSelf)
                {
                    NotiIcon.SetActive(false);
                    UIUtility.MakeDailyChecked(string.Format("village_{0}", ProductCode), true);
                }
            }
        }
    }

    /// <summary>
    /// Layers toggled together by showUI. They are hidden while the player is inside an NPC and
    /// restored when the NPC is left.
    /// </summary>
    public GameObject[] _uiLayers;

    public Shortcut _vipShortcut;
    public Shortcut _eventShortcut;
    public Shortcut _growthShortcut;
    public Shortcut _mailboxShortcut;
    public Shortcut _missionShortcut;
    /// <summary>
    /// Attention animation on the mission shortcut. Awake plays it until the mission shortcut is
    /// used, which sets the village_mission_shortcut daily flag.
    /// </summary>
    public BatchAnimationController _missionAnim;
    public Shortcut _noticeShortcut;
    public Shortcut _communityShortcut;
    public Shortcut _avatarShortcut;
    public Shortcut _itemBibleShortcut;
    public Shortcut _workshopShortcut;
    /// <summary>
    /// Badge on the menu toggle. It lights when missions or community requests are pending, or when
    /// avatar or workshop has something new; the mail count does not feed it.
    /// </summary>
    public GameObject _menuNoti;

    public BottomButton _guildButton;
    public BottomButton _bossRaidButton;
    public BottomButton _dailyButton;
    public BottomButton _versusButton;
    public BottomButton _campaignButton;

    public PopupMenuController _userPopup;
    public TileButtonHandler _npcEnterButton;

    /// <summary>
    /// Versus selection dialog with its per-mode buttons and level labels, filled in by
    /// showVSDialog. _vsGuildOpen and _vsGuildLimit take turns: one shows the time left in an open
    /// guild ladder, the other the locked or limit text.
    /// </summary>
    public DialogBackgroundHelper _versusDialogContent;
    public TileButtonHandler _vsAIButton;
    public SpriteText _vsAILimit;
    public TileButtonHandler _vsFriendlyButton;
    public SpriteText _vsFriendlyLimit;
    public TileButtonHandler _vsPersonalButton;
    public SpriteText _vsPersonalLimit;
    public TileButtonHandler _vsGuildButton;
    public SpriteText _vsGuildOpen;
    public SpriteText _vsGuildLimit;
    public TileButtonHandler _vsOneButton;
    public SpriteText _vsOneLimit;

    /// <summary>
    /// Dungeon selection dialog with the daily and labyrinth buttons, descriptions and level
    /// labels, filled in by showDungeonDialog.
    /// </summary>
    public DialogBackgroundHelper _dungeonDialogContent;
    public TileButtonHandler _dungeonDailyButton;
    public SpriteText _dungeonDailyDesc;
    public SpriteText _dungeonDailyLimit;
    public TileButtonHandler _dungeonLabyrinthButton;
    public SpriteText _dungeonLabyrinthDesc;
    public SpriteText _dungeonLabyrinthLimit;

    public SpriteText _vipLevel;

    /// <summary>
    /// Premium buff button. While the buff runs, holding it shows the description panel; otherwise
    /// a tap opens its offer. The plus group below works the same way with its own end time and
    /// panel.
    /// </summary>
    public SalesButton _premiumSales;
    public AutoSimpleSprite _premiumBuffIcon;
    public GameObject _premiumBuffSelected;
    public GameObject _premiumBuffEffect;
    public SpriteText _premiumRemainNoti;

    public SalesButton _premiumPlusSales;
    public AutoSimpleSprite _premiumPlusBuffIcon;
    public GameObject _premiumPlusBuffSelected;
    public GameObject _premiumPlusBuffEffect;
    public SpriteText _premiumPlusRemainNoti;

    /// <summary>
    /// Offer buttons filled by prefix match in updateNotify. onSalesButton0 to onSalesButton3 and
    /// saveInitialPassTicketPos index it directly, so it needs at least four entries.
    /// </summary>
    public SalesButton[] _salesButtons;
    public float _salesButtonOffsetX;

    public GameObject _buffDescPanel;
    public SpriteText _buffDescTitle;
    public SpriteText _buffDescDesc1;
    public SpriteText _buffDescDesc2;
    public GameObject _buffPlusDescPanel;
    public SpriteText _buffPlusDescTitle;
    public SpriteText _buffPlusDescDesc1;
    public SpriteText _buffPlusDescDesc2;

    /// <summary>
    /// Description text colours for unlocked and locked modes; showDungeonDialog applies them.
    /// </summary>
    public Color _vsDescEnabled;
    public Color _vsDescDisabled;

    /// <summary>
    /// Per-state tile indices for unlocked and locked button art. Each array needs at least as many
    /// entries as the state arrays of the workshop, boss raid and daily buttons it is copied into.
    /// </summary>
    public int[] _normalShortcutTileIndex;
    public int[] _disabledShortcutTileIndex;

    /// <summary>
    /// Found on the main camera in Start. Until then tap handling, checkFocusedUserGone and
    /// checkNPCGone return at once.
    /// </summary>
    IsometricCameraController _camController;
    /// <summary>
    /// Player picked by the last tap. rayHitPC sets it, the popup menu and its callback read it,
    /// and it is cleared when the callback runs or the camera is back in default mode.
    /// </summary>
    CharacterTotalInfo _focusedCharInfo = null;
    /// <summary>
    /// Result keys attached to the popup menu entries and compared in onPopupCallback.
    /// </summary>
    const string POPUP_RESULT_INFO = "popup_result_info";
    const string POPUP_RESULT_WHISPER = "popup_result_whisper";
    const string POPUP_RESULT_FRIEND = "popup_result_friend";
    /// <summary>
    /// Set while a network flow runs. Boss raid, death match and bless-list flows return at once
    /// while it is set, and updateCharInfoContextMenu ignores taps.
    /// </summary>
    bool _inTransaction = false;
    /// <summary>
    /// Roulette handler found by showRouletteContextMenu on a tapped transform, or null.
    /// </summary>
    TownRouletteHandler _roulette = null;
    /// <summary>
    /// Time.time of the last server-list request, used for the 30-second throttle in
    /// processUpdateServerList.
    /// </summary>
    float _lastUpdateServerTime = 0f;

    /// <summary>
    /// _leftEventNoti, _levelupBlessNoti and _liEventNoti are reloaded by every updateNotify from
    /// InGameSalesManager. The event list drives the event shortcut, and the level-up offer is
    /// handed to the growth dialog.
    /// </summary>
    private InGameSalesNoti _leftEventNoti;
    private InGameSalesNoti _levelupBlessNoti;
    private List<InGameSalesNoti> _liEventNoti;
    /// <summary>
    /// Nullable so that "not yet recorded" can be told apart from a real position; each save method
    /// records its position only once.
    /// </summary>
    private Vector3? _initialGrowthPos = null;
    private Vector3? _initialPassTicketPos = null;
    /// <summary>
    /// NPC the player is engaged with. triggerNPC sets it and makeNPCInactive clears it; its Status
    /// decides whether taps in look-at mode go to its UI.
    /// </summary>
    private VillageNPCBase _currNPC = null;
    /// <summary>
    /// _bLevelupbless and _liLevelupBless stay null until processBlessList succeeds, and
    /// onGrowthShortcut does nothing before that.
    /// </summary>
    private bool? _bLevelupbless = null;
    private List<LevelupBlessRewardInfo> _liLevelupBless = null;
    /// <summary>
    /// Open growth dialog, if any, so a reloaded bless list can be pushed into it.
    /// CloseGrowthDialog clears it.
    /// </summary>
    private GrowthDialogController _growthDialog = null;

    /// <summary>
    /// Records the editor positions of the first five left-side icons as slots, which updateNotify
    /// later fills in order with the visible icons. _leftIcon needs at least five entries.
    /// </summary>
    private void saveInitialLeftIconPos()
    {
        leftIconPos[0] = _leftIcon[0].transform.localPosition;
        leftIconPos[1] = _leftIcon[1].transform.localPosition;
        leftIconPos[2] = _leftIcon[2].transform.localPosition;
        leftIconPos[3] = _leftIcon[3].transform.localPosition;
        leftIconPos[4] = _leftIcon[4].transform.localPosition;
    }

    /// <summary>
    /// Captures the fourth sales button's starting position once; after that the nullable stays set
    /// and later calls change nothing.
    /// </summary>
    private void saveInitialPassTicketPos()
    {
        if (_initialPassTicketPos == null)
        {
            _initialPassTicketPos = _salesButtons[3].Button.transform.localPosition;
        }
    }

    /// <summary>
    /// Captures the growth shortcut's starting position once, the same way.
    /// </summary>
    private void saveInitialGrowthPos()
    {
        if (_initialGrowthPos == null)
        {
            _initialGrowthPos = _growthShortcut.Button.transform.localPosition;
        }
    }

    /// <summary>
    /// Startup order matters: positions are saved first, badges are hidden, dialogs are closed,
    /// input delegates are hooked, and only then is the first notification refresh run.
    /// </summary>
    private void Awake()
    {
        // Saved before updateNotify can move any left icon, so the slots hold the editor layout.
        saveInitialLeftIconPos();
        saveInitialPassTicketPos();
        _itemBibleShortcut.Init();
        _avatarShortcut.Init();
        _noticeShortcut.Init();
        _vipShortcut.Init();
        _eventShortcut.Init();
        _workshopShortcut.Init();
        _growthShortcut.Init();
        _communityShortcut.Init();
        _missionShortcut.Init();
        _mailboxShortcut.Init();

        _versusDialogContent.Hide();
        _dungeonDialogContent.Hide();
        _userPopup.Hide();

        // Raw input delegates are hooked because the handlers react to PRESS, RELEASE and
        // RELEASE_OFF as well as TAP.
        _premiumSales.Button.AddInputDelegate(onBuffInput);
        _premiumPlusSales.Button.AddInputDelegate(onBuffPlusInput);

        // Goes through the static lookup, so the refresh runs only if the UI stack already returns
        // this instance under its tag.
        UpdateNotify();

        _vipLevel.Text = JDGameData.VIPLevel.ToString();

        // Runs after the refresh above, so any sales buttons it showed are hidden again until the
        // next updateNotify.
        foreach (SalesButton btn in _salesButtons)
        {
            btn.Button.gameObject.SetActive(false);
        }
        // The mission animation plays only while today's mission flag is unset and the mission
        // shortcut is visible.
        if (!UIUtility.GetDailyChecked("village_mission_shortcut", false) && _missionShortcut.Button.gameObject.activeSelf)
        {
            _missionAnim.Play(0f);
        }
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// Closes the menu panel, which does nothing while it already sits at x 0. Unless the daily
    /// flag named below reads as checked, it starts the event presentation; starting by name lets
    /// StopCoroutine cancel an earlier run first.
    /// </summary>
    void Start()
    {
        _camController = Camera.main.GetComponent<IsometricCameraController>() as IsometricCameraController;

        ClosePage();

        if (!UIUtility.GetDailyChecked("levsd", true, true))
        {
            StopCoroutine("processShowEvent");
            StartCoroutine("processShowEvent");
        }
    }

    /// <summary>
    /// Polls once per frame until the loading screen is gone, then shows events only when
    /// Hive.Instance.vid is non-empty.
    /// </summary>
    IEnumerator processShowEvent()
    {
        while (TorchLoadingManager.Instance.IsShow())
        {
            yield return null;
        }

        if (Hive.Instance.vid != null && Hive.Instance.vid.Length > 0)
        {
            Debug.Log("show event");
            Hive.Instance.ShowEvent();
        }
    }

    private void onAvatarShortcut()
    {
        ClosePage();
        AvatarController.ShowAvatar();
    }

    private void onNoticeShortcut()
    {
        ClosePage();
        Hive.Instance.ShowNotice();
    }

    /// <summary>
    /// Does nothing, not even closing the menu, when the last updateNotify loaded no event offers.
    /// </summary>
    private void onEventShortcut()
    {
        if (_liEventNoti != null && _liEventNoti.Count > 0)
        {
            ClosePage();
            SalesDialogController2.ShowSales(_liEventNoti);
        }
    }

    /// <summary>
    /// The level check comes before ClosePage, so a locked tap leaves the menu as it is.
    /// </summary>
    private void onWorkshopShortcut()
    {
        if (JDGameData.Level < JDConfig.CRAFT_OPEN_LEVEL)
        {
            ErrorDialog.ShowContentLocked(JDConfig.CRAFT_OPEN_LEVEL);
            return;
        }
        ClosePage();
        CraftController.ShowCraft();
    }

    /// <summary>
    /// Needs the bless state from processBlessList. The returned dialog is kept so later bless-list
    /// reloads can refresh it, and its close and purchase callbacks come back here.
    /// </summary>
    private void onGrowthShortcut()
    {
        if (_bLevelupbless == null || _liLevelupBless == null)
        {
            return;
        }

        ClosePage();
        this._growthDialog = GrowthDialogController.ShowGrowth(_levelupBlessNoti, _bLevelupbless.Value, _liLevelupBless
        , new GrowthDialogController.CloseCB(CloseGrowthDialog), new GrowthDialogController.PurchaseCB(PurchaseGrowthDialog));
    }

    private void onItemBibleShortcut()
    {
        ClosePage();
        ItemBibleDialogController.ShowItemBible(ItemBibleDialogController.TabType.TYPE_TAB1);
    }

    private void onCommunityShortcut()
    {
        ClosePage();
        CommunityDialogController.ShowCommunity(CommunityDialogController.TabType.TYPE_FRIEND);
    }

    private void onMissionShortcut()
    {
        UIUtility.MakeDailyChecked("village_mission_shortcut", true);
        _missionAnim.Stop();
        ClosePage();
        AchievementDialogController.ShowAchievement(AchievementDialogController.TabType.TYPE_MISSION);
    }

    private void onMailboxShortcut()
    {
        ClosePage();
        MailboxDialogController.ShowMailbox();
    }

    private void onGuildShortcut()
    {
        ClosePage();
        GuildDialogController.ShowGuild(GuildDialogController.TabType.TYPE_GUILD);
    }

    /// <summary>
    /// Unlike the workshop, the menu closes even when the level check fails.
    /// </summary>
    private void onBossraidShortcut()
    {
        ClosePage();

        if (JDGameData.Level < JDConfig.BOSSRAID_OPEN_LEVEL)
        {
            ErrorDialog.ShowContentLocked(JDConfig.BOSSRAID_OPEN_LEVEL);
            return;
        }

        StartCoroutine(processStartBossRaid());
    }

    private void onDailyShortcut()
    {
        ClosePage();
        showDungeonDialog();
    }

    private void onVIPShortcut()
    {
        ClosePage();
        VIPDialogController.ShowVIP();
    }

    /// <summary>
    /// Returns early when DB on the dialog helper is set. Lock state uses the selected character's
    /// level, while onDungeonDaily and onDungeonLabyrinth check JDGameData.Level. With an open
    /// level of 10 and a level 8 character, the button is disabled, its description takes
    /// _vsDescDisabled and the level label is shown.
    /// </summary>
    private void showDungeonDialog()
    {
        if (_dungeonDialogContent.DB != null)
        {
            return;
        }

        TorchStringTable st = TorchStringTable.Instance;
		int open_dungeon_daily_level = JDConfig.DAILYDUNGEON_OPEN_LEVEL;
        int open_dungeon_labyrinth_level = JDConfig.LABYRINTH_OPEN_LEVEL;

        string strLevelOpen = st.GetString("level_f");
        UIUtility.SetTextWithIconOnLeft(_dungeonDailyLimit, string.Format(strLevelOpen, open_dungeon_daily_level));
        UIUtility.SetTextWithIconOnLeft(_dungeonLabyrinthLimit, string.Format(strLevelOpen, open_dungeon_labyrinth_level));

        uint level = JDGameData.GetSelectedCharData().level;
		bool bNotOpenDungeonDaily = level < open_dungeon_daily_level;
        bool bNotOpenDungeonLabyrinth = level < open_dungeon_labyrinth_level;

		UIUtility.SetButtonEnabled(_dungeonDailyButton, !bNotOpenDungeonDaily);
		_dungeonDailyLimit.Text = string.Format(strLevelOpen, JDConfig.DAILYDUNGEON_OPEN_LEVEL);
		_dungeonDailyDesc.Color = bNotOpenDungeonDaily ? _vsDescDisabled : _vsDescEnabled;
		_dungeonDailyLimit.gameObject.SetActive(bNotOpenDungeonDaily);

        UIUtility.SetButtonEnabled(_dungeonLabyrinthButton, !bNotOpenDungeonLabyrinth);
        _dungeonLabyrinthLimit.Text = string.Format(strLevelOpen, JDConfig.LABYRINTH_OPEN_LEVEL);
        _dungeonLabyrinthLimit.gameObject.SetActive(bNotOpenDungeonLabyrinth);
        _dungeonLabyrinthDesc.Color = bNotOpenDungeonLabyrinth ? _vsDescDisabled : _vsDescEnabled;

        _dungeonDialogContent.Show(null, false);
    }

    /// <summary>
    /// Checks the level again on click, then hides the selection dialog before opening the daily
    /// dungeon.
    /// </summary>
    private void onDungeonDaily()
    {
		if (JDGameData.Level < JDConfig.DAILYDUNGEON_OPEN_LEVEL)
		{
			ErrorDialog.ShowContentLocked(JDConfig.DAILYDUNGEON_OPEN_LEVEL);
			return;
		}
        _dungeonDialogContent.Hide();
        DailyDungeonController.ShowDailyDungeon();
    }

    /// <summary>
    /// Same level gate as the daily dungeon, using the labyrinth open level.
    /// </summary>
    private void onDungeonLabyrinth()
    {
        if (JDGameData.Level < JDConfig.LABYRINTH_OPEN_LEVEL)
        {
            ErrorDialog.ShowContentLocked(JDConfig.LABYRINTH_OPEN_LEVEL);
            return;
        }
        _dungeonDialogContent.Hide();
        LabyrinthController.ShowLabyrinth();
    }

    /// <summary>
    /// Holds _inTransaction only across the server-list refresh. The server selection opens when
    /// rpc ends with no transport or user error. Within the 30-second throttle no request is made,
    /// and the check then reads the fresh RPCContext as created.
    /// </summary>
    private IEnumerator processStartBossRaid()
    {
        if(_inTransaction)
            yield break;

        RPCContext rpc = new RPCContext();

        _inTransaction = true;
        yield return StartCoroutine(processUpdateServerList(rpc));

        _inTransaction = false;
        if (rpc._errorCode != RPCContext.RPCError.OK || rpc._userErrorCode != 0)
        {
            yield break;
        }

        ServerSelectDialog.ShowBossRaid();
    }
    
    /// <summary>
    /// Reached from the button and from EnterVersus; the death match coroutine decides whether the
    /// dialog opens.
    /// </summary>
    private void onVersusShortcut()
	{
        ClosePage();

        StartCoroutine(processStartDeathMatch());
    }
	
	/// <summary>
	/// Opens the stage screen without closing the menu panel.
	/// </summary>
	private void onSingleShortcut()
	{
        StageController.ShowStage(true);
	}

    /// <summary>
    /// Throttled on Time.time: calls at 100 s and 120 s make one request, and a call at 131 s makes
    /// another. The timestamp is set before the request, so a failed request also starts the
    /// 30-second window. Errors are reported here, and the caller only reads rpc to decide whether
    /// to go on. An empty server list leaves LoginClient unchanged.
    /// </summary>
    private IEnumerator processUpdateServerList(RPCContext rpc)
    {
        if (Time.time - _lastUpdateServerTime < 30.0f)
            yield break;

        _lastUpdateServerTime = Time.time;

        TorchSpinner.Instance.ShowSpinner(true);

        yield return StartCoroutine(Network.Instance.RPC_ServerListReq(rpc));

        TorchSpinner.Instance.ShowSpinner(false);

        if (rpc._errorCode == RPCContext.RPCError.OK)
        {
            if (rpc._userErrorCode != 0)
            {
                ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
            }
            else
            {
                ServerListAns ans = Network.Instance.Deserialize<ServerListAns>(rpc._ans);
                if (ans.servers.Count > 0)
                {
                    LoginClient client = LoginClient.Instance;
                    client.UpdateServerList(ans.servers);

                    List<ServerItem> list = client.GetGameServerList();
                }
            }
        }
        else
        {
            ErrorDialog.ShowRequestFailed();
        }
    }
	
	/// <summary>
	/// Values start at 1 (personal 1, one-on-one 2, guild 3) and are passed as ints to
	/// ServerSelectDialog.ShowDeathMatch.
	/// </summary>
	private enum DeathMatchMode
	{
		MODE_PERSONAL = 1, MODE_ONEONONE, MODE_GUILD,
	}

    /// <summary>
    /// Three steps under one _inTransaction hold: refresh the server list, request death match
    /// timing, then store the guild ladder and avatar match info in DeathMatchContext for
    /// showVSDialog to read. Each exit path clears the flag.
    /// </summary>
    private IEnumerator processStartDeathMatch()
    {
        if (_inTransaction)
            yield break;

        _inTransaction = true;

        // -------------------------------------- Server List ----------------------------------------------

        RPCContext rpc = new RPCContext();

        yield return StartCoroutine(processUpdateServerList(rpc));

        if (rpc._errorCode != RPCContext.RPCError.OK || rpc._userErrorCode != 0)
        {
            _inTransaction = false;
            yield break;
        }

        // ----------------------------------- Death Match Time -------------------------------------------

        rpc.Clear();

        TorchSpinner.Instance.ShowSpinner(true);

        yield return StartCoroutine(Network.Instance.RPC_DeathMatchTimeReq(rpc));

        TorchSpinner.Instance.ShowSpinner(false);

        // A transport error stops the flow only when CheckDefaultError returns true; otherwise the
        // code goes on to read the answer.
        if (rpc._errorCode != RPCContext.RPCError.OK)
        {
            if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false))
            {
                _inTransaction = false;
                yield break;
            }
        }

        // -------------------------------------- Death Match -------------------------------------------
        DeathMatchTimeAns ans = Network.Instance.Deserialize<DeathMatchTimeAns>(rpc._ans);

        // A server-side error in the answer shows the common error dialog and ends the flow
        // without opening the versus dialog.
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            _inTransaction = false;
            yield break;
        }
        else
        {
            DeathMatchContext.Instance.SetGuildLadderInfo(ans.dmGuildLadderOpen, ans.dmGuildLadderRestTime, ans.dmGuildLadderPointMultiplier);
            DeathMatchContext.Instance.SetAvatarMatchInfo(ans.dmAvatarRestTime, ans.dmAvatarGemReward);
            showVSDialog();
        }
        _inTransaction = false;
    }

    /// <summary>
    /// Handles only the first touch, and only on the frame it begins. Taps are ignored while a
    /// network flow holds _inTransaction.
    /// </summary>
    private void updateCharInfoContextMenu()
    {
        if (null == _camController)
        {
            return;
        }

        if (_inTransaction)
        {
            return;
        }

        IsometricCameraController.CameraMode currCamMode = _camController._currentCamMode;
        Vector3 rayOrigin = Vector3.zero;

        if (Input.touchCount == 0)
        {
            return;
        }

        Touch t = Input.GetTouch(0);

        if (t.phase != TouchPhase.Began)
        {
            return;
        }

        rayOrigin.x = t.position.x;
        rayOrigin.y = t.position.y;

        RaycastHit raycastHit = new RaycastHit();

        // In default mode a hit on the UI layers swallows the tap before the world is tested.
        if (currCamMode == IsometricCameraController.CameraMode.CamMode_Default)
        {
            // ui first
            Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay(rayOrigin);
            if (Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, TorchCharacterController.uiLayerMask))
                return;

            ray = Camera.main.ScreenPointToRay(rayOrigin);
            if (!Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, TorchCharacterController.charPCLayerMask))
                return;

            Transform tr = raycastHit.collider.transform;
            // Short-circuit order matters: tapping the local player focuses the camera without a
            // popup. Only a simulated player reaches rayHitPC, which also starts the popup
            // coroutine.
            bool bRayHitNPCorPC = rayHitMe(tr) || rayHitPC(tr);

            if (bRayHitNPCorPC)
            {
                // Any engaged NPC is dropped before the camera turns to the tapped character.
                if (_currNPC != null)
                {
                    makeNPCInactive();
                }
                _camController.ChangeCamMode_LookAt(tr, _charLookAtDist, _charLookAtAngle, _charLookAtInterpolateDuration, false, false);
            }
        }
        else if (currCamMode == IsometricCameraController.CameraMode.CamMode_LookAt)
        {
            // ui first
            Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay(rayOrigin);
            // While the engaged NPC carries a roulette handler, taps are ignored in look-at mode.
            if (_currNPC != null && _currNPC.GetComponent<TownRouletteHandler>() != null)
                return;

            // A tap on interactive UI goes to the NPC's OnUIClick only once the NPC has fully
            // entered, and the camera stays if the NPC consumes it. Any other tap leaves the NPC
            // and ends look-at mode.
            if (Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, TorchCharacterController.uiInteractiveLayerMask))
            {
                if (_currNPC != null)
                {
                    if (_currNPC.Status == VillageNPCBase.State.STATE_ENTERED)
                    {
                        if (_currNPC.OnUIClick(raycastHit.collider.gameObject))
                            return;
                    }
                }
            }

            makeNPCInactive();
            _camController.StopCamMode_LookAt(true);
        }
    }

    /// <summary>
    /// True when the hit object carries the local player controller.
    /// </summary>
    private bool rayHitMe(Transform t)
    {
        TorchPCLocalController localPc = t.GetComponent<TorchPCLocalController>();
        if (localPc != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Side effect on a hit: stores the player's info and schedules the popup menu.
    /// </summary>
    private bool rayHitPC(Transform t)
    {
        TorchPCSimulatedController pc = t.GetComponent<TorchPCSimulatedController>();
        if (pc != null)
        {
            _focusedCharInfo = pc._info;
            StartCoroutine(processShowContextMenu());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shows or hides every overlay layer at once.
    /// </summary>
    private void showUI(bool v)
    {
        foreach (GameObject layer in _uiLayers)
        {
            layer.SetActive(v);
        }
    }

    /// <summary>
    /// Waits 0.4 s, then builds the menu: info and whisper every time, plus add-friend only when
    /// CommClient has no friend entry for that character. The entry list is rebuilt on each call,
    /// so nothing carries over from the last player.
    /// </summary>
    IEnumerator processShowContextMenu()
    {
        yield return new WaitForSeconds(0.4f);
        TorchStringTable st = TorchStringTable.Instance;
        List<PopupMenuController.MenuEntry> me = new List<PopupMenuController.MenuEntry>();
        me.Add(new PopupMenuController.MenuEntry(st.GetString("comm_quick_charinfo"), POPUP_RESULT_INFO));
        me.Add(new PopupMenuController.MenuEntry(st.GetString("comm_quick_whisper"), POPUP_RESULT_WHISPER));

        if (CommClient.Instance.GetFriendInfo(_focusedCharInfo.simpleInfo.charNo) == null)
        {
            me.Add(new PopupMenuController.MenuEntry(st.GetString("village_popup_addfriend"), POPUP_RESULT_FRIEND));
        }

        _userPopup._menuEntry = me.ToArray();
        _userPopup.Apply();
        _userPopup.Show(onPopupCallback);
    }

    /// <summary>
    /// Stores the roulette handler and reveals the enter button only when the transform has one.
    /// </summary>
    private void showRouletteContextMenu(Transform t)
    {
        _roulette = t.GetComponent<TownRouletteHandler>();
        if (_roulette != null)
        {
            _npcEnterButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Acts on the chosen key, then drops the focused player. The friend request coroutine gets the
    /// name before the reset. Returns false in every case.
    /// </summary>
    private bool onPopupCallback(PopupMenuController ctrl)
    {
        string result = ctrl.Result;

        if (result.Equals(POPUP_RESULT_INFO))
        {
            CharDetailDialogController.ShowCharDetail(_focusedCharInfo.simpleInfo.charNo);
        }
        else if (result.Equals(POPUP_RESULT_WHISPER))
        {
            ChattingController.ShowChatting(ChatType.CHAT_WHISPER);
            CommClient.Instance.SelectWhisperTarget(_focusedCharInfo.simpleInfo.charNo, _focusedCharInfo.simpleInfo.name, _focusedCharInfo.simpleInfo.langId);
        }
        else if (result.Equals(POPUP_RESULT_FRIEND))
        {
            StartCoroutine(processCreateFriend(_focusedCharInfo.simpleInfo.name));
        }
        _focusedCharInfo = null;
        return false;
    }

    /// <summary>
    /// Holds _inTransaction until the reply arrives. Socket and timeout errors show their dialogs
    /// and stop; OK and any other code go on to read the answer, whose errorCode picks the success
    /// notice or the common error dialog.
    /// </summary>
    IEnumerator processCreateFriend(string name)
    {
        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);
        RPCContext rpc = new RPCContext();

        yield return StartCoroutine(CommClient.Instance.RPC_CreateFriendReq(rpc, name));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
            {
            }
                break;

            case RPCContext.RPCError.SOCKET_ERROR:
            {
                ErrorDialog.ShowConnectionFailed(null);
            }
                yield break;

            case RPCContext.RPCError.TIMEOUT:
            {
                ErrorDialog.ShowRequestFailed();
            }
                yield break;
        }

        CreateFriendAns ans = CommClient.Instance.Deserialize<CreateFriendAns>(rpc._ans);
        if (ans.errorCode == ErrorCode.OK)
        {
            DialogBackground.ShowOKDialog("notice", "send_friend_request_ok", name);
        }
        else
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
        }
    }

    /// <summary>
    /// Whenever the camera is in default mode with a player still focused, this clears the
    /// selection and closes the popup.
    /// </summary>
    private void checkFocusedUserGone()
    {
        if (_camController != null && _focusedCharInfo != null && _camController._currentCamMode == IsometricCameraController.CameraMode.CamMode_Default)
        {
            _focusedCharInfo = null;
            _userPopup.Hide();
        }
    }

    /// <summary>
    /// Squared distances avoid a square root: a _minSqrMagnitude of 25 releases the NPC once the
    /// local player is more than 5 units away. Runs only in default camera mode.
    /// </summary>
    private void checkNPCGone()
    {
        if (_camController != null && _currNPC != null && _camController._currentCamMode == IsometricCameraController.CameraMode.CamMode_Default)
        {
            Transform target = ObjectManager.Instance.GetLocalPC();

            float sqrDistTarget = (_currNPC.transform.position - target.position).sqrMagnitude;

            if (sqrDistTarget > _currNPC._minSqrMagnitude)
            {
                makeNPCInactive();
            }
        }
    }

    /// <summary>
    /// With no NPC engaged it still hides the enter button and restores the UI layers.
    /// </summary>
    private void makeNPCInactive()
    {
        if (_currNPC != null)
        {
            _currNPC.MakeInactive();
            _currNPC = null;
        }

        _npcEnterButton.gameObject.SetActive(false);

        showUI(true);
    }

    /// <summary>
    /// Asks the NPC to enter, then reads the state it ends up in. Still active keeps the enter
    /// button and the UI; entering or entered hides both; any other state makes it inactive and
    /// restores the UI.
    /// </summary>
    void onNPCEnter()
    {
        if (_npcEnterButton.gameObject.activeSelf == false || _currNPC == null)
            return;

        _currNPC.MakeEnter();

        if (_currNPC.Status == VillageNPCBase.State.STATE_ACTIVE)
        {
            _npcEnterButton.gameObject.SetActive(true);
            showUI(true);
        }
        else if (_currNPC.Status == VillageNPCBase.State.STATE_ENTERING ||
            _currNPC.Status == VillageNPCBase.State.STATE_ENTERED)
        {
            _npcEnterButton.gameObject.SetActive(false);
            showUI(false);
        }
        else
        {
            _currNPC.MakeInactive();
            _npcEnterButton.gameObject.SetActive(false);

            showUI(true);
        }
    }

    /// <summary>
    /// Skipped while the UI manager blocks input. Otherwise a new tap is handled first, and stale
    /// player and NPC selections are dropped after it.
    /// </summary>
    void Update()
    {
        if (UIManager.instance.blockInput)
        {
            return;
        }

        updateCharInfoContextMenu();
        checkFocusedUserGone();
        checkNPCGone();
    }

    /// <summary>
    /// Callback from the growth dialog. Forgetting the dialog stops processBlessList from pushing
    /// refreshes into it, and the badges are rebuilt.
    /// </summary>
    void CloseGrowthDialog()
    {
        this._growthDialog = null;
        this.updateNotify();
    }

    /// <summary>
    /// After a purchase the bless list is fetched again through the static path, which also
    /// refreshes the open dialog.
    /// </summary>
    void PurchaseGrowthDialog()
    {
        UpdateLevelupBless();
    }

    /// <summary>
    /// Rebuilds every badge, bottom banner, premium button and sales button from current game data.
    /// bNewAvatarNoti collects "new" markers that light the menu badge without a count, while
    /// notiCount sums mission rewards and community requests.
    /// </summary>
    void updateNotify()
    {
        bool bNewAvatarNoti = false;

        uint notiCount = 0;
        uint count = 0;

        _vipLevel.Text = JDGameData.VIPLevel.ToString();

        // Avatar
        bool new_avatar = false;
        // One unchecked product code is enough to light the avatar badge.
        foreach (String productCode in JDGameData.NewAvatarProductCodes)
        {
            if (!UIUtility.GetDailyChecked(string.Format("avatar_tab_pid_{0}", productCode), false))
            {
                bNewAvatarNoti = new_avatar = true;
                break;
            }
        }
        _avatarShortcut.Show(true, new_avatar);

        // Workshop
        TileButtonHandler.StateInfo[] st = _workshopShortcut.Button._stateInfo;
        // The workshop button always shows. Its art and "new" badge depend on reaching the craft
        // level, and the tile set is written back once after either branch.
        if (JDGameData.Level >= JDConfig.CRAFT_OPEN_LEVEL)
        {
            _workshopShortcut.Show(true, JDGameData.NewCraft);
            if (JDGameData.NewCraft)
                bNewAvatarNoti = true;

            for (int i = 0; i < st.Length; ++i)
            {
                st[i].TileIndex = _normalShortcutTileIndex[i];
            }
        }
        else
        {
            _workshopShortcut.Show(true, false);
            for (int i = 0; i < st.Length; ++i)
            {
                st[i].TileIndex = _disabledShortcutTileIndex[i];
            }
        }
        _workshopShortcut.Button.SetStateInfo(st);

        // Mission
        count = JDGameData.MissionRewardCount;
        notiCount += count;
        _missionShortcut.Show(true, count != 0, count);

        // Mailbox
        count = JDGameData.MailCount;
        _mailboxShortcut.Show(true, count != 0, count);

        // Community
        CommClient client = CommClient.Instance;
        List<FriendInfo> friendReq = client.GetFriendsReqList();
        List<GuildInfo> guildReq = client.GetGuildsReqList();
        // Friend and guild requests are added up, and a null list counts as zero: 2 friend
        // requests and 1 guild request give a badge of 3.
        count = 0;
        if (friendReq != null)
        {
            count += (uint)friendReq.Count;
        }
        if (guildReq != null)
        {
            count += (uint)guildReq.Count;
        }
        notiCount += count;
        _communityShortcut.Show(true, count != 0, count);

        // BossRaid & Daily
        OpEvent bossEvent = null;
        OpEvent dailyEvent = null;
        OpEvent vsEvent = null;
        OpEvent campaignEvent = null;

        // When several events share a section, the last one in OpEvents wins. The switch sends
        // DAILY_QUEST events to the boss raid button and LABYRINTH events to the daily button.
        foreach (OpEvent e in JDGameData.OpEvents)
        {
            switch ((EventSection)e.sectionType)
            {
                case EventSection.EVENT_SECTION_DAILY_QUEST:
                    bossEvent = e;
                    break;
                case EventSection.EVENT_SECTION_LABYRINTH:
                    dailyEvent = e;
                    break;
                case EventSection.EVENT_SECTION_CAMPAIGN:
                    campaignEvent = e;
                    break;
                case EventSection.EVENT_SECTION_VS:
                    vsEvent = e;
                    break;
            }
        }

        // The guild button never shows a banner and keeps its art.
        _guildButton.Show(null, null);

        if (JDGameData.Level >= JDConfig.BOSSRAID_OPEN_LEVEL)
        {
            _bossRaidButton.Show(_normalShortcutTileIndex, bossEvent);
        }
        else
        {
            // Locked content drops its event, so no banner shows and it does not keep the refresh
            // ticker running.
            bossEvent = null;
            _bossRaidButton.Show(_disabledShortcutTileIndex, bossEvent);
        }

        if (JDGameData.Level >= JDConfig.DAILYDUNGEON_OPEN_LEVEL)
        {
            _dailyButton.Show(_normalShortcutTileIndex, dailyEvent);
        }
        else
        {
            dailyEvent = null;
            _dailyButton.Show(_disabledShortcutTileIndex, dailyEvent);
        }

        _versusButton.Show(null, vsEvent);

        _campaignButton.Show(null, campaignEvent);
        // Stopped first so repeated refreshes never leave more than one one-second ticker; it
        // starts again only when some banner has an event.
        StopCoroutine("processRefreshOpEvents");
        if (bossEvent != null || dailyEvent != null || campaignEvent != null || vsEvent != null)
        {
            StartCoroutine("processRefreshOpEvents");
        }

        // 1. month sol.
        List<InGameSalesNoti> hiddens = new List<InGameSalesNoti>();
        bool visibleMonthSol = false;
        bool visibleMonthSolPlus = false;

        // Hidden offers are later matched by the product code of their first product.
        InGameSalesManager.Instance.FillHiddenNotis(hiddens);
        _leftEventNoti = InGameSalesManager.Instance.GetEventNoti();
        _levelupBlessNoti = InGameSalesManager.Instance.GetLevelUpNoti();
        _liEventNoti = InGameSalesManager.Instance.GetEventNotiLIst();

        // All sales buttons start hidden, so offers that are gone since the last refresh lose
        // their button.
        foreach (SalesButton button in _salesButtons)
        {
            button.Hide();
        }

        foreach (InGameSalesNoti noti in hiddens)
        {
            if (noti.products[0].productCode.Equals(this._premiumSales.ProductCode))
            {
                visibleMonthSol = true;
            }
            if (noti.products[0].productCode.Equals(this._premiumPlusSales.ProductCode))
            {
                visibleMonthSolPlus = true;
            }
        }

        string key_days = TorchStringTable.Instance.GetString("mail_remaining_days_f");
        // Each premium button shows while its buff is in use or while its offer is on sale.
        this._premiumSales.Button.gameObject.SetActive(JDGameData.UsingMonthSol || visibleMonthSol);
        this._buffDescPanel.SetActive(false);
        this._premiumPlusSales.Button.gameObject.SetActive(JDGameData.UsingMonthSolPlus || visibleMonthSolPlus);
        this._buffPlusDescPanel.SetActive(false);
        // An active buff with time left lights the effect and hides the sale marker. Otherwise the
        // remaining-time label is hidden and, while the offer is on sale, the marker follows the
        // shared month_sol_notify flag.
        if (JDGameData.UsingMonthSol && this.updateCountDownPremiumBuff(key_days))
        {
            this.setPremiumBuffEnabled(true);
            this._premiumSales.NotiIcon.SetActive(false);
        }
        else
        {
            _premiumRemainNoti.gameObject.SetActive(false);
            if (visibleMonthSol)
            {
                this._premiumSales.NotiIcon.SetActive(!UIUtility.GetDailyChecked("month_sol_notify", false, true));
                this.setPremiumBuffEnabled(false);
            }
        }

        if (JDGameData.UsingMonthSolPlus && this.updateCountDownPremiumPlusBuff(key_days))
        {
            this.setPremiumPlusBuffEnabled(true);
            this._premiumPlusSales.NotiIcon.SetActive(false);
        }
        else
        {
            this._premiumPlusRemainNoti.gameObject.SetActive(false);
            if (visibleMonthSolPlus)
            {
                this._premiumPlusSales.NotiIcon.SetActive(!UIUtility.GetDailyChecked("month_sol_notify", false, true));
                this.setPremiumPlusBuffEnabled(false);
            }
        }

        // Each offer goes to the first sales button whose ProductCode is a prefix of its code; a
        // button coded "pack_a" would take "pack_a_2". A later offer matching the same button
        // replaces the earlier one.
        foreach (InGameSalesNoti noti in hiddens)
        {
            foreach (SalesButton button in this._salesButtons)
            {
                if (noti.products[0].productCode.StartsWith(button.ProductCode))
                {
                    button.Show(noti, 0);
                    break;
                }
            }
        }

        if (_liEventNoti != null && _liEventNoti.Count > 0)
        {
            _eventShortcut.Show(true);
        }
        else
        {
            _eventShortcut.Show(false);
        }

        // Packs the visible icons into the saved slots in order: with icons 0, 2 and 4 visible
        // they move to slots 0, 1 and 2, and hidden icons keep their positions.
        int iIdx = 0;
        foreach (GameObject leftIcon in _leftIcon)
        {
            if (leftIcon.activeSelf)
            {
                leftIcon.transform.localPosition = leftIconPos[iIdx].Value;
                iIdx++;
            }
        }

        // Lit when any counted notice or "new" marker was found above.
        if (notiCount > 0 || bNewAvatarNoti)
        {
            _menuNoti.gameObject.SetActive(true);
        }
        else
        {
            _menuNoti.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Public entry for reloading the bless list; UpdateLevelupBless reaches it through the static
    /// lookup.
    /// </summary>
    public void UpdateBlessList()
    {
        StartCoroutine(processBlessList());
    }

    /// <summary>
    /// Skipped while another flow holds _inTransaction. Socket errors, timeouts and a non-OK answer
    /// leave the earlier bless state as it was.
    /// </summary>
    IEnumerator processBlessList()
    {
        if (_inTransaction)
            yield break;

        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_LevelupBlessRewardListReq(rpc));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        LevelupBlessRewardListAns ans = null;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                ans = Network.Instance.Deserialize<LevelupBlessRewardListAns>(rpc._ans);
                if (ans.errorCode != ErrorCode.OK)
                {
                    yield break;
                }
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                yield break;
        }

        bool bShow = false;
        this._bLevelupbless = ans.buyItem;
        this._liLevelupBless = ans.rewards;
        bool bNotiIcon = false;

        // If bought, rewards [available, completed] show the shortcut with a badge, [completed]
        // alone shows it without one, and no available or completed reward hides it. If not
        // bought, it always shows with the badge.
        if (this._bLevelupbless.Value)
        {
            foreach (LevelupBlessRewardInfo cInfo in ans.rewards)
            {
                if (cInfo.receipt == LevelupBlessReceipt.LEVELUP_BLESS_AVAILABLE || cInfo.receipt == LevelupBlessReceipt.PURCHASE_COMPLETED)
                {
                    bShow = true;
                    if (cInfo.receipt == LevelupBlessReceipt.LEVELUP_BLESS_AVAILABLE)
                    {
                        bNotiIcon = true;
                    }
                }
            }
        }
        else
        {
            bShow = true;
            bNotiIcon = true;
        }

        this._growthShortcut.Show(bShow, bNotiIcon);

        // Pushes the new state into an open growth dialog along with fresh callbacks.
        if (this._growthDialog != null)
        {
            this._growthDialog.Refresh(_levelupBlessNoti, this._bLevelupbless.Value, this._liLevelupBless
                , new GrowthDialogController.CloseCB(this.CloseGrowthDialog)
                , new GrowthDialogController.PurchaseCB(this.PurchaseGrowthDialog));
        }
    }

    /// <summary>
    /// Ticks once a second until updateNotify stops it. Each unforced RefreshEvent hides banners
    /// whose event has ended, or lays out ones not yet shown.
    /// </summary>
    IEnumerator processRefreshOpEvents()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            _guildButton.RefreshEvent();
            _bossRaidButton.RefreshEvent();
            _dailyButton.RefreshEvent();
            _versusButton.RefreshEvent();
            _campaignButton.RefreshEvent();
        }
    }

    /// <summary>
    /// Returns early when DB on the dialog helper is set. Lock state uses the selected character's
    /// level, and guild ladder data comes from DeathMatchContext, filled by processStartDeathMatch.
    /// </summary>
    private void showVSDialog()
    {
        if (_versusDialogContent.DB != null)
        {
            return;
        }

        TorchStringTable st = TorchStringTable.Instance;
		int open_ai_level = JDConfig.DEATHMATCH_AI_OPEN_LEVEL;
        int open_personal_level = JDConfig.DEATHMATCH_PERSONAL_OPEN_LEVEL;
        int open_guild_level = JDConfig.DEATHMATCH_GUILD_OPEN_LEVEL;
        int open_one_level = JDConfig.DEATHMATCH_ONE_OPEN_LEVEL;

        string strLevelOpen = st.GetString("level_f");
        UIUtility.SetTextWithIconOnLeft(_vsAILimit, string.Format(strLevelOpen, open_ai_level));
        // The friendly mode shares the AI open level.
        UIUtility.SetTextWithIconOnLeft(_vsFriendlyLimit, string.Format(strLevelOpen, open_ai_level));
        UIUtility.SetTextWithIconOnLeft(_vsPersonalLimit, string.Format(strLevelOpen, open_personal_level));
        UIUtility.SetTextWithIconOnLeft(_vsOneLimit, string.Format(strLevelOpen, open_one_level));

        uint level = JDGameData.GetSelectedCharData().level;
        bool bNotOpenFriendly = level < open_ai_level;
        bool bNotOpenPersonal = level < open_personal_level;
        bool bNotOpenGuild = level < open_guild_level;
        bool bNOtOpenOne = level < open_one_level;

        UIUtility.SetButtonEnabled(_vsAIButton, !bNotOpenFriendly);
        _vsAILimit.Text = string.Format(strLevelOpen, JDConfig.DEATHMATCH_AI_OPEN_LEVEL);
        _vsAILimit.gameObject.SetActive(bNotOpenFriendly);

        UIUtility.SetButtonEnabled(_vsFriendlyButton, !bNotOpenFriendly);
        _vsFriendlyLimit.Text = string.Format(strLevelOpen, JDConfig.DEATHMATCH_AI_OPEN_LEVEL);
        _vsFriendlyLimit.gameObject.SetActive(bNotOpenFriendly);

        UIUtility.SetButtonEnabled(_vsPersonalButton, !bNotOpenPersonal);
        _vsPersonalLimit.Text = string.Format(strLevelOpen, JDConfig.DEATHMATCH_PERSONAL_OPEN_LEVEL);
        _vsPersonalLimit.gameObject.SetActive(bNotOpenPersonal);

        UIUtility.SetButtonEnabled(_vsOneButton, !bNOtOpenOne);
        _vsOneLimit.Text = string.Format(strLevelOpen, JDConfig.DEATHMATCH_ONE_OPEN_LEVEL);
        _vsOneLimit.gameObject.SetActive(bNOtOpenOne);

        // A guild open level of 0 marks the mode as not available: the button stays enabled so
        // onVersusGuild can show its notice, and the label shows the locked text.
        if (open_guild_level == 0)
        {
            UIUtility.SetButtonEnabled(_vsGuildButton, true);
            UIUtility.SetTextWithIconOnLeft(_vsGuildLimit, st.GetString("char_slot_locked"));
            _vsGuildLimit.gameObject.SetActive(true);
            _vsGuildOpen.gameObject.SetActive(false);
        }
        else
        {
            UIUtility.SetButtonEnabled(_vsGuildButton, !bNotOpenGuild);
            _vsGuildLimit.Text = string.Format(strLevelOpen, JDConfig.DEATHMATCH_GUILD_OPEN_LEVEL);
            _vsGuildLimit.gameObject.SetActive(bNotOpenGuild);
            _vsGuildOpen.gameObject.SetActive(!bNotOpenGuild);
        }

        // When the open label is visible, the ladder state decides the final look. Open shows the
        // time left until it ends, closed shows the limit text with the time left, and the
        // per-second timer takes over the labels.
        if (_vsGuildOpen.gameObject.activeSelf)
        {
            var gli = (DeathMatchContext.Instance.GetGuildLadderInfo());
            TimeSpan ts = TimeSpan.FromSeconds(gli.restTimeInSec);
            if (gli.isOpen)
            {
                _vsGuildOpen.Text = string.Format(st.GetString("top_vs_guild_end_limit_f"), ts.Hours, ts.Minutes);
            }
            else
            {
                _vsGuildLimit.Text = string.Format(strLevelOpen, JDConfig.DEATHMATCH_GUILD_OPEN_LEVEL);
                UIUtility.SetTextWithIconOnLeft(_vsGuildLimit, string.Format(st.GetString("top_vs_guild_limit_f"), ts.Hours, ts.Minutes));
            }
            UIUtility.SetButtonEnabled(_vsGuildButton, gli.isOpen);
            _vsGuildOpen.gameObject.SetActive(gli.isOpen);
            _vsGuildLimit.gameObject.SetActive(!gli.isOpen);
            StopCoroutine("processGuildLadderTimer");
            StartCoroutine("processGuildLadderTimer");
        }

        // Closing the dialog also stops the ladder timer, so it stops writing to hidden labels.
        _versusDialogContent.Show((db) => { StopCoroutine("processGuildLadderTimer"); _versusDialogContent.Hide(); }, false);
    }

    /// <summary>
    /// Subtracts the time passed since the info was stored. restTimeInSec 3700 stored at setTime
    /// 100 and read at Time.time 160 gives 3640 s, shown as 1 h 0 m 40 s, and the countdown ends
    /// when it reaches zero.
    /// </summary>
    private IEnumerator processGuildLadderTimer()
    {
        var gli = (DeathMatchContext.Instance.GetGuildLadderInfo());
        bool isOpen = gli.isOpen;
        float restTimeInSec = gli.restTimeInSec - (Time.time - gli.setTime);
        TorchStringTable st = TorchStringTable.Instance;
        while (restTimeInSec > 0)
        {
            TimeSpan ts = TimeSpan.FromSeconds(restTimeInSec);
            if (isOpen)
            {
                _vsGuildOpen.Text = string.Format(st.GetString("top_vs_guild_end_limit_f"), ts.Hours, ts.Minutes, ts.Seconds);
            }
            else
            {
                _vsGuildLimit.Text = string.Format(st.GetString("top_vs_guild_limit_f"), ts.Hours, ts.Minutes, ts.Seconds);
            }
            // Measures the time that actually passed instead of assuming one second per wait.
            float before = Time.time;
            yield return new WaitForSeconds(1.0f);
            restTimeInSec -= Time.time - before;
        }
    }

    /// <summary>
    /// Returns while DB on the dialog helper is null; otherwise opens the AI match screen over the
    /// dialog.
    /// </summary>
    private void onVersusAI()
    {
        if (_versusDialogContent.DB == null)
        {
            return;
        }

        VersusDialogController.ShowAI();
    }

	private void onVersusFriendly()
	{
		if (_versusDialogContent.DB == null)
		{
			return;
		}
		
		VersusDialogController.ShowFriendly();
	}

    /// <summary>
    /// Closes the selection dialog and opens server selection for personal death match (mode 1).
    /// </summary>
    private void onVersusPersonal()
    {
        if (_versusDialogContent.DB == null)
        {
            return;
        }
		
		_versusDialogContent.Hide();
		ServerSelectDialog.ShowDeathMatch((int)DeathMatchMode.MODE_PERSONAL);
    }
    
	private void onVersusOne()
	{
        if (_versusDialogContent.DB == null)
        {
            return;
        }
		
		_versusDialogContent.Hide();
		ServerSelectDialog.ShowDeathMatch((int)DeathMatchMode.MODE_ONEONONE);
	}

    /// <summary>
    /// An open level of 0 shows the plan notice instead of the lock message; above the player's
    /// level it shows the lock; only then does server selection open for guild mode (3).
    /// </summary>
    private void onVersusGuild()
    {
        if (_versusDialogContent.DB == null)
        {
            return;
        }

        int level = JDConfig.DEATHMATCH_GUILD_OPEN_LEVEL;

        if (level == 0)
        {
            DialogBackground.ShowOKDialog("notice", "update_plan");
            return;
        }

        if (level > JDGameData.Level)
        {
            ErrorDialog.ShowContentLocked(level);
            return;
        }

        _versusDialogContent.Hide();
        ServerSelectDialog.ShowDeathMatch((int)DeathMatchMode.MODE_GUILD);
    }

	/// <summary>
	/// Touching the engaged NPC again makes it active and brings the UI back; a different NPC
	/// releases the old one. Either way the new NPC becomes current and the enter button takes its
	/// label.
	/// </summary>
	public void triggerNPC(VillageNPCBase npc)
	{
		if (_currNPC != null)
		{
			if (_currNPC == npc)
			{
				_currNPC.MakeActive();
				showUI(true);
			}
			else
			{
				_currNPC.MakeInactive();
			}
		}
		_currNPC = npc;
		_npcEnterButton.Text = TorchStringTable.Instance.GetString(_currNPC.EnterTextKey);
		_npcEnterButton.gameObject.SetActive(true);
	}

    /// <summary>
    /// While the buff is in use, pressing shows the description and releasing, tapping or sliding
    /// off hides it. Otherwise only a tap counts, and it opens the offer.
    /// </summary>
    private void onBuffInput(ref POINTER_INFO pt)
    {
        if (pt.targetObj as UnityEngine.Object == this._premiumSales.Button)
        {
            if (JDGameData.UsingMonthSol)
            {
                switch (pt.evt)
                {
                    case POINTER_INFO.INPUT_EVENT.PRESS:
                        {
                            this.setPremiumBuffDescVisible(true);
                        }
                        break;
                    case POINTER_INFO.INPUT_EVENT.RELEASE:
                    case POINTER_INFO.INPUT_EVENT.TAP:
                    case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                        {
                            this.setPremiumBuffDescVisible(false);
                        }
                        break;
                }
            }
            else
            {
                switch (pt.evt)
                {
                    case POINTER_INFO.INPUT_EVENT.TAP:
                        {
                            // Looks the offer up again by product code; when none is on sale the
                            // tap does nothing.
                            InGameSalesNoti noti = InGameSalesManager.Instance.GetHiddenNoti(this._premiumSales.ProductCode);

                            if (noti != null)
                            {
                                // Clearing the marker writes the shared month_sol_notify flag,
                                // which also decides the plus button's marker.
                                if (this._premiumSales.NotiIcon.activeSelf)
                                {
                                    this._premiumSales.NotiIcon.SetActive(false);
                                    //Save Speicific Date.
                                    UIUtility.MakeDailyChecked("month_sol_notify", true);
                                }
                                this.ClosePage();
                                SalesDialogController.ShowSales(noti);
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Same flow as onBuffInput for the plus buff; here the menu panel is not closed before the
    /// offer opens.
    /// </summary>
    private void onBuffPlusInput(ref POINTER_INFO pt)
    {
        if (pt.targetObj as UnityEngine.Object == this._premiumPlusSales.Button)
        {
            if (JDGameData.UsingMonthSolPlus)
            {
                switch (pt.evt)
                {
                    case POINTER_INFO.INPUT_EVENT.PRESS:
                        {
                            this.setPremiumPlusBuffDescVisible(true);
                        }
                        break;
                    case POINTER_INFO.INPUT_EVENT.RELEASE:
                    case POINTER_INFO.INPUT_EVENT.TAP:
                    case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                        {
                            this.setPremiumPlusBuffDescVisible(false);
                        }
                        break;
                }
            }
            else
            {
                switch (pt.evt)
                {
                    case POINTER_INFO.INPUT_EVENT.TAP:
                        {
                            InGameSalesNoti noti = InGameSalesManager.Instance.GetHiddenNoti(this._premiumPlusSales.ProductCode);

                            if (noti != null)
                            {
                                if (this._premiumPlusSales.NotiIcon.activeSelf)
                                {
                                    this._premiumPlusSales.NotiIcon.SetActive(false);
                                    //Save Speicific Date.
                                    UIUtility.MakeDailyChecked("month_sol_notify", true);
                                }
                                SalesDialogController.ShowSales(noti);
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Showing fills title and first line from keys built on ProductCode and restarts the countdown
    /// coroutine by name, so only one copy runs; hiding stops it.
    /// </summary>
    private void setPremiumBuffDescVisible(bool b)
    {
        if (b)
        {
            TorchStringTable st = TorchStringTable.Instance;

            this._premiumBuffSelected.SetActive(true);
            this._buffDescPanel.SetActive(true);
            this._buffDescTitle.Text = st.GetString(string.Format("product_{0}", this._premiumSales.ProductCode));
            this._buffDescDesc1.Text = st.GetString(string.Format("{0}_name_1", this._premiumSales.ProductCode));
            this.StopCoroutine("processCountDownPremiumBuff");
            this.StartCoroutine("processCountDownPremiumBuff");
        }
        else
        {
            this.StopCoroutine("processCountDownPremiumBuff");
            this._premiumBuffSelected.SetActive(false);
            this._buffDescPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Plus version of setPremiumBuffDescVisible, using its own panel and countdown coroutine.
    /// </summary>
    private void setPremiumPlusBuffDescVisible(bool b)
    {
        if (b)
        {
            TorchStringTable st = TorchStringTable.Instance;

            this._premiumPlusBuffSelected.SetActive(true);
            this._buffPlusDescPanel.SetActive(true);
            this._buffPlusDescTitle.Text = st.GetString(string.Format("product_{0}", this._premiumPlusSales.ProductCode));
            this._buffPlusDescDesc1.Text = st.GetString(string.Format("{0}_name_1", this._premiumPlusSales.ProductCode));
            this.StopCoroutine("processCountDownPremiumPlusBuff");
            this.StartCoroutine("processCountDownPremiumPlusBuff");
        }
        else
        {
            this.StopCoroutine("processCountDownPremiumPlusBuff");
            this._premiumPlusBuffSelected.SetActive(false);
            this._buffPlusDescPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Enabled turns on the buff effect; disabled turns it off and also stops the countdown. Both
    /// hide the selection highlight and the description panel.
    /// </summary>
    private void setPremiumBuffEnabled(bool b)
    {
        if (b)
        {
            this._premiumBuffIcon.TileIndex = 1;
            this._premiumBuffEffect.SetActive(true);
            this._premiumBuffSelected.SetActive(false);
            this._buffDescPanel.SetActive(false);
        }
        else
        {
            this.StopCoroutine("processCountDownPremiumBuff");
            this._premiumBuffIcon.TileIndex = 1;
            this._premiumBuffEffect.SetActive(false);
            this._premiumBuffSelected.SetActive(false);
            this._buffDescPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Plus version of setPremiumBuffEnabled.
    /// </summary>
    private void setPremiumPlusBuffEnabled(bool b)
    {
        if (b)
        {
            this._premiumPlusBuffIcon.TileIndex = 1;
            this._premiumPlusBuffEffect.SetActive(true);
            this._premiumPlusBuffSelected.SetActive(false);
            this._buffPlusDescPanel.SetActive(false);
        }
        else
        {
            this.StopCoroutine("processCountDownPremiumPlusBuff");
            this._premiumPlusBuffIcon.TileIndex = 1;
            this._premiumPlusBuffEffect.SetActive(false);
            this._premiumPlusBuffSelected.SetActive(false);
            this._buffPlusDescPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Returns false and disables the buff once the end time has passed. With 2 days 5 hours left,
    /// the format gets Days 2 and Hours 5; that is 190800 s, under the 72-hour mark of 259200 s, so
    /// the remaining-time label appears with the same text. At 72 hours or more the label is
    /// hidden.
    /// </summary>
    private bool updateCountDownPremiumBuff(string days)
    {
        TimeSpan t2 = JDGameData.MonthSolEndDateTime - System.DateTime.Now;

        if (t2.TotalSeconds <= 0)
        {
            this.setPremiumBuffEnabled(false);
            return false;
        }
        else
        {
            this._buffDescDesc2.Text = string.Format(days, t2.Days, t2.Hours);
        }

        if (t2.TotalSeconds < 72 * 3600)
        {
            if (!this._premiumRemainNoti.gameObject.activeSelf)
            {
                this._premiumRemainNoti.gameObject.SetActive(true);
            }
            this._premiumRemainNoti.Text = this._buffDescDesc2.Text;
        }
        else
        {
            if (this._premiumRemainNoti.gameObject.activeSelf)
            {
                this._premiumRemainNoti.gameObject.SetActive(false);
            }
        }
        return true;
    }

    /// <summary>
    /// Plus version of updateCountDownPremiumBuff, reading MonthSolPlusEndDateTime.
    /// </summary>
    private bool updateCountDownPremiumPlusBuff(string days)
    {
        TimeSpan t2 = JDGameData.MonthSolPlusEndDateTime - System.DateTime.Now;

        if (t2.TotalSeconds <= 0)
        {
            this.setPremiumPlusBuffEnabled(false);
            return false;
        }
        else
        {
            this._buffPlusDescDesc2.Text = string.Format(days, t2.Days, t2.Hours);
        }

        if (t2.TotalSeconds < 72 * 3600)
        {
            if (!this._premiumPlusRemainNoti.gameObject.activeSelf)
            {
                this._premiumPlusRemainNoti.gameObject.SetActive(true);
            }
            this._premiumPlusRemainNoti.Text = this._buffPlusDescDesc2.Text;
        }
        else
        {
            if (this._premiumPlusRemainNoti.gameObject.activeSelf)
            {
                this._premiumPlusRemainNoti.gameObject.SetActive(false);
            }
        }
        return true;
    }

    /// <summary>
    /// Refreshes the countdown every 10 seconds and ends on its own once the buff has expired.
    /// </summary>
    private IEnumerator processCountDownPremiumBuff()
    {
        string days = TorchStringTable.Instance.GetString("mail_remaining_days_f");
        for (; ; )
        {
            if (!updateCountDownPremiumBuff(days))
            {
                break;
            }
            yield return new WaitForSeconds(10.0f);
        }
    }

    /// <summary>
    /// Plus version of processCountDownPremiumBuff.
    /// </summary>
    private IEnumerator processCountDownPremiumPlusBuff()
    {
        string days = TorchStringTable.Instance.GetString("mail_remaining_days_f");
        for (; ; )
        {
            if (!updateCountDownPremiumPlusBuff(days))
            {
                break;
            }
            yield return new WaitForSeconds(10.0f);
        }
    }

    /// <summary>
    /// Each sales handler closes the menu first, then opens its button's offer; nothing opens while
    /// that button has no bound offer.
    /// </summary>
    private void onSalesButton0() 
    {
        ClosePage();
        this._salesButtons[0].ShowSales();
    }

    private void onSalesButton1()
    {
        ClosePage();
        this._salesButtons[1].ShowSales();
    }

    private void onSalesButton2()
    {
        ClosePage();
        this._salesButtons[2].ShowSales();
    }

    private void onSalesButton3()
    {
        ClosePage();
        this._salesButtons[3].ShowSales();
    }

    /// <summary>
    /// Back on this screen asks to quit the game instead of popping the stack.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        ErrorDialog.ShowQuitDialog(null);
        return true;
    }

    /*
     * StaticFunctions
     */
    private static RalraTialageController getCtrl()
    {
        // Null when the manager or the tagged object is missing; every static wrapper below then
        // does nothing.
        UIStackManager m = UIStackManager.Instance;
        if (m != null)
        {
            GameObject obj = m.ObjectByTag("UISTACK_GVILLAGE");
            if (obj != null)
            {
                return obj.GetComponent(typeof(RalraTialageController)) as RalraTialageController;
            }
        }
        return null;
    }

    /// <summary>
    /// Lets other screens request a badge refresh after data changes.
    /// </summary>
    public static void UpdateNotify()
    {
        RalraTialageController ctrl = getCtrl();
        if (ctrl != null)
        {
            ctrl.updateNotify();
        }
    }

    /// <summary>
    /// Reloads the bless list; also used after a growth purchase.
    /// </summary>
    public static void UpdateLevelupBless()
    {
        RalraTialageController ctrl = getCtrl();
        if (ctrl != null)
        {
            ctrl.UpdateBlessList();
        }
    }

    /// <summary>
    /// Entry for NPCs to register themselves as the engaged NPC.
    /// </summary>
    public static void TriggerNPC(VillageNPCBase npc)
    {
        RalraTialageController ctrl = getCtrl();
        if (ctrl != null)
        {
            ctrl.triggerNPC(npc);
        }
    }

    /// <summary>
    /// EnterVersus, EnterBossRaid and EnterCampaign let other screens start the same flows as the
    /// village buttons.
    /// </summary>
    public static void EnterVersus()
    {
        RalraTialageController ctrl = getCtrl();
        if (ctrl != null)
        {
            ctrl.onVersusShortcut();
        }
    }

    public static void EnterBossRaid()
    {
        RalraTialageController ctrl = getCtrl();
        if (ctrl != null)
        {
            ctrl.onBossraidShortcut();
        }
    }

    public static void EnterCampaign()
    {
        RalraTialageController ctrl = getCtrl();
        if (ctrl != null)
        {
            ctrl.onSingleShortcut();
        }
    }

    private static TopMenuController getTopCtrl()
    {
        // Looks up the top menu by tag, or returns null.
        UIStackManager m = UIStackManager.Instance;
        if (m != null)
        {
            GameObject obj = m.ObjectByTag("UISTACK_TOP");
            if (obj != null)
            {
                return obj.GetComponent(typeof(TopMenuController)) as TopMenuController;
            }
        }
        return null;
    }

    /// <summary>
    /// Starts only when no slide is running. Swaps the open and close buttons and hides the top
    /// menu's chat and settings buttons while the panel is out.
    /// </summary>
    public void OpenPage()
    {
        if (_showAnimDone)
        {
            _showAnimDone = false;
            StartCoroutine(processShowAnimation());

            _openButton.gameObject.SetActive(false);
            _closeButton.gameObject.SetActive(true);
            TopMenuController topCtrl = getTopCtrl();
            topCtrl._chattingButton.gameObject.SetActive(false);
            topCtrl._settingButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts only when the panel is away from x 0, which is the closed position, and no slide is
    /// running. It then swaps the buttons back and restores the top menu buttons if the top menu is
    /// found.
    /// </summary>
    public void ClosePage()
    {
        if (_topRightPanel.transform.localPosition.x != 0 && _showAnimDone)
        {
            _showAnimDone = false;
            StartCoroutine(processHideAnimation());

            _openButton.gameObject.SetActive(true);
            _closeButton.gameObject.SetActive(false);
            TopMenuController topCtrl = getTopCtrl();
            if (topCtrl != null)
            {
                topCtrl._chattingButton.gameObject.SetActive(true);
                topCtrl._settingButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Snaps the panel straight to the open position at -_menuWidth.
    /// </summary>
    private void initAnimation()
    {
        setTransformX(_topRightPanel, -_menuWidth);
    }

    /// <summary>
    /// Slides the panel from 0 to -_menuWidth over 0.25 s with input locked: it holds at 0 for the
    /// first 0.1 s, then eases for 0.15 s.
    /// </summary>
    private IEnumerator processShowAnimation()
    {
        UIManager.instance.LockInput();

        EZAnimation.Interpolator rightPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
        float accumTime = 0.0f;

        float rightStart = 0f;
        float rightEnd = -_menuWidth;

        while (accumTime < 0.25f)
        {
            if (accumTime < 0.10f)
            {
                setTransformX(_topRightPanel, rightStart);
            }
            else if (accumTime < 0.25f)
            {
                // The easing call takes elapsed time, start, change and duration. At accumTime
                // 0.175 it is halfway through the 0.15 s, and QuadraticOut gives 0.75 of the
                // change, so x = −0.75 × _menuWidth.
                setTransformX(_topRightPanel, rightPosAnimInterp((accumTime - 0.1f), rightStart, rightEnd - rightStart, 0.15f));
            }
            else
            {
                setTransformX(_topRightPanel, rightEnd);
            }
            yield return null;
            // Frame time is capped at 1/30 s, so a 0.2 s hitch advances the slide by only 0.033 s
            // and no step is skipped.
            accumTime += Mathf.Min(Time.deltaTime, 1f / 30f);
        }

        // Snaps to the exact end after the loop, tells the top menu, and unlocks input.
        // _showAnimDone is set last, so open and close requests are ignored during the slide.
        this.initAnimation();
        TopMenuController.OnBottomMenuAnimationDone();
        UIManager.instance.UnlockInput();
        _showAnimDone = true;
    }

    /// <summary>
    /// Slides back from -_menuWidth to 0, easing over the first 0.15 s and then holding at 0 until
    /// 0.25 s, with input locked.
    /// </summary>
    IEnumerator processHideAnimation()
    {
        UIManager.instance.LockInput();
        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
        float accumTime = 0.0f;

        float rightStart = -_menuWidth;
        float rightEnd = 0f;

        while (accumTime < 0.25f)
        {
            if (accumTime < 0.15f)
            {
                setTransformX(_topRightPanel, posAnimInterp(accumTime, rightStart, rightEnd - rightStart, 0.15f));
            }
            else
            {
                setTransformX(_topRightPanel, rightEnd);
            }
            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 1f / 30f);
        }
        UIManager.instance.UnlockInput();
        _showAnimDone = true;
    }

    /// <summary>
    /// Changes only the local x, keeping y and z.
    /// </summary>
    static void setTransformX(GameObject obj, float x)
    {
        Vector3 t = obj.transform.localPosition;
        t.x = x;
        obj.transform.localPosition = t;
    }

    /// <summary>
    /// Left-side icons packed into leftIconPos slots by updateNotify.
    /// </summary>
    public GameObject[] _leftIcon;
    /// <summary>
    /// Panel travel distance; the panel is open at -_menuWidth and closed at 0.
    /// </summary>
    public float _menuWidth;
    /// <summary>
    /// Distance, angle and blend time passed to the camera when it turns to a tapped character.
    /// </summary>
    public float _charLookAtDist = 6;
    public float _charLookAtAngle = 70;
    public float _charLookAtInterpolateDuration = 0.4f;
    /// <summary>
    /// Five slots filled once in Awake from the first five left icons.
    /// </summary>
    Vector3?[] leftIconPos = new Vector3?[5];

	/// <summary>
	/// False while a slide is running, which blocks OpenPage and ClosePage.
	/// </summary>
	private bool _showAnimDone = true;

	/// <summary>
	/// Sliding panel; its local x holds the open or closed state.
	/// </summary>
	public GameObject _topRightPanel;
    public GameObject _closeButton;
    public GameObject _openButton;

}
