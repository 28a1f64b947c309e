// obritia.Login: the login server's messages, as protobuf-net contracts. Field numbers are ours; keep them stable.
using System.Collections.Generic;
using ProtoBuf;

namespace obritia.Login
{
    /// <summary>
    /// Field numbers follow the alphabetical order of the field names, here and in the other login
    /// contracts; a new field still takes the next unused number, since changing an existing number
    /// changes what is on the wire. The string fields start as "", so a fresh object holds empty
    /// strings rather than null.
    /// </summary>
    [ProtoContract] public class LoginReq
    {
        [ProtoMember(1)] public string apkHash = "";
        [ProtoMember(2)] public string appVersion = "";
        [ProtoMember(3)] public uint comVersion;
        [ProtoMember(4)] public string deviceName = "";
        [ProtoMember(5)] public string did = "";
        [ProtoMember(6)] public string id = "";
        /// <summary>
        /// langId and platform are Common enums; one never set is 0 of that enum.
        /// </summary>
        [ProtoMember(7)] public Common.Lang langId;
        [ProtoMember(8)] public uint mcc;
        [ProtoMember(9)] public Common.Platform platform;
        [ProtoMember(10)] public string pw = "";
        [ProtoMember(11)] public string udid = "";
        [ProtoMember(12)] public string uid = "";
    }
    /// <summary>
    /// LogoutReq and LogoutAns declare no members, so each serializes to zero bytes.
    /// </summary>
    [ProtoContract] public class LogoutReq { }
    [ProtoContract] public class LogoutAns { }
    [ProtoContract] public class ServerListReq
    {
        [ProtoMember(1)] public ulong key;
        [ProtoMember(2)] public Common.GameServerType serverType;
        [ProtoMember(3)] public bool test;
        [ProtoMember(4)] public uint usn;
    }
    [ProtoContract] public class ServerListAns
    {
        /// <summary>
        /// The list is created up front, so an answer with no servers yields an empty list rather
        /// than null.
        /// </summary>
        [ProtoMember(1)] public List<Common.ServerItem> servers = new List<Common.ServerItem>();
    }
    [ProtoContract] public class LoginByKeyReq
    {
        [ProtoMember(1)] public string apkHash = "";
        [ProtoMember(2)] public string appVersion = "";
        [ProtoMember(3)] public uint comVersion;
        [ProtoMember(4)] public string cpqToken = "";
        [ProtoMember(5)] public string id = "";
        [ProtoMember(6)] public ulong key;
        [ProtoMember(7)] public Common.Lang langId;
        [ProtoMember(8)] public Common.Platform platform;
        [ProtoMember(9)] public string securityKey = "";
        [ProtoMember(10)] public string udid = "";
    }
    [ProtoContract] public class LoginAns
    {
        [ProtoContract] public class BlockInfo { }
        /// <summary>
        /// The nested contracts are used by the list fields below as LoginAns.AvatarEffect and
        /// LoginAns.SelectServer; their own field numbers start again at 1.
        /// </summary>
        [ProtoContract] public class AvatarEffect
        {
            [ProtoMember(1)] public float addArmorPer100;
            [ProtoMember(2)] public float addDPSPer100;
            [ProtoMember(3)] public float addHPPer100;
            [ProtoMember(4)] public uint count;
        }
        [ProtoContract] public class SelectServer
        {
            [ProtoMember(1)] public string domain = "";
            [ProtoMember(2)] public string region = "";
        }
        [ProtoMember(1)] public string accessToken = "";
        [ProtoMember(2)] public uint availLevel;
        [ProtoMember(3)] public uint availSlotNo;
        [ProtoMember(4)] public uint availStage;
        [ProtoMember(5)] public List<LoginAns.AvatarEffect> avatarEffectList = new List<LoginAns.AvatarEffect>();
        [ProtoMember(6)] public Common.ErrorCode errorCode;
        [ProtoMember(7)] public bool hideInviteTab;
        [ProtoMember(8)] public string id = "";
        [ProtoMember(9)] public ulong key;
        [ProtoMember(10)] public bool newUser;
        [ProtoMember(11)] public List<LoginAns.SelectServer> selectServerList = new List<LoginAns.SelectServer>();
        [ProtoMember(12)] public string serverId = "";
        /// <summary>
        /// serverList has no initializer, unlike the lists, so it is null whenever field 13 is
        /// absent; check it before reading its servers.
        /// </summary>
        [ProtoMember(13)] public ServerListAns serverList;
        [ProtoMember(14)] public uint serverNo;
        [ProtoMember(15)] public List<Common.Lang> supportLangs = new List<Common.Lang>();
        [ProtoMember(16)] public string userName = "";
        [ProtoMember(17)] public uint usn;
    }
    [ProtoContract] public class BanNoti
    {
        public enum Reason { }
    }
}
