/*
 * Gives a mob's attack02 beam a tracking sweep. StartAttack turns the mob at once up to 60 degrees
 * toward the target on the horizontal plane. RotateSpecialBeam then waits for the first projectile
 * detector's spawn time and keeps turning toward the target at limited speed for up to
 * _followRotDuration seconds until the animation ends. It finishes by syncing position and
 * rotation to the network if the local player owns the mob.
 */
using System.Collections;
using UnityEngine;

public class TorchAIStrategy_DesertCrawler : TorchAIStrategy
{
	private Transform _currTarget;

	public float _specialBeamAngularSpeed = 30f;

	public float _followRotDuration = 1.6f;

	private float _angularSpeedRatio = 1f;

	public override void StartAttack(Transform target, TorchMobAIController.AttackContext ctx)
	{
		if (ctx.attackAnim.name != "attack02")
		{
			return;
		}
		this._currTarget = target;
		Vector3 vector = this._currTarget.position - base.transform.position;
		vector.y = 0f;
		base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.LookRotation(vector), 60f);
		base.StartCoroutine("RotateSpecialBeam", ctx);
	}

	private IEnumerator RotateSpecialBeam(TorchMobAIController.AttackContext ctx)
	{
		// Times are divided by play rate. A 0.5 s spawn at rate 2 waits 0.25 s, and with a 3 s
		// clip the remaining time is 1.5 - 0.25 = 1.25 s.
		float attackTime = ctx.projDetectors[0].spawnTime / ctx.attackAnimPlayRate;
		yield return new WaitForSeconds(attackTime);
		float animDuration = base.GetComponent<Animation>()[ctx.attackAnim.name].length / ctx.attackAnimPlayRate;
		float remainingTime = animDuration - attackTime;
		float accumTime = 0f;
		while (accumTime < remainingTime)
		{
			if (accumTime <= this._followRotDuration)
			{
				Vector3 currTargetDir = this._currTarget.position - base.transform.position;
				currTargetDir.y = 0f;
				Quaternion targetRot = Quaternion.LookRotation(currTargetDir);
				// The turn step per frame is ratio × speed × deltaTime degrees, so the defaults
				// give 0.5 degrees at 60 frames per second.
				base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, targetRot, this._angularSpeedRatio * this._specialBeamAngularSpeed * Time.deltaTime);
			}
			yield return null;
			accumTime += Time.deltaTime;
		}
		TorchMobAIController ai = base.transform.GetComponent<TorchMobAIController>();
		if (null != ai && ai.IsOwnedByLocalPC())
		{
			Network.Instance.SendSyncPosRotReq(ai.GetObjectId(), base.transform.position, base.transform.rotation, true);
		}
		yield break;
	}
}
