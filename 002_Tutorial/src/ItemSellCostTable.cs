/*
 * Keeps one component alive across scene loads that loads the item sell cost table and prices
 * items for sale. Unidentified items return a fixed 100; all others take the record for their
 * level step and multiply a category factor, a grade factor and the record's cost factor, then
 * round to a whole amount.
 */
using System;
using System.Linq;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;
using obritia.Client;
using obritia.Common;

public class ItemSellCostTable : MonoBehaviour
{
	private static ItemSellCostTable _instance = null;
    public static ItemSellCostTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ItemSellCostTable)) as ItemSellCostTable;
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<ItemSellCostTable>();
                    go.name = "ItemSellCostTable";
                    _instance = FindObjectOfType(typeof(ItemSellCostTable)) as ItemSellCostTable;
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

        LoadItemSellCostTable();
	}

    private obritia.Client.TableItemSellCost _table;

    private MessageSerializer _serializer = new MessageSerializer();

    private void LoadItemSellCostTable()
    {
        if (_table != null)
            return;

        System.IO.MemoryStream ItemSellCostTable = AssetBundleManager.Instance.getGameData("ItemSellCostTable");

        try
        {
            // A wrong type or an exception leaves _table null, and the next GetRecord call tries
            // again.
            _table = _serializer.Deserialize(ItemSellCostTable, null, typeof(obritia.Client.TableItemSellCost)) as obritia.Client.TableItemSellCost;
        }
        catch
        {
        }
    }

    public TableItemSellCost.Record GetRecord(uint itemLevelStep)
    {
        LoadItemSellCostTable();

        // A step past the table end reads the last record.
        if (itemLevelStep >= _table.records.Count)
            itemLevelStep = (uint)_table.records.Count - 1;

        return _table.records[(int)itemLevelStep];
    }

    public uint GetCost(uint level, TorchItemDef.ItemData.Grade grade, TorchItemDef.ItemCategory category)
    {
        // Unidentified items sell for 100 whatever their level or grade, and this is decided
        // before any table is read.
        if (TorchItemDef.ItemData.IsUnidentified(category))
            return 100;

        uint itemLevelStep = ItemLevelStepTable.Instance.GetItemLevelStep(level);
        TableItemSellCost.Record rec = GetRecord(itemLevelStep);

		// The weapon factor is the default for a category that none of the checks below matches.
		float categoryFactor = rec.factorWeapon;
		
		// Checks run in this order and the first match wins, so a category that passes more than
		// one check takes the earlier factor.
		if(TorchItemDef.ItemData.IsWeapon(category))
		{
			categoryFactor = rec.factorWeapon;
		}
		else if (TorchItemDef.ItemData.IsCloth(category))
		{
			categoryFactor = rec.factorCloth;
		}
		else if (TorchItemDef.ItemData.IsAccessory(category))
		{
			categoryFactor = rec.factorAccessary;
		}
		else if (TorchItemDef.ItemData.IsPotion(category))
		{
			categoryFactor = rec.factorPotion;
		}
		else if (TorchItemDef.ItemData.IsJewel(category))
		{
			categoryFactor = rec.factorJewel;
		}
		
		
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

        // Adding 0.5 before the cast rounds half up: 2 × 1.5 × 10 = 30, plus 0.5 gives 30.5, which
        // becomes 30.
        return (uint)(categoryFactor * gradeFactor * rec.factorCost + 0.5f);
    }
}
