/*
 * Fires a timed burst of projectiles from one skill object. Start caches the main camera's radial
 * blur and starts the FireProjectile coroutine. The coroutine advances a clock scaled by
 * _speedModifier and fires at most one due ShotContext per frame. Each shot may spawn a muzzle
 * effect, creates a projectile offset by the matching spawnDirs entry, passes it the damage data
 * stored by Initialize, plays a sound and may start a blur for the local player. The object
 * destroys itself when the clock reaches _lifeTime, and LateUpdate stops the coroutine and
 * destroys it 0.5 s later once the owner leaves its attack state.
 */
using UnityEngine;
using System.Collections;

public class RapidShotSkillUpdater : ProjectileBase
{
    [System.Serializable]
    public class ShotContext
    {
        public float _fireTime;
        public float _radialBlurDuration;
        public AudioClip _fireSound;

        [HideInInspector]
        public bool _isFired = false;
    }

    /// <summary>
    /// Entry i also takes spawnDirs[i] as its spawn offset, so array order ties each shot to a
    /// direction.
    /// </summary>
    public ShotContext[] _shotContexts = null;

    public Transform _projectilePrefab = null;
    public Transform _projectileFirePrefab = null;

    public float _lifeTime = 1.0f;
    public float _speed = 1.0f;

    /// <summary>
    /// Unit offsets in the object's local frame, scaled by 0.15 at spawn: the first shot starts at
    /// the center, the next ones left, right, below and above it.
    /// </summary>
    private Vector3[] spawnDirs = new Vector3[] { Vector3.zero, Vector3.left, Vector3.right, Vector3.down, Vector3.up };

    private MobileRadialBlur _radialBlur = null;
    private TorchCharacterController _ownerController = null;

    private void Start()
    {
        _radialBlur = Camera.main.GetComponent<MobileRadialBlur>();

        // Started by name so that LateUpdate can stop it with StopCoroutine("FireProjectile").
        StartCoroutine("FireProjectile");
    }

    public override void Initialize(TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target, uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr, Transform socket, bool critical, bool isChargeAttack, float chargePct, float speedModifier, bool syncWithDamage, bool considerHeight = false)
    {
        base.Initialize(damageType, damage, owner, target, skillIndex, comboIndex, attr, socket, critical, isChargeAttack, chargePct, speedModifier, syncWithDamage, considerHeight);

        // With a null owner, _ownerController stays null and LateUpdate never ends the skill
        // early.
        if (null != owner)
        {
            _ownerController = owner.GetComponent<TorchCharacterController>();
        }
    }

    IEnumerator FireProjectile()
    {
        float accumTime = 0.0f;

        // Quality is read once, so a change during the burst is not seen.
        bool isHighQuality = TorchQualitySetting.Instance.IsHighQuality();

        while (accumTime < _lifeTime)
        {
            // The yield comes first. With _speedModifier 2 and deltaTime 0.02 the clock gains 0.04
            // per frame, so a shot with _fireTime 0.1 fires on the third frame.
            yield return null;

            accumTime += _speedModifier * Time.deltaTime;

            for (int i = 0; i < _shotContexts.Length; ++i)
            {
                ShotContext ctx = _shotContexts[i];

                // _isFired keeps a context from firing twice.
                if (accumTime >= ctx._fireTime && !ctx._isFired)
                {
                    if (isHighQuality)
                    {
                        Transform triggerEffect = Object.Instantiate(_projectileFirePrefab, _ownerController._leftWeaponSocket.position, transform.rotation) as Transform;
                    }

                    // Offset example: at i = 1 the projectile starts 0.15 units along the object's
                    // rotated left.
                    Transform proj = Object.Instantiate(_projectilePrefab, transform.position + transform.rotation * (0.15f * spawnDirs[i]), transform.rotation) as Transform;

                    if (null != proj)
                    {
                        proj.GetComponent<ProjectileUpdater>().Initialize(
                            _damageType, _damage, _Owner, _target, _skillIndex, _comboIndex, _applyAttr, _Socket,
                            _critical, _isChargeAttack, _chargePct, _speedModifier, false, false
                            );
                    }

                    if (null != ctx._fireSound)
                    {
                        AudioManager.Instance.Play3DSound(ctx._fireSound, transform.position, 1.0f, Random.Range(0.98f, 1.02f), -1.0f, -1.0f);
                    }

                    // The blur plays only on high quality, for durations above 0.01, and only when
                    // the owner is the local player.
                    if (isHighQuality && ctx._radialBlurDuration > 0.01f && _Owner == ObjectManager.Instance.GetLocalPC())
                    {
                        _radialBlur.StartRadialBlur(ctx._radialBlurDuration, transform, Vector3.zero, 4.0f, 0.1f);
                    }

                    ctx._isFired = true;

                    // Only one shot per frame; a second context due in the same frame fires on the
                    // next one.
                    break;
                }
            }
        }

        // Contexts whose _fireTime is at or beyond _lifeTime never fire.
        Destroy(transform.gameObject, 0.0f);
    }

    protected override void LateUpdate()
    {
        // Owner가 공격 상태를 벗어 났으면 파괴
        if (null != _ownerController && !_ownerController.IsAttackState())
        {
            StopCoroutine("FireProjectile");

            Destroy(transform.gameObject, 0.5f);
        }
    }
}
