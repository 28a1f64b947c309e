/*
 * Runs the boss raid lobby menu: a countdown to the raid's close or next opening, the player's
 * currency counts, a paged personal or guild ranking and a reward-tier dialog. Showing the menu
 * lays out the screen, resets the active tab (which clears the page cache and requests page 1
 * along with the player's own rank) and starts the countdown coroutine. Each ranking answer is
 * cached by page number, fills five page rows plus a sixth row for the player, and records the
 * player's rank. The reward dialog later reads that rank to highlight the matching tier. While a
 * ranking request is running, tab and page input is ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PridaRix;
using obritia;
using obritia.Common;
using obritia.Game;
using UnityEngine;

public class BossRaidController : BottomMenuController
{
	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;

	public SpriteText _contentText;
	public GameObject _leftTorchFx;
	public GameObject _rightTorchFx;

	public TileButtonHandler _personalTab;
	public TileButtonHandler _guildTab;
	public MultiSimpleSprite _tabBackground;
	public SpriteText _charNameTitle;

	[Serializable]
	public class RankItem
	{
		/// <summary>
		/// Shows the rank number; Fill sets it from info.rank, and handleRankRangeAns may overwrite
		/// it for the player's own row.
		/// </summary>
		public SpriteText RankValue;
		public AutoSimpleSprite ClassIcon;
		public SpriteText NameValue;
		public SpriteText GuildValue;
		public SpriteText ScoreValue;
		public TileButtonHandler CharInfoButton;
		public AtlasMappedSprite _guildEmblem;
		public AtlasMappedSprite _guildEmblemBG;

		private RankInfo _rankInfo;

		/// <summary>
		/// Sets up one ranking row from info; guildLadder picks the guild layout (guild name and
		/// emblem, no name or class icon) or the personal layout (name, optional guild name and
		/// emblem, class icon).
		/// </summary>
		public void Fill(RankInfo info, bool showDetail, bool guildLadder)
		{
			RankValue.Text = info.rank.ToString();
			RankValue.gameObject.SetActive(true);

			// An entry with neither a character name nor a guild name is treated as an empty slot
			// and shows a grey placeholder instead of data.
			bool noInfo = (info.name.Length == 0 && info.guildName.Length == 0);

			if (noInfo == true)
			{
				// 정보가 없으면 '존재하지 않음' 표시
				string colorTag = string.Format("{0}({1})", TorchColorTag.DarkGrey, TorchStringTable.Instance.GetString("not_exist"));
				if (guildLadder == true)
				{
					// 혈맹
					NameValue.gameObject.SetActive(false);
					GuildValue.gameObject.SetActive(true);
					GuildValue.SetLangId(info.guildLangId);					// 언어
					GuildValue.Text = colorTag;
					_guildEmblemBG.gameObject.SetActive(true);
					_guildEmblem.gameObject.SetActive(true);
					GetGuildEmblem(info);
				}
				else
				{
					// 개인
					NameValue.gameObject.SetActive(true);
					NameValue.SetLangId(info.langId);						// 언어
					NameValue.Text = colorTag;
					GuildValue.gameObject.SetActive(false);
					_guildEmblemBG.gameObject.SetActive(false);
					_guildEmblem.gameObject.SetActive(false);
				}
				ClassIcon.gameObject.SetActive(false);
				// Empty slots have no character to inspect, so the detail button is hidden below.
				showDetail = false;
			}
			else
			{
				if (guildLadder == true)
				{
					// 혈맹
					NameValue.gameObject.SetActive(false);
					GuildValue.gameObject.SetActive(true);
					GuildValue.SetLangId(info.guildLangId);					// 언어
					GuildValue.Text = info.guildName;
					ClassIcon.gameObject.SetActive(false);
					if (info.guildName.Equals(string.Empty))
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
					// 개인
					NameValue.gameObject.SetActive(true);
					NameValue.SetLangId(info.langId);							// 언어
					if (info.guildName.Equals(string.Empty))
					{
						NameValue.Text = info.name;
						GuildValue.gameObject.SetActive(false);
						_guildEmblemBG.gameObject.SetActive(false);
						_guildEmblem.gameObject.SetActive(false);
					}
					else
					{
						// 줄바꿈 태그가 먹지 않으면 \n을 공백을...
						NameValue.Text = info.name + "\n ";
						GuildValue.SetLangId(info.guildLangId);					// 언어
						GuildValue.Text = " \n" + info.guildName;

						GuildValue.gameObject.SetActive(true);
						_guildEmblemBG.gameObject.SetActive(true);
						_guildEmblem.gameObject.SetActive(true);
						GetGuildEmblem(info);
					}

					// Only the listed classes get an icon; for them the tile index is the class
					// value minus one, so a classType of 3 shows tile 2.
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

			ScoreValue.Text = info.point.ToString();
			ScoreValue.gameObject.SetActive(true);
			// Kept so the tap handler can open the detail dialog for this row's csn.
			_rankInfo = info;

			if (null != CharInfoButton)
			{
				CharInfoButton.gameObject.SetActive(showDetail);
				if (showDetail == true)
					CharInfoButton.SetInputDelegate(onCharInfoDelegate);
			}
		}

		/// <summary>
		/// Hides and blanks every part of the row; used for rows past the end of a page's entries.
		/// </summary>
		public void Clear()
		{
			_guildEmblemBG.gameObject.SetActive(false);
			_guildEmblem.gameObject.SetActive(false);
				
			RankValue.gameObject.SetActive(false);
			RankValue.Text = string.Empty;

			ClassIcon.gameObject.SetActive(false);

			NameValue.gameObject.SetActive(false);
			NameValue.Text = string.Empty;

			GuildValue.gameObject.SetActive(false);
			GuildValue.Text = string.Empty;

			ScoreValue.gameObject.SetActive(false);
			ScoreValue.Text = string.Empty;

			if (null != CharInfoButton)
			{
				CharInfoButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Only taps open the character detail; other pointer events on the button are ignored.
		/// </summary>
		public void onCharInfoDelegate(ref POINTER_INFO ptr)
		{
			if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
				return;
			CharDetailDialogController.ShowCharDetail(_rankInfo.csn);
		}

		/// <summary>
		/// Does nothing if the emblem manager instance is absent; if no atlas ID is found for the
		/// mark type, the emblem keeps its previous sprite but still takes the new colors.
		/// </summary>
		private void GetGuildEmblem(RankInfo charInfo)
		{
			GuildEmblemManager gem = GuildEmblemManager.Instance;
			if (gem == null)
				return;

			if (charInfo != null)
			{
				_guildEmblemBG.SetColor(gem.GetBGColor(charInfo.markBGColor));
				_guildEmblem.SetColor(gem.GetIconColor(charInfo.markColor));

				string atlasID = gem.GetIconAtlasID(charInfo.markType);
				if (atlasID != null)
					_guildEmblem.SetAtlasMappedID(atlasID);
			}
		}
	}

	/// <summary>
	/// Indices 0 to 4 show the current page and index 5 shows the player's own rank, so the array
	/// needs at least six entries.
	/// </summary>
	public RankItem[] _rankItems;
	public TileButtonHandler _pageUpButton;
	public TileButtonHandler _pageDownButton;
	public SpriteText _pageValue;
	public AnchoredManipulator[] _anchored;
	public SpriteText _raidInfoDesc;
	public TileButtonHandler _enterButton;
	public SpriteText _dCoinValue;
	public SpriteText _summonStoneValue;

	public DialogBackgroundHelper _rankRewardDialogContent;
	public SpriteText _rrdTitleRank;
	public SpriteText _rrdTitleReward;

	[Serializable]
	public class RankRewardRow
	{
		public SpriteText RankText;
		public AutoSimpleSprite ValuableIcon;
		public SpriteText ValuableText;
		public SpriteText ItemText;
		public Transform Position;
		public float PositionY;

		/// <summary>
		/// When a Position transform is set, the whole row is moved to y 0 and hidden;
		/// assignRewards later moves it back to PositionY. Otherwise each part is hidden one by
		/// one.
		/// </summary>
		public void Clear()
		{
			if (Position != null)
			{
				Vector3 pos = Position.localPosition;
				pos.y = 0;
				Position.localPosition = pos;
				Position.gameObject.SetActive(false);
			}
			else
			{
				RankText.gameObject.SetActive(false);
				ValuableIcon.gameObject.SetActive(false);
				ValuableText.gameObject.SetActive(false);
				ItemText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A Gem or Gold reward sets the icon (tile 0 or 1), its color and its amount; if both
		/// appear, the later one wins. Every other item is joined into ItemText with ", " between
		/// names.
		/// </summary>
		private void assignRewards(RankRewardList.RewardPerRank info, Color gemTextColor, Color goldTextColor)
		{
			StringBuilder strBuf = new StringBuilder();
			string strComma = string.Empty;

			if (Position != null)
			{
				Vector3 pos = Position.localPosition;
				pos.y = PositionY;
				Position.localPosition = pos;
				Position.gameObject.SetActive(true);
			}

			ValuableIcon.gameObject.SetActive(false);
			ValuableText.gameObject.SetActive(false);
			foreach (ItemInfo item in info.rewardItem)
			{
				TorchItemDef.ItemData data = JDItemTable.GetItemData(item.itemType);
				if (data == null)
					continue;
				switch (data.category)
				{
				case TorchItemDef.ItemCategory.Gem:
					ValuableIcon.gameObject.SetActive(true);
					ValuableText.gameObject.SetActive(true);
					ValuableIcon.TileIndex = 0;
					ValuableText.Color = gemTextColor;
					ValuableText.Text = item.stackCount.ToString();
					break;

				case TorchItemDef.ItemCategory.Gold:
					ValuableIcon.gameObject.SetActive(true);
					ValuableText.gameObject.SetActive(true);
					ValuableIcon.TileIndex = 1;
					ValuableText.Color = goldTextColor;
					ValuableText.Text = item.stackCount.ToString();
					break;

				default:
					strBuf.Append(strComma);
					strBuf.Append(TorchColorTag.PrefixedColoredItemName(data, item, true));
					strComma = ", ";
					ItemText.gameObject.SetActive(true);
					break;
				}
			}

			if (ValuableIcon.gameObject.activeSelf)
			{
				// strComma is ", " only when at least one other item was added, so the item list
				// then starts with a separator after the currency amount.
				strBuf.Insert(0, strComma);
				ItemText.Text = strBuf.ToString();

				// The icon, amount and item text are lined up left to right, starting from the
				// icon's position.
				UIUtility.AlignComponentsHorizontallyToLeft(new Transform[]
				{
					ValuableIcon.transform,
					ValuableText.transform,
					ItemText.transform
				}, ValuableIcon.transform);
			}
			else
			{
				ItemText.Text = strBuf.ToString();

				UIUtility.AlignComponentsHorizontallyToLeft(new Transform[]
				{
					ItemText.transform
				}, ValuableIcon.transform);
			}
		}

		/// <summary>
		/// Builds the rank label for a tier. Percent tiers read as hipen plus the limit, e.g.
		/// "-10%". Fixed tiers start one after the previous tier's rankMax, so with a previous max
		/// of 1 and a max of 3 the English label is "2nd-3rd". A span of one rank shows just that
		/// rank.
		/// </summary>
		public void AssignRank(RankRewardList.RewardPerRank info, RankRewardList.RewardPerRank prevInfo, char hipen, Color gemTextColor, Color goldTextColor)
		{
			RankText.gameObject.SetActive(true);
			if (info.percent == true)
			{
				RankText.Text = string.Format("{0}{1}%", hipen, info.rankMax);
			}
			else
			{
				if (prevInfo == null)
				{
					if (info.rankMax != 1)
						RankText.Text = string.Format("{0}{1}{2}", getRankString(1), hipen, getRankString(info.rankMax));
					else
						RankText.Text = getRankString(info.rankMax);
				}
				else
				{
					if (prevInfo.rankMax + 1 < info.rankMax)
						RankText.Text = string.Format("{0}{1}{2}", getRankString(prevInfo.rankMax + 1), hipen, getRankString(info.rankMax));
					else
						RankText.Text = getRankString(info.rankMax);
				}
			}

			assignRewards(info, gemTextColor, goldTextColor);
		}

		/// <summary>
		/// Same idea for grades, which run downward from 18: the first tier spans 18 to its
		/// rankMax, and later tiers start one below the previous tier, so a previous 15 and a
		/// current 12 give grade 14 to grade 12.
		/// </summary>
		public void AssignGrade(RankRewardList.RewardPerRank info, RankRewardList.RewardPerRank prevInfo, char hipen, Color gemTextColor, Color goldTextColor)
		{
			RankText.gameObject.SetActive(true);
			if (prevInfo == null)
			{
				if (info.rankMax != 18)
					RankText.Text = string.Format("{0}{1}{2}", getGradeString(18), hipen, getGradeString(info.rankMax));
				else
					RankText.Text = getGradeString(info.rankMax);
			}
			else
			{
				if (prevInfo.rankMax - 1 > info.rankMax)
					RankText.Text = string.Format("{0}{1}{2}", getGradeString(prevInfo.rankMax - 1), hipen, getGradeString(info.rankMax));
				else
					RankText.Text = getGradeString(info.rankMax);
			}

			assignRewards(info, gemTextColor, goldTextColor);
		}

		/// <summary>
		/// In English the suffix comes from the last digit (st, nd, rd for 1, 2, 3). Other digits
		/// and other languages use the number plus the localized rank unit.
		/// </summary>
		private static string getRankString(uint rank)
		{
			if (TorchStringTable.Instance.GetLangId() == Lang.LangEnglish)
			{
				switch (rank % 10)
				{
				case 1:
					return string.Format("{0}st", rank);
				case 2:
					return string.Format("{0}nd", rank);
				case 3:
					return string.Format("{0}rd", rank);
				}
			}

			return string.Format("{0}{1}", rank, TorchStringTable.Instance.GetString("rank_unit"));
		}

		private static string getGradeString(uint grade)
		{
			// Grade 0 gives an empty label; other grades look up a localized name keyed by the
			// grade number.
			return grade > 0 ? TorchStringTable.Instance.GetString(String.Format("death_gradename_{0}", grade)) : string.Empty;
		}
	}
	public RankRewardRow[] _rrdRows;
	public GameObject _rrdSelectedRow;
	public UIScrollList _rrdRowList;

	[Serializable]
	public class RewardItem
	{
		public AutoSimpleSprite GradeBackground;
		public Transform	IconPlaceholder;
		private TorchItemDef.ItemData _itemData;

		public TorchItemDef.ItemData ItemData { get { return _itemData; } }

		/// <summary>
		/// Sets the grade background tile from the item grade and creates the inventory icon under
		/// IconPlaceholder.
		/// </summary>
		public virtual void Show(TorchItemDef.ItemData itemData)
		{
			_itemData = itemData;

			GradeBackground.gameObject.SetActive(true);
			GradeBackground.TileIndex = (int)itemData.grade;

			InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
		}

		public void Hide()
		{
			_itemData = null;
			GradeBackground.gameObject.SetActive(false);
		}
	}

	private enum RaidRankingMode
	{
		MODE_PERSONAL,
		MODE_GUILD,
	}

	/// <summary>
	/// Ranking entries the pager can reach, taken from the answer's totalCount but capped at 100,
	/// which allows at most 20 pages.
	/// </summary>
	private int _currTotalRank;
	private int _pageIndex = 1;
	private RaidRankingMode _rankingMode;
	/// <summary>
	/// Ranking answers keyed by page number for the current tab; refreshTab clears it when the tab
	/// changes.
	/// </summary>
	private Dictionary<int, RankRangeAns> _rankRangeCache = new Dictionary<int, RankRangeAns>();
	/// <summary>
	/// Set while a ranking request is running; tab and page handlers return early while it is true.
	/// </summary>
	private bool _inRankingTransaction;

	public AudioClip _levelOpenSound;

	private bool _inInfoTransaction;
	private float _restTime;
	private int _myRankForReward;		// 0이면 취류 혹은 비유효한 값
	private int _rankTotalForReward;

	public SpriteText _buttonItemBibleTitle;
	public SpriteText _buttonBossCoinTitle;
	public SpriteText _buttonBossListTitle;
	public SpriteText _descBossRewardInfo;

	/// <summary>
	/// Clears all six ranking rows, including the player's own row, before any data arrives, and
	/// sets the localized button titles.
	/// </summary>
	void Awake()
	{
		foreach (RankItem item in _rankItems)
			item.Clear();

		var stringTable = TorchStringTable.Instance;
		_buttonItemBibleTitle.Text = stringTable.GetString("bossraid_itembible");
		_buttonBossCoinTitle.Text = stringTable.GetString("bossraid_bosscoin");
		_buttonBossListTitle.Text = stringTable.GetString("bossraid_bosslist");
		_descBossRewardInfo.Text = stringTable.GetString("bossraid_reward_info");
	}

	/// <summary>
	/// The order matters here. Layout runs before refreshTab starts the first ranking request, and
	/// any stored rank rewards are shown last, above the lobby.
	/// </summary>
	public override void Show(bool show, bool withAnim)
	{
		gameObject.SetActive(show);

		if (show == true)
		{
			JDConfig.Instance.SetMenuPhase(true);
			SceneManager.PlaceLocalPCForUI();
			disableAudioListener();

			initializeLobby();
			_rankRewardDialogContent.Hide();

			refreshTab();
			refreshValuables();
			StartCoroutine(processRemainTimeDisplay());

			showRankRewardPopup();
		}
	}

	private void disableAudioListener()
	{
		var local = ObjectManager.Instance.GetLocalPC();
		if (null != local)
		{
			var aud = local.GetComponent<AudioListener>();
			aud.enabled = false;
		}
	}

	private void refreshValuables()
	{
		_dCoinValue.Text = PridaRix.JDGameData.Dcoin.ToString();
		_summonStoneValue.Text = PridaRix.JDGameData.SummonStone.ToString();
	}

	public override bool OnUIStackManagerBack()
	{
		StartCoroutine(SceneManager.Instance.GoToVillageWithContent());
		return true;
	}

	public static void ShowBossRaid()
	{
		TopMenuController.PushBottomMenu<BossRaidController>("Menu_BossRaid", "UISTACK_BOSSRAID");
	}

	#region UI event processing

	/// <summary>
	/// Already at page 1, or a request is running: nothing to do.
	/// </summary>
	private void onPageUp()
	{
		if (_inRankingTransaction == true || _pageIndex == 1)
			return;

		_pageIndex--;

		// Every page below the current one was fetched on the way down, so this lookup is expected
		// to hit. If a fetch for an earlier page failed, _pageIndex still moved, so that page is
		// requested again.
		if (_rankRangeCache.ContainsKey(_pageIndex) == false)
			startGetRankRange(_rankingMode == RaidRankingMode.MODE_PERSONAL);
		else
			handleRankRangeAns(_rankRangeCache[_pageIndex]);
	}

	/// <summary>
	/// pageCount is the page count rounded up: 23 entries give 4 full pages plus 1, so 5. With 0
	/// entries pageCount is 0 and paging down is blocked.
	/// </summary>
	private void onPageDown()
	{
		if (_inRankingTransaction == true)
			return;

		int pageCount = _currTotalRank / 5;
		if (_currTotalRank % 5 > 0)
			pageCount += 1;

		if (_pageIndex >= pageCount)
			return;

		_pageIndex++;

		if (_rankRangeCache.ContainsKey(_pageIndex) == false)
			startGetRankRange(_rankingMode == RaidRankingMode.MODE_PERSONAL);
		else
			handleRankRangeAns(_rankRangeCache[_pageIndex]);
	}

	/// <summary>
	/// Switching tabs resets paging and the cache through refreshTab; it is refused while a ranking
	/// request is running.
	/// </summary>
	private void onTabGuild()
	{
		if (_rankingMode == RaidRankingMode.MODE_GUILD || _inRankingTransaction == true)
			return;

		_rankingMode = RaidRankingMode.MODE_GUILD;
		refreshTab();
	}

	private void onTabPersonal()
	{
		if (_rankingMode == RaidRankingMode.MODE_PERSONAL || _inRankingTransaction == true)
			return;

		_rankingMode = RaidRankingMode.MODE_PERSONAL;
		refreshTab();
	}

	#endregion

	/// <summary>
	/// Ticks about once a second. The elapsed time is measured with realtimeSinceStartup instead of
	/// assuming exactly 1 second, and the loop ends once the remaining time drops below zero. The
	/// info is read once, so the closed state stays fixed for this run.
	/// </summary>
	private IEnumerator processRemainTimeDisplay()
	{
		BossRaidInfo info = BossRaidContext.Instance.GetBossRaidInfo();
		_restTime = info.restTime;

		while (_restTime >= 0)
		{
			TimeSpan ts = TimeSpan.FromSeconds(_restTime);
			if (info.closed == true)	// 종료된 경우 최초 보스 개장시간으로...
				_contentText.Text = string.Format(TorchStringTable.Instance.GetString("boss_next_raid_f"), ts.Days, ts.Hours, ts.Minutes);
			else
				_contentText.Text = string.Format(TorchStringTable.Instance.GetString("boss_remain_time_f"), ts.Days, ts.Hours, ts.Minutes);

			// The torch effects are shown only while the raid is open.
			_leftTorchFx.SetActive(!info.closed);
			_rightTorchFx.SetActive(!info.closed);

			float before = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(1.0f);
			float delta = Time.realtimeSinceStartup - before;
			_restTime -= delta;
		}
	}

	/// <summary>
	/// Positions the screen anchors first, because the description width is computed from where
	/// they end up.
	/// </summary>
	private void initializeLobby()
	{
		_anchorLeft.PositionOnScreen();
		_anchorRight.PositionOnScreen();

		foreach (AnchoredManipulator manipulator in _anchored)
			manipulator.Position();

		// The difference between an anchor's local x and its screen offset gives the screen edge
		// in local space; right edge minus left edge is the usable width.
		float leftSideX = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
		float rightSideX = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
		float sideMargin = rightSideX - leftSideX;

		_raidInfoDesc.maxWidth = sideMargin - _raidInfoDesc.transform.localPosition.x - 370;	// 1024 mode에서의 보스 머리가 차지하는 영역

		// 오른쪽이 주시되는 현상이 있어 refresh 필요
		_raidInfoDesc.Text = _raidInfoDesc.Text;
	}

	/// <summary>
	/// The current tab's button is disabled and the other tab's button enabled. The reward rank
	/// data is cleared, so the dialog shows no highlight until the new answer with the player's
	/// rank arrives.
	/// </summary>
	private void refreshTab()
	{
		bool personal = (_rankingMode == RaidRankingMode.MODE_PERSONAL);
		UIUtility.SetButtonEnabled(_personalTab, !personal);
		UIUtility.SetButtonEnabled(_guildTab, personal);

		_tabBackground.TileIndex = personal ? 0 : 1;

		TorchStringTable stringTable = TorchStringTable.Instance;
		_charNameTitle.Text = personal ? stringTable.GetString("boss_charname") : stringTable.GetString("guild_name");

		_rankRangeCache.Clear();
		_pageIndex = 1;
		_myRankForReward = 0;
		_rankTotalForReward = 0;
		startGetRankRange(personal);
	}

	/// <summary>
	/// Page p covers ranks (p-1)*5+1 to p*5, so page 3 requests ranks 11 to 15. The player's own
	/// rank is requested every time.
	/// </summary>
	private void startGetRankRange(bool isPersonal)
	{
		StartCoroutine(processGetRankRange(!isPersonal, (_pageIndex - 1) * 5 + 1, _pageIndex * 5, true));
	}

	/// <summary>
	/// Ignored while a reward-info request is running or while the dialog is already open (DB set).
	/// </summary>
	private void onRewardButton()
	{
		if (_inInfoTransaction == true || _rankRewardDialogContent.DB != null)
			return;

		StartCoroutine(processRankingRewardInfo(_rankingMode == RaidRankingMode.MODE_PERSONAL));
	}

	private IEnumerator processRankingRewardInfo(bool isPersonal)
	{
		_inInfoTransaction = true;

		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext context = new RPCContext();
		context.AutoReconnect = false;
		// AutoReconnect is off, so a dropped connection is reported as an error below instead of
		// being retried.
		yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(context, (isPersonal == true ? RankType.RT_BOSS_RAID_POINT : RankType.RT_BOSS_RAID_AGG)));
		TorchSpinner.Instance.ShowSpinner(false);
		_inInfoTransaction = false;

		switch (context._errorCode)
		{
		case RPCContext.RPCError.SOCKET_ERROR:
			// Socket errors and timeouts end in an error dialog whose callback returns the player
			// to the village; server-side error codes only show a message.
			ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToVillage));
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.EC_LAST, new DialogBackground.DialogCallback(SceneManager.Instance.moveToVillage));
			yield break;
		}

		if (context._userErrorCode != 0)
		{
			ErrorDialog.ShowCommonError((ErrorCode)context._userErrorCode);
			yield break;
		}

		RankRewardListAns ans = Network.Instance.Deserialize<RankRewardListAns>(context._ans);
		if (ans.errorCode != ErrorCode.EC_OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		showRankingReward((isPersonal == true) ? "bossraid_user_rank_reward" : "bossraid_guild_rank_reward", ans.rewards.rewards);
	}

	/// <summary>
	/// Fills one dialog row per reward tier; rows beyond the tier count are cleared, and tiers
	/// beyond the row count are not shown.
	/// </summary>
	private void showRankingReward(string titleKey, List<RankRewardList.RewardPerRank> infoList)
	{
		if (_rankRewardDialogContent.DB != null)
			return;

		TorchStringTable stringTable = TorchStringTable.Instance;

		_rankRewardDialogContent._titleKey = titleKey;
		DialogBackground dlg = _rankRewardDialogContent.Show((DialogBackground.DialogCallback)null);

		_rrdTitleRank.Text = stringTable.GetString("ranking");
		_rrdTitleReward.Text = dlg._TitleText.Text;
		_rrdSelectedRow.gameObject.SetActive(false);

		int i = 0;
		RankRewardList.RewardPerRank prevRankInfo = null;
		// English labels use a hyphen between the two ends of a range; other languages use a
		// tilde.
		char hipen = (stringTable.GetLangId() == Lang.LangEnglish) ? '-' : '~';
		for (; i < _rrdRows.Length; i++)
		{
			RankRewardRow row = _rrdRows[i];
			if (i < infoList.Count)
			{
				RankRewardList.RewardPerRank info = infoList[i];
				// Colors 0 and 2 of the dialog's info palette are used for gem and gold amounts.
				row.AssignRank(info, prevRankInfo, hipen, dlg._InfoTypeColor[0], dlg._InfoTypeColor[2]);
				prevRankInfo = info;

				// Only the first tier that contains the player is highlighted, and only when both
				// the player's rank and the total are known (non-zero).
				if (_rrdSelectedRow.gameObject.activeSelf == true ||
					_myRankForReward == 0 || _rankTotalForReward == 0)
				{
					continue;
				}

				if (info.percent == true)
				{
					// Percent tiers compare the player's rank as a share of all ranked entries:
					// rank 30 of 200 is 15%, so a 10% tier is skipped and a 20% tier is selected.
					float percentOfMe = (float)_myRankForReward * 100 / (float)_rankTotalForReward;
					if (percentOfMe > info.rankMax)
						continue;
				}
				else
				{
					if (_myRankForReward > info.rankMax)
						continue;
				}

				_rrdSelectedRow.gameObject.SetActive(true);

				// 강조표시 위치: rank text pos와 align
				Vector3 pos = _rrdSelectedRow.transform.localPosition;
				// Moves the highlight bar to the height of the selected row's rank text, keeping
				// its x.
				pos.y = UIUtility.GetRelativeLocalPosition(row.RankText.transform, _rrdSelectedRow.transform).y;
				_rrdSelectedRow.transform.localPosition = pos;
			}
			else
			{
				row.Clear();
			}
		}

		// The rows were shown, hidden and moved, so the list item rescans its children and the
		// scroll list recalculates its layout.
		var listItem = _rrdRowList.GetItem(0) as UIListItemContainer;
		listItem.ScanChildren();
		_rrdRowList.RepositionItems();
	}

	/// <summary>
	/// Network and server errors end the request without a message, leaving the previous rows on
	/// screen. The flag is cleared before the error checks, so input is re-enabled either way.
	/// </summary>
	private IEnumerator processGetRankRange(bool isGuildRank, int startRank, int endRank, bool reqMyRank)
	{
		_inRankingTransaction = true;

		RPCContext context = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_RankRangeReq(
			context, 
			isGuildRank ? RankType.RT_BOSS_RAID_AGG : RankType.RT_BOSS_RAID_POINT,
			isGuildRank,
			startRank, endRank, reqMyRank, BossRaidContext.Instance.GetSeasonNo()));

		_inRankingTransaction = false;

		switch (context._errorCode)
		{
		case RPCContext.RPCError.SOCKET_ERROR:
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			yield break;
		}

		if (context._userErrorCode != 0)
			yield break;

		RankRangeAns ans = Network.Instance.Deserialize<RankRangeAns>(context._ans);
		handleRankRangeAns(ans);
	}

	/// <summary>
	/// Fills the rows from either a fresh answer or a cached one. It is cached under the current
	/// _pageIndex, and an existing entry for that page is kept.
	/// </summary>
	private void handleRankRangeAns(RankRangeAns ans)
	{
		if (ans.errorCode != ErrorCode.EC_OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			return;
		}
		if (_rankRangeCache.ContainsKey(_pageIndex) == false)
			_rankRangeCache.Add(_pageIndex, ans);

		if (ans.reqMyRank == true)
		{
			// The sixth row is the player's own rank and never has a detail button.
			RankItem rankItem = _rankItems[5];

			uint rank = ans.myRank.rank;
			rankItem.Fill(ans.myRank, false, _rankingMode == RaidRankingMode.MODE_GUILD);

			// Rank 0 shows "-". Ranks above 100 show as a percentage of the total, rounded and
			// then printed with one decimal: rank 250 of 1000 gives 25.5, truncated to 25, shown
			// as "25.0%".
			if (rank == 0)
				rankItem.RankValue.Text = "-";
			else if (rank > 100)
				rankItem.RankValue.Text = string.Format("{0:0.0}%", (uint)(100f * (float)rank / (float)ans.totalCount + 0.5f));
			else
				rankItem.RankValue.Text = rank.ToString();
				
			_myRankForReward = (int)rank;
			_rankTotalForReward = (int)ans.totalCount;
		}
		// Rows past the number of entries in ans.infos are cleared below. The detail button
		// appears only in personal mode.
		_currTotalRank = Mathf.Min((int)ans.totalCount, 100);
		bool showDetail = (_rankingMode == RaidRankingMode.MODE_PERSONAL);

		int itemIndex = 0;
		foreach (RankInfo info in ans.infos)
			_rankItems[itemIndex++].Fill(info, showDetail, _rankingMode == RaidRankingMode.MODE_GUILD);

		for (; itemIndex < 5; itemIndex++)
			_rankItems[itemIndex].Clear();

		int pageCount = _currTotalRank / 5;
		if (_currTotalRank % 5 > 0)
			pageCount += 1;
		// An empty ranking still shows "1/1" instead of "1/0".
		if (pageCount == 0)
			pageCount = 1;
		_pageValue.Text = string.Format("{0}/{1}", _pageIndex, pageCount);
	}

	/// <summary>
	/// Shows the stored guild rank reward first, then the user reward. Each is cleared from the
	/// context before its dialog opens, and this method is passed as the close callback, so closing
	/// one dialog shows the next pending reward.
	/// </summary>
	private static void showRankRewardPopup()
	{
		RankReward guildReward = BossRaidContext.Instance.GuildRankReward;
		if (guildReward != null)
		{
			BossRaidContext.Instance.GuildRankReward = null;
			RankRewardDialogController.ShowRankReward("bossraid_guild_rank_reward", guildReward, showRankRewardPopup);
			return;
		}

		RankReward userReward = BossRaidContext.Instance.UserRankReward;
		if (userReward != null)
		{
			BossRaidContext.Instance.UserRankReward = null;
			RankRewardDialogController.ShowRankReward("bossraid_user_rank_reward", userReward, showRankRewardPopup);
			return;
		}
	}

	/// <summary>
	/// Opens the boss list menu and reports the bottom-menu animation as done immediately.
	/// </summary>
	private void onBossList()
	{
		TopMenuController.PushBottomMenu<BossRaidListController>("Menu_BossRaidList", "UISTACK_BOSSRAIDLIST");
		TopMenuController.OnBottomMenuAnimationDone();
	}

	public void onItemBible()
	{
		ItemBibleDialogController.ShowItemBible(ItemBibleDialogController.TabType.TYPE_TAB2);	// 아이템 설명서 - 사냥터/보스
	}

	public void onCoin()
	{
		ItemBibleDialogController.ShowItemBible(ItemBibleDialogController.TabType.TYPE_TAB6);	// 게임 설명서 - 밤마다 보스
	}
	
}
