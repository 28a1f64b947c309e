/*
 * Provides the gold and gem costs and the failure probability for equipping and unequipping jewel
 * items. The values come from a protobuf table read from the asset bundle's "JewelEquipCostTable"
 * game data. The singleton is created on a new GameObject when first requested, and its Awake
 * loads the table. Each public getter returns a default for items that are not jewels. For a
 * jewel, it parses the level from the item name, clamps it to the table's range and reads one
 * field of that record.
 */
using System;
using System.IO;
using UnityEngine;

using ProtoBuf;
using ProtoBuf.Meta;

using obritia.Client;

/// <summary>
/// 구슬 장착/탈착 테이블.
/// </summary>
public class JewelEquipCostTable : MonoBehaviour 
{
    private TableJewelEquipCost _table;
    private MessageSerializer _serializer = new MessageSerializer();

    //----
    private static JewelEquipCostTable _instance = null;
    public static JewelEquipCostTable Instance {
        get {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(JewelEquipCostTable)) as JewelEquipCostTable;
                if (_instance == null)
                {
                    // 새로 생성하자
                    GameObject go = new GameObject();
                    // AddComponent runs Awake at once, so _instance is set and the table is loaded
                    // before the search below.
                    go.AddComponent<JewelEquipCostTable>();   // 없으면 만든다.
                    go.name = "JewelEquipCostTable";
                    _instance = FindObjectOfType(typeof(JewelEquipCostTable)) as JewelEquipCostTable;

                }
            }

            return _instance;
        }
    }
    
    public static void DestroyInstance()
    {
        if(null != _instance)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }
    //-------------
    void Awake()
    {
        // Unlike JDConfig, this Awake has no duplicate check, so the most recently awoken instance
        // becomes _instance.
        _instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        LoadJewelEquipCostTable();
    }

    private void LoadJewelEquipCostTable()
    {
        // The table is loaded once. A deserialization exception is swallowed and leaves _table
        // null, so the next call tries to load it again.
        if (_table != null)
        {
            return;
        }

        MemoryStream stream = AssetBundleManager.Instance.getGameData("JewelEquipCostTable");
        try
        {
            _table = _serializer.Deserialize(stream, null, typeof(TableJewelEquipCost)) as TableJewelEquipCost;
        }
        catch
        {
        }
    }


    /// <summary>
    /// Clamps the level into the range 1 to records.Count and reads records[level - 1]. With 10
    /// records, level 0 reads index 0 and level 12 reads index 9.
    /// </summary>
    private TableJewelEquipCost.Record GetRecord(uint jewelLevel)
    {
        LoadJewelEquipCostTable();
        if (jewelLevel == 0)
        {
            jewelLevel = 1;
        }

        if (jewelLevel > _table.records.Count)
        {
            jewelLevel = (uint)_table.records.Count;
        }

        return _table.records[(int)jewelLevel-1];
    }

    /// <summary>
    /// Takes the text after the last underscore, so "jewel_red_3" gives 3. A name whose last part
    /// is not a number leaves 0, which GetRecord treats as level 1.
    /// </summary>
    private uint getJewelLevel(string jewelItemName)
    {
        string[] tokens = jewelItemName.ToString().Split(new char[] { '_' });

        uint lowerLevel = 0;

        uint.TryParse(tokens[tokens.Length - 1], out lowerLevel);
        return lowerLevel;
    }
    
    public uint GetEquipGoldCost(TorchItemDef.ItemData jewelItemData)
    {
        if (false == jewelItemData.IsJewel())
        {
            return 0;
        }

        uint lowerLevel = getJewelLevel(jewelItemData.name);
        TableJewelEquipCost.Record record = GetRecord(lowerLevel);

        return record.goldEquip;
    }

    public uint GetUnequipGoldCost(TorchItemDef.ItemData jewelItemData)
    {
        if (false == jewelItemData.IsJewel())
        {
            return 0;
        }

        uint lowerLevel = getJewelLevel(jewelItemData.name);
        TableJewelEquipCost.Record record = GetRecord(lowerLevel);

        return record.goldUnequip;

    }

    public uint GetUnequipGemCost(TorchItemDef.ItemData jewelItemData)
    {
        if (false == jewelItemData.IsJewel())
        {
            return 0;
        }

        uint lowerLevel = getJewelLevel(jewelItemData.name);
        TableJewelEquipCost.Record record = GetRecord(lowerLevel);

        return record.gemUnequip;

    }

    /// <summary>
    /// Items that are not jewels return a probability of 1.0, while the cost getters return 0 for
    /// them.
    /// </summary>
    public float GetUnequipFailProb(TorchItemDef.ItemData jewelItemData)
    {
        if (false == jewelItemData.IsJewel())
        {
            return 1.0f;
        }

        uint lowerLevel = getJewelLevel(jewelItemData.name);
        TableJewelEquipCost.Record record = GetRecord(lowerLevel);

        return record.failProb;
    }
}
