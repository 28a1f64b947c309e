	/*
	 * Shows a modal dialog that lists friends or guild members, lets the user check one entry and
	 * send it a game invite, then closes once enough accept or deny responses have come back.
	 * ShowInvite reuses or creates the dialog object, wraps it in a square dialog background whose
	 * button callback calls close, and then calls show. show registers the controller as a
	 * CommClient view, requests a list update and builds the list through refreshTab. CommClient
	 * then calls back through the IUIObject methods: list changes rebuild the visible tab, and
	 * invite responses are counted against _waitCount. While the dialog is open,
	 * JDConfig.IsStopPlaying is forced to true, and the earlier value is restored on close.
	 */
	using System;
	using System.Collections.Generic;
	using PridaRix;
	using obritia.Common;
	using obritia.Comm;
	using obritia.Game;
	using UnityEngine;
	
	public class InviteDialogController : MonoBehaviour, CommClient.IUIObject {
		public TileButtonHandler _tabFriend;
		public TileButtonHandler _tabGuild;
		public SpriteText _inviteStatus;
		public SpriteText _tabStatus;
		public GameObject _inviteItemPrefab;
		public UIScrollList _inviteList;
	
		private bool _isGuildOnly;
		private bool _isFriendTab = true;
		/// <summary>
		/// Set when CommClient reports a list change for the tab that is not showing.
		/// </summary>
		private bool _needFriendListUpdate = true;
		private bool _needGuildListUpdate = true;
		private bool _lastIsStopPlaying;
	
		private int _available;
		private DialogBackground _db;
		/// <summary>
		/// Keyed by csn. onInviteListCallback only adds an entry while the dictionary is empty, so
		/// it holds at most one entry.
		/// </summary>
		private Dictionary<ulong, CommunityItemListContainer> _selected = new Dictionary<ulong, CommunityItemListContainer>();
		/// <summary>
		/// Number of invites attempted in the last commit; InviteUser compares _recvResponseCount
		/// against it to decide when to close.
		/// </summary>
		private int _waitCount;
		private int _recvResponseCount;
	
		#region interface IUIObject
		/// <summary>
		/// Rebuilds right away only if the friend tab is visible; otherwise the change is just
		/// flagged.
		/// </summary>
		void CommClient.IUIObject.UpdateFriendsList() {
			if(_isFriendTab) {
				refreshTab();
			} else {
				_needFriendListUpdate = true;
			}
		}
	
		void CommClient.IUIObject.UpdateGuildMemberList() {
			if(!_isFriendTab) {
				refreshTab();
			} else {
				_needGuildListUpdate = true;
			}
		}
	
		void CommClient.IUIObject.DisplayMessage(CommClient.ChatItem chatItem) {
			// do nothing
		}
	
		void CommClient.IUIObject.SelectWhisperTarget(uint csn, string charName, Lang langId) {
			// do nothing
		}
	
		void CommClient.IUIObject.InviteUser(CommClient.InviteState state, FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel) {
			// Responses that arrive while the dialog is hidden are ignored, so they never move the
			// counters.
			if(!this.gameObject.activeSelf) return;
			switch(state) {
			case CommClient.InviteState.SendInvite:
				break;
			case CommClient.InviteState.RecvAccept:
				_recvResponseCount++;
				// With one invite sent, _waitCount is 1, so the first accept or deny closes the
				// dialog. Clearing _db stops a later response from dismissing the background
				// twice, and re-adding the object under its tag lets ShowInvite find it again.
				if(_recvResponseCount == _waitCount) {
					close(false);
					if(null != _db) {
						DialogBackground.DEFAULT_CALLBACK(_db);
						_db = null;
						UIStackManager.Instance.AddFarthest("UISTACK_INVITE", this.gameObject);
					}
				}
				break;
			case CommClient.InviteState.RecvDeny:
				_recvResponseCount++;
				if(_recvResponseCount == _waitCount) {
					close(false);
					if(null != _db) {
						DialogBackground.DEFAULT_CALLBACK(_db);
						_db = null;
						UIStackManager.Instance.AddFarthest("UISTACK_INVITE", this.gameObject);
					}
				}
				break;
			}
		}
		#endregion interface IUIObject
	
		void Awake() {
			_inviteStatus.gameObject.SetActive(false);
		}
	
		void OnDestroy() {
			if(null != CommClient.Instance) {
				CommClient.Instance.RemoveView(this);
			}
		}
	
		/// <summary>
		/// In guild-only mode the friend tab button is relabelled "guild" and the guild tab is
		/// hidden; _isFriendTab becomes false so guild members are listed.
		/// </summary>
		private void show(DialogBackground db, int available = 0, bool guildOnly = false) {
			CommClient c = CommClient.Instance;
			TorchStringTable tst = TorchStringTable.Instance;
	
			_db = db;
			_available = available;
			this.gameObject.SetActive(true);
			_isGuildOnly = guildOnly;
			_isFriendTab = !guildOnly;
			if(guildOnly) {
				_tabFriend.Text = tst.GetString("guild");
				_tabGuild.gameObject.SetActive(false);
			} else {
				_tabFriend.Text = tst.GetString("friend");
				_tabGuild.Text = tst.GetString("guild");
				_tabGuild.gameObject.SetActive(true);
			}
	
			// Saved so that close can restore it when the dialog goes away.
			_lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
			JDConfig.Instance.IsStopPlaying = true;
			c.AddView(this);
			triggerCommUpdate();
			refreshTab();
			// A pending dirty request is cleared here and the top menu stats are refreshed.
			if(c.RequestDirty) {
				c.RequestDirty = false;
				TopMenuController.UpdateStat();
			}
		}
	
		/// <summary>
		/// Runs its checks in order: online, comVersion 0 or 146, availGameInvite, and not in one
		/// of six room types. The first check that fails sets a localized message looked up by the
		/// ErrorCode name; if all pass, the message is empty.
		/// </summary>
		public static bool IsInvitable(FriendInfo info, out string message) {
			if(false == info.online) {
				message = TorchStringTable.Instance.GetString(ErrorCode.USER_IS_NOT_ONLINE.ToString());
				return false;
			}
			switch(info.comVersion) {
			case 0:
			case 146:
				break;
			default:
				message = TorchStringTable.Instance.GetString(ErrorCode.INVITE_VERSION_MISMATCH.ToString());
				return false;
			}
			if(false == info.availGameInvite) {
				message = TorchStringTable.Instance.GetString(ErrorCode.INVITE_NOT_AVAILABLE.ToString());
				return false;
			}
			switch((RoomType)info.gameType) {
			case RoomType.TUTO:
			case RoomType.EVENT1v1:
			case RoomType.DAILY:
			case RoomType.PVP_IDLE:
			case RoomType.FRIENDLY_MATCH:
			case RoomType.DAILY_READY:
				message = TorchStringTable.Instance.GetString(ErrorCode.INVITE_INGAME.ToString());
				return false;
			}
			message = string.Empty;
			return true;
		}
	
		private void refreshTab() {
			// Only the tab that is not showing is clickable, and the friend tab is never clickable
			// in guild-only mode.
			UIUtility.SetButtonEnabled(_tabFriend, !_isFriendTab && !_isGuildOnly);
			UIUtility.SetButtonEnabled(_tabGuild, _isFriendTab);
			// Switching tabs or receiving a list update drops any checked entry.
			if(0 < _inviteList.Count)
				_inviteList.ClearList(true);
			if(0 < _selected.Count)
				_selected.Clear();
	
			List<FriendInfo> infoList;
			int total = 0;
			int available = 0;
			if(_isFriendTab) {
				infoList = CommClient.Instance.GetFriendsList();
			} else {
				infoList = CommClient.Instance.GetGuildMemberList();
			}
	
			if(null != infoList) {
				uint selCsn = JDGameData.GetSelCharNo();
				// Online entries come first, then entries not in one of the six blocked room
				// types, then higher level. Example: two online, available entries with levels 30
				// and 12 give 12 - 30 = -18, so level 30 sorts first.
				infoList.Sort((x, y)=> {
					if(x.online && !y.online)
						return -1;
					if(!x.online && y.online)
						return 1;
					bool xAvailable = true;
					bool yAvailable = true;
	
					switch((RoomType)x.gameType) {
					case RoomType.TUTO:
					case RoomType.EVENT1v1:
					case RoomType.DAILY:
					case RoomType.PVP_IDLE:
					case RoomType.FRIENDLY_MATCH:
					case RoomType.DAILY_READY:
						xAvailable = false;
						break;
					}
	
					switch((RoomType)y.gameType) {
					case RoomType.TUTO:
					case RoomType.EVENT1v1:
					case RoomType.DAILY:
					case RoomType.PVP_IDLE:
					case RoomType.FRIENDLY_MATCH:
					case RoomType.DAILY_READY:
						yAvailable = false;
						break;
					}
	
					if(xAvailable && !yAvailable)
						return -1;
					if(!xAvailable && yAvailable)
						return 1;
					return (int)(y.level - x.level);
				});
	
				foreach(FriendInfo info in infoList) {
					// The player's own character is skipped and not counted. Entries that cannot
					// be invited are still listed and add to total, but not to available.
					if(info.csn == selCsn) continue;
					string message = string.Empty;
					if(InviteDialogController.IsInvitable(info, out message)) {
						available++;
					}
					total++;
					CommunityItemListContainer item = _inviteList.CreateItem(_inviteItemPrefab) as CommunityItemListContainer;
					item.InitAsInvite(info, !_isFriendTab, onInviteListCallback);
				}
			}
			_tabStatus.Text = string.Format(TorchStringTable.Instance.GetString("invite_available_f"), available, total);
			_inviteList.ScrollToItem(0);
		}
	
		/// <summary>
		/// INVITE_ON unchecks and removes an entry that is selected. INVITE_OFF checks an entry
		/// only when nothing is selected, so a second entry cannot be checked until the first is
		/// cleared.
		/// </summary>
		private void onInviteListCallback(CommunityItemListContainer cont, CommunityItemListContainer.CallbackType type) {
			switch(type) {
			case CommunityItemListContainer.CallbackType.INVITE_ON:
				if(_selected.ContainsKey(cont.InfoFriend.csn)) {
					_selected.Remove(cont.InfoFriend.csn);
					cont.MakeChecked(false);
				}
				break;
			case CommunityItemListContainer.CallbackType.INVITE_OFF:
				if((false == _selected.ContainsKey(cont.InfoFriend.csn)) && (0 == _selected.Count)) {
					_selected.Add(cont.InfoFriend.csn, cont);
					cont.MakeChecked(true);
				}
				break;
			}
		}
	
		private void triggerCommUpdate() {
			StartCoroutine(CommClient.Instance.Process_UpdateFriendGuildList());
		}
	
		private void onTabFriend() {
			if(_isFriendTab) return;
			if(_isGuildOnly) return;
			_isFriendTab = true;
			refreshTab();
		}
	
		private void onTabGuild() {
			if(!_isFriendTab) return;
			_isFriendTab = false;
			refreshTab();
		}
	
		// true: close dialog
		private bool close(bool commit) {
			// Commit with an empty selection shows a notice and keeps the dialog open. Otherwise
			// it shows the send-invite popup with the current room data and sends one request per
			// selected entry, typed by the active tab. It returns false, so the dialog stays open
			// until InviteUser counts the responses. A non-commit call restores IsStopPlaying,
			// hides the dialog and returns true.
			CommClient c = CommClient.Instance;
			if(commit) {
				if(0 == _selected.Count) {
					DialogBackground.ShowOKDialog("notice", "invite_error_popup");
					return false;
				}
				List<CommunityItemListContainer> list = new List<CommunityItemListContainer>(_selected.Values);
				bool sentInvite = false;
				_waitCount = _selected.Count;
				_recvResponseCount = 0;
				GameInviteDialogController.ShowSendInvite(
						null,
						Network.Instance._roomContext.roomNo_,
						JDConfig.Instance.IsPVP() ? DeathMatchContext.Instance.MatchType : MatchType.FRIENDLY,
						Network.Instance._roomContext.energyCost_,
						JDConfig.Instance._levelIndex,
						SceneManager.Instance.CrackLevel
				);
				foreach(var item in list) {
					FriendInfo info = item.InfoFriend;
					bool result;
					if(_isFriendTab)
						result = c.SendInviteCharReq(info, InviteCharReq.InviteType.CHAT_CHARID);
					else
						result = c.SendInviteCharReq(info, InviteCharReq.InviteType.CHAT_GUILD);
	
					// Only entries whose request was sent are unchecked and removed; failed ones
					// stay selected.
					if(!result) continue;
					item.MakeChecked(false);
					_selected.Remove(info.csn);
					sentInvite = true;
				}
				// If no request went out, the send-invite popup is hidden and an error is shown
				// instead.
				if(!sentInvite) {
					GameInviteDialogController.HideInvite();
					ErrorDialog.ShowCommonError(ErrorCode.COMMUNITY_INVITE_TARGET_NOT_FOUND);
				}
				return false;
			}
			JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
			this.gameObject.SetActive(false);
			return true;
		}
	
		/// <summary>
		/// Reuses the object tagged UISTACK_INVITE, taking it off the stack while it is shown, or
		/// else instantiates the cached prefab. Nothing happens if there is no UIStackManager.
		/// </summary>
		public static void ShowInvite(int available, bool guildOnly = false) {
			UIStackManager uim = UIStackManager.Instance;
			if(null != uim) {
				GameObject inviteObj = uim.ObjectByTag("UISTACK_INVITE");
				if(null == inviteObj) {
					inviteObj = uim.InstantiateWithCachedPrefab("Dialog_Invite");
				} else {
					uim.RemoveByObject(inviteObj);
				}
				InviteDialogController inviteCtrl = inviteObj.GetComponent<InviteDialogController>();
	
				DialogBackgroundSquare db = DialogBackgroundSquare.Create();
				TorchStringTable tst = TorchStringTable.Instance;
				db._TitleText.Text = tst.GetString("invite_title");
				db._ContentText.Text = string.Empty;
				db._ContentRoot = inviteObj;
				db._ContentWidth = 612f;
				db._ContentHeight = 518f;
				db._tabReady = true;
				db._ButtonInfos = new DialogBackground.ButtonInfo[2] {
					new DialogBackground.ButtonInfo(tst.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
					new DialogBackground.ButtonInfo(tst.GetString("invite"), "DIALOG_BACKGROUND_YES")
				};
				// The invite button passes commit true to close. The background is dismissed and
				// the object returned to the stack only when close returns true, that is, on
				// cancel.
				db._Callback = new DialogBackground.DialogCallback((sdb)=> {
					if(inviteCtrl.close("DIALOG_BACKGROUND_YES".Equals(sdb.Result))) {
						DialogBackground.DEFAULT_CALLBACK(sdb);
						uim.AddFarthest("UISTACK_INVITE", inviteObj);
					}
				});
				db.Apply();
				db.Show(false);
				inviteCtrl.show(db, available, guildOnly);
			}
		}
	}
