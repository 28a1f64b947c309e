/*
 * Fills one row of the catalogue list: Set looks up the item by number, shows its display name and
 * a description keyed by that number, places its icon and then calls ScanChildren.
 */
using UnityEngine;
using PridaRix;

public class ItemBibleListContainer : UIListItemContainer
{
    private const string ITEM_DESC_SECTION = "item_bible_desc_section_";

    public SpriteText _itemName;
    public SpriteText _itemDesc;
    public Transform _imagePlace;

    private TorchItemDef.ItemData itemData;

    public void Clear()
    {
        itemData = null;       
    }

    public void Set(uint itemNum)
    {
        Clear();

        TorchStringTable table = TorchStringTable.Instance;
        itemData = JDItemTable.GetItemData(itemNum);

        _itemName.Text = itemData.displayName;
        // For example, item 1203 reads the key item_bible_desc_section_1203.
        _itemDesc.Text = table.GetString(ITEM_DESC_SECTION + itemNum.ToString());

        InventoryController.CreateAndPlaceInvenIcon(_imagePlace, itemData, TorchItemDef.ItemIconType.IconType_ItemBible);

        ScanChildren();
    }    
}
