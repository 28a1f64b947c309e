/*
 * Runs the boss raid waiting room: it fills the character panels from the room's player list,
 * keeps the ready, start, invite and skip-intro controls in step with who is host and who is
 * ready, and sends the player's choices to the server through RPC coroutines. Show(true) registers
 * the network hooks and this view, then initializes and refreshes the room; Show(false) undoes
 * that and re-enters the boss raid menu room. refreshRoom rebuilds _objIDToCharPanel, which the
 * ready checks and the waiting countdown then read. _inReadyTransaction blocks a second button
 * request while one RPC is pending. The skip-intro flag lives in BossRaidContext, so server
 * notifications and local toggles share one value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossRaidRoomController : MatchRoomController
{
	/// <summary>
	/// Counts the host too, so a host alone in the room can never start; both refreshReadyButton
	/// and onReadyButton test against it.
	/// </summary>
	private const int MIN_PLAYER_COUNT = 2;		// 최소 시작 가능 인원
	public MultiSimpleSprite _raidFlag;
	public TileButtonHandler _skipIntroButton;
	public AutoSimpleSprite _skipIntroCheck;

	public GameObject _waitingDialogContent;
	public SpriteText _waitingDialogContextText;

	/// <summary>
	/// Reset to zero at the start of each refreshRoom and raised once for every panel assignAndAdd
	/// fills.
	/// </summary>
	int _currAssigned;

	/// <summary>
	/// Reads and writes the shared BossRaidContext flag, so onMessageChangeOptionNoti and
	/// processChangeOption both change the same state that refreshSkipIntro draws.
	/// </summary>
	private bool skipIntro
	{
		get
		{
			return BossRaidContext.Instance.SkipIntro;
		}

		set
		{
			BossRaidContext.Instance.SkipIntro = value;
		}
	}

	protected override void registerNetwork()
	{
		base.registerNetwork();
		Network ni = Network.Instance;
		ni.SetPacketHandler(obritia.MessageId.MessageId.GAME_CHANGE_OPTION_NOTI, onMessageChangeOptionNoti);

		// Paired with RemoveView in unregisterNetwork; Show calls these two on opposite branches.
		BossRaidContext.Instance.AddView(this.gameObject);
	}

	protected override void unregisterNetwork()
	{
		// Undoes registerNetwork in reverse order: this view is removed before the base handlers
		// go.
		BossRaidContext.Instance.RemoveView(this.gameObject);
		base.unregisterNetwork();
	}

	protected override void Awake()
	{
		TorchStringTable st = TorchStringTable.Instance;
		base.Awake();

		UIUtility.SetTextWithIconOnLeft(_skipIntroButton.spriteText, st.GetString("skip_intro", true));
	}

	public override void Show(bool show, bool withAnim)
	{
		if (show == true)
		{
			Network.PlayerContext myContext = getMyContext();
			uint hostObjId = Network.Instance._roomContext.hostObjectId_;
			bool hosting = (myContext.player.instanceInfo.objectId == hostObjId);
			// Only the host waits, and only while the boss is not exposed and the previous raid
			// had more than one player.
			if (hosting == true && BossRaidContext.Instance.BossInfo.isExposed == false)
			{
				// Started by name, so it can also be stopped by name.
				if (BossRaidContext.Instance._prevRaidPlayerCount > 1)
					StartCoroutine("processWait", 10f);
			}

			this.gameObject.SetActive(true);

			// Hooks go in before the room is built, and refreshRoom runs after initializeRoom
			// because it fills the panels and the ready button.
			registerNetwork();
			initializeRoom();
			refreshRoom();
			disableAudioListener();

			// Keeps the device awake while in the room; the hide branch restores the system
			// setting.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			TopMenuController.OnBottomMenuAnimationDone();
		}
		else
		{
			unregisterNetwork();

			StartCoroutine(processEnterBossRaidMenu());

			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	/// <summary>
	/// Shows a dialog with no buttons and counts down once a second until the time runs out or
	/// enough players fill the panels. _objIDToCharPanel.Count is read again on every pass, so a
	/// refreshRoom between ticks can end the wait early. With 10 seconds the text reads (10), (9) …
	/// (1), so the loop runs at most ten times.
	/// </summary>
	IEnumerator processWait(float waitingTime = 10f)
	{
		DialogBackgroundSlim dialogBackgroundSlim = DialogBackgroundSlim.Create();
		dialogBackgroundSlim._TitleText.Text = string.Empty;
		dialogBackgroundSlim._ContentText.Text = string.Empty;
		dialogBackgroundSlim._ContentWidth = 460;
		dialogBackgroundSlim._ContentHeight = 2;
		dialogBackgroundSlim._ButtonInfos = new DialogBackground.ButtonInfo[0];

		// The callback does nothing; the coroutine closes the dialog itself with Hide once the
		// loop exits.
		dialogBackgroundSlim._Callback = delegate(DialogBackground db_)
		{
		};

		dialogBackgroundSlim._ContentRoot = _waitingDialogContent;
		_waitingDialogContent.SetActive(true);
		dialogBackgroundSlim._showSeparator = false;

		dialogBackgroundSlim.Apply();
		dialogBackgroundSlim.Show(false);

		var st = TorchStringTable.Instance;

		while (waitingTime > 0f && BossRaidContext.Instance._prevRaidPlayerCount > _objIDToCharPanel.Count)
		{
			// Adding 0.5 before the int cast rounds to the nearest second, so 10f shows as 10.
			_waitingDialogContextText.Text = st.GetString("common_wait_other_players", true) + string.Format("({0})", (int)(waitingTime + 0.5f));
			waitingTime -= 1f;
			yield return new WaitForSeconds(1f);
		}

		dialogBackgroundSlim.Hide();
	}

	protected override void initializeRoom()
	{
		base.initializeRoom();
		// Each known mob type picks a flag tile and a map title key. Any other type hides the flag
		// and shows "N/A".
		switch (BossRaidContext.Instance.BossInfo.mobType)
		{
			case 10601:
				_raidFlag.gameObject.SetActive(true);
				_raidFlag.TileIndex = 0;
				_mapTitle.Text = TorchStringTable.Instance.GetString("map_bossraid_castle", true);
				break;
			case 10603:
				_raidFlag.gameObject.SetActive(true);
				_raidFlag.TileIndex = 1;
				_mapTitle.Text = TorchStringTable.Instance.GetString("map_bossraid_desert", true);
				break;
			case 10604:
				_raidFlag.gameObject.SetActive(true);
				_raidFlag.TileIndex = 2;
				_mapTitle.Text = TorchStringTable.Instance.GetString("map_bossraid_ruin", true);
				break;
			default:
				_raidFlag.gameObject.SetActive(false);
                _mapTitle.Text = "N/A";
                break;
		}
	}

	void refreshSkipIntro()
	{
		// Tile 1 draws the box as checked and tile 0 as unchecked.
		_skipIntroCheck.TileIndex = (skipIntro == true) ? 1 : 0;
	}

	void assignAndAdd(Network.PlayerContext context, CharPanel cp, uint hostObjID)
	{
		uint objID = context.player.instanceInfo.objectId;

		// The second argument marks whether this panel belongs to the room host.
		cp.Assign(context, (objID == hostObjID));
		_objIDToCharPanel.Add(objID, cp);

		_currAssigned++;
	}

	// 방 내부를 갱신한다
	protected override void refreshRoom()
	{
		// The local player always takes slot 0 and the others follow from slot 1 in the order of
		// players_. processReadyGame relies on slot 0 being the player's own panel.
		Network.PlayerContext myContext = getMyContext();
		Network ni = Network.Instance;
		uint hostObjId = ni._roomContext.hostObjectId_;

		int i = 0;

		BossRaidContext brcontext = BossRaidContext.Instance;
		TorchStringTable st = TorchStringTable.Instance;

		// Produces "roomNo. bossName " followed by the localized level text filled with the boss
		// level.
		_roomTitle.Text = string.Format("{0}. {1} ", ni._roomContext.roomNo_, brcontext.GetCurBossName()) + string.Format(st.GetString("level_f", true), brcontext.GetCurBossLevel());

		// 자리 배정
		_currAssigned = 0;
		// Emptied first so the map holds only the players in the current list.
		_objIDToCharPanel.Clear();
		assignAndAdd(myContext, _charPanels[i++], hostObjId);

		foreach (Network.PlayerContext context in ni._roomContext.players_)
		{
			// A reference match skips the local player, who already sits in slot 0.
			if (context == myContext)
				continue;

			assignAndAdd(context, _charPanels[i++], hostObjId);
		}

		// 나머지 비우고
		for (; i < _charPanels.Length; ++i)
		{
			CharPanel cp = _charPanels[i];
			cp.Clear();
		}

		refreshReadyButton();
	}

	/// <summary>
	/// Draws the ready button for the local role. allReady ignores the host, so a host alone still
	/// gets allReady true, but the count check (1 &lt; 2) keeps start disabled. With one guest who
	/// is not ready, allReady is false and start stays disabled.
	/// </summary>
	void refreshReadyButton()
	{
		Network.PlayerContext myContext = getMyContext();
		uint hostObjId = Network.Instance._roomContext.hostObjectId_;

		bool hosting = (myContext.player.instanceInfo.objectId == hostObjId);
		bool allReady = true;

		var st = TorchStringTable.Instance;

		// 호스트를 뺀 모두 레디했는지 점검
		foreach (var panel in _objIDToCharPanel)
		{
			if (panel.Key == hostObjId)
				continue;
			if (panel.Value.PlayerInfo.ready == false)
			{
				allReady = false;
				break;
			}
		}

		_skipIntroButton.gameObject.SetActive(hosting);
		if (hosting == true)
		{
			_readyButton.Text = st.GetString("boss_start", true);
			_inviteButton.gameObject.SetActive(true);

			// Invite is enabled only while some panel is free, for example 2 players in 4 panels.
			UIUtility.SetButtonEnabled(_inviteButton, (_objIDToCharPanel.Count < _charPanels.Length));

			// 호스트의 레디버튼 위치
			UIUtility.MoveToTransform2D(_readyButton.transform, _hostReadyButtonPos);

			refreshSkipIntro();

			// 호스트는 플레이어가 최소 인원(2)일 때 부터 시작할 수 있음
			if (allReady == true && _objIDToCharPanel.Count >= MIN_PLAYER_COUNT)
			{
				_readyButton.SetStateInfo(_readyEnabledStates);
				_readyAnim.SetActive(true);
			}
			else
			{
				_readyButton.SetStateInfo(_readyDisabledStates);
				_readyAnim.SetActive(false);
			}
		}
		else
		{
			// The guest's prompt animation plays only while the guest is not ready.
			_readyAnim.SetActive(!myContext.ready);
			_inviteButton.gameObject.SetActive(false);

			// 게스트의 레디버튼 위치
			UIUtility.MoveToTransform2D(_readyButton.transform, _guestReadyButtonPos);

			// 게스트는 레디여부에 따라 버튼 이름과 모양이 변경
			if (myContext.ready == true)
			{
				_readyButton.Text = st.GetString("boss_cancel_ready", true);
				_readyButton.SetStateInfo(_readyReadyStates);
			}
			else
			{
				_readyButton.Text = st.GetString("boss_ready", true);
				_readyButton.SetStateInfo(_readyEnabledStates);
			}
		}
	}

	/// <summary>
	/// Places every occupied panel's character for the UI, the local one directly and the others by
	/// looking up their object, skipping any that can't be found. It then waits for the boss raid
	/// scene to load and only then starts the game. Callers run it on SceneManager, so its lifetime
	/// follows that object rather than this controller.
	/// </summary>
	IEnumerator startGameScene()
	{
		foreach (var cp in _charPanels)
		{
			if (cp.PlayerInfo == null)
				continue;

			if (cp.PlayerInfo.player.instanceInfo.objectId == ObjectManager.Instance.GetLocalPCObjectId())
				SceneManager.PlaceLocalPCForUI(null, false);
			else
			{
				Transform simPC = ObjectManager.Instance.FindObject(cp.PlayerInfo.player.instanceInfo.objectId);
				if (null != simPC)
					SceneManager.PlaceSimulatedPCForUI(null, simPC, false);
			}
		}

		// 씬 전환
		yield return SceneManager.Instance.StartCoroutine(SceneManager.Instance.EnterBossRaidScene());

		// 본격 인게임 시작
		BossRaidContext.Instance.StartGame();

		yield break;
	}

	/// <summary>
	/// Finds the panel whose object id matches the notification and stores the new ready flag. The
	/// center-screen message is posted only when the player became ready. The ready button is
	/// redrawn even if no panel matched.
	/// </summary>
	void onMessageReadyGameNoti(object s)
	{
		var noti = (obritia.Game.ReadyGameNoti)s;
		uint hostObjId = Network.Instance._roomContext.hostObjectId_;

		foreach (CharPanel charPanel in _charPanels)
		{
			if (charPanel.PlayerInfo == null)
				continue;

			uint objID = charPanel.PlayerInfo.player.instanceInfo.objectId;
			if (objID == noti.objectId)
			{
				charPanel.PlayerInfo.ready = noti.ready;
				charPanel.RefreshReady(objID == hostObjId);

				if (noti.ready == true)
				{
					TorchStringTable st = TorchStringTable.Instance;
					CommClient.Instance.AddSystemMessage(obritia.Comm.ChatType.CHAT_TYPE_SCREEN_CENTER, obritia.Comm.ChatType.CHAT_TYPE_MAP, string.Format(st.GetString("death_user_ready_f", true), charPanel.PlayerInfo.player.simpleInfo.name), st.GetLangId());
				}

				break;
			}
		}

		refreshReadyButton();
	}

	/// <summary>
	/// A failed start is ignored. Otherwise the energy left is copied only for the entry whose
	/// character number matches the selected character, and then the scene switch begins.
	/// </summary>
	void onMessageStartGameNoti(object s)
	{
		var noti = (obritia.Game.StartGameNoti)s;
		if (noti.success == false)
			return;

		foreach (obritia.Game.StartGameNoti.RestItem restItem in noti.restItems)
		{
			if (restItem.csn == PridaRix.JDGameData.GetSelCharNo())
			{
				PridaRix.JDGameData.Energy = restItem.restEnergy;
				TopMenuController.UpdateStat(false);
				break;
			}
		}

		SceneManager.Instance.StartCoroutine(startGameScene());
	}

	void onMessageEndGameNoti(object s)
	{
		var noti = (obritia.Game.EndGameNoti)s;
	}

	/// <summary>
	/// Each option name and value pair is stored in BossRaidContext, and the checkbox then redraws
	/// from the shared flag.
	/// </summary>
	protected override void onMessageChangeOptionNoti(System.IO.MemoryStream s)
	{
		var noti = Network.Instance.Deserialize<obritia.Game.ChangeOptionReq>(s);

		foreach (var opt in noti.options)
			BossRaidContext.Instance.SetGameOption(opt.opName, opt.val);

		refreshSkipIntro();
	}

	/// <summary>
	/// Counts the unassigned panels and opens the invite dialog for that many slots, but only when
	/// there is at least one.
	/// </summary>
	void onInviteButton()
	{
		int availableSlot = 0;

		foreach (CharPanel cp in _charPanels)
		{
			if (cp.Assigned == false)
				availableSlot++;
		}

		if (availableSlot > 0)
			InviteDialogController.ShowInvite(availableSlot, false);
	}

	/// <summary>
	/// The host needs at least MIN_PLAYER_COUNT players and every guest ready. Each unready guest's
	/// name is put into a chat message that is shown locally and also sent to the map channel, and
	/// no start happens. A guest simply toggles their ready state.
	/// </summary>
	void onReadyButton()
	{
		if (_inReadyTransaction == true)
			return;

		uint objID = ObjectManager.Instance.GetLocalPCObjectId();
		uint hostObjId = Network.Instance._roomContext.hostObjectId_;

		if (objID == hostObjId)
		{
			List<string> unreadyNameList = new List<string>();
			TorchStringTable st = TorchStringTable.Instance;

			if (_objIDToCharPanel.Count < MIN_PLAYER_COUNT)
			{
				string failMsg = string.Format(st.GetString("death_cannot_start_min_f", true), MIN_PLAYER_COUNT);
				CommClient.Instance.AddSystemMessage(obritia.Comm.ChatType.CHAT_TYPE_SCREEN_CENTER, obritia.Comm.ChatType.CHAT_TYPE_MAP, failMsg, st.GetLangId());
				return;
			}

			foreach (var panel in _objIDToCharPanel)
			{
				Network.PlayerContext context = panel.Value.PlayerInfo;

				if (panel.Key == hostObjId) // 호스트 스킵
					continue;
				if (context.ready == false)
					unreadyNameList.Add(panel.Value.PlayerInfo.player.simpleInfo.name);
			}

			if (unreadyNameList.Count > 0)
			{
				string format = st.GetString("death_request_ready_f", true);
				obritia.Common.Lang lang = st.GetLangId();

				// 대화창에 출력
				foreach (string name in unreadyNameList)
				{
					string message = string.Format(format, name);
					CommClient.Instance.AddMessage(obritia.Comm.ChatType.CHAT_TYPE_MAP, PridaRix.JDGameData.GetSelCharNo(), PridaRix.JDGameData.Name, message, lang, 0, false, false);
					CommClient.Instance.SendChatReq(message, obritia.Comm.ChatType.CHAT_TYPE_MAP, 0); // RPC
				}

				return;
			}

			// StopCoroutine with a string only stops coroutines started by that name, which is why
			// the sampler is started by name; stopping first keeps a single sampler running.
			StopCoroutine("processCalcAvgRtt");
			StartCoroutine("processCalcAvgRtt");
			StartCoroutine(processStartGame());
		}
		else
			StartCoroutine(processReadyGame());
	}

	void onSkipIntroButton()
	{
		if (_inReadyTransaction == true)
			return;

		uint objID = ObjectManager.Instance.GetLocalPCObjectId();
		uint hostObjId = Network.Instance._roomContext.hostObjectId_;

		if (objID == hostObjId)
		{
			StartCoroutine(processChangeOption());
		}
	}

	/// <summary>
	/// The spinner and _inReadyTransaction are cleared before any error is shown. If
	/// CheckDefaultError returns false, the flow goes on to read the answer. On success the
	/// awakened boss info, if any, replaces the context's boss and level index. Mob infos are
	/// registered and energy and summon stones updated before the scene starts.
	/// </summary>
	IEnumerator processStartGame()
	{
		_inReadyTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();

		yield return StartCoroutine(Network.Instance.RPC_StartGameReq(rpc, false));

		TorchSpinner.Instance.ShowSpinner(false);
		_inReadyTransaction = false;

		if (rpc._errorCode != RPCContext.RPCError.NO_ERROR)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false) == true)
				yield break;
		}
		else if (rpc._userErrorCode != (uint)obritia.Common.ErrorCode.NO_ERROR)
		{
			ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
			yield break;
		}

		var ans = Network.Instance.Deserialize<obritia.Game.StartGameAns>(rpc._ans);
		if (ans.errorCode != obritia.Common.ErrorCode.NO_ERROR)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		if (ans.awakenBossInfo != null)
		{
			BossRaidContext.Instance.BossInfo = ans.awakenBossInfo;
			JDConfig.Instance._levelIndex = BossRaidContext.Instance.BossInfo.stageIndex;
		}

		foreach (var mi in ans.mobInfos)
		{
			MobTable.Instance.AddMobInfo(mi);
		}

		PridaRix.JDGameData.Energy = ans.restEnergy;
		PridaRix.JDGameData.SummonStone = ans.restSummonStone;

		TopMenuController.UpdateStat(false);

		yield return SceneManager.Instance.StartCoroutine(startGameScene());

		yield break;
	}

	IEnumerator processReadyGame()
	{
		_inReadyTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		// Slot 0 is the player's own panel because refreshRoom assigns it first, and the request
		// asks for the opposite of the current ready flag.
		CharPanel myCP = _charPanels[0];

		Network.PlayerContext myPlayerInfo = myCP.PlayerInfo;

		yield return StartCoroutine(Network.Instance.RPC_ReadyGameReq(rpc, !myPlayerInfo.ready));

		TorchSpinner.Instance.ShowSpinner(false);
		_inReadyTransaction = false;

		if (rpc._errorCode != RPCContext.RPCError.NO_ERROR)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false) == true)
				yield break;
		}
		else if (rpc._userErrorCode != (uint)obritia.Common.ErrorCode.NO_ERROR)
		{
			ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
			yield break;
		}

		Network ni = Network.Instance;
		var ans = ni.Deserialize<obritia.Game.ReadyGameAns>(rpc._ans);

		// The ready value from the server's answer is stored, not the requested one, and
		// refreshRoom then redraws every panel and the button.
		myCP.PlayerInfo.ready = ans.ready;
		myCP.RefreshReady(myPlayerInfo.player.instanceInfo.objectId == ni._roomContext.hostObjectId_);
		refreshRoom();
	}

	IEnumerator processChangeOption()
	{
		_inReadyTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		// Sends the inverted flag as a number: if skipping is currently on, 0 is sent, otherwise
		// 1.
		yield return StartCoroutine(Network.Instance.RPC_ChangeOptionReq(rpc, "skip_intro", (uint)((skipIntro == true) ? 0 : 1)));

		TorchSpinner.Instance.ShowSpinner(false);
		_inReadyTransaction = false;

		if (rpc._errorCode != RPCContext.RPCError.NO_ERROR)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false) == true)
				yield break;
		}
		else if (rpc._userErrorCode != (uint)obritia.Common.ErrorCode.NO_ERROR)
		{
			ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
			yield break;
		}

		var ans = Network.Instance.Deserialize<obritia.Game.ChangeOptionAns>(rpc._ans);

		if (ans.errorCode != obritia.Common.ErrorCode.NO_ERROR)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		// The local flag flips only after the server's answer reports no error.
		skipIntro = !skipIntro; // 변경리퀘-변경응답
		refreshSkipIntro();
	}

	/// <summary>
	/// Re-enters the boss raid room list. A rank batch period error gets its own dialog; other
	/// answer errors show a common dialog, and both dialogs go to the village when closed. A good
	/// answer goes to Network. Unless CheckDefaultError ends the coroutine, this panel is hidden
	/// and the boss raid menu is shown whatever the outcome.
	/// </summary>
	IEnumerator processEnterBossRaidMenu()
	{
		TorchSpinner.Instance.ShowSpinner(true);

		Network ni = Network.Instance;
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(ni.RPC_EnterRoomReq(rpc, 0, false, obritia.Game.RoomType.BOSSRAID, true, 0, null));

		TorchSpinner.Instance.ShowSpinner(false);

		if (rpc._errorCode != RPCContext.RPCError.NO_ERROR)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false) == true)
				yield break;
		}
		else if (rpc._userErrorCode != (uint)obritia.Common.ErrorCode.NO_ERROR)
		{
			ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
		}
		else
		{
			obritia.Game.EnterRoomAns ans = Network.Instance.Deserialize<obritia.Game.EnterRoomAns>(rpc._ans);

			if (ans.errorCode != obritia.Common.ErrorCode.NO_ERROR)
			{
				if (ans.errorCode == obritia.Common.ErrorCode.HERO_BATTLE_RANK_BATCH_PERIOD)
				{
					ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, (DialogBackground db_) =>
					{
						StartCoroutine(SceneManager.Instance.GoToVillage(null, null, true));
					});
				}
				else
				{
					ErrorDialog.ShowCommonError(ans.errorCode, (DialogBackground db_) =>
					{
						StartCoroutine(SceneManager.Instance.GoToVillage(null, null, true));
					});
				}
			}
			else
			{
				Network.Instance.HandleEnterRoomAns(ans, false);
			}
		}

		this.gameObject.SetActive(false);
		BossRaidController.ShowBossRaid();
	}

	/// <summary>
	/// Clears the old samples and _syncRoomTime, then sends one RTT check every 0.5 seconds for 10
	/// seconds, which is 20 requests.
	/// </summary>
	IEnumerator processCalcAvgRtt()
	{
		Network ni = Network.Instance;
		ni.ClearRTTCheckSamples();
		ni._syncRoomTime = false;

		float duration = 10f; // 10초 동안 
		float accumTime = 0f;

		while (accumTime < duration)
		{
			ni.SendRttCheckReq();
			yield return new WaitForSeconds(0.5f);
			accumTime += 0.5f;
		}
	}

	//callback UI
	public override bool OnUIStackManagerBack()
	{
		// While the boss is not exposed, leaving needs confirmation through a dialog; otherwise
		// the room is left at once. It always returns true.
		if (BossRaidContext.Instance.BossInfo.isExposed == false)
		{
			DialogBackground db = DialogBackground.CreateClassicDialogBackground();
			db._TitleText.Text = TorchStringTable.Instance.GetString("notice", true);
			db._ContentText.Text = TorchStringTable.Instance.GetString("awaken_exit_notice", true);
			db._ContentText.SetCharacterSize(32);
			db._ButtonInfos = new DialogBackground.ButtonInfo[]
				{
					new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("close", true), "DIALOG_BACKGROUND_BACK" ,true),
					new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("exit", true), "DIALOG_BACKGROUND_YES" ,true)
				};
			db._ContentWidth = 640;
			db._ContentHeight = 220;
			db._Callback = leaveConfirmCallback;
			db.Apply();
			db.Show(false);
		}
		else
			leaveRoom();

		return true;
	}

	public void leaveConfirmCallback(DialogBackground db)
	{
		string result = db.Result;
		DialogBackground.DEFAULT_CALLBACK(db);

		// Only the exit button, whose result is "DIALOG_BACKGROUND_YES", leaves; the close button
		// just closes the dialog through DEFAULT_CALLBACK.
		if (result.Equals("DIALOG_BACKGROUND_YES"))
			leaveRoom();
	}

	void leaveRoom()
	{
		Transform pc = ObjectManager.Instance.GetLocalPC();

		// The local character is detached from its parent before the scene change.
		pc.parent = null;

		StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID", null));
	}

	public static void ShowBossRaidRoom()
	{
		// Pushes this controller as a bottom menu under the "UISTACK_BOSSRAIDROOM" stack key.
		TopMenuController.PushBottomMenu<BossRaidRoomController>("Menu_BossRaidRoom", "UISTACK_BOSSRAIDROOM", null
			, 450f, false);
	}
}
