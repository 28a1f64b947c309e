/*
 * Runs a charged-attack effect in two phases, driven by the owner's charge state. Start schedules
 * self-destruction, deactivates every ProjectileUpdater under the sub-effects, takes the owner
 * from the first one found, and starts the spawn coroutine. That coroutine activates each
 * context's effects after its delay while charging continues. When LateUpdate sees the charge end,
 * it records the charge ratio and starts the fire and camera-shake coroutines. The shared
 * per-context flags chain the phases: only spawned contexts fire, and only fired ones shake.
 */
using UnityEngine;
using System.Collections;

public class ChargeAnimBasedProjectileController : MonoBehaviour {
    /// <summary>
    /// Per-group timing and animation settings. The hidden flags record which phase each group has
    /// reached.
    /// </summary>
    [System.Serializable]
    public class ChargeAnimBaseContext {
        public Transform[]  _subAnimEffects;
        public float  _spawnDelay;
        public AnimationClip _spawnAnim;
        [HideInInspector]
        public bool         _spawned       = false;
        public float        _fireDelay;
        public AnimationClip _fireAnim;
        [HideInInspector]
        public bool         _fired          = false;
        public string       _fireCamShakeName;
        public float        _fireCamShakeDelay;
        public float        _fireCamShakeDuration;
        [HideInInspector]
        public bool         _camShaked      = false;
    }
    public float            _lifeTime       = 1.0f;
    public ChargeAnimBaseContext[]  _subEffectContexts;
    protected bool          _isChargeFired  = false;
    /// <summary>
    /// This stays 0 unless the owner is a TorchPCLocalController when the charge ends. It is passed
    /// to each projectile on fire.
    /// </summary>
    protected float         _finalChargeRatio = 0.0f;

    protected IsometricCameraController _camController;
    TorchCharacterController _ownerController;
 
    void Start() {
        // The object is destroyed after _lifeTime no matter which phase the coroutines have
        // reached.
        Destroy(transform.gameObject, _lifeTime);

        Transform _onwerTransform = null;
        for( int i = 0; i < _subEffectContexts.Length; ++i ) {
            for( int j = 0; j < _subEffectContexts[i]._subAnimEffects.Length; ++j ) {
                ProjectileUpdater[] projectiles = _subEffectContexts[i]._subAnimEffects[j].GetComponentsInChildren<ProjectileUpdater>();
                foreach( ProjectileUpdater projectile in projectiles ) {
                    // The owner is read from the first projectile found. If there are no
                    // projectiles, _ownerController stays null, spawning stops on its first check,
                    // and LateUpdate does nothing.
                    if(null == _onwerTransform) {
                        _onwerTransform = projectile.GetOwner();
                    }
                    // prepare.
                    projectile.gameObject.SetActiveRecursively(false);
                }
            }
        }

        _camController = Camera.main.GetComponent<IsometricCameraController>();
        if(null != _onwerTransform) {
            _ownerController = _onwerTransform.GetComponent<TorchCharacterController>();
        }
        StartCoroutine("Process_SpawnSubEffects");
    }

    /// <summary>
    /// Passing false disables the projectiles and faders and clears the particles. Passing true
    /// also applies the charge ratio and replays the particles.
    /// </summary>
    void SetActiveProjectile(Transform subEffect, bool active) {
        ProjectileUpdater[] projectiles = subEffect.GetComponentsInChildren<ProjectileUpdater>();
        foreach( ProjectileUpdater projectile in projectiles ) {
            projectile.enabled = active;
            if(active) { projectile.UpdateChargeDamageRatio(_finalChargeRatio); }
        }

        ParticleAlphaFader[] particleAlphaFaders = subEffect.GetComponentsInChildren<ParticleAlphaFader>();
        foreach( ParticleAlphaFader particleFader in particleAlphaFaders ) {
            particleFader.enabled = active;
        }

        ParticleSystem[] particles = subEffect.GetComponentsInChildren<ParticleSystem>();
        foreach( ParticleSystem particle in particles ) {
            particle.Clear(true);
            if(active) { particle.Play(true); }
        }
    }

    /// <summary>
    /// Nothing ends this loop from inside while contexts exist. It runs until the object is
    /// destroyed, and each context shakes once, after it fired and its shake delay has passed.
    /// </summary>
    IEnumerator Process_ChargeFireCamShake() {
        float accumTime = 0.0f;
        while (_subEffectContexts.Length > 0) {
            for( int i = 0; i < _subEffectContexts.Length; ++i ) {
                if(false == _subEffectContexts[i]._camShaked &&
                    true == _subEffectContexts[i]._fired && accumTime >= _subEffectContexts[i]._fireCamShakeDelay) {
                    _camController.AddCamShake_iTweenPath(_subEffectContexts[i]._fireCamShakeName,
                        _subEffectContexts[i]._fireCamShakeDuration, 0.0f);
                    _subEffectContexts[i]._camShaked = true;
                }
            }
            yield return null;
            accumTime += Time.deltaTime;
        }
    }
    
    IEnumerator Process_SpawnSubEffects() {
        float accumTime = 0.0f;
        while( _subEffectContexts.Length > 0 ) {
            // it's for handle exception.
            if(null == _ownerController || 
               false == _ownerController.IsAttackState() || 
               TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing != _ownerController.GetCurrChargeSkillType()) {
                // something wrong. stop spawning.
                yield break;
            }

            bool  isRemained = false;
            for( int i = 0; i < _subEffectContexts.Length; ++i ) {
                // spawn effects by delay.
                if(accumTime >= _subEffectContexts[i]._spawnDelay && false == _subEffectContexts[i]._spawned) {
                    _subEffectContexts[i]._spawned = true;
                    for( int j = 0; j < _subEffectContexts[i]._subAnimEffects.Length; ++j ) {
                        Transform subEffect = _subEffectContexts[i]._subAnimEffects[j];
                        subEffect.gameObject.SetActiveRecursively(true);
                    
                        subEffect.GetComponent<Animation>().Play(_subEffectContexts[i]._spawnAnim.name);

                        // The effect becomes visible with its spawn animation, but its projectiles
                        // stay inert until fire.
                        SetActiveProjectile(subEffect, false);
                    }
                }
                if(false == _subEffectContexts[i]._spawned) {
                    isRemained = true;
                }
            }
            // it's end charge spawning.
            if(false == isRemained) {
                yield break;
            }
            yield return null;
            accumTime += Time.deltaTime;
        }
    }

    IEnumerator Process_ChargeFireSubEffects() {
        float accumTime = 0.0f;
        while( _subEffectContexts.Length > 0 ) {
            bool  isRemained = false;
            for( int i = 0; i < _subEffectContexts.Length; ++i ) {
                // fire effects by delay.
                if(accumTime >= _subEffectContexts[i]._fireDelay && 
                    false == _subEffectContexts[i]._fired && _subEffectContexts[i]._spawned) {
                    _subEffectContexts[i]._fired = true;
                    for( int j = 0; j < _subEffectContexts[i]._subAnimEffects.Length; ++j ) {
                        Transform subEffect = _subEffectContexts[i]._subAnimEffects[j];
                        // The spawn animation is stopped before the fire clip plays on the same
                        // Animation component.
                        subEffect.GetComponent<Animation>().Stop();
                        subEffect.GetComponent<Animation>().Play(_subEffectContexts[i]._fireAnim.name);
                    
                        SetActiveProjectile(subEffect, true);
                    }
                }
                if(false == _subEffectContexts[i]._fired) {
                    isRemained = true;
                }
            }
            // it's end charge fire.
            if(false == isRemained) {
                yield break;
            }
            yield return null;
            accumTime += Time.deltaTime;
        }
    }

    void LateUpdate() {
        if(null != _ownerController) {
            // This is polled every frame. e_Charge_End triggers firing, and e_None cancels the
            // effect.
            TorchPCSkillMgr.ChargeSkillType  _chargeSkillType = _ownerController.GetCurrChargeSkillType();  
            if(TorchPCSkillMgr.ChargeSkillType.e_Charge_End == _chargeSkillType) {
                if(false == _isChargeFired) {
                    TorchPCLocalController ctrl = _ownerController as TorchPCLocalController;
                    if(null != ctrl) {
                        _finalChargeRatio = ctrl.GetCurrChargeRatio();
                    }

                    StartCoroutine( "Process_ChargeFireSubEffects" );
                    StartCoroutine( "Process_ChargeFireCamShake" );

                    // The flag keeps the fire coroutines from being restarted on later frames that
                    // still report e_Charge_End.
                    _isChargeFired = true;  // just one time.
                }
            }
            else if(TorchPCSkillMgr.ChargeSkillType.e_None == _chargeSkillType) {
                // destroy effect at once.
                Destroy(transform.gameObject, 0.0f);

                // The owner's weapons are shown again when the effect is cancelled.
                _ownerController.ShowWeapons(true);
            }
        }
    }
}
