/*
 * Runs a delayed summon for the "attack02" animation. StartAttack spawns a summon effect. A
 * coroutine then waits, moves the summon spawners onto the effect, plays an egg-break effect,
 * calls SummonMobs and removes the effect. The effect field also marks a pending summon: while it
 * is set IsAttackable refuses "attack02", and NotifyKillStart destroys it on death.
 */
using UnityEngine;
using System.Collections;
using obritia.Common;

public class TorchAIStrategy_Drak_Mom : TorchAIStrategy
{
	public Transform	_summonEffect;
	public Transform	_eggBreakEffect;

	private Transform	_spawnedSummonEffect;

	public	float		_summonDelay;

	public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
	{		
		// "attack02" is allowed only below the controller's summon mob threshold and when no
		// earlier summon effect is still waiting.
		if (ctx.attackAnim.name == "attack02")
			return _aiController.IsUnderSummonThresMobCount() && _spawnedSummonEffect == null;
		return true;
	}

	//
	// Summoning
	//
	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		if (ctx.attackAnim.name != "attack02")
			return;

		_spawnedSummonEffect = Instantiate(_summonEffect, transform.position, transform.rotation) as Transform;

		// Summoning
		StopCoroutine("Process_Summon");
		// Stopping first keeps a single pending summon coroutine.
		StartCoroutine("Process_Summon", ctx);		
	}

	IEnumerator Process_Summon(TorchMobAIController.AttackContext attackCtx)
	{
		float	animSpeed = attackCtx.attackAnimPlayRate;
		// Faster playback shortens the wait, e.g. a 1.2 s delay at play rate 1.5 waits 0.8 s.
		float	adjustedSummonDelay = _summonDelay / animSpeed;

		if (adjustedSummonDelay > 0.0f)
			yield return new WaitForSeconds(adjustedSummonDelay);

		if(_aiController.IsDeadReserved())
			yield break;

        // Align summon spawner
        foreach ( var spawner_ctx in _aiController.summonContext._summonSpawnerContexts )
        {
            if (null == spawner_ctx._summonSpawner)
                continue;

            TorchMobSpawner summonSpawner = spawner_ctx._summonSpawner.GetComponent<TorchMobSpawner>();
            if (null == summonSpawner)
                continue;

            // Spawners are moved before SummonMobs so the mobs appear where the effect was.
            summonSpawner.transform.position = _spawnedSummonEffect.position;
            summonSpawner.transform.rotation = _spawnedSummonEffect.rotation;
        }

		if (null != _eggBreakEffect)
			Instantiate(_eggBreakEffect, _spawnedSummonEffect.position, _spawnedSummonEffect.rotation);

		_aiController.SummonMobs();

		DestroyImmediate(_spawnedSummonEffect.gameObject);
		// Clearing the field lets IsAttackable allow "attack02" again.
		_spawnedSummonEffect = null;
	}

	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
	{
		base.NotifyKillStart(attacker, attackPos);

		if (null != _spawnedSummonEffect)
		{
			Destroy(_spawnedSummonEffect.gameObject, 0.0f);
			_spawnedSummonEffect = null;	// No Summon Eggs!
		}
	}
}
