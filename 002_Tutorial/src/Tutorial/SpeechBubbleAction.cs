using System.Collections.Generic;
using UnityEngine;


namespace Tutorial
{
	/// <summary>
	/// Shows speech bubbles and waits until the SpeechBubbleButton reports IsBubbleOn false. With
	/// ctxList, it builds a temporary button and one dialog per Context, which End destroys.
	/// Without ctxList, it drives an existing button on the object named name.
	/// </summary>
	public class SpeechBubbleAction : ActionBase
	{
		/// <summary>
		/// Describes one bubble: where to place it, either under a named parent or by screen
		/// alignment, and the bubble's own content context.
		/// </summary>
		public class Context
		{
			public Vector2 	pos;
			public EZScreenPlacement.HORIZONTAL_ALIGN hAlign;
			public EZScreenPlacement.VERTICAL_ALIGN vAlign;
			public string	parentName;
			public	SpeechBubbleContext ctx = new SpeechBubbleContext();
		}

		public bool pause = false;

		public string name;
		public List<Context> ctxList;
		
		private SpeechBubbleButton _bubbleButton;
		
		public bool blockInput = true;

		public SpeechBubbleAction()
		{
		}

		/// <summary>
		/// Objects were created by this action only when ctxList was given, so only then are they
		/// destroyed.
		/// </summary>
		private bool isDisposable()
		{
			return null != ctxList;
		}

		public override void Start()
		{
			_state = ActionState.Doing;
			
			if (null != ctxList)
			{
				GameObject bubbleObj = new GameObject();

				_bubbleButton = bubbleObj.AddComponent<SpeechBubbleButton>();
				_bubbleButton.gameObject.SetActive(true);
				_bubbleButton.dialogs = new SpeechBubbleDialogController[ctxList.Count];
				_bubbleButton.blockInput = blockInput;
				int idx = 0;
				foreach (Context ctx in ctxList)
				{
					SpeechBubbleDialogController ctrl = SpeechBubbleDialogController.Create();;
					// A null or empty parentName selects screen placement. If the named parent is
					// not found, the dialog keeps its default placement.
					if (null!=ctx.parentName && 0 < ctx.parentName.Length)
					{
						GameObject parentObj = GameObject.Find (ctx.parentName);
						if (null != parentObj)
						{
							ctrl.transform.parent = parentObj.transform;
							// Only x and y come from pos; the existing local z is kept.
							Vector3 v = ctrl.transform.localPosition;
							v.x = ctx.pos.x;
							v.y = ctx.pos.y;
							ctrl.transform.localPosition = v;
						}
					}
					else
					{
						EZScreenPlacement ezScreen = ctrl.gameObject.AddComponent<EZScreenPlacement>();
						ezScreen.relativeTo = new EZScreenPlacement.RelativeTo(ezScreen);
						ezScreen.relativeTo.vertical = ctx.vAlign;
						ezScreen.relativeTo.horizontal = ctx.hAlign;
						ezScreen.screenPos = ctx.pos;
						ezScreen.ignoreZ = true;
						ezScreen.allowStretchRelativeToAspectRatio = false;
						ezScreen.PositionOnScreen();
					}
					
					ctrl._ctx = ctx.ctx;
					
					_bubbleButton.dialogs[idx++] = ctrl;
				}
			}
			else
			{
				GameObject bubbleObj = GameObject.Find(name);
				
				
				// If there is no object or no button by that name, the step ends right away.
				if (null == bubbleObj)
				{
					End();
					return;
				}
				
				_bubbleButton = bubbleObj.GetComponent<SpeechBubbleButton>();
				if (null == _bubbleButton)
				{
					End();
					return;
				}
			}
			
			_bubbleButton.OnInvoke();

			// The time scale is lowered after the bubbles are invoked, and End restores it under
			// the same check.
			if (pause && !JDConfig.Instance.IsServerControl())
			{
				Time.timeScale = 0.001f;		
			}
		}

		public override bool Update()
		{
			if (_bubbleButton.IsBubbleOn)
			{
				return base.Update();
			}
			else
			{
				End ();
				return true;	
			}
		}
		
		public override void End()
		{
			if (pause && !JDConfig.Instance.IsServerControl())
			{
				Time.timeScale = 1f;		
			}

			_state = ActionState.Done;

			if (isDisposable())
			{
				foreach (SpeechBubbleDialogController c in _bubbleButton.dialogs)
				{
					GameObject.Destroy(c.gameObject);
				}
				GameObject.Destroy(_bubbleButton.gameObject);
			}
		}
	}
}
