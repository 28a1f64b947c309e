/*
 * Keeps one persistent client connection for the game. It turns requests into packets and routes
 * each received packet to a handler chosen by its message id. Update drains the socket into a
 * dispatcher filled in Start, and the handlers update the shared room state in _roomContext and
 * the scene objects, then pass room events to the registered IRoomHandler views. Request and
 * answer pairs run as coroutines through process_RPC, which waits for the answer, a timeout or a
 * disconnect, and can reconnect, log in, reselect the character and re-enter the room before
 * resending. A keep-alive coroutine started after each connect sends regular pings, feeds
 * round-trip samples into an averaged RTT and a room tick, and closes the socket after a long
 * silence. Every send serializes into the one shared sendStream_, so each Serialize call has to be
 * followed by its SendPacket before anything else serializes.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using obritia;
using MessageId = obritia.MessageId;
using obritia.Common;
using obritia.Game;
using PridaRix;
using SecureTypeForUnity;

public class Network : MonoBehaviour
{
    #region CONSTANT

    /// <summary>
    /// Upper bound in seconds that GetActionDelayTime applies to the averaged RTT in PVP. For
    /// example, an average of 0.35 s is capped to 0.2, while 0.08 s passes through unchanged.
    /// </summary>
    public const float MAX_TOLERABLE_RTT = 0.2f;
    #endregion CONSTANT

    #region SINGLETONE
    static private Network _instance = null;
    /// <summary>
    /// Lazy singleton accessor. It first looks for a Network already in the loaded scenes. If there
    /// is none, it instantiates the "NetworkManager" prefab from Resources and looks again, so that
    /// prefab has to carry a Network component or Instance stays null.
    /// </summary>
    static public Network Instance
    {
        get
        {
            if( _instance == null )
            {
                _instance = FindObjectOfType( typeof( Network ) ) as Network;
                if( _instance == null )
                {
                    GameObject prefab = Resources.Load( "NetworkManager" ) as GameObject;
                    // Instantiating runs Awake on the new object, which already assigns _instance.
                    // The second search below then picks up the same component.
                    GameObject go = ( GameObject ) Instantiate( prefab );
                    _instance = FindObjectOfType( typeof( Network ) ) as Network;
                }
            }
            return _instance;
        }
    }
    /// <summary>
    /// Destroys the whole GameObject, not just the component, and clears the static reference so
    /// that the next Instance access builds a fresh one.
    /// </summary>
    static public void DestroyInstance()
    {
        if(null != _instance)
        {
            GameObject.Destroy( _instance.gameObject );
            _instance = null;
        }
    }
    #endregion SINGLETONE

    /// <summary>
    /// Frame number copied from Time.frameCount at the start of every Update, readable without a
    /// reference to the instance.
    /// </summary>
    public static int cur_frame;

    #region MEMBER
    /// <summary>
    /// When true, chase and attack notices snap the mob to the server-reported position before it
    /// acts. It is also one of the two conditions that make AttackTargetNoti teleport.
    /// </summary>
    public bool _syncTest = false;
    /// <summary>
    /// Gate for LateUpdate's advance of _currRoomSyncTick. LoadSceneCompleteAns turns it on only
    /// after it has seeded the tick from the server.
    /// </summary>
    public bool _syncRoomTime = false;
    /// <summary>
    /// Client estimate of the server room clock in milliseconds. It is reseeded as server tick plus
    /// half the averaged RTT whenever a tick arrives, then advanced by frame time in LateUpdate.
    /// SendSkillReq stamps it into every skill request.
    /// </summary>
    public uint _currRoomSyncTick = 0;
    /// <summary>
    /// Mean of the last up to 10 RTT samples, in seconds, kept by handleRTTCheck. It feeds tick
    /// seeding, GetActionDelayTime and the rtt fields of keep-alive requests.
    /// </summary>
    public float _avgInGameRtt = 0f;
    /// <summary>
    /// Most recent single RTT sample in seconds, reported next to the average in keep-alives.
    /// </summary>
    public float _currInGameRtt = 0f;
    /// <summary>
    /// Raised once per UDP keep-alive sent and once per TCP keep-alive that carries a client tick.
    /// Lowered when a keep-alive answer with a non-zero client tick comes back. HandleEnterRoomAns
    /// resets it on each room entry.
    /// </summary>
    public uint _keepAliveLostCount = 0;

    /// <summary>
    /// The single connection used for every send and receive. The fifth SendPacket argument is
    /// passed false for messages sent unconditionally on the main path, and passed _udpConnected
    /// for frequent in-game traffic.
    /// </summary>
    private SEPNetClient             sock            = new SEPNetClient();
    /// <summary>
    /// Set by GracefulClose before the socket is closed, so that OnClosed can tell a requested
    /// close from a drop and skip the disconnect dialog. OnConnected clears it on each connect
    /// callback.
    /// </summary>
    private bool                     _gracefulClose  = false;
    /// <summary>
    /// Server of the last started connect. AsyncConnect reuses it when the requested server type
    /// matches.
    /// </summary>
    private ServerItem               _serverInfo     = null;
    private byte[]                   recvBuffer      = new byte[1024];

    /// <summary>
    /// Signalled by the connect callback and polled with WaitOne(0) in RPC_Connect. Because it
    /// auto-resets, each successful poll consumes the signal, so the next connect waits for its own
    /// callback.
    /// </summary>
    private AutoResetEvent           asyncConnectEvent_  = new AutoResetEvent(false);

    /// <summary>
    /// Map from message id to handler. Start fills the fixed set, and process_RPC adds and removes
    /// answer handlers for the length of one exchange.
    /// </summary>
    private NetDispatcher            dispatcher_     = new NetDispatcher();
    private MessageSerializer        serializer_     = new MessageSerializer();
    /// <summary>
    /// Shared outgoing buffer. Serialize rewinds it to 0 without truncating, and senders pass
    /// GetBuffer() with Position as the length, so leftover bytes from an earlier, longer message
    /// are never sent.
    /// </summary>
    private MemoryStream             sendStream_     = new MemoryStream();

    /// <summary>
    /// Sliding window of RTT samples in seconds, oldest first, trimmed to 10 entries by
    /// handleRTTCheck.
    /// </summary>
    private List<float> _listRTTSamples = new List<float>();

    /// <summary>
    /// Server type used when reconnecting. RPC_ConnectAndLoginReq overwrites it after a connect and
    /// login that did not end early.
    /// </summary>
    private obritia.Common.GameServerType _gameServerType = obritia.Common.GameServerType.NORMAL_GAME_SERVER;

    /// <summary>
    /// Last non-zero server number received in a login answer. A zero answer leaves the previous
    /// value.
    /// </summary>
    private uint _gameServerNo = 0;

    /// <summary>
    /// Room state shared by the handlers and the senders. Most in-room send methods refuse to send
    /// unless both roomNo_ and objectId_ are non-zero.
    /// </summary>
    public RoomContext _roomContext = new RoomContext();
    /// <summary>
    /// Views told about room events. Every notification loops over a ToArray copy, so a view may
    /// add or remove views from inside its callback without breaking the loop.
    /// </summary>
    private List<IRoomHandler> _roomHandlers = new List<IRoomHandler>();

    /// <summary>
    /// Callback from the most recent SendGetRoomList. Each call replaces it, so only the latest
    /// caller receives the next room list answer.
    /// </summary>
    private OnGetRoomList roomListCallback_ = null;

    // PVP & BossRaid
    private OnGetRankList rankListCallback_ = null;

    /// <summary>
    /// Number of hack events raised through the secure-type wrapper since the last village entry.
    /// RPC_EnterRoomReq reports it with a VILLAGE request and then zeroes it.
    /// </summary>
    private SecureInt _secureTypeHackCount = 0;

    /// <summary>
    /// True only after the server's CheckUDPReq echo passed the checks and the registration send
    /// succeeded. CloseUDP and AsyncConnect reset it, and while it is false the in-game sends pass
    /// false for the UDP argument.
    /// </summary>
    private bool _udpConnected = false;
    /// <summary>
    /// Prevents a second UDP warning coroutine from starting while one is pending. The coroutine
    /// clears it when it finishes, and a UDP keep-alive answer clears it early.
    /// </summary>
    private bool _inKeepAliveRttCheckUDP = false;

    /// <summary>
    /// TCP counterpart of the flag above, cleared by the TCP keep-alive answer or by the coroutine
    /// when it finishes.
    /// </summary>
    private bool _inKeepAliveRttCheck = false;
    /// <summary>
    /// GetTick() value at the last network warning. Both warning coroutines show a new warning only
    /// when at least 6000 ms have passed since then.
    /// </summary>
    private uint _lastUnstableNetworkTick = 0;

    /// <summary>
    /// Effect prefab loaded from Resources on the first juggernaut change and reused afterwards.
    /// </summary>
    private GameObject _juggernautTurnEffectPrefab;

    /// <summary>
    /// Signature of the observers notified after each exchange run through Process_RPC, with the
    /// answer id and the finished context whatever the outcome.
    /// </summary>
    public delegate void RPCDelegate( MessageId.MessageId ansId, RPCContext ctx );
    private RPCDelegate rpcDelegate;

    /// <summary>
    /// Reused for every SendMoveReq so that frequent sends do not allocate. Its nested Vector
    /// objects are created once and then overwritten field by field.
    /// </summary>
    private MoveReq _moveReq = new MoveReq();
    /// <summary>
    /// Reused by SendSkillReq in the same way as _moveReq.
    /// </summary>
    private SkillReq _skillReq = new SkillReq();
    #endregion MEMBER

    #region PROPERTY
    public ServerItem ServerInfo
    { get { return _serverInfo; } set { _serverInfo = value; } }

    public GameServerType GameServerType
    { get { return _gameServerType; } }

    public uint GameServerNo
    { get { return _gameServerNo; } }
    #endregion PROPERTY

    #region METHOD
    /// <summary>
    /// Adds a view at most once. After adding, the loop keeps calling Remove(null) until it returns
    /// false, which strips every null entry from the list.
    /// </summary>
    public void AddView(IRoomHandler obj)
    {
        if ( _roomHandlers.Contains( obj ) == true ) return;

        _roomHandlers.Add(obj);

        while( _roomHandlers.Remove(null) );
    }
    /// <summary>
    /// Removes a view if present, and does nothing when it was never added.
    /// </summary>
    public void RemoveView(IRoomHandler obj)
    {
        if ( _roomHandlers.Contains( obj ) == true )
        {
            _roomHandlers.Remove(obj);
        }
    }

    public bool UDPConnected
    {
        get { return _udpConnected; }
    }

    public SEPNetClient GetSocket() { return sock; }

    /// <summary>
    /// Writes req from position 0. The resulting Position is the payload length that every sender
    /// passes to SendPacket together with GetBuffer().
    /// </summary>
    public void Serialize( object req )
    {
        sendStream_.Position    = 0;
        serializer_.Serialize( sendStream_, req );
    }

    /// <summary>
    /// Reads from the stream's current position. The `as` cast yields null instead of throwing when
    /// the result is not a T.
    /// </summary>
    public T Deserialize<T>(MemoryStream s) where T : class
    {
        return serializer_.Deserialize( s, null, typeof( T ) ) as T;
    }

    /// <summary>
    /// Claims the static instance and keeps both the object and the component across scene loads.
    /// The last Network to wake becomes the instance.
    /// </summary>
    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(transform.gameObject);
        DontDestroyOnLoad(this);

        // Counts hack events reported by the secure-type wrapper, to be sent with the next village
        // entry request.
        ISecureTypeWrapper.SecureTypeHackEvent += HandleSecureTypeHackEvent;
    }

    void HandleSecureTypeHackEvent ()
    {
        _secureTypeHackCount ++;
    }

    /// <summary>
    /// Converts world meters to the server's integer tenths, truncating toward zero. For example,
    /// 3.27 becomes 32 and -3.27 becomes -32.
    /// </summary>
    static public int posTo(float p)
    {
        int serverPos = (int)(p * 10.0f);
        return serverPos;
    }

    /// <summary>
    /// Inverse of the above: server tenths back to meters, so 32 becomes 3.2. A round trip loses
    /// anything finer than 0.1 m.
    /// </summary>
    static public float posTo(int p)
    {
        float posF = p / 10.0f;

        return posF;
    }

    /// <summary>
    /// Registers the fixed packet handlers. Unity runs Start before this component's first Update,
    /// so every packet that Update drains already finds its handler. Some *_REQ ids are received
    /// from the server too, and their handlers treat them as reports of another object's action.
    /// </summary>
    void Start()
    {
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.ENTER_ROOM_NOTI, OnMessage_EnterRoomNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.LEAVE_ROOM_NOTI, OnMessage_LeaveRoomNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.MOVE_NOTI, OnMessage_MoveNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SKILL_REQ, OnMessage_SkillReq );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SKILL_END_REQ, OnMessage_SkillEndReq );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SPAWN_OBJECT_NOTI, OnMessage_SpawnObjectNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.CHASE_TARGET_NOTI, OnMessage_ChaseTargetNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.ATTACK_TARGET_NOTI, OnMessage_AttackTargetNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.HP_CHANGE_NOTI, OnMessage_HpChangeNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.MP_CHANGE_NOTI, OnMessage_MpChangeNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.RESURRECT_NOTI, OnMessage_ResurrectNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SYNC_CHAR_STATE_NOTI, OnMessage_SyncCharStateNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.USE_OBJECT_ANS, OnMessage_UseObjectAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.REGEN_OBJECT_NOTI, OnMessage_RegenObjectNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.USE_ITEM_ANS, OnMessage_UseItemAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.DAMAGE_NOTI, OnMessage_DamageNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SYNC_POS_NOTI, OnMessage_SyncPosNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SYNC_ROT_SPEED_NOTI, OnMessage_SyncRotSpeedNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.ROOM_LIST_ANS, OnMessage_RoomListAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.DROP_ITEM_NOTI, OnMessage_DropItemNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.TRIGGER_NOTI, OnMessage_TriggerNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.CHECK_UDP_REQ, OnMessage_CheckUDPReq );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.RAGE_REQ, OnMessage_RageReq );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.LOAD_SCENE_COMPLETE_ANS, OnMessage_LoadSceneCompleteAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.LOAD_SCENE_COMPLETE_NOTI, OnMessage_LoadSceneCompleteNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.LOAD_SCENE_COMPLETE_ALL_NOTI, OnMessage_LoadSceneCompleteAllNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.PICK_UP_ITEM_REQ, OnMessage_PickUpItemReq );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.PICK_UP_ITEM_ANS, OnMessage_PickUpItemAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.KEEP_ALIVE_REQ, OnMessage_KeepAliveReq );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.DEATH_MATCH_INFO_NOTI, OnMessage_DeathMatchInfoNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.DEATH_MATCH_KILL_NOTI, OnMessage_DeathMatchKillNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.DEATH_MATCH_END_NOTI, OnMessage_DeathMatchEndNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.RESET_ROOM_NOTI, OnMessage_ResetRoomNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.TIME_SYNC_NOTI, OnMessage_TimeSyncNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.RECV_RANK_REWARD_ANS, OnMessage_RecvRankRewardAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.RANK_LIST_ANS, OnMessage_RankListAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.CHAT_NOTI, OnMessage_ChatNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.CHAT_ANS, OnMessage_ChatAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.BOSS_RAID_PHASE_NOTI, OnMessage_BossRaidPhaseNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.GUILD_TOWER_END_NOTI, OnMessage_GuildTowerEndNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.BOSS_RAID_END_NOTI, OnMessage_BossRaidEndNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.OBJECT_STATE_CHANGE_NOTI, OnMessage_ObjectStateChangeNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.BAN_NOTI, OnMessage_BanNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SKILL_END_REQ, OnMessage_SkillEndReq );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.JUGGERNAUT_CHANGE_NOTI, OnMessage_JuggernautChangeNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.BAN_PLAYER_NOTI, OnMessage_BanPlayerNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.BLOCK_NOTI, OnMessage_BlockNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.START_GAME_NOTI, OnMessage_StartGameNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.END_GAME_NOTI, OnMessage_EndGameNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.READY_GAME_NOTI, OnMessage_ReadyGameNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.RTT_CHECK_ANS, OnMessage_RTTCheckAns );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.EQUIP_ITEM_NOTI, OnMessage_EquipItemNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.UNEQUIP_ITEM_NOTI, OnMessage_UnequipItemNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.ACHIV_NOTI, OnMessage_AchivNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.RECHARGE_ITEM_NOTI, OnMessage_RechargeItemNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.MOB_WARP_NOTI, OnMessage_MobWarpNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SYNC_SERVER_TIME_NOTI, OnMessage_SyncServerTimeNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.STAGE_INFO_NOTI, OnMessage_StageInfoNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.SOLO_MATCH_NOTI, OnMessage_SoloMatchNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.GUILD_MATCH_NOTI, OnMessage_GuildMatchNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.COUNT_DOWN_NOTI, OnMessage_CountDownNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.ROULETTE_NOTI, OnMessage_RouletteNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.MAIL_COUNT_NOTI, OnMessage_MailCountNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.IN_GAME_SALES_NOTI, OnMessage_InGameSalesNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.MOB_PHASE_CHANGE_NOTI, OnMessage_MobPhaseChangeNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.CANCEL_SKILL_NOTI, OnMessage_CancelSkillNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.BLOOD_SUCK_NOTI, OnMessage_BloodSuckNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.PING_NOTI, OnMessage_PingNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.LOADING_PROGRESS_NOTI, OnMessage_LoadingProgressNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.BOSS_RAID_PHASE_CHANGE_END_NOTI, OnMessage_BossRaidPhaseChangeEndNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.WEAR_ITEM_NOTI, OnMessage_WearItemNoti );
        dispatcher_.SetPacketHandler( (ushort)MessageId.MessageId.UNWEAR_ITEM_NOTI, OnMessage_UnwearItemNoti );
    }

    /// <summary>
    /// Lets other components attach their own handler for an id, using the same dispatcher as the
    /// built-in ones.
    /// </summary>
    public void SetPacketHandler( MessageId.MessageId msgId, NetDispatcher.OnPacket handler )
    {
        dispatcher_.SetPacketHandler( (ushort)msgId, handler );
    }

    /// <summary>
    /// Detaches whatever handler is registered for the id.
    /// </summary>
    public void RemovePacketHandler( MessageId.MessageId msgId )
    {
        dispatcher_.RemovePacketHandler( (ushort)msgId );
    }

    /// <summary>
    /// Publishes the frame number first, then dispatches every packet queued on the socket within
    /// this frame. The loop ends when RecvPacket returns null.
    /// </summary>
    void Update()
    {
        cur_frame = Time.frameCount;

        if( !sock.IsConnected() ) return;

        ushort messageType = 0;
        MemoryStream stream;
        while( ( stream = sock.RecvPacket( ref messageType ) ) != null )
        {
            // Rewinds each packet stream so that Deserialize reads the message from its first
            // byte.
            stream.Position = 0;
            dispatcher_.Dispatch( messageType, stream );
        }
    }

    /// <summary>
    /// Advances the room clock by this frame's scaled time in milliseconds, rounded to nearest. For
    /// example, deltaTime 0.0166 gives 16.6 + 0.5 = 17.1, truncated to 17.
    /// </summary>
    void LateUpdate()
    {
        if( _syncRoomTime )
        {
            _currRoomSyncTick += (uint)( Time.deltaTime * 1000f + 0.5f );
        }
    }

    /// <summary>
    /// Requested disconnect. The flag is set before the socket closes, so OnClosed sees a graceful
    /// close whenever it runs. The room state is wiped and UDP is torn down as well.
    /// </summary>
    public void GracefulClose()
    {
        _gracefulClose = true;
        _roomContext.Clear();
        sock.Close();
        CloseUDP();
    }

    /// <summary>
    /// Stops the UDP registration retries by name, which matches the name-based StartCoroutine in
    /// HandleEnterRoomAns. It then drops the UDP side and sends future traffic without UDP.
    /// </summary>
    public void CloseUDP()
    {
        StopCoroutine( "SendRegisterUDPReqUntilRecvAns" );
        sock.DisconnectUDP();
        _udpConnected = false;
    }

    /// <summary>
    /// Connect callback handed to sock.AsyncConnect. It ignores errorCode because RPC_Connect
    /// checks IsConnected after the event fires, so both success and failure just wake the waiter.
    /// </summary>
    void OnConnected( System.Net.Sockets.SocketError errorCode )
    {
        _gracefulClose = false;
        asyncConnectEvent_.Set();
    }

    /// <summary>
    /// Close callback. The network-closed dialog appears only for an unrequested close in a
    /// server-controlled mode outside the village. The room number and object id are zeroed in
    /// every case, which makes the in-room send guards refuse further sends.
    /// </summary>
    void OnClosed()
    {
        TorchSpinner.Instance.ShowSpinner( false );

        bool isServerControl = JDConfig.Instance.IsServerControl();
        if( !_gracefulClose && isServerControl && !JDConfig.Instance.IsVillage() )
        {
            Debug.LogError( "Disconnected from server!! -> goto village!!" );
            ErrorDialog.ShowNetworkClosed( null );
        }

        _roomContext.objectId_ = 0;
        _roomContext.roomNo_ = 0;
    }

    /// <summary>
    /// Dialog callback that restores normal time scale.
    /// </summary>
    void OnNetworkClosed_Tower( ModalDialogController dialog )
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Dialog callback for PVP. It closes the connection, clears the local PC's abnormal item state
    /// if it has a local controller, and starts the return to the village.
    /// </summary>
    void OnNetworkClosed_PVP( ModalDialogController dialog )
    {
        GracefulClose();

        TorchPCLocalController controller = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if( null != controller )
        {
            controller.RemoveItemAbnormal();
        }

        StartCoroutine( SceneManager.Instance.GoToVillage( null, null, true ) );
    }

    /// <summary>
    /// Warning timer for a UDP keep-alive. It waits JDConfig.UnstableNetworkTick milliseconds, for
    /// example 500 gives 0.5 s. If OnMessage_KeepAliveReq has not stopped it by then, the network
    /// warning is shown, at most once per 6000 ms and not while one is already visible.
    /// </summary>
    IEnumerator process_KeepAliveRTTCheckUDP()
    {
        float rtt = JDConfig.UnstableNetworkTick / 1000f;
        _inKeepAliveRttCheckUDP = true;

        yield return new WaitForSeconds( rtt );

        if( UIRootController.Instance != null && !UIRootController.Instance.IsShowNetworkWarning() && GetTick() - _lastUnstableNetworkTick >= 6000 )
        {
            UIRootController.Instance.ShowNetworkWarning( 1f );
            _lastUnstableNetworkTick = GetTick();
        }

        _inKeepAliveRttCheckUDP = false;
    }

    /// <summary>
    /// TCP twin of the coroutine above, started by SendKeepAlive and stopped by a TCP keep-alive
    /// answer.
    /// </summary>
    IEnumerator process_KeepAliveRTTCheck()
    {
        float rtt = JDConfig.UnstableNetworkTick / 1000f;
        _inKeepAliveRttCheck = true;

        yield return new WaitForSeconds( rtt );

        if( UIRootController.Instance != null && !UIRootController.Instance.IsShowNetworkWarning() && GetTick() - _lastUnstableNetworkTick >= 6000 )
        {
            UIRootController.Instance.ShowNetworkWarning( 1f );
            _lastUnstableNetworkTick = GetTick();
        }

        _inKeepAliveRttCheck = false;
    }

    /// <summary>
    /// Keep-alive loop for one connection, restarted by RPC_Connect after each connect and running
    /// while the socket reports connected. Each pass waits one second of unscaled time, so a
    /// timeScale of 0 does not pause it. It then sends a UDP keep-alive, which is a no-op without
    /// UDP, and a TCP keep-alive when needed, and checks for a receive timeout.
    /// </summary>
    IEnumerator Process_KeepAlive()
    {
        // Hides a warning left over from the previous connection.
        if( UIRootController.Instance != null && UIRootController.Instance.IsShowNetworkWarning() )
        {
            UIRootController.Instance.HideNetworkWarning( true );
        }

        // Restarts the send and receive clocks, so the 5 s and 20 s checks below count from this
        // connection rather than from a previous one.
        sock.SetLastSendTime();
        sock.SetLastRecvTime();

        while( sock.IsConnected() )
        {
            float deltaTime = 0f;
            // Accumulates unscaled frame time until one second has passed, about 60 frames at 60
            // fps.
            while( deltaTime < 1f )
            {
                yield return null;
                deltaTime += Time.unscaledDeltaTime;
            }

            Instance.SendKeepAliveUDP();

            TimeSpan sendDelta = DateTime.Now - sock.GetLastSendTime();
            TimeSpan recvDelta = DateTime.Now - sock.GetLastRecvTime();

            // While UDP is down, TCP carries the keep-alive every second. Once UDP is up, TCP is
            // pinged only after 5 s without any send or any receive.
            if( !_udpConnected )
            {
                Instance.SendKeepAlive();
            }
            else if( sendDelta.TotalSeconds >= 5 || recvDelta.TotalSeconds >= 5 )
            {
                Instance.SendKeepAlive();
            }

            // In server-controlled modes outside the village, 20 s with nothing received counts as
            // a dead link: the socket is closed and the disconnect dialog shown.
            if( JDConfig.Instance.IsServerControl() && !JDConfig.Instance.IsVillage() && recvDelta.TotalSeconds >= 20 )
            {
                sock.Close();
                Debug.LogError( "[Network][DEBUG] keep-alive timeout -> close socket" );

                // During loading, the dialog's callback moves to the character scene. Otherwise no
                // callback is passed.
                if( TorchLoadingManager.Instance.GetCurrLoadingPage() != null )
                {
                    ErrorDialog.ShowNetworkClosed( SceneManager.Instance.moveToCharScene );
                }
                else
                {
                    ErrorDialog.ShowNetworkClosed( null );
                }
            }
        }

        // On exit, cancels any pending warning timers by name and clears their guard flags, so the
        // next connection starts clean.
        StopCoroutine( "process_KeepAliveRTTCheck" );
        StopCoroutine( "process_KeepAliveRTTCheckUDP" );
        _inKeepAliveRttCheck = false;
        _inKeepAliveRttCheckUDP = false;

        if( UIRootController.Instance != null )
        {
            UIRootController.Instance.HideNetworkWarning( false );
        }
    }
    #endregion METHOD

    #region IN GAME

    /// <summary>
    /// Linear search of the races already registered for the current room.
    /// </summary>
    public bool IsAlreadyExistInRoom( TorchRaceContext.eRaceID charClass )
    {
        return _roomContext.uniquePlayerRaceList_.Contains( charClass );
    }

    /// <summary>
    /// Appends a race only when it is missing, keeping the list free of duplicates.
    /// </summary>
    public void RegisterCharClassInRoom( TorchRaceContext.eRaceID charClass )
    {
        if ( IsAlreadyExistInRoom( charClass ) )
            return;

        _roomContext.uniquePlayerRaceList_.Add( charClass );
    }

    /// <summary>
    /// Local action delay. In PVP it is the averaged RTT capped at MAX_TOLERABLE_RTT, and in any
    /// other mode it is 0. SendHitReq stamps this value as netDelay.
    /// </summary>
    public float GetActionDelayTime( bool isActionStart = false )
    {
        if( JDConfig.Instance.IsPVP() )
        {
            float rtt = _avgInGameRtt;

            return Mathf.Min( rtt, MAX_TOLERABLE_RTT );
        }

        return 0f;
    }

    /// <summary>
    /// Fixed hit response delay of one second.
    /// </summary>
    public float GetHitResponseDelayTime()
    {
        return 1f;
    }

    /// <summary>
    /// Applies an enter-room answer, both on normal entry and on reconnect, where process_RPC
    /// passes isReconnect true. It resets UDP and the lost counter, prepares PVE state, copies room
    /// data and players into _roomContext, identifies the local player by USN, and in
    /// server-controlled modes opens UDP on the answer's port.
    /// </summary>
    public void HandleEnterRoomAns( EnterRoomAns ans, bool isReconnect = false )
    {
        CloseUDP();

        _keepAliveLostCount = 0;

        // PVE only: a reconnect carries the campaign's experience into the game data, while a
        // fresh entry clears every existing object first.
        if( ans.type == RoomType.PVE )
        {
            if( isReconnect == true )
            {
                // 경험치를 넘김
                JDGameData.Exp = CampaignManager.Instance.CurExp;
            }
            else
            {
                // 몹들을 지우자!!
                ObjectManager.Instance.DestroyAllObjects( true );
            }
        }

        PriceTable.UpdateTable( ans.priceContext );

        // 룸 정보 샛팅
        JDConfig.Instance._roomType     = ans.type;

        // A stage index of 0 leaves the previously configured level index in place.
        if( ans.stageIndex != 0 )
        {
            JDConfig.Instance._levelIndex   = ans.stageIndex;
        }

        _roomContext.sectionType_   = ( obritia.Common.SectionType )ans.sectionType;

        // Registers each mob description globally before keeping the same list on the room
        // context.
        foreach( var mobInfo in ans.mobInfos )
        {
            MobTable.Instance.AddMobInfo( mobInfo );
        }
        _roomContext.mobInfos_ = ans.mobInfos;

        _roomContext.roomNo_        = ans.roomNo;
        _roomContext.hostObjectId_  = ans.hostObjectId;
        _roomContext.state_         = ans.roomState;
        _roomContext.isPublic_      = ans.isPublic;
        _roomContext.resurrectLimit_ = ans.resurrectLimit;
        _roomContext.energyCost_    = ans.costEnergy;
        _roomContext.ticketCost_    = ans.costPvpTicket;

        // Index kept in step with ans.players, so that teamId[i] and ready[i] belong to player i.
        // When either list length differs from the player count, every player gets team 1 or
        // not-ready instead. For example, 3 players with 2 team ids puts all three on team 1.
        int playerCount = 0;
        foreach( CharacterTotalInfo info in ans.players )
        {
            // -1 means no avatar grade, and labyrinth and tower force grade 3.
            int avatarGrade = -1;
            if (JDConfig.Instance.IsLabyrinth() || JDConfig.Instance.IsTower())
                avatarGrade = 3;

            // 플레이어 컨텍스트 추가
            PlayerContext ctx = AddPlayer( info, (ans.teamId.Count == ans.players.Count ? ans.teamId[ playerCount ] : 1u), (ans.ready.Count == ans.players.Count ? ans.ready[ playerCount ] : false), avatarGrade );

            // 자신 체크
            if( info.simpleInfo.usn == AccountManager.Instance.USN )
            {
                // Together with roomNo_ set above, this makes the in-room send guards pass from
                // here on.
                _roomContext.objectId_ = info.instanceInfo.objectId;
                TorchPCLocalController controller = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
                if( null != controller )
                {
                    controller._OwnerNetId = info.simpleInfo.name;
                    controller.SetTeamID( (TorchCharacterController.TeamID)ctx.teamId );

                    if( ans.type == RoomType.PVE && !JDConfig.Instance.IsPVP() )
                    {
                        controller.ActivatePickGold( true );
                    }
                }

                // Swaps the local PC's current object id for the id the server assigned in this
                // room.
                ObjectManager.Instance.ReplaceLocalPCObjectId( ObjectManager.Instance.GetLocalPCObjectId(), _roomContext.objectId_ );

                foreach( var item in info.items )
                {
                    JDGameData.UpdateSelCharItem( item );
                }
            }

            ++playerCount;
        }

        // On a village reconnect the scene is already loaded, so load-complete, carrying the
        // current position, is reported right away.
        if (isReconnect && ans.type == RoomType.VILLAGE)
        {
            SendLoadSceneCompleteReq(isReconnect);
        }

        // Only server-controlled modes use UDP. A failed UDP connect tears UDP down and returns,
        // which also skips the deathmatch penalty update below.
        if( JDConfig.Instance.IsServerControl() )
        {
            // UDP 연결
            if( !sock.ConnectUDP( (ushort)ans.udpPort ) )
            {
                CloseUDP();
                return;
            }

            // Started by name so that CloseUDP and OnMessage_CheckUDPReq can stop it by the same
            // name.
            StartCoroutine( "SendRegisterUDPReqUntilRecvAns" );
        }

        if (JDConfig.Instance.IsPVPMenu())
        {
            DeathMatchContext.Instance._penaltyPoint = ans.deathMatchPenaltyPoint;
            DeathMatchContext.Instance._penaltyRemain = ans.deathMatchPenaltyRemain;
        }
    }

    /// <summary>
    /// Creates the scene object for another player from its context. It sets the team, equips
    /// parts, shows the player dead if its HP is 0, starts it walking to its destination and picks
    /// a rim light: green for allies and red for enemies in PVP, otherwise the level's own setting.
    /// </summary>
    public TorchPCSimulatedController SpawnSimulatedPC( PlayerContext info, bool isAvatar = false )
    {
        if( JDConfig.Instance.IsTower() )
        {
            TowerContext.Instance.character_info = info.player;
        }

        Transform inGameObject = ObjectManager.Instance.SpawnSimulatedPC( info.player );

        if( isAvatar )
        {
            inGameObject.gameObject.AddComponent<TorchPCAvatarSimulated>();
        }

        TorchPCSimulatedController simulatedController = inGameObject.GetComponent<TorchPCSimulatedController>();
        if( null != simulatedController )
        {
            simulatedController.SetTeamID( (TorchCharacterController.TeamID)info.teamId );

            // In the village parts are equipped by a coroutine spread over frames. Elsewhere they
            // are equipped at once.
            if(JDConfig.Instance.IsVillage())
            {
                simulatedController.StartCoroutine(simulatedController.EquipAllPartsAsync());
            }
            else
            {
                simulatedController.EquipAllParts();
            }

            // A player that joins with 0 HP is killed locally and given a hit effect, so it does
            // not appear standing.
            if( info.player.instanceInfo.curHp == 0 )
            {
                simulatedController.Kill( null, inGameObject.position );

                TorchCharacterController.HitStatusAttr hitStati = new TorchCharacterController.HitStatusAttr();
                simulatedController.HitEffect( inGameObject, -1, -1, TorchCharacterController.DamageType.Damage_Physical, hitStati, 0f, false, false );
            }

            // 무브
            simulatedController.MoveChar_Simulated( ToVector( info.player.instanceInfo.move.destPos ) );
            simulatedController.SetOnFloor();

            if ( null != ProtoLevelSceneHandler.Instance )
            {
                if ( JDConfig.Instance.IsPVP() == true )
                {
                    bool isAllied = false;
                    var localPCController = ObjectManager.Instance.GetLocalPCController();
                    if( null != localPCController )
                    {
                        // Allied means the same team id as the local PC. Without a local
                        // controller the player counts as an enemy.
                        isAllied = localPCController.GetTeamID() == simulatedController.GetTeamID();
                    }

                    simulatedController.SetRimLightConfig( isAllied ? Color.green : Color.red, 3.7f, 0.7f );
                }
                else
                {
                    simulatedController.ApplyLevelRimSetting( ProtoLevelSceneHandler.Instance._lightSetting );
                }
            }
        }

        return simulatedController;
    }

    /// <summary>
    /// Returns the existing context when the object id is already known, updating only its team and
    /// leaving ready, info and avatar grade untouched. Otherwise it appends a new context built
    /// from the arguments.
    /// </summary>
    public PlayerContext AddPlayer(CharacterTotalInfo info, uint teamId, bool ready = false, int avatarGrade = -1)
    {
        PlayerContext ctx = _roomContext.GetPlayer( info.instanceInfo.objectId );
        if( ctx != null )
        {
            ctx.teamId  = teamId;
            return ctx;
        }

        // 플레이어 컨텍스트 추가
        ctx         = new PlayerContext();
        ctx.player  = info;
        ctx.ready   = ready;
        ctx.teamId  = teamId;
        ctx.avatarGrade = avatarGrade;
        _roomContext.players_.Add( ctx );

        return ctx;
    }

    /// <summary>
    /// Another player entered. The local player is skipped because HandleEnterRoomAns already added
    /// it, and the views receive the raw notice.
    /// </summary>
    void OnMessage_EnterRoomNoti( MemoryStream s )
    {
        var noti = Deserialize<EnterRoomNoti>( s );

        // 자신은 넘어간다
        if( noti.player.simpleInfo.usn == AccountManager.Instance.USN ) return;

        // 플레이어 컨텍스트 추가
        PlayerContext ctx = AddPlayer( noti.player, noti.teamId, false );

        // View들에게 전달
        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach( var handler in handlers )
        {
            if( null != handler )
            {
                handler.handleEnterRoomNoti(noti);
            }
        }
    }

    /// <summary>
    /// Another player left. The work is done in a coroutine because destroying the object may have
    /// to wait for its async equip to finish.
    /// </summary>
    void OnMessage_LeaveRoomNoti( MemoryStream s )
    {
        LeaveRoomNoti noti = Deserialize<LeaveRoomNoti>( s );

        // 자신은 넘어간다
        if( noti.usn == AccountManager.Instance.USN ) return;

        StartCoroutine( processDestroyObject( noti ) );
    }

    /// <summary>
    /// isHost is worked out before hostObjectId_ is overwritten with the server's new host, so the
    /// views learn whether the player who left was the host.
    /// </summary>
    IEnumerator processDestroyObject( LeaveRoomNoti noti )
    {
        uint objectId = noti.objectId;

        bool isHost = _roomContext.hostObjectId_ == objectId ? true : false;

        _roomContext.hostObjectId_ = noti.hostObjectId;

        // 이 플레이어가 빠지다
        PlayerContext ctx   = _roomContext.RemovePlayer( objectId );

        // 인게임 오브젝트들 삭제
        if( ctx != null && objectId != ObjectManager.Instance.GetLocalPCObjectId() )
        {
            Transform obj = ObjectManager.Instance.FindObject( objectId );
            if( null != obj )
            {
                TorchPCSimulatedController simController = obj.GetComponent<TorchPCSimulatedController>();
                if( null != simController )
                {
                    // Waits frame by frame while the leaving player's parts are still being
                    // equipped asynchronously, before the object is destroyed.
                    while( simController.IsInEquipAsync() == true )
                    {
                        yield return null;
                    }
                }
            }
        }

        // Destroys the object even when no player context matched, but the views are notified only
        // for a known player.
        ObjectManager.Instance.DestroyObject(objectId);

        if( ctx != null )
        {
            // View들에게 전달
            IRoomHandler[] handlers = _roomHandlers.ToArray();
            foreach( var handler in handlers )
            {
                if( null != handler )
                {
                    handler.handleLeaveRoomNoti( ctx, isHost );
                }
            }
        }
    }

    /// <summary>
    /// Forwards a ready change to the views for known players. The stored ready flag in
    /// PlayerContext is not updated here.
    /// </summary>
    void OnMessage_ReadyGameNoti(MemoryStream s)
    {
        ReadyGameNoti noti = Deserialize<ReadyGameNoti>( s );

        PlayerContext ctx = _roomContext.GetPlayer( noti.objectId );
        if( ctx == null ) return;

        // View들에게 전달
        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach( var handler in handlers )
        {
            if( null != handler )
            {
                // 룸에도
                handler.handleReadyGameNoti( noti );
            }
        }
    }

    /// <summary>
    /// A successful start without a timer moves the room to PLAYING. A timer start, meaning a
    /// countdown, leaves the state as is, and the views are notified in both cases.
    /// </summary>
    void OnMessage_StartGameNoti(MemoryStream s)
    {
        var noti = Deserialize<StartGameNoti>( s );

        if( noti.success == true && noti.timer == false )
        {
            _roomContext.state_ = RoomState.PLAYING;
        }

        // View들에게 전달
        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach( var handler in handlers )
        {
            if( null != handler )
            {
                // 룸에도
                handler.handleStartGameNoti( noti );
            }
        }
    }

    /// <summary>
    /// In server-controlled PVE the local PC stops sending dummy packets. The room then moves to
    /// the result state.
    /// </summary>
    void OnMessage_EndGameNoti(MemoryStream s)
    {
        var noti = Deserialize<EndGameNoti>( s );

        if(JDConfig.Instance.IsServerControl() && JDConfig.Instance.IsPVE())
        {
            TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();
            if (pc != null)
            {
                pc.SetSendDummyEnabled(false);
            }
        }

        _roomContext.state_ = RoomState.PLAYING_RESULT;

        // View들에게 전달
        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach( var handler in handlers )
        {
            if( null != handler )
            {
                // 룸에도
                handler.handleEndGameNoti( noti );
            }
        }
    }

    /// <summary>
    /// Moves another player toward the server destination. Objects without an active simulated PC
    /// controller ignore the notice.
    /// </summary>
    void OnMessage_MoveNoti(MemoryStream s)
    {
        MoveNoti noti = Deserialize<MoveNoti>( s );

        Transform obj = ObjectManager.Instance.FindObject(noti.objectId);
        if( obj == null ) return;

        TorchPCSimulatedController controller = obj.GetComponent<TorchPCSimulatedController>();
        if ( controller && controller.gameObject.activeSelf )
        {
            controller.MoveChar_Simulated( ToVector( noti.destPos ) );
        }
    }

    /// <summary>
    /// A relayed skill use. For the local PC the skill has already been played, so only its buff
    /// state is applied. For others the skill is replayed at a local time that makes up for half of
    /// the sender's delay.
    /// </summary>
    void OnMessage_SkillReq(MemoryStream s)
    {
        SkillReq req = Deserialize<SkillReq>( s );

        Transform obj = ObjectManager.Instance.FindObject(req.objectId);
        if( obj == null )
        {
            return;
        }

        if( obj == ObjectManager.Instance.GetLocalPC() )
        {
            TorchPCLocalController pcCon = obj.GetComponent<TorchPCLocalController>();
            TorchPCSkillMgr.Skill skill = pcCon.GetSkill(req.skillIndex);
            if(skill == null)
                return ;

            // Melee skills take their buff from the melee context and every other category from
            // the projectile context.
            TorchCharacterController.SkillBuffContext singleSkillBuff = skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee ? skill._meleeContext._skillBuff : skill._projContext._skillBuff ;
            
            pcCon.ApplySkillBuffState( singleSkillBuff, !singleSkillBuff.IsHeal(), true );

            return;
        }

        // tick 계산
        uint myNow     = req.serverTick + (uint)( 0.5f * ( ( req.netDelay * 1000f ) + 0.5f ) + 0.5f );
        // The relayed server tick also reseeds the local room clock with half of this client's
        // averaged RTT. For example, 0.08 s adds 40.
        _currRoomSyncTick = req.serverTick + (uint)( 0.5f * ( ( _avgInGameRtt * 1000f ) + 0.5f ) + 0.5f );

        TorchPCSimulatedController controller = obj.GetComponent<TorchPCSimulatedController>();
        if ( null != controller && !controller.IsDeadReserved() )
        {
            Transform target = ObjectManager.Instance.FindObject( req.targetObjectId );
            // target is null when the skill's target object is not found locally.
            controller.Skill_Simulated( ToVector( req.pos ), target, ToVector( req.skillTargetPos ), req.rot_y, req.skillIndex, req.comboIndex, req.chargeRatio, myNow );

            TorchPCSkillMgr.Skill skill = controller.GetSkill(req.skillIndex);
            if( skill == null ) return;

            controller.ApplySkillBuffState( skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee ? skill._meleeContext._skillBuff : skill._projContext._skillBuff, true, true );
        }
    }

    /// <summary>
    /// Empties the RTT window, so the next sample alone sets the average.
    /// </summary>
    public void ClearRTTCheckSamples()
    {
        _listRTTSamples.Clear();
    }

    /// <summary>
    /// Turns one echoed tick into an RTT sample, in seconds. The uint subtraction stays correct
    /// across a GetTick wraparound: sent at 10000 and received at 10150 gives 0.15 s.
    /// </summary>
    void handleRTTCheck(uint clientSendTick, uint serverTick)
    {
        uint now    = GetTick();
        float rtt   = ( now - clientSendTick ) * 1e-3f;

        // 샘플 추가
        _listRTTSamples.Add( rtt );

        // 샘플 사이즈가 넘으면 제일 처음에 오래된 샘플 부터 버림
        while( _listRTTSamples.Count > 10 )
        {
            _listRTTSamples.RemoveAt( 0 );
        }

        // 평균 RTT 설정
        float   rttSum  = 0;
        for( int i = 0; i < _listRTTSamples.Count; ++i )
        {
            rttSum += _listRTTSamples[ i ];
        }
        // Plain mean of the window. For example, samples 0.1, 0.2 and 0.15 average to 0.15. The
        // window cannot be empty here because a sample was just added.
        _avgInGameRtt   = rttSum / _listRTTSamples.Count;
        _currInGameRtt  = rtt;

        // A zero serverTick leaves the room clock alone. Otherwise it becomes serverTick plus half
        // the average in ms: 0.15 s gives 0.5 × 150.5 + 0.5 = 75.75, so 75 is added.
        if( serverTick > 0 ) _currRoomSyncTick   = ( uint )( serverTick + ( 0.5f * ( ( _avgInGameRtt * 1000f ) + 0.5f ) + 0.5f ) );
    }

    void OnMessage_RTTCheckAns(MemoryStream s)
    {
        RTTCheckAns ans = Deserialize<RTTCheckAns>( s );

        // sendTick is the value SendRttCheckReq stamped, echoed back by the server.
        handleRTTCheck( ans.sendTick, ans.serverTick );
    }

    /// <summary>
    /// Ends another player's skill at the reported position and facing. Local and dead-reserved
    /// objects are skipped.
    /// </summary>
    void OnMessage_SkillEndReq(MemoryStream s)
    {
        SkillEndReq req = Deserialize<SkillEndReq>( s );

        if ( req.objectId == ObjectManager.Instance.GetLocalPCObjectId() )
        {
            return;
        }

        Transform obj = ObjectManager.Instance.FindObject( req.objectId );
        if( obj == null ) return;

        TorchPCSimulatedController controller = obj.GetComponent<TorchPCSimulatedController>();
        if ( null != controller && !controller.IsDeadReserved() )
        {
            controller.SkillEnd_Simulated( ( int )req.skillIndex, ToVector( req.pos ), req.rot_y );
        }
    }

    /// <summary>
    /// Spawns each object in the notice and brings it to the server's state: HP and MP, AI state
    /// and target, background object state, floor placement, and the boss reference in boss raids.
    /// Entries whose spawned object has no TorchCharacterController are skipped entirely.
    /// </summary>
    void OnMessage_SpawnObjectNoti(MemoryStream s)
    {
        var noti = Deserialize<SpawnObjectNoti>( s );

        foreach ( var _info in noti.objects )
        {
            var obj = ObjectManager.Instance.SpawnObject(
                                        _info.objectType,
                                        _info.objectId,
                                        ToVector(_info.pos),
                                        _info.rot_y,
                                        _info.hp,
                                        _info.mp,
                                        _info.spawnType,
                                        _info.enchantType
                                        );

            var cont = obj.GetComponent<TorchCharacterController>();
            if( cont == null )
            {
                continue;
            }

            // Max Hp Mp
            cont.SetMaxHpMp(_info.maxHp, _info.maxMp);
            cont.InitStatus(_info.hp, _info.mp);

            bool synPos = true;
            // This special mob's strategy takes its target directly. A speed of 0 or less keeps
            // its current move speed.
            if ( _info.objectType == (uint)TorchRaceContext.eRaceID.e_Ruin_Hall_Thanatus_2 )
            {
                var aiController = obj.GetComponent<TorchAIStrategy_DesertHall>();
                if( aiController != null )
                {
                    aiController.target = ObjectManager.Instance.FindObject(_info.targetObjectId);
                    if ( _info.speed > 0.0f )
                    {
                        aiController.move_speed = _info.speed;
                    }
                    
                }
            }


            var monCont = cont as TorchMobAIController;
            if( monCont != null )
            {
                // Maps the server AI state to the local one: CHASE to chase-run, ATTACK to attack,
                // and anything else to Idle.
                monCont.aiState = _info.aiState == AIState.CHASE ? TorchMobAIController.AIState.AckEnemy_Chase_Run
                                : _info.aiState == AIState.ATTACK ? TorchMobAIController.AIState.AckEnemy_Attack
                                : TorchMobAIController.AIState.Idle;

                // Objects on the mob layer also take the level and get their HP and MP set again
                // through the mob controller.
                if ( obj.gameObject.layer == TorchCharacterController.charMobLayer )
                {
                    monCont.Level = (int)_info.level;

                    monCont.SetMaxHpMp(_info.maxHp, _info.maxMp);
                    monCont.InitStatus(_info.hp, _info.mp);
                }
                


                monCont.ClearItemDropList();

                monCont.SyncPhaseTrans( (int)_info.phaseIndex );

                if( _info.aiState == AIState.CHASE )
                {
                    chaseTarget( _info.objectId, _info.targetObjectId, obj.position, _info.rot_y, _info.speed );
                }
                else if ( _info.aiState == AIState.ATTACK )
                {
                    TorchAIManager_Single.Instance.Net_AttackTarget( obj, _info.skillIndex, false, 0 );
                }
                else if ( _info.aiState == AIState.NONE && _info.targetObjectId != 0 )
                {
                    Transform target = ObjectManager.Instance.FindObject( _info.targetObjectId );
                    if ( target )
                    {
                        var attackerAIController = target.GetComponent<TorchMobAIController>();
                        attackerAIController.aiContext.killSpawnObjectId = _info.objectId;
                    }

                    // Kill mob
                    obj.gameObject.SetActive(false);
                }
            }
            else if(cont.GetObjectType() == TorchRaceContext.eRaceID.e_CaveRingOutFence)
            {
                RingOutObjBehaviour ring = cont as RingOutObjBehaviour;
                if( null != ring )
                {
                    ring.SetRingOutState_Simulated( (int)_info.bgObjState );
                }

                // Ring-out fences keep their own position, so floor and spawner placement is
                // skipped for them.
                synPos = false;
            }
            else
            {
                var bgObjCont = obj.GetComponent<BgObjBehaviour>();
                if( null != bgObjCont && _info.bgObjectUsed == true )
                {
                    bgObjCont.Simulated_Use();
                }
            }

            // If the object cannot be put on the floor where it spawned, it is moved to the
            // spawner position and placed again. A spawner at x = 0 and z = 0 is not used.
            if( synPos && _info.spawnerPos != null && !cont.SetOnFloor() )
            {
                if(_info.spawnerPos.x != 0 || _info.spawnerPos.z != 0)
                {
                    obj.position = ToVector(_info.spawnerPos);
                    cont.SetOnFloor();
                }
            }

            // In boss raids the first of these three boss types to spawn is stored as the raid's
            // boss object.
            if( JDConfig.Instance.IsBossRaid() )
            {
                if( cont.GetObjectType() == TorchRaceContext.eRaceID.e_DoubleDragon ||
                    cont.GetObjectType() == TorchRaceContext.eRaceID.e_Krogoth ||
                    cont.GetObjectType() == TorchRaceContext.eRaceID.e_Thanatus)
                {
                    BossRaidContext.Instance.BossObject = obj;
                }
            }
        }
    }

    /// <summary>
    /// Makes a mob chase a target. Both objects must exist locally. With _syncTest, the mob first
    /// snaps to the server position at the target's height. speed does not change the chase here.
    /// </summary>
    private void chaseTarget( uint objectId, uint targetObjectId, Vector3 objectPos, float rot_y, float speed = 0.0f )
    {
        Transform obj = ObjectManager.Instance.FindObject( objectId );
        if( obj == null )
        {
            return;
        }

        Transform target = ObjectManager.Instance.FindObject( targetObjectId );
        if( target == null )
        {
            return;
        }

        TorchMobAIController aiCont = obj.GetComponent<TorchMobAIController>();
        if ( aiCont )
        {
            if ( _syncTest == true )
            {
                objectPos.y = target.position.y;
                obj.position = objectPos;
                obj.rotation = Quaternion.Euler( 0, rot_y, 0 );
            }

            aiCont.EngageTarget( target, 0 );
        }
    }

    /// <summary>
    /// Chase notice. The special desert-hall mob gets its target and speed set on its strategy, and
    /// every other mob goes through chaseTarget.
    /// </summary>
    void OnMessage_ChaseTargetNoti(MemoryStream s)
    {
        ChaseTargetNoti noti = Deserialize<ChaseTargetNoti>( s );

        Transform attacker = ObjectManager.Instance.FindObject( noti.objectId );
        if ( attacker != null && attacker.GetComponentInCache<TorchMobAIController>(true) != null && attacker.GetComponentInCache<TorchMobAIController>(true).GetObjectType() == TorchRaceContext.eRaceID.e_Ruin_Hall_Thanatus_2 )
        {
            var aiController = attacker.GetComponentInCache<TorchAIStrategy_DesertHall>(true);
            if( aiController != null )
            {
                aiController.target = ObjectManager.Instance.FindObject(noti.targetObjectId);
                if ( noti.speed > 0.0f )
                {
                    aiController.move_speed = noti.speed;
                }
            }
        }
        else
        {
            chaseTarget( noti.objectId, noti.targetObjectId, ToVector( noti.pos ), noti.rot_y, noti.speed );
        }
    }

    /// <summary>
    /// Starts a mob attack ordered by the server. The mob is turned to the server facing or toward
    /// the target, then the attack is triggered with the server delay converted from milliseconds
    /// to seconds, for example 250 to 0.25.
    /// </summary>
    void OnMessage_AttackTargetNoti(MemoryStream s)
    {
        AttackTargetNoti noti = Deserialize<AttackTargetNoti>( s );
        Transform obj = ObjectManager.Instance.FindObject( noti.objectId );
        if( obj == null ) return;

        Transform target = ObjectManager.Instance.FindObject( noti.targetObjectId );
        // A target that no longer exists cancels the attack, except in boss raids other than the
        // double-dragon raid.
        if( target == null )
        {
            if( JDConfig.Instance.IsBossRaid() && !BossRaidContext.Instance.IsDoubleDragonRaid() )
            {
                // Krogoth인 경우는 레이드 중 타겟 사망시 무시하지않고 무조건 Local피씨를 target으로 지정.
                // 따라 바로 공격 시작
                target = ObjectManager.Instance.GetLocalPC();
            }
            else
            {
                return;
            }
        }

        TorchMobAIController aiCont = obj.GetComponent<TorchMobAIController>();
        if ( aiCont )
        {
            // A mob currently in its hit state ignores the order.
            if( aiCont.IsHitState() )
            {
                return;
            }

            Vector3 validPos = ToVector( noti.pos );

            // Teleport to the server position, keeping the local height, under _syncTest or when
            // the server forces it.
            if ( _syncTest == true || noti.syncForce == true )
            {
                validPos.y = obj.position.y;
                obj.position = validPos;
            }

            aiCont.SetTargetForcely( target );

            // Direct Casting
            if( aiCont.aiContext._doNotFaceMainTarget )
            {
                // Mobs that do not face their main target turn to the server angle. With an
                // interpolation time the turn is spread over that time by processRotate, restarted
                // by name so that only one turn runs. Otherwise it snaps.
                if( noti.rotInterpolTime > Mathf.Epsilon )
                {
                    RotateContext ctx = new RotateContext();
                    ctx._rotation = Quaternion.Euler( 0, noti.rot_y, 0 );
                    ctx._rotationTime = noti.rotInterpolTime;
                    ctx._target = obj;

                    StopCoroutine( "processRotate" );
                    StartCoroutine( "processRotate", ctx );
                }
                else
                {
                    obj.rotation = Quaternion.Euler( 0, noti.rot_y, 0 );
                }
            }
            // Face To 공격 시작
            else
            {
                Vector3 targetTowardDir = ( target.position - obj.position );
                // Flattening the direction keeps the mob upright when the target stands higher or
                // lower.
                targetTowardDir.y = 0;
                obj.rotation = Quaternion.LookRotation( targetTowardDir );
            }
        }

        TorchAIManager_Single.Instance.Net_AttackTarget(obj, noti.skillIndex, noti.critical, noti.delay / 1000f );
    }

    /// <summary>
    /// Turns the target toward a goal rotation over _rotationTime seconds. The speed in degrees per
    /// second is the yaw difference divided by the time: from 30° to 90° over 0.5 s gives 120°/s.
    /// </summary>
    private IEnumerator processRotate( RotateContext ctx )
    {
        float rotationTime = ctx._rotationTime;
        float deltaRot = ctx._rotation.eulerAngles.y - ctx._target.rotation.eulerAngles.y;
        float rotSpeed = Mathf.Abs( deltaRot / rotationTime );

        // A zero speed means the object already faces the goal, so there is nothing to do.
        if( rotSpeed <= Mathf.Epsilon )
        {
            yield break;
        }

        while( rotationTime > 0 )
        {
            // Stops if the object is destroyed mid-turn.
            if( null == ctx._target )
            {
                yield break;
            }

            rotationTime -= Time.deltaTime;

            ctx._target.transform.rotation = Quaternion.RotateTowards( ctx._target.transform.rotation, ctx._rotation, Time.deltaTime * rotSpeed );
            yield return null;
        }
    }
    /// <summary>
    /// Applies server HP changes. The server's resultHp is passed as the final value, and
    /// showEffect chooses the poison visual.
    /// </summary>
    void OnMessage_HpChangeNoti(MemoryStream s)
    {
        var noti = Deserialize<HpChangeNoti>( s );
        foreach ( var info in noti.targets )
        {
            Transform obj = ObjectManager.Instance.FindObject(info.objectId);
            if( obj == null ) return;

            TorchCharacterController cont = obj.GetComponent<TorchCharacterController>();
            if( cont != null )
            {
                cont.ChangeHp(
                                    null,
                                    info.hpDelta,
                                    info.critical,
                                    TorchCharacterController.DamageType.Damage_None,
                                    info.showEffect ? TorchCharacterController.DebuffType.Debuff_Poison : TorchCharacterController.DebuffType.Debuff_None,
                                    ( int )info.resultHp
                                    );
            }
        }
    }

    void OnMessage_MpChangeNoti(MemoryStream s)
    {
        MpChangeNoti noti = Deserialize<MpChangeNoti>( s );
        foreach ( var info in noti.targets )
        {
            Transform obj = ObjectManager.Instance.FindObject( info.objectId );
            if( obj == null ) return;

            TorchCharacterController cont = obj.GetComponent<TorchCharacterController>();
            if( cont != null )
            {
                // The new MP is computed here from the current mana: 40 with a delta of -15 gives
                // 25.
                cont.ChangeMp(info.mpDelta, (int)cont._currMana + info.mpDelta);
                cont.UpdateUI_HPMP();
            }
        }
    }

    /// <summary>
    /// Applies server regeneration only when it is positive. In solo PVP the HP and MP UI is
    /// refreshed too.
    /// </summary>
    void OnMessage_SyncCharStateNoti(MemoryStream s)
    {
        SyncCharStateNoti noti = Deserialize<SyncCharStateNoti>( s );

        Transform obj = ObjectManager.Instance.FindObject( noti.objectId );
        if( obj == null ) return;

        TorchCharacterController cont = obj.GetComponent<TorchCharacterController>();
        if( cont != null )
        {
            if ( noti.regenHp > 0 )
            {
                cont.RegenHp( noti.regenHp, noti.resultHp );
            }

            if ( JDConfig.Instance.IsPVP_Solo() == true )
            {
                cont.UpdateUI_HPMP();
            }
        }
    }

    /// <summary>
    /// Resurrection. It hides the spinner and ends the local resurrect UI in PVP, places a PC
    /// target at the server position in PVP and PVE, re-aims the camera for the local PC, restores
    /// HP and MP and sets skill cooldowns.
    /// </summary>
    void OnMessage_ResurrectNoti(MemoryStream s)
    {
        ResurrectNoti noti = Deserialize<ResurrectNoti>( s );

        TorchSpinner.Instance.ShowSpinner( false );

        bool isLocal = noti.objectId == ObjectManager.Instance.GetLocalPCObjectId();
        if ( isLocal && JDConfig.Instance.IsPVP() )
        {
            ObjectManager.Instance.GetLocalPCController().StopResurrectUI();
        }

        Transform target = ObjectManager.Instance.FindObject( noti.targetObjectId );
        if( target == null ) return;

        TorchCharacterController targetCont = target.GetComponent<TorchCharacterController>();
        if ( targetCont._isPC )
        {
            if( JDConfig.Instance.IsPVP() || JDConfig.Instance.IsPVE() )
            {
                targetCont.SetPositionForcely( ToVector( noti.pos ) );
                targetCont.transform.rotation = Quaternion.Euler( 0, noti.rot_y, 0 );

                if ( isLocal == true )
                {
                    var mainCam = ((Component)Camera.main).GetComponent<IsometricCameraController>();
                    if( null != mainCam )
                    {
                        mainCam.ModifyCameraFrontAngleRespectToTarget( ProtoLevelSceneHandler.Instance._levelConfig._sphericalFrontAngle );
                    }
                }

            }

            // A result HP of 0 means full restore to the controller's maximum HP and mana.
            if( noti.resultHp == 0 )
            {
                targetCont.Resurrect( (int)targetCont._MaxHP, (int)targetCont._MaxMana );
            }
            else
            {
                targetCont.Resurrect( (int)noti.resultHp, (int)noti.resultMp );
            }

            // In solo PVP the cooldown is set to the local ultimate cooldown instead of the
            // server's value.
            if ( JDConfig.Instance.IsPVP_Solo() == true )
            {
                targetCont.UpdateUI_HPMP();

                TorchPCLocalController localController = targetCont as TorchPCLocalController;
                if ( null != localController && null != noti.skillCoolTimeInfo )
                {
                    ObjectManager.Instance.GetLocalPCController()
                        .SetSkillCoolTime( noti.skillCoolTimeInfo.skillGroup,
                                          ObjectManager.Instance.GetLocalPCController()._ultimate_coolTime );
                }
            }
            else
            {
                TorchPCLocalController localController = targetCont as TorchPCLocalController;
                if ( null != localController && null != noti.skillCoolTimeInfo )
                {
                    ObjectManager.Instance.GetLocalPCController()
                        .SetSkillCoolTime( noti.skillCoolTimeInfo.skillGroup,
                                           noti.skillCoolTimeInfo.coolTime);
                }
            }
        }
    }

    /// <summary>
    /// Plays a background object's use animation for its user. Both objects must exist locally.
    /// </summary>
    void OnMessage_UseObjectAns(MemoryStream s)
    {
        UseObjectAns ans = Deserialize<UseObjectAns>( s );

        Transform obj = ObjectManager.Instance.FindObject( ans.objectId );
        if( obj == null ) return;

        Transform bgObj = ObjectManager.Instance.FindObject( ans.targetObjectId );
        if( bgObj == null ) return;

        BgObjBehaviour bgBhv = bgObj.GetComponent<BgObjBehaviour>();
        if ( null != bgBhv )
        {
            bgBhv.Use( obj );
        }
    }

    void OnMessage_RegenObjectNoti(MemoryStream s)
    {
        RegenObjectNoti noti = Deserialize<RegenObjectNoti>( s );

        Transform bgObj = ObjectManager.Instance.FindObject( noti.objectId );
        if( bgObj == null ) return;

        BgObjBehaviour cont = bgObj.GetComponent<BgObjBehaviour>();
        if( cont == null ) return;

        cont.Regen();
    }

    /// <summary>
    /// Updates the used item's remaining stack. For HP and MP potions the campaign's usage counter
    /// is raised and the campaign's current potion count is shown instead of the stack count.
    /// </summary>
    void OnMessage_UseItemAns(MemoryStream s)
    {
        UseItemAns ans = Deserialize<UseItemAns>( s );

        ItemInfo info = JDGameData.GetSelCharItem(ans.itemType);
        if( info != null)
        {
            info.stackCount = ans.restCount;

            int itemCount = (int)info.stackCount;

            if ( info.itemType == (uint)TorchItemDef.ItemID.Common_HP_Potion )
            {
                CampaignManager.Instance.UseHpPotion++;
                itemCount = CampaignManager.Instance.CurHpPotion;
            }
            else if ( info.itemType == (uint)TorchItemDef.ItemID.Common_MP_Potion )
            {
                CampaignManager.Instance.UseMpPotion++;
                itemCount = CampaignManager.Instance.CurMpPotion;
            }

            // To Me
            if( ans.targetObjectId == 0 || ans.targetObjectId == _roomContext.objectId_ )
            {
                TorchPCLocalController controller = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
                controller.Update_ItemUI( info.itemType, itemCount, true );
            }
            // To Other
            else
            {
                Transform targetObj = ObjectManager.Instance.FindObject( ans.targetObjectId );
            }
        }
    }

    /// <summary>
    /// Plays a server-resolved attack on every target that exists locally, using the server's
    /// attack position. In solo PVP it stores the rage gauge for a living local attacker not in
    /// rage mode. In boss raid and tower it updates points or the leaderboard.
    /// </summary>
    void OnMessage_DamageNoti(MemoryStream s)
    {
        DamageNoti noti = Deserialize<DamageNoti>( s );

        Transform attacker = ObjectManager.Instance.FindObject(noti.objectId);
        if( attacker == null ) return;

        TorchCharacterController attackerCont = attacker.GetComponent<TorchCharacterController>();
        if( null == attackerCont ) return;

        if ( JDConfig.Instance.IsPVP_Solo() == true )
        {
            TorchPCLocalController localController = attackerCont as TorchPCLocalController;
            if ( null != localController && 
                 localController.GetCharState() != TorchCharacterController.eCharState.e_Dead && 
                 localController.IsRageMode() == false )
            {// 기력 저장 PVP전용
                localController.SetRagegauge( noti.rageGauge );
            }
        }

        Vector3 validPos = ToVector( noti.attackPos );
        foreach ( var info in noti.targets )
        {
            Transform target = ObjectManager.Instance.FindObject( info.objectId );
            if( target == null )
            {
                continue;
            }

            TorchCharacterController targetCont = target.GetComponent<TorchCharacterController>();
            if( targetCont == null ) continue;
            
            targetCont.ProcessHit_Simulated(
                                            attacker,
                                            validPos,
                                            noti.skillIndex,
                                            noti.comboIndex,
                                            noti.hitDetectIndex,
                                            ( TorchCharacterController.DamageType )noti.damageType,
                                            info,
                                            noti.debuff );

            if ( JDConfig.Instance.IsPVP_Solo() == true )
            {
                targetCont.UpdateUI_HPMP();
            }
        }

        if( JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsTower() )
        {
            if( attackerCont._isPC )
            {
                // Tower keeps only positive points for PC attackers, while boss raid stores every
                // reported value. A non-PC attacker refreshes the leaderboard instead.
                if( JDConfig.Instance.IsTower() )
                {
                    if( noti.bossRaidPoint > 0 )
                    {
                        BossRaidContext.Instance.SetPoint( noti.objectId, noti.bossRaidPoint );
                    }
                }
                else
                {
                    BossRaidContext.Instance.SetPoint( noti.objectId, noti.bossRaidPoint );
                }
            }
            else
            {
                BossRaidContext.Instance.UpdateLeaderBoard();
            }
        }
    }

    /// <summary>
    /// Position correction. The checks run in order: forced idle, warp teleport, caching in the
    /// player context, then per controller type. The first case that applies returns.
    /// </summary>
    void OnMessage_SyncPosNoti(MemoryStream s)
    {
        SyncPosNoti noti = Deserialize<SyncPosNoti>( s );

        Transform objTr = ObjectManager.Instance.FindObject(noti.objectId);
        if ( objTr == null ) return;

        Vector3 position = ToVector(noti.pos);

        if ( noti.forceIdle == true )
        {
            TorchCharacterController controller = objTr.GetComponent<TorchCharacterController>();
            if ( null != controller )
            {
                controller.SetPositionForcely( position );
                objTr.rotation = Quaternion.Euler( 0, noti.rot_y, 0 );
                return;
            }
        }

        if ( noti.warpPos == true )
        {
            position.y = objTr.position.y;
            objTr.position = position;
            objTr.rotation = Quaternion.Euler( 0, noti.rot_y, 0 );
            return;
        }

        // 캐시
        PlayerContext ctx = Network.Instance._roomContext.GetPlayer(noti.objectId);
        if( ctx != null )
        {
            // Current and destination are both set to the synced point, so a player spawned from
            // this cache later stands still there.
            ctx.player.instanceInfo.move.curPos = noti.pos;
            ctx.player.instanceInfo.move.destPos = noti.pos;
            ctx.player.instanceInfo.move.rot_y = noti.rot_y;
        }

        TorchPCSimulatedController pcController = objTr.GetComponent<TorchPCSimulatedController>();
        if ( null != pcController )
        {
            pcController.SetMove( position );
            pcController.transform.rotation = Quaternion.Euler( new Vector3( 0f, noti.rot_y, 0f ) );
            return;
        }

        TorchMobAIController mobController = objTr.GetComponent<TorchMobAIController>();
        if ( null != mobController )
        {
            // Mobs take the position only when the server marks their action as ended. Otherwise
            // the notice is dropped for them.
            if( noti.actionEnded )
            {
                mobController.SetActionEndSyncPos( position );
            }

            return;
        }

        // Objects that are neither PCs nor mobs snap to the position at their current height.
        position.y = objTr.position.y;
        objTr.position = position;
        objTr.rotation = Quaternion.Euler( 0, noti.rot_y, 0 );
    }

    /// <summary>
    /// Sets a simulated PC's facing and turning speed, after caching the facing in its player
    /// context.
    /// </summary>
    void OnMessage_SyncRotSpeedNoti(MemoryStream s)
    {
        SyncRotSpeedNoti noti = Deserialize<SyncRotSpeedNoti>( s );

        Transform obj = ObjectManager.Instance.FindObject( noti.objectId );
        if( obj == null ) return;

        // 캐시
        PlayerContext ctx = Network.Instance._roomContext.GetPlayer( noti.objectId );
        if( ctx != null )
        {
            ctx.player.instanceInfo.move.rot_y = noti.rot_y;
        }

        TorchPCSimulatedController pcController = obj.GetComponent<TorchPCSimulatedController>();
        if( null != pcController )
        {
            pcController.transform.rotation = Quaternion.Euler( new Vector3( 0f, noti.rot_y, 0f ) );
            pcController.SetRotYSpeed( noti.rot_y_speed );
            return;
        }
    }

    /// <summary>
    /// Passes the answer to the last SendGetRoomList caller, if any.
    /// </summary>
    void OnMessage_RoomListAns(MemoryStream s)
    {
        RoomListAns ans = Deserialize<RoomListAns>( s );

        if( roomListCallback_ != null ) roomListCallback_( ans );
    }

    /// <summary>
    /// Drops items on the ground. Nothing happens until the local controller is initialized, and
    /// that check runs before the packet is read, so early notices are discarded.
    /// </summary>
    void OnMessage_DropItemNoti(MemoryStream s)
    {
        TorchPCLocalController pc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if( !pc.Inited ) return;

        DropItemNoti noti = Deserialize<DropItemNoti>( s );
        int index = 0;

        foreach( var _info in noti.items )
        {
            // 본인이거나 루팅템
            if( _info.objectId != 0 && _info.objectId != ObjectManager.Instance.GetLocalPCObjectId() ) continue;

            Vector3 pos = ToVector( _info.pos );
            TorchItemManager.Instance.DropItemToGroundByServer( (int)_info.itemId,
                                                                _info.info,
                                                                _info.publicItem,
                                                                index,
                                                                pos,
                                                                _info.publicItem == true ? 0 : 2.0f,
                                                                Quaternion.identity,
                                                                45 );
            ++index;
        }
    }

    /// <summary>
    /// Fires a level trigger by name from the server. An ActivateTrigger component takes precedence
    /// over a TorchTrigger on the same object.
    /// </summary>
    void OnMessage_TriggerNoti(MemoryStream s)
    {
        TriggerNoti noti = Deserialize<TriggerNoti>( s );

        if( ProtoLevelSceneHandler.Instance == null ) return;

        Transform trigger = ProtoLevelSceneHandler.Instance._levelConfig.FindTrigger( noti.triggerName );
        if( trigger == null ) return;

        ActivateTrigger namedTrigger = trigger.GetComponent<ActivateTrigger>();
        if ( namedTrigger != null )
        {
            namedTrigger.gameObject.SetActive( true );

            namedTrigger.ForcelySetTriggered();
            return;
        }

        TorchTrigger torchTrigger = trigger.GetComponent<TorchTrigger>();
        if( torchTrigger != null )
        {
            torchTrigger.gameObject.SetActive( true );
            torchTrigger.ForcelySetTriggered();
            return;
        }
    }

    /// <summary>
    /// Sends CheckUDPReq over UDP once per second for up to five tries. OnMessage_CheckUDPReq stops
    /// it by name on success. If all tries pass without that, the coroutine just ends and
    /// _udpConnected stays false.
    /// </summary>
    IEnumerator SendRegisterUDPReqUntilRecvAns()
    {
        // 5초 내로 오지 않으면 TCP로 전환
        for( int i = 0; i < 5; ++i )
        {
            SendCheckUDP();

            yield return new WaitForSeconds( 1f );
        }
    }

    /// <summary>
    /// The server echoes CheckUDPReq back once the UDP probe reaches it. The echo must carry this
    /// account's USN and key. Registration is then sent, and only a successful send stops the
    /// retries and enables UDP.
    /// </summary>
    void OnMessage_CheckUDPReq(MemoryStream s)
    {
        var req = Deserialize<CheckUDPReq>( s );

        if( req.usn != AccountManager.Instance.USN || req.key != AccountManager.Instance.AuthKey )
        {
            return;
        }

        // 이미 연결됨.
        if( _udpConnected ) return;

        if( SendRegisterUDP() )
        {
            StopCoroutine( "SendRegisterUDPReqUntilRecvAns" );
            _udpConnected = true;
        }
    }

    /// <summary>
    /// Toggles rage mode on another player's simulated PC.
    /// </summary>
    void OnMessage_RageReq(MemoryStream s)
    {
        var req = Deserialize<RageReq>( s );

        Transform obj = ObjectManager.Instance.FindObject(req.objectId);
        if( obj == null ) return;

        TorchPCSimulatedController pc = obj.GetComponent<TorchPCSimulatedController>();
        if ( null != pc )
        {
            pc.SetActivate_RageMode( req.apply );
        }
    }

    /// <summary>
    /// Spawns every player once the local scene has loaded. The first pass finds the local entry
    /// only to set its team. The second pass stores each player's instance info and spawns it.
    /// ans.teamIds is indexed in step with ans.infos, so it must have at least as many entries.
    /// </summary>
    void OnMessage_LoadSceneCompleteAns(MemoryStream s)
    {
        LoadSceneCompleteAns ans = Deserialize<LoadSceneCompleteAns>( s );

        // 우선 자신을 찾는다.
        int playerCount = 0;
        foreach ( CharacterInstanceInfo charInfo in ans.infos )
        {
            if ( charInfo.objectId == ObjectManager.Instance.GetLocalPCObjectId() )
            {
                var tpc = ObjectManager.Instance.GetLocalPCController();
                if ( null != tpc )
                {
                    tpc.SetTeamID( (TorchCharacterController.TeamID)ans.teamIds[playerCount] );
                }
                break;
            }

            ++playerCount;
        }

        playerCount = 0;

        // 캐릭터들 스폰
        foreach ( CharacterInstanceInfo charInfo in ans.infos )
        {
            var player = _roomContext.GetPlayer( charInfo.objectId );
            if ( null == player )
            {
                // An unknown object still advances the index, keeping teamIds aligned with infos.
                ++playerCount;
                continue;
            }

            player.player.instanceInfo = charInfo;

            // 자신
            if ( charInfo.objectId == ObjectManager.Instance.GetLocalPCObjectId() )
            {
                // village용
                bool setPosByNetwork = JDConfig.Instance.IsVillage() && ans.villagePos != null;
                TorchPCLocalController localController = spawnLocalPC( player, !setPosByNetwork );
                localController.SetTeamID( (TorchCharacterController.TeamID)ans.teamIds[playerCount] );

                if( JDConfig.Instance.IsServerControl() && JDConfig.Instance.IsPVE() )
                {
                    localController.SetSendDummyEnabled( true );
                }
            }
            else
            {
                // 상대방 스폰
                TorchPCSimulatedController simController = SpawnSimulatedPC( player, JDConfig.Instance.IsAvatarMode() );
                simController.SetTeamID( (TorchCharacterController.TeamID)ans.teamIds[playerCount] );
                simController.ShowPartyPCName();

                TorchPCAvatarSimulated avatar = simController.gameObject.GetComponent<TorchPCAvatarSimulated>();
                if( avatar != null && player.avatarGrade != -1 )
                {
                    avatar.SetAvatarGrade( player.avatarGrade );
                }
            }

            ++playerCount;
        }

        // 동기화
        _currRoomSyncTick = ans.serverTick + (uint)( 0.5f * ( ( _avgInGameRtt * 1000f ) + 0.5f ) + 0.5f );
        _syncRoomTime = true;


        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach ( var handler in handlers )
        {
            if ( null != handler )
            {
                // 룸에도
                handler.handleLoadSceneCompleteAns( ans );
            }
        }

        // Tells the loading screen, if one is shown, that the PCs have spawned.
        GameObject currLoadingPage = TorchLoadingManager.Instance.GetCurrLoadingPage();
        if ( null != currLoadingPage )
        {
            LoadingController loadingGUI = currLoadingPage.GetComponent<LoadingController>();
            loadingGUI.SetPCSpawnComplete();
        }
    }

    /// <summary>
    /// All players have loaded. It applies the local PC's skill cooldowns from the list, then has
    /// the local controller check its PVP invincibility setting.
    /// </summary>
    void OnMessage_LoadSceneCompleteAllNoti(MemoryStream s)
    {
        LoadSceneCompleteAllNoti noti = Deserialize<LoadSceneCompleteAllNoti>( s );

        foreach( SkillCoolTimeInfo skillInfo in noti.skillCoolTimeInfos )
        {
            if( skillInfo.objectId == ObjectManager.Instance.GetLocalPCObjectId() )
            {
                ObjectManager.Instance.GetLocalPCController().SetSkillCoolTime( skillInfo.skillGroup, skillInfo.coolTime );
            }
        }

        var localPC = ObjectManager.Instance.GetLocalPCController();
        if( localPC != null )
        {
            localPC.CheckPVPInvincibleSetting();
        }
    }

    /// <summary>
    /// Another player finished loading. Its info is stored, its object is spawned if missing or
    /// reused if present, and then its team and name plate are set. An existing object without a
    /// simulated PC controller ends the handler.
    /// </summary>
    void OnMessage_LoadSceneCompleteNoti(MemoryStream s)
    {
        LoadSceneCompleteNoti noti = Deserialize<LoadSceneCompleteNoti>( s );

        PlayerContext ctx = _roomContext.GetPlayer( noti.objectId );
        if( ctx == null )
        {
            return;
        }

        ctx.player.instanceInfo = noti.info;

        // simulated 캐릭터 스폰
        TorchPCSimulatedController simController = null;
        Transform simObject = ObjectManager.Instance.FindObject( noti.objectId );
        if( ( UnityEngine.Object )null == simObject )
        {
            simController = SpawnSimulatedPC( ctx, false );
        }
        else
        {
            simController = simObject.GetComponent<TorchPCSimulatedController>();
            if( ( UnityEngine.Object )null == simController )
            {
                return;
            }
        }

        simController.SetTeamID( ( TorchCharacterController.TeamID )( noti.teamId ) );
        simController.ShowPartyPCName();

        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach( var handler in handlers )
        {
            if( null != handler )
            {
                handler.handleLoadSceneCompleteNoti( noti );
            }
        }
    }

    /// <summary>
    /// Completes a pickup the server accepted. It requires item info and success, and removes the
    /// item from the tracked server items; a missing entry means it is already gone. In avatar mode
    /// any PC may pick up, otherwise only the local PC or object id 0. It then updates gold or
    /// inventory and applies immediate-use items.
    /// </summary>
    void OnMessage_PickUpItemAns(MemoryStream s)
    {
        PickUpItemAns ans = Deserialize<PickUpItemAns>( s );

        if( ans.itemInfo == null ) return;
        if( ans.success == false ) return;

        TorchItemBehaviour itemBehaviour = TorchItemManager.Instance.RemoveServerItem( ( int )ans.itemId );
        if ( null == itemBehaviour )
        {
            return;
        }

        Transform inGameObj = ObjectManager.Instance.FindObject( ( uint )ans.objectId );
        if( null == inGameObj )
        {
            return;
        }

        if( JDConfig.Instance.IsAvatarMode() )
        {
            var cont = inGameObj.GetComponent<TorchCharacterController>();
            if( null == cont || cont._isPC == false ) return;
        }
        else
        {
            if ( ans.objectId != 0 && ans.objectId != ObjectManager.Instance.GetLocalPCObjectId() )
            {
                return;
            }
        }

        itemBehaviour.PickedUp( inGameObj, ans.itemInfo );

        // GUI 업뎃
        TorchItemDef.ItemData item = TorchItemManager.Instance.GetItemData( ans.itemInfo.itemType );

        if ( item != null )
        {
            // add item list & update data
            if ( item.category == TorchItemDef.ItemCategory.Gold )
            {
                // noti와 상관없이 일단 데이터는 넘어온 골드를 저장한다
                JDGameData.Gold += ans.itemInfo.stackCount;

                TopMenuController.UpdateStat( false );
            }
            else
            {
                JDGameData.AddSelCharItem( ans.itemInfo, true );
            }

            if ( item.useImmediate )
            {
                TorchCharacterController cont = inGameObj.GetComponent<TorchCharacterController>();

                cont.UseItem( item, 0.0f );

                if( JDConfig.Instance.IsPVP() )
                {
                    DeathMatchHUD.Instance.AddItemNotice( cont, item );
                }
            }
        }
    }

    /// <summary>
    /// Another player's pickup. The item is removed from tracking even for the local PC, whose
    /// object was already removed locally. Otherwise the object is destroyed and an immediate-use
    /// effect is applied to the picker.
    /// </summary>
    void OnMessage_PickUpItemReq(MemoryStream s)
    {
        PickUpItemReq req = Deserialize<PickUpItemReq>( s );

        TorchItemBehaviour itemBehaviour = TorchItemManager.Instance.RemoveServerItem( ( int )req.itemId );
        if ( null == itemBehaviour )
        {
            return;
        }

        if ( req.objectId == ObjectManager.Instance.GetLocalPCObjectId() )
        {
            // local은 이미 IssuePickUpItemMessage()에서 삭제 됨.
            return;
        }

        // destroy
        itemBehaviour.DestroyItem();

        // 즉시 사용 아이템인 경우 무조건 적용해줌.

        TorchItemDef.ItemData item = TorchItemManager.Instance.GetItemData( req.itemType );
        if( null != item && item.useImmediate )
        {
            Transform inGameObj = ObjectManager.Instance.FindObject( req.objectId );
            if( null != inGameObj )
            {
                TorchCharacterController cont = inGameObj.GetComponent<TorchCharacterController>();
                cont.UseItem( item, 0.0f );

                if( JDConfig.Instance.IsPVP() )
                {
                    DeathMatchHUD.Instance.AddItemNotice( cont, item );
                }
            }
        }
    }

    /// <summary>
    /// Server tenths to world meters, with the height taken from the background. A ray starts 100 m
    /// above the point and runs 200 m down. Without a hit, y stays 0. For example, x 125 and z -40
    /// map to 12.5 and -4.0.
    /// </summary>
    public static Vector3 ToVector(Vector v) // unity meter unit
    {
        Vector3 groundPos = new Vector3( posTo( v.x ), 0f, posTo( v.z ) );

        RaycastHit groundHit;

        if (Physics.Raycast(groundPos + 100.0f * Vector3.up, Vector3.down, out groundHit, 200f, TorchCharacterController.bgLayerMask))
        {
            groundPos.y = groundHit.point.y;
        }

        return groundPos;
    }

    /// <summary>
    /// World meters to server tenths. y is dropped and x and z are truncated.
    /// </summary>
    public static Vector ToVector(Vector3 v)
    {
        Vector answer = new Vector();
        answer.x = posTo(v.x);
        answer.z = posTo(v.z);
        return answer;
    }

    /// <summary>
    /// Keep-alive answer. A non-zero client tick becomes an RTT sample and lowers the lost counter.
    /// The tcp flag then chooses which warning timer to cancel.
    /// </summary>
    void OnMessage_KeepAliveReq(MemoryStream s)
    {
        KeepAliveReq ans = Deserialize<KeepAliveReq>( s );

        if ( ans.clientTick != 0 )
        {
            handleRTTCheck( ans.clientTick, ans.serverTick );

            // testing code
            _keepAliveLostCount--;
        }

        // TCP인지 UDP인지?
        if ( ans.tcp )
        {
            _inKeepAliveRttCheck = false;
            StopCoroutine( "process_KeepAliveRTTCheck" );
        }
        else
        {
            _inKeepAliveRttCheckUDP = false;
            StopCoroutine( "process_KeepAliveRTTCheckUDP" );
        }
    }

    /// <summary>
    /// Deferred by a coroutine that waits until the deathmatch HUD exists before the match data is
    /// applied.
    /// </summary>
    void OnMessage_DeathMatchInfoNoti( MemoryStream s )
    {
        DeathMatchInfoNoti noti = Deserialize<DeathMatchInfoNoti>( s );
        StartCoroutine( "processWaitDeathMatchContext", noti );
    }

    IEnumerator processWaitDeathMatchContext( DeathMatchInfoNoti noti )
    {
        while( null == DeathMatchHUD.Instance ) yield return null;

        DeathMatchContext.Instance.StartGame( noti );

        DeathMatchHUD.Instance.UpdateUI();
    }

    /// <summary>
    /// Juggernaut update. When it changed, the old holder goes back to normal state on the blue
    /// team and the new holder gets the turn effect, the juggernaut stats and the red team.
    /// Otherwise only the current holder's stats change.
    /// </summary>
    void ChangeJuggernaut(JuggernautChangeNoti noti)
    {
        uint targetObjectId = noti.objectId;

        // 심판기가 변경되었다
        if( noti.changed == true )
        {
            // 이전 심판 오브젝트 찾기
            Transform currOldJuggernautObj = ObjectManager.Instance.FindObject( DeathMatchContext.Instance._deathMatchInfo.juggernautInfo.objectId );
            if( null != currOldJuggernautObj )
            {
                TorchCharacterController controller = currOldJuggernautObj.GetComponent<TorchCharacterController>();
                if( null != controller )
                {
                    controller.ToggleJuggernautState( false, 0, 0, 1.0f );
                    controller.SetTeamID( TorchCharacterController.TeamID.e_BlueTeam );

                    DeathMatchContext.Instance.ChangeTeam( controller.GetObjectId(), TorchCharacterController.TeamID.e_BlueTeam );
                }
            }

            // 갱신 될 심판 오브젝트 찾기
            Transform newJuggernautObj = ObjectManager.Instance.FindObject( targetObjectId );
            if( null != newJuggernautObj )
            {
                TorchCharacterController controller = newJuggernautObj.GetComponent<TorchCharacterController>();
                if( null != controller )
                {
                    if( null == _juggernautTurnEffectPrefab )
                    {
                        _juggernautTurnEffectPrefab = Resources.Load( "Juggernaut_TurnEffect" ) as GameObject;
                    }

                    if( null != _juggernautTurnEffectPrefab )
                    {
                        GameObject go = UnityEngine.Object.Instantiate( _juggernautTurnEffectPrefab, newJuggernautObj.position, newJuggernautObj.rotation ) as GameObject;
                        if( null != go )
                        {
                            // The effect is parented to the new holder at local origin so that it
                            // follows it.
                            go.transform.parent           = newJuggernautObj;
                            go.transform.localPosition    = Vector3.zero;
                            go.transform.localRotation    = Quaternion.identity;
                        }
                    }

                    controller.ToggleJuggernautState( true, noti.maxHp, noti.curHp, noti.speedFactor );
                    controller.SetTeamID( TorchCharacterController.TeamID.e_RedTeam );

                    DeathMatchContext.Instance.ChangeTeam( controller.GetObjectId(), TorchCharacterController.TeamID.e_RedTeam );
                }
            }

            // 여기서 갱신
            DeathMatchContext.Instance._deathMatchInfo.juggernautInfo.objectId = targetObjectId;
        }
        else
        {
            // 값만 변경
            Transform objectTransform = ObjectManager.Instance.FindObject( DeathMatchContext.Instance._deathMatchInfo.juggernautInfo.objectId );
            if( null != objectTransform )
            {
                TorchCharacterController controller = objectTransform.GetComponent<TorchCharacterController>();
                if( null != controller )
                {
                    controller.ChangeJuggernautState( true, noti.state, noti.maxHp, noti.curHp );
                }
            }
        }
    }

    /// <summary>
    /// Updates both team scores and shows the kill notice. Without the HUD the notice is ignored.
    /// </summary>
    void OnMessage_DeathMatchKillNoti( MemoryStream s )
    {
        DeathMatchKillNoti noti = Deserialize<DeathMatchKillNoti>( s );

        if( null == DeathMatchHUD.Instance ) return;

        DeathMatchContext context = DeathMatchContext.Instance;

        context.BlueScore = noti.blueTeamPoint;
        context.RedScore = noti.redTeamPoint;

        DeathMatchHUD.Instance.AddKillNotice( noti );
    }

    void OnMessage_JuggernautChangeNoti( MemoryStream s )
    {
        JuggernautChangeNoti noti = Deserialize<JuggernautChangeNoti>( s );
        // Juggernaut notices are ignored outside juggernaut mode.
        if( !JDConfig.Instance.IsPVP_JuggernautMode() ) return;

        // 심판기 변경 핸들러
        ChangeJuggernaut( noti );
    }

    /// <summary>
    /// The server removed the player. The connection is closed first, gracefully, so no disconnect
    /// dialog appears. A reason-specific dialog then sends the player to the village, the boss raid
    /// or a deathmatch tab.
    /// </summary>
    void OnMessage_BanPlayerNoti( MemoryStream s )
    {
        BanPlayerNoti noti = Deserialize<BanPlayerNoti>( s );

        GracefulClose();

        switch( noti.reason )
        {
            case BanPlayerReason.NO_MOVE:       // 준비안함
                DialogBackground.ShowOKDialogSimple( TorchStringTable.Instance.GetString( "notice" ),
                                        TorchStringTable.Instance.GetString( "common_ban_reason_no_move" ),
                                        SceneManager.Instance.moveToVillage,
                                        0,
                                        0 );
                break;

            case BanPlayerReason.NOT_START:     // 시작 할 수 없는 조건
                DialogBackground.ShowOKDialogSimple( TorchStringTable.Instance.GetString( "notice" ),
                                        TorchStringTable.Instance.GetString( "common_ban_reason_not_start" ),
                                        SceneManager.Instance.moveToVillage,
                                        0,
                                        0 );
                break;

            case BanPlayerReason.RESURRECT:     // 부활제한
                DialogBackground.ShowOKDialogSimple( TorchStringTable.Instance.GetString( "notice" ),
                                        TorchStringTable.Instance.GetString( "common_ban_reason_resurrect_timeout" ),
                                        SceneManager.Instance.moveToVillage,
                                        0,
                                        0 );
                break;
            case BanPlayerReason.ROOM_HOST_LEAVE_IN_GUILD_DEATHMATCH: // 예외
                DialogBackground.ShowOKDialogSimple(
                                        TorchStringTable.Instance.GetString( "notice" ),
                                        TorchStringTable.Instance.GetString( "common_ban_reason_guild_match_host_leave" ),
                                        ( db ) =>
                                        {
                                            // Before changing scene, ping checks stop and the
                                            // local PC is detached from its parent.
                                            DeathMatchContext.Instance.StopPingCheck();

                                            Transform pc = ObjectManager.Instance.GetLocalPC();
                                            pc.parent = null;

                                            StartCoroutine( SceneManager.Instance.GoToDeathMatch( "DEATHMATCH_TAB_ONEONONE" ) );
                                        },
                                        0,
                                        0 );
                break;
            case BanPlayerReason.ROOM_HOST_LEAVE_IN_ONE_ON_ONE_DEATHMATCH: // 예외
                DialogBackground.ShowOKDialogSimple(
                                        TorchStringTable.Instance.GetString( "notice" ),
                                        TorchStringTable.Instance.GetString( "common_ban_reason_guild_match_host_leave" ),
                                        ( db ) =>
                                        {
                                            DeathMatchContext.Instance.StopPingCheck();

                                            Transform pc = ObjectManager.Instance.GetLocalPC();
                                            pc.parent = null;

                                            StartCoroutine( SceneManager.Instance.GoToDeathMatch( "DEATHMATCH_TAB_GUILD" ) );
                                        },
                                        0,
                                        0 );
                break;
            case BanPlayerReason.ROOM_HOST_LEAVE:       // 방장퇴장
                if( JDConfig.Instance.IsBossRaid() )
                {
                    // 이 경우 드로퍼 초기화가 제대로 되지 않았기 때문에 로컬PC를 직접 넘겨야 함.
                    SceneManager.PlaceLocalPCForUI( null, false );
                    DialogBackground.ShowOKDialogSimple( TorchStringTable.Instance.GetString( "notice" ),
                                            TorchStringTable.Instance.GetString( "common_ban_reason_host_leave" ),
                                            SceneManager.Instance.moveToBossraid,
                                            0,
                                            0 );
                }
                else
                {
                    DialogBackground.ShowOKDialogSimple( TorchStringTable.Instance.GetString( "notice" ),
                                            TorchStringTable.Instance.GetString( "common_ban_reason_host_leave" ),
                                            SceneManager.Instance.moveToVillage,
                                            0,
                                            0 );
                }
                break;

            default:
                // Unknown reasons log the reason and show the network-closed dialog with no
                // callback.
                Debug.LogError("#### RECV BAN PLAYER NOTI - reason " + noti.reason);
                sock.Close();
                ErrorDialog.ShowNetworkClosed(null);
                break;
        }
    }

    /// <summary>
    /// Match end. The room moves to results even without a HUD, and with one the server's kill and
    /// death counts are copied into the room's records by object id.
    /// </summary>
    void OnMessage_DeathMatchEndNoti( MemoryStream s )
    {
        var noti = Deserialize<DeathMatchEndNoti>( s );

        _roomContext.state_ = obritia.Game.RoomState.PLAYING_RESULT;

        if( null == DeathMatchHUD.Instance ) return;

        foreach( var _serverRec in noti.deathMatchRecs )
        {
            foreach( var _serveRootRec in _roomContext.deathMatchRecs_ )
            {
                if( _serverRec.objectId == _serveRootRec.objectId )
                {
                    _serveRootRec.kill = _serverRec.kill;
                    _serveRootRec.death = _serverRec.death;
                    break;
                }
            }
        }

        DeathMatchContext.Instance.EndGame(noti);
    }

    /// <summary>
    /// Returns the room to WAITING, clears every ready flag and removes the tracked items.
    /// </summary>
    void OnMessage_ResetRoomNoti(MemoryStream s)
    {
        var noti = Deserialize<ResetRoomNoti>( s );

        _roomContext.ResetRoom();

        TorchItemManager.Instance.Clear();
    }

    /// <summary>
    /// Remaining-time sync. PVP with a HUD goes to the deathmatch, boss raid starts or syncs the
    /// time attack, and any other mode syncs the time attack if one exists.
    /// </summary>
    void OnMessage_TimeSyncNoti(MemoryStream s)
    {
        var noti = Deserialize<TimeSyncNoti>( s );

        if( JDConfig.Instance.IsPVP() && null != DeathMatchHUD.Instance )
        {
            if( null == DeathMatchHUD.Instance ) return;
            DeathMatchContext.Instance.SyncTime( noti.restTime, noti.juggernautBountyUp );
        }
        else if( JDConfig.Instance.IsBossRaid() )
        {
            if( null == TimeAttackContext.Instance ) return;

            if( TimeAttackContext.Instance.IsStarted() )
            {
                TimeAttackContext.Instance.SyncTime( noti.restTime );
            }
            else
            {
                TimeAttackContext.Instance.StartTimeAttack( noti.restTime, noti.restTime );
            }
        }
        else
        {
            if( null == TimeAttackContext.Instance ) return;

            // 서버에서 받아온 시간을 계속 보정한다.
            TimeAttackContext.Instance.SyncTime( noti.restTime );
        }
    }

    /// <summary>
    /// Restarts the phase coroutine by name so that only the latest phase notice stays pending.
    /// </summary>
    void OnMessage_BossRaidPhaseNoti( MemoryStream s )
    {
        BossRaidPhaseNoti noti = Deserialize<BossRaidPhaseNoti>( s );

        if( !JDConfig.Instance.IsBossRaid() ) return;

        StopCoroutine( "processChangeBossRaidPhase" );
        StartCoroutine( "processChangeBossRaidPhase", noti );
    }

    /// <summary>
    /// Polls every frame until the boss exists and its strategy has started, then applies the
    /// phase. It ends at once if the strategy component is missing or the boss type is not one of
    /// the three handled.
    /// </summary>
    IEnumerator processChangeBossRaidPhase( BossRaidPhaseNoti noti )
    {
        while( true )
        {
            Transform boss = ObjectManager.Instance.FindObject(noti.objectId );
            if( null != boss )
            {
                if( BossRaidContext.Instance.BossInfo.mobType == (uint)TorchRaceContext.eRaceID.e_Ruin_Double_Dragon )
                {
                    TorchAIStrategy_DoubleDragon bossStrategy = boss.GetComponent<TorchAIStrategy_DoubleDragon>();
                    if( null == bossStrategy ) yield break;
                    if( bossStrategy.IsStarted() )
                    {
                        bossStrategy.Process_BossRaidPhaseChange( noti );
                        yield break;
                    }
                }
                else if( BossRaidContext.Instance.BossInfo.mobType == (uint)TorchRaceContext.eRaceID.e_Ruin_Krogoth )
                {
                    TorchAIStrategy_Krogoth bossStrategy = boss.GetComponent<TorchAIStrategy_Krogoth>();
                    if( null == bossStrategy ) yield break;
                    if( bossStrategy.IsStarted() )
                    {
                        bossStrategy.Process_BossRaidPhaseChange( noti );
                        yield break;
                    }
                }
                else if( BossRaidContext.Instance.BossInfo.mobType == (uint)TorchRaceContext.eRaceID.e_Ruin_Thanatus )
                {
                    TorchAIStrategy_Thanatus bossStrategy = boss.GetComponent<TorchAIStrategy_Thanatus>();
                    if( null == bossStrategy ) yield break;
                    if( bossStrategy.IsStarted() )
                    {
                        bossStrategy.Process_BossRaidPhaseChange( noti );
                        yield break;
                    }
                }
                else
                {
                    yield break;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Guild tower end, handled only in tower mode. It stops dummy sends in server-controlled PVE,
    /// moves to results, passes the notice only to CampaignManager views, and ends the match
    /// through the deathmatch context.
    /// </summary>
    void OnMessage_GuildTowerEndNoti( MemoryStream s )
    {
        GuildTowerEndNoti noti = Deserialize<GuildTowerEndNoti>( s );

        if( !JDConfig.Instance.IsTower() ) return;

        if( JDConfig.Instance.IsServerControl() && JDConfig.Instance.IsPVE() )
        {
            TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();
            if( pc != null )
            {
                pc.SetSendDummyEnabled( false );
            }
        }

        _roomContext.state_ = RoomState.PLAYING_RESULT;

        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach( var handler in handlers )
        {
            if( null != handler && handler is CampaignManager )
            {
                ( handler as CampaignManager ).EndGuildTowerEnd( noti );
            }
        }

        DeathMatchContext.Instance.EndGame( noti );
    }

    /// <summary>
    /// Boss raid end, handled only in boss raid mode: results state, then the raid context closes.
    /// </summary>
    void OnMessage_BossRaidEndNoti( MemoryStream s )
    {
        BossRaidEndNoti noti = Deserialize<BossRaidEndNoti>( s );

        if( !JDConfig.Instance.IsBossRaid() ) return;

        _roomContext.state_ = RoomState.PLAYING_RESULT;

        BossRaidContext.Instance.End( noti );
    }

    void OnMessage_ObjectStateChangeNoti( MemoryStream s )
    {
        ObjectStateChangeNoti noti = Deserialize<ObjectStateChangeNoti>( s );

        Transform gos = ObjectManager.Instance.FindObject( noti.objectId );
        if( gos == null ) return;
    }

    void OnMessage_RecvRankRewardAns(MemoryStream s)
    {
        RecvRankRewardAns ans = Deserialize<RecvRankRewardAns>( s );

        // Passes the answer to the last SendRankRewardReq caller, if any.
        if( _onRankRewardAns != null ) _onRankRewardAns( ans );
    }

    void OnMessage_RankListAns(MemoryStream s)
    {
        RankListAns ans = Deserialize<RankListAns>( s );

        // Passes the answer to the last SendRankListReq caller, if any.
        if( rankListCallback_ != null ) rankListCallback_( ans );
    }


    void OnMessage_ChatNoti( MemoryStream s )
    {
        obritia.Comm.ChatNoti noti = Deserialize<obritia.Comm.ChatNoti>( s );

        // 방에 진입하지 않은 상태에서는 채팅 내용이 Comm Server를 통해 여기로 전달되기 때문에 무시해야 한다.
        if( Instance._roomContext.roomNo_ == 0 ) return;

        // The duration arrives in milliseconds and is passed in seconds, so 3000 becomes 3.
        CommClient.Instance.AddMessage(
            noti.category,
            noti.csn,
            noti.charName,
            noti.message,
            noti.langId,
            noti.durationMs / 1000f,
            false,
            true );
    }

    void OnMessage_ChatAns( MemoryStream s )
    {
        obritia.Comm.ChatAns ans = Deserialize<obritia.Comm.ChatAns>( s );

        // An OK answer needs nothing. Any other code is shown as a chat error.
        if( ans.errorCode == ErrorCode.OK ) return;
        CommClient.Instance.AddErrorMessage( ans.errorCode );
    }

    void OnMessage_BlockNoti( MemoryStream s )
    {
        BlockNoti ans = Deserialize<BlockNoti>( s );
        // The dialog is shown first, then the connection is closed gracefully.
        ErrorDialog.ShowBlockNoti();
        Instance.GracefulClose();
    }

    void OnMessage_BanNoti( MemoryStream s )
    {
        obritia.Login.BanNoti ans = Deserialize<obritia.Login.BanNoti>( s );
        ErrorDialog.ShowBanNoti();
        Instance.GracefulClose();
    }

    /// <summary>
    /// Appearance changes of other players are applied only in the village. Equip and wear both go
    /// through ChangeParts.
    /// </summary>
    void OnMessage_EquipItemNoti( MemoryStream s )
    {
        obritia.Game.EquipItemNoti noti = Deserialize<obritia.Game.EquipItemNoti>( s );

        if( JDConfig.Instance._roomType != RoomType.VILLAGE ) return;

        Transform pcObj = ObjectManager.Instance.FindObject( noti.objectId );
        if( null == pcObj ) return;

        TorchPCSimulatedController controller = pcObj.GetComponent<TorchPCSimulatedController>();
        if( null == controller ) return;

        controller.ChangeParts( noti.itemInfo );
    }

    /// <summary>
    /// Village-only counterpart that removes the parts again.
    /// </summary>
    void OnMessage_UnequipItemNoti( MemoryStream s )
    {
        obritia.Game.UnequipItemNoti noti = Deserialize<obritia.Game.UnequipItemNoti>( s );

        if( JDConfig.Instance._roomType != RoomType.VILLAGE ) return;

        Transform pcObj = ObjectManager.Instance.FindObject( noti.objectId );
        if( null == pcObj ) return;

        TorchPCSimulatedController controller = pcObj.GetComponent<TorchPCSimulatedController>();
        if( null == controller ) return;

        controller.UnequipParts( noti.itemInfo );
    }

    void OnMessage_WearItemNoti( MemoryStream s )
    {
        obritia.Game.WearItemNoti noti = Deserialize<obritia.Game.WearItemNoti>( s );

        if( JDConfig.Instance._roomType != RoomType.VILLAGE ) return;

        Transform pcObj = ObjectManager.Instance.FindObject( noti.objectId );
        if( null == pcObj ) return;

        TorchPCSimulatedController controller = pcObj.GetComponent<TorchPCSimulatedController>();
        if( null == controller ) return;

        controller.ChangeParts( noti.itemInfo );
    }

    void OnMessage_UnwearItemNoti( MemoryStream s )
    {
        obritia.Game.UnwearItemNoti noti = Deserialize<obritia.Game.UnwearItemNoti>( s );

        if( JDConfig.Instance._roomType != RoomType.VILLAGE ) return;

        Transform pcObj = ObjectManager.Instance.FindObject( noti.objectId );
        if( null == pcObj ) return;

        TorchPCSimulatedController controller = pcObj.GetComponent<TorchPCSimulatedController>();
        if( null == controller ) return;

        controller.UnequipParts( noti.itemInfo );
    }

    void OnMessage_AchivNoti( MemoryStream s )
    {
        obritia.Game.AchivNoti noti = Deserialize<obritia.Game.AchivNoti>( s );

        // Stores the reward counts, then refreshes the top menu and the notifications.
        JDGameData.AchivRewardCount = noti.achivRewardCount;
        JDGameData.MissionRewardCount = noti.missionRewardCount;

        TopMenuController.UpdateStat( false );
        RalraTialageController.UpdateNotify();
    }

    /// <summary>
    /// Energy and ticket recharges update the count and the time to the next recharge. Other item
    /// types are ignored.
    /// </summary>
    void OnMessage_RechargeItemNoti( MemoryStream s )
    {
        obritia.Game.RechargeItemNoti noti = Deserialize<obritia.Game.RechargeItemNoti>( s );

        if( noti.itemType == (uint)TorchItemDef.ItemID.Common_PCEnergy )
        {
            JDGameData.SetItemCount( (uint)TorchItemDef.ItemID.Common_PCEnergy, noti.stackCount );
            JDGameData.EnergyRestTime = noti.restTime;
            TopMenuController.UpdateStat( false );
        }
        else if( noti.itemType == (uint)TorchItemDef.ItemID.Common_PCTicket )
        {
            JDGameData.SetItemCount( (uint)TorchItemDef.ItemID.Common_PCTicket, noti.stackCount );
            JDGameData.TicketRestTime = noti.restTime;
            TopMenuController.UpdateStat( false );
        }
    }

    //----------------------------------------------------------------------------
    // 몹 순간이동
    void OnMessage_MobWarpNoti( MemoryStream s )
    {
        // Teleports a mob. Candidates are tried in the order received, and the first direction and
        // distance that gives a valid position is used. That position is reported back with the
        // server's warp sequence.
        MobWarpNoti noti = Deserialize<MobWarpNoti>( s );

        Transform obj = ObjectManager.Instance.FindObject( noti.objectId );
        if( null == obj ) return;

        TorchMobAIController controller = obj.GetComponent<TorchMobAIController>();
        if( null == controller )
        {
            return;
        }

        foreach( var candidate in noti.candidates )
        {
            Quaternion rotY = Quaternion.Euler( 0f, candidate.rot_y, 0f );
            Vector3 validpos = new Vector3();

            Vector3 currPos = ToVector( noti.startPos );
            if( controller.FindWarpTargetPos( currPos, rotY * Vector3.forward, candidate.dist, ref validpos ) )
            {
                controller.ForceDoWarp( validpos );

                obritia.Game.MobWarpSyncReq syncReq = new obritia.Game.MobWarpSyncReq();
                syncReq.objectId = noti.objectId;
                syncReq.warpSeq = noti.warpSeq;
                syncReq.pos = ToVector( validpos );

                Serialize( syncReq );
                sock.SendPacket( (ushort)MessageId.MessageId.MOB_WARP_SYNC_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );

                return;
            }
        }
    }

    public void OnMessage_SyncServerTimeNoti( MemoryStream s )
    {
        obritia.Game.SyncServerTimeNoti noti = Deserialize<obritia.Game.SyncServerTimeNoti>( s );

        // Difference between server UTC and device UTC in whole seconds, truncated. For example,
        // server 12:00:05.8 against device 12:00:00 gives 5.
        TimeUtil.serverTimeDiff = ( int )TimeUtil.ToDateTimeUtc( noti.time ).Subtract( System.DateTime.UtcNow ).TotalSeconds;
    }

    /// <summary>
    /// Stores stage info. For stage indices 1000 to 1999 a banner is queued when the stage is open
    /// now and the stored info was missing or already expired, so a resend for an open stage does
    /// not repeat it.
    /// </summary>
    public void OnMessage_StageInfoNoti( MemoryStream s )
    {
        obritia.Common.StageInfo noti = Deserialize<obritia.Common.StageInfo>( s );

        // 기존 데이터
        obritia.Common.StageInfo curStageInfo = JDGameData.GetSelCharStage( noti.stageIndex );

        // 히든던전의 경우 출현 알림
        if( noti.stageIndex >= 1000 && noti.stageIndex < 2000 )
        {
            if( noti.endTime > TimeUtil.serverTime )
            {
                // 이전 우선순위가 열린 종료시간 보다 높거나, 현재 종료시간이 넘어감.
                if( ( curStageInfo == null ) || ( curStageInfo.endTime <= TimeUtil.serverTime ) )
                {
                    SceneManager.Instance.AddPendingBanner( SceneManager.PendingBannerType.PB_OPEN_CRACK, (int)noti.stageIndex, (int)noti.grade );
                }
            }
        }

        JDGameData.SetSelCharStage( noti );
    }

    public void OnMessage_SoloMatchNoti( MemoryStream s )
    {
        obritia.Game.SoloMatchNoti noti = Deserialize<obritia.Game.SoloMatchNoti>( s );

        // Match notices are handled only in PVP.
        if( JDConfig.Instance.IsPVP() )
        {
            DeathMatchContext.Instance.handleSoloMatchNoti( noti );
        }
    }

    public void OnMessage_GuildMatchNoti( MemoryStream s )
    {
        obritia.Game.GuildMatchNoti noti = Deserialize<obritia.Game.GuildMatchNoti>( s );

        if( JDConfig.Instance.IsPVP() )
        {
            DeathMatchContext.Instance.handleGuildMatchNoti( noti );
        }
    }

    public void OnMessage_CountDownNoti( MemoryStream s )
    {
        obritia.Game.CountDownNoti noti = Deserialize<obritia.Game.CountDownNoti>( s );

        // Countdowns go to the deathmatch in PVP and to the boss raid in boss raid mode. Other
        // modes ignore them.
        if( JDConfig.Instance.IsPVP() ) DeathMatchContext.Instance.handleCountDownNoti( noti );
        else if( JDConfig.Instance.IsBossRaid() ) BossRaidContext.Instance.handleCountDownNoti( noti );
    }

    public void OnMessage_RouletteNoti( MemoryStream s )
    {
        obritia.Game.RouletteNoti noti = Deserialize<obritia.Game.RouletteNoti>( s );

        // The local player's own spin is already shown, so only other players' spins are replayed.
        if( noti.objectId == ObjectManager.Instance.GetLocalPCObjectId() )
        {
            return;
        }

        TownRouletteHandler.SimulatedSpinRoulette( noti );
    }

    public void OnMessage_MailCountNoti( MemoryStream s )
    {
        obritia.Game.MailCountNoti noti = Deserialize<obritia.Game.MailCountNoti>( s );

        JDGameData.MailCount = noti.mailCount;

        RalraTialageController.UpdateNotify();
    }

    void OnMessage_InGameSalesNoti( MemoryStream s )
    {
        obritia.Shop.InGameSalesNoti noti = Deserialize<obritia.Shop.InGameSalesNoti>( s );

        // Run as a coroutine because the default case may wait for the top menu.
        StartCoroutine( processShowInGameSalesNoti( noti ) );
    }

    /// <summary>
    /// The server cancelled a local skill. The local PC is forced back to the server position and
    /// facing, and a notice is shown for 1.5 s.
    /// </summary>
    void OnMessage_CancelSkillNoti( MemoryStream s )
    {
        CancelSkillNoti noti = Deserialize<CancelSkillNoti>( s );

        TorchPCLocalController controller = ObjectManager.Instance.GetLocalPCController();
        if( null == controller )
        {
            return;
        }

        // Move packets are suppressed when the PC was attacking or moving at the time of the
        // correction.
        bool stopMovePacket = controller.IsAttackState() || controller.IsMovingState();
        controller.SetPositionForcely( ToVector( noti.pos ), stopMovePacket );
        controller.transform.rotation = Quaternion.Euler( 0, noti.rot_y, 0 );

        if( null != UIRootController.Instance )
        {
            UIRootController.Instance.ShowNotice( TorchStringTable.Instance.GetString( "skill_canceled_netdelay" ), 1.5f, true );
        }
    }

    void OnMessage_MobPhaseChangeNoti( MemoryStream s )
    {
        MobPhaseChangeNoti noti = Deserialize<MobPhaseChangeNoti>( s );

        Transform obj = ObjectManager.Instance.FindObject( noti.objectId );
        if( obj == null )
            return;

        TorchMobAIController mobController = obj.GetComponent<TorchMobAIController>();
        if( mobController == null )
            return;

        // Starts the mob's transition to the server phase.
        mobController.StartPhaseTransit( ( int )( noti.phaseIndex ), -1.0f );
    }

    /// <summary>
    /// Life drain. Missing targets are added as null so that the target list stays index-aligned
    /// with the drained amounts.
    /// </summary>
    void OnMessage_BloodSuckNoti( MemoryStream s )
    {
        BloodSuckNoti noti = Deserialize<BloodSuckNoti>( s );
        Transform obj = ObjectManager.Instance.FindObject( noti.objectId );
        if( obj == null )
            return;

        TorchCharacterController ctrl = obj.GetComponent<TorchCharacterController>();

        List<Transform> targetTransformList = new List<Transform>();
        List<int> suckedAmountList = new List<int>();
        foreach( BloodSuckNoti.TargetInfo info in noti.targets )
        {
            targetTransformList.Add( ObjectManager.Instance.FindObject( info.objectId ) );
            suckedAmountList.Add( ( int )info.suckedAmount );
        }

        ctrl.BloodSuck( noti.skillIndex, noti.comboIndex, targetTransformList, suckedAmountList );
    }

    /// <summary>
    /// Passes ping results to the views.
    /// </summary>
    void OnMessage_PingNoti( MemoryStream s )
    {
        PingNoti noti = Deserialize<PingNoti>( s );

        // View들에게 전달
        IRoomHandler[] handlers = _roomHandlers.ToArray();
        foreach( var handler in handlers )
        {
            if( null != handler )
                handler.handlePingNoti( noti );
        }
    }

    /// <summary>
    /// Updates each player's loading progress on the current loading page. Without one the notice
    /// is ignored.
    /// </summary>
    public void OnMessage_LoadingProgressNoti( MemoryStream s )
    {
        LoadingProgressNoti noti = Deserialize<LoadingProgressNoti>( s );

        GameObject currLoadingPage = TorchLoadingManager.Instance.GetCurrLoadingPage();
        if( null == currLoadingPage )
        {
            return;
        }

        LoadingController controller = currLoadingPage.GetComponent<LoadingController>();
        foreach( var info in noti.infos )
        {
            controller.UpdateLoadingProgress( info.objectId, info.progress );
        }
    }

    /// <summary>
    /// Restarted by name so that only the newest phase-end notice is pending.
    /// </summary>
    public void OnMessage_BossRaidPhaseChangeEndNoti( MemoryStream s )
    {
        BossRaidPhaseChangeEndNoti noti = Deserialize<BossRaidPhaseChangeEndNoti>( s );
        StopCoroutine( "processBossRaidPhaseChangeEndNoti" );
        StartCoroutine( "processBossRaidPhaseChangeEndNoti", noti );
    }

    /// <summary>
    /// Waits until the mob exists, then records the phase its transition ends in.
    /// </summary>
    IEnumerator processBossRaidPhaseChangeEndNoti( BossRaidPhaseChangeEndNoti noti )
    {
        while( true )
        {
            Transform obj = ObjectManager.Instance.FindObject( noti.objectId );
            if( null != obj )
            {
                TorchMobAIController ctrl = obj.GetComponent<TorchMobAIController>();
                ctrl.aiContext._transEndPhaseIndex = ( int )noti.phaseIndex;
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Sales notice by appear type. TYPE_7 is stored as hidden. TYPE_8 and TYPE_9 become pending.
    /// TYPE_10 events reset the list on start and are added unless the first product carries flag
    /// "P" with a limit of 0. TYPE_11 is the level-up blessing. Every other type is shown as a
    /// popup.
    /// </summary>
    IEnumerator processShowInGameSalesNoti( obritia.Shop.InGameSalesNoti noti )
    {
        switch( noti.appearType )
        {
            case (int)obritia.Shop.InGameSalesNoti.AppearType.TYPE_7: // 숨김
                {
                    InGameSalesManager.Instance.AddHiddenNoti( noti );
                    RalraTialageController.UpdateNotify();
                }
                break;
            case (int)obritia.Shop.InGameSalesNoti.AppearType.TYPE_8: // 리필대기
            case (int)obritia.Shop.InGameSalesNoti.AppearType.TYPE_9: // 리필
                {
                    InGameSalesManager.Instance.SetPendingNoti( noti );
                }
                break;
            case (int)obritia.Shop.InGameSalesNoti.AppearType.TYPE_10: // 이벤트(적용시간/재화교환)
                {
                    InGameSalesManager.Instance.SetEventNoti( noti );
                    if( noti.start )
                    {
                        InGameSalesManager.Instance.ClearEventInGameSales();
                    }

                    // flags = AP 재화교환
                    if( noti.products[0].flags.Contains( "P" ) && noti.products[0].limitCount == 0 )
                    {
                        // 아무 동작 않함.
                    }
                    else
                    {
                        InGameSalesManager.Instance.AddEventInGameSales( noti );
                    }

                    RalraTialageController.UpdateNotify();
                }
                break;
            case (int)obritia.Shop.InGameSalesNoti.AppearType.TYPE_11: // 레벨업 축복
                {
                    InGameSalesManager.Instance.SetLevelUpBlessNoti( noti );
                    RalraTialageController.UpdateLevelupBless();
                    RalraTialageController.UpdateNotify();
                }
                break;
            default : 
                {
                    // 튜토리얼 진행중이 아닐때만 표시.
                    if( TutorialManager.Instance.IsRunning() )
                    {
                        // No sales popups while the tutorial runs.
                        yield break;
                    }

                    bool waited = false;
                    while( !TopMenuController.TopMenuEnabled() )
                    {
                        waited = true;
                        yield return null;
                    }

                    // After waiting for the top menu, one more second passes before showing, and
                    // no delay is added when it was already up.
                    if( waited )
                    {
                        yield return new WaitForSeconds( 1 );
                    }
                    InGameSalesManager.Instance.ShowSales( noti );
                }
                break;
        }
    }
    #endregion IN GAME

    #region IN CAMPAIGN
    /// <summary>
    /// Spawns the local PC from its room context. It does nothing if the local object is not in the
    /// room.
    /// </summary>
    public void SpawnLocalPC()
    {
        PlayerContext ctx = _roomContext.GetPlayer( ObjectManager.Instance.GetLocalPCObjectId() );
        if( ctx == null ) return;

        spawnLocalPC( ctx );
    }

    /// <summary>
    /// Prepares the local PC from its player context, optionally placing it at the stored position
    /// and facing. An already enabled controller is reinitialized with Init so that it takes the
    /// new info.
    /// </summary>
    private TorchPCLocalController spawnLocalPC( PlayerContext info, bool setPos = true )
    {
        Transform localPC = ObjectManager.Instance.GetLocalPC();

        if( setPos )
        {
            localPC.rotation = Quaternion.Euler( 0, info.player.instanceInfo.move.rot_y, 0 );
            localPC.position = ToVector( info.player.instanceInfo.move.curPos );
        }
        
        TorchPCLocalController localController = localPC.GetComponent<TorchPCLocalController>();
        localController.SetTeamID( ( TorchCharacterController.TeamID )info.teamId );
        localController._info = info.player;
        localController.InitHp();

        if( !localController.enabled )
        {
            localController.enabled = true;
        }
        else
        {
            localController.Init();
        }

        if( setPos )
        {
            localController.SetOnFloor();
        }

        return localController;
    }

    /// <summary>
    /// Milliseconds since startup, rounded and independent of timeScale. Being a uint, it wraps
    /// after about 49.7 days, and the RTT subtraction tolerates that.
    /// </summary>
    public uint GetTick()
    {
        return ( uint )( Time.realtimeSinceStartup * 1000 + 0.5f );
    }

    public bool IsConnected()
    {
        return sock.IsConnected();
    }

    /// <summary>
    /// Stamps the current tick, and the answer echoes it back to handleRTTCheck.
    /// </summary>
    public void SendRttCheckReq()
    {
        RTTCheckReq rtt = new RTTCheckReq();
        rtt.sendTick    = GetTick();
        Serialize( rtt );
        sock.SendPacket( (ushort)MessageId.MessageId.RTT_CHECK_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
    }

    /// <summary>
    /// Sends a move while in a room. Positions travel as server tenths, and false means nothing was
    /// sent.
    /// </summary>
    public bool SendMoveReq(Vector3 curPos, Vector3 destPos, float moveSpeed, uint objectId)
    {
        if ( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            MoveReq move = _moveReq;
            move.objectId = objectId;

            if( move.curPos == null )
            {
                move.curPos = new Vector();
            }
            move.curPos.x = posTo(curPos.x);
            move.curPos.z = posTo(curPos.z);

            if( move.destPos == null )
            {
                move.destPos = new Vector();
            }
            move.destPos.x = posTo(destPos.x);
            move.destPos.z = posTo(destPos.z);

            move.tick = GetTick();

            Serialize( move );
            return sock.SendPacket( (ushort)MessageId.MessageId.MOVE_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// Sends a local skill use stamped with the room clock and a new sequence number. The number is
    /// raised before sending, so the first skill after a room Clear is 1, and SendHitReq reuses it
    /// to link hits to this skill.
    /// </summary>
    public bool SendSkillReq( Vector3 pcPos, float rot_y, int skillIndex, int comboIndex, uint targetObjectId, Vector3 skillTargetPos, float chargeRatio, float netDelay )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            SkillReq skill = _skillReq;
            skill.objectId      = _roomContext.objectId_;

            if( skill.pos == null )
            {
                skill.pos = new Vector();
            }

            skill.pos.x         = posTo(pcPos.x);
            skill.pos.z         = posTo(pcPos.z);
            skill.rot_y         = rot_y;
            skill.skillIndex    = skillIndex;
            skill.comboIndex    = ( uint )comboIndex;
            skill.targetObjectId= targetObjectId;
            skill.chargeRatio   = chargeRatio;

            if( skill.skillTargetPos == null )
            {
                skill.skillTargetPos = new Vector();
            }

            skill.skillTargetPos.x = posTo(skillTargetPos.x);
            skill.skillTargetPos.z = posTo(skillTargetPos.z);

            skill.serverTick    = _currRoomSyncTick;
            skill.netDelay      = netDelay;
            skill.tick          = GetTick();

            // sn 증가
            ++_roomContext.skillSeqNum_;
            skill.skillSeqNum   = _roomContext.skillSeqNum_;

            Serialize( skill );
            return sock.SendPacket( (ushort)MessageId.MessageId.SKILL_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// Sends the end of a skill with the attacker's current position and facing.
    /// </summary>
    public bool SendSkillEndReq( TorchCharacterController attacker, int skillIndex )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            SkillEndReq req = new SkillEndReq();

            req.objectId    = attacker.GetObjectId();
            req.pos         = ToVector( attacker.transform.position );
            req.rot_y       = attacker.transform.rotation.eulerAngles.y;
            req.skillIndex  = ( uint )skillIndex;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.SKILL_END_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// Sends one hit. With a non-zero ringOutObjId the target position reported is ringOutPos
    /// instead of the target's own. forceReliable turns off the UDP argument. Only hits by the
    /// local PC carry the current skill sequence number; others send 0.
    /// </summary>
    public bool SendHitReq(TorchCharacterController attacker, TorchCharacterController target, uint skillIndex, uint comboIndex, uint hitDetectIndex, float attackRotation, bool isCritical = false, float chargeRatio = 0f, Vector3 ringOutPos = default(Vector3), uint ringOutObjId = 0, bool isAirHit = false, bool isGotoHitState = true, bool isPushBack = true, bool forceReliable = false)
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            HitReq req              = new HitReq();
            req.objectId            = attacker.GetObjectId();
            req.skillIndex          = skillIndex;
            req.comboIndex          = comboIndex;
            req.hitDetectIndex      = hitDetectIndex;
            req.attackerPos         = ToVector(attacker.transform.position);
            req.chargeRatio         = chargeRatio;
            req.ringOutObjId        = ringOutObjId;

            // 로컬딜레이 설정
            req.netDelay            = GetActionDelayTime(false);

            HitReq.TargetInfo info  = new HitReq.TargetInfo();
            info.objectId           = target.GetObjectId();
            info.attackRotation     = attackRotation;
            info.critical           = isCritical;
            info.pos                = ToVector( ringOutObjId == 0 ? target.transform.position : ringOutPos );
            info.isLocalGotoHitState = isGotoHitState;
            info.isLocalPushBack    = isPushBack;
            req.targets.Add(info);

            req.tick                = GetTick();

            bool isLocal            = req.objectId == ObjectManager.Instance.GetLocalPCObjectId();
            req.skillSeqNum         = isLocal ? _roomContext.skillSeqNum_ : 0;

            Serialize( req );

            return sock.SendPacket( (ushort)MessageId.MessageId.HIT_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected && !forceReliable, true );
        }

        return false;
    }

    /// <summary>
    /// One target of a multi-target hit.
    /// </summary>
    public class HitTargetContext
    {
        public TorchCharacterController target;
        public float attackRotation;
        public bool critical;
    }

    /// <summary>
    /// Multi-target hit. The charge ratio is fixed at 1.0, the current skill sequence number is
    /// always attached, and no tick or delay is stamped.
    /// </summary>
    public bool SendHitReq(TorchCharacterController attacker, HitTargetContext[] targets, uint skillIndex, uint comboIndex, uint hitDetectIndex)
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            HitReq req              = new HitReq();
            req.objectId            = attacker.GetObjectId();
            req.skillIndex          = skillIndex;
            req.comboIndex          = comboIndex;
            req.hitDetectIndex      = hitDetectIndex;
            req.attackerPos         = ToVector(attacker.transform.position);
            req.chargeRatio         = 1.0f;

            foreach( var target in targets )
            {
                HitReq.TargetInfo info  = new HitReq.TargetInfo();
                info.objectId           = target.target.GetObjectId();
                info.attackRotation     = target.attackRotation;
                info.critical           = target.critical;
                info.pos                = ToVector(target.target.transform.position);
                req.targets.Add(info);
            }

            req.skillSeqNum = _roomContext.skillSeqNum_;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.HIT_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// Sent with false for the UDP argument whatever the UDP state.
    /// </summary>
    public bool SendUseObject( uint targetObjectId, uint actionIndex = 0 )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            UseObjectReq req    = new UseObjectReq();
            req.objectId        = _roomContext.objectId_;
            req.targetObjectId  = targetObjectId;
            req.actionIndex     = actionIndex;


            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.USE_OBJECT_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// Position and facing sync, with the position in server tenths and the facing as yaw.
    /// </summary>
    public bool SendSyncPosRotReq( uint objectId, Vector3 pos, Quaternion rot, bool actionEnded )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            SyncPosRotReq req   = new SyncPosRotReq();
            req.objectId        = objectId;
            req.pos             = new Vector();
            req.pos.x           = posTo( pos.x );
            req.pos.z           = posTo( pos.z );
            req.rot_y           = rot.eulerAngles.y;
            req.actionEnded     = actionEnded;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.SYNC_POS_ROT_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// Facing and turning speed sync, consumed by OnMessage_SyncRotSpeedNoti on other clients.
    /// </summary>
    public bool SendSyncRotSpeedReq( uint objectId, Quaternion rot, float rotYSpeed )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            SyncRotSpeedReq req = new SyncRotSpeedReq();
            req.objectId = objectId;
            req.rot_y = rot.eulerAngles.y;
            req.rot_y_speed = rotYSpeed;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.SYNC_ROT_SPEED_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// A target of 0 means the local PC. Sent with false for the UDP argument.
    /// </summary>
    public bool SendUseItem( uint targetObjectId, uint itemType, uint count )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            UseItemReq req  = new UseItemReq();

            if( targetObjectId == 0 )
            {
                targetObjectId  = _roomContext.objectId_;
            }

            req.targetObjectId  = targetObjectId;
            req.itemType        = itemType;
            req.useCount        = count;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.USE_ITEM_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// Works outside a room too: room number 0 is sent and the callback is replaced for the answer.
    /// </summary>
    public bool SendGetRoomList( RoomType roomType, OnGetRoomList roomListCallback )
    {
        if( sock.IsConnected() )
        {
            roomListCallback_ = roomListCallback;

            RoomListReq req = new RoomListReq();
            req.type        = roomType;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.ROOM_LIST_REQ, 0, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// Self-resurrection using the local object id as both user and target. There is no room guard.
    /// </summary>
    public bool SendResurrectReq()
    {
        if( sock.IsConnected() )
        {
            ResurrectReq req = new ResurrectReq();
            req.objectId = ObjectManager.Instance.GetLocalPCObjectId();
            req.targetObjectId = ObjectManager.Instance.GetLocalPCObjectId();

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.RESURRECT_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// Sent on the non-UDP path once the server's UDP echo has been verified.
    /// </summary>
    private bool SendRegisterUDP()
    {
        if( sock.IsConnected() )
        {
            RegisterUDPReq req  = new RegisterUDPReq();
            req.usn             = AccountManager.Instance.USN;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.REGISTER_UDP_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, false );
        }

        return false;
    }

    /// <summary>
    /// The UDP probe that the server echoes back as CheckUDPReq.
    /// </summary>
    private bool SendCheckUDP()
    {
        if( sock.IsConnected() )
        {
            CheckUDPReq req = new CheckUDPReq();
            req.usn = AccountManager.Instance.USN;
            req.key = AccountManager.Instance.AuthKey;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.CHECK_UDP_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, true, false );
        }

        return false;
    }

    /// <summary>
    /// Leaves the room. Mode state and invincibility are cleared and UDP closed first. The request
    /// is sent only while in a room, but the room context is cleared in both branches, and the
    /// return value says whether the request went out.
    /// </summary>
    public bool SendLeaveRoom()
    {
        if( JDConfig.Instance.IsBossRaid() )
        {
            BossRaidContext.Instance.Clear();
        }
        else if (JDConfig.Instance.IsCrack())
        {
            CampaignManager.Instance.Clear();
        }

        Transform localPC = ObjectManager.Instance.GetLocalPC();
        if (localPC != null)
        {
            TorchPCLocalController controller = localPC.GetComponent<TorchPCLocalController>();
            if ((bool)controller) controller.EnableInvincible.Invoke(controller, false);
        }

        CloseUDP();

        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            LeaveRoomReq req    = new LeaveRoomReq();
            req.objectId        = _roomContext.objectId_;

            Serialize( req );
            bool ret = sock.SendPacket( (ushort)MessageId.MessageId.LEAVE_ROOM_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
            _roomContext.Clear();

            return ret;
        }

        _roomContext.Clear();
        return false;
    }

    /// <summary>
    /// Requests a timed game start for the local PC.
    /// </summary>
    public bool SendStartGameTimerReq()
    {
        if( sock.IsConnected() )
        {
            StartGameReq req    = new StartGameReq();
            req.objectId        = ObjectManager.Instance.GetLocalPCObjectId();
            req.timer           = true;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.START_GAME_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// Reports that the scene has loaded. On a village reconnect the local PC's current position is
    /// included.
    /// </summary>
    public bool SendLoadSceneCompleteReq(bool isReconnected = false)
    {
        if ( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            LoadSceneCompleteReq req    = new LoadSceneCompleteReq();
            req.objectId                = ObjectManager.Instance.GetLocalPCObjectId();

            if( JDConfig.Instance.IsVillage() && isReconnected == true )
            {
                // 마을의 로컬피시의 좌표를 보낸다
                Transform localPC = ObjectManager.Instance.GetLocalPC();
                if( null != localPC )
                {
                    req.villagePos  = ToVector(localPC.transform.position);
                }
            }

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.LOAD_SCENE_COMPLETE_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// Reports the local PC toggling rage mode.
    /// </summary>
    public bool SendRageReq( bool isApply )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            RageReq req = new RageReq();
            req.objectId = ObjectManager.Instance.GetLocalPCObjectId();
            req.apply = isApply;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.RAGE_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// TCP keep-alive with room number 0. The client tick is set only in server-controlled modes
    /// while UDP is down, so only then does the answer count as an RTT sample. After a successful
    /// send in that state in PVP, a warning timer starts if none is pending.
    /// </summary>
    public bool SendKeepAlive()
    {
        if( sock.IsConnected() )
        {
            KeepAliveReq req    = new KeepAliveReq();
            req.usn             = AccountManager.Instance.USN;
            req.clientTick      = 0;
            req.tcp             = true;

            // 서버 코디네이팅 게임의 경우 UDP가 끊겨있으면 TCP keep alive req 패킷을 이용
            if( JDConfig.Instance.IsServerControl() && !_udpConnected )
            {
                req.clientTick = GetTick();
                req.avgRtt     = ( uint )( _avgInGameRtt * 1e3f );
                req.curRtt     = ( uint )( _currInGameRtt * 1e3f );

                // KEEP ALIVE LOST COUNT 에 대해서는 네트워크 비정상 테스팅 할 때 TEST CODE 임.
                // 만약 KEEP ALIVE ANS를 받지 못하면 이 카운팅은 늘어난 상태가 되고, ANS가 오면 1 내려감.
                // 따라서 KEEP ALIVE ANS가 10개 이상 못오거나 한다면 상당한 네트워크 이슈를 가진 것이다.
                ++_keepAliveLostCount;
            }

            Serialize( req );
            if( sock.SendPacket( ( ushort )MessageId.MessageId.KEEP_ALIVE_REQ, 0, sendStream_.GetBuffer(), ( ushort )sendStream_.Position, false, false ) )
            {
                // 서버 컨트롤이 아닌 화면에서는 innerview에서 따로 체크해줘야한다.
                if( JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVP_Avatar() && !_inKeepAliveRttCheck
                   && !_udpConnected && null != ProtoLevelSceneHandler.Instance && ProtoLevelSceneHandler.Instance.IsInited() )
                {
                    // KeepAliveAns를 지연없이 보낸다 가정함.
                    StartCoroutine( "process_KeepAliveRTTCheck" );
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Guild match request with the wait time in seconds, 10 by default.
    /// </summary>
    public bool SendGuildMatchReq( uint waitSec = 10 )
    {
        if( sock.IsConnected() )
        {
            GuildMatchReq req = new GuildMatchReq();
            req.waitSec = waitSec;

            Serialize( req );
            if( sock.SendPacket( (ushort)MessageId.MessageId.GUILD_MATCH_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true ) )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// UDP keep-alive, sent only while UDP is connected. It always carries the client tick and both
    /// RTT values, and after sending it may start the UDP warning timer and raises the lost
    /// counter.
    /// </summary>
    public bool SendKeepAliveUDP()
    {
        if( _udpConnected )
        {
            KeepAliveReq req    = new KeepAliveReq();
            req.usn             = AccountManager.Instance.USN;
            req.clientTick      = GetTick();
            req.tcp             = false;
            req.avgRtt          = (uint)(_avgInGameRtt * 1e3f);
            req.curRtt          = (uint)(_currInGameRtt * 1e3f);

            Serialize( req );
            if( sock.SendPacket( (ushort)MessageId.MessageId.KEEP_ALIVE_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, false ) )
            {
                // 서버 컨트롤이 아닌 화면에서는 innerview에서 따로 체크해줘야한다.
                if( JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVP_Avatar() && !_inKeepAliveRttCheckUDP && null != ProtoLevelSceneHandler.Instance && ProtoLevelSceneHandler.Instance.IsInited() )
                {
                    // KeepAliveAns를 지연없이 보낸다 가정함.
                    StartCoroutine( "process_KeepAliveRTTCheckUDP" );
                }
                
                // KEEP ALIVE LOST COUNT 에 대해서는 네트워크 비정상 테스팅 할 때 TEST CODE 임.
                // 만약 KEEP ALIVE ANS를 받지 못하면 이 카운팅은 늘어난 상태가 되고, ANS가 오면 1 내려감.
                // 따라서 KEEP ALIVE ANS가 10개 이상 못오거나 한다면 상당한 네트워크 이슈를 가진 것이다.
                ++_keepAliveLostCount;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts a life drain for the given skill hit.
    /// </summary>
    public bool SendBloodSuckReq( uint objectId, uint skillIndex, uint comboIndex, uint hitDetectIndex )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            BloodSuckReq req    = new BloodSuckReq();
            req.objectId        = objectId;
            req.skillIndex      = skillIndex;
            req.comboIndex      = comboIndex;
            req.hitDetectIndex  = hitDetectIndex;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.BLOOD_SUCK_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// Reports how much HP a life drain took.
    /// </summary>
    public bool SendBloodSuckChangeHpReq( uint objectId, uint skillIndex, uint comboIndex, uint suckedAmount )
    {
        if( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            BloodSuckChangeHpReq req    = new BloodSuckChangeHpReq();
            req.objectId        = objectId;
            req.skillIndex      = skillIndex;
            req.comboIndex      = comboIndex;
            req.suckedAmount    = suckedAmount;

            Serialize( req );
            return sock.SendPacket( (ushort)MessageId.MessageId.BLOOD_SUCK_CHANGE_HP_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, _udpConnected, true );
        }

        return false;
    }

    /// <summary>
    /// Stores the callback for the answer and sends without a connection check.
    /// </summary>
    public bool SendRankRewardReq( uint rankType, OnRankRewardAns rankRewardCallBack )
    {
        _onRankRewardAns = rankRewardCallBack;

        RecvRankRewardReq req = new RecvRankRewardReq();
        req.rankType = rankType;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.RECV_RANK_REWARD_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    /// <summary>
    /// Replaces the rank list callback and sends with room number 0.
    /// </summary>
    public bool SendRankListReq( List<RankListReq.Item> rankReqItem, OnGetRankList rankListCallBack )
    {
        rankListCallback_ = rankListCallBack;

        RankListReq req = new RankListReq();
        req.items.AddRange( rankReqItem );

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.RANK_LIST_REQ, 0, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    private OnRankRewardAns _onRankRewardAns = null;
    public delegate void OnRankRewardAns(RecvRankRewardAns ans);
    public delegate void OnGetRoomList(RoomListAns ans);
    public delegate void OnGetRankList(RankListAns ans);

    /// <summary>
    /// Starts connecting to a game server of the given type. It needs a server list, reuses the
    /// current server when its type matches and otherwise takes the first listed server of that
    /// type. true means the attempt started, not that it succeeded; RPC_Connect waits for the
    /// callback.
    /// </summary>
    public bool AsyncConnect( GameServerType gameServerType )
    {
        // Game 서버 리스트 체크
        if ( LoginClient.Instance.GetGameServerCount() == 0 )
        {
            return false;
        }

        // server info를 받아서 그 곳으로 연결
        ServerItem serverInfo = null;

        if( ServerInfo != null && ServerInfo.gameServerType == gameServerType )
        {
            serverInfo = ServerInfo;
        }
        else
        {
            serverInfo = LoginClient.Instance.GetGameServer( gameServerType, 0 );
            if ( null == serverInfo )
            {
                return false;
            }
        }

        string ip   = serverInfo.ip;
        uint port   = serverInfo.port;
        // A missing IP or port 0 is rejected before anything is reset. The port is then narrowed
        // to ushort.
        if ( null == ip || port == 0 )
        {
            return false;
        }
        _udpConnected = false;
        if ( sock.AsyncConnect( ip, (ushort)port, OnConnected, OnClosed ) == false )
        {
            return false;
        }
        _serverInfo = serverInfo;
        return true;
    }
    #endregion IN CAMPAIGN

    #region IN TOWN

    /// <summary>
    /// Pickup request. Object id 0 means the local PC, and the current UTC time is attached as a
    /// string.
    /// </summary>
    public bool SendPickUpItemReq( uint itemId, uint itemType, uint objectId = 0 )
    {
        if ( sock.IsConnected() )
        {
            var item = new PickUpItemReq();
            item.csn = JDGameData.GetSelectedCharData().charNo;
            item.objectId = objectId == 0 ? _roomContext.objectId_ : objectId;
            item.itemId = itemId;
            item.itemType = itemType;
            item.localDateTime = DateTime.UtcNow.ToString("yyyy/MM/dd hh:mm:ss");

            Serialize( item );
            return sock.SendPacket( (ushort)MessageId.MessageId.PICK_UP_ITEM_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    public bool SendTestAllKillReq()
    {
        if ( sock.IsConnected() && _roomContext.roomNo_ != 0 && _roomContext.objectId_ != 0 )
        {
            var testAllKill = new TestAllKillReq();
            testAllKill.objectId = _roomContext.objectId_;

            Serialize( testAllKill );
            return sock.SendPacket( (ushort)MessageId.MessageId.TEST_ALL_KILL_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
        }

        return false;
    }

    /// <summary>
    /// Chat needs a connection, a room and a selected character. The message is always sent in the
    /// NORMAL category.
    /// </summary>
    public bool SendChatReq( string message )
    {
        if ( !sock.IsConnected() )
        {
            return false;
        }

        if ( _roomContext.roomNo_ == 0 )
        {
            return false;
        }

        var charData = JDGameData.GetSelectedCharData();
        if ( null == charData )
        {
            return false;
        }

        var chat = new obritia.Comm.ChatReq();
        chat.message = message;
        chat.category = obritia.Comm.ChatType.NORMAL;

        Serialize( chat );
        return sock.SendPacket( (ushort)MessageId.MessageId.CHAT_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    /// <summary>
    /// Both stage-end senders build the same request and do not check the connection first.
    /// </summary>
    public bool SendEndDailyDungeonReq( EndStageReq.EndType endType )
    {
        EndStageReq req = new EndStageReq();
        req.endType = endType;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.END_STAGE_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    public bool SendEndCrackReq( EndStageReq.EndType endType )
    {
        EndStageReq req = new EndStageReq();
        req.endType = endType;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.END_STAGE_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    public bool SendTutorialReq( uint tutorialSeq, uint tutorialTriggerNum, string arg = null )
    {
        if( !sock.IsConnected() )
        {
            return false;
        }

        TutorialReq req = new TutorialReq();
        req.seq = tutorialSeq;
        req.triggerNum = tutorialTriggerNum;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.TUTORIAL_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    public bool SendLoadingProgressReq( uint progress )
    {
        if( !sock.IsConnected() )
        {
            return false;
        }

        LoadingProgressReq req = new LoadingProgressReq();
        req.progress = progress;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.LOADING_PROGRESS_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    /// <summary>
    /// Asks for a test drop box at a position. Id 0 is rejected, and the request carries the class,
    /// level and section.
    /// </summary>
    public bool SendTestDropBoxReq( int dropBoxId, Vector3 pos, float rot_y, uint section = 0 )
    {
        if( dropBoxId == 0 )
        {
            return false;
        }

        if( !sock.IsConnected() )
        {
            return false;
        }

        TestDropBoxReq req = new TestDropBoxReq();
        req.classType = JDGameData.GetSelCharClassType();
        req.dropBoxId = (uint)dropBoxId;
        req.pcLevel = JDGameData.Level;
        req.pos = ToVector( pos );
        req.rot_y = rot_y;
        req.section = section;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.TEST_DROP_BOX_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    /// <summary>
    /// Reports a stack trace together with the device model, OS and game version.
    /// </summary>
    public bool SendExceptionReq( string stackTrace )
    {
        ExceptionReq req = new ExceptionReq();
        req.stackTrace = stackTrace;
        req.deviceModel = SystemInfo.deviceModel;
        req.osName = SystemInfo.operatingSystem;
        req.appVersion = JDConfig.GameVersion;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.EXCEPTION_REQ, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }
    #endregion IN TOWN


    #region IN LOGIN

    public bool SendFBUserLoginReq()
    {
        obritia.Comm.FBUserLoginReq req = new obritia.Comm.FBUserLoginReq();
        req.fbid = Hive.Instance.facebookId;

        Serialize( req );
        return sock.SendPacket( (ushort)MessageId.MessageId.FB_USER_LOGIN_REQ, 0, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true );
    }

    public void SetGameType( obritia.Common.GameServerType gameServerType )
    {
        _gameServerType = gameServerType;
    }

    /// <summary>
    /// Reconnect entry used by process_RPC. If not logged in it sets user error 1 and stops.
    /// Passing LOGIN_GAME_SERVER, the default, reuses the stored server type.
    /// </summary>
    public IEnumerator
    RPC_ReconnectAndLogin( RPCContext rpc, GameServerType gameServerType = GameServerType.LOGIN_GAME_SERVER, RoomType roomType = obritia.Game.RoomType.NONE )
    {
        if( !AccountManager.Instance.IsLogined() )
        {
            rpc._userErrorCode = 1;
            yield break;
        }

        if( gameServerType == GameServerType.LOGIN_GAME_SERVER )
        {
            gameServerType = _gameServerType;
        }

        yield return StartCoroutine( RPC_ConnectAndLoginReq( rpc, gameServerType ) );
    }

    /// <summary>
    /// Connects and logs in. Any open socket is closed first. A socket error during login on the
    /// first try triggers one more full attempt, and connect errors or other login errors end the
    /// coroutine with the code left on rpc.
    /// </summary>
    public IEnumerator
    RPC_ConnectAndLoginReq( RPCContext rpc, GameServerType gameServerType )
    {
        if( sock.IsConnected() )
        {
            sock.Close();
        }

        for( int tryCount = 0; tryCount < 2; ++tryCount )
        {
            rpc._errorCode = RPCContext.RPCError.OK;

            yield return StartCoroutine( RPC_Connect( rpc, gameServerType ) );
            if( rpc._errorCode != RPCContext.RPCError.OK )
            {
                yield break;
            }

            yield return StartCoroutine( RPC_LoginReq( rpc ) );
            if( rpc._errorCode != RPCContext.RPCError.OK )
            {
                if( tryCount == 0 && rpc._errorCode == RPCContext.RPCError.SOCKET_ERROR )
                {
                    sock.Close();
                    continue;
                }

                yield break;
            }

            break;
        }

        // Stored here so that later reconnects go to the same server type.
        _gameServerType = gameServerType;

        obritia.Login.LoginAns ans = new obritia.Login.LoginAns();

        try
        {
            ans = Deserialize<obritia.Login.LoginAns>( rpc._ans );
        }
        catch( Exception ex )
        {
            if( null != ex )
            {
            }

            SceneManager.GoToLogo();
        }

        // On MULTIPLE_ID_NOT_ALLOWED it waits a second and sends the login once more, with
        // auto-reconnect off, then reads the new answer.
        if( ( ErrorCode )ans.errorCode == ErrorCode.MULTIPLE_ID_NOT_ALLOWED ) // USN이 이미 접속중인 상태. 이건 lobby만 끊어주면 됨.
        {
            yield return new WaitForSeconds( 1 );

            rpc.Clear();
            rpc.AutoReconnect = false;

            yield return StartCoroutine( RPC_LoginReq( rpc ) );
            if( rpc._errorCode != RPCContext.RPCError.OK )
            {
                yield break;
            }

            ans = Deserialize<obritia.Login.LoginAns>( rpc._ans );
        }

        // Any other non-OK login code is passed to the caller as a user error and the connection
        // is closed gracefully.
        if( ( ErrorCode )ans.errorCode != ErrorCode.OK )
        {
            rpc._userErrorCode = ( uint )ans.errorCode;
            GracefulClose();
            yield break;
        }

        if( ans.serverNo > 0 )
        {
            _gameServerNo = ans.serverNo;
        }

        if( ans.avatarEffectList != null )
        {
            AvatarCostumeTable.Init( ans.avatarEffectList );
        }

        rpc._errorCode = RPCContext.RPCError.OK;
        yield break;
    }

    /// <summary>
    /// Starts the connect and polls the auto-reset event without blocking, one frame at a time.
    /// Because the event also fires on failure, IsConnected decides success. On success the
    /// keep-alive loop is restarted by name so only one runs.
    /// </summary>
    IEnumerator RPC_Connect( RPCContext rpc, GameServerType gameServerType )
    {
        JDGameData.GetInstallId();

        if( !AsyncConnect( gameServerType ) )
        {
            rpc._errorCode = RPCContext.RPCError.SOCKET_ERROR;
            yield break;
        }

        while( !asyncConnectEvent_.WaitOne( 0 ) )
        {
            yield return null;
        }

        if( !IsConnected() )
        {
            rpc._errorCode = RPCContext.RPCError.SOCKET_ERROR;
            yield break;
        }

        // KeepAlive
        StopCoroutine( "Process_KeepAlive" );
        StartCoroutine( "Process_KeepAlive" );

        rpc._errorCode = RPCContext.RPCError.OK;
        yield break;
    }

    /// <summary>
    /// Builds the key-based login request with the device, version and language data. A platform
    /// token is attached only when it is non-empty, and a security key derived from the stored auth
    /// key is set, before the request goes through Process_RPC.
    /// </summary>
    IEnumerator RPC_LoginReq( RPCContext rpc )
    {
        obritia.Login.LoginByKeyReq req = new obritia.Login.LoginByKeyReq();
        req.id = AccountManager.Instance.Id;
        req.key = AccountManager.Instance.AuthKey;
        req.appVersion = JDConfig.GameVersion;
        req.udid = SystemInfo.deviceUniqueIdentifier;
        req.comVersion = 146;
        req.platform = JDConfig.GetPlatform();
        req.langId = TorchStringTable.Instance.GetLangId();
        req.apkHash = Hive.Instance.GetMetaInfHash();

        // VMP Token.
        bool isFirstSet = false;
        string token = Hive.Instance.NPlayGetToken( out isFirstSet );

        string server_random_key = AccountManager.Instance.AuthKey.ToString();
        string vmp_string = Hive.Instance.VMPEncrypt( server_random_key );
        req.securityKey = vmp_string;

        if( token.Length > 0 )
        {
            req.cpqToken = token;
        }

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.LOGIN_BY_KEY_REQ, MessageId.MessageId.LOGIN_BY_KEY_ANS, rpc ) );

        yield break;
    }

    /// <summary>
    /// Requests the server list for this account.
    /// </summary>
    public IEnumerator RPC_ServerListReq( RPCContext rpc )
    {
        obritia.Login.ServerListReq req = new obritia.Login.ServerListReq();
        req.usn = AccountManager.Instance.USN;
        req.key = AccountManager.Instance.AuthKey;
        req.test = false;
        req.serverType = GameServerType.LOGIN_GAME_SERVER;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.SERVER_LIST_REQ, MessageId.MessageId.SERVER_LIST_ANS, rpc ) );

        yield break;
    }
    #endregion IN LOGIN

    #region RPC

    /// <summary>
    /// The RPC_* coroutines below each fill one request and run it through Process_RPC. The caller
    /// reads the result from rpc._errorCode, rpc._userErrorCode and rpc._ans.
    /// </summary>
    public IEnumerator RPC_TutorialInfoReq( RPCContext rpc )
    {
        obritia.Game.TutorialInfoReq req = new obritia.Game.TutorialInfoReq();

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.TUTORIAL_INFO_REQ, MessageId.MessageId.TUTORIAL_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_TutorialReq( RPCContext rpc, uint tutorialSeq, uint tutorialTriggerNum, uint dropBox = 0 )
    {
        obritia.Game.TutorialReq req = new obritia.Game.TutorialReq();
        req.seq = tutorialSeq;
        req.triggerNum = tutorialTriggerNum;
        req.dropBox = dropBox;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.TUTORIAL_REQ, MessageId.MessageId.TUTORIAL_ANS, rpc ) );
    }

    public IEnumerator RPC_DailyDungeonInfoReq( RPCContext rpc, bool rerun )
    {
        obritia.Game.DailyDungeonInfoReq req = new obritia.Game.DailyDungeonInfoReq();
        req.rerun = rerun;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.DAILY_DUNGEON_INFO_REQ, MessageId.MessageId.DAILY_DUNGEON_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_LabyrinthInfoReq( RPCContext rpc, bool reap )
    {
        obritia.Game.LabyrinthInfoReq req = new obritia.Game.LabyrinthInfoReq();
        req.reap = reap;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.LABYRINTH_INFO_REQ, MessageId.MessageId.LABYRINTH_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_LabyrinthBattleLogReq( RPCContext rpc )
    {
        obritia.Game.LabyrinthBattleLogReq req = new obritia.Game.LabyrinthBattleLogReq();

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.LABYRINTH_BATTLE_LOG_REQ, MessageId.MessageId.LABYRINTH_BATTLE_LOG_ANS, rpc ) );
    }

    public IEnumerator RPC_CharListReq( RPCContext rpc )
    {
        obritia.Game.CharListReq req = new obritia.Game.CharListReq();
        req.usn = AccountManager.Instance.USN;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CHAR_LIST_REQ, MessageId.MessageId.CHAR_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_CharSelectReq( RPCContext rpc, uint csn )
    {
        obritia.Game.CharSelectReq req = new obritia.Game.CharSelectReq();
        req.csn = csn;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CHAR_SELECT_REQ, MessageId.MessageId.CHAR_SELECT_ANS, rpc ) );
    }

    public IEnumerator RPC_CharCreateReq( RPCContext rpc, string charName, uint classType, uint slotNo, uint level, uint exp )
    {
        obritia.Game.CreateCharReq req = new obritia.Game.CreateCharReq();
        req.charName = charName;
        req.classType = classType;
        req.langId = TorchStringTable.Instance.GetLangId();
        req.slotNo = slotNo;
        req.level = level;
        req.exp = exp;
        req.dupCheckOnly = false;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CREATE_CHAR_REQ, MessageId.MessageId.CREATE_CHAR_ANS, rpc ) );
    }

    /// <summary>
    /// The name check reuses the create request with dupCheckOnly set, so no character is created.
    /// </summary>
    public IEnumerator RPC_CharNameCheckReq( RPCContext rpc, string charName )
    {
        obritia.Game.CreateCharReq req = new obritia.Game.CreateCharReq();
        req.charName = charName;
        req.langId = TorchStringTable.Instance.GetLangId();
        req.dupCheckOnly = true;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CREATE_CHAR_REQ, MessageId.MessageId.CREATE_CHAR_ANS, rpc ) );
    }

    public IEnumerator RPC_CharDeleteReq( RPCContext rpc, uint csn, string charName, uint slotNo )
    {
        obritia.Game.DeleteCharReq req = new obritia.Game.DeleteCharReq();
        req.charName = charName;
        req.charNo = csn;
        req.slotNo = slotNo;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.DELETE_CHAR_REQ, MessageId.MessageId.DELETE_CHAR_ANS, rpc ) );
    }

    public IEnumerator RPC_EquipItemReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.EquipItemReq req = new obritia.Game.EquipItemReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.EQUIP_ITEM_REQ, MessageId.MessageId.EQUIP_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_UnequipItemReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.UnequipItemReq req = new obritia.Game.UnequipItemReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.UNEQUIP_ITEM_REQ, MessageId.MessageId.UNEQUIP_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_IdentifyItemReq( RPCContext rpc, ulong iid, bool useGem )
    {
        obritia.Game.IdentifyItemReq req = new obritia.Game.IdentifyItemReq();
        req.iid = iid;
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.IDENTIFY_ITEM_REQ, MessageId.MessageId.IDENTIFY_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_RepairItemReq( RPCContext rpc, List<ulong> iids, bool repairAll )
    {
        obritia.Game.RepairItemReq req = new obritia.Game.RepairItemReq();
        req.iids.AddRange( iids );
        req.repairAll = repairAll;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.REPAIR_ITEM_REQ, MessageId.MessageId.REPAIR_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_EquipSkillReq( RPCContext rpc, uint skillIndex )
    {
        obritia.Game.EquipSkillReq req = new obritia.Game.EquipSkillReq();
        req.skillIndex = skillIndex;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.EQUIP_SKILL_REQ, MessageId.MessageId.EQUIP_SKILL_ANS, rpc ) );
    }

    /// <summary>
    /// Selling is a removal request of type SELL.
    /// </summary>
    public IEnumerator RPC_SellItemReq( RPCContext rpc, ulong iid )
    {
        obritia.Shop.RemoveItemReq req = new obritia.Shop.RemoveItemReq();
        req.iid = iid;
        req.type = obritia.Shop.RemoveItemReq.Type.SELL;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.REMOVE_ITEM_REQ, MessageId.MessageId.REMOVE_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_TestGetMobDataReq( RPCContext rpc, uint stageIndex, List<obritia.Game.TestGetMobDataReq.MobData> mobDatas )
    {
        yield break;
    }

    public IEnumerator RPC_TestPcStatsReq( RPCContext rpc )
    {
        yield break;
    }

    public IEnumerator RPC_EnchantItemReq( RPCContext rpc, ulong iid, bool useGem, uint gem_count, uint cost, List<ulong> materialIIDs )
    {
        obritia.Shop.EnchantItemReq req = new obritia.Shop.EnchantItemReq();
        req.iid = iid;
        req.useGem = useGem;
        req.cost = cost;
        req.enchantGem = gem_count;
        req.materials.AddRange( materialIIDs );

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ENCHANT_ITEM_REQ, MessageId.MessageId.ENCHANT_ITEM_ANS, rpc ) );
    }

    /// <summary>
    /// Stage result. Every looted item is reported on a clear, only gold on failure. The challenge
    /// flag is sent only on a clear. The kill map keys are parsed into type, enchant and level
    /// entries alongside the potion, time and damage counters.
    /// </summary>
    public IEnumerator RPC_EndStageReq( RPCContext rpc, uint stageIndex, EndStageReq.EndType endType, uint rank, bool challengeCleared = false )
    {
        EndStageReq req = new EndStageReq();
        req.endType = endType;
        req.rank = rank;

        bool cleared = endType == EndStageReq.EndType.CLEAR;

        List<EndStageReq.LootItem> lootedItems = CampaignManager.Instance.GetLootedItems();
        if( lootedItems.Count > 0 )
        {
            if( cleared )
            {
                req.lootItems.AddRange( lootedItems );
            }
            else
            {
                // 실패 시 골드만 보상
                foreach( EndStageReq.LootItem lootItem in lootedItems )
                {
                    TorchItemDef.ItemData itemData = JDItemTable.GetItemData( lootItem.itemInfo.itemType );
                    if( itemData != null && itemData.category == TorchItemDef.ItemCategory.Gold )
                    {
                        req.lootItems.Add( lootItem );
                    }
                }
            }
        }

        if( cleared )
        {
            req.challengeClear = challengeCleared;
        }

        req.exp = JDGameData.Exp;

        Dictionary<string, uint> mobCount = CampaignManager.Instance.GetMobKillCountMap();
        foreach( KeyValuePair<string, uint> kvp in mobCount )
        {
            TorchRaceContext.eRaceID mobType = TorchRaceContext.eRaceID.Num_of_RaceIDs;
            uint mobLevel = 0;
            uint enchantType = 0;
            CampaignManager.Instance.ParseMobKey( kvp.Key, out mobType, out enchantType, out mobLevel );

            EndStageReq.KillMob killMob = new EndStageReq.KillMob();
            killMob.mobType = (uint)mobType;
            killMob.mobLevel = mobLevel;
            killMob.mobCount = kvp.Value;
            killMob.enchantType = enchantType;
            req.mobs.Add( killMob );
        }

        req.hpPotion = (uint)CampaignManager.Instance.UseHpPotion;
        req.mpPotion = (uint)CampaignManager.Instance.UseMpPotion;
        req.playTime = (uint)CampaignManager.Instance.PlayTime;
        req.maxDeal = (uint)CampaignManager.Instance.MaxDeal;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.END_STAGE_REQ, MessageId.MessageId.END_STAGE_ANS, rpc ) );
    }

    /// <summary>
    /// Enter-room request. RoomType.NONE reuses the configured room type, and any other type
    /// becomes the configured one. Village entry carries the hack count and resets it. Per type,
    /// the play timer is reset or modContext supplies the stage, match, labyrinth or tower data.
    /// </summary>
    public IEnumerator RPC_EnterRoomReq( RPCContext rpc, uint roomNo, bool isFastEnter, RoomType roomType, bool isPublic = true, uint levelIndex = 0, object modContext = null )
    {
        EnterRoomReq req = new EnterRoomReq();

        if( roomType == RoomType.NONE )
        {
            roomType = JDConfig.Instance._roomType;
        }
        else
        {
            JDConfig.Instance._roomType = roomType;
        }

        req.type = roomType;
        req.fastEnter = isFastEnter;
        req.isPublic = isPublic;
        req.levelIndex = levelIndex;
        req.roomNo = roomNo;

        if( roomType == RoomType.VILLAGE )
        {
            req.secureTypeHackCount = (uint)(int)_secureTypeHackCount;
            _secureTypeHackCount = 0;
        }

        switch( roomType )
        {
            case RoomType.VILLAGE:
                req.levelIndex = 9;
                break;
            case RoomType.PVE:
                CampaignManager.Instance.PlayTime = 0f;
                CampaignManager.Instance._timer = true;
                // A null modContext gives a default stage context. Otherwise it has to be an
                // EnterRoomReq.StageContext.
                req.stageContext = modContext == null ? new EnterRoomReq.StageContext() : (EnterRoomReq.StageContext)modContext;
                req.stageContext.ticketId = CampaignManager.Instance.TicketId;
                break;
            // A crack's, daily dungeon's or labyrinth's floor counts the play timer as a campaign stage does.
            case RoomType.Crack:
            case RoomType.DAILY:
                CampaignManager.Instance.PlayTime = 0f;
                CampaignManager.Instance._timer = true;
                break;
            case RoomType.DEATHMATCH:
            case RoomType.GUILD_DEATHMATCH:
            case RoomType.SOLO_DEATHMATCH:
            case RoomType.DEATH_AI:
                // modContext has to be a DeathMatchContext or null here.
                req.deathMatchContext = (EnterRoomReq.DeathMatchContext)modContext;
                break;
            case RoomType.LABYRINTH:
                CampaignManager.Instance.PlayTime = 0f;
                CampaignManager.Instance._timer = true;
                // Labyrinth and tower floors are unboxed from modContext, so it has to hold a
                // uint.
                req.labyrinthFloor = modContext == null ? 0u : (uint)modContext;
                break;
            case RoomType.GUILD_TOWER:
                if( modContext != null )
                {
                    req.guildTowerFloor = (uint)modContext;
                }
                break;
        }

        req.tick = GetTick();

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ENTER_ROOM_REQ, MessageId.MessageId.ENTER_ROOM_ANS, rpc ) );
    }

    public IEnumerator RPC_TestGetItemReq( RPCContext rpc, uint itemType, uint stackCount, uint section )
    {
        yield break;
    }

    public IEnumerator RPC_LevelupBlessRewardListReq( RPCContext rpc )
    {
        obritia.Game.LevelupBlessRewardListReq req = new obritia.Game.LevelupBlessRewardListReq();

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.LEVELUP_BLESS_REWARD_LIST_REQ, MessageId.MessageId.LEVELUP_BLESS_REWARD_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_LevelupBlessRewardReq( RPCContext rpc, uint level )
    {
        obritia.Game.LevelupBlessRewardReq req = new obritia.Game.LevelupBlessRewardReq();
        req.level = level;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.LEVELUP_BLESS_REWARD_REQ, MessageId.MessageId.LEVELUP_BLESS_REWARD_ANS, rpc ) );
    }

    public IEnumerator RPC_EndStageByPassTicketReq( RPCContext rpc, uint type, uint stageIndex, uint passCount, bool booster )
    {
        obritia.Game.EndStageByPassTicketReq req = new obritia.Game.EndStageByPassTicketReq();
        req.type = (RoomType)type;
        req.levelIndex = stageIndex;
        req.usePassticketCount = passCount;
        req.useExpBoosterGem = booster;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.END_STAGE_BY_PASS_TICKET_REQ, MessageId.MessageId.END_STAGE_BY_PASS_TICKET_ANS, rpc ) );
    }

    public IEnumerator RPC_ResurrectReq( RPCContext rpc, bool useGem, uint targetObjectId = 0 )
    {
        ResurrectReq req = new ResurrectReq();
        req.objectId = ObjectManager.Instance.GetLocalPCObjectId();
        req.targetObjectId = targetObjectId == 0 ? ObjectManager.Instance.GetLocalPCObjectId() : targetObjectId;
        req.gameType = JDConfig.Instance._roomType;
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.RESURRECT_REQ, MessageId.MessageId.RESURRECT_ANS, rpc ) );
    }

    public IEnumerator RPC_BuySkillReq( RPCContext rpc, uint skillIndex, bool useGem )
    {
        obritia.Shop.BuySkillReq req = new obritia.Shop.BuySkillReq();
        req.skillIndex = skillIndex;
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.BUY_SKILL_REQ, MessageId.MessageId.BUY_SKILL_ANS, rpc ) );
    }

    public IEnumerator RPC_EquipJewelReq( RPCContext rpc, ulong iidItem, ulong iidJewel, uint optionNo )
    {
        obritia.Game.EquipJewelReq req = new obritia.Game.EquipJewelReq();
        req.iidItem = iidItem;
        req.iidJewel = iidJewel;
        req.optionNo = optionNo;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.EQUIP_JEWEL_REQ, MessageId.MessageId.EQUIP_JEWEL_ANS, rpc ) );
    }

    public IEnumerator RPC_UnequipJewelReq( RPCContext rpc, ulong iid, uint jewelItemType, uint optionNo, bool useGem )
    {
        obritia.Game.UnequipJewelReq req = new obritia.Game.UnequipJewelReq();
        req.iid = iid;
        req.jewelItemType = jewelItemType;
        req.useGem = useGem;
        req.optionNo = optionNo;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.UNEQUIP_JEWEL_REQ, MessageId.MessageId.UNEQUIP_JEWEL_ANS, rpc ) );
    }

    public IEnumerator RPC_RankRewardListReq( RPCContext rpc, obritia.Common.RankType rankType )
    {
        obritia.Game.RankRewardListReq req = new obritia.Game.RankRewardListReq();
        req.rankType = (uint)rankType;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.RANK_REWARD_LIST_REQ, MessageId.MessageId.RANK_REWARD_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_ReadyGameReq( RPCContext rpc, bool isReady )
    {
        obritia.Game.ReadyGameReq req = new obritia.Game.ReadyGameReq();
        req.ready = isReady;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.READY_GAME_REQ, MessageId.MessageId.READY_GAME_ANS, rpc ) );
    }

    /// <summary>
    /// After an OK answer the reply is copied into a fresh stream and read. A start without a timer
    /// sets the room to PLAYING, as StartGameNoti does.
    /// </summary>
    public IEnumerator RPC_StartGameReq( RPCContext rpc, bool isTimer )
    {
        StartGameReq req = new StartGameReq();
        req.timer = isTimer;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.START_GAME_REQ, MessageId.MessageId.START_GAME_ANS, rpc ) );

        if( rpc._errorCode == RPCContext.RPCError.OK && rpc._userErrorCode == 0 )
        {
            MemoryStream s = new MemoryStream();
            rpc._ans.WriteTo( s );
            s.Position = 0;

            StartGameAns ans = Deserialize<StartGameAns>( s );
            if( ans.errorCode == ErrorCode.OK && !ans.timer )
            {
                _roomContext.state_ = RoomState.PLAYING;
            }
        }
    }

    public IEnumerator RPC_AchivListReq( RPCContext rpc )
    {
        obritia.Game.AchivListReq req = new obritia.Game.AchivListReq();
        req.dummy = 0;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ACHIV_LIST_REQ, MessageId.MessageId.ACHIV_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_AchivRewardReq( RPCContext rpc, uint achivType, uint achivLevel )
    {
        obritia.Game.AchivRewardReq req = new obritia.Game.AchivRewardReq();
        req.achivType = achivType;
        req.achivLevel = achivLevel;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ACHIV_REWARD_REQ, MessageId.MessageId.ACHIV_REWARD_ANS, rpc ) );
    }

    public IEnumerator RPC_MissionRewardReq( RPCContext rpc, uint missionId )
    {
        obritia.Game.MissionRewardReq req = new obritia.Game.MissionRewardReq();
        req.missionId = missionId;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.MISSION_REWARD_REQ, MessageId.MessageId.MISSION_REWARD_ANS, rpc ) );
    }

    public IEnumerator RPC_ChangeOptionReq( RPCContext rpc, string opName, uint opVal )
    {
        obritia.Game.ChangeOptionReq req = new obritia.Game.ChangeOptionReq();
        obritia.Game.ChangeOptionReq.OptionInfo option = new obritia.Game.ChangeOptionReq.OptionInfo();
        option.opName = opName;
        option.val = opVal;
        req.options.Add( option );

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CHANGE_OPTION_REQ, MessageId.MessageId.CHANGE_OPTION_ANS, rpc ) );
    }

    public IEnumerator RPC_BuyItemReq( RPCContext rpc, uint itemType, uint stackCount = 1 )
    {
        obritia.Game.BuyItemReq req = new obritia.Game.BuyItemReq();
        req.itemType = itemType;
        req.stackCount = stackCount;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.BUY_ITEM_REQ, MessageId.MessageId.BUY_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_ProductListReq( RPCContext rpc, bool viaLink = false, bool reqAvatar = false )
    {
        obritia.Shop.ProductListReq req = new obritia.Shop.ProductListReq();
        req.classType = JDGameData.GetSelCharClassType();
        req.viaLink = viaLink;
        req.reqAvatar = reqAvatar;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.PRODUCT_LIST_REQ, MessageId.MessageId.PRODUCT_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_ProductBuyReq( RPCContext rpc, string productCode, TorchItemDef.ItemCategory gacharSelectedParts = TorchItemDef.ItemCategory.None, uint discountTicket = 0 )
    {
        obritia.Shop.ProductBuyReq req = new obritia.Shop.ProductBuyReq();
        req.productCode = productCode;
        req.selectGachaParts = (uint)gacharSelectedParts;
        req.dcTicketItemType = discountTicket;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.PRODUCT_BUY_REQ, MessageId.MessageId.PRODUCT_BUY_ANS, rpc ) );
    }

    /// <summary>
    /// In-app purchase, sent with the transaction fields and device data. It gets a 30 s timeout
    /// instead of the default 20 s.
    /// </summary>
    public IEnumerator RPC_ProductBuyReq( RPCContext rpc, IAPTransaction tr, TorchItemDef.ItemCategory gacharSelectedParts = TorchItemDef.ItemCategory.None, uint discountTicket = 0 )
    {
        obritia.Shop.ProductBuyReq req = new obritia.Shop.ProductBuyReq();
        req.iapId = tr.productId;
        req.orderId = tr.orderId;
        req.signature = tr.signature;
        req.trid = tr.trid;
        req.originalData = tr.originalJson;
        req.deviceName = SystemInfo.deviceModel;
        req.osVersion = SystemInfo.operatingSystem;
        req.country = Hive.Instance.GetMccName();
        req.language = Hive.Instance.GetLanguageIOS_639_1();
        req.selectGachaParts = (uint)gacharSelectedParts;
        req.dcTicketItemType = discountTicket;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.PRODUCT_BUY_REQ, MessageId.MessageId.PRODUCT_BUY_ANS, rpc, 30f ) );
    }

    public IEnumerator RPC_ChangeRoomReq( RPCContext rpc )
    {
        obritia.Game.ChangeRoomReq req = new obritia.Game.ChangeRoomReq();
        req.tick = GetTick();

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CHANGE_ROOM_REQ, MessageId.MessageId.CHANGE_ROOM_ANS, rpc ) );
    }

    public IEnumerator RPC_MailListReq( RPCContext rpc )
    {
        obritia.Game.MailListReq req = new obritia.Game.MailListReq();
        req.dummy = 0;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.MAIL_LIST_REQ, MessageId.MessageId.MAIL_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_RecvMailReq( RPCContext rpc, uint mailNo, TorchItemDef.ItemCategory gachaParts )
    {
        obritia.Game.RecvMailReq req = new obritia.Game.RecvMailReq();
        req.mailNo = mailNo;
        req.selectGachaParts = (uint)gachaParts;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.RECV_MAIL_REQ, MessageId.MessageId.RECV_MAIL_ANS, rpc ) );
    }

    public IEnumerator RPC_CraftListReq( RPCContext rpc, bool gemRefresh = false )
    {
        obritia.Game.CraftListReq req = new obritia.Game.CraftListReq();
        req.gemRefresh = gemRefresh;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CRAFT_LIST_REQ, MessageId.MessageId.CRAFT_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_CraftReq( RPCContext rpc, uint slotNo, uint openTime, uint itemType, uint recipeNo )
    {
        obritia.Game.CraftReq req = new obritia.Game.CraftReq();
        req.slotNo = slotNo;
        req.openTime = openTime;
        req.itemType = itemType;
        req.recipeNo = recipeNo;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CRAFT_REQ, MessageId.MessageId.CRAFT_ANS, rpc ) );
    }

    public IEnumerator RPC_InvenExpandReq( RPCContext rpc, bool useGem )
    {
        obritia.Game.InvenExpandReq req = new obritia.Game.InvenExpandReq();
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.INVEN_EXPAND_REQ, MessageId.MessageId.INVEN_EXPAND_ANS, rpc ) );
    }

    public IEnumerator RPC_RouletteBookReq( RPCContext rpc, bool book )
    {
        obritia.Game.RouletteBookReq req = new obritia.Game.RouletteBookReq();
        req.book = book;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ROULETTE_BOOK_REQ, MessageId.MessageId.ROULETTE_BOOK_ANS, rpc ) );
    }

    public IEnumerator RPC_RouletteReq( RPCContext rpc, bool useGem )
    {
        obritia.Game.RouletteReq req = new obritia.Game.RouletteReq();
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ROULETTE_REQ, MessageId.MessageId.ROULETTE_ANS, rpc ) );
    }

    public IEnumerator RPC_DeathMatchTimeReq( RPCContext rpc )
    {
        obritia.Game.DeathMatchTimeReq req = new obritia.Game.DeathMatchTimeReq();
        req.dummy = 0;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.DEATH_MATCH_TIME_REQ, MessageId.MessageId.DEATH_MATCH_TIME_ANS, rpc ) );
    }

    public IEnumerator RPC_CreateGuildReq( RPCContext rpc, string guildName, bool useGem, bool checkDupOnly = false )
    {
        obritia.Comm.CreateGuildReq req = new obritia.Comm.CreateGuildReq();
        req.guildName = guildName;
        req.dupCheckOnly = checkDupOnly;
        req.useGem = useGem;
        req.guildLangId = (obritia.Common.Lang)JDGameData.Settings_Lang;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CREATE_GUILD_REQ, MessageId.MessageId.CREATE_GUILD_ANS, rpc ) );
    }

    public IEnumerator RPC_RechargeItemReq( RPCContext rpc )
    {
        obritia.Game.RechargeItemReq req = new obritia.Game.RechargeItemReq();
        req.dummy = 0;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.RECHARGE_ITEM_REQ, MessageId.MessageId.RECHARGE_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_HiveSelectedCharInfoReq( RPCContext rpc, string vid )
    {
        obritia.Game.HiveSelectedCharInfoReq req = new obritia.Game.HiveSelectedCharInfoReq();
        req.id = vid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.HIVE_SELECTED_CHAR_INFO_REQ, MessageId.MessageId.HIVE_SELECTED_CHAR_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_HiveGuestToIdReq( RPCContext rpc, string userId, string oldVid = "" )
    {
        obritia.Game.HiveGuestToIdReq req = new obritia.Game.HiveGuestToIdReq();
        req.userId = userId;
        req.oldHiveVid = oldVid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.HIVE_GUEST_TO_ID_REQ, MessageId.MessageId.HIVE_GUEST_TO_ID_ANS, rpc ) );
    }

    public IEnumerator RPC_BuyClassReq( RPCContext rpc, uint classType, bool useGem )
    {
        obritia.Game.BuyClassReq req = new obritia.Game.BuyClassReq();
        req.classType = classType;
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.BUY_CLASS_REQ, MessageId.MessageId.BUY_CLASS_ANS, rpc ) );
    }

    public IEnumerator RPC_ItemInfoReq( RPCContext rpc, uint itemType )
    {
        obritia.Game.ItemInfoReq req = new obritia.Game.ItemInfoReq();
        req.itemType = itemType;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ITEM_INFO_REQ, MessageId.MessageId.ITEM_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_ProductBuyCheckReq( RPCContext rpc, string productCode )
    {
        obritia.Shop.ProductBuyCheckReq req = new obritia.Shop.ProductBuyCheckReq();
        req.productCode = productCode;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.PRODUCT_BUY_CHECK_REQ, MessageId.MessageId.PRODUCT_BUY_CHECK_ANS, rpc ) );
    }

    public IEnumerator RPC_EvolveItemInfoReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.EvolveItemInfoReq req = new obritia.Game.EvolveItemInfoReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.EVOLVE_ITEM_INFO_REQ, MessageId.MessageId.EVOLVE_ITEM_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_EvolveItemReq( RPCContext rpc, ulong iid, uint useSubStoneCount, uint useSpecialSubStoneCount, bool use_gem )
    {
        obritia.Game.EvolveItemReq req = new obritia.Game.EvolveItemReq();
        req.iid = iid;
        req.useSubStoneCount = useSubStoneCount;
        req.useSpecialSubStoneCount = useSpecialSubStoneCount;
        req.instantEvolve = use_gem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.EVOLVE_ITEM_REQ, MessageId.MessageId.EVOLVE_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_BreakItemInfoReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.BreakItemInfoReq req = new obritia.Game.BreakItemInfoReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.BREAK_ITEM_INFO_REQ, MessageId.MessageId.BREAK_ITEM_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_BreakItemReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.BreakItemReq req = new obritia.Game.BreakItemReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.BREAK_ITEM_REQ, MessageId.MessageId.BREAK_ITEM_ANS, rpc ) );
    }

    public IEnumerator RPC_FBFriendListReq( RPCContext rpc )
    {
        obritia.Comm.FBFriendListReq req = new obritia.Comm.FBFriendListReq();
        req.dummy = 0;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.FB_FRIEND_LIST_REQ, MessageId.MessageId.FB_FRIEND_LIST_ANS, rpc ) );
    }

    public IEnumerator RPC_FBSendFriendReq( RPCContext rpc, List<string> fbids )
    {
        obritia.Comm.FBSendFriendReq req = new obritia.Comm.FBSendFriendReq();
        req.fbids.AddRange( fbids );

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.FB_SEND_FRIEND_REQ, MessageId.MessageId.FB_SEND_FRIEND_ANS, rpc ) );
    }

    public IEnumerator RPC_ChangeItemOptionInfoReq( RPCContext rpc, ulong iid, bool gold_option = false )
    {
        obritia.Game.ChangeItemOptionInfoReq req = new obritia.Game.ChangeItemOptionInfoReq();
        req.iid = iid;
        req.goldOption = gold_option;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CHANGE_ITEM_OPTION_INFO_REQ, MessageId.MessageId.CHANGE_ITEM_OPTION_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_SetUpgradeInfoReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.SetUpgradeInfoReq req = new obritia.Game.SetUpgradeInfoReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.SET_UPGRADE_INFO_REQ, MessageId.MessageId.SET_UPGRADE_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_SetUpgradeReq( RPCContext rpc, ulong iid, bool useGem )
    {
        obritia.Game.SetUpgradeReq req = new obritia.Game.SetUpgradeReq();
        req.iid = iid;
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.SET_UPGRADE_REQ, MessageId.MessageId.SET_UPGRADE_ANS, rpc ) );
    }

    public IEnumerator RPC_ChangeItemOptionReq( RPCContext rpc, ulong iid, bool useGem, bool gold_option = false )
    {
        obritia.Game.ChangeItemOptionReq req = new obritia.Game.ChangeItemOptionReq();
        req.iid = iid;
        req.useGem = useGem;
        req.goldOption = gold_option;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CHANGE_ITEM_OPTION_REQ, MessageId.MessageId.CHANGE_ITEM_OPTION_ANS, rpc ) );
    }

    public IEnumerator RPC_FusionItemInfoReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.FusionItemInfoReq req = new obritia.Game.FusionItemInfoReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.FUSION_ITEM_INFO_REQ, MessageId.MessageId.FUSION_ITEM_INFO_ANS, rpc ) );
    }

    public IEnumerator RPC_FusionItemReq( RPCContext rpc, ulong iid, List<ulong> matiids, bool useGem )
    {
        obritia.Game.FusionItemReq req = new obritia.Game.FusionItemReq();
        req.iid = iid;
        req.matiids.AddRange( matiids );
        req.instantFusion = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.FUSION_ITEM_REQ, MessageId.MessageId.FUSION_ITEM_ANS, rpc ) );
    }

    // 장비착용
    public IEnumerator RPC_WearItemReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.WearItemReq req = new obritia.Game.WearItemReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.WEAR_ITEM_REQ, MessageId.MessageId.WEAR_ITEM_ANS, rpc ) );
    }

    // 장비해제
    public IEnumerator RPC_UnwearItemReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.UnwearItemReq req = new obritia.Game.UnwearItemReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.UNWEAR_ITEM_REQ, MessageId.MessageId.UNWEAR_ITEM_ANS, rpc ) );
    }

    // 룬 장착
    public IEnumerator RPC_EquipRuneReq( RPCContext rpc, uint setNo, uint slotNo, ulong iid )
    {
        obritia.Game.EquipRuneReq req = new obritia.Game.EquipRuneReq();
        req.setNo = setNo;
        req.slotNo = slotNo;
        req.iidItem = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.EQUIP_RUNE_REQ, MessageId.MessageId.EQUIP_RUNE_ANS, rpc ) );
    }

    // 룬 해제
    public IEnumerator RPC_UnequipRuneReq( RPCContext rpc, uint setNo, uint slotNo )
    {
        obritia.Game.UnequipRuneReq req = new obritia.Game.UnequipRuneReq();
        req.setNo = setNo;
        req.slotNo = slotNo;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.UNEQUIP_RUNE_REQ, MessageId.MessageId.UNEQUIP_RUNE_ANS, rpc ) );
    }

    // 룬  재련 분해
    public IEnumerator RPC_BreakRuneReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.BreakRuneReq req = new obritia.Game.BreakRuneReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.BREAK_RUNE_REQ, MessageId.MessageId.BREAK_RUNE_ANS, rpc ) );
    }

    // 룬  합성 정보
    public IEnumerator RPC_FusionRuneInfoReq( RPCContext rpc, ulong iid )
    {
        obritia.Game.FusionRuneInfoReq req = new obritia.Game.FusionRuneInfoReq();
        req.iid = iid;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.FUSION_RUNE_INFO_REQ, MessageId.MessageId.FUSION_RUNE_INFO_ANS, rpc ) );
    }

    // 룬  합성
    public IEnumerator RPC_FusionRuneReq( RPCContext rpc, ulong iid, List<ulong> matiids )
    {
        obritia.Game.FusionRuneReq req = new obritia.Game.FusionRuneReq();
        req.iid = iid;
        req.matiids.AddRange( matiids );

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.FUSION_RUNE_REQ, MessageId.MessageId.FUSION_RUNE_ANS, rpc ) );
    }

    // 룬 제작 리스트
    public IEnumerator RPC_RuneCraftListReq( RPCContext rpc, bool useGem )
    {
        obritia.Game.RuneCraftListReq req = new obritia.Game.RuneCraftListReq();
        req.gemRefresh = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.RUNE_CRAFT_LIST_REQ, MessageId.MessageId.RUNE_CRAFT_LIST_ANS, rpc ) );
    }

    // 룬 제작
    public IEnumerator RPC_RuneCraftReq( RPCContext rpc, uint craftSlotNo, uint openTime, uint itemType )
    {
        obritia.Game.RuneCraftReq req = new obritia.Game.RuneCraftReq();
        req.slotNo = craftSlotNo;
        req.openTime = openTime;
        req.itemType = itemType;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.RUNE_CRAFT_REQ, MessageId.MessageId.RUNE_CRAFT_ANS, rpc ) );
    }

    // 룬 장착 슬롯개수 해제
    public IEnumerator RPC_UnlockRuneSlotReq( RPCContext rpc, uint setNo, uint slotNo, bool useGem )
    {
        obritia.Game.UnlockRuneSlotReq req = new obritia.Game.UnlockRuneSlotReq();
        req.setNo = setNo;
        req.slotNo = slotNo;
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.UNLOCK_RUNE_SLOT_REQ, MessageId.MessageId.UNLOCK_RUNE_SLOT_ANS, rpc ) );
    }

    // 룬세트 변경
    public IEnumerator RPC_ChangeRuneSetReq( RPCContext rpc, uint setNo )
    {
        obritia.Game.ChangeRuneSetReq req = new obritia.Game.ChangeRuneSetReq();
        req.setNo = setNo;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.CHANGE_RUNE_SET_REQ, MessageId.MessageId.CHANGE_RUNE_SET_ANS, rpc ) );
    }

    // 룬 인벤 확장
    public IEnumerator RPC_RuneInvenExpandReq( RPCContext rpc, bool useGem )
    {
        obritia.Game.RuneInvenExpandReq req = new obritia.Game.RuneInvenExpandReq();
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.RUNE_INVEN_EXPAND_REQ, MessageId.MessageId.RUNE_INVEN_EXPAND_ANS, rpc ) );
    }

    public IEnumerator RPC_EnchantAvatarReq( RPCContext rpc, ulong iid, bool useGem )
    {
        obritia.Shop.EnchantAvatarReq req = new obritia.Shop.EnchantAvatarReq();
        req.iid = iid;
        req.useGem = useGem;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.ENCHANT_AVATAR_REQ, MessageId.MessageId.ENCHANT_AVATAR_ANS, rpc ) );
    }

    public IEnumerator RPC_SoloMatchReq( RPCContext rpc, uint waitSec )
    {
        obritia.Game.SoloMatchReq req = new obritia.Game.SoloMatchReq();
        req.waitSec = waitSec;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.SOLO_MATCH_REQ, MessageId.MessageId.SOLO_MATCH_ANS, rpc ) );
    }

    public IEnumerator RPC_KeepStreakReq( RPCContext rpc, uint gemPrice )
    {
        obritia.Game.KeepStreakReq req = new obritia.Game.KeepStreakReq();
        req.gemPrice = gemPrice;

        yield return StartCoroutine( Process_RPC( req, MessageId.MessageId.KEEP_STREAK_REQ, MessageId.MessageId.KEEP_STREAK_ANS, rpc ) );
    }

    /// <summary>
    /// The guild tower RPCs call process_RPC directly, so the rpcDelegate observers are not told
    /// when they finish.
    /// </summary>
    public IEnumerator RPC_GuildTowerInfoReq( RPCContext rpc, obritia.Game.GuildTowerInfoReq.GuildTowerInfoType infoType )
    {
        obritia.Game.GuildTowerInfoReq req = new obritia.Game.GuildTowerInfoReq();
        req.rerun = false;
        req.infoType = infoType;

        yield return StartCoroutine( process_RPC( req, MessageId.MessageId.GUILD_TOWER_INFO_REQ, MessageId.MessageId.GUILD_TOWER_INFO_ANS, rpc, 20f ) );
    }

    public IEnumerator RPC_UpgradeGuildTowerReq( RPCContext rpc, uint floor, uint mat1, uint mat1Count, uint mat2, uint mat2Count, uint mat3, uint mat3Count, uint level )
    {
        obritia.Game.UpgradeGuildTowerReq req = new obritia.Game.UpgradeGuildTowerReq();
        req.floor = floor;
        req.mat1 = mat1;
        req.mat1Count = mat1Count;
        req.mat2 = mat2;
        req.mat2Count = mat2Count;
        req.mat3 = mat3;
        req.mat3Count = mat3Count;
        req.level = level;

        yield return StartCoroutine( process_RPC( req, MessageId.MessageId.UPGRADE_GUILD_TOWER_REQ, MessageId.MessageId.UPGRADE_GUILD_TOWER_ANS, rpc, 20f ) );
    }

    public IEnumerator RPC_RepairGuildTowerReq( RPCContext rpc, uint floor, bool use_gem )
    {
        obritia.Game.RepairGuildTowerReq req = new obritia.Game.RepairGuildTowerReq();
        req.floor = floor;
        req.useGem = use_gem;

        yield return StartCoroutine( process_RPC( req, MessageId.MessageId.REPAIR_GUILD_TOWER_REQ, MessageId.MessageId.REPAIR_GUILD_TOWER_ANS, rpc, 20f ) );
    }

    /// <summary>
    /// Adds an observer for finished Process_RPC exchanges.
    /// </summary>
    public void AddRPCDelegate( RPCDelegate del )
    {
        rpcDelegate += del;
    }

    /// <summary>
    /// Removes an observer added above.
    /// </summary>
    public void RemoveRPCDelegate( RPCDelegate del )
    {
        rpcDelegate -= del;
    }

    /// <summary>
    /// Runs one exchange, then tells every observer the answer id and the finished context, whether
    /// it succeeded, timed out or failed.
    /// </summary>
    private IEnumerator Process_RPC( object req, MessageId.MessageId reqId, MessageId.MessageId ansId, RPCContext ctx, float timeout = 20f )
    {
        yield return StartCoroutine( process_RPC( req, reqId, ansId, ctx, timeout ) );

        if( rpcDelegate != null )
        {
            rpcDelegate( ansId, ctx );
        }
    }

    /// <summary>
    /// Core request and answer. The answer handler is registered before sending. On a send failure
    /// with AutoReconnect it reconnects, logs in, reselects the character and re-enters the room as
    /// needed, then resends. It then waits for the answer, a timeout or a disconnect, and the
    /// answer handler is removed on every path that ends after the wait.
    /// </summary>
    private IEnumerator process_RPC( object req, MessageId.MessageId reqId, MessageId.MessageId ansId, RPCContext ctx, float timeout = 20f )
    {
        ctx._reqId = reqId;
        ctx._ansId = ansId;

        dispatcher_.SetPacketHandler( (ushort)ansId, ctx.Handler );
        Serialize( req );

        if( !sock.SendPacket( (ushort)reqId, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true ) )
        {
            if( !ctx.AutoReconnect )
            {
                ctx._errorCode = RPCContext.RPCError.SOCKET_ERROR;
                yield break;
            }

            // 재접속 후 캐릭터 선택 / 방 재입장이 필요한지 판단
            bool reselectChar = reqId != MessageId.MessageId.CHAR_SELECT_REQ
                             && reqId != MessageId.MessageId.BUY_CLASS_REQ
                             && reqId != MessageId.MessageId.LOGIN_REQ;
            bool reenterRoom = reqId != MessageId.MessageId.ENTER_ROOM_REQ
                            && reqId != MessageId.MessageId.CHAR_LIST_REQ
                            && reqId != MessageId.MessageId.CREATE_CHAR_REQ
                            && reqId != MessageId.MessageId.DELETE_CHAR_REQ
                            && reselectChar;

            // The reconnect uses its own context with auto-reconnect off, so a failure inside it
            // cannot start another reconnect.
            RPCContext reconnectCtx = new RPCContext();
            reconnectCtx.AutoReconnect = false;

            yield return StartCoroutine( RPC_ReconnectAndLogin( reconnectCtx ) );

            ErrorCode userError = ( ErrorCode )reconnectCtx._userErrorCode;
            if( reconnectCtx._errorCode != RPCContext.RPCError.OK )
            {
                ctx._errorCode = reconnectCtx._errorCode;
                dispatcher_.RemovePacketHandler( (ushort)ansId );
                yield break;
            }

            if( userError != ErrorCode.OK )
            {
                ctx._userErrorCode = reconnectCtx._userErrorCode;
                dispatcher_.RemovePacketHandler( (ushort)ansId );
                // A login refused with a user error shows the common error dialog, whose callback
                // opens the character scene.
                ErrorDialog.ShowCommonError( userError, ( db ) =>
                {
                    SceneManager.Instance.OpenCharScene( TorchItemDef.CharClass.All );
                }, null );
                yield break;
            }

            ctx._reconnected = true;

            var charData = JDGameData.GetSelectedCharData();
            if( reselectChar && charData != null )
            {
                reconnectCtx.Clear();
                reconnectCtx.AutoReconnect = false;

                yield return StartCoroutine( RPC_CharSelectReq( reconnectCtx, JDGameData.GetSelectedCharData().charNo ) );

                if( reconnectCtx._errorCode != RPCContext.RPCError.OK || reconnectCtx._userErrorCode != 0 )
                {
                    ctx._errorCode = reconnectCtx._errorCode;
                    ctx._userErrorCode = reconnectCtx._userErrorCode;
                    dispatcher_.RemovePacketHandler( (ushort)ansId );
                    yield break;
                }

                CharSelectAns selectAns = Deserialize<CharSelectAns>( reconnectCtx._ans );
                if( !AccountManager.Instance.SetCharInfo( selectAns ) )
                {
                    ctx._userErrorCode = ( uint )selectAns.errorCode;
                    dispatcher_.RemovePacketHandler( (ushort)ansId );
                    yield break;
                }
            }

            if( reenterRoom && charData != null )
            {
                reconnectCtx.Clear();
                reconnectCtx.AutoReconnect = false;

                yield return StartCoroutine( RPC_EnterRoomReq( reconnectCtx, _roomContext.roomNo_, true, RoomType.NONE, _roomContext.isPublic_, JDConfig.Instance._levelIndex, null ) );

                if( reconnectCtx._errorCode != RPCContext.RPCError.OK || reconnectCtx._userErrorCode != 0 )
                {
                    ctx._errorCode = reconnectCtx._errorCode;
                    ctx._userErrorCode = reconnectCtx._userErrorCode;
                    dispatcher_.RemovePacketHandler( (ushort)ansId );
                    yield break;
                }

                EnterRoomAns enterAns = Deserialize<EnterRoomAns>( reconnectCtx._ans );
                if( enterAns.errorCode != ErrorCode.OK )
                {
                    ctx._userErrorCode = ( uint )enterAns.errorCode;
                    dispatcher_.RemovePacketHandler( (ushort)ansId );
                    yield break;
                }

                // The re-entry answer is applied like a reconnect entry, which also rebuilds UDP.
                Network.Instance.HandleEnterRoomAns( enterAns, true );
            }

            // 재전송
            dispatcher_.SetPacketHandler( (ushort)ansId, ctx.Handler );
            Serialize( req );

            if( !sock.SendPacket( (ushort)reqId, _roomContext.roomNo_, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true ) )
            {
                ctx._errorCode = RPCContext.RPCError.SOCKET_ERROR;
                dispatcher_.RemovePacketHandler( (ushort)ansId );
                yield break;
            }
        }

        // 응답 대기
        float elapsed = 0f;
        while( true )
        {
            // Yields first so Update can dispatch the answer. elapsed uses Time.deltaTime, so the
            // timeout counts scaled game time, and it is checked before disconnects and answers.
            yield return null;

            elapsed += Time.deltaTime;

            if( elapsed >= timeout )
            {
                dispatcher_.RemovePacketHandler( (ushort)ansId );
                ctx._errorCode = RPCContext.RPCError.TIMEOUT;
                yield break;
            }

            if( !IsConnected() )
            {
                dispatcher_.RemovePacketHandler( (ushort)ansId );
                ctx._errorCode = RPCContext.RPCError.SOCKET_ERROR;
                yield break;
            }

            // A non-null answer ends the wait as success, leaving _errorCode as it was.
            if( ctx._ans != null )
            {
                dispatcher_.RemovePacketHandler( (ushort)ansId );
                yield break;
            }
        }
    }
    #endregion RPC

    #region NESTED TYPES
    /// <summary>
    /// Per-player room entry. avatarGrade -1 means no grade is applied when the player spawns.
    /// </summary>
    public class PlayerContext
    {
        public CharacterTotalInfo player;
        public uint teamId;
        public bool ready;
        public int avatarGrade = -1;
    }

    /// <summary>
    /// State of the room the client is in. Clear resets most fields, but it leaves sectionType_,
    /// energyCost_, ticketCost_ and resurrectLimit_ unchanged.
    /// </summary>
    public class RoomContext
    {
        public uint objectId_;
        public uint roomNo_;
        public obritia.Common.SectionType sectionType_;
        public uint hostObjectId_;
        public RoomState state_;
        public bool isPublic_;
        public uint skillSeqNum_;
        public uint energyCost_;
        public uint ticketCost_;
        public List<PlayerContext> players_ = new List<PlayerContext>();
        public List<DeathMatchRecord> deathMatchRecs_ = new List<DeathMatchRecord>();
        public List<TorchRaceContext.eRaceID> uniquePlayerRaceList_ = new List<TorchRaceContext.eRaceID>();
        /// <summary>
        /// Starts at the largest uint until an enter-room answer sets it.
        /// </summary>
        public uint resurrectLimit_ = uint.MaxValue;
        public List<MobInfo> mobInfos_ = new List<MobInfo>();

        /// <summary>
        /// Linear search that returns the first player with the object id, or null.
        /// </summary>
        public PlayerContext GetPlayer( uint objectId )
        {
            foreach( PlayerContext ctx in players_ )
            {
                if( ctx.player.instanceInfo.objectId == objectId )
                {
                    return ctx;
                }
            }

            return null;
        }

        /// <summary>
        /// Removing inside the foreach works because the loop breaks right after, before the
        /// enumerator moves again. It returns null when no player matches.
        /// </summary>
        public PlayerContext RemovePlayer( uint objectId )
        {
            PlayerContext removed = null;
            foreach( PlayerContext ctx in players_ )
            {
                if( ctx.player.instanceInfo.objectId == objectId )
                {
                    players_.Remove( ctx );
                    removed = ctx;
                    break;
                }
            }

            return removed;
        }

        /// <summary>
        /// Leaves the room locally. Zeroing objectId_ and roomNo_ makes every in-room send guard
        /// refuse.
        /// </summary>
        public void Clear()
        {
            objectId_ = 0;
            roomNo_ = 0;
            hostObjectId_ = 0;
            state_ = RoomState.WAITING;
            players_.Clear();
            deathMatchRecs_.Clear();
            isPublic_ = false;
            skillSeqNum_ = 0;
            uniquePlayerRaceList_.Clear();
            mobInfos_.Clear();
        }

        /// <summary>
        /// Starts a new round without removing players: WAITING state and every ready flag cleared.
        /// </summary>
        public void ResetRoom()
        {
            state_ = RoomState.WAITING;
            foreach( PlayerContext ctx in players_ )
            {
                ctx.ready = false;
            }
        }
    }

    /// <summary>
    /// Goal and duration for processRotate.
    /// </summary>
    private class RotateContext
    {
        public float _rotationTime;
        public Quaternion _rotation;
        public Transform _target;
    }

    /// <summary>
    /// Store purchase data copied into ProductBuyReq. Every field starts as an empty string.
    /// </summary>
    public class IAPTransaction
    {
        public string productId = string.Empty;
        public string orderId = string.Empty;
        public string signature = string.Empty;
        public string trid = string.Empty;
        public string originalJson = string.Empty;
    }

    /// <summary>
    /// Views that OnMessage_* handlers notify through AddView registration. Null entries are
    /// skipped at call time.
    /// </summary>
    public interface IRoomHandler
    {
        void handleEnterRoomNoti( EnterRoomNoti noti );
        void handleLeaveRoomNoti( PlayerContext pc, bool isHost );
        void handleReadyGameNoti( ReadyGameNoti noti );
        void handleStartGameNoti( StartGameNoti noti );
        void handleEndGameNoti( EndGameNoti noti );
        void handleLoadSceneCompleteAns( LoadSceneCompleteAns ans );
        void handleLoadSceneCompleteNoti( LoadSceneCompleteNoti noti );
        void handlePingNoti( PingNoti noti );
    }
    #endregion NESTED TYPES
}
