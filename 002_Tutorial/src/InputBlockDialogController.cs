/*
 * Shows a full-screen input blocker for a tutorial step that leaves one UI control reachable and
 * marks it with an indicator. The singleton is found in the scene or instantiated from a resource
 * prefab. Enabling it parents it under the UI root and registers it with the UI stack; disabling
 * it clears both callbacks and unregisters it. The Block methods shift the chosen control's local
 * z so it sits in front of the blocking background, and hook onInput into its IUIObject so a
 * matching pointer event fires the selectable callback. Hide undoes the shift and the hook, then
 * deactivates the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class InputBlockDialogController : MonoBehaviour {
    private const string TAG = "INPUT_BLOCK";

    public delegate void InvokeDelegate();

    private static InputBlockDialogController _instance;
    /// <summary>
    /// Lookup order is the cached _instance, then any InputBlockDialogController already in the
    /// scene, then a fresh copy of the "UI_InputBlockDialog" prefab from Resources.
    /// </summary>
    public static InputBlockDialogController Instance {
        get {
            if (null == _instance) {
                //first search for existing singleton instance of dialog
                _instance = FindObjectOfType(typeof(InputBlockDialogController)) as InputBlockDialogController;

                //or, if that fails, load it from our resources directory
                if (_instance == null) {
                    GameObject go = Resources.Load("UI_InputBlockDialog") as GameObject;
                    GameObject instance = (GameObject)Instantiate(go);

                    _instance = instance.GetComponent<InputBlockDialogController>();
                }
            }

            return _instance;
        }
    }
    
    public  GameObject _selectableAreaIndicator;
    public  GameObject _finger;
    public  AutoSimpleSprite _blackBackgroundPanel;
    public  UIButton _backgoundButton;
	public  GameObject _allowedUI;
    public bool      haveButton;    //判断是否有Button上生成了箭头
    /// <summary>
    /// Fixed at -0.5. The z adjustments subtract (distance - this), so a control lands 0.5 units
    /// past the reference plane on the side opposite the plane's forward.
    /// </summary>
    public float     AllowedUIDepthBuffer
    {
        get
        {
            return -0.5f;
        }
    }

	/// <summary>
	/// Local z of the allowed control before it was pulled forward. Hide writes it back.
	/// </summary>
	private float _allowedUIOriginalZ;

    /// <summary>
    /// Both callbacks are replaced by each Block call and cleared by Block and OnDisable, so
    /// callbacks from an earlier step cannot fire later.
    /// </summary>
    private InvokeDelegate _onClickBlockedDelegate;
    private InvokeDelegate _onClickSelectableDelegate;

    /// <summary>
    /// Claims the singleton slot and keeps the dialog alive across scene loads.
    /// </summary>
    private void        Awake (){
        _instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);
    }
    
    /// <summary>
    /// Runs on every activation. It re-parents under the UI root, zeroes the rotation and places
    /// the dialog at local z 5. It then adds the dialog to the UI stack under TAG with value 180,
    /// if a UI manager exists.
    /// </summary>
    private void        OnEnable (){
        transform.parent = UIRootController.Instance.gameObject.transform;
        transform.localEulerAngles = Vector3.zero;
        transform.localPosition = new Vector3(0, 0, 5);

        if (UIManager.Exists() == true)
        {
            UIStackManager stack = UIStackManager.Instance;
            if (null != stack)
            {
                stack.AddNearest(TAG, gameObject, 180);
                stack.Position();
            }
        }
    }

    private void        OnDisable (){
        _onClickBlockedDelegate    = null;
        _onClickSelectableDelegate = null;

        if (UIManager.Exists() == true)
        {
            UIStackManager stack = UIStackManager.Instance;
            if (null != stack)
            {
                stack.RemoveByTag(TAG);
            }
        }
    }
    
    /// <summary>
    /// The blocked callback runs first on every background touch. When no control was hooked
    /// (haveButton false), the touch also counts as a selectable click.
    /// </summary>
    private void        onBackgroundTouch (){
        if (_onClickBlockedDelegate != null) {
			_onClickBlockedDelegate();
		}
		
		if (!haveButton) {
			if (_onClickSelectableDelegate != null && !haveButton) {
				_onClickSelectableDelegate();
			}
		}
    }
	
	/// <summary>
	/// The pointer event type that onInput treats as a click on the allowed control; set by the
	/// Block methods and TAP by default.
	/// </summary>
	private POINTER_INFO.INPUT_EVENT _invokeEvt;
	/// <summary>
	/// Registered as an input delegate on the allowed control. Any event other than _invokeEvt is
	/// ignored.
	/// </summary>
	private void        onInput(ref POINTER_INFO ptr) {
		if (ptr.evt == _invokeEvt) {
	        if (_onClickSelectableDelegate != null) {
				_onClickSelectableDelegate();
			}
		}
    }
    
    /// <summary>
    /// Blocks all input with the indicator and black panel hidden and no callbacks set, so
    /// background touches do nothing.
    /// </summary>
    public  void        Block (){
        gameObject.SetActive(true);
        
        // no blocking allowed item otherwise the following code wont work.
        _onClickBlockedDelegate    = null;
        _onClickSelectableDelegate = null;
        _selectableAreaIndicator.SetActive(false);

        _blackBackgroundPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Places the indicator at a screen-aligned anchor plus pos. It then raycasts from the
    /// indicator to find the nearest UI control under it, pulls that control forward and hooks it.
    /// </summary>
    public  void        BlockWithoutButtonAt (Vector2                       pos, 
                                              EZScreenPlacement.HORIZONTAL_ALIGN hAlign,
                                              EZScreenPlacement.VERTICAL_ALIGN   vAlign,
                                              InvokeDelegate                     onClickSelectableArea,
                                              InvokeDelegate                     onClickBlockedArea,
			                                  POINTER_INFO.INPUT_EVENT           invokeEvt = POINTER_INFO.INPUT_EVENT.TAP)
    {
        gameObject.SetActive(true);
        _selectableAreaIndicator.SetActive(true);
        _finger.SetActive(true);
        _blackBackgroundPanel.gameObject.SetActive(true);

        _onClickSelectableDelegate = onClickSelectableArea;
        _onClickBlockedDelegate    = onClickBlockedArea;
		_invokeEvt                 = invokeEvt;

        // adjust position acording to screen space button
        EZScreenPlacement indicatorEZPlacement = _selectableAreaIndicator.transform.GetComponent<EZScreenPlacement>();
        indicatorEZPlacement.enabled                 = true;
        // With screenPos zeroed, PositionOnScreen snaps the indicator to the bare anchor; pos is
        // then added in local units. For example, pos (100, -50) puts it 100 right and 50 down of
        // the anchor.
        indicatorEZPlacement.screenPos               = Vector3.zero;
        indicatorEZPlacement.relativeTo.horizontal   = hAlign;
        indicatorEZPlacement.relativeTo.vertical     = vAlign;
        indicatorEZPlacement.PositionOnScreen();
        indicatorEZPlacement.transform.localPosition += new Vector3(pos.x, pos.y, 0);
        
        // Rotates the indicator 180° when its local y is 200 or more; a y of 250 flips it, and a y
        // of 150 keeps it upright.
        if ( indicatorEZPlacement.transform.localPosition.y >= 200f )
        {
            _selectableAreaIndicator.transform.localEulerAngles = new Vector3(0, 0, 180);
        }
        else
        {
            _selectableAreaIndicator.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        
        // Must have a collder even if not on the object. otherwise the tap method wont work.
        Vector3 dir     = transform.forward;
        // Only colliders on the UI layer mask are hit. If the target has none, nothing is hooked
        // and haveButton stays false.
        RaycastHit[] r  = Physics.RaycastAll(_selectableAreaIndicator.transform.position,
		                                    transform.forward,
		                                    float.PositiveInfinity,
		                                    TorchCharacterController.uiLayerMask);
        
        // Nearest hits first, so the loop below takes the closest control.
        Array.Sort (r, (RaycastHit lhs, RaycastHit rhs) => {return lhs.distance < rhs.distance ? -1 : 1;});

        haveButton = false;

        // Skips the dialog's own colliders. The first other hit becomes _allowedUI, and the loop
        // ends after it.
        foreach(RaycastHit raycastHit in r) {
			GameObject gameObj = raycastHit.collider.gameObject;
			if(gameObj == _blackBackgroundPanel.gameObject ||
			   gameObj == _selectableAreaIndicator ||
			   gameObj == _backgoundButton.gameObject) {
				continue;
			}
			
			_allowedUI = gameObj;
			
			// distance is signed along the background's forward. If local z follows that axis at
			// unit scale, a control 3 units behind the plane has its z reduced by 3.5.
			Plane backgroundPlane = new Plane(_backgoundButton.transform.forward, _backgoundButton.transform.position);
			float distance        = backgroundPlane.GetDistanceToPoint(_allowedUI.transform.position);
			_allowedUIOriginalZ = _allowedUI.transform.localPosition.z;
			Vector3 temp          = _allowedUI.transform.localPosition;
			temp.z               -= distance - AllowedUIDepthBuffer;
			_allowedUI.transform.localPosition = temp;

            // Parenting the indicator to the control for a moment lets its z be set to -0.1 in the
            // control's space, just in front of it. Setting Transform.parent keeps the world
            // position, so that depth survives the re-parenting.
            _selectableAreaIndicator.transform.parent = _allowedUI.transform;
            temp = _selectableAreaIndicator.transform.localPosition;
			temp.z = -0.1f;
			_selectableAreaIndicator.transform.localPosition = temp;
            _selectableAreaIndicator.transform.parent = transform;
			
			// Prefers the control's own enabled IUIObject, else the first one found in its
			// children. haveButton records whether onInput got attached.
			IUIObject tempUIObj = _allowedUI.GetComponent(typeof(IUIObject)) as IUIObject;
			if(tempUIObj != null && tempUIObj.controlIsEnabled) {
				tempUIObj.AddInputDelegate(onInput);
                haveButton = true;
			} else {
				tempUIObj = _allowedUI.gameObject.GetComponentInChildren(typeof(IUIObject)) as IUIObject;
				if(tempUIObj != null && tempUIObj.controlIsEnabled) {
					tempUIObj.AddInputDelegate(onInput);
                    haveButton = true;
				} else {
                    haveButton = false;
				}
			}
			break;
		}
    }
    /// <summary>
    /// Same as BlockWithoutButtonAt, but the target object is given directly. Screen placement is
    /// disabled so it does not override the position computed here, and the finger is left as it
    /// is.
    /// </summary>
    public  void        BlockWithoutObject (GameObject obj,
                                            Vector2 offset,
                                            InvokeDelegate onClickSelectableArea,
                                            InvokeDelegate onClickBlockedArea,
                                            POINTER_INFO.INPUT_EVENT invokeEvt = POINTER_INFO.INPUT_EVENT.TAP)
    {
        gameObject.SetActive(true);
        _selectableAreaIndicator.SetActive(true);
        _blackBackgroundPanel.gameObject.SetActive(true);
        
        _onClickSelectableDelegate = onClickSelectableArea;
        _onClickBlockedDelegate    = onClickBlockedArea;
		_invokeEvt                 = invokeEvt;
        
        // adjust position acording to screen space button
        EZScreenPlacement indicatorEZPlacement   = _selectableAreaIndicator.transform.GetComponent<EZScreenPlacement>();
        indicatorEZPlacement.enabled             = false;
        _allowedUI                               = obj;
        Plane backgroundPlane           = new Plane(_backgoundButton.transform.forward, _backgoundButton.transform.position);
        float distance                  = backgroundPlane.GetDistanceToPoint(_allowedUI.transform.position);
		_allowedUIOriginalZ             = _allowedUI.transform.localPosition.z;
        Vector3 temp                    = _allowedUI.transform.localPosition;
        temp.z                         -= distance - AllowedUIDepthBuffer;
        _allowedUI.transform.localPosition = temp;
        
        // The indicator position comes from UIUtility.GetRelativeLocalPosition, flattened to z 0
        // and shifted by offset. The 200 flip threshold is tested on this value before it is
        // applied.
        temp           = UIUtility.GetRelativeLocalPosition(_allowedUI.transform, _selectableAreaIndicator.transform);
        temp.z         = 0;
        temp.x        += offset.x;
        temp.y        += offset.y;

		if ( temp.y >= 200f )
		{
			_selectableAreaIndicator.transform.localEulerAngles = new Vector3( 0, 0, 180 );
		}
		else
		{
			_selectableAreaIndicator.transform.localEulerAngles = new Vector3( 0, 0, 0 );
		}
        _selectableAreaIndicator.transform.localPosition = temp;

        _selectableAreaIndicator.transform.parent = _allowedUI.transform;
        temp             = _selectableAreaIndicator.transform.localPosition;
        temp.z           = -0.1f;
        _selectableAreaIndicator.transform.localPosition = temp;
        _selectableAreaIndicator.transform.parent        = transform;
        
        IUIObject tempUIObj = _allowedUI.GetComponent(typeof(IUIObject)) as IUIObject;
        if(tempUIObj != null && tempUIObj.controlIsEnabled) {
            tempUIObj.AddInputDelegate(onInput);
            haveButton = true;
        } else {
            tempUIObj = _allowedUI.gameObject.GetComponentInChildren(typeof(IUIObject)) as IUIObject;
            if(tempUIObj != null && tempUIObj.controlIsEnabled) {
                tempUIObj.AddInputDelegate(onInput);
                haveButton = true;
            } else {
                haveButton = false;
            }
        }
    }
    /// <summary>
    /// Pulls obj in front of the dialog's own plane by the same z rule. It does nothing while the
    /// dialog is inactive, and the old z is not recorded, so Hide does not restore it.
    /// </summary>
    public  void        FrontizeObject (GameObject obj)
    {
        if ( !gameObject.activeSelf )
        {
            return;
        }
        Plane inputBlockPlane = new Plane (transform.forward, transform.position);
        float distance        = inputBlockPlane.GetDistanceToPoint (obj.transform.position);
        Vector3 temp          = obj.transform.localPosition;
        temp.z               -= distance - AllowedUIDepthBuffer;
        obj.transform.localPosition  = temp;
    }
    /// <summary>
    /// Restores the allowed control's z and removes the delegate from the root IUIObject and
    /// from the first IUIObject among its children.
    /// </summary>
    public  void        Hide ()
    {
        if (null != _allowedUI) {
			Vector3 temp = _allowedUI.transform.localPosition;
			temp.z = _allowedUIOriginalZ;
			_allowedUI.transform.localPosition = temp;
			
			IUIObject tempUIObj = _allowedUI.GetComponent(typeof(IUIObject)) as IUIObject;
			if (tempUIObj != null) {
				tempUIObj.RemoveInputDelegate(onInput);
			}
			IUIObject childUIObj = _allowedUI.gameObject.GetComponentInChildren(typeof(IUIObject)) as IUIObject;
			if (childUIObj != null) {
				childUIObj.RemoveInputDelegate(onInput);
			}
			
			// Cleared so a later Hide skips the restore step.
			_allowedUI = null;
		}
        
        gameObject.SetActive(false);
    }
}
