// obritia.Common: types shared by all servers, as protobuf-net contracts. Field numbers are ours; keep them stable.
using System.Collections.Generic;
using ProtoBuf;

namespace obritia.Common
{
    public enum Platform { Google = 0 }
    public enum Lang
    {
        ko_KR = 0, e_ZhHans = 1, e_ZhHant = 2, e_Ko = 3, e_Ja = 4, e_Ru = 5, e_De = 6, e_Fr = 7, e_It = 8,
        e_Es = 9, e_Pt = 10, e_Id = 11, e_Vi = 12, e_Ms = 13, e_Th = 14, e_Tr = 15, e_En = 16, ko = 3,
        KR = 17, KO = 3, e_Undefined = 18, LangEnglish = 19, kor = 20, LANG_KOREAN = 21, LANG_JAPANESE = 22,
        LANG_VIETNAM = 23, KOREAN = 21, LANG_EN_US = 24, LOCAL = 25, zh_TW = 26, zh_CN = 27, SPANISH = 28,
        ENGLISH = 29, USA = 30, KOREA = 31, Japanese = 22, Kr = 17, Ru = 5, Jp = 32, Korea = 31, Japan = 33,
        Chinese = 34, Taiwan = 35, ja = 4, LANG_TAIWAN = 35, LANG_ENGLISH = 29, LANG_SIMPLIFIED_CHINESE = 36,
        JAPANESE = 22, CHINESE = 34, TW = 37, GERMAN = 38, ENGLISB = 39, ITALIAN = 40, FRENCH = 41,
        RUSSIAN = 42, HUNGARY = 43, SEA_ASIA = 44, SEA_INDO = 45, SEA_PORT = 46, EN = 16, ZH_CN = 27,
        VN = 47, ja_JP = 48
    }
    public enum GameServerType
    {
        GAME_DUNGEON = 0, GAME_BOSSRAID_SERVER = 1, GAME_DEATHMATCH = 2, LOGIN_GAME_SERVER = 3,
        DEATH_MATCH = 4, BOSS_RAID = 5, GAME_SERVER_TYPE_DEATH_MATCH = 6, GAME_SERVER = 7,
        NORMAL_GAME_SERVER = 8
    }
    public enum ErrorCode
    {
        OK = 0, NONE = 0, SUCCESS = 0, NO_ERROR = 0, None = 0, NoError = 0, CE_NONE = 0, EC_OK = 0,
        RECV_TIMEOUT = 1, TIMEOUT = 2, ERR_OK = 0, ERRORCODE_CLIENT_FAIL_CONNECT = 3, E_OK = 0, Success = 0,
        ERROR_RPC_TIMEOUT = 4, CE_RANK_BATCH_IN_PROGRESS = 5, ERR_None = 0,
        COMMCLIENT_ERROR_SERVER_UNREACHABLE = 6, ERRORCODE_CLIENT_FAIL_CONNECT_LOGIN_SERVER = 7,
        E_INVALID_NAME = 8, GameRpcNoReply = 9, ERR_MESSAGE_TIMEOUT = 10, COMMON_NETWORK_TIMEOUT = 11,
        FAILED_GENERIC = 12, NOT_ENOUGH_SUMMON_STONE = 13, LOW_RANK_GROUP = 14, E_CHAR_NAME_DUPLICATED = 15,
        NotEnoughGem = 16, NO_GUILD = 17, E_ALREADY_CANCEL_GUILD = 18, E_ALREADY_EXIST_GUILD_NAME = 19,
        EC_TIMEOUT = 2, INSUFFICIENT_GEM = 20, COMMON_INSUFFICIENT_SPACE = 21, COMMON_NOT_ENOUGH_GOLD = 22,
        COMMON_NOT_ENOUGH_GEM = 23, PVP_NOMORE_TICKET = 24, COMMON_NEED_REPAIR_ITEM = 25,
        STORY_NOMORE_PASSTICKET = 26, GEM_NOT_ENOUGH = 27, Game__LADDER_HAS_NOT_ENOUGH_GEM = 28,
        E_USER_REJOIN_GUILD_FIX_TIME = 29, LHS_ERR_ITEM_NOT_ENOUGH = 30, DUNGEON_CASE_CLOSED = 31,
        MAILBOX_TIMEOUT = 32, MAX_ENCHANT_LEVEL = 33, ErrorNone = 0, ServerFailure = 34,
        ERR_Item_Already_Full = 35, DEATH_RANK_ALREADY_BATCHED = 36, ERRORCODE_CLIENT_FAIL_AUTH = 37,
        ERRORCODE_NONE = 0, SHOP_PRODUCT_STOCK = 38, EC_LAST = 39, ROOM_NOT_FOUND = 40,
        CHALLENGE_CLOSED = 41, HERO_BATTLE_RANK_BATCH_PERIOD = 42, NoMatchRequireItem = 43, Timeout = 2,
        INVITE_CHAR_DENIAL = 44, E_EXIST_GUILD_NAME = 45, SEASON_RANK_STAT = 46,
        ERROR_DAILY_DUNGEON_RETRY_COUNT_EXPIRED = 47, ERROR = 48, FAILED_RANKING_BATCHING = 49,
        _103_LackContentData = 50, CLIENT_TIMEOUT = 51, COMMON_REWARD_DELAY = 52, COMMON_DM_DP_IS_OVER = 53,
        COMMON_INVALID_EMBLEM_LEVEL = 54, INVEN_EXPAND_WARN_EMBLEM_MAIN_ITEM = 55,
        COMMON_NOT_ENOUGH_ENERGY = 56, COMMON_MATCHING_CANCELED = 57, COMMON_DB_FAIL = 58,
        COMMON_WRONG_JSON = 59, COMMON_INTERNAL_LOGIC_ERROR = 60, COMMON_NOT_EXISTED_IN_DB = 61,
        COMMON_ALREADY_USED_PASSTICKET = 62, SUPPORTLANG_COMM = 63, COMMON_ALREADY_ACCEPTED_FRIEND = 64,
        RANK_BATCH_REST = 65, Network__RPC_FAILED = 66, TimeOut = 2, E_ALREADY_EXIST_GUILD_NAME_UNUSED = 67,
        NOT_COLLECT_GEM = 68, ERROR_COMBINE_EQUIPPED = 69, CANT_FUSION_LEGEND = 70,
        CANT_FUSION_NOLEGEND = 71, RPC_TIMEOUT = 72, LHS_ERR_GOLD_NOT_ENOUGH = 73,
        LHS_ERR_ITEM_NOT_ENOUGH_ROUNDCNT = 74, ERR_GEM_NOT_ENOUGH = 27, USER_IS_NOT_ONLINE = 75,
        INVITE_VERSION_MISMATCH = 76, INVITE_NOT_AVAILABLE = 77, INVITE_INGAME = 78,
        COMMUNITY_INVITE_TARGET_NOT_FOUND = 79, IN_RANK_BATCH = 80, CHANGE_SERVER_URL = 81,
        SERVER_MAINTENANCE_MODE = 82, ERROR_CODE_DOWNLOAD_FAILED = 83, MULTIPLE_ID_NOT_ALLOWED = 84,
        INVALID_PARAMETER_ITEM_TYPE = 85, NotConnectableServer = 86, LAST_RECIEPT = 87, Okay = 0,
        RpcTimeout = 72, ProductNoExsit = 88, TIMEOUT_ERR = 89, ALREADY_BOUGHT = 90,
        SELECT_SERVER_NOT_EXIST = 91, ERR_NO_ERROR = 0, FailedBuyProduct = 92, MAINTENANCE = 93,
        MAINTENANCE_WHITE = 94, KIC_BY_OPTION = 95, INVALID_REQUEST = 96, DEATH_MATCH_BY_PENALTY = 97
    }
    [ProtoContract] public class ServerItem
    {
        public enum State { MAINTENANCE = 0 }
        [ProtoMember(1)] public float curUser;
        [ProtoMember(2)] public GameServerType gameServerType;
        [ProtoMember(3)] public string ip = "";
        [ProtoMember(4)] public float maxUser;
        [ProtoMember(5)] public uint port;
        [ProtoMember(6)] public uint serverNo;
        [ProtoMember(7)] public string serverType = "";
        [ProtoMember(8)] public ServerItem.State state;
    }
    [ProtoContract] public class ItemInfo
    {
        [ProtoMember(1)] public int durability;
        [ProtoMember(2)] public uint enchantLevel;
        [ProtoMember(3)] public bool evolvable;
        [ProtoMember(4)] public bool evolveItem;
        [ProtoMember(5)] public uint exp;
        [ProtoMember(6)] public ulong iid;
        [ProtoMember(7)] public uint itemLevel;
        [ProtoMember(8)] public uint itemReqLevel;
        [ProtoMember(9)] public uint itemType;
        [ProtoMember(10)] public uint lastRechargeTime;
        [ProtoMember(11)] public uint maxCount;
        [ProtoMember(12)] public int maxDurability;
        [ProtoMember(13)] public uint maxEnchantLevel;
        [ProtoMember(14)] public float maxExp;
        [ProtoMember(15)] public uint maxVal;
        [ProtoMember(16)] public uint minVal;
        [ProtoMember(17)] public List<ItemOption> options = new List<ItemOption>();
        [ProtoMember(18)] public uint prefixType;
        [ProtoMember(19)] public uint stackCount;
        [ProtoMember(20)] public ItemStatus status;
    }
    [ProtoContract] public class MobInfo
    {
        [ProtoMember(1)] public uint armor;
        [ProtoMember(2)] public uint att;
        [ProtoMember(3)] public float baseArmor;
        [ProtoMember(4)] public float baseResist;
        [ProtoMember(5)] public uint enchantType;
        [ProtoMember(6)] public uint exp;
        [ProtoMember(7)] public float fireResist;
        [ProtoMember(8)] public uint hp;
        [ProtoMember(9)] public float iceResist;
        [ProtoMember(10)] public uint level;
        [ProtoMember(11)] public float lightResist;
        [ProtoMember(12)] public uint mobIndex;
        [ProtoMember(13)] public float poisonResist;
        [ProtoMember(14)] public uint section;
    }
    [ProtoContract] public class DebuffInfo
    {
        [ProtoMember(1)] public float duration10;
        [ProtoMember(2)] public float interval10;
        [ProtoMember(3)] public uint type;
        [ProtoMember(4)] public float value100;
    }
    [ProtoContract] public class SetItemInfo
    {
        [ProtoMember(1)] public uint maxPieceCount;
        [ProtoMember(2)] public List<ItemOption> options = new List<ItemOption>();
        [ProtoMember(3)] public List<uint> optionsPiece = new List<uint>();
        [ProtoMember(4)] public uint pieceCount;
        [ProtoMember(5)] public uint setId;
    }
    [ProtoContract] public class SkillInfo
    {
        [ProtoMember(1)] public uint skillIndex;
        [ProtoMember(2)] public uint skillLevel;
        [ProtoMember(3)] public SkillStatus status;
    }
    public enum NoticeType {  }
    [ProtoContract] public class MailInfo
    {
        public enum MailType
        {
            MT_GUILD_CHECK = 0, MT_DAILY = 1, MT_RETURN = 2, MT_ROULETTE = 3, MT_SHOP = 4, MT_FRIENDSHIP = 5,
            MT_BANGUILD = 6, MT_LOGINBONUS = 7, MT_VIP_LEVEL_BONUS = 8, MT_VIP_WEEKLY_BONUS = 9,
            MT_DEATH_USER_RANKREWARD = 10, MT_DEATH_GUILD_RANKREWARD = 11, MT_DEATH_SEASON_RANKREWARD = 12,
            MT_1ON1_USER_RANKREWARD = 13, MT_1ON1_SEASON_RANKREWARD = 14, MT_BOSS_USER_RANKREWARD = 15,
            MT_BOSS_GUILD_RANKREWARD = 16, MT_MAINTENANCE_BONUS = 17, MT_GMS_COUPON_GOODS = 18,
            MT_GMS_COUPON_CASH = 19, MT_GMS_OFFERWALL = 20, MT_EVENT_REWARD = 21, MT_MONTHSOL = 22,
            MT_MONTHSOL_PLUS = 23, MT_DUNGEON_USER_RANKREWARD = 24, MT_FRIEND_INVITE = 25,
            MT_LABYRINTH_USER_RANKREWARD = 26, MT_LEVELUP_BLESS = 27, MT_TOWERWAR_RANK_REWARD = 28,
            MT_TOWERWAR_PARTCIPATION_REWARD = 29
        }
        [ProtoMember(1)] public uint csn;
        [ProtoMember(2)] public uint giftCount;
        [ProtoMember(3)] public uint giftType;
        [ProtoMember(4)] public uint mailNo;
        [ProtoMember(5)] public MailInfo.MailType mailType;
        [ProtoMember(6)] public uint postMsg;
        [ProtoMember(7)] public int restTime;
        [ProtoMember(8)] public uint targetName;
    }
    [ProtoContract] public class CharBriefInfo
    {
        [ProtoMember(1)] public uint classType;
        [ProtoMember(2)] public uint csn;
        [ProtoMember(3)] public List<ItemInfo> euipqedItems = new List<ItemInfo>();
        [ProtoMember(4)] public uint gsn;
        [ProtoMember(5)] public uint guildLangId;
        [ProtoMember(6)] public uint guildName;
        [ProtoMember(7)] public Lang langId;
        [ProtoMember(8)] public uint level;
        [ProtoMember(9)] public uint markBGColor;
        [ProtoMember(10)] public uint markColor;
        [ProtoMember(11)] public uint markType;
        [ProtoMember(12)] public string name = "";
        [ProtoMember(13)] public uint slotNo;
    }
    [ProtoContract] public class StageInfo
    {
        [ProtoMember(1)] public bool challengeCleared;
        [ProtoMember(2)] public uint endTime;
        [ProtoMember(3)] public uint grade;
        [ProtoMember(4)] public uint section;
        [ProtoMember(5)] public uint stageIndex;
        [ProtoMember(6)] public uint stageNo;
    }
    [ProtoContract] public class AchivInfo
    {
        [ProtoMember(1)] public uint arg1;
        [ProtoMember(2)] public uint arg2;
        [ProtoMember(3)] public uint curPoint;
        [ProtoMember(4)] public uint goalPoint;
        [ProtoMember(5)] public uint level;
        [ProtoMember(6)] public ItemInfo rewardItemInfo;
        [ProtoMember(7)] public bool rewarded;
        [ProtoMember(8)] public uint type;
    }
    [ProtoContract] public class MissionInfo
    {
        public enum MissionType {  }
        [ProtoMember(1)] public uint achivType;
        [ProtoMember(2)] public uint arg1;
        [ProtoMember(3)] public uint arg2;
        [ProtoMember(4)] public uint curPoint;
        [ProtoMember(5)] public uint goalPoint;
        [ProtoMember(6)] public ItemInfo rewardItemInfo;
        [ProtoMember(7)] public bool rewarded;
    }
    [ProtoContract] public class RecipeInfo
    {
        [ProtoMember(1)] public uint goldCost;
        [ProtoMember(2)] public ItemInfo itemInfo;
        [ProtoMember(3)] public List<ItemInfo> materials = new List<ItemInfo>();
        [ProtoMember(4)] public uint maxOptionCount;
        [ProtoMember(5)] public uint recipeNo;
        [ProtoMember(6)] public uint slotNo;
    }
    [ProtoContract] public class TutorialInfo
    {
        [ProtoMember(1)] public uint csn;
        [ProtoMember(2)] public uint seq;
        [ProtoMember(3)] public uint trigger_num;
    }
    [ProtoContract] public class ItemOption
    {
        public enum ShowType { LEGENDARY = 0 }
        [ProtoMember(1)] public bool disable;
        [ProtoMember(2)] public uint index;
        [ProtoMember(3)] public uint jewelItemType;
        [ProtoMember(4)] public int maxVal;
        [ProtoMember(5)] public int minVal;
        [ProtoMember(6)] public int optionNo;
        [ProtoMember(7)] public uint showType;
        [ProtoMember(8)] public int val;
    }
    [ProtoContract] public class RuneRecipeInfo
    {
        [ProtoMember(1)] public uint craftSlotNo;
        [ProtoMember(2)] public ItemInfo itemInfo;
        [ProtoMember(3)] public List<uint> materials = new List<uint>();
        [ProtoMember(4)] public uint recipeNo;
    }
    [ProtoContract] public class GuildTowerInfo
    {
        [ProtoMember(1)] public string defender = "";
        [ProtoMember(2)] public uint floor;
        [ProtoMember(3)] public uint gemRecoverCount;
        [ProtoMember(4)] public uint hp;
        [ProtoMember(5)] public uint level;
        [ProtoMember(6)] public uint mat1Cnt;
        [ProtoMember(7)] public uint mat2Cnt;
        [ProtoMember(8)] public uint mat3Cnt;
        [ProtoMember(9)] public uint maxHp;
        [ProtoMember(10)] public uint stageIndex;
        [ProtoMember(11)] public uint status;
        [ProtoMember(12)] public uint towerRecoverCount;
    }
    [ProtoContract] public class GuildInfo
    {
        [ProtoMember(1)] public uint attendanceReward;
        [ProtoMember(2)] public uint gsn;
        [ProtoMember(3)] public uint guildLangId;
        [ProtoMember(4)] public string guildName = "";
        [ProtoMember(5)] public uint markBGColor;
        [ProtoMember(6)] public uint markColor;
        [ProtoMember(7)] public uint markType;
        [ProtoMember(8)] public uint notice;
        [ProtoMember(9)] public uint towerJoin;
    }
    [ProtoContract] public class GuildMemberInfo
    {
        [ProtoMember(1)] public uint attendanceTime;
        [ProtoMember(2)] public string authLevel = "";
        [ProtoMember(3)] public uint csn;
        [ProtoMember(4)] public uint rewardRecvTime;
        [ProtoMember(5)] public uint gsn;
        [ProtoMember(6)] public uint point;
    }
    [ProtoContract] public class FriendInfo
    {
        [ProtoMember(1)] public bool availGameInvite;
        [ProtoMember(2)] public string charName = "";
        [ProtoMember(3)] public uint classType;
        [ProtoMember(4)] public uint comVersion;
        [ProtoMember(5)] public ulong csn;
        [ProtoMember(6)] public uint gameServerNo;
        [ProtoMember(7)] public uint gameType;
        [ProtoMember(8)] public GuildMemberInfo guildMemberInfo;
        [ProtoMember(9)] public Lang langId;
        [ProtoMember(10)] public uint lastConnTime;
        [ProtoMember(11)] public uint level;
        [ProtoMember(12)] public bool online;
        [ProtoMember(13)] public float restTime;
        [ProtoMember(14)] public uint usn;
    }
    public enum ItemStatus
    {
        EQUIP_ITEM = 0, ITEM_STATUS_EQUIPPED = 1, EQUIPED = 2, Normal = 3, WEARING = 4, EQUIP = 5,
        ITEM_STATUS_NORMAL = 3, UNEQUIP_ITEM = 6, NORMAL = 3, IsNormal = 7, Equipped = 1, ALIVE = 8,
        NONE = 9, WEAR_ITEM = 10, NSTATUS_NONE = 11, WEARED = 12, IDLE = 13, IS_USE = 14, STATUS_EQUIP = 15,
        IST_Wield = 16, ITEM_STATUS_UNIDENTIFIED = 17, ITEM_STATUS_NONE = 9, NEED_IDENTIFY = 18,
        IS_NONE = 19, UNIDENTIFIED = 17, Equip3 = 20, Equip = 5
    }
    [ProtoContract] public class RuneInfo
    {
        public enum SlotStatus { SLOT_STATUS_LOCKED = 0, SLOT_STATUS_OPENED = 1 }
        [ProtoMember(1)] public uint minLevel;
        [ProtoMember(2)] public ulong runeIid;
        [ProtoMember(3)] public uint setNo;
        [ProtoMember(4)] public uint slotNo;
        [ProtoMember(5)] public RuneInfo.SlotStatus slotStatus;
        [ProtoMember(6)] public uint unlockGemCost;
        [ProtoMember(7)] public uint unlockGoldCost;
    }
    [ProtoContract] public class OpEvent
    {
        [ProtoMember(1)] public uint endTime;
        [ProtoMember(2)] public string eventStrKey = "";
        [ProtoMember(3)] public uint sectionType;
        [ProtoMember(4)] public uint startTime;
    }
    public enum SkillStatus
    {
        Normal = 0, SKILL_STATUS_EQUIPPED = 1, NOT_ATTACH = 2, EQUIP_ITEM = 3, UNEQUIP_ITEM = 4,
        SKILL_STATUS_NONE = 5, E_LEARNED = 6, E_EQUIPPED = 1
    }
    public enum RankType
    {
        RT_Tower_Guild = 0, RT_Tower_Attack = 1, RT_BOSS_RAID_POINT = 2, RT_BOSS_RAID_AGG = 3,
        DAILY_DUNGEON = 4, RT_DEATH = 5, RT_GUILD_DEATH = 6, RT_1ON1 = 7, RT_Tower_Progress = 8,
        LABYRINTH = 9, RT_1ON1_SEASON = 10, RT_DEATH_SEASON = 11, RANK_USER_DEATH_MATCH = 12,
        RANK_GUILD_DEATH_MATCH = 13, RANK_USER_BOSS_RAID = 14, RANK_GUILD_BOSS_RAID = 15
    }
    public enum SectionType { Normal = 0, Hard = 1, VeryHard = 2, Crack = 3, Quest = 4, eSection_Inn = 5 }
    public enum CharacterClass { e_Striker = 0, e_Rook = 1, e_Magician = 2, e_Dawn = 3 }
}
