/*
 * Holds guild emblem colors, icon data and tower info behind a lazily found singleton. The lookups
 * take an emblem number and fall back to the first entry when it is out of range.
 */
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;
using obritia.Comm;
using obritia.Game;

public class GuildEmblemManager : MonoBehaviour
{
	public Color[] _emblemBGColor;

	public Color[] _emblemIconColor;

	public Object[] _emblemIconData;

	public string _emblemIconAtlasID;

	public List<GuildTowerInfo> guildTowerInfos;

	public GuildTowerInfoAns guildTowerInfo;

	private static GuildEmblemManager _instance;

	/// <summary>
	/// Uses an existing manager in the scene if there is one. Only when none is found does it
	/// instantiate the "GuildEmblemManager" prefab from Resources and search again.
	/// </summary>
	public static GuildEmblemManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType(typeof(GuildEmblemManager)) as GuildEmblemManager;
				if (_instance == null)
				{
					GameObject original = Resources.Load("GuildEmblemManager") as GameObject;
					Object.Instantiate(original);
					_instance = Object.FindObjectOfType(typeof(GuildEmblemManager)) as GuildEmblemManager;
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Each manager that wakes replaces the stored instance, so the newest one wins.
	/// </summary>
	private void Awake()
	{
		_instance = this;
	}

	public static void DestroyInstance()
	{
		if (_instance != null)
		{
			Object.Destroy(_instance.gameObject);
			_instance = null;
		}
	}

	public Color GetIconColor(uint num)
	{
		if (0 <= num && num < _emblemIconColor.Length)
		{
			return _emblemIconColor[num];
		}
		return _emblemIconColor[0];
	}

	public Color GetBGColor(uint num)
	{
		if (0 <= num && num < _emblemBGColor.Length)
		{
			return _emblemBGColor[num];
		}
		return _emblemBGColor[0];
	}

	/// <summary>
	/// Reports only whether num indexes _emblemIconData; the stored object is not returned.
	/// </summary>
	public bool GetIconData(uint num)
	{
		if (0 <= num && num < _emblemIconData.Length)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Numbers 1 to 9 get a zero pad, so 3 gives prefix + "03". Numbers 10 and above are appended
	/// as they are. 0, or an empty prefix, falls through to prefix + "01".
	/// </summary>
	public string GetIconAtlasID(uint num)
	{
		if (_emblemIconAtlasID != string.Empty)
		{
			if (num < 10 && num > 0)
			{
				return _emblemIconAtlasID + "0" + num;
			}
			if (num >= 10)
			{
				return _emblemIconAtlasID + num;
			}
		}
		return _emblemIconAtlasID + "01";
	}

	public int GetTowerFloorCount()
	{
		if (guildTowerInfos != null)
		{
			return guildTowerInfos.Count;
		}
		return 0;
	}
}
