// obritia.Client: the game tables (obritia.Client.Table*) loaded from asset bundles, as protobuf-net contracts. Field numbers are ours; keep them stable.
using System.Collections.Generic;
using ProtoBuf;

namespace obritia.Client
{
    /// <summary>
    /// Describes the layout of each game data table so that protobuf-net can turn serialized table
    /// bytes into objects and back. Every table class wraps one repeated member, number 1, that
    /// holds its nested Record type. Each Record is a flat set of numbers, strings and lists, and a
    /// few records also nest a further contract. When protobuf-net reads a table into a new
    /// wrapper, the field initializers run first and then members are filled as their numbers
    /// arrive. As a result, an absent string reads back as empty and an absent list reads back as
    /// empty rather than null. Nothing here reads or checks the values, so callers do all lookup
    /// and validation.
    /// </summary>
    [ProtoContract] public class TableItemPrefix
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Starts as an empty string, so a record whose key is missing from the bytes reads
            /// back as empty rather than null. Every string member in these tables uses the same
            /// initializer, so callers can compare strings without a null check.
            /// </summary>
            [ProtoMember(1)] public string keyString = "";
            /// <summary>
            /// Unsigned and written as a protobuf varint, so it cannot hold a negative value and
            /// any value below 128 takes one byte. Changing it to a float would change its wire
            /// type, and the bytes already written would no longer match it.
            /// </summary>
            [ProtoMember(2)] public uint prefixType;
        }
        /// <summary>
        /// The wrapper's only member, and its elements keep the order in which they were written.
        /// Reading into an instance that already holds records appends to this list instead of
        /// replacing it, so each load should start from a new table object.
        /// </summary>
        [ProtoMember(1)] public List<TableItemPrefix.Record> records = new List<TableItemPrefix.Record>();
    }
    [ProtoContract] public class TableItemLevelStep
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Numbers follow the alphabetical order of the member names, not their meaning, which
            /// is why minLevel is 3 and maxLevel is 2. A new member must take the next unused
            /// number rather than a slot chosen by name, because renumbering makes stored values
            /// land in the wrong member.
            /// </summary>
            [ProtoMember(1)] public uint itemLevelStep;
            [ProtoMember(2)] public uint maxLevel;
            [ProtoMember(3)] public uint minLevel;
        }
        [ProtoMember(1)] public List<TableItemLevelStep.Record> records = new List<TableItemLevelStep.Record>();
    }
    [ProtoContract] public class TableItemLevelStats
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// All five stats are unsigned, so a stat stored as zero and a stat that was never
            /// written both read back as 0 and cannot be told apart.
            /// </summary>
            [ProtoMember(1)] public uint armor;
            [ProtoMember(2)] public uint attack;
            /// <summary>
            /// The underscore name is kept as written. Only the number 3 reaches the wire, so
            /// renaming the C# field keeps old bytes readable, but changing the number does not.
            /// </summary>
            [ProtoMember(3)] public uint elem_attack;
            [ProtoMember(4)] public uint hp;
            [ProtoMember(5)] public uint pvp_attack;
        }
        [ProtoMember(1)] public List<TableItemLevelStats.Record> records = new List<TableItemLevelStats.Record>();
    }
    [ProtoContract] public class TableItemRepairCost
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Each factor is a 32-bit float written as four fixed bytes whatever its size, so 0.5
            /// and 1000.0 take the same space. A factor missing from the bytes reads back as 0.0,
            /// and any product with it is then 0.0.
            /// </summary>
            [ProtoMember(1)] public float factorAncient;
            [ProtoMember(2)] public float factorCost;
            [ProtoMember(3)] public float factorEpic;
            [ProtoMember(4)] public float factorLegend;
            [ProtoMember(5)] public float factorMagic;
            [ProtoMember(6)] public float factorNormal;
            [ProtoMember(7)] public float factorRare;
        }
        [ProtoMember(1)] public List<TableItemRepairCost.Record> records = new List<TableItemRepairCost.Record>();
    }
    [ProtoContract] public class TableItemSellCost
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Twelve float factors are numbered 1 to 12 in name order, which is how
            /// factorAccessary came to be number 1. Renaming it leaves the wire unchanged, but its
            /// number must stay 1.
            /// </summary>
            [ProtoMember(1)] public float factorAccessary;
            [ProtoMember(2)] public float factorAncient;
            [ProtoMember(3)] public float factorCloth;
            [ProtoMember(4)] public float factorCost;
            [ProtoMember(5)] public float factorEpic;
            [ProtoMember(6)] public float factorJewel;
            [ProtoMember(7)] public float factorLegend;
            [ProtoMember(8)] public float factorMagic;
            [ProtoMember(9)] public float factorNormal;
            [ProtoMember(10)] public float factorPotion;
            [ProtoMember(11)] public float factorRare;
            [ProtoMember(12)] public float factorWeapon;
        }
        [ProtoMember(1)] public List<TableItemSellCost.Record> records = new List<TableItemSellCost.Record>();
    }
    [ProtoContract] public class TableItemEnchantLevelExp
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// A repeated member with no fixed length: a record may carry any number of entries, or
            /// none when the member is absent. Check Count before indexing into it; the elements
            /// arrive in the order they were written.
            /// </summary>
            [ProtoMember(1)] public List<uint> exps = new List<uint>();
            [ProtoMember(2)] public uint jewelExp1;
        }
        [ProtoMember(1)] public List<TableItemEnchantLevelExp.Record> records = new List<TableItemEnchantLevelExp.Record>();
    }
    [ProtoContract] public class TableItemEnchantCost
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public float baseFactor;
            /// <summary>
            /// Holds floats, while the list with the same name and number in
            /// TableItemEnchantMaterial holds uints. The wire types differ (fixed 32-bit versus
            /// varint), so bytes written for one table cannot be read as the other.
            /// </summary>
            [ProtoMember(2)] public List<float> gradeFactors = new List<float>();
            [ProtoMember(3)] public float jewelFactor;
        }
        [ProtoMember(1)] public List<TableItemEnchantCost.Record> records = new List<TableItemEnchantCost.Record>();
    }
    [ProtoContract] public class TableItemEnchantMaterial
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Has the same three member names and numbers as TableItemEnchantCost.Record, but
            /// every value is an unsigned integer, so no fractional value can be stored here.
            /// </summary>
            [ProtoMember(1)] public uint baseFactor;
            [ProtoMember(2)] public List<uint> gradeFactors = new List<uint>();
            [ProtoMember(3)] public uint jewelFactor;
        }
        [ProtoMember(1)] public List<TableItemEnchantMaterial.Record> records = new List<TableItemEnchantMaterial.Record>();
    }
    [ProtoContract] public class TableSkillData_Active
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Members such as classType, buffType and skillGroup are plain uints with no enum
            /// attached, so nothing in the contract limits them to a named set of values.
            /// </summary>
            [ProtoMember(1)] public uint autoLearn;
            [ProtoMember(2)] public float buffDuration;
            [ProtoMember(3)] public float buffInterval;
            [ProtoMember(4)] public uint buffType;
            [ProtoMember(5)] public float buffValue;
            [ProtoMember(6)] public uint classType;
            [ProtoMember(7)] public float coolTime;
            [ProtoMember(8)] public uint damageRate;
            /// <summary>
            /// Each element is written as its own length-delimited Debuff submessage under number
            /// 9. A skill with no debuffs has no number 9 entries and reads back with this list
            /// empty, not null.
            /// </summary>
            [ProtoMember(9)] public List<TableSkillData_Active.Debuff> debuffs = new List<TableSkillData_Active.Debuff>();
            [ProtoMember(10)] public uint manaCost;
            [ProtoMember(11)] public uint pcLevelCap;
            [ProtoMember(12)] public uint preSkillId;
            [ProtoMember(13)] public uint priceGem;
            [ProtoMember(14)] public uint priceGold;
            [ProtoMember(15)] public uint skillGroup;
            [ProtoMember(16)] public uint skillId;
            [ProtoMember(17)] public uint skillIndex;
            [ProtoMember(18)] public uint skillLevel;
            [ProtoMember(19)] public string skillName = "";
        }
        /// <summary>
        /// Used only by the active-skill table. TableSkillData_MobDebuff.Record has members with
        /// the same debuff names but numbers them separately, so debuffDuration is 2 here and 4
        /// there. Copy values between the two by name, never by number.
        /// </summary>
        [ProtoContract] public class Debuff
        {
            [ProtoMember(1)] public uint comboIndex;
            [ProtoMember(2)] public float debuffDuration;
            [ProtoMember(3)] public float debuffInterval;
            [ProtoMember(4)] public uint debuffType;
            [ProtoMember(5)] public float debuffValue;
            [ProtoMember(6)] public uint hitDetectIndex;
        }
        [ProtoMember(1)] public List<TableSkillData_Active.Record> records = new List<TableSkillData_Active.Record>();
    }
    [ProtoContract] public class TableSkillData_Passive
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint iconIndex;
            /// <summary>
            /// Each SkillOption pairs an index with a signed value. Entries that share an index
            /// stay as separate list elements, because nothing here merges them.
            /// </summary>
            [ProtoMember(2)] public List<TableSkillData_Passive.SkillOption> options = new List<TableSkillData_Passive.SkillOption>();
            [ProtoMember(3)] public uint pcLevelCap;
            [ProtoMember(4)] public uint preSkillId;
            [ProtoMember(5)] public uint priceGem;
            [ProtoMember(6)] public uint priceGold;
            [ProtoMember(7)] public uint skillId;
            [ProtoMember(8)] public uint skillIndex;
            [ProtoMember(9)] public uint skillLevel;
            [ProtoMember(10)] public string skillName = "";
        }
        [ProtoContract] public class SkillOption
        {
            [ProtoMember(1)] public uint index;
            /// <summary>
            /// Signed, unlike the other members here. protobuf-net writes an int as a plain varint
            /// by default, so a negative val such as -1 takes ten bytes on the wire rather than
            /// one.
            /// </summary>
            [ProtoMember(2)] public int val;
        }
        [ProtoMember(1)] public List<TableSkillData_Passive.Record> records = new List<TableSkillData_Passive.Record>();
    }
    [ProtoContract] public class TableSkillData_MobDebuff
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint classType;
            [ProtoMember(2)] public uint damageRate100;
            [ProtoMember(3)] public uint damageType;
            [ProtoMember(4)] public float debuffDuration;
            [ProtoMember(5)] public float debuffInterval;
            [ProtoMember(6)] public uint debuffType;
            [ProtoMember(7)] public float debuffValue;
            [ProtoMember(8)] public uint enchantType;
            [ProtoMember(9)] public uint hitDetectIndex;
            [ProtoMember(10)] public uint section;
            [ProtoMember(11)] public uint skillIndex;
        }
        [ProtoMember(1)] public List<TableSkillData_MobDebuff.Record> records = new List<TableSkillData_MobDebuff.Record>();
    }
    [ProtoContract] public class TableJewelEquipCost
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// A float with no range limit in the contract, so a value outside 0 to 1 is stored and
            /// read back unchanged.
            /// </summary>
            [ProtoMember(1)] public float failProb;
            [ProtoMember(2)] public uint gemUnequip;
            [ProtoMember(3)] public uint goldEquip;
            [ProtoMember(4)] public uint goldUnequip;
        }
        [ProtoMember(1)] public List<TableJewelEquipCost.Record> records = new List<TableJewelEquipCost.Record>();
    }
    [ProtoContract] public class TableString
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public string key = "";
            /// <summary>
            /// The list length is not fixed by the contract, so a record may carry fewer strings
            /// than a caller indexes for. An absent member reads back as an empty list, and entries
            /// keep their written order.
            /// </summary>
            [ProtoMember(2)] public List<string> localString = new List<string>();
        }
        [ProtoMember(1)] public List<TableString.Record> records = new List<TableString.Record>();
    }
    [ProtoContract] public class TableYok
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public string word = "";
        }
        [ProtoMember(1)] public List<TableYok.Record> records = new List<TableYok.Record>();
    }
    [ProtoContract] public class TableItemData
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint category;
            [ProtoMember(2)] public uint classType;
            [ProtoMember(3)] public uint grade;
            /// <summary>
            /// A uint rather than a bool, so values other than 0 and 1 survive a round trip
            /// unchanged.
            /// </summary>
            [ProtoMember(4)] public uint hideInven;
            [ProtoMember(5)] public uint itemLevel;
            [ProtoMember(6)] public uint itemLevelReq;
            [ProtoMember(7)] public string itemName = "";
            [ProtoMember(8)] public uint itemType;
            [ProtoMember(9)] public uint maxStackSize;
            [ProtoMember(10)] public uint setId;
            [ProtoMember(11)] public uint subGrade;
        }
        [ProtoMember(1)] public List<TableItemData.Record> records = new List<TableItemData.Record>();
    }
    [ProtoContract] public class TableStageData
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public List<uint> acquirableItems = new List<uint>();
            /// <summary>
            /// A nested message with no initializer, so it stays null when number 2 is missing from
            /// the bytes, unlike the lists beside it. Check it for null before reading chalType,
            /// chalVal or its own acquirableItems.
            /// </summary>
            [ProtoMember(2)] public TableStageData.ChallengeInfo chalInfo;
            [ProtoMember(3)] public uint prevStageIndex;
            [ProtoMember(4)] public uint recommendLevel;
            [ProtoMember(5)] public string sceneName = "";
            [ProtoMember(6)] public uint section;
            [ProtoMember(7)] public uint stageIndex;
            [ProtoMember(8)] public uint stageNo;
            [ProtoMember(9)] public List<uint> stageTypes = new List<uint>();
        }
        [ProtoContract] public class ChallengeInfo
        {
            [ProtoMember(1)] public List<uint> acquirableItems = new List<uint>();
            [ProtoMember(2)] public uint chalType;
            [ProtoMember(3)] public float chalVal;
        }
        [ProtoMember(1)] public List<TableStageData.Record> records = new List<TableStageData.Record>();
    }
    [ProtoContract] public class TableInvenExpandCost
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint costGem;
            [ProtoMember(2)] public uint costGold;
            [ProtoMember(3)] public uint curSize;
        }
        [ProtoMember(1)] public List<TableInvenExpandCost.Record> records = new List<TableInvenExpandCost.Record>();
    }
    [ProtoContract] public class TableVIP
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint bonusItemType;
            [ProtoMember(2)] public uint bonusStackCount;
            [ProtoMember(3)] public uint minAccumGem;
            [ProtoMember(4)] public uint vipLevel;
            [ProtoMember(5)] public uint weeklyBonusItemType;
            [ProtoMember(6)] public uint weeklyBonusStackCount;
        }
        [ProtoMember(1)] public List<TableVIP.Record> records = new List<TableVIP.Record>();
    }
    [ProtoContract] public class TablePatch
    {
        /// <summary>
        /// Declares no members, so an instance writes nothing, and reading bytes into it skips
        /// every field it meets. TablePatch itself has no records list, unlike every other table
        /// here.
        /// </summary>
        [ProtoContract] public class AssetData { }
    }
    [ProtoContract] public class TableStageBonus
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint bonusType;
            [ProtoMember(2)] public uint stageIndex;
        }
        [ProtoMember(1)] public List<TableStageBonus.Record> records = new List<TableStageBonus.Record>();
    }
    [ProtoContract] public class TableItemBible
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint category;
            [ProtoMember(2)] public uint layout;
            [ProtoMember(3)] public uint layoutArg;
            /// <summary>
            /// Four option slots are spelled out as separate numbered pairs rather than a list, so
            /// every record exposes exactly four pairs and an unwritten pair reads as 0 and 0. A
            /// fifth pair would need new numbers after 12.
            /// </summary>
            [ProtoMember(4)] public uint set1_optionID;
            [ProtoMember(5)] public uint set1_optionValue;
            [ProtoMember(6)] public uint set2_optionID;
            [ProtoMember(7)] public uint set2_optionValue;
            [ProtoMember(8)] public uint set3_optionID;
            [ProtoMember(9)] public uint set3_optionValue;
            [ProtoMember(10)] public uint set4_optionID;
            [ProtoMember(11)] public uint set4_optionValue;
            [ProtoMember(12)] public uint setPattern;
        }
        [ProtoMember(1)] public List<TableItemBible.Record> records = new List<TableItemBible.Record>();
    }
    [ProtoContract] public class TableDiscountTicket
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint itemType;
            [ProtoMember(2)] public string productCode = "";
            [ProtoMember(3)] public uint salePercent;
        }
        [ProtoMember(1)] public List<TableDiscountTicket.Record> records = new List<TableDiscountTicket.Record>();
    }
    [ProtoContract] public class TableAvatarEnchant
    {
        [ProtoContract] public class Record
        {
            [ProtoMember(1)] public uint avatarATK;
            [ProtoMember(2)] public uint avatarDEF;
            [ProtoMember(3)] public uint avatarHP;
            [ProtoMember(4)] public uint levelUpGem;
            [ProtoMember(5)] public uint levelUpGold;
            [ProtoMember(6)] public uint levelUpPoint;
        }
        [ProtoMember(1)] public List<TableAvatarEnchant.Record> records = new List<TableAvatarEnchant.Record>();
    }
    [ProtoContract] public class TableGuildTowerStats
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Signed, while the other tower stats are floats or uints. A negative resist survives
            /// a round trip but costs ten bytes on the wire.
            /// </summary>
            [ProtoMember(1)] public int allResist;
            [ProtoMember(2)] public float def;
            [ProtoMember(3)] public float dps;
            [ProtoMember(4)] public float hp;
            [ProtoMember(5)] public uint level;
        }
        [ProtoMember(1)] public List<TableGuildTowerStats.Record> records = new List<TableGuildTowerStats.Record>();
    }
    [ProtoContract] public class TableGuildTowerUpgradeCost
    {
        [ProtoContract] public class Record
        {
            /// <summary>
            /// Sorts first among the names and so takes number 1. Three fixed itemTypeN and
            /// itemTypeN_Count pairs follow as 2 to 7, and level and repair_sol take 8 and 9.
            /// </summary>
            [ProtoMember(1)] public uint Count_Per_Consume;
            [ProtoMember(2)] public uint itemType1;
            [ProtoMember(3)] public uint itemType1_Count;
            [ProtoMember(4)] public uint itemType2;
            [ProtoMember(5)] public uint itemType2_Count;
            [ProtoMember(6)] public uint itemType3;
            [ProtoMember(7)] public uint itemType3_Count;
            [ProtoMember(8)] public uint level;
            [ProtoMember(9)] public uint repair_sol;
        }
        [ProtoMember(1)] public List<TableGuildTowerUpgradeCost.Record> records = new List<TableGuildTowerUpgradeCost.Record>();
    }
}
