/*
 * Lights up a short-lived glow during the attack01 attack and during warps. Each use spawns a
 * light from a prefab at a parent point, raises its intensity from the minimum to the maximum
 * until the interval start, then lowers it back until the interval end and destroys it. The light
 * follows the parent each frame. EndAttack and EndWarp destroy it at once, which also stops the
 * running coroutine.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_LizardShaman : TorchAIStrategy {

	public Transform _lightEffectParent;
	public Transform _lightEffectPrefab;	
	
	public float _minLightIntensity = 3.0f;
	public float _maxLightIntensity = 8.0f;
	public float _lightRange_Attack1 = 4.5f;
	public float _lightRange_Warp = 10.0f;
	
	public TorchCharacterController.AnimInternal _attack1LightInterval;
	public TorchCharacterController.AnimInternal _warpLightInterval;
	
	/// <summary>
	/// Holds only the latest light; a new one replaces the reference to any earlier one.
	/// </summary>
	Transform _lightEffect = null;
	
	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		if (ctx.attackAnim.name != "attack01") {
			return;
		}
		StartCoroutine(Change_LightIntensity(_attack1LightInterval, _lightRange_Attack1));
	}

	IEnumerator Change_LightIntensity(TorchCharacterController.AnimInternal duration, float range)
	{
		_lightEffect = GameObject.Instantiate(_lightEffectPrefab, _lightEffectParent.position, _lightEffectParent.rotation) as Transform;
		if (null == _lightEffect)
			yield break;
		
		Light light = _lightEffect.GetComponent<Light>();
		if (null == light)
			yield break;
		
		light.range = range;
				
		float accumTime = 0f;
		// Stops early if the light was destroyed; with start 0.2, end 1.0 and time 0.6 the ratio
		// is 0.5, giving 5.5 for the 3 to 8 defaults.
		while (accumTime < duration._end && null != light) {
			if (accumTime < duration._start) {
				light.intensity = Mathf.Lerp(_minLightIntensity, _maxLightIntensity, accumTime/duration._start);
			}
			else {
				float ratio = (accumTime-duration._start)/(duration._end-duration._start);
				light.intensity = Mathf.Lerp(_maxLightIntensity, _minLightIntensity, ratio);
			}
			yield return null;
			accumTime += Time.deltaTime;
		}
		
		if (null != light) {
			light.enabled = false; 	
		}
		
		if (null != _lightEffect) {
			GameObject.Destroy(_lightEffect.gameObject, 0);
		}
	}

	public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		if (null != _lightEffect) {
			GameObject.DestroyImmediate(_lightEffect.gameObject);
		}
	}

	public override void StartWarp()
	{
		StartCoroutine(Change_LightIntensity(_warpLightInterval, _lightRange_Warp));
	}
	
	public override void EndWarp()
	{
		if (null != _lightEffect) {
			GameObject.DestroyImmediate(_lightEffect.gameObject);
		}		
	}

	void LateUpdate()
	{
		if (null != _lightEffectParent && null != _lightEffect) {
			_lightEffect.position = _lightEffectParent.position;
			_lightEffect.rotation = _lightEffectParent.rotation;
		}
	}
}
