/*
 * Abstract base for a match room screen that fills character panels from the network room's
 * players, shows room chat in a capped scrolling list, and lays the panels out wide or narrow by
 * measured screen width. Subclasses implement refreshRoom to rebuild _objIDToCharPanel, and they
 * implement the option-change packet handler. registerNetwork hooks up that handler and adds this
 * object as a CommClient view; unregisterNetwork undoes both. RefreshPlayerList takes a snapshot
 * of the panel map, calls refreshRoom, then compares old and new object IDs to post enter and
 * leave messages and to call onAddPlayer or onRemovePlayer. Awake clears every panel, so each one
 * starts unassigned.
 */
using UnityEngine;
using System.Collections.Generic;
using obritia.Common;
using obritia.Comm;
using obritia.Game;
using obritia.MessageId;

public abstract class MatchRoomController : BottomMenuController, CommClient.IUIObject
{
	/// <summary>
	/// One player slot's UI. Assigned is true only while a player context is held, meaning between
	/// Assign and the next Clear.
	/// </summary>
	[System.Serializable]
	public class CharPanel
	{
		public Transform Panel;
		public SpriteText NameValue;
		public SpriteText GuildValue;
		public SpriteText ReadyValue;
		public GameObject HostIcon;
		public GameObject UnknownIcon;
		public Transform CharPlaceholder;
		public Transform PanelPosNarrow;
		public Transform PanelPosWide;
		
		Network.PlayerContext _playerInfo;
		public Network.PlayerContext PlayerInfo { get { return _playerInfo; } }
		public bool Assigned { get { return _playerInfo != null; } }
		
		/// <summary>
		/// Drops the player and hides the name, guild, ready and host displays, leaving only the
		/// unknown icon visible.
		/// </summary>
		public void Clear()
		{
			_playerInfo = null;
			
			NameValue.gameObject.SetActive(false);
			GuildValue.gameObject.SetActive(false);
			ReadyValue.gameObject.SetActive(false);
			HostIcon.SetActive(false);
			UnknownIcon.SetActive(true);
		}
		/// <summary>
		/// The host slot shows the host icon and hides the ready text; guest slots do the reverse.
		/// The local PC is placed with its own placement call, while other players' models are
		/// placed only when ObjectManager finds their object ID.
		/// </summary>
		public void Assign(Network.PlayerContext info, bool isHost)
		{
			CharacterSimpleInfo simpleInfo = info.player.simpleInfo;
			uint objectID = info.player.instanceInfo.objectId;
			
			_playerInfo = info;
			
			NameValue.gameObject.SetActive(true);
			NameValue.SetLangId(info.player.simpleInfo.langId);
			NameValue.Text = simpleInfo.name;
			GuildValue.gameObject.SetActive(true);
			GuildValue.SetLangId(info.player.simpleInfo.guildLangId);
			GuildValue.Text = info.player.simpleInfo.guildName;
			HostIcon.SetActive(isHost);
			ReadyValue.gameObject.SetActive(!isHost);
			UnknownIcon.SetActive(false);
			
			// Runs after _playerInfo is set because RefreshReady reads its ready flag.
			RefreshReady(isHost);

			if(objectID == ObjectManager.Instance.GetLocalPCObjectId())
				SceneManager.PlaceLocalPCForUI(CharPlaceholder);
			else
			{
				Transform model = ObjectManager.Instance.FindObject(objectID);
				if(model != null)
					SceneManager.PlaceSimulatedPCForUI(CharPlaceholder, model);
			}
		}
		/// <summary>
		/// Does nothing for the host. For guests it reads _playerInfo, so it must only be called on
		/// an assigned panel.
		/// </summary>
		public void RefreshReady(bool isHost)
		{
			if(!isHost)
				ReadyValue.Text = TorchStringTable.Instance.GetString(_playerInfo.ready ? "boss_ready_ok" : "boss_waiting", true);
		}
	}
	
	public enum GuildMatchState : int
	{
		Open = 0,
		Ready,
		Matching,
		Matched,
	}
	
	public override bool NeedTopBackground { get { return false; } }
	public override bool NeedTopValuables { get { return false; } }
	public override bool NeedTopAtFront { get { return true; } }
	public override bool ShowRecentPartyChat	{ get { return false; } }

	public GuildMatchState _guildMatchState = GuildMatchState.Open;

	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;
	public SpriteText _roomTitle;
	public SpriteText _mapTitle;
	public CharPanel[] _charPanels;

	public TileButtonHandler _inviteButton;

	public Transform _hostReadyButtonPos;
	public Transform _guestReadyButtonPos;
	public TileButtonHandler _readyButton;
	public TileButtonHandler.StateInfo[] _readyEnabledStates;
	public TileButtonHandler.StateInfo[] _readyDisabledStates;
	public TileButtonHandler.StateInfo[] _readyReadyStates;
	public GameObject _readyAnim;
	
	public UIScrollList _chatList;
	public Transform _chatAnchorL;
	public Transform _chatAnchorR;
	public GameObject _chatItemPrefab;

	protected Dictionary<uint, CharPanel> _objIDToCharPanel = new Dictionary<uint, CharPanel>();
	protected bool _networkObjIDAssigned;

	protected bool _inReadyTransaction;
	protected bool _inIntrudeTransaction;
	protected bool _inCountDown = false;
	public int _maxChatCount = 30;

	public const int GUILD_MATCH_MAX_MEMBER_COUNT = 3;
	public const int GUILD_MATCH_TIMEOUT_SEC = 10;
	protected const float _defaultWidth = 1024f;
	public float _minWideWidth = 1285f;

	protected virtual void registerNetwork()
	{
		Network network = Network.Instance;

		network.SetPacketHandler(MessageId.GAME_CHANGE_OPTION_NOTI, onMessageChangeOptionNoti);

		// The local PC object ID is replaced with the room's ID only on the first registerNetwork
		// call for this instance; the flag blocks later repeats.
		if(_networkObjIDAssigned == false)
		{
			ObjectManager objManager = ObjectManager.Instance;
			_networkObjIDAssigned = true;
			objManager.ReplaceLocalPCObjectId(objManager.GetLocalPCObjectId(), network._roomContext.objectId_);
		}
		CommClient.Instance.AddView(this);
	}
	protected virtual void unregisterNetwork()
	{
		Network.Instance.RemovePacketHandler(MessageId.GAME_CHANGE_OPTION_NOTI);
		CommClient.Instance.RemoveView(this);
	}

	protected virtual void Awake()
	{
		foreach(CharPanel panel in _charPanels)
			panel.Clear();
	}
	void OnDestroy()
	{
	}
	void clearChattingItemCache()
	{
		_chatList.ClearList(true);
	}
	/// <summary>
	/// A negative index means append, so the item is created at position Count.
	/// </summary>
	ChattingChatItemContainer getCachedChattingItem(int index)
	{
		if(index < 0)
			index = _chatList.Count;
		ChattingChatItemContainer item = _chatList.CreateItem(_chatItemPrefab, index) as ChattingChatItemContainer;
		return item;
	}
	/// <summary>
	/// Returns the room player whose object ID matches the local PC's current ID, or null if none
	/// matches.
	/// </summary>
	protected static Network.PlayerContext getMyContext()
	{
		uint localPCObjId = ObjectManager.Instance.GetLocalPCObjectId();
		foreach(var player in Network.Instance._roomContext.players_)
		{
			if(player.player.instanceInfo.objectId == localPCObjId)
				return player;
		}
		return null;
	}

	protected void disableAudioListener()
	{
		Transform myPC = ObjectManager.Instance.GetLocalPC();
		if(myPC != null)
			myPC.GetComponent<AudioListener>().enabled = false;
	}

	#region messages from CommClient
	public void UpdateFriendsList() { }
	public void UpdateGuildMemberList() { }
	public void DisplayMessage(CommClient.ChatItem chatItem)
	{
		// Only room-tab chat is shown here.
		if(chatItem.tabType != ChatType.CHAT_ROOM)
			return;
		
		ChattingChatItemContainer.ChatAlign align = ChattingChatItemContainer.ChatAlign.ALIGN_CHATTING;
		foreach(var info in _objIDToCharPanel)
		{
			CharPanel panel = info.Value;
			if(panel.PlayerInfo.player.simpleInfo.charNo == chatItem.csn)
			{
				// A sender whose panel sits right of centre (x > 0) gets alignment value 0,
				// otherwise 1. Senders with no panel keep ALIGN_CHATTING.
				align = (ChattingChatItemContainer.ChatAlign)((panel.Panel.transform.localPosition.x > 0f) ? 0 : 1);
				break;
			}
		}
		addMessage(chatItem, align);
	}
	protected void addMessage(CommClient.ChatItem chatItem, ChattingChatItemContainer.ChatAlign align)
	{
		ChattingChatItemContainer item;
		// At the cap (_maxChatCount, default 30), the oldest item is taken from index 0 and
		// re-added at the end instead of a new one being created. For example, the 31st message
		// reuses item 0 and the count stays at 30.
		if(_chatList.Count >= _maxChatCount)
		{
			item = _chatList.GetItem(0) as ChattingChatItemContainer;
			_chatList.RemoveItem(0, false);
			_chatList.AddItem(item);
		}
		else
			item = getCachedChattingItem(-1);
			
		item.Init(chatItem, align);
		item.ScanChildren();
		_chatList.RepositionItems();
		_chatList.ScrollToItem(item, 0);
	}
	public void SelectWhisperTarget(uint csn, string charName, Lang langId)
    {
    }
	public void InviteUser(CommClient.InviteState state, FriendInfo info = null, uint roomNo = 0, MatchType matchType = MatchType.PVP_1_1, uint energyTicket = 0, uint crackIndex = 0 , uint crackLevel=0)
    {
    }
	#endregion

	protected virtual void onAddPlayer(Network.PlayerContext pc) { }
	protected virtual void onRemovePlayer(Network.PlayerContext pc) { }
	public void RefreshPlayerList()
	{
		// Takes a snapshot of the current assignments by object ID before refreshRoom rebuilds the
		// map.
		Dictionary<uint, Network.PlayerContext> oldInfo = new Dictionary<uint, Network.PlayerContext>();
		foreach(var info in _objIDToCharPanel)
			oldInfo.Add(info.Key, info.Value.PlayerInfo);

		refreshRoom();
		
		TorchStringTable stringTable = TorchStringTable.Instance;
		foreach(var info in _objIDToCharPanel)
		{
			// IDs present before and after are dropped from the snapshot without a message. IDs
			// only in the new map are announced as entering, and whatever stays in the snapshot is
			// announced as leaving. For example, old {1,2} and new {2,3} give 3 entering and 1
			// leaving.
			if(oldInfo.ContainsKey(info.Key))
			{
				oldInfo.Remove(info.Key);
				continue;
			}
			CommClient.Instance.AddSystemMessage(ChatType.CHAT_SYSTEM_SIMPLE, ChatType.CHAT_ROOM, string.Format(stringTable.GetString("death_user_enter_f"), info.Value.PlayerInfo.player.simpleInfo.name), stringTable.GetLangId());
			onAddPlayer(info.Value.PlayerInfo);
		}
		foreach(var info in oldInfo)
		{
			CommClient.Instance.AddSystemMessage(ChatType.CHAT_SYSTEM_SIMPLE, ChatType.CHAT_ROOM, string.Format(stringTable.GetString("death_user_leave_f"), info.Value.player.simpleInfo.name), stringTable.GetLangId());
			onRemovePlayer(info.Value);
		}
	}
	protected abstract void refreshRoom();
	protected virtual void initializeRoom()
	{
		_anchorLeft.PositionOnScreen();
		_anchorRight.PositionOnScreen();
		
		// Width between the anchors with their screen offsets removed. For example, right at local
		// x 700 with screenPos.x -20 and left at -700 with screenPos.x 20 gives 700+20+700+20 =
		// 1440, which is at least 1285, so the wide positions are used.
		float panelDefaultWidth = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x - _anchorLeft.transform.localPosition.x + _anchorLeft.screenPos.x;
		
		if(panelDefaultWidth >= _minWideWidth)
		{
			foreach(CharPanel panel in _charPanels)
				UIUtility.MoveToTransform2D(panel.Panel.transform, panel.PanelPosWide);
		}
		else
		{
			foreach(CharPanel panel in _charPanels)
				UIUtility.MoveToTransform2D(panel.Panel.transform, panel.PanelPosNarrow);
		}
	}

	/// <summary>
	/// Implemented by subclasses; receives the raw notification packet stream registered in
	/// registerNetwork.
	/// </summary>
	protected abstract void onMessageChangeOptionNoti(System.IO.MemoryStream s);
}
