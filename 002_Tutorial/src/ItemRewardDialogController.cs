/*
 * A single reward popup for one ItemData. ShowItemReward gets the object from the UI stack (or
 * instantiates it) through getCtrl and calls show. show opens the background with a close callback
 * and fills in the name, category, option count, grade tile and icon. Closing hides the popup,
 * clears the icon, deactivates the object and parks it on the stack under its tag for reuse.
 * Without a UIStackManager nothing is shown.
 */
using UnityEngine;

public class ItemRewardDialogController : MonoBehaviour
{
    public DialogBackgroundHelper _contentReward;
    public SpriteText _itemTitle;
    public SpriteText _setName;
    public SpriteText _options;
    public AutoSimpleSprite _gradeBackground;
    public Transform _iconPlaceholder;

    void show(TorchItemDef.ItemData data)
    {
        _contentReward.Show((DialogBackground db) => {
            // The manager is read when the dialog closes, not when it opens.
            var uiManager = UIStackManager.Instance;
            _contentReward.Hide();
            InventoryController.ClearPrevIcon(_iconPlaceholder);
            gameObject.SetActive(false);
            if(uiManager != null)
            {
                uiManager.AddFarthest("UISTACK_ITEMREWARD", gameObject);
            }
        }, false);

        gameObject.SetActive(true);
        _itemTitle.Text = TorchColorTag.ColoredItemName(data.grade, data.displayName, obritia.Common.ItemStatus.ALIVE, 1, false);
        _setName.Text = TorchColorTag.PrefixedItemCategory(data, true);
        // The options line appears only for items with a nonzero maximum option count, and that
        // count fills the format string.
        var isOptional = data.GetMaxOptionCount() != 0;
        _options.gameObject.SetActive(isOptional);
        if (isOptional)
        {
            _options.Text = string.Format(TorchStringTable.Instance.GetString("craft_optional_option_f"), data.GetMaxOptionCount());
        }
        _gradeBackground.TileIndex = (int)data.grade;
        InventoryController.CreateAndPlaceInvenIcon(_iconPlaceholder, data, TorchItemDef.ItemIconType.IconType_Inven);
    }

    /// <summary>
    /// Reuses the tagged object, taking it off the stack, or instantiates the prefab. Returns null
    /// if neither yields an object.
    /// </summary>
    static ItemRewardDialogController getCtrl(UIStackManager uim)
    {
        var newUi = uim.ObjectByTag("UISTACK_ITEMREWARD");
        if (newUi == null)
        {
            newUi = uim.InstantiateWithCachedPrefab("Dialog_ItemReward");
        }
        else
        {
            uim.RemoveByObject(newUi);
        }
        if (newUi != null) return newUi.GetComponent<ItemRewardDialogController>();
        return null;
    }

    public static void ShowItemReward(TorchItemDef.ItemData itemData)
    {
        var uiManager = UIStackManager.Instance;
        if (uiManager != null)
        {
            var irCtrl = getCtrl(uiManager);
            if (irCtrl != null)
            {
                irCtrl.show(itemData);
                return;
            }
        }
    }
}
