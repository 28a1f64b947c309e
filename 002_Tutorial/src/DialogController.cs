/*
 * Dialog content on the UI stack that sends all of its button handlers into one result callback.
 * Show brings the object to the nearest stack slot, adding it under its hash code if it is not
 * there yet, then stores the callback and activates it. Each onButton method calls processButton,
 * which hides the dialog unless the callback returns true. The back action counts as cancel. Hide
 * clears the callback and, depending on keepInStack, moves the object to the farthest slot or
 * removes it.
 */
using UnityEngine;

public class DialogController : UIStackContent
{
	public enum Result
	{
		RESULT_YES,
		RESULT_NO,
		RESULT_CANCEL,
		RESULT_CUSTOM1,
		RESULT_CUSTOM2,
		RESULT_CUSTOM3,
		RESULT_CUSTOM4,
	}
	public delegate bool ResultDelegate(DialogController ctrl, Result result);

	ResultDelegate _resultCallback;
	bool _keepInStack = true;

	public bool Showing { get { return gameObject.activeSelf; } }

	void processButton(Result result)
	{
		// A callback that returns true keeps the dialog open; false, or no callback at all, hides
		// it.
		if(_resultCallback != null &&
				_resultCallback(this, result))
		{
			return;
		}
		Hide();
	} 
	void onButtonYes() { processButton(Result.RESULT_YES); }
	void onButtonNo() { processButton(Result.RESULT_NO); }
	void onButtonCancel() { processButton(Result.RESULT_CANCEL); }
	void onButtonCustom1() { processButton(Result.RESULT_CUSTOM1); }
	void onButtonCustom2() { processButton(Result.RESULT_CUSTOM2); }
	void onButtonCustom3() { processButton(Result.RESULT_CUSTOM3); }
	void onButtonCustom4() { processButton(Result.RESULT_CUSTOM4); }

	public virtual void Show(ResultDelegate callback, bool keepInStack = true)
	{
		UIStackManager usm = UIStackManager.Instance;
		if(!usm.MakeNearest(gameObject))
		{
			usm.AddNearest(
					tag : gameObject.GetHashCode().ToString(),
					obj : gameObject,
					minDepth : 0f);
		}
		_resultCallback = callback;
		_keepInStack = keepInStack;
		gameObject.SetActive(true);
		usm.Position();
	}

	public virtual void Hide()
	{
		_resultCallback = null;
		gameObject.SetActive(false);
		if(_keepInStack)
		{
			UIStackManager.Instance.MakeFarthest(gameObject);
		}
		else
		{
			UIStackManager.Instance.RemoveByObject(gameObject);
		}
	}

	public override bool OnUIStackManagerBack()
	{
		onButtonCancel();
		return true;
	}
}
