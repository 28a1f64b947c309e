using System.Linq;
using obritia.Comm;
using obritia.Game;
using obritia.MessageId;
using PridaRix;
using UnityEngine;
using Xunit;
using static SocialPlay;

// The modes' player: a character of its own, brought into the village as the social tests' player is.
public sealed class ModesPlay : System.IDisposable
{
    readonly SocialPlay _play = new SocialPlay("Moder");
    /// <summary>The other player's character, ModerPal.</summary>
    public uint PalCsn { get { return _play.BuddyCsn; } }
    public void Dispose() { _play.Dispose(); }
}

// The dungeons and the versus modes, each opened from the village through the handler a player's tap
// calls, against the servers stand-in.
[Collection("Engine")]
public class ModesTests : IClassFixture<ModesPlay>
{
    readonly ModesPlay _play;

    public ModesTests(ModesPlay play) { _play = play; }

    // Daily dungeon: the village's dungeon dialog opens it with the server's DailyDungeonInfoAns and the
    // ranking's first page (RankRangeAns, this player's own rank below it); its reward button lists the
    // server's rank reward tiers (RankRewardListAns) in a dialog that closes; its floor starts (EnterRoom, then
    // StartGame once loaded); the resurrect dialog a death shows buys a resurrection for gems (ResurrectAns),
    // and the pause menu's exit gives the floor up, back to the daily dungeon's menu.
    [Fact]
    public void DailyDungeonFloorStartsPausesAndIsGivenUp()
    {
        Command("send Game_Village(Clone) onDailyShortcut");
        Command("send Game_Village(Clone) onDungeonDaily");
        Until(() => Shown("Menu_Daily(Clone)/_currAccumScore: 0/1000") && Shown("Menu_Daily(Clone)/_currFloorLevel: Lv. 1")
            && Shown("Menu_Daily(Clone)/_currFloorName: Daily dungeon"), "the daily dungeon's info, its name (dungeon_name_1)");
        Until(() => Shown("Menu_Daily(Clone)/_contentText: " + Left(true)) && Shown("Menu_Daily(Clone)/_currRestTime: " + Left(false)), "its season's and its day's time left");
        Until(() => Shown("Menu_Daily(Clone)/_rankItems[5].NameValue: Moder") && Shown("Menu_Daily(Clone)/_rankItems[0].RankValue: 1"), "the ranking's first page");
        Command("send Menu_Daily(Clone) onRewardButton");
        Until(() => Shown("_rrdRows[1].RankText: 2nd~10") && Shown("_rrdRows[2].ValuableText: 1000"), "the server's rank reward tiers");
        DialogBackgroundHelper rewards = GameObject.Find("Menu_Daily(Clone)").GetComponent<DailyDungeonController>()._rankRewardDialogContent;
        Assert.True(Engine.Tap(rewards.DB._buttons[0].Button.gameObject));
        Until(() => rewards.DB == null, "the rank reward list closed");
        Assert.False(Shown("_rrd"));   // nor its titles and rows
        Command("send Menu_Daily(Clone) onStartNext");
        FloorStarted(() => JDConfig.Instance.IsDailyDungeon());
        uint gems = JDGameData.Gem;
        Assert.True(GameDailyDungeonResurrectDialogController.ShowResurrect());
        Command("send Game_Dialog_DailyDungeon_Resurrect(Clone) onResurrectButton");
        Until(() => JDGameData.Gem == gems - 10 && !JDConfig.Instance.MenuPhase, "the resurrection paid");
        PauseAnd("Game_Dialog_DailyDungeon_Resurrect(Clone) onExit");
        Until(() => Shown("Menu_Daily(Clone)/_currFloorLevel: Lv. 1"), "back in the daily dungeon's menu");
        BackToVillage();
    }

    // The daily dungeon's day, on the stand-in's own game and community servers in this process (a day can't pass in a playthrough): a
    // character's next floor, retries and today's points hold within the day, and on another day (its points of yesterday) start again;
    // its points in the week's ranking stay. So do its guild tower's free entries and free repairs; past them an entry costs gems, refused when short.
    [Fact]
    public void DailyDungeonStartsAgainOnANewDay()
    {
        string data = CoreTests.ServersData();
        Servers.Store.Load(data);
        Servers.Data.Load(data);
        int port = Playthrough.FreePort();
        Servers.Game.Server(port).Start();
        int comm = Playthrough.FreePort();
        Servers.Comm.Server(comm).Start();
        using (var player = new OtherPlayer("DailyDay", 1, port))
        using (var ranking = new OtherPlayer(player.Csn, comm))
        {
            Servers.Account account = Servers.Store.Accounts.Single(a => a.Id == "DailyDay");
            Servers.Character c = account.Selected;
            account.Guild = new Servers.Guild();
            c.RankPoints[(uint)obritia.Common.RankType.DAILY_DUNGEON] = 500;   // the week's, yesterday's 300 among them
            account.Guild.Towers[0].status = 2;   // a fallen floor's free repair, today's
            player.Send(MessageId.REPAIR_GUILD_TOWER_REQ, new RepairGuildTowerReq { floor = 1 });
            player.Read<RepairGuildTowerAns>();
            foreach (int day in new[] { 0, -1 })
            {
                c.DailyDungeonDay = System.DateTime.UtcNow.Date.AddDays(day);
                c.DailyFloor = 3;
                c.DailyReruns = 2;
                c.DailyPoint = 300;
                c.TowerEntries = 5;
                player.Send(MessageId.DAILY_DUNGEON_INFO_REQ, new DailyDungeonInfoReq());
                DailyDungeonInfoAns ans = player.Read<DailyDungeonInfoAns>();
                Assert.Equal(day == 0 ? (3u, 2u, 300u) : (1u, 0u, 0u), (ans.nextFloor, ans.rerunCount, ans.todayPoint));
                ranking.Send(MessageId.GAME_RANK_RANGE_REQ, new RankRangeReq { rankType = (uint)obritia.Common.RankType.DAILY_DUNGEON, reqMyRank = true });
                Assert.Equal(500u, ranking.Read<RankRangeAns>().myRank.point);
                player.Send(MessageId.GUILD_TOWER_INFO_REQ, new GuildTowerInfoReq());
                GuildTowerInfoAns tower = player.Read<GuildTowerInfoAns>();
                Assert.Equal(day == 0 ? (0u, 10u, 1u) : (5u, 0u, 0u), (tower.towerRestPlayCount, tower.towerPlayGemCost, tower.towerRecoverCount));
            }
            c.TowerEntries = 5;
            account.Wallet.Single(i => i.itemType == Servers.Store.Gem).stackCount = 15;
            foreach (var error in new[] { obritia.Common.ErrorCode.OK, obritia.Common.ErrorCode.COMMON_NOT_ENOUGH_GEM })
            {
                player.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.RTYPE_TOWER_BATTLE });
                Assert.Equal(error, player.Read<EnterRoomAns>().errorCode);
                Assert.Equal(5u, Servers.Store.Rest(account, Servers.Store.Gem));
            }
        }
    }

    // Labyrinth: its info from LabyrinthInfoAns, a reap and the battle log answered, then a floor entered,
    // paused and given up, back to the labyrinth's menu.
    [Fact]
    public void LabyrinthReapsLogsAndAFloorIsGivenUp()
    {
        Command("send Game_Village(Clone) onDailyShortcut");
        Command("send Game_Village(Clone) onDungeonLabyrinth");
        Until(() => Shown("Menu_Labyrinth(Clone)/_currFloorRewardGold: 1000") && Shown("Menu_Labyrinth(Clone)/_fairyDustStockInfo: 0/1000"), "the labyrinth's info");
        Until(() => Shown("Menu_Labyrinth(Clone)/_contentText: " + Left(true)), "its season's time left");
        Command("send Menu_Labyrinth(Clone) onReapButton");
        Until(() => Shown("Menu_Labyrinth(Clone)/_materialCount: 0"), "the reap");
        // The log button waits for the reap's answer, as a player's second tap would.
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[0].Button/spriteText: OK") || !Engine.Command("send Menu_Labyrinth(Clone) onLogButton"), "no battles in the log");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        Command("send Menu_Labyrinth(Clone) onEnterButton");
        FloorStarted(() => JDConfig.Instance.IsLabyrinth());
        PauseAnd("Game_Dialog_Labyrinth_Resurrect(Clone) onExit");
        Until(() => Shown("Menu_Labyrinth(Clone)/_currFloorRewardGold: 1000"), "back in the labyrinth's menu");
        BackToVillage();
    }

    /// <summary>The village's versus shortcut to a ladder's lobby (its versus dialog's button, onVersus&lt;ladder&gt;), whose start
    /// makes a room with this player in it, shown as the room's texts say.</summary>
    internal static void LadderRoom(string ladder, params string[] room)
    {
        VillageShortcut("onVersusShortcut", () => Shown("Menu_DeathMatch(Clone)") || !Engine.Command("send Game_Village(Clone) onVersus" + ladder), "the versus dialog's ladder");
        Until(() => Shown("Menu_DeathMatch(Clone)/_startButton"), "the ladder's lobby");
        Command("send Menu_DeathMatch(Clone) onStartButton");
        Until(() => Shown("Dialog_Background_Square(Clone)/_buttons[1].Button/_buttons[1].ValueText: 1") && !UIManager.instance.blockInput, "the match dialog");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => room.All(t => Shown(t)), "the ladder's room");
    }

    /// <summary>The death-match room's back, again until it is left, until the lobby shows the text asked.</summary>
    static void BackToLobby(string shown, string what)
    {
        Until(() =>
        {
            if (Shown(shown)) return true;
            if (Shown("Menu_DeathMatchRoom(Clone)/_readyButton") && !Application.isLoadingLevel) UIStackManager.Instance.TriggerBack();
            Engine.RunFrames(30);
            return false;
        }, what);
    }

    /// <summary>The time left to a reset, as a countdown shows it: the week's (a season's, Monday at midnight UTC) "{days}d {hours}h",
    /// or the day's (midnight UTC) "{hours}:".</summary>
    static string Left(bool week)
    {
        System.DateTime now = System.DateTime.UtcNow;
        System.TimeSpan t = now.Date.AddDays(week ? 7 - ((int)now.DayOfWeek + 6) % 7 : 1) - now;
        return week ? t.Days + "d " + t.Hours + "h" : t.Hours.ToString("00") + ":";
    }

    /// <summary>The raid lobby's boss list, its normal boss's row with its level (no awaken texts, its awaken chance none), makes a
    /// public room from its create dialog (past its low reward warning), with this player in it.</summary>
    static void PublicRaidRoom()
    {
        RaidLobby();
        Command("send Menu_BossRaid(Clone) onBossList");
        Until(() => Shown("Menu_BossRaidList(Clone)/_createCostValue: 5") && Shown("Menu_BossRaidList(Clone)/_titleText: Boss Raid")
            && Shown("_bossListPrefab(Clone)/_targetLevel: Lv. 20") && !UIManager.instance.blockInput, "the boss list");
        Assert.False(Shown("_bossListPrefab(Clone)/_targetAwaken"));
        Command("send Menu_BossRaidList(Clone) onCreateButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_TitleText: Create room") && Shown("_createDialogContent/PublicButton/spriteText: Public room"), "the create dialog");
        Command("send Menu_BossRaidList(Clone) onCreateRoomPublicButton");
        LowRewardWarningPassed();
    }

    /// <summary>The low reward warning (this player's level past the boss's) answered yes: this player in the raid room.</summary>
    static void LowRewardWarningPassed()
    {
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the low reward warning");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => Shown("Menu_BossRaidRoom(Clone)/_charPanels[0].NameValue: Moder") && !UIManager.instance.blockInput, "the raid room");
    }

    /// <summary>The village's shortcut to the boss raid lobby.</summary>
    static void RaidLobby()
    {
        VillageShortcut("onBossraidShortcut", () => Shown("Menu_BossRaid(Clone)/_buttonBossListTitle"), "the boss raid lobby");
    }

    /// <summary>A village shortcut, until what it opens is reached. A tap while the village's own request runs is dropped
    /// (RalraTialageController._inTransaction): a player taps again.</summary>
    static void VillageShortcut(string shortcut, System.Func<bool> opened, string what)
    {
        var tapped = System.Diagnostics.Stopwatch.StartNew();
        Command("send Game_Village(Clone) " + shortcut);
        Until(() =>
        {
            if (opened()) return true;
            if (tapped.Elapsed.TotalSeconds > 5 && Application.loadedLevelName == UIConst.Scene.VILLAGE && !Application.isLoadingLevel)
            {
                Engine.Command("send Game_Village(Clone) " + shortcut);
                tapped.Restart();
            }
            return false;
        }, what);
    }

    // Boss raid: the village's shortcut opens the raid lobby with the server's bosses, whose list makes a
    // public room (EnterRoom BOSSRAID) with this player in it; the room's invite button lists a friend, and
    // the invitation to this room reaches them.
    [Fact]
    public void BossRaidListMakesARoomAndInvitesAFriend()
    {
        PublicRaidRoom();
        Until(() => Shown("Menu_BossRaidRoom(Clone)/_roomTitle") && Shown("Lv. 20"), "the raid room's title and level");

        using (var pal = new OtherPlayer(_play.PalCsn))
        {
            pal.Send(MessageId.COMM_CREATE_FRIEND_REQ, new CreateFriendReq { charName = "Moder" });
            pal.Read<CreateFriendAns>();
            using (var me = new OtherPlayer(JDGameData.GetSelCharNo()))   // the request accepted as the community dialog does
            {
                me.Send(MessageId.COMM_ACCEPT_FRIEND_REQ, new AcceptFriendReq { csn = _play.PalCsn, accept = true });
                me.Read<AcceptFriendAns>();
            }
            Engine.RunSeconds(5f);   // the friend list is asked for at most each 5 seconds
            Command("send Menu_BossRaidRoom(Clone) onInviteButton");
            Until(() => Shown("_inviteItemPrefab(Clone)/_charName: ModerPal") && !UIManager.instance.blockInput, "the friend to invite");
            Command("send Dialog_Invite(Clone)/_inviteList/_inviteItemPrefab(Clone) onInviteClick");
            TapDialog("Invite", 1);
            InviteCharReq invite = pal.Read<InviteCharReq>();
            Assert.Equal(Network.Instance._roomContext.roomNo_, invite.roomNo);
            Assert.Equal((uint)obritia.Game.RoomType.BossRaidType, invite.gameType);
            Assert.Equal("Moder", invite.senderName);
            // the friend's answer closes the invite dialog, which is kept on the stack for the next invitation
            pal.Send(MessageId.COMM_INVITE_CHAR_NOTI, new InviteCharNoti { senderCsn = JDGameData.GetSelCharNo(), targetCsn = _play.PalCsn, accept = true });
            Until(() => !Shown("Dialog_Invite(Clone)") && UIStackManager.Instance.ObjectByTag("UISTACK_INVITE") != null, "the invite dialog closed and kept");
        }
        // Another player joins the public room by its number (as from the room list) and readies; this host skips the
        // intro and starts the raid.
        using (var guest = new OtherPlayer("RaidGuest", 1))
        {
            guest.Send(MessageId.ENTER_ROOM_REQ, new obritia.Game.EnterRoomReq { type = obritia.Game.RoomType.BOSSRAID, roomNo = Network.Instance._roomContext.roomNo_ });
            Assert.Equal(JDGameData.GetSelCharNo(), guest.Read<obritia.Game.EnterRoomAns>().hostObjectId);
            Until(() => Shown("_charPanels[1].NameValue: RaidGuest"), "the other player in the room");
            guest.Send(MessageId.READY_GAME_REQ, new obritia.Game.ReadyGameReq { ready = true });
            Until(() => Network.Instance._roomContext.players_.Exists(p => p.player.simpleInfo.name == "RaidGuest" && p.ready), "the other player ready");
            Command("send Menu_BossRaidRoom(Clone) onSkipIntroButton");
            Until(() => BossRaidContext.Instance.SkipIntro && !UIManager.instance.blockInput, "the intro skipped");
            Command("send Menu_BossRaidRoom(Clone) onReadyButton");
            Assert.Contains(guest.Read<obritia.Game.StartGameNoti>().options, o => o.opName == "skip_intro" && o.val == 1);
            RaidStartsAndIsGivenUp(JDConfig.Instance._levelIndex);
        }
        Leave();
    }

    // Boss raid from an invitation: the other player's raid room invites this player over the community server;
    // accepting warps this player into it (both shown), this player's ready reaches the host, and the host's start
    // brings this player into the raid.
    [Fact]
    public void BossRaidInvitationIsAcceptedAndTheRaidStarts()
    {
        using (var host = new OtherPlayer("RaidHost", 1))
        using (var hostComm = new OtherPlayer(host.Csn))
        {
            // The host's client: the raid lobby, then a public room of its first boss.
            host.Send(MessageId.ENTER_ROOM_REQ, new obritia.Game.EnterRoomReq { type = obritia.Game.RoomType.RTYPE_BOSSRAID_MENU, fastEnter = true, isPublic = true });
            uint stage = host.Read<obritia.Game.EnterRoomAns>().bossRaidInfo.bossInfos[0].stageIndex;
            host.Send(MessageId.ENTER_ROOM_REQ, new obritia.Game.EnterRoomReq { type = obritia.Game.RoomType.BOSSRAID, isPublic = true, levelIndex = stage });
            uint roomNo = host.Read<obritia.Game.EnterRoomAns>().roomNo;
            hostComm.Send(MessageId.COMM_INVITE_CHAR_REQ, new InviteCharReq
            {
                senderCsn = host.Csn, senderName = "RaidHost", senderServerNo = 1, targetCsn = JDGameData.GetSelCharNo(),
                gameType = (uint)obritia.Game.RoomType.BossRaidType, roomNo = roomNo,
            });
            hostComm.Read<InviteCharAns>();
            Until(() => Shown("Dialog_GameInvite(Clone)/_txtCharName: RaidHost"), "the invitation");
            TapDialog("Game invitation", 1);
            Assert.True(hostComm.Read<InviteCharNoti>().accept);
            Until(() => Shown("Menu_BossRaidRoom(Clone)/_charPanels[0].NameValue: Moder") && Shown("_charPanels[1].NameValue: RaidHost"), "in the host's raid room");
            Assert.Equal(roomNo, Network.Instance._roomContext.roomNo_);
            host.Read<obritia.Game.EnterRoomNoti>();
            Command("send Menu_BossRaidRoom(Clone) onReadyButton");
            Assert.True(host.Read<obritia.Game.ReadyGameNoti>().ready);
            Until(() => Shown("Menu_BossRaidRoom(Clone)/_readyButton/spriteText: Cancel ready"), "ready");
            host.Send(MessageId.START_GAME_REQ, new obritia.Game.StartGameReq());
            RaidStartsAndIsGivenUp(stage, false);
        }
        Leave();
    }

    // Boss raid: another player's leave keeps this player its room's host (LEAVE_ROOM_NOTI names the host), who starts the
    // raid (its entry's energy taken); the other player's hits (HitReq) fell the boss, and the raid is cleared (BOSS_RAID_END_NOTI)
    // with their points, which the raid's ranking ranks, and each player's reward, the boss list's gold; the guild ranking ranks
    // the other player's guild, this player's own too, by its raid points; the lobby counts down to the season's end.
    [Fact]
    public void BossRaidHostStartsAfterALeaveAndHitsFellTheBoss()
    {
        PublicRaidRoom();
        var join = new obritia.Game.EnterRoomReq { type = obritia.Game.RoomType.BOSSRAID, roomNo = Network.Instance._roomContext.roomNo_ };
        uint gold = JDGameData.Gold, energy = JDGameData.Energy;
        using (var hitter = new OtherPlayer("RaidHitter", 1))
        {
            hitter.Send(MessageId.CREATE_GUILD_REQ, new CreateGuildReq { guildName = "Hitters" });
            uint gsn = hitter.Read<CreateGuildAns>().guildInfo.gsn;
            using (var hitterComm = new OtherPlayer(hitter.Csn))
            using (var me = new OtherPlayer(JDGameData.GetSelCharNo()))
            {
                hitterComm.Send(MessageId.COMM_INVITE_GUILD_MEMBER_REQ, new InviteGuildMemberReq { charName = "Moder" });
                hitterComm.Read<InviteGuildMemberAns>();
                me.Send(MessageId.COMM_ACCEPT_INVITE_GUILD_REQ, new AcceptInviteGuildReq { gsn = gsn, accept = true });
                me.Read<AcceptInviteGuildAns>();
            }
            using (var leaver = new OtherPlayer("RaidLeaver", 1))
            {
                leaver.Send(MessageId.ENTER_ROOM_REQ, join);
                leaver.Read<obritia.Game.EnterRoomAns>();
                Until(() => Shown("NameValue: RaidLeaver"), "the other player in the room");
                leaver.Send(MessageId.LEAVE_ROOM_REQ, new obritia.Game.LeaveRoomReq());
            }
            Until(() => !Shown("NameValue: RaidLeaver"), "the other player gone");
            Assert.Equal(JDGameData.GetSelCharNo(), Network.Instance._roomContext.hostObjectId_);
            hitter.Send(MessageId.ENTER_ROOM_REQ, join);
            hitter.Read<obritia.Game.EnterRoomAns>();
            hitter.Send(MessageId.READY_GAME_REQ, new obritia.Game.ReadyGameReq { ready = true });
            Until(() => Network.Instance._roomContext.players_.Exists(p => p.player.simpleInfo.name == "RaidHitter" && p.ready), "the hitter ready");
            Command("send Menu_BossRaidRoom(Clone) onSkipIntroButton");
            Until(() => BossRaidContext.Instance.SkipIntro && !UIManager.instance.blockInput, "the intro skipped");
            Command("send Menu_BossRaidRoom(Clone) onReadyButton");
            hitter.Read<obritia.Game.StartGameNoti>();
            Until(() => JDGameData.Energy == energy - 5, "the entry's energy taken");
            Until(() => BossRaidContext.Instance.BossObject != null && TorchLoadingManager.Instance.GetCurrLoadingPage() == null, "the raid's boss");
            uint boss = BossRaidContext.Instance.BossObject.GetComponent<TorchMobAIController>().GetObjectId();
            Hit(hitter, boss, 70);
            Until(() => Object.FindObjectOfType<GameBossResultDialogController>() != null && Shown("RaidHitter") && JDGameData.Gold == gold + 1000, "the raid cleared, its result and reward");
        }
        Leave();
        RaidLobby();   // the raid's ranking ranks the hitter first, by the points its hits gave
        Until(() => Shown("Menu_BossRaid(Clone)/_rankItems[0].NameValue: RaidHitter") && Shown("Menu_BossRaid(Clone)/_contentText: " + Left(true)), "the raid's ranking");
        string points = GameObject.Find("Menu_BossRaid(Clone)").GetComponent<BossRaidController>()._rankItems[0].ScoreValue.Text;
        Command("send Menu_BossRaid(Clone) onTabGuild");
        Until(() => Shown("_rankItems[0].GuildValue: Hitters") && Shown("_rankItems[0].ScoreValue: " + points)
            && Shown("_rankItems[5].GuildValue: Hitters") && Shown("_rankItems[5].ScoreValue: " + points), "the guild ranking, this player's guild its own");
        Leave();
    }

    /// <summary>
    /// The raid of that stage loads with this player in it and the server's boss (its HP from the data); the pause menu
    /// gives it up, or the server ends it when its time limit has run (the boss flees), back to the raid lobby.
    /// </summary>
    static void RaidStartsAndIsGivenUp(uint stage, bool giveUp = true)
    {
        Until(() => Network.Instance._roomContext.state_ == obritia.Game.RoomState.PLAYING && JDConfig.Instance._levelIndex == stage
            && TorchLoadingManager.Instance.GetCurrLoadingPage() == null && Shown("_charStatController/CharName: Moder"), "the raid started");
        if (!giveUp)
        {
            Until(() => BossRaidContext.Instance.BossObject?.GetComponent<TorchMobAIController>()._MaxHP == 20000, "the raid's boss");
            // The boss flees (its camera shot's 5 seconds), the failure's banner shown some seconds before the lobby comes, and for its
            // animation (3 seconds) until it comes.
            string raid = Application.loadedLevelName;
            float banner = -1, seen = -1, left = -1;
            Until(() =>
            {
                if (GameObject.Find("Game_Banner_Stage_Fail(Clone)") != null) seen = Time.time;
                if (banner < 0 && seen > 0) banner = seen;
                if (left < 0 && Application.loadedLevelName != raid) left = Time.time;
                return Shown("Menu_BossRaid(Clone)/_buttonBossListTitle");
            }, "the raid timed out, back in the raid lobby");
            Assert.True(banner > 0 && left - banner > 2, "the failure's banner before the lobby");
            Assert.True(seen - banner > 2.5f && left - seen < 0.5f, "the failure's banner until the lobby");
            return;
        }
        PauseAnd("Game_Dialog_Boss_Resurrect(Clone) onExit");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the give-up's confirm");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => Shown("Menu_BossRaid(Clone)/_buttonBossListTitle"), "back in the raid lobby");
    }

    // Versus: the AI match's dialog shows the gems of each difficulty from DeathMatchTimeAns, its start loads
    // the match with the player and its avatar opponent (its player alone), and the pause menu's give-up leaves it; the personal
    // ladder's start makes a death-match room (EnterRoom) with this player in it, whose start alone is refused with the client's
    // message for the players a match needs (EnterRoom's minStartPlayer); another player's Find a match joins it (not a room of its own), on
    // the red side, and readies; the host's start plays a match to its end, whose close goes back to the lobby, which shows the player's
    // own ladder record (EnterRoom's deathMatchLadderRec).
    [Fact]
    public void VersusShowsTheAIRewardsAndThePersonalLadderMakesARoom()
    {
        AIMatch();
        PauseAnd("Game_Dialog_Death_Resurrect(Clone) onGiveUpButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the give-up's confirm");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && !Application.isLoadingLevel && Shown("Menu_Top(Clone)/_topShopButton"), "back in the village");
        BackToVillage();
        LadderRoom("Personal", "Menu_DeathMatchRoom(Clone)/_charPanels", "NameValue: Moder");
        Command("send Menu_DeathMatchRoom(Clone) onReadyButton");
        Until(() => Shown("Menu_Top(Clone)/_recentChatting/_bannerText: At least 2 players are needed to start."), "the start refused, alone");
        Assert.Equal(obritia.Game.RoomState.WAITING, Network.Instance._roomContext.state_);
        using (var rival = new OtherPlayer("LadderRival", 1))
        {
            var toMatch = new EnterRoomReq.DeathMatchContext { matchType = MatchType.MATCH };
            rival.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.GUILD, fastEnter = true, isPublic = true, levelIndex = 2002, deathMatchContext = toMatch });
            Assert.Equal(Network.Instance._roomContext.roomNo_, rival.Read<EnterRoomAns>().roomNo);
            rival.Send(MessageId.READY_GAME_REQ, new ReadyGameReq { ready = true });
            rival.Read<ReadyGameAns>();
            Until(() => Shown("_charPanels[3].NameValue: LadderRival") && Network.Instance._roomContext.GetPlayer(rival.Csn)?.ready == true, "the other player in the room, red, ready");
            // The host's start counts down, the server starts the match and ends it when its time runs out (as the servers
            // stand-in is set; a draw, a kill each); the result shows its points and ladder record, its close the lobby.
            Command("send Menu_DeathMatchRoom(Clone) onReadyButton");
            Until(() => Network.Instance._roomContext.state_ == obritia.Game.RoomState.PLAYING && DeathMatchHUD.Instance != null, "the match started, its HUD up");
            Until(() => TorchLoadingManager.Instance.GetCurrLoadingPage() == null && ObjectManager.Instance.GetLocalPCController() != null && ObjectManager.Instance.FindObject(rival.Csn) != null, "the match loaded");
            TorchPCSimulatedController other = ObjectManager.Instance.FindObject(rival.Csn).GetComponent<TorchPCSimulatedController>();
            for (int i = 0; i < 4; i++) Network.Instance.SendHitReq(ObjectManager.Instance.GetLocalPCController(), other, 0, 0, 0, 0f);   // 300 HP a hit at level 30, of 1000
            Until(() => Shown("Game_Hud_PVP(Clone)/_textMyScore: 1"), "the other's death, the player's kill");
            Hit(rival, ObjectManager.Instance.GetLocalPCObjectId(), 4);
            Until(() => DeathMatchContext.Instance.IsGameEnded() && Network.Instance._roomContext.state_ == obritia.Game.RoomState.PLAYING_RESULT, "the match's end");
            Until(() => Shown("Game_Dialog_Death_Result(Clone)/_pointTotal: 10") && ResultShown(), "the match's result");
            Assert.True(Shown("_pointWin: Win points +10") && Shown("_pointUser: Points +0") && Shown("_currPoint: 1.0%") && Shown("_redEntries[0].CharName: LadderRival"));
            Assert.True(Shown("_blueEntries[0].KillValue: 1") && Shown("_blueEntries[0].DeathValue: 1"));
        }
        uint ranked = DeathMatchContext.Instance.LadderRecord.seasonRank;   // as the result's record gave it
        Command("send Game_Dialog_Death_Result(Clone) onCloseButton");
        Until(() => Shown("Menu_DeathMatch(Clone)/_startButton") && Shown("_descText: The week ends in " + Left(true)), "back in the death-match lobby, its week's time left");
        // Its own record: the draw's points, its grade as the result gave it, its kill and death, its rank its ranking's and the result's.
        DeathMatchController lobby = GameObject.Find("Menu_DeathMatch(Clone)").GetComponent<DeathMatchController>();
        Until(() => !string.IsNullOrEmpty(lobby._ladderRankItems[5].RankValue.Text), "the lobby's ranking, its own rank");
        Assert.Equal(new[] { "Bronze", "10", "1", "1", "1.00", "Bronze", "1", "1", "1.00", lobby._ladderRankItems[5].RankValue.Text }, lobby._statValues.Select(v => v.Text));
        Assert.Equal(lobby._statValues[9].Text, ranked.ToString());
        Leave();
    }

    /// <summary>The village's versus dialog's AI match (its rewards shown), started (at normal difficulty if asked); returns its avatar opponent once it has loaded.</summary>
    internal static TorchPCSimulatedController AIMatch(bool normal = false)
    {
        VillageShortcut("onVersusShortcut", () => Shown("_cdDifficultyTitle/_cdDifficultyHard/_cdRewardHard: 3") || !Engine.Command("send Game_Village(Clone) onVersusAI"), "the AI match's rewards");
        Assert.True(Shown("_createDialogContent/_cdDifficultyTitle/_cdDifficultyEasy/_cdRewardEasy: 1"));
        Until(() => !UIManager.instance.blockInput, "the AI match's dialog");
        if (normal) Command("send Dialog_Versus(Clone) onCreateDifficultyNormal");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        TorchPCAvatarSimulated avatar = null;
        Until(() => JDConfig.Instance.IsPVP_Avatar() && TorchLoadingManager.Instance.GetCurrLoadingPage() == null && ObjectManager.Instance.GetLocalPC() != null
            && (avatar = GameObject.FindObjectOfType<TorchPCAvatarSimulated>()) != null, "the AI match loaded, its opponent spawned");
        return avatar.GetComponent<TorchPCSimulatedController>();
    }

    // Versus AI: the match plays as a death match: the player's hits (HitReq, as its client sends a hit landed) wear its avatar
    // down, whose death is the player's kill, and the avatar's hits (which the player's client sends) the player, whose resurrect
    // dialog shows the gems its resurrection takes; the match ends by its clock, its result by the kills: a win pays the gems of its
    // difficulty (normal's), shown in the result and the top menu, and until the day's reset that difficulty shows its time left instead.
    // Its room took the PvP ticket its Fight button shows (the room's cost), counted by the client from the room's answer.
    [Fact]
    public void AIMatchCountsKillsAndItsResurrectTakesThePriceShown()
    {
        uint tickets = JDGameData.PvpTicket;
        TorchPCSimulatedController avatar = AIMatch(true);
        Assert.True(Network.Instance._roomContext.ticketCost_ == 1 && JDGameData.PvpTicket == tickets - 1, JDGameData.PvpTicket + " of " + tickets);
        TorchPCLocalController me = ObjectManager.Instance.GetLocalPCController();
        for (int i = 0; i < 4; i++)   // 300 HP a hit at level 30, of 1000
        {
            Network.Instance.SendHitReq(me, avatar, 0, 0, 0, 0f);
            Network.Instance.SendHitReq(avatar, me, (uint)avatar._skillList.Keys.First(), 0, 0, 0f);
        }
        Until(() => Shown("Game_Hud_PVP(Clone)/_textMyScore: 1"), "the avatar's death, the player's kill");
        GameDeathResurrectDialogController resurrect = null;
        Until(() => (resurrect = Object.FindObjectOfType<GameDeathResurrectDialogController>()) != null && resurrect._resurrectPos.gameObject.activeInHierarchy, "the resurrect dialog");
        Assert.Equal("10", resurrect._resurrectPrice.Text);
        uint gems = JDGameData.Gem;
        Command("send Game_Dialog_Death_Resurrect(Clone) onResurrectButton");
        Until(() => JDGameData.Gem == gems - 10 && me._currHP > 0, "resurrected for the gems shown");
        string[] clock = DeathMatchHUD.Instance._textTime.Text.Split(':');   // the match's time left, not the ladder week's
        Assert.True(int.Parse(clock[0]) * 60 + int.Parse(clock[1]) <= 15, DeathMatchHUD.Instance._textTime.Text);
        Until(() => avatar._currHP > 0, "the avatar back");
        for (int i = 0; i < 4; i++) Network.Instance.SendHitReq(me, avatar, 0, 0, 0, 0f);
        BannerController end = null;   // the end's banner: a win's first object, a loss's third
        Until(() => (end = Object.FindObjectsOfType<BannerController>().FirstOrDefault(b => b.name == "Game_Banner_PvP_End(Clone)")) != null
            && end._objs[0].activeSelf != end._objs[2].activeSelf, "the match's end banner");
        Assert.True(end._objs[0].activeSelf, "a loss's banner for the win");
        Until(() => Shown("Game_Dialog_Death_Result(Clone)/_blueEntries[0].KillValue: 2") && Shown("_redEntries[0].DeathValue: 2") && ResultShown(), "the match's result, a win");
        Assert.True(Shown("_rewardEntries[0].ItemName: 2 [#B4B4B4]Gem"));
        Command("send Game_Dialog_Death_Result(Clone) onCloseButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && !Application.isLoadingLevel && Shown("Menu_Top(Clone)/_gemButton/spriteText: " + (gems - 10 + 2)), "back in the village, the gems paid");
        VillageShortcut("onVersusShortcut", () => Shown("_cdDifficultyNormal/_cdTimeoutNormal: " + Left(false)) || !Engine.Command("send Game_Village(Clone) onVersusAI"), "normal's time left");
        Assert.False(Shown("_cdRewardNormal"));
        Assert.True(Shown("_cdRewardEasy: 1"));
        Until(() => !UIManager.instance.blockInput, "the AI match's dialog");
        Command("tap Dialog_Background_Square(Clone)/_buttons[0].Button");
        BackToVillage();
    }

    // Versus and boss raid: the host's start with a player not ready alerts the room's players to get ready (the versus room's
    // ChatReq ALERTED through the community server, the raid room's map line through the game server's room); the alert
    // reaches that player, and no one outside the room (a player in the village on the sender's channel).
    [Fact]
    public void RoomsGetReadyAlertReachesOnlyItsPlayers()
    {
        var toMatch = new EnterRoomReq.DeathMatchContext { matchType = MatchType.MATCH };
        foreach (bool raid in new[] { false, true })
        {
            if (raid) PublicRaidRoom();
            else LadderRoom("Personal", "Menu_DeathMatchRoom(Clone)/_charPanels", "NameValue: Moder");
            using (var slow = new OtherPlayer(raid ? "RaidSlowpoke" : "Slowpoke", 1))
            using (var slowComm = new OtherPlayer(slow.Csn))
            using (var outsider = new OtherPlayer(_play.PalCsn))
            {
                slow.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq
                {
                    type = raid ? RoomType.BOSSRAID : RoomType.GUILD, roomNo = Network.Instance._roomContext.roomNo_, deathMatchContext = raid ? null : toMatch,
                });
                slow.Read<EnterRoomAns>();
                Until(() => Shown("NameValue: " + (raid ? "RaidSlowpoke" : "Slowpoke")), "the other player in the room");
                Command(raid ? "send Menu_BossRaidRoom(Clone) onReadyButton" : "send Menu_DeathMatchRoom(Clone) onReadyButton");
                Assert.Contains("Slowpoke", (raid ? slow : slowComm).Read<ChatNoti>().message);
                slowComm.Send(MessageId.COMM_CHAT_REQ_2, new ChatReq2 { category = ChatType.WHISPER, message = "later", targetCsn = _play.PalCsn });
                Assert.Equal("later", outsider.Read<ChatNoti>().message);   // the alert did not come before it
            }
            Leave();
        }
    }

    // Village: a player still loading the village when this one comes back to it (from the raid lobby, after a raid room) is not
    // told of this one's load: its own load's answer lists this one, once.
    [Fact]
    public void VillagePlayerStillLoadingIsToldOfThisOneByItsAnswerOnly()
    {
        PublicRaidRoom();
        using (var walker = new OtherPlayer("Walker", 1))
        {
            walker.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.VILLAGE });
            walker.Read<EnterRoomAns>();
            Leave();
            walker.Send(MessageId.LOAD_SCENE_COMPLETE_REQ, new LoadSceneCompleteReq { objectId = walker.Csn });
            object told;
            while (!((told = walker.Read<object>()) is LoadSceneCompleteAns))
                Assert.False(told is LoadSceneCompleteNoti n && n.objectId == JDGameData.GetSelCharNo(), "told of this player's load before its own");
            Assert.Single(((LoadSceneCompleteAns)told).infos, i => i.objectId == JDGameData.GetSelCharNo());
        }
    }

    // Guild ladder: for a guild's members (this player's guild made from the guild dialog); the versus dialog's guild
    // ladder makes the guild's room (EnterRoom, MatchType GUILD), two more members join it and ready; the host's ready asks
    // for a match (GuildMatchReq), which searches while no other guild does; another guild's player, in its guild's own room, asks
    // too: both are told this room (GUILD_MATCH_NOTI), which the other moves into, on the red side, for no second ticket, and
    // readies; the start plays the match to its end (a member's hits on another, of one side, kill no one; this player
    // and the other guild's player kill each other, a draw); the result's close goes back to the room with both sides (ChangeRoomReq),
    // whose back goes to the lobby: its guild ranking (RT_GUILD_DEATH) lists the guild by its members' points, the draw's 10 each,
    // and the guild dialog its place there (GetGuildMemberListAns's dmGuildRank).
    [Fact]
    public void GuildLadderMatchesTheGuildsRoomWhoseMatchEndsBackInIt()
    {
        MakeGuild("Moders");
        uint gsn = JDGameData.GetGuildInfo().gsn;
        LadderRoom("Guild", "Menu_DeathMatchRoom(Clone)/_charPanels[0].GuildValue: Moders", "_readyButton/spriteText: Guild match");
        using (var me = new OtherPlayer(JDGameData.GetSelCharNo()))
        using (var mate = new OtherPlayer("Guildmate", 1))
        using (var mate2 = new OtherPlayer("Guildmate2", 1))
        using (var rival = new OtherPlayer("GuildRival", 1))
        {
            foreach (OtherPlayer o in new[] { mate, mate2 })
            {
                me.Send(MessageId.COMM_INVITE_GUILD_MEMBER_REQ, new InviteGuildMemberReq { charName = o == mate ? "Guildmate" : "Guildmate2" });
                me.Read<InviteGuildMemberAns>();
                using (var comm = new OtherPlayer(o.Csn))
                {
                    comm.Send(MessageId.COMM_ACCEPT_INVITE_GUILD_REQ, new AcceptInviteGuildReq { gsn = gsn, accept = true });
                    comm.Read<AcceptInviteGuildAns>();
                }
                var guildLadder = new EnterRoomReq.DeathMatchContext { matchType = MatchType.GUILD };
                o.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.GUILD, roomNo = Network.Instance._roomContext.roomNo_, deathMatchContext = guildLadder });
                Assert.Equal(obritia.Common.ErrorCode.NONE, o.Read<EnterRoomAns>().errorCode);
                o.Send(MessageId.READY_GAME_REQ, new ReadyGameReq { ready = true });
                o.Read<ReadyGameAns>();
            }
            Until(() => Shown("_charPanels[2].NameValue: Guildmate2") && Network.Instance._roomContext.GetPlayer(mate2.Csn).ready, "the guild's side, ready");
            Command("send Menu_DeathMatchRoom(Clone) onReadyButton");
            Until(() => Shown("_pdCountText: 00:08"), "still searching: no other guild searches");
            rival.Send(MessageId.CREATE_GUILD_REQ, new CreateGuildReq { guildName = "Rivals" });
            rival.Read<CreateGuildAns>();
            rival.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.GUILD, deathMatchContext = new EnterRoomReq.DeathMatchContext { matchType = MatchType.GUILD } });
            rival.Read<EnterRoomAns>();
            System.Func<uint> tickets = () => { rival.Send(MessageId.RECHARGE_ITEM_REQ, new RechargeItemReq()); RechargeItemNoti n; while ((n = rival.Read<RechargeItemNoti>()).itemType != 900008) { } return n.stackCount; };
            uint paid = tickets();
            rival.Send(MessageId.GUILD_MATCH_REQ, new GuildMatchReq { waitSec = 10 });
            uint roomNo = rival.Read<GuildMatchNoti>().roomNo;
            Assert.Equal(Network.Instance._roomContext.roomNo_, roomNo);   // this room's number: the other guild's players move into it
            rival.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.RANDOM, roomNo = roomNo, deathMatchContext = new EnterRoomReq.DeathMatchContext { matchType = MatchType.GUILD_LADDER } });
            Assert.Equal(new uint[] { 2, 3, 3, 3 }, rival.Read<EnterRoomAns>().teamId);
            Assert.Equal(paid, tickets());   // no second ticket
            rival.Send(MessageId.READY_GAME_REQ, new ReadyGameReq { ready = true });
            rival.Read<ReadyGameAns>();
            Until(() => Shown("_readyButton/spriteText: Start") && Shown("_charPanels[3].NameValue: GuildRival") && Network.Instance._roomContext.GetPlayer(rival.Csn).ready, "matched: the other guild's player, red, ready");
            Assert.False(Shown("_pdCountText"));
            Command("send Menu_DeathMatchRoom(Clone) onReadyButton");
            Until(() => Network.Instance._roomContext.state_ == obritia.Game.RoomState.PLAYING && DeathMatchHUD.Instance != null, "the match started, its HUD up");
            mate.Read<StartGameNoti>();
            for (int i = 0; i < 4; i++)   // a guildmate's hits on this player, of its own side, land nothing
                mate.Send(MessageId.HIT_REQ, new HitReq { objectId = mate.Csn, targets = { new HitReq.TargetInfo { objectId = JDGameData.GetSelCharNo() } } });
            rival.Read<StartGameNoti>();
            Until(() => TorchLoadingManager.Instance.GetCurrLoadingPage() == null && ObjectManager.Instance.GetLocalPCController() != null && ObjectManager.Instance.FindObject(rival.Csn) != null, "the match loaded");
            TorchPCSimulatedController other = ObjectManager.Instance.FindObject(rival.Csn).GetComponent<TorchPCSimulatedController>();
            for (int i = 0; i < 4; i++) Network.Instance.SendHitReq(ObjectManager.Instance.GetLocalPCController(), other, 0, 0, 0, 0f);
            Until(() => Shown("Game_Hud_PVP(Clone)/_textMyScore: 1"), "the other guild's player's death, this player's kill");
            for (int i = 0; i < 4; i++)   // the other guild's player's hits kill this player
                rival.Send(MessageId.HIT_REQ, new HitReq { objectId = rival.Csn, targets = { new HitReq.TargetInfo { objectId = JDGameData.GetSelCharNo() } } });
            Until(() => Shown("Game_Dialog_Death_Result(Clone)/_blueEntries[2].CharName") && ResultShown(), "the match's result, the guild's side");
            Assert.True(Shown("_redEntries[0].CharName: GuildRival") && Shown("_redEntries[0].KillValue: 1"));
            Assert.Equal(2, Engine.ScreenTexts().Count(t => t.Contains("KillValue: 1")));   // its kill and this player's: the guildmate's hits landed nothing
            Command("send Game_Dialog_Death_Result(Clone) onCloseButton");
            Until(() => Shown("Menu_DeathMatchRoom(Clone)/_charPanels[0].NameValue: Moder") && Shown("_charPanels[2].NameValue: Guildmate2") && Shown("_charPanels[3].NameValue: GuildRival"), "back in the room, both sides");
            mate.Send(MessageId.CHANGE_ROOM_REQ, new ChangeRoomReq());   // a guest's close: the room's host stays this player
            Assert.Equal(JDGameData.GetSelCharNo(), mate.Read<ChangeRoomAns>().ans.hostObjectId);
        }
        BackToLobby("Menu_DeathMatch(Clone)/_ladderRankItems[5].PointValue: 30", "the lobby's guild ranking: the guild's points, its members' draw's 10 each");
        Assert.True(Shown("_ladderRankItems[5].GuildValue: Moders"));
        Leave();
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbGuildVSRankingValue: 1"), "the guild dialog: the guild's versus rank, first in the guild ranking");
        BackToVillage();
    }

    // One-on-one ladder: the versus dialog's one-on-one makes this player's room and asks for a match (SoloMatchReq); another
    // player asking too is paired with it (SOLO_MATCH_NOTI), joins this player's room and readies; the room shows both,
    // and its host starts the match (StartGameReq, the other told by START_GAME_NOTI), which loads with the opponent; the
    // other gives up, so this player wins (DEATH_MATCH_END_NOTI), a streak of one and 20 ladder points. A second match, where this player
    // rages from the HUD's button (the other told of it and of its end), runs out of time with no kill, a draw (10 points) that ends the streak: the result offers to keep it for its gems (KeepStreakReq), paid and shown.
    // The one-on-one lobby's own record then holds the two matches' points, and this player's details from its ranking row the matches' record.
    [Fact]
    public void OneOnOneLadderPairsTwoPlayersWhoseMatchAGiveUpEnds()
    {
        using (OtherPlayer rival = Duel("Duelist"))
            rival.Send(MessageId.LEAVE_ROOM_REQ, new LeaveRoomReq());   // the other gives up: its pause menu's give-up leaves the room
        Until(() => Shown("Game_Dialog_OneOnOne_Result(Clone)/_streakWinNum: Win streak: 1"), "the result: won by forfeit");
        Assert.True(Shown("_pointWin: Win points +20") && Shown("_pointTotal: 20") && Shown("_currPoint: 2.0%"));   // its ladder points, of 1000 to the next grade
        Until(() => !Shown("Game_Dialog_OneOnOne_Result(Clone)") || !Engine.Command("send Game_Dialog_OneOnOne_Result(Clone) OnCloseButton"), "the result closed");
        Leave();
        using (OtherPlayer stayer = Duel("Stayer", 20))   // its room's panels: this player's 20 ladder points, the new player's 0
        {
            // the HUD's rage button: the other is told of its rage (RageReq), and of its end
            TorchPCLocalController me = ObjectManager.Instance.GetLocalPCController();
            Until(() => !me.IsInvincible(me), "the rage button's use");
            Command("send UICamera OnBtnRage");
            Assert.True(stayer.Read<RageReq>().apply);
            Until(() => !me.IsRageMode(), "the rage's end");
            Assert.False(stayer.Read<RageReq>().apply);
            Until(() => Shown("Game_Dialog_OneOnOne_Result(Clone)/_streakWinNum: The win streak ended.") && Shown("_streakWinGem: 10"), "the result: a draw, the streak ended");
            Assert.True(Shown("_pointWin: Win points +10") && Shown("_pointTotal: 10") && Shown("_currPoint: 3.0%"));
            var result = UIStackManager.Instance.ObjectByTag("UISTACK_GRESULT").GetComponent<GameOneOnOneResultDialogController>();
            Assert.Equal(2, result._resultTitle.TileIndex);   // the draw's title (0 a win, 1 a loss)
            Until(() => result._winStreakButton.controlIsEnabled, "the keep button");
            uint gems = JDGameData.Gem;
            Command("send Game_Dialog_OneOnOne_Result(Clone) OnKeepStreak");
            Until(() => JDGameData.Gem == gems - 10 && Shown("_streakWinNum: Win streak: ") && !result._winStreakButton.gameObject.activeSelf, "the streak kept");
            stayer.Send(MessageId.HIVE_SELECTED_CHAR_INFO_REQ, new HiveSelectedCharInfoReq { id = AccountManager.Instance.Id });
            Assert.Equal(gems - 10, stayer.Read<HiveSelectedCharInfoAns>().gem);   // paid on the server too
            Command("send Game_Dialog_OneOnOne_Result(Clone) OnCloseButton");
        }
        Leave();
        // The one-on-one lobby's own record: its grade and the two matches' points.
        VillageShortcut("onVersusShortcut", () => Shown("Menu_DeathMatch(Clone)") || !Engine.Command("send Game_Village(Clone) onVersusOne"), "the one-on-one lobby");
        Until(() => Shown("Menu_DeathMatch(Clone)/_startButton"), "the one-on-one lobby");
        DeathMatchController lobby = GameObject.Find("Menu_DeathMatch(Clone)").GetComponent<DeathMatchController>();
        Assert.Equal(new[] { "Bronze", "30" }, lobby._statValues.Take(2).Select(v => v.Text));
        // Its ranking row's details (CharDetailAns, the one-on-one's record): the lobby's grade, kills and deaths, and the forfeit's win.
        Until(() => lobby._ladderRankItems.Any(r => r.NameValue.Text.Split('\n')[0] == "Moder"), "this player's ranking row");
        Assert.True(Engine.Tap(lobby._ladderRankItems.First(r => r.NameValue.Text.Split('\n')[0] == "Moder").CharInfoButton.gameObject));
        Until(() => Shown("Dialog_CharDetail(Clone)/_vsAccumWLValue: 1/") && Shown("_vsClassValue: Bronze"), "the details' one-on-one record");
        Assert.True(Shown("_vsKDValue: " + lobby._statValues[2].Text + "/" + lobby._statValues[3].Text + "("));
        Leave();
    }

    // One-on-one: the pause menu opens the match's dialog with each side's row, whose continue goes on; this player's hits fill its
    // rage gauge, one of 24 each (the rageGauge of the DamageNoti the other is told), its rage (RageReq) reaches the other and the gauge
    // starts again; the other player's hits
    // (HitReq) bring this player to 0 HP, the other's kill: its resurrect dialog counts down, the server brings it back
    // (RESURRECT_NOTI) and the other's hits land again; when the time runs out this player has lost.
    [Fact]
    public void OneOnOnePausesAndAKillDecidesTheMatch()
    {
        using (OtherPlayer rival = Duel("Striker"))
        {
            Command("send UI_PauseMenu OnPause");
            Until(() => Shown("_blueEntries[0].CharName: Moder") && Shown("_redEntries[0].CharName: Striker"), "the pause dialog's rows");
            Command("send Game_Dialog_Death_Resurrect(Clone) onContinue");
            Until(() => !JDConfig.Instance.MenuPhase, "going on");
            TorchPCLocalController me = ObjectManager.Instance.GetLocalPCController();
            TorchPCSimulatedController other = ObjectManager.Instance.FindObject(rival.Csn).GetComponent<TorchPCSimulatedController>();
            for (int i = 0; i < 2; i++) Network.Instance.SendHitReq(me, other, 0, 0, 0, 0f);
            Assert.Equal(new[] { 1 / 24f, 2 / 24f }, new[] { rival.Read<DamageNoti>().rageGauge, rival.Read<DamageNoti>().rageGauge });
            Assert.True(Network.Instance.SendRageReq(true));
            Assert.Equal(JDGameData.GetSelCharNo(), rival.Read<RageReq>().objectId);
            Network.Instance.SendHitReq(me, other, 0, 0, 0, 0f);
            Assert.Equal(1 / 24f, rival.Read<DamageNoti>().rageGauge);
            Hit(rival, JDGameData.GetSelCharNo(), 4);
            GameDeathResurrectDialogController resurrect = null;
            Until(() => (resurrect = Object.FindObjectOfType<GameDeathResurrectDialogController>()) != null && resurrect._resurrectPos.gameObject.activeInHierarchy, "the resurrect dialog");
            Until(() => !resurrect.gameObject.activeSelf && me._currHP > 0, "back in the match");
            Hit(rival, JDGameData.GetSelCharNo(), 1);
            Until(() => me._currHP > 0 && me._currHP < me._MaxHP, "hit again");
            GameOneOnOneResultDialogController result = null;
            Until(() => (result = Object.FindObjectOfType<GameOneOnOneResultDialogController>()) != null, "the result");
            Assert.Equal(1, result._resultTitle.TileIndex);   // a loss
            Until(() => !Shown("Game_Dialog_OneOnOne_Result(Clone)") || !Engine.Command("send Game_Dialog_OneOnOne_Result(Clone) OnCloseButton"), "the result closed");
        }
        Leave();
    }

    /// <summary>The other player's hits on a target, with its first skill as its client sends them (HitReq).</summary>
    static void Hit(OtherPlayer hitter, uint target, int times)
    {
        uint skill = (uint)ObjectManager.Instance.FindObject(hitter.Csn).GetComponent<TorchPCSimulatedController>()._skillList.Keys.First();
        for (int i = 0; i < times; i++)
            hitter.Send(MessageId.HIT_REQ, new HitReq { objectId = hitter.Csn, skillIndex = skill, targets = { new HitReq.TargetInfo { objectId = target } } });
    }

    /// <summary>From the village's versus dialog's one-on-one: asks for a match, pairs a new player with this one in its
    /// room (each one's record with its ladder points, where this player's are given), and has the other ready, so that the match
    /// starts; returns once it has loaded with its opponent.</summary>
    static OtherPlayer Duel(string name, uint? points = null)
    {
        VillageShortcut("onVersusShortcut", () => Shown("Menu_DeathMatch(Clone)") || !Engine.Command("send Game_Village(Clone) onVersusOne"), "the versus dialog's one-on-one");
        Until(() => Shown("Menu_DeathMatch(Clone)/_startButton"), "the one-on-one lobby");
        Command("send Menu_DeathMatch(Clone) onStartButton");
        Until(() => Shown("Dialog_Background_Square(Clone)/_buttons[1].Button/_buttons[1].ValueText: 1") && !UIManager.instance.blockInput, "the match dialog");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => JDConfig.Instance.IsPVP_Solo() && Shown("Looking for an opponent"), "searching in its own room");
        var rival = new OtherPlayer(name, 1);
        var toMatch = new EnterRoomReq.DeathMatchContext { matchType = MatchType.MATCH };
        rival.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.ONE_TO_ONE, fastEnter = true, levelIndex = 2004, deathMatchContext = toMatch });
        rival.Read<EnterRoomAns>();
        rival.Send(MessageId.SOLO_MATCH_REQ, new SoloMatchReq());
        uint roomNo = rival.Read<SoloMatchNoti>().roomNo;
        Assert.Equal(Network.Instance._roomContext.roomNo_, roomNo);
        rival.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.ONE_TO_ONE, roomNo = roomNo, deathMatchContext = toMatch });
        var entered = rival.Read<EnterRoomAns>();
        Assert.Equal(2, entered.players.Count);
        if (points != null) Assert.Equal(points, entered.deathMatchRecs.First(r => r.objectId == JDGameData.GetSelCharNo()).ladderPoint);   // this player's record: its ladder points
        Until(() => Shown("Menu_OneOnOneRoom(Clone)/_charPanels[0].NameValue: Moder") && Shown("Menu_OneOnOneRoom(Clone)/_charPanels[1].NameValue: " + name)
            && (points == null || Shown("_charPanels[1].ScoreValue: Win points 0")), "the room with both");
        rival.Send(MessageId.READY_GAME_REQ, new ReadyGameReq { ready = true });
        rival.Read<ReadyGameAns>();
        Until(() => JDConfig.Instance.IsPVP_Solo() && TorchLoadingManager.Instance.GetCurrLoadingPage() == null && ObjectManager.Instance.FindObject(rival.Csn) != null
            && Shown("_pvpMyStatController/CharName: Moder") && Shown("_pvpEnemyStatController/CharName: " + name), "the match loaded, its opponent there");
        Assert.True(rival.Read<StartGameNoti>().success);
        return rival;
    }

    // Crack: the stand-in keeps the crack stages open to the day's end, so the stage menu shows the crack point; its tap makes the crack
    // room (EnterRoomAns), whose start dialog closed leaves it unpaid; made again, its start starts it (StartGameAns) and takes its
    // entry's energy once; its invitation to anyone names its guest, whose refusal it counts; the floor loads, is paused and given up.
    [Fact]
    public void CrackPointMakesARoomWhoseFloorStartsAndIsGivenUp()
    {
        Command("send CampaignPortal MakeEnter");
        Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].CrackPoints[0].CrackButton") != null && !UIManager.instance.blockInput, "the crack point");
        uint energy = JDGameData.Energy;
        Command("tap Menu_Stage(Clone)/_stages[0].CrackPoints[0].CrackButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && Network.Instance._roomContext.roomNo_ > 1 && !UIManager.instance.blockInput && Shown("Time left: " + Left(false)), "the crack room, open to the day's end");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        Until(() => Network.Instance._roomContext.roomNo_ == 1 && !UIManager.instance.blockInput && !Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button"), "the crack room left unplayed");
        Command("tap Menu_Stage(Clone)/_stages[0].CrackPoints[0].CrackButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && Network.Instance._roomContext.roomNo_ > 1 && !UIManager.instance.blockInput, "the crack room again");
        // its invitation to anyone goes to the first other character online (the run's earlier players stay online)
        Command("send Menu_Stage(Clone) onInviteBreakRandomButton");
        string guest = null;
        Until(() => (guest = Engine.ScreenTexts().FirstOrDefault(t => t.Contains("Dialog_GameInvite(Clone)/_txtCharName: "))?.Split("_txtCharName: ")[1]) != null
            && guest != "" && Shown("_txtDesc: Inviting friends... 0/1"), "the invitation's guest");
        using (var pal = new OtherPlayer(_play.PalCsn))
        {
            pal.Send(MessageId.COMM_CHAR_DETAIL_REQ, new CharDetailReq { charName = guest });
            pal.Send(MessageId.COMM_INVITE_CHAR_NOTI, new InviteCharNoti { senderCsn = JDGameData.GetSelCharNo(), targetCsn = pal.Read<CharDetailAns>().charInfo.csn });
        }
        Until(() => Shown("_txtRefusal: The invitation was declined.") && Shown("_txtDesc: Inviting friends... 1/1"), "the guest's refusal");
        TapDialog("Invite to party", 0);
        Until(() => !Shown("Dialog_GameInvite(Clone)") && !UIManager.instance.blockInput, "the invitation closed");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        FloorStarted(() => JDConfig.Instance.IsCrack());
        Assert.Equal(energy - 5, JDGameData.Energy);
        PauseAnd("Game_Dialog_Crack_Resurrect(Clone) onExit");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && GameObject.Find("Menu_Stage(Clone)/_stages[0].CrackPoints[0].CrackButton") != null, "back in the stage menu");
        Leave();
    }

    // Versus, friendly: another player's friendly room is joined by its number, typed in the versus dialog's number entry
    // (EnterRoom with the number), for no PvP ticket; the room shows both, and this player's ready reaches the host, whose start
    // plays the match: its draw pays no ladder points.
    [Fact]
    public void VersusFriendlyRoomIsJoinedByItsNumber()
    {
        uint tickets = JDGameData.PvpTicket;
        using (var host = new OtherPlayer("FriendHost", 1))
        {
            var friendly = new EnterRoomReq.DeathMatchContext { matchType = MatchType.MATCH_FRIEND };
            host.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.GUILD, levelIndex = 2002, deathMatchContext = friendly });
            uint roomNo = host.Read<EnterRoomAns>().roomNo;
            VillageShortcut("onVersusShortcut", () => Shown("_buttons[1].Button/spriteText: Private friendly match") || !Engine.Command("send Game_Village(Clone) onVersusFriendly"), "the friendly match's dialog");
            Until(() => !UIManager.instance.blockInput, "the friendly match's dialog open");
            Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
            Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/spriteText: OK") && !UIManager.instance.blockInput, "the number entry");
            Type("_enterDialogContent/_edNumberField", roomNo.ToString());
            Until(() => !UIManager.instance.blockInput && Shown("_edNumberField/spriteText: " + roomNo), "the number typed");
            Assert.True(Engine.Tap(GameObject.Find("Dialog_Versus(Clone)").GetComponent<VersusDialogController>()._enterDialogContent.DB._buttons[1].Button.gameObject));
            Until(() => Shown("NameValue: FriendHost") && Shown("NameValue: Moder") && Network.Instance._roomContext.roomNo_ == roomNo, "in the host's room");
            Assert.Equal(tickets, JDGameData.PvpTicket);
            Command("send Menu_DeathMatchRoom(Clone) onReadyButton");
            Assert.True(host.Read<ReadyGameNoti>().ready);
            host.Send(MessageId.START_GAME_REQ, new StartGameReq { timer = true });   // the host's start, its countdown
            Until(() => Network.Instance._roomContext.state_ == obritia.Game.RoomState.PLAYING && DeathMatchHUD.Instance != null, "the match started, its HUD up");
            Until(() => Shown("Game_Dialog_Death_Result(Clone)/_pointTotal") && ResultShown(), "the match's result (its time out, a draw)");
            Assert.True(Shown("_pointWin: Win points +0") && Shown("_pointTotal: 0"));
        }
        Leave();
    }

    // Versus, friendly one-on-one (the friendly match's mode "1 on 1"): a room opened by "Open a room" and joined by the number it shows
    // (the server's and the room's: SceneManager's join asks EnterRoom for RTYPE_DEATHMATCH) seats both, its host blue, who joins red;
    // the guest's ready on joining starts the host's match, the host's start the guest's (START_GAME_NOTI), once each: one loading
    // page, gone once loaded, and no handler throws on the way; the match runs out, its result closes. This player joins another's
    // room, then opens one the other joins, whose kill of this player wins it: a friendly win begins no win streak.
    [Fact]
    public void OneOnOneFriendlyRoomJoinedByItsNumberStartsOnceForEach()
    {
        var log = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        System.Console.SetOut(log);
        try
        {
            foreach (bool host in new[] { false, true })
                using (var other = new OtherPlayer(host ? "SoloGuest" : "SoloHost", 1))
                {
                    var friendly = new EnterRoomReq.DeathMatchContext { matchType = MatchType.MATCH_FRIEND };
                    if (!host) other.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.ONE_TO_ONE, levelIndex = 2004, deathMatchContext = friendly });
                    uint roomNo = host ? 0 : other.Read<EnterRoomAns>().roomNo + 10000 * Network.Instance.GameServerNo;
                    VillageShortcut("onVersusShortcut", () => Shown("_buttons[1].Button/spriteText: Private friendly match") || !Engine.Command("send Game_Village(Clone) onVersusFriendly"), "the friendly match's dialog");
                    Until(() => !UIManager.instance.blockInput, "the friendly match's dialog open");
                    Command("send Dialog_Versus(Clone) onCreateModeNext");
                    Until(() => Shown("_cdModeTeam/spriteText: 1 on 1"), "one on one");
                    Command("tap Dialog_Background_Square(Clone)/_buttons[" + (host ? 2 : 1) + "].Button");
                    if (host)
                    {
                        Until(() => Shown("Menu_OneOnOneRoom(Clone)/_charPanels[0].NameValue: Moder"), "this player's room");
                        other.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.RTYPE_DEATHMATCH, roomNo = Network.Instance._roomContext.roomNo_, deathMatchContext = friendly });
                        other.Read<EnterRoomAns>();
                    }
                    else
                    {
                        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/spriteText: OK") && !UIManager.instance.blockInput, "the number entry");
                        Type("_enterDialogContent/_edNumberField", roomNo.ToString());
                        Until(() => !UIManager.instance.blockInput && Shown("_edNumberField/spriteText: " + roomNo), "the number typed");
                        Assert.True(Engine.Tap(GameObject.Find("Dialog_Versus(Clone)").GetComponent<VersusDialogController>()._enterDialogContent.DB._buttons[1].Button.gameObject));
                    }
                    string[] seats = host ? new[] { "Moder", "SoloGuest" } : new[] { "SoloHost", "Moder" };
                    Until(() => Shown("Menu_OneOnOneRoom(Clone)/_charPanels[0].NameValue: " + seats[0]) && Shown("Menu_OneOnOneRoom(Clone)/_charPanels[1].NameValue: " + seats[1]), "the room with both, the host blue");
                    if (host) other.Send(MessageId.READY_GAME_REQ, new ReadyGameReq { ready = true });
                    else
                    {
                        Assert.True(other.Read<ReadyGameNoti>().ready);   // this player's ready on joining, on which the host's client starts
                        other.Send(MessageId.START_GAME_REQ, new StartGameReq());
                    }
                    Until(() => DeathMatchHUD.Instance != null && TorchLoadingManager.Instance.GetCurrLoadingPage() == null && !Shown("Loading_DeathMatch")
                        && Shown("_pvpMyStatController/CharName: " + seats[0]) && Shown("_pvpEnemyStatController/CharName: " + seats[1]), "the match loaded once, the host blue");
                    if (host) Hit(other, JDGameData.GetSelCharNo(), 4);   // the other's kill: its win
                    Until(() => Shown("Game_Dialog_OneOnOne_Result(Clone)"), "the match's end (its time out)");
                    if (host) Assert.Equal(0u, other.Read<DeathMatchEndNoti>().deathMatchRecs.Single(r => r.objectId == other.Csn).ladderStreak);   // no streak begun
                    Until(() => !Shown("Game_Dialog_OneOnOne_Result(Clone)") || !Engine.Command("send Game_Dialog_OneOnOne_Result(Clone) OnCloseButton"), "the result closed");
                    Leave();
                }
        }
        finally { System.Console.SetOut(console); }
        Assert.DoesNotContain("InvalidOperationException", log.ToString());   // a room's handler run over its views as one joins them
        Assert.DoesNotContain("IndexOutOfRangeException", log.ToString());   // the room's seats, both players on one side
    }

    // Versus, friendly: after the AI match's dialog, the friendly match's shows its own parts, not the AI match's rewards;
    // its number entry its title and no create dialog's parts; a number that no room has is answered with the client's
    // message for it, and the game goes on.
    [Fact]
    public void VersusNumberThatNoRoomHasIsNotFound()
    {
        VillageShortcut("onVersusShortcut", () => Shown("_cdDifficultyTitle/_cdDifficultyHard/_cdRewardHard: 3") || !Engine.Command("send Game_Village(Clone) onVersusAI"), "the AI match's rewards");
        Until(() => !UIManager.instance.blockInput, "the AI match's dialog open");
        Command("tap Dialog_Background_Square(Clone)/_buttons[0].Button");
        Until(() => Shown("_buttons[1].Button/spriteText: Private friendly match") || !Engine.Command("send Game_Village(Clone) onVersusFriendly"), "the friendly match's dialog");
        Assert.True(Shown("_createDialogContent/_cdMapValue: Bridge") && !Shown("_cdReward"));
        Until(() => !UIManager.instance.blockInput, "the friendly match's dialog open");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/spriteText: OK") && !UIManager.instance.blockInput, "the number entry");
        Assert.True(Shown("_TitleText: Private friendly match") && !Shown("_cdMapValue") && !Shown("_cdModeTeam"));
        Type("_enterDialogContent/_edNumberField", "9999");
        Until(() => !UIManager.instance.blockInput && Shown("_edNumberField/spriteText: 9999"), "the number typed");
        Assert.True(Engine.Tap(GameObject.Find("Dialog_Versus(Clone)").GetComponent<VersusDialogController>()._enterDialogContent.DB._buttons[1].Button.gameObject));
        Until(() => Shown("_ContentText: The room was not found.") && !UIManager.instance.blockInput, "the room not found");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        Leave();
    }

    // Versus, personal ladder: its room's back goes to the personal ladder's lobby, whose rank and season reward lists
    // show and close, and whose start makes a room again.
    [Fact]
    public void PersonalLadderRoomGoesBackToItsLobbyWhoseListsAndStartMakeARoom()
    {
        VillageShortcut("onVersusShortcut", () => Shown("Menu_DeathMatch(Clone)") || !Engine.Command("send Game_Village(Clone) onVersusPersonal"), "the versus dialog's personal ladder");
        for (int room = 0; room < 2; room++)
        {
            Until(() => Shown("Menu_DeathMatch(Clone)/_titleText: Personal match") && !UIManager.instance.blockInput, "the personal ladder's lobby");
            DialogBackgroundHelper lists = GameObject.Find("Menu_DeathMatch(Clone)").GetComponent<DeathMatchController>()._rankRewardDialogContent;
            foreach (string list in room == 0 ? new string[0] : new[] { "OnRewardButton", "OnSeasonRewardButton" })
            {
                Command("send Menu_DeathMatch(Clone) " + list);
                Until(() => lists.DB != null && Shown("_rrdRows[0].ValuableText") && !UIManager.instance.blockInput, "the reward list");
                Assert.True(Engine.Tap(lists.DB._buttons[0].Button.gameObject));
                Until(() => lists.DB == null, "the reward list closed");
                Assert.False(Shown("_rrd"));   // nor its titles and rows
            }
            Command("send Menu_DeathMatch(Clone) onStartButton");
            Until(() => Shown("Dialog_Background_Square(Clone)/_buttons[1].Button/_buttons[1].ValueText: 1") && !UIManager.instance.blockInput, "the match dialog");
            Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
            Until(() => Shown("Menu_DeathMatchRoom(Clone)/_charPanels") && Shown("NameValue: Moder") && !UIManager.instance.blockInput, "the death-match room");
            if (room == 0)
                BackToLobby("Menu_DeathMatch(Clone)/_titleText", "the room left");
        }
        Leave();
    }

    // Boss raid: the raid list's boss's reward button lists its levels and its reward, the clear's 1000 gold, whose icon shows
    // the item's info; the list's quick enter joins another player's open public room of that boss (EnterRoom with no number),
    // which shows both; a third player's quick enter joins it too, shown in the room's list and chat.
    [Fact]
    public void BossRaidQuickEnterJoinsAnOpenPublicRoomWhoseChatTellsTheJoin()
    {
        using (var host = new OtherPlayer("OpenHost", 1))
        {
            host.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.RTYPE_BOSSRAID_MENU, fastEnter = true, isPublic = true });
            uint stage = host.Read<EnterRoomAns>().bossRaidInfo.bossInfos[0].stageIndex;
            host.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.BOSSRAID, isPublic = true, levelIndex = stage });
            uint roomNo = host.Read<EnterRoomAns>().roomNo;
            RaidLobby();
            Command("send Menu_BossRaid(Clone) onBossList");
            Until(() => Shown("Menu_BossRaidList(Clone)/_createCostValue: 5") && !UIManager.instance.blockInput, "the boss list");
            Command("send Menu_BossRaidList(Clone)/_bossList/_bossListPrefab(Clone) onBossReward");
            Until(() => Shown("Dialog_Background_Classic(Clone)/_posContent/_bossRewardDialogContent/_brdButtons[0]/spriteText: Krogoth Lv. 20"), "the boss's reward dialog");
            BossRaidListController list = GameObject.Find("Menu_BossRaidList(Clone)").GetComponent<BossRaidListController>();
            obritia.Common.ItemInfo reward = BossRaidContext.Instance.BossInfo.rewards.Single();
            Assert.Equal((900005u, 1000u, 900005u), (reward.itemType, reward.stackCount, list._rewardItems[0].ItemData.id));
            Command("send Menu_BossRaidList(Clone) onBossReward1");
            Until(() => Shown("Dialog_ItemReward(Clone)/_itemTitle: [#B4B4B4]Gold"), "the reward's info");
            // The back key closes the info (and the village's sales offer, if it came above it), its close button the reward dialog.
            Until(() => !Shown("Dialog_ItemReward(Clone)/_itemTitle") || !Engine.Command("key Escape"), "the reward's info closed");
            Assert.True(Engine.Tap(list._bossRewardDialogContent.DB._buttons[0].Button.gameObject));
            Until(() => list._bossRewardDialogContent.DB == null && !UIManager.instance.blockInput, "the reward dialog closed");
            Command("send Menu_BossRaidList(Clone) onEnterButton");
            Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the low reward warning");
            Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            Until(() => Shown("_charPanels[1].NameValue: OpenHost") && Shown("_charPanels[0].NameValue: Moder"), "in the open room");
            Assert.Equal(roomNo, Network.Instance._roomContext.roomNo_);
            using (var late = new OtherPlayer("LateJoiner", 1))
            {
                late.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.BOSSRAID, fastEnter = true, isPublic = true, levelIndex = stage });
                Assert.Equal(roomNo, late.Read<EnterRoomAns>().roomNo);
                Until(() => Shown("NameValue: LateJoiner") && Shown("_chatItemPrefab(Clone)/_notice/_text: LateJoiner joined the room."), "the join in the room's list and chat");
            }
        }
        Leave();
    }

    // Boss raid: the list's quick enter with no public room waiting gets the client's "no room" message (ROOM_NOT_FOUND), whose
    // offer opens the create dialog; its private button makes a room that is not public.
    [Fact]
    public void BossRaidQuickEnterWithNoRoomOffersToMakeOne()
    {
        RaidLobby();
        Command("send Menu_BossRaid(Clone) onBossList");
        Until(() => Shown("Menu_BossRaidList(Clone)/_createCostValue: 5") && !UIManager.instance.blockInput, "the boss list");
        Command("send Menu_BossRaidList(Clone) onEnterButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the low reward warning");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_ContentText: That room is not available.") && !UIManager.instance.blockInput, "no room to enter");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => Shown("_createDialogContent/PrivateButton/spriteText: Private room") && !UIManager.instance.blockInput, "the create dialog");
        Command("send Menu_BossRaidList(Clone) onCreateRoomPrivateButton");
        LowRewardWarningPassed();
        Assert.False(Network.Instance._roomContext.isPublic_);
        Leave();
    }

    /// <summary>A death match's result is shown to its end: its close is enabled once its animations have played.</summary>
    static bool ResultShown()
    {
        GameDeathResultDialogController result = Object.FindObjectOfType<GameDeathResultDialogController>();
        return result != null && result._closeButton.controlIsEnabled;
    }

    /// <summary>Backs out of a mode's lobby scene until the village's top menu is the nearest content.</summary>
    static void Leave()
    {
        Until(() =>
        {
            if (Application.loadedLevelName == UIConst.Scene.VILLAGE && !Application.isLoadingLevel && Shown("Menu_Top(Clone)/_topShopButton")) return true;
            // A room asks before it is left.
            if (Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/spriteText: Exit")) Engine.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            else if (!Application.isLoadingLevel) UIStackManager.Instance.TriggerBack();
            Engine.RunFrames(30);
            return false;
        }, "back in the village");
        BackToVillage();
    }
}
