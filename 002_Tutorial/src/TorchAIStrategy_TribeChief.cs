/*
 * Boss behaviour for the "attack05" jump attack. When it starts, the target's position is fixed
 * and a landing point 3 units short of it, on the boss's approach line, is worked out. A coroutine
 * shows a warning there for the scaled rotation time, then slides the boss to the landing point by
 * the first hit-detect time. Under server control the owning client then sends the pose. EndAttack
 * stops the coroutine.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_TribeChief : TorchAIStrategy // 트라이브 여족장 AI
{
	Vector3 _targetPos = Vector3.zero;
	Vector3 _impactOffset = Vector3.zero;

	public Transform _landImpactWarningEffect;

	public override void StartAttack( Transform target, TorchMobAIController.AttackContext ctx )
	{
		if( ctx.attackAnim.name != "attack05" )
			return;

		_targetPos = target.position;
		Vector3 vecToTarget = _targetPos - transform.position;
		vecToTarget.y = 0;
		// Example: a target straight ahead on +Z gives an offset of (0, 0, -3), so the boss lands
		// 3 units in front of it.
		_impactOffset = Quaternion.LookRotation( vecToTarget ) * ( -3f * Vector3.forward );

		StartCoroutine( "Process_DelayLandImpact", ctx );
	}

	public override void EndAttack( Transform currTarget, TorchMobAIController.AttackContext ctx )
	{
		if( ctx.attackAnim.name != "attack05" )
			return;

		StopCoroutine( "Process_DelayLandImpact" );
	}

	IEnumerator Process_DelayLandImpact( TorchMobAIController.AttackContext ctx )
	{
		Transform warningEffect = null;
		if( null != _landImpactWarningEffect )
		{
			warningEffect = Instantiate( _landImpactWarningEffect, _targetPos, transform.rotation ) as Transform;
		}

		float rotationTime = ctx.attackRotationTime / ctx.attackAnimPlayRate;
		yield return new WaitForSeconds( rotationTime );
		if( null != warningEffect )
			Destroy( warningEffect.gameObject );

		// The slide lasts from the end of rotation to the first hit detect. Example: rotation 0.5
		// s and detect at 1.2 s at rate 1 gives 0.7 s. If rotation is longer, the loop is skipped
		// and no slide happens.
		float animDuration = ctx.hitDetects[0].detectTime / ctx.attackAnimPlayRate;
		float remainingTime = animDuration - rotationTime;
		float accumTime = 0f;
		Vector3 initialPos = transform.position;
		while( accumTime < remainingTime )
		{
			yield return null;
			accumTime += Time.deltaTime;
			_aiController.SetPositionForcely( Vector3.Lerp( initialPos, _targetPos + _impactOffset, accumTime / remainingTime ), false, false );
		}

		// 공격 후 포지션 위치 보내기
		if( JDConfig.Instance.IsServerControl() == true )
		{
			TorchMobAIController ai = transform.GetComponent< TorchMobAIController >();
			if( null != ai && ai.IsOwnedByLocalPC() == true )
			{
				Network.Instance.SendSyncPosRotReq( ai.GetObjectId(), transform.position, transform.rotation, true );
			}
		}
	}
}
