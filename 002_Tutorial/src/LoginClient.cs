/*
 * Runs the client side of the login-server connection as a Unity component that survives scene
 * loads and is reached through a lazily created singleton. Outgoing requests are serialized into
 * one reused stream and handed to the socket. Each frame, Update drains incoming packets and
 * routes them by packet id to the handlers registered in Start. A connect starts asynchronously:
 * its callback signals an event that Update polls, and on success a keep-alive coroutine runs
 * until the socket drops. The login answer fills the game and community server lists, and the
 * selection methods pick from those lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using ProtoBuf;
using UnityEngine;
using PridaRix;
using obritia;
using obritia.Common;
using obritiaLogin = obritia.Login;
using obritiaGame = obritia.Game;

using System.Threading;

public class LoginClient : MonoBehaviour
{
    bool isConnecting_ = false;
    SEPNetClient sock = new SEPNetClient();
    byte[] recvBuffer = new byte[1024];
    /// <summary>
    /// OnConnected signals this event and Update polls it without blocking; because it auto-resets,
    /// the one poll that sees the signal also consumes it.
    /// </summary>
    AutoResetEvent asyncConnectEvent_ = new AutoResetEvent(false);

    NetDispatcher dispatcher_ = new NetDispatcher();
    MessageSerializer serializer_ = new MessageSerializer();
    MemoryStream sendStream_ = new MemoryStream();

    public TextAsset _assetServerList;

    public List<Lang> _supportLanguages = new List<Lang>();

    void Serialize(object req)
    {
        // Rewinding without truncating can leave stale bytes past the new end, so senders take
        // Position, not Length, as the payload size.
        sendStream_.Position = 0;
        serializer_.Serialize(sendStream_, req);
    }

    T Deserialize<T>(MemoryStream s) where T : class
    {
        // The as cast makes a result of another type come back as null instead of throwing.
        return serializer_.Deserialize(s, null, typeof(T)) as T;
    }

    void Awake()
    {
        _instance = this;
        // Both the GameObject and the component are kept across scene loads, so the socket and
        // server lists persist between scenes.
        DontDestroyOnLoad(transform.gameObject);
        DontDestroyOnLoad(this);
    }

    public List<ServerItem> GetGameServerList()
    {
        return _gameServerList;
    }

    public void UpdateServerList(List<ServerItem> servers)
    {
        parserServerList(servers);
    }

    List<ServerItem> _gameServerList = new List<ServerItem>();
    List<ServerItem> _commServerList = new List<ServerItem>();
    void parserServerList(List<ServerItem> servers)
    {
        // A null list leaves the previously parsed lists untouched instead of clearing them.
        if (null == servers)
        {
            return;
        }

        _gameServerList.Clear();
        _commServerList.Clear();
        // Entries whose serverType is neither "G" nor "C" are dropped from both lists.
        foreach (ServerItem serverItem in servers)
        {
            if ("G" == serverItem.serverType)
            {
                _gameServerList.Add(serverItem);
            }
            else if ("C" == serverItem.serverType)
            {
                _commServerList.Add(serverItem);
            }
        }
    }

    void OnMessage_LoginAns(MemoryStream s)
    {
        obritiaLogin.LoginAns ans = Deserialize<obritiaLogin.LoginAns>(s);
        if (ErrorCode.CHANGE_SERVER_URL == ans.errorCode)
        {
            // The new URL is looked up in the string table under the enum name of the error code;
            // the socket is closed before the login is retried.
            JDGameData.ServerUrl = TorchStringTable.Instance.GetString(ans.errorCode.ToString(), true);
            sock.Close();
            AccountManager.Instance.RetryLogin();
            return;
        }

        // 90:SERVER_MAINTENANCE_MODE
        if (ErrorCode.NO_ERROR == ans.errorCode || ErrorCode.SERVER_MAINTENANCE_MODE == ans.errorCode)
        {
            // Maintenance mode still delivers the supported languages even though it then fails
            // below as a non-zero error.
            _supportLanguages = ans.supportLangs;
        }

        if (ErrorCode.NO_ERROR != ans.errorCode)
        {
            sock.Close();
            // A failure is reported only when the account is not already logged in, so a later
            // failed answer does not undo an existing session.
            if (false == AccountManager.Instance.IsLogined())
            {
                AccountManager.Instance.OnServerLoginFail(ans.errorCode);
            }
            return;
        }

        AccountManager.Instance.USN = ans.usn;
        AccountManager.Instance.ServerId = ans.serverId;
        JDConfig.Instance.AvailSlotNo = ans.availSlotNo;
        JDConfig.Instance.AvailStage = ans.availStage;
        JDConfig.Instance.AvailLevel = ans.availLevel;
        JDConfig.Instance.HideInviteTab = ans.hideInviteTab;
        JDGameData.SetSelectServer(ans);
        // For a returning user each flag that is still false is set to true and saved; new users
        // keep their current flags.
        if (false == JDGameData.IntroPlayed && false == ans.newUser)
        {
            JDGameData.IntroPlayed = !ans.newUser;
            JDGameData.FlushSettings();
        }
        if (false == JDGameData.AvatarIntro && false == ans.newUser)
        {
            JDGameData.AvatarIntro = !ans.newUser;
            JDGameData.FlushSettings();
        }
        // The server lists are rebuilt before the login-OK notification so its listeners see the
        // fresh lists.
        parserServerList(ans.serverList.servers);
        AccountManager.Instance.OnServerLoginOK(ans.id, ans.accessToken, ans.userName, ans.key);
    }

    void OnMessage_KeepAliveReq(MemoryStream s)
    {
        obritiaGame.KeepAliveReq req = Deserialize<obritiaGame.KeepAliveReq>(s);
    }

    public static LoginClient Instance
    {
        get
        {
            if (_instance == null)
            {
                // The first lookup falls back to any LoginClient already in the scene; failing
                // that, the prefab is instantiated, and its Awake also assigns _instance.
                _instance = FindObjectOfType(typeof(LoginClient)) as LoginClient;
                if (!_instance)
                {
                    var prefab = Resources.Load("LoginClient") as GameObject;
                    var instance = Instantiate(prefab) as GameObject;
                    _instance = FindObjectOfType(typeof(LoginClient)) as LoginClient;
                }
            }
            return _instance;
        }
    }

    private static LoginClient _instance = null;

    public SEPNetClient GetSocket()
    {
        return sock;
    }

    public bool SendLoginToLoginServer(string id, string userId, string pw)
    {

        obritiaLogin.LoginReq req = new obritiaLogin.LoginReq();
        req.id = id;
        req.uid = userId;
        req.pw = pw;
        req.udid = SystemInfo.deviceUniqueIdentifier;
        req.appVersion = JDConfig.GameVersion;
        req.comVersion = 146;
        req.platform = JDConfig.GetPlatform();
        req.langId = (Lang)JDGameData.Settings_Lang;
        // uint.Parse throws on a non-numeric value, which aborts the send before anything is
        // written to the socket.
        req.mcc = uint.Parse(Hive.Instance.GetMcc());
        req.deviceName = SystemInfo.deviceModel;
        req.did = Hive.Instance.did;
        req.apkHash = Hive.Instance.GetMetaInfHash();
        Serialize(req);

        // LOGIN_REQ : 68
        return sock.SendPacket(68, 0,
                                sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true);
    }

    public bool SendKeepAlive()
    {
        // Nothing is sent and false is returned while the socket is disconnected.
        if (sock.IsConnected())
        {
            obritiaGame.KeepAliveReq req = new obritiaGame.KeepAliveReq();
            req.usn = AccountManager.Instance.USN;
            Serialize(req);

            // KEEP_ALIVE_REQ : 12
            return sock.SendPacket(12, 0,
                                    sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, false);
        }

        return false;
    }

    bool _gracefulClose = false;

    public bool AsyncConnectLoginServer(string ip, ushort port)
    {
        // isConnecting_ is set only after the connect has actually started, so Update waits for
        // completion only in that case.
        if (!sock.AsyncConnect(ip, port, OnConnected, null))
        {
            return false;
        }
        isConnecting_ = true;
        return true;
    }

    // socket closed gracefully.
    //   called when you connect to another login server
    public void GracefulClose()
    {
        _gracefulClose = true;
        // Clearing isConnecting_ stops Update from waiting on the abandoned connect, and the next
        // OnConnected resets _gracefulClose.
        isConnecting_ = false;
        sock.Close();
    }

    // Use this for initialization
    void Start()
    {
        // LOGIN_ANS : 69
        dispatcher_.SetPacketHandler(69, OnMessage_LoginAns);
        // The same id 12 is used both for sending keep-alives and for handling incoming ones.
        dispatcher_.SetPacketHandler(12, OnMessage_KeepAliveReq);
    }

    public IEnumerator RPC_Connect(RPCContext rpc, string serverIp, ushort port)
    {
        LoginClient.Instance.AsyncConnectLoginServer(serverIp, port);

        TorchSpinner.Instance.ShowSpinner(true);
        // 200 polls at 0.1 seconds gives roughly 20 seconds before the connect is reported as a
        // socket error.
        int count = 200;
        for (int i = 0; i < count; i++)
        {
            if (LoginClient.Instance.GetSocket().IsConnected())
            {
                break;
            }

            yield return new WaitForSeconds(0.1f);
        }

        TorchSpinner.Instance.ShowSpinner(false);
        // Connection state is read only after the loop, so a socket that connects on the last poll
        // still counts as success.
        if (false == LoginClient.Instance.GetSocket().IsConnected())
        {
            // SOCKET ERROR
            rpc._errorCode = RPCContext.RPCError.SOCKET_ERROR;
            yield break;
        }

        rpc._errorCode = RPCContext.RPCError.OK;

        yield break;
    }

    public int GetGameServerCount()
    {
        if (null == _gameServerList)
        {
            return 0;
        }

        return _gameServerList.Count;
    }

    public int GetGameServerCount(GameServerType gameServerType)
    {
        int serverCount = 0;
        foreach (ServerItem serverItem in _gameServerList)
        {
            if (serverItem.gameServerType == gameServerType)
                serverCount++;
        }

        return serverCount;
    }

    public ServerItem GetGameServer(GameServerType gameServerType, uint serverNo = 0)
    {
        // tempServerItems is a scratch list shared by all three selection methods and is cleared
        // at the start of each call.
        tempServerItems.Clear();
        foreach (ServerItem serverItem in _gameServerList)
        {
            if (gameServerType == serverItem.gameServerType)
            {
                // A serverNo of 0 means no preference; a matching number returns that server at
                // once.
                if (serverNo > 0 && serverNo == serverItem.serverNo)
                {
                    return serverItem;
                }

                tempServerItems.Add(serverItem);
            }
        }

        // An empty list, or no server of the requested type, yields null.
        if (0 == tempServerItems.Count)
        {
            return null;
        }

        tempServerItems.Sort((ServerItem item1, ServerItem item2) =>
        {
            // Load is the user percentage rounded to the nearest whole number, for example 37 of
            // 200 users gives 18.5 + 0.5 = 19.
            uint level1 = (uint)((float)item1.curUser / (float)item1.maxUser * 100.0f + 0.5f);
            uint level2 = (uint)((float)item2.curUser / (float)item2.maxUser * 100.0f + 0.5f);
            return level1.CompareTo(level2);
        });

        // The int overload of Random.Range excludes its upper bound, so any index from 0 to Count
        // - 1 can be chosen with equal chance.
        return tempServerItems[UnityEngine.Random.Range(0, tempServerItems.Count)];
    }

    List<ServerItem> tempServerItems = new List<ServerItem>();

    public ServerItem GetGameServer(uint serverNo = 0)
    {
        tempServerItems.Clear();
        foreach (ServerItem serverItem in _gameServerList)
        {
            // A requested serverNo that matches nothing falls through to a random pick from all
            // game servers.
            if (serverNo > 0 && serverNo == serverItem.serverNo)
            {
                return serverItem;
            }

            tempServerItems.Add(serverItem);
        }

        if (0 == tempServerItems.Count)
        {
            return null;
        }

        tempServerItems.Sort((ServerItem item1, ServerItem item2) =>
        {
            uint level1 = (uint)((float)item1.curUser / (float)item1.maxUser * 100.0f + 0.5f);
            uint level2 = (uint)((float)item2.curUser / (float)item2.maxUser * 100.0f + 0.5f);
            return level1.CompareTo(level2);
        });

        return tempServerItems[UnityEngine.Random.Range(0, tempServerItems.Count)];
    }

    public ServerItem GetCommunityServer(uint serverNo = 0)
    {
        tempServerItems.Clear();
        foreach (ServerItem serverItem in _commServerList)
        {
            if (serverNo > 0 && serverNo == serverItem.serverNo)
            {
                return serverItem;
            }

            tempServerItems.Add(serverItem);
        }

        // Unlike the game-server lookup, a requested community server that is not found returns
        // null with no random fallback.
        if (serverNo > 0)
        {
            return null;
        }

        if (0 == tempServerItems.Count)
        {
            return null;
        }

        tempServerItems.Sort((ServerItem item1, ServerItem item2) =>
        {
            uint level1 = (uint)((float)item1.curUser / (float)item1.maxUser * 100.0f + 0.5f);
            uint level2 = (uint)((float)item2.curUser / (float)item2.maxUser * 100.0f + 0.5f);
            return level1.CompareTo(level2);
        });

        return tempServerItems[UnityEngine.Random.Range(0, tempServerItems.Count)];
    }

    void OnConnected(SocketError errorCode)
    {
        // A new connect attempt clears the graceful-close mark set by GracefulClose.
        _gracefulClose = false;
        asyncConnectEvent_.Set();
    }

    IEnumerator Process_KeepAlive()
    {
        // Both timestamps are reset at the start so the idle checks measure from the moment the
        // connection was established.
        sock.SetLastSendTime();
        sock.SetLastRecvTime();

        while (sock.IsConnected())
        {
            yield return new WaitForSeconds(1.0f);
            TimeSpan delta = DateTime.Now - sock.GetLastSendTime();
            // A keep-alive goes out once 5 seconds have passed without any send, checked once per
            // second.
            if (delta.TotalSeconds >= 5.0)
            {
                SendKeepAlive();
            }

            TimeSpan recvDelta = DateTime.Now - sock.GetLastRecvTime();
            // 20 seconds without receiving anything closes the socket, which also ends this loop.
            if (recvDelta.TotalSeconds >= 20.0)
            {
                sock.Close();
            }
        }
    }

    void OnClosed()
    {
        // Clearing the flag lets Update go back to reading packets instead of waiting for a
        // connect to finish.
        isConnecting_ = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (isConnecting_)
        {
            // WaitOne(0) only checks the event; while no signal has arrived, the method returns
            // before touching any packets.
            if (asyncConnectEvent_.WaitOne(0))
            {
                isConnecting_ = false;
                if (sock.IsConnected())
                {
                    // The coroutine is started by name so the stop-by-name call can end a
                    // keep-alive loop left over from an earlier connection.
                    StopCoroutine("Process_KeepAlive");
                    StartCoroutine("Process_KeepAlive");
                }
                else
                {
                    // A signal without a live connection means the connect failed, so the socket
                    // is closed and nothing is read this frame.
                    sock.Close();
                    return;
                }
            }
            else
            {
                return;
            }
        }

        ushort packetId = 0;
        MemoryStream s;
        while (null != (s = sock.RecvPacket(ref packetId)))
        {
            // Each packet stream is rewound so its handler deserializes from the first byte.
            s.Position = 0;
            dispatcher_.Dispatch(packetId, s);
        }
    }

}
