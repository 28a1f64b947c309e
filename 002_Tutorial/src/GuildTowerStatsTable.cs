/*
 * Loads the guild tower stats table once from the game data bundle and answers lookups by level.
 * Instance reuses a component already in the scene or creates a holder object for a new one. Awake
 * registers the instance, keeps it alive across scene loads and fills the list through Init, and
 * GetStageInfo then scans the loaded records in order.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

using obritia.Client;

public class GuildTowerStatsTable : MonoBehaviour
{
    /// <summary>
    /// Init treats a non-empty list as already loaded, so after a failed load the list stays empty
    /// and a later Init call tries again.
    /// </summary>
    private List<TableGuildTowerStats.Record> _list = new List<TableGuildTowerStats.Record>();
    private MessageSerializer _serializer = new MessageSerializer();

    private static GuildTowerStatsTable _instance = null;
    public static GuildTowerStatsTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (GuildTowerStatsTable)FindObjectOfType(typeof(GuildTowerStatsTable));

                if (_instance == null)
                {
                    GameObject data = new GameObject();
                    data.AddComponent<GuildTowerStatsTable>();
                    data.name = "GuildTowerStatsTable";
                    // AddComponent runs Awake at once on the new active object, so the table has
                    // already been loaded before this lookup.
                    _instance = (GuildTowerStatsTable)FindObjectOfType(typeof(GuildTowerStatsTable));
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Clears the static reference along with the holder object, so the next Instance access builds
    /// a new loader and reads the table again.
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

        MemoryStream rd = AssetBundleManager.Instance.getGameData("GuildTower_AI_stats");
        TableGuildTowerStats table = null;
        try
        {
            // Any exception thrown while deserializing is swallowed, and _list keeps its previous
            // contents.
            table = (TableGuildTowerStats)_serializer.Deserialize(rd, null, typeof(TableGuildTowerStats));
        }
        catch
        {
            return;
        }

        _list = table.records;
    }

    /// <summary>
    /// Returns the first record whose level equals the argument, or null when none matches or
    /// nothing was loaded; e.g. with records for levels 1 to 10, level 0 gives null.
    /// </summary>
    public TableGuildTowerStats.Record GetStageInfo(uint level)
    {
        foreach (TableGuildTowerStats.Record r in _list)
        {
            if (r.level == level)
                return r;
        }
        return null;
    }
}
