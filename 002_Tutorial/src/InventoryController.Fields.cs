/*
 * Holds the inventory screen's scene references and working state, and wires it up: Awake hooks
 * the evolve material, evolve count and model-rotate inputs once, and Start hides the panels that
 * open on demand. Show(true) closes every dialog, rebuilds tabs, list, equipped slots, selection
 * and stats, then places the local PC either through the show animation or at once. Show(false)
 * drops the selection and returns the PC to the village when no bottom menu is left. Item taps
 * arrive in onInvenClick, which keeps a single selection across all rows.
 */
using System.Collections;
using System.Collections.Generic;
using obritia.Common;
using PridaRix;
using TorchItemDef;
using UnityEngine;

/// <summary>
/// The inventory's fields, its Show as a bottom menu, its start-up, and the selection handlers the
/// other parts of the class call.
/// </summary>
public partial class InventoryController : BottomMenuController
{
	// Equipment slots.
	public SlotInfo _weaponSlot;
	public SlotInfo _helmetSlot;
	public SlotInfo _armorSlot;
	public SlotInfo _glovesSlot;
	public SlotInfo _shoesSlot;
	public SlotInfo _necklaceSlot;
	public SlotInfo _ringSlot;
	public SlotInfo _amuletSlot;
	public SlotInfo _sealSlot;
	public SlotInfo _wingSlot;
	public SpriteText _levelSlot;
	/// <summary>
	/// A single frame that refreshEquippedWithSelected moves onto whichever slot holds the selected
	/// item; Start hides it.
	/// </summary>
	public Transform _slotSelectedFrame;

	// Lists.
	public UIScrollList _invenList;
	public UIScrollList _discountTicketList;
	public GameObject _invenItemPrefab;
	public Transform _invenSizeRoot;
	public SpriteText _invenSizeValue;
	public UIScrollList _statList;
	public GameObject _statHeaderPrefab;
	public GameObject _statItemPrefab;
	public GameObject _statPanel;
	public AutoSimpleSprite _statPanelIcon;

	// Tabs and sorting.
	public TileButtonHandler _equipmentTapButton;
	public TileButtonHandler _discountTapButton;
	public GameObject _equipmentNotiIcon;
	public GameObject _discountTicketNotiIcon;
	public GameObject _equipmentButtonGroup;
	public GameObject _discountButtonGruop;
	public TileButtonHandler _sortInvenButton;
	public AutoSimpleSprite _sortInvenIcon;

	// Buttons of the selected item.
	public TileButtonHandler _equipButton;
	public TileButtonHandler _sellButton;
	public SpriteText _sellPriceValue;
	public TileButtonHandler _enchantButton;
	public TileButtonHandler _combineButton;
	public GameObject _combineGlow;
	public GameObject _evolveGlow;
	public TileButtonHandler _jewelButton;
	public TileButtonHandler _lockButton;
	public TileButtonHandler _infoButton;
	public TileButtonHandler _optionButton;
	public TileButtonHandler _repairButton;
	public TileButtonHandler _discountTicketUseButton;
	public TileButtonHandler _charRotateArea;

	// The model and the slide-in panels.
	public Transform _modelPlaceholder;
	public GameObject _topLeftPanel;
	public GameObject _topRightPanel;
	public GameObject _anchorLeft;
	public GameObject _anchorRight;

	// Sell, identify and break dialogs.
	public DialogBackgroundHelper _sellDialogContent;
	public SpriteText _sellDialogContentText;
	public AutoSimpleSprite _sellDialogDailyCheck;
	public AutoSimpleSprite _sellDialogIconGrade;
	public Transform _sellDialogIconPlaceHolder;
	public AudioClip _sellItemSound;
	public DialogBackgroundHelper _identifyDialogContent;
	public SpriteText _identifyContentText;
	public SpriteText _identifyCountText;
	public AutoSimpleSprite _identifyIconGrade;
	public Transform _identifyIconPlaceholder;
	public DialogBackgroundHelper _breakDialogContent;
	public ItemInfoPanel _breakFromItem;
	public ItemIcon[] _breakResultMaterials;
	public ItemIcon[] _breakExtraMaterials;

	// Evolve dialog.
	public DialogBackgroundHelper _evolveDialogContent;
	public DialogBackgroundHelper _evolveInstantMaterialContent;
	public ItemInfoPanel _evolveFromItem;
	public ItemInfoPanel _evolveToItem;
	public EvolveDescription[] _evolveDescs;
	public MaterialInfo[] _evolveMaterials;
	public GameObject _evolveMaterialDescPanel;
	public SpriteText _evolveMaterialDescTitle;
	public SpriteText _evolveMaterialDescDesc;
	public SpriteText _evolveSuccessRatio;
	public SpriteText _evolveSuccessRatioSpecial;
	public TileButtonHandler _evolveSubPlusButton;
	public TileButtonHandler _evolveSubMinusButton;
	public TileButtonHandler _evolveSubSpecialPlusButton;
	public TileButtonHandler _evolveSubSpecialMinusButton;
	public SpriteAnimationHandler _evolveSubPlusAnim;
	public SpriteAnimationHandler _evolveSubSpecialPlusAnim;
	/// <summary>
	/// Defaults for the evolve dialog's text colours; values set on the component in the scene
	/// replace them.
	/// </summary>
	public Color _evolveSameColor = Color.white;
	public Color _evolveBetterColor = Color.green;
	public Color _evolveMatSufficientColor = Color.white;
	public Color _evolveMatInsufficientColor = Color.red;

	// Option change dialogs: made from these prefabs on first use (CheckDialogInstancing).
	public GameObject _optionDialogContentPrefab;
	public GameObject _optionResultContentPrefab;
	public GameObject _optionItemPrefab;
	DialogBackgroundHelper _optionDialogContent;
	DialogBackgroundHelper _optionResultContent;
	/// <summary>
	/// These panels exist from construction, unlike the dialog contents and lists above them, which
	/// stay null until the prefabs are instanced.
	/// </summary>
	ItemInfoPanel _optionFromItem = new ItemInfoPanel();
	UIScrollList _optionFromList;
	UIScrollList _optionToList;
	UIScrollList _optionResultFromList;
	UIScrollList _optionResultToList;
	SpriteText _optionToTitle;
	GameObject _optionNewNoti;
	SpriteText option_change_ratio_text;
	SpriteText tip_text;
	AtlasMappedSprite tip_icon;
	SpriteText left_option_title;
	Transform normal_option_tap;
	Transform ancient_option_tab;
	Transform set_upgrade_tab;
	ItemInfoPanel set_from_item = new ItemInfoPanel();
	ItemInfoPanel set_to_item = new ItemInfoPanel();
	OPTION_CHANGE_TYPE cur_option_change_type = OPTION_CHANGE_TYPE.noraml;
	OPTION_CHANGE_TYPE prev_option_change_type = OPTION_CHANGE_TYPE.noraml;

	// State.
	public static Dictionary<uint, double> price_ratio_table = new Dictionary<uint, double>();
	List<InvenItemForSort> _sortedInven = new List<InvenItemForSort>();
	List<InvenItemForSort> _sortedDiscountTicket = new List<InvenItemForSort>();
	Dictionary<ulong, InvenItemForSort> _mappedInven = new Dictionary<ulong, InvenItemForSort>();
	HashSet<ulong> _dirtyItems = new HashSet<ulong>();
	List<ulong> _repairs = new List<ulong>();
	uint _repairPrice;
	/// <summary>
	/// The single selected panel across all rows; a row's own Select clears only its two panels, so
	/// onInvenClick deselects this one when a panel elsewhere is tapped.
	/// </summary>
	InvenItemListItemContainer.InvenItemInfo _selectedInvenPanel;
	MaterialInfo _selectedEvolveMaterial;
	DialogBackground _tempDB;
	/// <summary>
	/// The menu starts on the equipment tab with the list unsorted by category.
	/// </summary>
	TapState _tapState = TapState.TAP_EQUIPMENT;
	SortInvenType _sortInvenType = SortInvenType.SORT_INVEN_ALL;
	/// <summary>
	/// These categories hold ItemCategory.MaxValue until a real category is stored.
	/// </summary>
	ItemCategory _lastEquippedItemCategory = ItemCategory.MaxValue;
	ItemCategory _redDurabilityCategory = ItemCategory.MaxValue;
	ItemCategory _yellowDurabilityCategory = ItemCategory.MaxValue;
	ulong _needSelectedIID;
	bool _inTransaction;
	bool _needInvenRefresh = true;
	bool _needRefreshEquipped = true;
	/// <summary>
	/// Set again by updateInvenStat after every equipment change, whether or not the stat panel is
	/// open.
	/// </summary>
	bool _needStatDetailRefresh = true;
	bool _needPushAvatar;
	bool _triggerRepairAll;
	int _evolveSubUseCount;
	int _evolveSubSpecialUseCount;
	int _tempAddSubCount;
	int _tempAddSubSpecialCount;
	float _evolveSuccessRateDefault;
	float _evolveSuccessRateAdd;
	float _evolveSuccessRateMax;
	float _evolveSuccessRateMaxSpecial;

	/// <summary>
	/// Delegates are added here once rather than in Show, so opening the menu again adds no second
	/// handler; every button named here and each _evolveMaterials entry must be set, as a missing
	/// one throws.
	/// </summary>
	void Awake()
	{
		foreach (MaterialInfo materialInfo in _evolveMaterials)
			materialInfo.MaterialButton.AddInputDelegate(onMaterialInput);
		_evolveSubPlusButton.AddInputDelegate(onEvolveSubPlusButtonPress);
		_evolveSubMinusButton.AddInputDelegate(onEvolveSubMinusButtonPress);
		_evolveSubSpecialPlusButton.AddInputDelegate(onEvolveSubSpecialPlusButtonPress);
		_evolveSubSpecialMinusButton.AddInputDelegate(onEvolveSubSpecialMinusButtonPress);
		_charRotateArea.AddInputDelegate(OnDragCharRotate);
	}

	void Start()
	{
		// Show reads _statPanel.activeSelf to decide where the PC model goes, so the stat panel
		// starts closed.
		_statPanel.SetActive(false);
		_evolveMaterialDescPanel.SetActive(false);
		_slotSelectedFrame.gameObject.SetActive(false);
	}

	public override void Show(bool show, bool withAnim)
	{
		if (show)
		{
			// Every dialog is hidden before the refreshes, so a reopened menu never shows one left
			// from its last visit.
			gameObject.SetActive(true);
			_sellDialogContent.Hide();
			_identifyDialogContent.Hide();
			_breakDialogContent.Hide();
			_evolveDialogContent.Hide();

			refreshTapButton();
			refreshSortButton();
			refreshTapNotiIcon();
			reloadInven(false, true);
			refreshEquipped(false);
			refreshInvenWithSelected();
			refreshStatDetail(false);

			if (withAnim)
				StartCoroutine(processShowAnimation());
			else
			{
				initAnimation();
				// While the stat panel covers the screen, no placeholder is passed for the PC
				// model; otherwise it stands in _modelPlaceholder.
				SceneManager.PlaceLocalPCForUI(_statPanel.activeSelf ? null : _modelPlaceholder);
				// On this path the repair-all step runs right away, as the menu is already fully
				// shown.
				triggerRepairAll();
			}
		}
		else
		{
			// Dropping the selection on hide means a reopened menu starts with nothing selected.
			clearInvenSelected();
			// The PC goes back to the village only when no other bottom menu is still open.
			if (!TopMenuController.HaveBottomMenu())
				SceneManager.PlaceLocalPCForVillage(true);
			if (withAnim)
				StartCoroutine(processHideAnimation());
			else
			{
				gameObject.SetActive(false);
				checkNeedPushAvatar();
			}
		}
	}

	/// <summary>
	/// A tap on an item selects it and fits the buttons to it; a tap on the selected item opens its
	/// detail.
	/// </summary>
	void onInvenClick(InvenItemListItemContainer container, InvenItemListItemContainer.InvenItemInfo clicked)
	{
		// A second tap on the selected panel opens its detail; the panel's own Select has already
		// reselected it, so the selection stays as it is.
		if (clicked == _selectedInvenPanel)
		{
			OnButtonInfo();
			return;
		}
		// Setting Selected false also hides that panel's info layer.
		if (_selectedInvenPanel != null)
			_selectedInvenPanel.Selected = false;
		_selectedInvenPanel = clicked;
		clicked.Selected = true;

		// When ClearNewItem reports true, the panel redraws (Refresh reads IsNewItem for the new
		// mark) and the tab badges are counted again.
		if (JDGameData.ClearNewItem(clicked.ItemInfo.iid))
		{
			clicked.Refresh();
			refreshTapNotiIcon();
		}
		// The buttons are fitted to the selection last, after the panel's marks are current.
		refreshInvenWithSelected();
	}

	/// <summary>
	/// Frames the equipment slot that holds the selected item, if it is worn.
	/// </summary>
	void refreshEquippedWithSelected()
	{
		// Slots are matched by iid; with no selection or no match the frame is hidden, and if two
		// slots matched, the later one in the array wins.
		SlotInfo selectedSlot = null;
		if (_selectedInvenPanel != null && _selectedInvenPanel.ItemInfo != null)
		{
			SlotInfo[] slots = { _weaponSlot, _helmetSlot, _armorSlot, _glovesSlot, _shoesSlot, _necklaceSlot, _ringSlot, _amuletSlot, _sealSlot, _wingSlot };
			foreach (SlotInfo slot in slots)
			{
				if (slot.Info != null && slot.Info.iid == _selectedInvenPanel.ItemInfo.iid)
					selectedSlot = slot;
			}
		}
		_slotSelectedFrame.gameObject.SetActive(selectedSlot != null);
		// The frame is placed on the slot's grade background so it surrounds that slot.
		if (selectedSlot != null)
			UIUtility.MoveToTransform2D(_slotSelectedFrame, selectedSlot.GradeBackground.transform);
	}

	/// <summary>
	/// After equipment changed: the stat rows and the top bar read the new stats.
	/// </summary>
	void updateInvenStat()
	{
		// The flag is set even while the panel is closed, so its rows are marked stale for the
		// next refresh.
		_needStatDetailRefresh = true;
		if (_statPanel.activeSelf)
			refreshStatDetail(false);
		// The top bar's stats are updated in either case.
		TopMenuController.UpdateStat();
	}
}
