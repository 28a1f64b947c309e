/*
 * Drives a goblin shaman's "attack02" cast, which either summons mobs or heals living mobs that
 * came from its summon spawners, depending on the attack type. StartAttack lights the staff
 * particles and starts one timed coroutine per cast. Each coroutine waits delays scaled by the
 * animation play rate and spawns beam effects into _listSummonEffects. It then fires the summon or
 * heal at its delay, and fades and destroys the beams near the end of the animation. LateUpdate
 * stretches and aims every listed beam toward _effectRoot each frame, and Update tears everything
 * down through Clear once the AI leaves its attack states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TorchAIStrategy_GoblinShaman : TorchAIStrategy {
    public Transform _summonEffect = null;
    public Transform _healingEffect = null;
    public Transform _healBuffEffect;
    public Transform _effectRoot = null;
    /// <summary>
    /// Seconds into the cast, at play rate 1, before beams appear; both coroutines divide it by the
    /// attack's play rate.
    /// </summary>
    public float _effectStartDelay = 0f;

    /// <summary>
    /// Seconds from cast start, at play rate 1, until SummonMobs is called; the wait after the
    /// beams is this minus _effectStartDelay, so a value not above it summons right after the beams
    /// spawn.
    /// </summary>
    public float _summonDelay = 0f;
    /// <summary>
    /// Same timing rule as _summonDelay, but for the moment the heal is applied.
    /// </summary>
    public float _healingDelay = 0f;

    /// <summary>
    /// One beam: _effect is the spawned effect, _spawner the spawner it belongs to, and _target the
    /// point UpdateSummonEffect aims it at, which both coroutines set to _effectRoot.
    /// </summary>
    public class SummonEffectContext {
        public Transform _spawner = null;
        public Transform _effect = null;
        public Transform _target = null;
    }

    /// <summary>
    /// Beams of the cast in progress, shared by both coroutines, UpdateSummonEffect and Clear; each
    /// coroutine empties it at start and again after destroying its beams.
    /// </summary>
    private List<SummonEffectContext> _listSummonEffects = new List<SummonEffectContext>();

    protected override void Start() {
        base.Start();

        // Starts with the staff particles off so they only show while attack02 is running.
        ToggleStaffEffect(false);
    }

    /// <summary>
    /// Only attack02 is gated: a summon needs the controller to report it is under its summon mob
    /// count, a heal needs at least one living mob whose _mobSpawner is a summon spawner, and any
    /// other animation is always allowed.
    /// </summary>
    public override bool IsAttackable(TorchMobAIController.AttackContext ctx) {
        if (ctx.attackAnim.name == "attack02") {
            if (ctx.attackType == TorchMobAIController.AIAttackType.Summon) {
                return _aiController.IsUnderSummonThresMobCount();
            }
            else {
                // 법력 부여
                foreach (TorchMobAIController.SummonSpawnerContext spawner_ctx in _aiController.summonContext._summonSpawnerContexts) {
                    if (null == spawner_ctx._summonSpawner) continue;

                    // Mirrors the scan Process_Healing uses to pick heal targets, returning true
                    // at the first match.
                    TorchMobSpawner mobSpawner = spawner_ctx._summonSpawner.GetComponent<TorchMobSpawner>();
                    foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable()) {
                        Transform mob = entry.Value as Transform;
                        if (null == mob) continue;

                        TorchMobAIController mobController = mob.GetComponent<TorchMobAIController>();
                        if (null != mobController && mobController._mobSpawner == mobSpawner && !mobController.IsDeadReserved()) {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        return true;
    }

    public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx) {
        if (ctx.attackAnim.name == "attack02") {
            ToggleStaffEffect(true);
            if (ctx.attackType == TorchMobAIController.AIAttackType.Summon) {
                // The string forms matter because StopCoroutine(string) only stops coroutines
                // started by name; stopping first keeps a repeated cast from running two copies
                // that share _listSummonEffects.
                StopCoroutine("Process_Summon");
                StartCoroutine("Process_Summon", ctx);
            }
            else {
                StopCoroutine("Process_Healing");
                StartCoroutine("Process_Healing", ctx);
            }
        }
    }

    public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx) {
        ToggleStaffEffect(false);
    }
    public override void CancelAttack(Transform currTarget) {
        ToggleStaffEffect(false);
    }

    /// <summary>
    /// Plays or stops the first ParticleSystem under _effectRoot; switching off also clears live
    /// particles, children included, so the glow vanishes at once instead of fading.
    /// </summary>
    private void ToggleStaffEffect(bool isOn) {
        if (null != _effectRoot) {
            ParticleSystem ps = _effectRoot.GetComponentInChildren<ParticleSystem>();
            if (null != ps) {
                if (isOn) {
                    ps.Play();
                }
                else {
                    ps.Clear(true);
                    ps.Stop();
                }
            }
        }
    }

    /// <summary>
    /// The staff effect is also switched off when a kill starts, as it is on end or cancel of any
    /// attack.
    /// </summary>
    public override void NotifyKillStart(Transform attacker, Vector3 attackPos) {
        ToggleStaffEffect(false);
    }

    /// <summary>
    /// Example at play rate 2 with _effectStartDelay 0.5 and _healingDelay 1.5: beams appear after
    /// 0.25 s and the heal lands 0.5 s later, 0.75 s into the cast.
    /// </summary>
    private IEnumerator Process_Healing(TorchMobAIController.AttackContext attackCtx) {
        float animSpeed = attackCtx.attackAnimPlayRate;
        float adjustedEffectDelay = _effectStartDelay / animSpeed;
        float adjustedHealDelay = _healingDelay / animSpeed;

        if (adjustedEffectDelay > 0f) {
            yield return new WaitForSeconds(adjustedEffectDelay);
        }

        _listSummonEffects.Clear();

        if (null == _aiController.summonContext._summonSpawnerContexts || 0 == _aiController.summonContext._summonSpawnerContexts.Length) yield break;

        foreach (TorchMobAIController.SummonSpawnerContext spawner_ctx in _aiController.summonContext._summonSpawnerContexts) {
            if (null == spawner_ctx._summonSpawner) continue;

            TorchMobSpawner mobSpawner = spawner_ctx._summonSpawner.GetComponent<TorchMobSpawner>();
            foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable()) {
                Transform mob = entry.Value as Transform;
                if (null == mob) continue;

                TorchMobAIController mobController = mob.GetComponent<TorchMobAIController>();
                if (null != mobController && mobController._mobSpawner == mobSpawner && !mobController.IsDeadReserved()) {

                    // Each heal beam is parented one unit above its mob, so it follows the mob and
                    // the heal step below finds the mob again through the beam's parent.
                    Transform healEffect = Instantiate(_healingEffect, mob.position, mob.rotation) as Transform;
                    healEffect.parent = mob;
                    healEffect.localPosition = Vector3.up;
                    healEffect.localRotation = Quaternion.identity;

                    SummonEffectContext effect_ctx = new SummonEffectContext();
                    effect_ctx._spawner = mobSpawner.transform;
                    effect_ctx._target = _effectRoot;
                    effect_ctx._effect = healEffect;
                    _listSummonEffects.Add(effect_ctx);
                }
            }
        }

        // The remaining wait is measured from the beam spawn, since the scaled effect delay has
        // already passed.
        float healingRemainingTime = adjustedHealDelay - adjustedEffectDelay;
        if (healingRemainingTime > 0f) {
            yield return new WaitForSeconds(healingRemainingTime);
        }

        for (int i = 0; i < _listSummonEffects.Count; ++i) {
            Transform mob = _listSummonEffects[i]._effect.parent;

            TorchMobAIController aiController = mob.GetComponent<TorchMobAIController>();
            if (null != aiController) {
                // Passes the mob's _MaxHP rounded to the nearest integer as the last argument, for
                // example 99.6 becomes 100.
                aiController.ChangeHp(null, 1, false, TorchCharacterController.DamageType.Damage_None, TorchCharacterController.DebuffType.Debuff_None, (int)(aiController._MaxHP + 0.5f));
            }

            // The optional buff effect is parented to the mob but not put in the list, so Clear
            // and the cleanup below leave it alone.
            if (null != _healBuffEffect) {
                Transform buffEffect = Instantiate(_healBuffEffect, mob.position, mob.rotation) as Transform;
                buffEffect.parent = mob;
            }
        }

        AnimationState summonAnimState = GetComponent<Animation>()["attack02"];
        float blendOutTime = 0.25f;
        // Time left in attack02 minus a 0.25 s blend-out, in real seconds; length 2, current time
        // 1 and play rate 2 give (2 - 1 - 0.25) / 2 = 0.375 s, and a negative result becomes 0 so
        // the beams are destroyed at once without fading.
        float remainingTime = Mathf.Max((summonAnimState.length - summonAnimState.time - blendOutTime) / animSpeed, 0f);
        if (remainingTime > 0f) {
            yield return new WaitForSeconds(remainingTime);

            for (int i = 0; i < _listSummonEffects.Count; ++i) {
                XffectComponent chainEffectComponent = _listSummonEffects[i]._effect.GetComponent<XffectComponent>();
                // Fades each beam over the scaled blend-out, then waits that long before
                // destroying them.
                chainEffectComponent.StopSmoothly(blendOutTime / animSpeed);
            }

            yield return new WaitForSeconds(blendOutTime / animSpeed);
        }

        for (int i = 0; i < _listSummonEffects.Count; ++i) {
            Destroy(_listSummonEffects[i]._effect.gameObject, 0f);
        }

        _listSummonEffects.Clear();
    }

    /// <summary>
    /// Same timeline as Process_Healing, but beams start at each TorchMobSpawner under each summon
    /// spawner and the step at _summonDelay calls SummonMobs.
    /// </summary>
    private IEnumerator Process_Summon(TorchMobAIController.AttackContext attackCtx) {
        float animSpeed = attackCtx.attackAnimPlayRate;
        float adjustedSummonEffectDelay = _effectStartDelay / animSpeed;
        float adjustedSummonDelay = _summonDelay / animSpeed;

        if (adjustedSummonEffectDelay > 0f) {
            yield return new WaitForSeconds(adjustedSummonEffectDelay);
        }

        _listSummonEffects.Clear();

        if (null == _aiController.summonContext._summonSpawnerContexts) yield break;

        foreach (TorchMobAIController.SummonSpawnerContext ctx in _aiController.summonContext._summonSpawnerContexts) {
            if (null != ctx._summonSpawner) {
                // GetComponentsInChildren also returns a spawner on the summon spawner object
                // itself, giving one beam per spawner found.
                TorchMobSpawner[] mobSpawners = ctx._summonSpawner.GetComponentsInChildren<TorchMobSpawner>();
                foreach (TorchMobSpawner mobSpawner in mobSpawners) {
                    Transform summonEffect = Instantiate(_summonEffect, mobSpawner.transform.position, Quaternion.identity) as Transform;

                    SummonEffectContext effect_ctx = new SummonEffectContext();
                    effect_ctx._spawner = mobSpawner.transform;
                    effect_ctx._target = _effectRoot;
                    effect_ctx._effect = summonEffect;
                    _listSummonEffects.Add(effect_ctx);
                }
            }
        }

        // The first beam's spawner is handed to SetTargetForcely before the summon; with no
        // spawners found nothing is passed.
        if(_listSummonEffects.Count > 0) {
            _aiController.SetTargetForcely(_listSummonEffects[0]._spawner);
        }

        float summonRemainingTime = adjustedSummonDelay - adjustedSummonEffectDelay;
        if (summonRemainingTime > 0f) {
            yield return new WaitForSeconds(summonRemainingTime);
        }

        _aiController.SummonMobs();

        AnimationState summonAnimState = GetComponent<Animation>()["attack02"];
        float blendOutTime = 0.25f;
        float remainingTime = Mathf.Max((summonAnimState.length - summonAnimState.time - blendOutTime) / animSpeed, 0f);
        if (remainingTime > 0f) {
            yield return new WaitForSeconds(remainingTime);

            for (int i = 0; i < _listSummonEffects.Count; ++i) {
                XffectComponent chainEffectComponent = _listSummonEffects[i]._effect.GetComponent<XffectComponent>();
                chainEffectComponent.StopSmoothly(blendOutTime / animSpeed);
            }

            yield return new WaitForSeconds(blendOutTime / animSpeed);
        }

        for (int i = 0; i < _listSummonEffects.Count; ++i) {
            Destroy(_listSummonEffects[i]._effect.gameObject, 0f);
        }

        _listSummonEffects.Clear();
    }

    /// <summary>
    /// Each frame, gives every beam's "line" an x scale of 1.25 and a y scale equal to the distance
    /// to its target, then turns it to face the target; a target 4 units away gives scale (1.25,
    /// 4).
    /// </summary>
    private void UpdateSummonEffect() {
        Vector2 scale = 1.25f * Vector2.one;
        Vector3 dir = Vector3.one;
        for (int i = 0; i < _listSummonEffects.Count; ++i) {
            Transform effect = _listSummonEffects[i]._effect;
            dir = _listSummonEffects[i]._target.position - effect.position;

            scale.y = dir.magnitude;
            XffectComponent xeff = effect.GetComponent<XffectComponent>();
            xeff.SetScale(scale, "line");

            effect.rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }

    /// <summary>
    /// Stops both casts and destroys every listed beam; buff effects parented to healed mobs are
    /// not touched.
    /// </summary>
    private void Clear() {
        StopCoroutine("Process_Summon");
        StopCoroutine("Process_Healing");

        for (int i = 0; i < _listSummonEffects.Count; ++i) {
            Destroy(_listSummonEffects[i]._effect.gameObject, 0f);
        }
        _listSummonEffects.Clear();
    }

    /// <summary>
    /// Runs Clear on every frame the AI is in neither the attack state nor the idle-after-attack
    /// state, so beams and cast coroutines end with the cast; with no _aiController nothing is
    /// cleared.
    /// </summary>
    protected override void Update() {
        base.Update();
        if (null != _aiController && _aiController.aiState != TorchMobAIController.AIState.AckEnemy_Attack && _aiController.aiState != TorchMobAIController.AIState.AckEnemy_IdleAfterAttack) {
            Clear();
        }
    }

    /// <summary>
    /// Aiming runs in LateUpdate so it uses positions after this frame's Update movement.
    /// </summary>
    void LateUpdate() {
        UpdateSummonEffect();
    }
}
