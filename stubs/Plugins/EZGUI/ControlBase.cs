// Stand-in for EZ GUI's ControlBase: the base of non-sprite controls (list item containers, the
// game's TileButtonHandler). Written from the game's calls and overrides.
using UnityEngine;

public class ControlBase : MonoBehaviour, IUIObject
{
	public string text;
	public SpriteText spriteText;
	public object data;

	public EZInputDelegate inputDelegate;
	public EZValueChangedDelegate changeDelegate;

	protected bool m_controlIsEnabled = true;
	protected bool customCollider;
	protected bool deleted;
	protected bool m_hidden;

	static ControlBase()
	{
		UIManager.RegisterStartHooks();
	}

	public object Data
	{
		get { return data; }
		set { data = value; }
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

	public virtual EZTransitionList[] Transitions
	{
		get { return null; }
		set { }
	}

	public virtual string[] States
	{
		get { return null; }
	}

	public virtual EZTransitionList GetTransitions(int index)
	{
		return null;
	}

	protected virtual void Awake()
	{
		if (spriteText != null && !string.IsNullOrEmpty(text))
			spriteText.Text = text;
	}

	public virtual void Start()
	{
		if (GetComponent<Collider>() == null)
			AddCollider();
	}

	public virtual void OnEnable()
	{
	}

	public virtual void OnDisable()
	{
	}

	public virtual void OnDestroy()
	{
		deleted = true;
	}

	/// <summary>Gives the control a box collider so rays can hit it.</summary>
	protected virtual void AddCollider()
	{
		if (GetComponent<Collider>() == null)
			gameObject.AddComponent<BoxCollider>();
	}

	public virtual void UpdateCollider()
	{
	}

	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
		if (spriteText != null)
			spriteText.Hide(tf);
	}

	public virtual void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public virtual void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public virtual void RemoveInputDelegate(EZInputDelegate del)
	{
		inputDelegate -= del;
	}

	/// <summary>The UI manager's entry: hands the event on to the ref overload.</summary>
	public virtual void OnInput(POINTER_INFO ptr)
	{
		OnInput(ref ptr);
	}

	/// <summary>
	/// Each control runs its own input delegates before this (TileButtonHandler, UIButton,
	/// UIListItemContainer); the base does nothing more.
	/// </summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
	}
}
