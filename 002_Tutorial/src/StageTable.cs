/*
 * Loads the stage table once and answers stage lookups by stage index, by stage number with
 * difficulty, or as the full list. Awake calls Init, which deserializes the records, keeps the
 * list as loaded and indexes the records by stageIndex. Lookups return null when nothing matches,
 * and GetStageList returns null if loading failed.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using obritia.Client;
using obritia.Common;
using ProtoBuf;

public class StageTable : MonoBehaviour
{
    /// <summary>
    /// Numeric values are compared with each record's section field, so Normal matches 1, Hard 2
    /// and VeryHard 3.
    /// </summary>
    public enum Difficulty
    {
        None,
        Normal,
        Hard,
        VeryHard
    };

    public enum ChallengeType
    {
        None,
        TimeAttack,
        DamageAttack,
        NoPotion
    };
    
    static StageTable _instance = null;
    public static StageTable Instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = FindObjectOfType(typeof(StageTable)) as StageTable;
                if (null == _instance)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<StageTable>();
                    go.name = "StageTable";
                    _instance = FindObjectOfType(typeof(StageTable)) as StageTable;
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
            _instance = null;
        }
    }


    List<TableStageData.Record> _list;

    Dictionary<uint, TableStageData.Record> _table = new Dictionary<uint, TableStageData.Record>();

    MessageSerializer _serializer = new MessageSerializer();


    void Awake()
    {
        _instance = this;

		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);

        Init();
    }

    public void Init()
    {
		// A non-empty table skips reloading. After a failed deserialize the table stays empty, and
		// Init can be retried.
		if (_table.Count > 0) return;
		
        MemoryStream mstream = AssetBundleManager.Instance.getGameData("StageTable");
        TableStageData table = null;
        try
        {
            table = _serializer.Deserialize(mstream, null, typeof(TableStageData)) as TableStageData;
        }
        catch (System.Exception)
        {
            return;
        }

        _list = table.records;

        foreach (TableStageData.Record record in table.records)
        {
            // Add throws on a repeated stageIndex, which stops indexing the remaining records.
            _table.Add(record.stageIndex, record);
        }
    }

    public TableStageData.Record GetStageContext(int stageOrder, Difficulty diffLevel)
    {
        // Linear scan: returns the first record whose stageNo and section both match, in
        // dictionary enumeration order.
        foreach (KeyValuePair<uint, TableStageData.Record> pair in _table)
        {
            if ((int)pair.Value.stageNo == stageOrder && pair.Value.section == (uint)diffLevel) return pair.Value;
        }

        return null;
    }

    public TableStageData.Record GetStageContextByStageIndex(uint stageIndex)
    {
        TableStageData.Record record = null;
        // TryGetValue leaves record null when the index is missing.
        _table.TryGetValue(stageIndex, out record);
        return record;
    }

    public string GetSceneName(uint stageIndex)
    {
        TableStageData.Record record = GetStageContextByStageIndex(stageIndex);
        if (null == record)
            return null;

        return record.sceneName;
    }

    public List<TableStageData.Record> GetStageList()
    {
        // Returns the deserialized list itself, so changes made by callers show up in later calls.
        return _list;
    }
}
