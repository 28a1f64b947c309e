/*
 * Spawns a timed sequence of child projectiles around a point fixed at Initialize, either the
 * owner's or the target's position, and passes each child this group's damage settings. Each
 * frame, Update checks every spawn context, fires those whose scaled spawn time has passed, and
 * returns the group to the pool once all have fired. Recycle clears the spawned flags so a pooled
 * group replays from the start.
 */
using UnityEngine;
using System;

public class ProjectileGroupUpdater : ProjectileBase {
    [Serializable]
    public class ProjectileSpawnContext {
        /// <summary>
        /// Seconds after Initialize, divided by the speed modifier; offset and rotation are applied
        /// in the group's frame.
        /// </summary>
        public float _spawnTime;
        public Vector3 _spawnOffset = Vector3.zero;
        public Vector3 _spawnEulerRot = Vector3.zero;
        public Transform _prefab;
        [HideInInspector]
        public bool _spawned;
    }


	public ProjectileSpawnContext[] _spawnContexts;
	public bool						_isBasedOnTargetPos;
	public bool						_followOwnerRot;

	private float					_currTime;
	/// <summary>
	/// Captured once in Initialize, so the spawn origin does not move with the owner afterwards.
	/// </summary>
	private Vector3					_owerPos = Vector3.zero;
	private Quaternion				_ownerRot = Quaternion.identity;

	private bool					_isLocalPCOwner;

	public override void Initialize(	TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target
										, uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr, Transform socket, bool critical
										, bool isChargeAttack, float chargePct, float speedModififer, bool syncWithDamage, bool considerHeight) {
		base.Initialize(damageType, damage, owner, target, skillIndex, comboIndex, attr, socket, critical
						, isChargeAttack, chargePct, speedModififer, syncWithDamage, considerHeight);

		if( _isBasedOnTargetPos && null != target ) {
			_owerPos = target.position;
			_ownerRot = target.rotation;
		} else {
			_owerPos = _Owner.position;
			_ownerRot = _Owner.rotation;
		}

		_isLocalPCOwner = (owner==ObjectManager.Instance.GetLocalPC());

		_currTime = 0.0f;
	}

	void Update () {
		// Losing the owner ends the whole group at once, including spawns not yet fired.
		if( null == _Owner ) {
			EffectFactory.Instance.ReturnObject(gameObject);
			return;
		}

		bool needToDestroy = true;

		int spawnCount = 0;
		float Timing = 0.0f;

		foreach(var eachSpawn in _spawnContexts) {
			// With spawnTime 1.0, speed modifier 2 and timeScale 1, the spawn fires after 0.5 s of
			// the unscaled timer; at timeScale 0 the division gives infinity and nothing fires.
			Timing = eachSpawn._spawnTime / (_speedModifier * Time.timeScale);

			if( _currTime > Timing && false==eachSpawn._spawned ) {

			if( _followOwnerRot ) {
				_ownerRot = _Owner.rotation;
			}

			Transform trans;
			// Pooled groups borrow their children from EffectFactory and replay them; other groups
			// instantiate fresh copies.
			if( EffectFactory.IsForReuse(gameObject) ) {
				trans = EffectFactory.Instance.BorrowObject(eachSpawn._prefab, _owerPos + _ownerRot * eachSpawn._spawnOffset, _ownerRot).transform;
			} else {
				trans = Instantiate(eachSpawn._prefab, _owerPos + _ownerRot * eachSpawn._spawnOffset, _ownerRot) as Transform;
			}
				trans.localRotation *= Quaternion.Euler(eachSpawn._spawnEulerRot);


			ProjectileBase projectileBase = trans.GetComponentInChildren<ProjectileBase>();
			if( null != projectileBase ) {
				RandomGroundTrapUpdater trapUpdater = projectileBase as RandomGroundTrapUpdater;
				if( null != trapUpdater ) {
					// Counts only the spawns made in this frame, starting at 1, so contexts firing
					// on different frames each get 1.
					trapUpdater._spawnDirIndex = spawnCount + 1;
				}
				projectileBase.Initialize (	_damageType, _damage, _Owner, _target, _skillIndex, _comboIndex, _applyAttr, _Socket, _critical
											, _isChargeAttack, _chargePct, _speedModifier, _needToSyncWithDamage, _considerHeight);
			}

			TorchEffectQuality	effectQuality = trans.GetComponent<TorchEffectQuality>();
			if( null!= effectQuality ) {
				effectQuality.DecideQuality(_isLocalPCOwner);
			}

			if( EffectFactory.IsForReuse(gameObject) ) {
				EffectFactory.ReplayRecursively(trans.gameObject);
			}

			eachSpawn._spawned = true;
			++spawnCount;

			}

			if( false==eachSpawn._spawned ) {
				needToDestroy = false;
			}
		}

		// Also true when _spawnContexts is empty, and in the frame the last context fires.
		if( needToDestroy ) {
			EffectFactory.Instance.ReturnObject(gameObject);
		}

		// Divides by timeScale so the timer runs in unscaled time. While timeScale is 0 the timer
		// holds.
		if( Time.timeScale > 0.0f ) {
			_currTime += Time.deltaTime / Time.timeScale;
		}
	}

	public override void Recycle() {
		base.Recycle();

		foreach(var eachSpawn in _spawnContexts) {
			eachSpawn._spawned = false;
		}

		_currTime = 0;
		_ownerRot = Quaternion.identity;
		_isLocalPCOwner = false;
	}

}
