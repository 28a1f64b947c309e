using System;
using PridaRix;
using UnityEngine;
using Xunit;

// The start's job: the program run from its first scene by Start's own scene list, the way a player
// goes, against the servers stand-in.
[Collection("Engine")]
public class StartTests : IDisposable
{
    readonly Playthrough _play = new Playthrough();

    public void Dispose() { _play.Dispose(); }

    [Fact]
    public void APlayerGoesFromTheLogoThroughTheCharacterScreenIntoTheVillage()
    {
        Playthrough.IntoVillage("Tester");
        Assert.Equal("Tester", JDGameData.GetSelectedCharData().name);
        Assert.Equal(obritia.Game.RoomType.RTYPE_VILLAGE, JDConfig.Instance._roomType);
        Assert.True(Network.Instance._roomContext.roomNo_ > 0);
    }
}
