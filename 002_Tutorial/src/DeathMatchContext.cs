/*
 * Holds the client-side state of one team match (the season and ladder record, both team rosters
 * and scores, the juggernaut info, reward tables and timing settings) in a single persistent
 * component reached through Instance. Init clears the match data, stores the season and ladder
 * data, and registers the object with Network so the handle* methods receive room notices. Those
 * handlers update the room's record list and the team rosters, spawn or destroy player objects,
 * and pass notices on to the UI objects added through AddView by name-based messages. StartGame
 * replaces the roster with the server's snapshot and works out the local player's team. EndGame
 * shows the end banner and starts a coroutine that shows the result dialog five seconds later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using obritia.Game;


/// <summary>
/// Lives across scene loads and is registered with Network as a room handler between Init and
/// OnDestroy.
/// </summary>
public class DeathMatchContext : MonoBehaviour, Network.IRoomHandler
{
	public class GuildLadderInfo
	{
		/// <summary>
		/// Set together by SetGuildLadderInfo; setTime keeps the Time.time of that call next to the
		/// remaining seconds.
		/// </summary>
		public bool isOpen = false;
		public uint restTimeInSec = 0;
		public float pointMultiplier = 0;
		public float setTime = 0;
	}

	public enum Result
	{
		e_Win,
		e_Lose,
		e_Draw,
	}

    /// <summary>
    /// Public and written only from outside this class; nothing here reads them.
    /// </summary>
    public uint _penaltyPoint = 0;
    public uint _penaltyRemain = 0;

	// variable
	public DeathMatchInfoNoti _deathMatchInfo = new DeathMatchInfoNoti();
	/// <summary>
	/// True when the local player was found in the red roster at StartGame, and false otherwise;
	/// EndGame and GetResult read the outcome from this side.
	/// </summary>
	private bool _isRedTeam = false;

	// context variable
	private DeathMatchSeasonInfo _seasonInfo = null;
	private DeathMatchLadderRecord _ladderRec = null;

	public DeathMatchSeasonInfo SeasonInfo
	{
		get
		{
			return _seasonInfo;
		}
	}

	public DeathMatchLadderRecord LadderRecord
	{
		get
		{
			return _ladderRec;
		}
	}

	private List<uint> _avatarRestTimes = null;
	private List<uint> _avatarRewardGems = null;

	private RankReward _userRankReward = null;
	private RankReward _guildRankReward = null;
	private RankReward _seasonRankReward = null;

	public RankReward UserRankReward
	{
		set
		{
			_userRankReward = value;
		}

		get
		{
			return _userRankReward;
		}
	}

	public RankReward GuildRankReward
	{
		set
		{
			_guildRankReward = value;
		}

		get
		{
			return _guildRankReward;
		}
	}

	public RankReward SeasonRankReward
	{
		set
		{
			_seasonRankReward = value;
		}

		get
		{
			return _seasonRankReward;
		}
	}

	private bool _gradeDirty = false;
	public bool GradeDirty
	{
		set
		{
			_gradeDirty = value;
		}

		get
		{
			return _gradeDirty;
		}
	}

	// loading 관련
	private uint _resurrectCountDown = 5;
	public uint ResurrectCountDown
	{
		set
		{
			_resurrectCountDown = value;
		}

		get
		{
			return _resurrectCountDown;
		}
	}

	private uint _startCountDown = 3;
    public uint StartCountDown
	{
		set
		{
			_startCountDown = value;
		}

		get
		{
			return _startCountDown;
		}
	}

    private uint _minStartPlayerCount = 4;
    public uint MinStartPlayerCount
	{
		set
		{
			_minStartPlayerCount = value;
		}

		get
		{
			return _minStartPlayerCount;
		}
	}

	private bool _loadingEnd = false;
	public bool LoadingEnd
	{
		set
		{
			_loadingEnd = value;
		}

		get
		{
			return _loadingEnd;
		}
	}

	// 진입 관련
	private bool _isIntrude = false;
	public bool IsIntrude
	{
		set
		{
			_isIntrude = value;
		}

		get
		{
			return _isIntrude;
		}
	}

	/// <summary>
	/// Starts true, so EndGame does nothing until StartGame clears the flag.
	/// </summary>
	private bool _isEnded = true;

	// score 관련
	public uint RedScore
	{
		set
		{
			_deathMatchInfo.redTeam.point = value;
		}

		get
		{
			return _deathMatchInfo.redTeam.point;
		}
	}

	public uint BlueScore
	{
		set
		{
			_deathMatchInfo.blueTeam.point = value;
		}

		get
		{
			return _deathMatchInfo.blueTeam.point;
		}
	}

	public uint GoalScore
	{
		get
		{
            return _deathMatchInfo.goalPoint;
		}
	}

	// time 관련
	public float RestTime
	{
		// Reads and writes through _seasonInfo, so it needs Init to have been given a season
		// object.
		set
		{
			_seasonInfo.restTime = value;
		}

		get
		{
			return _seasonInfo.restTime;
		}
	}

	// match type
	private MatchType _matchType = MatchType.e_Solo;
	public MatchType MatchType
	{
		set
		{
			_matchType = value;
		}

		get
		{
			return _matchType;
		}
	}

	/// <summary>
	/// True only for the solo match type.
	/// </summary>
	public bool IsFriendlyMatch
	{
		get
		{
			return _matchType == MatchType.e_Solo;
		}
	}

	public bool IsGuildLadderMatch
	{
		get
		{
			return _matchType == MatchType.e_GuildLadder;
		}
	}

	public bool IsUserLadderMatch
	{
		get
		{
			return _matchType == MatchType.e_IndividualLadder;
		}
	}

	public string CurrGradeString
	{
		get
		{
			// Builds the table key from the current season grade, so it needs Init to have set the
			// ladder record.
			return TorchStringTable.Instance.GetString("death_gradename_" + _ladderRec.seasonGrade.ToString(), true);
		}
	}

	public string NextGradeString
	{
		get
		{
			// For grade 3 the key is "death_gradename_4"; if that key is not in the table, the
			// current grade's name is returned instead.
			string key = "death_gradename_" + (_ladderRec.seasonGrade + 1).ToString();

			if (TorchStringTable.Instance.ContainsKey(key) == true)
			{
				return TorchStringTable.Instance.GetString(key, true);
			}

			return CurrGradeString;
		}
	}

	// attached ui list
	private List<GameObject> _uiObjects = new List<GameObject>();
	private GuildLadderInfo _guildLadderInfo = new GuildLadderInfo();

	// util
	private List<DeathMatchInfoNoti.PerUserInfo> players = new List<DeathMatchInfoNoti.PerUserInfo>();

	public bool IsRedTeam
	{
		get
		{
			return _isRedTeam;
		}
	}

	private static DeathMatchContext _instance = null;
	/// <summary>
	/// Finds an existing component first. If none exists it creates a GameObject with one, and that
	/// component's Awake also sets _instance.
	/// </summary>
	public static DeathMatchContext Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(DeathMatchContext)) as DeathMatchContext;
				if (_instance == null)
				{
					GameObject go = new GameObject();

					go.AddComponent<DeathMatchContext>();
					go.name = "DeathMatchContext";

					_instance = FindObjectOfType(typeof(DeathMatchContext)) as DeathMatchContext;
				}
			}

			return _instance;
		}
	}

	public void AddView(GameObject obj)
	{
        // Duplicates are ignored, so each object gets at most one broadcast per notice.
        if (_uiObjects.Contains(obj) == true)
        {
            return;
        }

		_uiObjects.Add(obj);

		// Remove returns true while a null entry remains, so the loop drops every null in the
		// list.
		while (_uiObjects.Remove(null))
		{
		}
	}

	public void RemoveView(GameObject obj)
	{
		if (_uiObjects.Contains(obj))
		{
			_uiObjects.Remove(obj);
		}
	}

	private void Awake()
	{
		// The object and the component survive scene loads, so the match state carries from lobby
		// into the match scene and back.
		_instance = this;

		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
	}

	private void Clear()
	{
		// Fresh team and juggernaut objects are set up so roster lookups and ChangeTeam can run
		// before StartGame supplies the server's snapshot.
		_deathMatchInfo = new DeathMatchInfoNoti();
        _deathMatchInfo.redTeam = new DeathMatchInfoNoti.PerTeamInfo();
        _deathMatchInfo.blueTeam = new DeathMatchInfoNoti.PerTeamInfo();
        _deathMatchInfo.juggernautInfo = new JuggernautChangeNoti();
		_loadingEnd = false;
	}

	private void OnDestroy()
	{
		unregisterHandlers();
	}

	public void Init(DeathMatchSeasonInfo seasonInfo, DeathMatchLadderRecord ladderRecord)
	{
        // Clear runs before the new data is stored; the season and ladder objects are kept as
        // given, not copied here.
        Clear();

		_seasonInfo = seasonInfo;
		_ladderRec = ladderRecord;

		registerHandlers();
	}

	public void SetRankRewards(RankReward userRankReward, RankReward guildRankReward, RankReward seasonRankReward)
	{
		_userRankReward = userRankReward;
		_guildRankReward = guildRankReward;
		_seasonRankReward = seasonRankReward;
	}

	public void SetGuildLadderInfo(bool isOpen, uint restTimeInSec, float pointMultiplier)
	{
		_guildLadderInfo.isOpen         = isOpen;
        _guildLadderInfo.restTimeInSec = restTimeInSec;
		_guildLadderInfo.pointMultiplier = pointMultiplier;
		_guildLadderInfo.setTime        = Time.time;
	}

	public GuildLadderInfo GetGuildLadderInfo()
	{
		return _guildLadderInfo;
	}

	public void SetAvatarMatchInfo(List<uint> restTimes, List<uint> rewardGems)
	{
		_avatarRestTimes = restTimes;
		_avatarRewardGems = rewardGems;
	}

	public uint GetAvatarRestTime(uint difficulty)
	{
		// The difficulty is a direct list index, so SetAvatarMatchInfo must come first and the
		// value must be below the list's count, or the list throws.
		return _avatarRestTimes[(int)difficulty];
	}

	public uint GetAvatarRewardGem(uint difficulty)
	{
		return _avatarRewardGems[(int)difficulty];
	}

	private void registerHandlers()
    {
        Network ni = Network.Instance;

        ni.AddView(this);
    }

    private void unregisterHandlers()
    {
        Network ni = Network.Instance;

        // Network may already be gone when this object is destroyed during shutdown, so the view
        // is removed only if it still exists.
        if (ni != null)
        {
            ni.RemoveView(this);
        }
    }

	public void SyncTime(float restTime, bool juggernautBountyUp)
	{
		RestTime = restTime;

		DeathMatchHUD.Instance.SyncTime(restTime, juggernautBountyUp);
	}

	public void StartGame(DeathMatchInfoNoti noti)
	{
		// The whole roster, scores and juggernaut info are replaced by the notice's objects.
		_deathMatchInfo = noti;

		// end flag 초기화
		_isEnded = false;

		// Team membership is inferred from the red roster only: if the local object id is not
		// listed there, the local player counts as blue.
		if (GetPlayer(ObjectManager.Instance.GetLocalPCObjectId(), true) != null)
		{
			_isRedTeam = true;
		}
		else
		{
			_isRedTeam = false;
		}		

		if (JDConfig.Instance.IsPVP_JuggernautMode() == true)
		{
			// The juggernaut is looked up by the object id from the notice and is switched into
			// juggernaut state with the notice's hit points and speed factor.
			Transform juggernautPC = ObjectManager.Instance.FindObject(_deathMatchInfo.juggernautInfo.objectId);
			if (null != juggernautPC)
			{
				TorchPCLocalController tpclc = juggernautPC.GetComponent<TorchPCLocalController>();
				if (null != tpclc)
				{
					tpclc.ToggleJuggernautState(true, _deathMatchInfo.juggernautInfo.maxHp, _deathMatchInfo.juggernautInfo.curHp, _deathMatchInfo.juggernautInfo.speedFactor);
				}
			}	
		}
	}

	public void ResetJuggernautMode()
	{
		// Every room player's character is set to blue and the roster entry is moved to match, so
		// after this no one remains on the red side.
		foreach(Network.PlayerContext pc in Network.Instance._roomContext.players_)
		{
			//PC change
			Transform player = ObjectManager.Instance.FindObject(pc.player.instanceInfo.objectId);
			
			if (null == player) { continue; }
			
			TorchCharacterController tcc = player.GetComponent<TorchCharacterController>();
			
			if (null == tcc) { continue; }
			
			tcc.SetTeamID(TorchCharacterController.TeamID.e_BlueTeam);
			ChangeTeam(pc.player.instanceInfo.objectId, TorchCharacterController.TeamID.e_BlueTeam);
		}
		// 초기화
		_deathMatchInfo.juggernautInfo.maxHp = 0;
		_deathMatchInfo.juggernautInfo.curHp = 0;
		_deathMatchInfo.juggernautInfo.objectId = 0;
		_deathMatchInfo.juggernautInfo.attack = 0;
		_deathMatchInfo.juggernautInfo.changed = false;
		_deathMatchInfo.juggernautInfo.speedFactor = 0;
		_deathMatchInfo.juggernautInfo.state = 0;
	}
	public void ForceSetEndGame()
	{
		// Marks the match as ended without the banner or the result coroutine; later EndGame calls
		// then return at once.
		_isEnded = true;
	}
	// 데스매치 종료
	public void EndGame(DeathMatchEndNoti noti)
	{
		// A second end notice for the same match is ignored, so the banner and the lobby coroutine
		// run once.
		if (_isEnded)
		{
			return;
		}

		_isEnded = true;
		GameDeathResurrectDialogController.HideResurrect(true);

		// banner setting
		bool isConsensualEnd = (noti.endType == DeathMatchEndNoti.EndType.e_Consensus);
		switch (noti.winner)
		{
		case DeathMatchEndNoti.Winner.e_Draw:
			// Zero stands for a draw in the same signed result value that the win and loss cases
			// use.
			UIRootController.Instance.EnqueueDeathMatchEnd(0, isConsensualEnd);
			break;
		case DeathMatchEndNoti.Winner.e_Blue:
			// The value passed is +1 for a win and -1 for a loss from the local player's side.
			// Here blue wins, so a red local player gets -1, which is the opposite sign of the Red
			// case below.
			UIRootController.Instance.EnqueueDeathMatchEnd(_isRedTeam ? -1 : 1, isConsensualEnd);
			break;
		case DeathMatchEndNoti.Winner.e_Red:
			UIRootController.Instance.EnqueueDeathMatchEnd(_isRedTeam ? 1 : -1, isConsensualEnd);
			break;
		case DeathMatchEndNoti.Winner.e_NoGame:
			// A no-game end shows only a yellow text banner and gets no signed result.
			UIRootController.Instance.EnqueueDeathMatchBanner("banner_deathmatch_nogame", Color.yellow);
			break;
		}

		// Started by name, so StopCoroutine("Process_ReturnToLobby") could cancel it.
		StartCoroutine("Process_ReturnToLobby", noti);
	}

	public void EndGame(GuildTowerEndNoti noti)
	{
		if (_isEnded)
		{
			return;
		}

		_isEnded = true;
		GameDeathResurrectDialogController.HideResurrect(true);


		StartCoroutine("Process_ReturnToLobby", noti);
	}

	public bool IsGameEnded()
	{
		return _isEnded;
	}

	public Result GetResult()
	{
		// With red 10 and blue 7, a red local player gets e_Win and a blue one e_Lose; equal
		// points give e_Draw.
		if (_deathMatchInfo.redTeam.point > _deathMatchInfo.blueTeam.point)
		{
			return _isRedTeam ? Result.e_Win : Result.e_Lose;
		}

		if (_deathMatchInfo.redTeam.point < _deathMatchInfo.blueTeam.point)
		{
			return _isRedTeam ? Result.e_Lose : Result.e_Win;
		}

		return Result.e_Draw;
	}

	public void ChangeTeam(uint objectId, TorchCharacterController.TeamID teamId)
	{
		DeathMatchInfoNoti.PerUserInfo userInfo = null;

		// Moving to red searches only the blue roster and moving to blue searches only the red
		// roster. If the id is not found there, the rosters stay unchanged, but the HUD refresh
		// below still runs.
		if (teamId == TorchCharacterController.TeamID.e_RedTeam)
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.blueTeam.userInfos)
			{
				if (info.objectId == objectId)
				{
					userInfo = info;
					break;
				}
			}

			if (userInfo != null)
			{
				_deathMatchInfo.blueTeam.userInfos.Remove(userInfo);
				_deathMatchInfo.redTeam.userInfos.Add(userInfo);
			}
		}
		else if (teamId == TorchCharacterController.TeamID.e_BlueTeam)
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.redTeam.userInfos)
			{
				if (info.objectId == objectId)
				{
					userInfo = info;
					break;
				}
			}

			if (userInfo != null)
			{
				_deathMatchInfo.redTeam.userInfos.Remove(userInfo);
				_deathMatchInfo.blueTeam.userInfos.Add(userInfo);
			}
		}

		DeathMatchHUD.Instance.UpdatePartyPCNameColor();
	}

	public List<DeathMatchInfoNoti.PerUserInfo> GetAllPlayers()
	{
		// Red entries come first, then blue. Callers get the shared list, which is refilled on the
		// next call.
		players.Clear();

		foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.redTeam.userInfos)
		{
			players.Add(info);
		}

		foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.blueTeam.userInfos)
		{
			players.Add(info);
		}

		return players;
	}

	public DeathMatchInfoNoti.PerUserInfo GetPlayer(uint objectId, bool isRedTeam)
	{
		if (isRedTeam)
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.redTeam.userInfos)
			{
				if (info.objectId == objectId)
				{
					return info;
				}
			}
		}
		else
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.blueTeam.userInfos)
			{
				if (info.objectId == objectId)
				{
					return info;
				}
			}
		}

		return null;
	}

	public void SetPlayer(DeathMatchInfoNoti.PerUserInfo player, bool isRedTeam)
	{
		if (isRedTeam)
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.redTeam.userInfos)
			{
				// The entry with the same id is replaced, and the new one goes to the end of the
				// list. The return right after Remove stops the foreach before it steps an
				// iterator whose list has just changed.
				if (info.objectId == player.objectId)
				{
					_deathMatchInfo.redTeam.userInfos.Remove(info);
					_deathMatchInfo.redTeam.userInfos.Add(player);
					return;
				}
			}

			// 여기까지 오면 팀 이동중 큰 문제가 발생
			_deathMatchInfo.redTeam.userInfos.Add(player);
		}
		else
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.blueTeam.userInfos)
			{
				if (info.objectId == player.objectId)
				{
					_deathMatchInfo.blueTeam.userInfos.Remove(info);
					_deathMatchInfo.blueTeam.userInfos.Add(player);
					return;
				}
			}

			// 여기까지 오면 팀 이동중 큰 문제가 발생
			_deathMatchInfo.blueTeam.userInfos.Add(player);
		}
	}

	public bool RemovePlayer(uint objectId, bool isRedTeam)
	{
		if (isRedTeam)
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.redTeam.userInfos)
			{
				if (info.objectId == objectId)
				{
					// Returning right after Remove ends the loop while its enumerator is still
					// valid; only the first entry with the id is removed.
					_deathMatchInfo.redTeam.userInfos.Remove(info);
					return true;
				}
			}
		}
		else
		{
			foreach (DeathMatchInfoNoti.PerUserInfo info in _deathMatchInfo.blueTeam.userInfos)
			{
				if (info.objectId == objectId)
				{
					_deathMatchInfo.blueTeam.userInfos.Remove(info);
					return true;
				}
			}
		}

		return false;
	}

	private void refreshPlayerListUI()
	{
		foreach (GameObject obj in _uiObjects)
		{
			if (null == obj)
			{
				continue;
			}
			obj.BroadcastMessage("RefreshPlayerList", SendMessageOptions.DontRequireReceiver);
		}
	}

	private bool isWating()
	{
        // The player list UI is refreshed on joins and leaves only while the room is in its
        // waiting state.
        return Network.Instance._roomContext.state_ == RoomState.Wait ? true : false;
	}

	private void ReplayMatching()
	{
		foreach (GameObject obj in _uiObjects)
		{
			if (obj == null)
			{
				continue;
			}

			obj.BroadcastMessage("OnReplayMatching", SendMessageOptions.DontRequireReceiver);
		}
	}

	#region Network Hendler
	public void handleEnterRoomNoti(obritia.Game.EnterRoomNoti noti)
	{
        // Like most handlers here, this does nothing unless the config reports a PVP match or the
        // PVP menu.
        if (!JDConfig.Instance.IsPVP() &&  !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

		// request replay matching
		ReplayMatching();

		// The waiting UI is told to replay matching before the new player is added to the room and
		// the roster.
		AddPlayer(noti.player.instanceInfo.objectId, noti.teamId, noti.deathMatchRec);
    }

	public void AddPlayers(EnterRoomAns ans)
	{
		int index = 0;

		// teamId and deathMatchRecs are indexed in step with players, so both must have at least
		// as many entries as players.
		foreach (CharacterTotalInfo player in ans.players)
		{
			Instance.AddPlayer(player.instanceInfo.objectId, ans.teamId[index], ans.deathMatchRecs[index]);

			++index;
		}
	}

    public void AddPlayer(uint objectId, uint teamId, DeathMatchRecord rec)
    {
        Network ni = Network.Instance;

        // processing deathMatch record
        ni._roomContext.deathMatchRecs_.Add(rec);

        Network.PlayerContext playerContext = ni._roomContext.GetPlayer(objectId);

        // Only remote players get a simulated character; the local player's object already exists.
        if (objectId != ObjectManager.Instance.GetLocalPCObjectId())
        {
            ni.SpawnSimulatedPC(playerContext, false);
        }

        // Any team id other than the red value is treated as blue.
        bool isRedTeam = ((teamId == (uint)TorchCharacterController.TeamID.e_RedTeam) ? true : false);

        // processing scoreboard player, team
        DeathMatchInfoNoti.PerUserInfo perUserInfo = GetPlayer(objectId, isRedTeam);
        // A bare entry with only the object id is added when the player is not yet on that team's
        // roster, so an entry already there keeps its stats.
        if (null == perUserInfo)
        {
            perUserInfo = new DeathMatchInfoNoti.PerUserInfo();
            perUserInfo.objectId = objectId;

            SetPlayer(perUserInfo, isRedTeam);
        }


        if (isWating())
		{
			refreshPlayerListUI();
		}
	}

	public void handleLeaveRoomNoti(Network.PlayerContext pc, bool isHost)
    {
        if (!JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

        // processing deathMatch record
        foreach (DeathMatchRecord record in Network.Instance._roomContext.deathMatchRecs_)
        {
            if (record.objectId == pc.player.instanceInfo.objectId)
            {
                Network.Instance._roomContext.deathMatchRecs_.Remove(record);
                break;
            }
        }
        
        if (isWating())
		{
			refreshPlayerListUI();
		}
        else
        {
            // During a match a leave notice is shown in the HUD; if the leaver has no object in
            // the scene, the method returns here and skips the roster removal and destroy below.
            Transform playerTransform = ObjectManager.Instance.FindObject(pc.player.instanceInfo.objectId);
            if (null == playerTransform)
            {
                return;
            }

			TorchPCSimulatedController tpsc = playerTransform.GetComponent<TorchPCSimulatedController>();
			if (null != tpsc && null != DeathMatchHUD.Instance)
			{
				DeathMatchHUD.Instance.AddPlayerNotice(tpsc, false);
			}
        }

		// remove scoreboard player
		bool isRedTeam = ((pc.teamId == (uint)TorchCharacterController.TeamID.e_RedTeam) ? true : false);
        // The roster side comes from the team id in the player context, and any value other than
        // red means blue.
        RemovePlayer(pc.player.instanceInfo.objectId, isRedTeam);

		ObjectManager.Instance.DestroyObject(pc.player.instanceInfo.objectId);
    }

	public void handleReadyGameNoti(ReadyGameNoti noti)
	{
        if (!JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

		// Over a copy: a one-on-one room's handler opens the versus dialog, which adds itself as a view.
		foreach (GameObject obj in _uiObjects.ToArray())
		{
			if (null == obj)
			{
				continue;
			}
			// RequireReceiver makes Unity log an error for any listed object where no component
			// handles the message.
			obj.BroadcastMessage("onMessageReadyGameNoti", noti, SendMessageOptions.RequireReceiver);
		}
	}

	public void handleStartGameNoti(StartGameNoti noti)
	{
        if (!JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

		// Over a copy: a one-on-one room's handler opens the versus dialog, which adds itself as a view.
		foreach (GameObject obj in _uiObjects.ToArray())
		{
			if (null == obj)
			{
				continue;
			}
			obj.BroadcastMessage("onMessageStartGameNoti", noti, SendMessageOptions.RequireReceiver);
		}
	}

	public void handleEndGameNoti(EndGameNoti noti)
	{
        if (!JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

		foreach (GameObject obj in _uiObjects)
		{
			if (null == obj)
			{
				continue;
			}
			obj.BroadcastMessage("onMessageEndGameNoti", noti, SendMessageOptions.RequireReceiver);
		}
	}

	/// <summary>
	/// No PVP config check here: for each item in use, a remote player's character gets off-screen
	/// rendering turned on and the item effect applied.
	/// </summary>
	public void handleLoadSceneCompleteAns(LoadSceneCompleteAns ans)
	{
		foreach (LoadSceneCompleteAns.UsingItemInfo info in ans.usingItemInfos)
		{
			Transform playerTransform = ObjectManager.Instance.FindObject(info.objectId);
			if (null == playerTransform)
			{
				continue;
			}

			TorchPCSimulatedController tpsc = playerTransform.GetComponent<TorchPCSimulatedController>();
			if (null == tpsc)
			{
				continue;
			}

			tpsc.SetActiveOffScreenRender(true);

			TorchItemDef.ItemData itemData = TorchItemManager.Instance.GetItemData(info.itemType);
			if (null == itemData)
			{
				continue;
			}

			// With an item duration of 30 and a restTime of 12, UseItem gets 18.
			float duration = itemData.duration - info.restTime;
			tpsc.UseItem(itemData, duration);
		}
	}

	public void handleLoadSceneCompleteNoti(LoadSceneCompleteNoti noti)
	{
		Transform playerTransform = ObjectManager.Instance.FindObject(noti.objectId);
		if (null == playerTransform)
		{
			return;
		}

		TorchPCSimulatedController tpsc = playerTransform.GetComponent<TorchPCSimulatedController>();
		if (null == tpsc)
		{
			return;
		}
		
		// Off-screen rendering is turned on before the HUD entry notice for the loaded player.
		tpsc.SetActiveOffScreenRender(true);
        
		// 입장 알림
		if (null != DeathMatchHUD.Instance)
		{
			DeathMatchHUD.Instance.AddPlayerNotice(tpsc, true);
		}
	}

	/// <summary>
	/// Players with no object in the scene are skipped; each other player's round-trip time is
	/// shown over its character.
	/// </summary>
	public void handlePingNoti(PingNoti noti)
	{
		foreach (PingNoti.PingInfo info in noti.pingInfos)
		{
			Transform playerTransform = ObjectManager.Instance.FindObject(info.objectId);
			if (null == playerTransform)
			{
				continue;
			}
			
			UIRootController.Instance.ShowNetStat(playerTransform, info.curRtt);
		}
	}

	public void handleSoloMatchNoti(SoloMatchNoti noti)
	{
        if (!JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

		foreach (GameObject obj in _uiObjects)
		{
			if (null == obj)
			{
				continue;
			}
			obj.BroadcastMessage("onMessageSoloMatchNoti", noti, SendMessageOptions.RequireReceiver);
		}
	}

	public void handleGuildMatchNoti(GuildMatchNoti noti)
	{
        if (!JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

		foreach (GameObject obj in _uiObjects)
		{
			if (null == obj)
			{
				continue;
			}
			obj.BroadcastMessage("onMessageGuildMatchNoti", noti, SendMessageOptions.RequireReceiver);
		}
	}

    public void handleCountDownNoti(CountDownNoti noti)
    {
        if (!JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVPMenu())
        {
            return;
        }

        // Only a count of zero sets LoadingEnd; Clear sets it back to false at the next Init.
        if (noti.count == 0)
        {
            Instance.LoadingEnd = true;
        }
    }
	#endregion dispatch

	IEnumerator Process_ReturnToLobby(DeathMatchEndNoti endNoti)
	{
		// The local player's resurrect UI is stopped and the HUD result view is called before the
		// five-second wait.
		TorchPCLocalController tpclc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		tpclc.StopResurrectUI();

		DeathMatchHUD.Instance.ShowResult(false);

		yield return new WaitForSeconds(5);

        // If the config no longer reports PVP after the wait, the coroutine ends without resetting
        // the juggernaut state or showing a result dialog.
        if (!JDConfig.Instance.IsPVP())
        {
            yield break;
        }

		// 주르나트 모드 리셋
		if(JDConfig.Instance.IsPVP_JuggernautMode() == true)
		{
			ResetJuggernautMode();
		}

		// show result UI
		if (JDConfig.Instance.IsPVP_Solo())
		{
			GameOneOnOneResultDialogController.ShowResultAsync(endNoti);
		}
		else
		{
			GameDeathResultDialogController.ShowResultAsync(endNoti);
		}
	}

	public void StartPingCheck()
	{
		// Any running check is stopped first, so only one sampling loop runs at a time.
		StopCoroutine("processCalcAvgRtt");
		StartCoroutine("processCalcAvgRtt");
	}

	public void StopPingCheck()
	{
		StopCoroutine("processCalcAvgRtt");
	}

    #region Internals
    IEnumerator processCalcAvgRtt()
	{
		Network ni = Network.Instance;

		// Old samples are cleared and the room time sync flag is reset before new requests go out.
		ni.ClearRTTCheckSamples();

		ni._syncRoomTime = false;

		float duration = 10;
		float accumTime = 0;

		// Sends at 0, 0.5, … 9.5 seconds: 20 requests over about ten seconds, then the coroutine
		// ends.
		while (accumTime < duration)
		{
			ni.SendRttCheckReq();

			yield return new WaitForSeconds(0.5f);

			accumTime += 0.5f;
		}
	}
    #endregion Internals
}
