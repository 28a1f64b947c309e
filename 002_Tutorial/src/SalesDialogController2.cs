/*
 * Builds and runs a paged sale dialog for a list of in-game sale notices. ShowSales checks the
 * market and every product's IAP price data, wraps the cached prefab in a classic dialog
 * background, then calls setNotices and show. setNotices keeps a pool of page buttons and resets
 * to page 0. ChangePage and OnPageBtn move m_nCurPage, and refreshList fills either the
 * single-product panel or the bundle panel from that notice. Buy buttons go through buyButtonImpl,
 * which for "P"-flagged products runs a server buy check coroutine before PurchaseManager;
 * onPurchaseCompleted closes the dialog and confirms the purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using obritia.Shop;
using obritia.Common;

public class SalesDialogController2 : DialogController
{
    public GameObject _singleContent;
    public SaleEntry _timedSaleEntry;
    public SpriteText _restCount;

    public GameObject _salesContent;
    public SaleEntrySlim[] _salesEntries;

    public SpriteText _dialogTip;

    public SpriteText _normalProductName;

    public GameObject _normalSaleFlag;

    /// <summary>
    /// Notices set by setNotices, one per page; refreshList and its helpers index it with
    /// m_nCurPage.
    /// </summary>
    private List<InGameSalesNoti> _liNotices;

    private ProductInfo _product;

    /// <summary>
    /// Zero-based index of the shown page, into both _liNotices and m_liTileBtns.
    /// </summary>
    private int m_nCurPage = 0;

    private DialogBackground _db;

    /// <summary>
    /// Set while processBuyCheck waits for the buy-check RPC, so a second tap cannot start a
    /// parallel check.
    /// </summary>
    private bool _inTransaction;

    public GameObject _refundPolicy;

    /// <summary>
    /// Template page button that is cloned for each page; the template itself is never added to
    /// m_liTileBtns.
    /// </summary>
    public TileButtonHandler _pageBtn;
    /// <summary>
    /// Horizontal spacing, in world units, between neighbouring page buttons.
    /// </summary>
    public float _pageBtnOffsetX;

    /// <summary>
    /// Pool of cloned page buttons; it only grows, and extra buttons are hidden rather than
    /// destroyed.
    /// </summary>
    private List<TileButtonHandler> m_liTileBtns = new List<TileButtonHandler>();

    /// <summary>
    /// Needs at least one notice, since ChangePage and refreshList index page 0 right away.
    /// </summary>
    void setNotices(List<InGameSalesNoti> i_liNotices)
    {
        _liNotices = i_liNotices;

        // Only the shortfall is cloned, so a later call with fewer notices reuses the pool.
        int iCnt = _liNotices.Count - m_liTileBtns.Count;
        for (int i = 0; i < iCnt; i++)
        {
            GameObject newObj = (GameObject.Instantiate(_pageBtn.gameObject) as GameObject);
            newObj.transform.parent = _pageBtn.gameObject.transform.parent;
            newObj.transform.localRotation = _pageBtn.gameObject.transform.localRotation;
            newObj.transform.localPosition = _pageBtn.gameObject.transform.localPosition;
            newObj.transform.localScale = _pageBtn.gameObject.transform.localScale;
       
            m_liTileBtns.Add(newObj.GetComponent<TileButtonHandler>());
        }

        // Integer division centres the row around the template. With 3 notices and offset 100 at
        // template x 0, the head is -100 and the buttons land at -100, 0 and 100; with 4 notices
        // the head is -200.
        float fXHead = _pageBtn.transform.position.x - ((_liNotices.Count / 2) * _pageBtnOffsetX);
        for (int i = 0; i < m_liTileBtns.Count; i++)
        {
            if (i >= _liNotices.Count)
            {
                m_liTileBtns[i].gameObject.SetActive(false);
                continue;
            }

            m_liTileBtns[i].gameObject.SetActive(true);

            SpriteText sp = m_liTileBtns[i].GetComponent<SpriteText>();
            // OnPageBtn reads the page number back from this label by splitting on ']', so the
            // prefix format must be kept.
            sp.Text = "[@fontsize=30]" + (i+1).ToString();

            m_liTileBtns[i].SetInputDelegate(OnPageBtn);

            Vector3 tmpVec = m_liTileBtns[i].transform.position;
            tmpVec.x = fXHead + (_pageBtnOffsetX * i);

            m_liTileBtns[i].gameObject.transform.position = tmpVec;
        }

        m_nCurPage = 0;
        ChangePage();
    }

    void OnPageBtn(ref POINTER_INFO ptr)
    {
        // Only taps change the page; other pointer events are ignored.
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }

        // 이전에 선택된 탭 처리
        SpriteText sp = m_liTileBtns[m_nCurPage].GetComponent<SpriteText>();
        // Restores the normal font size and re-enables the button that ChangePage had marked as
        // current.
        sp.Text = "[@fontsize=30]" + (m_nCurPage + 1).ToString();

        UIUtility.SetButtonEnabled(m_liTileBtns[m_nCurPage], true);


        // 페이지 바꾸기
        SpriteText spText = ptr.targetObj.gameObject.GetComponent<SpriteText>();
        // For the label "[@fontsize=30]2" the split gives "2" as the second part, so iPage is 2
        // and m_nCurPage becomes 1.
        string[] strText = spText.Text.Split(']');
        int iPage = int.Parse(strText[1]);

        m_nCurPage = iPage - 1;
        ChangePage();
    }

    /// <summary>
    /// Marks the current page by enlarging its label to size 60 and disabling its button, then
    /// redraws the content for that page.
    /// </summary>
    void ChangePage()
    {
        Debug.Log(m_nCurPage);

        SpriteText sp = m_liTileBtns[m_nCurPage].gameObject.GetComponent<SpriteText>();
        sp.Text = "[@fontsize=60]" + (m_nCurPage + 1).ToString();
        UIUtility.SetButtonEnabled(m_liTileBtns[m_nCurPage], false);

        refreshList();
    }

    void onPolicyLink()
    {
        OpenSalesPolicyURL();
    }

    /// <summary>
    /// Opens the sales policy page in the external browser through Application.OpenURL.
    /// </summary>
    public static void OpenSalesPolicyURL()
    {
        string url = "https://terms.withhive.com/terms/policy/view/M31";
        Application.OpenURL(url);
    }

    /// <summary>
    /// Returns null when there is no UIStackManager or the "Dialog_Sale_Bundles" prefab cannot be
    /// instantiated; ShowSales uses the result without a null check.
    /// </summary>
    static SalesDialogController2 getCtrl()
    {
        UIStackManager uim = UIStackManager.Instance;

        if (uim != null)
        {
            GameObject go = uim.InstantiateWithCachedPrefab("Dialog_Sale_Bundles", null);

            if (go != null)
            {
                return go.GetComponent<SalesDialogController2>();
            }
        }

        return null;
    }


    /// <summary>
    /// Hides this controller's object before the default background callback runs.
    /// </summary>
    void onDialogCallback(DialogBackground db)
    {
        gameObject.SetActive(false);

        DialogBackground.DEFAULT_CALLBACK(db);
    }

    /// <summary>
    /// The refund policy object is only shown when the string table language is Korean.
    /// </summary>
    void show()
    {
        refreshList();

        _refundPolicy.SetActive(TorchStringTable.Instance.GetLangId() == Lang.KO);
    }

    /// <summary>
    /// Both panels are refreshed on every call, and the product count of the current notice then
    /// decides which panel is visible.
    /// </summary>
    void refreshList()
    {
        // 몇 번째 페이지냐에 따라서 보여준다
        if (_liNotices[m_nCurPage].products[0].flags.Contains("P"))
        {
            // The remaining count is taken from the first product only, and shown only when its
            // flags contain "P".
            uint iLimitCount = _liNotices[m_nCurPage].products[0].limitCount;

            _restCount.gameObject.SetActive(true);
            _restCount.Text = string.Format("{0} {1}", TorchStringTable.Instance.GetString("shop_item_remain"), iLimitCount);
        }
        else
        {
            _restCount.gameObject.SetActive(false);
        }

        string TipStr = string.Empty;

        // A per-product tip key "{productCode}_tip_2" wins when present; otherwise the generic
        // "SalesPopup_tip" string is used.
        if (TorchStringTable.Instance.ContainsKey(string.Format("{0}_tip_2", _liNotices[m_nCurPage].products[0].productCode)))
        {
            TipStr = TorchStringTable.Instance.GetString(string.Format("{0}_tip_2", _liNotices[m_nCurPage].products[0].productCode));
        }
        else
        {
            TipStr = TorchStringTable.Instance.GetString("SalesPopup_tip");
        }

        _dialogTip.Text = TipStr;
        _dialogTip.gameObject.SetActive(true);

        // 1개짜리
        refreshSingle();

        // 묶음상품
        refreshMulti();

        // More than one product shows the bundle panel; exactly one shows the single panel.
        if (_liNotices[m_nCurPage].products.Count > 1)
        {
            _singleContent.SetActive(false);
            _salesContent.SetActive(true);
        }
        else
        {
            _singleContent.SetActive(true);
            _salesContent.SetActive(false);
        }
    }

    void refreshSingle()
    {
        // Routes the entry's product name into _normalProductName, so SaleEntryBase.Assign writes
        // the name there.
        _timedSaleEntry.ProductName = _normalProductName;

        InGameSalesNoti notice = _liNotices[m_nCurPage];
        List<obritia.Shop.ProductInfo> products = notice.products;

        _timedSaleEntry.Assign(products[0]);
    }

    void onBuyButtonTimed()
    {
        buyButtonImpl(_timedSaleEntry.ProductInfo);
    }

    /// <summary>
    /// Fills the slim bundle entries in order, clearing entries that have no product.
    /// </summary>
    void refreshMulti()
    {
        InGameSalesNoti notice = _liNotices[m_nCurPage];
        List<obritia.Shop.ProductInfo> products = notice.products;

        // Picks the alignment set. With 3 entries and 2 products, endOffsetSet is 1: entry 0 moves
        // to its NextPositions[1], entry 1 to its NextPositions[0], and entry 2 is cleared.
        int endOffsetSet = Mathf.Min(_salesEntries.Length, products.Count) - 1;

        if (products.Count > 1)
        {
            _product = null;
        }

        for (int i = 0; i < _salesEntries.Length; ++i)
        {
            SaleEntrySlim entry = _salesEntries[i];

            if (i < products.Count)
            {
                entry.Assign(products[i]);

                // show center aligned bundle items                
                UIUtility.MoveToTransform2D(entry.Panel.transform, entry.NextPositions[endOffsetSet - i]);
            }
            else
            {
                entry.Clear();
            }
        }
    }

    /// <summary>
    /// One market check and one product without iapPriceInfo each cancel the whole dialog, with
    /// only an error log.
    /// </summary>
    public static void ShowSales(List<obritia.Shop.InGameSalesNoti> i_liNoties, string tipKey = null)
    {
        if (!Hive.Instance.IsMarketInited())
        {
            Debug.LogError("ingamesales - market not inited");
            return;
        }

        foreach ( InGameSalesNoti noti in i_liNoties)
        {
            List<obritia.Shop.ProductInfo> products = noti.products;

            foreach (obritia.Shop.ProductInfo product in products)
            {
                if (product.iapPriceInfo == null)
                {
                    Debug.LogError(string.Format("ingamesales - not iap product!! salesNo {0}, productCode {1}", noti.salesIndex, product.productCode));
                    return;
                }
            }
        }

        SalesDialogController2 ctrl = getCtrl();

        DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        TorchStringTable strTable = TorchStringTable.Instance;

        db._ContentText.Text = string.Empty;
        db._TitleText.Text = TorchStringTable.Instance.GetString("shop_promo_title");

        db._ContentRoot = ctrl.gameObject;

        // Fixed content size of the dialog, with a single close button that returns the back
        // result.
        db._ContentWidth = 820f;
        db._ContentHeight = 570f;
        db._ButtonInfos = new DialogBackground.ButtonInfo[] { new DialogBackground.ButtonInfo(strTable.GetString("close"), "DIALOG_BACKGROUND_BACK") };

        // When the background closes, onDialogCallback hides this controller and then runs the
        // default callback.
        db._Callback = ctrl.onDialogCallback;

        db.Apply();
        db.Show(false);

        // setNotices already redraws page 0 through ChangePage; show then redraws again and sets
        // the refund policy visibility.
        ctrl.setNotices(i_liNoties);

        // set db Instance
        ctrl._db = db;      
        
        ctrl.show();
    }

    /// <summary>
    /// The three bundle buy handlers map to fixed entries 0 to 2, so _salesEntries needs at least
    /// three elements.
    /// </summary>
    void onBuyButton0()
    {
        buyButtonImpl(_salesEntries[0].ProductInfo);
    }

    void onBuyButton1()
    {
        buyButtonImpl(_salesEntries[1].ProductInfo);
    }

    void onBuyButton2()
    {
        buyButtonImpl(_salesEntries[2].ProductInfo);
    }

    /// <summary>
    /// "P"-flagged products must pass a server-side buy check first; all others go straight to the
    /// store purchase.
    /// </summary>
    private void buyButtonImpl(obritia.Shop.ProductInfo product)
    {
        if (product.flags.Contains("P"))
        {
            StartCoroutine(processBuyCheck(product));
        }
        else
        {
            PurchaseManager.Instance.Purchase(product, new PurchaseManager.OnPurchaseCompleted(onPurchaseCompleted));    
        }
    }

    /// <summary>
    /// Closes the sale dialog first and then shows the result. A null info leaves the item name
    /// empty and skips the product info update.
    /// </summary>
    void onPurchaseCompleted(ProductInfo info, bool promoted)
    {
        onDialogCallback(_db);

        string itemName = string.Empty;

        if (info != null)
        {
            string productKey = string.Format("product_{0}", info.productCode);
            itemName = TorchStringTable.Instance.GetString(productKey);

            InGameSalesManager.Instance.UpdateProductInfo(info);
        }
        DialogBackground.ShowOKDialog("notice", "buy_complete_a", new object[] { itemName });

        RalraTialageController.UpdateNotify();
    }

    /// <summary>
    /// Runs the server buy check for a product, then starts the store purchase only when the check
    /// succeeds.
    /// </summary>
    IEnumerator processBuyCheck(ProductInfo product)
    {
        if (_inTransaction)
        {
            Debug.Log("processBuyPremium in transaction");
            yield break;
        }
        _inTransaction = true;

        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        
        yield return StartCoroutine(
            Network.Instance.RPC_ProductBuyCheckReq(rpc, product.productCode));

        TorchSpinner.Instance.ShowSpinner(false);
        // The flag and spinner are reset before the result is handled, so every error path below
        // leaves the dialog usable again.
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            // A transport-level OK can still carry a user error code, which ends the purchase with
            // a common error dialog.
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode != 0)
                {
                    ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);

                    yield break;
                }
                break;

            // Socket failures and timeouts both send the player back to the character scene after
            // the error dialog.
            case RPCContext.RPCError.SOCKET_ERROR:
                {
                    ErrorDialog.ShowConnectionFailed(
                        new DialogBackground.DialogCallback(SceneManager.Instance.moveToCharScene));
                    yield break;
                }

            case RPCContext.RPCError.TIMEOUT:
                {
                    ErrorDialog.ShowCommonError((ErrorCode)ErrorCode.TIMEOUT_ERR,
                        new DialogBackground.DialogCallback(
                        SceneManager.Instance.moveToCharScene));

                    yield break;
                }
        }



        ProductBuyCheckAns ans =
            Network.Instance.Deserialize<ProductBuyCheckAns>(rpc._ans);

        // Any answer error stops the purchase. Except for ALREADY_BOUGHT, cached product info is
        // refreshed, and the notifier updates only when UpdateProductInfo reports a change.
        if (ans.errorCode != 0)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);

            if (ans.errorCode != ErrorCode.ALREADY_BOUGHT)
            {
                if (InGameSalesManager.Instance.UpdateProductInfo(product))
                {
                    RalraTialageController.UpdateNotify();
                }
            }

            yield break;
        }

        PurchaseManager.Instance.Purchase(product, new PurchaseManager.OnPurchaseCompleted(onPurchaseCompleted));
    }

    /// <summary>
    /// One item slot inside a sale entry: a panel, candidate positions for centring, an icon
    /// placeholder and a name label.
    /// </summary>
    [System.Serializable]
    public class ItemEntry
    {
        public GameObject Panel;
        public Transform[] NextPositions;
        public Transform IconPlaceholder;
        public SpriteText Name;

        public void Clear()
        {
            Panel.SetActive(false);

            InventoryController.ClearPrevIcon(IconPlaceholder);
        }

        /// <summary>
        /// The panel is activated even when the item table has no data for itemType; in that case
        /// the name and icon are left as they were.
        /// </summary>
        public void Assign(uint itemType, uint stackCount, string productName = null)
        {
            TorchItemDef.ItemData item = PridaRix.JDItemTable.GetItemData(itemType);
            Panel.SetActive(true);

            if (item != null)
            {
                if (Name != null)
                {
                    Name.Text = TorchColorTag.ColoredItemName(item.grade, item.displayName, 0, stackCount, item.IsGemGoldBP());
                }

                // A product-specific icon keyed by productName is tried first; when there is no
                // productName, or that call returns null, the regular inventory icon is used.
                if (productName != null && InventoryController.CreateAndPlaceProductIcon(IconPlaceholder, productName, TorchItemDef.ItemIconType.IconType_Inven) != null)
                {
                    return;
                }

                InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, item, TorchItemDef.ItemIconType.IconType_Inven);
            }
        }
    }

    /// <summary>
    /// Shared display logic for one sale product: item slots, name, description, prices and buy
    /// button. Subclasses change only how prices are shown.
    /// </summary>
    [System.Serializable]
    public class SaleEntryBase
    {
        public GameObject Panel;
        public ItemEntry[] ItemEntries;
        public Transform[] NextPositions;

        public SpriteText ProductName;
        public SpriteText ProductDesc;

        public SpriteText PrevPrice;
        public SpriteText DiscountDesc;
        public SpriteText CurrPrice;

        public TileButtonHandler BuyButton;

        /// <summary>
        /// The product last assigned, or null after Clear; the buy handlers read it through
        /// ProductInfo.
        /// </summary>
        private ProductInfo pInfo;

        public ProductInfo ProductInfo
        {
            get { return pInfo; }
        }

        public void Clear()
        {
            Panel.SetActive(false);

            pInfo = null;

            foreach (ItemEntry it in ItemEntries)
            {
                it.Clear();
            }
        }

        /// <summary>
        /// Disables only the buy button; the panel and product stay as they are.
        /// </summary>
        public void Close()
        {
            UIUtility.SetButtonEnabled(BuyButton, false);
        }

        /// <summary>
        /// Builds the price strings for an IAP product. The original price is derived back from the
        /// sale price and salePer: a dollar price of 4.99 at 50 percent gives 4.99 / 0.5 + 0.5 =
        /// 10.48, truncated to 10.
        /// </summary>
        public static void ProcessIAP(ProductInfo info, out bool useBigSale, out string priceOriStr, out string priceSaleStr)
        {
            string symbol = "US$";
            float priceSale = (float)info.iapPriceInfo.dollarPrice;
            uint priceOri = (uint)(priceSale / (1f - (float)info.salePer / 100) + 0.5f);

            // Without market data for the IAP id, the "US$" dollar price is kept and an error is
            // logged.
            Hive.MarketProductInfo iapInfo = Hive.Instance.GetMarketProductInfo(info.iapPriceInfo.iapId);

            if (iapInfo != null)
            {
                symbol = string.Empty;
                priceSale = HiveUtil.GetIapPriceAndSymbol(iapInfo, info, out symbol);
                priceOri = (uint)(priceSale / (1f - (float)info.salePer / 100) + 0.5f);

                if (priceOri >= 1000 && iapInfo.currencyCode == "KRW" && TorchStringTable.Instance.GetLangId() == Lang.KO)
                {
                    // Rounds up to whole thousands: 12345 gives 12.345 + 0.999 = 13.344, so 13000;
                    // an exact 12000 stays 12000.
                    priceOri = ((uint)(priceOri / 1000f + 0.999f)) * 1000;
                }
            }
            else
            {
                Debug.LogError(string.Format("cannot find iapInfo!!! {0}", info.iapPriceInfo.iapId));
            }

            if (priceOri >= 100 && TorchStringTable.Instance.GetLangId() == Lang.VN)
            {
                // Vietnamese rounding up to hundreds: 1234 gives 12.34 + 0.99 = 13.33, so 1300.
                priceOri = ((uint)(priceOri / 100f + 0.99f)) * 100;
            }

            priceOriStr = string.Format("{0}{1}", symbol, priceOri);
            priceSaleStr = string.Format("{0}{1}", symbol, priceSale);

            useBigSale = (TorchStringTable.Instance.GetLangId() == Lang.KO);

            // For euro prices the original price is blanked, the sale price uses the market's
            // formatted string, and the large single-price layout is forced.
            if (HiveUtil.IsEuro(iapInfo))
            {
                priceOriStr = string.Empty;
                priceSaleStr = HiveUtil.GetIapFormattedPrice(iapInfo, info);
                useBigSale = true;
            }
        }

        /// <summary>
        /// Fills the entry from a product. The main item goes in ItemEntries[0], and bonus items
        /// follow in their list order.
        /// </summary>
        public void Assign(ProductInfo info)
        {
            TorchStringTable strTable = TorchStringTable.Instance;

            // With 3 item slots and 1 bonus item, endOffsetSet is 1: the main item moves to its
            // NextPositions[1], the bonus item to its NextPositions[0], and slot 2 is cleared.
            int endOffsetSet = Mathf.Min(ItemEntries.Length, info.bonusItems.Count + 1) - 1;

            // main item
            ItemEntry entry = ItemEntries[0];

            Panel.SetActive(true);
            pInfo = info;

            entry.Assign(info.itemType, info.stackCount, info.productCode);
            UIUtility.MoveToTransform2D(entry.Panel.transform, entry.NextPositions[endOffsetSet]);

            // bounus items
            for (int i = 1; i < ItemEntries.Length; ++i)
            {
                entry = ItemEntries[i];

                if (i <= info.bonusItems.Count)
                {
                    ItemInfo bonusInfo = info.bonusItems[i - 1];

                    entry.Assign(bonusInfo.itemType, bonusInfo.stackCount);

                    // show center aligned bundle items                
                    UIUtility.MoveToTransform2D(entry.Panel.transform, entry.NextPositions[endOffsetSet - i]);
                }
                else
                {
                    entry.Clear();
                }
            }

            // IAP pricing is used only when flags contain "C" and iapPriceInfo exists; otherwise
            // the raw priceInfo numbers are shown without a currency symbol.
            bool isIAP = (info.flags.Contains("C") && info.iapPriceInfo != null);
            ProductName.Text = strTable.GetString(string.Format("product_{0}", info.productCode));
            ProductDesc.Text = strTable.GetString(string.Format("pdesc_{0}", info.productCode));

            if (isIAP)
            {
                bool useBigSale;

                string priceOriStr;
                string priceSaleStr;

                ProcessIAP(info, out useBigSale, out priceOriStr, out priceSaleStr);

                setPriceInfo(useBigSale, priceOriStr, priceSaleStr, info.salePer);
            }
            else
            {
                setPriceInfo(false, info.priceInfo.priceOri.ToString(), info.priceInfo.priceSale.ToString(), info.salePer);
            }

            UIUtility.SetButtonEnabled(BuyButton, true);
        }

        /// <summary>
        /// A salePer of 0 shows the special-offer text instead of a percentage; useBigSale is
        /// ignored here.
        /// </summary>
        protected virtual void setPriceInfo(bool useBigSale, string priceOri, string priceSale, uint salePer)
        {
            TorchStringTable strTable = TorchStringTable.Instance;

            CurrPrice.Text = priceSale;
            PrevPrice.Text = priceOri;

            if (salePer == 0)
            {
                DiscountDesc.Text = strTable.GetString("shop_promo_special_offer");
            }
            else
            {
                DiscountDesc.Text = string.Format(strTable.GetString("shop_promo_discount"), salePer);
            }
        }
    }

    /// <summary>
    /// Full-size entry with an extra large price label used for the big single-price layout.
    /// </summary>
    [System.Serializable]
    public class SaleEntry : SaleEntryBase
    {
        public SpriteText KoCurrPrice;

        protected override void setPriceInfo(bool useBigSale, string priceOri, string priceSale, uint salePer)
        {
            TorchStringTable strTable = TorchStringTable.Instance;

            // The big layout shows only KoCurrPrice and hides the normal current, previous and
            // discount labels; otherwise the normal labels are shown and filled by the base
            // method.
            if (useBigSale)
            {
                KoCurrPrice.gameObject.SetActive(true);
                CurrPrice.gameObject.SetActive(false);
                PrevPrice.gameObject.SetActive(false);
                DiscountDesc.gameObject.SetActive(false);

                KoCurrPrice.Text = priceSale;
            }
            else
            {
                KoCurrPrice.gameObject.SetActive(false);
                CurrPrice.gameObject.SetActive(true);
                PrevPrice.gameObject.SetActive(true);
                DiscountDesc.gameObject.SetActive(true);

                base.setPriceInfo((bool)strTable, priceOri, priceSale, salePer);
            }
        }
    }

    /// <summary>
    /// Compact entry used for bundle slots, with a strike sprite drawn over the previous price.
    /// </summary>
    [System.Serializable]
    public class SaleEntrySlim : SaleEntryBase
    {
        public SpriteRoot PrevPriceStrike;

        protected override void setPriceInfo(bool useBigSale, string priceOri, string priceSale, uint salePer)
        {
            // Three layouts: no discount shows only the sale price; a big sale shows a "SALE" tag
            // without the old price; otherwise the old price is struck through and the discount is
            // shown, for example "50%" for salePer 50.
            if (salePer == 0)
            {
                CurrPrice.Text = priceSale;

                PrevPrice.gameObject.SetActive(false);
                DiscountDesc.gameObject.SetActive(false);
            }
            else if (useBigSale)
            {
                CurrPrice.Text = priceSale;
                PrevPrice.gameObject.SetActive(false);

                DiscountDesc.gameObject.SetActive(true);
                DiscountDesc.Text = "SALE";
            }
            else
            {
                CurrPrice.Text = priceSale + "\n ";
                PrevPrice.gameObject.SetActive(true);
                PrevPrice.Text = priceOri;

                // The strike sprite is stretched to the current width of the PrevPrice text, so it
                // must run after that text is set.
                UIUtility.StretchSpriteHorizontally(PrevPriceStrike, PrevPrice.transform, 10f);

                DiscountDesc.gameObject.SetActive(true);
                DiscountDesc.Text = string.Format("{0:0}%", salePer);
            }
        }
    }
}
