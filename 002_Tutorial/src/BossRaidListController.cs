/*
 * Runs the boss raid lobby screen. On show it lays out the list and fills it with today's exposed
 * entries from BossRaidContext for the current tab. If a tab has no entries, it lists tomorrow's
 * entries for that type and disables create and enter. Selecting an entry updates the context's
 * current boss and switches the cost icons and awaken effects between energy and stone. The enter
 * and create paths check season state, inventory room and cost, and may first ask a yes/no level
 * warning. They then run an enter-room request coroutine that is guarded by _inEnterTransaction. A
 * reward dialog pages between boss types using flags that Awake computes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;
using obritia.Game;

public class BossRaidListController : BottomMenuController
{
	/// <summary>
	/// The left and right placements are positioned on screen in initializeLobby, and their offsets
	/// give the usable screen width for the list.
	/// </summary>
	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;
	public AnchoredManipulator[] _anchored;
	
	public SpriteText _titleText;
	public UIScrollList _bossList;
	public GameObject _bossListPrefab;
	public Transform _bossListBackground;
	public TileButtonHandler _createButton;
	public TileButtonHandler _enterButton;
	
	/// <summary>
	/// The slots start out null; every foreach over this array calls SetActive on each element, so
	/// the inspector must fill all of them. SetCreateEnterButton and Update both toggle these.
	/// </summary>
	public GameObject[] _awakeEffects = new GameObject[3];
	
	/// <summary>
	/// True only while processEnterRoom or processCreateRoom waits on its request. onEnterButton
	/// and both create-room buttons return early while it is set.
	/// </summary>
	private bool _inEnterTransaction;
	
	// 마지막 보스가 등장하고 다음 보스레이드까지 남은 시간
	public GameObject	_KrogothTime;
	public SpriteText _KrogothTimeText;
	public GameObject	_DoubleDragonTime;
	public SpriteText	_DoubleDragonTimeText;
	public GameObject	_ThanatusTime;
	public SpriteText	_ThanatusTimeText;

	// 탭 버튼
	public TileButtonHandler _TabKrogoth;
	public TileButtonHandler _TabDoubleDragon;
	public TileButtonHandler _TabThanatus;

	// 보스 리스트 탭 열거형
	private enum TabType
	{
		TAB_KROGOTH,
		TAB_DOUBLEDRAGON,
		TAB_THANATUS,

	}
	/// <summary>
	/// These values are compared against BossRaidBossInfo.mobType, cast to uint. Awake compares the
	/// literals 10601 and 10604, which equal TYPE_DDRAGON and TYPE_THANATUS.
	/// </summary>
	private enum MobType
	{

		TYPE_KROGOTH = 10603, // 크로고스
		TYPE_DDRAGON = 10601, // 더블 드래곤
		TYPE_THANATUS = 10604  // 타나투스
	}

	/// <summary>
	/// Reset to the Krogoth tab on every Show. The tab handlers change it and then call RefreshTab.
	/// </summary>
	BossRaidListController.TabType currTab;

	/// <summary>
	/// Set in Awake when today's boss list holds that type, and never cleared afterwards. The
	/// reward pager arrows and SetShowBoss read these flags.
	/// </summary>
	private bool hasDDragon;
	private bool hasThanatus;

	/// <summary>
	/// The boss type whose rewards the dialog shows. onBossReward sets it, and the prev and next
	/// handlers step it.
	/// </summary>
	private MobType _rewardPage = MobType.TYPE_KROGOTH;

	public DialogBackgroundHelper _createDialogContent;
	public DialogBackgroundHelper _bossRewardDialogContent;
	
	/// <summary>
	/// Split in half by refreshBossRewardButtons: the first half lists normal-boss levels and the
	/// second half lists awakened ones. With six buttons that is indices 0-2 and 3-5, matching the
	/// L0-L2 and R0-R2 handlers.
	/// </summary>
	public TileButtonHandler[] _brdButtons;
	public SpriteText _summonStoneValue;
	// 보상 목록 넘기기
	public TileButtonHandler _brdPrevButton;
	public TileButtonHandler _brdNextButton;
	

	public GameObject _createCostEnergyImg;
	public GameObject _createCostStoneImg;
	public GameObject _enterCostEnergyImg;
	public GameObject _enterCostStoneImg;
	
	public SpriteText _createCostValue;
	public SpriteText _enterCostValue;
	
	public GameObject _leftTorchFx;
	public GameObject _rightTorchFx;
	
	[System.Serializable]
	public class RewardItem
	{
		public AutoSimpleSprite GradeBackground;
		public Transform IconPlaceholder;

		TorchItemDef.ItemData _itemData;
		public TorchItemDef.ItemData ItemData { get {
			return _itemData;
		} }

		/// <summary>
		/// Stores the item so showItemInfo can open its details later. The grade enum value is used
		/// directly as the background tile index.
		/// </summary>
		public virtual void Show(TorchItemDef.ItemData itemData)
		{
			_itemData = itemData;
			GradeBackground.gameObject.SetActive(true);
			GradeBackground.TileIndex = (int)itemData.grade;
			InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
		}
		
		/// <summary>
		/// Clearing the data and hiding the background makes showItemInfo ignore this slot.
		/// </summary>
		public void Hide()
		{
			_itemData = null;
			GradeBackground.gameObject.SetActive(false);
		}
	}
	
	public BossRaidListController.RewardItem[] _rewardItems;
	
	/// <summary>
	/// Seconds remaining, counted down by processRemainTimeDisplay and read by
	/// showNextSeasonNotice.
	/// </summary>
	float _restTime;
	private void Awake()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		_titleText.Text = ts.GetString("BossRaid");
		_createButton.Text = ts.GetString("boss_create_room") + "\n ";
		_enterButton.Text = ts.GetString("boss_enter_room") + "\n ";


		// The two flags must be computed from today's list before the tomorrow loop below, because
		// SetShowBoss reads them.
		BossRaidInfo raidInfo = BossRaidContext.Instance.GetBossRaidInfo();

		foreach( BossRaidBossInfo info in raidInfo.bossInfos)
		{
			if(info.mobType == 10601)
			{
				hasDDragon = true;
			}
			if(info.mobType == 10604)
			{
				hasThanatus = true;
			}
		}


		foreach(BossRaidBossInfo info in raidInfo.tomorrowBossInfos)
				SetShowBoss(info);
	}

	void SetShowBoss(BossRaidBossInfo bossInfo)
	{

		// Only a positive remaining time is shown. The label for a type appears only if that type
		// is not already in today's list. Krogoth and any other type fall through the switch, so
		// nothing is shown for them.
		if(bossInfo.nextAppearRestTimes> 0){
			switch((MobType)bossInfo.mobType)
			{
			case MobType.TYPE_DDRAGON :
				if(hasDDragon == false)
				{
					_DoubleDragonTime.SetActive( true );
					_DoubleDragonTimeText.Text = SetShowBossTime(bossInfo.nextAppearRestTimes);
				}
				break;
			case MobType.TYPE_THANATUS :
				if(hasThanatus == false)
				{
					_ThanatusTime.SetActive(true);
					_ThanatusTimeText.Text = SetShowBossTime(bossInfo.nextAppearRestTimes);
				}
				break;
			}
		}
	}
	// time format 으로 string 변환
	string SetShowBossTime(float bossRestTime)
	{
		// Returns null when the time is not positive or the string table is missing. Example:
		// 90000 s is 25 h, so TotalHours is at least 24 and the day format gets Days 1, Hours 1.
		// 7500 s gives the time format with 2 hours and 5 minutes.
		TorchStringTable ts = TorchStringTable.Instance;
		if(bossRestTime > 0 
		   && null != ts)
		{
			System.TimeSpan  restTs= System.TimeSpan.FromSeconds(bossRestTime);
			if(restTs.TotalHours >= 24)
			{
			   return string.Format(ts.GetString("bossraid_reamin_day_f"), restTs.Days, restTs.Hours);
			}
			return string.Format(ts.GetString("bossraid_remain_time_f"), restTs.Hours, restTs.Minutes);
		}
		return null;
	}
		
	/// <summary>
	/// Deactivating the GameObject stops its coroutines in Unity, so each show starts a fresh
	/// countdown from the context's restTime.
	/// </summary>
	public override void Show(bool show, bool withAnim)
	{
		gameObject.SetActive(show);
		
		if(show)
		{
			// 처음 들어왔을 때 국왕 탭을 보여준다.
			currTab = TabType.TAB_KROGOTH;

			JDConfig.Instance.SetMenuPhase(true, true);
			SceneManager.PlaceLocalPCForUI(null);
			initializeLobby();
			refreshValuables();
			
			RefreshTab();

			
			
			StartCoroutine(processRemainTimeDisplay());
		}
	}
	
	void initializeLobby()
	{
		_anchorLeft.PositionOnScreen();
		_anchorRight.PositionOnScreen();
		foreach (AnchoredManipulator obj in _anchored)
			obj.Position();

		// Each value is the local x of a screen edge: the transform x minus its screen offset. The
		// list gets the distance between the edges minus 400.
		float left = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
		float right = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
		float screenWidth = right - left;
		float listWidth = screenWidth - 400;

		Vector2 viewableArea = _bossList.viewableArea;
		Vector3 pos = _bossList.transform.localPosition;
		// Both branches move the list by half the width change. For a list centred on its
		// transform, this keeps its left edge in place. Example: viewable width 1000 and list
		// width 880 move pos.x left by 60.
		if (viewableArea.x - listWidth > 0)
		{
			pos.x -= (viewableArea.x - listWidth) / 2;
		}
		else
		{
			pos.x += (listWidth - viewableArea.x) / 2;
		}
		viewableArea.x = listWidth;
		_bossList.viewableArea = viewableArea;
		_bossList.transform.localPosition = pos;
		// Refreshes the list camera after its viewable area and position changed.
		_bossList.UpdateCamera();
	}
	void refreshValuables()
	{
		_summonStoneValue.Text = PridaRix.JDGameData.SummonStone.ToString();
	}
	/// <summary>
	/// The loop measures real elapsed time across each wait instead of assuming exactly one second.
	/// WaitForSeconds follows Time.timeScale, while realtimeSinceStartup does not. The loop ends
	/// once _restTime drops below zero. The torch effects follow the closed flag, which is read
	/// once when the coroutine starts.
	/// </summary>
	IEnumerator processRemainTimeDisplay()
	{
		BossRaidInfo info = BossRaidContext.Instance.GetBossRaidInfo();
		_restTime  =info.restTime;
		while (_restTime >= 0)
		{
			System.TimeSpan ts = System.TimeSpan.FromSeconds(_restTime);

			_leftTorchFx.SetActive(!info.closed);
			_rightTorchFx.SetActive(!info.closed);
			float before = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(1f);
			float delta = Time.realtimeSinceStartup - before;
			_restTime -= delta;
		}
	}
	public override void OnAfterNearContentShown()
	{
		// Hides this menu when nearer content is shown over it.
		gameObject.SetActive(false);
	}
	public override bool OnUIStackManagerBack()
	{
		TopMenuController.PopBottomMenu();
		return true;
	}

	/// <summary>
	/// Tapping the tab that is already selected returns without rebuilding the list. The same holds
	/// for the two handlers below.
	/// </summary>
	private void OnKrogothTab()
	{
		if(TabType.TAB_KROGOTH == currTab)
			return;

		currTab = TabType.TAB_KROGOTH;
		RefreshTab();
	}

	private void OnDoubleDragonTab()
	{
		if(TabType.TAB_DOUBLEDRAGON == currTab)
			return;

		currTab = TabType.TAB_DOUBLEDRAGON;
		RefreshTab();
	}

	private void OnThanatusTab()
	{
		if(TabType.TAB_THANATUS == currTab)
			return;

		currTab = TabType.TAB_THANATUS;
		RefreshTab();
	}

	// 탭 변경될 때 
	private void RefreshTab()
	{
		// Builds today's entries for the tab's boss type first. If that leaves the list empty, it
		// rebuilds the list from tomorrow's entries for the same type.
		switch(currTab)
		{
			case TabType.TAB_KROGOTH:
				RefreshEnableTab ((uint)MobType.TYPE_KROGOTH);
				break;
			case TabType.TAB_DOUBLEDRAGON:
				RefreshEnableTab ((uint)MobType.TYPE_DDRAGON);
				break;
			case TabType.TAB_THANATUS:
				RefreshEnableTab ((uint)MobType.TYPE_THANATUS );
				break;
		}
		// 리스트는 하나도 없는 빈페이지가 나온 경우
		// 내일 등장할 보스의 정보를 보여주도록함
		if (_bossList.Count <= 0)
		{

			switch(currTab)
			{
				case TabType.TAB_KROGOTH:
					RefreshDisableTab ((uint)MobType.TYPE_KROGOTH);
					break;
				case TabType.TAB_DOUBLEDRAGON:
					RefreshDisableTab ((uint)MobType.TYPE_DDRAGON);
					break;
				case TabType.TAB_THANATUS:
					RefreshDisableTab ((uint)MobType.TYPE_THANATUS );
					break;
			}
		}
	}

	private void RefreshEnableTab(uint bossType)
	{
		// Only exposed entries of the requested type get a container. Each container receives the
		// reward and click callbacks, and its last argument is true here and false for tomorrow's
		// entries.
		_bossList.ClearList(true);
		BossRaidContext brc = BossRaidContext.Instance;
		for (int i = 0; i < brc.GetBossCount(); i++)
		{
			BossRaidBossInfo bossInfo = brc.GetBossInfo(i);
			if(bossType == bossInfo.mobType && bossInfo.isExposed)
			{

				BossRaidListContainer container = _bossList.CreateItem(_bossListPrefab) 
				                                            as BossRaidListContainer;
				container.Set(bossInfo, onBossReward, onClicked, true);
			}
		}
		// Runs before BossInfo is read, so the selection below reflects the requested type.
		// onClicked always returns true, which re-enables the buttons that RefreshDisableTab turns
		// off.
		BossRaidContext.Instance.findMyBoss(bossType);
		_bossList.RepositionItems();
		if (onClicked(BossRaidContext.Instance.BossInfo))
		{
			UIUtility.SetButtonEnabled(_enterButton, true);
			UIUtility.SetButtonEnabled(_createButton, true);
		}
	}

	// 남은것이 없을 때 다음에 등장할 레이드 정보를 보여준다.
	private void RefreshDisableTab(uint type)
	{
		// Lists tomorrow's exposed entries of the type and scrolls to the first one. Create and
		// enter are disabled while only these entries are shown.
		_bossList.ClearList(true);
		BossRaidContext brc = BossRaidContext.Instance;
		
		BossRaidInfo raidInfo = brc.GetBossRaidInfo();
		List<BossRaidBossInfo> bossInfos = raidInfo.tomorrowBossInfos;
		foreach(BossRaidBossInfo info in bossInfos)
		{
			if(info.mobType == type)
			{
				if(info.isExposed)
				{
					BossRaidListContainer container = _bossList.CreateItem(_bossListPrefab) 
						as BossRaidListContainer;
					container.Set(info, onBossReward, onClicked, false);
				}
			}


		}
		_bossList.RepositionItems();
		_bossList.ScrollToItem( 0, 1 );
		UIUtility.SetButtonEnabled(_enterButton, false);
		UIUtility.SetButtonEnabled(_createButton, false);
	}
	
	
	
	/// <summary>
	/// Marks the container whose info matches as selected and clears the selection on all the
	/// others. It moves the context's current boss by stage index only when that boss differs. If
	/// nothing matches, selectedIndex stays 0 and the list scrolls to the first item.
	/// </summary>
	public bool onClicked(BossRaidBossInfo info)
	{
		int selectedIndex = 0;
		if (_bossList.Count > 0)
		{
			for (int i = 0; i < _bossList.Count; i++)
			{
				BossRaidListContainer con = _bossList.GetItem(i) as BossRaidListContainer;
				if (con.info == info)
				{
					selectedIndex = i;
					con.Selected = true;
					if (BossRaidContext.Instance.GetBossInfo(BossRaidContext.Instance.GetCurBossIndex()) != info)
						BossRaidContext.Instance.SetCurBossByStageIndex(info.stageIndex);
				}
				else
					con.Selected = false;
			}
		}
		
		SetCreateEnterButton(info);
		_bossList.ScrollToItem(selectedIndex, 1);
		
		return true;
	}
	/// <summary>
	/// Repeats the selection steps of the overload above without a return value. A change to one
	/// overload should be mirrored in the other.
	/// </summary>
	public void onClicked(BossRaidListContainer container, BossRaidBossInfo info)
	{
		int selectedIndex = 0;
		if (_bossList.Count > 0)
		{
			for (int i = 0; i < _bossList.Count; i++)
			{
				BossRaidListContainer con = _bossList.GetItem(i) as BossRaidListContainer;
				if (con.info == info)
				{
					selectedIndex = i;
					con.Selected = true;
					if (BossRaidContext.Instance.GetBossInfo(BossRaidContext.Instance.GetCurBossIndex()) != info)
						BossRaidContext.Instance.SetCurBossByStageIndex(info.stageIndex);
				}
				else
					con.Selected = false;
			}
		}
		SetCreateEnterButton(info);
		_bossList.ScrollToItem(selectedIndex, 1);
	}
	/// <summary>
	/// A normal boss shows energy icons, and both costs come from the context's current boss. Any
	/// other boss type shows stone icons with the fixed summon and enter prices. _isAwakenBoss
	/// records the choice for Update.
	/// </summary>
	void SetCreateEnterButton(BossRaidBossInfo info)
	{
		if(info.bossType == BossRaidBossInfo.BossType.BOSS_TYPE_NORMALBOSS)
		{
			_isAwakenBoss = false;
			_createCostEnergyImg.SetActive( true );
			_createCostStoneImg.SetActive( false );
			_enterCostEnergyImg.SetActive( true );
			_enterCostStoneImg.SetActive( false );
			foreach (GameObject go in _awakeEffects)
			{
				go.SetActive(false);	
			}
			UIUtility.SetTextWithIconOnLeft(_createCostValue, BossRaidContext.Instance.GetCurBossEnergyCost());
			UIUtility.SetTextWithIconOnLeft(_enterCostValue, BossRaidContext.Instance.GetCurBossEnergyCost());
		}
		else
		{
			_isAwakenBoss = true;
			_createCostEnergyImg.SetActive( false );
			_createCostStoneImg.SetActive( true );
			_enterCostEnergyImg.SetActive( false );
			_enterCostStoneImg.SetActive( true );
			foreach (GameObject go in _awakeEffects)
			{
				go.SetActive(true);	
			}
			UIUtility.SetTextWithIconOnLeft(_createCostValue, PriceTable.BossRaidAwakenSummonCost);
			UIUtility.SetTextWithIconOnLeft(_enterCostValue, PriceTable.BossRaidAwakenEnterCost);
		}
	}
	/// <summary>
	/// The checks run in order: pending request, closed season, full inventory, no selected boss,
	/// then cost. Each failed check shows its dialog and stops.
	/// </summary>
	public void onEnterButton()
	{
		if (_inEnterTransaction)
			return;
		
		if (BossRaidContext.Instance.IsClosed())
		{
			showNextSeasonNotice();
			return;
		}
		
		if (PridaRix.JDGameData.CurInvenSize >= PridaRix.JDGameData.MaxInvenSize)
		{
			ErrorDialog.ShowInvenFull();
			return;
		}
		
		BossRaidBossInfo bossInfo = BossRaidContext.Instance.BossInfo;
		if (bossInfo == null)
			return;
		
		if (bossInfo.bossType == BossRaidBossInfo.BossType.BOSS_TYPE_NORMALBOSS)
		{
			if (bossInfo.energyCost > PridaRix.JDGameData.Energy)
			{
				ErrorDialog.ShowNotEnoughEnergy();
				return;
			}
		}
		else
		{
			ItemInfo ii = PridaRix.JDGameData.GetSelCharItem(900014u);
			// A missing stone item counts as zero. With no item, any positive enter cost leads to
			// the stone error.
			uint summonStone = (uint)(ii == null ? 0 : ii.stackCount);
			if (PriceTable.BossRaidAwakenEnterCost > summonStone)
			{
				_createDialogContent.Hide();
				ErrorDialog.ShowNotEnoughStoneError(PriceTable.BossRaidAwakenEnterCost);
				return;
			}
		}
		if (PridaRix.JDGameData.CurInvenSize >= PridaRix.JDGameData.MaxInvenSize)
		{
			ErrorDialog.ShowInvenFull();
			return;
		}
		enterRoom();
	}
	
	void enterRoom()
	{
		// When checkBossLevel shows its warning it returns false. The room is then entered only
		// from the dialog callback, and only on the YES result. Without a warning, the room is
		// entered right away.
		if (!checkBossLevel((DialogBackground db) => {
			string result = db.Result;
			DialogBackground.DEFAULT_CALLBACK(db);
			if (result.Equals("DIALOG_BACKGROUND_YES"))
			{
				StartCoroutine(processEnterRoom());
			}
		}))
			return;
		
		StartCoroutine(processEnterRoom());
	}
	bool checkBossLevel(DialogBackground.DialogCallback callback)
	{
		BossRaidBossInfo bri = BossRaidContext.Instance.BossInfo;
		// Warns only when the player is more than five levels above the recommendation. With
		// recommendLevel 30, level 36 warns because 35 < 36, and level 35 does not. No selected
		// boss means no warning.
		if (bri != null && bri.recommendLevel + 5 < PridaRix.JDGameData.Level)
		{
			TorchStringTable ts = TorchStringTable.Instance;
			DialogBackground.ShowYesNoDialogSimple(ts.GetString("notice"), ts.GetString("boss_warning_low_reward"), callback);
			return false;
		}
		return true;
	}
	IEnumerator processEnterRoom()
	{
		// The flag and spinner are cleared as soon as the request returns, before any branching,
		// so an error path does not leave the enter and create buttons blocked.
		_inEnterTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		
		// Reconnect is off for this request. The third argument is true here and false in
		// processCreateRoom. The stage index comes from the context's current boss.
		yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, true, RoomType.ROOM_TYPE_BOSSRAID,
			true, BossRaidContext.Instance.GetCurBossStageIndex()));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inEnterTransaction = false;
		// Socket and timeout failures send the player to the village. Any other RPC status
		// continues on to deserialization.
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToVillage);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.TIMEOUT, SceneManager.Instance.moveToVillage);
			yield break;
		}
		EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
		switch (ans.errorCode)
		{
		case ErrorCode.NOT_ENOUGH_SUMMON_STONE:
			ErrorDialog.ShowNotEnoughStoneError(PriceTable.BossRaidAwakenEnterCost);
			yield break;
		case ErrorCode.ROOM_NOT_FOUND:
			// A missing room both starts the boss raid re-enter coroutine and opens a dialog that
			// offers to create a room.
			StartCoroutine(SceneManager.Instance.Process_ReenterBossraid());
			showCannotFindRoom();
			yield break;
		case ErrorCode.CHALLENGE_CLOSED:
			showNextSeasonNotice();
			yield break;
		case ErrorCode.NONE:
			// On success, the answer is applied, each player's object id is registered, and each
			// game option is set before the room screen opens.
			Network.Instance.HandleEnterRoomAns(ans, false);
			foreach (CharacterTotalInfo playerInfo in ans.players)
			{
				BossRaidContext.Instance.AddPlayer(playerInfo.instanceInfo.objectId);
			}
			foreach (ChangeOptionReq.OptionInfo opInfo in ans.options)
			{
				BossRaidContext.Instance.SetGameOption(opInfo.opName, opInfo.val);
			}
			BossRaidRoomController.ShowBossRaidRoom();
			break;
		default:
			// A rank group error returns to the village after its dialog. Any other server error
			// reloads the boss raid screen through its stack tag when the dialog closes.
			if (ans.errorCode == ErrorCode.LOW_RANK_GROUP)
			{
				ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, (DialogBackground db) => {
					StartCoroutine(SceneManager.Instance.GoToVillage());
				});
			}
			else
			{
				ErrorDialog.ShowCommonError(ans.errorCode, (DialogBackground db) => {
					StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID"));	
				});
			}
			yield break;
		}
	}
	
	private void showCannotFindRoom()
	{
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
		db._ContentText.Text = TorchStringTable.Instance.GetString("not_avail_room");
		db._ContentText.SetCharacterSize(32);
		// The YES button leads through cannotFindRoomCallback to onCreateButton.
		db._ButtonInfos = new DialogBackground.ButtonInfo[2] {
			new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("close"), "DIALOG_BACKGROUND_BACK", true),
			new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("boss_create_room"), "DIALOG_BACKGROUND_YES", true)
		};
		db._ContentWidth = 640f;
		db._ContentHeight = 220f;
		db._Callback = new DialogBackground.DialogCallback(cannotFindRoomCallback);
		db.Apply();
		db.Show();
	}
	private void cannotFindRoomCallback(DialogBackground db)
	{
		string result = db.Result;
		DialogBackground.DEFAULT_CALLBACK(db);
		if (result.Equals("DIALOG_BACKGROUND_YES"))
		{
			onCreateButton();
		}
	}
	private void showNextSeasonNotice()
	{
		// TimeSpan.Hours excludes whole days. For 90061 s, the dialog receives 1 hour, 1 minute
		// and 1 second.
		System.TimeSpan ts = System.TimeSpan.FromSeconds(_restTime);
		DialogBackground.ShowOKDialog("notice", "bossraid_next_season_notice",
				ts.Hours, ts.Minutes, ts.Seconds);
	}
	
	/// <summary>
	/// Returns early while the create dialog is already open. The checks follow the same order as
	/// onEnterButton but use the summon cost, and a null selected boss skips the cost checks. The
	/// request itself starts from the public and private buttons.
	/// </summary>
	void onCreateButton()
	{
		if (_createDialogContent.DB != null)
			return;
		
		if (BossRaidContext.Instance.IsClosed())
		{
			showNextSeasonNotice();
			return;
		}
		if (PridaRix.JDGameData.CurInvenSize >= PridaRix.JDGameData.MaxInvenSize)
		{
			ErrorDialog.ShowInvenFull();
			return;
		}
		BossRaidBossInfo bossInfo = BossRaidContext.Instance.BossInfo;
		if (bossInfo != null)
		{
			if (bossInfo.bossType == BossRaidBossInfo.BossType.BOSS_TYPE_NORMALBOSS)
			{
				if (bossInfo.energyCost > PridaRix.JDGameData.Energy)
				{
					ErrorDialog.ShowNotEnoughEnergy();
					return;
				}
			}
			else
			{
				ItemInfo ii = PridaRix.JDGameData.GetSelCharItem(900014u);
				uint summonStone = (uint)(ii == null ? 0 : ii.stackCount);
				if (PriceTable.BossRaidAwakenSummonCost > summonStone)
				{
					_createDialogContent.Hide();
					ErrorDialog.ShowNotEnoughStoneError(PriceTable.BossRaidAwakenSummonCost);
					return;
				}
			}
		}
		createRoom();
	}
	void createRoom()
	{
		_createDialogContent.Show();
	}
	
	/// <summary>
	/// The level warning gates the request in the same way as enterRoom. The dialog is hidden
	/// before processCreateRoom starts, whether right away or on YES. The private button below
	/// differs only in passing false.
	/// </summary>
	void onCreateRoomPublicButton()
	{
		if (_inEnterTransaction)
			return;
		
		if (!checkBossLevel((DialogBackground db) => {
			string result = db.Result;
			DialogBackground.DEFAULT_CALLBACK(db);
			if (result.Equals("DIALOG_BACKGROUND_YES"))
			{
				_createDialogContent.Hide();
				StartCoroutine(processCreateRoom(true));
			}
			}))
			return;
		
		_createDialogContent.Hide();
		StartCoroutine(processCreateRoom(true));
	}
	void onCreateRoomPrivateButton()
	{
		if (_inEnterTransaction)
			return;
		
		if (!checkBossLevel((DialogBackground db) => {
			string result = db.Result;
			DialogBackground.DEFAULT_CALLBACK(db);
			if (result.Equals("DIALOG_BACKGROUND_YES"))
			{
				_createDialogContent.Hide();
			StartCoroutine(processCreateRoom(false));
			}
		}))
			return;
		
		_createDialogContent.Hide();
		StartCoroutine(processCreateRoom(false));
	}
	
	IEnumerator processCreateRoom(bool isPublic)
	{
		// Uses the same flag and spinner handling as processEnterRoom. On success it also sends an
		// online-state request after the room opens.
		_inEnterTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		
		yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, false, RoomType.ROOM_TYPE_BOSSRAID,
			isPublic, BossRaidContext.Instance.GetCurBossStageIndex()));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inEnterTransaction = false;
		switch (rpc._errorCode)
		{
		// A transport OK can still carry a user error code. A nonzero code shows that error and
		// stops before deserialization.
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToVillage);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.TIMEOUT, SceneManager.Instance.moveToVillage);
			yield break;
		}
		EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
		if (ans.errorCode != ErrorCode.NONE)
		{
			if (ans.errorCode == ErrorCode.LOW_RANK_GROUP)
			{
				ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, (DialogBackground db) => {
					StartCoroutine(SceneManager.Instance.GoToVillage());
				});
			}
			else if (ans.errorCode == ErrorCode.NOT_ENOUGH_SUMMON_STONE)
			{
				ErrorDialog.ShowNotEnoughStoneError(PriceTable.BossRaidAwakenSummonCost);
			}
			else
			{
				ErrorDialog.ShowCommonError(ans.errorCode, (DialogBackground db) => {
					StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID"));
				});
			}
			yield break;
		}
		
		Network.Instance.HandleEnterRoomAns(ans, false);
		foreach (CharacterTotalInfo playerInfo in ans.players)
		{
			BossRaidContext.Instance.AddPlayer(playerInfo.instanceInfo.objectId);
		}
		foreach (ChangeOptionReq.OptionInfo opInfo in ans.options)
		{
			BossRaidContext.Instance.SetGameOption(opInfo.opName, opInfo.val);
		}
		BossRaidRoomController.ShowBossRaidRoom();
		CommClient.Instance.SendSetOnlineStateReq();
	}

	
	public void onBossReward(BossRaidListContainer container, BossRaidBossInfo info)
	{
		// Ignored while the reward dialog is open. A tapped entry of one of the three known types
		// sets the page. Any other type keeps the previous page.
		if (_bossRewardDialogContent.DB != null)
			return;
		
		switch (info.mobType)
		{
		case  (uint)MobType.TYPE_KROGOTH:
			_rewardPage = (MobType)info.mobType;
			break;
		case (uint)MobType.TYPE_DDRAGON:
			_rewardPage = (MobType)info.mobType;
			break;
		case (uint)MobType.TYPE_THANATUS:
			_rewardPage = (MobType)info.mobType;
			break;
		}
		bossRewardArrowButtonImpl(info);
		_bossRewardDialogContent.Show();
	}
	
	/// <summary>
	/// Arrow states depend on the page and the flags. The tapped entry is rendered if it matches
	/// the page; otherwise the first entry of the page type in today's list is rendered. If no
	/// entry has that type, the dialog keeps its previous contents.
	/// </summary>
	void bossRewardArrowButtonImpl(BossRaidBossInfo info)
	{
		BossRaidContext brc = BossRaidContext.Instance;
		BossRaidInfo raidInfo = brc.GetBossRaidInfo();

		switch(_rewardPage)
		{
		case MobType.TYPE_KROGOTH:
			UIUtility.SetButtonEnabled(_brdPrevButton, false);
			UIUtility.SetButtonEnabled(_brdNextButton, hasDDragon || hasThanatus );
			break;
		case MobType.TYPE_DDRAGON:
			UIUtility.SetButtonEnabled(_brdPrevButton, true);
			UIUtility.SetButtonEnabled(_brdNextButton, hasThanatus );
			break;
		case MobType.TYPE_THANATUS:
			if(hasThanatus)
			{
				UIUtility.SetButtonEnabled(_brdPrevButton, true);
				UIUtility.SetButtonEnabled(_brdNextButton, false );
			}
			break;
		}
		if (info.mobType == (uint)_rewardPage)
		{
			refreshBossRewardButtons(info);
			refreshBossRewards(info);
		}
		else
		{
			for (int j = 0; j < brc.GetBossCount(); j++)
			{
				BossRaidBossInfo mi = brc.GetBossInfo(j);
				if (mi.mobType == (uint)_rewardPage)
				{
					refreshBossRewardButtons(mi);
					refreshBossRewards(mi);
					break;
				}
			}
		}
	}
	void refreshBossRewardButtons(BossRaidBossInfo info)
	{
		BossRaidContext brc = BossRaidContext.Instance;
		TorchStringTable ts = TorchStringTable.Instance;
		BossRaidInfo raidInfo = BossRaidContext.Instance.GetBossRaidInfo();
		List<BossRaidBossInfo> bossInfos = raidInfo.tomorrowBossInfos;
			
		int leftCount = 0;
		// With six buttons, rightCount and rightIdx are 3. Normal bosses fill slots 0-2 and
		// awakened bosses fill slots 3-5, and each loop stops when its half is full.
		int rightCount = _brdButtons.Length / 2;
		int rightIdx = rightCount;
		string bossName = TorchRaceContext.GetBossName(info.mobType);
		string level = ts.GetString("level_f");
		string awaken = ts.GetString("awaken");
		
		for (int j = 0; j < brc.GetBossCount(); j++)
		{
			BossRaidBossInfo mi = brc.GetBossInfo(j);
			if (mi.mobType == info.mobType)
			{
				if (mi.bossType == BossRaidBossInfo.BossType.BOSS_TYPE_NORMALBOSS)
				{
					TileButtonHandler tbh = _brdButtons[leftCount++];
					tbh.Data = mi;
					tbh.Text = string.Format("{0} {1}", bossName, string.Format(level, (object) mi.bossLevel));
					tbh.gameObject.SetActive(true);
					if (leftCount >= rightCount)
						break;
				}
			}
		}
		// Hides the unused left slots and clears their data so rewardButtonImpl ignores them.
		for (; leftCount < rightCount; leftCount++)
		{
			TileButtonHandler tbh = _brdButtons[leftCount];
			tbh.gameObject.SetActive(false);
			tbh.Data = null;
		}
		
		for (int j = 0; j < brc.GetBossCount(); j++)
		{
			BossRaidBossInfo mi = brc.GetBossInfo(j);
			if (mi.mobType == info.mobType)
			{
				if (mi.bossType == BossRaidBossInfo.BossType.BOSS_TYPE_AWAKENEDBOSS)
				{
					TileButtonHandler tbh = _brdButtons[rightIdx++];
					tbh.data = mi;
					// Awakened labels put the awaken string in brackets before the boss name and
					// level.
					tbh.Text = string.Format("[{0}]{1} {2}", awaken, bossName, string.Format(level, (object) mi.bossLevel));
					tbh.gameObject.SetActive(true);
					if (rightIdx >= _brdButtons.Length)
						break;
				}
			}
		}
		for (; rightIdx < _brdButtons.Length; rightIdx++)
		{
			TileButtonHandler tbh = _brdButtons[rightIdx];
			tbh.gameObject.SetActive(false);
			tbh.Data = null;
		}
	}
	
	void refreshBossRewards(BossRaidBossInfo info)
	{
		// Disables the button whose data equals the shown boss, so only other levels can be
		// pressed. Hidden buttons are skipped.
		foreach (TileButtonHandler tbh in _brdButtons)
		{
			if (!tbh.gameObject.activeSelf)
				continue;
			
			UIUtility.SetButtonEnabled(tbh, !info.Equals(tbh.Data));
		}
		int idx = 0;
		// Item types with no table entry are skipped without using a slot. With eight slots and
		// five rewards, one of them unknown, slots 0-3 are filled and 4-7 are hidden.
		foreach (ItemInfo rewardItem in info.rewards)
		{
			TorchItemDef.ItemData item = PridaRix.JDItemTable.GetItemData(rewardItem.itemType);
			if (item == null)
				continue;
			_rewardItems[idx ++].Show(item);
		}
		for (; idx < _rewardItems.Length; idx ++)
		{
			_rewardItems[idx].Hide();
		}
	}
	
	/// <summary>
	/// The reward slot handlers map in order to _rewardItems indices 0 through 7.
	/// </summary>
	void onBossReward1()
	{
		showItemInfo(_rewardItems[0]);
	}
	
	void onBossReward2()
	{
		showItemInfo(_rewardItems[1]);
	}
	
	void onBossReward3()
	{
		showItemInfo(_rewardItems[2]);
	}
	
	void onBossReward4()
	{
		showItemInfo(_rewardItems[3]);
	}
	
	void onBossReward5()
	{
		showItemInfo(_rewardItems[4]);
	}
	
	void onBossReward6()
	{
		showItemInfo(_rewardItems[5]);
	}
	void onBossReward7()
	{
		showItemInfo(_rewardItems[6]);
	}
	void onBossReward8()
	{
		showItemInfo(_rewardItems[7]);
	}
	
	void showItemInfo(RewardItem item)
	{
		// Hidden or cleared slots open nothing.
		if (!item.GradeBackground.gameObject.activeSelf ||
				item.ItemData == null)
			return;
		ItemRewardDialogController.ShowItemReward(item.ItemData);
	}
	
	/// <summary>
	/// L0-L2 map to indices 0-2 and R0-R2 to 3-5, which matches the halves of a six-button array.
	/// </summary>
	void onBossRewardButtonL0()
	{
		rewardButtonImpl(_brdButtons[0]);
	}
	void onBossRewardButtonL1()
	{
		rewardButtonImpl(_brdButtons[1]);
	}
	void onBossRewardButtonL2()
	{
		rewardButtonImpl(_brdButtons[2]);
	}
	void onBossRewardButtonR0()
	{
		rewardButtonImpl(_brdButtons[3]);
	}
	void onBossRewardButtonR1()
	{
		rewardButtonImpl(_brdButtons[4]);
	}
	void onBossRewardButtonR2()
	{
		rewardButtonImpl(_brdButtons[5]);
	}
	
	void rewardButtonImpl(TileButtonHandler button)
	{
		// Redraws only the rewards and button enabled states, not the button layout. The pressed
		// level becomes disabled and the others become enabled again.
		if (button.enabled == false || !button.gameObject.activeSelf || button.Data == null)
			return;
		BossRaidBossInfo info = button.Data as BossRaidBossInfo;
		refreshBossRewards(info);
	}

	/// <summary>
	/// Thanatus steps back to Double Dragon when that type is in today's list, and otherwise to
	/// Krogoth. Krogoth has no previous page.
	/// </summary>
	void onBossRewardButtonPrev()
	{
		switch (_rewardPage)
		{
		case MobType.TYPE_KROGOTH:
			return;
		case MobType.TYPE_DDRAGON:
			_rewardPage = MobType.TYPE_KROGOTH;
			break;
		case MobType.TYPE_THANATUS:
			
			if(hasDDragon == true)
			{
				_rewardPage = MobType.TYPE_DDRAGON;
			}
			else
			{
				_rewardPage = MobType.TYPE_KROGOTH;
			}
			break;
		}
		bossRewardArrowButtonImpl();
	}
	/// <summary>
	/// From Krogoth, the next page is the first type present today, Double Dragon before Thanatus.
	/// With neither present, it returns without redrawing.
	/// </summary>
	void onBossRewardButtonNext()
	{
		switch (_rewardPage)
		{
		case MobType.TYPE_KROGOTH:
			if(hasDDragon == true)
			{
				_rewardPage = MobType.TYPE_DDRAGON;
			}
			else if(hasThanatus == true)
			{
				_rewardPage = MobType.TYPE_THANATUS;
			}
			else
			{
				return;
			}
			break;
		case MobType.TYPE_DDRAGON:
			if(hasThanatus == true)
			{
				_rewardPage = MobType.TYPE_THANATUS;
			}
			break;
		case MobType.TYPE_THANATUS:
			return;
		}
		bossRewardArrowButtonImpl();
	}
	
	/// <summary>
	/// Uses the context's current BossInfo as the starting entry, not a tapped one. Otherwise it
	/// matches the one-argument overload.
	/// </summary>
	void bossRewardArrowButtonImpl()
	{
		BossRaidContext brc = BossRaidContext.Instance;
		BossRaidBossInfo info = brc.BossInfo;
		switch (_rewardPage)
		{
		case MobType.TYPE_KROGOTH:
			UIUtility.SetButtonEnabled(_brdPrevButton, false);

			UIUtility.SetButtonEnabled(_brdNextButton, hasDDragon || hasThanatus );

			break;
		case MobType.TYPE_DDRAGON:
			UIUtility.SetButtonEnabled(_brdPrevButton, true);
			UIUtility.SetButtonEnabled(_brdNextButton, hasThanatus );
			break;
		case MobType.TYPE_THANATUS:
			if(hasThanatus)
			{
				UIUtility.SetButtonEnabled(_brdPrevButton, true);
				UIUtility.SetButtonEnabled(_brdNextButton, false );
			}
			break;
		}
		
		if (info.mobType == (uint)_rewardPage)
		{
			refreshBossRewardButtons(info);
			refreshBossRewards(info);
		}
		else
		{
			for (int j = 0; j < brc.GetBossCount(); j++)
			{
				BossRaidBossInfo mi = brc.GetBossInfo(j);
				if (mi.mobType == (uint)_rewardPage)
				{
					refreshBossRewardButtons(mi);
					refreshBossRewards(mi);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Set by SetCreateEnterButton and read every frame by Update.
	/// </summary>
	private bool _isAwakenBoss;
	/// <summary>
	/// The awaken effects match _isAwakenBoss only while the nearest UI stack entry is named
	/// ChatButton and the shop is absent or inactive; otherwise they are turned off. SetActive is
	/// called only when the state actually differs.
	/// </summary>
	private void Update() {
		GameObject go = UIStackManager.Instance.GetNearest();
		GameObject shop = UIStackManager.Instance.ObjectByTag("UISTACK_SHOP");
		if(go.name == "ChatButton"
		   && (null == shop || !shop.gameObject.activeSelf))
		{
			foreach (GameObject obj in _awakeEffects) {
				if(obj.activeSelf != _isAwakenBoss)
					obj.SetActive(_isAwakenBoss);
			}
		}
		else
		{
			foreach (GameObject obj in _awakeEffects) {
				if(obj.activeSelf)
					obj.SetActive(false);
			}
		}
	}
}
