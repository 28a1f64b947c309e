/*
 * Handles the local player character's input: skill button pointer events, joystick and WASD
 * movement, tap-to-move, and the cooldown countdowns for skills and potions. UpdateInput is the
 * movement entry point. It returns early when play is stopped, under auto control, when knocked
 * down, or in cinematic mode; otherwise it goes to joystick or keyboard handling, which ends in
 * MoveToTargetDir or a MoveToIdle coroutine. OnDelegateSkillBtn turns PRESS, hold (NO_CHANGE/DRAG)
 * and release events into skill starts, combo continuation, skill transits and charge fire. Across
 * calls it shares _prevInputEvt, _skillInputIndex and the continue flags. Coroutines are started
 * and stopped by name, so a stop followed by a start replaces any pending run.
 */
using System.Collections;
using System.Collections.Generic;
using SecureTypeForUnity;
using UnityEngine;

public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
    /// <summary>
    /// Takes one pointer event for skill button skillInputIndex. The index is zero-based; its +1
    /// form is the value compared against SkillGroup. Input is dropped when play is stopped, when
    /// dead or stunned, in cinematic mode, or in PVP while invincible outside rage mode. Next, the
    /// standing-hit case decides whether this event may break the hit reaction. The rest branches
    /// on event type: PRESS starts or chains skills, NO_CHANGE/DRAG after a PRESS sets the hold
    /// flags, and release-type events end the input.
    /// </summary>
    private void OnDelegateSkillBtn(ref POINTER_INFO ptr, int skillInputIndex)
    {
        if (JDConfig.Instance.IsStopPlaying || _charState == eCharState.e_Dead || _charState == eCharState.e_Hit_Stunned)
        {
            return;
        }

        if (null != _camController && _camController.IsInCinematicMode())
        {
            return;
        }

        bool is_pvp = JDConfig.Instance.IsPVP();

        if (IsInvincible(this) && is_pvp && !_isRageMode)
        {
            return;
        }

        // is_blocked records whether the current hit reaction forbids skill input; a knockdown
        // always blocks.
        bool is_blocked = false;

        if (IsKnockdowned())
        {
            is_blocked = true;
        }
        else if (_charState == eCharState.e_Hit_Standing)
        {
            // While in the standing-hit state, only a new PRESS can break out of the reaction.
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
            {
                bool is_overridable = false;
                // In PVP a press overrides the hit only if the skill's _pvpPriority is strictly
                // greater than the last hit's priority, or if it is a group-4 skill and
                // IsUltimateSkillAvailable is true. For example, priority 3 against a last-hit
                // priority of 3 stays blocked. Outside PVP every press overrides.
                if (is_pvp)
                {
                    int skillSlotIndex = GetSkillIndex(skillInputIndex + 1);
                    TorchPCSkillMgr.Skill skill = _skillList[skillSlotIndex];
                    if (null != skill)
                    {
                        bool is_ultimate = IsUltimateSkillAvailable() && skill._levelData.SkillGroup == 4;
                        if (skill._pvpPriority > _lastHit_PVPPriority || is_ultimate)
                        {
                            // The state can be overrided by a new skill input.
                            is_overridable = true;
                        }
                    }
                }
                else
                {
                    is_overridable = true;
                }

                if (is_overridable)
                {
                    is_blocked = false;
                    // Stop to hit state
                    StopCoroutine("Process_PCHit");
                    ResetPCHitState(true);
                }
                else
                {
                    is_blocked = true;
                }
            }
            else if(ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
            {
                // A held button during the hit reaction does nothing now. It records PRESS in
                // _prevInputEvt, though, so later hold events are handled by the hold branch below
                // as a continued press.
                is_blocked = false;
                _prevInputEvt = POINTER_INFO.INPUT_EVENT.PRESS;
                return;
            }
            else
            {
                // Releases and any other events during the hit reaction count as blocked.
                is_blocked = true;
            }
        }
        
        if (is_blocked)
        {
            // Blocked input resets the skill button state and goes no further.
            ResetSkillBtnState();
            return;
        }

        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            // The pressed button is kept for later events of the same press; a release sets it
            // back to -1.
            _skillInputIndex = skillInputIndex;
            // When not attacking, combo, charge and counter flags left from an earlier skill are
            // cleared and the skill mapped to this button is started. GetSkillIndex maps the
            // 1-based button number to a _skillList slot. An empty slot ends the call without
            // updating _prevInputEvt.
            if (!IsAttackState())
            {
                _isNeedToContinueNextCombo = false;
                _isNeedToContinueCharge = false;
                _isCounterBlockCanceled = false;
                int skillSlotIndex = GetSkillIndex(_skillInputIndex + 1);
                TorchPCSkillMgr.Skill skill = _skillList[skillSlotIndex];
                if (null == skill)
                {
                    return;
                }

                // A failed start returns here, so _prevInputEvt keeps its earlier value and a
                // following hold is not treated as part of this press.
                if(false == StartSkillAttack(-1))
                {
                    return;
                }
            }
            else if (_charState == eCharState.e_SkillAttack_Melee)
            {
                TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
                if (null == skill)
                {
                    return;
                }

                TorchPCSkillMgr.ComboData combo = skill._meleeContext._combos[_currMeleeComboIndex];
                if (null == combo)
                {
                    return;
                }

                int pressedInputIndex = _skillInputIndex + 1;
                if (pressedInputIndex == skill._levelData.SkillGroup)
                {
                    bool do_transit = false;
                    // A transit happens only when all of these hold: the combo step allows it, an
                    // attack animation name is set, the target slot holds a learned skill, and the
                    // animation time has passed _transitStartTime. For example, with
                    // _transitStartTime 0.4 and the animation at 0.5 s the transit fires; at 0.3 s
                    // the press only requests the next step.
                    if (combo._comboTransitData._allowedTransit && !string.IsNullOrEmpty(_currAttackAnimName))
                    {
                        TorchPCSkillMgr.Skill transitSkill = _skillList[combo._comboTransitData._transitSkillIndex];
                        if (null != transitSkill
                            && transitSkill._learned
                            && GetComponent<Animation>()[_currAttackAnimName].time > combo._comboTransitData._transitStartTime)
                        {
                            do_transit = true;
                        }
                    }

                    if (do_transit)
                    {
                        // For a transit the combo input index goes to 0 before the transit skill
                        // starts.
                        _currMeleeComboInputIndex = 0;

                        if (false == StartSkillAttack(combo._comboTransitData._transitSkillIndex))
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Without a transit the input index is set one past the current step; step
                        // 2 gives 3.
                        _currMeleeComboInputIndex = _currMeleeComboIndex + 1;
                    }

                    // The button is animated with true after a continuation or transit, and with
                    // false on release.
                    AnimateSkillBtn(true);
                }
                else
                {
                    // Another button can interrupt the step in three cases: the step is cancelable
                    // by other attacks, rage mode is on and the pressed button is not button 1, or
                    // the animation is in the tail-cut window. That window is the last
                    // _customTailCutTime seconds of the step's animation. For example, a 1.2 s
                    // clip with a 0.3 tail cut accepts the new skill from 0.9 s on; a tail cut of
                    // Epsilon or less turns the window off.
                    bool can_be_preempted = combo._isCancelable_ByOtherAttack || (_isRageMode && pressedInputIndex != 1);
                    bool is_tailcut_time = (combo._customTailCutTime > Mathf.Epsilon && GetComponent<Animation>()[combo._anim.name].time >= combo._anim.length - combo._customTailCutTime); 
                    if (can_be_preempted || is_tailcut_time)
                    {
                        // If a chain-attack callback is registered, it runs before the new skill
                        // starts.
                        if (null != _callBack_ChainAttack)
                        {
                            _callBack_ChainAttack();
                        }

                        if (false == StartSkillAttack(-1))
                        {
                            return;
                        }
                    }
                }
            }
            else if (_charState == eCharState.e_SkillAttack_Projectile)
            {
                TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
                if (null == skill)
                {
                    return;
                }

                // Once past the last projectile combo entry, further presses are ignored.
                if (_currProjectileComboIndex >= skill._projContext._projCombos.Length)
                {
                    return;
                }

                TorchPCSkillMgr.ProjectileComboData combo = skill._projContext._projCombos[_currProjectileComboIndex];

                int pressedInputIndex = _skillInputIndex + 1;
                if (pressedInputIndex == skill._levelData.SkillGroup)
                {
                    bool do_transit = false;
                    // A null projectile combo entry means a same-button press neither transits nor
                    // continues, and the button is not animated.
                    if (combo != null)
                    {
                        if (combo._comboTransitData._allowedTransit && !string.IsNullOrEmpty(_currAttackAnimName))
                        {
                            TorchPCSkillMgr.Skill transitSkill = _skillList[combo._comboTransitData._transitSkillIndex];
                            if (null != transitSkill
                                && transitSkill._learned
                                && GetComponent<Animation>()[_currAttackAnimName].time > combo._comboTransitData._transitStartTime)
                            {
                                do_transit = true;
                            }
                        }

                        if (do_transit)
                        {
                            // On a transit the projectile combo index itself returns to 0 before
                            // the transit skill starts.
                            _currProjectileComboIndex = 0;

                            if (false == StartSkillAttack(combo._comboTransitData._transitSkillIndex))
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Without a transit the projectile input index is set one past the
                            // current projectile step.
                            _currProjectileComboInputIndex = _currProjectileComboIndex + 1;
                        }

                        AnimateSkillBtn(true);
                    }
                }
                else
                {
                    bool can_be_preempted = (combo != null && combo._isCancelable_ByOtherAttack) || (_isRageMode && pressedInputIndex != 1);
                    bool is_tailcut_time = (skill._projContext._customTailCutTime > Mathf.Epsilon && GetComponent<Animation>()[skill._projContext._anim.name].time >= skill._projContext._anim.length - skill._projContext._customTailCutTime);
                    if (can_be_preempted || is_tailcut_time)
                    {
                        if (null != _callBack_ChainAttack)
                        {
                            _callBack_ChainAttack();
                        }

                        if (false == StartSkillAttack(-1))
                        {
                            return;
                        }
                    }
                }
            }

            // Only presses that reach this line are recorded. The early returns above leave
            // _prevInputEvt unchanged, and the hold branch acts only when it equals PRESS.
            _prevInputEvt = ptr.evt;
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE || ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
        {
            // Holding is acted on only when the last recorded event was PRESS.
            if (_prevInputEvt == POINTER_INFO.INPUT_EVENT.PRESS)
            {
                if (IsAttackState() && _selectedSkillIndex != -1)
                {
                    // For non-charge skills, holding requests the next combo step. Melee
                    // counter-attack skills are the exception: they set the continue flag to
                    // false.
                    if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_None)
                    {
                        bool is_overridable = true;
                        TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
                        if (null != skill && skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee && skill._meleeContext._isCounterAttack)
                        {
                            is_overridable = false;
                        }
                        _isNeedToContinueNextCombo = is_overridable;
                    }
                    else if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
                    {
                        // While charging, holding asks for the charge to continue.
                        _isNeedToContinueCharge = true;
                    }
                    else if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End)
                    {
                        // Once the charge has reached its end stage, a hold is treated as a
                        // release. Continuation is cleared and _prevInputEvt becomes RELEASE, so
                        // later hold events are ignored until a new press.
                        _isNeedToContinueCharge = false;
                        _prevInputEvt = POINTER_INFO.INPUT_EVENT.RELEASE;
                    }
                }

                // Holding button 0 in a cancelable state starts the skill again. A successful
                // start sets _prevInputEvt back to PRESS, so later hold events in a cancelable
                // state try again.
                if (IsCancelableState() && skillInputIndex == 0)
                {
                    _skillInputIndex = skillInputIndex;
                    if (true == StartSkillAttack(-1))
                    {
                        _prevInputEvt = POINTER_INFO.INPUT_EVENT.PRESS;
                    }
                }
            }
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
        {
            AnimateSkillBtn(false);

            if (IsAttackState() && _selectedSkillIndex != -1)
            {
                // Releasing during a charge fires it: Process_DelayChargeFire is restarted and the
                // method returns before the cleanup below. _skillInputIndex, _prevInputEvt and the
                // continue flags therefore keep their values.
                if (_currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
                {
                    StopCoroutine("Process_DelayChargeFire");
                    StartCoroutine("Process_DelayChargeFire");
                    return;
                }
                else
                {
                    // Releasing a melee counter-attack skill before a counter has succeeded
                    // cancels the block. The coroutine waits for the minimum block time, then
                    // blends to idle over 0.15 s.
                    TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
                    if (null != skill 
                        && skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee 
                        && skill._meleeContext._isCounterAttack
                        && false == _isCounterAttackSucceeded)
                    {
                        _isCounterBlockCanceled = true;
                        StartCoroutine(Process_BlendCounterToIdle(skill._meleeContext._counterAttackCtx._minCounterBlockDuration, 0.15f));
                    }
                }
            }

            // Shared release cleanup: no button is held and no continuation is requested.
            _skillInputIndex = -1;
            _prevInputEvt = ptr.evt;

            _isNeedToContinueNextCombo = false;
            _isNeedToContinueCharge = false;
        }
    }

    /// <summary>
    /// Waits until the current attack animation has played at least minBlockDuration seconds, so
    /// even an immediate release keeps the counter pose that long. It then stops the melee skill
    /// coroutine and, under server control, reports the skill end. Finally it crossfades to idle
    /// over blendOutTime and resets the skill attack state after the blend has elapsed.
    /// </summary>
    IEnumerator Process_BlendCounterToIdle(float minBlockDuration, float blendOutTime)
    {
        while (GetComponent<Animation>()[_currAttackAnimName].time < minBlockDuration)
        {
            yield return null;
        }

        StopCoroutine("ProcessSkillAttack_Melee");

        if (JDConfig.Instance.IsServerControl())
        {
            Network.Instance.SendSkillEndReq(this, _selectedSkillIndex);
        }

        GetComponent<Animation>().CrossFade(_idleAnim.name, blendOutTime, PlayMode.StopAll);

        yield return new WaitForSeconds(blendOutTime);

        ResetSkillAttackState(true);
    }

    /// <summary>
    /// Lets auto control fire a charged skill the same way a button release does; the restart
    /// cancels any pending fire first.
    /// </summary>
    public void ChargeFireByAutoControl()
    {
        StopCoroutine("Process_DelayChargeFire");
        StartCoroutine("Process_DelayChargeFire");
    }

    /// <summary>
    /// Fires the charged skill's end stage; for melee skills it does nothing. It waits until the
    /// projectile animation reaches _chargingToEndTransitTime, with the wait divided by play speed.
    /// For example, a transit time of 1.0, a current time of 0.6 and a speed of 2 give 0.2 s. A
    /// remaining delay of 0.01 or less skips the wait.
    /// </summary>
    private IEnumerator Process_DelayChargeFire()
    {
        TorchPCSkillMgr.Skill selSkill = _skillList[_selectedSkillIndex];
        if (selSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
        {
            yield break;
        }

        // The charge type is saved before ResetAttackState and written back after it, so
        // StartSkillAttack sees the same charge stage as before the reset.
        TorchPCSkillMgr.ChargeSkillType prevChargeSkillType = _currChargeSkillType;
        float delay = selSkill._chargeContext._chargingToEndTransitTime - GetComponent<Animation>()[selSkill._projContext._anim.name].time;
        if (delay > 0.01f)
        {
            yield return new WaitForSeconds(delay / selSkill._projContext._animPlaySpeed);
        }

        ResetAttackState();

        _currChargeSkillType = prevChargeSkillType;
        // The cooldown is cleared so that the fire stage can start; the charging pass left it at zero
        // and took no mana.
        selSkill._currCoolTime = (SecureFloat)0.0f;

        // If the fire stage cannot start, the charge type returns to e_None and later input is not
        // treated as charging.
        if (false == StartSkillAttack(_selectedSkillIndex))
        {
            _currChargeSkillType = TorchPCSkillMgr.ChargeSkillType.e_None;
        }
    }

    /// <summary>
    /// Counts each skill's cooldown down by Time.deltaTime and sets its button state through
    /// EnableSkillButtons or the input controller. Does nothing when _inputController is missing.
    /// </summary>
    private void UpdateSkillCoolTimes()
    {
        if (null == _inputController)
        {
            return;
        }

        foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> each in _skillList)
        {
            TorchPCSkillMgr.Skill each_skill = each.Value;
            // While a charge is in progress, every charge skill is skipped: its cooldown does not
            // count down and its button is left as it is.
            if (each_skill._chargeContext._isChargeSkill && _currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
            {
                continue;
            }

            // In juggernaut PVP mode, while this character is in the juggernaut state, group-4
            // skills are disabled and their cooldown does not count down.
            if (JDConfig.Instance.IsPVP_JuggernautMode() && IsJuggernautState() && each_skill._levelData.SkillGroup == 4)
            {
                EnableSkillButtons(each_skill, false);

                continue;
            }
            else if ((uint)(float)each_skill._requiredMana > (uint)(float)_currMana)
            {
                if ((float)each_skill._currCoolTime > Mathf.Epsilon)
                {
                    each_skill._currCoolTime = (SecureFloat)Mathf.Max(0.0f, (float)each_skill._currCoolTime - Time.deltaTime);
                }
                // Disable the skill button
                EnableSkillButtons(each_skill, false);
                continue;
            }

            // Affordable skills on cooldown count down. The button is enabled on the frame the
            // cooldown clamps to exactly 0; otherwise the group is passed to SetSkillGroupEnabled
            // as disabled, together with the time left.
            if ((float)each_skill._currCoolTime > Mathf.Epsilon)
            {
                each_skill._currCoolTime = (SecureFloat)Mathf.Max(0.0f, (float)each_skill._currCoolTime - Time.deltaTime);

                if (each_skill._currCoolTime == 0.0f)
                {
                    // Enable the skill button
                    EnableSkillButtons(each_skill, true);
                }
                else
                {
                    _inputController.SetSkillGroupEnabled(each_skill._levelData.SkillGroup, false, (float)each_skill._currCoolTime);
                }
            }
        }
    }

    /// <summary>
    /// Counts down the HP and MP potion cooldowns and shows the time left rounded to the nearest
    /// second: 2.4 shows 2 and 2.5 shows 3. At zero the countdown label is hidden. The potion's
    /// TileIndex is reset to 0 only on the frame the label was still active. Nothing runs unless
    /// all four UI references are set.
    /// </summary>
    private void UpdatePotionCoolTimes()
    {
        if (null == _uiHPPotionCool || null == _uiMPPotionCool || null == _uiHPPotion || null == _uiMPPotion)
        {
            return;
        }

        if (_currHPPotionCoolTime > Mathf.Epsilon)
        {
            _currHPPotionCoolTime = Mathf.Max(0.0f, _currHPPotionCoolTime - Time.deltaTime);
            _uiHPPotionCool.Text = ((int)(_currHPPotionCoolTime + 0.5f)).ToString();

        }
        else
        {
            _currHPPotionCoolTime = 0.0f;
            if (_uiHPPotionCool.gameObject.activeSelf)
            {
                _uiHPPotion.TileIndex = 0;
            }
            _uiHPPotionCool.gameObject.SetActive(false);
        }

        if (_currMPPotionCoolTime > Mathf.Epsilon)
        {
            _currMPPotionCoolTime = Mathf.Max(0.0f, _currMPPotionCoolTime - Time.deltaTime);
            _uiMPPotionCool.Text = ((int)(_currMPPotionCoolTime + 0.5f)).ToString();

        }
        else
        {
            _currMPPotionCoolTime = 0.0f;
            if (_uiMPPotionCool.gameObject.activeSelf)
            {
                _uiMPPotion.TileIndex = 0;
            }
            _uiMPPotionCool.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stopping first ensures at most one Process_PickGold loop runs; false only stops it.
    /// </summary>
    public void ActivatePickGold(bool active)
    {
        StopCoroutine("Process_PickGold");
        if (active)
        {
            StartCoroutine("Process_PickGold");
        }
    }

    /// <summary>
    /// Every 0.1 s, finds colliders on itemLayerMask within 60 units of the character and forces a
    /// trigger-enter on each item behaviour with this transform. The loop ends as soon as PVP is
    /// active.
    /// </summary>
    IEnumerator Process_PickGold()
    {
        while(true)
        {
            if (JDConfig.Instance.IsPVP())
            {
                yield break;
            }

            Collider[] itemCols = Physics.OverlapSphere(transform.position, 60.0f, TorchCharacterController.itemLayerMask);
            if (itemCols.Length > 0)
            {
                foreach (Collider col in itemCols)
                {
                    TorchItemBehaviour itemBehaviour = col.transform.GetComponent<TorchItemBehaviour>();
                    if (null != itemBehaviour)
                    {
                        itemBehaviour.ForcelyTriggerEnter(transform);
                    }
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Flips auto control, or forces it on when force_true is set; force_true never forces it off.
    /// Turning it on makes sure a TorchPCAvatarLocal component exists, starts its AI and keeps the
    /// screen awake. Turning it off stops the AI if the component is present and restores the
    /// system sleep timeout.
    /// </summary>
    public void ToggleAutoControl(bool force_true = false)
    {
        _isAutoControl = !_isAutoControl;

        if (force_true)
            _isAutoControl = force_true;

        if (_isAutoControl)
        {
            pcLocalAvatar = UnityUtil.GetOrAddComponent<TorchPCAvatarLocal>(gameObject);

            if (null == pcLocalAvatar)
            {
                // Add an AI script into the hero
                pcLocalAvatar = gameObject.AddComponent<TorchPCAvatarLocal>();
            }
            pcLocalAvatar.ActivateAvatarAI(true);
            auto_setted = true;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        else
        {
            pcLocalAvatar = (TorchPCAvatarLocal)transform.GetComponent<TorchPCAvatarLocal>();

            if (null != pcLocalAvatar)
            {
                pcLocalAvatar.ActivateAvatarAI(false);
            }
            auto_setted = false;

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public bool IsAutoControl()
    {
        return _isAutoControl;
    }

    /// <summary>
    /// Tells UpdateInput whether skill input is using the character, which hides the destination
    /// indicator. It is true only in an attack state that does not accept move input during the
    /// combo.
    /// </summary>
    private bool UpdateSkillInput()
    {
        if (IsAttackState())
        {
            return !_isAcceptableMoveInputInCombo;
        }
        else if (_charState == eCharState.e_Hit_Standing)
        {
            return false;
        }

        return false;
    }

    private void UpdateMoveInput()
    {
        if (_isJoystickMoveMode)
        {
            UpdateJoystickInput();
        }
        else
        {
            UpdateDirKeyBoardInput();
        }
    }

    /// <summary>
    /// Converts screen pixels into UI-camera units centred on the screen. Each axis becomes a 0..1
    /// ratio, is shifted by -0.5, and is scaled by the orthographic extent. For example, on a
    /// 1920-wide screen with extent 2.0, x 960 gives 0 and x 1920 gives 1.0.
    /// </summary>
    private Vector2 GetUIScreenSpaceJoystickPos(float x, float y)
    {
        Vector2 screenPos = Vector2.zero;

        float xRatio = x / Screen.width;
        float yRatio = y / Screen.height;

        xRatio -= 0.5f;
        yRatio -= 0.5f;

        float uiScreenPosX = xRatio * _uiCamOrthographicSize.x;
        float uiScreenPosY = yRatio * _uiCamOrthographicSize.y;

        screenPos.x = uiScreenPosX;
        screenPos.y = uiScreenPosY;

        return screenPos;
    }

    /// <summary>
    /// Moves the joystick knob toward the finger, clamped to twice the image height from the
    /// finger-down point. With an image height of 50, a drag of 150 units is cut to 100 in the same
    /// direction.
    /// </summary>
    private void UpdateJoystickDirPos(float inputPosX, float inputPosY)
    {
        Vector2 joystickScreenPos = GetUIScreenSpaceJoystickPos(inputPosX, inputPosY);
        Vector2 moveOffset = joystickScreenPos - _joystickFingerDownPos;
        if (moveOffset.magnitude >= _joystickImageSize.y * 2)
        {
            moveOffset = _joystickImageSize.y * 2 * moveOffset.normalized;
            joystickScreenPos = _joystickFingerDownPos + moveOffset;
        }

        // To avoid having affection by parent's UI Transform scale up we use uiJoystick's original local position for setting joystick dir position
        _uiJoystickController._joystickDir.localPosition = new Vector3(joystickScreenPos.x, joystickScreenPos.y, 0.9f) - _uiJoystickController.transform.localPosition;

        // To match to the camera transform forward direction
        _joystickForwardDir = Camera.main.transform.TransformDirection(Vector3.forward);
        // Flattening to the horizontal plane before normalizing keeps the direction of a tilted
        // camera but gives a unit-length ground vector.
        _joystickForwardDir.y = 0.0f;
        _joystickForwardDir = _joystickForwardDir.normalized;

        // The right vector is forward turned 90 degrees about Y: (x, z) becomes (z, -x). For
        // example, forward (0,0,1) gives right (1,0,0).
        _joystickRightDir.x = _joystickForwardDir.z;
        _joystickRightDir.z = -_joystickForwardDir.x;
    }

    /// <summary>
    /// Places the joystick base at (x, y), measured from the bottom-left corner of the centred UI
    /// camera space, and shows it.
    /// </summary>
    public void ForceJoystickToPos( float x, float y )
    {
        Vector3 screenPos;

        screenPos.x = -0.5f * _uiCamOrthographicSize.x + (float)x;
        screenPos.y = -0.5f * _uiCamOrthographicSize.y + (float)y;
        screenPos.z = 1.0f;

        _uiJoystickController.transform.localPosition = screenPos;
        _uiJoystickController.SetActive(true);
    }

    /// <summary>
    /// Begins joystick input at the touch point. The base is placed there but kept at least one
    /// image size in from the left and bottom edges. The camera-relative forward and right
    /// directions are captured for later drag updates.
    /// </summary>
    public void SetupJoystickToPos(float inputPosX, float inputPosY)
    {
        _isJoystickInputEnabled = true;
        _uiJoystickController.SetActive(true);

        Vector2 joystickScreenPos = GetUIScreenSpaceJoystickPos(inputPosX, inputPosY);
        _joystickFingerDownPos.x = Mathf.Max(-0.5f * _uiCamOrthographicSize.x + _joystickImageSize.x, joystickScreenPos.x) ;
        _joystickFingerDownPos.y = Mathf.Max(-0.5f * _uiCamOrthographicSize.y + _joystickImageSize.y, joystickScreenPos.y) ;

        // To avoid having affection by parent's UI Transform scale up we use uiJoystick's original local position for setting joystick dir position
        _uiJoystickController.transform.localPosition = new Vector3(_joystickFingerDownPos.x, _joystickFingerDownPos.y, 1.0f);

        // To match to the camera transform forward direction
        _joystickForwardDir = Camera.main.transform.TransformDirection(Vector3.forward);
        _joystickForwardDir.y = 0.0f;
        _joystickForwardDir = _joystickForwardDir.normalized;

        _joystickRightDir.x = _joystickForwardDir.z;
        _joystickRightDir.z = -_joystickForwardDir.x;
    }

    /// <summary>
    /// Movement is accepted only in cancelable or attack states; every other state, including dead,
    /// knockdown and stun, refuses it.
    /// </summary>
    private bool IsMoveInputAcceptableState()
    {
        if (IsCancelableState() || IsAttackState())
        {
            return true;
        }
        else if (_charState == eCharState.e_Dead || _charState == eCharState.e_Hit_Knockdowned || _charState == eCharState.e_Hit_Stunned)
        {
            return false;
        }
        else
        {
            return false;
        }
    }

    private void UpdateJoystickInput()
    {
        // The standing-hit state is let through here, so the joystick keeps following the finger
        // during a hit reaction.
        if (!IsMoveInputAcceptableState() && _charState != eCharState.e_Hit_Standing)
        {
            ResetJoystickState();
            return;
        }

        Vector3 touchPos = Vector3.zero;
        bool validTouch = false; 

        // Touch Input
        if (Input.touchCount > 0)
        {
            // One finger drives the joystick, tracked by _joystickFingerId, which is -1 when free.
            // A new valid touch is claimed only if the controller accepts its position. The
            // claimed finger moves the knob while input is enabled and frees the joystick when it
            // ends or is canceled.
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch curTouch = Input.GetTouch(i);
                validTouch = (curTouch.phase == TouchPhase.Began || curTouch.phase == TouchPhase.Stationary || curTouch.phase == TouchPhase.Moved);
                if (validTouch && _joystickFingerId == -1)
                {
                    if (_uiJoystickController.IsJoystickInputAvailable(curTouch.position.x, curTouch.position.y))
                    {
                        _joystickFingerId = curTouch.fingerId;
                        touchPos.x = curTouch.position.x;
                        touchPos.y = curTouch.position.y;

                        SetupJoystickToPos(touchPos.x, touchPos.y);

                        break;
                    }
                }
                else if (_joystickFingerId == curTouch.fingerId)
                {
                    if (validTouch && _isJoystickInputEnabled)
                    {
                        touchPos.x = curTouch.position.x;
                        touchPos.y = curTouch.position.y;
                        UpdateJoystickDirPos(touchPos.x, touchPos.y);

                        break;
                    }
                    else if (curTouch.phase == TouchPhase.Ended || curTouch.phase == TouchPhase.Canceled)
                    {
                        _isJoystickInputEnabled = false;
                        _joystickFingerId = -1;

                        break;
                    }
                }
            }
        }
        else
        {
            // With no touches at all, the joystick is reset.
            ResetJoystickState();
        }

        // With the joystick inactive, a moving character is sent to idle. Under server control, a
        // zero-length move request at the current position is sent, and _lastMoveSendTime is
        // zeroed.
        if (!_isJoystickInputEnabled)
        {
            if (null != _uiJoystickController && !_alwaysJoystickShown)
            {
                _uiJoystickController.SetActive(false);
            }

            if (IsMovingState())
            {
                StopCoroutine("MoveToIdle");
                StartCoroutine("MoveToIdle");

                if (JDConfig.Instance.IsServerControl())
                {
                    Network.Instance.SendMoveReq(transform.position, transform.position, 0, GetObjectId());
                }

                _lastMoveSendTime = 0.0f;
            }
        }
        else
        {
            Vector2 normalizedInput = Vector2.zero;
            // The knob offset is divided by the image size and clamped to [-1, 1] per axis, then
            // mapped onto the camera-relative forward and right directions. An offset of (25, 50)
            // with image size (50, 50) gives input (0.5, 1); a zero input sends no move.
            normalizedInput.x = Mathf.Clamp(_uiJoystickController._joystickDir.localPosition.x / _joystickImageSize.x, -1.0f, 1.0f);
            normalizedInput.y = Mathf.Clamp(_uiJoystickController._joystickDir.localPosition.y / _joystickImageSize.y, -1.0f, 1.0f);
            if (normalizedInput.magnitude < Mathf.Epsilon)
            {
                return; 
            }

            Vector3 moveDir = normalizedInput.y * _joystickForwardDir + normalizedInput.x * _joystickRightDir; 
            MoveToTargetDir(moveDir);
        }
    }

    /// <summary>
    /// Stops normal and skill attacks. A nonzero blendOutTime also schedules
    /// Process_BlendOutRootMotion, which clears _isAcceptableMoveInputInCombo after the delay
    /// unless an attack has started again.
    /// </summary>
    public void ResetAttackState(float blendOutTime = 0.0f)
    {
        StopNormalAttack();
        if (_selectedSkillIndex != -1)
        {
            ResetSkillAttackState(true);
        }

        if (blendOutTime != 0.0f)
        {
            StartCoroutine(Process_BlendOutRootMotion(blendOutTime));
        }
    }

    private void UpdateDirKeyBoardInput()
    {
        if (!IsMoveInputAcceptableState() && _charState != eCharState.e_Hit_Standing)
        {
            return;
        }

        // Each WASD key adds a camera axis, so opposite keys cancel out. The sum is flattened and
        // used only when its squared length exceeds 0.01. Otherwise a moving character stops as on
        // joystick release, and move speed is zeroed.
        Vector3 dirKeyInput_Left = Input.GetKey(KeyCode.A) ? -Camera.main.transform.right : Vector3.zero;
        Vector3 dirKeyInput_Right = Input.GetKey(KeyCode.D) ? Camera.main.transform.right : Vector3.zero;
        Vector3 dirKeyInput_Forward = Input.GetKey(KeyCode.W) ? Camera.main.transform.forward : Vector3.zero;
        Vector3 dirKeyInput_Backward = Input.GetKey(KeyCode.S) ? -Camera.main.transform.forward : Vector3.zero;

        Vector3 moveDir = dirKeyInput_Left + dirKeyInput_Right + dirKeyInput_Forward + dirKeyInput_Backward;
        moveDir.y = 0.0f;
        if (moveDir.sqrMagnitude > 0.01f)
        {
            _isKeyBoardDirInputEnabled = true;
            MoveToTargetDir(moveDir);
        }
        else
        {
            if (IsMovingState())
            {
                if (JDConfig.Instance.IsServerControl())
                {
                    Network.Instance.SendMoveReq(transform.position, transform.position, 0, GetObjectId());
                }

                _lastMoveSendTime = 0.0f;

                StopCoroutine("MoveToIdle");
                StartCoroutine("MoveToIdle");
            }

            move_path_behaviour._moveSpeed = 0.0f;
            _isKeyBoardDirInputEnabled = false;
        }
    }

    /// <summary>
    /// When a hit carries a debuff, the attacker, the damage from the attacker's CalcAttack using
    /// the debuff value, and the attribute are stored in _debuffAttackContext before the base
    /// handling. A missing attacker or TorchCharacterController returns false without calling the
    /// base.
    /// </summary>
    protected override bool ApplySkillDebuffState(Transform attacker, HitStatusAttr attr)
    {
        if (null == attacker)
        {
            return false;
        }

        TorchCharacterController charController = attacker.GetComponent<TorchCharacterController>();
        if (null == charController)
        {
            return false;
        }

        if (attr._debuffContext._debuffType != DebuffType.Debuff_None)
        {
            _debuffAttackContext.attacker = attacker;
            _debuffAttackContext.damage = charController.CalcAttack(0, (int)attr._debuffContext._debuffValue);
            _debuffAttackContext.attr = attr;
        }

        return base.ApplySkillDebuffState(attacker, attr);
    }

    /// <summary>
    /// Tap-to-move: a single touch while no skill button is held gives a destination when the touch
    /// starts, and again every _intervalForContinuousMoveCheck seconds while it is held. Any other
    /// touch count resets that timer.
    /// </summary>
    private void UpdateClickAndMoveInput()
    {
        if (!IsMoveInputAcceptableState())
        {
            return;
        }

        Vector2 touchPosition = Vector2.zero;
        bool getInput = false;
        bool shouldProcessContinuousMove = false;
        Vector2 touchMousePosition = Vector2.zero;

        if (Input.touchCount == 1 && _skillInputIndex == -1)
        {
            Touch currTouch = Input.GetTouch(0);
            if (currTouch.phase == TouchPhase.Ended || currTouch.phase == TouchPhase.Canceled)
            {
                _currAccumForContinuosMove = 0.0f;
                _isTouchStarted = false;
            }
            else if (currTouch.phase == TouchPhase.Began || ((currTouch.phase == TouchPhase.Stationary || currTouch.phase == TouchPhase.Moved) && !_isTouchStarted))
            {
                getInput = true;
                touchPosition = currTouch.position;
                _isTouchStarted = true;
                _currAccumForContinuosMove = 0.0f;
            }

            if (_isTouchStarted)
            {
                _currAccumForContinuosMove += currTouch.deltaTime;
                if (_currAccumForContinuosMove > _intervalForContinuousMoveCheck)
                {
                    getInput = true;
                    touchPosition = currTouch.position;
                    _currAccumForContinuosMove = 0.0f;
                }
            }
        }
        else
        {
            _currAccumForContinuosMove = 0.0f;
            _isTouchStarted = false;
        }

        if (getInput || shouldProcessContinuousMove)
        {
            if (!shouldProcessContinuousMove)
            {
                touchMousePosition = touchPosition;
            }

            // Touches that hit interactive UI, tested with a ray from the first UI camera, are
            // ignored.
            _ray.origin = UIManager.instance.uiCameras[0].camera.ScreenToWorldPoint(touchMousePosition);
            _ray.direction = UIManager.instance.uiCameras[0].camera.transform.TransformDirection(Vector3.forward);

            RaycastHit uiRayHit;
            if (Physics.Raycast(_ray, out uiRayHit, float.PositiveInfinity, TorchCharacterController.uiInteractiveLayerMask))
            {
                return;
            }

            _ray = Camera.main.ScreenPointToRay(touchMousePosition);

            RaycastHit rayHit;
            // The world ray tests background, background-object and character layers. Tapping a
            // character of another team marks it as the target instead of moving, unless this
            // character's type is e_Warrior. Any other hit point becomes the move destination.
            int ignoreLayer = TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgLayerMask | TorchCharacterController.charLayerMask;
            if (Physics.Raycast(_ray, out rayHit, float.PositiveInfinity, ignoreLayer))
            {
                int chLayer = rayHit.collider.gameObject.layer;
                if (chLayer == TorchCharacterController.charMobLayer || chLayer == TorchCharacterController.charPCLayer)
                {
                    TorchCharacterController charController = rayHit.collider.gameObject.transform.GetComponent<TorchCharacterController>();
                    if (null != charController && TorchRaceContext.eRaceID.e_Warrior != _objectType && charController.GetTeamID() != GetTeamID())
                    {
                        MarkAsTarget(rayHit.collider.gameObject.transform);
                        return;
                    }
                }

                move_path_behaviour.MoveToPos(rayHit.point, false);
            }
        }
    }

    private IEnumerator Process_BlendOutRootMotion(float blendOutTime)
    {
        yield return new WaitForSeconds(blendOutTime);
        if (!IsAttackState())
        {
            _isAcceptableMoveInputInCombo = false;
        }
    }

    public override void OnPreDestroy()
    {
        base.OnPreDestroy();
    }

    /// <summary>
    /// Puts the character back in a neutral state. It stops attack and hit states, debuffs and
    /// movement, clears joystick and button input, targets and effects, turns off rage mode and
    /// speed modifiers, and drops the current attacker reference.
    /// </summary>
    public void ResetPCState()
    {
        if (IsAttackState())
        {
            ResetAttackState();
        }

        if (IsHitState())
        {
            StopCoroutine("Process_PCHit");
            ResetPCHitState(true);
        }

        StopAllDebuffEffects();

        move_path_behaviour._moveSpeed = 0.0f;

        _isMoveToIdleTransit = false;
        _isUpdatingElementalHitColor = false;

        ShowDestPosIndicator(false);

        ResetJoystickState();
        ResetSkillBtnState();
        MarkAsTarget(null);
        SetDirArrowTarget(null);

        turnOffAllInGameEffects();

        removeItemAbnormal();
        _isRageMode = false;

        ResetSpeedModifier();

        currAttacker = null;
    }

    public void ResetJoystickState()
    {
        if (_isJoystickMoveMode)
        {
            _joystickFingerId = -1;
            _isJoystickInputEnabled = false;

            if (null != _uiJoystickController && !_alwaysJoystickShown)
            {
                _uiJoystickController.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Movement input runs here each update. Skill buttons reach the character through
    /// OnDelegateSkillBtn; UpdateSkillInput only reports the attack state.
    /// </summary>
    private void UpdateInput()
    {
        if (JDConfig.Instance.IsStopPlaying)
        {
            return;
        }

        if (_isAutoControl)
        {
            ResetJoystickState();
            return;
        }

        if (IsHitState() && IsKnockdowned())
        {
            ResetJoystickState();
            return;
        }

        if(null != _camController && _camController.IsInCinematicMode())
        {
            ResetJoystickState();
            return;
        }

        bool skillWasProcessed = UpdateSkillInput();
        if (skillWasProcessed)
        {
            ShowDestPosIndicator(false);
        }
        UpdateMoveInput();
    }

    /// <summary>
    /// Setting the same target again does nothing, and clearing it hides the target indicator. A
    /// new target does not change the indicator here.
    /// </summary>
    public void MarkAsTarget(Transform target)
    {
        if (null != target)
        {
            if (_mainTarget == target)
            {
                return;
            }

            _mainTarget = target;
        }
        else
        {
            if (null != _mainTargetIndicator)
            {
                _mainTargetIndicator.gameObject.SetActive(false);
            }

            _mainTarget = null;
        }
    }

    /// <summary>
    /// Switches to idle at once. If a run-to-idle clip exists, it plays with root motion only in
    /// the village, and root motion is then eased out. The idle crossfade runs only if nothing
    /// changed _charState during that transition.
    /// </summary>
    private IEnumerator MoveToIdle()
    {
        _charState = eCharState.e_Idle;
        ShowDestPosIndicator(false);

        if (null != _runToidleAnim)
        {
            _isMoveToIdleTransit = true;
            _applyRootMotion = JDConfig.Instance.IsVillage();
            _isEasingOutRootMotion = false;

            GetComponent<Animation>().CrossFade(_runToidleAnim.name, 0.1f, PlayMode.StopAll);
            // Waiting 0.1 s less than the clip length leaves room for the 0.1 s idle crossfade.
            yield return new WaitForSeconds(_runToidleAnim.length - 0.1f);

            _isMoveToIdleTransit = false;
            _isEasingOutRootMotion = _applyRootMotion;
            _applyRootMotion = false;
        }

        if (_charState == eCharState.e_Idle)
        {
            GetComponent<Animation>()[_idleAnim.name].time = 0.0f;
            GetComponent<Animation>().CrossFade(_idleAnim.name, 0.1f);
            yield return new WaitForSeconds(0.1f);
        }
        else
        {
            yield return new WaitForSeconds(0.1f);
        }

        _isEasingOutRootMotion = false;
    }
}
