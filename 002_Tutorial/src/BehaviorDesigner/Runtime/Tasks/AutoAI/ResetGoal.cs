/*
 * Behavior Designer action that calls StageGoalCheck.Instance.SetIdleAndReCheck on every tick and
 * succeeds at once.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.AutoAI
{
    [TaskCategory( "Auto AI/Move To Target" )]
    [TaskDescription( "Move to target" )]
    public class ResetGoal : Action
    {
	    public override void OnAwake()
	    {
	    }

	    public override TaskStatus OnUpdate()
	    {
            StageGoalCheck.Instance.SetIdleAndReCheck();
		    return TaskStatus.Success;
	    }

	    public override void OnReset()
	    {
	    }
    }
}
