/*
 * Shows one reused error dialog whose description carries a cost value. The static Show creates
 * the dialog from the Dialog_NotEnoughStone resource on first use and reuses that instance
 * afterwards. The private show places the icon for item 900014 once, sets the title key and
 * description, and opens the dialog through the inherited Show.
 */
using UnityEngine;

//스톤 부족
public class NotEnoughStoneDialogHelper : DialogBackgroundHelper
{
    static NotEnoughStoneDialogHelper _instnace = null;

    public Transform _iconPlaceholder;
    public SpriteText _desc;

    public NotEnoughStoneDialogHelper()
    {
    }

    private DialogBackground show(int cost, DialogBackground.DialogCallback callback = null)
    {
        // The icon is created only while the placeholder is empty, so repeated calls keep the
        // first icon. If the item id is missing from the table, nothing is shown and null is
        // returned.
        if (0 == _iconPlaceholder.childCount)
        {
            TorchItemDef.ItemData nodeData = PridaRix.JDItemTable.GetItemData(900014);
            if (null == nodeData)
            {
                return null;
            }

            GameObject goIcon = TorchItemManager.CreateItemIconObject(nodeData, TorchItemDef.ItemIconType.IconType_Inven);
            if (null != goIcon)
            {
                goIcon.transform.parent = _iconPlaceholder.transform;
                goIcon.transform.localPosition = Vector3.zero;
                goIcon.transform.localRotation = Quaternion.identity;
            }
        }

        _titleKey = "error";
        // The description is the string for the INVALID_PARAMETER_ITEM_TYPE error code, with cost
        // filled into its format slot.
        _desc.Text = string.Format(TorchStringTable.Instance.GetString(obritia.Common.ErrorCode.INVALID_PARAMETER_ITEM_TYPE.ToString(), true), cost);

        return Show(callback, false);
    }

    public static void Show(int cost, DialogBackground.DialogCallback callback = null)
    {
        if (null == _instnace)
        {
            GameObject goDialogObj = Object.Instantiate(Resources.Load("Dialog_NotEnoughStone")) as GameObject;
            _instnace = goDialogObj.GetComponent<NotEnoughStoneDialogHelper>();
        }

        _instnace.show(cost, callback);
    }
}
