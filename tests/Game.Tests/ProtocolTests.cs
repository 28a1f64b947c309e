/*
 * Checks that MessageSerializer carries protocol messages and tables through a round trip
 * unchanged, including the largest 64-bit value, enums, floats, nested lists and absent nested
 * objects. RoundTrip writes with one serializer and reads with a fresh one, so nothing held by a
 * single instance can hide a mismatch. The last test fixes which types the serializer accepts. It
 * also shows that reading bytes as another message type skips the fields that type lacks.
 */
using System;
using System.IO;
using obritia.Client;
using obritia.Common;
using obritia.Login;
using Xunit;

public class ProtocolTests
{
    static T RoundTrip<T>(T message)
    {
        var stream = new MemoryStream();
        new MessageSerializer().Serialize(stream, message);
        // Rewinds after writing; otherwise Deserialize would start at the end of the stream and
        // read nothing.
        stream.Position = 0;
        return (T)new MessageSerializer().Deserialize(stream, null, typeof(T));
    }

    [Fact]
    public void LoginAnsRoundTripsWithItsServerListAndEnums()
    {
        // ulong.MaxValue checks that all 64 bits of the key survive.
        var ans = new LoginAns { errorCode = ErrorCode.SERVER_MAINTENANCE_MODE, key = ulong.MaxValue, userName = "kim", newUser = true, serverList = new ServerListAns() };
        ans.serverList.servers.Add(new ServerItem { serverNo = 3, ip = "127.0.0.1", port = 10001, serverType = "G", gameServerType = GameServerType.GAME_DEATHMATCH, curUser = 1.5f });
        // This server leaves most fields at their defaults; the list must still come back in
        // order.
        ans.serverList.servers.Add(new ServerItem { serverNo = 4, serverType = "C" });
        ans.supportLangs.Add(Lang.e_Ja);
        ans.supportLangs.Add(Lang.e_En);
        ans.selectServerList.Add(new LoginAns.SelectServer { domain = "a", region = "b" });

        var back = RoundTrip(ans);

        Assert.Equal(ErrorCode.SERVER_MAINTENANCE_MODE, back.errorCode);
        Assert.Equal(ulong.MaxValue, back.key);
        Assert.Equal("kim", back.userName);
        Assert.True(back.newUser);
        Assert.Equal(new[] { 3u, 4u }, back.serverList.servers.ConvertAll(s => s.serverNo));
        Assert.Equal("127.0.0.1", back.serverList.servers[0].ip);
        Assert.Equal(10001u, back.serverList.servers[0].port);
        Assert.Equal(GameServerType.GAME_DEATHMATCH, back.serverList.servers[0].gameServerType);
        Assert.Equal(1.5f, back.serverList.servers[0].curUser);
        Assert.Equal("C", back.serverList.servers[1].serverType);
        Assert.Equal(new[] { Lang.e_Ja, Lang.e_En }, back.supportLangs);
        Assert.Equal("b", back.selectServerList[0].region);
    }

    [Fact]
    public void StageTableRoundTripsItsRecords()
    {
        var table = new TableStageData();
        table.records.Add(new TableStageData.Record { stageIndex = 101, sceneName = "Stage_01", chalInfo = new TableStageData.ChallengeInfo { chalType = 2, chalVal = 0.25f } });
        table.records[0].acquirableItems.AddRange(new uint[] { 7, 8, 9 });
        // This record sets no chalInfo, and the test expects it back as null rather than an empty
        // object.
        table.records.Add(new TableStageData.Record { stageIndex = 102 });

        var back = RoundTrip(table);

        Assert.Equal(2, back.records.Count);
        Assert.Equal("Stage_01", back.records[0].sceneName);
        Assert.Equal(0.25f, back.records[0].chalInfo.chalVal);
        Assert.Equal(new uint[] { 7, 8, 9 }, back.records[0].acquirableItems);
        Assert.Equal(102u, back.records[1].stageIndex);
        Assert.Null(back.records[1].chalInfo);
    }

    [Fact]
    public void TypesOutsideTheSwitchAreRejectedAndUnknownFieldsSkipped()
    {
        var model = new MessageSerializer();
        Assert.True(model.IsDefined(typeof(obritia.MessageId.MessageId)));
        Assert.True(model.IsDefined(typeof(obritia.Game.StageDropData.DropBoxInfo)));
        Assert.False(model.IsDefined(typeof(ProtocolTests)));
        // A type the model does not define is refused with InvalidOperationException instead of
        // being written.
        Assert.Throws<InvalidOperationException>(() => model.Serialize(new MemoryStream(), new ProtocolTests()));

        var stream = new MemoryStream();
        model.Serialize(stream, new LoginAns { userName = "kim", serverList = new ServerListAns() });
        stream.Position = 0;
        // LoginAns bytes read as LogoutAns still give a LogoutAns: fields the target type lacks
        // are skipped, not reported as errors.
        Assert.IsType<LogoutAns>(model.Deserialize(stream, null, typeof(LogoutAns)));
    }
}
