/*
 * Drops a projectile from above its spawn point onto that point and resolves a ground hit on
 * landing. Awake records the spawn position as the target, raises the object, and eases it down,
 * so OnPosEasingDone runs once the motion finishes. That callback swaps the falling mesh for the
 * ground effect, damages valid living characters within _hitDetectRadii, and then plays the
 * optional shake, sound and radial blur.
 */
using UnityEngine;

public class FallingParticleCollisionHandler : ProjectileBase {
    public float    _lifeTime           = 1.0f;
    public float    _initalFallingHeight = 7.0f;
    public float    _fallingDuration    = 0.3f;
    public Vector3  _fallingDir         = -1 * Vector3.up;

    public Transform _fallingProjectileMesh;
    public Transform _groundHitEffect;
    public float     _hitDetectRadii    = 1.0f;

    public string   _hitCamShakeName;
    public float    _hitCamShakeDuration    = -1.0f;

    public AudioClip    _hitSound;

    public TorchCharacterController.RadialBlurEvent _hitBlurEvent;

    public bool         _tryHitDetect = true;

    protected Vector3                       _targetPos  = Vector3.zero;

	void Awake() {
        // The spawn position is where the projectile lands.
        _targetPos = transform.position;
        transform.rotation = Quaternion.LookRotation(_fallingDir);
        // With the default direction of -up and a height of 7, the object starts 7 units above the
        // target.
        transform.position -= _initalFallingHeight * _fallingDir;

        if(null != _groundHitEffect) {
            _groundHitEffect.gameObject.SetActive(false);
        }

        transform.rotation = Quaternion.identity;

        AnimatePosition.Do(transform.gameObject, EZAnimation.ANIM_MODE.To, _targetPos,
                            new EZAnimation.Interpolator(EZAnimation.quadraticIn), _fallingDuration, 0.0f, null, OnPosEasingDone);

        // Destruction is scheduled independently of the easing, so _lifeTime should exceed
        // _fallingDuration for the landing callback to run.
        Destroy(transform.gameObject, _lifeTime);
    }

    protected void OnPosEasingDone(EZAnimation anim) {
        if(null != _groundHitEffect) {
            _groundHitEffect.gameObject.SetActiveRecursively(true);
            _groundHitEffect.position = _targetPos;
        }
        if(null != _fallingProjectileMesh) {
            _fallingProjectileMesh.gameObject.SetActiveRecursively(false);
        }

        // 몬스터 충돌 체크 적용.
        if(_tryHitDetect) {
            // Only colliders on the character layer within the radius around the landing point are
            // considered.
            Collider[] list = Physics.OverlapSphere(_targetPos, _hitDetectRadii, TorchCharacterController.charLayerMask);
            foreach( Collider c in list ) {
                TorchCharacterController tcc = c.transform.GetComponent<TorchCharacterController>();
                if( null != tcc && TorchCharacterController.eCharState.e_Dead != tcc.GetCharState() ) {
                    int attackValue = _damage;
                    TorchCharacterController ownerTcc = _Owner.GetComponent<TorchCharacterController>();
                    // skip if not valid target.
                    if(false == tcc.IsValidAttackTarget(ownerTcc, _damageType)) { continue; }

                    TorchPCLocalController ctrl = ownerTcc as TorchPCLocalController;
                    if( null != ctrl ) {
                        // A local player's damage is recalculated from the skill index. Other
                        // owners deal the raw _damage.
                        attackValue = ctrl.CalcAttack((int)_skillIndex, _damage);
                    }

                    // calculate push dir. back from attack pos.
                    float yRotation = _skillStartRotY;
                    if(_pushFromAttackPosToTarget) {
                        Vector3 dir = c.transform.position - _targetPos;
                        dir.y = 0.0f;
                        Quaternion rot = Quaternion.LookRotation(dir);
                        yRotation = rot.eulerAngles.y;
                    }

                    // The hit callbacks only fire in the config's single-normal mode and when the
                    // owner is the local player.
                    bool  isCollect = JDConfig.Instance.IsSingleNormal() && null != ctrl;
                    if(isCollect && null != _callBack_PreHitTarget) {
                        _callBack_PreHitTarget(tcc, (int)_skillIndex, (int)_comboIndex);
                    }
                    if(tcc.ProcessHit_Local( _Owner, _skillIndex, _comboIndex, 0, _damageType, attackValue, _applyAttr, true, _critical, _skillStartPos, yRotation)) {
                        // Each successful hit that applies damage adds one rage count to the local
                        // player.
                        if(null != ctrl && !_applyAttr.doNotApplyDamage) { ctrl.AddRageCount(1); }

                        if(isCollect && null != _callBack_HitSuccess) {
                            _callBack_HitSuccess( ctrl, tcc, (int)_skillIndex, (int)_comboIndex, 0, _critical);
                        }
                    }

                    // The critical flag is cleared after the first valid target, so at most one
                    // target receives the critical hit.
                    _critical = false;
                }
            }
        }

        IsometricCameraController camCtrl = Camera.main.GetComponent<IsometricCameraController>();
        // The default duration of -1 disables the camera shake.
        if(null != camCtrl && _hitCamShakeDuration > 0f ) {
            camCtrl.AddCamShake_iTweenPath(_hitCamShakeName, _hitCamShakeDuration, 0.0f);
        }
        
        if(null != _hitSound) {
            // The pitch is randomised by ±2% so repeated hits sound slightly different.
            AudioManager.Instance.Play3DSound(_hitSound, transform.position, 1.0f, Random.Range(0.98f, 1.02f));
        }

        // The blur only plays when the projectile belongs to the local player.
        if(_hitBlurEvent.duration > 0.01f && _Owner == ObjectManager.Instance.GetLocalPC()) {
            MobileRadialBlur effect = Camera.main.GetComponent<MobileRadialBlur>();
            if(null != effect) {
                effect.StartRadialBlur(_hitBlurEvent.duration, transform, _hitBlurEvent.centerOffset,
                    _hitBlurEvent.sampleDist, _hitBlurEvent.sampleStrength);
            }
        }
    }
}
