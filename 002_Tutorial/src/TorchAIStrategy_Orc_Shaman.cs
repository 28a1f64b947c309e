/*
 * Adds two spell effects to attack02, chosen by attack type. A Projectile attack waits for the
 * first projectile spawn time, attaches an invincibility effect, applies the invincible buff and
 * removes the effect after the buff duration. A Projectile_Attached attack applies bloodlust to up
 * to _maxBloodLustTargetCnt other living mobs, giving each a head effect and a chain effect. For
 * 0.75 seconds it then stretches and aims every chain toward _bloodlustChainEffRoot before
 * destroying the chains. Chain data lives in _listBloodlustChainEffContexts, which each bloodlust
 * cast clears and refills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TorchAIStrategy_Orc_Shaman : TorchAIStrategy
{
	//! types >>> =============================================================================
	public class BloodlustChainEffContext
	{
		/// <summary>
		/// Point the chain stretches toward; set to _bloodlustChainEffRoot.
		/// </summary>
		public Transform _effOrigin = null;
		/// <summary>
		/// Chain effect instance parented to a buffed mob.
		/// </summary>
		public Transform _effInst = null;
	}
	//! types <<< =============================================================================
	
	//! members >>> ==========================================================================
	public Transform _invincibleEffect;	
	
	public Transform _bloodlustChainEffect;
	public Transform _bloodlustChainEffRoot;
	
	public TorchCharacterController.SkillBuffContext _invincibleBuff;
	public TorchCharacterController.SkillBuffContext _bloodlustBuff;
	
	public Transform _bloodlustBuffEffect;
	
	List<BloodlustChainEffContext> _listBloodlustChainEffContexts = new List<BloodlustChainEffContext>();
	
	/// <summary>
	/// Limit on mobs buffed per cast; 5 by default.
	/// </summary>
	public int _maxBloodLustTargetCnt = 5;
	//! members <<< ==========================================================================
	
	//! methods >>> ==========================================================================
	static string att2AnimName = "attack02";
	public override void StartAttack (Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		if(ctx.attackAnim.name == att2AnimName)
		{
			if(ctx.attackType == TorchMobAIController.AIAttackType.Projectile)
			{
				// Restarting drops any cast still waiting on its spawn delay.
				StopCoroutine("Process_Invincible");
				StartCoroutine("Process_Invincible", ctx);
			}
			else if(ctx.attackType == TorchMobAIController.AIAttackType.Projectile_Attached)
			{
				StopCoroutine("Process_Bloodlust");
				StartCoroutine("Process_Bloodlust", ctx);
			}
		}	    
	}
		
	IEnumerator Process_Invincible(TorchMobAIController.AttackContext attackCtx)
	{
		// Uses the first projectile detector; e.g. spawn time 0.5 at play rate 2 waits 0.25
		// seconds.
		float spawnDelay = attackCtx.projDetectors[0].spawnTime / attackCtx.attackAnimPlayRate;
		if(spawnDelay > 0.0f)			yield return new WaitForSeconds(spawnDelay);
		
		Transform invincibleEffect = Instantiate(_invincibleEffect, transform.position, transform.rotation) as Transform;
		// Parented and zeroed so the effect follows the mob while the buff lasts.
		invincibleEffect.parent = transform;
		invincibleEffect.localPosition = Vector3.zero;
		invincibleEffect.localRotation = Quaternion.identity;
		
		_aiController.ApplySkillBuffState(_invincibleBuff, true);
		
		if(_invincibleBuff._buffDuration > 0.0f)		yield return new WaitForSeconds(_invincibleBuff._buffDuration);
		
		invincibleEffect.parent = null;
		Destroy(invincibleEffect.gameObject, 0f);
	}

	IEnumerator Process_Bloodlust(TorchMobAIController.AttackContext attackCtx)
	{
		float spawnDelay = attackCtx.projDetectors[0].spawnTime / attackCtx.attackAnimPlayRate;
		if(spawnDelay > 0.0f)			yield return new WaitForSeconds(spawnDelay);
		
		// Contexts from an earlier cast are dropped before new targets are gathered.
		_listBloodlustChainEffContexts.Clear();
		
		int currTargetCnt = 0;
		foreach(DictionaryEntry entry in ObjectManager.Instance.GetObjectTable())
		{			
			Transform mob = entry.Value as Transform;
			
			// Checked before each entry, so at most _maxBloodLustTargetCnt mobs are buffed.
			if(currTargetCnt >= _maxBloodLustTargetCnt)			break;
			if(null == mob || mob == this.transform)			continue;
			
			TorchMobAIController mobController = mob.GetComponent<TorchMobAIController>();
	 		// Skips mobs with no controller, dead-reserved ones and any already under
	 		// Buff_Inc_OverallSpeed.
	 		if(null == mobController || mobController.IsDeadReserved() || mobController.IsSkillBuffState(TorchCharacterController.SkillBuffType.Buff_Inc_OverallSpeed))
			{
				continue;
			}
			Transform buffEffect = Instantiate(_bloodlustBuffEffect, mob.position, mob.rotation) as Transform;			
			buffEffect.parent = mobController._debuffEffectPlacer_HeadUp;
			buffEffect.localPosition = 0.2f * Vector3.up;
			buffEffect.localRotation = Quaternion.identity;
			
			// The head effect is removed when the buff duration ends.
			Destroy(buffEffect.gameObject, _bloodlustBuff._buffDuration);
			
			mobController.ApplySkillBuffState(_bloodlustBuff, true, false);
			
			Transform chainEffect = Instantiate(_bloodlustChainEffect, mob.position, mob.rotation) as Transform;
			// Parented to the mob so the chain's start follows it.
			chainEffect.parent = mob;
			chainEffect.localPosition = Vector3.up;
			chainEffect.localRotation = Quaternion.identity;
			
			BloodlustChainEffContext effect_ctx = new BloodlustChainEffContext();
			effect_ctx._effOrigin = _bloodlustChainEffRoot;
			effect_ctx._effInst = chainEffect;
			_listBloodlustChainEffContexts.Add(effect_ctx);
			
			currTargetCnt++;
		}		
		
		float accumTime = 0.0f;
		// Chains are updated every frame for 0.75 seconds, then destroyed.
		while(accumTime < 0.75f)
		{
			UpdateChainEffect();
			
			yield return null;
			accumTime += Time.deltaTime;
		}
		
		for(int i = 0; i < _listBloodlustChainEffContexts.Count; ++i)			Destroy(_listBloodlustChainEffContexts[i]._effInst.gameObject, 0.0f);
	}
	
	void UpdateChainEffect()
	{
		// Only the y scale changes; x stays 1.
		Vector2 effScale = Vector2.one;
		Vector3 dir = Vector3.one;
		
		//! update scale
		for(int i = 0; i < _listBloodlustChainEffContexts.Count; ++i)
		{			
			Transform effInst = _listBloodlustChainEffContexts[i]._effInst;
			
			// The chain's length is the distance from the mob to the root; e.g. 3 units apart
			// gives a y scale of 3.
			dir = _listBloodlustChainEffContexts[i]._effOrigin.position - effInst.position;
			effScale.y = dir.magnitude;
			
			XffectComponent chainBoltEffect = effInst.GetComponent<XffectComponent>();
			chainBoltEffect.SetScale(effScale, "line");
			
			// Aims each chain from its mob toward the root.
			effInst.rotation = Quaternion.LookRotation(dir, Vector3.up);
		}		
	}
	//! methods <<< ==========================================================================
}
