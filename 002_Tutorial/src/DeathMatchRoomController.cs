/*
 * Runs the death-match waiting room screen. It lays the room's players into team panels, drives
 * the ready/start and invite buttons, and takes the room from waiting through a countdown into the
 * game scene. Showing the screen registers it with DeathMatchContext and fills the panels from
 * Network's room context. The ready-button logic then reads the object-id-to-panel map that
 * refreshRoom builds, so refreshRoom must run first. The host starts a game through
 * processStartGame, which sends a timed start request, may rebalance teams, counts down, sends a
 * second start request and enters the game scene; a guest either toggles ready or intrudes into a
 * room already playing. Guild ladder rooms add a matchmaking step with Open/Ready/Matching/Matched
 * states, a timed search dialog and a possible move into another guild's room, and the
 * _inReadyTransaction, _inIntrudeTransaction and _inCountDown flags stop overlapping coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using obritia.Common;
using obritia.Comm;
using obritia.Game;

/////////////////////////////////////////////////////////////////////////////////////////////
public class DeathMatchRoomController : MatchRoomController
{
	/// <summary>
	/// Content root that showPendingDialog places into the guild search dialog; it holds the timer
	/// text below.
	/// </summary>
	public GameObject _pendingDialogContent;

	/// <summary>
	/// Timer text inside the search dialog content, rewritten once a second by
	/// processPendingSeconds as mm:ss.
	/// </summary>
	public SpriteText _pdCountText;

	/// <summary>
	/// Set to 1 and raised once per player in refreshRoom, so after a refresh it holds the player
	/// count plus one.
	/// </summary>
	private int _currAssigned;

	/// <summary>
	/// The guild search dialog while it is open, otherwise null. A non-null value stops
	/// showPendingDialog from opening a second one, and tells onMessageGuildMatchNoti there is a
	/// dialog to close.
	/// </summary>
	private DialogBackground _tempDB;

	/////////////////////////////////////////////////////////////////////////////////////////////
	public override bool NeedTicketCount { get { return true; } }
	/// <summary>
	/// Base registration runs first, then this object is added as a view of the shared
	/// DeathMatchContext; unregisterNetwork undoes the two steps in reverse order.
	/// </summary>
	protected override void registerNetwork()
	{
		base.registerNetwork();

		DeathMatchContext.Instance.AddView(this.gameObject);
	}

	protected override void unregisterNetwork()
	{
		DeathMatchContext.Instance.RemoveView(this.gameObject);
		
		base.unregisterNetwork();
	}
	
	/// <summary>
	/// On show, the object is activated before registering and building the room, because the room
	/// contents come from the network room context. The device is kept awake while the room is
	/// open. On hide, the coroutine re-enters the death match menu room and deactivates this object
	/// only when it finishes; the system sleep setting is then restored.
	/// </summary>
	public override void Show(bool show, bool withAnim)
	{
		if (show)
		{
			this.gameObject.SetActive(true);
			this.registerNetwork();

			this.initializeRoom();
			this.refreshRoom();

			this.disableAudioListener();
			Screen.sleepTimeout = SleepTimeout.NeverSleep; // set sleepTimeout to NeverSleep

			DeathMatchContext.Instance.StartPingCheck();
			TopMenuController.OnBottomMenuAnimationDone();			
		}
		else
		{
			this.unregisterNetwork();
			
			this.StartCoroutine(this.processEnterDeathMatchMenu());
			Screen.sleepTimeout = SleepTimeout.SystemSetting; // set sleepTimeout to SystemSetting
		}
	}
	
	/// <summary>
	/// Builds the static header: a title chosen by match type, a map name chosen by level index,
	/// and a guild-match hint for the host.
	/// </summary>
	protected override void initializeRoom()
	{
		base.initializeRoom();
		
		TorchStringTable tst = TorchStringTable.Instance;
		
		string titleKey = "";
		switch (DeathMatchContext.Instance.MatchType) {
			case MatchType.ONE_ON_ONE: titleKey = "vs_friendly_roomtitle"; break;
			case MatchType.USER_LADDER: titleKey = "vs_personal_roomtitle"; break;
			default: titleKey = "vs_guild_roomtitle"; break;
		}

		// Friendly-match room numbers are offset by the game server number, so room 7 on server 3
		// shows as 30007; every other match type shows the raw room number.
		uint displayRoomNo = (DeathMatchContext.Instance.IsFriendlyMatch) ? Network.Instance._roomContext.roomNo_ + 10000 * Network.Instance.GameServerNo : Network.Instance._roomContext.roomNo_;
		this._roomTitle.Text = string.Format("{0}. {1}", displayRoomNo, tst.GetString(titleKey));
		
		string mapName = null;
		// Only three level indices have map titles; any other level shows "N/A".
		switch (JDConfig.Instance._levelIndex) {
			case 2001: mapName = tst.GetString("map_title_nest"); break;
			case 2002: mapName = tst.GetString("map_title_bridge"); break;
			case 2004: mapName = tst.GetString("map_title_skyarena"); break;
			default: mapName = "N/A"; break;
		}
		this._mapTitle.Text = string.Format(tst.GetString("death_info_map_f"), mapName);
		
		// Only the host of a guild ladder room gets the guild match info chat line.
		if (DeathMatchContext.Instance.IsGuildLadderMatch && ObjectManager.Instance.GetLocalPCObjectId() == Network.Instance._roomContext.hostObjectId_) {
			CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, tst.GetString("pvp_guild_match_info"), tst.GetLangId());	
		}
	}

	/// <summary>
	/// Splits the panel array in half: the first half holds blue team slots and the second half
	/// red. Players fill slots in the order of ri.players_. Blue players go from index 0 upward;
	/// every other team id goes upward from the midpoint. With 6 panels, 2 blue players and 1 red
	/// player, blue fills 0 and 1, red fills 3, and panels 2, 4 and 5 are cleared.
	/// </summary>
	protected override void refreshRoom()
	{
		Network.RoomContext ri = Network.Instance._roomContext;

		int bip = 0;
		int rip = this._charPanels.Length / 2;
		int rcp = rip;
		uint hoi = ri.hostObjectId_;
		this._currAssigned = 1;

		// The map is rebuilt from scratch so that it holds exactly the current players; the button
		// and team counters elsewhere iterate it.
		this._objIDToCharPanel.Clear();
		foreach (Network.PlayerContext pc in ri.players_)
		{
			CharPanel cp;
			uint oi = pc.player.instanceInfo.objectId;
			if (pc.teamId == (uint)TorchCharacterController.TeamID.e_BlueTeam) {
				cp = this._charPanels[bip++];
			} else {
				cp = this._charPanels[rcp++];
			}
			_currAssigned++;
			// The second argument marks the host's panel.
			cp.Assign(pc, oi == hoi);
			this._objIDToCharPanel.Add(oi, cp);
		}

		// Unused slots in both halves are cleared, so a panel left behind by a departed player no
		// longer shows them.
		for (; bip < rip; bip++)
		{
			CharPanel cp = this._charPanels[bip];
			cp.Clear();
		}
		for (; rcp < this._charPanels.Length; rcp++)
		{
			CharPanel cp = this._charPanels[rcp];
			cp.Clear();
		}

		// Runs last because it counts players through the map rebuilt above.
		this.refreshReadyButton();
	}

	/// <summary>
	/// Sets the ready button's text, state, position and pulse animation, and the invite button's
	/// visibility. It returns at once when there is no local player context. It also records
	/// whether a guest press would be an intrusion into a room that is already playing.
	/// </summary>
	private void refreshReadyButton()
	{
		Network.PlayerContext mypInfo = MatchRoomController.getMyContext();
		if (mypInfo == null)
		{
			return;
		}

		uint hoi = Network.Instance._roomContext.hostObjectId_;
		TorchStringTable tst = TorchStringTable.Instance;
		DeathMatchContext dmContext = DeathMatchContext.Instance;

		dmContext.IsIntrude = Network.Instance._roomContext.state_ == RoomState.PLAYING;
		if (mypInfo.player.instanceInfo.objectId == hoi)
		{
			// In this branch "bluePlayers" counts players on the host's own team, host included,
			// and "redPlayers" counts the rest. readyPlayers starts at 1 because the host counts
			// as ready without a flag.
			int bluePlayers = 0;
			int redPlayers = 0;
			int readyPlayers = 1;
			uint hpTeamId = mypInfo.teamId;
			foreach (KeyValuePair<uint, CharPanel> kvp in this._objIDToCharPanel) {
				Network.PlayerContext pi = kvp.Value.PlayerInfo;

				if (kvp.Key != hoi && pi.ready) {
					readyPlayers++;
				}
				if (pi.teamId == hpTeamId) {
					bluePlayers++;
				} else {
					redPlayers++;
				}
			}

			switch (dmContext.MatchType) {
			case MatchType.USER_LADDER:
				{
					// Start is enabled only when there are enough players, the teams are equal in
					// size and everyone is ready. With a minimum of 2, one player per team and the
					// guest ready: 2 >= 2, 1 == 1 and 2 == 2, so the button is enabled.
					if (redPlayers + bluePlayers >= dmContext.MinStartPlayerCount &&
					    redPlayers == bluePlayers && redPlayers + bluePlayers == readyPlayers) {
						this._readyButton.SetStateInfo(this._readyEnabledStates);
						this._readyAnim.SetActive(true);
					} else {
						this._readyButton.SetStateInfo(this._readyDisabledStates);
						this._readyAnim.SetActive(false);
					}
					this._inviteButton.gameObject.SetActive(false);
					UIUtility.MoveToTransform2D(this._readyButton.transform, this._guestReadyButtonPos);
					this._readyButton.Text = tst.GetString("death_start");
				}
				break;
			// Once matched, start is enabled at once and invite is disabled. Before that, invite
			// stays usable while the host's team has fewer than half the panels. The match-search
			// button enables when that team fills its half and every counted player is ready.
			case MatchType.GUILD_LADDER:
				{
					this._inviteButton.gameObject.SetActive(true);
					UIUtility.MoveToTransform2D(this._readyButton.transform, this._hostReadyButtonPos);
					if (this._guildMatchState == GuildMatchState.Matched) {
						UIUtility.SetButtonEnabled(this._inviteButton, false);
						this._readyButton.SetStateInfo(this._readyEnabledStates);
						this._readyAnim.SetActive(true);
						this._readyButton.Text = tst.GetString("death_start");
					} else {
						UIUtility.SetButtonEnabled(this._inviteButton, bluePlayers < this._charPanels.Length / 2);
						if (bluePlayers >= this._charPanels.Length / 2 && bluePlayers == readyPlayers)
						{
							this._readyButton.SetStateInfo(this._readyEnabledStates);
							this._readyAnim.SetActive(true);
						}
						else
						{
							this._readyButton.SetStateInfo(this._readyDisabledStates);
							this._readyAnim.SetActive(false);
						}
						this._readyButton.Text = tst.GetString("pvp_guild_match_button");
					}
				}
				break;
			// Uses the same start rule as the user ladder, but invite is shown and stays enabled
			// while any panel is free.
			default:
				{
					if (redPlayers + bluePlayers >= dmContext.MinStartPlayerCount &&
					    redPlayers == bluePlayers && redPlayers + bluePlayers == readyPlayers)
					{
						this._readyButton.SetStateInfo(this._readyEnabledStates);
						this._readyAnim.SetActive(true);
					}
					else
					{
						this._readyButton.SetStateInfo(this._readyDisabledStates);
						this._readyAnim.SetActive(false);
					}
					this._inviteButton.gameObject.SetActive(true);
					UIUtility.SetButtonEnabled(this._inviteButton, redPlayers + bluePlayers < this._charPanels.Length);
					UIUtility.MoveToTransform2D(this._readyButton.transform, this._hostReadyButtonPos);
					this._readyButton.Text = tst.GetString("death_start");
				}
				break;
			}
		}
		else
		{
			// For a guest, invite is hidden. In a playing room the button offers intrusion;
			// otherwise it toggles between ready and cancel-ready.
			this._inviteButton.gameObject.SetActive(false);
			UIUtility.MoveToTransform2D(this._readyButton.transform, this._guestReadyButtonPos);

			if (Network.Instance._roomContext.state_ == RoomState.PLAYING)
			{
				this._readyButton.Text = tst.GetString("intrude");
				this._readyAnim.SetActive(true);
			}
			else
			{
				this._readyAnim.SetActive(!mypInfo.ready);
				if (mypInfo.ready)
				{
					this._readyButton.Text = tst.GetString("boss_cancel_ready");
					this._readyButton.SetStateInfo(this._readyReadyStates);
				}
				else
				{
					this._readyButton.Text = tst.GetString("boss_ready");
					this._readyButton.SetStateInfo(this._readyEnabledStates);
				}
			}
		}
	}

	/// <summary>
	/// Counts by the absolute blue team id, unlike refreshReadyButton, which counts relative to the
	/// host's team; any id other than blue is counted as red.
	/// </summary>
	private void getRedBlueCount(out uint blueCount, out uint redCount)
	{
		blueCount = 0;
		redCount = 0;
		foreach (KeyValuePair<uint, CharPanel> kvp in this._objIDToCharPanel)
		{
			Network.PlayerContext pc = kvp.Value.PlayerInfo;
			if (pc.teamId == (uint)TorchCharacterController.TeamID.e_BlueTeam) {
				blueCount++;
			} else {
				redCount++;
			}
		}
	}
	
	protected override void onAddPlayer(Network.PlayerContext pc)
	{
		base.onAddPlayer(pc);
	}

	/// <summary>
	/// If a matched guild room loses its last red player, the state drops back to Ready and is
	/// recomputed from the counts. If a countdown is running while the room is still waiting, the
	/// start is aborted. The countdown is stopped by name, which works because every start of it
	/// used its name. Both buttons are then re-enabled.
	/// </summary>
	protected override void onRemovePlayer(Network.PlayerContext pc)
	{
		base.onRemovePlayer(pc);

		if (DeathMatchContext.Instance.IsGuildLadderMatch && this._guildMatchState == GuildMatchState.Matched) {
			uint blueCount;
			uint redCount;
			this.getRedBlueCount(out blueCount, out redCount);
			if (redCount == 0) {
				// UpdateGuildMatchState recomputes Ready, so with fewer than 3 blue players this
				// ends as Open.
				this._guildMatchState = GuildMatchState.Ready;
				this.UpdateGuildMatchState();
				this.refreshReadyButton();
			}
		}
		if (this._inCountDown && Network.Instance._roomContext.state_ == RoomState.WAITING)
		{
			this.StopCoroutine("processCountDown");
			this._inCountDown = false;

			TorchStringTable tst = TorchStringTable.Instance;
			CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, tst.GetString("death_start_failed"), tst.GetLangId());
			UIUtility.SetButtonEnabled(this._readyButton, true);
			UIUtility.SetButtonEnabled(this._inviteButton, true);

			this.refreshReadyButton();
		}
	}

	/// <summary>
	/// Places each mapped player for the UI before the scene change: the local PC directly, and any
	/// other player only if ObjectManager has its object. Players without an object are skipped.
	/// The scene load runs on SceneManager's coroutine, so its lifetime is tied to SceneManager
	/// rather than to this room object.
	/// </summary>
	private IEnumerator startGameScene()
	{
		ObjectManager om = ObjectManager.Instance;
		uint localObjID = om.GetLocalPCObjectId();
		
		foreach (KeyValuePair<uint, CharPanel> charPanelPair in this._objIDToCharPanel)
		{
			uint pObjID = charPanelPair.Value.PlayerInfo.player.instanceInfo.objectId;
			if (pObjID == localObjID)
			{
				SceneManager.PlaceLocalPCForUI(null, false);
			}
			else
			{
				Transform simPC = om.FindObject(pObjID);
				if (simPC != null)
				{
					SceneManager.PlaceSimulatedPCForUI(null, simPC, false);
				}
			}
		}
		
		yield return SceneManager.Instance.StartCoroutine(SceneManager.Instance.EnterGameSceneAsync(false));
	}
	
	/// <summary>
	/// Notifications for objects not in the map are ignored. A chat line is posted only when a
	/// player becomes ready, not when a player cancels.
	/// </summary>
	private void onMessageReadyGameNoti(object s)
	{
		obritia.Game.ReadyGameNoti noti = (obritia.Game.ReadyGameNoti)s;

		CharPanel cp;
		if (this._objIDToCharPanel.TryGetValue(noti.objectId, out cp))
		{
			cp.PlayerInfo.ready = noti.ready;
			cp.RefreshReady(noti.objectId == Network.Instance._roomContext.hostObjectId_);
			if (noti.ready)
			{
				TorchStringTable tst = TorchStringTable.Instance;
				CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, string.Format(tst.GetString("death_user_ready_f"), cp.PlayerInfo.player.simpleInfo.name), tst.GetLangId());
			}
			this.refreshReadyButton();
		}
	}

	/// <summary>
	/// Applies a server team assignment by reading isRedTeam in parallel with objectIds by index,
	/// so the two lists must be the same length. With ids [A, B] and flags [true, false], A becomes
	/// red and B blue. refreshRoom then re-lays the panels by the new teams.
	/// </summary>
	private void shufflePlayers(System.Collections.Generic.List<uint> objectIds, System.Collections.Generic.List<bool> isRedTeam)
	{
		TorchStringTable tst = TorchStringTable.Instance;
		CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, tst.GetString("death_start_balance_team"), tst.GetLangId());

		int idx = 0;
		foreach (uint objectId in objectIds)
		{
			Network.PlayerContext pi = Network.Instance._roomContext.GetPlayer(objectId);
			pi.teamId = (uint)(isRedTeam[idx] ? TorchCharacterController.TeamID.e_RedTeam : TorchCharacterController.TeamID.e_BlueTeam);
			idx++;
		}
		this.refreshRoom();
	}
	
	/// <summary>
	/// Any running countdown is stopped first, even when the notification reports failure. With
	/// timer set, a countdown phase begins, with teams rebalanced if ids are sent; otherwise the
	/// game scene is entered directly.
	/// </summary>
	private void onMessageStartGameNoti(object s)
	{
		obritia.Game.StartGameNoti noti = (obritia.Game.StartGameNoti)s;

		this.StopCoroutine("processCountDown");
		this._inCountDown = false;

		if (!noti.success) return;

		if (noti.timer)
		{
			if (noti.objectIds.Count > 0) {
				this.shufflePlayers(noti.objectIds, noti.isRedTeam);
			}
			// Started by name with isHost false, so after counting it waits 2.5 s more and reports
			// failure if the room has not switched to playing.
			this.StartCoroutine("processCountDown", false);
		}
		else
		{
			SceneManager.Instance.StartCoroutine(this.startGameScene());
		}
	}
	
	private void onMessageEndGameNoti(object s)
	{
		obritia.Game.EndGameNoti noti = (obritia.Game.EndGameNoti)s;
	}

	/// <summary>
	/// Three outcomes are possible: an error shows a dialog; a room number means a match was found,
	/// and the client moves there if it is another room; a wait time means searching continues, so
	/// the dialog is kept open and no state changes. In the first two cases an open search dialog
	/// and its timer are closed. The state becomes Matched when a room came back, otherwise Ready.
	/// </summary>
	private void onMessageGuildMatchNoti(object s)
	{
		obritia.Game.GuildMatchNoti gmRes = (obritia.Game.GuildMatchNoti)s;

		bool closeTempDialog = false;
		if (gmRes.errorCode != ErrorCode.NONE)
		{
			ErrorDialog.ShowCommonError(gmRes.errorCode);
		}
		else if (gmRes.roomNo > 0)
		{
			closeTempDialog = true;
			if (gmRes.roomNo != Network.Instance._roomContext.roomNo_)
			{
				// Started by name with a single argument, so processIntrudeOtherGuildRoom receives
				// the room number.
				this.StartCoroutine("processIntrudeOtherGuildRoom", gmRes.roomNo);
			}
		}
		else if (gmRes.waitSec > 0)
		{
			if (this._tempDB == null)
			{
				this.showPendingDialog();
			}
			return;
		}
		if (this._tempDB != null)
		{
			this.StopCoroutine("processPendingSeconds");
			DialogBackground.DEFAULT_CALLBACK(this._tempDB);
			this._tempDB = null;
		}

		this._guildMatchState = (closeTempDialog) ? GuildMatchState.Matched : GuildMatchState.Ready;
		this.UpdateGuildMatchState();

		UIUtility.SetButtonEnabled(this._readyButton, true);
		this.refreshReadyButton();
	}

	/// <summary>
	/// Moves the client into another guild ladder room. It leaves the current room if in one, then
	/// sends an enter-room request. On timeout or socket error it closes the connection and reloads
	/// the guild tab. On a server error it shows a dialog that navigates away. On success it
	/// applies the answer, rebuilds the panels and sends a ready toggle.
	/// </summary>
	private IEnumerator processIntrudeOtherGuildRoom(uint roomNo)
	{
		// A second guild notification arriving mid-transaction does nothing while this flag is
		// set.
		if (this._inIntrudeTransaction) yield break;

		if (Network.Instance._roomContext.roomNo_ > 0) {
			Network.Instance.SendLeaveRoom();
		}

		this._inIntrudeTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		obritia.Game.EnterRoomReq.DeathMatchContext dmc = new obritia.Game.EnterRoomReq.DeathMatchContext();
		dmc.matchType = MatchType.GUILD_LADDER;
		
		RPCContext rpc = new RPCContext();
		yield return this.StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, roomNo, false, obritia.Game.RoomType.RANDOM, false, 0, dmc));
		TorchSpinner.Instance.ShowSpinner(false);
		this._inIntrudeTransaction = false;

		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK: break; // for next switch

		case RPCContext.RPCError.TIMEOUT:
		case RPCContext.RPCError.SOCKET_ERROR:
			{
				ErrorDialog.ShowCommonError(ErrorCode.ERROR, delegate(DialogBackground temp) {
					DialogBackground.DEFAULT_CALLBACK(temp);
					Network.Instance.GracefulClose();
					this.StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_GUILD", null));
					return;
				});
			}
			yield break;
		}

		obritia.Game.EnterRoomAns ans = Network.Instance.Deserialize<obritia.Game.EnterRoomAns>(rpc._ans);
		if (ans.errorCode != ErrorCode.NONE)
		{
			// A ranking-batch failure gets its own dialog showing the remaining time, and leads to
			// the village instead of the death match menu.
			if (ans.errorCode == ErrorCode.FAILED_RANKING_BATCHING)
			{
				ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime,
				                               delegate (DialogBackground db) {
					this.StartCoroutine(SceneManager.Instance.GoToVillage(null, null, true));
					return; 
				});
			}
			else
			{
				ErrorDialog.ShowCommonError(ans.errorCode,
				                            delegate(DialogBackground db) {
					this.StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_GUILD", null));
					return;
				});
			}
			yield break;
		}

		Network.Instance.HandleEnterRoomAns(ans);
		DeathMatchContext.Instance.AddPlayers(ans);

		CommClient.Instance.SendSetOnlineStateReq();
		this.refreshRoom();

		// The flag is set again around the ready request, so a new intrude cannot start while that
		// request is in flight.
		this._inIntrudeTransaction = true;
		yield return this.StartCoroutine(this.processReadyGame());
		this._inIntrudeTransaction = false;
	}
	
	protected override void onMessageChangeOptionNoti(MemoryStream s)
	{
		obritia.Game.ChangeOptionReq noti = Network.Instance.Deserialize<obritia.Game.ChangeOptionReq>(s);
		foreach (obritia.Game.ChangeOptionReq.OptionInfo oi in noti.options)
		{
		}
	}
	
	/// <summary>
	/// Counts unassigned panels and opens the invite dialog for that many slots, restricted in
	/// guild ladder rooms; nothing opens when every panel is assigned.
	/// </summary>
	private void onInviteButton()
	{
		int emptySlot = 0;
		foreach (CharPanel cp in this._charPanels) {
			if (!cp.Assigned) {
				emptySlot++;
			}
		}
		if (emptySlot > 0) {
			bool restrict = DeathMatchContext.Instance.IsGuildLadderMatch;
			InviteDialogController.ShowInvite(emptySlot, restrict);
		}
	}

	/// <summary>
	/// Only Open and Ready are recomputed from the room counts. Matching and Matched stay as they
	/// are until a notification, the dialog callback or the search timer sets them.
	/// </summary>
	public GuildMatchState UpdateGuildMatchState()
	{
		switch (this._guildMatchState)
		{
		case GuildMatchState.Open:
		case GuildMatchState.Ready: this.checkGuildMatchReady();
			break;
		case GuildMatchState.Matching:
		case GuildMatchState.Matched: break;
		}
		return this._guildMatchState;
	}

	/// <summary>
	/// With no red players, the state is Open when blue has fewer than 3 and Ready otherwise; any
	/// red player makes it Matched. So 2 blue gives Open, 3 blue gives Ready, and 3 blue with 1 red
	/// gives Matched.
	/// </summary>
	private void checkGuildMatchReady()
	{
		int bluePlayers = 0;
		int redPlayers = 0;
		foreach (KeyValuePair<uint, CharPanel> kvp in this._objIDToCharPanel) {
			Network.PlayerContext pi = kvp.Value.PlayerInfo;

			if (pi.teamId == (uint)TorchCharacterController.TeamID.e_BlueTeam) {
				bluePlayers++;
			} else {
				redPlayers++;
			}
		}

		if (redPlayers == 0)
		{
			this._guildMatchState = (bluePlayers < 3) ? GuildMatchState.Open : GuildMatchState.Ready;
		}
		else
		{
			this._guildMatchState = GuildMatchState.Matched;
		}
	}

	/// <summary>
	/// Ignored while a ready or start request is in flight. The host must pass a guild state check
	/// or the minimum player count before any start. A guest intrudes into a playing room without a
	/// countdown, or otherwise toggles ready.
	/// </summary>
	private void onReadyButton()
	{
		if (this._inReadyTransaction) return;

		Network.PlayerContext myPlayerInfo = MatchRoomController.getMyContext();
		uint hoi = Network.Instance._roomContext.hostObjectId_;
		if (myPlayerInfo.player.instanceInfo.objectId == hoi)
		{
			TorchStringTable tst = TorchStringTable.Instance;
			bool isGuildLadder = DeathMatchContext.Instance.MatchType == MatchType.GUILD_LADDER;
			if (isGuildLadder)
			{
				this.UpdateGuildMatchState();
				if (this._guildMatchState != GuildMatchState.Ready && this._guildMatchState != GuildMatchState.Matched)
				{
					CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, tst.GetString("death_start_failed"), tst.GetLangId());
					return;
				}
			}
			else if (this._objIDToCharPanel.Count < DeathMatchContext.Instance.MinStartPlayerCount)
			{
				CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, string.Format(tst.GetString("death_cannot_start_min_f"), DeathMatchContext.Instance.MinStartPlayerCount), tst.GetLangId());
				return;
			}

			int bluePlayers = 0;
			int redPlayers = 0;
			int readyPlayers = 1;
			List<string> notReadyPlayers = new List<string>();
			foreach (KeyValuePair<uint, CharPanel> kvp in this._objIDToCharPanel) {
				Network.PlayerContext pi = kvp.Value.PlayerInfo;

				if (kvp.Key != hoi) {
					if (pi.ready) {
						readyPlayers++;
					} else {
						notReadyPlayers.Add(kvp.Value.PlayerInfo.player.simpleInfo.name);
					}
				}
				if (pi.teamId == myPlayerInfo.teamId) {
					bluePlayers++;
				} else {
					redPlayers++;
				}
			}

			// The two team counts cover every mapped player, host included, and readyPlayers is
			// the host plus the ready guests. With 4 players and 2 ready guests, 4 > 3, so the
			// host asks the one remaining player to get ready and nothing starts.
			if (redPlayers + bluePlayers > readyPlayers)
			{
				string format = tst.GetString("death_request_ready_f");
				obritia.Common.Lang lang = tst.GetLangId();
				foreach (string name in notReadyPlayers)
				{
					string message = string.Format(format, name);
					CommClient.Instance.AddMessage(ChatType.ALERTED, PridaRix.JDGameData.GetSelCharNo(), PridaRix.JDGameData.Name, message, lang);
					// Each request line is added to the local chat and also sent to the room.
					CommClient.Instance.SendChatReq(message, ChatType.ALERTED);
				}
				return;
			}

			if (isGuildLadder)
			{
				if (this._guildMatchState == GuildMatchState.Ready)
				{
					// Searches for an opposing guild instead of starting; showPendingDialog marks
					// the state Matching.
					Network.Instance.SendGuildMatchReq(10);
					this.showPendingDialog();
				}
				else
				{
					this.StartCoroutine(this.processStartGame(true));
				}
			}
			else
			{
				this.StartCoroutine(this.processStartGame(true));
			}
		}
		else if (Network.Instance._roomContext.state_ == RoomState.PLAYING)
		{
			this.StartCoroutine(this.processStartGame(false));
		}
		else
		{
			this.StartCoroutine(this.processReadyGame());
		}
	}

	/// <summary>
	/// Sends a start request with the spinner shown and _inReadyTransaction set. Transport errors
	/// stay in _errorCode and user errors go to _userErrorCode; on success the deserialized answer
	/// is stored in rpc.Data. Callers check both codes before reading Data.
	/// </summary>
	private IEnumerator processSendStartGame(RPCContext rpc, bool isTimer)
	{
		this._inReadyTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		yield return this.StartCoroutine(Network.Instance.RPC_StartGameReq(rpc, isTimer));
		
		TorchSpinner.Instance.ShowSpinner(false);
		this._inReadyTransaction = false;
		
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false)) {
				yield break;
			}
		}
		else if (rpc._userErrorCode > 0)
		{
			ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
			yield break;
		}
		
		obritia.Game.StartGameAns ans = Network.Instance.Deserialize<obritia.Game.StartGameAns>(rpc._ans);
		if (ans.errorCode != ErrorCode.NONE)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			// Copying the answer's code into _userErrorCode lets the caller detect this failure
			// with its usual check.
			rpc._userErrorCode = (uint)ans.errorCode;
			yield break;
		}

		rpc.Data = (object)ans;
	}

	/// <summary>
	/// With a countdown, the host sends a timed request, applies any team rebalance, and waits for
	/// the countdown. The countdown runs as host, so it returns right after counting. The host then
	/// aborts if either team is empty. Both paths end with an untimed start request and entry into
	/// the game scene.
	/// </summary>
	private IEnumerator processStartGame(bool doCountDown)
	{
		if (this._inReadyTransaction) yield break;

		if (doCountDown)
		{
			RPCContext rpc = new RPCContext();
			yield return this.StartCoroutine(this.processSendStartGame(rpc, true));
			if (rpc._errorCode != RPCContext.RPCError.OK || rpc._userErrorCode > 0) yield break;
			
			obritia.Game.StartGameAns ans = (obritia.Game.StartGameAns)rpc.Data;
			
			// start count down
			if (ans.objectIds.Count > 0) {
				this.shufflePlayers(ans.objectIds, ans.isRedTeam);
			}
			yield return this.StartCoroutine("processCountDown", true);
			
			// check start fail
			int redTeamCount = 0;
			int blueTeamCount = 0;
			foreach (KeyValuePair<uint, CharPanel> kvp in this._objIDToCharPanel)
			{
				CharPanel cp = kvp.Value;
				if (cp.PlayerInfo.teamId == (uint)TorchCharacterController.TeamID.e_RedTeam) {
					redTeamCount++;
				} else {
					blueTeamCount++;
				}
			}
			// For example, if the last player of one team left during the countdown, no second
			// request is sent.
			if (redTeamCount == 0 || blueTeamCount == 0) {
				yield break;
			}
		}

		{
			RPCContext rpc = new RPCContext();
			yield return this.StartCoroutine(this.processSendStartGame(rpc, false));
			if (rpc._errorCode != RPCContext.RPCError.OK || rpc._userErrorCode > 0) yield break;
		}

		// Also stops a countdown that a start notification may have started by name.
		this.StopCoroutine("processCountDown");
		this._inCountDown = false;
		
		yield return this.StartCoroutine(this.startGameScene());
	}

	/// <summary>
	/// Disables both buttons and posts one chat line per second, from StartCountDown down to 1. A
	/// host returns right away with _inCountDown still set, and processStartGame clears it after
	/// the start. Otherwise it waits 2.5 s more and, if the room is not playing, posts failure and
	/// re-enables the buttons.
	/// </summary>
	private IEnumerator processCountDown(bool isHost = false)
	{
		int count = (int)DeathMatchContext.Instance.StartCountDown;
		UIUtility.SetButtonEnabled(this._readyButton, false);
		UIUtility.SetButtonEnabled(this._inviteButton, false);
		
		this._inCountDown = true;
		for (int i = 0; i < count; i++)
		{
			CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, string.Format(TorchStringTable.Instance.GetString("death_start_count_down"), (count - i)), TorchStringTable.Instance.GetLangId());
			yield return new WaitForSeconds(1.0f);
		}

		if (isHost)
		{
			yield break;
		}

		// timeout
		yield return new WaitForSeconds(2.5f);
		
		if (Network.Instance._roomContext.state_ != RoomState.PLAYING)
		{
			TorchStringTable tst = TorchStringTable.Instance;
			CommClient.Instance.AddSystemMessage(ChatType.SYSTEM, ChatType.ALERTED, tst.GetString("death_start_failed"), tst.GetLangId());
			UIUtility.SetButtonEnabled(this._readyButton, true);
			UIUtility.SetButtonEnabled(this._inviteButton, true);
			this.refreshReadyButton();
		}
		this._inCountDown = false;
	}
	
	/// <summary>
	/// Asks the server for the opposite of the local ready flag. On success it applies the flag the
	/// server returns, not the requested one, to the local context and panel, then rebuilds the
	/// room.
	/// </summary>
	private IEnumerator processReadyGame()
	{
		if (this._inReadyTransaction) yield break;
		
		this._inReadyTransaction = true;

		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc = new RPCContext();
		Network.PlayerContext myPlayerInfo = MatchRoomController.getMyContext();
		if (myPlayerInfo == null)
		{
			TorchSpinner.Instance.ShowSpinner(false);
			this._inReadyTransaction = false;
			yield break; // nothing to do on this machine
		}

		yield return this.StartCoroutine(Network.Instance.RPC_ReadyGameReq(rpc, !myPlayerInfo.ready));
		
		TorchSpinner.Instance.ShowSpinner(false);

		this._inReadyTransaction = false;
		if (rpc._errorCode != RPCContext.RPCError.OK)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false)) {
				yield break;
			}
		}
		else if (rpc._userErrorCode > 0)
		{
			ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
			yield break;
		}

		Network ni = Network.Instance;
		obritia.Game.ReadyGameAns ans = ni.Deserialize<obritia.Game.ReadyGameAns>(rpc._ans);

		// The panel is found by reference to the same player context object.
		CharPanel myCP = null;
		for (int i = 0; i < this._charPanels.Length; i++)
		{
			if (this._charPanels[i].PlayerInfo == myPlayerInfo)
			{
				myCP = this._charPanels[i];
				break;
			}
		}
		
		myPlayerInfo.ready = ans.ready;
		myCP.RefreshReady(myPlayerInfo.player.instanceInfo.objectId == ni._roomContext.hostObjectId_);
		this.refreshRoom();
	}

	private IEnumerator processEnterDeathMatchMenu()
	{
		RPCContext rpc = new RPCContext();
		yield return this.StartCoroutine(SceneManager.Instance.EnterDeathMatchMenuRoom(rpc));
		
		this.gameObject.SetActive(false);
		DeathMatchController.ShowDeathMatch();
	}


	/// <summary>
	/// Does nothing while a search dialog is open. It marks the state Matching and restarts the
	/// timer coroutine. It then builds a square dialog with one button whose result is
	/// "DIALOG_BACKGROUND_NO"; pressing it returns the state to Ready and recomputes.
	/// </summary>
	private void showPendingDialog()
	{
		if (this._tempDB != null) {
			return;
		}

		this._guildMatchState = GuildMatchState.Matching;

		this.StopCoroutine("processPendingSeconds");

		this._tempDB = DialogBackground.CreateSquareDialogBackground();
		this._tempDB._TitleText.Text = TorchStringTable.Instance.GetString("pvp_guild_searching_title");
		this._tempDB._ContentText.Text = string.Empty;
		this._tempDB._ContentRoot = this._pendingDialogContent;
		this._tempDB._ContentWidth = 500;
		this._tempDB._ContentHeight = 150;
		this._tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] { new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("pvp_guild_searching_desc"), "DIALOG_BACKGROUND_NO", false) };
		this._tempDB._Callback = delegate(DialogBackground db) {
			if (db.Result == "DIALOG_BACKGROUND_NO") {
				this._guildMatchState = GuildMatchState.Ready;
				this.UpdateGuildMatchState();
			}
			return;
		};
		this._tempDB.Apply();
		this._tempDB.Show(false);

		this.StartCoroutine("processPendingSeconds");
	}

	/// <summary>
	/// Shows 00:10 down to 00:00, one tick per second (11 ticks), then waits one more second. It
	/// then closes the dialog if still open, and sets Ready and recomputes. A value of 10 formats
	/// as "00:10".
	/// </summary>
	private IEnumerator processPendingSeconds()
	{
		int seconds = 10;
		while (seconds >= 0)
		{
			this._pdCountText.Text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
			yield return new WaitForSeconds(1f);
			seconds--;
		}
		yield return new WaitForSeconds(1f);
		if (this._tempDB != null) {
			DialogBackground.DEFAULT_CALLBACK(this._tempDB);
			this._tempDB = null;
		}
		this._guildMatchState = GuildMatchState.Ready;
		this.UpdateGuildMatchState();
		yield break;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	public override bool OnUIStackManagerBack()
	{
		// Stops the ping check and detaches the local PC. Non-friendly PVP returns to the death
		// match menu, on the personal tab for user ladder and the guild tab otherwise; other cases
		// go to the village. It always returns true.
		DeathMatchContext.Instance.StopPingCheck();
		
		Transform localPC = ObjectManager.Instance.GetLocalPC();
		localPC.parent = null; // destroy DontDestroyChild
		
		if (JDConfig.Instance.IsPVP() && !DeathMatchContext.Instance.IsFriendlyMatch) {
			this.StartCoroutine(SceneManager.Instance.GoToDeathMatch(DeathMatchContext.Instance.IsUserLadderMatch ? UIConst.Menu.DEATHMATCH_TAB_PERSONAL : UIConst.Menu.DEATHMATCH_TAB_GUILD));
		} else {
			this.StartCoroutine(SceneManager.Instance.GoToVillageWithContent(null, null));
		}
		
		return true;
	}
	
	/// <summary>
	/// Pushes this controller under the tag that IsEnabled looks up.
	/// </summary>
	public static void ShowDeathMatchRoom()
	{
		TopMenuController.PushBottomMenu<DeathMatchRoomController>("Menu_DeathMatchRoom", "UISTACK_DEATHMATCHROOM", null, 450, false);
	}

	public static void ShowOneOnOneDeathMatchRoom()
	{
		// The one-on-one room uses another controller type and tag, so IsEnabled does not detect
		// it.
		TopMenuController.PushBottomMenu<OneOnOneRoomController>("Menu_OneOnOneRoom", "UISTACK_ONEONONEMATCHROOM", null, 450, false);
	}

	/// <summary>
	/// Returns false when there is no UIStackManager instance.
	/// </summary>
	public static bool IsEnabled()
	{
		UIStackManager uism = UIStackManager.Instance;
		if (uism != null) {
			return uism.ObjectByTag("UISTACK_DEATHMATCHROOM") != null;
		}
		return false;
	}
}
