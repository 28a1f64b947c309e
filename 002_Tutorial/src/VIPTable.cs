/*
 * Keeps the VIP records from game data in a dictionary keyed by level, plus the highest level
 * seen. The first Instance access finds or creates the component. Awake, which AddComponent runs
 * at once, registers it, keeps it across scene loads and calls Init, so the table is loaded before
 * Instance returns.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using obritia.Client;

/// <summary>
/// Singleton mapping VIP level to its record, loaded once from the "VIPTable" game data and kept
/// across scenes.
/// </summary>
public class VIPTable : MonoBehaviour
{
    static VIPTable _instance = null;
    public static VIPTable Instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = FindObjectOfType(typeof(VIPTable)) as VIPTable;
                if (null == _instance)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<VIPTable>();
                    go.name = "VIPTable";
                    _instance = FindObjectOfType(typeof(VIPTable)) as VIPTable;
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

    Dictionary<uint, TableVIP.Record> _table = new Dictionary<uint, TableVIP.Record>();

    uint _maxLevel = 0;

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
        // Loading runs only while the table is empty, so a failed load is tried again on the next
        // call.
        if (_table.Count > 0) return;

        MemoryStream mstream = AssetBundleManager.Instance.getGameData("VIPTable");
        TableVIP table = null;
        try
        {
            table = _serializer.Deserialize(mstream, null, typeof(TableVIP)) as TableVIP;
        }
        catch (System.Exception)
        {
            // An unreadable stream leaves the table empty and _maxLevel at 0.
            return;
        }

        foreach (TableVIP.Record record in table.records)
        {
            // A repeated vipLevel makes Add throw, which ends the loop with the earlier records
            // kept.
            _table.Add(record.vipLevel, record);
            _maxLevel = Math.Max(_maxLevel, record.vipLevel);
        }
    }

    /// <summary>
    /// Returns null for a level the table lacks, such as the one above the top tier.
    /// </summary>
    public TableVIP.Record GetRecord(uint vipLevel)
    {
        TableVIP.Record record = null;
        _table.TryGetValue(vipLevel, out record);
        return record;
    }

    public uint GetMaxLevel()
    {
        return _maxLevel;
    }
}
