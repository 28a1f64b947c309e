/*
 * Helper half of the local player character's controller, covering attack and damage maths,
 * automatic skill choice, timed buff-ball items, move input with network sync, giving up a stage,
 * and equipment visuals. Buff-ball state lives in _curBuffBall and _curBuffBallElapsedTime.
 * UseItem fills that state through AddItemAbnormal, and UpdateItemAbnormal or a replacing item
 * clears it through removeItemAbnormal. IsUltimateSkillAvailable reads the same state, so
 * buff-ball pickups steer automatic skill choice in team PVP. The explicit AutoAiInterface and
 * IMoveEnableObject members only forward to the class's own methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
    /// <summary>
    /// Serializable so Unity can store and edit instances as data, pairing an action feedback case
    /// with a count.
    /// </summary>
    [Serializable]
    public class ActionFeedBackRageBoost
    {
        public TorchPCActionFeedbacker.ActionFeedbackCase _case;
        public int _boostCount = 0;
    }
    
    public class PCHitArg
    {
        public Transform attacker;
        public HitStatusAttr attr;
        public eCharState prevState;
        public float pushRotation;
    }

    /// <summary>
    /// Time gate that reports "active" for _duration seconds after each trigger and allows a new
    /// trigger only once _cooltime seconds have passed since the last one.
    /// </summary>
    public class WeaponDebuffContext
    {
        public float _lastTime = 0f;
        public float _cooltime = 10f;
        public float _duration = 1f;

        /// <summary>
        /// With the defaults (last 0, duration 1, cooltime 10): at time 0.5 it returns true, at 5
        /// false, and at 12 it restarts the window at 12 and returns true. It then stays true until
        /// 13 and false until 22. Because _lastTime starts at 0, the first second of play also
        /// counts as active.
        /// </summary>
        public bool Apply()
        {
            float elapsed = Time.time - _lastTime;
            if (elapsed <= _duration) {
                return true;
            }
            if (elapsed >= _cooltime) {
                _lastTime = Time.time;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Pushes the current level into the stat display, then spawns the level-up effect as a child
    /// that follows the character.
    /// </summary>
    public void LevelUpEffect()
    {
        if (null != _charStatController) {
            _charStatController.Level = PridaRix.JDGameData.Level.ToString();
        }

        Transform LevelUpEffectObj = (Instantiate(_levelUpEffectPrefab, this.transform.position, this.transform.rotation) as Transform);
        LevelUpEffectObj.parent = this.transform;
        // Sits 0.1 units above the character's origin, in local space because the effect is
        // parented first.
        LevelUpEffectObj.localPosition = (Vector3.zero + 0.1f * Vector3.up);
    }
    
    private void ShowTestEffect()
    {
        // Loads the prefab by name from a Resources folder. If the asset is missing, nothing is
        // spawned.
        GameObject prefab = Resources.Load("Juggernaut_TurnEffect") as GameObject;
        if (null != prefab) {
            GameObject effect = Instantiate(prefab, this.transform.position, this.transform.rotation) as GameObject;
            effect.transform.parent = this.transform;
            effect.transform.localPosition = Vector3.zero;
        }
    }

    #region Method
    
    /// <summary>
    /// Attack = (CharAttack + WeaponRandomAttack × skillDamagePerc/100) × (1 + AddAttackPer) × (1 +
    /// AddAvatarAttackPer), rounded half up. For example, attack 100, weapon 50 and perc 150 give
    /// 175. Bonuses of 0.2 and 0.1 then give 231. A negative percentage yields 0.
    /// </summary>
    public override int CalcAttack(int skillIndex, int skillDamagePerc)
    {
        float totalAttack = 0f;
        if (skillDamagePerc >= 0) {
            float weaponAttack = PridaRix.JDGameData.CharStat.WeaponRandomAttack;
            float skillWeaponAttack = weaponAttack * (skillDamagePerc / 100f);
            totalAttack = PridaRix.JDGameData.CharStat.CharAttack + skillWeaponAttack;
            totalAttack *= (1f + AddAttackPer);
            totalAttack *= ( 1f + PridaRix.JDGameData.CharStat.AddAvatarAttackPer);
        } 
        // Adding 0.5 before the int cast rounds the non-negative total to the nearest integer.
        return (int)(totalAttack + 0.5f);
    }

    public override void UseItem(TorchItemDef.ItemData itemData, float elapsedTime)
    {
        // Ids 900901 and 900902 return early, before the current buff ball is touched, so picking
        // them up keeps any active buff.
        switch (itemData.id) {
            case 900901:
            case 900902:
                return;
        }
        
        // Any other id first ends the active buff ball, so only one buff ball is held at a time.
        // An id outside the cases below still clears the current buff and adds nothing.
        if (_curBuffBall != null) {
            removeItemAbnormal();
        }

        switch (itemData.id) {
            case 900903:
                Show_PVPEffect(PVPEffectType.e_PowerUp, true);
                AddItemAbnormal(itemData, elapsedTime);
            break;
            case 900904:
                Show_PVPEffect(PVPEffectType.e_DefenseUp, true);
                AddItemAbnormal(itemData, elapsedTime);
            break;            
            case 900905:
                // The 1.2 move-speed factor is set here and undone by ResetBuffBallMoveSpeedFactor
                // in removeItemAbnormal.
                SetBuffBallMoveSpeedFactor(1.2f);
                Show_PVPEffect(PVPEffectType.e_MoveSpeedUp, true);
                AddItemAbnormal(itemData, elapsedTime);                
            break;
            case 900906:
                Show_PVPEffect(PVPEffectType.e_AcquireUltimateSkill, true);
                EnableUltimateSkillBtnInPVP(true);
                AddItemAbnormal(itemData, elapsedTime);
            break;
        }
    }
    
    #region Skill
    public void RemoveItemAbnormal()
    {
        removeItemAbnormal();
    }
    
    // 궁극기 스킬 사용가능하도록 Enable 시줌.
    void EnableUltimateSkillBtnInPVP(bool enable)
    {
        // Acts on the first equipped group-4 skill only. If none is equipped, the input controller
        // is not changed.
        foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> kvp in _skillList) {
            TorchPCSkillMgr.Skill skill = kvp.Value;
            if (skill._levelData.SkillGroup == 4 && skill._equiped) {
                if (enable) {
                    // A tiny remaining cooldown makes the skill usable almost at once after the
                    // buff is gained.
                    skill._currCoolTime = 0.1f;
                }
                _inputController.SetSkillGroupEnabled(4, enable, 0);
                break;
            }
        }
    }

    /// <summary>
    /// Picks a skill index for automatic play. Returns -1 when nothing fits and 0 to fall back to
    /// index 0. It reuses _availableSkillIndexes, so the list is only valid until the next call.
    /// </summary>
    public int GetAvailableSkillInRange(Transform currTarget, float distToTarget)
    {
        // Stays true, so the branch below asks whether skill index 0 is among the usable skills.
        bool isNormalAttack = true;
        
        _availableSkillIndexes.Clear();
        
        foreach (KeyValuePair<int, TorchPCSkillMgr.Skill> kvp in _skillList) {
            TorchPCSkillMgr.Skill skill = kvp.Value;
            
            if (skill._equiped == false)
                continue;
            
            if (skill._currCoolTime > Mathf.Epsilon)
                continue;
            
            // Mana must exceed the requirement: with 30 mana, a 30-mana skill is skipped.
            if (_currMana - skill._requiredMana < Mathf.Epsilon)
                continue;
            
            bool useIt = false;
            // Buff skills always qualify below 40% HP and otherwise qualify on a coin flip. Damage
            // skills qualify when the target is closer than _skillPurposeArg. Evade skills qualify
            // when a nearby character targeting this one is attacking or cancelable.
            if (skill._skillPurpose == TorchPCSkillMgr.SkillPurpose.e_Buff) {
                // 체력이 40% 미만일 때 스킬이 가능하게 함
                if (_currHP < 0.4f * _MaxHP) {
                    useIt = true;
                } else {
                    // 50 % 확률로 사용
                    useIt = UnityEngine.Random.Range(0,100)<50;
                }
            } else if (skill._skillPurpose == TorchPCSkillMgr.SkillPurpose.e_DamageDeal) {
                // 공격스킬은 항상 적 정보가 있어야 함.
                if (distToTarget < skill._skillPurposeArg) {
                    useIt = true;
                }
            } else if (skill._skillPurpose == TorchPCSkillMgr.SkillPurpose.e_Evade) {
                // Looks 7 units around the character for controllers whose main target is this
                // transform.
                Collider[] hitColliders = Physics.OverlapSphere(transform.position, 7f);
                foreach (Collider col in hitColliders) {
                    TorchCharacterController hitController = col.transform.GetComponent<TorchCharacterController>();
                    if (null != hitController && hitController.GetMainTarget() == transform) {
                        if (hitController.IsAttackState()) {
                            if (UnityEngine.Random.Range(0,100)<50) {
                                // Half the time the evade skill is returned immediately, which
                                // skips the group-4 availability check and the shared list below.
                                return skill._levelData.SkillIndex;
                            }
                            useIt = true;
                            break;
                        } else if (hitController.IsCancelableState()) {
                            useIt = true;
                            break;
                        }
                        
                    }
                }
            }

            if (useIt == false) continue;

            // Group-4 skills are considered only when IsUltimateSkillAvailable allows them. In PVP
            // they win outright, in labyrinth or tower rooms they win half the time, and otherwise
            // they join the random pool.
            if (skill._levelData.SkillGroup == 4)
            {
                if (IsUltimateSkillAvailable())
                {
                    if(JDConfig.Instance.IsPVP())
                    {
                        return skill._levelData.SkillIndex;
                    }
                    else if(JDConfig.Instance.IsLabyrinthOrTowerRoom() && UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f)
                    {
                        return skill._levelData.SkillIndex;
                    }
                    else
                    {
                        _availableSkillIndexes.Add(skill._levelData.SkillIndex);
                    }
                }
            }
            else
            {
                _availableSkillIndexes.Add(skill._levelData.SkillIndex);
            }
        }
        
        if (_availableSkillIndexes.Count > 0) {
            // When index 0 is usable, a random pooled skill is chosen with probability
            // AiComplexity and index 0 is returned otherwise. A mob with aiGrade of at least 2
            // gives 1.0 while it attacks and 0.6 otherwise. Lower grades give 0.55 or 0.2, and a
            // simulated PC target gives 1.0. With no target or another kind of target the chance
            // is 0.
            if (_availableSkillIndexes.Contains(0) == isNormalAttack) {
                float AiComplexity = 0f;
                if (null != currTarget) {
                    TorchMobAIController mobCtl = currTarget.GetComponent<TorchMobAIController>();
                    if (null != mobCtl) {
                        bool atkState = mobCtl.IsAttackState();
                        if ((int)mobCtl.aiGrade >= 2) {
                            AiComplexity = atkState ? 1f : 0.6f;
                        } else {
                            AiComplexity = atkState ? 0.55f : 0.2f;
                        }
                    } else if (null != currTarget.GetComponent<TorchPCSimulatedController>()) {
                        AiComplexity = 1f;
                    }
                }
                // The random pool can itself contain index 0.
                if (UnityEngine.Random.Range(0,1f) < AiComplexity) {
                    // 콤보스킬 사용
                    return _availableSkillIndexes[UnityEngine.Random.Range(0, _availableSkillIndexes.Count)];
                } 
                return 0;
            } else {
                // Without index 0, a pooled skill is returned only against a mob with aiGrade of
                // at least 2 or a simulated PC. Any other case returns -1.
                if (null != currTarget) {
                    TorchMobAIController mobCtl = currTarget.GetComponent<TorchMobAIController>();
                    if (null != mobCtl) {
                        if ((int)mobCtl.aiGrade >= 2) {
                            return _availableSkillIndexes[UnityEngine.Random.Range(0, _availableSkillIndexes.Count)];
                        }
                    } else if (null != currTarget.GetComponent<TorchPCSimulatedController>()) {
                        return _availableSkillIndexes[UnityEngine.Random.Range(0, _availableSkillIndexes.Count)];
                    }
                }
                return -1;
            }
        }
        return -1;
    }
    #endregion
    
    #region Item
    // 사라지는게 아니라 리젠되는 버프볼
    private void removeItemAbnormal()
    {
        // Reverses the effect of the held buff ball, then clears the slot and its timer. Calling
        // it with no buff held does nothing.
        if (_curBuffBall == null)
            return;
        
        switch (_curBuffBall.id) {
            case 900903:
                Show_PVPEffect(PVPEffectType.e_PowerUp, false);
                break;
            case 900904:
                Show_PVPEffect(PVPEffectType.e_DefenseUp, false);
                break;          
            case 900905:
                ResetBuffBallMoveSpeedFactor();
                Show_PVPEffect(PVPEffectType.e_MoveSpeedUp, false);
                break;
            case 900906:
                EnableUltimateSkillBtnInPVP(false);
                Show_PVPEffect(PVPEffectType.e_AcquireUltimateSkill, false);
                break;
        }
        
        _curBuffBall = null;
        _curBuffBallElapsedTime = 0f;
    }
    
    private void AddItemAbnormal(TorchItemDef.ItemData itemData, float elapsedTime)
    {
        // The duration is written onto the stored item data, replacing whatever it carried: 600 s
        // for 900906 and 30 s for every other id. The starting elapsed time comes from the caller,
        // so a ball picked up part-way expires sooner.
        _curBuffBall = itemData;
        _curBuffBallElapsedTime = elapsedTime;
        
        if (itemData.id == 900906) {
            _curBuffBall.duration = 600f; // 10분
        } else {
            _curBuffBall.duration =  30f;  // 30초
        }
    }
    #endregion

    #region CurrBuffBall
    /// <summary>
    /// Only team PVP (PVP but not solo) gates ultimates, and there they need buff ball 900906.
    /// Every other mode returns true.
    /// </summary>
    public bool IsUltimateSkillAvailable()
    {
        if (JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVP_Solo()) {
            if (_curBuffBall != null && _curBuffBall.id == 900906) {
                return true;
            }
            return false;
        }
        
        return true;
    }
        
    /// <summary>
    /// Adds Time.deltaTime on each call, so expiry tracks real time only when called once per
    /// frame. It removes the buff once elapsed time passes the duration, e.g. just after 30 s for a
    /// normal ball.
    /// </summary>
    private void UpdateItemAbnormal()
    {
        if (_curBuffBall == null)
            return;
        
        _curBuffBallElapsedTime += Time.deltaTime;
        
        if (_curBuffBallElapsedTime > _curBuffBall.duration) {
            removeItemAbnormal();
        }
    }
    #endregion
    
    /// <summary>
    /// Uses the avatar weapon effect while the avatar weapon is shown, and the elemental weapon
    /// display otherwise.
    /// </summary>
    public override void ShowWeaponEffect(bool showScaleUpEffect)
    {
        if (IsAvatarWeaponVisible()) {
            DisplayAvatarWeaponEffect(showScaleUpEffect);
        } else {
            DisplayWeaponElemental(_currWeaponElementalOption, showScaleUpEffect);
        }
    }

    public override float GetAttackSpeedRate() {
        return AttackSpeedFactor * PridaRix.JDGameData.CharStat.AttackSpeedRate;
    }

    /// <summary>
    /// Regen = MaxHP × rate × (1 + AddHpRegenPer) × dt. For example, 1000 × 0.01 × 1.5 × 0.1 = 1.5
    /// HP for that step.
    /// </summary>
    public float CalcHpRegen(float timeDelta) {
        return (float)_MaxHP * (float)_hpRegenRate * (1f + PridaRix.JDGameData.CharStat.AddHpRegenPer) * timeDelta;
    }

    public float CalcMpRegen(float timeDelta) {
        float rateFactor = 1.0f;
        // Mana regen is doubled in boss raid and PVP.
        if (JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsPVP()) rateFactor = 2.0f;
        return (float)_MaxMana * (float)_manaRegenRate * rateFactor * (1f + PridaRix.JDGameData.CharStat.AddMPRegenPer) * timeDelta;
    }
    #endregion

    public obritia.Common.Lang LangID
    {
        get { return _info.simpleInfo.langId; }
    }

    public void PlayIdle(string idleName = "nidle")
    {
        // Passing null explicitly restores the normal idle and move animation setup instead of
        // playing a named clip.
        if (idleName == null) {
            SetIdleAndMoveAnimContext();
        } else {
            _idleAnim =  this.GetComponent<Animation>().GetClip(idleName);
            // A zero fade time with StopAll switches to the idle clip at once.
            this.GetComponent<Animation>().CrossFade(idleName, .0f, PlayMode.StopAll);
        }
    }

    public override void RegenHp(uint regenHp, uint resultHp) {
        base.RegenHp(regenHp, resultHp);
        UpdateUI_HP();
    }

    public void GiveUp()
    {
        // Stopping by name before starting keeps a single give-up coroutine running. Unity's
        // string-based stop affects only coroutines started by name, as this one is.
        StopCoroutine("Process_GiveUp");
        StartCoroutine("Process_GiveUp");
    }

    /// <summary>
    /// Replaces any existing legend set effect with one for the first set in _setItemEffects that
    /// has 4 or more equipped pieces. The inventory and field prefabs use different offsets above
    /// the pelvis.
    /// </summary>
    public void ApplyLegendSetItemEffect(bool isInven)
    {
        if (null != _setItemLegendEffect) {
            _setItemLegendEffect.parent = null;
            Destroy(_setItemLegendEffect.gameObject, 0);
            _setItemLegendEffect = null;
        }
        
        // Cached lazily because the pelvis bone is needed to place and parent the effect.
        if (null == _rootMotionComputer) _rootMotionComputer = transform.GetComponent<RootMotionComputer>();

        foreach (TorchGlobalPrefabs.LegendSetItemEffect setItemEffectInfo in TorchGlobalPrefabs.Instance._setItemEffects) {
            if (PridaRix.JDGameData.GetEquipedSetItemCount((uint)setItemEffectInfo._setId, true) >= 4) {
                if (isInven) {
                    _setItemLegendEffect = (Instantiate(setItemEffectInfo._setItemBodyEffectInven, 
                        _rootMotionComputer.pelvis.position + 40 * Vector3.up, transform.rotation) as Transform);
                    _setItemLegendEffect.parent = _rootMotionComputer.pelvis;
                } else {
                    _setItemLegendEffect = (Instantiate(setItemEffectInfo._setItemBodyEffect, _rootMotionComputer.pelvis.position + 0.4f * Vector3.up, transform.rotation) as Transform);
                    _setItemLegendEffect.parent = _rootMotionComputer.pelvis;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Ends the current content as a give-up according to the mode. Crack, daily dungeon, labyrinth
    /// and tower send an end request, and boss raid returns to the boss raid screen.
    /// </summary>
    IEnumerator Process_GiveUp()
    {
        if (JDConfig.Instance.IsCrack()) {
            Network.Instance.SendEndCrackReq(obritia.Game.EndStageReq.EndType.Give);
        } else if (JDConfig.Instance.IsDailyDungeon()) {
            Network.Instance.SendEndDailyDungeonReq(obritia.Game.EndStageReq.EndType.Give);
        } else if (JDConfig.Instance.IsLabyrinth()) {
            Network.Instance.SendEndDailyDungeonReq(obritia.Game.EndStageReq.EndType.Give);
        } else if (JDConfig.Instance.IsTower()) {
            Network.Instance.SendEndDailyDungeonReq(obritia.Game.EndStageReq.EndType.Give);
        } else if (JDConfig.Instance.IsBossRaid()) {
            yield return StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID"));
        } else if (JDConfig.Instance.IsSingleNormal()) {
            // In a single normal stage, a farming-area notice is queued only if the death
            // animation has played on difficulty 1 or lower.
            if (_isDeadAnimPlayed && JDConfig.Instance._stage_difficulty <= 1) {
                SceneManager.Instance.AddPendingNoti(SceneManager.PendingNotiType.PB_NOTI_FARMING_AREA);
            }

            BannerController.EnqueueBannerAt( _uiController._notifyMessageLayer, "Game_Banner_Stage_Fail");

            if (null != _uiController._btnPause) _uiController._btnPause.gameObject.SetActive(false);
            // Pause is hidden and the fail banner is shown for 3 s before the stage is ended as a
            // death and the player is sent to the village.
            yield return new WaitForSeconds(3f);
            yield return StartCoroutine( SceneManager.Instance.Process_EndStage(obritia.Game.EndStageReq.EndType.Die, 0, false, (obritia.Game.EndStageAns ans) =>
            {
                StartCoroutine(SceneManager.Instance.GoToVillageWithContent("UISTACK_STAGE"));
            }));
        }
    }

    #region Damage & Defence
    /// <summary>
    /// Scales damage by (1 + rate), floors it at 0 and rounds half up. For example, 100 at -0.3
    /// gives 70.
    /// </summary>
    int calcAdjustDamage(int damage, float rate, int lvdt) {
        float adjustedDmage = damage * (1 + rate);
        if (adjustedDmage < 0f) {
            adjustedDmage = 0f;
        }
        int result = (int)(adjustedDmage + 0.5f);
        return result;
    }

    /// <summary>
    /// lvdt is the mob level minus the player level. Gaps of 2 or more add 10% per level above 1,
    /// capped at +50% from a gap of 6. For example, a gap of 4 turns 100 into 130, and a gap of 9
    /// into 150. Gaps of 0 or 1 leave damage unchanged. Gaps of -1, -2 and -3 or lower cut it by
    /// 30%, 50% and 70%.
    /// </summary>
    int calcAdjustDamageByMobLevel(int damage, int mobLevel) {
        int lvdt = mobLevel - (int)(PridaRix.JDGameData.Level);
        if (lvdt >= 2) {
            return calcAdjustDamage(damage, 0.1f * (Mathf.Min( lvdt, 6) - 1), lvdt);
        } else if (0 <= lvdt && lvdt <= 1) {
            return damage;
        } else if (lvdt == -1) {
            return calcAdjustDamage(damage, -0.3f, lvdt);
        } else if (lvdt == -2) {
            return calcAdjustDamage(damage, -0.5f, lvdt);
        }
        // (lvdt <= -3)

        return calcAdjustDamage(damage, -0.7f, lvdt);
    }

    /// <summary>
    /// Waits one frame, then every 5 s sends a zero-damage local hit for as long as the room is in
    /// the Started state.
    /// </summary>
    IEnumerator processSendDummyHitReq()
    {
        yield return null;
        while (true) {
            if (Network.Instance._roomContext.state_ == obritia.Game.RoomState.Started) {
                ProcessHit_Local(transform, 0, 0, 0, DamageType.Damage_None, 0, null, false, false, Vector2.zero, 0);
            }
            yield return new WaitForSeconds(5.0f);
        }
    }

    public void SetSendDummyEnabled(bool b)
    {
        // Always stops first, so repeated enabling never stacks senders, and disabling just stops.
        StopCoroutine("processSendDummyHitReq");
        if (b) {
            StartCoroutine("processSendDummyHitReq");
        }
    }
    #endregion


    /// <summary>
    /// Defaults to the selected character's data. Items with status Equip3 are applied before items
    /// with status Equip, so the latter are applied last.
    /// </summary>
    public void EquipAllParts(obritia.Game.JDSaveData_v1.PerCharData charData = null)
    {
        if (null == charData) charData = PridaRix.JDGameData.GetSelectedCharData();

        bool isChanged = false;
        foreach (obritia.Common.ItemInfo item in charData.items ) {
            if (item.status == obritia.Common.ItemStatus.Equip3 ) {
                if (PridaRix.JDGameData.ChangeParts(item, false, this.transform)) isChanged = true;
            }
        }
        foreach (obritia.Common.ItemInfo item in charData.items ) {
            if (item.status == obritia.Common.ItemStatus.Equip ) {
                if (PridaRix.JDGameData.ChangeParts(item, false, this.transform)) isChanged = true;
            }
        }

        // The legend set effect is rebuilt only when at least one part actually changed.
        if (isChanged) {
            ApplyLegendSetItemEffect(InventoryController.IsTopContent());
        }
    }

    public override void SetAvatarVisible(bool visible, bool needScaleUp)
    {
        base.SetAvatarVisible(visible, needScaleUp);
        TorchCharacterCustomizer charCust = GetComponent<TorchCharacterCustomizer>();
        if (visible) {
            EquipAllParts();
        } else {
            // When hiding the avatar, its costume is unloaded before the parts are re-equipped.
            charCust.UnloadAvatarCostume();
            EquipAllParts();
        }

        ShowWeaponEffect(needScaleUp);
    }
    
    public bool IsDealingSkill( TorchPCSkillMgr.Skill skill )
    {
        int skillGroup = skill._levelData.SkillGroup;

        return skillGroup == 3;
    }

    /// <summary>
    /// Returns the skill's DamageRate100 plus the matching stat bonus scaled by 100: evade for
    /// group 2, deal for group 3 and ultimate for group 4. For example, 150 + 0.25 × 100 = 175.
    /// Other groups add nothing, and a null skill gives 0.
    /// </summary>
    int GetDamageRate100(TorchPCSkillMgr.Skill selectedSkill) {
        if (selectedSkill == null) return 0;
        float Dmg100 = 0;
        switch (selectedSkill._levelData.SkillGroup) {
            case 2:
                Dmg100 = PridaRix.JDGameData.CharStat.AddEvadeAttackPer;
                break;
            case 3:
                Dmg100 = PridaRix.JDGameData.CharStat.AddDealAttackPer;
                break;
            case 4:
                Dmg100 = PridaRix.JDGameData.CharStat.AddUltimateAttackPer;
                break;
        }

        return (int)(selectedSkill._levelData.DamageRate100 + Dmg100 * 100f + 0.5f);
    }

    public bool IsInDontDestoryManager()
    {
        // True only when the direct parent is the DonDestoryObjectManager singleton's transform.
        return transform.parent == MonobehaviourSingleton<DonDestoryObjectManager>.Instance.transform;
    }
    
    public void MoveToDirByLength(Vector3 targetDir, float length) {
        move_path_behaviour.moveWithCollisionCheck(targetDir * length, true);
    }
    
    public void MoveToPos(Vector3 destPos, bool applyAutoStop = false) {
        move_path_behaviour.MoveToPos(destPos, applyAutoStop);
    }

    /// <summary>
    /// Moves length units opposite to the current move direction, with collision checks.
    /// </summary>
    public void StepBack(float length) {
        Vector3 temp = move_path_behaviour._targetDirection;
        temp.Normalize();
        move_path_behaviour.moveWithCollisionCheck(temp * -length, true);
    }
    
    #region AutoAIInterface
    bool AutoAiInterface.IsDeadReserved()
    {
        return IsDeadReserved();
    }
    
    TeamID AutoAiInterface.GetTeamID()
    {
        return GetTeamID();
    }
    Transform AutoAiInterface.transform {
        get {
            return base.transform;
        }
    }
    #endregion
    public float rotateSpeed {
        get {
            return _animContext.rotateSpeed;
        }
    }
    public float speedSmoothing {
        get {
            return _animContext.speedSmoothing;
        }
    }
    public float runSpeed {
        get {
            return _animContext.runSpeed;
        }
    }
    // 콤보 중간에도 입력 가능
    public bool isAcceptableMoveInputInCombo {
        get {
            return _isAcceptableMoveInputInCombo && !_isNeedToContinueNextCombo;
        }
    }

    public Vector3 prevPos {
        get {
            return _prevPos;
        }
        set {
            _prevPos = value;
        }
    }
    
    #region IMoveEnableObject

    bool IMoveEnableObject.IsRunningState()
    {
        return IsRunningState();
    }

    bool IMoveEnableObject.IsIdleState()
    {
        return IsIdleState();
    }

    bool IMoveEnableObject.isMoveToIdleTransit()
    {
        return isMoveToIdleTransit();
    }

    bool IMoveEnableObject.IsAttackState()
    {
        return IsAttackState();
    }
    
    uint IMoveEnableObject.GetObjectId()
    {
        return GetObjectId();
    }
    #endregion

    public void SetRunAniAndState(float blendOutTime)
    {
        _charState = eCharState.e_Move_Running;
        // The run clip's speed scales with the current move-speed factor, e.g. 1.0 × 1.2 = 1.2.
        this.GetComponent<Animation>()[_runAnim.name].speed = _animContext.runAnimPlayRate * MoveSpeedFactor_;
        this.GetComponent<Animation>().CrossFade(_runAnim.name, blendOutTime, PlayMode.StopAll);
    }
    
    /// <summary>
    /// Returns true when not attacking or no skill is selected. During a melee combo or projectile
    /// skill, it is true only once the clip enters its last _customTailCutTime seconds. For
    /// example, with a 1.2 s clip and a 0.3 s tail, that starts at 0.9 s. Other attack states, or a
    /// tail time near zero, give false.
    /// </summary>
    public bool IsTailCutMove()
    {
        if (IsAttackState()) {
            if (_selectedSkillIndex != -1) {
                bool ret = false;
                TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
                if (skill != null) {
                    if (_charState ==  eCharState.e_SkillAttack_Melee && _currMeleeComboIndex != -1 && _currMeleeComboIndex < skill._meleeContext._combos.Length) {
                        TorchPCSkillMgr.ComboData combo = skill._meleeContext._combos[_currMeleeComboIndex];
                        if (combo != null && combo._customTailCutTime > Mathf.Epsilon) {
                            ret = (this.GetComponent<Animation>()[combo._anim.name].time >= combo._anim.length - combo._customTailCutTime);
                        }
                    } else if (_charState == eCharState.e_SkillAttack_Projectile) {
                        TorchPCSkillMgr.Skill_Projectile mage = skill._projContext;
                        if (mage != null && mage._customTailCutTime > Mathf.Epsilon) {
                            ret = (this.GetComponent<Animation>()[mage._anim.name].time >= mage._anim.length - mage._customTailCutTime);
                        }
                    }
                }
                return ret;
            }
            return true;
        }
        return true;
    }

    public void MoveToTargetDir(Vector3 targetDir)
    {
        // The direction is flattened onto the ground plane and normalized before use.
        Vector3 prev = move_path_behaviour._targetDirection;
        move_path_behaviour._targetDirection = targetDir;
        move_path_behaviour._targetDirection.y = 0f;
        move_path_behaviour._targetDirection.Normalize();
        if (move_path_behaviour.log_path && prev != move_path_behaviour._targetDirection) {
        }
        float stopDelayTime = 0.1f;
        #region skill
        //스킬사용중이라면, 초기화 시키고(Reset), 이동 시킴.
        if (IsAttackState()) {
                // Same tail-cut test as IsTailCutMove. Movement cancels the attack only when the
                // combo accepts move input or the tail has been reached; otherwise the input is
                // dropped.
                bool isTailCut = false;
                if (_selectedSkillIndex != -1) {
                    TorchPCSkillMgr.Skill skill = _skillList[_selectedSkillIndex];
                    if (skill != null) {
                        if (_charState ==  eCharState.e_SkillAttack_Melee && _currMeleeComboIndex != -1 && _currMeleeComboIndex < skill._meleeContext._combos.Length) {
                            TorchPCSkillMgr.ComboData combo = skill._meleeContext._combos[_currMeleeComboIndex];
                            if (combo != null && combo._customTailCutTime > Mathf.Epsilon) {
                                isTailCut = (this.GetComponent<Animation>()[combo._anim.name].time >= combo._anim.length - combo._customTailCutTime);
                            }
                        } else if (_charState == eCharState.e_SkillAttack_Projectile) {
                            TorchPCSkillMgr.Skill_Projectile mage = skill._projContext;
                            if (mage != null && mage._customTailCutTime > Mathf.Epsilon) {
                                isTailCut = (this.GetComponent<Animation>()[mage._anim.name].time >= mage._anim.length - mage._customTailCutTime);
                            }
                        }
                    }
                }
                if ((isAcceptableMoveInputInCombo || isTailCut)) {
                    ResetAttackState(stopDelayTime);
                } else {
                    return;
                }
        }
        #endregion
        else if (_charState == eCharState.e_Hit_Standing) {
            return;
        }
        float sendInterval = move_path_behaviour._moveSyncInterval;
        
        if(JDConfig.Instance.IsPVP()) {
            sendInterval = move_path_behaviour._moveSyncIntervalPVP;
        }
        
        // The destination is one sync interval of travel ahead, e.g. speed 5 × 0.2 s = 1 unit.
        // When stuck it is the current position.
        move_path_behaviour._moveDestPos = _moveStucked ? transform.position : transform.position + move_path_behaviour._moveSpeed * sendInterval * move_path_behaviour._targetDirection;

        move_path_behaviour.startMove(stopDelayTime);

        // Move requests are sent no more often than the sync interval. The timestamp advances even
        // when server control is off and nothing is sent.
        bool isTimeForSend = (Time.time - _lastMoveSendTime >= sendInterval) ? true : false;
        if (isTimeForSend) {
            if (JDConfig.Instance.IsServerControl()) {
                Network.Instance.SendMoveReq(transform.position, move_path_behaviour._moveDestPos, (float)move_path_behaviour._runSpeed, this.GetObjectId());
            }
            _lastMoveSendTime = Time.time;
        }
    }
    
    
    public bool moveStucked {
        get {
            return _moveStucked;
        }
        set {
            _moveStucked = value;
        }
    }
    public ControllerColliderHit colliderHit {
        get {
            return _colliderHit;
        }
    }

    public void ReCheckAutoTarget()
    {
        // The re-check flag is set only when the server is not in control.
        if (!JDConfig.Instance.IsServerControl()) {
            is_re_check_auto_target = true;
        }
    }
    
    public bool IsLocalPC()
    {
        return true;
    }

    /// <summary>
    /// Target state lives on pcLocalAvatar. Without it, reads return null and writes are dropped.
    /// </summary>
    public Transform _currTarget {
        get {
            if (pcLocalAvatar != null) {
                return pcLocalAvatar._currTarget;
            } else {
               return null;
            }
        }
        set {
            if (pcLocalAvatar != null) {
                pcLocalAvatar._currTarget = value;
            }
        }
    }

    public bool IsOwnedByLocalPC()
    {
        return JDConfig.Instance.IsServerControl();
    }
    
    public void ResetCurrTarget()
    {
        if (pcLocalAvatar != null) {
            pcLocalAvatar.ResetCurrTarget();
        }
    }
    
    public bool IsRingOutState()
    {
        return (_charState == eCharState.e_Dead && _isDeadAnimPlayedRingOut);
    }

    public bool IsMoveStateAndNotHit()
    {
        // True only while running, stuck and not pushed by a hit.
        return _charState == eCharState.e_Move_Running && (_moveStucked && (!_isPushedByHit));
    }

    /// <summary>
    /// Until the gauge fills, it is stored clamped to 1. A value within 0.001 of 1 marks rage as
    /// ready and shows the rage button. After that, calls leave the gauge unchanged while
    /// _isRageModeReady stays true.
    /// </summary>
    public void SetRagegauge(float i_fGauge)
    {
        if (!isRageUpdatable()) {
            return;
        }

        if (!_isRageModeReady) {
            _charStatController.RageGauge = Mathf.Min(i_fGauge, 1.0f);
            if (i_fGauge + 0.001f >= 1.0f) {
                _isRageModeReady = true;
                _uiController._rageModeBtn.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// _isRageMode is true only while the base buff coroutine runs. The rage combo count is zeroed
    /// and the UI refreshed when it ends.
    /// </summary>
    protected override IEnumerator Process_BuffRage(float fDuration)
    {
        _isRageMode = true;

        yield return base.Process_BuffRage(fDuration);

        _rageModeCurrComboCnt = 0;
        UpdateRageComboCount();

        _isRageMode = false;
    }

    /// <summary>
    /// Applies only in solo PVP, setting the cooldown of every skill in the given group.
    /// </summary>
    public void SetSkillCoolTime(uint skillGroup, float cooltime)
    {
        if(JDConfig.Instance.IsPVP_Solo()) {
            foreach(var skillInfo in _skillList) {
                if (skillInfo.Value._levelData != null && skillInfo.Value._levelData.SkillGroup == skillGroup) {
                    skillInfo.Value._currCoolTime = cooltime;
                }
            }
        }
    }
}
