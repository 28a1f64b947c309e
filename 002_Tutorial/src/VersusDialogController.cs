/*
 * Runs the versus-match dialog: the player picks a mode, map and AI difficulty, and the controller
 * then uses coroutine RPCs to enter a room, run 1:1 matchmaking, send ready and start requests,
 * and play a countdown before the game scene loads. The static Show* methods get or create the
 * stacked dialog object through getCtrl and call show, which picks the layout. Button callbacks
 * read the dialog result and start processEnterVersus. The shared fields _mode, _gameMode,
 * _mapMode and _aiDifficulty carry the selection into the request, and bool flags stop a second
 * request from starting while one is in flight. Server notifications (onMessage*) decide whether
 * the host or the guest starts the game.
 */
using System;                           // System.UInt32
using System.Collections;               // IEnumerator
using UnityEngine;                      // GameObject, Coroutine

public class VersusDialogController : UIStackContent
{
    /// <summary>
    /// show uses this to pick a layout, and processEnterVersus uses it to pick the room and match
    /// type. The flow rewrites it for 1:1 play: MENU becomes ONEONONE after a room is entered, and
    /// ONEONONE becomes MENU again when matching is cancelled.
    /// </summary>
    private enum DialogMode
    {
        MODE_AI,                                // 컴퓨터와 대전.
        MODE_FRIENDLY,                          // 친선 대전.
        MODE_FRIENDLY_NUMBER,                   // 번호로 입장.
        MODE_PERSONAL,                          // 팀 개인
        MODE_ONEONONE_MENU,                     // 1:1 대전(메인)
        MODE_ONEONONE_FRIENDLY,                 // 1:1 대전(친선)
        MODE_ONEONONE_FRIENDLY_NUMBER,          // 1:1 대전(번호로 입장)
        MODE_ONEONONE,                          // 1:1 대전(프리)
        MODE_GUILD,                             // 길드 대전.
    }

    /// <summary>
    /// Order matters: onCreateModePrev and onCreateModeNext step the value with -- and ++. TEAM is
    /// 0 and ONEONONE is 1.
    /// </summary>
    private enum GameMode
    {
        MODE_TEAM,
        MODE_ONEONONE,
    }

    /// <summary>
    /// Order matters: the map arrows use ++ and --. BRIDGE and NEST are shown in team mode and
    /// SKYARENA in 1:1 mode. processEnterVersus turns BRIDGE into level index 2002, NEST into 2001,
    /// and anything else into 2004.
    /// </summary>
    private enum MapMode
    {
        MODE_BRIDGE,
        MODE_NEST,
        MODE_SKYARENA,
    }

    /// <summary>
    /// The numeric value (EASY 0, NORMAL 1, HARD 2) is cast to UInt32. It is sent as
    /// avatarDifficulty and is also the key for the rest-time and reward lookups.
    /// </summary>
    private enum AIDifficulty
    {
        DIFFICULTY_EASY,
        DIFFICULTY_NORMAL,
        DIFFICULTY_HARD
    }

    // Create Dialog Contents.

    public GameObject _createDialogContent;
    /// <summary>
    /// Placed at the origin for the AI layout. For the other layouts it is moved onto _cdOtherPos,
    /// because those layouts have no difficulty rows.
    /// </summary>
    public Transform _cdContentPos;
    public SpriteText _cdTicketCount;
    public TileButtonHandler _cdModeTeam;
    public SpriteText _cdMapValue;
    public AutoSimpleSprite _cdMapPreview;
    public TileButtonHandler _cdMapPrev;
    public TileButtonHandler _cdMapNext;
    public TileButtonHandler _cdModePrev;
    public TileButtonHandler _cdModeNext;
    public SpriteText _cdDifficultyTitle;
    public TileButtonHandler _cdDifficultyEasy;
    public SpriteText _cdRewardEasy;
    public SpriteText _cdTimeoutEasy;
    public TileButtonHandler _cdDifficultyNormal;
    public SpriteText _cdRewardNormal;
    public SpriteText _cdTimeoutNormal;
    public TileButtonHandler _cdDifficultyHard;
    public SpriteText _cdRewardHard;
    public SpriteText _cdTimeoutHard;
    public Transform _cdOtherPos;
    /// <summary>
    /// Set by show and rewritten later by the create and enter callbacks and by processEnterVersus.
    /// The room-answer branches read this field, not the mode that was passed in.
    /// </summary>
    DialogMode _mode = DialogMode.MODE_AI;
    GameMode _gameMode = GameMode.MODE_TEAM;
    MapMode _mapMode = MapMode.MODE_BRIDGE;
    AIDifficulty _aiDifficulty = AIDifficulty.DIFFICULTY_EASY;
    /// <summary>
    /// True from the start of processEnterVersus until its RPC returns or it warps. Both dialog
    /// callbacks ignore a Yes while it is set, so only one enter request runs at a time.
    /// </summary>
    bool _inEnterTransaction = false;
    /// <summary>
    /// Guard flag for initializeCreate, which does nothing after its first call.
    /// </summary>
    bool _createInitialized = false;

    public DialogBackgroundHelper _enterDialogContent;
    public UITextField _edNumberField;

    /// <summary>
    /// Guard flag for initializeEnter, which does nothing after its first call.
    /// </summary>
    bool _enterInitialized = false;

    /// <summary>
    /// Handles for the matching timer and the solo-match coroutines. Every cancel path stops both
    /// and sets is_done, so the timer loop also ends if it is still scheduled.
    /// </summary>
    Coroutine matchTimeCo;
    Coroutine matchCo;
    public DialogBackgroundHelper _matchingDialogContent;
    public SpriteText _matchingTitle;
    public SpriteText _matchingTime;

    /// <summary>
    /// The create dialog that is currently open. It is closed through DEFAULT_CALLBACK before a new
    /// one is built, and it is set to null once its callback fires.
    /// </summary>
    DialogBackgroundSquare _tempDB = null;

    /// <summary>
    /// Set true while the solo-match RPC in processSoloMatch is pending.
    /// </summary>
    bool _soloMatchTransaction = false;
    /// <summary>
    /// Guards processReadyGame against overlapping runs. processSendStartGame also raises it while
    /// its start request is pending.
    /// </summary>
    bool _readyGameTransaction = false;
    /// <summary>
    /// True while processCountDown shows the numbers. On the host path it stays set until
    /// processStartGame clears it.
    /// </summary>
    bool _countDownTransaction = false;
    /// <summary>
    /// Tells whether this client owns the 1:1 room. The host sends the start request when the ready
    /// notice arrives; the guest only counts down when the start notice arrives.
    /// </summary>
    bool _isHost = false;
    /// <summary>
    /// Loop condition for processMatchUserTime. Setting it true ends the timer loop.
    /// </summary>
    bool is_done = false;
    /// <summary>
    /// Guards processIntrudeOtherRoom so only one join into a matched room runs at a time.
    /// </summary>
    bool _Transaction = false;

    /// <summary>
    /// Starts with both dialog contents hidden, then registers this object with DeathMatchContext
    /// as a view.
    /// </summary>
    private void Awake()
    {
        _createDialogContent.SetActive(false);
        _enterDialogContent.Hide();

        DeathMatchContext.Instance.AddView(gameObject);
    }

    /// <summary>
    /// Only the host reacts to the ready notice: it sends the start request and then counts down.
    /// Guests wait for onMessageStartGameNoti instead.
    /// </summary>
    public void onMessageReadyGameNoti()
    {
        if (_isHost)
        {
            StartCoroutine(processStartGame(true));
        }
    }

    /// <summary>
    /// Public entry point to the same start sequence, with the host role given by the caller.
    /// </summary>
    public void StartGame(bool isHost)
    {
        StartCoroutine(processStartGame(isHost));
    }

    /// <summary>
    /// The argument arrives untyped and is cast to the start-game notice. A notice with success
    /// false is ignored. The host ignores this notice because it has already started from the ready
    /// notice.
    /// </summary>
    public void onMessageStartGameNoti(object s)
    {
        obritia.Game.StartGameNoti noti = (obritia.Game.StartGameNoti)s;

        if (!noti.success)
            return;
        
        if (!_isHost)
        {
            //나는 게임시작 패킷이 오면 최대한 빨리 start 버튼을 보낸다.
            StartCoroutine(processStartGame(false));
        }
    }

    /// <summary>
    /// When a game ends, the player goes back to the one-on-one death-match room.
    /// </summary>
    public void onMessageEndGameNoti()
    {
        DeathMatchRoomController.ShowOneOnOneDeathMatchRoom();
    }

    /// <summary>
    /// Only acts in the 1:1 play modes. If the 1:1 room is already on the UI stack, it is refreshed
    /// in place; otherwise the room is opened. Nothing happens when there is no stack manager.
    /// </summary>
    public void RefreshPlayerList()
    {
        if ((_mode == DialogMode.MODE_ONEONONE) ||
            (_mode == DialogMode.MODE_ONEONONE_FRIENDLY))
        {
            UIStackManager uim = UIStackManager.Instance;
            if (uim != null)
            {
                GameObject roomObj = uim.ObjectByTag("UISTACK_ONEONONEMATCHROOM");
                if (roomObj != null)
                {
                    OneOnOneRoomController roomCtrl = roomObj.GetComponent<OneOnOneRoomController>();
                    roomCtrl.RefreshRoom();
                }
                else
                {
                    DeathMatchRoomController.ShowOneOnOneDeathMatchRoom();
                }
            }
        }
    }

    /// <summary>
    /// Runs once per instance. The flag is the only state it touches.
    /// </summary>
    void initializeCreate()
    {
        if (_createInitialized)
        {
            return;
        }

        _createInitialized = true;
    }

    /// <summary>
    /// Runs once per instance, like initializeCreate, and only sets its flag.
    /// </summary>
    void initializeEnter()
    {
        if (_enterInitialized)
        {
            return;
        }

        _enterInitialized = true;
    }

    /// <summary>
    /// _mode is stored first, because the callbacks and refreshDifficultyReward read it later.
    /// Modes without a case (ONEONONE, ONEONONE_FRIENDLY, ONEONONE_FRIENDLY_NUMBER) only activate
    /// the object and open no dialog.
    /// </summary>
    void show(DialogMode mode)
    {
        _mode = mode;
        gameObject.SetActive(true);

        switch (_mode)
        {
            case DialogMode.MODE_AI:
                {
                    // The three bools are isAI, isFriendly and isOneOnOne. AI shows the ticket
                    // count and difficulty rows, friendly adds the private-room button and mode
                    // arrows, and 1:1 starts on the sky-arena map.
                    showCreateDialogImpl("versus_ai_title", "versus_ai_start", true, false, false);
                }
                break;
            case DialogMode.MODE_FRIENDLY:
                {
                    showCreateDialogImpl("versus_friendly_title", "versus_friendly_start", false, true, false);
                }
                break;
            case DialogMode.MODE_FRIENDLY_NUMBER:
                {
                    showEnterDialog();
                }
                break;
            case DialogMode.MODE_PERSONAL:
                {
                    showCreateDialogImpl("versus_personal_title", "versus_personal_start", false, false, false);
                }
                break;
            case DialogMode.MODE_ONEONONE_MENU:
                {
                    showCreateDialogImpl("versus_1on1_title", "versus_1on1_start", false, false, true);
                }
                break;
            case DialogMode.MODE_GUILD:
                {
                    showCreateDialogImpl("versus_guild_title", "versus_guild_start", false, false, false);
                }
                break;
        }
    }

    /// <summary>
    /// The center mode button only displays the mode and is always disabled. Prev is disabled at
    /// TEAM and Next at ONEONONE, which marks the two ends of the range. It also resets _mapMode to
    /// the mode's default map, so callers must call refreshMap afterwards. Without a string table,
    /// only the disabling happens.
    /// </summary>
    void refreshGameMode()
    {
        TorchStringTable st = TorchStringTable.Instance;
        UIUtility.SetButtonEnabled(_cdModeTeam, false);

        if (st != null)
        {
            switch (_gameMode)
            {
                case GameMode.MODE_TEAM:
                    {
                        _cdModeTeam.Text = st.GetString("versus_mode_team");
                        UIUtility.SetButtonEnabled(_cdModePrev, false);
                        UIUtility.SetButtonEnabled(_cdModeNext, true);
                        _mapMode = MapMode.MODE_BRIDGE;
                    }
                    break;
                case GameMode.MODE_ONEONONE:
                    {
                        _cdModeTeam.Text = st.GetString("versus_mode_1on1");
                        UIUtility.SetButtonEnabled(_cdModePrev, true);
                        UIUtility.SetButtonEnabled(_cdModeNext, false);
                        _mapMode = MapMode.MODE_SKYARENA;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The rest time t, in seconds, comes from the context with the difficulty as key. If t is zero
    /// the reward gem label is shown; otherwise the remaining time is shown as hours and minutes.
    /// For example, t = 5400 gives TimeSpan 1:30:00 and the text "01:30". Days are not counted, so
    /// 90000 s (1 day 1 h) displays "01:00".
    /// </summary>
    static void refreshDifficultyReward(DeathMatchContext di, SpriteText reward, SpriteText timeout, AIDifficulty difficulty)
    {
        UInt32 t = di.GetAvatarRestTime((UInt32)difficulty);
        reward.gameObject.SetActive(0 == t);         // if TIME is ZERO.
        timeout.gameObject.SetActive(0 != t);        // if TIME is REMAIN.

        if (0 == t)
        {
            UIUtility.SetTextWithIconOnLeft(reward, di.GetAvatarRewardGem((UInt32)difficulty));
        }
        else
        {
            TimeSpan ts = TimeSpan.FromSeconds(t);
            UIUtility.SetTextWithIconOnLeft(timeout, ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00"));
        }
    }

    /// <summary>
    /// The chosen difficulty's button is disabled and the other two are enabled, so the disabled
    /// button marks the current choice.
    /// </summary>
    void refreshDifficulty()
    {
        UIUtility.SetButtonEnabled(_cdDifficultyEasy, (_aiDifficulty != AIDifficulty.DIFFICULTY_EASY));
        UIUtility.SetButtonEnabled(_cdDifficultyNormal, (_aiDifficulty != AIDifficulty.DIFFICULTY_NORMAL));
        UIUtility.SetButtonEnabled(_cdDifficultyHard, (_aiDifficulty != AIDifficulty.DIFFICULTY_HARD));
    }

    /// <summary>
    /// Rewards and rest times are only shown in AI mode; every other mode returns before any
    /// context lookup.
    /// </summary>
    void refreshDifficultyReward()
    {
        if (DialogMode.MODE_AI != _mode)
        {
            return;
        }
        DeathMatchContext di = DeathMatchContext.Instance;
        refreshDifficultyReward(di, _cdRewardEasy, _cdTimeoutEasy, AIDifficulty.DIFFICULTY_EASY);
        refreshDifficultyReward(di, _cdRewardNormal, _cdTimeoutNormal, AIDifficulty.DIFFICULTY_NORMAL);
        refreshDifficultyReward(di, _cdRewardHard, _cdTimeoutHard, AIDifficulty.DIFFICULTY_HARD);
    }

    /// <summary>
    /// Team mode shows both map arrows. At BRIDGE (preview tile 0) Prev is disabled, and at NEST
    /// (tile 1) Next is disabled, so the arrows only move between these two. 1:1 mode hides the
    /// arrows and shows SKYARENA as tile 2. A map that does not belong to the given game mode
    /// leaves the labels unchanged.
    /// </summary>
    void refreshMap(GameMode gameMode)
    {
        if (GameMode.MODE_TEAM == gameMode)
        {
            _cdMapPrev.gameObject.SetActive(true);
            _cdMapNext.gameObject.SetActive(true);
            switch (_mapMode)
            {
                case MapMode.MODE_BRIDGE:
                    {
                        _cdMapValue.Text = TorchStringTable.Instance.GetString("map_title_bridge");
                        _cdMapPreview.TileIndex = 0;
                        UIUtility.SetButtonEnabled(_cdMapPrev, false);
                        UIUtility.SetButtonEnabled(_cdMapNext, true);
                    }
                    break;
                case MapMode.MODE_NEST:
                    {
                        _cdMapValue.Text = TorchStringTable.Instance.GetString("map_title_nest");
                        _cdMapPreview.TileIndex = 1;
                        UIUtility.SetButtonEnabled(_cdMapPrev, true);
                        UIUtility.SetButtonEnabled(_cdMapNext, false);
                    }
                    break;
            }
        }
        else
        {
            switch (_mapMode)
            {
                case MapMode.MODE_SKYARENA:
                    {
                        _cdMapValue.Text = TorchStringTable.Instance.GetString("map_title_skyarena");
                        _cdMapPreview.TileIndex = 2;
                        _cdMapPrev.gameObject.SetActive(false);
                        _cdMapNext.gameObject.SetActive(false);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Moves the versus entry to the far end of the UI stack before deactivating, so other stacked
    /// UI becomes the nearest.
    /// </summary>
    void hideBase()
    {
        UIStackManager uim = UIStackManager.Instance;
        if (uim != null)
        {
            uim.MakeFarthest("UISTACK_VERSUS");
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds a new square dialog each time and closes the previous one first. Button result
    /// strings drive onCreateDialogCallback. The game mode and map are reset from isOneOnOne and
    /// both refresh methods run. AI gets a 500-high layout with the ticket count and difficulty
    /// rows reset to easy; other modes get a 350-high layout with the content moved up. Apply runs
    /// only after every field is set, then the dialog is shown.
    /// </summary>
    void showCreateDialogImpl(string title, string start, bool isAI, bool isFriendly, bool isOneOnOne)
    {
        _cdModePrev.gameObject.SetActive(false);
        _cdModeNext.gameObject.SetActive(false);
        TorchStringTable st = TorchStringTable.Instance;
        // Closes a create dialog left open from an earlier show, so only one exists at a time.
        if (_tempDB != null)
        {
            DialogBackground.DEFAULT_CALLBACK(_tempDB);
        }
        _tempDB = DialogBackgroundSquare.Create();
        _tempDB._TitleText.Text = st.GetString(title);
        _tempDB._ContentText.Text = string.Empty;
        _tempDB._ContentRoot = _createDialogContent;
        _tempDB._ContentWidth = 520f;
        _cdTicketCount.gameObject.SetActive(isAI);
        // Friendly gets three buttons: Back (cancel), No (private room, which leads to the
        // number-entry dialog) and Yes (start). The mode arrows are only made visible here.
        if (isFriendly)
        {
            _cdModePrev.gameObject.SetActive(true);
            _cdModeNext.gameObject.SetActive(true);
            _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[3]
            {
                new DialogBackground.ButtonInfo(st.GetString("cancel"), "DIALOG_BACKGROUND_BACK", true, 0.75f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
                new DialogBackground.ButtonInfo(st.GetString("versus_friendly_private"), "DIALOG_BACKGROUND_NO", true, 1f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
                new DialogBackground.ButtonInfo(st.GetString(start), "DIALOG_BACKGROUND_YES", true, 1f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null)
            };
        }
        else
        {
            // Other modes get Back and Yes. Yes carries a ticket icon with the text "1", which
            // matches the ticket check made in onCreateDialogCallback.
            _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[2]
            {
                new DialogBackground.ButtonInfo(st.GetString("cancel"), "DIALOG_BACKGROUND_BACK", true, 0.5f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
                new DialogBackground.ButtonInfo(st.GetString(start), "DIALOG_BACKGROUND_YES", true, 1f, DialogBackground.InfoIconType.TYPE_TICKET, "1", DialogBackground.InfoIconType.TYPE_NONE, null)
            };
        }
        _tempDB._Callback = new DialogBackground.DialogCallback(onCreateDialogCallback);

        initializeCreate();
        // 1:1 starts on SKYARENA and the team modes start on BRIDGE. refreshGameMode sets the same
        // default map again.
        if (isOneOnOne)
        {
            _gameMode = GameMode.MODE_ONEONONE;
            _mapMode = MapMode.MODE_SKYARENA;
        }
        else
        {
            _gameMode = GameMode.MODE_TEAM;
            _mapMode = MapMode.MODE_BRIDGE;
        }
        refreshGameMode();
        refreshMap(_gameMode);

        _cdDifficultyTitle.gameObject.SetActive(isAI);

        if (isAI)
        {
            // The ticket count is shown as stack/max, for example "3/5". If the item lookup
            // returns null, "N/A" is shown.
            obritia.Common.ItemInfo pvpTicket = PridaRix.JDGameData.GetSelCharItem(900008u);
            _cdTicketCount.Text = ((null != pvpTicket) ? string.Format("{0}/{1}", pvpTicket.stackCount, pvpTicket.maxCount) : "N/A");

            _tempDB._ContentHeight = 500f;
            // Difficulty goes back to easy each time the AI dialog opens, and the reward and
            // button states are refreshed to match.
            _aiDifficulty = AIDifficulty.DIFFICULTY_EASY;
            refreshDifficultyReward();
            refreshDifficulty();
            _cdContentPos.localPosition = Vector3.zero;
        }
        else
        {
            _tempDB._ContentHeight = 350f;
            UIUtility.MoveToTransform2D(_cdContentPos, _cdOtherPos);
        }
        _tempDB.Apply();
        _tempDB.Show(false);
        _createDialogContent.SetActive(true);
    }

    /// <summary>
    /// The result is read before DEFAULT_CALLBACK closes the dialog. Back cancels matchmaking: it
    /// stops the timer and search coroutines, then calls processEnterVersus with MENU, which enters
    /// a ONE_TO_ONE_ENTER room. Because _mode is ONEONONE at that point, the answer branch switches
    /// it back to MENU. Any other result only closes the dialog.
    /// </summary>
    void MatchingDialogCallback(DialogBackground db)
    {
        string btn = db.Result;
        DialogBackground.DEFAULT_CALLBACK(db);

        if (btn.Equals("DIALOG_BACKGROUND_BACK"))
        {
            if (matchTimeCo != null)
            {
                StopCoroutine(matchTimeCo);
                is_done = true;
            }

            if (matchCo != null)
            {
                StopCoroutine(matchCo);
            }
            StartCoroutine(processEnterVersus(DialogMode.MODE_ONEONONE_MENU, _mapMode, _aiDifficulty));
            return;
        }
    }
    /// <summary>
    /// Does nothing if team mode is already selected; otherwise it switches to team mode and
    /// refreshes the mode row.
    /// </summary>
    void onCreateModeTeam()
    {
        if (GameMode.MODE_TEAM == _gameMode)
        {
            return;
        }
        _gameMode = GameMode.MODE_TEAM;
        refreshGameMode();
    }

    /// <summary>
    /// The lower bound is BRIDGE. For example, NEST steps down to BRIDGE, and refreshMap then
    /// disables Prev.
    /// </summary>
    void onCreateMapPrev()
    {
        if (MapMode.MODE_BRIDGE == _mapMode)
        {
            return;
        }
        _mapMode--;
        refreshMap(_gameMode);
    }

    /// <summary>
    /// The bound is SKYARENA. In team mode, refreshMap disables Next at NEST, so the button only
    /// ever moves BRIDGE to NEST.
    /// </summary>
    void onCreateMapNext()
    {
        if (MapMode.MODE_SKYARENA == _mapMode)
        {
            return;
        }
        _mapMode++;
        refreshMap(_gameMode);
    }

    /// <summary>
    /// Each difficulty handler returns early when its level is already chosen. Otherwise it stores
    /// the level and refreshes the button states.
    /// </summary>
    void onCreateDifficultyEasy()
    {
        if (AIDifficulty.DIFFICULTY_EASY == _aiDifficulty)
        {
            return;
        }
        _aiDifficulty = AIDifficulty.DIFFICULTY_EASY;
        refreshDifficulty();
    }

    void onCreateDifficultyNormal()
    {
        if (AIDifficulty.DIFFICULTY_NORMAL == _aiDifficulty)
        {
            return;
        }
        _aiDifficulty = AIDifficulty.DIFFICULTY_NORMAL;
        refreshDifficulty();
    }

    void onCreateDifficultyHard()
    {
        if (AIDifficulty.DIFFICULTY_HARD == _aiDifficulty)
        {
            return;
        }
        _aiDifficulty = AIDifficulty.DIFFICULTY_HARD;
        refreshDifficulty();
    }

    /// <summary>
    /// Goes from ONEONONE to TEAM. refreshGameMode resets the map to BRIDGE before refreshMap draws
    /// it.
    /// </summary>
    void onCreateModePrev()
    {
        if (GameMode.MODE_TEAM == _gameMode)
        {
            return;
        }
        _gameMode--;
        refreshGameMode();
        refreshMap(_gameMode);
    }

    /// <summary>
    /// Goes from TEAM to ONEONONE. refreshGameMode sets the map to SKYARENA, so refreshMap hides
    /// the arrows.
    /// </summary>
    void onCreateModeNext()
    {
        if (GameMode.MODE_ONEONONE == _gameMode)
        {
            return;
        }
        _gameMode++;
        refreshGameMode();
        if (GameMode.MODE_TEAM == _gameMode)
        {
            _mapMode = MapMode.MODE_BRIDGE;
        }
        refreshMap(_gameMode);
    }

    /// <summary>
    /// Only acts in the 1:1 lobby mode. It stops any running timer and search, then enters a
    /// ONE_TO_ONE room; because _mode is still MENU, the answer handling starts a new solo match.
    /// </summary>
    public void ReplayMatching()
    {
        if (_mode == DialogMode.MODE_ONEONONE_MENU)
        {
            if (matchTimeCo != null)
            {
                StopCoroutine(matchTimeCo);
                is_done = true;
            }

            if (matchCo != null)
            {
                StopCoroutine(matchCo);
            }

            StartCoroutine(processEnterVersus(DialogMode.MODE_ONEONONE, _mapMode, _aiDifficulty));
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// The result is read before the dialog is closed, and _tempDB is cleared because that dialog
    /// no longer exists. Yes is ignored while an enter request is pending. Every mode except
    /// friendly needs at least one PVP ticket. No opens number entry, and any other result hides
    /// the whole versus UI.
    /// </summary>
    void onCreateDialogCallback(DialogBackground db)
    {
        string result = db.Result;
        DialogBackground.DEFAULT_CALLBACK(db);
        _tempDB = null;
        _createDialogContent.SetActive(false);

        if (result.Equals("DIALOG_BACKGROUND_YES"))
        {
            if (!_inEnterTransaction)
            {
                if ((_mode != DialogMode.MODE_FRIENDLY) &&
                    (1 > PridaRix.JDGameData.PvpTicket))
                {
                    ErrorDialog.ShowNotEnoughPVPTicket();
                    return;
                }

                // In the 1:1 lobby, the request is sent as ONEONONE while _mode stays MENU. The
                // answer branch for MENU then switches to ONEONONE and starts processSoloMatch.
                if (_mode == DialogMode.MODE_ONEONONE_MENU)
                {
                    if (matchTimeCo != null)
                    {
                        StopCoroutine(matchTimeCo);
                        is_done = true;
                    }

                    if (matchCo != null)
                    {
                        StopCoroutine(matchCo);
                    }

                    StartCoroutine(processEnterVersus(DialogMode.MODE_ONEONONE, _mapMode, _aiDifficulty));
                }
                else
                { //1:1이외의 1:1 대전 방식.
                    // A friendly dialog switched to 1:1 mode is on SKYARENA. It then creates a
                    // friendly 1:1 room as host, and the answer handling opens the one-on-one room
                    // scene.
                    if (_mapMode == MapMode.MODE_SKYARENA)
                    {
                        DeathMatchContext.Instance.MatchType = obritia.Game.MatchType.MATCH_FRIEND;
                        _isHost = true;
                        _mode = DialogMode.MODE_ONEONONE_FRIENDLY;
                    }
                    StartCoroutine(processEnterVersus(_mode, _mapMode, _aiDifficulty));
                }
            }
        }
        else if (result.Equals("DIALOG_BACKGROUND_NO"))
        {
            // The private-room button switches to the number-entry dialog.
            show(DialogMode.MODE_FRIENDLY_NUMBER);
        }
        else
        {
            hideBase();
        }
    }

    /// <summary>
    /// Yes only acts when no enter request is pending and the text parses as UInt32. Otherwise the
    /// dialog stays open, because DEFAULT_CALLBACK is not called, so the player can correct the
    /// number. Any other result closes it and reopens the friendly create dialog.
    /// </summary>
    void onEnterDialogCallback(DialogBackground db)
    {
        string result = db.Result;

        if (result.Equals("DIALOG_BACKGROUND_YES"))
        {
            // The parsed number is passed on as the room number, which processEnterVersus may
            // split into a server part and a room part.
            UInt32 i;

            if ((false == _inEnterTransaction) &&
                UInt32.TryParse(_edNumberField.Text, out i))
            {
                DialogBackground.DEFAULT_CALLBACK(db);

                // Both friendly modes skip the PVP ticket check.
                if ((_mode != DialogMode.MODE_FRIENDLY) && (_mode != DialogMode.MODE_FRIENDLY_NUMBER) &&
                    (1 > PridaRix.JDGameData.PvpTicket))
                {
                    ErrorDialog.ShowNotEnoughPVPTicket();
                    return;
                }

                // _mapMode still holds the map from the last create dialog. SKYARENA means the
                // number is for a friendly 1:1 room, and this client joins it as guest.
                if (_mapMode == MapMode.MODE_SKYARENA)
                {
                    DeathMatchContext.Instance.MatchType = obritia.Game.MatchType.MATCH_FRIEND;
                    _mode = DialogMode.MODE_ONEONONE_FRIENDLY_NUMBER;
                    _isHost = false;
                }
                StartCoroutine(processEnterVersus(_mode, _mapMode, _aiDifficulty, i));
            }
        }
        else
        {
            DialogBackground.DEFAULT_CALLBACK(db);
            show(DialogMode.MODE_FRIENDLY);
        }
    }

    /// <summary>
    /// Hides the entry dialog first, so Show reattaches onEnterDialogCallback to a fresh display.
    /// </summary>
    void showEnterDialog()
    {
        _enterDialogContent.Hide();
        initializeEnter();
        _enterDialogContent.Show(new DialogBackground.DialogCallback(onEnterDialogCallback), false);
    }

    /// <summary>
    /// Used as the callback of the room-error dialogs. After closing, it returns to the death-match
    /// menu when connected to a death-match server, and to the village room otherwise.
    /// </summary>
    void reenterVillage(DialogBackground db)
    {
        DialogBackground.DEFAULT_CALLBACK(db);
        if (obritia.Common.GameServerType.GAME_SERVER_TYPE_DEATH_MATCH == Network.Instance.ServerInfo.gameServerType)
        {
            SceneManager.Instance.ProcessEnterDeathMatchMenu();
        }
        else
        {
            SceneManager.Instance.ProcessEnterVillageRoom();
        }
    }

    /// <summary>
    /// Used after connection failures. With a death-match server it goes to the village; otherwise
    /// it goes to the character scene.
    /// </summary>
    void moveToCharScene(DialogBackground temp)
    {
        if (obritia.Common.GameServerType.GAME_SERVER_TYPE_DEATH_MATCH == Network.Instance.ServerInfo.gameServerType)
        {
            SceneManager.Instance.moveToVillage(temp);
        }
        else
        {
            SceneManager.Instance.moveToCharScene(temp);
        }
    }

    /// <summary>
    /// Counts ticks rather than reading the clock. Each loop adds 0.1 s, so the shown time is the
    /// tick count times 0.1 and can fall behind when frames delay the wait. The loop ends once
    /// is_done is set.
    /// </summary>
    IEnumerator processMatchUserTime()
    {
        DateTime start_time = DateTime.Now;
        float elapsed_second = 0f;

        while (!is_done)
        {
            elapsed_second += 0.1f;

            // The cast applies to elapsed_second before the division, so both parts use integer
            // division. For example, 75.0 becomes 75, which shows as "01:15".
            _matchingTime.Text = string.Format("{0:00}:{1:00}", (int)elapsed_second / 60, (int)elapsed_second % 60);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// This notice reports the matchmaking result. An error stops the timer and search, backs out
    /// of the matching dialog and shows the error. If the matched room number equals this client's
    /// room, this client is host and waits; otherwise it joins the other room as guest.
    /// </summary>
    void onMessageSoloMatchNoti(object s)
    {
        obritia.Game.SoloMatchNoti noti = (obritia.Game.SoloMatchNoti)s;

        if (noti.errorCode != obritia.Common.ErrorCode.None)
        {
            if (matchTimeCo != null)
            {
                StopCoroutine(matchTimeCo);
                is_done = true;
            }

            if (matchCo != null)
            {
                StopCoroutine(matchCo);
            }

            if (_matchingDialogContent.DB != null)
            {
                _matchingDialogContent.DB.OnUIStackManagerBack();
            }
            ErrorDialog.ShowCommonError(noti.errorCode, null);
            return;
        }

        if (noti.roomNo == Network.Instance._roomContext.roomNo_)
        {
            _isHost = true;
        }
        else
        {
            _isHost = false;
            StartCoroutine(processIntrudeOtherRoom(noti.roomNo));
        }
    }

    /// <summary>
    /// Turns the map into a level index, and the dialog mode into room type, match type, the
    /// fast-enter flag and the public-room flag. Most modes reset roomNo to 0; the friendly modes
    /// keep the number they were given. After the enter RPC, the result is handled by _mode, not
    /// dmode. Every path that does not end early finishes with hideBase.
    /// </summary>
    IEnumerator processEnterVersus(DialogMode dmode, MapMode mmode, AIDifficulty aidiff, UInt32 roomNo = 0)
    {
        _inEnterTransaction = true;

        RPCContext rpc = new RPCContext();
        // Reconnecting is turned off, so a dropped connection shows up here as SOCKET_ERROR or
        // TIMEOUT.
        rpc.AutoReconnect = false;
        obritia.Game.MatchType matchType = obritia.Game.MatchType.MATCH;
        bool publicRoom = false;
        bool fastEnter = false; // FAST_ROOM 플래그를 보낼지 말지.

        UInt32 levelIndex;
        switch (mmode)
        {
            case MapMode.MODE_BRIDGE: { levelIndex = 2002; } break;
            case MapMode.MODE_NEST: { levelIndex = 2001; } break;
            default: { levelIndex = 2004; } break;
        }

        obritia.Game.RoomType roomType;

        // Modes with no case (FRIENDLY and FRIENDLY_NUMBER) fall to the default: a GUILD room with
        // a friend match and the caller's roomNo.
        switch (dmode)
        {
            case DialogMode.MODE_AI:
                {
                    roomType = obritia.Game.RoomType.DEATH_AI;
                    matchType = obritia.Game.MatchType.MATCH_FRIEND;
                    roomNo = 0;
                }
                break;
            case DialogMode.MODE_GUILD:
                {
                    roomType = obritia.Game.RoomType.GUILD;
                    matchType = obritia.Game.MatchType.GUILD;
                    roomNo = 0;
                    fastEnter = true;
                }
                break;
            case DialogMode.MODE_ONEONONE_MENU:
                {
                    roomType = obritia.Game.RoomType.ONE_TO_ONE_ENTER;
                    matchType = obritia.Game.MatchType.MATCH;
                    roomNo = 0;
                    fastEnter = true;
                }
                break;
            case DialogMode.MODE_ONEONONE:
                {
                    roomType = obritia.Game.RoomType.ONE_TO_ONE;
                    matchType = obritia.Game.MatchType.MATCH;
                    roomNo = 0;
                    fastEnter = true;
                }
                break;
            // The caller's roomNo is kept: 0 when the host creates a room, or the typed number
            // when a guest joins.
            case DialogMode.MODE_ONEONONE_FRIENDLY:
            case DialogMode.MODE_ONEONONE_FRIENDLY_NUMBER:
                {
                    roomType = obritia.Game.RoomType.ONE_TO_ONE;
                    matchType = obritia.Game.MatchType.MATCH_FRIEND;
                }
                break;
            case DialogMode.MODE_PERSONAL:
                {
                    roomType = obritia.Game.RoomType.GUILD;
                    matchType = obritia.Game.MatchType.MATCH;
                    publicRoom = true;
                    roomNo = 0;
                    fastEnter = true;
                }
                break;
            default:
                {
                    roomType = obritia.Game.RoomType.GUILD;
                    matchType = obritia.Game.MatchType.MATCH_FRIEND;
                }
                break;
        }

        obritia.Game.EnterRoomReq.DeathMatchContext dmc = new obritia.Game.EnterRoomReq.DeathMatchContext();
        dmc.matchType = matchType;
        // Difficulty is only filled in for AI rooms.
        if (dmode == DialogMode.MODE_AI)
        {
            dmc.avatarDifficulty = (UInt32)aidiff;
        }

        {
            // Numbers above 10000 hold a server number and a room number. For example, 30123 gives
            // no = 3 and roomNo = 123. Exactly 10000 is not split. Only the two number-entry modes
            // warp from here; any other mode sends the enter request with the remainder.
            if (roomNo > 10000)
            {
                UInt32 no = roomNo / 10000;
                roomNo %= 10000;

                if (dmode == DialogMode.MODE_FRIENDLY_NUMBER)
                {
                    //호스트에서 넣은 번호는 방번호 + serverno(cno * 10000)다.
                    SceneManager.Instance.WarpToDeathMatchRoom(no, roomNo, obritia.Game.MatchType.MATCH_FRIEND);
                    // The flag is cleared before leaving early, because the RPC path that would
                    // clear it is skipped.
                    _inEnterTransaction = false;
                    yield break;
                }
                else if (dmode == DialogMode.MODE_ONEONONE_FRIENDLY_NUMBER)
                {
                    //호스트에서 넣은 번호는 방번호 + serverno(cno * 10000)다.
                    SceneManager.Instance.WarpToOneOnOneRoom(no, roomNo, obritia.Game.MatchType.MATCH_FRIEND);
                    _inEnterTransaction = false;
                    yield break;
                }
            }
        }

        // The spinner stays up for the length of the enter RPC.
        TorchSpinner.Instance.ShowSpinner(true);

        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, roomNo, fastEnter, roomType, publicRoom, levelIndex, dmc));

        TorchSpinner.Instance.ShowSpinner(false);
        // Cleared before the result is handled, so the dialog accepts a new attempt even after an
        // error.
        _inEnterTransaction = false;

        // Only OK, SOCKET_ERROR and TIMEOUT have branches; any other RPC error goes straight to
        // hideBase.
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                {
                    // A non-zero user error code means the server rejected the request before
                    // sending an answer, so the answer is not deserialized.
                    if (0 != rpc._userErrorCode)
                    {
                        ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode, new DialogBackground.DialogCallback(reenterVillage));
                    }
                    else
                    {
                        obritia.Game.EnterRoomAns ans = Network.Instance.Deserialize<obritia.Game.EnterRoomAns>(rpc._ans);
                        if (obritia.Common.ErrorCode.None != ans.errorCode)
                        {
                            // Rank batching and penalty errors have their own dialogs, which show
                            // the remaining time; other errors use the common dialog. All of them
                            // return to the village or menu when closed.
                            if (obritia.Common.ErrorCode.DEATH_RANK_ALREADY_BATCHED == ans.errorCode)
                            {
                                ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, new DialogBackground.DialogCallback(reenterVillage));
                            }
                            else if (obritia.Common.ErrorCode.DEATH_MATCH_BY_PENALTY == ans.errorCode)
                            {
                                ErrorDialog.ShowCannotEnterDeathMatchByPenaltyError(ans.deathMatchPenaltyRemain, new DialogBackground.DialogCallback(reenterVillage));
                            }
                            else
                            {
                                ErrorDialog.ShowCommonError(ans.errorCode, new DialogBackground.DialogCallback(reenterVillage));
                            }
                        }
                        else
                        {
                            Network.Instance.HandleEnterRoomAns(ans);
                            // A friendly 1:1 host opens the one-on-one room scene and becomes
                            // ONEONONE, so RefreshPlayerList keeps that room up to date. The yield
                            // break skips hideBase.
                            if (_mode == DialogMode.MODE_ONEONONE_FRIENDLY)
                            {
                                SceneManager.Instance.OpenDeathMatchScene("UISTACK_ONEONONEMATCHROOM");
                                DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
                                DeathMatchContext.Instance.MatchType = matchType;
                                _mode = DialogMode.MODE_ONEONONE;
                                yield break;
                            }
                            else if (_mode == DialogMode.MODE_ONEONONE_MENU)
                            {
                                DeathMatchContext.Instance.MatchType = matchType;
                                _mode = DialogMode.MODE_ONEONONE;
                                matchCo = StartCoroutine(processSoloMatch());
                                yield break;
                            }
                            else if (_mode == DialogMode.MODE_ONEONONE)
                            {
                                DeathMatchContext.Instance.MatchType = matchType;
                                _mode = DialogMode.MODE_ONEONONE_MENU;
                                yield break;
                            }

                            // The remaining modes register the room's players and report online
                            // state before the mode-specific step.
                            DeathMatchContext.Instance.AddPlayers(ans);
                            CommClient.Instance.SendSetOnlineStateReq();

                            switch (_mode)
                            {
                                case DialogMode.MODE_AI:
                                    {
                                        DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
                                        DeathMatchContext.Instance.MatchType = matchType;
                                        yield return StartCoroutine(Process_StartGame());
                                    }
                                    break;
                                case DialogMode.MODE_PERSONAL:
                                case DialogMode.MODE_GUILD:
                                    {
                                        DeathMatchContext.Instance.MatchType = matchType;
                                        // Reconnecting into a room that is already playing starts
                                        // the game at once instead of showing the room.
                                        if (ans.reconnectRoom && (ans.roomState == obritia.Game.RoomState.PLAYING))
                                        {
                                            yield return StartCoroutine(Process_StartGame());
                                        }
                                        else
                                        {
                                            DeathMatchRoomController.ShowDeathMatchRoom();
                                        }
                                    }
                                    break;
                                case DialogMode.MODE_ONEONONE:
                                    {
                                        DeathMatchContext.Instance.MatchType = matchType;
                                        if (ans.reconnectRoom && (ans.roomState == obritia.Game.RoomState.PLAYING))
                                        {
                                            yield return StartCoroutine(Process_StartGame());
                                        }
                                        else
                                        {
                                            DeathMatchRoomController.ShowOneOnOneDeathMatchRoom();
                                        }
                                    }
                                    break;
                                // Covers FRIENDLY, FRIENDLY_NUMBER and ONEONONE_FRIENDLY_NUMBER:
                                // the context is initialized and the regular death-match room
                                // scene opens.
                                default:
                                    {
                                        DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
                                        DeathMatchContext.Instance.MatchType = matchType;
                                        SceneManager.Instance.OpenDeathMatchScene("UISTACK_DEATHMATCHROOM");
                                    }
                                    break;
                            }
                            // Copies the room's timing settings into the context. The
                            // unstable-network tick is only overwritten when it is positive, so 0
                            // keeps the current setting.
                            if (ans.deathMatchContext != null)
                            {
                                DeathMatchContext.Instance.ResurrectCountDown = ans.deathMatchContext.resurrectTimeSec;
                                DeathMatchContext.Instance.StartCountDown = ans.deathMatchContext.startCountDownSec;
                                DeathMatchContext.Instance.MinStartPlayerCount = ans.deathMatchContext.minStartPlayer;
                                if (ans.deathMatchContext.unstableNetworkCheckTick > 0)
                                {
                                    JDConfig.UnstableNetworkTick = ans.deathMatchContext.unstableNetworkCheckTick;
                                }
                            }
                        }
                    }
                }
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(moveToCharScene));
                }
                break;
            case RPCContext.RPCError.TIMEOUT:
                {
                    ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.COMMCLIENT_ERROR_SERVER_UNREACHABLE, new DialogBackground.DialogCallback(moveToCharScene));
                }
                break;
        }
        // Reached after errors and after the mode switch above. The early yield breaks for 1:1 and
        // the number-entry warps skip it.
        hideBase();
    }
    /// <summary>
    /// Sends a start request with the timer flag false, under a spinner. If the answer's avatars
    /// register, the game scene loads through SceneManager. Transport errors send the player to the
    /// village or the character scene.
    /// </summary>
    IEnumerator Process_StartGame()
    {
        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        TorchSpinner.Instance.ShowSpinner(true);
        yield return StartCoroutine(Network.Instance.RPC_StartGameReq(rpc, false));
        TorchSpinner.Instance.ShowSpinner(false);

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                {
                    if (0 != rpc._userErrorCode)
                    {
                        // 에러 처리.
                        ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode, null);
                    }
                    else
                    {
                        obritia.Game.StartGameAns ans = Network.Instance.Deserialize<obritia.Game.StartGameAns>(rpc._ans);
                        if (HandleStartGameAns(ans))
                        {
                            yield return SceneManager.Instance.StartCoroutine(SceneManager.Instance.EnterGameSceneAsync());
                        }
                    }
                }
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(moveToCharScene));
                }
                break;
            case RPCContext.RPCError.TIMEOUT:
                {
                    ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.COMMCLIENT_ERROR_SERVER_UNREACHABLE, new DialogBackground.DialogCallback(moveToCharScene));
                }
                break;
        }
    }
    /// <summary>
    /// Avatars come in parallel lists. avatars, avatarGrades and isRedTeam are all read at the same
    /// index, so the grade and team lists must be at least as long as the avatar list. Each avatar
    /// is named from its class string plus "avatar_grade_&lt;grade&gt;", and it is added on team 2
    /// if red, otherwise team 3. For example, entry 0 with grade 1 and red true becomes
    /// "&lt;class&gt; &lt;grade 1 text&gt;" on team 2.
    /// </summary>
    bool HandleStartGameAns(obritia.Game.StartGameAns ans)
    {
        if (obritia.Common.ErrorCode.None == ans.errorCode)
        {
            // 데스매치 몬스터 만들어줘야 함.
            {
                int gradeIndex = 0;
                foreach (obritia.Game.CharacterTotalInfo it in ans.avatars)
                {
                    // 난이도
                    uint grade = ans.avatarGrades[gradeIndex];
                    TorchItemDef.CharClass cc = (TorchItemDef.CharClass)it.simpleInfo.objectType;

                    it.simpleInfo.name = TorchStringTable.Instance.GetString(cc.ToString()) + " " + TorchStringTable.Instance.GetString("avatar_grade_" + grade.ToString());

                    uint team = (ans.isRedTeam[gradeIndex++] ? (uint)2 : (uint)3);
                    Network.Instance.AddPlayer(it, team, false, (int)grade);
                }
            }
        }
        else
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null);
            return false;
        }

        if (obritia.Common.ErrorCode.None != ans.errorCode)
        {
            return false;
        }

        return true;
    }
    public override bool OnUIStackManagerBack()
    {
        // 스택에 있는놈은 스택 매니저에게 관리를 일제 위임한다.
        return false;
    }

    /// <summary>
    /// Reuses the dialog tagged UISTACK_VERSUS and brings it to the nearest position; if it is
    /// absent, the cached prefab is instantiated and added as nearest. Returns null if there is no
    /// stack manager or the prefab fails to load.
    /// </summary>
    static VersusDialogController getCtrl()
    {
        UIStackManager uim = UIStackManager.Instance;
        VersusDialogController ctrl = null;

        if (null != uim)
        {
            GameObject neededGameObject = uim.ObjectByTag("UISTACK_VERSUS");
            if (null == neededGameObject)
            {
                neededGameObject = uim.InstantiateWithCachedPrefab("Dialog_Versus");
                if (null == neededGameObject)
                {
                    return null;
                }
                uim.AddNearest("UISTACK_VERSUS", neededGameObject);
            }
            else
            {
                uim.MakeNearest(neededGameObject);
            }

            if (null != neededGameObject)
            {
                ctrl = neededGameObject.GetComponent<VersusDialogController>();
            }
        }

        return ctrl;
    }

    /// <summary>
    /// Each static Show* opens the shared dialog in one mode, and does nothing when getCtrl returns
    /// null.
    /// </summary>
    public static void ShowAI()
    {
        VersusDialogController ctrl = getCtrl();
        if (null != ctrl)
        {
            ctrl.show(DialogMode.MODE_AI);
        }
    }

    public static void ShowFriendly()
    {
        VersusDialogController ctrl = getCtrl();
        if (null != ctrl)
        {
            ctrl.show(DialogMode.MODE_FRIENDLY);
        }
    }
    public static void ShowPersonalLadder()
    {
        VersusDialogController ctrl = getCtrl();
        if (null != ctrl)
        {
            ctrl.show(DialogMode.MODE_PERSONAL);
        }
    }
    public static void ShowOneLadder()
    {
        VersusDialogController ctrl = getCtrl();
        if (null != ctrl)
        {
            ctrl.show(DialogMode.MODE_ONEONONE_MENU);
        }
    }
    public static void ShowGuildLadder()
    {
        VersusDialogController ctrl = getCtrl();
        if (null != ctrl)
        {
            ctrl.show(DialogMode.MODE_GUILD);
        }
    }

    /// <summary>
    /// Public access to the same get-or-create lookup, which also brings the dialog to the front.
    /// </summary>
    public static VersusDialogController GetCtrl()
    {
        return getCtrl();
    }

    /// <summary>
    /// Joins the room that matchmaking picked, as guest: a ONE_TO_ONE room, level 0 and a regular
    /// match. Transport failures close the network and return to the 1:1 tab. On success the
    /// players are added, the room opens and ready is sent automatically.
    /// </summary>
    IEnumerator processIntrudeOtherRoom(UInt32 roomNo)
    {
        if (_Transaction)
        {
            yield break;
        }

        _Transaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        obritia.Game.EnterRoomReq.DeathMatchContext dmc = new obritia.Game.EnterRoomReq.DeathMatchContext();
        dmc.matchType = obritia.Game.MatchType.MATCH;
        RPCContext rpc = new RPCContext();

        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, roomNo, false, obritia.Game.RoomType.ONE_TO_ONE, false, 0, dmc));

        TorchSpinner.Instance.ShowSpinner(false);
        _Transaction = false;

        // OK goes on to the answer. Timeout and socket errors share one path, which closes the
        // connection before going back to the death-match 1:1 tab.
        switch (rpc._errorCode)
        {
            // A timeout is handled the same way as a socket error.
            case RPCContext.RPCError.OK:
                break;
            case RPCContext.RPCError.TIMEOUT:
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.COMMCLIENT_ERROR_SERVER_UNREACHABLE, delegate(DialogBackground temp)
                    {
                        DialogBackground.DEFAULT_CALLBACK(temp);
                        Network.Instance.GracefulClose();
                        StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE", null));
                    });
                    yield break;
                }
        }

        obritia.Game.EnterRoomAns ans = Network.Instance.Deserialize<obritia.Game.EnterRoomAns>(rpc._ans);
        if (obritia.Common.ErrorCode.None != ans.errorCode)
        {
            // A rank-batch error sends the player to the village; any other answer error sends
            // them back to the 1:1 tab.
            if (obritia.Common.ErrorCode.DEATH_RANK_ALREADY_BATCHED == ans.errorCode)
            {
                ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, delegate(DialogBackground db)
                {
                    StartCoroutine(SceneManager.Instance.GoToVillage(null));
                });
            }
            else
            {
                ErrorDialog.ShowCommonError(ans.errorCode, delegate(DialogBackground db)
                {
                    StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE", null));
                });
            }
            yield break;
        }
        Network.Instance.HandleEnterRoomAns(ans);

        DeathMatchContext.Instance.AddPlayers(ans);
        CommClient.Instance.SendSetOnlineStateReq();

        // A friendly 1:1 session also initializes the context from this answer and marks the match
        // as friendly.
        if (_mode == DialogMode.MODE_ONEONONE_FRIENDLY)
        {
            DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
            DeathMatchContext.Instance.MatchType = obritia.Game.MatchType.MATCH_FRIEND;
        }

        DeathMatchRoomController.ShowOneOnOneDeathMatchRoom();
        // The guest reports ready without waiting for input, so the host can receive the ready
        // notice and start.
        StartCoroutine(processReadyGame());
    }

    /// <summary>
    /// Sends the solo-match request. Success only means the search began: the matching dialog opens
    /// with its Back callback and the timer starts, and the result arrives later through
    /// onMessageSoloMatchNoti. An answer error re-enters the 1:1 lobby when its dialog closes.
    /// </summary>
    IEnumerator processSoloMatch()
    {
        _soloMatchTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);
        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;

        yield return StartCoroutine(Network.Instance.RPC_SoloMatchReq(rpc, 0));

        TorchSpinner.Instance.ShowSpinner(false);

        _soloMatchTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                break;
            case RPCContext.RPCError.TIMEOUT:
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.COMMCLIENT_ERROR_SERVER_UNREACHABLE, delegate(DialogBackground temp)
                    {
                        DialogBackground.DEFAULT_CALLBACK(temp);
                        Network.Instance.GracefulClose();
                        StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE", null));
                    });
                    yield break;
                }
        }

        obritia.Game.SoloMatchAns ans = Network.Instance.Deserialize<obritia.Game.SoloMatchAns>(rpc._ans);
        if (obritia.Common.ErrorCode.None != ans.errorCode)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, delegate(DialogBackground db)
            {
                StartCoroutine(processEnterVersus(DialogMode.MODE_ONEONONE_MENU, _mapMode, _aiDifficulty));
            });
            yield break;
        }

        TorchStringTable st = TorchStringTable.Instance;
        if (st != null)
        {
            // The Back callback is attached after Show, so cancelling goes through
            // MatchingDialogCallback.
            _matchingDialogContent.Show(null, false);
            _matchingDialogContent.DB._Callback = MatchingDialogCallback;

            _matchingTitle.Text = st.GetString("versus_1on1_searching");

            // is_done is reset before the timer starts; if it were still true from a previous
            // cancel, the loop would end at once.
            is_done = false;
            matchTimeCo = StartCoroutine(processMatchUserTime());
        }
    }

    /// <summary>
    /// Sends ready = true. Overlapping calls return at once while the flag is set. User errors open
    /// the common error dialog, and other failures go to CheckDefaultError.
    /// </summary>
    IEnumerator processReadyGame()
    {
        if (_readyGameTransaction)
        {
            yield break;
        }

        _readyGameTransaction = true;

        RPCContext rpc = new RPCContext();

        yield return StartCoroutine(Network.Instance.RPC_ReadyGameReq(rpc, true));

        _readyGameTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (0 != rpc._userErrorCode)
                {
                    ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode, null);
                    yield break;
                }
                break;
            default:
                if (ErrorDialog.CheckDefaultError(rpc._errorCode))
                {
                    yield break;
                }
                break;
        }
    }

    /// <summary>
    /// The host sends the start request and stops on a transport error or a user error, including
    /// answer errors copied in by processSendStartGame. Both roles then count down, tell the room
    /// controller to start and clear the countdown flag. The scene load runs on SceneManager, so it
    /// belongs to that object and not to this dialog.
    /// </summary>
    IEnumerator processStartGame(bool isHost)
    {
        if (isHost)
        {
            RPCContext rpc = new RPCContext();

            yield return StartCoroutine(processSendStartGame(rpc, false));

            if (rpc._errorCode != RPCContext.RPCError.OK || 0 != rpc._userErrorCode)
            {
                yield break;
            }
            yield return StartCoroutine(processCountDown(true));

            OneOnOneRoomController.StartGame();

            StopCoroutine(processCountDown(true));
            _countDownTransaction = false;
            SceneManager.Instance.StartCoroutine(SceneManager.Instance.EnterGameSceneAsync());
        }
        else
        {

            yield return StartCoroutine(processCountDown());

            OneOnOneRoomController.StartGame();

            StopCoroutine(processCountDown());
            _countDownTransaction = false;
            SceneManager.Instance.StartCoroutine(SceneManager.Instance.EnterGameSceneAsync());
        }
    }
    /// <summary>
    /// Shares _readyGameTransaction with processReadyGame while its request is pending. It reports
    /// failure through rpc: an answer error is copied into _userErrorCode so the caller's check
    /// sees it, and on success the answer is stored in rpc.Data.
    /// </summary>
    IEnumerator processSendStartGame(RPCContext rpc, bool isTimer)
    {
        _readyGameTransaction = true;

        yield return StartCoroutine(Network.Instance.RPC_StartGameReq(rpc, isTimer));

        _readyGameTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (0 != rpc._userErrorCode)
                {
                    ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode, null);
                    yield break;
                }
                break;
            default:
                if (ErrorDialog.CheckDefaultError(rpc._errorCode))
                {
                    yield break;
                }
                break;
        }

        obritia.Game.StartGameAns ans = Network.Instance.Deserialize<obritia.Game.StartGameAns>(rpc._ans);
        if (obritia.Common.ErrorCode.None != ans.errorCode)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null);
            rpc._userErrorCode = (uint)ans.errorCode;
            yield break;
        }

        rpc.Data = ans;
    }

    /// <summary>
    /// Needs the 1:1 room on the UI stack; without it the countdown ends at once and the caller
    /// goes straight on to start. It waits 1.5 s, shows the pending panel, then shows tiles 2, 1
    /// and 0 for one second each, about 4.5 s in total. On the host path the flag is left set for
    /// the caller to clear.
    /// </summary>
    IEnumerator processCountDown(bool isHost = false)
    {
        UIStackManager uim = UIStackManager.Instance;
        if (uim != null)
        {
            GameObject roomObj = uim.ObjectByTag("UISTACK_ONEONONEMATCHROOM");
            if (roomObj != null)
            {
                OneOnOneRoomController roomCtrl = roomObj.GetComponent<OneOnOneRoomController>();
                int count = 2;
                _countDownTransaction = true;
                yield return new WaitForSeconds(1.5f);
                roomCtrl._pendingDialogContent.SetActive(true);
                for (int i = count; i >= 0; i--)
                {
                    roomCtrl._countNum.TileIndex = i;
                    yield return new WaitForSeconds(1f);
                }
                if (isHost)
                {
                    yield break;
                }
                _countDownTransaction = false;
            }
            else
            {
                yield break;
            }
        }
        yield break;
    }
}
