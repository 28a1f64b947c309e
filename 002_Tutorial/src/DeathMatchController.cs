/*
 * Runs a ranking lobby with three ladder modes: personal, one-on-one and guild. Show lays out the
 * anchored widgets and settles the mode from the scene's TopContent on its first run. It then
 * requests one five-row page of rankings in a coroutine, and handleRankRangeAns fills the page
 * rows plus a sixth row for the player's own rank, caching each answer by page number. Changing
 * tabs clears that cache and resets paging. Reward buttons fetch reward lists into a scrolling
 * dialog and highlight the row that matches the rank or grade from the last ranking answer, while
 * pending reward popups chain through their own close callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using PridaRix;
using obritia;
using obritia.Game;
using obritia.Common;

public class DeathMatchController : BottomMenuController
{
	/// <summary>
	/// The two anchors bound the usable screen width; initializeLobby measures the distance between
	/// them to size the info description.
	/// </summary>
	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;

	public SpriteText _titleText;
	public SpriteText _descText;

	public TileButtonHandler _personalLadderTab;
	public TileButtonHandler _oneLadderTab;
	public TileButtonHandler _guildLadderTab;

	public MultiSimpleSprite _tabBackground;

	public SpriteText _ladderCharNameText;

	/// <summary>
	/// One row of the ladder table. Fill shows a RankInfo and Clear hides every widget the row
	/// owns; SubGradeIcon is touched by neither.
	/// </summary>
	[Serializable]
	public class RankItem
	{
		public SpriteText RankValue;

		public AutoSimpleSprite ClassIcon;
		public SpriteText NameValue;
		public AutoSimpleSprite GradeIcon;

		public AutoSimpleSprite SubGradeIcon;

		public SpriteText GuildValue;
		public SpriteText PointValue;
		public SpriteText KillValue;

		public TileButtonHandler CharInfoButton;
		public AtlasMappedSprite _guildEmblem;
		public AtlasMappedSprite _guildEmblemBG;

		/// <summary>
		/// Holds the entry from the most recent Fill so that a tap on the row's char-info button
		/// can open the detail dialog for its csn.
		/// </summary>
		private RankInfo _rankInfo = null;

		/// <summary>
		/// showDetail controls the char-info button and is forced off for empty entries.
		/// guildLadder chooses between a guild name with emblem and a character name, optional
		/// guild line and class icon. GradeIcon is left as it is, so its state comes from Clear or
		/// the prefab.
		/// </summary>
		public void Fill(RankInfo info, bool showDetail, bool guildLadder)
		{
			RankValue.Text = info.rank.ToString();
			RankValue.gameObject.SetActive(true);
			
			// A row with neither a character name nor a guild name counts as an unranked slot. It
			// shows the grey "not_exist" text in whichever label the ladder type uses. Both
			// strings must be non-null for the Length checks.
			bool isEmptyRank = info.name.Length == 0 && info.guildName.Length == 0;
			
			if (isEmptyRank)
			{
				string unknownStr = string.Format("{0}({1})", TorchColorTag.DarkGrey, TorchStringTable.Instance.GetString("not_exist"));

				if (guildLadder == true)
				{
					NameValue.gameObject.SetActive(false);

					GuildValue.gameObject.SetActive(true);
					GuildValue.SetLangId(info.guildLangId);
					GuildValue.Text = unknownStr;
					
					_guildEmblemBG.gameObject.SetActive(true);
					_guildEmblem.gameObject.SetActive(true);
					GetGuildEmblem(info);
				}
				else
				{
					NameValue.gameObject.SetActive(true);
					NameValue.SetLangId(info.langId);
					NameValue.Text = unknownStr;
					
					GuildValue.gameObject.SetActive(false);
					
					_guildEmblemBG.gameObject.SetActive(false);
					_guildEmblem.gameObject.SetActive(false);
				}
				
				ClassIcon.gameObject.SetActive(false);
				// An unranked slot has no character to inspect, so the char-info button is hidden
				// even when the caller asked for detail.
				showDetail = false;
			}
			else
			{
				if (guildLadder == true)
				{
					NameValue.gameObject.SetActive(false);

					GuildValue.gameObject.SetActive(true);
					GuildValue.SetLangId(info.guildLangId);
					GuildValue.Text = info.guildName;
					
					ClassIcon.gameObject.SetActive(false);

					// A guild row with an empty guild name keeps its label but hides both emblem
					// sprites, so no leftover emblem from an earlier Fill stays visible.
					if (info.guildName.Equals(String.Empty) == true)
					{
						_guildEmblemBG.gameObject.SetActive(false);
						_guildEmblem.gameObject.SetActive(false);
					}
					else
					{
						_guildEmblemBG.gameObject.SetActive(true);
						_guildEmblem.gameObject.SetActive(true);
						GetGuildEmblem(info);
					}
				}
				else
				{
					NameValue.gameObject.SetActive(true);
					NameValue.SetLangId(info.langId);
					if (info.guildName.Equals(String.Empty) == true)
					{
						NameValue.Text = info.name;
						GuildValue.gameObject.SetActive(false);

						_guildEmblemBG.gameObject.SetActive(false);
						_guildEmblem.gameObject.SetActive(false);
					}
					else
					{
						// The trailing and leading line breaks give both labels two lines, with
						// the character name on the first line and the guild name on the second.
						NameValue.Text = info.name + "\n ";
						GuildValue.SetLangId(info.guildLangId);
						GuildValue.Text =  " \n" + info.guildName;
						GuildValue.gameObject.SetActive(true);

						_guildEmblemBG.gameObject.SetActive(true);
						_guildEmblem.gameObject.SetActive(true);
						GetGuildEmblem(info);
					}

					// Only these five classes get an icon, and its tile index is the class value
					// minus one; for example, a classType of 3 selects tile 2. Any other value
					// hides the icon.
					switch ((TorchItemDef.CharClass)info.classType)
					{
						case TorchItemDef.CharClass.Warrior:
						case TorchItemDef.CharClass.Kunoichi:
						case TorchItemDef.CharClass.DevilHunter:
						case TorchItemDef.CharClass.Shaman:
						case TorchItemDef.CharClass.Savage:
							ClassIcon.gameObject.SetActive(true);
							ClassIcon.TileIndex = (int)info.classType - 1;
							break;
						default:
							ClassIcon.gameObject.SetActive(false);
							break;
					}
				}
			}

			// KillValue displays addPoint, not a kill count taken from the entry.
			PointValue.Text = info.point.ToString();
			PointValue.gameObject.SetActive(true);

			KillValue.Text = info.addPoint.ToString();
			KillValue.gameObject.SetActive(true);

			_rankInfo = info;
			// CharInfoButton may be unassigned on some rows, so it is null-checked here and in
			// Clear. The tap handler is attached only when the button is shown.
			if (null != CharInfoButton)
			{
				CharInfoButton.gameObject.SetActive(showDetail);
				if (showDetail == true)
				{
					CharInfoButton.SetInputDelegate(onCharInfoDelegate);
				}
			}
		}

		/// <summary>
		/// Hides and empties the row. Awake uses it to start blank, and handleRankRangeAns uses it
		/// for rows past the last returned entry.
		/// </summary>
		public void Clear()
		{
			_guildEmblemBG.gameObject.SetActive(false);
			_guildEmblem.gameObject.SetActive(false);

			RankValue.gameObject.SetActive(false);
			RankValue.Text = String.Empty;

			ClassIcon.gameObject.SetActive(false);

			NameValue.gameObject.SetActive(false);
			NameValue.Text = String.Empty;

			GuildValue.gameObject.SetActive(false);
			GuildValue.Text = String.Empty;

			GradeIcon.gameObject.SetActive(false);

			PointValue.gameObject.SetActive(false);
			PointValue.Text = String.Empty;

			KillValue.gameObject.SetActive(false);
			KillValue.Text = String.Empty;

			if (null != CharInfoButton)
			{
				CharInfoButton.gameObject.SetActive(false);
			}
		}

		public void onCharInfoDelegate(ref POINTER_INFO ptr)
		{
			// Only a tap opens the detail dialog; other pointer events on the button are ignored.
			// _rankInfo is set by Fill before the button is ever activated.
			if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
			{
				return;
			}
			CharDetailDialogController.ShowCharDetail(_rankInfo.csn);
		}

		/// <summary>
		/// Colours the emblem background and icon and picks the icon from the atlas using the
		/// entry's mark values. With no emblem manager the sprites keep whatever look they had.
		/// With a null atlas ID only the colours change.
		/// </summary>
		private void GetGuildEmblem(RankInfo charInfo)
		{
			GuildEmblemManager emblemManager = GuildEmblemManager.Instance;

			if (emblemManager == null)
			{
				return;
			}
			
			if (charInfo != null)
			{
				_guildEmblemBG.SetColor(emblemManager.GetBGColor(charInfo.markBGColor));
				_guildEmblem.SetColor(emblemManager.GetIconColor(charInfo.markColor));
				string s = emblemManager.GetIconAtlasID(charInfo.markType);
				if (s != null)
				{
					_guildEmblem.SetAtlasMappedID(s);
				}
			}
		}
	};
	/// <summary>
	/// Rows 0 to 4 are the current page and row 5 is the player's own rank, so the array needs at
	/// least six entries.
	/// </summary>
	public RankItem[] _ladderRankItems;
	public TileButtonHandler _ladderNextButton;
	public TileButtonHandler _ladderPrevButton;
	public SpriteText _ladderPageValue;

	public AnchoredManipulator[] _anchored;

	[Serializable]
	public class StatItem
	{
		public SpriteText StatTitle;
		public SpriteText StatValue;
	};

	/// <summary>
	/// Ten labels, indices 0 to 9, filled in a fixed order by refreshLadderRecords.
	/// </summary>
	public SpriteText[] _statValues;

	public SpriteText _infoTitle;
	public SpriteText _infoDesc;

	public TileButtonHandler _startButton;
	public SpriteText _ticketCount;
	
	public DialogBackgroundHelper _rankRewardDialogContent;

	public SpriteText _rrdTitleRank;
	public SpriteText _rrdTitleReward;
	/// <summary>
	/// The reward dialog shows at most this many rows; reward entries beyond its length are not
	/// displayed.
	/// </summary>
	public BossRaidController.RankRewardRow[] _rrdRows;
	public GameObject _rrdSelectedRow;
	public UIScrollList _rrdRowList;
	public ScrollListWatcher _rrdRowListWatcher;
	
	public AudioClip _tierUpSound;
	
	public enum DeathMatchMode
	{
		MODE_PERSONAL = 0,
		MODE_ONEONONE,
		MODE_GUILD
	};

	/// <summary>
	/// _matchMode is the ladder shown now and changes with the tabs. _matchModeBase is fixed from
	/// the scene on the first refreshTab and picks the title and the dialog the start button opens.
	/// </summary>
	public DeathMatchMode _matchMode = DeathMatchMode.MODE_PERSONAL;
	private DeathMatchMode _matchModeBase = DeathMatchMode.MODE_PERSONAL;

	/// <summary>
	/// Static flag read once by Start; when set, the lobby immediately reopens one-on-one matching
	/// and then clears it.
	/// </summary>
	public static bool is_replay = false;

	/// <summary>
	/// One-based page number; page p covers ranks 5p-4 to 5p.
	/// </summary>
	private int _pageIndex = 1;
	/// <summary>
	/// Total ranked count from the last answer, capped at 100; it bounds page-down.
	/// </summary>
	private int _currTotalRank;
	/// <summary>
	/// Makes the scene's TopContent decide the mode only on the first refreshTab of this instance;
	/// later calls keep the tab the user chose.
	/// </summary>
	private bool _matchModeChecked = false;
	/// <summary>
	/// Set while a ranking request is in flight so that paging is ignored until it finishes.
	/// </summary>
	private bool _inRankingTransaction = false;
	/// <summary>
	/// Set while a reward list is being fetched so that a second press of either reward button is
	/// ignored.
	/// </summary>
	private bool _inInfoTransaction = false;

	/// <summary>
	/// Seconds left in the week or season, counted down by processRemainTimeDisplay.
	/// </summary>
	private float _restTime = 0;

	/// <summary>
	/// Player rank and total from the last answer that carried the player's own rank, used to pick
	/// the highlighted reward row. Zero in either means unknown and disables the highlight.
	/// refreshTab resets both.
	/// </summary>
	private int _myRankForReward = 0;
	private int _rankTotalForReward = 0;

	// 1 => page 1, page 1 page data
	private Dictionary<int, RankRangeAns> _rankRangeCache = new Dictionary<int, RankRangeAns>();

	public override bool NeedTicketCount
	{
		get
		{
			// The lobby always asks the bottom menu to show the ticket count.
			return true;
		}
	}
	
	private void Awake()
	{
		// Rows start hidden so that nothing from the prefab shows before the first ranking answer
		// arrives.
		foreach (RankItem item in _ladderRankItems)
		{
			item.Clear();
		}

		TorchStringTable stringTable = TorchStringTable.Instance;

		_personalLadderTab.Text = stringTable.GetString("death_tab_personal");
		_oneLadderTab.Text = stringTable.GetString("top_vs_1on1_title");
		_guildLadderTab.Text = stringTable.GetString("death_tab_guild");

		_ladderPageValue.Text = String.Empty;

		_descText.Text = String.Empty;
		
		// The appended line break and space make the label span two lines, leaving its text on the
		// first line.
		_startButton.Text = stringTable.GetString("death_start") + "\n ";
		
		UIUtility.SetTextWithIconOnLeft(_ticketCount, 1);
	}

	/// <summary>
	/// Turns off the AudioListener on the local player character's transform, and does nothing when
	/// there is no local character.
	/// </summary>
	private void disableAudioListener()
	{
		Transform trsPC = ObjectManager.Instance.GetLocalPC();
		if (null != trsPC)
		{
			Behaviour behaviour = trsPC.GetComponent<AudioListener>();
			behaviour.enabled = false;
		}
	}
	
	private void Start()
	{
		disableAudioListener();
		// Replay path: opens the one-on-one versus dialog, asks it to replay matching when the
		// dialog exists, then clears the flag so this happens only once.
		if (is_replay == true)
		{
			VersusDialogController.ShowOneLadder();
			VersusDialogController ctrl = VersusDialogController.GetCtrl();
			if (ctrl != null)
			{
				ctrl.ReplayMatching();
			}
			is_replay = false;
		}
	}
	
	
	/// <summary>
	/// The order matters: layout runs in initializeLobby before refreshTab assigns the info
	/// description, so the text wraps to the new maxWidth. refreshTab starts the ranking request,
	/// and refreshLadderRecords reads stats already held in the context. Hiding only resets the top
	/// menu stat and does not deactivate this object.
	/// </summary>
	public override void Show(bool show, bool withAnim)
	{
		if (show)
		{
			base.gameObject.SetActive(show);
			JDConfig.Instance.SetMenuPhase(true, true);
			
			SceneManager.PlaceLocalPCForUI();
			disableAudioListener();
			initializeLobby();
			_rankRewardDialogContent.Hide();
			refreshTab();
			refreshLadderRecords();

			StartCoroutine(processRemainTimeDisplay());

			showPendingPopup();

			TopMenuController.UpdateStat(_matchMode == DeathMatchMode.MODE_ONEONONE);
		}
		else
		{
			TopMenuController topMenu = FindObjectOfType(typeof(TopMenuController)) as TopMenuController;
			if (topMenu != null)
			{
				topMenu.updateStat(false);
			}
		}
	}

	/// <summary>
	/// Reads RestTime once, then subtracts the real time that actually passed across each
	/// one-second wait instead of assuming exactly one second. The loop ends when the value drops
	/// below zero or season info is missing. For example, 90061 seconds shows 1 day, 1 hour and 1
	/// minute. Week 4 switches to the season-end text.
	/// </summary>
	private IEnumerator processRemainTimeDisplay()
	{
		_restTime = DeathMatchContext.Instance.RestTime;

		while(_restTime >= 0)
		{
			TimeSpan ts = TimeSpan.FromSeconds((double)_restTime);
			DeathMatchSeasonInfo seasonInfo = DeathMatchContext.Instance.SeasonInfo;
			if(seasonInfo == null)
			{
				yield break;
			}
			bool lastWeek = seasonInfo.week == 4u;

			_descText.Text = string.Format(
				TorchStringTable.Instance.GetString(lastWeek ? "death_season_rest_times" : "death_week_rest_times"),
				ts.Days,
				ts.Hours,
				ts.Minutes
				);

			float before = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(1.0f);
			float delta = Time.realtimeSinceStartup - before;
			_restTime -= delta;
		}
	}
	
	private void initializeLobby()
	{
		_anchorLeft.PositionOnScreen();
		_anchorRight.PositionOnScreen();

		// Each value is the local x minus the screen position, which gives both anchors a common
		// origin. For example, -480 and 480 give a width of 960. With the description at x=100,
		// its maxWidth becomes 960-100-230 = 630.
		float tempLeft = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
		float tempRight = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;

		float width = tempRight - tempLeft;

		_infoDesc.maxWidth = width - _infoDesc.transform.localPosition.x - 230;

		// The anchored manipulators reposition after the anchors have been placed on screen.
		foreach(AnchoredManipulator man in _anchored)
		{
			man.Position();
		}
	}

	private void refreshTab()
	{
		// On the first call the mode comes from the scene's TopContent: the personal and
		// one-on-one tags map to their modes, and any other content means guild.
		if(!_matchModeChecked)
		{
			SceneManager sceneManager = SceneManager.Instance;
			if (sceneManager.TopContent.Equals("DEATHMATCH_TAB_PERSONAL") == true) 
			{
				_matchMode = DeathMatchMode.MODE_PERSONAL;
			} 
			else if (sceneManager.TopContent.Equals("DEATHMATCH_TAB_ONEONONE") == true) 
			{
				_matchMode = DeathMatchMode.MODE_ONEONONE;
			}
			else 
			{
				_matchMode = DeathMatchMode.MODE_GUILD;
			}
			_matchModeBase = _matchMode;
			_matchModeChecked = true;
		}

		// Cached pages belong to the previous mode, so the cache, the page number and the reward
		// rank are all reset before page 1 is requested again.
		_rankRangeCache.Clear();
		_pageIndex = 1;
		_myRankForReward = 0;
		_rankTotalForReward = 0;

		TorchStringTable stringTable = TorchStringTable.Instance;
		if (stringTable != null)
		{
			_personalLadderTab.gameObject.SetActive(true);
			_oneLadderTab.gameObject.SetActive(true);
			_guildLadderTab.gameObject.SetActive(true);
			
			// One-on-one hides the other two tabs, while personal and guild hide only the
			// one-on-one tab, so users can switch only between personal and guild. Guild uses the
			// second background tile and labels the name column as the guild.
			switch (_matchMode)
			{
			case DeathMatchMode.MODE_PERSONAL:
				
				_oneLadderTab.gameObject.SetActive(false);
				
				_tabBackground.TileIndex = 0;
				_infoTitle.Text = stringTable.GetString("death_info_title_personal");
				_infoDesc.Text = stringTable.GetString("death_info_personal");
				_ladderCharNameText.Text = stringTable.GetString("death_rank_name");
				break;

			case DeathMatchMode.MODE_ONEONONE:
				
				_personalLadderTab.gameObject.SetActive(false);
				_guildLadderTab.gameObject.SetActive(false);
				
				_tabBackground.TileIndex = 0;
				_infoTitle.Text = stringTable.GetString("death_info_title_1on1");
				_infoDesc.Text = stringTable.GetString("death_info_1on1");
				_ladderCharNameText.Text = stringTable.GetString("death_rank_name");
				break;
			
			case DeathMatchMode.MODE_GUILD:
				
				_oneLadderTab.gameObject.SetActive(false);
				
				_tabBackground.TileIndex = 1;
				_infoTitle.Text = stringTable.GetString("death_info_title_guild");
				_infoDesc.Text = stringTable.GetString("death_info_guild");
				_ladderCharNameText.Text = stringTable.GetString("guild_name");
				break;
			
			default:
				break;
			}

			startGetRankRange(_matchMode);

			// The title follows the base mode, so it stays the same when the user switches between
			// the personal and guild tabs.
			switch (_matchModeBase)
			{
			case DeathMatchMode.MODE_PERSONAL:
				
				_titleText.Text = stringTable.GetString("death_title_personal");
				break;
			case DeathMatchMode.MODE_ONEONONE:
				
				_titleText.Text = stringTable.GetString("death_title_1on1");
				break;

			case DeathMatchMode.MODE_GUILD:

				_titleText.Text = stringTable.GetString("death_title_guild");
				break;
			
			default:
				break;
			}
		}
	}

	/// <summary>
	/// Fills the ten stat labels from the context's ladder record: grade names, points, kills,
	/// deaths and K/D ratios. A ratio shows "-" when deaths are zero; for example, 7 kills and 2
	/// deaths give "3.50".
	/// </summary>
	private void refreshLadderRecords()
	{
		TorchStringTable stringTable = TorchStringTable.Instance;
		DeathMatchContext dac = DeathMatchContext.Instance;
		DeathMatchLadderRecord record = dac.LadderRecord;

		_statValues[0].Text = stringTable.GetString("death_gradename_" + record.seasonGrade);
		_statValues[1].Text = record.seasonPoint.ToString();
		
		_statValues[2].Text = record.seasonKill.ToString();
		_statValues[3].Text = record.seasonDeath.ToString();
		
		_statValues[4].Text = record.seasonDeath == 0u ? "-" : string.Format("{0:0.00}", (float)record.seasonKill / (float)record.seasonDeath);
		_statValues[5].Text = stringTable.GetString("death_gradename_" + record.accumMaxGrade);

		_statValues[6].Text = record.accumKill.ToString();
		_statValues[7].Text = record.accumDeath.ToString();

		_statValues[8].Text = record.accumDeath == 0u ? "-" : string.Format("{0:0.00}", (float)record.accumKill / (float)record.accumDeath);
		
		_statValues[9].Text = record.seasonRank.ToString();
	}

	private void onPageUp()
	{
		// Ignored while a request is in flight or when already on the first page.
		if(_inRankingTransaction || _pageIndex == 1)
		{
			return;
		}

		_pageIndex--;
		// A page below the current one is read from the cache; one whose fetch failed is
		// requested again.
		if(!_rankRangeCache.ContainsKey(_pageIndex))
		{
			startGetRankRange(_matchMode);
		}
		else
		{
			handleRankRangeAns(_rankRangeCache[_pageIndex]);
		}
	}

	private void onPageDown()
	{
		if(_inRankingTransaction)
		{
			return;
		}

		// Computes the page count with ceiling division; a total of 23 gives 4 + 1 = 5 pages.
		// Because the total is capped at 100, there are at most 20 pages. Before any answer
		// arrives the total is 0, so paging down does nothing.
		int maxPageIndex = _currTotalRank / 5 + (_currTotalRank % 5 > 0 ? 1 : 0);
		if(_pageIndex >= maxPageIndex)
		{
			return;
		}

		_pageIndex++;
		if(!_rankRangeCache.ContainsKey(_pageIndex))
		{
			startGetRankRange(_matchMode);
		}
		else
		{
			handleRankRangeAns(_rankRangeCache[_pageIndex]);
		}
	}
	
	// 탭 핸들러
	private void onTabPersonal()
	{
		// Re-selecting the current tab does nothing; a new tab makes refreshTab discard the cache
		// and request page 1 of that ladder.
		if(_matchMode == DeathMatchMode.MODE_PERSONAL)
		{
			return;
		}
		
		_matchMode = DeathMatchMode.MODE_PERSONAL;
		refreshTab();
	}

	private void onTabOne()
	{
		if (_matchMode == DeathMatchMode.MODE_ONEONONE)
		{
			// Same pattern as the personal tab: a no-op when one-on-one is already shown,
			// otherwise a full refresh from page 1.
			return;
		}

		_matchMode = DeathMatchMode.MODE_ONEONONE;
		refreshTab();
	}

	private void onTabGuild()
	{
		// Same pattern as the personal tab: a no-op when guild is already shown, otherwise a full
		// refresh from page 1.
		if(_matchMode == DeathMatchMode.MODE_GUILD)
		{
			return;
		}
		
		_matchMode = DeathMatchMode.MODE_GUILD;
		refreshTab();
	}

	public void onStartButton()
	{
		// A full inventory blocks matchmaking before any dialog opens. The dialog is chosen by the
		// base mode, not the tab currently shown.
		if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
		{
			ErrorDialog.ShowInvenFull();
			return;
		}

		if(_matchModeBase == DeathMatchMode.MODE_PERSONAL)
		{
			VersusDialogController.ShowPersonalLadder();
		}		
		else if(_matchModeBase == DeathMatchMode.MODE_ONEONONE)
		{
			VersusDialogController.ShowOneLadder();
		}
		else
		{
			VersusDialogController.ShowGuildLadder();
		}
	}

	// 일일 결투장 랭킹 가저오기
	private void startGetRankRange(DeathMatchMode mode)
	{
		// Converts the page to an inclusive rank range; for example, page 3 requests ranks 11 to
		// 15. The player's own rank is always requested as well.
		StartCoroutine(processGetRankRange(mode, (_pageIndex - 1) * 5 + 1, _pageIndex * 5, true));
	}

	/// <summary>
	/// Sends one ranking request for the given mode and range, passing the context's current season
	/// number and week. Guild passes true where the other modes pass false. A successful answer
	/// goes to handleRankRangeAns, which caches it under _pageIndex at the time it arrives.
	/// </summary>
	private IEnumerator processGetRankRange(DeathMatchMode mode, int startRank, int endRank, bool reqMyRank)
	{
		_inRankingTransaction = true;

		RPCContext rpc = new RPCContext();

		switch (mode)
		{
			case DeathMatchMode.MODE_PERSONAL:
				yield return StartCoroutine(CommClient.Instance.RPC_RankRangeReq(
					rpc,
					RankType.RT_DEATH,
					false,
					startRank,
					endRank,
					reqMyRank,
					DeathMatchContext.Instance.SeasonInfo.seasonNo,
					DeathMatchContext.Instance.SeasonInfo.week));
				break;
		
			case DeathMatchMode.MODE_GUILD:
				yield return StartCoroutine(CommClient.Instance.RPC_RankRangeReq(
					rpc,
					RankType.RT_GUILD_DEATH,
					true,
					startRank,
					endRank,
					reqMyRank,
					DeathMatchContext.Instance.SeasonInfo.seasonNo,
					DeathMatchContext.Instance.SeasonInfo.week));
				break;
			
			case DeathMatchMode.MODE_ONEONONE:
				yield return StartCoroutine(CommClient.Instance.RPC_RankRangeReq(
					rpc,
					RankType.RT_1ON1,
					false,
					startRank,
					endRank,
					reqMyRank,
					DeathMatchContext.Instance.SeasonInfo.seasonNo,
					DeathMatchContext.Instance.SeasonInfo.week));
				break;

			default:
				break;
		}

		// The flag is cleared before the result is checked, so paging works again even after a
		// failed request.
		_inRankingTransaction = false;
		switch (rpc._errorCode)
		{
			// Socket and timeout failures are dropped without a dialog and leave the displayed
			// page unchanged. Other server errors show the common error dialog.
			case RPCContext.RPCError.SOCKET_ERROR:
				break;
			case RPCContext.RPCError.TIMEOUT:
				break;
			default:
				if (rpc._userErrorCode != (uint)ErrorCode.EC_OK)
				{
					ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				}
				else
				{
					RankRangeAns ans = Network.Instance.Deserialize<RankRangeAns>(rpc._ans);
					if (ans.errorCode != ErrorCode.EC_OK)
					{
						ErrorDialog.ShowCommonError(ans.errorCode);
					}
					else
					{
						handleRankRangeAns(ans);
					}
				}

				break;
		}

		yield break;
	}

	private void handleRankRangeAns(RankRangeAns ans)
	{
		// An existing cache entry for the page is kept rather than replaced, so a cached answer is
		// reused as it stands.
		if (!_rankRangeCache.ContainsKey(_pageIndex))
		{
			_rankRangeCache.Add(_pageIndex, ans);
		}

		// The player's own row is shown as "-" when unranked, as a plain number up to rank 100,
		// and as a rounded percentage beyond that. For example, rank 250 of 1000 gives 25 + 0.5,
		// which truncates to 25 and shows "25.0%".
		if (ans.reqMyRank == true)
		{
			RankItem myRankItem = _ladderRankItems[5];

			uint myRank = ans.myRank.rank;

			myRankItem.Fill(ans.myRank, false, _matchMode == DeathMatchMode.MODE_GUILD);
			
			// Stores the player's points in OneOnOneMatchController's static field whatever the
			// current mode.
			OneOnOneMatchController._myPoint = ans.myRank.point;

			if (myRank == 0)
			{
				myRankItem.RankValue.Text = "-";
			}
			else if (myRank > 100)
			{
				myRankItem.RankValue.Text = string.Format("{0:0.0}%", (uint)((100.0f * myRank / ans.totalCount) + 0.5f));
			}
			else
			{
				myRankItem.RankValue.Text = myRank.ToString();
			}

			_myRankForReward = (int)myRank;
			_rankTotalForReward = (int)ans.totalCount;
		}

		// Only the top 100 can be paged, whatever totalCount reports.
		_currTotalRank = Mathf.Min((int)ans.totalCount, 100);

		// Rows are filled in answer order. Guild rows get no char-info button, while personal and
		// one-on-one rows do.
		int j = 0;
		foreach (RankInfo info in ans.infos)
		{
			switch (_matchMode)
			{
			case DeathMatchMode.MODE_PERSONAL:
			case DeathMatchMode.MODE_ONEONONE:
				_ladderRankItems[j++].Fill(info, true, false);
				break;
			case DeathMatchMode.MODE_GUILD:
				_ladderRankItems[j++].Fill(info, false, true);
				break;
			default:
				break;
			}
		}

		// Rows past the returned entries are cleared, so a short last page shows blank rows
		// instead of stale ones.
		for (; j < 5; ++j)
		{
			_ladderRankItems[j].Clear();
		}

		int maxPageIndex = _currTotalRank / 5 + (_currTotalRank % 5 > 0 ? 1 : 0);
		
		// With no ranked entries the label reads "1/1" instead of "1/0".
		if (maxPageIndex == 0)
		{
			maxPageIndex = 1;
		}

		_ladderPageValue.Text = string.Format("{0}/{1}", _pageIndex, maxPageIndex);
	}
	
	public override bool OnUIStackManagerBack()
	{
		// Back navigation is always handled here by returning to the village.
		StartCoroutine(SceneManager.Instance.GoToVillageWithContent());
		return true;
	}
	
	/// <summary>
	/// With the kor language id, ranks ending in 1, 2 or 3 get an English suffix; for example, 22
	/// gives "22nd". Every other case appends the localized rank_unit string.
	/// </summary>
	private static string getRankString(uint rank)
	{
		if (TorchStringTable.Instance.GetLangId() == Lang.kor)
		{
			switch (rank % 10)
			{
				case 1: return string.Format("{0}st", rank);
				case 2: return string.Format("{0}nd", rank);
				case 3: return string.Format("{0}rd", rank);
			}
		}
		
		return string.Format("{0}{1}", rank, TorchStringTable.Instance.GetString("rank_unit"));
	}

	private static string getLadderGradeString(uint grade)
	{
		// Uses the same death_gradename_ key scheme as refreshLadderRecords.
		return TorchStringTable.Instance.GetString("death_gradename_" + grade);
	}
	
	private delegate bool RankingRewardSelect(RankRewardList.RewardPerRank rankInfo);
	
	private void OnRewardButton()
	{
		// Ignored while a reward list is loading or while the dialog helper's DB is non-null,
		// which is the same check showRankingReward uses to avoid opening twice.
		if (_inInfoTransaction || _rankRewardDialogContent.DB != null)
		{
			return;
		}

		StartCoroutine(processRankingRewardInfo(_matchMode));
	}

	private void OnSeasonRewardButton()
	{
		// Same guard as the ranking reward button, then fetches the season reward list.
		if (_inInfoTransaction || _rankRewardDialogContent.DB != null)
		{
			return;
		}

		StartCoroutine(processSeasonRankingRewardInfo());
	}

	/// <summary>
	/// Fetches the reward list that matches the current mode. Reconnect is off. Socket and timeout
	/// failures show an error whose callback moves to the village, and server errors show the
	/// common dialog. On success the dialog opens with the mode's title key.
	/// </summary>
	private IEnumerator processRankingRewardInfo(DeathMatchMode mode)
	{
		_inInfoTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		
		switch (mode)
		{
			case DeathMatchMode.MODE_PERSONAL:
				yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(rpc, RankType.RT_DEATH));
				break;
			
			case DeathMatchMode.MODE_ONEONONE:
				yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(rpc, RankType.RT_1ON1));
				break;
			
			case DeathMatchMode.MODE_GUILD:
				yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(rpc, RankType.RT_GUILD_DEATH));
				break;
			
			default:
				yield break;
		}

		TorchSpinner.Instance.ShowSpinner(false);
		_inInfoTransaction = false;

		switch (rpc._errorCode)
		{
			case RPCContext.RPCError.SOCKET_ERROR:
				ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToVillage));
				yield break;

			case RPCContext.RPCError.TIMEOUT:
				ErrorDialog.ShowCommonError(ErrorCode.EC_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToVillage));
				yield break;
		}
		
		if (rpc._userErrorCode != (uint)ErrorCode.EC_OK)
		{
			ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
			yield break;
		}
		
		RankRewardListAns ans = Network.Instance.Deserialize<RankRewardListAns>(rpc._ans);
		
		if (ans.errorCode != ErrorCode.EC_OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		
		switch (mode)
		{
			case DeathMatchMode.MODE_PERSONAL:
				showRankingReward("deathmatch_user_rank_reward", ans.rewards.rewards, false);
				break;
			
			case DeathMatchMode.MODE_ONEONONE:
				showRankingReward("deathmatch_1on1_rank_reward", ans.rewards.rewards, false);
				break;
			
			case DeathMatchMode.MODE_GUILD:
				showRankingReward("deathmatch_guild_rank_reward", ans.rewards.rewards, false);
				break;
		}
	}
	
	/// <summary>
	/// Opens the reward dialog and fills its rows in list order. Each row gets the previous entry
	/// and the delimiter ('-' for kor, '~' otherwise) to show a range, and rows past the list are
	/// cleared. The first matching row is highlighted, so the match relies on the list order.
	/// </summary>
	private void showRankingReward(String titleKey, List<RankRewardList.RewardPerRank> infoList, bool isGrade)
	{
		if (_rankRewardDialogContent.DB != null)
		{
			return;
		}

		TorchStringTable stringTable = TorchStringTable.Instance;

		_rankRewardDialogContent._titleKey = titleKey;
		DialogBackground dialog = _rankRewardDialogContent.Show((DialogBackground.DialogCallback)null);
		
		_rrdTitleRank.Text = stringTable.GetString(isGrade == true ? "death_stat_curr_class" : "ranking");
		_rrdTitleReward.Text = dialog._TitleText.Text;
		
		_rrdSelectedRow.gameObject.SetActive(false);
		
		int i = 0;
		RankRewardList.RewardPerRank previousReward = null;

		char delimiter = (stringTable.GetLangId() == Lang.kor) ? '-' : '~';

		if (isGrade == true)
		{
			uint myGrade = DeathMatchContext.Instance.LadderRecord.seasonGrade;

			for (; i < _rrdRows.Length; ++i)
			{
				BossRaidController.RankRewardRow row = _rrdRows[i];

				if (i < infoList.Count)
				{
					RankRewardList.RewardPerRank currReward = infoList[i];

					row.AssignGrade(currReward, previousReward, delimiter, dialog._InfoTypeColor[0], dialog._InfoTypeColor[2]);
					
					previousReward = currReward;

					// Grade mode highlights the row whose rankMax equals the player's season
					// grade. Rows after a match are still filled but not tested.
					if(_rrdSelectedRow.gameObject.activeSelf == false)
					{
						if (currReward.rankMax != myGrade)
						{
							continue;
						}
						
						_rrdSelectedRow.gameObject.SetActive(true);
						Vector3 curPos = _rrdSelectedRow.transform.localPosition;
						// Aligns the highlight's y with the matched row's rank text and keeps its
						// x and z.
						curPos.y = UIUtility.GetRelativeLocalPosition(row.RankText.transform, _rrdSelectedRow.transform).y;
						_rrdSelectedRow.transform.localPosition = curPos;
					}
				}
				else
				{
					row.Clear();
				}
			}
		}
		else
		{
			for (; i < _rrdRows.Length; ++i)
			{
				BossRaidController.RankRewardRow row = _rrdRows[i];
				
				if (i < infoList.Count)
				{
					RankRewardList.RewardPerRank currReward = infoList[i];
					
					row.AssignRank(currReward, previousReward, delimiter, dialog._InfoTypeColor[0], dialog._InfoTypeColor[2]);
					
					previousReward = currReward;
					
					// Rank mode needs a known rank and total. A percent row compares the player's
					// percentile; for example, rank 30 of 200 is 15, so a rankMax of 10 is skipped
					// and a rankMax of 20 is chosen. Other rows compare the raw rank.
					if (_rrdSelectedRow.gameObject.activeSelf == false && _myRankForReward != 0 && _rankTotalForReward != 0)
					{
						if (currReward.percent == true)
						{
							float percentRank = ((float)_myRankForReward * 100.0f) / _rankTotalForReward;

							if (percentRank > currReward.rankMax)
							{
								continue;
							}
						}
						else
						{
							if (_myRankForReward > currReward.rankMax)
							{
								continue;
							}
						}
						
						_rrdSelectedRow.gameObject.SetActive(true);
						Vector3 curPos = _rrdSelectedRow.transform.localPosition;
						curPos.y = UIUtility.GetRelativeLocalPosition(row.RankText.transform, _rrdSelectedRow.transform).y;
						_rrdSelectedRow.transform.localPosition = curPos;
					}
				}
				else
				{
					row.Clear();
				}
			}
		}

		((_rrdRowList.GetItem(0) as UIListItemContainer)).ScanChildren();
		// The first list item rescans its children and the list repositions its items so the
		// scroll layout reflects the rows just changed.
		_rrdRowList.RepositionItems();
	}
		
	private IEnumerator processSeasonRankingRewardInfo()
	{
		_inInfoTransaction = true;
		
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		
		// One-on-one asks for its own season reward list; personal and guild both use the
		// death-match season list.
		if (_matchMode == DeathMatchMode.MODE_ONEONONE)
		{
			yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(rpc, RankType.RT_1ON1_SEASON));
		}
		else
		{
			yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(rpc, RankType.RT_DEATH_SEASON));
		}
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inInfoTransaction = false;

		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToVillage));
			yield break;

		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.EC_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToVillage));
			yield break;
		}
		
		if (rpc._userErrorCode != (uint)ErrorCode.EC_OK)
		{
			ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
			yield break;
		}
		
		RankRewardListAns ans = Network.Instance.Deserialize<RankRewardListAns>(rpc._ans);
		
		if (ans.errorCode != ErrorCode.EC_OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		// The answer's list is copied and then sorted by rankMax from high to low; for example, 3,
		// 7, 5 become 7, 5, 3. The dialog is opened in grade mode.
		List<RankRewardList.RewardPerRank> rewards = new List<RankRewardList.RewardPerRank>(ans.rewards.rewards);
		rewards.Sort((RankRewardList.RewardPerRank lhs, RankRewardList.RewardPerRank rhs) => {
			return (int)rhs.rankMax - (int)lhs.rankMax;
		});

		if (_matchMode == DeathMatchMode.MODE_ONEONONE)
		{
			showRankingReward("1on1_season_rank_reward", rewards, true);
		}
		else
		{
			showRankingReward("deathmatch_season_rank_reward", rewards, true);
		}
	}

	/// <summary>
	/// Shows at most one pending reward per call, in the order season, guild, user. Each field is
	/// nulled first and showPendingPopup is passed as the close callback, so closing one dialog
	/// brings up the next. The grade banner and penalty notice are reached only on a call that
	/// finds no reward left.
	/// </summary>
	private void showPendingPopup()
	{
		// 시즌 보상
		RankReward rReward = DeathMatchContext.Instance.SeasonRankReward;
		if (rReward != null)
		{
			// null 로 셋팅해서 처음에 한번만 팝업.
			DeathMatchContext.Instance.SeasonRankReward = null;
			
			RankRewardDialogController.ShowRankReward("deathmatch_season_rank_reward",
			                                          rReward,
			                                          showPendingPopup);
			return;
		}

		// 길드 시즌 보상
		rReward = DeathMatchContext.Instance.GuildRankReward;
		if (rReward != null)
		{
			// null 로 셋팅해서 처음에 한번만 팝업.
			DeathMatchContext.Instance.GuildRankReward = null;

			RankRewardDialogController.ShowRankReward("deathmatch_guild_rank_reward",
			                                          rReward,
			                                          showPendingPopup);
			return;
		}
		
		// 본섭 랭킹 보상
		rReward = DeathMatchContext.Instance.UserRankReward;
		if (rReward != null)
		{
			// null 로 셋팅해서 처음에 한번만 팝업.
			DeathMatchContext.Instance.UserRankReward = null;
			
			RankRewardDialogController.ShowRankReward("deathmatch_user_rank_reward",
			                                          rReward,
			                                          showPendingPopup);
			return;
		}

		// The grade-change flag is cleared as the banner is queued, so the banner appears once.
		if(DeathMatchContext.Instance.GradeDirty == true)
		{
			DeathMatchContext.Instance.GradeDirty = false;
			
			// The banner callback fills the title, the current grade name and the tier-up sound,
			// and converts the season grade into two tile indices for the tier icons.
			BannerController.EnqueueBanner("Banner_Feature_Death", delegate(BannerController ctrl) {
				TorchStringTable stringTable = TorchStringTable.Instance;
				DeathMatchContext dac = DeathMatchContext.Instance;
				
				AutoSimpleSprite levelChange1 = ctrl._objs[0].GetComponent<AutoSimpleSprite>();
				AutoSimpleSprite levelChange2 = ctrl._objs[1].GetComponent<AutoSimpleSprite>();
				
				ctrl._texts[0].Text = stringTable.GetString("banner_feature_title_rankup");
				ctrl._texts[1].Text = dac.CurrGradeString;
				ctrl._bannerSound = _tierUpSound;

				int tab1;
				int tab2;
				UIConst.Menu.TierToIconIndex(
					dac.LadderRecord.seasonGrade,
					out tab1,
					out tab2);
				
				levelChange1.gameObject.SetActive(true);
				levelChange1.TileIndex = tab1;
				
				levelChange2.gameObject.SetActive(true);
				levelChange2.TileIndex = tab2;
			});
		}

		// The penalty notice needs both values positive, and both are zeroed afterwards so it
		// shows once.
		if (DeathMatchContext.Instance._penaltyPoint > 0 && DeathMatchContext.Instance._penaltyRemain > 0)
		{
			ErrorDialog.ShowDeathMatchPenaltyError(DeathMatchContext.Instance._penaltyPoint, DeathMatchContext.Instance._penaltyRemain);
			DeathMatchContext.Instance._penaltyPoint = 0;
			DeathMatchContext.Instance._penaltyRemain = 0;
		}
	}

	public static void ShowDeathMatch()
	{
		// Pushes the lobby prefab under the tag that getCtrl looks up.
		TopMenuController.PushBottomMenu<DeathMatchController>("Menu_DeathMatch", "UISTACK_DEATHMATCH");
	}

	/// <summary>
	/// Finds the tagged lobby in the UI stack and brings it nearest, or instantiates it from the
	/// cached prefab and adds it when missing. Looking up the controller can therefore create the
	/// menu. It returns null without a stack manager or when instantiation fails.
	/// </summary>
	private static DeathMatchController getCtrl()
	{
		UIStackManager mgr = UIStackManager.Instance;
		DeathMatchController ctrl = null;
		if (mgr != null)
		{
			GameObject obj = mgr.ObjectByTag("UISTACK_DEATHMATCH");
			if (obj == null)
			{
				obj = mgr.InstantiateWithCachedPrefab("Menu_DeathMatch");
				if (obj != null)
				{
					mgr.AddNearest("UISTACK_DEATHMATCH", obj);
				}
			}
			else 
			{
				mgr.MakeNearest(obj);
			}
			
			ctrl = (obj != null) ? obj.GetComponent<DeathMatchController>() : null;
		}
		return ctrl;
	}

	public static DeathMatchController GetCtrl()
	{
		// Public access to getCtrl, including its side effect of creating or surfacing the lobby.
		return getCtrl();
	}
}
