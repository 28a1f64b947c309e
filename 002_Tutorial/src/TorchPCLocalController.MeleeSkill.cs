/*
 * Runs one melee skill as a coroutine and declares the callback signatures it fires. It first
 * checks whether the attack may start, then plays the skill's combos in order, charging cooldown
 * and mana once on the first combo. For each combo it waits for each hit-detect window's start
 * frame and spawns effects. It then hits new valid targets frame by frame until the window ends,
 * and applies camera shake, hit freeze and blood-suck healing. Between combos it decides from the
 * continuation flag and queued input whether to send the next combo packet or end the chain.
 * Finally it blends back to idle and resets attack state or calls StartSkillAttack(-1).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static PridaRix.JDGameData;

public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
	#region Delegates
	/// <summary>
	/// In the coroutine below, the hooks _callBack_SkillAttack, _callBack_PreHitTarget and
	/// _callBack_HitSuccess are invoked only when single-normal mode is on and the hook is
	/// non-null.
	/// </summary>
	public delegate void OnDelegate_HitSuccess(TorchPCLocalController attackerController, TorchCharacterController targetController,
		int skillIndex, int comboIndex, int hitDetectIndex, bool isCritical);
	public delegate void OnDelegate_PreHitTarget(TorchCharacterController targetController, int skillIndex, int comboIndex);
	public delegate void OnDelegate_TargetIsKilled(TorchCharacterController targetController);
	public delegate void OnDelegate_ChainAttack();
	public delegate void OnDelegate_SkillAttack(TorchPCSkillMgr.Skill skill, bool isStart, int skillIndex, int comboIndex);
	public delegate void OnDelegate_PickUpItem(TorchItemDef.ItemCategory itemCategory, TorchItemDef.ItemData.Grade itemGrade);
	public delegate void OnDelegate_ChangeHP(float prevHP, float currHP, int hpDelta);
	#endregion Delegates

#region Coroutines
	/// <summary>
	/// selSkillIndex must be a valid index into _skillList. The coroutine owns _charState, the
	/// combo indices and _currMeleeVictims until it ends.
	/// </summary>
	IEnumerator ProcessSkillAttack_Melee(int selSkillIndex)
	{
		is_last_combo = false;

		#region Not started to attack check
		// A character already marked to die never starts the attack.
		if ( IsDeadReserved() )
		{
			yield break;
		}
		
		//Skip this skills
		if ( JDConfig.Instance.IsPVP() == false ) 
		{
			// Outside PVP, a knocked-down character can't attack at all.
			if ( IsKnockdowned() )
			{
				yield break;
			}

			// While in the standing hit reaction, skill 0 is refused, but any other skill cancels
			// the hit coroutine and its state so the attack can take over.
			if ( _charState == eCharState.e_Hit_Standing )
			{
				if ( selSkillIndex == 0 )
				{
					yield break;
				}

				StopCoroutine("Process_PCHit");
				ResetPCHitState(true);
			}
		}
		#endregion Not started to attack check

		#region Reset current states
		_selectedSkillIndex = selSkillIndex;
		TorchPCSkillMgr.Skill currSkillContext = _skillList[_selectedSkillIndex];
		ResetSkillAttackState(true);
		ZeroOutMoveAnimWeights();
		#endregion Reset current states

		#region Start skill attack animation
		_charState = eCharState.e_SkillAttack_Melee;
		_currMeleeComboInputIndex = 0;
		_currMeleeComboIndex = 0;
		
		ApplySkillBuffState(currSkillContext._meleeContext._skillBuff, false, true);
		TorchPCSkillMgr.Skill_Melee meleeContext = currSkillContext._meleeContext;
		_applyRootMotion = meleeContext._isRootMotion;
		
		bool exitCoroutine = false;
		
		float multiCoolTime = 0.15f;
		
		// Network delays: the start delay is waited after the first combo packet, and the end
		// delay before each combo switch.
		float startDelayTime = Network.Instance.GetActionDelayTime(true);
		float endDelayTime = Network.Instance.GetActionDelayTime(false);
		bool isSingleNormal = JDConfig.Instance.IsSingleNormal();
		string animName = null;
		#endregion Start skill attack animation
		
		#region Loop for combos
		while ( _currMeleeComboIndex < meleeContext._combos.Length )
		{
			TorchPCSkillMgr.ComboData comboData = meleeContext._combos[_currMeleeComboIndex];
			
			#region Play animation
			// is_last_combo is recomputed per combo, e.g. with 3 combos it is true only at index
			// 2.
			is_last_combo = (_currMeleeComboIndex == meleeContext._combos.Length - 1);
			animName = comboData._anim.name;
			_currAttackAnimName = animName;
			// Clip speed scales with the attack speed rate, e.g. 1.0 × 1.5 gives 1.5. Every
			// clip-time wait below divides by this value to get real seconds.
			float animSpeed = comboData._animPlaySpeed*GetAttackSpeedRate();
			GetComponent<Animation>()[animName].layer = 1;
			GetComponent<Animation>()[animName].time = 0.0f;
			GetComponent<Animation>()[animName].speed = animSpeed;
			bool exitHitFrame = false;
			
			// Send skill packet to Server
			if ( _currMeleeComboIndex == 0 )
			{	
				// Set combo Dir
				SetComboStartDir(meleeContext);	
				
				// The first combo packet goes out before the start delay, while cooldown and mana
				// are charged after it.
				sendMeleeComboSkillPacket(0);
				
				if ( startDelayTime > 0 )
				{
					yield return new WaitForSeconds(startDelayTime);
				}

				// Skill Cost
				currSkillContext._currCoolTime = currSkillContext._coolTime;
				// Dealing skills get their cooldown shortened by the stat value.
				if(IsDealingSkill(currSkillContext))
					currSkillContext._currCoolTime -= PridaRix.JDGameData.CharStat.DecDealAttackCooltime;
				
				EnableSkillButtons(currSkillContext, false);

				// Mana is clamped at zero, e.g. 30 mana with 50 required leaves 0.
				_currMana = Mathf.Max(0.0f, (float)_currMana - (float)currSkillContext._requiredMana);
				
				UpdateUI_Mana();
			}
			
			// Reset Pre-counter attack effect
			if ( meleeContext._isCounterAttack && null != _counterBlockEffect )
			{
				// The pre-counter effect is spawned and parented to the character on the first
				// combo, and destroyed as soon as a later combo starts.
				if ( _currMeleeComboIndex == 0 )
				{
					meleeContext._counterAttackCtx._preCounterAttackEffect = Object.Instantiate(this._counterBlockEffect, this.transform.position, this.transform.rotation) as Transform;
					meleeContext._counterAttackCtx._preCounterAttackEffect.parent = this.transform;
					meleeContext._counterAttackCtx._preCounterAttackEffect.localPosition = Vector3.zero;
					meleeContext._counterAttackCtx._preCounterAttackEffect.localRotation = Quaternion.identity;
				}
				else if ( null != meleeContext._counterAttackCtx._preCounterAttackEffect )
				{
					Object.Destroy(meleeContext._counterAttackCtx._preCounterAttackEffect.gameObject, 0.0f);
				}
			}

			// A non-positive blend-out time falls back to 0.15. Any negative blend-in falls back
			// to 0.1, but an explicit 0 is kept.
			multiCoolTime = comboData._blendOutTime > 0.0f ? comboData._blendOutTime : 0.15f;
			
			if ( comboData._hideWeaponElementalEffect)
			{
				ShowWeaponElementalEffect(false);
			}
			
			float crossFadeTime = comboData._blendInTime >= 0f ? comboData._blendInTime : 0.1f;

			// StopAll ends any other playing clip so only this combo's animation drives the pose.
			GetComponent<Animation>().CrossFade(animName, crossFadeTime, PlayMode.StopAll);
			
			if ( isSingleNormal && null != _callBack_SkillAttack )
			{
				_callBack_SkillAttack(currSkillContext, true, _selectedSkillIndex, _currMeleeComboIndex);
			}

			#region Camera shake
			if ( !string.IsNullOrEmpty(comboData._camShakeName) )
			{
				if ( comboData._isCamShake_MaxCam )
				{
					_camController.ChangeCamMode_AdditiveMaxCam(comboData._camShakeName, animSpeed, 2);
				}
				else
				{
					// The shake lasts the clip's real duration, e.g. a 1.2 s clip at speed 1.5
					// gives 0.8 s.
					float camShakeDuration = GetComponent<Animation>()[animName].length/animSpeed;
					_camController.AddCamShake_iTweenPath(comboData._camShakeName, camShakeDuration, 0.0f, true);
				}
			}
			#endregion Camera shake
			
			#region After image
			if ( comboData._afterImageEffect != null )
			{
				// Faces along _comboStartDir, which SetComboStartDir sets before the first combo
				// and before each next-combo packet.
				Transform afterImageObj = EffectFactory.Instance.BorrowObject(comboData._afterImageEffect, transform.position, Quaternion.LookRotation(_comboStartDir)).transform;
				AnimSpeedSyncEffectHandler nestedRoot = afterImageObj.GetComponentInChildren<AnimSpeedSyncEffectHandler>();				
				if ( null != nestedRoot )
				{
					nestedRoot.Initialize(this, GetComponent<Animation>()[animName].length, animSpeed);
				}
				
				TorchEffectQuality effQuality = afterImageObj.GetComponent<TorchEffectQuality>();
				if ( null != effQuality )
				{
					effQuality.DecideQuality(true);
				}
				
				EffectFactory.ReplayRecursively(afterImageObj.gameObject);
			}
			#endregion After image
			
			#region Attack start effect
			if ( comboData._attackStartEffect )
			{
				Transform attackStartEffect = EffectFactory.Instance.BorrowObject(comboData._attackStartEffect, transform.position, Quaternion.LookRotation(_comboStartDir)).transform;
				if ( comboData._linkAttackStartEffect )
				{
					attackStartEffect.parent = transform;
					attackStartEffect.localPosition = comboData._attackStartEffect.localPosition;
					attackStartEffect.localRotation = comboData._attackStartEffect.localRotation;
				}
				
				AnimSpeedSyncEffectHandler nestedRoot = attackStartEffect.GetComponentInChildren<AnimSpeedSyncEffectHandler>();				
				if ( null != nestedRoot )
				{
					nestedRoot.Initialize(this, GetComponent<Animation>()[animName].length, animSpeed);
				}
				
				TorchEffectQuality effQuality = attackStartEffect.GetComponent<TorchEffectQuality>();
				if ( null != effQuality )
				{
					effQuality.DecideQuality(true);
				}
				
				EffectFactory.ReplayRecursively(attackStartEffect.gameObject);
			}
			#endregion Attack start effect
			
			// Move input stays blocked through the hit windows and is reopened from the combo data
			// after the combo-input wait.
			_isAcceptableMoveInputInCombo = false;
			#endregion Play animation

			#region Process hit detect
			for ( int i=0 ; i<comboData._hitDetects.Length ; i++ )
			{
				#region Playing animation test
				// Once the clip has faded out, the remaining hit windows of this combo are
				// skipped.
				if ( exitHitFrame )
				{
					continue;
				}
				#endregion Playing animation test
				
				#region Wait until hit frame comes
				TorchPCSkillMgr.HitDetectContext hitDetCtx = comboData._hitDetects[i];

				// Hit frames are in clip seconds. For example, start 0.6, time 0.2 and speed 2
				// give a real wait of 0.2 s.
				float waitHitFrameSec = (hitDetCtx._hitFrameStart - GetComponent<Animation>()[animName].time);
				if ( waitHitFrameSec > 0.0f )
				{
					yield return new WaitForSeconds(waitHitFrameSec/animSpeed);
				}
				#endregion Wait until hit frame comes
				
				#region Show weapon hit effect
				if ( null != hitDetCtx._attackWeaponEffect )
				{
					Transform effectRoot = transform;
					if ( hitDetCtx._useWeaponEffectRoot )
					{
						effectRoot = (hitDetCtx._currUsedWeapon==TorchPCSkillMgr.WeaponUseCase.e_Left) ? _leftWeaponEffectRoot : _rightWeaponEffectRoot;
					}
					// The offset is rotated by the character's facing, so it stays relative to the
					// body whichever way the character turns.
					Transform attackWeaponEffectObj = EffectFactory.Instance.BorrowObject(hitDetCtx._attackWeaponEffect, (effectRoot.position + transform.rotation * hitDetCtx._weaponEffectOffset), transform.rotation).transform;
					
					// PC는 무기에 붙는다.
					if ( hitDetCtx._followEffectRoot )
					{
						attackWeaponEffectObj.parent = effectRoot;
						attackWeaponEffectObj.localRotation = Quaternion.Euler(hitDetCtx._attackWeaponEffect.eulerAngles);
					}
					
					TorchEffectQuality effQuality = attackWeaponEffectObj.GetComponent<TorchEffectQuality>();
					if ( null != effQuality )
					{
						effQuality.DecideQuality(true);
					}
					
					EffectFactory.ReplayRecursively(attackWeaponEffectObj);
				}
				#endregion Show weapon hit effect
				
				#region Hit detection
				int realHitDetectCount = 0;
				bool isUpdatedHitFreeze = false;
				
				// Collects every target hit successfully during this window across all its frames;
				// the blood-suck code uses it.
				List<Transform> victimControllers = new List<Transform>();
				
				while ( true )
				{
					// _currHitDetects is read right after this call, once per frame while the
					// window is open.
					ProcessHitDetect_MeleeCombo(hitDetCtx);
					
					_currentMultiHitIndex = 0;
					
					for ( int j=0 ; j<_currHitDetects.Count ; j++ )
					{
						#region Examine valid hit detection
						// Skips null entries, the character itself, and targets already hit in
						// this window, so one window hits each target at most once.
						if ( null == _currHitDetects[j] || this.transform == _currHitDetects[j] )
						{
							continue;
						}

						bool existObj = false;

						for ( int k=0 ; k<TorchPCLocalController.MAX_TARGET_COUNT ; k++ )
						{
							if ( null != _currMeleeVictims[k] && _currHitDetects[j] == _currMeleeVictims[k] )
							{
								existObj = true;
								break;
							}
						}
						
						if ( existObj )
						{
							continue;
						}
						#endregion Examine valid hit detection
						
						#region Process hit
						// realHitDetectCount both indexes _currMeleeVictims and caps the victims
						// per window at MAX_TARGET_COUNT.
						if ( realHitDetectCount < MAX_TARGET_COUNT )
						{
							TorchCharacterController otherController = _currHitDetects[j].GetComponent<TorchCharacterController>();
							if ( null != otherController && otherController.IsValidAttackTarget(this, hitDetCtx._damageType) )
							{
								_currMeleeVictims[realHitDetectCount++] = _currHitDetects[j];
								// The roll is compared to CritPer × 100, e.g. CritPer 0.25 makes
								// about a 25% chance.
								bool isCritical = ( UnityEngine.Random.Range(0f, 100f) <= PridaRix.JDGameData.CharStat.CritPer*100f ) ? true : false;
								int damageRate = GetDamageRate100(currSkillContext);								
								// Base damage is scaled by the percent rate and rounded, e.g. 120
								// × 150 / 100 + 0.5 gives 180, and CalcAttack turns that into the
								// final attack power.
								int attackPower = CalcAttack(currSkillContext._skillIndex, (int)((hitDetCtx._damage * damageRate / 100.0f) + 0.5f));
								
								// The direction is flattened to the horizontal plane so the hit
								// yaw ignores height differences.
								Vector3 rotAxis = (_currHitDetects[j].position - transform.position);
								rotAxis.y = 0.0f;
								Quaternion attackRot = Quaternion.LookRotation(rotAxis);
								
								// The per-hit debuff override below is written into this new
								// object, not into hitDetCtx._applyAttr.
								HitStatusAttr overridedHitAttr = new HitStatusAttr();
								hitDetCtx._applyAttr.CopyTo(overridedHitAttr);
								
								if ( currSkillContext._levelData.SkillGroup == 1 ) //스킬 구분이 1 이면 일반 공격으로 간주, 디버프가 발동할 확률이 있을 경우 해당 값을 현재 디버프로 변경
								{
									if(PridaRix.JDGameData.CharStat.WeaponDebuffContext != null && _weaponDebuff.Apply())
									{
										overridedHitAttr._debuffContext = PridaRix.JDGameData.CharStat.WeaponDebuffContext;
									}
								}
								
								if ( isSingleNormal && null != _callBack_PreHitTarget )
								{
									_callBack_PreHitTarget(otherController, _selectedSkillIndex, _currMeleeComboIndex);
								}
								
								// Only a true result counts as a landed hit for the victim list,
								// rage count, multi-hit index and success callback. A refused
								// target still uses up a victim slot.
								if ( otherController.ProcessHit_Local(this.transform, (uint)_selectedSkillIndex, (uint)_currMeleeComboIndex, (uint)i, 
									hitDetCtx._damageType, attackPower, overridedHitAttr, false, isCritical, transform.position, attackRot.eulerAngles.y) )
								{
									victimControllers.Add(otherController.transform);

									if ( hitDetCtx._applyRageComboCnt )
									{
										AddRageCount(1);
									}

									_currentMultiHitIndex++;
									
									if ( isSingleNormal && null != _callBack_HitSuccess )
									{
										_callBack_HitSuccess(this, otherController, _selectedSkillIndex, _currMeleeComboIndex, i, isCritical);
									}
								}
							}
						}
						#endregion Process hit
					}
					
					#region Update the state of hit-freezing
					// Hit freeze runs at most once per window, only in single-normal mode and
					// outside rage mode. It also needs enough targets and the clip past
					// _frameFreezingTime.
					if ( JDConfig.Instance.IsSingleNormal() )
					{
						if ( realHitDetectCount >= hitDetCtx._frameFreezingTargetCount
						    && hitDetCtx._frameFreezingTime > 0.01f 
						    && !isUpdatedHitFreeze 
						    && !_isRageMode 
						    && GetComponent<Animation>()[animName].time >= hitDetCtx._frameFreezingTime )
						{
							float prevTimeScale = Time.timeScale;
							
							// It only freezes from normal time scale, so it never stacks on
							// another slowdown.
							if ( Mathf.Abs(prevTimeScale - 1.0f) < Mathf.Epsilon )
							{
								Time.timeScale = 0.01f;
								_isFrameFreezing = true;
								
								if ( hitDetCtx._frameFreezingDuration > 0.01f )
								{
									// WaitForSeconds counts scaled time, so duration × 0.01 at
									// scale 0.01 lasts the full duration in real seconds.
									yield return new WaitForSeconds(hitDetCtx._frameFreezingDuration*Time.timeScale);
								}
								
								// Time scale is restored only if nothing else changed it during
								// the freeze.
								if ( Mathf.Abs(Time.timeScale - 0.01f) < Mathf.Epsilon )
								{
									Time.timeScale = prevTimeScale;
								}
								
								isUpdatedHitFreeze = true;
								_isFrameFreezing = false;
							}
						}
					}
					#endregion Update the state of hit-freezing
					
					// Checks run one frame later, after the animation has advanced.
					yield return null;
					
					// A near-zero weight means this clip was faded out. The window and the rest of
					// the combo are abandoned, and multiCoolTime 0 makes the later waits and the
					// idle blend instant.
					if ( GetComponent<Animation>()[animName].weight < 0.01f )
					{
						exitHitFrame = true;
						multiCoolTime = 0.0f;
						
						break;
					}
					else if ( GetComponent<Animation>()[animName].time >= hitDetCtx._hitFrameEnd )
					{
						break;
					}
				}//while ( true )
				#endregion Hit detection
				
				#region Process hit effect
				// Shake only when at least one target was taken in this window.
				if ( hitDetCtx._hitShakeCamDuration > 0.01f && realHitDetectCount > 0 )
				{
					_camController.AddCamShake_iTweenPath(hitDetCtx._hitShakeCamPathName, hitDetCtx._hitShakeCamDuration, 0.0f, true);
				}
				
				CheckPVPBloodSuck(i, hitDetCtx._damage, (uint)_selectedSkillIndex, (uint)_currMeleeComboIndex);
				
				// With server control the server is asked to apply blood suck. Otherwise it is
				// computed here from max HP.
				if ( hitDetCtx._applyAttr._debuffContext._debuffType == DebuffType.Debuff_BloodSuck
				    || hitDetCtx._applyAttr._debuffContext._debuffType == DebuffType.Debuff_BloodSuck_Savage )
				{
					if ( JDConfig.Instance.IsServerControl() ) 
					{
						Network.Instance.SendBloodSuckReq(GetObjectId(), (uint)_selectedSkillIndex, (uint)_currMeleeComboIndex, (uint)i);
					}
					else
					{
						float bloodSuck = 0.0f;
						if ( hitDetCtx._applyAttr._debuffContext._debuffType == DebuffType.Debuff_BloodSuck )
						{
							bloodSuck = (float)_MaxHP*hitDetCtx._applyAttr._debuffContext._debuffValue;
						}
						else
						{
							// The savage variant multiplies by targets hit, e.g. 1000 HP × 0.05 ×
							// 4 gives 200.
							bloodSuck = (float)_MaxHP*hitDetCtx._applyAttr._debuffContext._debuffValue*realHitDetectCount;
						}
						
						List<Transform> selectedVictims = new List<Transform>();
						List<int> victimValues = new List<int>();
						
						// Only mob-controlled victims qualify, up to 3 for the normal variant or
						// MAX_TARGET_COUNT for savage, picked from the shuffled list.
						int maxTargetCount = (hitDetCtx._applyAttr._debuffContext._debuffType == DebuffType.Debuff_BloodSuck) ? 3 : TorchPCLocalController.MAX_TARGET_COUNT;
						
						victimControllers.Shuffle();
						
						foreach ( Transform victimController in victimControllers )
						{
							if ( (null == victimController) || (null == victimController.GetComponent<TorchMobAIController>()) )
							{
								continue;
							}
							
							if ( selectedVictims.Count >= maxTargetCount )
							{
								break;
							}
							
							selectedVictims.Add(victimController);
						}
						
						foreach ( Transform victimController in selectedVictims )
						{
							// The total is split evenly with truncation, e.g. 50 over 3 victims
							// gives 16 each. No victims means no values and no division.
							victimValues.Add((int)(bloodSuck/selectedVictims.Count));
						}
						
						BloodSuck((uint)_selectedSkillIndex, (uint)_currMeleeComboIndex, selectedVictims, victimValues);
					}
				}
				
				// Clearing the victims lets the next window hit the same targets again.
				for ( int j=0 ; j<TorchPCLocalController.MAX_TARGET_COUNT ; j++ )
				{
					_currMeleeVictims[j] = null;
				}
				#endregion Process hit effect
			}
			#endregion Process hit detect

			#region Ready for combo input
			bool nextComboIsReserved = false;

			if ( _currMeleeComboIndex == meleeContext._combos.Length-1 )
			{
				_isAcceptableMoveInputInCombo = comboData._isCancelable_ByMove;
				
				// The last combo waits out the clip minus the blend-out, e.g. length 1.2, time 0.8
				// and cool time 0.15 give 0.25 clip seconds.
				float exitComboAnimTime = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - multiCoolTime;
				if ( exitComboAnimTime > 0.01f && !exitHitFrame )
				{
					yield return new WaitForSeconds(exitComboAnimTime/animSpeed);
				}
				
				if ( isSingleNormal && null != _callBack_SkillAttack )
				{
					_callBack_SkillAttack(currSkillContext, false, _selectedSkillIndex, _currMeleeComboIndex);
				}
				
				if ( JDConfig.Instance.IsServerControl() ) 
				{
					Network.Instance.SendSkillEndReq(this, _selectedSkillIndex);
				}
				
				break;
			}
			else
			{		
				// nextFrameAnimTime is the real time until the combo switch point, e.g. (0.9 −
				// 0.5) / 1 = 0.4. Subtracting an end delay of 0.1 leaves a 0.3 s wait before the
				// packet, then 0.1 s after it.
				float nextFrameTime = comboData._nextFrameTime;
				float nextFrameAnimTime = (nextFrameTime - GetComponent<Animation>()[animName].time)/animSpeed;
				float remainingAnimTimeToNextFrame = nextFrameAnimTime - endDelayTime;
				
				if ( remainingAnimTimeToNextFrame > 0.01f && !exitHitFrame )
				{
					yield return new WaitForSeconds(remainingAnimTimeToNextFrame);
					
					// A successful counter starts the counter effect and keeps the flag false, so
					// the chain continues.
					if ( meleeContext._isCounterAttack && _isCounterAttackSucceeded )
					{
						StartCoroutine("Process_CounterEffect", currSkillContext._meleeContext);
					}
					else
					{
						// True leads to the exit block, which ends the chain. It is set when no
						// continuation is flagged and no input is queued for the next combo index,
						// and for any counter skill whose counter hasn't succeeded.
						nextComboIsReserved = 
							(!_isNeedToContinueNextCombo && _currMeleeComboInputIndex != _currMeleeComboIndex+1) || meleeContext._isCounterAttack;
					}

					if ( !nextComboIsReserved )
					{
						// Set combo Dir
						SetComboStartDir(meleeContext);
						
						sendMeleeComboSkillPacket(_currMeleeComboIndex+1);
					}

					if ( endDelayTime > 0 )
					{
						yield return new WaitForSeconds(endDelayTime);
					}
				}
				else
				{
					// The switch point is already near or past, so the decision and packet come
					// first and the remaining time is waited afterwards, without the end delay.
					if ( !(meleeContext._isCounterAttack && _isCounterAttackSucceeded) )
					{
						nextComboIsReserved = 
							(!_isNeedToContinueNextCombo && _currMeleeComboInputIndex != _currMeleeComboIndex+1) || meleeContext._isCounterAttack;
					}

					if ( !nextComboIsReserved )
					{
						// Set combo Dir
						SetComboStartDir(meleeContext);
						
						sendMeleeComboSkillPacket(_currMeleeComboIndex+1);
					}

					if ( nextFrameAnimTime > 0.01f )
					{
						yield return new WaitForSeconds(nextFrameAnimTime);
					}
				}
			}
			
			if ( isSingleNormal && null != _callBack_SkillAttack )
			{
				_callBack_SkillAttack(currSkillContext, false, _selectedSkillIndex, _currMeleeComboIndex);
			}
			
			_isAcceptableMoveInputInCombo = comboData._isCancelable_ByMove;
			#endregion Ready for combo input

			#region Process combo exit
			if ( nextComboIsReserved )
			{
				exitCoroutine = true;
				
				float exitComboAnimTime = GetComponent<Animation>()[animName].length - GetComponent<Animation>()[animName].time - multiCoolTime;
				if ( exitComboAnimTime > 0.01f && !exitHitFrame )
				{
					yield return new WaitForSeconds(exitComboAnimTime/animSpeed);
				}

				if ( JDConfig.Instance.IsServerControl() ) 
				{
					Network.Instance.SendSkillEndReq(this, _selectedSkillIndex);
				}
				
				break;
			}
			else
			{
				ClearHitDetectSpheres();
				
				// Advances to the next combo. Hit-detect spheres were cleared just before, so
				// stale contacts don't carry over.
				if ( ++_currMeleeComboIndex >= meleeContext._combos.Length )
				{
					break;
				}
			}
			#endregion Process combo exit
		}//while 
		#endregion Loop for combos
		
		#region End skill attack animation
		// Easing out to the root motion
		_isEasingOutRootMotion = _applyRootMotion;
		
		GetComponent<Animation>()[animName].layer = 0;
		// The idle blend takes the blend-out time in real seconds, e.g. 0.15 / 1.5 = 0.1. After an
		// early fade-out it is 0 and instant.
		float multiBlendTime = multiCoolTime/GetComponent<Animation>()[animName].speed;
		GetComponent<Animation>()[this._idleAnim.name].time = 0.0f;
		GetComponent<Animation>().CrossFade(this._idleAnim.name, multiBlendTime, PlayMode.StopAll);
		
		if ( multiBlendTime > 0.01f )
		{
			yield return new WaitForSeconds(multiBlendTime);
		}

		// Root motion is switched off only after the blend, so the ease-out flag covers the
		// transition.
		_applyRootMotion = false;
		_isEasingOutRootMotion = false;

		ClearHitDetectSpheres();
		
	    // An ended chain resets state. Otherwise, if still in attack state, StartSkillAttack(-1)
	    // is tried and state is reset only when it returns false.
	    if ( exitCoroutine )
		{
			ResetSkillAttackState(false);
	    }
		else if ( IsAttackState() )
		{
	       	if ( StartSkillAttack(-1) == false )
	        {
	           	ResetSkillAttackState(false);
	        }
	    }
		#endregion End skill attack animation
	}
#endregion Coroutines
}
