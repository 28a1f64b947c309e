/*
 * One row of the guild attendance reward list. It shows the attendance count, an optional gem or
 * gold amount with its icon, and a comma-joined line of the other reward items. Set clears the row
 * and fills the rank and selection. AssignRewards then builds the reward texts and lines up the
 * visible parts from the left.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using PridaRix;
using obritia.Comm;

public class GuildRewardListContainer : UIListItemContainer
{
	public AutoSimpleSprite _rankBG;

	public SpriteText _rankText;

	public AutoSimpleSprite _valuableIcon;

	public SpriteText _valuableText;

	public SpriteText _itemText;

	public GameObject _selected;

	public void Clear()
	{
		_rankText.Text = string.Empty;
		_valuableText.Text = string.Empty;
		_itemText.Text = string.Empty;
		_selected.SetActive(false);
	}

	public void Set(GuildAttendanceRewardListAns.AttendanceReward info, Color gemTextColor, Color goldTextColor, int num, bool isSelect)
	{
		Clear();
		_rankText.gameObject.SetActive(true);
		_rankText.Text = $"{info.count}";
		// Alternates the background by row number: an odd num uses tile 0, an even one uses tile
		// 1.
		_rankBG.TileIndex = ((num % 2 != 0) ? 0 : 1);
		_selected.SetActive(isSelect ? true : false);
		AssignRewards(info.rewardinfos, gemTextColor, goldTextColor);
		ScanChildren();
	}

	private void AssignRewards(List<GuildAttendanceRewardListAns.RewardInfo> rewards, Color gemTextColor, Color goldTextColor)
	{
		StringBuilder stringBuilder = new StringBuilder();
		string text = string.Empty;
		_valuableIcon.gameObject.SetActive(false);
		_valuableText.gameObject.SetActive(false);
		// Both the gem and gold cases write the same icon and text, so with several such rewards
		// only the last one's count stays shown.
		foreach (GuildAttendanceRewardListAns.RewardInfo reward in rewards)
		{
			TorchItemDef.ItemData itemData = JDItemTable.GetItemData(reward.itemtype);
			switch (itemData.category)
			{
			case TorchItemDef.ItemCategory.Gem:
				_valuableIcon.gameObject.SetActive(true);
				_valuableText.gameObject.SetActive(true);
				_valuableIcon.TileIndex = 0;
				_valuableText.Color = gemTextColor;
				_valuableText.Text = $"{reward.stackcount}";
				break;
			case TorchItemDef.ItemCategory.Gold:
				_valuableIcon.gameObject.SetActive(true);
				_valuableText.gameObject.SetActive(true);
				_valuableIcon.TileIndex = 1;
				_valuableText.Color = goldTextColor;
				_valuableText.Text = $"{reward.stackcount}";
				break;
			// Every item after the first is preceded by ", ", so A ×2 and B ×1 give "A + 2, B +
			// 1".
			default:
				stringBuilder.Append(text);
				stringBuilder.Append(itemData.displayName + " + " + reward.stackcount);
				text = ", ";
				_itemText.gameObject.SetActive(true);
				break;
			}
		}
		// When an amount is shown, the item list is prefixed with the current separator so it
		// reads on after the amount. The three parts are then placed left to right from the icon.
		if (_valuableIcon.gameObject.activeSelf)
		{
			stringBuilder.Insert(0, text);
			_itemText.Text = stringBuilder.ToString();
			UIUtility.AlignComponentsHorizontallyToLeft(new Transform[3]
			{
				_valuableIcon.transform,
				_valuableText.transform,
				_itemText.transform
			}, _valuableIcon.transform);
		}
		else
		{
			_itemText.Text = stringBuilder.ToString();
			UIUtility.AlignComponentsHorizontallyToLeft(new Transform[1]
			{
				_itemText.transform
			}, _valuableIcon.transform);
		}
	}
}
