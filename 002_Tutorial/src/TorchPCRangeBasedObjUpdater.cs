/*
 * Shows or hides tagged background effect objects by horizontal distance to this object.
 * StartRangeUpdate collects the objects and forces their lights, and the "bg_lightdeco" lights, to
 * vertex lighting. It then runs one coroutine that rechecks the distances periodically. Loading
 * the "DA2_char" level stops that coroutine and forgets the objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TorchPCRangeBasedObjUpdater : MonoBehaviour
{
	public float _updateBgParticlePeriod = 2f;
	/// <summary>
	/// This is a squared distance, so 1000 is about 31.6 units.
	/// </summary>
	public float _updateBgParticleRangeSqr = 1000f;
	
	private ArrayList _listBackGroundParticles = new ArrayList();
	
	void Start()
	{
	}

	void OnLevelWasLoaded(int level)
	{
		if ( Application.loadedLevelName == "DA2_char" )
		{
			StopCoroutine("Process_UpdateBgParticles");
			_listBackGroundParticles.Clear();
		}
	}
	
	public void StartRangeUpdate()
	{
		// Objects hidden by the last scan are reactivated before forgetting them, so none stay
		// disabled after a rescan.
		foreach ( GameObject particle in _listBackGroundParticles )
		{
			if ( null != particle )
			{
				particle.SetActive(true);
			}
		}
		_listBackGroundParticles.Clear();
		MakeBgLightAsForceVertex();
		RangeUpdateBgParticles();
	}
	
	void MakeBgLightAsForceVertex()
	{
		GameObject[] listAllBgDecoLights = GameObject.FindGameObjectsWithTag("bg_lightdeco");
	
		for ( int i=0 ; i<listAllBgDecoLights.Length ; i++ )
		{
			Light bgDecoLight = listAllBgDecoLights[i].GetComponent<Light>();
			if ( null != bgDecoLight )
			{
				bgDecoLight.renderMode = LightRenderMode.ForceVertex;
			}
		}
	}

	void RangeUpdateBgParticles()
	{
		GameObject[] listAllBgParticles = GameObject.FindGameObjectsWithTag("BgEffects");
		
		for ( int i=0 ; i<listAllBgParticles.Length ; i++ )
		{
			Light[] listBgLights = listAllBgParticles[i].GetComponentsInChildren<Light>();
			
			foreach ( Light bgLight in listBgLights )
			{
				bgLight.renderMode = LightRenderMode.ForceVertex;
			}
			
			_listBackGroundParticles.Add(listAllBgParticles[i]);
		}
		
		// Stopping before starting keeps a single update coroutine running.
		StopCoroutine("Process_UpdateBgParticles");
		StartCoroutine("Process_UpdateBgParticles");
	}
	
	IEnumerator Process_UpdateBgParticles()
	{
		float accumTime = 0f;
		
		// One update runs immediately, then one each time the accumulated frame time exceeds the
		// period.
		Update_BgParticles();
		
		while ( true )
		{
			yield return null;
			
			accumTime += Time.deltaTime;
			
			if ( accumTime > _updateBgParticlePeriod )
			{
				Update_BgParticles();
				accumTime = 0f;
			}
		}
	}
	
	void Update_BgParticles()
	{
		for ( int i=0 ; i<_listBackGroundParticles.Count ; i++ )
		{
			GameObject particle = (GameObject)_listBackGroundParticles[i];
			
			if ( null == particle )
			{
				continue;
			}

			// Height is ignored, e.g. an offset of (20, 50, 20) gives 800 < 1000, so the object is
			// shown.
			Vector3 offset = this.transform.position - particle.transform.position;
			offset.y = 0;
			
			if ( offset.sqrMagnitude < _updateBgParticleRangeSqr )
			{
				particle.SetActive(true);
			}
			else
			{
				particle.SetActive(false);
			}
		}
	}
}
