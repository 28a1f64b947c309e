/*
 * Drives the multi-phase boss fight for this boss on top of the shared boss-raid strategy. Start
 * caches the local PC, collects and hides the phase meshes, then either starts phase 0 or jumps
 * straight to the awakened look. Server phase notices go through Process_BossRaidPhaseChange,
 * which stores the notice and begins a transit. StartPhaseTrans and EndPhaseTrans then set scale,
 * collider radii, cinematic camera and, for later phases, player start positions from that stored
 * notice. Each frame, LateUpdate pushes the local PC out of the block sphere, and the hit
 * callbacks replace the default hit effect and damage-number placement.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_Thanatus : TorchAIStrategy_Bossraid // 타나토스 AI Strategy
{
	/// <summary>
	/// Per-phase camera values that setCamera copies onto the camera controller and the main camera
	/// when a phase transit ends.
	/// </summary>
	[System.Serializable]
	public class CameraSetting
	{
		public float _fov;
		public float _sphericalFrontAngle;
		public float _sphericalUpAngle;
		public Vector3 _cameraFocusOffset = Vector3.up;
		public float _minDistance;
		public float _maxDistance;
		public float _distance;
	}
	/// <summary>
	/// Height offset for damage numbers in phase 0. Ranged classes get 0.5 more in
	/// DisplayCustomHitDamage.
	/// </summary>
	public float _phase1UIDamageDisplayHeightOffset;
	/// <summary>
	/// Sideways shift in phase 0, applied toward whichever side of the boss (world X) the ray hit.
	/// </summary>
	public float _phase1UIDamageDisplaySideOffset;
	public float _phase2UIDamageDisplayHeightOffset;
	/// <summary>
	/// Character size given to the SpriteText of damage numbers in phase 1 and later.
	/// </summary>
	public float _phase2UIDamageDisplayFontSize = 1f;
	/// <summary>
	/// Scale on the PC-to-boss vector, subtracted so later-phase numbers sit nearer the player than
	/// the hit point.
	/// </summary>
	public float _phase2UIDamageDisplayFrontOffset;
	public float _phase1ColliderRadius;
	public float _phase2ColliderRadius;
	/// <summary>
	/// Capsule radius used by StartAttack, from phase 1 on, while a root-motion attack plays.
	/// </summary>
	public float _phase2RootMotionColliderRadius;
	/// <summary>
	/// Sphere whose radius sets how close the local PC may stand. LateUpdate pushes the PC outward
	/// from it, and it is activated at the end of the phase 1 and 2 transits.
	/// </summary>
	public Transform _PCBlockCollision;
	public float _phase1PCBlockColliderRadius;
	public float _phase2PCBlockColliderRadius;
	/// <summary>
	/// Last phase notice from the server, set in Process_BossRaidPhaseChange and read by
	/// SetBossRaidCharPositions for player start spots.
	/// </summary>
	protected obritia.Game.BossRaidPhaseNoti _phaseNoti = null;

	/// <summary>
	/// Scales applied at the end of the phase 0 transit and the phase 1 and 2 transits. While a
	/// transit runs, StartPhaseTrans uses unit scale.
	/// </summary>
	public Vector3 _phase1Sacle;
	public Vector3 _phase2Sacle;

	public Transform _groundSpikeEffect;
	public Transform _warningEffect;

	public CameraSetting _phase1CameraSetting;
	public CameraSetting _phase2CameraSetting;

	public Renderer _bodyRenderer;
	public Material _awakenMaterial;

	/// <summary>
	/// Seconds after a "skill_land" attack starts before the body collider is turned back on.
	/// </summary>
	public float _landTime;

	private TorchPCLocalController _localPCController = null;
	private SphereCollider _PCBlockCollider = null;
	/// <summary>
	/// Boss rotation captured when the phase 0 transit begins.
	/// </summary>
	private Quaternion _phase1Rot = Quaternion.identity;
	/// <summary>
	/// Melee races get lower hit effects and damage numbers: hit effects at 2.5 instead of 3.5,
	/// damage numbers without the extra 0.5 offset.
	/// </summary>
	private bool _isPCMeleeClass = false;

	/// <summary>
	/// Base setup runs first, then the local PC is cached; LateUpdate fetches it again while missing,
	/// and DisplayCustomHitDamage reads _localPCController without a null check.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		_localPCController = ObjectManager.Instance.GetLocalPCController();
		// The block collider is a trigger, so it never blocks physically; LateUpdate does the
		// pushing by hand.
		_PCBlockCollider = _PCBlockCollision.GetComponent< SphereCollider >();
		_PCBlockCollider.isTrigger = true;
		if( null != _localPCController )
		{
			TorchRaceContext.eRaceID pcRaceType = _localPCController.GetObjectType();
			_isPCMeleeClass = TorchRaceContext.IsUserMeeleRace( pcRaceType );
		}

		foreach( PhaseSpecificVisibleInfo phaseSpecificVisibleInfo in _phaseVisibleInfos )
		{
			foreach( string objRootName in phaseSpecificVisibleInfo.objRootNames )
			{
				if( false == string.IsNullOrEmpty( objRootName ) )
				{
					// Unity returns only active objects here, so every root has to be collected
					// before the loop below deactivates them all. Only the first object with a
					// matching name is kept.
					GameObject[] gameObjs = GameObject.FindGameObjectsWithTag( "PhaseMesh" );
					foreach( GameObject gameObj in gameObjs )
					{
						if( gameObj.name == objRootName )
						{
							phaseSpecificVisibleInfo.objRoots.Add( gameObj );
							break;
						}
					}
				}
			}
		}

		// All phase meshes start hidden; SetMeshAccordingToPhase shows the right ones when a
		// transit starts.
		GameObject[] gameObjs2 = GameObject.FindGameObjectsWithTag( "PhaseMesh" );
		foreach( GameObject gameObj in gameObjs2 )
			gameObj.gameObject.SetActiveRecursively( false );

		if( BossRaidContext.Instance.SkipIntro == true )
		{
			// A skipped intro gives the phase 0 transit a fixed 2-second lead.
			_customIntroDuration = 2f;
		}

		// 이미 4.8S 인저럽트-보스 각성 연출 패턴(보이드 상태)을 보고 들어온 파티라면, 바로 각성 상태로 시작하게 변경주기!
		// 참고로 각성은 서버체크로 채크된다.
		if( !BossRaidContext.Instance.IsAwaken() )
		{
			// 가장 처음 시작은 1페이즈로 시작!
			_aiController.StartPhaseTransit( 0, _customIntroDuration );
		}
		else
		{
			// An awakened party skips the phase 0 transit and gets the awakened material at once.
			// Skinned meshes are collected again after the material swap.
			_bodyRenderer.material = _awakenMaterial;
			_aiController.CollectAllSkinnedMeshes();
		}

		// Unit-up base for damage display; DisplayCustomHitDamage positions each number itself.
		_aiController._uiDamageDisplayPos = Vector3.up;
	}

	/// <summary>
	/// True once a local PC controller has been cached, which may happen only in a later
	/// LateUpdate.
	/// </summary>
	public bool IsStarted()
	{
		if( null != _localPCController )
			return true;
		return false;
	}

	/// <summary>
	/// Places every listed character at its server-given spot with a yaw-only rotation. Only runs
	/// under server control. The entry whose id matches the notice's objectId is the boss itself;
	/// others are looked up by id and skipped if not found. Only the local PC's new pose is sent
	/// back to the server.
	/// </summary>
	void SetBossRaidCharPositions()
	{
		if( JDConfig.Instance.IsServerControl() == false )
			return;

		// 보스레이드 타나토스에서는, 시작점을 조정해준다.
		foreach( obritia.Game.BossRaidPhaseNoti.Position pos in _phaseNoti.positions )
		{
			Vector3 posVec = Network.ToVector( pos.pos );
			TorchCharacterController charController = null;
			if( pos.objectId == _phaseNoti.objectId )
			{
				charController = _aiController;
			}
			else
			{
				Transform obj = ObjectManager.Instance.FindObject( pos.objectId );
				if( null != obj )
				{
					charController = obj.GetComponent< TorchCharacterController >();
				}
			}

			if( null != charController )
			{
				charController.SetPositionForcely( posVec, !charController.IsDeadReserved(), false );
				charController.transform.rotation = Quaternion.Euler( 0f, pos.rot_y, 0f );

				// 서버측으로도 위치 보내주기!!
				if( charController.transform == ObjectManager.Instance.GetLocalPC() )
					Network.Instance.SendSyncPosRotReq( charController.GetObjectId(), posVec, charController.transform.rotation, false );
			}
		}
	}

	/// <summary>
	/// The transit delay is 0.25 s unless _customIntroDuration is negative, in which case that
	/// negative value is passed on.
	/// </summary>
	public void Process_BossRaidPhaseChange( obritia.Game.BossRaidPhaseNoti phaseNoti )
	{
		_phaseNoti = phaseNoti;

		int nextPhaseIndex = (int)phaseNoti.phaseIndex;
		_aiController.StartPhaseTransit( nextPhaseIndex, _customIntroDuration < 0f ? _customIntroDuration : 0.25f );
	}

	/// <summary>
	/// Paired with StartAttack: "skill_land" disables the collider, and this restores it once
	/// _landTime has passed.
	/// </summary>
	IEnumerator Process_Land()
	{	
		yield return new WaitForSeconds( _landTime );
		gameObject.GetComponent<Collider>().enabled = true;
	}

	public override void StartAttack( Transform currTarget, TorchMobAIController.AttackContext ctx )
	{
		Vector3 pos = transform.position;
		// Each attack begins with the boss snapped to ground height (y = 0). This undoes the y =
		// 100 parking that jump and blackhole leave behind.
		transform.position = new Vector3( pos.x, 0, pos.z );		
		_aiController.SetOnFloor();
		
		// The four airborne attacks keep the body collider off so the boss can't be hit or touched
		// mid-air. Every other attack turns it back on.
		if( ctx.attackAnim.name == "skill_jumpattack" ||  ctx.attackAnim.name == "skill_blackhole"
			|| ctx.attackAnim.name == "skill_jump" || ctx.attackAnim.name == "skill_land")
		{			
			gameObject.GetComponent<Collider>().enabled = false;
			if( ctx.attackAnim.name == "skill_land" )
			{
				StartCoroutine( Process_Land() );
			}
		}
		else
		{
			gameObject.GetComponent<Collider>().enabled = true;
		}
				

		// From phase 1 on, the capsule widens or narrows depending on whether the attack uses root
		// motion. EndAttack restores the normal radius only from phase 2.
		if( _aiController.aiContext._currPhaseIndex >= 1 )
		{
			CapsuleCollider capsuleCollider = transform.GetComponent< CapsuleCollider >();
			if( null != capsuleCollider )
			{
				if( ctx.isRootMotion )
				{
					capsuleCollider.radius = _phase2RootMotionColliderRadius;
				}
				else
				{
					capsuleCollider.radius = _phase2ColliderRadius;
				}
			}
		}
	}

	/// <summary>
	/// Ignored once death is reserved. Otherwise an interrupted jump or blackhole parks the boss
	/// 100 units up with no collider, the same as a normal end.
	/// </summary>
	public override void CancelAttack( Transform currTarget )
	{
		if( true == _aiController.IsDeadReserved() )
			return;

		TorchMobAIController.AttackContext ctx = _aiController._currAttackContext;
		if( ctx.attackAnim.name == "skill_jump" || ctx.attackAnim.name == "skill_blackhole")
		{			
			// The next StartAttack brings the boss back down to y = 0.
			transform.position = new Vector3( transform.position.x, 100, transform.position.z );
			gameObject.GetComponent<Collider>().enabled = false;
		}
	}

	public override void EndAttack( Transform currTarget, TorchMobAIController.AttackContext ctx )
	{
		if( ctx.attackAnim.name == "skill_jump" ||  ctx.attackAnim.name == "skill_blackhole")
		{			
			transform.position = new Vector3( transform.position.x, 100, transform.position.z );
			gameObject.GetComponent<Collider>().enabled = false;
		}

		if( _aiController.aiContext._currPhaseIndex >= 2 )
		{			
			if( ctx.isRootMotion )
			{
				CapsuleCollider capsuleCollider = transform.GetComponent< CapsuleCollider >();
				if( null != capsuleCollider )
				{
					capsuleCollider.radius = _phase2ColliderRadius;
				}
			}
		}		
	}

	/// <summary>
	/// Turns toward targetRot at up to 180 degrees per second for rotationTime seconds, stopping
	/// early in effect once the target is reached.
	/// </summary>
	IEnumerator process_rotate( float rotationTime, Quaternion targetRot )
	{
		while( rotationTime > 0f )
		{
			rotationTime -= Time.deltaTime;
			transform.rotation = Quaternion.RotateTowards( transform.rotation, targetRot, 180f * Time.deltaTime );
			yield return null;
		}
	}

	/// <summary>
	/// Called at the start of a transit, after the phase index has moved to the new phase. For
	/// indexes 0 to 2 it sets unit scale, enables the collider, sets phase radii, clears the local
	/// PC's joystick and skill buttons, and starts the follow cinematic. The cinematic part is
	/// skipped if the intro white-out already ran or the cinematic is set to another camera mode.
	/// Phase 2 also shows the awaken banner.
	/// </summary>
	public override void StartPhaseTrans( TorchMobAIController.PhaseTransContext ctx )
	{		
		SetMeshAccordingToPhase( _aiController.aiContext._currPhaseIndex );

		// Assumes a local PC transform exists; only the controller component is null-checked.
		TorchPCLocalController localPc = ObjectManager.Instance.GetLocalPC().GetComponent< TorchPCLocalController >();
		if( null != localPc )
		{
			localPc.ResetJoystickState();
			localPc.ResetSkillBtnState();
		}

		// 1 페이즈로 시작하려 하면,					
		if( _aiController.aiContext._currPhaseIndex == 0 )
		{
			transform.localScale = Vector3.one;
			showBossEnchantIcons();
			_phase1Rot = transform.rotation;
			_aiController.EnableDynamicShadow( false );
			transform.GetComponent< Collider >().enabled = true;
			CapsuleCollider capsuleCollider = transform.GetComponent< CapsuleCollider >();
			if( null != capsuleCollider )
			{
				capsuleCollider.radius = _phase1ColliderRadius;
			}
			_PCBlockCollider.radius = _phase1PCBlockColliderRadius;

			///////////////////////////////////////////////////////////
			// WhiteOut이 발생해버렸으면, 포스처리등 할게 없음.
			if( DoSkipIntroWhiteOut() == true )
				return;
			///////////////////////////////////////////////////////////
						
			if( _phase1TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam )
				return;
			// The max-zoom follow camera centers on the boss, not the player, and players are
			// hidden for the cinematic. EndPhaseTrans shows them again.
			_phase1TransitCinematic._context_FollowMaxCam._baseObj = transform;
			_phase1TransitCinematic._context_FollowMaxCam._overridePCPos = false;
			_camController.ChangeCamMode_FollowMaxCam( _phase1TransitCinematic._context_FollowMaxCam, 10 );
			
			ShowPlayersInPhaseTrans( false );
		}

		// 2 페이즈로 시작하려 하면,
		if( _aiController.aiContext._currPhaseIndex == 1 )
		{
			// Later phases can begin behind a loading page, so it is hidden before the cinematic.
			GameObject currLoadingPage = TorchLoadingManager.Instance.GetCurrLoadingPage();
			if( null != currLoadingPage )
			{
				LoadingController loadingController = currLoadingPage.GetComponent<LoadingController>();
				if( null != loadingController )
				{
					loadingController.HideLoadingPage();					
				}					
			}

			transform.localScale = Vector3.one;
			transform.GetComponent< Collider >().enabled = true;
			showBossEnchantIcons();
			_aiController.EnableDynamicShadow( false );
			CapsuleCollider capsuleCollider = transform.GetComponent< CapsuleCollider >();
			if( null != capsuleCollider )
			{
				capsuleCollider.radius = _phase2ColliderRadius;
			}
			_PCBlockCollider.radius = _phase2PCBlockColliderRadius;
           
			///////////////////////////////////////////////////////////
			// WhiteOut이 발생해버렸으면, 포스처리등 할게 없음.
			if( DoSkipIntroWhiteOut() == true )
				return;
			///////////////////////////////////////////////////////////
						
			if( _phase2TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam )
				return;
			_phase2TransitCinematic._context_FollowMaxCam._baseObj = transform;
			_phase2TransitCinematic._context_FollowMaxCam._overridePCPos = false;
			_camController.ChangeCamMode_FollowMaxCam( _phase2TransitCinematic._context_FollowMaxCam, 10 );
			
			ShowPlayersInPhaseTrans( false );
		}
		// 3 페이즈로 시작.
		else if( _aiController.aiContext._currPhaseIndex == 2 )
		{
			GameObject currLoadingPage = TorchLoadingManager.Instance.GetCurrLoadingPage();
			if( null != currLoadingPage )
			{
				LoadingController loadingController = currLoadingPage.GetComponent<LoadingController>();
				if( null != loadingController )
				{
					loadingController.HideLoadingPage();					
				}					
			}

			transform.localScale = Vector3.one;
			transform.GetComponent< Collider >().enabled = true;
			showBossEnchantIcons();
			_aiController.EnableDynamicShadow( false );
			CapsuleCollider capsuleCollider = transform.GetComponent< CapsuleCollider >();
			if( null != capsuleCollider )
			{
				capsuleCollider.radius = _phase2ColliderRadius;
			}
			_PCBlockCollider.radius = _phase2PCBlockColliderRadius;
           
			///////////////////////////////////////////////////////////
			// WhiteOut이 발생해버렸으면, 포스처리등 할게 없음.
			if( DoSkipIntroWhiteOut() == true )
				return;
			///////////////////////////////////////////////////////////
						
			if( _phase3TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam )
				return;
			_phase3TransitCinematic._context_FollowMaxCam._baseObj = transform;
			_phase3TransitCinematic._context_FollowMaxCam._overridePCPos = false;
			_camController.ChangeCamMode_FollowMaxCam( _phase3TransitCinematic._context_FollowMaxCam, 10 );
			
			ShowPlayersInPhaseTrans( false );
			BossRaidContext.Instance.ShowAwakenBanner();
		}
	}

	/// <summary>
	/// Does nothing without a camera controller. Field of view goes straight to the main camera.
	/// The rest is copied to the controller, then ChangeCameraView(false) applies it.
	/// </summary>
	void setCamera( CameraSetting cameraSetting )
	{
		if( null != _camController )
		{
			UnityEngine.Camera.main.fieldOfView = cameraSetting._fov;
			_camController._sphericalFrontAngle = cameraSetting._sphericalFrontAngle;
			_camController._sphericalUpAngle = cameraSetting._sphericalUpAngle;
			_camController._cameraFocusOffset = cameraSetting._cameraFocusOffset;
			_camController._minDistance = cameraSetting._minDistance;
			_camController._maxDistance = cameraSetting._maxDistance;
			_camController._distance = cameraSetting._distance;
			_camController.ChangeCameraView( false );
		}
	}

	/// <summary>
	/// Finishes a transit. Phase 0 gets its scale and a camera that always faces the boss. Phases 1
	/// and 2 get the later scale and server start positions, and the camera goes back to following
	/// the local PC. The block collision object is then enabled.
	/// </summary>
	public override void EndPhaseTrans()
	{
		DestroyMeshAfterCinematic( _aiController.aiContext._currPhaseIndex );

		// 1 페이즈로 시작하려 하면,
		if( _aiController.aiContext._currPhaseIndex == 0 )
		{
			transform.localScale = _phase1Sacle;
			ShowPlayersInPhaseTrans( true );

			// 페이즈 등장시, PC 측을 바라보게 만들기때문에, 
			// 일단 모든 타겟만 설정해주고, 실제동작시, 플레이어가 아닌 플레이어측 바라보게 하기.
			_aiController.aiContext._doNotFaceMainTarget = true;

			if( null != _camController )
			{
				_camController.ChangeCamMode_FacingEnemy_Always( transform, 1f );
				setCamera( _phase1CameraSetting );
			}
		}
		// 2 페이즈로 시작하려 하면,
		else if( _aiController.aiContext._currPhaseIndex == 1 || _aiController.aiContext._currPhaseIndex == 2 )
		{
			transform.localScale = _phase2Sacle;
			// Reads _phaseNoti, so a phase notice must have arrived through
			// Process_BossRaidPhaseChange before a phase 1 or 2 transit ends under server control.
			SetBossRaidCharPositions();
			ShowPlayersInPhaseTrans( true );

			// 페이즈 등장시, PC 측을 바라보게 만들기때문에, 
			// 일단 모든 타겟만 설정해주고, 실제동작시, 플레이어가 아닌 플레이어측 바라보게 하기.
			_aiController.aiContext._doNotFaceMainTarget = true;

			if( null != _camController )
			{
				_camController.ResetFollowMaxCamState();
				_camController.SetDefaultCamMode();	// 카메라 마지막 모드 되돌리기.
				_camController.SetTarget( ObjectManager.Instance.GetLocalPC() );
				setCamera( _phase2CameraSetting );
			}

			if( null != _PCBlockCollision )
			{
				_PCBlockCollision.gameObject.SetActive( true );
			}
		}
	}

	/// <summary>
	/// Retries fetching the local PC each frame until one exists. Skipped while the boss is
	/// attacking. When the PC is inside block radius + 1 of the sphere center, it is moved along
	/// the flat direction away from the boss by radius × deltaTime. Example: radius 3 and PC 3.5
	/// away gives moveDistance 0.5 &gt; 0, so at 0.02 s per frame it moves 0.06 units outward.
	/// </summary>
	void LateUpdate()
	{
		if( null == _localPCController )
			_localPCController = ObjectManager.Instance.GetLocalPCController();
		if( null != _PCBlockCollider && null != _localPCController )
		{			
			// 공격 중일 때는 밀어내지 먹지 않도록 예외처리.
			if( _aiController.aiState != TorchMobAIController.AIState.AckEnemy_Attack )
			{			
				Vector3 collVec = transform.position + _PCBlockCollider.center - _localPCController.transform.position;
				float distance = collVec.magnitude;
				float moveDistance = _PCBlockCollider.radius + 1f - distance;
				if( moveDistance > 0 )
				{
					collVec.y = 0;
					collVec.Normalize();
					_localPCController.MoveToDirByLength( collVec, ( -1f * ( _PCBlockCollider.radius * Time.deltaTime ) ) );				
				}
			}
		}
	}

	/// <summary>
	/// Handles hits only when the local PC is the attacker. It shakes the camera and spawns a hit
	/// effect 3 units in front of the attacker, turned back toward the attacker. It then returns
	/// false so the default hit handling is skipped; any other attacker returns true.
	/// </summary>
	public override bool Process_CustomHitNotify( Transform attacker, TorchCharacterController.HitStatusAttr applyAttr, TorchCharacterController.DamageType damageType )
	{
		if( ObjectManager.Instance.GetLocalPC() == attacker )
		{
			_camController.AddCamShake_iTweenPath( "CriticalX2", 0.5f, 0, false );
			float attackerHeight = 3.5f;
			if( _isPCMeleeClass == true )
				attackerHeight = 2.5f;
			Vector3 effectPos = 3f * attacker.forward + attackerHeight * Vector3.up;
			Vector3 effectDirection = transform.position - attacker.position;
			effectDirection.y = 0;
			// Kunoichi attackers use the second hit effect in the global list; all others use the
			// first.
			int effectIndex = 0;
			{
				TorchCharacterController attackerChar = attacker.GetComponent< TorchCharacterController >();
				if( null != attackerChar )
				{
					TorchRaceContext.eRaceID objRaceId = attackerChar.GetObjectType();
					if( objRaceId == TorchRaceContext.eRaceID.e_Kunoichi )
						effectIndex = 1;
				}
			}

			Transform hitEffect = Instantiate( TorchGlobalPrefabs.Instance._hitEffectList[effectIndex], 
				attacker.position + effectPos, Quaternion.LookRotation( ( -1f * effectDirection ) ) ) as Transform;

			if( null != hitEffect )
			{
				hitEffect.localScale = 1.25f * Vector3.one;
			}

			return false;	// 기존 처리는 하지 못하게 하기.
		}

		return true;
	}

	// 흡장 디버프는 안건다.
	public override bool Process_CustomDebuff( TorchCharacterController.DebuffType debuffType, float duration )
	{
		// True for every debuff type and duration; neither argument is read.
		return true;
	}

	/// <summary>
	/// Casts a ray from the local PC, raised by the phase height offset, toward the boss against
	/// the character and mob layers. With a hit, the number is placed at the hit point, stacked 0.5
	/// higher per damageSeqIndex. Example: index 2 with offset 1 puts it 2 units above. Without a
	/// hit, it goes 3 units in front of the PC at the same height.
	/// </summary>
	public override bool DisplayCustomHitDamage( Transform hitDamage, int damageSeqIndex )
	{
		Vector3 camToBossVec = transform.position - _localPCController.transform.position;
		RaycastHit hit;
		float displayHeightLowerOffset = 0f;
		if( _aiController.aiContext._currPhaseIndex == 0 )
			displayHeightLowerOffset = _phase1UIDamageDisplayHeightOffset + ( _isPCMeleeClass ? 0 : 0.5f );
		else
			displayHeightLowerOffset = _phase2UIDamageDisplayHeightOffset + ( _isPCMeleeClass ? 0 : 0.5f );

		if( true == Physics.Raycast( _localPCController.transform.position + displayHeightLowerOffset * Vector3.up, camToBossVec.normalized, out hit, camToBossVec.sqrMagnitude, TorchCharacterController.charMobLayerMask ) )
		{
			if( _aiController.aiContext._currPhaseIndex == 0 )
			{
				if( ( hit.point - transform.position ).x > 0f ) // BOSS 기준으로 X축 위치 비교
				{
					hitDamage.position = hit.point + ( ( 0.5f * damageSeqIndex ) + displayHeightLowerOffset ) * Vector3.up + _phase1UIDamageDisplaySideOffset * Vector3.right;
				}
				else
				{
					hitDamage.position = hit.point + ( ( 0.5f * damageSeqIndex ) + displayHeightLowerOffset ) * Vector3.up + _phase1UIDamageDisplaySideOffset * Vector3.left; ;
				}
			}
			else
			{
				// Later phases resize the text and pull it back toward the player by a fraction of
				// the PC-to-boss vector.
				SpriteText damageText = hitDamage.GetComponent< SpriteText >();
				damageText.SetCharacterSize( _phase2UIDamageDisplayFontSize );
				hitDamage.position = hit.point + ( ( 0.5f * damageSeqIndex ) + displayHeightLowerOffset ) * Vector3.up - ( _phase2UIDamageDisplayFrontOffset * camToBossVec );
			}

			return true;
		}

		hitDamage.position = _localPCController.transform.position + 3f * _localPCController.transform.forward + ( ( 0.5f * damageSeqIndex ) + displayHeightLowerOffset ) * Vector3.up;

		return true;
	}

	protected override void Update()
	{
		base.Update();

		// 싱글던전일 때는 PC HP 상황에 따라 바로 트랜지션시키기.
		if( JDConfig.Instance.IsSingleNormal() &&
			_aiController.aiContext._currPhaseIndex == 0 &&
			( ( float )_aiController._currHP / ( float )_aiController._MaxHP ) < 0.9f )
		{
			_aiController.StartPhaseTransit( 1, _customIntroDuration );
		}
	}

	/// <summary>
	/// Resets the visible meshes to the phase 0 set for the flee cut scene.
	/// </summary>
	protected override void startFleeCutScene()
	{
		SetMeshAccordingToPhase( 0 );
	}
}
