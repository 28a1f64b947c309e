/*
 * Shows a reward dialog for a rank result. ShowRankReward reuses an object parked under the
 * UISTACK_RANKREWARD tag or makes one from the cached prefab, wraps it in a slim dialog background
 * with one close button, then calls show to fill the title, the reward slots and the rank line.
 * Each RewardItem slot records its local position when opened, so the one- and two-reward layouts
 * can move slots and Close can put them back. Closing runs done, which closes every slot and
 * deactivates the object, and then parks the object again under the same tag.
 */
using UnityEngine;
using System;
public class RankRewardDialogController : MonoBehaviour {

		public SpriteText _dialogTitle;

		public RewardItem[] _rewardItems;

		public SpriteText _rankTitle;
		public SpriteText _rankDesc;
		public SpriteText _tipText;

		public Transform _leftPlaceholder;
		public Transform _rightPlaceholder;

		/// <summary>
		/// Fills the texts that do not change between calls once per instance; the per-call texts
		/// are set in show.
		/// </summary>
		void Awake() {
			TorchStringTable stringTable = TorchStringTable.Instance;
			_rankDesc.Text = stringTable.GetString("rankreward_rank_desc");
			UIUtility.SetTextWithIconOnLeft(_tipText, stringTable.GetString("rankreward_rank_tip"));
		}

		/// <summary>
		/// Closing each slot puts back any position that show moved, so the next show starts from
		/// the prefab layout.
		/// </summary>
		void done() {
			foreach (RewardItem item in _rewardItems) {
				item.Close();
			}
			gameObject.SetActive(false);
		}

		void show(string title, obritia.Game.RankReward info) {
			int rewardCount = info.rewardItem.Count;
			gameObject.SetActive(true);
			_dialogTitle.Text = title;

			// Slots past the reward count are closed, and rewards past the slot count are not
			// shown.
			for (int i = 0; i < _rewardItems.Length; i++) {
				RewardItem item = _rewardItems[i];
				if (i < rewardCount) {
					item.Open(info.rewardItem[i]);
				} else {
					item.Close();
				}
			}
			// Open has already recorded each slot's position, so these moves are undone by Close.
			// With one reward, slot 0 takes slot 1's position, which needs at least two slots.
			// With two rewards, the slots go to the placeholders. Any other count keeps the prefab
			// layout.
			switch (rewardCount) {
			case 1:
				_rewardItems[0].Position.localPosition = _rewardItems[1].Position.localPosition;
				break;
			case 2:
				UIUtility.MoveToTransform2D(_rewardItems[0].Position, _leftPlaceholder);
				UIUtility.MoveToTransform2D(_rewardItems[1].Position, _rightPlaceholder);
				break;
			}

			_rankTitle.Text = string.Format(TorchStringTable.Instance.GetString("rankreward_rank_title_f"), getRankString(info.rank), info.rankPer);
		}

		/// <summary>
		/// English uses 1st, 2nd and 3rd for ranks 1 to 3. Every other case, for example rank 4 in
		/// English or rank 1 in another language, is the number followed by the rank_unit string.
		/// </summary>
		static string getRankString(uint rank) {
			TorchStringTable stringTable = TorchStringTable.Instance;

			if (stringTable.GetLangId() == obritia.Common.Lang.EN) {
				switch (rank) {
				case 1:
					return "1st";
				case 2:
					return "2nd";
				case 3:
					return "3rd";
				}
			}

			return string.Format("{0}{1}", rank, stringTable.GetString("rank_unit"));
		}

		public static void ShowRankReward(string titleKey, obritia.Game.RankReward info, DialogDoneCallback callback = null) {
			UIStackManager uim = UIStackManager.Instance;
			GameObject rrObj;
			RankRewardDialogController rrCtrl;
			DialogBackgroundSlim dialog;
			TorchStringTable stringTable = TorchStringTable.Instance;

			if (uim == null) {
				return;
			}

			// An object parked by an earlier close is taken back out of the stack and reused;
			// otherwise a new one is made from the cached prefab.
			rrObj = uim.ObjectByTag("UISTACK_RANKREWARD");
			if (rrObj == null) {
				rrObj = uim.InstantiateWithCachedPrefab("Dialog_RankReward", null);
			} else {
				uim.RemoveByObject(rrObj);
			}
			rrCtrl = rrObj.GetComponent<RankRewardDialogController>();
			dialog = DialogBackgroundSlim.Create();
			dialog._showSeparator = false;
			dialog._TitleText.Text = string.Empty;
			dialog._ContentText.Text = string.Empty;
			dialog._ContentRoot = rrObj;
			dialog._ContentWidth = 652f;
			dialog._ContentHeight = 430f;
			dialog._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(
						stringTable.GetString("close"),
						"DIALOG_BACKGROUND_BACK"
				)
			};
			// On close, the default handling runs first, then done resets the slots and hides the
			// content. AddFarthest then parks the object under the tag the lookup above searches
			// for, and the caller's callback runs last.
			dialog._Callback = delegate(DialogBackground sdb) {
				DialogBackground.DEFAULT_CALLBACK(sdb);
				rrCtrl.done();
				uim.AddFarthest("UISTACK_RANKREWARD", rrObj);
				if (callback != null) {
					callback();
				}
			};
			dialog.Apply();
			dialog.Show(false);
			// The content is filled after the background is shown; show also activates the object.
			rrCtrl.show(stringTable.GetString(titleKey), info);
		}

		public delegate void DialogDoneCallback();

		[Serializable]
		public class RewardItem {

			public Transform Position;

			public SpriteText ItemName;
			public SpriteText Level;
			public AutoSimpleSprite EnchantIcon;
			public MultiSimpleSprite GradeBackground;
			public Transform IconPlaceholder;

			/// <summary>
			/// Local position from before the latest Open; null when there is nothing to put back.
			/// </summary>
			private Nullable<Vector3> lastPosition;

			public void Close() {
				Position.gameObject.SetActive(false);
				InventoryController.ClearPrevIcon(IconPlaceholder);
				if (lastPosition != null) {
					Position.localPosition = lastPosition.Value;
					lastPosition = null;
				}
			}

			/// <summary>
			/// Activates the slot and records its position before the item lookup, so an unknown
			/// item type still leaves a visible slot that can be restored, with its old texts.
			/// Weapons, cloth and accessories show both level and enchant icon, jewels show only
			/// the level, and other items show neither. The enchant tile is 1 for evolved items.
			/// </summary>
			public void Open(obritia.Common.ItemInfo itemInfo) {
				TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
				bool levelNeeded = false;
				bool enchantNeeded = false;

				Position.gameObject.SetActive(true);
				lastPosition = Position.localPosition;
				if (itemData == null) {
					return;
				}

				ItemName.Text = TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true);
				GradeBackground.TileIndex = (int)itemData.grade;

				if (itemData.IsWeapon() || itemData.IsCloth() || itemData.IsAccessory()) {
					levelNeeded = true;
					enchantNeeded = true;
				} else if (itemData.IsJewel()) {
					levelNeeded = true;
				}

				if (levelNeeded) {
					Level.gameObject.SetActive(true);
					Level.Text = itemInfo.itemLevel.ToString();
				} else {
					Level.gameObject.SetActive(false);
				}
				if (enchantNeeded) {
					EnchantIcon.TileIndex = itemInfo.evolveItem ? 1 : 0;
					EnchantIcon.gameObject.SetActive(true);
				} else {
					EnchantIcon.gameObject.SetActive(false);
				}

				InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
			}
		}
	}
