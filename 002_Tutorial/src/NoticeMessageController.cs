/*
 * Shows a single notice banner that stays fully opaque for the given time and then fades out over
 * 2 seconds before it deactivates. The static Instance points at the last object that ran Awake. A
 * new Show restarts the timer and replaces the text.
 */
using UnityEngine;
using System.Collections;

public class NoticeMessageController : MonoBehaviour {

	static NoticeMessageController _instance = null;
	public static NoticeMessageController Instance
	{
		get { return _instance; }
	}

	UIButton _btn = null;
	SpriteText _text = null;

	float _duration;

	void Awake()
	{
		_instance = this;
		
		_btn = this.gameObject.GetComponent<UIButton>();
		// Expects a child named "control_text" holding a SpriteText.
		_text = UnityUtil.FindChild(transform, "control_text").GetComponent<SpriteText>();
		_text.Text = string.Empty;
	}

	void Start()
	{
		gameObject.SetActiveRecursively(false);
	}

	void OnEnable()
	{
		this.transform.BroadcastMessage("PositionOnScreen", SendMessageOptions.DontRequireReceiver);
	}

	public void Show(string text, float duration)
	{
		_btn.Text = text;
		_duration = duration;
		
		gameObject.SetActiveRecursively(true);
		// Stopping by name first means a new notice restarts both the wait and the fade rather
		// than running beside the old one.
		StopCoroutine("Process_ShowNotice");
		StartCoroutine("Process_ShowNotice");
	}

	IEnumerator Process_ShowNotice()
	{
		Color c = new Color(1f, 1f, 1f, 1f);
		
		_btn.SetColor(c);
		_text.SetColor(c);
		
		yield return new WaitForSeconds(_duration);
		
		float fadeOutDuration = 2f;
		while (fadeOutDuration> 0f)
		{
			yield return null;
			// The colour is applied before alpha is updated, so each frame shows the previous
			// frame's alpha, which starts at 1 and falls to about 0 after 2 seconds.
			_btn.SetColor(c);
			_text.SetColor(c);
			c.a = fadeOutDuration/ 2f;
			fadeOutDuration -= Time.deltaTime;
		}


		gameObject.SetActive(false);
	}

}
