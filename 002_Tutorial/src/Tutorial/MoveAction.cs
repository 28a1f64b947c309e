/*
 * Waits until the local player stands within radius of pos on the XZ plane, then marks the step
 * Done. The player controller is looked up in Start and again in each Update until it is found.
 */
using System;
using UnityEngine;

namespace Tutorial
{
	public class MoveAction : ActionBase
	{
		public Vector2 pos;
		public float radius = 3f;

		private TorchPCLocalController localPCController;

		public MoveAction()
		{
		}

		public override void Start ()
		{
			try
			{
				// Exceptions are swallowed so a missing player does not stop Start. Update retries
				// the lookup.
				localPCController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
			}
			catch (Exception)
			{
			}
			// change the state of this action
			_state = ActionState.Doing;
		}

		public override bool Update()
		{
			if (localPCController == null)
			{
				var localPC = ObjectManager.Instance.GetLocalPC();
				if (localPC != null)
					localPCController = localPC.GetComponent<TorchPCLocalController>();
				if (localPCController == null)
					return base.Update();
			}

			Vector2 playerPos = new Vector2(localPCController.transform.position.x, localPCController.transform.position.z);

			// Distance is measured horizontally. For example, player (1,1) and pos (3,1) are 2
			// apart, which is below the default 3, so the step ends.
			if((playerPos - pos).magnitude < radius)
			{
				End();
				return true;
			}

			return base.Update();
		}

		public override void End ()
		{
			// Only the state changes; base.End is not called.
			_state = ActionState.Done;
		}
	}
}
