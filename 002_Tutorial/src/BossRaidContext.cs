/*
 * Holds the client-side state of a boss raid: which boss is selected, each player's points, game
 * options and the play timer, and it reacts to room notifications from Network. Init stores the
 * raid info and registers the component with Network. The selected boss is kept as an index into
 * the info's boss list, and setting that index also caches the boss entry that the name, level, HP
 * and time helpers read. Room notifications add or remove player records, spawn or destroy their
 * world objects, and forward ready, start and end messages to UI objects registered through
 * AddView. End either plays the boss flee on timeout or runs a result cinematic that grants local
 * rewards, cycles the camera over the players, stages the win pose and opens the result dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using obritia.Game;
using obritia.Common;
using PridaRix;

public class BossRaidContext : MonoBehaviour, Network.IRoomHandler
{
    /// <summary>
    /// Set only by a countdown notification reaching zero and cleared by Clear; LoadingEnd combines
    /// it with the boss state.
    /// </summary>
    private bool _loadingEnd = false;
    private Transform _bossObject;
    private BossRaidInfo _info;
    private BossRaidBossInfo _bossInfo;
    private RankReward _userRankReward;
    private RankReward _guildRankReward;
    private int _curBossIndex;
    private float _playTime;
    /// <summary>
    /// UI roots that receive broadcast room messages; entries may become null when their objects
    /// are destroyed, so every broadcast skips nulls.
    /// </summary>
    private List<GameObject> _uiObjects = new List<GameObject>();
    /// <summary>
    /// One record per player object id, holding that player's raid points; AddPlayer creates or
    /// resets an entry and RemovePlayer drops it.
    /// </summary>
    private Dictionary<uint, BossRaidRecord> _records = new Dictionary<uint, BossRaidRecord>();
    /// <summary>
    /// Named game options as sent by the server in the start notification; a value above zero
    /// counts as enabled.
    /// </summary>
    private Dictionary<string, uint> _options = new Dictionary<string, uint>();

    /// <summary>
    /// Camera setup for the kill cinematic; its _endCamContexts list is read in order, entry 0 for
    /// the local player and one further entry for each other player shown.
    /// </summary>
    public TorchGameResult.StageEndCinematicContext 	_bossKillCinematic;
    public TorchMobSpawner.SpawnCinematicContext		_winPoseCinematic;
    
    /// <summary>
    /// Real seconds that each camera shot in the result cinematic lasts, for the local player and
    /// for each other player respectively.
    /// </summary>
    public float _localPCShowTime = 3f; 
    public float _otherPCShowTime = 1.5f;
	
	public bool LoadingEnd
	{
		get 
		{ 
			// An awakened boss never reports loading as finished; the double dragon raid needs
			// only the countdown flag, and every other raid also needs the boss object to be
			// assigned.
			if( true == IsAwaken() )
				return false;
			
			if(	true == IsDoubleDragonRaid() )
			{
				return _loadingEnd;
			}
			
			return _loadingEnd && (null != BossObject); 
		}
		
		set { _loadingEnd = value; }
	}
	
	public Transform BossObject
	{
		get { return _bossObject; }
		set { _bossObject= value; }
	}
	
    private static BossRaidContext _instance = null;
    /// <summary>
    /// Lazily resolves the single instance, first by searching the scene and then by instantiating
    /// the prefab from Resources; Awake of the new object also assigns _instance, so the second
    /// search just finds it again.
    /// </summary>
    public static BossRaidContext Instance
    {
        get
        {
            if (_instance == null)
            {
            	_instance = FindObjectOfType(typeof(BossRaidContext)) as BossRaidContext;
            	
            	if (_instance == null)
            	{
	            	GameObject prefeb = Resources.Load("BossRaidContext", typeof(GameObject)) as GameObject;
		            GameObject g = Instantiate(prefeb) as GameObject;
            		_instance = FindObjectOfType(typeof(BossRaidContext)) as BossRaidContext;
            		prefeb = null;
            	}
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// Destroys the persistent object and clears the cached reference so the next Instance access
    /// creates a fresh one.
    /// </summary>
    public static void DestroyInstance()
    {
		if ( null != _instance )
		{
			Destroy( _instance.gameObject );
			_instance = null;
		}
    }
    
    /// <summary>
    /// Adds a UI root only once, then removes every null entry, repeating Remove until none is
    /// left, so the list does not grow with dead references.
    /// </summary>
    public void AddView(GameObject obj)
    {
        if (_uiObjects.Contains(obj))
        {
            return;
        }

        _uiObjects.Add(obj);

        while (_uiObjects.Remove(null)) ;
    }

    public void RemoveView(GameObject obj)
    {
        if (_uiObjects.Contains(obj))
        {
            _uiObjects.Remove(obj);
        }
    }

    /// <summary>
    /// Both flags read the shared room state from Network, so they require Network.Instance and its
    /// room context to exist.
    /// </summary>
    public bool IsPlaying
    {
        get { return Network.Instance._roomContext.state_ == RoomState.PLAYING ? true : false; }
    }

    public bool IsEndGame
    {
        get { return Network.Instance._roomContext.state_ == RoomState.ENDED ? true : false; }
    }

    public float PlayTime
    {
        get { return _playTime; }
    }

    public RankReward UserRankReward
    {
        get { return _userRankReward; }
        set { _userRankReward = value; }
    }

    public RankReward GuildRankReward
    {
        get { return _guildRankReward; }
        set { _guildRankReward = value; }
    }

    private int BossIndex
    {
        get { return _curBossIndex; }
        // Setting the index also caches the matching boss entry, so _info must be set and the
        // index must be in range or the list lookup throws.
        set { _curBossIndex = value; _bossInfo = _info.bossInfos[value]; }
    }

    
    public bool SkipIntro
    {
        get
        {
            // Reading the option inserts it with 0 when it is missing, so the first read reports
            // false and leaves the key in the dictionary.
            if (!_options.ContainsKey("skip_intro"))
            {
                _options.Add("skip_intro", 0);
            }

            return _options["skip_intro"] > 0 ? true : false;
        }

        set
        {
            _options["skip_intro"] = (uint)(value ? 1 : 0);
        }
    }

    InGameLeaderBoard _leaderBoard;
    /// <summary>
    /// Fetched from the UI root on first use and switched on if it is inactive; while the UI root
    /// has none, the lookup is retried on every access.
    /// </summary>
    private InGameLeaderBoard LeaderBoard
    {
        get
        {
            if (null == _leaderBoard)
            {
                _leaderBoard = UIRootController.Instance._leaderBoard;

                if (null != _leaderBoard)
                {
                    if (!_leaderBoard.gameObject.activeSelf)
                        _leaderBoard.gameObject.SetActive(true);
                }
            }

            return _leaderBoard;
        }
    }
    

    /// <summary>
    /// Claims the static reference and keeps both the object and the component alive across scene
    /// loads.
    /// </summary>
    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);
    }
    
    void Start()
    {
    }
    
    /// <summary>
    /// Removes this handler from Network so no room notifications arrive after destruction.
    /// </summary>
    void OnDestroy()
    {
        unregisterHandlers();
    }

    /// <summary>
    /// Picks the highest-level boss of the given mob type that the player's level allows and
    /// selects it by its index in the unsorted list.
    /// </summary>
    public void findMyBoss(uint type)
    {
        if (null == _info)
            return;


        List<BossRaidBossInfo> infos = new List<BossRaidBossInfo>(_info.bossInfos);
        // Sorts a copy by bossLevel and then mobType, both descending; the uint difference cast to
        // int gives the sign, so levels 5 and 3 yield 3 minus 5, which wraps and casts back to -2,
        // putting level 5 first.
        infos.Sort((BossRaidBossInfo lhs, BossRaidBossInfo rhs) =>  { if(lhs.bossLevel == rhs.bossLevel) return (int)(rhs.mobType - lhs.mobType); else return (int)(rhs.bossLevel - lhs.bossLevel); });

        // Selects index 0 first, so if nothing qualifies the selection stays on the first boss,
        // which also requires the list to be non-empty.
        BossIndex = 0;
        BossRaidBossInfo my_boss = null;

        // Because the copy is sorted by descending level, the first boss whose required level is
        // met is the strongest one the player can enter.
        foreach (BossRaidBossInfo info in infos)
        {
            if (info.reqLevel <= JDGameData.Level && info.mobType == type)
            {
                my_boss = info;
                break;
            }
        }

        
        // Maps the chosen entry back to its position in the original list by reference, since
        // BossIndex indexes that list and not the sorted copy.
        for(int i=0; i< _info.bossInfos.Count;i++)
        {
            if(my_boss == _info.bossInfos[i])
            {
                BossIndex = i;
                break;
            }
        }

    }

    
    /// <summary>
    /// Same selection as the overload above but without the mob type filter, used when BossInfo
    /// finds no cached boss entry.
    /// </summary>
    private void findMyBoss()
    {
        if (null == _info)
            return;


        List<BossRaidBossInfo> infos = new List<BossRaidBossInfo>(_info.bossInfos);
        infos.Sort((BossRaidBossInfo lhs, BossRaidBossInfo rhs) => { if (lhs.bossLevel == rhs.bossLevel) return (int)(rhs.mobType - lhs.mobType); else return (int)(rhs.bossLevel - lhs.bossLevel); });

        BossIndex = 0;
        BossRaidBossInfo my_boss = null;

        foreach (BossRaidBossInfo info in infos)
        {
            if (info.reqLevel <= JDGameData.Level )
            {
                my_boss = info;
                break;
            }
        }


        for (int i = 0; i < _info.bossInfos.Count; i++)
        {
            if (my_boss == _info.bossInfos[i])
            {
                BossIndex = i;
                break;
            }
        }

    }

    /// <summary>
    /// Clear runs first and resets _info, which is then replaced; options and the boss object reset
    /// here, and the component registers with Network for room notifications.
    /// </summary>
    public void Init(BossRaidInfo info, RankReward userRankReward, RankReward guildRankReward)
    {
        Clear();
        _info = info;
        _userRankReward = userRankReward;
        _guildRankReward = guildRankReward;
        _options.Clear();
        _bossObject = null;
        registerHandlers();
    }

    public bool IsInited()
    {
        if (null == _info)
            return false;

        return true;
    }

    public void Clear()
    {
        _info = null;
        _playTime = 0;
        _records.Clear();
        _loadingEnd = false;
    }

    public BossRaidInfo GetBossRaidInfo()
    {
        return _info;
    }

    public BossRaidBossInfo BossInfo
    {
        get 
		{
			if(	null == _bossInfo )
			{
				// Falls back to the entry at the current index, and if that is out of range,
				// findMyBoss picks a boss and sets the cache through BossIndex.
				_bossInfo = GetBossInfo(BossIndex);
				
				if( null == _bossInfo )
            {
                findMyBoss();
                
				}
			}
			
			return _bossInfo; 
		}
        set 
		{ 
			_bossInfo = value;
		}
    }

    public int GetCurBossIndex()
    {
        return BossIndex;
    }

    /// <summary>
    /// Walks down from the current index and stops at the first exposed boss; from index 3 with
    /// boss 2 hidden and boss 1 exposed it selects 1 and returns true, and from index 0 it returns
    /// false.
    /// </summary>
    public bool SelectPrevBoss()
    {
        for (int i = BossIndex; i > 0; )
        {
            --i;

            BossRaidBossInfo info = GetBossInfo(i);
            if (null == info)
            {
                return false;
            }

            if (info.isExposed)
            {
                BossIndex = i;
                return true;
            }
        }
        return false;
    }

    public bool SelectNextBoss()
    {
        // Walks up to the last index, skipping unexposed bosses; GetBossCount reads _info
        // directly, so this requires Init to have run.
        for (int i = BossIndex; i < GetBossCount() - 1; )
        {
            ++i;

            BossRaidBossInfo info = GetBossInfo(i);

            if (null == info)
            {
                return false;
            }

            if (info.isExposed)
            {
                BossIndex = i;

                return true;
            }
        }
        return false;
    }
	
	/// <summary>
	/// Same search as SelectPrevBoss but only reports the index, returning the current one when no
	/// exposed boss lies below.
	/// </summary>
	public int PrevBossIndex()
	{
        for (int i = BossIndex; i > 0; )
        {
            --i;

            BossRaidBossInfo info = GetBossInfo(i);
            if (null == info)
            {
                return BossIndex;
            }

            if (info.isExposed)
            {
                return i;
            }
        }
		
		return BossIndex;		
	}
	
	/// <summary>
	/// Same search as SelectNextBoss without changing the selection; the current index is returned
	/// when nothing exposed lies above.
	/// </summary>
	public int NextBossIndex()
	{
        for (int i = BossIndex; i < GetBossCount() - 1; )
        {
            ++i;

            BossRaidBossInfo info = GetBossInfo(i);
            if (null == info)
            {
                return BossIndex;
            }

            if (info.isExposed)
            {
                return i;
            }
        }
		
		return BossIndex;		
	}

    public int GetBossCount()
    {
        return _info.bossInfos.Count;
    }

    /// <summary>
    /// Returns null instead of throwing when no raid info is loaded or the index is out of range,
    /// which is what the prev and next searches rely on.
    /// </summary>
    public BossRaidBossInfo GetBossInfo(int index)
    {
        if ( null == _info )
        {
            return null;
        }

        if (index < 0 || index >= _info.bossInfos.Count)
        {
            return null;
        }
        return _info.bossInfos[index];
    }

    /// <summary>
    /// Selects the first boss whose stage index matches and returns false, leaving the selection
    /// unchanged, when none matches.
    /// </summary>
    public bool SetCurBossByStageIndex(uint stageIndex)
    {
        int count = _info.bossInfos.Count;
        for (int i = 0; i < count; ++i)
        {
            BossRaidBossInfo bossInfo = _info.bossInfos[i];
            if (stageIndex == bossInfo.stageIndex)
            {
                BossIndex = i;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Awakened bosses get the localized "awaken" label in brackets before the name.
    /// </summary>
    public string GetCurBossName()
    {
		if ( BossInfo.bossType == BossRaidBossInfo.BossType.AWAKEN )
			return string.Format("[{0}]{1}", TorchStringTable.Instance.GetString("awaken"), TorchRaceContext.GetBossName(BossInfo.mobType));
		
        return TorchRaceContext.GetBossName(BossInfo.mobType);
    }

    public uint GetCurBossLevel()
    {
        return BossInfo.bossLevel;
    }
    
    public uint GetCurBossStageIndex()
    {
        return BossInfo.stageIndex;
    }
    
    public bool IsAwaken()
    {
		if ( null == BossInfo )
		{
			return false;
		}
		
		
		return (BossInfo.bossType == BossRaidBossInfo.BossType.AWAKEN);
    }

    /// <summary>
    /// A kill time of 0 shows the "not_exist" string instead of a time.
    /// </summary>
    public string GetCurBossLimitTimeString()
    {
		if ( 0 == BossInfo.killTimeInSec )
            return TorchStringTable.Instance.GetString("not_exist");
		
        // Splits seconds into minutes and remainder for the localized format, so 125 seconds
        // passes 2 and 5.
        int seconds = (int)BossInfo.killTimeInSec;
        return string.Format(TorchStringTable.Instance.GetString("min_sec"), seconds / 60, seconds % 60);
    }
	
	public string GetCurBossHPString()
	{
		// English shows whole millions when there is at least one, otherwise whole thousands, so
		// 2,500,000 gives "2 million(s)" and 750,000 gives "750 thousand(s)".
		if ( TorchStringTable.Instance.GetLangId() == Lang.ENGLISH )
		{
			uint thousand = (uint)(BossInfo.bossHp / 1000);
			uint million = (uint)(BossInfo.bossHp / 1000000);

			if ( million > 0 )
				return string.Format("{0} million(s)", million);
			
			return string.Format("{0} thousand(s)", thousand);
		}
		
		// Other languages count in units of ten thousand with a localized suffix, so 2,500,000
		// shows 250.
		return ((uint)(BossInfo.bossHp/10000)).ToString() + TorchStringTable.Instance.GetString("ten_thousand");
	}

    /// <summary>
    /// The boss entry stores a comma-separated list of string table keys; each key is localized and
    /// the results are joined with ", ".
    /// </summary>
    public string GetCurBossAttackAttrString()
    {
        string[] descStrs = BossInfo.attackAttrDesc.Split(',');
        string ret = string.Empty;
        for (int i = 0; i < descStrs.Length; i++)
        {
            ret += TorchStringTable.Instance.GetString(descStrs[i]);
            if (i < descStrs.Length - 1)
                ret += ", ";
        }
		
        return ret;
    }

    public int GetCurBossEnergyCost()
    {
        return (int)BossInfo.energyCost;
    }
    
    public bool IsClosed()
    {
        return _info.closed;
    }

    public float GetRestTime()
    {
        return _info.restTime;
    }
    
    public uint GetSeasonNo()
    {
		return _info.seasonNo;
	}

    private void refreshPlayerListUI()
    {
        foreach (GameObject go in _uiObjects)
        {
            if (null == go)
            {
                continue;
            }

            go.BroadcastMessage("RefreshPlayerList");
        }
    }

    public void AddPlayer(uint objectId)
    {
        BossRaidRecord record = new BossRaidRecord();
        record.objectId = objectId;
        record.point = 0;
        // A player who is already recorded gets a new record with 0 points, so re-entry resets the
        // score.
        if (!_records.ContainsKey(objectId))
        {
            _records.Add(objectId, record);
        }
        else
        {
            _records[objectId] = record;
        }

        // Only other players are spawned as simulated characters from their room context; the
        // local character is left as it is.
        if (objectId != ObjectManager.Instance.GetLocalPCObjectId())
        {
            Network.PlayerContext ctx = Network.Instance._roomContext.GetPlayer(objectId);
            Network.Instance.SpawnSimulatedPC(ctx, false);
        }

        refreshPlayerListUI();
    }

    /// <summary>
    /// Drops the record and destroys the player's world object before the player list UI is
    /// refreshed.
    /// </summary>
    public void RemovePlayer(uint objectId)
    {
        _records.Remove(objectId);
        
        ObjectManager.Instance.DestroyObject(objectId);

        refreshPlayerListUI();
    }

    public BossRaidRecord GetPlayer(uint objectId)
    {
        if (_records.ContainsKey(objectId))
        {
            return _records[objectId];
        }
        return null;
    }

    public uint GetPoint(uint objectId)
    {
        if (_records.ContainsKey(objectId))
        {
            return _records[objectId].point;
        }
        return 0;
    }

    /// <summary>
    /// Unknown ids are ignored, and each accepted change refreshes the leaderboard at once.
    /// </summary>
    public void SetPoint(uint objectId, uint point)
    {
        if (_records.ContainsKey(objectId))
        {
            _records[objectId].point = point;
            UpdateLeaderBoard();
        }
    }

    public void UpdateLeaderBoard()
    {
        if (null != LeaderBoard)
        {
            LeaderBoard.UpdateLeaderBoard();
        }
    }

    public void ShowLeaderBoard(bool isShow)
    {
        LeaderBoard.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// The timer stop is guarded by a null check, since the time attack context may not exist in
    /// this mode.
    /// </summary>
    public void End(BossRaidEndNoti noti)
    {
		if(
                null != TimeAttackContext.Instance &&
			TimeAttackContext.Instance.IsStarted() )
		{
			TimeAttackContext.Instance.StopTimer(true);
		}
			
        // Coroutines are started by method name, so renaming either coroutine breaks these calls.
        if (noti.timeout)
        {
			StartCoroutine("Process_BossRaidTimeout");
        }
        else
        {
			StartCoroutine("Process_ShowBossRaidResult", noti);

            // Saves how many players were in the room when the raid finished normally; a timeout
            // leaves the previous value.
            _prevRaidPlayerCount = Network.Instance._roomContext.players_.Count;
        }
    }

    /// <summary>
    /// Requires BossObject to carry the boss raid AI strategy and waits for its flee routine to
    /// finish.
    /// </summary>
    IEnumerator Process_BossRaidTimeout()
    {
		TorchAIStrategy_Bossraid bossStrategy = BossObject.GetComponent<TorchAIStrategy_Bossraid>();
		yield return StartCoroutine( bossStrategy.Process_Flee());
    }

    /// <summary>
    /// Orders records by descending points using the same uint difference cast to int as the boss
    /// sort.
    /// </summary>
    static int sortByRecord(BossRaidRecord lhs, BossRaidRecord rhs)
    {
        return (int)(rhs.point - lhs.point);
    }

    IEnumerator Process_ShowBossRaidResult(BossRaidEndNoti noti)
    {
        int index = 0;
        // Rewards and records are matched by position, so reward i belongs to noti.records[i];
        // only the local player's items are added, and the loop stops once that player is reached.
        foreach (BossRaidEndNoti.RewardInfo reward in noti.rewards)
        {
            uint objectId = noti.records[index].objectId;
            ++index;
			
			Transform worldObj = ObjectManager.Instance.FindObject( objectId );

            if (objectId == ObjectManager.Instance.GetLocalPCObjectId())
            {
                foreach (ItemInfo item in reward.baseRewardItems)
                {
                    JDGameData.AddSelCharItem(item, true);
                }
                if (null != reward.bestRewardItem)
                {
                    JDGameData.AddSelCharItem(reward.bestRewardItem, true);
                }
                
                TopMenuController.UpdateStat();

                //local pc wins
                break;
            }
        }
        AudioManager.Instance.StopBackGroundMusic(0.8f);


        UIRootController.Instance.ShowGameInfoText(false); 
		TorchPCLocalController localPcController = ObjectManager.Instance.GetLocalPCController();	

		localPcController.ResetSkillBtnState();
        localPcController.ResetJoystickState();

		// VictoryPose 캠연출 진입
        if (localPcController.IsDeadReserved())
        {
            // A local player who is about to die is revived at full HP and mana so the victory
            // shots show a living character.
            localPcController.Resurrect((int)localPcController._MaxHP, (int)localPcController._MaxMana, true);

            GameBossResurrectDialogController.HideResurrect(false);
        }
        IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();

		if ( null != camController )
		{
			// Slows the game to 5 percent for the kill shots; the cinematic fields are mutated in
			// place on the shared context objects.
			Time.timeScale = 0.05f;			
            _bossKillCinematic._cinematicContext._camMode = IsometricCameraController.CameraMode.CamMode_Follow_MaxCam;
            IsometricCameraController.CameraData_FollowMaxCam MaxCamContext = _bossKillCinematic._cinematicContext._context_FollowMaxCam;
            int priority = 10;
            MaxCamContext._baseObj = localPcController.transform;
            MaxCamContext._overridePCPos = false;
            MaxCamContext._camAnimPlaySpeed = 1;
            MaxCamContext._blendMode = ScreenOverlay.OverlayBlendMode.AddSub;
            MaxCamContext._isUsingOverlayBlend = true;
            MaxCamContext._camAnim = _bossKillCinematic._endCamContexts[0]._endCamAnim;
            MaxCamContext._cameraFOV =  _bossKillCinematic._endCamContexts[0]._endCamFov ;

            // Anim Speed Setting
            MaxCamContext._camAnimPlaySpeed = MaxCamContext._camAnim.length / Time.timeScale / _localPCShowTime;

            // The speed set above makes each shot last _localPCShowTime real seconds: a 2 second
            // clip at time scale 0.05 with a 3 second show time plays at about 13.3, and the 0.15
            // second wait on scaled time takes 3 real seconds.
            camController.ChangeCamMode_FollowMaxCam(MaxCamContext, priority);
            yield return new WaitForSeconds( MaxCamContext._camAnim.length / MaxCamContext._camAnimPlaySpeed );

            // Other players use end camera entries from 1 upward, and each shot gets a higher
            // priority than the one before so it takes over the camera.
            int iEndCamIdx = 1;

            foreach (BossRaidRecord record in noti.records)
            {
                uint objectId = record.objectId;
                Transform worldObj = ObjectManager.Instance.FindObject(objectId);

                if (objectId != ObjectManager.Instance.GetLocalPCObjectId()
                    && null != worldObj)
                {
                    MaxCamContext._baseObj = worldObj;
                    MaxCamContext._camAnim = _bossKillCinematic._endCamContexts[iEndCamIdx]._endCamAnim;
                    MaxCamContext._cameraFOV = _bossKillCinematic._endCamContexts[iEndCamIdx]._endCamFov;
                    MaxCamContext._camAnimPlaySpeed = MaxCamContext._camAnim.length / Time.timeScale / _otherPCShowTime;  
                    camController.ChangeCamMode_FollowMaxCam(MaxCamContext, priority + iEndCamIdx);
                    
                    yield return new WaitForSeconds( MaxCamContext._camAnim.length /MaxCamContext._camAnimPlaySpeed);
                    iEndCamIdx++;
                }
            }

			// Normal speed is restored before staging the win pose.
			Time.timeScale = 1.0f;

			// WinPose 캠 연출 진입
			// Boss 관련 정보 얻기
			foreach ( DictionaryEntry entry in ObjectManager.Instance.GetObjectTable() )
			{
				Transform mob = entry.Value as Transform;
				if ( null == mob )
					continue;

				// The first object in the table with a mob AI controller is treated as the boss;
				// the loop breaks after staging it once.
				TorchMobAIController bossAIController = mob.GetComponent<TorchMobAIController>();
				// Boss Position 잡아주기
				if ( null != bossAIController )
				{
					GameObject bossDiePos = null;
					foreach( GameObject go in GameObject.FindGameObjectsWithTag("BossRaid_BossPos") )
					{
						if( go.name == "Boss_pos" )
						{
							bossDiePos = go;
							break;
						}
					}

					// Moves the boss to the scene marker tagged BossRaid_BossPos and named
					// Boss_pos, which must exist in the scene.
					bossAIController.SetPositionForcely(bossDiePos.transform.position);
					bossAIController.transform.rotation = bossDiePos.transform.rotation;

					// Char Position 잡아주기
					GameObject[] pcWinPosList = GameObject.FindGameObjectsWithTag("BossRaid_PCPos");

					// Players are placed at markers named Char_pos_1, Char_pos_2 and so on in
					// record order.
					int iWinPosEndKey = 1;
					foreach (BossRaidRecord record in noti.records)
			        {
			            uint objectId = record.objectId;
						Transform worldObj = ObjectManager.Instance.FindObject( objectId );
						if ( null != worldObj)
						{
							TorchCharacterController charController = worldObj.GetComponent<TorchCharacterController>();

							if( null != charController )
							{
								string winPosName =  "Char_pos_" +  (iWinPosEndKey).ToString();
								foreach( GameObject winPosObj in pcWinPosList )
								{
									if( winPosObj.name == winPosName )
									{
                                        charController.PlayCinematicAnim(_winPoseCinematic._context_FollowMaxCam._customPCAnimName, 1.0f, winPosObj.transform.position, winPosObj.transform.rotation, charController._animContext._winPoseIdle);
										break;
									}
								}
							}
						}

						// The slot number advances for every record, even one without a world
						// object, so each player keeps the slot of their record position.
						iWinPosEndKey++;
					}
					// CinematicContext 에서 포즈 연출 정보 얻기
			        MaxCamContext = _winPoseCinematic._context_FollowMaxCam;
					MaxCamContext._baseObj = mob;
					MaxCamContext._blendMode = ScreenOverlay.OverlayBlendMode.AddSub;
					// Holds the last camera frame after the clip ends while the coroutine waits
					// for the clip length.
					MaxCamContext._camAnimClampForever = true;
					MaxCamContext._overridePCPos = false;
					// WinPoseCamera 진입

					camController.ChangeCamMode_FollowMaxCam(MaxCamContext, 50);
					
					yield return new WaitForSeconds( MaxCamContext._camAnim.length);
					break;
					
				}
			}

        }

		// Also covers the path without an isometric camera, where the time scale was never
		// restored above.
		Time.timeScale = 1.0f;

		ScreenOverlay screenOverlay = Camera.main.GetComponent<ScreenOverlay>();  
		if ( null != screenOverlay )
		{
			screenOverlay.DoBlinkOverlay(_bossKillCinematic._slowFadeOutTime);	
		}
		
		// After the fade starts, the result dialog only opens if the game is still in boss raid
		// mode.
		yield return new WaitForSeconds(3.0f);

        if (!JDConfig.Instance.IsBossRaid())
            yield break;

        GameBossResultDialogController.ShowResultAsync(noti);	
    }

    /// <summary>
    /// Returns the dictionary itself, so callers that change it change this context's records.
    /// </summary>
    public Dictionary<uint, BossRaidRecord> GetPlayerRecords()
    {
        return _records;
    }

    /// <summary>
    /// Inserts the option or overwrites an existing value.
    /// </summary>
    public void SetGameOption(string opName, uint opVal)
    {
        if (_options.ContainsKey(opName))
        {
            _options[opName] = opVal;
        }
        else
        {
            _options.Add(opName, opVal);
        }
    }

    /// <summary>
    /// Resets the timer that Update advances.
    /// </summary>
    public void StartGame()
    {
        _playTime = 0;
    }

    void registerHandlers()
    {
        Network.Instance.AddView(this);
    }

    void unregisterHandlers()
    {
        Network n = Network.Instance;
        if (n != null)
        {
            n.RemoveView(this);
        }
    }

    /// <summary>
    /// Adds scaled frame time only while in boss raid mode and the room state is playing.
    /// </summary>
    void Update()
    {
        if (JDConfig.Instance.IsBossRaid() &&
            IsPlaying)
        {
            _playTime += Time.deltaTime;
        }
    }

    #region IRoomHandler

    public int _prevRaidPlayerCount = 0;

    /// <summary>
    /// Player records are also kept in tower mode here, while leaving and the other notifications
    /// only act in boss raid or boss raid menu modes.
    /// </summary>
    public void handleEnterRoomNoti(EnterRoomNoti noti)
    {
        
        if (JDConfig.Instance.IsBossRaid() ||
            JDConfig.Instance.IsBossRaidMenu() ||
            JDConfig.Instance.IsTower())
        {
            AddPlayer(noti.player.instanceInfo.objectId);
        }
    }

    public void handleLeaveRoomNoti( Network.PlayerContext pc, bool isHost)
    {
        if (!JDConfig.Instance.IsBossRaid() &&
            !JDConfig.Instance.IsBossRaidMenu())
        {
            return;
        }

        RemovePlayer(pc.player.instanceInfo.objectId);
    }

    public void handleReadyGameNoti(ReadyGameNoti noti)
    {
        if (!JDConfig.Instance.IsBossRaid() &&
            !JDConfig.Instance.IsBossRaidMenu())
        {
            return;
        }

        foreach (GameObject go in _uiObjects)
        {
            if (null == go)
            {
                continue;
            }

            go.BroadcastMessage("onMessageReadyGameNoti", noti);
        }
    }

    public void handleStartGameNoti(StartGameNoti noti)
    {
        if (!JDConfig.Instance.IsBossRaid() &&
            !JDConfig.Instance.IsBossRaidMenu())
        {
            return;
        }
        // An awakened boss sent by the server replaces the cached boss entry directly, without
        // changing the index, and sets the level index to its stage.
        if (null != noti.awakenBossInfo)
        {
            _bossInfo = noti.awakenBossInfo;
            JDConfig.Instance._levelIndex = _bossInfo.stageIndex;
        }
        
        foreach (MobInfo info in noti.mobInfos)
            MobTable.Instance.AddMobInfo(info);


        // Options are applied before the UI broadcast, so UI handlers reading SkipIntro see the
        // server's values.
        foreach (ChangeOptionReq.OptionInfo info in noti.options)
        {
            SetGameOption(info.opName, info.val);
        }

        foreach (GameObject go in _uiObjects)
        {
            if (null == go)
            {
                continue;
            }

            go.BroadcastMessage("onMessageStartGameNoti", noti);
        }

    }

    public void handleEndGameNoti(EndGameNoti noti)
    {
        if (!JDConfig.Instance.IsBossRaid() &&
            !JDConfig.Instance.IsBossRaidMenu())
        {
            return;
        }

        foreach (GameObject go in _uiObjects)
        {
            if (null == go)
            {
                continue;
            }

            go.BroadcastMessage("onMessageEndGameNoti", noti);
        }
    }

    /// <summary>
    /// Enables off-screen rendering for each listed player that has a simulated controller,
    /// skipping ids without a world object.
    /// </summary>
    public void handleLoadSceneCompleteAns(LoadSceneCompleteAns ans)
    {
        UpdateLeaderBoard();

        for (int i = 0; i < ans.infos.Count; ++i)
        {
            Transform worldObj = ObjectManager.Instance.FindObject( ans.infos[i].objectId );
            if (null == worldObj)
            {
                continue;
            }
			TorchPCSimulatedController simulatedController = worldObj.GetComponent<TorchPCSimulatedController>();
			if ( null == simulatedController )
			{
				continue;
			}
			simulatedController.SetActiveOffScreenRender(true);
        }
    }

    /// <summary>
    /// Single-player form of the answer above, run when one player reports the scene as loaded.
    /// </summary>
    public void handleLoadSceneCompleteNoti(LoadSceneCompleteNoti noti)
    {
        UpdateLeaderBoard();
        Transform worldObj = ObjectManager.Instance.FindObject(noti.objectId);
        if (null == worldObj)
        {
            return;
        }
		TorchPCSimulatedController simulatedController = worldObj.GetComponent<TorchPCSimulatedController>();
		if ( null == simulatedController )
		{
			return;
		}
		simulatedController.SetActiveOffScreenRender(true);
    }

    public void handleCountDownNoti(CountDownNoti noti)
    {
        if (!JDConfig.Instance.IsBossRaid())
            return;

        // The countdown reaching zero marks loading as finished, which LoadingEnd reports.
        if (0 == noti.count)
        {
            _loadingEnd = true;
        }
    }

    public void handlePingNoti(PingNoti noti)
    {
    }

    #endregion

	/// <summary>
	/// Identifies one specific mob type as the double dragon raid.
	/// </summary>
	public bool IsDoubleDragonRaid()
	{ 
        return BossInfo.mobType == 10601;
	}
	
    public void ShowAwakenBanner()
    {
        BannerController.EnqueueBanner("Game_Banner_Awaken_Boss", (BannerController ctrl) =>
        {
            TorchStringTable tst = TorchStringTable.Instance;
            string message = string.Format(tst.GetString("boss_warning_message"), GetCurBossName());
            foreach (SpriteText txt in ctrl._texts)
            {
                txt.Text = message;
            }
        });
    }

    public void ShowAppearAwakenBanner()
    {
        BannerController.EnqueueBanner("Game_Banner_Appear_Awaken_Boss", (BannerController ctrl) =>
        {
            // The displayed level is bossLevel plus one, so a stored level of 4 shows Lv.5.
            string mobName = string.Format("[{0}]{1} Lv.{2}", TorchStringTable.Instance.GetString("awaken"), TorchRaceContext.GetBossName(BossInfo.mobType), GetCurBossLevel() + 1);
            TorchStringTable tst = TorchStringTable.Instance;           
            string banner_confirm_end = string.Format(tst.GetString("boss_warning_message"), mobName);

            foreach (SpriteText txt in ctrl._texts)
                   txt.Text = banner_confirm_end;
        });
    }


    /// <summary>
    /// Same lookup as SetCurBossByStageIndex but without a result; the selection is unchanged when
    /// no stage matches.
    /// </summary>
    public void SetBossRaidBossInfoByStageIndex(uint stageIndex)
    {
        int count = 0;
        foreach (BossRaidBossInfo info in _info.bossInfos)
        {
            if (stageIndex == info.stageIndex)
            {
                BossIndex = count;
                break;
            }
            count++;
        }
    }
}
