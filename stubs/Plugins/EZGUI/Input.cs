// Stand-in for EZ GUI (Above and Beyond Software's UI kit, a game-modified copy): the pointer
// types and the input plumbing shared by its controls. Written from the game's calls.
using UnityEngine;

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZValueChangedDelegate(IUIObject obj);

/// <summary>One pointer event as the UI manager hands it to a control.</summary>
public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }

	public enum POINTER_TYPE { MOUSE, TOUCHPAD, RAY }

	public POINTER_TYPE type;
	public int id;
	public INPUT_EVENT evt;
	public IUIObject targetObj;
	public Vector3 inputDelta;
	public Camera camera;
	public RaycastHit hitInfo;
	public int layerMask;
	public float rayDepth;
}

/// <summary>What the UI manager needs of a control to hand it input.</summary>
public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	bool controlIsEnabled { get; set; }
	void AddInputDelegate(EZInputDelegate del);
	void RemoveInputDelegate(EZInputDelegate del);
	void OnInput(POINTER_INFO ptr);
}

/// <summary>A control that can stand in a UIScrollList.</summary>
public interface IUIListObject : IUIObject
{
}

/// <summary>A UI camera: the camera, the layers its rays hit and how far.</summary>
public class EZCameraSettings
{
	public Camera camera;
	public LayerMask mask = -1;
	public float rayDepth = float.PositiveInfinity;
}

/// <summary>A control's list of state transitions (visual only here: none are played).</summary>
public class EZTransitionList
{
}
