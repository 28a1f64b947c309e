/*
 * Drives a multi-phase boss raid opponent: it gathers phase-specific meshes at start, switches
 * colliders, scale and camera as the AI controller enters and leaves phases 0, 1 and 2, and
 * adjusts its body during attacks. Phase changes arrive through Process_BossRaidPhaseChange, which
 * stores the server notice that EndPhaseTrans later uses to place every character. StartAttack,
 * CancelAttack and EndAttack share the PC block collider radius and the capsule radius, so a
 * widened value set when an attack starts is restored when it ends or is cancelled. Every frame,
 * LateUpdate pushes the local PC out of the block sphere, and Update forces the phase 1 transition
 * in single normal mode.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_Krogoth : TorchAIStrategy_Bossraid {
	/// <summary>
	/// Offsets for placing floating damage numbers; phase 1 shifts them sideways, later phases pull
	/// them toward the local PC.
	/// </summary>
	public float 	_phase1UIDamageDisplayHeightOffset = 0f;
	public float 	_phase1UIDamageDisplaySideOffset = 0f;
	public float	_phase2UIDamageDisplayHeightOffset = 0f;
	public float	_phase2UIDamageDisplayFrontOffset = 0f;
    public float    _phase2UIDamageDisplayFontSize = 1f;

	/// <summary>
	/// Capsule radii; the root-motion value is used only for root-motion attacks from phase index 1
	/// on.
	/// </summary>
	public float	_phase1ColliderRadius;
	public float	_phase2ColliderRadius;
	public float	_phase2RootMotionColliderRadius;
	
	/// <summary>
	/// Sphere whose radius sets how close the local PC may come; LateUpdate reads it and attacks
	/// resize it.
	/// </summary>
	public Transform _PCBlockCollision = null;
	public float	_phase1PCBlockColliderRadius;
	public float	_phase2PCBlockColliderRadius;
	public float	_phase2WormHolePCBlockColliderRadius;
	
	/// <summary>
	/// Scales applied when a phase transition ends; during the transition the scale is Vector3.one.
	/// </summary>
	public Vector3	_phase1Sacle;
	public Vector3	_phase2Sacle;
	
	private Quaternion _phase1Rot = Quaternion.identity; // 1페이즈에서 회전한 각도
	
	public Transform _groundSpikeEffect = null;
	public Transform _warningEffect = null;

	/// <summary>
	/// Animation names for which a cancelled or finished attack moves the boss down to y -300 and
	/// turns its collider off.
	/// </summary>
	private string[] _hideSkillList = new string[] { "skill_hide", "skill_jumpattack", "skill_rush", "skill_specialbeam_Fire", "skill_specialbeam_Ice", 
		"skill_specialbeam_Poison", "skill_specialbeam_Lightning", "skill_wormhole", "skill_hide_worm" };

	/// <summary>
	/// Camera values copied into the camera controller by setCamera when phases 0 and 1 or 2 end.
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
	public CameraSetting _phase1CameraSetting;
	public CameraSetting _phase2CameraSetting;


	public Renderer _bodyRenderer = null;
	public Material _awakenMaterial;

	protected obritia.Game.BossRaidPhaseNoti _phaseNoti;

	private TorchPCLocalController _localPCController = null;
	private SphereCollider _PCBlockCollider = null;

	/// <summary>
	/// Decides the extra hit effect height and the damage text height offset for the local player.
	/// </summary>
	private bool _isPCMeleeClass;

	protected override void Start()
	{
		base.Start();

		_localPCController = ObjectManager.Instance.GetLocalPCController();
		// Made a trigger, so the PC is kept out by the push in LateUpdate rather than by physics.
		_PCBlockCollider = _PCBlockCollision.GetComponent<SphereCollider>();
		_PCBlockCollider.isTrigger = true;
		
		if (null != _localPCController) {
			TorchRaceContext.eRaceID raceID = _localPCController.GetObjectType();
			_isPCMeleeClass = TorchRaceContext.IsUserMeeleRace(raceID);
		}
		
		// Each configured root name is matched against objects tagged PhaseMesh; only the first
		// object with that name is added.
		foreach (PhaseSpecificVisibleInfo visibleInfo in _phaseVisibleInfos) {
			foreach (string meshRootName in visibleInfo.objRootNames) {
				if (false == string.IsNullOrEmpty(meshRootName)) {
					GameObject[] objRoots = GameObject.FindGameObjectsWithTag("PhaseMesh");
					foreach (GameObject objRoot in objRoots) {
						if (objRoot.name == meshRootName) {
							visibleInfo.objRoots.Add(objRoot);
							break;
						}
					}
				}	
			}
		}
		
		// Every phase mesh starts inactive; phase handling turns the right ones on later.
		GameObject[] allPhaseMeshRoots = GameObject.FindGameObjectsWithTag("PhaseMesh");
		foreach (GameObject objRoot in allPhaseMeshRoots) {
			objRoot.gameObject.SetActiveRecursively(false);
		}


		// Skipping the intro shortens the phase 0 transition to 2.
		if (BossRaidContext.Instance.SkipIntro)
			_customIntroDuration = 2;

		// An awakened raid skips the phase 0 transition and only swaps the body material and
		// re-collects the skinned meshes.
		if (false == BossRaidContext.Instance.IsAwaken()) {
			_aiController.StartPhaseTransit(0, _customIntroDuration);
		}
		else
		{
			_bodyRenderer.material = _awakenMaterial;
			_aiController.CollectAllSkinnedMeshes();
		}

		_aiController._uiDamageDisplayPos = Vector3.up;
	} 
	
	/// <summary>
	/// True once Start has found the local PC controller.
	/// </summary>
	public bool IsStarted()
	{
		if (null != _localPCController)
			return true;
		return false;
	}
	
	/// <summary>
	/// Places the boss and the other characters where the last phase notice says; it reads the
	/// notice stored by Process_BossRaidPhaseChange, so that must have run first.
	/// </summary>
	private void SetBossRaidCharPositions()
	{
		if (false == JDConfig.Instance.IsServerControl()) {
			return;
		}

		foreach (obritia.Game.BossRaidPhaseNoti.Position pinfo in _phaseNoti.positions) {
			Vector3 endPos = Network.ToVector(pinfo.pos);
			TorchCharacterController controller = null;

			// An entry with the boss's own id uses this AI controller; others are looked up by id
			// and skipped if not found.
			if (pinfo.objectId == _phaseNoti.objectId) {
				controller = _aiController;
			}
			else {
				Transform objTr = ObjectManager.Instance.FindObject(pinfo.objectId);
				if (null != objTr) {
					controller = objTr.GetComponent<TorchCharacterController>();
				}
			}

			if (null != controller) {
				controller.SetPositionForcely(endPos, (false == controller.IsDeadReserved()), false);
				controller.transform.rotation = Quaternion.Euler(0, pinfo.rot_y, 0);

				// Only the local PC's new position and rotation are sent back to the server.
				if (controller.transform == ObjectManager.Instance.GetLocalPC()) {
					Network.Instance.SendSyncPosRotReq(controller.GetObjectId(), endPos, controller.transform.rotation, false);
				}
			}
		}
	}
	
	public void Process_BossRaidPhaseChange(obritia.Game.BossRaidPhaseNoti phaseNoti) {
		_phaseNoti = phaseNoti;
        int phaseIndex = (int)phaseNoti.phaseIndex;
		
		// A negative intro duration is passed through unchanged; any other value gives a 0.25
		// transition.
		_aiController.StartPhaseTransit(phaseIndex, (_customIntroDuration<0 ? _customIntroDuration : 0.25f));
	}
		
	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
        // In single normal mode the boss is put at a fixed point (0, 0, -65); for attack_01 it
        // also turns toward its main target over the attack's rotation time.
        if (JDConfig.Instance.IsSingleNormal()) {
            Vector3 forwardDir = transform.position;
            transform.position = new Vector3(0f, 0f, -65f);
            
            if (ctx.attackAnim.name == "attack_01") {
                Transform mainTarget = _aiController.GetMainTarget();
                Quaternion endRot = Quaternion.LookRotation((mainTarget.position-transform.position).normalized);
                StartCoroutine(process_rotate(ctx.attackRotationTime, endRot));
            }
        }
        else {
            // Otherwise only the height is reset to 0 before snapping to the floor.
            Vector3 targetPos = transform.position;
            transform.position = new Vector3(targetPos.x, 0f, targetPos.z);
            _aiController.SetOnFloor();
        }
		
		// Collider handling per animation: spawn_worm_hide moves the body to y -300, the jump
		// attack turns the collider off, and all others turn it back on.
		if (ctx.attackAnim.name == "spawn_worm_hide") {
			transform.position = new Vector3(transform.position.x, -300, transform.position.z);
		}
		else if (ctx.attackAnim.name == "skill_jumpattack") {
			this.gameObject.GetComponent<Collider>().enabled = false;
		}
		else {
			this.gameObject.GetComponent<Collider>().enabled = true;
		}

		if (ctx.attackAnim.name == "skill_wormhole") {
			// The wormhole radius lasts until CancelAttack or EndAttack set the phase 2 radius
			// again.
			_PCBlockCollider.radius = _phase2WormHolePCBlockColliderRadius;	
		}

		// From phase index 1 on, root-motion attacks get their own capsule radius.
		if (_aiController.aiContext._currPhaseIndex >= 1) {
			CapsuleCollider c = transform.GetComponent<CapsuleCollider>();
			if (null != c) {
				if (ctx.isRootMotion)
					c.radius = _phase2RootMotionColliderRadius;
				else
					c.radius = _phase2ColliderRadius;
			}
		}
	}

	/// <summary>
	/// A boss marked for death is left as it is.
	/// </summary>
	public override void CancelAttack(Transform currTarget)
	{
		if (_aiController.IsDeadReserved()) {
			return;
		}

		TorchMobAIController.AttackContext ctx = _aiController._currAttackContext;

		if (isHideSkill(ctx)) {
			transform.position = new Vector3(transform.position.x, -300, transform.position.z);
			this.gameObject.GetComponent<Collider>().enabled = false;
		}		
		if (ctx.attackAnim.name == "skill_wormhole") {
			_PCBlockCollider.radius = _phase2PCBlockColliderRadius;	
		}

		// Puts back the normal phase 2 radius after a root-motion attack, but only from phase
		// index 2.
		if (_aiController.aiContext._currPhaseIndex >= 2) {
			if (ctx.isRootMotion) {
				CapsuleCollider c = transform.GetComponent<CapsuleCollider>();
				if (null != c) {
					c.radius = _phase2ColliderRadius;
				}
			}
		}
	}
	
	public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		// attack_01 returns early, so none of the resets below run for it; in single normal mode
		// the boss turns back to the identity rotation.
		if (ctx.attackAnim.name == "attack_01") {
		    if (JDConfig.Instance.IsSingleNormal()) {
                Quaternion endRot = Quaternion.identity;
                StartCoroutine(process_rotate(ctx.attackRotationTime, endRot));
		    }
			return;
		}

		if (isHideSkill(ctx)) {
			transform.position = new Vector3(transform.position.x, -300, transform.position.z);
			this.gameObject.GetComponent<Collider>().enabled = false;
		}		
		
		if (ctx.attackAnim.name == "skill_wormhole") {
			_PCBlockCollider.radius = _phase2PCBlockColliderRadius;	
		}

		if (_aiController.aiContext._currPhaseIndex >= 2) {
			if (ctx.isRootMotion) {
				CapsuleCollider c = transform.GetComponent<CapsuleCollider>();
				if (null != c) {
					c.radius = _phase2ColliderRadius;
				}
			}
		}
	}

	/// <summary>
	/// Returns false for a null context or animation, otherwise whether the animation name is in
	/// _hideSkillList.
	/// </summary>
	bool isHideSkill(TorchMobAIController.AttackContext ctx)
	{
		if (null == ctx || null == ctx.attackAnim) {
			return false;
		}

		foreach (string skillName in _hideSkillList) {
			if (ctx.attackAnim.name == skillName) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Turns at most 180 degrees per second until the time runs out; with 0.5 seconds the turn
	/// reaches at most 90 degrees, so a larger gap is left unfinished.
	/// </summary>
	IEnumerator process_rotate(float rotationTime, Quaternion targetRot) {
		while(rotationTime > 0) {
			rotationTime -= Time.deltaTime;
			
			transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, 180f*Time.deltaTime);
			
			yield return null;
		}
	}

	public override void StartPhaseTrans(TorchMobAIController.PhaseTransContext ctx)
	{
		// Meshes are chosen for the phase the controller has already switched to.
		SetMeshAccordingToPhase(_aiController.aiContext._currPhaseIndex);

		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();		
		if (null != localPC) {
			localPC.ResetJoystickState();
			localPC.ResetSkillBtnState();
		}

		// Phases 0, 1 and 2 each set scale one, collider radii and the PC block radius first; if
		// DoSkipIntroWhiteOut returns true or the cinematic is not in FollowMaxCam mode, the
		// camera and player hiding steps are skipped.
		if (_aiController.aiContext._currPhaseIndex == 0) {
			transform.localScale = Vector3.one;
			
			// Boss enchant를 보여준다.
			showBossEnchantIcons();

			_phase1Rot = transform.rotation;
			_aiController.EnableDynamicShadow(false);
			this.gameObject.GetComponent<Collider>().enabled = true;
			
			CapsuleCollider c = transform.GetComponent<CapsuleCollider>();
			if (null != c) {
				c.radius = _phase1ColliderRadius;
			}

			_PCBlockCollider.radius = _phase1PCBlockColliderRadius;

			if (DoSkipIntroWhiteOut())
				return;				

			if (_phase1TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam)
				return;
			
			_phase1TransitCinematic._context_FollowMaxCam._baseObj = transform;
			_phase1TransitCinematic._context_FollowMaxCam._overridePCPos = false;
			_camController.ChangeCamMode_FollowMaxCam(_phase1TransitCinematic._context_FollowMaxCam);
			
			ShowPlayersInPhaseTrans(false);
		}
		else if (_aiController.aiContext._currPhaseIndex == 1) {
			transform.localScale = Vector3.one;
			
			CapsuleCollider c = transform.GetComponent<CapsuleCollider>();
			if (null != c) {
				c.radius = _phase2ColliderRadius;
			}

			_PCBlockCollider.radius = _phase2PCBlockColliderRadius;

			if (DoSkipIntroWhiteOut())
				return;				

			if (_phase2TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam)
				return;
			
			_phase2TransitCinematic._context_FollowMaxCam._baseObj = transform;
			_phase2TransitCinematic._context_FollowMaxCam._overridePCPos = false;
			_camController.ChangeCamMode_FollowMaxCam(_phase2TransitCinematic._context_FollowMaxCam);
			
			ShowPlayersInPhaseTrans(false);
		}
		else if (_aiController.aiContext._currPhaseIndex == 2) {

			// Phase 2 also closes any loading page still shown and, once its cinematic has begun,
			// shows the awaken banner.
			GameObject loadingObj = TorchLoadingManager.Instance.GetCurrLoadingPage();
			if (null != loadingObj) {
				LoadingController loading = loadingObj.GetComponent<LoadingController>();
				if (null != loading)
					loading.HideLoadingPage();
			}

			transform.localScale = Vector3.one;
			
			this.gameObject.GetComponent<Collider>().enabled = true;
			
			// Boss enchant를 보여준다.
			showBossEnchantIcons();
			
			_aiController.EnableDynamicShadow(false);
			
			CapsuleCollider c = transform.GetComponent<CapsuleCollider>();
			if (null != c) {
				c.radius = _phase2ColliderRadius;
			}

			_PCBlockCollider.radius = _phase2PCBlockColliderRadius;

			if (DoSkipIntroWhiteOut())
				return;				

			if (_phase3TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam)
				return;
			
			_phase3TransitCinematic._context_FollowMaxCam._baseObj = transform;
			_phase3TransitCinematic._context_FollowMaxCam._overridePCPos = false;
			_camController.ChangeCamMode_FollowMaxCam(_phase3TransitCinematic._context_FollowMaxCam);
			
			ShowPlayersInPhaseTrans(false);

			BossRaidContext.Instance.ShowAwakenBanner();
		}
	}
	
	/// <summary>
	/// Does nothing without a camera controller; otherwise it copies every field and then rebuilds
	/// the view so the new values take effect together.
	/// </summary>
	void setCamera(CameraSetting cameraSetting)
	{
		if (null != _camController) {
			Camera.main.fieldOfView = cameraSetting._fov;		
			_camController._sphericalFrontAngle = cameraSetting._sphericalFrontAngle;
			_camController._sphericalUpAngle = cameraSetting._sphericalUpAngle;
			_camController._cameraFocusOffset = cameraSetting._cameraFocusOffset;		
			_camController._minDistance = cameraSetting._minDistance;		
			_camController._maxDistance = cameraSetting._maxDistance;
			_camController._distance = cameraSetting._distance;
			_camController.ChangeCameraView();
		}
	}

	public override void EndPhaseTrans()
	{
		// Meshes of the ending phase's cinematic are removed before the scale and camera change.
		DestroyMeshAfterCinematic(_aiController.aiContext._currPhaseIndex);

		if (_aiController.aiContext._currPhaseIndex == 0) {
			transform.localScale = _phase1Sacle;

			ShowPlayersInPhaseTrans(true);

			_aiController.aiContext._doNotFaceMainTarget = true;
			if (null != _camController) {
				_camController.ChangeCamMode_FacingEnemy_Always(transform);
				setCamera(_phase1CameraSetting);
			}
		}
		else if (_aiController.aiContext._currPhaseIndex == 1 || _aiController.aiContext._currPhaseIndex == 2) {
			transform.localScale = _phase2Sacle;
			SetBossRaidCharPositions();

			ShowPlayersInPhaseTrans(true);

			_aiController.aiContext._doNotFaceMainTarget = true;
			if (null != _camController) {
				_camController.ResetFollowMaxCamState();
				_camController.SetDefaultCamMode();
				_camController.SetTarget(ObjectManager.Instance.GetLocalPC());
				setCamera(_phase2CameraSetting);
			}

			if (null != _PCBlockCollision) {
				_PCBlockCollision.gameObject.SetActiveRecursively(true);
			}
		}
	}
	
	/// <summary>
	/// While the boss is not in its attack state, a local PC closer than radius + 1 to the sphere
	/// centre is moved along the flat PC-to-boss direction by a negative length of radius times
	/// frame time; with radius 4 and distance 3, 4 + 1 - 3 = 2 &gt; 0 so it moves.
	/// </summary>
	void LateUpdate()
	{
		if (null != _PCBlockCollider && _aiController.aiState != TorchMobAIController.AIState.AckEnemy_Attack) {
			Vector3 targetToPC = transform.position + _PCBlockCollider.center - _localPCController.transform.position;
			float distance = targetToPC.magnitude;
			float torelance = (_PCBlockCollider.radius + 1) - distance;
			if (torelance > 0) {
				targetToPC.y = 0;
				targetToPC.Normalize();
				
				_localPCController.MoveToDirByLength(targetToPC, -1f*_PCBlockCollider.radius*Time.deltaTime);
			}
		}		
	}
	
	public override bool Process_CustomHitNotify(Transform attacker, TorchCharacterController.HitStatusAttr applyAttr, TorchCharacterController.DamageType damageType)
	{		
		// Only hits from the local PC are handled here; returning false skips the default
		// handling, any other attacker gets true.
		if (ObjectManager.Instance.GetLocalPC() == attacker) {
			_camController.AddCamShake_iTweenPath("CriticalX2", 0.5f);

			// The effect appears 3 units ahead of the attacker and 2.5 (melee) or 3.5 up, facing
			// back along the flattened boss direction; Kunoichi attackers use effect index 1.
			float heightOffset = _isPCMeleeClass ? 2.5f : 3.5f;
			Vector3 hittingEffectOffset = 3*attacker.forward + heightOffset*Vector3.up;

			Vector3 attackerToBoss = transform.position - attacker.position;
			attackerToBoss.y = 0;
			
			int hitEffectIndex = 0;
			TorchCharacterController attackerAI = attacker.GetComponent<TorchCharacterController>();
			if (null != attackerAI) {
				TorchRaceContext.eRaceID attackerRaceID = attackerAI.GetObjectType();
				if (TorchRaceContext.eRaceID.e_Kunoichi == attackerRaceID) {
					hitEffectIndex = 1;
				}
			}
			
			Transform hittingParticle = GameObject.Instantiate(TorchGlobalPrefabs.Instance._hitEffectList[hitEffectIndex], 
				attacker.position+hittingEffectOffset, Quaternion.LookRotation(-1*attackerToBoss)) as Transform;

			if (null != hittingParticle) {
				hittingParticle.localScale = 1.25f*Vector3.one;
			}

			return false;
		}
		return true; // default 처리 진행
	}
	
	public override bool Process_CustomDebuff(TorchCharacterController.DebuffType debuffType, float duration)
	{
		return true;
	}
	
	/// <summary>
	/// Always returns true, so the damage text is placed here.
	/// </summary>
	public override bool DisplayCustomHitDamage(Transform hitDamage, int damageSeqIndex)
	{
		// Hittext를 adjust한다.
		RaycastHit hitInfo;
		Vector3 krogothToLocalPC = transform.position - _localPCController.transform.position;
				
		// Ranged players get 0.5 more height; with a phase offset of 1 that gives 1.5.
		float heightOffset = 0f;
		if (0 == _aiController.aiContext._currPhaseIndex) {
			heightOffset = _phase1UIDamageDisplayHeightOffset + (_isPCMeleeClass ? 0f : 0.5f);			
		}
		else {
			heightOffset = _phase2UIDamageDisplayHeightOffset + (_isPCMeleeClass ? 0f : 0.5f);			
		}
		
		// A ray from the local PC toward the boss on the character and mob layers finds where to
		// anchor the text.
		if (Physics.Raycast(_localPCController.transform.position + heightOffset*Vector3.up, krogothToLocalPC.normalized, out hitInfo, krogothToLocalPC.sqrMagnitude, 
			TorchCharacterController.charMobLayerMask)) {
			if (0 == _aiController.aiContext._currPhaseIndex) {
				// Phase 0 shifts the text right or left by which side of the boss the hit point
				// lies on along x.
				if ((hitInfo.point - transform.position).x > 0) {
					hitDamage.position = hitInfo.point + (0.5f*damageSeqIndex + heightOffset)*Vector3.up + _phase1UIDamageDisplaySideOffset*Vector3.right;
				}
				else {
					hitDamage.position = hitInfo.point + (0.5f*damageSeqIndex + heightOffset)*Vector3.up + _phase1UIDamageDisplaySideOffset*Vector3.left;
				}
			}
			else {
                SpriteText damageText = hitDamage.GetComponent<SpriteText>();
                damageText.SetCharacterSize(_phase2UIDamageDisplayFontSize);
				// Each damage sequence index raises the text 0.5; index 2 with height offset 1.5
				// gives 2.5 above the hit point.
				hitDamage.position = hitInfo.point + (0.5f*damageSeqIndex + heightOffset)*Vector3.up - _phase2UIDamageDisplayFrontOffset*krogothToLocalPC;
			}
			return true;
		}
			
		// Without a hit the text is put 3 units in front of the local PC.
		hitDamage.position = _localPCController.transform.position + 3*_localPCController.transform.forward + 
			(0.5f*damageSeqIndex + heightOffset)*Vector3.up;

		return true;
		
	}

	protected override void Update() {
        base.Update();
		
        if (JDConfig.Instance.IsSingleNormal()) {
            // Below 90% health in phase 0, e.g. 850 / 1000 = 0.85, single normal mode starts the
            // phase 1 transition.
            if (_aiController.aiContext._currPhaseIndex == 0 && ((float)_aiController._currHP)/((float)_aiController._MaxHP) < 0.9f) {
                _aiController.StartPhaseTransit(1, _customIntroDuration);
            }
        }		
	}

	protected override void startFleeCutScene()
	{
		SetMeshAccordingToPhase(0);
	}
}
