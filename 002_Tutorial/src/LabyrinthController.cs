/*
 * Drives the labyrinth bottom-menu screen. Showing it saves and switches the menu phase, lays out
 * the anchored panels and starts a coroutine that requests labyrinth info from the server. From
 * that answer it fills the floor panel, the occupy and fairy dust stats and a season countdown.
 * The info answer also starts the first ranking page fetch; ranking pages are cached per page
 * index and moved through with the up and down buttons. Separate coroutines fetch the battle log
 * and the rank reward list into dialogs. _inTransaction keeps info and battle-log requests from
 * overlapping, _inRankingTransaction and _inInfoTransaction guard the ranking and reward requests,
 * and each countdown coroutine requests info again when its time runs out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Hashtable = System.Collections.Hashtable;

using PridaRix;
using obritia.Common;
using obritia.Game;

public class LabyrinthController : BottomMenuController
{
    /// <summary>
    /// One row of the battle log dialog, wired in the inspector. Show fills it from a log entry and
    /// places it at a vertical offset; Hide resets it to an empty, inactive row.
    /// </summary>
    [Serializable]
    public class BattleLogItem
    {
        public Transform ItemPanel;

        public SpriteText RankDiff;
        public AutoSimpleSprite WinLoseIcon;
        public AutoSimpleSprite ClassIcon;
        public SpriteText CharName;

        public SpriteText DateDiff;

        /// <summary>
        /// Character id of the opponent in this row, read by battleLogRowImpl to open the character
        /// detail; 0 marks an empty row that ignores taps.
        /// </summary>
        internal uint csn = 0;

        internal void Show(LabyrinthBattleLogAns.BattleLog info, float offset)
        {
            csn = info.otherCsn;

            Vector3 loc = ItemPanel.localPosition;

            ItemPanel.gameObject.SetActive(true);
            loc.y = offset;
            ItemPanel.localPosition = loc;

            // Only these four class values show an icon, and its tile index is the class value
            // minus one; any other value hides the icon.
            switch ((ClassType)info.otherClassType)
            {
                case ClassType.Guardian:
                case ClassType.Paladin:
                case ClassType.Hacker:
                case ClassType.Assassin:
                    ClassIcon.gameObject.SetActive(true);
                    ClassIcon.TileIndex = (int)info.otherClassType - 1;
                    break;

                default:
                    ClassIcon.gameObject.SetActive(false);
                    break;
            }

            CharName.SetLangId((Lang)info.otherLangId);
            CharName.Text = info.otherName;

            // A positive deltaFloor shows green text and tile 1. Zero or negative shows red text
            // with the sign flipped and tile 0, so a change of 0 shows as red 0.
            if (info.deltaFloor > 0)
            {
                RankDiff.Text = string.Format("[#00FF00]ⓤ{0:0}[#]", info.deltaFloor);

                WinLoseIcon.TileIndex = 1;
            }
            else
            {
                RankDiff.Text = string.Format("[#FF0000]ⓓ{0:0}[#]", -info.deltaFloor);

                WinLoseIcon.TileIndex = 0;
            }

            // deltaTime is in seconds and is split into whole days, hours within the day and
            // minutes within the hour; seconds are dropped. For example 90061 gives 90061/60 =
            // 1501 minutes, 1501/60 = 25 hours, so 1 day, 25 % 24 = 1 hour and 1501 % 60 = 1
            // minute, which uses the day/hour format.
            uint remainTime = info.deltaTime;

            uint days = remainTime / 60 / 60 / 24;
            uint hours = remainTime / 60 / 60 % 24;
            uint minutes = remainTime / 60 % 60;

            if (days > 0)
            {
                DateDiff.Text = string.Format(
                    TorchStringTable.Instance.GetString("labyrinth_battlelog_day_hour_f"), 
                    days, 
                    hours);
            }
            else if (hours > 0)
            {
                DateDiff.Text = string.Format(
                    TorchStringTable.Instance.GetString("labyrinth_battlelog_hour_minute_f"), 
                    hours, 
                    minutes);
            }
            else
            {
                DateDiff.Text = string.Format(
                    TorchStringTable.Instance.GetString("labyrinth_battlelog_minute_f"), 
                    minutes);
            }
        }

        /// <summary>
        /// Clearing csn makes a tap on this row do nothing; Y is reset to 0 before the panel is
        /// deactivated.
        /// </summary>
        internal void Hide()
        {
            csn = 0;

            Vector3 loc = ItemPanel.localPosition;

            loc.y = 0;
            ItemPanel.localPosition = loc;
            ItemPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both anchors are placed on screen in initializeLobby, and the gap between their local and
    /// screen positions sets the description width.
    /// </summary>
    public EZScreenPlacement _anchorLeft;
    public EZScreenPlacement _anchorRight;
    public AnchoredManipulator[] _anchored;

    /// <summary>
    /// Roots moved only along Y by the show and hide animations; 0 is the rest position and -684 is
    /// where the slide starts and ends.
    /// </summary>
    public GameObject[] _animRoots;

    public SpriteText _contentText = null;

    public GameObject _torchLeftFx;
    public GameObject _torchRightFx;

    public SpriteText _materialCount;

    /// <summary>
    /// Entries 0 to 4 are the five rows of the current page and entry 5 is the player's own rank,
    /// so the array needs at least six items.
    /// </summary>
    public BossRaidController.RankItem[] _rankItems;

    /// <summary>
    /// Ranking answers keyed by 1-based page index. Only answers with an OK error code are added,
    /// and an existing key is never overwritten.
    /// </summary>
    private Dictionary<int, RankRangeAns> _rankRangeCache = new Dictionary<int, RankRangeAns>();

    // page control button
    public TileButtonHandler _pageUpButton;
    public TileButtonHandler _pageDownButton;

    public SpriteText _pageValue;
    /// <summary>
    /// 1-based ranking page, five ranks per page, so page n covers ranks 5n-4 to 5n.
    /// </summary>
    private int _pageIndex = 1;

    /// <summary>
    /// Y step between battle log rows: row i sits at i times this value, so the default -50 stacks
    /// rows downward.
    /// </summary>
    public float _battleLogRowOffset = -50;

    public TileButtonHandler _prevFloorButton;
    public TileButtonHandler _nextFloorButton;

    public GameObject _infoRoot;
    public SpriteText _currFloorLevel;
    public SpriteText _currFloorClearTitle;
    public SpriteText _currFloorRewardMaterial;
    public SpriteText _currFloorRewardGold;
    public GameObject _currFloorCanOccupy;
    public GameObject _currFloorCannotOccupy;
    public SpriteText _currFloorOccupyReward;

    public SpriteText _occupiedFloorLevel;
    public SpriteText _fairyDustGenRate;
    public SpriteText _fairyDustStockInfo;
    public TileButtonHandler _rankingRewardButton;
    public TileButtonHandler _enterNextButton;

    public GameObject _battleLogNotiIcon;
    public GameObject _reapNotiIcon;

    public TileButtonHandler _reapButton;

    public SpriteText _enterNextPriceValue;

    public SpriteText _dungeonInfoDesc;

    // Ranking reward dialog related members.
    public DialogBackgroundHelper _rankRewardDialogContent;

    public SpriteText _rrdTitleRank;
    public SpriteText _rrdTitleReward;
    public BossRaidController.RankRewardRow[] _rrdRows;
    public GameObject _rrdSelectedRow;

    public UIScrollList _rrdRowList;

    // Battle log dialog
    public DialogBackgroundHelper _battleLogContent;
    /// <summary>
    /// Its length caps how many logs are shown; the onBattleLogRow handlers address indexes 0 to 9.
    /// </summary>
    public BattleLogItem[] _battleLogItems;
    public UIScrollList _battleLogItemList;

    /// <summary>
    /// Null until an info request succeeds. Every info request sets it back to null before checking
    /// errors, and the countdown loops end once it is null.
    /// </summary>
    private LabyrinthInfoAns _labyrinthInfo = null;
    private LabyrinthBattleLogAns _labyrinthBattleLog = null;

    /// <summary>
    /// Shared by the info and battle-log requests so that only one of them runs at a time; the reap
    /// and log buttons also check it.
    /// </summary>
    bool _inTransaction = false;
    /// <summary>
    /// Menu phase flags saved on show and restored on hide.
    /// </summary>
    bool _lastMenuPhase;
    bool _lastIsStopPlaying;

    /// <summary>
    /// Total rank count from the last ranking answer, capped at 100; it sets the page count.
    /// </summary>
    int _currTotalRank;
    bool _inRankingTransaction;
    bool _inInfoTransaction;
    /// <summary>
    /// Player rank and total count from the last answer that carried the player's rank; 0 in either
    /// leaves the reward dialog without a highlight.
    /// </summary>
    int _myRankForReward;
    int _rankTotalForReward;

    /// <summary>
    /// Time.time when the last info answer was applied; the countdowns subtract the whole seconds
    /// elapsed since then from the server's remaining times.
    /// </summary>
    private float _countDownBaseTime;

    /// <summary>
    /// Floor shown in the floor panel. 0 means none is chosen yet, so refreshDungeonInfo falls back
    /// to the first attackable floor.
    /// </summary>
    private uint _currFloor;
    private uint _currFloorStageIndex;

    /// <summary>
    /// Clears the countdown text and rank rows, and hides the info panel with the floor buttons
    /// disabled, until the first info answer arrives.
    /// </summary>
    void Awake()
    {
        _contentText.Text = string.Empty;

        foreach (BossRaidController.RankItem item in _rankItems)
        {
            item.Clear();
        }

        clearUIs();
    }

    /// <summary>
    /// Also called when an info or battle-log answer carries an error code.
    /// </summary>
    void clearUIs()
    {
        _infoRoot.SetActive(false);
        UIUtility.SetButtonEnabled(_prevFloorButton, false);
        UIUtility.SetButtonEnabled(_nextFloorButton, false);
    }

    /// <summary>
    /// Shows the held count of item 4010000u, the item whose count a reap answer sets to
    /// restFairyDust.
    /// </summary>
    private void refreshMaterialCount()
    {
        _materialCount.Text = JDGameData.GetItemCount(4010000u).ToString();
    }

    /// <summary>
    /// On show, the current menu phase flags are saved before switching, and the info request
    /// starts with reap off. Without animation the local character is placed for the UI at once;
    /// with animation processShowAnimation places it when it ends. On hide, the saved flags are
    /// restored.
    /// </summary>
    public override void Show(bool show, bool withAnim)
    {
        JDConfig config = JDConfig.Instance;

        if (show)
        {
            gameObject.SetActive(true);

            _lastMenuPhase = config.MenuPhase;
            _lastIsStopPlaying = config.IsStopPlaying;
            config.SetMenuPhase(true, true);

            initializeLobby();
            refreshMaterialCount();

            // Started by name so that onReapButton can stop it by the same name.
            StartCoroutine("processLabyrinthInfoReq", false);

            if (withAnim)
            {
                StartCoroutine(processShowAnimation());
            }
            else
            {
                SceneManager.PlaceLocalPCForUI();
                initAnimation();
            }
        }
        else
        {
            config.SetMenuPhase(_lastMenuPhase, _lastIsStopPlaying);

            // The local character goes back to the village only when no other bottom menu remains.
            if (TopMenuController.HaveBottomMenu() == false)
            {
                SceneManager.PlaceLocalPCForVillage(true);
            }

            if (withAnim)
            {
                StartCoroutine(processHideAnimation());
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The anchors are positioned before their offsets are read below, and the floor selection is
    /// reset so the next refresh starts from the first attackable floor.
    /// </summary>
    void initializeLobby()
    {
        _anchorLeft.PositionOnScreen();
        _anchorRight.PositionOnScreen();

        foreach (AnchoredManipulator manip in _anchored)
        {
            manip.Position();
        }

        // 하단 왼쪽/오른쪽 위치 보정된 거리에 맞게 너비 조정한다. dirty hack
        float x_left = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
        float x_right = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
        float xesp = x_right - x_left;

        // For example, a span of 1200 between the anchors with the description at x 100 gives 1200
        // - 100 - 200 - 170 = 730 as its maxWidth.
        _dungeonInfoDesc.maxWidth = xesp - _dungeonInfoDesc.transform.localPosition.x - 200f/*textOffset*/ - 170f/*padding*/;
        _dungeonInfoDesc.Text = _dungeonInfoDesc.Text;

        _currFloor = 0;
        _currFloorStageIndex = 0;
    }

    /// <summary>
    /// Ignored while the reward list request runs or while the reward dialog is open.
    /// </summary>
    void onRewardButton()
    {
        if (_inInfoTransaction || _rankRewardDialogContent.DB != null)
        {
            return;
        }

        StartCoroutine(processRankingRewardInfo());
    }

    void onEnterButton()
    {
        // The coroutine runs on SceneManager, so it is not tied to this menu object's active
        // state. It uses the floor and stage index set by the last refreshDungeonInfo, both 0
        // before that.
        SceneManager.Instance.StartCoroutine(SceneManager.Instance.ProcessStartLabyrinth(_currFloorStageIndex, _currFloor));
    }

    void onShopButton()
    {
        RuneShopDialogController.ShowRuneShop();
    }

    /// <summary>
    /// Needs a loaded info answer and no running request. Any pending info request is stopped by
    /// name, then one with reap on is started.
    /// </summary>
    void onReapButton()
    {
        if (_inTransaction || null == _labyrinthInfo)
        {
            return;
        }

        StopCoroutine("processLabyrinthInfoReq");
        StartCoroutine("processLabyrinthInfoReq", true);
    }

    /// <summary>
    /// Ignored while a request runs or while the battle log dialog is open.
    /// </summary>
    void onLogButton()
    {
        if (_inTransaction || _battleLogContent.DB != null)
        {
            return;
        }

        StopCoroutine("processLabyrinthBattleLogReq");
        StartCoroutine("processLabyrinthBattleLogReq");
    }

    /// <summary>
    /// Changes only the Y of each animation root and keeps X and Z.
    /// </summary>
    void setTransformY(float y)
    {
        foreach (GameObject obj in _animRoots)
        {
            Vector3 loc = obj.transform.localPosition;

            loc.y = y;
            obj.transform.localPosition = loc;
        }
    }

    void initAnimation()
    {
        setTransformY(0f);
    }

    /// <summary>
    /// Input stays locked for the whole animation. The roots hold at -684 for the first 0.2 s, ease
    /// up to 0 over the next 0.15 s with QuadraticOut (start -684, change +684), then punch around
    /// 0 with amplitude 60 for the remaining 0.85 s until 1.2 s.
    /// </summary>
    IEnumerator processShowAnimation()
    {
        UIManager.instance.LockInput();

        float accumTime = 0f;

        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
        EZAnimation.Interpolator punchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

        while (accumTime < 1.2f)
        {
            if (accumTime < 0.2f)
            {
                setTransformY(-684f);
            }
            else if (accumTime < 0.35f)
            {
                setTransformY(posAnimInterp(accumTime - 0.2f, -684f, 684f, 0.15f));
            }
            else
            {
                setTransformY(punchAnimInterp(accumTime - 0.35f, 0f, 60f, 0.85f));
            }

            yield return null;
            // Each frame counts at most 1/30 s, so a 0.1 s hitch advances the timeline by only
            // about 0.033 s and slows the animation instead of skipping parts of it.
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
        }

        // The punch curve's last sampled frame need not be at rest, so the roots are snapped back
        // to 0 before input is unlocked.
        initAnimation();
        TopMenuController.OnBottomMenuAnimationDone();
        SceneManager.PlaceLocalPCForUI();
        UIManager.instance.UnlockInput();
    }

    /// <summary>
    /// Eases the roots from 0 toward -684 over 0.15 s with QuadraticIn under locked input, then
    /// unlocks input and deactivates the menu.
    /// </summary>
    IEnumerator processHideAnimation()
    {
        UIManager.instance.LockInput();

        float accumTime = 0f;

        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);

        while (accumTime < 0.15f)
        {
            setTransformY(posAnimInterp(accumTime, 0f, -684f, 0.15f));

            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
        }

        UIManager.instance.UnlockInput();

        gameObject.SetActive(false);
    }

    public static void ShowLabyrinth()
    {
        // Pushes the menu under the UISTACK_LABYRINTH tag, the same tag getCtrl looks up.
        TopMenuController.PushBottomMenu<LabyrinthController>("Menu_Labyrinth", "UISTACK_LABYRINTH", null, 0.0f, false);
    }


    /// <summary>
    /// Returns at once if an info or battle-log request is already running. A socket error or
    /// timeout ends the request with no dialog from this method. An error answer clears the floor
    /// panel; a rank batch error shows a dialog whose button pops this menu, DUNGEON_CASE_CLOSED
    /// goes on to use the answer, and any other code shows a common error and stops.
    /// </summary>
    IEnumerator processLabyrinthInfoReq(bool reap)
    {
        if (_inTransaction)
        {
            yield break;
        }

        _inTransaction = true;

        RPCContext rpc = new RPCContext();
        TorchSpinner.Instance.ShowSpinner(true);
        yield return StartCoroutine(Network.Instance.RPC_LabyrinthInfoReq(rpc, reap));
        TorchSpinner.Instance.ShowSpinner(false);

        _inTransaction = false;
        // Cleared before any error check, so every failed request leaves no info, which also ends
        // a running countdown loop.
        _labyrinthInfo = null;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    yield break;
                }
            case RPCContext.RPCError.TIMEOUT:
                {
                    yield break;
                }
        }

        if (ErrorDialog.CheckDefaultError(rpc._errorCode, null))
        {
            yield break;
        }

        LabyrinthInfoAns ans = (LabyrinthInfoAns)Network.Instance.Deserialize<LabyrinthInfoAns>(rpc._ans);
        {
            if (ans.errorCode != ErrorCode.OK)
            {
                clearUIs();

                if (ans.errorCode == ErrorCode.IN_RANK_BATCH)
                {
                    ErrorDialog.ShowRankBatchError(
                        ans.rankBatchRestTime,
                        delegate (DialogBackground db)
                        {
                            db.Hide();
                            TopMenuController.PopBottomMenu();
                        });
                    yield break;
                }
                else if (ans.errorCode == ErrorCode.DUNGEON_CASE_CLOSED)
                {
                    
                }
                else
                {
                    ErrorDialog.ShowCommonError(ans.errorCode);
                    yield break;
                }
            }
        }

        // A pending rank reward is shown in its own dialog before the screen is updated.
        if (ans.userRankReward != null)
        {
            RankRewardDialogController.ShowRankReward("labyrinth_rank_reward", ans.userRankReward, null);
        }

        // Only a reap answer overwrites the local count; a plain refresh keeps it.
        if (reap)
        {
            JDGameData.SetItemCount(4010000u, ans.restFairyDust);
        }
        
        refreshMaterialCount();

        _labyrinthInfo = ans;

        // Restarts the countdown base for the remaining times in this answer.
        _countDownBaseTime = Time.time;

        // The ranking fetch reads seasonId from _labyrinthInfo, so it has to follow the assignment
        // above.
        startGetRankRange();

        refreshDungeonInfo();
    }

    /// <summary>
    /// A reward type equal to 4010000u shows its count on the material label; any other type shows
    /// it on the gold label.
    /// </summary>
    private void setClearReward(uint rewardType, uint stackCount)
    {
        if (4010000u == rewardType)
        {
            _currFloorRewardMaterial.gameObject.SetActive(true);
            _currFloorRewardMaterial.Text = stackCount.ToString();

            _currFloorRewardGold.gameObject.SetActive(false);
        }
        else
        {
            _currFloorRewardMaterial.gameObject.SetActive(false);

            _currFloorRewardGold.gameObject.SetActive(true);
            _currFloorRewardGold.Text = stackCount.ToString();
        }        
    }

    /// <summary>
    /// Both countdowns are stopped first so at most one is restarted. An active season (info
    /// present and seasonId above 0) fills the floor panel and stats and starts processCountDown;
    /// otherwise the panel is hidden and processCountDownNextSeason starts.
    /// </summary>
    void refreshDungeonInfo()
    {
        StopCoroutine("processCountDown");
        StopCoroutine("processCountDownNextSeason");

        TorchStringTable st = TorchStringTable.Instance;

        if (_labyrinthInfo != null && _labyrinthInfo.seasonId > 0)
        {
            uint occupyLevel = _labyrinthInfo.occupyFloor;

            int floorCount = _labyrinthInfo.attackableFloorInfos.Count;
            // floor 갯수 0
            if (floorCount <= 0)
            {
                _infoRoot.SetActive(false);
                _enterNextButton.Text = st.GetString("dungeon_start_floor");
                _enterNextPriceValue.gameObject.SetActive(false);
                UIUtility.SetButtonEnabled(_enterNextButton, false);
                UIUtility.SetButtonEnabled(_prevFloorButton, false);
                UIUtility.SetButtonEnabled(_nextFloorButton, false);
            }
            else
            {
                LabyrinthInfoAns.FloorInfo floorInfo = null;

                _infoRoot.SetActive(true);

                // The position of _currFloor in the list, not its floor number, decides whether
                // the prev and next buttons are enabled.
                for (int i = 0; i < floorCount; ++i)
                {
                    LabyrinthInfoAns.FloorInfo info = _labyrinthInfo.attackableFloorInfos[i];
                    if (info.floor == _currFloor)
                    {
                        floorInfo = info;

                        UIUtility.SetButtonEnabled(_prevFloorButton, i > 0);
                        UIUtility.SetButtonEnabled(_nextFloorButton, i < floorCount - 1);
                        break;
                    }
                }

                // For example, floors 5, 6 and 7 with no selection show floor 5 with prev disabled
                // and next enabled.
                if (_currFloor == 0)
                {
                    floorInfo = _labyrinthInfo.attackableFloorInfos[0];

                    UIUtility.SetButtonEnabled(_prevFloorButton, false);
                    UIUtility.SetButtonEnabled(_nextFloorButton, floorCount > 1);
                }

                // A nonzero _currFloor that is not in the list returns here, before the stats and
                // countdown below are refreshed.
                if (null == floorInfo)
                {
                    return;
                }

                _currFloor = floorInfo.floor;
                _currFloorStageIndex = floorInfo.stageIndex;

                _currFloorLevel.Text = string.Format(
                    st.GetString("labyrinth_floor_f"),
                    _currFloor);



                if (_currFloor < _labyrinthInfo.curFloor)
                {
                    // 이전최고층보다 낮은 층
                    _currFloorClearTitle.Text = st.GetString("dungeon_clear_reward");
                    setClearReward(floorInfo.secondClearRewardType, floorInfo.secondClearRewardCount);
                }
                else
                {
                    _currFloorClearTitle.Text = st.GetString("labyrinth_first_reward");
                    setClearReward(floorInfo.firstClearRewardType, floorInfo.firstClearRewardCount);
                }

                _currFloorCanOccupy.SetActive(floorInfo.isOccupyable);
                _currFloorCannotOccupy.SetActive(!floorInfo.isOccupyable);

                _currFloorOccupyReward.Text = floorInfo.fairyDustGenRate.ToString();

                _enterNextButton.Text = string.Format(st.GetString("dungeon_start_floor_f"), _currFloor.ToString()) + "\n ";
                UIUtility.SetButtonEnabled(_enterNextButton, true);
                _enterNextPriceValue.gameObject.SetActive(true);
                UIUtility.SetTextWithIconOnLeft(_enterNextPriceValue, PriceTable.Labyrinth_Energy);
            }

            // An occupied floor of 0 shows the none text.
            if (0 == occupyLevel)
            {
                _occupiedFloorLevel.Text = st.GetString("labyrinth_occupy_floor_none");
            }
            else
            {
                _occupiedFloorLevel.Text = string.Format(st.GetString("labyrinth_occupy_floor_f"), occupyLevel);
            }
            _fairyDustGenRate.Text = _labyrinthInfo.fairyDustGenRate.ToString();
            _fairyDustStockInfo.Text = string.Format("{0}/{1}", _labyrinthInfo.fairyDustStock, _labyrinthInfo.fairyDustStorageCapacity);
            _battleLogNotiIcon.SetActive(_labyrinthInfo.battleLogDirty);
            // The reap notice shows only when storage is full with a nonzero capacity, such as
            // stock 30 of 30.
            _reapNotiIcon.SetActive(_labyrinthInfo.fairyDustStorageCapacity > 0 && _labyrinthInfo.fairyDustStock == _labyrinthInfo.fairyDustStorageCapacity);
            // Reap is enabled whenever any stock is held, full or not.
            UIUtility.SetButtonEnabled(_reapButton, _labyrinthInfo.fairyDustStock != 0);

            _torchLeftFx.SetActive(true);
            _torchRightFx.SetActive(true);

            StartCoroutine("processCountDown");
        }
        else
        {
            _infoRoot.SetActive(false);
            UIUtility.SetButtonEnabled(_reapButton, false);
            UIUtility.SetButtonEnabled(_prevFloorButton, false);
            UIUtility.SetButtonEnabled(_nextFloorButton, false);

            _torchLeftFx.SetActive(false);
            _torchRightFx.SetActive(false);

            StartCoroutine("processCountDownNextSeason");
        }
    }

    /// <summary>
    /// Sorts by ascending deltaTime, so the log with the smallest deltaTime takes the first row.
    /// </summary>
    static int CompareBattleLogByTimeDelta(LabyrinthBattleLogAns.BattleLog lhs, LabyrinthBattleLogAns.BattleLog rhs)
    {
        return (int)(lhs.deltaTime - rhs.deltaTime);
    }

    /// <summary>
    /// Uses the same _inTransaction guard and error handling as the info request, with
    /// DUNGEON_CASE_CLOSED also going on to use the answer. A loaded log clears the notification
    /// dot and the dirty flag on the info answer.
    /// </summary>
    IEnumerator processLabyrinthBattleLogReq()
    {
        if (_inTransaction)
        {
            yield break;
        }

        _inTransaction = true;

        RPCContext rpc = new RPCContext();
        TorchSpinner.Instance.ShowSpinner(true);
        yield return StartCoroutine(Network.Instance.RPC_LabyrinthBattleLogReq(rpc));
        TorchSpinner.Instance.ShowSpinner(false);

        _inTransaction = false;
        _labyrinthBattleLog = null;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    yield break;
                }
            case RPCContext.RPCError.TIMEOUT:
                {
                    yield break;
                }
        }

        if (ErrorDialog.CheckDefaultError(rpc._errorCode, null))
        {
            yield break;
        }

        LabyrinthBattleLogAns ans = (LabyrinthBattleLogAns)Network.Instance.Deserialize<LabyrinthBattleLogAns>(rpc._ans);
        {
            if (ans.errorCode != ErrorCode.OK)
            {
                clearUIs();

                if (ans.errorCode == ErrorCode.DUNGEON_CASE_CLOSED)
                {
                    
                }
                else
                {
                    ErrorDialog.ShowCommonError(ans.errorCode);
                    yield break;
                }
            }
        }

        _labyrinthBattleLog = ans;
        _battleLogNotiIcon.SetActive(false);
        // _labyrinthInfo may be null here when the last info request failed.
        if (_labyrinthInfo != null)
        {
            _labyrinthInfo.battleLogDirty = false;
        }

        // With no logs only a notice is shown and the battle log dialog stays closed.
        if (ans.battleLogs.Count == 0)
        {
            // no log
            DialogBackground.ShowOKDialog("notice", "labyrinth_battlelog_nothing");
        }
        else
        {
            int cur = 0;
            float offset = 0;

            // Logs beyond the row count are dropped after sorting, and rows with no log are hidden
            // so their csn is 0.
            _labyrinthBattleLog.battleLogs.Sort(CompareBattleLogByTimeDelta);
            
            foreach (LabyrinthBattleLogAns.BattleLog log in _labyrinthBattleLog.battleLogs)
            {
                if (cur >= _battleLogItems.Length)
                {
                    break;
                }

                BattleLogItem item = _battleLogItems[cur++];
                item.Show(log, offset);

                offset += _battleLogRowOffset;
            }

            while (cur < _battleLogItems.Length)
            {
                _battleLogItems[cur++].Hide();
            }

            _battleLogItemList.UpdateCamera();

            _battleLogContent.Show(null, false);
        }
    }

    /// <summary>
    /// The remaining time is seasonRemainSec minus the whole seconds since the last info answer,
    /// shown once a second. For example 90061 with 61 s passed leaves 90000: 1 day, 1 hour, 0
    /// minutes, 0 seconds. At 0 it waits one second and requests info again; it also does so if the
    /// info answer becomes null.
    /// </summary>
    IEnumerator processCountDown()
    {
        string contentF = TorchStringTable.Instance.GetString("boss_remain_time_f");

		while (_labyrinthInfo != null)
		{
            int secPassed = (int)(Time.time - _countDownBaseTime);

            long seasonSec = _labyrinthInfo.seasonRemainSec - secPassed;
            if (seasonSec <= 0)
            {
                yield return new WaitForSeconds(1);
                break;
            }

            long days = seasonSec / (60 * 60 * 24);
            long hours = seasonSec / (60 * 60) % 24;
            long minutes = seasonSec / (60) % 60;
            long seconds = seasonSec % 60;

            _contentText.Text = string.Format(contentF, days, hours, minutes, seconds);

			yield return new WaitForSeconds(1.0f);
		}

        StartCoroutine("processLabyrinthInfoReq", false);
    }

    /// <summary>
    /// Like processCountDown but counts down nextSeasonRestTime, and hours are not folded into
    /// days: 90061 seconds show as 25 hours, 1 minute, 1 second.
    /// </summary>
    IEnumerator processCountDownNextSeason()
    {
        TorchStringTable st = TorchStringTable.Instance;
        string contentF = TorchStringTable.Instance.GetString("top_vs_guild_limit_f");

        while (_labyrinthInfo != null)
        {
            int secPassed = (int)(Time.time - _countDownBaseTime);

            long seasonSec = _labyrinthInfo.nextSeasonRestTime - secPassed;
            if (seasonSec <= 0)
            {
                yield return new WaitForSeconds(1);
                break;
            }

            long hours = seasonSec / (60 * 60);
            long minutes = seasonSec / (60) % 60;
            long seconds = seasonSec % 60;

            _contentText.Text = st.GetString("dungeon_closed") + " " + string.Format(contentF, hours, minutes, seconds);

            yield return new WaitForSeconds(1.0f);
        }
        
        
        StartCoroutine("processLabyrinthInfoReq", false);
    }

    void startGetRankRange()
    {
        // Page 3 requests ranks 11 to 15. The player's rank is requested with every page, so row 5
        // is refreshed on each fetch.
        StartCoroutine(processGetRankRange(((_pageIndex - 1) * 5) + 1, _pageIndex * 5, true));
    }

    /// <summary>
    /// Moves only when a floor numbered exactly one lower is in the attackable list, then redraws
    /// the floor panel. It reads _labyrinthInfo, which the floor buttons need before they are
    /// enabled.
    /// </summary>
    void onPrevFloor()
    {
        foreach (LabyrinthInfoAns.FloorInfo info in _labyrinthInfo.attackableFloorInfos)
        {
            if (info.floor == _currFloor - 1)
            {
                _currFloor--;
                refreshDungeonInfo();
                break;
            }
        }
    }

    void onNextFloor()
    {
        foreach (LabyrinthInfoAns.FloorInfo info in _labyrinthInfo.attackableFloorInfos)
        {
            if (info.floor == _currFloor + 1)
            {
                _currFloor++;
                refreshDungeonInfo();
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing on page 1 or while a ranking fetch runs, and uses the cached answer for the new
    /// page when one exists.
    /// </summary>
    void onPageUp()
    {
        if (_inRankingTransaction || _pageIndex == 1)
        {
            return;
        }

        // As in onPageDown, an uncached page needs the season id from the info answer.
        if (null == _labyrinthInfo && !_rankRangeCache.ContainsKey(_pageIndex - 1))
        {
            return;
        }

        _pageIndex--;

        // A lower page whose fetch failed is not in the cache, so it is requested again.
        if (!_rankRangeCache.ContainsKey(_pageIndex))
        {
            startGetRankRange();
        }
        else
        {
            handleRankRangeAns(_rankRangeCache[_pageIndex]);
        }
    }

    void onPageDown()
    {
        if (_inRankingTransaction)
        {
            return;
        }

        // Pages are the rank count divided by five, rounded up: 23 ranks give 4 + 1 = 5 pages. The
        // count is capped at 100, so there are at most 20 pages.
        int totalPage = (_currTotalRank / 5) + ((_currTotalRank % 5 > 0) ? 1 : 0);

        if (_pageIndex >= totalPage)
        {
            return;
        }

        // An uncached page needs the season id from the info answer.
        if (null == _labyrinthInfo && !_rankRangeCache.ContainsKey(_pageIndex + 1))
        {
            return;
        }

        _pageIndex++;

        if (!_rankRangeCache.ContainsKey(_pageIndex))
        {
            startGetRankRange();
        }
        else
        {
            handleRankRangeAns(_rankRangeCache[_pageIndex]);
        }
    }

    /// <summary>
    /// No spinner is shown. The flag is cleared before the error checks so that a failed fetch does
    /// not block paging, and a socket error, timeout or nonzero user error code ends the fetch
    /// silently.
    /// </summary>
    IEnumerator processGetRankRange(int startRank, int endRank, bool reqMyRank)
    {
        // load ranking
        _inRankingTransaction = true;

        RPCContext rpc = new RPCContext();


        yield return StartCoroutine(CommClient.Instance.RPC_RankRangeReq(
                rpc,
                RankType.LABYRINTH,
                false,
                startRank,
                endRank,
                reqMyRank,
                _labyrinthInfo.seasonId,
                0));
        
        // end of transaction
        _inRankingTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                yield break;
        }

        if (rpc._userErrorCode != 0)
        {
            yield break;
        }

        RankRangeAns ans = (RankRangeAns)Network.Instance.Deserialize<RankRangeAns>(rpc._ans);

       handleRankRangeAns(ans);
    }

    /// <summary>
    /// Applies an answer to the current page. It caches the answer under the current _pageIndex,
    /// fills rows 0 to 4 from the infos and clears the rest, and sets the page label.
    /// </summary>
    void handleRankRangeAns(RankRangeAns ans)
    {

        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            return;
        }

        if (false == _rankRangeCache.ContainsKey(_pageIndex))
        {
            _rankRangeCache.Add(_pageIndex, ans);
        }

        // handle my rank
        if (ans.reqMyRank)
        {
            BossRaidController.RankItem myRank = _rankItems[5];

            uint ranking = ans.myRank.rank;

            myRank.Fill(ans.myRank, false, false);

            // Rank 0 shows as a dash and, once stored, leaves the reward dialog without a
            // highlight.
            if (ranking == 0)
            {
                myRank.RankValue.Text = "-";
            }
            else if (ranking > 100)
            {
                // Ranks above 100 show as a percentage rounded to a whole number: rank 250 of 1000
                // gives 25 + 0.5, truncated to 25 and shown as 25.0%.
                myRank.RankValue.Text = string.Format("{0:0.0}%", (uint)(100 * (float)ranking / (float)ans.totalCount + 0.5f));
            }
            else
            {
                myRank.RankValue.Text = ranking.ToString();
            }

            _myRankForReward = (int)ranking;
            _rankTotalForReward = (int)ans.totalCount;
        }

        // Only the top 100 ranks are paged through, whatever the reported total.
        _currTotalRank = (int)Mathf.Min((int)ans.totalCount, 100);

        bool alterBg = true;
        
        int cur = 0;

        foreach (RankInfo info in ans.infos)
        {
            _rankItems[cur].Fill(info, alterBg, false);
            
            ++cur;
        }

        while (cur < 5)
        {
            _rankItems[cur].Clear();
            ++cur;
        }

        // An empty ranking still shows page 1/1.
        int totalPage = (_currTotalRank / 5) + ((_currTotalRank % 5 > 0) ? 1 : 0);
        if (totalPage == 0)
        {
            totalPage = 1;
        }

        _pageValue.Text = string.Format(
            "{0}/{1}",
            _pageIndex,
            totalPage);
    }

    /// <summary>
    /// _inInfoTransaction blocks repeated reward button presses while the list is loading; on
    /// success the reward dialog is filled.
    /// </summary>
    IEnumerator processRankingRewardInfo()
    {
        _inInfoTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(rpc, RankType.LABYRINTH));

        TorchSpinner.Instance.ShowSpinner(false);
        _inInfoTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    yield break;
                }
            case RPCContext.RPCError.TIMEOUT:
                {
                    yield break;
                }
        }

        if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, true))
        {
            yield break;
        }

        RankRewardListAns ans = (RankRewardListAns)Network.Instance.Deserialize<RankRewardListAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        showRankingReward("labyrinth_rank_reward", ans.rewards.rewards);
    }

    /// <summary>
    /// Fills the reward rows in list order, passing each one the entry before it, and clears rows
    /// past the end of the list. The highlight goes on the first row whose rankMax covers the
    /// player's rank, compared as a percentage for percent rows. For example, rank 30 of 1000 is
    /// 3%, which matches a percent row with rankMax 5 if no earlier row matched.
    /// </summary>
    void showRankingReward(string titleKey, List<RankRewardList.RewardPerRank> infoList)
    {
        if (_rankRewardDialogContent.DB != null)
        {
            return;
        }

        TorchStringTable st = TorchStringTable.Instance;

        _rankRewardDialogContent._titleKey = titleKey;
        DialogBackground db = _rankRewardDialogContent.Show(null, false);

        _rrdTitleRank.Text = st.GetString("ranking");
        _rrdTitleReward.Text = db._TitleText.Text;
        
        _rrdSelectedRow.gameObject.SetActive(false);

        int cur = 0;
        RankRewardList.RewardPerRank prevRank = null;

        // Japanese uses '-' between rank bounds and every other language uses '~'.
        char hyphen = st.GetLangId() == Lang.ja ? '-' : '~';

        while (cur < _rrdRows.Length)
        {
            BossRaidController.RankRewardRow row = _rrdRows[cur++];

            if (cur > infoList.Count)
            {
                row.Clear();
            }
            else
            {
                RankRewardList.RewardPerRank rank = infoList[cur - 1];
                row.AssignRank(rank, prevRank, hyphen, db._InfoTypeColor[0], db._InfoTypeColor[2]);
                prevRank = rank;

                // Once a row is highlighted, or if the player's rank is unknown, the remaining
                // rows are only filled.
                if (_rrdSelectedRow.gameObject.activeSelf
                    || _myRankForReward == 0
                    || _rankTotalForReward == 0)
                {
                    continue;
                }

                if (rank.percent)
                {
                    float rankPercent = _myRankForReward * 100.0f / _rankTotalForReward;
                    if (rankPercent > rank.rankMax)
                    {
                        continue;
                    }
                }
                else
                {
                    if (_myRankForReward > rank.rankMax)
                    {
                        continue;
                    }
                }

                // hilight
                _rrdSelectedRow.gameObject.SetActive(true);
                Vector3 pos = _rrdSelectedRow.transform.localPosition;
                // Aligns the highlight's Y with the row's rank text and keeps its X and Z.
                pos.y = UIUtility.GetRelativeLocalPosition(row.RankText.transform, _rrdSelectedRow.transform).y;
                _rrdSelectedRow.transform.localPosition = pos;
            }
        }


        (_rrdRowList.GetItem(0) as UIListItemContainer).ScanChildren();
        _rrdRowList.RepositionItems();
    }

#region battlelog 이벤트

    /// <summary>
    /// Ignores indexes past the row array and rows whose csn is 0.
    /// </summary>
    void battleLogRowImpl(int index)
    {
        if (index >= _battleLogItems.Length)
        {
            return;
        }

        BattleLogItem item = _battleLogItems[index];
        if (0 == item.csn)
        {
            return;
        }

        CharDetailDialogController.ShowCharDetail(item.csn);
    }

    void onBattleLogRow0()
    {
        // Each numbered handler forwards its fixed row index.
        battleLogRowImpl(0);
    }

    void onBattleLogRow1()
    {
        battleLogRowImpl(1);
    }

    void onBattleLogRow2()
    {
        battleLogRowImpl(2);
    }

    void onBattleLogRow3()
    {
        battleLogRowImpl(3);
    }

    void onBattleLogRow4()
    {
        battleLogRowImpl(4);
    }

    void onBattleLogRow5()
    {
        battleLogRowImpl(5);
    }

    void onBattleLogRow6()
    {
        battleLogRowImpl(6);
    }

    void onBattleLogRow7()
    {
        battleLogRowImpl(7);
    }

    void onBattleLogRow8()
    {
        battleLogRowImpl(8);
    }

    void onBattleLogRow9()
    {
        battleLogRowImpl(9);
    }

#endregion

#region static interface
    /// <summary>
    /// Finds the live controller through the UI stack tag, or null when the manager or the tagged
    /// object is missing.
    /// </summary>
    static LabyrinthController getCtrl()
    {
        UIStackManager uism = UIStackManager.Instance;
        if (uism != null)
        {
            GameObject objCtrl = uism.ObjectByTag("UISTACK_LABYRINTH");
            if (null != objCtrl)
            {
                return objCtrl.GetComponent<LabyrinthController>();
            }
        }

        return null;
    }

    /// <summary>
    /// Refreshes the material count only while the labyrinth menu exists.
    /// </summary>
    public static void UpdateStat()
    {
        LabyrinthController ctrl = getCtrl();
        if (ctrl != null)
        {
            ctrl.refreshMaterialCount(); 
        }
    }
#endregion
}
