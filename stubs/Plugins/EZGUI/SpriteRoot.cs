// Stand-in for EZ GUI's SpriteRoot and SimpleSprite: a sprite's size, anchor, colour and
// truncation as the game reads and sets them (nothing is drawn).
using UnityEngine;

/// <summary>A sprite is a mesh: it carries a renderer, whose material the game reads.</summary>
[RequireComponent(typeof(MeshRenderer))]
public class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT, UPPER_CENTER, UPPER_RIGHT,
		MIDDLE_LEFT, MIDDLE_CENTER, MIDDLE_RIGHT,
		BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	public float width;
	public float height;
	public ANCHOR_METHOD Anchor = ANCHOR_METHOD.MIDDLE_CENTER;
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
	public bool applyStretchByAspectRatio;
	public bool imageIsStretched;

	protected object m_spriteMesh;
	protected Color m_color = Color.white;
	protected Material m_material;
	protected Camera m_renderCamera;
	protected float m_truncateRight = 1f;
	protected float m_truncateTop = 1f;

	public Color Color
	{
		get { return m_color; }
		set { SetColor(value); }
	}

	public Camera renderCamera
	{
		get { return m_renderCamera; }
		set { m_renderCamera = value; }
	}

	/// <summary>The unclipped upper-left corner in local space, from the size and the anchor.</summary>
	public virtual Vector3 UnclippedTopLeft
	{
		get
		{
			Vector2 o = AnchorOffset();
			return new Vector3(o.x, o.y + height, 0f);
		}
	}

	public virtual Vector3 UnclippedBottomRight
	{
		get
		{
			Vector2 o = AnchorOffset();
			return new Vector3(o.x + width, o.y, 0f);
		}
	}

	// Lower-left corner of the sprite relative to its anchor point.
	Vector2 AnchorOffset()
	{
		int i = (int)Anchor;
		if (Anchor == ANCHOR_METHOD.TEXTURE_OFFSET)
			i = (int)ANCHOR_METHOD.MIDDLE_CENTER;
		float x = -(i % 3) * width * 0.5f;
		float y = -(2 - i / 3) * height * 0.5f;
		return new Vector2(x, y);
	}

	protected virtual void Awake()
	{
	}

	public virtual void Start()
	{
	}

	protected virtual void OnEnable()
	{
	}

	public virtual void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	public virtual void SetColor(Color c)
	{
		m_color = c;
	}

	public virtual void SetMaterial(Material m)
	{
		m_material = m;
	}

	/// <summary>Shows only the left pct (0..1) of the sprite.</summary>
	public void TruncateRight(float pct)
	{
		m_truncateRight = Mathf.Clamp01(pct);
	}

	/// <summary>Shows only the bottom pct (0..1) of the sprite.</summary>
	public void TruncateTop(float pct)
	{
		m_truncateTop = Mathf.Clamp01(pct);
	}
}

public class SimpleSprite : SpriteRoot
{
	public void Setup(float w, float h, Vector2 lowerleftPixel, Vector2 pixeldimensions)
	{
		lowerLeftPixel = lowerleftPixel;
		pixelDimensions = pixeldimensions;
		SetSize(w, h);
	}
}
