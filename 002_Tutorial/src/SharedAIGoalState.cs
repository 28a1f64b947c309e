/*
 * Behavior Designer shared variable holding an AI_GOAL_TYPE. The implicit conversion wraps a raw
 * value in a new instance.
 */
using System;
using BehaviorDesigner.Runtime;

[Serializable]
public class SharedAIGoalState :  SharedVariable<AI_GOAL_TYPE>
{
    public static implicit operator SharedAIGoalState(AI_GOAL_TYPE value) 
    { 
        return new SharedAIGoalState { mValue = value }; 
    }
}
