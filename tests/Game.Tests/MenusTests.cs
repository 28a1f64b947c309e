using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using obritia.Common;
using PridaRix;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenusTests
{
    [Fact]
    public void InstantEvolveMaterialPriceTakesTheServersUnitPriceElseTheBuiltInRatio()
    {
        var table = new Dictionary<uint, double> { { 3020000u, 2.5 } };

        // The server's unit price wins over the built-in ratio, rounded up for the whole count.
        Assert.Equal(8, InventoryController.InstantEvolveMaterialCashPrice(3020000u, 3, table));
        // Without a server price the built-in ratio applies: 0.1 gem a stone, 25 stones cost 3.
        Assert.Equal(3, InventoryController.InstantEvolveMaterialCashPrice(3010000u, 25, table));
        // An item the table and the built-in list don't know costs one gem each.
        Assert.Equal(4, InventoryController.InstantEvolveMaterialCashPrice(1234u, 4, table));
    }

    [Fact]
    public void InstantCombinePriceChargesTheMissingPercentByGradeAndMoreAboveLevel65()
    {
        int basePrice = PriceTable.fusionExpGem / 100;
        // 62.2% done leaves 37.8, charged as 38 points of the magic grade's base price.
        Assert.Equal(38 * basePrice, CombineController.InstantCombineExpPrice(62.2f, TorchItemDef.ItemData.Grade.MAGIC, 65));
        // One level above 65 adds 30% of it, rounded up.
        int gemValue = 38 * basePrice;
        Assert.Equal(gemValue + (int)Math.Ceiling(gemValue * 0.3), CombineController.InstantCombineExpPrice(62.2f, TorchItemDef.ItemData.Grade.MAGIC, 66));
        // A full gauge costs nothing.
        Assert.Equal(0, CombineController.InstantCombineExpPrice(120f, TorchItemDef.ItemData.Grade.LEGEND, 80));
    }

    [Fact]
    public void DailyChecksHoldForTheDayOrForGood()
    {
        string key = Guid.NewGuid().ToString("N");

        // The repair warning form: unchecked the first time, and checked from then on today.
        Assert.False(UIUtility.GetDailyChecked(key + "warn", true, true));
        Assert.True(UIUtility.GetDailyChecked(key + "warn", true, true));

        // The sell confirmation form: reading does not check it; ticking the box does, for today.
        Assert.False(UIUtility.GetDailyChecked(key + "sell", false, true));
        Assert.False(UIUtility.GetDailyChecked(key + "sell", false, true));
        UIUtility.MakeDailyChecked(key + "sell", true);
        Assert.True(UIUtility.GetDailyChecked(key + "sell", false, true));

        // A flag made for good counts as checked by either reading.
        UIUtility.MakeDailyChecked(key + "tab", false);
        Assert.True(UIUtility.GetDailyChecked(key + "tab", false, false));
        Assert.True(UIUtility.GetDailyChecked(key + "tab", false, true));
    }

    [Fact]
    public void ItemLockIsKeptPerItem()
    {
        ulong iid = (ulong)DateTime.Now.Ticks;
        Assert.False(UIUtility.IsItemLock(iid));
        UIUtility.SetItemLock(iid, true);
        Assert.True(UIUtility.IsItemLock(iid));
        Assert.False(UIUtility.IsItemLock(iid + 1));
        UIUtility.SetItemLock(iid, false);
        Assert.False(UIUtility.IsItemLock(iid));
    }

    [Fact]
    public void ItemPanelReportsItsSelectionAndShowsItsFusionShare()
    {
        var row = new GameObject("row").AddComponent<InvenItemListItemContainer>();
        row.Top = new InvenItemListItemContainer.InvenItemInfo();
        row.Bottom = new InvenItemListItemContainer.InvenItemInfo();
        row.Top.MagicText = new GameObject("magic").AddComponent<SpriteText>();
        row.Init(false);

        var clicks = new List<InvenItemListItemContainer.InvenItemInfo>();
        row.ClickHandler += (container, clicked) => { Assert.Same(row, container); clicks.Add(clicked); };

        // An empty panel can't be selected.
        row.Top.Select();
        Assert.Empty(clicks);

        var item = new ItemInfo { iid = 7, itemLevel = 9, stackCount = 1 };
        row.Top.Show(item, new TorchItemDef.ItemData());
        row.Top.Select();
        Assert.Equal(new[] { row.Top }, clicks);
        Assert.True(row.Top.Selected);
        Assert.True(row.Top.Contains(item));

        // Fusion into a level 10 item with factor 4: one level below counts half of 25%.
        row.Top.ShowMagic(4, 10);
        Assert.Equal("13%", row.Top.MagicText.Text);
        row.Top.ShowMagic(4, 9);
        Assert.Equal("25%", row.Top.MagicText.Text);

        // A row keeps one selection: selecting the bottom panel drops the top one.
        row.Bottom.Show(new ItemInfo { iid = 8 }, new TorchItemDef.ItemData());
        row.Bottom.Select();
        Assert.False(row.Top.Selected);
        Assert.True(row.Bottom.Selected);

        row.ClearSelect();
        Assert.False(row.Bottom.Selected);
        row.Top.Clear();
        Assert.Null(row.Top.ItemInfo);
    }

    // The menus' jobs, opened in the village by the handlers a player taps, after a real login
    // against the servers stand-in.

    /// <summary>Into the village, past the helper's welcome lines (a touch counts after half a second).</summary>
    internal static void InTheVillage(string name, bool guest = false)
    {
        Playthrough.IntoVillage(name, guest: guest);
        Playthrough.Until(() => Playthrough.Shown("UI_ScenarioDialog(Clone)/_desc"), "the village's welcome");
        while (Playthrough.Shown("UI_ScenarioDialog(Clone)/_desc"))
        {
            Thread.Sleep(600);
            Playthrough.Command("send UI_ScenarioDialog(Clone) OnBackgroundTouch");
            Engine.RunFrames(3);
        }
    }

    [Fact]
    public void TheVipShortcutShowsTheLevelAndTheGemsToTheNextFromTheVipTable()
    {
        using (new Playthrough())
        {
            InTheVillage("MenusVip");
            Playthrough.Command("send Game_Village(Clone) onVIPShortcut");
            Playthrough.Until(() => Playthrough.Shown("Dialog_VIP(Clone)/_vipCurrLevel: VIP 0"), "the VIP dialog");
            Assert.True(Playthrough.Shown("Dialog_VIP(Clone)/_vipNextLevel: VIP 1"));
            Assert.True(Playthrough.Shown("Dialog_VIP(Clone)/_vipGaugeValue: 0/" + VIPTable.Instance.GetRecord(1).minAccumGem));
            // Its VIP-shop link opens the shop's VIP tab, which lists Data/products.json's VIP products.
            Playthrough.Command("send Dialog_VIP(Clone) onVIPShop");
            Playthrough.Until(() => Playthrough.Shown("Menu_Shop(Clone)/_itemList/_itemPrefab(Clone)/spriteText: VIP mana chest"), "the VIP tab's products");
        }
    }

    [Fact]
    public void TheMailboxListsTheServersMailAndReceivingAllAddsItsGems()
    {
        using (new Playthrough())
        {
            InTheVillage("MenusMail");
            Playthrough.Command("send Game_Village(Clone) onMailboxShortcut");
            // The servers stand-in greets a new account with two mails (Data/start.json), one of 20 gems.
            Playthrough.Until(() => Playthrough.Shown("Dialog_Mailbox(Clone)/_capacityText: 2/50"), "the mailbox with the server's mail");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 100"));

            Playthrough.Command("send Dialog_Mailbox(Clone) onReceiveAllButton");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Mailbox(Clone)/_capacityText: 0/50"), "the mail received");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 120"));
        }
    }

    [Fact]
    public void TheItemBibleShortcutListsTheTablesItemsOfTheFirstTab()
    {
        using (new Playthrough())
        {
            InTheVillage("MenusBible");
            Playthrough.Command("send Game_Village(Clone) onItemBibleShortcut");
            // The first tab of ItemBibleTable (Data) holds the weapons of every class, the short sword first.
            Playthrough.Until(() => Playthrough.Shown("Dialog_ItemBible(Clone)/_itemList/_itemPrefab(Clone)/_itemName: Short Sword"), "the item bible's list");
            Assert.True(Playthrough.Shown("Dialog_ItemBible(Clone)/_tabText: Weapons of every class"));
            // The third is a set's tab: set 1's pieces by category and its bonuses, a row each; the ring's detail (the seventh, category 7) shows it, its close button closes it.
            Playthrough.Command("send Dialog_ItemBible(Clone) OnTab3");
            Playthrough.Until(() => Playthrough.Shown("Dialog_ItemBible(Clone)/_setEffectName[0]: [2/8] Min attack"), "the set's tab");
            Assert.True(Playthrough.Shown("Dialog_ItemBible(Clone)/_setEffectName[3]: [8/8] Hp") && Playthrough.Shown("Dialog_ItemBible(Clone)/_setEffect[3]: +200"));
            Playthrough.Command("send Dialog_ItemBible(Clone) OnDetail7");
            Playthrough.Until(() => Playthrough.Shown("Dialog_ItemReward(Clone)/_itemTitle: [#A811FF]Twin Moon Ring") && !UIManager.instance.blockInput, "the ring's detail");
            DialogBackground frame = UnityEngine.Object.FindObjectOfType<ItemRewardDialogController>()._contentReward.DB;
            Assert.Equal(TorchStringTable.Instance.GetString("close"), frame._buttons[0].Button.Text);   // its close button, which closes it
            Assert.True(Engine.Tap(frame._buttons[0].Button.gameObject));
            Playthrough.Until(() => !Playthrough.Shown("Dialog_ItemReward(Clone)/_itemTitle"), "the ring's detail closed");
        }
    }

    [Fact]
    public void TheAchievementsListTheServersGoalsAReachedOneGivesItsRewardAndTheyCloseAfterTheRuneShop()
    {
        using (new Playthrough())
        {
            // The rune shop opened and closed first: its classic frame, back in the pool, is the one the achievements get.
            PastTheSalesPopup("MenusAchiv");
            Playthrough.Command("send Menu_Top(Clone) onButtonSkill");
            Playthrough.Until(() => Playthrough.Shown("Menu_Skill(Clone)") && !UIManager.instance.blockInput, "the skill menu");
            Playthrough.Command("send Menu_Skill(Clone) OnHeroTab");
            Playthrough.Command("send Menu_Skill(Clone) onRuneShopButton");
            Playthrough.Until(() => Playthrough.Shown("Dialog_RuneShop(Clone)/_productPanels[0].ProductName") && !UIManager.instance.blockInput, "the rune shop");
            Playthrough.Command("key Escape");
            Playthrough.Until(() => !Playthrough.Shown("Dialog_RuneShop(Clone)"), "the rune shop closed");

            // The village's badges count the achievements and missions reached, not yet rewarded: reaching level 5, and level 2.
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_topAchievementNotiCount: 1") && Playthrough.Shown("_missionShortcut.NoticeCount: 1"), "the village's badges");
            Playthrough.Command("send Menu_Top(Clone) onButtonAchievement");
            // Data/achievements.json: the first type is reaching level 5, for 10 gems; a level-30 character has.
            string row = "Dialog_Achievement(Clone)/_list/_itemPrefab(Clone)";
            Playthrough.Until(() => Playthrough.Shown(row + "/_leftItemPanel.RewardIcons[0].Stat: 10"), "the achievements' list");

            Playthrough.Command("send " + row + " onItemIconButtonL1");
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 110") && !UIManager.instance.blockInput, "the reward's gems");

            // Its Close closes it, and the back key too when it is opened again.
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
            Playthrough.Until(() => !Playthrough.Shown("Dialog_Achievement(Clone)"), "the achievements closed");
            // The reward taken drops the achievements' badge at once (ACHIV_NOTI); the mission's, not taken, stays.
            Playthrough.Until(() => !Playthrough.Shown("Menu_Top(Clone)/_topAchievementNotiCount") && Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 110")
                && JDGameData.MissionRewardCount == 1, "the achievements' badge dropped, the missions' kept");
            Playthrough.Command("send Menu_Top(Clone) onButtonAchievement");
            Playthrough.Until(() => Playthrough.Shown(row + "/_leftItemPanel.PanelTitle") && !UIManager.instance.blockInput, "the achievements again");
            // The missions' tab: the second, reaching level 2, taken is the last one reached; the village's badge hides its count too.
            Playthrough.Command("send Dialog_Achievement(Clone) onTabMission");
            Playthrough.Until(() => Playthrough.Shown(row + "/_listPanel.PanelStat: 2/2") && !Playthrough.Shown(row + "/_leftItemPanel") && !UIManager.instance.blockInput,
                "the missions' list, the achievements' rows gone");
            Playthrough.Command("send " + row + "#2 onListIconButton");
            Playthrough.Until(() => JDGameData.MissionRewardCount == 0 && !UIManager.instance.blockInput, "the mission's reward");
            Playthrough.Command("key Escape");
            Playthrough.Until(() => !Playthrough.Shown("Dialog_Achievement(Clone)"), "the achievements closed by the back key");
            Assert.False(Playthrough.Shown("_missionShortcut.NoticeCount"));
        }
    }

    [Fact]
    public void TheStagesLoadingScreenShowsATipOfItsStageGroup()
    {
        using (new Playthrough())
        {
            InTheVillage("MenusTip");
            Playthrough.Command("send CampaignPortal MakeEnter");
            Playthrough.Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
            Playthrough.Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the stage dialog");
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            // The stage (101, the first point on the normal difficulty) has no tips of its own: its group's, single_tip_1xx_<n>, are shown.
            LoadingController page = null;
            Playthrough.Until(() => (page = UnityEngine.Object.FindObjectOfType<LoadingController>()) != null && page._tipText.Text != "", "the loading screen's tip");
            Assert.Equal(1u, JDConfig.Instance._levelIndex / 100);
            Assert.Contains(page._tipText.Text, Enumerable.Range(0, 5).Select(n => TorchStringTable.Instance.GetString("single_tip_1xx_" + n)));
            // A loading screen without a percent text is hidden all the same once the stage is loaded.
            page._barPercentText = null;
            Playthrough.Until(() => UnityEngine.Object.FindObjectOfType<LoadingController>() == null, "the loading screen hidden");
        }
    }

    // Energy recharges: a stage's entry takes 5 of the 50; back in the village the top menu counts down to the next one
    // (RECHARGE_ITEM_NOTI), and when it comes the count rises by one and the next countdown starts. So does a PvP ticket's:
    // the personal ladder's room, entered at 20 of 20, shows 19 in its top menu and the countdown to the next. A servers stand-in whose
    // recharge takes 40 seconds (SERVERS_RECHARGE_SEC; the usual one's start.json 10 minutes pass in no other test's count);
    // the next test starts the usual stand-in again.
    [Fact]
    public void TheTopMenuCountsDownToTheNextEnergyAndItsCountRises()
    {
        Environment.SetEnvironmentVariable("SERVERS_RECHARGE_SEC", "40");
        Playthrough.StopServers();
        try
        {
            using (new Playthrough())
            {
                InTheVillage("MenusEnergy");
                Assert.True(Playthrough.Shown("Menu_Top(Clone)/_energyButton/spriteText: 50/50") && !Playthrough.Shown("Menu_Top(Clone)/_nextTime"));
                Playthrough.Command("send CampaignPortal MakeEnter");
                Playthrough.Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
                Playthrough.Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
                Playthrough.Until(() => Playthrough.Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the stage dialog");
                Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
                Playthrough.Until(() => GameObject.FindObjectOfType<TorchMobAIController>() != null, "the stage's mob");
                SocialPlay.PauseAnd("Game_Dialog_Single_Resurrect(Clone) onExit");
                // The stage given up is not cleared: the achievements' badge counts reaching level 5 alone, not "Stage clear" too.
                Playthrough.Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Playthrough.Shown("Menu_Top(Clone)/_energyButton/spriteText: 45/50")
                    && Playthrough.Shown("Menu_Top(Clone)/_nextTime: 00:") && Playthrough.Shown("Menu_Top(Clone)/_topAchievementNotiCount: 1"), "back in the village, the countdown to the next energy, one achievement reached");
                Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_energyButton/spriteText: 46/50"), "the energy recharged");
                Assert.True(Playthrough.Shown("Menu_Top(Clone)/_nextTime: 00:"));
                ModesTests.LadderRoom("Personal", "Menu_DeathMatchRoom(Clone)/_charPanels");
                Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_ticketButton/spriteText: 19/20") && Playthrough.Shown("Menu_Top(Clone)/_nextTime: 00:"), "the ladder room's top menu, its ticket taken and counting down");
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("SERVERS_RECHARGE_SEC", null);
            Playthrough.StopServers();
        }
    }

    /// <summary>Into the village, past the welcome and the sales popup the village opens with (closed by its button).</summary>
    internal static void PastTheSalesPopup(string name)
    {
        InTheVillage(name);
        Playthrough.Until(() => Playthrough.Shown("Dialog_Sales(Clone)/_dialogTip"), "the sales popup");
        Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        Playthrough.Until(() => !Playthrough.Shown("Dialog_Sales(Clone)"), "the sales popup closed");
    }

    /// <summary>Past the sales popup and into the workshop, its list shown.</summary>
    static void IntoTheWorkshop(string name)
    {
        PastTheSalesPopup(name);
        // The workshop asks for its list at most every 5 s of the game's clock: no player is there sooner.
        Playthrough.Until(() => Time.time > 5f, "5 s in the game");
        Playthrough.Command("send Game_Village(Clone) onWorkshopShortcut");
        Playthrough.Until(() => Playthrough.Shown("Menu_Craft(Clone)/_craftEntries[1].EntryName"), "the workshop's list");
    }

    [Fact]
    public void TheSkillMenuLearnsAndEquipsASkillPutsOnARuneAndListsTheRuneShop()
    {
        using (new Playthrough())
        {
            PastTheSalesPopup("MenusSkill");
            Playthrough.Command("send Menu_Top(Clone) onButtonSkill");
            Playthrough.Until(() => Playthrough.Shown("_activeSkillGroups[0].RootSkill.SkillButton/spriteText: 0/2"), "the skill menu");

            // The warrior's skill 12 costs 200 gold at level 1 (SkillDataTable_Active); learning it offers to equip it.
            // (taps count once the menu's opening animation gives input back)
            Playthrough.Until(() => Engine.Command("tap Menu_Skill(Clone)/_activeSkillGroups[0].RootSkill.SkillButton")
                && Playthrough.Shown("Menu_Skill(Clone)/_learnGoldPrice: 200"), "the skill selected");
            Playthrough.Command("send Menu_Skill(Clone) OnLearnGold");
            Playthrough.Until(() => Playthrough.Shown("_activeSkillGroups[0].RootSkill.SkillButton/spriteText: 1/2"), "the skill learned");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_goldButton/spriteText: 10800"));
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            Playthrough.Until(() => JDGameData.GetSelCharSkill(12).status == SkillStatus.SKILL_STATUS_EQUIPPED, "the skill equipped");
            // Skill 13 (300 gold) learned asks to equip it by its name, its level 2's (the level the menu reads next).
            Playthrough.Until(() => Engine.Command("tap Menu_Skill(Clone)/_activeSkillGroups[0].LeftUpgrade.SkillButton")
                && Playthrough.Shown("Menu_Skill(Clone)/_learnGoldPrice: 300"), "skill 13 selected");
            Playthrough.Command("send Menu_Skill(Clone) OnLearnGold");
            Playthrough.Until(() => Playthrough.Shown("_ContentText: Equip Warrior Whirlwind?"), "the equip prompt");
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");

            // The rune tab: the start's rune goes into the first open slot and shows its option, which raises the character's damage.
            Playthrough.Command("send Menu_Skill(Clone) OnHeroTab");
            Playthrough.Until(() => Playthrough.Shown("Menu_Skill(Clone)/_invenSizeValue"), "the rune tab");
            float dps = JDGameData.CharStat.DamagePerSecond;
            Playthrough.Command("tap Menu_Skill(Clone)/_invenList/_invenItemPrefab(Clone)/Top.Panel");
            Playthrough.Command("send Menu_Skill(Clone) onRuneEquipButton");
            Playthrough.Until(() => Playthrough.Shown("_heroRuneSlots[0].OptionText: Min attack +20"), "the rune put on");
            Assert.True(JDGameData.CharStat.DamagePerSecond > dps);
            // The second rune set put in use: the first's rune is on no more, as the change answers its set (the start's runes are of none, 0).
            Playthrough.Command("send Menu_Skill(Clone) onRuneSetTab2");
            Playthrough.Command("send Menu_Skill(Clone) onRuneCheckActivate");
            Playthrough.Until(() => JDGameData.RuneSetNo == 2 && JDGameData.GetSetItemInfo(0).pieceCount == 0, "the second rune set in use");

            // The rune shop's six panels list runes of ItemDataTable (category 25) of their grades, each for 10 gems a grade above
            // common; a refresh for 10 gems, once confirmed, draws the list anew.
            Playthrough.Command("send Menu_Skill(Clone) onRuneShopButton");
            RuneShopDialogController shop = null;
            Func<string[]> names = () => shop._productPanels.Select(p => p.PanelRoot.activeSelf ? p.ProductName.Text : "").ToArray();
            Playthrough.Until(() => (shop = UnityEngine.Object.FindObjectOfType<RuneShopDialogController>()) != null && names().All(n => n != "")
                && !UIManager.instance.blockInput, "the rune shop's list");
            Assert.True(shop._productPanels.Select(p => p._buyPrice.Text).Distinct().Count() > 1);
            string[] before = names();
            Playthrough.Command("send Dialog_RuneShop(Clone) onRefreshButton");
            Playthrough.Until(() => !UIManager.instance.blockInput, "the refresh's confirm");
            SocialPlay.TapDialog(TorchStringTable.Instance.GetString("craft_refresh_now"), 1);
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 90") && names().All(n => n != "") && !names().SequenceEqual(before), "the list drawn anew");
            // Its first magic rune (three of the table's eight, so one in every list of six) bought past the gem confirm: the gems drop
            // by its 20 and the rune goes into the rune bag. (the shop's own frame is a classic dialog too: the confirm on top of it is found by its title)
            int magic = Array.FindIndex(shop._productPanels, p => p._buyPrice.Text == "20");
            string bought = shop._productPanels[magic].ProductName.Text;
            Playthrough.Command("send Dialog_RuneShop(Clone) onBuyButton" + magic);
            Playthrough.Until(() => !UIManager.instance.blockInput, "the gem confirm");
            SocialPlay.TapDialog(TorchStringTable.Instance.GetString("skill_rune_buy_title"), 1);
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 70"), "the rune bought");
            Assert.True(Playthrough.Shown("Dialog_ItemReceive(Clone)/_itemPanels[0].GradeBackground/_itemPanels[0].Name: " + bought));
            Assert.Equal(5u, JDGameData.CurRuneInvenSize);

            // Combining: a rune of the bag takes the other four of its grade (a quarter each, FusionRuneInfoAns) for 100 gold a level.
            foreach (string title in new[] { TorchStringTable.Instance.GetString("mail_received_item_title"), "" })
            {
                Playthrough.Until(() => !UIManager.instance.blockInput, "input back");
                SocialPlay.TapDialog(title, 0);
            }
            Playthrough.Command("tap Menu_Skill(Clone)/_invenList/_invenItemPrefab(Clone)/Bottom.Panel");
            Playthrough.Command("send Menu_Skill(Clone) onRuneCombineButton");
            Playthrough.Until(() => Playthrough.Shown("Menu_Combine(Clone)") && !UIManager.instance.blockInput, "the combine menu");
            foreach (var panel in UnityEngine.Object.FindObjectOfType<CombineController>().GetComponentsInChildren<InvenItemListItemContainer>().SelectMany(r => new[] { r.Top, r.Bottom }).Where(p => p.ItemInfo != null))
                Assert.True(Engine.Tap(panel.Panel.gameObject));
            Playthrough.Command("send Menu_Combine(Clone) OnButtonCombineGold");
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_goldButton/spriteText: 10400")
                && Playthrough.Shown("Dialog_ItemDetail(Clone)/_detailRight.ItemName: [#00A500]Rune of Power"), "the runes combined");
            Assert.Equal(2u, JDGameData.GetSelectedCharData().items.Single(i => i.itemType == 1100101 && i.itemLevel > 1).itemLevel);
        }
    }

    [Fact]
    public void TheWorkshopCraftsARecipeOfItsListForItsGoldAndARefreshDrawsTheListAnew()
    {
        using (new Playthrough())
        {
            IntoTheWorkshop("MenusCraft");
            var made = System.Diagnostics.Stopwatch.StartNew();
            CraftController craft = UnityEngine.Object.FindObjectOfType<CraftController>();
            RecipeInfo first = craft._craftEntries[0].Info;
            uint type = first.recipeNo, cost = first.goldCost;
            Playthrough.Command("send Menu_Craft(Clone) onCraftEntry1");
            // The recipe's panel, its detail shown, ends with the craft's price: 100 gold a level of its item.
            Playthrough.Until(() => Playthrough.Shown("Menu_Craft(Clone)/_startCraftPrice: " + cost), "the recipe's panel");
            // Its detail lists the options the craft may add (CraftListAns's maxOptionCount, 2).
            Assert.True(Playthrough.Shown(": " + string.Format(TorchStringTable.Instance.GetString("craft_optional_option_f"), 2)));
            Playthrough.Command("send Menu_Craft(Clone) onButtonCraft");
            Playthrough.Until(() => Playthrough.Shown("_craftDialogContent/_cdItemName: " + TorchColorTag.PrefixedColoredItemName(TorchItemManager.Instance.GetItemData(type), first.itemInfo, true)), "the craft dialog");
            int had = JDGameData.GetSelectedCharData().items.Count(i => i.itemType == type);
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_goldButton/spriteText: " + (11000 - cost))
                && JDGameData.GetSelectedCharData().items.Count(i => i.itemType == type) == had + 1, "the item crafted");
            Assert.False(Playthrough.Shown("_cdItemName"));
            // The item is of the level its price is of.
            Assert.Equal(cost / 100, JDGameData.GetSelectedCharData().items.Last(i => i.itemType == type).itemLevel);

            // Asked again, the list is the same, its crafted slot crafted (recipeNo 0), its time left counted from its making.
            Playthrough.Until(() => made.Elapsed.TotalSeconds > 1.5, "a second past the list");
            var again = new RPCContext();
            SceneManager.Instance.StartCoroutine(Network.Instance.RPC_CraftListReq(again, false));
            Playthrough.Until(() => again._ans != null, "the list again");
            var ans = Network.Instance.Deserialize<obritia.Game.CraftListAns>(again._ans);
            Assert.True(ans.restTime < 3600f && ans.recipes[0].recipeNo == 0 && ans.recipes[0].itemInfo.itemType == type && ans.recipes[1].recipeNo != 0);
            // Refreshed for 10 gems, once confirmed: a list drawn anew, none of it crafted.
            uint[] before = ans.recipes.Select(r => r.itemInfo.itemType).ToArray();
            Playthrough.Command("send Menu_Craft(Clone) onButtonRefresh");
            Playthrough.Until(() => !UIManager.instance.blockInput, "the refresh's confirm");
            SocialPlay.TapDialog(TorchStringTable.Instance.GetString("craft_refresh_now"), 1);
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 90"), "the list refreshed");
            Playthrough.Until(() => !craft._craftEntries.Select(e => e.Info?.itemInfo.itemType ?? 0).SequenceEqual(before), "a new list");
            Assert.DoesNotContain(craft._craftEntries, e => e.Completed);
        }
    }

    [Fact]
    public void TheWorkshopChangesAStoneIntoTheNextGradesForItsGoldAndRefusesTooFewStones()
    {
        using (new Playthrough())
        {
            IntoTheWorkshop("MenusChange");
            Assert.False(Playthrough.Shown("_cdChangeRecipes"));   // the list fills the change dialog, not yet shown
            // The stones 3010000..3050000 in grade order: a new character's one 3020000 and one 3040000 (Data/start.json).
            Func<string, bool> counts = c => Enumerable.Range(0, 5).All(i => Playthrough.Shown("_cdMaterialIcons[" + i + "].CurrCount: " + c[i]));
            Playthrough.Command("send Menu_Craft(Clone) onChangeMatButton");
            Playthrough.Until(() => counts("01010") && Playthrough.Shown("_cdChangeRecipes[1].FromMat.CurrCount: 1/1"), "the change dialog");
            // The second recipe changes the 3020000 into a 3030000 for 2000 gold.
            Playthrough.Command("send Menu_Craft(Clone) onChangeMatButton1");
            Playthrough.Until(() => counts("00110") && Playthrough.Shown("Menu_Top(Clone)/_goldButton/spriteText: 9000"), "the stone changed");
            // Again, with no 3020000 left: refused, nothing changes.
            Playthrough.Command("send Menu_Craft(Clone) onChangeMatButton1");
            Playthrough.Until(() => Playthrough.Shown("_ContentText: " + TorchStringTable.Instance.GetString(ErrorDialog.GetStringKeyByErrorCode(ErrorCode.LHS_ERR_ITEM_NOT_ENOUGH))), "the refusal");
            Assert.True(counts("00110") && Playthrough.Shown("Menu_Top(Clone)/_goldButton/spriteText: 9000"));
        }
    }

    [Fact]
    public void TheShopsGoldTabSellsGoldForGems()
    {
        using (new Playthrough())
        {
            PastTheSalesPopup("MenusShop");
            Playthrough.Command("send Menu_Top(Clone) onButtonGold");
            // Data/products.json's G_GOLD_01: 10000 gold for 10 gems (the day's first entry gave 1000 gold).
            string row = "Menu_Shop(Clone)/_itemList/_itemPrefab(Clone)";
            Playthrough.Until(() => Playthrough.Shown(row + "/_buyPrice: 10"), "the gold tab's product");
            Playthrough.Command("send " + row + " onBuyButton");
            Playthrough.Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_goldButton/spriteText: 21000"), "the gold bought");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 90"));
            Assert.False(Playthrough.Shown("_bpdItemName"));   // the closed buy dialog lists no text of its own
        }
    }

    [Fact]
    public void TheVillagesSaleButtonShowsItsSaleWhoseStorePurchaseIsCheckedAndPaidOnlyThroughTheStore()
    {
        using (new Playthrough())
        {
            PastTheSalesPopup("MenusSales");
            // Data/products.json's H_SALE_01 (appearType 7) waits behind the first sale button: 500 gems for US$4.99, once.
            Playthrough.Command("send Game_Village(Clone) onSalesButton0");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Sales(Clone)/_timedSaleEntry.CurrPrice: US$4.99"), "the sale");
            Assert.True(Playthrough.Shown("Dialog_Sales(Clone)/_normalProductName: Gem chest"));

            // The servers check the product, then the store asks for the money: unpaid, nothing is bought.
            Playthrough.Command("send Dialog_Sales(Clone) onBuyButtonTimed");
            Engine.RunSeconds(1f);
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 100"));
            // Paid at the store (the test's own call), the store's receipt goes to the servers, which give the 500 gems.
            C2SModule.MakeNextPurchasePaidForTest("sales-order");
            Playthrough.Command("send Dialog_Sales(Clone) onBuyButtonTimed");
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 600"), "the sale bought");
        }
    }

    [Fact]
    public void TheGrowthShortcutListsTheBlessingsRewardsAndSellsItOnlyThroughTheStore()
    {
        using (new Playthrough())
        {
            PastTheSalesPopup("MenusGrowth");
            // Data/products.json's L_BLESS_01 (appearType 11) has the village ask the servers for the blessing's rewards.
            Playthrough.Command("send Game_Village(Clone) onGrowthShortcut");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Growth(Clone)/_iapPrice: US$9.99"), "the growth dialog");
            Assert.Equal(3, Engine.ScreenTexts().Count(t => t.Contains("Dialog_Growth(Clone)/_contentList/_contentPrefab(Clone)/_stackCount: 100")));

            // Not bought, a reward is only to look at.
            Playthrough.Command("send Dialog_Growth(Clone)/_contentList/_contentPrefab(Clone) onActionButton");
            Playthrough.Until(() => Playthrough.Shown("_ContentText: 100 gems at level 10"), "the reward's view");

            // Paid at the store (the test's own call) after the servers' check, the store's receipt opens the blessing: the level-30
            // character takes the level 10 reward, which leaves the list (it comes by mail).
            C2SModule.MakeNextPurchasePaidForTest("growth-order");
            Playthrough.Command("send Dialog_Growth(Clone) onBuyButton");
            Playthrough.Until(() => Engine.ScreenTexts().Any(t => t.Contains("_contentPrefab(Clone)/_actionButton") && t.EndsWith(": Take")), "the blessing bought");
            Playthrough.Command("send Dialog_Growth(Clone)/_contentList/_contentPrefab(Clone)#1 onActionButton");
            Playthrough.Until(() => Playthrough.Shown("_buttons[1].Button/spriteText: Take") && !UIManager.instance.blockInput, "the reward's dialog");
            SocialPlay.TapDialog(TorchStringTable.Instance.GetString("Levelup_Bless_Reward_Info_Title"), 1);
            Playthrough.Until(() => Engine.ScreenTexts().Count(t => t.Contains("Dialog_Growth(Clone)/_contentList/_contentPrefab(Clone)/_stackCount: 100")) == 2, "the reward taken");
        }
    }

    [Fact]
    public void TheAvatarMenuBuysACostumePutsItOnAndEnchantsItForItsClearsGoldAndForGems()
    {
        using (new Playthrough())
        {
            PastTheSalesPopup("MenusAvatar");
            // The gems for the enchants: the sale's 500, paid at the store (the test's own call).
            C2SModule.MakeNextPurchasePaidForTest("avatar-order");
            Playthrough.Command("send Game_Village(Clone) onSalesButton0");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Sales(Clone)/_timedSaleEntry.CurrPrice: US$4.99"), "the sale");
            Playthrough.Command("send Dialog_Sales(Clone) onBuyButtonTimed");
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 600"), "the sale bought");
            Playthrough.Command("send Game_Village(Clone) onAvatarShortcut");
            // Data/products.json's A_COSTUME_01: the festival costume for 50 gems.
            string row = "Menu_Avatar(Clone)/_invenList/_invenPrefab(Clone)";
            Playthrough.Until(() => Playthrough.Shown(row + "/_buyPrice: 50"), "the avatar products");
            Playthrough.Command("send " + row + " onBuyButton");
            Playthrough.Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
            Playthrough.Until(() => Playthrough.Shown(row + "/_boughtText"), "the costume bought");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 550"));

            // Past the purchase's notice, which names the costume, the menu offers to put it on.
            Playthrough.Until(() => Playthrough.Shown("_ContentText: " + string.Format(TorchStringTable.Instance.GetString("buy_complete_a"), "Festival Costume")), "the notice");
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
            Playthrough.Until(() => Playthrough.Shown("_TitleText: " + TorchStringTable.Instance.GetString("costume_equip_confirm_title")), "the offer to put it on");
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            Playthrough.Until(() => JDGameData.GetSelectedCharData().items.Any(i => i.itemType == 1200101 && i.status == ItemStatus.WEARING), "the costume on");

            // Worn, it gains start.json's avatarExp (50) a clear, up to its level's levelUpPoint (AvatarEnchantTable's 100), as the
            // stage's result gives it (its avatarItems); once the stage is won twice, the menu's gauge is full and the gold enchant
            // offered for the level's 1000 gold, which it takes.
            AvatarItemListItemContainer costume = UnityEngine.Object.FindObjectOfType<AvatarItemListItemContainer>();
            Assert.False(costume._enchantGoldButton.controlIsEnabled);
            Func<uint> exp = () => JDGameData.GetSelectedCharData().items.Single(i => i.itemType == 1200101).exp;
            SocialPlay.BackToVillage();
            GameSingleResultDialogController result = StageTests.WinFirstStage();   // its costume row: a point up, then full
            Assert.Equal(50u, exp());
            Assert.True(result._avatarPointTop[1].PointUp.activeInHierarchy && !result._avatarPointTop[1].PointMax.activeInHierarchy && !result._avatarPointTop[0].Obj.activeSelf);
            Playthrough.Command("send Game_Dialog_Single_Result(Clone) onRetryButton");
            Playthrough.Until(() => !GameSingleResultDialogController.Showing() && GameObject.FindObjectOfType<TorchMobAIController>() != null, "the stage started again");
            result = StageTests.Fight();
            Assert.Equal(100u, exp());
            Assert.True(result._avatarPointTop[1].PointMax.activeInHierarchy);
            Playthrough.Command("send Game_Dialog_Single_Result(Clone) onCloseButton");
            Playthrough.Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Playthrough.Shown("Menu_Stage(Clone)") && !UIManager.instance.blockInput, "back in the stage menu");
            SocialPlay.BackToVillage();
            Playthrough.Command("send Game_Village(Clone) onAvatarShortcut");
            Playthrough.Until(() => (costume = UnityEngine.Object.FindObjectOfType<AvatarItemListItemContainer>()) != null && costume._enchantGoldButton.controlIsEnabled
                && Playthrough.Shown(row + "/_enchantExpValue: 100/100") && Playthrough.Shown(row + "/_enchantGoldPriceText: 1000") && !UIManager.instance.blockInput, "the gold enchant offered");
            uint gold = JDGameData.Gold;
            Playthrough.Command("send " + row + " onEnchantGoldButton");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Background_Shop(Clone)/_buttons[1].Button/_buttons[1].ValueText: 1000"), "the enchant's dialog, its gold");
            Playthrough.Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
            Playthrough.Until(() => Playthrough.Shown(row + "/_enchantGaugeLevel: Lv.1"), "the costume enchanted for gold");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_goldButton/spriteText: " + (gold - 1000)));
            Assert.False(Playthrough.Shown("_eadItemName"));   // the closed enchant dialog lists no text of its own

            // Each gem enchant costs AvatarEnchantTable's gems for its level, 10 more a level; the fifth reaches the table's top
            // (its last row, priced 0): the level alone shown, no enchant offered.
            for (uint level = 2, gems = 550; level <= 5; level++)
            {
                Playthrough.Command("send " + row + " onEnchantGemButton");
                Playthrough.Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
                Playthrough.Until(() => Playthrough.Shown(row + (level < 5 ? "/_enchantGaugeLevel: Lv." : "/_enchantLevel: Lv.") + level), "the costume enchanted");
                Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: " + (gems -= 10 * level)));
            }
            costume = UnityEngine.Object.FindObjectOfType<AvatarItemListItemContainer>();
            Assert.False(costume._enchantGoldButton.controlIsEnabled || costume._enchantGemButton.controlIsEnabled);

            // The costume's slot selects the worn costume, and the equip button on it takes it off.
            Playthrough.Command("send Menu_Avatar(Clone) onButtonSlotArmor");
            Playthrough.Command("send Menu_Avatar(Clone) OnButtonEquip");
            Playthrough.Until(() => JDGameData.GetSelectedCharData().items.Single(i => i.itemType == 1200101).status == ItemStatus.IDLE, "the costume off");
        }
    }
}
