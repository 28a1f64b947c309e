using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// Tutorial step that opens the stage menu in Start and finishes on the first Update.
	/// </summary>
	public class JumpToStageMenuAction : ActionBase
	{
		public JumpToStageMenuAction()
		{
		}

		public override void Start ()
		{
			// change current state
			base.Start();
			
			// vaild end function should be called in update
			TopMenuController.ShowStageSafely();
			// Resets the stack's back trigger after the menu switch.
			UIStackManager.Instance.ResetTriggerBack();
		}

		public override bool Update()
		{
			End ();
			return true;
		}
	}
}
