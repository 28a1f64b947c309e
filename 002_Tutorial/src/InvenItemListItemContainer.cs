using System;
using UnityEngine;
using obritia.Common;

/// <summary>
/// One row of an item list: CountPerLine item panels, Top and Bottom. Each panel shows one item and
/// reports a tap on it through ClickHandler; the lists keep the selection and check marks.
/// </summary>
public class InvenItemListItemContainer : UIListItemContainer
{
	public const int CountPerLine = 2;

	public delegate void ClickCallback(InvenItemListItemContainer container, InvenItemInfo clicked);

	[Serializable]
	public class InvenItemInfo
	{
		public UIButton Panel;
		public AutoSimpleSprite GradeBackground;
		public Transform IconPlaceholder;
		public SpriteText LevelText;
		public SpriteText CountText;
		public SpriteText MagicText;
		public GameObject EquippedMark;
		public GameObject LockMark;
		public GameObject NewMark;
		public GameObject RepairMark;
		public GameObject SelectedFrame;
		public GameObject CheckMark;
		public GameObject InfoLayer;

		[NonSerialized]
		public InvenItemListItemContainer Parent;

		ItemInfo _itemInfo;
		TorchItemDef.ItemData _itemData;
		bool _selected;
		bool _checked;

		public ItemInfo ItemInfo { get { return _itemInfo; } }
		public TorchItemDef.ItemData ItemData { get { return _itemData; } }

		/// <summary>
		/// The icon object now under this panel's placeholder, or null.
		/// </summary>
		public Transform Icon
		{
			get { return (IconPlaceholder != null && IconPlaceholder.childCount > 0) ? IconPlaceholder.GetChild(0) : null; }
		}

		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				setActive(SelectedFrame, value);
				if (!value)
					setActive(InfoLayer, false);
			}
		}

		public bool Checked
		{
			get { return _checked; }
			set
			{
				_checked = value;
				setActive(CheckMark, value);
			}
		}

		public bool Contains(ItemInfo info)
		{
			return _itemInfo != null && info != null && (_itemInfo == info || (info.iid > 0 && _itemInfo.iid == info.iid));
		}

		/// <summary>
		/// Shows the item. A given icon (taken from another panel) is moved under this panel's
		/// placeholder; without one a new icon is made for the item.
		/// </summary>
		public void Show(ItemInfo itemInfo, TorchItemDef.ItemData itemData, Transform icon = null)
		{
			_itemInfo = itemInfo;
			_itemData = itemData;
			if (Panel != null)
				Panel.gameObject.SetActive(true);

			if (icon != null && IconPlaceholder != null)
			{
				InventoryController.ClearPrevIcon(IconPlaceholder);
				icon.parent = IconPlaceholder;
				icon.localPosition = Vector3.zero;
				icon.localRotation = Quaternion.identity;
				icon.localScale = Vector3.one;
			}
			else if (IconPlaceholder != null)
			{
				InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
			}
			setActive(MagicText != null ? MagicText.gameObject : null, false);
			Refresh();
		}

		/// <summary>
		/// Redraws the marks and values of the shown item.
		/// </summary>
		public void Refresh()
		{
			if (_itemInfo == null || _itemData == null)
				return;

			if (GradeBackground != null)
				GradeBackground.TileIndex = (int)_itemData.grade;
			if (LevelText != null)
				LevelText.Text = _itemData.IsEquipable() ? string.Format("+{0}", _itemInfo.enchantLevel) : string.Empty;
			if (CountText != null)
				CountText.Text = _itemInfo.stackCount > 1 ? _itemInfo.stackCount.ToString() : string.Empty;

			setActive(EquippedMark, _itemInfo.status == ItemStatus.EQUIPED);
			setActive(LockMark, UIUtility.IsItemLock(_itemInfo.iid));
			setActive(NewMark, PridaRix.JDGameData.IsNewItem(_itemInfo.iid));
			showRepairMark();
		}

		/// <summary>
		/// Shows the share this item adds as fusion material: 1/needPieceFactor of a full fusion,
		/// halved one level below the target and quartered two levels below.
		/// </summary>
		public void ShowMagic(uint needPieceFactor, uint targetLevel)
		{
			if (_itemInfo == null || MagicText == null)
				return;

			float percent = 1f / Mathf.Max(1, needPieceFactor);
			if (_itemInfo.itemLevel == targetLevel - 1)
				percent /= 2;
			else if (_itemInfo.itemLevel == targetLevel - 2)
				percent /= 4;

			MagicText.gameObject.SetActive(true);
			MagicText.Text = string.Format("{0}%", (uint)Mathf.Ceil(percent * 100f));
		}

		public void ApplyIdentify(ItemInfo itemInfo, TorchItemDef.ItemData itemData)
		{
			Show(itemInfo, itemData);
		}

		/// <summary>The server repaired the item (its answer carries none): it is at full durability again.</summary>
		public void ApplyRepair()
		{
			if (_itemInfo != null)
				_itemInfo.durability = _itemInfo.maxDurability;
			showRepairMark();
		}

		void showRepairMark()
		{
			setActive(RepairMark, _itemInfo != null && _itemData != null && _itemData.IsEquipable()
			          && _itemInfo.durability < _itemInfo.maxDurability);
		}

		/// <summary>
		/// Selects this panel as a tap on it would (a row holds one selection), and reports it through
		/// the row's ClickHandler.
		/// </summary>
		public void Select()
		{
			if (_itemInfo == null)
				return;
			if (Parent != null)
				Parent.ClearSelect();
			Selected = true;
			if (Parent != null && Parent._showInfoLayer)
				setActive(InfoLayer, true);
			if (Parent != null && Parent.ClickHandler != null)
				Parent.ClickHandler(Parent, this);
		}

		/// <summary>
		/// Empties the panel; keepIcon false drops the icon too, true leaves it (the caller moves it).
		/// </summary>
		public void Clear(bool keepIcon = false)
		{
			_itemInfo = null;
			_itemData = null;
			Selected = false;
			Checked = false;
			if (!keepIcon && IconPlaceholder != null)
				InventoryController.ClearPrevIcon(IconPlaceholder);
			if (GradeBackground != null)
				GradeBackground.TileIndex = 0;
			if (LevelText != null)
				LevelText.Text = string.Empty;
			if (CountText != null)
				CountText.Text = string.Empty;
			setActive(MagicText != null ? MagicText.gameObject : null, false);
			setActive(EquippedMark, false);
			setActive(LockMark, false);
			setActive(NewMark, false);
			setActive(RepairMark, false);
			if (Panel != null)
				Panel.gameObject.SetActive(false);
		}

		internal void onPanelInput(ref POINTER_INFO ptr)
		{
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
				Select();
		}

		static void setActive(GameObject go, bool active)
		{
			if (go != null)
				go.SetActive(active);
		}
	}

	public InvenItemInfo Top;
	public InvenItemInfo Bottom;

	public ClickCallback ClickHandler;

	bool _showInfoLayer;

	/// <summary>
	/// Joins both panels to this row; withInfoLayer shows a panel's info layer when it is selected.
	/// </summary>
	public void Init(bool withInfoLayer)
	{
		_showInfoLayer = withInfoLayer;
		foreach (InvenItemInfo info in new InvenItemInfo[] { Top, Bottom })
		{
			info.Parent = this;
			if (info.Panel != null)
			{
				info.Panel.RemoveInputDelegate(info.onPanelInput);
				info.Panel.AddInputDelegate(info.onPanelInput);
			}
			info.Clear();
		}
	}

	public void Clear()
	{
		Top.Clear();
		Bottom.Clear();
	}

	public void ClearSelect()
	{
		Top.Selected = false;
		Bottom.Selected = false;
	}

}
