/*
 * Runs a summoner mob's two special attacks as coroutines chosen in StartAttack by animation name.
 * "attack1" stretches a line effect from each child spawner of the configured summon spawners to
 * the staff rig, then summons mobs if too few already exist. "attack2" stretches one line from the
 * staff rig to the current target for the rest of the animation. Both coroutines share
 * _listSummonEffects, which UpdateSummonEffect re-aims every frame. Update calls Clear once the
 * controller leaves its attack state, and knockback hits turn the staff aura off until the hit
 * state ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TorchAIStrategy_ZombieShaman : TorchAIStrategy
{
	//--------------------------------------------
	// Editable variables
	//--------------------------------------------
	public Transform	_summonEffect;
	public Transform	_summonEffectStartParent;		// 생성 이펙트가 시작될 Parent Rig
	/// <summary>
	/// Given in animation time and divided by the play rate, so 0.5 at rate 2 waits 0.25 real
	/// seconds; _summonDelay counts from attack start, not from the effect.
	/// </summary>
	public float		_summonEffectDelay;
	public float		_summonDelay;
	/// <summary>
	/// Converted to real seconds through the "attack2" AnimationState speed, not the attack
	/// context's play rate.
	/// </summary>
	public float		_grabAttackDelay = 0f;

	//--------------------------------------------
	// Unserialized variables
	//--------------------------------------------
	private bool								_isSummoning = false;
	/// <summary>
	/// Effects still alive; whichever coroutine or Clear finishes them destroys each entry's
	/// _effect and then empties the list.
	/// </summary>
	private List<SummonEffectContext>			_listSummonEffects = new List<SummonEffectContext>();

	//--------------------------------------------
	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		if ("attack1" == ctx.attackAnim.name)
		{
			// Coroutines are started by name so they can be stopped by name; a summon already
			// running is ended before the new one begins.
			StopCoroutine("Process_Summon");
			StartCoroutine("Process_Summon", ctx);
		}
		else if ("attack2" == ctx.attackAnim.name)
		{
			StopCoroutine("Process_GrabLineEffect");
			StartCoroutine("Process_GrabLineEffect", currTarget);
		}
	}

	//--------------------------------------------
	private void ToggleStaffEffect(bool isOn)
	{
		if (null != _summonEffectStartParent)
		{
			// Only the first ParticleSystem found under the rig is toggled.
			ParticleSystem psAura = _summonEffectStartParent.GetComponentInChildren<ParticleSystem>();
			if (null != psAura)
			{
				if (isOn) psAura.Play();
				else
				{
					// Clearing before stopping removes particles already emitted, including on
					// children, so the aura vanishes at once instead of fading.
					psAura.Clear(true);
					psAura.Stop();
				}
			}
		}
	}

	//--------------------------------------------
	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
	{
		ToggleStaffEffect(false);
	}

	//--------------------------------------------
	IEnumerator Process_GrabLineEffect(Transform currTarget)
	{
		_listSummonEffects.Clear();

		// animspeed 배속해서 재생할때, effect의 time과 anim의 time이 딱 맞지 않음. 사용자가 eventmarker 를 이용해서 delay를 조절해야함.
		AnimationState attackAnimState = GetComponent<Animation>()["attack2"];
		if (_grabAttackDelay > 0) yield return new WaitForSeconds(_grabAttackDelay/attackAnimState.speed);

		// The target can be destroyed during the delay; no effect is spawned then.
		if (null == currTarget) yield break;

		Transform summonEffect = Instantiate(_summonEffect, _summonEffectStartParent.position, _summonEffectStartParent.rotation) as Transform;
		// Parented so the line's start follows the staff as the animation moves it.
		summonEffect.parent = _summonEffectStartParent;

		SummonEffectContext effect_ctx = new SummonEffectContext();
		effect_ctx._spawner = null;
		effect_ctx._effect = summonEffect;
		effect_ctx._target = currTarget;
		_listSummonEffects.Add(effect_ctx);

		const float blendOutTime = 0.6f;
		float adjustedBlendOutTime = blendOutTime / attackAnimState.speed;
		// Rest of the clip in real seconds; length 2, delay 0.5, speed 2 gives (2 - 0.5) / 2 =
		// 0.75.
		float summonRemainingTime = (attackAnimState.length - _grabAttackDelay) / attackAnimState.speed;
		yield return new WaitForSeconds(summonRemainingTime);

		for (int i = 0; i < _listSummonEffects.Count; i++)
		{
			XffectComponent chainEffectComponent = _listSummonEffects[i]._effect.GetComponent<XffectComponent>();
			chainEffectComponent.StopSmoothly(adjustedBlendOutTime);
		}

		// Waits the same fade time passed to StopSmoothly so effects finish fading before they are
		// destroyed.
		yield return new WaitForSeconds(adjustedBlendOutTime);

		for (int i = 0; i < _listSummonEffects.Count; i++)
			Destroy(_listSummonEffects[i]._effect.gameObject);

		_listSummonEffects.Clear();
	}

	//--------------------------------------
	// 소환수 Region 설정한게 있고, 해당 region 에서 방금 소환한 넘을 체크해서
	// thres값 이하인지 체크하는 로직
	bool IsUnderSummonThresMobCount()
	{
		int thresMobCount = 0;
		foreach (TorchMobAIController.SummonSpawnerContext ctx in _aiController.summonContext._summonSpawnerContexts)
		{
			if (null == ctx._summonSpawner) continue;
			TorchMobSpawner targetMobSpawner = ctx._summonSpawner.GetComponent<TorchMobSpawner>();
			if (null == targetMobSpawner) continue;

			Hashtable objTable = ObjectManager.Instance.GetObjectTable();
			foreach (DictionaryEntry kvp in objTable)
			{
				Transform character = kvp.Value as Transform;
				if (null == character || character == this.transform) continue;

				TorchMobAIController aiController = character.GetComponent<TorchMobAIController>();
				if (null != aiController && aiController._mobSpawner == targetMobSpawner)
					thresMobCount ++;
			}
		}


		// Used when the configured count is zero or less; with 2 matching mobs and threshold 3 the
		// check passes and mobs are summoned.
		int thresHoldMobCount = 3;		// NPC 에서 _zombieSpawner 가 하나 일반 gameobejct, 하나는 사용될 spawner prefab을 가리키게 해놓음.
		if (_aiController.summonContext._summonThresMobCnt > 0)
			thresHoldMobCount = _aiController.summonContext._summonThresMobCnt;

		return thresMobCount < thresHoldMobCount;
	}

	//--------------------------------------------
	IEnumerator Process_Summon(TorchMobAIController.AttackContext attackCtx)
	{
		float animSpeed = attackCtx.attackAnimPlayRate;
		float adjustedSummonEffectDelay = _summonEffectDelay/animSpeed;
		float adjustedSummonDelay = _summonDelay/animSpeed;
		if (adjustedSummonEffectDelay > 0) yield return new WaitForSeconds(adjustedSummonEffectDelay);

		_listSummonEffects.Clear();

		// With no spawner contexts the attack ends before any effect or summon.
		if (null == _aiController.summonContext._summonSpawnerContexts) yield break;

		foreach (TorchMobAIController.SummonSpawnerContext ctx in _aiController.summonContext._summonSpawnerContexts)
		{
			if (null == ctx._summonSpawner) continue;

			TorchMobSpawner[] mobSpawners = ctx._summonSpawner.GetComponentsInChildren<TorchMobSpawner>();
			foreach (TorchMobSpawner mobSpawner in mobSpawners)
			{		
				// Not parented, so each line starts at the spawner and ends at the staff rig.
				Transform summonEffect = Instantiate(_summonEffect, mobSpawner.transform.position, Quaternion.identity) as Transform;

				SummonEffectContext effect_ctx = new SummonEffectContext();
				effect_ctx._spawner = mobSpawner.transform;
				effect_ctx._effect = summonEffect;
				effect_ctx._target = _summonEffectStartParent;
				_listSummonEffects.Add(effect_ctx);
			}
		}

		if (_listSummonEffects.Count > 0)
			_aiController.SetTargetForcely(_listSummonEffects[0]._spawner);		// 타겟 지정해서 왼손에 이펙트 생성하도록 한다. 

		float accumTime = 0.0f;
		// Example: summon delay 1.5 and effect delay 0.5 at rate 1 give 1.0 second of effect
		// updates before summoning.
		float summonRemainingTime = adjustedSummonDelay - adjustedSummonEffectDelay;		// 소환이펙트가 남은시간
		while (accumTime < summonRemainingTime)
		{
			UpdateSummonEffect();
			yield return null;
			// Real frame time is added after the yield, so the loop runs until the measured wait
			// has actually passed.
			accumTime += Time.deltaTime;							// 이펙트가 재생중인 시간
		}

		// Happens once per attack and only when IsUnderSummonThresMobCount passes.
		if (IsUnderSummonThresMobCount()) _aiController.SummonMobs();

		AnimationState summonAnimState = GetComponent<Animation>()["attack1"];
		float blendOutTime = 0.3f;
		// Time left in the clip before the blend-out, in real seconds; length 3, time 2, blend
		// 0.3, rate 1 gives 0.7. When it is zero the effects are destroyed at once without fading.
		float remainingTime = Mathf.Max((summonAnimState.length - summonAnimState.time - blendOutTime)/animSpeed, 0);
		if (remainingTime > 0)
		{
			accumTime = 0;
			while (accumTime < remainingTime)
			{
				UpdateSummonEffect();
				yield return null;
				accumTime += Time.deltaTime;
			}
			for (int i = 0; i < _listSummonEffects.Count; i++)
			{
				XffectComponent chainEffectComponent = _listSummonEffects[i]._effect.GetComponent<XffectComponent>();
				chainEffectComponent.StopSmoothly(blendOutTime/animSpeed);
			}

			yield return new WaitForSeconds(blendOutTime/animSpeed);
		}

		// 도중에 잘라냈다면 전부 Destroy
		for (int i = 0; i < _listSummonEffects.Count; i++)
			Destroy(_listSummonEffects[i]._effect.gameObject);
		_listSummonEffects.Clear();
	}

	//--------------------------------------
	void UpdateSummonEffect()
	{
		// Width stays 1.25 while y becomes the distance to the target, so the "line" sub-effect
		// spans exactly from effect to target.
		Vector2 scale = 1.25f * Vector2.one;
		Vector3 dir = Vector3.one;
		for (int i = 0; i < _listSummonEffects.Count; i++)
		{
			Transform summonEffect = _listSummonEffects[i]._effect;
			dir = _listSummonEffects[i]._target.position - summonEffect.position;
			scale.y = dir.magnitude;

			XffectComponent lineEffectComponent = summonEffect.GetComponent<XffectComponent>();
			lineEffectComponent.SetScale(scale, "line");
			// Points the effect along the line toward its target.
			summonEffect.rotation = Quaternion.LookRotation(dir, Vector3.up);
		}
	}

	//--------------------------------------
	public class SummonEffectContext
	{
		/// <summary>
		/// Null for the grab line; the summon lines store the spawner they start from.
		/// </summary>
		public Transform				_spawner;
		public Transform				_effect;
		public Transform				_target;
	}

	//--------------------------------------------
	void Clear()
	{
		StopCoroutine("Process_Summon");
		StopCoroutine("Process_GrabLineEffect");

		for (int i = 0; i < _listSummonEffects.Count; i++) Destroy(_listSummonEffects[i]._effect.gameObject);
		_listSummonEffects.Clear();
	}

	//--------------------------------------------
	protected override void Update()
	{
		base.Update();
		// Any interruption of the attack state, such as a hit, stops both coroutines and destroys
		// the live effects the same frame.
		if (null != _aiController && !_aiController.IsAttackState()) Clear();
	}

	//--------------------------------------------
	void LateUpdate()
	{
		// Runs after animation has moved the rig, so lines track its final pose each frame.
		UpdateSummonEffect();
	}

	//--------------------------------------------
	//--------------------------------------------
	public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex,
		TorchCharacterController.DamageType damageType, int damage, TorchCharacterController.HitStatusAttr applyAttr, bool isProjectile, bool isCritical,
		Vector3 skillStartPos, float skillStartRotY)
	{
		// Always reports the hit as handled.
		if (applyAttr.IsKnockbackHitState()) ToggleStaffEffect(false);
		return true;
	}

	//--------------------------------------------
	public override void EndHitState(TorchCharacterController.HitStatusAttr hitAttr)
	{
		if (hitAttr.IsKnockbackHitState()) ToggleStaffEffect(true);
	}
}
