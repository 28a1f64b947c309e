/*
 * Behavior Designer condition that succeeds only while the stage-wide goal in
 * StageGoalCheck.Instance equals the goal chosen in the inspector. The AutoAIController on this
 * object is checked only to be present; the comparison does not use it.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.AutoAI
{
    [TaskDescription( "Is Goal State equal ?" )]
    [TaskCategory( "Auto AI/Is Goal State equal" )]
    public class IsGoalState : Conditional
    {
        AutoAIController auto_ai_controller;

        [RequiredField]
        public AI_GOAL_TYPE check_goal_state;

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

            return StageGoalCheck.Instance.cur_goal_public == check_goal_state ?
                TaskStatus.Success : TaskStatus.Failure;
        }

        public override void OnReset()
        {
        }
    }
}
