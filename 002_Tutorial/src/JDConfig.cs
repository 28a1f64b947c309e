/*
 * Keeps game-wide settings in a single persistent component: version parts, feature unlock levels,
 * limits, and the current level index and room type. Instance finds an existing JDConfig or
 * instantiates the "Config" resource prefab, and Awake keeps the first instance and destroys any
 * later copy. Most query methods compare _roomType with one or more RoomType values, and some
 * combine other queries, such as IsPVE and IsServerControl. Static overloads run the same tests on
 * a raw uint stage type. GetTheme turns _levelIndex into a background theme number, which
 * TorchLoadingManager uses to pick a loading page.
 */
using System.Collections.Generic;
using UnityEngine;
using SecureTypeForUnity;

using PridaRix;
using obritia.Game;
using obritia.Client;
using obritia.Common;

/// <summary>
/// Game Configuration.
/// </summary>
public class JDConfig : MonoBehaviour {
    //---------
    private static JDConfig _instance = null;
    /// <summary>
    /// Lazily resolves the singleton. If none exists in the scene, it instantiates the Config
    /// prefab, whose Awake registers itself, and then searches again. If that prefab carries no
    /// JDConfig, the property returns null.
    /// </summary>
    public static JDConfig Instance {
        get {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(JDConfig)) as JDConfig;
                if (_instance == null)
                {
                    GameObject prefab = Resources.Load("Config") as GameObject;
                    GameObject go = Instantiate(prefab) as GameObject;
                    _instance = FindObjectOfType(typeof(JDConfig)) as JDConfig;
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns true only when a cached instance existed and its GameObject was destroyed. The next
    /// Instance access searches the scene again or recreates the object from the prefab.
    /// </summary>
    public static bool DestroyInstance()
    {
        if (null != _instance)
        {
            Destroy(_instance.gameObject);
            _instance = null;
            return true;
        }
        else
        {
            return false;
        }
    }

    public const uint EnergyRegenTimeInMin = 10;

    public const uint RankTable_TowerScore = 0;     // 랭킹 테이블 - 타워 스코어
    public const uint RankTable_DeathMatchScore = 1;// 랭킹 테이블 - 데스 매치 pvp
    public const uint RankTable_DeathMatchKillDeath = 2; 

    public enum PlatformType
    {
        e_GoolePlay = 0,
        e_AppStore,
    };

    public static int COMMUNITY_CREATE_GUILD_LEVEL = 20;
    public static int CRAFT_OPEN_LEVEL = 12;

    public static int BOSSRAID_OPEN_LEVEL = 25;
    public static int DAILYDUNGEON_OPEN_LEVEL = 18;
    public static int LABYRINTH_OPEN_LEVEL = 15;

    public static int DEATHMATCH_AI_OPEN_LEVEL = 10;
    public static int DEATHMATCH_PERSONAL_OPEN_LEVEL = 15;
    public static int DEATHMATCH_GUILD_OPEN_LEVEL = 20;

    public static int DEATHMATCH_ONE_OPEN_LEVEL = 15;
    
    public static int SKILL_HERO_OPEN_LEVEL = 15;

    public static int PAUSE_TIMEOUT_MIN = 30;

    /// <summary>
    /// Version parts are held as SecureInt and exposed only through GameVersion. ComVersion is a
    /// separate plain constant.
    /// </summary>
    static SecureInt     _majorVer = 1;    // 게임 메이져 버젼
    static SecureInt     _minorVer = 4;    // 게임 마이너 버젼
    static SecureInt     _patchVer = 6;    // 게임 패치 버젼
    public const uint ComVersion = 146; // server communication version.

    [HideInInspector]                        // idx of current level
    public uint _levelIndex = 0;

    [HideInInspector]
    private RoomType __roomType = RoomType.Single_Normal;
    public RoomType _roomType
    {
        get{return __roomType;}
        set{__roomType = value;}
    }

    /// <summary>
    /// Looks up the stage record for _levelIndex and returns its section field. Returns 0 when the
    /// stage table has no record for that index.
    /// </summary>
    public uint _stage_difficulty
    {
        get
        {
            TableStageData.Record info = StageTable.Instance.GetStageContextByStageIndex(_levelIndex);
            if (info == null)
            {
                return 0;
            }

            return info.section;
        }
    }

    public uint _stageNo;

    /// <summary>
    /// Starts true and is changed only through SetMenuPhase.
    /// </summary>
    private bool _menuPhase = true;
    public bool MenuPhase
    {
        get { return _menuPhase; }
    }

    private bool _isStopMoving = false;

    public bool IsStopPlaying
    {
        get{return _isStopMoving;}
        set{_isStopMoving = value;}
    }

    public string _sceneName = "TorchLight_level_lava_jordan";
    public string _menuName = string.Empty;

    public const uint MaxSlotNo = 5;
    /// <summary>
    /// Starts at the MaxSlotNo constant, 5.
    /// </summary>
    public uint AvailSlotNo = MaxSlotNo;

    public uint AvailStage = 45;
    /// <summary>
    /// The default of 60 is replaced in Awake by the level-up table's maximum level.
    /// </summary>
    public uint AvailLevel = 60;
    
    public const float DeathMatchMinSlowFactor = 0.7f;

    public const uint InitialInvenSize = 20;

    public const uint DeathMatchStartCountDownSec = 10;
    public const uint DeathMatchResultCountDownSec = 10;

    public bool HideInviteTab = false;
    public static string GameVersion
    {
        get
        {
            // Joins the three version parts with dots, so parts 1, 4 and 6 give "1.4.6".
            return _majorVer.ToString() + "." + _minorVer.ToString() + "." + _patchVer;
        }
    }

    //============================================
    public static uint UnstableNetworkTick = 1000; // 불안정 네트워크 상태에 대한 패킷간의 틱 간격(ms)

    //-------------
    void Awake()
    {
        // Guards against duplicates, such as a second Config prefab in a newly loaded scene. A
        // later copy destroys its own GameObject and returns before touching any shared state.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        _instance = this;
        // Keeps the config alive across scene loads so the room type and level index survive
        // transitions.
        DontDestroyOnLoad(transform.gameObject);
        DontDestroyOnLoad(this);

        // Replaces the AvailLevel default with the level-up table's maximum, so the cap follows
        // the table.
        AvailLevel = JDLevelUpTable.GetMaxLevel();
    }

    /// <summary>
    /// Resets only the room type. _levelIndex, _stageNo and the menu flags keep their values.
    /// </summary>
    public void Clear()
    {
        _roomType = RoomType.Single_Normal;
    }

    /// <summary>
    /// True when a ProtoLevelSceneHandler instance exists and the room is not the village. In a
    /// crack room, it is true only once the network room context reports RoomState.Started.
    /// </summary>
    public bool IsInGame()
    {
        if (null != ProtoLevelSceneHandler.Instance &&
            false == JDConfig.Instance.IsVillage())
        {
            if (JDConfig.Instance.IsCrack())      // 크랙이면 
            {
                return Network.Instance._roomContext.state_ == RoomState.Started;
            }
            return true;
        }
        return false;
    }

    public bool CanUseAuto()
    {
        return IsSingleNormal() || IsDailyDungeon() || IsLabyrinthOrTowerRoom();
    }

    public bool IsVillage()
    {
        return _roomType == RoomType.Multi_Village;
    }

    public bool IsSingleNormal()
    {
        return _roomType == RoomType.Single_Normal;
    }

    /// <summary>
    /// Covers the four playing PVP room types. The menu types PVP_Old_Menu and PVP_Solo_Menu are
    /// excluded here and matched by IsPVPMenu instead.
    /// </summary>
    public bool IsPVP()
    {
        return _roomType == RoomType.PVP_Old ||
               _roomType == RoomType.PVP_Juggernaut || _roomType == RoomType.PVP_Solo || _roomType == RoomType.PVP_Avatar
            ;
    }

    public bool IsPVPLadder()
    {
        return _roomType == RoomType.PVP_Old || _roomType == RoomType.PVP_Solo;
    }

    public bool IsPVPMenu()
    {
        return _roomType == RoomType.PVP_Old_Menu || _roomType == RoomType.PVP_Solo_Menu;
    }

    public bool IsPVP_JuggernautMode()
    {
        return _roomType == RoomType.PVP_Juggernaut;
    }

    public bool IsPVP_Avatar()
    {
        return _roomType == RoomType.PVP_Avatar;
    }
    public bool IsPVP_Solo()
    {
        return _roomType == RoomType.PVP_Solo;
    }

    public bool IsPVP_Solo_Menu()
    {
        return _roomType == RoomType.PVP_Solo_Menu;
    }

    /// <summary>
    /// Besides PVP_Avatar, labyrinth and tower rooms also count as avatar mode.
    /// </summary>
    public bool IsAvatarMode()
    {
        return IsPVP_Avatar() || IsLabyrinthOrTowerRoom();
    }

    public bool IsSingleTimeAttack()
    {
        // Needs a Single_Normal room and a network room context whose section type, cast to int,
        // is greater than 1.
        return (_roomType == RoomType.Single_Normal && (int)Network.Instance._roomContext.sectionType_ > 1);
    }

    public bool IsCrack()
    {
        return _roomType == RoomType.Multi_Crack;
    }

    public bool IsBossRaid()
    {
        return _roomType == RoomType.Multi_BossRaid;
    }

    public bool IsBossRaidMenu()
    {
        return _roomType == RoomType.Multi_BossRaid_Menu;
    }

    /// <summary>
    /// Single_Normal, the village and PVP rooms are not counted as PVE.
    /// </summary>
    public bool IsPVE()
    {
        return IsBossRaid() || IsCrack() || IsDailyDungeon() || IsLabyrinthOrTowerRoom();
    }

    public bool IsIntro()
    {
        // Only level index 1 counts as the intro.
        return (_levelIndex == 1) ? true : false;
    }

    public bool IsDailyDungeon()
    {
        return _roomType == RoomType.Daily_Dungeon;
    }

    public bool IsLabyrinthOrTowerRoom()
    {
        return IsLabyrinth() || IsTower();
    }

    public bool IsLabyrinth()
    {
        return _roomType == RoomType.Multi_Labyrinth;
    }

    public bool IsTower()
    {
        return _roomType == RoomType.Multi_Tower;
    }

    /// <summary>
    /// False for Single_Normal, None and the menu room types, because none of them is listed.
    /// </summary>
    public bool IsServerControl()
    {
        if (IsVillage() || IsCrack() || IsDailyDungeon() || 
            IsLabyrinthOrTowerRoom() || IsPVP() || IsBossRaid())
            return true;
        return false;
    }

    /// <summary>
    /// Returns true at the first stage type in the list that matches any listed room type. An empty
    /// list gives false, and a null list throws when foreach enumerates it.
    /// </summary>
    public static bool IsServerControl(List<uint> stageTypes)
    {
        foreach (uint stageType in stageTypes)
        {
            if (IsVillage(stageType) || IsCrack(stageType) || IsDailyDungeon(stageType) ||
                IsLabyrinth(stageType) || IsTower(stageType) || 
                IsPVP(stageType) || IsBossRaid(stageType))
                return true;
        }
        return false;
    }

    public static bool IsVillage(uint stageType)
    {
        return (stageType == (uint)RoomType.Multi_Village) ? true : false;
    }

    public static bool IsCrack(uint stageType)
    {
        return (stageType == (uint)RoomType.Multi_Crack) ? true : false;
    }

    public static bool IsDailyDungeon(uint stageType)
    {
        return (stageType == (uint)RoomType.Daily_Dungeon) ? true : false;
    }
    public static bool IsLabyrinth(uint stageType)
    {
        return (stageType == (uint)RoomType.Multi_Labyrinth) ? true : false;
    }
    public static bool IsTower(uint stageType)
    {
        return (stageType == (uint)RoomType.Multi_Tower) ? true : false;
    }
    public static bool IsBossRaid(uint stageType)
    {
        return (stageType == (uint)RoomType.Multi_BossRaid) ? true : false;
    }
    /// <summary>
    /// Matches the same four room types as the instance IsPVP, compared as uint values.
    /// </summary>
    public static bool IsPVP(uint stageType)
    {
        return (stageType == (uint)RoomType.PVP_Avatar || stageType == (uint)RoomType.PVP_Solo ||
                stageType == (uint)RoomType.PVP_Old ||
                stageType == (uint)RoomType.PVP_Juggernaut) ? true : false;
    }
    
    /// <summary>
    /// Entering the menu phase sets the stop flag from the argument, which defaults to true.
    /// Leaving the menu phase always clears it, so only the IsStopPlaying setter can turn it on
    /// outside a menu.
    /// </summary>
    public void SetMenuPhase(bool isSet, bool isStopMoving = true)
    {
        _menuPhase = isSet;

        if (isSet)
        {
            _isStopMoving = isStopMoving;
        }
        else
        {
            _isStopMoving = false;
        }
    }

    /// <summary>
    /// Always returns Platform.Google, whatever the device.
    /// </summary>
    public static Platform GetPlatform()
    {
        return Platform.Google;     // default is GooglePlay.
    }

    

    // 스테이지 배경설정.
    public bool IsEastAsia()
    {
        // Casts the string table's language id to Lang. Korea, Japan, Chinese and Taiwan count as
        // East Asia, and every other value does not.
        Lang langId = (Lang)TorchStringTable.Instance.GetLangId();
        switch(langId)
        {
            case Lang.Korea:
            case Lang.Japan:
            case Lang.Chinese:
            case Lang.Taiwan:
                {
                    return true;
                }

            default:
                {
                    return false;
                }
        }
    }

    /// <summary>
    /// Integer division picks the hundreds digit. In Single_Normal, level 305 gives 305 / 100 = 3.
    /// </summary>
    public uint GetTheme()
    {
        if( JDConfig.Instance.IsSingleNormal() )        // 일반 스테이지,
        {                                               // 1000, 2000, 3000, 4000, 5000.
            return JDConfig.Instance._levelIndex / 100;
        }

        if( JDConfig.Instance.IsCrack() ||              // crack.
            JDConfig.Instance.IsDailyDungeon() ||       // daily dungeon.
            JDConfig.Instance.IsLabyrinth())            // 미궁..
        {                                               
            // The thousands are dropped first, so index 2305 gives 2305 % 1000 = 305, and 305 /
            // 100 = 3.
            return (JDConfig.Instance._levelIndex % 1000) / 100;    // 1000번 단위.
        }
        // Only tower rooms reach this branch, because labyrinth rooms return above. They use the
        // same formula. Every other room type yields 0.
        if (JDConfig.Instance.IsLabyrinthOrTowerRoom())
        {
            return (JDConfig.Instance._levelIndex % 1000) / 100;
        }

        return 0;
    }
}
