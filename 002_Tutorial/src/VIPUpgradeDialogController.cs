/*
 * Shows a level-up dialog naming the new VIP level and the bonus item of that level's record.
 * ShowVIPUpgrade gets a controller from the UI stack or the "Dialog_VIPUpgrade" prefab, wraps it
 * in a slim dialog background and fills it with show. Closing the dialog clears the icon and parks
 * the object back in the stack. While lev is below maxLev, it then opens the dialog for the next
 * level, so several levels gained at once are shown one after another.
 */
using UnityEngine;
using obritia.Common;
using obritia.Client;

public class VIPUpgradeDialogController : MonoBehaviour {

	public SpriteText _vudTitle;
	public SpriteText _vudItemName;
	public AutoSimpleSprite _vudGradeBackground; 
	public Transform _vudIconPlaceholder;
	public SpriteText _vudNewTitle;
	public SpriteText _vudNewDesc;

	#region Clear

	/// <summary>
	/// Removes the placed icon before the object is parked, so the reused object does not keep it
	/// for the next level.
	/// </summary>
	private void clear() {
		InventoryController.ClearPrevIcon (_vudIconPlaceholder);
	}

	#endregion

   #region Show Gift Slot
	private void show(uint lev) {
		TableVIP.Record rec = VIPTable.Instance.GetRecord(lev);
		TorchItemDef.ItemData item = PridaRix.JDItemTable.GetItemData (rec.bonusItemType);
		TorchStringTable strTable = TorchStringTable.Instance;
		// Item name, grade background and icon are set only when the bonus item is found; the
		// title texts are set either way, and the description key is built from the level, e.g.
		// shop_vip_levelup_4.
		if (item != null) {
			_vudItemName.Text = TorchColorTag.ColoredItemName(item.grade, item.displayName, ItemStatus.NORMAL, rec.bonusStackCount, false);
			_vudGradeBackground.TileIndex = (int)item.grade;
			InventoryController.CreateAndPlaceInvenIcon(_vudIconPlaceholder, item, TorchItemDef.ItemIconType.IconType_Inven);
		}
		_vudTitle.Text =  string.Format (strTable.GetString("shop_vip_levelup_title", true), lev);
		_vudNewTitle.Text = strTable.GetString ("shop_vip_levelup_subtitle", true);
		_vudNewDesc.Text = strTable.GetString(string.Format("shop_vip_levelup_{0}", lev), true);
	}
	#endregion

	#region Control

	/// <summary>
	/// Reuses the parked instance after taking it out of the UI stack, or instantiates the prefab;
	/// it returns null only without a UIStackManager.
	/// </summary>
	private static VIPUpgradeDialogController getCtrl() {
		UIStackManager uim = UIStackManager.Instance;
		if( uim != null ) {
			GameObject obj = uim.ObjectByTag("UISTACK_VIPUPGRADE");
			if( obj == null ) {
				obj = uim.InstantiateWithCachedPrefab("Dialog_VIPUpgrade");
			}
			else {
				uim.RemoveByObject(obj);
			}

			return obj.GetComponent<VIPUpgradeDialogController>();
		}
		return null;
	}
	#endregion
   #region Show VIP upgrade.
	public static void ShowVIPUpgrade(uint lev, uint maxLev) {
		VIPUpgradeDialogController vuCtrl = getCtrl();
		if( vuCtrl != null ) {
			DialogBackground db = DialogBackground.CreateSlimDialogBackground();
			db._TitleText.Text = string.Empty;
			db._ContentText.Text = string.Empty;
			db._ContentRoot = vuCtrl.gameObject;
			db._ContentWidth = 500;
			db._ContentHeight = 460;
			db._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok",true), "DIALOG_BACKGROUND_BACK",  true),
			};
			db._Callback = delegate(DialogBackground dialogBackground) {
				vuCtrl.clear();
				DialogBackground.DEFAULT_CALLBACK(dialogBackground);
				UIStackManager.Instance.AddFarthest("UISTACK_VIPUPGRADE", vuCtrl.gameObject);
				// Chains the dialogs: ShowVIPUpgrade(3, 5) shows levels 3, 4 and 5, each opened
				// when the previous one is closed.
				if(lev < maxLev){
					VIPUpgradeDialogController.ShowVIPUpgrade(lev+1, maxLev);
				}
			};
			db.Apply();
			db.Show(false);
			vuCtrl.show(lev);
		}
   }
	#endregion
}
