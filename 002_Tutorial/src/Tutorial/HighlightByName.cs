/*
 * Extends the name-based selection step into a timed highlight. It locks UI input and hides the
 * finger for milliSeconds of wall-clock time, then ends. When not paused and flash is on, Start
 * adds a SpriteTransitionHandler to the allowed UI and copies every public field from a sample
 * prefab's handler. End puts sprite and text alpha back to 1, removes that handler, and reverses
 * the lock, the finger and the time scale.
 */
using System;
using System.Reflection;
using UnityEngine;
using obritia.Common;
using PridaRix;

namespace Tutorial
{
	public class HighlightByName : SelectByNameAction
	{
		private DateTime _startTime;
		public int milliSeconds=2000;
		public bool flash = true;

		public HighlightByName()
		{
		}
		
		public override void Start()
		{
			base.Start ();
			_startTime = DateTime.Now;
			
			UIManager.instance.LockInput();
			
			if (pause && !JDConfig.Instance.IsServerControl())
			{
				Time.timeScale = 0.001f;		
			}
			else if (flash)
			{
				Type type = typeof(SpriteTransitionHandler);
				SpriteTransitionHandler ts = InputBlockDialogController.Instance._allowedUI.AddComponent<SpriteTransitionHandler>();
				UnityEngine.Object prefabObj = Resources.Load("UI_TransitionHandlerSample");
				GameObject sampleObj = prefabObj as GameObject;
				SpriteTransitionHandler tsSample = sampleObj.GetComponent<SpriteTransitionHandler>();
				// GetFields with no arguments returns the public fields, so only those are copied
				// from the sample.
				FieldInfo[] fields = type.GetFields();
				foreach (FieldInfo field in fields)
				{
					field.SetValue(ts, field.GetValue(tsSample));
				}
				
				// Deactivating and then reactivating the object makes Unity run OnDisable and
				// OnEnable again with the newly copied settings.
				InputBlockDialogController.Instance._allowedUI.gameObject.SetActive(false);
				InputBlockDialogController.Instance._allowedUI.gameObject.SetActive(true);
			}
			InputBlockDialogController.Instance._finger.SetActive(false);
		}
		
		public override bool Update()
		{
			TimeSpan timeLeft = DateTime.Now - _startTime;
			
			// Wall-clock timing, so the paused time scale does not delay the end.
			if (timeLeft.TotalMilliseconds > milliSeconds)
			{
				End();
				return true;
			}
			
			return base.Update();
		}
		
		public override void End()
		{
			if (flash)
			{
				SpriteTransitionHandler ts = InputBlockDialogController.Instance._allowedUI.GetComponent<SpriteTransitionHandler>();
				
				// The handler exists only when Start applied the flash. In the paused branch
				// nothing was added, so alpha is left untouched.
				if ((null != ts))
				{	
					GameObject obj = InputBlockDialogController.Instance._allowedUI;
					// The flash may leave alpha partial, so every sprite and text on the object
					// and its children is forced back to opaque.
					SpriteRoot[] allSprite = obj.GetComponents<SpriteRoot>();
					foreach (SpriteRoot sp in allSprite)
					{
						var color = sp.Color;
						color.a = 1f;
						sp.SetColor(color);
					}
					
					SpriteText[] allText = obj.GetComponents<SpriteText>();
					foreach (SpriteText sp in allText)
					{
						var color = sp.Color;
						color.a = 1f;
						sp.SetColor(color);
					}
					
					allSprite = obj.GetComponentsInChildren<SpriteRoot>();
					foreach (SpriteRoot sp in allSprite)
					{
						var color = sp.Color;
						color.a = 1f;
						sp.SetColor(color);
					}
					
					allText = obj.GetComponentsInChildren<SpriteText>();
					foreach (SpriteText sp in allText)
					{
						var color = sp.Color;
						color.a = 1f;
						sp.SetColor(color);
					}
					GameObject.Destroy(ts);
				}
			}
			InputBlockDialogController.Instance._finger.SetActive(true);
			UIManager.instance.UnlockInput();
			// change current state
			base.End();
			// The time scale is restored after base.End, under the same pause and server-control
			// check as in Start.
			if (pause && !JDConfig.Instance.IsServerControl())
			{
				Time.timeScale = 1f;		
			}
		}
	}
}
