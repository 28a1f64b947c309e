// Stand-in for EZ GUI's EZScreenPlacement: keeps an object at a position given relative to the
// edges or the centre of the screen, in the UI camera's pixel units.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
	public enum HORIZONTAL_ALIGN { NONE, SCREEN_LEFT, SCREEN_RIGHT, SCREEN_CENTER, OBJECT }

	public enum VERTICAL_ALIGN { NONE, SCREEN_TOP, SCREEN_BOTTOM, SCREEN_CENTER, OBJECT }

	public class RelativeTo
	{
		public HORIZONTAL_ALIGN horizontal = HORIZONTAL_ALIGN.SCREEN_LEFT;
		public VERTICAL_ALIGN vertical = VERTICAL_ALIGN.SCREEN_TOP;
		protected EZScreenPlacement m_placement;

		public RelativeTo(EZScreenPlacement sp)
		{
			m_placement = sp;
		}
	}

	public Vector3 screenPos;
	public bool ignoreZ;
	public bool allowStretchRelativeToAspectRatio;
	public RelativeTo relativeTo;

	protected Camera m_renderCamera;

	/// <summary>The camera the position is given in; the first UI camera unless set.</summary>
	public Camera RenderCamera
	{
		get
		{
			UIManager mgr = UIManager.instance;
			if (m_renderCamera == null && mgr.uiCameras != null && mgr.uiCameras.Length > 0)
				m_renderCamera = mgr.uiCameras[0].camera;
			return m_renderCamera;
		}
		set { m_renderCamera = value; }
	}

	void Awake()
	{
		if (relativeTo == null)
			relativeTo = new RelativeTo(this);
	}

	void Start()
	{
		PositionOnScreen();
	}

	/// <summary>
	/// Moves the object to screenPos from its screen reference point (an edge or the centre),
	/// in camera space one unit a pixel. An axis aligned to NONE or OBJECT keeps its place.
	/// </summary>
	public void PositionOnScreen()
	{
		Camera cam = RenderCamera;
		if (cam == null || relativeTo == null)
			return;
		Vector3 origin = cam.transform.position;
		Vector3 pos = transform.position;
		float halfW = Screen.width * 0.5f;
		float halfH = Screen.height * 0.5f;

		switch (relativeTo.horizontal)
		{
			case HORIZONTAL_ALIGN.SCREEN_LEFT: pos.x = origin.x - halfW + screenPos.x; break;
			case HORIZONTAL_ALIGN.SCREEN_RIGHT: pos.x = origin.x + halfW + screenPos.x; break;
			case HORIZONTAL_ALIGN.SCREEN_CENTER: pos.x = origin.x + screenPos.x; break;
		}
		switch (relativeTo.vertical)
		{
			case VERTICAL_ALIGN.SCREEN_TOP: pos.y = origin.y + halfH + screenPos.y; break;
			case VERTICAL_ALIGN.SCREEN_BOTTOM: pos.y = origin.y - halfH + screenPos.y; break;
			case VERTICAL_ALIGN.SCREEN_CENTER: pos.y = origin.y + screenPos.y; break;
		}
		if (!ignoreZ)
			pos.z = origin.z + screenPos.z;
		transform.position = pos;
	}

	/// <summary>Places this object, then every placed object below it.</summary>
	public void PositionOnScreenRecursively()
	{
		foreach (EZScreenPlacement p in GetComponentsInChildren<EZScreenPlacement>(true))
			p.PositionOnScreen();
	}
}
