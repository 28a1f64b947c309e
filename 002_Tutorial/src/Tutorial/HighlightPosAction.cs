/*
 * Extends the position-based selection step into a timed highlight. It locks UI input and hides
 * the finger for milliSeconds of wall-clock time. When not paused and flash is on, Start adds a
 * SpriteTransitionHandler to the allowed UI and copies every public field from a sample prefab's
 * handler. End makes the sprites and texts opaque again, destroys that handler, and reverses the
 * finger, the input lock and the time scale.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Tutorial
{
	public class HighlightPosAction : SelectPosAction
	{
		private DateTime _startTime;
		public int milliSeconds=2000;
		public bool flash = true;
		
		public HighlightPosAction()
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
				// Only public fields are returned here, so only those settings move from the
				// sample to the new handler.
				FieldInfo[] fields = type.GetFields();
				foreach (FieldInfo field in fields)
				{
					field.SetValue(ts, field.GetValue(tsSample));
				}

				// Toggling the active state re-runs OnDisable and OnEnable so the copied settings
				// take effect.
				InputBlockDialogController.Instance._allowedUI.gameObject.SetActive(false);
				InputBlockDialogController.Instance._allowedUI.gameObject.SetActive(true);
			}
			
			InputBlockDialogController.Instance._finger.SetActive(false);
		}

		public override bool Update()
		{
			TimeSpan timeLeft = DateTime.Now - _startTime;

			// Uses DateTime rather than scaled time, so a near-zero time scale does not hold the
			// highlight open.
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

				// Absent when Start took the pause branch. The alpha reset and Destroy then both
				// skip.
				if ((null != ts))
				{	
					GameObject obj = InputBlockDialogController.Instance._allowedUI;
					// Alpha is forced to 1 on the object's own components and then on all
					// descendants, undoing whatever fade the handler left.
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
			// The time scale is reset to 1 only when Start lowered it.
			if (pause && !JDConfig.Instance.IsServerControl())
			{
				Time.timeScale = 1f;		
			}
		}
	}
}
