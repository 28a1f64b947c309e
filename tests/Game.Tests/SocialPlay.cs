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

// The social tests' player: Playthrough's player in the village with a new character, reading the
// village's first tutorial on the way.
public sealed class SocialPlay : IDisposable
{
    readonly Playthrough _play;

    public SocialPlay() : this("Player") { }

    internal SocialPlay(string charName)
    {
        _play = new Playthrough();
        try { Enter(charName); }
        catch { Dispose(); throw; }
    }

    void Enter(string charName)
    {
        Playthrough.IntoVillage(charName);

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

    public void Dispose() { _play.Dispose(); }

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
