using System.Linq;
using obritia.Comm;
using obritia.Game;
using obritia.MessageId;
using PridaRix;
using UnityEngine;
using Xunit;
using static SocialPlay;

// The input jobs' player (SocialPlay's, a name of its own).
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

    /// <summary>Another player's device in the village (in the shop's costume, A_COSTUME_01, if so): the room entered and its scene loaded.</summary>
    static OtherPlayer InTheVillage(string name, bool costume = false)
    {
        var other = new OtherPlayer(name, 1);
        if (costume)
        {
            other.Send(MessageId.PRODUCT_BUY_REQ, new obritia.Shop.ProductBuyReq { productCode = "A_COSTUME_01" });
            other.Send(MessageId.WEAR_ITEM_REQ, new WearItemReq { iid = other.Read<obritia.Shop.ProductBuyAns>().items[0].iid });
            other.Read<WearItemAns>();
        }
        other.Send(MessageId.ENTER_ROOM_REQ, new EnterRoomReq { type = RoomType.VILLAGE });
        other.Read<EnterRoomAns>();
        other.Send(MessageId.LOAD_SCENE_COMPLETE_REQ, new LoadSceneCompleteReq());
        other.Read<LoadSceneCompleteAns>();
        return other;
    }

    // Walking: a finger dragged from a point in the joystick's area moves the player, and the server tells
    // the room's other players where it goes.
    [Fact]
    public void ADragWalksThePlayerAndTheRoomSeesTheMove()
    {
        using (OtherPlayer watcher = InTheVillage("Watcher"))
        {
            Transform me = ObjectManager.Instance.GetLocalPC();
            Vector3 from = me.position;
            Command("touch 200 200 200 320 1.5");
            Assert.True((me.position - from).magnitude > 0.5f, "the player walked");
            Assert.Equal(JDGameData.GetSelCharNo(), watcher.Read<MoveNoti>().objectId);
        }
    }

    // A tap on another player's character in the village (come up beside this one) opens its popup, whose info
    // shows the character.
    [Fact]
    public void ATapOnAnotherPlayersCharacterOpensItsPopupAndItsInfo()
    {
        using (OtherPlayer other = InTheVillage("Tappee"))
        {
            TorchPCSimulatedController pc = null;
            Until(() => (pc = Object.FindObjectsOfType(typeof(TorchPCSimulatedController)).Cast<TorchPCSimulatedController>()
                .FirstOrDefault(p => p._info.simpleInfo.name == "Tappee")) != null, "the other player's character");
            Engine.RunSeconds(1f);   // (its equipment put on)
            Vector3 beside = ObjectManager.Instance.GetLocalPC().position + 2f * Camera.main.transform.right;
            other.Send(MessageId.MOVE_REQ, new MoveReq { destPos = Network.ToVector(beside), objectId = other.Csn });
            Until(() => (pc.transform.position - beside).magnitude < 0.5f && pc._charState == TorchCharacterController.eCharState.e_Idle, "the other player beside");
            Vector3 at = Camera.main.WorldToScreenPoint(pc.transform.position);
            Command(string.Format(System.Globalization.CultureInfo.InvariantCulture, "touch {0} {1}", at.x, at.y));
            Until(() => Shown("_userPopup/_menuButtons[0]/spriteText: Info"), "the popup");
            Command("tap Game_Village(Clone)/_userPopup/_menuButtons[0]");
            Until(() => Shown("Dialog_CharDetail(Clone)/_nameValue: Tappee"), "its info");
        }
        BackToVillage();
    }

    // Another player in a costume: its character in the village wears the costume's mesh (the bundles' item_costume_01_EquipMesh);
    // the costume taken off there and put on again, the room is told and the character shows it.
    [Fact]
    public void AnotherPlayersCharacterWearsItsCostume()
    {
        using (OtherPlayer dresser = InTheVillage("Dresser", true))
        {
            TorchPCSimulatedController pc = null;
            Until(() => (pc = Object.FindObjectsOfType(typeof(TorchPCSimulatedController)).Cast<TorchPCSimulatedController>()
                .FirstOrDefault(p => p._info.simpleInfo.name == "Dresser")) != null && pc.transform.Find("item_costume_01") != null, "the costume on the other player's character");
            ulong costume = pc._info.items.Single(i => i.itemType == 1200101).iid;
            dresser.Send(MessageId.UNWEAR_ITEM_REQ, new UnwearItemReq { iid = costume });
            Until(() => pc.transform.Find("item_costume_01") == null, "the costume taken off");
            dresser.Send(MessageId.WEAR_ITEM_REQ, new WearItemReq { iid = costume });
            Until(() => pc.transform.Find("item_costume_01") != null, "the costume put on again");
        }
    }

    // Selling from the bag: the item of its third row tapped by its place in the list, sold with the confirm over it.
    [Fact]
    public void TheBagsThirdRowIsSelectedAndSold()
    {
        BackToVillage();
        Command("send Menu_Top(Clone) onButtonInven");
        Until(() => Shown("Menu_Inventory(Clone)/_invenSizeValue") && !UIManager.instance.blockInput, "the bag");
        InvenItemListItemContainer row = Object.FindObjectsOfType(typeof(InvenItemListItemContainer)).Cast<InvenItemListItemContainer>()
            .Where(r => r.name == "_invenItemPrefab(Clone)").ElementAt(2);
        ulong iid = row.Top.ItemInfo.iid;
        Command("tap Menu_Inventory(Clone)/_invenList/_invenItemPrefab(Clone)#3/Top.Panel");
        Command("send Menu_Inventory(Clone) OnButtonSell");
        Until(() => !UIManager.instance.blockInput, "the sell dialog");
        Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Until(() => JDGameData.GetSelCharItem(iid) == null, "the item sold");
        BackToVillage();
    }

    // Chat: a line of 30 characters, typed a character at a time, reaches the other player.
    [Fact]
    public void ALongChatLineReachesTheOtherPlayer()
    {
        const string line = "thirty characters in this line";
        BackToVillage();
        using (var buddy = new OtherPlayer(_play.BuddyCsn))
        {
            Command("send Menu_Top(Clone) onButtonChat");
            Until(() => Shown("Menu_Chatting(Clone)/_chatSendButton"), "the chat");
            Engine.RunSeconds(3f);   // the chat takes a line each 3 seconds
            Type("Menu_Chatting(Clone)/_chatContentField", line);
            Command("send Menu_Chatting(Clone) onChatSendButton");
            Assert.Equal(line, buddy.Read<ChatNoti>().message);
        }
        BackToVillage();
    }
}

// The village's first tutorial, skipped with the device's back key and the skip's confirm.
[Collection("Engine")]
public class InputStartTests
{
    [Fact]
    public void TheTutorialIsSkippedWithTheBackKey()
    {
        using (new Playthrough())
        {
            Playthrough.IntoVillage("Skipper");
            // The village's sales notices come first: the level-up blessing's list (its spinner blocks input, and a
            // back key with it), then the sales popup; the key waits for the last of them.
            Until(() => Shown("UI_ScenarioDialog(Clone)/_desc: Welcome to the village.") && Shown("Dialog_Sales(Clone)/_dialogTip")
                && !UIManager.instance.blockInput, "the tutorial's first line and the sales popup");
            Command("key Escape");
            Until(() => Shown("_ContentText: Skip the tutorial?"), "the skip's confirm");
            Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
            Until(() => !Shown("Welcome to the village."), "the tutorial skipped");
            Assert.True(Tutorial.Tutorial.IsCleared(1));
        }
    }
}
