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

// The start's job: the program run from its first scene by Start's own scene list, the way a player
// goes, against the servers stand-in (a process on free ports; the client's login port is fixed).
[Collection("Engine")]
public class StartTests : IDisposable
{
    readonly Process _servers;
    readonly string _dataDir = Path.Combine(Path.GetTempPath(), "starttests-" + Guid.NewGuid().ToString("N"));

    public StartTests()
    {
        int http = FreePort();
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Servers.dll"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        psi.Environment["SERVERS_HTTP_PORT"] = http.ToString();
        psi.Environment["SERVERS_GAME_PORT"] = FreePort().ToString();
        psi.Environment["SERVERS_COMM_PORT"] = FreePort().ToString();
        _servers = Process.Start(psi);
        var ready = new ManualResetEventSlim();
        _servers.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("ready")) ready.Set(); };
        _servers.BeginOutputReadLine();
        _servers.BeginErrorReadLine();
        Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the servers stand-in did not start");

        Environment.SetEnvironmentVariable("GAME_HTTP_BASE", "http://127.0.0.1:" + http);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DIR", _dataDir);
    }

    public void Dispose()
    {
        Engine.Reset();
        try { _servers.Kill(); } catch (InvalidOperationException) { }
        _servers.Dispose();
        try { Directory.Delete(_dataDir, true); } catch (IOException) { }
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // A start of the program: the scene list, the first scene, frames.
    static void Launch()
    {
        Engine.Reset();
        Engine.RealTime = false;
        Start.Program.RegisterScenes();
        Engine.Boot(UIConst.Scene.LOGO);
    }

    static void Until(Func<bool> done, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(60))
        {
            Engine.Step();
            Thread.Sleep(3);
        }
        Assert.True(done(), "never reached: " + what);
    }

    static bool Shown(string path) { return Engine.ScreenTexts().Any(t => t.Contains(path)); }

    static void Command(string line) { Assert.True(Engine.Command(line)); }

    [Fact]
    public void APlayerGoesFromTheLogoThroughTheCharacterScreenIntoTheVillage()
    {
        // First start: the download, sign-in and login, then the intro, which plays once.
        Launch();
        Until(() => Shown("LogoController/_hiveLoginButton"), "the title's login buttons");
        Command("send LogoController onHiveLoginButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.INTRO && JDGameData.IntroPlayed, "the intro");

        // Next start: the stored sign-in, then the character screen with no character yet.
        Launch();
        Until(() => Shown("LogoController/_startButton"), "the title's start button");
        Command("send LogoController onStartButton");
        Until(() => Shown("Menu_Char(Clone)/_charDescTitle"), "the character screen");
        Assert.Equal(0, JDGameData.GetCharCount());

        Command("send Menu_Char(Clone) onSelectButton");
        Until(() => Shown("Dialog_Background_Square(Clone)/_TitleText"), "the create dialog");
        Command("text Menu_Char(Clone)/_cdNameField Tester");
        Command("send Menu_Char(Clone) onCheckDupButton");
        Until(() => Shown("_cdWarning: " + TorchStringTable.Instance.GetString("char_create_avail_name")), "the name check");
        Command("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until(() => JDGameData.GetCharCount() == 1, "the character created");

        Command("send Menu_Char(Clone) onStartButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Shown("Menu_Top(Clone)/_topShopButton"), "the village's top menu");
        Assert.Equal("Tester", JDGameData.GetSelectedCharData().name);
        Assert.Equal(obritia.Game.RoomType.RTYPE_VILLAGE, JDConfig.Instance._roomType);
        Assert.True(Network.Instance._roomContext.roomNo_ > 0);
    }
}
