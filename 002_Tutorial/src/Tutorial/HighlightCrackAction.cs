/*
 * Finds the first crack point whose stage end time is still in the future and turns the stage menu
 * to that page. It then blocks input except that crack button for milliSeconds of wall-clock time.
 * If no open crack point exists, the step ends immediately.
 */
using System;
using UnityEngine;
using obritia.Common;
using PridaRix;

namespace Tutorial
{
	public class HighlightCrackAction : ActionBase
	{
		private DateTime _startTime;
		private GameObject targetObj;

		public int milliSeconds = 2000;

		public HighlightCrackAction()
		{}
		
		public override void Start ()
		{
			// change current state
			base.Start();
			_startTime = DateTime.Now;
			
			UIStackManager stack = UIStackManager.Instance;
			
			GameObject container = stack.ObjectByTag("UISTACK_STAGE");
			StageController stageController = container.GetComponent<StageController>();
			
			DateTime currentSvrTime = DateTime.UtcNow;
			
			if (null != stageController)
			{
				// idx counts stage pages. It only grows after a stage with no open crack point, so
				// it equals the page of the match.
				int idx=0;
				foreach (StageController.StageInfo si in stageController._stages)
				{
					foreach (StageController.CrackPointInfo cpi in si.CrackPoints)
					{
						StageInfo stageInfo = JDGameData.GetSelCharStage((uint)cpi.StageIndex);
						if (null == stageInfo)
						{
							continue;
						}
						
						// The stage is still open when its end time, converted to UTC, is later
						// than now.
						if (TimeUtil.ToDateTimeUtc(stageInfo.endTime) > currentSvrTime)
						{
							stageController.RefreshWithPage (idx);
							targetObj = cpi.CrackButton.gameObject;
							// This break leaves only the inner loop. The outer loop checks
							// targetObj to stop too.
							break;
						}
					}
					if (null != targetObj)
						break;
					
					idx ++;
				}
			}
			
			if (null == targetObj)
			{
				End ();
				return;
			}
			
			// No tap callback is passed, so tapping does not end the step early; only the timeout
			// does.
			InputBlockDialogController.Instance.BlockWithoutObject(targetObj, UnityEngine.Vector2.zero, null, null, POINTER_INFO.INPUT_EVENT.TAP);
			UIManager.instance.LockInput();
		}

		public override bool Update()
		{
			TimeSpan timeLeft = DateTime.Now - _startTime;
			
			if (timeLeft.TotalMilliseconds > milliSeconds)
			{
				End();
				return true;
			}

			return true;
		}

		public override void End ()
		{

			// revert input block
			InputBlockDialogController.Instance.Hide();

			UIManager.instance.UnlockInput();

			// change current state
			base.End();
		}
	}
}
