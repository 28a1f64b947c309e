/*
 * Before the base loading screen appears, fills each configured item panel. Option and enchant
 * counts greater than zero use localized format strings, and zero or less shows "-". Each panel
 * also gets an inventory icon for its first IconSet entry, converted to the selected character
 * class. The icon is moved onto the cut-scene layer so the restricted UI camera renders it. The
 * base Show runs last.
 */
using UnityEngine;

public class LoadingItemController : LoadingController
{
	[System.Serializable]
	public class ItemPanel
	{
		public Transform IconPlaceholder;
		public SpriteText OptionValue;
		public int OptionCount;
		public SpriteText EnchantValue;
		public int EnchantCount;
		public int[] IconSet;
	}
	
	
	public ItemPanel[] _itemPanels;
	
	
	const int ICON_SET_SIZE = 3;
	
	
	/// <summary>
	/// ロード画面表示
	/// </summary>
	/// <param name="isIntro"></param>
	public override void Show(bool isIntro = false)
	{
		// パネル
		TorchStringTable table = TorchStringTable.Instance;
		string fmtOption = table.GetString("loading_item_option_f");
		string fmtEnchant = table.GetString("loading_item_enchant_f");
		foreach (ItemPanel itemPanel in _itemPanels)
		{
			itemPanel.OptionValue.Text = itemPanel.OptionCount > 0 ?
				string.Format(fmtOption, itemPanel.OptionCount) : "-";
			itemPanel.EnchantValue.Text = itemPanel.EnchantCount > 0 ?
				string.Format(fmtEnchant, itemPanel.EnchantCount) : "-";
			// Only IconSet[0] is read, so each panel needs at least one entry.
			uint itemID = TorchItemDef.ItemData.ChangeItemClass((uint)itemPanel.IconSet[0], PridaRix.JDGameData.GetSelCharClassType());
			GameObject icon = InventoryController.CreateAndPlaceInvenIcon(itemPanel.IconPlaceholder, PridaRix.JDItemTable.GetItemData(itemID), TorchItemDef.ItemIconType.IconType_Inven);
			icon.layer = TorchCharacterController.uiCutSceneLayer;
		}
		
		// ベース
		base.Show(isIntro);
	}
}
