using PridaRix;
using UnityEngine;
using Xunit;
using static SocialPlay;

// The modes' player: a character of its own, brought into the village as the social tests' player is.
public sealed class ModesPlay : System.IDisposable
{
    readonly SocialPlay _play = new SocialPlay("Moder");
    public void Dispose() { _play.Dispose(); }
}

// The dungeons and the versus modes, each opened from the village through the handler a player's tap
// calls, against the servers stand-in.
[Collection("Engine")]
public class ModesTests : IClassFixture<ModesPlay>
{
    // Daily dungeon: the village's dungeon dialog opens it with the server's DailyDungeonInfoAns; its floor
    // starts (EnterRoom, then StartGame once loaded), the pause menu's exit gives the floor up, and the
    // result leads back to the village.
    [Fact]
    public void DailyDungeonFloorStartsPausesAndIsGivenUp()
    {
        Command("send Game_Village(Clone) onDailyShortcut");
        Command("send Game_Village(Clone) onDungeonDaily");
        Until(() => Shown("Menu_Daily(Clone)/_currAccumScore: 0/1000") && Shown("Menu_Daily(Clone)/_currFloorLevel: Lv. 1"), "the daily dungeon's info");
        Command("send Menu_Daily(Clone) onStartNext");
        Until(() => JDConfig.Instance.IsDailyDungeon() && Application.loadedLevelName != UIConst.Scene.VILLAGE && TorchLoadingManager.Instance.GetCurrLoadingPage() == null, "the floor started");
        Command("send UI_PauseMenu OnPause");
        Until(() => JDConfig.Instance.MenuPhase, "paused");
        Command("send Game_Dialog_DailyDungeon_Resurrect(Clone) onExit");
        Until(() => Shown("Menu_Daily(Clone)/_currFloorLevel: Lv. 1"), "back in the daily dungeon's menu");
        BackToVillage();
    }
}
