/*
 * Shows one level-up bless reward as a list row. Apply fills the row's text, icon, stack count and
 * button label from a reward record, and keeps that record with a callback. The button handler
 * passes the kept record to that callback. Clear drops both and removes the icon.
 */
using UnityEngine;

public class GrowthListItem : UIListItemContainer
{
	public delegate void ActionCallback(obritia.Game.LevelupBlessRewardInfo info);

	public TileButtonHandler _actionButton;

	public SpriteText _infoText;

	public SpriteText _stackCount;

	public Transform _iconPlaceholder;

	public AutoSimpleSprite NoticeIcon;

	private obritia.Game.LevelupBlessRewardInfo _info;

	private ActionCallback _callback;

	public obritia.Game.LevelupBlessRewardInfo Info
	{
		get
		{
			return _info;
		}
	}

	public void Apply(obritia.Game.LevelupBlessRewardInfo info, ActionCallback callback)
	{
		TorchStringTable instance = TorchStringTable.Instance;
		_info = info;
		_callback = callback;
		Text = string.Format(instance.GetString("Levelup_Bless_Info", true), info.level);
		InventoryController.CreateAndPlaceLevelupBless(_iconPlaceholder, string.Format("Levelup_Bless_Reward_Info_{0}", info.level), TorchItemDef.ItemIconType.IconType_Inven);
		int result = 0;
		// If parsing fails, result stays 0. Values of 0 or 1 leave the count blank, while "5"
		// shows 5.
		int.TryParse(info.value, out result);
		_stackCount.Text = ((result <= 1) ? string.Empty : string.Format("{0}", result));
		// Only a claimable reward gets the take label and the notice icon; any other receipt state
		// gets the view label.
		if (info.receipt == obritia.Game.LevelupBlessReceipt.LevelupBlessReceipt_CanGive)
		{
			_actionButton.Text = instance.GetString("Levelup_Bless_Reward_Take", true);
			NoticeIcon.gameObject.SetActive(true);
		}
		else
		{
			_actionButton.Text = instance.GetString("Levelup_Bless_Reward_View", true);
			NoticeIcon.gameObject.SetActive(false);
		}
		ScanChildren();
	}

	public void Clear()
	{
		_info = null;
		_callback = null;
		// The icon is removed and children rescanned only when the placeholder holds a child.
		if (_iconPlaceholder.childCount > 0)
		{
			InventoryController.ClearPrevIcon(_iconPlaceholder);
			ScanChildren();
		}
	}

	private void onActionButton()
	{
		// With no callback, as after Clear, a press does nothing.
		if (_callback != null)
		{
			_callback(_info);
		}
	}
}
