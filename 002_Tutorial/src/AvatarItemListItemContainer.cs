/*
 * Drives one list row that shows either an owned avatar item, with its enchant level, stat bonuses
 * and experience gauge, or a shop product, with flags, price and buy button. One of the two Set
 * overloads stores the item or product plus the callbacks, then draws the row; Refresh later
 * redraws from whichever is present, checking the item first. Taps mark the row selected and
 * report an item type through the click callback, while the buy and enchant handlers hand the
 * stored info to their callbacks. Neither Set overload clears the other mode's info, so Init or
 * Clear resets both before a row is reused; otherwise Refresh and tap handling could pick
 * different modes.
 */
using UnityEngine;

public class AvatarItemListItemContainer : UIListItemContainer
{
	public delegate void BuyCallback(AvatarItemListItemContainer container, obritia.Shop.ProductInfo info);
	public delegate void ClickCallback(AvatarItemListItemContainer container, uint itemType);
	/// <summary>
	/// The enchant handlers pass useGem true only from the gem button, and max_by_cash true only
	/// from OnButtonEnchantMax.
	/// </summary>
	public delegate void EnchantCallback(AvatarItemListItemContainer container, obritia.Common.ItemInfo info, bool useGem, bool max_by_cash = false);

	public GameObject _flagEvent;
	public GameObject _flagHot;
	public GameObject _flagNew;

	public SpriteText _saleTitle;
	public SpriteText _saleValue;
	public SpriteText _remainTitle;
	public SpriteText _remainValue;

	public Transform _iconPlaceholder;

	public TileButtonHandler _buyButton;
	public SpriteText		_buyPrice;
	public AutoSimpleSprite _valueIcon;

	public SpriteText _prevPrice;
	public SpriteRoot _prevPriceStrikethrough;
	public GameObject _prevPriceArrow;

	public SpriteText		_iapPrice;

	public SpriteText _boughtText;
	public SpriteText _equippedText;

	public GameObject _selectedFrame;

	public TileButtonHandler _enchantGoldButton;
	public SpriteText	_enchantGoldPriceText;
	public TileButtonHandler _enchantGemButton;
	public SpriteText	_enchantGemPriceText;

	public GameObject	_enchantGauge;
	public SpriteText	_enchantExpValue;
	public SpriteText	_enchantGaugeLevel;
	public SpriteText	_enchantLevel;

	public GameObject	_enchantAffect;
	public SpriteText	_enchantATKTitle;
	public SpriteText	_enchantDEFTitle;
	public SpriteText	_enchantHPTitle;
	public SpriteText	_enchantATKValue;
	public SpriteText	_enchantDEFValue;
	public SpriteText	_enchantHPValue;

	public SpriteRoot	_enchantGaugeBar;
	/// <summary>
	/// Full bar width, used when the experience for the current level is complete; partial progress
	/// scales this value linearly.
	/// </summary>
	public float	_enchantGaugeWidth;
	/// <summary>
	/// updateGauge reads only index 0.
	/// </summary>
	public Color[]	_enchantGaugeColor;

	private BuyCallback _buyCallback;
	private ClickCallback _clickCallback;
	/// <summary>
	/// Which of these two is non-null decides the row's mode: Refresh checks _itemInfo first, tap
	/// handling checks _productInfo first.
	/// </summary>
	private obritia.Shop.ProductInfo _productInfo = null;
	private obritia.Common.ItemInfo _itemInfo = null;
	private bool _selected = false;
	private EnchantCallback _enchantCallback;

	public bool Selected
	{
		get 
		{
			return _selected;
		}
		set
		{
			_selected = value;
			// The frame's visibility is kept in step with the flag, so _selectedFrame must be
			// assigned before the setter is used.
			_selectedFrame.SetActive(value);
		}
	}

	public obritia.Shop.ProductInfo ProductInfo
	{
		get
		{
			return _productInfo;
		}
	}

	public obritia.Common.ItemInfo ItemInfo
	{
		get
		{
			return _itemInfo;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		TorchStringTable stable = TorchStringTable.Instance;
		// Static labels are filled only when the string table exists; otherwise they keep their
		// prefab text.
		if (stable != null)
		{
			_equippedText.Text	= stable.GetString("inven_equipped");
			_boughtText.Text	= stable.GetString("avatar_bought");

			_enchantATKTitle.Text	= stable.GetString("avatar_stat_attack");
			_enchantDEFTitle.Text	= stable.GetString("avatar_stat_defense");
			_enchantHPTitle.Text	= stable.GetString("hp");
		}

		// Registers the tap handler; OnDestroy removes the same delegate.
		AddInputDelegate(onPanelInput);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		RemoveInputDelegate(onPanelInput);
	}

	public void Init()
	{
		// Only resets references and hides the equipped text and selection frame; the icon and row
		// visibility are left as they are, unlike Clear.
		_equippedText.gameObject.SetActive(false);
		_selectedFrame.gameObject.SetActive(false);
		_productInfo = null;
		_buyCallback = null;
		_itemInfo = null;
		_clickCallback = null;
	}

	public void Clear()
	{
		_productInfo = null;
		_buyCallback = null;
		_itemInfo = null;
		_clickCallback = null;

		// The old icon is removed only when one exists, and ScanChildren then lets the container
		// pick up its changed children.
		if (_iconPlaceholder.childCount > 0)
		{
			InventoryController.ClearPrevIcon(_iconPlaceholder);
			ScanChildren();
		}

		Hide(false);
	}

	private void refreshForItem(TorchItemDef.ItemData itemData)
	{
		Text = TorchColorTag.PrefixedColoredItemName(itemData, _itemInfo);

		// Item mode hides every shop-only flag and price widget and shows the enchant buttons and
		// stat panel instead.
		_flagEvent.SetActive(false);
		_flagNew.SetActive(false);
		_flagHot.SetActive(false);

		_saleValue.gameObject.SetActive(false);
		_remainValue.gameObject.SetActive(false);
		_buyPrice.gameObject.SetActive(false);
		_iapPrice.gameObject.SetActive(false);
		_buyButton.gameObject.SetActive(false);
		_enchantGoldButton.gameObject.SetActive(true);
		_enchantGemButton.gameObject.SetActive(true);
		_enchantAffect.SetActive(true);
		_equippedText.gameObject.SetActive(_itemInfo.status == obritia.Common.ItemStatus.ITEM_STATUS_EQUIPPED);

		if (_itemInfo != null)
		{
			TorchStringTable stable = TorchStringTable.Instance;
			AvatarEnchantTable etable = AvatarEnchantTable.Instance;

			uint currEnchantLevel = _itemInfo.enchantLevel;
			uint enchantGoldPrice = etable.GetAvatarLevelUpGold(currEnchantLevel);
			uint enchantGemPrice = etable.GetAvatarLevelUpGem(currEnchantLevel);
			uint itemExp = _itemInfo.exp;
			uint nextLevelPoint = etable.GetAvatarLevelUpPoint(currEnchantLevel);

			// Gold enchant needs a nonzero gold price for this level and enough total experience;
			// e.g. a level-up point of 300 with 250 exp leaves the button disabled and the price
			// hidden.
			if (enchantGoldPrice > 0 && itemExp >= nextLevelPoint)
			{
				UIUtility.SetButtonEnabled(_enchantGoldButton, true);
				_enchantGoldPriceText.gameObject.SetActive(true);
				// The enabled label gets an extra line holding a space, while the disabled label
				// has a single line.
				_enchantGoldButton.Text = stable.GetString("inven_enchant") + "\n ";
				UIUtility.SetTextWithIconOnLeft(_enchantGoldPriceText, enchantGoldPrice);
			}
			else
			{
				UIUtility.SetButtonEnabled(_enchantGoldButton, false);
				_enchantGoldButton.Text = stable.GetString("inven_enchant");
				_enchantGoldPriceText.gameObject.SetActive(false);
			}

			// Unlike gold, gem enchant depends only on the gem price being nonzero, not on
			// experience.
			if (enchantGemPrice > 0)
			{
				UIUtility.SetButtonEnabled(_enchantGemButton, true);
				_enchantGemPriceText.gameObject.SetActive(true);
				_enchantGemButton.Text = stable.GetString("avatar_enchant_gem") + "\n ";
				UIUtility.SetTextWithIconOnLeft(_enchantGemPriceText, enchantGemPrice);
			}
			else
			{
				UIUtility.SetButtonEnabled(_enchantGemButton, false);
				_enchantGemButton.Text = stable.GetString("avatar_enchant_gem");
				_enchantGemPriceText.gameObject.SetActive(false);
			}

			// Stat bonuses come from the enchant table for the current level; setAvatarValue shows
			// zero as "-".
			setAvatarValue(_enchantATKValue, etable.GetAvatarATK(currEnchantLevel));
			setAvatarValue(_enchantDEFValue, etable.GetAvatarDEF(currEnchantLevel));
			setAvatarValue(_enchantHPValue, etable.GetAvatarHP(currEnchantLevel));

			updateGauge();
		}
	}

	public void Set(obritia.Common.ItemInfo itemInfo, ClickCallback ccb, EnchantCallback ecb)
	{
		// When the item type has no table entry, the info and callbacks are still stored but
		// nothing is redrawn and no icon is placed.
		TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData((uint)itemInfo.itemType);

		_itemInfo = itemInfo;
		_clickCallback = ccb;
		_enchantCallback = ecb;

		if (itemData != null)
		{
			refreshForItem(itemData);

			InventoryController.CreateAndPlaceInvenIcon(_iconPlaceholder, itemData,
				TorchItemDef.ItemIconType.IconType_Inven);
			ScanChildren();
		}
	}

	private void refreshForProduct()
	{
		TorchStringTable stable = TorchStringTable.Instance;

		// The title comes from the string key "product_" followed by the product code; the flags
		// string is tested for single letters below.
		Text = stable.GetString("product_" + _productInfo.productCode);

		bool isEvent = _productInfo.flags.Contains("E");
		_flagEvent.SetActive(isEvent);
		_flagHot.SetActive(_productInfo.flags.Contains("H"));

		if (_productInfo.flags.Contains("N"))
		{
			_flagNew.SetActive(true);
			// With both New and Event flags set, the event flag is moved to the right of the new
			// flag, with no gap.
			if (isEvent)
			{
				UIUtility.PositionObject(_flagEvent, UIUtility.PositionDir.DIR_RIGHT, _flagNew, 0.0f);
			}
		}
		else
		{
			_flagNew.SetActive(false);
		}

		// A discount means the original and sale prices differ; their sizes are not compared.
		bool hasDiscount = (_productInfo.priceInfo.priceOri != _productInfo.priceInfo.priceSale);
		bool useIAP = false;

		if (_productInfo.iapPriceInfo != null)
		{
			// The IAP path needs IAP price info plus either a non-empty IAP id or the "C" flag;
			// without IAP price info the currency path is always used.
			if (_productInfo.iapPriceInfo.iapId.Length > 0 || _productInfo.flags.Contains("C"))
			{
				useIAP = true;
			}
		}

		if (useIAP == false)
		{
			// Collected in left-to-right order (currency icon, old price and arrow when
			// discounted, sale price) so the group can be centred on the buy button.
			System.Collections.Generic.List<Transform> children = new System.Collections.Generic.List<Transform>();

			_valueIcon.gameObject.SetActive(true);

			// The price item type picks the currency icon tile; any type not listed uses the same
			// tile as 900005u.
			switch (_productInfo.priceInfo.priceItemType)
			{
				case 900006u:
					_valueIcon.TileIndex = 0;
					break;
				case 900013u:
					_valueIcon.TileIndex = 1;
					break;
				case 4040000u:
					_valueIcon.TileIndex = 3;
					break;
				                    
				case 900005u:
				default:
					_valueIcon.TileIndex = 2;
					break;
			}

			children.Add(_valueIcon.transform);

			_prevPrice.gameObject.SetActive(hasDiscount);
			_prevPriceArrow.gameObject.SetActive(hasDiscount);
			_saleValue.gameObject.SetActive(hasDiscount);

			if (hasDiscount)
			{
				_prevPrice.Text = _productInfo.priceInfo.priceOri.ToString();
				children.Add(_prevPrice.transform);
				children.Add(_prevPriceArrow.transform);
				_saleValue.Text = _productInfo.salePer.ToString();
				_saleTitle.Text = stable.GetString("shop_item_discount");
			}

			_buyPrice.gameObject.SetActive(true);

			string buyPriceString;

			// For this price type the text shows the amount owned over the price, e.g. 3 owned at
			// a sale price of 5 gives "3/5".
			if (_productInfo.priceInfo.priceItemType == 4040000u)
			{
				buyPriceString = string.Format("{0}/{1}", PridaRix.JDGameData.GetItemCount(4040000u), _productInfo.priceInfo.priceSale);
			}
			else
			{
				buyPriceString = _productInfo.priceInfo.priceSale.ToString();
			}

			_buyPrice.Text = buyPriceString;
			children.Add(_buyPrice.transform);

			UIUtility.AlignComponentsHorizontallyToCenter(children.ToArray(), _buyButton.transform, false, 0);

			if (hasDiscount)
			{
				// The strikethrough is stretched after alignment so it covers the old price where
				// it finally sits.
				UIUtility.StretchSpriteHorizontally(_prevPriceStrikethrough, _prevPrice.transform, 6.0f);
			}

			_iapPrice.gameObject.SetActive(false);
			_boughtText.gameObject.SetActive(false);
		}
		else
		{
			_valueIcon.gameObject.SetActive(false);

			_prevPrice.gameObject.SetActive(false);
			_prevPriceArrow.gameObject.SetActive(false);
			_saleValue.gameObject.SetActive(false);
			_buyPrice.gameObject.SetActive(false);

			// The shown price comes from the market product looked up by IAP id, formatted
			// together with the product info.
			Hive.MarketProductInfo info = Hive.Instance.GetMarketProductInfo (_productInfo.iapPriceInfo.iapId);

			_iapPrice.gameObject.SetActive(true);
			_iapPrice.Text = HiveUtil.GetIapFormattedPrice(info, _productInfo);
			_boughtText.gameObject.SetActive(false);
		}

		_remainTitle.Text = stable.GetString("shop_item_remain");
		// A remaining count is shown only for products flagged "L" or "P".
		if (_productInfo.flags.Contains("L") || _productInfo.flags.Contains("P"))
		{
			_remainValue.gameObject.SetActive(true);
			_remainValue.Text = _productInfo.limitCount.ToString();
		}
		else
		{
			_remainValue.gameObject.SetActive(false);
		}

		UIUtility.SetButtonEnabled(_buyButton, true);
	}

	public void Set(obritia.Shop.ProductInfo info, ClickCallback ccb, BuyCallback bcb)
	{
		_productInfo = info;
		_buyCallback = bcb;
		_clickCallback = ccb;

		refreshForProduct();

		// The icon is placed after refreshForProduct; when no product icon exists, the icon of the
		// product's item type is tried instead.
		GameObject icon = InventoryController.CreateAndPlaceProductIcon(_iconPlaceholder, info.productCode, TorchItemDef.ItemIconType.IconType_Inven);

		if (null == icon)
		{
			// no icon resource, try place item icon for reward item
			TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData((uint)info.itemType);

			if (itemData != null)
			{
				InventoryController.CreateAndPlaceInvenIcon(_iconPlaceholder, itemData,
					TorchItemDef.ItemIconType.IconType_Inven);
			}
		}

		// Runs even when no icon was placed, so the container's child list always matches the
		// placeholder.
		ScanChildren();
	}

	public void Refresh()
	{
		// Item mode is redrawn only when its table entry exists; otherwise the product path runs
		// and needs _productInfo to be set.
		if (_itemInfo != null)
		{
			TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData((uint)_itemInfo.itemType);
			
			if (itemData != null)
			{
				refreshForItem(itemData);
			}
		}
		else
		{
			refreshForProduct();
		}

	}

	private void onBuyButton()
	{
		if (_buyCallback != null)
		{
			_buyCallback(this, _productInfo);
		}
	}

	private void onPanelInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Selection is set before the callback, so the callback already sees this row as
			// selected; a product's item type takes precedence over an owned item's.
			Selected = true;
			if (_clickCallback != null)
			{
				if (_productInfo != null)
				{
					_clickCallback(this, _productInfo.itemType);
				}
				else
				{
					_clickCallback(this, _itemInfo.itemType);
				}
			}
		}
	}

	private void updateGauge() 
	{
		AvatarEnchantTable etable = AvatarEnchantTable.Instance;

		uint currLevel	= 0;
		uint maxExp		= 0;
		uint itemExp	= 0;

		if (null != _itemInfo)
		{
			currLevel = _itemInfo.enchantLevel;

			float gaugePct;

			// Levels under 5 show the gauge with the experience gained within the current level;
			// higher levels show only the level label.
			if (currLevel < 5) 
			{
				_enchantGauge.SetActive(true);
				_enchantGaugeLevel.gameObject.SetActive(true);
				_enchantLevel.gameObject.SetActive(false);
			
				_enchantGaugeLevel.Text = string.Format("Lv.{0}", currLevel.ToString());

				//	경험치 = 필요량 표시
				if(currLevel < 1)
				{
					maxExp	= etable.GetAvatarLevelUpPoint(currLevel);
					itemExp	= _itemInfo.exp;
				}
				else
				{
					// Level-up points are cumulative totals, so this level's span is the
					// difference; e.g. points 100 and 300 with 180 exp give 80/200 and a bar at
					// 40% of full width.
					maxExp	= etable.GetAvatarLevelUpPoint(currLevel) - etable.GetAvatarLevelUpPoint(currLevel-1);
					itemExp = _itemInfo.exp - etable.GetAvatarLevelUpPoint(currLevel-1);
				}

				// A zero span or completed experience draws the full width, which also avoids
				// dividing by zero.
				if (maxExp != 0 && itemExp < maxExp)
				{
					gaugePct = _enchantGaugeWidth * ((float)itemExp / (float)maxExp);
					applyGaugeWidth(_enchantGaugeBar, gaugePct);
				}
				else
					applyGaugeWidth(_enchantGaugeBar, _enchantGaugeWidth);

				_enchantExpValue.Text = string.Format("{0}/{1}", itemExp, maxExp); ;
			}
			else
			{
				_enchantGauge.SetActive(false);
				_enchantGaugeLevel.gameObject.SetActive(false);
				_enchantLevel.gameObject.SetActive(true);

				_enchantLevel.Text = string.Format("Lv.{0}", currLevel.ToString());
			}
		}

		_enchantGaugeBar.Color = _enchantGaugeColor[0];
	}
	
	/// <summary>
	/// pct is an absolute width already scaled by _enchantGaugeWidth, applied while the height is
	/// kept.
	/// </summary>
	private void applyGaugeWidth(SpriteRoot gauge, float pct)
	{
		gauge.gameObject.SetActive(true);

		gauge.SetSize(pct, gauge.height);
	}

	private void setAvatarValue(SpriteText st, float val)
	{
		if (val == 0)
			st.Text = "-";
		else
			st.Text = string.Format("+{0:0}", val);
	}

	private void onEnchantGoldButton()
	{
		if (_enchantCallback != null)
		{
			// The gold path sends useGem false and leaves max_by_cash at its default.
			_enchantCallback(this, _itemInfo, false);
		}
	}

	private void onEnchantGemButton()
	{
		if (_enchantCallback != null)
		{
			_enchantCallback(this, _itemInfo, true);
		}
	}

	private void OnButtonEnchantMax()
	{
		if (_enchantCallback != null)
		{
			// Requests a maximum enchant: useGem false with max_by_cash true.
			_enchantCallback(this, _itemInfo, false, true);
		}
	}
}
