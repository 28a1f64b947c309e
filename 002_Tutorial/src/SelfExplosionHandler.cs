/*
 * Runs a delayed explosion effect that damages enemies around it. Initialize stores the hit data,
 * starts two coroutines and schedules destruction after _lifeTime seconds. One coroutine hides the
 * children, waits _initialDelay and plays the explosion. The other polls an overlap sphere for
 * _hitDetectDuration seconds and hits characters of another team. The first hit plays the
 * explosion early if it has not played yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelfExplosionHandler : MonoBehaviour
{
	public float _lifeTime = 0f;
	
	public float _initialDelay = 0f;
	
	public float _hitDetectDuration = 0f;

	public float _hitDetectRadii = 1.0f;
	
	public float _hitDetectInterval = 0.1f;
    
	public bool _isGroundEffect = true;
	
	public bool _applyRadialBlur = true;
	
	public bool _destroyOwner = false;
	
	public bool _repeatHitDetect = false;

	public AnimationClip _explosionAnim;
	
	public float _explosionAnimSpeed = 1.0f;
	
	private int _explosionDamage;
	
	private Transform _owner;

	private TorchCharacterController.HitStatusAttr _applyAttr = new TorchCharacterController.HitStatusAttr();

	private TorchCharacterController.DamageType _damageType;
	
	private List<Transform> _targetList = new List<Transform>();

	private bool _explosionAnimPlayed = false;

	
	public void Initialize(Transform owner, TorchCharacterController.HitStatusAttr attr, TorchCharacterController.DamageType damageType, int explosionDamage)
	{
		_explosionDamage = explosionDamage;
		_owner = owner;
		_damageType = damageType;
		attr.CopyTo(_applyAttr);
		
		StartCoroutine("Process_Explosion");
		StartCoroutine("Process_HitDetect");
		
		Destroy(transform.gameObject, _lifeTime);
	}
	
	private IEnumerator Process_Explosion()
	{
		for (int i = 0 ; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActiveRecursively(false);
		
		// A zero delay skips the wait, so the explosion plays inside Initialize, because a
		// coroutine runs synchronously up to its first yield.
		if (_initialDelay > Mathf.Epsilon)	
			yield return new WaitForSeconds(_initialDelay);
		
		PlayExplosionAnim();
	}

	public void OnDestory()
	{
		StopAllCoroutines();
	}
	
	private void PlayExplosionAnim()
	{
		for (int i = 0 ; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActiveRecursively(true);
		
		// ENSURE GROUND CONTACT IF NECESSARY
		if (_isGroundEffect)
		{
			Vector3 position = transform.position;
			if (_owner != null)
			{
				transform.rotation = _owner.rotation;
				position = _owner.position;
			}
			
			RaycastHit hitInfo;
			// Casts from 3 units above down 5 units against background layers, so ground up to 2
			// units below the start height is found.
			if (Physics.Raycast(position + (3f * Vector3.up), Vector3.down, out hitInfo, 5f, TorchCharacterController.bgLayerMask))
				position.y = hitInfo.point.y;
			
			transform.position = position;
			
			// The owner is destroyed only on the ground-effect path.
			if (_destroyOwner && _owner != null)
				Destroy(_owner.gameObject);
		}

		Animation animation = transform.GetComponentInChildren<Animation>();
		if (null != animation && null != _explosionAnim)
		{
			AnimationState animState = animation[_explosionAnim.name];
			// ClampForever holds the last frame after the clip ends.
			animState.wrapMode = WrapMode.ClampForever;
			animState.speed = _explosionAnimSpeed;
			animation.CrossFade(_explosionAnim.name, 0f);
		}
		
		if (_applyRadialBlur)
		{
			MobileRadialBlur radialBlur = Camera.main.GetComponent<MobileRadialBlur>();
			if (null != radialBlur)
				radialBlur.StartRadialBlur(0.8f, transform, Vector3.zero, 9f, 0.7f);
		}
		
		// Lets hit detection know the explosion has already played.
		_explosionAnimPlayed = true;
	}
	
	private IEnumerator Process_HitDetect()
	{
		_targetList.Clear();
		
		float accumTime = 0;
		
		float lastHitTime = 0;
		
		// Without an owner no hits are dealt, though the explosion still plays.
		if (_owner == null)
		{
			yield break;
		}
		
		TorchCharacterController ownerController = _owner.GetComponent<TorchCharacterController>();

		while (accumTime < _hitDetectDuration)
		{
			Collider[] targetColliders = Physics.OverlapSphere(transform.position, _hitDetectRadii, TorchCharacterController.charLayerMask);
			
			foreach (Collider target in targetColliders)
			{
				bool isHitDetected = false;
				for (int i = 0; i < _targetList.Count; i++)
				{
					if (target.transform == _targetList[i])
					{
						isHitDetected = true;
						break;
					}
				}
				
				// The interval is shared by all targets: after any hit, every collider is skipped
				// until _hitDetectInterval has passed.
				if ((Time.time - lastHitTime) < _hitDetectInterval)
					continue;
								
				// A target already in the list is hit again only when _repeatHitDetect is set.
				if (isHitDetected && !_repeatHitDetect)
					continue;

				if (_owner == null)
					continue;
				
				TorchCharacterController controller = target.transform.GetComponent<TorchCharacterController>();
				
				if (null != controller && controller.GetCharState() != TorchCharacterController.eCharState.e_Dead)
				{
					// Hit only enemy character
					if ( ownerController.GetTeamID() == controller.GetTeamID() )
						continue;
					
					// Hit target.
					controller.ProcessHit_Local(_owner, 0, 0, 0, _damageType, _explosionDamage, _applyAttr, true, false, transform.position, transform.eulerAngles.y);
					_targetList.Add(target.transform);
					
					lastHitTime = Time.time;

					if (!_explosionAnimPlayed)
					{
						// Stopping the delayed coroutine keeps the explosion from playing a second
						// time.
						StopCoroutine("Process_Explosion");
						PlayExplosionAnim();
					}
				}
			}
			
			yield return null;
			
			accumTime += Time.deltaTime;
		}
	}
}
