using UnityEngine;

/// <summary>
/// Holds a group of speech bubbles: OnInvoke shows them all, and a tap on the screen closes them.
/// With blockInput the other controls take no input while the bubbles are up.
/// </summary>
public class SpeechBubbleButton : MonoBehaviour
{
	public SpeechBubbleDialogController[] dialogs;
	public bool blockInput = true;

	private bool _bubbleOn = false;

	public bool IsBubbleOn
	{
		get { return _bubbleOn; }
	}

	public void OnInvoke()
	{
		if (_bubbleOn)
			return;

		_bubbleOn = true;
		foreach (SpeechBubbleDialogController dialog in dialogs)
		{
			dialog.Show();
		}

		UIManager.instance.AddMouseTouchPtrListener(onScreenTouch);
		if (blockInput)
			UIManager.instance.LockInput();
	}

	void onScreenTouch(POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
			return;

		close();
	}

	void OnDestroy()
	{
		close();
	}

	private void close()
	{
		if (!_bubbleOn)
			return;

		_bubbleOn = false;
		foreach (SpeechBubbleDialogController dialog in dialogs)
		{
			if (null != dialog)
				dialog.Hide();
		}

		if (null != UIManager.instance)
		{
			UIManager.instance.RemoveMouseTouchPtrListener(onScreenTouch);
			if (blockInput)
				UIManager.instance.UnlockInput();
		}
	}
}
