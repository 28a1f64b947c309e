using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PridaRix;
using UnityEngine;
using Xunit;

// The social tests' player: the servers stand-in of Playthrough (game and community servers
// on free ports; the client's login port is fixed), and the program run from its first scene by
// Start's scene list into the village with a new character, the way StartTests goes, reading the
// village's first tutorial on the way.
public sealed class SocialPlay : IDisposable
{
    readonly string _dataDir = Path.Combine(Path.GetTempPath(), "socialtests-" + Guid.NewGuid().ToString("N"));

    public SocialPlay() : this("Player") { }

    SocialPlay(string charName)
    {
        Playthrough.StartServers();
        Environment.SetEnvironmentVariable("GAME_HTTP_BASE", Playthrough.HttpBase);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DIR", _dataDir);
        try { Enter(charName); }
        catch { Dispose(); throw; }
    }

    void Enter(string charName)
    {
        // First start plays the intro; the next one goes to the character screen, where the character is made.
        Launch();
        Until(() => Shown("LogoController/_hiveLoginButton"), "the title's login buttons");
        Command("send LogoController onHiveLoginButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.INTRO && JDGameData.IntroPlayed, "the intro");
        Launch();
        Until(() => Shown("LogoController/_startButton"), "the title's start button");
        Command("send LogoController onStartButton");
        Until(() => Shown("Menu_Char(Clone)/_charDescTitle"), "the character screen");
        Command("send Menu_Char(Clone) onSelectButton");
        Command("text Menu_Char(Clone)/_cdNameField " + charName);
        Command("send Menu_Char(Clone) onCheckDupButton");
        Until(() => Shown("_cdWarning: " + TorchStringTable.Instance.GetString("char_create_avail_name")), "the name check");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => JDGameData.GetCharCount() == 1, "the character created");
        Command("send Menu_Char(Clone) onStartButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Shown("Menu_Top(Clone)/_topShopButton"), "the village");

        // The tutorial job: the village's first tutorial says its lines in turn, each read by a tap.
        Until(() => Shown("UI_ScenarioDialog(Clone)/_desc: Welcome to the village."), "the tutorial's first line");
        Thread.Sleep(550);
        Command("send UI_ScenarioDialog(Clone) OnBackgroundTouch");
        Until(() => Shown("UI_ScenarioDialog(Clone)/_desc: Open the bag to equip your items."), "the tutorial's second line");
        TapThroughScenario();
    }

    /// <summary>Backs out of what a job opened until the top menu is the nearest content again.</summary>
    public static void BackToVillage()
    {
        TopMenuController top = UnityEngine.Object.FindObjectOfType(typeof(TopMenuController)) as TopMenuController;
        for (int i = 0; i < 10 && !UIStackManager.Instance.IsNearest(top._chattingButton.gameObject); i++)
        {
            UIStackManager.Instance.TriggerBack();
            Engine.RunFrames(10);
        }
        Assert.True(UIStackManager.Instance.IsNearest(top._chattingButton.gameObject), "back in the village");
    }

    /// <summary>Taps the scenario dialog (it takes touches half a second after each line) until the tutorial's lines end.</summary>
    public static void TapThroughScenario()
    {
        for (int i = 0; i < 10 && Shown("UI_ScenarioDialog(Clone)/_desc"); i++)
        {
            Thread.Sleep(550);
            Command("send UI_ScenarioDialog(Clone) OnBackgroundTouch");
            Engine.RunFrames(3);
        }
        Assert.False(Shown("UI_ScenarioDialog(Clone)/_desc"));
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(_dataDir, true); } catch (IOException) { }
    }

    static void Launch()
    {
        Engine.Reset();
        Engine.RealTime = false;
        Start.Program.RegisterScenes();
        Engine.Boot(UIConst.Scene.LOGO);
    }

    /// <summary>Runs frames until done; about a third of real time passes a frame, so that the program's
    /// answer timeouts, counted in game time, still leave the servers time to answer.</summary>
    public static void Until(Func<bool> done, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30))
        {
            Engine.Step();
            Thread.Sleep(10);
        }
        Assert.True(done(), "never reached: " + what + "\n" + string.Join("\n", Engine.ScreenTexts()));
    }

    /// <summary>Types into a field once the interface takes input again (a dialog locks it while it opens).</summary>
    public static void Type(string field, string value)
    {
        Until(() => !UIManager.instance.blockInput, "input unlocked");
        Command("text " + field + " " + value);
    }

    public static bool Shown(string text) { return Engine.ScreenTexts().Any(t => t.Contains(text)); }

    public static void Command(string line) { Assert.True(Engine.Command(line), line); }
}
