/*
 * Makes the object named "Skill41" the only tappable target and ends when it is tapped. Start
 * pushes every child except "Base" forward in z by AllowedUIDepthBuffer, and End pulls them back
 * by the same amount. Because the offsets are paired, each Start must be followed by exactly one
 * End, or the children are left shifted.
 */
using UnityEngine;
using obritia.Common;
using PridaRix;

namespace Tutorial
{
	public class SelectSkill41Action : ActionBase
	{
		public SelectSkill41Action()
		{
		}

		public override void Start ()
		{
			base.Start();

			// set 3d position z
			GameObject skillObj = GameObject.Find("Skill41");
			// Children named "Base" keep their depth. All other children are offset.
			for (int i = 0; i < skillObj.transform.childCount; i++)
			{
				Transform child = skillObj.transform.GetChild(i);
				if (child.name != "Base")
				{
					Vector3 pos = child.localPosition;
					pos.z += InputBlockDialogController.Instance.AllowedUIDepthBuffer;
					child.localPosition = pos;
				}
			}
			
			// block input
			InputBlockDialogController.Instance.BlockWithoutObject(skillObj, UnityEngine.Vector2.zero, OnSelect, null, POINTER_INFO.INPUT_EVENT.TAP);
		}
		
		protected virtual void OnSelect()
		{
			End();
		}
		
		public override void End ()
		{
			// revert input block
			InputBlockDialogController.Instance.Hide();
			// 3d position z revert
			GameObject skillObj = GameObject.Find("Skill41");
			for (int i = 0; i < skillObj.transform.childCount; i++)
			{
				Transform child = skillObj.transform.GetChild(i);
				if (child.name != "Base")
				{
					Vector3 pos = child.localPosition;
					pos.z -= InputBlockDialogController.Instance.AllowedUIDepthBuffer;
					child.localPosition = pos;
				}
			}

			// change current state
			base.End();
		}
	}
}
