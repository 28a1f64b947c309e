/*
 * Splits one CSV text into named tables and can write them back out as CSV. The constructors call
 * init, which uses the base reader's ReadRow to walk the text. A first-column "##Name" row starts
 * a table, "//" rows are skipped, and the first row of each table can be dropped as a header.
 * Tables live in _tableMap, keyed by name. Callers can replace tables, merge in another reader's
 * tables, or append every table to a string with FlushToString.
 */
using Com.StellmanGreene.CSVReader;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PridaRix
{
    public class CSVTableReader : CSVReader
    {
        /// <summary>
        /// Table name to its rows, each row holding the values ReadRow returned for it.
        /// </summary>
        Dictionary<string, List<List<object>>> _tableMap = new Dictionary<string, List<List<object>>>();

        /// <summary>
        /// Splits on commas or tabs and drops each table's first row as a header.
        /// </summary>
        public CSVTableReader(string csvData) : base(csvData, CSVReader.Seperator.COMMA_OR_TAB)
        {
            init(true);
        }

        public CSVTableReader(string csvData, bool ignoreHeaderRow, CSVReader.Seperator sep) : base(csvData, sep)
        {
            init(ignoreHeaderRow);
        }

        /// <summary>
        /// Reads until ReadRow returns null, then saves the table still being filled.
        /// </summary>
        void init(bool ignoreHeaderRow)
        {
            List<List<object>> curTable = new List<List<object>>();
            int rowCount = 0;
            string curTableName = string.Empty;
            while (true)
            {
                List<object> dataRow = ReadRow();
                if (dataRow == null)
                {
                    savePrevTable(curTableName, ref curTable);
                    break;
                }
                if (dataRow.Count == 0)
                    continue;

                // Formats the first value as text so that marker checks work whatever object type
                // ReadRow produced.
                var firstCol = string.Format("{0}", dataRow[0]);
                if (firstCol.StartsWith("//"))
                {
                    continue;
                }
                else if (firstCol.StartsWith("##"))
                {
                    savePrevTable(curTableName, ref curTable);
                    // Resets the count so the next table's first row is treated as its header.
                    rowCount = 0;
                    curTableName = firstCol.Substring(2);
                    continue;
                }
                // The first non-marker row after a "##" line is skipped when ignoreHeaderRow is
                // true.
                if (++rowCount == 1 && ignoreHeaderRow)
                {
                    continue;
                }
                curTable.Add(dataRow);
            }
        }

        /// <summary>
        /// Stores the rows only under a non-empty name and then gives the caller a fresh list. A
        /// repeated table name makes Dictionary.Add throw.
        /// </summary>
        void savePrevTable(string tableName, ref List<List<object>> dataTable)
        {
            if (tableName.Length > 0)
            {
                _tableMap.Add(tableName, dataTable);
                dataTable = new List<List<object>>();    
            }
        }

        /// <summary>
        /// Returns null for an unknown name. Otherwise it returns the stored list itself, so edits
        /// to it change this reader.
        /// </summary>
        public List<List<object>> GetTable(string tableName)
        {
            if (_tableMap.ContainsKey(tableName) == false)
                return null;

            return _tableMap[tableName];
        }

        /// <summary>
        /// Adds a table, or replaces an existing one of that name.
        /// </summary>
        public void SetTable(string tableName, List<List<object>> dataTable)
        {
            _tableMap[tableName] = dataTable;
        }

        public void FlushToString(ref string csvString)
        {
            foreach (var kvp in _tableMap)
            {
                var tableName = kvp.Key;
                var dataTable = kvp.Value;

                AddTableToString(tableName, dataTable, ref csvString);
            }
        }

        /// <summary>
        /// Appends rows to tables that share a name and adopts the other reader's list for new
        /// names. Both readers then reference the same list.
        /// </summary>
        public void Merge(CSVTableReader reader)
        {
            foreach (var kvp in reader._tableMap)
            {
                var tableName = kvp.Key;
                var dataTable = kvp.Value;
                if (_tableMap.ContainsKey(tableName))
                {
                    _tableMap[tableName].AddRange(dataTable);
                }
                else
                {
                    _tableMap.Add(tableName, dataTable);
                }
            }
        }

        /// <summary>
        /// Writes the "##" marker, then each row as comma-joined values ending in NEWLINE. Header
        /// rows dropped while reading are not written back, and an empty row writes nothing.
        /// </summary>
        void AddTableToString(string tableName, List<List<object>> dataTable, ref string csvString)
        {
            csvString += string.Format("##{0}\r\n", tableName);
            foreach (List<object> dataRow in dataTable)
            {
                int idx = 0;
                foreach (object data in dataRow)
                {
                    csvString += string.Format("{0}", data);
                    if (++idx == dataRow.Count)
                    {
                        csvString += NEWLINE;
                    }
                    else
                    {
                        csvString += ",";
                    }
                }
            }
        }
    }
}
