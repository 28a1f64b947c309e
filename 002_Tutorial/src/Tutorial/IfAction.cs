/*
 * Evaluates all conditions once at Start, picks thenActions or elseActions, and runs that branch
 * one action after another, moving on when the current action reports Done.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tutorial
{
	public class IfAction : ActionBase
	{
		private bool meet;
		
		public List<ConditionBase> conditions = new List<ConditionBase>();
		public List<ActionBase> thenActions = new List<ActionBase>();
		public List<ActionBase> elseActions = new List<ActionBase>();
		
		private List<ActionBase>.Enumerator actionEnumerator;
		
		public IfAction()
		{ }

		public override void Start ()
		{
			meet = true;
			foreach (ConditionBase condition in conditions) {
				// Short-circuits: after the first false condition later Meet calls are skipped; an
				// empty condition list counts as met.
				meet = meet && condition.Meet();
			}
			
			if (meet) {
				actionEnumerator = thenActions.GetEnumerator();
			} else {
				actionEnumerator = elseActions.GetEnumerator();
			}
			
			// An empty branch ends the action immediately, without calling base.Start.
			if (!actionEnumerator.MoveNext()) {
				End();
				return;
			}
			
			actionEnumerator.Current.Start();
			
			base.Start();
		}
		
		public override bool Update ()
		{
			ActionBase actionBase = actionEnumerator.Current;
			if (actionBase.state == ActionState.Done) {
				if (!actionEnumerator.MoveNext()) {
					End();
					return true;
				}
				actionBase = actionEnumerator.Current;
				actionBase.Start ();
			}
			
			// A newly started action is updated in the same frame, and the result is that action's
			// Update value, not whether the branch finished.
			return actionBase.Update();
		}
	}
}
