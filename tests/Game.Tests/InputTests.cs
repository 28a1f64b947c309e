using obritia.Game;
using obritia.MessageId;
using PridaRix;
using UnityEngine;
using Xunit;
using static SocialPlay;

public sealed class InputPlay : System.IDisposable
{
    public readonly SocialPlay Play = new SocialPlay("Toucher");
    public void Dispose() { Play.Dispose(); }
}

// The jobs that a player's touches, keys and typing reach, given through the start's commands as a device
// gives them: a player in the village (SocialPlay), and another player in its room on the game server.
[Collection("Engine")]
public class InputTests : IClassFixture<InputPlay>
{
    readonly SocialPlay _play;

    public InputTests(InputPlay play) { _play = play.Play; }

    // Walking: a finger dragged from a point in the joystick's area moves the player, and the server tells
    // the room's other players where it goes.
    [Fact]
    public void ADragWalksThePlayerAndTheRoomSeesTheMove()
    {
        using (var watcher = new OtherPlayer("Watcher", 1))
        {
            watcher.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.VILLAGE });
            watcher.Read<EnterRoomAns>();
            Transform me = ObjectManager.Instance.GetLocalPC();
            Vector3 from = me.position;
            Command("touch 200 200 200 320 1.5");
            Assert.True((me.position - from).magnitude > 0.5f, "the player walked");
            Assert.Equal(JDGameData.GetSelCharNo(), watcher.Read<MoveNoti>().objectId);
        }
    }
}
