/*
 * Keeps one component alive across scene loads that loads the item repair cost table and prices
 * repairs from it. GetCost turns the item level into a level step, takes the record for that step
 * (the last record if the step runs past the table), picks the grade factor, and prices the
 * missing durability with it.
 */
using System;
using System.Linq;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;
using obritia.Client;
using obritia.Common;

public class ItemRepairCostTable : MonoBehaviour
{
	private static ItemRepairCostTable _instance = null;
    public static ItemRepairCostTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ItemRepairCostTable)) as ItemRepairCostTable;
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<ItemRepairCostTable>();
                    go.name = "ItemRepairCostTable";
                    _instance = FindObjectOfType(typeof(ItemRepairCostTable)) as ItemRepairCostTable;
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
	
    void Awake()
	{
		// Registers itself, keeps the object across scene changes and loads the table at once.
		_instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        LoadItemRepairCostTable();
	}

    private obritia.Client.TableItemRepairCost _table;


    private MessageSerializer _serializer = new MessageSerializer();

    private void LoadItemRepairCostTable()
    {
        if (_table != null)
            return;

        System.IO.MemoryStream itemEnchantLevelExpTable = AssetBundleManager.Instance.getGameData("ItemRepairCostTable");

        try
        {
            // A wrong type or an exception leaves _table null, and the next GetRecord call tries
            // again.
            _table = _serializer.Deserialize(itemEnchantLevelExpTable, null, typeof(obritia.Client.TableItemRepairCost)) as obritia.Client.TableItemRepairCost;
        }
        catch
        {
        }
    }

    public TableItemRepairCost.Record GetRecord(uint itemLevelStep)
    {
        LoadItemRepairCostTable();

        // A step past the table end reads the last record, so steps 7 and 12 on a 5-record table
        // both read records[4].
        if (itemLevelStep >= _table.records.Count)
            itemLevelStep = (uint)_table.records.Count - 1;

        return _table.records[(int)itemLevelStep];
    }

    public uint GetCost(uint level, TorchItemDef.ItemData.Grade grade, ItemInfo itemInfo)
    {
        uint itemLevelStep = ItemLevelStepTable.Instance.GetItemLevelStep(level);
        TableItemRepairCost.Record rec = GetRecord(itemLevelStep);

        // NORMAL and any grade not listed in the switch use factorNormal.
        float gradeFactor = rec.factorNormal;

        switch (grade)
        {
            case TorchItemDef.ItemData.Grade.MAGIC: gradeFactor = rec.factorMagic; break;
            case TorchItemDef.ItemData.Grade.RARE: gradeFactor = rec.factorRare; break;
            case TorchItemDef.ItemData.Grade.EPIC: gradeFactor = rec.factorEpic; break;
            case TorchItemDef.ItemData.Grade.LEGEND: gradeFactor = rec.factorLegend; break;
            case TorchItemDef.ItemData.Grade.ANCIENT: gradeFactor = rec.factorAncient; break;
            default: gradeFactor = rec.factorNormal; break;
        }

        // Adding 0.5 before the cast rounds half up for results that are not negative: 20 missing
        // points × 1.25 × 1.1 = 27.5, which becomes 28.
        return (uint)(((float)(itemInfo.maxDurability - itemInfo.durability)) * gradeFactor * rec.factorCost + 0.5f);
    }
}
