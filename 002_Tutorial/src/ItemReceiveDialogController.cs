/*
 * A popup that shows one or more received items, each in an ItemPanel. The static Show entry
 * points get the single dialog object through getCtrl, set the title and separator on the
 * DialogBackgroundHelper, size it with applyDim from the item count, open it with a close
 * callback, and then fill the panels through show. While the popup is up, JDConfig.IsStopPlaying
 * is forced true, and its earlier value is saved in _lastIsStopPlaying until hide restores it.
 * Closing through onDialogCallback hides the panels and parks the object on the UI stack under its
 * tag, where the next getCtrl finds it again. The gacha variant staggers the panel animations with
 * a coroutine.
 */
using UnityEngine;
using System.Collections;
using obritia.Common;
using TorchItemDef;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ItemReceiveDialogController : MonoBehaviour
{
    /// <summary>
    /// Callback used by ShowItemReceiveForTutorial; it runs after the dialog has closed.
    /// </summary>
    public delegate void onConfirm();
    /// <summary>
    /// One item slot of the popup: grade background, icon, coloured name, level, evolve marker and
    /// socket stones.
    /// </summary>
    [System.Serializable]
    public class ItemPanel
    {
        public SpriteTransitionHandler Anim;
        public MultiSimpleSprite GradeBackground;
        public SpriteText Name;
        public Transform IconPlaceholder;
		public GameObject[] StoneSlots;
		public GameObject EvolvableIcon;
        public SpriteText Level;
        /// <summary>
        /// Indexed by positionIndex. The list version of show passes values from 0 up to the item
        /// count minus one, so there must be an entry for each of those.
        /// </summary>
        public Vector2[] Positions;

        public void Show(TorchItemDef.ItemData itemData, ItemInfo itemInfo, int positionIndex, float yoffset)
        {
            position(positionIndex, yoffset);
            Replace(itemData, itemInfo);
            GradeBackground.gameObject.SetActive(true);
        }
        /// <summary>
        /// Same as Show, but GradeBackground stays hidden. processShowAnim later plays each panel's
        /// Anim.
        /// </summary>
        public void ShowForAnim(TorchItemDef.ItemData itemData, ItemInfo itemInfo, int positionIndex, float yoffset)
        {
            position(positionIndex, yoffset);
            Replace(itemData, itemInfo);
            GradeBackground.gameObject.SetActive(false);
        }

        /// <summary>
        /// Keeps the current z and takes x and y from Positions, with yoffset added to y. For
        /// example, (0, 40) with a yoffset of -32 gives y 8.
        /// </summary>
        void position(int positionIndex, float yoffset)
        {
            var pos = GradeBackground.transform.localPosition;
            var rpos = Positions[positionIndex];
            pos.x = rpos.x;
            pos.y = rpos.y + yoffset;
            GradeBackground.transform.localPosition = pos;
        }

        /// <summary>
        /// With a null itemInfo (an ItemData-only show), the panel gets a plain coloured name and
        /// no level or evolve marker. stoneIdx stays 0, so every stone slot is turned off.
        /// </summary>
        public void Replace(TorchItemDef.ItemData itemData, ItemInfo itemInfo)
        {
            int stoneIdx = 0;
            // set icon, name
            InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, ItemIconType.IconType_Inven);
            // The grade enum value is used directly as the background tile index.
            GradeBackground.TileIndex = (int)itemData.grade;
            if (itemInfo == null)
            {
                Name.Text = TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, ItemStatus.ALIVE, 1, itemData.IsGemGoldBP());
				EvolvableIcon.SetActive(false);
                Level.gameObject.SetActive(false);
            }
            else
            {
                Name.Text = TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true);
				EvolvableIcon.SetActive(itemInfo.evolveItem);
                // The level is shown only for weapons, clothes, accessories and jewels.
                if (itemData.IsWeapon() || itemData.IsCloth() || itemData.IsAccessory() || itemData.IsJewel())
                {
                    Level.gameObject.SetActive(true);
                    Level.Text = itemInfo.itemLevel.ToString();
                }
                else
                {
                    Level.gameObject.SetActive(false);
                }

                // Each JEWEL_SOCKET option turns on one stone slot, so such options must not
                // outnumber StoneSlots.
                foreach (var option in itemInfo.options)
                {
                    if (option.index == (uint)TorchItemDef.ItemData.OptionName.JEWEL_SOCKET)
                    {
                        StoneSlots[stoneIdx++].SetActive(true);
                    }
                }
            }
            // Turns off the slots left after the sockets. For example, 2 JEWEL_SOCKET options with
            // 4 slots leaves slots 2 and 3 off.
            for (; stoneIdx < StoneSlots.Length; stoneIdx++)
            {
                StoneSlots[stoneIdx].SetActive(false);
            }
        }
        /// <summary>
        /// Hides only the background and clears the icon. The name, level and stone slots keep
        /// their values.
        /// </summary>
        public void Hide()
        {
            GradeBackground.gameObject.SetActive(false);
            InventoryController.ClearPrevIcon(IconPlaceholder);
        }
    }

    /// <summary>
    /// Size and scale for one item count, with a normal and a wide-screen variant. applyDim reads
    /// entry n-1 for n items.
    /// </summary>
    [System.Serializable]
    public class DimInfo
    {
        public Vector2 DialogDim;
        public float ContentScale;
        public Vector2 DialogDimWide;
        public float ContentScaleWide;
    }

    public DialogBackgroundHelper _itemDialog;
    public ItemPanel[] _itemPanels;
    public DimInfo[] _dimInfos;

    /// <summary>
    /// IsStopPlaying as it was before the popup opened, restored by hide.
    /// </summary>
    bool _lastIsStopPlaying;

    /// <summary>
    /// The coroutine can be stopped by name because it was started with the string overload.
    /// </summary>
    void hide()
    {
        StopCoroutine("processShowAnim");
        foreach(var ip in _itemPanels)
        {
            ip.Hide();
        }
        JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
    }

    /// <summary>
    /// Panel 0 shows the item at position 0 and the other panels are hidden. A null itemData leaves
    /// the panels unchanged but still forces IsStopPlaying.
    /// </summary>
    void showImpl(TorchItemDef.ItemData itemData, ItemInfo itemInfo, float yoffset)
    {
        gameObject.SetActive(true);
        if (itemData != null)
        {
            _itemPanels[0].Show(itemData, itemInfo, 0, yoffset);
            for (int idx = 1; idx < _itemPanels.Length; idx++)
            {
                _itemPanels[idx].Hide();
            }
        }
        _lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
        JDConfig.Instance.IsStopPlaying = true;
    }

    void show(ItemInfo itemInfo, float yoffset = 0)
    {
        showImpl(PridaRix.JDItemTable.GetItemData(itemInfo.itemType), itemInfo, yoffset);
    }
    void show(TorchItemDef.ItemData itemData, float yoffset = 0)
    {
		showImpl(itemData, null, yoffset);
	}

    /// <summary>
    /// newIdx is incremented before the position is computed, so the first item gets the highest
    /// position. With 3 items the positions are 2, 1, 0. Items beyond the panel count overrun
    /// _itemPanels. An item without data hides its panel but still uses it up.
    /// </summary>
    void show(List<ItemInfo> itemInfoList, bool withAnim = false, float yoffset = 0)
    {
        int newIdx = 0;
        int newCount = itemInfoList.Count;
        gameObject.SetActive(true);
        foreach (var info in itemInfoList)
        {
            var itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
            var itemPanel = _itemPanels[newIdx++];
            if (itemData != null)
            {
                if (withAnim)
                {
                    itemPanel.ShowForAnim(itemData, info, newCount - newIdx, yoffset);
                }
                else
                {
                    itemPanel.Show(itemData, info, newCount - newIdx, yoffset);
                }
            }
            else
            {
                itemPanel.Hide();
            }
        }
        for (; newIdx < _itemPanels.Length; newIdx++)
        {
            _itemPanels[newIdx].Hide();
        }
        _lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
        JDConfig.Instance.IsStopPlaying = true;
        if (withAnim)
        {
            StartCoroutine("processShowAnim", newCount);
        }
    }

    /// <summary>
    /// Swaps the item shown in panel 0 without moving it or touching IsStopPlaying. Does nothing
    /// when no ItemData matches.
    /// </summary>
    public void ChangeItem(ItemInfo itemInfo)
    {
        var itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
        if (itemData != null)
        {
            _itemPanels[0].Replace(itemData, itemInfo);
        }
    }

    /// <summary>
    /// itemCount must be between 1 and _dimInfos.Length. Aspect ratios above 4:3 pick the wide
    /// entry, so 16:9 (about 1.78) is wide and exactly 4:3 is not. yoffset is added to the dialog
    /// height.
    /// </summary>
    void applyDim(int itemCount, float yoffset = 0)
    {
        var di = _dimInfos[itemCount - 1];
        var scl = _itemDialog.transform.localScale;
        if (UIManager.instance.uiCameras[0].camera.aspect > (4.0f / 3.0f))
        {
            _itemDialog._width = di.DialogDimWide.x;
            _itemDialog._height = di.DialogDimWide.y + yoffset;
            scl.x = di.ContentScaleWide;
            scl.y = di.ContentScaleWide;
        }
        else
        {
            _itemDialog._width = di.DialogDim.x;
            _itemDialog._height = di.DialogDim.y + yoffset;
            scl.x = di.ContentScale;
            scl.y = di.ContentScale;
        }
        // The scale read from the dialog, with its z unchanged, is applied to this controller's
        // own transform.
        transform.localScale = scl;
    }

    /// <summary>
    /// Waits one frame, then plays panel 0 to itemCount-1 in order, 0.15 s apart. For 3 items: play
    /// 0, wait, play 1, wait, play 2, stop, with no wait after the last.
    /// </summary>
    IEnumerator processShowAnim(int itemCount)
    {
        yield return null;
        for (int i = 0; i < _itemPanels.Length; i++)
        {
            _itemPanels[i].Anim.Play(0);
            if (i >= itemCount - 1) break;
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Returns null when there is no UIStackManager. A cached object is taken off the stack while
    /// in use, and onDialogCallback puts it back.
    /// </summary>
    static ItemReceiveDialogController getCtrl()
    {
        if (UIStackManager.Instance != null)
        {
            var newUi = UIStackManager.Instance.ObjectByTag("UISTACK_ITEMRECEIVE");
            if (newUi == null)
            {
                newUi = UIStackManager.Instance.InstantiateWithCachedPrefab("Dialog_ItemReceive");
            }
            else
            {
                UIStackManager.Instance.RemoveByObject(newUi);
            }
            return newUi.GetComponent<ItemReceiveDialogController>();
        }
        return null;
    }
    void onDialogCallback(DialogBackground db)
    {
        hide();
        _itemDialog.Hide();
        UIStackManager.Instance.AddFarthest("UISTACK_ITEMRECEIVE", gameObject);
    }

    /// <summary>
    /// Closes only when the background has a DB. Otherwise the panels and IsStopPlaying are left as
    /// they are.
    /// </summary>
    public void Hide()
    {
        if (_itemDialog.DB != null)
            onDialogCallback(_itemDialog.DB);
    }

    public static ItemReceiveDialogController ShowItemReceive(string titleKey, ItemInfo itemInfo)
    {
        var irCtrl = getCtrl();
        if (irCtrl != null)
        {
            var idhCtrl = irCtrl._itemDialog;
            idhCtrl._titleKey = titleKey;
            idhCtrl._slimShowSeparator = true;
            irCtrl.applyDim(1, 0);
            idhCtrl.Show(irCtrl.onDialogCallback, false);
            irCtrl.show(itemInfo, 0);
            return irCtrl;
        }
        return null;
    }
	/// <summary>
	/// No buttons, and the callback does nothing, so the panels and IsStopPlaying are restored only
	/// by Hide. The dialog is 64 shorter and the panel is offset by -32.
	/// </summary>
	public static ItemReceiveDialogController ShowItemReceiveForIdentify(string titleKey, ItemInfo itemInfo)
    {
		var irCtrl = getCtrl();
		if(irCtrl != null)
		{
			var idhCtrl = irCtrl._itemDialog;
			idhCtrl._titleKey = titleKey;
            idhCtrl._slimShowSeparator = false;
            irCtrl.applyDim(1, -64);
			idhCtrl.Show(new DialogBackground.ButtonInfo[0], (DialogBackground db) =>
			{
			}
			);
			irCtrl.show(itemInfo, -32);
            return irCtrl;
		}
        return null;
	}
	/// <summary>
	/// Same as the ItemInfo overload, but the panel has no level, evolve marker or sockets.
	/// </summary>
	public static ItemReceiveDialogController ShowItemReceiveForIdentify(string titleKey, TorchItemDef.ItemData itemData)
	{
		var irCtrl = getCtrl();
		if(irCtrl != null)
		{
			var idhCtrl = irCtrl._itemDialog;
			idhCtrl._titleKey = titleKey;
            idhCtrl._slimShowSeparator = false;
            irCtrl.applyDim(1, -64);
			idhCtrl.Show(new DialogBackground.ButtonInfo[0], (DialogBackground db) =>
			{
			}
			);
			irCtrl.show(itemData, -32);
            return irCtrl;
		}
        return null;
	}
	public static ItemReceiveDialogController ShowItemReceiveForTutorial(string titleKey, ItemInfo itemInfo, onConfirm onConfirmDelegate = null)
    {
		var irCtrl = getCtrl();
		if(irCtrl != null)
		{
			var idhCtrl = irCtrl._itemDialog;
			idhCtrl._titleKey = titleKey;
            idhCtrl._slimShowSeparator = true;
			irCtrl.applyDim(1, 0);
			// The popup is cleaned up first, then the caller's delegate runs if one was given.
			idhCtrl.Show((DialogBackground db) =>
			{
				irCtrl.onDialogCallback(db);
				if(onConfirmDelegate != null)
				{
					onConfirmDelegate();
				}
			}
			);
			irCtrl.show(itemInfo, 0);
            return irCtrl;
		}
        return null;
    }
    public static ItemReceiveDialogController ShowItemReceiveForBreak(string titleKey, List<ItemInfo> itemInfoList)
    {
        var irCtrl = getCtrl();
        if (irCtrl != null)
        {
            var idhCtrl = irCtrl._itemDialog;
            idhCtrl._titleKey = titleKey;
            idhCtrl._slimShowSeparator = true;
            // The list size chooses the DimInfo entry, so it must lie between 1 and
            // _dimInfos.Length.
            irCtrl.applyDim(itemInfoList.Count, 0);
            idhCtrl.Show(irCtrl.onDialogCallback, false);
            irCtrl.show(itemInfoList, false, 0);
            return irCtrl;
        }
        return null;
    }
    public static ItemReceiveDialogController ShowItemReceiveForGacha(string titleKey, List<ItemInfo> itemInfoList)
    {
        var irCtrl = getCtrl();
        if (irCtrl != null)
        {
            var idhCtrl = irCtrl._itemDialog;
            idhCtrl._titleKey = titleKey;
            idhCtrl._slimShowSeparator = true;
            irCtrl.applyDim(itemInfoList.Count, 0);
            idhCtrl.Show(irCtrl.onDialogCallback, false);
            // withAnim true: the panels appear with GradeBackground hidden and animate in one
            // after another.
            irCtrl.show(itemInfoList, true, 0);
            return irCtrl;
        }
        return null;
    }
}
