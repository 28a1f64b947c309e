/*
 * Makes the body glow as an attack winds up: "_IllumBoost" rises to _maxIllumBoost until the first
 * hit or projectile time, then falls back over 2 seconds.
 */
using UnityEngine;
using System.Collections;
public class TorchAIStrategy_Ent : TorchAIStrategy
{
	private SkinnedMeshRenderer		_bodyRenderer;
	private float					_originalIllumBoost;
	public	float					_maxIllumBoost = 30.0f;

	protected override void Start()
	{
		base.Start();

		_bodyRenderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
		// Read once; every glow returns to this value.
		_originalIllumBoost = _bodyRenderer.material.GetFloat("_IllumBoost");
	}

	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		// Melee uses the first hit detection's time, other attacks the first projectile's spawn
		// time, so index 0 must exist.
		float detectTime = (ctx.attackType == TorchMobAIController.AIAttackType.Melee) ?
							ctx.hitDetects[0].detectTime :
							ctx.projDetectors[0].spawnTime;

		StopCoroutine("Change_IllumBoost");
		StartCoroutine("Change_IllumBoost", detectTime);
	}

	IEnumerator Change_IllumBoost(float duration)
	{
		float	accumTime = 0.0f;	
		while (accumTime < duration)
		{
			// E.g. with a 0.5 s detect time, at 0.25 s the value is halfway between the original
			// and the maximum.
			_bodyRenderer.material.SetFloat("_IllumBoost", Mathf.Lerp(_originalIllumBoost, _maxIllumBoost, accumTime / duration));
			yield return null;

			accumTime += Time.deltaTime;
		}
 
        accumTime = 0f;
        while (accumTime < 2f)
        {
            _bodyRenderer.material.SetFloat("_IllumBoost", Mathf.Lerp(_maxIllumBoost, _originalIllumBoost, accumTime / 2f));
            yield return null;

            accumTime += Time.deltaTime;
        }	

		_bodyRenderer.material.SetFloat("_IllumBoost", _originalIllumBoost);
	}
}
