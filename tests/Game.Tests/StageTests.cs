using PridaRix;
using UnityEngine;
using Xunit;
using static SocialPlay;

// The stages' player: a character of its own in the village, as the social tests' player is.
public sealed class StagePlay : System.IDisposable
{
    readonly SocialPlay _play = new SocialPlay("Stager");
    public void Dispose() { _play.Dispose(); }
}

// A stage and the dungeon floors played to their end from the village, against the servers stand-in.
[Collection("Engine")]
public class StageTests : IClassFixture<StagePlay>
{
    public StageTests(StagePlay play) { }

    // A won campaign stage: its result shows the stage's name, the time played (the stage room's timer), the loot and the
    // challenge's reward (the server's answer), its retry starts the stage again, and the next win's close goes back to the
    // village's stage menu.
    [Fact]
    public void WonStageShowsItsRewardsRetriesAndCloses()
    {
        GameSingleResultDialogController result = WinFirstStage();
        Assert.Equal("Frost Valley 1 cleared", result._stageTitle.Text);
        Assert.NotEqual(string.Format(TorchStringTable.Instance.GetString("result_clear_f"), 0, 0), result._clearTime.Text);
        Assert.True(result._rewards[0].Assigned && result._rewardPanel.activeSelf);
        Command("send Game_Dialog_Single_Result(Clone) onRetryButton");
        Until(() => !GameSingleResultDialogController.Showing() && GameObject.FindObjectOfType<TorchMobAIController>() != null, "the stage started again");
        result = Fight();
        Assert.False(result._rewards[0].Assigned);   // the challenge is rewarded once
        Command("send Game_Dialog_Single_Result(Clone) onCloseButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Shown("Menu_Stage(Clone)"), "back in the stage menu");
        BackToVillage();
    }

    // Pass tickets: the first stage, once cleared, is swept from its start dialog with one ticket, then with five; each shows the
    // server's loot (its drop's 25 gold a ticket) and exp (its mobs' 25 a ticket, Data/mobs.json; level 30 is below the top level)
    // and takes the tickets and the entry's energy the answer gives; with no ticket left the code's own check says so.
    [Fact]
    public void ClearedStageIsSweptWithOneAndFiveTickets()
    {
        if (JDGameData.GetSelCharStage(1, (uint)StageTable.Difficulty.Normal)?.grade > 0 != true)
        {
            WinFirstStage();
            Command("send Game_Dialog_Single_Result(Clone) onCloseButton");
            Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "back in the stage menu");
        }
        else
        {
            Command("send CampaignPortal MakeEnter");
            Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
        }
        Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[2].Button/_buttons[2].ValueText: 1/6") && !UIManager.instance.blockInput, "the stage dialog, six tickets");
        Command("send Menu_Stage(Clone) onDifficultyNormalButton");   // the dialog opens on the hardest difficulty open
        foreach (uint count in new uint[] { 1, 5 })
        {
            uint gold = JDGameData.Gold, energy = JDGameData.Energy, tickets = JDGameData.PassTicket, exp = JDGameData.Exp;
            TapDialog("", count == 1 ? 2 : 3);
            string title = null;   // "Rewards (n)", n the answer's reward entries
            Until(() => (title = System.Linq.Enumerable.LastOrDefault(System.Linq.Enumerable.Select(Object.FindObjectsOfType<DialogBackground>(), d => d._TitleText.Text), t => t.StartsWith("Rewards ("))) != null
                && Shown("Game_Dialog_Pass_Ticket_Single_Result(Clone)") && !UIManager.instance.blockInput, "the sweep's result");
            Assert.Equal(tickets - count, JDGameData.PassTicket);
            Assert.Equal(energy - 5 * count, JDGameData.Energy);
            Assert.Equal(gold + 25 * count, JDGameData.Gold);
            Assert.Equal(exp + 25 * count, JDGameData.Exp);   // the five's gain counts from the exp the one left on the server
            Assert.Equal((25 * count).ToString(), Object.FindObjectOfType<GamePassTicketResultDialogController>()._expUp.Text);
            Assert.DoesNotContain(Object.FindObjectOfType<GamePassTicketResultDialogController>().GetComponentsInChildren<Transform>(), t => t.name.StartsWith("_avatarPoint"));   // no costume worn, no point
            TapDialog(title, 0);
            Until(() => !DialogShown(title) && !UIManager.instance.blockInput, "the sweep's result closed");
        }
        Assert.True(Shown("_buttons[2].ValueText: 1/0"));
        TapDialog("", 2);
        Until(() => DialogShown("No pass tickets") && !UIManager.instance.blockInput, "no ticket left");
        TapDialog("No pass tickets", 0);
        TapDialog("", 0);
        Until(() => !UIManager.instance.blockInput, "the stage dialog closed");
        BackToVillage();
    }

    // Potions: the HUD's health potion, tapped once the stage's mob has hurt the player, heals it and its count drops, on the
    // button and in the bag; the auto button switches auto on and off; the stage is given up. With the health potions sold from
    // the bag, the stage dialog's buy (BuyItemAns) gives one for the gold its price shows.
    [Fact]
    public void PotionUsedInAStageHealsAndAutoSwitchesOnAndOff()
    {
        Command("send CampaignPortal MakeEnter");
        Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
        Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the stage dialog");
        Command("send Menu_Stage(Clone) onDifficultyNormalButton");   // the dialog opens on the hardest difficulty open
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => CampaignManager.Instance.TotalDamageFrom > 0 && ObjectManager.Instance.GetLocalPC() != null, "the mob's hit on the player");
        TorchPCLocalController pc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        uint potions = JDGameData.GetSelCharItem((uint)TorchItemDef.ItemID.Common_HP_Potion).stackCount;
        int onButton = CampaignManager.Instance.CurHpPotion;
        Assert.True(Shown("AnchorRT/UI_Potion_HP/spriteText: " + onButton));
        float hp = pc._currHP;
        Command("tap AnchorRT/UI_Potion_HP");
        Until(() => JDGameData.GetSelCharItem((uint)TorchItemDef.ItemID.Common_HP_Potion).stackCount == potions - 1, "the potion used");
        Assert.True(pc._currHP > hp);
        Assert.True(Shown("AnchorRT/UI_Potion_HP/spriteText: " + (onButton - 1)));
        // The HUD's auto button switches the player's auto control on (its behaviour enabled) and off.
        foreach (bool on in new[] { true, false })
        {
            Command("send UICamera OnBtnAuto");
            Assert.Equal(on, pc.IsAutoControl());
            Assert.Equal(on, pc.GetComponent<BehaviorDesigner.Runtime.Behavior>().enabled);
            Assert.Equal(on ? 1 : 0, UIRootController.Instance._btnAuto.TileIndex);   // its tile: active, normal
        }
        PauseAnd("Game_Dialog_Single_Resurrect(Clone) onExit");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && !Application.isLoadingLevel && Shown("Menu_Top(Clone)/_topShopButton"), "back in the village");
        BackToVillage();
        // The health potions sold from the bag, the stage dialog's buy takes the price it shows for one potion.
        Command("send Menu_Top(Clone) onButtonInven");
        Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue") && !UIManager.instance.blockInput, "the bag");
        BagTests.Tap(1700000);
        Command("send Menu_Inventory(Clone) OnButtonSell");
        Until(() => !UIManager.instance.blockInput, "the sell dialog");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => JDGameData.GetSelCharItem(1700000u) == null, "the potions sold");
        BackToVillage();
        Command("send CampaignPortal MakeEnter");
        Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
        Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
        Until(() => Shown("_sdItemBuyHPValue: 0/3") && !UIManager.instance.blockInput, "the stage dialog, no potion");
        uint gold = JDGameData.Gold;
        Command("send Menu_Stage(Clone) onBuyHPButton");
        Until(() => Shown("_sdItemBuyHPValue: 1/3") && JDGameData.Gold == gold - 50, "the potion bought");
        TapDialog("", 0);
        Until(() => !UIManager.instance.blockInput, "the stage dialog closed");
        BackToVillage();
    }

    // The stage room has one value under each name the code gives it: the entry's (RTYPE_STAGE), the answer's handling (PVE),
    // the config's (Single_Normal) and the loading screens' (RT_SINGLE_STAGE, ROOM_TYPE_SINGLE); so has the crack's, whose
    // loading screens name it RT_SINGLE_ERROR_SHORT (its tips) and the entry RTYPE_CRACK.
    [Fact]
    public void StageRoomIsOneValueUnderAllItsNames()
    {
        foreach (obritia.Game.RoomType name in new[] { obritia.Game.RoomType.PVE, obritia.Game.RoomType.Single_Normal, obritia.Game.RoomType.RT_SINGLE_STAGE, obritia.Game.RoomType.ROOM_TYPE_SINGLE })
            Assert.Equal(obritia.Game.RoomType.RTYPE_STAGE, name);
        Assert.Equal(obritia.Game.RoomType.RTYPE_CRACK, obritia.Game.RoomType.RT_SINGLE_ERROR_SHORT);
    }

    // The stage menu's second point starts its own stage (the table's stage 2, normal), whose mob falls and wins it; the win
    // opens the hard stage of the first point (the table's 151, after stage 2): the point's dialog opens on it, its start at the
    // hard stage's energy, and its hard button keeps it (no notice that stage 2 comes first); its drops (the table's two) show, a panel
    // each, and a drop's tap opens its info, which its close button closes; the dialog's close takes its texts off the screen.
    [Fact]
    public void SecondStageIsWonAndOpensTheHardStage()
    {
        if (JDGameData.GetSelCharStage(1, (uint)StageTable.Difficulty.Normal)?.grade > 0 != true)
        {
            WinFirstStage();
            Command("send Game_Dialog_Single_Result(Clone) onCloseButton");
        }
        else Command("send CampaignPortal MakeEnter");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[1].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
        Command("tap Menu_Stage(Clone)/_stages[0].Points[1].PointButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the second stage's dialog");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => JDConfig.Instance._levelIndex == 102, "the second stage");
        Assert.Equal("Frost Valley 2 cleared", Fight()._stageTitle.Text);
        Command("send Game_Dialog_Single_Result(Clone) onCloseButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "back in the stage menu");
        Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/_buttons[1].ValueText: 8") && !UIManager.instance.blockInput, "the first stage's dialog, on its hard stage");
        Command("send Menu_Stage(Clone) onDifficultyHardButton");
        Assert.False(DialogShown("Notice"));
        StageController menu = Object.FindObjectOfType<StageController>();
        foreach (var (i, name) in new[] { (0, "Short Sword"), (1, "Leather Cap") })
        {
            Assert.True(menu._sdAquirableItems[i].Panel.activeInHierarchy);
            Command("send Menu_Stage(Clone) onClearReward" + i);
            Until(() => Shown("Dialog_ItemReward(Clone)/_itemTitle: [#B4B4B4]" + name) && !UIManager.instance.blockInput, "the drop's info");
            Assert.True(Engine.Tap(Object.FindObjectOfType<ItemRewardDialogController>()._contentReward.DB._buttons[0].Button.gameObject));
            Until(() => !Shown("Dialog_ItemReward(Clone)/_itemTitle") && !UIManager.instance.blockInput, "the drop's info closed");
        }
        Assert.False(menu._sdAquirableItems[2].Panel.activeSelf);
        TapDialog("", 0);
        Until(() => !UIManager.instance.blockInput, "the stage dialog closed");
        Assert.DoesNotContain(Engine.ScreenTexts(), t => t.Contains("/_sd"));   // its texts went with it
        BackToVillage();
    }

    internal static bool DialogShown(string title)
    {
        return System.Linq.Enumerable.Any(Object.FindObjectsOfType<DialogBackground>(), d => d.gameObject.activeInHierarchy && d._TitleText.Text == title);
    }

    /// <summary>From the village: the campaign portal, the first stage's start, and the stage fought to its result.</summary>
    internal static GameSingleResultDialogController WinFirstStage()
    {
        Command("send CampaignPortal MakeEnter");
        Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
        Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the stage dialog");
        Command("send Menu_Stage(Clone) onDifficultyNormalButton");   // the dialog opens on the hardest difficulty open
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        return Fight();
    }

    /// <summary>The stage's mob hit with the first skill until it dies, its drop's name shown; its result shown to its end (close and retry enabled).</summary>
    internal static GameSingleResultDialogController Fight()
    {
        Until(() => GameObject.FindObjectOfType<TorchMobAIController>() != null, "the stage's mob");
        TorchMobAIController mob = GameObject.FindObjectOfType<TorchMobAIController>();
        string skill = Engine.PathOf(GameObject.FindObjectOfType<InGameInputController>().Skills[0].SkillButton.gameObject);
        int frame = 0;
        Until(() => (frame++ % 10 != 0 || Engine.Command("tap " + skill)) && mob._charState == TorchCharacterController.eCharState.e_Dead, "the mob's death");
        Until(() => Shown("_itemDisplayNamePrefab(Clone): 25 G"), "its drop's name (Data/drops.json)");
        GameSingleResultDialogController result = null;
        Until(() => (result = GameObject.FindObjectOfType<GameSingleResultDialogController>()) != null && result._closeButton.controlIsEnabled && result._retryButton.controlIsEnabled, "the result shown");
        return result;
    }
}

// A class other than the warrior: a Kunoichi made on the character screen fights with its own skill buttons and prefab.
[Collection("Engine")]
public class ClassStageTests
{
    // The Kunoichi's first skill button (its normal attack, skill 0) fells the first stage's mob, and the stage is won.
    [Fact]
    public void KunoichiWinsTheFirstStage()
    {
        using (new Playthrough())
        {
            Playthrough.IntoVillage("Kunoichi", TorchItemDef.CharClass.Kunoichi);
            Assert.Equal((uint)TorchItemDef.CharClass.Kunoichi, JDGameData.GetSelCharClassType());
            Assert.Equal("Frost Valley 1 cleared", StageTests.WinFirstStage()._stageTitle.Text);
            // Rage waits for stage 102's clear, so the HUD hides its gauge.
            Assert.False(UIRootController.Instance._charStatController.RageGaugeBackground.gameObject.activeSelf);
        }
    }

    // The Devil Hunter fights at range: its normal attack (skill 0) is a projectile skill, whose shots fell the first stage's mob.
    [Fact]
    public void DevilHuntersShotsWinTheFirstStage()
    {
        using (new Playthrough())
        {
            Playthrough.IntoVillage("Hunter", TorchItemDef.CharClass.DevilHunter);
            Assert.Equal(TorchPCSkillMgr.SkillCategory.e_Projectile, TorchPCSkillMgr.Instance.GetSkill(TorchRaceContext.eRaceID.e_DevilHunter, 0)._skillCategory);
            Assert.Equal("Frost Valley 1 cleared", StageTests.WinFirstStage()._stageTitle.Text);
        }
    }

    // Versus AI: the avatar opponent finds a Shaman (on the player's layer, as a Warrior is) and attacks it until the idle player dies.
    [Fact]
    public void AIMatchAvatarKillsAnIdleShaman()
    {
        using (new Playthrough())
        {
            Playthrough.IntoVillage("Shaman", TorchItemDef.CharClass.Shaman);
            ModesTests.AIMatch();
            TorchPCLocalController me = ObjectManager.Instance.GetLocalPCController();
            GameDeathResurrectDialogController resurrect = null;
            Playthrough.Until(() => me.GetCharState() == TorchCharacterController.eCharState.e_Dead && (resurrect = Object.FindObjectOfType<GameDeathResurrectDialogController>()) != null
                && resurrect._resurrectPos.gameObject.activeInHierarchy, "the idle Shaman killed by the avatar, its resurrect dialog");
        }
    }
}

// The dungeons' player: a character of its own (the stages' player spends its energy on them).
public sealed class DungeonPlay : System.IDisposable
{
    readonly SocialPlay _play = new SocialPlay("Delver");
    public void Dispose() { _play.Dispose(); }
}

// The daily dungeon's and the labyrinth's floors fought to their end, and the labyrinth's rune shop.
[Collection("Engine")]
public class DungeonTests : IClassFixture<DungeonPlay>
{
    public DungeonTests(DungeonPlay play) { }

    // Daily dungeon: its floor (EnterRoom, StartGame once loaded) holds the server's mob; a drag on the joystick walks the player
    // as in the village (the ground under the whole level); auto (the HUD's button) walks it back to the mob and its normal attack
    // (skill 0, within its reach) hits until the mob dies (HitReq answered by DAMAGE_NOTI), which clears the floor (END_GAME_NOTI):
    // the result shows, and its close goes back to the daily dungeon's menu, which
    // shows the floor's points and the next floor, and whose retry plays the cleared floor again.
    [Fact]
    public void DailyDungeonFloorIsFoughtToItsResult()
    {
        Command("send Game_Village(Clone) onDailyShortcut");
        Command("send Game_Village(Clone) onDungeonDaily");
        Until(() => Shown("Menu_Daily(Clone)/_currFloorLevel: Lv. 1") && !UIManager.instance.blockInput, "the daily dungeon's info");
        Command("send Menu_Daily(Clone) onStartNext");
        FloorStarted(() => JDConfig.Instance.IsDailyDungeon());
        Until(() => Object.FindObjectOfType<TorchMobAIController>() != null, "the floor's mob");
        Transform pc = ObjectManager.Instance.GetLocalPC();
        Vector3 from = pc.position;
        Command("touch 200 200 200 320 2");
        Assert.True(Vector3.Distance(from, pc.position) > 5f, "walked " + Vector3.Distance(from, pc.position));
        Command("send UICamera OnBtnAuto");   // auto walks the player back to the mob and fights it, without a touch
        TorchMobAIController mob = Object.FindObjectOfType<TorchMobAIController>();
        Until(() => mob._charState == TorchCharacterController.eCharState.e_Dead, "the mob felled by auto");
        GameDailyDungeonResultDialogController result = null;
        Until(() => (result = Object.FindObjectOfType<GameDailyDungeonResultDialogController>()) != null && result._closeButton.controlIsEnabled, "the floor's result");
        Assert.NotEqual(string.Format(TorchStringTable.Instance.GetString("result_clear_f"), 0, 0), result._clearTime.Text);   // the floor's time (no campaign stage played before)
        Command("send Game_Dialog_DailyDungeon_Result(Clone) onCloseButton");
        // The menu shows the server's kept state: the next floor, the floor's points, and this player first in the ranking.
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Shown("Menu_Daily(Clone)/_currFloorLevel: Lv. 2") && Shown("_currAccumScore: 100/1000")
            && Shown("Menu_Daily(Clone)/_rankItems[0].NameValue: Delver") && !UIManager.instance.blockInput, "back in the daily dungeon's menu, on floor 2");
        // Its retry, enabled now, asks to confirm its gems; the confirm plays the cleared floor again.
        DailyDungeonController menu = Object.FindObjectOfType<DailyDungeonController>();
        Assert.True(menu._retryButton.controlIsEnabled);
        uint gems = JDGameData.Gem;
        Command("send Menu_Daily(Clone) onRetry");
        Until(() => menu._retryDialogContent.DB != null && menu._rdCount.Text == "Retries: 0/3" && !UIManager.instance.blockInput, "the retry's dialog");
        Assert.True(Engine.Tap(menu._retryDialogContent.DB._buttons[1].Button.gameObject));
        Until(() => Shown("Menu_Daily(Clone)/_currFloorLevel: Lv. 1") && JDGameData.Gem < gems, "floor 1 again");
        Assert.False(Shown("_rdCount") || Shown("_rdAsk"));   // closed with its dialog
        BackToVillage();
    }

    // Labyrinth: a floor entered from its menu is fought to its end (a kill, END_GAME_NOTI's ENDTYPE_KILLGUEST, which the
    // labyrinth reads instead of the round), paying its first clear's gold; its result closes back to the labyrinth's menu, where
    // the cleared floor offers its second clear's gold, the floor's points rank this player first, the cleared floor is held, and the next floor, opened by
    // the clear, offers its first clear's gold and is fought too. After the first floor's hour of fairy dust (ReapHeldFloorsDust), Reap takes it.
    [Fact]
    public void LabyrinthFloorIsFoughtToItsResultAndOpensTheNext()
    {
        Command("send Game_Village(Clone) onDailyShortcut");
        Command("send Game_Village(Clone) onDungeonLabyrinth");
        Until(() => Shown("Menu_Labyrinth(Clone)/_currFloorLevel: Floor 1") && Shown("_currFloorRewardGold: 1000") && !UIManager.instance.blockInput, "the labyrinth's first floor");
        foreach (int floor in new[] { 1, 2 })
        {
            uint gold = JDGameData.Gold;
            Command("send Menu_Labyrinth(Clone) onEnterButton");
            FloorStarted(() => JDConfig.Instance.IsLabyrinth());
            FightFloor();
            Until(() => JDGameData.Gold == gold + 1000, "the floor's gold, as its menu showed it");
            GameLabyrinthResultDialogController result = null;
            Until(() => (result = Object.FindObjectOfType<GameLabyrinthResultDialogController>()) != null && result._closeButton.controlIsEnabled, "the floor's result");
            Assert.NotEqual(string.Format(TorchStringTable.Instance.GetString("result_clear_f"), 0, 0), result._clearTime.Text);   // each floor's time
            Assert.Equal(result._enterNextButton.gameObject.activeSelf, result._enterNextButton.controlIsEnabled);   // a next floor's button, usable
            Command("send Game_Dialog_Labyrinth_Result(Clone) onCloseButton");
            Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Shown("Menu_Labyrinth(Clone)/_currFloorLevel: Floor 1") && Shown("_currFloorRewardGold: 500")
                && Shown("Menu_Labyrinth(Clone)/_rankItems[0].NameValue: Delver") && Shown("_rankItems[0].ScoreValue: " + 100 * floor) && Shown("_occupiedFloorLevel: Held floor: " + floor)
                && !UIManager.instance.blockInput, "back in the labyrinth's menu");
            if (floor == 1) ReapHeldFloorsDust();
            Command("send Menu_Labyrinth(Clone) onNextFloor");
            Assert.True(Shown("Menu_Labyrinth(Clone)/_currFloorLevel: Floor 2") && Shown("_currFloorRewardGold: " + (floor == 1 ? 1000 : 500)));
        }
        BackToVillage();
    }

    /// <summary>The labyrinth's menu, opened again until its held floor's hour (SERVERS_FAIRYDUST_SEC in the tests) shows the floor's
    /// rate of fairy dust in stock; Reap moves it into the rune material, which the menu and the rune shop count, and is disabled then.</summary>
    static void ReapHeldFloorsDust()
    {
        int mats = JDGameData.GetItemCount(4010000);
        var asked = System.Diagnostics.Stopwatch.StartNew();
        Until(() =>
        {
            if (Shown("Menu_Labyrinth(Clone)/_fairyDustStockInfo: 10/1000")) return true;
            if (UIManager.instance.blockInput || asked.Elapsed.TotalSeconds < 3) return false;
            BackToVillage();   // the menu opened again asks for its info again
            Command("send Game_Village(Clone) onDailyShortcut");
            Command("send Game_Village(Clone) onDungeonLabyrinth");
            asked.Restart();
            return false;
        }, "the held floor's hour of fairy dust");
        LabyrinthController menu = Object.FindObjectOfType<LabyrinthController>();
        Until(() => !UIManager.instance.blockInput && menu._reapButton.controlIsEnabled && Shown("Menu_Labyrinth(Clone)/_fairyDustGenRate: 10"), "its Reap");
        Command("send Menu_Labyrinth(Clone) onReapButton");
        Until(() => Shown("Menu_Labyrinth(Clone)/_materialCount: " + (mats + 10)) && Shown("_fairyDustStockInfo: 0/1000") && !menu._reapButton.controlIsEnabled, "the reap");
        Command("send Menu_Labyrinth(Clone) onShopButton");
        RuneShopDialogController shop = null;
        Until(() => (shop = Object.FindObjectOfType<RuneShopDialogController>()) != null && shop._powderValue.Text == (mats + 10).ToString() && !UIManager.instance.blockInput, "the rune shop's count");
        Assert.True(Engine.Tap(shop.DB._buttons[0].Button.gameObject));
        Until(() => shop.DB == null && !UIManager.instance.blockInput, "the rune shop closed");
    }

    // Crack: its point on the stage menu opens its floor (energy paid); the crack's mob appears and falls to the player's hits,
    // and the crack ends in its result dialog, titled with the crack's name and level, with the damage done and its reward, whose close goes back to
    // the village.
    [Fact]
    public void CracksMobFallsAndItEndsInItsResult()
    {
        Command("send CampaignPortal MakeEnter");
        Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].CrackPoints[0].CrackButton") != null && !UIManager.instance.blockInput, "the stage menu");
        uint gold = JDGameData.Gold;
        Command("tap Menu_Stage(Clone)/_stages[0].CrackPoints[0].CrackButton");
        // Its room's dialog: the host's start.
        string start = TorchStringTable.Instance.GetString("game_start");
        DialogBackground room = null;
        Until(() => (room = System.Linq.Enumerable.LastOrDefault(Object.FindObjectsOfType<DialogBackground>(), d => d.gameObject.activeInHierarchy && d._buttons.Length > 1
            && d._buttons[1].Button.Text.StartsWith(start))) != null && !UIManager.instance.blockInput, "the crack's room");
        Assert.True(Engine.Tap(room._buttons[1].Button.gameObject));
        FloorStarted(() => JDConfig.Instance.IsCrack());
        FightFloor();
        GameCrackResultDialogController result = null;
        Until(() => (result = Object.FindObjectOfType<GameCrackResultDialogController>()) != null && result._closeButton.controlIsEnabled, "the crack's result");
        Assert.Equal("Frost Valley Crack Lv. 5 cleared", result._stageTitle.Text);
        Assert.NotEqual(string.Format(TorchStringTable.Instance.GetString("result_clear_f"), 0, 0), result._clearTime.Text);
        Assert.Equal("400", result._damageDone.Text);   // the mob's HP (Data/mobs.json), all of it the player's damage (DAMAGE_NOTI's hpDelta)
        Assert.Equal(gold + 100, JDGameData.Gold);
        Until(() => Shown("Game_Dialog_Crack_Result(Clone)/_itemEntries[0].ItemName: 100 "), "the crack's reward on its result");
        Assert.DoesNotContain(result.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("_avatarPoint"));   // no costume worn, no point
        Command("send Game_Dialog_Crack_Result(Clone) onCloseButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && !Application.isLoadingLevel && Shown("Menu_Top(Clone)/_topShopButton"), "back in the village");
        BackToVillage();
    }

    /// <summary>The floor's mob, hit with the first skill until it dies.</summary>
    internal static void FightFloor()
    {
        Until(() => Object.FindObjectOfType<TorchMobAIController>() != null, "the floor's mob");
        TorchMobAIController mob = Object.FindObjectOfType<TorchMobAIController>();
        string skill = Engine.PathOf(Object.FindObjectOfType<InGameInputController>().Skills[0].SkillButton.gameObject);
        int frame = 0;
        Until(() => (frame++ % 10 != 0 || Engine.Command("tap " + skill)) && mob._charState == TorchCharacterController.eCharState.e_Dead, "the mob's death");
    }

    // The labyrinth's rune shop: its first rune's buy button asks to confirm its gems, and the confirm buys it (RuneCraftReq):
    // the rune is in the bag, the gems down by its price; the shop's close closes it.
    [Fact]
    public void LabyrinthRuneShopSellsARuneForGems()
    {
        Command("send Game_Village(Clone) onDailyShortcut");
        Command("send Game_Village(Clone) onDungeonLabyrinth");
        Until(() => Shown("Menu_Labyrinth(Clone)/_currFloorRewardGold: ") && !UIManager.instance.blockInput, "the labyrinth's info");
        Command("send Menu_Labyrinth(Clone) onShopButton");
        RuneShopDialogController shop = null;
        Until(() => (shop = Object.FindObjectOfType<RuneShopDialogController>()) != null && shop._productPanels[0]._buyPrice.Text.Length > 0 && !UIManager.instance.blockInput, "the rune shop's list");
        uint gems = JDGameData.Gem, price = uint.Parse(shop._productPanels[0]._buyPrice.Text);
        int items = JDGameData.GetSelectedCharData().items.Count;
        Command("send Dialog_RuneShop(Clone) onBuyButton0");
        Until(() => StageTests.DialogShown("Buy runes") && !UIManager.instance.blockInput, "the buy's confirm");
        TapDialog("Buy runes", 1);
        Until(() => JDGameData.Gem == gems - price && JDGameData.GetSelectedCharData().items.Count == items + 1, "the rune bought");
        Until(() => !UIManager.instance.blockInput && Shown("Dialog_ItemReceive(Clone)"), "the rune received");
        Assert.True(Engine.Tap(shop.DB._buttons[0].Button.gameObject));   // the shop's close
        Until(() => shop.DB == null, "the rune shop closed");
        BackToVillage();
    }
}
