/*
 * Shows a dialog background built from fields set on this component, and uses this GameObject as
 * the dialog's content. Both Show overloads end in showImpl. One overload takes button infos as
 * given; the other builds them from _buttons, localizing each TextKey and mapping each ResultType
 * to a fixed label. showImpl hides any current dialog and creates the variant chosen by
 * _dialogType. It then fills in size, texts and callback, applies and shows the dialog, and moves
 * its anim root by _screenOffset. Hide runs DialogBackground.DEFAULT_CALLBACK, then epilog undoes
 * the renderer and offset changes before the reference is dropped.
 */
using UnityEngine;

public class DialogBackgroundHelper : MonoBehaviour
{
	[System.Serializable]
	public class ButtonInfo
	{
		public string TextKey;
		public ResultType Result;
		public float ButtonWidth;
	}

	public DialogType _dialogType;
	public float _width;
	public float _height;
	public Vector2 _screenOffset = Vector2.zero;
	public string _titleKey;
	public string _contentKey;
	public bool _withoutBackground;
	public bool _shopHasBorder = true;
	public bool _slimShowSeparator = true;
	public ButtonInfo[] _buttons;

	public bool _squareTabReady;

	private DialogBackground _db;
	public DialogBackground DB { get { return _db; } }

	public void Hide()
	{
		if(_db != null)
		{
			// The base default callback runs before epilog. _db is cleared last, so a second Hide
			// call does nothing.
			DialogBackground.DEFAULT_CALLBACK(_db);
			epilog(_db);
			_db = null;
		}
	}

	private void epilog(DialogBackground sdb)
	{
		if(_withoutBackground)
		{
			MeshRenderer sdbMR = sdb.GetComponent<MeshRenderer>();
			if(sdbMR != null)
			{
				sdbMR.enabled = true;
			}
		}

		// Only x and y go back to zero, the same two axes showImpl sets from _screenOffset; z
		// keeps its value.
		Vector3 position = sdb._animRoot.transform.localPosition;
		position.x = 0f;
		position.y = 0f;
		sdb._animRoot.transform.localPosition = position;
	}

	DialogBackground showImpl(TorchStringTable st, DialogBackground.ButtonInfo[] buttons, DialogBackground.DialogCallback callback, bool centor_reset = false)
	{
		// Hide runs first, so each helper tracks at most one dialog in _db.
		Hide();

		switch(_dialogType)
		{
		case DialogType.TYPE_SQUARE:
			DialogBackgroundSquare db_square = DialogBackgroundSquare.Create();
			db_square._tabReady = _squareTabReady;
			_db = db_square;
			break;
		case DialogType.TYPE_SHOP:
			DialogBackgroundShop db_shop = DialogBackgroundShop.Create();
			db_shop._hasBorder = _shopHasBorder;
			_db = db_shop;
			break;
		case DialogType.TYPE_SLIM:
			DialogBackgroundSlim db_slim = DialogBackgroundSlim.Create();
			db_slim._showSeparator = _slimShowSeparator;
			_db = db_slim;
			break;
		default:
			_db = DialogBackground.CreateClassicDialogBackground();
			break;
		}

		_db._ContentWidth = _width;
		_db._ContentHeight = _height;
		// An empty key gives an empty string with no lookup. An empty title is what makes
		// DialogBackgroundSlim hide its title backgrounds.
		_db._TitleText.Text = _titleKey.Length > 0 ? st.GetString(_titleKey) : string.Empty;
		_db._ContentText.Text = _contentKey.Length > 0 ? st.GetString(_contentKey) : string.Empty;
		_db._ContentRoot = gameObject;
		_db._ButtonInfos = buttons;
		// With no callback, any button press just hides the dialog. A supplied callback replaces
		// that, so it must call Hide itself to close it.
		_db._Callback = delegate(DialogBackground sdb){
			if(callback != null)
			{
				callback(sdb);
			}
			else
			{
				Hide();
			}
		};
		_db.Apply();

		// The renderer is turned off after Apply; epilog turns it back on when Hide runs.
		if(_withoutBackground)
		{
			MeshRenderer dbMR = _db.GetComponent<MeshRenderer>();
			if(dbMR != null)
			{
				dbMR.enabled = false;
			}
		}

		_db.Show(centor_reset);

		// The offset is written after Show, on the same x and y that epilog later zeroes.
		Vector3 position = _db._animRoot.transform.localPosition;
		position.x = _screenOffset.x;
		position.y = _screenOffset.y;
		_db._animRoot.transform.localPosition = position;

		return _db;
	}

	public DialogBackground Show(DialogBackground.ButtonInfo[] buttons, DialogBackground.DialogCallback callback = null, bool centor_reset = false)
	{
		return showImpl(TorchStringTable.Instance, buttons, callback, centor_reset);
	}

	public DialogBackground Show(DialogBackground.DialogCallback callback = null, bool centor_reset = false)
	{
		// An empty _buttons array passes an empty button list to showImpl.
		int len = _buttons.Length;
		DialogBackground.ButtonInfo[] buttonInfos = new DialogBackground.ButtonInfo[len];
		TorchStringTable st = TorchStringTable.Instance;
		for(int i = 0; i < len; i++)
		{
			ButtonInfo oinfo = _buttons[i];

			string label;
			// For example, TYPE_NO maps to DIALOG_BACKGROUND_NO. Any other value, TYPE_BACK
			// included, gets DIALOG_BACKGROUND_BACK. Only TextKey is localized; the label is
			// passed unchanged.
			switch(oinfo.Result)
			{
			case ResultType.TYPE_YES:
				label = "DIALOG_BACKGROUND_YES";
				break;
			case ResultType.TYPE_NO:
				label = "DIALOG_BACKGROUND_NO";
				break;
			default:
				label = "DIALOG_BACKGROUND_BACK";
				break;
			}
			buttonInfos[i] = new DialogBackground.ButtonInfo(
					st.GetString(oinfo.TextKey),
					label,
					buttonWidth : oinfo.ButtonWidth);
		}

		return showImpl(st, buttonInfos, callback, centor_reset);
	}

	public enum ResultType
	{
		TYPE_BACK,
		TYPE_NO,
		TYPE_YES,
	}

	public enum DialogType
	{
		TYPE_CLASSIC,
		TYPE_SQUARE,
		TYPE_SHOP,
		TYPE_SLIM
	}
}
