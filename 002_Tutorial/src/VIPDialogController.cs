/*
 * Shows the VIP information dialog: the player's current level, progress toward the next level,
 * and the rewards of one browsable level. ShowVIP gets a controller through getCtrl, which reuses
 * the object parked in the UI stack under the "UISTACK_VIP" tag or instantiates the "Dialog_VIP"
 * prefab. It then wraps that object in a classic dialog background and fills it through ShowCtrl.
 * When the dialog closes, the object is parked back in the stack, so the next call reuses it. The
 * static vipDB keeps the latest background so the shop-link handlers can close it before opening
 * the shop.
 */
using UnityEngine;
using obritia.Common;
using obritia.Client;


public class VIPDialogController : MonoBehaviour {

	public SpriteText _currLevelText;
	public SpriteText _vipLevel;
	public SpriteText _vipCurrLevel;
	public SpriteText _vipNextLevel;
	public SpriteText _vipGaugeValue;
	public TileButtonHandler _vipShopButton;
	public TileButtonHandler _solShopButton;

	public SpriteRoot _vipGaugeBar;
	public float _vipGaugeWidth;

	public SpriteText _nextLevelSol;
	public SpriteText _nextLevelDesc;
	public SpriteText _currLevelRewardTitle;
	public SpriteText _currLevelRewardInfoDesc;

	public SpriteText _promptGetTitle;
	public SpriteText _promptRewardCount;
	public Transform _promptRewardImage;

	public SpriteText _weeklyGetTitle;
	public SpriteText _weeklyRewardCount;
	public Transform _weeklyRewardImage;

	public TileButtonHandler _prevButton;
	public TileButtonHandler _nextButton;

	/// <summary>
	/// Level whose rewards the reward tab shows; ShowCtrl sets it to the player's level and
	/// onPrevReward and onNextReward step it.
	/// </summary>
	private uint rewardPage;

	/// <summary>
	/// Background created by the latest ShowVIP call; it is static, so it is shared by every
	/// instance, and the shop-link handlers close the dialog through it.
	/// </summary>
	private static DialogBackground vipDB = null;

	/// <summary>
	/// Sets the fixed labels once per instance; if the string table is not available yet, they keep
	/// their prefab text.
	/// </summary>
	void Awake() {
		TorchStringTable sTable = TorchStringTable.Instance;
		if (sTable != null) {
			_currLevelText.Text = sTable.GetString ("shop_info_curr_vip", true);
			_nextLevelDesc.Text = sTable.GetString ("shop_vip_info_desc", true);

			_vipShopButton.Text = sTable.GetString("vip_vipshop_link", true);
			_solShopButton.Text = sTable.GetString("vip_solshop_link", true);
			_promptGetTitle.Text = sTable.GetString ("vip_instance_reward", true);
			_weeklyGetTitle.Text = sTable.GetString ("vip_weekly_reward", true);
		}
	}

	#region Show VIP.
	public static void ShowVIP() {
		TorchStringTable strTable = TorchStringTable.Instance;
		UIStackManager uim = UIStackManager.Instance;
		if (strTable != null && uim != null) {
			VIPDialogController vipCtrl = getCtrl();
			if( vipCtrl != null ) {
				vipDB = DialogBackground.CreateClassicDialogBackground();
				if( vipDB != null ) {
					vipDB._TitleText.Text = strTable.GetString("shop_vip_info_title", true);
					vipDB._ContentText.Text = string.Empty;
					vipDB._ContentWidth = 710;
					vipDB._ContentHeight = 480;
					vipDB._ContentRoot = vipCtrl.gameObject;
					vipDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
						new DialogBackground.ButtonInfo(strTable.GetString("close", true), "DIALOG_BACKGROUND_BACK",  true),
					};
					// Runs when the dialog closes: after the default handling, the content object
					// is parked at the far end of the UI stack under the tag getCtrl looks up, so
					// the same instance is reused next time.
					vipDB._Callback = delegate(DialogBackground db) {
						DialogBackground.DEFAULT_CALLBACK(db);
						uim.AddFarthest("UISTACK_VIP", vipCtrl.gameObject);
					};
					vipDB.Apply();
					vipDB.Show(false);
					vipCtrl.ShowCtrl(true);
				}
			}
		}
	}
	#endregion

	#region Control.
	/// <summary>
	/// Returns the parked instance after taking it out of the UI stack, or a new one from the
	/// cached prefab; it returns null only when there is no UIStackManager.
	/// </summary>
	private static VIPDialogController getCtrl() {
		UIStackManager uim = UIStackManager.Instance;
		if (uim != null) {
			GameObject obj = uim.ObjectByTag ("UISTACK_VIP");
			if (obj == null) {
				obj = uim.InstantiateWithCachedPrefab ("Dialog_VIP");
			} else {
				uim.RemoveByObject (obj);
			}
			return obj.GetComponent<VIPDialogController> ();
		}
		return null;
	}

	private void ShowCtrl(bool show) {
		if (show) { 
			VIPTable vipTable = VIPTable.Instance;
			TorchStringTable sTable = TorchStringTable.Instance;

			if(sTable != null && vipTable != null) {
				// The stack count of item 900011 held by the selected character is the total
				// compared against minAccumGem; a missing item counts as 0.
				uint vipLevel = PridaRix.JDGameData.VIPLevel;
				ItemInfo accumulatedGem = PridaRix.JDGameData.GetSelCharItem(900011u);
				uint gemSum = (uint)((accumulatedGem == null) ? (0) : (accumulatedGem.stackCount));
				TableVIP.Record nextLevelRecord;
				TableVIP.Record currLevelRecord;

				currLevelRecord = vipTable.GetRecord(vipLevel);
				nextLevelRecord = vipTable.GetRecord(vipLevel + 1);

				// Without a record for the current level nothing is filled and the reward tab is
				// not set up.
				if(currLevelRecord == null) {
					return;
				} 
				if (nextLevelRecord != null) {
					// Both numbers are relative to the current level's threshold: with thresholds
					// 100 and 300 and a total of 200, the gauge reads 100/200.
					_vipGaugeValue.Text = string.Format("{0}/{1}", gemSum - currLevelRecord.minAccumGem, nextLevelRecord.minAccumGem - currLevelRecord.minAccumGem);
					_nextLevelSol.Text = string.Format(sTable.GetString("shop_vip_info_next_f", true), nextLevelRecord.minAccumGem - currLevelRecord.minAccumGem);

				} else {
					_vipGaugeValue.Text = string.Format("MAX");
					_nextLevelSol.Text = string.Empty;
				}

				_vipLevel.Text = string.Format ("[#ffff00]{0}[#]", vipLevel.ToString());
				_vipCurrLevel.Text = string.Format("VIP {0}", vipLevel.ToString());
				// At the top level the bar is drawn full; otherwise its width is the same
				// fraction, e.g. a gauge width of 300 at 100/200 gives 150.
				if (vipLevel == VIPTable.Instance.GetMaxLevel ()) {
					_vipNextLevel.Text = string.Format ("MAX");
					ApplyGaugeWidth(_vipGaugeBar, _vipGaugeWidth);
				} else {
					_vipNextLevel.Text = string.Format ("VIP {0}", (vipLevel + 1).ToString ());
					if ( nextLevelRecord != null ) {
						float width = _vipGaugeWidth * ((float)(gemSum - currLevelRecord.minAccumGem)/ (float)(nextLevelRecord.minAccumGem - currLevelRecord.minAccumGem));
						ApplyGaugeWidth(_vipGaugeBar, width);
					}
				}

				// The reward tab starts on the player's own level, with the next level's record
				// used for the bracketed difference.
				rewardPage = vipLevel;
				RefreshTab(currLevelRecord, nextLevelRecord);
	         }
       }
   }

   /// <summary>
   /// Closes the VIP dialog through the stored background, then opens the shop on its VIP tab;
   /// onSolShop does the same for the gem tab.
   /// </summary>
   public void onVIPShop() {
      vipDB.OnUIStackManagerBack ();
      ShopController.ShowShop (ShopController.TabType.TYPE_VIP);
   }

   public void onSolShop() {
      vipDB.OnUIStackManagerBack ();
      ShopController.ShowShop (ShopController.TabType.TYPE_GEM);
   }

	public void onPrevReward() {
		VIPTable vipTable = VIPTable.Instance;
		// Stops at level 0, since decrementing the unsigned page there would wrap around.
		if (rewardPage > 0) {
			rewardPage = rewardPage - 1 ;
			RefreshTab (vipTable.GetRecord (rewardPage), vipTable.GetRecord (rewardPage + 1));
		}
	}

	public void onNextReward() {
		VIPTable vipTable = VIPTable.Instance;
		// Stops at the table's top level, so the page never passes the last record.
		if (rewardPage < vipTable.GetMaxLevel()) {
			rewardPage = rewardPage + 1;
			RefreshTab (vipTable.GetRecord (rewardPage), vipTable.GetRecord (rewardPage + 1));
		}
	}

   #endregion

	#region Refresh.
	/// <summary>
	/// Clamps the width to _vipGaugeWidth, so a total past the next threshold cannot draw the bar
	/// longer than its full size.
	/// </summary>
	private void ApplyGaugeWidth(SpriteRoot gauge, float width) {
		if (width <= _vipGaugeWidth) {
			gauge.SetSize(width, gauge.height);
		} else {
			gauge.SetSize(_vipGaugeWidth, gauge.height);
		}
	}

	/// <summary>
	/// Fills the reward tab for one level; the next level's record only adds the threshold
	/// difference to the title, and a null current record leaves the tab unchanged.
	/// </summary>
	private void RefreshTab(TableVIP.Record currLevelInfo, TableVIP.Record nextLevelInfo) {
		if (currLevelInfo == null) {
			return;
		}
		TorchStringTable StringTable = TorchStringTable.Instance;
		if (StringTable != null) {
			// The benefit text is looked up by a key built from the level, e.g. SHOP_VIP_BENEFIT_3
			// for level 3.
			_currLevelRewardInfoDesc.Text = StringTable.GetString (string.Format("SHOP_VIP_BENEFIT_{0}", currLevelInfo.vipLevel), true); 
			// When a following level exists, the title also shows in brackets the threshold
			// difference between the two levels; at the top level only the level is shown.
			if (nextLevelInfo != null) {
				_currLevelRewardTitle.Text = string.Format (StringTable.GetString ("shop_vip_info_benefit_f", true), currLevelInfo.vipLevel) 
						+ " " + "[" + string.Format (StringTable.GetString ("shop_vip_info_next_f", true), 
						nextLevelInfo.minAccumGem - currLevelInfo.minAccumGem) + "]";
			} else {
				_currLevelRewardTitle.Text = string.Format (StringTable.GetString ("shop_vip_info_benefit_f", true), currLevelInfo.vipLevel);
			}
			SetVIPRewardIcon(_promptRewardImage, PridaRix.JDItemTable.GetItemData(currLevelInfo.bonusItemType));
			_promptRewardCount.Text = (currLevelInfo.bonusStackCount).ToString();
			SetVIPRewardIcon(_weeklyRewardImage, PridaRix.JDItemTable.GetItemData(currLevelInfo.weeklyBonusItemType));
			_weeklyRewardCount.Text = (currLevelInfo.weeklyBonusStackCount).ToString();
			// Both buttons are enabled first, then the one that would leave the range from 0 to
			// the top level is disabled, matching the checks in onPrevReward and onNextReward.
			UIUtility.SetButtonEnabled(_prevButton, true);
			UIUtility.SetButtonEnabled(_nextButton, true);
			if (currLevelInfo.vipLevel == VIPTable.Instance.GetMaxLevel()) {
				UIUtility.SetButtonEnabled(_nextButton, false);
			} 
			if (currLevelInfo.vipLevel == 0) { 
				UIUtility.SetButtonEnabled(_prevButton, false);
			}
		}
	}

	/// <summary>
	/// Places the item's VIP-style icon, or clears the slot when the item table has no entry for
	/// the reward type.
	/// </summary>
	private void SetVIPRewardIcon(Transform iconPlace, TorchItemDef.ItemData itemData) {
		if (itemData != null) {
			InventoryController.CreateAndPlaceInvenIcon(iconPlace, itemData, TorchItemDef.ItemIconType.IconType_VIP);
		} else {
			InventoryController.ClearPrevIcon(iconPlace);
		}
	}
	#endregion
}
