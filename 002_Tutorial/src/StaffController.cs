/*
 * Shows a scrolling staff roll inside a dialog: ShowStaff instantiates the cached prefab, wraps it
 * in a square dialog background and starts the processScroll coroutine, while the close callback
 * stops it and destroys the object. Awake first swaps labels whose text begins with "@" for a
 * localized string picked by the language setting, then hooks three touch areas. processScroll
 * collects every text and sprite under _content as a line, moves _content upward each frame by
 * _currSpeed and fades lines in and out near the visible edges, wrapping round at both ends. The
 * touch handlers share _currSpeed with the coroutine: pause, fast-forward and reverse while held,
 * normal speed on release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using UnityEngine;

public class StaffController : MonoBehaviour
{
	/// <summary>
	/// One scrolled element, text or sprite, with its vertical centre and height in _content's
	/// local space; processScroll sets only one of text or sprite per line.
	/// </summary>
	private struct Line
	{
		public float y;

		public float height;

		public SpriteText text;

		public SpriteRoot sprite;

		/// <summary>
		/// Hides the object at alpha 0 and shows it with the given alpha otherwise; text takes
		/// precedence over sprite, and the colour is written only when alpha changes. A negative
		/// alpha leaves the object as it is.
		/// </summary>
		public void ApplyAlpha(float a)
		{
			if (text != null)
			{
				if (a == 0f && text.gameObject.activeSelf)
				{
					text.gameObject.SetActive(false);
				}
				else if (a > 0f)
				{
					Color color = text.Color;
					if (color.a != a)
					{
						color.a = a;
						text.Color = color;
					}
					text.gameObject.SetActive(true);
				}
				return;
			}
			if (!(sprite != null))
			{
				return;
			}
			if (a == 0f && sprite.gameObject.activeSelf)
			{
				sprite.gameObject.SetActive(false);
			}
			else if (a > 0f)
			{
				Color color2 = sprite.Color;
				if (color2.a != a)
				{
					color2.a = a;
					sprite.Color = color2;
				}
				sprite.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Inspector row mapping a key, without the leading "@", to its text in each of three
	/// languages.
	/// </summary>
	[Serializable]
	public class LocalKeyValue
	{
		public string Key;

		public string ValueKR;

		public string ValueDA;

		public string ValueDR;
	}

	private delegate string StringGetter(LocalKeyValue lkv);

	public TileButtonHandler _areaPause;

	public TileButtonHandler _areaFF;

	public TileButtonHandler _areaRev;

	public float _contentWidth;

	public float _contentHeight;

	/// <summary>
	/// Distance in local units over which a line fades in or out at the top and bottom edges of the
	/// visible area.
	/// </summary>
	public float _fadeThreshold = 20f;

	public Transform _content;

	public float _speedNormal;

	public float _speedFast;

	public LocalKeyValue[] _localKeyValue;

	/// <summary>
	/// Scroll speed in units per second, shared between the coroutine and the touch handlers;
	/// negative scrolls backwards, zero pauses.
	/// </summary>
	private float _currSpeed;

	private void Awake()
	{
		// Localization runs only in play mode, so the "@" keys are left in place outside it.
		if (Application.isPlaying)
		{
			Dictionary<string, LocalKeyValue> dictionary = new Dictionary<string, LocalKeyValue>();
			StringGetter getter;
			// Settings_Lang 1 picks ValueKR, 3 to 5 pick ValueDA, and every other value picks
			// ValueDR.
			switch (JDGameData.Settings_Lang)
			{
			case 1:
				getter = ((LocalKeyValue kv) => kv.ValueKR);
				break;
			case 3:
			case 4:
			case 5:
				getter = ((LocalKeyValue kv) => kv.ValueDA);
				break;
			default:
				getter = ((LocalKeyValue kv) => kv.ValueDR);
				break;
			}
			LocalKeyValue[] localKeyValue = _localKeyValue;
			foreach (LocalKeyValue entry in localKeyValue)
			{
				// Dictionary.Add throws on a duplicate or null Key, so each key in _localKeyValue
				// must be unique and set.
				dictionary.Add(entry.Key, entry);
			}
			LocalKeyValue value;
			foreach (SpriteText label in _content.GetComponentsInChildren<SpriteText>())
			{
				string text = label.Text;
				// A label such as "@title" is looked up as "title"; unknown keys and labels
				// without "@" keep their text.
				if (text.StartsWith("@") && dictionary.TryGetValue(text.Substring(1), out value))
				{
					label.text = getter(value);
					label.Text = label.text;
				}
			}
		}
		_areaPause.AddInputDelegate(TouchPause);
		_areaFF.AddInputDelegate(TouchFF);
		_areaRev.AddInputDelegate(TouchRev);
	}

	/// <summary>
	/// Widens the box topLeft/bottomRight (y grows upward) to include the element and returns a
	/// Line with its centre and height. Example: tl.y 10 and br.y -6 give y 2 and height 16.
	/// </summary>
	private static Line makeLine(ref Vector3 topLeft, ref Vector3 bottomRight, Vector3 tl, Vector3 br, SpriteText t, SpriteRoot s)
	{
		topLeft.x = Mathf.Min(topLeft.x, tl.x);
		topLeft.y = Mathf.Max(topLeft.y, tl.y);
		bottomRight.x = Mathf.Max(bottomRight.x, br.x);
		bottomRight.y = Mathf.Min(bottomRight.y, br.y);
		Line result = default(Line);
		result.y = (tl.y + br.y) / 2f;
		result.height = tl.y - br.y;
		result.text = t;
		result.sprite = s;
		return result;
	}

	private IEnumerator processScroll()
	{
		List<Line> lines = new List<Line>();
		float offset = 0f;
		Vector3 offPos = _content.localPosition;
		Vector3 minXY = Vector3.zero;
		Vector3 maxXY = Vector3.zero;
		// Every element starts hidden with alpha 0 so nothing shows before the first frame applies
		// the fade.
		SpriteText[] labels = _content.GetComponentsInChildren<SpriteText>();
		foreach (SpriteText label in labels)
		{
			Vector3 localPosition = label.transform.localPosition;
			Color color = label.Color;
			color.a = 0f;
			label.Color = color;
			label.gameObject.SetActive(false);
			lines.Add(makeLine(ref minXY, ref maxXY, localPosition + label.UnclippedTopLeft, localPosition + label.UnclippedBottomRight, label, null));
		}
		SpriteRoot[] parts = _content.GetComponentsInChildren<SpriteRoot>();
		foreach (SpriteRoot p in parts)
		{
			Vector3 localPosition2 = p.transform.localPosition;
			Color color2 = p.Color;
			color2.a = 0f;
			p.Color = color2;
			p.gameObject.SetActive(false);
			lines.Add(makeLine(ref minXY, ref maxXY, localPosition2 + p.UnclippedTopLeft, localPosition2 + p.UnclippedBottomRight, null, p));
		}
		if (lines.Count <= 0)
		{
			yield break;
		}
		// Sorts by y descending, so lines[0] is the topmost element and the last is the lowest;
		// top and bottom then add offPos.y to place them in the parent's coordinates.
		lines.Sort((Line lhs, Line rhs) => (lhs.y != rhs.y) ? ((lhs.y > rhs.y) ? (-1) : 1) : 0);
		Line line = lines[0];
		float top = offPos.y + line.y + line.height / 2f;
		line = lines[lines.Count - 1];
		float bottom = offPos.y + line.y - line.height / 2f;
		// startOffset puts the top edge of the first line just below the bottom of the visible
		// area; endOffset moves the last line's bottom just past the top. Example: with top 100,
		// bottom -900 and _contentHeight 400, start is -300 and end is 1100.
		float startOffset = 0f - top - _contentHeight / 2f;
		float endOffset = 0f - bottom + _contentHeight / 2f;
		offset = startOffset;
		_currSpeed = _speedNormal;
		while (true)
		{
			_content.localPosition = new Vector3(offPos.x, offset, offPos.z);
			// While paused the position does not change, so the alphas from the last moving frame
			// still hold.
			if (_currSpeed != 0f)
			{
				foreach (Line item in lines)
				{
					float lineTop = offset + item.y + item.height / 2f;
					float lineBottom = lineTop - item.height;
					// The visible band is plus or minus _contentHeight/2. Example with
					// _contentHeight 400 and _fadeThreshold 20: a line top at 190 gets alpha
					// (200-190)/20 = 0.5, a line bottom at -195 gets (-195+200)/20 = 0.25.
					if (lineTop > _contentHeight / 2f || lineBottom < (0f - _contentHeight) / 2f)
					{
						item.ApplyAlpha(0f);
					}
					else if (lineTop > _contentHeight / 2f - _fadeThreshold)
					{
						item.ApplyAlpha((_contentHeight / 2f - lineTop) / _fadeThreshold);
					}
					else if (lineBottom < (0f - _contentHeight) / 2f + _fadeThreshold)
					{
						item.ApplyAlpha((lineBottom + _contentHeight / 2f) / _fadeThreshold);
					}
					else
					{
						item.ApplyAlpha(1f);
					}
				}
			}
			yield return null;
			// Moving past endOffset restarts from startOffset, and reversing below startOffset
			// jumps to endOffset, so the roll loops in both directions.
			offset += _currSpeed * Time.deltaTime;
			if (offset > endOffset)
			{
				offset = startOffset;
			}
			else if (offset < startOffset)
			{
				offset = endOffset;
			}
		}
	}

	private void start()
	{
		// Started by name so that StopCoroutine with the same string can stop it.
		StartCoroutine("processScroll");
	}

	private void stop()
	{
		StopCoroutine("processScroll");
	}

	/// <summary>
	/// Builds and shows the staff dialog; the close callback stops scrolling before the default
	/// handling and then destroys the instantiated prefab.
	/// </summary>
	public static void ShowStaff()
	{
		UIStackManager instance = UIStackManager.Instance;
		GameObject gameObject = instance.InstantiateWithCachedPrefab("Dialog_Staff");
		StaffController staffCtrl = gameObject.GetComponent<StaffController>();
		DialogBackground dialogBackground = DialogBackground.CreateSquareDialogBackground();
		TorchStringTable instance2 = TorchStringTable.Instance;
		dialogBackground._TitleText.Text = "Staff Roll";
		dialogBackground._ContentText.Text = string.Empty;
		dialogBackground._ContentRoot = gameObject;
		dialogBackground._ContentWidth = staffCtrl._contentWidth;
		dialogBackground._ContentHeight = staffCtrl._contentHeight;
		dialogBackground._ButtonInfos = new DialogBackground.ButtonInfo[1]
		{
			new DialogBackground.ButtonInfo(instance2.GetString("close"), "DIALOG_BACKGROUND_BACK")
		};
		dialogBackground._Callback = delegate(DialogBackground sdb)
		{
			staffCtrl.stop();
			DialogBackground.DEFAULT_CALLBACK(sdb);
			UnityEngine.Object.Destroy(staffCtrl.gameObject);
		};
		dialogBackground.Apply();
		dialogBackground.Show(false);
		// Scrolling starts after the dialog is shown; processScroll reads _content's position and
		// children at that moment.
		staffCtrl.start();
	}

	private void TouchPause(ref POINTER_INFO ptr)
	{
		// Ignores events whose target is not this area; a press pauses, and any release or tap
		// restores normal speed.
		if (!(ptr.targetObj != _areaPause))
		{
			switch (ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				_currSpeed = 0f;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				_currSpeed = _speedNormal;
				break;
			}
		}
	}

	/// <summary>
	/// Holding the area scrolls at _speedFast; release, tap or releasing off the area returns to
	/// _speedNormal.
	/// </summary>
	private void TouchFF(ref POINTER_INFO ptr)
	{
		if (!(ptr.targetObj != _areaFF))
		{
			switch (ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				_currSpeed = _speedFast;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				_currSpeed = _speedNormal;
				break;
			}
		}
	}

	private void TouchRev(ref POINTER_INFO ptr)
	{
		if (!(ptr.targetObj != _areaRev))
		{
			switch (ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				// A negative speed moves offset down, so the roll runs backwards and wraps from
				// startOffset to endOffset.
				_currSpeed = 0f - _speedFast;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				_currSpeed = _speedNormal;
				break;
			}
		}
	}
}
