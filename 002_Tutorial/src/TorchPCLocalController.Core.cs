/*
 * Drives the locally controlled player character. Update gates all per-frame work: it stops when
 * time is paused, when play is stopped, or before init. It then advances play time and cooldowns,
 * handles input, buffs and movement, and handles death under server control. Rage mode builds from
 * combo counts (AddRageCount), is turned on by SetActivateRageMode, and drains through
 * UpdateRageStatus; Process_RagePush times the push, the effect and the invincibility.
 * Animation-event callbacks read the selected skill and current combo index to play sounds, blur
 * and effects. Melee hit detection fills the shared _currHitDetects list. Projectile helpers copy
 * combo data into a shared context and choose a target point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PridaRix;

public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
	/// <summary>
	/// Unity calls this during CharacterController moves. It only reacts while running. A hit on
	/// the dynamic-obstacle or vertical-collision layer marks the move as stuck and keeps the hit
	/// for the movement code.
	/// </summary>
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (_charState != eCharState.e_Move_Running)
			return;
		
		if (hit.gameObject.layer == bgDynamicObstacleLayer|| hit.gameObject.layer == bgVericalCollisionLayer)
		{
			// While the path is being adjusted, a contact that barely moved (under 0.01 units)
			// restores the previous position instead of flagging a stuck state.
			if (move_path_behaviour._isMoveAdjusting && hit.moveLength < 0.01f)
			{
				transform.position = _prevPos;
				return;
			}
			
			_moveStucked = true;
			_colliderHit = hit;
		}
	}
	
	#region Cinematic mode management	
	#region IsometricCameraController.CameraCinematicInterface method	
	/// <summary>
	/// Clears whichever state is active before the base class plays the cinematic clip. Only the
	/// first matching state is handled, in the order hit, attack, moving.
	/// </summary>
	public override void PlayCinematicAnim(string animName, float animSpeed, Vector3 pos, Quaternion rot, AnimationClip animClipToQueue = null)
	{
		if (IsHitState())
		{
			// The string overload only stops a coroutine that was started by name, which is how
			// Process_PCHit is run.
			StopCoroutine("Process_PCHit");
			ResetPCHitState(false);
		}
		else if (IsAttackState())
		{
			ResetAttackState(0f);
		}
		else if (IsMovingState())
		{
			// Zero speed with the destination set to the cinematic position halts path movement.
			// Zeroing the idle and run weights keeps them from blending into the cinematic clip.
			move_path_behaviour._moveSpeed = 0f;
			move_path_behaviour._moveDestPos = pos;
			
			AnimationState tempAnimState;
			tempAnimState = GetComponent<Animation>()[_animContext.idleAnim.name];
			tempAnimState.weight = 0f;
			tempAnimState = GetComponent<Animation>()[_animContext.runAnim.name];
			tempAnimState.weight = 0f;
		}
		
		base.PlayCinematicAnim(animName, animSpeed, pos, rot, animClipToQueue);
	}
	
	/// <summary>
	/// Works like PlayCinematicAnim, but only when forceIdle is set. It passes true to
	/// ResetPCHitState and cross-fades to idle with StopAll, using the village idle when
	/// applyVillageAnim is set, before the base class moves the character.
	/// </summary>
	public override void SetPositionForcely(Vector3 pos, bool forceIdle = true, bool applyVillageAnim = false)
	{
		if (forceIdle)
		{
			if (IsHitState())
			{
				StopCoroutine("Process_PCHit");
				ResetPCHitState(true);
			}
			else if (IsAttackState())
			{
				ResetAttackState(0f);
			}
			else if (IsMovingState())
			{
				move_path_behaviour._moveSpeed = 0f;
				move_path_behaviour._moveDestPos = pos;
			}
			
			GetComponent<Animation>().CrossFade(applyVillageAnim? _animContext._villageAnimContext._idleAnim.name : _animContext.idleAnim.name, 0.1f, PlayMode.StopAll);
		}
		
		base.SetPositionForcely(pos, forceIdle, applyVillageAnim);	
	}
	#endregion
	#endregion
	
	#region Cores of Life-cycle
	void Update()
	{
		// A time scale near zero counts as paused, so even cooldowns and play time stop advancing.
		if (Time.timeScale < 0.01f)
			return;
		
		if (JDConfig.Instance.IsStopPlaying)
			return;


		// Until initialisation finishes, the only work done is keeping the idle animation playing.
		if (!_inited)
		{
			UpdateIdleAni();
			return;
		}


		// Play time accrues only in these modes, and only while the player is not marked for
		// death, the game has not ended or paused, and the campaign timer is on.
		if (JDConfig.Instance.IsSingleNormal() ||JDConfig.Instance.IsCrack() || JDConfig.Instance.IsDailyDungeon() || JDConfig.Instance.IsLabyrinthOrTowerRoom() )
		{
			if (!IsDeadReserved())
			{
				if (!CampaignManager.Instance.IsEndGame && !CampaignManager.Instance.IsPauseGame && CampaignManager.Instance._timer)
				{
					CampaignManager.Instance.PlayTime += Time.deltaTime;
				}
			}
		}
		
		// Cooldowns tick before the cinematic check below, so they keep running during cinematics
		// while input and movement do not.
		UpdateSkillCoolTimes();
		UpdatePotionCoolTimes();
		
		#region shake camera
		if (_camController != null)
		{
			if (_camController.IsInCinematicMode())
			{
				return;
			}
		}
		#endregion
		
		if (_charState == eCharState.e_Dead)
			return;
		
		// Once the death animation has played under server control, the death coroutine is stopped
		// and started again. This restarts it from the beginning on every frame the condition
		// holds, and input is skipped.
		if (_isDeadAnimPlayed && JDConfig.Instance.IsServerControl())
		{
			_isWaitForRingOut = _isDeadAnimPlayedRingOut;
			StopCoroutine("Process_PCDeath");
			StartCoroutine("Process_PCDeath");
		}
		else
		{
			#region touch and keyboard inputs
			UpdateInput();
			#endregion
			
			UpdateItemAbnormal();
			
			#region buff cooltime, duration management
			UpdateSkillBuffStates();
			#endregion
			
			// Attacks and hit reactions pin the character in place, facing its current forward
			// direction.
			if (IsAttackState() || IsHitState())
			{
				move_path_behaviour._moveSpeed = 0f;
				move_path_behaviour._moveDirection = transform.forward;
			}
			else
			{
				UpdateIdleAni();
				
				#region 클라이언트가 서버에 위치 패킷을 보낼때 자동으로 처리하기 때문에 클라이언트측에서 본인이 이동중이면 직접 처리할 필요없음.
				// Movement is skipped only when the character is auto-controlled outside server
				// control.
				if(!IsAutoControl() || JDConfig.Instance.IsServerControl())
				{
					move_path_behaviour.UpdateMovement();
				}
				#endregion
			}
		}
	}
	/// <summary>
	/// Re-plays idle whenever its weight has faded below 0.1 while the state is idle. A
	/// move-to-idle transition or a hit reaction in progress suppresses this, so those blends are
	/// not cut off.
	/// </summary>
	public void UpdateIdleAni()
	{
		if (_charState == eCharState.e_Idle)
		{
			Animation charAnim = GetComponent<Animation>();
			if (charAnim != null)
			{			
				if (charAnim[_idleAnim.name].weight < 0.1f && !_isMoveToIdleTransit && !_isHitReacting)
				{
					GetComponent<Animation>().CrossFade(_idleAnim.name, 0.1f, PlayMode.StopAll);
				}
			}
		}
	}
	#endregion
	
	#region Core method
	/// <summary>
	/// The rage button is hidden on every call. In solo PVP (and not single normal mode), rage runs
	/// the rage melee skill, starts the push, tells the server and returns. Otherwise activation
	/// applies the speed modifier, switches to the rage camera and starts the push. Deactivation
	/// here only clears readiness and RageActive; _isRageMode is cleared by ResetRageStatus.
	/// </summary>
	public void SetActivateRageMode(bool activate = true)
	{
		if (_uiController != null)
		{
			if(_uiController._rageModeBtn != null)
				_uiController._rageModeBtn.gameObject.SetActive(false);
		}

		if (!JDConfig.Instance.IsSingleNormal() && JDConfig.Instance.IsPVP_Solo()){

				StopCoroutine("ProcessSkillAttack_Melee");
				StartCoroutine("ProcessSkillAttack_Melee", _rageSkillIndex);
				
				if (activate)
				{
					_isRageMode = true;
					_charStatController.RageActive = true;
				}
				else
				{
					_isRageModeReady = false;
					_charStatController.RageActive = false;
				}
				
				StopCoroutine("Process_RagePush");
				StartCoroutine("Process_RagePush", _rageCinematic._camAnim.length);
				Network.Instance.SendRageReq(activate);   // the other player sees it (Network.OnMessage_RageReq)
				return;
		}
		

		if (activate)
		{
			SetSpeedModifier((float)_RAGE_MODE_SPEEDMODIFIER);
				
			_isRageMode = true;
			_charStatController.RageActive = true;
			
			_rageCinematic._baseObj = transform;
			// The current field of view is stored so the rage camera starts from what the player
			// sees now.
			_rageCinematic._cameraFOV = Camera.main.fieldOfView;
			_rageCinematic._isUsingOverlayBlend = true;
			_rageCinematic._overridePCPos = true;
			_rageCinematic._applyCamDataAdditive = true;
			
			_camController.ChangeCamMode_FollowMaxCam(_rageCinematic);
			
			StopCoroutine("Process_RagePush");
			StartCoroutine("Process_RagePush", _rageCinematic._camAnim.length);
		}
		else
		{
			_isRageModeReady = false;
			_charStatController.RageActive = false;
		}
	}
	
	/// <summary>
	/// Timeline with rageAnimLength 2.0 and a push delay of 0.3: invincible at 0, push at 0.3, rage
	/// effect at 0.86, invincibility ends at 2.0. If rage has ended by 0.86, everything resets at
	/// that point and invincibility is dropped at once.
	/// </summary>
	IEnumerator Process_RagePush(float rageAnimLength)
	{
		_isInvincible = true;
		
		yield return new WaitForSeconds(_rageModePushDelay);

		#region push and stun
		// Every character or mob within 5 units gets a push-hit with no damage, except objects of
		// the Ladder type.
		Collider[] cols = Physics.OverlapSphere(transform.position, 5f, charMobLayerMask);
		foreach (Collider mobCol in cols)
		{
			Vector3 dirToTarget = mobCol.transform.position - transform.position;
			// The height difference is dropped so the push angle passed below is a pure horizontal
			// yaw from the player to the target.
			dirToTarget.y = 0f;
			
			TorchCharacterController targetController = mobCol.transform.GetComponent<TorchCharacterController>();
			if (null != targetController && targetController.GetObjectType()!= TorchRaceContext.eRaceID.e_Ladder)
				targetController.ProcessHit_Local(transform, 0, 0, 0, TorchCharacterController.DamageType.Damage_Physical, 100, _rageHitAttrPush, false, false, transform.position, Quaternion.LookRotation(dirToTarget).eulerAngles.y);
		}
		#endregion
		
		yield return new WaitForSeconds(0.86f - _rageModePushDelay);
		
		if (!IsRageMode())
		{
			ResetRageStatus();
			_isInvincible = false;
			yield break;
		}
		
		#region turn on particle
		ShowRageEffect(true);
		#endregion
		
		// Covers the rest of the camera animation after the fixed 0.86 s. The result is clamped at
		// zero so a short animation does not wait.
		float motionEndDelay = Mathf.Max(0f, rageAnimLength -0.86f);
		if (motionEndDelay > 0f)
			yield return new WaitForSeconds(motionEndDelay);
		
		_isInvincible = false;
		
		if (!IsRageMode())
		{
			ShowRageEffect(false);
			ResetRageStatus();
		}
	}
	
	/// <summary>
	/// Without readiness, combos fill the gauge as count / required, capped at 1. For example, 15
	/// of 20 gives 0.75; reaching 20 sets ready and shows the button. In solo PVP, combos never
	/// build the gauge. Once ready, counts only rise while rage is active, and they feed the combo
	/// display.
	/// </summary>
	public void AddRageCount(int amount = 1)
	{
		if (!isRageUpdatable())
			return;
		
		if (!_isRageModeReady)
		{
			if (JDConfig.Instance.IsPVP_Solo()) 
			{
				return;
			}
			else
			{
				_rageModeCurrComboCnt += amount;
				_charStatController.RageGauge = Mathf.Min((float)_rageModeCurrComboCnt / (float)_rageModeEnterReqComboCnt, 1f);
				
				
				if (_rageModeCurrComboCnt >= _rageModeEnterReqComboCnt)
				{
					_isRageModeReady = true;
					_uiController._rageModeBtn.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			if (_isRageMode)
			{
				_rageModeCurrComboCnt += amount;
				UpdateRageComboCount();
			}
		}
	}
	
	/// <summary>
	/// Returns every rage counter, flag and the gauge to zero and restores speed. The combo display
	/// is refreshed last, so it reads the zeroed count and shows 0.
	/// </summary>
	void ResetRageStatus()
	{
		_rageModeCurrComboCnt = 0;
		_isRageMode = false;
		_isRageModeReady = false;
		_rageModeCurrAccumTime = 0f;
		_charStatController.RageActive = false;
		_charStatController.RageGauge = 0f;
		
		ResetSpeedModifier();
		
		ShowRageEffect(false);
		UpdateRageComboCount();
	}
	
	/// <summary>
	/// Drains the gauge linearly while rage is active. Solo PVP uses a fixed 6 s and tells the
	/// server when rage ends; other modes use _rageModeDuration. For example, 1.5 s into a 6 s rage
	/// gives a gauge of 0.75.
	/// </summary>
	void UpdateRageStatus()
	{
		if (!_isRageMode)
			return;
		
		if (JDConfig.Instance.IsPVP_Solo())
		{
			_rageModeCurrAccumTime += Time.deltaTime;
			if (_rageModeCurrAccumTime > 6f)
			{
				Network.Instance.SendRageReq(false);
				ResetRageStatus();
			}
			else
			{
				_charStatController.RageGauge = (6f - _rageModeCurrAccumTime) / 6f;
			}
		}
		else
		{
			_rageModeCurrAccumTime += Time.deltaTime;
			if (_rageModeCurrAccumTime > _rageModeDuration)
			{
				ResetRageStatus();
			}
			else
			{
				_charStatController.RageGauge = (_rageModeDuration - _rageModeCurrAccumTime) / _rageModeDuration;
			}
		}
	}
	
	/// <summary>
	/// The displayed combo is the count above the entry threshold. For example, a requirement of 20
	/// with 27 hits shows 7; at or below the threshold it shows 0.
	/// </summary>
	void UpdateRageComboCount()
	{
		if (_rageModeCurrComboCnt > _rageModeEnterReqComboCnt)
		{
			int combo = _rageModeCurrComboCnt - _rageModeEnterReqComboCnt;
			if (null != _charStatController)
				_charStatController.RageComboCount = combo;
		}
		else
		{
			if (null != _charStatController)
				_charStatController.RageComboCount = 0;
		}
	}

	#region 타겟
	void UpdateTargetIndicator()
	{
		if (null != _mainTarget)
		{
			if (null != _mainTargetIndicator)
			{
				// The indicator sits 0.15 above the target's collider position. Identity rotation
				// keeps it from inheriting any parent rotation.
				_mainTargetIndicator.position = UnityUtil.GetSafeColliderPos(_mainTarget) + Vector3.up * 0.15f;
				_mainTargetIndicator.rotation = Quaternion.identity;
			}
		}
		else
		{
			if (null != _mainTargetIndicator)
				_mainTargetIndicator.gameObject.SetActive(false);
		}
	}
	#endregion
	
	/// <summary>
	/// Corrects the position only when the horizontal gap to goalPos exceeds 6 units; the squares
	/// are compared, so the limit is 36. For example, an offset of (5, 0, 4) gives 41 and snaps.
	/// Smaller gaps are ignored.
	/// </summary>
	public override void MoveChar_Simulated(Vector3 goalPos)
	{
		
		float DISTANCE_TO_MAX_TOLERANCE = 6f;
		
		Vector3 goalDirVec = goalPos - transform.position;
		goalDirVec.y = 0f;
	
	
		if (goalDirVec.sqrMagnitude > (DISTANCE_TO_MAX_TOLERANCE * DISTANCE_TO_MAX_TOLERANCE))
		{
			// The ray starts 10 units above the player's current height at the goal's x and z and
			// runs 20 units down. The snap happens only if it hits the background layer.
			goalPos.y = transform.position.y;
			RaycastHit hitInfo;
			if (Physics.Raycast(goalPos + 10f * Vector3.up, Vector3.down, out hitInfo, 20f, bgLayerMask))
			{
				// Only x and z come from the goal; the height kept in _prevPos is used, and
				// SetOnFloor then settles the character onto the ground.
				_prevPos.x = goalPos.x; 
				_prevPos.z = goalPos.z; 
				
				transform.position = _prevPos;
				
				SetOnFloor();
			}
		}
	}
	#endregion
	
	#region Callback method for skil_anim
	/// <summary>
	/// Animation event. soundIndex selects an entry from the current melee combo, from the
	/// projectile combo when the skill uses projectile combos, or else from the projectile skill's
	/// own list. An index past the list end returns silently.
	/// </summary>
	void OnPlaySkillSound(int soundIndex)
	{
		if (IsHitState())
			return;
		
		if (_selectedSkillIndex == -1)
			return;
		
		TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
		if (null == currSkill)
			return;
		
		AudioClip clipToPlay = null;
		float volumeMultiplier = 0f;
		float animOffset = 0f;
				
		if (currSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
		{
			if (_currMeleeComboIndex == -1)
				return;
			
			TorchPCSkillMgr.ComboData currCombo = currSkill._meleeContext._combos[_currMeleeComboIndex];
			
			if (currCombo._sounds.Length <= soundIndex)
				return;

			clipToPlay = currCombo._sounds[soundIndex].clipToPlay;
			volumeMultiplier = currCombo._sounds[soundIndex].volumeMultiplier;
			animOffset = currCombo._sounds[soundIndex].offsetTime;
		}
		else if (currSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
		{
			if (currSkill._projContext._isProjectileCombo)
			{
				TorchPCSkillMgr.ProjectileComboData currCombo = currSkill._projContext._projCombos[_currProjectileComboIndex];
				
				if (currCombo._sounds.Length <= soundIndex)
					return;
				
				clipToPlay = currCombo._sounds[soundIndex].clipToPlay;
				volumeMultiplier = currCombo._sounds[soundIndex].volumeMultiplier;
				animOffset = currCombo._sounds[soundIndex].offsetTime;
			}
			else
			{
				if (currSkill._projContext._sounds.Length <= soundIndex)
					return;
					
				clipToPlay = currSkill._projContext._sounds[soundIndex].clipToPlay;
				volumeMultiplier = currSkill._projContext._sounds[soundIndex].volumeMultiplier;
				animOffset = currSkill._projContext._sounds[soundIndex].offsetTime;
			}
		}
		
		
		if (null != clipToPlay)
		{
			// A positive configured volume is scaled by a random 0.8 to 1.2; zero or less is
			// replaced by that random factor. Pitch also varies between 0.98 and 1.02.
			if (volumeMultiplier > 0f)
				volumeMultiplier *= Random.Range(0.8f, 1.2f);
			else
				volumeMultiplier = Random.Range(0.8f, 1.2f);
			
			AudioManager.Instance.Play3DSound(clipToPlay, transform.position, volumeMultiplier, Random.Range(0.98f, 1.02f), animOffset);
		}
	}

	
	/// <summary>
	/// Radial blur runs only on high quality. Projectile skills read the skill-level blur list even
	/// when they use projectile combos.
	/// </summary>
	void OnStartBlurEvent(int blurEventIndex)
	{
		if (!TorchQualitySetting.Instance.IsHighQuality())
			return;
		
		if (_selectedSkillIndex == -1)
			return;
		
		TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
		if (null == currSkill)
			return;
		
		RadialBlurEvent eventToFire = null;
		if (currSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
		{
			if (_currMeleeComboIndex == -1)
				return;
			
			if (currSkill._meleeContext._combos[_currMeleeComboIndex]._radialBlurEvents.Length <= blurEventIndex)
				return;
			
			eventToFire = currSkill._meleeContext._combos[_currMeleeComboIndex]._radialBlurEvents[blurEventIndex];
		}
		else if (currSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
		{
			if (currSkill._projContext._radialBlurEvents.Length <= blurEventIndex)
				return;
			
			eventToFire = currSkill._projContext._radialBlurEvents[blurEventIndex];
		}
		
		if (null == eventToFire)
			return;
		
		MobileRadialBlur mobileRadialBlur = Camera.main.GetComponent<MobileRadialBlur>();
		if (null != mobileRadialBlur)
		{
			mobileRadialBlur.StartRadialBlur(eventToFire.duration, transform, eventToFire.centerOffset, eventToFire.sampleDist, eventToFire.sampleStrength);
		}
	}
	
	/// <summary>
	/// Spawns a pooled effect at the offset rotated into the character's frame. It then either
	/// parents the effect to the character or points its FollowParent components at the named
	/// child. The effect is replayed after setup.
	/// </summary>
	void OnPlayAnimSyncEffect(int eventIndex)
	{
		if (_selectedSkillIndex == -1)
			return;
		
		TorchPCSkillMgr.Skill currSkill = _skillList[_selectedSkillIndex];
		if (null == currSkill)
			return;
		
		AnimSyncEffectContext effectCtx = null;
		if (currSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
		{
			if (_currMeleeComboIndex == -1)
				return;
			
			if (currSkill._meleeContext._combos[_currMeleeComboIndex]._animEffectContexts.Length <= eventIndex)
				return;
			
			effectCtx = currSkill._meleeContext._combos[_currMeleeComboIndex]._animEffectContexts[eventIndex];
		}
		else if (currSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
		{
			if (currSkill._projContext._animEffectContexts.Length <= eventIndex)
				return;
			
			effectCtx = currSkill._projContext._animEffectContexts[eventIndex];
		}
		
		if (null == effectCtx._effectPrefab)
			return;

		GameObject effectObj = EffectFactory.Instance.BorrowObject(effectCtx._effectPrefab, transform.position + transform.rotation * effectCtx._offset, transform.rotation);

		if (null != effectObj)
		{
			TorchEffectQuality effectQuality = effectObj.GetComponent<TorchEffectQuality>();
			if (null != effectQuality)
			{
				effectQuality.DecideQuality(true);
			}		

			
			if (effectCtx._attachToParent)
			{
				effectObj.transform.parent = transform;
			}
			else
			{
				if (!string.IsNullOrEmpty(effectCtx._attachTransformName))
				{
					Transform attachTransform = transform.FindChild(effectCtx._attachTransformName);
					
					FollowParent[] followParent = effectObj.GetComponentsInChildren<FollowParent>();
					foreach (FollowParent followData in followParent)
					{
						if (null != followData)
							followData._parent = attachTransform;
					}
				}
			}
			
			FollowParentByName[] childFollow = effectObj.GetComponentsInChildren<FollowParentByName>();
			foreach (FollowParentByName followData in childFollow)
			{
				followData.Init(transform);
			}
			
			// Pooled objects are borrowed, so the effect is replayed after it has been placed and
			// its follow targets are set.
			EffectFactory.ReplayRecursively(effectObj);
		}
	}
	#endregion
		
	#region packet 송수신
	/// <summary>
	/// Only under server control. The packet carries the target id (0 when none), the yaw of
	/// _comboStartDir as filled by SetComboStartDir, and a look-at point that falls back to the
	/// player's own position. The action delay differs for the first combo step.
	/// </summary>
	void sendMeleeComboSkillPacket(int comboIndex)
	{
		uint targetID = 0;
		if (JDConfig.Instance.IsServerControl())
		{
			if (null != _mainTarget)
			{
				TorchCharacterController targetController = _mainTarget.GetComponent<TorchCharacterController>();
				if (null != targetController)
				{
					targetID = targetController.GetObjectId();
				}
			}
			
			Quaternion temp = Quaternion.LookRotation(_comboStartDir);
			float comboStartDirAngle = temp.eulerAngles.y;
			
			Vector3 lookAtPos = this.transform.position;
			if (null != _mainTarget)
				lookAtPos = _mainTarget.position;
			
			float actionTime = Network.Instance.GetActionDelayTime(comboIndex == 0);
			Network.Instance.SendSkillReq(transform.position, comboStartDirAngle, _selectedSkillIndex, comboIndex, targetID, lookAtPos, 1f, actionTime);
		}
	}
	#endregion
		
	#region multi-attack(다중히트) tempo/index 처리 관리
	public int GetCurrentMultiHitIndex()
	{
		return _currentMultiHitIndex;
	}
	#endregion

	#region counter attack일 경우에만 체크하고 처리
	/// <summary>
	/// Outside server control, a counter attack waits for the optional delay and then slows time.
	/// The next combo step's animation is held frozen at 0.01 s for the slow duration. Over the
	/// fade-out time, the time scale ramps back to 1 and the animation speed from 0 to its normal
	/// value. It reads combo index + 1, so a following combo entry must exist.
	/// </summary>
	IEnumerator Process_CounterEffect(TorchPCSkillMgr.Skill_Melee meleeData)
	{
		if (meleeData._isCounterAttack)
		{
			if (JDConfig.Instance.IsServerControl())
			{
				
			}
			else
			{
				if (meleeData._counterAttackCtx._counterSlowDelay > 0f)
				{
					yield return new WaitForSeconds(meleeData._counterAttackCtx._counterSlowDelay);
				}
				
				Time.timeScale = meleeData._counterAttackCtx._counterSlowTimeScale;
				
				string counterAttackName = meleeData._combos[_currMeleeComboIndex + 1]._anim.name;
				float accumTime = 0f;
				float animSpeed = meleeData._combos[_currMeleeComboIndex + 1]._animPlaySpeed;
				
				GetComponent<Animation>()[counterAttackName].time = 0.01f;
				while (meleeData._counterAttackCtx._counterSlowDuration > accumTime)
				{
					GetComponent<Animation>()[counterAttackName].speed = 0f;
					
					yield return null;
					
					// Time.deltaTime is already scaled, so dividing by timeScale gives real
					// seconds. For example, a scale of 0.2 and a delta of 0.004 add 0.02.
					accumTime += Time.deltaTime / Time.timeScale;
				}
				
				accumTime = 0f;
				while (meleeData._counterAttackCtx._counterSlowFadeOutTime > accumTime)
				{
					yield return null;
					
					accumTime += Time.deltaTime / Time.timeScale;
					
					float ratio = accumTime/meleeData._counterAttackCtx._counterSlowFadeOutTime;
					
					Time.timeScale = Mathf.Lerp( meleeData._counterAttackCtx._counterSlowTimeScale, 1f, ratio);
					GetComponent<Animation>()[counterAttackName].speed = ratio * animSpeed;
				}
				
				Time.timeScale = 1f;
				// The last loop step can overshoot a ratio of 1, so the exact values are set
				// explicitly afterwards.
				GetComponent<Animation>()[counterAttackName].speed = animSpeed;
			}
		}
	}
	#endregion
	
	/// <summary>
	/// For targeted melee under manual control, a new target is searched on the first combo step,
	/// or on any step with directional input. The search angle is capped at 90 degrees when it
	/// follows the input direction, and the range is 15. The start direction then points at the
	/// target, or else follows the input direction or the character's forward.
	/// </summary>
	void SetComboStartDir(TorchPCSkillMgr.Skill_Melee meleeData)
	{
		if (meleeData._isReqTarget)
		{
			if (!_isAutoControl)
			{
				bool ByMoveDir = _isJoystickInputEnabled || _isKeyBoardDirInputEnabled;
				
				if (_currMeleeComboIndex == 0 || ByMoveDir)
				{
					Vector3 targetDir = ByMoveDir ? move_path_behaviour._targetDirection : transform.forward;
					float angle = ByMoveDir ? Mathf.Min(90f, meleeData._autoTargetAngle) : meleeData._autoTargetAngle;

					_InternalAutoTarget(targetDir, angle, true, 15f);
				}
			}
		}
		else
		{
			if (!_isAutoControl)
				_mainTarget = null;
		}
		
		if (null != _mainTarget)
		{
			_comboStartDir = UnityUtil.GetSafeColliderPos(_mainTarget) - transform.position;
			_comboStartDir.y = 0f;
		}
		else
		{
			if (_isJoystickInputEnabled || _isKeyBoardDirInputEnabled)
			{
				_comboStartDir = move_path_behaviour._targetDirection;
			}
			else
			{
				_comboStartDir = transform.forward;
			}
		}
	}
	
	/// <summary>
	/// The parameters shadow the fields of the same names, so the values passed in are used. A
	/// request goes out only under server control in PVP with positive damage and recovery rate,
	/// and for skill indexes other than 0 and 100.
	/// </summary>
	public void CheckPVPBloodSuck(int i, float _damage, uint _selectedSkillIndex, uint _currMeleeComboIndex)
	{
		float recoveryPerDamage = JDGameData.CharStat.AddPVPDamagePerHPRecovery;
		if (JDConfig.Instance.IsServerControl() && recoveryPerDamage > 0f && _damage > 0f && JDConfig.Instance.IsPVP() && _selectedSkillIndex != 0 && _selectedSkillIndex != 100)
		{
			Network.Instance.SendBloodSuckReq(GetObjectId(), _selectedSkillIndex, _currMeleeComboIndex, (uint)i);
		}
	}

	#region hit detection 처리
	
	#region overlapsphere로 처리
	/// <summary>
	/// The offset is rotated into the character's frame. Every collider transform in the single
	/// sphere is appended; the caller clears the list beforehand.
	/// </summary>
	void HitDetectBy_OverlapSphere(TorchPCSkillMgr.HitDetectContext hitDetect)
	{
		Vector3 offset_world = this.transform.rotation * hitDetect._hitDetectOffset;
		Vector3 posToHit = this.transform.position + offset_world;
		
		Collider[] colls = Physics.OverlapSphere(posToHit, hitDetect._hitDetectRadii, charLayerMask);
		
		foreach (Collider col in colls)
		{
			_currHitDetects.Add(col.transform);
		}
		
		DrawHitDetectSphere(hitDetect, 0, posToHit);
	}
	
	void ClearHitDetectSpheres()
	{
	}
		
	void DrawHitDetectSphere(TorchPCSkillMgr.HitDetectContext hitDetect, int sphereIndex, Vector3 pos)
	{
	}
	
	#endregion
	#region overlapcapsule로 처리
	/// <summary>
	/// A capsule is approximated by spheres stepped along forward, one radius apart, plus one at
	/// the exact end. For example, a length of 3 and a radius of 1 gives spheres at 0, 1, 2 and 3.
	/// Contains checks keep each transform in the list once.
	/// </summary>
	void HitDetectBy_OverlapCapsule(TorchPCSkillMgr.HitDetectContext hitDetect)
	{
		Vector3 offset_world = this.transform.position + this.transform.rotation * hitDetect._hitDetectOffset;
		Vector3 posToHit = offset_world;
		
		float currLenOffset = 0f;
		int hitSphereIndex = 0;
		
		while (currLenOffset < hitDetect._hitDetectCapsuleLen)
		{
			posToHit = offset_world + currLenOffset * transform.forward;
			
			Collider[] colls = Physics.OverlapSphere(posToHit, hitDetect._hitDetectRadii, charLayerMask);
			
			foreach (Collider col in colls)
			{
				if (!_currHitDetects.Contains(col.transform))
					_currHitDetects.Add(col.transform);
			}
			
			DrawHitDetectSphere(hitDetect, hitSphereIndex, posToHit);
			
			currLenOffset += hitDetect._hitDetectRadii;
			hitSphereIndex++;
		}
		
		posToHit = offset_world + hitDetect._hitDetectCapsuleLen * transform.forward;
		
		{
			Collider[] colls = Physics.OverlapSphere(posToHit, hitDetect._hitDetectRadii, charLayerMask);
			
			foreach (Collider col in colls)
			{
				if (!_currHitDetects.Contains(col.transform))
					_currHitDetects.Add(col.transform);
			}
			
			DrawHitDetectSphere(hitDetect, hitSphereIndex, posToHit);
		}
	}
	
	#endregion
	#region 외부 호출 메소드
	/// <summary>
	/// Entry point for melee hit tests. The list is always cleared first, so a method not handled
	/// by the switch leaves it empty.
	/// </summary>
	void ProcessHitDetect_MeleeCombo(TorchPCSkillMgr.HitDetectContext hitDetect)
	{
		_currHitDetects.Clear();
		
		switch (hitDetect._hitDetectMethod)
		{
			case TorchPCSkillMgr.MeleeHitDetectMethod.e_HitDetect_Sphere:
				{
				HitDetectBy_OverlapSphere(hitDetect);
				}
				break;
			case TorchPCSkillMgr.MeleeHitDetectMethod.e_HitDetect_Capsule:
				{
				HitDetectBy_OverlapCapsule(hitDetect);
				}
				break;	

		}
	}
	#endregion
	#endregion

	#region mobile UI event handling
	public void ShowChargeGaugeButton(float chargePct)
	{
	}
	#endregion
	
	#region projectile skill
	/// <summary>
	/// Copies the current projectile combo entry into the shared projectile context, which the
	/// projectile code then reads. An invalid index leaves the context unchanged. is_last_combo is
	/// set when the index is the final entry.
	/// </summary>
	public void SetCurrProjectileComboContext(TorchPCSkillMgr.Skill currSkill, TorchPCSkillMgr.Skill_Projectile currProjCtx)
	{
		if (_currProjectileComboIndex == -1 || _currProjectileComboIndex >= currSkill._projContext._projCombos.Length)
			return;
		
		TorchPCSkillMgr.ProjectileComboData currProjCombo = currSkill._projContext._projCombos[_currProjectileComboIndex];

		is_last_combo = _currProjectileComboIndex == currSkill._projContext._projCombos.Length - 1;
	

		currProjCtx._anim = currProjCombo._anim;
		currProjCtx._animPlaySpeed = currProjCombo._animSpeed;
		currProjCtx._prefab_Projectile = currProjCombo._prefab_Projectile;
		currProjCtx._spawnDelay = currProjCombo._spawnDelay;
		currProjCtx._spawnOffset = currProjCombo._spawnOffset;
		currProjCtx._resistPriority = currProjCombo._resistPriority.Clone();
		currProjCtx._sounds = currProjCombo._sounds;
		currProjCombo._applyAttr.CopyTo(currProjCtx._applyAttr);
		
		currProjCtx._damage = currProjCombo._damage;
		currProjCtx._isRootMotion = currProjCombo._isRootMotion;
		currProjCtx._manualBlendOutTime = currProjCombo._manualBlendOutTime;
		currProjCtx._maxAllowHitCountPerTarget = currProjCombo._maxAllowHitCountPerTarget;
		
		currProjCtx._customTailCutTime = currProjCombo._customTailCutTime;
		
		currProjCtx._isCamShake_MaxCam = currProjCombo._isMaxSkillCam;
		currProjCtx._camShakeName = currProjCombo._customMaxSkillCamName;
		
		currProjCtx._singleAdditiveHitStatePriority = currProjCombo._singleAdditiveHitStatePriority;
		currProjCtx._singleAdditivePushPriority = currProjCombo._singleAdditivePushPriority;
	}
	
	void SetProjectileTargetPos(TorchPCSkillMgr.Skill_Projectile projCtx)
	{
		if (projCtx._isReqTarget)
		{
			// A search angle of zero or less falls back to 90 degrees.
			float searchAngle = projCtx._targetSearchAngle < Mathf.Epsilon? 90f : projCtx._targetSearchAngle;
			
			if (!_isAutoControl)
			{
				// Directional input takes priority over the character's facing when choosing where
				// to search and where to aim.
				Vector3 targetDir = (_isJoystickInputEnabled || _isKeyBoardDirInputEnabled) ? move_path_behaviour._targetDirection : transform.forward;
				
				_InternalAutoTarget(targetDir, searchAngle, true, 15f);
			}
			
			if (null != _mainTarget)
			{
				_projSkillTargetPos = UnityUtil.GetSafeColliderPos(_mainTarget);
			}
			else
			{
				// Without a target, the aim point is 15 units along the input direction or the
				// character's forward.
				Vector3 offsetVec = (_isJoystickInputEnabled || _isKeyBoardDirInputEnabled) ? 15f * move_path_behaviour._targetDirection : 15f * transform.forward;
				_projSkillTargetPos = transform.position + offsetVec;
			}
		}
		else
		{
			if (!_isAutoControl)
			{
				// Non-targeted projectiles drop any marked target under manual control before
				// aiming straight ahead.
				MarkAsTarget(null);
			}
			
			Vector3 offsetVec = (_isJoystickInputEnabled || _isKeyBoardDirInputEnabled) ? 15f * move_path_behaviour._targetDirection : 15f * transform.forward;
			_projSkillTargetPos = transform.position + offsetVec;
		}
	}
	
	/// <summary>
	/// Returns 0 outside server control, or when there is no target or it has no character
	/// controller.
	/// </summary>
	uint GetMainTargetObjId()
	{
		uint targetID = 0;
		if (JDConfig.Instance.IsServerControl() && null != _mainTarget)
		{
			TorchCharacterController targetController = _mainTarget.GetComponent<TorchCharacterController>();
			if (null != targetController)
			{
				targetID = targetController.GetObjectId();
			}
		}
		return targetID;
	}
	#endregion
}
