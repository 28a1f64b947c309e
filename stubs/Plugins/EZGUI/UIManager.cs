// Stand-in for EZ GUI's UIManager (game-modified copy): the UI cameras, the input lock, the
// top-most control's back handler and the pointer listeners. It also takes the start's `tap`,
// `text` and `screen` commands (through the engine's hooks) and hands a tap to the control as the
// device's touch input would.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : MonoBehaviour
{
	public delegate void PointerInfoDelegate(POINTER_INFO ptr);

	public delegate void OnTopMostCtrlChanged(Transform topMostCtrl);

	static UIManager s_instance;

	public EZCameraSettings[] uiCameras;
	public LayerMask rayMask = -1;
	public bool blockInput;
	public AudioClip defaultClickSound;
	public AudioClip defaultDisabledClickSound;

	PointerInfoDelegate m_mouseTouchListeners;
	readonly List<KeyValuePair<Transform, OnTopMostCtrlChanged>> m_topMost = new List<KeyValuePair<Transform, OnTopMostCtrlChanged>>();
	bool m_topMostEnabled = true;

	/// <summary>The scene's UI manager; one is made (with a UI camera) when the scene has none.</summary>
	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("UIManager");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<UIManager>();
			}
			s_instance.EnsureCamera();
			return s_instance;
		}
	}

	public static bool Exists()
	{
		return s_instance != null;
	}

	void Awake()
	{
		s_instance = this;
	}

	void Start()
	{
		EnsureCamera();
	}

	// A UI manager that was given no UI camera gets one of its own.
	void EnsureCamera()
	{
		if (uiCameras != null && uiCameras.Length > 0)
			return;
		GameObject cam = new GameObject("UICamera");
		cam.transform.parent = transform;
		EZCameraSettings settings = new EZCameraSettings();
		settings.camera = cam.AddComponent<Camera>();
		settings.mask = rayMask;
		uiCameras = new EZCameraSettings[] { settings };
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	void Update()
	{
		// The device's back key goes to the top-most control.
		if (m_topMostEnabled && m_topMost.Count > 0 && Input.GetKeyDown(KeyCode.Escape))
		{
			KeyValuePair<Transform, OnTopMostCtrlChanged> top = m_topMost[m_topMost.Count - 1];
			if (top.Value != null)
				top.Value(top.Key);
		}
	}

	public void LockInput()
	{
		blockInput = true;
	}

	public void UnlockInput()
	{
		blockInput = false;
	}

	public void LockInputDuring(float sec)
	{
		StartCoroutine(LockInputFor(sec));
	}

	IEnumerator LockInputFor(float sec)
	{
		LockInput();
		yield return new WaitForSeconds(sec);
		UnlockInput();
	}

	public void ChangeCameraRayMask(int mask)
	{
		rayMask = mask;
		foreach (EZCameraSettings cam in uiCameras)
			cam.mask = mask;
	}

	public void AddMouseTouchPtrListener(PointerInfoDelegate del)
	{
		m_mouseTouchListeners += del;
	}

	public void RemoveMouseTouchPtrListener(PointerInfoDelegate del)
	{
		m_mouseTouchListeners -= del;
	}

	public void SetTopMostCtrl(Transform ctrl, OnTopMostCtrlChanged onBack)
	{
		RemoveTopMostCtrl(ctrl);
		m_topMost.Add(new KeyValuePair<Transform, OnTopMostCtrlChanged>(ctrl, onBack));
	}

	public void RemoveTopMostCtrl(Transform ctrl)
	{
		m_topMost.RemoveAll(e => e.Key == ctrl);
	}

	public void EnableTopMostControl(bool enable)
	{
		m_topMostEnabled = enable;
	}

	/// <summary>
	/// A tap on obj as a touch screen gives it: PRESS, then TAP on release, each to the pointer
	/// listeners and then to the control on obj or a parent (not to the control while input is
	/// locked). False when there is neither a control nor a listener to take it.
	/// </summary>
	public static bool Tap(GameObject obj)
	{
		IUIObject ctrl = FindControl(obj);
		UIManager mgr = instance;
		if (ctrl == null && mgr.m_mouseTouchListeners == null)
			return false;
		mgr.Deliver(ctrl, POINTER_INFO.INPUT_EVENT.PRESS, obj);
		mgr.Deliver(ctrl, POINTER_INFO.INPUT_EVENT.TAP, obj);
		return true;
	}

	/// <summary>Typing value into the text field on obj. False when obj holds none.</summary>
	public static bool Type(GameObject obj, string value)
	{
		UITextField field = obj == null ? null : obj.GetComponentInParent<UITextField>();
		if (field == null || !obj.activeInHierarchy)
			return false;
		instance.Deliver(field, POINTER_INFO.INPUT_EVENT.PRESS, obj);
		instance.Deliver(field, POINTER_INFO.INPUT_EVENT.TAP, obj);
		if (instance.blockInput)
			Debug.Log("UIManager: input is locked, typing into " + Engine.PathOf(obj) + " dropped");
		else
			field.TypeText(value);
		return true;
	}

	// The control on obj or, as a touch on a label hits the control around it, on its nearest parent.
	static IUIObject FindControl(GameObject obj)
	{
		if (obj == null || !obj.activeInHierarchy)
			return null;
		for (Transform t = obj.transform; t != null; t = t.parent)
		{
			Component c = t.GetComponent<ControlBase>();
			if (c == null)
				c = t.GetComponent<AutoSpriteControlBase>();
			if (c != null)
				return c as IUIObject;
		}
		return null;
	}

	// One pointer event: to the screen-touch listeners, then (unless input is locked) to ctrl.
	void Deliver(IUIObject ctrl, POINTER_INFO.INPUT_EVENT evt, GameObject touched)
	{
		bool locked = blockInput;
		EnsureCamera();
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.type = POINTER_INFO.POINTER_TYPE.TOUCHPAD;
		ptr.evt = evt;
		ptr.targetObj = ctrl;
		ptr.camera = uiCameras[0].camera;
		ptr.layerMask = rayMask;
		ptr.rayDepth = uiCameras[0].rayDepth;
		if (m_mouseTouchListeners != null)
			m_mouseTouchListeners(ptr);
		if (ctrl == null)
			return;
		if (locked)
			Debug.Log("UIManager: input is locked, " + evt + " on " + Engine.PathOf(touched) + " reaches no control");
		else if (ctrl.gameObject != null && ctrl.gameObject.activeInHierarchy)
			ctrl.OnInput(ptr);
	}

	static bool s_hooked;

	/// <summary>Puts Tap, Type and the labels' texts on the engine's hooks for the start's commands.</summary>
	internal static void RegisterStartHooks()
	{
		lock (typeof(UIManager))
		{
			if (s_hooked)
				return;
			s_hooked = true;
			Engine.Tap = Tap;
			Engine.TypeText = Type;
			Engine.TextProviders.Add(SpriteText.ShownText);
		}
	}
}
