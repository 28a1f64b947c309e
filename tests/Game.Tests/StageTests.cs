using PridaRix;
using UnityEngine;
using Xunit;
using static SocialPlay;

// The stages' player: a character of its own in the village, as the social tests' player is.
public sealed class StagePlay : System.IDisposable
{
    readonly SocialPlay _play = new SocialPlay("Stager");
    public void Dispose() { _play.Dispose(); }
}

// A stage and the dungeon floors played to their end from the village, against the servers stand-in.
[Collection("Engine")]
public class StageTests : IClassFixture<StagePlay>
{
    public StageTests(StagePlay play) { }

    // A won campaign stage: its result shows the loot and the challenge's reward (the server's answer), its retry starts the
    // stage again, and the next win's close goes back to the village's stage menu.
    [Fact]
    public void WonStageShowsItsRewardsRetriesAndCloses()
    {
        GameSingleResultDialogController result = WinFirstStage();
        Assert.True(result._rewards[0].Assigned && result._rewardPanel.activeSelf);
        Command("send Game_Dialog_Single_Result(Clone) onRetryButton");
        Until(() => !GameSingleResultDialogController.Showing() && GameObject.FindObjectOfType<TorchMobAIController>() != null, "the stage started again");
        result = Fight();
        Assert.False(result._rewards[0].Assigned);   // the challenge is rewarded once
        Command("send Game_Dialog_Single_Result(Clone) onCloseButton");
        Until(() => Application.loadedLevelName == UIConst.Scene.VILLAGE && Shown("Menu_Stage(Clone)"), "back in the stage menu");
        BackToVillage();
    }

    /// <summary>From the village: the campaign portal, the first stage's start, and the stage fought to its result.</summary>
    static GameSingleResultDialogController WinFirstStage()
    {
        Command("send CampaignPortal MakeEnter");
        Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
        Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
        Until(() => Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button") && !UIManager.instance.blockInput, "the stage dialog");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        return Fight();
    }

    /// <summary>The stage's mob hit with the first skill until it dies; its result shown to its end (close and retry enabled).</summary>
    static GameSingleResultDialogController Fight()
    {
        Until(() => GameObject.FindObjectOfType<TorchMobAIController>() != null, "the stage's mob");
        TorchMobAIController mob = GameObject.FindObjectOfType<TorchMobAIController>();
        string skill = Engine.PathOf(GameObject.FindObjectOfType<InGameInputController>().Skills[0].SkillButton.gameObject);
        int frame = 0;
        Until(() => (frame++ % 10 != 0 || Engine.Command("tap " + skill)) && mob._charState == TorchCharacterController.eCharState.e_Dead, "the mob's death");
        GameSingleResultDialogController result = null;
        Until(() => (result = GameObject.FindObjectOfType<GameSingleResultDialogController>()) != null && result._closeButton.controlIsEnabled && result._retryButton.controlIsEnabled, "the result shown");
        return result;
    }
}
