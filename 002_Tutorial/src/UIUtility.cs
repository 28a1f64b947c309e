using System;
using UnityEngine;

/// <summary>
/// Helpers shared by the menus: button states, laying out texts and icons side by side, placing
/// one UI object at another, and the "checked today" and item lock flags kept in PlayerPrefs.
/// </summary>
public static class UIUtility
{
	public enum PositionDir
	{
		DIR_RIGHT
	}

	const string DAILY_CHECK_PREFIX = "daily_check_";
	const string DAILY_CHECK_ALWAYS = "always";
	const string ITEM_LOCK_PREFIX = "item_lock_";

	public static void SetButtonEnabled(IUIObject button, bool enabled)
	{
		button.controlIsEnabled = enabled;
	}

	/// <summary>
	/// Shows the button as enabled or disabled (its normal or disabled tile) and leaves its input as
	/// it is.
	/// </summary>
	public static void SetButtonEnabledOnlyDisplay(TileButtonHandler button, bool enabled)
	{
		int state = enabled ? 0 : 3;
		TileContent content = button.GetComponent(typeof(MultiSimpleSprite)) as TileContent;
		if (content == null)
			content = button.GetComponent(typeof(AutoSimpleSprite)) as TileContent;
		if (content != null && button._stateInfo != null && state < button._stateInfo.Length)
			content.TileIndex = button._stateInfo[state].TileIndex;
	}

	/// <summary>
	/// Writes the value into the text and puts the icons that are children of the text just left of
	/// its first character.
	/// </summary>
	public static void SetTextWithIconOnLeft(SpriteText text, object value)
	{
		text.Text = (value == null) ? string.Empty : value.ToString();
		float left = text.UnclippedTopLeft.x;
		foreach (Transform child in text.transform)
		{
			SpriteRoot icon = child.GetComponent<SpriteRoot>();
			if (icon == null)
				continue;
			Vector3 pos = child.localPosition;
			pos.x = left - icon.width * 0.5f;
			child.localPosition = pos;
		}
	}

	/// <summary>
	/// Moves target onto dest in x and y (plus offset), keeping its own z.
	/// </summary>
	public static void MoveToTransform2D(Transform target, Transform dest, Vector3 offset = default(Vector3))
	{
		Vector3 pos = dest.position + offset;
		pos.z = target.position.z;
		target.position = pos;
	}

	/// <summary>
	/// The position of source in the space target's localPosition is written in (target's parent).
	/// </summary>
	public static Vector3 GetRelativeLocalPosition(Transform source, Transform target)
	{
		Transform parent = target.parent;
		return (parent == null) ? source.position : parent.InverseTransformPoint(source.position);
	}

	/// <summary>
	/// Lines the components up left to right, each margin (or the spacing) apart, and centres the row
	/// on center. Inactive components are left out when ignoreInactive is set.
	/// </summary>
	public static void AlignComponentsHorizontallyToCenter(Transform[] components, Transform center, bool ignoreInactive = true, float spacing = 0, int[] margins = null)
	{
		float width = rowWidth(components, ignoreInactive, spacing, margins);
		layoutRow(components, center.position.x - width * 0.5f, ignoreInactive, spacing, margins);
	}

	public static void AlignComponentsHorizontallyToLeft(Transform[] components, Transform left)
	{
		float leftEdge, rightEdge;
		getEdges(left, out leftEdge, out rightEdge);
		layoutRow(components, leftEdge, true, 0, null);
	}

	public static void AlignComponentsHorizontallyToRight(Transform[] components, Transform right)
	{
		float leftEdge, rightEdge;
		getEdges(right, out leftEdge, out rightEdge);
		layoutRow(components, rightEdge - rowWidth(components, true, 0, null), true, 0, null);
	}

	/// <summary>
	/// Puts obj beside target, gap apart.
	/// </summary>
	public static void PositionObject(GameObject obj, PositionDir dir, GameObject target, float gap)
	{
		float targetLeft, targetRight, objLeft, objRight;
		getEdges(target.transform, out targetLeft, out targetRight);
		getEdges(obj.transform, out objLeft, out objRight);
		Vector3 pos = obj.transform.position;
		pos.x += targetRight + gap - objLeft;
		obj.transform.position = pos;
	}

	/// <summary>
	/// Stretches the sprite over the width of the text at target, extra wider, centred on it.
	/// </summary>
	public static void StretchSpriteHorizontally(SpriteRoot sprite, Transform target, float extra)
	{
		float left, right;
		getEdges(target, out left, out right);
		float scale = sprite.transform.lossyScale.x;
		sprite.SetSize((right - left) / (scale == 0 ? 1 : scale) + extra, sprite.height);
		Vector3 pos = sprite.transform.position;
		pos.x = (left + right) * 0.5f;
		sprite.transform.position = pos;
	}

	public static void SetAlpha(Transform target, float alpha, bool recursive)
	{
		SpriteRoot sprite = target.GetComponent<SpriteRoot>();
		if (sprite != null)
		{
			Color c = sprite.Color;
			c.a = alpha;
			sprite.SetColor(c);
		}
		SpriteText text = target.GetComponent<SpriteText>();
		if (text != null)
		{
			Color c = text.Color;
			c.a = alpha;
			text.SetColor(c);
		}
		if (recursive)
		{
			foreach (Transform child in target)
				SetAlpha(child, alpha, true);
		}
	}

	/// <summary>
	/// The screen's size in the world units of the UI camera (cam, or the first UI camera).
	/// </summary>
	public static Vector2 GetScreenDimension(Camera cam = null)
	{
		if (cam == null && UIManager.Exists() && UIManager.instance.uiCameras != null && UIManager.instance.uiCameras.Length > 0)
			cam = UIManager.instance.uiCameras[0].camera;
		if (cam == null)
			cam = Camera.main;
		if (cam == null || !cam.orthographic)
			return new Vector2(Screen.width, Screen.height);
		float height = cam.orthographicSize * 2f;
		return new Vector2(height * cam.aspect, height);
	}

	public static Vector2 GetScreenSizeByWorldUnit()
	{
		return GetScreenDimension();
	}

	public static string GetClassName(uint classType)
	{
		return TorchStringTable.Instance.GetString(string.Format("char_class_name_{0}", classType));
	}

	/// <summary>
	/// A copy of a protocol message that shares nothing with the original.
	/// </summary>
	public static object DeepCopy(object source)
	{
		return (source == null) ? null : new MessageSerializer().DeepClone(source);
	}

	/// <summary>
	/// Whether key was checked: today when daily (or for good), at all otherwise. makeChecked marks
	/// it checked (today or for good, as daily says) when it was not.
	/// </summary>
	public static bool GetDailyChecked(string key, bool makeChecked = false, bool daily = true)
	{
		string value = PlayerPrefs.GetString(DAILY_CHECK_PREFIX + key, string.Empty);
		bool isChecked = daily ? (value == today() || value == DAILY_CHECK_ALWAYS) : value.Length > 0;
		if (makeChecked && !isChecked)
			MakeDailyChecked(key, daily);
		return isChecked;
	}

	/// <summary>
	/// Marks key checked for today (daily) or for good.
	/// </summary>
	public static void MakeDailyChecked(string key, bool daily = true)
	{
		PlayerPrefs.SetString(DAILY_CHECK_PREFIX + key, daily ? today() : DAILY_CHECK_ALWAYS);
		PlayerPrefs.Save();
	}

	public static bool IsItemLock(ulong iid)
	{
		return PlayerPrefs.GetInt(ITEM_LOCK_PREFIX + iid, 0) != 0;
	}

	public static void SetItemLock(ulong iid, bool isLock)
	{
		PlayerPrefs.SetInt(ITEM_LOCK_PREFIX + iid, isLock ? 1 : 0);
		PlayerPrefs.Save();
	}

	static string today()
	{
		return DateTime.Now.ToString("yyyyMMdd");
	}

	/// <summary>
	/// The world x of the left and right edge of a text or sprite (its position for anything else).
	/// </summary>
	static void getEdges(Transform t, out float left, out float right)
	{
		float scale = t.lossyScale.x;
		SpriteText text = t.GetComponent<SpriteText>();
		SpriteRoot sprite = (text == null) ? t.GetComponent<SpriteRoot>() : null;
		if (text != null)
		{
			left = t.position.x + text.UnclippedTopLeft.x * scale;
			right = t.position.x + text.UnclippedBottomRight.x * scale;
		}
		else if (sprite != null)
		{
			left = t.position.x + sprite.UnclippedTopLeft.x * scale;
			right = t.position.x + sprite.UnclippedBottomRight.x * scale;
		}
		else
		{
			left = right = t.position.x;
		}
	}

	static bool skip(Transform t, bool ignoreInactive)
	{
		return t == null || (ignoreInactive && !t.gameObject.activeSelf);
	}

	static float gapAfter(int index, float spacing, int[] margins)
	{
		return (margins != null && index < margins.Length) ? margins[index] : spacing;
	}

	static float rowWidth(Transform[] components, bool ignoreInactive, float spacing, int[] margins)
	{
		float width = 0;
		int placed = 0;
		for (int i = 0; i < components.Length; ++i)
		{
			if (skip(components[i], ignoreInactive))
				continue;
			if (placed++ > 0)
				width += gapAfter(i - 1, spacing, margins);
			float left, right;
			getEdges(components[i], out left, out right);
			width += right - left;
		}
		return width;
	}

	static void layoutRow(Transform[] components, float startX, bool ignoreInactive, float spacing, int[] margins)
	{
		float cursor = startX;
		int placed = 0;
		for (int i = 0; i < components.Length; ++i)
		{
			Transform t = components[i];
			if (skip(t, ignoreInactive))
				continue;
			if (placed++ > 0)
				cursor += gapAfter(i - 1, spacing, margins);
			float left, right;
			getEdges(t, out left, out right);
			Vector3 pos = t.position;
			pos.x += cursor - left;
			t.position = pos;
			cursor += right - left;
		}
	}
}
