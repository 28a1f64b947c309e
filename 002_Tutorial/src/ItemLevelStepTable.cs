/*
 * Keeps one component alive across scene loads that maps an item level to a level step through a
 * table of inclusive level ranges. The enchant, repair and sell cost tables call GetItemLevelStep
 * to choose the index of their own record.
 */
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;
using obritia.Client;
using obritia.Common;

public class ItemLevelStepTable : MonoBehaviour
{
	private static ItemLevelStepTable _instance = null;
    public static ItemLevelStepTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ItemLevelStepTable)) as ItemLevelStepTable;
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<ItemLevelStepTable>();
                    go.name = "ItemLevelStepTable";
                    _instance = FindObjectOfType(typeof(ItemLevelStepTable)) as ItemLevelStepTable;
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

        LoadItemLevelStepTable();
	}

    private obritia.Client.TableItemLevelStep _table;
    private MessageSerializer _serializer = new MessageSerializer();

    private void LoadItemLevelStepTable()
    {
        if (_table != null)
            return;

        System.IO.MemoryStream itemEnchantLevelExpTable = AssetBundleManager.Instance.getGameData("ItemLevelStepTable");
        try
        {
            // A wrong type or an exception leaves _table null, and the next GetItemLevelStep call
            // tries again.
            _table = _serializer.Deserialize(itemEnchantLevelExpTable, null, typeof(obritia.Client.TableItemLevelStep)) as obritia.Client.TableItemLevelStep;
        }
        catch
        {
        }
    }

    public uint GetItemLevelStep(uint itemLevel)
    {
        // Tries the load again on each call; once the table is loaded this returns at once.
        LoadItemLevelStepTable();
        foreach (TableItemLevelStep.Record rec in _table.records)
        {
            // The first record whose inclusive range holds the level wins: with ranges 1–10 as
            // step 0 and 11–20 as step 1, level 15 gives 1.
            if (rec.minLevel <= itemLevel && itemLevel <= rec.maxLevel)
            {
                return rec.itemLevelStep;
            }
        }

        // A level outside every range falls back to step 0.
        return 0;
    }
}
