/*
 * Exercises the game's core services: the asset-list and bundle download, the tables read from the
 * downloaded bundle, chat screening, game-server login, error-code text lookup, room-context
 * handling and region selection. A local HttpListener, run on a background thread, serves byte
 * arrays from a shared dictionary keyed by file name. Tests publish a zipped tables bundle and an
 * asset list into that dictionary, then drive AssetBundleManager coroutines by stepping Engine
 * until they finish. xUnit builds a new instance per test, so each test gets its own port, its own
 * data directory and an Engine.Reset in the constructor and in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using obritia.Common;
using obritia.Game;
using System.Threading;
using obritia.Client;
using PridaRix;
using UnityEngine;
using Xunit;

// The core part's jobs: the CDN download of LogoController.Process_DownloadAssets through
// AssetBundleManager, and the tables read from what it keeps.
[Collection("Engine")]
public class CoreTests : IDisposable
{
    readonly HttpListener _cdn = new HttpListener();
    readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
    /// <summary>
    /// A unique directory per instance keeps bundles downloaded by one test from counting as
    /// already kept in another.
    /// </summary>
    readonly string _dataDir = Path.Combine(Path.GetTempPath(), "coretests-" + Guid.NewGuid().ToString("N"));

    public CoreTests()
    {
        // The port falls in 18500–18899; if another listener already holds it, Start fails.
        int port = 18500 + new System.Random().Next(400);
        _cdn.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        _cdn.Start();
        // IsBackground keeps this serving loop from holding the test process open.
        new Thread(Serve) { IsBackground = true }.Start();

        // These variables point the game's HTTP base at this listener and its persistent storage
        // at the fresh temp directory.
        Environment.SetEnvironmentVariable("GAME_HTTP_BASE", string.Format("http://127.0.0.1:{0}", port));
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DIR", _dataDir);
        Engine.Reset();
        JDGameData.CDNUrl = "https://cdn.example/";
    }

    public void Dispose()
    {
        // Closing the listener makes GetContext in Serve throw, which ends that loop.
        _cdn.Close();
        Engine.Reset();
    }

    /// <summary>
    /// Answers each request from _files by the last segment of the URL path, so any directory
    /// prefix is ignored. An unknown name gets a 404 with an empty body.
    /// </summary>
    void Serve()
    {
        while (_cdn.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = _cdn.GetContext(); } catch (Exception) { return; }
            byte[] body;
            // The lock is needed because Publish changes _files from the test thread while this
            // thread reads it.
            lock (_files) _files.TryGetValue(Path.GetFileName(ctx.Request.Url.AbsolutePath), out body);
            ctx.Response.StatusCode = body == null ? 404 : 200;
            if (body != null) ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }

    void Publish(string name, byte[] body)
    {
        lock (_files)
        {
            // A null body removes the file, so later requests for it get a 404; this is how a
            // failed download is produced.
            if (body == null) _files.Remove(name); else _files[name] = body;
        }
    }

    /// <summary>
    /// Serializes any message object to bytes with MessageSerializer; the same bytes feed both
    /// table files and network messages.
    /// </summary>
    static byte[] Table(object table)
    {
        var ms = new MemoryStream();
        new MessageSerializer().Serialize(ms, table);
        return ms.ToArray();
    }

    /// <summary>
    /// Builds a zip with VIPTable.bytes, holding level 1 at 100 gems and level 2 at 300, and
    /// YokTable.bytes, holding the single word "darn".
    /// </summary>
    byte[] TablesBundle()
    {
        var vip = new TableVIP();
        vip.records.Add(new TableVIP.Record { vipLevel = 1, minAccumGem = 100 });
        vip.records.Add(new TableVIP.Record { vipLevel = 2, minAccumGem = 300 });
        var yok = new TableYok();
        yok.records.Add(new TableYok.Record { word = "darn" });

        var ms = new MemoryStream();
        // leaveOpen is true so ms stays usable after the archive is disposed. ToArray runs after
        // the using block so the zip's central directory has been written.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            foreach (var e in new Dictionary<string, byte[]> { { "VIPTable.bytes", Table(vip) }, { "YokTable.bytes", Table(yok) } })
                using (var s = zip.CreateEntry(e.Key).Open()) s.Write(e.Value, 0, e.Value.Length);
        }
        return ms.ToArray();
    }

    /// <summary>
    /// Each asset-list line gives a name, a version, a byte size and table names. For example,
    /// version 1 gives "tables.zip 1 &lt;length&gt; VIPTable YokTable"; the tests show that
    /// changing the version makes the bundle due again.
    /// </summary>
    void PublishTables(int version)
    {
        byte[] bundle = TablesBundle();
        Publish("tables.zip", bundle);
        Publish("assetlist.txt", System.Text.Encoding.UTF8.GetBytes(
            string.Format("# bundles\ntables.zip {0} {1} VIPTable YokTable\n", version, bundle.Length)));
    }

    /// <summary>
    /// Calls done only after the nested routine has run to completion.
    /// </summary>
    static IEnumerator Then(IEnumerator routine, Action done)
    {
        yield return AssetBundleManager.Instance.StartCoroutine(routine);
        done();
    }

    /// <summary>
    /// Steps the engine up to 1000 times with a 5 ms sleep between steps. The assert makes a
    /// routine that never finishes fail the test instead of hanging it.
    /// </summary>
    static void Run(IEnumerator routine)
    {
        bool done = false;
        AssetBundleManager.Instance.StartCoroutine(Then(routine, () => done = true));
        for (int i = 0; i < 1000 && !done; i++)
        {
            Engine.Step();
            Thread.Sleep(5);
        }
        Assert.True(done);
    }

    static void Download()
    {
        Run(AssetBundleManager.Instance.downloadAssetListFile());
        Run(AssetBundleManager.Instance.downloadAllAssets(delegate(float progress) { }));
    }

    [Fact]
    public void DownloadsTheListedBundlesAndLoadsTablesFromThem()
    {
        PublishTables(1);
        AssetBundleManager abm = AssetBundleManager.Instance;

        Run(abm.downloadAssetListFile());
        Assert.Null(abm.GetErrorString());
        // One bundle is listed and nothing is kept yet, so exactly one bundle is due.
        Assert.Equal(1, abm.getNeedDownloadAssetCount());
        Assert.True(abm.getNeedDownloadAssetSizeKb() > 0);

        Run(abm.downloadAllAssets(delegate(float progress) { }));
        Assert.Null(abm.GetErrorString());
        Assert.Equal(1, abm.getDownloadedAssetCount());

        // Dropping the singleton makes VIPTable load again from the downloaded bundle.
        VIPTable.DestroyInstance();
        Assert.Equal(2u, VIPTable.Instance.GetMaxLevel());
        Assert.Equal(300u, VIPTable.Instance.GetRecord(2).minAccumGem);
        Assert.Null(VIPTable.Instance.GetRecord(3));
        // StageTable is not in the bundle, so no data is found for it.
        Assert.Null(abm.getGameData("StageTable"));
    }

    [Fact]
    public void KeepsABundleUntilItsListedVersionChanges()
    {
        PublishTables(1);
        Download();

        // Relisting the same version leaves nothing due; publishing version 2 makes the kept
        // bundle due again.
        Run(AssetBundleManager.Instance.downloadAssetListFile());
        Assert.Equal(0, AssetBundleManager.Instance.getNeedDownloadAssetCount());

        PublishTables(2);
        Run(AssetBundleManager.Instance.downloadAssetListFile());
        Assert.Equal(1, AssetBundleManager.Instance.getNeedDownloadAssetCount());
    }

    [Fact]
    public void AFailedDownloadReportsAnErrorAndARetryFinishesIt()
    {
        // Nothing is published yet, so fetching the list gets a 404 and sets an error.
        Run(AssetBundleManager.Instance.downloadAssetListFile());
        Assert.NotNull(AssetBundleManager.Instance.GetErrorString());

        PublishTables(1);
        // The list names tables.zip but the file itself returns 404.
        Publish("tables.zip", null);
        Run(AssetBundleManager.Instance.downloadAssetListFile());
        Run(AssetBundleManager.Instance.downloadAllAssets(delegate(float progress) { }));
        Assert.NotNull(AssetBundleManager.Instance.GetErrorString());
        Assert.Equal(0, AssetBundleManager.Instance.getDownloadedAssetCount());

        // The retry reuses the list fetched earlier and needs only the bundle republished.
        PublishTables(1);
        Run(AssetBundleManager.Instance.downloadAllAssets(delegate(float progress) { }));
        Assert.Null(AssetBundleManager.Instance.GetErrorString());
        Assert.NotNull(AssetBundleManager.Instance.getGameData("YokTable"));
    }

    [Fact]
    public void ChatTextIsScreenedForListedWordsWhateverTheirCase()
    {
        PublishTables(1);
        Download();

        YokTable.DestroyInstance();
        // The match ignores case and stars only the matched letters, so "DARNED" keeps its "ED".
        Assert.Equal("oh **** it, ****ED, fine", YokTable.Instance.ScreenYok("oh darn it, DARNED, fine"));
    }

    /// <summary>
    /// Walks up from the test binary's folder to the first 002_Tutorial/Data directory, returning
    /// null if no ancestor has one.
    /// </summary>
    internal static string ServersData()
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
        {
            string p = Path.Combine(d.FullName, "002_Tutorial", "Data");
            if (Directory.Exists(p)) return p;
        }
        return null;
    }

    [Fact]
    public void LogsInToTheGameServerAndListsTheCharacterItMade()
    {
        string data = ServersData();
        Servers.Store.Load(data);
        Servers.Data.Load(data);
        int port = Playthrough.FreePort();
        Servers.Game.Server(port).Start();

        Engine.CreateObject("UIManager", typeof(UIManager));
        Engine.CreateObject("StringTable", typeof(TorchStringTable));
        Engine.CreateObject("LoginClient", typeof(LoginClient));
        Engine.CreateObject("NetworkManager", typeof(Network));
        AccountManager.Instance.OnServerLoginOK("core-tester", "token", "core-tester", 77UL);
        // The single listed game server is the one started above on the free port.
        LoginClient.Instance.UpdateServerList(new List<ServerItem> {
            new ServerItem { serverType = "G", gameServerType = GameServerType.GAME_SERVER, ip = "127.0.0.1", port = (uint)port } });

        var rpc = new RPCContext();
        rpc.AutoReconnect = false;
        Run(Network.Instance.RPC_ConnectAndLoginReq(rpc, GameServerType.GAME_SERVER));
        Assert.Equal(RPCContext.RPCError.OK, rpc._errorCode);
        Assert.Equal(0u, rpc._userErrorCode);

        rpc = new RPCContext();
        Run(Network.Instance.RPC_CharCreateReq(rpc, "CoreTester", 1, 1, 1, 0));
        Assert.Equal(RPCContext.RPCError.OK, rpc._errorCode);

        rpc = new RPCContext();
        Run(Network.Instance.RPC_CharListReq(rpc));
        // SetCharList takes the deserialized list and returns the first character's saved data.
        JDSaveData_v1.PerCharData first = AccountManager.Instance.SetCharList(Network.Instance.Deserialize<CharListAns>(rpc._ans));
        Assert.Equal("CoreTester", first.name);
        Assert.Equal(1, JDGameData.GetCharCount());
    }

    [Fact]
    public void AnErrorCodeShowsTheTextOfWhicheverOfItsNamesTheTableHolds()
    {
        Engine.CreateObject("StringTable", typeof(TorchStringTable));
        Assert.Equal("COMMON_NOT_ENOUGH_GOLD", ErrorDialog.GetStringKeyByErrorCode(ErrorCode.LHS_ERR_GOLD_NOT_ENOUGH));
    }

    /// <summary>
    /// Wraps a serialized message in a stream, the form RPCContext.Handler reads.
    /// </summary>
    static MemoryStream Message(object message)
    {
        return new MemoryStream(Table(message));
    }

    [Fact]
    public void AnEnteredRoomClearsTheRoomContextButAFailedRoomChangeKeepsIt()
    {
        Engine.CreateObject("NetworkManager", typeof(Network));
        Network.Instance._roomContext.roomNo_ = 7;

        var ctx = new RPCContext();
        ctx._ansId = obritia.MessageId.MessageId.CHANGE_ROOM_ANS;
        // The failure is carried inside the answer, so the room number stays 7 while the transport
        // status is still OK.
        ctx.Handler(Message(new ChangeRoomAns { ans = new EnterRoomAns { errorCode = ErrorCode.E_INVALID_NAME } }));
        Assert.Equal(7u, Network.Instance._roomContext.roomNo_);
        Assert.Equal(RPCContext.RPCError.OK, ctx._errorCode);

        ctx = new RPCContext();
        ctx._ansId = obritia.MessageId.MessageId.ENTER_ROOM_ANS;
        // A successful entry resets the room number to 0 and keeps the answer.
        ctx.Handler(Message(new EnterRoomAns { type = RoomType.VILLAGE }));
        Assert.Equal(0u, Network.Instance._roomContext.roomNo_);
        Assert.NotNull(ctx._ans);

        // A reconnect's re-entry (RoomType.NONE, no mode context) into a labyrinth room is sent (here: no connection).
        JDConfig.Instance._roomType = RoomType.LABYRINTH;
        ctx = new RPCContext();
        ctx.AutoReconnect = false;
        // With no connection and AutoReconnect off, the request ends with SOCKET_ERROR.
        Run(Network.Instance.RPC_EnterRoomReq(ctx, 7, true, RoomType.NONE, true, 0, null));
        Assert.Equal(RPCContext.RPCError.SOCKET_ERROR, ctx._errorCode);
    }

    [Fact]
    public void ARegionPickedOnTheTitleSetsItsFrontServerAndCdn()
    {
        JDGameData.SelectServerUrlLocally(Lang.LANG_SIMPLIFIED_CHINESE);
        Assert.Equal("da2-zh-front.publisher.example", JDGameData.ServerUrl);
        Assert.Equal("https://cdn.publisher-cn.example/", JDGameData.CDNUrl);

        // The Vietnamese selection maps to the same front server checked here.
        JDGameData.SelectServerUrlLocally(Lang.LANG_VIETNAM);
        Assert.Equal("da2-usa-front.publisher.example", JDGameData.ServerUrl);
    }
}
