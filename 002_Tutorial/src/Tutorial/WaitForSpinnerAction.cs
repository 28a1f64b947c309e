/*
 * Ends on the first Update that finds the spinner off. Until then it defers to the base Update.
 */
using UnityEngine;

namespace Tutorial
{
	public class WaitForSpinnerAction : ActionBase
	{
		public WaitForSpinnerAction()
		{}

		public override bool Update ()
		{
			if (!TorchSpinner.Instance.IsSpinnerOn())
			{
				End();
				return true;
			}

			return base.Update ();
		}
	}
}
