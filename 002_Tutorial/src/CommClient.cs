/*
 * Keeps one persistent connection to the community server for chat, friends, guilds and game
 * invites, and passes server pushes on to the registered UI views. Outgoing traffic goes through
 * Serialize into the shared sendStream_ and then out on the socket. Some messages are sent
 * fire-and-forget by the Send methods; others are RPC coroutines that all end in Process_RPC,
 * which registers a temporary answer handler and polls the RPCContext until it is filled or times
 * out. Update drains incoming packets every frame, and NetDispatcher routes them either to the
 * push handlers registered in Start or to those temporary RPC handlers. Init must run first: it
 * connects and logs in, which also starts the keep-alive loop, and the login answer supplies the
 * server and channel numbers used afterwards. Friend and guild lists are cached here, refreshed by
 * throttled coroutines and patched locally by the Accept, Add and Delete methods, and each change
 * is announced to every view through IUIObject.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using obritia.Common;
using obritia.Game;
using obritia.Comm;
using obritia.MessageId;

/// <summary>
/// Lives on a GameObject kept across scene loads. All polling, dispatch and RPC waiting happen in
/// Update and in coroutines started on this component, so they stop if its GameObject is destroyed.
/// </summary>
public class CommClient : MonoBehaviour
{
	private static CommClient _instance = null;
	/// <summary>
	/// Resolves the singleton lazily: first any CommClient already in the scene, otherwise a new
	/// GameObject named "CommClient" carrying the component. The added component's Awake runs
	/// during AddComponent and already stores _instance, so the second FindObjectOfType only
	/// confirms it.
	/// </summary>
	public static CommClient Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof (CommClient)) as CommClient;
				
				if (_instance == null)
				{
					var go = new GameObject();
					go.AddComponent<CommClient>();
					go.name = "CommClient";
					
					_instance = FindObjectOfType(typeof (CommClient)) as CommClient;
				}
			}

			return _instance;
		}
	}

	/// <summary>
	/// Destroys the whole host GameObject, not just the component, and clears the static reference
	/// so the next Instance access searches or creates again.
	/// </summary>
	public static void DestroyInstance()
	{
		if (null!=_instance)
		{
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}


	///////////////
	
	public enum InviteState
	{
		/// <summary>
		/// Passed to IUIObject.InviteUser: SendInvite when this client sends an invite, RecvInvite
		/// for an incoming one, and RecvAccept or RecvDeny for the answer to an invite this client
		/// sent.
		/// </summary>
		SendInvite = 0,
		RecvInvite = 1,
		RecvAccept = 2,
		RecvDeny = 3,
	}

	/// <summary>
	/// Callback surface for views registered with AddView; every notification loop in this class
	/// calls these members on a snapshot of the registered views.
	/// </summary>
	public interface IUIObject
	{
		void UpdateFriendsList();
		void UpdateGuildMemberList();

		void DisplayMessage(ChatItem chatItem);
		void SelectWhisperTarget(uint csn, string charName, obritia.Common.Lang langId);
		/// <summary>
		/// Only the RecvInvite call passes room, match, ticket and crack values; the other states
		/// rely on the defaults.
		/// </summary>
		void InviteUser(InviteState state, obritia.Common.FriendInfo info = null, uint roomNo = 0, obritia.Game.MatchType matchType = obritia.Game.MatchType.SingleBestScore, uint energyTicket = 0, uint crackIndex = 0, uint crackLevel = 0);
	}

	/// <summary>
	/// Registered views, with no duplicates. Every broadcast iterates a ToArray copy, so a view may
	/// call AddView or RemoveView from inside its callback without breaking the loop.
	/// </summary>
	private List<IUIObject> _uiObjects = new List<IUIObject>();

	public void AddView(IUIObject obj)
	{
		// A view that is already present is ignored, so a view registered twice needs only one
		// RemoveView.
		if(_uiObjects.Contains(obj))
			return;
		
		_uiObjects.Add(obj);

		// Each view's own Equals is asked: .NET's list comparer checks a null item by reference only.
		_uiObjects.RemoveAll(o => o.Equals(null));
	}
	
	/// <summary>
	/// Removes only the given view; destroyed views are pruned only when a new view is added.
	/// </summary>
	public void RemoveView(IUIObject obj)
	{
		if(_uiObjects.Contains(obj))
			_uiObjects.Remove(obj);
	}
	
	/// <summary>
	/// The single socket used for every send, receive and keep-alive; reconnecting closes and
	/// reuses this same object.
	/// </summary>
	private SEPNetClient sock = new SEPNetClient();
	/// <summary>
	/// Set just before a deliberate close and cleared whenever OnConnected runs.
	/// </summary>
	private bool _gracefulClose = false;
	private ushort _port;
	private bool _inited = false;

	private byte[] recvBuffer = new byte[1024];

	private uint _serverNo = 0;
	private uint _channelNo = 0;

	/// <summary>
	/// Signalled by OnConnected when a connect attempt finishes, and polled once per frame by
	/// RPC_Connect. As an AutoResetEvent it resets when a poll finds it set, so each attempt
	/// consumes exactly one signal.
	/// </summary>
	private AutoResetEvent asyncConnectEvent_ = new AutoResetEvent(false);
	/// <summary>
	/// Maps message ids to handlers: the push handlers from Start, any added through
	/// SetPacketHandler, and the temporary answer handlers that Process_RPC registers for each
	/// call.
	/// </summary>
	private NetDispatcher dispatcher_ = new NetDispatcher();
	private MessageSerializer serializer_ = new MessageSerializer();
	/// <summary>
	/// Shared scratch buffer for every outgoing message; Serialize describes how it is reused.
	/// </summary>
	private MemoryStream sendStream_ = new MemoryStream();
	/// <summary>
	/// Set together with _port by SetServerAddress, and unchanged when no server entry is found.
	/// </summary>
	private string _ip = string.Empty;
	
	/// <summary>
	/// Lists from the last successful friend-list answer; null before the first one and after
	/// ChangeChar.
	/// </summary>
	private List<FriendInfo> _friends;
	private List<FriendInfo> _friendsReq;
	private List<GuildInfo> _guildsReq;
	
	/// <summary>
	/// Null when the player has no guild or the guild list has not been loaded.
	/// </summary>
	private List<FriendInfo> _guildMembers;
	/// <summary>
	/// Both timers start at -5 so the first throttled refresh passes at once: at Time.time 0 the
	/// gap is 0 - (-5) = 5, which is not below the 5-second limit.
	/// </summary>
	private float _lastFriendListUpdateTime = -5.0f;
	private float _lastGuildMemberListUpdateTime = -5.0f;

	private uint _maxFriendCount = 0;
	private uint _maxGuildCount = 0;
	
	private uint _guildRankDeathMatch = 0;
	private uint _guildRankBossRaid = 0;

	/// <summary>
	/// AddMessage raises these for the matching chat type when setDirty is true; they are cleared
	/// only through the public setters.
	/// </summary>
	private bool _chatChannelDirty = false;
	private bool _chatWhisperDirty = false;
	private bool _chatPartyDirty = false;
	private bool _chatGuildDirty = false;
	private bool _requestDirty = false;

	/// <summary>
	/// Guards Process_KeepAlive so that only one loop runs. To restart the loop this flag must be
	/// cleared first, as RPC_Connect and StopKeepAlive do.
	/// </summary>
	private bool _keepAlive = false;
	
	/// <summary>
	/// One stored chat line. chatType is the kind of message and tabType is set separately, which
	/// lets AddSystemMessage post a SYSTEM line under the GUILD or CHANNEL tab.
	/// </summary>
	public class ChatItem
	{
		public obritia.Comm.ChatType chatType;
		public obritia.Comm.ChatType tabType;
		public uint csn;
		public string sender;
		public string msg;
		public bool error;
		public obritia.Common.Lang langId;
	}
	
	public class WhisperTarget
	{
		public uint csn;
		public string charName;
		public obritia.Common.Lang langId;
	}

	/// <summary>
	/// Oldest first. AddMessage trims it from the front, so after every call it holds at most 99
	/// items.
	/// </summary>
	private List<ChatItem> _chattings = new List<ChatItem>();
	/// <summary>
	/// Ordered by last use with the most recent at the end; each csn appears at most once.
	/// </summary>
	private List<WhisperTarget> _whisperTargets = new List<WhisperTarget>();
	
	public uint ChannelNo { get { return _channelNo; } }
	
	public bool ChatChannelDirty { get { return _chatChannelDirty; } set { _chatChannelDirty = value; } }
	public bool ChatWhisperDirty { get { return _chatWhisperDirty; } set { _chatWhisperDirty = value; } }
	public bool ChatPartyDirty { get { return _chatPartyDirty; } set { _chatPartyDirty = value; } }
	public bool ChatGuildDirty { get { return _chatGuildDirty; } set { _chatGuildDirty = value; } }
	public bool RequestDirty { get { return _requestDirty; } set { _requestDirty = value; } }
	
	/// <summary>
	/// Encodes server and channel as one display number, (serverNo - 1) * 100 + channelNo, so
	/// server 2 with channel 5 gives "105". Returns empty while either number is 0, for example
	/// before login has set them.
	/// </summary>
	public string GetChannelName()
	{
		if (_serverNo == 0 || _channelNo == 0)
		{
			return string.Empty;
		}

		return ( ((_serverNo-1) * 100) + _channelNo ).ToString();
	}

	/// <summary>
	/// Inverse of GetChannelName: "105" gives serverNo 105 / 100 + 1 = 2 and channelNo 105 % 100 =
	/// 5. Text that fails to parse leaves the value at 0 and, like "0" itself, returns false with
	/// both outputs set to 0.
	/// </summary>
	public static bool ParseChannelName(string name, out uint serverNo, out uint channelNo)
	{
		uint channelName = 0;
		uint.TryParse(name, out channelName);

		if (channelName == 0)
		{
			serverNo = 0;
			channelNo = 0;
			return false;
		}

		serverNo = channelName / 100 + 1;
		channelNo = channelName % 100;
		return true;
	}
	
	public uint GetServerNo() { return _serverNo; }

	/// <summary>
	/// Only stores the two numbers and sends nothing; later sends and RPC headers use the new
	/// _channelNo.
	/// </summary>
	public void SetChannel(uint serverNo, uint channelNo)
	{
		_serverNo = serverNo;
		_channelNo = channelNo;
	}
	
	public SEPNetClient GetSocket()
	{
		return sock;
	}

	/// <summary>
	/// Rewinds the shared stream and writes the message from the start without truncating it, so
	/// only bytes 0 to Position belong to this message. Every send passes GetBuffer with Position
	/// cast to ushort as the length. Because the stream is shared, nothing may serialize again
	/// between this call and the SendPacket that reads it.
	/// </summary>
	private void Serialize(object req)
	{
		sendStream_.Position = 0;
		serializer_.Serialize(sendStream_, req);
	}
	
	/// <summary>
	/// Reads a T from the current position of s; the as cast turns a result of another type into
	/// null instead of throwing.
	/// </summary>
	public T Deserialize<T>(MemoryStream s) where T : class
	{
		return serializer_.Deserialize(s, null, typeof(T)) as T;
	}
	
	/// <summary>
	/// Registers this component as the singleton even when Instance was never called, and keeps it
	/// alive across scene loads. The timer and limit resets repeat the field initializers.
	/// </summary>
	private void Awake()
	{
		_instance = this;
		
		_lastFriendListUpdateTime = -5.0f;
		_lastGuildMemberListUpdateTime = -5.0f;

		_maxFriendCount = 0;
		_maxGuildCount = 0;

		DontDestroyOnLoad(transform.gameObject);
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// Push handler for server chat lines. durationMs is converted to seconds, so 5000 becomes 5.0,
	/// and setDirty is true so the unread flag of the matching tab is raised.
	/// </summary>
	private void OnMessage_ChatNoti(MemoryStream s)
	{
		ChatNoti noti = Deserialize<ChatNoti>(s);

		Instance.AddMessage(noti.category, noti.csn, noti.charName, noti.message, noti.langId, noti.durationMs / 1000.0f, false, true);
	}
	
	private void OnMessage_ChatNewsNoti(MemoryStream s)
	{
		ChatNewsNoti noti = Deserialize<ChatNewsNoti>(s);

		Instance.AddNewsMessage(noti);
	}
	
	/// <summary>
	/// A successful answer adds nothing to the chat log; only a failure is shown, as an error line.
	/// </summary>
	private void OnMessage_ChatAns(MemoryStream s)
	{
		ChatAns chatAns = Deserialize<ChatAns>(s);

		if (chatAns.errorCode == ErrorCode.SUCCESS)
			return;

		Instance.AddErrorMessage(chatAns.errorCode);
	}
	
	/// <summary>
	/// Handles an invitation from another player. The invite is declined automatically, with
	/// INVITE_CHAR_DENIAL sent back to the sender, while the loading screen is up, during PVP, PVE
	/// or single normal play, or when game invites are turned off in settings. Otherwise every view
	/// gets RecvInvite with the sender and the room details.
	/// </summary>
	private void OnMessage_InviteCharReq(MemoryStream s)
	{
		InviteCharReq inviteCharReq = Deserialize<InviteCharReq>(s);
		
		if (
			TorchLoadingManager.Instance.IsShow()
			|| JDConfig.Instance.IsPVP()
			|| JDConfig.Instance.IsPVE()
			|| JDConfig.Instance.IsSingleNormal()
			|| PridaRix.JDGameData.Settings_GameInvite == false
		)
		{
			SendInviteCharNoti(inviteCharReq.senderCsn, inviteCharReq.senderServerNo, ErrorCode.INVITE_CHAR_DENIAL, false);
			return;
		}
		
		// The FriendInfo is built from the request alone, because the sender does not have to be
		// in the friend or guild list.
		FriendInfo info = new FriendInfo();
		info.csn = inviteCharReq.senderCsn;
		info.charName = inviteCharReq.senderName;
		info.langId = inviteCharReq.langId;
		info.gameServerNo = inviteCharReq.senderServerNo;
		info.gameType = inviteCharReq.gameType;

		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.InviteUser(InviteState.RecvInvite, info, inviteCharReq.roomNo, (obritia.Game.MatchType)inviteCharReq.matchType, inviteCharReq.energyTicket, inviteCharReq.crackIndex, inviteCharReq.crackLevel);
		}
	}
	
	/// <summary>
	/// Answer to an invite this client sent. The target is looked up in the friend list, then in
	/// the guild list, and otherwise represented by a FriendInfo carrying only its csn, so views
	/// always receive a non-null info.
	/// </summary>
	private void OnMessage_InviteCharNoti(MemoryStream s)
	{
		InviteCharNoti inviteCharNoti = Deserialize<InviteCharNoti>(s);
		
		FriendInfo info = GetFriendInfo(inviteCharNoti.targetCsn);
		if (info == null)
		{
			info = GetGuildMemberInfo(inviteCharNoti.targetCsn);
			
			if (info == null)
			{
				info = new FriendInfo();
				info.csn = inviteCharNoti.targetCsn;
			}
		}
		
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.InviteUser((inviteCharNoti.accept == true) ? InviteState.RecvAccept : InviteState.RecvDeny, info);
		}
	}

	/// <summary>
	/// Starts a connect to the current _ip and _port and returns false only if the attempt could
	/// not start. The outcome is reported later through OnConnected.
	/// </summary>
	bool AsyncConnect()
	{
		if (!sock.AsyncConnect(_ip, _port, new SEPNetClient.OnConnected(OnConnected), null))
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Sets _gracefulClose before closing the socket; the flag stays set until OnConnected next
	/// runs.
	/// </summary>
	public void GracefulClose()
	{
		_gracefulClose = true;
		sock.Close();
	}
	
	/// <summary>
	/// Registers the push handlers before the first Update can dispatch. Answer ids are not
	/// registered here because Process_RPC installs them for each call.
	/// </summary>
	private void Start()
	{
		dispatcher_.SetPacketHandler((ushort)obritia.MessageId.MessageId.COMM_CHAT_NOTI, OnMessage_ChatNoti);
		dispatcher_.SetPacketHandler((ushort)obritia.MessageId.MessageId.COMM_CHAT_NEWS_NOTI, OnMessage_ChatNewsNoti);
		dispatcher_.SetPacketHandler((ushort)obritia.MessageId.MessageId.COMM_CHAT_ANS, OnMessage_ChatAns);
		dispatcher_.SetPacketHandler((ushort)obritia.MessageId.MessageId.COMM_INVITE_CHAR_REQ, OnMessage_InviteCharReq);
		dispatcher_.SetPacketHandler((ushort)obritia.MessageId.MessageId.COMM_INVITE_CHAR_NOTI, OnMessage_InviteCharNoti);
	}

	/// <summary>
	/// Lets other code handle further message ids on the same dispatcher. A handler set this way
	/// for an id that an RPC also answers on is removed when that RPC finishes, because Process_RPC
	/// removes handlers by id.
	/// </summary>
	public void SetPacketHandler(MessageId msgId, NetDispatcher.OnPacket handler)
	{
		dispatcher_.SetPacketHandler((ushort)msgId, handler);
	}

	public void RemovePacketHandler(MessageId msgId)
	{
		dispatcher_.RemovePacketHandler((ushort)msgId);
	}

	///////////////

	public void Init()
	{
		// Returns at once while the coroutine connects and logs in, so IsInited turns true
		// immediately and not when the login succeeds.
		StartCoroutine(processInitCommClient());
	}

	/// <summary>
	/// The login requests server 0 and channel 0, and RPC_ConnectAndLoginReq then stores the server
	/// and channel from the answer. The friend list is loaded afterwards with showError false, and
	/// it is requested even when the login failed.
	/// </summary>
	IEnumerator processInitCommClient()
	{
		_inited = true;

		SetServerAddress(0);

		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(RPC_ConnectAndLoginReq(rpc, 0, 0));
		
		yield return StartCoroutine(Process_UpdateFriendsList(false));
	}
	
	public bool IsInited() { return _inited; }
	/// <summary>
	/// Call after the player switches character. It clears the cached friend, request and guild
	/// data and the local guild info, then asks the server to switch. Setting both timers to 0
	/// rather than -5 means the friend refresh at the end of processChangeChar is skipped while
	/// Time.time is below 5.
	/// </summary>
	public void ChangeChar()
	{
		PridaRix.JDGameData.SetGuildInfo(null, null);

		_friends = null;
		_friendsReq = null;
		_guildsReq = null;
		
		_guildMembers = null;
		
		_lastFriendListUpdateTime = 0;
		_lastGuildMemberListUpdateTime = 0;

		_maxFriendCount = 0;
		_maxGuildCount = 0;

		StartCoroutine(processChangeChar());
	}
	
	/// <summary>
	/// Sends the current channel with the request and closes the connection gracefully on a
	/// transport failure or a non-success answer. On success only the channel is replaced from the
	/// answer, the guild info is stored, and the friend list is reloaded with errors shown.
	/// </summary>
	IEnumerator processChangeChar()
	{
		RPCContext rpc = new RPCContext();
		
		TorchSpinner.Instance.ShowSpinner(true);
		yield return StartCoroutine(RPC_ChangeCharReq(rpc, Instance.ChannelNo));
		TorchSpinner.Instance.ShowSpinner(false);
		
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			GracefulClose();
			yield break;
		}
		
		CommChangeCharAns ans = Deserialize<CommChangeCharAns>(rpc._ans);
		if (ans.errorCode != ErrorCode.SUCCESS)
		{
			GracefulClose();
			yield break;
		}
		
		Instance.SetChannel(Instance.GetServerNo(), ans.channelNo);
		PridaRix.JDGameData.SetGuildInfo(ans.guildInfo, ans.guildMemberInfo);
		
		yield return StartCoroutine(Process_UpdateFriendsList(true));
	}

	/// <summary>
	/// Runs when a connect attempt ends, whether or not it succeeded; RPC_Connect judges success
	/// afterwards through sock.IsConnected.
	/// </summary>
	void OnConnected(SocketError errorCode)
	{
		_gracefulClose = false;
		
		asyncConnectEvent_.Set();
	}

	/// <summary>
	/// Idle keep-alive loop. It wakes about every 3 real seconds and sends a keep-alive RPC once 10
	/// seconds or more have passed since the last send or the last receive; if that RPC fails, the
	/// socket is closed. Both timestamps are reset at the start so that stale times from an earlier
	/// connection do not trigger an immediate ping.
	/// </summary>
	IEnumerator Process_KeepAlive()
	{
		if (_keepAlive)
		{
			yield break;
		}

		_keepAlive = true;

		sock.SetLastSendTime();
		sock.SetLastRecvTime();

		while (true)
		{
			float deltaTime = 0;
			while (deltaTime < 3.0f)
			{
				yield return null;
				// Dividing by timeScale turns scaled frame time back into real time, so a slowed
				// game still pings on schedule: at timeScale 0.5 a 0.016 s frame reports 0.008,
				// which becomes 0.016 again.
				deltaTime += Time.deltaTime / Time.timeScale;
			}

			System.TimeSpan sendDelta = System.DateTime.Now - sock.GetLastSendTime();
			System.TimeSpan recvDelta = System.DateTime.Now - sock.GetLastRecvTime();
			// Either gap alone is enough: a last send 12 s ago with a last receive 2 s ago still
			// triggers the request.
			if (sendDelta.TotalSeconds >= 10 || recvDelta.TotalSeconds >= 10)
			{
				RPCContext rpc = new RPCContext();
				yield return StartCoroutine(RPC_KeepAliveReq(rpc));
				
				if (rpc._errorCode != RPCContext.RPCError.OK)
				{
					sock.Close();
				}
			}
		}
	}

	void OnClosed()
	{
		if (_gracefulClose == false)
		{
		}
	}
	
	/// <summary>
	/// Drains every queued packet each frame, not just one. Position is rewound before dispatch so
	/// each handler reads its message from the start. Nothing is read while the socket reports that
	/// it is disconnected.
	/// </summary>
	void Update()
	{
		if (sock.IsConnected() == false)
			return;
		
		ushort msgId;
		
		MemoryStream data = null;
		for (msgId = 0; (data = sock.RecvPacket(ref msgId)) != null; )
		{
			data.Position = 0;
			
			dispatcher_.Dispatch(msgId, data);
		}
	}
	
	public bool IsConnected()
	{
		return sock.IsConnected();
	}
	
	/// <summary>
	/// Reports room type, game server, invite setting and level. Returns false without sending when
	/// disconnected, when no character is selected or when the game server info is missing;
	/// otherwise returns the result of SendPacket. This message carries channel 0 in its header,
	/// whereas RPCs carry _channelNo.
	/// </summary>
	public bool SendSetOnlineStateReq()
	{
		if (sock.IsConnected() == false)
			return false;
		
		obritia.Game.JDSaveData_v1.PerCharData charData = PridaRix.JDGameData.GetSelectedCharData();
		if (charData == null)
			return false;

		if(Network.Instance.ServerInfo == null)
			return false;

		SetOnlineStateReq req = new SetOnlineStateReq();
		req.roomType = (uint)JDConfig.Instance._roomType;
		req.serverNo = Network.Instance.ServerInfo.serverNo;
		req.availGameInvite = PridaRix.JDGameData.Settings_GameInvite;
		req.level = PridaRix.JDGameData.Level;
		Serialize(req);
		
		return sock.SendPacket((ushort)obritia.MessageId.MessageId.COMM_SET_ONLINE_STATE_REQ, 0, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true);
	}
	
	/// <summary>
	/// Fire-and-forget invite to one friend; the reply arrives later as COMM_INVITE_CHAR_NOTI.
	/// matchType is filled only for DeathMatch and PVPTeam rooms and the crack fields only for
	/// Crack rooms, so other room types send their defaults.
	/// </summary>
	public bool SendInviteCharReq(FriendInfo friendInfo, InviteCharReq.InviteType inviteType)
	{
		if (sock.IsConnected() == false)
			return false;
		
		InviteCharReq req = new InviteCharReq();
		req.inviteType = inviteType;
		req.senderCsn = PridaRix.JDGameData.GetSelCharNo();
		req.senderName = PridaRix.JDGameData.Name;
		req.langId = ObjectManager.Instance.GetLocalPCController()._info.simpleInfo.langId;
		req.senderServerNo = Network.Instance.ServerInfo.serverNo;
		req.targetCsn = friendInfo.csn;
		req.gameType = (uint)JDConfig.Instance._roomType;
		req.roomNo = Network.Instance._roomContext.roomNo_;
		req.senderGsn = PridaRix.JDGameData.IsGuildMember() ? PridaRix.JDGameData.GetGuildInfo().gsn : 0;

		if (JDConfig.Instance._roomType == RoomType.DeathMatch)
			req.matchType = (uint)DeathMatchContext.Instance.MatchType;

		if (JDConfig.Instance._roomType == RoomType.PVPTeam)
			req.matchType = (uint)DeathMatchContext.Instance.MatchType;

		if (JDConfig.Instance._roomType == RoomType.Crack)
		{
			req.crackIndex = JDConfig.Instance._levelIndex;
			req.crackLevel = SceneManager.Instance.CrackLevel;
		}
		
		// PVP rooms carry the ticket cost and every other room carries the energy cost.
		req.energyTicket = ( JDConfig.Instance.IsPVP() ) ? Network.Instance._roomContext.ticketCost_ : Network.Instance._roomContext.energyCost_;
		
		Serialize(req);

		// Views are told SendInvite before the packet goes out, so they are told even when
		// SendPacket then returns false. The request is already serialized at this point, so no
		// view callback may send through this client before the SendPacket below.
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.InviteUser(InviteState.SendInvite, friendInfo);
		}
		
		return sock.SendPacket((ushort)obritia.MessageId.MessageId.COMM_INVITE_CHAR_REQ, 0, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true);
	}
	
	/// <summary>
	/// Answer to a received invite: the sender fields repeat the inviter's values, and targetCsn is
	/// the local selected character.
	/// </summary>
	public bool SendInviteCharNoti(uint senderCsn, uint senderServerNo, ErrorCode errorCode, bool accept)
	{
		if (sock.IsConnected() == false)
			return false;
		
		InviteCharNoti noti = new InviteCharNoti();
		noti.accept = accept;
		noti.errorCode = errorCode;
		noti.senderCsn = senderCsn;
		noti.senderServerNo = senderServerNo;
		noti.targetCsn = PridaRix.JDGameData.GetSelCharNo();
		Serialize(noti);
		
		return sock.SendPacket((ushort)obritia.MessageId.MessageId.COMM_INVITE_CHAR_NOTI, 0, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true);
	}
	
	/// <summary>
	/// Needs a connection, an assigned channel and a selected character, and returns false
	/// otherwise. The message is filtered by ScreenYok before any branch, so every route sends the
	/// filtered text.
	/// </summary>
	public bool SendChatReq(string message, obritia.Comm.ChatType chatType, uint targetCsn = 0)
	{
		if (sock.IsConnected() == false)
			return false;

		if (_channelNo == 0)
			return false;
			
		obritia.Game.JDSaveData_v1.PerCharData charData = PridaRix.JDGameData.GetSelectedCharData();
		if (charData == null)
			return false;

		message = YokTable.Instance.ScreenYok(message);

		// GUILD and PRIVATE messages go as ChatReq2 with channel 0 in the header; only PRIVATE
		// sets targetCsn, and GUILD leaves it unset.
		if (chatType == ChatType.GUILD || chatType == ChatType.PRIVATE)
		{
			ChatReq2 req = new ChatReq2();
			req.category = chatType;
			req.message = message;
			
			if (chatType == ChatType.PRIVATE)
				req.targetCsn = targetCsn;

			Serialize(req);
			return sock.SendPacket((ushort)obritia.MessageId.MessageId.COMM_CHAT_REQ_2, 0, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true);
		}
		else if (chatType == ChatType.PARTY)
		{
			// Party chat is not sent on this socket; it goes through Network.Instance.
			return Network.Instance.SendChatReq(message);
		}
		else
		{
			// Every other type, CHANNEL for example, goes as ChatReq tagged with the current
			// _channelNo.
			ChatReq req = new ChatReq();
			req.message = message;
			req.category = chatType;
			
			Serialize(req);
			return sock.SendPacket((ushort)obritia.MessageId.MessageId.COMM_CHAT_REQ, _channelNo, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, true);
		}
	}
	
	/// <summary>
	/// Returns the live cached list, not a copy, or null before the first successful load; changes
	/// made by callers alter this client's cache.
	/// </summary>
	public List<FriendInfo> GetFriendsList()
	{
		return _friends;
	}

	public List<FriendInfo> GetFriendsReqList()
	{
		return _friendsReq;
	}
	
	public uint GetMaxFriendCount() { return _maxFriendCount; }

	public List<GuildInfo> GetGuildsReqList()
	{
		return _guildsReq;
	}
	
	/// <summary>
	/// Drops the cached guild requests until the next friend-list answer fills them again.
	/// </summary>
	public void ClearGuildsReqList()
	{
		_guildsReq = null;
	}
	
	public List<FriendInfo> GetGuildMemberList()
	{
		return _guildMembers;
	}

	public uint GetMaxGuildCount() { return _maxGuildCount; }
	
	public uint GetGuildDeathMatchRank() { return _guildRankDeathMatch; }
	
	public uint GetGuildBossRaidRank() { return _guildRankBossRaid; }

	public float LastFriendListUpdateTime { get { return _lastFriendListUpdateTime; } }

	/// <summary>
	/// Returns the first member whose authLevel is exactly "M", or null when the list is not loaded
	/// or nothing matches. GetGuildViceMasterInfo does the same for "V".
	/// </summary>
	public FriendInfo GetGuildMasterInfo()
	{
		if (_guildMembers == null)
			return null;
		
		foreach (var fi in _guildMembers)
		{
			if (fi.guildMemberInfo.authLevel.Equals("M"))
				return fi;
		}
		
		return null;
	}

	public FriendInfo GetGuildViceMasterInfo()
	{
		if (_guildMembers == null)
			return null;
		
		foreach (var fi in _guildMembers)
		{
			if (fi.guildMemberInfo.authLevel.Equals("V"))
				return fi;
		}
		
		return null;
	}
	
	/// <summary>
	/// Linear search by csn; returns null when the list is not loaded or has no match.
	/// GetGuildMemberInfo searches the guild list the same way.
	/// </summary>
	public FriendInfo GetFriendInfo(uint csn)
	{
		if (_friends == null)
			return null;
		
		foreach (var fi in _friends)
		{
			if (fi.csn == csn)
				return fi;
		}
		
		return null;
	}

	public FriendInfo GetGuildMemberInfo(uint csn)
	{
		if (_guildMembers == null)
			return null;

		foreach (var fi in _guildMembers)
		{
			if (fi.csn == csn)
				return fi;
		}
		
		return null;
	}
	
	/// <summary>
	/// Refreshes friends first, then guild members only when the player has guild info. Each step
	/// keeps its own throttle, so either one may return without sending a request.
	/// </summary>
	public IEnumerator Process_UpdateFriendGuildList()
	{
		yield return StartCoroutine(Instance.Process_UpdateFriendsList());

		if(PridaRix.JDGameData.GetGuildInfo() != null)
			yield return StartCoroutine(Instance.Process_UpdateGuildMemberList());
	}

	/// <summary>
	/// Requests the friend list at most once per 5 seconds of game time, counted from the last
	/// successful answer: a call at Time.time 12 after a load at 9 returns at once. The spinner
	/// covers only the request. showError controls the dialogs for socket errors and timeouts, and
	/// any other RPC error is passed over silently.
	/// </summary>
	public IEnumerator Process_UpdateFriendsList(bool showError = true)
	{
		if ((Time.time - _lastFriendListUpdateTime) < 5.0f)
			yield break;
		
		RPCContext rpc = new RPCContext();
		
		TorchSpinner.Instance.ShowSpinner(true);
		yield return StartCoroutine(RPC_GetFriendsListReq(rpc));
		TorchSpinner.Instance.ShowSpinner(false);
		
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			HandleGetFriendsListAns(Deserialize<GetFriendsListAns>(rpc._ans));
			break;
			
		case RPCContext.RPCError.SOCKET_ERROR:
			if (showError)
			{
				ErrorDialog.ShowConnectionFailed();
			}
			break;
			
		case RPCContext.RPCError.TIMEOUT:
			if (showError)
			{
				ErrorDialog.ShowRequestFailed();
			}
			break;
		}
	}

	/// <summary>
	/// Throttled to once per second and skipped for players without a guild. A nonzero user error
	/// code ends the refresh quietly, and any RPC error other than OK goes to
	/// ErrorDialog.CheckDefaultError. The spinner is hidden on every path once the request has been
	/// made.
	/// </summary>
	public IEnumerator Process_UpdateGuildMemberList()
	{
		if ((Time.time - _lastGuildMemberListUpdateTime) < 1)
			yield break;
		
		if (PridaRix.JDGameData.IsGuildMember() == false)
			yield break;
		
		RPCContext rpc = new RPCContext();
		
		TorchSpinner.Instance.ShowSpinner(true);
		yield return StartCoroutine(RPC_GetGuildMemberListReq(rpc, PridaRix.JDGameData.GetGuildInfo().gsn));

		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0)
			{
				TorchSpinner.Instance.ShowSpinner(false);
				yield break;
			}
			
			HandleGetGuildMemberListAns(Deserialize<GetGuildMemberListAns>(rpc._ans));
			break;
			
		default:
			ErrorDialog.CheckDefaultError(rpc._errorCode);
			break;
		}

		TorchSpinner.Instance.ShowSpinner(false);
	}

	/// <summary>
	/// A failed answer changes nothing and does not stamp the time, so the next refresh is not
	/// throttled. On success the three lists are replaced by those in the answer, FriendPoint and
	/// the friend limit are updated, and then every view and the notifier are told.
	/// </summary>
	void HandleGetFriendsListAns(GetFriendsListAns ans)
	{
		if (ans.errorCode != ErrorCode.SUCCESS)
		{
			return;
		}

		_lastFriendListUpdateTime = Time.time;
		_friends = ans.friends;
		_friendsReq = ans.friendsReq;
		_guildsReq = ans.guildsReq;
		PridaRix.JDGameData.FriendPoint = ans.friendPoint;
		_maxFriendCount = ans.maxFriendCount;

		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateFriendsList();
		}
		
		RalraTialageController.UpdateNotify();
	}

	/// <summary>
	/// Accepts SUCCESS and NO_GUILD, and both stamp the time. The member list is kept only if it
	/// contains the local character; NO_GUILD, or a list without the local character, clears the
	/// members and the local guild info. Views are notified in either case.
	/// </summary>
	void HandleGetGuildMemberListAns(GetGuildMemberListAns ans)
	{
		bool isMine = false;

		if (ans.errorCode != ErrorCode.SUCCESS && ans.errorCode != ErrorCode.NO_GUILD)
		{
			return;
		}
		
		_lastGuildMemberListUpdateTime = Time.time;

		if (ans.errorCode == ErrorCode.NO_GUILD)
		{
			isMine = false;
		}
		else
		{
			foreach (FriendInfo fi in ans.members)
			{
				if (fi.csn == PridaRix.JDGameData.GetSelCharNo())
				{
					isMine = true;
					break;
				}
			}
		}
		
		if (isMine == true)
		{
			_guildMembers = ans.members;
			_guildRankDeathMatch = ans.dmGuildRank;
			_guildRankBossRaid = ans.brGuildRank;
			_maxGuildCount = ans.maxMemberCount;

			// Refreshes the local guild member record from the matching entry, so a change such as
			// a new authLevel reaches the stored guild info. Nothing is updated when no local
			// record exists yet.
			GuildMemberInfo gmi = PridaRix.JDGameData.GetGuildMemberInfo();
			if (gmi != null)
			{
				foreach (FriendInfo fi in ans.members)
				{
					if (fi.guildMemberInfo.csn == gmi.csn)
					{
						PridaRix.JDGameData.SetGuildInfo(ans.guildInfo, fi.guildMemberInfo);
						
						break;
					}
				}
			}
		}
		else
		{
			_guildMembers = null;
			PridaRix.JDGameData.SetGuildInfo(null, null);
		}
		
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateGuildMemberList();
		}
	}

	/// <summary>
	/// Local update only; nothing is sent. An accepted request moves into the friend list and a
	/// declined one is simply removed. The request list must be loaded, and the friend list must
	/// also be loaded when the request is accepted.
	/// </summary>
	public void AcceptFriend(FriendInfo info, bool isAccept)
	{
		if (isAccept == true)
		{
			_friends.Add(info);
		}
		
		_friendsReq.Remove(info);
		
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateFriendsList();
		}
		
		RalraTialageController.UpdateNotify();
	}

	/// <summary>
	/// Local update only. On accept, the local character is added as a guild member with authLevel
	/// "N" and 0 points, and the list is created if needed. The request leaves the cached guild
	/// request list either way, so that list must be loaded.
	/// </summary>
	public void AcceptInviteGuild(GuildInfo guildReqInfo, bool isAccept)
	{
		if (isAccept == true)
		{
			FriendInfo newInfo = new FriendInfo();
			newInfo.charName = PridaRix.JDGameData.Name;
			newInfo.classType = PridaRix.JDGameData.GetSelCharClassType();
			newInfo.csn = PridaRix.JDGameData.GetSelCharNo();
			newInfo.gameType = 0;
			newInfo.online = true;
			
			newInfo.guildMemberInfo = new GuildMemberInfo();
			newInfo.guildMemberInfo.gsn = guildReqInfo.gsn;
			newInfo.guildMemberInfo.csn = newInfo.csn;
			newInfo.guildMemberInfo.authLevel = "N";
			newInfo.guildMemberInfo.point = 0;
			
			if (_guildMembers == null)
			{
				_guildMembers = new List<FriendInfo>();
			}
			
			_guildMembers.Add(newInfo);
		}
		
		_guildsReq.Remove(guildReqInfo);
		
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateGuildMemberList();
		}
		
		RalraTialageController.UpdateNotify();
	}

	/// <summary>
	/// Local removal followed by a view refresh; requires a loaded friend list.
	/// </summary>
	public void DeleteFriend(FriendInfo info)
	{
		_friends.Remove(info);
		
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateFriendsList();
		}
	}

	/// <summary>
	/// Creates the list if needed, so this works before any guild list has loaded.
	/// </summary>
	public void AddGuildMember(FriendInfo info)
	{
		if (_guildMembers == null)
		{
			_guildMembers = new List<FriendInfo>();
		}
		
		_guildMembers.Add(info);
		
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateGuildMemberList();
		}
	}

	/// <summary>
	/// Does nothing when no list is loaded.
	/// </summary>
	public void DeleteGuildMember(FriendInfo info)
	{
		if (_guildMembers == null)
			return;
		
		_guildMembers.Remove(info);

		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateGuildMemberList();
		}
	}
	
	/// <summary>
	/// Clears the cached members and tells the views, without touching the stored guild info.
	/// </summary>
	public void ClearGuildMemberList()
	{
		_guildMembers = null;

		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.UpdateGuildMemberList();
		}
	}

	/// <summary>
	/// Turns a server news push into a localized SYSTEM chat line. When itemType is above 0 the
	/// item's colored name is built first, and an item missing from the table drops the whole news
	/// item. Each news type picks its own template and format arguments, and the result is then
	/// filtered by language.
	/// </summary>
	public void AddNewsMessage(ChatNewsNoti noti)
	{
		string noticeMsg = string.Empty;
		string noticeTemplate = string.Empty;

		string strName = string.Empty;

		TorchItemDef.ItemData itemData = null;
		if (noti.itemType > 0)
		{
			itemData = PridaRix.JDItemTable.GetItemData(noti.itemType);
			if (itemData == null)
				return;

			strName = TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, default(ItemStatus), 1, false);
		}

		switch (noti.newsType)
		{
		case ChatNewsNoti.NewsType.GACHA_EPIC_SELF:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_gacha_epic");
			noticeMsg = string.Format(noticeTemplate, noti.charName, strName);
			break;
			
		case ChatNewsNoti.NewsType.GACHA_EPIC_GUILD:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_gacha_epic_mail");
			noticeMsg = string.Format(noticeTemplate, noti.charName, strName);
			break;

		case ChatNewsNoti.NewsType.CRACK_FOUND:
			{
				// Starts from the generic name. If a key such as "STD_CRACK_3" exists for argUint
				// 3, its text formatted with arg2Uint is used instead.
				string crackGradeName = TorchStringTable.Instance.GetString("Campaign_Crack");
				
				string keyName = "STD_CRACK_" + noti.argUint.ToString();
				if (TorchStringTable.Instance.ContainsKey(keyName))
					crackGradeName = string.Format(TorchStringTable.Instance.GetString(keyName), noti.arg2Uint);

				noticeTemplate = TorchStringTable.Instance.GetString("chat_news_crack_found");
				noticeMsg = string.Format(noticeTemplate, noti.charName, crackGradeName);
			}
			break;

		case ChatNewsNoti.NewsType.CRAFT_EPIC:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_craft_epic");
			noticeMsg = string.Format(noticeTemplate, noti.charName, strName);
			break;

		case ChatNewsNoti.NewsType.ENCHANT_EPIC:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_enchant_epic");
			// Enchant news passes argUint as a third format argument.
			noticeMsg = string.Format(noticeTemplate, noti.charName, strName, noti.argUint);
			break;

		case ChatNewsNoti.NewsType.IDENTIFY_EPIC:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_identify_epic");
			noticeMsg = string.Format(noticeTemplate, noti.charName, strName);
			break;

		case ChatNewsNoti.NewsType.JOIN_GUILD:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_join_guild");
			noticeMsg = string.Format(noticeTemplate, noti.charName);
			break;

		case ChatNewsNoti.NewsType.FRIEND_REQ:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_friend_req");
			// The refresh below is still subject to the 5-second throttle in
			// Process_UpdateFriendsList, so a second request arriving within that time shows only
			// after a later refresh. The same applies to GUILD_REQ.
			noticeMsg = string.Format(noticeTemplate, noti.charName);
			//New Notice
			if(noti.showNoticePanel)
				NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("chat_news_friend_req_notice"), NoticeManager.NoticeType.e_SystemNotice, 3.0f);
			//친구 요청 리스트 갱신(NEW 표시 갱신)
			StartCoroutine(Process_UpdateFriendsList());
			break;

		case ChatNewsNoti.NewsType.GUILD_REQ:
			noticeTemplate = TorchStringTable.Instance.GetString("chat_news_guild_req");
			noticeMsg = string.Format(noticeTemplate, noti.charName);
			//New Notice
			if(noti.showNoticePanel)
				NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("chat_news_guild_req_notice"), NoticeManager.NoticeType.e_SystemNotice, 3.0f);
			//길드 요청 리스트 갱신(NEW 표시 갱신)
			StartCoroutine(Process_UpdateFriendsList());
			break;

		//룰렛 잭팟
		case ChatNewsNoti.NewsType.JACKPOT_SELF:
			noticeTemplate = TorchStringTable.Instance.GetString("roulette_jackpot_news");
			noticeMsg = string.Format(noticeTemplate, noti.charName, strName);
			break;
		}

		Material defaultLangMat = TorchStringTable.Instance.GetDefaultFontMaterial();
		Material noticeLangMat = TorchStringTable.Instance.GetFontMaterial(noti.langId);
		// News in another language is dropped when its font material differs from the default one;
		// USA news always passes.
		if(noti.langId != Lang.USA && defaultLangMat != noticeLangMat)
			return;
        
        // Guild news, where gsn is above 0, goes under the GUILD tab and everything else under
        // CHANNEL.
        AddSystemMessage(ChatType.SYSTEM, (noti.gsn > 0)? ChatType.GUILD : ChatType.CHANNEL, noticeMsg, noti.langId);
    }

	/// <summary>
	/// Shortcut that shows the message under the tab of its own type.
	/// </summary>
	public void AddMessage(ChatType chatType, uint senderCsn, string sender, string message, obritia.Common.Lang langId, float duration = 0.0f, bool isError = false, bool setDirty = false)
	{
		AddMessage(chatType, chatType, senderCsn, sender, message, langId, duration, isError, setDirty);
	}

	/// <summary>
	/// Stores the line, forwards NOTICE lines to the notice queue, trims the log, shows the line in
	/// every view and finally raises an unread flag. NOTICE lines stay at least 4 seconds: a
	/// duration of 2 gives 4 and a duration of 6 gives 6.
	/// </summary>
	public void AddMessage(ChatType chatType, ChatType tabType, uint senderCsn, string sender, string message, obritia.Common.Lang langId, float duration = 0.0f, bool isError = false, bool setDirty = false)
	{
		ChatItem ci = new ChatItem();
		ci.chatType = chatType;
		ci.tabType = tabType;
		ci.csn = senderCsn;
		ci.sender = sender;
		ci.error = isError;
		ci.msg = message;
		ci.langId = langId;
		
		_chattings.Add(ci);
		
		if (chatType == ChatType.NOTICE)
		{
			NoticeManager.Instance.QueueMessage(ci.msg, NoticeManager.NoticeType.e_OpNotice, Mathf.Max(4.0f, duration));
		}

		if (_chattings.Count >= 100)
		{
			_chattings.RemoveAt(0);
		}
		
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;
			
			uiObj.DisplayMessage(ci);
		}
		
		if (setDirty == true)
		{
			// The flag follows chatType, not tabType, so a SYSTEM line from AddSystemMessage
			// raises no flag even though setDirty is true; ERROR and NOTICE lines raise none
			// either.
			switch (chatType)
			{
			case ChatType.CHANNEL:
				_chatChannelDirty = true;
				break;
				
			case ChatType.PRIVATE:
				_chatWhisperDirty = true;
				break;
				
			case ChatType.PARTY:
				_chatPartyDirty = true;
				break;
				
			case ChatType.GUILD:
				_chatGuildDirty = true;
				break;
			}
		}
	}
	
	public void AddSystemMessage(ChatType chatType, ChatType tabType, string message, obritia.Common.Lang langId)
	{
		// Posts with csn 0, the localized "notice" string as sender and a 4-second duration.
		AddMessage(chatType, tabType, 0, TorchStringTable.Instance.GetString("notice"), message, langId, 4.0f, false, true);
	}
	
	/// <summary>
	/// Only forwards to the views; it does not record the target, which AddWhisperTarget does.
	/// </summary>
	public void SelectWhisperTarget(uint csn, string charName, obritia.Common.Lang langId)
	{
		IUIObject[] uis = _uiObjects.ToArray();
		foreach (IUIObject uiObj in uis)
		{
			if (uiObj == null)
				continue;

			uiObj.SelectWhisperTarget(csn, charName, langId);
		}
	}
	
	/// <summary>
	/// Returns the most recently used target, or null when there is none.
	/// </summary>
	public WhisperTarget GetLastWhisperTarget()
	{
		if (_whisperTargets.Count == 0)
			return null;
		
		return _whisperTargets[_whisperTargets.Count - 1];
	}
	
	/// <summary>
	/// Both getters return the live lists, not copies.
	/// </summary>
	public List<WhisperTarget> GetAllWhisperTargets()
	{
		return _whisperTargets;
	}

	public List<ChatItem> GetAllChattings()
	{
		return _chattings;
	}
	
	/// <summary>
	/// Moves an existing target to the end or appends a new one. An existing entry keeps its stored
	/// name and langId, so adding csn 7 again under a new name only reorders it.
	/// </summary>
	public void AddWhisperTarget(uint csn, string charName, obritia.Common.Lang langId)
	{
		WhisperTarget found = null;
		foreach (WhisperTarget wt in _whisperTargets)
		{
			if (wt.csn == csn)
			{
				found = wt;
				break;
			}
		}
		
		if (found == null)
		{
			found = new WhisperTarget();
			found.csn = csn;
			found.charName = charName;
			found.langId = langId;
		}
		else
		{
			_whisperTargets.Remove(found);
		}
		
		_whisperTargets.Add(found);
	}

	/// <summary>
	/// Uses the error code's enum name as the string table key and falls back to a plain text that
	/// includes the code.
	/// </summary>
	public void AddErrorMessage(ErrorCode errorCode)
	{
		string messageToDisplay = string.Empty;
		
		if (TorchStringTable.Instance.ContainsKey(errorCode.ToString()))
		{
			messageToDisplay = TorchStringTable.Instance.GetString(errorCode.ToString());
		}
		else
		{
			messageToDisplay = string.Format("recv chatting error - {0}", errorCode);
		}
		
		AddErrorMessage(messageToDisplay);
	}
	
	/// <summary>
	/// Shows the error in the current UI language with the same color tag before both the sender
	/// and the text; ERROR lines raise no unread flag.
	/// </summary>
	public void AddErrorMessage(string errorMessage)
	{
		obritia.Common.Lang langId = TorchStringTable.Instance.GetLangId();

		AddMessage(ChatType.ERROR, 0, "[#FF0000]" + TorchStringTable.Instance.GetString("error"), "[#FF0000]" + errorMessage, langId, 4.0f, true, false);
	}

	//////////////
	// Rpc List //
	//////////////

	public IEnumerator RPC_ConnectAndLoginReq(RPCContext rpc, uint serverNo, uint channelNo)
	{
		// Drops any live connection first, so calling this while connected always starts a fresh
		// session. It then connects and logs in, stopping at the first failed step with that
		// step's error left in rpc.
		if (sock.IsConnected() == true)
		{
			sock.Close();
		}
		
		yield return StartCoroutine(RPC_Connect(rpc, serverNo));
		
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			yield break;
		}

		yield return StartCoroutine(RPC_LoginReq(rpc, channelNo));

		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			yield break;
		}

		// The answer is exposed through rpc.Data. A rejected login closes the socket but leaves
		// rpc._errorCode at OK, so callers must read errorCode from rpc.Data to notice it.
		CommLoginAns ans = Deserialize<CommLoginAns>(rpc._ans);
		rpc.Data = ans;
		
		if (ans.errorCode != ErrorCode.SUCCESS)
		{
			GracefulClose();
			yield break;
		}
		
		PriceTable.UpdateTable(ans.priceContext);
		PridaRix.JDGameData.SetGuildInfo(ans.guildInfo, ans.guildMemberInfo);
		
		// The server and channel from the answer replace the requested ones, and later RPCs and
		// chat use them.
		_serverNo = ans.serverNo;
		_channelNo = ans.channelNo;
		
		SendSetOnlineStateReq();
		
		rpc._errorCode = RPCContext.RPCError.OK;
	}
	
	/// <summary>
	/// Looks up the community server entry by number; when none is found, the previous _ip and
	/// _port stay in place.
	/// </summary>
	void SetServerAddress(uint serverNo)
	{
		ServerItem target = LoginClient.Instance.GetCommunityServer(serverNo);
		
		if (target != null)
		{
			_ip = target.ip;
			_port = (ushort) target.port;
		}
	}

	/// <summary>
	/// Waits for the connect by polling the event every frame instead of blocking the main thread,
	/// then takes the result from sock.IsConnected. The keep-alive loop is restarted after every
	/// attempt that could start, even a failed one; when AsyncConnect cannot start, it is left as
	/// it was.
	/// </summary>
	IEnumerator RPC_Connect(RPCContext rpc, uint serverNo)
	{
		string installId = PridaRix.JDGameData.GetInstallId();
		
		SetServerAddress(serverNo);

		if (AsyncConnect() == false)
		{
			rpc._errorCode = RPCContext.RPCError.SOCKET_ERROR;
			yield break;
		}

		while (!asyncConnectEvent_.WaitOne(0))
		{
			yield return null;
		}

		if (!sock.IsConnected())
		{
			rpc._errorCode = RPCContext.RPCError.SOCKET_ERROR;
		}
		else
		{
			rpc._errorCode = RPCContext.RPCError.OK;
		}
		
		// StopCoroutine with a string only stops coroutines started with the same string, which is
		// why the loop is started by name. Clearing _keepAlive lets the new loop pass its guard.
		StopCoroutine("Process_KeepAlive");
		_keepAlive = false;
		StartCoroutine("Process_KeepAlive");
	}

	public void StopKeepAlive()
	{
		StopCoroutine("Process_KeepAlive");
		_keepAlive = false;
	}

	/// <summary>
	/// The credentials and settings are read from the account and game data singletons at call
	/// time, and the answer is awaited on COMM_LOGIN_ANS.
	/// </summary>
	IEnumerator RPC_LoginReq(RPCContext rpc, uint channelNo)
	{
		CommLoginReq req = new CommLoginReq();
		req.appVersion = JDConfig.GameVersion;
		req.chatOnOff = PridaRix.JDGameData.Settings_ShowChat;
		req.comVersion = 146;
		req.csn = PridaRix.JDGameData.GetSelCharNo();
		req.id = AccountManager.Instance.Id;
		req.key = AccountManager.Instance.AuthKey;
		req.platform = JDConfig.GetPlatform();
		req.udid = SystemInfo.deviceUniqueIdentifier;
		req.usn = AccountManager.Instance.USN;
		req.channelNo = channelNo;
		req.gameInviteOnOff = PridaRix.JDGameData.Settings_GameInvite;
		req.langId = TorchStringTable.Instance.GetLangId();
		
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_LOGIN_REQ, obritia.MessageId.MessageId.COMM_LOGIN_ANS, rpc));
	}

	/// <summary>
	/// Reconnects to the last server and channel. Without a logged-in account or a selected
	/// character, it sets a nonzero user error code and sends nothing.
	/// </summary>
	public IEnumerator RPC_ReconnectAndLogin(RPCContext rpc)
	{
		if (AccountManager.Instance.IsLogined() == false)
		{
			rpc._userErrorCode = 1;
			yield break;
		}
		
		if (PridaRix.JDGameData.GetSelectedCharData() == null)
		{
			rpc._userErrorCode = 12;
			yield break;
		}

		yield return StartCoroutine(RPC_ConnectAndLoginReq(rpc, _serverNo, _channelNo));
		
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			yield break;
		}

		if (rpc._userErrorCode != 0)
		{
			yield break;
		}
	}

	public IEnumerator RPC_KeepAliveReq(RPCContext rpc)
	{
		// Sent unencrypted. The answer is awaited on GAME_KEEP_ALIVE_REQ itself, the same id as
		// the request.
		rpc._encrypt = false;
		
		KeepAliveReq req = new KeepAliveReq();
		req.usn = AccountManager.Instance.USN;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.GAME_KEEP_ALIVE_REQ, obritia.MessageId.MessageId.GAME_KEEP_ALIVE_REQ, rpc));
	}
	
	/// <summary>
	/// Each RPC_ method from here on fills one request and runs it through Process_RPC; the
	/// outcome, the answer stream and any errors are left in rpc for the caller to read and
	/// deserialize. This one sends the locally stored FriendPoint.
	/// </summary>
	public IEnumerator RPC_GetFriendsListReq(RPCContext rpc)
	{
		GetFriendsListReq req = new GetFriendsListReq();
		req.friendPoint = PridaRix.JDGameData.FriendPoint;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_GET_FRIENDS_LIST_REQ, obritia.MessageId.MessageId.COMM_GET_FRIENDS_LIST_ANS, rpc));
	}

	public IEnumerator RPC_CreateFriendReq(RPCContext rpc, string charName)
	{
		CreateFriendReq req = new CreateFriendReq();
		req.charName = charName;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_CREATE_FRIEND_REQ, obritia.MessageId.MessageId.COMM_CREATE_FRIEND_ANS, rpc));
	}
	
	public IEnumerator RPC_AcceptFriendReq(RPCContext rpc, uint csn, bool isAccept)
	{
		AcceptFriendReq req = new AcceptFriendReq();
		req.accept = isAccept;
		req.csn = csn;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_ACCEPT_FRIEND_REQ, obritia.MessageId.MessageId.COMM_ACCEPT_FRIEND_ANS, rpc));
	}

	public IEnumerator RPC_DeleteFriendReq(RPCContext rpc, uint csn)
	{
		DeleteFriendReq req = new DeleteFriendReq();
		req.csn = csn;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_DELETE_FRIEND_REQ, obritia.MessageId.MessageId.COMM_DELETE_FRIEND_ANS, rpc));
	}

	public IEnumerator RPC_DeleteGuildMemberReq(RPCContext rpc, uint csn)
	{
		DeleteGuildMemberReq req = new DeleteGuildMemberReq();
		req.csn = csn;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_DELETE_GUILD_MEMBER_REQ, obritia.MessageId.MessageId.COMM_DELETE_GUILD_MEMBER_ANS, rpc));
	}
	
	public IEnumerator RPC_GetGuildMemberListReq(RPCContext rpc, uint gsn)
	{
		GetGuildMemberListReq req = new GetGuildMemberListReq();
		req.gsn = gsn;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_GET_GUILD_MEMBER_LIST_REQ, obritia.MessageId.MessageId.COMM_GET_GUILD_MEMBER_LIST_ANS, rpc));
	}
	
	public IEnumerator RPC_CreateGuildReq(RPCContext rpc, string guildName, bool useGem, bool checkGuildNameDup = false)
	{
		// Guild creation is delegated to Network and is not sent on this socket.
		yield return StartCoroutine(Network.Instance.RPC_CreateGuildReq(rpc, guildName, useGem, checkGuildNameDup));
	}

	public IEnumerator RPC_InviteGuildMemberReq(RPCContext rpc, string charName)
	{
		InviteGuildMemberReq req = new InviteGuildMemberReq();
		req.charName = charName;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_INVITE_GUILD_MEMBER_REQ, obritia.MessageId.MessageId.COMM_INVITE_GUILD_MEMBER_ANS, rpc));
	}
	
	public IEnumerator RPC_AcceptInviteGuildReq(RPCContext rpc, uint gsn, bool isAccept)
	{
		AcceptInviteGuildReq req = new AcceptInviteGuildReq();
		req.gsn = gsn;
		req.accept = isAccept;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_ACCEPT_INVITE_GUILD_REQ, obritia.MessageId.MessageId.COMM_ACCEPT_INVITE_GUILD_ANS, rpc));
	}

	public IEnumerator RPC_SwitchChatReq(RPCContext rpc, bool isNotiOn)
	{
		SwitchChatReq req = new SwitchChatReq();
		req.onOff = isNotiOn;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_SWITCH_CHAT_REQ, obritia.MessageId.MessageId.COMM_SWITCH_CHAT_ANS, rpc));
	}
	
	/// <summary>
	/// Keeps the current server number and changes only the channel; _channelNo is not updated
	/// here.
	/// </summary>
	public IEnumerator RPC_ChangeChatChannelReq(RPCContext rpc, uint channelNo)
	{
		ChangeChatChannelReq req = new ChangeChatChannelReq();
		req.serverNo = Instance.GetServerNo();
		req.channelNo = channelNo;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_CHANGE_CHAT_CHANNEL_REQ, obritia.MessageId.MessageId.COMM_CHANGE_CHAT_CHANNEL_ANS, rpc));
	}
	
	public IEnumerator RPC_CharDetailReq(RPCContext rpc, uint csn, bool isOneVsOne)
	{
		CharDetailReq req = new CharDetailReq();
		req.csn = csn;
		req.isOneVsOne = isOneVsOne;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_CHAR_DETAIL_REQ, obritia.MessageId.MessageId.COMM_CHAR_DETAIL_ANS, rpc));
	}
	
	public IEnumerator RPC_CharDetailReq(RPCContext rpc, string charName, bool isOneVsOne)
	{
		CharDetailReq req = new CharDetailReq();
		// Lookup by name, so csn is sent as 0.
		req.csn = 0;
		req.charName = charName;
		req.isOneVsOne = isOneVsOne;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_CHAR_DETAIL_REQ, obritia.MessageId.MessageId.COMM_CHAR_DETAIL_ANS, rpc));
	}
	
	public IEnumerator RPC_RankRangeReq(RPCContext rpc, RankType rankType, bool isGuild, int startRank, int endRank, bool reqMyRank, uint seasonId, uint week = 0)
	{
		RankRangeReq req = new RankRangeReq();
		req.startRank = (uint)startRank;
		req.endRank = (uint)endRank;
		req.reqMyRank = reqMyRank;
		req.rankType = (uint)rankType;
		req.seasonId = seasonId;
		req.week = week;
		req.isGuild = isGuild;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.GAME_RANK_RANGE_REQ, obritia.MessageId.MessageId.GAME_RANK_RANGE_ANS, rpc));
	}

	public IEnumerator RPC_ChangeCharReq(RPCContext rpc, uint channelNo)
	{
		CommChangeCharReq req = new CommChangeCharReq();
		req.csn = PridaRix.JDGameData.GetSelCharNo();
		req.channelNo = channelNo;
		req.langId = (uint)TorchStringTable.Instance.GetLangId();
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_CHANGE_CHAR_REQ, obritia.MessageId.MessageId.COMM_CHANGE_CHAR_ANS, rpc));
	}
	
	public IEnumerator RPC_FriendPointReq(RPCContext rpc, uint friendCsn)
	{
		FriendPointReq req = new FriendPointReq();
		req.friendCsn = friendCsn;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.GAME_FRIEND_POINT_REQ, obritia.MessageId.MessageId.GAME_FRIEND_POINT_ANS, rpc));
	}
	
	public IEnumerator RPC_FriendRecommendReq(RPCContext rpc)
	{
		FriendRecommendReq req = new FriendRecommendReq();
		req.dummy = 0;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_FRIEND_RECOMMEND_FRIEND_REQ, obritia.MessageId.MessageId.COMM_FRIEND_RECOMMEND_FRIEND_ANS, rpc));
	}

	/// <summary>
	/// Same fields as SendInviteCharReq but with targetCsn 0 and type GAME_RANDOM. It runs as an
	/// RPC awaiting COMM_INVITE_CHAR_ANS, and the views are not told.
	/// </summary>
	public IEnumerator RPC_InviteRandomCharReq(RPCContext rpc)
	{
		InviteCharReq req = new InviteCharReq();
		req.targetCsn = 0;
		req.inviteType = InviteCharReq.InviteType.GAME_RANDOM;
		req.senderCsn = PridaRix.JDGameData.GetSelCharNo();
		req.senderName = PridaRix.JDGameData.Name;
		req.langId = ObjectManager.Instance.GetLocalPCController()._info.simpleInfo.langId;
		req.senderServerNo = Network.Instance.ServerInfo.serverNo;
		req.gameType = (uint)JDConfig.Instance._roomType;
		req.roomNo = Network.Instance._roomContext.roomNo_;
		req.senderGsn = PridaRix.JDGameData.IsGuildMember() ? PridaRix.JDGameData.GetGuildInfo().gsn : 0;

		if (JDConfig.Instance._roomType == RoomType.DeathMatch)
			req.matchType = (uint)DeathMatchContext.Instance.MatchType;

		if (JDConfig.Instance._roomType == RoomType.PVPTeam)
			req.matchType = (uint)DeathMatchContext.Instance.MatchType;

		if (JDConfig.Instance._roomType == RoomType.Crack)
		{
			req.crackIndex = JDConfig.Instance._levelIndex;
			req.crackLevel = SceneManager.Instance.CrackLevel;
		}
		
		req.energyTicket = ( JDConfig.Instance.IsPVP() ) ? Network.Instance._roomContext.ticketCost_ : Network.Instance._roomContext.energyCost_;
		
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_INVITE_CHAR_REQ, obritia.MessageId.MessageId.COMM_INVITE_CHAR_ANS, rpc));
	}
	
	public IEnumerator RPC_AttendGuildReq(RPCContext rpc)
	{
		AttendanceGuildReq req = new AttendanceGuildReq();
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_ATTENDANCE_GUILD_REQ, obritia.MessageId.MessageId.COMM_ATTENDANCE_GUILD_ANS, rpc));
	}
	
	public IEnumerator RPC_RewardGuildAttendanceReq(RPCContext rpc)
	{
		AttendanceGuildRewardReq req = new AttendanceGuildRewardReq();
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_ATTENDANCE_GUILD_REWARD_REQ, obritia.MessageId.MessageId.COMM_ATTENDANCE_GUILD_REWARD_ANS, rpc));
	}
	
	public IEnumerator RPC_ChangeGuildEmblemReq(RPCContext rpc, uint emblemIconType, uint emblemIconColor, uint emblemBGColor)
	{
		ChangeGuildMarkReq req = new ChangeGuildMarkReq();
		req.markType = emblemIconType;
		req.markColor = emblemIconColor;
		req.markBGColor = emblemBGColor;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_CHANGE_GUILD_MARK_REQ, obritia.MessageId.MessageId.COMM_CHANGE_GUILD_MARK_ANS, rpc));
	}
	
	public IEnumerator RPC_GuildAttendanceRewardListReq(RPCContext rpc)
	{
		GuildAttendanceRewardListReq req = new GuildAttendanceRewardListReq();
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_GUILD_ATTENDANCE_REWARD_LIST_REQ, obritia.MessageId.MessageId.COMM_GUILD_ATTENDANCE_REWARD_LIST_ANS, rpc));
	}

	public IEnumerator RPC_GuildNotice(RPCContext rpc, string notice)
	{
		NoticeGuildReq req = new NoticeGuildReq();
		req.notice = notice;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_NOTICE_GUILD_REQ, obritia.MessageId.MessageId.COMM_NOTICE_GUILD_ANS, rpc));
	}
	
	public IEnumerator RPC_ChangeGuildMemberAuthLevelReq(RPCContext rpc, uint csn, string authLevel)
	{
		ChangeGuildMemberAuthLevelReq req = new ChangeGuildMemberAuthLevelReq();
		req.csn = csn;
		req.authLevel = authLevel;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_CHANGE_GUILD_MEMBER_AUTH_LEVEL_REQ, obritia.MessageId.MessageId.COMM_CHANGE_GUILD_MEMBER_AUTH_LEVEL_ANS, rpc));
	}
	
	public IEnumerator RPC_GuildTowerJoinFlagReq(RPCContext rpc, bool onOff)
	{
		SetGuildTowerJoinFlagReq req = new SetGuildTowerJoinFlagReq();
		req.onOff = onOff;
		yield return StartCoroutine(Process_RPC(req, obritia.MessageId.MessageId.COMM_SET_GUILDTOWER_JOINFLAG_REQ, obritia.MessageId.MessageId.COMM_SET_GUILDTOWER_JOINFLAG_ANS, rpc));
	}
	
	/// <summary>
	/// Core of every RPC. The answer handler is registered before sending, so an answer dispatched
	/// on a following Update is caught. Completion is noticed once ctx._ans becomes non-null, and
	/// the handler for ansId is removed on every exit path.
	/// </summary>
	IEnumerator Process_RPC(object req, obritia.MessageId.MessageId reqId, obritia.MessageId.MessageId ansId, RPCContext ctx, float timeout = 20.0f)
	{
		dispatcher_.SetPacketHandler((ushort)ansId, ctx.Handler);
		
		Serialize(req);
		if (sock.SendPacket((ushort)reqId, _channelNo, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, ctx._encrypt) == false)
		{
			// Without AutoReconnect, a failed send ends the call with SOCKET_ERROR.
			if (ctx.AutoReconnect == false)
			{
				ctx._errorCode = RPCContext.RPCError.SOCKET_ERROR;
				
				dispatcher_.RemovePacketHandler((ushort)ansId);
				
				yield break;
			}
			else
			{
				// With AutoReconnect it reconnects and logs in on a separate context. A transport
				// error or a nonzero user error from that step is copied into ctx and ends the
				// call.
				RPCContext ctx2 = new RPCContext();
				yield return StartCoroutine(RPC_ReconnectAndLogin(ctx2));

				ErrorCode userError = (ErrorCode)ctx2._userErrorCode;

				if (ctx2._errorCode != RPCContext.RPCError.OK)
				{
					ctx._errorCode = ctx2._errorCode;
					
					dispatcher_.RemovePacketHandler((ushort)ansId);
					
					yield break;
				}
				
				if (userError != ErrorCode.SUCCESS)
				{
					ctx._userErrorCode = ctx2._userErrorCode;
					
					dispatcher_.RemovePacketHandler((ushort)ansId);
					
					yield break;
				}
				
				// Tells the caller that the session was replaced before the request went out.
				ctx._reconnected = true;
				
				dispatcher_.SetPacketHandler((ushort)ansId, ctx.Handler);
				
				// Serialized again because the login during reconnection reused sendStream_; the
				// handler was registered again just before.
				Serialize(req);
				if (sock.SendPacket((ushort)reqId, _channelNo, sendStream_.GetBuffer(), (ushort)sendStream_.Position, false, ctx._encrypt) == false)
				{
					ctx._errorCode = RPCContext.RPCError.SOCKET_ERROR;
					
					dispatcher_.RemovePacketHandler((ushort)ansId);
					
					yield break;
				}
			}
		}

		// Waits up to timeout seconds, 20 by default, of scaled game time summed frame by frame.
		// The timeout is checked before the answer, and on success _errorCode is not changed here.
		float _elapsed = 0;
		while (true)
		{
			_elapsed += Time.deltaTime;
			if (_elapsed >= timeout)
			{
				dispatcher_.RemovePacketHandler((ushort)ansId);
				ctx._errorCode = RPCContext.RPCError.TIMEOUT;
				break;
			}
			
			if (ctx._ans != null)
			{
				dispatcher_.RemovePacketHandler((ushort)ansId);
				break;
			}
			
			yield return null;
		}
	}
}
