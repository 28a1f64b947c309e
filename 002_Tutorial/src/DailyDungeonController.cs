/*
 * Drives the daily dungeon bottom menu. On show it saves the menu phase flags, lays out the
 * anchored widgets, resets the rank page cache and asks the server for dungeon info; on hide it
 * restores those flags. Each info answer resets the countdown base time, starts a ranking page
 * fetch and refreshes the floor, reward, retry and enter-next widgets, and that refresh restarts
 * one of two countdown coroutines. When a countdown reaches zero, it requests the info again.
 * Ranking pages of five come from RankRangeReq and are cached by page index. The reward button
 * opens a rank reward table with the user's row marked, and show and hide slide _animRoots
 * vertically while input is locked.
 */
using PridaRix;
using obritia.Common;
using obritia.Game;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//======================
// 던전의 정보를 나타냄.
public class DailyDungeonController : BottomMenuController
{
	/// <summary>
	/// Reward slot that adds a grade-colored item name label on top of the base BossRaidController
	/// reward slot.
	/// </summary>
	[System.Serializable]
	public class RewardItem : BossRaidController.RewardItem
	{
		public SpriteText	ItemName;

		/// <summary>
		/// Runs the base display first, then writes the name with a stack count of 1, colored by
		/// the item's grade.
		/// </summary>
		public override void Show(TorchItemDef.ItemData itemData)
		{
			base.Show(itemData);
			ItemName.Text = TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, ItemStatus.NORMAL, 1, itemData.IsGemGoldBP());
		}
	}

	// 관찰되는 프로퍼티들
	public EZScreenPlacement	_anchorLeft, _anchorRight;
	/// <summary>
	/// Each one is repositioned in initializeLobby, after the two screen anchors have been placed.
	/// </summary>
	public AnchoredManipulator[]	_anchored;
	/// <summary>
	/// Roots moved together along y by setTransformY during the show and hide animations.
	/// </summary>
	public GameObject[]			_animRoots;

	public SpriteText			_contentText;
	public GameObject			_torchLeftFx, _torchRightFx;
	/// <summary>
	/// Slots 0 to 4 hold the current page of five ranks, and slot 5 holds the user's own rank, as
	/// handleRankRangeAns fills them.
	/// </summary>
	public BossRaidController.RankItem[]	_rankItems;
	public TileButtonHandler	_pageUpButton;
	public TileButtonHandler	_pageDownButton;
	public SpriteText			_pageValue;

	public SpriteText			_currFloorName;
	public SpriteText			_currFloorLevel;
	public SpriteText			_currRestTime;
	public SpriteText			_currAccumScore;
	public SpriteText			_clearRewardTitle;
	/// <summary>
	/// Filled from the next floor's infoRewards in order; slots beyond that list are hidden.
	/// </summary>
	public RewardItem[]			_rewardItems;
	public TileButtonHandler	_rankingRewardButton;
	public TileButtonHandler	_retryButton;
	public SpriteText			_retryPriceValue;
	public TileButtonHandler	_enterNextButton;
	public SpriteText			_enterNextPriceValue;
	public SpriteText			_dungeonInfoDesc;

	public DialogBackgroundHelper	_rankRewardDialogContent;
	public SpriteText			_rrdTitleRank;
	public SpriteText			_rrdTitleReward;
	public BossRaidController.RankRewardRow[]	_rrdRows;
	public GameObject			_rrdSelectedRow;
	public UIScrollList			_rrdRowList;

	public DialogBackgroundHelper		_retryDialogContent;
	public SpriteText					_rdCount;
	public SpriteText					_rdAsk;

	// 상태 변수들.
	DailyDungeonInfoAns		_dungeonInfo		= null;
	/// <summary>
	/// While true, further info requests are dropped rather than queued.
	/// </summary>
	bool					_inTransaction		= false;
	/// <summary>
	/// Menu phase and stop-playing flags as they were before this menu was shown, restored when it
	/// is hidden.
	/// </summary>
	bool					_lastMenuPhase;
	bool					_lastIsStopPlaying;
	/// <summary>
	/// Total ranked users, capped at 100, so paging never goes past 20 pages of five.
	/// </summary>
	int						_currTotalRank		= 0;
	/// <summary>
	/// One-based page number; page 3 covers ranks 11 to 15.
	/// </summary>
	int						_pageIndex			= 1;
	/// <summary>
	/// Blocks page up and page down while a rank range request is in flight.
	/// </summary>
	bool					_inRankingTransaction	= false;
	bool					_inInfoTransaction		= false;
	/// <summary>
	/// Own rank and total count from the latest answer that included the user's rank, used to mark
	/// a row in the reward table; 0 disables the mark.
	/// </summary>
	int						_myRankForReward;
	int						_rankTotalForReward;
	/// <summary>
	/// Rank answers keyed by page index, cleared every time the menu is shown.
	/// </summary>
	Dictionary<int, RankRangeAns>	_rankRangeCache		= new Dictionary<int, RankRangeAns>();
	/// <summary>
	/// Time.time when the last info answer arrived; the server's remaining seconds count down from
	/// this point.
	/// </summary>
	float					_countDownBaseTime;

	/// <summary>
	/// Turns off the AudioListener on the local player character when one exists.
	/// </summary>
	void disableAudioListener()
	{
		Transform localPC = ObjectManager.Instance.GetLocalPC();
		if (null != localPC)
		{
			localPC.GetComponent<AudioListener>().enabled = false;
		}
	}

	/// <summary>
	/// Starts with empty content text, empty rank rows and placeholder dungeon widgets until the
	/// first answer arrives.
	/// </summary>
	void Awake()
	{
		_contentText.Text = string.Empty;
		foreach (BossRaidController.RankItem item in _rankItems) item.Clear();

		clearUIs();
	}

	/// <summary>
	/// Resets the dungeon widgets to "-" placeholders, disables both action buttons with their
	/// price labels hidden, and hides every reward slot.
	/// </summary>
	void clearUIs()
	{
		TorchStringTable strTab = TorchStringTable.Instance;
		_currFloorName.Text			= "-";
		_currFloorLevel.Text		= "-";
		_currRestTime.Text			= "-";
		_currAccumScore.Text		= "-";

		_retryButton.Text			= strTab.GetString("dungeon_retry_floor");
		_retryPriceValue.gameObject.SetActive(false);
		UIUtility.SetButtonEnabled(_retryButton, false);

		_enterNextButton.Text		= strTab.GetString("dungeon_start_floor");
		_enterNextPriceValue.gameObject.SetActive(false);
		UIUtility.SetButtonEnabled(_enterNextButton, false);

		foreach (RewardItem item in _rewardItems) item.Hide();
	}

	public override void Show(bool show, bool withAnim)
	{
		JDConfig jdConfig = JDConfig.Instance;
		if (show)
		{
			gameObject.SetActive(true);
			// The previous flags are read before SetMenuPhase overwrites them, so the hide branch
			// can restore them.
			_lastMenuPhase				= jdConfig.MenuPhase;
			_lastIsStopPlaying			= jdConfig.IsStopPlaying;
			jdConfig.SetMenuPhase(true, true);

			initializeLobby();
			// Ranks may have changed since the last opening, so cached pages and the page number
			// start over.
			_rankRangeCache.Clear();
			_pageIndex = 1;
			_rankRewardDialogContent.Hide();
			_retryDialogContent.Hide();

			// Started by name so that it can take its argument and so the string-based calls
			// elsewhere refer to the same routine.
			StartCoroutine("processDailyDungeonInfoReq", false);

			if (withAnim)
			{
				StartCoroutine(processShowAnimation());
			}
			else
			{
                // SceneManager의 초기화 과정에서 이 루틴을 타서 SceneManager와
                // SceneManager가 참조해야하는 프로퍼티들이 초기화되지 않은 상태이다.
                // 따라서 조심해서 사용해야 한다. Awake에서는 이를 위해 최소한의 링크 처리만 함.
                // TopMenuController.StartLobby에서 SceneManager 내부의 LobbyMode 정보로 첫 Menu를 강제로 띄울 때,
                // 그리고 Battle 씬 진입시에도 이 문제가 발생한다.
                SceneManager.PlaceLocalPCForUI(null, false);
				initAnimation();
			}
		}
		else
		{
			// Restores the flags saved when the menu was shown.
			jdConfig.SetMenuPhase(_lastMenuPhase, _lastIsStopPlaying);

			// The character is moved back to the village only when no other bottom menu remains.
			if (false == TopMenuController.HaveBottomMenu())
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
	/// Places both screen anchors first, because the usable width and the anchored manipulators
	/// read their positions.
	/// </summary>
	void initializeLobby()
	{
		// _anchored의 포지션을 성정하기 위해 _anchorLeft, _anchorRight의 Position을 정해줄 필요가 있다.
		_anchorLeft.PositionOnScreen();
		_anchorRight.PositionOnScreen();

		// Each anchor's local x minus its screen offset gives the screen edge it anchors to, and
		// the difference between the two edges is the usable width.
		float anchorLeftSx	= _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
		float anchorRightSx	= _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
		float usableSx		= anchorRightSx - anchorLeftSx;

		// The description may use the usable width minus its own x offset minus a fixed 370-unit
		// margin.
		_dungeonInfoDesc.maxWidth = usableSx - _dungeonInfoDesc.transform.localPosition.x - 370.0f;
		// Assigns the current text again so it is laid out once more under the new maxWidth.
		_dungeonInfoDesc.Text = _dungeonInfoDesc.Text;

		foreach (AnchoredManipulator manip in _anchored)
		{
			manip.Position();
		}
	}

	/// <summary>
	/// Opens a confirmation dialog for a paid floor retry that shows the used and maximum retry
	/// counts and the gem price.
	/// </summary>
	void onRetry()
	{
		// A non-null DB means the dialog is already open, so a second press does nothing.
		if (null != _retryDialogContent.DB)
		{
			return;
		}

        TorchStringTable strTab = TorchStringTable.Instance;
		_rdCount.Text = string.Format(strTab.GetString("dungeon_retry_count_f"), _dungeonInfo.rerunCount, _dungeonInfo.rerunMax);
        _rdAsk.Text = string.Format(strTab.GetString("dungeon_retry_ask"), PriceTable.DailyDungeonRerun_Gem);

		_retryDialogContent.Show
		(
			new DialogBackground.ButtonInfo[2] {
                new DialogBackground.ButtonInfo(strTab.GetString("close"), "DIALOG_BACKGROUND_BACK"),
				new DialogBackground.ButtonInfo(strTab.GetString("dungeon_retry_floor"), "DIALOG_BACKGROUND_YES", true, 0, DialogBackground.InfoIconType.TYPE_GEM, PriceTable.DailyDungeonRerun_Gem.ToString())},
			(DialogBackground db)
			=>
			{
				if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
				{
					// With too few gems, the error is shown and the dialog stays open.
					if (PridaRix.JDGameData.Gem < PriceTable.DailyDungeonRerun_Gem)
					{
						ErrorDialog.ShowNotEnoughGem();
						return;
					}

					_retryDialogContent.Hide();

					// Passing true makes the info request a paid retry; its answer carries isRerun
					// and the remaining gem balance.
					StartCoroutine("processDailyDungeonInfoReq", true);
				}
				else
				{
					_retryDialogContent.Hide();
				}
			}
		);
	}

	/// <summary>
	/// Starts the stage of the next floor; nextFloor is one-based, so floor 1 maps to
	/// floorInfos[0].
	/// </summary>
	void onStartNext()
	{
		if (null == _dungeonInfo) return;

		uint idx = _dungeonInfo.floorInfos[(int)_dungeonInfo.nextFloor - 1].stageIndex;
		// If that stage index is already the configured level, nothing is started.
		if (JDConfig.Instance._levelIndex == idx)
		{
			return;
		}

		SceneManager.Instance.StartCoroutine(SceneManager.Instance.ProcessStartDailyDungeon(idx));
	}

	/// <summary>
	/// Fetches the rank reward list unless there is no dungeon info yet or the reward dialog is
	/// already open.
	/// </summary>
	void onRewardButton()
	{
		if (null == _dungeonInfo) return;

        if (null != _rankRewardDialogContent.DB)
        {
            return;
        }

        StartCoroutine(processRankingRewardInfo());
    }

	/// <summary>
	/// Requests the dungeon info, a retry when retry is true, behind a spinner. A successful
	/// answer, or one whose only error is that the retry count has expired, is stored and drives
	/// the ranking fetch and the widget refresh. Other errors clear the widgets and show a dialog.
	/// </summary>
	IEnumerator processDailyDungeonInfoReq(bool retry)
	{
		if (_inTransaction)
		{
			yield break;
		}

		// Cleared right after the RPC returns, before the answer is examined, so an error never
		// leaves the guard set.
		_inTransaction = true;

		// wait
		RPCContext	rpc = new RPCContext();
        TorchSpinner.Instance.ShowSpinner();
        yield return StartCoroutine(
			Network.Instance.RPC_DailyDungeonInfoReq( rpc, retry ));
        TorchSpinner.Instance.ShowSpinner(false);

        _inTransaction = false;

		RPCContext.RPCError error = rpc._errorCode;
		switch (error)
		{
		case RPCContext.RPCError.NONE:
            DailyDungeonInfoAns		ans = Network.Instance.Deserialize<DailyDungeonInfoAns>(rpc._ans);
			// Any error first clears the widgets so stale floor data is not left on screen.
			if (ans.errorCode != ErrorCode.SUCCESS)
			{
                clearUIs();

				// During the ranking batch a wait dialog is shown, and closing it pops this menu
				// off the bottom menu stack.
				if (ans.errorCode == ErrorCode.SEASON_RANK_STAT)
				{
					clearUIs();
					ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, (DialogBackground db) =>
						{
							db.Hide();
							TopMenuController.PopBottomMenu();
						});
					yield break;
				}

				// An expired retry count is not treated as fatal: control falls through and the
				// answer is used like a successful one.
				if (ans.errorCode != ErrorCode.ERROR_DAILY_DUNGEON_RETRY_COUNT_EXPIRED)
				{
					ErrorDialog.ShowCommonError(ans.errorCode);
					yield break;
				}
			}
			
			// A pending rank reward in the answer is shown in its own dialog before the widgets
			// are refreshed.
			if (null != ans.userRankReward)
			{
				RankRewardDialogController.ShowRankReward("dungeon_user_rank_reward", ans.userRankReward);
			}
			_dungeonInfo = ans;
			// Remaining times in the answer count down from this moment, so the base time is reset
			// on every answer.
			_countDownBaseTime = Time.time;
			startGetRankRange();
			refreshDungeonInfo();

			// A paid retry changes the gem balance, so the stat bar is updated (the ranks were
			// fetched above).
			if (_dungeonInfo.isRerun)
			{
				PridaRix.JDGameData.Gem = _dungeonInfo.restGem;
				TopMenuController.UpdateStat();
			}

			yield break;
		}

		if (ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
	}

	static string floorStr(uint floor)
	{
		return floor.ToString();
	}

	/// <summary>
	/// Rebuilds the widgets from _dungeonInfo and restarts the matching countdown. A positive
	/// seasonId shows the open season; otherwise everything is cleared, the torch effects are
	/// turned off and the next-season countdown runs.
	/// </summary>
	void refreshDungeonInfo()
	{
		TorchStringTable strTab = TorchStringTable.Instance;

		// Both countdowns were started by name, so they can be stopped by name here; this keeps at
		// most one running after each refresh.
		StopCoroutine("processCountDown");
		StopCoroutine("processCountDownNextSeason");

		if (_dungeonInfo.seasonId > 0)
		{
			_currFloorName.Text = strTab.GetString(string.Format("dungeon_name_{0}", _dungeonInfo.dungeonType));

			// A nextFloor past the last floor means every floor has been played, so entering is
			// disabled and no rewards are shown.
			if (_dungeonInfo.nextFloor > _dungeonInfo.floorInfos.Count)
			{
				_currFloorLevel.Text		= "-";

				_enterNextButton.Text		= strTab.GetString("dungeon_start_floor");
				_enterNextPriceValue.gameObject.SetActive(false);
				UIUtility.SetButtonEnabled(_enterNextButton, false);

				foreach (RewardItem item in _rewardItems) item.Hide();
			}
			else
			{
				_currFloorLevel.Text		= string.Format(strTab.GetString("level_f"), _dungeonInfo.nextFloor);

				// The trailing line break adds a second, blank line to the label while the price
				// label is shown.
				_enterNextButton.Text = string.Format(strTab.GetString("dungeon_start_floor_f"), floorStr(_dungeonInfo.nextFloor)) + "\n ";
				UIUtility.SetButtonEnabled(_enterNextButton, true);
				_enterNextPriceValue.gameObject.SetActive(true);
				UIUtility.SetTextWithIconOnLeft(_enterNextPriceValue, PriceTable.DailyDungeon_Energy);

				// Reward ids of the next floor are matched to slots by position, so with 2 ids and
				// 4 slots, slots 2 and 3 are hidden.
				List<uint>	nextInfoRewards = _dungeonInfo.floorInfos[(int)_dungeonInfo.nextFloor - 1].infoRewards;
				int			k = 0;
				foreach (RewardItem item in _rewardItems)
				{
					if (k < nextInfoRewards.Count)
					{
						TorchItemDef.ItemData itemData = JDItemTable.GetItemData(nextInfoRewards[k]);
						item.Show(itemData);
					}
					else
					{
						item.Hide();
					}

					++k;
				}
			}
			
			_currAccumScore.Text		= string.Format("{0}/{1}", _dungeonInfo.todayPoint, _dungeonInfo.todayMaxPoint);

			// Retry needs at least one floor already played (nextFloor above 1) and a retry left;
			// for example, with nextFloor 3 and 1 of 2 retries used it is enabled.
			if (1 < _dungeonInfo.nextFloor && _dungeonInfo.rerunCount < _dungeonInfo.rerunMax)
            {
                _retryButton.Text = strTab.GetString("dungeon_retry_floor") + "\n "; 
                _retryPriceValue.gameObject.SetActive(true);
				UIUtility.SetTextWithIconOnLeft(_retryPriceValue, PriceTable.DailyDungeonRerun_Gem);
				UIUtility.SetButtonEnabled(_retryButton, true);
			}
			else
			{
				_retryButton.Text = strTab.GetString("dungeon_retry_floor");
				_retryPriceValue.gameObject.SetActive(false);
				UIUtility.SetButtonEnabled(_retryButton, false);
			}

			_torchLeftFx.SetActive(true);
			_torchRightFx.SetActive(true);
			StartCoroutine("processCountDown");
		}
		else
		{
            clearUIs();
            _torchLeftFx.SetActive(false);
			_torchRightFx.SetActive(false);
			StartCoroutine("processCountDownNextSeason");
		}
	}

	/// <summary>
	/// Updates the season and type timers once a second from the time passed since the last answer.
	/// When either timer reaches zero, it waits one more second and requests fresh info, which
	/// restarts a countdown through refreshDungeonInfo.
	/// </summary>
	IEnumerator processCountDown()
	{
		string	contentF = TorchStringTable.Instance.GetString("boss_remain_time_f");

		while (null != _dungeonInfo)
		{
            // Whole seconds elapsed; both remaining values are reduced by this same amount.
            int	secPassed		= (int)(Time.time - _countDownBaseTime);
			long typeSec		= _dungeonInfo.typeRemainSec - secPassed;
			long seasonSec		= _dungeonInfo.seasonRemainSec - secPassed;

            if (typeSec <= 0 || seasonSec <= 0)
            {
                yield return new WaitForSeconds(1.0f);
                break;
            }

            // Splits the season time into days, hours, minutes and seconds: 90061 gives 1 day,
            // daySec 3661, 1 hour, hourSec 61, so 1 minute and 1 second.
            long	daySec		= seasonSec % 86400;
			long	hourSec		= daySec % 3600;
			_contentText.Text		= string.Format(contentF, seasonSec / 86400, daySec / 3600, hourSec / 60, hourSec % 60);

			// The type timer has no day part, so 90061 seconds show as 25:01:01.
			hourSec = typeSec % 3600;
            _currRestTime.Text      = string.Format("{0:00}:{1:00}:{2:00}", typeSec / 3600, hourSec / 60, hourSec % 60);

			yield return new WaitForSeconds(1.0f);
		}

		// Also reached if _dungeonInfo becomes null, which ends the loop.
		StartCoroutine("processDailyDungeonInfoReq", false);

		yield break;
	}

	/// <summary>
	/// Shows the closed notice with hours, minutes and seconds until the next season, then requests
	/// fresh info once that time has passed.
	/// </summary>
	IEnumerator processCountDownNextSeason()
	{
		TorchStringTable st = TorchStringTable.Instance;
		string	contentF = TorchStringTable.Instance.GetString("top_vs_guild_limit_f");

		while (null != _dungeonInfo)
		{
            int	secPassed		= (int)(Time.time - _countDownBaseTime);
			long seasonSec		= _dungeonInfo.nextSeasonRestTime - secPassed;

            if (seasonSec <= 0)
            {
                yield return new WaitForSeconds(1.0f);
                break;
            }

			// 3725 seconds give 1 hour and hourSec 125, which shows as 2 minutes and 5 seconds.
			long	hourSec		= seasonSec % 3600;
			_contentText.Text		= st.GetString("dungeon_closed") + " " + string.Format(contentF, seasonSec / 3600, hourSec / 60, hourSec % 60);

			yield return new WaitForSeconds(1.0f);
		}

		StartCoroutine("processDailyDungeonInfoReq", false);

		yield break;
	}

	/// <summary>
	/// Requests the five ranks of the current page, together with the user's own rank.
	/// </summary>
	void startGetRankRange()
	{
		// Page 1 asks for ranks 1 to 5, and page 4 asks for ranks 16 to 20.
		StartCoroutine(processGetRankRange((_pageIndex - 1) * 5 + 1, _pageIndex * 5, true));
	}

	/// <summary>
	/// Moves one page back unless a request is pending or this is already page 1; a cached page is
	/// shown without a request.
	/// </summary>
	void onPageUp()
	{
		if (_inRankingTransaction || 1 == _pageIndex)
		{
			return;
		}
		--_pageIndex;

		if (false == _rankRangeCache.ContainsKey(_pageIndex))
		{
			startGetRankRange();
		}
		else
		{
			RankRangeAns	ans = _rankRangeCache[_pageIndex];
			handleRankRangeAns(ans);
		}
	}

	/// <summary>
	/// Moves one page forward while pages remain, reusing a cached answer when there is one.
	/// </summary>
	void onPageDown()
	{
        if (_inRankingTransaction)
        {
            return;
        }

		// Ceiling of total divided by five: 23 ranked users give 4 full pages plus 1, so 5 pages.
		int	totalPage = _currTotalRank / 5 + (0 < (_currTotalRank % 5) ? 1 : 0);
		if (_pageIndex >= totalPage)
		{
			return;
		}
		++_pageIndex;

		if (false == _rankRangeCache.ContainsKey(_pageIndex))
		{
			startGetRankRange();
		}
		else
		{
			RankRangeAns	ans = _rankRangeCache[_pageIndex];
			handleRankRangeAns(ans);
		}
	}

	/// <summary>
	/// Fetches a daily dungeon rank range for the current season. Default RPC errors and non-zero
	/// user error codes end the routine without changing the display.
	/// </summary>
	IEnumerator processGetRankRange(int startRank, int endRank, bool reqMyRank)
	{
		_inRankingTransaction = true;

		RPCContext		rpc = new RPCContext();
		yield return StartCoroutine(
			CommClient.Instance.RPC_RankRangeReq(
				rpc, 
				RankType.DAILY_DUNGEON, 
				false,
				startRank, endRank, reqMyRank,
				_dungeonInfo.seasonId, 0));

		_inRankingTransaction = false;

		RPCContext.RPCError		error = rpc._errorCode;
		if (ErrorDialog.CheckDefaultError(rpc._errorCode))
		{
			yield break;
		}
		if (rpc._userErrorCode != 0u)
		{
			yield break;
		}

		RankRangeAns	ans = Network.Instance.Deserialize<RankRangeAns>(rpc._ans);
		handleRankRangeAns(ans);
	}

	/// <summary>
	/// Shows one rank range answer: caches it, fills the own-rank slot when it is included, fills
	/// or clears the five page rows and updates the page label.
	/// </summary>
	void handleRankRangeAns(RankRangeAns ans)
	{
		if (ans.errorCode != ErrorCode.SUCCESS)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			return;
		}

		// Each answer is cached under the page index current when it arrives. A page whose fetch
		// failed is not cached, so onPageUp requests it again.
		if (false == _rankRangeCache.ContainsKey(_pageIndex))
		{
			_rankRangeCache.Add(_pageIndex, ans);
		}

		// The own-rank slot shows "-" when unranked, the plain rank up to 100, and a rounded
		// percentage above that.
		if (ans.reqMyRank)
		{
			BossRaidController.RankItem	item = _rankItems[5];
			uint	myRank = ans.myRank.rank;
			item.Fill(ans.myRank, false, false);
			if (0 == myRank)
			{
				item.RankValue.Text = "-";
			}
			else if (100 < myRank)
			{
				// Rank 250 of 1000 gives 100*250/1000 + 0.5 = 25.5, which truncates to 25 and
				// shows as "25.0%".
				item.RankValue.Text = string.Format("{0:0.0}%", (uint)(100.0f * (float)myRank / ans.totalCount + 0.5f));
			}
			else
			{
				item.RankValue.Text = myRank.ToString();
			}

			_myRankForReward = (int)myRank;
			_rankTotalForReward = (int)ans.totalCount;
		}
		// Paging is limited to the top 100 even when more users are ranked.
		_currTotalRank = Mathf.Min((int)ans.totalCount, 100);

		bool	hasRankSprite		= true;
		int		k = 0;
		foreach (RankInfo info in ans.infos)
		{
			_rankItems[k++].Fill(info, hasRankSprite, false);
		}

		// Rows left over on a short last page are cleared.
		for (; k < 5; ++k)
		{
			_rankItems[k].Clear();
		}

		// An empty ranking still shows "1/1".
		int		totalPage = _currTotalRank / 5 + (0 < (_currTotalRank % 5) ? 1 : 0);
		if (totalPage == 0)
		{
			totalPage = 1;
		}
		_pageValue.Text = string.Format("{0}/{1}", _pageIndex, totalPage);
	}

	/// <summary>
	/// Fetches the daily dungeon rank reward list behind a spinner and shows it when the answer
	/// succeeds.
	/// </summary>
	IEnumerator processRankingRewardInfo()
	{
		_inInfoTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        RPCContext	rpc = new RPCContext();
		yield return StartCoroutine(
			Network.Instance.RPC_RankRewardListReq( rpc, RankType.DAILY_DUNGEON ));
        TorchSpinner.Instance.ShowSpinner(false);

        _inInfoTransaction = false;

		if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, true))
		{
			yield break;
		}
		RankRewardListAns		ans = Network.Instance.Deserialize<RankRewardListAns>(rpc._ans);
		if (ans.errorCode != ErrorCode.SUCCESS)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		showRankingReward("dungeon_user_rank_reward", ans.rewards.rewards);
	}

	/// <summary>
	/// Fills the reward table rows from infoList in order, clears the unused rows, and places the
	/// selection marker on the first row whose rankMax covers the user's rank.
	/// </summary>
	void showRankingReward(string titleKey, List<RankRewardList.RewardPerRank> infoList)
	{
		if (null != _rankRewardDialogContent.DB)
		{
			return;
		}

		TorchStringTable	strTab = TorchStringTable.Instance;
		_rankRewardDialogContent._titleKey = titleKey;
		DialogBackground db = _rankRewardDialogContent.Show(null, false);
		_rrdTitleRank.Text = strTab.GetString("ranking");
		_rrdTitleReward.Text = db._TitleText.Text;
		_rrdSelectedRow.gameObject.SetActive(false);

		int	k = 0;
		RankRewardList.RewardPerRank	prevRang = null;
		// Separator between the two ends of a rank range, chosen by the current language.
		char	rangeSymbol = strTab.GetLangId() == Lang.KOREA ? '-' : '~';
		for (; k < _rrdRows.Length; ++k)
		{
			BossRaidController.RankRewardRow	row = _rrdRows[k];
			if (k < infoList.Count)
			{
				RankRewardList.RewardPerRank	reward = infoList[k];

				row.AssignRank(reward, prevRang, rangeSymbol, db._InfoTypeColor[0], db._InfoTypeColor[2]);
				prevRang = reward;

				// Once the marker is active, later rows are not checked, so only the first
				// matching row is marked.
				if (false == _rrdSelectedRow.gameObject.activeSelf &&
					0 != _myRankForReward &&
					0 != _rankTotalForReward)
				{
					if (reward.percent)
					{
						// Percentage rows compare the user's share of the total: rank 250 of 1000
						// gives 25, which matches a row with rankMax 30.
						float	userPercent = ((float)_myRankForReward * 100.0f/ (float)_rankTotalForReward);
						if (userPercent <= reward.rankMax)
						{
							_rrdSelectedRow.gameObject.SetActive(true);
							Vector3 localPos = _rrdSelectedRow.transform.localPosition;
							localPos.y = UIUtility.GetRelativeLocalPosition(row.RankText.transform, _rrdSelectedRow.transform).y;
							_rrdSelectedRow.transform.localPosition = localPos;
						}
					}
					else
					{
						if (_myRankForReward <= reward.rankMax)
						{
							_rrdSelectedRow.gameObject.SetActive(true);
							Vector3 localPos = _rrdSelectedRow.transform.localPosition;
							localPos.y = UIUtility.GetRelativeLocalPosition(row.RankText.transform, _rrdSelectedRow.transform).y;
							_rrdSelectedRow.transform.localPosition = localPos;
						}
					}
				}
			}
			else
			{
				row.Clear();
			}
		}

		(_rrdRowList.GetItem(0) as UIListItemContainer).ScanChildren();
		// The container is rescanned first so the list repositions using the new row contents.
		_rrdRowList.RepositionItems();
	}


	#region 인터페이스를 위한 internal 함수들

	/// <summary>
	/// Pushes this menu onto the bottom menu stack from its menu prefab and stack key.
	/// </summary>
	static public void ShowDailyDungeon()
	{
		TopMenuController.PushBottomMenu<DailyDungeonController>(
			"Menu_Daily",
			"UISTACK_DAILY");
	}

	/// <summary>
	/// Sets the local y of every animation root, keeping their x and z.
	/// </summary>
	void setTransformY(float y)
	{
		foreach (GameObject go in _animRoots)
		{
			Vector3 localPos = go.transform.localPosition;
			localPos.y = y;
			go.transform.localPosition = localPos;
		}
	}

	void initAnimation()
	{
		setTransformY(0);
	}

	/// <summary>
	/// Runs a 1.2-second show animation with input locked. The roots stay at -684 for 0.2 s, ease
	/// up to 0 over the next 0.15 s, then punch with a 60-unit amplitude for the remaining 0.85 s.
	/// </summary>
	IEnumerator processShowAnimation()
	{
		UIManager.instance.LockInput();

		EZAnimation.Interpolator	posAnimInterp		= EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
		EZAnimation.Interpolator	punchAnimInterp		= EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

		float accumTime = 0.0f;
		while (accumTime < 1.2f)
		{
			if (accumTime < 0.2f)
			{
				setTransformY(-684.0f);
			}
			else if (accumTime < 0.35f)
			{
				// The interpolator takes the elapsed time, the start value, the change and the
				// duration, so this goes from -684 to 0.
				setTransformY(posAnimInterp(accumTime - 0.2f,
									-684.0f, 684.0f,
									0.15f));
			}
			else
			{
				setTransformY(punchAnimInterp(accumTime - 0.35f,
										0.0f, 60.0f,
										0.85f));
			}

			yield return null;

            // Each step is capped at one thirtieth of a second, so a long frame slows the
            // animation instead of skipping parts of it.
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
        }

		// Snaps back to y 0 because the last punch frame may not end exactly there.
		initAnimation();
		TopMenuController.OnBottomMenuAnimationDone();

        SceneManager.PlaceLocalPCForUI(null, false);
        UIManager.instance.UnlockInput();
	}

	/// <summary>
	/// Slides the roots from 0 down to -684 over 0.15 s with input locked, then deactivates the
	/// menu.
	/// </summary>
	IEnumerator processHideAnimation()
	{
		UIManager.instance.LockInput();

		EZAnimation.Interpolator	posAnimInterp		= EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);

		float accumTime = 0.0f;
		while (accumTime < 0.15f)
		{
			setTransformY(posAnimInterp(accumTime,
								0.0f, -684.0f,
								0.15f));
			yield return null;

            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
        }

		UIManager.instance.UnlockInput();
		gameObject.SetActive(false);
	}
	#endregion
}
