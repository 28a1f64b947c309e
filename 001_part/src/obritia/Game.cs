// obritia.Game: the game server's messages, as protobuf-net contracts. Field numbers are ours; keep them stable.
using System.Collections.Generic;
using ProtoBuf;

namespace obritia.Game
{
    /// <summary>
    /// Nested as simpleInfo (field 6) inside CharacterTotalInfo. On the wire only the field numbers
    /// travel, so renaming a C# field is harmless but renumbering breaks every peer. The string
    /// initializers mean a message that lacks name or guildName reads back with empty strings
    /// instead of null. A missing uint reads back as 0.
    /// </summary>
    [ProtoContract] public class CharacterSimpleInfo
    {
        /// <summary>
        /// Only the enum's numeric value is encoded, as a varint. guildLangId and langId therefore
        /// decode to whatever number the sender wrote, named member or not.
        /// </summary>
        [ProtoMember(1)] public Common.Lang guildLangId;
        [ProtoMember(2)] public string guildName = "";
        [ProtoMember(3)] public Common.Lang langId;
        [ProtoMember(4)] public string name = "";
        [ProtoMember(5)] public uint objectType;
        /// <summary>
        /// usn and objectType are plain varints. A value under 128 costs one byte after its
        /// one-byte tag, and a value near the uint maximum costs five.
        /// </summary>
        [ProtoMember(6)] public uint usn;
        [ProtoMember(7)] public uint slotNo;
        [ProtoMember(8)] public uint charNo;
        [ProtoMember(9)] public uint exp;
        [ProtoMember(10)] public uint invenSize;
        [ProtoMember(11)] public uint level;
    }
    /// <summary>
    /// curPos and destPos are nested Vector messages with no initializer. A request that omits
    /// either one arrives with that field null, so readers must check before touching x or z.
    /// </summary>
    [ProtoContract] public class MoveReq
    {
        [ProtoMember(1)] public Vector curPos;
        [ProtoMember(2)] public Vector destPos;
        [ProtoMember(3)] public uint objectId;
        /// <summary>
        /// The tick is a varint whose size grows with its value. 100000 is above 16383 and below
        /// 2097152, so it takes three bytes. A value above 268435455 takes five.
        /// </summary>
        [ProtoMember(4)] public uint tick;
    }
    /// <summary>
    /// Carries only the destination and the object, with no starting position or tick. A receiver
    /// of this message has only the end point to work from.
    /// </summary>
    [ProtoContract] public class MoveNoti
    {
        [ProtoMember(1)] public Vector destPos;
        [ProtoMember(2)] public uint objectId;
    }
    [ProtoContract] public class LeaveRoomReq
    {
        [ProtoMember(1)] public uint objectId;
    }
    /// <summary>
    /// Beside the leaving objectId, this carries hostObjectId and usn. All three are uints that
    /// read back as 0 when the sender left them unset.
    /// </summary>
    [ProtoContract] public class LeaveRoomNoti
    {
        [ProtoMember(1)] public uint hostObjectId;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public uint usn;
    }
    /// <summary>
    /// The items list is created by the initializer, so a notice with no drops serializes to zero
    /// bytes and still reads back as an empty list, never null.
    /// </summary>
    [ProtoContract] public class DropItemNoti
    {
        /// <summary>
        /// Declared inside DropItemNoti, so code names it DropItemNoti.DropItemInfo. Each list
        /// element is written as its own length-prefixed sub-message under field 1.
        /// </summary>
        [ProtoContract] public class DropItemInfo
        {
            /// <summary>
            /// info is a nested Common.ItemInfo with no initializer, so it is null after reading
            /// whenever the sender left it out.
            /// </summary>
            [ProtoMember(1)] public Common.ItemInfo info;
            [ProtoMember(2)] public uint itemId;
            [ProtoMember(3)] public uint objectId;
            [ProtoMember(4)] public Vector pos;
            /// <summary>
            /// A bool is encoded as a varint 0 or 1. false is the default, so publicItem reads as
            /// false both when sent as false and when omitted.
            /// </summary>
            [ProtoMember(5)] public bool publicItem;
        }
        [ProtoMember(1)] public List<DropItemNoti.DropItemInfo> items = new List<DropItemNoti.DropItemInfo>();
    }
    [ProtoContract] public class PickUpItemReq
    {
        /// <summary>
        /// csn here is a uint. RankInfo.csn is a string, so the two fields share a name but not an
        /// encoding.
        /// </summary>
        [ProtoMember(1)] public uint csn;
        [ProtoMember(2)] public uint itemId;
        [ProtoMember(3)] public uint itemType;
        /// <summary>
        /// Sent as text. This contract fixes no format for the date and time, so both ends must
        /// agree on one outside the message.
        /// </summary>
        [ProtoMember(4)] public string localDateTime = "";
        [ProtoMember(5)] public uint objectId;
    }
    /// <summary>
    /// success defaults to false, so an answer that never sets it reads as a failed pickup.
    /// itemInfo stays null unless the sender filled it.
    /// </summary>
    [ProtoContract] public class PickUpItemAns
    {
        [ProtoMember(1)] public uint itemId;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint objectId;
        [ProtoMember(4)] public bool success;
    }
    /// <summary>
    /// Both context members are nested messages with no initializer. On the receiving side,
    /// deathMatchContext or stageContext is null unless the sender built it, so a handler has to
    /// test each one before reading it.
    /// </summary>
    [ProtoContract] public class EnterRoomReq
    {
        /// <summary>
        /// Distinct from EnterRoomAns.DeathMatchContext: same short name, different fields. Code
        /// outside the enclosing class must qualify which one it means.
        /// </summary>
        [ProtoContract] public class DeathMatchContext
        {
            [ProtoMember(1)] public uint avatarDifficulty;
            /// <summary>
            /// MatchType has no member for 0, so a freshly built context holds a value that matches
            /// none of the enum's names until matchType is assigned.
            /// </summary>
            [ProtoMember(2)] public MatchType matchType;
        }
        /// <summary>
        /// Unlike EnterRoomAns.StageContext, this one holds the two booster flags and a ticket id.
        /// Both flags read false when omitted.
        /// </summary>
        [ProtoContract] public class StageContext
        {
            [ProtoMember(1)] public bool useExpBoosterGem;
            [ProtoMember(2)] public bool useSpdBoosterGem;
            [ProtoMember(3)] public uint ticketId;
        }
        [ProtoMember(1)] public EnterRoomReq.DeathMatchContext deathMatchContext;
        [ProtoMember(2)] public bool fastEnter;
        [ProtoMember(3)] public uint guildTowerFloor;
        [ProtoMember(4)] public bool isPublic;
        [ProtoMember(5)] public uint labyrinthFloor;
        [ProtoMember(6)] public uint levelIndex;
        [ProtoMember(7)] public uint roomNo;
        [ProtoMember(8)] public uint secureTypeHackCount;
        [ProtoMember(9)] public EnterRoomReq.StageContext stageContext;
        [ProtoMember(10)] public uint tick;
        /// <summary>
        /// RoomType maps 0 to NONE and its aliases, so a request whose type was never set decodes
        /// as NONE.
        /// </summary>
        [ProtoMember(11)] public RoomType type;
    }
    /// <summary>
    /// The largest answer here, with 38 fields. A field number up to 15 fits its tag in one byte,
    /// while 16 and above need two. For field 38 the tag is (38 &lt;&lt; 3) | 2 = 306, which
    /// exceeds 127 and so takes two varint bytes. Every context and record member is a nested
    /// message that stays null when not sent. Every list is pre-created and reads back empty.
    /// </summary>
    [ProtoContract] public class EnterRoomAns
    {
        /// <summary>
        /// The answer-side stage context. items is pre-created, while dropData and pcStats are
        /// nested messages that may arrive null.
        /// </summary>
        [ProtoContract] public class StageContext
        {
            [ProtoMember(1)] public StageDropData dropData;
            /// <summary>
            /// Each ItemInfo is a separate length-prefixed element under field 2. Their order is
            /// kept as sent.
            /// </summary>
            [ProtoMember(2)] public List<Common.ItemInfo> items = new List<Common.ItemInfo>();
            [ProtoMember(3)] public CalculatedPcStats pcStats;
            [ProtoMember(4)] public uint ticketId;
        }
        /// <summary>
        /// The same type backs two members of the answer, dailyContext (4) and returnContext (26).
        /// Adding a field here changes both.
        /// </summary>
        [ProtoContract] public class DailyContext
        {
            [ProtoMember(1)] public List<Common.ItemInfo> dailyRewards = new List<Common.ItemInfo>();
            [ProtoMember(2)] public uint dayCount;
            [ProtoMember(3)] public uint restDayCount;
        }
        /// <summary>
        /// Twenty-five uint prices. Zero is the default, so a price of 0 and a price that was never
        /// sent decode identically. A reader cannot tell a free item from a missing entry using
        /// this message alone.
        /// </summary>
        [ProtoContract] public class PriceContext
        {
            [ProtoMember(1)] public uint bossRaidAwakenEnterStone;
            [ProtoMember(2)] public uint bossRaidAwakenSummonStone;
            [ProtoMember(3)] public uint bossRaidResurrectGem;
            [ProtoMember(4)] public uint campaignCrackEnergy;
            [ProtoMember(5)] public uint campaignHardEnergy;
            [ProtoMember(6)] public uint campaignNormalEnergy;
            [ProtoMember(7)] public uint campaignResurrectGem;
            [ProtoMember(8)] public uint campaignVeryHardEnergy;
            [ProtoMember(9)] public uint craftListRefreshGem;
            [ProtoMember(10)] public uint dailyDungeonEnergy;
            [ProtoMember(11)] public uint dailyDungeonRerunGem;
            [ProtoMember(12)] public uint deathMatchResurrectGem;
            [ProtoMember(13)] public uint deathMatchSoloResurrectGem;
            [ProtoMember(14)] public uint enchantGemExp;
            [ProtoMember(15)] public uint expBoosterGem;
            [ProtoMember(16)] public uint expBoosterGold;
            [ProtoMember(17)] public uint fusionExpGem;
            [ProtoMember(18)] public uint hpPotionGold;
            [ProtoMember(19)] public uint identifyGem;
            [ProtoMember(20)] public uint labyrinthEnergy;
            [ProtoMember(21)] public uint labyrinthResurrectGem;
            [ProtoMember(22)] public uint mpPotionGold;
            [ProtoMember(23)] public uint rouletteGem;
            [ProtoMember(24)] public uint runeCraftRefreshGem;
            [ProtoMember(25)] public uint spdBoosterGem;
        }
        /// <summary>
        /// Mixes open-level thresholds, counters, flags and three lists. The lists are pre-created,
        /// so they read back empty rather than null when the sender adds nothing.
        /// </summary>
        [ProtoContract] public class VillageContext
        {
            [ProtoMember(1)] public uint achivRewardCount;
            [ProtoMember(2)] public uint bossRaidOpenLevel;
            [ProtoMember(3)] public uint craftOpenLevel;
            [ProtoMember(4)] public uint dailyDungeonOpenLevel;
            [ProtoMember(5)] public uint dmAiOpenLevel;
            [ProtoMember(6)] public bool dmGuildLadderOpen;
            /// <summary>
            /// A float is written as a fixed four-byte value. A non-zero multiplier therefore costs
            /// five bytes including its tag, whatever its size.
            /// </summary>
            [ProtoMember(7)] public float dmGuildLadderPointMultiplier;
            [ProtoMember(8)] public uint dmGuildLadderRestTime;
            [ProtoMember(9)] public uint dmGuildOpenLevel;
            [ProtoMember(10)] public uint dmPersonalOpenLevel;
            [ProtoMember(11)] public uint guildCreateLevel;
            [ProtoMember(12)] public uint heroSkillOpenLevel;
            [ProtoMember(13)] public uint labyrinthOpenLevel;
            [ProtoMember(14)] public uint mailCount;
            [ProtoMember(15)] public uint missionRewardCount;
            /// <summary>
            /// Each string is its own length-prefixed entry under field 16. Their order is
            /// preserved, and duplicates are kept as sent.
            /// </summary>
            [ProtoMember(16)] public List<string> newAvatarCodes = new List<string>();
            [ProtoMember(17)] public bool newCraft;
            [ProtoMember(18)] public List<string> newProductCodes = new List<string>();
            [ProtoMember(19)] public List<Common.OpEvent> opEvents = new List<Common.OpEvent>();
            /// <summary>
            /// protobuf-net writes a List&lt;uint&gt; unpacked unless told otherwise, so each
            /// element gets its own tag. Three entries of 10 cost 3 × (1 tag + 1 value) = 6 bytes.
            /// </summary>
            [ProtoMember(20)] public List<uint> runeBreakMatCounts = new List<uint>();
            [ProtoMember(21)] public List<uint> runeUnequipGold = new List<uint>();
            [ProtoMember(22)] public bool shopEvent;
        }
        /// <summary>
        /// The answer's death-match settings, unrelated in shape to EnterRoomReq.DeathMatchContext
        /// despite the shared name.
        /// </summary>
        [ProtoContract] public class DeathMatchContext
        {
            [ProtoMember(1)] public uint minStartPlayer;
            [ProtoMember(2)] public uint resurrectTimeSec;
            [ProtoMember(3)] public uint startCountDownSec;
            [ProtoMember(4)] public uint unstableNetworkCheckTick;
        }
        /// <summary>
        /// bossRaidInfo is a nested message and null unless sent. Its own lists are pre-created, so
        /// once it is present they are never null.
        /// </summary>
        [ProtoMember(1)] public BossRaidInfo bossRaidInfo;
        [ProtoMember(2)] public uint costEnergy;
        [ProtoMember(3)] public uint costPvpTicket;
        [ProtoMember(4)] public EnterRoomAns.DailyContext dailyContext;
        [ProtoMember(5)] public EnterRoomAns.DeathMatchContext deathMatchContext;
        [ProtoMember(6)] public DeathMatchLadderRecord deathMatchLadderRec;
        [ProtoMember(7)] public uint deathMatchPenaltyPoint;
        [ProtoMember(8)] public uint deathMatchPenaltyRemain;
        /// <summary>
        /// A repeated nested message. Every DeathMatchRecord is framed separately, so the list can
        /// be any length, including zero.
        /// </summary>
        [ProtoMember(9)] public List<DeathMatchRecord> deathMatchRecs = new List<DeathMatchRecord>();
        [ProtoMember(10)] public DeathMatchSeasonInfo deathMatchSeasonInfo;
        [ProtoMember(11)] public uint endTime;
        /// <summary>
        /// Common.ErrorCode is sent as its numeric value. Some other answers here declare errorCode
        /// as a plain uint, and both encode as the same varint.
        /// </summary>
        [ProtoMember(12)] public Common.ErrorCode errorCode;
        [ProtoMember(13)] public RankReward guildRankReward;
        [ProtoMember(14)] public uint hostObjectId;
        [ProtoMember(15)] public bool isPublic;
        [ProtoMember(16)] public List<Common.MobInfo> mobInfos = new List<Common.MobInfo>();
        /// <summary>
        /// Reuses ChangeOptionReq.OptionInfo. Renumbering that class changes this field,
        /// StartGameNoti.options and ChangeOptionReq.options all at once.
        /// </summary>
        [ProtoMember(17)] public List<ChangeOptionReq.OptionInfo> options = new List<ChangeOptionReq.OptionInfo>();
        /// <summary>
        /// Each player is a full CharacterTotalInfo with its own items, skills and stages, so this
        /// list dominates the answer's size when a room is crowded.
        /// </summary>
        [ProtoMember(18)] public List<CharacterTotalInfo> players = new List<CharacterTotalInfo>();
        [ProtoMember(19)] public EnterRoomAns.PriceContext priceContext;
        [ProtoMember(20)] public uint rankBatchRestTime;
        /// <summary>
        /// An unpacked List&lt;bool&gt; costs two bytes per entry, tag plus a 0 or 1 byte. Four
        /// flags therefore take eight bytes.
        /// </summary>
        [ProtoMember(21)] public List<bool> ready = new List<bool>();
        [ProtoMember(22)] public bool reconnectRoom;
        [ProtoMember(23)] public uint restEnergy;
        [ProtoMember(24)] public uint restGem;
        [ProtoMember(25)] public uint resurrectLimit;
        [ProtoMember(26)] public EnterRoomAns.DailyContext returnContext;
        [ProtoMember(27)] public uint roomLevel;
        [ProtoMember(28)] public uint roomNo;
        /// <summary>
        /// RoomState starts at 1, so a default 0 matches no named state. Code that switches on
        /// roomState needs a default branch.
        /// </summary>
        [ProtoMember(29)] public RoomState roomState;
        [ProtoMember(30)] public RankReward seasonRankReward;
        [ProtoMember(31)] public uint sectionType;
        [ProtoMember(32)] public EnterRoomAns.StageContext stageContext;
        [ProtoMember(33)] public uint stageIndex;
        /// <summary>
        /// An unpacked list of uints, one tagged varint per entry. An empty list writes nothing and
        /// reads back empty.
        /// </summary>
        [ProtoMember(34)] public List<uint> teamId = new List<uint>();
        [ProtoMember(35)] public RoomType type;
        /// <summary>
        /// A port still travels as a full uint varint. 65535 lies between 16384 and 2097151, so it
        /// takes three bytes.
        /// </summary>
        [ProtoMember(36)] public uint udpPort;
        [ProtoMember(37)] public RankReward userRankReward;
        [ProtoMember(38)] public EnterRoomAns.VillageContext villageContext;
    }
    [ProtoContract] public class EnterRoomNoti
    {
        /// <summary>
        /// deathMatchRec and player are nested messages and null when absent. teamId is a single
        /// uint here, unlike the List&lt;uint&gt; of the same name in EnterRoomAns.
        /// </summary>
        [ProtoMember(1)] public DeathMatchRecord deathMatchRec;
        [ProtoMember(2)] public CharacterTotalInfo player;
        [ProtoMember(3)] public uint teamId;
    }
    /// <summary>
    /// skillIndex here is a signed int, while SkillEndReq, HitReq and others use uint. A negative
    /// int is encoded as a ten-byte varint, so -1 costs eleven bytes with its tag.
    /// </summary>
    [ProtoContract] public class SkillReq
    {
        [ProtoMember(1)] public float chargeRatio;
        [ProtoMember(2)] public uint comboIndex;
        /// <summary>
        /// Floats such as netDelay and chargeRatio always take four bytes when non-zero. Fractions
        /// survive only to single precision.
        /// </summary>
        [ProtoMember(3)] public float netDelay;
        [ProtoMember(4)] public uint objectId;
        [ProtoMember(5)] public Vector pos;
        [ProtoMember(6)] public float rot_y;
        [ProtoMember(7)] public uint serverTick;
        [ProtoMember(8)] public int skillIndex;
        [ProtoMember(9)] public uint skillSeqNum;
        [ProtoMember(10)] public Vector skillTargetPos;
        [ProtoMember(11)] public uint targetObjectId;
        [ProtoMember(12)] public uint tick;
    }
    /// <summary>
    /// One spawned object's full starting state: position, rotation, hp and mp, speed and target.
    /// It is carried in bulk by SpawnObjectNoti.
    /// </summary>
    [ProtoContract] public class SpawnObjectInfo
    {
        [ProtoContract] public class DefenceModeContext { }
        /// <summary>
        /// AIState maps 0 to NONE, so an object whose aiState was never set decodes as NONE.
        /// </summary>
        [ProtoMember(1)] public AIState aiState;
        [ProtoMember(2)] public uint bgObjState;
        [ProtoMember(3)] public bool bgObjectUsed;
        /// <summary>
        /// enchantType and spawnType are signed ints, so any negative value costs ten bytes on the
        /// wire. The unsigned fields around them can never go below zero.
        /// </summary>
        [ProtoMember(4)] public int enchantType;
        [ProtoMember(5)] public uint hp;
        [ProtoMember(6)] public uint level;
        [ProtoMember(7)] public uint maxHp;
        [ProtoMember(8)] public uint maxMp;
        [ProtoMember(9)] public uint mp;
        [ProtoMember(10)] public uint objectId;
        [ProtoMember(11)] public uint objectType;
        [ProtoMember(12)] public uint phaseIndex;
        [ProtoMember(13)] public Vector pos;
        [ProtoMember(14)] public float rot_y;
        [ProtoMember(15)] public uint skillIndex;
        [ProtoMember(16)] public int spawnType;
        [ProtoMember(17)] public Vector spawnerPos;
        [ProtoMember(18)] public float speed;
        [ProtoMember(19)] public uint targetObjectId;
    }
    /// <summary>
    /// Batches many spawns into one message. Each SpawnObjectInfo is length-prefixed, so an empty
    /// list serializes to zero bytes.
    /// </summary>
    [ProtoContract] public class SpawnObjectNoti
    {
        [ProtoMember(1)] public List<SpawnObjectInfo> objects = new List<SpawnObjectInfo>();
    }
    /// <summary>
    /// Has no members: it serializes to zero bytes, and reading any payload into it yields a fresh
    /// instance with unknown fields skipped.
    /// </summary>
    [ProtoContract] public class DestroyObjectNoti { }
    /// <summary>
    /// actionIndex, objectId and targetObjectId are all uints, and each reads 0 if omitted. The
    /// matching answer drops actionIndex.
    /// </summary>
    [ProtoContract] public class UseObjectReq
    {
        [ProtoMember(1)] public uint actionIndex;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public uint targetObjectId;
    }
    [ProtoContract] public class UseObjectAns
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public uint targetObjectId;
    }
    [ProtoContract] public class RegenObjectNoti
    {
        [ProtoMember(1)] public uint objectId;
    }
    /// <summary>
    /// triggerName is a length-prefixed string. The initializer keeps it non-null when the sender
    /// leaves it out.
    /// </summary>
    [ProtoContract] public class TriggerNoti
    {
        [ProtoMember(1)] public string triggerName = "";
    }
    /// <summary>
    /// Lists per-target hp changes. TargetInfo is a separate type from MpChangeNoti.TargetInfo,
    /// HitReq.TargetInfo and DamageNoti.TargetInfo, and the four are not interchangeable in code.
    /// </summary>
    [ProtoContract] public class HpChangeNoti
    {
        [ProtoContract] public class TargetInfo
        {
            [ProtoMember(1)] public bool critical;
            /// <summary>
            /// Signed, so damage can be written as a negative delta. -120 is encoded as a ten-byte
            /// varint, while +120 takes one byte. resultHp is unsigned and carries the absolute
            /// value after the change.
            /// </summary>
            [ProtoMember(2)] public int hpDelta;
            [ProtoMember(3)] public uint objectId;
            [ProtoMember(4)] public uint resultHp;
            [ProtoMember(5)] public bool showEffect;
        }
        [ProtoMember(1)] public List<HpChangeNoti.TargetInfo> targets = new List<HpChangeNoti.TargetInfo>();
    }
    /// <summary>
    /// Holds only a signed mpDelta and the objectId per target. It has no result field, unlike
    /// HpChangeNoti.TargetInfo.
    /// </summary>
    [ProtoContract] public class MpChangeNoti
    {
        [ProtoContract] public class TargetInfo
        {
            [ProtoMember(1)] public int mpDelta;
            [ProtoMember(2)] public uint objectId;
        }
        [ProtoMember(1)] public List<MpChangeNoti.TargetInfo> targets = new List<MpChangeNoti.TargetInfo>();
    }
    /// <summary>
    /// Position, facing and speed of a chaser together with its target. pos is a nested Vector and
    /// may be null.
    /// </summary>
    [ProtoContract] public class ChaseTargetNoti
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public Vector pos;
        [ProtoMember(3)] public float rot_y;
        [ProtoMember(4)] public float speed;
        [ProtoMember(5)] public uint targetObjectId;
    }
    /// <summary>
    /// delay and rotInterpolTime are floats, written as fixed four-byte values when non-zero.
    /// syncForce is a bool that reads false when omitted.
    /// </summary>
    [ProtoContract] public class AttackTargetNoti
    {
        [ProtoMember(1)] public bool critical;
        [ProtoMember(2)] public float delay;
        [ProtoMember(3)] public uint objectId;
        [ProtoMember(4)] public Vector pos;
        [ProtoMember(5)] public float rotInterpolTime;
        [ProtoMember(6)] public float rot_y;
        [ProtoMember(7)] public uint skillIndex;
        [ProtoMember(8)] public bool syncForce;
        [ProtoMember(9)] public uint targetObjectId;
    }
    /// <summary>
    /// One hit report covering many targets. Each HitReq.TargetInfo carries its own position and
    /// two local-state flags, beside the attacker-wide fields in the outer message.
    /// </summary>
    [ProtoContract] public class HitReq
    {
        [ProtoContract] public class TargetInfo
        {
            /// <summary>
            /// A float rotation. It is independent of the outer message's fields and is repeated
            /// once per target.
            /// </summary>
            [ProtoMember(1)] public float attackRotation;
            [ProtoMember(2)] public bool critical;
            [ProtoMember(3)] public bool isLocalGotoHitState;
            [ProtoMember(4)] public bool isLocalPushBack;
            [ProtoMember(5)] public uint objectId;
            [ProtoMember(6)] public Vector pos;
        }
        [ProtoMember(1)] public Vector attackerPos;
        [ProtoMember(2)] public float chargeRatio;
        [ProtoMember(3)] public uint comboIndex;
        [ProtoMember(4)] public uint hitDetectIndex;
        [ProtoMember(5)] public float netDelay;
        [ProtoMember(6)] public uint objectId;
        [ProtoMember(7)] public uint ringOutObjId;
        [ProtoMember(8)] public uint skillIndex;
        [ProtoMember(9)] public uint skillSeqNum;
        [ProtoMember(10)] public List<HitReq.TargetInfo> targets = new List<HitReq.TargetInfo>();
        [ProtoMember(11)] public uint tick;
    }
    /// <summary>
    /// Reports the result of an attack across many targets. debuff is a nested message that may be
    /// null, while targets is pre-created.
    /// </summary>
    [ProtoContract] public class DamageNoti
    {
        [ProtoContract] public class TargetInfo
        {
            [ProtoMember(1)] public float attackRotation;
            [ProtoMember(2)] public bool critical;
            [ProtoMember(3)] public bool dead;
            [ProtoMember(4)] public bool gotoHitState;
            /// <summary>
            /// As in HpChangeNoti, a signed delta. Negative values are ten-byte varints, and
            /// resultHp carries the unsigned total.
            /// </summary>
            [ProtoMember(5)] public int hpDelta;
            [ProtoMember(6)] public uint objectId;
            [ProtoMember(7)] public Vector pos;
            [ProtoMember(8)] public bool pushed;
            [ProtoMember(9)] public uint resultHp;
            /// <summary>
            /// A per-target ringOutObjId, separate from the ringOutObjId on HitReq itself.
            /// </summary>
            [ProtoMember(10)] public uint ringOutObjId;
        }
        [ProtoMember(1)] public Vector attackPos;
        [ProtoMember(2)] public uint bossRaidPoint;
        [ProtoMember(3)] public uint comboIndex;
        [ProtoMember(4)] public uint damageType;
        [ProtoMember(5)] public Common.DebuffInfo debuff;
        [ProtoMember(6)] public uint hitDetectIndex;
        [ProtoMember(7)] public uint objectId;
        /// <summary>
        /// rageGauge is a float. A zero gauge is indistinguishable from one that was never sent.
        /// </summary>
        [ProtoMember(8)] public float rageGauge;
        [ProtoMember(9)] public uint skillIndex;
        [ProtoMember(10)] public List<DamageNoti.TargetInfo> targets = new List<DamageNoti.TargetInfo>();
    }
    /// <summary>
    /// Position and rotation sync carrying three flags. Each flag reads false when omitted, so only
    /// true values need to be written.
    /// </summary>
    [ProtoContract] public class SyncPosNoti
    {
        [ProtoMember(1)] public bool actionEnded;
        [ProtoMember(2)] public bool forceIdle;
        [ProtoMember(3)] public uint objectId;
        [ProtoMember(4)] public Vector pos;
        [ProtoMember(5)] public float rot_y;
        [ProtoMember(6)] public bool warpPos;
    }
    /// <summary>
    /// Carries the same position and rotation data as SyncPosNoti but without forceIdle or warpPos,
    /// and its field numbers differ. Bytes from one do not decode correctly as the other.
    /// </summary>
    [ProtoContract] public class SyncPosRotReq
    {
        [ProtoMember(1)] public bool actionEnded;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public Vector pos;
        [ProtoMember(4)] public float rot_y;
    }
    /// <summary>
    /// Same three fields with the same numbers and types as SyncRotSpeedNoti. A serialized request
    /// decodes into the notice unchanged, and the reverse holds too.
    /// </summary>
    [ProtoContract] public class SyncRotSpeedReq
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public float rot_y;
        [ProtoMember(3)] public float rot_y_speed;
    }
    [ProtoContract] public class SyncRotSpeedNoti
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public float rot_y;
        [ProtoMember(3)] public float rot_y_speed;
    }
    [ProtoContract] public class UseItemReq
    {
        [ProtoMember(1)] public uint itemType;
        [ProtoMember(2)] public uint targetObjectId;
        [ProtoMember(3)] public uint useCount;
    }
    /// <summary>
    /// itemType is a ulong here. uint and ulong share the varint encoding, so any value sent as
    /// uint decodes into this field unchanged.
    /// </summary>
    [ProtoContract] public class UseItemAns
    {
        [ProtoMember(1)] public ulong itemType;
        [ProtoMember(2)] public uint restCount;
        [ProtoMember(3)] public uint targetObjectId;
    }
    [ProtoContract] public class RoomListReq
    {
        [ProtoMember(1)] public RoomType type;
    }
    /// <summary>
    /// No members. Serializing it writes nothing, and reading discards every incoming field.
    /// </summary>
    [ProtoContract] public class RoomListAns { }
    /// <summary>
    /// Four length-prefixed strings. stackTrace has no size limit in this contract, so the message
    /// is as long as the text put into it.
    /// </summary>
    [ProtoContract] public class ExceptionReq
    {
        [ProtoMember(1)] public string appVersion = "";
        [ProtoMember(2)] public string deviceModel = "";
        [ProtoMember(3)] public string osName = "";
        [ProtoMember(4)] public string stackTrace = "";
    }
    [ProtoContract] public class SkillEndReq
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public Vector pos;
        [ProtoMember(3)] public float rot_y;
        [ProtoMember(4)] public uint skillIndex;
    }
    /// <summary>
    /// gameType reuses RoomType, so any alias of a room type value decodes to the same number here.
    /// </summary>
    [ProtoContract] public class ResurrectReq
    {
        [ProtoMember(1)] public RoomType gameType;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public uint targetObjectId;
        [ProtoMember(4)] public bool useGem;
    }
    [ProtoContract] public class ResurrectAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Vector pos;
        [ProtoMember(3)] public uint rest;
        [ProtoMember(4)] public uint resultHp;
        [ProtoMember(5)] public uint resultMp;
        [ProtoMember(6)] public float rot_y;
        /// <summary>
        /// A single nested SkillCoolTimeInfo, null unless sent. LoadSceneCompleteAllNoti carries a
        /// list of the same type instead.
        /// </summary>
        [ProtoMember(7)] public SkillCoolTimeInfo skillCoolTimeInfo;
    }
    /// <summary>
    /// Mirrors ResurrectAns's position, hp, mp and cooldown, adding objectId and targetObjectId but
    /// not errorCode or rest. The field numbers differ between the two.
    /// </summary>
    [ProtoContract] public class ResurrectNoti
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public Vector pos;
        [ProtoMember(3)] public uint resultHp;
        [ProtoMember(4)] public uint resultMp;
        [ProtoMember(5)] public float rot_y;
        [ProtoMember(6)] public SkillCoolTimeInfo skillCoolTimeInfo;
        [ProtoMember(7)] public uint targetObjectId;
    }
    [ProtoContract] public class RegisterUDPReq
    {
        [ProtoMember(1)] public uint usn;
    }
    /// <summary>
    /// key is a ulong varint. Large keys take up to ten bytes, and usn sits beside it as field 2.
    /// </summary>
    [ProtoContract] public class CheckUDPReq
    {
        [ProtoMember(1)] public ulong key;
        [ProtoMember(2)] public uint usn;
    }
    /// <summary>
    /// Four uint timing values and a tcp flag. The tcp flag reads false when omitted, so only a
    /// true value has to be sent.
    /// </summary>
    [ProtoContract] public class KeepAliveReq
    {
        [ProtoMember(1)] public uint avgRtt;
        [ProtoMember(2)] public uint clientTick;
        [ProtoMember(3)] public uint curRtt;
        [ProtoMember(4)] public uint serverTick;
        [ProtoMember(5)] public bool tcp;
        [ProtoMember(6)] public uint usn;
    }
    [ProtoContract] public class TestAllKillReq
    {
        [ProtoMember(1)] public uint objectId;
    }
    /// <summary>
    /// ReadyGameReq and ReadyGameAns each hold one bool in field 1, so their bytes are
    /// interchangeable. With ready false the body is empty, because false is not written.
    /// </summary>
    [ProtoContract] public class ReadyGameReq
    {
        [ProtoMember(1)] public bool ready;
    }
    [ProtoContract] public class ReadyGameAns
    {
        [ProtoMember(1)] public bool ready;
    }
    /// <summary>
    /// Adds objectId as field 1, which moves ready to field 2. Its bytes do not line up with
    /// ReadyGameReq or ReadyGameAns.
    /// </summary>
    [ProtoContract] public class ReadyGameNoti
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public bool ready;
    }
    [ProtoContract] public class StartGameReq
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public bool timer;
    }
    /// <summary>
    /// Several pre-created lists, a single nested awakenBossInfo that may be null, and an
    /// errorCode. restEnergy and restSummonStone are plain uints read as 0 when absent.
    /// </summary>
    [ProtoContract] public class StartGameAns
    {
        [ProtoMember(1)] public List<uint> avatarGrades = new List<uint>();
        [ProtoMember(2)] public List<CharacterTotalInfo> avatars = new List<CharacterTotalInfo>();
        [ProtoMember(3)] public Common.ErrorCode errorCode;
        [ProtoMember(4)] public List<bool> isRedTeam = new List<bool>();
        [ProtoMember(5)] public List<uint> objectIds = new List<uint>();
        [ProtoMember(6)] public bool timer;
        [ProtoMember(7)] public uint restEnergy;
        [ProtoMember(8)] public BossRaidBossInfo awakenBossInfo;
        [ProtoMember(9)] public List<Common.MobInfo> mobInfos = new List<Common.MobInfo>();
        [ProtoMember(10)] public uint restSummonStone;
    }
    [ProtoContract] public class StartGameNoti
    {
        /// <summary>
        /// A per-character remaining energy, nested so that StartGameNoti.restItems can list one
        /// per csn.
        /// </summary>
        [ProtoContract] public class RestItem
        {
            [ProtoMember(1)] public uint csn;
            [ProtoMember(2)] public uint restEnergy;
        }
        [ProtoMember(1)] public BossRaidBossInfo awakenBossInfo;
        [ProtoMember(2)] public List<bool> isRedTeam = new List<bool>();
        [ProtoMember(3)] public List<Common.MobInfo> mobInfos = new List<Common.MobInfo>();
        [ProtoMember(4)] public List<uint> objectIds = new List<uint>();
        [ProtoMember(5)] public List<ChangeOptionReq.OptionInfo> options = new List<ChangeOptionReq.OptionInfo>();
        [ProtoMember(6)] public List<StartGameNoti.RestItem> restItems = new List<StartGameNoti.RestItem>();
        [ProtoMember(7)] public bool success;
        [ProtoMember(8)] public bool timer;
    }
    /// <summary>
    /// Its EndType has no member for 0, so an unset endType names none of the listed types.
    /// </summary>
    [ProtoContract] public class EndGameNoti
    {
        /// <summary>
        /// Here ENDTYPE_KILLHOST is 2, but GuildTowerEndNoti.EndType gives the same name the value
        /// 1. Comparing by name across the two enums mixes different numbers.
        /// </summary>
        public enum EndType { ENDTYPE_KILLGUEST = 1, ENDTYPE_KILLHOST = 2 }
        [ProtoContract] public class DailyDungeonContext
        {
            [ProtoMember(1)] public uint dungeonType;
            [ProtoMember(2)] public uint floor;
            [ProtoMember(3)] public uint point;
            [ProtoMember(4)] public uint nextFloor;
            [ProtoMember(5)] public uint nextFloorStageIndex;
        }
        [ProtoMember(1)] public List<Common.ItemInfo> avatarItems = new List<Common.ItemInfo>();
        /// <summary>
        /// dailyDungeonCtx is null unless sent. Its five uints read as 0 when individually omitted.
        /// </summary>
        [ProtoMember(2)] public EndGameNoti.DailyDungeonContext dailyDungeonCtx;
        [ProtoMember(3)] public EndGameNoti.EndType endType;
        [ProtoMember(4)] public List<Common.ItemInfo> rewards = new List<Common.ItemInfo>();
        [ProtoMember(5)] public uint roundNo;
    }
    /// <summary>
    /// A bag of name and value pairs, where each OptionInfo is framed separately. The same
    /// OptionInfo type also rides inside EnterRoomAns and StartGameNoti.
    /// </summary>
    [ProtoContract] public class ChangeOptionReq
    {
        [ProtoContract] public class OptionInfo
        {
            [ProtoMember(1)] public string opName = "";
            [ProtoMember(2)] public uint val;
        }
        [ProtoMember(1)] public List<ChangeOptionReq.OptionInfo> options = new List<ChangeOptionReq.OptionInfo>();
    }
    [ProtoContract] public class ChangeOptionAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class LoadSceneCompleteReq
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public Vector villagePos;
    }
    /// <summary>
    /// usingItemInfos pairs each item type with an object and a float restTime. The three lists are
    /// pre-created, while villagePos may arrive null.
    /// </summary>
    [ProtoContract] public class LoadSceneCompleteAns
    {
        [ProtoContract] public class UsingItemInfo
        {
            [ProtoMember(1)] public uint itemType;
            [ProtoMember(2)] public uint objectId;
            [ProtoMember(3)] public float restTime;
        }
        [ProtoMember(1)] public List<CharacterInstanceInfo> infos = new List<CharacterInstanceInfo>();
        [ProtoMember(2)] public uint serverTick;
        [ProtoMember(3)] public List<uint> teamIds = new List<uint>();
        [ProtoMember(4)] public List<LoadSceneCompleteAns.UsingItemInfo> usingItemInfos = new List<LoadSceneCompleteAns.UsingItemInfo>();
        [ProtoMember(5)] public Vector villagePos;
    }
    [ProtoContract] public class LoadSceneCompleteNoti
    {
        [ProtoMember(1)] public CharacterInstanceInfo info;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public uint teamId;
    }
    [ProtoContract] public class RageReq
    {
        [ProtoMember(1)] public bool apply;
        [ProtoMember(2)] public uint objectId;
    }
    /// <summary>
    /// Two PerTeamInfo members, blue and red, each holding a pre-created list of PerUserInfo.
    /// juggernautInfo embeds a whole JuggernautChangeNoti as a nested message.
    /// </summary>
    [ProtoContract] public class DeathMatchInfoNoti
    {
        /// <summary>
        /// Each team's point total sits beside its per-user breakdown. Any consistency between the
        /// two is left to the sender.
        /// </summary>
        [ProtoContract] public class PerTeamInfo
        {
            [ProtoMember(1)] public uint point;
            [ProtoMember(2)] public List<DeathMatchInfoNoti.PerUserInfo> userInfos = new List<DeathMatchInfoNoti.PerUserInfo>();
        }
        [ProtoContract] public class PerUserInfo
        {
            [ProtoMember(1)] public uint deathCount;
            [ProtoMember(2)] public uint killCount;
            [ProtoMember(3)] public uint objectId;
            [ProtoMember(4)] public uint point;
        }
        /// <summary>
        /// blueTeam and redTeam have no initializer, so either one is null if the sender omitted
        /// it.
        /// </summary>
        [ProtoMember(1)] public DeathMatchInfoNoti.PerTeamInfo blueTeam;
        [ProtoMember(2)] public uint goalPoint;
        [ProtoMember(3)] public JuggernautChangeNoti juggernautInfo;
        [ProtoMember(4)] public DeathMatchInfoNoti.PerTeamInfo redTeam;
    }
    [ProtoContract] public class DeathMatchKillNoti
    {
        [ProtoMember(1)] public uint blueTeamPoint;
        [ProtoMember(2)] public uint redTeamPoint;
    }
    /// <summary>
    /// Results, records, rewards and the winner in one notice. All the lists are pre-created.
    /// </summary>
    [ProtoContract] public class DeathMatchEndNoti
    {
        public enum EndType { e_Consensus = 1 }
        /// <summary>
        /// Several names share each value, for example WIN_RED, RedWin and e_Red are all 2. Compare
        /// values rather than names: Enum.ToString on an aliased value may return any of its names.
        /// 0 has no name.
        /// </summary>
        public enum Winner
        {
            e_NoGame = 1, WIN_RED = 2, RedWin = 2, e_Red = 2, WIN_BLUE = 3, BlueWin = 3, e_Blue = 3, Draw = 4,
            e_Draw = 4, e_Loser = 5, e_Winner = 6
        }
        /// <summary>
        /// Per-object point breakdown. totalPoint is sent alongside its parts as its own field.
        /// </summary>
        [ProtoContract] public class PointInfo
        {
            [ProtoMember(1)] public uint killBonusPoint;
            [ProtoMember(2)] public uint objectId;
            [ProtoMember(3)] public uint oneVsOneWinPoint;
            [ProtoMember(4)] public uint starBonusPoint;
            [ProtoMember(5)] public uint totalPoint;
            [ProtoMember(6)] public uint winLosePoint;
        }
        public enum StarPointType { }
        [ProtoMember(1)] public List<Common.ItemInfo> avatarItems = new List<Common.ItemInfo>();
        [ProtoMember(2)] public List<DeathMatchRecord> deathMatchRecs = new List<DeathMatchRecord>();
        [ProtoMember(3)] public DeathMatchEndNoti.EndType endType;
        [ProtoMember(4)] public List<Common.ItemInfo> loseRewards = new List<Common.ItemInfo>();
        [ProtoMember(5)] public List<DeathMatchEndNoti.PointInfo> pointInfos = new List<DeathMatchEndNoti.PointInfo>();
        [ProtoMember(6)] public List<Common.ItemInfo> streakItems = new List<Common.ItemInfo>();
        [ProtoMember(7)] public List<Common.ItemInfo> winRewards = new List<Common.ItemInfo>();
        [ProtoMember(8)] public DeathMatchEndNoti.Winner winner;
    }
    [ProtoContract] public class ResetRoomNoti { }
    /// <summary>
    /// restTime is a uint and juggernautBountyUp a bool, and both read as zero or false when
    /// omitted.
    /// </summary>
    [ProtoContract] public class TimeSyncNoti
    {
        [ProtoMember(1)] public bool juggernautBountyUp;
        [ProtoMember(2)] public uint restTime;
    }
    /// <summary>
    /// startRank and endRank are plain uints. Their ordering is not checked here, and a reversed
    /// pair is carried as sent.
    /// </summary>
    [ProtoContract] public class RankRangeReq
    {
        [ProtoMember(1)] public uint endRank;
        [ProtoMember(2)] public bool isGuild;
        [ProtoMember(3)] public uint rankType;
        [ProtoMember(4)] public bool reqMyRank;
        [ProtoMember(5)] public uint seasonId;
        [ProtoMember(6)] public uint startRank;
        [ProtoMember(7)] public uint week;
    }
    /// <summary>
    /// myRank and enemyGuildRankInfo are nested messages that may be null. totalCount is a float,
    /// so very large counts lose exactness beyond 16777216.
    /// </summary>
    [ProtoContract] public class RankRangeAns
    {
        [ProtoMember(1)] public EnemyGuildRankInfo enemyGuildRankInfo;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public List<RankInfo> infos = new List<RankInfo>();
        [ProtoMember(4)] public RankInfo myRank;
        [ProtoMember(5)] public bool reqMyRank;
        [ProtoMember(6)] public float totalCount;
    }
    /// <summary>
    /// Item has no fields, yet every list element is still written as a tag and a zero length,
    /// which costs two bytes per element. Five items take ten bytes.
    /// </summary>
    [ProtoContract] public class RankListReq
    {
        [ProtoContract] public class Item { }
        [ProtoMember(1)] public List<RankListReq.Item> items = new List<RankListReq.Item>();
    }
    [ProtoContract] public class RankListAns { }
    [ProtoContract] public class BossRaidPhaseNoti
    {
        /// <summary>
        /// Per-object placement used when a phase changes. It repeats objectId, which is also the
        /// outer message's field 1.
        /// </summary>
        [ProtoContract] public class Position
        {
            [ProtoMember(1)] public uint objectId;
            [ProtoMember(2)] public Vector pos;
            [ProtoMember(3)] public float rot_y;
        }
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public uint phaseIndex;
        [ProtoMember(3)] public List<BossRaidPhaseNoti.Position> positions = new List<BossRaidPhaseNoti.Position>();
    }
    [ProtoContract] public class BossRaidEndNoti
    {
        /// <summary>
        /// One reward bundle per entry. bestRewardItem is a single nested ItemInfo that may be
        /// null, while baseRewardItems is pre-created.
        /// </summary>
        [ProtoContract] public class RewardInfo
        {
            [ProtoMember(1)] public List<Common.ItemInfo> baseRewardItems = new List<Common.ItemInfo>();
            [ProtoMember(2)] public Common.ItemInfo bestRewardItem;
            [ProtoMember(3)] public uint clearPoint;
            [ProtoMember(4)] public bool loser;
            [ProtoMember(5)] public uint rankPoint;
        }
        [ProtoMember(1)] public List<Common.ItemInfo> avatarItems = new List<Common.ItemInfo>();
        [ProtoMember(2)] public bool canMoveNextBossRoom;
        [ProtoMember(3)] public List<BossRaidRecord> records = new List<BossRaidRecord>();
        [ProtoMember(4)] public List<BossRaidEndNoti.RewardInfo> rewards = new List<BossRaidEndNoti.RewardInfo>();
        [ProtoMember(5)] public bool timeout;
    }
    [ProtoContract] public class BossRaidPhaseChangeEndNoti
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public uint phaseIndex;
    }
    [ProtoContract] public class ObjectStateChangeNoti
    {
        [ProtoMember(1)] public uint objectId;
    }
    /// <summary>
    /// regenHp and resultHp are unsigned, so a regeneration amount here can never be negative.
    /// </summary>
    [ProtoContract] public class SyncCharStateNoti
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public uint regenHp;
        [ProtoMember(3)] public uint resultHp;
    }
    /// <summary>
    /// dummy defaults to 0 and zero is not written, so an untouched request has an empty body.
    /// </summary>
    [ProtoContract] public class RechargeItemReq
    {
        [ProtoMember(1)] public uint dummy;
    }
    [ProtoContract] public class RechargeItemAns { }
    [ProtoContract] public class RechargeItemNoti
    {
        [ProtoMember(1)] public uint itemType;
        [ProtoMember(2)] public float restTime;
        [ProtoMember(3)] public uint stackCount;
    }
    /// <summary>
    /// candidates holds PolarVector entries, float distance and rotation pairs, beside an integer
    /// Vector startPos. warpSeq is carried as a plain uint.
    /// </summary>
    [ProtoContract] public class MobWarpNoti
    {
        [ProtoMember(1)] public List<PolarVector> candidates = new List<PolarVector>();
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public Vector startPos;
        [ProtoMember(4)] public uint warpSeq;
    }
    /// <summary>
    /// Holds the same warpSeq and objectId fields as MobWarpNoti, plus a Vector pos that may be
    /// null.
    /// </summary>
    [ProtoContract] public class MobWarpSyncReq
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public Vector pos;
        [ProtoMember(3)] public uint warpSeq;
    }
    [ProtoContract] public class SyncServerTimeNoti
    {
        [ProtoMember(1)] public uint time;
    }
    [ProtoContract] public class ChangeRoomReq
    {
        [ProtoMember(1)] public uint tick;
    }
    /// <summary>
    /// Wraps a complete EnterRoomAns as a nested message in field 1, so every change to
    /// EnterRoomAns also changes this answer. ans is null if not sent.
    /// </summary>
    [ProtoContract] public class ChangeRoomAns
    {
        [ProtoMember(1)] public EnterRoomAns ans;
    }
    [ProtoContract] public class GuildMatchReq
    {
        [ProtoMember(1)] public uint waitSec;
    }
    /// <summary>
    /// errorCode, roomNo and waitSec are all varints. An errorCode whose value is 0 is
    /// indistinguishable from an unset one.
    /// </summary>
    [ProtoContract] public class GuildMatchNoti
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint roomNo;
        [ProtoMember(3)] public uint waitSec;
    }
    /// <summary>
    /// count reads 0 both when sent as 0 and when omitted.
    /// </summary>
    [ProtoContract] public class CountDownNoti
    {
        [ProtoMember(1)] public uint count;
    }
    [ProtoContract] public class KeepStreakReq
    {
        [ProtoMember(1)] public uint gemPrice;
    }
    /// <summary>
    /// streak is a plain uint alongside errorCode, read as 0 when absent.
    /// </summary>
    [ProtoContract] public class KeepStreakAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint streak;
    }
    [ProtoContract] public class SoloMatchReq
    {
        [ProtoMember(1)] public uint waitSec;
    }
    [ProtoContract] public class SoloMatchAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    /// <summary>
    /// Like GuildMatchNoti but without waitSec. The field numbers for errorCode and roomNo match,
    /// so those two decode identically.
    /// </summary>
    [ProtoContract] public class SoloMatchNoti
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint roomNo;
    }
    [ProtoContract] public class LoadSceneCompleteAllNoti
    {
        [ProtoMember(1)] public List<SkillCoolTimeInfo> skillCoolTimeInfos = new List<SkillCoolTimeInfo>();
    }
    /// <summary>
    /// An untouched dummy writes nothing, so the request body is empty.
    /// </summary>
    [ProtoContract] public class MailListReq
    {
        [ProtoMember(1)] public uint dummy;
    }
    /// <summary>
    /// mails is pre-created, so an empty mailbox reads as an empty list, never null.
    /// </summary>
    [ProtoContract] public class MailListAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.MailInfo> mails = new List<Common.MailInfo>();
    }
    [ProtoContract] public class RecvMailReq
    {
        [ProtoMember(1)] public uint mailNo;
        [ProtoMember(2)] public uint selectGachaParts;
    }
    /// <summary>
    /// itemInfo and setItemInfo are nested and may be null, while autoLearnSkills is pre-created.
    /// </summary>
    [ProtoContract] public class RecvMailAns
    {
        [ProtoMember(1)] public List<Common.SkillInfo> autoLearnSkills = new List<Common.SkillInfo>();
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public Common.ItemInfo itemInfo;
        [ProtoMember(4)] public uint resultExp;
        [ProtoMember(5)] public Common.SetItemInfo setItemInfo;
    }
    [ProtoContract] public class MailCountNoti
    {
        [ProtoMember(1)] public uint mailCount;
    }
    /// <summary>
    /// dupCheckOnly is a bool that reads false when omitted, so a request that never sets it
    /// decodes with the flag off.
    /// </summary>
    [ProtoContract] public class CreateCharReq
    {
        [ProtoMember(1)] public string charName = "";
        [ProtoMember(2)] public uint classType;
        [ProtoMember(3)] public bool dupCheckOnly;
        [ProtoMember(4)] public uint exp;
        [ProtoMember(5)] public Common.Lang langId;
        [ProtoMember(6)] public uint level;
        [ProtoMember(7)] public uint slotNo;
    }
    /// <summary>
    /// info is a nested Common.CharBriefInfo and may be null. exp and invenSize read as 0 when
    /// absent.
    /// </summary>
    [ProtoContract] public class CreateCharAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint exp;
        [ProtoMember(3)] public Common.CharBriefInfo info;
        [ProtoMember(4)] public uint invenSize;
    }
    /// <summary>
    /// Names the character three ways: charName, charNo and slotNo. Each is optional on the wire.
    /// </summary>
    [ProtoContract] public class DeleteCharReq
    {
        [ProtoMember(1)] public string charName = "";
        [ProtoMember(2)] public uint charNo;
        [ProtoMember(3)] public uint slotNo;
    }
    [ProtoContract] public class DeleteCharAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class RecvRankRewardReq
    {
        [ProtoMember(1)] public uint rankType;
    }
    [ProtoContract] public class RecvRankRewardAns { }
    /// <summary>
    /// Six fields plus attack, which was given number 7 rather than a place in the alphabetical
    /// run. Only the number matters on the wire.
    /// </summary>
    [ProtoContract] public class JuggernautChangeNoti
    {
        [ProtoMember(1)] public bool changed;
        [ProtoMember(2)] public uint curHp;
        [ProtoMember(3)] public uint maxHp;
        [ProtoMember(4)] public uint objectId;
        /// <summary>
        /// speedFactor is a float, fixed at four bytes when non-zero.
        /// </summary>
        [ProtoMember(5)] public float speedFactor;
        [ProtoMember(6)] public uint state;
        [ProtoMember(7)] public uint attack;
    }
    /// <summary>
    /// BanPlayerReason starts at 1, so a default reason of 0 names no member.
    /// </summary>
    [ProtoContract] public class BanPlayerNoti
    {
        [ProtoMember(1)] public BanPlayerReason reason;
    }
    /// <summary>
    /// The request's sendTick and the answer's sendTick both use field 1. The answer adds
    /// serverTick as field 2.
    /// </summary>
    [ProtoContract] public class RTTCheckReq
    {
        [ProtoMember(1)] public uint sendTick;
    }
    [ProtoContract] public class RTTCheckAns
    {
        [ProtoMember(1)] public uint sendTick;
        [ProtoMember(2)] public uint serverTick;
    }
    [ProtoContract] public class CharListReq
    {
        [ProtoMember(1)] public uint usn;
    }
    /// <summary>
    /// Three pre-created lists. ClassUnlockInfo carries a gem price, a gold price and a level per
    /// class type.
    /// </summary>
    [ProtoContract] public class CharListAns
    {
        [ProtoContract] public class ClassUnlockInfo
        {
            [ProtoMember(1)] public uint classType;
            [ProtoMember(2)] public uint gemPrice;
            [ProtoMember(3)] public uint goldPrice;
            [ProtoMember(4)] public uint levelByGoldUnlock;
        }
        [ProtoMember(1)] public List<Common.CharBriefInfo> chars = new List<Common.CharBriefInfo>();
        [ProtoMember(2)] public List<CharListAns.ClassUnlockInfo> unlockInfos = new List<CharListAns.ClassUnlockInfo>();
        [ProtoMember(3)] public List<Common.ItemInfo> userItems = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class CharSelectReq
    {
        [ProtoMember(1)] public uint csn;
    }
    /// <summary>
    /// charData and userData are nested and may be null. monthSolEndTime and monthSolPlusEndTime
    /// are plain uints.
    /// </summary>
    [ProtoContract] public class CharSelectAns
    {
        [ProtoMember(1)] public CharacterTotalInfo charData;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public uint monthSolEndTime;
        [ProtoMember(4)] public uint monthSolPlusEndTime;
        [ProtoMember(5)] public UserTotalInfo userData;
    }
    /// <summary>
    /// No members, so the request body is empty.
    /// </summary>
    [ProtoContract] public class StageStartReq { }
    /// <summary>
    /// Declares no ProtoMember fields of its own, so it serializes to zero bytes.
    /// </summary>
    [ProtoContract] public class StageStartAns
    {
        [ProtoContract] public class DropInfo { }
    }
    /// <summary>
    /// iid is a ulong varint, up to ten bytes for large ids. The same iid type appears across the
    /// item requests that follow.
    /// </summary>
    [ProtoContract] public class EquipItemReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    /// <summary>
    /// setItemInfos is pre-created and empty when unsent. errorCode is the typed enum here.
    /// </summary>
    [ProtoContract] public class EquipItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.SetItemInfo> setItemInfos = new List<Common.SetItemInfo>();
    }
    [ProtoContract] public class EquipItemNoti
    {
        [ProtoMember(1)] public Common.ItemInfo itemInfo;
        [ProtoMember(2)] public uint objectId;
    }
    /// <summary>
    /// Same field numbers and types as EquipItemNoti, WearItemNoti and UnwearItemNoti, so their
    /// bytes decode into one another.
    /// </summary>
    [ProtoContract] public class UnequipItemNoti
    {
        [ProtoMember(1)] public Common.ItemInfo itemInfo;
        [ProtoMember(2)] public uint objectId;
    }
    [ProtoContract] public class UnequipItemReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    [ProtoContract] public class UnequipItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class IdentifyItemReq
    {
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public bool useGem;
    }
    [ProtoContract] public class IdentifyItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint rest;
        [ProtoMember(4)] public bool useGem;
    }
    /// <summary>
    /// iids is an unpacked List&lt;ulong&gt; with one tag per id. repairAll is a separate bool, and
    /// nothing in this contract ties it to whether the list is empty.
    /// </summary>
    [ProtoContract] public class RepairItemReq
    {
        [ProtoMember(1)] public List<ulong> iids = new List<ulong>();
        [ProtoMember(2)] public bool repairAll;
    }
    [ProtoContract] public class RepairItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint rest;
    }
    [ProtoContract] public class InvenExpandReq
    {
        [ProtoMember(1)] public bool useGem;
    }
    /// <summary>
    /// expandSize, rest and useGem sit beside errorCode, and all read as zero or false when
    /// omitted.
    /// </summary>
    [ProtoContract] public class InvenExpandAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint expandSize;
        [ProtoMember(3)] public uint rest;
        [ProtoMember(4)] public bool useGem;
    }
    [ProtoContract] public class EquipSkillReq
    {
        [ProtoMember(1)] public uint skillIndex;
    }
    [ProtoContract] public class EquipSkillAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    /// <summary>
    /// Reports a finished stage with loot, killed mobs, potion use and timing. EndType has no
    /// member for 0.
    /// </summary>
    [ProtoContract] public class EndStageReq
    {
        /// <summary>
        /// Names are aliases of two values: 1 covers every clear spelling and 2 covers every
        /// give-up or fail spelling. Enum.ToString may return any alias.
        /// </summary>
        public enum EndType
        {
            STAGE_CLEAR_FOR_SINGLE = 1, CLEAR = 1, Clear = 1, ET_SUCCESS = 1, EndType_STAGE_END = 2, Give = 2,
            Failed = 2, Die = 2
        }
        /// <summary>
        /// dropBoxIndex and itemIndex are uints beside a nested itemInfo that may be null.
        /// </summary>
        [ProtoContract] public class LootItem
        {
            [ProtoMember(1)] public uint dropBoxIndex;
            [ProtoMember(2)] public uint itemIndex;
            [ProtoMember(3)] public Common.ItemInfo itemInfo;
        }
        /// <summary>
        /// One entry per mob kind and level. mobCount carries how many were killed of that kind.
        /// </summary>
        [ProtoContract] public class KillMob
        {
            [ProtoMember(1)] public uint enchantType;
            [ProtoMember(2)] public uint mobCount;
            [ProtoMember(3)] public uint mobLevel;
            [ProtoMember(4)] public uint mobType;
        }
        [ProtoMember(1)] public bool challengeClear;
        [ProtoMember(2)] public EndStageReq.EndType endType;
        [ProtoMember(3)] public uint exp;
        [ProtoMember(4)] public uint hpPotion;
        [ProtoMember(5)] public List<EndStageReq.LootItem> lootItems = new List<EndStageReq.LootItem>();
        [ProtoMember(6)] public uint maxDeal;
        [ProtoMember(7)] public List<EndStageReq.KillMob> mobs = new List<EndStageReq.KillMob>();
        [ProtoMember(8)] public uint mpPotion;
        [ProtoMember(9)] public uint playTime;
        [ProtoMember(10)] public uint rank;
    }
    /// <summary>
    /// Five pre-created lists plus challengeRewardItem and stageInfo, both nested and possibly
    /// null.
    /// </summary>
    [ProtoContract] public class EndStageAns
    {
        [ProtoMember(1)] public List<Common.SkillInfo> autoLearnSkills = new List<Common.SkillInfo>();
        [ProtoMember(2)] public List<Common.ItemInfo> avatarItems = new List<Common.ItemInfo>();
        [ProtoMember(3)] public uint challengeRewardGold;
        [ProtoMember(4)] public Common.ItemInfo challengeRewardItem;
        [ProtoMember(5)] public Common.ErrorCode errorCode;
        [ProtoMember(6)] public List<Common.ItemInfo> lootItems = new List<Common.ItemInfo>();
        [ProtoMember(7)] public Common.StageInfo stageInfo;
        [ProtoMember(8)] public List<Common.ItemInfo> updatedItems = new List<Common.ItemInfo>();
    }
    /// <summary>
    /// Two ulong item ids and an optionNo. Each is optional on the wire.
    /// </summary>
    [ProtoContract] public class EquipJewelReq
    {
        [ProtoMember(1)] public ulong iidItem;
        [ProtoMember(2)] public ulong iidJewel;
        [ProtoMember(3)] public uint optionNo;
    }
    [ProtoContract] public class EquipJewelAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint rest;
    }
    [ProtoContract] public class UnequipJewelReq
    {
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public uint jewelItemType;
        [ProtoMember(3)] public uint optionNo;
        [ProtoMember(4)] public bool useGem;
    }
    /// <summary>
    /// Carries itemInfo and jewelItemInfo as two separate nested items, plus a success flag that
    /// reads false when omitted.
    /// </summary>
    [ProtoContract] public class UnequipJewelAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public Common.ItemInfo jewelItemInfo;
        [ProtoMember(4)] public uint rest;
        [ProtoMember(5)] public bool success;
        [ProtoMember(6)] public bool useGem;
    }
    [ProtoContract] public class RankRewardListReq
    {
        [ProtoMember(1)] public uint rankType;
    }
    /// <summary>
    /// rewards is a single nested RankRewardList that may be null. Its own rewards list is
    /// pre-created.
    /// </summary>
    [ProtoContract] public class RankRewardListAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public RankRewardList rewards;
    }
    [ProtoContract] public class AchivListReq
    {
        [ProtoMember(1)] public uint dummy;
    }
    /// <summary>
    /// Two pre-created lists, achievements and missions, each framed element by element.
    /// </summary>
    [ProtoContract] public class AchivListAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.AchivInfo> achivInfos = new List<Common.AchivInfo>();
        [ProtoMember(3)] public List<Common.MissionInfo> missionInfos = new List<Common.MissionInfo>();
    }
    [ProtoContract] public class AchivNoti
    {
        [ProtoMember(1)] public uint achivRewardCount;
        [ProtoMember(2)] public uint missionRewardCount;
    }
    [ProtoContract] public class AchivRewardReq
    {
        [ProtoMember(1)] public uint achivLevel;
        [ProtoMember(2)] public uint achivType;
    }
    [ProtoContract] public class AchivRewardAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class MissionRewardReq
    {
        [ProtoMember(1)] public uint missionId;
    }
    [ProtoContract] public class MissionRewardAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class BuyItemReq
    {
        [ProtoMember(1)] public uint itemType;
        [ProtoMember(2)] public uint stackCount;
    }
    /// <summary>
    /// isGem is a bool beside rest. itemInfo may be null.
    /// </summary>
    [ProtoContract] public class BuyItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public bool isGem;
        [ProtoMember(3)] public uint rest;
        [ProtoMember(4)] public Common.ItemInfo itemInfo;
    }
    [ProtoContract] public class CraftListReq
    {
        [ProtoMember(1)] public bool gemRefresh;
    }
    /// <summary>
    /// restTime is a float while openTime is a uint. RuneCraftListAns uses a uint restTime instead.
    /// </summary>
    [ProtoContract] public class CraftListAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint openTime;
        [ProtoMember(3)] public List<Common.RecipeInfo> recipes = new List<Common.RecipeInfo>();
        [ProtoMember(4)] public uint restGem;
        [ProtoMember(5)] public float restTime;
    }
    [ProtoContract] public class CraftReq
    {
        [ProtoMember(1)] public uint itemType;
        [ProtoMember(2)] public uint openTime;
        [ProtoMember(3)] public uint recipeNo;
        [ProtoMember(4)] public uint slotNo;
    }
    [ProtoContract] public class CraftAns
    {
        [ProtoMember(1)] public List<Common.ItemInfo> changedItems = new List<Common.ItemInfo>();
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public Common.ItemInfo itemInfo;
        [ProtoMember(4)] public uint rest;
    }
    [ProtoContract] public class RouletteReq
    {
        [ProtoMember(1)] public bool useGem;
    }
    /// <summary>
    /// luckGauge is a float and posIndex a uint. itemInfo may be null.
    /// </summary>
    [ProtoContract] public class RouletteAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public float luckGauge;
        [ProtoMember(4)] public uint posIndex;
        [ProtoMember(5)] public uint rest;
    }
    [ProtoContract] public class RouletteNoti
    {
        [ProtoMember(1)] public Common.ItemInfo itemInfo;
        [ProtoMember(2)] public bool jackpot;
        [ProtoMember(3)] public uint objectId;
        [ProtoMember(4)] public uint posIndex;
    }
    [ProtoContract] public class RouletteBookReq
    {
        [ProtoMember(1)] public bool book;
    }
    [ProtoContract] public class RouletteBookAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public float luckGauge;
        [ProtoMember(3)] public bool useGem;
    }
    /// <summary>
    /// No members, so the request is an empty body.
    /// </summary>
    [ProtoContract] public class TutorialInfoReq { }
    [ProtoContract] public class TutorialInfoAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.TutorialInfo> tutorialInfos = new List<Common.TutorialInfo>();
    }
    [ProtoContract] public class TutorialReq
    {
        [ProtoMember(1)] public uint dropBox;
        [ProtoMember(2)] public uint seq;
        [ProtoMember(3)] public uint triggerNum;
    }
    [ProtoContract] public class TutorialAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.ItemInfo> items = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class DeathMatchTimeReq
    {
        [ProtoMember(1)] public uint dummy;
    }
    /// <summary>
    /// Two parallel-named unpacked lists of uints and the guild ladder fields also found in
    /// VillageContext, though under different field numbers.
    /// </summary>
    [ProtoContract] public class DeathMatchTimeAns
    {
        [ProtoMember(1)] public List<uint> dmAvatarGemReward = new List<uint>();
        [ProtoMember(2)] public List<uint> dmAvatarRestTime = new List<uint>();
        [ProtoMember(3)] public bool dmGuildLadderOpen;
        [ProtoMember(4)] public float dmGuildLadderPointMultiplier;
        [ProtoMember(5)] public uint dmGuildLadderRestTime;
        [ProtoMember(6)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class HiveSelectedCharInfoReq
    {
        [ProtoMember(1)] public string id = "";
    }
    [ProtoContract] public class HiveSelectedCharInfoAns
    {
        [ProtoMember(1)] public uint charCount;
        [ProtoMember(2)] public string charName = "";
        [ProtoMember(3)] public uint classType;
        [ProtoMember(4)] public Common.ErrorCode errorCode;
        [ProtoMember(5)] public uint gem;
        [ProtoMember(6)] public uint gold;
        [ProtoMember(7)] public uint level;
    }
    [ProtoContract] public class HiveGuestToIdReq
    {
        [ProtoMember(1)] public string oldHiveVid = "";
        [ProtoMember(2)] public string userId = "";
    }
    [ProtoContract] public class HiveGuestToIdAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    /// <summary>
    /// classType and useGem. useGem reads false when omitted.
    /// </summary>
    [ProtoContract] public class BuyClassReq
    {
        [ProtoMember(1)] public uint classType;
        [ProtoMember(2)] public bool useGem;
    }
    [ProtoContract] public class BuyClassAns
    {
        [ProtoMember(1)] public uint addSlotCount;
        [ProtoMember(2)] public uint baseSlotCount;
        [ProtoMember(3)] public Common.ErrorCode errorCode;
        [ProtoMember(4)] public uint rest;
        [ProtoMember(5)] public uint unlockItemType;
    }
    [ProtoContract] public class EvolveItemInfoReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    /// <summary>
    /// errorCode here is a plain uint, while EvolveItemAns uses Common.ErrorCode. Both are the same
    /// varint on the wire, but code comparing them needs a cast.
    /// </summary>
    [ProtoContract] public class EvolveItemInfoAns
    {
        [ProtoMember(1)] public bool beMaxGs;
        [ProtoMember(2)] public uint errorCode;
        [ProtoMember(3)] public uint fullEnchantMaxVal;
        [ProtoMember(4)] public uint fullEnchantMinVal;
        [ProtoMember(5)] public Common.ItemInfo itemInfo;
        /// <summary>
        /// A list of Shop.ProductInfo, a type from a different namespace. Its field layout is fixed
        /// there, not here.
        /// </summary>
        [ProtoMember(6)] public List<Shop.ProductInfo> matPrices = new List<Shop.ProductInfo>();
        [ProtoMember(7)] public uint maxResultGs;
        [ProtoMember(8)] public uint maxSuccessRate100;
        [ProtoMember(9)] public uint needGold;
        [ProtoMember(10)] public List<Common.ItemInfo> reqItemInfos = new List<Common.ItemInfo>();
        [ProtoMember(11)] public uint subStoneSuccessRate100;
        [ProtoMember(12)] public uint successRate100;
        [ProtoMember(13)] public bool upgradeOption;
    }
    /// <summary>
    /// Two sub-stone counts and an instant flag. Counts of 0 are not written and read back as 0.
    /// </summary>
    [ProtoContract] public class EvolveItemReq
    {
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public bool instantEvolve;
        [ProtoMember(3)] public uint useSpecialSubStoneCount;
        [ProtoMember(4)] public uint useSubStoneCount;
    }
    [ProtoContract] public class EvolveItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint restGem;
        [ProtoMember(4)] public uint restGold;
        [ProtoMember(5)] public List<Common.ItemInfo> restItemInfos = new List<Common.ItemInfo>();
        [ProtoMember(6)] public uint restSpecialSubStone;
        [ProtoMember(7)] public uint restSubStone;
        [ProtoMember(8)] public bool success;
    }
    [ProtoContract] public class ItemInfoReq
    {
        [ProtoMember(1)] public uint itemType;
    }
    /// <summary>
    /// No members, so it serializes to an empty body.
    /// </summary>
    [ProtoContract] public class ItemInfoAns { }
    [ProtoContract] public class BreakItemInfoReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    /// <summary>
    /// addResultItems and resultItems are both pre-created, so either one is empty rather than null
    /// when unsent.
    /// </summary>
    [ProtoContract] public class BreakItemInfoAns
    {
        [ProtoMember(1)] public List<Common.ItemInfo> addResultItems = new List<Common.ItemInfo>();
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public List<Common.ItemInfo> resultItems = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class BreakItemReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    [ProtoContract] public class BreakItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.ItemInfo> resultItems = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class DailyDungeonInfoReq
    {
        [ProtoMember(1)] public bool rerun;
    }
    /// <summary>
    /// FloorInfo pairs a stageIndex with an unpacked list of reward ids. nextSeasonRestTime,
    /// seasonRemainSec and typeRemainSec are signed ints, so a negative value costs ten bytes.
    /// </summary>
    [ProtoContract] public class DailyDungeonInfoAns
    {
        [ProtoContract] public class FloorInfo
        {
            [ProtoMember(1)] public List<uint> infoRewards = new List<uint>();
            [ProtoMember(2)] public uint stageIndex;
        }
        [ProtoMember(1)] public uint dungeonType;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public List<DailyDungeonInfoAns.FloorInfo> floorInfos = new List<DailyDungeonInfoAns.FloorInfo>();
        [ProtoMember(4)] public bool isRerun;
        [ProtoMember(5)] public uint nextFloor;
        [ProtoMember(6)] public int nextSeasonRestTime;
        [ProtoMember(7)] public uint rankBatchRestTime;
        [ProtoMember(8)] public uint rerunCount;
        [ProtoMember(9)] public uint rerunMax;
        [ProtoMember(10)] public uint restGem;
        [ProtoMember(11)] public uint seasonId;
        [ProtoMember(12)] public int seasonRemainSec;
        [ProtoMember(13)] public uint todayMaxPoint;
        [ProtoMember(14)] public uint todayPoint;
        [ProtoMember(15)] public int typeRemainSec;
        [ProtoMember(16)] public RankReward userRankReward;
    }
    [ProtoContract] public class LabyrinthInfoReq
    {
        [ProtoMember(1)] public bool reap;
    }
    /// <summary>
    /// FloorInfo carries first and second clear reward pairs and an occupy flag. The outer message
    /// repeats fairyDustGenRate at its own top level.
    /// </summary>
    [ProtoContract] public class LabyrinthInfoAns
    {
        [ProtoContract] public class FloorInfo
        {
            [ProtoMember(1)] public uint fairyDustGenRate;
            [ProtoMember(2)] public uint firstClearRewardCount;
            [ProtoMember(3)] public uint firstClearRewardType;
            [ProtoMember(4)] public uint floor;
            [ProtoMember(5)] public bool isOccupyable;
            [ProtoMember(6)] public uint secondClearRewardCount;
            [ProtoMember(7)] public uint secondClearRewardType;
            [ProtoMember(8)] public uint stageIndex;
        }
        [ProtoMember(1)] public List<LabyrinthInfoAns.FloorInfo> attackableFloorInfos = new List<LabyrinthInfoAns.FloorInfo>();
        [ProtoMember(2)] public bool battleLogDirty;
        [ProtoMember(3)] public uint curFloor;
        [ProtoMember(4)] public Common.ErrorCode errorCode;
        [ProtoMember(5)] public uint fairyDustGenRate;
        [ProtoMember(6)] public uint fairyDustStock;
        [ProtoMember(7)] public uint fairyDustStorageCapacity;
        /// <summary>
        /// Signed like the matching DailyDungeonInfoAns fields. A negative count is sent as a
        /// ten-byte varint.
        /// </summary>
        [ProtoMember(8)] public int nextSeasonRestTime;
        [ProtoMember(9)] public uint occupyFloor;
        [ProtoMember(10)] public uint rankBatchRestTime;
        [ProtoMember(11)] public uint restFairyDust;
        [ProtoMember(12)] public uint seasonId;
        [ProtoMember(13)] public int seasonRemainSec;
        [ProtoMember(14)] public RankReward userRankReward;
    }
    [ProtoContract] public class LabyrinthBattleLogReq { }
    [ProtoContract] public class LabyrinthBattleLogAns
    {
        /// <summary>
        /// One log line per battle. otherName is initialized, so it is never null after reading.
        /// </summary>
        [ProtoContract] public class BattleLog
        {
            [ProtoMember(1)] public uint deltaFloor;
            [ProtoMember(2)] public uint deltaTime;
            [ProtoMember(3)] public uint otherClassType;
            [ProtoMember(4)] public uint otherCsn;
            [ProtoMember(5)] public Common.Lang otherLangId;
            [ProtoMember(6)] public string otherName = "";
        }
        [ProtoMember(1)] public List<LabyrinthBattleLogAns.BattleLog> battleLogs = new List<LabyrinthBattleLogAns.BattleLog>();
        [ProtoMember(2)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class MobPhaseChangeNoti
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public uint phaseIndex;
    }
    /// <summary>
    /// Holds only a position and a rotation, with no objectId.
    /// </summary>
    [ProtoContract] public class CancelSkillNoti
    {
        [ProtoMember(1)] public Vector pos;
        [ProtoMember(2)] public float rot_y;
    }
    [ProtoContract] public class BlockNoti
    {
        public enum Reason { }
    }
    [ProtoContract] public class ChangeItemOptionInfoReq
    {
        [ProtoMember(1)] public bool goldOption;
        [ProtoMember(2)] public ulong iid;
    }
    /// <summary>
    /// errorCode is a plain uint. options is a pre-created list of Common.ItemOption.
    /// </summary>
    [ProtoContract] public class ChangeItemOptionInfoAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public List<Common.ItemOption> options = new List<Common.ItemOption>();
        [ProtoMember(3)] public uint priceGem;
        /// <summary>
        /// A signed int while the other prices are unsigned, so negative values cost ten bytes.
        /// </summary>
        [ProtoMember(4)] public int priceTicke;
    }
    [ProtoContract] public class ChangeItemOptionReq
    {
        [ProtoMember(1)] public bool goldOption;
        [ProtoMember(2)] public ulong iid;
        [ProtoMember(3)] public bool useGem;
    }
    [ProtoContract] public class ChangeItemOptionAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint restGem;
        [ProtoMember(4)] public uint restTicket;
        [ProtoMember(5)] public bool useGem;
    }
    /// <summary>
    /// Identifies the hit by comboIndex, hitDetectIndex, objectId and skillIndex. It carries no
    /// amounts.
    /// </summary>
    [ProtoContract] public class BloodSuckReq
    {
        [ProtoMember(1)] public uint comboIndex;
        [ProtoMember(2)] public uint hitDetectIndex;
        [ProtoMember(3)] public uint objectId;
        [ProtoMember(4)] public uint skillIndex;
    }
    /// <summary>
    /// Each TargetInfo carries an unsigned suckedAmount, so amounts here are never negative.
    /// </summary>
    [ProtoContract] public class BloodSuckNoti
    {
        [ProtoContract] public class TargetInfo
        {
            [ProtoMember(1)] public uint objectId;
            [ProtoMember(2)] public uint suckedAmount;
        }
        [ProtoMember(1)] public uint comboIndex;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public uint skillIndex;
        [ProtoMember(4)] public List<BloodSuckNoti.TargetInfo> targets = new List<BloodSuckNoti.TargetInfo>();
    }
    [ProtoContract] public class BloodSuckChangeHpReq
    {
        [ProtoMember(1)] public uint comboIndex;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public uint skillIndex;
        [ProtoMember(4)] public uint suckedAmount;
    }
    /// <summary>
    /// A pre-created list of PingInfo entries, each pairing curRtt with an objectId.
    /// </summary>
    [ProtoContract] public class PingNoti
    {
        [ProtoContract] public class PingInfo
        {
            [ProtoMember(1)] public uint curRtt;
            [ProtoMember(2)] public uint objectId;
        }
        [ProtoMember(1)] public List<PingNoti.PingInfo> pingInfos = new List<PingNoti.PingInfo>();
    }
    [ProtoContract] public class LoadingProgressReq
    {
        [ProtoMember(1)] public uint progress;
    }
    /// <summary>
    /// One ProgressInfo per object. progress is a uint with no range enforced by this contract.
    /// </summary>
    [ProtoContract] public class LoadingProgressNoti
    {
        [ProtoContract] public class ProgressInfo
        {
            [ProtoMember(1)] public uint objectId;
            [ProtoMember(2)] public uint progress;
        }
        [ProtoMember(1)] public List<LoadingProgressNoti.ProgressInfo> infos = new List<LoadingProgressNoti.ProgressInfo>();
    }
    [ProtoContract] public class FusionItemInfoReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    /// <summary>
    /// addGoldOptionCount and addNormalOptionCount are separate uints, and matPrices reuses
    /// Shop.ProductInfo.
    /// </summary>
    [ProtoContract] public class FusionItemInfoAns
    {
        [ProtoMember(1)] public uint addGoldOptionCount;
        [ProtoMember(2)] public uint addNormalOptionCount;
        [ProtoMember(3)] public Common.ErrorCode errorCode;
        [ProtoMember(4)] public Common.ItemInfo itemInfo;
        [ProtoMember(5)] public List<Shop.ProductInfo> matPrices = new List<Shop.ProductInfo>();
        [ProtoMember(6)] public uint needGold;
        [ProtoMember(7)] public uint needPieceFactor;
        [ProtoMember(8)] public List<Common.ItemInfo> reqItemInfos = new List<Common.ItemInfo>();
    }
    /// <summary>
    /// matiids is an unpacked List&lt;ulong&gt;, one tagged varint per material id.
    /// </summary>
    [ProtoContract] public class FusionItemReq
    {
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public bool instantFusion;
        [ProtoMember(3)] public List<ulong> matiids = new List<ulong>();
    }
    [ProtoContract] public class FusionItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint restGem;
        [ProtoMember(4)] public uint restGold;
        [ProtoMember(5)] public List<Common.ItemInfo> restReqItemInfos = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class WearItemReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    [ProtoContract] public class WearItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class UnwearItemReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    [ProtoContract] public class UnwearItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class WearItemNoti
    {
        [ProtoMember(1)] public Common.ItemInfo itemInfo;
        [ProtoMember(2)] public uint objectId;
    }
    [ProtoContract] public class UnwearItemNoti
    {
        [ProtoMember(1)] public Common.ItemInfo itemInfo;
        [ProtoMember(2)] public uint objectId;
    }
    [ProtoContract] public class EquipRuneReq
    {
        [ProtoMember(1)] public ulong iidItem;
        [ProtoMember(2)] public uint setNo;
        [ProtoMember(3)] public uint slotNo;
    }
    /// <summary>
    /// errorCode is a uint, not the enum, and setItemInfo may be null.
    /// </summary>
    [ProtoContract] public class EquipRuneAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public Common.SetItemInfo setItemInfo;
    }
    [ProtoContract] public class UnequipRuneReq
    {
        [ProtoMember(1)] public uint setNo;
        [ProtoMember(2)] public uint slotNo;
    }
    [ProtoContract] public class UnequipRuneAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public uint restGold;
        [ProtoMember(3)] public Common.SetItemInfo setItemInfo;
    }
    [ProtoContract] public class BreakRuneReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    [ProtoContract] public class BreakRuneAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public Common.ItemInfo resultItem;
    }
    /// <summary>
    /// Same shape as FusionItemReq minus the instant flag: an iid plus a material id list.
    /// </summary>
    [ProtoContract] public class FusionRuneReq
    {
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public List<ulong> matiids = new List<ulong>();
    }
    [ProtoContract] public class FusionRuneAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint restGold;
        [ProtoMember(3)] public List<Common.ItemInfo> restReqItemInfos = new List<Common.ItemInfo>();
        [ProtoMember(4)] public Common.ItemInfo resultItem;
        [ProtoMember(5)] public Common.SetItemInfo setItemInfo;
    }
    [ProtoContract] public class RuneCraftListReq
    {
        [ProtoMember(1)] public bool gemRefresh;
    }
    /// <summary>
    /// restTime is a uint here, unlike the float restTime in CraftListAns.
    /// </summary>
    [ProtoContract] public class RuneCraftListAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint openTime;
        [ProtoMember(3)] public List<Common.RuneRecipeInfo> recipes = new List<Common.RuneRecipeInfo>();
        [ProtoMember(4)] public uint restGem;
        [ProtoMember(5)] public uint restTime;
        [ProtoMember(6)] public List<Common.SetItemInfo> setItemInfos = new List<Common.SetItemInfo>();
    }
    [ProtoContract] public class FusionRuneInfoReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    [ProtoContract] public class FusionRuneInfoAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint needGold;
        [ProtoMember(4)] public uint needPieceFactor;
        [ProtoMember(5)] public List<Common.ItemInfo> reqItemInfos = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class RuneCraftReq
    {
        [ProtoMember(1)] public uint itemType;
        [ProtoMember(2)] public uint openTime;
        [ProtoMember(3)] public uint slotNo;
    }
    [ProtoContract] public class RuneCraftAns
    {
        [ProtoMember(1)] public List<Common.ItemInfo> changedItems = new List<Common.ItemInfo>();
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public Common.ItemInfo itemInfo;
        [ProtoMember(4)] public Common.SetItemInfo setItemInfo;
    }
    /// <summary>
    /// setNo, slotNo and useGem. useGem reads false when omitted.
    /// </summary>
    [ProtoContract] public class UnlockRuneSlotReq
    {
        [ProtoMember(1)] public uint setNo;
        [ProtoMember(2)] public uint slotNo;
        [ProtoMember(3)] public bool useGem;
    }
    [ProtoContract] public class UnlockRuneSlotAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public uint restGem;
        [ProtoMember(3)] public uint restGold;
        [ProtoMember(4)] public bool useGem;
    }
    [ProtoContract] public class ChangeRuneSetReq
    {
        [ProtoMember(1)] public uint setNo;
    }
    [ProtoContract] public class ChangeRuneSetAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public List<Common.SetItemInfo> setItemInfos = new List<Common.SetItemInfo>();
    }
    [ProtoContract] public class RuneInvenExpandReq
    {
        [ProtoMember(1)] public bool useGem;
    }
    [ProtoContract] public class RuneInvenExpandAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint expandSize;
        [ProtoMember(3)] public uint rest;
        [ProtoMember(4)] public bool useGem;
    }
    [ProtoContract] public class LevelupBlessRewardListReq { }
    /// <summary>
    /// rewards is a pre-created list of LevelupBlessRewardInfo. buyItem reads false when absent.
    /// </summary>
    [ProtoContract] public class LevelupBlessRewardListAns
    {
        [ProtoMember(1)] public bool buyItem;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public List<LevelupBlessRewardInfo> rewards = new List<LevelupBlessRewardInfo>();
    }
    [ProtoContract] public class LevelupBlessRewardReq
    {
        [ProtoMember(1)] public uint level;
    }
    /// <summary>
    /// Same field numbers and types as LevelupBlessRewardListAns, so bytes from either decode as
    /// the other.
    /// </summary>
    [ProtoContract] public class LevelupBlessRewardAns
    {
        [ProtoMember(1)] public bool buyItem;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public List<LevelupBlessRewardInfo> rewards = new List<LevelupBlessRewardInfo>();
    }
    [ProtoContract] public class EndStageByPassTicketReq
    {
        [ProtoMember(1)] public uint levelIndex;
        [ProtoMember(2)] public RoomType type;
        [ProtoMember(3)] public bool useExpBoosterGem;
        [ProtoMember(4)] public uint usePassticketCount;
    }
    /// <summary>
    /// endStageContexts holds one EndStageContext per entry, each with its own exp, level and loot
    /// list.
    /// </summary>
    [ProtoContract] public class EndStageByPassTicketAns
    {
        [ProtoContract] public class EndStageContext
        {
            [ProtoMember(1)] public uint curExp;
            [ProtoMember(2)] public uint curLevel;
            [ProtoMember(3)] public List<Common.ItemInfo> lootItems = new List<Common.ItemInfo>();
        }
        [ProtoMember(1)] public List<Common.SkillInfo> autoLearnSkills = new List<Common.SkillInfo>();
        [ProtoMember(2)] public List<Common.ItemInfo> avatarItems = new List<Common.ItemInfo>();
        [ProtoMember(3)] public List<EndStageByPassTicketAns.EndStageContext> endStageContexts = new List<EndStageByPassTicketAns.EndStageContext>();
        [ProtoMember(4)] public Common.ErrorCode errorCode;
        [ProtoMember(5)] public List<Common.ItemInfo> updatedItems = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class SetUpgradeInfoReq
    {
        [ProtoMember(1)] public ulong iid;
    }
    /// <summary>
    /// errorCode is a uint. setItemInfo and itemInfo are nested and may be null.
    /// </summary>
    [ProtoContract] public class SetUpgradeInfoAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint needGem;
        [ProtoMember(4)] public uint needTicket;
        [ProtoMember(5)] public Common.SetItemInfo setItemInfo;
        [ProtoMember(6)] public uint successRate;
        [ProtoMember(7)] public uint successRateBonus;
    }
    [ProtoContract] public class SetUpgradeReq
    {
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public bool useGem;
    }
    [ProtoContract] public class SetUpgradeAns
    {
        [ProtoMember(1)] public uint errorCode;
        [ProtoMember(2)] public Common.ItemInfo itemInfo;
        [ProtoMember(3)] public uint restGem;
        [ProtoMember(4)] public uint restTicket;
        [ProtoMember(5)] public List<Common.SetItemInfo> setItemInfos = new List<Common.SetItemInfo>();
        [ProtoMember(6)] public bool success;
    }
    /// <summary>
    /// infoType has no member for 0. Values 1 and 3 each carry two alias names, and 2 has one.
    /// </summary>
    [ProtoContract] public class GuildTowerInfoReq
    {
        public enum GuildTowerInfoType
        {
            GTT_LobbyInfo = 1, TOWERINFO = 1, GTT_ListInfo = 2, GTT_ListInfoForUpgrade = 3,
            GTI_GUILD_TOWER_MANAGE = 3
        }
        [ProtoMember(1)] public GuildTowerInfoReq.GuildTowerInfoType infoType;
        [ProtoMember(2)] public bool rerun;
    }
    [ProtoContract] public class GuildTowerInfoAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public RankReward guildRankReward;
        [ProtoMember(3)] public List<Common.GuildTowerInfo> guildTowerInfos = new List<Common.GuildTowerInfo>();
        [ProtoMember(4)] public uint seasonId;
        [ProtoMember(5)] public uint towerPlayGemCost;
        [ProtoMember(6)] public uint towerRecoverCount;
        [ProtoMember(7)] public uint towerRestPlayCount;
    }
    /// <summary>
    /// Exactly three material slots as fixed pairs of a type and a count. A slot whose values are 0
    /// is not written and reads as 0.
    /// </summary>
    [ProtoContract] public class UpgradeGuildTowerReq
    {
        [ProtoMember(1)] public uint floor;
        [ProtoMember(2)] public uint level;
        [ProtoMember(3)] public uint mat1;
        [ProtoMember(4)] public uint mat1Count;
        [ProtoMember(5)] public uint mat2;
        [ProtoMember(6)] public uint mat2Count;
        [ProtoMember(7)] public uint mat3;
        [ProtoMember(8)] public uint mat3Count;
    }
    [ProtoContract] public class UpgradeGuildTowerAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint level;
        [ProtoMember(3)] public List<Common.ItemInfo> restItemInfos = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class RepairGuildTowerReq
    {
        [ProtoMember(1)] public uint floor;
        [ProtoMember(2)] public bool useGem;
    }
    /// <summary>
    /// status and resultLevel are plain uints alongside the two recover counters.
    /// </summary>
    [ProtoContract] public class RepairGuildTowerAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint gemRecoverCount;
        [ProtoMember(3)] public uint restGem;
        [ProtoMember(4)] public uint resultLevel;
        [ProtoMember(5)] public uint status;
        [ProtoMember(6)] public uint towerRecoverCount;
    }
    /// <summary>
    /// EndType defines only ENDTYPE_KILLHOST = 1, which differs from the value 2 that EndGameNoti
    /// gives the same name.
    /// </summary>
    [ProtoContract] public class GuildTowerEndNoti
    {
        public enum EndType { ENDTYPE_KILLHOST = 1 }
        [ProtoMember(1)] public List<Common.ItemInfo> clearRewards = new List<Common.ItemInfo>();
        [ProtoMember(2)] public uint endHp;
        [ProtoMember(3)] public GuildTowerEndNoti.EndType endType;
        [ProtoMember(4)] public List<Common.ItemInfo> joinRewards = new List<Common.ItemInfo>();
        [ProtoMember(5)] public uint maxHp;
        [ProtoMember(6)] public uint startHp;
    }
    [ProtoContract] public class TestDropBoxReq
    {
        [ProtoMember(1)] public uint classType;
        [ProtoMember(2)] public uint dropBoxId;
        [ProtoMember(3)] public uint pcLevel;
        [ProtoMember(4)] public Vector pos;
        [ProtoMember(5)] public float rot_y;
        [ProtoMember(6)] public uint section;
    }
    [ProtoContract] public class TestGetMobDataReq
    {
        [ProtoContract] public class MobData
        {
            [ProtoMember(1)] public uint mobIndex;
            [ProtoMember(2)] public uint mobLevel;
        }
    }
    /// <summary>
    /// mobInfos is pre-created and lists Common.MobInfo entries.
    /// </summary>
    [ProtoContract] public class TestGetMobDataAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.MobInfo> mobInfos = new List<Common.MobInfo>();
    }
    [ProtoContract] public class TestPcStatsReq { }
    [ProtoContract] public class TestPcStatsAns { }
    /// <summary>
    /// Integer x and z with no vertical axis. As signed ints, negative coordinates cost ten bytes
    /// each: x = -3 takes eleven bytes with its tag, and x = 3 takes two.
    /// </summary>
    [ProtoContract] public class Vector
    {
        [ProtoMember(1)] public int x;
        [ProtoMember(2)] public int z;
    }
    /// <summary>
    /// Many names share each number. Only the number travels, so VILLAGE, Village and Multi_Village
    /// decode to the same value. PVE aliases 2 and RT_SINGLE_ERROR_SHORT aliases 3. Values 21, 23
    /// and 46 have no name. Enum.ToString on an alias may return any of its names.
    /// </summary>
    public enum RoomType
    {
        NONE = 0, None = 0, RTYPE_NONE = 0, VILLAGE = 1, Village = 1, RTYPE_VILLAGE = 1, Multi_Village = 1,
        Single_Normal = 2, RT_SINGLE_STAGE = 2, RTYPE_STAGE = 2, ROOM_TYPE_SINGLE = 2, Multi_Crack = 3,
        CrackRoomType = 3, Crack = 3, RTYPE_CRACK = 3, Crack2 = 3, Multi_BossRaid = 4, BossRaidType = 4,
        RT_BOSS_RAID = 4, ROOM_TYPE_BOSSRAID = 4, BOSSRAID = 4, RTYPE_BOSSRAID = 4, Multi_BossRaid_Menu = 5,
        RTYPE_BOSSRAID_MENU = 5, PVP_Old = 6, DeathMatchType = 6, DeathMatch = 6, RT_DEATH_MATCH = 6,
        RTYPE_DEATHMATCH = 6, DEATHMATCH = 6, GUILD = 7, GUILD_DEATHMATCH = 7, PVP_Solo = 8,
        OneOnOneType = 8, ONE_TO_ONE = 8, SOLO_DEATHMATCH = 8, PVP_Old_Menu = 9, RTYPE_DEATHMATCH_MENU = 9,
        PVP_Solo_Menu = 10, RTYPE_ONEONONE_MENU = 10, Daily_Dungeon = 11, DAILY = 11, RT_DAILY_DUNGEON = 11,
        RTYPE_DAILYDUNGEON = 11, Multi_Labyrinth = 12, LABYRINTH = 12, RTYPE_LABYRINTH = 12,
        Multi_Tower = 13, GUILD_TOWER = 13, RTYPE_TOWER_BATTLE = 13, PVP_Juggernaut = 14, PVP_Avatar = 15,
        TUTO = 16, EVENT1v1 = 17, PVP_IDLE = 18, FRIENDLY_MATCH = 19, DAILY_READY = 20, PVE = 2,
        PVPTeam = 22, RT_SINGLE_ERROR_SHORT = 3, RT_GUERRILLA_ARENA_DEATHMATCH = 24, TRAINING = 25,
        DUEL = 26, EVENT = 27, PlayGround = 28, ProtectTheGold = 29, DefenceBattle = 30, Quest = 31,
        SubQuest = 32, EventQuest = 33, ROOM_TYPE_COUPLE = 34, ROOM_TYPE_FRIEND = 35, ROOM_TYPE_PUBLIC = 36,
        ROOM_TYPE_RAID = 37, ROOM_TYPE_PROWLING = 38, RANDOM = 39, RT_BOSS_RAID_BATTLE = 40,
        RT_ETERNAL_HELL = 41, RT_BOSS_RAID_DEATHMATCH = 42, RT_BOSS_RAID_DOMINATE = 43, RDUNGEON = 44,
        ROOM_TYPE_QUICK = 45, DEATH_AI = 47, ONE_TO_ONE_ENTER = 48
    }
    /// <summary>
    /// Aggregates a character: instance state, items, runes, set items, the simple info, skills and
    /// stages. Every list is pre-created, while instanceInfo and simpleInfo may be null.
    /// </summary>
    [ProtoContract] public class CharacterTotalInfo
    {
        [ProtoMember(1)] public CharacterInstanceInfo instanceInfo;
        [ProtoMember(2)] public List<Common.ItemInfo> items = new List<Common.ItemInfo>();
        [ProtoMember(3)] public List<Common.RuneInfo> runeInfos = new List<Common.RuneInfo>();
        [ProtoMember(4)] public uint runeSetNo;
        [ProtoMember(5)] public List<Common.SetItemInfo> setItemInfos = new List<Common.SetItemInfo>();
        [ProtoMember(6)] public CharacterSimpleInfo simpleInfo;
        [ProtoMember(7)] public List<Common.SkillInfo> skills = new List<Common.SkillInfo>();
        [ProtoMember(8)] public List<Common.StageInfo> stages = new List<Common.StageInfo>();
    }
    /// <summary>
    /// Starts at 1, so the default 0 names no state. Values 1 and 2 each have several alias names.
    /// </summary>
    public enum RoomState
    {
        WAITING = 1, WAIT = 1, Wait = 1, PLAYING = 2, Started = 2, e_Running = 2,
        PLAYING_RESULT = 3, ENDED = 4, RSTAT_CHARASELECT = 5, Loading = 6, ROOM_START = 7
    }
    /// <summary>
    /// Eleven per-object uints covering kills, deaths and ladder standing. Each reads 0 when
    /// absent.
    /// </summary>
    [ProtoContract] public class DeathMatchRecord
    {
        [ProtoMember(1)] public uint death;
        [ProtoMember(2)] public uint keepStreakGem;
        [ProtoMember(3)] public uint kill;
        [ProtoMember(4)] public uint ladderGrade;
        [ProtoMember(5)] public uint ladderPoint;
        [ProtoMember(6)] public uint ladderRank;
        [ProtoMember(7)] public uint ladderStreak;
        [ProtoMember(8)] public uint nextLadderGradePoint;
        [ProtoMember(9)] public uint nextLadderGradeRank;
        [ProtoMember(10)] public uint nowLadderGradePoint;
        [ProtoMember(11)] public uint objectId;
    }
    /// <summary>
    /// bossInfos and tomorrowBossInfos are two separate pre-created lists. restTime is a float.
    /// </summary>
    [ProtoContract] public class BossRaidInfo
    {
        [ProtoMember(1)] public List<BossRaidBossInfo> bossInfos = new List<BossRaidBossInfo>();
        [ProtoMember(2)] public bool closed;
        [ProtoMember(3)] public float restTime;
        [ProtoMember(4)] public uint seasonNo;
        [ProtoMember(5)] public List<BossRaidBossInfo> tomorrowBossInfos = new List<BossRaidBossInfo>();
    }
    /// <summary>
    /// Shared by EnterRoomAns, DailyDungeonInfoAns, LabyrinthInfoAns and GuildTowerInfoAns, so a
    /// renumbering here reaches all four.
    /// </summary>
    [ProtoContract] public class RankReward
    {
        [ProtoMember(1)] public uint rank;
        [ProtoMember(2)] public uint rankPer;
        [ProtoMember(3)] public List<Common.ItemInfo> rewardItem = new List<Common.ItemInfo>();
    }
    [ProtoContract] public class DeathMatchSeasonInfo
    {
        [ProtoMember(1)] public float restTime;
        [ProtoMember(2)] public uint seasonNo;
        [ProtoMember(3)] public uint week;
    }
    /// <summary>
    /// accumKill and seasonKill are floats while their death counterparts are uints.
    /// </summary>
    [ProtoContract] public class DeathMatchLadderRecord
    {
        [ProtoMember(1)] public uint accumDeath;
        [ProtoMember(2)] public float accumKill;
        [ProtoMember(3)] public uint accumMaxGrade;
        [ProtoMember(4)] public uint ladderStreak;
        [ProtoMember(5)] public uint seasonDeath;
        [ProtoMember(6)] public uint seasonGrade;
        [ProtoMember(7)] public float seasonKill;
        [ProtoMember(8)] public uint seasonPoint;
        [ProtoMember(9)] public uint seasonRank;
    }
    /// <summary>
    /// 0 is NONE, so an unset AI state reads as NONE without any special handling.
    /// </summary>
    public enum AIState { NONE = 0, CHASE = 1, ATTACK = 2 }
    /// <summary>
    /// Twenty-seven uint stats, so none can be negative. Any stat left at 0 is not written and
    /// reads as 0.
    /// </summary>
    [ProtoContract] public class CalculatedPcStats
    {
        [ProtoMember(1)] public uint addFireAttackPer;
        [ProtoMember(2)] public uint addHpPotionPer;
        [ProtoMember(3)] public uint addHpRegenPer;
        [ProtoMember(4)] public uint addIceAttackPer;
        [ProtoMember(5)] public uint addLightAttackPer;
        [ProtoMember(6)] public uint addMpPotionPer;
        [ProtoMember(7)] public uint addMpRegenPer;
        [ProtoMember(8)] public uint addPoisonAttackPer;
        [ProtoMember(9)] public uint addXpPer;
        [ProtoMember(10)] public uint attackSpeedRate;
        [ProtoMember(11)] public uint baseArmor;
        [ProtoMember(12)] public uint baseResist;
        [ProtoMember(13)] public uint charAttack;
        [ProtoMember(14)] public uint critFactor;
        [ProtoMember(15)] public uint critPer;
        [ProtoMember(16)] public uint decAbnormalRate;
        [ProtoMember(17)] public uint dropMagicItemPer;
        [ProtoMember(18)] public uint fireResist;
        [ProtoMember(19)] public uint iceResist;
        [ProtoMember(20)] public uint lightResist;
        [ProtoMember(21)] public uint maxMp;
        [ProtoMember(22)] public uint moveSpeedRate;
        [ProtoMember(23)] public uint poisonResist;
        [ProtoMember(24)] public uint rageAddDuration;
        [ProtoMember(25)] public uint totalArmor;
        [ProtoMember(26)] public uint weaponMaxAttack;
        [ProtoMember(27)] public uint weaponMinAttack;
    }
    [ProtoContract] public class RoomItem { }
    /// <summary>
    /// coolTime is a float. skillGroup and objectId are uints.
    /// </summary>
    [ProtoContract] public class SkillCoolTimeInfo
    {
        [ProtoMember(1)] public float coolTime;
        [ProtoMember(2)] public uint objectId;
        [ProtoMember(3)] public uint skillGroup;
    }
    [ProtoContract] public class BossRaidBossInfo
    {
        /// <summary>
        /// BOSS_TYPE_AWAKENEDBOSS, AWAKEN and BOSS are all 2, and 0 has no name.
        /// </summary>
        public enum BossType { BOSS_TYPE_NORMALBOSS = 1, BOSS_TYPE_AWAKENEDBOSS = 2, AWAKEN = 2, BOSS = 2 }
        [ProtoMember(1)] public string attackAttrDesc = "";
        [ProtoMember(2)] public uint availAwakePer100;
        [ProtoMember(3)] public uint bossHp;
        [ProtoMember(4)] public uint bossLevel;
        [ProtoMember(5)] public BossRaidBossInfo.BossType bossType;
        [ProtoMember(6)] public uint energyCost;
        [ProtoMember(7)] public bool isExposed;
        [ProtoMember(8)] public uint killTimeInSec;
        [ProtoMember(9)] public uint mobType;
        /// <summary>
        /// nextAppearRestTimes is a float while killTimeInSec is a uint.
        /// </summary>
        [ProtoMember(10)] public float nextAppearRestTimes;
        [ProtoMember(11)] public uint recommendLevel;
        [ProtoMember(12)] public uint reqLevel;
        [ProtoMember(13)] public List<Common.ItemInfo> rewards = new List<Common.ItemInfo>();
        [ProtoMember(14)] public uint stageIndex;
    }
    /// <summary>
    /// maxHp is a float while curHp and curMp are uints, so comparing them needs a conversion. move
    /// is a nested MoveCommand that may be null.
    /// </summary>
    [ProtoContract] public class CharacterInstanceInfo
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public uint curHp;
        [ProtoMember(3)] public uint curMp;
        [ProtoMember(4)] public float maxHp;
        [ProtoMember(5)] public MoveCommand move;
    }
    public enum ActionFeedback { }
    /// <summary>
    /// csn is a string here, unlike the uint csn fields elsewhere. Three uint mark fields sit
    /// beside the two Lang enums.
    /// </summary>
    [ProtoContract] public class RankInfo
    {
        [ProtoMember(1)] public uint addPoint;
        [ProtoMember(2)] public uint classType;
        [ProtoMember(3)] public string csn = "";
        [ProtoMember(4)] public Common.Lang guildLangId;
        [ProtoMember(5)] public string guildName = "";
        [ProtoMember(6)] public Common.Lang langId;
        [ProtoMember(7)] public uint markBGColor;
        [ProtoMember(8)] public uint markColor;
        [ProtoMember(9)] public uint markType;
        [ProtoMember(10)] public string name = "";
        [ProtoMember(11)] public uint point;
        [ProtoMember(12)] public uint rank;
    }
    /// <summary>
    /// Guild summary fields. guildName and masterName are initialized, so they are never null after
    /// reading.
    /// </summary>
    [ProtoContract] public class EnemyGuildRankInfo
    {
        [ProtoMember(1)] public uint bp;
        [ProtoMember(2)] public uint count;
        [ProtoMember(3)] public string guildName = "";
        [ProtoMember(4)] public uint highestRank;
        [ProtoMember(5)] public uint markBGColor;
        [ProtoMember(6)] public uint markColor;
        [ProtoMember(7)] public uint markType;
        [ProtoMember(8)] public string masterName = "";
        [ProtoMember(9)] public uint prevRank;
    }
    [ProtoContract] public class BossRaidRecord
    {
        [ProtoMember(1)] public uint objectId;
        [ProtoMember(2)] public uint point;
    }
    /// <summary>
    /// dist and rot_y are floats, unlike the integer Vector, and each takes four bytes when
    /// non-zero.
    /// </summary>
    [ProtoContract] public class PolarVector
    {
        [ProtoMember(1)] public float dist;
        [ProtoMember(2)] public float rot_y;
    }
    /// <summary>
    /// Values run from 1 to 6, and 0 has no name.
    /// </summary>
    public enum BanPlayerReason
    {
        NO_MOVE = 1, NOT_START = 2, RESURRECT = 3, ROOM_HOST_LEAVE_IN_GUILD_DEATHMATCH = 4,
        ROOM_HOST_LEAVE_IN_ONE_ON_ONE_DEATHMATCH = 5, ROOM_HOST_LEAVE = 6
    }
    [ProtoContract] public class UserTotalInfo
    {
        [ProtoMember(1)] public uint vipLevel;
    }
    /// <summary>
    /// Each RewardPerRank pairs a rankMax with a percent flag and a pre-created reward list.
    /// </summary>
    [ProtoContract] public class RankRewardList
    {
        [ProtoContract] public class RewardPerRank
        {
            [ProtoMember(1)] public bool percent;
            [ProtoMember(2)] public uint rankMax;
            [ProtoMember(3)] public List<Common.ItemInfo> rewardItem = new List<Common.ItemInfo>();
        }
        [ProtoMember(1)] public List<RankRewardList.RewardPerRank> rewards = new List<RankRewardList.RewardPerRank>();
    }
    /// <summary>
    /// receipt uses LevelupBlessReceipt, and value is a string that reads empty rather than null
    /// when absent.
    /// </summary>
    [ProtoContract] public class LevelupBlessRewardInfo
    {
        [ProtoMember(1)] public uint level;
        [ProtoMember(2)] public LevelupBlessReceipt receipt;
        [ProtoMember(3)] public string value = "";
    }
    /// <summary>
    /// Names alias values: 1, 2 and 3 each have several spellings, and 4 has none. GUILD, EVENT and
    /// Crack2 mean 3, 5 and 7 here but 7, 27 and 3 in RoomType.
    /// </summary>
    public enum MatchType
    {
        MATCH_FRIEND = 1, MT_FRIENDLYMATCH = 1, FRIENDLY = 1, ONE_ON_ONE = 1, e_Solo = 1, MT_PERSONAL = 2,
        PVP_1_1 = 2, e_IndividualLadder = 2, USER_LADDER = 2, MATCH = 2, e_GuildLadder = 3, GUILD = 3, GUILD_LADDER = 3,
        EVENT = 5, SingleBestScore = 6, Crack2 = 7
    }
    /// <summary>
    /// Booster rates mix a float with two uints. Each DropBoxInfo carries signed index and
    /// dropBoxId values, so negatives cost ten bytes.
    /// </summary>
    [ProtoContract] public class StageDropData
    {
        [ProtoContract] public class DropBoxInfo
        {
            [ProtoMember(1)] public int index;
            [ProtoMember(2)] public List<Common.ItemInfo> items = new List<Common.ItemInfo>();
            [ProtoMember(3)] public int dropBoxId;
        }
        [ProtoMember(1)] public float addAttackSpdBoostRate;
        [ProtoMember(2)] public uint addExpBoostRate;
        [ProtoMember(3)] public uint addMoveSpdBoostRate;
        [ProtoMember(4)] public List<StageDropData.DropBoxInfo> dropBoxInfos = new List<StageDropData.DropBoxInfo>();
        [ProtoMember(5)] public bool goldenChest;
    }
    /// <summary>
    /// curPos and destPos are nested Vectors and may be null. rot_y is a float.
    /// </summary>
    [ProtoContract] public class MoveCommand
    {
        [ProtoMember(1)] public Vector curPos;
        [ProtoMember(2)] public Vector destPos;
        [ProtoMember(3)] public float rot_y;
    }
    /// <summary>
    /// Values 1, 2 and 5 are named, while 0, 3 and 4 have no member. 2 has four aliases.
    /// </summary>
    public enum LevelupBlessReceipt
    {
        Received = 1, LEVELUP_BLESS_AVAILABLE = 2, BuyOpen = 2, LevelupBlessReceipt_CanGive = 2,
        PURCHASE_COMPLETED = 5
    }
}
