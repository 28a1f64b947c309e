/*
 * Drives the local player character's skills: it builds the skill list from saved character data
 * and the skill tables, copies per-level numbers into each skill's buff and debuff contexts,
 * preloads effects out of sight, keeps the skill and potion buttons in step with mana, cooldowns
 * and PvP ultimate rules, and starts or cancels skill attacks. InitSkillList runs first. It
 * replaces _skillList, applies saved levels through UpdateSkillProperty, shows the buttons for
 * equipped skills, then starts processPreload, which calls PreLoadSkillEffect once level loading
 * has finished. StartSkillAttack checks cooldown, mana and the ultimate rules, stops any running
 * skill coroutine, cleans up through ResetSkillAttackState, and starts the melee or projectile
 * coroutine by name. The methods share _skillList, _selectedSkillIndex, _skillInputIndex and
 * _charState. HP, mana and experience displays are also set up here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;
using obritia.Client;
using obritia.Game;
using SecureTypeForUnity;

public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
    /// <summary>
    /// Builds and queues the stage-start banner for the current level index. Theme and title come
    /// from the stage table record, and Hard and VeryHard sections get a difficulty suffix on the
    /// title. A challenge line is added only when the stage has challenge info and the selected
    /// character has no stage record or has not cleared the challenge.
    /// </summary>
    private void    showStartBanner()
    {
        string      theme_name;
        string      stage_title;
        obritia.Client.TableStageData.Record stage_column = StageTable.Instance.GetStageContextByStageIndex(JDConfig.Instance._levelIndex);
        CampaignManager campaign_manager = CampaignManager.Instance;
        string              challenge = string.Empty;
        TorchStringTable    string_table = TorchStringTable.Instance; 
        
        if (stage_column.chalInfo != null)
        {
            // A null stage record counts as not cleared, so the challenge line is shown in that
            // case.
            StageInfo cur_stage = PridaRix.JDGameData.GetSelCharStage(JDConfig.Instance._stageNo, (uint)Network.Instance._roomContext.sectionType_);
            if (cur_stage == null || !cur_stage.challengeCleared)
                challenge = string.Format("{0}: {1}", string_table.GetString("stage_info_challenge"), campaign_manager.GetChallengeDesc(stage_column, false));
        }

        CampaignManager.GetStageString(stage_column, out theme_name, out stage_title);

        // Sections other than Hard and VeryHard leave the title as GetStageString returned it.
        switch (stage_column.section)
        {
        case (int)obritia.Common.SectionType.Hard:
            stage_title = string.Format("{0} ({1})", stage_title, TorchStringTable.Instance.GetString("stage_difficulty_hard"));
            break;
        case (int)obritia.Common.SectionType.VeryHard:
            stage_title = string.Format("{0} ({1})", stage_title, TorchStringTable.Instance.GetString("stage_difficulty_veryhard"));
            break;
        }

        // The delegate runs when the banner is built and reads the captured theme_name,
        // stage_title and challenge values, so all three must be final before this call.
        BannerController.EnqueueBannerAt(this._uiController._notifyMessageLayer, "Game_Banner_Stage_Start", delegate(BannerController ctrl) {
            ctrl._texts[0].Text = theme_name;
            ctrl._texts[1].Text = stage_title;
            // An empty challenge hides the third text slot, so the banner shows only theme and
            // title.
            if (challenge.Equals(string.Empty))
                ctrl._texts[2].gameObject.SetActive(false);
            else
            {
                SpriteText text = ctrl._texts[2];
                text.gameObject.SetActive(true);
                text.Text = challenge;
            }
        });

    }

    /// <summary>
    /// Coroutine that waits 0.8 s, nearly freezes game time, and spawns the help dialog under the
    /// first UI camera. It waits for the dialog to go away, then shows the stage banner and
    /// restores normal speed.
    /// </summary>
    private IEnumerator     Process_ShowHelp()
    {
        // WaitForSeconds counts scaled time, so this wait runs before the time scale drops. At
        // 0.001 the same 0.8 s wait would take 800 real seconds.
        yield return new WaitForSeconds(0.8f);

        Time.timeScale = 0.001f;
        GameObject              help_prefab = Resources.Load("Dialog_Help") as GameObject;
        GameObject              dialog_obj = UnityEngine.Object.Instantiate(help_prefab) as GameObject;
        dialog_obj.transform.parent = UIManager.instance.uiCameras[0].camera.transform;
        dialog_obj.transform.localRotation = Quaternion.identity;
        // Unity's overloaded == treats a destroyed object as null, so this loop ends one frame
        // after the dialog object is destroyed.
        while (null != dialog_obj)
            yield return null;

        // The banner appears only after the help dialog has closed, and game time is still slowed
        // while it is queued.
        showStartBanner();

        Time.timeScale = 1f;
    }

    /// <summary>
    /// Creates every effect used by equipped skills once, through EffectFactory.PreloadObject. The
    /// _isPreloadSkillComplete flag makes repeat calls return at once, and InitSkillList clears it.
    /// In the village nothing is loaded and the flag stays false. Under server control the
    /// character class is first registered in the room if it is not there yet.
    /// </summary>
    public  void    PreLoadSkillEffect()
    {
        if (_isPreloadSkillComplete)
            return;

        // 마을인 경우 미리 로드를 할 필요가 없다.
        if(JDConfig.Instance.IsVillage())
            return;
    
        if(JDConfig.Instance.IsServerControl())
        {
            if(!Network.Instance.IsAlreadyExistInRoom(_objectType))
                Network.Instance.RegisterCharClassInRoom(_objectType);
        }

        // All preloaded effects are placed 1000 units above the character so they are out of view.
        Vector3     invisible_hide_pos = 1000f * Vector3.up;    // hide effects

        foreach (var item in _skillList)
        {
            int         index = item.Key;
            var         equippedSkill = item.Value;

            // Only equipped skills are preloaded; unequipped skills in the list are skipped.
            if(!equippedSkill._equiped)
                continue;

            // For melee skills, each combo's start effect is loaded, then each hit-detect weapon
            // effect, then each animation-synced effect.
            if (equippedSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
            {
                TorchPCSkillMgr.ComboData[] sequence = equippedSkill._meleeContext._combos;
                foreach (TorchPCSkillMgr.ComboData combo in sequence)
                {
                    EffectFactory.Instance.PreloadObject(combo._attackStartEffect, transform.position + invisible_hide_pos, Quaternion.identity, true);
                    TorchPCSkillMgr.HitDetectContext[]  all_hitdetect = combo._hitDetects;
                    foreach (TorchPCSkillMgr.HitDetectContext hitdetect in all_hitdetect)
                        EffectFactory.Instance.PreloadObject(hitdetect._attackWeaponEffect, transform.position + invisible_hide_pos, Quaternion.identity, true);
                    AnimSyncEffectContext[]    anim_contexts = combo._animEffectContexts;
                    foreach (AnimSyncEffectContext anim_ctx in anim_contexts)
                        EffectFactory.Instance.PreloadObject(anim_ctx._effectPrefab, transform.position + invisible_hide_pos, Quaternion.identity, true);
                }
            }
            else if (equippedSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
            {
                // For projectile skills, the main projectile is loaded first. Then either the
                // combo projectiles or the charging effect is loaded, with combos taking
                // precedence. The start effect and animation-synced effects are loaded last.
                EffectFactory.Instance.PreloadObject(equippedSkill._projContext._prefab_Projectile, transform.position + invisible_hide_pos, Quaternion.identity, true);

                if (equippedSkill._projContext._isProjectileCombo)
                {
                    TorchPCSkillMgr.ProjectileComboData[] sequence = equippedSkill._projContext._projCombos;
                    foreach (TorchPCSkillMgr.ProjectileComboData combo in sequence)
                        EffectFactory.Instance.PreloadObject(combo._prefab_Projectile, transform.position + invisible_hide_pos, Quaternion.identity, true);
                }
                else if (equippedSkill._chargeContext._isChargeSkill)
                {
                    EffectFactory.Instance.PreloadObject(equippedSkill._chargeContext._chargingWeaponEffect, transform.position + invisible_hide_pos, Quaternion.identity, true);
                }

                EffectFactory.Instance.PreloadObject(equippedSkill._projContext._attackStartEffect, transform.position + invisible_hide_pos, Quaternion.identity, true);
                AnimSyncEffectContext[]    anim_contexts = equippedSkill._projContext._animEffectContexts;
                foreach (AnimSyncEffectContext anim_ctx in anim_contexts)
                    EffectFactory.Instance.PreloadObject(anim_ctx._effectPrefab, transform.position + invisible_hide_pos, Quaternion.identity, true);
            }
        }

        // The flag is set only after the whole loop has run.
        _isPreloadSkillComplete = true;
    }

    /// <summary>
    /// Copies one table level row into the skill with the same index in _skillList; an index not in
    /// the list is ignored. The skill is marked learned, its level, cooldown and mana cost are
    /// taken from the row, and its current cooldown is reset to 0. Buff fields go to the melee or
    /// the projectile context. Each debuff's comboIndex and hitDetectIndex must lie within the
    /// target arrays, or the indexing throws.
    /// </summary>
    public void     UpdateSkillProperty(ActiveSkillLevelData levelData)
    {
        int skillIndex = (int)levelData.SkillIndex;
        if (!_skillList.ContainsKey(skillIndex))
            return;

        TorchPCSkillMgr.Skill   skill = _skillList[skillIndex];
        skill._level        = (int)levelData.SkillLevel;
        skill._learned      = true;
        skill._levelData    = levelData;
        skill._coolTime     = levelData.Cooltime;
        skill._requiredMana = levelData.ManaCost;
        // Because this resets the running cooldown, a skill becomes usable again right after its
        // level data is reapplied.
        skill._currCoolTime = 0f;

        if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
        {
            skill._meleeContext._skillBuff._buffType     = levelData.BuffType;
            skill._meleeContext._skillBuff._buffDuration = levelData.BuffDuration;
            skill._meleeContext._skillBuff._buffValue    = levelData.BuffValue;
            skill._meleeContext._skillBuff._buffInterval = levelData.BuffInterval;
            // Each melee debuff is addressed by combo and hit detect. For example, comboIndex 1
            // and hitDetectIndex 0 write into the first hit detect of the second combo.
            foreach (TableSkillData_Active.Debuff debuff in levelData.Debuffs)
            {
                DebuffContext   debuff_ctx   = skill._meleeContext._combos[debuff.comboIndex]._hitDetects[debuff.hitDetectIndex]._applyAttr._debuffContext;
                debuff_ctx._debuffType       = (DebuffType)debuff.debuffType;
                debuff_ctx._debuffDuration   = debuff.debuffDuration;
                debuff_ctx._debuffInterval   = debuff.debuffInterval;
                debuff_ctx._debuffValue      = debuff.debuffValue;
            }
        }
        else
        {
            skill._projContext._skillBuff._buffType     = levelData.BuffType;
            skill._projContext._skillBuff._buffDuration = levelData.BuffDuration;
            skill._projContext._skillBuff._buffValue    = levelData.BuffValue;
            skill._projContext._skillBuff._buffInterval = levelData.BuffInterval;
            if (skill._projContext._projCombos.Length > 0)
            {
                foreach (TableSkillData_Active.Debuff debuff in levelData.Debuffs)
                {
                    DebuffContext   debuff_ctx   = skill._projContext._projCombos[debuff.comboIndex]._applyAttr._debuffContext;
                    debuff_ctx._debuffType       = (DebuffType)debuff.debuffType;
                    debuff_ctx._debuffDuration   = debuff.debuffDuration;
                    debuff_ctx._debuffInterval   = debuff.debuffInterval;
                    debuff_ctx._debuffValue      = debuff.debuffValue;
                }
            }
            else
            {
                // A projectile skill without combos has a single apply context, so only the first
                // debuff row is used and any others are ignored.
                if (levelData.Debuffs.Count > 0)
                {
                    TableSkillData_Active.Debuff    debuff = levelData.Debuffs[0];
                    DebuffContext                   debuff_ctx = skill._projContext._applyAttr._debuffContext;
                    debuff_ctx._debuffType          = (DebuffType)debuff.debuffType;
                    debuff_ctx._debuffDuration      = debuff.debuffDuration;
                    debuff_ctx._debuffInterval      = debuff.debuffInterval;
                    debuff_ctx._debuffValue         = debuff.debuffValue;
                }
            }
        }
    }

    /// <summary>
    /// Returns the skill index chosen for the current attack; -1 means no skill is selected.
    /// </summary>
    public override int     GetCurrAttackSkillIndex()
    {
        return _selectedSkillIndex;
    }
    
    /// <summary>
    /// Rebuilds the skill state from saved character data. It fetches a new skill list for this
    /// object type and resets the preload flag. Each saved active skill found in the list gets its
    /// level, equipped and learned flags, and then its table properties. After that the buttons and
    /// the skill event manager are set up, and effect preloading is started.
    /// </summary>
    public void    InitSkillList()
    {
        _isPreloadSkillComplete = false;
        _skillList = TorchPCSkillMgr.Instance.CloneSkillList(_objectType, false);

        obritia.Game.JDSaveData_v1.PerCharData self_char_data = PridaRix.JDGameData.GetSelectedCharData();
        ActiveSkillLevelData character_rage_info = SkillTable.Instance.GetRageSkillLevelData(_objectType);
        _rageSkillIndex = character_rage_info.SkillIndex;
        
        // In solo PvP, if the saved skills have no entry for the rage skill, a learned entry at
        // the table's level is added to the returned character data's skill list.
        if (JDConfig.Instance.IsPVP_Solo() && !self_char_data.skills.Exists((SkillInfo skillinfo) => { return skillinfo.skillIndex == _rageSkillIndex; }))
        {
            SkillInfo skill = new SkillInfo();
            skill.skillIndex = (uint)_rageSkillIndex;
            skill.skillLevel = (uint)character_rage_info.SkillLevel;
            // The added entry is LEARNED, not EQUIPPED, so the loop below marks it learned but
            // leaves it unequipped.
            skill.status     = SkillStatus.E_LEARNED;
            self_char_data.skills.Add(skill);
        }
           

        foreach (SkillInfo skillInfo in self_char_data.skills)
        {
            // Passive skills and skills missing from this character's list are skipped.
            if (SkillTable.Instance.IsPassiveSkill(skillInfo.skillIndex))
                continue;
            if (!_skillList.ContainsKey((int)skillInfo.skillIndex))
                continue;

            TorchPCSkillMgr.Skill   skill   = _skillList[(int)skillInfo.skillIndex];
            skill._level                    = (int)skillInfo.skillLevel;
            // Only the EQUIPPED status sets _equiped; a merely learned skill stays unequipped.
            skill._equiped                  = (skillInfo.status == SkillStatus.E_EQUIPPED ? true : false);
            skill._learned                  = true;

            ActiveSkillLevelData    levelData = SkillTable.Instance.GetActiveSkillLevelData(GetObjectType(), skillInfo.skillIndex, skillInfo.skillLevel);
            // Without level data the level and flags are still set, but buffs, cooldown and mana
            // cost are left as they were.
            if(levelData == null)
                continue;

            // UpdateSkillProperty sets the current cooldown to 0, so the solo PvP override below
            // has to come after this call.
            UpdateSkillProperty(levelData);
            if (JDConfig.Instance.IsPVP_Solo() && levelData.SkillGroup == (int)GameCommonController.SkillGroup.GROUP_ULTIMATE)
            {
                // In solo PvP an ultimate starts out cooling down for 15.
                skill._currCoolTime = 15;
            }
        }
        

        if (_inputController != null)
        {
            // The controller receives the list and the button callback. The buttons are then
            // hidden and shown again, so only the groups of equipped skills end up visible.
            _inputController.Init(_skillList, OnDelegateSkillBtn);

            HideAllSkillButtons();
            ShowAllSkillButtons();
        }
        TorchPCSkillEventManager.Init(_objectType, false);
        // Started by name; processPreload delays preloading until any level load has finished.
        StartCoroutine("processPreload");
    }
    
    private IEnumerator     processPreload()
    {
        // Waits one frame at a time while a level is loading, so preloaded effects are created
        // only after the load is done.
        while (Application.isLoadingLevel)
            yield return null;
        PreLoadSkillEffect();
    }
    
    /// <summary>
    /// Deactivates the skill input controller and hides every skill button; does nothing in the
    /// village.
    /// </summary>
    public void    HideAllSkillButtons()
    {
        // 마을인 경우 스킬 버튼을 보이지 않게 한다.
        if(JDConfig.Instance.IsVillage())
            return;

        _inputController.gameObject.SetActive(false);
        _inputController.HideAllSkillButtons();
    }
    
    public  void    HideAllPotionButtons()
    {
        // Each potion button is checked for null separately, so one can be missing without
        // affecting the other.
        if (null != _uiHPPotion)
            _uiHPPotion.gameObject.SetActive(false);
        if (null != _uiMPPotion)
            _uiMPPotion.gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes the skill's button group visible and sets whether it is enabled. In team PvP (PvP but
    /// not solo) an ultimate is disabled unless one of two cases holds. A juggernaut in juggernaut
    /// mode keeps it enabled until the ultimate has been used. Anyone else needs a current buff
    /// ball with id 900906, and then equiped decides. All other cases are enabled. The skill must
    /// already have level data.
    /// </summary>
    private      void    ShowSkillButtons(TorchPCSkillMgr.Skill skill, bool equiped)
    {
        // 마을에서는 스킬 버튼을 활성화 하지 않는다.
        if(JDConfig.Instance.IsVillage())
            return;

        int     skillGroup = skill._levelData.SkillGroup;
        bool    isEnable = true;
        if (skillGroup == (int)GameCommonController.SkillGroup.GROUP_ULTIMATE &&
            JDConfig.Instance.IsPVP() &&
           !JDConfig.Instance.IsPVP_Solo())
        {
            if (JDConfig.Instance.IsPVP_JuggernautMode() && IsJuggernautState())
            {
                // A juggernaut may use the ultimate once: the button shows as enabled only until
                // the flag is set.
                isEnable = !_isJuggernautUsedUltimateSkill;
            }
            else
            {
                // With no buff ball, or one with a different id, the ultimate stays disabled
                // whatever equiped says.
                isEnable = (null == _curBuffBall ? false : (_curBuffBall.id == 900906 ? equiped : false));
            }
        }
        else
        {
            isEnable = true;
        }

        _inputController.SetSkillGroupVisible(skillGroup, true);
        _inputController.SetSkillGroupEnabled(skillGroup, isEnable);
    }

    /// <summary>
    /// Refreshes one button's enabled state and cooldown display. Escape-group skills and
    /// unequipped skills are left unchanged. In team PvP the ultimate follows the juggernaut and
    /// buff-ball rules; here juggernaut state is checked without checking juggernaut mode, and the
    /// cooldown display stays 0. Every other skill needs isEnable and enough mana, and shows its
    /// current cooldown.
    /// </summary>
    private     void    EnableSkillButtons(TorchPCSkillMgr.Skill skill, bool isEnable)
    {
        // 마을에서는 스킬 버튼을 활성화 하지 않는다.
        if(JDConfig.Instance.IsVillage())
            return;

        int     skillGroup = skill._levelData.SkillGroup;

        if (skillGroup == (int)GameCommonController.SkillGroup.GROUP_ESCAPE) // TLP-78 : 블록 스킬일 경우 버튼 잠금이 없어서 게임에서 보일 필욘 없음.
            return;

        if(!skill._equiped)
            return;

        float   curr_cooltime = 0f;
        bool    enable_skillbtn = true;
        if (skillGroup == (int)GameCommonController.SkillGroup.GROUP_ULTIMATE &&
            JDConfig.Instance.IsPVP() &&
           !JDConfig.Instance.IsPVP_Solo() )
        {
            if (IsJuggernautState())
            {
                enable_skillbtn = !_isJuggernautUsedUltimateSkill;
            }
            else
            {
                enable_skillbtn = (null == _curBuffBall ? false : (_curBuffBall.id == 900906 ? isEnable : false));
            }
        }
        else
        {
            // Mana is compared after truncating both values to uint. A cost of 10.0 with 9.7 mana
            // gives 10 <= 9, so the button is disabled. With 10.4 mana it gives 10 <= 10, so the
            // button is enabled.
            enable_skillbtn = (isEnable && (uint)(float)skill._requiredMana <= (uint)(float)_currMana);
            curr_cooltime = skill._currCoolTime;
        }

        _inputController.SetSkillGroupEnabled(skillGroup, enable_skillbtn, curr_cooltime);
    }

    /// <summary>
    /// Auto-learns skills when the player reaches their level. Missing level data is looked up
    /// first, and a skill with no table row is skipped. A skill qualifies only when it is
    /// unlearned, at level 1, has AutoLearn set, and its PCLevelCap equals the player's level
    /// exactly. A player who is already above that level does not qualify.
    /// </summary>
    private     void    checkSkillUnlock()
    {
        foreach (var item in _skillList)
        {
            int         index = item.Key;
            var         skill = item.Value;
            ActiveSkillLevelData    levelData = skill._levelData;
            if (levelData == null)
            {
                levelData = SkillTable.Instance.GetActiveSkillLevelData(GetObjectType(), (uint)index, (uint)skill._level);
                if (levelData == null)
                    continue;
                skill._levelData = levelData;
            }

            if (!skill._learned && skill._level == 1 && levelData.PCLevelCap == PridaRix.JDGameData.Level && levelData.AutoLearn)
            {
                TorchStringTable    stringTable = TorchStringTable.Instance;
                // The notice name is the localized skill name followed by the level suffix
                // formatted with 1.
                string              skillName = stringTable.GetString(levelData.SkillName + "_name") + string.Format(stringTable.GetString("level_f"), 1);
                // Auto learn
                if (!_inputController.IsSkillGroupVisible(levelData.SkillGroup))
                {
                    skill._equiped = true;
                    _inputController.UpdateSkill(skill);
                    ShowSkillButtons(skill, true);
                }
                else
                    _inputController.UpdateSkill(skill);

                skill._learned = true;
                // This also resets the new skill's cooldown to 0 and copies its buff and debuff
                // values.
                UpdateSkillProperty(levelData);

                // The equipped flag is saved along with the index, so the auto-equip decision
                // above is kept.
                PridaRix.JDGameData.SaveAutoLearnedSkill((uint)index, skill._equiped);
                _uiController.ShowNotice(string.Format(stringTable.GetString("new_skill_unlocked_a"), skillName), 3.0f);
            }
        }
    }

    private     void    ShowAllSkillButtons()
    {
        // The controller object is activated before the per-skill loop, and ShowSkillButtons still
        // returns early in the village.
        _inputController.gameObject.SetActive(true);
        foreach (var item in _skillList)
        {
            int         index = item.Key;
            var         skill = item.Value;
            if (skill._levelData == null)
            {
                skill._levelData = SkillTable.Instance.GetActiveSkillLevelData(GetObjectType(), (uint)index, (uint)skill._level);
                // A skill without level data is skipped; the rest of the list is still shown.
                if (skill._levelData == null) continue;
            }

            // Only equipped skills with level data get a visible button.
            if (skill._equiped)
                ShowSkillButtons(skill, true);
        }
    }

    /// <summary>
    /// Recomputes the player level from experience, sets the experience gauge and the level, and
    /// sets the name when the stat controller has a name label. In PvP it labels the enemy panel
    /// with the level and name of the first room player whose object id differs from the local one.
    /// </summary>
    private     void    initExpLevelStatus()
    {
        if (null != _charStatController)
        {
            PridaRix.JDGameData.Level = PridaRix.JDLevelUpTable.GetLevel(PridaRix.JDGameData.Exp);
            uint        min_exp = 0, max_exp = 0;
            PridaRix.JDLevelUpTable.GetExp(PridaRix.JDGameData.Level, ref min_exp, ref max_exp);
            // The gauge is the fraction of the way through the current level. For example, min
            // 100, max 300 and experience 150 give (150-100)/(300-100) = 0.25.
            _charStatController.ExpGauge = (float)(PridaRix.JDGameData.Exp - min_exp) / (float)(max_exp - min_exp);
            
            _charStatController.Level = PridaRix.JDGameData.Level.ToString();
            if (_charStatController.CharName != null)
            {
                _charStatController.Name = PridaRix.JDGameData.Name.ToString();
            }

            if (_pvpEnemyStatController != null &&
                _pvpEnemyStatController.CharName != null)
            {
                Network.RoomContext roomContext = Network.Instance._roomContext;
                uint                local_obj_id = ObjectManager.Instance.GetLocalPCObjectId();

                // Only the first non-local player is shown; the loop stops at the first match.
                foreach (Network.PlayerContext context in roomContext.players_)
                {
                    if (context.player.instanceInfo.objectId != local_obj_id)
                    {
                        _pvpEnemyStatController.Level    = context.player.simpleInfo.level.ToString();
                        _pvpEnemyStatController.Name     = context.player.simpleInfo.name;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets max mana and max HP, fills both to the maximum, and refreshes both bars. In PvP the
    /// maximum HP is the server instance's current HP; otherwise it comes from the character stats.
    /// </summary>
    private     void    InitHpMpByLevel()
    {
        _MaxMana = (float)PridaRix.JDGameData.CharStat.MaxMP;
        if (JDConfig.Instance.IsPVP())
            _MaxHP = (float)_info.instanceInfo.curHp;
        else
            _MaxHP = (float)PridaRix.JDGameData.CharStat.MaxHP;
        _currHP = _MaxHP;
        _currMana = _MaxMana;

        // The hurt threshold is 30% of max HP, rounded. Max HP 1000 gives 300.5, truncated to 300;
        // max HP 15 gives 4.5 + 0.5 = 5.
        _hurtThresholdHP = (int)(0.3f * _MaxHP + 0.5f);

        UpdateUI_HP();
        UpdateUI_Mana();
    }
    
    /// <summary>
    /// Same HP setup as InitHpMpByLevel, but mana is left unchanged.
    /// </summary>
    public  void    InitHp()
    {
        if (JDConfig.Instance.IsPVP())
            _MaxHP = (float)_info.instanceInfo.curHp;
        else
            _MaxHP = (float)PridaRix.JDGameData.CharStat.MaxHP;
        _currHP = _MaxHP;
        
        _hurtThresholdHP = (int)(0.3f * _MaxHP + 0.5f);
        
        UpdateUI_HP();
    }
    
    public  void    OnNotifyAllKill(Transform targetObj, bool useNotify)
    {
        // Joystick and skill-button state are reset only when useNotify is true.
        if (useNotify)
        {
            ResetJoystickState();
            ResetSkillBtnState();
        }
    }

    /// <summary>
    /// Drops references to a character that is being destroyed: the main target and any melee
    /// victim slot that points to it.
    /// </summary>
    public override void    OnDestoryChar(Transform deadChar)
    {
        base.OnDestoryChar(deadChar);

        if (deadChar == _mainTarget) 
        {
            _mainTarget = null;
        }
        
        for (int i = 0; i < MAX_TARGET_COUNT; ++i)
        {
            if (null != _currMeleeVictims[i] && _currMeleeVictims[i] == deadChar)
            {
                _currMeleeVictims[i] = null;
            }
        }
    }
    
    public  void    ShowDestPosIndicator(bool bShow)
    {
    }

    /// <summary>
    /// True only while in an attack state with a selected melee skill whose context is marked as a
    /// counter attack.
    /// </summary>
    public  bool    IsCounterAttacking()
    {
        if (IsAttackState() && _selectedSkillIndex != -1)
        {
            TorchPCSkillMgr.Skill   skill = _skillList[_selectedSkillIndex];
            if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
            {
                return skill._meleeContext._isCounterAttack;
            }
        }

        return false;
    }

    /// <summary>
    /// Ends the skill at _selectedSkillIndex, which must be a key in _skillList. Cleanup that
    /// always runs resets flags and materials. A forced cancel also clears animation weights, combo
    /// indices, root motion, pooled effects and frozen time. If the character was attacking, it
    /// goes back to idle, and under server control a skill-end request is sent.
    /// </summary>
    private     void    ResetSkillAttackState(bool bForceCancel)
    {
        TorchPCSkillMgr.Skill   skill = _skillList[_selectedSkillIndex];

        is_last_combo = false;

        if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
        {
            // A pending pre-counter effect is destroyed only while a counter skill is still at
            // combo 0.
            if (skill._meleeContext._isCounterAttack && _currMeleeComboIndex == 0 && null != skill._meleeContext._counterAttackCtx._preCounterAttackEffect)
                GameObject.Destroy(skill._meleeContext._counterAttackCtx._preCounterAttackEffect.gameObject, 0f);
            
            if (bForceCancel)
            {
                TorchPCSkillMgr.ComboData[] sequence = skill._meleeContext._combos;
                foreach (TorchPCSkillMgr.ComboData combo in sequence)
                {
                    GetComponent<Animation>()[combo._anim.name].weight = 0f;
                    GetComponent<Animation>()[combo._anim.name].layer = 0;
                }
                // Both combo indices go back to -1, meaning no combo is in progress.
                _currMeleeComboInputIndex = _currMeleeComboIndex = -1;
                _isEasingOutRootMotion = false;
                _applyRootMotion = false;
                
                for (int i = 0; i < MAX_TARGET_COUNT; ++i)
                {
                    _currMeleeVictims[i] = null;
                }

                // A cancel during a frame freeze restores normal time, which the freeze would
                // otherwise leave slowed.
                if (_isFrameFreezing)
                {
                    Time.timeScale = 1f;
                    _isFrameFreezing = false;
                }
                if (_isCustomMaterialApplied)
                {
                    SetMaterial(null, PART_MATERIAL_TYPE.ALL);
                    _isCustomMaterialApplied = false;
                }

                DestroySkillEffect();
            }

            _isAcceptableMoveInputInCombo = false;
            _isCounterAttackSucceeded = false;
        }
        else if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
        {
            ShowChargeGaugeButton(0f);
            _isProjectileAttackEnd = false;
            
            if (bForceCancel)
            {
                GetComponent<Animation>()[skill._projContext._anim.name].weight = 0f;
                GetComponent<Animation>()[skill._projContext._anim.name].layer = 0;
                _currProjectileComboInputIndex = _currProjectileComboIndex = -1;
                _isEasingOutRootMotion = false;
                _applyRootMotion = false;

                // Cancelling a charge skill mid-charge still starts its full cooldown, reduced for
                // dealing skills. A cooldown of 8 with DecDealAttackCooltime 2 leaves 6.
                if (skill._chargeContext._isChargeSkill && _currChargeSkillType == TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
                {
                    skill._currCoolTime = skill._coolTime;
                    if (IsDealingSkill(skill))
                        skill._currCoolTime -= PridaRix.JDGameData.CharStat.DecDealAttackCooltime;
                }
                _currChargeSkillType = TorchPCSkillMgr.ChargeSkillType.e_None;
                _camController.StopCamMode_Oscillation(0f, 0.1f);
                _uiController.ResetChargeGauge();
                
                if (null != skill._chargeContext._inst_chargingWeaponEffect1)
                    EffectFactory.Instance.ReturnObject(skill._chargeContext._inst_chargingWeaponEffect1);
                if (null != skill._chargeContext._inst_chargingWeaponEffect2)
                    EffectFactory.Instance.ReturnObject(skill._chargeContext._inst_chargingWeaponEffect2);
                ShowWeapons(true);
            }

            if (_isCustomMaterialApplied)
            {
                SetMaterial(null, PART_MATERIAL_TYPE.ALL);
                _isCustomMaterialApplied = false;
            }
            _isAcceptableMoveInputInCombo = false;
            // When the skill asks for it, live projectiles are returned to the pool; the truth
            // check skips destroyed transforms.
            if (skill._projContext._destroyProjectileWhenReset)
            {
                foreach (Transform curr in _currProjectiles)
                {
                    if (curr)
                        EffectFactory.Instance.ReturnObject(curr.gameObject);
                }
            }
        }
        
        ShowWeaponElementalEffect(true);
        // State is set to idle and the server is told only when the character was in an attack
        // state, so a second call sends no further request.
        if (IsAttackState())
        {
            ResetBodyColor(false, true);
            _charState = eCharState.e_Idle;
            if (bForceCancel)
            {
                GetComponent<Animation>().CrossFade(_idleAnim.name, 0f, PlayMode.StopAll);
            }
            
            if (JDConfig.Instance.IsServerControl())
            {
                Network.Instance.SendSkillEndReq(this, _selectedSkillIndex);
            }
        }
    }
    
    /// <summary>
    /// Crossfades to idle unless a hit reaction is playing, which keeps the hit animation from
    /// being cut off. Move animation weights can be zeroed first.
    /// </summary>
    private void    SmoothTransitToIdle(float fadeInTime, bool bZeroOutMoveWeights)
    {
        if (bZeroOutMoveWeights)
            ZeroOutMoveAnimWeights();
        
        if (!_isHitReacting)
        {
            GetComponent<Animation>().CrossFade(_idleAnim.name, fadeInTime, PlayMode.StopAll);
        }
    }
    
    /// <summary>
    /// Returns the index of the first equipped skill in the given group, or -1 when none is
    /// equipped. Each equipped skill needs level data.
    /// </summary>
    private int GetSkillIndex(int skillGroup)
    {
        foreach(var item in _skillList)
        {
            TorchPCSkillMgr.Skill   equippedSkill = item.Value;
            if (equippedSkill._equiped && equippedSkill._levelData.SkillGroup == skillGroup)
                return equippedSkill._levelData.SkillIndex;
        }

        return -1;
    }

    /// <summary>
    /// Starts a skill from the pressed button, or from manualSkillIndex when it is not -1. The
    /// checks run in order: dead, no input, no equipped skill, cooldown, mana, then the team PvP
    /// ultimate rules. Every rejection after the skill is chosen shows a notice and returns false.
    /// On success any running skill is stopped and the matching coroutine is started. The method
    /// returns true even when the category matches neither coroutine.
    /// </summary>
    public bool StartSkillAttack(int manualSkillIndex = -1)
    {
        if (_charState == eCharState.e_Dead)
            return false;

        if (manualSkillIndex == -1 && _skillInputIndex == -1)
            return false;
            
        // Button input index i maps to skill group i + 1. For example, input 0 looks up the
        // equipped skill of group 1.
        int selSkillIndex = manualSkillIndex == -1 ? GetSkillIndex(_skillInputIndex + 1) : manualSkillIndex;
        if (selSkillIndex == -1)
            return false;

        if (JDConfig.Instance.IsSingleNormal() || JDConfig.Instance.IsPVP_Solo())
        {
            // In rage mode, index 0 is swapped for 100, which must be a key in _skillList or the
            // lookup below throws.
            if (_isRageMode && selSkillIndex == 0)
                selSkillIndex = 100;
        }

        TorchPCSkillMgr.Skill   selSkill = _skillList[selSkillIndex];
        // A remaining cooldown above 0.01 counts as not ready, so tiny leftovers do not block the
        // skill.
        if (selSkill._currCoolTime > 0.01f)
        {
            _uiController.ShowNotice(TorchStringTable.Instance.GetString("skill_not_ready"), 2f, true);
            return false;
        }

        if (_currMana < selSkill._requiredMana)
        {
            _uiController.ShowNotice(TorchStringTable.Instance.GetString("not_enough_mana"), 2f, true);
            return false;
        }

        if (!JDConfig.Instance.IsPVP_Solo() &&
            JDConfig.Instance.IsPVP() &&
            selSkill._levelData.SkillGroup == (int)GameCommonController.SkillGroup.GROUP_ULTIMATE)
        {
            if (IsJuggernautState())
            {
                // A juggernaut's single ultimate is marked as used here, before the attack
                // coroutine starts.
                if (!_isJuggernautUsedUltimateSkill)
                    _isJuggernautUsedUltimateSkill = true;
                else
                {
                    _uiController.ShowNotice(TorchStringTable.Instance.GetString("juggernaut_ultimateskill_usage"), 2f, true);
                    return false;
                }
            }
            else
            {
                if (_curBuffBall != null && _curBuffBall.id == 900906)
                    removeItemAbnormal();
                else
                {
                    _uiController.ShowNotice(TorchStringTable.Instance.GetString("need_coolball"), 2f, true);
                    return false;
                }
            }
        }

        AnimateSkillBtn(true); // 눌린 모양으로 바꿔준다.
        StopHitReaction();

        // 스킬 사용 도중에 다른 스킬로 바꾸는 경우에 대한 처리.
        if (IsAttackState())
        {
            if (_charState == eCharState.e_SkillAttack_Melee)
            {
                // Unity's StopCoroutine with a string stops only coroutines that were started by
                // name, which is why both attacks are started with strings below.
                StopCoroutine("ProcessSkillAttack_Melee");
            }
            else if (_charState == eCharState.e_SkillAttack_Projectile)
            {
                StopCoroutine("ProcessSkillAttack_Projectile");
            }

            // While a charge is in progress the reset is not done here.
            if (_currChargeSkillType != TorchPCSkillMgr.ChargeSkillType.e_Charge_Ing)
                ResetSkillAttackState(true);
        }

        if (selSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
        {
            StartCoroutine("ProcessSkillAttack_Melee", selSkillIndex);
        }
        else if (selSkill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile)
        {
            StartCoroutine("ProcessSkillAttack_Projectile", selSkillIndex);
        }

        return true;
    }
    
    /// <summary>
    /// Plays or stops the touch animation on the pressed button, using the same input-to-group
    /// mapping (index + 1) as StartSkillAttack. It does nothing without an input index or a
    /// controller.
    /// </summary>
    private void AnimateSkillBtn(bool isClick)
    {
        if (_skillInputIndex == -1)
           return;

        if (_inputController == null)
            return;
        
        if (isClick)
        {
            _inputController.StartTouchAnimation(_skillInputIndex + 1);
        }
        else
        {
            _inputController.StopTouchAnimation(_skillInputIndex + 1);
        }
    }
    
    public void ResetSkillBtnState()
    {
        // This must run before _skillInputIndex is cleared, because AnimateSkillBtn returns at
        // once when the index is -1.
        AnimateSkillBtn(false); // 버튼을 손에서 떼면서 원상태로 복귀.
        _skillInputIndex = -1;
        _isNeedToContinueNextCombo = false;
        _isNeedToContinueCharge = false;
        _isCounterBlockCanceled = false;
        _prevInputEvt = POINTER_INFO.INPUT_EVENT.RELEASE_OFF;
    }
}
