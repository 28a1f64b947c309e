/*
 * Runs the player's projectile skill as a coroutine, from start checks through firing to the blend
 * back into idle, and moves the character by root motion. ProcessSkillAttack_Projectile fills the
 * skill's projectile context, sends skill requests when the server is in control, plays the
 * animation, camera and effect work, and spawns projectiles. For a combo it runs one pass per
 * combo step. A charge skill takes two calls: the first plays the charging stage and the second
 * fires. Both calls share _currChargeSkillType and the fields written into the charge context.
 * ApplyRootMotion turns the root-motion delta into a flat move, limited by where the main target
 * is.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static PridaRix.JDGameData;
using SecureTypeForUnity;

public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
	/// <summary>
	/// Coroutine that plays one projectile skill, or one stage of a charge skill. It can exit early
	/// with no state change. Otherwise it leaves _charState as projectile attack until the idle
	/// blend ends. Then it either chains into StartSkillAttack or calls ResetSkillAttackState.
	/// </summary>
	private IEnumerator ProcessSkillAttack_Projectile( int selSkillIndex )
	{
		this.is_last_combo							= false;

		this._selectedSkillIndex					= selSkillIndex;
		// The projectile and charge contexts come from the selected skill. The charge branch below
		// writes into the projectile context, so later steps read the stage-specific values.
		TorchPCSkillMgr.Skill	selectedSkill		= this._skillList[this._selectedSkillIndex];
		var						currProjectileCtx	= selectedSkill._projContext;
		var						currChargeCtx		= selectedSkill._chargeContext;

		// 원거리 스킬 사용가능 여부 검사
		if(!JDConfig.Instance.IsPVP())
			if(this.IsHitState())
				yield break;
		// Outside PVP, a character in hit state can't start the skill. A character whose death is
		// already reserved never can.
		if(this.IsDeadReserved())
			yield break;

		if(currProjectileCtx._hideWeaponElementalEffect)
			this.ShowWeaponElementalEffect(false);

		this._charState								= eCharState.e_SkillAttack_Projectile;
		this._currProjectileComboInputIndex			= 0;
		this._currProjectileComboIndex				= 0;

		this.ApplySkillBuffState(currProjectileCtx._skillBuff, false, true);

		HitStatusAttr	applyAttr		= new HitStatusAttr();
		// The weapon debuff is only tried for skills in group 1, and only if _weaponDebuff.Apply()
		// returns true. Otherwise applyAttr keeps its default debuff.
		if (1 == selectedSkill._levelData.SkillGroup)
		{
			if (null != PridaRix.JDGameData.CharStat.WeaponDebuffContext)
			{
				if (this._weaponDebuff.Apply())
				{
					applyAttr._debuffContext 		= PridaRix.JDGameData.CharStat.WeaponDebuffContext;
				}
			}
		}
		// A blend-in of zero or less falls back to 0.1 seconds.
		float			blendInTime		= currProjectileCtx._blendInTime > 0.0f ? currProjectileCtx._blendInTime : 0.1f;
		// 차지형 스킬 처리
		if(currChargeCtx._isChargeSkill)
		{
			// Charging state
			if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_None || this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End)
			{
				// First call of a charge skill: the context takes the charging animation, speed,
				// delay and weapon effect. _prefab_Projectile is set to null, so this stage spawns
				// no projectile.
				this._currChargeSkillType		= TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing;
				currProjectileCtx._anim			= currChargeCtx._animCharging;
				currProjectileCtx._animPlaySpeed	= currChargeCtx._animChargingSpeed;
				currProjectileCtx._spawnDelay	= currChargeCtx._spawnDelay_Charging;
				currProjectileCtx._projectileSpawnEffect	= currChargeCtx._chargingWeaponEffect;
				currProjectileCtx._prefab_Projectile	= null;
			}
			// Charging Finished state
			else if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
			{
				// Second call, made while charging: the context takes the charge-end animation,
				// delay, offset and projectile prefab. It has no spawn effect, and the blend-in
				// for the charge end replaces the default.
				this._currChargeSkillType		= TorchPCSkillMgr.ChargeSkillType.e_Charge_End;
				currProjectileCtx._anim			= currChargeCtx._animChargeEnd;
				currProjectileCtx._animPlaySpeed	= currChargeCtx._animChargeEndSpeed;
				currProjectileCtx._spawnDelay	= currChargeCtx._spawnDelay_ChargeEnd;
				currProjectileCtx._spawnOffset	= currChargeCtx._spawnOffset_ChargeEnd;
				currProjectileCtx._projectileSpawnEffect	= null;
				currProjectileCtx._prefab_Projectile	= currChargeCtx._prefab_Projectile_ChargeEnd;
				blendInTime = selectedSkill._chargeContext._blendInTimeToChargeEnd;
			}
		}
		else
			this._currChargeSkillType		= TorchPCSkillMgr.ChargeSkillType.e_None;

		// Cooldown and mana are only charged in the fire stage, which is either a plain skill or
		// the charge end.
		var				isFireStage		= this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_None || this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End;
		var				isProjectileCombo= currProjectileCtx._isProjectileCombo;
		var				animName		= currProjectileCtx._anim.name;
		float			blendOutTime	= 0.15f;
		var				isCampaignMode	= JDConfig.Instance.IsSingleNormal();
		// The first delay is waited out once after the opening skill request. The second is taken
		// off each wait for a later combo step, so its request goes out that much early.
		float			actionStartNetDelay = Network.Instance.GetActionDelayTime(true);
		float			seqNetDelay		= Network.Instance.GetActionDelayTime(false);

		do 
		{
			var		 rot				= this.transform.rotation;
			var		 eulerAngle			= rot.eulerAngles;
			float	targetRotationY 	= eulerAngle.y;
			// The charge ratio comes from the UI gauge only at charge end. Every other stage sends
			// 1.0.
			float	finalChargeRatio	= this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End ? this._uiController.GetCurrChargeGaugePct() : 1.0f;

			// 스킬 시작
			if(this._currProjectileComboIndex == 0)
			{
				this.SetProjectileTargetPos( currProjectileCtx );
			}

			uint		targetObjectId	= this.GetMainTargetObjId ();

			// 서버에 스킬 사용 요청
			if( JDConfig.Instance.IsServerControl() )
			{
				Vector3		dirVec		= this._projSkillTargetPos - this.transform.position;
				dirVec.y = 0.0f;
				Quaternion targetRotation;

				targetRotation = Quaternion.LookRotation(dirVec);

				if(this._currProjectileComboIndex == 0)
				{
					// Only combo step 0 sends a request here. Requests for later steps go out
					// during the previous step's wait, further down.
					Network.Instance.SendSkillReq(this.transform.position, targetRotation.eulerAngles.y, this._selectedSkillIndex, this._currProjectileComboIndex, targetObjectId, this._projSkillTargetPos, finalChargeRatio, actionStartNetDelay);
					if(actionStartNetDelay > 0.0f)
						yield return new WaitForSeconds(actionStartNetDelay);
				}
			}

			// 연계 공격 처리
			if(isProjectileCombo)
				this.SetCurrProjectileComboContext(selectedSkill, currProjectileCtx);

			// set debuff context
			DebuffContext	_debuffContext_backup	= new DebuffContext();			_debuffContext_backup._debuffType	= DebuffType.Debuff_None;
			// CopyTo overwrites applyAttr with the context's attributes. A weapon debuff set above
			// is saved first and put back afterwards, so it survives each combo pass.
			if(applyAttr._debuffContext._debuffType != DebuffType.Debuff_None)
				_debuffContext_backup	= applyAttr._debuffContext;
			currProjectileCtx._applyAttr.CopyTo(applyAttr);
			if(_debuffContext_backup._debuffType != DebuffType.Debuff_None)
				applyAttr._debuffContext	= _debuffContext_backup;

			if(this._currProjectileComboIndex == 0)
			{
				if(isFireStage)
				{
					// Dealing skills get CharStat.DecDealAttackCooltime taken off the full
					// cooldown. Mana is clamped at zero: 30 mana against a 50 cost leaves 0. The
					// charging stage sets the cooldown to 0 instead.
					selectedSkill._currCoolTime = selectedSkill._coolTime;
					if(this.IsDealingSkill(selectedSkill))
						selectedSkill._currCoolTime	-= CharStat.DecDealAttackCooltime;
					this._currMana			= Mathf.Max(0, this._currMana - selectedSkill._requiredMana);
				}
				else
					selectedSkill._currCoolTime= 0.0f;

				this.UpdateUI_Mana();
				
				this.EnableSkillButtons (selectedSkill, false);
			}
			
			// 콜백
			if(isCampaignMode)
			{
				if (null != this._callBack_SkillAttack)
				{
					this._callBack_SkillAttack(selectedSkill, true, this._selectedSkillIndex, this._currProjectileComboIndex);
				}
			}

			// 애니메이션 실행
			this._applyRootMotion			= currProjectileCtx._isRootMotion;

			this._isAcceptableMoveInputInCombo = false;
			this._isProjectileAttackEnd		= false;
			
			this._targetDirVec				= this._projSkillTargetPos - this.transform.position;
			this._targetDirVec.y = 0.0f;

			animName						= currProjectileCtx._anim.name;
			this._currAttackAnimName		= animName;

			// Layer 1 plays the attack over base-layer animations. Rewinding to time 0 lets a
			// repeated clip restart. The speed is the context speed times the attack speed rate,
			// so 1.2 × 1.5 gives 1.8.
			this.GetComponent<Animation>()[animName].layer	= 1;
			this.GetComponent<Animation>()[animName].time	= 0.0f;
			float	animSpeed				= currProjectileCtx._animPlaySpeed * this.GetAttackSpeedRate();
			this.GetComponent<Animation>()[animName].speed	= animSpeed;
			this.GetComponent<Animation>().CrossFade( animName, blendInTime, PlayMode.StopAll );
			
			if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
			{
				// Real playing time is clip length over speed, so a 2 s clip at speed 0.5 lasts 4
				// s. The camera oscillation and the charge gauge both run for that long.
				float adjustedTime = this.GetComponent<Animation>()[animName].length / this.GetComponent<Animation>()[animName].speed;
				this._camController.ChangeCamMode_Oscillation(
					currChargeCtx._chargeOscillationMag,
					currChargeCtx._chargeOscillationNumber,
					adjustedTime,
					0.0f,
					currChargeCtx._chargeOscillationStep,
					2);
				this._uiController.ShowChargeGauge(adjustedTime);
			}
			else if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End)
			{
				// Charge end stops the oscillation and clears the gauge. It also stores the ratio
				// in the charge context as _finalChargeRatio.
				this._camController.StopCamMode_Oscillation(currChargeCtx._chargeOscillationBlendOutNumber, currChargeCtx._chargeOscillationBlendOutTime);
				currChargeCtx._finalChargeRatio = finalChargeRatio;
				this._uiController.ResetChargeGauge();
				this.ShowChargeGaugeButton(0.0f);

				if(null != currChargeCtx._chargeFireSound)
					this.PlaySound(currChargeCtx._chargeFireSound, 1.0f);
			}
			// 추가적인 카메라연출이 요구되는 공통 스킬 : 카메라 쉐이크
			else if(!string.IsNullOrEmpty(currProjectileCtx._camShakeName))
			{
				if(!currProjectileCtx._isCamShake_MaxCam)
				{
					// The shake path lasts as long as the clip really plays. A max-cam shake is
					// given the animation speed instead.
					float	camShakeDuration__	= this.GetComponent<Animation>()[animName].length / animSpeed ;
					this._camController.AddCamShake_iTweenPath(currProjectileCtx._camShakeName, camShakeDuration__, 0.0f, true);
				}
				else
					this._camController.ChangeCamMode_AdditiveMaxCam(currProjectileCtx._camShakeName, animSpeed, 2);
			}

			// 이펙트 처리
			Transform	effectParent	= null;

			// None and Both put effects on the left weapon root, and Right puts them on the right
			// root. Any other case uses the character's own transform.
			if(currProjectileCtx._weaponUseCase == TorchPCSkillMgr.WeaponUseCase.e_None	||	
			   currProjectileCtx._weaponUseCase == TorchPCSkillMgr.WeaponUseCase.e_Both	
				)
				effectParent	= this._leftWeaponEffectRoot;
			else if(currProjectileCtx._weaponUseCase == TorchPCSkillMgr.WeaponUseCase.e_Right)
				effectParent	= this._rightWeaponEffectRoot;
			else
				effectParent	= this.transform;

			var		targetDir		= this._projSkillTargetPos - this.transform.position;
			targetDir.y				= 0.0f;
			var		targetRot		= Quaternion.LookRotation(targetDir);

			// 공격 시작 이펙트 처리
			if(null != currProjectileCtx._attackStartEffect)
			{
				var effect 				= EffectFactory.Instance.BorrowObject(currProjectileCtx._attackStartEffect, effectParent.position, targetRot).transform;
				// When the start effect is linked, it is parented to the weapon root and takes the
				// prefab's local offset and rotation. Without the link it stays where it was
				// spawned.
				if(currProjectileCtx._linkAttackStartEffect)
				{
					effect.parent		= effectParent;
					effect.localPosition	= currProjectileCtx._attackStartEffect.localPosition;
					effect.localRotation	= currProjectileCtx._attackStartEffect.localRotation;
				}

				var		handler			= effect.GetComponentInChildren<AnimSpeedSyncEffectHandler>();
				if(null != handler)
					handler.Initialize(this, this.GetComponent<Animation>()[animName].length, animSpeed);

				var		effectQuality	= effect.GetComponent<TorchEffectQuality>();
				if(null != effectQuality)
					effectQuality.DecideQuality( true );

				EffectFactory.ReplayRecursively( effect.gameObject );
			}

			// After Image
			if(null != currProjectileCtx._afterImageEffect)
			{
				var effect 				= EffectFactory.Instance.BorrowObject(currProjectileCtx._afterImageEffect, this.transform.position, targetRot).transform;
				var		handler			= effect.GetComponentInChildren<SkillAfterImageUpdater>();
				if(null != handler)
					handler.Initialize(this, this.GetComponent<Animation>()[animName].length, animSpeed);

				var		effectQuality	= effect.GetComponent<TorchEffectQuality>();
				if(null != effectQuality)
					effectQuality.DecideQuality( true );

				EffectFactory.ReplayRecursively( effect.gameObject );
			}

			// 시전시차가 긴 스킬의 경우 : 원거리용 스킬은 대부분 시전시차가 필요함
			if(currProjectileCtx._spawnDelay > 0)
			{
				// The spawn delay is given in animation time, so it is divided by the clip speed:
				// 0.5 at speed 2 waits 0.25 s. After the wait, charge end detaches the two
				// charging weapon effects and returns them to the pool.
				yield return new WaitForSeconds(currProjectileCtx._spawnDelay / this.GetComponent<Animation>()[animName].speed);

				// 차지 스킬 이펙트 제거
				if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End)
				{
					if(null != currChargeCtx._inst_chargingWeaponEffect1)
					{
						currChargeCtx._inst_chargingWeaponEffect1.transform.parent	= null;
						EffectFactory.Instance.ReturnObject(currChargeCtx._inst_chargingWeaponEffect1);
					}
					if(null != currChargeCtx._inst_chargingWeaponEffect2)
					{
						currChargeCtx._inst_chargingWeaponEffect2.transform.parent	= null;
						EffectFactory.Instance.ReturnObject(currChargeCtx._inst_chargingWeaponEffect2);
					}
				}
			}

			var skillFrontVec		= this._projSkillTargetPos - this.transform.position;
			skillFrontVec.y		= 0.0f;

			// 발사체 공통 이펙트 처리
			if(null != currProjectileCtx._projectileSpawnEffect)
			{
				var instance 			= EffectFactory.Instance.BorrowObject(selectedSkill._projContext._projectileSpawnEffect, effectParent.position, effectParent.rotation).transform;
				// In the charging stage the spawn effect is attached to the weapon root and kept
				// in _inst_chargingWeaponEffect1/2, so the charge-end call can find and return it.
				// Both spawns a second copy on the right root.
				if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
				{
					instance.parent			= effectParent;
					instance.localPosition	= currChargeCtx._spawnOffset_Charging;
					instance.localRotation	= Quaternion.identity;
					currChargeCtx._inst_chargingWeaponEffect1	= instance.gameObject;
					if(currProjectileCtx._weaponUseCase == TorchPCSkillMgr.WeaponUseCase.e_Both)
					{
						effectParent			= this._rightWeaponEffectRoot;
						var		instance_		= EffectFactory.Instance.BorrowObject(selectedSkill._projContext._projectileSpawnEffect, effectParent.position, effectParent.rotation).transform;
						instance_.parent		= effectParent;
						instance_.localPosition	= Vector3.zero;
						instance_.localRotation	= Quaternion.identity;
						currChargeCtx._inst_chargingWeaponEffect2	= instance_.gameObject;
						EffectFactory.ReplayRecursively( instance_.gameObject );
					}
				}
				EffectFactory.ReplayRecursively( instance.gameObject );
			}

			// 발사체 발사
			if(null != currProjectileCtx._prefab_Projectile)
			{
				{
					effectParent		= this.transform;

					// The spawn offset is rotated into the character's facing, so (0,1,1) always
					// starts one unit ahead of the character and one unit up. _currProjectiles
					// then holds just this projectile.
					var projectile 						= EffectFactory.Instance.BorrowObject(currProjectileCtx._prefab_Projectile, effectParent.position + this.transform.rotation * selectedSkill._projContext._spawnOffset, this.transform.rotation).transform;

					var	followScripts					= projectile.GetComponentsInChildren<FollowParent>();
					this._currProjectiles.Clear();
					this._currProjectiles.Add(projectile);
					foreach(var followScript in followScripts)
						if(null != followScript)
							followScript._parent		= this.transform;

					// A projectile that isn't part of a combo always reports combo index 0.
					var		comboIndex			= currProjectileCtx._isProjectileCombo ? this._currProjectileComboIndex : 0;

					var projectileScripts				= projectile.GetComponentsInChildren<ProjectileBase>();
					foreach(var script in projectileScripts)
					{
						// 투사체 정보 구성
						uint	skillIndex			= (uint)this._selectedSkillIndex;
						// Each ProjectileBase gets its own crit roll against CritPer × 100. A
						// CritPer of 0.25 crits when the roll is at most 25.
						bool	critical			= UnityEngine.Random.Range(0.0f, 100.0f) <= CharStat.CritPer * 100.0f ? true : false;
						var		damageRate100		= this.GetDamageRate100(selectedSkill);
						// Damage is scaled by the percentage rate and rounded half up. For example
						// 101 × 150 / 100 = 151.5, plus 0.5, truncates to 152. The owner transform
						// is only passed as the steering source when the skill has a rotation
						// speed above epsilon.
						script.Initialize( currProjectileCtx._damageType, (int)(currProjectileCtx._damage * damageRate100 / 100.0f + 0.5f), this.transform, this._mainTarget, skillIndex, (uint)comboIndex,applyAttr, (selectedSkill._maxRotationSpeed > Mathf.Epsilon) ? this.transform : null, critical, this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_End, finalChargeRatio, animSpeed, false, false);
					}

					var effectQuality					= projectile.GetComponent<TorchEffectQuality>();
					if(null != effectQuality)
						effectQuality.DecideQuality( true );

					EffectFactory.ReplayRecursively( projectile.gameObject );
				}
			}
			

			// set blend out time ==================================================
			if(currProjectileCtx._manualBlendOutTime >= 0.0f)
				blendOutTime						= currProjectileCtx._manualBlendOutTime;
			else
				blendOutTime						= this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing ? 0.2f : 0.15f;

			// 캔슬 가능 루틴에 대한 처리
			if(isProjectileCombo)
			{
				// The last combo step waits until the blend-out point and marks the attack ended,
				// then sends the end request and callback before leaving the loop.
				bool	isFinalCombo				= this._currProjectileComboIndex == (currProjectileCtx._projCombos.Length-1);

				// 마지막 연타의 경우
				if(isFinalCombo)
				{
					this._isAcceptableMoveInputInCombo = currProjectileCtx._projCombos[this._currProjectileComboIndex]._isCancelable_ByMove;

					// Remaining clip time minus blend-out is in animation time, so it is divided
					// by speed. With length 1.5, time 0.3, blend 0.15 and speed 1.5, the wait is
					// 1.05 / 1.5 = 0.7 s.
					float			waitTime		= 
						this.GetComponent<Animation>()[animName].length - 
						this.GetComponent<Animation>()[animName].time - 
						blendOutTime;
					
					if(waitTime > 0.01f)
						yield return new WaitForSeconds(waitTime / animSpeed);

					this._isProjectileAttackEnd = true;
					
					// 서버에 사용 종료 패킷 전송
					if( JDConfig.Instance.IsServerControl() )
					{
						Network.Instance.SendSkillEndReq(this, this._selectedSkillIndex);
					}
					// 콜백
					if( isCampaignMode )
						if (null != this._callBack_SkillAttack)
							this._callBack_SkillAttack(selectedSkill, false, this._selectedSkillIndex, this._currProjectileComboIndex);

					break;
				}
				else
				{
					// 더 입력받아야하는 Wait 구간
					var				comboCanceled	= false;
					
					var currProjectileCombo			= currProjectileCtx._projCombos[this._currProjectileComboIndex];
					
					// Time left until the next step's input frame, in real seconds. The wait
					// before deciding is cut by the sequence delay, so the next request arrives
					// ahead of that frame.
					float	remainedAnimTimeToNextFrame = 
						(
							currProjectileCombo._nextFrameTime - 
							this.GetComponent<Animation>()[animName].time
						) / animSpeed;
					float	waitTimeForNextComboInput = 
						remainedAnimTimeToNextFrame - 
						seqNetDelay;
					
					if(waitTimeForNextComboInput > 0.01f)
					{
						yield return new WaitForSeconds(waitTimeForNextComboInput);
						
						// The combo goes on if _isNeedToContinueNextCombo is set or the input
						// index already points at the next step. Otherwise it counts as canceled.
						comboCanceled				= 
							!this._isNeedToContinueNextCombo &&
							this._currProjectileComboInputIndex != this._currProjectileComboIndex+1;
						// 서버에 현재시점에서 다음 연타를 Input할 수 있는지 체크
						if( !comboCanceled )
						{
							// The target position is refreshed before the next step is requested.
							// The next step's index goes out with a fixed ratio of 1.0, and then
							// the network delay is waited out.
							SetProjectileTargetPos(currProjectileCtx);
							
							if( JDConfig.Instance.IsServerControl() )
							{
								Vector3		dirVec				= this._projSkillTargetPos - this.transform.position;
								dirVec.y = 0.0f;
								Quaternion targetRotation;
								
								targetRotation = Quaternion.LookRotation(dirVec);
								
								targetObjectId				= this.GetMainTargetObjId();

								Network.Instance.SendSkillReq(this.transform.position, targetRotation.eulerAngles.y, this._selectedSkillIndex, this._currProjectileComboIndex+1, targetObjectId, this._projSkillTargetPos, 1.0f, seqNetDelay);
								yield return new WaitForSeconds(seqNetDelay);
							}
						}
						
					}
					else
					{
						// Too little time was left to wait out the network delay. The decision is
						// made now, the request goes out without a delay wait, and then whatever
						// clip time remains is waited.
						comboCanceled				= 
							!this._isNeedToContinueNextCombo &&
							this._currProjectileComboInputIndex != this._currProjectileComboIndex+1;

						if( !comboCanceled )
						{
							SetProjectileTargetPos(currProjectileCtx);
							
							if( JDConfig.Instance.IsServerControl() )
							{
								Vector3		dirVec				= this._projSkillTargetPos - this.transform.position;
								dirVec.y = 0.0f;
								Quaternion targetRotation;
								
								targetRotation = Quaternion.LookRotation(dirVec);
								
								targetObjectId				= this.GetMainTargetObjId();
								Network.Instance.SendSkillReq(this.transform.position, targetRotation.eulerAngles.y, this._selectedSkillIndex, this._currProjectileComboIndex+1, targetObjectId, this._projSkillTargetPos, 1.0f, seqNetDelay);

							}
						}
						
						if(remainedAnimTimeToNextFrame > 0.01f)
							yield return new WaitForSeconds(remainedAnimTimeToNextFrame);
					}
					
					this._isProjectileAttackEnd	= true;
					
					// 콜백
					if( isCampaignMode )
						if (null != this._callBack_SkillAttack)
							this._callBack_SkillAttack(selectedSkill, false, this._selectedSkillIndex, this._currProjectileComboIndex);

					// Whether move input can cancel the combo is read from the step just played.
					this._isAcceptableMoveInputInCombo = currProjectileCtx._projCombos[this._currProjectileComboIndex]._isCancelable_ByMove;
					// 최종 공격이 캔슬당한 경우 : 아이들로 빠져나감
					if(comboCanceled)
					{
						// A canceled combo plays its current clip up to the blend-out point, sends
						// the end request and leaves the loop into idle.
						float			waitTimeForComboEnd		= 
							this.GetComponent<Animation>()[animName].length - 
							this.GetComponent<Animation>()[animName].time - 
							blendOutTime;
						
						if(waitTimeForComboEnd > 0.01f)
							yield return new WaitForSeconds(waitTimeForComboEnd / animSpeed);

						// 서버에 종료 패킷 전송
						Network.Instance.SendSkillEndReq(this, this._selectedSkillIndex);

						break;
					}
				}
			}
			// 일반 루틴인 경우의 처리
			else
			{
				// A single-shot skill waits until the clip reaches its blend-out point, converted
				// to real time by the clip speed.
				float			waitTime		= 
					this.GetComponent<Animation>()[animName].length - 
					this.GetComponent<Animation>()[animName].time - 
					blendOutTime;
				
				if(waitTime > 0.01f)
					yield return new WaitForSeconds(waitTime / this.GetComponent<Animation>()[animName].speed);
				
				// 콜백
				if( isCampaignMode )
					if (null != this._callBack_SkillAttack)
						this._callBack_SkillAttack(selectedSkill, false, this._selectedSkillIndex, this._currProjectileComboIndex);

				// 연타 입력중 차지가 풀림 : 즉발 발사
				if(this._isNeedToContinueCharge)
				{
					// If the charge is still being held when the charging clip ends,
					// StartSkillAttack(-1) runs the next stage. When that succeeds, the coroutine
					// ends without blending to idle, and the new call takes over.
					if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
						if(this.StartSkillAttack(-1))
							yield break;
				}
				else
				{
					// 서버에 종료 패킷 전송
					if( JDConfig.Instance.IsServerControl() )
					{
						Network.Instance.SendSkillEndReq(this, this._selectedSkillIndex);
					}
				}
			}

			// 반복 루프가 불필요할 경우 탈출
			if( !isProjectileCombo )
				break;

		}	while(++this._currProjectileComboIndex < currProjectileCtx._projCombos.Length);
		
		// 아이들 동작으로 전환 ------------------------------------------------------------ >
		this.GetComponent<Animation>()[this._idleAnim.name].time	= 0.0f;

		// Root motion keeps easing out during the blend and is switched off after it. The attack
		// clip drops to layer 0 so the crossfade can replace it.
		this._isEasingOutRootMotion			= this._applyRootMotion;
		this.GetComponent<Animation>()[animName].layer	= 0;
		// Blend-out is in animation time: 0.15 at speed 1.5 blends over 0.1 s.
		float	adjustedBlendOutTime			= blendOutTime / this.GetComponent<Animation>()[animName].speed;
		this.GetComponent<Animation>().CrossFade( this._idleAnim.name, adjustedBlendOutTime, PlayMode.StopAll );

		if(adjustedBlendOutTime > 0.01f)
			yield return new WaitForSeconds(adjustedBlendOutTime);

		this._applyRootMotion				= false;
		this._isEasingOutRootMotion			= false;
		
		// Only a non-charge skill can chain into a new attack while attack input is held. A failed
		// start resets the attack state. Any charge stage that reaches this point clears the
		// charge type and resets.
		if(this._currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_None)
		{
			// 공격 키 입력에 의해서 연속공격이 요청된 경우
			if(this.IsAttackState())
			{
				// 새로운 연타동작 요청
				if(!this.StartSkillAttack(-1))
					this.ResetSkillAttackState(false);
				else
					this._prevInputEvt	= POINTER_INFO.INPUT_EVENT.PRESS;
			}
		}
		else
		{
			this._currChargeSkillType = TorchPCSkillMgr.ChargeSkillType.e_None;
			this.ResetSkillAttackState(false);
		}
	}



	// 루트모션 처리
	private void ApplyRootMotion( bool forceApply = false )
	{
		if(null == this._rootMotionComputer)
			return;

		this._rootMotionComputer.ComputeRootMotion();
		
		var	deltaPosition				= this.transform.TransformDirection(this._rootMotionComputer.deltaPosition);
		deltaPosition.y				= 0.0f;
		
		// 엉뚱한 곳으로 가는 것을 방지하기 위해서 타겟과의 방향성을 검사
		if(null != this._mainTarget && !forceApply)
		{
			// Vector from the position after the move to the target's collider point, with height
			// removed.
			var	targetPos			= UnityUtil.GetSafeColliderPos(this._mainTarget) - (this.transform.position + deltaPosition);
			targetPos.y			= 0.0f;
			// Stop radius is the target collider's half depth plus this collider's full depth, or
			// only this collider's depth if the target has none. With 0.5 and 1.0 the radius is
			// 1.5, so a remaining gap of 1.2 (1.44 < 2.25) moves nothing.
			float	radian					= 
				null != this._mainTarget.gameObject.GetComponent<Collider>() ? 
				this._mainTarget.gameObject.GetComponent<Collider>().bounds.extents.z + this.GetComponent<Collider>().bounds.size.z : 
				this.GetComponent<Collider>().bounds.size.z;
			// 접근 거리보다 멀리 있는 상황에서 접근하는 경우에만 적용
			if(targetPos.sqrMagnitude < radian*radian)
			{
				// NOP
			}
			// 타겟의 방향으로 접근하는 경우
			else if(Vector3.Dot(this.transform.forward, targetPos) > 0)
			{
				// The character moves only if the target is still ahead of it. A target behind it,
				// like a target inside the radius, gets no movement.
				this.move_path_behaviour.moveWithCollisionCheck (deltaPosition, true);
			}
			// 타겟의 반대 방향으로 접근하는 경우 : 갈끼면 가고아니면 말고
			else
			{
				// NOP
			}
		}
		// 타겟이 없는 경우, 적용
		else
		{
			// With no main target, or when forced, the delta is always applied.
			this.move_path_behaviour.moveWithCollisionCheck (deltaPosition, true);
		}
	}
}
