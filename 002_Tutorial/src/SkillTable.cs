/*
 * Loads the active and passive skill tables once, when the component wakes, and answers skill
 * lookups and level-up checks from the in-memory maps it builds then. Awake runs both loaders.
 * Each loader deserializes its table and fills its own map keyed by GetSkillKey, split per class
 * type for active skills and shared by all classes for passive skills. Each loader also fills two
 * maps shared by both tables: one keyed by skill id and one holding the highest level per skill
 * index. The check methods compare table records with the selected character's learned skills and
 * level, read from PridaRix.JDGameData.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using obritia.Client;
using obritia.Common;
using ProtoBuf;

public class SkillTable : MonoBehaviour
{
    /// <summary>
    /// Backing field for the lazily resolved singleton; Awake also assigns it.
    /// </summary>
    static SkillTable _instance = null;
    public static SkillTable Instance
    {
        get
        {
            if (null == _instance)
            {
                // An instance already in the scene is used before a new one is created.
                _instance = FindObjectOfType(typeof(SkillTable)) as SkillTable;
                if (null == _instance)
                {
                    GameObject go = new GameObject();
                    // AddComponent runs Awake on the new component, which sets _instance and loads
                    // both tables; the search below then returns that same component.
                    go.AddComponent<SkillTable>();
                    go.name = "SkillTable";
                    _instance = FindObjectOfType(typeof(SkillTable)) as SkillTable;
                }
            }

            return _instance;
        }
    }

    public static void DestroyInstance()
    {
        if (null != _instance)
        {
            Destroy(_instance.gameObject);
            // Clearing the field makes the next Instance access search for or create a component
            // again.
            _instance = null;
        }
    }


    TableSkillData_Active _tableActive;
    TableSkillData_Passive _tablePassive;
    MessageSerializer _serializer = new MessageSerializer();

    /// <summary>
    /// Outer key is the record's class type; inner key is GetSkillKey(skillIndex, skillLevel), so
    /// each class has its own active skill levels.
    /// </summary>
    Dictionary<uint, Dictionary<uint, ActiveSkillLevelData>> _activeSkillLists = new Dictionary<uint, Dictionary<uint, ActiveSkillLevelData>>();
    Dictionary<uint, PassiveSkillLevelData> _passiveSkillLists = new Dictionary<uint, PassiveSkillLevelData>();

    /// <summary>
    /// Keys are boxed int skill indices and values are boxed int levels, so readers must look up
    /// with an int, not a uint.
    /// </summary>
    Hashtable _tableMaxSkillLevel = new Hashtable();

    /// <summary>
    /// Keyed by skill id across both tables, so an active and a passive record must not share an
    /// id.
    /// </summary>
    Dictionary<uint, SkillLevelDataBase> _skillLevelDatas = new Dictionary<uint, SkillLevelDataBase>();


    void Awake()
    {
        // Set before loading so that Instance, reached through AddComponent, resolves to this
        // component.
        _instance = this;
        
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);
        
        LoadSkillTable_Active();
        LoadSkillTable_Passive();
    }

    /// <summary>
    /// Packs index and level into one key: index 12, level 3 gives 1203. Keys stay distinct only
    /// while levels are below 100.
    /// </summary>
    uint GetSkillKey(uint skillIndex, uint skillLevel)
    {
        return skillIndex * 100 + skillLevel;
    }

    void LoadSkillTable_Active()
    {
        // Loading runs at most once per successful deserialize.
        if (null != _tableActive)
            return;

        MemoryStream mstream = AssetBundleManager.Instance.getGameData("SkillDataTable_Active");
        try
        {
            _tableActive = _serializer.Deserialize(mstream, null, typeof(TableSkillData_Active)) as TableSkillData_Active;
        }
        catch (System.Exception)
        {
            // A failed deserialize leaves _tableActive null and adds no active entries to any map.
            return;
        }

        foreach (TableSkillData_Active.Record item in _tableActive.records)
        {
            if (!_activeSkillLists.ContainsKey(item.classType))
            {
                _activeSkillLists.Add(item.classType, new Dictionary<uint, ActiveSkillLevelData>());
            }

            Dictionary<uint, ActiveSkillLevelData> skillList = _activeSkillLists[item.classType];
            uint key = GetSkillKey(item.skillIndex, item.skillLevel);

            ActiveSkillLevelData data = new ActiveSkillLevelData();
            data.AutoLearn = item.autoLearn > 0 ? true : false;
            data.ClassType = (int)item.classType;
            data.Cooltime = item.coolTime;
            data.DamageRate100 = (int)item.damageRate;
            data.Gem = (int)item.priceGem;
            data.Gold = (int)item.priceGold;
            data.ManaCost = (int)item.manaCost;
            data.PCLevelCap = (int)item.pcLevelCap;
            data.PreSkillId = (int)item.preSkillId;
            data.SkillGroup = (int)item.skillGroup;
            data.SkillId = (int)item.skillId;
            data.SkillIndex = (int)item.skillIndex;
            data.SkillLevel = (int)item.skillLevel;
            data.SkillName = item.skillName;
            data.BuffType = (TorchCharacterController.SkillBuffType)item.buffType;
            data.BuffDuration = item.buffDuration;
            data.BuffValue = item.buffValue;
            data.BuffInterval = item.buffInterval;
            data.Debuffs = item.debuffs;

            // Dictionary.Add throws on a repeated key, so a duplicate index and level within a
            // class, or a duplicate skill id, stops loading with an exception.
            skillList.Add(key, data);

            _skillLevelDatas.Add((uint)data.SkillId, data);

            int skillLevel = data.SkillLevel;
            // Keeps the highest level seen for the index: records at levels 1, 3 and 2 leave 3.
            if (_tableMaxSkillLevel.ContainsKey(data.SkillIndex))
                _tableMaxSkillLevel[data.SkillIndex] = Mathf.Max((int)_tableMaxSkillLevel[data.SkillIndex], skillLevel);
            else
                _tableMaxSkillLevel.Add(data.SkillIndex, skillLevel);
        }
    }

    void LoadSkillTable_Passive()
    {
        if (null != _tablePassive)
            return;

        MemoryStream mstream = AssetBundleManager.Instance.getGameData("SkillDataTable_Passive");
        try
        {
            _tablePassive = _serializer.Deserialize(mstream, null, typeof(TableSkillData_Passive)) as TableSkillData_Passive;
        }
        catch (System.Exception)
        {
            return;
        }

        // Passive records go into one map shared by all classes, unlike active records.
        foreach (TableSkillData_Passive.Record item in _tablePassive.records)
        {
            uint key = GetSkillKey(item.skillIndex, item.skillLevel);

            PassiveSkillLevelData data = new PassiveSkillLevelData();
            data.Gem = (int)item.priceGem;
            data.Gold = (int)item.priceGold;
            data.PCLevelCap = (int)item.pcLevelCap;
            data.PreSkillId = (int)item.preSkillId;
            data.SkillId = (int)item.skillId;
            data.SkillIndex = (int)item.skillIndex;
            data.SkillLevel = (int)item.skillLevel;
            data.SkillName = item.skillName;
            data.IconIndex = (int)item.iconIndex;
            data.SkillOptions = new List<TableSkillData_Passive.SkillOption>();
            // The options are copied into a new list owned by the level data.
            data.SkillOptions.AddRange(item.options);

            _passiveSkillLists.Add(key, data);

            _skillLevelDatas.Add((uint)data.SkillId, data);

            int skillLevel = data.SkillLevel;
            if (_tableMaxSkillLevel.ContainsKey(data.SkillIndex))
                _tableMaxSkillLevel[data.SkillIndex] = Mathf.Max((int)_tableMaxSkillLevel[data.SkillIndex], skillLevel);
            else
                _tableMaxSkillLevel.Add(data.SkillIndex, skillLevel);
        }
    }

	public bool IsPassiveSkill(uint skillIndex)
	{
		// Skill indices of 500 and above count as passive, and those below 500 as active.
		if (skillIndex < 500) return false;
		else return true;
	}

    public uint GetMaxSkillLevel(uint skillIndex)
    {
        // The index is cast to int so that the boxed key equals the boxed int stored by the
        // loaders. An unknown index returns 0.
        if (_tableMaxSkillLevel.ContainsKey((int)skillIndex))
            return (uint)(int)_tableMaxSkillLevel[(int)skillIndex];
        else
            return 0;
    }

    public PassiveSkillLevelData GetPassiveSkillLevelData(uint skillIndex, uint level)
    {
        uint key = GetSkillKey(skillIndex, level);

        // The index range is checked first, so an active index never reaches the passive map.
        if(IsPassiveSkill(skillIndex))
		{
			if (!_passiveSkillLists.ContainsKey(key))
				return null;

			return _passiveSkillLists[key];
		}
		else
			return null;
    }

    /// <summary>
    /// Returns the first record in the class's list with SkillGroup 6, in dictionary enumeration
    /// order. It throws KeyNotFoundException if the class has no active records.
    /// </summary>
    public ActiveSkillLevelData GetRageSkillLevelData(TorchRaceContext.eRaceID objectType)
    {
        /* find skill which SkillGroup is '6' */
        foreach (KeyValuePair<uint, ActiveSkillLevelData> pair in _activeSkillLists[(uint)objectType])  
        {
            if (pair.Value.SkillGroup == 6)
            {
                return pair.Value;
            }
        }

        return null;
    }

    public ActiveSkillLevelData GetActiveSkillLevelData(TorchRaceContext.eRaceID objectType, uint skillIndex, uint level)
    {
        uint key = GetSkillKey(skillIndex, level);

		if(IsPassiveSkill(skillIndex))
			return null;

		// The outer indexer throws KeyNotFoundException for a class type with no active records;
		// only a missing index or level returns null.
		if (!_activeSkillLists[(uint)objectType].ContainsKey(key))
            return null;

        return _activeSkillLists[(uint)objectType][key];
    }

    /// <summary>
    /// Goes over every active record of the selected character's class without stopping early, so
    /// the list collects every newly opened skill. It returns true if any level-up or opening
    /// unlocks exactly at the character's current level.
    /// </summary>
    public bool CheckActiveSkillChanged(List<int> openSkillIndexList)
    {
        bool bRetVal = false;

        foreach (KeyValuePair<uint, ActiveSkillLevelData> pair in _activeSkillLists[PridaRix.JDGameData.GetSelCharClassType()])
        {
            ActiveSkillLevelData record = pair.Value;
            SkillInfo skillInfo = PridaRix.JDGameData.GetSelCharSkill((uint)record.SkillIndex);

            if (null != skillInfo)
            {
                // Example: the character is level 10 and knows the skill at level 2. A level-3
                // record with a PC level cap of 10 sets the result.
                if (record.SkillLevel == skillInfo.skillLevel + 1 &&
                    record.PCLevelCap == PridaRix.JDGameData.Level
                    )
                {
                    bRetVal = true;
                }
            }
            else
            {
                // An unknown skill counts only at level 1, and its index is appended to the
                // caller's list.
                if (record.SkillLevel == 1 &&
                    record.PCLevelCap == PridaRix.JDGameData.Level
                    )
                {
                    openSkillIndexList.Add(record.SkillIndex);
                    bRetVal = true;
                }
            }
        }

        return bRetVal;
    }

    /// <summary>
    /// Same rule as CheckActiveSkillChanged, but over all passive records regardless of class.
    /// </summary>
    public bool CheckPassiveSkillChanged(List<int> openSkillIndexList)
    {
        bool bRetVal = false;

        foreach (KeyValuePair<uint, PassiveSkillLevelData> pair in _passiveSkillLists)
        {
            PassiveSkillLevelData record = pair.Value;
            SkillInfo skillInfo = PridaRix.JDGameData.GetSelCharSkill((uint)record.SkillIndex);

            if (null != skillInfo)
            {
                if (record.SkillLevel == skillInfo.skillLevel + 1 &&
                    record.PCLevelCap == PridaRix.JDGameData.Level
                    )
                {
                    bRetVal = true;
                }
            }
            else
            {
                if (record.SkillLevel == 1 &&
                    record.PCLevelCap == PridaRix.JDGameData.Level
                    )
                {
                    openSkillIndexList.Add(record.SkillIndex);
                    bRetVal = true;
                }
            }
        }

        return bRetVal;
    }

    /* check not learned skill yet */
    public bool CheckNotLearnedRest_Passive(bool isSamePcLevel = false)
    {
        // Returns true at the first passive level that is still learnable; it does not collect
        // indices.
        foreach (KeyValuePair<uint, PassiveSkillLevelData> pair in _passiveSkillLists)
        {
            PassiveSkillLevelData record = pair.Value;
            SkillInfo skillInfo = PridaRix.JDGameData.GetSelCharSkill((uint)record.SkillIndex);

            if (null != skillInfo)
            {
                // A learned skill counts if its next level's cap has already been reached, not
                // only if the cap equals the current level.
                if (record.SkillLevel == skillInfo.skillLevel + 1 &&
                    record.PCLevelCap <= PridaRix.JDGameData.Level
                    )
                {
                    return true;
                }
            }
            else
            {
                // 스킬을 배우지 않았음
                if (isSamePcLevel)
                {
                    // With isSamePcLevel set, an unlearned skill counts only if it opens at
                    // exactly the current level.
                    if (record.SkillLevel == 1 &&
                        record.PCLevelCap == PridaRix.JDGameData.Level
                        )
                    {
                        return true;
                    }
                }
                else
                {
                    // Otherwise any unlearned skill whose level 1 cap is at or below the current
                    // level counts.
                    if (record.SkillLevel == 1 &&
                        record.PCLevelCap <= PridaRix.JDGameData.Level
                        )
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }


    public SkillLevelDataBase GetSkillLevelData(uint skillId)
    {
        // Looks up active and passive levels alike by skill id; it returns null for an unknown id.
        if (!_skillLevelDatas.ContainsKey(skillId))
            return null;

        return _skillLevelDatas[skillId];
    }
}
