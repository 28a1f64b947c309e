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

// The program played from its first scene by Start's own scene list, the way a player goes, against
// the servers stand-in: shared by the tests that need a player in the game. One servers stand-in (a
// process on free ports; the client's login port is fixed) serves the whole test run, as the program
// meets one set of servers: each playthrough is a new device (its own data), so a new account.
public sealed class Playthrough : IDisposable
{
    static Process _servers;
    /// <summary>The servers stand-in's HTTP address (GAME_HTTP_BASE).</summary>
    public static string HttpBase { get; private set; }
    /// <summary>The community server's port.</summary>
    public static int CommPort { get; private set; }
    /// <summary>The game server's port.</summary>
    public static int GamePort { get; private set; }
    /// <summary>The device's data folder (GAME_PERSISTENT_DIR).</summary>
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "playthrough-" + Guid.NewGuid().ToString("N"));

    public Playthrough()
    {
        StartServers();
        Environment.SetEnvironmentVariable("GAME_HTTP_BASE", HttpBase);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DIR", DataDir);
    }

    public static void StartServers()
    {
        if (_servers != null && !_servers.HasExited) return;
        int http = FreePort();
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Servers.dll"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        psi.Environment["SERVERS_HTTP_PORT"] = http.ToString();
        psi.Environment["SERVERS_GAME_PORT"] = (GamePort = FreePort()).ToString();
        psi.Environment["SERVERS_COMM_PORT"] = (CommPort = FreePort()).ToString();
        // Characters start at level 30, past the level gates of the menus and modes the tests open.
        psi.Environment["SERVERS_START_LEVEL"] = "30,1193960";
        psi.Environment["SERVERS_PVP_TICKETS"] = "20";   // a new account's PvP tickets: the modes' tests play more matches than 5
        psi.Environment["SERVERS_DEATHMATCH_SEC"] = "15";   // a death match's length
        psi.Environment["SERVERS_BOSSRAID_SEC"] = "15";   // a boss raid's time limit
        psi.Environment["SERVERS_FAIRYDUST_SEC"] = "10";   // a held labyrinth floor's hour of fairy dust
        _servers = Process.Start(psi);
        var ready = new ManualResetEventSlim();
        _servers.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("servers stand-in ready")) ready.Set(); };
        _servers.BeginOutputReadLine();
        _servers.BeginErrorReadLine();
        Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the servers stand-in did not start (the login port 10000 must be free)");
        HttpBase = "http://127.0.0.1:" + http;
    }

    public static void StopServers()
    {
        if (_servers == null) return;
        try { _servers.Kill(); } catch (InvalidOperationException) { }
        _servers.Dispose();
        _servers = null;
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }

    internal static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>A start of the program: the scene list, the first scene, frames. The game's clock keeps to
    /// the wall clock, so that its network timeouts last as long as the servers take.</summary>
    public static void Launch()
    {
        Engine.Reset();
        Engine.RealTime = true;
        Start.Program.RegisterScenes();
        Engine.Boot(UIConst.Scene.LOGO);
    }

    public static void Until(Func<bool> done, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(60))
        {
            Engine.Step();
            Thread.Sleep(3);
        }
        Assert.True(done(), "never reached: " + what);
    }

    public static bool Shown(string path) { return Engine.ScreenTexts().Any(t => t.Contains(path)); }

    public static void Command(string line) { Assert.True(Engine.Command(line)); }

    /// <summary>The first start (download, sign-in, login, the intro, which plays once to the character
    /// screen), a character made on the character screen (of the class its class button picks), and into the village.</summary>
    public static void IntoVillage(string name, TorchItemDef.CharClass cc = TorchItemDef.CharClass.Warrior, bool guest = false)
    {
        Launch();
        Until(() => Shown("LogoController/_hiveLoginButton"), "the title's login buttons");
        Command(guest ? "send LogoController onGuestLoginButton" : "send LogoController onHiveLoginButton");
        if (guest)
        {
            Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button/spriteText: OK"), "the guest warning");
            Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        }
        Until(() => Shown("Menu_Char(Clone)/_createVisibles[0]/_charDescTitle"), "the intro, to the character screen");
        Assert.Equal(0, JDGameData.GetCharCount());
        if (cc != TorchItemDef.CharClass.Warrior)
        {
            Command("send Menu_Char(Clone) onCharSelect" + ((int)cc - 1));
            CharController screen = UnityEngine.Object.FindObjectOfType<CharController>();
            Until(() => Shown("_charDescTitle: " + UIUtility.GetClassName((uint)cc)) && screen._selectClassButton.gameObject.activeSelf, "the class picked");
        }

        Command("send Menu_Char(Clone) onSelectButton");
        Until(() => Shown("Dialog_Background_Square(Clone)/_TitleText"), "the create dialog");
        // Typing ends by leaving the field, which has the server check the name (a second check by the
        // button could answer the create request: both are CREATE_CHAR).
        Command("text _createDialogContent/_cdNameField " + name);
        Until(() => Shown("_cdWarning: " + TorchStringTable.Instance.GetString("char_create_avail_name")), "the name check");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => JDGameData.GetCharCount() == 1, "the character created");

        Command("send Menu_Char(Clone) onStartButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Shown("Menu_Top(Clone)/_topShopButton"), "the village's top menu");
    }
}

// The engine's tests run one class after another (the engine is static); when they are done, the
// run's servers stand-in stops.
[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<EngineCollection.ServersStop>
{
    public sealed class ServersStop : IDisposable
    {
        public void Dispose() { Playthrough.StopServers(); }
    }
}
