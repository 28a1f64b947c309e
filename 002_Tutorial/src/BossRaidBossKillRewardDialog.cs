/*
 * Modal dialog listing the rewards for the current raid boss. Show fills the list and registers
 * the dialog as top-most so the back button closes it. Closing undoes both before destroying the
 * object.
 */
using UnityEngine;
using obritia.Common;

public class BossRaidBossKillRewardDialog : MonoBehaviour
{
	#region MonoBehaviour
	void Awake()
	{
		_btnBackground.Text = TorchStringTable.Instance.GetString("notice_reward");
		_txtDropItemList.Text = TorchStringTable.Instance.GetString("lootable_item");
	}
	#endregion

	#region Public Method
	public void Show()
	{
		_txtBossName.Text = BossRaidContext.Instance.GetCurBossName();

		// One row is added per reward; rewards with no item data are skipped, and a row without an
		// icon still gets its grade background.
		foreach (ItemInfo item in BossRaidContext.Instance.BossInfo.rewards)
		{
			TorchItemDef.ItemData data = PridaRix.JDItemTable.GetItemData(item.itemType);
			if (data == null) continue;
			
			DialogItemListItemContainer container = _scrItems.CreateItem(_prefabItem) as DialogItemListItemContainer;
			
			if( container != null )
			{
				GameObject iconObj = TorchItemManager.CreateItemIconObject(data, TorchItemDef.ItemIconType.IconType_Reward);
				if( iconObj != null )
				{
					iconObj.transform.parent		= container.IconPlaceholder;
					// Local position and rotation are zeroed after reparenting so the icon sits
					// exactly on the placeholder.
					iconObj.transform.localPosition = Vector3.zero;
					iconObj.transform.localRotation	= Quaternion.identity;
					container.AddChild(iconObj);
					container.Unclip();		// 이미지가 잘리지 않도록 unclip
				}
				// The grade enum value is used directly as the tile index.
				container.GradeBackground.TileIndex = (int)data.grade;
			}
		}
		
		EZScreenPlacement screenPlacement = _btnBackground.gameObject.GetComponent<EZScreenPlacement>();
		screenPlacement.PositionOnScreen();
		
		UIRootController.ShowLikeModal( transform, true );
		UIManager.instance.SetTopMostCtrl( transform, this.OnClickBackButton );		 
	}
	#endregion

    #region Method
    private void OnClickBackButton(Transform topMostCtrl)
    {
        // The dialog closes only when it is the current top-most control.
        if (transform == topMostCtrl)
        {
            this.OnBtnClose();
        }
    }
    #endregion

	#region Private Method
	private void OnBtnClose()
	{
		UIRootController.ShowLikeModal( transform, false );
		UIManager.instance.RemoveTopMostCtrl( transform );
		Destroy( gameObject );
	}
    #endregion

    #region Member Field
    public UIButton     _btnBackground;
	public SpriteText   _txtBossName;
	public SpriteText   _txtDropItemList;
	public UIScrollList _scrItems;
	public GameObject	_prefabItem;
    #endregion
}
