using UnityEngine;

/// <summary>
/// The skip control of a running tutorial: active while a tutorial step runs (TutorialManager
/// SetSkipEnable), ToggleSkipPopUp opens or closes the confirmation, and yes skips the tutorial.
/// </summary>
public class TutorialSkipController : MonoBehaviour
{
	private static TutorialSkipController _instance = null;
	public static TutorialSkipController Instance
	{
		get { return _instance; }
	}

	private DialogBackground _popup = null;

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	public void ToggleSkipPopUp()
	{
		if (null != _popup)
		{
			DialogBackground.DEFAULT_CALLBACK(_popup);
			_popup = null;
			return;
		}

		TorchStringTable st = TorchStringTable.Instance;
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		db._TitleText.Text = st.GetString("notice");
		db._ContentText.Text = st.GetString("tutorial_skip_confirm");
		db._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK),
			new DialogBackground.ButtonInfo(st.GetString("yes"), DialogBackground.RESULT_YES),
		};
		db._Callback = delegate(DialogBackground result)
		{
			_popup = null;
			DialogBackground.DEFAULT_CALLBACK(result);
			if (result.Result == DialogBackground.RESULT_YES)
			{
				TutorialManager.Instance.Skip();
				gameObject.SetActive(false);
			}
		};
		db.Apply();
		db.Show(false);
		_popup = db;
	}
}
