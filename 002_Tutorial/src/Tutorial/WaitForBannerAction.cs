/*
 * Disables the tutorial skip and locks UI input until BannerController stops playing. End unlocks
 * input but does not re-enable skip.
 */
using UnityEngine;

namespace Tutorial
{
	public class WaitForBannerAction : ActionBase
	{
		public WaitForBannerAction()
		{
		}

		public override void Start ()
		{
			base.Start();
			TutorialManager.Instance.SetSkipEnable(false);
			UIManager.instance.LockInput();
		}

		public override bool Update ()
		{
			if (!BannerController.Playing())
			{
				End();
				return true;
			}
			
			return base.Update ();
		}

		public override void End ()
		{
			base.End ();
			UIManager.instance.UnlockInput();
		}
	}
}
