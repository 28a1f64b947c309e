/*
 * Lazily created, scene-persistent singleton that serves avatar stats and level-up costs by level.
 * On first use it deserializes a table from the game data held by AssetBundleManager. Each getter
 * goes through GetRecord, which loads the table on demand and clamps the level to the last record.
 */
using UnityEngine;
using obritia.Client;
using System.IO;

public class AvatarEnchantTable : MonoBehaviour
{	
	private static AvatarEnchantTable _instance = null;
	/// <summary>
	/// When no instance exists in the scene, one is created on a new GameObject. AddComponent runs
	/// Awake, which assigns _instance and loads the table before the second lookup.
	/// </summary>
	public static AvatarEnchantTable Instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType(typeof(AvatarEnchantTable)) as AvatarEnchantTable;
				if(_instance == null) {
					GameObject go = new GameObject();
					go.AddComponent<AvatarEnchantTable>();
					go.name = "AvatarEnchantTable";
					_instance = FindObjectOfType(typeof(AvatarEnchantTable)) as AvatarEnchantTable;
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Clearing the static lets the next Instance access build a fresh object and reload the table.
	/// </summary>
	public static void DestroyInstance() {
		if(_instance != null) {
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}

	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
		LoadAvatarEnchantTable();
	}

	private void LoadAvatarEnchantTable()
	{
		// The table is loaded once and then cached. If deserialization throws, the exception is
		// swallowed and _table stays null, so the next GetRecord tries again.
		if(_table != null)
			return;
		
		MemoryStream ms = AssetBundleManager.Instance.getGameData("AvatarEnchantTable");
		try {
			_table = _serializer.Deserialize(ms, null, typeof(TableAvatarEnchant)) as TableAvatarEnchant;
		}
		catch {
		}
	}
	
	private TableAvatarEnchant.Record GetRecord(uint avatarLevel)
	{
		LoadAvatarEnchantTable();
		
		// Levels past the end map to the last record; with 8 records, level 10 reads index 7.
		if(avatarLevel >= _table.records.Count)
			avatarLevel = (uint)(_table.records.Count - 1);

		return _table.records[(int)avatarLevel];
	}
	public uint GetAvatarATK(uint avatarLevel)
	{
		TableAvatarEnchant.Record record = GetRecord(avatarLevel);
		return record.avatarATK;
	}
	
	public uint GetAvatarDEF(uint avatarLevel)
	{
		TableAvatarEnchant.Record record = GetRecord(avatarLevel);
		return record.avatarDEF;
	}
	
	public uint GetAvatarHP(uint avatarLevel)
	{
		TableAvatarEnchant.Record record = GetRecord(avatarLevel);
		return record.avatarHP;
	}
	
	public uint GetAvatarLevelUpPoint(uint avatarLevel)
	{
		TableAvatarEnchant.Record record = GetRecord(avatarLevel);
		return record.levelUpPoint;
	}

	public uint GetAvatarLevelUpGold(uint avatarLevel)
	{
		TableAvatarEnchant.Record record = GetRecord(avatarLevel);
		return record.levelUpGold;
	}

	public uint GetAvatarLevelUpGem(uint avatarLevel)
	{
		TableAvatarEnchant.Record record = GetRecord(avatarLevel);
		return record.levelUpGem;
	}

	private TableAvatarEnchant _table;
	private MessageSerializer _serializer = new MessageSerializer();
}
