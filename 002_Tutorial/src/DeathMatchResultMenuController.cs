/*
 * Drives the deathmatch pause and result panel. Show stores the player's team and the end notice,
 * then activates the object. Activation runs OnEnable, which reads DeathMatchContext and builds
 * the panel. When the match has ended, OnEnable shows the win or lose banner, scores, ladder
 * points and grade, and rewards, with an exit button. While the match is still running, it shows
 * give-up and continue buttons and shifts the records to a centred layout. The exit and give-up
 * buttons both end in exitDeathMatch, which picks the next scene from the match type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using obritia.Common;
using obritia.Game;
using PridaRix;

public class DeathMatchResultMenuController : MonoBehaviour
{
	/// <summary>
	/// Win, lose or other result banner; OnEnable picks its row by shifting the texture offset.
	/// </summary>
	public UIButton _btnResult;
	public SpriteText _textRedTeamScore;
	public SpriteText _textBlueTeamScore;
	public UIButton _btnExitGame;
	public UIButton _btnGiveUpGame;
	public UIButton _btnContinue;
	public UIButton _btnMyRecord;
	/// <summary>
	/// Parent of the result-only widgets; it is active only once the match has ended.
	/// </summary>
	public Transform _gameEndRoot;
	public Transform _recordRoot;
	/// <summary>
	/// Local x used for the record block in pause mode; the y and z values stay as cached in Awake.
	/// </summary>
	public float _pauseCenterAlignOffset;
	public DeathMatchPlayerRecord[] _redPlayerRecords;
	public DeathMatchPlayerRecord[] _bluePlayerRecords;
	public SpriteText _textGradeChangeDesc;
	public SpriteText _textPointWin;
	public SpriteText _textPointUser;
	public SpriteText _textPointBonus;
	public SpriteText _textPointTotal;
	public UIButton _btnCurrGrade;
	public UIButton _btnNextGrade;
	public UIButton _btnPointGauge;
	public SpriteText _textRank;
	public SpriteText _textGainedItemDesc;
	public DialogItemListItemContainer[] _items;

	/// <summary>
	/// Team of the local player as passed to Show; it decides win or lose and which reward list is
	/// used.
	/// </summary>
	bool				_isRedTeam;
	DeathMatchEndNoti	_endNoti = null;
	/// <summary>
	/// Refreshed on each OnEnable and set by a confirmed give-up; once true, Show ignores further
	/// calls.
	/// </summary>
	bool				_isGameEnded = false;
    Vector3 _originalRecordRootPos = Vector3.zero;

    void Awake()
    {
        // Cached before anything moves the root, so the ended layout can restore it after a pause
        // layout has shifted it.
        _originalRecordRootPos = _recordRoot.localPosition;
        // Starts hidden; OnEnable first runs when Show activates the object.
        this.gameObject.SetActive(false);
		_textGradeChangeDesc.Text = TorchStringTable.Instance.GetString("death_gradechange", false);
		_textGainedItemDesc.Text = TorchStringTable.Instance.GetString("get_item", false);
		_btnExitGame.Text = TorchStringTable.Instance.GetString("exit", true);
		_btnGiveUpGame.Text = TorchStringTable.Instance.GetString("do_give_up", true);
		_btnContinue.Text = TorchStringTable.Instance.GetString("continue_game", true);
    }

	void OnEnable()
	{
		// Read once here and used by the whole rebuild below and by showPlayerRecords.
		_isGameEnded = DeathMatchContext.Instance.IsGameEnded();

		JDConfig.Instance.SetMenuPhase(true, false);
		// Resets and disables joystick movement while the panel is open; Hide and exitDeathMatch
		// turn it back on.
		showJoystick(false);
		_btnResult.gameObject.SetActive(_isGameEnded);
		_gameEndRoot.gameObject.SetActive(_isGameEnded);
		_btnExitGame.gameObject.SetActive(_isGameEnded);
		_btnGiveUpGame.gameObject.SetActive(!_isGameEnded);
		_btnContinue.gameObject.SetActive(!_isGameEnded);
		// Ladder point, grade and rank widgets appear only in PVP that is not a friendly match;
		// showPlayerRecords may re-enable _textRank on its own.
		showGradeChangeUIs(JDConfig.Instance.IsPVP() && DeathMatchContext.Instance.MatchType != obritia.Game.MatchType.MT_FRIENDLYMATCH );

		if( _isGameEnded )
		{
			_recordRoot.localPosition = _originalRecordRootPos;
			// Without an end notice the winner is unknown, so the else branch uses the same
			// fallback row as a result that is neither red nor blue.
			if( DeathMatchContext.Instance.IsGameEnded() && _endNoti != null )
			{
				if( _endNoti.winner == obritia.Game.DeathMatchEndNoti.Winner.WIN_RED )
				{
					if( _isRedTeam )
						_btnResult.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, 0.67f));//win
					else
						_btnResult.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, 0.34f));//lose
				}
				else if( _endNoti.winner == obritia.Game.DeathMatchEndNoti.Winner.WIN_BLUE )
				{
					if( !_isRedTeam )
						_btnResult.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, 0.67f));//win
					else
						_btnResult.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, 0.34f));//lose
				}
				else
					_btnResult.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, 0.01f));

				_btnExitGame.gameObject.SetActive(true);
			}
			else
			{
				_btnResult.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, 0.01f));
				_btnExitGame.gameObject.SetActive(true);
			}
		}
		else
		{
            // Pause layout: only x changes, to _pauseCenterAlignOffset, while y and z keep the
            // cached values.
            Vector3 pausePos = _originalRecordRootPos;
            pausePos.x = _pauseCenterAlignOffset;
            _recordRoot.localPosition = pausePos;
		}

		_textBlueTeamScore.Text = DeathMatchContext.Instance.BlueScore.ToString();
		_textRedTeamScore.Text = DeathMatchContext.Instance.RedScore.ToString();

		// Hides every reward slot first, so only the slots that showRewards fills stay visible.
		foreach( DialogItemListItemContainer item in _items )
			item.gameObject.SetActive(false);

        showPlayerRecords();
        
        // Asks each child that handles PositionOnScreen to re-place itself now that the layout has
        // changed.
        BroadcastMessage("PositionOnScreen", SendMessageOptions.DontRequireReceiver);
        UIManager.instance.EnableTopMostControl(false);
	}

	void showGradeChangeUIs(bool isShow)
	{
		_textPointWin.gameObject.SetActive(isShow);
		_textPointUser.gameObject.SetActive(isShow);
		_textPointBonus.gameObject.SetActive(isShow);
		_textPointTotal.gameObject.SetActive(isShow);
		_btnCurrGrade.gameObject.SetActive(isShow);
		_btnNextGrade.gameObject.SetActive(isShow);
		_btnPointGauge.gameObject.SetActive(isShow);
		_textRank.gameObject.SetActive(isShow);
	}
	
	public void Show(bool isRedTeam, obritia.Game.DeathMatchEndNoti endNoti)
	{
		// After the game has been marked ended, later calls keep the earlier team and end notice
		// and do not re-show the panel.
		if( _isGameEnded )
			return;

		_isRedTeam = isRedTeam;
		_endNoti = endNoti;
		
		// Activation triggers OnEnable, which uses the two fields just set, so they must be
		// assigned first.
		this.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
		
		JDConfig.Instance.SetMenuPhase(false, true);
		showJoystick(true);
	}

	/// <summary>
	/// Once the match has ended, this leaves the room and changes scene. Before that it only closes
	/// the panel, like Continue.
	/// </summary>
	void OnBtnExitGame()
	{
		if( DeathMatchContext.Instance.IsGameEnded() )
		{
			// Guild ladder matches stay in the room here, because exitDeathMatch then requests a
			// room change instead.
			if( !DeathMatchContext.Instance.IsGuildLadderMatch )
				Network.Instance.SendLeaveRoom();
			
			exitDeathMatch(false);
		}
		else
			Hide();
	}

	void OnBtnGiveUp()
	{
		// Hides before asking, so the panel is closed whether or not the player confirms.
		Hide();
		
		bool isLadder = DeathMatchContext.Instance.IsUserLadderMatch || DeathMatchContext.Instance.IsGuildLadderMatch;
		string tableResKey =  isLadder ? "death_exit_confirm_ladder" : "death_exit_confirm";
		string content = TorchStringTable.Instance.GetString(tableResKey,true);

		DialogBackground.ShowYesNoDialogSimple(
			TorchStringTable.Instance.GetString("notice", true),
			content,
			delegate( DialogBackground db ) {
				DialogBackground.DEFAULT_CALLBACK(db);
				if( db.Result == "DIALOG_BACKGROUND_YES" )
				{
					Network.Instance.SendLeaveRoom();

					// Marks the game ended both locally and in the context, so a later Show is
					// ignored and the context reports the game as over.
					_isGameEnded = true;
					DeathMatchContext.Instance.ForceSetEndGame();
					
					exitDeathMatch(true);
				}
			});
	}

	void OnBtnContinue()
	{
		Hide();
	}

	void showJoystick(bool isShow)
	{
		if( null != ObjectManager.Instance )
		{
			// Uses the local PC's controller; if the PC lacks the component, nothing changes.
			TorchPCLocalController pc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
			if( null != pc )
			{
				if( !isShow )
					pc.ResetJoystickState();
				
				pc._isJoystickMoveMode = isShow;
			}
		}
	}

	/// <summary>
	/// Fills reward slots in list order. For each slot it creates the icon, sets the grade
	/// background tile and coloured name, then adds the item to the selected character's data. An
	/// empty list leaves every slot hidden.
	/// </summary>
	void showRewards(List<obritia.Common.ItemInfo> rewards)
	{
		int rewardIndex = 0;
		foreach( obritia.Common.ItemInfo item in rewards )
		{
			_items[rewardIndex].gameObject.SetActive(true);
			
			TorchItemDef.ItemData data = JDItemTable.GetItemData((uint)item.itemType);
			GameObject icon = InventoryController.CreateAndPlaceInvenIcon(_items[rewardIndex].IconPlaceholder, data, TorchItemDef.ItemIconType.IconType_Inven);
			_items[rewardIndex].GradeBackground.TileIndex = (int)data.grade;
			_items[rewardIndex].Text = TorchColorTag.PrefixedColoredItemName(data, item, true);
			
			JDGameData.AddSelCharItem(item, false);
			if(++rewardIndex >= rewards.Count)
				break;
		}
	}
	
	void showPlayerRecords()
	{
		// Fills both teams from the context's match info, then shows rewards only when the game
		// has ended and an end notice exists.
		DeathMatchInfoNoti dmInfo = DeathMatchContext.Instance._deathMatchInfo;

		showPlayerRecords(dmInfo.redTeam.userInfos, _redPlayerRecords, true);
		showPlayerRecords(dmInfo.blueTeam.userInfos, _bluePlayerRecords, false);

		if( _isGameEnded && _endNoti != null )
		{
			// Rewards come from winRewards only when the local team matches the winner. Any other
			// winner value, including neither team, gives loseRewards.
			if( _isRedTeam && _endNoti.winner == DeathMatchEndNoti.Winner.WIN_RED ||
				!_isRedTeam && _endNoti.winner == DeathMatchEndNoti.Winner.WIN_BLUE )
				showRewards(_endNoti.winRewards);
			else
				showRewards(_endNoti.loseRewards);
		}
	}

	void showMyClassButton( UIButton btn, uint classType )
	{
		btn.gameObject.SetActive(true);
		// Class 1 and 2 select texture offsets; any other value leaves the current material offset
		// unchanged but still activates the button.
		switch( classType )
		{
		case 1:
			btn.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, 0f));
			break;
		case 2:
			btn.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0.5f, 0f));
			break;
		case 3:
			break;
		}
	}
	
	/// <summary>
	/// Linear search returning the first entry for the id; returns null when there is no end notice
	/// or no match.
	/// </summary>
	DeathMatchEndNoti.PointInfo getPointInfo(uint objectId)
	{
		if( _endNoti == null )
			return null;
		
		foreach( DeathMatchEndNoti.PointInfo info in _endNoti.pointInfos )
			if( info.objectId == objectId )
				return info;
		
		return null;
	}

	/// <summary>
	/// Same lookup as getPointInfo, over the end notice's match records.
	/// </summary>
	DeathMatchRecord getDeathMatchRecord(uint objectId)
	{
		if( _endNoti == null )
			return null;
		
		foreach( DeathMatchRecord record in _endNoti.deathMatchRecs )
			if( record.objectId == objectId )
				return record;
		
		return null;
	}
	
	void showPlayerRecords(List<DeathMatchInfoNoti.PerUserInfo> userInfos, DeathMatchPlayerRecord[] playerRecords, bool isRedTeam)
	{
		foreach( DeathMatchPlayerRecord record in playerRecords )
		{
			// Turning each row off and on reruns its activation handlers before it is refilled.
			record.gameObject.SetActive(false);
			record.gameObject.SetActive(true);
		}

		// Sorts the shared context list in place by point, highest first; for example, points 30,
		// 50, 10 become 50, 30, 10.
		userInfos.Sort(
			delegate( DeathMatchInfoNoti.PerUserInfo user1, DeathMatchInfoNoti.PerUserInfo user2 ) {
				return user2.point.CompareTo(user1.point);
			}
		);

		int recordIndex = 0;
		foreach( DeathMatchInfoNoti.PerUserInfo user in userInfos )
		{
			Network.PlayerContext playerContext = Network.Instance._roomContext.GetPlayer(user.objectId);
			// Users who are not in the room context are skipped without using a row, so the rows
			// stay packed.
			if( playerContext == null )
				continue;
			
			DeathMatchEndNoti.PointInfo pointInfo = getPointInfo(user.objectId);
			DeathMatchRecord dmRecord = getDeathMatchRecord(user.objectId);
			
			CharacterTotalInfo playerInfo = playerContext.player;
			
			// Users beyond the available rows are skipped rather than ending the loop.
			if( recordIndex >= playerRecords.Length  )
				continue;
			
			DeathMatchPlayerRecord record = playerRecords[recordIndex++];
			record.gameObject.SetActive(true);

			record._textGuildName.SetLangId(playerInfo.simpleInfo.guildLangId);
			record._textGuildName.Text = playerInfo.simpleInfo.guildName;
			record._textCharName.SetLangId(playerInfo.simpleInfo.langId);
			record._textCharName.Text = playerInfo.simpleInfo.name;
			record._textKill.Text = user.killCount.ToString();
			record._textDeath.Text = user.deathCount.ToString();
			record._textScore.Text = user.point.ToString();
			// Shows the end-of-match total points, or 0 when this user has no point entry.
			record._textReward.Text = pointInfo != null ? pointInfo.totalPoint.ToString() : "0";
			showMyClassButton(record._btnClass, playerInfo.simpleInfo.objectType);

			// Only the local player's row gets the marker and fills the shared ladder widgets.
			if( playerInfo.instanceInfo.objectId == ObjectManager.Instance.GetLocalPCObjectId() )
			{
				// Reparents the marker under this row and places it 2 units along negative z from
				// the row's origin.
				_btnMyRecord.transform.parent = record.transform;
				_btnMyRecord.transform.localRotation = Quaternion.identity;
				_btnMyRecord.transform.localPosition = Vector3.forward * -2f;

				if( pointInfo != null )
				{
					_textPointWin.Text = TorchStringTable.Instance.GetString("death_rank_point_win", true) + " +" + pointInfo.winLosePoint;
					_textPointUser.Text = TorchStringTable.Instance.GetString("death_rank_point_user", true) + " +" + pointInfo.killBonusPoint;
					_textPointBonus.Text = TorchStringTable.Instance.GetString("death_rank_point_bonus", true) + " +" + pointInfo.starBonusPoint;
					_textPointTotal.Text = "+" + pointInfo.totalPoint;
				}
				else
				{
					_textPointWin.Text = string.Empty;
					_textPointUser.Text = string.Empty;
					_textPointBonus.Text = string.Empty;
					_textPointTotal.Text = string.Empty;
				}

				if( _isGameEnded && dmRecord != null )
				{
					// A next-grade point of 0 or a reached threshold shows MAX with a full gauge;
					// otherwise, for example, 40 of 100 shows "40 / 100" and truncates the gauge
					// to 0.4.
					if( dmRecord.nextLadderGradePoint == 0 || dmRecord.ladderPoint >= dmRecord.nextLadderGradePoint )
					{
						_btnPointGauge.Text = "MAX";
						_btnPointGauge.TruncateRight(1f);
					}
					else
					{
						_btnPointGauge.Text = dmRecord.ladderPoint + " / " + dmRecord.nextLadderGradePoint;
						_btnPointGauge.TruncateRight((float)dmRecord.ladderPoint / dmRecord.nextLadderGradePoint);
					}

					DeathMatchLadderRecord ladderRecord = DeathMatchContext.Instance.LadderRecord;

					if( dmRecord.nextLadderGradeRank != 0 )
					{
						string changeMarker = "-";
						int rankChange = (int)ladderRecord.seasonRank - (int)dmRecord.ladderRank;
						if( rankChange > 0 )
							changeMarker = string.Format("{0}{1}", "[#00FF00]ⓤ[#]", rankChange);
						else if( rankChange < 0 )
							changeMarker = string.Format("{0}{1}", "[#FF0000]ⓓ[#]", -rankChange);

						_textRank.gameObject.SetActive(true);
						_textRank.Text = string.Format("Rank {0}({1})/{2}", dmRecord.ladderRank, changeMarker, dmRecord.nextLadderGradeRank);
					}
					else
						_textRank.Text = string.Empty;

					// True only when the grade rose. It is compared against the stored season
					// grade, which the lines below then overwrite.
					DeathMatchContext.Instance.GradeDirty = dmRecord.ladderGrade > ladderRecord.seasonGrade;
					
					ladderRecord.seasonGrade = dmRecord.ladderGrade;
					ladderRecord.ladderStreak = dmRecord.ladderStreak;
					ladderRecord.seasonPoint = dmRecord.ladderPoint;
					ladderRecord.seasonRank = dmRecord.ladderRank;

					LadderGradeController currGrade = _btnCurrGrade.transform.GetComponent<LadderGradeController>();
					LadderGradeController nextGrade = _btnNextGrade.transform.GetComponent<LadderGradeController>();
					if( null != currGrade )
						currGrade.Apply(ladderRecord.seasonGrade);
					if( null != nextGrade )
					{
						// When there is no next-grade threshold, the next-grade icon repeats the
						// current grade instead of grade plus one.
						if( dmRecord.nextLadderGradePoint == 0 )
							nextGrade.Apply(dmRecord.ladderGrade);
						else
							nextGrade.Apply(dmRecord.ladderGrade + 1);
					}
				}
			}
		}
	}
	
	void exitDeathMatch(bool isGiveUp)
	{
		// Clears the local PC's item state, then restores the menu phase, joystick and top-most
		// control before loading a scene.
		TorchPCLocalController pc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if( null != pc )
			pc.RemoveItemAbnormal();
		
		JDConfig.Instance.SetMenuPhase(false, true);
		showJoystick(true);
		UIManager.instance.EnableTopMostControl(true);
		
		// Avatar PVP and friendly PVP return to the village. Guild ladder goes to the guild tab on
		// give-up, or requests a new room otherwise. Every other match goes to the personal tab.
		if(JDConfig.Instance.IsPVP_Avatar() || (JDConfig.Instance.IsPVP() && DeathMatchContext.Instance.IsFriendlyMatch) )
		{
			SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToVillage(null, null, true));
		}
		else if( DeathMatchContext.Instance.IsGuildLadderMatch )
		{
			if( isGiveUp )
				SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_GUILD", null));
			else
				SceneManager.Instance.StartCoroutine(processChangeRoom());
		}
		else
			SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_PERSONAL", null));
	}

	IEnumerator processChangeRoom()
	{
		// The spinner stays on only while the room-change request is in flight.
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_ChangeRoomReq(rpc));

		TorchSpinner.Instance.ShowSpinner(false);

		RPCContext.RPCError errResult = rpc._errorCode;
		// A transport error goes to the default error handling and a nonzero user error to the
		// common error dialog; either one ends the coroutine without changing the scene.
		if( errResult != RPCContext.RPCError.NO_ERROR_RESULT )
		{
			ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false);
			yield break;
		}

		if( rpc._userErrorCode != 0 )
		{
			ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, null, null);
			yield break;
		}

		ChangeRoomAns ans = Network.Instance.Deserialize<ChangeRoomAns>(rpc._ans);
		
		Network.Instance.HandleEnterRoomAns(ans.ans, false);
		
		SceneManager.Instance.OpenDeathMatchScene("UISTACK_DEATHMATCHROOM");
		CommClient.Instance.SendSetOnlineStateReq();
		// Waits one frame after opening the room scene before adding the players from the answer.
		yield return null;

		DeathMatchContext.Instance.AddPlayers(ans.ans);
	}
}
