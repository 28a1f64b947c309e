/*
 * Drives a breakable background object that counts hits only from the local player character.
 * Start puts it on the background team and copies the hittable meshes and their colors into the
 * inherited hit-flash arrays. It also shows the static meshes and hides the broken pieces. Outside
 * server control each hit lowers HP here. At zero HP, Kill swaps in the broken meshes, detaches
 * and plays the floor animation, plays the break clip and calls _callBack_TransporterIsBroken.
 */
using UnityEngine;
using System.Collections;
using PridaRix;
using obritia.Common;
using obritia.Game;

public class TorchMobTransporter : TorchCharacterController
{
	public Transform[] _hittableMeshes;
	public Transform[] _staticMeshes;
	public Transform[] _breakableMeshes;

	public AnimationClip _lift;
	public AnimationClip _hitReacting;
	public Transform _hitReactingRootBone;
	public AnimationClip _break;

	public Animation _animFloor;

	public Transform 	_ringOutCollision;
	public Transform 	_verticalCollision;

	public Transform 	_pcSafePos;

	public float _initialHp;
	public float _liftAnimSpeed = 1.0f;
	public float _breakAnimSpeed = 1.0f;

	/// <summary>
	/// _skinnedMeshes and _skinnedMeshColors are inherited arrays and must hold at least as many
	/// entries as _hittableMeshes, or the loop below throws.
	/// </summary>
	protected override void Start () 
	{
		_charState = eCharState.e_Idle;
		SetTeamID(TeamID.e_BgObject);
		SetCamController();

		_MaxHP 	 = _initialHp;
		_currHP 	 = _MaxHP;
		
		for(int i=0; i<_hittableMeshes.Length; i++)
		{
			_skinnedMeshes[i] = _hittableMeshes[i];
			_skinnedMeshColors[i] = _hittableMeshes[i].GetComponent<Renderer>().material.color;
		}

		if( null != _ringOutCollision ) _ringOutCollision.gameObject.SetActive( false );
		if( null != _verticalCollision ) _verticalCollision.gameObject.SetActive( true );
		
		for(int i=0; i<_staticMeshes.Length; i++)
		{
			_staticMeshes[i].gameObject.SetActive( true );
		}

		for(int i=0; i<_breakableMeshes.Length; i++)
		{
			_breakableMeshes[i].gameObject.SetActive( false );
		}

		_prevPos = transform.position;
	}

	public void ActivateTransporter()
	{
		// Speed is set on the clip's state before the crossfade; a fade time of 0 switches at once
		// and StopAll halts other clips.
		GetComponent<Animation>()[_lift.name].speed = _liftAnimSpeed;
		GetComponent<Animation>().CrossFade(_lift.name, 0, PlayMode.StopAll);
		StartCoroutine("Process_Lift");
	}

	IEnumerator Process_Lift()
	{
		// Waits for the lift clip's scaled length less 0.1 s; for example, a 2 s clip at speed 2
		// waits 0.9 s.
		yield return new WaitForSeconds(GetComponent<Animation>()[_lift.name].length/_liftAnimSpeed - 0.1f);

		if( null != _verticalCollision )
		{
		}
	}
	
	public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, int damage, HitStatusAttr applyAttr, bool isProjectile, bool isCritical,
		Vector3 skillStartPos, float skillStartRotY)
	{
		if( _charState == eCharState.e_Dead )
			return false;

		if( attacker != ObjectManager.Instance.GetLocalPC() )
			return false;

		// Under server control HP is not changed here, so the check below sees whatever HP the
		// object already holds.
		if(!JDConfig.Instance.IsServerControl())
		{
			ChangeHp(attacker, -damage, isCritical, damageType, applyAttr._debuffContext._debuffType);
		}

		// The int cast truncates, so an HP of 0.5 already counts as zero.
		if( (int)_currHP <= 0 )
		{
			Kill(attacker, attacker.position);
		}
		else
		{
			if( null != _hitReacting )
			{
				AnimationState takenHitAni = GetComponent<Animation>()[_hitReacting.name];
				// Layer 5 plus a recursive mixing transform limits the hit reaction to the bones
				// under _hitReactingRootBone, blending it over the current animation.
				takenHitAni.layer = 5;
				takenHitAni.time = 0;
				takenHitAni.AddMixingTransform(_hitReactingRootBone, true);

				GetComponent<Animation>().CrossFade(takenHitAni.name, 0.0f);
			}
			
			// Stopping first restarts the color flash on every hit instead of running two at once.
			StopCoroutine("UpdateCharHitColor");
			StartCoroutine("UpdateCharHitColor", applyAttr);
		}

		return true;	
	}

	public override void Kill(Transform attacker, Vector3 attackPos)
	{
		// Makes Kill run once: later hits or calls return before the callback, mesh swap or break
		// clip repeat.
		if( _charState == eCharState.e_Dead )
			return;

		base.Kill(attacker, attackPos);

		if(_callBack_TransporterIsBroken != null)
		{
			_callBack_TransporterIsBroken(attacker);
		}

		for(int i=0; i<_staticMeshes.Length; i++)
		{
			_staticMeshes[i].gameObject.SetActive( false );
		}

		for(int i=0; i<_breakableMeshes.Length; i++)
		{
			_breakableMeshes[i].gameObject.SetActive( true );
		}

		_charState = eCharState.e_Dead;

		// Detaching the floor keeps its animation from following this object's transform.
		_animFloor.transform.parent = null;
		_animFloor.Play();

		GetComponent<Animation>()[_break.name].layer = 1;
		GetComponent<Animation>()[_break.name].speed = _breakAnimSpeed;
		// ClampForever holds the last frame of the break clip, so the object stays broken.
		GetComponent<Animation>()[_break.name].wrapMode = WrapMode.ClampForever;
		GetComponent<Animation>().CrossFade(_break.name, 0.0f, PlayMode.StopAll);

		// Ring-out collision turns on only after breaking, while vertical collision is on in both
		// states.
		if( null != _ringOutCollision ) _ringOutCollision.gameObject.SetActive( true );
		if( null != _verticalCollision ) _verticalCollision.gameObject.SetActive( true );
	}
	
	public delegate void OnDelegate_TransporterIsBroken(Transform attacker);
	public OnDelegate_TransporterIsBroken _callBack_TransporterIsBroken;
	
	public override bool ProcessHit_Simulated(Transform attacker, Vector3 attackPos, uint skillIndex, uint comboIndex, uint hitDetectIndex, 
		DamageType damageType, DamageNoti.TargetInfo targetInfo, DebuffInfo debuffInfo)
	{
		// Simulated hits are never processed; this always returns false.
		return false;
	}
	
	public override void ChangeHp(Transform attacker, int hpDelta, bool bCritical, DamageType dmgType, DebuffType debuffType,  int resultHp = -1)
	{
		// A negative resultHp, the default -1, applies hpDelta clamped at zero, so HP 30 with
		// delta -50 becomes 0. Any other value is taken as the new HP.
		if( resultHp < 0)
		{
			_currHP = Mathf.Max(0, _currHP + hpDelta);
		}
		else
			_currHP = resultHp;
	}

}
