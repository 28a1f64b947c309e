using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// Tutorial step that clears the top menu back to the village view and finishes on the next
	/// frame.
	/// </summary>
	public class JumpToVillageAction : ActionBase
	{
		public JumpToVillageAction()
		{
		}

		public override void Start ()
		{
			// change current state
			base.Start();
			
			// vaild end function should be called in update
			TopMenuController.Clear ();
			// Resets the stack's back trigger after the menu is cleared.
			UIStackManager.Instance.ResetTriggerBack();
		}

		public override bool Update()
		{
			End ();
			return true;
		}
	}
}
