using UnityEngine;

/// <summary>
/// The waiting spinner shown while a request is on its way. While it is on, UI input is locked;
/// the callers check IsSpinnerOn to leave a spinner someone else started alone.
/// </summary>
public class TorchSpinner : MonoBehaviour
{
	static TorchSpinner _instance;

	public GameObject _spinner;

	bool _on;

	public static TorchSpinner Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType(typeof(TorchSpinner)) as TorchSpinner;
				if (_instance == null)
				{
					GameObject go = new GameObject("TorchSpinner");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<TorchSpinner>();
				}
			}
			return _instance;
		}
	}

	public bool IsSpinnerOn()
	{
		return _on;
	}

	public void ShowSpinner(bool visible = true)
	{
		if (_on == visible)
			return;
		_on = visible;
		if (_spinner != null)
			_spinner.SetActive(visible);
		if (UIManager.Exists())
		{
			if (visible)
				UIManager.instance.LockInput();
			else
				UIManager.instance.UnlockInput();
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}
}
