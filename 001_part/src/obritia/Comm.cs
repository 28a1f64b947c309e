// obritia.Comm: the community server's messages, as protobuf-net contracts. Field numbers are ours; keep them stable.
using System.Collections.Generic;
using ProtoBuf;

namespace obritia.Comm
{
    /// <summary>
    /// Defines the request, answer and notice messages for guilds, friends, chat and invitations as
    /// protobuf-net contracts, with members numbered mostly in alphabetical order of name. Most
    /// features pair a ...Req message with an ...Ans message that carries a Common.ErrorCode, and
    /// some add a ...Noti message. Answers embed shared Common contracts such as GuildInfo,
    /// GuildMemberInfo and FriendInfo, so a change to one of those changes every message that
    /// contains it. Embedded messages have no initializer and read back as null when absent, while
    /// strings and lists read back as empty. Enum members travel as their numbers only.
    /// </summary>
    [ProtoContract] public class CreateGuildReq
    {
        [ProtoMember(1)] public bool dupCheckOnly;
        /// <summary>
        /// A Common.Lang value, and only its number is written. Any alias of that number, such as
        /// Lang.KOREAN or Lang.ko, produces identical bytes.
        /// </summary>
        [ProtoMember(2)] public Common.Lang guildLangId;
        [ProtoMember(3)] public string guildName = "";
        [ProtoMember(4)] public bool useGem;
    }
    [ProtoContract] public class CreateGuildAns
    {
        /// <summary>
        /// When this member is absent it reads as 0, which Common.ErrorCode names OK along with
        /// many aliases, so an answer without an error code looks successful. A new CreateGuildAns
        /// likewise starts with errorCode equal to ErrorCode.OK.
        /// </summary>
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        /// <summary>
        /// guildInfo and guildMemberInfo have no initializer and stay null unless the answer
        /// carries them, so check both before reading any guild field.
        /// </summary>
        [ProtoMember(2)] public Common.GuildInfo guildInfo;
        [ProtoMember(3)] public Common.GuildMemberInfo guildMemberInfo;
        /// <summary>
        /// A double, written as eight fixed bytes, unlike the four-byte floats used for other
        /// durations in these messages.
        /// </summary>
        [ProtoMember(4)] public double rejoinRestTime;
        [ProtoMember(5)] public uint rest;
        [ProtoMember(6)] public bool useGem;
    }
    [ProtoContract] public class CreateFriendReq
    {
        [ProtoMember(1)] public string charName = "";
    }
    [ProtoContract] public class CreateFriendAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class AcceptFriendReq
    {
        [ProtoMember(1)] public bool accept;
        [ProtoMember(2)] public uint csn;
    }
    [ProtoContract] public class AcceptFriendAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class GetFriendsListReq
    {
        [ProtoMember(1)] public uint friendPoint;
    }
    [ProtoContract] public class GetFriendsListAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint friendPoint;
        /// <summary>
        /// Three separate lists beside two plain counts. Each list reads back empty rather than
        /// null when absent, and the contract does not tie friends.Count to maxFriendCount.
        /// </summary>
        [ProtoMember(3)] public List<Common.FriendInfo> friends = new List<Common.FriendInfo>();
        [ProtoMember(4)] public List<Common.FriendInfo> friendsReq = new List<Common.FriendInfo>();
        [ProtoMember(5)] public List<Common.GuildInfo> guildsReq = new List<Common.GuildInfo>();
        [ProtoMember(6)] public uint maxFriendCount;
    }
    [ProtoContract] public class SwitchChatReq
    {
        /// <summary>
        /// false is the default, so a request whose onOff was never set and one set explicitly to
        /// false are the same object after a round trip.
        /// </summary>
        [ProtoMember(1)] public bool onOff;
    }
    [ProtoContract] public class SwitchChatAns
    {
        [ProtoMember(1)] public bool onOff;
    }
    [ProtoContract] public class ChangeChatChannelReq
    {
        [ProtoMember(1)] public uint channelNo;
        [ProtoMember(2)] public uint serverNo;
    }
    [ProtoContract] public class ChangeChatChannelAns
    {
        [ProtoMember(1)] public uint channelNo;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public uint serverNo;
    }
    [ProtoContract] public class CommLoginReq
    {
        [ProtoMember(1)] public string appVersion = "";
        [ProtoMember(2)] public uint channelNo;
        [ProtoMember(3)] public bool chatOnOff;
        /// <summary>
        /// A uint, while appVersion above is a string. The two are separate members, numbers 4 and
        /// 1, and neither is derived from the other here.
        /// </summary>
        [ProtoMember(4)] public uint comVersion;
        [ProtoMember(5)] public uint csn;
        [ProtoMember(6)] public bool gameInviteOnOff;
        [ProtoMember(7)] public string id = "";
        /// <summary>
        /// A 64-bit unsigned value written as a varint of up to ten bytes, and the only ulong in
        /// these community messages.
        /// </summary>
        [ProtoMember(8)] public ulong key;
        [ProtoMember(9)] public Common.Lang langId;
        /// <summary>
        /// Common.Platform names only the value 1, so a request that leaves platform unset carries
        /// 0, which matches no named member.
        /// </summary>
        [ProtoMember(10)] public Common.Platform platform;
        [ProtoMember(11)] public string udid = "";
        [ProtoMember(12)] public uint usn;
    }
    [ProtoContract] public class CommLoginAns
    {
        [ProtoContract] public class PriceContext
        {
            [ProtoMember(1)] public uint createGuildGem;
            [ProtoMember(2)] public uint createGuildGold;
        }
        [ProtoMember(1)] public uint channelNo;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public Common.GuildInfo guildInfo;
        [ProtoMember(4)] public Common.GuildMemberInfo guildMemberInfo;
        /// <summary>
        /// Null when the answer omits number 5, so check it before reading createGuildGem or
        /// createGuildGold.
        /// </summary>
        [ProtoMember(5)] public CommLoginAns.PriceContext priceContext;
        [ProtoMember(6)] public uint serverNo;
    }
    [ProtoContract] public class ChatReq
    {
        [ProtoMember(1)] public ChatType category;
        [ProtoMember(2)] public string message = "";
    }
    /// <summary>
    /// Numbers 1 and 2 match ChatReq in both number and type. Bytes of a ChatReq therefore decode
    /// as a ChatReq2 with targetCsn 0, and a ChatReq2 read as a ChatReq simply skips targetCsn.
    /// </summary>
    [ProtoContract] public class ChatReq2
    {
        [ProtoMember(1)] public ChatType category;
        [ProtoMember(2)] public string message = "";
        [ProtoMember(3)] public uint targetCsn;
    }
    [ProtoContract] public class ChatAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class ChatNoti
    {
        [ProtoMember(1)] public ChatType category;
        [ProtoMember(2)] public string charName = "";
        [ProtoMember(3)] public uint csn;
        [ProtoMember(4)] public float durationMs;
        [ProtoMember(5)] public Common.Lang langId;
        [ProtoMember(6)] public string message = "";
    }
    [ProtoContract] public class ChatNewsNoti
    {
        /// <summary>
        /// Numbered from 1, so the 0 that an absent newsType reads as is not a named member. A
        /// switch over NewsType needs a default branch to handle it.
        /// </summary>
        public enum NewsType
        {
            GACHA_EPIC_SELF = 1, GACHA_EPIC_GUILD = 2, CRACK_FOUND = 3, CRAFT_EPIC = 4, ENCHANT_EPIC = 5,
            IDENTIFY_EPIC = 6, JOIN_GUILD = 7, FRIEND_REQ = 8, GUILD_REQ = 9, JACKPOT_SELF = 10
        }
        /// <summary>
        /// arg2Uint takes number 1, ahead of argUint, because '2' sorts before 'U' in the names.
        /// Keep these numbers rather than reordering them to follow the names.
        /// </summary>
        [ProtoMember(1)] public uint arg2Uint;
        [ProtoMember(2)] public uint argUint;
        [ProtoMember(3)] public string charName = "";
        [ProtoMember(4)] public uint gsn;
        [ProtoMember(5)] public uint itemType;
        [ProtoMember(6)] public Common.Lang langId;
        [ProtoMember(7)] public ChatNewsNoti.NewsType newsType;
        [ProtoMember(8)] public bool showNoticePanel;
    }
    [ProtoContract] public class DeleteFriendReq
    {
        [ProtoMember(1)] public uint csn;
    }
    [ProtoContract] public class DeleteFriendAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class DeleteGuildMemberReq
    {
        [ProtoMember(1)] public uint csn;
    }
    [ProtoContract] public class DeleteGuildMemberAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class GetGuildMemberListReq
    {
        [ProtoMember(1)] public uint gsn;
    }
    [ProtoContract] public class GetGuildMemberListAns
    {
        [ProtoMember(1)] public uint brGuildRank;
        [ProtoMember(2)] public uint dmGuildRank;
        [ProtoMember(3)] public Common.ErrorCode errorCode;
        [ProtoMember(4)] public Common.GuildInfo guildInfo;
        [ProtoMember(5)] public uint maxMemberCount;
        /// <summary>
        /// Each member entry is a Common.FriendInfo, whose nested guildMemberInfo may be null in
        /// any single entry.
        /// </summary>
        [ProtoMember(6)] public List<Common.FriendInfo> members = new List<Common.FriendInfo>();
    }
    [ProtoContract] public class InviteGuildMemberReq
    {
        [ProtoMember(1)] public string charName = "";
    }
    [ProtoContract] public class InviteGuildMemberAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class AcceptInviteGuildReq
    {
        [ProtoMember(1)] public bool accept;
        [ProtoMember(2)] public uint gsn;
    }
    [ProtoContract] public class AcceptInviteGuildAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public Common.GuildInfo guildInfo;
        [ProtoMember(3)] public Common.GuildMemberInfo guildMemberInfo;
        [ProtoMember(4)] public double rejoinRestTime;
    }
    [ProtoContract] public class CharDetailReq
    {
        [ProtoMember(1)] public string charName = "";
        [ProtoMember(2)] public uint csn;
        [ProtoMember(3)] public bool isOneVsOne;
    }
    [ProtoContract] public class CharDetailAns
    {
        [ProtoMember(1)] public uint accumDeath;
        [ProtoMember(2)] public uint accumKill;
        [ProtoMember(3)] public uint accumLose;
        [ProtoMember(4)] public uint accumWin;
        /// <summary>
        /// Null if the answer omits number 5, while the two lists below read back empty instead.
        /// </summary>
        [ProtoMember(5)] public Common.CharBriefInfo charInfo;
        [ProtoMember(6)] public Common.ErrorCode errorCode;
        [ProtoMember(7)] public uint maxLadderGrade;
        [ProtoMember(8)] public uint seasonDeath;
        [ProtoMember(9)] public uint seasonKill;
        [ProtoMember(10)] public uint seasonLadderGrade;
        [ProtoMember(11)] public List<Common.SetItemInfo> setItemInfos = new List<Common.SetItemInfo>();
        [ProtoMember(12)] public List<Common.SkillInfo> skills = new List<Common.SkillInfo>();
    }
    [ProtoContract] public class CommChangeCharReq
    {
        [ProtoMember(1)] public uint channelNo;
        [ProtoMember(2)] public uint csn;
        /// <summary>
        /// A plain uint here, while CommLoginReq.langId is a Common.Lang. Both are varints on the
        /// wire, so Lang.e_Ja and the uint 3 encode identically and a cast converts between them.
        /// </summary>
        [ProtoMember(3)] public uint langId;
    }
    [ProtoContract] public class CommChangeCharAns
    {
        [ProtoMember(1)] public uint channelNo;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public Common.GuildInfo guildInfo;
        [ProtoMember(4)] public Common.GuildMemberInfo guildMemberInfo;
    }
    [ProtoContract] public class SetOnlineStateReq
    {
        [ProtoMember(1)] public bool availGameInvite;
        [ProtoMember(2)] public uint level;
        [ProtoMember(3)] public uint roomType;
        [ProtoMember(4)] public uint serverNo;
    }
    [ProtoContract] public class InviteCharReq
    {
        /// <summary>
        /// Named values run from 1 to 3, so an unset inviteType reads as 0 and matches none of
        /// them.
        /// </summary>
        public enum InviteType { GAME_RANDOM = 1, CHAT_CHARID = 2, CHAT_GUILD = 3 }
        [ProtoMember(1)] public uint crackIndex;
        [ProtoMember(2)] public uint crackLevel;
        [ProtoMember(3)] public uint energyTicket;
        [ProtoMember(4)] public uint gameType;
        [ProtoMember(5)] public InviteCharReq.InviteType inviteType;
        [ProtoMember(6)] public Common.Lang langId;
        [ProtoMember(7)] public uint matchType;
        [ProtoMember(8)] public uint roomNo;
        /// <summary>
        /// The sender fields take numbers 9 to 12 here, but InviteCharNoti carries senderCsn,
        /// senderServerNo and targetCsn as 3, 4 and 5. Copy values between the two by name, not by
        /// number.
        /// </summary>
        [ProtoMember(9)] public uint senderCsn;
        [ProtoMember(10)] public uint senderGsn;
        [ProtoMember(11)] public string senderName = "";
        [ProtoMember(12)] public uint senderServerNo;
        [ProtoMember(13)] public uint targetCsn;
    }
    [ProtoContract] public class InviteCharNoti
    {
        [ProtoMember(1)] public bool accept;
        [ProtoMember(2)] public Common.ErrorCode errorCode;
        [ProtoMember(3)] public uint senderCsn;
        [ProtoMember(4)] public uint senderServerNo;
        [ProtoMember(5)] public uint targetCsn;
    }
    [ProtoContract] public class InviteCharAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        /// <summary>
        /// Stays null when the answer omits number 2.
        /// </summary>
        [ProtoMember(2)] public Common.FriendInfo guestInfo;
    }
    [ProtoContract] public class FriendPointReq
    {
        [ProtoMember(1)] public uint friendCsn;
    }
    [ProtoContract] public class FriendPointAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public uint rest;
    }
    [ProtoContract] public class FriendRecommendReq
    {
        [ProtoMember(1)] public uint dummy;
    }
    [ProtoContract] public class FriendRecommendAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<Common.FriendInfo> friends = new List<Common.FriendInfo>();
    }
    [ProtoContract] public class FBFriendListReq
    {
        [ProtoMember(1)] public uint dummy;
    }
    [ProtoContract] public class FBFriendListAns
    {
        [ProtoContract] public class RewardInfo
        {
            /// <summary>
            /// goalCount is signed, unlike most counts in these messages. rewardItemInfo is an
            /// embedded Common.ItemInfo and is null when absent.
            /// </summary>
            [ProtoMember(1)] public int goalCount;
            [ProtoMember(2)] public Common.ItemInfo rewardItemInfo;
        }
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<FBFriendListAns.RewardInfo> rewards = new List<FBFriendListAns.RewardInfo>();
        [ProtoMember(3)] public uint totalCount;
    }
    [ProtoContract] public class FBSendFriendReq
    {
        /// <summary>
        /// Repeated strings kept in written order. Duplicates stay as separate entries.
        /// </summary>
        [ProtoMember(1)] public List<string> fbids = new List<string>();
    }
    [ProtoContract] public class FBSendFriendAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class FBUserLoginReq
    {
        [ProtoMember(1)] public string fbid = "";
    }
    [ProtoContract] public class ChangeGuildMemberAuthLevelReq
    {
        /// <summary>
        /// A string both here and in Common.GuildMemberInfo, so values are matched as text, and C#
        /// string equality is ordinal and case-sensitive.
        /// </summary>
        [ProtoMember(1)] public string authLevel = "";
        [ProtoMember(2)] public uint csn;
    }
    [ProtoContract] public class ChangeGuildMemberAuthLevelAns
    {
        [ProtoContract] public class GuildMemberAuthLevel { }
    }
    /// <summary>
    /// Carries no members, so its serialized body is empty. The same holds for
    /// AttendanceGuildRewardReq and GuildAttendanceRewardListReq.
    /// </summary>
    [ProtoContract] public class AttendanceGuildReq { }
    [ProtoContract] public class AttendanceGuildAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class AttendanceGuildRewardReq { }
    [ProtoContract] public class AttendanceGuildRewardAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class ChangeGuildMarkReq
    {
        [ProtoMember(1)] public uint markBGColor;
        [ProtoMember(2)] public uint markColor;
        [ProtoMember(3)] public uint markType;
    }
    [ProtoContract] public class ChangeGuildMarkAns { }
    [ProtoContract] public class NoticeGuildReq
    {
        [ProtoMember(1)] public string notice = "";
    }
    [ProtoContract] public class NoticeGuildAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    [ProtoContract] public class GuildAttendanceRewardListReq { }
    [ProtoContract] public class GuildAttendanceRewardListAns
    {
        /// <summary>
        /// Each AttendanceReward groups a count with a list of RewardInfo entries. RewardInfo is
        /// declared after it, which C# allows for nested types.
        /// </summary>
        [ProtoContract] public class AttendanceReward
        {
            [ProtoMember(1)] public uint count;
            [ProtoMember(2)] public List<GuildAttendanceRewardListAns.RewardInfo> rewardinfos = new List<GuildAttendanceRewardListAns.RewardInfo>();
        }
        [ProtoContract] public class RewardInfo
        {
            /// <summary>
            /// Lower-case itemtype and stackcount differ in spelling from Common.ItemInfo, but only
            /// numbers 1 and 2 reach the wire, so the names can change freely.
            /// </summary>
            [ProtoMember(1)] public uint itemtype;
            [ProtoMember(2)] public uint stackcount;
        }
        [ProtoMember(1)] public Common.ErrorCode errorCode;
        [ProtoMember(2)] public List<GuildAttendanceRewardListAns.AttendanceReward> rewards = new List<GuildAttendanceRewardListAns.AttendanceReward>();
    }
    [ProtoContract] public class SetGuildTowerJoinFlagReq
    {
        [ProtoMember(1)] public bool onOff;
    }
    [ProtoContract] public class SetGuildTowerJoinFlagAns
    {
        [ProtoMember(1)] public Common.ErrorCode errorCode;
    }
    /// <summary>
    /// Not a contract itself, but used as the category of the chat messages above. Many names share
    /// each number, so ChatType.PRIVATE == ChatType.WHISPER is true, and ToString on such a value
    /// may return any of its names.
    /// </summary>
    public enum ChatType
    {
        ALL = 0, eChatArea_All = 0, CT_CURRENT = 0, NORMAL = 0, CHANNEL = 0, WHISPER = 1,
        CHAT_TYPE_WHISPER = 1, CTYPE_WHISPER = 1, CHAT_WHISPER = 1, PRIVATE = 1, WhisperInfo = 1, PARTY = 2,
        CHAT_TYPE_PARTY = 2, CT_PARTY = 2, CHAT_ROOM = 2, CHAT_TYPE_MAP = 2, GUILD = 3, CHAT_TYPE_GUILD = 3, SYSTEM = 4,
        CHAT_TYPE_SYSTEM_NOTICE = 4, CHAT_SYSTEM_SIMPLE = 4, NOTICE = 5, NOTIC = 5, NOTIFY = 5, NEWS = 6,
        CHAT_TYPE_SYSTEM_NEWS = 6, eChatType_News = 6, ALERTED = 7, ERROR = 8, CHAT_TYPE_SCREEN_CENTER = 9,
        /// <summary>
        /// Values run without gaps from 0 to 12. A new category needs 13 or higher, or it becomes
        /// an alias of an existing one.
        /// </summary>
        OTHER_SERVER = 10, CHAT_TYPE_SYSTEM_GUILD = 11, CHAT_TYPE_SYSTEM_TIME = 12
    }
    [ProtoContract] public class FBFriendInfo { }
}
