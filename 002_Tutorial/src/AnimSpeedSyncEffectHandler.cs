/*
 * Runs a pooled effect object whose animation and optional weapon trail are time-scaled to match
 * its owner's animation. Initialize stores the owner and speed scale, speeds up the child
 * animation and clamps it at its end, starts the coroutine named Process_Return after the owner
 * duration divided by the scale, and finds the trail. Replay starts the trail coroutine.
 * LateUpdate returns the object to EffectFactory once the owner leaves its attack state. Recycle
 * clears the owner, trail and scale before reuse.
 */
using UnityEngine;
using System.Collections;

public class AnimSpeedSyncEffectHandler : ReusableBehaviour {

	public bool _applyTrail;
	public float _trailStartTime;
	public float _trailEndTime;

	protected MeleeWeaponTrail _weaponTrail;

	public bool _liveOnlyOwnerAttackState	  = true;
	protected TorchCharacterController _ownerController;

	protected float _speedScale				  = 1f;

	public virtual void Initialize( TorchCharacterController ownerController, float ownerAnimDuration, float speedScale )
	{
		_ownerController						  = ownerController;

		_speedScale								  = speedScale;

		Animation anim							  = transform.GetComponentInChildren< Animation >();
		if( null != anim )
		{
			anim[ anim.clip.name ].speed		  = _speedScale;
			anim[ anim.clip.name ].wrapMode		  = WrapMode.ClampForever;
		}

		// Example: an owner duration of 1.2 s at speed scale 2 gives 0.6 s, and at 0.5 it gives
		// 2.4 s.
		float scaledAnimDuration				  = ( 1f / _speedScale ) * ownerAnimDuration;
		StartCoroutine( "Process_Return", scaledAnimDuration );

		if( _applyTrail )
		{
			_weaponTrail						  = transform.GetComponentInChildren< MeleeWeaponTrail >();
			_weaponTrail.Initialize ();
			_weaponTrail.Use					  = false;

		}
	}

	void Start()
	{
		if( !EffectFactory.IsForReuse( gameObject ) )
		{
			Replay ();
		}
	}

	IEnumerator Process_WeaponTrail()
	{
		// Both delays are divided by the speed scale so the trail follows the rescaled animation.
		// The end delay counts from when emission starts, not from when the coroutine starts.
		yield return new WaitForSeconds( _trailStartTime / _speedScale );

		_weaponTrail.Emit					= true;
		_weaponTrail.Use					= true;

		yield return new WaitForSeconds(_trailEndTime / _speedScale);

		_weaponTrail.Emit					= false;
		_weaponTrail.Use					= false;
	}

	void LateUpdate()
	{
		if( null != _ownerController )
		{
			if( _liveOnlyOwnerAttackState )
			{
				if( _ownerController.IsAttackState() == false )
				{
					EffectFactory.Instance.ReturnObject( this.gameObject );
				}
			}
		}
	}

	public override void Replay()
	{
		if( _applyTrail )
		{
			StartCoroutine("Process_WeaponTrail");
		}
	}

	public override void Recycle()
	{
		_weaponTrail		= null;

		_speedScale			= 1f;

		_ownerController	= null;
	}
}
