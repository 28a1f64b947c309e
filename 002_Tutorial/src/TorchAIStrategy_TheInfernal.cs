/*
 * Boss behaviour added on top of the base AI strategy. Each attack fades the body's "_IllumColor"
 * up and back down over the animation. Attack "attack4" is a leap that moves the boss onto the
 * target with iTween and ignores local hits in mid-air. A frost variant chains a follow-up after
 * every other "attack3". Hits play a partial additive reaction on the listed bones. After leaps
 * and frost rolls, the owning client sends the new pose to the server.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_TheInfernal : TorchAIStrategy // 로웬부르그 던전 지하 거주지의 수호자 AI ( 인퍼널의 플로어 중앙에 있는 보스 인퍼널 )
{
	public float _specialLeapJumpStartFrame = 1.13f;
	public float _specialLeapJumpEndFrame = 1.966f;
	public Color _destIllumColor;
	Color _originalIllumColor;
	SkinnedMeshRenderer _bodyRenderer;
	Transform _currTarget;
	bool _isSpecialLeaping = false;

	public Transform[] _hitReactionBones;
	public bool _isFrostInfernal; // 동결 보스
	int _seqRollingAttackCnt = 0;
	
	public GameObject _groundWarningEffectPrefab;
	GameObject _groundWarningEffectInstance;

    protected override void Start()
    {
        base.Start();

		// Caches the body renderer and its starting glow color so every fade can return to the
		// exact original.
		_bodyRenderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
		_originalIllumColor = _bodyRenderer.material.GetColor("_IllumColor");
    }

	public override void StartAttack( Transform target, TorchMobAIController.AttackContext ctx )
	{
		// Coroutines are started by name so StopCoroutine can cancel a fade from a previous attack
		// before a new one begins.
		StopCoroutine( "ChangeBodyIllumColor" );
		StartCoroutine( "ChangeBodyIllumColor", ctx );
		
		if( ctx.attackAnim.name == "attack4" )
		{
			_isSpecialLeaping = false;
			_currTarget = target;
			Vector3 to = _currTarget.position - transform.position;
			to.y = 0;
			// Turns at most 60 degrees toward the target before leaping. Larger angles are only
			// partly corrected.
			transform.rotation = Quaternion.RotateTowards( transform.rotation, Quaternion.LookRotation( to ), 60 );
			StopCoroutine( "MoveToTargetInSpecialLeap" );
			StartCoroutine( "MoveToTargetInSpecialLeap", ctx );
		}
	}

	public override void EndAttack( Transform currTarget, TorchMobAIController.AttackContext ctx )
	{
		// Frost boss only. Odd counts (1st, 3rd, …) queue one more roll; the queued roll's own end
		// gives an even count, so it doesn't chain again. The owning client then syncs the pose.
		if( ctx.attackAnim.name == "attack3"  && _isFrostInfernal == true) // 동결보스 패턴에 따라 서버로 패킷을 보낸다
		{
			_seqRollingAttackCnt++;
			if( _seqRollingAttackCnt % 2 != 0 )
			{
				StopCoroutine( "Process_SeqRollingAttack" );
				StartCoroutine( "Process_SeqRollingAttack" );
			}

			if( null != _aiController && _aiController.IsOwnedByLocalPC() == true )
			{
				Network.Instance.SendSyncPosRotReq( _aiController.GetObjectId(), transform.position, transform.rotation, true );
			}
		}
	}

	IEnumerator Process_SeqRollingAttack()
	{
		// Waits 1.2 s, when the roll's dash has stopped, then orders attack index 2.
		yield return new WaitForSeconds( 1.2f ); // 1.2는 달려들기 코루틴 끝나는 시간 ( 캐릭터가 멈춘 타임 )
		_aiController.AttackTarget( 2, false, 0f, true );
	}

	/// <summary>
	/// Fades in over 0.5 s, holds, then fades out over the last 0.2 s of the scaled animation.
	/// Example: length 2.0 at play rate 1 gives a hold of about 1.3 s. Animations shorter than 0.7
	/// s get no glow.
	/// </summary>
	IEnumerator ChangeBodyIllumColor( TorchMobAIController.AttackContext ctx )
	{
		float animDuration = ctx.attackAnim.length / ctx.attackAnimPlayRate;
		float accumTime = 0f;
		float fadeInTime = 0.5f;
		float fadeOutTime = 0.2f;
		if( animDuration < ( fadeInTime + fadeOutTime ) )
			yield break;

		while( accumTime < fadeInTime )
		{
			yield return null;
			accumTime += Time.deltaTime;
			_bodyRenderer.material.SetColor( "_IllumColor", Color.Lerp( _originalIllumColor, _destIllumColor, accumTime / fadeInTime ) );
		}

		float sleepTime = animDuration - ( accumTime + fadeOutTime );
		if( sleepTime > 0 )
			yield return new WaitForSeconds( sleepTime );

		accumTime = 0f;
		while( accumTime < fadeOutTime )
		{
			yield return null;
			accumTime += Time.deltaTime;
			_bodyRenderer.material.SetColor( "_IllumColor", Color.Lerp( _destIllumColor, _originalIllumColor, accumTime / fadeOutTime ) );
		}

		_bodyRenderer.material.SetColor( "_IllumColor", _originalIllumColor );
	}
	/// <summary>
	/// Waits the scaled jump-start time, then marks the boss as leaping. It spawns a warning effect
	/// and eases the boss onto the target's position, while the warning slides to a fixed offset
	/// rotated with the boss. After the scaled flight time it clears the flag and syncs the pose if
	/// locally owned. The instantiated warning is not destroyed here.
	/// </summary>
	IEnumerator MoveToTargetInSpecialLeap( TorchMobAIController.AttackContext ctx )
	{
		_isSpecialLeaping = false;
		yield return new WaitForSeconds( _specialLeapJumpStartFrame / ctx.attackAnimPlayRate );
		_isSpecialLeaping = true;

		// 공격 경고 이펙트 생성
		_groundWarningEffectInstance = Instantiate( _groundWarningEffectPrefab, transform.position, Quaternion.identity ) as GameObject;

		float duration = ( _specialLeapJumpEndFrame - _specialLeapJumpStartFrame ) / ctx.attackAnimPlayRate;
		Vector3 rightFingerFinalPosition = _currTarget.position + transform.rotation * new Vector3( 0.6534029f, 0, 1.58856f );
		iTween.MoveTo( gameObject, iTween.Hash( "position", _currTarget.position, "easeType", "easeOutQuart", "time", duration ) );
		iTween.MoveTo( _groundWarningEffectInstance, iTween.Hash( "position", rightFingerFinalPosition, "easeType", "easeOutQuart", "time", duration ) );

		yield return new WaitForSeconds( duration );

		_isSpecialLeaping = false;

		if( null != _aiController && _aiController.IsOwnedByLocalPC() == true )
		{
			Network.Instance.SendSyncPosRotReq( _aiController.GetObjectId(), transform.position, transform.rotation, true );
		}
	}

	public override bool ProcessHit_StatusAttr( TorchCharacterController.HitStatusAttr attr )
	{
		StopCoroutine( "Process_HitAnimationAdditive" );
		if((float)_aiController._currHP > 0f )
			StartCoroutine( "Process_HitAnimationAdditive", attr );
		return true;
	}

	public override bool ProcessHit_Local( Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, 
		TorchCharacterController.DamageType damageType, int damage, TorchCharacterController.HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY )
	{
		// Local hits are ignored while the boss is in the air.
		if( _isSpecialLeaping == true )
			return false;

		return true;
	}

	IEnumerator Process_HitAnimationAdditive( TorchCharacterController.HitStatusAttr attr ) // 맞는 애니메이션 절단첩
	{
		// Knockdown hits use the knockdown animation; all others use the standing hit.
		AnimationState hitAnimState = attr.hitStateCase == TorchCharacterController.HitStateCase.e_HitState_Knockdown ?
			GetComponent< Animation >()[_aiController._animContext.hit_knockdownAnim.name] : GetComponent< Animation >()[_aiController._animContext.hit_standingAnim.name];
	
		// On layer 10 with mixing transforms, the hit plays only on the listed bones, over the
		// attack already running.
		hitAnimState.layer = 10;
		hitAnimState.time = 0;

		foreach(Transform hitReactingBone in _hitReactionBones)
		{
			hitAnimState.AddMixingTransform( hitReactingBone, false );
		}

		GetComponent< Animation >().CrossFade( hitAnimState.name ,0);

		yield return new WaitForSeconds( hitAnimState.length );

	}
}
