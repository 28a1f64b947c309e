/*
 * Starts every child at once, updates each child that is still Doing every frame, and ends itself
 * as soon as all non-Frontize children are Done.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tutorial
{
	public class ParallelActionSetAction : ActionBase
	{
		public List<ActionBase> actionList = new List<ActionBase>();
		
		public ParallelActionSetAction()
		{ }

		public override void Start ()
		{
			base.Start();
			
			foreach (ActionBase action in actionList) {
				action.Start();
			}
		}
		
		public override bool Update ()
		{
			bool allDone = true;
			
			foreach (ActionBase action in actionList) {
				if (action.state == ActionState.Doing) {
					action.Update();
				}
				
				if (action is FrontizeAction) {
					continue;	// 프론타이즈는 All Done 판정에서 제외합니다.
				}
				
				allDone = allDone && (action.state == ActionState.Done);
			}
			
			// An empty list counts as all done, so the set ends on its first Update.
			if (allDone) {
				End(); 
				return true;
			}
			
			return base.Update();
		}
		
		public override void End ()
		{
			// Ending stops any child still Doing, which is when FrontizeAction children restore
			// their object's position.
			foreach (var action in actionList) {
				if (action.state == ActionState.Doing) {
					action.End();
				}
			}
			
			base.End();
		}

	}
}
