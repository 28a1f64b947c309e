/*
 * Runs the chat and community window: chat tabs (channel, whisper, party or town, guild), a friend
 * or guild user list, popup menus on names and rows, and dialogs for removing friends or guild
 * members and for changing channel. ShowChatting and ShowChattingForInGame get or create the
 * stacked window through getCtrl, set the mode fields and call show(true). show lays out the
 * window, registers it with CommClient as a view and rebuilds the lists. CommClient then pushes
 * changes through the IUIObject methods; while the window or panel is hidden, flags hold back the
 * user-list refresh until refreshUserListPanel runs. Server requests run as coroutines that set
 * _inTransaction and show the spinner, and _tempDB lets this class keep at most one of its dialogs
 * open.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia.Common;
using obritia.Comm;
using obritia.Game;

public class ChattingController : UIStackContent, CommClient.IUIObject
{
	/// <summary>
	/// The two anchors are placed on screen in show, and the horizontal distance between them sets
	/// the widths of the input field and the chat list.
	/// </summary>
	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;

	public TileButtonHandler _chatChannelButton;
	public GameObject _chatChannelNotiIcon;
	public TileButtonHandler _chatWhisperButton;
	public GameObject _chatWhisperNotiIcon;
	public TileButtonHandler _chatPartyButton;
	public GameObject _chatPartyNotiIcon;
	public TileButtonHandler _chatGuildButton;
	public GameObject _chatGuildNotiIcon;

	public TileButtonHandler _chatTargetButton;

	public UITextField _chatContentField;
	public TileButtonHandler _chatSendButton;

	public TileButtonHandler _foldButton;
	public TileButtonHandler _unfoldButton;
	public TileButtonHandler _friendTabButton;
	public SpriteText _friendTabCount;
	public TileButtonHandler _guildTabButton;
	public SpriteText _guildTabCount;

	public GameObject _userListPanel;
	public UIScrollList _userList;
	public GameObject _userItemPrefab;
	public PopupMenuController _popupMenu;
	public float _userMenuHOffset;
	public float _whisperMenuVOffset;

	public UIScrollList _chatList;
	public GameObject _chatItemPrefab;
	public SpriteText _chatUserName;
	public float _chatUserMenuOffsetY;
	public PopupMenuController _chatUserMenu;

	public GameObject _delMemberContent;
	public SpriteText _delMemberContentText;
	public SpriteText _delMemberDescText;

	public GameObject _changeChannelContent;
	public SpriteText _ccTitle;
	public SpriteText _ccValue;
	public SpriteText _ccDesc;
	public UITextField _ccField;
	public TileButtonHandler _ccChangeButton;
	public SpriteText _ccInvalid;

	/// <summary>
	/// Minimum number of seconds between two sends, checked against Time.time in onChatSendButton.
	/// </summary>
	public float _chatReInputInterval = 3f;
	/// <summary>
	/// Upper limit on rows in _chatList. refreshChat stops adding rows at this count, and addChat
	/// reuses the oldest row once the limit is reached.
	/// </summary>
	public int _maxChatCount = 30;

	/// <summary>
	/// True while the user list shows friends and false for guild members. It decides which list
	/// updateUserMap receives and which remove entry the row menu offers.
	/// </summary>
	bool _isFriendMode = true;
	/// <summary>
	/// Set when friend data changes while it can't be shown. refreshUserListPanel clears it after
	/// it recomputes the friend count label.
	/// </summary>
	bool _needFriendListUpdate = true;
	bool _needGuildListUpdate = true;
	/// <summary>
	/// Maps each shown FriendInfo.csn to its row. updateUserMap rebuilds it and uses it to detect
	/// changes, and the delete coroutines use it to find the row to remove.
	/// </summary>
	Dictionary<ulong, ChattingUserItemContainer> _csnToUserItem = new Dictionary<ulong, ChattingUserItemContainer>();
	/// <summary>
	/// Dialog currently opened by this controller. While it is non-null, no other delete or
	/// change-channel dialog opens. Each dialog callback sets it back to null.
	/// </summary>
	DialogBackground _tempDB;
	/// <summary>
	/// True while a server request coroutine is waiting for its answer. It stops a second friend,
	/// delete or channel request from starting.
	/// </summary>
	bool _inTransaction = false;
	/// <summary>
	/// Time.time of the last accepted send or of the last send blocked by the throttle.
	/// </summary>
	float _lastChatInputTime = 0f;
	/// <summary>
	/// Row highlighted while its popup menu is open.
	/// </summary>
	ChattingUserItemContainer _selectedUserItem = null;
	/// <summary>
	/// Tab the caller asked for. show copies it into _currChatMode and may then replace it.
	/// </summary>
	ChatType _initChatMode = ChatType.ALL;
	/// <summary>
	/// Tab now shown. refreshChat and DisplayMessage filter by it, and it decides the send type and
	/// the target button's role.
	/// </summary>
	ChatType _currChatMode = ChatType.ALL;
	/// <summary>
	/// Only NORMAL attaches the name-click menu to chat rows and adds char-info and remove entries
	/// to the user row menu.
	/// </summary>
	ChatMode _chatMode = ChatMode.NORMAL;

	#region IUIObject
	/// <summary>
	/// CommClient calls this when friend data changes. With the window and panel visible, the count
	/// label is updated at once and the rows are rebuilt only when the friend tab is the one
	/// showing. Otherwise the work is deferred.
	/// </summary>
	void CommClient.IUIObject.UpdateFriendsList()
	{
		if (gameObject.activeSelf && _userListPanel.activeSelf)
		{
			List<FriendInfo> list = CommClient.Instance.GetFriendsList();
			updateUserTab(_friendTabCount, list);
			if (_isFriendMode)
			{
				updateUserMap(list);
			}
		}
		else
		{
			// refreshUserListPanel recomputes the friend count the next time it runs, for example
			// when the panel is unfolded or the tab is switched.
			_needFriendListUpdate = true;
		}
	}

	void CommClient.IUIObject.UpdateGuildMemberList()
	{
		if (gameObject.activeSelf && _userListPanel.activeSelf)
		{
			List<FriendInfo> list = CommClient.Instance.GetGuildMemberList();
			updateUserTab(_guildTabCount, list);
			if (!_isFriendMode)
			{
				updateUserMap(list);
			}
		}
		else
		{
			_needGuildListUpdate = true;
		}
	}

	/// <summary>
	/// Notice, system, error and other-server messages are always appended. Any other message is
	/// appended only when its type is the current tab; otherwise that tab's notification icon is
	/// lit. Example: a PARTY message arrives while ALL is showing, so the party icon turns on and
	/// nothing is added.
	/// </summary>
	void CommClient.IUIObject.DisplayMessage(CommClient.ChatItem chatItem)
	{
		if (!gameObject.activeSelf)
			return;

		if (chatItem.chatType.Equals(ChatType.NOTIC) ||
			chatItem.chatType.Equals(ChatType.SYSTEM) ||
			chatItem.chatType.Equals(ChatType.ERROR) ||
			chatItem.chatType.Equals(ChatType.OTHER_SERVER))
		{
			;
		}
		else
		{
			// A whisper from someone else registers its sender as a whisper target even when the
			// whisper tab isn't showing, so the target is ready once the player switches tabs.
			if (chatItem.chatType.Equals(ChatType.WHISPER) &&
				!chatItem.csn.Equals(0u) && // not error message
				!chatItem.csn.Equals(JDGameData.GetSelCharNo())) // not self message
			{
				CommClient.Instance.AddWhisperTarget(chatItem.csn, chatItem.sender, chatItem.langId);
			}

			if (chatItem.chatType.Equals(_currChatMode))
			{
				;
			}
			else
			{
				if (chatItem.chatType.Equals(ChatType.WHISPER))
				{
					_chatWhisperNotiIcon.SetActive(true);
				}
				else if (chatItem.chatType.Equals(ChatType.PARTY))
				{
					_chatPartyNotiIcon.SetActive(true);
				}
				else if (chatItem.chatType.Equals(ChatType.GUILD))
				{
					_chatGuildNotiIcon.SetActive(true);
				}
				else
				{
					// Every remaining type, ALL included, lights the channel icon.
					_chatChannelNotiIcon.SetActive(true);
				}
				return;
			}
		}

		addChat(chatItem);
	}

	/// <summary>
	/// Adds the target, then either relabels the target button if whisper is already the tab, or
	/// switches tabs through onChatWhisperButton, which clears dirty flags and rebuilds the chat
	/// list.
	/// </summary>
	void CommClient.IUIObject.SelectWhisperTarget(uint csn, string charName, Lang langId)
	{
		if (!gameObject.activeSelf)
			return;

		CommClient.Instance.AddWhisperTarget(csn, charName, langId);
		if (_currChatMode.Equals(ChatType.WHISPER))
			refreshWhisperTarget();
		else
			onChatWhisperButton();
	}

	void CommClient.IUIObject.InviteUser(CommClient.InviteState state, FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel)
	{
		// nothing to do
	}
	#endregion


	#region MonoBehaviour Function
	/// <summary>
	/// Sets the localized labels and the text-field delegates once. The focus delegate on both
	/// fields handles the placeholder text.
	/// </summary>
	void Awake()
	{
		TorchStringTable strTab = TorchStringTable.Instance;

		_friendTabButton.Text = strTab.GetString("friend");
		_guildTabButton.Text = strTab.GetString("guild");

		_chatChannelButton.Text = strTab.GetString("comm_chat_all");
		_chatWhisperButton.Text = strTab.GetString("comm_chat_whisper");
		_chatGuildButton.Text = strTab.GetString("comm_chat_guild");
		_chatSendButton.Text = strTab.GetString("comm_chat_send");
		_chatContentField.Text = strTab.GetString("touch_and_input");

		_ccTitle.Text = strTab.GetString("setting_tc_channel");
		_ccValue.Text = CommClient.Instance.GetChannelName();
		_ccDesc.Text = strTab.GetString("setting_tc_desc");
		_ccChangeButton.Text = strTab.GetString("change");
		_ccField.SetFocusDelegate(onFocusMessage);

		_chatContentField.SetValidationDelegate(onValidation);
		_chatContentField.SetFocusDelegate(onFocusMessage);
	}

	/// <summary>
	/// Compares the new text's length with the field's current text and rejects any single edit
	/// that adds more than 10 characters, keeping the old text. Example: the field holds 5
	/// characters and a paste would make it 20; 20 - 5 = 15 &gt; 10, so the 5 characters stay.
	/// Typing one character at a time never trips this check.
	/// </summary>
	public string onValidation(UITextField field, string text)
	{
		const int MAX_CHARS = 10;

		if (text.Length - field.Text.Length > MAX_CHARS)
		{
			return field.Text;
		}

		return text;
	}

	
	void OnDestroy()
	{
	}
	#endregion


	/// <summary>
	/// Gaining focus empties the field, which removes the placeholder or channel name and also any
	/// text already typed. Losing focus with an empty field puts back the placeholder for the chat
	/// field or the current channel name for the channel field.
	/// </summary>
	void onFocusMessage(UITextField textMessage, bool gotFocus)
	{
		if (gotFocus)
		{
			textMessage.Text = string.Empty;
			if (textMessage == _ccField)
				_ccInvalid.gameObject.SetActive(false);
		}
		else
		{
			if (textMessage.Text.Length == 0)
			{
				if (textMessage == _chatContentField)
				{
					textMessage.Text = TorchStringTable.Instance.GetString("touch_and_input");
				}
				else if (textMessage == _ccField)
				{
					textMessage.Text = CommClient.Instance.GetChannelName();
				}
			}
		}
	}


	/// <summary>
	/// Opening lays out the widths, resets per-open state, registers with CommClient, rebuilds the
	/// user list, picks the tab and rebuilds the chat. Closing unregisters and sends the window to
	/// the back of the UI stack.
	/// </summary>
	void show(bool visible)
	{
		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
		if (null != localPC)
		{
			// The local character's weapon elemental effect is hidden while the window is open and
			// shown again when it closes.
			localPC.ShowWeaponElementalEffect(!visible);
		}

		gameObject.SetActive(visible);

		if (visible)
		{
			CommClient client = CommClient.Instance;

			// Anchors are positioned before their localPosition is read, so totalWidth matches the
			// current screen.
			_anchorLeft.PositionOnScreen();
			_anchorRight.PositionOnScreen();

			// Example: anchors at x -600 and 600 give totalWidth 1200. The input field width is
			// 1200 - 460 = 740. With a user list viewable width of 300, the chat box is 1200 - 300
			// - 60 = 840 wide and the chat list sits at x = -420 - 30 = -450.
			float totalWidth = _anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x;

			var chatListPos = _chatList.transform.localPosition;
			float chatListWidth = totalWidth - 230f - 230f;

			var chatBoxWidth = totalWidth - _userList.viewableArea.x - 60f;
			_chatContentField.SetSize(chatListWidth, _chatContentField.height);
			_chatContentField.spriteText.maxWidth = chatListWidth;
			_chatContentField.UpdateCollider();

			_chatList.viewableArea = new Vector2(chatBoxWidth, _chatList.viewableArea.y);
			chatListPos.x = -chatBoxWidth / 2f - 30f;
			_chatList.transform.localPosition = chatListPos;
			_chatList.UpdateCamera();

			// Both update flags are set so that refreshUserListPanel below recomputes both tab
			// counts from current data.
			_isFriendMode = true;
			_currChatMode = _initChatMode;
			_needFriendListUpdate = true;
			_needGuildListUpdate = true;
			_chatPartyButton.Text = TorchStringTable.Instance.GetString(
				(JDConfig.Instance.IsVillage()) ? "comm_chat_town" : "comm_chat_party");

			_popupMenu.Hide();
			_chatUserMenu.Hide();
			// AddView is what makes the IUIObject callbacks reach this window. The closing path
			// removes it again.
			client.AddView(this);
			// Starts a friend and guild list refresh. Its results arrive later through
			// UpdateFriendsList and UpdateGuildMemberList.
			triggerCommUpdate();

			_userListPanel.SetActive(true);
			_unfoldButton.gameObject.SetActive(false);
			_foldButton.gameObject.SetActive(true);

			refreshUserListPanel();
			// The party-preferred in-game mode keeps the requested tab. Every other mode reopens
			// on the tab of the newest stored message, overriding _initChatMode, and clears that
			// tab's dirty flag.
			if (_chatMode != ChatMode.CHAT_ONLY_PARTY_PREFERRED)
			{
				List<CommClient.ChatItem> chattingList = client.GetAllChattings();
				if (chattingList.Count > 0)
				{
					CommClient.ChatItem item = chattingList[chattingList.Count - 1];
					switch (item.tabType)
					{
						case ChatType.GUILD:
							_currChatMode = ChatType.GUILD;
							client.ChatGuildDirty = false;
							break;
						case ChatType.PARTY:
							_currChatMode = ChatType.PARTY;
							client.ChatPartyDirty = false;
							break;
						case ChatType.WHISPER:
							_currChatMode = ChatType.WHISPER;
							client.ChatWhisperDirty = false;
							// Reopening on a whisper makes its sender the target, unless the last
							// whisper was the player's own or an error message.
							if (!item.csn.Equals(0u) && !item.csn.Equals(JDGameData.GetSelCharNo()))
							{
								client.AddWhisperTarget(item.csn, item.sender, item.langId);
							}
							break;
						default:
							_currChatMode = ChatType.ALL;
							client.ChatChannelDirty = false;
							break;
					}
				}
			}

			// Must run after _currChatMode is final, because it sets the tab buttons, the icons
			// and the target label and rebuilds the chat list.
			refreshChannelTab();
		}
		else
		{
			CommClient.Instance.RemoveView(this);
			UIStackManager.Instance.MakeFarthest(gameObject);
		}
	}

	void refreshChannelName()
	{
		_chatChannelButton.Text = string.Format("CH. {0}", CommClient.Instance.GetChannelName());
	}

	void refreshWhisperTarget()
	{
		CommClient.WhisperTarget target = CommClient.Instance.GetLastWhisperTarget();
		_chatTargetButton.Text = (null != target) ? target.charName : TorchStringTable.Instance.GetString("comm_chat_whisper");
	}

	/// <summary>
	/// The current tab's button is disabled and the other three are enabled. Icons mirror
	/// CommClient's dirty flags. The target button shows the whisper target, the party or town
	/// label, the guild label, or the change-channel label. In the last case the channel button
	/// also shows "CH. " plus the channel name. The method ends by rebuilding the chat list.
	/// </summary>
	void refreshChannelTab()
	{
		CommClient client = CommClient.Instance;
        
		UIUtility.SetButtonEnabled(_chatChannelButton, !_currChatMode.Equals(ChatType.ALL));
		UIUtility.SetButtonEnabled(_chatWhisperButton, !_currChatMode.Equals(ChatType.WHISPER));
		UIUtility.SetButtonEnabled(_chatPartyButton, !_currChatMode.Equals(ChatType.PARTY));
		UIUtility.SetButtonEnabled(_chatGuildButton, !_currChatMode.Equals(ChatType.GUILD));

		_chatChannelNotiIcon.SetActive(client.ChatChannelDirty);
		_chatWhisperNotiIcon.SetActive(client.ChatWhisperDirty);
		_chatPartyNotiIcon.SetActive(client.ChatPartyDirty);
		_chatGuildNotiIcon.SetActive(client.ChatGuildDirty);

		if (_currChatMode.Equals(ChatType.WHISPER))
			refreshWhisperTarget();
		else if (_currChatMode.Equals(ChatType.PARTY))
			_chatTargetButton.Text = _chatPartyButton.Text;
		else if (_currChatMode.Equals(ChatType.GUILD))
			_chatTargetButton.Text = TorchStringTable.Instance.GetString("comm_chat_guild");
		else
		{
			_chatTargetButton.Text = TorchStringTable.Instance.GetString("change_channel");
			refreshChannelName();
		}

		refreshChat();
	}

	
	void clearChattingItemCache()
	{
		_chatList.ClearList(true);
	}

	/// <summary>
	/// A negative index appends the new row at the end of _chatList. Otherwise the row is inserted
	/// at that position.
	/// </summary>
	ChattingChatItemContainer getCachedChattingItem(int index)
	{
		if (index < 0)
			index = _chatList.Count;

		ChattingChatItemContainer item = _chatList.CreateItem(_chatItemPrefab, index) as ChattingChatItemContainer;
		return item;
	}
	

	void clearUserItemPool()
	{
		_userList.ClearList(true);
	}

	ChattingUserItemContainer getCachedUserItem()
	{
		ChattingUserItemContainer item = _userList.CreateItem(_userItemPrefab) as ChattingUserItemContainer;
		return item;
	}
	
	void moveBackToCache(ChattingUserItemContainer item)
	{
		_userList.RemoveItem(item);
	}

	/// <summary>
	/// Builds the name-click menu: whisper and char info always, and add friend only when the
	/// sender isn't in the friend list. The menu's y follows the clicked name: it subtracts the
	/// head anchor's y when the name is above the menu origin and the tail anchor's y otherwise,
	/// then adds _chatUserMenuOffsetY.
	/// </summary>
	void chatClickCallback(Transform pos, CommClient.ChatItem chatItem)
	{
		List<PopupMenuController.MenuEntry> menuEntry = new List<PopupMenuController.MenuEntry>();
		TorchStringTable strTab = TorchStringTable.Instance;

		menuEntry.Add(new PopupMenuController.MenuEntry(strTab.GetString("comm_quick_whisper"), UserMenuResult.RESULT_WHISPER.ToString()));
		menuEntry.Add(new PopupMenuController.MenuEntry(strTab.GetString("comm_quick_charinfo"), UserMenuResult.RESULT_CHARINFO.ToString()));
		if (CommClient.Instance.GetFriendInfo(chatItem.csn) == null)
			menuEntry.Add(new PopupMenuController.MenuEntry(strTab.GetString("add_friend"), UserMenuResult.RESULT_REQUESTFRIEND.ToString()));

		_chatUserMenu._menuEntry = menuEntry.ToArray();
		_chatUserMenu.Apply();
		_chatUserMenu.Show((ctrl) =>
		{
			string retVal = ctrl.Result;

			if (retVal.Equals(UserMenuResult.RESULT_WHISPER.ToString()))
			{
				// When whisper isn't the current tab, this sets _currChatMode directly and
				// rebuilds. Unlike onChatWhisperButton, it leaves the previous tab's dirty flag as
				// it is.
				CommClient.Instance.SelectWhisperTarget(chatItem.csn, chatItem.sender, chatItem.langId);

				if (_currChatMode.Equals(ChatType.WHISPER))
					refreshWhisperTarget();
				else
				{
					_currChatMode = ChatType.WHISPER;
					refreshChannelTab();
				}
			}
			else if (retVal.Equals(UserMenuResult.RESULT_CHARINFO.ToString()))
			{
				CharDetailDialogController.ShowCharDetail(chatItem.csn);
			}
			else if (retVal.Equals(UserMenuResult.RESULT_REQUESTFRIEND.ToString()))
			{
				// No friend request starts while another server request is still running.
				if (!_inTransaction)
					StartCoroutine(processCreateFriend(chatItem.sender));
			}
			return false;
		});

		_chatUserName.SetLangId(chatItem.langId);
		_chatUserName.Text = chatItem.sender;
		Vector3 targetPos = UIUtility.GetRelativeLocalPosition(pos, _chatUserMenu.transform);
		Vector3 menuPos = _chatUserMenu.transform.localPosition;
		menuPos.y = _chatUserMenuOffsetY + targetPos.y - ((targetPos.y > 0) ? _chatUserMenu._menuHeadPos.localPosition.y : _chatUserMenu._menuTailPos.localPosition.y);
		_chatUserMenu.transform.localPosition = menuPos;
	}

	/// <summary>
	/// The flag and spinner are cleared before the answer is handled, so dialogs shown afterwards
	/// can start new actions. Socket errors and timeouts show a dialog and stop. Other RPC error
	/// codes fall through to reading the answer.
	/// </summary>
	IEnumerator processCreateFriend(string name)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_CreateFriendReq(rpc, name));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;

		switch (rpc._errorCode)
		{
			case RPCContext.RPCError.OK:
				break;
			case RPCContext.RPCError.SOCKET_ERROR:
				ErrorDialog.ShowConnectionFailed();
				yield break;
			case RPCContext.RPCError.TIMEOUT:
				ErrorDialog.ShowRequestFailed();
				yield break;
		}

		CreateFriendAns ans = CommClient.Instance.Deserialize<CreateFriendAns>(rpc._ans);

		if (ans.errorCode.Equals(ErrorCode.NONE))
		{
			DialogBackground.ShowOKDialog("notice", "send_friend_request_ok", name);
		}
		else
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
		}
	}
	
	/// <summary>
	/// NORMAL gives full menus. CHAT_ONLY drops the name-click menu and the char-info and remove
	/// entries. CHAT_ONLY_PARTY_PREFERRED does the same and also keeps the requested tab in show.
	/// </summary>
	public enum ChatMode
	{
		NORMAL,

		CHAT_ONLY,
		CHAT_ONLY_PARTY_PREFERRED
	}


	/// <summary>
	/// Walks the stored messages from newest to oldest and keeps always-shown types plus the
	/// current tab. Each kept message is inserted at index 0, so the list ends up oldest on top. It
	/// stops at _maxChatCount. Example: 50 matching messages with a limit of 30 show messages 21 to
	/// 50 in time order, scrolled to the last.
	/// </summary>
	void refreshChat()
	{
		List<CommClient.ChatItem> chatList = CommClient.Instance.GetAllChattings();

		_selectedUserItem = null;
		clearChattingItemCache();

		for (int i = chatList.Count - 1; i >= 0; i--)
		{
			CommClient.ChatItem item = chatList[i];

			if (item.tabType.Equals(ChatType.NOTIC) ||
				item.tabType.Equals(ChatType.SYSTEM) ||
				item.tabType.Equals(ChatType.OTHER_SERVER) ||
				item.tabType.Equals(ChatType.ERROR) ||
				item.tabType.Equals(_currChatMode))
			{
				;
			}
			else
				continue;

			if (_chatList.Count >= _maxChatCount)
				break;

			ChattingChatItemContainer chatItem = getCachedChattingItem(0);

			if (_chatMode == ChatMode.NORMAL)
				chatItem.SetNameClick(chatClickCallback);

			chatItem.Init(item, ChattingChatItemContainer.ChatAlign.ALIGN_CHATTING);
			chatItem.ScanChildren();
		}
		_chatList.RepositionItems();
		_chatList.ScrollToItem(_chatList.Count - 1, 0f);
	}

	/// <summary>
	/// At the limit, the oldest row (index 0) is detached, re-added at the end and filled with the
	/// new message, so the count stays at _maxChatCount. Below the limit, a new row is appended. A
	/// reused row keeps whatever name-click setting it already had.
	/// </summary>
	void addChat(CommClient.ChatItem chatItem)
	{
		ChattingChatItemContainer chatUI;
		if (_chatList.Count >= _maxChatCount)
		{
			chatUI = _chatList.GetItem(0) as ChattingChatItemContainer;
			_chatList.RemoveItem(0, false);
			_chatList.AddItem(chatUI);
		}
		else
		{
			chatUI = getCachedChattingItem(-1);

			if (_chatMode == ChatMode.NORMAL)
				chatUI.SetNameClick(chatClickCallback);
		}

		chatUI.Init(chatItem, ChattingChatItemContainer.ChatAlign.ALIGN_CHATTING);
		chatUI.ScanChildren();
		_chatList.RepositionItems();
		_chatList.ScrollToItem(chatUI, 0f);
	}


	void triggerCommUpdate()
	{
		StartCoroutine(CommClient.Instance.Process_UpdateFriendGuildList());
	}

	/// <summary>
	/// Writes "online/total". Example: 3 of 8 online gives "3/8", and a null list gives "0/0".
	/// </summary>
	static void updateUserTab(SpriteText countText, List<FriendInfo> friends)
	{
		int online = 0;
		int total;

		if (friends == null)
			total = 0;
		else
		{
			foreach (FriendInfo item in friends)
			{
				if (item.online)
					online++;
			}
			total = friends.Count;
		}

		countText.Text = string.Format("{0}/{1}", online, total);
	}


	/// <summary>
	/// The active user tab's button is disabled. Counts are recomputed only for lists flagged as
	/// changed. The visible list is always passed to updateUserMap, which skips the rebuild when
	/// nothing differs.
	/// </summary>
	void refreshUserListPanel()
	{
		UIUtility.SetButtonEnabled(_friendTabButton, !_isFriendMode);
		UIUtility.SetButtonEnabled(_guildTabButton, _isFriendMode);

		if (_needFriendListUpdate)
		{
			_needFriendListUpdate = false;
			updateUserTab(_friendTabCount, CommClient.Instance.GetFriendsList());
		}

		if (_needGuildListUpdate)
		{
			_needGuildListUpdate = false;
			updateUserTab(_guildTabCount, CommClient.Instance.GetGuildMemberList());
		}

		List<FriendInfo> infoList;
		if (_isFriendMode)
			infoList = CommClient.Instance.GetFriendsList();
		else
			infoList = CommClient.Instance.GetGuildMemberList();

		updateUserMap(infoList);
	}

	/// <summary>
	/// Fast path: when the counts match, every csn already has a row and CheckUpdate reports no
	/// change for any of them, the rows are kept. Otherwise all rows and map entries are dropped
	/// and rebuilt. A null list leaves the panel empty.
	/// </summary>
	void updateUserMap(List<FriendInfo> infoList)
	{
		if (infoList != null &&
			infoList.Count == _csnToUserItem.Count)
		{
			bool update = false;
			foreach (FriendInfo info in infoList)
			{
				ChattingUserItemContainer item;
				if (!_csnToUserItem.TryGetValue(info.csn, out item) || item.CheckUpdate(info))
				{
					update = true;
					break;
				}
			}

			if (!update)
				return;
		}

		_csnToUserItem.Clear();
		clearUserItemPool();

		if (infoList != null)
		{
			// Sorts in place the list object CommClient returned: online entries first, then by
			// level from high to low. Example: two online entries at levels 10 and 25 compare as
			// 25 - 10 = 15, so the level 25 entry comes first.
			infoList.Sort((FriendInfo lhs, FriendInfo rhs) =>
			{
				if (lhs.online != rhs.online)
					return lhs.online ? -1 : 1; // true를 상위검색

				return (int)(rhs.level - lhs.level);
			});

			foreach (FriendInfo info in infoList)
			{
				ChattingUserItemContainer item = getCachedUserItem();

				item.Init(info, onCommunityUserClick);
				_csnToUserItem.Add(info.csn, item);
			}

			// Scrolls back to the first row after a rebuild.
			_userList.ScrollToItem(0, 1f);
		}
	}

	/// <summary>
	/// Whisper is offered only for an online user other than the player. NORMAL mode adds char info
	/// plus a remove entry: remove friend on the friend tab, or remove member on the guild tab when
	/// the player's authLevel is "M" and the row isn't the player. Both remove entries share
	/// RESULT_REMOVEFRIEND. With no entries, no menu opens and the previous selection stays
	/// cleared.
	/// </summary>
	void onCommunityUserClick(ChattingUserItemContainer item)
	{
		if (_selectedUserItem != null)
			_selectedUserItem.SetSelect(false);

		TorchStringTable strTab = TorchStringTable.Instance;
		FriendInfo friend = item.InfoFriend;
		bool online = friend.online;
		bool myself = friend.csn.Equals(JDGameData.GetSelCharNo());
		List<PopupMenuController.MenuEntry> menuEntry = new List<PopupMenuController.MenuEntry>();

		if (online && !myself)
			menuEntry.Add(new PopupMenuController.MenuEntry(strTab.GetString("comm_quick_whisper"), UserMenuResult.RESULT_WHISPER.ToString()));
        
		if (_chatMode == ChatMode.NORMAL)
		{
			menuEntry.Add(new PopupMenuController.MenuEntry(strTab.GetString("comm_quick_charinfo"), UserMenuResult.RESULT_CHARINFO.ToString()));
			if (_isFriendMode)
			{
				menuEntry.Add(new PopupMenuController.MenuEntry(strTab.GetString("comm_quick_remove_friend"), UserMenuResult.RESULT_REMOVEFRIEND.ToString()));
			}
			else
			{
				GuildMemberInfo member = JDGameData.GetGuildMemberInfo();
				if (member != null && member.authLevel.Equals("M") && !myself)
					menuEntry.Add(new PopupMenuController.MenuEntry(strTab.GetString("comm_quick_remove_member"), UserMenuResult.RESULT_REMOVEFRIEND.ToString()));
			}
		}

		if (menuEntry.Count > 0)
		{
			_popupMenu._menuEntry = menuEntry.ToArray();
			_popupMenu.Apply();
			_selectedUserItem = item;
			_selectedUserItem.SetSelect(true);

			Vector3 targetPos = UIUtility.GetRelativeLocalPosition(_selectedUserItem.transform, _popupMenu.transform);
			Vector3 menuPos = _popupMenu.transform.localPosition;
			// Places the menu at the row's height, shifted sideways by _userMenuHOffset.
			_popupMenu.transform.localPosition = new Vector3(targetPos.x + _userMenuHOffset, targetPos.y, menuPos.z);

			_popupMenu.Show(onUserMenuCallback);
		}
	}
    

	/// <summary>
	/// Each name's ToString() is the result string stored in menu entries and compared in the
	/// callbacks.
	/// </summary>
	enum UserMenuResult
	{
		RESULT_WHISPER,
		RESULT_CHARINFO,
		RESULT_REMOVEFRIEND,
		RESULT_REQUESTFRIEND,
	}

	/// <summary>
	/// The loop body runs at most once because of the break; a null selection skips it. The
	/// selection is cleared before acting. The remove entry is routed by _isFriendMode, and member
	/// removal re-checks _inTransaction and the "M" authority level.
	/// </summary>
	bool onUserMenuCallback(PopupMenuController ctrl)
	{
		while (_selectedUserItem != null)
		{
			string retVal = ctrl.Result;

			var prevSelect = _selectedUserItem;
			_selectedUserItem.SetSelect(false);
			_selectedUserItem = null;

			if (retVal.Equals(UserMenuResult.RESULT_WHISPER.ToString()))
			{
				FriendInfo selectedInfo = prevSelect.InfoFriend;
				CommClient.Instance.SelectWhisperTarget(selectedInfo.csn, selectedInfo.charName, selectedInfo.langId);

				if (_currChatMode.Equals(ChatType.WHISPER))
					refreshWhisperTarget();
				else
				{
					_currChatMode = ChatType.WHISPER;
					refreshChannelTab();
				}
			}
			else if (retVal.Equals(UserMenuResult.RESULT_CHARINFO.ToString()))
			{
				FriendInfo selectedInfo = prevSelect.InfoFriend;
				CharDetailDialogController.ShowCharDetail(selectedInfo.csn);
			}
			else if (retVal.Equals(UserMenuResult.RESULT_REMOVEFRIEND.ToString()))
			{
				if (_isFriendMode)
					showDelFriendDialog(prevSelect.InfoFriend);
				else
				{
					GuildMemberInfo selfInfo = JDGameData.GetGuildMemberInfo();
					if (!_inTransaction && selfInfo != null && selfInfo.authLevel.Equals("M"))
						showDelMemberDialog(prevSelect.InfoFriend);
				}
			}

			break;
		}
		return false;
	}

	/// <summary>
	/// Does nothing while a request runs or another of this class's dialogs is open. Confirming
	/// starts processDeleteFriend, and the callback clears _tempDB so later dialogs can open.
	/// </summary>
	void showDelFriendDialog(FriendInfo info)
	{
		if (_inTransaction || _tempDB != null)
		{
			return;
		}

		TorchStringTable strTab = TorchStringTable.Instance;
		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = strTab.GetString("comm_quick_remove_friend");
		_tempDB._ContentText.Text = string.Format(strTab.GetString("comm_del_friend_content"), info.charName);
		_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[2] {
			new DialogBackground.ButtonInfo(strTab.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
			new DialogBackground.ButtonInfo(strTab.GetString("comm_del_friend"), "DIALOG_BACKGROUND_YES") };
		_tempDB._ContentWidth = 700f;
		_tempDB._ContentHeight = 200f;
		_tempDB._Callback = (db) =>
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;

			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				StartCoroutine(processDeleteFriend(info.csn));
			}
		};
		_tempDB.Apply();
		_tempDB.Show();
	}

	/// <summary>
	/// Same guard and flow as the friend dialog, but the body is the _delMemberContent object. Its
	/// texts are filled before Apply and Show. Confirming starts processDeleteGuildMember.
	/// </summary>
	void showDelMemberDialog(FriendInfo info)
	{
		if (_inTransaction || _tempDB != null)
		{
			return;
		}

		TorchStringTable strTab = TorchStringTable.Instance;

		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = strTab.GetString("comm_quick_remove_member");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _delMemberContent;
		_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[2] {
			new DialogBackground.ButtonInfo(strTab.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
			new DialogBackground.ButtonInfo(strTab.GetString("comm_del_member"), "DIALOG_BACKGROUND_YES") };
		_tempDB._ContentWidth = 700f;
		_tempDB._ContentHeight = 200f;
		_tempDB._Callback = (db) =>
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				StartCoroutine(processDeleteGuildMember(info.csn));
			}
		};

		_delMemberContentText.Text = string.Format(strTab.GetString("comm_del_member_content"), info.charName);
		UIUtility.SetTextWithIconOnLeft(_delMemberDescText, strTab.GetString("comm_del_member_desc"));
		_tempDB.Apply();
		_tempDB.Show();
	}

	/// <summary>
	/// On the ALL tab this opens the channel dialog. On the whisper tab it lists stored targets,
	/// capped by the number of menu buttons, and does nothing when there are none. Party and guild
	/// tabs do nothing. Each entry carries csn, name and language id joined by tabs, for example
	/// "123\tName\t1", and the callback splits and parses this back. An empty result means nothing
	/// was picked.
	/// </summary>
	void onTargetButton()
	{
		if (_currChatMode.Equals(ChatType.ALL))
		{
			showChangeChannelDialog();
		}
		else if (_currChatMode.Equals(ChatType.WHISPER))
		{
			List<CommClient.WhisperTarget> targets = CommClient.Instance.GetAllWhisperTargets();
			if (targets.Count == 0)
				return;

			List<PopupMenuController.MenuEntry> menuEntry = new List<PopupMenuController.MenuEntry>();
			for (int i = 0; i < targets.Count && i < _popupMenu._menuButtons.Length; i++)
			{
				CommClient.WhisperTarget target = targets[i];
				menuEntry.Add(new PopupMenuController.MenuEntry(target.charName,
					string.Format("{0}\t{1}\t{2}", target.csn, target.charName, (uint)target.langId)));
			}

			_popupMenu._menuEntry = menuEntry.ToArray();
			_popupMenu.Apply();

			Vector3 targetPos = UIUtility.GetRelativeLocalPosition(_chatTargetButton.transform, _popupMenu.transform);
			Vector3 menuPos = _popupMenu.transform.localPosition;
			// Raises the menu by half its height plus _whisperMenuVOffset. Example: 4 entries with
			// a _menuStep of 40 add 80.
			_popupMenu.transform.localPosition = new Vector3(targetPos.x,
				targetPos.y + _whisperMenuVOffset + _popupMenu._menuEntry.Length * _popupMenu._menuStep / 2f, menuPos.z);

			_popupMenu.Show((ctrl) =>
			{
				if (!ctrl.Result.Equals(string.Empty))
				{
					string[] ret = ctrl.Result.Split(new char[] { '\t' });
					CommClient.Instance.SelectWhisperTarget(UInt32.Parse(ret[0]), ret[1], (Lang)UInt32.Parse(ret[2]));
				}
				return false;
			});
		}
	}
	
	/// <summary>
	/// Opens a square dialog with _changeChannelContent as its body and only a close button. The
	/// change itself happens in onChangeChannelButton.
	/// </summary>
	void showChangeChannelDialog()
	{
		if (_inTransaction || _tempDB != null)
		{
			return;
		}

		TorchStringTable strTab = TorchStringTable.Instance;

		_tempDB = DialogBackground.CreateSquareDialogBackground();
		_tempDB._TitleText.Text = strTab.GetString("change_channel");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _changeChannelContent;
		_tempDB._ContentWidth = 380f;
		_tempDB._ContentHeight = 200f;
		_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[1] { new DialogBackground.ButtonInfo(strTab.GetString("close"), "DIALOG_BACKGROUND_BACK") };
		_tempDB._Callback = (db) =>
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
		};

		_ccField.Text = CommClient.Instance.GetChannelName();
		_ccInvalid.gameObject.SetActive(false);
		_tempDB.Apply();
		_tempDB.Show();
	}

	/// <summary>
	/// The parsed server and channel numbers must both be above 0. The server must be known to
	/// LoginClient and the channel number must be below 100. Example: with the current server and
	/// channel 5, processChangeChannel(5) runs; channel 100 shows the invalid text. A matching
	/// other server reconnects through processChangeServer. Every failed check shows the invalid
	/// message.
	/// </summary>
	void onChangeChannelButton()
	{
		if (_inTransaction)
		{
			return;
		}

		string channelData = _ccField.Text;
		uint serverNo, channelNo;
		CommClient.ParseChannelName(channelData, out serverNo, out channelNo);
		if (serverNo > 0 && channelNo > 0)
		{
			if (LoginClient.Instance.GetCommunityServer(serverNo) == null)
			{
				UIUtility.SetTextWithIconOnLeft(_ccInvalid, TorchStringTable.Instance.GetString("invalid_channel"));
				_ccInvalid.gameObject.SetActive(true);
				return;
			}

			if (channelNo >= 100)
			{
				UIUtility.SetTextWithIconOnLeft(_ccInvalid, TorchStringTable.Instance.GetString("invalid_channel"));
				_ccInvalid.gameObject.SetActive(true);
				return;
			}

			if (serverNo == CommClient.Instance.GetServerNo())
			{
				StartCoroutine(processChangeChannel(channelNo));
				return;
			}	
			else
			{
				// Repeats the lookup already checked above, so a known server reaches
				// processChangeServer here.
				ServerItem itemServer = LoginClient.Instance.GetCommunityServer(serverNo);
				if (itemServer != null)
				{
					StartCoroutine(processChangeServer(serverNo, channelNo));
					return;
				}
			}
		}

		UIUtility.SetTextWithIconOnLeft(_ccInvalid, TorchStringTable.Instance.GetString("invalid_channel"));
		_ccInvalid.gameObject.SetActive(true);
	}

	/// <summary>
	/// Stops silently when CheckDefaultError returns true, and shows the answer's error code when
	/// it isn't NONE. On success the friend is removed in CommClient and its row is taken out of
	/// the list.
	/// </summary>
	IEnumerator processDeleteFriend(uint csn)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_DeleteFriendReq(rpc, csn));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;

		switch (rpc._errorCode)
		{
			case RPCContext.RPCError.OK:
				break;
			default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode))
					yield break;
				break;
		}

		DeleteFriendAns ans = CommClient.Instance.Deserialize<DeleteFriendAns>(rpc._ans);

		if (ans.errorCode != ErrorCode.NONE)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		ChattingUserItemContainer found;
		if (_csnToUserItem.TryGetValue(csn, out found))
		{
			CommClient.Instance.DeleteFriend(found.InfoFriend);
			moveBackToCache(found);
		}
	}

	/// <summary>
	/// Same flow as processDeleteFriend, for a guild member through CommClient.DeleteGuildMember.
	/// </summary>
	IEnumerator processDeleteGuildMember(uint csn)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_DeleteGuildMemberReq(rpc, csn));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;

		switch (rpc._errorCode)
		{
			case RPCContext.RPCError.OK:
				break;
			default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode))
					yield break;
				break;
		}

		DeleteGuildMemberAns ans = CommClient.Instance.Deserialize<DeleteGuildMemberAns>(rpc._ans);

		if (ans.errorCode != ErrorCode.NONE)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		ChattingUserItemContainer found;
		if (_csnToUserItem.TryGetValue(csn, out found))
		{
			CommClient.Instance.DeleteGuildMember(found.InfoFriend);
			moveBackToCache(found);
		}
	}

	/// <summary>
	/// On success, stores the new server and channel, relabels the channel button through
	/// NotifyChatting, and updates the dialog's channel value text.
	/// </summary>
	IEnumerator processChangeChannel(uint channelNo)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_ChangeChatChannelReq(rpc, channelNo));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;

		switch (rpc._errorCode)
		{
			case RPCContext.RPCError.OK:
				break;
			default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode))
					yield break;
				break;
		}

		CommClient ci = CommClient.Instance;
		ChangeChatChannelAns ans = ci.Deserialize<ChangeChatChannelAns>(rpc._ans);

		if (ans.errorCode.Equals(ErrorCode.NONE))
		{
			ci.SetChannel(ans.serverNo, ans.channelNo);
			NotifyChatting(false, false, true);
			_ccValue.Text = ci.GetChannelName();
		}
		else
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
		}
	}

	/// <summary>
	/// _inTransaction is set before the current connection is closed, so no request starts in
	/// between. Success stores the channel and the guild info from the login answer, and flags the
	/// guild list as changed. Unlike the other coroutines, the answer is read from rpc.Data rather
	/// than deserialized.
	/// </summary>
	IEnumerator processChangeServer(uint serverNo, uint channelNo)
	{
		_inTransaction = true;

		CommClient.Instance.GracefulClose();

		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_ConnectAndLoginReq(rpc, serverNo, channelNo));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;

		switch (rpc._errorCode)
		{
			case RPCContext.RPCError.OK:
				break;
			default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode))
					yield break;
				break;
		}

		CommClient ci = CommClient.Instance;
		CommLoginAns ans = (CommLoginAns)rpc.Data;

		if (ans.errorCode.Equals(ErrorCode.NONE))
		{
			ci.SetChannel(ans.serverNo, ans.channelNo);
			JDGameData.SetGuildInfo(ans.guildInfo, ans.guildMemberInfo);
			NotifyChatting(false, true, true);
			_ccValue.Text = ci.GetChannelName();
		}
		else
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
		}
	}

	/// <summary>
	/// Rebuilds at once from the cached friend list. Fresh data arrives later through
	/// UpdateFriendsList.
	/// </summary>
	void onFriendTab()
	{
		if (_isFriendMode)
			return;

		_isFriendMode = true;
		StartCoroutine(CommClient.Instance.Process_UpdateFriendsList(true));
		refreshUserListPanel();
	}

	/// <summary>
	/// A guild member refresh is requested only when the player has guild info, but the panel is
	/// rebuilt either way.
	/// </summary>
	void onGuildTab()
	{
		if (!_isFriendMode)
			return;

		_isFriendMode = false;
		if (JDGameData.GetGuildInfo() != null)
			StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
		refreshUserListPanel();
	}
	

	/// <summary>
	/// Toggles the panel and swaps the fold and unfold buttons. Unfolding refreshes the panel so
	/// deferred updates are applied.
	/// </summary>
	void onListButton()
	{
		bool visible = _userListPanel.activeSelf;
		_userListPanel.SetActive(!visible);

		_foldButton.gameObject.SetActive(!visible);
		_unfoldButton.gameObject.SetActive(visible);

		if (!visible)
			refreshUserListPanel();
	}

	void onCloseButton()
	{
		show(false);
	}

	/// <summary>
	/// Clears the dirty flag of the tab being left. Any tab other than whisper, guild or party maps
	/// to the channel flag.
	/// </summary>
	void clearPrevChatDirty()
	{
		if (_currChatMode.Equals(ChatType.WHISPER))
		{
			CommClient.Instance.ChatWhisperDirty = false;
		}
		else if (_currChatMode.Equals(ChatType.GUILD))
		{
			CommClient.Instance.ChatGuildDirty = false;
		}
		else if (_currChatMode.Equals(ChatType.PARTY))
		{
			CommClient.Instance.ChatPartyDirty = false;
		}
		else
		{
			CommClient.Instance.ChatChannelDirty = false;
		}
	}

	void onChatAllButton()
	{
		if (_currChatMode.Equals(ChatType.ALL))
			return;

		clearPrevChatDirty();
		_currChatMode = ChatType.ALL;
		_chatChannelNotiIcon.SetActive(false);
		CommClient.Instance.ChatChannelDirty = false;
		refreshChannelTab();
	}
	
	void onChatWhisperButton()
	{
		if (_currChatMode.Equals(ChatType.WHISPER))
			return;

		clearPrevChatDirty();
		_currChatMode = ChatType.WHISPER;
		_chatWhisperNotiIcon.SetActive(false);
		CommClient.Instance.ChatWhisperDirty = false;
		refreshChannelTab();
	}

	void onChatPartyButton()
	{
		if (_currChatMode.Equals(ChatType.PARTY))
			return;

		clearPrevChatDirty();
		_currChatMode = ChatType.PARTY;
		_chatPartyNotiIcon.SetActive(false);
		CommClient.Instance.ChatPartyDirty = false;
		refreshChannelTab();
	}

	/// <summary>
	/// Switching to the guild tab needs guild membership; otherwise a notice is shown and the tab
	/// stays.
	/// </summary>
	void onChatGuildButton()
	{
		if (_currChatMode.Equals(ChatType.GUILD))
			return;

		if (JDGameData.GetGuildMemberInfo() == null)
		{
			DialogBackground.ShowOKDialog("notice", "comm_guild_need_in");
			return;
		}

		clearPrevChatDirty();
		_currChatMode = ChatType.GUILD;
		_chatGuildNotiIcon.SetActive(false);
		CommClient.Instance.ChatGuildDirty = false;
		refreshChannelTab();
	}

	/// <summary>
	/// Order of checks: a missing whisper target reports first, even for an empty message; then
	/// empty or placeholder text returns silently; then the throttle applies. A blocked send also
	/// resets the timer. Example: with an interval of 3 and a last send at 10.0, a tap at 11.5 is
	/// refused and the next send is allowed at 14.5.
	/// </summary>
	void onChatSendButton()
	{
		string msg = _chatContentField.Text;
		uint csn = 0u;

		TorchStringTable strTab = TorchStringTable.Instance;
		string defString = strTab.GetString("touch_and_input");

		if (_currChatMode.Equals(ChatType.WHISPER))
		{
			CommClient.WhisperTarget target = CommClient.Instance.GetLastWhisperTarget();
			if (target == null)
			{
				CommClient.Instance.AddErrorMessage(strTab.GetString("need_whisper_target"));
				return;
			}

			csn = target.csn;
		}

		if (msg.Length == 0 || msg.Equals(defString))
			return;

		if (Time.time - _lastChatInputTime < _chatReInputInterval)
		{
			CommClient.Instance.AddErrorMessage(strTab.GetString("warn_chat_toomany_input"));
			_lastChatInputTime = Time.time;
			return;
		}

		// The message is echoed locally before sending. If sending fails, the echo stays, an error
		// line is added and the typed text is kept.
		CommClient.Instance.AddMessage(_currChatMode, JDGameData.GetSelCharNo(), JDGameData.Name, msg, strTab.GetLangId(), 0f, false, false);
		if (!CommClient.Instance.SendChatReq(msg, _currChatMode, csn))
			CommClient.Instance.AddErrorMessage(strTab.GetString("server_disconnected"));
		else
		{
			_chatContentField.Text = strTab.GetString("touch_and_input");
			_lastChatInputTime = Time.time;
		}
	}
	
	#region Interface
	/// <summary>
	/// The back action closes the window and returns true.
	/// </summary>
	public override bool OnUIStackManagerBack()
	{
		onCloseButton();
		return true;
	}

	/// <summary>
	/// Reaches the controller only when the tagged window is on the UI stack. Flags are OR'd so
	/// pending updates aren't lost. The user list and channel label refresh even if the window is
	/// hidden.
	/// </summary>
	public static void NotifyChatting(bool friendChanged, bool guildChanged, bool channelChanged = false)
	{
		if (friendChanged || guildChanged || channelChanged)
		{
			UIStackManager stackManager = UIStackManager.Instance;
			if (stackManager == null)
				return;

			GameObject go = stackManager.ObjectByTag("UISTACK_CHATTING");
			if (go == null)
				return;

			ChattingController ctrl = go.GetComponent<ChattingController>();
			ctrl._needFriendListUpdate = ctrl._needFriendListUpdate || friendChanged;
			ctrl._needGuildListUpdate = ctrl._needGuildListUpdate || guildChanged;

			if (friendChanged || guildChanged)
				ctrl.refreshUserListPanel();

			if (channelChanged)
				ctrl.refreshChannelName();
		}
	}
	#endregion Interface


	/// <summary>
	/// Finds the tagged window or instantiates the "Menu_Chatting" prefab and adds it. Either way
	/// it is brought to the front and positioned. Returns null without a UIStackManager.
	/// </summary>
	static ChattingController getCtrl()
	{
		UIStackManager stackManager = UIStackManager.Instance;
		if (stackManager != null)
		{
			GameObject prefab = stackManager.ObjectByTag("UISTACK_CHATTING");
			if (prefab == null)
			{
				prefab = stackManager.InstantiateWithCachedPrefab("Menu_Chatting", null);
				stackManager.AddNearest("UISTACK_CHATTING", prefab, 0f);
			}
			else
			{
				stackManager.MakeNearest(prefab);
			}
			stackManager.Position(false);

			return prefab.GetComponent<ChattingController>();
		}
		return null;
	}

	/// <summary>
	/// The requested tab can still be replaced in show by the tab of the newest stored message.
	/// </summary>
	public static void ShowChatting(ChatType tabType = ChatType.ALL)
	{
		ChattingController ctrl = getCtrl();
		if (ctrl != null)
		{
			ctrl._chatMode = ChatMode.NORMAL;
			ctrl._initChatMode = tabType;
			ctrl.show(true);
		}
	}

	/// <summary>
	/// Training, duel and event rooms get CHAT_ONLY starting on ALL. Every other room type is
	/// party-preferred: it starts on PARTY and keeps that tab.
	/// </summary>
	public static void ShowChattingForInGame()
	{
		ChattingController ctrl = getCtrl();
		if (ctrl != null)
		{
			switch (JDConfig.Instance._roomType)
			{
				case RoomType.TRAINING:
				case RoomType.DUEL:
				case RoomType.EVENT:
					ctrl._chatMode = ChatMode.CHAT_ONLY;
					ctrl._initChatMode = ChatType.ALL;
					break;
				default:
					ctrl._chatMode = ChatMode.CHAT_ONLY_PARTY_PREFERRED;
					ctrl._initChatMode = ChatType.PARTY;
					break;
			}
			ctrl.show(true);
		}
	}
}
