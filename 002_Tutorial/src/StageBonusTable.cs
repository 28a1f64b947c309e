/*
 * Loads the stage bonus table once and maps stage numbers to bonus kinds. Awake calls Init, which
 * deserializes the records and indexes them by stage index. GetBonusType resolves a stage number
 * through StageTable's Normal-difficulty record and reads that record's bonus type.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using obritia.Client;
using obritia.Common;
using ProtoBuf;

public class StageBonusTable : MonoBehaviour
{
	/// <summary>
	/// The order must match the table's numeric bonusType values: 0 None, 1 Exp, 2 Item, 3 Gold.
	/// </summary>
	public enum BonusType
	{
		None,
		Exp,
		Item,
		Gold
	}
	
    static StageBonusTable _instance = null;
    public static StageBonusTable Instance
    {
        get
        {
            if (null == _instance)
            {
                // A component already in the scene is used first; otherwise AddComponent below
                // runs Awake, which sets _instance.
                _instance = FindObjectOfType(typeof(StageBonusTable)) as StageBonusTable;
                if (null == _instance)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<StageBonusTable>();
                    go.name = "StageBonusTable";
                    _instance = FindObjectOfType(typeof(StageBonusTable)) as StageBonusTable;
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



    List<TableStageBonus.Record> _list;

    Dictionary<uint, TableStageBonus.Record> _table = new Dictionary<uint, TableStageBonus.Record>();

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
		// A filled table skips reloading, but a failed load leaves it empty, so a later Init call
		// tries again.
		if (_table.Count > 0) return;
        
        MemoryStream mstream = AssetBundleManager.Instance.getGameData("StageBonusTable");
        TableStageBonus table = null;
        try
        {
            table = _serializer.Deserialize(mstream, null, typeof(TableStageBonus)) as TableStageBonus;
        }
        catch (System.Exception)
        {
            return;
        }

        _list = table.records;

        foreach (TableStageBonus.Record record in table.records)
        {
            // Add throws on a repeated stageIndex.
            _table.Add(record.stageIndex, record);
        }
    }

    public BonusType GetBonusType(int i_nStageNo)
    {
        // The bonus is always looked up through the Normal difficulty record for the stage number.
        TableStageData.Record stageRecord = StageTable.Instance.GetStageContext(i_nStageNo, StageTable.Difficulty.Normal);
        if (null == stageRecord)
            return BonusType.None;

        TableStageBonus.Record record = null;

        if (!_table.TryGetValue(stageRecord.stageIndex, out record))
        {
            return BonusType.None;
        }

        // Values outside the enum's range still cast, producing an unnamed BonusType.
        return (BonusType)record.bonusType;
    }
}
