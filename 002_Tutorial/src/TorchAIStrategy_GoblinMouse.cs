/*
 * On death, brings out a second mob of another race: a preallocated object found by id, or a newly
 * spawned _spawnMobRace mob. It is placed here at zero scale and marked as warping while this
 * mob's mesh dissolves. At kill end it is scaled to 1.2, moved to _initialPos, released from
 * warping and set on the floor, falling back to this mob's position if that fails. Both steps are
 * skipped while waiting for ring-out, and kill start also when IsCrack is true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using obritia.Common;

public class TorchAIStrategy_GoblinMouse : TorchAIStrategy
{

	public	TorchRaceContext.eRaceID	_spawnMobRace;
	public	Transform					_meshToDissolve;
	public	float						_dissolveDelay;
	public	float						_dissolveDuration;
	public	Transform					_initialPos;

	private		Transform				_spawnedMob;

	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
	{
		if (_aiController._isWaitForRingOut)
		{
			return;
		}
		if (JDConfig.Instance.IsCrack())
		{
			return;
		}
		
		bool bInitContext = true;
		if (_aiController.aiContext.killSpawnObjectId != 0)
		{
			_spawnedMob = ObjectManager.Instance.FindObject(_aiController.aiContext.killSpawnObjectId);	// Preallocated mob

			// A preallocated mob that cannot be found ends kill start with no dissolve.
			if (null == _spawnedMob)
				return;

			_spawnedMob.transform.position = transform.position;
			_spawnedMob.transform.rotation = transform.rotation;
			_spawnedMob.gameObject.SetActive(true);

			bInitContext = false;
		}
		else
		{
			_spawnedMob = ObjectManager.Instance.SpawnObject((uint)_spawnMobRace,
															transform.position, transform.rotation, 
		                                                    2,
		                                                    _aiController.aiContext._currEnchantType);
		}

		if (null != _spawnedMob)
		{
			TorchMobAIController	mobController = _spawnedMob.GetComponent<TorchMobAIController>();
			if (null != mobController)
			{
				// Only a newly spawned mob takes this mob's level; a preallocated one keeps its
				// own.
				if (bInitContext)
				{
					// IF NOT preallocated object...
					mobController.Level = _aiController.Level;
				}

				// steering harmless
				mobController.aiContext._isWarping = true;
			}
		}

		// dissolve goblin mouse
		_spawnedMob.localScale = Vector3.zero;

		StartCoroutine("Process_DissolveMouseMesh");
	}

	IEnumerator Process_DissolveMouseMesh()
	{
		if (_dissolveDelay > 0.0f)
			yield return new WaitForSeconds(_dissolveDelay);

		// Texture and colour are copied before the material swap so the dissolve material keeps
		// the same look.
		Texture		mainTex = _meshToDissolve.GetComponent<Renderer>().material.mainTexture;
		Color		mainColor = _meshToDissolve.GetComponent<Renderer>().material.GetColor("_Color");

		_meshToDissolve.GetComponent<Renderer>().material = TorchGlobalPrefabs.Instance._deathDissolveMat;
		_meshToDissolve.GetComponent<Renderer>().material.mainTexture = mainTex;
		_meshToDissolve.GetComponent<Renderer>().material.SetColor("_Color", mainColor);

		float	accumTime = 0.0f;
		while (accumTime < _dissolveDuration)
		{
			// _SliceAmount climbs from 0 toward 1 over _dissolveDuration.
			_meshToDissolve.GetComponent<Renderer>().material.SetFloat("_SliceAmount", accumTime / _dissolveDuration);
			yield return null;
			
			accumTime += Time.deltaTime;
		}
	}	

	public override void NotifyKillEnd()
	{
		if (_aiController._isWaitForRingOut || null == _spawnedMob)
		{
			return;
		}
		// show spawned mob
		_spawnedMob.localScale = 1.2f * Vector3.one;

		_spawnedMob.position = _initialPos.position;
		_spawnedMob.rotation = transform.rotation;

		TorchMobAIController	mobController = _spawnedMob.GetComponent<TorchMobAIController>();
		if (null != mobController)
		{
			mobController.aiContext._isWarping = false;
			if (!mobController.SetOnFloor())
				_spawnedMob.position = transform.position;
		}
	}
}
