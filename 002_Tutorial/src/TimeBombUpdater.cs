/*
 * A projectile that detonates once at a fixed spot. After _hitDetectTime seconds it damages every
 * character collider inside a sphere around its starting position, spawns a hit effect, and
 * destroys itself when LifeTime ends. Owner, damage and callbacks come from ProjectileBase fields.
 * When _ackGroundCollision is set, LateUpdate keeps the object at its starting height above the
 * ground.
 */
using System.Collections;
using UnityEngine;

public class TimeBombUpdater : ProjectileBase {
    public Transform _hitEffectPrefab;
    public string _hitCamShakeName;
    public float _hitCamShakeDuration;
    public float LifeTime = 2.0f;
    public float _hitRadius = 1.0f;
    public float _hitDetectTime = 2.0f;
    public bool _ackGroundCollision; // Keep game object on the ground height when Ground collision is acknowledged.
    public Vector3 _hitDetectOffect = Vector3.zero;

    private float _initialGroundHeight;
    private bool _startHitDetect = false;

    void Start() {
        if (_isInitialized) {
            //measure ground height
            if (_ackGroundCollision) {
                RaycastHit hitInfo;
                // Casts down from 3 units above over 5 units and records the height above the hit
                // point. If nothing is hit, the offset stays 0.
                if (Physics.Raycast(transform.position + 3f * Vector3.up, Vector3.down, out hitInfo, 5f, TorchCharacterController.bgLayerMask)) {
                    _initialGroundHeight = transform.position.y - hitInfo.point.y;
                }
            }

            StartCoroutine("FireProjectile");
        }
        else {
            // A bomb that was never initialized is destroyed without firing.
            GameObject.Destroy(transform.gameObject);
        }
    }

    IEnumerator FireProjectile() {
        // The start position is captured before the wait, so the blast centre stays where the bomb
        // began even if the object moves.
        Vector3 originalPos = transform.position;
        if (null != _target && _considerHeight) {
            transform.rotation = Quaternion.LookRotation((_target.position + 2.0f * Vector3.up - originalPos).normalized);  // target position is low (below UI caption) so consider height to some extent
        }

        yield return new WaitForSeconds(_hitDetectTime);
        // HandleCollision ignores everything until this flag is set.
        _startHitDetect = true;

        // The offset is rotated by the bomb's facing. For example, offset (0,0,1) with the bomb
        // facing +X puts the centre 1 unit along +X.
        Collider[] cols = Physics.OverlapSphere(originalPos + transform.rotation * _hitDetectOffect, _hitRadius, TorchCharacterController.charLayerMask);
        foreach (Collider hit in cols) {
            HandleCollision(hit);
        }

        if (null != _hitEffectPrefab) {
            GameObject.Instantiate(_hitEffectPrefab, transform.position, transform.rotation);
        }

        // Example: with LifeTime 3 and _hitDetectTime 2 the bomb lingers 1 more second. With both
        // at 2 it is destroyed right after the blast.
        if ( LifeTime - _hitDetectTime > Mathf.Epsilon ) {
            yield return new WaitForSeconds(LifeTime - _hitDetectTime);
        }
        GameObject.Destroy(transform.gameObject);
    }

    /// <summary>
    /// Returns true when ProcessHit_Local reports a hit, so that the caller can clear the critical
    /// flag.
    /// </summary>
    private bool ProcessDamage(TorchCharacterController targetController) {
        // If the owner has no controller no damage is applied, since owner.CalcAttack below
        // needs it.
        TorchCharacterController owner = _Owner.GetComponent<TorchCharacterController>();
        if (null == owner || false == targetController.IsValidAttackTarget(owner, _damageType)) {
            return false;
        }

        //-------------------------------------------------
        // Apply Damage
        float fRealDamage = _chargeDamageMultiplier * owner.CalcAttack((int)_skillIndex, _damage) + 0.5f;
        // Adding 0.5 before truncation rounds non-negative damage to the nearest integer. For
        // example, 14.6 + 0.5 = 15.1 gives 15.
        int iRealDamage = (int)fRealDamage;
        //-------------------------------------------------
        Vector3 forthDir = (targetController.transform.position - ((_pushFromAttackPosToTarget) ? transform.position : _Owner.position));
        forthDir.y = 0;

        Quaternion rot = Quaternion.LookRotation(forthDir);
        float fgetYLotation = rot.eulerAngles.y;

        TorchPCLocalController attackerLocalPC = owner as TorchPCLocalController;
        // Callbacks fire only in single normal mode and only when the local player is the
        // attacker.
        bool pcSingleMode = JDConfig.Instance.IsSingleNormal() && null != attackerLocalPC;
        if(pcSingleMode)
        {
            if(null != _callBack_PreHitTarget)
            {
                _callBack_PreHitTarget(targetController, (int)_skillIndex, (int)_comboIndex);
            }
        }

        bool isHit = targetController.ProcessHit_Local(_Owner, _skillIndex, _comboIndex, 0, _damageType, iRealDamage, _applyAttr, true, _critical, SkillStartPos, fgetYLotation);
        if (isHit) {
            if(null != attackerLocalPC) {
                // Rage, the success callback and camera shake happen only when this hit applies
                // damage.
                if(_applyAttr.doNotApplyDamage == false) {
                    attackerLocalPC.AddRageCount(1);

                    if(pcSingleMode
                        && _callBack_HitSuccess != null
                    )
                    {
                        _callBack_HitSuccess(attackerLocalPC, targetController, (int)_skillIndex, (int)_comboIndex, 0, _critical);
                    }

                    IsometricCameraController cameraContoller = Camera.main.GetComponent<IsometricCameraController>();
                    // Shaking needs a camera controller on the main camera and a positive
                    // duration.
                    if (null != cameraContoller && _hitCamShakeDuration > 0)
                    {
                        if(null != attackerLocalPC ||
                            targetController.transform == ObjectManager.Instance.GetLocalPC())
                        {
                            cameraContoller.AddCamShake_iTweenPath(_hitCamShakeName, _hitCamShakeDuration);
                        }
                    }
                }
            }

            return true;
        }

        return false;
    }

    void HandleCollision(Collider other) {
        // The owner's own collider is skipped. Without an owner, nothing is hit.
        if (null == _Owner || other.gameObject.transform == _Owner) {
            return;
        }

        if (false == _startHitDetect) return;

        // Only colliders on the mob, player or interactive-object layers with a living
        // TorchCharacterController are damaged.
        if (other.gameObject.layer == TorchCharacterController.charMobLayer ||
            other.gameObject.layer == TorchCharacterController.charPCLayer ||
            other.gameObject.layer == TorchCharacterController.charInteractiveObjLayer) {
            TorchCharacterController controller = other.transform.GetComponent<TorchCharacterController>();
            if (null != controller && controller.GetCharState() != TorchCharacterController.eCharState.e_Dead) {
                if (false == ProcessDamage(controller)) {
                    return;
                }
                // Clearing the flag after the first successful hit means only that target can
                // receive a critical.
                _critical = false;
            }
        }
    }

    protected override void LateUpdate() {
        base.LateUpdate();

        // update Y position
        if (_ackGroundCollision) {
            RaycastHit hitInfo;
            // Example: with a starting offset of 0.5 and ground found at 1.2, y becomes 1.7. If
            // the ray misses, y is left unchanged.
            if (Physics.Raycast(transform.position + 3f * Vector3.up, Vector3.down, out hitInfo, 5f, TorchCharacterController.bgLayerMask)) {
                Vector3 pos = transform.position;
                pos.y = hitInfo.point.y + _initialGroundHeight;
                transform.position = pos;
            }
        }
    }
}
