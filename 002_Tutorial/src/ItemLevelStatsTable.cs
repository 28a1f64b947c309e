/*
 * Keeps one component alive across scene loads that loads the item level stats table and derives
 * item stats from the record at index itemLevel - 1. The records are indexed by item level
 * directly, not by level step, and levels past the table end read the last record. Attack scales
 * the table value by a min and a max grade factor, armor uses the min grade factor times a cloth
 * slot factor, and HP, PVP attack and element attack return the table value as it is.
 */
using System;
using System.Linq;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;
using obritia.Client;
using obritia.Common;

public class ItemLevelStatsTable : MonoBehaviour
{
	/// <summary>
	/// Backing field for Instance, set either by Awake or by the getter below.
	/// </summary>
	private static ItemLevelStatsTable _instance = null;
    public static ItemLevelStatsTable Instance
    {
        get
        {
            if (_instance == null)
            {
                // Uses an existing component if there is one; otherwise a new GameObject gets the
                // component, and its Awake loads the table before the second search finds it.
                _instance = FindObjectOfType(typeof(ItemLevelStatsTable)) as ItemLevelStatsTable;
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<ItemLevelStatsTable>();
                    go.name = "ItemLevelStatsTable";
                    _instance = FindObjectOfType(typeof(ItemLevelStatsTable)) as ItemLevelStatsTable;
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

        LoadItemLevelStatsTable();
	}


    private obritia.Client.TableItemLevelStats _table;
    private MessageSerializer _serializer = new MessageSerializer();

    private void LoadItemLevelStatsTable()
    {
        // The null check makes the load a one-time step once it has succeeded.
        if (_table != null)
            return;

        System.IO.MemoryStream ItemEnchantMaterialTable = AssetBundleManager.Instance.getGameData("ItemLevelStatsTable");

        try
        {
            // A wrong type or an exception leaves _table null; the exception is discarded.
            _table = _serializer.Deserialize(ItemEnchantMaterialTable, null, typeof(obritia.Client.TableItemLevelStats)) as obritia.Client.TableItemLevelStats;
        }
        catch
        {
        }
    }
    #region 아이템 스탯

    // 최대공격력, 최소공격력, 방어력, 체력
    private float GetGradeFactorMinVal(TorchItemDef.ItemData.Grade grade)
    {
        // The min factor climbs 0.12 per grade from 0.7 at NORMAL to 1.3 at ANCIENT; any other
        // grade keeps 1.0.
        float factor = 1.0f;

        switch (grade)
        {
            case TorchItemDef.ItemData.Grade.NORMAL:
                factor = 0.7f;
                break;
            case TorchItemDef.ItemData.Grade.MAGIC:
                factor = 0.82f;
                break;
            case TorchItemDef.ItemData.Grade.RARE:
                factor = 0.94f;
                break;
            case TorchItemDef.ItemData.Grade.EPIC:
                factor = 1.06f;
                break;
            case TorchItemDef.ItemData.Grade.LEGEND:
                factor = 1.18f;
                break;
            case TorchItemDef.ItemData.Grade.ANCIENT:
                factor = 1.3f;
                break;
        }

        return factor;
    }

	// 최대공격력, 최소공격력, 방어력, 체력
    private float GetGradeFactorMaxVal(TorchItemDef.ItemData.Grade grade)
    {
        // The max factor is 0.3 above the min factor for each listed grade, from 1.0 at NORMAL to
        // 1.6 at ANCIENT; any other grade keeps 1.0.
        float factor = 1.0f;

        switch (grade)
        {
            case TorchItemDef.ItemData.Grade.NORMAL:
                factor = 1.0f;
                break;
            case TorchItemDef.ItemData.Grade.MAGIC:
                factor = 1.12f;
                break;
            case TorchItemDef.ItemData.Grade.RARE:
                factor = 1.24f;
                break;
            case TorchItemDef.ItemData.Grade.EPIC:
                factor = 1.36f;
                break;
            case TorchItemDef.ItemData.Grade.LEGEND:
                factor = 1.48f;
                break;
            case TorchItemDef.ItemData.Grade.ANCIENT:
                factor = 1.6f;
                break;
        }

        return factor;
    }

    // 옷에 따른 방어력 보정 수치
    private float GetClothFactor(TorchItemDef.ItemData itemData)
    {
        // Only the four cloth slots reduce armor; every other category keeps 1.0, and gloves and
        // boots share 0.175 through the fall-through case.
        float factor = 1.0f;

        switch (itemData.category)
        {
			case TorchItemDef.ItemCategory.Cloth_Body:	factor *= 0.40f;	break;
			case TorchItemDef.ItemCategory.Cloth_Hair:	factor *= 0.25f;	break;
			case TorchItemDef.ItemCategory.Cloth_Gloves:
			case TorchItemDef.ItemCategory.Cloth_Boots:		factor *= 0.175f;	break;
        }

        return factor;
    }
	
    // 공격력
	public void GetAttack(TorchItemDef.ItemData itemData, int itemLevel, ref uint minAttack, ref uint maxAttack)
	{
		// Item levels are 1-based and clamp to the table length: with 50 records, level 60 reads
		// records[49].
		if(itemLevel >= _table.records.Count)
			itemLevel = _table.records.Count;
		
		uint tableAttack = _table.records[itemLevel - 1].attack;
		
        // Both results round half away from zero: a table attack of 100 on a RARE item gives 94
        // and 124.
        minAttack =  (uint)Math.Round(tableAttack * GetGradeFactorMinVal(itemData.grade), 0, MidpointRounding.AwayFromZero );
        maxAttack = (uint)Math.Round(tableAttack  * GetGradeFactorMaxVal(itemData.grade), 0, MidpointRounding.AwayFromZero );
	}
	
    /// <summary>
    /// Computes both bounds through GetAttack and returns only the minimum.
    /// </summary>
    public uint GetMinAttack(TorchItemDef.ItemData itemData, uint itemLevel)
    {
        uint ret = 0;
		uint maxAttack = 0;
		
		GetAttack(itemData, (int)itemLevel, ref ret, ref maxAttack);

        return ret;
    }
	
    /// <summary>
    /// Computes both bounds through GetAttack and returns only the maximum.
    /// </summary>
    public uint GetMaxAttack(TorchItemDef.ItemData itemData, uint itemLevel)
    {
        uint ret = 0;
		uint minAttack = 0;

        GetAttack(itemData, (int)itemLevel, ref minAttack, ref ret);

        return ret;
    }

    // 방어력		
    public uint GetArmor(TorchItemDef.ItemData itemData, uint itemLevel)
    {
		if(itemLevel >= _table.records.Count)
			itemLevel = (uint)_table.records.Count;
		
        uint tableArmor = _table.records[(int)itemLevel - 1].armor;

        // For example, a table armor of 200 on a RARE body cloth gives 200 × 0.94 × 0.4 = 75.2,
        // which rounds to 75.
        uint armor = (uint)Math.Round( tableArmor * GetGradeFactorMinVal(itemData.grade) * GetClothFactor(itemData), 0, MidpointRounding.AwayFromZero );

        return armor;		
    }

    // 체력
    public uint GetHP(TorchItemDef.ItemData itemData, uint itemLevel)
    {
		if(itemLevel >= _table.records.Count)
			itemLevel = (uint)_table.records.Count;
		
        uint tableHP = _table.records[(int)itemLevel - 1].hp;

        // HP depends on the level alone; the table value is already whole, so rounding returns it
        // as is.
        uint hp = (uint)Math.Round((float)tableHP, 0, MidpointRounding.AwayFromZero );

        return hp;
    }
	
	
	// PVP공격력
    public uint GetPVPAttackArmor(TorchItemDef.ItemData itemData, uint itemLevel)
    {
		if(itemLevel >= _table.records.Count)
			itemLevel = (uint)_table.records.Count;
		
        uint tablePVPAttackArmor = _table.records[(int)itemLevel - 1].pvp_attack;

        // Only the level matters here; the table value is returned as it is.
        uint pvp_attack = (uint)Math.Round((float)tablePVPAttackArmor, 0, MidpointRounding.AwayFromZero );

        return pvp_attack;		
    }

	
	// 전속성 공격력        
    public uint GetAllElemAttack(TorchItemDef.ItemData itemData, uint itemLevel)
    {
		if(itemLevel >= _table.records.Count)
			itemLevel = (uint)_table.records.Count;
		
        uint tableElemAttack = _table.records[(int)itemLevel - 1].elem_attack;

        // Only the level matters here; the table value is returned as it is.
        uint elemAttack = (uint)Math.Round((float)tableElemAttack, 0, MidpointRounding.AwayFromZero );

        return elemAttack;		
    }

    #endregion
}
