/*
 * Fetches evolve details for one item from the server, then fills and opens the evolve dialog from
 * outside the normal inventory flow. A coroutine sends the request while a spinner shows and
 * _inTransaction is set. The answer refreshes the shared static price_ratio_table, the from/to
 * item views, the material slots, the instant-purchase slots and the success-rate fields. It then
 * builds the dialog buttons. The button callbacks re-check gold, items or gems before starting
 * processEvolveItem, with a flag saying whether missing materials are bought with gems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia;
using obritia.Common;
using obritia.Game;
using obritia.Shop;
using UnityEngine;

public partial class InventoryController : BottomMenuController
{
	/// <summary>
	/// Must run through StartCoroutine, because it waits on the RPC coroutine. AutoReconnect is off
	/// for this request, yet a reconnected context still triggers a full inventory reload before
	/// the answer's own errorCode is checked.
	/// </summary>
	private IEnumerator StartEvolveUIFromOtherUi(ItemInfo itemInfo)
	{
		this._inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext context = new RPCContext();
		context.AutoReconnect = false;
		int instantNeedGem = 0;
		IEnumerator coroutine = Network.Instance.RPC_EvolveItemInfoReq(context, itemInfo.iid);
		yield return this.StartCoroutine(coroutine);
		TorchSpinner.Instance.ShowSpinner(false);
		this._inTransaction = false;
		if (ErrorDialog.CheckDefaultError(context._errorCode, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene), true, false))
		{
			yield break;
		}
		EvolveItemInfoAns ans = Network.Instance.Deserialize<EvolveItemInfoAns>(context._ans);
		// The table is static and refilled on every call, so clearing it first drops ratios for
		// item types the new answer no longer lists. Each entry is the original price per unit:
		// priceOri 1000 for a stack of 10 stores 100.0.
		InventoryController.price_ratio_table.Clear();
		foreach (ProductInfo i in ans.matPrices)
		{
			InventoryController.price_ratio_table[i.itemType] = (double)i.priceInfo.priceOri / (double)i.stackCount;
		}
		if (context._reconnected)
		{
			this.reloadInven(true, true);
		}
		if (ans.errorCode != 0u)
		{
			ErrorDialog.ShowCommonError((ErrorCode)ans.errorCode, null, null);
			yield break;
		}
		this._evolveDialogContent.Hide();
		this._evolveInstantMaterialContent.Hide();
		TorchStringTable stringTable = TorchStringTable.Instance;
		TorchItemDef.ItemData fromItemData = JDItemTable.GetItemData(itemInfo.itemType);
		TorchItemDef.ItemData toItemData = JDItemTable.GetItemData(ans.itemInfo.itemType);
		// Stops silently, leaving both dialogs hidden, when either item type has no table entry.
		if (fromItemData == null || toItemData == null)
		{
			yield break;
		}
		this._evolveFromItem.Show(fromItemData, itemInfo);
		this._evolveToItem.Show(toItemData, ans.itemInfo);
		this.fillEvolveDesc(stringTable, fromItemData, itemInfo, toItemData, ans.itemInfo, ans.beMaxGs, ans.upgradeOption, ans.fullEnchantMinVal, ans.fullEnchantMaxVal, ans.maxResultGs);
		int evolveNeededMaterialCount = 0;
		int evolveMatExistCount = 0;
		int evolveMatInsufficientCount = 0;
		using (List<ItemInfo>.Enumerator enumerator2 = ans.reqItemInfos.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				ItemInfo reqItemInfo = enumerator2.Current;
				int arrayIndex = evolveNeededMaterialCount;
				evolveNeededMaterialCount = arrayIndex + 1;
				this._evolveMaterials[arrayIndex].Show(reqItemInfo.itemType);
				this._evolveMaterials[arrayIndex].SetCount(JDGameData.GetItemCount(reqItemInfo.itemType), (int)reqItemInfo.stackCount, this._evolveMatSufficientColor, this._evolveMatInsufficientColor);
				// Item type 4300101 still takes a material slot but is never offered for gem
				// purchase, so it adds no gem cost and gets no instant slot.
				if (reqItemInfo.itemType != 4300101u)
				{
					// The instant slot index is the number of earlier materials minus those whose
					// call returned 0, so a zero result frees its slot for the next material. For
					// A returning 50, B returning 0 and C returning 20, A goes to slot 0, B to
					// slot 1 and C to 3-1-1 = 1, overwriting B.
					int instantResult = this.SetEnvolveInstantMaterialUI(evolveNeededMaterialCount - 1 - evolveMatInsufficientCount, reqItemInfo.itemType, Math.Max(0, (int)reqItemInfo.stackCount - JDGameData.GetItemCount(reqItemInfo.itemType)));
					if (instantResult == 0)
					{
						evolveMatInsufficientCount++;
					}
					instantNeedGem += instantResult;
				}
			}
		}
		// With three materials and one zero result, this gives 2. The loops below clear material
		// slots from 3 upward to 3, clear instant slots 3 to 3, and put the missing-gold cost in
		// instant slot 2.
		evolveMatExistCount = evolveNeededMaterialCount - evolveMatInsufficientCount;
		while (evolveNeededMaterialCount < 3)
		{
			this._evolveMaterials[evolveNeededMaterialCount].Clear();
			evolveNeededMaterialCount++;
		}
		int index = evolveMatExistCount + 1;
		while (index < 4)
		{
			this.SetEnvolveInstantMaterialUI(index, 0u, 0);
			index++;
		}
		instantNeedGem += this.SetEnvolveInstantMoneylUI(evolveMatExistCount, Math.Max(0, (int)(ans.needGold - JDGameData.Gold)));
		Transform question = this._evolveInstantMaterialContent.transform.FindChildWithHided("question");
		question.GetComponentInCache<SpriteText>(true).Text = TorchStringTable.Instance.GetString("modify_dialog_evolve_instant_content", true);
		this._evolveMaterials[3].Show(3200000u);
		this._evolveMaterials[4].Show(4610101u);
		this._evolveMaterialDescPanel.SetActive(false);
		// Sub-stone counts are reset before the refresh calls so that they start from zero for
		// this item. The special maximum is what the normal maximum leaves up to 100: a maximum of
		// 80 gives 20.
		this._evolveSuccessRateDefault = ans.successRate100;
		this._evolveSuccessRateMax = ans.maxSuccessRate100;
		this._evolveSuccessRateAdd = ans.subStoneSuccessRate100;
		this._evolveSuccessRateMaxSpecial = 100f - this._evolveSuccessRateMax;
		this._evolveSubUseCount = 0;
		this._evolveSubSpecialUseCount = 0;
		this.refreshEvolveSub();
		this.refreshEvolveSubSpecial();
		DialogBackground.ButtonInfo[] buttons = null;
		TorchItemDef.ItemData data = JDItemTable.GetItemData(itemInfo.itemType);
		int instanceDia = 0;
		// A jewel whose level step is 10 gets a fixed gem cost of 300. The evolve button then
		// shows that gem price instead of the gold price.
		if (ItemLevelStepTable.Instance.GetItemLevelStep(itemInfo.itemLevel) == 10u && data.IsJewel())
		{
			instanceDia = 300;
		}
		// Four layouts follow. A third instant button appears only when gems are needed, and in
		// the gold case only if the item is not an evolvable accessory. Its price adds instanceDia
		// to the material gems.
		if (instantNeedGem > 0 && !data.IsEvolveAbleAccessory() && instanceDia == 0)
		{
			DialogBackground.ButtonInfo[] choices = new DialogBackground.ButtonInfo[3];
			choices[0] = new DialogBackground.ButtonInfo(stringTable.GetString("close", true), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
			choices[1] = new DialogBackground.ButtonInfo(stringTable.GetString("inven_evolve", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GOLD, ans.needGold.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null);
			choices[2] = new DialogBackground.ButtonInfo(stringTable.GetString("modify_dialog_evolve_instant_button", true), "DIALOG_BACKGROUND_NO", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, instantNeedGem.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null);
			buttons = choices;
		}
		else if (instanceDia == 0)
		{
			DialogBackground.ButtonInfo[] choices = new DialogBackground.ButtonInfo[2];
			choices[0] = new DialogBackground.ButtonInfo(stringTable.GetString("close", true), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
			choices[1] = new DialogBackground.ButtonInfo(stringTable.GetString("inven_evolve", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GOLD, ans.needGold.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null);
			buttons = choices;
		}
		else if (instantNeedGem > 0)
		{
			DialogBackground.ButtonInfo[] choices = new DialogBackground.ButtonInfo[3];
			choices[0] = new DialogBackground.ButtonInfo(stringTable.GetString("close", true), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
			choices[1] = new DialogBackground.ButtonInfo(stringTable.GetString("inven_evolve", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, instanceDia.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null);
			choices[2] = new DialogBackground.ButtonInfo(stringTable.GetString("modify_dialog_evolve_instant_button", true), "DIALOG_BACKGROUND_NO", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, (instantNeedGem + instanceDia).ToString(), DialogBackground.InfoIconType.TYPE_NONE, null);
			buttons = choices;
		}
		else
		{
			DialogBackground.ButtonInfo[] choices = new DialogBackground.ButtonInfo[2];
			choices[0] = new DialogBackground.ButtonInfo(stringTable.GetString("close", true), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
			choices[1] = new DialogBackground.ButtonInfo(stringTable.GetString("inven_evolve", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, instanceDia.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null);
			buttons = choices;
		}
		this._evolveDialogContent.Show(buttons, delegate(DialogBackground db)
		{
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				// Gold and materials are checked again at press time, since they can change while
				// the dialog is open. A short item type 3100000 reports a different error code.
				if (ans.needGold > JDGameData.Gold)
				{
					ErrorDialog.ShowCommonError(ErrorCode.LHS_ERR_GOLD_NOT_ENOUGH, null, null);
					return;
				}
				int em = ans.reqItemInfos.Count;
				for (int emi = 0; emi < em; emi++)
				{
					ItemInfo need = ans.reqItemInfos[emi];
					if (JDGameData.GetItemCount(need.itemType) < (long)((ulong)need.stackCount))
					{
						ErrorDialog.ShowCommonError((need.itemType != 3100000u) ? ErrorCode.LHS_ERR_ITEM_NOT_ENOUGH : ErrorCode.LHS_ERR_ITEM_NOT_ENOUGH_ROUNDCNT, null, null);
						return;
					}
				}
				this._evolveDialogContent.Hide();
				// The last argument false starts the evolve without gem purchase, passing the
				// current sub-stone counts.
				this.StartCoroutine(this.processEvolveItem(itemInfo, this._evolveSubUseCount, this._evolveSubSpecialUseCount, false));
				return;
			}
			else if (db.Result.Equals("DIALOG_BACKGROUND_NO"))
			{
				foreach (ItemInfo need2 in ans.reqItemInfos)
				{
					// Only item type 4300101 blocks the instant path, because it was left out of
					// the gem purchase above.
					if (need2.itemType == 4300101u && (int)need2.stackCount > JDGameData.GetItemCount(need2.itemType))
					{
						ErrorDialog.ShowCommonError(ErrorCode.LHS_ERR_ITEM_NOT_ENOUGH, null, null);
						return;
					}
				}
				this._evolveInstantMaterialContent.Show(new DialogBackground.ButtonInfo[]
				{
					new DialogBackground.ButtonInfo(stringTable.GetString("cancel", true), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
					new DialogBackground.ButtonInfo(stringTable.GetString("modify_dialog_evolve_instant_button", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, (instantNeedGem + instanceDia).ToString(), DialogBackground.InfoIconType.TYPE_NONE, null)
				}, delegate(DialogBackground db2)
				{
					if (db2.Result.Equals("DIALOG_BACKGROUND_YES"))
					{
						// The gem total is checked against the held gems, for example 120 + 300 =
						// 420, before the evolve starts with purchase set to true.
						if (instantNeedGem + instanceDia > (long)((ulong)JDGameData.Gem))
						{
							ErrorDialog.ShowCommonError(ErrorCode.ERR_GEM_NOT_ENOUGH, null, null);
							return;
						}
						this._evolveDialogContent.Hide();
						this.StartCoroutine(this.processEvolveItem(itemInfo, this._evolveSubUseCount, this._evolveSubSpecialUseCount, true));
						this._evolveInstantMaterialContent.Hide();
						return;
					}
					else
					{
						this._evolveInstantMaterialContent.Hide();
					}
				}, false);
				return;
			}
			else
			{
				this._evolveDialogContent.Hide();
			}
		}, false);
		yield break;
	}

	/// <summary>
	/// Declared without values, so TAP_EQUIPMENT is 0 and TAP_DISCOUNT_TICKET is 1.
	/// </summary>
	private enum TapState
	{
		TAP_EQUIPMENT,
		TAP_DISCOUNT_TICKET
	}

	/// <summary>
	/// Values run from 0 for SORT_INVEN_ALL to 4 for SORT_INVEN_ETC, in declaration order.
	/// </summary>
	private enum SortInvenType
	{
		SORT_INVEN_ALL,
		SORT_INVEN_WEAPON,
		SORT_INVEN_ARMOR,
		SORT_INVEN_ACCESSORY,
		SORT_INVEN_ETC
	}

	/// <summary>
	/// Values are 0, 1 and 2 in declaration order; the first name is spelled noraml.
	/// </summary>
	private enum OPTION_CHANGE_TYPE
	{
		noraml,
		unique_option,
		set_upgrade
	}
}
