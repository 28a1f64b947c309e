using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PridaRix;
using obritia.Comm;
using obritia.MessageId;
using UnityEngine;
using Xunit;

// The social tests' player: Playthrough's player in the village with a new character, reading the
// village's first tutorial on the way; before it, another device's walk makes the other player, Buddy.
public sealed class SocialPlay : IDisposable
{
    readonly Playthrough _play;
    /// <summary>The other player's character.</summary>
    public uint BuddyCsn;

    public SocialPlay() : this("Player") { }

    internal SocialPlay(string charName)
    {
        using (new Playthrough())
        {
            // (a name is taken once a run of the servers: another fixture's other player takes its own)
            Playthrough.IntoVillage(charName == "Player" ? "Buddy" : charName + "Pal");
            BuddyCsn = JDGameData.GetSelCharNo();
        }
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

    /// <summary>Taps a button of the open dialog with that title (the village's sales offer may be open beneath it).</summary>
    public static void TapDialog(string title, int button)
    {
        DialogBackground db = UnityEngine.Object.FindObjectsOfType(typeof(DialogBackground)).Cast<DialogBackground>()
            .Last(d => d.gameObject.activeInHierarchy && d._TitleText.Text == title);
        Assert.True(Engine.Tap(db._buttons[button].Button.gameObject));
    }

    /// <summary>Types into a field once the interface takes input again (a dialog locks it while it opens).</summary>
    public static void Type(string field, string value)
    {
        Until(() => !UIManager.instance.blockInput, "input unlocked");
        Command("text " + field + " " + value);
    }

    /// <summary>This player's guild of the name, made from the village's guild dialog (its create steps), back in the village.</summary>
    public static void MakeGuild(string name)
    {
        Command("send Game_Village(Clone) onGuildShortcut");
        Until(() => Shown("Dialog_Guild(Clone)/_gbActionButton/spriteText: Create a guild"), "the guild dialog");
        Command("send Dialog_Guild(Clone) OnGuildAction");
        Type("_guildCreateContent/_gcNameField", name);
        Command("send Dialog_Guild(Clone) OnCreateGuildCheckButton");
        Until(() => Shown("_guildCreateContent/_gcCheckDupText: This guild name is available."), "the name checked");
        TapDialog("Create a guild", 1);
        Until(() => JDGameData.IsGuildMember() && !UIManager.instance.blockInput, "the guild made");
        TapDialog("Create a guild", 0);
        BackToVillage();
    }

    /// <summary>Waits until the mode's floor is loaded, out of the village.</summary>
    public static void FloorStarted(Func<bool> mode)
    {
        Until(() => mode() && Application.loadedLevelName != UIConst.Scene.VILLAGE && TorchLoadingManager.Instance.GetCurrLoadingPage() == null, "the floor started");
    }

    /// <summary>Pauses the game (the pause menu opens the mode's resurrect dialog), then sends that dialog's give-up.</summary>
    public static void PauseAnd(string giveUp)
    {
        Command("send UI_PauseMenu OnPause");
        Until(() => JDConfig.Instance.MenuPhase, "paused");
        Command("send " + giveUp);
    }

    /// <summary>The tower list's floor reads undamaged: its row 100%, its defender's HP at its max.</summary>
    public static void FloorReadsFull()
    {
        string[] hp = Engine.ScreenTexts().Single(t => t.Contains("Menu_GuildTowerList(Clone)/_defenderHPValue: ")).Split(": ")[1].Split('/');
        Assert.True(hp[0] == hp[1] && Shown("_guildTowerListPrefab(Clone)/_towerHPValue: 100%"), "the floor reads full: " + string.Join("/", hp));
    }

    public static bool Shown(string text) { return Engine.ScreenTexts().Any(t => t.Contains(text)); }

    public static void Command(string line) { Assert.True(Engine.Command(line), line); }
}

/// <summary>The other player on the community server, its client's connection there as its CommClient
/// logs in, or on the game server as its Network does (the engine runs one client): what it sends, and
/// what the server sends it.</summary>
public sealed class OtherPlayer : IDisposable
{
    readonly TcpClient _tcp = new TcpClient();
    readonly Servers.Session _session;
    /// <summary>On the game server: the character made and selected.</summary>
    public readonly uint Csn;

    public OtherPlayer(uint csn, int port = 0) : this(port == 0 ? Playthrough.CommPort : port)
    {
        Send(MessageId.COMM_LOGIN_REQ, new CommLoginReq { csn = csn, channelNo = 1, gameInviteOnOff = true });
        Read<CommLoginAns>();
    }

    /// <summary>A new account on the game server (or another on that port), with a character of that name and class selected.</summary>
    public OtherPlayer(string charName, uint classType, int port = 0) : this(port == 0 ? Playthrough.GamePort : port)
    {
        Send(MessageId.LOGIN_BY_KEY_REQ, new obritia.Login.LoginByKeyReq { id = charName });
        Read<obritia.Login.LoginAns>();
        Send(MessageId.CREATE_CHAR_REQ, new obritia.Game.CreateCharReq { charName = charName, classType = classType, slotNo = 1 });
        Csn = Read<obritia.Game.CreateCharAns>().info.csn;
        Send(MessageId.CHAR_SELECT_REQ, new obritia.Game.CharSelectReq { csn = Csn });
        Read<obritia.Game.CharSelectAns>();
    }

    OtherPlayer(int port)
    {
        _tcp.Connect(IPAddress.Loopback, port);
        _tcp.ReceiveTimeout = 30000;
        _session = new Servers.Session(_tcp.GetStream());
    }

    public void Send(MessageId id, object body) { _session.Send(id, body); }

    /// <summary>The next message of type T the server sends (those before it are passed over).</summary>
    public T Read<T>()
    {
        for (;;)
        {
            Servers.Frame f = Servers.Wire.Read(_tcp.GetStream());
            Assert.NotNull(f);
            if (f.Body is T) return (T)f.Body;
        }
    }

    public void Dispose() { _tcp.Dispose(); }
}
