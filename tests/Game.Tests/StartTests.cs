using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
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

    // Waits (looking at the screen) until the output shows the text.
    void Until(string text, string what)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < TimeSpan.FromSeconds(60))
        {
            lock (_output) if (_output.ToString().Contains(text)) { _output.Clear(); return; }
            if (_game != null) { Type("wait 0.5"); Type("screen"); }
            Thread.Sleep(500);
        }
        lock (_output) Assert.Fail("never reached: " + what + "\n" + _output);
    }

    [Fact]
    public void APlayerGoesFromTheLogoThroughTheCharacterScreenIntoTheVillage()
    {
        // First start: the download, sign-in and login, then the intro, which plays once, to the character screen.
        Launch();
        Until("LogoController/_hiveLoginButton/spriteText", "the title's login buttons");
        Type("send LogoController onHiveLoginButton");
        Until("Menu_Char(Clone)/_charDescTitle", "the intro's end: the character screen");

        // Next start: the stored sign-in, the character screen, a character made and selected.
        Launch();
        Until("LogoController/_startButton/spriteText", "the title's start button");
        Type("send LogoController onStartButton");
        Until("Menu_Char(Clone)/_charDescTitle", "the character screen");
        Type("send Menu_Char(Clone) onSelectButton");
        Until("Dialog_Background_Square(Clone)/_buttons[1].Button", "the create dialog");
        Type("text Menu_Char(Clone)/_cdNameField Tester");
        Until("Menu_Char(Clone)/_cdWarning", "the name check");
        Type("tap Dialog_Background_Square(Clone)/_buttons[1].Button");
        Until("Menu_Char(Clone)/_charSlots[0].NameValue: Tester", "the character in its slot");
        Type("send Menu_Char(Clone) onStartButton");
        Until("UIStack/Game_Village(Clone)", "the village");
        Type("screen");
        Until("UIStack/Menu_Top(Clone)/_topShopButton", "the village's top menu");
    }
}
