/*
 * Lists looted items in a fixed array of entries. ItemEntry.Refresh fills entries in order: first
 * item 900005 with the campaign's looted gold as its count, then each stacked looted item that is
 * in the item table and not of the Gold category. It stops when the entries run out, and leftover
 * entries are cleared. Apply rescans the container's children.
 */
using UnityEngine;
using System.Collections.Generic;


public class PassResultListItem : UIListItemContainer
{
	#region Inspector Variables
    public TileButtonHandler _actionButton;
    public ItemEntry[] m_arItemEntries;
	#endregion

    public void Apply(List<obritia.Common.ItemInfo> itemInfo)
    {
        ScanChildren();
    }

    #region Local definitions
    [System.Serializable]
    public class ItemEntry
    {
        public Transform Panel;
        public SpriteText ItemName;
        public AutoSimpleSprite GradeBackground;
        public Transform IconPlaceholder;
        /// <summary>
        /// x position an entry's panel moves to when assigned with position true; Clear moves it
        /// back to 0.
        /// </summary>
        public float DefaultPosition;

        private bool assigned = false;

        public bool Assigned
        {
            get { return assigned; }
        }

        /// <summary>
        /// The colored name is formatted from the given ItemInfo, so that item's own fields shape
        /// the label.
        /// </summary>
        public void Assign(obritia.Common.ItemInfo itemInfo, TorchItemDef.ItemData itemData, TorchItemDef.ItemIconType iconType, bool position = true)
        {
            assignImpl(itemData, iconType, position, TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true));
        }

        /// <summary>
        /// Builds the colored name from grade and display name with status NONE and the given stack
        /// count, for example the looted gold total.
        /// </summary>
        public void Assign(TorchItemDef.ItemData itemData, TorchItemDef.ItemIconType iconType, int stackCount = 1, bool position = true)
        {
            string itemName = TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, obritia.Common.ItemStatus.NONE, (uint)stackCount, itemData.IsGemGoldBP());
            assignImpl(itemData, iconType, position, itemName);
        }

        /// <summary>
        /// The grade background tile is the grade's integer value, so grade 2 selects tile 2.
        /// </summary>
        private void assignImpl(TorchItemDef.ItemData itemData, TorchItemDef.ItemIconType iconType, bool position, string itemName)
        {
            Panel.gameObject.SetActive(true);
            if (position == true)
            {
                Vector3 localPos = Panel.transform.localPosition;
                localPos.x = DefaultPosition;
                Panel.transform.localPosition = localPos;
            }
            ItemName.Text = itemName;
            GradeBackground.TileIndex = (int)itemData.grade;
            InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, iconType);

            assigned = true;
        }

        public void Clear(bool position = true)
        {
            Panel.gameObject.SetActive(false);
            if (position == true)
            {
                Vector3 localPos = Panel.transform.localPosition;
                localPos.x = 0;
                Panel.transform.localPosition = localPos;
            }
            InventoryController.ClearPrevIcon(IconPlaceholder);

            assigned = false;
        }

        /// <summary>
        /// Returns true when at least one entry was filled. Gold goes first, so it takes entry 0
        /// whenever any was looted.
        /// </summary>
        public static bool Refresh(ItemEntry[] entries)
        {
            int entryID = 0;
            bool bNoItem = false;

            int tmpTotalGold = CampaignManager.Instance.LootedGold;
            if (0 < tmpTotalGold)
            {
                entries[entryID++].Assign(PridaRix.JDItemTable.GetItemData(900005), TorchItemDef.ItemIconType.IconType_Inven, tmpTotalGold);
                bNoItem = true;
            }

            // 상단 'GOLD'표시를 사용함으로 골드는 제외
            foreach (obritia.Common.ItemInfo loot in CampaignManager.Instance.GetStackedLootedItems(true))
            {
                // Items missing from the table or of Gold category are skipped without using an
                // entry.
                TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(loot.itemType);
                if (null == itemData)
                {
                    continue;
                }

                if (itemData.category == TorchItemDef.ItemCategory.Gold)
                {
                    continue;
                }

                // Stops once every entry is used, so extra loot is not listed.
                if (entryID >= entries.Length)
                {
                    break;
                }

                entries[entryID++].Assign(loot, itemData, TorchItemDef.ItemIconType.IconType_Inven);
                bNoItem = true;
            }

            // Clears the remaining entries, resetting their x to 0 and removing their icons.
            for (; entryID < entries.Length; ++entryID)
            {
                entries[entryID].Clear();
            }

            return bNoItem;
        }
    }
	#endregion
}
