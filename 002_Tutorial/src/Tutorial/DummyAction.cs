/*
 * A placeholder action that finishes at once: Start marks it Doing, and the first Update marks it
 * Done and returns true.
 */
using UnityEngine;

namespace Tutorial
{
	public class DummyAction : ActionBase
	{
	    public DummyAction() : base() { }

	    public override void Start()
	    {
	        _state = ActionState.Doing;
	    }

	    public override bool Update()
	    {
	        _state = ActionState.Done;
	        return true;
	    }

	    public override void End()
	    {
	        _state = ActionState.Done;
	    }
	}
}
