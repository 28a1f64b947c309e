/*
 * Fans out a volley of missiles from one projectile, then removes the projectile. Initialize hands
 * the hit data to the base and starts a coroutine that reads a named iTween path. For each count
 * step and each yaw in _missileDirs, it instantiates the prefab at this transform and gives it the
 * same hit data plus a path scaled by a forward ratio. It waits 0.04 seconds between spawns.
 */
using System.Collections;
using UnityEngine;

public class MissileProjectileSpawner : ProjectileBase
{
	public Transform _missilePrefab;
	
	public string _missilePathName;
	
	public float[] _missileDirs;
	
	public int _missileCountPerDir = 3;
	
	public float _baseDistRatio;
	
	public float _defaultMissilePathLength = 15.7f;
	
	public bool _adjustPathToTarget = true;

	public override void Initialize(TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target, uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr, Transform socket, bool critical, bool isChargeAttack, float chargePct, float speedModifier, bool syncWithDamage, bool considerHeight = false)
	{
		base.Initialize(damageType, damage, owner, target, skillIndex, comboIndex, attr, socket, critical, isChargeAttack, chargePct, speedModifier, syncWithDamage, considerHeight);
		base.StartCoroutine("Process_SpawnMissiles");
	}

	private IEnumerator Process_SpawnMissiles()
	{
		Vector3[] missilePath = iTweenPath.GetPath(_missilePathName);
		
		for (int i = _missileCountPerDir - 1; i >= 0; i--)
		{
			for (int j = 0; j < _missileDirs.Length; j++)
			{
				// Steps run from farthest to nearest: with _baseDistRatio 0 and three per
				// direction, i = 2, 1, 0 give 1, 0.67 and 0.33, capped at 1.
				float ratio = Mathf.Min(_baseDistRatio + (float)(i + 1) / (float)_missileCountPerDir, 1f);
				
				// Adjust forward ratio of the path if there is a target
				if (null != _target && _adjustPathToTarget)
				{
					Vector3 targetDir = _target.position - _Owner.position;
					targetDir.y = 0f;
					// Scales the ratio by the horizontal owner-to-target distance over the default
					// length, so a target 7.85 away halves it; this can push the ratio past 1.
					ratio *= targetDir.magnitude / _defaultMissilePathLength;
				}
				
				Transform missile = GameObject.Instantiate(_missilePrefab, transform.position, transform.rotation) as Transform;
				if (null == missile)
					continue;

				MissileProjectileUpdater missileUpdater = missile.GetComponent<MissileProjectileUpdater>();
				if (null == missileUpdater)
					continue;

				missileUpdater.Initialize(_damageType, _damage, _Owner, _target, _skillIndex, _comboIndex, _applyAttr, null, _critical, _isChargeAttack, _chargePct, _speedModifier, _needToSyncWithDamage);
				missileUpdater.SetMissilePath(missilePath, ratio, _missileDirs[j]);

				yield return new WaitForSeconds(0.04f);
			}
		}
		

		GameObject.Destroy(transform.gameObject);
	}
}
