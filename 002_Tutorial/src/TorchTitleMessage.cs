/*
 * Shows queued title banners and banner animations one at a time through a single coroutine
 * started in Awake. Queue calls append text or animation items. Process_ShowMessage takes the
 * items in order, creates the shared banner under the first UI camera when first needed, and
 * forwards each item's coroutine steps until the item finishes. Scene loads hide the banner and
 * empty the queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TorchTitleMessage : MonoBehaviour
{
	#region Singleton
	static TorchTitleMessage _instance = null;
	public static TorchTitleMessage Instance
	{
		get
		{
			if(_instance == null)
			{
				// If no component exists, a new object gets one; its Awake registers it and starts
				// the display loop before the second search.
				_instance = FindObjectOfType(typeof(TorchTitleMessage)) as TorchTitleMessage;
				
				if(_instance == null)
				{
					// create!
					GameObject newObj = new GameObject();
					newObj.AddComponent<TorchTitleMessage>();
					newObj.name = "TitleMessageManager";
					
					_instance = FindObjectOfType(typeof(TorchTitleMessage)) as TorchTitleMessage;
				}
			}
			
			return _instance;
		}
	}
	
	void Awake()
	{
		_instance = this;
		_titlePrefab = Resources.Load("Game_Banner") as GameObject;
		
		StartCoroutine( "Process_ShowMessage" );
	}
	#endregion
	
	#region MessageItem
	public enum BackColor
	{ 
		e_Blue,
		e_Red,
		e_Yellow
	}
	
	/// <summary>
	/// Each item runs as a coroutine on the shared banner object; SetVisible lets Show hide
	/// anything the item created.
	/// </summary>
	abstract class MessageItem
	{
		public abstract IEnumerator process(GameObject titleObj);
		public virtual void SetVisible(bool b) {}
	}

	class TextMessageItem : MessageItem
	{
		protected string		title_;
		protected BackColor		bc_;
		protected float			duration_;
		
		public TextMessageItem(string title, BackColor bc, float duration)
		{
			title_ = title;
			bc_ = bc;
			duration_ = duration;
		}
		
		public override IEnumerator process(GameObject titleObj)
		{
			UIButton	titleBtn = titleObj.transform.FindChild("MessageBanner").GetComponent<UIButton>();

			titleObj.gameObject.SetActive(true);
			titleBtn.gameObject.SetActive(true);

			titleBtn.Text = title_;
			// BackColor is cast straight to a control state, so e_Blue (0), e_Red (1) and e_Yellow
			// (2) pick states 0, 1 and 2. Reordering either enum changes the colour.
			titleBtn.SetControlState((UIButton.CONTROL_STATE)bc_);
			
			AnimateScale.Do(titleBtn.gameObject,
				EZAnimation.ANIM_MODE.FromTo, new Vector3(0.001f, 0.001f, 0.001f), Vector3.one, new EZAnimation.Interpolator(EZAnimation.cubicOut),
				0.15f, 0f, null, null);
			
			yield return new WaitForSeconds(duration_);
			
			AnimateScale.Do(titleBtn.gameObject,
				EZAnimation.ANIM_MODE.FromTo, Vector3.one, new Vector3(0.001f, 0.001f, 0.001f), new EZAnimation.Interpolator(EZAnimation.cubicOut),
				0.1f, 0f, null, null);
			
			// Waits just under the 0.1 s shrink before hiding the banner, then holds a 0.4 s gap
			// before the next item can start.
			yield return new WaitForSeconds(0.09f);
			
			titleBtn.gameObject.SetActive(false);
			titleObj.gameObject.SetActive(false);
			
			yield return new WaitForSeconds(0.4f);
		}
	}
	
	class AnimationMessageItem : MessageItem
	{
		protected string	prefabName_;
		protected SpriteAnimationHandler	handler_;
		
		public AnimationMessageItem(string prefabName)
		{
			prefabName_ = prefabName;
		}
		
		public override void SetVisible(bool b)
		{
			if(handler_ != null) handler_.gameObject.SetActive(b);
		}
		
		public override IEnumerator process(GameObject titleObj)
		{
			GameObject animPrefab = Resources.Load(prefabName_) as GameObject;
			BatchAnimationController animCtrl = null;

			titleObj.gameObject.SetActive(true);
			
			// Hides the text banner and any other children so that only the new animation shows.
			for(int i=0; i<titleObj.transform.childCount; ++i)
			{
				Transform	child = titleObj.transform.GetChild(i);
				child.gameObject.SetActive(false);
			}

			// make anim object
			if(animPrefab != null)
			{
				GameObject	animObj = (GameObject)Instantiate(animPrefab);
				
				animObj.transform.parent = titleObj.transform;
				animObj.transform.localPosition = animPrefab.transform.localPosition;
				animObj.transform.localRotation = animPrefab.transform.localRotation;
				
				animObj.SetActive(true);

				animCtrl = animObj.GetComponent<BatchAnimationController>();
			}
			
			if(animCtrl != null)
			{
				IEnumerator proc = animCtrl.ProcessBatchPlay(0f);
				// Steps the animation's coroutine by hand and yields each value it yields, so this
				// item, and the display loop above it, waits exactly as long as the animation.
				while(proc.MoveNext())
				{
					yield return proc.Current;
				}
				animCtrl.gameObject.SetActive(false);
				// Destruction takes effect at the end of the frame, so detaching first removes the
				// object from the banner's children right away.
				animCtrl.gameObject.transform.parent = null;
				
				DestroyObject(animCtrl.gameObject);
				animCtrl = null;
			}
			
			titleObj.gameObject.SetActive(false);
		}
	}
	#endregion

	List<MessageItem>	_messages = new List<MessageItem>();
	/// <summary>
	/// Static, so the loaded prefab and the created banner are shared by every instance of this
	/// component.
	/// </summary>
	static GameObject	_titlePrefab, _titleObj;
	
	bool				_isShowing = false;
	MessageItem 		_curItem = null;
	
	void OnLevelWasLoaded(int level)
	{
		// A new scene hides the current item and drops everything still queued.
		Show(false);
		Clear();
	}
	
	public void Clear()
	{
		StopCoroutine("Process_ShowMessge");
		_isShowing = false;
		_curItem = null;

		_messages.Clear();
		
		if(null != _titleObj)
		{
			(_titleObj as GameObject).SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Add message to queue
	/// </summary>
	public void QueueMessage(string title, BackColor bc, float duration = 2.0f)
	{
		MessageItem item = new TextMessageItem(title, bc, duration);
		_messages.Add(item);
	}
	
	public void QueueAnimation(string prefabName)
	{
		MessageItem item = new AnimationMessageItem(prefabName);
		_messages.Add(item);
	}
	
	/// <summary>
	/// Return whether a message is showing
	/// </summary>
	public bool IsShowing()
	{
		return _isShowing;
	}
	
	/// <summary>
	/// Return whether a message Queue is Empty
	/// </summary>
	public bool Empty()
	{
		return _messages.Count == 0 ? true : false;
	}
	
	public void Show(bool isShow)
	{
		// Does nothing unless an item is being shown; otherwise it toggles the banner and whatever
		// the item created.
		if(_curItem != null)
		{
			_titleObj.SetActive(isShow);
			
			if(_curItem != null)
				_curItem.SetVisible(isShow);
		}
	}

	IEnumerator Process_ShowMessage()
	{
		while(true)
		{
			// An empty queue is polled once per frame.
			if(_messages.Count == 0)
			{
				yield return null;
				continue;
			}
			
			_isShowing = true;
			
			// get next message
			MessageItem		item = _messages[0];
			_curItem = item;
			_messages.RemoveAt(0);
			
			// The null check also catches a banner that was destroyed with its camera, because
			// destroyed Unity objects compare equal to null, so the banner is rebuilt.
			if(null == _titleObj)
			{
				_titleObj = (GameObject)Instantiate(_titlePrefab);
				_titleObj.transform.parent = UIManager.instance.uiCameras[0].camera.transform;
				_titleObj.transform.localPosition = _titlePrefab.transform.localPosition;
				_titleObj.transform.localRotation = _titlePrefab.transform.localRotation;
			}
			
			// process
			IEnumerator proc = item.process(_titleObj);
			
			while(proc.MoveNext())
			{
				yield return proc.Current;
			}
			
			_isShowing = false;
			_curItem = null;
		}	// while true
	}
}
