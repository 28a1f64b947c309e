/*
 * Behavior Designer condition that finds the AutoAIController when the task starts. It fails when
 * the controller is missing or the actor is reserved as dead, and succeeds otherwise.
 */
namespace BehaviorDesigner.Runtime.Tasks.AutoAI
{
    [TaskCategory( "Auto AI/Is Alive" )]
    [TaskDescription( "Is Alive?" )]
    public class IsAlive : Conditional
    {
	    AutoAIController auto_ai_controller;

	    public override void OnStart()
	    {
		    auto_ai_controller = gameObject.GetComponent<AutoAIController>();
	    }

	    public override TaskStatus OnUpdate()
	    {
		    if ( null == auto_ai_controller )
		    {
			    UnityEngine.Debug.LogWarning( "auto ai controller is null" );
			    return TaskStatus.Failure;
		    }

		    return auto_ai_controller.ai_actor.IsDeadReserved() ?
			    TaskStatus.Failure : TaskStatus.Success;
	    }

	    public override void OnReset()
	    {
	    }
    }
}
