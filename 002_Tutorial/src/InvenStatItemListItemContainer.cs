using UnityEngine;

/// <summary>
/// One row of the inventory's stat detail list: a title and a value that the row's StatProvider
/// computes again on each Refresh. bgIndex picks the row's background tile (alternating rows).
/// </summary>
public class InvenStatItemListItemContainer : UIListItemContainer
{
	public delegate string StatProvider();

	public SpriteText _title;
	public SpriteText _value;
	public AutoSimpleSprite _background;

	StatProvider _provider;

	public void InitForStat(string title, StatProvider sp, int bgIndex)
	{
		_provider = sp;
		_title.Text = title;
		if (_background != null)
			_background.TileIndex = bgIndex;
		Refresh();
	}

	public void Refresh()
	{
		_value.Text = (_provider != null) ? _provider() : string.Empty;
	}
}
