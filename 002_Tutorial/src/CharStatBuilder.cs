/*
 * Computes a character's combat and utility stats on the client from its class base stat, level, a
 * filtered item list, set-item options and passive skills. Callers supply inputs through SetChar,
 * SetItems or AddItem/RemoveItem, SetSetItemInfos and SetSkills, then call Recalculate.
 * Recalculate resets the stat fields to their defaults, sums flat and per-mille bonuses through
 * ApplyOption, and only at its end multiplies weapon attack, armor, HP and MP by their accumulated
 * percentages. The read-only properties combine those fields into figures such as damage per
 * second, damage reduction and resist fractions, and the avatar properties split out the share
 * that avatar and enchant bonuses add. SetCalculatedStats can afterwards overwrite part of the
 * result with values from a CalculatedPcStats object.
 */
using obritia.Client;
using obritia.Common;
using PridaRix;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the inputs (base stat, level, item, set, skill and rune lists) and the stat fields they
/// produce. Nothing is recomputed automatically, so after any input change Recalculate must run
/// before the properties reflect it.
/// </summary>
public class CharStatBuilder
{
    /// <summary>
    /// Per-class growth data from JDLevelUpTable. It is null until SetChar runs and again after
    /// Clear; while it is null, Recalculate zeroes the level-based stats.
    /// </summary>
    TorchRaceContext.BaseStat _baseStat;
    uint _pcLevel;
    /// <summary>
    /// Only items that SetItems accepted or AddItem appended. Recalculate reads every entry here,
    /// whether or not it is equipped.
    /// </summary>
    List<ItemInfo> _items;
    List<SetItemInfo> _setItemInfos;
    List<SkillInfo> _skills;
    List<RuneInfo> _runes;
    /// <summary>
    /// Starts at 1, but SetItems overwrites it and its default argument is 0. A value of 0 makes
    /// GetRuneInfo return null, so no unequipped runes are kept.
    /// </summary>
    uint _runeSetNo = 1;

    #region StatFields
    /// <summary>
    /// Crit chance as a fraction. Combined with _critDmg as 1 - c + c * d, it gives the expected
    /// damage multiplier used by DamagePerSecond.
    /// </summary>
    SecureTypeForUnity.SecureFloat _critPer = 0.0f;
    SecureTypeForUnity.SecureFloat _critDmg = 0.0f;
    /// <summary>
    /// Weapon attack range. During Recalculate it holds the raw item values plus flat options, and
    /// it is multiplied by 1 + _addWeaponAttackPer only at the end.
    /// </summary>
    SecureTypeForUnity.SecureFloat _weaponMinAttack = 0.0f;
    SecureTypeForUnity.SecureFloat _weaponMaxAttack = 0.0f;
    SecureTypeForUnity.SecureFloat _charAttack = 0.0f;
    SecureTypeForUnity.SecureFloat _charArmor = 0.0f;
    /// <summary>
    /// Starts from _charArmor in Recalculate, gains cloth and flat armor options, then is scaled by
    /// 1 + _addArmorPer. TotalArmor applies the enchant, _armorFactor and avatar factors when it is
    /// read.
    /// </summary>
    SecureTypeForUnity.SecureFloat _totalArmor = 0.0f;
    /// <summary>
    /// Level-dependent divisors from JDLevelUpTable, used by DamageReduction and the resist
    /// fractions.
    /// </summary>
    SecureTypeForUnity.SecureFloat _baseArmor = 0.0f;
    SecureTypeForUnity.SecureFloat _baseResist = 0.0f;
    SecureTypeForUnity.SecureFloat _armorFactor = 1.0f; // 0~1
    /// <summary>
    /// The final value includes enchant HP and both percentage boosts, rounded to the nearest
    /// integer in Recalculate.
    /// </summary>
    SecureTypeForUnity.SecureUInt _maxHp = 0;
    SecureTypeForUnity.SecureUInt _maxMp = 0;
    SecureTypeForUnity.SecureFloat _addMpRegenPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addHpRegenPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addXpPer = 0.0f;
    SecureTypeForUnity.SecureFloat _dropGoldQuantityPer = 0.0f;
    SecureTypeForUnity.SecureFloat _dropMagicItemPer = 0.0f;
    /// <summary>
    /// Per-element resists are kept separate from _allResist; the public resist properties add the
    /// two together when read.
    /// </summary>
    SecureTypeForUnity.SecureInt _fireResist = 0;
    SecureTypeForUnity.SecureInt _poisonResist = 0;
    SecureTypeForUnity.SecureInt _iceResist = 0;
    SecureTypeForUnity.SecureInt _lightResist = 0;
    SecureTypeForUnity.SecureInt _allResist = 0;
    SecureTypeForUnity.SecureFloat _attackSpeedRate = 0.0f;
    SecureTypeForUnity.SecureFloat _moveSpeedRate = 0.0f;
    SecureTypeForUnity.SecureFloat _addHpPotionPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addMpPotionPer = 0.0f;
    SecureTypeForUnity.SecureFloat _rageAddDuration = 0.0f;
    SecureTypeForUnity.SecureFloat _pvpAttackRate = 0.0f;
    SecureTypeForUnity.SecureFloat _pvpArmorPer = 0.0f;
    SecureTypeForUnity.SecureFloat _piercingRate = 0.0f;
    SecureTypeForUnity.SecureFloat _elemPiercingRate = 0.0f;
    SecureTypeForUnity.SecureFloat _decAbnormalRate = 0.0f;


    /// <summary>
    /// These hold per-mille option values divided by 1000, so an option value of 50 adds 0.05.
    /// </summary>
    SecureTypeForUnity.SecureFloat _addFireAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addPoisonAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addIceAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addLightAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addAllSkillAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addWeaponAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addArmorPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addHpPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addMpPer = 0.0f;
    /// <summary>
    /// Set from AvatarCostumeTable in Recalculate, not from item options.
    /// </summary>
    SecureTypeForUnity.SecureFloat _addAvatarAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addAvatarArmorPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addAvatarHpPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addEvadeAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addDealingAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addUltimateAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _decDealingAttackCooltimeSec = 0.0f;
    SecureTypeForUnity.SecureFloat _addBossRaidAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addBossRaidArmorPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addDungeonAttackPer = 0.0f;
    SecureTypeForUnity.SecureFloat _addDungeonArmorPer = 0.0f;

    SecureTypeForUnity.SecureFloat _decMatchModeResurrectTimeSec = 0.0f;
    /// <summary>
    /// Flat values taken from the stack counts of specific items in Recalculate.
    /// </summary>
    SecureTypeForUnity.SecureFloat _addAvatarEnchantATK = 0.0f;
    SecureTypeForUnity.SecureFloat _addAvatarEnchantDEF = 0.0f;
    SecureTypeForUnity.SecureFloat _addAvatarEnchantHP = 0.0f;
    SecureTypeForUnity.SecureFloat _addCritResist = 0.0f;
    SecureTypeForUnity.SecureFloat _addEvadePer = 0.0f;
    SecureTypeForUnity.SecureFloat _addPVPDamagePerHPRecovery = 0.0f;
    #endregion

    public float CritPer { get {return _critPer;}}   
    public float CharAttack {get {return _charAttack;}}
    /// <summary>
    /// Each read draws a new value. UnityEngine.Random.Range with float arguments can return either
    /// end of the range.
    /// </summary>
    public float WeaponRandomAttack { get { return UnityEngine.Random.Range((float)_weaponMinAttack, (float)_weaponMaxAttack); } }
	public float WeaponMinAttack { get { return _weaponMinAttack; } }	
    public float WeaponMaxAttack { get { return _weaponMaxAttack; } }
    /// <summary>
    /// Level attack plus the weapon midpoint. For example, attack 10 with a 20–30 weapon gives 10 +
    /// 25 = 35.
    /// </summary>
    private float TotalAverageAttack { get { return (float)_charAttack + (WeaponMinAttack + WeaponMaxAttack) / 2; } }
    public float CharArmor {get {return _charArmor;}}
    /// <summary>
    /// Enchant DEF is added before the factors, so it is scaled by _armorFactor and the avatar
    /// bonus as well. For example, (100 + 10) * 1.0 * 1.2 = 132.
    /// </summary>
    public float TotalArmor {get {return ((float)_totalArmor + (float)_addAvatarEnchantDEF) * (float)_armorFactor * (1.0f + (float)_addAvatarArmorPer);}}
    public float BaseArmor { get { return _baseArmor; } }
    public float BaseResist { get { return _baseResist; } }
    
    /// <summary>
    /// Recalculate resets this to 1.0, so a value set beforehand is lost; set it after
    /// recalculating.
    /// </summary>
    public float ArmorFactor
    {
        get
        {
            return _armorFactor;
        }
        set
        {
            _armorFactor = value;
        }
    }


    public float CritDmgPer { get {return _critDmg;}}
    public float MaxHP {get {return _maxHp;}}
    public float MaxMP {get {return _maxMp;}}
    public float AddMPRegenPer { get {return _addMpRegenPer;}}
    public float AddHpRegenPer { get {return _addHpRegenPer;}}

    /// <summary>
    /// Recalculate resets this to 0, so the setter only lasts until the next recalculation.
    /// </summary>
    public float AddXPPer
    {
        get
        {
            return _addXpPer;
        }

        set
        {
            _addXpPer = value;
        }
    }
    public float DropGoldQuantityPer { get {return _dropGoldQuantityPer;}}
    public float DropMagicItemPer { get {return _dropMagicItemPer;}}
    /// <summary>
    /// Element resist is its own value plus the shared all-element resist. For example, 5 fire and
    /// 10 all gives 15.
    /// </summary>
    public int FireResist { get {return (int)_allResist + _fireResist;}}
    public int PoisonResist { get {return (int)_allResist + _poisonResist;}}
    public int IceResist { get {return (int)_allResist + _iceResist;}}
    public int LightResist { get {return (int)_allResist + _lightResist;}}
    public int AllResist { get {return _allResist;}}
    /// <summary>
    /// Resist as a fraction of resist plus the level's base resist. For example, 50 against a base
    /// of 150 gives 50 / 200 = 0.25. The int is promoted to float, so this is not integer division.
    /// With both values at 0, the float division yields NaN.
    /// </summary>
    public float FireResistPer { get {return FireResist / (FireResist + BaseResist);}}
    public float PoisonResistPer { get {return PoisonResist / (PoisonResist + BaseResist);}}
    public float IceResistPer { get {return IceResist / (IceResist + BaseResist);}}
    public float LightResistPer { get {return LightResist / (LightResist + BaseResist);}}
    public float AddFireAttackPer { get {return _addFireAttackPer;}}
    public float AddPoisonAttackPer { get {return _addPoisonAttackPer;}}
    public float AddIceAttackPer { get {return _addIceAttackPer;}}
    public float AddLightAttackPer { get {return _addLightAttackPer;}}
    public float AddAllSkillAttackPer { get {return _addAllSkillAttackPer;}}
    /// <summary>
    /// Starts at 1.0 in Recalculate and grows with speed options. Any value written through the
    /// setter is overwritten by the next Recalculate.
    /// </summary>
    public float AttackSpeedRate 
    {
        get
        {
            return _attackSpeedRate;
        }
        set
        {
            _attackSpeedRate = value;
        }
    }
    /// <summary>
    /// Starts at 1.0 in Recalculate; like AttackSpeedRate, the setter only lasts until the next
    /// recalculation.
    /// </summary>
    public float MoveSpeedRate 
    { 
        get
        {
            return _moveSpeedRate;
        }
        set
        {
            _moveSpeedRate = value;
        }
    }
    public float AddHpPotionPer { get {return _addHpPotionPer;}}
    public float AddMpPotionPer { get {return _addMpPotionPer;}}
    public float AddRageDuration { get {return _rageAddDuration;}}
    public float PVPAddAttackPer { get {return _pvpAttackRate;}}
    public float PVPAddArmorPer { get {return _pvpArmorPer;}}
    public float PVPArmorPiercingPer { get {return _piercingRate;}}
    public float PVPElemPiercingPer { get {return _elemPiercingRate;}}


    /// <summary>
    /// Average attack plus enchant ATK, times the avatar boost, the expected crit multiplier and
    /// attack speed. With attack 35, no enchant or avatar bonus, crit 0.05 and crit damage 1.5: 35
    /// * 1 * (1 - 0.05 + 0.075) * 1 = 35.875.
    /// </summary>
    public float DamagePerSecond 
    { 
        get 
        {
            return (TotalAverageAttack + _addAvatarEnchantATK) * (1.0f + _addAvatarAttackPer) * (1.0f - CritPer + CritPer * CritDmgPer) * _attackSpeedRate;
        }
    }
    /// <summary>
    /// Armor as a share of armor plus the level base armor. For example, 100 against 300 gives
    /// 0.25. The result approaches but never reaches 1 while base armor is positive, and it is NaN
    /// when both are 0, as before level-based stats are set.
    /// </summary>
    public float DamageReduction 
    { 
        get 
        {
            return TotalArmor / (TotalArmor + _baseArmor);
        }
    }
    
    public float DecAbnormalPer
    {
        get {return _decAbnormalRate;}
    }



    /// <summary>
    /// Built by the last ADD_DEBUFF_* option that ApplyOption applied. It is null when there was
    /// none, because Recalculate and Clear reset it.
    /// </summary>
    TorchCharacterController.DebuffContext _weaponDebuffContext;
    public TorchCharacterController.DebuffContext WeaponDebuffContext{get {return _weaponDebuffContext;} }
    public float AddAvatarAttackPer { get {return _addAvatarAttackPer;} }
    public float AddAvatarArmorPer { get {return _addAvatarArmorPer;} }
    public float AddAvatarHpPer { get {return _addAvatarHpPer;} }
    public float AddEvadeAttackPer { get {return _addEvadeAttackPer;} }
    public float AddPVPDamagePerHPRecovery { get {return _addPVPDamagePerHPRecovery;} } 
    /// <summary>
    /// Capped at 0.33 on read; the stored sum can exceed that.
    /// </summary>
    public float AddEvadePer { get { return Mathf.Min(0.33f, _addEvadePer ); } }
    public float AddDealAttackPer { get { return _addDealingAttackPer; }}
    public float AddUltimateAttackPer { get { return _addUltimateAttackPer; }}
    public float DecDealAttackCooltime { get { return _decDealingAttackCooltimeSec; }}
    public float AddBossRaidAttackPer { get { return _addBossRaidAttackPer; }}
    public float AddBossRaidArmorPer { get { return _addBossRaidArmorPer; }}
    public float AddDungeonAttackPer { get { return _addDungeonAttackPer; }}
    public float AddDungeonArmorPer { get { return _addDungeonArmorPer; }}
    public float DecMatchModeResurrectTime { get { return _decMatchModeResurrectTimeSec; }}
    public float AddAvatarEnchantATK { get { return _addAvatarEnchantATK; } }
    public float AddAvatarEnchantDEF { get { return _addAvatarEnchantDEF; } }
	public float AddAvatarEnchantHP { get { return _addAvatarEnchantHP; } }
    public float AddCritResist { get { return _addCritResist; } }

    /// <summary>
    /// DamagePerSecond / (1 + p) * p is the part of DPS that the avatar percentage adds; the
    /// enchant term is then added with the crit and speed factors. With p = 0.1 and DPS 39.4625:
    /// 39.4625 / 1.1 * 0.1 = 3.5875, plus 0 for no enchant.
    /// </summary>
    public float AddAvatarDPS
    {
        get
        {
            return DamagePerSecond / (1 + _addAvatarAttackPer) * _addAvatarAttackPer + (AddAvatarEnchantATK) * (1.0f - CritPer + CritPer * CritDmgPer) * _attackSpeedRate;
        }
    }

    /// <summary>
    /// The same split for armor. With TotalArmor 132 and p = 0.2, 132 / 1.2 * 0.2 = 22, plus
    /// enchant DEF times _armorFactor.
    /// </summary>
    public float AddAvatarArmor
    {
        get
        {
            return TotalArmor / (1 + _addAvatarArmorPer) * _addAvatarArmorPer + (AddAvatarEnchantDEF) * _armorFactor;
        }
    }

    /// <summary>
    /// MaxHP already carries the (1 + _addAvatarHpPer) factor from Recalculate. Dividing it out and
    /// multiplying by the rate gives the avatar share, and enchant HP is scaled by the HP
    /// percentage as it is there.
    /// </summary>
    public float AddAvatarHP
    {
        get
        {
            return MaxHP / (1 + _addAvatarHpPer) * _addAvatarHpPer + (AddAvatarEnchantHP) * (1.0f + _addHpPer);
        }
    }

    /// <summary>
    /// Leaves every input null. Recalculate then produces defaults with zero level-based stats.
    /// </summary>
    public CharStatBuilder()
    {
    }

    /// <summary>
    /// Copies inputs, not results, so call Recalculate on the copy before reading stats. Items are
    /// re-filtered through SetItems into a new list using the source's rune set and rune list,
    /// while the skill and set lists are the same List objects as the source's.
    /// </summary>
    public CharStatBuilder(CharStatBuilder stat)
    {
        _baseStat = stat._baseStat;
        _pcLevel = stat._pcLevel;
        // A null source item list is replaced by an empty one because SetItems iterates its
        // argument.
        SetItems(stat._items ?? new List<ItemInfo>(), stat._runeSetNo, stat._runes);
        SetSkills(stat._skills);
        SetSetItemInfos(stat._setItemInfos);
    }

    /// <summary>
    /// Reloads the base stat from JDLevelUpTable only when none is held or the class differs, while
    /// the level is always stored. Stats change only after Recalculate.
    /// </summary>
    public void SetChar(uint classType, uint pcLevel)
    {
        if(_baseStat == null || (_baseStat != null && (uint)_baseStat.objectType != classType ))
            _baseStat = JDLevelUpTable.GetBaseStat((TorchRaceContext.eRaceID)classType);

        _pcLevel = pcLevel;
    }

    /// <summary>
    /// Rebuilds _items from scratch. It keeps equipped items, five specific item types whatever
    /// their status, and runes whose RuneInfo belongs to the chosen set. Unequipped runes missing
    /// from the rune list or in another set are dropped.
    /// </summary>
    public void SetItems(List<ItemInfo> items, uint runeSetNo = 0, List<RuneInfo> runes = null)
    {
        if(_items == null)
        {
            _items = new List<ItemInfo>();
        }
        else
        {
            _items.Clear();
        }
        // These are set before the loop because GetRuneInfo reads _runeSetNo and _runes while
        // filtering.
        _runeSetNo = runeSetNo;
        _runes = runes;

        // A null items argument throws a NullReferenceException here.
        foreach(var item in items)
        {
            if(item.status == ItemStatus.EQUIP)
            {
                _items.Add(item);
            }
            else if(item.itemType  == 5200000u)
            {
                _items.Add(item);
            }
            else if(item.itemType  == 5200001u)
            {
                _items.Add(item);
            }
            else if(item.itemType  == 4210001u)
            {
                _items.Add(item);
            }
            else if(item.itemType  == 4210002u)
            {
                _items.Add(item);
            }
            else if(item.itemType  == 4210003u)
            {
                _items.Add(item);
            }
            else
            {
                // Any other unequipped item counts only if the item table marks it as a rune.
                TorchItemDef.ItemData itd = JDItemTable.GetItemData(item.itemType);

                if(itd != null && itd.IsRune())
                {
                    RuneInfo ri = GetRuneInfo(item.iid);

                    if(ri != null && ri.setNo == _runeSetNo)
                    {
                        _items.Add(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores the reference. Recalculate applies each enabled option of each entry.
    /// </summary>
    public void SetSetItemInfos(List<SetItemInfo> setItemInfos)
    {
        _setItemInfos = setItemInfos;
    }

    /// <summary>
    /// Appends without a duplicate check, so adding the same item twice counts it twice at the next
    /// Recalculate. Unlike SetItems, no type or rune filtering is done.
    /// </summary>
    public bool AddItem(ItemInfo itemInfo, bool isCheckEquip = false)
    {
        if(itemInfo == null)
            return false;

        if(_items == null)
        {
            _items = new List<ItemInfo>();
        }

        // With isCheckEquip false (the default: every caller asks an item's own stats, worn or not), any item is added whatever its status.
        if(isCheckEquip && itemInfo.status == ItemStatus.EQUIP || !isCheckEquip)
        {
            _items.Add(itemInfo);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false for a null list or item, or when nothing matches. Only the first matching
    /// entry is removed either way.
    /// </summary>
    public bool RemoveItem(ItemInfo itemInfo)
    {
        if(_items == null)
            return false;

        if(itemInfo == null)
            return false;

        // List.Remove uses the item's equality; the iid scan below is the fallback when that finds
        // nothing.
        if(_items.Remove(itemInfo) == false)
        {
            // _items는 클라, itemInfo는 서버가 보낸 것이므로
            // 날짜인 stackCount 를 비교하면 다를 수 있다.
            // 따라서
            // instance id(iid)만 비교해서 지운다.
            
            ItemInfo itemInfo_found = null;

            foreach(ItemInfo cn in _items)
            {
                if(cn.iid == itemInfo.iid)
                {
                    itemInfo_found = cn;
                    break;
                }
            }

            if(itemInfo_found != null)
            {
                _items.Remove(itemInfo_found);
                return true;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Stores the reference. Only passive skills in this list affect Recalculate.
    /// </summary>
    public void SetSkills(List<SkillInfo> skills)
    {
        _skills = skills;
    }

    /// <summary>
    /// Drops the inputs but keeps set item infos, runes, the rune set number and all computed stat
    /// fields until the next Recalculate. AddItem and SetItems recreate a null _items list, and
    /// RemoveItem returns false on it.
    /// </summary>
    public void Clear()
    {
        _baseStat = null;
        _pcLevel = 0;
        _items = null;
        _skills = null;
        _weaponDebuffContext = null;
    }

    /// <summary>
    /// A linear search returning the first rune with the given instance id. It returns null when no
    /// runes are held, the set number is 0, or nothing matches. The set number itself is compared
    /// by SetItems, not here.
    /// </summary>
    public RuneInfo GetRuneInfo(System.UInt64 iid)
    {
        if(_runes == null || _runeSetNo == 0)
            return null;

        foreach(RuneInfo ri in _runes)
        {
            if(ri.runeIid == iid)
            {
                return ri;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs in a fixed order: defaults and level stats, item base values and options, avatar and
    /// enchant values, set options, passive skill options, then the percentage multipliers. Because
    /// percentages are applied last, flat bonuses from every source are summed before scaling.
    /// </summary>
    public void Recalculate()
    {
        // 기본 기본 기본

        _critPer = 0.05f;
        _critDmg = 1.50f;
        _addCritResist = 0.0f;

        // The level check also stops the unsigned _pcLevel - 1 below from wrapping around at level
        // 0.
        if(_baseStat != null && _pcLevel > 0)
        {
            // For example, attUnit 2 at level 5 gives 10 + 2 * 4 = 18.
            _charAttack = 10 + _baseStat.attUnit * (_pcLevel - 1); // lv1 -> attack = 10
            _charArmor = 1 + _baseStat.defUnit * (_pcLevel - 1); // lv1 -> armor = 1

            _baseArmor = (float)JDLevelUpTable.GetBaseArmor(_pcLevel);
            _baseResist = (float)JDLevelUpTable.GetBaseResist(_pcLevel);
            _maxHp = JDLevelUpTable.GetMaxHp(_baseStat.objectType, _pcLevel);
            _maxMp = JDLevelUpTable.GetMaxMp(_baseStat.objectType, _pcLevel);
        }
        else
        {
            _charAttack = 0;
            _charArmor = 0;
            _baseArmor = 0;
            _baseResist = 0;
            _maxHp = 0;
            _maxMp = 0;
        }

        // Reset so that a value set through ArmorFactor does not carry into this result.
        _armorFactor = 1.0f;

        // 초기화

        _addWeaponAttackPer = 0.0f;
        _addArmorPer = 0.0f;
        _addHpPer = 0.0f;
        _addMpPer = 0.0f;

        _weaponMinAttack = 0;
        _weaponMaxAttack = 0;
        // Armor accumulates on top of the level armor.
        _totalArmor = _charArmor;
        _addMpRegenPer = 0.0f;
        _addHpRegenPer = 0.0f;
        _addXpPer = 0.0f;
        // Unlike most bonus fields, the drop rates do not start at zero, so options add on top of
        // a base rate.
        _dropGoldQuantityPer = 1.0f;
        _dropMagicItemPer = 0.015f;
        _fireResist = 0;
        _poisonResist = 0;
        _iceResist = 0;
        _lightResist = 0;
        _allResist = 0;
        _addFireAttackPer = 0.0f;
        _addPoisonAttackPer = 0.0f;
        _addIceAttackPer = 0.0f;
        _addLightAttackPer = 0.0f;
        _addAllSkillAttackPer = 0.0f;
        _attackSpeedRate = 1.0f;
        _moveSpeedRate = 1.0f;
        _addHpPotionPer = 0.0f;
        _addMpPotionPer = 0.0f;
        _rageAddDuration = 0.0f;
        _pvpAttackRate = 0.0f;
        _pvpArmorPer = 0.0f;
        _piercingRate = 0.0f;
        _elemPiercingRate = 0.0f;
        _decAbnormalRate = 0.0f;
        _addEvadeAttackPer = 0.0f;
        _addPVPDamagePerHPRecovery = 0.0f;
        _addEvadePer = 0.0f;
        _addDealingAttackPer = 0.0f;
        _addUltimateAttackPer = 0.0f;
        _decDealingAttackCooltimeSec = 0.0f;
        _addBossRaidAttackPer = 0.0f;
        _addBossRaidArmorPer = 0.0f;
        _addDungeonAttackPer = 0.0f;
        _addDungeonArmorPer = 0.0f;
        _decMatchModeResurrectTimeSec = 0.0f;
        _weaponDebuffContext = null;

        // Stack counts of the avatar and enchant items; 0 means the item is absent.
        uint envchantATK_id = 0;
        uint envchantDEF_id = 0;
        uint envchantHP_id = 0;
        uint avatarDPS_id = 0;
        uint avatarDEF_id = 0;

        // 아이템의 것들
        if(_items != null)
        {
            foreach(ItemInfo ii in _items)
            {
                // Items missing from the item table are skipped, options included.
                TorchItemDef.ItemData itd = JDItemTable.GetItemData(ii.itemType);

                if(itd == null)
                    continue;

                // Assigned, not added, so with more than one weapon in the list the last one's
                // range stands.
                if(itd.IsWeapon())
                {
                    _weaponMinAttack = ii.minVal;
                    _weaponMaxAttack = ii.maxVal;
                }

                if(itd.category == TorchItemDef.ItemCategory.Ring)
                {
                    // Ring and talisman base values are per-mille; for example, minVal 30 adds
                    // 0.03.
                    _pvpAttackRate += (float)ii.minVal / 1000.0f;
                }

                if(itd.category == TorchItemDef.ItemCategory.Talisman)
                {
                    _addAllSkillAttackPer += (float)ii.minVal / 1000.0f;
                    _addFireAttackPer += (float)ii.minVal / 1000.0f;
                    _addPoisonAttackPer += (float)ii.minVal / 1000.0f;
                    _addIceAttackPer += (float)ii.minVal / 1000.0f;
                    _addLightAttackPer += (float)ii.minVal / 1000.0f;
                }

                // Amulet minVal is flat HP, and cloth minVal below is flat armor.
                if(itd.category == TorchItemDef.ItemCategory.Amulet)
                {
                    _maxHp += ii.minVal;
                }


                if(itd.IsCloth())
                {
                    _totalArmor += ii.minVal;
                }

                //계산한 값

                if(itd.id == 4210001u)
                {
                    // This item's stack count becomes the enchant attack value. The same holds for
                    // DEF, HP and the two avatar costume ids below.
                    envchantATK_id = ii.stackCount;
                }

                if(itd.id == 4210002u)
                {
                    envchantDEF_id = ii.stackCount;
                }

                if(itd.id == 4210003u)
                {
                    envchantHP_id = ii.stackCount;
                }

                if(itd.id == 5200000u)
                {
                    avatarDPS_id = ii.stackCount;
                }

                if(itd.id == 5200001u)
                {
                    avatarDEF_id = ii.stackCount;
                }

                // Every option of every item in the list is applied, whether or not the item is
                // equipped.
                foreach(ItemOption io in ii.options)
                {
                    ApplyOption((TorchItemDef.ItemData.OptionName)io.index, io.val);
                }

            }
        }


		//아바타
        if(avatarDPS_id > 0 ||  avatarDEF_id > 0)
        {
            // Looked up only when at least one avatar count is non-zero; otherwise the three
            // avatar rates are zeroed.
            AvatarCostumeTable.AvatarCostumeStat statPerIndex = AvatarCostumeTable.GetAddStatPer(avatarDPS_id, avatarDEF_id);

			_addAvatarAttackPer = statPerIndex.addDPSPer;
            _addAvatarArmorPer = statPerIndex.addArmorPer;
            _addAvatarHpPer = statPerIndex.addHPPer;
        }
        else
        {
            _addAvatarAttackPer = 0.0f;
            _addAvatarArmorPer = 0.0f;
            _addAvatarHpPer = 0.0f;
		}

        if(envchantATK_id >= 0 ||  envchantDEF_id >= 0 || envchantHP_id >= 0)
        {
            // Enchant values are the raw stack counts, 0 when the item is absent.
            _addAvatarEnchantATK = envchantATK_id;
            _addAvatarEnchantDEF = envchantDEF_id;
            _addAvatarEnchantHP  = envchantHP_id;
        }


        // 세트의 것들
        if(_setItemInfos != null)
        {
            foreach(SetItemInfo sii in _setItemInfos)
            {
                foreach(ItemOption io in sii.options)
                {
                    // Options marked disabled are skipped.
                    if(io.disable == false)
                    {
                        ApplyOption((TorchItemDef.ItemData.OptionName)io.index, io.val);
                    }
                }
            }
        }

        // 스킬의 것들
        if(_skills != null)
        {
            foreach(SkillInfo si in _skills)
            {
                // Active skills, and passive skills without level data, contribute nothing.
                if(SkillTable.Instance.IsPassiveSkill(si.skillIndex) == false)
                {
                    continue;
                }

                PassiveSkillLevelData pactiveSkillLevelData = SkillTable.Instance.GetPassiveSkillLevelData(si.skillIndex, si.skillLevel);

                if(pactiveSkillLevelData == null)
                {
                    continue;
                }

                foreach(var skillOption in pactiveSkillLevelData.SkillOptions)
                {
                    ApplyOption((TorchItemDef.ItemData.OptionName)skillOption.index, skillOption.val);
                }
            }
        }

        // Percentages are applied once, here. For example, a 100–120 weapon with 0.1 weapon attack
        // becomes 110–132.
        _weaponMinAttack = (float)_weaponMinAttack * (1.0f + _addWeaponAttackPer);
        _weaponMaxAttack = (float)_weaponMaxAttack * (1.0f + _addWeaponAttackPer);
        _totalArmor = (float)_totalArmor * (1.0f + _addArmorPer);	
        // Enchant HP is added before both multipliers, and 0.5 is added before truncation so the
        // result rounds. For example, (100 + 20) * 1.1 * 1.05 = 138.6, stored as 139.
        _maxHp = (uint)(((float)_maxHp + _addAvatarEnchantHP)* (1.0f + (float)_addHpPer) * (1.0f + (float)_addAvatarHpPer)+ 0.5f);
        _maxMp = (uint)((float)_maxMp * (1.0f + (float)_addMpPer) + 0.5f);
    }

    /// <summary>
    /// Adds one option to the running totals. Percent-style values are per-mille (val / 1000), time
    /// reductions are tenths of a second (val / 10), and attack, armor, resist, HP and MP values
    /// are flat. Indexes with no case are ignored.
    /// </summary>
    void ApplyOption(TorchItemDef.ItemData.OptionName index, int val)
    {
        switch(index)
        {
        case TorchItemDef.ItemData.OptionName.ADD_MIN_ATTACK:
            // Flat weapon attack is added before the final percentage, so it is scaled by
            // _addWeaponAttackPer too.
            _weaponMinAttack += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_MAX_ATTACK:
            _weaponMaxAttack += val;
            break;


        case TorchItemDef.ItemData.OptionName.ADD_CRIT_PER:
            _critPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_CRIT_DMG_PER:
            _critDmg += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_FIRE_ATTACK_PER:
            _addFireAttackPer +=  (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_POISON_ATTACK_PER:
            _addPoisonAttackPer +=  (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ICE_ATTACK_PER:
            _addIceAttackPer +=  (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_LIGHT_ATTACK_PER:
            _addLightAttackPer +=  (float)val / 1000.0f;
            break;

        // Also raises the all-skill bonus, as a talisman's base value does in Recalculate.
        case TorchItemDef.ItemData.OptionName.ADD_ALL_ELEM_ATTACK_PER:
            _addFireAttackPer +=  (float)val / 1000.0f;
            _addPoisonAttackPer +=  (float)val / 1000.0f;
            _addIceAttackPer +=  (float)val / 1000.0f;
            _addLightAttackPer +=  (float)val / 1000.0f;
            _addAllSkillAttackPer +=  (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_WEAPON_ATTACK_PER:
            _addWeaponAttackPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_PVP_ATTACK_PER:
            _pvpAttackRate += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ARMOR_PIERCING_PER:
            _piercingRate += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ELEM_RESIST_PIERCING_PER:
            _elemPiercingRate += (float)val / 1000.0f;
            break;

        // Flat armor is later scaled by _addArmorPer.
        case TorchItemDef.ItemData.OptionName.ADD_ARMOR:
            _totalArmor += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ARMOR_PER:
            _addArmorPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_FIRE_RESIST:
            _fireResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_POISON_RESIST:
            _poisonResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ICE_RESIST:
            _iceResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_LIGHT_RESIST:
            _lightResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ALL_ELEM_RESIST:
            _allResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_PVP_ARMOR_PER:
            _pvpArmorPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_HP:
            _maxHp += (uint)val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_MP:
            _maxMp += (uint)val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_HP_PER:
            _addHpPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_MP_PER:
            _addMpPer += (float)val / 1000.0f;
            break;
        case TorchItemDef.ItemData.OptionName.ADD_MP_REGEN:
            _addMpRegenPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_HP_REGEN:
            _addHpRegenPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_GOLD_DROP_PER:
            _dropGoldQuantityPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_XP_PER:
            _addXpPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_MAGIC_ITEM_DROP_PER:
            _dropMagicItemPer += (float)val / 1000.0f;
            break;

        // Durability and enchant-experience options change no stat here.
        case TorchItemDef.ItemData.OptionName.ADD_DURABILITY:
            break;

        case TorchItemDef.ItemData.OptionName.DEC_ABNORMAL_PER:
            _decAbnormalRate += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.INF_DURABILITY:
            break;

        case TorchItemDef.ItemData.OptionName.ADD_HP_POTION_PER:
            _addHpPotionPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_MP_POTION_PER:
            _addMpPotionPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_RAGE_DURATION:
            // Assigned, not added, so with several such options only the last one applied counts.
            _rageAddDuration = (float)val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ATTACK_SPEED_PER:
            _attackSpeedRate += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_MOVE_SPEED_PER:
            _moveSpeedRate += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_DEBUFF_FIRE:
            // Each debuff option replaces the whole context, so only the last debuff option
            // applied survives. Fire, poison and lightning values are val / 10; for example, val
            // 55 gives 5.5.
            _weaponDebuffContext = new TorchCharacterController.DebuffContext();
            _weaponDebuffContext._debuffType = TorchCharacterController.DebuffType.Debuff_Fire;
            _weaponDebuffContext._debuffInterval = 1.0f;
            _weaponDebuffContext._debuffDuration = 3.1f;
            _weaponDebuffContext._debuffValue = val / 10.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_DEBUFF_ICE:
            _weaponDebuffContext = new TorchCharacterController.DebuffContext();
            _weaponDebuffContext._debuffType = TorchCharacterController.DebuffType.Debuff_Ice;
            _weaponDebuffContext._debuffInterval = 1.0f;
            _weaponDebuffContext._debuffDuration = 3.1f;
            // The ice value is negative; for example, val 200 gives -0.2.
            _weaponDebuffContext._debuffValue = val / -1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_DEBUFF_POISON:
            _weaponDebuffContext = new TorchCharacterController.DebuffContext();
            _weaponDebuffContext._debuffType = TorchCharacterController.DebuffType.Debuff_Poison;
            _weaponDebuffContext._debuffInterval = 2.0f;
            _weaponDebuffContext._debuffDuration = 6.1f;
            _weaponDebuffContext._debuffValue = val / 10.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_DEBUFF_LIGHT:
            _weaponDebuffContext = new TorchCharacterController.DebuffContext();
            _weaponDebuffContext._debuffType = TorchCharacterController.DebuffType.Debuff_Lightning;
            _weaponDebuffContext._debuffInterval = 1.0f;
            _weaponDebuffContext._debuffDuration = 1.1f;
            _weaponDebuffContext._debuffValue = val / 10.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_PVP_ATTACK_ARMOR_PER:
            _pvpAttackRate += (float)val / 1000.0f;
            _pvpArmorPer += (float)val / 1000.0f;
            break;

        // One value feeds both flat armor and all-element resist.
        case TorchItemDef.ItemData.OptionName.ADD_ARMOR_ELEM_RESIST:
             _totalArmor += val;
            _allResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ATTACK_ATTACK_SPEED_PER:
            _addWeaponAttackPer += (float)val / 1000.0f;
            _attackSpeedRate += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ATTACK_CRIT_PER:
            _addWeaponAttackPer += (float)val / 1000.0f;
            _critPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_CRIT_CRIT_DMG_PER:
            _critPer += (float)val / 1000.0f;
            _critDmg += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_FIRE_ICE_RESIST:
            _fireResist += val;
            _iceResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_FIRE_POISON_RESIST:
            _fireResist += val;
            _poisonResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_FIRE_LIGHT_RESIST:
            _fireResist += val;
            _lightResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ICE_POISON_RESIST:
            _iceResist += val;
            _poisonResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ICE_LIGHT_RESIST:
            _iceResist += val;
            _lightResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_POISON_LIGHT_RESIST:
            _poisonResist += val;
            _lightResist += val;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ENCHANT_EXP_PER:
            break;

        case TorchItemDef.ItemData.OptionName.ADD_EVADE_ATTACK_PER:
            _addEvadeAttackPer += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_PVP_DAMAGE_PER_HP_RECOVERY:
            _addPVPDamagePerHPRecovery += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_EVADE_PER:
            _addEvadePer += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_DEAL_ATTACK_PER:
            _addDealingAttackPer += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_ULTIMATE_ATTACK_PER:
            _addUltimateAttackPer += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.DEC_DEAL_COOLTIME_SEC:
            // For example, val 15 reduces the cooldown by 1.5 seconds.
            _decDealingAttackCooltimeSec += (float)val / 10.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_BOSSRAID_ATTACK_PER:
            _addBossRaidAttackPer += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_BOSSRAID_ARMOR_PER:
            _addBossRaidArmorPer += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_DUNGEON_ATTACK_PER:
            _addDungeonAttackPer += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_DUNGEON_ARMOR_PER:
            _addDungeonArmorPer += (float)val / 1000.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.DEC_MATCHMODE_RESURRECT_TIME_SEC:
            // Tenths of a second, as with the cooldown reduction above.
            _decMatchModeResurrectTimeSec += (float)val / 10.0f;
            break;
        
        case TorchItemDef.ItemData.OptionName.ADD_CRIT_RESIST:
            _addCritResist += (float)val / 1000.0f;
            break;

        case TorchItemDef.ItemData.OptionName.ADD_ATTACK_ARMOR_PIERCING:
            _addWeaponAttackPer += (float)val / 1000.0f;
            _piercingRate += (float)val / 1000.0f;
            break;
        }
    }

    public void CheckCalculatedStats(obritia.Game.CalculatedPcStats stats)
    {
        if(stats == null)
            return;

    }


    /// <summary>
    /// Overwrites part of the computed result with values from a CalculatedPcStats. Fields not
    /// assigned here, such as _maxHp, _allResist and the avatar and PvP values, keep what
    /// Recalculate produced. A later Recalculate discards these values, so call this after it.
    /// </summary>
    public void SetCalculatedStats(obritia.Game.CalculatedPcStats stats)
    {
        if(stats == null)
            return;

        CheckCalculatedStats(stats);

        _maxMp = stats.maxMp;
        _charAttack = stats.charAttack;
        _weaponMinAttack = stats.weaponMinAttack;
        _weaponMaxAttack = stats.weaponMaxAttack;
        _totalArmor = stats.totalArmor;
        _critPer = stats.critPer;
        // critFactor feeds the crit damage multiplier used by DamagePerSecond.
        _critDmg = stats.critFactor;
        _dropMagicItemPer = stats.dropMagicItemPer;
        // Resists are cast to int to fit the integer resist fields.
        _fireResist = (int)stats.fireResist;
        _poisonResist = (int)stats.poisonResist;
        _iceResist = (int)stats.iceResist;
        _lightResist = (int)stats.lightResist;
        _attackSpeedRate = stats.attackSpeedRate;
        _moveSpeedRate = stats.moveSpeedRate;
        _addFireAttackPer = stats.addFireAttackPer;
        _addPoisonAttackPer = stats.addPoisonAttackPer;
        _addIceAttackPer = stats.addIceAttackPer;
        _addLightAttackPer = stats.addLightAttackPer;
        _addMpRegenPer = stats.addMpRegenPer;
        _addHpRegenPer = stats.addHpRegenPer;
        _addXpPer = stats.addXpPer;
        _decAbnormalRate = stats.decAbnormalRate;
        _addHpPotionPer = stats.addHpPotionPer;
        _addMpPotionPer = stats.addMpPotionPer;
        _rageAddDuration = stats.rageAddDuration;
        _baseResist = stats.baseResist;
        _baseArmor = stats.baseArmor;
    }

    /// <summary>
    /// Adds the given amounts to the stack counts of the enchant items held in _items, changing
    /// those ItemInfo objects in place. It does not update the stat fields, so call Recalculate
    /// afterwards for the enchant values to follow. Each call adds again, so repeated calls
    /// accumulate.
    /// </summary>
    public void AvatarEnchantRecalculate(uint ATK, uint DEF, uint HP)
    {
        if(_items != null)
        {
            foreach(ItemInfo ii in _items)
            {
                TorchItemDef.ItemData itd = JDItemTable.GetItemData(ii.itemType);

                if(itd != null)
                {   
                    if(itd.id == 4210001u)
                    {
                        // Only items present in the list change; with no such item, the amount is
                        // dropped.
                        ii.stackCount = ii.stackCount + ATK;
                    }
                    
                    if(itd.id == 4210002u)
                    {
                        ii.stackCount = ii.stackCount + DEF;
                    }

                    if(itd.id == 4210003u)
                    {
                        ii.stackCount = ii.stackCount + HP;
                    }
                }
            }           
        }
        


    }


}
