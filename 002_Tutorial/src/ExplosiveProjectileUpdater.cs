/*
 * Drives a projectile that either turns toward its target or follows its own animation, and blows
 * up by spawning _explosionPrefab, whose SelfExplosionHandler, if present, gets the owner,
 * _applyAttr, damage type and damage. Start picks the path: a spawn animation followed by
 * ChaseTarget, ChaseTarget directly, or, for the animation types, setting the clip speed to
 * _animSpeed and scheduling removal when the clip ends. LateUpdate applies root motion and steers
 * chasing projectiles. HandleCollision, hooked up in Initialize, explodes on a valid live
 * character or, for the ground type, on the background layer. _isSpawnAnimPlaying and
 * _isExplosionFired stop contacts from counting during the spawn animation or after the blast.
 */
using UnityEngine;
using System.Collections;

public class ExplosiveProjectileUpdater : ProjectileBase
{
    [System.Serializable]
    public enum ProjectileType
    {
        Type_ChaseTarget = 0,
        Type_MoveWithAnim = 1,
        Type_MoveWithAnim_AckGroundCollision = 2,
    }

    public ProjectileType _projType = ProjectileType.Type_ChaseTarget;

	public float _animSpeed = 1.0f;
	public float _lifeTime = 2f;

	public float _speed = 5f;
	public float _rotationSpeed = 200f;

	public AnimationClip _spawnAnim;
	public AnimationClip _moveAnim;

	public Transform _explosionPrefab;
    public Transform _customExplosionObj = null;

    public string _hitCamShakeName = null;
    public float _hitCamShakeDuration = -1.0f;
    private IsometricCameraController _camController;

	private TriggerDetector _triggerDetector;

	private bool _isSpawnAnimPlaying = false;
	private bool _isExplosionFired = false;



	// Use this for initialization
	void Start () 
	{
		_camController = Camera.main.transform.GetComponent<IsometricCameraController>();

		if(null != _spawnAnim) 
		{
			StartCoroutine("PlaySpawnAnim");
		} 
		else 
		{
            if (_projType == ProjectileType.Type_ChaseTarget)
            {
                StartCoroutine("ChaseTarget");
            }
            else
            {
                GetComponent<Animation>()[GetComponent<Animation>().clip.name].speed = _animSpeed;
                // The clip runs length / _animSpeed seconds, so a 2 s clip at speed 2 is removed
                // after 1.1 s. This path has no timed explosion, so only a collision makes it blow
                // up.
                Destroy(gameObject, GetComponent<Animation>()[GetComponent<Animation>().clip.name].length / _animSpeed + 0.1f);
            }
			
		}
	}
	
	// spawn anim
	IEnumerator PlaySpawnAnim()
	{
		_isSpawnAnimPlaying = true;
		GetComponent<Animation>().CrossFade(_spawnAnim.name, 0.1f);
		// Waiting 0.1 s less than the clip lets the move animation's 0.1 s cross-fade begin before
		// the spawn clip ends.
		yield return new WaitForSeconds(_spawnAnim.length - 0.1f);
		_isSpawnAnimPlaying = false;
		StartCoroutine("ChaseTarget");
	}

	// play move anim, create explosion when lifetime ends
	IEnumerator ChaseTarget()
	{
		// Only time ends the chase: the loop below waits _lifeTime seconds, and any movement is
		// applied in LateUpdate.
		float moveDuration = _lifeTime;
		float accumTime = 0.0f;

		Vector3 originalPos = transform.position;
		Vector3 targetPos = originalPos + _speed * moveDuration * transform.forward;
		Vector3 currPos = originalPos;

		GetComponent<Animation>()[_moveAnim.name].wrapMode = WrapMode.Loop;
		GetComponent<Animation>().CrossFade(_moveAnim.name, 0.1f, PlayMode.StopAll);
		
		// wait until timeout
		while(accumTime < moveDuration)
		{
			// Yielding before adding the frame time makes the wait last at least one frame, even
			// when _lifeTime is 0.
			yield return null;

			accumTime += Time.deltaTime;
		}

		// Explodes when the lifetime ends even if nothing was hit. The owner's attack is used
		// when the owner still has a TorchCharacterController.
		CreateExplosion(null != _Owner ? _Owner.GetComponent<TorchCharacterController>() : null, false);
	}

    #region [1.3.4 ground collision 추가] 2015-05-20 chasing target and hits target vs moving path and collides wall,ground
    public override void Initialize(TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target,
        uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr, Transform socket, bool critical, bool isChargeAttack, 
        float chargePct, float speedModifier, bool syncWithDamage, bool considerHeight = false)
    {
        base.Initialize(damageType, damage, owner, target, skillIndex, comboIndex, attr, socket, critical, isChargeAttack, chargePct, speedModifier, syncWithDamage, considerHeight);

        _triggerDetector = transform.GetComponentInChildren<TriggerDetector>();

        if (null == _triggerDetector)
        {
            DebugConsole.LogWarning("can`t detect projectile collision. attach TriggerDetector script in one of children");
            return;
        }

        _triggerDetector.EvtCollisionTrigger -= HandleCollision;
        _triggerDetector.EvtCollisionTrigger += HandleCollision;
    }

    protected override void LateUpdate()
    {
        if (null != _rootMotionComputer)
        {
            _rootMotionComputer.ComputeRootMotion();
            transform.Translate(_rootMotionComputer.deltaPosition, Space.World);
        }

        // rotate to target
        if (_projType == ProjectileType.Type_ChaseTarget && !_isSpawnAnimPlaying && null != _target)
        {
            Vector3 lookDir = _target.transform.position - transform.position;
            // Flattening the direction keeps the turn about the vertical axis. At _rotationSpeed
            // 200 and a 0.02 s frame, the heading changes by at most 4 degrees.
            lookDir.y = 0;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(lookDir), _rotationSpeed * Time.deltaTime);
        }
    }
    #endregion

	private void CreateExplosion(TorchCharacterController ownerController, bool ackGroundCollision)
	{
		// Set first so that HandleCollision ignores every later contact.
		_isExplosionFired = true;

        Transform explosionObj = null != _customExplosionObj ? _customExplosionObj : transform;

        Transform expObj = Instantiate(_explosionPrefab, explosionObj.position, explosionObj.rotation) as Transform;

        if (null != expObj)
        {
            SelfExplosionHandler expHandler = expObj.GetComponent<SelfExplosionHandler>();
            if (null != expHandler)
            {
                // Damage is worked out here from the owner's attack for this skill when available,
                // so the explosion handler receives the final value.
                expHandler.Initialize(_Owner, _applyAttr, _damageType, null != ownerController ? ownerController.CalcAttack((int)_skillIndex, _damage) : _damage);
            }

            if (ackGroundCollision)
            {
                RaycastHit hit;
                // The ray starts 8 units above the explosion and reaches 16 units down, so ground
                // within 8 units above or below becomes the new spawn point. With no hit, the
                // position stays as it was.
                if (Physics.Raycast(expObj.position + 8 * Vector3.up, Vector3.down, out hit, 16.0f, TorchCharacterController.bgLayerMask))
                {
                    expObj.position = hit.point;
                }
            }
        }
       
        Destroy(transform.gameObject, 0.0f);
	}

	

	void HandleCollision(Collider other)
	{
		// Without an owner nothing explodes on contact, and the owner's own collider never counts
		// as a hit.
		if(null == _Owner || other.gameObject.transform == _Owner)
			return;

		if(_isExplosionFired || _isSpawnAnimPlaying)
			return;

		TorchCharacterController ownerController = _Owner.GetComponent<TorchCharacterController>();

        // 2015-05-20 sof3 event motion, moving path and collides wall,ground

        if (_projType == ProjectileType.Type_MoveWithAnim_AckGroundCollision)
        {
            // The ground type reacts only to the background layer, so characters pass through it.
            if (other.gameObject.layer == TorchCharacterController.bgLayer)
            {
                CreateExplosion(ownerController, true);
                Destroy(gameObject, 0f);
                return;
            }
        }
        else
        {
            // The other types react only to mobs, player characters and interactive objects.
            if ((other.gameObject.layer != TorchCharacterController.charMobLayer
                    && other.gameObject.layer != TorchCharacterController.charPCLayer
                    && other.gameObject.layer != TorchCharacterController.charInteractiveObjLayer))
            {
                return;
            }

            TorchCharacterController otherController = other.transform.GetComponent<TorchCharacterController>();
            if (null != otherController)
            {
                if (otherController.GetCharState() == TorchCharacterController.eCharState.e_Dead)
                {
                    // ignore
                }
                else
                {
                    // With no owner controller the target check is skipped, and any live character
                    // sets off the blast.
                    if (null != ownerController && !otherController.IsValidAttackTarget(ownerController, _damageType))
                    {
                        return;
                    }

                    CreateExplosion(ownerController, false);
                }
            }
        }
	}
}
