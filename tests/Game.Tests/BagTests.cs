using System.Linq;
using obritia.Common;
using PridaRix;
using UnityEngine;
using Xunit;
using static Playthrough;

// The bag's jobs, as a player does them in the village: the top bar's Bag, an item tapped in the list,
// the bag's buttons, against the servers stand-in. A new character holds Data/start.json's items.
[Collection("Engine")]
public class BagTests
{
    static InventoryController Bag { get { return Object.FindObjectOfType(typeof(InventoryController)) as InventoryController; } }

    static void OpenBag(string name)
    {
        MenusTests.InTheVillage(name);
        Command("send Menu_Top(Clone) onButtonInven");
        // The bag slides in with the input locked.
        Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue") && !UIManager.instance.blockInput, "the bag");
    }

    /// <summary>Taps the panel of the bag (or of another menu's list) that shows an item of this type.</summary>
    internal static InvenItemListItemContainer.InvenItemInfo Tap(uint itemType, Component menu = null)
    {
        var panel = (menu ?? Bag).GetComponentsInChildren<InvenItemListItemContainer>().SelectMany(r => new[] { r.Top, r.Bottom })
            .First(p => p.ItemInfo != null && p.ItemInfo.itemType == itemType);
        Assert.True(Engine.Tap(panel.Panel.gameObject));
        Engine.RunFrames(2);
        return panel;
    }

    /// <summary>Taps a button of the shown dialog with this title (a sales popup may be open beside it).</summary>
    static void TapDialog(string titleKey, int button)
    {
        string title = TorchStringTable.Instance.GetString(titleKey);
        Until(() => Object.FindObjectsOfType(typeof(DialogBackground)).Cast<DialogBackground>().Any(d => d._TitleText.Text == title) && !UIManager.instance.blockInput, "the dialog " + title);
        DialogBackground db = Object.FindObjectsOfType(typeof(DialogBackground)).Cast<DialogBackground>().Last(d => d._TitleText.Text == title);
        Assert.True(Engine.Tap(db._buttons[button].Button.gameObject));
    }

    [Fact]
    public void TheBagEquipsLocksSortsShowsDetailsAndExpands()
    {
        using (new Playthrough())
        {
            OpenBag("BagEquip");
            // Equip: the helmet goes to its slot with the server's answer.
            Tap(200101);
            Command("send Menu_Inventory(Clone) OnButtonEquip");
            Until(() => Bag._helmetSlot.Info != null && Bag._helmetSlot.Info.itemType == 200101, "the helmet in its slot");
            Assert.Equal(ItemStatus.EQUIPED, JDGameData.GetSelCharItem(Bag._helmetSlot.Info.iid).status);
            // Info (a tap on the selected item): the twin moon ring's compares it with a copper ring put on; a later single item's shows no comparison.
            Tap(600101);
            Command("send Menu_Inventory(Clone) OnButtonEquip");
            Until(() => JDGameData.GetSelectedCharData().items.Any(i => i.itemType == 600101 && i.status == ItemStatus.EQUIPED) && !UIManager.instance.blockInput, "the ring on");
            Tap(600201);
            Tap(600201);
            Until(() => Shown("_detailLeft.ItemName: [#00A500]Copper Ring"), "the rings compared");
            Command("key Escape");
            Until(() => !Shown("Dialog_ItemDetail(Clone)") && !UIManager.instance.blockInput, "the info closed");

            // Identify, for gems with no scroll: the unidentified weapon becomes a sword the character may wear, of its table's level and
            // the attack the client reckons for it (its detail shows it), which enchants as any other (its maxExp, the tenth level's 5600).
            ulong iid = Tap(1900001).ItemInfo.iid;
            Command("send Menu_Inventory(Clone) OnButtonEquip");
            Until(() => Bag._identifyDialogContent.DB != null && !UIManager.instance.blockInput, "the identify dialog");
            Assert.True(Engine.Tap(Bag._identifyDialogContent.DB._buttons[1].Button.gameObject));
            TapDialog("identify", 1);
            Until(() => JDGameData.GetSelCharItem(iid).itemType != 1900001 && Shown("Menu_Top(Clone)/_gemButton/spriteText: 95"), "the weapon identified");
            Assert.False(Shown("_identifyContentText"));
            ItemInfo sword = JDGameData.GetSelCharItem(iid);
            TorchItemDef.ItemData swordData = TorchItemManager.Instance.GetItemData(sword.itemType);
            Assert.True(swordData.IsWeapon() && swordData.req.classReq == TorchItemDef.CharClass.Warrior && sword.itemLevel == swordData.level);
            Assert.True(sword.minVal > 0 && sword.minVal == swordData.GetMinVal(sword.itemLevel) && sword.maxVal == swordData.GetMaxVal(sword.itemLevel));
            Assert.True(Shown("Dialog_ItemDetail(Clone)/_detailRight.Desc1: Attack " + sword.minVal + "~" + sword.maxVal) && !Shown("_detailLeft.ItemName"));
            Assert.Equal(5600u, sword.maxExp);

            // Lock (kept on the device): the chest's panel shows the lock, and the chest can't be sold.
            var chest = Tap(300101);
            Command("send Menu_Inventory(Clone) OnButtonLock");
            Assert.True(chest.LockMark.activeSelf);
            Assert.False(Bag._sellButton.controlIsEnabled);

            // Sort: the first press lists the weapons first, the second the armour.
            Command("send Menu_Inventory(Clone) OnButtonSort");
            Engine.RunFrames(2);
            Assert.True(TorchItemManager.Instance.GetItemData(Bag.GetComponentsInChildren<InvenItemListItemContainer>()[0].Top.ItemInfo.itemType).IsWeapon());
            Command("send Menu_Inventory(Clone) OnButtonSort");
            Engine.RunFrames(2);
            Assert.Equal(200101u, Bag.GetComponentsInChildren<InvenItemListItemContainer>()[0].Top.ItemInfo.itemType);

            // Details: the stat panel opens.
            Command("send Menu_Inventory(Clone) OnDetailButton");
            Assert.True(Bag._statPanel.activeSelf);
            Assert.True(Shown("_statList/_statHeaderPrefab(Clone)/spriteText: Basic") && Shown("_statList/_statItemPrefab(Clone)/_title: HP regen per second"));
            // Its HP row shows the max HP rounded once: a whole 1110 as 1110, not 1111.
            var hp = Bag.GetComponentsInChildren<InvenStatItemListItemContainer>().First(r => r._title.Text == TorchStringTable.Instance.GetString("hp"));
            Assert.Equal(Mathf.RoundToInt(JDGameData.CharStat.MaxHP).ToString(), hp._value.Text);

            // Expand, as the full bag's error offers it: 50 gems buy InvenExpandCostTable's next size, once confirmed.
            Assert.True(TopMenuController.ShowInvenExpandDialog());
            TapDialog("inven_dialog_expand_title", 1);
            Engine.RunFrames(2);
            TapDialog("inven_dialog_expand_title", 1);
            Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue: [#FFFFFF]18/40"), "the bag expanded");
            Assert.True(Shown("Menu_Top(Clone)/_gemButton/spriteText: 45"));

            // Repair all: the worn starting sword is mended for what the dialog asks, ItemRepairCostTable's 10 gold a point by its normal grade's 1.
            Command("send Menu_Inventory(Clone) OnButtonRepairAll");
            Until(() => Shown("_buttons[1].ValueText: 400"), "the repair's price");
            TapDialog("inven_dialog_repair_all_title", 1);
            Until(() => JDGameData.GetSelCharItem(100101u).durability == 100 && Shown("Menu_Top(Clone)/_goldButton/spriteText: 10600"), "the sword repaired");
        }
    }

    [Fact]
    public void TheBagSellsBreaksAndEnchants()
    {
        using (new Playthrough())
        {
            OpenBag("BagSell");
            // Sell: the server takes the five mana potions and answers the gold the character now has: ItemSellCostTable's 1 each.
            Tap(1800000);
            Command("send Menu_Inventory(Clone) OnButtonSell");
            Assert.Equal("5", Bag._sellDialogContent.DB._buttons[1].ValueText.Text);
            Assert.True(Engine.Tap(Bag._sellDialogContent.DB._buttons[1].Button.gameObject));
            Until(() => JDGameData.GetSelCharItem(1800000u) == null && Shown("Menu_Inventory(Clone)/_invenSizeValue: [#FFFFFF]17/30"), "the potions sold");
            Assert.True(Shown("Menu_Top(Clone)/_goldButton/spriteText: 11005") && !Shown("_sellDialogContentText"));

            // Break: the epic amulet (level 10) isn't sold but broken, for what the server says it gives.
            Tap(700101);
            Command("send Menu_Inventory(Clone) OnButtonSell");
            Until(() => Bag._breakDialogContent.DB != null && !UIManager.instance.blockInput, "the break dialog");
            Assert.True(Engine.Tap(Bag._breakDialogContent.DB._buttons[1].Button.gameObject));
            Until(() => Shown("Dialog_ItemReceive(Clone)/_itemPanels[0].GradeBackground/_itemPanels[0].Name: 1000 "), "the break's gold");
            Assert.True(JDGameData.GetSelCharItem(700101u) == null && Shown("Menu_Top(Clone)/_goldButton/spriteText: 12005"));
            // The gold is no row of the bag (ItemDataTable's hideInven), nor counted against it.
            Assert.True(Shown("Menu_Inventory(Clone)/_invenSizeValue: [#FFFFFF]16/30"));

            // Enchant: the helmet goes to the enchant menu; the chest, tapped in its list, is used up for gold. Its 20 exp
            // (ItemEnchantMaterialTable's 10 by the magic grade's 2) fall short of the first level's 100, as the dialog shows.
            Tap(200101);
            Command("send Menu_Inventory(Clone) OnButtonEnchant");
            Until(() => Shown("Menu_Modify(Clone)/_modifyTitle: " + TorchStringTable.Instance.GetString("modify_enchant_title")) && !UIManager.instance.blockInput, "the enchant menu");
            Tap(300101, Object.FindObjectOfType(typeof(ModifyController)) as ModifyController);
            Assert.True(Shown("Menu_Modify(Clone)/_enchantEnchantText: 0/10"));
            Command("send Menu_Modify(Clone) OnButtonEnchantGold");
            TapDialog("modify_dialog_enchant_normal_title", 1);
            Until(() => JDGameData.GetSelCharItem(300101u) == null && JDGameData.GetSelCharItem(200101u).exp == 20, "the helmet enchanted with the chest");
            Assert.True(Shown("Menu_Modify(Clone)/_enchantEnchantText: 0/10") && Shown("Menu_Top(Clone)/_goldButton/spriteText: 10805") && !Shown("_enchantNormalDialogContentText"));
            Assert.False(Shown("_enchantNormalDialogDailyCheckButton"));   // nor its check
            Assert.DoesNotContain(Engine.ScreenTexts(), t => t.StartsWith("_invenItemPrefab(Clone)"));   // the chest's emptied row is in no list
            // Its notice reads the normal state's exp: all of it.
            Until(() => Shown("Banner_Notice(Clone)/Text: Enchant EXP +100%"), "the enchant's notice");

            // A maximum enchant for gems: from the helmet's 20 exp to its maxExp, the tenth level's 5600, a gem each 200; then no more is offered.
            Command("send Menu_Modify(Clone) OnButtonEnchantMax");
            TapDialog("modify_dialog_enchant_maximum_title", 1);
            Until(() => Shown("Menu_Modify(Clone)/_enchantEnchantText: 10/10") && Shown("Menu_Top(Clone)/_gemButton/spriteText: 72"), "the helmet enchanted for gems");
            Assert.False(Shown("_enchantMaxDialogContentText"));
            Command("send Menu_Modify(Clone) OnButtonEnchantMax");
            Until(() => Shown("_ContentText: " + TorchStringTable.Instance.GetString(ErrorDialog.GetStringKeyByErrorCode(ErrorCode.MAX_ENCHANT_LEVEL))), "the top level's error");
        }
    }

    [Fact]
    public void ARuneComesOffForItsGoldIsBrokenForDustAndTheRuneBagExpands()
    {
        using (new Playthrough())
        {
            MenusTests.InTheVillage("BagRune");
            Command("send Menu_Top(Clone) onButtonSkill");
            Command("send Menu_Skill(Clone) OnHeroTab");
            // The rune bag holds the start's five runes of its 20 (Data/start.json's rune bag item).
            Until(() => Shown("Menu_Skill(Clone)/_invenSizeValue: [#FFFFFF]5/20") && !UIManager.instance.blockInput, "the rune tab");
            SkillController skill = Object.FindObjectOfType(typeof(SkillController)) as SkillController;
            Command("tap Menu_Skill(Clone)/_invenList/_invenItemPrefab(Clone)/Top.Panel");
            Command("send Menu_Skill(Clone) onRuneEquipButton");
            Until(() => JDGameData.CurRuneInvenSize == 4, "the rune put on");
            // Taken off its slot for the 200 gold the dialog shows for a magic rune.
            Command("send Menu_Skill(Clone) onRuneSlotButton1");
            Until(() => skill._unequipDialogContent.DB != null && !UIManager.instance.blockInput, "the unequip dialog");
            Assert.Contains(Engine.ScreenTexts(), t => t.Contains("_buttons[1].ValueText: 200"));
            Assert.True(Engine.Tap(skill._unequipDialogContent.DB._buttons[1].Button.gameObject));
            Until(() => JDGameData.CurRuneInvenSize == 5 && Shown("Menu_Top(Clone)/_goldButton/spriteText: 10800"), "the rune taken off");
            Assert.False(Shown("_heroRuneSlots[0].OptionText"));   // the emptied slot lists no option
            Assert.False(Shown("_unequipDialogContentText"));   // nor the closed dialog its text

            // Broken: it gives two rune dusts and is gone from the server too.
            Command("tap Menu_Skill(Clone)/_invenList/_invenItemPrefab(Clone)/Top.Panel");
            Command("send Menu_Skill(Clone) onRuneBreakButton");
            Until(() => skill._breakDialogContent.DB != null && !UIManager.instance.blockInput, "the break dialog");
            Assert.True(Engine.Tap(skill._breakDialogContent.DB._buttons[1].Button.gameObject));
            Until(() => JDGameData.CurRuneInvenSize == 4 && Shown("_heroRuneMaterials: 2"), "the rune broken");
            var select = new RPCContext();
            SceneManager.Instance.StartCoroutine(Network.Instance.RPC_CharSelectReq(select, JDGameData.GetSelCharNo()));
            Until(() => select._ans != null, "the character's data");
            Assert.Equal(4, Network.Instance.Deserialize<obritia.Game.CharSelectAns>(select._ans).charData.items.Count(i => i.itemType == 1100101));

            // Expanded, as the full rune bag's error offers it: 10000 gold buy InvenExpandCostTable's next size, 30.
            Assert.True(TopMenuController.ShowInvenExpandDialog(true));
            TapDialog("inven_dialog_expand_title", 1);
            Engine.RunFrames(2);
            TapDialog("inven_dialog_expand_title", 1);
            Until(() => Shown("Menu_Skill(Clone)/_invenSizeValue: [#FFFFFF]4/30") && Shown("Menu_Top(Clone)/_goldButton/spriteText: 800"), "the rune bag expanded");
        }
    }

    [Fact]
    public void AGemEnchantCostsWhatItShowsAndAMaxOneBeyondTheGemsOffersTheShop()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("BagGemEnchant");
            // 90 of the 100 gems go on gold in the shop (Data/products.json's G_GOLD_01, 10 gems each).
            Command("send Menu_Top(Clone) onButtonGold");
            string row = "Menu_Shop(Clone)/_itemList/_itemPrefab(Clone)";
            for (int gems = 90; gems >= 10; gems -= 10)
            {
                Until(() => Shown(row + "/_buyPrice: 10") && !UIManager.instance.blockInput, "the gold tab");
                Command("send " + row + " onBuyButton");
                Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
                Until(() => Shown("Menu_Top(Clone)/_gemButton/spriteText: " + gems), "the gold bought");
            }
            SocialPlay.BackToVillage();
            Command("send Menu_Top(Clone) onButtonInven");
            Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue") && !UIManager.instance.blockInput, "the bag");
            Tap(200101);
            Command("send Menu_Inventory(Clone) OnButtonEnchant");
            Until(() => Shown("Menu_Modify(Clone)/_modifyTitle: " + TorchStringTable.Instance.GetString("modify_enchant_title")) && !UIManager.instance.blockInput, "the enchant menu");
            // The chest's 1200 gold of ItemEnchantCostTable, for gems: one a 300.
            Tap(300101, Object.FindObjectOfType(typeof(ModifyController)) as ModifyController);
            Command("send Menu_Modify(Clone) OnButtonEnchantGem");
            Until(() => Shown("_buttons[1].ValueText: 4") && !UIManager.instance.blockInput, "the gem enchant's price");
            TapDialog("modify_dialog_enchant_special_title", 1);
            Until(() => JDGameData.GetSelCharItem(300101u) == null && Shown("Menu_Top(Clone)/_gemButton/spriteText: 6"), "the helmet enchanted for 4 gems");
            Assert.True(Shown("Menu_Top(Clone)/_goldButton/spriteText: 101000") && !Shown("_enchantSpecialDialogContentText"));
            // The "double" enchant: the chest's 20 exp count twice, as its notice reads.
            Until(() => Shown("Banner_Notice(Clone)/Text: Enchant EXP +200%"), "the gem enchant's notice");
            Assert.Equal(40u, JDGameData.GetSelCharItem(200101u).exp);

            // The maximum enchant asks 28 gems, more than the 6 left: the short gems' dialog offers the shop.
            Command("send Menu_Modify(Clone) OnButtonEnchantMax");
            TapDialog("modify_dialog_enchant_maximum_title", 1);
            Until(() => Shown(TorchStringTable.Instance.GetString("common_low_gem_title")), "the short gems' dialog");
            Assert.Equal(40u, JDGameData.GetSelCharItem(200101u).exp);
        }
    }

    // Class unlock: the Savage (CharListAns.unlockInfos) is locked until bought on the character screen; once the answer is in,
    // the unlock panel gives way to creation, and a Savage is made.
    static CharController UnlockTheSavage(string button)
    {
        Command("send Menu_Char(Clone) onCharSelect4");
        Until(() => Shown("Menu_Char(Clone)/_createVisibles[0]/_unlockPanel/_unlockGoldPrice: 5000") && !UIManager.instance.blockInput, "the savage's unlock");
        CharController chars = Object.FindObjectOfType(typeof(CharController)) as CharController;
        Assert.True(chars._unlockPanel.activeSelf);
        Command("send Menu_Char(Clone) " + button);
        return chars;
    }

    static void MakeTheSavage(CharController chars, string name, int count)
    {
        Until(() => !chars._unlockPanel.activeSelf && chars._selectClassButton.gameObject.activeSelf, "the savage unlocked");
        MakeAHero(name, count);
        Assert.Equal(TorchItemDef.CharClass.Savage, (TorchItemDef.CharClass)JDGameData.GetSelectedCharData().classType);
    }

    /// <summary>The create dialog, a free name checked and made the count-th hero; the dialog's texts go with it, and
    /// the create mode's class texts with the mode.</summary>
    static void MakeAHero(string name, int count)
    {
        Command("send Menu_Char(Clone) onSelectButton");
        Until(() => Shown("Dialog_Background_Square(Clone)/_TitleText"), "the create dialog");
        Command("text _createDialogContent/_cdNameField " + name);
        Until(() => Shown("_cdWarning: " + TorchStringTable.Instance.GetString("char_create_avail_name")), "the name check");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => JDGameData.GetCharCount() == count, "the hero made");
        Assert.Contains(Engine.ScreenTexts(), t => t.Contains("NameValue: " + name));
        Assert.DoesNotContain(Engine.ScreenTexts(), t => t.Contains("_cdDesc") || t.Contains("_cdNameField") || t.Contains("_cdWarning") || t.Contains("_createVisibles"));
    }

    static void DeleteTheHero(CharController chars)
    {
        Command("send Menu_Char(Clone) onDeleteButton");
        Until(() => Shown("_warningDialogContent/_wdWarning: ") && !UIManager.instance.blockInput, "the delete's warning");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => Shown("_deleteDialogContent/_ddCode: ") && !UIManager.instance.blockInput, "the delete's code");
        Command("text _deleteDialogContent/_ddCodeField " + chars._ddCode.Text.Trim('-', ' '));
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
    }

    // A second hero made in the second slot and deleted by its code: the slot offers a new hero, with nothing left
    // of the deleted one (its level and class go with its name). The last one deleted, the screen offers a new hero, with no slot.
    [Fact]
    public void AHeroIsDeletedByItsCodeAndItsSlotOffersANewHero()
    {
        using (new Playthrough())
        {
            Launch();
            Until(() => Shown("LogoController/_hiveLoginButton"), "the title's login buttons");
            Command("send LogoController onHiveLoginButton");
            Until(() => Shown("Menu_Char(Clone)/_createVisibles[0]/_charDescTitle") && !UIManager.instance.blockInput, "the character screen");
            MakeAHero("Staying", 1);
            CharController chars = Object.FindObjectOfType(typeof(CharController)) as CharController;
            Command("send Menu_Char(Clone) onCharSlot2");
            Until(() => chars._selectClassButton.gameObject.activeSelf && !UIManager.instance.blockInput, "the second slot's classes");
            MakeAHero("Goner", 2);
            DeleteTheHero(chars);
            Until(() => JDGameData.GetCharCount() == 1 && Shown("_charSlots[1].DescValue: New hero"), "the hero deleted");
            Assert.True(Shown("_charSlots[0].NameValue: Staying"));
            Assert.DoesNotContain(Engine.ScreenTexts(), t => t.Contains("Goner") || t.Contains("_charSlots[1].LevelClassValue") || t.Contains("_deleteDialogContent"));
            DeleteTheHero(chars);
            Until(() => JDGameData.GetCharCount() == 0 && chars._selectClassButton.gameObject.activeInHierarchy && !UIManager.instance.blockInput, "the last hero deleted");
            Assert.DoesNotContain(Engine.ScreenTexts(), t => t.Contains("_charSlots") || t.Contains("Staying"));
            MakeAHero("Anew", 1);
        }
    }

    [Fact]
    public void TheSavageIsUnlockedForGemsOnAFreshStartAndForGoldAfterAChangeOfCharacter()
    {
        using (new Playthrough())
        {
            // A fresh start has no character of level 20 for the gold: 50 gems, once confirmed.
            Launch();
            Until(() => Shown("LogoController/_hiveLoginButton"), "the title's login buttons");
            Command("send LogoController onHiveLoginButton");
            Until(() => Application.loadedLevelName == UIConst.Scene.INTRO && JDGameData.IntroPlayed, "the intro");
            Launch();
            Until(() => Shown("LogoController/_startButton"), "the title's start button");
            Command("send LogoController onStartButton");
            Until(() => Shown("Menu_Char(Clone)/_createVisibles[0]/_charDescTitle") && !UIManager.instance.blockInput, "the character screen");
            CharController chars = UnlockTheSavage("onUnlockGemButton");
            Assert.False(chars._unlockGoldButton.controlIsEnabled);
            TapDialog("Char_Recruit_popup_title", 1);
            MakeTheSavage(chars, "GemSavage", 1);
        }
        using (new Playthrough())
        {
            // From the village, Settings' change of character: the level-30 warrior lets the gold buy it, 5000.
            MenusTests.PastTheSalesPopup("GoldWarrior");
            Command("send Menu_Top(Clone) onButtonSetting");
            Until(() => Shown("Dialog_Setting(Clone)/_taAccountInfo"), "the settings");
            Command("send Dialog_Setting(Clone) onTAChangeCharButton");
            Until(() => Shown("Menu_Char(Clone)/_selectVisibles[0]/_charSlots[0].NameValue: GoldWarrior") && !UIManager.instance.blockInput, "the character screen");
            Command("send Menu_Char(Clone) onCharSlot2");
            CharController chars = UnlockTheSavage("onUnlockGoldButton");
            Until(() => JDGameData.Gold == 6000u, "the gold paid");
            MakeTheSavage(chars, "GoldSavage", 2);
        }
    }

    [Fact]
    public void AJewelGoesIntoTheSocketAndOut()
    {
        using (new Playthrough())
        {
            OpenBag("BagJewel");
            // The magic chest has an empty socket: its jewel menu lists the garnet, which goes in for gold.
            Tap(300101);
            Command("send Menu_Inventory(Clone) OnButtonJewel");
            Until(() => Shown("Menu_Modify(Clone)/_modifyTitle: " + TorchStringTable.Instance.GetString("modify_jewel_title")) && !UIManager.instance.blockInput, "the jewel menu");
            Tap(1500101, Object.FindObjectOfType(typeof(ModifyController)) as ModifyController);
            Command("send Menu_Modify(Clone) OnButtonEquip");
            Until(() => JDGameData.GetSelCharItem(1500101u) == null && Shown("Menu_Top(Clone)/_goldButton/spriteText: 10000")
                && Shown("_jewelSlotButtons[0]._equipButton/spriteText: " + TorchStringTable.Instance.GetString("min_attack", true)), "the garnet in the socket");
            // Taken out again, protected, for gems (the button says so).
            Command("send Menu_Modify(Clone) OnButtonSlot1");
            Until(() => Shown("_buttons[2].Button/spriteText: Remove safely"), "the protected removal's button");
            TapDialog("modify_jewel_separate_title", 2);
            Until(() => JDGameData.GetSelCharItem(1500101u) != null && Shown("Menu_Top(Clone)/_gemButton/spriteText: 95"), "the garnet back");
        }
    }

    [Fact]
    public void TheEpicAmuletGetsNewOptions()
    {
        using (new Playthrough())
        {
            OpenBag("BagOption");
            // Options change on epic items and above: the dialog lists what the server says they may become.
            Tap(700101);
            Assert.True(Bag._optionButton.controlIsEnabled);
            Command("send Menu_Inventory(Clone) OnButtonOption");
            // New ones for 30 gems, once confirmed.
            TapDialog("inven_option", 2);
            Engine.RunFrames(2);
            TapDialog("inven_option", 1);
            Until(() => Shown("OptionResultAfter/_optionItemPrefab(Clone)/StatTitle: " + TorchStringTable.Instance.GetString("min_attack", true))
                && Shown("Menu_Top(Clone)/_gemButton/spriteText: 70"), "the amulet's new options");
        }
    }

    [Fact]
    public void TheSetRingIsUpgradedFromTheOptionDialogsSetTab()
    {
        using (new Playthrough())
        {
            OpenBag("BagSet");
            // The epic set ring of the start (set 1, sub grade 0): the option dialog's set tab shows its set and what it becomes.
            Tap(600201);
            Command("send Menu_Inventory(Clone) OnButtonOption");
            Until(() => Shown("_optionItemPrefab(Clone)/StatTitle") && !UIManager.instance.blockInput, "the option dialog");
            Assert.True(Engine.Tap(Object.FindObjectsOfType(typeof(TileButtonHandler)).Cast<TileButtonHandler>().Single(t => t.name == "set_upgrade_tab").gameObject));
            Until(() => Shown("_buttons[2].ValueText: 20") && Shown(TorchStringTable.Instance.GetString("set_name_1")), "the set tab");
            // For 20 gems, once confirmed: the ring is its set's next sub grade.
            TapDialog("inven_option", 2);
            Engine.RunFrames(2);
            TapDialog("sub_tab_set_upgrade", 1);
            Until(() => JDGameData.GetSelCharItem(600202u) != null && JDGameData.GetSelCharItem(600201u) == null
                && Shown("Menu_Top(Clone)/_gemButton/spriteText: 80"), "the ring upgraded");
        }
    }

    [Fact]
    public void TheEpicAmuletEvolves()
    {
        using (new Playthrough())
        {
            OpenBag("BagEvolve");
            // An amulet evolves: the server names what it becomes and the stone it takes, the player pays 3000 gold.
            Tap(700101);
            Command("send Menu_Inventory(Clone) OnButtonEnchant");
            Until(() => Bag._evolveDialogContent.DB != null && !UIManager.instance.blockInput, "the evolve dialog");
            Assert.Contains(Engine.ScreenTexts(), t => t.Contains("_evolveToItem.ItemName") && t.Contains(TorchStringTable.Instance.GetString("item_amulet_02")));
            Assert.True(Engine.Tap(Bag._evolveDialogContent.DB._buttons[1].Button.gameObject));
            Until(() => JDGameData.GetSelCharItem(700102u) != null && JDGameData.GetSelCharItem(3040000u).stackCount == 0
                && Shown("Menu_Top(Clone)/_goldButton/spriteText: 8000"), "the amulet evolved");
            // The used-up stone leaves the bag's count, as its list (the 18 of the start, less the stone).
            Assert.Equal(17u, JDGameData.CurInvenSize);
            // The evolved amulet is marked (its panel's enchant icon, at enchant level 0, in the break dialog).
            Command("key Escape");
            Until(() => !Shown("Dialog_ItemDetail(Clone)") && !UIManager.instance.blockInput, "the evolve's detail closed");
            Tap(700102);
            Command("send Menu_Inventory(Clone) OnButtonSell");
            Until(() => Bag._breakDialogContent.DB != null && !UIManager.instance.blockInput, "the break dialog");
            Assert.True(Bag._breakFromItem.EnchantIcon.gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheChestAtItsTopLevelEvolvesAtOnceForTheGemOfTheGoldItLacks()
    {
        using (new Playthrough())
        {
            OpenBag("BagEvolveInstant");
            // The garnet put in the chest's socket (1000) and the rune bag's expansion (10000) leave no gold, 1000 short of the chest's evolve.
            Tap(300101);
            Command("send Menu_Inventory(Clone) OnButtonJewel");
            Until(() => Shown("Menu_Modify(Clone)/_modifyTitle: " + TorchStringTable.Instance.GetString("modify_jewel_title")) && !UIManager.instance.blockInput, "the jewel menu");
            Tap(1500101, Object.FindObjectOfType(typeof(ModifyController)) as ModifyController);
            Command("send Menu_Modify(Clone) OnButtonEquip");
            Until(() => JDGameData.GetSelCharItem(1500101u) == null && JDGameData.Gold == 10000 && !UIManager.instance.blockInput, "the garnet in the socket");
            Command("key Escape");
            Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue") && !UIManager.instance.blockInput, "the bag again");
            Assert.True(TopMenuController.ShowInvenExpandDialog(true));
            TapDialog("inven_dialog_expand_title", 1);
            Engine.RunFrames(2);
            TapDialog("inven_dialog_expand_title", 1);
            Until(() => JDGameData.Gold == 0 && !UIManager.instance.blockInput, "the rune bag expanded");
            // The magic chest, enchanted to its top level for 28 gems (a gem each 200 of its maxExp), is evolvable.
            Tap(300101);
            Command("send Menu_Inventory(Clone) OnButtonEnchant");
            Until(() => Shown("Menu_Modify(Clone)/_modifyTitle: " + TorchStringTable.Instance.GetString("modify_enchant_title")) && !UIManager.instance.blockInput, "the enchant menu");
            Command("send Menu_Modify(Clone) OnButtonEnchantMax");
            TapDialog("modify_dialog_enchant_maximum_title", 1);
            Until(() => Shown("Menu_Modify(Clone)/_enchantEnchantText: 10/10") && JDGameData.GetSelCharItem(300101u).evolvable && !UIManager.instance.blockInput, "the chest at its top level");
            Command("key Escape");
            Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue") && !UIManager.instance.blockInput, "the bag again");
            Tap(300101);
            Command("send Menu_Inventory(Clone) OnButtonEnchant");
            Until(() => Bag._evolveDialogContent.DB != null && !UIManager.instance.blockInput, "the evolve dialog");
            // Its instant button: the instant dialog lists the missing 1000 gold for 2 gems (the client's float 0.001 gem a gold, rounded up), the stone
            // being there; 2 are taken.
            Assert.True(Engine.Tap(Bag._evolveDialogContent.DB._buttons[2].Button.gameObject));
            Until(() => Bag._evolveInstantMaterialContent.DB != null && !UIManager.instance.blockInput, "the instant evolve's dialog");
            Assert.True(Shown("Mat1/gem_count: 2") && Bag._evolveInstantMaterialContent.DB._buttons[1].ValueText.Text == "2");
            Assert.True(Engine.Tap(Bag._evolveInstantMaterialContent.DB._buttons[1].Button.gameObject));
            Until(() => JDGameData.GetSelCharItem(300102u) != null && Shown("Menu_Top(Clone)/_gemButton/spriteText: 70"), "the chest evolved");
            // The used-up stone's row and the bag's count go at once (the 18 of the start, less the garnet and the stone).
            Assert.DoesNotContain(Bag.GetComponentsInChildren<InvenItemListItemContainer>().SelectMany(r => new[] { r.Top, r.Bottom }), p => p.ItemInfo != null && p.ItemInfo.itemType == 3020000);
            Assert.EndsWith("16/30", Bag._invenSizeValue.Text);
            // The used-up stone leaves the bag: the server holds it no more.
            var select = new RPCContext();
            SceneManager.Instance.StartCoroutine(Network.Instance.RPC_CharSelectReq(select, JDGameData.GetSelCharNo()));
            Until(() => select._ans != null, "the character's data");
            Assert.DoesNotContain(Network.Instance.Deserialize<obritia.Game.CharSelectAns>(select._ans).charData.items, i => i.itemType == 3020000);
        }
    }

    [Fact]
    public void TheRingIsFusedWithAnother()
    {
        using (new Playthrough())
        {
            OpenBag("BagCombine");
            // A ring fuses with another of its kind: the server says what it becomes and the stone it takes.
            Tap(600101);
            Command("send Menu_Inventory(Clone) OnButtonCombine");
            CombineController combine = null;
            Until(() => (combine = Object.FindObjectOfType(typeof(CombineController)) as CombineController) != null && !UIManager.instance.blockInput, "the combine menu");
            Tap(600101, combine);
            Until(() => !string.IsNullOrEmpty(combine._toItem.ItemName.Text), "the fusion's preview");
            string preview = combine._toItem.ItemName.Text;
            Command("send Menu_Combine(Clone) OnButtonCombineGold");
            // The magic ring (level 3) becomes what the preview shows, a ring of the next grade (the silver ring), a level up, for 100 gold a level.
            Until(() => JDGameData.GetSelCharItem(600102u) != null && JDGameData.GetSelCharItem(600102u).itemLevel == 4 && JDGameData.GetSelCharItem(3020000u).stackCount == 0
                && Shown("Menu_Top(Clone)/_goldButton/spriteText: 10700"), "the ring fused");
            TorchItemDef.ItemData made = TorchItemManager.Instance.GetItemData(600102u);
            Assert.Equal(TorchColorTag.ColoredItemCategory(made.grade, made.category), preview);
        }
    }

    [Fact]
    public void TheSetRingTakesTheRingsSlotAndTheClosedBagLetsThePlayerWalkToTheRoulette()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("BagSwap");
            Command("send Menu_Top(Clone) onButtonInven");
            Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue") && !UIManager.instance.blockInput, "the bag");
            // The magic ring, then the set ring, into the one ring slot: the first comes off.
            Tap(600101);
            Command("send Menu_Inventory(Clone) OnButtonEquip");
            Until(() => Bag._ringSlot.Info != null && Bag._ringSlot.Info.itemType == 600101, "the ring in its slot");
            // The set ring's set bonus is off while its one piece is not on (the client's stats skip it), on once it is.
            Assert.True(JDGameData.GetSetItemInfo(1).options.Single().disable);
            Tap(600201);
            Command("send Menu_Inventory(Clone) OnButtonEquip");
            Until(() => Bag._ringSlot.Info != null && Bag._ringSlot.Info.itemType == 600201, "the set ring in its slot");
            // The equip's answer counts its set (the detail's "(1/1)") at once, not at the next start.
            Assert.True(JDGameData.GetSetItemInfo(1).pieceCount == 1 && !JDGameData.GetSetItemInfo(1).options.Single().disable);
            // What the next start reads: the set ring alone is worn.
            var select = new RPCContext();
            SceneManager.Instance.StartCoroutine(Network.Instance.RPC_CharSelectReq(select, JDGameData.GetSelCharNo()));
            Until(() => select._ans != null, "the character's data");
            var rings = Network.Instance.Deserialize<obritia.Game.CharSelectAns>(select._ans).charData.items.Where(i => i.itemType == 600101 || i.itemType == 600201);
            Assert.Equal(new uint[] { 600201 }, rings.Where(i => i.status == ItemStatus.EQUIPED).Select(i => i.itemType));

            // Closed by the back key, the bag gives the player back to the village: walked up, the roulette offers its enter button.
            Until(() => !UIManager.instance.blockInput, "the bag's input");
            Command("key Escape");
            // The day's reward shows once the top menu is back on its own; its OK closes it.
            Until(() => Shown("Dialog_DailyReward(Clone)/_resetText") && !UIManager.instance.blockInput, "the bag closed, the daily reward");
            Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
            Until(() => !Shown("Dialog_DailyReward(Clone)") && !UIManager.instance.blockInput, "the daily reward closed");
            Command("touch 200 200 200 320 2");
            Until(() => Shown("Game_Village(Clone)/_npcEnterButton/spriteText: Enter"), "the roulette's enter button");
        }
    }

    [Fact]
    public void TheRingIsFusedAtOnceForTheGemsOfTheStoneItLacks()
    {
        using (new Playthrough())
        {
            OpenBag("BagInstant");
            // The ring's stone sold (12 gold, ItemSellCostTable's magic grade), the ring fuses at once: the dialog lists the stone
            // for a gem, the server takes it and the fusion's 300 gold (100 a level).
            Tap(3020000);
            Command("send Menu_Inventory(Clone) OnButtonSell");
            Assert.True(Engine.Tap(Bag._sellDialogContent.DB._buttons[1].Button.gameObject));
            Until(() => JDGameData.GetSelCharItem(3020000u) == null && Shown("Menu_Top(Clone)/_goldButton/spriteText: 11012"), "the stone sold");
            Tap(600101);
            Command("send Menu_Inventory(Clone) OnButtonCombine");
            CombineController combine = null;
            Until(() => (combine = Object.FindObjectOfType(typeof(CombineController)) as CombineController) != null && !UIManager.instance.blockInput, "the combine menu");
            Tap(600101, combine);
            Command("send Menu_Combine(Clone) OnButtonCombineInstant");
            Until(() => combine._combineInstantMaterialContent.DB != null && !UIManager.instance.blockInput, "the instant fusion's dialog");
            Assert.True(Shown("Mat1/gem_count: 1") && Shown("Mat2/gem_count: 0") && combine._combineInstantMaterialContent.DB._buttons[1].ValueText.Text == "1");
            Assert.True(Engine.Tap(combine._combineInstantMaterialContent.DB._buttons[1].Button.gameObject));
            Until(() => JDGameData.GetSelCharItem(600102u) != null && JDGameData.GetSelCharItem(600102u).itemLevel == 4 && Shown("Menu_Top(Clone)/_gemButton/spriteText: 99")
                && Shown("Menu_Top(Clone)/_goldButton/spriteText: 10712"), "the ring fused at once");
        }
    }
}
