/*
 * Runs the local player character's per-frame post-animation work, along with its death,
 * resurrection, regen, UI and hit-resist handling. LateUpdate first settles the facing direction
 * from the skill, the target and the input, and sends rotation changes to the server. It then
 * applies root motion and timed material swaps, snaps the character to the floor, and refreshes
 * the UI. Kill and ring-out detection both start Process_PCDeath, which plays the death animation,
 * waits, and opens a resurrect dialog for the current mode; Resurrect later clears the flags that
 * death set. CalcResist, GetResistPriority, StartHitState and IsInvincibleAttackState decide how
 * an incoming hit is handled. Coroutines are started by name, so StopCoroutine with the same
 * string can cancel them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
	// Update is called once per frame
	void LateUpdate ()
    {
		//트리거에 의한 다시 서치
		AutoTargetReCheckLogic();

            // The branches below set at most one of isSmoothTransform (turn gradually) and
            // isDestTargetVisual (snap). If neither is set, rotation is left alone.
            // isSkillRotation only gates the server rotation sync further down.
            bool isSkillRotation = false;
            bool isDestTargetVisual = false;
            bool isSmoothTransform = false;

            // diffAngle is used twice: first as the unsigned angle between the input direction and
            // the target, and later it is overwritten with the signed yaw change of this frame.
            float diffAngle = 0.0f;
            if (IsAttackState())
            {
                TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];

                // A positive max rotation speed lets the character keep turning during the skill.
                // Charge skills only do this while they are charging; otherwise they fall through
                // to the fixed-direction cases further down.
                if (skill._maxRotationSpeed > Mathf.Epsilon) // rotation is needed.
                {
                    if ((skill._chargeContext._isChargeSkill && _currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing) || (!skill._chargeContext._isChargeSkill))
                    {
                        bool isReqTarget = false;
                        float autoTargetAngle = 0.0f;

                        // The cone angle comes from the melee or projectile context. For any other
                        // category it stays 0, and because an angle is never below 0, the
                        // input-direction path below is used.
                        if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
                        {
                            isReqTarget = skill._meleeContext._isReqTarget;
                            autoTargetAngle = skill._meleeContext._autoTargetAngle;
                        }
                        else if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
                        {
                            isReqTarget = skill._projContext._isReqTarget;
                            autoTargetAngle = skill._projContext._targetSearchAngle;
                        }

                        if (null != _mainTarget)
                        {
                            // Vector3.Angle is unsigned and symmetric, so diffAngle ends up
                            // between 0 and 180 degrees whichever branch runs.
                            Vector3 toTargetDir = (_mainTarget.position - transform.position).normalized;
                            if (Vector3.Cross(move_path_behaviour._targetDirection, toTargetDir).y < 0)
                                diffAngle = Vector3.Angle(move_path_behaviour._targetDirection, toTargetDir);
                            else
                                diffAngle = Vector3.Angle(toTargetDir, move_path_behaviour._targetDirection);


                            // The target lies inside the skill's auto-target cone around the input
                            // direction, so the character steers toward the target instead. For
                            // example, with a 60 degree cone and the target 40 degrees off the
                            // stick direction, the target wins.
                            if (diffAngle < autoTargetAngle)
                            {
                                // look at target immediately
                                Quaternion tempRot = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTargetDir), Time.deltaTime * skill._maxRotationSpeed);
                                // The step is at most deltaTime * _maxRotationSpeed degrees from
                                // the current facing; for example, 360 deg/s at 0.02 s gives 7.2
                                // degrees. The length of 15 is removed by Normalize later, so only
                                // the direction matters, but it must not be zero.
                                _targetDirVec = 15.0f * (tempRot * Vector3.forward);

                            }
                            else
                            {
                                // The target is outside the cone, so steer toward the input
                                // direction under the same per-frame cap.
                                Quaternion tempRot = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(move_path_behaviour._targetDirection), Time.deltaTime * skill._maxRotationSpeed);

                                // With no active joystick or keyboard direction, the goal is the
                                // current forward, so the smoothing below produces no turn.
                                if (_isJoystickInputEnabled == true || _isKeyBoardDirInputEnabled == true)
                                    _targetDirVec = 15.0f * (tempRot * Vector3.forward);
                                else
                                    _targetDirVec = 15.0f * transform.forward; // do not rotate.
                            }
                        }
                        else
                        {
                            // With no main target, steering is driven by input the same way as in
                            // the out-of-cone case.
                            Quaternion tempRot = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(move_path_behaviour._targetDirection), Time.deltaTime * skill._maxRotationSpeed);


                            if (_isJoystickInputEnabled == true || _isKeyBoardDirInputEnabled == true)
                                _targetDirVec = 15.0f * (tempRot * Vector3.forward);
                            else
                                _targetDirVec = 15.0f * transform.forward;
                        }

                        // The gradual turn below limits the real step again with
                        // _animContext.rotateSpeed, so the slower of the two caps wins.
                        isSmoothTransform = true;
                        isSkillRotation = true;
                    }
                    else
                    {
                        // A charge skill past its charging phase: melee snaps to the direction
                        // captured at combo start, and projectile follows the cases below.
                        if (_charState == eCharState.e_SkillAttack_Melee)
                        {
                            _targetDirVec = _comboStartDir;
                            // confirm target direction immediately.

                            isDestTargetVisual = true;
                        }
                        else if (_charState == eCharState.e_SkillAttack_Projectile)
                        {
                            // While charging, keep turning toward whatever _targetDirVec already
                            // holds from earlier frames.
                            if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
                            {
                                isSmoothTransform = true;
                            }
                            else
                            {
                                if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End)
                                {
                                    // When the charge has finished, jump past all rotation with
                                    // both flags false, leaving facing unchanged this frame. This
                                    // jump also skips the y flattening.
                                    goto END_ROTATE_UPDATE;
                                }
                                else
                                {
                                    // Once the shot has ended, live directional input re-aims the
                                    // character. Without input, isSmoothTransform stays false and
                                    // facing is held.
                                    if (_isProjectileAttackEnd == true)
                                    {
                                        if (_isJoystickInputEnabled == true || _isKeyBoardDirInputEnabled == true)
                                        {
                                            _targetDirVec = move_path_behaviour._targetDirection;
                                            isSmoothTransform = true;
                                        }
                                        else
                                        {
                                            isSmoothTransform = false;
                                        }
                                    }
                                    else
                                    {
                                        // While the shot is still in progress, keep turning toward
                                        // the existing target direction.
                                        isSmoothTransform = true;
                                    }
                                }

                                // Zeroing y keeps the later look rotation level, so the character
                                // only turns around the vertical axis.
                                _targetDirVec.y = 0;
                            }
                        }
                    }
                }
                else // no rotation is needed. Do not change the target direction vector.
                {
                    // Same handling as the charge-finished path above, used when the skill allows
                    // no free rotation.
                    if (_charState == eCharState.e_SkillAttack_Melee)
                    {
                        _targetDirVec = _comboStartDir;
                        // confirm target direction immediately.

                        isDestTargetVisual = true;
                    }
                    else if (_charState == eCharState.e_SkillAttack_Projectile)
                    {
                        if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
                        {
                            isSmoothTransform = true;
                        }
                        else
                        {
                            if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End)
                            {
                                goto END_ROTATE_UPDATE;
                            }
                            else
                            {
                                if (_isProjectileAttackEnd == true)
                                {
                                    if (_isJoystickInputEnabled == true || _isKeyBoardDirInputEnabled == true)
                                    {
                                        // update target dir..
                                        _targetDirVec = move_path_behaviour._targetDirection;
                                        isSmoothTransform = true;
                                    }
                                    else
                                    {
                                        isSmoothTransform = false;
                                    }
                                }
                                else
                                {
                                    isSmoothTransform = true;
                                }
                            }

                            _targetDirVec.y = 0;
                        }
                    }
                }
            }

            // Both goto jumps land here with the flags as set so far.
            END_ROTATE_UPDATE:
            
            Vector3 prevPCForwardVec = transform.forward;
        
            if (isSmoothTransform)
            {
                // A zero vector has no direction to look along, so it is skipped instead of being
                // passed to SetLookRotation.
                if (_targetDirVec != Vector3.zero)
                {
                    _targetDirVec.Normalize();
                    _toTargetDirRot.SetLookRotation(_targetDirVec);
                    
                    // rotateSpeed is in degrees per second. For example, 720 at 0.016 s allows
                    // about 11.5 degrees this frame, or 23 when MoveSpeedFactor is above 1.
                    float rotateStepSpeed = _animContext.rotateSpeed * Time.deltaTime;
                    
                    if (MoveSpeedFactor > 1.0f)
                    {
                        rotateStepSpeed *= 2;
                    }
                    
                    // A step that is close to zero, for example when deltaTime is 0, skips
                    // RotateTowards and goes straight to the rotation-rate measurement.
                    if (rotateStepSpeed < 0.00001f)
                    {
                        goto END_LOGIC_ROTATION;
                    }
                        
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, _toTargetDirRot, rotateStepSpeed);
                }
            }
            else if (isDestTargetVisual) // immediate transition
            {
                // The snap used for melee: facing becomes the combo start direction in one frame,
                // with no rate limit and no zero check.
                _targetDirVec.Normalize();
                _toTargetDirRot.SetLookRotation(_targetDirVec);
                transform.rotation = _toTargetDirRot;
            }

            // Measures the signed yaw this frame against the forward saved before rotating; the
            // angle is negative when the cross product points down. For example, 3 degrees in 0.02
            // s gives _rotYSpeed = 150 deg/s.
            END_LOGIC_ROTATION:

            if (Vector3.Cross(prevPCForwardVec, transform.forward).y < 0)
                diffAngle = -Vector3.Angle(prevPCForwardVec, transform.forward);
            else
                diffAngle = Vector3.Angle(transform.forward, prevPCForwardVec);
            
            // The previous rate is kept so the code can detect when turning starts, stops or
            // reverses.
            float prevRotYSpeed = _rotYSpeed;
            _rotYSpeed = diffAngle / Time.deltaTime;

            // 서버제어
            if (JDConfig.Instance.IsServerControl())
            {
                // Only skill-driven turning is sent to the server.
                if(isSkillRotation)
                {
                    // Sends when turning starts (zero to nonzero), stops (nonzero to zero) or
                    // changes sign. For example, 150 followed by -30 sends a message, while 150
                    // followed by 120 only adds time.
                    if ((Mathf.Abs(_rotYSpeed) < Mathf.Epsilon && Mathf.Abs(prevRotYSpeed) > Mathf.Epsilon) ||
                        (Mathf.Abs(_rotYSpeed) > Mathf.Epsilon && Mathf.Abs(prevRotYSpeed) < Mathf.Epsilon) ||
                        (_rotYSpeed < -Mathf.Epsilon && prevRotYSpeed > Mathf.Epsilon) ||
                        (_rotYSpeed > Mathf.Epsilon && prevRotYSpeed < -Mathf.Epsilon))
                    {
                        // Send Rotation
                        // New C2S rot slow speed / rot quick speed / rot zero
                        Network.Instance.SendSyncRotSpeedReq(GetObjectId(), transform.rotation, _rotYSpeed);
                        
                        // The continuous-rotation timer restarts after each send; between sends it
                        // adds up the seconds of unchanged turning.
                        _currAccumForContinuosRot = 0;
                    }
                    else
                    {
                        _currAccumForContinuosRot += Time.deltaTime;
                    }
                }
            }

        // isRootMotionApplied feeds the floor-snapping condition below. forceCameraFrozen only
        // blocks the shadow color update at the end.
        bool isRootMotionApplied = false;
        bool forceCameraFrozen = false;
        
        if (IsAttackState())
        {
            if (_selectedSkillIndex != -1)
            {
                // This local flag is true whenever the skill defines custom materials, even
                // outside their time window, and it suppresses the invincible rim. The field
                // _isCustomMaterialApplied instead tracks whether a material is swapped in right
                // now.
                bool isCustomMaterialApplied = false;

                TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];

                if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
                {
                    // A combo index out of range ends the whole LateUpdate, skipping floor
                    // snapping and UI for this frame.
                    if (_currMeleeComboIndex < 0 || _currMeleeComboIndex >= skill._meleeContext._combos.Length)
                    {
                        return;
                    }
                    
                    TorchPCSkillMgr.ComboData combo = skill._meleeContext._combos[_currMeleeComboIndex];

                    // rootmotion 적용
                    if (skill._meleeContext._isRootMotion)
                    {
                        isRootMotionApplied = true;
                        // The combo's _forceApplyRootMotion flag is passed through to
                        // ApplyRootMotion.
                        ApplyRootMotion(combo._forceApplyRootMotion);
                    }
                    
                    // custom material 적용
                    if (null != combo._customMaterial)
                    {
                        isCustomMaterialApplied = true;
                        
                        // The material is applied once, when the attack animation time enters the
                        // open interval between start and end; the field stops it from being
                        // reapplied every frame. UpdateCharHitColor is stopped by its string name,
                        // which matches how it is started.
                        if ( !_isCustomMaterialApplied)
                        {
                            if (GetComponent<Animation>()[_currAttackAnimName].time > combo._customMaterialStartTime && 
                                GetComponent<Animation>()[_currAttackAnimName].time < combo._customMaterialEndTime)
                            {
                                _isCustomMaterialApplied = true;
                                StopCoroutine("UpdateCharHitColor");
                                StopAllDebuffEffects();
                                SetMaterial(combo._customMaterial, PART_MATERIAL_TYPE.ALL);
                            }
                        }
                        else
                        {
                            // Once the animation time passes the end, the default material is
                            // restored and the field is cleared, so a later combo can swap again.
                            if (GetComponent<Animation>()[_currAttackAnimName].time > combo._customMaterialEndTime)
                            {
                                _isCustomMaterialApplied = false;
                                SetMaterial(null, PART_MATERIAL_TYPE.ALL);
                            }
                        }
                    }
                }
                else if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
                {
                
                    // rootmotion 적용
                    if (skill._projContext._isRootMotion)
                    {
                        isRootMotionApplied = true;
                        ApplyRootMotion();
                    }
                    
                    // custom material 적용
                    if (skill._projContext._customMaterials == null || skill._projContext._customMaterials.Length <= 0) goto CUST_MAT_END;
                    isCustomMaterialApplied = true;

                    var isCustMatApplied = false;

                    // Without a current attack animation name there is no time to compare against.
                    // The local flag is already true, though, so the invincible rim stays
                    // suppressed.
                    if (_currAttackAnimName == null) goto CUST_MAT_END;
                    
                    // Each entry is handled on its own for its material type. Inside its window it
                    // is applied every frame, unlike melee; past its end it is reset; before its
                    // start it is left alone. For example, windows 0.2-0.5 and 0.4-0.8 at time
                    // 0.45 both apply.
                    foreach (var t in skill._projContext._customMaterials)
                    {
                        if (GetComponent<Animation>()[_currAttackAnimName].time > t._startTime &&
                            GetComponent<Animation>()[_currAttackAnimName].time < t._endTime)
                        {
                            isCustMatApplied = true;
                            StopCoroutine("UpdateCharHitColor");
                            StopAllDebuffEffects();
                            SetMaterial(t._material, t._type);
                            continue;
                        }

                        if (GetComponent<Animation>()[_currAttackAnimName].time > t._endTime)
                        {
                            SetMaterial(null, t._type);
                        }
                    }
                    // The field records whether any window is active this frame, and it gates the
                    // shadow color update.
                    _isCustomMaterialApplied = isCustMatApplied;
                }
                
            CUST_MAT_END:

                // invincible skill
                if (!isCustomMaterialApplied && skill._isInvincible)
                {
                    // For an invincible skill with no custom materials, the rim color is raised to
                    // 1.5 times _clrInvincibleRim on each skinned mesh whose material has
                    // _RimColor. Null meshes are skipped.
                    forceCameraFrozen = true;

                    for (int i = 0; i < _skinnedMeshes.Length; ++i)
                    {
                        if (null == _skinnedMeshes[i])
                        {
                            continue;
                        }

                        if (_skinnedMeshes[i].GetComponent<Renderer>().material.HasProperty("_RimColor"))
                        {
                            _skinnedMeshes[i].GetComponent<Renderer>().material.SetColor("_RimColor", 1.5f * _clrInvincibleRim);
                        }
                    }
                }
            }
        }
        // hit
        else if (IsHitState())
        {
            // The hit state always counts as dynamic motion for floor snapping, even when root
            // motion itself is off.
            isRootMotionApplied = true;
            if (_applyRootMotion)
            {
                ApplyRootMotion();
            }
        }
        else if (IsDeadReserved() || _isMoveToIdleTransit)
        {
            // A reserved death or a move-to-idle transition only counts as motion when root motion
            // is on.
            if (_applyRootMotion)
            {
                isRootMotionApplied = true;
                ApplyRootMotion();
            }
        }

        // 수학이 잘못되어서, rootmotion 이 씹힌다... anyway... 눈딱감고.. pelvis 위치를
        // 뒤로 보내버려서...
        // 원점에 가까울 수록 수학계산이 부정확해지는 듯하다...
        if (!_applyRootMotion)
        {
            // The pelvis x and z are reset while root motion is off and either easing out or
            // moving inside a combo's move-accept window; y is kept.
            bool easingRootMotion = _isEasingOutRootMotion || (IsMovingState() && _isAcceptableMoveInputInCombo);
            
            if (null != _rootMotionComputer && easingRootMotion)
            {
                Vector3 pelvisCorrectionPos = _rootMotionComputer.pelvis.localPosition;
                pelvisCorrectionPos.x = 0;
                pelvisCorrectionPos.z = 0;
                _rootMotionComputer.pelvis.localPosition = pelvisCorrectionPos;
            }
        }

        // Time is effectively paused, so skip everything after the pelvis correction.
        if (Time.timeScale < 0.01f)
        {
            return;
        }

        // In single play a stop ends the frame here, before ring-out and floor handling. Under
        // server control the frame goes on through ring-out and floor handling, then stops at the
        // later check.
        if (JDConfig.Instance.IsStopPlaying && !JDConfig.Instance.IsServerControl()) // boss interval type
        {
            return;
        }
        
        UpdateRingOutState();

        // update floor
        bool isDynamicMotionOccur = (IsMovingState() || isRootMotionApplied || _isPushedByHit);

        // Floor snapping is skipped while a ring-out is pending or its death animation has played,
        // so the character is not held to the floor during it.
        if (isDynamicMotionOccur && !_isWaitForRingOut && !_isDeadAnimPlayedRingOut)
        {
            RaycastHit floorHit;

            // When a floor is found, only y is replaced by the hit point, and the result becomes
            // the last valid position. When none is found, the character is put back at _prevPos,
            // so it cannot move onto ground that GetFloor does not report.
            if (GetFloor(out floorHit))
            {
                _floorConfirmationPos.x = transform.position.x;
                _floorConfirmationPos.y = floorHit.point.y;
                _floorConfirmationPos.z = transform.position.z;

                transform.position = _floorConfirmationPos;
                _prevPos = transform.position;
            }
            else
            {
                transform.position = _prevPos;
            }
        }

        // The stop check is repeated here so that under server control the UI updates are still
        // skipped.
        if (JDConfig.Instance.IsStopPlaying)
        {
            return;
        }
        
        UpdateUI_Hurt();
        UpdateRageStatus();
        UpdateTargetIndicator();
        
        // The shadow color is left alone while a custom material or the invincible rim is showing.
        if (isDynamicMotionOccur && !_isCustomMaterialApplied && !forceCameraFrozen)
            UpdateCharShadowColor();
    }

    /// <summary>
    /// Runs once for each time the flag is set: the flag is cleared after the recheck, and nothing
    /// happens outside auto control.
    /// </summary>
    private void AutoTargetReCheckLogic()
    {
        //조건어기
        if (!IsAutoControl() || !is_re_check_auto_target) return; 
        
        StageGoalCheck.Instance.ReCheckAutoTarget();

        is_re_check_auto_target = false;
    }

    /// <summary>
    /// An endless coroutine that grants regen about once per second of scaled time. The dead, stop
    /// and menu states are checked only before each wait, so a state that begins during a wait does
    /// not cancel the tick that follows it.
    /// </summary>
    IEnumerator Process_RegenHpMp()
    {
        while (true)
        {
            if (Time.timeScale < 0.01f || IsDeadReserved() || JDConfig.Instance.IsStopPlaying || JDConfig.Instance.MenuPhase)
            {
                yield return null;
                continue;
            }

            // delta is the scaled time measured across the wait, about one second and possibly a
            // frame longer, and it is passed to the regen formulas.
            float now = Time.time;
            yield return new WaitForSeconds(1);
            float delta = Time.time - now;

            // Mana is capped at _MaxMana. For example, max 100, current 98 and regen 5 give 100
            // and a change of 2, so the UI refreshes. At max the change is 0 and no refresh
            // happens.
            float newMana = Mathf.Min(_MaxMana, _currMana + CalcMpRegen(delta));
            float manaDelta = Mathf.Abs(newMana - _currMana);
            _currMana = newMana;

            if (manaDelta > 0)
            {
                UpdateUI_Mana();
            }

            // HP regen only happens in single normal mode.
            if (JDConfig.Instance.IsSingleNormal())
            {
                float newHp = Mathf.Min(_MaxHP, _currHP + CalcHpRegen(delta));
                float hpDelta = Mathf.Abs(newHp - _currHP);
                _currHP = newHp;

                if (hpDelta > 0)
                {
                    UpdateUI_HP();
                }
            }
        }
    }

    void UpdateRingOutState()
    {
        // Under server control this only pins the rotation to _ringOutRot while a ring-out is
        // pending.
        if (JDConfig.Instance.IsServerControl())
        {
            if (_isWaitForRingOut)
            {
                transform.rotation = _ringOutRot;
            }
        }
        // sigle players
        else
        {
            if (!_isWaitForRingOut)
            {
                if (_isPushedByHit || _charState == eCharState.e_Hit_Knockdowned)
                {
                    RaycastHit bgHit;
                    // Casts 1 unit backward from half a unit above the position against the
                    // ring-out layers while the character is pushed or knocked down. A hit starts
                    // the death coroutine, which picks the ring-out animation because
                    // _isWaitForRingOut is already true.
                    if (Physics.Raycast(transform.position + 0.5f * Vector3.up, -1 * transform.forward, out bgHit, 1, bgRingOutCollisionLayerMask))
                    {
                        _isWaitForRingOut = true;
                        StopCoroutine("Process_PCHit");
                        ResetPCHitState(true);

                        StartCoroutine("Process_PCDeath");
                    }
                }
            }
        }    
    }
    
    /// <summary>
    /// A sawtooth flicker: alpha falls linearly from maxAlpha to 0.1 over interval seconds, then
    /// jumps back. For example, interval 1 and maxAlpha 0.5 give 0.3 at 0.5 s.
    /// </summary>
    void TickHurtUI(float interval, float maxAlpha)
    {
        if (null == _pcHurtUI)
        {
            return;
        }

        Color renderColor = _pcHurtUI.GetComponent<Renderer>().material.color;
        if (_hurtFlickerAccum > interval)
        {
            _hurtFlickerAccum = 0.0f;
            renderColor.a = maxAlpha;
        }
        else
        {
            renderColor.a = Mathf.Lerp(maxAlpha, 0.1f, _hurtFlickerAccum / interval);
            _hurtFlickerAccum += Time.deltaTime;
        }
        _pcHurtUI.GetComponent<Renderer>().material.color = renderColor;
    }

    void UpdateUI_Hurt()
    {
        if (null != _pcHurtUI)
        {
            // The overlay is hidden above the HP threshold or while the room is in ROOM_START;
            // otherwise it is shown and flickers up to 0.5 alpha.
            if (_currHP > _hurtThresholdHP || Network.Instance._roomContext.state_ == obritia.Game.RoomState.ROOM_START)
            {
                _pcHurtUI.gameObject.SetActive(false);
            }
            else
            {
                _pcHurtUI.gameObject.SetActive(true);
                TickHurtUI(_hurtFlickerInterval, 0.5f);
            }
        }
    }
    
    /// <summary>
    /// Shows the HP ratio of the first other player in the PVP enemy panel. The loop breaks after
    /// the first non-local player even if that player's object or controller is not found.
    /// </summary>
    public void UpdateEnemyUI_HP()
    {
        if (_pvpEnemyStatController != null)
        {
            Network.RoomContext roomContext = Network.Instance._roomContext;
            
            uint localObjectId = ObjectManager.Instance.GetLocalPCObjectId();
            
            foreach(Network.PlayerContext playerContext in roomContext.players_)
            {
                uint playerObjectId = playerContext.player.instanceInfo.objectId;
                
                // 적 캐릭터 체력바
                if(playerObjectId != localObjectId)
                {
                    Transform enemyTransform = ObjectManager.Instance.FindObject(playerObjectId);
                    if (enemyTransform != null)
                    {
                        TorchCharacterController enemyController = enemyTransform.GetComponent<TorchCharacterController>();
                        if (enemyController != null)
                        {
                            _pvpEnemyStatController.HPGauge = (float) enemyController._currHP / (float) enemyController._MaxHP;
                        }
                    }
        
                    break;
                }
            }    
        }
    }
    
    /// <summary>
    /// Unlike the HP version there is no break, so with several other players the last one found
    /// sets the gauge.
    /// </summary>
    public void UpdateEnemyUI_MP()
    {
        if (_pvpEnemyStatController != null)
        {
            Network.RoomContext roomContext = Network.Instance._roomContext;
            
            uint localObjectId = ObjectManager.Instance.GetLocalPCObjectId();
            
            foreach(Network.PlayerContext playerContext in roomContext.players_)
            {
                uint playerObjectId = playerContext.player.instanceInfo.objectId;
                
                // 적 캐릭터 마나
                if(playerObjectId != localObjectId)
                {
                    Transform enemyTransform = ObjectManager.Instance.FindObject(playerObjectId);
                    if (enemyTransform != null)
                    {
                        TorchCharacterController enemyController = enemyTransform.GetComponent<TorchCharacterController>();
                        if (enemyController != null)
                        {
                            _pvpEnemyStatController.MPGauge = (float) enemyController._currMana / (float) enemyController._MaxMana;
                        }
                    }
                }
            }    
        }
    }
    
    void UpdateUI_HP()
    {
        // In the village, neither the own gauges nor the enemy gauges are touched.
        if (JDConfig.Instance.IsVillage())
        {
            return;
        }
        
        if (_charStatController != null)
        {
            _charStatController.HPGauge = (float)_currHP / (float)_MaxHP;
        }

        UpdateEnemyUI_HP();
    }

    /// <summary>
    /// Besides the gauges, this re-checks the skill buttons: equipped skills that are off cooldown
    /// are enabled only when mana covers their cost.
    /// </summary>
    void UpdateUI_Mana()
    {
        if (JDConfig.Instance.IsVillage())
        {
            return;
        }
        
        UpdateEnemyUI_MP();

        if (_charStatController != null)
        {
            _charStatController.MPGauge = (float)_currMana / (float)_MaxMana;
        }

        foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> keyValue in _skillList)
        {
            TorchPCSkillMgr.Skill skill = keyValue.Value;
            if (skill._equiped == false)
            {
                continue;
            }

            if ( skill._currCoolTime < Mathf.Epsilon) // has no cool time
            {
                // Both sides are cast to uint, which drops fractions. A cost of 10 with 9.7 mana
                // compares 9 with 10 and disables the button; 10.9 mana gives 10 and enables it.
                // Skills on cooldown are not changed here.
                if ((uint)skill._requiredMana > (uint)_currMana)
                {
                    EnableSkillButtons(skill, false);
                }
                else
                {
                    EnableSkillButtons(skill, true);
                }
            }
        }
    }
    
    /// <summary>
    /// The death sequence. It disables the character controller, plays the death animation, waits,
    /// then shows the resurrect dialog for the current mode. When ShowResurrect returns false,
    /// GiveUp is called.
    /// </summary>
    IEnumerator Process_PCDeath()
    {
        _charController.enabled = false;
        

        CampaignManager.Instance.DeadCount = CampaignManager.Instance.DeadCount + 1;
        
        ResetPCState();

        // called for safety.
        if (IsRageMode())
        {
            ResetRageStatus();
        }

        if (null != _dieSounds && _dieSounds.Length > 0)
        {
            // Random.Range with integer arguments excludes the upper bound, so every index of
            // _dieSounds can be chosen.
            PlaySound(_dieSounds[Random.Range(0 , _dieSounds.Length)], 1);
        }
        
        _charState = eCharState.e_Dead;

        string deadAnim;   
        {
            // Ring-out uses its own animation and is the only case that gets root motion. The
            // pending flag is used up here and remembered in _isDeadAnimPlayedRingOut, which keeps
            // floor snapping off.
            deadAnim = _isWaitForRingOut ? _animContext.ringOutAnim.name : _animContext.dead_standingAnim.name;
            _applyRootMotion = _isWaitForRingOut; // ring_out 인경우에만 rootmotion 을 적용.
            _isDeadAnimPlayedRingOut = _isWaitForRingOut;
            _isWaitForRingOut = false;
        }

        _isDeadAnimPlayed = true;

        //death
        GetComponent<Animation>()[deadAnim].layer = 2;
        // ClampForever holds the last frame after the clip ends, and the 0.1 s StopAll crossfade
        // fades out the other clips.
        GetComponent<Animation>()[deadAnim].speed = _animContext.deadAnimPlayRate;
        GetComponent<Animation>()[deadAnim].time = 0.0f;
        GetComponent<Animation>()[deadAnim].wrapMode = WrapMode.ClampForever;
        
        GetComponent<Animation>().CrossFade(deadAnim, 0.1f, PlayMode.StopAll);
        
        // 타임어택인 경우 : 죽으면 진다. 
        JDConfig jdConfig = JDConfig.Instance;
        if (jdConfig.IsSingleTimeAttack())
        {
            TimeAttackContext.Instance.StopTimer();
        }
        
        if (jdConfig.IsPVP())
        {
            yield return new WaitForSeconds(3.0f);
        }
        else
        {
            // Waits for the clip's real duration plus 1 s. For example, length 2 at speed 0.5 is 4
            // s, so the wait is 5 s. PVP uses a fixed 3 s instead.
            yield return new WaitForSeconds(GetComponent<Animation>()[deadAnim].length / GetComponent<Animation>()[deadAnim].speed + 1.0f);
        }

        // rootmotion 을 적용하여 미끌려서 내려오는 연출이 필요한 경우에만 적용한다.
        _applyRootMotion = false;

        // The animation is marked as finished even when the dialog step below is skipped.
        _isDeadAnimEnd = true;
        if (jdConfig.IsServerControl())
        {
            // Under server control with the room in ROOM_START, no dialog is shown.
            if (Network.Instance._roomContext.state_ == obritia.Game.RoomState.ROOM_START)
            {
                yield break;
            }
        }
        
        //resurrection
        if (jdConfig.IsPVP())
        {
            bool resurrectAvaliable = GameDeathResurrectDialogController.ShowResurrect();
            if (!resurrectAvaliable)
            {
                GiveUp();
            }
        }
        
        else if (jdConfig.IsSingleNormal())
        {
            //<--stage02에서 보스 체력 0일 때 팝업 미출력
            if(CampaignManager.Instance.IsEndGame == true)
            {
                // In single normal mode, no popup is shown once the game has already ended.
                yield break;
            }

            //<---resurrection popup
            bool resurrectAvaliable = GameSingleResurrectDialogController.ShowResurrect();
            if (!resurrectAvaliable) 
            {
                GiveUp();
            }
            //---->resurrection popup
        }
        else if (jdConfig.IsCrack())
        {
            bool resurrectAvaliable = GameCrackResurrectDialogController.ShowResurrect();
            if (!resurrectAvaliable)
            {
                GiveUp();
            }
        }
        else if (jdConfig.IsDailyDungeon())
        {
            bool resurrectAvaliable = GameDailyDungeonResurrectDialogController.ShowResurrect();
            if (!resurrectAvaliable)
            {
                GiveUp();
            }
        }
        else if (jdConfig.IsLabyrinth())
        {
            bool resurrectAvaliable = GameLabyrinthResurrectDialogController.ShowResurrect();
            if (!resurrectAvaliable)
            {
                GiveUp();
            }
        }
        else if (jdConfig.IsTower())
        {
            // Tower mode has no resurrect dialog and always gives up.
            GiveUp();
        }
        else if (jdConfig.IsBossRaid())
        {
            bool resurrectAvaliable = GameBossResurrectDialogController.ShowResurrect();
            if (!resurrectAvaliable)
            {
                GiveUp();
            }
        }
    }

    /// <summary>
    /// Hides the resurrect dialog, but only in crack, single normal, PVP and boss raid modes.
    /// </summary>
    public void StopResurrectUI()
    {    
        JDConfig jdConfig = JDConfig.Instance;
        if (jdConfig.IsCrack() == true)
        {
            GameCrackResurrectDialogController.HideResurrect();
        }
        else if (jdConfig.IsSingleNormal() == true)
        {
            GameSingleResurrectDialogController.HideResurrect();
        }
        else if (jdConfig.IsPVP() == true)
        {
            GameDeathResurrectDialogController.HideResurrect();
        }
        else if (jdConfig.IsBossRaid() == true)
        {
            GameBossResurrectDialogController.HideResurrect();
        }          
    }

    /// <summary>
    /// A countdown updated once per second. For example, 3 shows 3, 2 and 1, then hides after about
    /// 3 s. It ends early and hides the label when the death match is over.
    /// </summary>
    IEnumerator Process_DeathMatch_ResurrectTimer(int resurrectTime)
    {
        _uiController._resurrectTime.gameObject.SetActive(true);

        while (resurrectTime > 0)
        {
            if (DeathMatchContext.Instance.IsGameEnded())
            {
                ((PanelInGameControllerBase)_uiController)._resurrectTime.gameObject.SetActive(false);
                yield break;
            }
            
            ((PanelInGameControllerBase)_uiController)._resurrectTime.Text = TorchStringTable.Instance.GetString("resurrect_wait", true) + "\r\n" + resurrectTime.ToString();
            yield return new WaitForSeconds(1.0f);
            --resurrectTime;
        }
        
        ((PanelInGameControllerBase)_uiController)._resurrectTime.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Refreshes the UI after the base resurrect, clears the death and rage flags, counts the
    /// resurrection and returns to idle. In PVP solo, the ultimate skill's current cooldown is read
    /// into _ultimate_coolTime before ResetCoolTimes runs.
    /// </summary>
    public override void Resurrect(int resultHp, int resultMp, bool bInvincible = true)
    {
        base.Resurrect(resultHp, resultMp, bInvincible);
        
        UpdateUI_HP();
        UpdateUI_Mana();
        
        // 보스모드는 전용스킬 1개만 사용 => PVP 솔로에 한해서 철권 게이지 리셋
        if (JDConfig.Instance.IsPVP_Solo())
        {
            if (null != _skillList)
            {
                // 1. 필살기 스킬 검색(궁극기)
                foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> keyValue in _skillList)
                {
                    // Only the first equipped ultimate is used; skills without level data are
                    // skipped.
                    if (keyValue.Value._levelData != null && keyValue.Value._levelData.SkillGroup == (int)GameCommonController.SkillGroup.GROUP_ULTIMATE &&
                        keyValue.Value._equiped == true)
                    {
                        _ultimate_coolTime = keyValue.Value._currCoolTime;
                        break;
                    }
                }
            }            

            // 2. 철권게이지 리셋
            if (_charStatController != null && _charStatController.RageActive == true)
            {
                _charStatController.RageActive = false;
                _charStatController.RageGauge = 0.0f;
            }
        }
        
        ResetCoolTimes();
        
        // Re-enables the character controller that Process_PCDeath disabled at its start.
        _charController.enabled = true;

        _isDeadAnimPlayed = false;
        _isDeadAnimPlayedRingOut = false;
        _isDeadAnimEnd = false;
        _applyRootMotion = false;
        
        _isRageMode = false;
        _isRageModeReady = false;
        
        ++_resurrectCount;
        
        SmoothTransitToIdle(0.0f, true);
        
        JDConfig jdConfig = JDConfig.Instance;
        {
            if (jdConfig.IsSingleNormal())
            {
                //<---resurrection
                GameSingleResurrectDialogController.HideResurrect();
                //--->resurrection

                if (JDConfig.Instance.IsSingleTimeAttack())
                {
                    // Resumes the timer that Process_PCDeath stopped; this check sits inside the
                    // single normal branch.
                    TimeAttackContext.Instance.ResumeTimer();
                }
            }
            else if (jdConfig.IsCrack())
            {
                GameCrackResurrectDialogController.HideResurrect();
            }
            else if (jdConfig.IsPVP())
            {
                GameDeathResurrectDialogController.HideResurrect();
            }
            else if (jdConfig.IsBossRaid())
            {
            }
        }
        

        if (bInvincible)
        {
            if (jdConfig.IsPVP() || jdConfig.IsPVE() || jdConfig.IsSingleNormal())
            {
                // Invincibility lasts 2 s in juggernaut PVP and 3 s otherwise, and only applies in
                // PVP, PVE or single normal.
                float invTime = JDConfig.Instance.IsPVP_JuggernautMode() == true ? 2f : 3f;
                StartCoroutine("Process_ResurrectInvincible", invTime);
            }
        }
    }
    
    /// <summary>
    /// Turning juggernaut on removes item debuffs and resets the ultimate-used flag. HP, mana and
    /// cooldowns are refreshed in both directions.
    /// </summary>
    public override void ToggleJuggernautState(bool active, uint maxHP, uint curHP, float speedFactor)
    {
        base.ToggleJuggernautState(active, maxHP, curHP, speedFactor);

        if (active)
        {
            // remove ability of forced debuff
            removeItemAbnormal();
            _isJuggernautUsedUltimateSkill = false;
        }

        // update personal UI.
        UpdateUI_HP();
        UpdateUI_Mana();
        ResetCoolTimes();
    }

    public override void ChangeJuggernautState(bool active, uint juggernautState, uint maxHp, uint curHp)
    {
        base.ChangeJuggernautState(active, juggernautState, maxHp, curHp);

        UpdateUI_HP();
    }

    /// <summary>
    /// The death path for lethal damage: the base kill, an HP bar update, then the death coroutine
    /// started by name.
    /// </summary>
    public override void Kill(Transform attacker, Vector3 attackPos)
    {
        base.Kill(attacker, attackPos);

        UpdateUI_HP();

        StartCoroutine("Process_PCDeath");
    }

    /// <summary>
    /// The skill or combo priority is used, plus a single-play bonus when not under server control.
    /// The character-level values, or the PVP solo overrides, are used only when no skill applies,
    /// and they are replaced rather than added to. For example, a combo hit priority of 3 with a
    /// single bonus of 2 gives 5 offline and 3 under server control.
    /// </summary>
    public override ResistPriority GetResistPriority(int hitSkillIndex, int comboIndex)
    {
        ResistPriority resistPriority = new ResistPriority(_resistPriority._hitStateResistPriority, _resistPriority._pushResistPriority);
        if (JDConfig.Instance.IsPVP_Solo())
        {
            // 철권 스킬 넉백 슈퍼아머는 별도로...
            resistPriority = new ResistPriority(_resistPVPSoloPriority._hitStateResistPriority, _resistPVPSoloPriority._pushResistPriority);            
        }

        // An explicit hitSkillIndex wins; otherwise the selected skill counts only while
        // attacking.
        int skillIndex = -1;
        if (hitSkillIndex != -1)
        {
            skillIndex = hitSkillIndex;
        }
        else if (IsAttackState())
        {
            skillIndex = _selectedSkillIndex;
        }

        if (-1 == skillIndex)
        {
            return resistPriority;
        }

        TorchPCSkillMgr.Skill skill = _skillList[skillIndex];
        if (null == skill)
        {
            return resistPriority;
        }

        bool isSingleCase = !(JDConfig.Instance.IsServerControl());

        if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
        {
            resistPriority._hitStateResistPriority = skill._projContext._resistPriority._hitStateResistPriority +
                (isSingleCase ? skill._projContext._singleAdditiveHitStatePriority : 0);
                
            resistPriority._pushResistPriority = skill._projContext._resistPriority._pushResistPriority +
                (isSingleCase ? skill._projContext._singleAdditivePushPriority : 0);
        }
        else if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
        {
            // A comboIndex of -1 means the current combo. An out-of-range or null combo falls back
            // to the defaults.
            int realComboIndex = (comboIndex != -1) ? comboIndex : _currMeleeComboIndex;

            if (realComboIndex < 0 || realComboIndex >= skill._meleeContext._combos.Length)
            {
                return resistPriority;
            }

            TorchPCSkillMgr.ComboData combo = skill._meleeContext._combos[realComboIndex];
            if (null == combo)
            {
                return resistPriority;
            }

            resistPriority._hitStateResistPriority = combo._resistPriority._hitStateResistPriority +
                (isSingleCase ? combo._singleAdditiveHitStatePriority : 0);

            resistPriority._pushResistPriority = combo._resistPriority._pushResistPriority +
                (isSingleCase ? combo._singleAdditivePushPriority : 0);
        }

        return resistPriority;
    }
    
    /// <summary>
    /// Decides how to react to a hit. Nothing happens while invincible, which includes a successful
    /// evade roll, or in PVP rage mode. In PVP, an attacking skill whose _pvpPriority beats the
    /// last hit's priority cancels the hit state but keeps the push back.
    /// </summary>
    void StartHitState(Transform attacker, HitStatusAttr attr, ref bool isGoToHitState, ref bool isPushBack, float pushRotation)
    {
        bool isInvincibleState = IsInvincibleAttackState();
        
        // unit 특수기술 중에 무적상태인경우.
        if (isInvincibleState)
        {
            isGoToHitState = false;
            isPushBack = false;
            return;
        }
        
        if (JDConfig.Instance.IsPVP())
        {
            if (_isRageMode == true)
            {
                isGoToHitState = false;
                isPushBack = false;
                return;
            }
            
            if (isGoToHitState && IsAttackState() && _selectedSkillIndex != -1)
            {
                TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
                if (skill != null && skill._pvpPriority > _lastHit_PVPPriority)
                {
                    isGoToHitState = false;
                }
            }
        }


        bool realIsGoToHitState = isGoToHitState;

        // A knocked-down character ignores new hit states, and it also gets no hit reaction,
        // because realIsGoToHitState is still true.
        if (realIsGoToHitState && !IsKnockdowned())
        {
            if (IsAttackState())
            {             
                ResetAttackState(0);
            }

            // Stopping and resetting before restarting lets the newest hit replace one in
            // progress. The arguments travel through _pcHitArg rather than through the
            // StartCoroutine call.
            StopCoroutine("Process_PCHit");
            ResetPCHitState(true);

            _pcHitArg.attacker = attacker;
            _pcHitArg.attr = attr;
            _pcHitArg.pushRotation = pushRotation;
            StartCoroutine("Process_PCHit");
        }
        else if (!realIsGoToHitState)
        {
            // The reaction needs an attacker, real damage, no attack in progress and
            // CanHitReacting. It is restarted, so only one copy runs.
            if (null != attacker && !attr.doNotApplyDamage && !IsAttackState() && CanHitReacting())
            {
                StopCoroutine("Process_HitReaction");
                StartCoroutine("Process_HitReaction");
            }
        }
    }

    public override void CalcResist(Transform attacker, int hitSkillIndex, int comboIndex, HitStatusAttr attr, ref bool isGotoHitState, ref bool isPushBack)
    {
        // After the base resistance, both the hit state and push back are cancelled for
        // hit/push-resistant or invincible skills, and under the _isBuffHitPushResistState buff.
        // Skill index 0 is not covered by the > 0 test.
        base.CalcResist(attacker, hitSkillIndex, comboIndex, attr, ref isGotoHitState, ref isPushBack);

        if ( IsAttackState() )
        {
            if (_selectedSkillIndex > 0)
            {
                // 캐릭인덱스 이용시에만 통과. <-- 예외처리 차후점검.
                if (_skillList[_selectedSkillIndex]._isHitPushResist || _skillList[_selectedSkillIndex]._isInvincible)
                {
                    isGotoHitState = false;
                    isPushBack = false;
                    return;
                }
            }            
        }

        if (_isBuffHitPushResistState)
        {
            isGotoHitState = false;
            isPushBack = false;
            return;
        }
    }

    /// <summary>
    /// Each call draws a new value from RandomManager under the evade_per key, so evasion is rolled
    /// on every check; a draw at or below AddEvadePer counts as invincible. Otherwise only an
    /// attacking character with an invincible skill counts, and with checkUltimateSkill the skill
    /// must also be in the ultimate group.
    /// </summary>
    public override bool IsInvincibleAttackState(bool checkUltimateSkill = false)
    {
        // 회피
        float rand = RandomManager.RandomRatioZeroToOne("evade_per");
        if (rand <= PridaRix.JDGameData.CharStat.AddEvadePer)
        {
            return true;
        }
        
        if (IsAttackState() && _selectedSkillIndex != -1)
        {
            bool checkUlti = true;
            if (checkUltimateSkill)
                checkUlti = _skillList[_selectedSkillIndex]._levelData.SkillGroup == (int)GameCommonController.SkillGroup.GROUP_ULTIMATE;
            
            // 무적 스킬.
            return _skillList[_selectedSkillIndex]._isInvincible && checkUlti;
        }

        return false;
    }
}
