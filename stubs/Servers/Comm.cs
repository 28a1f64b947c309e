// Stand-in for the game's community server: log-in, friends, chat, character details and the
// guild, from the accounts kept in Store; any other request gets its answer type with errorCode OK.
using System;
using System.Collections.Generic;
using System.Linq;
using obritia.Comm;
using obritia.Common;
using obritia.MessageId;

namespace Servers
{
    public static class Comm
    {
        static readonly List<Session> Online = new List<Session>();
        static readonly Dictionary<Character, uint> LastConn = new Dictionary<Character, uint>();   // when a character's last connection here ended
        // A guild's price: within a new character's start gold (Data/start.json).
        const uint GuildGold = 10000, GuildGem = 500;
        const int MaxMembers = 30;   // a guild's member limit
        const uint CheckInGold = 1000;   // the check-in reward's gold for each member checked in that day

        public static TcpServer Server(int port)
        {
            var server = new TcpServer("community", port);
            server.Closed = s =>
            {
                Online.Remove(s);
                if (s.Account?.Selected != null) LastConn[s.Account.Selected] = Now();
            };
            server.On<CommLoginReq>((s, req) =>
            {
                s.Account = Store.OwnerOf(req.csn) ?? Store.Login(req.id);
                s.Account.Selected = Store.ByCsn(req.csn) ?? s.Account.Selected;
                s.GameInvite = req.gameInviteOnOff;
                s.Channel = req.channelNo == 0 ? 1 : req.channelNo;
                if (!Online.Contains(s)) Online.Add(s);
                var ans = Answers.Msg<CommLoginAns>(new { serverNo = 1, channelNo = s.Channel });
                Answers.Set(ans.priceContext, new { createGuildGold = GuildGold, createGuildGem = GuildGem });
                SetGuild(s.Account.Guild, s.Account, ans);
                return ans;
            });
            // The client reports its character's level here (it counts levels from experience itself), and whether it takes game invitations.
            server.On<SetOnlineStateReq>((s, req) =>
            {
                if (s.Account?.Selected != null && req.level > 0) s.Account.Selected.Level = req.level;
                s.GameInvite = req.availGameInvite;
                return null;
            });
            server.On<GetFriendsListReq>((s, req) => Answers.Msg<GetFriendsListAns>(new
            {
                // a friend's heart waits 24 hours from this player's last one to it
                friends = s.Account.Friends.Select(Friend).Where(f => f != null)
                    .Select(f => Answers.Set(f, new { restTime = s.Account.HeartSent.TryGetValue(f.csn, out uint sent) ? Math.Max(0L, sent + 86400L - Now()) : 0 }) as FriendInfo).ToList(),
                friendsReq = s.Account.FriendRequests.Select(Friend).Where(f => f != null).ToList(),
                guildsReq = Store.Guilds.Where(g => g.Invited.Contains(s.Account.Selected?.Csn ?? 0)).Select(Info).ToList(),
                friendPoint = s.Account.FriendPoint, maxFriendCount = 50,
            }));
            server.On<FriendRecommendReq>((s, req) => Answers.Msg<FriendRecommendAns>(new
            {
                // the newest players first
                friends = Store.Accounts.Where(a => a != s.Account).Reverse().SelectMany(a => a.Chars).Take(10).Select(c => Friend(c.Csn)).ToList(),
            }));
            server.On<CreateFriendReq>((s, req) =>
            {
                Character c = Store.Accounts.SelectMany(a => a.Chars).FirstOrDefault(x => x.Name == req.charName);
                if (c == null) return Answers.Msg<CreateFriendAns>(new { errorCode = ErrorCode.COMMUNITY_INVITE_TARGET_NOT_FOUND });
                Account other = Store.OwnerOf(c.Csn);
                if (other == s.Account) return Answers.Msg<CreateFriendAns>(new { errorCode = ErrorCode.INVALID_REQUEST });   // not to oneself
                if (s.Account.Selected != null && !other.FriendRequests.Contains(s.Account.Selected.Csn)) other.FriendRequests.Add(s.Account.Selected.Csn);
                return Answers.Msg<CreateFriendAns>();
            });
            server.On<AcceptFriendReq>((s, req) =>
            {
                s.Account.FriendRequests.Remove(req.csn);
                Account other = Store.OwnerOf(req.csn);
                if (req.accept && other != null && s.Account.Selected != null)
                {
                    s.Account.Friends.Add(req.csn);
                    other.Friends.Add(s.Account.Selected.Csn);
                }
                return Answers.Msg<AcceptFriendAns>();
            });
            server.On<DeleteFriendReq>((s, req) =>
            {
                s.Account.Friends.Remove(req.csn);
                Store.OwnerOf(req.csn)?.Friends.Remove(s.Account.Selected?.Csn ?? 0);
                return Answers.Msg<DeleteFriendAns>();
            });
            // A friend point sent: both friends get 10.
            server.On<FriendPointReq>((s, req) =>
            {
                if (!s.Account.Friends.Contains(req.friendCsn)) return Answers.Msg<FriendPointAns>(new { errorCode = ErrorCode.COMMUNITY_INVITE_TARGET_NOT_FOUND });
                Store.OwnerOf(req.friendCsn).FriendPoint += 10;
                s.Account.FriendPoint += 10;
                s.Account.HeartSent[req.friendCsn] = Now();
                return Answers.Msg<FriendPointAns>(new { rest = s.Account.FriendPoint });
            });
            server.On<CharDetailReq>((s, req) =>
            {
                // (a ranking row asks by its RankInfo.csn, a string, as the name)
                Character c = req.csn != 0 ? Store.ByCsn(req.csn) : Store.Accounts.SelectMany(a => a.Chars).FirstOrDefault(x => x.Name == req.charName || x.Csn.ToString() == req.charName);
                if (c == null) return Answers.Msg<CharDetailAns>(new { errorCode = ErrorCode.COMMUNITY_INVITE_TARGET_NOT_FOUND });
                // its record in the ladder asked (the one-on-one's, else the personal ladder's) as its lobby's (Game.LadderRecord), its guild, its sets
                uint kind = (uint)(req.isOneVsOne ? RankType.RT_1ON1 : RankType.RT_DEATH), grade = Game.LadderGrade(c, kind);
                var kd = c.Ladder.GetValueOrDefault(kind);
                Guild g = c.Owner.Guild;
                return Answers.Msg<CharDetailAns>(new
                {
                    charInfo = Answers.Msg<CharBriefInfo>(new { csn = c.Csn, name = c.Name, classType = c.ClassType, level = c.Level, slotNo = c.SlotNo, euipqedItems = c.Items.Where(i => c.Equipped.Contains(i.iid)).ToList(),
                        gsn = g?.Gsn, guildName = g?.Name, markType = g?.MarkType, markColor = g?.MarkColor, markBGColor = g?.MarkBGColor }),
                    skills = c.Skills, setItemInfos = Game.Sets(c), seasonKill = kd.Kills, seasonDeath = kd.Deaths, accumKill = kd.Kills, accumDeath = kd.Deaths,
                    seasonLadderGrade = grade, maxLadderGrade = grade, accumWin = kd.Wins, accumLose = kd.Losses,
                });
            });
            server.On<ChatReq>((s, req) =>
            {
                Character me = s.Account.Selected;
                var noti = Answers.Msg<ChatNoti>(new { req.category, req.message, charName = me?.Name ?? "", csn = me?.Csn ?? 0 });
                // a line goes to the others on the sender's channel; a room's alert (ALERTED) to the others in the sender's game room
                uint room = req.category == ChatType.ALERTED ? Game.RoomOf(s.Account) : 0;
                foreach (Session o in Online.Where(o => o != s && (req.category == ChatType.ALERTED ? room != 0 && Game.RoomOf(o.Account) == room : o.Channel == s.Channel)).ToList())
                    o.Send(MessageId.COMM_CHAT_NOTI, noti);
                return Answers.Msg<ChatAns>();
            });
            server.On<ChatReq2>((s, req) =>
            {
                Character me = s.Account.Selected;
                var noti = Answers.Msg<ChatNoti>(new { req.category, req.message, charName = me?.Name ?? "", csn = me?.Csn ?? 0 });
                // The sender shows its own line itself; a whisper goes to its target, a guild line to the other members.
                foreach (Session o in Online.Where(o => o != s && (req.category == ChatType.GUILD ? o.Account?.Guild != null && o.Account.Guild == s.Account.Guild
                    : o.Account?.Selected?.Csn == req.targetCsn)).ToList()) o.Send(MessageId.COMM_CHAT_NOTI, noti);
                s.Send(MessageId.COMM_CHAT_ANS, Answers.Msg<ChatAns>());
                return null;
            });
            // An invitation goes on to the invited character; its answer (accept or not) back to the sender.
            server.On<InviteCharReq>((s, req) =>
            {
                // A random invitation (no target) goes to any other character online; a named one to each
                // connection of that character, as a whisper does.
                var targets = Online.Where(o => !o.Closed && o != s && o.Account?.Selected != null
                    && (req.targetCsn == 0 || o.Account.Selected.Csn == req.targetCsn)).Take(req.targetCsn == 0 ? 1 : int.MaxValue).ToList();
                if (targets.Count == 0) return Answers.Msg<InviteCharAns>(new { errorCode = ErrorCode.USER_IS_NOT_ONLINE });
                foreach (Session o in targets) o.Send(MessageId.COMM_INVITE_CHAR_REQ, req);
                // the guest, whom the sender's waiting dialog names and whose answer it counts
                return Answers.Msg<InviteCharAns>(new { guestInfo = Friend(targets[0].Account.Selected.Csn) });
            });
            server.On<InviteCharNoti>((s, noti) =>
            {
                foreach (Session o in Online.Where(o => !o.Closed && o.Account?.Selected?.Csn == noti.senderCsn).ToList()) o.Send(MessageId.COMM_INVITE_CHAR_NOTI, noti);
                return null;
            });
            server.On<obritia.Game.RankRangeReq>((s, req) =>
            {
                // The tower's contribution ranks the guild's members: its donations (RT_Tower_Progress) by what they gave it, its attacks
                // (RT_Tower_Attack) by their tower floors' points; the others, every character by the points it played in the ranking's kind (RankType).
                bool given = req.rankType == (uint)RankType.RT_Tower_Progress, members = given || req.rankType == (uint)RankType.RT_Tower_Attack;
                Func<Character, uint> points = c => given ? c.Given : c.RankPoints.GetValueOrDefault(req.rankType);
                var ranked = (members ? s.Account.Guild?.Members.Select(m => m.Selected).Where(c => c != null) ?? Enumerable.Empty<Character>() : Store.Accounts.SelectMany(a => a.Chars))
                    .OrderByDescending(points).ThenBy(c => c.Csn).ToList();
                var infos = ranked.Select((c, i) => Answers.Msg<obritia.Game.RankInfo>(new
                {
                    rank = i + 1, csn = c.Csn.ToString(), name = c.Name, classType = c.ClassType, point = points(c), guildName = c.Owner.Guild?.Name ?? "",
                    markType = c.Owner.Guild?.MarkType, markColor = c.Owner.Guild?.MarkColor, markBGColor = c.Owner.Guild?.MarkBGColor,   // its guild's emblem
                })).ToList();
                // The raid's guild ranking (RT_BOSS_RAID_AGG) ranks the guilds by their members' raid points, the guild ladder's
                // (RT_GUILD_DEATH) by their members' guild ladder points, the tower's (RT_Tower_Guild) by their members' tower attack points; the player's own guild its rank.
                bool guilds = req.rankType == (uint)RankType.RT_BOSS_RAID_AGG || req.rankType == (uint)RankType.RT_GUILD_DEATH || req.rankType == (uint)RankType.RT_Tower_Guild;
                uint kind = req.rankType == (uint)RankType.RT_GUILD_DEATH ? req.rankType : req.rankType == (uint)RankType.RT_Tower_Guild ? (uint)RankType.RT_Tower_Attack : (uint)RankType.RT_BOSS_RAID_POINT;
                if (guilds) infos = RankedGuilds(kind).Select((g, i) => Answers.Msg<obritia.Game.RankInfo>(new
                {
                    rank = i + 1, guildName = g.Name, point = Summed(g, kind), markType = g.MarkType, markColor = g.MarkColor, markBGColor = g.MarkBGColor,
                })).ToList();
                var mine = infos.FirstOrDefault(r => guilds ? r.guildName == s.Account?.Guild?.Name : r.csn == s.Account?.Selected?.Csn.ToString());
                return Answers.Msg<obritia.Game.RankRangeAns>(new
                {
                    infos = infos.Skip((int)Math.Max(1, req.startRank) - 1).Take((int)Math.Max(1, req.endRank - Math.Max(1, req.startRank) + 1)).ToList(),
                    myRank = mine, req.reqMyRank, totalCount = infos.Count,
                });
            });
            server.On<ChangeChatChannelReq>((s, req) =>
            {
                s.Channel = req.channelNo;
                return Answers.Msg<ChangeChatChannelAns>(new { req.channelNo, serverNo = 1 });
            });
            server.On<CommChangeCharReq>((s, req) =>
            {
                s.Account.Selected = s.Account.Chars.FirstOrDefault(c => c.Csn == req.csn) ?? s.Account.Selected;
                var ans = Answers.Msg<CommChangeCharAns>(new { req.channelNo });
                SetGuild(s.Account.Guild, s.Account, ans);
                return ans;
            });
            server.On<GetGuildMemberListReq>((s, req) =>
            {
                Guild g = Store.Guilds.FirstOrDefault(x => x.Gsn == req.gsn) ?? s.Account.Guild;
                var ans = Answers.Msg<GetGuildMemberListAns>(new
                {
                    maxMemberCount = MaxMembers,
                    members = g == null ? new List<FriendInfo>() : g.Members.Where(m => m.Selected != null).Select(m => Friend(m.Selected.Csn)).ToList(),
                    // the guild's places in the guild ladder's and the raid's guild rankings, as RankRangeReq ranks them
                    dmGuildRank = (uint)(RankedGuilds((uint)RankType.RT_GUILD_DEATH).IndexOf(g) + 1), brGuildRank = (uint)(RankedGuilds((uint)RankType.RT_BOSS_RAID_POINT).IndexOf(g) + 1),
                });
                SetGuild(g, null, ans);
                return ans;
            });
            server.On<NoticeGuildReq>((s, req) =>
            {
                if (s.Account.Guild != null) s.Account.Guild.Notice = req.notice;
                return Answers.Msg<NoticeGuildAns>();
            });
            server.On<SetGuildTowerJoinFlagReq>((s, req) =>
            {
                if (s.Account.Guild != null) s.Account.Guild.TowerJoin = req.onOff ? 1u : 0;
                return Answers.Msg<SetGuildTowerJoinFlagAns>();
            });
            server.On<ChangeGuildMarkReq>((s, req) =>
            {
                if (s.Account.Guild != null) Answers.Set(s.Account.Guild, new { MarkType = req.markType, MarkColor = req.markColor, MarkBGColor = req.markBGColor });
                return Answers.Msg<ChangeGuildMarkAns>();
            });
            // Attendance: a member's day is kept; the guild's reward tier is how many members came that day,
            // and claiming it leaves the reward in the mail.
            server.On<AttendanceGuildReq>((s, req) =>
            {
                if (s.Account.Guild == null) return Answers.Msg<AttendanceGuildAns>(new { errorCode = ErrorCode.NO_GUILD });
                s.Account.GuildAttendTime = Now();
                return Answers.Msg<AttendanceGuildAns>();
            });
            server.On<AttendanceGuildRewardReq>((s, req) =>
            {
                uint tier = s.Account.Guild == null ? 0 : Attended(s.Account.Guild);
                if (tier == 0) return Answers.Msg<AttendanceGuildRewardAns>(new { errorCode = ErrorCode.NO_GUILD });
                s.Account.GuildRewardTime = Now();
                Game.Post(s.Account, new Mail { MailNo = Store.NextId(), ItemType = Store.Gold, Count = CheckInGold * tier, Type = MailInfo.MailType.MT_GUILD_CHECK });
                return Answers.Msg<AttendanceGuildRewardAns>();
            });
            // The reward tiers as the claim above pays them: by the members checked in, up to the guild's size.
            server.On<GuildAttendanceRewardListReq>((s, req) => Answers.Msg<GuildAttendanceRewardListAns>(new
            {
                rewards = Enumerable.Range(1, MaxMembers).Select(n => new { count = (uint)n, rewardinfos = new[] { new { itemtype = Store.Gold, stackcount = CheckInGold * (uint)n } } }).ToList(),
            }));
            // An invitation waits in the invited character's list (GetFriendsListAns.guildsReq) until accepted or refused.
            server.On<InviteGuildMemberReq>((s, req) =>
            {
                Character c = Store.Accounts.SelectMany(a => a.Chars).FirstOrDefault(x => x.Name == req.charName);
                if (c == null || s.Account.Guild == null) return Answers.Msg<InviteGuildMemberAns>(new { errorCode = c == null ? ErrorCode.COMMUNITY_INVITE_TARGET_NOT_FOUND : ErrorCode.NO_GUILD });
                if (!s.Account.Guild.Invited.Contains(c.Csn)) s.Account.Guild.Invited.Add(c.Csn);
                return Answers.Msg<InviteGuildMemberAns>();
            });
            server.On<AcceptInviteGuildReq>((s, req) =>
            {
                Account a = s.Account;
                Guild g = Store.Guilds.FirstOrDefault(x => x.Gsn == req.gsn && x.Invited.Contains(a.Selected?.Csn ?? 0));
                if (g == null) return Answers.Msg<AcceptInviteGuildAns>(new { errorCode = ErrorCode.NO_GUILD });
                g.Invited.Remove(a.Selected.Csn);
                var ans = Answers.Msg<AcceptInviteGuildAns>();
                if (!req.accept) return ans;
                a.Guild?.Members.Remove(a);
                a.Guild = g;
                g.Members.Add(a);
                SetGuild(g, a, ans);
                return ans;
            });
            // The master hands the guild on (the new master first among the members) or makes a vice master.
            server.On<ChangeGuildMemberAuthLevelReq>((s, req) =>
            {
                Account m = Store.OwnerOf(req.csn);
                Guild g = s.Account.Guild;
                if (g == null || m == null || !g.Members.Contains(m) || g.Members[0] != s.Account) return Answers.Msg<AcceptInviteGuildAns>(new { errorCode = ErrorCode.NO_GUILD });
                g.Vices.Remove(m);
                if (req.authLevel == "V") g.Vices.Add(m);
                else if (req.authLevel == "M")
                {
                    g.Members.Remove(m);
                    g.Members.Insert(0, m);
                }
                return Answers.Msg<AcceptInviteGuildAns>();   // the client reads its answer so
            });
            // A member leaves (their own csn) or is sent away.
            server.On<DeleteGuildMemberReq>((s, req) =>
            {
                Account m = Store.OwnerOf(req.csn);
                Guild g = s.Account.Guild;
                if (g == null || m == null || !g.Members.Contains(m)) return Answers.Msg<DeleteGuildMemberAns>(new { errorCode = ErrorCode.NO_GUILD });
                g.Members.Remove(m);
                g.Vices.Remove(m);
                m.Guild = null;
                if (g.Members.Count == 0) Store.Guilds.Remove(g);
                // one sent away is told by a mail (MT_BANGUILD, naming the guild)
                if (m != s.Account) Game.Post(m, new Mail { MailNo = Store.NextId(), Type = MailInfo.MailType.MT_BANGUILD, Target = g.Name });
                return Answers.Msg<DeleteGuildMemberAns>();
            });
            return server;
        }

        /// <summary>The guild answer of the game server's CREATE_GUILD_REQ (CommClient hands it on to Network).</summary>
        public static CreateGuildAns CreateGuild(Account a, CreateGuildReq req)
        {
            if (Store.Guilds.Any(x => x.Name == req.guildName))
                return Answers.Msg<CreateGuildAns>(new { errorCode = ErrorCode.E_ALREADY_EXIST_GUILD_NAME });
            if (req.dupCheckOnly) return Answers.Msg<CreateGuildAns>();
            uint currency = req.useGem ? Store.Gem : Store.Gold;
            if (!Store.Pay(a, currency, req.useGem ? GuildGem : GuildGold))
                return Answers.Msg<CreateGuildAns>(new { errorCode = req.useGem ? ErrorCode.COMMON_NOT_ENOUGH_GEM : ErrorCode.COMMON_NOT_ENOUGH_GOLD });
            var g = new Guild { Gsn = Store.NextId(), Name = req.guildName };
            g.Towers[0].defender = a.Selected.Name;   // the master guards the tower's floor, a tower stage
            g.Towers[0].stageIndex = Data.Rows("StageTable").FirstOrDefault(r => r.Type == (uint)obritia.Game.RoomType.GUILD_TOWER)?.U("stageIndex") ?? 0;
            g.Members.Add(a);
            Store.Guilds.Add(g);
            a.Guild?.Members.Remove(a);
            a.Guild = g;
            var ans = Answers.Msg<CreateGuildAns>(new { rest = Store.Rest(a, currency), req.useGem });
            SetGuild(g, a, ans);
            return ans;
        }

        /// <summary>The answer's guildInfo and guildMemberInfo (the client reads a member info as membership; none without a guild).</summary>
        static void SetGuild(Guild g, Account a, object ans)
        {
            Answers.Set(ans, new { guildInfo = Info(g), guildMemberInfo = Member(g, a) });
        }

        static GuildInfo Info(Guild g)
        {
            return g == null ? null : Answers.Msg<GuildInfo>(new
            {
                attendanceReward = Attended(g), gsn = g.Gsn, guildName = g.Name, guildLangId = (uint)Lang.e_En, notice = g.Notice, markType = g.MarkType, markColor = g.MarkColor, markBGColor = g.MarkBGColor,
                towerJoin = g.TowerJoin,
            });
        }

        /// <summary>authLevel: "M" the master (who made the guild, or was handed it), "V" a vice master, "N" a member.</summary>
        static GuildMemberInfo Member(Guild g, Account a)
        {
            return g == null || a == null || !g.Members.Contains(a) ? null
                : Answers.Msg<GuildMemberInfo>(new
                {
                    gsn = g.Gsn, csn = a.Selected?.Csn ?? 0, authLevel = g.Members[0] == a ? "M" : g.Vices.Contains(a) ? "V" : "N", attendanceTime = a.GuildAttendTime, rewardRecvTime = a.GuildRewardTime,
                });
        }

        /// <summary>The guilds in their guild ranking's order: by their members' summed points of the kind (RankType), then by gsn.</summary>
        static List<Guild> RankedGuilds(uint kind) { return Store.Guilds.OrderByDescending(g => Summed(g, kind)).ThenBy(g => g.Gsn).ToList(); }

        /// <summary>The guild's members' points of the kind, summed.</summary>
        static uint Summed(Guild g, uint kind) { return (uint)g.Members.SelectMany(m => m.Chars).Sum(c => c.RankPoints.GetValueOrDefault(kind)); }

        static uint Now() { return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        /// <summary>How many of the guild's members came today.</summary>
        static uint Attended(Guild g)
        {
            return (uint)g.Members.Count(m => m.GuildAttendTime / 86400 == Now() / 86400);
        }

        static FriendInfo Friend(uint csn)
        {
            Character c = Store.ByCsn(csn);
            if (c == null) return null;
            bool online = Online.Any(o => o.Account?.Selected == c);
            // a friend takes invitations as their own client last said
            bool availGameInvite = Online.Any(o => o.Account?.Selected == c && o.GameInvite);
            Account owner = Store.OwnerOf(csn);
            return Answers.Msg<FriendInfo>(new
            {
                csn = c.Csn, charName = c.Name, classType = c.ClassType, level = c.Level, online, availGameInvite, usn = owner.Usn, gameServerNo = 1, guildMemberInfo = Member(owner.Guild, owner),
                lastConnTime = LastConn.TryGetValue(c, out uint last) ? last : 0,
            });
        }
    }
}
