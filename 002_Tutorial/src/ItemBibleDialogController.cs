/*
 * Drives the item catalogue dialog, whose tabs are described by ItemBibleTable rows numbered from
 * 1. ShowItemBible creates or reuses the dialog object, frames it in a classic DialogBackground
 * and opens it on the requested tab. Closing runs a callback that hides the dialog, restores the
 * local character and parks the object at the far end of the UI stack so the next call reuses it.
 * RefreshTab reads the current tab's layout: layout 1 shows a set preview with the local character
 * posed in _modelPlaceholder, plus icon slots and set bonus texts filled by SetItemSetting; layout
 * 2 fills a scroll list with ItemBibleListContainer rows. Tab and detail buttons only change
 * currTab or open a reward dialog for a filled icon slot.
 */
using obritia.Client;
using obritia.Common;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PridaRix;

public class ItemBibleDialogController : MonoBehaviour
{
    private const int TAB_TOTAL = 6;
    private const int OPTION_TOTAL = 4;

    /// <summary>
    /// Values start at 1, so a tab casts directly to and from the 1-based tab index used by
    /// ItemBibleTable; for example, (TabType)3 is TYPE_TAB3.
    /// </summary>
    public enum TabType
    {
        TYPE_TAB1 = 1,
        TYPE_TAB2,
        TYPE_TAB3,
        TYPE_TAB4,
        TYPE_TAB5,
        TYPE_TAB6
    };

    private const string DIALOG_TITLE = "item_bible_title";             // 아이템 도감
    private const string CATEGORY_TITLE = "item_bible_category";
    private const string ITEM_DESC_TITLE = "item_bible_desc_com";

    public TileButtonHandler _ancientButtonTab;
    public DialogBackgroundHelper _ancientContent;
    public SpriteText _ancientBody;

    /// <summary>
    /// Paired per tab: the selected tab shows only its on button, and every other tab shows only
    /// its off button.
    /// </summary>
    public TileButtonHandler[] _onButtonTab = new TileButtonHandler[TAB_TOTAL];
    public TileButtonHandler[] _offButtonTab = new TileButtonHandler[TAB_TOTAL];

    public GameObject _tabSetItem;
    public GameObject _tabItem;

    public SpriteText _tabText;
    public UIScrollList _itemList;
    public GameObject _itemPrefab;

    public SpriteText _setTitle;

    public ControlBase _avatarFrame;
    public Transform _modelPlaceholder;
    public SpriteText[] _setEffectName = new SpriteText[OPTION_TOTAL];
    public SpriteText[] _setEffect = new SpriteText[OPTION_TOTAL];

    /// <summary>
    /// One set icon slot; ItemData holds the item shown there so a detail button can open it, and
    /// it stays null for an empty slot.
    /// </summary>
    [System.Serializable]
    public class ItemIcon
    {
        public GameObject _iconRoot;
        public Transform _iconPlaceholder;

        private TorchItemDef.ItemData itemData;

        public TorchItemDef.ItemData ItemData
        {
            get { return itemData; }
            set { itemData = value; }
        }
    }

    /// <summary>
    /// Eight slots: pattern 1 sets use all of them, other patterns only the first four.
    /// </summary>
    public ItemIcon[] _bgdAvailableItems = new ItemIcon[8];

    /// <summary>
    /// Per-class preview settings, indexed by class type minus one in initializeAvatar.
    /// </summary>
    [System.Serializable]
    public class PerClassInfo
    {
        public GameObject ClassLight;
        public float ClassScale;
    }

    public PerClassInfo[] _perClassInfo;

    /// <summary>
    /// Number of tabs reported by ItemBibleTable; the loops over the tab arrays stop here rather
    /// than at TAB_TOTAL.
    /// </summary>
    private int totalTabNum;
    private TabType currTab = TabType.TYPE_TAB1;
    
    public static Transform _prevCharParent = null;    

    void Awake()
    {
        totalTabNum = ItemBibleTable.Instance.GetTotalTabNum();

        TorchStringTable stringTable = TorchStringTable.Instance;
        if (stringTable != null)
        {
            _avatarFrame.AddInputDelegate(OnDragCharRotate);
            _ancientButtonTab.Text = stringTable.GetString("combine_ancientequipment_button");


            ExtractionString();

            // Labels each tab button pair. A tab with layout 1 and pattern 2 gets a class-specific
            // key; for example, tab 3 for class type 2 reads item_bible_category_3_2. All other
            // tabs use the _0 variant.
            for (int i = 0; i < totalTabNum; ++i)
            {
                uint layoutInfo = ItemBibleTable.Instance.GetLayoutIndex(i + 1);
                uint patternInfo = ItemBibleTable.Instance.GetPatternIndex(i + 1);

                // 고대의 정장인데 클래스에 따른 분류
                if (layoutInfo == 1 && patternInfo == 2)
                {
                    _onButtonTab[i].Text = stringTable.GetString(CATEGORY_TITLE + "_" + (i + 1) + "_" + JDGameData.GetSelCharClassType());
                    _offButtonTab[i].Text = stringTable.GetString(CATEGORY_TITLE + "_" + (i + 1) + "_" + JDGameData.GetSelCharClassType());
                }
                else
                {
                    _onButtonTab[i].Text = stringTable.GetString(CATEGORY_TITLE + "_" + (i + 1) + "_0");
                    _offButtonTab[i].Text = stringTable.GetString(CATEGORY_TITLE + "_" + (i + 1) + "_0");
                }
            }
        }
    }
    
    /// <summary>
    /// Concatenates numbered info strings into the ancient-equipment body, one per line. Keys below
    /// 10 are zero-padded to two digits (combine_ancientequipment_info_00 to _09), and later ones
    /// are plain (_10, _11 and so on). The loop stops at the first missing key, while entries that
    /// exist but are empty are skipped without ending it.
    /// </summary>
    void ExtractionString()
    {
        TorchStringTable table = TorchStringTable.Instance;
        if (table != null)
        {
            string extraction = string.Empty;
            for (int i = 0; ; i++)
            {
                if (i < 10)
                {
                    if (false == table.ContainsKey("combine_ancientequipment_info_0" + i.ToString()))
                        break;

                    string temp = table.GetString("combine_ancientequipment_info_0" + i.ToString());
                    if (temp != string.Empty)
                        extraction += (temp + "\n");
                }
                else
                {
                    if (false == table.ContainsKey("combine_ancientequipment_info_" + i.ToString()))
                        break;

                    string temp = table.GetString("combine_ancientequipment_info_" + i.ToString());
                    if (temp != string.Empty)
                        extraction += (temp + "\n");
                }
            }

            _ancientBody.Text = extraction;
        }
    }

    void OnDestroy()
    {
        _avatarFrame.RemoveInputDelegate(OnDragCharRotate);        
    }

    public static void ShowItemBible(TabType tab = TabType.TYPE_TAB1)
    {
        TorchStringTable stringTable = TorchStringTable.Instance;
        UIStackManager uim = UIStackManager.Instance;
        if (stringTable != null && uim != null)
        {
            // A dialog left on the stack by an earlier close is taken out and reused instead of
            // instantiating a second copy.
            GameObject itemBibleObj = uim.ObjectByTag("UISTACK_ITEMBIBLE");
            if (itemBibleObj == null)
            {
                itemBibleObj = uim.InstantiateWithCachedPrefab("Dialog_ItemBible");
            }
            else
            {
                uim.RemoveByObject(itemBibleObj);
            }

            ItemBibleDialogController itemBibleCtrl = itemBibleObj.GetComponent<ItemBibleDialogController>();

            DialogBackground db = DialogBackground.CreateClassicDialogBackground();
            if (db != null && itemBibleCtrl != null)
            {
                db._TitleText.Text = stringTable.GetString(DIALOG_TITLE);
                db._ContentText.Text = string.Empty;

                db._ContentRoot = itemBibleObj;
                // Fixed content size and minimum depth for the framed dialog.
                db._ContentWidth = 927f;
                db._ContentHeight = 527f;
                db._ContentMinDepth = 200f;

                db._ButtonInfos = new DialogBackground.ButtonInfo[]
                {
                    new DialogBackground.ButtonInfo(stringTable.GetString("close"),
                        "DIALOG_BACKGROUND_BACK")
                };
                
                // Runs on close. It places the local character for the village when there is no
                // bottom menu and for the UI otherwise, hides the dialog, runs the default close
                // handling and returns the object to the stack under its tag for reuse. It then
                // re-equips all the character's parts and makes the avatar visible, replacing the
                // preview state set by initializeAvatar and SetItemSetting.
                db._Callback = (DialogBackground sdb) =>
                {
                    if (!TopMenuController.HaveBottomMenu())
                        SceneManager.PlaceLocalPCForVillage(true);
                    else
                        SceneManager.PlaceLocalPCForUI(null);

                    itemBibleCtrl.Show(false);
                    DialogBackground.DEFAULT_CALLBACK(db);

                    uim.AddFarthest("UISTACK_ITEMBIBLE", itemBibleObj);

                    TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();
                    if (pc != null)
                    {
                        pc.EquipAllParts();
                        pc.SetAvatarVisible(true, false);
                    }
                };

                db.Apply();
                db.Show(false);

                // Activates the content and builds the requested tab.
                itemBibleCtrl.Show(true, tab);
            }
        }
    }

    /// <summary>
    /// Hiding only deactivates the object; showing also sets currTab and rebuilds the view, so the
    /// dialog opens on the tab passed in.
    /// </summary>
    void Show(bool bActive, TabType tab = TabType.TYPE_TAB1)
    {
        
        if (bActive)
        {
            gameObject.SetActive(bActive);
            currTab = tab;
            RefreshTab();
        }
        else
        {
            gameObject.SetActive(bActive);
        }
    }

    /// <summary>
    /// Each tab handler ignores a click on the tab already selected, so RefreshTab, which re-places
    /// the character and rebuilds content, runs only on an actual change.
    /// </summary>
    void OnTab1()
    {
        if (currTab == TabType.TYPE_TAB1)
            return;

        currTab = TabType.TYPE_TAB1;
        RefreshTab();
    }

    void OnTab2()
    {
        if (currTab == TabType.TYPE_TAB2)
            return;

        currTab = TabType.TYPE_TAB2;
        RefreshTab();
    }

    void OnTab3()
    {
        if (currTab == TabType.TYPE_TAB3)
            return;

        currTab = TabType.TYPE_TAB3;
        RefreshTab();
    }

    void OnTab4()
    {
        if (currTab == TabType.TYPE_TAB4)
            return;

        currTab = TabType.TYPE_TAB4;
        RefreshTab();
    }

    void OnTab5()
    {
        if (currTab == TabType.TYPE_TAB5)
            return;

        currTab = TabType.TYPE_TAB5;
        RefreshTab();
    }

    void OnTab6()
    {
        if (currTab == TabType.TYPE_TAB6)
            return;

        currTab = TabType.TYPE_TAB6;
        RefreshTab();
    }

    #region 세트아이템 보기

    /// <summary>
    /// Detail buttons 1 to 8 map to icon slots 0 to 7.
    /// </summary>
    void OnDetail1()
    {
        onGachaRewardImpl(0);
    }

    void OnDetail2()
    {
        onGachaRewardImpl(1);
    }

    void OnDetail3()
    {
        onGachaRewardImpl(2);
    }

    void OnDetail4()
    {
        onGachaRewardImpl(3);
    }

    void OnDetail5()
    {
        onGachaRewardImpl(4);
    }

    void OnDetail6()
    {
        onGachaRewardImpl(5);
    }

    void OnDetail7()
    {
        onGachaRewardImpl(6);
    }

    void OnDetail8()
    {
        onGachaRewardImpl(7);
    }

    void OnAncientInfo()
    {
        _ancientContent.Show();
    }
    
    #endregion

    /// <summary>
    /// Opens the reward dialog for the item stored in a slot; an empty slot does nothing.
    /// </summary>
    void onGachaRewardImpl(int index)
    {
        TorchItemDef.ItemData item = _bgdAvailableItems[index].ItemData;
        if (item != null)
        {
            ItemRewardDialogController.ShowItemReward(item);
        }
    }

    /// <summary>
    /// Rebuilds the view for currTab, reading its layout, pattern and item data from
    /// ItemBibleTable.
    /// </summary>
    public void RefreshTab()
    {
        TorchStringTable table = TorchStringTable.Instance;
        if (table == null)
            return;

        for (int i = 0; i < totalTabNum; ++i)
        {
            // Buttons of tabs whose layout is 0 are left as they are.
            if (ItemBibleTable.Instance.GetLayoutIndex(i + 1) != 0)
            {
                _onButtonTab[i].gameObject.SetActive((currTab == (TabType)(i + 1)) ? true : false);
                _offButtonTab[i].gameObject.SetActive((currTab == (TabType)(i + 1)) ? false : true);
                // The selected tab's on button is disabled so it cannot be clicked again.
                UIUtility.SetButtonEnabled(_onButtonTab[i], (currTab == (TabType)(i + 1)) ? false : true);
            }
        }

        uint uiLayout = ItemBibleTable.Instance.GetLayoutIndex((int)currTab);
        uint uiPattern = ItemBibleTable.Instance.GetPatternIndex((int)currTab);

        _tabText.Text = table.GetString(ITEM_DESC_TITLE + "_" + (int)currTab + "_0");

        // Clears any previous character placement before a layout decides where to put the
        // character again.
        SceneManager.PlaceLocalPCForUI(null);  // 먼저 전체 삭제.
        switch (uiLayout)
        {        
        case 1:

            // 세트 아이템
            _tabSetItem.SetActive(true);
            _tabItem.SetActive(false);

            // For set layouts the table's item index is the set id, which also forms the
            // set_name_<id> title key.
            uint setID = ItemBibleTable.Instance.GetItemIndex((int)currTab);

            _setTitle.Text = table.GetString("set_item") + " : " + table.GetString(string.Format("set_name_{0}", setID));
            // PC 초기화

            SceneManager.PlaceLocalPCForUI(_modelPlaceholder, true);
            // Each switch into a set layout poses the character again and empties all eight icon
            // slots before refilling them.
            initializeAvatar();

            for (int i = 1; i <= 8; i++)
            {
                // 판넬은 다 지운다
                ClearPrevIcon(_bgdAvailableItems[i - 1]._iconPlaceholder);
            }
            
            // Pattern 0 leaves the slots empty and the option texts unchanged.
            if (uiPattern != 0)
            {
                SetItemSetting(uiPattern, setID);
            }
            break;

        case 2:   // 아이템       
            _tabSetItem.SetActive(false);
            _tabItem.SetActive(true);

            // Layout 2 rebuilds the list from scratch, one row per item number, then scrolls back
            // to the first row.
            _itemList.ClearList(true);
            
            int total = 0;
            List<uint> list = ItemBibleTable.Instance.GetItemIndexList((int)currTab);
            total = list.Count;

            foreach (uint each in list)
            {
                ItemBibleListContainer cont = _itemList.CreateItem(_itemPrefab) as ItemBibleListContainer;
                if (cont != null)
                {
                    cont.Set(each);
                }
            }

            _itemList.RepositionItems();
            _itemList.ScrollToItem(0, 1f);
            break;
        }
    }

    /// <summary>
    /// Fills the set icon slots and bonus texts. Items are keyed by category, and the first entry
    /// per category wins: class-specific set items are added first, then pattern 1 fills missing
    /// categories from the class-All items. Pattern 1 maps slots 0 to 7 onto categories 1 to 8, and
    /// any other pattern maps slots 0 to 3 onto categories 2 to 5. A category with no item leaves
    /// its slot empty, because Hashtable returns null for a missing key.
    /// </summary>
    public void SetItemSetting(uint pattern, uint setID)
    {
        // 정장의 종류를 설정하기 위한 Attach된 배경 설정
        // 정장은 8개 / 무기는 4개

        // 해당 슬롯에 대한 것
        Hashtable ht = new Hashtable();

        // 디테일 세트를 보기 위하여 한벌 가져옴       
        List<TorchItemDef.ItemData> itemList = JDItemTable.GetSetItemData(setID, (TorchItemDef.CharClass)JDGameData.GetSelCharClassType());
        foreach (TorchItemDef.ItemData itemData in itemList)
        {
            if(ht.ContainsKey(itemData.category) == false)
                ht.Add(itemData.category, itemData);
        }


        int totalpattern;
        if (pattern == 1)   // 8 Pattern
        {
            List<TorchItemDef.ItemData> singleItemList = JDItemTable.GetSetItemData(setID, TorchItemDef.CharClass.All);
            foreach (TorchItemDef.ItemData itemData in singleItemList)
            {
                if (ht.ContainsKey(itemData.category) == false)
                    ht.Add(itemData.category, itemData);
            }

            totalpattern = 8;
        }
        else
        {
            totalpattern = 4;
        }

        // 기존 데이터 초기화        
        for (int i = 0; i < 8; i++)
        {
            // All eight slots are cleared even for four-slot patterns, so a previous eight-piece
            // set leaves no stale items behind.
            _bgdAvailableItems[i].ItemData = null;
        }
              
        for (int i = 0; i < totalpattern; i++)
        {
            TorchItemDef.ItemData get = null;
            if (pattern == 1)
            {
                get = (TorchItemDef.ItemData)ht[(TorchItemDef.ItemCategory)(i + 1)];
            }
            else
            {
                get = (TorchItemDef.ItemData)ht[(TorchItemDef.ItemCategory)(i + 2)];
            }

            if (get != null)
            {
                _bgdAvailableItems[i].ItemData = get;
                InventoryController.CreateAndPlaceInvenIcon(_bgdAvailableItems[i]._iconPlaceholder, get, TorchItemDef.ItemIconType.IconType_ItemBibleSet);
                // Each found part is also put on the previewed character; the close callback in
                // ShowItemBible later re-equips all parts.
                JDGameData.ChangeParts(new obritia.Common.ItemInfo() { itemType = get.id }, false);                
            }
        }
        
        #region 세트 옵션
        // Set bonuses come from the current tab's record: three options, plus a fourth for pattern
        // 1.
        TableItemBible.Record record = ItemBibleTable.Instance.GetSetItem((int)currTab);
        List<uint> optionID = new List<uint>();
        List<uint> optionValue = new List<uint>();

        optionID.Add(record.set1_optionID);
        optionID.Add(record.set2_optionID);
        optionID.Add(record.set3_optionID);

        optionValue.Add(record.set1_optionValue);
        optionValue.Add(record.set2_optionValue);
        optionValue.Add(record.set3_optionValue);

        if(pattern == 1)
        {
            optionID.Add(record.set4_optionID);
            optionValue.Add(record.set4_optionValue);

            for (int i = 0; i < OPTION_TOTAL; i++)
            {
                string title;
                string desc;
                TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)optionID[i], (int)optionValue[i], out title, out desc);
                // Bonus thresholds step by two pieces out of eight; for example, i = 2 gives (2 +
                // 1) * 2 = 6 and the label [6/8].
                _setEffectName[i].Text = string.Format("[{0}/{1}] {2}", (i + 1) * 2, 8, title);
                _setEffect[i].Text = desc;
            }
        }
        else
        {
            for (int i = 0; i < 3; i++)
            {
                string title;
                string desc;
                TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)optionID[i], (int)optionValue[i], out title, out desc);
                // Four-piece sets use thresholds of 2, 3 and 4 out of 4, and the unused fourth
                // line is blanked.
                _setEffectName[i].Text = string.Format("[{0}/{1}] {2}", i + 2, 4, title);
                _setEffect[i].Text = desc;
            }
            _setEffectName[3].Text = string.Empty;
            _setEffect[3].Text = string.Empty;
        }
        #endregion
    }

    /// <summary>
    /// Removes every icon under the placeholder, iterating from the end so indices stay valid as
    /// children leave. Each child is detached before Destroy, which only takes effect at frame end,
    /// so the placeholder is empty at once and icons created in the same frame do not mix with the
    /// old ones.
    /// </summary>
    public static void ClearPrevIcon(Transform iconPlaceholder)
    {
        for (int i = iconPlaceholder.childCount - 1; i >= 0; --i)
        {
            Transform tr = iconPlaceholder.GetChild(i);
            tr.parent = null;
            Destroy(tr.gameObject);
        }
    }

    /// <summary>
    /// Rotates the previewed character by a fixed 5 degrees per drag event, whatever the drag
    /// distance. A rightward drag turns it by -5 degrees and any other non-zero drag by +5;
    /// zero-length drags are ignored.
    /// </summary>
    void OnDragCharRotate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
        case POINTER_INFO.INPUT_EVENT.DRAG:
        
            if (Mathf.Approximately(ptr.inputDelta.sqrMagnitude,0f))
                return;

            _modelPlaceholder.Rotate(_modelPlaceholder.up, (ptr.inputDelta.x > Mathf.Epsilon) ? -5f : 5f);
            break;
        }
    }

    void initializeAvatar()
    {
        PerClassInfo perClass = null;
        // Class types 1 to 5 select _perClassInfo entries 0 to 4; any other value selects none,
        // which leaves the scale and light activation untouched.
        switch (JDGameData.GetSelCharClassType())
        {
        case 1:
            perClass = _perClassInfo[0];
            break;
        case 2:
            perClass = _perClassInfo[1];
            break;
        case 3:
            perClass = _perClassInfo[2];
            break;
        case 4:
            perClass = _perClassInfo[3];
            break;
        case 5:
            perClass = _perClassInfo[4];
            break;
        }
        

        // In the boss raid menu every class light is set to intensity 1 before the selected one is
        // enabled.
        if (JDConfig.Instance.IsBossRaidMenu())
        {
            foreach (PerClassInfo info in _perClassInfo)
            {
                info.ClassLight.GetComponent<Light>().intensity = 1.0f;
            }
        }

        if (perClass != null)
        {            
            _modelPlaceholder.localScale = Vector3.one * perClass.ClassScale;
            foreach (PerClassInfo info in _perClassInfo)
            {
                if(info.ClassLight != perClass.ClassLight)
                    info.ClassLight.SetActive(false);
            }
          
            perClass.ClassLight.SetActive(true);
        }

        // Prepares the local character for the preview: its weapons are shown and its wing is
        // unloaded.
        TorchPCLocalController localController = ObjectManager.Instance.GetLocalPCController();
        if (localController != null)
        {
            localController.SetAvatarVisible(false, false);
            localController.ShowWeapons(true);            
            TorchCharacterCustomizer controller = localController.gameObject.GetComponent<TorchCharacterCustomizer>();
            if (controller != null)
            {
                controller.UnloadWing();                
            }
        }
    }
}
