/*
 * Runs the guild tower bottom-menu dialog. It shows a ranking list five rows per page, a sixth row
 * for the player's own rank, an enemy guild panel and a rank-reward popup. Show saves the menu
 * phase, lays out the anchors and calls RefreshTab, which clears the page cache and starts
 * Process_GuildTowerInfo. That coroutine fetches season info, then chains into
 * Process_GetRankRange for the current page, whose answer HandleRankRangeAns caches and writes
 * into the RankItem rows. Paging reuses cached answers or fetches again, and the tab handlers
 * reset the cache and page before fetching another rank type.
 */
using PridaRix;
using obritia.Common;
using obritia.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildTowerDialogController : BottomMenuController
{
	/// <summary>
	/// One row of the ranking list, serialized so its widgets are assigned in the inspector. Fill
	/// switches between a guild layout and a character layout by rank type, and Clear blanks the
	/// row.
	/// </summary>
	[Serializable]
	public class RankItem
	{
		public SpriteText RankValue;

		public SpriteText GuildNameValue;

		public AtlasMappedSprite GuildEmblemBG;

		public AtlasMappedSprite GuildEmblem;

		public AtlasMappedSprite class_icon;

		public SpriteText TPValue;

		public GameObject[] CharacterRankObj;

		public GameObject[] GuildRankObj;

		private RankInfo rankInfo;

		/// <summary>
		/// For the guild rank type it shows the GuildRankObj set, the guild name and the emblem.
		/// Any other type shows the CharacterRankObj set, the character name and a class icon. Null
		/// entries in either object array are skipped.
		/// </summary>
		public void Fill(RankInfo info, RankType rankType)
		{
			RankValue.Text = info.rank.ToString();
			RankValue.gameObject.SetActive(value: true);
			if (rankType == RankType.RT_Tower_Guild)
			{
				foreach (GameObject rankObj in CharacterRankObj)
				{
					if (rankObj != null)
					{
						rankObj.gameObject.SetActive(value: false);
					}
				}
				foreach (GameObject rankObj in GuildRankObj)
				{
					if (rankObj != null)
					{
						rankObj.gameObject.SetActive(value: true);
					}
				}
			}
			else
			{
				foreach (GameObject rankObj in CharacterRankObj)
				{
					if (rankObj != null)
					{
						rankObj.gameObject.SetActive(value: true);
					}
				}
				foreach (GameObject rankObj in GuildRankObj)
				{
					if (rankObj != null)
					{
						rankObj.gameObject.SetActive(value: false);
					}
				}
			}
			if (rankType == RankType.RT_Tower_Guild)
			{
				class_icon.gameObject.SetActive(value: false);
				// The placeholder appears only when both names are empty. A row with a character
				// name but no guild name takes the else branch and shows an empty guild name with
				// an emblem.
				bool flag = info.name.Length == 0 && info.guildName.Length == 0;
				if (flag)
				{
					string text = $"{TorchColorTag.DarkGrey}({TorchStringTable.Instance.GetString("not_exist")})";
					GuildNameValue.gameObject.SetActive(value: true);
					GuildNameValue.SetLangId(info.guildLangId);
					GuildNameValue.Text = text;
					GuildEmblemBG.gameObject.SetActive(value: false);
					GuildEmblem.gameObject.SetActive(value: false);
				}
				else
				{
					GuildNameValue.gameObject.SetActive(value: true);
					GuildNameValue.SetLangId(info.guildLangId);
					GuildNameValue.Text = info.guildName;
					GuildEmblemBG.gameObject.SetActive(value: true);
					GuildEmblem.gameObject.SetActive(value: true);
					GetGuildEmblem(info);
				}
				TPValue.Text = info.point.ToString();
				TPValue.gameObject.SetActive(value: true);
			}
			else
			{
				GuildNameValue.gameObject.SetActive(value: true);
				GuildNameValue.SetLangId(info.langId);
				GuildNameValue.Text = info.name;
				class_icon.gameObject.SetActive(value: true);
				// Each listed class uses the atlas tile one below its value, so a class of value 1
				// uses tile 0. Any class not listed hides the icon.
				switch ((TorchItemDef.CharClass)info.classType)
				{
				case TorchItemDef.CharClass.Warrior:
				case TorchItemDef.CharClass.Kunoichi:
				case TorchItemDef.CharClass.DevilHunter:
				case TorchItemDef.CharClass.Shaman:
				case TorchItemDef.CharClass.Savage:
					class_icon.gameObject.SetActive(value: true);
					class_icon.TileIndex = (int)info.classType - 1;
					break;
				default:
					class_icon.gameObject.SetActive(value: false);
					break;
				}
				GuildEmblemBG.gameObject.SetActive(value: false);
				GuildEmblem.gameObject.SetActive(value: false);
				TPValue.Text = info.point.ToString();
				TPValue.gameObject.SetActive(value: true);
			}
			rankInfo = info;
		}

		/// <summary>
		/// Only the text and emblem widgets are hidden. CharacterRankObj and GuildRankObj keep
		/// whatever state the last Fill gave them.
		/// </summary>
		public void Clear()
		{
			RankValue.gameObject.SetActive(value: false);
			RankValue.Text = string.Empty;
			GuildNameValue.gameObject.SetActive(value: false);
			GuildNameValue.Text = string.Empty;
			GuildEmblemBG.gameObject.SetActive(value: false);
			GuildEmblem.gameObject.SetActive(value: false);
			TPValue.gameObject.SetActive(value: false);
			class_icon.gameObject.SetActive(value: false);
			TPValue.Text = string.Empty;
		}

		/// <summary>
		/// Returns without change when the emblem manager is missing. SetGuildmark depends on this
		/// check, because it uses the manager without testing it.
		/// </summary>
		private void GetGuildEmblem(RankInfo charInfo)
		{
			GuildEmblemManager instance = GuildEmblemManager.Instance;
			if (instance == null)
			{
				return;
			}
			if (charInfo != null)
			{
				SetGuildmark(charInfo.markBGColor, charInfo.markColor, charInfo.markType);
			}
		}

		private void SetGuildmark(uint markBGColor, uint markColor, uint markType)
		{
			GuildEmblemManager instance = GuildEmblemManager.Instance;
			GuildEmblemBG.SetColor(instance.GetBGColor(markBGColor));
			GuildEmblem.SetColor(instance.GetIconColor(markColor));
			string iconAtlasID = instance.GetIconAtlasID(markType);
			// When no atlas id is found, the colors are still applied but the icon keeps its
			// previous sprite.
			if (iconAtlasID != null)
			{
				GuildEmblem.SetAtlasMappedID(iconAtlasID);
			}
		}
	}

	/// <summary>
	/// Chooses the tab layout. Lobby is the guild ranking, and the two other values are the attack
	/// and progress contribution tabs.
	/// </summary>
	private enum GuildTowerType
	{
		GuildTowerLobby,
		GuildTowerContibute,
		GuildTowerContibuteDonation
	}

	/// <summary>
	/// These are true while the show or hide coroutine holds the input lock. OnDisable reads them
	/// to release the lock if the object is deactivated mid-animation.
	/// </summary>
	public bool Process_HideAnimation_start;

	public bool Process_ShowAnimation_start;

	public DialogBackgroundHelper _rankRewardDialogContent;

	public SpriteText _rrdTitleRank;

	public SpriteText _rrdTitleReward;

	public BossRaidController.RankRewardRow[] _rrdRows;

	public GameObject _rrdSelectedRow;

	public UIScrollList _rrdRowList;

	/// <summary>
	/// Copies read by showRankingReward to highlight the player's reward row. They are written only
	/// by answers that requested the player's own rank.
	/// </summary>
	private int _myRankForReward;

	private int _rankTotalForReward;

	public EZScreenPlacement _anchorLeft;

	public EZScreenPlacement _anchorRight;

	public AnchoredManipulator[] _anchored;

	public GameObject[] _animRoots;

	public SpriteText _titleText;

	public MultiSimpleSprite _tabBackground;

	public SpriteText _guildNameText;

	public SpriteText _pointNameText;

	public SpriteText _guildTowerInfoTitle;

	public SpriteText _guildTowerInfoDesc;

	public SpriteText _guildTowerPageValue;

	public TileButtonHandler _guildTowerEnterButton;

	public GameObject _blankTile;

	public GameObject[] _nonBlankTile;

	public RankItem[] _guildtowerRankItems;

	public TileButtonHandler _guildTowerNextButton;

	public TileButtonHandler _guildTowerPrevButton;

	private int myRankForReward;

	private int rankTotalForReward;

	private RankType currentRankType = RankType.RT_Tower_Guild;

	/// <summary>
	/// Holds rank answers keyed by 1-based page index. It is cleared whenever the tab or rank type
	/// changes, so pages of different types never mix.
	/// </summary>
	private Dictionary<int, RankRangeAns> rankRangeCache = new Dictionary<int, RankRangeAns>();

	private int pageIndex = 1;

	/// <summary>
	/// The ranking total is capped at 100, so paging stops at 20 pages of five.
	/// </summary>
	private int currTotalRank;

	/// <summary>
	/// Menu phase and stop flag saved on show and restored on hide.
	/// </summary>
	private bool lastMenuPhase;

	private bool lastIsStopPlaying;

	/// <summary>
	/// Set while a request is running. OnPageDown refuses to page while either is set, and OnPageUp
	/// checks only rankingTransaction.
	/// </summary>
	private bool guildTowerInfoTransaction;

	private bool rankingTransaction;

	public SpriteText _egNameValue;

	public SpriteText _egMemberCountTitle;

	public SpriteText _egMemberCountValue;

	public SpriteText _egMasterNameTitle;

	public SpriteText _egMasterNameValue;

	public SpriteText _egPrevSeasonTitle;

	public SpriteText _egPrevSeasonValue;

	public SpriteText _egSeasonTopTitle;

	public SpriteText _egSeasonTopValue;

	public SpriteText _egBPTitle;

	public SpriteText _egBPValue;

	public AtlasMappedSprite _egEmblemBG;

	public AtlasMappedSprite _egEmblemIcon;

	public TileButtonHandler _guildOrAttackTab;

	public AtlasMappedSprite _guildOrAttackSprite;

	public TileButtonHandler _donationTab;

	public AtlasMappedSprite _donationTabSprite;

	private GuildTowerType currentType;

	/// <summary>
	/// Blanks every row so nothing stale shows before the first answer arrives.
	/// </summary>
	private void Awake()
	{
		RankItem[] guildtowerRankItems = _guildtowerRankItems;
		foreach (RankItem rankItem in guildtowerRankItems)
		{
			rankItem.Clear();
		}
	}

	/// <summary>
	/// Unity stops coroutines when the object is deactivated, so the unlock at the end of an
	/// animation coroutine would never run. This releases the lock instead, and checking blockInput
	/// avoids unlocking input that is already free.
	/// </summary>
	public void OnDisable()
	{
		if (Process_HideAnimation_start && UIManager.instance.blockInput)
		{
			Process_HideAnimation_start = false;
			UIManager.instance.UnlockInput();
		}
		if (Process_ShowAnimation_start && UIManager.instance.blockInput)
		{
			Process_ShowAnimation_start = false;
			UIManager.instance.UnlockInput();
		}
	}

	/// <summary>
	/// On show, the menu name "UISTACK_GUILDTOWER" selects the lobby, and any other name selects
	/// the attack contribution tab. The current menu phase is saved before SetMenuPhase overwrites
	/// it. Without animation the character placement and position reset happen at once; with it
	/// they happen when the coroutine ends.
	/// </summary>
	public override void Show(bool show, bool withAnim)
	{
		JDConfig instance = JDConfig.Instance;
		if (show)
		{
			if (JDConfig.Instance._menuName == "UISTACK_GUILDTOWER")
			{
				currentType = GuildTowerType.GuildTowerLobby;
			}
			else
			{
				currentType = GuildTowerType.GuildTowerContibute;
			}
			base.gameObject.SetActive(value: true);
			lastMenuPhase = instance.MenuPhase;
			lastIsStopPlaying = instance.IsStopPlaying;
			instance.SetMenuPhase(true, true);
			InitializeMenu();
			InitGuildDisplay();
			RefreshTab();
			if (withAnim)
			{
				StartCoroutine(Process_ShowAnimation());
				return;
			}
			SceneManager.PlaceLocalPCForUI();
			InitAnimation();
		}
		else
		{
			// Clears the menu name and returns the character to the village only when no other
			// bottom menu remains open.
			instance.SetMenuPhase(lastMenuPhase, lastIsStopPlaying);
			if (!TopMenuController.HaveBottomMenu())
			{
				JDConfig.Instance._menuName = string.Empty;
				SceneManager.PlaceLocalPCForVillage(true);
			}
			if (withAnim)
			{
				StartCoroutine(Process_HideAnimation());
			}
			else
			{
				base.gameObject.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Runs 1.2 s. For the first 0.2 s the roots are held at -684. From 0.2 to 0.35 s they ease out
	/// from -684 to 0. After that a punch of amplitude 60 plays around 0 for 0.85 s. Each step is
	/// capped at about a thirtieth of a second, so a long frame slows the animation instead of
	/// skipping a phase.
	/// </summary>
	private IEnumerator Process_ShowAnimation()
	{
		Process_ShowAnimation_start = true;
		UIManager.instance.LockInput();
		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
		EZAnimation.Interpolator punchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);
		for (float accumTime = 0f; accumTime < 1.2f; accumTime += Mathf.Min(Time.deltaTime, 0.033333335f))
		{
			if (accumTime < 0.2f)
			{
				SetTransformY(-684f);
			}
			else if (accumTime < 0.35f)
			{
				SetTransformY(posAnimInterp(accumTime - 0.2f, -684f, 684f, 0.15f));
			}
			else
			{
				SetTransformY(punchAnimInterp(accumTime - 0.35f, 0f, 60f, 0.85f));
			}
			yield return null;
		}
		InitAnimation();
		TopMenuController.OnBottomMenuAnimationDone();
		SceneManager.PlaceLocalPCForUI();
		UIManager.instance.UnlockInput();
		Process_ShowAnimation_start = false;
	}

	/// <summary>
	/// Eases the roots from 0 down to -684 over 0.15 s with the same step cap, then unlocks input
	/// and deactivates the dialog.
	/// </summary>
	private IEnumerator Process_HideAnimation()
	{
		Process_HideAnimation_start = true;
		UIManager.instance.LockInput();
		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
		for (float accumTime = 0f; accumTime < 0.15f; accumTime += Mathf.Min(Time.deltaTime, 0.033333335f))
		{
			SetTransformY(posAnimInterp(accumTime, 0f, -684f, 0.15f));
			yield return null;
		}
		UIManager.instance.UnlockInput();
		Process_HideAnimation_start = false;
		base.gameObject.SetActive(value: false);
	}

	private void InitAnimation()
	{
		SetTransformY(0f);
	}

	/// <summary>
	/// Changes only the local y of each animation root; x and z are kept.
	/// </summary>
	private void SetTransformY(float y)
	{
		GameObject[] animRoots = _animRoots;
		foreach (GameObject gameObject in animRoots)
		{
			Vector3 localPosition = gameObject.transform.localPosition;
			localPosition.y = y;
			gameObject.transform.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Sets only the captions of the enemy guild panel; its values are filled by
	/// HandleRankRangeAns.
	/// </summary>
	private void InitGuildDisplay()
	{
		GuildInfo guildInfo = JDGameData.GetGuildInfo();
		GuildEmblemManager instance = GuildEmblemManager.Instance;
		TorchStringTable instance2 = TorchStringTable.Instance;
		if (instance2 != null)
		{
			_egMemberCountTitle.Text = instance2.GetString("victory_tower_enemy_guild_member");
			_egMasterNameTitle.Text = instance2.GetString("victory_tower_enemy_guild_master");
			_egPrevSeasonTitle.Text = instance2.GetString("victory_tower_enemy_guild_pre_ranking");
			_egSeasonTopTitle.Text = instance2.GetString("victory_tower_enemy_guild_top_ranking");
			_egBPTitle.Text = instance2.GetString("victory_tower_enemy_guild_bp");
		}
	}

	/// <summary>
	/// The anchors are positioned first, because the width below is taken from their positions. The
	/// gap between the two anchors' screen origins gives the screen width. The description's
	/// maximum width is that width minus the description's own x and a fixed 370 margin.
	/// </summary>
	private void InitializeMenu()
	{
		_anchorLeft.PositionOnScreen();
		_anchorRight.PositionOnScreen();
		AnchoredManipulator[] anchored = _anchored;
		foreach (AnchoredManipulator anchoredManipulator in anchored)
		{
			anchoredManipulator.Position();
		}
		float leftX = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
		float rightX = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
		float screenWidth = rightX - leftX;
		_guildTowerInfoDesc.maxWidth = screenWidth - _guildTowerInfoDesc.transform.localPosition.x - 370f;
	}

	/// <summary>
	/// Both branches set the labels and tiles for their layout, clear the cache, return to page 1
	/// and start a fetch. Only the lobby hides the donation tab and sets the enter button text.
	/// </summary>
	private void RefreshTab()
	{
		TorchStringTable instance = TorchStringTable.Instance;
		if (currentType == GuildTowerType.GuildTowerLobby)
		{
			_guildOrAttackTab.Text = instance.GetString("death_tab_guild");
			_guildOrAttackSprite.AtlasMappedID = "menu_boss_gtab";
			_donationTab.gameObject.SetActive(value: false);
			_tabBackground.TileIndex = 1;
			_guildTowerInfoTitle.Text = string.Empty;
			_guildTowerInfoDesc.Text = string.Empty;
			_guildNameText.Text = instance.GetString("guild_name");
			_pointNameText.Text = instance.GetString("score");
			_titleText.Text = instance.GetString("victory_tower_title");
			_blankTile.SetActive(value: false);
			GameObject[] nonBlankTile = _nonBlankTile;
			foreach (GameObject gameObject in nonBlankTile)
			{
				gameObject.SetActive(value: true);
			}
			_guildTowerEnterButton.Text = instance.GetString("death_start");
			rankRangeCache.Clear();
			pageIndex = 1;
			StartGetRankRange();
		}
		else
		{
			_guildOrAttackTab.Text = instance.GetString("victory_tower_contribution_attack");
			_guildOrAttackSprite.AtlasMappedID = "menu_boss_ptab";
			_donationTab.gameObject.SetActive(value: true);
			_donationTab.Text = instance.GetString("victory_tower_contribution_invest");
			_donationTabSprite.AtlasMappedID = "menu_boss_ptab";
			_tabBackground.TileIndex = 0;
			_guildTowerInfoTitle.Text = string.Empty;
			_guildTowerInfoDesc.Text = string.Empty;
			_guildNameText.Text = instance.GetString("boss_charname");
			_pointNameText.Text = instance.GetString("score");
			_titleText.Text = instance.GetString("victory_tower_contribution_title");
			_blankTile.SetActive(value: true);
			GameObject[] nonBlankTile2 = _nonBlankTile;
			foreach (GameObject gameObject2 in nonBlankTile2)
			{
				gameObject2.SetActive(value: false);
			}
			rankRangeCache.Clear();
			pageIndex = 1;
			StartGetRankRange();
		}
	}

	/// <summary>
	/// The lobby requests the guild ranking. Every other type, the donation tab included, requests
	/// the attack ranking here.
	/// </summary>
	private void StartGetRankRange()
	{
		if (currentType == GuildTowerType.GuildTowerLobby)
		{
			StartCoroutine(Process_GuildTowerInfo(GuildTowerInfoReq.GuildTowerInfoType.GTT_LobbyInfo, RankType.RT_Tower_Guild));
			currentRankType = RankType.RT_Tower_Guild;
		}
		else
		{
			StartCoroutine(Process_GuildTowerInfo(GuildTowerInfoReq.GuildTowerInfoType.GTT_LobbyInfo, RankType.RT_Tower_Attack));
			currentRankType = RankType.RT_Tower_Attack;
		}
	}

	/// <summary>
	/// rankingTransaction covers the whole request. Socket errors and timeouts are dropped
	/// silently, so the rows keep their previous contents. Any other RPC error code, success
	/// included, reaches the default branch, where user and answer error codes raise a dialog
	/// before the answer is handled.
	/// </summary>
	private IEnumerator Process_GetRankRange(RankType rankType, int startRank, int endRank, bool reqMyRank, uint seasonID)
	{
		rankingTransaction = true;
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_RankRangeReq(rpc, rankType, true, startRank, endRank, reqMyRank, seasonID, 0u));
		rankingTransaction = false;
		switch (rpc._errorCode)
		{
		default:
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
			}
			else
			{
				RankRangeAns ans = Network.Instance.Deserialize<RankRangeAns>(rpc._ans);
				if (ans.errorCode != 0)
				{
					ErrorDialog.ShowCommonError(ans.errorCode);
				}
				else
				{
					HandleRankRangeAns(ans, rankType);
				}
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
		case RPCContext.RPCError.TIMEOUT:
			break;
		}
	}

	/// <summary>
	/// Caches the answer under the current page, keeping only the first answer for a page. The
	/// player's row is index 5. Rank 0 shows "-", and ranks above 100 show a percentage: rank 250
	/// of 1000 gives 25.5, cast to 25, printed "25.0%". Rows from the end of the list up to index 4
	/// are cleared.
	/// </summary>
	private void HandleRankRangeAns(RankRangeAns ans, RankType rankType)
	{
		if (!rankRangeCache.ContainsKey(pageIndex))
		{
			rankRangeCache.Add(pageIndex, ans);
		}
		if (ans.reqMyRank)
		{
			RankItem rankItem = _guildtowerRankItems[5];
			uint rank = ans.myRank.rank;
			rankItem.Fill(ans.myRank, rankType);
			if (rank == 0)
			{
				rankItem.RankValue.Text = "-";
			}
			else if (rank > 100)
			{
				rankItem.RankValue.Text = $"{(uint)(100f * (float)rank / (float)ans.totalCount + 0.5f):0.0}%";
			}
			else
			{
				rankItem.RankValue.Text = rank.ToString();
			}
			myRankForReward = (int)rank;
			rankTotalForReward = (int)ans.totalCount;
			_myRankForReward = myRankForReward;
			_rankTotalForReward = rankTotalForReward;
		}
		currTotalRank = Mathf.Min((int)ans.totalCount, 100);
		int num = 0;
		foreach (RankInfo info in ans.infos)
		{
			_guildtowerRankItems[num].Fill(info, rankType);
			num++;
			if (num >= _guildtowerRankItems.Length)
			{
				break;
			}
		}
		for (; num < 5; num++)
		{
			_guildtowerRankItems[num].Clear();
		}
		// Rounds up to whole pages, with a minimum of one: 23 ranks give 4 + 1 = 5 pages, and 0
		// ranks show "1/1".
		int pageCount = currTotalRank / 5 + ((currTotalRank % 5 > 0) ? 1 : 0);
		if (pageCount == 0)
		{
			pageCount = 1;
		}
		_guildTowerPageValue.Text = $"{pageIndex}/{pageCount}";
		// Without enemy guild info the panel keeps the values from an earlier answer.
		if (ans.enemyGuildRankInfo != null)
		{
			_egNameValue.Text = ans.enemyGuildRankInfo.guildName;
			_egMasterNameValue.Text = ans.enemyGuildRankInfo.masterName;
			_egMemberCountValue.Text = ans.enemyGuildRankInfo.count.ToString();
			_egBPValue.Text = ans.enemyGuildRankInfo.bp.ToString();
			_egPrevSeasonValue.Text = ans.enemyGuildRankInfo.prevRank.ToString();
			_egSeasonTopValue.Text = ans.enemyGuildRankInfo.highestRank.ToString();
			GuildEmblemManager instance = GuildEmblemManager.Instance;
			if (instance != null)
			{
				_egEmblemBG.SetColor(instance.GetBGColor(ans.enemyGuildRankInfo.markBGColor));
				_egEmblemIcon.SetColor(instance.GetIconColor(ans.enemyGuildRankInfo.markColor));
				string iconAtlasID = instance.GetIconAtlasID(ans.enemyGuildRankInfo.markType);
				if (iconAtlasID != null)
				{
					_egEmblemIcon.SetAtlasMappedID(iconAtlasID);
				}
			}
		}
	}

	/// <summary>
	/// Shows the spinner for the whole chain. A transport error that CheckDefaultError handles ends
	/// the request; otherwise the answer is deserialized and its error code checked. Because the
	/// rank request is awaited, the spinner stays up until the ranks arrive. A non-null
	/// guildRankReward opens the reward popup at the end.
	/// </summary>
	private IEnumerator Process_GuildTowerInfo(GuildTowerInfoReq.GuildTowerInfoType infoType, RankType rankType)
	{
		guildTowerInfoTransaction = true;
		TorchSpinner.Instance.ShowSpinner(visible: true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_GuildTowerInfoReq(rpc, infoType));
		if (rpc._errorCode != 0 && ErrorDialog.CheckDefaultError(rpc._errorCode))
		{
			TorchSpinner.Instance.ShowSpinner(visible: false);
			guildTowerInfoTransaction = false;
			yield break;
		}
		GuildTowerInfoAns ans = Network.Instance.Deserialize<GuildTowerInfoAns>(rpc._ans);
		if (ans.errorCode != 0)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			TorchSpinner.Instance.ShowSpinner(visible: false);
			guildTowerInfoTransaction = false;
			yield break;
		}
		switch (infoType)
		{
		case GuildTowerInfoReq.GuildTowerInfoType.GTT_LobbyInfo:
			if (rankType == RankType.RT_Tower_Guild)
			{
				// Requests the five ranks of the current page, for example page 3 asks for ranks
				// 11 to 15.
				yield return StartCoroutine(Process_GetRankRange(rankType, (pageIndex - 1) * 5 + 1, pageIndex * 5, reqMyRank: true, ans.seasonId));
			}
			else
			{
				yield return StartCoroutine(Process_GetRankRange(rankType, (pageIndex - 1) * 5 + 1, pageIndex * 5, reqMyRank: true, ans.seasonId));
			}
			break;
		case GuildTowerInfoReq.GuildTowerInfoType.GTT_ListInfo:
		case GuildTowerInfoReq.GuildTowerInfoType.GTT_ListInfoForUpgrade:
		{
			GuildEmblemManager ge = GuildEmblemManager.Instance;
			if (ge != null)
			{
				// Stores the tower list in the emblem manager before pushing the list menu, which
				// reads it from there.
				ge.guildTowerInfos = ans.guildTowerInfos;
				ge.guildTowerInfo = ans;
				GuildTowerUpgradeDialogController.my_tower_recover_count = (int)ans.towerRecoverCount;
				TopMenuController.OnBottomMenuAnimationDone();
				TopMenuController.PushBottomMenu<GuildTowerListDialogController>("Menu_GuildTowerList", "UISTACK_GUILDTOWERLIST");
			}
			break;
		}
		}
		TorchSpinner.Instance.ShowSpinner(visible: false);
		guildTowerInfoTransaction = false;
		if (ans.guildRankReward != null)
		{
			RankRewardDialogController.ShowRankReward("victory_tower_rank_reward", ans.guildRankReward);
		}
	}

	/// <summary>
	/// The reward list is always requested for the guild tower ranking, whatever tab is showing.
	/// </summary>
	public void OnRewardButton()
	{
		StartCoroutine(processRankingRewardInfo());
	}

	/// <summary>
	/// With auto reconnect off, a socket error or timeout shows a dialog whose callback sends the
	/// player to the village.
	/// </summary>
	private IEnumerator processRankingRewardInfo()
	{
		TorchSpinner.Instance.ShowSpinner(visible: true);
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(rpc, RankType.RT_Tower_Guild));
		TorchSpinner.Instance.ShowSpinner(visible: false);
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToVillage);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.TIMEOUT, SceneManager.Instance.moveToVillage);
			yield break;
		}
		if (rpc._userErrorCode != 0)
		{
			ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
			yield break;
		}
		RankRewardListAns ans = Network.Instance.Deserialize<RankRewardListAns>(rpc._ans);
		if (ans.errorCode != 0)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
		}
		else
		{
			showRankingReward("boss_ranking_reward", ans.rewards.rewards);
		}
	}

	/// <summary>
	/// Returns at once if the reward dialog is already open. Each row gets its entry and the one
	/// before it, so it can show a range joined by '-' in Japanese or '~' otherwise. The first row
	/// whose bound covers the player's rank is highlighted. Nothing is highlighted when the rank or
	/// total is zero.
	/// </summary>
	private void showRankingReward(string titleKey, List<RankRewardList.RewardPerRank> infoList)
	{
		if (_rankRewardDialogContent.DB != null)
		{
			return;
		}
		TorchStringTable instance = TorchStringTable.Instance;
		_rankRewardDialogContent._titleKey = titleKey;
		DialogBackground dialogBackground = _rankRewardDialogContent.Show((DialogBackground.DialogCallback)null, false);
		_rrdTitleRank.Text = instance.GetString("ranking");
		_rrdTitleReward.Text = dialogBackground._TitleText.Text;
		_rrdSelectedRow.gameObject.SetActive(value: false);
		int i = 0;
		RankRewardList.RewardPerRank rewardPerRank = null;
		char c = (instance.GetLangId() == Lang.Japanese) ? '-' : '~';
		for (; i < _rrdRows.Length; i++)
		{
			BossRaidController.RankRewardRow rankRewardRow = _rrdRows[i];
			if (i >= infoList.Count)
			{
				rankRewardRow.Clear();
				continue;
			}
			RankRewardList.RewardPerRank rewardPerRank2 = infoList[i];
			rankRewardRow.AssignRank(rewardPerRank2, rewardPerRank, c, dialogBackground._InfoTypeColor[0], dialogBackground._InfoTypeColor[2]);
			rewardPerRank = rewardPerRank2;
			if (!_rrdSelectedRow.gameObject.activeSelf && _myRankForReward != 0 && _rankTotalForReward != 0)
			{
				// Percent rows compare a share of the total: rank 30 of 200 is 15, so a row with
				// rankMax 10 is skipped and one with rankMax 20 is chosen.
				if (rewardPerRank2.percent)
				{
					float num = (float)_myRankForReward * 100f / (float)_rankTotalForReward;
					if (num > (float)rewardPerRank2.rankMax)
					{
						continue;
					}
				}
				else if (_myRankForReward > rewardPerRank2.rankMax)
				{
					continue;
				}
				_rrdSelectedRow.gameObject.SetActive(value: true);
				Vector3 localPosition = _rrdSelectedRow.transform.localPosition;
				localPosition.y = UIUtility.GetRelativeLocalPosition(rankRewardRow.RankText.transform, _rrdSelectedRow.transform).y;
				_rrdSelectedRow.transform.localPosition = localPosition;
			}
		}
		(_rrdRowList.GetItem(0) as UIListItemContainer).ScanChildren();
		_rrdRowList.RepositionItems();
	}

	/// <summary>
	/// Asks for the tower list; Process_GuildTowerInfo then pushes the tower list menu.
	/// </summary>
	public void OnStartButton()
	{
		StartCoroutine(Process_GuildTowerInfo(GuildTowerInfoReq.GuildTowerInfoType.GTT_ListInfo, RankType.RT_Tower_Guild));
	}

	/// <summary>
	/// Page 1 is the lowest page. A cached page is redrawn without a request.
	/// </summary>
	private void OnPageUp()
	{
		if (!rankingTransaction && pageIndex != 1)
		{
			pageIndex--;
			// A previous page whose fetch failed is not cached, so it is fetched again.
			if (!rankRangeCache.ContainsKey(pageIndex))
			{
				StartGetRankRange();
			}
			else
			{
				HandleRankRangeAns(rankRangeCache[pageIndex], currentRankType);
			}
		}
	}

	private void OnPageDown()
	{
		if (rankingTransaction || guildTowerInfoTransaction)
		{
			return;
		}
		// Uses the same round-up as HandleRankRangeAns but without its minimum of one, so with no
		// ranks the count is 0 and paging down does nothing.
		int num = currTotalRank / 5 + ((currTotalRank % 5 > 0) ? 1 : 0);
		if (pageIndex >= num)
		{
			return;
		}
		pageIndex++;
		if (!rankRangeCache.ContainsKey(pageIndex))
		{
			StartGetRankRange();
		}
		else
		{
			HandleRankRangeAns(rankRangeCache[pageIndex], currentRankType);
		}
	}

	/// <summary>
	/// Pressing the active tab again does nothing. The tab handlers reset the cache and page and
	/// fetch a new rank type, but unlike RefreshTab they leave the labels and tiles unchanged.
	/// currentRankType is what cached pages are redrawn with.
	/// </summary>
	public void OnTabGuildAttackDonation()
	{
		if (currentType == GuildTowerType.GuildTowerContibute)
		{
			return;
		}
		currentType = GuildTowerType.GuildTowerContibute;
		rankRangeCache.Clear();
		pageIndex = 1;
		StartCoroutine(Process_GuildTowerInfo(GuildTowerInfoReq.GuildTowerInfoType.GTT_LobbyInfo, RankType.RT_Tower_Attack));
		currentRankType = RankType.RT_Tower_Attack;
	}

	public void OnTabGuildUpgradeDonation()
	{
		if (currentType == GuildTowerType.GuildTowerContibuteDonation)
		{
			return;
		}
		currentType = GuildTowerType.GuildTowerContibuteDonation;
		rankRangeCache.Clear();
		pageIndex = 1;
		StartCoroutine(Process_GuildTowerInfo(GuildTowerInfoReq.GuildTowerInfoType.GTT_LobbyInfo, RankType.RT_Tower_Progress));
		currentRankType = RankType.RT_Tower_Progress;
	}
}
