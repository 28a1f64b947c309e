/*
 * Runs the shop bottom menu: it fetches the product list from the server, fills one scroll list
 * per tab category, shows a gacha-mileage or VIP-progress panel at the bottom, and opens buy
 * dialogs that hand the purchase to PurchaseManager. Show(true) saves the menu phase, checks any
 * discount ticket, starts the product request and the slide-in animation; the request ends in
 * refreshTab, which rebuilds the list and may open the discounted product's dialog automatically.
 * A buy starts in onBuyButton or onRewardBox, passes through one of four dialogs and its callback,
 * and ends in onPurchaseCompleted. Those steps share _currProduct, _currProductContainer,
 * _discountTicket and _tempDB, and each end path clears them.
 */
using UnityEngine;
using System.Collections;
using PridaRix;
using System.Collections.Generic;
using obritia;
using obritia.Shop;
using System;
using obritia.Common;
using obritia.Client;

/// <summary>
/// Holds every UI reference as an inspector field; the prefixes _bpd, _bgd, _bgsd, _bwd and
/// _vid/_gpd group the widgets of the product, gacha, gacha-select, wing and info dialogs.
/// </summary>
public class ShopController : BottomMenuController
{
    /// <summary>
    /// Format for the per-product preference key that records the daily check of an "N"-flagged
    /// product; filled with productCode, so product 1203 gives "shop_tab_pid_1203".
    /// </summary>
    public const string TAB_NOTI_PREF_F = "shop_tab_pid_{0}";

    public EZScreenPlacement _anchorLeft;
    public EZScreenPlacement _anchorRight;
    public GameObject[] _animRoots;
    public AnchoredManipulator[] _anchored;
    public SpriteText _title;
    public SpriteText _dCoinValue;
    public SpriteText _heartValue;
    public SpriteText _ticketValue;
    public Transform _tabCenter;
    /// <summary>
    /// For entries 0 to 5, processRequestProductList looks up a tab's button by its TabType value,
    /// so these must stay in enum order.
    /// </summary>
    public TabButton[] _tabButtons;
    public float _tabPaddingLeft;
    public float _tabPaddingRight;
    public UIScrollList _itemList;
    public GameObject _itemPrefab;
    /// <summary>
    /// Subtracted from the available width between the two anchors to set the scroll list's
    /// viewable width.
    /// </summary>
    public float _itemListPadding;
    public GameObject _rewardBoxActiveEffect;
    public GameObject[] _gachaVisibles;
    public GameObject[] _mileageVisibles;
    public SpriteText _infoButtonTitle;
    public AutoSimpleSprite[] _mileagePoints;
    public GameObject[] _mileagePointEffects;
    public SpriteText _currVIPTitle;
    public SpriteText _currVIPValue;
    public SpriteText _nextVIPTitle;
    public SpriteText _nextVIPValue;
    public SpriteRoot _VIPGauge;
    public SpriteText _VIPGaugeValue;
    public SpriteText _rewardBoxText;
    public TileButtonHandler _earnGemButton;
    public GameObject _buyProductDialogContent;
    public SpriteText _bpdItemName;
    public SpriteText _bpdItemDesc;
    public ItemIcon _bpdItemIcon;
    public GameObject _bpdRefundPolicy;
    public AutoSimpleSprite _bpdDiscount;
    public SpriteText _bpdbuyPrice;
    public AutoSimpleSprite _bpdvalueIcon;
    public SpriteText _bpdprevPrice;
    public SpriteRoot _bpdprevPriceStrikethrough;
    public GameObject _bpdprevPriceArrow;
    public SpriteText _bpdiapPrice;
    public DialogBackgroundHelper _buyGachaDialogContent;
    public SpriteText _bgdItemName;
    public SpriteText _bgdItemDesc;
    public SpriteText _bgdItemMileage;
    public ItemIcon _bgdItemIcon;
    public ItemIcon[] _bgdAvailableItems;
    public AutoSimpleSprite _bgdDiscount;
    public SpriteText _bgdbuyPrice;
    public AutoSimpleSprite _bgdvalueIcon;
    public SpriteText _bgdprevPrice;
    public SpriteRoot _bgdprevPriceStrikethrough;
    public GameObject _bgdprevPriceArrow;
    public SpriteText _bgdiapPrice;
    /// <summary>
    /// Starts at -1 so the first call to showGachaDialogImpl stores the content's designed height;
    /// later calls add the discount strip to that stored base instead of to an already enlarged
    /// height.
    /// </summary>
    private float _buyGachaDialogContentHeight = -1;
    public DialogBackgroundHelper _buyGachaSelectDialogContent;
    public SpriteText _bgsdItemName;
    public SpriteText _bgsdItemDesc;
    public SpriteText _bgsdItemMileage;
    public ItemIcon _bgsdItemIcon;
    public SelectIcon[] _bgsdAvailableItems;
    public AutoSimpleSprite _bgsdDiscount;
    public SpriteText _bgsdbuyPrice;
    public AutoSimpleSprite _bgsdvalueIcon;
    public SpriteText _bgsdprevPrice;
    public SpriteRoot _bgsdprevPriceStrikethrough;
    public GameObject _bgsdprevPriceArrow;
    public SpriteText _bgsdiapPrice;
    /// <summary>
    /// Same -1 sentinel as the gacha dialog: the select dialog's designed height is read once and
    /// then reused as the base on each show.
    /// </summary>
    private float _buyGachaSelectDialogContentHeight = -1;
    public DialogBackgroundHelper _buyWingDialogContent;
    public SpriteText _bwdItemName;
    public SpriteText _bwdItemDesc;
    public SpriteText _bwdItemMileage;
    public ItemIcon _bwdItemIcon;
    public UIScrollList _bwdItemProperties;
    public GameObject _bwdItemPrefab;
    public AutoSimpleSprite _bwdDiscount;
    public SpriteText _bwdbuyPrice;
    public AutoSimpleSprite _bwdvalueIcon;
    public SpriteText _bwdprevPrice;
    public SpriteRoot _bwdprevPriceStrikethrough;
    public GameObject _bwdprevPriceArrow;
    public SpriteText _bwdiapPrice;
    /// <summary>
    /// Same -1 sentinel for the wing dialog; each show resets _height to this base before any
    /// discount strip is added.
    /// </summary>
    private float _buyWingDialogContentHeight = -1;
    public GameObject _vipInfoDialogContent;
    public SpriteText _vidCurrTitle;
    public SpriteText _vidCurrValue;
    public SpriteText _vidNextInfo;
    public SpriteText _vidNextDesc;
    public SpriteText _vidClassInfoTitle;
    public SpriteText _vidClassInfoDesc;
    public TileButtonHandler _vidClassInfoPrev;
    public TileButtonHandler _vidClassInfoNext;
    public GameObject _gachaPointDialogContent;
    public SpriteText _gpdDescTop;
    public SpriteText _gpdDescBottom;
    public SpriteText _gpdDescBox;

    /// <summary>
    /// Tab shown when the menu opens; ShowShop or a valid discount ticket sets it, and its value
    /// also picks the flag sent with the product-list request.
    /// </summary>
    TabType _initTab = TabType.TYPE_EVENT;
    Stack<ShopItemListItemContainer> _itemPool = new Stack<ShopItemListItemContainer>();
    List<ProductInfo> _productList = new List<ProductInfo>();
    /// <summary>
    /// Tab whose products are in the list; its value is compared directly with
    /// ProductInfo.productCategory.
    /// </summary>
    TabType _currTab = TabType.TYPE_EVENT;
    bool _initialized = false;
    /// <summary>
    /// Product whose flags contain "M"; it is kept out of the tab lists and is bought only through
    /// the reward box.
    /// </summary>
    obritia.Shop.ProductInfo _mileageGachaProductInfo;
    /// <summary>
    /// The one plain dialog open at a time; each show method returns early while it is set, and
    /// each close path sets it back to null.
    /// </summary>
    DialogBackground _tempDB = null;
    /// <summary>
    /// Set while a product-list request is in flight so a second request started meanwhile returns
    /// at once.
    /// </summary>
    bool _inTransaction = false;
    /// <summary>
    /// Product of the open buy dialog; every buy callback reads its price from here, so it must be
    /// set before a dialog opens and stays until the purchase completes or is cancelled.
    /// </summary>
    obritia.Shop.ProductInfo _currProduct;
    /// <summary>
    /// Level whose benefits the VIP info dialog shows; kept between 1 and the table's maximum
    /// level.
    /// </summary>
    int _vipInfoContentLevel;
    /// <summary>
    /// MenuPhase and IsStopPlaying as they were before the shop opened, put back by Show(false).
    /// </summary>
    bool _lastMenuPhase;
    bool _lastIsStopPlaying;
    /// <summary>
    /// List entry of the product being bought; after a non-promoted purchase it is Set again with
    /// the same product to refresh its display.
    /// </summary>
    ShopItemListItemContainer _currProductContainer;
    /// <summary>
    /// List entry matching the discount ticket's product, found during refreshTab and used there to
    /// open its buy dialog.
    /// </summary>
    ShopItemListItemContainer _discountProductContainer;
    /// <summary>
    /// True once the slide-in animation ends; pending sales are shown either here or after the
    /// product list arrives, whichever finishes last.
    /// </summary>
    bool _showAnimDone = false;
    /// <summary>
    /// Parts category picked in the gacha-select dialog; None means nothing is picked, and the buy
    /// callback rejects values outside Chest..Cloak.
    /// </summary>
    TorchItemDef.ItemCategory _gachaSelParts = TorchItemDef.ItemCategory.None;
    /// <summary>
    /// Which bottom panel is shown; it starts at TYPE_INIT, so the first showGachaInfo, showVIPInfo
    /// or clearBottomInfo call is not skipped by their same-state checks.
    /// </summary>
    BottomInfoType _bottomInfo;
    /// <summary>
    /// Extra dialog height for the discount strip; each dialog grows by this much and moves its
    /// content up by half of it.
    /// </summary>
    public int _discountInfoHeight = 0;
    /// <summary>
    /// Discount ticket item passed to ShowShop; its itemType keys DiscountTicketTable and is sent
    /// with the purchase, and it is cleared when a purchase ends or is cancelled.
    /// </summary>
    ItemInfo _discountTicket = null;
    /// <summary>
    /// Tab ids; the values match ProductInfo.productCategory, and 0 to 5 also index _tabButtons.
    /// TYPE_DCOIN sits at 9, outside the range the noti-icon loop walks.
    /// </summary>
    public enum TabType
    {
        TYPE_EVENT = 0,
        TYPE_EQUIP,
        TYPE_GEM,
        TYPE_GOLD,
        TYPE_UTIL,
        TYPE_VIP,
        TYPE_DCOIN = 9
    }

    /// <summary>
    /// One tab button: three sprites that are resized and aligned in initialize, the clickable
    /// handler and the icon that marks new products.
    /// </summary>
    [Serializable]
    public class TabButton
    {
        public SpriteRoot Left;
        public SpriteRoot Center;
        public SpriteRoot Right;
        public TileButtonHandler Button;
        public GameObject NotiIcon;
        public TabType Type;
    }

    /// <summary>
    /// Reusable item slot in the buy dialogs; it remembers the shown item so a tap can open that
    /// item's reward preview.
    /// </summary>
    [Serializable]
    public class ItemIcon
    {
        public GameObject IconRoot;
        public AutoSimpleSprite GradeBackground;
        public Transform IconPlaceholder;

        TorchItemDef.ItemData _itemData = null;

        public TorchItemDef.ItemData ItemData { get { return this._itemData; } }

        /// <summary>
        /// Activates the slot, sets the grade background tile from itemData.grade when a background
        /// exists, and places an inventory-style icon in the placeholder. itemData must not be
        /// null.
        /// </summary>
        public void Show(TorchItemDef.ItemData itemData)
        {
            this._itemData = itemData;

            this.IconRoot.SetActive(true);
            if (!(this.GradeBackground == null))
                this.GradeBackground.TileIndex = (int)itemData.grade;
            InventoryController.CreateAndPlaceInvenIcon(this.IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
        }

        /// <summary>
        /// Clearing _itemData also makes onGachaRewardImpl ignore taps on this slot.
        /// </summary>
        public void Hide()
        {
            this.IconRoot.SetActive(false);
            this._itemData = null;
        }
    }

    /// <summary>
    /// Parts choice in the gacha-select dialog; only its highlight object is toggled.
    /// </summary>
    [Serializable]
    public class SelectIcon
    {
        public GameObject IconRoot;
        public GameObject Selected;

        public void SetSelected(bool i_bSel)
        {
            Selected.SetActive(i_bSel);
        }
    }

    /// <summary>
    /// State of the bottom panel below the item list; TYPE_INIT differs from every state the show
    /// and clear methods set.
    /// </summary>
    enum BottomInfoType
    {
        TYPE_INIT = 0,
        TYPE_NONE,
        TYPE_GACHA,
        TYPE_MILEAGE
    }

    /// <summary>
    /// Passes true to ClearList, which drops every product entry; each tab switch and hide rebuilds
    /// or empties the list this way.
    /// </summary>
    void clearItemList()
    {
        this._itemList.ClearList(true);
    }

    /// <summary>
    /// Each call creates a fresh entry from _itemPrefab in _itemList, so entries are added in
    /// product-list order.
    /// </summary>
    ShopItemListItemContainer getFromItemCache()
    {
        return this._itemList.CreateItem(this._itemPrefab) as ShopItemListItemContainer;
    }

    /// <summary>
    /// Fills the currency labels: D-coin, friend points, and stack/max of item 900008 for the
    /// selected character; the item result is used without a null check.
    /// </summary>
    void refreshValuables()
    {
        this._dCoinValue.Text = JDGameData.Dcoin.ToString();
        ItemInfo fii = JDGameData.GetSelCharItem(900008);
        this._ticketValue.Text = string.Format("{0}/{1}", fii.stackCount, fii.maxCount);
        this._heartValue.Text = JDGameData.FriendPoint.ToString();
    }

    /// <summary>
    /// On show, saves and overrides the menu phase, checks the discount ticket, closes any dialog
    /// left open, requests the product list and starts the slide-in; on hide, puts back the menu
    /// phase, drops the discount state and slides out. The menu phase saved here is what
    /// Show(false) restores, so show and hide must come in pairs.
    /// </summary>
    public override void Show(bool show, bool withAnim)
    {
        JDConfig config = JDConfig.Instance;

        if (show)
        {
            this.gameObject.SetActive(true);
            this._lastMenuPhase = config.MenuPhase;
            this._lastIsStopPlaying = config.IsStopPlaying;
            config.SetMenuPhase(true, true);

            // Starts at the requested tab; a valid discount ticket below may replace both the
            // current and the initial tab.
            this._currTab = this._initTab;

            // The ticket is dropped with a notice when the table has no entry for it or the entry
            // has no product; otherwise the shop opens on that product's category so refreshTab
            // can find its entry and open its dialog.
            if (_discountTicket != null)
            {
                if (DiscountTicketTable.Instance.GetDiscountTicketInfo(_discountTicket.itemType) == null)
                {
                    DialogBackground.ShowOKDialog("notice", "discount_ticket_cancel");
                    _discountTicket = null;
                }
                else
                {
                    if (DiscountTicketTable.Instance.GetDiscountTicketInfo(_discountTicket.itemType).productInfo == null)
                    {
                        DialogBackground.ShowOKDialog("notice", "discount_ticket_cancel");
                        _discountTicket = null;
                    }
                    else
                    {
                        _currTab = _initTab = (TabType)DiscountTicketTable.Instance.GetDiscountTicketInfo(_discountTicket.itemType).productInfo.productCategory;
                    }
                }
            }

            // A plain dialog left open from an earlier visit is closed through its default
            // callback before the new list loads.
            if (this._tempDB != null)
            {
                DialogBackground.DEFAULT_CALLBACK(_tempDB);
                this._tempDB = null;
            }

            // Passes true so purchases are restored after the list arrives; the request runs as a
            // coroutine while the rest of Show continues.
            this.StartCoroutine(this.processRequestProductList(true));
            this.refreshValuables();

            if (withAnim)
            {
                this._showAnimDone = false;
                this.StartCoroutine(this.processShowAnimation());
            }
            else
            {
                SceneManager.PlaceLocalPCForUI(null);
                this.initAnimation();
            }
        }
        else
        {
            config.SetMenuPhase(this._lastMenuPhase, this._lastIsStopPlaying);

            this._discountTicket = null;
            this._discountProductContainer = null;
            // The village placement is used only when no other bottom menu remains on the stack.
            if (!TopMenuController.HaveBottomMenu())
                SceneManager.PlaceLocalPCForVillage(true);

            if (withAnim)
            {
                this.StartCoroutine(this.processHideAnimation());
            }
            else
            {
                this.gameObject.SetActive(false);
                this.clearItemList();
            }
        }
    }

    /// <summary>
    /// Switches tabs from outside; asking for the tab already shown does nothing.
    /// </summary>
    public void ShowTab(TabType type)
    {
        if (this._currTab == type)
            return;

        this._currTab = type;
        this.refreshTab();
    }

    /// <summary>
    /// Requests the product list, keeps the products for the selected character's class, sets the
    /// tab noti icons and rebuilds the current tab. An RPC error or a non-None answer code shows an
    /// error and leaves the old list as it was. restorePurchase is true only on Show; the call
    /// after a promoted purchase passes false.
    /// </summary>
    IEnumerator processRequestProductList(bool restorePurchase)
    {
        if (this._inTransaction)
        {
            Debug.Log("processRequestProductList is called twice");
            yield break;
        }
        Debug.Log("processRequestProductList is called");
        // _inTransaction is cleared right after the RPC returns, before the error checks, so a
        // failed request does not block later ones.
        this._inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);
        RPCContext rpc = new RPCContext();

        // The flag sent is true whenever the shop was opened on any tab other than the event tab.
        yield return base.StartCoroutine(Network.Instance.RPC_ProductListReq(rpc, _initTab != TabType.TYPE_EVENT));

        TorchSpinner.Instance.ShowSpinner(false);
        this._inTransaction = false;

        RPCContext.RPCError errCode = rpc._errorCode;

        if (ErrorDialog.CheckDefaultError(rpc._errorCode))
            yield break;

        ProductListAns ans = Network.Instance.Deserialize<ProductListAns>(rpc._ans);

        UInt32 currClassType = JDGameData.GetSelCharClassType();

        if (ans.errorCode != ErrorCode.None)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        JDGameData.FriendPoint = ans.friendPoint;

        this._productList.Clear();
        this._mileageGachaProductInfo = null;
        Dictionary<TabType, bool> needTabNoti = new Dictionary<TabType, bool>();
        // classType 0 means any class. A product flagged "M" becomes the reward-box product and
        // stays out of the tab lists; if several carry "M", the last one is kept.
        foreach (obritia.Shop.ProductInfo product in ans.products)
        {
            if (product.classType == 0 || product.classType == currClassType)
            {
                string flags = product.flags;
                if (flags.Contains("M"))
                {
                    this._mileageGachaProductInfo = product;
                }
                else
                {
                    // A tab gets a noti icon when one of its products has "N" and has not been
                    // daily-checked under its TAB_NOTI_PREF_F key.
                    if (flags.Contains("N") && !UIUtility.GetDailyChecked(string.Format(TAB_NOTI_PREF_F, product.productCode), false))
                        needTabNoti[(TabType)product.productCategory] = true;
                    this._productList.Add(product);
                }
            }
        }

        // Orders by ascending sortOrder; equal values compare as 0, so their order among
        // themselves is not fixed.
        this._productList.Sort(new Comparison<ProductInfo>(
            (ProductInfo x, ProductInfo y) => x.sortOrder == y.sortOrder ? 0 : (int)(x.sortOrder - y.sortOrder)
            ));

        // Walks TYPE_EVENT through TYPE_VIP (0 to 5) and indexes _tabButtons with each value, so
        // the D-coin tab's icon is left untouched here.
        TabType tt = TabType.TYPE_EVENT;
        while (tt <= TabType.TYPE_VIP)
        {
            _tabButtons[(int)tt].NotiIcon.SetActive(needTabNoti.ContainsKey(tt));
            ++tt;
        }

        this.refreshTab();

        // PurchaseManager gets the same filtered list the tabs show, not including the "M"
        // product.
        PurchaseManager.Instance.SetProductList(this._productList);
        if (restorePurchase)
            PurchaseManager.Instance.Restore(this.onPurchaseCompleted);

        // If the slide-in is still running, processShowAnimation shows pending sales instead once
        // it ends.
        if (_showAnimDone)
        {
            InGameSalesManager.Instance.ShowPendingSales();
        }
    }

    /// <summary>
    /// Positions the anchors, sets tab and title texts, shares the free width equally among the tab
    /// centres and sizes the item list. It returns early once _initialized is set and runs before
    /// each list rebuild in refreshTab.
    /// </summary>
    void initialize()
    {
        if (this._initialized)
            return;

        this._anchorLeft.PositionOnScreen();
        this._anchorRight.PositionOnScreen();
        foreach (AnchoredManipulator manip in this._anchored)
            manip.Position();

        // Free width between the two screen anchors, measured from each anchor's position minus
        // its screen offset, so it follows the device's screen width.
        float availWidth = (this._anchorRight.transform.localPosition.x - this._anchorRight.screenPos.x) - (this._anchorLeft.transform.localPosition.x - this._anchorLeft.screenPos.x);
        float width = 0.0f;
        TorchStringTable st = TorchStringTable.Instance;

        this._title.Text = st.GetString("top_shop");

        foreach (TabButton tb in this._tabButtons)
        {
            // Adds up the fixed end-cap widths of all tabs; only the centre sprites are stretched
            // to fill the rest.
            width += tb.Left.width + tb.Right.width;

            switch (tb.Type)
            {
                case TabType.TYPE_EVENT:
                    tb.Button.Text = st.GetString("shop_tab_event");
                    break;
                case TabType.TYPE_EQUIP:
                    tb.Button.Text = st.GetString("shop_tab_equip");
                    break;
                case TabType.TYPE_GEM:
                    tb.Button.Text = st.GetString("Gem");
                    break;
                case TabType.TYPE_GOLD:
                    tb.Button.Text = st.GetString("Gold");
                    break;
                case TabType.TYPE_UTIL:
                    tb.Button.Text = st.GetString("shop_tab_util");
                    break;
                case TabType.TYPE_DCOIN:
                    tb.Button.Text = st.GetString("shop_tab_dcoin");
                    break;
                // Any tab type not listed above, including TYPE_VIP, gets the VIP caption.
                default:
                    tb.Button.Text = st.GetString("shop_tab_vip");
                    break;
            }
        }

        this._currVIPTitle.Text = st.GetString("shop_info_curr_vip");
        this._nextVIPTitle.Text = st.GetString("shop_info_next_vip");

        // Example: availWidth 900, paddings 20 and 20, six tabs whose caps total 120 give (900 -
        // 40 - 120) / 6 = 123.3 per centre sprite.
        float tabWidth = (availWidth - this._tabPaddingLeft - this._tabPaddingRight - width) / this._tabButtons.Length;
        List<Transform> tabTransforms = new List<Transform>();
        foreach (TabButton tb in this._tabButtons)
        {
            tabTransforms.Add(tb.Left.transform);
            tabTransforms.Add(tb.Center.transform);
            tabTransforms.Add(tb.Right.transform);
            tb.Center.SetSize(tabWidth, tb.Center.height);
        }

        // The left, centre and right pieces of every tab are lined up as one row centred on
        // _tabCenter, and the colliders are refreshed after the resize so taps match the new
        // sizes.
        UIUtility.AlignComponentsHorizontallyToCenter(tabTransforms.ToArray(), this._tabCenter, true);
        foreach (TabButton tb in this._tabButtons)
        {
            tb.Button.UpdateCollider();
        }

        this._itemList.viewableArea = new Vector2(availWidth - this._itemListPadding, this._itemList.viewableArea.y);
        this._itemList.UpdateCamera();
    }

    /// <summary>
    /// Shows the gacha-mileage panel and hides the VIP panel; calling it again while the panel is
    /// already shown does nothing.
    /// </summary>
    void showGachaInfo()
    {
        if (this._bottomInfo == BottomInfoType.TYPE_GACHA)
            return;
        this._bottomInfo = BottomInfoType.TYPE_GACHA;

        foreach (GameObject go in this._mileageVisibles)
            go.SetActive(false);
        foreach (GameObject go in this._gachaVisibles)
            go.SetActive(true);

        this._infoButtonTitle.Text = TorchStringTable.Instance.GetString("shop_info_gacha");
        this.refreshGachaPointImpl();
    }

    /// <summary>
    /// Reads the mileage count from item 900012 (0 if the character lacks it) and splits it by 9:
    /// the quotient is the number of reward boxes, the remainder lights that many mileage points.
    /// Example: 20 gives 2 boxes and 2 lit points; the point sprites use tile i / 3 + 1, so a
    /// remainder of 7 lights tiles 1,1,1,2,2,2,3.
    /// </summary>
    void refreshGachaPointImpl()
    {
        ItemInfo fii = JDGameData.GetSelCharItem(900012);
        UInt32 mileage = 0;
        if (fii != null)
            mileage = fii.stackCount;

        UInt32 boxRewardCount = mileage / 9;
        UInt32 nextCount = mileage % 9;

        for (int i = 0; i < this._mileagePoints.Length; ++i)
        {
            this._mileagePoints[i].TileIndex = (i < nextCount ? (i / 3 + 1) : 0);
        }

        for (int i = 0; i < this._mileagePointEffects.Length; ++i)
        {
            this._mileagePointEffects[i].SetActive(false);
        }
        for (int i = 0; i < this._mileagePointEffects.Length; ++i)
        {
            this._mileagePointEffects[i].SetActive(i < nextCount);
        }

        // The box count and its effect appear only when at least one full set of 9 exists and the
        // server sent an "M" product to buy with it.
        if (boxRewardCount > 0 && this._mileageGachaProductInfo != null)
        {
            this._rewardBoxText.gameObject.SetActive(true);
            this._rewardBoxText.Text = boxRewardCount.ToString();
            this._rewardBoxActiveEffect.gameObject.SetActive(true);
        }
        else
        {
            this._rewardBoxText.gameObject.SetActive(false);
            this._rewardBoxActiveEffect.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes the mileage points only while that panel is shown, so purchase updates do not
    /// touch a hidden panel.
    /// </summary>
    void refreshGachaPoint()
    {
        if (this._bottomInfo == BottomInfoType.TYPE_GACHA)
        {
            this.refreshGachaPointImpl();
        }
    }

    /// <summary>
    /// Shows the VIP panel with the free-gem button and hides the gacha panel; skipped when already
    /// shown.
    /// </summary>
    void showVIPInfo()
    {
        if (this._bottomInfo == BottomInfoType.TYPE_MILEAGE)
            return;

        TorchStringTable st = TorchStringTable.Instance;

        this._bottomInfo = BottomInfoType.TYPE_MILEAGE;

        foreach (GameObject go in this._gachaVisibles)
            go.SetActive(false);
        foreach (GameObject go in this._mileageVisibles)
            go.SetActive(true);

        this._infoButtonTitle.Text = st.GetString("shop_info_vip");
        this._earnGemButton.Text = st.GetString("shop_earn_free_gem");
        this.refreshVIPPointImpl();
    }

    /// <summary>
    /// Shows the current VIP level and a gauge for the way to the next one. Progress counts from
    /// the current level's minimum, or 0 at level 0: with 1500 accumulated, a current minimum of
    /// 1000 and a next minimum of 3000 the gauge reads "500/2000" and fills to 0.25. At the table's
    /// maximum level the gauge is full and reads "MAX".
    /// </summary>
    void refreshVIPPointImpl()
    {
        ItemInfo fii = JDGameData.GetSelCharItem(900011);
        UInt32 accumGem = (UInt32)(fii == null ? 0 : fii.stackCount);

        VIPTable vt = VIPTable.Instance;

        bool vipMax = (JDGameData.VIPLevel == vt.GetMaxLevel());

        this._currVIPValue.Text = string.Format("VIP {0}", JDGameData.VIPLevel);
        this._nextVIPTitle.gameObject.SetActive(!vipMax);
        this._nextVIPValue.gameObject.SetActive(!vipMax);

        if (vipMax)
        {
            this._VIPGaugeValue.Text = "MAX";
            this._VIPGauge.TruncateRight(1.0f);
        }
        else
        {
            TableVIP.Record nextVIP = vt.GetRecord(JDGameData.VIPLevel + 1);

            UInt32 fromAccum = (JDGameData.VIPLevel == 0 ? 0 : vt.GetRecord(JDGameData.VIPLevel).minAccumGem);
            UInt32 gapAccum = accumGem - fromAccum;
            UInt32 minGap = nextVIP.minAccumGem - fromAccum;

            this._nextVIPValue.Text = string.Format("VIP {0}", JDGameData.VIPLevel + 1);
            this._VIPGaugeValue.Text = string.Format("{0}/{1}", gapAccum, minGap);
            this._VIPGauge.TruncateRight(((float)gapAccum) / ((float)minGap));
        }
    }

    /// <summary>
    /// Like refreshGachaPoint, this redraws only while the VIP panel is shown.
    /// </summary>
    void refreshVIPPoint()
    {
        if (this._bottomInfo == BottomInfoType.TYPE_MILEAGE)
        {
            this.refreshVIPPointImpl();
        }
    }

    /// <summary>
    /// Hides both bottom panels for tabs that show neither; skipped when already cleared.
    /// </summary>
    void clearBottomInfo()
    {
        if (this._bottomInfo == BottomInfoType.TYPE_NONE)
            return;

        this._bottomInfo = BottomInfoType.TYPE_NONE;

        foreach (GameObject go in this._gachaVisibles)
            go.SetActive(false);
        foreach (GameObject go in this._mileageVisibles)
            go.SetActive(false);
    }

    /// <summary>
    /// A product is listed only when both its name key and its short-description key exist in the
    /// string table, and, if it has an IAP price, when the store returns market info for its iapId.
    /// </summary>
    static bool isAvailProduct(obritia.Shop.ProductInfo product)
    {
        TorchStringTable st = TorchStringTable.Instance;

        string nameKey = string.Format("product_{0}", product.productCode);
        string descKey = string.Format("pdesc_{0}", product.productCode);
        if (!st.ContainsKey(nameKey) || !st.ContainsKey(descKey))
            return false;

        if (product.iapPriceInfo != null)
        {
            Hive.MarketProductInfo mktInfo = Hive.Instance.GetMarketProductInfo(product.iapPriceInfo.iapId);
            if (mktInfo == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the list for _currTab: picks the bottom panel, creates entries for the tab's
    /// available products, marks "N" products as daily-checked, hides this tab's noti icon,
    /// disables the current tab's button, and opens the discounted product's dialog when its entry
    /// is in this tab.
    /// </summary>
    void refreshTab()
    {
        this.initialize();

        // Gem shows the VIP panel, Gold and Util show nothing, and Event, Equip, D-coin and every
        // other value, including VIP, show the gacha panel.
        switch (this._currTab)
        {
            case TabType.TYPE_EVENT:
                showGachaInfo();
                break;
            case TabType.TYPE_EQUIP:
                showGachaInfo();
                break;
            case TabType.TYPE_GEM:
                showVIPInfo();
                break;
            case TabType.TYPE_GOLD:
                clearBottomInfo();
                break;
            case TabType.TYPE_UTIL:
                clearBottomInfo();
                break;
            case TabType.TYPE_DCOIN:
                showGachaInfo();
                break;
            default:
                showGachaInfo();
                break;
        }

        this.clearItemList();

        obritia.Shop.ProductInfo discountProductInfo = null;
        bool bUpdatePref = false;
        // The ticket's product is looked up again here, as the table entry may differ from when
        // Show checked it.
        if (_discountTicket != null &&
            DiscountTicketTable.Instance.GetDiscountTicketInfo(_discountTicket.itemType) != null &&
            DiscountTicketTable.Instance.GetDiscountTicketInfo(_discountTicket.itemType).productInfo != null)
            discountProductInfo = DiscountTicketTable.Instance.GetDiscountTicketInfo(_discountTicket.itemType).productInfo;

        foreach (obritia.Shop.ProductInfo product in this._productList)
        {
            if (product.productCategory == (uint)this._currTab)
            {
                if (!isAvailProduct(product))
                    continue;

                ShopItemListItemContainer container = this.getFromItemCache();
                container.Set(product, this.onBuyButton);

                if (null != discountProductInfo && product.productCode == discountProductInfo.productCode)
                {
                    _discountProductContainer = container;
                }

                // Opening a tab marks its new products as seen for the day, so
                // processRequestProductList stops lighting this tab's icon for them.
                if (product.flags.Contains("N"))
                {
                    string prefKey = string.Format(TAB_NOTI_PREF_F, product.productCode);
                    if (!UIUtility.GetDailyChecked(prefKey, false))
                    {
                        bUpdatePref = true;
                        UIUtility.MakeDailyChecked(prefKey, false);
                    }
                }
            }
        }

        // All new daily checks are written in one flush after the loop.
        if (bUpdatePref)
            CustomPlayerPrefs.Flush();

        foreach (TabButton tb in _tabButtons)
        {
            if (tb.Type != this._currTab)
                continue;

            GameObject noti = tb.NotiIcon;
            if (noti.activeSelf)
            {
                noti.SetActive(false);
                // The top menu's counts are refreshed only when this tab's noti icon was actually
                // showing.
                TopMenuController.UpdateStat();
            }
        }

        this._itemList.RepositionItems();

        foreach (TabButton tb in this._tabButtons)
        {
            UIUtility.SetButtonEnabled(tb.Button, !(this._currTab == tb.Type));
        }

        // Opening the dialog here goes through onBuyButton, so the usual limit and inventory
        // checks still apply.
        if (null != _discountProductContainer &&
            null != discountProductInfo)
        {
            onBuyButton(_discountProductContainer, discountProductInfo);
        }

        // The container reference is dropped after use, so a later tab switch does not reopen the
        // discount dialog.
        discountProductInfo = null;
        this._discountProductContainer = null;
    }

    /// <summary>
    /// Each tab handler ignores a tap on the tab already shown and otherwise rebuilds the list for
    /// its own tab.
    /// </summary>
    void onTabEventButton()
    {
        if (this._currTab == TabType.TYPE_EVENT)
            return;
        this._currTab = TabType.TYPE_EVENT;

        this.refreshTab();
    }

    void onTabEquipButton()
    {
        if (this._currTab == TabType.TYPE_EQUIP)
            return;
        this._currTab = TabType.TYPE_EQUIP;

        this.refreshTab();
    }

    void onTabGemButton()
    {
        if (this._currTab == TabType.TYPE_GEM)
            return;

        // If the store is not ready, a notice is shown but the gem tab still opens; isAvailProduct
        // then leaves out the IAP products it cannot price.
        if (!Hive.Instance.IsMarketInited())
        {
            DialogBackground.ShowOKDialog("notice", "hive_market_not_inited");
        }

        this._currTab = TabType.TYPE_GEM;

        this.refreshTab();
    }

    void onTabGoldButton()
    {
        if (this._currTab == TabType.TYPE_GOLD)
            return;
        this._currTab = TabType.TYPE_GOLD;

        this.refreshTab();
    }

    void onTabUtilButton()
    {
        if (this._currTab == TabType.TYPE_UTIL)
            return;
        this._currTab = TabType.TYPE_UTIL;

        this.refreshTab();
    }

    void onTabDCoinButton()
    {
        if (this._currTab == TabType.TYPE_DCOIN)
            return;
        this._currTab = TabType.TYPE_DCOIN;

        this.refreshTab();
    }

    void onTabVIPButton()
    {
        if (this._currTab == TabType.TYPE_VIP)
            return;
        this._currTab = TabType.TYPE_VIP;

        this.refreshTab();
    }

    /// <summary>
    /// Spends mileage on the "M" product; it works only while the gacha panel is shown and that
    /// product exists, and it checks for a free inventory slot when the reward is not stackable or
    /// is a gacha ticket.
    /// </summary>
    void onRewardBox()
    {
        if (this._bottomInfo != BottomInfoType.TYPE_GACHA || this._mileageGachaProductInfo == null)
            return;

        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(this._mileageGachaProductInfo.itemType);
        if (itemData != null)
        {
            if (!itemData.IsStackable() || itemData.IsGachaTicket())
            {
                if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
                {
                    ErrorDialog.ShowInvenFull();
                    return;
                }
            }
            this.showGachaDialog(this._mileageGachaProductInfo, itemData, true);
        }
    }

    /// <summary>
    /// Fills the VIP info dialog: current level, gems still needed for the next level (hidden at
    /// the maximum), and the benefit text for _vipInfoContentLevel. The level is first clamped to
    /// [1, maxLevel]; the benefit string key is the prefix followed by that level, and the prev and
    /// next buttons are enabled only where a further level exists.
    /// </summary>
    void refreshVIPInfoContent()
    {
        TorchStringTable st = TorchStringTable.Instance;
        VIPTable vt = VIPTable.Instance;

        UInt32 currVIP = JDGameData.VIPLevel;
        UInt32 maxLevel = VIPTable.Instance.GetMaxLevel();

        bool vipMax = (currVIP == maxLevel);

        this._vidCurrValue.Text = string.Format("VIP {0}", currVIP);
        this._vidNextInfo.gameObject.SetActive(!vipMax);
        this._vidNextDesc.gameObject.SetActive(!vipMax);

        if (!vipMax)
        {
            ItemInfo fii = JDGameData.GetSelCharItem(900011);
            UInt32 accumGem = (UInt32)(fii == null ? 0 : fii.stackCount);

            // Gems still needed are the next level's minimum minus the total so far: 3000 needed
            // with 1500 gathered shows 1500.
            this._vidNextInfo.Text = string.Format(st.GetString("shop_vip_info_next_f"), vt.GetRecord(currVIP + 1).minAccumGem - accumGem);
        }

        this._vipInfoContentLevel = Mathf.Min((int)maxLevel, Mathf.Max(1, this._vipInfoContentLevel));
        this._vidClassInfoTitle.Text = string.Format(st.GetString("shop_vip_info_benefit_f"), this._vipInfoContentLevel);
        string tempString = "SHOP_VIP_BENEFIT_";
        this._vidClassInfoDesc.Text = st.GetString(tempString + this._vipInfoContentLevel);


        UIUtility.SetButtonEnabled(this._vidClassInfoPrev, this._vipInfoContentLevel > 1);
        UIUtility.SetButtonEnabled(this._vidClassInfoNext, this._vipInfoContentLevel < maxLevel);
    }

    /// <summary>
    /// Steps the shown benefit level down; the guard keeps it at 1 or above before the content is
    /// redrawn.
    /// </summary>
    void onVIPInfoPrev()
    {
        if (this._vipInfoContentLevel <= 1)
            return;
        --this._vipInfoContentLevel;
        this.refreshVIPInfoContent();
    }

    /// <summary>
    /// Steps the shown benefit level up, stopping at the table's maximum.
    /// </summary>
    void onVIPInfoNext()
    {
        if (this._vipInfoContentLevel >= VIPTable.Instance.GetMaxLevel())
            return;
        ++this._vipInfoContentLevel;
        this.refreshVIPInfoContent();
    }

    void onVIPInfo()
    {
        VIPDialogController.ShowVIP();
    }

    /// <summary>
    /// Opens the help dialog for the bottom panel now shown: VIP info for the VIP panel, the
    /// mileage explanation for the gacha panel, and nothing when no panel is shown or a dialog is
    /// already open. Each dialog's callback clears _tempDB so the next dialog can open.
    /// </summary>
    void onButtonHelp()
    {
        if (this._tempDB != null)
            return;

        if (this._bottomInfo == BottomInfoType.TYPE_MILEAGE)
        {
            TorchStringTable st = TorchStringTable.Instance;

            this._tempDB = DialogBackground.CreateSquareDialogBackground();
            this._tempDB._TitleText.Text = st.GetString("shop_vip_info_title");
            this._tempDB._ContentText.Text = string.Empty;
            this._tempDB._ContentRoot = this._vipInfoDialogContent;
            this._tempDB._ContentWidth = 484.0f;
            this._tempDB._ContentHeight = 424.0f;
            this._tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
			{
				new DialogBackground.ButtonInfo(st.GetString("close"), DialogBackground.RESULT_BACK,
					true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null)
			};
            this._tempDB._Callback = (DialogBackground db) =>
            {
                DialogBackground.DEFAULT_CALLBACK(db);
                this._tempDB = null;
            };

            this._vidCurrTitle.Text = st.GetString("shop_info_curr_vip");
            this._vidNextDesc.Text = st.GetString("shop_vip_info_desc");


            // The benefit pages start at the player's own level, raised to 1 for level 0 since no
            // page exists for it.
            this._vipInfoContentLevel = Mathf.Max((int)JDGameData.VIPLevel, 1);
            this.refreshVIPInfoContent();

            this._tempDB.Apply();
            this._tempDB.Show();
        }
        else if (this._bottomInfo == BottomInfoType.TYPE_GACHA)
        {
            TorchStringTable st = TorchStringTable.Instance;

            this._tempDB = DialogBackground.CreateShopDialogBackground();
            this._tempDB._TitleText.Text = st.GetString("Tutorial_GAMaileage_title");
            this._tempDB._ContentText.Text = string.Empty;
            this._tempDB._ContentRoot = this._gachaPointDialogContent;
            this._tempDB._ContentWidth = 620.0f;
            this._tempDB._ContentHeight = 280.0f;
            this._tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
			{
				new DialogBackground.ButtonInfo(st.GetString("close"), DialogBackground.RESULT_BACK,
					true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null)
			};
            this._tempDB._Callback = (DialogBackground db) =>
            {
                DialogBackground.DEFAULT_CALLBACK(db);
                this._tempDB = null;
            };

            this._gpdDescTop.Text = st.GetString("Tutorial_GAMaileage_desc_a");
            this._gpdDescBox.Text = st.GetString("Tutorial_GAMaileage_desc_b");
            this._gpdDescBottom.Text = st.GetString("Tutorial_GAMaileage_desc_c");

            this._tempDB.Apply();
            this._tempDB.Show();
        }
    }

    void onButtonEarnGem()
    {
        Hive.Instance.ShowOfferwall();
    }

    /// <summary>
    /// Entry point from a list entry's buy button. A product flagged "L" or "P" with limitCount 0
    /// fails at once; items that are not stackable or are gacha tickets need a free inventory slot.
    /// Gacha and gacha-select tickets go to the gacha dialogs and everything else to the product
    /// dialog.
    /// </summary>
    void onBuyButton(ShopItemListItemContainer container, obritia.Shop.ProductInfo info)
    {
        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
        if (itemData != null)
        {
            if (info.flags.Contains("L") || info.flags.Contains("P"))
            {
                if (info.limitCount == 0)
                {
                    ErrorDialog.ShowCommonError(ErrorCode.FailedBuyProduct);
                    return;
                }
            }

            if (!itemData.IsStackable() || itemData.IsGachaTicket())
            {
                if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
                {
                    ErrorDialog.ShowInvenFull();
                    return;
                }
            }

            // The container is recorded before the dialog opens so onPurchaseCompleted can refresh
            // that entry.
            this._currProductContainer = container;
            if (itemData.category == TorchItemDef.ItemCategory.GachaTicket ||
                itemData.category == TorchItemDef.ItemCategory.GachaTicket_Select)
            {
                this.showGachaDialog(info, itemData);
            }
            else
            {
                this.showProductDialog(info, itemData);
            }
        }
    }

    /// <summary>
    /// Builds the plain buy dialog: name, detail or fallback description, icon, price and buy
    /// button. It opens nothing while another dialog is open or when the product fails
    /// isAvailProduct. The detail key "pdetail_" is used when present, else the short "pdesc_"
    /// text.
    /// </summary>
    void showProductDialog(obritia.Shop.ProductInfo info, TorchItemDef.ItemData itemData)
    {
        if (this._tempDB != null)
            return;

        TorchStringTable st = TorchStringTable.Instance;

        if (!isAvailProduct(info))
            return;

        string nameKey = string.Format("product_{0}", info.productCode);
        string descKey = string.Format("pdetail_{0}", info.productCode);
        if (!st.ContainsKey(descKey))
            descKey = string.Format("pdesc_{0}", info.productCode);

        this._tempDB = DialogBackground.CreateShopDialogBackground();
        this._tempDB._TitleText.Text = st.GetString("shop_buy_title");
        this._tempDB._ContentText.Text = string.Empty;
        this._tempDB._ContentRoot = this._buyProductDialogContent;
        this._tempDB._ContentWidth = 500.0f;
        this._currProduct = info;

        UInt32 buyPrice = _currProduct.priceInfo.priceSale;
        // The base content height is 176; a discount ticket adds _discountInfoHeight and moves the
        // content up by half of it so the strip below fits. Example: a strip of 40 gives height
        // 216 and content y 20.
        this._tempDB._ContentHeight = 176f;
        _bpdDiscount.gameObject.SetActive(false);
        this._tempDB._ContentRoot.transform.localPosition = new Vector3(_tempDB._ContentRoot.transform.localPosition.x, 0f, _tempDB._ContentRoot.transform.localPosition.z);
        if (this._discountTicket != null)
        {
            this._tempDB._ContentHeight = 176f + this._discountInfoHeight;
            this._tempDB._ContentRoot.transform.localPosition = new Vector3(_tempDB._ContentRoot.transform.localPosition.x, this._discountInfoHeight * 0.5f, _tempDB._ContentRoot.transform.localPosition.z);
            _bpdDiscount.gameObject.SetActive(true);
            buyPrice = (uint)this.CalcDiscount(this._discountTicket.itemType, _currProduct.priceInfo.priceSale);
            this.SetDiscountValue(this._bpdDiscount, this._bpdprevPriceStrikethrough, this._bpdbuyPrice, this._bpdiapPrice, this._bpdprevPriceArrow, this._bpdvalueIcon, this._bpdprevPrice, this._discountTicket.itemType);
        }
        this._bpdItemName.Text = st.GetString(nameKey);
        this._bpdItemDesc.Text = st.GetString(descKey);
        InventoryController.CreateAndPlaceInvenIcon(this._bpdItemIcon.IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);

        DialogBackground.ButtonInfo buyInfo = new DialogBackground.ButtonInfo(st.GetString("buy"), DialogBackground.RESULT_YES,
            true, 0.6f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);

        // A product counts as IAP when its iapId is non-empty or its flags contain "C"; such
        // products show the store's formatted price on the button instead of a currency amount.
        bool iapGoods = false;
        if (info.iapPriceInfo != null)
        {
            if (info.iapPriceInfo.iapId.Length > 0 || info.flags.Contains("C"))
                iapGoods = true;
        }

        // The refund-policy notice is shown only for IAP goods while the language is Korean.
        this._bpdRefundPolicy.SetActive(iapGoods && st.GetLangId() == Lang.ko);

        // The in-game price shown is the discounted one when a ticket applies; Gem and GachaTicket
        // get their icons and every other currency gets the gold icon.
        if (!iapGoods)
        {
            buyInfo.InfoText = buyPrice.ToString();
            switch (info.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GEM;
                    break;
                case PridaRix.JDItemID.GachaTicket:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_TICKET;
                    break;
                case PridaRix.JDItemID.Gold:
                default:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GOLD;
                    break;
            }
        }
        else
        {
            Hive.MarketProductInfo mktInfo = Hive.Instance.GetMarketProductInfo(info.iapPriceInfo.iapId);
            string formattedPrice = HiveUtil.GetIapFormattedPrice(mktInfo, info);
            buyInfo.ButtonText = st.GetString("buy") + " " + formattedPrice;
        }

        this._tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK,
				true, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
			buyInfo
		};
        this._tempDB._Callback = this.onBuyProductCallback;
        this._tempDB.Apply();
        this._tempDB.Show();
    }

    /// <summary>
    /// Handles the plain buy dialog. _tempDB is cleared before the default callback closes the
    /// dialog. On yes, the balance is checked against the possibly discounted price before
    /// PurchaseManager is called with the ticket's itemType, or 0 without one; on any other result
    /// the purchase state and ticket are dropped.
    /// </summary>
    void onBuyProductCallback(DialogBackground db)
    {
        string result = db.Result;
        this._tempDB = null;

        DialogBackground.DEFAULT_CALLBACK(db);
        UInt32 buyPrice = (this._discountTicket == null) ? _currProduct.priceInfo.priceSale : (UInt32)this.CalcDiscount(this._discountTicket.itemType, _currProduct.priceInfo.priceSale);
        if (result.Equals(DialogBackground.RESULT_YES))
        {
            switch (this._currProduct.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    if (JDGameData.Gem < buyPrice)
                    {
                        ErrorDialog.ShowNotEnoughGem();
                        return;
                    }
                    break;
                case PridaRix.JDItemID.Gold:
                    if (JDGameData.Gold < buyPrice)
                    {
                        ErrorDialog.ShowNotEnoughGold();
                        return;
                    }
                    break;
                // Any other price item is counted from the inventory; the check is skipped when
                // the item table has no entry for it.
                default:
                    UInt32 bjType = this._currProduct.priceInfo.priceItemType;
                    int bjItemAmount = JDGameData.GetItemCount(bjType);

                    TorchItemDef.ItemData bjItem = PridaRix.JDItemTable.GetItemData(bjType);

                    if (null != bjItem && bjItemAmount < buyPrice)
                    {
                        DialogBackground.ShowOKDialog("notice", "common_not_enough_item", bjItem.displayName);
                        return;
                    }
                    break;
            }
            PurchaseManager.Instance.Purchase(
                this._currProduct, 
                this.onPurchaseCompleted,
                TorchItemDef.ItemCategory.None, 
                (UInt32)(_discountTicket == null ? 0 : _discountTicket.itemType));
        }
        else
        {
            this._currProduct = null;
            this._currProductContainer = null;
            this._discountTicket = null;
            this._discountProductContainer = null;
        }
    }

    /// <summary>
    /// Called by PurchaseManager when a purchase or restore finishes. Bonus items are listed in a
    /// queued notice; non-gacha products get a completion dialog with the product name, and a null
    /// info still gets the dialog with empty content. Currencies and both bottom panels are then
    /// refreshed.
    /// </summary>
    void onPurchaseCompleted(obritia.Shop.ProductInfo info, bool promoted)
    {
        string content = string.Empty;

        if (info != null)
        {
            if (info.bonusItems.Count > 0)
            {
                string giftItem = string.Empty;
                foreach (ItemInfo ii in info.bonusItems)
                {
                    TorchItemDef.ItemData itemData = TorchItemManager.Instance.GetItemData(ii.itemType);
                    giftItem += TorchColorTag.PrefixedColoredItemName(itemData, ii, !itemData.IsRune()) + " ";
                }
                string strFormat = TorchStringTable.Instance.GetString("shop_get_bonus_item_noti");

                // If the string table returns nothing for the key, a fallback format naming the
                // key keeps the notice from being blank.
                if (string.IsNullOrEmpty(strFormat))
                    strFormat = "{0} nokey = [shop_get_bonus_item_noti]";
                
                NoticeManager.Instance.QueueMessage(string.Format(strFormat, giftItem), NoticeManager.NoticeType.e_Etc, 2f);
            }

            TorchItemDef.ItemData itemData2 = PridaRix.JDItemTable.GetItemData(info.itemType);
            if (null != itemData2 && !itemData2.IsGachaTicket())
            {
                string nameKey = string.Format("product_{0}", info.productCode);
                content = TorchStringTable.Instance.GetString(nameKey);

                DialogBackground.ShowOKDialog("notice", "buy_complete_a", content);
            }
        }
        else
        {
            DialogBackground.ShowOKDialog("notice", "buy_complete_a", content);
        }
        this.refreshValuables();
        this.refreshGachaPoint();
        this.refreshVIPPoint();

        // A promoted purchase reloads the whole list without restoring purchases again; otherwise
        // only the bought entry is Set again.
        if (promoted)
        {
            this.StartCoroutine(this.processRequestProductList(false));
        }
        else if (this._currProductContainer != null && this._currProduct != null)
        {
            this._currProductContainer.Set(this._currProduct, this.onBuyButton);
        }
        // Clearing the purchase and discount state here ends the buy flow; the ticket is used for
        // one purchase only.
        this._currProduct = null;
        this._currProductContainer = null;
        this._discountProductContainer = null;
        this._discountTicket = null;
    }

    /// <summary>
    /// Opens the reward preview for the gacha dialog's slot at index; hidden slots hold no item and
    /// do nothing.
    /// </summary>
    void onGachaRewardImpl(int index)
    {
        TorchItemDef.ItemData itemData = this._bgdAvailableItems[index].ItemData;
        if (itemData != null)
        {
            ItemRewardDialogController.ShowItemReward(itemData);
        }
    }

    /// <summary>
    /// Records the picked parts category by casting index to ItemCategory and highlights icon index
    /// - 1; tapping the picked one again does nothing. Example: onGachaSelect3 stores category
    /// value 3 and highlights _bgsdAvailableItems[2].
    /// </summary>
    void onGachaSelectImpl(int index)
    {
        if (this._gachaSelParts == (TorchItemDef.ItemCategory)index)
            return;
        this._gachaSelParts = (TorchItemDef.ItemCategory)index;

        for (int i = 0; (i < this._bgsdAvailableItems.Length); ++i)
        {
            if (i == index - 1)
            {
                this._bgsdAvailableItems[i].SetSelected(true);
            }
            else
            {
                this._bgsdAvailableItems[i].SetSelected(false);
            }
        }
    }

    /// <summary>
    /// The eight handlers below pass slots 0 to 7, one per reward icon of the gacha dialog.
    /// </summary>
    void onGachaReward0()
    {
        this.onGachaRewardImpl(0);
    }

    void onGachaReward1()
    {
        this.onGachaRewardImpl(1);
    }

    void onGachaReward2()
    {
        this.onGachaRewardImpl(2);
    }

    void onGachaReward3()
    {
        this.onGachaRewardImpl(3);
    }

    void onGachaReward4()
    {
        this.onGachaRewardImpl(4);
    }

    void onGachaReward5()
    {
        this.onGachaRewardImpl(5);
    }

    void onGachaReward6()
    {
        this.onGachaRewardImpl(6);
    }

    void onGachaReward7()
    {
        this.onGachaRewardImpl(7);
    }

    /// <summary>
    /// The select handlers pass 1 to 8, so values below 1 never come from a button.
    /// </summary>
    void onGachaSelect1()
    {
        this.onGachaSelectImpl(1);
    }

    void onGachaSelect2()
    {
        this.onGachaSelectImpl(2);
    }

    void onGachaSelect3()
    {
        this.onGachaSelectImpl(3);
    }

    void onGachaSelect4()
    {
        this.onGachaSelectImpl(4);
    }

    void onGachaSelect5()
    {
        this.onGachaSelectImpl(5);
    }

    void onGachaSelect6()
    {
        this.onGachaSelectImpl(6);
    }

    void onGachaSelect7()
    {
        this.onGachaSelectImpl(7);
    }

    void onGachaSelect8()
    {
        this.onGachaSelectImpl(8);
    }

    /// <summary>
    /// Picks the gacha dialog for the product. Select tickets get the parts-select dialog;
    /// otherwise the wing dialog is used when every reward item found in the item table is a wing,
    /// so an empty reward list or one with only unknown items also leads to it. Nothing opens while
    /// _tempDB is set or when the product fails isAvailProduct.
    /// </summary>
    void showGachaDialog(obritia.Shop.ProductInfo info, TorchItemDef.ItemData itemData, bool isMileage = false)
    {
        if (_tempDB != null)
            return;

        if (!isAvailProduct(info))
            return;

        this._currProduct = info;

        if (itemData.category == TorchItemDef.ItemCategory.GachaTicket_Select)
        {
            this.showGachaSelectDialogImpl(info, itemData, isMileage);
            return;
        }

        bool wingGacha = true;
        foreach (UInt32 itemCode in info.gachaRewardItems)
        {
            TorchItemDef.ItemData gachaData = PridaRix.JDItemTable.GetItemData(itemCode);
            if (gachaData != null && !(gachaData.IsWing()))
            {
                wingGacha = false;
                break;
            }
        }

        if (wingGacha)
            this.showWingGachaDialog(info, itemData, isMileage);
        else
            this.showGachaDialogImpl(info, itemData, isMileage);
    }

    /// <summary>
    /// Fills the wing dialog: name, description, icon, the mileage line (hidden when gachaMileage
    /// is 0), a properties list built from the first reward's option count and every reward's
    /// inherent options, the height and discount layout, and the buy or mileage button.
    /// </summary>
    void showWingGachaDialog(obritia.Shop.ProductInfo info, TorchItemDef.ItemData itemData, bool isMileage)
    {
        TorchStringTable st = TorchStringTable.Instance;

        #region setting info
        string nameKey = string.Format("product_{0}", info.productCode);
        string descKey = string.Format("pdetail_{0}", info.productCode);
        if (!st.ContainsKey(descKey))
            descKey = string.Format("pdesc_{0}", info.productCode);
        this._bwdItemName.Text = st.GetString(nameKey);
        this._bwdItemDesc.Text = st.GetString(descKey);
        this._bwdItemIcon.Show(itemData);
        if (info.gachaMileage == 0)
            this._bwdItemMileage.gameObject.SetActive(false);
        else
        {
            this._bwdItemMileage.gameObject.SetActive(true);
            this._bwdItemMileage.Text = string.Format(st.GetString("shop_gacha_mileage_f"), info.gachaMileage);
        }

        if (info.gachaRewardItemInfos.Count > 0)
        {
            TorchItemDef.ItemData wingItemData = PridaRix.JDItemTable.GetItemData(info.gachaRewardItemInfos[0].itemType);
            if (wingItemData != null)
            {
                // With more than one option slot the list gets a header showing the base option
                // plus optionCount - 1 optional ones, then a divider; with 3 slots it reads the
                // base option text and 2 optional.
                UInt32 optionCount = wingItemData.GetMaxOptionCount();
                if (optionCount > 1)
                {
                    ItemDetailListItemContainer ildic = this._bwdItemProperties.CreateItem(this._bwdItemPrefab) as ItemDetailListItemContainer;
                    ildic.InitAsOptionalOption(string.Format(
                        "{0} {1}",
                        st.GetString("shop_gacha_base_option"),
                        (string.Format(st.GetString("craft_optional_option_f"), optionCount - 1))));
                    ildic = this._bwdItemProperties.CreateItem(this._bwdItemPrefab) as ItemDetailListItemContainer;
                    ildic.InitAsLine();
                }
            }

            ItemDetailListItemContainer ods = this._bwdItemProperties.CreateItem(this._bwdItemPrefab) as ItemDetailListItemContainer;
            ods.InitAsOptionalOption(st.GetString("shop_gacha_inherent_option"));

            foreach (obritia.Common.ItemInfo ii in info.gachaRewardItemInfos)
            {
                foreach (obritia.Common.ItemOption io in ii.options)
                {
                    ItemDetailListItemContainer ildic = this._bwdItemProperties.CreateItem(this._bwdItemPrefab) as ItemDetailListItemContainer;
                    ildic.InitAsInherentRange(io);
                }
            }

            ItemDetailDialogController.DetailPanel.FinishOptionList(this._bwdItemProperties);
        }
        #endregion

        #region setting content heights
        // The designed height is read once; each show then resets height and position so a
        // discount strip from an earlier show is not carried over.
        if (this._buyWingDialogContentHeight < 0)
            this._buyWingDialogContentHeight = this._buyWingDialogContent._height;

        this._buyWingDialogContent.transform.localPosition = new Vector3(this._buyWingDialogContent.transform.localPosition.x, 0f, this._buyWingDialogContent.transform.localPosition.z);
        this._buyWingDialogContent._height = this._buyWingDialogContentHeight;
        this._bwdDiscount.gameObject.SetActive(false);
        #endregion

        DialogBackground.ButtonInfo buyInfo;
        // On the mileage path the button says "use" and is enabled only when at least 9 points
        // exist; with fewer it shows the no-mileage text and is disabled.
        if (isMileage)
        {
            ItemInfo mileageInfo = JDGameData.GetSelCharItem(900012);
            UInt32 mileage = (UInt32)(mileageInfo == null ? 0 : mileageInfo.stackCount);
            if (mileage / 9 == 0)
            {
                buyInfo = new DialogBackground.ButtonInfo(st.GetString("shop_gacha_no_mileage"), DialogBackground.RESULT_YES,
                    false, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            }
            else
            {
                buyInfo = new DialogBackground.ButtonInfo(st.GetString("use"), DialogBackground.RESULT_YES,
                    true, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            }
        }
        else
        {
            buyInfo = new DialogBackground.ButtonInfo(st.GetString("buy"), DialogBackground.RESULT_YES,
                true, 0.6f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            UInt32 buyPrice = this._currProduct.priceInfo.priceSale;
            if (this._discountTicket != null)
            {
                this._bwdDiscount.gameObject.SetActive(true);
                this._buyWingDialogContent.transform.localPosition = new Vector3(this._buyWingDialogContent.transform.localPosition.x, this._discountInfoHeight * 0.5f, this._buyWingDialogContent.transform.localPosition.z);
                this._buyWingDialogContent._height = this._buyWingDialogContentHeight + this._discountInfoHeight;
                buyPrice = (uint)this.CalcDiscount(this._discountTicket.itemType, _currProduct.priceInfo.priceSale);
                this.SetDiscountValue(this._bwdDiscount, this._bwdprevPriceStrikethrough, this._bwdbuyPrice, this._bwdiapPrice, this._bwdprevPriceArrow, this._bwdvalueIcon, this._bwdprevPrice, this._discountTicket.itemType);
            }
            switch (info.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GEM;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.GachaTicket:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_TICKET;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.Energy:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_ENERGY;
                    // Energy prices show the current energy over the price, e.g. "12/5".
                    buyInfo.InfoText = string.Format("{0}/{1}",
                        JDGameData.GetItemCount(PridaRix.JDItemID.Energy),
                        buyPrice);
                    break;
                case PridaRix.JDItemID.DCoin:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_D_COIN;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.Gold:
                default:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GOLD;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
            }
        }

        // The wing dialog is shown through its DialogBackgroundHelper rather than _tempDB, so it
        // does not block the _tempDB dialogs.
        this._buyWingDialogContent.Show(new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK,
				true, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
			buyInfo
		},
        this.onBuyWingCallback, false);
    }

    /// <summary>
    /// Hides the wing dialog and empties its properties list, then on yes checks the discounted
    /// price against the matching balance and calls PurchaseManager; any other result drops the
    /// purchase and ticket state.
    /// </summary>
    void onBuyWingCallback(DialogBackground db)
    {
        string result = db.Result;
        this._buyWingDialogContent.Hide();

        this._bwdItemIcon.Hide();

        this._bwdItemProperties.ClearList(true);
        UInt32 buyPrice = (this._discountTicket == null) ? _currProduct.priceInfo.priceSale : (UInt32)this.CalcDiscount(this._discountTicket.itemType, _currProduct.priceInfo.priceSale);
        if (result.Equals(DialogBackground.RESULT_YES))
        {
            switch (this._currProduct.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    if (JDGameData.Gem >= buyPrice)
                    {
                        PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, TorchItemDef.ItemCategory.None, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                    }
                    else
                    {
                        ErrorDialog.ShowNotEnoughGem();
                    }
                    break;
                case PridaRix.JDItemID.Gold:
                    if (JDGameData.Gold >= buyPrice)
                    {
                        PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, TorchItemDef.ItemCategory.None, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                    }
                    else
                    {
                        ErrorDialog.ShowNotEnoughGold();
                    }
                    break;
                default:
                    UInt32 itemType = this._currProduct.priceInfo.priceItemType;
                    int itemAmount = JDGameData.GetItemCount(itemType);
                    TorchItemDef.ItemData itemInfo = PridaRix.JDItemTable.GetItemData(itemType);
                    if (itemInfo != null)
                    {
                        if (itemAmount >= buyPrice)
                        {
                            PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, TorchItemDef.ItemCategory.None, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                        }
                        else
                        {
                            DialogBackground.ShowOKDialog("notice", "common_not_enough_item", itemInfo.displayName);
                        }
                    }
                    break;
            }
        }
        else
        {
            this._currProduct = null;
            this._currProductContainer = null;
            this._discountTicket = null;
            this._discountProductContainer = null;
        }
    }

    /// <summary>
    /// Fills the parts-select gacha dialog like the wing dialog but without reward icons; the parts
    /// are picked with the select buttons and checked in onBuyGachaSelectCallback.
    /// </summary>
    void showGachaSelectDialogImpl(obritia.Shop.ProductInfo info, TorchItemDef.ItemData itemData, bool isMileage)
    {
        TorchStringTable st = TorchStringTable.Instance;

        #region setting info
        string nameKey = string.Format("product_{0}", info.productCode);
        string descKey = string.Format("pdetail_{0}", info.productCode);
        if (!st.ContainsKey(descKey))
            descKey = string.Format("pdesc_{0}", info.productCode);

        this._bgsdItemName.Text = st.GetString(nameKey);
        this._bgsdItemDesc.Text = st.GetString(descKey);
        if (info.gachaMileage == 0)
            this._bgsdItemMileage.gameObject.SetActive(false);
        else
        {
            this._bgsdItemMileage.gameObject.SetActive(true);
            this._bgsdItemMileage.Text = string.Format(st.GetString("shop_gacha_mileage_f"), info.gachaMileage);
        }
        this._bgsdItemIcon.Show(itemData);
        #endregion

        #region setting content heights
        // Same one-time capture of the designed height, reset before the discount strip may
        // enlarge it.
        if (this._buyGachaSelectDialogContentHeight < 0f)
            this._buyGachaSelectDialogContentHeight = this._buyGachaSelectDialogContent._height;

        this._buyGachaSelectDialogContent.transform.localPosition = new Vector3(this._buyGachaSelectDialogContent.transform.localPosition.x, 0f, this._buyGachaSelectDialogContent.transform.localPosition.z);
        this._buyGachaSelectDialogContent._height = this._buyGachaSelectDialogContentHeight;
        this._bgsdDiscount.gameObject.SetActive(false);
        #endregion




        DialogBackground.ButtonInfo buyInfo;
        if (isMileage)
        {
            ItemInfo mileageInfo = JDGameData.GetSelCharItem(900012);
            UInt32 mileage = (UInt32)(mileageInfo == null ? 0 : mileageInfo.stackCount);
            if (mileage / 9 == 0)
            {
                buyInfo = new DialogBackground.ButtonInfo(st.GetString("shop_gacha_no_mileage"), DialogBackground.RESULT_YES,
                    false, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            }
            else
            {
                buyInfo = new DialogBackground.ButtonInfo(st.GetString("use"), DialogBackground.RESULT_YES,
                    true, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            }
        }
        else
        {
            buyInfo = new DialogBackground.ButtonInfo(st.GetString("buy"), DialogBackground.RESULT_YES,
                true, 0.6f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            UInt32 buyPrice = this._currProduct.priceInfo.priceSale;
            if (this._discountTicket != null)
            {
                this._bgsdDiscount.gameObject.SetActive(true);
                buyPrice = (uint)this.CalcDiscount(this._discountTicket.itemType, _currProduct.priceInfo.priceSale);
                this._buyGachaSelectDialogContent._height = this._buyGachaSelectDialogContentHeight + this._discountInfoHeight;
                this.SetDiscountValue(this._bgsdDiscount, this._bgsdprevPriceStrikethrough, this._bgsdbuyPrice, this._bgsdiapPrice, this._bgsdprevPriceArrow, this._bgsdvalueIcon, this._bgsdprevPrice, this._discountTicket.itemType);
                this._buyGachaSelectDialogContent.transform.localPosition = new Vector3(this._buyGachaSelectDialogContent.transform.localPosition.x, this._discountInfoHeight * 0.5f, this._buyGachaSelectDialogContent.transform.localPosition.z);
            }
            switch (info.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GEM;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.GachaTicket:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_TICKET;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.Energy:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_ENERGY;
                    buyInfo.InfoText = string.Format("{0}/{1}",
                        JDGameData.GetItemCount(PridaRix.JDItemID.Energy),
                        buyPrice);
                    break;
                case PridaRix.JDItemID.Gold:
                default:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GOLD;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
            }
        }

        this._buyGachaSelectDialogContent.Show(new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK,
				true, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
			buyInfo
		},
        this.onBuyGachaSelectCallback, false);
    }

    /// <summary>
    /// Fills the regular gacha dialog: one slot per reward item found in the item table, up to the
    /// number of slots, with the rest hidden, then the price or mileage button.
    /// </summary>
    void showGachaDialogImpl(obritia.Shop.ProductInfo info, TorchItemDef.ItemData itemData, bool isMileage)
    {
        TorchStringTable st = TorchStringTable.Instance;

        #region setting info
        string nameKey = string.Format("product_{0}", info.productCode);
        string descKey = string.Format("pdetail_{0}", info.productCode);
        if (!st.ContainsKey(descKey))
            descKey = string.Format("pdesc_{0}", info.productCode);
        this._bgdItemName.Text = st.GetString(nameKey);
        this._bgdItemDesc.Text = st.GetString(descKey);
        if (info.gachaMileage == 0)
            this._bgdItemMileage.gameObject.SetActive(false);
        else
        {
            this._bgdItemMileage.gameObject.SetActive(true);
            this._bgdItemMileage.Text = string.Format(st.GetString("shop_gacha_mileage_f"), info.gachaMileage);
        }
        this._bgdItemIcon.Show(itemData);

        int index = 0;
        foreach (UInt32 itemCode in info.gachaRewardItems)
        {
            TorchItemDef.ItemData gachaData = PridaRix.JDItemTable.GetItemData(itemCode);
            // Reward codes with no item data are skipped without using a slot, so the shown icons
            // stay packed from slot 0.
            if (gachaData != null && index < this._bgdAvailableItems.Length)
                this._bgdAvailableItems[index++].Show(gachaData);
        }
        for (; index < this._bgdAvailableItems.Length; ++index)
            this._bgdAvailableItems[index].Hide();
        #endregion

        #region setting content heights
        if (this._buyGachaDialogContentHeight < 0f)
            this._buyGachaDialogContentHeight = this._buyGachaDialogContent._height;

        this._bgdDiscount.gameObject.SetActive(false);
        this._buyGachaDialogContent.transform.localPosition = new Vector3(this._buyGachaDialogContent.transform.localPosition.x, 0f, this._buyGachaDialogContent.transform.localPosition.z);
        #endregion

        DialogBackground.ButtonInfo buyInfo;
        if (isMileage)
        {
            ItemInfo mileageInfo = JDGameData.GetSelCharItem(900012);
            UInt32 mileage = (UInt32)(mileageInfo == null ? 0 : mileageInfo.stackCount);
            if (mileage / 9 == 0)
            {
                // The disabled no-mileage button is 0.4 wide for Korean and full width for other
                // languages.
                if (TorchStringTable.Instance.GetLangId() == Lang.ko)
                {
                    buyInfo = new DialogBackground.ButtonInfo(st.GetString("shop_gacha_no_mileage"), DialogBackground.RESULT_YES,
                      false, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
                }
                else
                {
                    buyInfo = new DialogBackground.ButtonInfo(st.GetString("shop_gacha_no_mileage"), DialogBackground.RESULT_YES,
                      false, 1f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
                }
            }
            else
            {
                buyInfo = new DialogBackground.ButtonInfo(st.GetString("use"), DialogBackground.RESULT_YES,
                    true, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            }
        }
        else
        {
            buyInfo = new DialogBackground.ButtonInfo(st.GetString("buy"), DialogBackground.RESULT_YES,
                true, 0.6f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null);
            UInt32 buyPrice = info.priceInfo.priceSale;
            if (this._discountTicket != null)
            {
                this._bgdDiscount.gameObject.SetActive(true);
                this._buyGachaDialogContent._height = this._buyGachaDialogContentHeight + this._discountInfoHeight;
                this.SetDiscountValue(this._bgdDiscount, this._bgdprevPriceStrikethrough, this._bgdbuyPrice, this._bgdiapPrice, this._bgdprevPriceArrow, this._bgdvalueIcon, this._bgdprevPrice, this._discountTicket.itemType);
                buyPrice = (uint)this.CalcDiscount(this._discountTicket.itemType, info.priceInfo.priceSale);
                this._buyGachaDialogContent.transform.localPosition = new Vector3(this._buyGachaDialogContent.transform.localPosition.x, this._discountInfoHeight * 0.5f, this._buyGachaDialogContent.transform.localPosition.z);
            }
            switch (info.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GEM;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.GachaTicket:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_TICKET;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.Energy:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_ENERGY;
                    buyInfo.InfoText = string.Format("{0}/{1}",
                        JDGameData.GetItemCount(PridaRix.JDItemID.Energy),
                        buyPrice);
                    break;
                case PridaRix.JDItemID.DCoin:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_D_COIN;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
                case PridaRix.JDItemID.Gold:
                default:
                    buyInfo.IconType = DialogBackground.InfoIconType.TYPE_GOLD;
                    buyInfo.InfoText = buyPrice.ToString();
                    break;
            }
        }

        this._buyGachaDialogContent.Show(new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK,
				true, 0.4f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
			buyInfo
		},
        this.onBuyGachaCallback, false);
    }

    /// <summary>
    /// On yes with no valid parts picked (outside Chest..Cloak), a message is shown and the method
    /// returns before hiding the dialog or clearing the pick. Otherwise the pick is saved, reset to
    /// None and the dialog hidden; yes then checks the balance and purchases with the saved parts,
    /// and any other result drops the purchase and ticket state.
    /// </summary>
    void onBuyGachaSelectCallback(DialogBackground db)
    {
        string result = db.Result;

        if (result.Equals(DialogBackground.RESULT_YES))
        {
            if (this._gachaSelParts < TorchItemDef.ItemCategory.Chest ||
                this._gachaSelParts > TorchItemDef.ItemCategory.Cloak)
            {
                TorchStringTable st = TorchStringTable.Instance;
                DialogBackground.ShowOKDialogSimple(st.GetString("notice"), st.GetString("parts_select_message"));
                return;
            }
        }

        TorchItemDef.ItemCategory gachaSelParts = this._gachaSelParts;
        this._gachaSelParts = TorchItemDef.ItemCategory.None;

        this._buyGachaSelectDialogContent.Hide();

        this._bgsdItemIcon.Hide();
        for (int i = 0; i < this._bgsdAvailableItems.Length; ++i)
        {
            this._bgsdAvailableItems[i].SetSelected(false);
        }

        if (result.Equals(DialogBackground.RESULT_YES))
        {
            UInt32 buyPrice = (this._discountTicket == null) ? _currProduct.priceInfo.priceSale : (UInt32)this.CalcDiscount(this._discountTicket.itemType, _currProduct.priceInfo.priceSale);
            switch (this._currProduct.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    if (JDGameData.Gem >= buyPrice)
                    {
                        PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted,
                            gachaSelParts,
                            (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                    }
                    else
                    {
                        ErrorDialog.ShowNotEnoughGem();
                    }
                    break;
                case PridaRix.JDItemID.Gold:
                    if (JDGameData.Gold >= buyPrice)
                    {
                        PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, 
                            gachaSelParts, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                    }
                    else
                    {
                        ErrorDialog.ShowNotEnoughGold();
                    }
                    break;
                default:
                    UInt32 itemType = this._currProduct.priceInfo.priceItemType;
                    int itemAmount = JDGameData.GetItemCount(itemType);
                    TorchItemDef.ItemData itemInfo = PridaRix.JDItemTable.GetItemData(itemType);
                    if (itemInfo != null)
                    {
                        if (itemAmount >= buyPrice)
                        {
                            PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, 
                                gachaSelParts, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                        }
                        else
                        {
                            DialogBackground.ShowOKDialog("notice", "common_not_enough_item", itemInfo.displayName);
                        }
                    }
                    break;
            }
        }
        else
        {
            this._currProduct = null;
            this._currProductContainer = null;
            this._discountTicket = null;
            this._discountProductContainer = null;
        }
    }

    /// <summary>
    /// Hides the gacha dialog and empties its slots, then works like the wing callback: on yes the
    /// balance is checked and the purchase sent with no parts category.
    /// </summary>
    void onBuyGachaCallback(DialogBackground db)
    {
        string result = db.Result;
        this._buyGachaDialogContent.Hide();

        this._bgdItemIcon.Hide();
        foreach (ItemIcon ii in this._bgdAvailableItems)
            ii.Hide();

        UInt32 buyPrice = (this._discountTicket == null) ? _currProduct.priceInfo.priceSale : (UInt32)this.CalcDiscount(this._discountTicket.itemType, _currProduct.priceInfo.priceSale);
        if (result.Equals(DialogBackground.RESULT_YES))
        {
            switch (this._currProduct.priceInfo.priceItemType)
            {
                case PridaRix.JDItemID.Gem:
                    if (JDGameData.Gem >= buyPrice)
                    {
                        PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, TorchItemDef.ItemCategory.None, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                    }
                    else
                    {
                        ErrorDialog.ShowNotEnoughGem();
                    }
                    break;
                case PridaRix.JDItemID.Gold:
                    if (JDGameData.Gold >= buyPrice)
                    {
                        PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, TorchItemDef.ItemCategory.None, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                    }
                    else
                    {
                        ErrorDialog.ShowNotEnoughGold();
                    }
                    break;
                default:
                    UInt32 itemType = this._currProduct.priceInfo.priceItemType;
                    int itemAmount = JDGameData.GetItemCount(itemType);
                    TorchItemDef.ItemData itemInfo = PridaRix.JDItemTable.GetItemData(itemType);
                    if (itemInfo != null)
                    {
                        if (itemAmount >= buyPrice)
                        {
                            PurchaseManager.Instance.Purchase(this._currProduct, this.onPurchaseCompleted, TorchItemDef.ItemCategory.None, (UInt32)(this._discountTicket == null ? 0 : this._discountTicket.itemType));
                        }
                        else
                        {
                            DialogBackground.ShowOKDialog("notice", "common_not_enough_item", itemInfo.displayName);
                        }
                    }
                    break;
            }
        }
        else
        {
            this._currProduct = null;
            this._currProductContainer = null;
            this._discountTicket = null;
            this._discountProductContainer = null;
        }
    }

    void onPolicyLink()
    {
        SalesDialogController.OpenSalesPolicyURL();
    }

    /// <summary>
    /// Sets the local y of every animation root, leaving x and z as they are; both animations move
    /// the panels through this.
    /// </summary>
    void setTransformY(float y)
    {
        foreach (GameObject go in this._animRoots)
        {
            Vector3 pos = go.transform.localPosition;
            pos.y = y;
            go.transform.localPosition = pos;
        }
    }

    void initAnimation()
    {
        this.setTransformY(0.0f);
    }

    /// <summary>
    /// Locks input and plays the slide-in: held at y -684 for 0.2 s, eased up to 0 over 0.15 s,
    /// then a punch of amplitude 60 over 0.85 s, 1.2 s in all. Each frame's step is capped at 1/30
    /// s so a long frame cannot skip a phase. At the end it resets the panels, tells the top menu,
    /// places the character, unlocks input and shows pending sales if the list has already loaded.
    /// </summary>
    IEnumerator processShowAnimation()
    {
        UIManager.instance.LockInput();

        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
        EZAnimation.Interpolator punchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

        float accumTime = 0.0f;

        while (accumTime < 1.2f)
        {
            if (accumTime < 0.2f)
            {
                this.setTransformY(-684.0f);
            }
            else if (accumTime < 0.35f)
            {
                this.setTransformY(posAnimInterp(accumTime - 0.2f, -684.0f, 684.0f, 0.15f));
            }
            else
            {
                this.setTransformY(punchAnimInterp(accumTime - 0.35f, 0.0f, 60.0f, 0.85f));
            }

            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 1.0f / 30.0f);
        }

        this.initAnimation();
        TopMenuController.OnBottomMenuAnimationDone();

        SceneManager.PlaceLocalPCForUI(null);
        UIManager.instance.UnlockInput();

        _showAnimDone = true;

        if (this._productList.Count > 0)
        {
            InGameSalesManager.Instance.ShowPendingSales();
        }
    }

    /// <summary>
    /// Locks input and slides the panels from 0 to -684 over 0.15 s with the same 1/30 s step cap,
    /// then unlocks input, empties the list and deactivates the menu.
    /// </summary>
    IEnumerator processHideAnimation()
    {
        UIManager.instance.LockInput();

        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);

        float accumTime = 0.0f;

        while (accumTime < 0.15f)
        {
            this.setTransformY(posAnimInterp(accumTime, 0.0f, -684.0f, 0.15f));

            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 1.0f / 30.0f);
        }

        UIManager.instance.UnlockInput();
        this.clearItemList();
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// Returns the sale price reduced by the ticket's salePercent with integer division, or the
    /// full price when the ticket is not in the table. Example: 250 at 20% gives 250 - 5000 / 100 =
    /// 200; 99 at 15% gives 99 - 14 = 85.
    /// </summary>
    int CalcDiscount(UInt32 discountTicket, UInt32 salePrice)
    {
        if (DiscountTicketTable.Instance.GetDiscountTicketInfo(discountTicket) == null)
            return (int)salePrice;

        UInt32 percent = DiscountTicketTable.Instance.GetDiscountTicketInfo(discountTicket).record.salePercent;
        return (int)(salePrice - (salePrice * percent / 100));
    }
    /// <summary>
    /// Fills a dialog's discount strip for _currProduct, which must be set first. In-game prices
    /// show a currency icon, the old price with a strikethrough, an arrow and the new price,
    /// centred on the strip; IAP products hide those and show only the store's formatted price.
    /// </summary>
    public void SetDiscountValue(AutoSimpleSprite _discountInfo, SpriteRoot _prevPriceStrikethrough, SpriteText _buyPrice, SpriteText _iapPrice, GameObject _prevPriceArrow, AutoSimpleSprite _valueIcon, SpriteText _prevPrice, UInt32 discountTicket)
    {
        bool iapGoods = false;
        obritia.Shop.ProductInfo info = _currProduct;
        if (info.iapPriceInfo != null)
        {
            if (info.iapPriceInfo.iapId.Length > 0 || info.flags.Contains("C"))
                iapGoods = true;
        }
        if (!iapGoods)
        {
            List<Transform> components = new List<Transform>();
            _valueIcon.gameObject.SetActive(true);

            // Picks the icon tile for the price currency; every currency not listed uses the gold
            // tile.
            switch (info.priceInfo.priceItemType)
            {
                case JDItemID.Gem:
                    _valueIcon.TileIndex = 0;
                    break;
                case JDItemID.GachaTicket:
                    _valueIcon.TileIndex = 1;
                    break;
                case JDItemID.Energy:
                    _valueIcon.TileIndex = 3;
                    break;
                case JDItemID.Gold:
                default:
                    _valueIcon.TileIndex = 2;
                    break;
            }
            components.Add(_valueIcon.transform);

            _prevPrice.gameObject.SetActive(true);
            _prevPriceArrow.gameObject.SetActive(true);
            _prevPrice.Text = info.priceInfo.priceSale.ToString();
            components.Add(_prevPrice.transform);
            components.Add(_prevPriceArrow.transform);


            _buyPrice.gameObject.SetActive(true);
            string result;
            // For energy prices the new-price label shows current energy over the full sale price
            // rather than a discounted amount.
            if (info.priceInfo.priceItemType == JDItemID.Energy)
                result = string.Format(
                    "{0}/{1}",
                    JDGameData.GetItemCount(JDItemID.Energy),
                    info.priceInfo.priceSale);
            else
            {
                UInt32 buyPrice = (UInt32)this.CalcDiscount(discountTicket, info.priceInfo.priceSale);
                result = buyPrice.ToString();
            }
            _buyPrice.Text = result;
            components.Add(_buyPrice.transform);
            UIUtility.AlignComponentsHorizontallyToCenter(components.ToArray(), _discountInfo.transform);

            // The strikethrough is stretched to cover the old-price text with a margin of 6.
            UIUtility.StretchSpriteHorizontally(_prevPriceStrikethrough, _prevPrice.transform, 6f);

            _iapPrice.gameObject.SetActive(false);
        }
        else
        {
            _valueIcon.gameObject.SetActive(false);
            _prevPrice.gameObject.SetActive(false);
            _prevPriceArrow.gameObject.SetActive(false);
            _buyPrice.gameObject.SetActive(false);
            Hive.MarketProductInfo mktInfo = Hive.Instance.GetMarketProductInfo(info.iapPriceInfo.iapId);
            _iapPrice.gameObject.SetActive(true);
            _iapPrice.Text = HiveUtil.GetIapFormattedPrice(mktInfo, info);
        }
    }

    /// <summary>
    /// Opens the shop as a bottom menu. The setup callback stores the starting tab and optional
    /// discount ticket on the controller, and Show(true) reads both, so they must be set before it
    /// runs.
    /// </summary>
    public static void ShowShop(TabType initTab = TabType.TYPE_EVENT, obritia.Common.ItemInfo i_cDiscountTicket = null)
    {
        TopMenuController.PushBottomMenu<ShopController>("Menu_Shop", "UISTACK_SHOP", (ShopController ctrl) =>
        {
            ctrl._initTab = initTab;
            ctrl._discountTicket = i_cDiscountTicket;
        });
    }
}
