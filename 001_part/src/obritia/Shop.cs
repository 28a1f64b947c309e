// obritia.Shop: the shop's messages, as protobuf-net contracts. Field numbers are ours; keep them stable.
using System.Collections.Generic;
using ProtoBuf;

namespace obritia.Shop
{
    /// <summary>
    /// SavedTransactions declares no fields and serializes to zero bytes.
    /// </summary>
    [ProtoContract] public class SavedTransactions { }
    /// <summary>
    /// As in the login contracts, numbers run in the alphabetical order of the names, and every
    /// string starts as "" so it is never null on a fresh object.
    /// </summary>
    [ProtoContract] public class ProductBuyReq
    {
        [ProtoMember(1)] public string country = "";
        /// <summary>
        /// dcTicketItemType and selectGachaParts are uints; 0 is what an unset one sends.
        /// </summary>
        [ProtoMember(2)] public uint dcTicketItemType;
        [ProtoMember(3)] public string deviceName = "";
        [ProtoMember(4)] public string iapId = "";
        [ProtoMember(5)] public string language = "";
        [ProtoMember(6)] public string orderId = "";
        [ProtoMember(7)] public string originalData = "";
        [ProtoMember(8)] public string osVersion = "";
        [ProtoMember(9)] public string productCode = "";
        [ProtoMember(10)] public uint selectGachaParts;
        [ProtoMember(11)] public string signature = "";
        [ProtoMember(12)] public string trid = "";
    }
    /// <summary>
    /// The repeated fields start as empty lists, while dcTicketInfo and productInfo have no
    /// initializer and stay null when the answer omits fields 2 and 11.
    /// </summary>
    [ProtoContract] public class ProductBuyAns
    {
        /// <summary>
        /// VIPBonus carries only vipLevel; the vipBonus list below holds any number of them,
        /// possibly none.
        /// </summary>
        [ProtoContract] public class VIPBonus
        {
            [ProtoMember(1)] public uint vipLevel;
        }
        [ProtoMember(1)] public List<Common.SkillInfo> autoLearnSkills = new List<Common.SkillInfo>();
        [ProtoMember(2)] public Common.ItemInfo dcTicketInfo;
        [ProtoMember(3)] public uint energyMax;
        [ProtoMember(4)] public Common.ErrorCode errorCode;
        [ProtoMember(5)] public uint identifyMax;
        [ProtoMember(6)] public List<Common.ItemInfo> items = new List<Common.ItemInfo>();
        [ProtoMember(7)] public uint monthSolEndTime;
        [ProtoMember(8)] public uint monthSolPlusEndTime;
        [ProtoMember(9)] public string orderId = "";
        [ProtoMember(10)] public uint priceItemType;
        /// <summary>
        /// ProductInfo is declared at the end of this namespace; C# resolves the type regardless of
        /// declaration order.
        /// </summary>
        [ProtoMember(11)] public ProductInfo productInfo;
        [ProtoMember(12)] public uint rest;
        [ProtoMember(13)] public uint restProductCount;
        [ProtoMember(14)] public uint resultExp;
        [ProtoMember(15)] public uint resurrectMax;
        [ProtoMember(16)] public List<Common.SetItemInfo> setItemInfos = new List<Common.SetItemInfo>();
        [ProtoMember(17)] public List<ProductBuyAns.VIPBonus> vipBonus = new List<ProductBuyAns.VIPBonus>();
    }
    [ProtoContract] public class ProductListReq
    {
        [ProtoMember(1)] public uint classType;
        [ProtoMember(2)] public bool reqAvatar;
        [ProtoMember(3)] public bool viaLink;
    }
    [ProtoContract] public class ProductListAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint friendPoint;
        /// <summary>
        /// products starts empty, so an answer with no products still gives an iterable list.
        /// </summary>
        [ProtoMember(3)] public List<ProductInfo> products = new List<ProductInfo>();
    }
    [ProtoContract] public class EnchantItemReq
    {
        [ProtoMember(1)] public uint cost;
        [ProtoMember(2)] public uint enchantGem;
        [ProtoMember(3)] public ulong iid;
        /// <summary>
        /// materials holds ulong values like iid; with no entries, nothing is written for field 4.
        /// </summary>
        [ProtoMember(4)] public List<ulong> materials = new List<ulong>();
        [ProtoMember(5)] public bool useGem;
    }
    [ProtoContract] public class EnchantItemAns
    {
        /// <summary>
        /// EnchantFactor is sent as field 7 of the answer and is null there when absent.
        /// </summary>
        [ProtoContract] public class EnchantFactor
        {
            [ProtoMember(1)] public uint addExpPer;
            [ProtoMember(2)] public uint baseExpPer;
            [ProtoMember(3)] public EnchantItemAns.LuckyState state;
        }
        /// <summary>
        /// Values are explicit; LuckyState_Normal is 0, the C# default, so an EnchantFactor whose
        /// state was never set or sent reads as Normal.
        /// </summary>
        public enum LuckyState { LuckyState_Normal = 0, LuckyState_Lucky = 1, LuckyState_Jack = 2 }
        [ProtoMember(1)] public uint cost;
        [ProtoMember(2)] public uint costGem;
        [ProtoMember(3)] public uint enchantLevel;
        [ProtoMember(4)] public Common.ErrorCode errorCode;
        [ProtoMember(5)] public bool evolvable;
        [ProtoMember(6)] public uint exp;
        [ProtoMember(7)] public EnchantItemAns.EnchantFactor factor;
        [ProtoMember(8)] public uint maxVal;
        [ProtoMember(9)] public uint minVal;
        [ProtoMember(10)] public uint rest;
        [ProtoMember(11)] public uint restGem;
    }
    [ProtoContract] public class ShopLoginReq { }
    [ProtoContract] public class ShopLoginAns { }
    [ProtoContract] public class LogReq { }
    [ProtoContract] public class RemoveItemReq
    {
        /// <summary>
        /// Type has a single member, SELL = 1, and none for 0; a RemoveItemReq whose type is left
        /// unset carries (Type)0, which is not SELL.
        /// </summary>
        public enum Type { SELL = 1 }
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public RemoveItemReq.Type type;
    }
    [ProtoContract] public class RemoveItemAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint restGold;
    }
    [ProtoContract] public class CheckGiftReq { }
    [ProtoContract] public class CheckGiftAns { }
    [ProtoContract] public class PurchaseVerificationReq { }
    [ProtoContract] public class PurchaseVerificationAns { }
    [ProtoContract] public class BuySkillReq
    {
        [ProtoMember(1)] public uint skillIndex;
        [ProtoMember(2)] public bool useGem;
    }
    [ProtoContract] public class BuySkillAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint rest;
    }
    [ProtoContract] public class GetNoticeReq { }
    [ProtoContract] public class GetNoticeAns { }
    [ProtoContract] public class InGameSalesNoti
    {
        /// <summary>
        /// appearType is declared as int rather than AppearType, so a read value is compared by
        /// casting, and values outside 7 to 11 pass through deserialization unchanged.
        /// </summary>
        public enum AppearType { TYPE_7 = 7, TYPE_8 = 8, TYPE_9 = 9, TYPE_10 = 10, TYPE_11 = 11 }
        [ProtoMember(1)] public int appearType;
        [ProtoMember(2)] public uint cooltimeHours;
        [ProtoMember(3)] public float durationInSec;
        [ProtoMember(4)] public List<ProductInfo> products = new List<ProductInfo>();
        [ProtoMember(5)] public uint salesIndex;
        [ProtoMember(6)] public uint sort;
        [ProtoMember(7)] public bool start;
    }
    /// <summary>
    /// productCode is the same kind of string that ProductInfo carries as field 12; here it is
    /// field 1.
    /// </summary>
    [ProtoContract] public class ProductBuyCheckReq
    {
        [ProtoMember(1)] public string productCode = "";
    }
    [ProtoContract] public class ProductBuyCheckAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class EnchantAvatarReq
    {
        [ProtoMember(1)] public ulong iid;
        [ProtoMember(2)] public bool useGem;
    }
    [ProtoContract] public class EnchantAvatarAns
    {
        [ProtoMember(1)] public uint enchantLevel;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public uint exp;
        /// <summary>
        /// items starts as an empty list like the other repeated fields.
        /// </summary>
        [ProtoMember(4)] public List<Common.ItemInfo> items = new List<Common.ItemInfo>();
        [ProtoMember(5)] public uint rest;
        [ProtoMember(6)] public bool useGem;
    }
    [ProtoContract] public class TestGetItemReq { }
    [ProtoContract] public class TestGetItemAns { }
    [ProtoContract] public class Transaction
    {
        public enum State { }
    }
    /// <summary>
    /// iapPriceInfo and priceInfo have no initializers and are null when fields 7 and 10 are
    /// absent; the lists start empty.
    /// </summary>
    [ProtoContract] public class ProductInfo
    {
        /// <summary>
        /// Unlike the other contracts, PriceInfo does not number its fields in name order
        /// (priceSale 1, priceItemType 2, priceOri 3); sorting them by name would renumber them and
        /// break reading of existing data.
        /// </summary>
        [ProtoContract] public class PriceInfo
        {
            [ProtoMember(1)] public uint priceSale;
            [ProtoMember(2)] public uint priceItemType;
            [ProtoMember(3)] public uint priceOri;
        }
        [ProtoContract] public class IAPPriceInfo
        {
            [ProtoMember(1)] public float dollarPrice;
            [ProtoMember(2)] public string iapId = "";
            [ProtoMember(3)] public float yenPrice;
        }
        /// <summary>
        /// gachaRewardItems holds plain uint values while gachaRewardItemInfos holds full ItemInfo
        /// messages; both start empty.
        /// </summary>
        [ProtoMember(1)] public List<Common.ItemInfo> bonusItems = new List<Common.ItemInfo>();
        [ProtoMember(2)] public uint classType;
        [ProtoMember(3)] public string flags = "";
        [ProtoMember(4)] public uint gachaMileage;
        [ProtoMember(5)] public List<Common.ItemInfo> gachaRewardItemInfos = new List<Common.ItemInfo>();
        [ProtoMember(6)] public List<uint> gachaRewardItems = new List<uint>();
        [ProtoMember(7)] public ProductInfo.IAPPriceInfo iapPriceInfo;
        [ProtoMember(8)] public uint itemType;
        [ProtoMember(9)] public uint limitCount;
        [ProtoMember(10)] public ProductInfo.PriceInfo priceInfo;
        [ProtoMember(11)] public uint productCategory;
        [ProtoMember(12)] public string productCode = "";
        [ProtoMember(13)] public uint salePer;
        [ProtoMember(14)] public uint sortOrder;
        [ProtoMember(15)] public uint stackCount;
    }
}
