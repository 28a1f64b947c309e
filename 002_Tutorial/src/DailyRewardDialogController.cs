/*
 * Shows the daily login reward dialog, with one panel per reward day and today's panel
 * highlighted. ShowDailyReward creates the dialog from a cached prefab, registers the close
 * callback and then fills the panels from the room context. While the dialog is open it sets
 * IsStopPlaying and saves the previous value; closing clears the panels, restores that value and
 * destroys the dialog.
 */
using UnityEngine;
using System.Collections;
using obritia.Common;
using System;
using obritia.Game;

public class DailyRewardDialogController : DialogBackgroundHelper
{
	/// <summary>
	/// One day slot of the reward grid; DestDay is the day number it represents, and CountOnly
	/// shows only the stack count instead of the item name.
	/// </summary>
	[Serializable]
	public class DayPanel
	{
		public Transform			IconPlaceholder;
		public SpriteText			DayTitle;
		public SpriteText			Desc;
		public BatchAnimationController	CheckedAnim;
		public int					DestDay;
		public bool					CountOnly;

		/// <summary>
		/// Fills the icon and text from the reward and marks days before today as checked. It
		/// returns true only for today's panel; with today 3, days 1 and 2 are checked and day 3
		/// gets the today title and color.
		/// </summary>
		public bool Show(ItemInfo info, int today, Color normalTitleColor, Color todayTitleColor)
		{
			TorchItemDef.ItemData data = PridaRix.JDItemTable.GetItemData(info.itemType);
			if (null != data)
			{
				InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, data, TorchItemDef.ItemIconType.IconType_Inven);
				Desc.Text = CountOnly ? info.stackCount.ToString() : TorchColorTag.ColoredItemName(data.grade, data.displayName, ItemStatus.NORMAL, info.stackCount, data.IsGemGoldBP());
			}
			else
			{
				// Reward types with no item data get no icon, only their count.
				Desc.Text = info.stackCount.ToString();
			}
			CheckedAnim.gameObject.SetActive(DestDay < today);

			if (DestDay == today)
			{
				DayTitle.Text = TorchStringTable.Instance.GetString("daily_reward_today");
				DayTitle.SetColor(todayTitleColor);
				return true;
			}
			else
			{
				DayTitle.Text = DestDay.ToString();
				DayTitle.SetColor(normalTitleColor);
			}
			return false;
		}

		/// <summary>
		/// Waits one frame and then steps the batch play of the check animation, passing along each
		/// value it yields.
		/// </summary>
		public IEnumerator ShowAnim()
		{
			yield return null;
			IEnumerator proc = CheckedAnim.ProcessBatchPlay();
			while (proc.MoveNext())
			{
				yield return proc.Current;
			}
		}

		/// <summary>
		/// Hides the texts and check mark and removes the icon, if one was placed.
		/// </summary>
		public void Clear()
		{
			DayTitle.gameObject.SetActive(false);
			Desc.gameObject.SetActive(false);
			CheckedAnim.gameObject.SetActive(false);
			if (IconPlaceholder.childCount > 0)
			{
				InventoryController.ClearPrevIcon(IconPlaceholder);
			}
		}
	}

	public DayPanel[]		_dayPanels;
	public SpriteText		_resetText;
	public Color			_dayTitleNormal;
	public Color			_dayTitleToday;

	bool _lastIsStopPlaying;

	/// <summary>
	/// A non-null context activates and fills the dialog and sets IsStopPlaying; null clears it and
	/// restores the saved flag, which was saved by an earlier non-null call.
	/// </summary>
	void show(EnterRoomAns.DailyContext context)
	{
		gameObject.SetActive(null != context);
		if (null != context)
		{
			int today = (int)context.dayCount;
			for (int k = 0; k < context.dailyRewards.Count; k++)
			{
				// Rewards beyond the number of panels are not shown.
				if (k >= _dayPanels.Length)
					break;
				
				DayPanel p = _dayPanels[k];
				if (p.Show(context.dailyRewards[k], today, _dayTitleNormal, _dayTitleToday))
				{
					// Only today's panel plays the check animation.
					StartCoroutine(p.ShowAnim());
				}
			}
			// Panels with no matching reward are cleared.
			for (int k = context.dailyRewards.Count; k < _dayPanels.Length; k++)
			{
				_dayPanels[k].Clear();
			}

			_resetText.gameObject.SetActive(true);
			_resetText.Text = string.Format(TorchStringTable.Instance.GetString("daily_reward_reset_f"), context.restDayCount);

			_lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
			JDConfig.Instance.IsStopPlaying = true;
		}
		else
		{
			foreach (DayPanel p in _dayPanels)
				p.Clear();
			_resetText.gameObject.SetActive(false);
			JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
		}
	}

	/// <summary>
	/// Closing the dialog runs the null path of show before hiding, so the stop-playing flag is
	/// restored before the object is destroyed.
	/// </summary>
	void onDialogCallback(DialogBackground db)
	{
		show(null);
		Hide();
		Destroy(gameObject);
	}

	/// <summary>
	/// Does nothing when there is no UIStackManager instance.
	/// </summary>
	public static void ShowDailyReward(EnterRoomAns.DailyContext context)
	{
		UIStackManager uiManager = UIStackManager.Instance;
		if (null != uiManager)
		{
			GameObject go = uiManager.InstantiateWithCachedPrefab("Dialog_DailyReward");
			DailyRewardDialogController ctrl = go.GetComponent<DailyRewardDialogController>();

			ctrl.Show(ctrl.onDialogCallback);
			ctrl.show(context);
		}
	}
}
