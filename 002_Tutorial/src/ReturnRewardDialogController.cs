/*
 * Shows the daily return-reward dialog. ShowReturnReward makes it from the cached prefab and shows
 * the background with onDialogCallback. show(context) then fills one DayPanel per daily reward and
 * the remaining-days text. While the dialog is open, JDConfig.IsStopPlaying is forced to true and
 * the earlier value is kept; show(null) on close writes that value back before the object is
 * destroyed.
 */
using obritia.Game;
using UnityEngine;
using System;

public class ReturnRewardDialogController : DialogBackgroundHelper {

		public DayPanel[] _dayPanels;
		public SpriteText _expireText;
		public Color _dayTitleNormal;
		public Color _dayTitleToday;

		/// <summary>
		/// IsStopPlaying value saved by a non-null show and written back by show(null).
		/// </summary>
		private bool _lastIsStopPlaying;

		private void show(EnterRoomAns.DailyContext context) {
			gameObject.SetActive(!(context == null));

			if (context != null) {
				int dayCount = (int)context.dayCount;
				// Panels are indexed by reward position, so there must be at least as many panels
				// as rewards.
				for (int i = 0; i < context.dailyRewards.Count; i++) {
					_dayPanels[i].Show(context.dailyRewards[i], dayCount, _dayTitleNormal, _dayTitleToday);
				}
				_expireText.Text = string.Format(TorchStringTable.Instance.GetString("return_reward_day_f"), context.restDayCount);
				_lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
				JDConfig.Instance.IsStopPlaying = true;
			} else {
				foreach (DayPanel panel in _dayPanels) {
					panel.Clear();
				}
				JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
			}
		}

		/// <summary>
		/// This dialog is destroyed rather than parked, after its icons are cleared and
		/// IsStopPlaying is restored.
		/// </summary>
		private void onDialogCallback(DialogBackground db) {
			show(null);
			Hide();
			Destroy(gameObject);
		}

		public static void ShowReturnReward(obritia.Game.EnterRoomAns.DailyContext context) {
			UIStackManager uim = UIStackManager.Instance;
			if (uim != null) {
				GameObject rrObj = uim.InstantiateWithCachedPrefab("Dialog_ReturnReward");
				ReturnRewardDialogController rrCtrl = rrObj.GetComponent<ReturnRewardDialogController>();
				rrCtrl.Show(rrCtrl.onDialogCallback, false);
				rrCtrl.show(context);
			}
		}

		[Serializable]
		public class DayPanel {
			public Transform IconPlaceholder;
			public SpriteText StackCount;
			public GameObject CheckIcon;
			public GameObject PastPanel;
			public SpriteText DayTitle;
			public MultiSimpleSprite DayTitlePanel;
			public int DestDay;

			/// <summary>
			/// Marks this panel against today's day number. With today 3, a panel with DestDay 2
			/// shows the check and the past overlay. DestDay 3 shows the check, the today border
			/// and the today title. DestDay 4 shows none of these.
			/// </summary>
			public void Show(obritia.Common.ItemInfo info, int today, Color normalTitleColor, Color todayTitleColor) {
				TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);

				if (itemData != null) {
					InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
				}

				StackCount.Text = info.stackCount.ToString();
				CheckIcon.SetActive(DestDay <= today);
				PastPanel.SetActive(DestDay < today);

				if (UnityUtil.FindChild(IconPlaceholder.parent, "today_border") != null) {
					if (DestDay == today) {
						UnityUtil.FindChild(IconPlaceholder.parent, "today_border").gameObject.SetActive(true);
					} else {
						UnityUtil.FindChild(IconPlaceholder.parent, "today_border").gameObject.SetActive(false);
					}
				}
				if (DayTitle != null && DayTitlePanel != null) {
					if (DestDay == today) {
						DayTitle.Text = TorchStringTable.Instance.GetString("daily_reward_today");
						DayTitle.SetColor(todayTitleColor);
						DayTitlePanel.TileIndex = 1;
					} else {
						DayTitle.Text = string.Format(TorchStringTable.Instance.GetString("daily_reward_day_f"), DestDay);
						DayTitle.SetColor(normalTitleColor);
						DayTitlePanel.TileIndex = 0;
					}
				}
			}

			/// <summary>
			/// Only removes the icon; texts and overlays stay until the next Show.
			/// </summary>
			public void Clear() {
				if (IconPlaceholder.childCount > 0) {
					InventoryController.ClearPrevIcon(IconPlaceholder);
				}
			}
		}
	}
