// obritia.Common: types shared by all servers, as protobuf-net contracts. Field numbers are ours; keep them stable.
using System.Collections.Generic;
using ProtoBuf;

namespace obritia.Common
{
    /// <summary>
    /// Holds the enums and message contracts that the community messages and these contracts
    /// themselves embed, so every member number here is shared by each message that carries the
    /// type. Most enums list several names for the same number: C# treats those names as one value,
    /// equality compares only the number, and only the number is serialized. Any alias can
    /// therefore replace another without changing the bytes. Message classes start strings and
    /// lists empty and leave embedded messages null until they are read. Most members are numbered
    /// by alphabetical name order, with the noted exception in GuildMemberInfo.
    /// </summary>
    public enum Platform { Google = 1 }
    public enum Lang
    {
        /// <summary>
        /// e_Undefined holds 0, the value every unset Lang member reads as. The other names group
        /// by number, so KOREAN, ko_KR and (Lang)1 are the same value, and code cannot tell which
        /// alias was used.
        /// </summary>
        e_Undefined = 0, e_Ko = 1, ko_KR = 1, ko = 1, KR = 1, KO = 1, kor = 1, LANG_KOREAN = 1, KOREAN = 1,
        KOREA = 1, Kr = 1, Korea = 1, e_En = 2, LangEnglish = 2, LANG_EN_US = 2, ENGLISH = 2, USA = 2,
        LANG_ENGLISH = 2, ENGLISB = 2, EN = 2, e_Ja = 3, LANG_JAPANESE = 3, Japanese = 3, Jp = 3, Japan = 3,
        ja = 3, JAPANESE = 3, ja_JP = 3, e_ZhHans = 4, zh_CN = 4, LANG_SIMPLIFIED_CHINESE = 4, Chinese = 4,
        CHINESE = 4, ZH_CN = 4, e_ZhHant = 5, zh_TW = 5, Taiwan = 5, LANG_TAIWAN = 5, TW = 5, e_Ru = 6,
        Ru = 6, RUSSIAN = 6, e_De = 7, GERMAN = 7, e_Fr = 8, FRENCH = 8, e_It = 9, ITALIAN = 9, e_Es = 10,
        SPANISH = 10, e_Pt = 11, SEA_PORT = 11, e_Id = 12, SEA_INDO = 12, e_Vi = 13, LANG_VIETNAM = 13,
        /// <summary>
        /// Values run without gaps from 0 to 19, so a new language needs 20 or above to stay
        /// distinct.
        /// </summary>
        VN = 13, e_Ms = 14, e_Th = 15, e_Tr = 16, LOCAL = 17, HUNGARY = 18, SEA_ASIA = 19
    }
    public enum GameServerType
    {
        /// <summary>
        /// Three server kinds, numbered 1 to 3 with several aliases each. The 0 read from an absent
        /// ServerItem.gameServerType names none of them.
        /// </summary>
        GAME_DUNGEON = 1, LOGIN_GAME_SERVER = 1, GAME_SERVER = 1, NORMAL_GAME_SERVER = 1,
        GAME_DEATHMATCH = 2, DEATH_MATCH = 2, GAME_SERVER_TYPE_DEATH_MATCH = 2, GAME_BOSSRAID_SERVER = 3,
        BOSS_RAID = 3
    }
    public enum ErrorCode
    {
        /// <summary>
        /// Zero carries many success aliases, so any errorCode that was never written reads as
        /// success. Since all of them are equal, testing against a single alias such as OK covers
        /// every one.
        /// </summary>
        OK = 0, NONE = 0, SUCCESS = 0, NO_ERROR = 0, None = 0, NoError = 0, CE_NONE = 0, EC_OK = 0,
        ERR_OK = 0, E_OK = 0, Success = 0, ERR_None = 0, ErrorNone = 0, ERRORCODE_NONE = 0, Okay = 0,
        /// <summary>
        /// Number 1 collects the timeout aliases. A switch can list only one of them, because C#
        /// rejects two case labels with the same constant value, for example RECV_TIMEOUT and
        /// RpcTimeout.
        /// </summary>
        ERR_NO_ERROR = 0, RECV_TIMEOUT = 1, TIMEOUT = 1, ERROR_RPC_TIMEOUT = 1, ERR_MESSAGE_TIMEOUT = 1,
        COMMON_NETWORK_TIMEOUT = 1, EC_TIMEOUT = 1, Timeout = 1, TimeOut = 1, RPC_TIMEOUT = 1,
        CLIENT_TIMEOUT = 1, RpcTimeout = 1, TIMEOUT_ERR = 1, GameRpcNoReply = 1, NotEnoughGem = 2,
        INSUFFICIENT_GEM = 2, COMMON_NOT_ENOUGH_GEM = 2, GEM_NOT_ENOUGH = 2, ERR_GEM_NOT_ENOUGH = 2,
        COMMON_NOT_ENOUGH_GOLD = 3, LHS_ERR_GOLD_NOT_ENOUGH = 3, ERRORCODE_CLIENT_FAIL_CONNECT = 4,
        COMMCLIENT_ERROR_SERVER_UNREACHABLE = 4, NotConnectableServer = 4, E_ALREADY_EXIST_GUILD_NAME = 5,
        E_EXIST_GUILD_NAME = 5, CE_RANK_BATCH_IN_PROGRESS = 6,
        ERRORCODE_CLIENT_FAIL_CONNECT_LOGIN_SERVER = 7, E_INVALID_NAME = 8, FAILED_GENERIC = 9,
        NOT_ENOUGH_SUMMON_STONE = 10, LOW_RANK_GROUP = 11, E_CHAR_NAME_DUPLICATED = 12, NO_GUILD = 13,
        E_ALREADY_CANCEL_GUILD = 14, COMMON_INSUFFICIENT_SPACE = 15, PVP_NOMORE_TICKET = 16,
        COMMON_NEED_REPAIR_ITEM = 17, STORY_NOMORE_PASSTICKET = 18, Game__LADDER_HAS_NOT_ENOUGH_GEM = 19,
        E_USER_REJOIN_GUILD_FIX_TIME = 20, LHS_ERR_ITEM_NOT_ENOUGH = 21, DUNGEON_CASE_CLOSED = 22,
        MAILBOX_TIMEOUT = 23, MAX_ENCHANT_LEVEL = 24, ServerFailure = 25, ERR_Item_Already_Full = 26,
        DEATH_RANK_ALREADY_BATCHED = 27, ERRORCODE_CLIENT_FAIL_AUTH = 28, SHOP_PRODUCT_STOCK = 29,
        /// <summary>
        /// Codes continue past EC_LAST = 30 up to 82, so a check such as code &lt; EC_LAST leaves
        /// out every value from 31 to 82.
        /// </summary>
        EC_LAST = 30, ROOM_NOT_FOUND = 31, CHALLENGE_CLOSED = 32, HERO_BATTLE_RANK_BATCH_PERIOD = 33,
        NoMatchRequireItem = 34, INVITE_CHAR_DENIAL = 35, SEASON_RANK_STAT = 36,
        ERROR_DAILY_DUNGEON_RETRY_COUNT_EXPIRED = 37, ERROR = 38, FAILED_RANKING_BATCHING = 39,
        _103_LackContentData = 40, COMMON_REWARD_DELAY = 41, COMMON_DM_DP_IS_OVER = 42,
        COMMON_INVALID_EMBLEM_LEVEL = 43, INVEN_EXPAND_WARN_EMBLEM_MAIN_ITEM = 44,
        COMMON_NOT_ENOUGH_ENERGY = 45, COMMON_MATCHING_CANCELED = 46, COMMON_DB_FAIL = 47,
        COMMON_WRONG_JSON = 48, COMMON_INTERNAL_LOGIC_ERROR = 49, COMMON_NOT_EXISTED_IN_DB = 50,
        COMMON_ALREADY_USED_PASSTICKET = 51, SUPPORTLANG_COMM = 52, COMMON_ALREADY_ACCEPTED_FRIEND = 53,
        RANK_BATCH_REST = 54, Network__RPC_FAILED = 55, E_ALREADY_EXIST_GUILD_NAME_UNUSED = 56,
        NOT_COLLECT_GEM = 57, ERROR_COMBINE_EQUIPPED = 58, CANT_FUSION_LEGEND = 59,
        CANT_FUSION_NOLEGEND = 60, LHS_ERR_ITEM_NOT_ENOUGH_ROUNDCNT = 61, USER_IS_NOT_ONLINE = 62,
        INVITE_VERSION_MISMATCH = 63, INVITE_NOT_AVAILABLE = 64, INVITE_INGAME = 65,
        COMMUNITY_INVITE_TARGET_NOT_FOUND = 66, IN_RANK_BATCH = 67, CHANGE_SERVER_URL = 68,
        SERVER_MAINTENANCE_MODE = 69, ERROR_CODE_DOWNLOAD_FAILED = 70, MULTIPLE_ID_NOT_ALLOWED = 71,
        INVALID_PARAMETER_ITEM_TYPE = 72, LAST_RECIEPT = 73, ProductNoExsit = 74, ALREADY_BOUGHT = 75,
        SELECT_SERVER_NOT_EXIST = 76, FailedBuyProduct = 77, MAINTENANCE = 78, MAINTENANCE_WHITE = 79,
        /// <summary>
        /// 82 is the highest value. A new code needs 83 or above, because reusing a number turns
        /// the new name into an alias of the existing meaning.
        /// </summary>
        KIC_BY_OPTION = 80, INVALID_REQUEST = 81, DEATH_MATCH_BY_PENALTY = 82
    }
    [ProtoContract] public class ServerItem
    {
        /// <summary>
        /// Only MAINTENANCE = 1 is named, so an absent state reads as 0 and matches no member.
        /// </summary>
        public enum State { MAINTENANCE = 1 }
        /// <summary>
        /// curUser and maxUser are floats written as four fixed bytes each, so they can carry
        /// fractional values, unlike the unsigned port and serverNo.
        /// </summary>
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
        /// <summary>
        /// durability and maxDurability are signed, so a negative value survives a round trip. The
        /// unsigned levels, counts and types around them cannot drop below zero.
        /// </summary>
        [ProtoMember(1)] public int durability;
        [ProtoMember(2)] public uint enchantLevel;
        [ProtoMember(3)] public bool evolvable;
        [ProtoMember(4)] public bool evolveItem;
        [ProtoMember(5)] public uint exp;
        /// <summary>
        /// A 64-bit unsigned value written as a varint of up to ten bytes. RuneInfo.runeIid has the
        /// same type.
        /// </summary>
        [ProtoMember(6)] public ulong iid;
        [ProtoMember(7)] public uint itemLevel;
        [ProtoMember(8)] public uint itemReqLevel;
        [ProtoMember(9)] public uint itemType;
        [ProtoMember(10)] public uint lastRechargeTime;
        [ProtoMember(11)] public uint maxCount;
        [ProtoMember(12)] public int maxDurability;
        [ProtoMember(13)] public uint maxEnchantLevel;
        /// <summary>
        /// A float, while exp is a uint, so comparing the two converts exp to float. Above
        /// 16,777,216 a float cannot represent every integer, so exact equality can fail there.
        /// </summary>
        [ProtoMember(14)] public float maxExp;
        [ProtoMember(15)] public uint maxVal;
        [ProtoMember(16)] public uint minVal;
        [ProtoMember(17)] public List<ItemOption> options = new List<ItemOption>();
        [ProtoMember(18)] public uint prefixType;
        [ProtoMember(19)] public uint stackCount;
        /// <summary>
        /// Reads as 0 when absent, which ItemStatus names Normal among other aliases, so an
        /// unwritten status reads as Normal.
        /// </summary>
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
        /// <summary>
        /// options and optionsPiece are separate lists, and the contract does not link their
        /// lengths or pair their elements.
        /// </summary>
        [ProtoMember(3)] public List<uint> optionsPiece = new List<uint>();
        [ProtoMember(4)] public uint pieceCount;
        [ProtoMember(5)] public uint setId;
    }
    [ProtoContract] public class SkillInfo
    {
        [ProtoMember(1)] public uint skillIndex;
        [ProtoMember(2)] public uint skillLevel;
        /// <summary>
        /// 0 and 1 are the only named SkillStatus values, and an absent status reads as 0.
        /// </summary>
        [ProtoMember(3)] public SkillStatus status;
    }
    public enum NoticeType { }
    [ProtoContract] public class MailInfo
    {
        public enum MailType
        {
            /// <summary>
            /// Numbered from 1 to 30 without gaps, so an absent mailType reads as 0, which names no
            /// mail type.
            /// </summary>
            MT_GUILD_CHECK = 1, MT_DAILY = 2, MT_RETURN = 3, MT_ROULETTE = 4, MT_SHOP = 5, MT_FRIENDSHIP = 6,
            MT_BANGUILD = 7, MT_LOGINBONUS = 8, MT_VIP_LEVEL_BONUS = 9, MT_VIP_WEEKLY_BONUS = 10,
            MT_DEATH_USER_RANKREWARD = 11, MT_DEATH_GUILD_RANKREWARD = 12, MT_DEATH_SEASON_RANKREWARD = 13,
            MT_1ON1_USER_RANKREWARD = 14, MT_1ON1_SEASON_RANKREWARD = 15, MT_BOSS_USER_RANKREWARD = 16,
            MT_BOSS_GUILD_RANKREWARD = 17, MT_MAINTENANCE_BONUS = 18, MT_GMS_COUPON_GOODS = 19,
            MT_GMS_COUPON_CASH = 20, MT_GMS_OFFERWALL = 21, MT_EVENT_REWARD = 22, MT_MONTHSOL = 23,
            MT_MONTHSOL_PLUS = 24, MT_DUNGEON_USER_RANKREWARD = 25, MT_FRIEND_INVITE = 26,
            MT_LABYRINTH_USER_RANKREWARD = 27, MT_LEVELUP_BLESS = 28, MT_TOWERWAR_RANK_REWARD = 29,
            MT_TOWERWAR_PARTCIPATION_REWARD = 30
        }
        [ProtoMember(1)] public uint csn;
        [ProtoMember(2)] public uint giftCount;
        [ProtoMember(3)] public uint giftType;
        [ProtoMember(4)] public uint mailNo;
        [ProtoMember(5)] public MailInfo.MailType mailType;
        [ProtoMember(6)] public string postMsg = "";
        /// <summary>
        /// Signed, unlike the unsigned time members elsewhere in this file, so a negative restTime
        /// is carried as written, at a cost of ten bytes.
        /// </summary>
        [ProtoMember(7)] public int restTime;
        [ProtoMember(8)] public string targetName = "";
    }
    [ProtoContract] public class CharBriefInfo
    {
        [ProtoMember(1)] public uint classType;
        [ProtoMember(2)] public uint csn;
        /// <summary>
        /// The spelling euipqedItems is kept, and its sort position gave it number 3. Only that
        /// number reaches the wire, so a rename is harmless but a renumber is not.
        /// </summary>
        [ProtoMember(3)] public List<ItemInfo> euipqedItems = new List<ItemInfo>();
        [ProtoMember(4)] public uint gsn;
        [ProtoMember(5)] public Lang guildLangId;
        [ProtoMember(6)] public string guildName = "";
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
        /// <summary>
        /// An embedded ItemInfo with no initializer, so it stays null when number 6 is absent.
        /// MissionInfo.rewardItemInfo behaves the same way.
        /// </summary>
        [ProtoMember(6)] public ItemInfo rewardItemInfo;
        [ProtoMember(7)] public bool rewarded;
        [ProtoMember(8)] public uint type;
    }
    [ProtoContract] public class MissionInfo
    {
        public enum MissionType { }
        [ProtoMember(1)] public uint achivType;
        [ProtoMember(2)] public uint arg1;
        [ProtoMember(3)] public uint arg2;
        [ProtoMember(4)] public uint curPoint;
        [ProtoMember(5)] public uint goalPoint;
        [ProtoMember(6)] public ItemInfo rewardItemInfo;
        [ProtoMember(7)] public bool rewarded;
        [ProtoMember(8)] public uint missionId;
    }
    [ProtoContract] public class RecipeInfo
    {
        [ProtoMember(1)] public uint goldCost;
        [ProtoMember(2)] public ItemInfo itemInfo;
        /// <summary>
        /// Each material is a full ItemInfo, with its own options list, embedded as a separate
        /// length-delimited submessage.
        /// </summary>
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
        /// <summary>
        /// ShowType names only LEGENDARY = 1, but the showType member below is a uint, so code must
        /// cast, as in (uint)ShowType.LEGENDARY, which is 1.
        /// </summary>
        public enum ShowType { LEGENDARY = 1 }
        [ProtoMember(1)] public bool disable;
        [ProtoMember(2)] public uint index;
        [ProtoMember(3)] public uint jewelItemType;
        /// <summary>
        /// maxVal, minVal and val are signed, so option values below zero survive a round trip.
        /// </summary>
        [ProtoMember(4)] public int maxVal;
        [ProtoMember(5)] public int minVal;
        [ProtoMember(6)] public uint optionNo;
        [ProtoMember(7)] public uint showType;
        [ProtoMember(8)] public int val;
    }
    [ProtoContract] public class RuneRecipeInfo
    {
        [ProtoMember(1)] public uint craftSlotNo;
        [ProtoMember(2)] public ItemInfo itemInfo;
        [ProtoMember(3)] public List<ItemInfo> materials = new List<ItemInfo>();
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
        [ProtoMember(3)] public Lang guildLangId;
        [ProtoMember(4)] public string guildName = "";
        [ProtoMember(5)] public uint markBGColor;
        [ProtoMember(6)] public uint markColor;
        [ProtoMember(7)] public uint markType;
        [ProtoMember(8)] public string notice = "";
        [ProtoMember(9)] public uint towerJoin;
    }
    [ProtoContract] public class GuildMemberInfo
    {
        [ProtoMember(1)] public uint attendanceTime;
        [ProtoMember(2)] public string authLevel = "";
        [ProtoMember(3)] public uint csn;
        /// <summary>
        /// rewardRecvTime takes 4 and gsn takes 5, out of alphabetical order, unlike the
        /// surrounding members. Swapping the numbers would make each stored value decode into the
        /// other member.
        /// </summary>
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
        [ProtoMember(5)] public uint csn;
        [ProtoMember(6)] public uint gameServerNo;
        [ProtoMember(7)] public uint gameType;
        /// <summary>
        /// Embedded per friend with no initializer, so it is null for any entry whose bytes omit
        /// number 8.
        /// </summary>
        [ProtoMember(8)] public GuildMemberInfo guildMemberInfo;
        [ProtoMember(9)] public Lang langId;
        [ProtoMember(10)] public uint lastConnTime;
        [ProtoMember(11)] public uint level;
        [ProtoMember(12)] public bool online;
        /// <summary>
        /// A float, while the rejoinRestTime members of the guild answers are doubles.
        /// </summary>
        [ProtoMember(13)] public float restTime;
        [ProtoMember(14)] public uint usn;
    }
    public enum ItemStatus
    {
        Normal = 0, ITEM_STATUS_NORMAL = 0, NORMAL = 0, IsNormal = 0, NONE = 0, NSTATUS_NONE = 0,
        ITEM_STATUS_NONE = 0, IS_NONE = 0, UNEQUIP_ITEM = 0, IDLE = 0, ALIVE = 0, EQUIP_ITEM = 1,
        ITEM_STATUS_EQUIPPED = 1, Equipped = 1, EQUIPED = 1, EQUIP = 1, Equip = 1, STATUS_EQUIP = 1,
        /// <summary>
        /// WEARING and its aliases hold 2, a value distinct from the 1 of EQUIP_ITEM, so code that
        /// checks only one of them misses the other.
        /// </summary>
        IST_Wield = 1, Equip3 = 1, IS_USE = 1, WEARING = 2, WEAR_ITEM = 2, WEARED = 2,
        ITEM_STATUS_UNIDENTIFIED = 3, UNIDENTIFIED = 3, NEED_IDENTIFY = 3
    }
    [ProtoContract] public class RuneInfo
    {
        /// <summary>
        /// Numbered 1 and 2, so an absent slotStatus reads as 0 and is neither locked nor opened.
        /// </summary>
        public enum SlotStatus { SLOT_STATUS_LOCKED = 1, SLOT_STATUS_OPENED = 2 }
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
        /// <summary>
        /// startTime and endTime are unsigned and take numbers 4 and 1 in name order, so the
        /// contract does not check that one precedes the other.
        /// </summary>
        [ProtoMember(1)] public uint endTime;
        [ProtoMember(2)] public string eventStrKey = "";
        [ProtoMember(3)] public uint sectionType;
        [ProtoMember(4)] public uint startTime;
    }
    public enum SkillStatus
    {
        /// <summary>
        /// UNEQUIP_ITEM and EQUIP_ITEM also appear in ItemStatus with the same numbers, but the two
        /// are separate enum types. Comparing ItemStatus.EQUIP_ITEM with SkillStatus.EQUIP_ITEM
        /// therefore needs a cast before C# will compile it.
        /// </summary>
        SKILL_STATUS_NONE = 0, Normal = 0, NOT_ATTACH = 0, UNEQUIP_ITEM = 0, E_LEARNED = 0,
        SKILL_STATUS_EQUIPPED = 1, EQUIP_ITEM = 1, E_EQUIPPED = 1
    }
    public enum RankType
    {
        /// <summary>
        /// Numbered 1 to 16 with no zero member, so an unset RankType value matches no rank.
        /// </summary>
        RT_Tower_Guild = 1, RT_Tower_Attack = 2, RT_BOSS_RAID_POINT = 3, RT_BOSS_RAID_AGG = 4,
        DAILY_DUNGEON = 5, RT_DEATH = 6, RT_GUILD_DEATH = 7, RT_1ON1 = 8, RT_Tower_Progress = 9,
        LABYRINTH = 10, RT_1ON1_SEASON = 11, RT_DEATH_SEASON = 12, RANK_USER_DEATH_MATCH = 13,
        RANK_GUILD_DEATH_MATCH = 14, RANK_USER_BOSS_RAID = 15, RANK_GUILD_BOSS_RAID = 16
    }
    /// <summary>
    /// SectionType and CharacterClass both start at 1, so their default value 0 names no member.
    /// </summary>
    public enum SectionType { Normal = 1, Hard = 2, VeryHard = 3, Crack = 4, Quest = 5, eSection_Inn = 6 }
    public enum CharacterClass { e_Rook = 1, e_Striker = 2, e_Magician = 3, e_Dawn = 4 }
}
