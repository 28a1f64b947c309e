/*
 * Runs the combine (fusion) bottom menu. It takes a target item and a fusion recipe sent by the
 * server, which is either an item recipe or a rune recipe. It lists inventory items that can be
 * spent as materials, adds up the percent that the checked ones contribute, and sends the fusion
 * request once the conditions are met. The static ShowCombine pushes the menu and calls setInfo,
 * which stores the recipe, rebuilds the filtered list and refreshes the panels. Each click runs
 * refreshButtons, which recomputes the percent, the warning flags and the button states. The
 * combine buttons pass through confirmation dialogs before the processCombine coroutine applies
 * the server's answer to the local game data.
 */
using obritia.Common;
using obritia.Game;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Overrides Show for menu entry and exit. Update drives the gauge tween, and two coroutines slide
/// the bottom panels in and out.
/// </summary>
public class CombineController : BottomMenuController
{
    /// <summary>
    /// Gem cost of the recipe materials the player lacks. RecalMaterialPrice and
    /// OnButtonCombineInstant rebuild it, and processCombine resets it to 0 after every item fusion
    /// answer.
    /// </summary>
    public int instant_price_by_material = 0;
    /// <summary>
    /// Length in seconds of the gauge tween. Update does nothing once _enchantAnimCurrTime reaches
    /// this value.
    /// </summary>
    private const float _enchantAnimDuration = 1f;
    /// <summary>
    /// Instant-combine dialog. Its rows are child objects named Mat1, Mat2 and so on, found by name
    /// and filled in order by the SetCombineInstant* methods.
    /// </summary>
    public DialogBackgroundHelper _combineInstantMaterialContent;

    /// <summary>
    /// showCombine measures the usable width from the two anchors. The show and hide coroutines
    /// measure the slide distance from them.
    /// </summary>
    public EZScreenPlacement _anchorLeft;
    public EZScreenPlacement _anchorRight;
    /// <summary>
    /// Panels whose local x the show and hide animations move. initAnimation puts both back at x =
    /// 0.
    /// </summary>
    public GameObject _bottomLeftPanel;
    public GameObject _bottomRightPanel;

    /// <summary>
    /// One item panel layout. It is used twice: _fromItem shows the current item and _toItem shows
    /// the fusion result.
    /// </summary>
    [System.Serializable]
    public class CombineItem
    {
        public SpriteText ItemName;
        public AutoSimpleSprite GradeBackground;
        public Transform IconPlaceholder;
        /// <summary>
        /// Indexed by the item grade cast to int, so it needs one entry per grade value. Clear
        /// leaves only entry 0 lit.
        /// </summary>
        public GameObject[] GradeFrame;

        public SpriteText ItemLevel;
        public SpriteText ItemEnchant;
        public AutoSimpleSprite EnchantIcon;

        public SpriteText ValueTitle;
        public SpriteText ValueText;

        /// <summary>
        /// Optional on a panel. Every use checks it for null, and only ShowTo ever makes it
        /// visible.
        /// </summary>
        public SpriteText DiffText;

        /// <summary>
        /// Filled in the order of the item's options. Options beyond the slot count get no icon.
        /// </summary>
        public AutoSimpleSprite[] StoneSlots;
        public GameObject SetIcon;

        public SpriteText AdditionalDesc;

        /// <summary>
        /// Hides every part of the panel and resets the grade frame and background tile to index 0.
        /// It is used when an item type is missing from the item table and when no recipe is set.
        /// </summary>
        public void Clear()
        {
            ItemName.gameObject.SetActive(false);
            foreach (GameObject go in GradeFrame)
                go.SetActive(false);
            GradeFrame[0].SetActive(true);
            GradeBackground.TileIndex = 0;
            InventoryController.ClearPrevIcon(IconPlaceholder);
            ItemLevel.gameObject.SetActive(false);
            ItemEnchant.gameObject.SetActive(false);
            EnchantIcon.gameObject.SetActive(false);
            ValueTitle.gameObject.SetActive(false);
            ValueText.gameObject.SetActive(false);
            if (DiffText != null)
                DiffText.gameObject.SetActive(false);
            foreach (AutoSimpleSprite stone in StoneSlots)
                stone.gameObject.SetActive(false);
            SetIcon.SetActive(false);

            if(AdditionalDesc != null)
                AdditionalDesc.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the current item. showCommon draws the shared parts (icon, level, enchant, value,
        /// stones), and this method then sets the name and the single grade frame. An unknown item
        /// type clears the panel instead.
        /// </summary>
        public void ShowFrom(ItemInfo info)
        {
            TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
            if (itemData == null)
            {
                Clear();
                return;
            }

            showCommon(info, itemData);

            // The third argument is true only for non-rune items.
            ItemName.Text = TorchColorTag.PrefixedColoredItemName(itemData, info, !itemData.IsRune());

            if (itemData.IsRune())
            {
                ValueTitle.gameObject.SetActive(false);
            }
            else
            {
                string title, value;

                itemData.GetDisplayTitleString(info, out title, out value);
                // Evolvable accessories at LEGEND grade or below hide both value rows. showCommon
                // uses the same test, so the two stay consistent.
                if(itemData.IsEvolveAbleAccessory() && itemData.grade <= TorchItemDef.ItemData.Grade.LEGEND)
                {
                    ValueTitle.gameObject.SetActive(false);
                    ValueText.gameObject.SetActive(false);
                }
                else
                {
                    ValueTitle.gameObject.SetActive(true);   
                }
                ValueTitle.Text = title;
            }

            // showCommon has just switched every frame off, so exactly one frame ends up lit. The
            // grade number must be a valid index into GradeFrame.
            GradeFrame[ (int)itemData.grade].SetActive(true);
            GradeBackground.TileIndex = (int)itemData.grade;

            if (DiffText != null)
                DiffText.gameObject.SetActive(false);
            if (AdditionalDesc != null)
                AdditionalDesc.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the predicted fusion result. Layout, level and value come from toInfo, while the
        /// name and grade come from the source item one grade up. DiffText compares the source
        /// value with the result value, and addDesc lists any extra options.
        /// </summary>
        public void ShowTo(ItemInfo fromInfo, ItemInfo toInfo, string addDesc)
        {
            TorchItemDef.ItemData fromData = PridaRix.JDItemTable.GetItemData(fromInfo.itemType);
            TorchItemDef.ItemData toData = PridaRix.JDItemTable.GetItemData(toInfo.itemType);
            if (fromData == null || toData == null)
            {
                Clear();
                return;
            }

            // Passes the source category as sub_category so the title string is built for that
            // category. The returned display value, which is 0 for runes, is compared with the
            // source value further down.
            float value = showCommon(toInfo, toData, fromData.category);

            // The next grade value above the source. For example, a source grade cast to 2 gives
            // grade 3, and that index must exist in GradeFrame.
            TorchItemDef.ItemData.Grade grade = (TorchItemDef.ItemData.Grade)((int)fromData.grade + 1);

            if (fromData.IsRune())
            {
                ItemName.Text = TorchColorTag.ColoredItemName(grade,
                    TorchColorTag.PrefixedItemName(fromData, fromInfo),
                    fromInfo.status,
                    fromInfo.stackCount,
                    fromData.IsGemGoldBP());

                ValueTitle.gameObject.SetActive(false);
            }
            else
            {
                ItemName.Text = TorchColorTag.ColoredItemCategory(grade, fromData.category);

                ValueTitle.gameObject.SetActive(true);
                string title, value2;
                toData.GetDisplayTitleString(toInfo, out title, out value2, true, fromData.category);
                ValueTitle.Text = title;
            }

            GradeFrame[(int)grade].SetActive(true);
            GradeBackground.TileIndex = (int)grade;

            // The difference is hidden when the two values are equal. Otherwise a falling value is
            // shown in red and a rising one in green. For example, a source value of 120 and a
            // result of 150 shows a green 30.
            if (DiffText != null)
            {
                if(fromInfo != null)
                {
                    float from_base_value = fromData.GetDisplayValue(fromInfo, false);
                    if (from_base_value == value)
                    {
                        DiffText.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (from_base_value > value)
                        {
                            // The {0:0} format rounds the difference to a whole number for display.
                            DiffText.Text = string.Format("[#FF0000]ⓓ{0:0}[#]", from_base_value - value);
                        }
                        else
                        {
                            DiffText.Text = string.Format("[#00FF00]ⓤ{0:0}[#]", value - from_base_value);
                        }
                        DiffText.gameObject.SetActive(true);
                        // Places DiffText directly to the right of ValueText with no gap.
                        UIUtility.PositionObject(ValueText.gameObject, UIUtility.PositionDir.DIR_RIGHT, DiffText.gameObject, 0f);
                    }
                }
                else
                {
                    DiffText.gameObject.SetActive(false);
                }
            }

            if (AdditionalDesc != null)
            {
                // A null addDesc hides the line. refreshCombine passes null for runes and when the
                // recipe adds no options.
                if (addDesc != null)
                {
                    AdditionalDesc.gameObject.SetActive(true);
                    AdditionalDesc.Text = addDesc;
                }
                else
                {
                    AdditionalDesc.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shared drawing for ShowFrom and ShowTo. It returns the item's numeric display value so
        /// that ShowTo can compute the difference. Runes hide the level, enchant, value and stone
        /// rows and return 0 early. sub_category defaults to None.
        /// </summary>
        private float showCommon(ItemInfo itemInfo, TorchItemDef.ItemData itemData, TorchItemDef.ItemCategory sub_category = TorchItemDef.ItemCategory.None)
        {
            // Counts the stone slots filled so far. After the option loop it marks where hiding
            // starts.
            int currStone = 0;

            ItemName.gameObject.SetActive(true);

            // All frames are turned off here so that the caller can light exactly one.
            foreach (GameObject go in GradeFrame)
                go.SetActive(false);

            InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);

            SetIcon.gameObject.SetActive(true);
            // The set icon is visible only when setId is not 0.
            SetIcon.SetActive(itemData.setId != 0);
            
            if (itemData.IsRune())
            {
                ItemLevel.gameObject.SetActive(false);
                ItemEnchant.gameObject.SetActive(false);
                EnchantIcon.gameObject.SetActive(false);
                ValueText.gameObject.SetActive(false);
                foreach (AutoSimpleSprite stone in StoneSlots)
                    stone.gameObject.SetActive(false);
                return 0;
            }

            ItemLevel.gameObject.SetActive(true);
            ItemLevel.Text = itemInfo.itemLevel.ToString();

            ItemEnchant.gameObject.SetActive(true);
            ItemEnchant.Text = string.Format("{0}/{1}", itemInfo.enchantLevel, itemInfo.maxEnchantLevel);

            // Tile 1 marks an item that can evolve and tile 0 one that cannot.
            EnchantIcon.TileIndex = itemData.IsEvolvable(itemInfo) ? 1 : 0;
            EnchantIcon.gameObject.SetActive(true);

            // Computed before the branch below, so the value is returned even when the value rows
            // are hidden.
            float value = itemData.GetDisplayValue(itemInfo, false);

            string title, valueStr;
            if(itemData.IsEvolveAbleAccessory() && itemData.grade <= TorchItemDef.ItemData.Grade.LEGEND)
            {
                title = "";
                valueStr = "";
                ValueText.gameObject.SetActive(false);
                ValueTitle.gameObject.SetActive(false);
            }
            else
            {
                itemData.GetDisplayTitleString(itemInfo, out title, out valueStr, true, sub_category);
                ValueText.gameObject.SetActive(true);
                ValueTitle.gameObject.SetActive(true);
            }
            
            ValueText.Text = valueStr;

            // An empty socket option shows the blank icon. An option holding a jewel shows the
            // icon for the jewel's category, but a category that maps to blank is dropped (-1).
            // Options with neither keep -1 and take no slot.
            foreach (obritia.Common.ItemOption option in itemInfo.options)
            {
                int stoneIndex = -1;

                if (option.index == (uint)TorchItemDef.ItemData.OptionName.JEWEL_SOCKET)
                {
                    stoneIndex = (int)UIConst.Menu.JewelIcon.ICON_BLANK;
                }
                else if (option.jewelItemType != 0)
                {
                    TorchItemDef.ItemData jewelData = PridaRix.JDItemTable.GetItemData(option.jewelItemType);

                    stoneIndex = (int)UIConst.Menu.GetJewelCategoryToIcon(jewelData.category);
                    if (stoneIndex == (int)UIConst.Menu.JewelIcon.ICON_BLANK)
                        stoneIndex = -1;
                }

                // Slots fill left to right. Once all StoneSlots are used, further stones are not
                // shown.
                if (stoneIndex >= 0 && currStone < StoneSlots.Length)
                {
                    AutoSimpleSprite stone = StoneSlots[currStone++];
                    stone.TileIndex = stoneIndex;
                    stone.gameObject.SetActive(true);
                }
            }

            // Hides the slots that were not used. For example, with 3 slots and 2 stones, only
            // slot index 2 is hidden.
            for (; currStone < StoneSlots.Length; currStone++)
                StoneSlots[currStone].gameObject.SetActive(false);

            return value;
        }
    }

    public CombineItem _fromItem;
    /// <summary>
    /// Cut to a fraction of its width by Update, from _enchantAnimCurrVal / 100.
    /// </summary>
    public SpriteRoot _combineGauge;
    public SpriteText _combineGaugeText;
    public Transform _matIconPlaceholder;
    public SpriteText _matCountText;
    /// <summary>
    /// Shows held/needed for the first required item. The held number is capped at the needed count
    /// when the player has enough.
    /// </summary>
    public SpriteText _matRecipeCountText;
    /// <summary>
    /// Visible only while the checked materials add up to 100% or more.
    /// </summary>
    public GameObject _matArrow;
    public CombineItem _toItem;

    public TileButtonHandler _combineGoldButton;
    public SpriteText _combineGoldPriceText;
    public TileButtonHandler _infoButton;

    public GameObject _invenItemPrefab;
    public UIScrollList _invenList;
    public Transform _invenBackground;

    public TileButtonHandler _sortLevelButton;
    public AutoSimpleSprite _sortLevelIcon;

    public SpriteText _infoDescText;

    /// <summary>
    /// Confirmation shown when a checked material has a higher item level than the target. While
    /// its DB is not null the dialog is open, and both combine buttons do nothing.
    /// </summary>
    public DialogBackgroundHelper _GSConfirmDialog;

    /// <summary>
    /// Last clicked inventory panel. The info button is enabled only while it is set.
    /// </summary>
    private InvenItemListItemContainer.InvenItemInfo _selectedIP;
    /// <summary>
    /// After setInfo, at most one of these two recipes is non-null, and that one picks the item
    /// path or the rune path everywhere below.
    /// </summary>
    private FusionItemInfoAns _combineItemInfo;
    private FusionRuneInfoAns _combineRuneInfo;
    private ItemInfo _itemInfo;
    private TorchItemDef.ItemData _itemData;
    /// <summary>
    /// Containers removed from the list are kept here and reused by reloadInvenImpl instead of
    /// being created again.
    /// </summary>
    private Stack<InvenItemListItemContainer> _invenItemPool = new Stack<InvenItemListItemContainer>();

    /// <summary>
    /// True when the held count of the first required item reaches its stack count. It is false
    /// when the recipe lists no required items.
    /// </summary>
    private bool _combineMaterialSufficient;

    private float _enchantAnimStartVal;
    private float _enchantAnimCurrVal;
    private float _enchantAnimEndVal;
    /// <summary>
    /// Starts above _enchantAnimDuration, so Update stays idle until triggerCombineAnim first
    /// resets it.
    /// </summary>
    private float _enchantAnimCurrTime = 1.1f;

    private SortInvenType _sortType;
    /// <summary>
    /// Eligible materials in display order. Each entry points to the panel that shows it, and
    /// refreshButtons reads the Checked flags through those panels.
    /// </summary>
    private List<ModifyController.InvenItemForSort> _sortedInven = new List<ModifyController.InvenItemForSort>();
    /// <summary>
    /// Sum of the percent contributions of the checked materials, rebuilt by refreshButtons. It can
    /// go above 100.
    /// </summary>
    private uint _totalPercent;
    /// <summary>
    /// Lookup from item iid to list entry. Only items with an iid above 0 are added.
    /// </summary>
    private Dictionary<ulong, ModifyController.InvenItemForSort> _mappedInven = new Dictionary<ulong, ModifyController.InvenItemForSort>();
    /// <summary>
    /// Iids of the checked materials, sent to the server in processCombine.
    /// </summary>
    private List<ulong> _combineMaterials = new List<ulong>();
    private uint _needPieceFactor = 1; // 결합에 필요한 재료수
    /// <summary>
    /// Set by refreshButtons when a checked material has a higher item level than the target. It
    /// triggers _GSConfirmDialog.
    /// </summary>
    private bool _combineMaterialsWithHigherGS;
    /// <summary>
    /// Set when the target or any checked material holds a jewel. It triggers the warning in
    /// checkJewelAndCombine.
    /// </summary>
    private bool _combineMaterialsWithJewels;
    /// <summary>
    /// Used as a set of the rune iids the selected character has equipped. setInfo fills it for
    /// runes, and invenFilterRune uses it to exclude those runes.
    /// </summary>
    private Dictionary<ulong, bool> _iidToRuneEquipped = new Dictionary<ulong, bool>();
    /// <summary>
    /// True while a fusion request is waiting for an answer. OnButtonCombineGold and
    /// OnButtonCombineInstant return early while it is set.
    /// </summary>
    private bool _inTransaction;

    //--------------------------------------------------------------------------------

    public DialogBackgroundHelper _ancientContent;
    public TileButtonHandler _ancientButton;
    public SpriteText _ancientBody;
    /// <summary>
    /// Runs only when the string table exists. It disables the ancient button, sets its label and
    /// builds the ancient description text.
    /// </summary>
    private void Awake()
    {
        TorchStringTable st = TorchStringTable.Instance;
        if (st != null)
        {
            UIUtility.SetButtonEnabled(_ancientButton, false);
            _ancientButton.Text = st.GetString("combine_ancientequipment_button");

            ExtractionString();
        }
    }

    /// <summary>
    /// Joins numbered string entries into one body text. Indices 0 to 9 use a zero-padded key (_00
    /// to _09) and later ones use the plain number (_10, _11). It stops at the first missing key,
    /// skips empty strings and ends each entry with a newline. For example, if _00 and _01 exist
    /// but _02 does not, the body has two lines.
    /// </summary>
    private void ExtractionString()
    {
        TorchStringTable st = TorchStringTable.Instance;

        if (st != null)
        {
            string desc = string.Empty;

            for (int i = 0; i >= 0; i++)
            {
                if (i < 10)
                {
                    if (!st.ContainsKey("combine_ancientequipment_info_0" + i.ToString()))
                        break;

                    string tempDesc = st.GetString("combine_ancientequipment_info_0" + i.ToString());

                    if (tempDesc != string.Empty)
                    {
                        desc += (tempDesc + "\n");
                    }
                }
                else if (i >= 10)
                {
                    if (!st.ContainsKey("combine_ancientequipment_info_" + i.ToString()))
                        break;
                    string tempDesc = st.GetString("combine_ancientequipment_info_" + i.ToString());

                    if (tempDesc != string.Empty)
                    {
                        desc += (tempDesc + "\n");
                    }
                }
            }

            _ancientBody.Text = desc;
        }
    }

    //--------------------------------------------------------------------------------

    public override void Show(bool show, bool withAnim)
    {
        // Opening resets the percent, closes any open higher-level confirmation, lays out the
        // widths and then fills the panels. showCombine runs first so that text widths are set
        // before the text is filled in.
        if (show)
        {
            gameObject.SetActive(true);
            _totalPercent = 0;

            if (_GSConfirmDialog.DB != null)
                _GSConfirmDialog.Hide();

            showCombine();
            refreshCombine();

            if (withAnim)
                StartCoroutine(processShowAnimation());
            else
            {
                // Without animation, the panels go straight to their final x and the local
                // character is placed at once, matching the end of processShowAnimation.
                initAnimation();
                SceneManager.PlaceLocalPCForUI(null, false);
            }
        }
        else
        {
            // Closing clears the inventory selection before the hide animation or the immediate
            // deactivation.
            clearInvenSelected();
            if (withAnim)
                StartCoroutine(processHideAnimation());
            else
                gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Restarts the gauge tween from the value shown now, so a tween already running carries on
    /// smoothly toward the new target.
    /// </summary>
    private void triggerCombineAnim(uint endPct)
    {
        _enchantAnimCurrTime = 0;

        _enchantAnimStartVal = _enchantAnimCurrVal;
        _enchantAnimEndVal = endPct;
    }

    /// <summary>
    /// Advances the gauge tween each frame with QuarticOut easing. On the frame that reaches the
    /// duration it sets the exact end value, so the gauge always ends on the target. For example, a
    /// tween from 0 to 100 ends showing "100%" after one second.
    /// </summary>
    private void Update()
    {
        if (_enchantAnimCurrTime < _enchantAnimDuration)
        {
            EZAnimation.Interpolator interp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuarticOut);

            _enchantAnimCurrTime += Time.deltaTime;
            if (_enchantAnimCurrTime < _enchantAnimDuration)
                _enchantAnimCurrVal = interp(_enchantAnimCurrTime, _enchantAnimStartVal,
                _enchantAnimEndVal - _enchantAnimStartVal, _enchantAnimDuration);
            else
                _enchantAnimCurrVal = _enchantAnimEndVal;

            _combineGaugeText.Text = string.Format("{0:0}%", _enchantAnimCurrVal);
            // Takes a fraction from 0 to 1. For example, 50% cuts the gauge to half its width.
            _combineGauge.TruncateRight(_enchantAnimCurrVal / 100f);
        }
    }

    /// <summary>
    /// Entry point for item fusion. It loads the target and its table data by iid and stores the
    /// recipe and its piece factor. It shows the description and the instant button, then rebuilds
    /// the list with the combine filter. The fields must be set before reloadInvenForCombine
    /// because the filter and the panels read them.
    /// </summary>
    private void setInfo(ulong iid, FusionItemInfoAns combineInfo)
    {
        _itemInfo = PridaRix.JDGameData.GetSelCharItem(iid);
        _itemData = PridaRix.JDItemTable.GetItemData(_itemInfo.itemType);

        _combineItemInfo = combineInfo;
        _combineRuneInfo = null;
        _needPieceFactor = combineInfo.needPieceFactor;
        _infoDescText.gameObject.SetActive(true);
        Transform instantTf = UnityExpand.FindChildWithHided(transform, "BottomInstantCombineButton");
        instantTf.gameObject.SetActive(true);
        reloadInvenForCombine();
        refreshCombine();
    }

    /// <summary>
    /// Entry point for rune fusion. It hides the description and the instant button, and fills the
    /// equipped rune set before the list is rebuilt so that invenFilterRune can exclude equipped
    /// runes.
    /// </summary>
    private void setInfo(ulong iid, FusionRuneInfoAns combineInfo)
    {
        _itemInfo = PridaRix.JDGameData.GetSelCharItem(iid);
        _itemData = PridaRix.JDItemTable.GetItemData(_itemInfo.itemType);

        _combineItemInfo = null;
        _combineRuneInfo = combineInfo;
        _needPieceFactor = combineInfo.needPieceFactor;

        _infoDescText.gameObject.SetActive(false);
        UnityExpand.FindChildWithHided(transform, "BottomInstantCombineButton").gameObject.SetActive(false);

        _iidToRuneEquipped.Clear();
        // Only rune slots with an iid above 0 are recorded. Empty slots are skipped.
        foreach (RuneInfo info in PridaRix.JDGameData.GetSelectedCharData().runes)
            if (info.runeIid > 0)
                _iidToRuneEquipped.Add(info.runeIid, true);

        reloadInvenForRune();
        refreshCombine();
    }

    /// <summary>
    /// Redraws the upper panels for whichever recipe is set. It fills the source panel, the first
    /// material's icon and count, the result panel and the gold price. With no recipe it clears
    /// everything. It always ends by labelling the instant button and running refreshButtons.
    /// </summary>
    private void refreshCombine()
    {
        if (_combineItemInfo != null)
        {
            _fromItem.ShowFrom(_itemInfo);

            _combineGauge.gameObject.SetActive(true);

            // Only the first required item is shown, and only it decides whether materials are
            // sufficient.
            if (_combineItemInfo.reqItemInfos.Count > 0)
            {
                ItemInfo req = _combineItemInfo.reqItemInfos[0];
                TorchItemDef.ItemData reqData = PridaRix.JDItemTable.GetItemData(req.itemType);
                int reqItemCount = PridaRix.JDGameData.GetItemCount(req.itemType);

                _matIconPlaceholder.gameObject.SetActive(true);
                InventoryController.CreateAndPlaceInvenIcon(_matIconPlaceholder, reqData, TorchItemDef.ItemIconType.IconType_Inven);
                _matCountText.gameObject.SetActive(true);
                _matCountText.Text = reqItemCount.ToString();
                // For example, holding 3 of 5 makes this false and shows a red "3/5". Holding 7
                // shows a gray "5/5".
                _combineMaterialSufficient = (reqItemCount >= req.stackCount);

                _matRecipeCountText.gameObject.SetActive(true);
                _matRecipeCountText.SetColor(_combineMaterialSufficient ? Color.gray : Color.red);
                _matRecipeCountText.Text = string.Format("{0}/{1}",
                    _combineMaterialSufficient ? req.stackCount : (uint)reqItemCount,
                    req.stackCount);
            }
            else
            {
                InventoryController.ClearPrevIcon(_matIconPlaceholder);
                _combineMaterialSufficient = false;
                _matCountText.gameObject.SetActive(false);
                _matRecipeCountText.gameObject.SetActive(false);
            }

            // Builds one line per extra option kind. For example, a gold count of 1 and a normal
            // count of 2 give two lines, the inherent option with +1 and the base option with +2.
            bool additionalGoldOption = (_combineItemInfo.addGoldOptionCount != 0);
            bool additionalNormalOption = (_combineItemInfo.addNormalOptionCount != 0);
            string addDesc = null;
            if (additionalGoldOption || additionalNormalOption)
            {
                TorchStringTable st = TorchStringTable.Instance;
                StringBuilder sb = new StringBuilder();

                if (additionalGoldOption)
                {
                    sb.AppendFormat("{0} +{1}", st.GetString("combine_inherent_option"), _combineItemInfo.addGoldOptionCount);
                    if (additionalNormalOption)
                        sb.AppendLine();
                }

                if (additionalNormalOption)
                {
                    sb.AppendFormat("{0} +{1}", st.GetString("combine_base_option"), _combineItemInfo.addNormalOptionCount);
                }

                addDesc = sb.ToString();
            }

            _toItem.ShowTo(_itemInfo, _combineItemInfo.itemInfo, addDesc);

            // While a price is shown, the label gets a second, blank line. The no-recipe branch
            // sets the label without it.
            _combineGoldButton.Text = TorchStringTable.Instance.GetString("inven_combine") + "\n ";
            _combineGoldPriceText.gameObject.SetActive(true);
            UIUtility.SetTextWithIconOnLeft(_combineGoldPriceText, _combineItemInfo.needGold.ToString());


            // Only the item path updates the gem price. setInfo already hides the instant button
            // for runes.
            RefreshInstantCombineButtonGem();
        }
        else if (_combineRuneInfo != null)
        {
            _fromItem.ShowFrom(_itemInfo);

            _combineGauge.gameObject.SetActive(true);

            if (_combineRuneInfo.reqItemInfos.Count > 0)
            {
                ItemInfo req = _combineRuneInfo.reqItemInfos[0];
                TorchItemDef.ItemData reqData = PridaRix.JDItemTable.GetItemData(req.itemType);
                int reqItemCount = PridaRix.JDGameData.GetItemCount(req.itemType);

                InventoryController.CreateAndPlaceInvenIcon(_matIconPlaceholder, reqData, TorchItemDef.ItemIconType.IconType_Inven);
                _matCountText.gameObject.SetActive(true);
                _matCountText.Text = reqItemCount.ToString();
                _combineMaterialSufficient = (reqItemCount >= req.stackCount);

                _matRecipeCountText.gameObject.SetActive(true);
                _matRecipeCountText.SetColor(_combineMaterialSufficient ? Color.gray : Color.red);
                _matRecipeCountText.Text = string.Format("{0}/{1}",
                    _combineMaterialSufficient ? req.stackCount : (uint)reqItemCount,
                    req.stackCount);
            }
            else
            {
                InventoryController.ClearPrevIcon(_matIconPlaceholder);
                _combineMaterialSufficient = false;
                _matCountText.gameObject.SetActive(false);
                _matRecipeCountText.gameObject.SetActive(false);
            }

            _toItem.ShowTo(_itemInfo, _combineRuneInfo.itemInfo, null);

            _combineGoldButton.Text = TorchStringTable.Instance.GetString("inven_combine") + "\n ";
            _combineGoldPriceText.gameObject.SetActive(true);
            UIUtility.SetTextWithIconOnLeft(_combineGoldPriceText, _combineRuneInfo.needGold.ToString());
        }
        else
        {
            // With no recipe, both panels are cleared, the gauge is hidden and materials count as
            // insufficient.
            _fromItem.Clear();
            _combineGauge.gameObject.SetActive(false);
            _combineMaterialSufficient = false;
            InventoryController.ClearPrevIcon(_matIconPlaceholder);
            _matCountText.gameObject.SetActive(false);
            _matRecipeCountText.gameObject.SetActive(false);
            _toItem.Clear();

            _combineGoldButton.Text = TorchStringTable.Instance.GetString("inven_combine");
            _combineGoldPriceText.gameObject.SetActive(false);
        }
        // FindChildWithHided finds the instant button by name even while it is hidden.
        Transform instantTf = UnityExpand.FindChildWithHided(this.transform, "BottomInstantCombineButton");

        instantTf.GetComponentInCache<TileButtonHandler>(true).Text = TorchStringTable.Instance.GetString("modify_dialog_fusion_instant_button");

        refreshButtons();
    }

    /// <summary>
    /// Writes the instant gem price into the button's GemValue child and enables the button only
    /// when the price is not 0. Because &amp;&amp; binds before ||, the button is hidden when there
    /// is no item recipe, or when the target is a Seal or an evolvable accessory.
    /// </summary>
    private void RefreshInstantCombineButtonGem()
    {
        Transform t = UnityExpand.FindChildWithHided(transform, "BottomInstantCombineButton");

        Transform tGem = UnityExpand.FindChildWithHided(t, "GemValue");

        tGem.GetComponentInCache<SpriteText>(true).Text = GetInstantCombineGemPrice().ToString();

        if (GetInstantCombineGemPrice() == 0)
            UIUtility.SetButtonEnabled(t.GetComponentInCache<TileButtonHandler>(true), false);
        else
            UIUtility.SetButtonEnabled(t.GetComponentInCache<TileButtonHandler>(true), true);

        if (t != null && _itemData != null && (_itemData.category == TorchItemDef.ItemCategory.Seal || _itemData.IsEvolveAbleAccessory())
            || _combineItemInfo == null)
        {
            t.gameObject.SetActive(false);
        }
        else
        {
            t.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Places the anchors, then takes the screen-space distance between them as the available
    /// width. The inventory list gets that width minus 320 and 64. For example, a distance of 1280
    /// gives a list width of 896, a background x of -910, a list x of -448 and a description
    /// maxWidth of 628. Reassigning the same text applies the new maxWidth to it.
    /// </summary>
    private void showCombine()
    {
        _anchorLeft.PositionOnScreenRecursively();
        _anchorRight.PositionOnScreenRecursively();

        float leftX = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
        float rightX = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
        float fromT = rightX - leftX;

        float invenSize = fromT - 320f - 64f;
        Vector2 rect = _invenList.viewableArea;
        Vector3 pos = _invenBackground.localPosition;
        pos.x = 370f - fromT;
        _invenBackground.localPosition = pos;
        pos = _invenList.transform.localPosition;
        rect.x = invenSize;
        _invenList.viewableArea = rect;
        pos.x = (-invenSize) / 2f;
        _invenList.transform.localPosition = pos;
        _invenList.UpdateCamera();
        _infoDescText.maxWidth = (invenSize - 268f);
        _infoDescText.Text = _infoDescText.Text;
    }

    /// <summary>
    /// When the click moves to another container, the old container's selection is cleared.
    /// Checking a new item is refused once the total is 100% or more, but unchecking is always
    /// allowed. Each toggle recomputes everything through refreshButtons.
    /// </summary>
    private void onInvenClick(InvenItemListItemContainer container, InvenItemListItemContainer.InvenItemInfo clicked)
    {
        if (clicked != _selectedIP)
        {
            if (_selectedIP != null && _selectedIP.Parent != container)
                _selectedIP.Parent.ClearSelect();
            _selectedIP = clicked;
        }

        if (!_selectedIP.Checked && _totalPercent >= 100) // 100%이상은 선택 불가
            return;

        _selectedIP.Checked = !_selectedIP.Checked;
        refreshButtons();

        _invenList.ScrollToItem(container, 0.5f);
    }

    /// <summary>
    /// Recomputes every derived value from the Checked flags, so a toggle never needs an
    /// incremental update. It rebuilds the material iid list, the percent total, the higher-level
    /// flag and the jewel flag, then sets the buttons, the arrow, the gauge target and the instant
    /// price.
    /// </summary>
    private void refreshButtons()
    {
        bool enable = (_selectedIP != null);
        UIUtility.SetButtonEnabled(_infoButton, enable);

        _combineMaterials.Clear();
        _combineMaterialsWithHigherGS = false;
        _combineMaterialsWithJewels = false;
        _totalPercent = 0;
        foreach (ItemOption opt in _itemInfo.options)
        {
            if (opt.jewelItemType > 0)
            {
                _combineMaterialsWithJewels = true;
                break;
            }
        }

        foreach (ModifyController.InvenItemForSort item in _sortedInven)
        {
            InvenItemListItemContainer.InvenItemInfo iip = item.panel;
            if (iip.Checked)
            {
                TorchItemDef.ItemData itemData = iip.ItemData;
                ItemInfo itemInfo = iip.ItemInfo;

                // Each material is worth 1/_needPieceFactor, halved if it is one level below the
                // target and quartered if two below. For example, with a factor of 2, a material
                // one level lower gives 0.25, which adds 25.
                float percent = 1f / _needPieceFactor;

                if (itemInfo.itemLevel == _itemInfo.itemLevel - 1)
                {
                    percent /= 2;
                }
                else if (itemInfo.itemLevel == _itemInfo.itemLevel - 2)
                {
                    percent /= 4;
                }
                else if(itemInfo.itemLevel > _itemInfo.itemLevel)
                {
                    _combineMaterialsWithHigherGS = true;
                }

                _combineMaterials.Add(itemInfo.iid);
                // Rounds each contribution up. For example, with a factor of 3 an equal-level item
                // gives ceil(33.33) = 34, so three of them total 102. The gauge tween target is
                // capped at 100.
                _totalPercent += (uint)Mathf.Ceil(percent * 100f);

                if (!_combineMaterialsWithJewels)
                {
                    foreach (ItemOption opt in itemInfo.options)
                    {
                        if (opt.jewelItemType > 0)
                        {
                            _combineMaterialsWithJewels = true;
                            break;
                        }
                    }
                }
            }
        }


        // The gold combine needs at least 100% and enough of the first required item.
        UIUtility.SetButtonEnabled(_combineGoldButton, _totalPercent >= 100u && _combineMaterialSufficient);
        _matArrow.SetActive(_totalPercent >= 100u);
        triggerCombineAnim((uint)Mathf.Min(_totalPercent, 100));

        RefreshInstantCombineButtonGem();
    }

    private void clearInvenSelected()
    {
        if (_selectedIP != null)
        {
            _selectedIP.Parent.ClearSelect();
            _selectedIP = null;
        }
    }

    /// <summary>
    /// Re-sorts without creating new panels. It saves each entry's icon keyed by its ItemInfo and
    /// the panels in their current order, clears the panels and sorts the entries. It then gives
    /// the i-th panel to the i-th sorted entry, reusing that entry's old icon.
    /// </summary>
    private void refreshSortedInven(SortInvenType sortType)
    {
        Dictionary<ItemInfo, Transform> itemToIcon = new Dictionary<ItemInfo, Transform>();
        List<InvenItemListItemContainer.InvenItemInfo> panels = new List<InvenItemListItemContainer.InvenItemInfo>();

        foreach (ModifyController.InvenItemForSort item in _sortedInven)
        {
            itemToIcon.Add(item.itemInfo, item.panel.Icon);
            panels.Add(item.panel);
            item.panel.Clear(false);
        }

        clearInvenSelected();
        _sortInvenWithType(sortType);

        for (int i = 0; i < _sortedInven.Count; i++)
        {
            ModifyController.InvenItemForSort item = _sortedInven[i];
            InvenItemListItemContainer.InvenItemInfo panel = panels[i];
            panel.Show(item.itemInfo, item.itemData, itemToIcon[item.itemInfo]);
            panel.ShowMagic(_needPieceFactor, _itemInfo.itemLevel);
            item.panel = panel;
        }
    }
    /// <summary>
    /// Orders by category ascending, then grade descending, then id descending. For example, two
    /// same-category items of grades 3 and 1 put grade 3 first.
    /// </summary>
    private static int sortInvenAll(ModifyController.InvenItemForSort lhs, ModifyController.InvenItemForSort rhs)
    {
        int lhsCategory = (int)lhs.itemData.category;
        int rhsCategory = (int)rhs.itemData.category;
        if (lhsCategory != rhsCategory)
            return lhsCategory - rhsCategory;

        if (lhs.itemData.grade != rhs.itemData.grade)
            return rhs.itemData.grade - lhs.itemData.grade;

        return (int)(rhs.itemData.id - lhs.itemData.id);
    }
    /// <summary>
    /// Highest item level first; equal levels fall back to sortInvenAll.
    /// </summary>
    private static int sortLevelDesc(ModifyController.InvenItemForSort lhs, ModifyController.InvenItemForSort rhs)
    {
        if (lhs.itemInfo.itemLevel != rhs.itemInfo.itemLevel)
            return (int)(rhs.itemInfo.itemLevel - lhs.itemInfo.itemLevel);
        return sortInvenAll(lhs, rhs);
    }
    /// <summary>
    /// Lowest item level first; equal levels fall back to sortInvenAll.
    /// </summary>
    private static int sortLevelAsc(ModifyController.InvenItemForSort lhs, ModifyController.InvenItemForSort rhs)
    {
        if (lhs.itemInfo.itemLevel != rhs.itemInfo.itemLevel)
            return (int)(lhs.itemInfo.itemLevel - rhs.itemInfo.itemLevel);
        return sortInvenAll(lhs, rhs);
    }
    private enum SortInvenType { SORT_LEVEL_DESC, SORT_LEVEL_ASC }
    /// <summary>
    /// Besides sorting, it sets the sort button's label and icon tile (4 for descending, 5 for
    /// ascending).
    /// </summary>
    private void _sortInvenWithType(SortInvenType sortType)
    {
        switch (sortType)
        {
            case SortInvenType.SORT_LEVEL_DESC:
                _sortedInven.Sort(sortLevelDesc);
                _sortLevelButton.Text = TorchStringTable.Instance.GetString("modify_jewel_sort_desc");
                _sortLevelIcon.TileIndex = 4;
                break;

            case SortInvenType.SORT_LEVEL_ASC:
                _sortedInven.Sort(sortLevelAsc);
                _sortLevelButton.Text = TorchStringTable.Instance.GetString("modify_jewel_sort_asc");
                _sortLevelIcon.TileIndex = 5;
                break;
        }
    }

    /// <summary>
    /// Eligibility test used by reloadInvenImpl to decide which inventory items become material
    /// entries.
    /// </summary>
    private delegate bool InvenFilter(ItemInfo itemInfo, TorchItemDef.ItemData itemData);

    /// <summary>
    /// A material must be a different item of the same category and grade, not equipped, not
    /// locked, and at most two levels below the target. For example, with a target at level 10,
    /// level 8 is allowed and level 7 is not. This matches the halving and quartering in
    /// refreshButtons.
    /// </summary>
    private bool invenFilterCombine(ItemInfo itemInfo, TorchItemDef.ItemData itemData)
    {
        return
            _itemData != null
            && _itemInfo.iid != itemInfo.iid
            && _itemData.category == itemData.category
            && _itemData.grade == itemData.grade

            && itemInfo.status != ItemStatus.STATUS_EQUIP

            && !UIUtility.IsItemLock(itemInfo.iid)

            && !(_itemInfo.itemLevel > itemInfo.itemLevel + 2)

            ;
    }

    /// <summary>
    /// Rune materials need a different item of the same category and grade that is not equipped.
    /// Lock and level are not checked.
    /// </summary>
    private bool invenFilterRune(ItemInfo itemInfo, TorchItemDef.ItemData itemData)
    {
        return
            _itemData != null
            && _itemInfo.iid != itemInfo.iid
            && _itemData.category == itemData.category
            && _itemData.grade == itemData.grade
            && !_iidToRuneEquipped.ContainsKey(itemInfo.iid)
        ;
    }

    /// <summary>
    /// Rebuilds the material list from the selected character's items. Items missing from the item
    /// table or failing the filter are skipped. After sorting, it returns every existing container
    /// to the pool and empties the list, then lays the entries out two panel roles per container:
    /// the first entry of each group of CountPerLine starts a container at Top, and the rest use
    /// Bottom.
    /// </summary>
    private void reloadInvenImpl(InvenFilter filter, SortInvenType sortType)
    {
        InvenItemListItemContainer container = null;

        _sortedInven.Clear();
        _mappedInven.Clear();
        foreach (ItemInfo itemInfo in PridaRix.JDGameData.GetSelectedCharData().items)
        {
            TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
            if (itemData == null)
                continue;
            if (!filter(itemInfo, itemData))
                continue;

            ModifyController.InvenItemForSort item = new ModifyController.InvenItemForSort(itemInfo, itemData);
            _sortedInven.Add(item);
            if (itemInfo.iid > 0)
                _mappedInven.Add(itemInfo.iid, item);
        }

        _sortInvenWithType(sortType);

        // Containers go back to the pool before ClearList so that they can be re-added below.
        for (int i = 0; i < _invenList.Count; i++)
        {
            InvenItemListItemContainer c = _invenList.GetItem(i) as InvenItemListItemContainer;
            c.Clear();
            _invenItemPool.Push(c);
        }
        _invenList.ClearList(false);

        // The old selection refers to panels that were just cleared, so it is dropped.
        _selectedIP = null;

        int count = 0;
        foreach (ModifyController.InvenItemForSort item in _sortedInven)
        {
            InvenItemListItemContainer.InvenItemInfo panel;
            if ((count++) % InvenItemListItemContainer.CountPerLine == 0)
            {
                if (_invenItemPool.Count > 0)
                {
                    // Pooled containers keep the click handler attached when they were first
                    // created, so it is not added again.
                    container = _invenItemPool.Pop();
                    _invenList.AddItem(container);
                }
                else
                {
                    // New containers get the click handler and Init exactly once, here.
                    container = _invenList.CreateItem(_invenItemPrefab) as InvenItemListItemContainer;
                    container.ClickHandler += onInvenClick;
                    container.Init(false);
                }
                panel = container.Top;
            }
            else
            {
                panel = container.Bottom;
            }

            item.panel = panel;
            panel.Show(item.itemInfo, item.itemData, null);
            panel.ShowMagic(_needPieceFactor, _itemInfo.itemLevel);
        }
    }

    private void reloadInvenForCombine()
    {
        reloadInvenImpl(invenFilterCombine, _sortType);
    }

    private void reloadInvenForRune()
    {
        reloadInvenImpl(invenFilterRune, _sortType);
    }

    // Events.

    void OnButtonInfo()
    {
        // Opens the detail view for the last clicked item. It does nothing if nothing has been
        // clicked.
        if (_selectedIP != null)
        {
            ItemDetailDialogController.ShowDetailForModify(_selectedIP.ItemInfo, _selectedIP.ItemData);
        }
    }

    /// <summary>
    /// Switches between descending and ascending level order and re-sorts the existing panels. It
    /// recomputes the totals, clears the list's selection and scrolls back to the top.
    /// </summary>
    void OnButtonSort()
    {
        if (_sortType == SortInvenType.SORT_LEVEL_DESC)
            _sortType = SortInvenType.SORT_LEVEL_ASC;
        else
            _sortType = SortInvenType.SORT_LEVEL_DESC;

        refreshSortedInven(_sortType);
        refreshButtons();

        _invenList.SelectedItem = null;
        _invenList.ScrollToItem(0, 1f);
    }

    /// <summary>
    /// Returns true when the higher-level confirmation was opened, and the caller must then stop. A
    /// Yes answer carries on into checkJewelAndCombine with the same useGem; any other answer just
    /// closes the dialog.
    /// </summary>
    bool CheckCombineMaterialsWithHigherGS(bool useGem)
    {
        if (_combineMaterialsWithHigherGS == true)
        {
            _GSConfirmDialog.Show((DialogBackground db) =>
            {
                string result = db.Result;
                _GSConfirmDialog.Hide();
                if (result.Equals(DialogBackground.RESULT_YES))
                    checkJewelAndCombine(useGem);
            }, false);
            return true;
        }
        else
        {
            return false;
        }
    }

    // 골드로 강화/진화하기.
    void OnButtonCombineGold()
    {
        // Nothing happens while a request is in flight, below 100%, or while the higher-level
        // confirmation is open.
        if (_inTransaction || _totalPercent < 100 || _GSConfirmDialog.DB != null)
            return;

        // The item path checks gold and then the higher-level and jewel confirmations. The rune
        // path checks only gold and goes straight to processCombine with isRune set.
        if (_combineItemInfo != null)
        {
            if (_combineItemInfo.needGold > PridaRix.JDGameData.Gold)
            {
                ErrorDialog.ShowNotEnoughGold();
            }
            else
            {
                if (CheckCombineMaterialsWithHigherGS(false))
                    return;
                else
                    checkJewelAndCombine(false);
            }
        }
        else if (_combineRuneInfo != null)
        {
            if (_combineRuneInfo.needGold > PridaRix.JDGameData.Gold)
            {
                ErrorDialog.ShowNotEnoughGold();
            }
            else
            {
                StartCoroutine(processCombine(_combineMaterials, true, false));
            }
        }
    }

    /// <summary>
    /// Sums the gem price of the shortfall of each required item, skipping type 4300101. The
    /// shortfall is need minus held, floored at 0. For example, needing 5 while holding 3 prices 2
    /// units.
    /// </summary>
    private void RecalMaterialPrice()
    {
        instant_price_by_material = 0;

        if (_combineItemInfo != null)
        {
            foreach (var temp in _combineItemInfo.reqItemInfos)
            {
                if (temp.itemType == 4300101)
                    continue;

                instant_price_by_material += InventoryController.InstantEvolveMaterialCashPrice(temp.itemType, Mathf.Max(0, (int)temp.stackCount - PridaRix.JDGameData.GetItemCount(temp.itemType)), InventoryController.price_ratio_table);
            }
        }
        else if (_combineRuneInfo != null)
        {
            foreach (var temp in _combineRuneInfo.reqItemInfos)
            {
                if (temp.itemType == 4300101)
                    continue;

                instant_price_by_material += InventoryController.InstantEvolveMaterialCashPrice(temp.itemType, Mathf.Max(0, (int)temp.stackCount - PridaRix.JDGameData.GetItemCount(temp.itemType)), InventoryController.price_ratio_table);
            }
        }
    }

    //즉시 결합.
    void OnButtonCombineInstant()
    {
        // Fills the instant dialog's rows before the in-flight and dialog guards are checked. A
        // required item of type 4300101 that the player lacks aborts with an error instead.
        int idx = 0;
        int none_empty_count = 0;
        instant_price_by_material = 0;

        // Check Exeption
        foreach (var temp in _combineItemInfo.reqItemInfos)
        {
            if (temp.itemType == 4300101 && temp.stackCount > PridaRix.JDGameData.GetItemCount(temp.itemType))
            {
                ErrorDialog.ShowCommonError(ErrorCode.NoMatchRequireItem);
                return;
            }

            // Rows are packed without gaps. For example, with requirements A (short), B (enough)
            // and C (short), A goes to Mat1 and B hides Mat2 with no cost. C then gets index 2 - 1
            // = 1 and fills Mat2 again.
            int material_price = SetCombineInstantMaterialUI(idx++ - none_empty_count, temp.itemType, System.Math.Max(0, (int)temp.stackCount - PridaRix.JDGameData.GetItemCount(temp.itemType)));
            instant_price_by_material += material_price;

            // An entry without a cost leaves its slot to the next row that is shown.
            if (material_price == 0)
                ++none_empty_count;
        }

        // Counts the entries that hold a gem cost; the gold and exp rows follow from this index
        // on.
        int now_idx = none_empty_count = idx - none_empty_count;

        // Hides the material rows from the first unused index up to Mat4.
        for (idx = now_idx; idx < 4; ++idx)
        {
            SetCombineInstantMaterialUI(idx, 0, 0);
        }
        // Gold row for the gold shortfall. The next row moves down only if this row was shown.
        int gold_price = SetCombineInstantMoneylUI(now_idx, System.Math.Max(0, (int)(_combineItemInfo.needGold - PridaRix.JDGameData.Gold)));
        if (gold_price > 0)
            ++now_idx;

        // The exp row is always shown, in the slot after the material and gold rows.
        SetCombineInstantExplUI(now_idx);
        {// Change TopText
            var tempTF = UnityExpand.FindChildWithHided(_combineInstantMaterialContent.transform, "question");
            tempTF.GetComponentInCache<SpriteText>(true).Text = TorchStringTable.Instance.GetString("modify_dialog_evolve_instant_content");
        }

        // Only the item path continues, through the higher-level confirmation and then
        // checkJewelAndCombine with useGem set.
        if (_inTransaction || _GSConfirmDialog.DB != null)
            return;

        if (_combineItemInfo != null)
        {
            if (CheckCombineMaterialsWithHigherGS(true))
                return;
            else
                checkJewelAndCombine(true);
        }
    }

    void OnAncientInfo()
    {
        _ancientContent.Show(null, false);
    }

    /// <summary>
    /// If jewels are involved, a Yes/No warning comes first. After that, or straight away when
    /// there are no jewels, gem payment opens CheckUseGem, and gold payment starts processCombine
    /// on the item path.
    /// </summary>
    private void checkJewelAndCombine(bool useGem)
    {
        if (_combineMaterialsWithJewels == true)
        {
            TorchStringTable tst = TorchStringTable.Instance;

            DialogBackground.ShowYesNoDialogSimple(
                tst.GetString("notice"),
                tst.GetString("combine_warning"),
                (DialogBackground db) =>
                {
                    string result = db.Result;
                    DialogBackground.DEFAULT_CALLBACK(db);
                    if (result.Equals(DialogBackground.RESULT_YES))
                    {
                        if (useGem == true)
                            CheckUseGem(useGem);
                        else
                        {
                            StartCoroutine(processCombine(_combineMaterials, false, useGem));
                        }
                    }
                });
        }
        else
        {
            if (useGem == true)
                CheckUseGem(useGem);
            else
            {
                StartCoroutine(processCombine(_combineMaterials, false, useGem));
            }
        }
    }

    /// <summary>
    /// Returns 0 without an item recipe. Otherwise it refreshes instant_price_by_material and adds
    /// the priced gold shortfall (priced as item 900005) and the exp gem cost for the current
    /// percent.
    /// </summary>
    public int GetInstantCombineGemPrice()
    {
        if (_combineItemInfo == null)
            return 0;
        RecalMaterialPrice();

        int money_price = InventoryController.InstantEvolveMaterialCashPrice(900005u, Mathf.Max(0, (int)(_combineItemInfo.needGold - PridaRix.JDGameData.Gold)), InventoryController.price_ratio_table);
        int value = money_price + instant_price_by_material;

        value += GetExpGem();

        return value;
    }

    /// <summary>
    /// Prices the percent still missing for the target's grade and item level.
    /// </summary>
    private int GetExpGem()
    {
        return InstantCombineExpPrice(_totalPercent, _itemData.grade, (int)_itemInfo.itemLevel);
    }//장비 결합 exp 갯수

    /// <summary>
    /// Takes the total gem price once and shows it on the confirm button. Confirming checks the
    /// held gems against that captured total. If there are too few gems it shows an error and
    /// leaves the dialog open; otherwise it closes the dialog and starts processCombine. Cancel
    /// only closes it.
    /// </summary>
    private void CheckUseGem(bool useGem)
    {
        TorchStringTable tst = TorchStringTable.Instance;

        int total_gem = GetInstantCombineGemPrice();

        _combineInstantMaterialContent.Show(
            new DialogBackground.ButtonInfo[]
            {
                new DialogBackground.ButtonInfo(
                    tst.GetString("cancel"),
                    DialogBackground.RESULT_BACK),
                new DialogBackground.ButtonInfo(
                    tst.GetString("modify_dialog_fusion_instant_button"),
                    DialogBackground.RESULT_YES,
                    true,
                    0,
                    DialogBackground.InfoIconType.TYPE_GEM,
                    total_gem.ToString())
            },
            (DialogBackground db2) =>
            {
                if (db2.Result.Equals(DialogBackground.RESULT_YES))
                {
                    if (total_gem > PridaRix.JDGameData.Gem)
                    {
                        ErrorDialog.ShowCommonError(ErrorCode.NotEnoughGem);
                    }
                    else
                    {
                        _combineInstantMaterialContent.Hide();
                        StartCoroutine(processCombine(_combineMaterials, false, useGem));
                    }
                }
                else
                {
                    _combineInstantMaterialContent.Hide();
                }
            },
            false);
    }

    /// <summary>
    /// Fills row Mat(index+1) for a required item. The row is hidden and 0 is returned when the
    /// type is not in the table or nothing is missing. Otherwise it shows the item icon, the
    /// missing count and its gem price, and returns that price. The gold icon is always hidden
    /// here.
    /// </summary>
    private int SetCombineInstantMaterialUI(int index, uint type, int require_count)
    {
        TorchItemDef.ItemData item_data = PridaRix.JDItemTable.GetItemData(type);
        Transform target = UnityExpand.FindChildWithHided(_combineInstantMaterialContent.transform, "Mat" + (index + 1).ToString());

        if (item_data == null || require_count == 0)
        {
            target.gameObject.SetActive(false);
            return 0;
        }
        target.gameObject.SetActive(true);

        target.GetComponentInCache<MeshRenderer>(true).enabled = true;
        UnityExpand.FindChildWithHided(target, "PressedOverlay").GetComponentInCache<MeshRenderer>(true).enabled = true;

        Transform IconPlacehoder = target.Find("IconPlaceholder");

        SpriteText descText = target.Find("desc").GetComponentInCache<SpriteText>(true);

        Transform gemIcon = target.Find("gem");
        Transform goldIcon = target.Find("gold");
        goldIcon.gameObject.SetActive(false);
        SpriteText gemCount = target.Find("gem_count").GetComponentInCache<SpriteText>(true);

        IconPlacehoder.transform.gameObject.SetActive(true);
        InventoryController.CreateAndPlaceInvenIcon(IconPlacehoder, item_data, TorchItemDef.ItemIconType.IconType_Inven);

        descText.Text =
            string.Format(TorchStringTable.Instance.GetString("modify_dialog_evolve_instant_material"), (TorchColorTag.PrefixedColorItemNameOnly(item_data)), require_count);
        int gem_cash = InventoryController.InstantEvolveMaterialCashPrice(type, require_count, InventoryController.price_ratio_table);
        gemCount.Text = gem_cash.ToString();

        return gem_cash;
    }

    /// <summary>
    /// Sends the fusion request and applies the answer. A socket error or timeout shows an error
    /// and leads back to the character scene. On success, the materials and the old target are
    /// removed and the result is added, money and required item counts are updated, the effect
    /// plays and the menu refreshes. On failure after a reconnect, the lists are reloaded before
    /// the error is shown.
    /// </summary>
    private IEnumerator processCombine(List<ulong> materials, bool isRune, bool useGem)
    {
        // Snapshot taken before the request, so the old target's iid is still available after the
        // local data changes.
        ItemInfo prevItemInfo = UIUtility.DeepCopy(_itemInfo) as ItemInfo;

        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        // The request does not reconnect on its own; the reconnected case is handled only by the
        // reload in the failure branches.
        rpc.AutoReconnect = false;

        if (isRune)
            yield return StartCoroutine(Network.Instance.RPC_FusionRuneReq(rpc, _itemInfo.iid, materials));
        else
            yield return StartCoroutine(Network.Instance.RPC_FusionItemReq(rpc, _itemInfo.iid, materials, useGem));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
                break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.Timeout, SceneManager.Instance.moveToCharScene);
                break;
            default:
                if (isRune)
                {
                    FusionRuneAns ans = Network.Instance.Deserialize<FusionRuneAns>(rpc._ans);
                    if (ans.errorCode == 0)
                    {
                        // Materials and the old target are removed before the result is added, so
                        // the inventory never holds both the old and the new target.
                        foreach (ulong miid in materials)
                            PridaRix.JDGameData.RemoveSelCharItem(miid);
                        PridaRix.JDGameData.RemoveSelCharItem(prevItemInfo.iid);
                        PridaRix.JDGameData.AddSelCharItem(ans.resultItem);
                        PridaRix.JDGameData.SetSetItemInfo(ans.setItemInfo);

                        PridaRix.JDGameData.Gold = ans.restGold;
                        foreach (ItemInfo reqItem in ans.restReqItemInfos)
                            PridaRix.JDGameData.SetItemCount(reqItem.itemType, reqItem.stackCount);

                        StartCoroutine(EnchantEffectController.ProcessShow());
                        // Calls TriggerBack once per frame for as long as CurrentEffectIsStop
                        // returns true.
                        while (EnchantEffectController.CurrentEffectIsStop())
                        {
                            UIStackManager.Instance.TriggerBack();
                            yield return null;
                        }
 
                        TopMenuController.UpdateStat();
                        SkillController.MakeRuneReloaded(ans.resultItem.iid);
                        InventoryController.MarkInvenForReload();
                        reloadInvenForCombine();
                        refreshCombine();
                        refreshButtons();

                        // Waits one frame before opening the result's detail view.
                        yield return null;
                        ItemDetailDialogController.ShowDetailForCharDetail(ans.resultItem);

                        NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("fusion_dialog_success"), NoticeManager.NoticeType.e_Etc, 2.0f);
                        UIStackManager.Instance.TriggerBack();
                    }
                    else
                    {
                        if (rpc._reconnected)
                        {
                            reloadInvenForCombine();
                            refreshCombine();
                            InventoryController.MarkInvenForReload();
                        }
                        ErrorDialog.ShowCommonError(ans.errorCode);
                    }
                }
                else
                {
                    FusionItemAns ans = Network.Instance.Deserialize<FusionItemAns>(rpc._ans);
                    // Cleared whatever the result, so a stale instant price is not reused.
                    instant_price_by_material = 0;
                    if (ans.errorCode == 0)
                    {
                        foreach (ulong miid in materials)
                            PridaRix.JDGameData.RemoveSelCharItem(miid);
                        PridaRix.JDGameData.RemoveSelCharItem(prevItemInfo.iid);
                        PridaRix.JDGameData.AddSelCharItem(ans.itemInfo, true);

                        PridaRix.JDGameData.Gold = ans.restGold;
                        PridaRix.JDGameData.Gem = ans.restGem;
                        foreach (ItemInfo reqItem in ans.restReqItemInfos)
                            PridaRix.JDGameData.SetItemCount(reqItem.itemType, reqItem.stackCount);

                        TopMenuController.UpdateStat();
                        // In the item path, the inventory is marked for reload with the result's
                        // iid, and the effect starts only after the panels have been refreshed.
                        InventoryController.MarkInvenForReload(ans.itemInfo.iid);
                        reloadInvenForCombine();
                        refreshCombine();
                        refreshButtons();
                        StartCoroutine(EnchantEffectController.ProcessShow());
                        while (EnchantEffectController.CurrentEffectIsStop())
                        {
                            UIStackManager.Instance.TriggerBack();
                            yield return null;
                        }

                        yield return null;
                        ItemDetailDialogController.ShowDetailForCharDetail(ans.itemInfo);

                        NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("fusion_dialog_success"), NoticeManager.NoticeType.e_Etc, 2.0f);
                    }
                    else
                    {
                        if (rpc._reconnected)
                        {
                            reloadInvenForCombine();
                            refreshCombine();
                            InventoryController.MarkInvenForReload();
                        }
                        ErrorDialog.ShowCommonError(ans.errorCode);
                    }
                }
                break;
        }
    }

    // Animation.

    void setTransformX(GameObject obj, float x)
    {
        // Only x changes; y and z keep their current values.
        Vector3 pos = obj.transform.localPosition;
        pos.x = x;
        obj.transform.localPosition = pos;
    }

    private void initAnimation() // show/hide animation은 하지 않지만, menu 변경시 animation은 필요.
    {
        setTransformX(_bottomLeftPanel, 0);
        setTransformX(_bottomRightPanel, 0);
    }

    /// <summary>
    /// A 1.2 s timeline with input locked. The left panel waits at -382 until 0.2 s, slides to 0 by
    /// 0.35 s, then punches around 0 with amplitude 60. The right panel waits offscreen at the
    /// anchor width minus 382 until 0.1 s and slides to 0 by 0.25 s. At the end it fixes the final
    /// positions, places the local character, notifies the top menu and unlocks input.
    /// </summary>
    private IEnumerator processShowAnimation()
    {
        float screenWidth = _anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x;

        UIManager.instance.LockInput();

        const float totalDuration = 1.2f;

        EZAnimation.Interpolator leftPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
        EZAnimation.Interpolator leftPunchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

        EZAnimation.Interpolator rightPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

        float accumTime = 0;

        float rightStart = screenWidth - 382;

        while (accumTime < totalDuration)
        {
            if (accumTime < 0.2f)
            {
                setTransformX(_bottomLeftPanel, -382);
            }
            else if (accumTime < 0.35f)
            {
                setTransformX(_bottomLeftPanel, leftPosAnimInterp(accumTime - 0.2f, -382, 382, 0.15f));
            }
            else
            {
                setTransformX(_bottomLeftPanel, leftPunchAnimInterp(accumTime - 0.35f, 0, 60, 0.85f));
            }

            if (accumTime < 0.1f)
            {
                setTransformX(_bottomRightPanel, rightStart);
            }
            else if (accumTime < 0.25f)
            {
                setTransformX(_bottomRightPanel, rightPosAnimInterp(accumTime - 0.1f, rightStart, -rightStart, 0.15f));
            }
            else
            {
                setTransformX(_bottomRightPanel, 0);
            }

            yield return null;

            // Each frame advances the timeline by at most 1/30 s, so a long frame cannot skip a
            // phase. On slow frames the animation takes longer in real time.
            accumTime += Mathf.Min(Time.deltaTime, 1f / 30f);
        }

        initAnimation();
        SceneManager.PlaceLocalPCForUI(null, false);
        TopMenuController.OnBottomMenuAnimationDone();

        UIManager.instance.UnlockInput();
    }

    /// <summary>
    /// A 0.25 s exit with input locked. The right panel slides out over the first 0.15 s, and the
    /// left panel starts at 0.1 s and moves to -382. The menu is deactivated after input is
    /// unlocked.
    /// </summary>
    private IEnumerator processHideAnimation()
    {
        float screenWidth = _anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x;

        UIManager.instance.LockInput();

        const float totalDuration = 0.25f;

        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

        float accumTime = 0;

        float rightEnd = screenWidth - 382;

        while (accumTime < totalDuration)
        {
            if (accumTime < 0.1f)
            {
                setTransformX(_bottomLeftPanel, 0);
            }
            else
            {
                setTransformX(_bottomLeftPanel, posAnimInterp(accumTime - 0.1f, 0, -382, 0.15f));
            }

            if (accumTime < 0.15f)
            {
                setTransformX(_bottomRightPanel, posAnimInterp(accumTime, 0, rightEnd, 0.15f));
            }
            else
            {
                setTransformX(_bottomRightPanel, rightEnd);
            }

            yield return null;

            accumTime += Mathf.Min(Time.deltaTime, 1f / 30f);
        }

        UIManager.instance.UnlockInput();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pushes the menu by prefab name and stack key. The callback passes the item recipe to setInfo
    /// on the controller instance.
    /// </summary>
    public static void ShowCombine(ulong iid, FusionItemInfoAns combineInfo)
    {
        TopMenuController.PushBottomMenu<CombineController>("Menu_Combine", "UISTACK_COMBINE",
            (CombineController ctrl) => { ctrl.setInfo(iid, combineInfo); },
            0, false);
    }

    /// <summary>
    /// Rune overload. It is the same push, but setInfo takes the rune path.
    /// </summary>
    public static void ShowCombine(ulong iid, FusionRuneInfoAns combineInfo)
    {
        TopMenuController.PushBottomMenu<CombineController>("Menu_Combine", "UISTACK_COMBINE",
            (CombineController ctrl) => { ctrl.setInfo(iid, combineInfo); },
            0, false);
    }

    /// <summary>
    /// Gold shortfall row. It is hidden and returns 0 when nothing is missing. Otherwise it shows
    /// the gold icon instead of an item icon and costs one gem per started 1000 gold. For example,
    /// 2500 missing costs 3 and 1000 costs 1.
    /// </summary>
    private int SetCombineInstantMoneylUI(int index, int require_count)
    {
        Transform target = UnityExpand.FindChildWithHided(_combineInstantMaterialContent.transform, "Mat" + (index + 1).ToString());
        if (require_count == 0)
        {
            target.gameObject.SetActive(false);
            return 0;
        }
        target.gameObject.SetActive(true);

        target.GetComponentInCache<MeshRenderer>(true).enabled = true;
        UnityExpand.FindChildWithHided(target, "PressedOverlay").GetComponentInCache<MeshRenderer>(true).enabled = true;

        Transform IconPlacehoder = target.Find("IconPlaceholder");
        IconPlacehoder.transform.gameObject.SetActive(false);

        Transform gemIcon = target.Find("gem");
        Transform goldIcon = target.Find("gold");
        goldIcon.gameObject.SetActive(true);
        SpriteText descText = target.Find("desc").GetComponentInCache<SpriteText>(true);
        SpriteText gemCount = target.Find("gem_count").GetComponentInCache<SpriteText>(true);

        descText.Text =
            string.Format(TorchStringTable.Instance.GetString("modify_dialog_evolve_instant_gold"), require_count, (string.Empty));
        int gem_cash = (int)Mathf.Ceil(require_count / 1000f);
        gemCount.Text = gem_cash.ToString();

        return gem_cash;
    }

    /// <summary>
    /// Exp row, always shown, with its frame and pressed-overlay renderers turned off. It shows the
    /// percent still missing, floored at 0 (a total of 75 shows 25%), priced by GetExpGem.
    /// </summary>
    private int SetCombineInstantExplUI(int index)
    {
        Transform target = UnityExpand.FindChildWithHided(_combineInstantMaterialContent.transform, "Mat" + (index + 1).ToString());
        target.gameObject.SetActive(true);

        target.GetComponentInCache<MeshRenderer>(true).enabled = false;
        UnityExpand.FindChildWithHided(target, "PressedOverlay").GetComponentInCache<MeshRenderer>(true).enabled = false;

        Transform IconPlacehoder = target.Find("IconPlaceholder");
        IconPlacehoder.transform.gameObject.SetActive(false);

        Transform gemIcon = target.Find("gem");
        Transform goldIcon = target.Find("gold");
        goldIcon.gameObject.SetActive(false);
        SpriteText descText = target.Find("desc").GetComponentInCache<SpriteText>(true);
        SpriteText gemCount = target.Find("gem_count").GetComponentInCache<SpriteText>(true);

        descText.Text =
            string.Format(TorchStringTable.Instance.GetString("exp") + " {0}%", Mathf.Max(0, 100 - (int)_totalPercent), (string.Empty));
        int gem_cash = GetExpGem();
        gemCount.Text = gem_cash.ToString();

        return gem_cash;
    }


    /// <summary>
    /// Prices the missing percent. Each percent costs a grade-based share of
    /// PriceTable.fusionExpGem: 1/100 for MAGIC, 1/20 for RARE, 1/5 for EPIC and the full amount
    /// for LEGEND, using integer division; any other grade costs 1. Above level 65, 30% per level
    /// is added and rounded up. For example, with fusionExpGem at 200, RARE at 75% and level 67:
    /// the base is 10, 25 × 10 = 250, plus ceil(250 × 2 × 0.3) = 150, giving 400.
    /// </summary>
    public static int InstantCombineExpPrice(float exp, TorchItemDef.ItemData.Grade grade, int gs_level)
    {
        // A total of 100 or more leaves nothing missing, so the price is 0.
        exp = Mathf.Max(100 - exp, 0);
        int basePrice = 1;

        switch (grade)
        {
            case TorchItemDef.ItemData.Grade.MAGIC:
                basePrice = PriceTable.fusionExpGem / 100;
                break;
            case TorchItemDef.ItemData.Grade.RARE:
                basePrice = PriceTable.fusionExpGem / 20;
                break;
            case TorchItemDef.ItemData.Grade.EPIC:
                basePrice = PriceTable.fusionExpGem / 5;
                break;
            case TorchItemDef.ItemData.Grade.LEGEND:
                basePrice = PriceTable.fusionExpGem;
                break;
        }

        int gemValue = basePrice * (int)Mathf.Ceil(exp);

        if (gs_level > 65)
            return gemValue + (int)Mathf.Ceil(gemValue * (gs_level - 65f) * 0.3f);

        return gemValue;
    }
}
