/*
 * Waits seconds of scaled game time and then ends. When playable, only the state changes, so the
 * player keeps control. Otherwise input is blocked for the wait and the base start and end run.
 */
using UnityEngine;

namespace Tutorial
{
	public class WaitAction : ActionBase
	{
		public float seconds;
		public bool playable;

		private float elapseTime = 0;

		public WaitAction()
		{
		}

		public override void Start ()
		{
			if (playable)
			{
				// change the state of this action
				_state = ActionState.Doing;
			}
			else
			{
				base.Start();
				InputBlockDialogController.Instance.Block();
			}
		}

		public override bool Update()
		{
			// deltaTime is scaled, so a slowed time scale lengthens the wait.
			elapseTime += Time.deltaTime;

			if(elapseTime > seconds)
			{
				End();
				return true;
			}

			return base.Update();
		}

		public override void End ()
		{
			if (playable)
			{
				_state = ActionState.Done;
			}
			else
			{
				// revert input block
				InputBlockDialogController.Instance.Hide();

				// change current state
				base.End();
			}
		}
	}
}
