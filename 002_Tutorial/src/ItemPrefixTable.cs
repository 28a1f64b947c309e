/*
 * Keeps one component alive across scene loads that builds a dictionary from prefix type to
 * display text, turning each record's key string into text through TorchStringTable while loading.
 * GetPrefix loads on demand and returns an empty string for unknown types. RebuildTable clears the
 * dictionary and loads it again so that text changed while the game runs is picked up.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;
using obritia.Client;
using obritia.Common;


public class ItemPrefixTable : MonoBehaviour
{
	private static ItemPrefixTable _instance = null;
    public static ItemPrefixTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ItemPrefixTable)) as ItemPrefixTable;
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<ItemPrefixTable>();
                    go.name = "ItemPrefixTable";
                    _instance = FindObjectOfType(typeof(ItemPrefixTable)) as ItemPrefixTable;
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
		// Registers itself, keeps the object across scene changes and builds the dictionary at
		// once.
		_instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        LoadItemPrefixTable();
	}

    /// <summary>
    /// An empty dictionary counts as not loaded, which is what the guard in LoadItemPrefixTable
    /// checks.
    /// </summary>
    private Dictionary<uint, string> _table = new Dictionary<uint, string>();
    private MessageSerializer _serializer = new MessageSerializer();

    private void LoadItemPrefixTable()
    {
        if (_table.Count > 0)
            return;

        System.IO.MemoryStream itemPrefixTable = AssetBundleManager.Instance.getGameData("ItemPrefixTable");
        obritia.Client.TableItemPrefix table = null;

        try
        {
            table = _serializer.Deserialize(itemPrefixTable, null, typeof(obritia.Client.TableItemPrefix)) as obritia.Client.TableItemPrefix;
        }
        catch
        {
            // Leaves the dictionary empty, so the next GetPrefix call tries the load again.
            return;
        }

        foreach (TableItemPrefix.Record record in table.records)
        {
            // A duplicate prefixType makes Dictionary.Add throw, leaving the entries added so far
            // in place.
            _table.Add(record.prefixType, TorchStringTable.Instance.GetString(record.keyString, true));
        }
    }

    public string GetPrefix(uint prefixType)
    {
        LoadItemPrefixTable();

        // An unknown prefix type gives an empty string rather than an exception.
        if (!_table.ContainsKey(prefixType))
            return string.Empty;

        return _table[prefixType];
    }

    // 진행중에 수정이 일어나면 전체 테이블 다시 빌드 해줌
    public void RebuildTable()
    {
        // Clearing first is needed; otherwise the Count guard would skip the reload.
        _table.Clear();
        LoadItemPrefixTable();
    }
}
