/*
 * Handles what happens to the locally controlled player character when it is hit, and several
 * smaller player duties: HP/MP display, potions, auto-targeting and experience gain.
 * ProcessHit_Local, ProcessHit_Local_ByObj and ProcessHit_Simulated are the hit entry points. Each
 * calls the base class first, then, depending on the game mode in JDConfig, sends hit requests to
 * the server and calls HitEffect. HitEffect chooses between counter-attack, hit flash and sound,
 * death, hit state and push-back. CalcDamage turns incoming damage into final damage through
 * resistance, critical, level-gap and modifier steps. Most of these methods read or write the
 * shared fields _charState, _currHP, _mainTarget and _skillList.
 */
using System;
using SecureTypeForUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Game;
using obritia.Common;

/// <summary>
/// Controller class for local user character.
/// </summary>
public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
	/// <summary>
	/// Applies the visible and state effects of a hit in a fixed order: early exit when death is
	/// reserved, hurt overlay, the local-response gate, the melee counter check, resistance and
	/// invincibility, flash, sound and effect, and then either death or hit state with push and
	/// debuffs.
	/// </summary>
	public override void HitEffect( Transform attacker, int hitSkillIndex, int comboIndex, DamageType damageType, HitStatusAttr attr, float pushRotation, bool applyLocalHitResponse, bool applyNetSyncResponse = false )
	{
		
		// Falls back to this character's own position when there is no attacker; the value is only
		// used when calling Kill.
		Vector3 attackDir = (null == attacker) ? transform.position : attacker.position;
		bool isStateChangeCase = (attr.hitStateCase != HitStateCase.e_HitState_None);
		// Durations of 0.01 or less count as no push. This flag and isStateChangeCase are passed
		// by ref to CalcResist and StartHitState, which may change them.
		bool isPushedByHit = attr.pushBackDuration > 0.01f;
		// Captured once, before CalcResist runs; the later checks all use this snapshot.
		bool isInvincible = IsInvincibleAttackState() || _isBuffInvincibleState;
		bool isPVP = JDConfig.Instance.IsPVP();

		// A character already reserved for death gets nothing, not even the hurt overlay.
		if(IsDeadReserved())
		{
			return;
		}

		// The overlay is switched on once, when HP first reaches the threshold; the activeSelf
		// check stops every later hit from resetting the flicker accumulator.
		if((float)_currHP <= _hurtThresholdHP && null != _pcHurtUI && !_pcHurtUI.gameObject.activeSelf)
		{
			_pcHurtUI.gameObject.SetActive(true);
			_hurtFlickerAccum = 0.0f;
		}
		
		// Outside PvP, only calls with applyLocalHitResponse true go past this point.
		// ProcessHit_Local_ByObj passes false, so in PvE its call only updates the hurt overlay.
		if(!isPVP && !applyLocalHitResponse)
			return;
		
		// apply hit effect, ignoring hit status case & push effect
		{
			// counter attack only for melee
			if(_charState==eCharState.e_SkillAttack_Melee &&
			   -1 != _selectedSkillIndex)
			{
				// The counter check applies only during a melee skill with a selected skill, and
				// only in the first combo stage.
				TorchPCSkillMgr.Skill_Melee meleeContext = _skillList[_selectedSkillIndex]._meleeContext;
				if(meleeContext._isCounterAttack &&
				   _currMeleeComboIndex==0) // combo index 0
				{
					if(null != attacker)
					{
						// counter target
						_comboStartDir = attacker.position - this.transform.position;
						_comboStartDir.y = 0f;
					}
					
					// If the attack clip has not yet reached the first combo's next-frame time,
					// the counter succeeds and the attacker becomes the main target; for example,
					// clip time 0.2 against 0.3 counts as a counter, and 0.35 starts the block
					// reaction.
					if(GetComponent<Animation>()[_currAttackAnimName].time < meleeContext._combos[_currMeleeComboIndex]._nextFrameTime)
					{
						_isCounterAttackSucceeded = true;
						_mainTarget = attacker;
					}
					else
					{
						StartCoroutine(Process_BlockReaction());
					}
				}
			}
		}
		
		// PvP without avatar mode skips resistance and the invincible early return; the rest of
		// the method still checks isInvincible.
		if(isPVP && !JDConfig.Instance.IsPVP_Avatar())
		{
			// no hit
		}
		else
		{
			// apply resistancy by resist stat point
			CalcResist(attacker, hitSkillIndex, comboIndex, attr, ref isStateChangeCase, ref isPushedByHit);
			
			// An invincible character returns here, after resistance, so there is no flash, death
			// check, push or debuff.
			if(isInvincible)
			{
				return;
			}
		}
		
		// 실제 데미지 양에 관계 없이 기본적인 Hit 처리 (피격시 색갈 및 각 속성별 타격 이펙트 : 화상, 감전 등등..)
		if(!isInvincible && !attr.doNotApplyDamage && damageType != DamageType.Damage_None)
		{
			// Stopping by name before starting keeps only one colour coroutine running; the string
			// form of StopCoroutine only stops coroutines that were started by name.
			StopCoroutine("UpdateCharHitColor");
			StartCoroutine("UpdateCharHitColor", attr);

			// 몬스터 사운드
			if(null != attacker)
			{
				TorchMobAIController attackMob = attacker.GetComponent<TorchMobAIController>();
				if(null!=attackMob && null!=attackMob._currAttackContext.hitSounds && 
				   attackMob._currAttackContext.hitSounds.Length>0 && !attr.doNotTriggerDebuffState)
				{
					// Picks a random clip from the attacking mob's current attack and plays it at
					// this character's position, with pitch varied between 0.98 and 1.02; this is
					// skipped when the hit does not trigger debuffs.
					AudioManager.Instance.Play3DSound(attackMob._currAttackContext.hitSounds[UnityEngine.Random.Range(0, attackMob._currAttackContext.hitSounds.Length)].clipToPlay,
							                          transform.position,
							                          1f,
							                          UnityEngine.Random.Range(0.98f, 1.02f));
				}
			}
			
			showHitEffect(damageType,attr._hitEffectIndex);
		}
		
		// NOTE: revised, 0 이 아니라 0 이하면 Dead
		if((int)_currHP  
		   <= 0 && !_isWaitForRingOut)
		{
			// Death is tested on HP truncated to int, so 0.9 HP already counts as dead. A
			// character waiting for ring-out is not killed, and in server-controlled mode Kill is
			// not called locally.
			if(!JDConfig.Instance.IsServerControl())
			{
				Kill(attacker, attackDir);
			}
		}
		else
		{
			// Hits flagged as dealing no damage skip the hit state and push but can still apply
			// debuffs below.
			if(null!=attr && !attr.doNotApplyDamage)
			{
				StartHitState( attacker, attr, ref isStateChangeCase, ref isPushedByHit, pushRotation );
				
				// Push is normally suppressed while knocked down. A pushBackDist below -0.01 keeps
				// the push anyway, so a knocked-down character hit with distance -1 is still
				// moved.
				bool applyPush = !IsKnockdowned() && isPushedByHit;
				
				if(attr.pushBackDist < -0.01f)
				{
					applyPush = isPushedByHit;
				}
				
				// NOTE: Knockdown 인 경우, 끌려 오는 Push 가 아닌, 제 자리에서 회전하는 형태로 바꿈 (JDD-293)
				if(applyPush && null!=attacker)
				{
					TorchCharacterController attackController = attacker.GetComponent<TorchCharacterController>();
					if(null!=attackController)
					{
						// enum~ 누적되지 않도록 기존 진행중인것을 제거
						StopCoroutine("Process_PushByHit");
						
						// The earlier push coroutine is stopped just above so pushes do not stack;
						// the new context stores the attacker's object id with the rotation,
						// distance and duration for Process_PushByHit.
						_currPushContext.SetContext(attackController.GetObjectId(), pushRotation, attr.pushBackDist, attr.pushBackDuration, this.transform);
						
						StartCoroutine("Process_PushByHit", attacker);
					}
				}
				
			}
			
			// Debuffs are applied only outside server control and only when not invincible.
			if(!isInvincible && !JDConfig.Instance.IsServerControl())
			{
				ApplySkillDebuffState(attacker, attr);
			}
		}
	}
	
	/// <summary>
	/// Returns the character to idle from any non-idle state unless death is reserved. The four hit
	/// clips get layer 0 and weight 0 so they stop blending over idle. Passing forcePlayIdle false
	/// leaves the next animation to the caller, while stun effect and root motion are cleared in
	/// every case.
	/// </summary>
	private void ResetPCHitState(bool forcePlayIdle=true)
	{
		_applyRootMotion = false;
		EnableStunEffect(false);
		
		if( eCharState.e_Idle != _charState && !IsDeadReserved() )
		{
			GetComponent<Animation>()[this._animContext.hit_knockdownAnim.name].layer = 0;
			GetComponent<Animation>()[this._animContext.hit_standingAnim.name].layer = 0;
			GetComponent<Animation>()[this._animContext.hit_stunAnim.name].layer = 0;
			GetComponent<Animation>()[this._animContext.hit_falldownAnim.name].layer = 0;
			
			GetComponent<Animation>()[this._animContext.hit_knockdownAnim.name].weight = 0f;
			GetComponent<Animation>()[this._animContext.hit_standingAnim.name].weight = 0f;
			GetComponent<Animation>()[this._animContext.hit_stunAnim.name].weight = 0f;
			GetComponent<Animation>()[this._animContext.hit_falldownAnim.name].weight = 0f;
			
			if(IsAttackState())
				ResetAttackState();
			
			_charState = eCharState.e_Idle;
			if(forcePlayIdle)
			{
				GetComponent<Animation>().CrossFade(this._idleAnim.name,0f, PlayMode.StopAll);
			}
		}
	}

	/// <summary>
	/// Coroutine that reads its attacker and attributes from _pcHitArg, which must be filled before
	/// it starts. It plays the hit clip on layer 1, waits out the hit, blends to idle, sets the
	/// idle state and, under server control, sends the final position.
	/// </summary>
	private IEnumerator Process_PCHit()
	{
		Transform attacker = _pcHitArg.attacker;
		HitStatusAttr attr = _pcHitArg.attr;
		
		// Knockdown and fall-down both drive root motion and the facing set below.
		bool isKnockdowned = (HitStateCase.e_HitState_Knockdown == attr.hitStateCase ||
							  HitStateCase.e_HitState_FallDown == attr.hitStateCase);
		
		// In PvP, invincibility from the attack state cancels the whole hit reaction.
		if(JDConfig.Instance.IsPVP() && IsInvincibleAttackState(true)) 
		{
			yield break;
		}
		
		// if move to idle transit
		if(_isMoveToIdleTransit)
		{
			// Cancels a running move-to-idle transition so it cannot override the hit animation.
			StopCoroutine("MoveToIdle");
			_isMoveToIdleTransit = false;
		}
		
		_lastHitTime = Time.time;
		
		if(isKnockdowned)
		{
			_applyRootMotion = true;
		}
		else
		{
			_applyRootMotion = false;
		}
		
		if(isKnockdowned)
		{
			// When pushRotation is the yaw pointing from attacker to this character, as
			// ProcessHit_Local_ByObj computes it, adding 180 faces the attacker; for example, a
			// pushRotation of 90 gives a yaw of 270.
			transform.rotation = Quaternion.Euler(0, (180f + _pcHitArg.pushRotation), 0f);
		}
		
		string hitAnimName = string.Empty;
		float hitAnimSpeed = 1f;
		
		if(HitStateCase.e_HitState_Standing == attr.hitStateCase)
		{
			_charState = eCharState.e_Hit_Standing;
			hitAnimName = _animContext.hit_standingAnim.name;
			hitAnimSpeed = _animContext.hit_standingAnimPlayRate;
		}
		else if(HitStateCase.e_HitState_Knockdown == attr.hitStateCase)
		{
			_charState = eCharState.e_Hit_Knockdowned;
			// for server-controlled stun anim overriding by BossRaid_EliteKnightAIStrategy.cs (2013/11/28)
			if(!JDConfig.Instance.IsServerControl() && 0<=attr.extraKnockdownAnimIndex &&
			   attr.extraKnockdownAnimIndex<_animContext._extraHitKnockdownAnims.Length)
			{
				hitAnimName = _animContext._extraHitKnockdownAnims[attr.extraKnockdownAnimIndex].name;
			}
			else
			{
				hitAnimName = _animContext.hit_knockdownAnim.name;
			}
			hitAnimSpeed = _animContext.hit_knockdownAnimPlayRate;
		}
		else if(HitStateCase.e_HitState_FallDown == attr.hitStateCase)
		{
			_charState = eCharState.e_Hit_FallDown;
			hitAnimName = _animContext.hit_falldownAnim.name;
			hitAnimSpeed = _animContext.hit_falldownAnimPlayRate;
		}
		else if(HitStateCase.e_HitState_Stunned == attr.hitStateCase)
		{
			_charState = eCharState.e_Hit_Stunned;

			// custom stun anim name 지원 by BossRaid_EliteKnightAIStrategy.cs (2013/11/28)
			if(string.IsNullOrEmpty(attr.customStunAnimName))
			{
				hitAnimName = _animContext.hit_stunAnim.name;
				EnableStunEffect(true);
			}
			else
			{
				// stun 이라도 attacker 방향으로 turn 하지 않도록 hit_knockdown 과 동일 처리함
				transform.rotation = Quaternion.Euler(0, (180f + _pcHitArg.pushRotation), 0f);
				_applyRootMotion = true;
				hitAnimName = attr.customStunAnimName;
			}

			hitAnimSpeed = _animContext.hit_stunAnimPlayRate;
		}
		
		AnimationState hitAnimState = GetComponent<Animation>()[hitAnimName];
		hitAnimState.layer=1;
		hitAnimState.time=0;
		// A play rate of zero is replaced by 1, so the waits below never divide by zero.
		hitAnimState.speed = (0 == hitAnimSpeed) ? 1f : hitAnimSpeed;

		float animBlendOutTime = 0.2f;
		// The time left after reserving a 0.2-second blend-out at the end of the clip, measured in
		// clip seconds.
		float playTime = hitAnimState.length - animBlendOutTime;

		GetComponent<Animation>().CrossFade(hitAnimState.name, 0.1f, PlayMode.StopAll);
		
		// A stun lasts stunDuration and the other states last the clip's play time, both scaled by
		// speed; for example, a 1.2-second clip at speed 2 waits (1.2 - 0.2) / 2 = 0.5 seconds.
		float hitStateDuration = (eCharState.e_Hit_Stunned == _charState) ? attr.stunDuration : playTime;
		
		yield return new WaitForSeconds(hitStateDuration / hitAnimState.speed);
		
		// Death during the wait ends the coroutine and leaves the character to the death handling.
		if(IsDeadReserved())
			yield break;

		EnableStunEffect(false);
		// Root motion is not cut off at once; the easing flag keeps it running through the idle
		// blend.
		_isEasingOutRootMotion = _applyRootMotion;
		_applyRootMotion = false;

		GetComponent<Animation>()[this._idleAnim.name].time = 0f;

		// The hit clip goes back to layer 0 so the idle crossfade can blend it out. The blend time
		// is scaled by the same speed as the play time.
		GetComponent<Animation>()[hitAnimState.name].layer = 0;
		float adjustedBlendOutTime = animBlendOutTime / hitAnimState.speed;
		GetComponent<Animation>().CrossFade(_idleAnim.name, adjustedBlendOutTime, PlayMode.StopAll);
		
		yield return new WaitForSeconds(adjustedBlendOutTime);
		
		if(IsDeadReserved())
			yield break;

		_isEasingOutRootMotion = false;
		
		if(IsAttackState())
			ResetAttackState();
		
		_charState = eCharState.e_Idle;
		
		// Root motion may have moved the character, so the final position and rotation are sent
		// under server control.
		if(JDConfig.Instance.IsServerControl())
		{
			Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, false);
		}
	}
	
	/// <summary>
	/// Throttles push sync messages: the caller adds elapsed time to accumulator, a message is sent
	/// once it reaches 0.4, and 0.4 is subtracted. An accumulator of 0.5 sends and keeps 0.1, while
	/// a forced send at 0.1 leaves -0.3 and delays the next periodic send.
	/// </summary>
	public void SendPushSyncToServer(ref float accumTime, bool forcely=false)
	{
		float period = 0.4f;
		if(accumTime>=period || forcely)
		{
			Network.Instance.SendSyncPosRotReq(GetObjectId(), transform.position, transform.rotation, false);
			accumTime -= period;
		}
	}
	
	/// <summary>
	/// beforeHp is taken before base.ChangeHp, so the callback receives both the old and the new
	/// HP. Buff invincibility zeroes negative deltas, but only when not under server control.
	/// </summary>
	public override void ChangeHp( Transform attacker, int hpDelta, bool bCritical, DamageType dmgType, DebuffType debuffType, int resultHp )
	{
		float beforeHp = _currHP;

		// Invincible 시간동안은 데미지를 무장 ! // just local
		if(_isBuffInvincibleState && !JDConfig.Instance.IsServerControl() && 0 > hpDelta)
		{
			hpDelta = 0;
		}
		
		base.ChangeHp( attacker, hpDelta, bCritical, dmgType, debuffType, resultHp );
		
		if( hpDelta < 0)
		{
			// Damage taken is added to the campaign total as a positive number; a delta zeroed by
			// invincibility adds nothing and plays no sound.
			CampaignManager.Instance.TotalDamageFrom += -hpDelta;
			PlaySound(_damageSounds[UnityEngine.Random.Range(0, _damageSounds.Length)], 0.7f);
		}
		
		UpdateUI_HP();
		
		// callback (need to update mob dropping state : when pc is killed attacking mob )
		if(null!=_callBack_ChangeHP && (DamageType.Damage_None!=dmgType))
		{
			// The callback fires only for hits with a damage type, so Damage_None changes do not
			// reach it.
			_callBack_ChangeHP(beforeHp, _currHP, hpDelta);
		}
	}
	
	// by networking
	public override void AddHP( float hp ) 
	{
		float beforeHp = _currHP;
		base.AddHP(hp);
		
		UpdateUI_HP();
		
		// callback (need to update mob dropping state : when pc is killed attacking mob )
		if(null!=_callBack_ChangeHP)
		{
			// HP is rounded half-up for the callback: 2.6 becomes 3, while -2.6 becomes -2 because
			// the cast truncates toward zero.
			_callBack_ChangeHP(beforeHp, _currHP, (int)(hp+0.5f));
		}
	}
	
	// by networking
	public override void ChangeMp( int mpDelta, int resultMp ) 
	{
		base.ChangeMp(mpDelta, resultMp);
		UpdateUI_Mana();
	}
	
	// non-networkable : attacker as object
	public override bool ProcessHit_Local_ByObj( Transform attacker, DamageType damageType, int damage, HitStatusAttr applyAttr)
	{
		// ~~ note: direction
		Vector3 dir = transform.position - attacker.position;
		// Direction from attacker to this character, flattened to the ground plane; its yaw
		// becomes the pushRotation used for facing and push.
		dir.y = 0f;
		Quaternion lookRotation = Quaternion.LookRotation (dir); // 타격자의 방향을 향해서
		float pushRotation = lookRotation.eulerAngles.y;
		
		// Skill, combo and detect indexes are all zero and the attacker's position is the start
		// point; if the base rejects the hit, nothing further happens.
		if(!(base.ProcessHit_Local(attacker, 0, 0, 0, damageType, damage, applyAttr, false, false, attacker.position, pushRotation)))
		{
			return false;
		}
		
		// 몬스터 SKILL 이용 PC 공격
		if(JDConfig.Instance.IsServerControl())
		{
			Network.Instance.SendHitReq(attacker.GetComponent<TorchCharacterController>(), this, 0, 0, 0, pushRotation, false, 1f, Vector3.zero, 0, false, true, true, false);
		}
		
		// applyLocalHitResponse is false here, so outside PvP this call only reaches the
		// hurt-overlay step of HitEffect.
		HitEffect(attacker, -1, -1, damageType, applyAttr, pushRotation, false);
		
		return true;
	}

	// server-controlled || individual game network simulation
	public override bool ProcessHit_Simulated( Transform attacker, Vector3 attackPos, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, obritia.Game.DamageNoti.TargetInfo targetInfo, DebuffInfo debuffInfo )
	{
		// Runs after the base class accepts the hit. It also handles hits that never pass through
		// ProcessHit_Local, such as projectiles processed remotely.
		if(!base.ProcessHit_Simulated( attacker, attackPos, skillIndex, comboIndex, hitDetectIndex, damageType, targetInfo, debuffInfo ))
		{
			return false;
		}
		
		// NOTE: ProcessHit_Local 를 통하지 않고 처리되는 케이스 (발사체 원격처리, 등등) 의 경우를 위해 아래 체크를 추가함
		if( JDConfig.Instance.IsPVP() && IsInvincible(this) )
		{
			StopResurrectInvincible();
		}
		
		// A character waiting for ring-out drops any attack in progress at once.
		if(_isWaitForRingOut && IsAttackState())
		{
			ResetAttackState(0f);
		}

		return true;
	}
	
	public void StopNormalAttack()
	{
		// Only coroutines started by these names are stopped.
		StopCoroutine("ProcessSkillAttack_Melee");
		StopCoroutine("ProcessSkillAttack_Projectile");

	}
	
	#region Skill Control
	
	public override float GetCurrSkillChargeRatio(int skillIndex)
	{
		float currChargeRatio = 0f;
		// Skills that are missing or not chargeable report a charge ratio of 0.
		if(_skillList.ContainsKey(skillIndex) && _skillList[skillIndex]._chargeContext._isChargeSkill)
		{
			currChargeRatio = _skillList[skillIndex]._chargeContext._finalChargeRatio;
		}
		
		return currChargeRatio;
	}
	#endregion Skill Control				
	
	#region Hit & Damage

	/// <summary>
	/// Adjusts damage in this order: zero for attack invincibility, resistance, critical bonus, mob
	/// level gap, wave adjustment and the final modifier. Under server control damage is left
	/// unchanged.
	/// </summary>
	protected override void CalcDamage( Transform attacker, DamageType damageType, ref int damage, ref bool isCritical, HitStatusAttr attr )
	{
		// server-controlled unit has no resistancy calc
		if(JDConfig.Instance.IsServerControl())
		{
			return;
		}
		
		// NOTE: invincible
		if(IsInvincibleAttackState())
		{
			damage = 0;
			isCritical = false; 
			return;
		}

		// NOTE: 궁극기 공격은 방어력 무시
		if(attr._debuffContext._debuffType!=DebuffType.Debuff_None && attr.doNotTriggerDebuffState)
		{
			switch(attr._debuffContext._debuffType)
			{
			case DebuffType.Debuff_Fire:
				// Debuff hits that do not trigger the debuff state use only the percentage resist;
				// for example, 100 damage with FireResistPer 0.2 gives 80, truncated.
				damage = (int)(damage * (1f-PridaRix.JDGameData.CharStat.FireResistPer));
				break;
			case DebuffType.Debuff_Poison:
				damage = (int)(damage * (1f-PridaRix.JDGameData.CharStat.PoisonResistPer));
				break;
			case DebuffType.Debuff_Ice:
				damage = (int)(damage * (1f-PridaRix.JDGameData.CharStat.IceResistPer));
				break;
			case DebuffType.Debuff_Lightning:
				damage = (int)(damage * (1f-PridaRix.JDGameData.CharStat.LightResistPer));
				break;
			}
		}
		else
		{
			// JDGame 2nd resistance concept
			float resist = PridaRix.JDGameData.CharStat.TotalArmor * (1f + AddArmorPer);
			float baseResist = PridaRix.JDGameData.CharStat.BaseArmor;
			switch(damageType)
			{
			case DamageType.Damage_Fire: 
				resist = PridaRix.JDGameData.CharStat.FireResist * (1f + AddAllResistPer + AddFireResistPer);
				baseResist = PridaRix.JDGameData.CharStat.BaseResist;
				break;
			case DamageType.Damage_Ice: 
				resist = PridaRix.JDGameData.CharStat.IceResist * (1f + AddAllResistPer + AddIceResistPer);
				baseResist = PridaRix.JDGameData.CharStat.BaseResist;
				break;
			case DamageType.Damage_Lightning: 
				resist = PridaRix.JDGameData.CharStat.LightResist * (1f + AddAllResistPer + AddLightningResistPer);
				baseResist = PridaRix.JDGameData.CharStat.BaseResist;
				break;
			case DamageType.Damage_Poision: 
				resist = PridaRix.JDGameData.CharStat.PoisonResist * (1f + AddAllResistPer + AddPoisonResistPer);
				baseResist = PridaRix.JDGameData.CharStat.BaseResist;
				break;
			}
			// The reduction is resist / (resist + baseResist), rounded half-up; resist 50 against
			// base 150 cuts 25%, so 100 becomes 75.
			damage = (int)(damage * (1f-(resist/(resist+baseResist))) + 0.5f);
		}
		
		if(damage<0)
			damage = 0;
		
		// IMPORTANT: 치명타는 방어력 (Resist) 에 영향을 받지 않는다.
		if(isCritical)
		{
			// The critical bonus is added to the damage after resistance; 75 with AddCritResist
			// 0.2 becomes 75 + 60 = 135.
			damage = damage 
				+ (int)(damage * (1f - PridaRix.JDGameData.CharStat.AddCritResist));
		}
		
		// NOTE: Player Level & Mob Level Gap 에 따른 데미지 차이 (since 2012-07-09)
		// NOTE: 로컬 충돌체크로도 공격이 들어오므로, ProcessHit_Local 에 따로 구현하지 않는다.
		if(null!=attacker)
		{
			TorchMobAIController mobController = attacker.GetComponent<TorchMobAIController>();
			if(null!=mobController)
			{
				// The gap is mob level minus player level. A gap of 2 or more adds 10% per level
				// above 1, capped at gap 11 (+100%), so gap 4 gives 1.3x. A gap of -2 or less
				// removes 15% per level beyond 1, capped at -6 (-75%), so gap -3 gives 0.7x. Gaps
				// from -1 to 1 leave damage unchanged.
				int levelGap = (int)mobController.Level - (int)PridaRix.JDGameData.Level;
				if(levelGap>=2)
				{
					if(levelGap>11)
						levelGap=11;
					
					// NOTE: +10% every 1 lvl increasing
					damage = (int)(damage * (1f + ((levelGap-1)*0.1f)) + 0.5f);
				}
				else if(levelGap<=-2)
				{
					if(levelGap<-6)
						levelGap=-6;
					
					// NOTE: -15% every 1 lvl decreasing
					damage = (int)(damage * (1f - ((-levelGap-1)*0.15f))+0.5f);
				}
				
				// wave 에 따른 추가데미지 계산
				damage = calcAdjustDamageByMobLevel(damage, mobController.Level);
			}
		}
		
		if(0!=damage)
		{
			// The final modifier is applied with rounding; zero damage skips it.
			damage = (int)((float)_damageReductionModifier*damage + 0.5f);
		}
	}
	
	// networkable
	// return : succeeded (valid) or not
	public override bool ProcessHit_Local( Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, int damage, HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY )
	{
		// Self-hits with skill 0 never take effect locally; in server-controlled PvE they are
		// still reported to the server.
		if(transform.Equals(attacker) && 0==skillIndex)
		{
			if(JDConfig.Instance.IsServerControl() && JDConfig.Instance.IsPVE())
			{
				// details with server receiver
				Network.Instance.SendHitReq(this, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical, 1f, Vector3.zero, 0, false, true, true, true);
			}
			return false;
		}
		
		if(!base.ProcessHit_Local(attacker, skillIndex, comboIndex, hitDetectIndex, damageType, damage, applyAttr, isProjectile, isCritical, skillStartPos, skillStartRotY))
		{
			return false;
		}
		
		// effect response (by server packet control)
		if(!JDConfig.Instance.IsPVP())
		{
			if(JDConfig.Instance.IsServerControl())
			{
				if(null!=attacker)
				{
					// A simulated PC attacker gets an immediate HitEffect without local response,
					// followed by a hit request naming its controller.
					if(null!=attacker.GetComponent<TorchPCSimulatedController>())
					{
						// 발사체의 경우 바로 쏴 줌
						HitEffect(attacker, (int)skillIndex, (int)comboIndex, damageType, applyAttr, skillStartRotY, false, false);

						Network.Instance.SendHitReq(attacker.GetComponent<TorchCharacterController>(), this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical, 1f, Vector3.zero, 0, false, true, true, false);
					}
					else
					{
						// Any other attacker is reported through its mob controller, with a camera
						// shake first in boss raids.
						TorchMobAIController mobCtrl = attacker.GetComponent<TorchMobAIController>();
						
						// cam shake (BossRaid)
						if(JDConfig.Instance.IsBossRaid())
						{
							if(null!=_camController)
							{								
								_camController.AddCamShake_iTweenPath("Critical", 0.45f, 0, true);
							}
						}
						
						Network.Instance.SendHitReq(mobCtrl, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical, 1f, Vector3.zero, 0, false, true, true, false);
					}
				}
			}
			
		}
		else
		{
			// In PvP, only avatar mode reports hits here.
			if(JDConfig.Instance.IsPVP_Avatar())
			{
				// 발사체의 경우 바로 쏴 줌
				HitEffect(attacker, (int)skillIndex, (int)comboIndex, damageType, applyAttr, skillStartRotY, false, false);

				Network.Instance.SendHitReq(attacker.GetComponent<TorchCharacterController>(), this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical, 1f, Vector3.zero, 0, false, true, true, false);
			}
		}

		UpdateUI_HP();

		// Outside PvP, the full hit response comes from this call, because it is the one with
		// applyLocalHitResponse set to true.
		if(!JDConfig.Instance.IsPVP() && 
		  (!IsInvincible(this)))
		{
			HitEffect(attacker, (int)skillIndex, (int)comboIndex, damageType, applyAttr, skillStartRotY, true, false);
		}
		
		// NOTE: server-controlled only
		if(JDConfig.Instance.IsServerControl() && isProjectile)
		{
			if(null!=attacker)
			{
				// For a projectile from a simulated PC under server control, the attacker's
				// controller is asked to sync the projectile damage.
				TorchPCSimulatedController pcSim = attacker.GetComponent<TorchPCSimulatedController>();
				if(null!=pcSim)
				{
					pcSim.Process_NetworkDamageSyncWithProjectile(this, skillIndex, comboIndex, hitDetectIndex);
				}
			}
		}
		
		// callback
		if(null!=attacker)
		{
			TorchAIStrategy ai = attacker.GetComponent<TorchAIStrategy>();
			if(null!=ai)
			{
				// The attacker's AI strategy receives the damage value this method was called
				// with.
				ai.AttackHit_Local(this, skillIndex, comboIndex, hitDetectIndex, damage, applyAttr);
			}
		}		
		
		return true;
	}
	
	#endregion Hit & Damage

	#region Potion
	
	public void UsePotion_HP()
	{
		// A potion still cooling down shows a 2-second notice instead of being used.
		if(_currHPPotionCoolTime > Mathf.Epsilon)
		{
			_uiController.ShowNotice(TorchStringTable.Instance.GetString("potion_not_ready",true), 2f);
			return;
		}
		
		TorchItemBehaviour_Potion item = _uiHPPotion.GetComponent<TorchItemBehaviour_Potion>();
		UseItem(item);
	}
	
	public void UsePotion_MP()
	{
		if(_currMPPotionCoolTime > Mathf.Epsilon)
		{
			_uiController.ShowNotice(TorchStringTable.Instance.GetString("potion_not_ready",true), 2f);
			return;
		}
		
		TorchItemBehaviour_Potion item = _uiMPPotion.GetComponent<TorchItemBehaviour_Potion>();
		UseItem(item);
	}
	
	#endregion Potion
	
	public Transform GetCurrentAutoTarget()
	{
		return _mainTarget;
	}
	
	// for examination that game-skill is available or not
	public TorchPCSkillMgr.Skill GetSkill(int skillIndex)
	{
		if(!_skillList.ContainsKey(skillIndex))
		{
			// Unknown indexes return the default value of Skill.
			return default(TorchPCSkillMgr.Skill);
		}
		
		return _skillList[skillIndex];
	}
	
	/// <summary>
	/// Loops once per second for as long as the coroutine runs, searching only when there is no
	/// main target and the state can be cancelled; background targets are ignored for melee races
	/// outside auto control.
	/// </summary>
	private IEnumerator Process_SetAutoTarget()
	{
		while(true)
		{
			if(null==_mainTarget && IsCancelableState())
			{
				_InternalAutoTarget(this.transform.forward, 90f, true, 15f);
			}

			yield return new WaitForSeconds(1f);
		}
	}
	
	/// <summary>
	/// Scores every enemy inside the radius and within thresholdAngle of searchDir, then marks the
	/// lowest score, or null when none qualifies.
	/// </summary>
	private void _InternalAutoTarget(Vector3 searchDir, float thresholdAngle, bool bIgnoreBgObj, float targetingRadii=15f)
	{
		if(_charState == eCharState.e_Dead)
		{
			return;
		}
		
		bool isMeeleeRace = TorchRaceContext.IsUserMeeleRace(_objectType);
		Transform finalTarget = null;
		float bestTargetDistance = 1000;
		Vector3 dirFromMob = Vector3.zero;
		
		// A 90-degree threshold gives a cosine of 0, so only targets in the front half-plane pass.
		float thresholdCosValue = Mathf.Cos(thresholdAngle * Mathf.Deg2Rad);
		
		int targetingLayerMask = TorchCharacterController.charMobLayerMask;
		if(JDConfig.Instance.IsPVP() || JDConfig.Instance.IsLabyrinthOrTowerRoom())
		{
			// PC layers are added only in PvP and in labyrinth or tower rooms.
			targetingLayerMask = targetingLayerMask | TorchCharacterController.charPCLayerMask;
		}
		
		Collider[] searchedCols = Physics.OverlapSphere(this.transform.position, targetingRadii, targetingLayerMask);
		for (int i = 0; i < searchedCols.Length; i++)
		{
			TorchCharacterController charCtrl = searchedCols[i].transform.GetComponent<TorchCharacterController>();
			if(null==charCtrl || 
			   charCtrl.GetCharState() == eCharState.e_Dead || 
			   charCtrl.GetTeamID() == GetTeamID() ||
			   charCtrl._isWaitForRingOut ||
			   null!=charCtrl.GetComponent<RingOutObjBehaviour>())
			{
				continue;
			}
			
			dirFromMob = searchedCols[i].transform.position - this.transform.position;
			dirFromMob.y = 0f;
			
			float cosine = 0f;
			float distanceFactor = (isMeeleeRace)?3f:5f;

			// conditional search, dir vs dir
			cosine = Vector3.Dot(searchDir, dirFromMob.normalized);
			if(cosine < thresholdCosValue)
			{
				continue;
			}
			
			// The score is distance plus a penalty for being off-axis; a target 6 units away at 60
			// degrees (cosine 0.5) scores 7.5 for melee (factor 3) and 8.5 for others (factor 5).
			float distance = dirFromMob.magnitude + distanceFactor*(1f-cosine);
			
			// penalty
			TorchMobAIController mobCtrl = charCtrl as TorchMobAIController;
			if(null!=mobCtrl)
			{
				// boss target should be low priority (근접 포함 - when closest boss, previous already selected)
				if(!isMeeleeRace && TorchMobAIController.AIGrade.Grade_Boss == mobCtrl.aiGrade)
				{
					// Subtracting 5 lets a boss win against a non-boss up to 5 units closer when
					// the race is not melee; a mob out of targeting range adds 20.
					distance -= 5f;
				}
				
				// position out of targeting range -> 20f penalty, 2013-09-16
				if(mobCtrl.IsOutOfTargeting())
				{
					distance += 20f;
				}
			}
			
			// priority setting by attack type
			if(searchedCols[i].transform.CompareTag("SpawnArea"))
			{
				// 근접직업은 에어리어 어택 우선순위를 낮춤 (JDV-1823)
				// 배경물 어택은 무시
				if(bIgnoreBgObj && (isMeeleeRace && !_isAutoControl))
				{
					continue;
				}
				// 발사체는 스킬 등에서 AutoTarget 이 선타겟일 때만 겨냥하도록 수정함 (JDS-3365)
				else
				{
					distance += 30f;
				}
			}
			
			
			// The starting best of 1000 means a target scoring 1000 or more is never chosen.
			if(distance < bestTargetDistance)
			{
				bestTargetDistance = distance;
				finalTarget = searchedCols[i].transform;
			}
		}
		
		
		MarkAsTarget(finalTarget);
	}
	
	// 몬스터 우선 타겟팅
	public void SetAutoTarget(float targetingRadii=15f) 
	{
		// Passes false for ignoring background objects, so spawn areas get the +30 penalty instead
		// of being skipped.
		_InternalAutoTarget(transform.forward, 90f, false, targetingRadii );
	}
	
	// ui update
	public override void Update_ItemUI( uint itemId, int itemCount, bool isUsed )
	{
		// Negative counts are shown as 0. Ids other than the two handled below change nothing.
		if(0>itemCount)
			itemCount = 0;
		
		TileButtonHandler itemBtn = null;
		
		switch(itemId)
		{
		case 1700000: 
			itemBtn = _uiHPPotion.GetComponent<TileButtonHandler>();
			break;
		case 1800000: 
			itemBtn = _uiMPPotion.GetComponent<TileButtonHandler>();
			break;
		}
		
		if(null!=itemBtn)
			itemBtn.Text = itemCount.ToString();
		
		// NOTE: 포션의 경우, 사용된 아이템이 있을 때에만 스타트
		if(0<itemCount && isUsed)
		{
			// A cooldown starts only when the item was used and some remain; it activates the cool
			// overlay, resets the timer and sets tile 1.
			switch(itemId)
			{
			case 1700000:
				_uiHPPotionCool.gameObject.SetActive(true);
				_currHPPotionCoolTime = _coolTimePotionUse;
				_uiHPPotion.TileIndex = 1;
				break;
			case 1800000:
				_uiMPPotionCool.gameObject.SetActive(true);
				_currMPPotionCoolTime = _coolTimePotionUse;
				_uiMPPotion.TileIndex = 1;
				break;
			}
		}
	}
	
	public void UseItem(TorchItemBehaviour itemBehaviour)
	{
		// Dead characters cannot use items, and the id must exist among the selected character's
		// items, otherwise a warning is logged.
		if(_charState==eCharState.e_Dead)
		{
			return;
		}

		uint itemId = itemBehaviour._itemData.id;
		ItemInfo item = PridaRix.JDGameData.GetSelCharItem(itemId);
		
		if(null==item)
		{
			DebugConsole.LogWarning("u are requesting non-exist item");
			return;
		}
		
		itemBehaviour.Use(this);
	}
	
	public void RemoveItem( uint itemID )
	{
		PridaRix.JDGameData.RemoveSelCharItem(itemID);
	}
	
	public override void AddMana( float mana ) 
	{
		base.AddMana(mana);
		UpdateUI_Mana();
	}
	
	public void UpdateGold(int gold)
	{
		_uiController.ShowGainedGold(this.transform, gold);
	}
	
	// level up ~ 
	public void UpdateExp(int exp, bool inGame=true)
	{
		// Zero experience does nothing. Booster stats are captured before Exp is assigned so they
		// can be restored if the level changes.
		if(0==exp)
			return;
		
		uint currExp = PridaRix.JDGameData.Exp;
		currExp += (uint)exp;
		uint currLevel = PridaRix.JDGameData.Level;
		
		float addxpPer = PridaRix.JDGameData.CharStat.AddXPPer;
		float movePer = PridaRix.JDGameData.CharStat.MoveSpeedRate;
		float attackPer = PridaRix.JDGameData.CharStat.AttackSpeedRate;
		
		// XP Adding
		PridaRix.JDGameData.Exp = currExp;
		
		if(JDConfig.Instance.IsSingleNormal())
		{
			var camp=CampaignManager.Instance;
			camp.CurExp=currExp;
			// TotalExp goes through long so the signed exp can be added.
			camp.TotalExp=(uint)((long)(ulong)camp.TotalExp+exp);
		}
		
		uint maxLevel = PridaRix.JDLevelUpTable.GetMaxLevel();
		uint baseExp = 0, nextExp = 0;
		// When the table lookup fails, the max level's bounds are used, but only when the level is
		// above the maximum.
		if(!PridaRix.JDLevelUpTable.GetExp(PridaRix.JDGameData.Level, ref baseExp, ref nextExp))
		{
			if(PridaRix.JDGameData.Level > maxLevel)
			{
				PridaRix.JDLevelUpTable.GetExp(maxLevel, ref baseExp, ref nextExp);
			}
		}
		
		// At or above max level, experience is pinned to the base value, so the gauge shows 0.
		if(PridaRix.JDGameData.Level >= maxLevel)
		{
			currExp = baseExp;
			PridaRix.JDGameData.Exp = baseExp;
		}
		
		// Update UI (Exp Gauges)
		if(null!=_charStatController)
		{
			// Progress within the level: with base 1000, next 2000 and current 1500, the gauge is
			// 0.5.
			_charStatController.ExpGauge = (float)(currExp - baseExp) / (float)(nextExp - baseExp);
		}
		
		// If Level differs after Exp was assigned, booster stats are restored from the snapshot
		// and level-up handling runs; effects and the event mask are applied only in game.
		if(currLevel != PridaRix.JDGameData.Level)
		{
			// XP보너스 아이템
			if(CampaignManager.Instance.IsExpBooster())
				PridaRix.JDGameData.CharStat.AddXPPer = addxpPer;
			
			// 가속기 아이템
			if(CampaignManager.Instance.IsSpdBooster())
			{
				PridaRix.JDGameData.CharStat.MoveSpeedRate = movePer;
				PridaRix.JDGameData.CharStat.AttackSpeedRate = attackPer;
			}
			
			// Level Up !
			InitHpMpByLevel();

			// Check and unlock new skill
			checkSkillUnlock();
			
			// Cool Time Reset
			ResetCoolTimes();
			
			// Update Shared Achivement
			SocialManager.Instance.SetLevelupAchivment(PridaRix.JDGameData.Level);
			
			if(inGame)
			{
				LevelUpEffect();
				_uiController.ShowLevelUpEffect();
				
				SceneManager.Instance.SetEventMask(SceneManager.EventMask.MASK_LEVEL_UP);
			}
		}
	}
	
	public void ResetCoolTimes()
	{
		// Village mode keeps cooldowns as they are.
		if(JDConfig.Instance.IsVillage())
			return;
		
		foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> pair in _skillList)
		{
			TorchPCSkillMgr.Skill skill = pair.Value;
			skill._currCoolTime = 0f;
			
			// NOTE: check mana
			if(skill._equiped)
			{
				// Both values are truncated to uint before comparing, so required 30.7 against
				// current 30.2 compares 30 with 30 and enables the button.
				if(((uint)(float)skill._requiredMana) > ((uint)(float)_currMana))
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
}
