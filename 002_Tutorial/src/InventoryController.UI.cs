/*
 * Drives the inventory menu's on-screen parts: tab switching between equipment and discount
 * tickets, the sort filter cycle, the repair request, the lazily built stat detail list, drag
 * rotation of the character model, and the panel slide-in and slide-out animations. Static members
 * find the live controller through UIStackManager by the tag "UISTACK_INVEN", the same tag
 * ShowInven and ShowInventoryForRepair push it with, and mostly set flags on it instead of
 * refreshing directly. Input stays locked for the whole of each animation. The show animation ends
 * by calling triggerRepairAll. The icon helpers empty a placeholder before parenting a new icon to
 * it.
 */
using obritia.Game;
using PridaRix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class InventoryController : BottomMenuController
{
	/// <summary>
	/// Sets the localized labels first, then toggles visibility so only the current tab's list and
	/// button group are shown. The current tab's own button is disabled and the other is enabled.
	/// The sort button and inventory size display appear only on the equipment tab. If _tapState
	/// matches neither case, only the labels change.
	/// </summary>
	void refreshTapButton()
	{
		TorchStringTable stable = TorchStringTable.Instance;
		_equipmentTapButton.Text = stable.GetString("inven_tab_equip", true);
		_discountTapButton.Text = stable.GetString("inven_tab_discount_ticket", true);
		_discountTicketUseButton.Text = stable.GetString("inven_use", true);

		switch (_tapState)
		{
			case TapState.TAP_EQUIPMENT:
				UIUtility.SetButtonEnabled(_equipmentTapButton, false);
				UIUtility.SetButtonEnabled(_discountTapButton, true);

				_invenList.gameObject.SetActive(true);
				_discountTicketList.gameObject.SetActive(false);

				_equipmentButtonGroup.SetActive(true);
				_discountButtonGruop.SetActive(false);

				_sortInvenButton.gameObject.SetActive(true);
				_invenSizeRoot.gameObject.SetActive(true);
				break;
			case TapState.TAP_DISCOUNT_TICKET:
				UIUtility.SetButtonEnabled(_equipmentTapButton, true);
				UIUtility.SetButtonEnabled(_discountTapButton, false);

				_invenList.gameObject.SetActive(false);
				_discountTicketList.gameObject.SetActive(true);

				_equipmentButtonGroup.SetActive(false);
				_discountButtonGruop.SetActive(true);

				_sortInvenButton.gameObject.SetActive(false);
				_invenSizeRoot.gameObject.SetActive(false);
				break;
		}
	}

	/// <summary>
	/// Maps the current sort type to an icon tile and a string key. Any value outside the four
	/// named cases, SORT_INVEN_ALL included, takes the default "all" icon and text.
	/// </summary>
	void refreshSortButton()
	{
		UIConst.Menu.InvenButtonIcon iconType;
		string buttonText;
		switch (_sortInvenType)
		{
			case SortInvenType.SORT_INVEN_WEAPON:
				iconType = UIConst.Menu.InvenButtonIcon.ICON_SORT_WEAPON;
				buttonText = "inven_sort_weapon";
				break;
			case SortInvenType.SORT_INVEN_ARMOR:
				iconType = UIConst.Menu.InvenButtonIcon.ICON_SORT_ARMOR;
				buttonText = "inven_sort_armor";
				break;
			case SortInvenType.SORT_INVEN_ACCESSORY:
				iconType = UIConst.Menu.InvenButtonIcon.ICON_SORT_ACCESSORY;
				buttonText = "inven_sort_accessory";
				break;
			case SortInvenType.SORT_INVEN_ETC:
				iconType = UIConst.Menu.InvenButtonIcon.ICON_SORT_ETC;
				buttonText = "inven_sort_etc";
				break;
			default:
				iconType = UIConst.Menu.InvenButtonIcon.ICON_SORT_ALL;
				buttonText = "inven_sort_all";
				break;
		}

		// The enum's integer value is used directly as the sprite tile index.
		_sortInvenIcon.TileIndex = (int)iconType;
		_sortInvenButton.Text = TorchStringTable.Instance.GetString(buttonText, true);
	}

	/// <summary>
	/// Cycles WEAPON → ARMOR → ACCESSORY → ETC → ALL → WEAPON. ALL and any unexpected value reach
	/// WEAPON through the default branch. The list is then re-sorted, the selection is cleared and
	/// the list scrolls back to the first item.
	/// </summary>
	void OnButtonSort()
	{
		switch (_sortInvenType)
		{
			case SortInvenType.SORT_INVEN_WEAPON: _sortInvenType = SortInvenType.SORT_INVEN_ARMOR; break;
			case SortInvenType.SORT_INVEN_ARMOR: _sortInvenType = SortInvenType.SORT_INVEN_ACCESSORY; break;
			case SortInvenType.SORT_INVEN_ACCESSORY: _sortInvenType = SortInvenType.SORT_INVEN_ETC; break;
			case SortInvenType.SORT_INVEN_ETC: _sortInvenType = SortInvenType.SORT_INVEN_ALL; break;
			default: _sortInvenType = SortInvenType.SORT_INVEN_WEAPON; break;
		}

		refreshSortButton();
		refreshSortedInven();
		refreshEquippedWithSelected();
		_invenList.SelectedItem = null;
		_invenList.ScrollToItem(0, 1.0f);
	}

	/// <summary>
	/// Sends a repair request for the given item ids. _inTransaction and the spinner are set only
	/// while the RPC is in flight, and both are cleared before the result is examined. Only a
	/// successful RPC with an OK answer changes any state. Socket errors and timeouts show a dialog
	/// whose callback moves to the character scene. Any other RPC error code matches no case and
	/// does nothing.
	/// </summary>
	IEnumerator Process_RepairItem(List<ulong> iids, bool fromDetail = false)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc = new RPCContext();
		// Automatic reconnection is turned off for this request, yet the OK branch below still
		// checks _reconnected.
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_RepairItemReq(rpc, iids, true));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;

		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			{
				RepairItemAns ans = Network.Instance.Deserialize<RepairItemAns>(rpc._ans);
				if (ans.errorCode == obritia.Common.ErrorCode.OK)
				{
					// After a reconnect, the inventory is reloaded first, so the panels looked up
					// below come from the reloaded map.
					if (rpc._reconnected)
						reloadInven(true, true);

					// Gold is overwritten with the server's remaining amount rather than reduced
					// locally.
					PridaRix.JDGameData.Gold = ans.rest;
					foreach (ulong iid in iids)
					{
						InvenItemForSort invenItem;
						// Ids that have no panel in _mappedInven are skipped silently.
						if (_mappedInven.TryGetValue(iid, out invenItem))
							invenItem.panel.ApplyRepair();
					}
					rebuildRepairs();
					refreshEquipped(true);
					refreshInvenWithSelected();
					TopMenuController.UpdateStat();
					// OnButtonInfo runs last, after all the refreshes, and only when the request
					// was started with fromDetail set.
					if (fromDetail)
						OnButtonInfo();
				}
				else
					ErrorDialog.ShowCommonError(ans.errorCode);
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.RPC_TIMEOUT, SceneManager.Instance.moveToCharScene);
			break;
		}
	}

	void addStatHeader(string title)
	{
		// Adds a group header row to the stat list. The title is a string-table key, not display
		// text.
		UIListItemContainer headerItem = _statList.CreateItem(_statHeaderPrefab) as UIListItemContainer;
		headerItem.Text = TorchStringTable.Instance.GetString(title);
	}

	void addStatValue(string title, InvenStatItemListItemContainer.StatProvider sp, int bgIndex)
	{
		// Each row receives a provider delegate instead of a fixed string, along with a background
		// index. OnDetailButton alternates that index between 0 and 1.
		InvenStatItemListItemContainer valueItem = _statList.CreateItem(_statItemPrefab) as InvenStatItemListItemContainer;
		valueItem.InitForStat(TorchStringTable.Instance.GetString(title), sp, bgIndex);
	}

	/// <summary>
	/// Returns 0 when the local PC has no TorchPCLocalController. Otherwise it returns runSpeed
	/// scaled by MoveSpeedRate; for example, 4.0 × 1.25 = 5.0.
	/// </summary>
	static float getAnimSpeed()
	{
		TorchPCLocalController pc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		return (pc == null) ? 0.0f : pc._animContext.runSpeed * JDGameData.CharStat.MoveSpeedRate;
	}

	/// <summary>
	/// Toggles the stat panel. Closing it sets the icon tile to 0 and places the model back on
	/// _modelPlaceholder. Opening it sets tile 1 and passes null instead of the placeholder. The
	/// rows are built only on the first opening, when _statList is empty. Later openings call
	/// refreshStatDetail(false), which does nothing unless _needStatDetailRefresh is set.
	/// </summary>
	void OnDetailButton()
	{
		if (_statPanel.activeSelf)
		{
			_statPanel.SetActive(false);
			_statPanelIcon.TileIndex = 0;
			SceneManager.PlaceLocalPCForUI(_modelPlaceholder);
			return;
		}

		_statPanel.SetActive(true);
		_statPanelIcon.TileIndex = 1;
		SceneManager.PlaceLocalPCForUI(null);
		// The regen delegates capture this ctrl. Because the rows are built only once, they keep
		// using this instance on every later refresh.
		TorchPCLocalController ctrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (_statList.Count == 0)
		{
			addStatHeader("inven_stat_basic_group");
			// The "0" format rounds to the nearest whole number, so 99.6 appears as 100.
			addStatValue("hp", delegate { return String.Format("{0:0}", JDGameData.CharStat.MaxHP); }, 0);
			addStatValue("mp", delegate { return String.Format("{0:0}", JDGameData.CharStat.MaxMP); }, 1);
			// "0.0" keeps one decimal place, so 2.46 appears as "2.5".
			addStatValue("inven_stat_hp_regen", delegate { return String.Format("{0:0.0}", ctrl.CalcHpRegen(1.0f)); }, 0);
			addStatValue("inven_stat_mp_regen", delegate { return String.Format("{0:0.0}", ctrl.CalcMpRegen(1.0f)); }, 1);
			addStatValue("inven_stat_speed", delegate { return String.Format("{0:0.0}", getAnimSpeed()); }, 0); 

			addStatHeader("inven_stat_attack_group");
			addStatValue("inven_stat_dps", delegate { return String.Format("{0:0}", JDGameData.CharStat.DamagePerSecond); }, 0);
			// Rate stats are held as fractions and scaled by 100 for display, so 0.125 appears as
			// "12.5%".
			addStatValue("inven_stat_attack_speed", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AttackSpeedRate * 100.0f); }, 1);
			addStatValue("inven_stat_critical_pct", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.CritPer * 100.0f); }, 0);
			addStatValue("inven_stat_critical_damage", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.CritDmgPer * 100.0f); }, 1);
			addStatValue("inven_stat_fire_damage", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddFireAttackPer * 100.0f); }, 0);
			addStatValue("inven_stat_ice_damage", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddIceAttackPer * 100.0f); }, 1);
			addStatValue("inven_stat_poison_damage", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddPoisonAttackPer * 100.0f); }, 0);
			addStatValue("inven_stat_lightning_damage", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddLightAttackPer * 100.0f); }, 1);
			addStatValue("inven_stat_pvp_damage", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.PVPAddAttackPer * 100.0f); }, 0);
			addStatValue("inven_stat_def_pass", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.PVPArmorPiercingPer * 100.0f); }, 1);
			addStatValue("inven_stat_resist_pass", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.PVPElemPiercingPer * 100.0f); }, 0);
			addStatValue("add_evade_attack_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddEvadeAttackPer * 100.0f); }, 1);
			addStatValue("add_deal_attack_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddDealAttackPer * 100.0f); }, 0);
			addStatValue("add_ultimate_attack_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddUltimateAttackPer * 100.0f); }, 1);
			addStatValue("add_bossraid_attack_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddBossRaidAttackPer * 100.0f); }, 0);
			addStatValue("add_dungeon_attack_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddDungeonAttackPer * 100.0f); }, 1);
			addStatValue("add_pvp_damage_per_hp_recovery", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddPVPDamagePerHPRecovery * 100.0f); }, 1);

			addStatHeader("inven_stat_defense_group");
			addStatValue("inven_stat_defense", delegate { return String.Format("{0:0}", JDGameData.CharStat.TotalArmor); }, 0);
			addStatValue("inven_stat_resist", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.DamageReduction * 100.0f); }, 1);
			addStatValue("inven_stat_fire_resist", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.FireResistPer * 100.0f); }, 0);
			addStatValue("inven_stat_ice_resist", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.IceResistPer * 100.0f); }, 1);
			addStatValue("inven_stat_poison_resist", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.PoisonResistPer * 100.0f); }, 0);
			addStatValue("inven_stat_lightning_resist", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.LightResistPer * 100.0f); }, 1);
			addStatValue("inven_stat_pvp_defense", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.PVPAddArmorPer * 100.0f); }, 0);
			addStatValue("inven_stat_abnormal_resist", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.DecAbnormalPer * 100.0f); }, 1);
			addStatValue("add_bossraid_armor_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddBossRaidArmorPer * 100.0f); }, 0);
			addStatValue("add_dungeon_armor_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddDungeonArmorPer * 100.0f); }, 1);
			addStatValue("add_critical_damage_resist_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddCritResist * 100.0f); }, 0);
			addStatValue("add_evade_per", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddEvadePer * 100.0f); }, 1);

			addStatHeader("inven_stat_etc_group");
			addStatValue("inven_stat_gold_boost", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.DropGoldQuantityPer * 100.0f); }, 0);
			addStatValue("inven_stat_exp_boost", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.AddXPPer * 100.0f); }, 1);
			addStatValue("inven_stat_loot_boost", delegate { return String.Format("{0:0.0}%", JDGameData.CharStat.DropMagicItemPer * 100.0f); }, 0);
			// Seconds values are shown as they are, with no scaling, so 1.5 appears as "1.5s".
			addStatValue("dec_deal_cooltime_sec", delegate { return String.Format("{0:0.0}s", JDGameData.CharStat.DecDealAttackCooltime); }, 1);
			addStatValue("add_matchmode_resurrect_time_sec", delegate { return String.Format("{0:0.0}s", JDGameData.CharStat.DecMatchModeResurrectTime); }, 0);
			// Scrolls back to the top only after the first build. Reopening the panel keeps the
			// previous scroll position.
			_statList.ScrollToItem(0, 1.0f);
		}
		else
		{
			refreshStatDetail(false);
		}
	}

	/// <summary>
	/// Header rows fail the cast to InvenStatItemListItemContainer and are skipped, so only value
	/// rows are refreshed. force refreshes even when the flag is clear. The flag is cleared in
	/// either case.
	/// </summary>
	void refreshStatDetail(bool force)
	{
		if (_needStatDetailRefresh || force)
		{
			for (int i = 0; i < _statList.Count; ++i)
			{
				InvenStatItemListItemContainer valueItem = _statList.GetItem(i) as InvenStatItemListItemContainer;
				if (valueItem != null)
					valueItem.Refresh();
			}
			_needStatDetailRefresh = false;
		}
	}

	/// <summary>
	/// Each drag event rotates the model about its up axis by a fixed 5 degrees, whatever the drag
	/// distance. A rightward delta (x &gt; epsilon) gives −5. Leftward deltas, and vertical-only
	/// deltas with x = 0, give +5. Zero-length deltas are ignored.
	/// </summary>
	void OnDragCharRotate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			if (Mathf.Approximately(ptr.inputDelta.sqrMagnitude, 0.0f))
				return;
			
			_modelPlaceholder.Rotate(_modelPlaceholder.up, (ptr.inputDelta.x > Mathf.Epsilon) ? -5.0f : 5.0f, Space.World);
		}
	}

	/// <summary>
	/// Hides the label when the difference is zero. A positive value shows green with the ⓤ mark. A
	/// negative value shows red with the ⓓ mark and its absolute value, so −3 becomes
	/// "[#FF0000]ⓓ3[#]".
	/// </summary>
	void setValueDiff(SpriteText text, int value)
	{
		text.gameObject.SetActive(value != 0);
		if (value != 0)
			text.Text = (value > 0) ? string.Format("[#00FF00]ⓤ{0:0}[#]", value) : string.Format("[#FF0000]ⓓ{0:0}[#]", -value);
	}

#region Animations
	/// <summary>
	/// Changes only the local x, keeping y and z.
	/// </summary>
	static void setTransformX(GameObject obj, float x)
	{
		Vector3 pos = obj.transform.localPosition;
		pos.x = x;
		obj.transform.localPosition = pos;
	}

	/// <summary>
	/// Puts both panels at local x = 0, their resting position.
	/// </summary>
	void initAnimation()
	{
		setTransformX(_topLeftPanel, 0.0f);
		setTransformX(_topRightPanel, 0.0f);
	}

	/// <summary>
	/// Plays a 1.2 s slide-in. The left panel holds at −382 for 0.2 s, eases in to 0 over 0.15 s,
	/// then punches around 0 with magnitude 60 for 0.85 s. The right panel holds at screenWidth −
	/// 382 for 0.1 s, then eases to 0 over 0.15 s. The interpolators take elapsed time, start,
	/// change and duration, so a start of −382 with a change of +382 ends at 0.
	/// </summary>
	IEnumerator processShowAnimation()
	{
		float screenWidth = _anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x;

		// Input stays locked until the animation finishes, so taps cannot interrupt it midway.
		UIManager.instance.LockInput();
		SceneManager.PlaceLocalPCForUI(_modelPlaceholder);

		EZAnimation.Interpolator leftPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
		EZAnimation.Interpolator leftPunchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);
		EZAnimation.Interpolator rightPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
		float accumTime = 0.0f;
		float rightStart = screenWidth - 382.0f;
		while (accumTime < 1.2f)
		{
			if (accumTime < 0.2f)
				setTransformX(_topLeftPanel, -382.0f);
			else if (accumTime < 0.35f)
				setTransformX(_topLeftPanel, leftPosAnimInterp(accumTime - 0.2f, -382.0f, 382.0f, 0.15f));
			else
				setTransformX(_topLeftPanel, leftPunchAnimInterp(accumTime - 0.35f, 0.0f, 60.0f, 0.85f));

			if (accumTime < 0.1f)
				setTransformX(_topRightPanel, rightStart);
			else if (accumTime < 0.25f)
				setTransformX(_topRightPanel, rightPosAnimInterp(accumTime - 0.1f, rightStart, -rightStart, 0.15f));
			else
				setTransformX(_topRightPanel, 0.0f);

			yield return null;
			// Time is added after the yield, so the first frame is drawn at t = 0. Each step is
			// capped at 1/30 s, so a 0.5 s hitch advances the animation only about 0.033 s. As a
			// result, no phase is skipped, but the animation lasts longer in real time at low
			// frame rates.
			accumTime += Mathf.Min(Time.deltaTime, 1.0f / 30.0f);
		}

		// The loop's last frame can stop short of the end values, so both panels are snapped back
		// to x = 0 before the completion calls run.
		initAnimation();
		TopMenuController.OnBottomMenuAnimationDone();
		triggerRepairAll();
		UIManager.instance.UnlockInput();
	}

	/// <summary>
	/// Plays a 0.25 s slide-out. The left panel waits 0.1 s, then eases from 0 to −382 over 0.15 s.
	/// The right panel eases from 0 to screenWidth − 382 over the first 0.15 s and then holds
	/// there. The same capped time step applies. The menu object is deactivated only after input
	/// has been unlocked.
	/// </summary>
	IEnumerator processHideAnimation()
	{
		float screenWidth = _anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x;

		UIManager.instance.LockInput();
		
		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
		float accumTime = 0.0f;
		float rightEnd = screenWidth - 382.0f;
		while (accumTime < 0.25f)
		{
			if (accumTime < 0.1f)
				setTransformX(_topLeftPanel, 0.0f);
			else
				setTransformX(_topLeftPanel, posAnimInterp(accumTime - 0.1f, 0.0f, -382.0f, 0.15f));

			if (accumTime < 0.15f)
				setTransformX(_topRightPanel, posAnimInterp(accumTime, 0.0f, rightEnd, 0.15f));
			else
				setTransformX(_topRightPanel, rightEnd);

			yield return null;
			accumTime += Mathf.Min(Time.deltaTime, 1.0f / 30.0f);
		}

		UIManager.instance.UnlockInput();
		gameObject.SetActive(false);
		TopMenuController.UpdateStat();
		checkNeedPushAvatar();
	}
#endregion

	/// <summary>
	/// Sets the equipment badge from IsNewItemCategory over the nine equipment categories. The
	/// ticket badge uses Discount_Ticket alone.
	/// </summary>
	void refreshTapNotiIcon()
	{
		_equipmentNotiIcon.SetActive(
			JDGameData.IsNewItemCategory(
			TorchItemDef.ItemCategory.Weapon,
			TorchItemDef.ItemCategory.Cloth_Hair,
			TorchItemDef.ItemCategory.Cloth_Body,
			TorchItemDef.ItemCategory.Cloth_Gloves,
			TorchItemDef.ItemCategory.Cloth_Boots,
			TorchItemDef.ItemCategory.Amulet,
			TorchItemDef.ItemCategory.Ring,
			TorchItemDef.ItemCategory.Talisman,
			TorchItemDef.ItemCategory.Wing
				)
		);

		_discountTicketNotiIcon.SetActive(
			JDGameData.IsNewItemCategory(
			TorchItemDef.ItemCategory.Discount_Ticket
			)
		);
	}

	/// <summary>
	/// Deselects the selected panel and drops the reference before the base back handling, so the
	/// panel is not left highlighted.
	/// </summary>
	public override bool OnUIStackManagerBack()
	{
		if (_selectedInvenPanel != null)
		{
			_selectedInvenPanel.Selected = false;
			_selectedInvenPanel = null;
		}

		return base.OnUIStackManagerBack();
	}

	/// <summary>
	/// Walks backwards because detaching a child shifts the indices of the children after it.
	/// Children are detached before Destroy because Unity defers destruction to the end of the
	/// frame, and otherwise they would still be counted as children until then.
	/// </summary>
	public static void ClearPrevIcon(Transform iconPlaceholder)
	{
		for (int i = iconPlaceholder.childCount - 1; i >= 0; --i)
		{
			Transform t = iconPlaceholder.GetChild(i);
			t.parent = null;
			UnityEngine.Object.Destroy(t.gameObject);
		}
	}

	/// <summary>
	/// Clears the placeholder, then parents the new icon with a zero local position, identity
	/// rotation and unit scale, so it sits exactly on the placeholder. If creation returns null,
	/// the placeholder is left empty and null is returned.
	/// </summary>
	public static GameObject CreateAndPlaceProductIcon(Transform iconPlaceholder, string productName, TorchItemDef.ItemIconType iconType = TorchItemDef.ItemIconType.IconType_Inven)
	{
		ClearPrevIcon(iconPlaceholder);

		GameObject icon = TorchItemManager.CreateProductIconObject(productName, iconType);
		if (icon != null)
		{
			icon.transform.parent = iconPlaceholder;
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localRotation = Quaternion.identity;
			icon.transform.localScale = Vector3.one;
		}
		return icon;
	}

	/// <summary>
	/// Same placement as CreateAndPlaceProductIcon, but the icon is built from a bless description
	/// string.
	/// </summary>
	public static GameObject CreateAndPlaceLevelupBless(Transform iconPlaceholder, string blessInfo, TorchItemDef.ItemIconType iconType = TorchItemDef.ItemIconType.IconType_Inven)
	{
		ClearPrevIcon(iconPlaceholder);

		GameObject icon = TorchItemManager.CreateLevelupBlessObject(blessInfo, iconType);
		if (icon != null)
		{
			icon.transform.parent = iconPlaceholder;
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localRotation = Quaternion.identity;
			icon.transform.localScale = Vector3.one;
		}
		return icon;
	}

	/// <summary>
	/// Convenience overload that places the item icon with a zero offset.
	/// </summary>
	public static GameObject CreateAndPlaceInvenIcon(Transform iconPlaceholder, TorchItemDef.ItemData itemData, TorchItemDef.ItemIconType iconType = TorchItemDef.ItemIconType.IconType_Inven)
	{
		return CreateAndPlaceInvenIcon(iconPlaceholder, itemData, Vector3.zero, iconType);
	}

	/// <summary>
	/// Same as the other helpers, except the icon's local position is the given offset instead of
	/// zero.
	/// </summary>
	public static GameObject CreateAndPlaceInvenIcon(Transform iconPlaceholder, TorchItemDef.ItemData itemData, Vector3 offset, TorchItemDef.ItemIconType iconType = TorchItemDef.ItemIconType.IconType_Inven)
	{
		ClearPrevIcon(iconPlaceholder);

		GameObject icon = TorchItemManager.CreateItemIconObject(itemData, iconType);
		if (icon != null)
		{
			icon.transform.parent = iconPlaceholder;
			icon.transform.localPosition = offset;
			icon.transform.localRotation = Quaternion.identity;
			icon.transform.localScale = Vector3.one;
		}
		return icon;
	}

	/// <summary>
	/// Returns null when the stack manager is missing or no object is registered under
	/// "UISTACK_INVEN". The static Mark and Refresh calls then do nothing.
	/// </summary>
	static InventoryController getCtrl()
	{
		UIStackManager stackMgr = UIStackManager.Instance;
		if (stackMgr != null)
		{
			GameObject obj = stackMgr.ObjectByTag("UISTACK_INVEN");
			if (obj != null)
				return obj.GetComponent<InventoryController>();
		}
		return null;
	}

	/// <summary>
	/// Only sets flags. A needSelectIID of 0 leaves any previously requested selection in place.
	/// </summary>
	public static void MarkInvenForReload(ulong needSelectIID = 0)
	{
		InventoryController ctrl = getCtrl();
		if (ctrl != null)
		{
			ctrl._needInvenRefresh = true;
			if (needSelectIID > 0)
				ctrl._needSelectedIID = needSelectIID;
		}
	}

	public static void MarkItemRefresh(ulong iid)
	{
		InventoryController ctrl = getCtrl();
		if (ctrl != null)
			ctrl._dirtyItems.Add(iid);
	}

	/// <summary>
	/// Sets _triggerRepairAll on the live controller, if there is one.
	/// </summary>
	public static void MarkRepairAll()
	{
		InventoryController ctrl = getCtrl();
		if (ctrl != null)
			ctrl._triggerRepairAll = true;
	}

	/// <summary>
	/// True only when the top bottom-menu content carries an InventoryController component.
	/// </summary>
	public static bool IsTopContent()
	{
		BottomMenuController content = TopMenuController.GetTopContent();
		if (content != null)
			return content.gameObject.GetComponent<InventoryController>() != null;
		return false;
	}

	public static void RefreshInvenSize()
	{
		InventoryController ctrl = getCtrl();
		if (ctrl != null)
			ctrl.refreshInvenSize();
	}

	public static void ShowInven()
	{
		TopMenuController.PushBottomMenu<InventoryController>("Menu_Inventory", "UISTACK_INVEN", null, 450.0f, false);
	}

	/// <summary>
	/// Pushes the same menu as ShowInven. Its setup callback sets _triggerRepairAll on the new
	/// controller, and the show animation calls triggerRepairAll once it finishes.
	/// </summary>
	public static void ShowInventoryForRepair()
	{
		TopMenuController.PushBottomMenu<InventoryController>(
			"Menu_Inventory",
			"UISTACK_INVEN",
			delegate (InventoryController ctrl) { ctrl._triggerRepairAll = true; },
			450.0f,
			false);
	}
}
