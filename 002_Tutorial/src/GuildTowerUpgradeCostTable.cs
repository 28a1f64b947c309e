/*
 * Loads the guild tower upgrade cost table once from the game data bundle and answers lookups by
 * level. Instance reuses a component already in the scene or creates a holder object for one.
 * Awake registers it, keeps it across scene loads and calls Init. GetUpgradeCostCount reports how
 * many records were loaded, and GetUpgradeCostInfo finds the one for a level.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

using obritia.Client;

public class GuildTowerUpgradeCostTable : MonoBehaviour
{
    /// <summary>
    /// An empty list means nothing is loaded yet, so Init only skips its work once records are
    /// present.
    /// </summary>
    private List<TableGuildTowerUpgradeCost.Record> _list = new List<TableGuildTowerUpgradeCost.Record>();
    private MessageSerializer _serializer = new MessageSerializer();

    private static GuildTowerUpgradeCostTable _instance = null;
    public static GuildTowerUpgradeCostTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (GuildTowerUpgradeCostTable)FindObjectOfType(typeof(GuildTowerUpgradeCostTable));

                if (_instance == null)
                {
                    GameObject data = new GameObject();
                    data.AddComponent<GuildTowerUpgradeCostTable>();
                    data.name = "GuildTowerUpgradeCostTable";
                    // AddComponent runs Awake immediately on the new active object, so Init has
                    // already run when this lookup returns.
                    _instance = (GuildTowerUpgradeCostTable)FindObjectOfType(typeof(GuildTowerUpgradeCostTable));
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Clearing _instance makes the next Instance access create a fresh loader that reads the table
    /// again.
    /// </summary>
    public static void DestroyInstance()
    {
        if (_instance != null)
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
        Init();
    }

    public void Init()
    {
        if (_list.Count > 0)
            return;

        MemoryStream rd = AssetBundleManager.Instance.getGameData("GuildTowerUpgradeCost");
        TableGuildTowerUpgradeCost table = null;
        try
        {
            // A deserialization exception is swallowed and leaves _list unchanged.
            table = (TableGuildTowerUpgradeCost)_serializer.Deserialize(rd, null, typeof(TableGuildTowerUpgradeCost));
        }
        catch
        {
            return;
        }

        _list = table.records;
    }

    /// <summary>
    /// Returns 0 when loading failed or has not run yet.
    /// </summary>
    public int GetUpgradeCostCount()
    {
        return _list.Count;
    }

    /// <summary>
    /// Linear search that returns the first record with a matching level, or null when there is
    /// none.
    /// </summary>
    public TableGuildTowerUpgradeCost.Record GetUpgradeCostInfo(uint level)
    {
        foreach (TableGuildTowerUpgradeCost.Record r in _list)
        {
            if (r.level == level)
                return r;
        }
        return null;
    }
}
