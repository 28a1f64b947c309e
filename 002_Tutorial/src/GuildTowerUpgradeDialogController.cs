/*
 * Drives the guild tower upgrade dialog. ShowGuildTowerUpgrade takes the controller off the UI
 * stack or instantiates it, and wraps it in a classic dialog. Show then loads floor 1 from
 * GuildEmblemManager's cached tower list, and RefreshTab and RefreshUpgradeItem fill in the stats,
 * the buttons and the three material rows. The player picks material amounts on each ItemIcon row
 * with plus and minus; confirming runs Process_UpgradeGuildTower, which sends those amounts and
 * then re-fetches all tower info. Repair goes through a select dialog and then a normal or gem
 * confirmation, and Process_RepairGuildTower patches currentTowerInfo in place. The static
 * upgradeItems record is shared by the controller and its rows, and the transaction flags stop
 * duplicate requests while one is in flight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia.Client;

/// <summary>
/// One instance lives on the Dialog_GuildTowerUpgrade prefab; between openings it is parked on the
/// UI stack under the UISTACK_GUILDTOWERUPGRADE tag and reused.
/// </summary>
public class GuildTowerUpgradeDialogController : MonoBehaviour
{
	#region Member Variables

	/// <summary>
	/// One row of the upgrade confirmation dialog. ShowGuildTowerUpgradeDialog pairs entry i with
	/// slot i of upgradeItems and _upgradeItems, so this array must not be longer than either of
	/// them.
	/// </summary>
	[System.Serializable]
	public class UpgradeItemDisplay
	{
		public Transform _iconPlaceholder;
		public SpriteText _upgradePercent;
		public SpriteText _upgradeCost;
		public SpriteText _upgradeTotalCost;

	}

	public SpriteText	 	_towerFloorValue;
	public SpriteText	 	_towerLevelValue;
	public SpriteText       _towerHPValue;
	public SpriteText       _towerDPSValue;
	public SpriteText       _towerDEFValue;
	public SpriteText       _towerResistValue;
	public TileButtonHandler  _towerPrevButton;
	public TileButtonHandler  _towerNextButton;
	public TileButtonHandler  _towerUpgradeButton;
	public TileButtonHandler  _towerRestoreButton;
	/// <summary>
	/// Overall progress bar. RefreshUpgradeItem sets its width to _towerUpgradeGaugeWidth times the
	/// average fill percentage over 100, capped at the full width.
	/// </summary>
	public SpriteRoot		_towerUpGaugeBar;
	public float			_towerUpgradeGaugeWidth;
	public SpriteText		_towerUpgradePercentValue;
	/// <summary>
	/// Parent for the level-up banner that is queued when an upgrade answer reports a changed
	/// level.
	/// </summary>
	public Transform		_notifyMessageLayer;

	/// <summary>
	/// Content roots reused as the bodies of the repair, gem repair, repair select and upgrade
	/// confirmation sub-dialogs; they are filled again each time a dialog opens.
	/// </summary>
	public GameObject       _gtRepairDialogContent;
	public GameObject		_gtRepairSolDialogContent;	
	public GameObject		_gtRepairSelectDialogContent;
	public GameObject		_gtUpgradeDialogContent;
	public SpriteText       _gtUpgradeConfirmText;
	public UpgradeItemDisplay[]	_gtUpgradeConfirmData;

	/// <summary>
	/// The three material rows. Index i matches slot i of upgradeItems, and the
	/// OnItemPlus/OnItemMinus handlers check this array's length before indexing.
	/// </summary>
	public ItemIcon[]		_upgradeItems;
	/// <summary>
	/// The floor being shown, starting at 1. Show resets it to 1, and OnPrevTower and OnNextTower
	/// keep it within 1..GetTowerFloorCount().
	/// </summary>
	uint	currentTowerFloor = 1;

	bool guildTowerInfoTransaction = false;
	/// <summary>
	/// This flag and the repair flag below are set while their RPC coroutine runs.
	/// ShowGuildTowerUpgradeDialog, ShowGuildTowerRepairSelectDialog, ShowGuildTowerRepairDialog
	/// and OnRepairTowerSol return early while the matching flag is true.
	/// </summary>
	bool guildTowerUpgradeTransaction = false;
	bool guildTowerRepairTransaction = false;
	
	/// <summary>
	/// The entry from GuildEmblemManager.guildTowerInfos for currentTowerFloor. GetTowerInfo
	/// returns the list element itself, so repair results written here also show in the manager's
	/// list. The info coroutine replaces it with a fresh lookup.
	/// </summary>
	obritia.Common.GuildTowerInfo currentTowerInfo = null;

	/// <summary>
	/// Normal repair count for the player. It is set from the info answer and incremented after
	/// each successful normal repair. RefreshRepairSelectDialog enables the normal repair button
	/// only while it is 0.
	/// </summary>
	public static int my_tower_recover_count = 0;

	/// <summary>
	/// Per-slot data for the three upgrade slots, indexed 0..2. It holds the item type, the amount
	/// required (itemType_Count), the step added by one plus or minus press (itemType_ChangeCount),
	/// and the amount already deposited on the tower (currentCount).
	/// </summary>
	[System.Serializable]
	public class UpgradeItem
	{
		public uint[] itemType = new uint[3];
		public uint[] itemType_Count = new uint[3];
		public uint[] itemType_ChangeCount = new uint[3];
		public uint[] currentCount = new uint[3];
		public uint	Count_Per_Consume = 10;
	}
	
	/// <summary>
	/// Static, so every controller shares one record. ItemIcon.RefreshShowGage reads it through
	/// GetUpgradeItemInfo, and RefreshUpgradeItem overwrites it for the floor being shown.
	/// </summary>
	public static UpgradeItem	upgradeItems = new UpgradeItem();
	/// <summary>
	/// Cost record for the current level, or for the level below at max. It also supplies
	/// repair_sol to both gem repair dialogs, so RefreshUpgradeItem has to have run before they
	/// open.
	/// </summary>
	private TableGuildTowerUpgradeCost.Record currentUpgradeCostData = null;

	/// <summary>
	/// Handles of the open sub-dialogs. Non-null means that dialog is showing, so its opener
	/// returns early; each dialog's callback sets its handle back to null on close.
	/// </summary>
	private DialogBackground _repair_select_dialog;
	private DialogBackground _repair_sol_dialog;
	private DialogBackground _repair_base_dialog;
	private DialogBackground _upgrade_confirm_dialog;

	#endregion

	#region Static Member Variables

	private static DialogBackground gtuDB = null;

	#endregion

	#region	Static Public Method

	/// <summary>
	/// Does nothing unless both the string table and the UI stack exist. The controller's own
	/// object becomes the dialog content. Closing the dialog hands the object back to the UI stack
	/// with AddFarthest under the same tag GetCtrl looks up, so the next call reuses it.
	/// </summary>
	public static void ShowGuildTowerUpgrade()
	{
		TorchStringTable sd = TorchStringTable.Instance;
		UIStackManager uim = UIStackManager.Instance;
		
		if (uim != null && sd != null)
		{
			GuildTowerUpgradeDialogController gtuCtrl = GetCtrl();
			if (gtuCtrl != null)
			{
				gtuDB = DialogBackground.CreateClassicDialogBackground();
				if (gtuDB != null)
				{
					gtuDB._TitleText.Text = sd.GetString("victory_tower_title", true);
					gtuDB._ContentText.Text = string.Empty;
					gtuDB._ContentWidth = 900;
					gtuDB._ContentHeight = 545;
					gtuDB._ContentRoot = gtuCtrl.gameObject;
					gtuDB._ButtonInfos = new DialogBackground.ButtonInfo[]
					{ new DialogBackground.ButtonInfo(sd.GetString("close", true), "DIALOG_BACKGROUND_BACK", true)  };
					gtuDB._Callback = delegate (DialogBackground db)
					{
						DialogBackground.DEFAULT_CALLBACK(db);
						uim.AddFarthest("UISTACK_GUILDTOWERUPGRADE", gtuCtrl.gameObject);
					};
					gtuDB.Apply();
					gtuDB.Show(false);

					// Runs after the dialog is built and shown, loading floor 1 into the content.
					gtuCtrl.Show(true);
				}
			}
		}
	}

	/// <summary>
	/// 아이템 종류 반환
	/// </summary>
	public static UpgradeItem GetUpgradeItemInfo ()
	{
		return upgradeItems;
	}

	/// <summary>
	/// Takes the parked controller object off the UI stack with RemoveByObject while it is on
	/// screen, or instantiates the prefab when nothing carries the tag. Returns null when there is
	/// no UI stack.
	/// </summary>
	private static GuildTowerUpgradeDialogController GetCtrl()
	{
		UIStackManager uim = UIStackManager.Instance;
		if (uim != null)
		{
			GameObject obj = uim.ObjectByTag("UISTACK_GUILDTOWERUPGRADE");
			if (obj == null)
			{
				obj = uim.InstantiateWithCachedPrefab("Dialog_GuildTowerUpgrade");
			}
			else
			{
				uim.RemoveByObject(obj);
			}
			
			return obj.GetComponent<GuildTowerUpgradeDialogController>();
		}
		
		return null;
	}

	#endregion

	#region Private Routine

	/// <summary>
	/// Only the show path does any work; Show(false) leaves the view as it is. If floor 1 is
	/// missing from the cached tower list, the tab is left unfilled.
	/// </summary>
	private void Show (bool show)
	{
		if (show)
		{
			currentTowerFloor = 1;
			currentTowerInfo = GetTowerInfo(currentTowerFloor);
			if (currentTowerInfo != null)
			{
				// 탭 초기화
				InitializeTab();
				// 탭 리프래시
				RefreshTab(currentTowerFloor, currentTowerInfo);
			}
		}
	}
	/// <summary>
	/// Returns at once at max level. Otherwise it sends the CurrentValue chosen on each of the
	/// three rows together with the current floor and level, so items needs at least three entries.
	/// Leftover item counts in the answer are written into the character's items before the result
	/// code is checked. Both the failure and the success path end by re-fetching all tower info,
	/// which is what redraws the tab.
	/// </summary>
	IEnumerator Process_UpgradeGuildTower(ItemIcon[] items)
	{

		//maxlevel 체크 
		if (IsCurrentTowerLevelMax())
		{
			yield break;
		}

		guildTowerUpgradeTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_UpgradeGuildTowerReq(rpc
		                                                                      , currentTowerFloor
		                                                                      , items[0].ItemType, items[0].CurrentValue
		                                                                      , items[1].ItemType, items[1].CurrentValue
		                                                                      , items[2].ItemType, items[2].CurrentValue
		                                                                      , currentTowerInfo.level
		                                                                      ));
		
		TorchSpinner.Instance.ShowSpinner(false);
		guildTowerUpgradeTransaction = false;
		// A transport error that CheckDefaultError handles stops the coroutine here; any other
		// error falls through to reading the answer.
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode))
				yield break;
		}
		
		obritia.Game.UpgradeGuildTowerAns ans = Network.Instance.Deserialize<obritia.Game.UpgradeGuildTowerAns>(rpc._ans);
		
		// This runs before the result check, so the local items match what the server reports even
		// when it refuses the upgrade.
		foreach (obritia.Common.ItemInfo item in ans.restItemInfos)
		{
			JDGameData.UpdateSelCharItem(item);
		}

		if (ans.errorCode != obritia.Common.ErrorCode.SUCCESS)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			StartCoroutine(Process_ManageGuildTowerInfo());
			yield break;
		}
		// Compares against the level cached before the request. currentTowerInfo is replaced only
		// by the info refresh started below.
		if(currentTowerInfo.level != ans.level)
		{
			BannerController.EnqueueBannerAt(_notifyMessageLayer, "Game_Banner_Level_Up");
		}
		TopMenuController.UpdateStat();

		StartCoroutine(Process_ManageGuildTowerInfo());
		yield break;
	}
	/// <summary>
	/// use_gem selects the gem repair, which stores the remaining gems and the gem repair count
	/// from the answer. A normal repair instead increments my_tower_recover_count and stores
	/// towerRecoverCount. Unlike the upgrade, it does not re-fetch tower info: it writes level and
	/// status from the answer straight into currentTowerInfo and redraws the tab.
	/// </summary>
	IEnumerator Process_RepairGuildTower(bool use_gem = false)
	{
		guildTowerRepairTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_RepairGuildTowerReq(rpc, currentTowerFloor, use_gem));
		TorchSpinner.Instance.ShowSpinner(false);
		guildTowerRepairTransaction = false;
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode))
				yield break;
		}

		obritia.Game.RepairGuildTowerAns ans = Network.Instance.Deserialize<obritia.Game.RepairGuildTowerAns>(rpc._ans);

		if (ans.errorCode != obritia.Common.ErrorCode.SUCCESS)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		if(use_gem)
		{
			JDGameData.Gem = ans.restGem;
			currentTowerInfo.gemRecoverCount = ans.gemRecoverCount;
		}
		else
		{
			// 일반 수리 회수 쌓음.
			my_tower_recover_count++;
			currentTowerInfo.towerRecoverCount = ans.towerRecoverCount;
		}

		currentTowerInfo.level = ans.resultLevel;
		currentTowerInfo.status = ans.status;

		// When the status is no longer 2 and the select dialog is open, that dialog is closed and
		// dropped. Otherwise its buttons are recomputed from the new counts. For example, after a
		// normal repair that leaves status 2, my_tower_recover_count is at least 1, so the normal
		// repair button turns off.
		if (ans.status != 2 && _repair_select_dialog != null)
		{
			_repair_select_dialog.Hide();
			_repair_select_dialog = null;
		}
		else
		{
			// 복구 버튼들 상황에 따라 갱신
			RefreshRepairSelectDialog();
		}

		TopMenuController.UpdateStat();
		
		RefreshTab(currentTowerFloor, currentTowerInfo);

		yield break;
	}

	/// <summary>
	/// Requests TOWERINFO and replaces the whole cached list in GuildEmblemManager. It resets
	/// my_tower_recover_count from the answer and looks up currentTowerInfo again for the floor
	/// still selected, redrawing only if that floor exists. Each exit path clears the flag and
	/// hides the spinner on its own. A rank reward in the answer opens its dialog after the spinner
	/// is gone.
	/// </summary>
	IEnumerator Process_ManageGuildTowerInfo()
	{
		guildTowerInfoTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_GuildTowerInfoReq(rpc, obritia.Game.GuildTowerInfoReq.GuildTowerInfoType.TOWERINFO));
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode))
			{
				guildTowerInfoTransaction = false;
				TorchSpinner.Instance.ShowSpinner(false);
				yield break;
			}
		}
		
		obritia.Game.GuildTowerInfoAns ans = Network.Instance.Deserialize<obritia.Game.GuildTowerInfoAns>(rpc._ans);
		if (ans.errorCode != obritia.Common.ErrorCode.SUCCESS)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			guildTowerInfoTransaction = false;
			TorchSpinner.Instance.ShowSpinner(false);
			yield break;
		}
		
		GuildEmblemManager ge = GuildEmblemManager.Instance;
		if (ge != null)
		{
			ge.guildTowerInfos = null;
			ge.guildTowerInfos = ans.guildTowerInfos;
			my_tower_recover_count = (int)ans.towerRecoverCount;

			currentTowerInfo = GetTowerInfo(currentTowerFloor);
			if (currentTowerInfo != null)
			{
				RefreshTab(currentTowerFloor, currentTowerInfo);
			}
		}
		
		guildTowerInfoTransaction = false;
		TorchSpinner.Instance.ShowSpinner(false);
		if (ans.guildRankReward != null)
		{
			RankRewardDialogController.ShowRankReward("victory_tower_rank_reward", ans.guildRankReward);
		}
		yield break;
	}
	/// <summary>
	/// Only sets the upgrade button label; Show calls it before the first RefreshTab.
	/// </summary>
	private void InitializeTab ()
	{
		TorchStringTable sd = TorchStringTable.Instance;
		if (sd != null)
		{
			_towerUpgradeButton.Text = sd.GetString("victory_tower_upgrade_button", true);
		}
	}

	/// <summary>
	/// Redraws the floor header, stat bonuses, navigation arrows and button states for one floor,
	/// then always ends with RefreshUpgradeItem. Restore is enabled only for status 2 and upgrade
	/// only for other statuses. The later max-level check turns upgrade off whatever the status.
	/// Button_Upgrade is found by child name, hidden children included.
	/// </summary>
	private void RefreshTab (uint towerFloor, obritia.Common.GuildTowerInfo towerInfo)
	{
		TorchStringTable sd = TorchStringTable.Instance;
		if (sd != null)
		{
			UIUtility.SetButtonEnabled(_towerRestoreButton, towerInfo.status == 2);

			if (towerInfo != null)
			{
				// Stat bonuses come from the stats table by level, not by floor. When the level
				// has no record, the stat texts keep their old values, but the arrows and buttons
				// still update.
				TableGuildTowerStats.Record _towerStatsData = GuildTowerStatsTable.Instance.GetStageInfo(towerInfo.level);

				if (_towerStatsData != null)
				{					
					_towerRestoreButton.Text = string.Format(sd.GetString("victory_tower_repair", true));
					_towerFloorValue.Text = string.Format(sd.GetString("victory_tower_floor", true), towerFloor);

					// Each bonus is rounded to a whole percent by the {0:0} format; for example,
					// an hp of 12.4 shows as the label followed by " : +12%".
					_towerHPValue.Text = sd.GetString("victory_tower_upgrade_hp", true) + " : +" + string.Format("{0:0}%", _towerStatsData.hp);
					_towerDPSValue.Text = sd.GetString("victory_tower_upgrade_dps", true) + " : +" + string.Format("{0:0}%", _towerStatsData.dps);
					_towerDEFValue.Text = sd.GetString("victory_tower_upgrade_def", true) + " : +" + string.Format("{0:0}%", _towerStatsData.def);
					_towerResistValue.Text = sd.GetString("victory_tower_upgrade_resi", true) + " : +" + string.Format("{0:0}%", _towerStatsData.allResist);

					_towerLevelValue.Text = string.Format("Lv.{0}", towerInfo.level);

					uint hpValue = (towerInfo.hp == 0 && towerInfo.status != 2) ? towerInfo.maxHp : towerInfo.hp;
				}

				// Prev hides on floor 1 and next hides on the last floor, matching the bounds that
				// OnPrevTower and OnNextTower enforce.
				_towerPrevButton.gameObject.SetActive(currentTowerFloor != 1);
				_towerNextButton.gameObject.SetActive(currentTowerFloor != GuildEmblemManager.Instance.GetTowerFloorCount());

				Transform UpBtn = UnityExpand.FindChildWithHided(transform, "Button_Upgrade");
				TileButtonHandler UpBtnHandle = UnityExpand.GetComponentInCache<TileButtonHandler>(UpBtn);
				UIUtility.SetButtonEnabled(UpBtnHandle, !(towerInfo.status == 2));
			}
		}

		if (IsCurrentTowerLevelMax())
		{
			Transform UpBtn = UnityExpand.FindChildWithHided(transform, "Button_Upgrade");
			TileButtonHandler UpBtnHandle = UnityExpand.GetComponentInCache<TileButtonHandler>(UpBtn);
			UIUtility.SetButtonEnabled(UpBtnHandle, false);
		}

		RefreshUpgradeItem();
	}

	/// <summary>
	/// Decrements before the lookup, so the floor number changes even when no info exists for the
	/// new floor; in that case the tab is not redrawn.
	/// </summary>
	public void OnPrevTower ()
	{
		if( currentTowerFloor <= 1 )
			return;

		currentTowerInfo = GetTowerInfo(--currentTowerFloor);
		if (currentTowerInfo != null)
		{
			RefreshTab(currentTowerFloor, currentTowerInfo);
		}
	}

	/// <summary>
	/// Mirror of OnPrevTower: increments before the lookup, and stops at GetTowerFloorCount().
	/// </summary>
	public void OnNextTower ()
	{
		if(currentTowerFloor >= GuildEmblemManager.Instance.GetTowerFloorCount() )
			return;
		
		currentTowerInfo =  GetTowerInfo(++currentTowerFloor);
		if (currentTowerInfo != null)
		{
			RefreshTab(currentTowerFloor, currentTowerInfo);
		}
	}

	/// <summary>
	/// Searches the cached list by floor number, not by position. The first match wins, and it
	/// returns null when the list is null or lacks that floor.
	/// </summary>
	private obritia.Common.GuildTowerInfo GetTowerInfo (uint towerFloor)
	{
		if (GuildEmblemManager.Instance.guildTowerInfos != null)
		{
			foreach (obritia.Common.GuildTowerInfo ttInfo in GuildEmblemManager.Instance.guildTowerInfos)
			{
				if(ttInfo.floor == towerFloor)
				{
					return ttInfo;
				}
			}
		}

		return null;
	}
	#endregion

	#region Currency Icon

	/// <summary>
	/// Unity's Destroy takes effect only at the end of the frame; clearing the parent first removes
	/// the child from the placeholder right away.
	/// </summary>
	public static void ClearPrevIcon (Transform iconPlaceholder)
	{
		for (int i = 0; i < iconPlaceholder.childCount; i ++)
		{
			Transform childIcon = iconPlaceholder.GetChild(i);
			childIcon.parent = null;
			Destroy(childIcon.gameObject);
		}
	}

	/// <summary>
	/// Averages the fill percentage of the three slots, each capped at 100, and caps the result at
	/// 100. Example: deposits of 500/1000, 100/100 and 0/50 give 50 + 100 + 0 = 150, and 150 / 3 =
	/// 50. The loop over _upgradeItems only counts slots; the values come from upgradeItems, and
	/// the sum is always divided by 3.
	/// </summary>
	public float GetTotalUpgradePercent ()
	{
		uint itemCount = 0;
		float currentTotalPercent = 0;
		
		foreach (ItemIcon ii in _upgradeItems)
		{
			if (upgradeItems != null)
			{
				currentTotalPercent += Mathf.Min (100, (((float)upgradeItems.currentCount[itemCount]/(float)upgradeItems.itemType_Count[itemCount]) * 100));
				
				++itemCount;
			}
		}
		
		return Mathf.Min(100, (currentTotalPercent / 3));
	}

	/// <summary>
	/// Max level equals the number of records in the upgrade cost table, so with N records level N
	/// is the last. It reads currentTowerInfo directly, so a tower must be selected.
	/// </summary>
	public bool IsCurrentTowerLevelMax()
	{
		if (currentTowerInfo.level == GuildTowerUpgradeCostTable.Instance.GetUpgradeCostCount())
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Copies the cost record and the tower's deposited materials into the shared upgradeItems. It
	/// then redraws the overall gauge and each row, resetting each row's pending CurrentValue to 0.
	/// At max level it reads the record for level - 1 instead, e.g. with 30 records a level-30
	/// tower shows the level-29 costs, and every row button ends up disabled.
	/// </summary>
	private void RefreshUpgradeItem ()
	{
		GuildTowerUpgradeCostTable UpgradeCostTable = GuildTowerUpgradeCostTable.Instance;
		uint level = currentTowerInfo.level;

		if (IsCurrentTowerLevelMax())
			--level;


		// If the table or the record is missing, upgradeItems keeps whatever the previous refresh
		// stored.
		if (UpgradeCostTable != null && currentTowerInfo != null)
		{			
			currentUpgradeCostData = UpgradeCostTable.GetUpgradeCostInfo(level);
			if (currentUpgradeCostData != null)
			{
				upgradeItems.itemType[0] = currentUpgradeCostData.itemType1;
				upgradeItems.itemType[1] = currentUpgradeCostData.itemType2;
				upgradeItems.itemType[2] = currentUpgradeCostData.itemType3;
				
				upgradeItems.itemType_Count[0] = currentUpgradeCostData.itemType1_Count;
				upgradeItems.itemType_Count[1] = currentUpgradeCostData.itemType2_Count;
				upgradeItems.itemType_Count[2] = currentUpgradeCostData.itemType3_Count;


				// Step added per plus press: a fixed 1000 and 100 for the first two slots, and the
				// record's Count_Per_Consume for the third.
				upgradeItems.itemType_ChangeCount[0] = 1000;
				upgradeItems.itemType_ChangeCount[1] = 100;
				upgradeItems.itemType_ChangeCount[2] = currentUpgradeCostData.Count_Per_Consume;
				
				upgradeItems.currentCount[0] = currentTowerInfo.mat1Cnt;
				upgradeItems.currentCount[1] = currentTowerInfo.mat2Cnt;
				upgradeItems.currentCount[2] = currentTowerInfo.mat3Cnt;
			}
		}

		float totalGauge = GetTotalUpgradePercent();
		
		_towerUpgradePercentValue.Text = string.Format("{0:0}%", totalGauge);
		// Example: a 300-wide gauge at 50% total gives a 150-wide bar; ApplyGaugeWidth caps it at
		// the full width.
		float barSize = _towerUpgradeGaugeWidth * totalGauge / 100;
		ApplyGaugeWidth(_towerUpGaugeBar, barSize, _towerUpgradeGaugeWidth);
		
		int itemIconCount = 0;
		foreach (ItemIcon ii in _upgradeItems)
		{
			// Rows beyond the three slots are left untouched, though itemIconCount still advances
			// for them.
			if (itemIconCount < upgradeItems.itemType.Length)
			{
				ii.ItemType = upgradeItems.itemType[itemIconCount];
				ii.ItemData = JDItemTable.GetItemData(upgradeItems.itemType[itemIconCount]);

				InventoryController.CreateAndPlaceInvenIcon(ii._iconPlaceholder, ii.ItemData, TorchItemDef.ItemIconType.IconType_GuildTowerUpgrade);
				ii._upgradeCost.Text = upgradeItems.itemType_Count[itemIconCount].ToString();
				ii._upgradeCurrentCost.Text = upgradeItems.currentCount[itemIconCount].ToString();
				ii._upgradeTotalCost.Text = "/ " + upgradeItems.itemType_Count[itemIconCount].ToString();
				ii._currentCostValue.Text = 0.ToString();


				// Label percentage: 250 of 1000 gives 25 + 0.5 = 25.5, which RoundToInt turns into
				// 26.
				int currentValue =  Mathf.RoundToInt((upgradeItems.currentCount[itemIconCount] / (float)upgradeItems.itemType_Count[itemIconCount]) * 100 + 0.5f);
				
				ii._upgradeGaugeValue.Text = string.Format(TorchStringTable.Instance.GetString("victory_tower_hp", true), currentValue);
				
				// The base bar and the add bar both start at the deposited share; only the add bar
				// grows later, as pending amounts are added in RefreshShowGage.
				float barSizeTemp = ii._upgradeGaugeWidth * ((float)upgradeItems.currentCount[itemIconCount] / (float)upgradeItems.itemType_Count[itemIconCount]);
				ApplyGaugeWidth(ii._upgradeGaugeBar, barSizeTemp, ii._upgradeGaugeWidth);
				ApplyGaugeWidth(ii._upgradeGaugeBarAdd, barSizeTemp, ii._upgradeGaugeWidth);
				
				ii.index = itemIconCount;
				
				// TotalCount is the most the player can offer: the smaller of the required amount,
				// parsed back from the label just set, and the inventory count. For example, 1000
				// required with 640 owned gives 640.
				ii.TotalCount = (ii._upgradeCost.Text == string.Empty) ? 0 : (int.Parse(ii._upgradeCost.Text) <= JDGameData.GetItemCount(upgradeItems.itemType[itemIconCount])) ? int.Parse(ii._upgradeCost.Text) : JDGameData.GetItemCount(upgradeItems.itemType[itemIconCount]);
				// Amount still needed; for example, 1000 required with 400 deposited gives 600.
				ii.LimitCount = upgradeItems.itemType_Count[itemIconCount] - upgradeItems.currentCount[itemIconCount];
				// With nothing to offer, both buttons are off. Otherwise plus stays on until the
				// slot is already full, and minus starts off because CurrentValue is reset to 0
				// below.
				if (ii.TotalCount == 0)
				{
					UIUtility.SetButtonEnabled(ii._costPlusButton, false);
					UIUtility.SetButtonEnabled(ii._costMinusButton, false);
				}
				else
				{					
					if (upgradeItems.currentCount[itemIconCount] >=  upgradeItems.itemType_Count[itemIconCount])
						UIUtility.SetButtonEnabled(ii._costPlusButton, false);
					else
						UIUtility.SetButtonEnabled(ii._costPlusButton, true);
					
					UIUtility.SetButtonEnabled(ii._costMinusButton, false);
				}
				
				ii.ChangeCount = upgradeItems.itemType_ChangeCount[itemIconCount];
				
				ii.CurrentValue = 0;
				
				if (IsCurrentTowerLevelMax())
				{
					UIUtility.SetButtonEnabled(ii._costPlusButton, false);
					UIUtility.SetButtonEnabled(ii._costMinusButton, false);
				}
			}

			++itemIconCount;
		}
	}

	/// <summary>
	/// Clamps only the upper side: any width above maxWidth becomes maxWidth, and the sprite keeps
	/// its height.
	/// </summary>
	public static void ApplyGaugeWidth(SpriteRoot gauge, float width, float maxWidth) 
	{
		if ( width <= maxWidth ) {
			gauge.SetSize(width, gauge.height );
		} else {
			gauge.SetSize(maxWidth, gauge.height );
		}
	}
	#endregion
	#region Event Routine

	public void OnUpgradeTower ()
	{
		ShowGuildTowerUpgradeDialog();
	}

	public void OnRepairTower()
	{
		ShowGuildTowerRepairSelectDialog();
	}

	/// <summary>
	/// One plus and one minus handler per slot, each bound to its own button; each checks the row
	/// array's length before forwarding to that row.
	/// </summary>
	public void OnItemPlus_01 ()
	{
		if (_upgradeItems.Length < 1)
			return;

		_upgradeItems[0].OnPlus ();
	}

	public void OnItemMinus_01 ()
	{
		if (_upgradeItems.Length < 1)
			return;

		_upgradeItems[0].OnMinus ();
	}

	public void OnItemPlus_02 ()
	{
		if (_upgradeItems.Length < 2)
			return;

		_upgradeItems[1].OnPlus ();
	}

	public void OnItemMinus_02 ()
	{
		if (_upgradeItems.Length < 2)
			return;

		_upgradeItems[1].OnMinus ();
	}
	
	public void OnItemPlus_03 ()
	{
		if (_upgradeItems.Length < 3)
			return;
		
		_upgradeItems[2].OnPlus ();
	}
	
	public void OnItemMinus_03 ()
	{
		if (_upgradeItems.Length < 3)
			return;
		
		_upgradeItems[2].OnMinus ();
	}
	#endregion


	#region UI 컨트롤
	/// <summary>
	/// Opens the normal repair confirmation.
	/// </summary>
	private void OnRepairTowerDefault()
	{
		ShowGuildTowerRepairDialog();
	}

	/// <summary>
	/// The gem check against repair_sol runs first, so a player short of gems gets that error even
	/// while a repair is in flight. Both confirmation lines are formatted with the same repair_sol
	/// value. The texts are then laid out horizontally around their gem icons after being set.
	/// </summary>
	private void OnRepairTowerSol()
	{
		if (currentUpgradeCostData.repair_sol > JDGameData.Gem)
		{
			ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.NOT_COLLECT_GEM);
			return;
		}

		if (guildTowerRepairTransaction)
			return;
		
		if (_repair_sol_dialog != null)
			return;

		TorchStringTable sd = TorchStringTable.Instance;


		_repair_sol_dialog = DialogBackground.CreateClassicDialogBackground();
		_repair_sol_dialog._TitleText.Text = sd.GetString("victory_tower_repair_title", true);
		_repair_sol_dialog._ContentRoot = _gtRepairSolDialogContent;

		Transform text_1_obj = UnityExpand.FindChildWithHided(_gtRepairSolDialogContent.transform, "text_1");
		SpriteText text_1 = UnityExpand.GetComponentInCache<SpriteText>(text_1_obj); 
		text_1.Text = sd.GetString("victory_tower_repair_sol_confirm1", true);

		Transform text_2_obj = UnityExpand.FindChildWithHided(_gtRepairSolDialogContent.transform, "text_2");
		SpriteText text_2 = UnityExpand.GetComponentInCache<SpriteText>(text_2_obj); 
		text_2.Text = string.Format(sd.GetString("victory_tower_repair_sol_confirm2", true), currentUpgradeCostData.repair_sol);

		Transform text_3_obj = UnityExpand.FindChildWithHided(_gtRepairSolDialogContent.transform, "text_3");
		SpriteText text_3 = UnityExpand.GetComponentInCache<SpriteText>(text_3_obj); 
		text_3.Text = string.Format(sd.GetString("victory_tower_repair_sol_confirm3", true), currentUpgradeCostData.repair_sol);

		Transform text_2_pos = UnityExpand.FindChildWithHided(_gtRepairSolDialogContent.transform, "sol_icon_1");
		UIUtility.AlignComponentsHorizontallyToCenter(new Transform[]{text_1_obj, text_2_pos, text_2_obj},_gtRepairSolDialogContent.transform, false, 0,new int[]{10, 20, 10});
		
		Transform text_3_pos = UnityExpand.FindChildWithHided(_gtRepairSolDialogContent.transform, "sol_icon_2");
		UIUtility.AlignComponentsHorizontallyToCenter(new Transform[]{text_3_pos, text_3_obj},_gtRepairSolDialogContent.transform, false, 10, null);

		_repair_sol_dialog._ContentText.Text = string.Empty;

		_repair_sol_dialog._ButtonInfos = new DialogBackground.ButtonInfo[]
		{ new DialogBackground.ButtonInfo(sd.GetString("no", true), "DIALOG_BACKGROUND_BACK", true), 
			new DialogBackground.ButtonInfo(sd.GetString("yes", true), "DIALOG_BACKGROUND_YES", true) };

		_repair_sol_dialog._ContentWidth = 700;
		_repair_sol_dialog._ContentHeight = 200;
		
		// The handle is cleared before the result is checked, so the dialog can be opened again
		// after a NO. Only YES starts the gem repair.
		_repair_sol_dialog._Callback = delegate (DialogBackground db)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_repair_sol_dialog = null;
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				StartCoroutine(Process_RepairGuildTower(true));
			}
		};
		
		_repair_sol_dialog.Apply();
		_repair_sol_dialog.Show(false);
	}

	/// <summary>
	/// Needs a stats record for the current level, or nothing opens. Button states and labels are
	/// set by RefreshRepairSelectDialog before Apply. Process_RepairGuildTower calls that same
	/// routine again while this dialog stays open.
	/// </summary>
	private void ShowGuildTowerRepairSelectDialog()
	{
		if (guildTowerRepairTransaction)
			return;
		
		if (_repair_select_dialog != null)
			return;

		TorchStringTable sd = TorchStringTable.Instance;

		TableGuildTowerStats.Record stats = GuildTowerStatsTable.Instance.GetStageInfo(currentTowerInfo.level);
		if (stats == null)
			return;
		

		_repair_select_dialog = DialogBackground.CreateClassicDialogBackground();
		_repair_select_dialog._TitleText.Text = sd.GetString("victory_tower_repair", true);
		_repair_select_dialog._ContentRoot = _gtRepairSelectDialogContent;

		RefreshRepairSelectDialog();

		_repair_select_dialog._ContentText.Text = string.Empty;
		
		_repair_select_dialog._ButtonInfos = new DialogBackground.ButtonInfo[]
		{ new DialogBackground.ButtonInfo(sd.GetString("ok", true), "DIALOG_BACKGROUND_YES", true)};

		_repair_select_dialog._Callback = delegate (DialogBackground db)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_repair_select_dialog = null;
		};

		_repair_select_dialog._ContentWidth = 700;
		_repair_select_dialog._ContentHeight = 200;

		_repair_select_dialog.Apply();
		_repair_select_dialog.Show(false);

	}

	/// <summary>
	/// Normal repair is enabled only at status 2 with my_tower_recover_count still 0; gem repair
	/// needs only status 2. The normal button label formats towerRecoverCount against a fixed 5.
	/// The gem button shows repair_sol times gemRecoverCount over 100, e.g. 20 per repair after 3
	/// gem repairs reads "60/100". It reads currentUpgradeCostData, so RefreshUpgradeItem must have
	/// run first.
	/// </summary>
	private void RefreshRepairSelectDialog()
	{
		bool has_repair_base = false;
		if (currentTowerInfo.status == 2 && my_tower_recover_count == 0)
			has_repair_base = true;



		TorchStringTable sd = TorchStringTable.Instance;

		Transform Button_Repair_base = UnityExpand.FindChildWithHided(_gtRepairSelectDialogContent.transform, "Button_Repair_base");
		TileButtonHandler button_Repair_base = UnityExpand.GetComponentInCache<TileButtonHandler>(Button_Repair_base);
		UIUtility.SetButtonEnabled(button_Repair_base, has_repair_base);

		Transform Button_Repair_sol = UnityExpand.FindChildWithHided(_gtRepairSelectDialogContent.transform, "Button_Repair_sol");
		TileButtonHandler button_Repair_sol = UnityExpand.GetComponentInCache<TileButtonHandler>(Button_Repair_sol);
		UIUtility.SetButtonEnabled(button_Repair_sol, currentTowerInfo.status == 2);

		button_Repair_base = UnityExpand.GetComponentInCache<TileButtonHandler>(Button_Repair_base);
		button_Repair_base.Text = string.Format(sd.GetString("victory_tower_repair_button", true),currentTowerInfo.towerRecoverCount, 5);

		button_Repair_sol = UnityExpand.GetComponentInCache<TileButtonHandler>(Button_Repair_sol);
		button_Repair_sol.Text = string.Format("{0}/{1}", currentUpgradeCostData.repair_sol * currentTowerInfo.gemRecoverCount, 100);
		//icon and spritetext align
		Transform icon_sol = UnityExpand.FindChildWithHided(Button_Repair_sol.transform, "sol_icon");
		Transform text_sol = UnityExpand.FindChildWithHided(Button_Repair_sol.transform, "sol_cost");
		UIUtility.AlignComponentsHorizontallyToCenter(new Transform[]{icon_sol, text_sol},Button_Repair_sol.transform, false, 0, null);

	}

	/// <summary>
	/// Normal repair confirmation, with the count argument in the message fixed at 1. YES starts
	/// Process_RepairGuildTower(false).
	/// </summary>
	private void ShowGuildTowerRepairDialog()
	{
		if (guildTowerRepairTransaction)
			return;
		
		if (_repair_base_dialog != null)
			return;

		TorchStringTable sd = TorchStringTable.Instance;



		_repair_base_dialog = DialogBackground.CreateClassicDialogBackground();
		_repair_base_dialog._TitleText.Text = sd.GetString("victory_tower_repair_title", true);
		_repair_base_dialog._ContentRoot = _gtRepairDialogContent;
		
		_repair_base_dialog._ContentText.Text = string.Format(sd.GetString("victory_tower_repair_normal_confirm", true), 1);
		
		_repair_base_dialog._ButtonInfos = new DialogBackground.ButtonInfo[]
		{ new DialogBackground.ButtonInfo(sd.GetString("no", true), "DIALOG_BACKGROUND_BACK", true), 
			new DialogBackground.ButtonInfo(sd.GetString("yes", true), "DIALOG_BACKGROUND_YES", true) };
		
		_repair_base_dialog._ContentWidth = 700;
		_repair_base_dialog._ContentHeight = 200;
		
		_repair_base_dialog._Callback = delegate (DialogBackground db)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_repair_base_dialog = null;
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				StartCoroutine(Process_RepairGuildTower(false));
			}
		};
		
		_repair_base_dialog.Apply();
		_repair_base_dialog.Show(false);
	}

	/// <summary>
	/// Fills the confirmation rows from each slot's pending CurrentValue before building the
	/// dialog. The percentage is floored and capped at 100, e.g. 333 of 1000 shows 33%. YES passes
	/// the live _upgradeItems array, so the amounts sent are read when the coroutine builds the
	/// request.
	/// </summary>
	private void ShowGuildTowerUpgradeDialog()
	{
		if (guildTowerUpgradeTransaction)
			return;
		
		if (_upgrade_confirm_dialog != null)
			return;



		TorchStringTable sd = TorchStringTable.Instance;

		_gtUpgradeConfirmText.Text = sd.GetString("victory_tower_upgrade_confirm", true);

		int i = 0;
		foreach(UpgradeItemDisplay item in _gtUpgradeConfirmData)
		{
			if (upgradeItems != null)
			{
				TorchItemDef.ItemData itemData = JDItemTable.GetItemData(upgradeItems.itemType[i]);
				InventoryController.CreateAndPlaceInvenIcon(item._iconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_GuildTowerUpgrade);
				float value = Mathf.Floor(((float)_upgradeItems[i].CurrentValue/(float)upgradeItems.itemType_Count[i]) * 100);
				
				if (value > 100)
					value = 100;

				item._upgradePercent.Text = string.Format("{0:0}%", value );
				item._upgradeCost.Text = _upgradeItems[i].CurrentValue.ToString();
				item._upgradeTotalCost.Text = "/ " + upgradeItems.itemType_Count[i].ToString();
				i++;
			}
		}

		
		_upgrade_confirm_dialog = DialogBackground.CreateClassicDialogBackground();
		_upgrade_confirm_dialog._TitleText.Text = sd.GetString("victory_tower_upgrade_confirm_title", true);
		_upgrade_confirm_dialog._ContentRoot = _gtUpgradeDialogContent;
		
		_upgrade_confirm_dialog._ContentText.Text = string.Empty;
		
		_upgrade_confirm_dialog._ButtonInfos = new DialogBackground.ButtonInfo[]
		{ new DialogBackground.ButtonInfo(sd.GetString("no", true), "DIALOG_BACKGROUND_BACK", true), 
			new DialogBackground.ButtonInfo(sd.GetString("yes", true), "DIALOG_BACKGROUND_YES", true) };
		
		_upgrade_confirm_dialog._ContentWidth = 600;
		_upgrade_confirm_dialog._ContentHeight = 500;

		
		// The handle is cleared first so the dialog can be opened again after NO; only YES starts
		// the upgrade request.
		_upgrade_confirm_dialog._Callback = delegate (DialogBackground db)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_upgrade_confirm_dialog = null;
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				StartCoroutine(Process_UpgradeGuildTower(_upgradeItems));
			}
		};
		
		_upgrade_confirm_dialog.Apply();
		_upgrade_confirm_dialog.Show(false);

	}

	public void OnRepairHint()
	{
		DialogBackground.ShowOKDialogWidthHeight("victory_tower_repair", "victory_tower_repair_help", 900,500);
	}
	#endregion

	/// <summary>
	/// One material row holding its widgets and pending state. TotalCount caps what the player can
	/// offer, LimitCount is what the slot still needs, ChangeCount is the step per press, and
	/// CurrentValue is the pending amount sent on upgrade. index ties the row to its slot in the
	/// shared upgradeItems.
	/// </summary>
	[System.Serializable]
	public class ItemIcon
	{
		public int index;
		public Transform _iconPlaceholder;
		public SpriteText _upgradeCost;
		public SpriteText _upgradeCurrentCost;
		public SpriteText _upgradeTotalCost;
		public SpriteText _currentCostValue;
		public TileButtonHandler _costMinusButton;
		public TileButtonHandler _costPlusButton;
		public SpriteRoot 		_upgradeGaugeBar;
		public SpriteRoot 		_upgradeGaugeBarAdd;
		public float			_upgradeGaugeWidth;
		public SpriteText		_upgradeGaugeValue;
		
		private int totalCount;
		private uint changeCount;
		private TorchItemDef.ItemData itemData;
		private uint itemType;
		private uint currentValue;
		private uint limitCount;
		
		#region Member Property
		public int TotalCount
		{
			get { return totalCount; }
			set { totalCount = value; }
		}
		
		public uint ChangeCount
		{
			get { return changeCount; }
			set { changeCount = value; }
		}
		
		public TorchItemDef.ItemData ItemData
		{
			get { return itemData; }
			set { itemData = value; }
		}
		
		public uint ItemType
		{
			get { return itemType; }
			set { itemType = value; }
		}

		public uint CurrentValue
		{
			get { return currentValue; }
			set { currentValue = value; }
		}

		public uint LimitCount
		{
			get { return limitCount; }
			set { limitCount = value; }
		}
		#endregion
		void Awake ()
		{
			UIUtility.SetButtonEnabled(_costPlusButton, true);
			UIUtility.SetButtonEnabled(_costMinusButton, false);
			
			CurrentValue = 0;
			ItemData = null;
			ChangeCount = 0;
		}
		
		/// <summary>
		/// Resets the pending amount and recomputes TotalCount from the cost label and the
		/// inventory. If the cost label is empty, TotalCount keeps its previous value. Unlike
		/// RefreshUpgradeItem, it enables plus based only on TotalCount.
		/// </summary>
		public void Refresh ()
		{		
			CurrentValue = 0;
			
			if (_upgradeCost.Text != string.Empty)
				TotalCount = (int.Parse(_upgradeCost.Text) <= JDGameData.GetItemCount(ItemType)) ? int.Parse(_upgradeCost.Text) : JDGameData.GetItemCount(ItemType);
			
			if (TotalCount == 0)
			{
				UIUtility.SetButtonEnabled(_costPlusButton, false);
				UIUtility.SetButtonEnabled(_costMinusButton, false);
			}
			else
			{
				UIUtility.SetButtonEnabled(_costPlusButton, true);
				UIUtility.SetButtonEnabled(_costMinusButton, false);
			}
		}
		
		/// <summary>
		/// Adds one step, then clamps to TotalCount and to LimitCount. Example: with step 1000, 640
		/// owned and 600 still needed, 0 becomes 1000, then 640, then 600, and plus turns off.
		/// Minus is enabled on the first step away from 0.
		/// </summary>
		public virtual void OnPlus ()
		{
			if ((CurrentValue >= TotalCount) || CurrentValue >= LimitCount)
				return;
			
			if (CurrentValue == 0)
				UIUtility.SetButtonEnabled(_costMinusButton, true);
			
			CurrentValue += ChangeCount;
			
			if (CurrentValue > TotalCount)
				CurrentValue = (uint)TotalCount;
			//  limit 에 넘어가지 않 하류
			if (CurrentValue > LimitCount)
				CurrentValue = LimitCount;
					
			_currentCostValue.Text = CurrentValue.ToString();
			
			RefreshShowGage();

			if (CurrentValue >= TotalCount || CurrentValue >= limitCount)
				UIUtility.SetButtonEnabled(_costPlusButton, false);
		}

		/// <summary>
		/// Draws deposited plus pending on the add bar and label, reading the slot through index
		/// from the shared upgradeItems; e.g. 400 deposited plus 600 pending of 1000 fills the bar
		/// and shows 100.
		/// </summary>
		private void RefreshShowGage()
		{
			float barSize = _upgradeGaugeWidth * (((float)GuildTowerUpgradeDialogController.GetUpgradeItemInfo().currentCount[index] + (float)CurrentValue) / (float)GuildTowerUpgradeDialogController.GetUpgradeItemInfo().itemType_Count[index]);
			GuildTowerUpgradeDialogController.ApplyGaugeWidth(_upgradeGaugeBarAdd, barSize, _upgradeGaugeWidth);
			
			
			float value = Mathf.Floor((((float)GuildTowerUpgradeDialogController.GetUpgradeItemInfo().currentCount[index] + CurrentValue ) / (float)GuildTowerUpgradeDialogController.GetUpgradeItemInfo().itemType_Count[index] ) * 100 );
			
			_upgradeGaugeValue.Text = string.Format(TorchStringTable.Instance.GetString("victory_tower_hp", true), value);
		}

		/// <summary>
		/// Steps down, dropping to 0 when the pending amount is smaller than one step; for example,
		/// 600 with a step of 1000 goes straight to 0. Plus is re-enabled when the new value is
		/// within both caps, and minus turns off at 0.
		/// </summary>
		public virtual void OnMinus ()
		{
			if (CurrentValue <= 0)
				return;
			
			if (CurrentValue < ChangeCount)
				CurrentValue = 0;
			else
				CurrentValue -= ChangeCount;
			
			if ((CurrentValue <= TotalCount) && CurrentValue <= limitCount)
				UIUtility.SetButtonEnabled(_costPlusButton, true);
			
			_currentCostValue.Text = CurrentValue.ToString();
			
			RefreshShowGage();

			if (CurrentValue == 0)
				UIUtility.SetButtonEnabled(_costMinusButton, false);
		}
	}
}
