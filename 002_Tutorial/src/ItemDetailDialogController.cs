/*
 * Shows a detail dialog for one item, optionally next to the item the selected character has
 * equipped in the same category, and fills its labels, jewel icons and stat rows. Every static
 * Show entry point goes through instantiateDialog, which reuses one dialog object registered under
 * a UI stack tag. showImpl or showCompared then picks the visible panels and buttons before the
 * base Show runs. Each DetailPanel keeps the item it displays and rebuilds everything in update,
 * and its public static list fillers also work on any UIScrollList. Hide turns off the exp gauge
 * and feedback that only the after-modify path turns on, so the reused instance starts clean next
 * time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using PridaRix;
using obritia;
using obritia.Common;
using obritia.Shop;
using TorchItemDef;



/// <summary>
/// Component on the item-detail dialog prefab; its public fields are wired in the Unity inspector
/// and shared by all static entry points through the single reused instance.
/// </summary>
public class ItemDetailDialogController : DialogController
{
	/////////////////////////////////////
	//	Editor Members

	// detail panel
	public DetailPanel			_detailLeft;
	/// <summary>
	/// The right panel always shows the item being inspected; the left panel is active only in
	/// compare mode, where it shows the equipped item.
	/// </summary>
	public DetailPanel			_detailRight;

	// buttons
	public TileButtonHandler	_closeButton;
	public TileButtonHandler	_equipButton;
	public TileButtonHandler	_repairButton;
	public TileButtonHandler	_closeAllButton;

	// detail repair price
	public SpriteText			_detailRepairPrice;

	// placehoder transforms for adjusting detail panel layout
	public Transform			_detailRightDoublePlaceholder;
	/// <summary>
	/// showImpl and showCompared move the right panel's Parent onto one of these: the double
	/// placeholder when both panels are visible, the single one otherwise.
	/// </summary>
	public Transform			_detailRightSinglePlaceholder;

	// gauges
	public SpriteRoot			_expGaugeIn;

	// text feedback
	public GameObject			_expFeedback;
	/// <summary>
	/// Digit sprites whose texture offset selects which digit is drawn; only
	/// ShowDetailForAfterModify sets them.
	/// </summary>
	public SimpleSprite			_expFeedbackFirst;
	public SimpleSprite			_expFeedbackSecond;

	/////////////////////////////////////
	//	Instance Methods

    public override void Hide()
    {
		// These are enabled only by ShowDetailForAfterModify, and the instance is reused, so they
		// must be reset here or they would reappear in the next detail view.
		_expFeedback.SetActive(false);
		_expGaugeIn.gameObject.SetActive(false);

        base.Hide();
    }

	//	End of instance methods
	/////////////////////////////////////

	/////////////////////////////////////

	static ItemDetailDialogController instantiateDialog()
	{
		UIStackManager uiStackManager = UIStackManager.Instance;
		// Reuses the dialog if one is already on the UI stack, so repeated Show calls reconfigure
		// the same object rather than stacking copies.
		GameObject gObject = uiStackManager.ObjectByTag("UISTACK_ITEMDETAIL");

        if (gObject == null)
        {
            gObject = uiStackManager.InstantiateWithCachedPrefab("Dialog_ItemDetail");
            // Registering under the tag is what lets later calls and HideDetail find this
            // instance.
            uiStackManager.AddNearest("UISTACK_ITEMDETAIL", gObject, 0.0f);
        }
        return gObject.GetComponent<ItemDetailDialogController>();
	}

	public static void ShowDetailForInven(ItemInfo itemInfo, ItemData itemData, DialogController.ResultDelegate callback)
	{
		// Inventory mode: compare against the equipped item and show the close, equip and repair
		// buttons.
		ItemDetailDialogController dialog = showImpl(itemInfo, itemData, true, true);
		dialog.Show(callback, true);
	}

	public static void ShowDetailForModify(ItemInfo itemInfo, ItemData itemData)
	{
		// needCompare true with canChange false keeps the comparison but shows only the close-all
		// button.
		ItemDetailDialogController dialog = showImpl(itemInfo, itemData, true,false);
		dialog.Show(null, true);

	}

	public static void ShowDetailForCharDetail(ItemInfo itemInfo, DialogController.ResultDelegate callback = null)
	{
		// If the item type has no table entry, nothing is shown and the callback is never passed
		// on.
		ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
		if (itemData != null)
		{
			ItemDetailDialogController dialog	= showImpl(itemInfo, itemData, false, false);
			dialog.Show(callback, true);

			Vector3 offset = new Vector3(0.0f, -60.0f, 0.0f);
			// showImpl already placed the panel on the single placeholder; this moves it again
			// with a 60-unit downward shift.
			UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform, dialog._detailRightSinglePlaceholder, offset);
		}
	}
	public static void ShowDetailForCharDetailWithOffset(ItemInfo itemInfo, Vector3 offset, DialogController.ResultDelegate callback = null)
	{
		ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
		if (itemData != null)
		{
			ItemDetailDialogController dialog	= showImpl(itemInfo, itemData, false, false);
			dialog.Show(callback, true);

			// Same as ShowDetailForCharDetail, but the caller supplies the shift instead of the
			// fixed 60 units down.
			UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform, dialog._detailRightSinglePlaceholder, offset);
		}
	}

	public static void ShowDetailForEvolve(ItemInfo itemInfo, ItemInfo iteminfoBefore, DialogController.ResultDelegate callback = null)
	{
		// Compares the evolved item with its earlier state instead of with the equipped item, with
		// only the close-all button.
		ItemDetailDialogController dialog = showCompared(itemInfo, iteminfoBefore);
		dialog.Show(callback,true);

		Vector3 offset = new Vector3(0.0f, -60.0f, 0.0f);
		UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform, dialog._detailRightSinglePlaceholder, offset);
	}

	/// <summary>
	/// Returns how far the item's exp is through its current enchant level as a fraction, based on
	/// the exp tables for this level and the next.
	/// </summary>
	static float getExpPer(ItemInfo itemInfo, ItemData itemData)
	{
		ItemEnchantTable enchantTable = ItemEnchantTable.Instance;

		uint minExp = enchantTable.GetMinExp(itemData, itemInfo.itemLevel, itemInfo.enchantLevel);
		// The upper bound is the smaller of the next level's minimum exp and the item's own
		// maxExp, so a capped item fills the gauge at its cap.
		float maxExp = Mathf.Min(enchantTable.GetMinExp(itemData, itemInfo.itemLevel, itemInfo.enchantLevel + 1), (float)itemInfo.maxExp);
		float lengthOfEnchant = maxExp - (float)minExp;

		// Zero span (e.g. at the cap, where both bounds match) returns a full gauge instead of
		// dividing by zero.
		if (lengthOfEnchant < Mathf.Epsilon)
		{
			return 1.0f;
		}
		else
		{
			// Example: min 100, next min 300, maxExp 1000 gives span 200; exp 150 yields
			// (150-100)/200 = 0.25.
			return (itemInfo.exp - minExp) / lengthOfEnchant;
		}
	}

	public static void ShowDetailForAfterModify(ItemInfo prevItemInfo, ItemInfo afterItemInfo, EnchantItemAns.LuckyState state,uint expPer)
	{
		// The table data of the new item is used for both exp fractions below, so both are read
		// against the same item definition.
		ItemData afterItemData = PridaRix.JDItemTable.GetItemData(afterItemInfo.itemType);
		if (afterItemData == null)
		{
			return;
		}

		// Right panel shows the new item with diffs against the previous one; here the panel is
		// moved before Show, unlike the other entry points.
		ItemDetailDialogController dialog	= showCompared(afterItemInfo, prevItemInfo);
		Vector3 offset = new Vector3(0.0f, -60.0f, 0.0f);
		UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform, dialog._detailRightSinglePlaceholder, offset);
		dialog.Show(null,true);

		//  exp gauge
		float prevExpPer = getExpPer(prevItemInfo, afterItemData);
		float expPer2	 = getExpPer(afterItemInfo, afterItemData);

		dialog._expGaugeIn.gameObject.SetActive(true);
		// If the gauge carries an animation handler it animates from old to new value; otherwise
		// the gauge is just cut to the new fraction.
		GaugeAnimationHandler handler = dialog._expGaugeIn.gameObject.GetComponent<GaugeAnimationHandler>();
		if(null != handler)
		{
			handler._startPer = prevExpPer;
			// The end value counts each enchant level gained as one whole unit: from level 2 at
			// 0.25 to level 3 at 0.5 gives start 0.25, end 1.5.
			handler._endPer = ((afterItemInfo.enchantLevel - prevItemInfo.enchantLevel) + expPer2);
			handler.SetActive(true);	
		}
		else
		{
			dialog._expGaugeIn.TruncateRight(expPer2);
		}
		// Overwrites the enchant text update wrote: new level, then the gain in green, e.g. new 5,
		// old 3, max 10 gives "5[#00FF00](ⓤ2)[#]/10".
		string enchantToLevel = string.Format("{0:0}[#00FF00](ⓤ{1:0})[#]", afterItemInfo.enchantLevel, afterItemInfo.enchantLevel - prevItemInfo.enchantLevel);
		dialog._detailRight.EnchantValue.Text = string.Format("{0}/{1}", enchantToLevel, afterItemInfo.maxEnchantLevel);

		//  exp _expFeedback
		dialog._expFeedback.SetActive(true);
		// Splits expPer into its hundreds and tens digits; 345 gives 3 and 4, and the ones digit
		// is dropped.
		uint expPerLeftPart = expPer/100;
		uint expPerRightPart = (expPer%100)/10;
		
		// Each digit d shifts the texture horizontally by 0.0909 times (d mod 10 + 1), so for 345
		// the offsets are 0.0909*4 and 0.0909*5.
		dialog._expFeedbackFirst.GetComponent<Renderer>().material.SetTextureOffset("_MainTex",
			new Vector2(0.0909f * (float)((expPerLeftPart%10) + 1) 
				, 0.0f));
		dialog._expFeedbackSecond.GetComponent<Renderer>().material.SetTextureOffset("_MainTex"
			,new Vector2(0.0909f * (float)((expPerRightPart%10) + 1) ,0.0f));
	}

	public static void HideDetail()
	{
		UIStackManager uiStackManager = UIStackManager.Instance;
		if (uiStackManager != null)
		{
			// Only hides an existing dialog; if none was ever created, nothing happens.
			GameObject obj = uiStackManager.ObjectByTag("UISTACK_ITEMDETAIL");
			if (obj != null)
			{
				ItemDetailDialogController dialog = obj.GetComponent<ItemDetailDialogController>();
				dialog.Hide();
			}
		}
	}

	private static ItemDetailDialogController showImpl(ItemInfo itemInfo, ItemData itemData, bool needCompare, bool canChange)
	{
		ItemDetailDialogController dialog = instantiateDialog();

		// Read up front because the equip button is enabled only for items not already equipped.
		bool isEquipItem = (itemInfo.status == ItemStatus.EQUIP);
		if (itemData.IsEquipable() && needCompare)
		{
			// Looks up what the selected character wears in the same category as this item.
			ItemInfo compareItem = JDGameData.GetSelCharEquipedItem(itemData.category);
			// Comparing an item with itself is skipped, so the equipped item opens in single-panel
			// layout.
			if (compareItem != null && itemInfo != compareItem)
			{
				// compare
				dialog._detailLeft.Show(compareItem);
				dialog._detailRight.ShowCompared(itemInfo, compareItem);
				UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform, dialog._detailRightDoublePlaceholder);
			}
			else
			{
				// not compare
				dialog._detailLeft.Hide();
				dialog._detailRight.Show(itemInfo);
				UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform, dialog._detailRightSinglePlaceholder);
			}
		}
		else
		{
			// not compare
			dialog._detailLeft.Hide();
			dialog._detailRight.Show(itemInfo);
			UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform, dialog._detailRightSinglePlaceholder);
		}

		// Only the inventory entry point passes both flags; every other path gets the close-all
		// button alone.
		if (needCompare && canChange)
		{
			dialog._closeButton.gameObject.SetActive(true);
			dialog._equipButton.gameObject.SetActive(true);
			dialog._repairButton.gameObject.SetActive(true);
			dialog._closeAllButton.gameObject.SetActive(false);
			
			// Repair is offered only for damaged items; canChange is always true in this branch,
			// so the button is then enabled.
			if (itemInfo.durability < itemInfo.maxDurability)
			{
				UIUtility.SetButtonEnabled(dialog._repairButton, canChange);
				// The label gains an extra line while the repair price label is shown below it.
				dialog._repairButton.Text = TorchStringTable.Instance.GetString("inven_repair") + "\n ";
				dialog._detailRepairPrice.gameObject.SetActive(true);
				UIUtility.SetTextWithIconOnLeft(dialog._detailRepairPrice, itemData.GetRepairGoldPrice(itemInfo));
			}
			else
			{
				UIUtility.SetButtonEnabled(dialog._repairButton, false);
				dialog._repairButton.Text = TorchStringTable.Instance.GetString("inven_repair");
				dialog._detailRepairPrice.gameObject.SetActive(false);
			}

			// Equip needs an equipable item that is not already equipped.
			UIUtility.SetButtonEnabled(dialog._equipButton, (!isEquipItem && itemData.IsEquipable()));
			dialog._equipButton.Text = TorchStringTable.Instance.GetString("inven_equip");
		}
		else
		{
			dialog._closeButton.gameObject.SetActive(false);
			dialog._equipButton.gameObject.SetActive(false);
			dialog._repairButton.gameObject.SetActive(false);
			dialog._closeAllButton.gameObject.SetActive(true);
		}

		return dialog;
	}

	private static ItemDetailDialogController showCompared(ItemInfo itemInfo, ItemInfo beforeInfo)
	{
		ItemDetailDialogController dialog = instantiateDialog();

		{
			// Left panel stays hidden; all diff values come from ShowCompared against the earlier
			// item.
			dialog._detailLeft.Hide();
			dialog._detailRight.ShowCompared(itemInfo, beforeInfo);
			UIUtility.MoveToTransform2D(dialog._detailRight.Parent.transform,
				dialog._detailRightSinglePlaceholder);

		}

		dialog._closeButton.gameObject.SetActive(false);
		dialog._equipButton.gameObject.SetActive(false);
		dialog._repairButton.gameObject.SetActive(false);
		dialog._closeAllButton.gameObject.SetActive(true);
		return dialog;
	}
	
	//	End of static methods
	/////////////////////////////////////

	/////////////////////////////////////
	//	Editor Classes

	[System.Serializable]
	public class DetailPanel
	{
		//////////////////////////////////
		//	Editor Members

		public GameObject	Parent;

		// top part
		public Transform			IconPlaceholder;
		public AutoSimpleSprite		IconGrade;
		/// <summary>
		/// Its Length caps how many jewel icons update will show.
		/// </summary>
		public AutoSimpleSprite[]	JewelSlots;

		// top label
		public GameObject		LabelRoot;
		public SpriteText		ItemName;
		public GameObject		ItemSetIcon;
		public SpriteText		ClassName;
		public SpriteText		Equipped;
		public AtlasMappedSprite 	lock_mark;
		public SpriteText		EnchantValue;
		public AutoSimpleSprite	EnchantIcon;

		// item level and value and diffs
		public SpriteText		ItemLevelValue;
		public SpriteText		ItemLevelDiffValue;
		public SpriteText		DurabilityValue;
		public SpriteText		ValueTitle;
		public SpriteText		ValueValue;

		// description
		public SpriteText		Desc1;
		public SpriteText		Desc2;

		// stat
		public GameObject	PropertyPrefab;	// must be an ItemDetailListItemContainer
		/// <summary>
		/// Rows are built from PropertyPrefab; update and the static fillers cast each row to
		/// ItemDetailListItemContainer.
		/// </summary>
		public UIScrollList	Properties;
		//////////////////////////////////
		//	Private Instance Members

		ItemInfo	_itemInfo;
		/// <summary>
		/// Set with _itemInfo by Show or ShowCompared; update reads both, so it runs only after one
		/// of them.
		/// </summary>
		ItemData	_itemData;
		
		//////////////////////////////////
		//	Instance Methods
		[HideInInspector]
		public string OptionalOption;

		public void Hide()
		{
			Parent.SetActive(false);
		}

		/// <summary>
		/// Resets the panel to a blank but visible state: no item, empty list, no icon, grade and
		/// jewel tiles at index 0, labels hidden.
		/// </summary>
		public void Clear()
		{
			Parent.SetActive(true);
			_itemInfo = null;
			_itemData = null;

			Properties.ClearList(true);
			InventoryController.ClearPrevIcon(IconPlaceholder);
			IconGrade.TileIndex = 0;
			for (int i=0;i<JewelSlots.Length;i++)
				JewelSlots[i].TileIndex = 0;
			LabelRoot.SetActive(false);
		}

		/// <summary>
		/// update(null) renders the item with no diff values and fills the list without comparison.
		/// </summary>
		public void Show(ItemInfo itemInfo)
		{
			Parent.SetActive(true);
			_itemInfo	= itemInfo;
			_itemData = JDItemTable.GetItemData(itemInfo.itemType);
			LabelRoot.SetActive(true);
			update(null);
			InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, _itemData, ItemIconType.IconType_Inven);			
		}

		/// <summary>
		/// Same as Show, but update receives withInfo, so level, value and option rows show
		/// differences against it.
		/// </summary>
		public virtual void ShowCompared(ItemInfo itemInfo, ItemInfo withInfo)
		{
			Parent.SetActive(true);
			_itemInfo	= itemInfo;
			_itemData	= JDItemTable.GetItemData(itemInfo.itemType);
			LabelRoot.SetActive(true);
			update(withInfo);
			InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, _itemData, ItemIconType.IconType_Inven);
		}

		/// <summary>
		/// Shows the diff label only for a nonzero value and places it 10 units to the right of the
		/// aligned object.
		/// </summary>
		private static void setValueDiff(GameObject alignObj, SpriteText text, int value)
		{
			if(null == text) 
				return;
		
			text.gameObject.SetActive(value != 0);
			if (value != 0)
			{
				text.Text = getValueDiffString(value);
				UIUtility.PositionObject(alignObj, UIUtility.PositionDir.DIR_RIGHT, text.gameObject, 10.0f);
			}
		}

		/// <summary>
		/// Positive values become green with a ⓤ prefix, negative values red with ⓓ and the
		/// magnitude: -7 gives "[#FF0000]ⓓ7[#]".
		/// </summary>
		private static string getValueDiffString(int value)
		{
			if (value == 0)
			{
				return string.Empty;
			}
			else if (value > 0)
			{
				return string.Format("[#00FF00]ⓤ{0:0}[#]", value);
			}
			else
			{
				return string.Format("[#FF0000]ⓓ{0:0}[#]", -value);
			}
		}

		private static void addEmptySlot(GameObject prefab, UIScrollList list, ItemOption option)
		{
			ItemDetailListItemContainer listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
			// Both bounds zero gives an empty label; otherwise the range is shown, e.g. "5 ~ 12".
			listItem.InitAsEmptySlot(option.minVal == 0 && option.maxVal == 0 ? string.Empty : string.Format("{0} ~ {1}", option.minVal, option.maxVal));
		}

		private static void addFillSlot(GameObject prefab, UIScrollList list, ItemOption option, int iconIndex)
		{
			ItemDetailListItemContainer listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
			listItem.InitAsFillSlot(option, iconIndex);
		}

		private static void addAttackGroupSlot(GameObject prefab, UIScrollList list)
		{
			ItemDetailListItemContainer listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
			listItem.InitAsAttackGroup();
		}

		private static void addDefenseGroupSlot(GameObject prefab, UIScrollList list)
		{
			ItemDetailListItemContainer listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
			listItem.InitAsDefenseGroup();
		}

		/// <summary>
		/// showType 1 and 2 rows are inserted at position 0 unless force_last_attach is set, so
		/// among them the later processed ones end up higher; all other showTypes are appended.
		/// </summary>
		private static void addOption(GameObject prefab, UIScrollList list, ItemOption option, int diff, bool force_last_attach = false)
		{
			switch (option.showType)
			{
				case 1:	// Override ShowType == 1, if not boss
					ItemDetailListItemContainer listItem = null;
					if (force_last_attach)
						listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
					else
						listItem = list.CreateItem(prefab, 0) as ItemDetailListItemContainer;
					listItem.InitAsInherent(option, (0), diff);
					break;
				case 2:	// Combat Index
					ItemDetailListItemContainer listItem2 = null;
					if (force_last_attach)
						listItem2 = list.CreateItem(prefab) as ItemDetailListItemContainer;
					else
						listItem2 = list.CreateItem(prefab, 0) as ItemDetailListItemContainer;
					listItem2.InitAsInherent(option, (1), diff);
					break;
				default: // 나머지
					ItemDetailListItemContainer listItem3 = list.CreateItem(prefab) as ItemDetailListItemContainer;
					listItem3.InitAsOption(option, diff);
					break;
			}
		}

		/// <summary>
		/// Range variant of addOption: showType 1 and 2 are always inserted at position 0,
		/// everything else is appended.
		/// </summary>
		private static void addRangeOption(GameObject prefab, UIScrollList list, ItemOption option)
		{
			switch (option.showType)
			{
				case 1:
					ItemDetailListItemContainer listItem = list.CreateItem(prefab, 0) as ItemDetailListItemContainer;
					listItem.InitAsInherent(option, (0), 0);
					break;
				case 2:
					ItemDetailListItemContainer listItem2 = list.CreateItem(prefab, 0) as ItemDetailListItemContainer;
					listItem2.InitAsInherentRange(option, (1));
					break;
				default:
					ItemDetailListItemContainer listItem3 = list.CreateItem(prefab) as ItemDetailListItemContainer;
					listItem3.InitAsRangeOption(option);
					break;
			}
		}

		/// <summary>
		/// Rebuilds every label and the stat list of this panel from _itemInfo and _itemData;
		/// withInfo, when not null, supplies the values for all diffs.
		/// </summary>
		private void update(ItemInfo withInfo)
		{
			bool			needUpdateEnchant = true;
			TorchStringTable	st = TorchStringTable.Instance;

			int				jewelIdx = 0;
			bool			is_rune = _itemData.IsRune();

			// The last argument is false only for runes.
			ItemName.Text	= TorchColorTag.PrefixedColoredItemName(_itemData, _itemInfo, !is_rune);
			IconGrade.TileIndex	= (int)_itemData.grade;
			ClassName.Text	= TorchColorTag.ColoredItemCategory(_itemData.grade, _itemData.category);
			Equipped.gameObject.SetActive(_itemInfo.status == ItemStatus.EQUIP ? true : false);

			// Stats are computed from this single item, so DPS and armor reflect the item alone,
			// not a full character.
			CharStatBuilder builder = new CharStatBuilder();
			builder.AddItem(_itemInfo);
			builder.Recalculate();

			// compBuilder stays null without withInfo, which makes every diff below 0.
			CharStatBuilder compBuilder = null;
			if(null != withInfo)
			{
				compBuilder = new CharStatBuilder();
				compBuilder.AddItem(withInfo);
				compBuilder.Recalculate();
			}

			if (_itemData.IsWeapon())
			{
				int levelDiff = (null == withInfo) ? 0 : (int)(_itemInfo.itemLevel - withInfo.itemLevel);

				// Adding 0.5 before the int cast rounds positive values half up: 12.5 becomes 13,
				// 12.4 becomes 12.
				int		dps		= (int)(builder.DamagePerSecond + 0.5f);
				int		valueDiff = (null == compBuilder) ? 0 : (dps - (int)(compBuilder.DamagePerSecond + 0.5f));

				ValueTitle.gameObject.SetActive(true);
				ValueTitle.Text = st.GetString("inven_dialog_detail_dps");
				ValueValue.gameObject.SetActive(true);
				ValueValue.Text = dps + " " + getValueDiffString(valueDiff);

				ItemLevelValue.gameObject.SetActive(true);
				ItemLevelValue.Text = _itemInfo.itemLevel.ToString();
				setValueDiff(ItemLevelValue.gameObject, ItemLevelDiffValue, levelDiff);

				Desc1.gameObject.SetActive(true);
				Desc1.Text = string.Format(st.GetString("inven_dialog_detail_dps_f"), builder.WeaponMinAttack, builder.WeaponMaxAttack);
				Desc2.gameObject.SetActive(true);
				Desc2.Text = string.Format(st.GetString("inven_dialog_detail_aspeed_f"), builder.AttackSpeedRate * 100.0f);
			}
			else if (_itemData.IsCloth())
			{
				// Cloth shows armor in the value row and hides both description lines.
				int levelDiff = (null == withInfo) ? 0 : (int)(_itemInfo.itemLevel - withInfo.itemLevel);

				int	armor		= (int)(builder.TotalArmor + 0.5f);
				int	valueDiff	= (null == compBuilder) ? 0 : (armor - (int)(compBuilder.TotalArmor + 0.5f));

				// 방어력
				ValueTitle.gameObject.SetActive(true);
				ValueTitle.Text = st.GetString("inven_dialog_detail_armor");
				ValueValue.gameObject.SetActive(true);
				ValueValue.Text = armor + " " + getValueDiffString(valueDiff);

				// 아이템람
				ItemLevelValue.gameObject.SetActive(true);
				ItemLevelValue.Text = _itemInfo.itemLevel.ToString();
				setValueDiff(ItemLevelValue.gameObject, ItemLevelDiffValue, levelDiff);

				Desc1.gameObject.SetActive(false);
				Desc2.gameObject.SetActive(false);
			}
			else
			{
				ValueTitle.gameObject.SetActive(false);
				ValueValue.gameObject.SetActive(false);
				// Accessories show level but no enchant; items that are neither weapon, cloth nor
				// accessory show neither value nor level.
				if (_itemData.IsAccessory())
				{
					int levelDiff = (null == withInfo) ? 0 : (int)(_itemInfo.itemLevel - withInfo.itemLevel);

					ItemLevelValue.gameObject.SetActive(true);
					ItemLevelValue.Text = _itemInfo.itemLevel.ToString();
					setValueDiff(ItemLevelValue.gameObject, ItemLevelDiffValue, levelDiff);

					needUpdateEnchant = false;
					// A zero minVal leaves the value row hidden; otherwise Amulet, Ring and
					// Talisman each map it to their own option type, and other categories show
					// nothing.
					if(_itemInfo.minVal != 0)
					{
						switch(_itemData.category)
						{
						case ItemCategory.Amulet: 
							MainValueSet(ItemData.OptionName.ADD_HP, (int)_itemInfo.minVal, (null == compBuilder ? (0) : (int)(_itemInfo.minVal - withInfo.minVal)));
							break;	
						case ItemCategory.Ring:
							MainValueSet(ItemData.OptionName.ADD_PVP_ATTACK_PER, (int)_itemInfo.minVal, (null == compBuilder ? (0) : (int)(_itemInfo.minVal - withInfo.minVal)));
							break;
						case ItemCategory.Talisman:
							MainValueSet(ItemData.OptionName.ADD_ALL_ELEM_ATTACK_PER, (int)_itemInfo.minVal, (null == compBuilder ? (0) : (int)(_itemInfo.minVal - withInfo.minVal)));
							break; 
						}
					}
				}
				else
				{
					ItemLevelValue.gameObject.SetActive(false);
					setValueDiff(ItemLevelValue.gameObject, ItemLevelDiffValue, 0);
				}
				Desc1.gameObject.SetActive(false);
				Desc2.gameObject.SetActive(false);
			}

			if (needUpdateEnchant)
			{
				// The enchant icon tile marks evolved items; with no enchant levels the icon still
				// shows for evolved items.
				EnchantIcon.TileIndex = (_itemInfo.evolveItem ? 1 : 0);
				if (_itemInfo.maxEnchantLevel > 0)
				{
					EnchantValue.Text = string.Format("{0}/{1}", _itemInfo.enchantLevel, _itemInfo.maxEnchantLevel);
					EnchantValue.gameObject.SetActive(true);
					EnchantIcon.gameObject.SetActive(true);
				}
				else
				{
					EnchantValue.gameObject.SetActive(false);
					EnchantIcon.gameObject.SetActive(_itemInfo.evolveItem);
				}
			}
			else
			{
				EnchantValue.gameObject.SetActive(false);
				EnchantIcon.gameObject.SetActive(false);
			}

			// Items with maxDurability 0 hide the durability line.
			if (_itemInfo.maxDurability > 0)
			{
				DurabilityValue.gameObject.SetActive(true);
				DurabilityValue.Text = string.Format(st.GetString("inven_dialog_detail_durability_f"),
					_itemInfo.durability, _itemInfo.maxDurability);

				// A positive bonus is appended as " (+n)" after the durability text.
				int addDurability = ItemData.GetAddDurabilityVal (_itemInfo);
				if(addDurability > 0)
					DurabilityValue.Text += string.Format (" (+{0})", addDurability);
			}
			else
			{
				DurabilityValue.gameObject.SetActive(false);
			}
			// Walks the item's options in order and assigns one icon slot per socket or jewel.
			foreach (ItemOption jewelOption in _itemInfo.options)
			{
				int iconIndex = -1;
				// An empty socket uses icon 0.
				if (jewelOption.index == (uint)ItemData.OptionName.JEWEL_SOCKET)
				{
					iconIndex = 0;
				}
				else if (jewelOption.jewelItemType != 0)
				{
					ItemData jewelItemData = JDItemTable.GetItemData(jewelOption.jewelItemType);
					iconIndex = (int)UIConst.Menu.GetJewelCategoryToIcon(jewelItemData.category);
					// A jewel whose category maps to icon 0 gets no slot.
					if (iconIndex == 0){ // Rune is no icon
						iconIndex = -1;
					}
				}
				
				if (iconIndex >= 0)
				{
					// Extra icons beyond the slot count are skipped rather than indexing out of
					// range.
					if (jewelIdx >= JewelSlots.Length)
						continue;	// 슬롯은 3개까지만 표시 (장신구조회에서 간혹 4개가 넘어 버그로 처리)
					
					AutoSimpleSprite jewelSlot = JewelSlots[jewelIdx++];
					jewelSlot.TileIndex = iconIndex;
					jewelSlot.gameObject.SetActive(true);
				}
			}

			// Hides the slots left unused by the loop above.
			for ( ; jewelIdx < JewelSlots.Length ; ++jewelIdx)
			{
				JewelSlots[jewelIdx].gameObject.SetActive(false);
			}

			// Without comparison, jewel items get grouped rows; all other items get one flat list.
			if (null == withInfo)
			{
				if(_itemData.IsJewel())
				{

					// The list is cleared here because the two FillOptionList calls below pass
					// clear_list false and append.
					Properties.ClearList(true);
					List<ItemOption> jewelOptions = new List<ItemOption>();

					addAttackGroupSlot(PropertyPrefab, Properties);
					foreach(ItemOption jewelOption in _itemInfo.options)
					{
						// optionNo 1 and 3 go under the attack header, 2 and 4 under the defense
						// header; other numbers are not listed.
						if(jewelOption.optionNo == 1 || jewelOption.optionNo == 3)
							jewelOptions.Add(jewelOption);
					}
					FillOptionList(PropertyPrefab, Properties, jewelOptions, null, false, 0, 0, false);

					jewelOptions.Clear();
					addDefenseGroupSlot(PropertyPrefab, Properties);
					foreach(ItemOption jewelOption in _itemInfo.options)
					{
						if(jewelOption.optionNo == 2 || jewelOption.optionNo == 4)
							jewelOptions.Add(jewelOption);
					}
					FillOptionList(PropertyPrefab, Properties, jewelOptions, null, false, 0, 0, false);
				}
				else
					FillOptionList(PropertyPrefab, Properties, _itemInfo.options);
			}
			else
			{
				// Same iid on both sides means the same item before and after a change, which
				// switches the diff matching to optionNo.
				FillOptionList(PropertyPrefab, Properties, _itemInfo.options, withInfo.options, (_itemInfo.iid == withInfo.iid));
			}
			// only dungeon selection
			if (OptionalOption.Length > 0)
			{
				// A non-empty OptionalOption adds one text row at the top of the list.
				ItemDetailListItemContainer optionalOption = Properties.CreateItem(PropertyPrefab, 0) as ItemDetailListItemContainer;
				optionalOption.InitAsOptionalOption (OptionalOption);
			}
			bool all_options_active = false;
			// Set rows are appended only when set data exists for the setId, and the set icon
			// shows only then.
			if(_itemData.setId > 0)
			{
				SetItemInfo info = PridaRix.JDGameData.GetSetItemInfo(_itemData.setId);
				if(null != info)
				{
					FillSetOptionList(PropertyPrefab, Properties, info);
					all_options_active = true;
				}
			}
			if(null != ItemSetIcon)
				ItemSetIcon.SetActive(all_options_active);
			// Runs last so the alternating backgrounds cover every row added above.
			FinishOptionList(Properties);
			Properties.ScrollToItem(0, 1.0f);
		}
		/// <summary>
		/// Fills the value row with an option's name and value, plus its formatted diff when
		/// value_diff is nonzero.
		/// </summary>
		private void MainValueSet(ItemData.OptionName option_type, int value, int value_diff)
        {
			string value_string = string.Empty;
			string temp_string  = string.Empty;
			string str = string.Empty;

			ValueTitle.gameObject.SetActive(true); /// 주옵션

			// OptionString returns the title text and the value text through its out parameters.
			ItemData.OptionString(option_type, value, out value_string, out str);
            ValueTitle.Text = value_string;
                    
			ValueValue.gameObject.SetActive(true);
			// temp_string stays empty for a zero diff, so only the value text appears.
			if(value_diff != 0){
				ItemData.OptionDiffString(option_type, value_diff, out temp_string);
			}
			ValueValue.Text = str + temp_string;
        }


		//////////////////////////////////
		//	Static Methods
		public static void FillSetOptionList(GameObject prefab, UIScrollList list, SetItemInfo info, bool all_active = false)
		{
			// Adds a separator row, a title row, then one row per set effect; returns nothing.
			int maxPieceCount = (int)info.maxPieceCount;

			ItemDetailListItemContainer listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
			listItem.InitAsLine();			

			// The title row is created before the effect rows, so it sits above them, but is
			// initialized only after the loop.
			listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
			for (int i = 0; i < info.options.Count; ++i)
			{ 
				ItemOption o = info.options[i];
				// optionsPiece is read in parallel with options, so it needs at least as many
				// entries.
				int levelNeed = (int)info.optionsPiece[i];

				ItemDetailListItemContainer effectItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
				effectItem.InitAsSetEffect(o, levelNeed, maxPieceCount, all_active);
			}			
			
			listItem.InitAsSetTitle(info.setId, (int)info.pieceCount, maxPieceCount);

		}

		static public void FinishOptionList(UIScrollList list)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				ItemDetailListItemContainer listItem = list.GetItem(i) as ItemDetailListItemContainer;
				// Alternates background tiles 0,1,0,1 by row position.
				listItem.StatBackground.TileIndex = ( i % 2 );
			}
		}

		/// <summary>
		/// Adds a header row, then inherent range rows; a nonzero option_type keeps only options
		/// with that optionNo.
		/// </summary>
		public static void FillUniqueOptionList(GameObject prefab, UIScrollList list, List<ItemOption> options, int option_type = 0)
		{
			ItemDetailListItemContainer label = list.CreateItem(prefab) as ItemDetailListItemContainer;
            label.InitAsOptionalOption(TorchStringTable.Instance.GetString("shop_gacha_inherent_option"));

			foreach (ItemOption o in options)
            {
				if( option_type != 0 && option_type != o.optionNo )
				{
					continue;
				}
				ItemDetailListItemContainer listItem = list.CreateItem(prefab) as ItemDetailListItemContainer;
				listItem.InitAsInherentRange(o, 0);
			}
		}
		/// <summary>
		/// Returns the number of rows in the whole list, including rows that were there before when
		/// clear_list is false.
		/// </summary>
		public static int FillOptionList(GameObject prefab, UIScrollList list, List<ItemOption> options, List<ItemOption> withOptions = null, bool forOptionChange = false, uint option_number = 0, int option_show_type = 0, bool clear_list = true)
		{
			if (clear_list)
				list.ClearList(true);

			List<ItemOption> optionPool = new List<ItemOption>();
			foreach (ItemOption o in options)
			{
				// A nonzero option_number keeps only showType 1 options with that optionNo.
				if (option_number != 0 && (option_number != o.optionNo || o.showType != 1))
				{
					continue;
				}
				// A nonzero option_show_type keeps only options of that showType.
				if (option_show_type != 0 && option_show_type != o.showType)
				{
					continue;
				}

				// Sockets and jewels become slot rows right away, in option order, before the
				// sorted pool is added.
				if (o.index == (uint)ItemData.OptionName.JEWEL_SOCKET)
				{
					addEmptySlot(prefab, list, o);
				}
				else if (o.jewelItemType != 0)
				{
					ItemData jewelItemData = JDItemTable.GetItemData(o.jewelItemType);
					int iconIndex = (int)UIConst.Menu.GetJewelCategoryToIcon(jewelItemData.category);
					// A jewel whose category maps to icon 0 gets no row and is not pooled either,
					// so it does not appear in the list.
					if (iconIndex == 0)
					{ // Rune is no icon
						iconIndex = -1;
					}
					else
					{
						addFillSlot(prefab, list, o, iconIndex);
					}
				}
				else
				{
					optionPool.Add(o);
				}
			}

			// Sorts by showType descending, then by index ascending. With showTypes 3, 2 and 1,
			// the 3s are appended first, then the 2s and after them the 1s are each inserted at
			// the top, giving rows: 1s, 2s, slot rows, 3s.
			optionPool.Sort(delegate(ItemOption x, ItemOption y)
			{
				if (x.showType != y.showType)
				{
					return (int)(y.showType - x.showType); // comb 2 > def&boss 1 > normal 3 
				}
				else
				{
					return (int)(x.index - y.index); 
				}
			});

			if (null == withOptions)
			{
				foreach (ItemOption o in optionPool)
				{
					// When appending to an existing list, force_last_attach keeps showType 1 and 2
					// rows under their group header instead of putting them at the top.
					addOption(prefab, list, o, 0, !clear_list);
				}
			}
			else
			{
				foreach (ItemOption o in optionPool)
				{
					int diff = 0;

					// In option-change mode, showType 1 options are matched by optionNo; the first
					// match gives the diff, and no match leaves it 0.
					if (forOptionChange && o.showType == 1) // for now only override
					{
						foreach (ItemOption wo in withOptions)
						{
							if (wo.optionNo == o.optionNo)
							{
								diff = o.val - wo.val;
								break;
							}
						}
					}
					else
					{
						// Otherwise the match needs the same index and showType and a with-option
						// that is not a jewel; e.g. val 30 against 25 gives diff 5.
						foreach (ItemOption wo in withOptions)
						{
							if (wo.index == o.index && wo.showType == o.showType && wo.jewelItemType == 0)
							{
								diff = o.val - wo.val;
								break;
							}
						}
					}

					addOption(prefab, list, o, diff, false);
				}
			}
			return list.Count;

		}

		/// <summary>
		/// Same split and sort as FillOptionList, without filters or diffs; it always clears the
		/// list first and adds range rows.
		/// </summary>
		public static void FillOptionRangeList(GameObject prefab, UIScrollList list, List<ItemOption> options)
		{
			list.ClearList(true);

			List<ItemOption> optionPool = new List<ItemOption>();
			foreach (ItemOption o in options)
			{
				if (o.index == (uint)ItemData.OptionName.JEWEL_SOCKET)
				{
					addEmptySlot(prefab, list, o);
				}
				else if (o.jewelItemType != 0)
				{
					ItemData jewelItemData = JDItemTable.GetItemData(o.jewelItemType);
					int iconIndex = (int)UIConst.Menu.GetJewelCategoryToIcon(jewelItemData.category);
					if (iconIndex == 0)
					{ // Rune is no icon
						iconIndex = -1;
					}
					else
					{
						addFillSlot(prefab, list, o, iconIndex);
					}
				}
				else
				{
					optionPool.Add(o);
				}
			}

			optionPool.Sort(delegate(ItemOption x, ItemOption y)
			{
				if (x.showType != y.showType)
				{
					return (int)(y.showType - x.showType); // comb 2 > def&boss 1 > normal 3 
				}
				else
				{
					return (int)(x.index - y.index); 
				}
			});

			foreach (ItemOption o in optionPool)
			{
				addRangeOption(prefab, list, o);
			}

		}
	}
}
