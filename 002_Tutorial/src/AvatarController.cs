/*
 * Runs the avatar menu, where the player previews, buys, wears and enchants avatar costumes and
 * weapons for the selected character. Show saves and overrides the menu phase, recalculates stats,
 * lays out the panels and builds the list for the current tab from the cached product list and
 * owned items, then asks the server for a fresh product list that rebuilds the tab when it
 * arrives. Selecting a list entry puts that part on the local model as a try-on, tracked in
 * _lastEquippedAvatar, and rollbackAvatar undoes it by reapplying what is really worn. Wear,
 * unwear, buy-check and enchant requests each run as a coroutine that shows a spinner, sets
 * _inTransaction, awaits an RPC and then updates game data and the list. Only one shop or enchant
 * dialog is open at a time, tracked in _tempDB, and hiding restores the saved menu phase, undoes
 * any try-on and may open the inventory afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using obritia.Common;
using obritia.Game;
using obritia.Shop;

/// <summary>
/// Bottom-menu screen whose lifecycle is driven through Show(bool, bool) and OnUIStackManagerBack;
/// the static ShowAvatar pushes it with the tag "UISTACK_AVATAR" that getCtrl looks up.
/// </summary>
public class AvatarController : BottomMenuController 
{
    /// <summary>
    /// Format for the per-product preference key checked by UIUtility's daily-check helpers;
    /// product code 1234 gives "avatar_tab_pid_1234", and both reloadInven and
    /// processRequestProductList build the same key.
    /// </summary>
    public const string TAB_NOTI_PREF_F = "avatar_tab_pid_{0}";    // productCode
    /// <summary>
    /// Products for the selected character's class, without owned "N"-flagged products, sorted by
    /// sortOrder; processRequestProductList fills it and reloadInven reads it, so before the first
    /// reply it holds whatever the previous visit left (empty on the first visit).
    /// </summary>
    private List<ProductInfo> _productList = new List<ProductInfo>();
    /// <summary>
    /// Starts true so the first refreshEquipped(false) in Show builds the slot icons; after that it
    /// stays false, so later refreshes only do work when called with forced set to true.
    /// </summary>
    private bool _needRefreshEquipped = true;

    // Screen anchoring.
    public EZScreenPlacement        _anchorLeft;
    /// <summary>
    /// Its screen position is subtracted from its local position in showAvatar to find the right
    /// edge used for the list width and the show/hide animation distance.
    /// </summary>
    public EZScreenPlacement        _anchorRight;
    /// <summary>
    /// Each entry is repositioned in showAvatar after the two screen placements have been
    /// re-anchored.
    /// </summary>
    public AnchoredManipulator[]    _anchored;

    // Panels.
    public GameObject _topLeftPanel;
    public GameObject _topRightPanel;
    /// <summary>
    /// Parent the local character model is placed under for this screen; drags rotate it, and
    /// initializeInven scales it per class.
    /// </summary>
    public Transform  _modelPlaceholder;
    /// <summary>
    /// Control whose drag input rotates the model; initializeInven adds the delegate and OnDestroy
    /// removes it.
    /// </summary>
    public ControlBase _charRotate;
    public Transform  _weaponSlot;
    public Transform  _armorSlot;
    /// <summary>
    /// Highlight moved onto the weapon or armor slot when the selected list entry is the item
    /// currently worn.
    /// </summary>
    public GameObject         _slotSelected;
    public TileButtonHandler  _hideDetailButton;
    public TileButtonHandler  _showDetailButton;
    /// <summary>
    /// _dpsValue, _defValue and _hpValue show the avatar stat bonuses through setAvatarValue.
    /// </summary>
    public SpriteText     _dpsValue;
    public SpriteText     _defValue;
    public SpriteText     _hpValue;

    // Tabs.
    [System.Serializable]
    public class TabButton
    {
        /// <summary>
        /// The tab's button is disabled while its tab is current, so the active tab cannot be
        /// pressed again.
        /// </summary>
        public TileButtonHandler    Button;
        /// <summary>
        /// Shown when the tab has an "N"-flagged product the player has not yet seen today and does
        /// not own.
        /// </summary>
        public GameObject         NotiIcon;
        public TabType              Type;
    }
    /// <summary>
    /// The numeric value of each TabType is used as an index into _tabButtons, so _tabButtons[0]
    /// must be the armor tab and [1] the weapon tab, as processRequestProductList also assumes.
    /// </summary>
    public enum TabType
    {
        TYPE_ARMOR,
        TYPE_WEAPON,
    }
    public TabButton[]        _tabButtons;
    /// <summary>
    /// Product category values from the server's product list; reloadInven shows only products
    /// whose productCategory equals the current tab's value.
    /// </summary>
    public enum ProductCategory : uint
    {
        CATEGORY_WEAPON = 8u,
        CATEGORY_ARMOR  = 7u,
    }
    /// <summary>
    /// Result strings of the two enchant dialog buttons; onEnchantAvatarCallback compares db.Result
    /// with them to choose the gold or gem path.
    /// </summary>
    private const string ENCHANT_GEM = "enchant_gem";
    private const string ENCHANT_GOLD = "enchant_gold";

    // Inven.
    public GameObject           _invenPrefab;
    public Transform            _invenListBackground;
    public UIScrollList         _invenList;
    public TileButtonHandler    _rollbackButton;
    public TileButtonHandler    _equipButton;
    /// <summary>
    /// Its TileIndex is the "owned only" toggle: 1 hides unowned products in reloadInven, 0 shows
    /// them; onCheckBoughtOnly flips it and showAvatar resets it to 0.
    /// </summary>
    public AutoSimpleSprite      _boughtOnlyIcon;
    /// <summary>
    /// Maps item instance id to the list entry of an owned item; product-only entries are never
    /// added, and reloadInven clears and rebuilds the map along with the list.
    /// </summary>
    private Dictionary<ulong, AvatarItemListItemContainer> _iidToAvatarPanel = new Dictionary<ulong, AvatarItemListItemContainer>();
    /// <summary>
    /// Shop or enchant dialog currently open; while non-null, showProductDialog and
    /// showEnchantDialog return without opening another, and each dialog callback sets it back to
    /// null.
    /// </summary>
    private DialogBackground    _tempDB;

    // BuyProduct Dialog
    public GameObject _buyProductDialogContent;
    public SpriteText _bpdItemName;
    public SpriteText _bpdItemDesc;
    public Transform _bpdItemIcon;

    // EnchantAvatar Dialog
    public GameObject _enchantAvatarDialogContent;
    public Transform _eadItemIcon;
    public SpriteText _eadItemName;
    public SpriteText _eadATKTitle;
    public SpriteText _eadDEFTitle;
    public SpriteText _eadHPTitle;
    public SpriteText _eadATKValue;
    public SpriteText _eadDEFValue;
    public SpriteText _eadHPValue;
    /// <summary>
    /// Owned item whose enchant dialog is open; onEnchantAvatarCallback passes it to
    /// processEnchantAvatar and then clears it.
    /// </summary>
    private ItemInfo _currEnchantAvatar;

    // Info & initialize/deinitialize states.
    public DialogBackgroundHelper   _infoDialog;
    public DialogBackgroundHelper   _awakeDescContent;
    public SpriteText _awakeDescBody;
    /// <summary>
    /// One row per piece count, starting at 1, filled lazily by OnButtonInfo.
    /// </summary>
    public AvatarAffect[]           _infoRows;
    public UIScrollList             _infoRowsList;
    public Color                    _infoRowUnderColor;
    public Color                    _infoRowExactColor;
    public Color                    _infoRowOverColor;
    /// <summary>
    /// Vertical step between info rows; with -36 the rows sit at y 0, -36, -72 and so on.
    /// </summary>
    public float                    _infoRowOffset      = -36.0f;
    /// <summary>
    /// Indexed by class in initializeInven: 0 warrior, 1 archer, 2 assassin, 3 wizard, 4 death
    /// knight.
    /// </summary>
    public PerClassInfo[]           _perClassInfo;

    /// <summary>
    /// _lastMenuPhase and _lastIsStopPlaying hold the config state from before Show(true) so
    /// Show(false) can restore it.
    /// </summary>
    private bool            _lastMenuPhase;
    private bool            _lastIsStopPlaying;
    /// <summary>
    /// Set by OnButtonInven and consumed by checkNeedPushInven once this screen has finished
    /// hiding.
    /// </summary>
    private bool            _needPushInven;
    /// <summary>
    /// Makes initializeInven run once per instance and tells OnDestroy whether the drag delegate
    /// was added.
    /// </summary>
    private bool            _initializedInven;

    /// <summary>
    /// Set while a wear, unwear, enchant, list or buy-check RPC coroutine runs; only
    /// processRequestProductList and processBuyAvatar refuse to start while it is set.
    /// </summary>
    private bool            _inTransaction;
    private TabType         _currTab;
    /// <summary>
    /// Product shown in the buy dialog; onBuyProductCallback reads it, cancelling the dialog clears
    /// it, and onPurchaseCompleted clears it too.
    /// </summary>
    private ProductInfo     _currProduct;
    /// <summary>
    /// Pending in-game sales are shown by whichever finishes later: the show animation when
    /// products already exist, or the product list reply when the animation is done.
    /// </summary>
    private bool            _showAnimDone;

    /// <summary>
    /// Selected list entry; it may be an owned item (ItemInfo set) or a product-only entry
    /// (ItemInfo null, ProductInfo set).
    /// </summary>
    private AvatarItemListItemContainer  _selectedAvatarPanel;
    /// <summary>
    /// _weaponItemData and _armorItemData hold the item data whose icon currently sits in each
    /// slot, so refreshEquippedImpl recreates an icon only when the data changes.
    /// </summary>
    private TorchItemDef.ItemData        _weaponItemData;
    private TorchItemDef.ItemData        _armorItemData;

    /// <summary>
    /// Cleared on every show and after a purchase so OnButtonInfo rebuilds the rows from current
    /// item counts.
    /// </summary>
    private bool _infoRowsInitialized;

    // InGameSales.
    private TorchItemDef.ItemData _lastEquippedAvatar;

    /// <summary>
    /// Builds the enchant info text once, before the screen is first shown.
    /// </summary>
    private void Awake()
    {
        ExtractionString();
    }

    /// <summary>
    /// Concatenates string table entries avatar_enchant_info_00, _01, … _09, _10, … into the info
    /// body, one line each followed by "\n". It stops at the first missing key, while an empty
    /// entry is skipped but does not end the list; with entries 00 to 02 present the body has three
    /// lines. Without a string table, the body text is left as it was.
    /// </summary>
    private void ExtractionString()
    {
        TorchStringTable stringTable = TorchStringTable.Instance;
        if(stringTable != null)
        {
            string ExtractString = string.Empty;
            // The loop ends only through a break on the first index whose key is missing.
            for (int i = 0; i >= 0; ++i )
            {
                // Indexes below 10 get a leading zero so keys stay two digits: 7 gives
                // "avatar_enchant_info_07", 12 gives "avatar_enchant_info_12".
                if (i < 10)
                {
                    if (false == stringTable.ContainsKey("avatar_enchant_info_0" + i.ToString())) break;
                    string temp = stringTable.GetString("avatar_enchant_info_0" + i.ToString(), true);
                    if (temp != string.Empty)
                    {
                        ExtractString = ExtractString + temp + "\n";
                    }                    
                }
                else
                {
                    if (false == stringTable.ContainsKey("avatar_enchant_info_" + i.ToString())) break;
                    string temp = stringTable.GetString("avatar_enchant_info_" + i.ToString(), true);
                    if (temp != string.Empty)
                    {
                        ExtractString = ExtractString + temp + "\n";
                    }
                }
            }
            // Assigned even when the result is empty, replacing any text set in the scene.
            _awakeDescBody.Text = ExtractString;
        }        
    }

    private void OnDestroy()
    {
        // The delegate is only added by initializeInven, so it is removed only when that setup
        // ran.
        if (_initializedInven)
        {
            _charRotate.RemoveInputDelegate(OnDragCharRotate);
        }
    }

    /// <summary>
    /// Each drag event turns the model a fixed 5 degrees around its own up axis in world space,
    /// regardless of drag distance: a positive x delta turns it by -5, any other nonzero delta
    /// (including pure vertical drags) by +5.
    /// </summary>
    private void OnDragCharRotate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
        {
            if (Mathf.Approximately(ptr.inputDelta.sqrMagnitude, 0f))
                return;

            _modelPlaceholder.Rotate(
                _modelPlaceholder.up, 
                ptr.inputDelta.x > Mathf.Epsilon ? -5.0f : 5.0f, 
                Space.World);
        }
    }

    /// <summary>
    /// On show, the order matters: panels are laid out and the toggles reset (showAvatar), one-time
    /// setup runs, stat values are shown, the list is rebuilt from the cached products, slot icons
    /// and selection state are refreshed, and only then is the product list requested, whose reply
    /// calls refreshTab again. On hide, the menu phase is restored, any try-on is undone and the
    /// avatar is made visible again before deactivation, which waits for the hide animation if one
    /// is used.
    /// </summary>
    public override void Show(bool show, bool withAnim)
    {
        JDConfig jdConfig = JDConfig.Instance;
        if (show)
        {
            gameObject.SetActive(true);
            // Saved before SetMenuPhase overwrites it, so hiding returns to the exact prior state.
            _lastMenuPhase = jdConfig.MenuPhase;
            _lastIsStopPlaying = jdConfig.IsStopPlaying;
            jdConfig.SetMenuPhase(true, true);

            // Every show starts on the armor tab, regardless of the tab last used.
            _currTab = TabType.TYPE_ARMOR;

            // A dialog left open from a previous visit is closed here; otherwise the non-null
            // _tempDB would block every new buy or enchant dialog.
            if (_tempDB != null)
            {
                DialogBackground.DEFAULT_CALLBACK(_tempDB);
                _tempDB = null;
            }

            if ( null != _infoDialog.DB)
                _infoDialog.Hide();

            // 능력치 상승치 재계산.
            CharStatBuilder csb = new CharStatBuilder(PridaRix.JDGameData.CharStat);
            // Recalculated before refreshAvatarValues reads the avatar DPS, armor and HP bonuses.
            csb.Recalculate();

            showAvatar();
            initializeInven();
            refreshAvatarValues();
            // Uses the products cached from the previous visit until processRequestProductList
            // replaces them.
            reloadInven(false, true);
            refreshEquipped(false);
            refreshInvenWithSelected();

            // Runs alongside the show animation; when it finishes, refreshTab rebuilds the list
            // with the new products.
            StartCoroutine(processRequestProductList(true));

            if (withAnim)
            {
                _showAnimDone = false;

                StartCoroutine(processShowAnimation());
            }
            else
            {
                // Without animation the model is placed at once and both top panels jump to their
                // resting x of 0.
                SceneManager.PlaceLocalPCForUI(_modelPlaceholder, true);
                initAnimation();
            }


            // Opens the avatar description dialog whenever AvatarIntro is false in game data.
            if(false == PridaRix.JDGameData.AvatarIntro)
            {
                popUpAvatarInfo();
            }
        }
        else
        {
            // Restores the phase and stop-playing state saved in Show(true).
            jdConfig.SetMenuPhase(_lastMenuPhase, _lastIsStopPlaying);

            // 롤백.
            rollbackAvatar();

            // The detail toggle may have hidden the avatar, so it is made visible again before
            // leaving.
            TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
            localPC.SetAvatarVisible(true, false);

            // Avatar를 Village로 옮김.
            if (!TopMenuController.HaveBottomMenu())
            {
                // The model is moved back to the village only when no other bottom menu remains on
                // the stack.
                SceneManager.PlaceLocalPCForVillage(true);
            }

            // With animation, deactivation and the pending inventory push happen at the end of
            // processHideAnimation.
            if (withAnim)
            {
                StartCoroutine(processHideAnimation());
            }
            else
            {
                gameObject.SetActive(false);
                checkNeedPushInven();
            }
        }
    }

    /// <summary>
    /// Rebuilds the list for the current tab: first an entry for each listed product the player
    /// does not own (skipped when the owned-only toggle is on), then an entry for each owned avatar
    /// item of the tab's category, worn or not. With keepSelection the previous selection is found
    /// again by item instance id, so a selected product-only entry is always dropped; the list then
    /// scrolls to the selection or to the top.
    /// </summary>
    private void reloadInven(bool force, bool keepSelection)
    {
        // 0 means there is no owned selection to restore; only ids above 0 are looked up again.
        ulong savedIid = 0;
        if (keepSelection && _selectedAvatarPanel != null)
        {
            ItemInfo itemInfo = _selectedAvatarPanel.ItemInfo;
            if (itemInfo != null)
            {
                savedIid = itemInfo.iid;
            }
        }

        uint displayProductCategory = 0;
        TorchItemDef.ItemCategory itemCategory = TorchItemDef.ItemCategory.None;
        // Armor shows products of CATEGORY_ARMOR and owned AvatarCostume items; weapon shows
        // CATEGORY_WEAPON products and AvatarWeapon items.
        switch (_currTab)
        {
            case TabType.TYPE_ARMOR:
                displayProductCategory = (uint)ProductCategory.CATEGORY_ARMOR;
                itemCategory = TorchItemDef.ItemCategory.AvatarCostume;
                break;
            case TabType.TYPE_WEAPON:
                displayProductCategory = (uint)ProductCategory.CATEGORY_WEAPON;
                itemCategory = TorchItemDef.ItemCategory.AvatarWeapon;
                break;
        }

        // List, id map and selection are cleared together so no reference to a destroyed entry
        // survives the rebuild.
        clearItemList();
        _iidToAvatarPanel.Clear();
        _selectedAvatarPanel = null;

        // Owned avatar items of this tab's category keyed by item type; Dictionary.Add throws an
        // ArgumentException if two owned items share an item type.
        Dictionary<uint, ItemInfo> equippedItems = new Dictionary<uint, ItemInfo>();
        foreach (ItemInfo myItem in PridaRix.JDGameData.GetSelectedCharData().items)
        {
            // Items whose type is missing from the item table are left out of the list.
            TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(myItem.itemType);
            if (itemData == null)
            {
                continue;
            }

            if (itemData.IsAvatar() == false || itemData.category != itemCategory)
            {
                continue;
            }

            equippedItems.Add(myItem.itemType, myItem);
        }

        // New 노티.
        bool needFlushNew = false;

        // 보유하지 않은 아이템.
        bool excludeUnowned = (_boughtOnlyIcon.TileIndex == 1);
        // Products arrive already sorted by sortOrder, so their entries appear in that order.
        foreach(ProductInfo productInfo in _productList)
        {
            // Products of the other tab's category are skipped.
            if(productInfo.productCategory != displayProductCategory)
            {
                continue;
            }

            // Products without their name and description strings, or without market info for an
            // IAP price, are never listed.
            if(isAvailProduct(productInfo) == false)
            {
                continue;
            }

            // Owned products get no product entry here; the owned item is listed below instead,
            // with the enchant callback in place of the buy callback.
            if (false == equippedItems.ContainsKey(productInfo.itemType))
            {
                if (excludeUnowned)
                {
                    continue;
                }

                AvatarItemListItemContainer invenItem = getFromItemCache();
                invenItem.Set(productInfo, onClickButton, onBuyButton);
            }

            // New 노티.
            if (productInfo.flags.Contains("N"))
            {
                // Listing an "N"-flagged product counts as seeing it: if today's check is not yet
                // recorded it is recorded now, so processRequestProductList stops lighting the tab
                // notification for it.
                string prefKey = string.Format(TAB_NOTI_PREF_F, productInfo.productCode);
                if (false == UIUtility.GetDailyChecked(prefKey, false, true))
                {
                    UIUtility.MakeDailyChecked(prefKey, false);
                    needFlushNew = true;
                }
            }
        }
        // Preferences are flushed once after the loop, not once per product.
        if (needFlushNew)
        {
            PridaRix.CustomPlayerPrefs.Flush();
        }

        // 착용중인 아이템.
        foreach (ItemInfo myItem in equippedItems.Values)
        {
            // Owned entries are appended after all product entries.
            AvatarItemListItemContainer invenItem = getFromItemCache();
            invenItem.Set(
                myItem,
                onClickButton,
                onEnchantButton);

            // Only owned entries are mapped, which is why buttonSlotImpl, equipItem and
            // unequipItem can only find owned items.
            _iidToAvatarPanel.Add(myItem.iid, invenItem);
        }

        // A saved id whose item is no longer in the list leaves the selection null.
        if (keepSelection && savedIid > 0)
        {
            _iidToAvatarPanel.TryGetValue(savedIid, out _selectedAvatarPanel);
        }

        if (_selectedAvatarPanel == null)
        {
            // With no selection the list scrolls back to the top.
            _invenList.ScrollListTo(0f, 0.5f);
        }
        else
        {
            _invenList.ScrollToItem(_selectedAvatarPanel, 0.5f);
        }
    }

    /// <summary>
    /// Puts the icon for one equipped slot in place. A null item clears the icon and the cached
    /// data; otherwise the icon is recreated only when the item data differs from what the slot
    /// already shows, and an item type missing from the item table leaves the slot unchanged.
    /// </summary>
    private void refreshEquippedImpl(
        ItemInfo itemInfo,
        Transform slot,
        ref TorchItemDef.ItemData slotItemData)
    {
        if (itemInfo == null)
        {
            slotItemData = null;
            InventoryController.ClearPrevIcon(slot);
            return;
        }

        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
        if (slotItemData != itemData)
        {
            if (itemData == null)
            {
                return;
            }

            slotItemData = itemData;
            InventoryController.CreateAndPlaceInvenIcon(slot, slotItemData, TorchItemDef.ItemIconType.IconType_Inven);
        }
    }

    /// <summary>
    /// Walks the avatar categories from AvatarWeapon to AvatarCostume in enum order and refreshes
    /// the weapon and armor slots from the worn items; any category between those two values
    /// matches no case and is ignored. After the first call only forced calls do anything.
    /// </summary>
    private void refreshEquipped(bool forced)
    {
        if (_needRefreshEquipped == false && forced == false)
        {
            return;
        }

        for (TorchItemDef.ItemCategory iter = TorchItemDef.ItemCategory.AvatarWeapon;
            iter <= TorchItemDef.ItemCategory.AvatarCostume;
            iter++)
        {
            ItemInfo itemInfo = PridaRix.JDGameData.GetSelCharWearedItem(iter);
            switch (iter)
            {
                case TorchItemDef.ItemCategory.AvatarWeapon:
                    refreshEquippedImpl(
                        itemInfo,
                        _weaponSlot,
                        ref _weaponItemData);
                    break;
                case TorchItemDef.ItemCategory.AvatarCostume:
                    refreshEquippedImpl(
                        itemInfo,
                        _armorSlot,
                        ref _armorItemData);
                    break;
            }
        }

        _needRefreshEquipped = false;
    }

    /// <summary>
    /// The flag is set before triggering back so that checkNeedPushInven, run when this screen
    /// finishes hiding, opens the inventory.
    /// </summary>
    private void OnButtonInven()
    {
        _needPushInven = true;
        UIStackManager.Instance.TriggerBack();
    }

    /// <summary>
    /// The flag is cleared before opening so the inventory is pushed at most once per request.
    /// </summary>
    private void checkNeedPushInven()
    {
        if (_needPushInven)
        {
            _needPushInven = false;
            InventoryController.ShowInven();
        }
    }

    /// <summary>
    /// Tapping an equipment slot selects the worn item's list entry. On the current tab it only
    /// moves the selection; on the other tab it switches tabs, which rebuilds the list, then
    /// selects the entry in the new list. An empty slot does nothing.
    /// </summary>
    private void buttonSlotImpl(
        TorchItemDef.ItemCategory cat,
        TabType tabType)
    {
        ItemInfo itemInfo = PridaRix.JDGameData.GetSelCharWearedItem(cat);
        if (itemInfo != null)
        {
            if (_currTab == tabType)
            {
                AvatarItemListItemContainer invenItem;
                if (_iidToAvatarPanel.TryGetValue(itemInfo.iid, out invenItem))
                {
                    if (_selectedAvatarPanel != null)
                        _selectedAvatarPanel.Selected = false;
                    _selectedAvatarPanel = invenItem;
                    _selectedAvatarPanel.Selected = true;
                }
            }
            else
            {
                // refreshTab rebuilds the list without keeping the selection, so the worn item is
                // looked up again in the new list.
                _currTab = tabType;
                refreshTab();

                _iidToAvatarPanel.TryGetValue(itemInfo.iid, out _selectedAvatarPanel);
                if (_selectedAvatarPanel != null)
                    _selectedAvatarPanel.Selected = true;
            }

            refreshInvenWithSelected();
        }
    }

    private void onButtonSlotWeapon()
    {
        buttonSlotImpl(TorchItemDef.ItemCategory.AvatarWeapon, TabType.TYPE_WEAPON);
    }

    private void onButtonSlotArmor()
    {
        buttonSlotImpl(TorchItemDef.ItemCategory.AvatarCostume, TabType.TYPE_ARMOR);
    }

    /// <summary>
    /// Toggles the detail view: the hide button is active while the avatar is shown and the show
    /// button while it is hidden. Both button handlers use the default hideWing, so the wing is
    /// unloaded in either direction.
    /// </summary>
    private void showAvatarDetailImpl(bool show, bool hideWing = true)
    {
        _hideDetailButton.gameObject.SetActive(show);
        _showDetailButton.gameObject.SetActive(!show);

        TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
        if (localPC != null)
        {
            localPC.SetAvatarVisible(show, true);

            if (hideWing)
            {
                TorchCharacterCustomizer customizer = localPC.gameObject.GetComponent<TorchCharacterCustomizer>();
                if (customizer != null)
                {
                    customizer.UnloadWing();
                }
            }
        }
    }

    private void onButtonHide()
    {
        showAvatarDetailImpl(false);
    }

    private void onButtonShow()
    {
        showAvatarDetailImpl(true);
    }

    /// <summary>
    /// Lays out the screen for the current resolution and resets per-visit state. The list width is
    /// the distance between the left and right screen edges minus 487, and the list is shifted left
    /// by half that; for example, if the edges give concealW -100 and concealT 900, then panelW is
    /// 1000, the list width is 513, the list x is -256.5 and the background x is 463 - 1000 = -537.
    /// </summary>
    private void showAvatar()
    {
        gameObject.SetActive(true);

        // Anchored panel 위치 다시 설정.
        _anchorLeft.PositionOnScreenRecursively();
        _anchorRight.PositionOnScreenRecursively();
        foreach (var anchored in _anchored)
        {
            anchored.Position();
        }

        // Inven 영역을 세팅.
        float concealW = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
        float concealT = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
        float panelW = concealT - concealW;
        float shrinkW = panelW - 487;
        {
            Vector2 tmp = _invenList.viewableArea;
            Vector3 pos = _invenList.transform.localPosition;

            tmp.x = shrinkW;
            _invenList.viewableArea = tmp;
            pos.x = -shrinkW / 2;
            _invenList.transform.localPosition = pos;
            // The camera of the scroll list is refreshed so its clipping follows the new viewable
            // area.
            _invenList.UpdateCamera();

            pos = _invenListBackground.localPosition;
            pos.x = 463 - (panelW);
            _invenListBackground.localPosition = pos;
        }

        // Every visit starts with unowned products visible.
        _boughtOnlyIcon.TileIndex = 0;

        // Every visit starts with the avatar shown and the wing unloaded.
        showAvatarDetailImpl(true);

        // Item counts may have changed since the last visit, so the info rows are rebuilt on next
        // open.
        _infoRowsInitialized = false;
    }

    /// <summary>
    /// Pressing the current tab does nothing. Otherwise the try-on is undone before the rebuild,
    /// because the old selection belongs to the other category and is dropped by refreshTab.
    /// </summary>
    private void onTabWeaponButton()
    {
        if (_currTab == TabType.TYPE_WEAPON)
        {
            return;
        }

        _currTab = TabType.TYPE_WEAPON;
        rollbackAvatar();
        refreshTab();
    }

    private void onTabArmorButton()
    {
        if (_currTab == TabType.TYPE_ARMOR)
        {
            return;
        }

        _currTab = TabType.TYPE_ARMOR;
        rollbackAvatar();
        refreshTab();
    }

    /// <summary>
    /// Values up to 0.5 show "-"; larger ones show "+" and the value rounded to a whole number, so
    /// 12.6 shows "+13" and 0.4 shows "-".
    /// </summary>
    private static void setAvatarValue(SpriteText st, float val)
    {
        if (val <= 0.5f)
        {
            st.Text = "-";
        }
        else
        {
            st.Text = string.Format("+{0:0}", val);
        }
    }

    /// <summary>
    /// One row of the info dialog: a piece count with the DEF, DPS and HP bonuses for that count,
    /// each colored by how the count compares with the pieces the player owns.
    /// </summary>
    [System.Serializable]
    public class AvatarAffect
    {
        public GameObject   Row;
        public SpriteText PieceCount;
        public SpriteText ByCostume;
        public SpriteText ByWeapon;
        public SpriteText BonusValue;

        /// <summary>
        /// Resets the row to y 0 and hides it.
        /// </summary>
        public void Clear()
        {
            setOffset(0.0f);
            Row.SetActive(false);
        }

        private void setOffset(float yOffset)
        {
            Vector3 locPos = Row.transform.localPosition;
            locPos.y = yOffset;
            Row.transform.localPosition = locPos;
        }

        /// <summary>
        /// A count above val uses farColor, below val passColor and equal exactColor. With 3 owned
        /// pieces, rows 1 and 2 get passColor, row 3 exactColor and rows 4 and up farColor.
        /// </summary>
        private static void setColor(SpriteText st, int count, int val, Color passColor, Color exactColor, Color farColor)
        {
            if (count > val)
            {
                st.SetColor(farColor);
            }
            else if (count < val)
            {
                st.SetColor(passColor);
            }
            else
            {
                st.SetColor(exactColor);
            }
        }

        /// <summary>
        /// Fills the row for a piece count using the same count for both table arguments. A stat
        /// with all three percentages zero hides the row and returns false, which makes
        /// OnButtonInfo stop adding rows. Each column is compared with the owned count capped at
        /// max: DEF with costumes, DPS with weapons, HP with the smaller of the two; a table value
        /// of 0.025 shows as "DEF +2.5%".
        /// </summary>
        public bool Show(int count, int costume, int weapon, int max, Color passColor, Color exactColor, Color farColor, float yOffset)
        {
            AvatarCostumeTable.AvatarCostumeStat stat = AvatarCostumeTable.GetAddStatPer((uint)count, (uint)count);
            if (stat.addArmorPer == 0.0f && stat.addDPSPer == 0.0f && stat.addHPPer == 0.0f)
            {
                Clear();
                return false;
            }

            TorchStringTable stringTable = TorchStringTable.Instance;
            Row.SetActive(true);

            PieceCount.Text = string.Format("x{0}", count);

            setColor(ByCostume, count, Mathf.Min(costume, max), passColor, exactColor, farColor);
            ByCostume.Text = string.Format("DEF +{0:0.0}%", stat.addArmorPer * 100.0f);
            
            setColor(ByWeapon, count, Mathf.Min(weapon, max), passColor, exactColor, farColor);
            ByWeapon.Text = string.Format("DPS +{0:0.0}%", stat.addDPSPer * 100.0f);
            
            setColor(BonusValue, count, Mathf.Min(max, Mathf.Min(costume, weapon)), passColor, exactColor, farColor);
            BonusValue.Text = string.Format("HP +{0:0.0}%", stat.addHPPer * 100.0f);

            setOffset(yOffset);

            return true;
        }
    }

    /// <summary>
    /// Per-class model scale and light, indexed by class in initializeInven.
    /// </summary>
    [System.Serializable]
    public class PerClassInfo
    {
        public GameObject ClassLight;
        public float ClassScale;
    }

    /// <summary>
    /// One-time setup for this instance: hides the slot highlight, hooks the rotate drag, and for a
    /// known class applies that class's uniform model scale and turns on only its light. The class
    /// is read on this first call only; a class value outside the five cases leaves scale and
    /// lights as they are.
    /// </summary>
    private void initializeInven()
    {
        if (_initializedInven)
        {
            return;
        }

        _slotSelected.SetActive(false);

        _charRotate.AddInputDelegate(OnDragCharRotate);

        PerClassInfo perClassInfo = null;
        switch (PridaRix.JDGameData.GetSelCharClassType())
        {
            case (uint)PridaRix.GameData.ClassTypeVal.WARRIOR:
                perClassInfo = _perClassInfo[0];
                break;
            case (uint)PridaRix.GameData.ClassTypeVal.ARCHER:
                perClassInfo = _perClassInfo[1];
                break;
            case (uint)PridaRix.GameData.ClassTypeVal.ASSASSIN:
                perClassInfo = _perClassInfo[2];
                break;
            case (uint)PridaRix.GameData.ClassTypeVal.WIZARD:
                perClassInfo = _perClassInfo[3];
                break;
            case (uint)PridaRix.GameData.ClassTypeVal.DEATHKNIGHT:
                perClassInfo = _perClassInfo[4];
                break;
        }
        if (null != perClassInfo)
        {
            _modelPlaceholder.localScale = (Vector3.one * perClassInfo.ClassScale);

            // Lights are compared as objects, so entries sharing the chosen light are not turned
            // off.
            foreach (PerClassInfo info in _perClassInfo)
            {
                if (info.ClassLight != perClassInfo.ClassLight)
                    info.ClassLight.SetActive(false);
            }
            perClassInfo.ClassLight.SetActive(true);
        }

        _initializedInven = true;
    }

    private void clearItemList()
    {
        // Called before every rebuild; reloadInven then creates all entries again.
        _invenList.ClearList(true);
    }

    /// <summary>
    /// Each call adds a new entry built from _invenPrefab to the list and initializes it; the
    /// caller fills it with Set.
    /// </summary>
    private AvatarItemListItemContainer getFromItemCache()
    {
        AvatarItemListItemContainer invenItem = _invenList.CreateItem(_invenPrefab) as AvatarItemListItemContainer;
        invenItem.Init();
        return invenItem;
    }

    /// <summary>
    /// Applies the current selection to the model and the buttons. A worn item moves the slot
    /// highlight, makes the equip button read "unequip" and undoes any try-on of another item. An
    /// owned item that is not worn is tried on and enables equip and rollback. A product-only entry
    /// is tried on through an ItemInfo carrying only the item type and enables rollback only. No
    /// selection undoes the try-on. An item type missing from the table returns early and leaves
    /// the buttons as they were.
    /// </summary>
    private void refreshInvenWithSelected()
    {
        bool hasTempWear = false;
        bool isWearing = false;
        bool enableRollbackButton = false;
        bool isSlotSelected = false;

        if (_selectedAvatarPanel != null)
        {
            ItemInfo itemInfo = _selectedAvatarPanel.ItemInfo;
            if (itemInfo != null)
            {
                TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
                if (itemData == null)
                {
                    return;
                }

                if (itemInfo.status == ItemStatus.WEARING)
                {
                    switch (itemData.category)
                    {
                        case TorchItemDef.ItemCategory.AvatarWeapon:
                            UIUtility.MoveToTransform2D(_slotSelected.transform, _weaponSlot);
                            isSlotSelected = true;
                            break;
                        case TorchItemDef.ItemCategory.AvatarCostume:
                            UIUtility.MoveToTransform2D(_slotSelected.transform, _armorSlot);
                            isSlotSelected = true;
                            break;
                    }

                    isWearing = true;

                    // Only a try-on of different item data is undone; if the same data is
                    // recorded, it stays recorded.
                    if (_lastEquippedAvatar != null && _lastEquippedAvatar != itemData)
                    {
                        rollbackAvatar();
                    }
                }
                else
                {
                    // 임시 입기.
                    hasTempWear = true;
                    enableRollbackButton = true;

                    // The part is re-applied only when the try-on target changes, so repeated
                    // refreshes of the same selection do not reload it.
                    if (_lastEquippedAvatar != itemData)
                    {
                        PridaRix.JDGameData.ChangeParts(itemInfo, false);
                        _lastEquippedAvatar = itemData;
                    }
                }
            }
            else
            {
                TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(_selectedAvatarPanel.ProductInfo.itemType);
                if (itemData == null)
                {
                    return;
                }

                // Same rule as for owned items: only a change of try-on target re-applies the
                // part.
                if (_lastEquippedAvatar != itemData)
                {
                    // 임시 입기.
                    PridaRix.JDGameData.ChangeParts(new ItemInfo() { itemType = itemData.id }, false);
                    _lastEquippedAvatar = itemData;
                }

                enableRollbackButton = true;
            }
        }
        else
        {
            rollbackAvatar();
        }

        // isWearing switches the label between equip and unequip.
        _equipButton.Text = TorchStringTable.Instance.GetString(isWearing ? "inven_unequip" : "inven_equip");
        // Equip stays disabled for product-only entries, because only owned items are either tried
        // on or worn.
        UIUtility.SetButtonEnabled(_equipButton, hasTempWear || isWearing);
        UIUtility.SetButtonEnabled(_rollbackButton, enableRollbackButton);

        _slotSelected.SetActive(isSlotSelected);
    }

    /// <summary>
    /// _lastEquippedAvatar holds the item data currently tried on, or null. Rollback restores the
    /// real state for that data's category and clears the record; with nothing tried on it does
    /// nothing.
    /// </summary>
    private void rollbackAvatar()
    {
        if (_lastEquippedAvatar != null)
        {
            // 롤백.
            applyDefaultAvatar(_lastEquippedAvatar);
            _lastEquippedAvatar = null;
        }
    }

    /// <summary>
    /// Restores one category to what is really worn: if nothing is worn there, the tried-on type is
    /// removed by UnequipParts on an ItemInfo holding only its id; otherwise the worn item is
    /// applied again. Both calls pass false, like the try-on calls, while equipItem and unequipItem
    /// pass true.
    /// </summary>
    private static void applyDefaultAvatar(TorchItemDef.ItemData tempWearedItemData)
    {
        ItemInfo item = new ItemInfo();
        item.itemType = tempWearedItemData.id;

        TorchItemDef.ItemCategory cat = tempWearedItemData.category;
        ItemInfo itemInfo = PridaRix.JDGameData.GetSelCharWearedItem(cat);
        if (itemInfo == null)
        {
            PridaRix.JDGameData.UnequipParts(item, false);
        }
        else
        {
            PridaRix.JDGameData.ChangeParts(itemInfo, false);
        }
    }

    /// <summary>
    /// Opens the set-bonus info dialog, building its rows only when they are marked stale. Rows
    /// cover piece counts from 1 upward and stop at the smaller of the row count and the table
    /// maximum, or at the first count whose stats are all zero; the remaining rows are hidden. The
    /// dialog is shown every time, whether or not the rows were rebuilt.
    /// </summary>
    private void OnButtonInfo()
    {
        if (_infoRowsInitialized == false)
        {
            int i = 0;

            // The count of item 5200001 is passed to the rows as the costume count and that of
            // 5200000 as the weapon count.
            int itemCostume = PridaRix.JDGameData.GetItemCount(5200001u);
            int itemWeapon = PridaRix.JDGameData.GetItemCount(5200000u);
            int maxPileCount = (int)AvatarCostumeTable.GetMaxAvatarCount();

            float yOffset = 0.0f;
            for (; i < _infoRows.Length; ++i)
            {
                AvatarAffect avatarAffect = _infoRows[i];

                if (i >= maxPileCount)
                {
                    break;
                }
                if (false == avatarAffect.Show(
                    i + 1,
                    itemCostume,
                    itemWeapon,
                    maxPileCount,
                    _infoRowUnderColor,
                    _infoRowExactColor,
                    _infoRowOverColor,
                    yOffset))
                {
                    break;
                }

                yOffset += _infoRowOffset;
            }

            // Continues from the index where the first loop stopped, hiding all unused rows.
            for (; i < _infoRows.Length; ++i)
            {
                _infoRows[i].Clear();
            }

            _infoRowsInitialized = true;

            // The list camera is refreshed after rows change visibility and position so the scroll
            // area matches them.
            _infoRowsList.UpdateCamera();
        }

        _infoDialog.Show(null, false);
    }

    /// <summary>
    /// Acts only on owned entries: an idle item is worn and a worn item is removed through the
    /// server; product-only entries and other statuses do nothing.
    /// </summary>
    private void OnButtonEquip()
    {
        if (_selectedAvatarPanel != null)
        {
            ItemInfo itemInfo = _selectedAvatarPanel.ItemInfo;
            if (itemInfo != null)
            {
                switch (itemInfo.status)
                {
                    case ItemStatus.IDLE:
                        StartCoroutine(processWearItem(itemInfo));
                        break;
                    case ItemStatus.WEARING:
                        StartCoroutine(processUnwearItem(itemInfo));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Asks the server to wear the item, then applies the result locally. A user error code from
    /// the RPC is shown as-is. If the connection was re-established or game data now holds a
    /// different object for this iid, the list is rebuilt and the item looked up again, stopping if
    /// it is gone. On success equipItem applies the part and the item's entry is refreshed. Socket
    /// failures and timeouts show dialogs whose callback moves to the character scene; other RPC
    /// error codes do nothing.
    /// </summary>
    private IEnumerator processWearItem(ItemInfo itemInfo)
    {
        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);

        var rpc = new RPCContext();
        // Reconnection is turned off for this request; a reconnect is still handled below through
        // _reconnected.
        rpc.AutoReconnect = false;

        yield return StartCoroutine(Network.Instance.RPC_WearItemReq(rpc, itemInfo.iid));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                {
                    if (rpc._userErrorCode != 0)
                    {
                        ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null, null);
                        break;
                    }

                    WearItemAns ans = Network.Instance.Deserialize<WearItemAns>(rpc._ans);

                    // The reference comparison catches game data that replaced this item's object
                    // while the request was running.
                    bool reconnected = rpc._reconnected || itemInfo != PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
                    if (reconnected)
                    {
                        reloadInven(true, true);

                        itemInfo = PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
                        if (itemInfo == null)
                        {
                            break;
                        }
                    }

                    if (ans.errorCode == ErrorCode.OK)
                    {
                        AvatarItemListItemContainer found;
                        if (equipItem(itemInfo) &&
                            _iidToAvatarPanel.TryGetValue(itemInfo.iid, out found))
                        {
                            found.Refresh();
                        }
                    }
                    else
                    {
                        ErrorDialog.ShowCommonError(ans.errorCode, null, null);
                    }
                }
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(
                    SceneManager.Instance.moveToCharScene);
                break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(
                    ErrorCode.TIMEOUT,
                    SceneManager.Instance.moveToCharScene,
                    null);
                break;
        }

        yield break;
    }

    /// <summary>
    /// Applies a wear locally and updates the list. It returns false without change for an item
    /// already worn, item data that is missing or not an avatar, or a class requirement other than
    /// 0 that differs from the character's class. The entry of the item worn before in that
    /// category is found first so it can be refreshed after the swap; the new item's entry becomes
    /// the selection, the slots are force-refreshed, and true is returned even when ChangeParts
    /// reports false.
    /// </summary>
    private bool equipItem(ItemInfo itemInfo)
    {
        if (itemInfo.status == ItemStatus.WEARING)
        {
            return false;
        }

        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
        if (itemData == null || itemData.IsAvatar() == false ||
            (itemData.req.classReq != 0 && (uint)itemData.req.classReq != PridaRix.JDGameData.GetSelCharClassType()))
        {
            return false;
        }

        // Unequip Item.
        AvatarItemListItemContainer wearingInvenItem = null;
        ItemInfo wearingItem = PridaRix.JDGameData.GetSelCharWearedItem(itemData.category);
        if (wearingItem != null)
        {
            _iidToAvatarPanel.TryGetValue(wearingItem.iid, out wearingInvenItem);
        }

        // The legend set effect is applied only when ChangeParts returns true.
        if (PridaRix.JDGameData.ChangeParts(itemInfo, true))
        {
            TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
            if (null != localPC)
                localPC.ApplyLegendSetItemEffect(true);
        }

        if (wearingInvenItem != null)
        {
            wearingInvenItem.Refresh();
        }

        // Equip Item.
        if (_iidToAvatarPanel.TryGetValue(itemInfo.iid, out _selectedAvatarPanel))
        {
            _selectedAvatarPanel.Selected = true;
            _selectedAvatarPanel.Refresh();
        }

        // Forced, because _needRefreshEquipped is false after the first refresh.
        refreshEquipped(true);
        refreshInvenWithSelected();

        return true;
    }

    /// <summary>
    /// Same flow as processWearItem for removing a worn item: the server call, the reconnect and
    /// stale-object check, then unequipItem on success, with the same error dialogs.
    /// </summary>
    private IEnumerator processUnwearItem(ItemInfo itemInfo)
    {
        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);

        var rpc = new RPCContext();
        rpc.AutoReconnect = false;

        yield return StartCoroutine(Network.Instance.RPC_UnwearItemReq(rpc, itemInfo.iid));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                {
                    if (rpc._userErrorCode != 0)
                    {
                        ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null, null);
                        break;
                    }

                    UnwearItemAns ans = Network.Instance.Deserialize<UnwearItemAns>(rpc._ans);

                    bool reconnected = rpc._reconnected || itemInfo != PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
                    if (reconnected)
                    {
                        reloadInven(true, true);

                        itemInfo = PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
                        if (itemInfo == null)
                        {
                            break;
                        }
                    }

                    if (ans.errorCode == ErrorCode.OK)
                    {
                        AvatarItemListItemContainer found;
                        if (unequipItem(itemInfo) &&
                            _iidToAvatarPanel.TryGetValue(itemInfo.iid, out found))
                        {
                            found.Refresh();
                        }
                    }
                    else
                    {
                        ErrorDialog.ShowCommonError(ans.errorCode, null, null);
                    }

                }
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(
                    SceneManager.Instance.moveToCharScene);
                break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(
                    ErrorCode.TIMEOUT,
                    SceneManager.Instance.moveToCharScene,
                    null);
                break;
        }

        yield break;
    }

    /// <summary>
    /// Applies an unwear locally and updates the list. It rejects items not worn, item data that is
    /// missing or not an avatar, and a class mismatch. The entry of the item worn in that category
    /// is deselected and refreshed, the selection is cleared so refreshInvenWithSelected undoes any
    /// try-on, and the slots are force-refreshed.
    /// </summary>
    private bool unequipItem(ItemInfo itemInfo)
    {
        if (itemInfo.status != ItemStatus.WEARING)
        {
            return false;
        }

        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
        if (itemData == null || itemData.IsAvatar() == false ||
            (itemData.req.classReq != 0 && (uint)itemData.req.classReq != PridaRix.JDGameData.GetSelCharClassType()))
        {
            return false;
        }

        // Unequip Item.
        AvatarItemListItemContainer wearingInvenItem = null;
        ItemInfo wearingItem = PridaRix.JDGameData.GetSelCharWearedItem(itemData.category);
        if (wearingItem != null)
        {
            _iidToAvatarPanel.TryGetValue(wearingItem.iid, out wearingInvenItem);
        }

        PridaRix.JDGameData.UnequipParts(itemInfo, true);

        if (wearingInvenItem != null)
        {
            wearingInvenItem.Selected = false;
            wearingInvenItem.Refresh();
        }

        _selectedAvatarPanel = null;

        refreshEquipped(true);
        refreshInvenWithSelected();

        return true;
    }

    /// <summary>
    /// Clears the selection and restores the real look; because the selection is then null,
    /// refreshInvenWithSelected disables the equip and rollback buttons.
    /// </summary>
    private void OnButtonRollback()
    {
        if (_selectedAvatarPanel != null)
        {
            _selectedAvatarPanel.Selected = false;
            _selectedAvatarPanel = null;
        }

        rollbackAvatar();
        refreshInvenWithSelected();
    }

    /// <summary>
    /// A product is listed only when the string table has both its name and description; for code
    /// 1234 those are "product_1234" and "pdesc_1234". A product with IAP price info also needs the
    /// market to return product info for its iapId.
    /// </summary>
    private static bool isAvailProduct(ProductInfo product)
    {
        TorchStringTable tsTable = TorchStringTable.Instance;
        string strKey = string.Format("product_{0}", product.productCode);
        string descKey = string.Format("pdesc_{0}", product.productCode);
        if (tsTable.ContainsKey(strKey) == false ||
            tsTable.ContainsKey(descKey) == false)
        {
            return false;
        }

        if (product.iapPriceInfo != null &&
            Hive.Instance.GetMarketProductInfo(product.iapPriceInfo.iapId) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each shows a bonus from the current character stats using the "-" rule of setAvatarValue.
    /// </summary>
    private void refreshAvatarValues()
    {
        setAvatarValue(_dpsValue, PridaRix.JDGameData.CharStat.AddAvatarDPS);
        setAvatarValue(_defValue, PridaRix.JDGameData.CharStat.AddAvatarArmor);
        setAvatarValue(_hpValue, PridaRix.JDGameData.CharStat.AddAvatarHP);
    }

    /// <summary>
    /// Rebuilds the list for the current tab without keeping the selection, turns off the current
    /// tab's notification icon (calling UpdateNotify only if it was on), and enables every tab
    /// button except the current one.
    /// </summary>
    private void refreshTab()
    {
        reloadInven(false, false);

        GameObject notiIcon = _tabButtons[(int)_currTab].NotiIcon;
        if (notiIcon.activeSelf)
        {
            notiIcon.SetActive(false);
            RalraTialageController.UpdateNotify();
        }
        
        for (int i = 0; i < _tabButtons.Length; i++)
        {
            TabButton btn = _tabButtons[i];
            UIUtility.SetButtonEnabled(btn.Button, _currTab != btn.Type);
        }
    }

    /// <summary>
    /// Fetches the product list and rebuilds the tabs. It returns at once while another request has
    /// _inTransaction set, so a list request started during a wear or buy call is skipped. Products
    /// for class 0 or the character's class are kept. An "N"-flagged product the character already
    /// owns is removed from the list; one not owned and not yet checked today lights its category's
    /// tab. The list is sorted by sortOrder, the tab is rebuilt, and pending sales are shown if the
    /// show animation has finished.
    /// </summary>
    private IEnumerator processRequestProductList(bool restorePurchase)
    {
        if (_inTransaction)
        {
            Debug.Log("processRequestProductList is called twice");
            yield break;
        }

        Debug.Log("processRequestProductList is called");

        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);

        var rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_ProductListReq(rpc, false, true));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        // Transport errors are handled by CheckDefaultError, and the coroutine stops when it
        // reports one.
        if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false))
        {
            yield break;
        }

        ProductListAns ans = Network.Instance.Deserialize<ProductListAns>(rpc._ans);
        uint currClassType = PridaRix.JDGameData.GetSelCharClassType();
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null, null);
            yield break;
        }

        PridaRix.JDGameData.FriendPoint = ans.friendPoint;

        // The old list is cleared only after a successful reply, so a failed request keeps the
        // previous products.
        _productList.Clear();

        Dictionary<uint, bool> needTabNoti = new Dictionary<uint, bool>();
        bool needFlush = false;
        foreach (ProductInfo product in ans.products)
        {
            if (product.classType == 0 || product.classType == currClassType)
            {
                // New 노티.
                string flags = product.flags;
                if (flags.Contains("N"))
                {
                    bool ownItem = false;
                    ItemInfo itemInfo = PridaRix.JDGameData.GetSelCharItem(product.itemType);
                    if (itemInfo != null)
                    {
                        // A positive stack count counts as owning the product's item.
                        if (itemInfo.stackCount > 0)
                        {
                            ownItem = true;

                            // Only owned items pass true as the second argument; a false result
                            // asks for a preference flush after the loop.
                            if (false == UIUtility.GetDailyChecked(string.Format(TAB_NOTI_PREF_F, product.productCode), true, true))
                            {
                                needFlush = true;
                            }
                        }
                    }

                    if (false == ownItem && (false == UIUtility.GetDailyChecked(string.Format(TAB_NOTI_PREF_F, product.productCode), false, true)))
                    {
                        needTabNoti[product.productCategory] = true;
                    }

                    // Owned "N" products are left out of _productList, so reloadInven lists only
                    // the owned item for them.
                    if (ownItem)
                        continue;
                }

                _productList.Add(product);
            }
        }
        if (needFlush)
        {
            PridaRix.CustomPlayerPrefs.Flush();
        }

        _productList.Sort(
            delegate(ProductInfo x, ProductInfo y)
            {
                // Ascending by sortOrder cast to int: 3 against 7 gives -4, so 3 comes first.
                // List.Sort is not stable, so products with equal sortOrder may appear in any
                // order.
                return x.sortOrder == y.sortOrder ? 0 : (int)x.sortOrder - (int)y.sortOrder;
            });

        // Index 0 is the armor tab and 1 the weapon tab, matching the TabType values.
        _tabButtons[0].NotiIcon.SetActive(needTabNoti.ContainsKey((uint)ProductCategory.CATEGORY_ARMOR));
        _tabButtons[1].NotiIcon.SetActive(needTabNoti.ContainsKey((uint)ProductCategory.CATEGORY_WEAPON));

        // Rebuilds the list from the new products; refreshTab then clears the current tab's
        // notification icon again.
        refreshTab();

        // If the show animation is still running, processShowAnimation shows pending sales when it
        // finishes.
        if (_showAnimDone)
        {
            InGameSalesManager.Instance.ShowPendingSales();
        }
    }

    private void onCheckBoughtOnly()
    {
        // Flips between 0 (show all) and 1 (owned only) and rebuilds the list.
        _boughtOnlyIcon.TileIndex = (_boughtOnlyIcon.TileIndex == 0) ? 1 : 0;
        refreshTab();
    }

    /// <summary>
    /// Selecting a different entry deselects the old one and applies the new try-on; clicking the
    /// current selection again only re-marks it and scrolls to it.
    /// </summary>
    private void onClickButton(AvatarItemListItemContainer clicked, uint itemType)
    {
        if (clicked != _selectedAvatarPanel)
        {
            if (_selectedAvatarPanel != null)
            {
                _selectedAvatarPanel.Selected = false;
            }
            _selectedAvatarPanel = clicked;

            refreshInvenWithSelected();
        }

        clicked.Selected = true;
        _invenList.ScrollToItem(clicked, 0.5f);
    }

    /// <summary>
    /// Products flagged "L" or "P" with limitCount 0 show the out-of-stock error instead of the buy
    /// dialog; an item type missing from the table does nothing.
    /// </summary>
    private void onBuyButton(AvatarItemListItemContainer container, ProductInfo info)
    {
        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
        if (null != itemData)
        {
            if (info.flags.Contains("L") || info.flags.Contains("P"))
            {
                if(0 == info.limitCount)
                {
                    ErrorDialog.ShowCommonError(ErrorCode.SHOP_PRODUCT_STOCK, null, null);
                    return;
                }
            }

            showProductDialog(info, itemData);
        }
    }

    /// <summary>
    /// Opens the buy dialog unless another dialog is open or the product fails isAvailProduct. The
    /// description prefers "pdetail_" and falls back to "pdesc_", and it is left empty once the
    /// owned count of the matching item reaches the table maximum. The buy button shows the
    /// market's formatted price when the product has IAP price info with a non-empty iapId or a "C"
    /// flag; otherwise it shows priceSale with an icon chosen by priceItemType.
    /// </summary>
    private void showProductDialog(ProductInfo info, TorchItemDef.ItemData itemData)
    {
        if (_tempDB != null)
        {
            return;
        }

        TorchStringTable tsTable = TorchStringTable.Instance;

        if (isAvailProduct(info) == false)
        {
            return;
        }

        string strKey = string.Format("product_{0}", info.productCode);
        string descKey = string.Format("pdetail_{0}", info.productCode);
        if (tsTable.ContainsKey(descKey) == false)
        {
            descKey = string.Format("pdesc_{0}", info.productCode);
        }

        _tempDB = DialogBackground.CreateShopDialogBackground();
        _tempDB._TitleText.Text = tsTable.GetString("shop_buy_title", true);
        _tempDB._ContentText.Text = string.Empty;

        _tempDB._ContentRoot = _buyProductDialogContent;
        _tempDB._ContentWidth = 500.0f;
        _tempDB._ContentHeight = 176.0f;

        // Kept so onBuyProductCallback knows which product was confirmed.
        _currProduct = info;

        _bpdItemName.Text = tsTable.GetString(strKey, true);
        int maxPileCount = (int)AvatarCostumeTable.GetMaxAvatarCount();
        int itemCount = 0;
        // Costume products use the count of item 5200001 and every other category the count of
        // 5200000.
        if (itemData.category == TorchItemDef.ItemCategory.AvatarCostume)
            itemCount = PridaRix.JDGameData.GetItemCount(5200001u);
        else
            itemCount = PridaRix.JDGameData.GetItemCount(5200000u);

        // Full 이면 표시하지 않는다.
        if (itemCount < maxPileCount)
        {
            _bpdItemDesc.Text = tsTable.GetString(descKey, true);
        }
        else
        {
            _bpdItemDesc.Text = string.Empty;
        }

        InventoryController.CreateAndPlaceInvenIcon(_bpdItemIcon, itemData, TorchItemDef.ItemIconType.IconType_Inven);

        var buyButtonInfo = new DialogBackground.ButtonInfo(
            tsTable.GetString("buy"),
            "DIALOG_BACKGROUND_YES",
            true,
            0.6f,
            DialogBackground.InfoIconType.TYPE_NONE,
            null,
            DialogBackground.InfoIconType.TYPE_NONE,
            null);

        bool usingIapPrice = false;
        if (info.iapPriceInfo != null)
        {
            if (info.iapPriceInfo.iapId.Length > 0 ||
                info.flags.Contains("C"))
            {
                usingIapPrice = true;
            }
        }
        if (usingIapPrice == false)
        {
            buyButtonInfo.InfoText = info.priceInfo.priceSale.ToString();
            switch (info.priceInfo.priceItemType)
            {
                // Price type 900006 gets the gem icon, 900013 the ticket icon, and any other type
                // the gold icon.
                case 900006:
                    buyButtonInfo.IconType = DialogBackground.InfoIconType.TYPE_GEM;
                    break;
                case 900013:
                    buyButtonInfo.IconType = DialogBackground.InfoIconType.TYPE_TICKET;
                    break;
                default:
                    buyButtonInfo.IconType = DialogBackground.InfoIconType.TYPE_GOLD;
                    break;
            }
        }
        else
        {
            Hive.MarketProductInfo mpi = Hive.Instance.GetMarketProductInfo(info.iapPriceInfo.iapId);
            string formattedPrice = HiveUtil.GetIapFormattedPrice(mpi, info);
            buyButtonInfo.ButtonText = tsTable.GetString("buy") + " " + formattedPrice;
        }

        _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(
                tsTable.GetString("cancel"),
                "DIALOG_BACKGROUND_BACK",
                true,
                0.4f,
                DialogBackground.InfoIconType.TYPE_NONE,
                null,
                DialogBackground.InfoIconType.TYPE_NONE,
                null),
            buyButtonInfo
        };

        // The cancel button returns "DIALOG_BACKGROUND_BACK" and the buy button
        // "DIALOG_BACKGROUND_YES", which the callback compares against.
        _tempDB._Callback = onBuyProductCallback;

        _tempDB.Apply();
        _tempDB.Show();
    }

    /// <summary>
    /// _tempDB is cleared before the dialog is closed, so a new dialog can open afterwards. On
    /// confirmation the player's balance is checked by price type: 900006 against Gem, 900005
    /// against Gold, and any other type against the count of that item, checked only when the item
    /// table knows it. A shortfall shows a dialog and stops; otherwise the buy check starts. Any
    /// other result clears _currProduct.
    /// </summary>
    private void onBuyProductCallback(DialogBackground db)
    {
        string result = db.Result;
        _tempDB = null;
        DialogBackground.DEFAULT_CALLBACK(db);

        if (result.Equals("DIALOG_BACKGROUND_YES"))
        {
            switch (_currProduct.priceInfo.priceItemType)
            {
                case 900006:
                    if (PridaRix.JDGameData.Gem < _currProduct.priceInfo.priceSale)
                    {
                        ErrorDialog.ShowNotEnoughGem();
                        return;
                    }
                    break;
                case 900005:
                    if (PridaRix.JDGameData.Gold < _currProduct.priceInfo.priceSale)
                    {
                        ErrorDialog.ShowNotEnoughGold();
                        return;
                    }
                    break;
                default:
                    {
                        uint priceItemType = _currProduct.priceInfo.priceItemType;
                        int myItemCount = PridaRix.JDGameData.GetItemCount(priceItemType);
                        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(priceItemType);
                        if (itemData != null && myItemCount < _currProduct.priceInfo.priceSale)
                        {
                            DialogBackground.ShowOKDialog(
                                "notice",
                                "common_not_enough_item",
                                new object[] { itemData.displayName });
                            return;
                        }
                    }
                    break;
            }

            // _currProduct is left set; onPurchaseCompleted clears it.
            StartCoroutine(processBuyAvatar(_currProduct));
        }
        else
        {
            _currProduct = null;
        }
    }

    /// <summary>
    /// Asks the server whether the product can be bought and, only on success, hands it to
    /// PurchaseManager with onPurchaseCompleted as the callback. It refuses to start while another
    /// request has _inTransaction set, and socket failures and timeouts show dialogs that move to
    /// the character scene.
    /// </summary>
    private IEnumerator processBuyAvatar(ProductInfo product)
    {
        if (_inTransaction)
        {
            Debug.Log("processBuyAvatar in transaction");
            yield break;
        }

        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);

        var rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_ProductBuyCheckReq(rpc, product.productCode));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                {
                    if (rpc._userErrorCode != 0)
                    {
                        ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null, null);
                        yield break;
                    }
                }
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(
                    SceneManager.Instance.moveToCharScene);

                yield break;

            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(
                    ErrorCode.TIMEOUT,
                    SceneManager.Instance.moveToCharScene,
                    null);
                yield break;
        }

        ProductBuyCheckAns ans = Network.Instance.Deserialize<ProductBuyCheckAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null, null);
            yield break;
        }

        PurchaseManager.Instance.Purchase(product, onPurchaseCompleted);
    }

    /// <summary>
    /// Runs when the purchase notice closes; if onPurchaseCompleted selected the new item, it asks
    /// whether to equip it, and a yes goes through OnButtonEquip and the wear request.
    /// </summary>
    private void buyCompleteCheckEquip(DialogBackground bcdb)
    {
        DialogBackground.DEFAULT_CALLBACK(bcdb);

        if (_selectedAvatarPanel != null)
        {
            TorchStringTable tsTable = TorchStringTable.Instance;
            DialogBackground.ShowYesNoDialogSimple(
                tsTable.GetString("costume_equip_confirm_title"),
                tsTable.GetString("costume_equip_confirm_desc"),
                delegate(DialogBackground db)
                {
                    string result = db.Result;
                    DialogBackground.DEFAULT_CALLBACK(db);

                    if (result.Equals("DIALOG_BACKGROUND_YES"))
                    {
                        OnButtonEquip();
                    }
                });
        }
    }

    /// <summary>
    /// Handles a finished purchase. With product info, a notice naming the product is shown
    /// (skipped for gacha tickets or unknown item types) and its close offers to equip; with null
    /// info a notice with an empty name is shown without that offer. The list is then rebuilt
    /// without keeping the selection, the owned entry with the bought item type is selected, and
    /// stats, slots, stat values and info rows are refreshed.
    /// </summary>
    private void onPurchaseCompleted(ProductInfo info, bool promoted)
    {
        TorchStringTable tsTable = TorchStringTable.Instance;
        string itemName = string.Empty;
        if (info != null)
        {
            TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
            if (itemData != null && itemData.IsGachaTicket() == false)
            {
                string productKey = string.Format("product_{0}", info.productCode);
                itemName = TorchStringTable.Instance.GetString(productKey);
                DialogBackground.ShowOKDialogSimple(
                    tsTable.GetString("notice"),
                    string.Format(
                        tsTable.GetString("buy_complete_a"),
                        itemName),
                    buyCompleteCheckEquip);
            }
        }
        else
        {
            DialogBackground.ShowOKDialogSimple(
                tsTable.GetString("notice"),
                string.Format(
                    tsTable.GetString("buy_complete_a"),
                    itemName),
                null);
        }

        // Rebuilt so the newly bought item appears as an owned entry that the loop below can find.
        reloadInven(true, false);

        foreach (KeyValuePair<ulong, AvatarItemListItemContainer> elem in _iidToAvatarPanel)
        {
            ItemInfo info2 = elem.Value.ItemInfo;
            
            // If several owned entries share the type, the last one enumerated stays selected,
            // though each is marked Selected.
            if (info != null && info2.itemType == info.itemType)
            {
                _selectedAvatarPanel = elem.Value;
                _selectedAvatarPanel.Selected = true;
            }
        }

        // 능력치 상승치 재계산.
        CharStatBuilder csb = new CharStatBuilder(PridaRix.JDGameData.CharStat);
        csb.Recalculate();

        // Applies the new selection before the forced slot refresh.
        refreshInvenWithSelected();
        refreshEquipped(true);

        PridaRix.JDGameData.RecalculateAllStats();
        refreshAvatarValues();

        _currProduct = null;

        // Owned piece counts may have changed, so the info rows are rebuilt next time.
        _infoRowsInitialized = false;
    }

    /// <summary>
    /// Changes only the local x position, keeping y and z.
    /// </summary>
    private static void setTransformX(GameObject obj, float x)
    {
        Vector3 locPos = obj.transform.localPosition;
        locPos.x = x;
        obj.transform.localPosition = locPos;
    }

    /// <summary>
    /// Puts both top panels at their resting x of 0, the end state of the show animation.
    /// </summary>
    private void initAnimation()
    {
        setTransformX(_topLeftPanel, 0.0f);
        setTransformX(_topRightPanel, 0.0f);
    }

    /// <summary>
    /// Slides the top panels in over 1.2 time units with input locked. The right panel waits at
    /// screenWidth - 463 until 0.1, eases to 0 by 0.25 and stays there. The left panel waits at
    /// -463 until 0.2, eases to 0 by 0.35, then plays a punch of size 60 until the end. Each frame
    /// advances at most 1/30, so slow frames stretch the animation instead of skipping it: it takes
    /// at least 36 frames.
    /// </summary>
    private IEnumerator processShowAnimation()
    {
        float screenWidth = (_anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x);

        UIManager.instance.LockInput();

        SceneManager.PlaceLocalPCForUI(_modelPlaceholder, true);

        var leftPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
        var leftPunchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

        var rightPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

        float accumTime = 0.0f;
        // Start offset for the right panel; the interpolator moves it by -rightStart, ending at 0.
        float rightStart = screenWidth - 463.0f;
        while (accumTime < 1.2f)
        {
            // Left Panel
            if (accumTime >= 0.2f && accumTime < 0.35f)
            {
                float toX = leftPosAnimInterp(accumTime - 0.2f, -463.0f, 463.0f, 0.15f);
                setTransformX(_topLeftPanel, toX);
            }
            else if (accumTime >= 0.35f)
            {
                float toX = leftPunchAnimInterp(accumTime - 0.35f, 0.0f, 60.0f, 0.85f);
                setTransformX(_topLeftPanel, toX);
            }
            else
            {
                setTransformX(_topLeftPanel, -463.0f);
            }

            // Right Panel
            if (accumTime >= 0.1f && accumTime < 0.25f)
            {
                float toX = rightPosAnimInterp(accumTime - 0.1f, rightStart, -rightStart, 0.15f);
                setTransformX(_topRightPanel, toX);
            }
            else if (accumTime >= 0.25f)
            {
                setTransformX(_topRightPanel, 0.0f);
            }
            else
            {
                setTransformX(_topRightPanel, rightStart);
            }
            yield return null;

            // Time is added after the yield, so the first frame is drawn at time 0 with both
            // panels at their start positions.
            accumTime += Mathf.Min(Time.deltaTime, 1.0f / 30.0f);
        }

        // Snaps both panels to 0, removing any leftover offset from the punch easing.
        initAnimation();

        TopMenuController.OnBottomMenuAnimationDone();

        UIManager.instance.UnlockInput();

        _showAnimDone = true;

        // Pending sales appear here only if products are already loaded; otherwise
        // processRequestProductList shows them.
        if (_productList.Count > 0)
        {
            InGameSalesManager.Instance.ShowPendingSales();
        }
    }

    /// <summary>
    /// Slides the top panels out over 0.25 time units with input locked: the right panel moves from
    /// 0 to screenWidth - 382 during the first 0.15, and the left panel from 0 to -382 between 0.1
    /// and 0.25. Only afterwards is the screen deactivated and any pending inventory push carried
    /// out.
    /// </summary>
    private IEnumerator processHideAnimation()
    {
        float screenWidth = (_anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x);

        UIManager.instance.LockInput();

        var posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

        float accumTime = 0.0f;
        float rightEnd = screenWidth - 382.0f;

        while (accumTime < 0.25f)
        {
            // Left Panel
            if (accumTime >= 0.1f)
            {
                float toX = posAnimInterp(accumTime - 0.1f, 0.0f, -382.0f, 0.15f);
                setTransformX(_topLeftPanel, toX);
            }
            else
            {
                setTransformX(_topLeftPanel, 0.0f);
            }

            // Right Panel
            if (accumTime < 0.15f)
            {
                float toX = posAnimInterp(accumTime, 0.0f, rightEnd, 0.15f);
                setTransformX(_topRightPanel, toX);
            }
            else
            {
                setTransformX(_topRightPanel, rightEnd);
            }
            yield return null;

            // Same 1/30 per-frame cap as the show animation.
            accumTime += Mathf.Min(Time.deltaTime, 1.0f / 30.0f);
        }

        UIManager.instance.UnlockInput();

        gameObject.SetActive(false);
        checkNeedPushInven();
    }

    /// <summary>
    /// Clears the selection before the base handler runs, so the next visit starts with nothing
    /// selected.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        if (_selectedAvatarPanel != null)
        {
            _selectedAvatarPanel.Selected = false;
            _selectedAvatarPanel = null;
        }

        return base.OnUIStackManagerBack();
    }
    // Static functions.
	
    //변하는 컨텐츠 최상위에 있는지 확인
    public static bool IsTopContent()
    {
        // True when the top bottom-menu content has an AvatarController component; false when
        // there is no top content.
        BottomMenuController currentTopMenuController = TopMenuController.GetTopContent();
        if(currentTopMenuController != null)
        {
            return currentTopMenuController.gameObject.GetComponent<AvatarController>() != null;
        }
		
        return false;
    }

    /// <summary>
    /// Finds this controller through the UI stack by the tag used in ShowAvatar; returns null when
    /// there is no stack manager or no object with that tag.
    /// </summary>
    private static AvatarController getCtrl()
    {
        var uim = UIStackManager.Instance;
        if (uim != null)
        {
            var ctrlObj = uim.ObjectByTag("UISTACK_AVATAR");
            if (ctrlObj != null)
            {
                return ctrlObj.GetComponent<AvatarController>();
            }
        }

        return null;
    }

    public static void ShowAvatar()
    {
        // Pushes the "Menu_Avatar" bottom menu under the tag "UISTACK_AVATAR", the same tag
        // getCtrl looks up.
        TopMenuController.PushBottomMenu<AvatarController>("Menu_Avatar", "UISTACK_AVATAR", null, 600.0f, false);
    }

	// Show Avatar Info
	public void showAvatarInfo()
	{
		// Hiding first makes a second open restart the description dialog rather than stack on the
		// first.
		_awakeDescContent.Hide();
		_awakeDescContent.Show(onCloseShowAvater);
	}
	/// <summary>
	/// Close handler for the description dialog opened by showAvatarInfo.
	/// </summary>
	void onCloseShowAvater(DialogBackground db)
	{	
		_awakeDescContent.Hide();
	}

    // PopUp Avatar Info
    private void popUpAvatarInfo()
    {
        // Same hide-then-show as showAvatarInfo; Show calls this when AvatarIntro is false.
        _awakeDescContent.Hide();
        _awakeDescContent.Show(onClosePopUpAvatarInfo);
    }
    /// <summary>
    /// Close handler for the description dialog opened by popUpAvatarInfo.
    /// </summary>
    void onClosePopUpAvatarInfo(DialogBackground db)
    {
        _awakeDescContent.Hide();
    }

    /// <summary>
    /// Handles the enchant dialog result. Gold and gem choices check the balance against the table
    /// cost at the item's current enchant level, show a not-enough dialog on a shortfall, and
    /// otherwise start processEnchantAvatar. _currEnchantAvatar is cleared after the coroutine has
    /// taken its reference; a null result or a missing enchant table leaves it set.
    /// </summary>
    private void onEnchantAvatarCallback(DialogBackground db)
    {
        string result = db.Result;

        AvatarEnchantTable enchantTab = AvatarEnchantTable.Instance;

        DialogBackground.DEFAULT_CALLBACK(db);
        _tempDB = null;

        if (result != null && enchantTab != null)
        {
            if (result.Equals(ENCHANT_GOLD))
            {
                // 골드가 부족하다.
                if (PridaRix.JDGameData.Gold < enchantTab.GetAvatarLevelUpGold(_currEnchantAvatar.enchantLevel))
                {
                    ErrorDialog.ShowNotEnoughGold();
                    return;
                }

                // The coroutine already holds the item reference, so clearing _currEnchantAvatar
                // afterwards does not affect it.
                StartCoroutine(processEnchantAvatar(_currEnchantAvatar, ENCHANT_TYPE.normal));
            }
            else if (result.Equals(ENCHANT_GEM))
            {
                // 젬이 부족하다.
                if (PridaRix.JDGameData.Gem < enchantTab.GetAvatarLevelUpGem(_currEnchantAvatar.enchantLevel))
                {
                    ErrorDialog.ShowNotEnoughGem();
                    return;
                }

                StartCoroutine(processEnchantAvatar(_currEnchantAvatar, ENCHANT_TYPE.gem));
            }
            else
            {
                DialogBackground.DEFAULT_CALLBACK(db);
                _tempDB = null;
            }

            _currEnchantAvatar = null;
        }
    }

    /// <summary>
    /// Sends the enchant request (gem when type is gem), then on success writes the new level and
    /// exp to the item, reads the stack counts of items 4210001, 4210002 and 4210003 from the
    /// reply, recalculates stats with them, rebuilds the list keeping the selection, sets Gem or
    /// Gold to the remaining amount, and shows the result. Transport errors go through
    /// CheckDefaultError with a move to the character scene.
    /// </summary>
    private IEnumerator processEnchantAvatar(ItemInfo info, ENCHANT_TYPE type)
    {
        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);

        var rpc = new RPCContext();

        rpc.AutoReconnect = false;

        yield return StartCoroutine(Network.Instance.RPC_EnchantAvatarReq(rpc, info.iid, type == ENCHANT_TYPE.gem));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (ErrorDialog.CheckDefaultError(rpc._errorCode, SceneManager.Instance.moveToCharScene))
        {
            yield break;
        }

        EnchantAvatarAns ans = Network.Instance.Deserialize<EnchantAvatarAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, null, null);
            yield break;
        }

        if (info != null)
        {
            info.enchantLevel = ans.enchantLevel;
            info.exp = ans.exp;

            uint setSlot1_Stack = 0;
            uint setSlot2_Stack = 0;
            uint setSlot3_Stack = 0;

            // Each count keeps the last matching item in ans.items, and stays 0 when none is
            // returned.
            foreach (ItemInfo item in ans.items)
            {
                TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(item.itemType);
                if (null != itemData)
                {
                    if (4210001 == itemData.id)
                    {
                        setSlot1_Stack = item.stackCount;
                    }
                    if (4210002 == itemData.id)
                    {
                        setSlot2_Stack = item.stackCount;
                    }
                    if (4210003 == itemData.id)
                    {
                        setSlot3_Stack = item.stackCount;
                    }
                }
            }

            // 능력치 상승치 재계산.
            CharStatBuilder csb = new CharStatBuilder(PridaRix.JDGameData.CharStat);
            csb.AvatarEnchantRecalculate(setSlot1_Stack, setSlot2_Stack, setSlot3_Stack);
            csb.Recalculate();

            PridaRix.JDGameData.RecalculateAllStats();
            // The list is rebuilt keeping the selection, so the enchanted item stays selected and
            // shows its new level.
            reloadInven(false, true);
            refreshAvatarValues();

            // ans.rest is the remaining balance of the currency that was spent, chosen by
            // ans.useGem.
            if (ans.useGem)
            {
                PridaRix.JDGameData.Gem = ans.rest;
            }
            else
            {
                PridaRix.JDGameData.Gold = ans.rest;
            }
            TopMenuController.UpdateStat(false);

            TorchStringTable tsTable = TorchStringTable.Instance;
            TorchItemDef.ItemData resultItemData = PridaRix.JDItemTable.GetItemData(info.itemType);

            if (null != tsTable && null != resultItemData && null != info)
            {
                DialogBackground.ShowOKDialogSimple(
                    tsTable.GetString("notice"),
                    string.Format(tsTable.GetString("avatar_enchant_result"), resultItemData.displayName, info.enchantLevel),
                    null);
            }
        }
    }

    /// <summary>
    /// Records the item for onEnchantAvatarCallback and opens the dialog; an item type missing from
    /// the table does nothing.
    /// </summary>
    private void onEnchantButton(AvatarItemListItemContainer container, ItemInfo info, bool useGem, bool max_by_cash)
    {
        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
        if (itemData != null)
        {
            _currEnchantAvatar = info;
            showEnchantDialog(info, itemData, useGem, max_by_cash);
        }
    }

    /// <summary>
    /// Builds the enchant dialog unless another dialog is open or a table is missing. The confirm
    /// button pays in gems or gold according to useGem and shows the cost from the enchant table at
    /// the current level. Each stat line shows the current value, formatted by setAvatarValue,
    /// followed by a color-tagged gain to the next level: with ATK 10 at level 3 and 14 at level 4
    /// it reads "+10" then a tag holding 4.
    /// </summary>
    private void showEnchantDialog(ItemInfo info, TorchItemDef.ItemData itemData, bool useGem, bool max_by_cash)
    {
        if (_tempDB != null)
        {
            return;
        }

        TorchStringTable tsTable = TorchStringTable.Instance;
        AvatarEnchantTable tab = AvatarEnchantTable.Instance;
        if (tsTable != null && tab != null)
        {
            _tempDB = DialogBackground.CreateShopDialogBackground();
            _tempDB._TitleText.Text = tsTable.GetString("avatar_enchant");
            _tempDB._ContentText.Text = string.Empty;

            _tempDB._ContentRoot = _enchantAvatarDialogContent;
            _tempDB._ContentWidth = 500.0f;
            _tempDB._ContentHeight = 176.0f;

            DialogBackground.ButtonInfo ei = null;
            // The button's result string, ENCHANT_GEM or ENCHANT_GOLD, is what
            // onEnchantAvatarCallback uses to pick the currency.
            if (useGem)
            {
                ei = new DialogBackground.ButtonInfo(
                    tsTable.GetString("avatar_enchant_gem"),
                    ENCHANT_GEM,
                    true,
                    0.6f,
                    DialogBackground.InfoIconType.TYPE_NONE,
                    null,
                    DialogBackground.InfoIconType.TYPE_NONE,
                    null);

                ei.InfoText = tab.GetAvatarLevelUpGem(info.enchantLevel).ToString();
                ei.IconType = DialogBackground.InfoIconType.TYPE_GEM;
            }
            else
            {
                ei = new DialogBackground.ButtonInfo(
                    tsTable.GetString("inven_enchant"),
                    ENCHANT_GOLD,
                    true,
                    0.6f,
                    DialogBackground.InfoIconType.TYPE_NONE,
                    null,
                    DialogBackground.InfoIconType.TYPE_NONE,
                    null);

                ei.InfoText = tab.GetAvatarLevelUpGold(info.enchantLevel).ToString();
                ei.IconType = DialogBackground.InfoIconType.TYPE_GOLD;
            }

            _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
            {
                new DialogBackground.ButtonInfo(
                    tsTable.GetString("cancel"),
                    "DIALOG_BACKGROUND_BACK",
                    true,
                    0.4f,
                    DialogBackground.InfoIconType.TYPE_NONE,
                    null,
                    DialogBackground.InfoIconType.TYPE_NONE,
                    null),
                ei
            };

            InventoryController.CreateAndPlaceInvenIcon(_eadItemIcon, itemData, TorchItemDef.ItemIconType.IconType_Inven);

            _eadItemName.Text = itemData.displayName;

            _eadATKTitle.Text = tsTable.GetString("avatar_stat_attack");
            _eadDEFTitle.Text = tsTable.GetString("avatar_stat_defense");
            _eadHPTitle.Text = tsTable.GetString("hp");

            uint curLv = info.enchantLevel;
            // Values at or below 0.5 show "-", and the gain is still appended after it.
            setAvatarValue(_eadATKValue, (float)tab.GetAvatarATK(curLv));
            setAvatarValue(_eadDEFValue, (float)tab.GetAvatarDEF(curLv));
            setAvatarValue(_eadHPValue, (float)tab.GetAvatarHP(curLv));

            // Subtracting from the next level's value gives the gain shown in parentheses.
            _eadATKValue.Text += string.Format("  [#00FF00](ⓤ{0})[#]", tab.GetAvatarATK(curLv+ 1) - tab.GetAvatarATK(curLv));
            _eadDEFValue.Text += string.Format("  [#00FF00](ⓤ{0})[#]", tab.GetAvatarDEF(curLv+ 1) - tab.GetAvatarDEF(curLv));
            _eadHPValue.Text += string.Format("  [#00FF00](ⓤ{0})[#]", tab.GetAvatarHP(curLv+ 1) - tab.GetAvatarHP(curLv));

            _tempDB._Callback = onEnchantAvatarCallback;

            _tempDB.Apply();
            _tempDB.Show();
        }
    }
}
