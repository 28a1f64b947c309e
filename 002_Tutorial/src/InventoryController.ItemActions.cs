/*
 * Handles the inventory screen's per-item actions: the jewel, discount, lock, equip/unequip,
 * identify, info, avatar, tab and combine buttons, plus press and release on evolve-material
 * buttons. Actions that need the server run as coroutines. Each sets _inTransaction and shows the
 * spinner around an RPC, then checks the transport error, the user error code and the answer's
 * error code before it updates JDGameData and the panels. Several handlers do nothing while
 * _inTransaction is set. The static comparers at the end rank items by a category index for each
 * tab and fall back to sortInvenDefault.
 */
using UnityEngine;

using obritia.Common;
using obritia.Game;
using obritia.Shop;

using PridaRix;
using System.Collections;
using System.Collections.Generic;


public partial class InventoryController : BottomMenuController
{
	/// <summary>
	/// Removes the entry with this iid from _sortedInven and closes the gap by moving each later
	/// item's content back one panel, so panels keep their places and only the last panel is left
	/// empty. If no entry matches the iid, the method returns with no change.
	/// </summary>
	private void removeInvenItemWithInfo(System.UInt64 iid)
	{
		InvenItemForSort target = null;
		int cursor = 0;
		for( ; cursor < _sortedInven.Count; ++cursor) {
			if(_sortedInven[cursor].itemInfo.iid == iid) {
				target = _sortedInven[cursor];
				break;
			}
		}
		if(null == target) {
			return;
		}

		// cursor still holds the removed entry's index, so after RemoveAt it points at the first
		// item that has to move up.
		_sortedInven.RemoveAt(cursor);

		// panel is always the empty slot: each loop step fills it with the next item, then makes
		// that item's old panel the new empty slot. Example: removing index 2 of 5 moves items 3
		// and 4 into panels 2 and 3 and leaves panel 4 cleared.
		InvenItemListItemContainer.InvenItemInfo panel = target.panel;
		panel.Clear(true);
		for( ; cursor < _sortedInven.Count; ++cursor) {
			InvenItemForSort invenItem = _sortedInven[cursor];
			ItemInfo newItemInfo = invenItem.itemInfo;
			TorchItemDef.ItemData newItemData = invenItem.itemData;
			InvenItemListItemContainer.InvenItemInfo newPanel = invenItem.panel;

			// The icon is read before the panel is cleared and is passed to Show, so the item
			// keeps its icon in its new panel.
			Transform icon = newPanel.Icon;

			// 패널 이동.
			newPanel.Clear(false);
			panel.Show(newItemInfo, newItemData, icon);

			// Rebinding keeps each entry pointing at the panel it is now shown in, which later
			// lookups through invenItem.panel depend on.
			invenItem.panel = panel;
			panel = newPanel;
		}

		// After the loop, panel is the one left empty; the container goes to moveToInvenItemCache
		// only when that panel is its Top.
		InvenItemListItemContainer lastPanelContainer = panel.Parent;
		if(lastPanelContainer.Top == panel) {
			moveToInvenItemCache(lastPanelContainer); // 비우고 캐시에 넣음.
		}
	}

	/// <summary>
	/// PRESS on an assigned material button selects that material, shows its overlay and moves the
	/// description panel onto the button. RELEASE, TAP or RELEASE_OFF on the same button hides both
	/// and clears the selection.
	/// </summary>
	private void onMaterialInput(ref POINTER_INFO pt)
	{
		switch(pt.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				foreach(MaterialInfo materialInfo in _evolveMaterials)
				{
					if(pt.targetObj == materialInfo.MaterialButton)
					{
						if(materialInfo.Assigned)
						{
							TorchStringTable st = TorchStringTable.Instance;
							_selectedEvolveMaterial = materialInfo;

							materialInfo.SelectOverlay.SetActive(true);

							UIUtility.MoveToTransform2D(_evolveMaterialDescPanel.transform, materialInfo.MaterialButton.transform);
							_evolveMaterialDescPanel.SetActive(true);
							_evolveMaterialDescTitle.Text = TorchColorTag.PrefixedColorItemNameOnly(materialInfo.ItemData);
							// The description key is the item name plus "_desc", so an item named
							// "x" looks up "x_desc".
							_evolveMaterialDescDesc.Text = st.GetString(string.Format("{0}_desc", materialInfo.ItemData.name));
						}
						// The search stops at the first matching button whether or not it is
						// assigned, so pressing an unassigned button selects nothing.
						break;
					}
				}
				break;

			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				// Only the button that started the selection can end it; a release on another
				// object leaves the description open.
				if(_selectedEvolveMaterial != null && pt.targetObj == _selectedEvolveMaterial.MaterialButton)
				{
					_evolveMaterialDescPanel.SetActive(false);
					_selectedEvolveMaterial.SelectOverlay.SetActive(false);
					_selectedEvolveMaterial = null;
				}
				break;
		}
	}

	////////////////////////////////////////////////////////////////
	// private members : event handlers.
	//
	private void OnButtonJewel()
	{
		// Ignored while an RPC coroutine has _inTransaction set.
		if(_inTransaction) return;

		if(null != _selectedInvenPanel) {
			ModifyController.ShowJewel(_selectedInvenPanel.ItemInfo.iid);
		}
	}

	// 할인권 사용.
	private void OnButtionDiscountUse()
	{
		// An open _tempDB dialog also blocks the action; Process_IdentifyItem closes and clears
		// it.
		if(_inTransaction || null == _selectedInvenPanel || null != _tempDB) return;

		ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
		ShopController.ShowShop(ShopController.TabType.TYPE_EVENT ,itemInfo);
	}

	private void OnButtonLock()
	{
		if(_inTransaction || null == _selectedInvenPanel || null != _tempDB) return;

		ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;

 		// Flips the lock flag for this iid, then redraws the selection state and the item's panel
 		// so the new lock state shows at once.
 		UIUtility.SetItemLock(itemInfo.iid, !UIUtility.IsItemLock(itemInfo.iid));
		refreshInvenWithSelected();
		ItemInfoRefresh(itemInfo);
	}

	/// <summary>
	/// Redraws every sorted entry whose iid matches, using that entry's own panel and icon. It
	/// matches by iid, not by reference, and does not stop at the first match.
	/// </summary>
	void ItemInfoRefresh(ItemInfo itemInfo)
	{
		for(int i = 0; i < _sortedInven.Count; ++i )
		{
			InvenItemForSort item = _sortedInven[i];

			if( item.itemInfo.iid == itemInfo.iid )
			{
				item.panel.Show(item.itemInfo, item.itemData,item.panel.Icon);
			}
		}
	}
	
	private void OnButtonEquip()
	{
		if(_inTransaction || null == _selectedInvenPanel || null != _tempDB) return;

		ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
		// The item's status picks the action: unidentified items open the identify dialog,
		// equipped items can only be unequipped if they are wings, and any other status requests
		// an equip.
		switch(itemInfo.status) {
		case ItemStatus.ITEM_STATUS_UNIDENTIFIED:
			{
				TorchItemDef.ItemData itemData = _selectedInvenPanel.ItemData;
				ItemInfo itemIdentifyGem = JDGameData.GetSelCharItem(900010u);
				// Count is 0 when the character has no item 900010u; a zero count makes the
				// dialog's confirm button show a gem icon and the PriceTable.Identify_Gem price.
				uint itemIdentifyGemCount = (itemIdentifyGem == null) ? 0 : itemIdentifyGem.stackCount;

				// 감정 메세지.
				TorchStringTable st = TorchStringTable.Instance;
				_identifyContentText.Text = string.Format(st.GetString("inven_dialog_identify_f"), TorchColorTag.PrefixedColoredItemName(itemData, itemInfo));
				// Shows the stack and max counts of the same item, or 0 and 0 when it is absent.
				_identifyCountText.Text = string.Format(st.GetString("inven_dialog_identify_desc_f"), (itemIdentifyGem == null) ? 0 : itemIdentifyGem.stackCount, (itemIdentifyGem == null) ? 0 : itemIdentifyGem.maxCount);

				GameObject icon = CreateAndPlaceInvenIcon(_identifyIconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
				// The grade tile is set only when an icon was created.
				if(icon != null) {
					_identifyIconGrade.TileIndex = (int)itemData.grade;
				}

				// 감정 팝업을 보여줌.
				_identifyDialogContent.Show(
					new DialogBackground.ButtonInfo[] {
						new DialogBackground.ButtonInfo(
							st.GetString("cancel"),
							"DIALOG_BACKGROUND_BACK"),
						new DialogBackground.ButtonInfo(
							st.GetString("inven_identify"),
							"DIALOG_BACKGROUND_YES",
							true,
							0f,
							(itemIdentifyGemCount <= 0u) ? DialogBackground.InfoIconType.TYPE_GEM : DialogBackground.InfoIconType.TYPE_NONE,
							(itemIdentifyGemCount <= 0u) ? PriceTable.Identify_Gem.ToString() : string.Empty),
					},
					onIdentifyDialogCallback,
					false);
			}
			break;

		case ItemStatus.ITEM_STATUS_EQUIPPED:
			// Equipped items that are not wings do nothing here.
			if(_selectedInvenPanel.ItemData != null && _selectedInvenPanel.ItemData.IsWing()) {
				StartCoroutine(Process_UnequipItem(itemInfo));
			}
			break;

		case ItemStatus.ITEM_STATUS_NONE:
		default:
			// Any status other than unidentified or equipped falls here, including values not
			// named in the switch.
			StartCoroutine(Process_EquipItem(itemInfo));
			break;
		}
	}

	// 감정 팝업 결과 처리 핸들러.
	private void onIdentifyDialogCallback(DialogBackground db)
	{
		// On YES with a selected item, identifies with item 900010u if the character has any.
		// Otherwise it first asks to confirm the gem price and identifies with gems only on that
		// second YES. Any other result closes the identify dialog; YES with no selection leaves it
		// open.
		if(db.Result.Equals("DIALOG_BACKGROUND_YES")) {
			if(_selectedInvenPanel != null) {
				ItemInfo selectedItemInfo = _selectedInvenPanel.ItemInfo;
				if(selectedItemInfo != null) {
					// The count is read again at callback time, not taken from when the dialog
					// opened.
					bool useGem = (JDGameData.GetItemCount(900010u) == 0) ? true : false;
					if(useGem) {
						confirmYesNo(
							"identify",
							"inven_dialog_identify_ask_gem",
							(uint)PriceTable.Identify_Gem,
							delegate(DialogBackground temp) {
								// The default callback runs for the gem prompt before its result
								// is checked.
								DialogBackground.DEFAULT_CALLBACK(temp);

								if(temp.Result.Equals("DIALOG_BACKGROUND_YES")) {
									_identifyDialogContent.Hide();
									StartCoroutine(Process_IdentifyItem(selectedItemInfo, true));
								}
							}
							);
					} else {
						_identifyDialogContent.Hide();
						StartCoroutine(Process_IdentifyItem(selectedItemInfo, false));
					}
				}
			}
		} else {
			_identifyDialogContent.Hide();
		}
	}

	// 감정 RPC 처리.
	private IEnumerator Process_IdentifyItem(ItemInfo itemInfo, bool useGem)
	{
		// Closes a pending _tempDB dialog through its default callback and clears it, so handlers
		// gated on _tempDB work again.
		if(_tempDB != null) {
			DialogBackground.DEFAULT_CALLBACK(_tempDB);
			_tempDB = null;
		}

		_inTransaction = true;
		
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc = new RPCContext();
		// Reconnection is not automatic here; the code checks rpc._reconnected afterwards and
		// reloads the inventory.
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_IdentifyItemReq(rpc, itemInfo.iid, useGem));

		TorchSpinner.Instance.ShowSpinner(false);

		// Cleared before any error branch, so every exit path unblocks the other handlers.
		_inTransaction = false;

		// Transport failures send the player back to the character scene through the dialog
		// callback. RPCError values not listed here fall through to deserialization.
		switch(rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if(rpc._userErrorCode != 0u) {
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;

		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			yield break;

		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.ERROR_RPC_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			yield break;
		}

		IdentifyItemAns ans = Network.Instance.Deserialize<IdentifyItemAns>(rpc._ans);
		// After a reconnect the inventory is reloaded before the answer is applied.
		if(rpc._reconnected) {
			reloadInven(true, true);
		}

		if(ans.errorCode != ErrorCode.OK) {
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		// 연출.
		IEnumerator proc = showItemChangeEffect("identify_success", itemInfo);
		// The effect enumerator is stepped inside this coroutine, so the detail dialog and the
		// data updates wait until the effect ends.
		while(proc.MoveNext()) {
			yield return proc.Current;
		}

		ItemDetailDialogController.ShowDetailForCharDetail(ans.itemInfo);

		// ans.rest becomes the gem total when gems were used, or the count of item 900010u
		// otherwise.
		if(ans.useGem) {
			JDGameData.Gem = ans.rest;
			TopMenuController.UpdateStat(false);
		} else {
			// 인벤 업데이트.
			JDGameData.SetItemCount(900010u, ans.rest);
		}

		// 성공.
		JDGameData.UpdateSelCharItem(ans.itemInfo);
		// Uses the iid from before the call, which refreshSelected looks up again in JDGameData.
		refreshSelected(itemInfo.iid);
	}

	/// <summary>
	/// Reloads the item from JDGameData. If it exists and is mapped, it resets the entry, applies
	/// identify to its panel, re-sorts and selects the panel. refreshInvenWithSelected runs in
	/// every case.
	/// </summary>
	private void refreshSelected(System.UInt64 iid)
	{
		// 업데이트가 필요한 SelItem.
		ItemInfo selItem = JDGameData.GetSelCharItem(iid);
		InvenItemForSort invenItem;
		if(null != selItem && _mappedInven.TryGetValue(iid, out invenItem)) {
			// PC에 적용, 상점 Product에 적용, 아이콘 업데이트.
			TorchItemDef.ItemData itemData = JDItemTable.GetItemData(selItem.itemType);
			// Selecting happens after refreshSortedInven, because re-sorting rebinds entries to
			// different panels.
			invenItem.Reset(selItem, itemData);

			invenItem.panel.ApplyIdentify(selItem, itemData);

			// 정렬.
			refreshSortedInven();

			// 스크롤 뷰, 선택 아이콘으로.
			invenItem.panel.Select();
		}

		refreshInvenWithSelected();
	}

	/// <summary>
	/// fromDetail makes a successful equip reopen the detail dialog through OnButtonInfo.
	/// </summary>
	private IEnumerator Process_EquipItem(ItemInfo itemInfo, bool fromDetail = false)
	{
		_inTransaction = true;

		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_EquipItemReq(rpc, itemInfo.iid));
		
		TorchSpinner.Instance.ShowSpinner(false);

		_inTransaction = false;

		switch(rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if(rpc._userErrorCode != 0u) {
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			EquipItemAns ans = Network.Instance.Deserialize<EquipItemAns>(rpc._ans);
			
			// A stored ItemInfo that is a different object from the one passed in is also treated
			// as a reconnect. The inventory is reloaded and the fresh object is used, and the
			// coroutine stops if the item no longer exists.
			bool reconnected = (rpc._reconnected || (itemInfo != JDGameData.GetSelCharItem(itemInfo.iid)));
			
			if(reconnected) {
				reloadInven(true, true);

				itemInfo = JDGameData.GetSelCharItem(itemInfo.iid);
				if(null == itemInfo) yield break;
			}
			
			if(ans.errorCode == ErrorCode.OK) {

				// Each returned set entry is stored in JDGameData before the local equip step
				// runs.
				foreach(SetItemInfo si in ans.setItemInfos)
					JDGameData.SetSetItemInfo(si);

				// 장착.
				if(equipItem(itemInfo) && fromDetail) {
					// The detail dialog reopens only if equipItem actually changed state.
					OnButtonInfo();
				}
			} else {
				ErrorDialog.ShowCommonError(ans.errorCode);
			}
			break;
			
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			break;
			
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.ERROR_RPC_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			break;
		}
	}

	/// <summary>
	/// Follows the same flow as Process_EquipItem, but only rpc._reconnected triggers a reload and
	/// the answer carries no set data.
	/// </summary>
	private IEnumerator Process_UnequipItem(ItemInfo itemInfo, bool fromDetail = false)
	{
		_inTransaction = true;

		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_UnequipItemReq(rpc, itemInfo.iid));
		
		TorchSpinner.Instance.ShowSpinner(false);

		_inTransaction = false;

		switch(rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if(rpc._userErrorCode != 0u) {
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			UnequipItemAns ans = Network.Instance.Deserialize<UnequipItemAns>(rpc._ans);
			
			if(rpc._reconnected) {
				reloadInven(true, true);

				itemInfo = JDGameData.GetSelCharItem(itemInfo.iid);
				if(null == itemInfo) yield break;
			}

			if(ans.errorCode == ErrorCode.OK) {
				// 장착 해제.
				if(unequipItem(itemInfo) && fromDetail) {
					OnButtonInfo();
				}
			} else {
				ErrorDialog.ShowCommonError(ans.errorCode);
			}
			break;
			
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			break;
			
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.ERROR_RPC_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			break;
		}
	}

	/// <summary>
	/// Returns false without changes for an item that is already equipped, has an unknown type, is
	/// not equipable, or has a class requirement that does not match. Otherwise it equips the item
	/// and refreshes sorting, repairs, equipped slots, the selection and the stats.
	/// </summary>
	private bool equipItem(ItemInfo itemInfo)
	{
		if(itemInfo.status == ItemStatus.ITEM_STATUS_EQUIPPED) {
			return false;
		}

		TorchItemDef.ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
		// A classReq of NB allows any class; any other value must equal the selected character's
		// class type.
		if(null == itemData || false == itemData.IsEquipable() || (TorchItemDef.CharClass.NB != itemData.req.classReq && (uint)itemData.req.classReq != JDGameData.GetSelCharClassType())) {
			return false;
		}

		// The legend set effect is reapplied on the local PC only when ChangeParts returns true
		// and a controller exists.
		if(JDGameData.ChangeParts(itemInfo)) {
			TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();
			if(null != pc) {
				pc.ApplyLegendSetItemEffect(true);
			}
		}

		_lastEquippedItemCategory = TorchItemDef.ItemCategory.MaxValue;
		refreshSortedInven();

		InvenItemForSort invenItem;
		if(_mappedInven.TryGetValue(itemInfo.iid, out invenItem)) {
			// Selection is looked up after re-sorting because the item's panel may have changed.
			invenItem.panel.Select();
		}

		// refreshSorted 이후에.
		rebuildRepairs();
		refreshEquipped(true);
		refreshInvenWithSelected();
		updateInvenStat();

		return true;
	}

	/// <summary>
	/// Only equipped wings can be unequipped; anything else returns false untouched.
	/// </summary>
	private bool unequipItem(ItemInfo itemInfo)
	{
		if(itemInfo.status != ItemStatus.ITEM_STATUS_EQUIPPED) {
			return false;
		}

		TorchItemDef.ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
		if(null == itemData || false == itemData.IsWing()) {
			return false;
		}

		JDGameData.UnequipParts(itemInfo);

		_lastEquippedItemCategory = TorchItemDef.ItemCategory.MaxValue;
		refreshSortedInven();

		// refreshSorted 이후에.
		rebuildRepairs();
		refreshEquipped(true);
		refreshInvenWithSelected();
		updateInvenStat();

		return true;
	}
	
	/// <summary>
	/// Opens the detail dialog only for equipable items or jewels, with onDetailDialogResult
	/// handling the dialog's buttons.
	/// </summary>
	private void OnButtonInfo()
	{
		if(_selectedInvenPanel != null) {
			ItemInfo selItem = _selectedInvenPanel.ItemInfo;
			TorchItemDef.ItemData selItemData = _selectedInvenPanel.ItemData;
			if(false == selItemData.IsEquipable() && false == selItemData.IsJewel()) {
				return;
			}
			
			ItemDetailDialogController.ShowDetailForInven(selItem, selItemData, onDetailDialogResult);
		}
	}
	
	private void OnButtonAvatar()
	{
		// Sets a one-shot flag and pops the UI stack; checkNeedPushAvatar opens the avatar screen
		// when it sees the flag.
		_needPushAvatar = true;
		UIStackManager.Instance.TriggerBack();
	}

	/// <summary>
	/// Clears the flag before opening, so the avatar screen opens at most once per request.
	/// </summary>
	private void checkNeedPushAvatar() {
		if(_needPushAvatar) {
			_needPushAvatar = false;
			AvatarController.ShowAvatar();
		}
	}
	
	/// <summary>
	/// YES repairs just the selected item and NO equips it with fromDetail set. Returns true for
	/// those two results and false for any other.
	/// </summary>
	private bool onDetailDialogResult(DialogController ctrl, DialogController.Result result)
	{
		switch(result) {
		case DialogController.Result.RESULT_YES:
			if(_selectedInvenPanel != null) {
				ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
				if(itemInfo != null) {
					List<System.UInt64> iids = new List<System.UInt64>();
					iids.Add(itemInfo.iid);
					StartCoroutine(Process_RepairItem(iids, true));
				}
			}
			
			break;
			
		case DialogController.Result.RESULT_NO:
			if(_selectedInvenPanel != null) {
				ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
				if(itemInfo != null) {
					StartCoroutine(Process_EquipItem(itemInfo, true));
				}
			}
			
			break;
			
		default:
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Both tab handlers run the same refresh sequence and differ only in the _tapState they set.
	/// </summary>
	private void OnButtonTapEquipment()
	{
		_tapState = TapState.TAP_EQUIPMENT;
		
		refreshTapButton();
		clearInvenSelected();
		reloadInven(false, true);
		refreshSortButton();
		updateInvenStat();
		refreshEquipped(false);
		refreshInvenWithSelected();
	}

	private void OnButtonTapDiscountTicket()
	{
		_tapState = TapState.TAP_DISCOUNT_TICKET;
		
		refreshTapButton();
		clearInvenSelected();
		reloadInven(false, true);
		refreshSortButton();
		updateInvenStat();
		refreshEquipped(false);
		refreshInvenWithSelected();
	}
	
	/// <summary>
	/// Equipped items get an error and locked items are silently ignored. LEGEND items also need
	/// itemLevel 65 or more and at least one LEGENDARY option. Combine info is then requested only
	/// for evolvable accessories, weapons or cloth that are not wings and have a grade from NORMAL
	/// to LEGEND.
	/// </summary>
	private void OnButtonCombine()
	{
		if(_selectedInvenPanel != null) {
			ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
			TorchItemDef.ItemData itemData = _selectedInvenPanel.ItemData;
			if(itemInfo.status == ItemStatus.ITEM_STATUS_EQUIPPED) {
				ErrorDialog.ShowCommonError(ErrorCode.ERROR_COMBINE_EQUIPPED);
				return;
			}
			if( UIUtility.IsItemLock(itemInfo.iid) ) return;
			
			if( itemData.grade == TorchItemDef.ItemData.Grade.LEGEND ) {
				bool isHaveLegendOption = false;
				// Example: a LEGEND item at level 64 stops here with CANT_FUSION_LEGEND.
				if(itemInfo.itemLevel < 65 ) {
					ErrorDialog.ShowCommonError(ErrorCode.CANT_FUSION_LEGEND);
					return;
				}
				foreach(ItemOption option in itemInfo.options) {
					if(option.showType == (uint) ItemOption.ShowType.LEGENDARY) {
						isHaveLegendOption = true;
						break;
					}
				}
				if( !isHaveLegendOption ) {
					ErrorDialog.ShowCommonError(ErrorCode.CANT_FUSION_NOLEGEND);
					return;
				}
			}
			
			if(itemData.IsEvolveAbleAccessory() || itemData.IsWeapon() || itemData.IsCloth()) {
				if(!itemData.IsWing() && 
				   (int) itemData.grade >= (int) TorchItemDef.ItemData.Grade.NORMAL && 
				   (int) itemData.grade <= (int) TorchItemDef.ItemData.Grade.LEGEND) {
					// Weapons and cloth must be at maxEnchantLevel; evolvable accessories skip
					// that check.
					if(itemInfo.enchantLevel == itemInfo.maxEnchantLevel || itemData.IsEvolveAbleAccessory()) {
						StartCoroutine(processCombineInfo(itemInfo));
					}
				}
			}
		}
	}
	/// <summary>
	/// Fetches fusion info for the item, rebuilds price_ratio_table from the material prices and
	/// opens CombineController with the answer.
	/// </summary>
	private IEnumerator processCombineInfo(ItemInfo itemInfo){
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_FusionItemInfoReq(rpc, itemInfo.iid));

		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if(rpc._userErrorCode != 0u) {
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.ERROR_RPC_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
			yield break;
		}
		FusionItemInfoAns ans = Network.Instance.Deserialize<FusionItemInfoAns>(rpc._ans);
		// Each entry is the original price per unit as a double; a price of 300 for a stack of 3
		// gives 100. A later product with the same itemType overwrites an earlier one.
		price_ratio_table.Clear();
		foreach(ProductInfo product_Info in ans.matPrices) {
			price_ratio_table[product_Info.itemType] = (double)product_Info.priceInfo.priceOri/product_Info.stackCount;
		}
		// The reconnect and answer-error checks come after the table is rebuilt.
		if(rpc._reconnected) {
			reloadInven(true, true);
			itemInfo = JDGameData.GetSelCharItem(itemInfo.iid);
			if(null == itemInfo) yield break;
		}
		if(ans.errorCode != ErrorCode.OK) {
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		CombineController.ShowCombine(itemInfo.iid, ans);
	}

	////////////////////////////////////////////////////////////////
	// private members.
	//////////////////////////////////////////////////
	// 공용 다이얼로그.
	//
	/// <summary>
	/// 언어팩 스트링만 넣을 수 있는 범용 Yes <-> No 팝업.
	/// </summary>
	/// <param name="titleKey"></param>
	/// <param name="contentKey"></param>
	/// <param name="callback"></param>
	private void confirmYesNo(string titleKey, string contentKey, System.UInt32 price, DialogBackground.DialogCallback callback)
	{
		// With price 0 the content is the plain string and YES is a plain button. Otherwise the
		// price fills the {0} slot of the content and YES shows a gem icon with the price.
		TorchStringTable st = TorchStringTable.Instance;
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		db._TitleText.Text = st.GetString(titleKey);
		if(0u == price) {
			db._ContentText.Text = st.GetString(contentKey);
			db._ButtonInfos = new DialogBackground.ButtonInfo[]
			{
				new DialogBackground.ButtonInfo(
					st.GetString("no"),
					"DIALOG_BACKGROUND_NO"),
				new DialogBackground.ButtonInfo(
					st.GetString("yes"),
					"DIALOG_BACKGROUND_YES"),
			};
		} else {
			db._ContentText.Text = string.Format(st.GetString(contentKey), price);
			db._ButtonInfos = new DialogBackground.ButtonInfo[]
			{
				new DialogBackground.ButtonInfo(
					st.GetString("no"),
					"DIALOG_BACKGROUND_NO"),
				new DialogBackground.ButtonInfo(
					st.GetString("yes"),
					"DIALOG_BACKGROUND_YES",
					true,
					0f,
					DialogBackground.InfoIconType.TYPE_GEM,
					price.ToString()),
			};
		}
		db._Callback = callback;

		// Apply runs before Show so the title, content and buttons set above are used.
		db.Apply();
		db.Show(false);
	}

	//////////////////////////////////////////////////
	// 아이템 소트.
	//
	private static int sortInvenDefault(InvenItemForSort lhs, InvenItemForSort rhs)
	{
		// A negative result puts lhs first. Ranks by higher DisplayValue, then higher grade, id,
		// itemLevel, and finally higher iid, so two distinct iids never compare equal.
		if(lhs.DisplayValue != rhs.DisplayValue) {
			return (lhs.DisplayValue > rhs.DisplayValue) ? -1 : 1;
		}

		if(lhs.itemData.grade != rhs.itemData.grade) {
			return rhs.itemData.grade - lhs.itemData.grade;
		}

		if(lhs.itemData.id != rhs.itemData.id) {
			return (int)(rhs.itemData.id - lhs.itemData.id);
		}

		if(lhs.itemInfo.itemLevel != rhs.itemInfo.itemLevel) {
			return (int)(rhs.itemInfo.itemLevel - lhs.itemInfo.itemLevel);
		}

		return rhs.itemInfo.iid.CompareTo(lhs.itemInfo.iid);
	}

	/// <summary>
	/// Returns -5 for unidentified, 1 for weapon, 2 for cloth, 3 for accessory, 4 for jewel, 5 for
	/// potion and 7 for anything else; the first matching test wins.
	/// </summary>
	private static int categoryToSortIndex(InvenItemForSort i)
	{
		TorchItemDef.ItemCategory cat = i.itemData.category;

		int sortIndex = 7; // 잡화류.
		
		if(TorchItemDef.ItemData.IsUnidentified(cat)) {
			sortIndex = -5;
		} else if(TorchItemDef.ItemData.IsWeapon(cat)) {
			sortIndex = 1;
		} else if(TorchItemDef.ItemData.IsCloth(cat)) {
			sortIndex = 2;
		} else if(TorchItemDef.ItemData.IsAccessory(cat)) {
			sortIndex = 3;
		} else if(TorchItemDef.ItemData.IsJewel(cat)) {
			sortIndex = 4;
		} else if(TorchItemDef.ItemData.IsPotion(cat)) {
			sortIndex = 5;
		}

		return sortIndex;
	}

	/// <summary>
	/// Starts from the category value and shifts groups: potions -200, unidentified -100, jewels
	/// +100, other categories above 9 +200. Lower values sort first, so potions come first and
	/// categories up to 9 keep their own order.
	/// </summary>
	private static int sortInvenAllCat(InvenItemForSort i)
	{
		TorchItemDef.ItemCategory cat = i.itemData.category;
		int sortIndex = (int)i.itemData.category;

		if(TorchItemDef.ItemData.IsPotion(cat)) {
			sortIndex -= 200;
		} else if(TorchItemDef.ItemData.IsUnidentified(cat)) {
			sortIndex -= 100;
		} else if(TorchItemDef.ItemData.IsJewel(cat)) {
			sortIndex += 100;
		} else if(sortIndex > 9) {
			sortIndex += 200;
		}

		return sortIndex;
	}
	private static int sortInvenAll(InvenItemForSort lhs, InvenItemForSort rhs)
	{
		int lhsIndex = sortInvenAllCat(lhs);
		int rhsIndex = sortInvenAllCat(rhs);

		// Different indices order by plain difference; equal indices fall back to
		// sortInvenDefault.
		return (lhsIndex == rhsIndex) ? sortInvenDefault(lhs, rhs) : (lhsIndex - rhsIndex);
	}

	/// <summary>
	/// Puts unidentified items first, then categories up to 9, jewels, potions, then other
	/// categories above 9.
	/// </summary>
	private static int sortInvenWeaponCat(InvenItemForSort i)
	{
		TorchItemDef.ItemCategory cat = i.itemData.category;
		int sortIndex = (int)i.itemData.category;

		if(TorchItemDef.ItemData.IsUnidentified(cat)) {
			sortIndex -= 100;
		} else if(TorchItemDef.ItemData.IsJewel(cat)) {
			sortIndex += 100;
		} else if(TorchItemDef.ItemData.IsPotion(cat)) {
			sortIndex += 200;
		} else if(sortIndex > 9) {
			sortIndex += 300;
		}

		return sortIndex;
	}
	private static int sortInvenWeapon(InvenItemForSort lhs, InvenItemForSort rhs)
	{
		int lhsIndex = sortInvenWeaponCat(lhs);
		int rhsIndex = sortInvenWeaponCat(rhs);

		return (lhsIndex == rhsIndex) ? sortInvenDefault(lhs, rhs) : (lhsIndex - rhsIndex);
	}

	/// <summary>
	/// Like the weapon order, but cloth is pulled ahead of the other categories, right after
	/// unidentified items.
	/// </summary>
	private static int sortInvenArmorCat(InvenItemForSort i)
	{
		TorchItemDef.ItemCategory cat = i.itemData.category;
		int sortIndex = (int)i.itemData.category;

		if(TorchItemDef.ItemData.IsUnidentified(cat)) {
			sortIndex -= 200;
		} else if(TorchItemDef.ItemData.IsCloth(cat)) {
			sortIndex -= 100;
		} else if(TorchItemDef.ItemData.IsJewel(cat)) {
			sortIndex += 100;
		} else if(TorchItemDef.ItemData.IsPotion(cat)) {
			sortIndex += 200;
		} else if(sortIndex > 9) {
			sortIndex += 300;
		}

		return sortIndex;
	}
	private static int sortInvenArmor(InvenItemForSort lhs, InvenItemForSort rhs)
	{
		int lhsIndex = sortInvenArmorCat(lhs);
		int rhsIndex = sortInvenArmorCat(rhs);

		return (lhsIndex == rhsIndex) ? sortInvenDefault(lhs, rhs) : (lhsIndex - rhsIndex);
	}

	/// <summary>
	/// Like the armor order, with accessories taking the place of cloth.
	/// </summary>
	private static int sortInvenAccessoryCat(InvenItemForSort i)
	{
		TorchItemDef.ItemCategory cat = i.itemData.category;
		int sortIndex = (int)i.itemData.category;

		if(TorchItemDef.ItemData.IsUnidentified(cat)) {
			sortIndex -= 200;
		} else if(TorchItemDef.ItemData.IsAccessory(cat)) {
			sortIndex -= 100;
		} else if(TorchItemDef.ItemData.IsJewel(cat)) {
			sortIndex += 100;
		} else if(TorchItemDef.ItemData.IsPotion(cat)) {
			sortIndex += 200;
		} else if(sortIndex > 9) {
			sortIndex += 300;
		}

		return sortIndex;
	}
	private static int sortInvenAccessory(InvenItemForSort lhs, InvenItemForSort rhs)
	{
		int lhsIndex = sortInvenAccessoryCat(lhs);
		int rhsIndex = sortInvenAccessoryCat(rhs);

		return (lhsIndex == rhsIndex) ? sortInvenDefault(lhs, rhs) : (lhsIndex - rhsIndex);
	}

	/// <summary>
	/// Puts unidentified items first, then jewels, then categories above 9, then potions, then the
	/// rest. The above-9 test runs before the potion test, so a potion category above 9 gets -200.
	/// </summary>
	private static int sortInvenETCCat(InvenItemForSort i)
	{
		TorchItemDef.ItemCategory cat = i.itemData.category;
		int sortIndex = (int)i.itemData.category;

		if(TorchItemDef.ItemData.IsUnidentified(cat)) {
			sortIndex -= 400;
		} else if(TorchItemDef.ItemData.IsJewel(cat)) {
			sortIndex -= 300;
		} else if(sortIndex > 9) {
			sortIndex -= 200;
		} else if(TorchItemDef.ItemData.IsPotion(cat)) {
			sortIndex -= 100;
		}

		return sortIndex;
	}
	private static int sortInvenETC(InvenItemForSort lhs, InvenItemForSort rhs)
	{
		int lhsIndex = sortInvenETCCat(lhs);
		int rhsIndex = sortInvenETCCat(rhs);

		return (lhsIndex == rhsIndex) ? sortInvenDefault(lhs, rhs) : (lhsIndex - rhsIndex);
	}

	/// <summary>
	/// Records each item's icon keyed by ItemInfo and each panel in current order, clears the
	/// panels, re-sorts, then gives panel i to the i-th item with its old icon. Panels keep their
	/// places and content moves. Two entries sharing one ItemInfo object would make Add throw.
	/// </summary>
	private void refreshSortedInven()
	{
		Dictionary<ItemInfo, Transform> transformMap = new Dictionary<ItemInfo, Transform>();
		List<InvenItemListItemContainer.InvenItemInfo> panelMap = new List<InvenItemListItemContainer.InvenItemInfo>();

		foreach(InvenItemForSort i in _sortedInven) {
			transformMap.Add(i.itemInfo, i.panel.Icon);
			panelMap.Add(i.panel);
			i.panel.Clear(false);
		}

		// The selection is cleared because every panel's content is about to change.
		clearInvenSelected();

		sortInvenWithType();

		for(int i = 0; i < _sortedInven.Count; ++i) {
			InvenItemForSort invenItem = _sortedInven[i];
			InvenItemListItemContainer.InvenItemInfo panel = panelMap[i];

			panel.Show(invenItem.itemInfo, invenItem.itemData, transformMap[invenItem.itemInfo]);
			invenItem.panel = panel;
		}
	}
}
