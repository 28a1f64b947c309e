/*
 * Runs store purchases and in-game purchases through one persistent singleton, then applies the
 * server's answer to local game data and shows the results. Purchase and Restore record the
 * current product and a completion callback. Store results arrive in onIAPComplete, while in-game
 * products go straight to processBuyProduct. onIAPComplete turns a store receipt into a
 * transaction for processBuyProduct. That coroutine sends one buy request at a time, finishes the
 * store transaction, updates items, subscriptions and VIP level, plays gacha presentation and
 * calls the callback. _currProduct, _callback and _inRestore are shared between these steps, so
 * one flow is expected at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia.Common;
using obritia.Shop;

public class PurchaseManager : MonoBehaviour
{
	/// <summary>
	/// True while a restore is under way; onPrepare uses it to choose restore over purchase, and
	/// onIAPComplete clears it.
	/// </summary>
	private bool _inRestore = false;
	/// <summary>
	/// Makes processBuyProduct exit at once if another buy request is still pending, so two
	/// requests are never sent together.
	/// </summary>
	private bool _inTransaction = false;


	/// <summary>
	/// Searched by GetProductInfoByProductId; replaced wholesale by SetProductList.
	/// </summary>
	List<ProductInfo> _productList = new List<ProductInfo>();
	/// <summary>
	/// Product of the flow in progress; null during a restore until onIAPComplete looks it up from
	/// the receipt's pid.
	/// </summary>
	ProductInfo _currProduct = null;

	/// <summary>
	/// promoted is true when the purchase raised the VIP level.
	/// </summary>
	public delegate void OnPurchaseCompleted(ProductInfo product, bool promoted);
	OnPurchaseCompleted _callback = null;

	private static PurchaseManager _instance = null;
	/// <summary>
	/// Returns the cached instance, else one found in the scene, else creates a new object named
	/// PurchaseManager and searches again to pick up its component.
	/// </summary>
	public static PurchaseManager Instance
	{
		get{
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(PurchaseManager)) as PurchaseManager;
				if (_instance == null) 
				{
					GameObject container = new GameObject();
					container.AddComponent<PurchaseManager>();
					container.name = "PurchaseManager";
					_instance = FindObjectOfType(typeof(PurchaseManager)) as PurchaseManager;
				}
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Clearing the cache makes the next Instance access create a fresh object.
	/// </summary>
	public static void DestroyInstance()
	{
		if (null != _instance) {
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}

	/// <summary>
	/// Overwrites any cached instance without a duplicate check and keeps the object across scene
	/// loads.
	/// </summary>
	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(transform.gameObject);
		DontDestroyOnLoad (this);
	}

	/// <summary>
	/// Stores the caller's list by reference, so later changes to that list are seen by lookups
	/// here.
	/// </summary>
	public void SetProductList(List<ProductInfo> productList)
	{
                _productList = productList;

                foreach (ProductInfo p in _productList)
                {
                    if (p.productCode.Contains("less"))
                    {
                    }
                }
	}

	/// <summary>
	/// Returns whether a restore was started, not its outcome; results arrive later in
	/// onIAPComplete. Each failure resets all flow state so a later call starts clean.
	/// </summary>
	public bool Restore(OnPurchaseCompleted callback)
	{
		Debug.Log ("restore called");
		// No single product is known for a restore; onIAPComplete fills it in from the pid.
		_currProduct = null;
		_callback = callback;
		_inRestore = true;

		if(!Hive.Instance.IsMarketInited())
		{
			Debug.Log("restore - market not inited");
			_callback = null;
			_currProduct = null;
			_inRestore = false;
			return false;
		}

		if(!Hive.Instance.Restore(onIAPComplete))
		{
			_callback = null;
			_currProduct = null;
			_inRestore = false;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns true once a purchase has started, not when it completes; the outcome reaches
	/// callback. Products whose flags contain "C" go through the store, any other is bought
	/// directly from the server.
	/// </summary>
	public bool Purchase(ProductInfo product, OnPurchaseCompleted callback, TorchItemDef.ItemCategory selectedparts = TorchItemDef.ItemCategory.None, uint discountTicket = 0)
	{
		Debug.Log ("purchase called");
		if(product == null)
		{
			Debug.Log("Purchase: product is null");
			return false;
		}
	
		_currProduct = product;
		_callback = callback;
		_inRestore = false;

		if (_currProduct.flags.Contains ("C"))
		{
			TorchSpinner.Instance.ShowSpinner (true);
			if (!Hive.Instance.Purchase (_currProduct.iapPriceInfo.iapId, _currProduct.productCode, onIAPComplete))
			{
				TorchSpinner.Instance.ShowSpinner (false);
				_callback = null;
				_currProduct = null;
				return false;
			}
		}
		else
		{
			// Only gacha ticket items pass their item type, which later makes processBuyProduct
			// play the gacha presentation; others pass 0 and skip it.
			var itemData = JDItemTable.GetItemData (_currProduct.itemType);
			if (itemData != null && itemData.IsGachaTicket ())
			{
				StartCoroutine (processBuyProduct (_currProduct.productCode, _currProduct.itemType, null, selectedparts, discountTicket));
			}
			else
			{
				StartCoroutine (processBuyProduct (_currProduct.productCode, 0, null, selectedparts, discountTicket));
			}
		}
		return true;
	}

	/// <summary>
	/// Reports an error with the product's localized name, otherwise starts the restore or store
	/// purchase recorded earlier by Restore or Purchase.
	/// </summary>
	void onPrepare(C2SModule.Error error)
	{
            TorchSpinner.Instance.ShowSpinner(false);

            if (error != null)
            {
                string productName = string.Empty;
                if (null != _currProduct)
                {
                    string str_code = string.Format("product_{0}", _currProduct.productCode);
                    productName = TorchStringTable.Instance.GetString(str_code);
                }

                DialogBackground.ShowOKDialog("notice", "hive_iap_error", new object[] { productName, error.code.ToString(), error.message });

			return;
		}

		if(_inRestore)
		{
			if(!Hive.Instance.Restore(onIAPComplete))
			{
				Debug.Log("restore failed");
				_callback = null;
				_currProduct = null;
				_inRestore = false;
				return;
			}
		}
		else
		{
			if(_currProduct != null && _currProduct.iapPriceInfo != null)
			{
			// Convert to Product ID using pid in the Item array for IAPInfo Lebi.
			if(Hive.Instance.UseLebi)
			{
				// Guest accounts are refused this payment path; the flow is dropped after the
				// notice.
				if(Hive.Instance.GuestLogin)
				{
				    DialogBackground.ShowOKDialog("notice", "lebi_need_hive_login");
					_callback = null;
					_currProduct = null;
					return;
				}
				else
				{
					// The mapped pid is written into the product itself, so it persists and later
					// lookups by store id must use the mapped value.
					if(Hive.Instance.lebiPidMap.ContainsKey(_currProduct.iapPriceInfo.iapId) == true)
					{
						string pid_str = Hive.Instance.lebiPidMap[_currProduct.iapPriceInfo.iapId] as string;
                        _currProduct.iapPriceInfo.iapId = pid_str;
					}
				}
			}
			
					TorchSpinner.Instance.ShowSpinner (true);
				if (!Hive.Instance.Purchase (_currProduct.iapPriceInfo.iapId, _currProduct.productCode, onIAPComplete))
				{
					TorchSpinner.Instance.ShowSpinner (false);
					_callback = null;
					_currProduct = null;
					return;
				}
			}
			else
			{
				Debug.LogError("purchase manager - curr product not found");
			}
		}
	}

	/// <summary>
	/// Receives each store purchase or restore result; the restore flag and spinner are reset
	/// first, whatever the outcome.
	/// </summary>
	void onIAPComplete(C2SModule.Parameter arg, C2SModule.Error error)
	{
		_inRestore = false;
		TorchSpinner.Instance.ShowSpinner (false);

		string pid = string.Empty;
		if(arg != null && arg.ContainsKey("pid"))
		{
			pid = arg["pid"] as string;
			// In a restore the product is looked up by store id; it stays null if the pid matches
			// no listed product.
			if(_currProduct == null)
			{
				_currProduct = GetProductInfoByProductId(pid);
			}
		}

		if(error != null)
		{
			// A user cancel shows nothing; a pending operation asks the user to restore; any other
			// error shows its code and message.
			if(error.code != C2SModule.Error.Code.CancelOperation)
			{
				string productName = string.Empty;
				if(null != _currProduct)
				{
					string str_code = string.Format("product_{0}", _currProduct.productCode);
					productName = TorchStringTable.Instance.GetString(str_code);
				}

				if(error.code == C2SModule.Error.Code.OperationPending)
				{
					DialogBackground.ShowOKDialog("notice", "hive_iap_error_need_restore");
				}
				else
				{
					DialogBackground.ShowOKDialog("notice", "hive_iap_error", new object[]{productName, error.code.ToString(), error.message});
				}
			}
			return;
		}
		
		if(arg == null)
		{
			return;
		}
		
		// Carries the pid, the raw receipt JSON and its signature to the server for verification.
		Network.IAPTransaction tr = new Network.IAPTransaction();
		tr.productId = arg["pid"] as string;

		Dictionary<string, object> receipt = arg["receipt"] as Dictionary<string, object>;
		tr.originalJson = receipt["GOOGLEPLAY_RECEIPT"] as string;
		tr.signature = receipt["GOOGLEPLAY_SIGNATURE"] as string;

		// The order id is read from inside the receipt JSON and stays unset if that JSON has no
		// orderId.
		Dictionary<string, object> prettyPrintResponse = MiniJSON.Json.Deserialize(tr.originalJson) as Dictionary<string, object>;
		if( prettyPrintResponse != null && true == prettyPrintResponse.ContainsKey("orderId"))
			tr.orderId = prettyPrintResponse["orderId"] as string;
		
		// Uses the transaction form of the request; gacha type 0 skips the gacha presentation.
		StartCoroutine(processBuyProduct (string.Empty, 0, tr));
	}

	/// <summary>
	/// The 2.4 second wait happens only if the effect could be created; otherwise the dialog hides
	/// at once.
	/// </summary>
	private IEnumerator showItemChangeEffect(string titleKey, TorchItemDef.ItemData itemData)
	{
		var ircd = ItemReceiveDialogController.ShowItemReceiveForIdentify(titleKey, itemData);
		var identifyEffect = TopMenuController.InstantiateEffect(TopMenuController.UIEffectType.TYPE_IDENTIFY);
		if (null != identifyEffect) 
		{
			identifyEffect.parent = ircd.transform;
			identifyEffect.localPosition = Vector3.forward * -100;
			identifyEffect.localRotation = Quaternion.identity;
			identifyEffect.localScale = Vector3.one * 100;
			yield return new WaitForSeconds(2.4f);
		}
		ircd.Hide();
	}

    /// <summary>
    /// Steps run in order: reentry guard, wait for pause/resume, server request, error checks,
    /// store finish, data updates, presentation, callback, VIP and experience effects.
    /// </summary>
    private IEnumerator processBuyProduct(string productCode, uint gachaItemType = 0, Network.IAPTransaction tr = null, TorchItemDef.ItemCategory gachaSelectParts = TorchItemDef.ItemCategory.None, uint discountTicket = 0)
    {
        if(_inTransaction == true)
        {
            Debug.Log("already in buy product");
            yield break;
        }
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);
        // Each frame the spinner is shown again if something else hid it while waiting.
        while (Hive.Instance.InPauseResume == true)
        {
            yield return null;
            if (TorchSpinner.Instance.IsSpinnerOn() == false)
            {
                TorchSpinner.Instance.ShowSpinner(true);
            }
        }
		RPCContext rpc = new RPCContext ();
		// Common processing for in-game purchases following the trasaction log processing.
		if(tr != null)
		{
			yield return StartCoroutine (Network.Instance.RPC_ProductBuyReq (rpc, tr, gachaSelectParts, discountTicket));
		}
		else
		{        	
			yield return StartCoroutine (Network.Instance.RPC_ProductBuyReq (rpc, productCode, gachaSelectParts, discountTicket));
		}
        // The guard is released before the answer is checked, so the error exits below do not
        // block later purchases.
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

		// An OK result with a nonzero user error code still stops here and shows that code.
		switch (rpc._errorCode) 
		{
			case RPCContext.RPCError.OK:
				if (0 != rpc._userErrorCode)
				{
					ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
					yield break;
				}
				break;
			case RPCContext.RPCError.SOCKET_ERROR:
				ErrorDialog.ShowConnectionFailed(null);
				yield break;
			case RPCContext.RPCError.TIMEOUT:
				// The timeout dialog's callback moves to the character scene.
				ErrorDialog.ShowCommonError((ErrorCode)ErrorCode.NotConnectableServer, SceneManager.Instance.moveToCharScene);
				yield break;
		}

		var ans = Network.Instance.Deserialize<ProductBuyAns> (rpc._ans);
		if (ans.errorCode != ErrorCode.OK)
		{
			// Already completed receipt verification  -- completion of the last one mechanism by tracking transaction log 
			if(ans.errorCode == ErrorCode.LAST_RECIEPT)
			{
				// The server already accepted this receipt, so the store transaction is still
				// finished and nothing is granted again.
				if(tr != null)
				{
					if(Hive.Instance.Finish(tr.productId) == false)	
					{
						Debug.LogError("[ProductBuy] already finished receipt -> finish failed!! " + tr.productId);
					}
					Debug.Log("[ProductBuy] already finished receipt. " + tr.productId);
				}
				yield break;
			}
			
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		if(tr != null)
		{
			// Finish runs only after the server accepted the receipt; a failed Finish is only
			// logged and the grant still proceeds.
			if(Hive.Instance.Finish(tr.productId) == false)	
			{
				Debug.LogError(string.Format("[ProductBuy] finish transaction failed!!. productId = {0}", tr.productId));
			}
			else
			{
				Debug.Log(string.Format("[ProductBuy] finish transaction. productId = {0}", tr.productId));
			}
			var iapInfo = Hive.Instance.GetMarketProductInfo(tr.productId);
			// Sales tracking needs the store's currency and amount; with no store info for the id
			// it is skipped.
			if(null != iapInfo)
			{
				Partytrack.sendPayment(tr.productId, 1, iapInfo.currencyCode, iapInfo.amount);
				// In order to decide clearly paid whether to refund receipt, I have sent to the server to obtain the Tracking Number. November 15, 2015 For validation of the underlying code, but thereafter Tracking Number(Purchase ID) was processed so that in the app.
				// But existing code to inquire Tracking Number the store side should remain as be.
				Hive.Instance.MATPurchaseCompleted(tr.productId, (float)iapInfo.amount, iapInfo.currencyCode, ans.orderId);
				Debug.Log(string.Format("[ProductBuy][PartyTrack] {0}/{1}/{2}/{3}", tr.productId, iapInfo.currencyCode, iapInfo.amount, ans.orderId));
			}
		}

		if(ans.dcTicketInfo != null && ans.dcTicketInfo.itemType != 0)
		{
			JDGameData.UpdateSelCharItem (ans.dcTicketInfo);
		}

 		foreach (var item in ans.items) 
		{
			JDGameData.AddSelCharItem (item);
		}

		foreach (var setItemInfo in ans.setItemInfos) 
		{
			JDGameData.SetSetItemInfo (setItemInfo);
		}

		// A zero end time leaves the subscription date unchanged.
		if (ans.monthSolEndTime > 0) 
		{
			JDGameData.MonthSolEndDateTime = TimeUtil.ToDateTimeLocal(ans.monthSolEndTime);
			RalraTialageController.UpdateNotify ();
		}

		if (ans.monthSolPlusEndTime > 0) 
		{
			JDGameData.MonthSolPlusEndDateTime = TimeUtil.ToDateTimeLocal(ans.monthSolPlusEndTime);
			RalraTialageController.UpdateNotify ();
		}

		var lastVIPLevel = JDGameData.VIPLevel;
		// VIP level only rises: from 2 with bonuses 3 and 5 it becomes 5, and promoted is true.
		foreach (var vipBonus in ans.vipBonus)
		{
			JDGameData.VIPLevel = (uint)Mathf.Max((int)JDGameData.VIPLevel, (int)vipBonus.vipLevel);
		}
		bool promoted = JDGameData.VIPLevel > lastVIPLevel;

		// Each positive max updates the max count of that fixed item type when the character owns
		// it; zero leaves it as is.
		if (0 < ans.identifyMax) 
		{
			var itemInfo = JDGameData.GetSelCharItem(900010);
			if(null != itemInfo) 
			{
				itemInfo.maxCount = ans.identifyMax;
			}
		}
		if (0 < ans.resurrectMax)
		{
			var itemInfo = JDGameData.GetSelCharItem(900009);
			if(null != itemInfo) 
			{
				itemInfo.maxCount = ans.resurrectMax;
			}
		}
		if (0 < ans.energyMax)
		{
			var itemInfo = JDGameData.GetSelCharItem(900007);
			if(null != itemInfo) 
			{
				itemInfo.maxCount = ans.energyMax;
			}
		}

        bool isGacha = gachaItemType > 0;

		// Runs only for in-game gacha ticket purchases: store purchases arrive with type 0, and
		// products with store price info are excluded.
		if (isGacha == true && _currProduct != null && _currProduct.iapPriceInfo == null)//Not IAP for item purchase (Point reception)
		{
			var gachaItemData = JDItemTable.GetItemData (gachaItemType);

			bool simpleEffect = true;
			bool gachaSelect = false;
			// Choosing weapon, cloth or accessory parts always uses the gacha box animation.
			if (TorchItemDef.ItemData.IsWeapon(gachaSelectParts) ||
			    TorchItemDef.ItemData.IsCloth(gachaSelectParts) ||
			    TorchItemDef.ItemData.IsAccessory(gachaSelectParts)) {
				gachaSelect = true;
				simpleEffect = false;
			}

			// Otherwise the simple effect stays only if every reward is a wing, a seal, or has no
			// item data; rewards wing and seal keep it, wing plus a sword switch to the box.
			if(false == gachaSelect) {
				foreach(var it in _currProduct.gachaRewardItems)
				{
					var widata = JDItemTable.GetItemData(it);
					if(widata != null && false == widata.IsWing()
					   && false == widata.IsSeal()) {
						simpleEffect = false;
						break;
					}
				}
			}

			if (simpleEffect) {
				//Item Identification seal special direction
				var e = showItemChangeEffect(string.Format("product_{0}", _currProduct.productCode), gachaItemData);
				// The inner enumerator is stepped by hand and each yielded value passed on, so its
				// wait is honored within this coroutine.
				while(e.MoveNext()) {
					yield return e.Current;
				}
			}
			else
			{
            var path = TorchItemManager.GetGachaBoxPrefabPath (gachaItemData, gachaSelectParts);
            // The asset name is the last path segment, so a/b/Box01 gives Box01.
            var parts = path.Split ('/');
            var assetName = parts [parts.Length - 1];
            yield return StartCoroutine (AssetBundleManager.Instance.processLoadAssetBundleByAssetName (assetName));

            GameObject gachaBoxPrefab = AssetBundleManager.Instance.getGameObject(assetName);
            if(null != gachaBoxPrefab)
            {
                Transform gachaBoxInst = Instantiate(gachaBoxPrefab.transform, Vector3.zero, Quaternion.identity) as Transform;
                GachaAnimController gachaController = gachaBoxInst.GetComponent<GachaAnimController>();
                if(null != gachaController)
                {
                    // The epic variant plays if any granted item has grade EPIC or higher.
                    bool epic = false;
                    foreach(var item in ans.items)
                        {
                        var itType = item.itemType;
                        var itemData = JDItemTable.GetItemData (itType);
                        if ((int)itemData.grade >= (int)TorchItemDef.ItemData.Grade.EPIC) 
                            {
                            epic = true;
                            break;
                        }
                    }

                    StartCoroutine(gachaController.ShowEffect(epic));
                    // Waits until the animation reports it has stopped before unloading the bundle
                    // and showing results.
                    while(!GachaAnimController.CurrentAnimIsStop())
                    {
                        yield return null;
                    }
                }

                AssetBundleManager.Instance.unloadAssetBundleByAssetName(assetName);
            }
			}

            List<ItemInfo> visibles = new List<ItemInfo>();
            foreach(var item in ans.items) {
                // Type 900012 is left out of the display; one visible item opens its detail, two
                // or more open the result list.
                if(item.itemType != 900012)
                    visibles.Add(item);
            }

            if(visibles.Count == 1)
                ItemDetailDialogController.ShowDetailForCharDetail(visibles[0], null);
            else if(visibles.Count > 1)
            {
                string titleKey = "shop_gacha_result_title";
                if(null != tr) {
                    var pinfo = GetProductInfoByProductId(tr.productId);
                    if(null != pinfo) {
                        titleKey = string.Format("product_{0}", pinfo.productCode);
                    }
                }
                else
                {
                    titleKey = string.Format("product_{0}", productCode);
                }

                ItemReceiveDialogController.ShowItemReceiveForGacha(titleKey, visibles);
            }
		}

		// The spent price item's count is set to the server's remaining amount.
		if (ans.priceItemType > 0) {
			JDGameData.SetItemCount (ans.priceItemType, ans.rest);
		}

		// automatic skill learning notification
		if (null != ans.autoLearnSkills)
		{
			foreach (var skillInfo in ans.autoLearnSkills)
			{
				JDGameData.SetSelCharSkill(skillInfo);
			}
		}

		TopMenuController.UpdateStat();

		if (_currProduct != null)
		{
			// Stores the server's remaining purchase count on the product.
			_currProduct.limitCount = ans.restProductCount;
		}

		if(null != _callback)
		{
			// When no product was matched after a restore, the server's product info is passed
			// instead.
			_callback((_currProduct == null ? ans.productInfo : _currProduct), promoted);
		}

        if(promoted)
        {
            // Shows the climb from the first new level to the final one, so a rise from 2 to 4
            // shows 3 to 4.
            VIPUpgradeDialogController.ShowVIPUpgrade(lastVIPLevel+1, JDGameData.VIPLevel);
            RalraTialageController.UpdateNotify();
        }

        if(ans.resultExp > 0)
        {
            AddExpEffectController.Instance.Show((uint)ans.resultExp);
        }
    }


	/// <summary>
	/// Returns the first product whose store id equals productId, or null; products without store
	/// price info never match.
	/// </summary>
	public ProductInfo GetProductInfoByProductId(string productId)
	{
		foreach(ProductInfo p in _productList)
		{
			if(p.iapPriceInfo != null && p.iapPriceInfo.iapId == productId)
			{
				return p;
			}
		}
		return null;
	}
}
