/*
 * Runs a tutorial step that finds a scene object by name, blocks input everywhere except that
 * object, and finishes through OnSelect when the block dialog reports a tap. If milliSeconds of
 * wall-clock time pass first, Update sends one synthetic TAP straight to the object's IUIObject.
 * Start may slow game time to near zero, and End restores it; neither happens under server
 * control.
 */
using System;
using UnityEngine;

namespace Tutorial
{
	public class ClickByNameAction : AnsWaitActionBase
	{
		public string name;
		public Vector2 offest;
		public bool pause = false;
		/// <summary>
		/// This is a timeout in milliseconds. It is measured with DateTime.Now, so the slowed
		/// Time.timeScale does not stretch it.
		/// </summary>
		public int milliSeconds=5000;

		private DateTime _startTime;
		private GameObject targetObj;
		/// <summary>
		/// Either OnSelect or the timeout sets this flag, so the synthetic tap is sent at most
		/// once.
		/// </summary>
		private bool fired = false;

		public ClickByNameAction()
		{}

		public override void Start ()
		{
			targetObj = GameObject.Find (name);
			// block input
			// setting scroll list enable is in the InputBlockDialogController.Block()
			InputBlockDialogController.Instance.BlockWithoutObject(targetObj, offest, OnSelect, null, POINTER_INFO.INPUT_EVENT.TAP);

			// change current state
			base.Start();
			if (InputBlockDialogController.Instance.haveButton)
			{
				Network.Instance.AddRPCDelegate(rpcCallback);
			}
			if (pause && !JDConfig.Instance.IsServerControl())
			{
				// The near-zero scale almost freezes gameplay while the player reads. End restores
				// 1 under the same condition.
				Time.timeScale = 0.001f;
			}
			_startTime = DateTime.Now;
		}


		protected virtual void OnSelect()
		{
			fired = true;
			End();
		}

		public override bool Update ()
		{
			TimeSpan timeLeft = DateTime.Now - _startTime;
			
			if (timeLeft.TotalMilliseconds > milliSeconds)
			{
				if (!fired)
				{
					fired = true;
					if (null != targetObj)
					{
						// This uses a string-based lookup, which gives null when the object has no
						// such component, so no tap is sent.
						IUIObject iuiObj = targetObj.GetComponent("IUIObject") as IUIObject;
						if (null != iuiObj)
						{
							POINTER_INFO pInfo = new POINTER_INFO();
							pInfo.id = 0;
							// The pointer is built from the first UI camera, so the target gets it
							// as a ray TAP aimed at itself.
							pInfo.rayDepth = UIManager.instance.uiCameras[0].rayDepth;
							pInfo.layerMask = (int) UIManager.instance.uiCameras[0].mask;
							pInfo.camera = UIManager.instance.uiCameras[0].camera;
							pInfo.type = POINTER_INFO.POINTER_TYPE.RAY;
							pInfo.evt = POINTER_INFO.INPUT_EVENT.TAP;
							pInfo.targetObj = iuiObj;
							iuiObj.OnInput(pInfo);
						}
					}
				}
			}
			
			// This returns true every frame, even after the timeout. Completion is signalled only
			// through End.
			return true;
		}

		public override void End ()
		{
			// revert input block
			InputBlockDialogController.Instance.Hide();

			if (pause && !JDConfig.Instance.IsServerControl())
			{
				Time.timeScale = 1f;
			}

			// change current state
			base.End();
		}
	}
}
