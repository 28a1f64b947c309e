/*
 * Flies one missile along a keyed path and deals area damage where it lands. Each path point
 * stores normalized time in x, height in y and forward distance in z. SetMissilePath scales the
 * forward distance, turns the missile and restarts the flight coroutine. The flight interpolates
 * offsets from the start position over _duration seconds, snaps to the last point, shakes the
 * camera and hits living targets inside a sphere, skipping the owner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissileProjectileUpdater : ProjectileBase
{
	public float _duration = 0.8f;
	
	public float _camshakeDuration = 0.2f;
	
	public float _hitDetectRadii = 0.5f;
	
	private List<Vector3> _listPathPoints = new List<Vector3>();

	public void SetMissilePath(Vector3[] pathPoints, float forwardRatio, float rotYaw)
	{
		_listPathPoints.Clear();
		
		Vector3 scaledPoint;
		foreach (Vector3 pathPoint in pathPoints)
		{
			scaledPoint = pathPoint;
			// Only z is scaled, so timing and height stay the same; a ratio of 0.5 halves the
			// forward reach.
			scaledPoint.z *= forwardRatio;
			_listPathPoints.Add(scaledPoint);
		}

		// Rotate adds to the current heading, and the flight turns each local offset by this
		// rotation.
		transform.Rotate(Vector3.up, rotYaw);
		
		// Stopping first keeps a repeated call from running two flights at once.
		StopCoroutine("Process_Missile");
		StartCoroutine("Process_Missile", _duration);
	}
	
	private IEnumerator Process_Missile(float duration)
	{
		float accumTime = 0f;
		
		Vector3 lerpPos = Vector3.zero;
		Vector3 initialPos = transform.position;
		
		while (accumTime < duration)
		{
			// Calculate lerp position from path
			float normalizedTime = (float)(accumTime / duration);
			// Finds the segment whose time keys enclose the current time: keys 0, 0.5 and 1 at
			// time 0.3 pick the first segment at ratio 0.6. If no segment matches, the previous
			// offset is kept, and x never becomes a sideways offset.
			for (int i = 0 ; i < _listPathPoints.Count - 1; i++)
			{
				float startTime = _listPathPoints[i].x;
				float endTime = _listPathPoints[i + 1].x;
				
				float timeDuration = endTime - startTime;
				if (normalizedTime >= startTime && normalizedTime <= endTime)
				{
					float ratio = (normalizedTime - startTime) / timeDuration;
					
					lerpPos.y = Mathf.Lerp(_listPathPoints[i].y, _listPathPoints[i + 1].y, ratio);
					lerpPos.z = Mathf.Lerp(_listPathPoints[i].z, _listPathPoints[i + 1].z, ratio);
					break;
				}
			}
			
			// Update position
			transform.position = initialPos + transform.rotation * lerpPos;
			yield return null;
			
			accumTime += Time.deltaTime;
		}
		
		// Update final position
		lerpPos.y = _listPathPoints[_listPathPoints.Count - 1].y;
		lerpPos.z = _listPathPoints[_listPathPoints.Count - 1].z;
		transform.position = initialPos + transform.rotation * lerpPos;
		
		
		TorchCharacterController ownerController = _Owner.GetComponent<TorchCharacterController>();
		
		// CAM SHAKING
		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		if (null != camController)
		{
			camController.AddCamShake_iTweenPath("Critical", _camshakeDuration, 0f, true);
		}
		
		
		// DAMAGE
		TorchPCLocalController pcController = ownerController as TorchPCLocalController;
		// The pre-hit and success callbacks fire only when this holds.
		bool isCampaignLocalAttacker = JDConfig.Instance.IsSingleNormal() && null != pcController;

		Collider[] colliders = Physics.OverlapSphere(transform.position, _hitDetectRadii, TorchCharacterController.charLayerMask);
		foreach (Collider collider in colliders)
		{
			if (collider.transform == _Owner)
				continue;
			
			TorchCharacterController controller = collider.transform.GetComponent<TorchCharacterController>();
			if (null != controller && controller.GetCharState() != TorchCharacterController.eCharState.e_Dead)
			{
				if (null != ownerController && !controller.IsValidAttackTarget(ownerController, _damageType))
					continue;
				
				if (isCampaignLocalAttacker && null != _callBack_PreHitTarget)
					_callBack_PreHitTarget(controller, (int)_skillIndex, (int)_comboIndex);

				int damage = ownerController.CalcAttack((int)_skillIndex, _damage);
				if (controller.ProcessHit_Local(_Owner, _skillIndex, _comboIndex, 0, _damageType, damage, _applyAttr, true, _critical, SkillStartPos, SkillStartRotY) && isCampaignLocalAttacker && null != _callBack_HitSuccess)
					_callBack_HitSuccess(pcController, controller, (int)_skillIndex, (int)_comboIndex, 0, _critical);					
			}
		}
	}
}
