using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PridaRix;
using UnityEngine;
using Xunit;

// The start's job: the program run by Start from its first scene, the way a player goes, with the
// README's typed commands, against the servers stand-in (Playthrough's). Both run as processes, as a
// player starts them.
[Collection("Engine")]
public class StartTests : IDisposable
{
    readonly Playthrough _play = new Playthrough();
    readonly StringBuilder _output = new StringBuilder();
    Process _game;

    public void Dispose()
    {
        if (_game != null)
        {
            try { _game.Kill(); } catch (InvalidOperationException) { }
            _game.Dispose();
        }
        _play.Dispose();
    }

    Process Run(string dll, params string[] env)
    {
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        for (int i = 0; i < env.Length; i += 2) psi.Environment[env[i]] = env[i + 1];
        Process p = Process.Start(psi);
        DataReceivedEventHandler keep = (s, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
        p.OutputDataReceived += keep;
        p.ErrorDataReceived += keep;
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }

    // A start of the program, with the data it keeps between starts.
    void Launch()
    {
        if (_game != null) { Type("quit"); _game.WaitForExit(30000); }
        lock (_output) _output.Clear();
        _game = Run("Start.dll", "GAME_HTTP_BASE", Playthrough.HttpBase, "GAME_PERSISTENT_DIR", _play.DataDir);
    }

    void Type(string line) { _game.StandardInput.WriteLine(line); }

    // Waits (looking at the screen) until the output shows the text; the output up to then.
    string Until(string text, string what)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < TimeSpan.FromSeconds(60))
        {
            lock (_output) if (_output.ToString().Contains(text)) { string seen = _output.ToString(); _output.Clear(); return seen; }
            if (_game != null) { Type("wait 0.5"); Type("screen"); }
            Thread.Sleep(500);
        }
        lock (_output) Assert.Fail("never reached: " + what + "\n" + _output);
        return null;
    }

    [Fact]
    public void APlayerGoesFromTheLogoThroughTheCharacterScreenIntoTheVillage()
    {
        // First start: the download, sign-in and login, then the intro, which plays once, to the character screen.
        Launch();
        Until("LogoController/_hiveLoginButton/spriteText", "the title's login buttons");
        Type("send LogoController onHiveLoginButton");
        Until("Menu_Char(Clone)/_createVisibles[0]/_charDescTitle", "the intro's end: the character screen");

        // Next start: the stored sign-in, the character screen, a character made and selected.
        Launch();
        Until("LogoController/_startButton/spriteText", "the title's start button");
        Type("send LogoController onStartButton");
        Until("Menu_Char(Clone)/_createVisibles[0]/_charDescTitle", "the character screen");
        Type("send Menu_Char(Clone) onSelectButton");
        Until("Dialog_Background_Square(Clone)/_buttons[1].Button", "the create dialog");
        Type("text _createDialogContent/_cdNameField Tester");
        Until("_createDialogContent/_cdWarning", "the name check");
        Type("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until("Menu_Char(Clone)/_selectVisibles[0]/_charSlots[0].NameValue: Tester", "the character in its slot");
        // The delete button's warning says what a delete does; its cancel keeps the character.
        Type("send Menu_Char(Clone) onDeleteButton");
        Until("_wdWarning: A deleted hero can't be restored.", "the delete's warning");
        Type("tap Dialog_Background_Square(Clone)/_buttons[0].Button");
        Type("send Menu_Char(Clone) onStartButton");
        Until("UIStack/Game_Village(Clone)", "the village");
        Type("screen");
        // The village's HUD has no combat stat panel or potion buttons (a stage's).
        string village = Until("UIStack/Menu_Top(Clone)/_topShopButton", "the village's top menu");
        Assert.DoesNotContain("_charStatController", village);
        Assert.DoesNotContain("UI_Potion_", village);
    }
}

// What the start's scenes hold, reached the way a player goes (in this process, through Playthrough): the
// title's sign-ins and the logout, and the village's NPCs, each walked to with a drag of the joystick (from
// where the player comes in: the roulette up the screen, the recruit NPC to the right, the campaign portal
// to the left), then entered by the village's enter button.
[Collection("Engine")]
public class StartScenesTests : IDisposable
{
    readonly Playthrough _play = new Playthrough();
    public void Dispose() { _play.Dispose(); }

    // A new device's guest button: the warning's OK signs a guest in, and the sign-in kept is a guest's.
    [Fact]
    public void TheGuestButtonSignsAGuestInAfterItsWarning()
    {
        Playthrough.Launch();
        Playthrough.Until(() => Playthrough.Shown("LogoController/_guestLoginButton"), "the title's login buttons");
        Playthrough.Command("send LogoController onGuestLoginButton");
        Playthrough.Until(() => Playthrough.Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/spriteText: OK"), "the guest warning");
        Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Playthrough.Until(() => Hive.Instance.GuestLogin && Application.loadedLevelName == UIConst.Scene.INTRO, "the guest signed in, the intro");
        Assert.Equal("guest", C2SModule.Sns.GetLoginType());
    }

    // The account button signs an account in (not a guest); Settings' logout forgets it: the title offers the login buttons again.
    [Fact]
    public void AnAccountLogsOutFromTheSettingsBackToTheLoginButtons()
    {
        SettingsAccountButton("Leaver", false);
        Playthrough.Until(() => Playthrough.Shown("LogoController/_hiveLoginButton"), "the title's login buttons");
        Assert.Null(C2SModule.Sns.GetLoginType());
    }

    // A guest's settings link an account not used before: it takes over the guest's user id, so the heroes stay; the
    // transfer's message and the account's id show.
    [Fact]
    public void AGuestLinksANewAccountFromTheSettingsAndKeepsItsHeroes()
    {
        string guestVid = SettingsAccountButton("Linker", true);
        Playthrough.Until(() => Playthrough.Shown("_ContentText: " + TorchStringTable.Instance.GetString("hive_data_transferred"))
            && Playthrough.Shown("_taAccountInfo: HIVE ID: User_"), "the transfer's message and the account's id");
        Assert.False(Hive.Instance.GuestLogin);
        Assert.Equal(guestVid, Hive.Instance.vid);
        Assert.Equal(1, JDGameData.GetCharCount());
    }

    /// <summary>Into the village signed in as a guest or an account (its user id returned), the sales popup closed, the settings'
    /// account tab's button pressed (an account's logout, a guest's login).</summary>
    static string SettingsAccountButton(string name, bool guest)
    {
        MenusTests.InTheVillage(name, guest);
        Assert.Equal(guest, Hive.Instance.GuestLogin);
        string vid = Hive.Instance.vid;
        Playthrough.Until(() => Playthrough.Shown("Dialog_Sales(Clone)/_dialogTip"), "the sales popup");
        Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");
        Playthrough.Until(() => !Playthrough.Shown("Dialog_Sales(Clone)"), "the sales popup closed");
        Playthrough.Command("send Menu_Top(Clone) onButtonSetting");
        Playthrough.Until(() => Playthrough.Shown("Dialog_Setting(Clone)"), "the settings");
        Playthrough.Command("send Dialog_Setting(Clone) onAccountTab");
        Playthrough.Until(() => Playthrough.Shown("Dialog_Setting(Clone)/_taLogOutButton"), "the settings' account tab");
        Playthrough.Command("send Dialog_Setting(Clone) onTALogoutButton");
        return vid;
    }

    /// <summary>Into the village, a drag of the joystick from its area toward (x, y), until the village offers its enter button; entered.</summary>
    static void WalkAndEnter(string name, string toward)
    {
        MenusTests.InTheVillage(name);
        Playthrough.Command("touch 200 200 " + toward + " 2");
        Playthrough.Until(() => Playthrough.Shown("Game_Village(Clone)/_npcEnterButton/spriteText: Enter"), "the NPC's enter button");
        Playthrough.Command("send Game_Village(Clone) onNPCEnter");
    }

    // The roulette: its free spin pays one of its prizes (Data/start.json's roulette), which the receive dialog shows until its OK; the
    // gems stay. The next spin costs what its confirm says, 5 gems.
    [Fact]
    public void ThePlayerWalksToTheRouletteAndSpinsIt()
    {
        WalkAndEnter("Spinner", "200 320");
        Playthrough.Until(() => Playthrough.Shown("TownRoulette/_roulettePanel/_rouletteSpinButton/spriteText: Spin"), "the roulette's panel");
        uint gems = JDGameData.Gem;
        int items = JDGameData.GetSelectedCharData().items.Sum(i => (int)i.stackCount);
        Playthrough.Command("send TownRoulette onRouletteSpin");
        Playthrough.Until(() => Playthrough.Shown("Dialog_ItemReceive(Clone)/_itemPanels[0].GradeBackground/_itemPanels[0].Name"), "the roulette's pay");
        Assert.Equal(gems, JDGameData.Gem);
        Assert.True(JDGameData.GetSelectedCharData().items.Sum(i => (int)i.stackCount) > items);
        Playthrough.Until(() => !UIManager.instance.blockInput, "the spin's end");
        Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[0].Button");   // its OK: the item goes with the dialog
        Playthrough.Until(() => !Playthrough.Shown("_itemPanels[0].Name") && !UIManager.instance.blockInput, "the pay taken");
        Playthrough.Command("send TownRoulette onRouletteSpin");
        Playthrough.Until(() => Playthrough.Shown("_ContentText: Spin the roulette for 5 gems?") && Playthrough.Shown("_buttons[1].ValueText: 5"), "the spin's price");
        Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Playthrough.Until(() => Playthrough.Shown("Dialog_ItemReceive(Clone)/_itemPanels[0].GradeBackground/_itemPanels[0].Name") && JDGameData.Gem == gems - 5, "the paid spin's pay");
    }

    // The recruit NPC: its Savage button opens the character screen on the Savage.
    [Fact]
    public void ThePlayerWalksToTheRecruitNpcAndReachesTheSavage()
    {
        WalkAndEnter("Recruiter", "320 200");
        Playthrough.Until(() => Playthrough.Shown("_recruitContent/_recruitSAButton/spriteText: Recruit"), "the recruit dialog");
        Playthrough.Command("send RecruitNPC onRecruitSA");
        Playthrough.Until(() => Playthrough.Shown("Menu_Char(Clone)/_createVisibles[0]/_charDescTitle: Savage"), "the Savage on the character screen");
    }

    // The campaign portal, walked into, opens the stage menu.
    [Fact]
    public void ThePlayerWalksIntoTheCampaignPortalToTheStageMenu()
    {
        WalkAndEnter("Walker", "80 200");
        Playthrough.Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null, "the stage menu");
    }
}
