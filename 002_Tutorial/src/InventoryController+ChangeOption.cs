/*
 * Runs the item option-change and set-upgrade dialogs of the inventory screen. ChangeOptionUIInit
 * caches the dialog widgets into fields and binds the three tab buttons to handler methods by
 * name; every later method reads those fields, so it must run first. processChangeOptionInfo and
 * processChangeSetUpgradeOptionInfo ask the server for a preview and its costs, then open a dialog
 * with close, ticket and gem buttons. processChangeOption performs the change, updates the local
 * item and balances, and plays the result dialog. The RPC coroutines share _inTransaction and the
 * spinner, and cur_option_change_type and prev_option_change_type decide which tab layout ResetUI
 * draws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;
using obritia.Game;
using TorchItemDef;

public partial class InventoryController : BottomMenuController
{
	/// <summary>
	/// Looks up each widget under the exchange dialog and the result dialog with FindChildWithHided
	/// and keeps the components in fields. The methods below use these fields without null checks,
	/// so a renamed child object in the prefab surfaces later as a failure in those methods, not
	/// here.
	/// </summary>
	private void ChangeOptionUIInit(GameObject dialog, GameObject result_dialog)
	{
		option_change_ratio_text = dialog.transform.FindChildWithHided("RatioText").GetComponentInCache<SpriteText>();
		tip_text = dialog.transform.FindChildWithHided("Tip").GetComponentInCache<SpriteText>();
		tip_icon = dialog.transform.FindChildWithHided("TipIcon").GetComponentInCache<AtlasMappedSprite>();

		// 교환 화면 ===================================
		this._optionDialogContent = dialog.GetComponentInCache<DialogBackgroundHelper>();
		this._optionFromItem.GradeBackground = dialog.transform.FindChildWithHided("ItemFrom").GetComponent<MultiSimpleSprite>();
		this._optionFromItem.IconPlaceholder = dialog.transform.FindChildWithHided("IconPlaceholder");
		this._optionFromItem.ItemName = dialog.transform.FindChildWithHided("NameValue").GetComponentInCache<SpriteText>();
		this._optionFromItem.GSValue = dialog.transform.FindChildWithHided("GSValue").GetComponentInCache<SpriteText>();
		
		this._optionFromItem.EnchantValue = dialog.transform.FindChildWithHided("EnchantValue").GetComponentInCache<SpriteText>();
		this._optionFromItem.EnchantIcon = dialog.transform.FindChildWithHided("EnchantIcon").GetComponentInCache<AutoSimpleSprite>();
		// The array is sized exactly 3 to match the StoneSlot1..StoneSlot3 lookups below, so
		// adding a slot means changing both.
		this._optionFromItem.Slots = new AutoSimpleSprite[3];
		this._optionFromItem.Slots[0] = dialog.transform.FindChildWithHided("StoneSlot1").GetComponentInCache<AutoSimpleSprite>();
		this._optionFromItem.Slots[1] = dialog.transform.FindChildWithHided("StoneSlot2").GetComponentInCache<AutoSimpleSprite>();
		this._optionFromItem.Slots[2] = dialog.transform.FindChildWithHided("StoneSlot3").GetComponentInCache<AutoSimpleSprite>();
		
		this._optionToTitle = dialog.transform.FindChildWithHided("NextOptionTitle").GetComponentInCache<SpriteText>();
		this._optionNewNoti = dialog.transform.FindChildWithHided("NewIcon").gameObject;

		this._optionFromList = dialog.transform.FindChildWithHided("OptionListBefore").GetComponentInCache<UIScrollList>();
		this._optionToList = dialog.transform.FindChildWithHided("OptionListAfter").GetComponentInCache<UIScrollList>();

		// 결과 화면 ================================
		this._optionResultContent = result_dialog.GetComponentInCache<DialogBackgroundHelper>();
		this._optionResultFromList = result_dialog.transform.FindChildWithHided("OptionResultBefore").GetComponentInCache<UIScrollList>();
		this._optionResultToList = result_dialog.transform.FindChildWithHided("OptionResultAfter").GetComponentInCache<UIScrollList>();
		
		// The result lists get UpdateCamera and CalcSnapItem once here at setup. The preview lists
		// only get UpdateCamera, each time processChangeOptionInfo opens the dialog.
		this._optionResultFromList.UpdateCamera();
		this._optionResultFromList.CalcSnapItem();
		this._optionResultToList.UpdateCamera();
		this._optionResultToList.CalcSnapItem();
		
		
		//option 버튼들 초기화 ============================
		normal_option_tap = _optionDialogContent.transform.FindChildWithHided("normal_option_tap");
		ancient_option_tab = _optionDialogContent.transform.FindChildWithHided("ancient_option_tab");
		set_upgrade_tab = _optionDialogContent.transform.FindChildWithHided("set_upgrade_tab");
		
		// Tab labels come from string-table keys, so text changes belong in the table, not here.
		normal_option_tap.GetComponentInCache<TileButtonHandler>().Text = TorchStringTable.Instance.GetString("sub_tab_common_option");
		ancient_option_tab.GetComponentInCache<TileButtonHandler>().Text = TorchStringTable.Instance.GetString("sub_tab_unique_option");
		set_upgrade_tab.GetComponentInCache<TileButtonHandler>().Text = TorchStringTable.Instance.GetString("sub_tab_set_upgrade");
		
		// TileButtonHandler is given the target object plus a method name as a string, so renaming
		// a handler such as set_upgrade_tab_click breaks the tap without a compile error.
		normal_option_tap.GetComponentInCache<TileButtonHandler>().scriptWithMethodToInvoke = this;
		normal_option_tap.GetComponentInCache<TileButtonHandler>().methodToInvoke = "normal_option_tap_click";
		
		ancient_option_tab.GetComponentInCache<TileButtonHandler>().scriptWithMethodToInvoke = this;
		ancient_option_tab.GetComponentInCache<TileButtonHandler>().methodToInvoke = "ancient_option_tab_click";
		// disableMethodToInvoke names the handler for taps on the tab while it is disabled. The
		// normal tab sets none, so it has no disabled-tap handler.
		ancient_option_tab.GetComponentInCache<TileButtonHandler>().disableMethodToInvoke = "ancient_option_tab_click_disable";
		
		set_upgrade_tab.GetComponentInCache<TileButtonHandler>().scriptWithMethodToInvoke = this;
		set_upgrade_tab.GetComponentInCache<TileButtonHandler>().methodToInvoke = "set_upgrade_tab_click";
		set_upgrade_tab.GetComponentInCache<TileButtonHandler>().disableMethodToInvoke = "set_upgrade_tab_click_disable";

		left_option_title = dialog.transform.FindChildWithHided("CurrOptionTitle").GetComponentInCache<SpriteText>();
	}

	/// <summary>
	/// Coroutine that fetches the option-change preview for one item and opens the exchange dialog.
	/// The left list holds the item's current options, the right list holds the ranges returned in
	/// ans.options, and the buttons show ticket and gem prices taken from the same answer.
	/// </summary>
	private IEnumerator processChangeOptionInfo(ItemInfo itemInfo)
	{
		// The busy flag and spinner are cleared right after the RPC, before any error check, so
		// every exit path below leaves both reset.
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_ChangeItemOptionInfoReq(rpc, itemInfo.iid, false));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		// On OK, a nonzero user error code shows a common error and stops. Socket errors and
		// timeouts show dialogs whose callback moves to the character scene. Any other RPCError
		// value falls through to deserialization.
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0U)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.GameRpcNoReply, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		ChangeItemOptionInfoAns ans = Network.Instance.Deserialize<ChangeItemOptionInfoAns>(rpc._ans);
		// After a reconnect the inventory is reloaded and the item is fetched again by iid, so the
		// rest of the method uses the reloaded object. If the item no longer exists, the coroutine
		// stops without a message.
		if (rpc._reconnected)
		{
			this.reloadInven(true, true);
			itemInfo = PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
			if (itemInfo == null)
			{
				yield break;
			}
		}
		if (ans.errorCode != 0U)
		{
			ErrorDialog.ShowCommonError(ans.errorCode, null);
			yield break;
		}


		// The tab that loaded successfully is stored in prev_option_change_type.
		// processChangeSetUpgradeOptionInfo restores cur_option_change_type from it when its own
		// request fails.
		prev_option_change_type = cur_option_change_type;
		ResetUI();
		
		// ResetUI has already run by this point, so a missing item definition leaves the tab
		// layout updated but the dialog unopened.
		ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
		if (itemData == null)
		{
			yield break;
		}
		TorchStringTable st = TorchStringTable.Instance;
		
		_optionFromItem.Show(itemData, itemInfo);
		// Builds the right-hand title from two table strings. For an item with 4 options, the
		// count 4 is formatted into loading_item_option_f and appended after shop_gacha_option.
		_optionToTitle.Text = string.Format("{0} {1}", st.GetString("shop_gacha_option"), string.Format(st.GetString("loading_item_option_f"), itemInfo.options.Count));
		ItemDetailDialogController.DetailPanel.FillOptionList(this._optionItemPrefab, this._optionFromList, itemInfo.options, null, false, 0U, 0, true);
		ItemDetailDialogController.DetailPanel.FinishOptionList(this._optionFromList);
		ItemDetailDialogController.DetailPanel.FillOptionRangeList(this._optionItemPrefab, this._optionToList, ans.options);
		ItemDetailDialogController.DetailPanel.FinishOptionList(this._optionToList);
		this._optionDialogContent.gameObject.SetActive(true);
		// BACK closes. NO pays with tickets and shows "owned/needed" for item type 900035: owning
		// 2 with priceTicke 3 shows "2/3". YES pays with gems and shows priceGem.
		this._optionDialogContent.Show(new DialogBackground.ButtonInfo[]
		                               	{
		                               		new DialogBackground.ButtonInfo(st.GetString("close"), "DIALOG_BACKGROUND_BACK", true),
		                               		new DialogBackground.ButtonInfo(st.GetString("change"), "DIALOG_BACKGROUND_NO", true, 0f, DialogBackground.InfoIconType.TYPE_OPTION, string.Format("{0}/{1}", PridaRix.JDGameData.GetItemCount(900035U), ans.priceTicke), DialogBackground.InfoIconType.TYPE_NONE, null),
		                               		new DialogBackground.ButtonInfo(st.GetString("change"), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, ans.priceGem.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null)
		                               	}, delegate(DialogBackground db)
		                               	{
		                               		// Branches that return early skip the Hide at the end,
		                               		// so the exchange dialog stays open behind the error
		                               		// or confirm dialog. The close button, any other
		                               		// result, and a ticket purchase with enough tickets
		                               		// fall through and hide it.
		                               		string result = db.Result;
		                               		if (result.Equals("DIALOG_BACKGROUND_YES"))
		                               		{
		                               			// Checked against the local gem count; for example
		                               			// Gem 50 against priceGem 80 shows the
		                               			// not-enough-gem dialog and changes nothing.
		                               			bool notEnoughGems = PridaRix.JDGameData.Gem < ans.priceGem;
		                               		if (notEnoughGems)
		                               		{
		                               			ErrorDialog.ShowNotEnoughGem();
		                               			return;
		                               		}
		                               		else
		                               		{
		                               			// The gem change starts only after the second dialog
		                               			// returns YES. DEFAULT_CALLBACK runs first to handle
		                               			// the confirm dialog itself, and the result is read
		                               			// before that call.
		                               			this.confirmYesNo("inven_option", "inven_option_confirm_f", ans.priceGem, delegate(DialogBackground tdb)
		                               				{
		                               					string confirmResult = tdb.Result;
		                               					DialogBackground.DEFAULT_CALLBACK(tdb);
		                               				if (confirmResult.Equals("DIALOG_BACKGROUND_YES"))
		                               				{
		                               					this.startChangeOption(itemInfo, true);
		                               				}
		                               			});
		                               			return;
		                               		}
		                               	}
		                               		else
		                               		{
		                               			bool ticketChosen = result.Equals("DIALOG_BACKGROUND_NO");
		                               		if (ticketChosen)
		                               		{
		                               			// The count is compared as long, so priceTicke is
		                               			// widened before the comparison. With too few
		                               			// tickets the player is offered the utility tab of
		                               			// the shop instead.
		                               			bool notEnoughTickets = PridaRix.JDGameData.GetItemCount(900035U) < (long)ans.priceTicke;
		                               		if (notEnoughTickets)
		                               		{
		                               			this.confirmYesNo("notice", "option_change_more_ticket", 0U, delegate(DialogBackground tdb)
		                               				{
		                               					string shopResult = tdb.Result;
		                               					DialogBackground.DEFAULT_CALLBACK(tdb);
		                               				if (shopResult.Equals("DIALOG_BACKGROUND_YES"))
		                               				{
		                               					ShopController.ShowShop(ShopController.TabType.TYPE_UTIL, null);
		                               				}
		                               			});
		                               			return;
		                               		}
		                               		else
		                               		{
		                               			// The ticket path starts the change without a second
		                               			// confirmation, and the dialog is then hidden below.
		                               			this.startChangeOption(itemInfo, false);
		                               		}
		                               	}
		                               	}
		                               	this._optionDialogContent.Hide();
		                               	this._optionDialogContent.gameObject.SetActive(false);
		                               }, true);
		// UpdateCamera runs on both preview lists after Show, once the dialog object is active
		// again.
		_optionToList.UpdateCamera();
		_optionFromList.UpdateCamera();
	}


	/// <summary>
	/// Runs UiInit, then the tab-specific tip and title setup, then marks the active tab. The
	/// active tab gets scale 1.2 and local z -0.3, the others 1.0 and -0.2. A type not listed in
	/// either switch leaves the tabs as they were.
	/// </summary>
	private void ResetUI()
	{
		UiInit();
		
		switch (cur_option_change_type)
		{
			case OPTION_CHANGE_TYPE.noraml:
				NormalOptionUIReset();
				break;
			
			case OPTION_CHANGE_TYPE.set_upgrade:
				SetUpgradeUIReset();
				break;
			
			case OPTION_CHANGE_TYPE.unique_option:
				UniqueOptionUIReset();
				break;
		}

		switch (cur_option_change_type)
		{
			case OPTION_CHANGE_TYPE.noraml:
				normal_option_tap.localScale = new Vector3(1.2f, 1.2f, 1.2f);
				ancient_option_tab.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				set_upgrade_tab.localScale = new Vector3(1.0f, 1.0f, 1.0f);

				normal_option_tap.SetLocalZ(-0.3f);
				ancient_option_tab.SetLocalZ(-0.2f);
				set_upgrade_tab.SetLocalZ(-0.2f);
				break;
			
			case OPTION_CHANGE_TYPE.unique_option:
				normal_option_tap.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				ancient_option_tab.localScale = new Vector3(1.2f, 1.2f, 1.2f);
				set_upgrade_tab.localScale = new Vector3(1.0f, 1.0f, 1.0f);

				normal_option_tap.SetLocalZ(-0.2f);
				ancient_option_tab.SetLocalZ(-0.3f);
				set_upgrade_tab.SetLocalZ(-0.2f);
				break;
			
			case OPTION_CHANGE_TYPE.set_upgrade:
				normal_option_tap.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				ancient_option_tab.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				set_upgrade_tab.localScale = new Vector3(1.2f, 1.2f, 1.2f);

				normal_option_tap.SetLocalZ(-0.2f);
				ancient_option_tab.SetLocalZ(-0.2f);
				set_upgrade_tab.SetLocalZ(-0.3f);
				break;
		}
	}

	

	/// <summary>
	/// Shows the normal-option tip, centers the tip icon and text together inside TipBGC, and shows
	/// both list titles, which SetUpgradeUIReset hides.
	/// </summary>
	private void NormalOptionUIReset()
	{
		tip_text.gameObject.SetActive(true);
		tip_text.Text = TorchStringTable.Instance.GetString("inven_option_tip");
		UIUtility.AlignComponentsHorizontallyToCenter(new Transform[]
		{
		    this.tip_icon.transform,
		    this.tip_text.transform
		}, _optionDialogContent.transform.FindChildWithHided("TipBGC"), false, 0, null);
		
		this.left_option_title.gameObject.SetActive(true);
		this._optionToTitle.gameObject.SetActive(true);
		this.left_option_title.Text = TorchStringTable.Instance.GetString("inven_option_current");
	}

	
	/// <summary>
	/// Coroutine that performs the option change, paying with gems when useGem is true and with
	/// tickets otherwise. It plays the change effect, fills the before/after result lists, writes
	/// the server's new options and balance into local data, then shows and animates the result
	/// dialog.
	/// </summary>
	private IEnumerator processChangeOption(ItemInfo itemInfo, bool useGem)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_ChangeItemOptionReq(rpc, itemInfo.iid, useGem, false));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0U)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.GameRpcNoReply, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		ChangeItemOptionAns ans = Network.Instance.Deserialize<ChangeItemOptionAns>(rpc._ans);
		if (ans.errorCode != 0U)
		{
			ErrorDialog.ShowCommonError(ans.errorCode, null);
			yield break;
		}
		// The nested enumerator is stepped by hand and each yielded value is passed on, so the
		// effect runs inside this coroutine and the lists are filled only after it ends.
		IEnumerator proc = showItemChangeEffect("inven_option", itemInfo);
		while (proc.MoveNext())
		{
			yield return proc.Current;
		}
		
		// The left result list must be filled before the options are overwritten below, because
		// itemInfo.options still holds the old values here. The right list gets the new options
		// plus the old ones as a second argument.
		ItemDetailDialogController.DetailPanel.FillOptionList(this._optionItemPrefab, this._optionResultFromList, itemInfo.options, null, false, 0U, 0, true);
		ItemDetailDialogController.DetailPanel.FinishOptionList(this._optionResultFromList);
		ItemDetailDialogController.DetailPanel.FillOptionList(this._optionItemPrefab, this._optionResultToList, ans.itemInfo.options, itemInfo.options, false, 0U, 0, true);
		ItemDetailDialogController.DetailPanel.FinishOptionList(this._optionResultToList);
		// Every row of the after-list starts with its ContentRoot inactive. The per-row
		// BatchAnimationController components run at the end of this method.
		for(int k = 0 ; k < this._optionResultToList.Count;++k){
			ItemDetailListItemContainer row  = this._optionResultToList.GetItem(k) as ItemDetailListItemContainer;
			row.ContentRoot.SetActive(false);
		}
		// Unlike the preview coroutines, the reconnect reload happens only after the result lists
		// are built from the old item object.
		if (rpc._reconnected)
		{
			this.reloadInven(true, true);
			itemInfo = PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
			if (itemInfo == null)
			{
				yield break;
			}
		}
		// Clear and AddRange replace the contents of the existing list object, so any other holder
		// of that same list sees the new options too.
		itemInfo.options.Clear();
		itemInfo.options.AddRange(ans.itemInfo.options);
		if (this._selectedInvenPanel != null)
		{
			this._selectedInvenPanel.Refresh();
		}
		// The server's useGem flag, not the local argument, decides which balance is overwritten:
		// gems plus the top-menu stats, or the stored count of item type 900035 set to restTicket.
		if (ans.useGem)
		{
			PridaRix.JDGameData.Gem = ans.restGem;
			TopMenuController.UpdateStat(false);
		}
		else
		{
			PridaRix.JDGameData.SetItemCount(900035U, ans.restTicket);
		}
		// Stats are recalculated only when the changed item is equipped (IST_Wield).
		if (itemInfo.status == ItemStatus.IST_Wield)
		{
			PridaRix.JDGameData.RecalculateAllStats();
			updateInvenStat();
		}
		// Closing the result dialog stops its batch animation, hides it, and calls
		// onButtonOptionImpl(true).
		this._optionResultContent.Show(delegate(DialogBackground db)
		                               {
			BatchAnimationController component = db.GetComponent<BatchAnimationController>();
			if (component != null)
			{
				component.BatchStop();
			}
			this._optionResultContent.Hide();
			onButtonOptionImpl(true);
		}, true);
		// UpdateCamera runs on the result lists after Show, as for the preview lists.
		this._optionResultFromList.UpdateCamera();
		this._optionResultToList.UpdateCamera();
		// The dialog animation is awaited first, then each row's animation in order, so rows play
		// one after another, not together.
		BatchAnimationController resultAnim = this._optionResultContent.DB.GetComponent<BatchAnimationController>();
		if (resultAnim != null)
		{
			yield return StartCoroutine(resultAnim.ProcessBatchPlay(0f));
		}
		for (int i = 0; i < this._optionResultToList.Count; i++)
		{
			BatchAnimationController component2 = this._optionResultToList.GetItem(i).gameObject.GetComponent<BatchAnimationController>();
			if (component2 != null)
			{
				yield return StartCoroutine(component2.ProcessBatchPlay(0f));
			}
		}
	}
	
	/// <summary>
	/// Hides both list titles and shows the set-upgrade tip, centered with its icon inside TipBGC
	/// like the normal tab.
	/// </summary>
	private void SetUpgradeUIReset()
	{
		this.left_option_title.gameObject.SetActive(false);
		this._optionToTitle.gameObject.SetActive(false);
		
		tip_text.gameObject.SetActive(true);
		tip_text.Text = TorchStringTable.Instance.GetString("set_upgrade_tip");
		UIUtility.AlignComponentsHorizontallyToCenter(new Transform[]
		{
		    this.tip_icon.transform,
		    this.tip_text.transform
		}, _optionDialogContent.transform.FindChildWithHided("TipBGC"), false, 0, null);
	}
	


	/// <summary>
	/// Coroutine for the set-upgrade tab. It fetches the upgrade preview for the item, shows the
	/// current and upgraded set options, the success rate and both items, and offers ticket or gem
	/// payment that leads to processSetUpgrade.
	/// </summary>
	private IEnumerator processChangeSetUpgradeOptionInfo(ItemInfo itemInfo)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_SetUpgradeInfoReq(rpc, itemInfo.iid));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0U)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.GameRpcNoReply, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		SetUpgradeInfoAns ans = Network.Instance.Deserialize<SetUpgradeInfoAns>(rpc._ans);
		if (rpc._reconnected)
		{
			this.reloadInven(true, true);
			itemInfo = PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
			if (itemInfo == null)
			{
				yield break;
			}
		}
		// On a server error the selected tab reverts to the last one that loaded successfully,
		// which set_upgrade_tab_click did not update.
		if (ans.errorCode != 0U)
		{
			ErrorDialog.ShowCommonError(ans.errorCode, null);
			cur_option_change_type = prev_option_change_type;
			yield break;
		}
		
		prev_option_change_type = cur_option_change_type;
		ResetUI();
		
		ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
		if (itemData == null)
		{
			yield break;
		}
		TorchStringTable st = TorchStringTable.Instance;


		// The left list comes from local set data keyed by the item's setId. The right list and
		// the right-hand item come from the server's setItemInfo and itemInfo.
		SetItemInfo setItemInfo = PridaRix.JDGameData.GetSetItemInfo(itemData.setId);
		
		ItemData rightData = null;
		rightData = PridaRix.JDItemTable.GetItemData(ans.itemInfo.itemType);

		// Both lists are cleared first because they may still hold rows from the other tab.
		this._optionFromList.ClearList(true);
		ItemDetailDialogController.DetailPanel.FillSetOptionList(this._optionItemPrefab, this._optionFromList, setItemInfo, true);
		ItemDetailDialogController.DetailPanel.FinishOptionList(this._optionFromList);

		this._optionToList.ClearList(true);
		ItemDetailDialogController.DetailPanel.FillSetOptionList(this._optionItemPrefab, this._optionToList, ans.setItemInfo, true);
		
		ItemDetailDialogController.DetailPanel.FinishOptionList(this._optionResultToList);
		ItemDetailDialogController.DetailPanel.FinishOptionList(this._optionToList);
		
		// {0:0} rounds to whole numbers: successRate 30 with bonus 5 shows "30% + 5%". With a
		// bonus of 0 it shows only "30%".
		if (ans.successRateBonus != 0)
		{
			option_change_ratio_text.Text = string.Format("{0:0}% + {1:0}%", ans.successRate, ans.successRateBonus);
		}
		else
		{
			option_change_ratio_text.Text = string.Format("{0:0}%", ans.successRate);
		}
		
		ItemData leftData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
		
		
		// Both item views get the original itemInfo; only the ItemData differs between them (left
		// from the current type, right from the upgraded type).
		this.set_from_item.Show(leftData, itemInfo);
		this.set_to_item.Show(rightData, itemInfo);
		
		
		
		this._optionDialogContent.gameObject.SetActive(true);
		// Same three-button layout as the option dialog, but the ticket count is that of item type
		// 4400101 against needTicket, and gems are checked against needGem.
		this._optionDialogContent.Show(new DialogBackground.ButtonInfo[]
		                               {
		                               		new DialogBackground.ButtonInfo(st.GetString("close"), "DIALOG_BACKGROUND_BACK", true),
		                               		new DialogBackground.ButtonInfo(st.GetString("change"), "DIALOG_BACKGROUND_NO", true, 0f, DialogBackground.InfoIconType.TYPE_SET_UPGRADE, string.Format("{0}/{1}", PridaRix.JDGameData.GetItemCount(4400101U), ans.needTicket), DialogBackground.InfoIconType.TYPE_NONE, null),
		                               		new DialogBackground.ButtonInfo(st.GetString("change"), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, ans.needGem.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null)
		                               	}, delegate(DialogBackground db)
		                               		{
		                               			// Unlike the option dialog, the ticket path also
		                               			// asks for confirmation. Because that branch does
		                               			// not return, the main dialog is hidden while the
		                               			// confirm dialog is still open. A NO there calls
		                               			// onButtonOptionImpl(true) instead of starting the
		                               			// upgrade.
		                               			string result = db.Result;
		                               			if (result.Equals("DIALOG_BACKGROUND_YES"))
		                               			{
		                               				bool notEnoughGems = PridaRix.JDGameData.Gem < ans.needGem;
		                               				if (notEnoughGems)
		                               				{
		                               					ErrorDialog.ShowNotEnoughGem();
		                               					return;
		                               				}
		                               				else
		                               				{
		                               					// The gem upgrade starts only after the confirm
		                               					// dialog returns YES, and DEFAULT_CALLBACK runs
		                               					// first to handle the confirm dialog itself.
		                               					this.confirmYesNo("sub_tab_set_upgrade", "set_upgrade_confirm_sol", ans.needGem, delegate(DialogBackground tdb)
		                                   								{
		                               							string confirmResult = tdb.Result;
		                               							DialogBackground.DEFAULT_CALLBACK(tdb);
		                               							if (confirmResult.Equals("DIALOG_BACKGROUND_YES"))
		                               							{
		                               								StartCoroutine(this.processSetUpgrade(itemInfo, true));
		                               							}
		                               						});
		                               					return;
		                               				}
		                               			}
		                               			else
		                               			{
		                               				bool ticketChosen = result.Equals("DIALOG_BACKGROUND_NO");
		                               				if (ticketChosen)
		                               				{
		                               					// The count is widened to long before the
		                               					// comparison. With too few tickets the player is
		                               					// offered the event tab of the shop, not the utility
		                               					// tab used by option change.
		                               					bool notEnoughTickets = PridaRix.JDGameData.GetItemCount(4400101U) < (long)ans.needTicket;
		                               					if (notEnoughTickets)
		                               					{
		                               						this.confirmYesNo("sub_tab_set_upgrade", "set_upgrade_more_ticket", 0U, delegate(DialogBackground tdb)
		                               				{
		                               							string shopResult = tdb.Result;
		                               							DialogBackground.DEFAULT_CALLBACK(tdb);
		                               							if (shopResult.Equals("DIALOG_BACKGROUND_YES"))
		                               							{
		                               								ShopController.ShowShop(ShopController.TabType.TYPE_EVENT, null);
		                               							}
		                               						});
		                               						return;
		                               					}
		                               					else
		                               					{
			                               					this.confirmYesNo("sub_tab_set_upgrade", "set_upgrade_confirm_ticket", 0U, delegate(DialogBackground tdb)
			                                   								{
			                               							string confirmResult = tdb.Result;
			                               							DialogBackground.DEFAULT_CALLBACK(tdb);
			                               							if (confirmResult.Equals("DIALOG_BACKGROUND_YES"))
			                               							{
			                               								StartCoroutine(this.processSetUpgrade(itemInfo, false));
			                               							}
			                               							else
			                               							{
			                               								onButtonOptionImpl(true);
			                               							}
			                               						});
		                               					}
		                               			}
		                               		}
		                               		this._optionDialogContent.Hide();
		                               		this._optionDialogContent.gameObject.SetActive(false);
		                               	}, true);
	}

	/// <summary>
	/// Taps on the already active tab are ignored. Otherwise the type switches and
	/// onButtonOptionImpl(true) runs. prev_option_change_type is left as it was so a failed preview
	/// can revert the choice.
	/// </summary>
	private void set_upgrade_tab_click()
	{
		if (cur_option_change_type == OPTION_CHANGE_TYPE.set_upgrade)
			return;
		
		cur_option_change_type = OPTION_CHANGE_TYPE.set_upgrade;
		onButtonOptionImpl(true);
	}

	/// <summary>
	/// Handles taps on the disabled set-upgrade tab. If the selected item has data with subGrade 3
	/// or more it returns silently; otherwise it shows the set_upgrade_fail_message notice.
	/// </summary>
	private void set_upgrade_tab_click_disable()
	{
		if (_selectedInvenPanel.ItemData != null && _selectedInvenPanel.ItemData.subGrade >= 3)
			return;
		
		DialogBackground.ShowOKDialog("notice", "set_upgrade_fail_message");
	}
}
