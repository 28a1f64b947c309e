/*
 * Shows one server row in the selection dialog, with a load gauge and a status text derived from
 * the server's user counts, and forwards clicks to the owning dialog.
 */
using obritia.Common;

public class ServerSelectListItem : UIListItemContainer
{
	public enum Status
	{
		e_Normal	= 0,
		e_Few,
		e_Crowded,
		e_Bad,
	}

	public AutoSimpleSprite _gauge;
	public SpriteText _desc;

	public UIButton			_button;

	public ServerItem		ServerInfo	{
		get {
			return _server;
		}
	}
	private ServerItem		_server;

	public Status			_status;

	private ServerSelectDialog	_dialog;


	public void	Apply(ServerSelectDialog dialog, ServerItem info, int index)
	{
		TorchStringTable table = TorchStringTable.Instance;

		_dialog = dialog;
		_server = info;

		// E.g. 30 of 100 users gives 0.3, which is e_Normal; a zero maxUser yields infinity or
		// NaN, and both end in e_Crowded.
		float rate = (float)info.curUser / (float)info.maxUser;
		if (rate < 0.25f) {
			_status = Status.e_Few;
		} else if (rate < 0.6f) {
			_status = Status.e_Normal;
		} else {
			_status = Status.e_Crowded;
		}
		// Maintenance overrides the load status and empties the gauge.
		if (info.state == ServerItem.State.MAINTENANCE) {
			_status = Status.e_Bad;
			rate = 0.0f;
		}

		_gauge.TruncateRight(rate);
		_desc.Text = string.Format(table.GetString("server_dialog_desc"), index, table.GetString("server_dialog_status_" + ((int)_status).ToString()));

		ScanChildren();
	}

	void	OnSelect()
	{
		_dialog.OnSelectServer(this);
	}
}
