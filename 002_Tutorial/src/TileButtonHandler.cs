/*
 * Button control that shows its state by switching a sprite tile and by moving and recoloring its
 * text from _stateInfo. Index 0 is used when enabled and idle, 3 when disabled, 2 on press or
 * drag, and 1 on move and on a release over its own collider. OnInput runs inputDelegate first,
 * then updates the state, plays sounds and invokes a named method on a target script after delay.
 * It calls changeDelegate when the state changed. Awake can be called early by the other entry
 * points and runs only once.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TileButtonHandler : ControlBase {
	
	#region Non-Editor Fields
	bool _awaken = false;
	TileContent _tileContent = null;
	#endregion
	
	#region State Info Handling Methods (not open to inherited class)
	
	/// <summary>
	/// Removes the current state's text offset. changeStateImpl adds the new state's offset, so
	/// offsets never pile up: with an offset of (0, -2), the text moves down 2 on entry and back up
	/// 2 on exit.
	/// </summary>
	private void stateDoneImpl() {
		if (null != _stateInfo
		    && _stateIndex >= 0 && _stateIndex < _stateInfo.Length
		    && null != spriteText) {
				Vector3 pos = spriteText.transform.localPosition;
				Vector2 offset = _stateInfo[_stateIndex].TextOffset;
				pos.x -= offset.x;
				pos.y -= offset.y;
				spriteText.transform.localPosition = pos;
		}
	}
	
	private void changeStateImpl() {
		if (null != _stateInfo && _stateIndex >= 0 && _stateIndex < _stateInfo.Length) {
			StateInfo info = _stateInfo[_stateIndex];
			if ( null != _tileContent && _tileContent.TileIndex != info.TileIndex) {
				_tileContent.TileIndex = info.TileIndex;
			}
			if (null != spriteText) {
				Vector3 pos = spriteText.transform.localPosition;
				Vector2 offset = _stateInfo[_stateIndex].TextOffset;
				pos.x += offset.x;
				pos.y += offset.y;
				spriteText.transform.localPosition = pos;
				spriteText.SetColor(info.TextColor);
			}			
		}
	}
	
	/// <summary>
	/// Does nothing for the current index, so repeated events do not re-apply offsets or fire
	/// changeDelegate.
	/// </summary>
	private bool changeStateTo(int state) {
		if (state != _stateIndex) {
			stateDoneImpl();
			_stateIndex = state;
			changeStateImpl();
			return true;
		}
		return false;
	}
	#endregion
	
	#region User-Constructed Fields
	public StateInfo[] _stateInfo;
	
	public string methodToInvoke = string.Empty;
	public string disableMethodToInvoke = string.Empty;
	
	public MonoBehaviour scriptWithMethodToInvoke;
	
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	
	public bool applyDefaultClickSound = true;
	
	public float delay;
	public AudioSource soundOnOver;
	public AudioSource soundOnClick;
	public string stringKey;
	#endregion
	
	#region Non-Serialized Fields
	/// <summary>
	/// -1 means no state has been applied yet; Awake uses this to set the first state.
	/// </summary>
	private int _stateIndex = -1;
	#endregion
	
	
	/// <summary>
	/// Last handled MOVE event, used to limit hover updates to one every 0.1 s.
	/// </summary>
	private DateTime last_add_btn_time = DateTime.Now;
	
	/// <summary>
	/// Makes sure Awake has resolved the sprite before switching to state 0 or 3.
	/// </summary>
	public override bool controlIsEnabled {
		set {
			if (m_controlIsEnabled == value) {
				return;
			}
			if (!_awaken) {
				Awake();
			}
			changeStateTo(value ? 0 : 3);

			m_controlIsEnabled = value;
		}
		get {
			return m_controlIsEnabled;
		}
	}
	
	#region State Info Management

	[Serializable]
	public class StateInfo {
		public int TileIndex;
		public Color TextColor = Color.white;
		public Vector2 TextOffset = Vector2.zero;
	}

	#endregion

	#region Inherited Methods
	protected override void Awake() {
		if (_awaken) {
			return;
		}
		_awaken = true;
		base.Awake();
		_tileContent = gameObject.GetComponent(typeof(MultiSimpleSprite)) as TileContent;
		if (null == _tileContent) {
			_tileContent = gameObject.GetComponent(typeof(AutoSimpleSprite)) as TileContent;
		}
		
		// A non-empty stringKey replaces the text with its table entry, unless the lookup is
		// empty.
		if (null != stringKey && stringKey.Length > 0) {
			string text = TorchStringTable.Instance.GetString(stringKey);
			if (null != text && text.Length > 0) {
				Text = text;
			}
		}

		if (_stateIndex < 0) {
			changeStateTo(controlIsEnabled? 0 : 3);
		}
	}
	
	public override void OnEnable() {
		base.OnEnable();
		this.changeStateTo(controlIsEnabled ? 0 : 3);
	}
	
	private bool _quit = false;
	/// <summary>
	/// Shows the disabled state when hidden, except while the application is quitting.
	/// </summary>
	public override void OnDisable() {
		if (_quit) {
			return;
		}
		this.changeStateTo(3);
        base.OnDisable();
	}
	
	private void OnApplicationQuit() {
		_quit = true;
	}
	
	public override void Start() {
		if (!_awaken) {
			Awake();
		}
		base.Start();

		// A collider is added only in play mode, when none exists.
		if (Application.isPlaying && null == GetComponent<Collider>()) {
			AddCollider();
		}

		this.changeStateTo(controlIsEnabled ? 0 : 3);
	}
	
	#endregion
	
	#region State Editing Methods
	/// <summary>
	/// The old offset is removed using the old array before the new array applies its own.
	/// </summary>
	public void SetStateInfo(StateInfo[] newInfo) {
		if (!_awaken) {
			Awake();
		}
		stateDoneImpl();
		_stateInfo = newInfo;
		changeStateImpl();
	}
	#endregion
	
	#region Input Handling Method

	public override void OnInput(POINTER_INFO ptr){
		if (deleted) {	
			return;
		}
		// While disabled, a matching event invokes disableMethodToInvoke if one is set; otherwise
		// a TAP plays the default disabled sound.
		if (!m_controlIsEnabled) {	
			base.OnInput(ref ptr);
			if( ptr.evt == whenToInvoke && null != scriptWithMethodToInvoke && disableMethodToInvoke != string.Empty){
				scriptWithMethodToInvoke.Invoke( disableMethodToInvoke, delay );
			}else if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && null != UIManager.instance.defaultDisabledClickSound){
                AudioManager.Instance.Play2DSound(UIManager.instance.defaultDisabledClickSound, 1.0f, 1.0f);
            }
			return;
		}

		// The delegate sees the event before any state change; InputBlockDialogController.onInput
		// is hooked in here.
		if (null != inputDelegate) {
			inputDelegate(ref ptr);
		}
		
		// Checked again because the delegate can disable the control.
		if (!m_controlIsEnabled) {
			base.OnInput(ref ptr);
			return;
		}
		bool isChanged = false;
		switch (ptr.evt) {
			case POINTER_INFO.INPUT_EVENT.PRESS:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				isChanged = changeStateTo(2);

                if (isChanged)
                {
                    // The default click sound takes precedence over soundOnClick.
                    if (applyDefaultClickSound && null != UIManager.instance.defaultClickSound)
                    {
                        AudioManager.Instance.Play2DSound(UIManager.instance.defaultClickSound, 1.0f, 1.0f);
                    }else if (null != soundOnClick)
                    {
                        AudioManager.Instance.Play2DSound(soundOnClick.clip , 1.0f, 1.0f);
                    }
                }
				break;
			case POINTER_INFO.INPUT_EVENT.MOVE:
				// The while loop always runs once; it only wraps a single hover update.
				if( (DateTime.Now - last_add_btn_time).TotalSeconds > 0.1f ){
					last_add_btn_time = DateTime.Now;
					while (true) {
						isChanged = changeStateTo(1);
						if (isChanged && null != soundOnOver) {
							soundOnOver.PlayOneShot(soundOnOver.clip);
						}
						break;
					}
				}
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
				// Over state only when the pointer is not a touchpad and hit this control's own
				// collider; otherwise normal.
				isChanged = changeStateTo((ptr.type != POINTER_INFO.POINTER_TYPE.TOUCHPAD && ptr.hitInfo.collider == this.GetComponent<Collider>()) ? 1 : 0);
			break;
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				isChanged = changeStateTo(0);
				break;
			
		}
		base.OnInput(ref ptr);
		if (ptr.evt == whenToInvoke && null != scriptWithMethodToInvoke) {
			scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
		}
		if (isChanged && null != changeDelegate) {
			changeDelegate(this);
		}
	}
	#endregion
	
	#region Collider Related Methods
	/// <summary>
	/// Only acts on an automatic BoxCollider. The sprite corners are doubled before being added to
	/// the bounds. The extents (half the size) and half the center then undo that doubling, so the
	/// box spans the sprite.
	/// </summary>
	private void ensureCollider() {
		if (customCollider 
			|| !(GetComponent<Collider>() is BoxCollider)) {
			return;
		}
		if (null != _tileContent) {
			BoxCollider collider = GetComponent<Collider>() as BoxCollider;
			Bounds bounds = new Bounds(collider.center, collider.size);
			Matrix4x4 fromSpriteToWorld = _tileContent.gameObject.transform.localToWorldMatrix;
			Matrix4x4 fromWorldToArea = gameObject.transform.worldToLocalMatrix;
			_tileContent.MarkBoundChange();
			Vector3 topLeft = fromWorldToArea.MultiplyPoint3x4(fromSpriteToWorld.MultiplyPoint3x4(_tileContent.UnclippedTopLeft)) * 2f;
			Vector3 bottomRight = fromWorldToArea.MultiplyPoint3x4(fromSpriteToWorld.MultiplyPoint3x4(_tileContent.UnclippedBottomRight)) * 2f;

			
			bounds.Encapsulate(topLeft);
			bounds.Encapsulate(bottomRight);
			collider.size = bounds.extents;
			collider.center = bounds.center * 0.5f;
		}
	}
	
	protected override void AddCollider() {
		base.AddCollider();
		ensureCollider();
	}
	
	public override void UpdateCollider() {
		base.UpdateCollider();
		ensureCollider();
	}
	#endregion

	/// <summary>
	/// This control uses no transitions, so the transition and state members return null.
	/// </summary>
	public override EZTransitionList GetTransitions(int index) {
		return null;
	}
	
	public override EZTransitionList[] Transitions {
		get {
			return null;
		}
		set {
		}
	}
	
	public override string[] States {
		get {
			return null;
		}
	}
}
