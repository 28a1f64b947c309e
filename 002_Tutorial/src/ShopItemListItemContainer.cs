/*
 * Fills one row of a shop list from a ProductInfo and keeps that product and a buy callback so a
 * button press can report both back. Set writes the name, description, flag badges, icon, optional
 * gacha mileage, a price line and the remaining count. The price line is either an in-game
 * currency price with an optional sale display or a store-formatted in-app purchase price. Clear
 * drops the stored product and callback, removes any icon and hides the row so it can be reused.
 */
using PridaRix;
using obritia.Shop;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopItemListItemContainer : UIListItemContainer {
	/// <summary>
	/// Receives the row that was pressed and the product it was showing.
	/// </summary>
	public delegate void BuyCallback(ShopItemListItemContainer container, ProductInfo info);

	public GameObject _flagEvent;
	public GameObject _flagHot;
	public GameObject _flagNew;
	public SpriteText _flagUp;
	public SpriteText _itemDesc;
	public SpriteText _saleTitle;
	public SpriteText _saleValue;
	public SpriteText _remainTitle;
	public SpriteText _remainValue;
	public Transform _iconPlaceholder;
	public TileButtonHandler _buyButton;
	public SpriteText _buyPrice;
	public AutoSimpleSprite _valueIcon;
	public SpriteText _prevPrice;
	public SpriteRoot _prevPriceStrikethrough;
	public GameObject _prevPriceArrow;
	public SpriteText _iapPrice;
	public SpriteText _gachaMileageValue;

	/// <summary>
	/// Written by Set, reset to null by Clear, and read by onBuyButton.
	/// </summary>
	private ProductInfo _info;
	private ShopItemListItemContainer.BuyCallback _callback;

	public void Clear()
	{
		_info = null;
		_callback = null;

		if (_iconPlaceholder.childCount > 0) {
			InventoryController.ClearPrevIcon(_iconPlaceholder);
			// Runs after the icon placeholder's children change.
			ScanChildren();
		}

		Hide(false);
	}

	public void Set(ProductInfo info, ShopItemListItemContainer.BuyCallback cb)
	{
		TorchStringTable stringTable = TorchStringTable.Instance;
		_info = info;
		_callback = cb;
		// Both string keys come from productCode; for example, product code 12 looks up
		// "product_12" and "pdesc_12".
		Text = stringTable.GetString(String.Format("product_{0}", (object)info.productCode));
		_itemDesc.Text = stringTable.GetString(String.Format("pdesc_{0}", (object)info.productCode));

		bool isEvent = info.flags.Contains("E");
		_flagEvent.SetActive(isEvent);
		_flagHot.SetActive(info.flags.Contains("H"));
		if (info.flags.Contains("N")) {
			_flagNew.SetActive(true);
			// When the event and new badges are both shown, the event badge is placed to the right
			// of the new badge.
			if (isEvent) {
				UIUtility.PositionObject(_flagEvent, UIUtility.PositionDir.DIR_RIGHT, _flagNew, 0f);
			}
		} else {
			_flagNew.SetActive(false);
		}
		if (info.flags.Contains("U")) {
			_flagUp.gameObject.SetActive(true);
			_flagUp.Text = stringTable.GetString("shop_flag_up");
		} else {
			_flagUp.gameObject.SetActive(false);
		}

		TorchItemDef.ItemData itemData = JDItemTable.GetItemData(info.itemType);
		// A product-specific icon is tried first; the item-type icon is used only when that
		// returns null and item data was found.
		if (null == InventoryController.CreateAndPlaceProductIcon(
			_iconPlaceholder, info.productCode, TorchItemDef.ItemIconType.IconType_Inven) &&
			null != itemData) {
			// no custom icon for the product, so use the icon for its itemType.
			InventoryController.CreateAndPlaceInvenIcon(
				_iconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
		}
		ScanChildren();

		// mileage
		bool isMileageExist = info.gachaMileage != 0;
		_gachaMileageValue.gameObject.SetActive(isMileageExist);
		if(isMileageExist) {
			_gachaMileageValue.Text = String.Format(stringTable.GetString("shop_gacha_mileage_f"), info.gachaMileage);
		}

		// A sale is any difference between the original and sale prices.
		bool isPriceSale = info.priceInfo.priceOri != info.priceInfo.priceSale;
		bool useIap = false;
		if (info.iapPriceInfo != null) {
			// The in-app price is used only when iapPriceInfo exists and it has a non-empty iapId
			// or the flags contain "C".
			if (info.iapPriceInfo.iapId.Length > 0 || info.flags.Contains("C")) {
				useIap = true;
			}
		}

		if (!useIap) {
			List<Transform> v_priceItems = new List<Transform>();

			_valueIcon.gameObject.SetActive(true);
			// Item types not listed here use tile 2.
			switch (info.priceInfo.priceItemType) {
				case 900006u:
					_valueIcon.TileIndex = 0;
					break;
				case 900013u:
					_valueIcon.TileIndex = 1;
					break;
				case 4040000u:
					_valueIcon.TileIndex = 3;
					break;
				case 3900101u:
					_valueIcon.TileIndex = 5;
					break;
				default:
					_valueIcon.TileIndex = 2;
					break;
			}

			v_priceItems.Add(_valueIcon.transform);

			_prevPrice.gameObject.SetActive(isPriceSale);
			_prevPriceArrow.gameObject.SetActive(isPriceSale);
			_saleValue.gameObject.SetActive(isPriceSale);
			if (isPriceSale)
			{
				_prevPrice.Text = info.priceInfo.priceOri.ToString();
				v_priceItems.Add(_prevPrice.transform);
				v_priceItems.Add(_prevPriceArrow.transform);

				_saleValue.Text = info.salePer.ToString();
				_saleTitle.Text = stringTable.GetString("shop_item_discount");
			}

			_buyPrice.gameObject.SetActive(true);
			string priceText;
			// For this item type the owned count is shown against the price; for example, owning 3
			// with a sale price of 10 gives "3/10".
			if (info.priceInfo.priceItemType == 4040000u) {
				priceText = string.Format("{0}/{1}",
					JDGameData.GetItemCount(4040000u), info.priceInfo.priceSale);
			} else {
				priceText = info.priceInfo.priceSale.ToString();
			}

			_buyPrice.Text = priceText;
			v_priceItems.Add(_buyPrice.transform);

			// The price widgets are passed in the order they were added: icon, old price and arrow
			// on sale, then buy price.
			UIUtility.AlignComponentsHorizontallyToCenter(v_priceItems.ToArray(), _buyButton.transform);

			if (isPriceSale) {
				// The strikethrough is stretched after alignment, because alignment can move the
				// old price.
				UIUtility.StretchSpriteHorizontally(_prevPriceStrikethrough, _prevPrice.transform, 6f);
			}

			_iapPrice.gameObject.SetActive(false);
		} else {
			_valueIcon.gameObject.SetActive(false);
			_prevPrice.gameObject.SetActive(false);
			_prevPriceArrow.gameObject.SetActive(false);
			_saleValue.gameObject.SetActive(false);
			_buyPrice.gameObject.SetActive(false);

			Hive.MarketProductInfo mpinfo = Hive.Instance.GetMarketProductInfo(info.iapPriceInfo.iapId);
			_iapPrice.gameObject.SetActive(true);
			_iapPrice.Text = HiveUtil.GetIapFormattedPrice(mpinfo, info);
		}

		// remain text.
		_remainTitle.Text = stringTable.GetString("shop_item_remain");
		// The remaining count is shown only with the "L" or "P" flag.
		if (_info.flags.Contains("L") || _info.flags.Contains("P")) {
			_remainValue.gameObject.SetActive(true);
			_remainValue.Text = _info.limitCount.ToString();
		} else {
			_remainValue.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Does nothing if no callback was set or Clear has run.
	/// </summary>
	private void onBuyButton()
	{
		if (_callback != null) {
			_callback(this, _info);
		}
	}
}
