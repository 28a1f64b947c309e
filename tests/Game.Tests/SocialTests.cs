using System.Linq;
using System.Threading;
using obritia.Common;
using obritia.Comm;
using obritia.MessageId;
using PridaRix;
using Tutorial;
using UnityEngine;
using Xunit;
using static SocialPlay;

[Collection("Engine")]
public class SocialTests
{
    public SocialTests()
    {
        Engine.Reset();
    }

    // Tutorial job: a named bubbles step shows the scene's bubble group, holding the other controls' input,
    // and ends when the screen is tapped.
    [Fact]
    public void NamedBubblesStepShowsItsGroupUntilTheScreenIsTapped()
    {
        GameObject group = new GameObject("TutorialBubbles");
        SpeechBubbleButton button = group.AddComponent<SpeechBubbleButton>();
        SpeechBubbleDialogController bubble = new GameObject("Bubble").AddComponent<SpeechBubbleDialogController>();
        bubble.gameObject.SetActive(false);
        button.dialogs = new[] { bubble };
        GameObject screen = new GameObject("Screen");
        screen.AddComponent<UIButton>();

        SpeechBubbleAction step = new SpeechBubbleAction { name = "TutorialBubbles" };
        step.Start();

        Assert.Equal(ActionState.Doing, step.state);
        Assert.True(bubble.gameObject.activeSelf);
        Assert.True(UIManager.instance.blockInput);
        Assert.True(step.Update());

        UIManager.Tap(screen);
        step.Update();

        Assert.Equal(ActionState.Done, step.state);
        Assert.False(bubble.gameObject.activeSelf);
        Assert.False(UIManager.instance.blockInput);
    }

    // A bubbles step naming no object in the scene ends at once instead of waiting forever.
    [Fact]
    public void BubblesStepNamingAMissingObjectEndsAtOnce()
    {
        SpeechBubbleAction step = new SpeechBubbleAction { name = "NoSuchBubbles" };
        step.Start();

        Assert.Equal(ActionState.Done, step.state);
    }

    // Timed stages: the clock runs down with the frames, pauses and resumes, is clamped to the run's
    // limit when synced, and stops for good when the run ends.
    [Fact]
    public void TimeAttackClockPausesResumesAndEnds()
    {
        TimeAttackContext clock = TimeAttackContext.Instance;
        clock.StartTimeAttack(120f, 60f);
        Engine.RunSeconds(2f);
        Assert.InRange(clock.GetRestTime(), 57.9f, 58.1f);

        clock.StopTimer(false);
        Engine.RunSeconds(2f);
        Assert.InRange(clock.GetRestTime(), 57.9f, 58.1f);
        Assert.True(clock.IsStarted());

        clock.ResumeTimer();
        Engine.RunSeconds(1f);
        Assert.InRange(clock.GetRestTime(), 56.9f, 57.1f);

        clock.SyncTime(500f);
        Assert.Equal(120f, clock.GetRestTime());

        clock.StopTimer(true);
        clock.ResumeTimer();
        Engine.RunSeconds(1f);
        Assert.False(clock.IsStarted());
        Assert.Equal(120f, clock.GetRestTime());
    }

    [Fact]
    public void TimeAttackClockExpiresAtZero()
    {
        TimeAttackContext clock = TimeAttackContext.Instance;
        clock.StartTimeAttack(1f, 1f);
        Assert.False(clock.IsTimeExpired());

        Engine.RunSeconds(1.5f);

        Assert.True(clock.IsTimeExpired());
        Assert.Equal(0f, clock.GetRestTime());
    }
}

// The social jobs after a real login: one player brought into the village against the servers stand-in
// (SocialPlay), each job opened through the handler a player's tap calls, and closed again.
[Collection("Engine")]
public class SocialJobsTests : IClassFixture<SocialPlay>
{
    readonly SocialPlay _play;

    public SocialJobsTests(SocialPlay play) { _play = play; }

    // Chat: a line said on the channel reaches the other player; the other's whisper shows, and is answered.
    [Fact]
    public void ChatAndWhisperGoThroughTheCommunityServer()
    {
        using (var buddy = new OtherPlayer(_play.BuddyCsn))
        {
            Command("send Menu_Top(Clone) onButtonChat");
            Until(() => Shown("Menu_Chatting(Clone)/_chatSendButton"), "the chat");
            Engine.RunSeconds(3f);   // the chat takes a line each 3 seconds
            Type("Menu_Chatting(Clone)/_chatContentField", "hello");
            Command("send Menu_Chatting(Clone) onChatSendButton");
            Until(() => Shown("_chatList/_chatItemPrefab(Clone)/_leftChatting/_text: hello"), "the line said");
            Assert.Equal("hello", buddy.Read<ChatNoti>().message);

            buddy.Send(MessageId.COMM_CHAT_REQ_2, new ChatReq2 { category = ChatType.PRIVATE, targetCsn = JDGameData.GetSelCharNo(), message = "psst" });
            Command("send Menu_Chatting(Clone) onChatWhisperButton");
            Until(() => Shown("_chatItemPrefab(Clone)/_rightChatting/_text: psst"), "the whisper");
            Engine.RunSeconds(3f);   // the chat takes a line each 3 seconds
            Type("Menu_Chatting(Clone)/_chatContentField", "hi Buddy");
            Command("send Menu_Chatting(Clone) onChatSendButton");
            ChatNoti whisper = buddy.Read<ChatNoti>();
            Assert.Equal(ChatType.PRIVATE, whisper.category);
            Assert.Equal("hi Buddy", whisper.message);
        }
        BackToVillage();
    }

    // Tutorial: the village's first tutorial, read on the way in (SocialPlay), is cleared.
    [Fact]
    public void VillageTutorialIsClearedOnceRead()
    {
        Assert.True(Tutorial.Tutorial.IsCleared(1));
    }

    // Friends and inspect: a recommended player's details, and a friend request sent from them; the other's
    // request accepted, a friend point sent to the new friend, and the friend deleted.
    [Fact]
    public void FriendsAreRequestedAcceptedGivenAPointAndDeleted()
    {
        using (var buddy = new OtherPlayer(_play.BuddyCsn))
        {
            Command("send Game_Village(Clone) onCommunityShortcut");
            Until(() => Shown("Dialog_Community(Clone)/_tabFriendContent/_tfFriendCount"), "the community dialog");
            Command("send Dialog_Community(Clone) onTabManage");
            Until(() => Shown("_tmRecommendItemPrefab(Clone)/_charName: Buddy"), "the recommended player");
            Assert.False(Shown("_tfFriendCount") || Shown("_tiInvitedCount"));   // only the manage tab's own parts
            Command("send Dialog_Community(Clone)/_tabManageContent/_tmRecommendList/_tmRecommendItemPrefab(Clone) onRecommendClick");
            Until(() => Shown("Dialog_CharDetail(Clone)/_nameValue: Buddy"), "the player's details");
            Command("send Dialog_CharDetail(Clone) onFriendButton");
            Until(() => Shown("Dialog_Background_Classic(Clone)/_TitleText: Notice"), "the request sent");
            buddy.Send(MessageId.COMM_GET_FRIENDS_LIST_REQ, new GetFriendsListReq());
            Assert.Contains(buddy.Read<GetFriendsListAns>().friendsReq, f => f.charName == "Player");
            TapDialog("Notice", 0);
            Type("Dialog_Community(Clone)/_tabFindField", "Player");
            Command("send Dialog_Community(Clone) onSearchName");
            Until(() => Shown("Dialog_CharDetail(Clone)/_nameValue: Player"), "one's own details");
            Command("send Dialog_CharDetail(Clone) onFriendButton");
            Until(() => Shown("_ContentText: The request is not valid."), "a request to oneself refused");
            BackToVillage();

            buddy.Send(MessageId.COMM_CREATE_FRIEND_REQ, new CreateFriendReq { charName = "Player" });
            buddy.Read<CreateFriendAns>();
            Engine.RunSeconds(5f);   // the friend list is asked for at most each 5 seconds
            Command("send Game_Village(Clone) onCommunityShortcut");
            Until(() => Shown("Dialog_Community(Clone)/_tabFriendContent/_tfFriendCount"), "the community dialog");
            Command("send Dialog_Community(Clone) onTabManage");
            Until(() => Shown("_tmRequestItemPrefab(Clone)/_charName: Buddy"), "the other's request");
            Assert.False(Shown("_tmRequestItemPrefab(Clone)/_charName: Player"));   // nor one's own
            Command("send Dialog_Community(Clone)/_tabManageContent/_tmRequestList/_tmRequestItemPrefab(Clone) onRequestYesClick");
            Command("send Dialog_Community(Clone) onTabFriend");
            Until(() => Shown("_tfFriendItemPrefab(Clone)/_charName: Buddy"), "the new friend");
            Assert.False(Shown("_tiInvitedCount"));   // not the invite tab's count
            Command("send Dialog_Community(Clone)/_tabFriendContent/_tfFriendList/_tfFriendItemPrefab(Clone) onHeartClick");
            Until(() => Shown("Dialog_Community(Clone)/_titleHeartCount: 10"), "the friend point");
            // the list asked again keeps the heart's 24 hours
            BackToVillage();
            Engine.RunSeconds(5f);   // the friend list is asked for at most each 5 seconds
            float asked = CommClient.Instance.LastFriendListUpdateTime;
            Command("send Game_Village(Clone) onCommunityShortcut");
            Until(() => CommClient.Instance.LastFriendListUpdateTime > asked && Shown("_tfFriendItemPrefab(Clone)/_charName: Buddy") && !UIManager.instance.blockInput, "the friend list again");
            Assert.True(Shown("_tfFriendItemPrefab(Clone)/_heartTime: 23:59"));

            Command("send Dialog_Community(Clone)/_tabFriendContent/_tfFriendList/_tfFriendItemPrefab(Clone) onFriendInfoClick");
            Command("tap Dialog_Community(Clone)/_dialogPopup/_menuButtons[2]");
            Until(() => Shown("Dialog_Background_Classic(Clone)/_TitleText: Remove friend"), "the delete dialog");
            TapDialog("Remove friend", 1);
            Until(() => CommClient.Instance.GetFriendsList().Count == 0 && !Shown("_tfFriendItemPrefab(Clone)/_charName: Buddy"), "the friend deleted");
            buddy.Send(MessageId.COMM_GET_FRIENDS_LIST_REQ, new GetFriendsListReq());
            Assert.Empty(buddy.Read<GetFriendsListAns>().friends);
        }
        BackToVillage();
    }

    // Friends: the community dialog's name search shows that character's details from the server.
    [Fact]
    public void CommunitySearchShowsTheCharactersDetails()
    {
        Command("send Game_Village(Clone) onCommunityShortcut");
        Until(() => Shown("Dialog_Community(Clone)/_tabFriendContent/_tfFriendCount"), "the community dialog");
        Type("Dialog_Community(Clone)/_tabFindField", "Player");
        Command("send Dialog_Community(Clone) onSearchName");
        Until(() => Shown("Dialog_CharDetail(Clone)/_nameValue: Player") && Shown("Dialog_CharDetail(Clone)/_classNameValue: Warrior"), "the character's details");
        // its attack with its set items' bonuses (CharDetailAns.setItemInfos), as this player's own stats count it
        Assert.True(Shown("Dialog_CharDetail(Clone)/_attackValue: " + Mathf.RoundToInt(JDGameData.CharStat.DamagePerSecond)));
        BackToVillage();
    }

    // Friends: a search for a name that no one has says the player was not found, and its OK leaves the game running.
    [Fact]
    public void CommunitySearchForANameNoOneHasSaysSoAndTheGameGoesOn()
    {
        Command("send Game_Village(Clone) onCommunityShortcut");
        Until(() => Shown("Dialog_Community(Clone)/_tabFriendContent/_tfFriendCount"), "the community dialog");
        Type("Dialog_Community(Clone)/_tabFindField", "Nobody");
        Command("send Dialog_Community(Clone) onSearchName");
        Until(() => Shown("_ContentText: The player was not found.") && !UIManager.instance.blockInput, "the player not found");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        Engine.RunFrames(10);
        Assert.False(Engine.HasQuit);
        BackToVillage();
    }

    // Guild: a free name checked and the guild bought with gold; the other player invited from their details
    // and joining; the notice saved, the day's attendance and its reward taken, and the emblem's chosen colours saved (a member's
    // ranking row carries it); the member's details then show the guild.
    [Fact]
    public void GuildIsCreatedJoinedNoticedAttendedAndGivenAnEmblem()
    {
        using (var buddy = new OtherPlayer(_play.BuddyCsn))
        {
            Command("send Game_Village(Clone) onGuildShortcut");
            Until(() => Shown("Dialog_Guild(Clone)/_gbActionButton/spriteText: Create a guild"), "the guild dialog");
            Command("send Dialog_Guild(Clone) OnGuildAction");
            Until(() => Shown("_guildCreateContent/_gcCheckDupText: Check the name first."), "the create dialog");
            Type("_guildCreateContent/_gcNameField", "Knights");
            Command("send Dialog_Guild(Clone) OnCreateGuildCheckButton");
            Until(() => Shown("_guildCreateContent/_gcCheckDupText: This guild name is available."), "the name checked");
            TapDialog("Create a guild", 1);
            Until(() => Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Player"), "the guild created");
            Until(() => Shown("Dialog_Guild(Clone)/_gbMemberCount: 1/30"), "the guild's size and limit");
            GuildDialogController made = Object.FindObjectOfType(typeof(GuildDialogController)) as GuildDialogController;
            Assert.True(made._gbTowerEnterButton.controlIsEnabled && made._gbTowerManageButton.controlIsEnabled, "the tower's buttons, the guild made in the window opened without one");
            Assert.True(Shown("Menu_Top(Clone)/_goldButton/spriteText: 1000"));
            TapDialog("Create a guild", 0);
            BackToVillage();

            Command("send Game_Village(Clone) onCommunityShortcut");
            Until(() => Shown("Dialog_Community(Clone)/_tabFriendContent/_tfFriendCount"), "the community dialog");
            Type("Dialog_Community(Clone)/_tabFindField", "Buddy");
            Command("send Dialog_Community(Clone) onSearchName");
            Until(() => Shown("Dialog_CharDetail(Clone)/_nameValue: Buddy"), "the player's details");
            Command("send Dialog_CharDetail(Clone) onGuildButton");
            Until(() => Shown("Dialog_Background_Classic(Clone)/_TitleText: Notice"), "the invitation sent");
            TapDialog("Notice", 0);
            BackToVillage();
            buddy.Send(MessageId.COMM_GET_FRIENDS_LIST_REQ, new GetFriendsListReq());
            uint gsn = Assert.Single(buddy.Read<GetFriendsListAns>().guildsReq).gsn;
            buddy.Send(MessageId.COMM_ACCEPT_INVITE_GUILD_REQ, new AcceptInviteGuildReq { gsn = gsn, accept = true });
            buddy.Read<AcceptInviteGuildAns>();

            Command("send Game_Village(Clone) onGuildShortcut");
            Until(() => Shown("_tgMemberItemPrefab(Clone)/_charName: Buddy") && Shown("Dialog_Guild(Clone)/_tgMemberCount: 2/30"), "the new member");
            Command("send Dialog_Guild(Clone) OnTabNotice");
            Type("Dialog_Guild(Clone)/_tnNoticeTextField", "Meet at noon");
            Command("send Dialog_Guild(Clone) OnNoticeSave");
            Until(() => Shown("Dialog_Guild(Clone)/_tnNotice: Meet at noon"), "the notice saved");

            GuildDialogController guild = Object.FindObjectOfType(typeof(GuildDialogController)) as GuildDialogController;
            Command("send Dialog_Guild(Clone) OnTabGuild");
            Engine.RunSeconds(1f);   // the member list is asked for at most each second
            Command("send Dialog_Guild(Clone) OnAttendGuild");
            Until(() => Shown("_tgMemberItemPrefab(Clone)/_charDesc: Checked in") && guild._tgAttendanceRewardButton.controlIsEnabled, "the attendance");
            Engine.RunSeconds(1f);
            uint mails = JDGameData.MailCount;
            Command("send Dialog_Guild(Clone) OnRewardGuildAttendance");
            Until(() => !guild._tgAttendanceRewardButton.controlIsEnabled, "the attendance reward");
            Until(() => JDGameData.MailCount == mails + 1, "the reward's mail counted at once");
            // The reward list: the gold the reward pays by the members checked in (today one: this player's row), closed by its own button.
            Command("send Dialog_Guild(Clone) OnRewardList");
            Until(() => Shown("_ardRewardListPrefab(Clone)/_rankText: 2") && Shown("_ardRewardListPrefab(Clone)/_valuableText: 2000") && !UIManager.instance.blockInput, "the reward's tiers");
            TapDialog("Attendance rewards", 0);
            Until(() => guild._attendanceRewardDialogContent.DB == null, "the reward list closed");
            Assert.DoesNotContain(Engine.ScreenTexts(), t => t.Contains("_ardCountTitle") || t.Contains("_ardRewardTitle") || t.Contains("_ardRewardListPrefab"));

            Command("send Dialog_Guild(Clone) OnEmblemEditDialog");
            Until(() => guild._emblemEditDialogContent.activeInHierarchy && !UIManager.instance.blockInput, "the emblem editor");
            // the panels named by their index, a colour one more: icon "5" (colour 6), background "2" (colour 3)
            Command("tap Dialog_Guild(Clone)/5#1");
            Command("tap Dialog_Guild(Clone)/2#2");
            // the emblem icon: row 3/4's bottom panel chooses icon 4
            Assert.True(Engine.Tap(Object.FindObjectsOfType<GuildEmblemListContainer>().Single(r => r.IconNumber == 3)._bottomPanel.gameObject));
            Assert.True(guild._eedSaveButton.controlIsEnabled);
            Command("send Dialog_Guild(Clone) OnEmblemSave");
            Until(() => !guild._emblemEditDialogContent.activeInHierarchy, "the emblem saved");
            Assert.DoesNotContain(Engine.ScreenTexts(), t => new[] { "_eedRefreshButton", "_eedSaveButton", "_eedIconTypeTitle", "_eedBGColorTitle", "_eedIconColorTitle" }.Any(t.Contains));
            Command("send Dialog_Guild(Clone) OnGuildTowerJoin");
            Until(() => Shown("_tgPlugButton/spriteText: Joining"), "the tower's entry set");

            buddy.Send(MessageId.COMM_GET_GUILD_MEMBER_LIST_REQ, new GetGuildMemberListReq { gsn = gsn });
            GetGuildMemberListAns list = buddy.Read<GetGuildMemberListAns>();
            Assert.Equal("Meet at noon", list.guildInfo.notice);
            Assert.Equal(3u, list.guildInfo.markBGColor);
            Assert.Equal(6u, list.guildInfo.markColor);
            Assert.Equal(4u, list.guildInfo.markType);
            Assert.Equal(1u, list.guildInfo.towerJoin);
            GuildMemberInfo player = list.members.Single(m => m.charName == "Player").guildMemberInfo;
            Assert.True(player.attendanceTime != 0 && player.rewardRecvTime != 0);
            // a member's row in a character ranking carries its guild's emblem
            buddy.Send(MessageId.GAME_RANK_RANGE_REQ, new obritia.Game.RankRangeReq { rankType = (uint)RankType.RT_DEATH, reqMyRank = true });
            obritia.Game.RankInfo row = buddy.Read<obritia.Game.RankRangeAns>().myRank;
            Assert.Equal(3u, row.markBGColor);
            Assert.Equal(6u, row.markColor);
        }
        BackToVillage();
        // The member's details show its guild, so the master's guild button invites it no more (CharDetailAns.charInfo's gsn).
        Command("send Game_Village(Clone) onCommunityShortcut");
        Until(() => Shown("Dialog_Community(Clone)/_tabFriendContent/_tfFriendCount"), "the community dialog");
        Type("Dialog_Community(Clone)/_tabFindField", "Buddy");
        Command("send Dialog_Community(Clone) onSearchName");
        Until(() => Shown("Dialog_CharDetail(Clone)/_guildNameValue: Knights"), "the member's guild in its details");
        Assert.False(Object.FindObjectOfType<CharDetailDialogController>()._guildButton.controlIsEnabled);
        BackToVillage();

        // The guild's tower: its management gives gold toward the first floor's next level (UpgradeGuildTowerAns);
        // its lobby shows the ranking, its start the floors (GuildTowerInfoAns), and a floor entered holds the server's mob, whose
        // death by the player's hits clears it (GuildTowerEndNoti): its result with the clear's gold, the floor's HP its score, back to the lobby. The guild's
        // info asked again keeps its tower entry.
        var kept = JDGameData.GetGuildInfo();
        Engine.RunSeconds(1f);   // the member list is asked for at most each second
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => JDGameData.GetGuildInfo() != kept && Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Player") && Shown("_tgPlugButton/spriteText: Joining"), "the guild dialog, its tower entry");
        Command("send Dialog_Guild(Clone) OnGuildTowerManage");
        Until(() => Shown("Dialog_GuildTowerUpgrade(Clone)/_towerLevelValue: Lv.1") && !UIManager.instance.blockInput, "the tower's management");
        Assert.True(Shown("Dialog_GuildTowerUpgrade(Clone)/_towerHPValue: HP : +20%"), "the level's HP bonus, a plain percent");
        Command("send Dialog_GuildTowerUpgrade(Clone) OnItemPlus_01");
        Command("send Dialog_GuildTowerUpgrade(Clone) OnUpgradeTower");
        TapDialog("Upgrade", 1);
        Until(() => Shown("_upgradeItems[0]._upgradeCurrentCost: 1000") && Shown("Menu_Top(Clone)/_goldButton/spriteText: 0"), "the gold given");
        BackToVillage();

        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Player"), "the guild dialog");
        Command("send Dialog_Guild(Clone) OnGuildTowerEnter");
        Until(() => Shown("Menu_GuildTower(Clone)/_guildtowerRankItems[5].GuildNameValue: Knights") && !UIManager.instance.blockInput, "the tower's ranking");
        Command("send Menu_GuildTower(Clone) OnStartButton");
        Until(() => Shown("Menu_GuildTowerList(Clone)/_defenderName: Player"), "the tower's floors");
        FloorReadsFull();   // the new floor
        Command("send Menu_GuildTowerList(Clone) OnStartGuildTower");
        FloorStarted(() => JDConfig.Instance.IsTower());
        DungeonTests.FightFloor();
        GameTowerResultDialogController result = null;
        Until(() => (result = Object.FindObjectOfType<GameTowerResultDialogController>()) != null && result._closeButton.controlIsEnabled
            && Shown("Game_Dialog_Tower_Result(Clone)/_itemEntries[0].ItemName: 100 "), "the tower's result, the clear's gold");
        Assert.True(Shown("Game_Dialog_Tower_Result(Clone)/_scoreReceived: 900"), "the clear's score: the floor's whole HP (its mob's)");
        Command("send Game_Dialog_Tower_Result(Clone) onCloseButton");
        Until(() => Shown("Menu_GuildTower(Clone)/_guildtowerRankItems[5].GuildNameValue: Knights"), "back in the tower's lobby");
        // A floor given up falls: its result counts the HP its mob lost (none without a hit), and its points none. The entry took one of the day's free ones.
        Command("send Menu_GuildTower(Clone) OnStartButton");
        Until(() => Shown("Menu_GuildTowerList(Clone)/_defenderName: Player") && Shown("_buttonGTEnter/spriteText: Enter (4 left today)"), "the tower's floors, an entry fewer left today");
        Command("send Menu_GuildTowerList(Clone) OnStartGuildTower");
        FloorStarted(() => JDConfig.Instance.IsTower());
        PauseAnd("Game_Dialog_Labyrinth_Resurrect(Clone) onExit");
        Until(() => (result = Object.FindObjectOfType<GameTowerResultDialogController>()) != null && result._closeButton.controlIsEnabled, "the given-up floor's result");
        Assert.True(Shown("Game_Dialog_Tower_Result(Clone)/_scoreReceived: 0"), "the give-up's score: the HP lost, none without a hit");
        Until(() => Shown("Menu_GuildTower(Clone)/_guildtowerRankItems[5].GuildNameValue: Knights")
            || (Shown("Game_Dialog_Tower_Result(Clone)") && !Engine.Command("send Game_Dialog_Tower_Result(Clone) onCloseButton")), "back in the tower's lobby");
        BackToVillage();
        // The contribution's attacks rank the members' tower points (the floors' scores), its donations what each member gave.
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Player"), "the guild dialog");
        Command("send Dialog_Guild(Clone) OnGuildContribute");
        Until(() => Shown("Menu_GuildTower(Clone)/_guildtowerRankItems[0].TPValue: 900"), "the contribution's attacks");
        Command("send Menu_GuildTower(Clone) OnTabGuildUpgradeDonation");
        Until(() => Shown("_guildtowerRankItems[0].GuildNameValue: Player") && Shown("_guildtowerRankItems[0].TPValue: 1000"), "the contribution's donations");
        BackToVillage();
        // The player gone from the guild (from another device) while the tower's management is open: the upgrade and the
        // tower's info asked again fail, each said, and the spinner goes with them.
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Player"), "the guild dialog");
        Command("send Dialog_Guild(Clone) OnGuildTowerManage");
        Until(() => Shown("Dialog_GuildTowerUpgrade(Clone)/_towerLevelValue") && !UIManager.instance.blockInput, "the tower's management");
        using (var me = new OtherPlayer(JDGameData.GetSelCharNo()))
        {
            me.Send(MessageId.COMM_DELETE_GUILD_MEMBER_REQ, new DeleteGuildMemberReq { csn = JDGameData.GetSelCharNo() });
            me.Read<DeleteGuildMemberAns>();
        }
        Command("send Dialog_GuildTowerUpgrade(Clone) OnUpgradeTower");
        TapDialog("Upgrade", 1);
        Until(() => Engine.ScreenTexts().Count(t => t.Contains("_ContentText: It was not found.")) == 2, "both failures said");
        Assert.False(TorchSpinner.Instance.IsSpinnerOn(), "the spinner gone with them");
        BackToVillage();
    }

    // Dialog frames: the community and the guild open in their own frames, titled, with their one close button; the guild's
    // action dialog (its create with the prices, or its dismiss) takes its texts when cancelled, and a one-button dialog in
    // the frame it leaves shows no price of it.
    [Fact]
    public void DialogsOpenInTheirOwnFramesAndTakeTheirTextsWhenClosed()
    {
        Command("send Game_Village(Clone) onCommunityShortcut");
        Until(() => Shown("Dialog_Background_Square(Clone)/_TitleText: Community") && Shown("Dialog_Background_Square(Clone)/_buttons[0].Button/spriteText: Close"), "the community's frame");
        Assert.False(Shown("Dialog_Background_Square(Clone)/_buttons[1].Button"));
        Assert.False(Shown("_guildCreateContent"));   // the guild's create dialog, not opened
        BackToVillage();
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Background_Square(Clone)/_TitleText: Guild") && Shown("Dialog_Background_Square(Clone)/_buttons[0].Button/spriteText: Close"), "the guild's frame");
        Assert.False(Shown("Dialog_Background_Square(Clone)/_buttons[1].Button"));
        Command("send Dialog_Guild(Clone) OnGuildAction");
        Until(() => (Shown("_gcDescText: ") || Shown("_gdContentText: ")) && !UIManager.instance.blockInput, "the guild's action dialog");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        Until(() => !Shown("_gcDescText") && !Shown("_gdContentText"), "the action's texts gone with it");
        BackToVillage();
        Command("send Game_Village(Clone) onCommunityShortcut");
        Type("Dialog_Community(Clone)/_tabFindField", "Nobody");
        Command("send Dialog_Community(Clone) onSearchName");
        Until(() => Shown("_ContentText: The player was not found."), "a one-button dialog");
        Assert.DoesNotContain(Engine.ScreenTexts(), t => t.Contains("Dialog_Background_Classic(Clone)/") && t.Contains("ValueText"));
        Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        BackToVillage();
    }

    /// <summary>The other player invites this one to a boss raid room.</summary>
    void InviteFrom(OtherPlayer buddy)
    {
        buddy.Send(MessageId.COMM_INVITE_CHAR_REQ, new InviteCharReq
        {
            senderCsn = _play.BuddyCsn, senderName = "Buddy", senderServerNo = 1, targetCsn = JDGameData.GetSelCharNo(),
            gameType = (uint)obritia.Game.RoomType.BossRaidType, roomNo = 5,
        });
        buddy.Read<InviteCharAns>();
    }

    // Game invites: the other player's invitation shows who sends it, and denying it answers them.
    [Fact]
    public void GameInvitationIsShownAndDenied()
    {
        using (var buddy = new OtherPlayer(_play.BuddyCsn))
        {
            InviteFrom(buddy);
            Until(() => Shown("Dialog_GameInvite(Clone)/_txtCharName: Buddy"), "the invitation");
            TapDialog("Game invitation", 0);
            InviteCharNoti answer = buddy.Read<InviteCharNoti>();
            Assert.False(answer.accept);
            Assert.Equal(JDGameData.GetSelCharNo(), answer.targetCsn);
            Assert.False(Shown("Dialog_GameInvite(Clone)"));
        }
        BackToVillage();
    }

    // Settings: the chat switch is sent to the community server when the dialog closes, and its answer kept;
    // a sound level is kept in the prefs, and the credits open.
    [Fact]
    public void SettingsAreKeptAndTheCreditsOpen()
    {
        foreach (bool on in new[] { false, true })
        {
            Command("send Menu_Top(Clone) onButtonSetting");
            Until(() => Shown("Dialog_Setting(Clone)/_taAccountInfo"), "the settings");
            Command("send Dialog_Setting(Clone) " + (on ? "onTCCOnButton" : "onTCCOffButton"));
            Command("tap Dialog_Background_Square(Clone)/_buttons[0].Button");
            Until(() => !Shown("Dialog_Setting(Clone)"), "the settings closed");
            Assert.Equal(on, JDGameData.Settings_ShowChat);
        }

        Command("send Menu_Top(Clone) onButtonSetting");
        Until(() => Shown("Dialog_Setting(Clone)/_taAccountInfo"), "the settings");
        Command("send Dialog_Setting(Clone) onTGBLowButton");
        Command("send Dialog_Setting(Clone) onTGCreditsButton");
        Until(() => Shown("_TitleText: Staff Roll"), "the credits");
        BackToVillage();
        Assert.Equal(AudioManager.VolumeType.TYPE_OFF, JDGameData.Settings_BgSound);
    }

    // Chat: a tap on a name in the chat opens its menu, whose whisper entry makes that player the whisper's target; a line said on another
    // channel (7) doesn't reach this player's, one said on the same channel does.
    [Fact]
    public void ChatNameMenuShowsThePlayerAndALineStaysOnItsChannel()
    {
        using (var buddy = new OtherPlayer(_play.BuddyCsn))
        {
            Command("send Menu_Top(Clone) onButtonChat");
            Until(() => Shown("Menu_Chatting(Clone)/_chatSendButton"), "the chat");
            buddy.Send(MessageId.COMM_CHAT_REQ, new ChatReq { category = ChatType.ALL, message = "on one" });
            Until(() => Shown("_chatItemPrefab(Clone)/_rightChatting/_text: on one"), "the line on channel 1");
            ChattingChatItemContainer said = Object.FindObjectsOfType(typeof(ChattingChatItemContainer)).Cast<ChattingChatItemContainer>()
                .Last(c => c.gameObject.activeInHierarchy && c.GetComponentsInChildren<SpriteText>().Any(t => t.Text == "on one"));
            said.SendMessage("onClickName");
            Until(() => Shown("Menu_Chatting(Clone)/_chatUserMenu/_menuButtons[0]/spriteText: Whisper"), "the name's menu");
            Command("tap Menu_Chatting(Clone)/_chatUserMenu/_menuButtons[0]");
            Until(() => CommClient.Instance.GetLastWhisperTarget()?.csn == _play.BuddyCsn, "the whisper's target");
            BackToVillage();

            buddy.Send(MessageId.COMM_CHANGE_CHAT_CHANNEL_REQ, new ChangeChatChannelReq { channelNo = 7 });
            buddy.Read<ChangeChatChannelAns>();
            buddy.Send(MessageId.COMM_CHAT_REQ, new ChatReq { category = ChatType.ALL, message = "on seven" });
            buddy.Send(MessageId.COMM_CHANGE_CHAT_CHANNEL_REQ, new ChangeChatChannelReq { channelNo = 1 });
            buddy.Read<ChangeChatChannelAns>();
            buddy.Send(MessageId.COMM_CHAT_REQ, new ChatReq { category = ChatType.ALL, message = "back on one" });
            Command("send Menu_Top(Clone) onButtonChat");
            Until(() => Shown("_chatItemPrefab(Clone)/_rightChatting/_text: back on one"), "the line back on channel 1");
            Assert.False(Shown("_text: on seven"));
        }
        BackToVillage();
    }

    // Game invites: the received invitation counts its time down and closes at its end.
    [Fact]
    public void GameInvitationCountsDownAndClosesAtItsEnd()
    {
        using (var buddy = new OtherPlayer(_play.BuddyCsn))
        {
            InviteFrom(buddy);
            Until(() => Shown("Dialog_GameInvite(Clone)/_txtRestTime: 14s left"), "the time left counting");
            Until(() => !Shown("Dialog_GameInvite(Clone)"), "the invitation closed at its end");
        }
        BackToVillage();
    }

    // Mailbox: receiving all of it empties the village's mail count.
    [Fact]
    public void MailboxReceiveAllEmptiesTheVillagesCount()
    {
        Until(() => Shown("Game_Village(Clone)/_mailboxShortcut.NoticeIcon/_mailboxShortcut.NoticeCount"), "the village's mail count");
        Command("send Game_Village(Clone) onMailboxShortcut");
        Until(() => Shown("Dialog_Mailbox(Clone)/_contentList/_contentPrefab(Clone)") && !UIManager.instance.blockInput, "the mails");
        Assert.True(Shown(": Login bonus") && Shown("_timerText: 6d 23h left"));   // each row's text and time left
        Command("send Dialog_Mailbox(Clone) onReceiveAllButton");
        Until(() => Shown("Dialog_Mailbox(Clone)/_capacityText: 0/50"), "the mails received");
        BackToVillage();
        Assert.False(Shown("_mailboxShortcut.NoticeCount"));
        Assert.Equal(0u, JDGameData.MailCount);
    }
}

// The guild's master: a character of its own (Ranker), brought into the village as the social tests' player is; its
// other player, RankerPal, is the member.
public sealed class GuildRanksPlay : System.IDisposable
{
    readonly SocialPlay _play = new SocialPlay("Ranker");
    public uint PalCsn { get { return _play.BuddyCsn; } }
    public void Dispose() { _play.Dispose(); }
}

// The guild master's jobs on a member and on the guild's tower, from the guild dialog.
[Collection("Engine")]
public class GuildRanksTests : IClassFixture<GuildRanksPlay>
{
    readonly GuildRanksPlay _play;

    public GuildRanksTests(GuildRanksPlay play) { _play = play; }

    /// <summary>This player's guild (made once, from the guild dialog), with the other player invited into it.</summary>
    static uint Guild(OtherPlayer pal)
    {
        if (!JDGameData.IsGuildMember()) MakeGuild("Rankers");
        uint gsn = JDGameData.GetGuildInfo().gsn;
        using (var me = new OtherPlayer(JDGameData.GetSelCharNo()))
        {
            me.Send(MessageId.COMM_INVITE_GUILD_MEMBER_REQ, new InviteGuildMemberReq { charName = "RankerPal" });
            me.Read<InviteGuildMemberAns>();
        }
        pal.Send(MessageId.COMM_ACCEPT_INVITE_GUILD_REQ, new AcceptInviteGuildReq { gsn = gsn, accept = true });
        pal.Read<AcceptInviteGuildAns>();
        return gsn;
    }

    /// <summary>The other player's rank as the server lists the guild's members, or null once out of it.</summary>
    static string RankOf(OtherPlayer pal, uint gsn)
    {
        pal.Send(MessageId.COMM_GET_GUILD_MEMBER_LIST_REQ, new GetGuildMemberListReq { gsn = gsn });
        return pal.Read<GetGuildMemberListAns>().members.FirstOrDefault(m => m.charName == "RankerPal")?.guildMemberInfo.authLevel;
    }

    /// <summary>Taps the member's row, then the entry of its menu with that text.</summary>
    static void MemberMenu(string entry)
    {
        Engine.RunSeconds(1f);   // the member list is asked for at most each second
        Command("send Dialog_Guild(Clone) OnTabNotice");
        Command("send Dialog_Guild(Clone) OnTabGuild");
        Until(() => Shown("_tgMemberItemPrefab(Clone)/_charName: RankerPal") && !UIManager.instance.blockInput, "the member's row");
        CommunityItemListContainer row = Object.FindObjectsOfType(typeof(CommunityItemListContainer)).Cast<CommunityItemListContainer>()
            .Last(c => c.gameObject.activeInHierarchy && c.InfoFriend?.charName == "RankerPal");
        row.SendMessage("onMemberInfoClick");
        GuildDialogController guild = row.GetComponentInParent<GuildDialogController>();   // the row's dialog (an earlier one may stay)
        Assert.True(Engine.Tap(guild._tgDialogPopup._menuButtons.Single(b => b.gameObject.activeSelf && b.Text == entry).gameObject));
    }

    // Guild: the master's menu on a member makes them vice master (ChangeGuildMemberAuthLevelReq), then sends them away
    // (DeleteGuildMemberReq); the member sees each.
    [Fact]
    public void GuildMemberIsMadeViceMasterAndSentAway()
    {
        using (var pal = new OtherPlayer(_play.PalCsn))
        {
            uint gsn = Guild(pal);
            Command("send Game_Village(Clone) onGuildShortcut");
            MemberMenu("Make sub-master");
            Until(() => Shown("_TitleText: Make sub-master") && !UIManager.instance.blockInput, "the rank's confirm");
            TapDialog("Make sub-master", 1);
            Until(() => !UIManager.instance.blockInput && RankOf(pal, gsn) == "V", "the vice master");

            MemberMenu("Remove member");
            Until(() => Shown("_TitleText: Remove member") && !UIManager.instance.blockInput, "the send-away's confirm");
            TapDialog("Remove member", 1);
            Until(() => !Shown("_tgMemberItemPrefab(Clone)/_charName: RankerPal"), "the member gone");
            Assert.Null(RankOf(pal, gsn));
        }
        BackToVillage();
    }

    // Guild tower: a floor another member gave up has fallen; the master's management repairs it (RepairGuildTowerReq),
    // (its free one the master's today), and the guild dialog's contribution opens the tower's contribution menu: its attacks rank the members by their tower
    // floors' scores, its donations by what they gave; the tower's guild ranking ranks the guilds by their members' attack points.
    [Fact]
    public void FallenTowerFloorIsRepairedAndTheContributionOpens()
    {
        using (var pal = new OtherPlayer(_play.PalCsn))
        using (var member = new OtherPlayer("TowerMember", 1))
        {
            uint gsn = Guild(pal);
            using (var me = new OtherPlayer(JDGameData.GetSelCharNo()))
            {
                me.Send(MessageId.COMM_INVITE_GUILD_MEMBER_REQ, new InviteGuildMemberReq { charName = "TowerMember" });
                me.Read<InviteGuildMemberAns>();
            }
            using (var comm = new OtherPlayer(member.Csn))
            {
                comm.Send(MessageId.COMM_ACCEPT_INVITE_GUILD_REQ, new AcceptInviteGuildReq { gsn = gsn, accept = true });
                comm.Read<AcceptInviteGuildAns>();
            }
            member.Send(MessageId.GUILD_TOWER_INFO_REQ, new obritia.Game.GuildTowerInfoReq());
            uint stage = member.Read<obritia.Game.GuildTowerInfoAns>().guildTowerInfos[0].stageIndex;
            member.Send(MessageId.UPGRADE_GUILD_TOWER_REQ, new obritia.Game.UpgradeGuildTowerReq { floor = 1, level = 1, mat1 = 900005, mat1Count = 500 });   // gold given
            member.Read<obritia.Game.UpgradeGuildTowerAns>();
            member.Send(MessageId.ENTER_ROOM_REQ, new obritia.Game.EnterRoomReq { type = obritia.Game.RoomType.GUILD_TOWER, levelIndex = stage });   // a floor cleared
            member.Read<obritia.Game.EnterRoomAns>();
            member.Send(MessageId.END_STAGE_REQ, new obritia.Game.EndStageReq { endType = obritia.Game.EndStageReq.EndType.Clear });
            member.Read<obritia.Game.EndStageAns>();
            pal.Send(MessageId.GAME_RANK_RANGE_REQ, new obritia.Game.RankRangeReq { rankType = (uint)RankType.RT_Tower_Guild, startRank = 1, endRank = 1 });
            obritia.Game.RankInfo top = pal.Read<obritia.Game.RankRangeAns>().infos[0];   // the guilds' ranking (the tower lobby's)
            Assert.True(top.guildName == "Rankers" && top.point == 900);   // the clear's score, the floor's HP
            member.Send(MessageId.ENTER_ROOM_REQ, new obritia.Game.EnterRoomReq { type = obritia.Game.RoomType.GUILD_TOWER, levelIndex = stage });
            member.Read<obritia.Game.EnterRoomAns>();
            member.Send(MessageId.LOAD_SCENE_COMPLETE_REQ, new obritia.Game.LoadSceneCompleteReq());   // a hit landed (300 HP, at the start level 30), then given up
            uint mob = member.Read<obritia.Game.SpawnObjectNoti>().objects[0].objectId;
            member.Send(MessageId.HIT_REQ, new obritia.Game.HitReq { objectId = member.Csn, targets = { new obritia.Game.HitReq.TargetInfo { objectId = mob } } });
            member.Read<obritia.Game.DamageNoti>();
            member.Send(MessageId.END_STAGE_REQ, new obritia.Game.EndStageReq { endType = obritia.Game.EndStageReq.EndType.Give });
            member.Read<obritia.Game.EndStageAns>();
        }
        // The member gone offline (its community connection closed) shows when it last was here.
        Engine.RunSeconds(1f);   // the member list is asked for at most each second
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Ranker") && Shown("_charStatus: 0 minutes ago"), "the guild dialog, the member's last time");
        Command("send Dialog_Guild(Clone) OnGuildTowerManage");
        GuildTowerUpgradeDialogController tower = null;
        Until(() => (tower = Object.FindObjectOfType<GuildTowerUpgradeDialogController>()) != null && tower._towerRestoreButton.controlIsEnabled && !UIManager.instance.blockInput, "the fallen floor");
        Command("send Dialog_GuildTowerUpgrade(Clone) OnRepairTower");
        Until(() => Shown("_TitleText: Repair") && !UIManager.instance.blockInput, "the repair's choices");
        Command("send Dialog_GuildTowerUpgrade(Clone) OnRepairTowerDefault");
        Until(() => Shown("_TitleText: Repair the tower") && !UIManager.instance.blockInput, "the repair's confirm");
        TapDialog("Repair the tower", 1);
        Until(() => !tower._towerRestoreButton.controlIsEnabled && !Shown("_TitleText: Repair"), "the floor repaired");
        BackToVillage();
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Ranker"), "the guild dialog");
        Command("send Dialog_Guild(Clone) OnGuildTowerEnter");
        Until(() => Shown("Menu_GuildTower(Clone)/_guildtowerRankItems[0].GuildNameValue") && !UIManager.instance.blockInput, "the tower's lobby");
        Command("send Menu_GuildTower(Clone) OnStartButton");
        Until(() => Shown("Menu_GuildTowerList(Clone)/_defenderName: Ranker"), "the tower's floors");
        FloorReadsFull();   // the repaired floor
        Assert.Equal(1, GuildTowerUpgradeDialogController.my_tower_recover_count);   // the day's free repair taken: the management offers it no more
        BackToVillage();

        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbGuildMasterValue: Ranker"), "the guild dialog");
        Command("send Dialog_Guild(Clone) OnGuildContribute");
        Until(() => Shown("Menu_GuildTower(Clone)/_titleText: Contribution"), "the contribution menu");
        Until(() => Shown("_guildtowerRankItems[0].GuildNameValue: TowerMember") && Shown("_guildtowerRankItems[0].TPValue: 1200"), "the attacks: the floor cleared, the give-up's hit");
        Command("send Menu_GuildTower(Clone) OnTabGuildUpgradeDonation");
        Until(() => Shown("_guildtowerRankItems[0].GuildNameValue: TowerMember") && Shown("_guildtowerRankItems[0].TPValue: 500"), "the donations: the gold given");
        BackToVillage();
    }
}
