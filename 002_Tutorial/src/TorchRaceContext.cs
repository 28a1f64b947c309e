using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The races (player classes and mobs) by object type, with the prefab each one is spawned from.
/// Player classes load their prefabs from Resources ("PC_" + class name, "_Simulated" for the
/// remote copy); mob prefabs are registered by the pools as their bundles are loaded.
/// </summary>
public class TorchRaceContext
{
	public enum eRaceID
	{
		e_None = 0,
		RACE_MIN = 0,

		// player classes: the class values of the server, 1 to 5
		e_Warrior = 1,
		e_Kunoichi = 2,
		e_DevilHunter = 3,
		e_Shaman = 4,
		e_Savage = 5,
		RACE_MAX = 6,

		// mobs and world objects
		e_Orc_Sword = 101,
		e_Orc_Archer,
		e_Ladder,
		e_Ballista,
		e_StoneWall,
		e_CaveRingOutFence,
		e_Leopard,
		e_Leopard_Champ,
		e_DireElf,
		e_DireElf_Champ,
		e_Tribe_Hunter,
		e_Tribe_Hunter_Champ,
		e_Frog_Chief,
		// the raid bosses: the mob types the boss raid's list, room and result name (BossRaidListController.MobType)
		e_Krogoth = 10603,
		e_Thanatus = 10604,
		e_DoubleDragon = 10601,
		e_IntroDoubleDragon = 117,
		e_Desert_Hall,
		e_Desert_Hall_Krogoth,
		e_Ruin_Krogoth,
		e_Ruin_Thanatus,
		e_Ruin_Double_Dragon,
		e_Ruin_Hall_Thanatus_2,
		e_ShelobQueen,

		Num_of_RaceIDs
	}

	public class BaseStat
	{
		public eRaceID objectType;
		public uint baseHp;
		public uint baseMp;
		public uint hpUnit;
		public uint mpUnit;
		public uint maxMp;
		public float attUnit;
		public float defUnit;
		public float attSpeed;
		public float movSpeed;
	}

	public class RacePrefab
	{
		public Transform racePrefab_Local;
		public Transform racePrefab_Simulated;
	}

	private static TorchRaceContext _instance = null;
	public static TorchRaceContext Instance
	{
		get
		{
			if (_instance == null)
				_instance = new TorchRaceContext();
			return _instance;
		}
	}

	private Dictionary<eRaceID, RacePrefab> _prefabs = new Dictionary<eRaceID, RacePrefab>();

	private static bool IsPCRace(eRaceID raceId)
	{
		return eRaceID.RACE_MIN < raceId && raceId < eRaceID.RACE_MAX;
	}

	public static bool IsUserMeeleRace(eRaceID raceId)
	{
		return raceId == eRaceID.e_Warrior || raceId == eRaceID.e_Kunoichi || raceId == eRaceID.e_Savage;
	}

	public static string GetBossName(uint mobType)
	{
		return TorchStringTable.Instance.GetString(((eRaceID)mobType).ToString(), true);
	}

	public RacePrefab GetRacePrefab(uint objectType)
	{
		return GetRacePrefab((eRaceID)objectType);
	}

	/// <summary>
	/// Null for a race that has no prefab: a mob whose pool was not built, or a class whose
	/// resource is missing.
	/// </summary>
	public RacePrefab GetRacePrefab(eRaceID raceId)
	{
		RacePrefab racePrefab;
		// a prefab unloaded since (a new scene's UnloadUnusedAssets) reads as null and is loaded again
		if (_prefabs.TryGetValue(raceId, out racePrefab) && (racePrefab.racePrefab_Local != null || racePrefab.racePrefab_Simulated != null))
			return racePrefab;

		if (!IsPCRace(raceId))
			return null;

		GameObject local = Resources.Load("PC_" + raceId.ToString().Substring(2)) as GameObject;
		GameObject simulated = Resources.Load("PC_" + raceId.ToString().Substring(2) + "_Simulated") as GameObject;
		if (local == null && simulated == null)
			return null;

		racePrefab = new RacePrefab();
		racePrefab.racePrefab_Local = local != null ? local.transform : null;
		racePrefab.racePrefab_Simulated = simulated != null ? simulated.transform : null;
		_prefabs[raceId] = racePrefab;
		return racePrefab;
	}

	public void SetMobPrefab(eRaceID raceId, Transform mobPrefab)
	{
		RacePrefab racePrefab = new RacePrefab();
		racePrefab.racePrefab_Simulated = mobPrefab;
		_prefabs[raceId] = racePrefab;
	}

	/// <summary>
	/// Forgets the mob prefabs of the last stage; the player classes' prefabs stay unless
	/// exceptPC is false.
	/// </summary>
	public void UnloadAllPrefab(bool exceptPC)
	{
		List<eRaceID> races = new List<eRaceID>(_prefabs.Keys);
		foreach (eRaceID raceId in races)
		{
			if (!exceptPC || !IsPCRace(raceId))
				_prefabs.Remove(raceId);
		}
	}
}
