/*
 * Runs a two-phase shield mob. Start saves the controller's run speed, rotate speed, min distance
 * and resist priority, then enters a siege stance with hyper-armor hit resistance, extreme push
 * resistance, _siegeMoveSpeed and hit animations slowed to 0.7. A coroutine checks HP every 1.5
 * seconds; once the ratio drops below _transitHPRaio it starts the phase transit, restores the
 * saved values, swaps in the transit hit animations and leaves siege stance for good. In siege
 * stance only attack01_2 is allowed and CalcDamage blocks hits that are neither knockdowns nor
 * from hyper-armored attackers; after the transit only attack01 is allowed.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_OrcShield : TorchAIStrategy
{
	//! members >>> ==============================================================================	
	public float _transitHPRaio = 0.4f;
	/// <summary>
	/// Run speed during siege stance; 0 by default.
	/// </summary>
	public float _siegeMoveSpeed = 0.0f;
	/// <summary>
	/// Standing hit animation shown when a siege-stance hit is blocked.
	/// </summary>
	public AnimationClip _blockHitAnim = null;
	/// <summary>
	/// Standing hit animation shown when a siege-stance hit breaks through.
	/// </summary>
	public AnimationClip _breakHitAnim = null;
	
	/// <summary>
	/// Hit animations installed at the phase transit.
	/// </summary>
	public AnimationClip _transitHitStandingAnim = null;
	public AnimationClip _transitHitKnockdownAnim = null;
	
	/// <summary>
	/// Saved at Start and put back at the phase transit.
	/// </summary>
	float _originalMoveSpeed = 0.0f;
	float _originalMinDistToTarget = 0.0f;
	float _originalRotateSpeed = 0.0f;
	
	/// <summary>
	/// Only Process_CheckPhaseTransit clears this, and only once.
	/// </summary>
	bool _isSiegeStance = true;
	
	/// <summary>
	/// Start overwrites this with the controller's own priority.
	/// </summary>
	TorchCharacterController.ResistPriority _originalResistPriority = new TorchCharacterController.ResistPriority((int)TorchCharacterController.eResistLevel.eBody, (int)TorchCharacterController.eResistLevel.eBody);
	//! members <<< ==============================================================================
	
	//! methods >>> ==============================================================================
	protected override void Start()
	{
		base.Start();
		
		_isSiegeStance = true;
		
		_originalMoveSpeed = _aiController._animContext.runSpeed;
		_originalMinDistToTarget = _aiController.aiContext._customMinDistToTarget;
		
		_originalResistPriority = _aiController._resistPriority;		
		_originalRotateSpeed = _aiController._animContext.rotateSpeed;

		_aiController._resistPriority._hitStateResistPriority 	= (int)TorchCharacterController.eResistLevel.eHyperArmor;
		_aiController._resistPriority._pushResistPriority 		= (int)TorchCharacterController.eResistLevel.eExtreme;
		
		_aiController._animContext.runSpeed = _siegeMoveSpeed;
		// Hit reactions play at 70% speed during siege; the transit resets them to 1.0.
		_aiController._animContext.hit_standingAnimPlayRate = 0.7f;
		_aiController._animContext.hit_knockdownAnimPlayRate = 0.7f;
		
		StartCoroutine("Process_CheckPhaseTransit");
	}
	
	IEnumerator Process_CheckPhaseTransit()
	{
		while(true)
		{
			// Stops checking once the mob is dead-reserved.
			if(_aiController.IsDeadReserved())		yield break;
			
			// The float cast avoids integer division; e.g. 350 of 1000 HP gives 0.35, below the
			// default 0.4, so the transit starts.
			float currHPRatio = (float)_aiController._currHP / _aiController._MaxHP;
			if(currHPRatio < _transitHPRaio)
			{
				_aiController.StartPhaseTransit(1, -1.0f);
				
				_aiController._resistPriority = _originalResistPriority;
				_aiController._animContext.runSpeed = _originalMoveSpeed;
				_aiController._animContext.rotateSpeed = _originalRotateSpeed;
				
				_aiController._animContext.hit_standingAnim = _transitHitStandingAnim;
				_aiController._animContext.hit_standingAnimPlayRate = 1.0f;
				_aiController._animContext.hit_knockdownAnim = _transitHitKnockdownAnim;
				_aiController._animContext.hit_knockdownAnimPlayRate = 1.0f;
				
				_aiController.aiContext._customMinDistToTarget = _originalMinDistToTarget;
 				// Start does not change _doNotFaceHitDirWhenHit; it is only set false here.
 				_aiController.aiContext._doNotFaceHitDirWhenHit = false;
				_isSiegeStance = false;
				// Leaving the loop ends the coroutine, so the transit runs once.
				break;
			}
			
			yield return new WaitForSeconds(1.5f);
		}
	}
	
	public override bool IsAttackable (TorchMobAIController.AttackContext ctx)
	{
		if(_isSiegeStance)		return ctx.attackAnim.name == "attack01_2";
		else 					return ctx.attackAnim.name == "attack01";
	}
	
	public override void CalcDamage(Transform attacker, TorchCharacterController.DamageType damageType, ref int damage, ref bool isCritical, TorchCharacterController.HitStatusAttr attr)
	{
		if(_isSiegeStance)
		{			
			bool canGuard = true;
			
			// Knockdown hits cannot be guarded.
			if(attr.hitStateCase == TorchCharacterController.HitStateCase.e_HitState_Knockdown)		canGuard = false;
			
			if(null != attacker)
			{
				TorchCharacterController attackerController = attacker.GetComponent<TorchCharacterController>();
				if(null != attackerController)
				{
					// Attackers whose hit-state resist is hyper-armor or higher also break the
					// guard.
					if(attackerController.GetResistPriority()._hitStateResistPriority >= (int)TorchCharacterController.eResistLevel.eHyperArmor)		canGuard = false;
				}
			}			
			
			if(canGuard)
			{
				damage = 0;
				isCritical = false;
				
				// A blocked hit deals nothing and cannot crit; a breaking hit keeps its damage and
				// only swaps the standing hit animation.
				_aiController._animContext.hit_standingAnim = _blockHitAnim;
			}
			else
			{				
				_aiController._animContext.hit_standingAnim = _breakHitAnim;
			}
		}
	}
	//! methods <<< ==============================================================================
}
