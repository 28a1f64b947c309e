/*
 * Builds item definitions from the "ItemDataTable" game data, loaded through AssetBundleManager
 * and deserialized with MessageSerializer. The results are kept in static fields. GetItemData
 * fills the _items hashtable on first use and then looks items up by id. GetSetItemData rebuilds
 * the shared _setItems list on every call, keeping only records that match a set id and a
 * character class. Clear drops the id table, so the next lookup reloads it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using obritia.Client;

namespace PridaRix
{
    class JDItemTable
    {
        /// <summary>
        /// Item id to ItemData. It stays null until first use or after Clear.
        /// </summary>
        public static Hashtable _items = null;
        /// <summary>
        /// One list is reused by every set query, so each call replaces what earlier callers
        /// received.
        /// </summary>
        public static List<TorchItemDef.ItemData> _setItems = null;

        private static MessageSerializer _serializer = new MessageSerializer();

        /// <summary>
        /// The table is created before loading. If deserialization fails it stays empty, and it is
        /// not reloaded until Clear is called.
        /// </summary>
        public static TorchItemDef.ItemData GetItemData(uint id)
        {
            if (_items == null)
            {
                _items = new System.Collections.Hashtable();
                CreateItemDataTable();
            }

            // A missing id makes the Hashtable indexer return null.
            return (TorchItemDef.ItemData)_items[id];
        }

        public static List<TorchItemDef.ItemData> GetSetItemData(uint setId, TorchItemDef.CharClass classType)
        {
            CreateSetItemDataTable(setId, classType);
            return _setItems;
        }

        /// <summary>
        /// Resets only the id table. _setItems is left as it is.
        /// </summary>
        public static void Clear()
        {
            _items = null;
        }

        public static void CreateItemDataTable()
        {
            if(_items == null) {
                _items = new Hashtable();
            }

            // Reads the game data again on each call, so each build reflects the current asset.
            MemoryStream stream = AssetBundleManager.Instance.getGameData("ItemDataTable");
            TableItemData pTable;
            try
            {
                pTable = _serializer.Deserialize(stream, null, typeof (TableItemData)) as TableItemData;
            }
            catch
            {
                // Any deserialization error leaves the table as it was and ends the build without
                // reporting it.
                return;
            }

            foreach (TableItemData.Record record in pTable.records)
            {
                TorchItemDef.ItemData item = new TorchItemDef.ItemData();
                item.id = (uint)record.itemType;
                item.name = record.itemName;
                item.subGrade = record.subGrade;
                item.setId = record.setId;
                item.grade = (TorchItemDef.ItemData.Grade)record.grade;
                item.category = (TorchItemDef.ItemCategory)record.category;
                item.level = (int)record.itemLevel;
                item.req = new TorchItemDef.ItemReqs();
                item.req.classReq = (TorchItemDef.CharClass)record.classType;
                item.req.levelReq = (int)record.itemLevelReq;
                item.maxStackSize = (int)record.maxStackSize;
                // Any nonzero hideInven value counts as hidden.
                item.hideInven = (record.hideInven == 0 ? false : true);

                // Two records with the same itemType make Hashtable.Add throw.
                _items.Add(item.id, item);
            }
        }

        public static void CreateSetItemDataTable(uint setId, TorchItemDef.CharClass classType)
        {
            if (_setItems == null)
            {
                _setItems = new List<TorchItemDef.ItemData>();
            }

            // Cleared first, so a failed load returns an empty list.
            _setItems.Clear();

            MemoryStream stream = AssetBundleManager.Instance.getGameData("ItemDataTable");
            TableItemData pTable;
            try
            {
                pTable = _serializer.Deserialize(stream, null, typeof(TableItemData)) as TableItemData;
            }
            catch
            {
                return;
            }

            foreach (TableItemData.Record record in pTable.records)
            {
                // Both the set id and the character class must match. For example, setId 5 with
                // class X keeps only set-5 records whose classType maps to X.
                if (record.setId.Equals(setId) && ((TorchItemDef.CharClass)record.classType).Equals(classType))
                {
                    TorchItemDef.ItemData item = new TorchItemDef.ItemData();
                    item.id = (uint)record.itemType;
                    item.name = record.itemName;
                    item.subGrade = record.subGrade;
                    item.setId = record.setId;
                    item.grade = (TorchItemDef.ItemData.Grade)record.grade;
                    item.category = (TorchItemDef.ItemCategory)record.category;
                    item.level = (int)record.itemLevel;
                    item.req = new TorchItemDef.ItemReqs();
                    item.req.classReq = (TorchItemDef.CharClass)record.classType;
                    item.req.levelReq = (int)record.itemLevelReq;
                    item.maxStackSize = (int)record.maxStackSize;
                    item.hideInven = (record.hideInven == 0 ? false : true);

                    _setItems.Add(item); 
                }
            }
        }
    }
}
