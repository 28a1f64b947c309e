/*
 * Adds fight behaviour on top of the base mob AI strategy: a buff cast, a guard stance that zeroes
 * incoming damage, a follow-up after the first attack, and a dash attack. StartAttack, EndAttack
 * and CancelAttack run around each attack and set the flags that CalcDamage and LateUpdate read.
 * Each frame LateUpdate takes at most one branch, in this order: chain into the follow-up while
 * the target is in hit state, roll for a block while the target attacks this mob, roll for or fire
 * a dash attack during dash movement, or restore the dash distance once the target is
 * dead-reserved. Block and dash rolls each have their own interval timer.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_OrcGeneral : TorchAIStrategy
{
	//! members >>> ==============================================================================
	public bool _isLv2General = false;
	
	/// <summary>
	/// Applied when the 0.3 roll in Process_Buff fails, so on about 70% of buff casts.
	/// </summary>
	public TorchCharacterController.SkillBuffContext _defenseBuff;
	/// <summary>
	/// Applied on about 30% of buff casts.
	/// </summary>
	public TorchCharacterController.SkillBuffContext _bloodlustBuff;
	
	/// <summary>
	/// Hidden at Start, shown when the guard attack starts and hidden again by StopGuard.
	/// </summary>
	public Transform _guardEffect;
	
	/// <summary>
	/// True only while attack01 is playing; lets LateUpdate chain into the follow-up once the
	/// target is hit.
	/// </summary>
	bool _checkAttack2Transit = false;
	/// <summary>
	/// Seconds into the current attack animation after which the follow-up may start.
	/// </summary>
	public float _attack2NextFrame = 1.1f;

	TorchCharacterController _targetController;

	/// <summary>
	/// True while Process_Block holds the guard; CalcDamage zeroes every hit while it is set.
	/// </summary>
	bool _isGuardStance = false;
	bool _isHitBlocked = false;
	/// <summary>
	/// Keeps block reactions from overlapping; a new one starts only after the previous clip has
	/// finished.
	/// </summary>
	bool _isHitReacting = false;
	/// <summary>
	/// With the defaults below there is at most one block roll every 4 seconds, each with a 50%
	/// chance.
	/// </summary>
	float _lastBlockDecisionTime = 0.0f;
	public float _probBlock = 0.5f;
	public float _blockDecisionInterval = 4.0f;
	
	float _lastDashAttackDecisionTime = 0.0f;
	public float _probDashAttack = 0.3f;
	public float _dashAttackDecisionInterval = 3.0f;	
	/// <summary>
	/// Captured at Start and restored after a dash attack fires or when the target is
	/// dead-reserved.
	/// </summary>
	float _originalDashDist = 0.0f;	
	/// <summary>
	/// Set by a successful dash roll and cleared when the dash attack fires or the target is
	/// dead-reserved.
	/// </summary>
	bool _dashAttackRequested = false;
	//! members <<< ==============================================================================
	
	protected override void Start()
	{
		base.Start();
		// Captured once, before any dash roll lowers it to 3.
		_originalDashDist = _aiController.aiContext._dashMinDistToTarget;
                
		if(null != _guardEffect)         _guardEffect.gameObject.SetActive(false);
	}
	
	//! methods >>> ==============================================================================
	static string buffAnimName = "buff";
	public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
	{
		// Only the level-2 variant may pick the buff attack; every other attack is always allowed.
		if(ctx.attackAnim.name == buffAnimName)         return _isLv2General;
		
		return true;
	}
	
	static string att1AnimName = "attack01";
	static string buffAniName  = "buff";
	static string guardAnimName = "guard";
	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		// Evaluated again on every attack start, so any other attack turns off the follow-up
		// check.
		_checkAttack2Transit = ctx.attackAnim.name == att1AnimName;
		// Cached for LateUpdate, which does nothing while this is null.
		_targetController = currTarget.GetComponent<TorchCharacterController>();
		
		// Restarting the coroutine drops any buff still pending from an earlier cast.
		if(!_checkAttack2Transit && ctx.attackAnim.name == buffAniName)		
		{
			StopCoroutine("Process_Buff");
			StartCoroutine("Process_Buff", ctx);
		}
		else if(ctx.attackAnim.name == guardAnimName && null != _guardEffect)
		{
			// Shows the guard effect and replays its particles from the start.
			_guardEffect.gameObject.SetActiveRecursively(true);
					
			ParticleSystem psys = _guardEffect.GetComponentInChildren<ParticleSystem>();
			if(null != psys)			psys.Play();
		}
	}
	
	/// <summary>
	/// Clears both guard flags, then clears, stops and hides the guard particles; shared by
	/// EndAttack, CancelAttack and Process_Block.
	/// </summary>
	void StopGuard()
	{
		_isGuardStance = false;
		_isHitBlocked = false;
		
		if(null != _guardEffect)
		{	
			ParticleSystem psys = _guardEffect.GetComponentInChildren<ParticleSystem>();
			if(null != psys)
			{
				psys.Clear(true);
				psys.Stop();
			}
			_guardEffect.gameObject.SetActiveRecursively(false);
		}				
	}
	
	public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		_checkAttack2Transit = false;
		// Only the guard attack ends the stance here.
		if(ctx.attackAnim.name == guardAnimName)	StopGuard();
	}
	
	public override void CancelAttack(Transform currTarget)
	{
		// A cancelled attack drops the guard only if the stance is active.
		if(_isGuardStance)			StopGuard();			
	}
	
	public override void CalcDamage(Transform attacker, TorchCharacterController.DamageType damageType, ref int damage, ref bool isCritical, TorchCharacterController.HitStatusAttr attr)
	{		
		// While guarding, every hit deals nothing and cannot crit, and a block reaction starts
		// unless one is still playing.
		if(_isGuardStance)
		{
			damage = 0;
			isCritical = false;
			
			if(!_isHitReacting)		StartCoroutine("Process_BlockReaction");			
		}
	}
	
	IEnumerator Process_Buff(TorchMobAIController.AttackContext ctx)
	{
		// Waits until the first hit-detect time, scaled by play rate; e.g. detectTime 0.6 at rate
		// 1.5 waits 0.4 seconds.
		float buffDelay = ctx.hitDetects[0].detectTime / ctx.attackAnimPlayRate;
		
		if(buffDelay > 0.0f)			yield return new WaitForSeconds(buffDelay);
		
		// A roll below 0.3 picks bloodlust, so bloodlust comes up on about 30% of casts.
		_aiController.ApplySkillBuffState(Random.Range(0.0f, 1.0f) < 0.3f  ? _bloodlustBuff : _defenseBuff, true);
	}
	
	
	IEnumerator Process_BlockReaction()
	{
		// Without a block reaction clip nothing plays and _isHitReacting stays false.
		if(null != _aiController._animContext.hit_blockReactionAnim)
		{			
			_isHitReacting = true;
			
			AnimationState blockAnimState = GetComponent<Animation>()[_aiController._animContext.hit_blockReactionAnim.name];			
			// Layer 5 plus a recursive mixing transform on the hit-reaction bone lays the clip
			// over only that part of the body.
			blockAnimState.layer = 5;
			blockAnimState.time = 0;		
			blockAnimState.AddMixingTransform(_aiController._hitReactionParentBone, true);
			
			GetComponent<Animation>().CrossFade(blockAnimState.name, 0.1f);
			
			// The flag clears only after the full clip length has passed.
			yield return new WaitForSeconds(blockAnimState.length);
			
			_isHitReacting = false;
		}
	}
	
	IEnumerator Process_Block()
	{
		// Starts the attack at index 3, then raises the stance flag that CalcDamage checks.
		_aiController.AttackTarget(3, false, 0.0f, false, 0.15f);
		_isGuardStance = true;
		
		// Holds the stance for a random 1.8 to 4 seconds.
		yield return new WaitForSeconds(Random.Range(2.0f - 0.2f, 4.0f));
		
		if(!_isHitBlocked)
		{
			_aiController.CancelAttack();
			_isGuardStance = false;
		}
		
		// StopGuard runs afterwards in either case, clearing the flags and hiding the effect.
		StopGuard();
	}
	
	
	
	void LateUpdate()
	{
		// Does nothing until StartAttack has cached a target, or while the server controls this
		// mob.
		if(null == _targetController || JDConfig.Instance.IsServerControl())		return;
		
		if(_checkAttack2Transit && _targetController.IsHitState())
		{
			// With the default 1.1, the follow-up starts once the attack animation is past 1.1
			// seconds.
			if(GetComponent<Animation>()[_aiController.GetCurrentAttackAnimName()].time >= _attack2NextFrame)
			{
				_aiController.AttackTarget(1, false, 0.0f, false, 0.06f);
			}
		}
		else if(_targetController.IsAttackState() && !_targetController.IsInvincibleAttackState() && _targetController.GetMainTarget() == this.transform)
		{
			// Rolls only when not already guarding and the interval has passed; the timer resets
			// whether or not the roll succeeds.
			if(!_isGuardStance && Time.time - _lastBlockDecisionTime > _blockDecisionInterval)
			{
				if(Random.Range(0.0f, 1.0f) < _probBlock)			StartCoroutine("Process_Block");
				
				_lastBlockDecisionTime = Time.time;
			}
		}
		else if(_aiController.aiContext._isDashMove && _aiController.IsCancelableState())
		{
			if(_dashAttackRequested)
			{
				// Distance is measured on the horizontal plane only.
				Vector3 pos_to_target = transform.position - _aiController.GetMainTarget().position;
				pos_to_target.y = 0.0f;
				
				// Within 4 units the dash attack fires and the dash distance goes back to its
				// saved value.
				if(pos_to_target.magnitude < 4.0f)
				{
					_aiController.AttackTarget(4, false, 0.0f, false, 0.1f);
					_dashAttackRequested = false;
					_aiController.aiContext._dashMinDistToTarget = _originalDashDist;
				} 
			}
			else if(Time.time - _lastDashAttackDecisionTime > _dashAttackDecisionInterval)
			{
				if(Random.Range(0.0f, 1.0f) < _probDashAttack)
				{
					// Lowers _dashMinDistToTarget to 3 until the dash attack fires or the target
					// is dead-reserved.
					_aiController.aiContext._dashMinDistToTarget = 3.0f;
					_dashAttackRequested = true;
				}
					
				_lastDashAttackDecisionTime = Time.time;
			}
		}
		else if(_targetController.IsDeadReserved())
		{
			// Drops a pending dash attack and restores the saved dash distance.
			_dashAttackRequested = false;
			_aiController.aiContext._dashMinDistToTarget = _originalDashDist;	
		}
	}
	
	//! methods <<< ==============================================================================
}
