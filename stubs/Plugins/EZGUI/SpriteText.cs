// Stand-in for EZ GUI's SpriteText: a text label. It keeps the text, colour, size and layout the
// game sets and measures the text (nothing is drawn); the start's `screen` prints the active ones.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public enum Alignment_Type { Left, Center, Right }

	public enum Anchor_Pos
	{
		Upper_Left, Upper_Center, Upper_Right,
		Middle_Left, Middle_Center, Middle_Right,
		Lower_Left, Lower_Center, Lower_Right
	}

	public string text = string.Empty;
	public float characterSize = 1f;
	public float maxWidth;
	public Alignment_Type alignment = Alignment_Type.Left;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;

	protected Color m_color = Color.white;
	protected Enum m_langId;
	protected TextAsset m_font;
	protected Material m_fontMaterial;
	protected bool m_hidden;
	protected float m_totalWidth;
	protected float m_totalHeight;

	static readonly Regex ColorTag = new Regex(@"\[#[0-9A-Fa-f]{6,8}\]");

	static SpriteText()
	{
		UIManager.RegisterStartHooks();
	}

	public string Text
	{
		get { return text; }
		set
		{
			text = value ?? string.Empty;
			UpdateMesh();
		}
	}

	public Color Color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	/// <summary>Width of the widest line, wrapped at maxWidth when that is set.</summary>
	public float TotalWidth
	{
		get { return m_totalWidth; }
	}

	public Vector3 UnclippedTopLeft
	{
		get { return new Vector3(AnchorX(), AnchorY() + m_totalHeight, 0f); }
	}

	public Vector3 UnclippedBottomRight
	{
		get { return new Vector3(AnchorX() + m_totalWidth, AnchorY(), 0f); }
	}

	float AnchorX()
	{
		return -((int)anchor % 3) * m_totalWidth * 0.5f;
	}

	float AnchorY()
	{
		return -(2 - (int)anchor / 3) * m_totalHeight * 0.5f;
	}

	protected virtual void Awake()
	{
		UpdateMesh();
	}

	public void SetColor(Color c)
	{
		m_color = c;
	}

	/// <summary>The language whose glyphs the text is shown with (the font choice; kept only).</summary>
	public void SetLangId(Enum lang)
	{
		m_langId = lang;
	}

	public void SetCharacterSize(float size)
	{
		characterSize = size;
		UpdateMesh();
	}

	public void SetFont(TextAsset fontDef, Material fontMaterial)
	{
		m_font = fontDef;
		m_fontMaterial = fontMaterial;
		UpdateMesh();
	}

	public void SetAlignment(Alignment_Type a)
	{
		alignment = a;
	}

	public void SetAnchor(Anchor_Pos a)
	{
		anchor = a;
	}

	public void Hide(bool tf)
	{
		m_hidden = tf;
	}

	/// <summary>Width of one line of s at this label's character size, colour tags left out.</summary>
	public float GetWidth(string s)
	{
		float w = 0f;
		foreach (char c in ColorTag.Replace(s ?? string.Empty, string.Empty))
			w += CharWidth(c);
		return w;
	}

	// Wide (CJK, Hangul) glyphs take a full character cell, others half of one.
	float CharWidth(char c)
	{
		return (c >= '\u1100' ? 1f : 0.5f) * characterSize;
	}

	/// <summary>Lays the text out again: line breaks, wrapping at maxWidth, total size.</summary>
	public void UpdateMesh()
	{
		float widest = 0f;
		int lines = 0;
		foreach (string line in ColorTag.Replace(text ?? string.Empty, string.Empty).Split('\n'))
		{
			float w = 0f;
			lines++;
			foreach (char c in line)
			{
				float cw = CharWidth(c);
				if (maxWidth > 0f && w + cw > maxWidth && w > 0f)
				{
					widest = Mathf.Max(widest, w);
					lines++;
					w = 0f;
				}
				w += cw;
			}
			widest = Mathf.Max(widest, w);
		}
		m_totalWidth = widest;
		m_totalHeight = lines * characterSize;
	}

	/// <summary>For the start's `screen`: the text go's label shows, or null when it shows none (or an empty one).</summary>
	internal static string ShownText(GameObject go)
	{
		SpriteText st = go.GetComponent<SpriteText>();
		if (st == null || !st.enabled || st.m_hidden || string.IsNullOrEmpty(st.text))
			return null;
		return st.text;
	}
}
