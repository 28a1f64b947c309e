// Stand-in for EZ GUI's sprite controls: AutoSpriteControlBase, UIButton and UITextField.
// A tap that the start delivers runs a button's input delegates and its methodToInvoke, as on a
// device; typing reaches a text field through its focus and validation delegates.
using UnityEngine;

public class AutoSpriteControlBase : SpriteRoot, IUIObject
{
	public string text;
	public SpriteText spriteText;

	public EZInputDelegate inputDelegate;
	public EZValueChangedDelegate changeDelegate;

	protected bool m_controlIsEnabled = true;
	protected bool deleted;

	static AutoSpriteControlBase()
	{
		UIManager.RegisterStartHooks();
	}

	public virtual string Text
	{
		get { return spriteText != null ? spriteText.Text : text; }
		set
		{
			text = value;
			if (spriteText != null)
				spriteText.Text = value;
		}
	}

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (spriteText != null && !string.IsNullOrEmpty(text))
			spriteText.Text = text;
	}

	public override void Start()
	{
		base.Start();
		if (GetComponent<Collider>() == null)
			gameObject.AddComponent<BoxCollider>();
	}

	public virtual void OnDestroy()
	{
		deleted = true;
	}

	public virtual void UpdateCollider()
	{
	}

	public virtual void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public virtual void RemoveInputDelegate(EZInputDelegate del)
	{
		inputDelegate -= del;
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
		OnInput(ref ptr);
	}

	/// <summary>An enabled control hands the event to its input delegates.</summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled)
			return;
		if (inputDelegate != null)
			inputDelegate(ref ptr);
	}
}

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public string methodToInvoke = string.Empty;
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;

	protected MonoBehaviour m_scriptWithMethodToInvoke;
	protected CONTROL_STATE m_ctrlState = CONTROL_STATE.NORMAL;
	protected Texture2D m_texture;

	/// <summary>The script whose methodToInvoke runs on whenToInvoke.</summary>
	public MonoBehaviour scriptWithMethodToInvoke
	{
		get { return m_scriptWithMethodToInvoke; }
		set { m_scriptWithMethodToInvoke = value; }
	}

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			m_ctrlState = value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED;
		}
	}

	/// <summary>DISABLED stops the button taking input; any other state enables it.</summary>
	public virtual void SetControlState(CONTROL_STATE s)
	{
		m_ctrlState = s;
		m_controlIsEnabled = s != CONTROL_STATE.DISABLED;
	}

	public void SetTexture(Texture2D t)
	{
		m_texture = t;
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled)
			return;
		base.OnInput(ref ptr);
		if (!m_controlIsEnabled)
			return;

		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				m_ctrlState = CONTROL_STATE.ACTIVE;
				break;
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
				m_ctrlState = CONTROL_STATE.NORMAL;
				break;
		}

		if (ptr.evt == whenToInvoke)
		{
			if (m_scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
				m_scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
			if (changeDelegate != null)
				changeDelegate(this);
		}
	}
}

public class UITextField : AutoSpriteControlBase
{
	public delegate void FocusDelegate(UITextField field, bool gotFocus);

	public delegate string ValidationDelegate(UITextField field, string text);

	public int maxLength;

	protected FocusDelegate m_focusDelegate;
	protected ValidationDelegate m_validationDelegate;

	public void SetFocusDelegate(FocusDelegate del)
	{
		m_focusDelegate = del;
	}

	public void AddFocusDelegate(FocusDelegate del)
	{
		m_focusDelegate += del;
	}

	public void RemoveFocusDelegate(FocusDelegate del)
	{
		m_focusDelegate -= del;
	}

	public void SetValidationDelegate(ValidationDelegate del)
	{
		m_validationDelegate = del;
	}

	/// <summary>
	/// What typing does on a device: the field gets the focus, takes the typed text (one character
	/// an edit, each through the validation delegate, up to maxLength) and loses the focus when done.
	/// </summary>
	public void TypeText(string typed)
	{
		if (deleted || !m_controlIsEnabled)
			return;
		if (m_focusDelegate != null)
			m_focusDelegate(this, true);

		// The old text cleared, then a character at a time, as a keyboard types.
		string value = typed ?? string.Empty;
		for (int n = -1; n < value.Length; n++)
		{
			string s = n < 0 ? string.Empty : Text + value[n];
			if (maxLength > 0 && s.Length > maxLength)
				break;
			if (m_validationDelegate != null)
				s = m_validationDelegate(this, s);
			Text = s;
			if (changeDelegate != null)
				changeDelegate(this);
		}

		if (m_focusDelegate != null)
			m_focusDelegate(this, false);
	}
}
