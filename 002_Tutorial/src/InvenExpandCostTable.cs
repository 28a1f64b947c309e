/*
 * Loads the bag expansion cost table and maps a current bag size to the next size and its gold and
 * gem price. Awake makes the first load attempt. If that attempt left the table null, GetRecord
 * tries again on each call and then picks the first record whose curSize is larger than the given
 * size. GetExpandCost turns that record into out values and a success flag.
 */
using UnityEngine;
using System.IO;

using obritia.Client;

//
// 가방 확장 비용 Loader
//
public class InvenExpandCostTable : MonoBehaviour
{
    /// <summary>
    /// Null until a load succeeds, and it also serves as the loaded flag that
    /// LoadInvenExpandCostTable checks.
    /// </summary>
    private TableInvenExpandCost _table = null;
    private MessageSerializer _serializer = new MessageSerializer();

    private static InvenExpandCostTable _instance = null;
    public static InvenExpandCostTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (InvenExpandCostTable)FindObjectOfType(typeof(InvenExpandCostTable));
                if (_instance == null)
                {
                    GameObject data = new GameObject();
                    data.AddComponent<InvenExpandCostTable>();
                    data.name = "InvenExpandCostTable";
                    _instance = (InvenExpandCostTable)FindObjectOfType(typeof(InvenExpandCostTable));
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
        _instance = this;
        GameObject.DontDestroyOnLoad(this.gameObject);
        GameObject.DontDestroyOnLoad(this);
        LoadInvenExpandCostTable();
    }

    private void LoadInvenExpandCostTable()
    {
        if (_table != null) return; // Skip

        MemoryStream rd = AssetBundleManager.Instance.getGameData("InvenExpandCostTable");
        try
        {
            // Exceptions are swallowed and leave _table null, so each later GetRecord call repeats
            // the load attempt.
            _table = (TableInvenExpandCost)_serializer.Deserialize(rd, null, typeof(TableInvenExpandCost));
        }
        catch { }
    }

    // 확장 테이블 에서, 현재의 크기에 알맞은 'record'를 검색한다.
    private TableInvenExpandCost.Record GetRecord(uint curSize)
    {
        LoadInvenExpandCostTable();
        if (_table == null) return null;

        // Records are read in stored order, so this returns the smallest larger size only if the
        // records ascend by curSize. Example: with entries 40, 60 and 80 and a current size of 60,
        // the strict test rejects 40 and 60 and returns 80; a size of 80 or more gives null.
        foreach (TableInvenExpandCost.Record r in _table.records)
        {
            if (curSize < r.curSize)
                return r;
        }
        return null;
    }

    /// <summary>
    /// Returns false with all outputs set to zero when there is no larger size or no table.
    /// Otherwise nextSize is the record's curSize, which is the size the bag grows to.
    /// </summary>
    public bool GetExpandCost(uint curMaxSize, out uint nextSize, out uint goldCost, out uint gemCost)
    {
        TableInvenExpandCost.Record info = GetRecord(curMaxSize);
        if (info == null)
        {
            nextSize = 0;
            goldCost = 0;
            gemCost = 0;
            return false;
        }
        else
        {
            nextSize = info.curSize;
            goldCost = info.costGold;
            gemCost = info.costGem;
            return true;
        }
    }
}
