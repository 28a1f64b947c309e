/*
 * Shows the level-up reward package dialog: the package's icon, name, description and price, a buy
 * button, and a list of rewards not yet received. ShowGrowth or Refresh loads the notice, buy
 * flag, reward list and callbacks, and UpdateStatus redraws everything from those fields. Buying
 * runs a server check before handing the product to PurchaseManager; claiming a reward sends a
 * request whose answer replaces the buy flag and list before redrawing. Closing hides the view and
 * calls the caller's close callback.
 */
using UnityEngine;
using System.Collections;
using obritia.Shop;
using System.Collections.Generic;
using obritia.Game;
using System;

public class GrowthDialogController : MonoBehaviour
{
	public UIScrollList _contentList;
	public GameObject _contentPrefab;
	public Transform _iconPlaceholder;
	public TileButtonHandler _buyButton;
	public SpriteText ProductName;
	public SpriteText ProductDesc;
	public GameObject _refundPolicy;
	public SpriteText _iapPrice;
	
	/// <summary>
	/// Product code behind the icon, name and description keys; set on the component, not taken
	/// from the sales notice.
	/// </summary>
	public string LEVELUP_BLESS_PRODUCT_CODE;
	

	private InGameSalesNoti _salesNoti;
	private ProductInfo _cProductInfo;
	/// <summary>
	/// Whether the package is already bought; true hides the buy button.
	/// </summary>
	private bool bBuy;	
	/// <summary>
	/// Guards processBuyCheck so repeated taps don't start overlapping checks.
	/// </summary>
	private bool _inTransaction;
	private List<LevelupBlessRewardInfo> listRewardInfo;
	
	private CloseCB _closeCB;
	private PurchaseCB _purchaseCB;

	public delegate void CloseCB();
	public delegate void PurchaseCB();

	/// <summary>
	/// Close button: hides the content, releases the background, then notifies the caller.
	/// </summary>
	private void onDialogCallback(DialogBackground db)
	{
		show(false);
		DialogBackground.DEFAULT_CALLBACK(db);
		if(_closeCB != null)
			_closeCB();
	}

	private void onBuyButton()
	{
		StartCoroutine(processBuyCheck(_cProductInfo));
	}

	/// <summary>
	/// Asks the server whether the product may be bought before starting the store purchase.
	/// Connection failure or timeout sends the player to the character scene after the error; a
	/// user error code or an answer error code shows the error and stops. Only a clean answer
	/// reaches PurchaseManager, with onPurchaseCompleted as callback.
	/// </summary>
	private IEnumerator processBuyCheck(ProductInfo product)
	{
		if (_inTransaction)
		{
			UnityEngine.Debug.Log("processBuyPremium in transaction");
			yield break;
		}
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner();
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_ProductBuyCheckReq(rpc, product.productCode));
		TorchSpinner.Instance.ShowSpinner(false);
		// The flag clears as soon as the reply arrives, so a retry is possible even after an
		// error.
		_inTransaction = false;
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0u)
			{
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.TimeOut, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		ProductBuyCheckAns ans = Network.Instance.Deserialize<ProductBuyCheckAns>(rpc._ans);
		if (ans.errorCode != 0u)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		PurchaseManager.Instance.Purchase(product, onPurchaseCompleted, TorchItemDef.ItemCategory.None, 0u);
		yield break;
	}

	/// <summary>
	/// Confirms with the localized product name, empty when no info arrives, and marks the package
	/// bought; the buy button hides at the next UpdateStatus.
	/// </summary>
	private void onPurchaseCompleted(ProductInfo info, bool promoted)
	{
		string productName = string.Empty;
		if (info != null)
		{
			string key = string.Format("product_{0}", info.productCode);
			productName = TorchStringTable.Instance.GetString(key);
			InGameSalesManager.Instance.UpdateProductInfo(info);
		}
		DialogBackground.ShowOKDialog("notice", "buy_complete_a", new object[]
		{
			productName
		});
		bBuy = true;

		if(_purchaseCB != null)
			_purchaseCB();
	}

	private void show(bool v)
	{
		base.gameObject.SetActive(v);
	}
	
	public void UpdateStatus()
	{
		// The refund policy notice is shown only for Korean.
		_refundPolicy.SetActive(TorchStringTable.Instance.GetLangId() == obritia.Common.Lang.ko);
		TorchStringTable instance = TorchStringTable.Instance;

		bool flag = false;
		if (_cProductInfo != null)
		{
			// flag marks a store product with price info; only then is its price looked up.
			flag = (_cProductInfo.flags.Contains("C") && _cProductInfo.iapPriceInfo != null);
		}

		InventoryController.CreateAndPlaceProductIcon(this._iconPlaceholder, LEVELUP_BLESS_PRODUCT_CODE, TorchItemDef.ItemIconType.IconType_Inven);
		this.ProductName.Text = instance.GetString(string.Format("product_{0}", LEVELUP_BLESS_PRODUCT_CODE));
		this.ProductDesc.Text = instance.GetString(string.Format("pdesc_{0}", LEVELUP_BLESS_PRODUCT_CODE));

		// The buy button appears only when the package is unbought and a product exists; the
		// price appears only with flag.
		if (bBuy == false && _cProductInfo != null)
		{
			_buyButton.gameObject.SetActive(true);
			_iapPrice.gameObject.SetActive(flag);
			if (flag)
			{
				Hive.MarketProductInfo info = Hive.Instance.GetMarketProductInfo(_cProductInfo.iapPriceInfo.iapId);
				_iapPrice.Text = HiveUtil.GetIapFormattedPrice(info, _cProductInfo);
			}
		}
		else
		{
			_buyButton.gameObject.SetActive(false);
		}

		// The list is rebuilt from scratch and skips received rewards, so each redraw shows only
		// pending ones, then scrolls to the top.
		_contentList.ClearList(true);
		foreach (LevelupBlessRewardInfo cInfo in listRewardInfo)
		{
			if (cInfo.receipt == LevelupBlessReceipt.Received)
				continue;

			GrowthListItem item = _contentList.CreateItem(_contentPrefab) as GrowthListItem;
			item.Apply(cInfo, onItemActionButton);
		}
		_contentList.UpdateCamera();
		_contentList.ScrollListTo(0f, 0f);
	}

	/// <summary>
	/// A reward in BuyOpen state gets a confirmation whose take button claims it; any other state
	/// only shows its description. Keys embed the level, e.g. level 10 reads
	/// Levelup_Bless_Reward_Info_10LV.
	/// </summary>
	private void onItemActionButton(LevelupBlessRewardInfo info)
	{
		if (info.receipt == LevelupBlessReceipt.BuyOpen)
		{
			showRewardDialog("Levelup_Bless_Reward_Info_Title", string.Format("Levelup_Bless_Reward_Info_{0}LV", info.level),
				"Levelup_Bless_Reward_Take", "cancel", null, delegate(DialogBackground db)
			{
				if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
				{
					StartCoroutine(processReward(info.level));
				}
				DialogBackground.DEFAULT_CALLBACK(db);
			});
		}
		else
		{
			showViewDialog("Levelup_Bless_Reward_Info_Title", string.Format("Levelup_Bless_Reward_Info_{0}LV", info.level),
				"close", null, delegate(DialogBackground db)
			{
				DialogBackground.DEFAULT_CALLBACK(db);
			});
		}
	}

	private void showViewDialog(string titleKey, string contentKey, string yesKey, LevelupBlessRewardInfo info, DialogBackground.DialogCallback callback)
	{
		DialogBackground dialogBackground = DialogBackground.CreateClassicDialogBackground();
		TorchStringTable instance = TorchStringTable.Instance;
		dialogBackground._TitleText.Text = instance.GetString(titleKey);
		dialogBackground._ContentText.Text = instance.GetString(contentKey);
		dialogBackground._Callback = callback;
		dialogBackground._ButtonInfos = new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(instance.GetString(yesKey), "DIALOG_BACKGROUND_YES", true)
		};
		dialogBackground.Apply();
		dialogBackground.Show(false);
	}

	/// <summary>
	/// Cancel sits before take; the callback tells them apart by DIALOG_BACKGROUND_YES.
	/// </summary>
	private void showRewardDialog(string titleKey, string contentKey, string yesKey, string cancelKey, LevelupBlessRewardInfo info, DialogBackground.DialogCallback callback)
	{
		DialogBackground dialogBackground = DialogBackground.CreateClassicDialogBackground();
		TorchStringTable instance = TorchStringTable.Instance;
		dialogBackground._TitleText.Text = instance.GetString(titleKey);
		dialogBackground._ContentText.Text = instance.GetString(contentKey);
		dialogBackground._Callback = callback;
		dialogBackground._ButtonInfos = new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(instance.GetString(cancelKey), "DIALOG_BACKGROUND_BACK", true),
			new DialogBackground.ButtonInfo(instance.GetString(yesKey), "DIALOG_BACKGROUND_YES", true)
		};
		dialogBackground.Apply();
		dialogBackground.Show(false);
	}

	/// <summary>
	/// Claims the reward for one level. Any network or answer error ends silently with no redraw.
	/// On success the server's buy flag and full reward list replace local state; if every reward
	/// is now received the completion message shows, else a tip, e.g. 3 of 5 received gives the
	/// tip. An empty list counts as complete.
	/// </summary>
	private IEnumerator processReward(uint i_unLevel)
	{
		TorchSpinner.Instance.ShowSpinner();
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_LevelupBlessRewardReq(rpc, i_unLevel));
		TorchSpinner.Instance.ShowSpinner(false);
		LevelupBlessRewardAns ans = null;
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			ans = Network.Instance.Deserialize<LevelupBlessRewardAns>(rpc._ans);
			if (ans.errorCode != 0)
			{
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			yield break;
		}

		bBuy = ans.buyItem;
		listRewardInfo = ans.rewards;

		int nReceivedCount = 0;
		for (int idx = 0; idx < listRewardInfo.Count; idx++)
		{
			if (listRewardInfo[idx].receipt == LevelupBlessReceipt.Received)
				nReceivedCount++;
		}

		if (nReceivedCount == listRewardInfo.Count)
		{
			DialogBackground.ShowOKDialog("Levelup_Bless_Reward_Info_Title", "Levelup_Bless_Reward_Complete");
		}
		else
		{
			DialogBackground.ShowOKDialog("notice", "return_reward_tip");
		}

		// Redraws after the new list is in place so claimed items drop out.
		UpdateStatus();
		RalraTialageController.UpdateLevelupBless();
		yield break;
	}

	private void onPolicyLink()
	{
		OpenSalesPolicyURL();
	}

	/// <summary>
	/// Reloads state on an open dialog; the product is the notice's first product, or null when the
	/// notice is missing or empty, which hides the buy button.
	/// </summary>
	public void Refresh(InGameSalesNoti i_cNoti, bool i_bBuy, List<LevelupBlessRewardInfo> i_liReward, CloseCB i_closeCB, PurchaseCB i_purchaseCB)
	{
		_salesNoti = i_cNoti;
		_cProductInfo = i_cNoti != null && i_cNoti.products.Count > 0 ? i_cNoti.products[0] : null;

		listRewardInfo = i_liReward;

		_closeCB = i_closeCB;
		_purchaseCB = i_purchaseCB;

		bBuy = i_bBuy;
		UpdateStatus();
	}

	/// <summary>
	/// Opens the sales policy page outside the game through Application.OpenURL.
	/// </summary>
	public static void OpenSalesPolicyURL()
	{
		string url = "https://terms.withhive.com/terms/policy/view/M31";
		Application.OpenURL(url);
	}

	/// <summary>
	/// Reuses a growth object found by its UI stack tag, removing it from the stack, or
	/// instantiates the prefab, then wraps it in an 826 by 450 background with one close button.
	/// Fields are set directly, as in Refresh, before show and UpdateStatus. Returns null when no
	/// UIStackManager exists.
	/// </summary>
	public static GrowthDialogController ShowGrowth(InGameSalesNoti i_cNoti, bool i_bBuy, List<LevelupBlessRewardInfo> i_liReward, CloseCB i_closeCB, PurchaseCB i_purchaseCB)
	{
		UIStackManager instance = UIStackManager.Instance;
		if (instance != null)
		{
			GameObject gameObject = instance.ObjectByTag("UISTACK_GROWTH");
			if (gameObject == null)
			{
				gameObject = instance.InstantiateWithCachedPrefab("Dialog_Growth");
			}
			else
			{
				instance.RemoveByObject(gameObject);
			}

			GrowthDialogController component = gameObject.GetComponent<GrowthDialogController>();
			DialogBackground db = DialogBackground.CreateClassicDialogBackground();
			db._TitleText.Text = string.Empty;
			db._ContentText.Text = string.Empty;
			db._ContentRoot = component.gameObject;
			db._ContentWidth = 826f;
			db._ContentHeight = 450f;
			db._ButtonInfos = new DialogBackground.ButtonInfo[]
			{
				new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("close"), "DIALOG_BACKGROUND_BACK", true)
			};
			db._Callback = component.onDialogCallback;

			TorchStringTable instance2 = TorchStringTable.Instance;
			db._TitleText.Text = instance2.GetString("Levelup_Bless_Title");
			
			db.Apply();
			db.Show(false);
			component._salesNoti = i_cNoti;
			component._cProductInfo = i_cNoti != null && i_cNoti.products.Count > 0 ? i_cNoti.products[0] : null;
			component.listRewardInfo = i_liReward;
			component._closeCB = i_closeCB;
			component._purchaseCB = i_purchaseCB;
			component.bBuy = i_bBuy;
			
			component.show(true);
			component.UpdateStatus();
			return component;
		}

		return null;
	}
}
