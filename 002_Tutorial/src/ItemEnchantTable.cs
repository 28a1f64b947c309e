/*
 * Keeps one component alive across scene loads that loads three enchant tables (level exp, cost,
 * material) from game data and answers enchant queries from them. Each lookup first turns the item
 * level into a level step through ItemLevelStepTable and uses that step as the index into the
 * matching table's records. Jewels and seals take their own branches: jewels read a single jewel
 * value, and seals use a quarter of each exp threshold. A failed load is swallowed and leaves that
 * table's field null.
 */
using System;
using System.Linq;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;
using obritia.Client;
using obritia.Common;

public class ItemEnchantTable : MonoBehaviour
{
	/// <summary>
	/// Backing field for Instance, set either by Awake or by the getter below.
	/// </summary>
	private static ItemEnchantTable _instance = null;
    public static ItemEnchantTable Instance
    {
        get
        {
            if (_instance == null)
            {
                // Looks for an existing component in the scene first; if none exists, a new
                // GameObject gets the component, its Awake assigns _instance and loads the tables,
                // and the second FindObjectOfType picks it up.
                _instance = FindObjectOfType(typeof(ItemEnchantTable)) as ItemEnchantTable;
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<ItemEnchantTable>();
                    go.name = "ItemEnchantTable";
                    _instance = FindObjectOfType(typeof(ItemEnchantTable)) as ItemEnchantTable;
                }
            }

            return _instance;
        }
    }
	
    /// <summary>
    /// Destroys the host object and clears the field, so the next Instance access creates a fresh
    /// component and loads the tables again.
    /// </summary>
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
		// Registers itself before loading, keeps the object across scene changes, then loads the
		// three tables in this order.
		_instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        LoadItemEnchantLevelExpTable();
        LoadItemEnchantCostTable();
        LoadItemEnchantMaterialTable();
	}


    /// <summary>
    /// Null until LoadItemEnchantLevelExpTable succeeds.
    /// </summary>
    private obritia.Client.TableItemEnchantLevelExp _tableLevelExp = null;
    private MessageSerializer _serializer = new MessageSerializer();

    private void LoadItemEnchantLevelExpTable()
    {
        // The null check makes the load a one-time step once it has succeeded.
        if (_tableLevelExp != null)
            return;

        System.IO.MemoryStream itemEnchantLevelExpTable = AssetBundleManager.Instance.getGameData("ItemEnchantLevelExpTable");
        try
        {
            // The as-cast yields null if the result is of another type, and any exception is
            // caught with no action, so the field stays null in both cases.
            _tableLevelExp = _serializer.Deserialize(itemEnchantLevelExpTable, null, typeof(obritia.Client.TableItemEnchantLevelExp)) as obritia.Client.TableItemEnchantLevelExp;
        }
        catch
        {
        }
    }
    private obritia.Client.TableItemEnchantCost _tableCost = null;

    private void LoadItemEnchantCostTable()
    {
        if (_tableCost != null)
            return;

        System.IO.MemoryStream ItemEnchantCostTable = AssetBundleManager.Instance.getGameData("ItemEnchantCostTable");

        try
        {
            _tableCost = _serializer.Deserialize(ItemEnchantCostTable, null, typeof(obritia.Client.TableItemEnchantCost)) as obritia.Client.TableItemEnchantCost;
        }
        catch
        {
        }
    }
    private obritia.Client.TableItemEnchantMaterial _tableMat;

    private void LoadItemEnchantMaterialTable()
    {
        if (_tableMat != null)
            return;

        System.IO.MemoryStream ItemEnchantMaterialTable = AssetBundleManager.Instance.getGameData("ItemEnchantMaterialTable");

        try
        {
            _tableMat = _serializer.Deserialize(ItemEnchantMaterialTable, null, typeof(obritia.Client.TableItemEnchantMaterial)) as obritia.Client.TableItemEnchantMaterial;
        }
        catch
        {
        }
    }

    // 해당 아이템 레벨에서 강화레벨에 필요한 최소 exp.
    public uint GetMinExp(TorchItemDef.ItemData itemData, uint itemLevel, uint enchantLevel)
    {
        // Level 0 needs no exp, and returning here also keeps enchantLevel - 1 below from indexing
        // before the first entry.
        if (enchantLevel == 0)
            return 0;


        uint itemLevelStep = ItemLevelStepTable.Instance.GetItemLevelStep(itemLevel);
        TableItemEnchantLevelExp.Record record = _tableLevelExp.records[(int)itemLevelStep];

        // 보석
        if (itemData.IsJewel())
        {
            // Jewels have a single enchant step, so their threshold is jewelExp1 whatever
            // enchantLevel is.
            return record.jewelExp1;
        }
		
		// Clamps to the table length so the last entry is used past the end: with 10 entries,
		// enchantLevel 12 becomes 10 and reads exps[9].
		if(enchantLevel >= record.exps.Count)
			enchantLevel = (uint)record.exps.Count;
		
        // Seals need a quarter of the normal threshold, truncated: 1000 gives 250, and 1001 also
        // gives 250.
        if (itemData.IsSeal())
            return (uint)((float)record.exps[(int)enchantLevel - 1] * 0.25f);

        // exps[n - 1] holds the minimum exp for enchant level n.
        uint expOfEnchantLevel = record.exps[(int)enchantLevel - 1];

        return expOfEnchantLevel;
    }

    // 해당 아이템 레벨에서 해당 exp가 몇한인지 확인
    public uint GetEnchantLevel(TorchItemDef.ItemData itemData, uint itemLevel, uint exp)
    {
        // Works as the inverse of GetMinExp: it walks the thresholds and returns how many of them
        // exp has reached. With exps {100, 300, 600}, exp 350 first falls short at index 2 and
        // returns 2; exp 600 passes all three and returns 3.
        uint itemLevelStep = ItemLevelStepTable.Instance.GetItemLevelStep(itemLevel);
        TableItemEnchantLevelExp.Record record = _tableLevelExp.records[(int)itemLevelStep];

        // 보석은 1개
        if (itemData.IsJewel())
        {
            // Jewels can only be at level 0 or 1.
            if (exp >= record.jewelExp1)
                return 1;

            return 0;
        }

        for (int i = 0; i < record.exps.Count; i++)
        {
            uint exp2 = record.exps[i];

            // Seal thresholds are scaled per entry, so {100, 300, 600} is checked as {25, 75,
            // 150}.
            if (itemData.IsSeal())
                exp2 = (uint)((float)exp2 * 0.25f);

            if (exp < exp2)
            {


                return (uint)i;
            }
        }

        // Reached only when exp meets every threshold, giving the highest level the record
        // defines.
        return (uint)record.exps.Count;
    }

    // itemData의 grade에 따라 7단계 (0~6) 구분
    public uint GetMaxEnchantLevel(TorchItemDef.ItemData itemData)
    {
        // Jewels can be enchanted exactly once.
        if (itemData.IsJewel())
            return 1;

        TorchItemDef.ItemData.Grade grade = itemData.grade;
        if (grade == TorchItemDef.ItemData.Grade.NORMAL)
            return 0;

        // Grades above ANCIENT are moved down one step before scaling, so they share the next
        // lower grade's cap.
        if (grade > TorchItemDef.ItemData.Grade.ANCIENT)
            grade = grade - 1;

        // The cap is (grade value + 1) × 5; for a grade whose enum value is 2, that is 3 × 5 = 15.
        uint ret = (uint)grade + 1;
        ret *= 5;

        return ret;
    }

    // 재료아이템으로서 enchant아이템에 제공하는 경험치
    public uint GetMaterialExp(TorchItemDef.ItemData itemData, ItemInfo itemInfo)
    {
        // Material exp is baseFactor times the jewel factor or the grade factor of the material's
        // level step, plus exp inherited from the material's own enchanting, then raised by any
        // enchant-exp option for non-jewels.
        uint itemLevel = itemInfo.itemLevel;

        uint itemLevelStep = ItemLevelStepTable.Instance.GetItemLevelStep(itemLevel);
        TableItemEnchantMaterial.Record record = _tableMat.records[(int)itemLevelStep];

        uint ret = 0;

        if (itemData.IsJewel())
        {
            ret = (uint)record.baseFactor * (uint)record.jewelFactor;
        }
        else
        {
            // gradeFactors is indexed by the grade's numeric enum value.
            ret = (uint)record.baseFactor * (uint)record.gradeFactors[(int)itemData.grade];
        }

        uint inheritExp = GetMaterialInheritExp(itemData, itemInfo);
        ret += inheritExp;

        // 재료일때 상승한 경험치 적용
        if (!itemData.IsJewel())
        {
			// The option value is per mille and is applied after the inherited exp is added, so it
			// raises both: 150 turns 1000 into 1000 × 1.15 = 1150.
			int addMatExpPer = TorchItemDef.ItemData.GetOptionVal(itemInfo, TorchItemDef.ItemData.OptionName.ADD_ENCHANT_EXP_PER);
	        if(addMatExpPer > 0)
			{
				ret = (uint)((float)ret * (1f + (float)addMatExpPer / 1000f));
			}
        }
		
        return ret;
    }


    // 재료아이템의 경험치 상승은 지금 경험치의 0~45% 상승. 강화레벨별.
    private uint GetMaterialInheritExp(TorchItemDef.ItemData itemData, ItemInfo itemInfo)
    {
        // Unenchanted materials pass on none of their exp.
        if (itemInfo.enchantLevel > 0)
        {
            uint itemLevelStep = ItemLevelStepTable.Instance.GetItemLevelStep(itemInfo.itemLevel);

            // The share starts at 0.15 at level 1 and grows 0.02 per level until it is capped at
            // 0.45 from level 16 (0.15 + 15 × 0.02). At level 5 it is 0.23, so 1000 exp passes on
            // 230.
            float factor = 0.15f + ((float)itemInfo.enchantLevel - 1.0f) * 0.02f;
            if (factor >= 0.45f)
                factor = 0.45f;
            float inheritFactor = factor;

            uint inheritExp = (uint)((float)itemInfo.exp * inheritFactor);

            return inheritExp;
        }

        return 0;
    }

    public uint GetEnchantCost_Gold(TorchItemDef.ItemData itemData, uint itemLevel)
    {
        // Gold is baseFactor times the jewel or grade factor, rounded half away from zero, so 12.5
        // becomes 13.
        uint itemLevelStep = ItemLevelStepTable.Instance.GetItemLevelStep(itemLevel);
        TableItemEnchantCost.Record rec = _tableCost.records[(int)itemLevelStep];

        if (itemData.IsJewel())
            return (uint)Math.Round(rec.baseFactor * rec.jewelFactor, 0, MidpointRounding.AwayFromZero);

        return (uint)Math.Round(rec.baseFactor * rec.gradeFactors[(int)itemData.grade],0,MidpointRounding.AwayFromZero);
    }

}
