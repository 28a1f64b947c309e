/*
 * Plays groups of child effect animations and camera shakes on per-group delays, and destroys the
 * object after _LifeTime seconds. Awake pushes each group's timing into its children, then starts
 * two coroutines that poll elapsed time every frame. One plays each group's animations once its
 * delay has passed. The other starts each group's named camera shake once its start time has
 * passed.
 */
using UnityEngine;
using System;
using System.Collections;

public class SubAnimEffectController : MonoBehaviour
{
	[Serializable]
	public class SubAnimEffectContext
	{
		public Transform[] _subAnimEffects;
		public float _delay = 0f;
		
		[HideInInspector]
		public bool _spawned = false;
		
		public string _camShakeName;
		public float _camShakeStartTime = 0f;
		public float _camShakeDuration = 0f;
		
		[HideInInspector]
		public bool _camShaked = false;
		
		public float _subLifeTime = 3f;
	}
	
	public SubAnimEffectContext[] _subEffectContexts;
	
	public float _LifeTime = 1f;
	
	protected IsometricCameraController _camController;
	
	void Awake()
	{
		Destroy(transform.gameObject, _LifeTime);
		
		// Apply life time of sub effect
		for (int i = 0 ; i < _subEffectContexts.Length ; i++)
		{
			// Lifetimes count from Awake, so delay 0.5 and sub lifetime 3 give 3.5 seconds.
			float lifeTime = _subEffectContexts[i]._delay + _subEffectContexts[i]._subLifeTime;
			for (int j = 0 ; j < _subEffectContexts[i]._subAnimEffects.Length ; j++)
			{
				ProjectileUpdater[] projectileUpdaters = _subEffectContexts[i]._subAnimEffects[j].GetComponentsInChildren<ProjectileUpdater>();
				foreach (ProjectileUpdater projectileUpdater in projectileUpdaters)
				{
					projectileUpdater.SetLifeTime(lifeTime);
				}
				
				ParticleAlphaFader[] particleFaders = _subEffectContexts[i]._subAnimEffects[j].GetComponentsInChildren<ParticleAlphaFader>();
				foreach (ParticleAlphaFader particleFader in particleFaders)
				{
					// Adds the group delay to the fader's own delay, so fading counts from the
					// group's start.
					particleFader._initialDelay = particleFader._initialDelay + _subEffectContexts[i]._delay;
				}
			}
		}
		
		
		_camController = Camera.main.GetComponent<IsometricCameraController>();
		
		StartCoroutine("Process_DelayedSpawnSubEffects");
		StartCoroutine("Process_DelayedCamShake");
	}
	
	private IEnumerator Process_DelayedCamShake()
	{
		float accumTime = 0;
		
		// Keeps polling after every shake has fired, until the object is destroyed; the per-group
		// flag stops repeats.
		while (_subEffectContexts.Length > 0) 
		{
			for (int i = 0 ; i < _subEffectContexts.Length ; i++)
			{
				// if specified time has elapsed and the camshake hasn't played, then shake camera
				if (!_subEffectContexts[i]._camShaked && accumTime >= _subEffectContexts[i]._camShakeStartTime)
				{
					_camController.AddCamShake_iTweenPath(_subEffectContexts[i]._camShakeName, _subEffectContexts[i]._camShakeDuration, 0f, true);
					
					_subEffectContexts[i]._camShaked = true;
				}
			}
			
			yield return null;
			
			accumTime += Time.deltaTime;
		}
	}

	private IEnumerator Process_DelayedSpawnSubEffects()
	{
		float accumTime = 0;
		
		while (_subEffectContexts.Length > 0)
		{
			bool isSpawnRemained = false;
			for (int i = 0 ; i < _subEffectContexts.Length ; i++)
			{
				// if spawn time has elapsed, spawn all subs.
				if (accumTime >= _subEffectContexts[i]._delay && !_subEffectContexts[i]._spawned)
				{
					// Marked before playing, so each group plays once.
					_subEffectContexts[i]._spawned = true;
					
					for (int j = 0 ; j < _subEffectContexts[i]._subAnimEffects.Length ; j++)
					{
						// Each listed effect needs an Animation component on its own transform.
						_subEffectContexts[i]._subAnimEffects[j].GetComponent<Animation>().Play();
					}
				}
				
				// if all sub-effects are already spawned, don't need to check anymore
				if (!_subEffectContexts[i]._spawned)
					isSpawnRemained = true;
			}
				
			// Ends once every group has played; an empty array skips the loop.
			if (!isSpawnRemained)
				yield break;
			
			yield return null;
			
			accumTime += Time.deltaTime;
		}
	}
}
