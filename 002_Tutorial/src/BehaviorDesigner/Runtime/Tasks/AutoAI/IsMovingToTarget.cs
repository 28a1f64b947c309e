/*
 * Behavior Designer condition that succeeds while the MovePathBehaviour on this object reports
 * that it is moving. It fails, with a warning, when that component is missing.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.AutoAI
{
    [TaskDescription("Is Moving to Target?")]
    [TaskCategory("Auto AI/Is Moving to Target")]
    public class IsMovingToTarget : Conditional
    {
        MovePathBehaviour move_path_behaviour;
        
        public override void OnStart()
        {
            move_path_behaviour = gameObject.GetComponent<MovePathBehaviour>();
        }

        public override TaskStatus OnUpdate()
        {
            if (null == move_path_behaviour)
            {
                UnityEngine.Debug.LogWarning("move path behaviour is null");
                return TaskStatus.Failure;
            }

            return move_path_behaviour.IsMoving() ? TaskStatus.Success : TaskStatus.Failure;
        }

        public override void OnReset()
        {
        }
    }
}
