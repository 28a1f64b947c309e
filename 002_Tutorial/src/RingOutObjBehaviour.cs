/*
 * Breakable object that steps through a series of visual states, showing one mesh per state and
 * advancing one state per accepted hit. On the last state it marks itself dead, disables its own
 * collider and enables the ring-out collision. Under server control a local hit only sends a hit
 * request, and only when it comes from the local player or in PVP avatar mode; the state change is
 * left to the simulated entry points. Otherwise a local hit advances the state directly.
 */
using UnityEngine;

public class RingOutObjBehaviour : BgBreakableBehaviour
{
	[System.Serializable]
	public class RingOutContext
	{
		public Transform _activeMesh;
		public AnimationClip _hitToPlayClip;
		public AudioClip _hitSound;
	}

	public RingOutContext[] _ringOutStateChangeContext;
	public Transform _ringOutCollision;

	/// <summary>
	/// Index into _ringOutStateChangeContext; 0 is the starting state.
	/// </summary>
	private int _currRingOutState = 0;

	/// <summary>
	/// Skips the base Awake, starts at state 0 and hides the ring-out collision.
	/// </summary>
	protected override void Awake()
	{
		_currRingOutState = 0;
		SetActiveMesh();
		_ringOutCollision.gameObject.SetActive(false);
	}

	protected override void Start()
	{
	}

	public void SetRingOutState_Simulated(int state)
	{
		_currRingOutState = state;
		SetRingOutContext();
	}

	private void SetActiveMesh()
	{
		// An index out of range leaves every mesh as it is.
		if( _currRingOutState < 0 || _currRingOutState >= _ringOutStateChangeContext.Length )		return;

		for(int i=0; i<_ringOutStateChangeContext.Length; i++)
		{
			if( i != _currRingOutState )
			{
				_ringOutStateChangeContext[i]._activeMesh.gameObject.SetActive(false);
			}
		}
		_ringOutStateChangeContext[_currRingOutState]._activeMesh.gameObject.SetActive(true);
	}

	public override bool ProcessHit_Local(Transform attacker, 
											uint skillIndex, uint comboIndex, uint hitDetectIndex,
											TorchCharacterController.DamageType damageType,
											int damage, TorchCharacterController.HitStatusAttr applyAttr,
											bool isProjectile, bool isCritical,
											Vector3 skillStartPos, float skillStartRotY)
	{
		if( JDConfig.Instance.IsServerControl() )
		{
			TorchCharacterController attackerChar = attacker.GetComponent<TorchCharacterController>();
			// Hits from an attacker with no character controller, or on an object whose death is
			// reserved, are rejected.
			if( (null != attackerChar) && !IsDeadReserved() )
			{
				if( (attackerChar == ObjectManager.Instance.GetLocalPCController()) || JDConfig.Instance.IsPVP_Avatar() )
				{
					// Returning true here only means the request was sent; the local state is not
					// changed.
					Network.Instance.SendHitReq(attackerChar, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY,
												isCritical,
												1.0f, Vector3.zero, 0,
												false, true, true, false );
					return true;
				}
				else
				{
					return false;
				}
			}
			return false;
		}
		else
		{
			if( IsDeadReserved() )
			{
				return false;
			}

			_currRingOutState ++;
			SetRingOutContext();

			return true;
		}
	}

	private void SetRingOutContext()
	{
		SetActiveMesh();

		// With three contexts, reaching state 2 is the ring-out: the object is marked dead and its
		// collider is swapped for the ring-out collision.
		if( _currRingOutState == (_ringOutStateChangeContext.Length-1) )
		{
			_charState = eCharState.e_Dead;
			transform.GetComponent<Collider>().enabled = false;
			_ringOutCollision.gameObject.SetActive(true);
		}
		else
		{
			_ringOutCollision.gameObject.SetActive(false);
		}

		// The sound and the clip come from the context of the state just entered.
		RingOutContext ctx = _ringOutStateChangeContext[_currRingOutState];
		if( null != ctx._hitSound )
		{
			AudioManager.Instance.Play3DSound( ctx._hitSound,
												transform.position,
												1.0f, UnityEngine.Random.Range(0.98f, 1.02f));
		}
		if( null != ctx._hitToPlayClip )
		{
			ctx._activeMesh.GetComponent<Animation>().Play(ctx._hitToPlayClip.name);
		}
	}

	public override bool ProcessHit_Simulated( Transform attacker, Vector3 attackPos, uint skillIndex, uint comboIndex, uint hitDetectIndex, 
												TorchCharacterController.DamageType damageType,
												obritia.Game.DamageNoti.TargetInfo targetInfo, obritia.Common.DebuffInfo debuffInfo )
	{
		if( IsDeadReserved() )
		{
			return false;
		}

		// Same advance as the offline branch of ProcessHit_Local, used when the server reports a
		// hit.
		_currRingOutState ++;
		SetRingOutContext();

		return true;
	}
}
