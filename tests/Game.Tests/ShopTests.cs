using System;
using System.Linq;
using PridaRix;
using UnityEngine;
using Xunit;

// The shop, the sales, the daily reward and the settings, opened in the village by the handlers a
// player taps, after a real login against the servers stand-in (Data/products.json's products).
[Collection("Engine")]
public class ShopTests
{
    static string Text(string key) { return TorchStringTable.Instance.GetString(key); }

    /// <summary>The buy button of the shop's row that shows the product's name.</summary>
    static void Buy(string product)
    {
        ShopItemListItemContainer row = null;
        Playthrough.Until(() => (row = UnityEngine.Object.FindObjectsOfType(typeof(ShopItemListItemContainer)).Cast<ShopItemListItemContainer>()
            .FirstOrDefault(r => r.GetComponentsInChildren<SpriteText>().Any(t => t.Text == product))) != null, "the row of " + product);
        row.SendMessage("onBuyButton");
    }

    [Fact]
    public void EachShopTabListsItsProducts()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("ShopTabs");
            Playthrough.Command("send Menu_Top(Clone) onButtonShop");
            string row = "Menu_Shop(Clone)/_itemList/_itemPrefab(Clone)/";
            // The event tab: the store's packages, at their store price.
            Playthrough.Until(() => Playthrough.Shown(row + "spriteText: Starter package"), "the event tab's products");
            Assert.True(Playthrough.Shown(row + "_iapPrice: US$2.99"));
            foreach (var tab in new[] { new[] { "Equip", "Equipment box" }, new[] { "Gem", "Gem pile" }, new[] { "Util", "Energy drink" } })
            {
                Playthrough.Command("send Menu_Shop(Clone) onTab" + tab[0] + "Button");
                Playthrough.Until(() => Playthrough.Shown(row + "spriteText: " + tab[1]), "the " + tab[0] + " tab's products");
            }
            Assert.True(Playthrough.Shown(row + "spriteText: Potion bundle"));
        }
    }

    [Fact]
    public void EnergyIsBoughtForGemsAndTooFewGemsOfferTheGemTab()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("ShopEnergy");
            int energy = JDGameData.GetItemCount(JDItemID.Energy);
            // The energy button opens the util tab: 30 energy for 5 gems.
            Playthrough.Command("send Menu_Top(Clone) onButtonEnergy");
            Buy("Energy drink");
            Playthrough.Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
            Playthrough.Until(() => Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 95"), "the energy bought");
            Assert.Equal(energy + 30, JDGameData.GetItemCount(JDItemID.Energy));

            // 95 gems don't buy the 100-gem gold chest: the shop offers the gem tab instead.
            Playthrough.Until(() => !UIManager.instance.blockInput, "the purchase's notice");
            SocialPlay.TapDialog(Text("notice"), 0);
            Playthrough.Command("send Menu_Shop(Clone) onTabGoldButton");
            Buy("Gold chest");
            Playthrough.Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
            Playthrough.Until(() => Playthrough.Shown("_ContentText: " + Text("common_low_gem_ask")), "the low-gem dialog");
            SocialPlay.TapDialog(Text("common_low_gem_title"), 1);
            Playthrough.Until(() => Playthrough.Shown("Menu_Shop(Clone)/_itemList/_itemPrefab(Clone)/spriteText: Gem pile"), "the gem tab");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 95"));
        }
    }

    [Fact]
    public void AGachaBoxDrawsOneOfItsItemsAndShowsIt()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("ShopGacha");
            Playthrough.Command("send Menu_Top(Clone) onButtonShop");
            Playthrough.Command("send Menu_Shop(Clone) onTabEquipButton");
            // Data/products.json's G_GACHA_01: one of four items for 30 gems; the dialog shows them all.
            Buy("Equipment box");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/_buttons[1].ValueText: 30"), "the gacha dialog");
            Assert.Equal(4, UnityEngine.Object.FindObjectOfType<ShopController>()._bgdAvailableItems.Count(i => i.ItemData != null));
            int items = JDGameData.GetSelectedCharData().items.Count;
            Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            Playthrough.Until(() => Playthrough.Shown("Dialog_ItemDetail(Clone)"), "the drawn item");
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 70"));
            Assert.Equal(items + 1, JDGameData.GetSelectedCharData().items.Count);
            uint drawn = JDGameData.GetSelectedCharData().items.Last().itemType;
            Assert.Contains(drawn, new uint[] { 100102, 200101, 300101, 600101 });
            Assert.Contains(Engine.ScreenTexts(), t => t.Contains("Dialog_ItemDetail(Clone)") && t.Contains(TorchItemManager.Instance.GetItemData(drawn).displayName));
        }
    }

    [Fact]
    public void AStoreProductShowsItsStorePriceAndItsPurchaseAnswersUnpaid()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("ShopStore");
            // The gem tab's G_GEM_100 is sold in the store under one of the ids the platform SDK knows.
            Playthrough.Command("send Menu_Top(Clone) onButtonGem");
            Playthrough.Until(() => Playthrough.Shown("Menu_Shop(Clone)/_itemList/_itemPrefab(Clone)/_iapPrice: US$0.99"), "the store price");
            Assert.NotNull(Hive.Instance.GetMarketProductInfo("com.ralratia.darknessreborn2.android.google.global.normal.100gems"));
            Buy("Gem pile");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Background_Shop(Clone)/_buttons[1].Button/spriteText: " + Text("buy") + " US$0.99"), "the buy dialog");
            Playthrough.Command("tap Dialog_Background_Shop(Clone)/_buttons[1].Button");
            // The store answers unpaid (cancelled): nothing is bought, and no notice follows.
            Engine.RunSeconds(2f);
            Assert.False(TorchSpinner.Instance.IsSpinnerOn());
            Assert.False(Playthrough.Shown("_ContentText: " + string.Format(Text("buy_complete_a"), "Gem pile")));
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 100"));
        }
    }

    [Fact]
    public void TheEventShortcutShowsTheSalesBundlesPagesAndABuyAnswersUnpaid()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("ShopBundles");
            // Data/products.json's event sales (sale 10): E_EVENT_01 alone, then the E_BUNDLE pair on a page of its own.
            Playthrough.Command("send Game_Village(Clone) onEventShortcut");
            Playthrough.Until(() => Playthrough.Shown("Dialog_Sale_Bundles(Clone)/_normalProductName: Launch event"), "the first page");
            Assert.True(Playthrough.Shown("Dialog_Sale_Bundles(Clone)/_timedSaleEntry.CurrPrice: US$9.99"));
            var pages = UnityEngine.Object.FindObjectsOfType(typeof(TileButtonHandler)).Cast<TileButtonHandler>().Where(b => b.name == "_pageBtn(Clone)").ToList();
            Assert.Equal(2, pages.Count);

            Assert.True(Engine.Tap(pages.Single(p => p.GetComponent<SpriteText>().Text.EndsWith("]2")).gameObject));
            Playthrough.Until(() => Playthrough.Shown("Dialog_Sale_Bundles(Clone)/_salesEntries[1].ProductName: Event gold"), "the bundle's page");
            Assert.True(Playthrough.Shown("Dialog_Sale_Bundles(Clone)/_salesEntries[0].ProductName: Event gems"));
            Assert.True(Playthrough.Shown("Dialog_Sale_Bundles(Clone)/_salesEntries[0].CurrPrice: US$1.99"));

            // The store answers unpaid: the dialog stays, nothing is bought.
            Playthrough.Command("send Dialog_Sale_Bundles(Clone) onBuyButton0");
            Engine.RunSeconds(2f);
            Assert.True(Playthrough.Shown("Dialog_Sale_Bundles(Clone)/_salesEntries[0].ProductName: Event gems"));
            Assert.True(Playthrough.Shown("Menu_Top(Clone)/_gemButton/spriteText: 100"));
        }
    }

    [Fact]
    public void TheDailyRewardShowsTheWeekTodaysRewardAndTheDaysLeft()
    {
        using (new Playthrough())
        {
            // The day's first entry into the village gives Data/start.json's first daily reward, shown once the
            // top menu is back on its own (past the village's helper, here after the shop is closed).
            MenusTests.PastTheSalesPopup("ShopDaily");
            Playthrough.Command("send Menu_Top(Clone) onButtonShop");
            Playthrough.Until(() => Playthrough.Shown("Menu_Shop(Clone)/_itemList/_itemPrefab(Clone)"), "the shop");
            Playthrough.Command("send Menu_Top(Clone) onButtonBack");
            Playthrough.Until(() => Playthrough.Shown("Dialog_DailyReward(Clone)/_dayPanels[0].DayTitle: " + Text("daily_reward_today")), "the daily reward");
            Assert.True(Playthrough.Shown("Dialog_DailyReward(Clone)/_dayPanels[6].DayTitle: 7"));
            Assert.True(Playthrough.Shown("Dialog_DailyReward(Clone)/_resetText: " + string.Format(Text("daily_reward_reset_f"), 6)));
        }
    }

    [Fact]
    public void ALanguageChosenInTheSettingsIsKeptForTheNextStart()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("ShopLang");
            Playthrough.Command("send Menu_Top(Clone) onButtonSetting");
            Playthrough.Command("send Dialog_Setting(Clone) onTGLButton");
            // The login server's languages: English and Korean.
            Playthrough.Until(() => Playthrough.Shown("Dialog_Setting(Clone)/_tgLangButtons[1].LangButton/spriteText: Korean"), "the languages");
            Playthrough.Command("tap Dialog_Setting(Clone)/_tgLangButtons[1].LangButton");
            SocialPlay.TapDialog(Text("setting_title"), 0);
            Playthrough.Until(() => Playthrough.Shown("_ContentText: " + Text("setting_lang_changed")), "the notice");

            // The next start reads the table in Korean.
            Playthrough.Launch();
            Playthrough.Until(() => Playthrough.Shown("LogoController/_startButton/spriteText: 화면을 터치하세요"), "the Korean title");
            Assert.Equal(obritia.Common.Lang.e_Ko, TorchStringTable.Instance.GetLangId());
        }
    }

    [Fact]
    public void AnotherServerPickedInTheSettingsLogsInThere()
    {
        using (new Playthrough())
        {
            MenusTests.PastTheSalesPopup("ShopServer");
            Playthrough.Command("send Menu_Top(Clone) onButtonSetting");
            Playthrough.Command("send Dialog_Setting(Clone) onTAChangeServerButton");
            // The login server lists this machine twice, the second time as localhost.
            Playthrough.Until(() => Playthrough.Shown("Dialog_ServerList(Clone)/_serverInfo[1]._textServerName: This machine (localhost)"), "the servers");
            Playthrough.Command("tap Dialog_ServerList(Clone)/_serverInfo[1]._button");
            SocialPlay.TapDialog(Text("server_dialog_title"), 1);

            // Back to the title, which logs in to localhost: the character is there.
            Playthrough.Until(() => Application.loadedLevelName == UIConst.Scene.LOGO && Playthrough.Shown("LogoController/_startButton"), "the title");
            Assert.Equal("localhost", JDGameData.ServerUrl);
            Playthrough.Command("send LogoController onStartButton");
            Playthrough.Until(() => Playthrough.Shown("Menu_Char(Clone)/_selectVisibles[0]/_charSlots[0].NameValue: ShopServer"), "the character on the character screen");
        }
    }

    [Fact]
    public void WithoutTheAddressLookUpARegionPickedOnTheTitleLogsIn()
    {
        // A servers stand-in whose look-up has no server for the device, and the region's host names
        // pointed at this machine; the next test starts the usual stand-in again.
        Environment.SetEnvironmentVariable("SERVERS_LOOKUP", "off");
        Environment.SetEnvironmentVariable("GAME_HOST_ADDRESS", "127.0.0.1");
        Playthrough.StopServers();
        try
        {
            using (new Playthrough())
            {
                Playthrough.Launch();
                Playthrough.Until(() => Playthrough.Shown("LogoController/_hiveLoginButton") && UnityEngine.Object.FindObjectOfType<LogoController>()._serverSelectContent.DB != null, "the region picker");
                Assert.Equal("", JDGameData.ServerUrl);
                Assert.True(Playthrough.Shown("_serverSelectContent/Region5/spriteText: Global"));
                Playthrough.Command("tap _serverSelectContent/Region5");
                Playthrough.Until(() => JDGameData.ServerUrl == "da2-eu-front.publisher.example", "the region's server");
                Playthrough.Command("send LogoController onHiveLoginButton");
                Playthrough.Until(() => Application.loadedLevelName == UIConst.Scene.INTRO && JDGameData.IntroPlayed, "the intro, past the login");
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("SERVERS_LOOKUP", null);
            Environment.SetEnvironmentVariable("GAME_HOST_ADDRESS", null);
            Playthrough.StopServers();
        }
    }
}
