/*
 * Lets an auto-AI actor switch its Behavior Designer tree on and off and check whether its current
 * target is still valid.
 */
using UnityEngine;

public class AutoAIController : MonoBehaviour
{
    public Transform _currTarget = null;
    public AutoAiInterface ai_actor;

    public void Init( AutoAiInterface ai_actor )
    {
        this.ai_actor = ai_actor;
    }

    public void ActiveAi( bool active )
    {
        // The goal is reset before the tree is enabled, so the first tick works from a freshly
        // checked goal.
        var behaviour = ai_actor.transform.GetComponent<BehaviorDesigner.Runtime.Behavior>();
        if ( active )
        {
            // 다시 활성화 되면 Goal을 초기화 하고 Idle를 확인 해준다.
            StageGoalCheck.Instance.SetIdleAndReCheck();
            behaviour.EnableBehavior();
        }
        else
        {
            behaviour.DisableBehavior();
        }
    }

    // 타겟이 세팅이 되어 있는지 검사한다.
    public bool IsTargetSetted()
    {
        // A target counts as unset if it is null, inactive, or has a TorchCharacterController
        // reserved as dead. Targets without that component still count as set.
        if ( null == _currTarget )
            return false;

        if ( false == _currTarget.gameObject.activeSelf )
            return false;

        var targetAi = _currTarget.GetComponent<TorchCharacterController>();
        if ( null != targetAi && targetAi.IsDeadReserved() )
            return false;
        return true;
    }
}
