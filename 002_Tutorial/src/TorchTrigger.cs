/*
 * Base class for level triggers that chain through _checkPrevTrigger and broadcast OnTriggered
 * once. Subclasses or ForcelySetTriggered set _triggered. triggerActions sends the message to
 * _targeObj or this object the first time this trigger and all its predecessors have fired and the
 * level scene is initialized, and Clear rearms it. The class also counts mobs attacking through
 * it, limiting weak and strong attackers by count and retry interval.
 */
using UnityEngine;

public class TorchTrigger : MonoBehaviour {
	[System.Serializable]
	public class MobAttackFlockingContext
	{
		public int		_maxWeakAttackerCnt = 3;
		[HideInInspector]
		public int		_currWeakAttackerCnt = 0;
		public float	_retryIntervalWeakAttack = 1.0f;
		[HideInInspector]
		public float	_lastWeakAttackTime = 0;
		
		public int		_maxStrongAttackerCnt = 1;
		[HideInInspector]
		public int		_currStrongAttackerCnt = 0;
		public float	_retryIntervalStrongAttack = 2.0f;		
		[HideInInspector]
		public float	_lastStrongAttackTime = 0;
	};
	
	[HideInInspector]
	public bool			_triggered                  = false;
	public bool			_forceTrigger               = false;
	public bool         _localOnlyTrigger           = false;
	
	/// <summary>
	/// Latch that keeps triggerActions from broadcasting more than once until Clear resets it.
	/// </summary>
	bool				_triggerActionCalled        = false;
	public TorchTrigger	_checkPrevTrigger           = null;
	public GameObject	_targeObj                   = null;
	
	public MobAttackFlockingContext	_flockingContext;
	
	
	/// <summary>
	/// Recurses through the predecessor chain, so the chain must not loop; with no predecessor it
	/// always returns true.
	/// </summary>
	protected bool isPrevTriggered() {
		if( null != _checkPrevTrigger && false == _checkPrevTrigger.IsTriggered() ) {
			return false;
		}
		
		return true;
	}
	
	public bool IsTriggered() {
		if( isPrevTriggered() && _triggered ) {
			return true;
		}
		
		return false;
	}
    public virtual void Clear() {
        _triggered = false;
        _triggerActionCalled = false;
    }

    public bool TriggerEnable()
    {
        if (_triggered)
        {
            return false;
        }
        // A trigger without a collider passes this check; one whose collider is disabled cannot be
        // enabled.
        if (UnityExpand.GetComponentInCache<Collider>(transform, true) != null && !UnityExpand.GetComponentInCache<Collider>(transform, true).enabled)
        {
            return false;
        }
        if (!gameObject.activeSelf)
        {
            return false;
        }
        if (!isPrevTriggered())
        {
            return false;
        }
        return true;
    }

	/// <summary>
	/// Skips the predecessor check, so a trigger set here before its predecessor fires stays silent
	/// until a later triggerActions call finds the whole chain fired.
	/// </summary>
	public void ForcelySetTriggered() {
		
		if( false == ProtoLevelSceneHandler.Instance.IsInited() )
			return;

        if (_triggered)
        {
			return;
		}

        if (UnityExpand.GetComponentInCache<Collider>(transform, true) != null && !UnityExpand.GetComponentInCache<Collider>(transform, true).enabled)
        {
			return;
		}

        if (!gameObject.activeSelf)
        {
			return;
		}
		
		_triggered = true;
		triggerActions();
	}
	
	/// <summary>
	/// Returns true only on the call that broadcasts; calls made before the scene is initialized
	/// return false without using up the latch.
	/// </summary>
	protected bool triggerActions() {
		
		if( false == ProtoLevelSceneHandler.Instance.IsInited() )
			return false;
	
		if( !_triggerActionCalled && IsTriggered() ) {
			_triggerActionCalled = true;
			
			if( null != _targeObj ) {
				// The message argument is this trigger's transform, and objects without a receiver
				// are skipped without error.
				_targeObj.BroadcastMessage( "OnTriggered", transform, SendMessageOptions.DontRequireReceiver );
			}
			else {
				gameObject.BroadcastMessage( "OnTriggered", transform, SendMessageOptions.DontRequireReceiver );
			}
			
			return true;
		}
		
		return false;
	}
	
	
	public void AddMobAttacker( TorchMobAIController.AttackContext atkContext ) {
		if( IsStrongMobAttack( atkContext ) ) {
			++_flockingContext._currStrongAttackerCnt;
			_flockingContext._lastStrongAttackTime = Time.time;
		}
		else {
			++_flockingContext._currWeakAttackerCnt;
			_flockingContext._lastWeakAttackTime = Time.time;
		}
	}
	
	public void RemoveMobAttacker( TorchMobAIController.AttackContext atkContext ) {
		if( IsStrongMobAttack( atkContext ) ) {
			// Clamped at zero, so an unmatched removal cannot make the count negative.
			_flockingContext._currStrongAttackerCnt = Mathf.Max( _flockingContext._currStrongAttackerCnt - 1, 0 );
		}
		else {
			_flockingContext._currWeakAttackerCnt = Mathf.Max( _flockingContext._currWeakAttackerCnt - 1, 0 );
		}
	}
	
	/// <summary>
	/// An attack is strong when any hit detect sets a hit state; with no hit detects it counts as
	/// weak.
	/// </summary>
	protected bool IsStrongMobAttack( TorchMobAIController.AttackContext atkContext ) {
		bool isStrongAtk = false;
		
		for( int i = 0; i < atkContext.hitDetects.Length; ++i ) {
			if( TorchCharacterController.HitStateCase.e_HitState_None != atkContext.hitDetects[i].applyAttr.hitStateCase ) {
				isStrongAtk = true;
				break;
			}
		}
		
		return isStrongAtk;
	}
	
	public bool IsFlockingAttackable( TorchMobAIController.AttackContext atkContext ) {
		if( atkContext.doNotCheckMobSpawnerFlocking ) {
			return true;
		}
		
		if( IsStrongMobAttack( atkContext ) ) {
            // Allowed while the count is at most the maximum and the interval has passed: with a
            // strong interval of 2.0 and the last strong attack at 10.0, a check at 11.5 fails and
            // one at 12.1 passes.
            if( _flockingContext._currStrongAttackerCnt <= _flockingContext._maxStrongAttackerCnt
                && Time.time - _flockingContext._lastStrongAttackTime > _flockingContext._retryIntervalStrongAttack
                ) {
                return true;
            }
            else {
                return false;
            }
        }
        else {
            if( _flockingContext._currWeakAttackerCnt <= _flockingContext._maxWeakAttackerCnt
                && Time.time - _flockingContext._lastWeakAttackTime > _flockingContext._retryIntervalWeakAttack
                ) {
                return true;
            }
            else {
                return false;
            }
        }
	}
}
