using Tutorial;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SocialTests
{
    public SocialTests()
    {
        Engine.Reset();
    }

    // Tutorial job: a named bubbles step shows the scene's bubble group, holding the other controls' input,
    // and ends when the screen is tapped.
    [Fact]
    public void NamedBubblesStepShowsItsGroupUntilTheScreenIsTapped()
    {
        GameObject group = new GameObject("TutorialBubbles");
        SpeechBubbleButton button = group.AddComponent<SpeechBubbleButton>();
        SpeechBubbleDialogController bubble = new GameObject("Bubble").AddComponent<SpeechBubbleDialogController>();
        bubble.gameObject.SetActive(false);
        button.dialogs = new[] { bubble };
        GameObject screen = new GameObject("Screen");
        screen.AddComponent<UIButton>();

        SpeechBubbleAction step = new SpeechBubbleAction { name = "TutorialBubbles" };
        step.Start();

        Assert.Equal(ActionState.Doing, step.state);
        Assert.True(bubble.gameObject.activeSelf);
        Assert.True(UIManager.instance.blockInput);
        Assert.True(step.Update());

        UIManager.Tap(screen);
        step.Update();

        Assert.Equal(ActionState.Done, step.state);
        Assert.False(bubble.gameObject.activeSelf);
        Assert.False(UIManager.instance.blockInput);
    }

    // A bubbles step naming no object in the scene ends at once instead of waiting forever.
    [Fact]
    public void BubblesStepNamingAMissingObjectEndsAtOnce()
    {
        SpeechBubbleAction step = new SpeechBubbleAction { name = "NoSuchBubbles" };
        step.Start();

        Assert.Equal(ActionState.Done, step.state);
    }

    // Timed stages: the clock runs down with the frames, pauses and resumes, is clamped to the run's
    // limit when synced, and stops for good when the run ends.
    [Fact]
    public void TimeAttackClockPausesResumesAndEnds()
    {
        TimeAttackContext clock = TimeAttackContext.Instance;
        clock.StartTimeAttack(120f, 60f);
        Engine.RunSeconds(2f);
        Assert.InRange(clock.GetRestTime(), 57.9f, 58.1f);

        clock.StopTimer(false);
        Engine.RunSeconds(2f);
        Assert.InRange(clock.GetRestTime(), 57.9f, 58.1f);
        Assert.True(clock.IsStarted());

        clock.ResumeTimer();
        Engine.RunSeconds(1f);
        Assert.InRange(clock.GetRestTime(), 56.9f, 57.1f);

        clock.SyncTime(500f);
        Assert.Equal(120f, clock.GetRestTime());

        clock.StopTimer(true);
        clock.ResumeTimer();
        Engine.RunSeconds(1f);
        Assert.False(clock.IsStarted());
        Assert.Equal(120f, clock.GetRestTime());
    }

    [Fact]
    public void TimeAttackClockExpiresAtZero()
    {
        TimeAttackContext clock = TimeAttackContext.Instance;
        clock.StartTimeAttack(1f, 1f);
        Assert.False(clock.IsTimeExpired());

        Engine.RunSeconds(1.5f);

        Assert.True(clock.IsTimeExpired());
        Assert.Equal(0f, clock.GetRestTime());
    }
}
