/*
 * Builds a fan-shaped wall of projectiles in front of the owner. One projectile is spawned 1.5
 * units ahead, then every _perSpawnDelay seconds a new row of three is added straight ahead and 40
 * degrees to each side, each row one step farther out. Each spawned projectile gets this
 * generator's damage settings, and the generator destroys itself after the last row.
 */
using UnityEngine;
using System.Collections;

public class ProjectileWallGenerator : ProjectileBase
{
	public Transform	_singleProjectilePrefab;

	public float		_perSpawnDelay				= 0.3f;
	public float		_perSpawnDist				= 1.2f;
	public int			_perDirSpawnCount			= 10;
	
	void Start()
	{
		StartCoroutine("Process_SpawnWall");
	}


	/// <summary>
	/// Row n sits n × _perSpawnDist from the first spawn point, e.g. row 3 at 3.6 units with the
	/// defaults. This gives 1 + 3 × _perDirSpawnCount projectiles in all.
	/// </summary>
	IEnumerator Process_SpawnWall()
	{
		Quaternion	spawnDir = _Owner.rotation;
		Vector3		spawnPos = _Owner.position + _Owner.rotation * ( 1.5f * Vector3.forward);
		Transform wallComp = Instantiate( _singleProjectilePrefab, spawnPos, spawnDir) as Transform;
		if( null != wallComp)
		{
			wallComp.GetComponent<ProjectileBase>().Initialize( _damageType, _damage, _Owner, _target, _skillIndex,
				_comboIndex, _applyAttr, _Socket, _critical, _isChargeAttack, _chargePct, _speedModifier, _needToSyncWithDamage);
		}

		float[]		spawnEulerAngles = new float[]{0.0f, 40.0f, -40.0f};

		for( int iSpawnCount = 1; iSpawnCount <= _perDirSpawnCount; ++iSpawnCount)
		{
			for( int iDir = 0; iDir < 3; ++iDir)
			{
				Quaternion	subSpawnDir = Quaternion.Euler(0.0f, spawnEulerAngles[iDir], 0.0f) * spawnDir;
				wallComp = Instantiate( _singleProjectilePrefab, spawnPos + subSpawnDir * ( _perSpawnDist * iSpawnCount * Vector3.forward), subSpawnDir)as Transform;
				if( null != wallComp)
				{
					wallComp.GetComponent<ProjectileBase>().Initialize( _damageType, _damage, _Owner, _target, _skillIndex,
					    _comboIndex, _applyAttr, _Socket, _critical, _isChargeAttack, _chargePct, _speedModifier, _needToSyncWithDamage);
				}
			}

			yield return new WaitForSeconds( _perSpawnDelay);
		}

		Destroy( transform.gameObject, 0.0f);
	}
}
