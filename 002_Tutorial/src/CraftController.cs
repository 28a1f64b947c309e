/*
 * Runs a crafting menu that fetches a recipe list from the server, lays it out in a fixed set of
 * craft slots and material-change rows, and sends craft requests. Show(true) saves the game's menu
 * phase, lays out the panels, starts a list fetch and can play a slide-in animation. Show(false)
 * restores the phase and stops the countdown. processUpdateCraftList fills the slots, picks a
 * default recipe, calls refreshCraftPanel and restarts processRefreshTimer, which fetches again
 * when the server's countdown runs out. _inTransaction is true while a request is pending, and the
 * refresh button checks it.
 */
using obritia.Common;
using obritia.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CraftController : BottomMenuController
{
	/// <summary>
	/// One recipe slot in the left list. Info and ItemData are null after Clear, and the rest of
	/// the controller treats a null Info as an empty slot.
	/// </summary>
	[Serializable]
	public class CraftEntry
	{
		public AutoSimpleSprite GradeBackground;

		public Transform IconPlaceholder;

		public SpriteText EntryName;

		public GameObject CompleteLayer;

		private RecipeInfo _info;

		private TorchItemDef.ItemData _itemData;

		public RecipeInfo Info
		{
			get
			{
				return this._info;
			}
		}

		public TorchItemDef.ItemData ItemData
		{
			get
			{
				return this._itemData;
			}
		}

		/// <summary>
		/// A recipeNo of zero means the recipe has already been crafted. processCraftRequest sets
		/// it to zero after a successful craft, so the slot shows as done without another fetch.
		/// </summary>
		public bool Completed
		{
			get
			{
				return this._info != null && this._info.recipeNo == 0u;
			}
		}

		public void Clear()
		{
			this._info = null;
			this._itemData = null;
			this.EntryName.gameObject.SetActive(false);
			this.CompleteLayer.SetActive(false);
			// Tile 0 is the background of an empty slot. Show replaces it with the item grade.
			this.GradeBackground.TileIndex = 0;
			InventoryController.ClearPrevIcon(this.IconPlaceholder);
		}

		public void Show(RecipeInfo info)
		{
			this._info = info;
			// The item data comes from the type of the item this recipe produces. Its grade picks
			// the background tile, and the data is also used for the icon and the name.
			this._itemData = PridaRix.JDItemTable.GetItemData(this._info.itemInfo.itemType);
			this.EntryName.gameObject.SetActive(true);
			this.GradeBackground.TileIndex = (int)this._itemData.grade;
			InventoryController.CreateAndPlaceInvenIcon(this.IconPlaceholder, this._itemData, TorchItemDef.ItemIconType.IconType_Inven);
			this.refreshImpl();
		}

		private void refreshImpl()
		{
			// Completed slots show the category name with the second argument false and in gray.
			// Open slots pass true and use white.
			bool flag = this._info.recipeNo == 0u;
			this.CompleteLayer.SetActive(flag);
			if (flag)
			{
				this.EntryName.Text = TorchColorTag.PrefixedItemCategory(this._itemData, false);
				this.EntryName.Color = Color.gray;
			}
			else
			{
				this.EntryName.Text = TorchColorTag.PrefixedItemCategory(this._itemData, true);
				this.EntryName.Color = Color.white;
			}
		}

		public void Refresh()
		{
			// refreshCraftPanel calls Refresh on every slot, including cleared ones, and
			// refreshImpl dereferences _info, so empty slots have to stop here.
			if (this._info == null)
			{
				return;
			}
			this.refreshImpl();
		}
	}

	[Serializable]
	public class MaterialIcon
	{
		public SpriteText CurrCount;

		public Transform IconPlaceholder;

		protected TorchItemDef.ItemData _itemData;

		public TorchItemDef.ItemData ItemData
		{
			get
			{
				return this._itemData;
			}
		}

		public virtual void Clear()
		{
			this._itemData = null;
			this.CurrCount.gameObject.SetActive(false);
			InventoryController.ClearPrevIcon(this.IconPlaceholder);
		}

		public void Show(TorchItemDef.ItemData data)
		{
			this._itemData = data;
			InventoryController.CreateAndPlaceInvenIcon(this.IconPlaceholder, this._itemData, TorchItemDef.ItemIconType.IconType_Inven);
		}

		public void Refresh(uint stackCount)
		{
			this.CurrCount.Text = stackCount.ToString();
			this.CurrCount.gameObject.SetActive(true);
		}

		public void Refresh(uint curr, uint max, Color normalColor, Color insufficientColor)
		{
			// The count turns the insufficient color only when curr is below max. For example, 3/5
			// is red, while 5/5 and 7/5 keep the normal color.
			this.CurrCount.SetColor((curr < max) ? insufficientColor : normalColor);
			this.CurrCount.Text = string.Format("{0}/{1}", curr, max);
			this.CurrCount.gameObject.SetActive(true);
		}
	}

	[Serializable]
	public class MaterialEntry : CraftController.MaterialIcon
	{
		public TileButtonHandler EntryButton;

		public GameObject SelectOverlay;

		private ItemInfo _itemInfo;

		private bool _sufficient;

		private bool _assigned;

		public ItemInfo ItemInfo
		{
			get
			{
				return this._itemInfo;
			}
		}

		public bool Assigned
		{
			get
			{
				return this._assigned;
			}
		}

		public bool Sufficient
		{
			get
			{
				return this._sufficient;
			}
		}

		public override void Clear()
		{
			base.Clear();
			this._itemInfo = null;
			this._assigned = false;
			// An empty slot counts as sufficient.
			this._sufficient = true;
			this.SelectOverlay.SetActive(false);
			this.EntryButton.Text = "--/--";
			this.EntryButton.spriteText.Color = Color.gray;
		}

		public void ShowRecipe(ItemInfo info)
		{
			ItemInfo selCharItem = PridaRix.JDGameData.GetSelCharItem(info.itemType);
			// The owned amount is the stack of the selected character's item of this type, or 0 if
			// the character has none.
			uint num = (uint)((selCharItem == null) ? 0 : selCharItem.stackCount);
			this.Show(PridaRix.JDItemTable.GetItemData(info.itemType));
			this.Refresh(num);
			this._itemInfo = info;
			// The count label shows the full owned amount, but the button text is capped at the
			// requirement. For example, owning 12 with 5 required shows 12 on the label and a
			// green "5/5". Owning 2 shows a red "2/5", and Sufficient becomes false.
			this._sufficient = (num >= info.stackCount);
			this._assigned = true;
			if (this._sufficient)
			{
				this.EntryButton.Text = string.Format("{0}/{1}", info.stackCount, info.stackCount);
			}
			else
			{
				this.EntryButton.Text = string.Format("{0}/{1}", num, info.stackCount);
			}
			this.EntryButton.spriteText.Color = ((!this._sufficient) ? Color.red : Color.green);
		}

		public void ShowInven(TorchItemDef.ItemData data, uint stackCount)
		{
			this.Show(data);
			this.Refresh(stackCount);
			this._itemInfo = null;
			this._sufficient = true;
			this._assigned = true;
			this.SelectOverlay.SetActive(false);
			this.EntryButton.Text = "--/--";
			this.EntryButton.spriteText.Color = Color.gray;
		}
	}

	[Serializable]
	public class ChangeRecipe
	{
		public CraftController.MaterialIcon FromMat;

		public CraftController.MaterialIcon ToMat;

		public TileButtonHandler ChangeButton;

		public SpriteText ChangeButtonText;

		public SpriteText Price;

		public int SlotNo;

		private RecipeInfo _info;

		public RecipeInfo Info
		{
			get
			{
				return this._info;
			}
		}

		public void Clear(string text)
		{
			this._info = null;
			this.FromMat.Clear();
			this.ToMat.Clear();
			// The label is attached to the button only for the SetButtonEnabled call and detached
			// right after. Its text is then set directly on the label.
			this.ChangeButton.spriteText = this.ChangeButtonText;
			UIUtility.SetButtonEnabled(this.ChangeButton, false);
			this.ChangeButton.spriteText = null;
			this.ChangeButtonText.Text = text;
			this.Price.gameObject.SetActive(false);
		}

		public void Show(RecipeInfo info, string text)
		{
			this._info = info;
			this.FromMat.Show(PridaRix.JDItemTable.GetItemData(info.materials[0].itemType));
			this.ToMat.Show(PridaRix.JDItemTable.GetItemData(info.itemInfo.itemType));
			this.ToMat.Refresh(info.itemInfo.stackCount);
			this.ChangeButton.spriteText = this.ChangeButtonText;
			UIUtility.SetButtonEnabled(this.ChangeButton, true);
			this.ChangeButton.spriteText = null;
			// The extra empty line appears only while the price label is shown, which matches the
			// start button in refreshCraftPanel.
			this.ChangeButtonText.Text = text + "\n ";
			this.Price.gameObject.SetActive(true);
			UIUtility.SetTextWithIconOnLeft(this.Price, info.goldCost);
		}

		public void Refresh(uint gold)
		{
			// Cleared rows have no recipe and are skipped. Otherwise the owned count of the source
			// material is compared with the amount the recipe needs, so a shortage shows in red.
			if (this._info != null)
			{
				uint count = (uint)PridaRix.JDGameData.GetItemCount(this.FromMat.ItemData.id);
				uint stackCount = this._info.materials[0].stackCount;
				this.FromMat.Refresh(count, stackCount, Color.white, Color.red);
			}
		}
	}

	[Serializable]
	public class ChangeMaterial : CraftController.MaterialIcon
	{
		public BatchAnimationController Anim;
	}

	/// <summary>
	/// The minimum number of seconds between fetches that are not forced. processUpdateCraftList
	/// uses the same value as a literal, so change both together.
	/// </summary>
	private const float LIST_UPDATE_INTERVAL = 5f;

	public EZScreenPlacement _anchorLeft;

	public EZScreenPlacement _anchorRight;

	public AnchoredManipulator[] _anchored;

	public GameObject _animRootLeft;

	public GameObject _animRootRight;

	/// <summary>
	/// Server slot numbers 1 through Length map to indexes 0 through Length-1. Higher slot numbers
	/// belong to _cdChangeRecipes.
	/// </summary>
	public CraftController.CraftEntry[] _craftEntries;

	public GameObject _craftSelectFrame;

	public SpriteText _craftRefreshValue;

	public SpriteText _entryRefreshPrice;

	public Transform _rightLeft;

	public Transform _rightCenter;

	public ItemDetailDialogController.DetailPanel _detailPanel;

	public CraftController.MaterialEntry[] _materialEntries;

	public GameObject _materialDescPanel;

	public SpriteText _materialDescTitle;

	public SpriteText _materialDescDesc;

	public SpriteText _craftInfoDesc;

	public TileButtonHandler _startCraftButton;

	public SpriteText _startCraftPrice;

	public DialogBackgroundHelper _craftDialogContent;

	public SpriteText _cdItemName;

	public SpriteText _cdGSValue;

	public SpriteText _cdItemValueTitle;

	public SpriteText _cdItemValue;

	public AutoSimpleSprite _cdGradeBackground;

	public Transform _cdIconPlaceholder;

	public DialogBackgroundHelper _changeDialogContent;

	public CraftController.ChangeRecipe[] _cdChangeRecipes;

	public UIListItemContainer _cdRecipeContainer;

	public CraftController.ChangeMaterial[] _cdMaterialIcons;

	/// <summary>
	/// The refresh confirmation dialog. It is non-null while that dialog is open, and
	/// onButtonRefresh ignores presses until it closes.
	/// </summary>
	private DialogBackground _tempDB;

	/// <summary>
	/// The Time.time of the last successful list fetch. Both the fetch throttle and the end of the
	/// countdown use it.
	/// </summary>
	private float _lastListUpdateTime;

	/// <summary>
	/// True from the start of a list or craft request until its answer arrives. onButtonRefresh and
	/// onButtonCraft ignore presses while it is set.
	/// </summary>
	private bool _inTransaction;

	/// <summary>
	/// The Time.time at which the server says the list will refresh. processRefreshTimer counts
	/// down to it.
	/// </summary>
	private float _nextRefreshTime;

	/// <summary>
	/// The open time from the last list answer. It is sent back with every craft request.
	/// </summary>
	private uint _craftOpenTime;

	private CraftController.CraftEntry _selectedCraftEntry;

	private CraftController.MaterialEntry _selectedMaterialEntry;

	/// <summary>
	/// The menu phase and stop flag in effect before Show(true). Show(false) restores them.
	/// </summary>
	private bool _lastMenuPhase;

	private bool _lastIsStopPlaying;

	private void Awake()
	{
		// The start button gets a trailing empty line here. refreshCraftPanel later sets its text
		// again depending on whether a price is shown.
		TorchStringTable instance = TorchStringTable.Instance;
		this._materialDescTitle.Text = string.Empty;
		this._startCraftButton.Text = instance.GetString("craft_start_now", true) + "\n ";
		CraftController.CraftEntry[] craftEntries = this._craftEntries;
		for (int i = 0; i < craftEntries.Length; i++)
		{
			CraftController.CraftEntry craftEntry = craftEntries[i];
			craftEntry.Clear();
		}
		CraftController.MaterialEntry[] materialEntries = this._materialEntries;
		for (int j = 0; j < materialEntries.Length; j++)
		{
			CraftController.MaterialEntry materialEntry = materialEntries[j];
			// Each material button sends its pointer events to onMaterialInput, which finds the
			// entry by comparing the target object.
			materialEntry.EntryButton.AddInputDelegate(new EZInputDelegate(this.onMaterialInput));
		}
		UIUtility.SetTextWithIconOnLeft(this._entryRefreshPrice, PriceTable.CraftListRefresh_Gem);
	}

	/// <summary>
	/// Places the right-hand columns according to the distance between the two screen anchors, then
	/// repositions every anchored child against the new layout.
	/// </summary>
	private void showCraft()
	{
		base.gameObject.SetActive(true);
		this._craftSelectFrame.SetActive(false);
		this._materialDescPanel.SetActive(false);
		this._anchorLeft.PositionOnScreenRecursively();
		this._anchorRight.PositionOnScreenRecursively();
		float leftX = this._anchorLeft.transform.localPosition.x - this._anchorLeft.screenPos.x;
		float rightX = this._anchorRight.transform.localPosition.x - this._anchorRight.screenPos.x;
		float screenWidth = rightX - leftX;
		// The usable width minus 382, the same distance the animations slide the left root by. For
		// example, anchors 1024 apart give rightWidth = 642, so the centre column goes to -321, the left
		// column to -642, and the description wraps at 374.
		float rightWidth = screenWidth - 382f;
		Vector3 localPosition = this._rightCenter.localPosition;
		this._rightCenter.localPosition = new Vector3(-rightWidth / 2f, localPosition.y, localPosition.z);
		localPosition = this._rightLeft.localPosition;
		this._rightLeft.localPosition = new Vector3(-rightWidth, localPosition.y, localPosition.z);
		this._craftInfoDesc.maxWidth = rightWidth - 268f;
		// The same text is assigned again after maxWidth changes so the label is laid out with the
		// new width.
		this._craftInfoDesc.Text = this._craftInfoDesc.Text;
		AnchoredManipulator[] anchored = this._anchored;
		for (int i = 0; i < anchored.Length; i++)
		{
			AnchoredManipulator anchoredManipulator = anchored[i];
			anchoredManipulator.Position();
		}
	}

	/// <summary>
	/// Opening and closing both stop the countdown first, so at most one countdown coroutine is
	/// running when a new one starts.
	/// </summary>
	public override void Show(bool show, bool withAnim)
	{
		JDConfig instance = JDConfig.Instance;
		if (show)
		{
			base.gameObject.SetActive(true);
			// The current phase is saved before SetMenuPhase changes it, so the hide branch can
			// restore it.
			this._lastMenuPhase = instance.MenuPhase;
			this._lastIsStopPlaying = instance.IsStopPlaying;
			instance.SetMenuPhase(true, true);
			// Dialogs left open from an earlier visit are closed before the layout is rebuilt.
			if (this._craftDialogContent.DB != null)
			{
				this._craftDialogContent.Hide();
			}
			if (this._changeDialogContent.DB != null)
			{
				this._changeDialogContent.Hide();
			}
			if (this._tempDB != null)
			{
				DialogBackground.DEFAULT_CALLBACK(this._tempDB);
				this._tempDB = null;
			}
			this.showCraft();
			this._detailPanel.Clear();
			this.stopRefreshTimer();
			// This fetch is not forced. If the last fetch was less than 5 seconds ago, the stored
			// list is reused, but a default recipe is still selected and the countdown is still
			// restarted.
			base.StartCoroutine(this.processUpdateCraftList(false));
			if (withAnim)
			{
				base.StartCoroutine(this.processShowAnimation());
			}
			else
			{
				SceneManager.PlaceLocalPCForUI(null, false);
				this.initAnimation();
			}
		}
		else
		{
			this.stopRefreshTimer();
			this.clearCraftSelect();
			instance.SetMenuPhase(this._lastMenuPhase, this._lastIsStopPlaying);
			// The local character is moved back to the village only when no other bottom menu is
			// still open.
			if (!TopMenuController.HaveBottomMenu())
			{
				SceneManager.PlaceLocalPCForVillage(true);
			}
			if (withAnim)
			{
				base.StartCoroutine(this.processHideAnimation());
			}
			else
			{
				base.gameObject.SetActive(false);
			}
			PridaRix.JDGameData.NewCraft = false;
			RalraTialageController.UpdateNotify();
		}
	}

	private void clearCraftSelect()
	{
		this._selectedCraftEntry = null;
		CraftController.MaterialEntry[] materialEntries = this._materialEntries;
		for (int i = 0; i < materialEntries.Length; i++)
		{
			CraftController.MaterialEntry materialEntry = materialEntries[i];
			materialEntry.Clear();
		}
	}

	/// <summary>
	/// Rebuilds the material slots, the detail panel and the start button from the selected slot.
	/// Crafting needs a selected slot that is not completed and enough of every recipe material
	/// among the five listed types. Recipe materials of any other type are neither shown nor
	/// checked.
	/// </summary>
	private void refreshCraftPanel()
	{
		TorchStringTable instance = TorchStringTable.Instance;
		bool hasSelection = this._selectedCraftEntry != null;
		bool canCraft = hasSelection;
		CraftController.CraftEntry[] craftEntries = this._craftEntries;
		for (int i = 0; i < craftEntries.Length; i++)
		{
			CraftController.CraftEntry craftEntry = craftEntries[i];
			craftEntry.Refresh();
		}
		this._craftSelectFrame.SetActive(hasSelection);
		if (hasSelection)
		{
			UIUtility.MoveToTransform2D(this._craftSelectFrame.transform, this._selectedCraftEntry.GradeBackground.transform);
			canCraft = (canCraft && !this._selectedCraftEntry.Completed);
			int slot = 0;
			uint[] materialTypes = new uint[]
			{
				3010000u,
				3020000u,
				3030000u,
				3040000u,
				3050000u
			};
			// Slots are filled in the fixed order of the type list. For example, if the recipe
			// needs the first and third types, slot 0 shows a requirement, slot 1 shows only the
			// owned count of the second type, and slot 2 shows the next requirement. Slots past
			// the fifth are cleared below.
			for (int j = 0; j < materialTypes.Length; j++)
			{
				uint itemType = materialTypes[j];
				if (slot >= this._materialEntries.Length)
				{
					break;
				}
				ItemInfo itemInfo = null;
				List<ItemInfo> materials = this._selectedCraftEntry.Info.materials;
				for (int k = 0; k < materials.Count; k++)
				{
					ItemInfo material = materials[k];
					if (material.itemType == itemType)
					{
						itemInfo = material;
						break;
					}
				}
				if (itemInfo != null)
				{
					CraftController.MaterialEntry materialEntry = this._materialEntries[slot++];
					materialEntry.ShowRecipe(itemInfo);
					canCraft = (canCraft && materialEntry.Sufficient);
				}
				else
				{
					TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemType);
					itemInfo = PridaRix.JDGameData.GetSelCharItem(itemType);
					this._materialEntries[slot++].ShowInven(itemData, (itemInfo != null) ? itemInfo.stackCount : 0u);
				}
			}
			for (; slot < this._materialEntries.Length; slot++)
			{
				this._materialEntries[slot].Clear();
			}
			// If the character has an item equipped in the same category, the detail panel
			// compares the two. Otherwise it shows only the crafted item.
			ItemInfo selCharEquipedItem = PridaRix.JDGameData.GetSelCharEquipedItem(this._selectedCraftEntry.ItemData.category);
			// The optional-option line is shown only when the recipe allows at least one option.
			// It is formatted with that count.
			this._detailPanel.OptionalOption = ((this._selectedCraftEntry.Info.maxOptionCount <= 0u) ? string.Empty : string.Format(instance.GetString("craft_optional_option_f", true), this._selectedCraftEntry.Info.maxOptionCount));
			if (selCharEquipedItem != null)
			{
				this._detailPanel.ShowCompared(this._selectedCraftEntry.Info.itemInfo, selCharEquipedItem);
			}
			else
			{
				this._detailPanel.Show(this._selectedCraftEntry.Info.itemInfo);
			}
		}
		else
		{
			CraftController.MaterialEntry[] materialEntries = this._materialEntries;
			for (int l = 0; l < materialEntries.Length; l++)
			{
				CraftController.MaterialEntry materialEntry2 = materialEntries[l];
				materialEntry2.Clear();
			}
			this._detailPanel.Clear();
		}
		UIUtility.SetButtonEnabled(this._startCraftButton, canCraft);
		this._startCraftPrice.gameObject.SetActive(canCraft);
		// The price label and the trailing empty line in the button text appear only when crafting
		// is possible.
		if (canCraft)
		{
			this._startCraftButton.Text = instance.GetString("craft_start_now", true) + "\n ";
			UIUtility.SetTextWithIconOnLeft(this._startCraftPrice, this._selectedCraftEntry.Info.goldCost);
		}
		else
		{
			this._startCraftButton.Text = instance.GetString("craft_start_now", true);
		}
	}

	private void onCraftEntryImpl(int index)
	{
		CraftController.CraftEntry craftEntry = this._craftEntries[index];
		// Tapping the slot that is already selected, or an empty slot, does nothing and skips a
		// full panel rebuild.
		if (this._selectedCraftEntry == craftEntry || craftEntry.Info == null)
		{
			return;
		}
		this._selectedCraftEntry = craftEntry;
		this.refreshCraftPanel();
	}

	/// <summary>
	/// Each slot button handler passes its fixed index to onCraftEntryImpl.
	/// </summary>
	private void onCraftEntry1()
	{
		this.onCraftEntryImpl(0);
	}

	private void onCraftEntry2()
	{
		this.onCraftEntryImpl(1);
	}

	private void onCraftEntry3()
	{
		this.onCraftEntryImpl(2);
	}

	private void onCraftEntry4()
	{
		this.onCraftEntryImpl(3);
	}

	private void onButtonRefresh()
	{
		if (this._tempDB != null || this._inTransaction)
		{
			return;
		}
		// The gem balance is checked before the confirmation dialog opens, so a player who cannot
		// pay never sees it.
		if (PridaRix.JDGameData.Gem < PriceTable.CraftListRefresh_Gem)
		{
			ErrorDialog.ShowNotEnoughGem();
			return;
		}
		TorchStringTable instance = TorchStringTable.Instance;
		this._tempDB = DialogBackground.CreateClassicDialogBackground();
		this._tempDB._TitleText.Text = instance.GetString("craft_refresh_now", true);
		this._tempDB._ContentText.Text = string.Format(instance.GetString("craft_refresh_dialog_content", true), PriceTable.CraftListRefresh_Gem);
		this._tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(instance.GetString("cancel", true), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
			new DialogBackground.ButtonInfo(instance.GetString("ok", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null)
		};
		this._tempDB._Callback = delegate(DialogBackground db)
		{
			// The result is read before the dialog is closed. _tempDB is cleared so the button
			// works again before the forced fetch starts.
			string result = db.Result;
			DialogBackground.DEFAULT_CALLBACK(db);
			this._tempDB = null;
			if (result.Equals("DIALOG_BACKGROUND_YES"))
			{
				this.stopRefreshTimer();
				base.StartCoroutine(this.processUpdateCraftList(true));
			}
		};
		this._tempDB.Apply();
		this._tempDB.Show(false);
	}

	private void onButtonCraft()
	{
		// Ignores the press while a request is pending, when nothing is selected, or while the
		// confirmation dialog is already open.
		if (this._inTransaction || this._selectedCraftEntry == null || this._craftDialogContent.DB != null)
		{
			return;
		}
		TorchStringTable instance = TorchStringTable.Instance;
		RecipeInfo info = this._selectedCraftEntry.Info;
		TorchItemDef.ItemData itemData = this._selectedCraftEntry.ItemData;
		ItemInfo itemInfo = info.itemInfo;
		this._cdItemName.Text = TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true);
		this._cdGSValue.Text = itemInfo.itemLevel.ToString();
		if (itemData.IsWeapon())
		{
			this._cdItemValue.gameObject.SetActive(true);
			this._cdItemValueTitle.gameObject.SetActive(true);
			this._cdItemValueTitle.Text = instance.GetString("inven_dialog_detail_dps", true);
			// Adding 0.5 before the int cast rounds to the nearest whole number. For example, 41.6
			// becomes 42.1 and then 42.
			this._cdItemValue.Text = ((int)(itemData.GetDisplayValue(itemInfo, false, true, TorchItemDef.ItemCategory.None) + 0.5f)).ToString();
		}
		else if (itemData.IsCloth())
		{
			this._cdItemValue.gameObject.SetActive(true);
			this._cdItemValueTitle.gameObject.SetActive(true);
			this._cdItemValueTitle.Text = instance.GetString("inven_dialog_detail_armor", true);
			this._cdItemValue.Text = ((int)(itemData.GetDisplayValue(itemInfo, false, true, TorchItemDef.ItemCategory.None) + 0.5f)).ToString();
		}
		else
		{
			string text = string.Empty;
			string text2 = string.Empty;
			// Items that are neither weapons nor clothing show whatever title and value pair the
			// item data supplies. Both labels are hidden when the title is empty.
			itemData.GetDisplayTitleString(itemInfo, out text, out text2, false, TorchItemDef.ItemCategory.None);
			if (string.IsNullOrEmpty(text))
			{
				this._cdItemValue.gameObject.SetActive(false);
				this._cdItemValueTitle.gameObject.SetActive(false);
			}
			else
			{
				this._cdItemValue.gameObject.SetActive(true);
				this._cdItemValueTitle.gameObject.SetActive(true);
				this._cdItemValueTitle.Text = text;
				this._cdItemValue.Text = text2;
			}
		}
		InventoryController.CreateAndPlaceInvenIcon(this._cdIconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
		this._cdGradeBackground.TileIndex = (int)itemData.grade;
		this._craftDialogContent.Show(new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(instance.GetString("cancel", true), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
			new DialogBackground.ButtonInfo(instance.GetString("craft_start_now", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GOLD, info.goldCost.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null)
		}, delegate(DialogBackground db)
		{
			string result = db.Result;
			this._craftDialogContent.Hide();
			if (result.Equals("DIALOG_BACKGROUND_YES"))
			{
				// Gold is checked only after the player confirms, against the cost of the recipe
				// captured when the dialog opened.
				if (PridaRix.JDGameData.Gold < info.goldCost)
				{
					ErrorDialog.ShowNotEnoughGold();
					return;
				}
				base.StartCoroutine(this.processCraftRequest(info, false));
			}
		}, false);
	}

	/// <summary>
	/// The description panel stays open only while a material button is held down. A press on an
	/// assigned button opens it at that button, and release, tap or release-off on the same button
	/// closes it. A press on an unassigned button stops the search without opening anything.
	/// </summary>
	private void onMaterialInput(ref POINTER_INFO pt)
	{
		POINTER_INFO.INPUT_EVENT evt = pt.evt;
		if (evt != POINTER_INFO.INPUT_EVENT.PRESS)
		{
			if (evt == POINTER_INFO.INPUT_EVENT.RELEASE || evt == POINTER_INFO.INPUT_EVENT.TAP || evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
			{
				if (this._selectedMaterialEntry != null && pt.targetObj == this._selectedMaterialEntry.EntryButton)
				{
					this._materialDescPanel.SetActive(false);
					this._selectedMaterialEntry.SelectOverlay.SetActive(false);
					this._selectedMaterialEntry = null;
				}
			}
		}
		else
		{
			CraftController.MaterialEntry[] materialEntries = this._materialEntries;
			for (int i = 0; i < materialEntries.Length; i++)
			{
				CraftController.MaterialEntry materialEntry = materialEntries[i];
				if (pt.targetObj == materialEntry.EntryButton)
				{
					if (materialEntry.Assigned)
					{
						TorchStringTable instance = TorchStringTable.Instance;
						this._selectedMaterialEntry = materialEntry;
						materialEntry.SelectOverlay.SetActive(true);
						UIUtility.MoveToTransform2D(this._materialDescPanel.transform, materialEntry.EntryButton.transform);
						this._materialDescPanel.SetActive(true);
						this._materialDescTitle.Text = TorchColorTag.PrefixedColorItemNameOnly(materialEntry.ItemData, materialEntry.ItemInfo);
						// The description is looked up with the item name plus "_desc" as the key.
						this._materialDescDesc.Text = instance.GetString(string.Format("{0}_desc", materialEntry.ItemData.name), true);
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Updates the required and owned counts on every change row and the owned count on every
	/// material icon. When info is given, the icon whose item id equals info's item type plays its
	/// animation to mark the material just produced.
	/// </summary>
	private void refreshChangeMat(ItemInfo info = null)
	{
		uint gold = PridaRix.JDGameData.Gold;
		CraftController.ChangeRecipe[] cdChangeRecipes = this._cdChangeRecipes;
		for (int i = 0; i < cdChangeRecipes.Length; i++)
		{
			CraftController.ChangeRecipe changeRecipe = cdChangeRecipes[i];
			changeRecipe.Refresh(gold);
		}
		CraftController.ChangeMaterial[] cdMaterialIcons = this._cdMaterialIcons;
		for (int j = 0; j < cdMaterialIcons.Length; j++)
		{
			CraftController.ChangeMaterial changeMaterial = cdMaterialIcons[j];
			TorchItemDef.ItemData itemData = changeMaterial.ItemData;
			if (itemData == null)
			{
				changeMaterial.Clear();
			}
			else
			{
				changeMaterial.Refresh((uint)PridaRix.JDGameData.GetItemCount(itemData.id));
				if (info != null && itemData.id == info.itemType)
				{
					changeMaterial.Anim.BatchPlay(0f);
				}
			}
		}
	}

	private void refreshMaterial(ItemInfo info)
	{
		CraftController.ChangeMaterial[] cdMaterialIcons = this._cdMaterialIcons;
		for (int i = 0; i < cdMaterialIcons.Length; i++)
		{
			CraftController.ChangeMaterial changeMaterial = cdMaterialIcons[i];
			TorchItemDef.ItemData itemData = changeMaterial.ItemData;
			if (itemData != null && itemData.id == info.itemType)
			{
				changeMaterial.Refresh(info.stackCount);
				changeMaterial.Anim.BatchPlay(0f);
				break;
			}
		}
	}

	/// <summary>
	/// Fills the dialog's material icons with the five types in fixed order, clears any extra
	/// icons, and updates all counts before showing the dialog. A second press while the dialog is
	/// open does nothing.
	/// </summary>
	private void onChangeMatButton()
	{
		if (this._changeDialogContent.DB != null)
		{
			return;
		}
		int num = 0;
		uint[] array = new uint[]
		{
			3010000u,
			3020000u,
			3030000u,
			3040000u,
			3050000u
		};
		for (int i = 0; i < array.Length; i++)
		{
			uint itemType = array[i];
			if (num < this._cdMaterialIcons.Length)
			{
				this._cdMaterialIcons[num++].Show(PridaRix.JDItemTable.GetItemData(itemType));
			}
		}
		for (; num < this._cdMaterialIcons.Length; num++)
		{
			this._cdMaterialIcons[num].Clear();
		}
		this.refreshChangeMat(null);
		this._changeDialogContent.Show(null, false);
	}

	private void onChangeMatImpl(CraftController.ChangeRecipe recipe)
	{
		if (recipe == null)
		{
			return;
		}
		// Gold is checked on the client before the request, and the request is sent as a material
		// conversion, so processCraftRequest refreshes the dialog instead of playing the craft
		// effect.
		if (recipe.Info.goldCost > PridaRix.JDGameData.Gold)
		{
			ErrorDialog.ShowNotEnoughGold();
			return;
		}
		base.StartCoroutine(this.processCraftRequest(recipe.Info, true));
	}

	/// <summary>
	/// The change-row handlers each pass their fixed row index.
	/// </summary>
	private void onChangeMatButton0()
	{
		this.onChangeMatImpl(this._cdChangeRecipes[0]);
	}

	private void onChangeMatButton1()
	{
		this.onChangeMatImpl(this._cdChangeRecipes[1]);
	}

	private void onChangeMatButton2()
	{
		this.onChangeMatImpl(this._cdChangeRecipes[2]);
	}

	private void onChangeMatButton3()
	{
		this.onChangeMatImpl(this._cdChangeRecipes[3]);
	}

	private void onChangeMatButton4()
	{
		this.onChangeMatImpl(this._cdChangeRecipes[4]);
	}

	private void onChangeMatButton5()
	{
		this.onChangeMatImpl(this._cdChangeRecipes[5]);
	}

	private void onChangeMatButton6()
	{
		this.onChangeMatImpl(this._cdChangeRecipes[6]);
	}

	private void stopRefreshTimer()
	{
		this._craftRefreshValue.Text = "--:--";
		// StopCoroutine with a name only stops coroutines started with the string overload. That
		// is why processRefreshTimer is always started by name.
		base.StopCoroutine("processRefreshTimer");
	}

	/// <summary>
	/// Shows the time left as mm:ss once a second. For example, 125 seconds shows "02:05". Because
	/// the cast truncates, the last partial second shows "00:00" for one more tick. When the time
	/// runs out, it waits until at least 5 seconds have passed since the last fetch, then fetches
	/// again without forcing. That fetch starts a fresh countdown at its end.
	/// </summary>
	private IEnumerator processRefreshTimer()
	{
		for (;;)
		{
			int restSec = (int)(this._nextRefreshTime - Time.time);
			if (restSec < 0)
			{
				break;
			}
			this._craftRefreshValue.Text = string.Format("{0:00}:{1:00}", restSec / 60, restSec % 60);
			yield return new WaitForSeconds(1f);
		}
		this._craftRefreshValue.Text = "--:--";
		// For example, if the last fetch was at 100 s and it is now 102 s, this waits 3 seconds.
		// If more than 5 seconds have already passed, it does not wait.
		yield return new WaitForSeconds(Mathf.Max(0f, this._lastListUpdateTime + LIST_UPDATE_INTERVAL - Time.time));
		yield return base.StartCoroutine(this.processUpdateCraftList(false));
		yield break;
	}

	private IEnumerator processUpdateCraftList(bool force)
	{
		// Without force, a fetch happens only when 5 seconds have passed since the last one.
		// Otherwise the stored slots are kept and only the selection and countdown below run.
		if (force || Time.time - this._lastListUpdateTime >= 5f)
		{
			this._inTransaction = true;
			this._nextRefreshTime = 0f;
			TorchSpinner.Instance.ShowSpinner(true);
			RPCContext rpc = new RPCContext();
			yield return base.StartCoroutine(Network.Instance.RPC_CraftListReq(rpc, force));
			TorchSpinner.Instance.ShowSpinner(false);
			this._inTransaction = false;
			if (rpc._errorCode == RPCContext.RPCError.None)
			{
				if (rpc._userErrorCode != 0u)
				{
					ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null, null);
					// Error exits skip the rest of the coroutine, so the countdown stays at
					// "--:--" and the selection is left as it was until another fetch runs.
					yield break;
				}
			}
			else if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false))
			{
				yield break;
			}
			CraftListAns ans = Network.Instance.Deserialize<CraftListAns>(rpc._ans);
			if (ans.errorCode != ErrorCode.None)
			{
				ErrorDialog.ShowCommonError(ans.errorCode, null, null);
				yield break;
			}
			else
			{
				// Only a forced refresh costs gems, so only its answer carries the remaining gem
				// balance.
				if (force)
				{
					PridaRix.JDGameData.Gem = ans.restGem;
					TopMenuController.UpdateStat(false);
				}
				string changeText = TorchStringTable.Instance.GetString("craft_material_change", true);
				int ceLen = this._craftEntries.Length;
				// All slots and rows are cleared first, so any slot missing from the answer stays
				// empty.
				CraftController.CraftEntry[] craftEntries = this._craftEntries;
				for (int i = 0; i < craftEntries.Length; i++)
				{
					CraftController.CraftEntry craftEntry = craftEntries[i];
					craftEntry.Clear();
				}
				CraftController.ChangeRecipe[] cdChangeRecipes = this._cdChangeRecipes;
				for (int j = 0; j < cdChangeRecipes.Length; j++)
				{
					CraftController.ChangeRecipe changeRecipe = cdChangeRecipes[j];
					changeRecipe.Clear(changeText);
				}
				// With 4 craft slots and 7 change rows: slotNo 3 goes to _craftEntries[2], slotNo
				// 6 goes to the row whose SlotNo is 6, and slotNo 0 or 12 is ignored. Change rows
				// are matched by their SlotNo field, not by index.
				foreach (RecipeInfo info in ans.recipes)
				{
					if (info.slotNo > 0u)
					{
						if ((long)info.slotNo <= (long)ceLen)
						{
							this._craftEntries[(int)(info.slotNo - 1u)].Show(info);
						}
						else if ((long)info.slotNo - (long)ceLen <= (long)this._cdChangeRecipes.Length)
						{
							int i = 0;
							while (i < this._cdChangeRecipes.Length)
							{
								CraftController.ChangeRecipe changeRecipe2 = this._cdChangeRecipes[i];
								if (changeRecipe2.SlotNo == (long)info.slotNo)
								{
									changeRecipe2.Show(info, changeText);
									break;
								}
								i++;
							}
						}
					}
				}
				// The rows' contents changed, so the list container is scanned again and scrolled
				// back to the top.
				this._cdRecipeContainer.ScanChildren();
				UIScrollList scrollList = this._cdRecipeContainer.GetScrollList();
				if (scrollList != null)
				{
					scrollList.RepositionItems();
					scrollList.ScrollToItem(this._cdRecipeContainer, 0f);
				}
				// restTime is in seconds from now. Storing it as an absolute Time.time lets
				// processRefreshTimer compute the remaining time on every tick.
				this._nextRefreshTime = Time.time + (float)ans.restTime;
				this._craftOpenTime = ans.openTime;
				this._lastListUpdateTime = Time.time;
			}
		}
		this.clearCraftSelect();
		base.StartCoroutine("processRefreshTimer");
		CraftController.CraftEntry defaultEntry = null;
		CraftController.CraftEntry[] craftEntries2 = this._craftEntries;
		for (int k = 0; k < craftEntries2.Length; k++)
		{
			CraftController.CraftEntry craftEntry2 = craftEntries2[k];
			// The default selection is the first filled slot that is not completed. If every
			// filled slot is completed, it is the first filled slot, and if all slots are empty,
			// nothing is selected.
			if (defaultEntry == null && craftEntry2.Info != null && !craftEntry2.Completed)
			{
				defaultEntry = craftEntry2;
				break;
			}
		}
		if (defaultEntry == null)
		{
			craftEntries2 = this._craftEntries;
			for (int l = 0; l < craftEntries2.Length; l++)
			{
				CraftController.CraftEntry craftEntry3 = craftEntries2[l];
				if (craftEntry3.Info != null)
				{
					defaultEntry = craftEntry3;
					break;
				}
			}
		}
		this._selectedCraftEntry = defaultEntry;
		this.refreshCraftPanel();
		yield break;
	}

	/// <summary>
	/// Sends the request with the list's open time. On success it applies the changed item stacks,
	/// adds the produced item and sets gold to the server's remaining amount. A material conversion
	/// refreshes the change dialog and the craft panel. A normal craft marks the recipe done, plays
	/// the effect and then shows the new item.
	/// </summary>
	private IEnumerator processCraftRequest(RecipeInfo info, bool isMaterial)
	{
		this._inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return base.StartCoroutine(Network.Instance.RPC_CraftReq(rpc, info.slotNo, this._craftOpenTime, info.itemInfo.itemType, info.recipeNo));
		TorchSpinner.Instance.ShowSpinner(false);
		this._inTransaction = false;
		if (rpc._errorCode == RPCContext.RPCError.None || !ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false))
		{
			CraftAns ans = Network.Instance.Deserialize<CraftAns>(rpc._ans);
			if (ans.errorCode != ErrorCode.None)
			{
				ErrorDialog.ShowCommonError(ans.errorCode, null, null);
			}
			else
			{
				foreach (ItemInfo mat in ans.changedItems)
				{
					// A zero stack removes the item by its instance id. Other stacks update the
					// character's first item of that type, and types the character does not hold
					// are skipped.
					if (mat.stackCount == 0u)
					{
						PridaRix.JDGameData.RemoveSelCharItem(mat.iid);
					}
					else
					{
						ItemInfo selCharItem = PridaRix.JDGameData.GetSelCharItem(mat.itemType);
						if (selCharItem == null)
						{
							continue;
						}
						selCharItem.stackCount = mat.stackCount;
					}
				}
				PridaRix.JDGameData.AddSelCharItem(ans.itemInfo, true);
				PridaRix.JDGameData.Gold = ans.rest;
				TopMenuController.UpdateStat(false);
				if (isMaterial)
				{
					this.refreshChangeMat(ans.itemInfo);
					this.refreshCraftPanel();
				}
				else
				{
					// Setting recipeNo to zero makes the slot Completed, so refreshCraftPanel
					// greys it out and disables the start button for it.
					info.recipeNo = 0u;
					InventoryController.MarkInvenForReload(0uL);
					this.refreshCraftPanel();
					base.StartCoroutine(EnchantEffectController.ProcessShow());
					// Waits frame by frame for as long as CurrentEffectIsStop returns true, then
					// opens the item detail and queues the success notice.
					while (EnchantEffectController.CurrentEffectIsStop())
					{
						yield return null;
					}
					ItemDetailDialogController.ShowDetailForCharDetail(ans.itemInfo, null);
					NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("craft_dialog_sucess", true), NoticeManager.NoticeType.e_Etc, 2f);
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Changes only the local x position and keeps y and z.
	/// </summary>
	private static void setTransformX(GameObject obj, float x)
	{
		Vector3 localPosition = obj.transform.localPosition;
		localPosition.x = x;
		obj.transform.localPosition = localPosition;
	}

	/// <summary>
	/// Puts both animated roots at their resting x of 0, as they are when no animation is running.
	/// </summary>
	private void initAnimation()
	{
		CraftController.setTransformX(this._animRootLeft, 0f);
		CraftController.setTransformX(this._animRootRight, 0f);
	}

	/// <summary>
	/// The left root stays at -382 for 0.2 s, slides to 0 over 0.15 s, then overshoots with a punch
	/// of amplitude 60 until 1.2 s. The right root starts one usable width to the right and slides
	/// to 0 between 0.1 s and 0.25 s. Input is locked for the whole animation.
	/// </summary>
	private IEnumerator processShowAnimation()
	{
		float screenWidth = this._anchorRight.transform.localPosition.x - this._anchorLeft.transform.localPosition.x;
		UIManager.instance.LockInput();
		EZAnimation.Interpolator leftPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
		EZAnimation.Interpolator leftPunchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);
		EZAnimation.Interpolator rightPosAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
		float accumTime = 0f;
		float rightStart = screenWidth - 382f;
		while (accumTime < 1.2f)
		{
			if (accumTime < 0.2f)
			{
				CraftController.setTransformX(this._animRootLeft, -382f);
			}
			else if (accumTime < 0.35f)
			{
				CraftController.setTransformX(this._animRootLeft, leftPosAnimInterp(accumTime - 0.2f, -382f, 382f, 0.15f));
			}
			else
			{
				CraftController.setTransformX(this._animRootLeft, leftPunchAnimInterp(accumTime - 0.35f, 0f, 60f, 0.85f));
			}
			if (accumTime < 0.1f)
			{
				CraftController.setTransformX(this._animRootRight, rightStart);
			}
			else if (accumTime < 0.25f)
			{
				CraftController.setTransformX(this._animRootRight, rightPosAnimInterp(accumTime - 0.1f, rightStart, -rightStart, 0.15f));
			}
			else
			{
				CraftController.setTransformX(this._animRootRight, 0f);
			}
			yield return null;
			// Each step is capped at 1/30 s, so a long frame slows the animation down instead of
			// skipping its early phases.
			accumTime += Mathf.Min(Time.deltaTime, 0.0333333351f);
		}
		// The roots snap to their resting positions before the top menu is told the animation has
		// finished and input is unlocked.
		this.initAnimation();
		TopMenuController.OnBottomMenuAnimationDone();
		UIManager.instance.UnlockInput();
		yield break;
	}

	/// <summary>
	/// The right root slides out over the first 0.15 s. The left root waits 0.1 s and then slides
	/// to -382 over 0.15 s. The object is deactivated only after both have finished and input is
	/// unlocked.
	/// </summary>
	private IEnumerator processHideAnimation()
	{
		float screenWidth = this._anchorRight.transform.localPosition.x - this._anchorLeft.transform.localPosition.x;
		UIManager.instance.LockInput();
		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
		float accumTime = 0f;
		float rightEnd = screenWidth - 382f;
		while (accumTime < 0.25f)
		{
			if (accumTime < 0.1f)
			{
				CraftController.setTransformX(this._animRootLeft, 0f);
			}
			else
			{
				CraftController.setTransformX(this._animRootLeft, posAnimInterp(accumTime - 0.1f, 0f, -382f, 0.15f));
			}
			if (accumTime < 0.15f)
			{
				CraftController.setTransformX(this._animRootRight, posAnimInterp(accumTime, 0f, rightEnd, 0.15f));
			}
			else
			{
				CraftController.setTransformX(this._animRootRight, rightEnd);
			}
			yield return null;
			accumTime += Mathf.Min(Time.deltaTime, 0.0333333351f);
		}
		UIManager.instance.UnlockInput();
		base.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Opens this menu through the top menu's bottom-menu stack, which then calls Show on it.
	/// </summary>
	public static void ShowCraft()
	{
		TopMenuController.PushBottomMenu<CraftController>("Menu_Craft", "UISTACK_CRAFT", null, 0f, false);
	}
}
