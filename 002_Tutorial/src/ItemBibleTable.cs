/*
 * Loads the item catalogue records from game data once and answers lookups by category number. A
 * lazily created singleton survives scene loads. Awake clears the record list and calls Init,
 * which deserializes the "ItemBibleTable" stream into that list. Each query walks the list in
 * stored order, so the first record of a category decides its layout, pattern and item id.
 * GetItemIndexList gathers the ids from all records of a category.
 */
using UnityEngine;
using System.Collections.Generic;
using obritia.Client;
using TorchItemDef;

public class ItemBibleTable : MonoBehaviour
{
    #region singleton
    private static ItemBibleTable _instance = null;
    public static ItemBibleTable Instance
    {
        get
        {
            // Uses an existing component if one is in the scene. Only when none is found is a new
            // GameObject built, and adding the component runs Awake, which assigns the instance.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ItemBibleTable)) as ItemBibleTable;
                if (_instance == null)
                {
                    GameObject tableMgrObject = new GameObject();
                    tableMgrObject.AddComponent<ItemBibleTable>();
                    tableMgrObject.name = "ItemBibleTable";
                    _instance = FindObjectOfType(typeof(ItemBibleTable)) as ItemBibleTable;
                }
            }
            return _instance;
        }
    }
    public static void DestroyInstance()
    {
        if (null != _instance)
        {
            // Destroys the whole host object, so the next Instance access builds a fresh one and
            // reloads the table.
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }
    #endregion singleton

    /// <summary>
    /// Stays empty if deserialization fails, and then every query returns 0, null or an empty list.
    /// </summary>
    private System.Collections.Generic.List<TableItemBible.Record> _list = new List<TableItemBible.Record>();
    MessageSerializer _serializer = new MessageSerializer();

    public enum LayoutType
    {
        /// <summary>
        /// GetSetItem compares record layouts against SetLayout (1); ItemLayout takes the value 2.
        /// </summary>
        SetLayout = 1,
        ItemLayout
    }

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        _list.Clear();

        Init();
    }

    //--------------------------------------------
    // container initialize
    //--------------------------------------------
    public void Init()
    {
        // The list is cleared in Awake, so the first call loads it and later calls return at once.
        if (_list.Count > 0)
            return;

        System.IO.MemoryStream iStream = AssetBundleManager.Instance.getGameData("ItemBibleTable");
        TableItemBible packet = null;
        try
        {

            packet = _serializer.Deserialize(iStream, null, typeof(TableItemBible)) as TableItemBible;

        }
        catch
        {
            // Any deserialization error leaves the empty list in place instead of throwing.
            return;
        }

        _list = packet.records;
    }


    /// <summary>
    /// 아이템 도감의 총 탭의 개수를 리턴한다.
    /// </summary>
    /// <returns></returns>
    public int GetTotalTabNum()
    {
        // Counts consecutive categories from 1 until one has no record or has a layout of 0. With
        // categories 1, 2 and 4 present, the loop stops at 3 and returns 2.
        int categoryIndex = 1;
        while (GetLayoutIndex(categoryIndex) != 0)
        {
            categoryIndex++;
        }

        return categoryIndex - 1;
    }

    /// <summary>
    /// 각 카테고리 넘버 별로 레이아웃 타입을 반환한다.
    /// </summary>
    /// <param name="categoryNum"></param>
    /// <returns></returns>
    public uint GetLayoutIndex(int categoryNum)
    {
        // Returns the layout of the first record for the category, or 0 when there is none;
        // GetTotalTabNum reads that 0 as the end of the tabs.
        foreach (TableItemBible.Record record in _list)
        {
            if ((int)record.category == categoryNum)
                return (uint)record.layout;
        }
        return 0;
    }
    /// <summary>
    /// 각 카데고리 넘버별로 SetPattern 번호를 반환한다.
    /// </summary>
    /// <param name="categoryNum"></param>
    /// <returns></returns>
    public uint GetPatternIndex(int categoryNum)
    {
        foreach (TableItemBible.Record record in _list)
        {
            if ((int)record.category == categoryNum)
                return (uint)record.setPattern;
        }
        return 0;
    }
    /// <summary>
    /// 각 카데고리 넘버별로 표시할 아이템의 ResID를 반환한다.
    /// </summary>
    /// <param name="categoryNum"></param>
    /// <returns></returns>
    public uint GetItemIndex(int categoryNum)
    {
        foreach (TableItemBible.Record record in _list)
        {
            if ((int)record.category == categoryNum)
                return (uint)record.layoutArg;
        }
        return 0;
    }
    /// <summary>
    /// 각 카데고리 넘버별로 표시할 세트의 레코드를 반환한다.
    /// </summary>
    /// <param name="categoryNum"></param>
    /// <returns></returns>
    public TableItemBible.Record GetSetItem(int categoryNum)
    {
        foreach (TableItemBible.Record record in _list)
        {
            // Unlike the other lookups, records of other layouts are skipped, so this returns the
            // first set-layout record of the category, or null.
            if ((int)record.category == categoryNum && record.layout == (uint)LayoutType.SetLayout)
                return record;
        }
        return null;
    }

    /// <summary>
    /// 각 카데고리 넘버별로 표시할 아이템의 ResID 목록을 반환한다.
    /// </summary>
    /// <param name="categoryNum"></param>
    /// <returns></returns>
    public List<uint> GetItemIndexList(int categoryNum)
    {
        List<uint> itemIndexList = new List<uint>();
        foreach (TableItemBible.Record record in _list)
        {
            // Takes layoutArg from every record of the category in table order; an unknown
            // category gives an empty list, never null.
            if ((int)record.category == categoryNum)
                itemIndexList.Add(record.layoutArg);
        }
        return itemIndexList;
    }
}
