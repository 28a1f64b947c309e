/*
 * On its first Update, resets the local player's skill cooldowns and ends.
 */
using UnityEngine;

namespace Tutorial
{
	public class ResetSkillCooltimeAction : ActionBase
	{
		public ResetSkillCooltimeAction()
		{
		}

		public override bool Update()
		{
			_localPCCtrl.ResetCoolTimes();
			End ();
			return true;
		}
	}
}
