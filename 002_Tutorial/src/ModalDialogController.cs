/*
 * A modal OK/Cancel dialog. Bits in _flag decide which buttons are shown. Show(true) lays out the
 * buttons, registers the dialog as top-most so the back button reaches it, and resets the answer.
 * Either button records the answer, hides the dialog, calls its callback, and then destroys the
 * dialog object.
 */
using UnityEngine;

public class ModalDialogController : MonoBehaviour {
	public delegate void OnOK( ModalDialogController dialog );
	public delegate void OnCancel( ModalDialogController dialog );

	public const int ANSWER_WAIT = 0;
	public const int ANSWER_YES = 1;
	public const int ANSWER_NO = 2;

	public UIButton _btnBackground;
	public UIButton _btnOK;
	public UIButton _btnCancel;
	public SpriteText _textMessage;

	public static uint MB_OK = 0x0001;
	public static uint MB_CANCEL = 0x0002;
	
	/// <summary>
	/// Bit flags: any value with the MB_CANCEL bit shows both buttons, MB_OK alone shows a centred
	/// OK, and 0 shows neither.
	/// </summary>
	public uint _flag = MB_OK | MB_CANCEL;

	public OnOK _callbackOK;
	public OnCancel _callbackCancel;

	public object Data;

	/// <summary>
	/// Captured in Awake before ShowButtons may move OK to x = 0, so that the two-button layout can
	/// put both buttons back.
	/// </summary>
	Vector3 _btnOKPos;
	Vector3 _btnCancelPos;

	int _curAnswer = ANSWER_WAIT;
	public int Answer {
		get { return _curAnswer; }
		set { _curAnswer = value; }
	}

	void Awake()
	{
		_btnOKPos = _btnOK.transform.localPosition;
		_btnCancelPos = _btnCancel.transform.localPosition;

		// Falls back to fixed English labels when the string table is not available yet.
		if( null != TorchStringTable.Instance )
		{
			_btnOK.Text = TorchStringTable.Instance.GetString("ok", true);
			_btnCancel.Text = TorchStringTable.Instance.GetString("cancel", true);
		}
		else
		{
			_btnOK.Text = "OK";
			_btnCancel.Text = "Cancel";
		}

		this.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		ShowButtons();
	}

	void OnDisable()
	{
	}

	void ShowButtons()
	{
		if( _flag == 0 )
		{
			_btnOK.gameObject.SetActive(false);
			_btnCancel.gameObject.SetActive(false);
		}
		else if( (MB_CANCEL & _flag) != 0 )
		{
			_btnOK.transform.localPosition = _btnOKPos;
			_btnCancel.transform.localPosition = _btnCancelPos;
			
			_btnOK.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			_btnCancel.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			_btnOK.gameObject.SetActive(true);
			_btnCancel.gameObject.SetActive(true);
		}
		else
		{
			// With a single button, OK is moved to local x = 0 and Cancel is hidden.
			Vector3 pos = _btnOK.transform.localPosition;
			pos.x = 0;
			_btnOK.transform.localPosition = pos;
			
			_btnOK.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			_btnOK.gameObject.SetActive(true);
			_btnCancel.gameObject.SetActive(false);
		}
	}

	void Hide()
	{
		Show(false);
	}

	public float Width {
		get { return _btnBackground.width; }
		set { _btnBackground.width = value; }
	}

	public float Height {
		get { return _btnBackground.height; }
		set { _btnBackground.height = value; }
	}

	public float FontSize {
		get { return _textMessage.characterSize; }
		set { _textMessage.SetCharacterSize(value); }
	}

	public void Show( bool isShow )
	{
		UIRootController.ShowLikeModal(this.transform, isShow);

		if( isShow )
		{
			ShowButtons();

			this.transform.BroadcastMessage("PositionOnScreen", SendMessageOptions.DontRequireReceiver);

			UIManager.instance.SetTopMostCtrl(this.transform, OnClickBackButton);

			// Each showing starts over at ANSWER_WAIT, so a previous answer does not carry over.
			_curAnswer = ANSWER_WAIT;
		}
		else
		{
			UIManager.instance.RemoveTopMostCtrl(this.transform);
		}
	}

	/// <summary>
	/// The back button cancels when a Cancel button exists and confirms otherwise. It acts only
	/// when this dialog is the current top-most control.
	/// </summary>
	void OnClickBackButton(Transform topMostCtrl)
	{
		if( this.transform == topMostCtrl )
		{
			if( (MB_CANCEL & _flag) != 0 )
				OnBtnCancel();
			else
				OnBtnOK();
		}
	}

	void OnBtnOK()
	{
		// Disables the button at once so a second press cannot run the callback twice.
		_btnOK.SetControlState(UIButton.CONTROL_STATE.DISABLED);

		Hide();

		// Answer and Data are still readable inside the callback, because Destroy runs only after
		// it returns.
		_curAnswer = ANSWER_YES;
		if( null != _callbackOK )
			_callbackOK(this);

		Destroy(this.gameObject);
	}

	void OnBtnCancel()
	{
		_btnCancel.SetControlState(UIButton.CONTROL_STATE.DISABLED);

		Hide();

		_curAnswer = ANSWER_NO;
		if( null != _callbackCancel )
			_callbackCancel(this);

		Destroy(this.gameObject);
	}
}
