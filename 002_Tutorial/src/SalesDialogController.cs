using System;
using System.Collections;
using System.Collections.Generic;
using obritia;
using obritia.Common;
using obritia.Shop;
using TorchItemDef;
using UnityEngine;

public class SalesDialogController : DialogController
{
    [Serializable]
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

        public void Assign(uint itemType, uint stackCount, string productName = null)
        {
            ItemData info = PridaRix.JDItemTable.GetItemData(itemType);
            Panel.SetActive(true);

            if (info != null)
            {
                if (Name != null)
                {
                    Name.Text = TorchColorTag.ColoredItemName(
                        info.grade, info.displayName, ItemStatus.NONE,
                        stackCount, info.IsGemGoldBP()
                    );
                }

                if (productName != null && InventoryController.CreateAndPlaceProductIcon(IconPlaceholder, productName, ItemIconType.IconType_Inven) != null)
                {
                    return;
                }

                InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, info, ItemIconType.IconType_Inven);
            }
            else
            {
#if COMPILE_DEBUG
                Debug.Log(
                    string.Format("잘못된 아이템 타입 {0}", itemType)
                );
#endif
            }
        }
    }

    [Serializable]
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

        ProductInfo pInfo;

        public ProductInfo ProductInfo { get { return pInfo; } }

        public void Clear()
        {
            Panel.SetActive(false);
            pInfo = null;

            foreach (ItemEntry itemEntry in ItemEntries)
            {
                itemEntry.Clear();
            }
        }

        public void Close()
        {
            UIUtility.SetButtonEnabled(BuyButton, false);
        }

        public static void ProcessIAP(
            ProductInfo info, out bool useBigSale, out string priceOriStr, out string priceSaleStr
        )
        {
            string symbol = "US$";
            float sprice = info.iapPriceInfo.dollarPrice;
            uint oprice = (uint)((sprice / (1f - (info.salePer / 100.0f))) + 0.5f);

            Hive.MarketProductInfo mpInfo = Hive.Instance.GetMarketProductInfo(info.iapPriceInfo.iapId);
            if (mpInfo != null)
            {
                symbol = string.Empty;
                sprice = HiveUtil.GetIapPriceAndSymbol(mpInfo, info, out symbol);
                oprice = (uint)(sprice / (1f - info.salePer / 100.0f) + 0.5f);
                if (oprice >= 1000 && mpInfo.currencyCode == "KRW" && TorchStringTable.Instance.GetLangId() == Lang.KR)
                {
                    oprice = (uint)(oprice / 1000.0f + 0.999f) * 1000;
                }
            }
            else
            {
                Debug.LogError(string.Format("cannot find iapInfo!!! {0}", info.iapPriceInfo.iapId));
            }

            if (oprice >= 100 && TorchStringTable.Instance.GetLangId() == Lang.ZH_CN)
            {
                oprice = (uint)(oprice / 100f + 0.99f) * 100;
            }

            priceOriStr = string.Format("{0}{1}", symbol, oprice);
            priceSaleStr = string.Format("{0}{1}", symbol, sprice);
            useBigSale = TorchStringTable.Instance.GetLangId() == Lang.KR;

            if (HiveUtil.IsEuro(mpInfo))
            {
                priceOriStr = string.Empty;
                priceSaleStr = HiveUtil.GetIapFormattedPrice(mpInfo, info);
                useBigSale = true;
            }
        }

        public void Assign(ProductInfo info)
        {
            TorchStringTable strTable = TorchStringTable.Instance;
            ItemEntry ie = ItemEntries[0];
            int nextMode = Mathf.Min(ItemEntries.Length, info.bonusItems.Count + 1) - 1;

            Panel.SetActive(true);

            pInfo = info;

            // 메인 아이템 정보
            ie.Assign(info.itemType, info.stackCount, info.productCode);
            UIUtility.MoveToTransform2D(ie.Panel.transform, ie.NextPositions[nextMode]);

            // 보너스 아이템 정보
            for (int i = 1; i < ItemEntries.Length; ++i)
            {
                ie = ItemEntries[i];
                if (i <= info.bonusItems.Count)
                {
                    ItemInfo item = info.bonusItems[i - 1];
                    ie.Assign(item.itemType, item.stackCount);
                    UIUtility.MoveToTransform2D(ie.Panel.transform, ie.NextPositions[nextMode - i]);
                }
                else
                {
                    ie.Clear();
                }
            }

            // 상품이름
            ProductName.Text = strTable.GetString(
                string.Format("product_{0}", info.productCode)
            );

            // 상품설명
            ProductDesc.Text = strTable.GetString(
                string.Format("pdesc_{0}", info.productCode)
            );

            bool useIap = info.flags.Contains("C") && info.iapPriceInfo != null;
            if (useIap)
            {
                string priceOriStr;
                string priceSaleStr;
                bool useBigSale;

                ProcessIAP(
                    info, out useBigSale, out priceOriStr, out priceSaleStr
                );

                setPriceInfo(useBigSale, priceOriStr, priceSaleStr, info.salePer);
            }
            else
            {
                setPriceInfo(
                    false,
                    info.priceInfo.priceOri.ToString(), info.priceInfo.priceSale.ToString(),
                    info.salePer
                );
            }

            UIUtility.SetButtonEnabled(BuyButton, true);
        }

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
                DiscountDesc.Text = string.Format(
                    strTable.GetString("shop_promo_discount"), salePer
                );
            }
        }
    }

    [Serializable]
    public class SaleEntry : SaleEntryBase
    {
        public SpriteText KoCurrPrice; // 한국어 팔때는 이거 쓴다.

        protected override void setPriceInfo(bool useBigSale, string priceOri, string priceSale, uint salePer)
        {
            TorchStringTable strTable = TorchStringTable.Instance;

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

                base.setPriceInfo(strTable, priceOri, priceSale, salePer);
            }
        }
    }

    [Serializable]
    public class SaleEntrySlim : SaleEntryBase
    {
        public SpriteRoot PrevPriceStrike;

        protected override void setPriceInfo(bool useBigSale, string priceOri, string priceSale, uint salePer)
        {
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
                UIUtility.StretchSpriteHorizontally(
                    PrevPriceStrike, PrevPrice.transform, 10
                );
                DiscountDesc.gameObject.SetActive(true);
                DiscountDesc.Text = string.Format("{0:0}%", salePer);
            }
        }
    }

    public GameObject _timeSaleContent;
    public SpriteText _tsTimeout;
    public SaleEntry _timedSaleEntry;

    public SpriteText _restCount;
    public GameObject _salesContent;
    public SaleEntrySlim[] _salesEntries;

    public GameObject _premiumSaleContent;
    public SpriteText _psDesc;
    public SpriteText _psTip;
    public Transform _psDailyIcon;
    public SpriteText _psDailyName;
    public SpriteText _psDuration;
    public Transform _psMonthlyIcon;
    public SpriteText _psMonthlyName;
    public SpriteText _psPrice;

    public GameObject _premiumPlusSaleContent;
    public SpriteText _psPlusDesc;
    public SpriteText _psPlusTip;
    public Transform _psPlusDailyIcon1;
    public Transform _psPlusDailyIcon2;
    public SpriteText _psPlusDailyName1;
    public SpriteText _psPlusDailyName2;
    public SpriteText _psPlusDuration;
    public SpriteText _psPlusPrice;


    public SpriteText _dialogTip;

    public DialogBackgroundHelper _timedConfirmContent;
    public AutoSimpleSprite _tcCheckIcon;

    public DialogBackgroundHelper _finalConfirmContent;
    public AutoSimpleSprite _fcCheckIcon;

    public GameObject _limitedBackground;
    public SpriteText _normalProductName;
    public GameObject _normalSaleFlag;
    public SpriteText _limitedProductName;
    public SpriteText _limitedRestCount;
    public SpriteText _limitedTimeout;
    public SpriteText _limitedTip;

    public Transform _singlePosNormal;
    public Transform _singlePosLimited;

    public GameObject _refundPolicy;

    public string MONTHLY_SALE_PRODUCT_CODE;
    public string PASS_TICKET_PRODUCT_CODE;
    public string MONTHLY_PLUS_SALE_PRODUCT_CODE;

    DialogBackground _db;
    InGameSalesNoti _noti;
    ProductInfo _product; // 소팔세일(구매 체크, 처리시 사용된다.)
    bool _inTransaction;

    void showImpl(ProductInfo info, bool limitedMode, string tipKey)
    {
        _salesContent.SetActive(false);

        _product = info;



        if (info.productCode.Equals(MONTHLY_SALE_PRODUCT_CODE))
        {
            var strTable = TorchStringTable.Instance;
            _timeSaleContent.SetActive(false);
            _premiumSaleContent.SetActive(true);

            _psDesc.Text = strTable.GetString(
                string.Format("pdesc_{0}", MONTHLY_SALE_PRODUCT_CODE)
            );

            _psDailyName.Text = strTable.GetString(
                string.Format("{0}_name_1", MONTHLY_SALE_PRODUCT_CODE)
            );
            InventoryController.CreateAndPlaceProductIcon(_psDailyIcon, "Gem_30", ItemIconType.IconType_Inven);

            _psDuration.Text = strTable.GetString(
                string.Format("{0}_name_2", MONTHLY_SALE_PRODUCT_CODE)
            );

            _psMonthlyName.Text = strTable.GetString(
                string.Format("{0}_name_3", MONTHLY_SALE_PRODUCT_CODE)
            );
            InventoryController.ClearPrevIcon(_psMonthlyIcon);
            InventoryController.CreateAndPlaceProductIcon(_psMonthlyIcon, "Gem_1000", ItemIconType.IconType_Inven);

            _psTip.Text = strTable.GetString(
                string.Format("{0}_tip_1", MONTHLY_SALE_PRODUCT_CODE)
            );

            bool useBigSale;
            string priceOriStr;
            string priceSaleStr;

            SaleEntryBase.ProcessIAP(info, out useBigSale, out priceOriStr, out priceSaleStr);

            _psPrice.Text = priceSaleStr;

            _dialogTip.gameObject.SetActive(true);
            _dialogTip.Text = strTable.GetString(
                tipKey ?? string.Format(
                    "{0}_tip_2",
                    MONTHLY_SALE_PRODUCT_CODE
                )
            );

            _limitedTip.gameObject.SetActive(false);
        }

        else if (info.productCode.Equals(MONTHLY_PLUS_SALE_PRODUCT_CODE))
        {
            var strTable = TorchStringTable.Instance;
            _timeSaleContent.SetActive(false);
            _premiumPlusSaleContent.SetActive(true);

            _psPlusDesc.Text = strTable.GetString(
                string.Format("pdesc_{0}", MONTHLY_PLUS_SALE_PRODUCT_CODE)
            );

            _psPlusDailyName1.Text = strTable.GetString(
                string.Format("{0}_name_1", MONTHLY_PLUS_SALE_PRODUCT_CODE)
            );
            InventoryController.CreateAndPlaceProductIcon(_psPlusDailyIcon1, "Gem_100", ItemIconType.IconType_Inven);

            _psPlusDailyName2.Text = strTable.GetString(
                string.Format("{0}_name_2", MONTHLY_PLUS_SALE_PRODUCT_CODE)
            );
            InventoryController.ClearPrevIcon(_psPlusDailyIcon2);
			ItemData itemData = PridaRix.JDItemTable.GetItemData(1600304u);
			InventoryController.CreateAndPlaceInvenIcon(_psPlusDailyIcon2, itemData, ItemIconType.IconType_Inven);

            _psPlusDuration.Text = strTable.GetString(
                string.Format("{0}_name_3", MONTHLY_PLUS_SALE_PRODUCT_CODE)
            );

            _psPlusTip.Text = strTable.GetString(
                string.Format("{0}_tip_1", MONTHLY_PLUS_SALE_PRODUCT_CODE)
            );

            bool useBigSale;
            string priceOriStr;
            string priceSaleStr;

            SaleEntryBase.ProcessIAP(info, out useBigSale, out priceOriStr, out priceSaleStr);

            _psPlusPrice.Text = priceSaleStr;

            _dialogTip.gameObject.SetActive(true);
            _dialogTip.Text = strTable.GetString(
                tipKey ?? string.Format(
                    "{0}_tip_2",
                    MONTHLY_PLUS_SALE_PRODUCT_CODE
                )
            );

            _limitedTip.gameObject.SetActive(false);
        }

        else
        {
            _timeSaleContent.SetActive(true);
            _premiumSaleContent.SetActive(false);

            if (limitedMode)
            {
                _timedSaleEntry.ProductName = _limitedProductName;
                _normalProductName.gameObject.SetActive(false);
                _normalSaleFlag.SetActive(false);
                _dialogTip.gameObject.SetActive(false);
                if (tipKey == null)
                {
                    _limitedTip.gameObject.SetActive(false);
                }
                else
                {
                    _limitedTip.gameObject.SetActive(true);
                    UIUtility.SetTextWithIconOnLeft(
                        _limitedTip,
                        TorchStringTable.Instance.GetString(tipKey)
                    );
                }

                UIUtility.MoveToTransform2D(_timeSaleContent.transform, _singlePosLimited);
            }
            else
            {
                _timedSaleEntry.ProductName = _normalProductName;
                _limitedProductName.gameObject.SetActive(false);
                _normalSaleFlag.SetActive(true);
                _dialogTip.gameObject.SetActive(true);
                _dialogTip.Text = TorchStringTable.Instance.GetString(
                    tipKey ?? "SalesPopup_tip"
                );
                _limitedTip.gameObject.SetActive(false);

                UIUtility.MoveToTransform2D(_timeSaleContent.transform, _singlePosNormal);
            }

            if (info.productCode.Equals(PASS_TICKET_PRODUCT_CODE))
            {
                var strTable = TorchStringTable.Instance;
                _dialogTip.Text = string.Format(
                    strTable.GetString(
                        string.Format("{0}_tip_1", PASS_TICKET_PRODUCT_CODE)
                    ),
                    info.limitCount
                );
            }

            _timedSaleEntry.Assign(info);
        }
    }

    void showEpilog(float limitSec, bool limitedMode, uint limitedCount)
    {
        if (limitSec > 0)
        {
            if (limitedMode)
            {
                _tsTimeout.gameObject.SetActive(false);
                _limitedTimeout.gameObject.SetActive(true);
            }
            else
            {
                _tsTimeout.gameObject.SetActive(true);
                _limitedTimeout.gameObject.SetActive(false);
            }
            StopCoroutine("processRefreshTimer");
            StartCoroutine("processRefreshTimer", limitSec);
        }
        else
        {
            _tsTimeout.gameObject.SetActive(false);
            _limitedTimeout.gameObject.SetActive(false);
        }

        if (limitedCount > 0)
        {
            if (limitedMode)
            {
                _restCount.gameObject.SetActive(false);
                _limitedRestCount.gameObject.SetActive(true);
                _limitedRestCount.Text = string.Format(
                    "{0} {1}",
                    TorchStringTable.Instance.GetString(
                        "shop_item_remain"
                    ),
                    limitedCount
                );
            }
            else
            {
                _limitedRestCount.gameObject.SetActive(false);
                _restCount.gameObject.SetActive(true);
                _restCount.Text = string.Format(
                    "{0} {1}",
                    TorchStringTable.Instance.GetString(
                        "shop_item_remain"
                    ),
                    limitedCount
                );
            }
        }
        else
        {
            _restCount.gameObject.SetActive(false);
            _limitedRestCount.gameObject.SetActive(false);
        }

        _refundPolicy.SetActive(
            TorchStringTable.Instance.GetLangId() == Lang.KR
        );
    }

    void show(DialogBackground db, InGameSalesNoti noti, string tipKey)
    {
        List<ProductInfo> infos = noti.products;
        float limitSec = noti.durationInSec;
        bool limitedMode = (db == null);
        uint limitedCount = (uint)
            (noti.products[0].flags.Contains("P") ? 0 : noti.products[0].limitCount);

        _db = db;
        _noti = noti;

        gameObject.SetActive(true);

        if (infos.Count > 1)
        {
            _product = null;

            _timeSaleContent.SetActive(false);
            _salesContent.SetActive(true);
            _premiumSaleContent.SetActive(false);

            int offset = Mathf.Min(_salesEntries.Length, infos.Count) - 1;
            for (int i = 0; i < _salesEntries.Length; ++i)
            {
                SaleEntrySlim entry = _salesEntries[i];

                if (i < infos.Count)
                {
                    entry.Assign(infos[i]);

                    UIUtility.MoveToTransform2D(entry.Panel.transform, entry.NextPositions[offset - i]);
                }
                else
                {
                    entry.Clear();
                }
            }

            _dialogTip.gameObject.SetActive(true);
            _dialogTip.Text = TorchStringTable.Instance.GetString(
                tipKey ?? "SalesPopup_tip"
            );
            _limitedTip.gameObject.SetActive(false);
        }
        else
        {
            showImpl(infos[0], limitedMode, tipKey);
        }

        showEpilog(limitSec, limitedMode, limitedCount);
    }

    void done()
    {
        StopCoroutine("processRefreshTimer");
        if (_db != null)
        {
            DialogBackground.DEFAULT_CALLBACK(_db);
            _db = null;

            gameObject.SetActive(false);
        }
        else
        {
            Hide();
        }

        PridaRix.CustomPlayerPrefs.Flush();

        Destroy(gameObject);
    }

    void refreshTimeout(int sec)
    {
        string timeoutStr;
        if (sec > 3600)
        {
            int rest = (sec % 3600);
            timeoutStr = string.Format(
                "{0:00}:{1:00}:{2:00}",
                sec / 3600, rest / 60, rest % 60
            );
        }
        else
        {
            timeoutStr = string.Format(
                "{0:00}:{1:00}",
                sec / 60, sec % 60
            );
        }

        if (_tsTimeout.gameObject.activeSelf)
        {
            UIUtility.SetTextWithIconOnLeft(_tsTimeout, timeoutStr);
        }

        // limited
        if (_limitedTimeout.gameObject.activeSelf)
        {
            _limitedTimeout.Text = timeoutStr;
        }
    }

    IEnumerator processRefreshTimer(float limitSec)
    {
        do
        {
            int sec = (int)limitSec;

            refreshTimeout(sec);

            yield return new WaitForSeconds(1.0f);

            --limitSec;
        } while (limitSec > 0);

        refreshTimeout(0);

        if (_timeSaleContent.activeSelf)
        {
            _timedSaleEntry.Close();
        }

        if (_salesContent.activeSelf)
        {
            foreach (SaleEntrySlim entry in _salesEntries)
            {
                entry.Close();
            }
        }
    }

    void onPurchaseCompleted(ProductInfo info, bool promoted)
    {
        done();

        string productName = string.Empty;
        if (info != null)
        {
            string key = string.Format("product_{0}", info.productCode);
            productName = TorchStringTable.Instance.GetString(key);
            InGameSalesManager.Instance.UpdateProductInfo(info);
        }

        DialogBackground.ShowOKDialog(
            "notice", "buy_complete_a", productName
        );

        // 닫힌 후 이펙트가 보이는 mgl 처리
        RalraTialageController.UpdateNotify();
    }

    void buyButtonImpl(ProductInfo product)
    {
        if (product.flags.Contains("P"))
        {
            StartCoroutine(processBuyCheck(product));
        }
        else
        {
            PurchaseManager.Instance.Purchase(product, onPurchaseCompleted);
        }
    }

    void onBuyButtonTimed()
    {
        buyButtonImpl(_timedSaleEntry.ProductInfo);
    }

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

    void onBuyButtonPremium()
    {
        StartCoroutine(processBuyCheck(_product));
    }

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
            Network.Instance.RPC_ProductBuyCheckReq(
                rpc,
                product.productCode
            )
        );

        TorchSpinner.Instance.ShowSpinner(false);

        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if(rpc._userErrorCode != (uint)ErrorCode.Okay)
                {
                    ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
                    yield break;
                }
                break;

            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
                yield break;

            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.RpcTimeout, SceneManager.Instance.moveToCharScene);
                yield break;
        }

        var ans = Network.Instance.Deserialize<ProductBuyCheckAns>(rpc._ans);
        if (ans.errorCode != 0)
        {
            ErrorDialog.ShowCommonError((ErrorCode)ans.errorCode);
            if ((ErrorCode)ans.errorCode != ErrorCode.ProductNoExsit)
            {
                if (InGameSalesManager.Instance.UpdateProductInfo(product))
                {
                    // 닫힌 후 이펙트가 보이는 mgl 처리
                    RalraTialageController.UpdateNotify();
                }
            }
            yield break;
        }

        PurchaseManager.Instance.Purchase(product, onPurchaseCompleted);
    }

    void showCheck(DialogBackground db)
    {
        if (TorchSpinner.Instance.IsSpinnerOn()) return;

        done();
    }

    void onTimedCheckButton()
    {
        _tcCheckIcon.TileIndex = _tcCheckIcon.TileIndex == 0 ? 1 : 0;
    }

    void onFinalCheckButton()
    {
        _fcCheckIcon.TileIndex = _fcCheckIcon.TileIndex == 0 ? 1 : 0;
    }

    void onPolicyLink()
    {
        OpenSalesPolicyURL();
    }

    static SalesDialogController getCtrl()
    {
        UIStackManager mgr = UIStackManager.Instance;

        if (mgr != null)
        {
            GameObject obj = mgr.InstantiateWithCachedPrefab(
                "Dialog_Sales"
            );
            if (obj != null)
            {
                return obj.GetComponent<SalesDialogController>();
            }
        }
        else
        {
#if COMPILE_DEBUG
            Debug.LogError("uiStackManager._Instance == null");
#endif
        }
        return null;
    }

    void setDialogTitle(DialogBackground db, ProductInfo info, float limitSec)
    {
        if (info.productCode.Equals(MONTHLY_SALE_PRODUCT_CODE))
        {
            db._TitleText.Text = TorchStringTable.Instance.GetString(
                string.Format("product_{0}", MONTHLY_SALE_PRODUCT_CODE)
            );
        }
        else
        {
            db._TitleText.Text = TorchStringTable.Instance.GetString(
                limitSec == 0 ? "shop_promo_title" : "shop_promo_limited"
            );
        }
    }


    public static void ShowSales(InGameSalesNoti noti, string tipKey = null)
    {
        if (!Hive.Instance.IsMarketInited())
        {
            Debug.LogError("ingamesales - market not inited");
            return;
        }

        List<ProductInfo> infos = noti.products;

        // 인게임 판매는 무조건 IAP 상품이어야한다!!!
        foreach(var info in infos)
        {
            if (info.iapPriceInfo == null)
            {
                Debug.LogError(
                    string.Format(
                        "ingamesales - not iap product!! salesNo {0}, productCode {1}",
                        noti.salesIndex, info.productCode
                    )
                );
                return;
            }
        }

        SalesDialogController salesCtrl = getCtrl();
        float limitSec = noti.durationInSec;
        bool limitedMode = infos[0].flags.Contains("R");
        if (limitedMode)
        {
            salesCtrl.Show(
                (DialogController ctrl, DialogController.Result result) =>
                {
                    salesCtrl.done();
                    return false;
                },
                false
            );

            salesCtrl._limitedBackground.SetActive(true);
            salesCtrl.show(null, noti, tipKey);
        }
        else
        {
            DialogBackground db = DialogBackground.CreateClassicDialogBackground();
            TorchStringTable strTable = TorchStringTable.Instance;
            salesCtrl.setDialogTitle(db, infos[0], limitSec);
            db._ContentText.Text = string.Empty;
            db._ContentRoot = salesCtrl.gameObject;
            db._ContentWidth = 820;
            db._ContentHeight = 470;
            db._ButtonInfos = new DialogBackground.ButtonInfo[]
            {
                new DialogBackground.ButtonInfo(
                    strTable.GetString("close"),
                    "DIALOG_BACKGROUND_BACK",
                    true
                )
            };
            db._Callback = salesCtrl.showCheck;

            db.Apply();
            db.Show(false);

            salesCtrl._limitedBackground.SetActive(false);
            salesCtrl.show(db, noti, tipKey);
        }
    }

    public static void OpenSalesPolicyURL()
    {
        string url = "https://terms.withhive.com/terms/policy/view/M31";

        Application.OpenURL(url);
    }
}
