/*
 * Builds and refreshes the selected character's inventory screen: the equipped slots with
 * durability warnings and a summed level, a two-per-row list of bag items, a separate
 * discount-ticket list, and the action buttons for the selected item. reloadInven rebuilds the
 * sorted lists and the iid map from JDGameData when data is dirty or a rebuild is forced;
 * otherwise it only refreshes the panels whose iids are in _dirtyItems. It then flags the equipped
 * slots and stat details for refresh. Repair, sell and break flows open dialogs and run coroutines
 * that send one RPC each, checking the _inTransaction and _tempDB guards. On success they update
 * JDGameData, remove the item's panel and refresh the list, the size text and the buttons.
 */
using obritia.Common;
using PridaRix;
using System.Collections;
using System.Collections.Generic;
using TorchItemDef;
using UnityEngine;
using obritia.Game;

public partial class InventoryController : BottomMenuController
{
    /// <summary>
    /// Visits each category from Weapon to Seal, shows or clears the matching slot, sets its repair
    /// marker from durability, and writes the summed item level to _levelSlot. It returns at once
    /// unless _needRefreshEquipped is set or forced is true, and it clears that flag when done.
    /// </summary>
    void refreshEquipped(bool forced)
    {
        if (!_needRefreshEquipped && !forced)
            return;

        // Only items that reach the end of the loop add their level; empty slots and items skipped
        // by a continue add nothing.
        int level = 0;
        // MaxValue means no item is in that durability state; triggerRepairAll compares against
        // it. When several items qualify, the last category in loop order is kept.
        _redDurabilityCategory = ItemCategory.MaxValue;
        _yellowDurabilityCategory = ItemCategory.MaxValue;
        // Depends on enum order: every ItemCategory value numerically between Weapon and Seal is
        // visited, and any value without a slot below reaches the default branch.
        for (ItemCategory category=ItemCategory.Weapon;category<=ItemCategory.Seal;++category)
        {
            SlotInfo slot = null;
            ItemInfo itemInfo = JDGameData.GetSelCharEquipedItem(category);

            switch(category)
            {
                case ItemCategory.Weapon:
                    slot = _weaponSlot;
                    break;

                case ItemCategory.Cloth_Hair:
                    slot = _helmetSlot;
                    break;

                case ItemCategory.Cloth_Body:
                    slot = _armorSlot;
                    break;

                case ItemCategory.Cloth_Gloves:
                    slot = _glovesSlot;
                    break;

                case ItemCategory.Cloth_Boots:
                    slot = _shoesSlot;
                    break;

                case ItemCategory.Amulet:
                    slot = _necklaceSlot;
                    break;

                case ItemCategory.Ring:
                    slot = _ringSlot;
                    break;

                case ItemCategory.Talisman:
                    slot = _amuletSlot;
                    break;

                case ItemCategory.Wing:
                    slot = _wingSlot;
                    break;

                case ItemCategory.Seal:
                    slot = _sealSlot;
                    break;

                // Inside a switch, continue moves the enclosing for loop to the next category, so
                // unmapped categories never touch a slot.
                default:
                    continue;
            }


            // An empty category clears its slot and contributes no level or repair state.
            if (itemInfo == null)
            {
                slot.Clear();
                continue;
            }

            // The data is looked up even when the slot already shows this item, because its
            // category is needed for the durability markers below.
            ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
            // This is a reference comparison: Show runs only when the slot holds a different
            // ItemInfo object. If the lookup fails for a new item, the slot keeps its previous
            // content and the item adds no level.
            if(slot.Info != itemInfo)
            {
                if(itemData == null)
                    continue;

                slot.Show(itemInfo,itemData);
            }

            // Items with a maxDurability of zero or less never get a repair marker.
            if (itemInfo.maxDurability > 0)
            {
                // Red means below an absolute 10 points; yellow means below about a third of the
                // maximum, where 0.5 is added and the result is truncated. For a max of 100:
                // 100.5/3 = 33.5, which truncates to 33, so durability 10 to 32 is yellow and 33
                // or more shows nothing. For a max of 20 the threshold is 6, under the red cut, so
                // such items go straight from no marker to red.
                if (itemInfo.durability < 10)
                {
                    slot.SetRepair(SlotInfo.RepairType.TYPE_RED);
                    _redDurabilityCategory = itemData.category;
                }
                else if (itemInfo.durability < (int)(((float)itemInfo.maxDurability + 0.5f) / 3.0f))
                {
                    slot.SetRepair(SlotInfo.RepairType.TYPE_YELLOW);
                    _yellowDurabilityCategory = itemData.category;
                }
                else
                {
                    slot.SetRepair(SlotInfo.RepairType.TYPE_NONE);
                }
            }
            else
            {
                slot.SetRepair(SlotInfo.RepairType.TYPE_NONE);
            }
            level += (int)itemInfo.itemLevel;
        }

        // The level text is written even when no slot is filled, showing 0.
        UIUtility.SetTextWithIconOnLeft(_levelSlot,level);
        _needRefreshEquipped = false;

        // Runs only when a refresh actually happened; the early return at the top skips it.
        refreshEquippedWithSelected();
    }

    /// <summary>
    /// Discount tickets always use the default comparer whatever the sort type. The main list picks
    /// its comparer from _sortInvenType, and any unlisted value falls back to sortInvenAll. This
    /// must run before panels are assigned in reloadInven, because on-screen order follows list
    /// order.
    /// </summary>
    void sortInvenWithType()
    {
        // 할인권 정렬 초기화
        _sortedDiscountTicket.Sort(sortInvenDefault);

        switch (_sortInvenType)
        {
            case SortInvenType.SORT_INVEN_WEAPON:
                _sortedInven.Sort(sortInvenWeapon);
                break;

            case SortInvenType.SORT_INVEN_ARMOR:
                _sortedInven.Sort(sortInvenArmor);
                break;

            case SortInvenType.SORT_INVEN_ACCESSORY:
                _sortedInven.Sort(sortInvenAccessory);
                break;

            case SortInvenType.SORT_INVEN_ETC:
                _sortedInven.Sort(sortInvenETC);
                break;

            default:
                _sortedInven.Sort(sortInvenAll);
                break;
        }
    }

    /// <summary>
    /// Empties both scroll lists so that reloadInven rebuilds every row from scratch after the
    /// sorted lists have been refilled.
    /// </summary>
    void clearInvenItemPool()
    {
        _invenList.ClearList(true);
        _discountTicketList.ClearList(true);
    }

    /// <summary>
    /// Creates a row container in the main list and hooks onInvenClick to it. Each container
    /// carries two item panels, Top and Bottom, which reloadInven fills in order.
    /// </summary>
    InvenItemListItemContainer getFromCachedInvenItem()
    {
        InvenItemListItemContainer invenItem = _invenList.CreateItem(_invenItemPrefab) as InvenItemListItemContainer;
        invenItem.ClickHandler += onInvenClick;
        invenItem.Init(true);

        return invenItem;
    }

    /// <summary>
    /// Identical to getFromCachedInvenItem except that the container is created in the
    /// discount-ticket list.
    /// </summary>
    InvenItemListItemContainer getFromCachedDiscountTicket()
    {
        InvenItemListItemContainer invenItem = _discountTicketList.CreateItem(_invenItemPrefab) as InvenItemListItemContainer;
        invenItem.ClickHandler += onInvenClick;
        invenItem.Init(true);

        return invenItem;
    }

    /// <summary>
    /// Removes the container from the main list only; the discount-ticket list is not touched.
    /// </summary>
    void moveToInvenItemCache(InvenItemListItemContainer item)
    {
        _invenList.RemoveItem(item, true);
    }

    /// <summary>
    /// Records the selection by iid before any rebuild, because a rebuild discards the panels and
    /// resets _selectedInvenPanel. A pending _needSelectedIID takes priority over the current
    /// selection and is consumed. With keepSelection false, nothing is reselected and the list
    /// scrolls to the top.
    /// </summary>
    public void reloadInven(bool force, bool keepSelection = true)
    {
        ulong selectedIID = 0;
        if (keepSelection)
        {
            if (_needSelectedIID > 0)
            {
                selectedIID = _needSelectedIID;
                _needSelectedIID = 0;
            }
            else if (_selectedInvenPanel != null)
            {
                selectedIID = _selectedInvenPanel.ItemInfo.iid;
            }
        }

        // A full rebuild happens when the global inventory is dirty, a local refresh was
        // requested, or force is set. Otherwise only panels whose iids were collected in
        // _dirtyItems are refreshed in place.
        if (JDGameData.DirtyInven || _needInvenRefresh || force)
        {
            InvenItemListItemContainer invenItem = null;

            _sortedInven.Clear();
            _mappedInven.Clear();
            _sortedDiscountTicket.Clear();

            List<ItemInfo> items = JDGameData.GetSelectedCharData().items;
            foreach(ItemInfo itemInfo in items)
            {
                ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
                if (itemData == null)
                    continue;

                // Hidden, avatar and zero-stack items get no entry at all, so neither the partial
                // refresh nor reselection can reach them.
                if (itemData.hideInven || itemData.IsAvatar() || itemInfo.stackCount < 1)
                    continue;

                InvenItemForSort invenItemSort = new InvenItemForSort(itemInfo, itemData);
                if (itemData.category == ItemCategory.Discount_Ticket)
                {
                    _sortedDiscountTicket.Add(invenItemSort);
                }
                else
                {
                    _sortedInven.Add(invenItemSort);
                }

                // Items with iid 0 are shown but not mapped, so they cannot be refreshed or
                // reselected by iid. Dictionary.Add throws on a repeated key, so iids must be
                // unique here.
                if (itemInfo.iid > 0)
                {
                    _mappedInven.Add(itemInfo.iid,invenItemSort);
                }
            }

            // The flags are cleared only after the data has been collected. The equipped slots and
            // stat details are then marked so their own refreshes rebuild from the new data.
            JDGameData.DirtyInven = false;
            _needInvenRefresh = false;
            _needRefreshEquipped = true;
            _needStatDetailRefresh = true;

            // Sorting must come before panel assignment so the rows follow the chosen order.
            sortInvenWithType();
            
            clearInvenItemPool();
            // The old panels were discarded by the clear, so any reference to one is dropped.
            _selectedInvenPanel = null;
            
            // Puts two items in each row: even indexes create a new container and fill its Top
            // panel, and odd indexes fill the Bottom panel of the container just made. Items 0 and
            // 1 share row one and item 2 starts row two. With an odd count, the last row's Bottom
            // panel gets no item here.
            int idx = 0;
            foreach (InvenItemForSort invenItemSort in _sortedInven)
            {
                InvenItemListItemContainer.InvenItemInfo itemInfo = null;
                if ((idx++ % 2) == 0)
                {
                    invenItem = getFromCachedInvenItem();
                    itemInfo = invenItem.Top;
                }
                else
                {
                    itemInfo = invenItem.Bottom;
                }

                // The panel is stored on the sort entry so that later lookups by iid through
                // _mappedInven reach the on-screen panel.
                invenItemSort.panel = itemInfo;
                itemInfo.Show(invenItemSort.itemInfo,invenItemSort.itemData,null);
            }

            // Resetting idx makes the ticket list start its own first row, with the same
            // two-per-row layout.
            idx = 0;
            foreach (InvenItemForSort invenDiscountTicket in _sortedDiscountTicket)
            {
                InvenItemListItemContainer.InvenItemInfo itemInfo = null;
                if ((idx++ % 2) == 0)
                {
                    invenItem = getFromCachedDiscountTicket();
                    itemInfo = invenItem.Top;
                }
                else
                {
                    itemInfo = invenItem.Bottom;
                }

                invenDiscountTicket.panel = itemInfo;
                itemInfo.Show(invenDiscountTicket.itemInfo, invenDiscountTicket.itemData, null);
            }

            // Repairs are computed from _sortedInven only, so discount tickets never count.
            rebuildRepairs();
        }
        else
        {
            // On the partial path, dirty iids that are not in the map are ignored.
            foreach(ulong iid in _dirtyItems)
            {
                InvenItemForSort invenItemSort;
                if (_mappedInven.TryGetValue(iid,out invenItemSort))
                {
                    invenItemSort.panel.Refresh();
                }
            }
        }

        // Cleared on both paths; after a full rebuild, every pending iid was already covered.
        _dirtyItems.Clear();

        // Only the list of the current tab is scrolled and gets its selection restored.
        UIScrollList invenList = _tapState == TapState.TAP_EQUIPMENT ? _invenList : _discountTicketList;
        invenList.UpdateCamera();
        // Reselects the remembered item when it still exists, then scrolls to its row container. A
        // selection whose item disappeared leaves the scroll position unchanged.
        if (keepSelection && selectedIID > 0)
        {
            InvenItemForSort invenItemSort;
            if (_mappedInven.TryGetValue(selectedIID,out invenItemSort))
            {
                if(invenItemSort.panel.Selected == false) invenItemSort.panel.Select();
                invenList.ScrollToItem(invenItemSort.panel.Parent,1.0f);
            }
        }
        else
        {
            // Scrolls to the top when no selection is kept, including when keepSelection is true
            // but nothing was selected.
            invenList.ScrollListTo(0.0f);
        }

        refreshInvenSize();
    }

    void refreshInvenSize()
    {
        uint curInvenSize = JDGameData.CurInvenSize;
        uint maxInvenSize = JDGameData.MaxInvenSize;
        // The count turns red only when it exceeds the capacity: 105/100 is red, while 100/100
        // stays white.
        _invenSizeValue.Text = (curInvenSize > maxInvenSize ? TorchColorTag.Red : TorchColorTag.White)+ string.Format("{0}/{1}",curInvenSize,maxInvenSize);
    }

    /// <summary>
    /// Collects the iids and the summed gold price of items that are equipable, equipped and below
    /// maximum durability; unequipped bag items are ignored. showRepairDialog displays the total,
    /// and startProcessRepair checks it against gold.
    /// </summary>
    void rebuildRepairs()
    {
        _repairs.Clear();
        _repairPrice = 0;
        foreach (InvenItemForSort invenItemSort in _sortedInven)
        {
            if (!invenItemSort.itemData.IsEquipable() ||
                invenItemSort.itemInfo.durability >= invenItemSort.itemInfo.maxDurability ||
                invenItemSort.itemInfo.status != ItemStatus.EQUIPED)
            {
                continue;
            }

            _repairs.Add(invenItemSort.itemInfo.iid);
            _repairPrice += invenItemSort.itemData.GetRepairGoldPrice(invenItemSort.itemInfo);
        }
    }
    
    /// <summary>
    /// Sets the label and enabled state of each action button from the selected panel's item. The
    /// repair-all button's visibility depends only on _repairs. With nothing selected, the labels
    /// are reset and every item action is disabled.
    /// </summary>
    void refreshInvenWithSelected()
    {
        bool hasRepairItem = _repairs.Count > 0;

        _repairButton.gameObject.SetActive(hasRepairItem);
        
        TorchStringTable st = TorchStringTable.Instance;
        if (_selectedInvenPanel != null)
        {
            ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
            ItemData itemData = _selectedInvenPanel.ItemData;

            bool isEquiped = itemInfo.status == ItemStatus.EQUIPED;
            bool isLock = UIUtility.IsItemLock(_selectedInvenPanel.ItemInfo.iid);
            bool isDiscountTicket = itemData.IsDiscountTicket();
            bool hasJewelItem = false;
            bool isEpicPlus = (itemData.IsEquipable() && itemData.grade >= ItemData.Grade.EPIC);
            
            // Selling is blocked for equipped items, discount tickets and locked items.
            UIUtility.SetButtonEnabled(_sellButton,!isEquiped && !isDiscountTicket && !isLock);

            // Equipable items of Epic grade or higher are broken rather than sold (see
            // OnButtonSell), so the price row is hidden and the label changes. The price and the
            // two-line label appear only for unequipped items that can be sold.
            _sellPriceValue.gameObject.SetActive(!(isEquiped || isEpicPlus));
            string sellText = isEpicPlus ? st.GetString("inven_break") : st.GetString("inven_sell");

            if (isEquiped || isEpicPlus)
            {
                _sellButton.Text = sellText;
            }
            else
            {
                _sellButton.Text = sellText+"\n ";
                UIUtility.SetTextWithIconOnLeft(_sellPriceValue,itemData.GetSellGoldPrice(itemInfo));
            }

            // The jewel button is enabled if any option has index 34 or a non-zero jewelItemType;
            // the scan stops at the first match.
            foreach(ItemOption option in itemInfo.options)
            {
                if (option.index == 34 || option.jewelItemType != 0)
                {
                    hasJewelItem = true;
                    break;
                }
            }
            UIUtility.SetButtonEnabled(_jewelButton, hasJewelItem);

            // Evolving takes precedence over enchanting: an evolvable item relabels the button,
            // always enables it and turns on the glow.
            bool itemEvolvable = itemData.IsEvolvable(itemInfo);
            if (itemEvolvable)
            {
                _enchantButton.Text = st.GetString("inven_evolve");
                UIUtility.SetButtonEnabled(_enchantButton, true);

                _evolveGlow.SetActive(true);
            }
            else
            {
                _enchantButton.Text = st.GetString("inven_enchant");

                _evolveGlow.SetActive(false);
                UIUtility.SetButtonEnabled(_enchantButton, itemData.IsEnchantable(itemInfo));
            }

            UIUtility.SetButtonEnabled(_lockButton, true);
            SetLockButtonState(isLock);

            // Label priority: identify for unidentified items, then unequip for equipped wings,
            // then equip. The equip button is enabled only for unequipped equipable items, so an
            // equipped non-wing item cannot be acted on from here.
            if (itemInfo.status == ItemStatus.NEED_IDENTIFY)
            {
                UIUtility.SetButtonEnabled(_equipButton, true);
                _equipButton.Text = st.GetString("inven_identify");
            }
            else if (itemData.IsWing() && isEquiped)
            {
                UIUtility.SetButtonEnabled(_equipButton, true);
                _equipButton.Text = st.GetString("inven_unequip");
            }
            else
            {
                UIUtility.SetButtonEnabled(_equipButton, !isEquiped && itemData.IsEquipable());
                _equipButton.Text = st.GetString("inven_equip");
            }

            UIUtility.SetButtonEnabled(_infoButton, itemData.IsEquipable() || itemData.IsJewel());
            // isEpicPlus already requires an equipable item, so this is in effect an
            // Epic-or-higher check.
            UIUtility.SetButtonEnabled(_optionButton, itemData.IsEquipable() && isEpicPlus);

            // Combining is considered only for evolvable accessories, weapons and clothing,
            // excluding wings, and only for grades from Magic through Ancient.
            if ((itemData.IsEvolveAbleAccessory() || itemData.IsWeapon() || itemData.IsCloth()) &&
                !itemData.IsWing() &&
                (itemData.grade >= ItemData.Grade.MAGIC && itemData.grade <= ItemData.Grade.ANCIENT))
            {
                // Within the eligible group, other items must be at their maximum enchant level,
                // while evolvable accessories qualify at any enchant level.
                if((itemInfo.enchantLevel == itemInfo.maxEnchantLevel || itemData.IsEvolveAbleAccessory()))
                {
                    // The button state and the glow are decided separately. The button is enabled
                    // unless the item is locked or is an Epic-or-higher seal below level 50.
                    // combineButtonEnabled drives only the glow and is also false for equipped
                    // items. For example, an unlocked equipped level 70 Legend weapon at max
                    // enchant gets an enabled button but no glow.
                    bool combineButtonEnabled = true;

                    if (isLock)
                    {
                        UIUtility.SetButtonEnabled(_combineButton, false);
                    }
                    else if (itemData.IsSeal() && itemData.grade >= ItemData.Grade.EPIC)
                    {
                        if (itemInfo.itemLevel < 50)
                        {
                            UIUtility.SetButtonEnabled(_combineButton, false);
                        }
                        else
                        {
                            UIUtility.SetButtonEnabled(_combineButton, true);
                        }
                    }
                    else
                    {
                        UIUtility.SetButtonEnabled(_combineButton, true);
                    }

                    if (itemInfo.status == obritia.Common.ItemStatus.EQUIPED || isLock)
                    {
                        combineButtonEnabled = false;
                    }

                    // A Legend item shows the glow only at level 65 or above and only with at
                    // least one option whose showType is 1.
                    if (itemData.grade == ItemData.Grade.LEGEND)
                    {
                        bool isExpanded = false;

                        // 전설템 레벨65 이상, 엑스트라 옵션 있으면
                        // 합성 표시를 해줍니다.
                        if (itemInfo.itemLevel < 65)
                        {
                            combineButtonEnabled = false;
                        }

                        foreach (ItemOption itemOption in itemInfo.options)
                        {
                            if (itemOption.showType == 1)
                            {
                                isExpanded = true;
                                break;
                            }
                        }

                        // 일반 옵션만 있으면, 합성 표시를 꺼줍니다.
                        if (!isExpanded)
                        {
                            combineButtonEnabled = false;
                        }
                    }

                    _combineGlow.SetActive(combineButtonEnabled);
                }
                else
                {
                    UIUtility.SetButtonEnabled(_combineButton, false);

                    _combineGlow.SetActive(false);
                }
            }
            else
            {
                UIUtility.SetButtonEnabled(_combineButton,false);
                _combineGlow.SetActive(false);
            }

            // The ticket-use button is enabled only when the selection is a discount ticket.
            UIUtility.SetButtonEnabled(_discountTicketUseButton,itemData.IsDiscountTicket());
        }
        else
        {
            // Resets the labels to their default keys so that a previous evolve, break or identify
            // label does not remain.
            _sellButton.Text = st.GetString("inven_sell");
            _sellPriceValue.gameObject.SetActive(false);
            UIUtility.SetButtonEnabled(_sellButton,false);
            
            UIUtility.SetButtonEnabled(_jewelButton, false);
            
            _enchantButton.Text = st.GetString("inven_enchant");
            
            _evolveGlow.SetActive(false);
            UIUtility.SetButtonEnabled(_enchantButton, false);

            _equipButton.Text = st.GetString("inven_equip");
            UIUtility.SetButtonEnabled(_equipButton,false);
            
            UIUtility.SetButtonEnabled(_lockButton, false);
            UIUtility.SetButtonEnabled(_infoButton,false);
            UIUtility.SetButtonEnabled(_optionButton,false);

            UIUtility.SetButtonEnabled(_combineButton, false);
            _combineGlow.SetActive(false);
            UIUtility.SetButtonEnabled(_discountTicketUseButton,false);
        }

        // Runs on both branches so the equipped view always follows the current selection.
        refreshEquippedWithSelected();
    }

    void SetLockButtonState(bool is_lock)
    {
        AtlasMappedSprite sprite =_lockButton.GetComponent<AtlasMappedSprite>();
        sprite.TileIndex = is_lock ? 0 : 1; // 잠김 표시가 0번이라 이렇게 바꿈.
    }

    /// <summary>
    /// Switches to the equipment tab. For a filled slot, it moves the selection frame onto the slot
    /// and selects the matching panel in the main list; an empty slot only changes the tab. The
    /// frame is shown before the search, so it stays visible even if no row contains the item.
    /// </summary>
    void findEquipped(SlotInfo slot)
    {
        _tapState = TapState.TAP_EQUIPMENT;
        refreshTapButton();

        ItemInfo itemInfo = slot.Info;
        if (itemInfo == null)
        {
            return;
        }

        UIUtility.MoveToTransform2D(_slotSelectedFrame,slot.GradeBackground.transform);
        _slotSelectedFrame.gameObject.SetActive(true);
        
        // The loop breaks only after a Top or Bottom match; rows without the item reach continue.
        for(int i=0;i<_invenList.Count;++i)
        {
            InvenItemListItemContainer invenItemCon = _invenList.GetItem(i) as InvenItemListItemContainer;
            if(invenItemCon.Top.Contains(itemInfo))
            {
                invenItemCon.Top.Select();
            }
            else if(invenItemCon.Bottom.Contains(itemInfo))
            {
                invenItemCon.Bottom.Select();
            }
            else
            {
                continue;
            }
            break;
        }
    }

    /// <summary>
    /// Each slot handler passes its own field to findEquipped. In refreshEquipped, Talisman maps to
    /// _amuletSlot and Amulet maps to _necklaceSlot.
    /// </summary>
    void OnButtonSlotWeapon()
    {
        findEquipped(_weaponSlot);
    }
    
    void OnButtonSlotHelmet()
    {
        findEquipped(_helmetSlot);
    }
    
    void OnButtonSlotArmor()
    {
        findEquipped(_armorSlot);
    }
    
    void OnButtonSlotGloves()
    {
        findEquipped(_glovesSlot);
    }
    
    void OnButtonSlotShoes()
    {
        findEquipped(_shoesSlot);
    }
    
    void OnButtonSlotNecklace()
    {
        findEquipped(_necklaceSlot);
    }
    
    void OnButtonSlotRing()
    {
        findEquipped(_ringSlot);
    }
    
    void OnButtonSlotAmulet()
    {
        findEquipped(_amuletSlot);
    }

    void OnButtonSlotWing()
    {
        findEquipped(_wingSlot);
    }

    void OnButtonSlotSeal()
    {
        findEquipped(_sealSlot);
    }
    
    /// <summary>
    /// Does nothing while an RPC is running, when nothing needs repair, or while another dialog is
    /// held in _tempDB.
    /// </summary>
    void OnButtonRepairAll()
    {
        if (_inTransaction || _repairs.Count == 0 || _tempDB != null)
            return;

        showRepairDialog("inven_dialog_repair_all");
    }

    /// <summary>
    /// Opens a dialog with a fixed title, a body text from contentKey, and a confirm button showing
    /// _repairPrice as text captured when the dialog is built. The callback reads Result before
    /// DEFAULT_CALLBACK runs and clears _tempDB, which unblocks the guarded handlers. Only the YES
    /// result starts the repair.
    /// </summary>
    void showRepairDialog(string contentKey)
    {
        TorchStringTable st = TorchStringTable.Instance;

        _tempDB = DialogBackground.CreateClassicDialogBackground();
        _tempDB._TitleText.Text = st.GetString("inven_dialog_repair_all_title");
        _tempDB._ContentText.Text = st.GetString(contentKey);
        _tempDB._ContentWidth = 712f;

        _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(st.GetString("cancel"),"DIALOG_BACKGROUND_BACK",true),
            new DialogBackground.ButtonInfo(st.GetString("inven_repair_all"),"DIALOG_BACKGROUND_YES",true,
                216.0f,DialogBackground.InfoIconType.TYPE_GOLD,_repairPrice.ToString(),DialogBackground.InfoIconType.TYPE_NONE,null),
        };

        _tempDB._Callback = delegate(DialogBackground db)
        {
            string result = db.Result;
            DialogBackground.DEFAULT_CALLBACK(db);
            _tempDB = null;
            if (result.Equals("DIALOG_BACKGROUND_YES"))
            {
                startProcessRepair();
                return;
            }
        };

        _tempDB.Apply();
        _tempDB.Show(false);
    }

    /// <summary>
    /// Never runs during a tutorial. A pending _triggerRepairAll request is consumed once and
    /// passes through OnButtonRepairAll and its guards. Otherwise, when no dialog is open, at most
    /// one warning appears, red taking precedence over yellow, each gated by its own daily-check
    /// key. It relies on refreshEquipped having set the durability categories.
    /// </summary>
    void triggerRepairAll()
    {
        if (TutorialManager.Instance.IsRunning())
            return;

        if (_triggerRepairAll == true)
        {
            _triggerRepairAll = false;
            OnButtonRepairAll();
            return;
        }

        if (_tempDB == null)
        {
            if (_redDurabilityCategory != ItemCategory.MaxValue && !UIUtility.GetDailyChecked("inven_durability_red", true, true))
            {
                showRepairDialog("inven_dialog_repair_red_content");
            }
            else if (_yellowDurabilityCategory != ItemCategory.MaxValue && !UIUtility.GetDailyChecked("inven_durability_yellow", true, true))
            {
                showRepairDialog("inven_dialog_repair_yellow_content");
            }
        }
    }

    /// <summary>
    /// Compares gold with the total from rebuildRepairs before sending anything.
    /// </summary>
    void startProcessRepair()
    {
        if (JDGameData.Gold < _repairPrice)
        {
            ErrorDialog.ShowNotEnoughGold();
            return;
        }

        // The coroutine receives a separate copy, so a reload that clears _repairs during the
        // request does not change the list being repaired.
        List<ulong> repairs = new List<ulong>();
        repairs.AddRange(_repairs);

        StartCoroutine(Process_RepairItem(repairs,false));
    }

    /// <summary>
    /// When the daily skip flag is set, the item is sold at once. Otherwise the reusable sell
    /// dialog is filled with the name, icon and sell price, the checkbox is reset to unchecked
    /// (TileIndex 0), and onSellDialogCallback handles the result.
    /// </summary>
    void sellImpl(TorchStringTable st)
    {
        ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;

        if (UIUtility.GetDailyChecked("inven_sell_item_check", false, true))
        {
            StartCoroutine(Process_SellItem(itemInfo.iid));
            return;
        }

        ItemData itemData = _selectedInvenPanel.ItemData;
        _sellDialogContentText.Text = string.Format(st.GetString("inven_dialog_sell_f"),TorchColorTag.PrefixedColoredItemName(itemData,itemInfo));
        _sellDialogDailyCheck.TileIndex = 0;

        GameObject iconGO = CreateAndPlaceInvenIcon(_sellDialogIconPlaceHolder,itemData,ItemIconType.IconType_Inven);
        if (iconGO != null)
        {
            // The grade's enum value picks the frame tile, and only when an icon was created.
            _sellDialogIconGrade.TileIndex = (int)itemData.grade;
        }

        _sellDialogContent.Show(new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(st.GetString("cancel"),"DIALOG_BACKGROUND_BACK",true),
            new DialogBackground.ButtonInfo(st.GetString("inven_sell"),"DIALOG_BACKGROUND_YES",true,
                0f,DialogBackground.InfoIconType.TYPE_GOLD,itemData.GetSellGoldPrice(itemInfo).ToString(),
                DialogBackground.InfoIconType.TYPE_NONE,null),
        },onSellDialogCallback,false);
    }

    /// <summary>
    /// Equipable items of Epic, Legend or Ancient grade go to the break flow, which first fetches
    /// and previews the break results. Non-equipable items of those grades get an extra
    /// confirmation before the normal sell dialog. Every other grade goes straight to sellImpl.
    /// </summary>
    void OnButtonSell()
    {
        if (_inTransaction || _selectedInvenPanel == null || _tempDB != null)
            return;

        TorchStringTable st = TorchStringTable.Instance;
        ItemData itemData = _selectedInvenPanel.ItemData;
        switch (itemData.grade)
        {
            case ItemData.Grade.EPIC:
            case ItemData.Grade.LEGEND:
            case ItemData.Grade.ANCIENT:
                if (itemData.IsEquipable())
                {
                    StartCoroutine(processBreakItemInfo());
                    break;
                }

                // Holding the dialog in _tempDB blocks the guarded handlers until the callback
                // clears it.
                _tempDB = DialogBackground.ShowYesNoDialogSimple(st.GetString("Sell_epic_confirm_title"), st.GetString("Sell_epic_confirm_desc"), delegate(DialogBackground db)
                {
                    string result = db.Result;
                    DialogBackground.DEFAULT_CALLBACK(db);
                    _tempDB = null;

                    if (result.Equals("DIALOG_BACKGROUND_YES"))
                    {
                        sellImpl(st);
                    }
                });
                break;

            default:
                sellImpl(st);
                break;
        }
    }

    /// <summary>
    /// Shows the receive dialog for the item. When the identify effect exists, it is parented to
    /// the dialog at local z -100 and scale 100, and the coroutine waits 2.4 seconds. Without the
    /// effect, the dialog is hidden without any wait.
    /// </summary>
    IEnumerator showItemChangeEffect(string titleKey, ItemInfo itemInfo)
    {
        ItemReceiveDialogController ircd = ItemReceiveDialogController.ShowItemReceiveForIdentify(titleKey, itemInfo);

        var identifyEffect = TopMenuController.InstantiateEffect(TopMenuController.UIEffectType.TYPE_IDENTIFY);
        if (null != identifyEffect)
        {
            identifyEffect.parent = ircd.transform;
            identifyEffect.transform.localPosition = new Vector3(0.0f, 0.0f, -100.0f);
            identifyEffect.transform.localRotation = Quaternion.identity;
            identifyEffect.transform.localScale = new Vector3(100.0f, 100.0f, 100.0f);

            yield return new WaitForSeconds(2.4f);
        }

        ircd.Hide();
    }

    /// <summary>
    /// Breaks the selected item, which is captured at the start so the target stays fixed across
    /// the waits. _inTransaction covers only the RPC and is cleared before the results are handled.
    /// Socket errors and timeouts show a dialog whose callback moves to the character scene.
    /// </summary>
    IEnumerator processBreakItem()
    {
        ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
        ItemData itemData = _selectedInvenPanel.ItemData;
        if (itemInfo == null || itemData == null)
            yield break;

        if (_inTransaction)
        {
            Debug.Log("in transaction - break item");
            yield break;
        }
        else
        {
            _inTransaction = true;
        }

        TorchSpinner.Instance.ShowSpinner(true);
        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_BreakItemReq(rpc, itemInfo.iid));
        TorchSpinner.Instance.ShowSpinner(false);
        
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.COMMON_NETWORK_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
                yield break;
        }

        BreakItemAns ans = Network.Instance.Deserialize<BreakItemAns>(rpc._ans);

        // Inven list reset on here.
        if (rpc._reconnected)
        {
            reloadInven(true, false);
        }
        else
        {
            clearInvenSelected();
        }

        if (ans.errorCode != 0)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        // Driven manually instead of through StartCoroutine, so the data changes below wait until
        // the effect ends; yielding Current passes the effect's WaitForSeconds on to Unity.
        IEnumerator effect = showItemChangeEffect("break_process", itemInfo);
        while (effect.MoveNext())
        {
            yield return effect.Current;
        }

        // The resulting items are added before the broken one is removed, then the list is laid
        // out again, and the stats, buttons and size text are refreshed.
        foreach (ItemInfo resultItem in ans.resultItems)
        {
            JDGameData.AddSelCharItem(resultItem);
        }
        JDGameData.RemoveSelCharItem(itemInfo.iid);

        removeInvenItemWithInfo(itemInfo.iid);
        _invenList.RepositionItems();

        TopMenuController.UpdateStat(false);
        refreshInvenWithSelected();

        refreshInvenSize();

        ItemReceiveDialogController.ShowItemReceiveForBreak("break_result", ans.resultItems);
    }

    /// <summary>
    /// Asks the server for the items that breaking the selected item would give, and shows them
    /// without changing local data. Result items fill _breakResultMaterials in order, and
    /// additional items fill _breakExtraMaterials; unused icons are hidden. Confirming the preview
    /// starts processBreakItem.
    /// </summary>
    IEnumerator processBreakItemInfo()
    {
        ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
        ItemData itemData = _selectedInvenPanel.ItemData;

        if (itemInfo == null || itemData == null)
            yield break;

        if (_inTransaction)
        {
            Debug.Log("in transaction - break item info");
            yield break;
        }
        else
        {
            _inTransaction = true;
        }

        TorchSpinner.Instance.ShowSpinner(true);
        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_BreakItemInfoReq(rpc, itemInfo.iid));
        TorchSpinner.Instance.ShowSpinner(false);

        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.COMMON_NETWORK_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
                yield break;
        }

        BreakItemInfoAns ans = Network.Instance.Deserialize<BreakItemInfoAns>(rpc._ans);
        if (ans.errorCode != 0)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        // Results beyond the icon count are dropped, and items with no table data are skipped
        // without using an icon. For example, three known results with four icons show icons 0 to
        // 2 and hide icon 3.
        int idx = 0;
        foreach (ItemInfo resultItem in ans.resultItems)
        {
            if (idx >= _breakResultMaterials.Length)
                break;

            ItemData mItemData = JDItemTable.GetItemData(resultItem.itemType);
            if (mItemData == null)
                continue;

            ItemIcon mat = _breakResultMaterials[idx++];
            mat.GradeBackground.gameObject.SetActive(true);
            mat.Show(mItemData);
        }
        for (; idx < _breakResultMaterials.Length; ++idx)
        {
            _breakResultMaterials[idx].GradeBackground.gameObject.SetActive(false);
        }

        idx = 0;
        foreach (ItemInfo resultItem in ans.addResultItems)
        {
            if (idx >= _breakExtraMaterials.Length)
                break;

            ItemData mItemData = JDItemTable.GetItemData(resultItem.itemType);
            if (mItemData == null)
                continue;

            ItemIcon mat = _breakExtraMaterials[idx++];
            mat.GradeBackground.gameObject.SetActive(true);
            mat.Show(mItemData);
        }
        for (; idx < _breakExtraMaterials.Length; ++idx)
        {
            _breakExtraMaterials[idx].GradeBackground.gameObject.SetActive(false);
        }

        _breakFromItem.Show(_selectedInvenPanel.ItemData,_selectedInvenPanel.ItemInfo);
        // The dialog hides on every result; only YES starts the break, which reads
        // _selectedInvenPanel again when it begins.
        _breakDialogContent.Show(delegate(DialogBackground db)
        {
            string result = db.Result;
            _breakDialogContent.Hide();
            if (result.Equals("DIALOG_BACKGROUND_YES"))
            {
                StartCoroutine(processBreakItem());
            }
        },false);
    }

    void onSellDialogDailyCheckButton()
    {
        // Toggles the checkbox tile between 1 (checked) and 0; any other value becomes 1.
        _sellDialogDailyCheck.TileIndex = _sellDialogDailyCheck.TileIndex == 1 ? 0 : 1;
    }

    /// <summary>
    /// Hides the dialog and removes the icon that sellImpl created, whatever the result. Only YES
    /// with a live selection sells. A checked box records the daily flag, so sellImpl skips the
    /// dialog while that flag holds.
    /// </summary>
    void onSellDialogCallback(DialogBackground db)
    {
        _sellDialogContent.Hide();
        ClearPrevIcon(_sellDialogIconPlaceHolder);

        if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
        {   
            if (_selectedInvenPanel != null)
            {
                ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
                if (itemInfo != null)
                {
                    if (_sellDialogDailyCheck.TileIndex == 1)
                    {
                        UIUtility.MakeDailyChecked("inven_sell_item_check", true);

                    }

                    StartCoroutine(Process_SellItem(itemInfo.iid));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sets _inTransaction without checking it first; OnButtonSell's guard is the check on the way
    /// here. Error handling and the order of reload or selection clearing match processBreakItem.
    /// </summary>
    IEnumerator Process_SellItem(ulong iid)
    {
        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);
        
        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_SellItemReq(rpc, iid));
        
        TorchSpinner.Instance.ShowSpinner(false);
        
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.COMMON_NETWORK_TIMEOUT, new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
                yield break;
        }

        obritia.Shop.RemoveItemAns ans = Network.Instance.Deserialize<obritia.Shop.RemoveItemAns>(rpc._ans);

        // Inven list reset on here.
        if (rpc._reconnected)
        {
            reloadInven(true, false);
        }
        else
        {
            clearInvenSelected();
        }

        if (ans.errorCode != ErrorCode.NO_ERROR)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        if (null != _sellItemSound)
        {
            AudioManager.Instance.Play2DSound(_sellItemSound);
        }
        
        // Removes the item from the character data first, then its panel, then lays out the list
        // again.
        JDGameData.RemoveSelCharItem(iid);

        removeInvenItemWithInfo(iid);
        _invenList.RepositionItems();

        // Gold is taken from the server's restGold instead of adding the price locally, so the
        // client total follows the server.
        JDGameData.Gold = ans.restGold;
        TopMenuController.UpdateStat(false);
        refreshInvenWithSelected();

        refreshInvenSize();
    }

    /// <summary>
    /// Clears the selection through the row container and drops the reference; it has no effect
    /// when nothing is selected.
    /// </summary>
    void clearInvenSelected()
    {
        if (_selectedInvenPanel != null)
        {
            _selectedInvenPanel.Parent.ClearSelect();
            _selectedInvenPanel = null;
        }
    }
}
