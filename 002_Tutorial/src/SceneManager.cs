/*
 * Drives scene and room transitions for the game client as a persistent MonoBehaviour singleton. A
 * typical transition leaves the current network room, switches the Network connection to another
 * server type or server when needed, sends an enter-room RPC, copies the answer into JDGameData,
 * JDConfig and the mode contexts, and then loads the matching Unity scene. Coroutines report back
 * through a caller-owned RPCContext: _errorCode holds the transport result, _userErrorCode the
 * game error, and Data the parsed EnterRoomAns. _gameServerType and the transaction flags are
 * shared by all flows. The class also queues pending banners and notices, and places and lights
 * the local character for UI or world views.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia.Common;
using obritia.Game;
using obritia.Client;
using obritia.Shop;


public class SceneManager : MonoBehaviour
{
    
    /// <summary>
    /// Set true for the span of an enter-room or end-stage RPC and read through IsInTransaction.
    /// ProcessStartDailyDungeon and ProcessStartLabyrinth also use it to drop a second start
    /// request while one is in flight. Process_EnterRoom clears it itself when its RPC returns, so
    /// the flag is already false by the time those callers reset it.
    /// </summary>
    bool	_inTransaction = false;
    
    /// <summary>
    /// Filled by Process_EnterRoom only when an RTYPE_CRACK room is entered, from the answer's
    /// roomLevel and endTime. Entering any other room type leaves the previous crack values in
    /// place.
    /// </summary>
    uint	_crackLevel = 0;
    uint	_crackEndTime = 0;
    /// <summary>
    /// Reentrancy guard for OpenSceneAsync: while one load runs, any further call ends at once
    /// without loading anything.
    /// </summary>
    bool	_inOpenSceneAsync = false;
	
	/// <summary>
	/// Guard used only by ProcessStartTowerBattle. It is kept apart from _inTransaction because
	/// Process_EnterRoom clears that flag partway through the tower flow, which would reopen the
	/// guard before the scene load finishes.
	/// </summary>
	bool	_intower_enter_Transaction = false;

    /// <summary>
    /// One saved pose of the local character, written by saveCharPos and consumed by
    /// restoreCharPos. While _charPosSaved is true a new save is ignored, so the first pose taken
    /// is the one that comes back.
    /// </summary>
    private bool _charPosSaved = false;
    private Transform   _prevCharParent;
    private Vector3 _prevCharPos;
    private Quaternion  _prevCharRot;
    private Vector3 _prevCharScale;

    /// <summary>
    /// Resolved lazily by Instance and also assigned in Awake. AddComponent runs Awake, so both
    /// creation through the getter and placement in a scene end up here.
    /// </summary>
    static SceneManager _instance = null;
    public static SceneManager Instance
    {
        get
        {
            if ( _instance == null)
            {
                // Looks for an existing component in the loaded scenes before creating one, so a
                // SceneManager already placed in a scene is reused.
                _instance = FindObjectOfType(typeof(SceneManager)) as SceneManager;
        
                if ( _instance == null ) 
                {
                    // No component exists, so a new GameObject named SceneManager gets one.
                    // AddComponent triggers Awake, which marks it DontDestroyOnLoad so it outlives
                    // the many level loads below.
                    GameObject go = new GameObject();
                    go.AddComponent<SceneManager>();
                    go.name = "SceneManager";
                    _instance = FindObjectOfType(typeof(SceneManager)) as SceneManager;			
                }
            }
            return _instance;
        }			
    }
    
    /// <summary>
    /// Destroys the host GameObject and clears the static, so the next Instance access finds or
    /// builds a fresh manager. Does nothing when no instance was created. Unity's Destroy takes
    /// effect at the end of the frame, not immediately.
    /// </summary>
    public static void DestroyInstance()
    {
        if (null != _instance)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }			
    }
    
    /// <summary>
    /// Name of the UI content to show once a scene is up, such as a UI stack tag or a menu name.
    /// The transition coroutines set it, and failures and EnterGameSceneAsync empty it. GoToVillage
    /// reads it after the load and skips character placement when it equals UISTACK_INVEN.
    /// </summary>
    string	_topContent = string.Empty;
    public string TopContent
    {
        get{ return _topContent; }
    }
    
    /// <summary>
    /// Server type the Network was last switched to. Each transition compares its target type with
    /// this value to decide whether to close the connection and call SetGameType. It starts as
    /// GAME_DUNGEON, so the first village trip reconnects only when a server item is passed.
    /// </summary>
    private obritia.Common.GameServerType _gameServerType = obritia.Common.GameServerType.GAME_DUNGEON;
	
    public void ClearTopContent()
    {
        _topContent = string.Empty;
    }
    
    /// <summary>
    /// Banner kinds queued for later display. PB_INVALID is never queued here; it is only returned
    /// as the out value when no banner is available.
    /// </summary>
    public enum PendingBannerType
    {
        PB_OPEN_DIFFICULTY_HARD = 0,
        PB_OPEN_DIFFICULTY_VERY_HARD,
        PB_OPEN_SKILL,
        PB_OPEN_CRACK,
        PB_OPEN_VS_AI,
        PB_OPEN_VS_FRIENDLY,
        PB_OPEN_VS_PERSONAL,
        PB_OPEN_VS_GUILD,
        PB_OPEN_BOSSRAID,
        PB_OPEN_CRAFT,
        PB_OPEN_THEME_2,
        PB_OPEN_THEME_3,
        PB_OPEN_DAILYDUNGEON,
        PB_OPEN_THEME_4,
        PB_INVALID,
    };
    
    /// <summary>
    /// Queue entry for a banner. GetPendingBannerByType sets use_mark to claim an entry in place,
    /// and GetPendingBanner later discards a claimed entry instead of returning it a second time.
    /// </summary>
    public class PendingBanner 
    {
        public PendingBannerType PBType; 
        public int PBArg0;
        public int PBArg1;
        public bool use_mark;
    }
    
    /// <summary>
    /// FIFO of pending banners; Process_EndStage adds theme banners here. Entries claimed by type
    /// stay in the queue until GetPendingBanner dequeues past them.
    /// </summary>
    Queue<PendingBanner> _pbQueue = new Queue<PendingBanner>();
    
    /// <summary>
    /// Queues a banner with two optional integer arguments. use_mark starts false, so the entry is
    /// open to both getters. Duplicates are allowed, and each one is returned separately.
    /// </summary>
    public void AddPendingBanner(PendingBannerType type, int arg0 = 0, int arg1 = 0)
    {
        PendingBanner PB = new PendingBanner();
        PB.PBType = type;
        PB.PBArg0 = arg0;
        PB.PBArg1 = arg1;
        _pbQueue.Enqueue(PB);
    }
    
    /// <summary>
    /// Dequeues the oldest unclaimed banner. Claimed entries are removed and skipped by recursing,
    /// so with a queue of [A claimed, B] one call drops A and returns B. Recursion depth grows with
    /// the number of consecutive claimed entries. An empty queue yields false, PB_INVALID and zero
    /// arguments.
    /// </summary>
    public bool GetPendingBanner(out PendingBannerType type, out int arg0, out int arg1)
    {
        if (_pbQueue.Count > 0)
        {
            PendingBanner PB = _pbQueue.Dequeue();
            if (PB.use_mark)
            {
                return GetPendingBanner(out type, out arg0, out arg1);
            }

            type = PB.PBType;
            arg0 = PB.PBArg0;
            arg1 = PB.PBArg1;
            return true;
        }
        
        type = PendingBannerType.PB_INVALID;
        arg0 = 0;
        arg1 = 0;
        return false;
    }

    /// <summary>
    /// Claims the first unclaimed banner of the given type without removing it: its arguments are
    /// copied out and use_mark is set. A second call for the same type therefore finds the next
    /// such banner, and GetPendingBanner will discard this one. invalidData is true here exactly
    /// when a match was found. With no match the method returns false, PB_INVALID and zeros.
    /// </summary>
    public bool GetPendingBannerByType(PendingBannerType type, out int arg0, out int arg1)
    {
        PendingBanner PB = null;
        bool invalidData = false;

        foreach(PendingBanner banner in _pbQueue)
        {
            if(banner.PBType == type && banner.use_mark == false)
            {
                PB = banner;
                invalidData = true;
                break;
            }
        }
        if(invalidData)
        {
            type = PB.PBType;
            arg0 = PB.PBArg0;
            arg1 = PB.PBArg1;
            PB.use_mark = true;
            return true;
        }
        else
        {
            type = PendingBannerType.PB_INVALID;
            arg0 = 0;
            arg1 = 0;
            return false;
        }
    }
    /// <summary>
    /// Notice kinds; PB_NOTI_INVALID only appears as the out value for an empty queue.
    /// </summary>
    public enum PendingNotiType
    {
        PB_NOTI_FARMING_AREA = 0,
        PB_NOTI_EVAL,
        PB_NOTI_INVALID,
    };

    public struct PendingNoti
    {
        public PendingNotiType PBType;
    };

    /// <summary>
    /// Plain FIFO of notices. Unlike banners there is no claim mark, so GetPendingNoti returns each
    /// entry once.
    /// </summary>
    Queue<PendingNoti> _pbnNotiQueue = new Queue<PendingNoti>();

    public void AddPendingNoti(PendingNotiType type)
    {
        PendingNoti PB;
        PB.PBType = type;
        _pbnNotiQueue.Enqueue(PB);
    }

    /// <summary>
    /// Dequeues the oldest notice into type and returns true, or returns false with PB_NOTI_INVALID
    /// when the queue is empty.
    /// </summary>
    public bool GetPendingNoti(out PendingNotiType type)
    {
        if (_pbnNotiQueue.Count > 0)
        {
            PendingNoti PB = _pbnNotiQueue.Dequeue();
            type = PB.PBType;
            return true;
        }

        type = PendingNotiType.PB_NOTI_INVALID;
        return false;
    }
	
    public enum EventMask
    {
        MASK_LEVEL_UP,
        MASK_SKILL_ACTIVE,
        MASK_SKILL_PASSIVE,
    };
    
    /// <summary>
    /// Used as a set: only the presence of a key matters, and the stored bool is always true.
    /// SetEventMask ignores a mask already present, and ClearEventMask on an absent mask does
    /// nothing, so sets and clears need not be balanced.
    /// </summary>
    Dictionary<EventMask, bool>  _eventMaskMap = new Dictionary<EventMask, bool>();
    
    public void SetEventMask(EventMask mask)
    {
        if (false == _eventMaskMap.ContainsKey(mask))
        {
            _eventMaskMap.Add(mask, true);
        }
    }
    
    public bool HasEventMask(EventMask mask)
    {
        return _eventMaskMap.ContainsKey(mask);
    }
    
    public void ClearEventMask(EventMask mask)
    {
        _eventMaskMap.Remove(mask);
    }
    
    public bool IsInTransaction { get { return _inTransaction; } }
    
    public uint CrackLevel { get { return _crackLevel; } }
    public uint CrackEndTime { get { return _crackEndTime; } }
    
    /// <summary>
    /// -1 means no snapshot. GoToStage stores JDGameData.AchivRewardCount here just before it loads
    /// a stage, and ClearLastCompletedAchievements resets the value.
    /// </summary>
    int _lastCompletedAchievements = -1;
    public int LastCompletedAchievements { get { return _lastCompletedAchievements; } }
    
    public void ClearLastCompletedAchievements()
    {
        _lastCompletedAchievements = -1;
    }
    
    /// <summary>
    /// Registers this component as the singleton and keeps both its GameObject and itself across
    /// scene loads. It overwrites _instance unconditionally, so the most recently awoken
    /// SceneManager becomes Instance.
    /// </summary>
    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Full reset back to the logo scene. Account, game data, object, sales, purchase, tutorial,
    /// asset bundle and config state are cleared first. Time scale is restored to 1 in case a pause
    /// or slow motion was active, and the logo level is requested. Then the game Network and the
    /// CommClient connection are closed and their singletons destroyed.
    /// </summary>
    public static void GoToLogo()
    {
        AccountManager.DestroyInstance();
        JDGameData.Clear();
        Hive.Instance.Clear();
        ObjectManager.Instance.Clear();
        InGameSalesManager.DestroyInstance();
        PurchaseManager.DestroyInstance();
        TutorialManager.DestroyInstance();
        AssetBundleManager.Instance.Clear();
        JDConfig.Instance.Clear();

        Time.timeScale = 1.0f;
        Application.LoadLevel("DA2_logo");

        Network.Instance.GracefulClose();
        Network.DestroyInstance();
        CommClient.Instance.GracefulClose();
        CommClient.DestroyInstance();
    }
    
    /// <summary>
    /// Leaves the game world for the character scene. The room is left first and the menu and top
    /// content are cleared. charClass is kept in _defaultCharClass, where the character scene can
    /// read it through DefaultCharClass.
    /// </summary>
    public void OpenCharScene(TorchItemDef.CharClass charClass = TorchItemDef.CharClass.All)
    {
        Network.Instance.SendLeaveRoom();
        
        JDConfig.Instance._menuName = string.Empty;
        _topContent = string.Empty;
        _defaultCharClass = charClass;
        
        Transform localPC = ObjectManager.Instance.GetLocalPC();
        if (null != localPC)
        {
            // The local character's controller is stopped and disabled before DestroyAllObjects,
            // so none of its coroutines keep running against objects that are being torn down.
            TorchPCLocalController localPCCtrl = localPC.GetComponent<TorchPCLocalController>();
            if (null != localPCCtrl)
            {
                localPCCtrl.StopAllCoroutines();
                localPCCtrl.enabled = false;
            }
        }
        
        ObjectManager.Instance.DestroyAllObjects();
        
        Time.timeScale = 1f;
        
        // Level index and room type are reset so that nothing on the character scene is treated as
        // being inside a stage.
        JDConfig.Instance._levelIndex = 0;
        JDConfig.Instance._roomType   = RoomType.RTYPE_NONE;
        
        JDConfig.Instance.SetMenuPhase(true, true);
        
        // Copies the current gem and gold balances into ClassUnlockManager's static fields before
        // the scene switch.
        ClassUnlockManager.Gem  = JDGameData.Gem;
        ClassUnlockManager.Gold = JDGameData.Gold;
        
        Application.LoadLevel("DA2_char");
    }

    /// <summary>
    /// Class to preselect on the character scene. It is All unless OpenCharScene was given a class.
    /// </summary>
    TorchItemDef.CharClass _defaultCharClass = TorchItemDef.CharClass.All;
    public TorchItemDef.CharClass DefaultCharClass { get { return _defaultCharClass; } }
    
    /// <summary>
    /// Loads a single, non-additive scene behind the spinner. processLoadScene prepares the scene's
    /// asset bundle before Unity loads the scene, and unloadScene runs only after the load
    /// finishes, so the bundle stays loaded for the whole load. With loadLevelAsync false the
    /// synchronous LoadScene is used, which Unity completes on the next frame.
    /// </summary>
    public IEnumerator OpenSceneAsync(string sceneName, bool loadLevelAsync = true)
    {
        // A second caller during a running load gets an immediate end and no scene change.
        // EnterGameSceneAsync goes through this coroutine for the common scene, so it is affected
        // the same way.
        if (_inOpenSceneAsync)
        {
            yield break;
        }
        _inOpenSceneAsync = true;
        
        TorchSpinner.Instance.ShowSpinner();
        
        yield return StartCoroutine(AssetBundleManager.Instance.processLoadScene(sceneName));
        
        if (loadLevelAsync)
        {
            AsyncOperation op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
            yield return op;
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }

        AssetBundleManager.Instance.unloadScene(sceneName);
        
        _inOpenSceneAsync = false;
        
        TorchSpinner.Instance.ShowSpinner(false);
    }	
    
    /// <summary>
    /// Tears down spawned objects through DestroyAllObjects(true) and restores normal time before
    /// running GoToVillage with the loading page shown. contentName becomes _topContent for the
    /// village UI.
    /// </summary>
    public IEnumerator GoToVillageWithContent(string contentName = null, obritia.Common.ServerItem serverItem = null)
    {
        ObjectManager.Instance.DestroyAllObjects(true);
        Time.timeScale = 1f;
        yield return StartCoroutine(GoToVillage(contentName, serverItem, true));
    }
    
    /// <summary>
    /// If the one-on-one match room UI is already on the UI stack, its controller refreshes the
    /// player list; otherwise the one-on-one death match room is shown. Nothing happens when
    /// UIStackManager is unavailable.
    /// </summary>
    public void RefreshPlayerList()
    {
        UIStackManager ui_stack_manager = UIStackManager.Instance;
        if (ui_stack_manager != null)
        {
            GameObject one_on_one_room_scene = ui_stack_manager.ObjectByTag("UISTACK_ONEONONEMATCHROOM");
            if(one_on_one_room_scene != null)
            {
                OneOnOneRoomController room_ctrl = one_on_one_room_scene.GetComponent<OneOnOneRoomController>();
                room_ctrl.RefreshRoom();
            }
            else
            {
                DeathMatchRoomController.ShowOneOnOneDeathMatchRoom();
            }
        }
    }
    
    /// <summary>
    /// Starts the crack warp and reports only whether it could start. A serverNo of 0, or the
    /// current server number, keeps the current connection, and serverItem stays null. Any other
    /// number must be found among the dungeon servers, or false is returned. Example: on server 3,
    /// serverNo 5 looks up server 5, while serverNo 3 looks up nothing.
    /// </summary>
    public bool WarpToCrack(uint serverNo, uint roomNo)
    {
        obritia.Common.ServerItem serverItem = null;
        bool serverChanged = serverNo > 0 && Network.Instance.ServerInfo.serverNo != serverNo ? true : false;
        if (serverChanged)
        {		
            serverItem = LoginClient.Instance.GetGameServer(GameServerType.GAME_DUNGEON, serverNo);
            if (serverItem == null)
            {
                return false;
            }			
        }
        
        StartCoroutine(WarpToCrack(serverItem, roomNo));		
        return true;
    }
    
    /// <summary>
    /// Moves the player into a crack room. It reconnects and loads the village when the connection
    /// is not on the dungeon server type or must change server; otherwise it only brings up the
    /// stage UI. It then enters the crack room by number, waits for the stage UI, opens the crack
    /// start dialog and sends the ready request.
    /// </summary>
    IEnumerator WarpToCrack(obritia.Common.ServerItem serverItem, uint roomNo)
    {
        // Set before anything else, so a village scene loaded below opens with this content.
        // Failures clear it again.
        _topContent = "UISTACK_STAGE"; // Tmp name
        
        // 1. Previous room exit
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        // 2. Direct-server or normal-server?
        bool serverTypeChanged = _gameServerType != obritia.Common.GameServerType.GAME_DUNGEON ? true : false;
        bool serverNoChanged   = serverItem != null ? true : false;
        // Reconnect path. The connection is closed first because SetGameType and ServerInfo change
        // where EnterVillageRoom will connect.
        if (serverTypeChanged || serverNoChanged)
        {
            RPCContext rpc = new RPCContext();
            
            Network.Instance.GracefulClose();
            if (serverTypeChanged)
            {
                Network.Instance.SetGameType(obritia.Common.GameServerType.GAME_DUNGEON);
            }
            
            if (serverNoChanged)
            {
                Network.Instance.ServerInfo = serverItem;
            }
            
            // Village defaults: level index 9, the frost village scene and the village room type,
            // the same values GoToVillage writes.
            JDConfig.Instance._levelIndex   = 9;
            JDConfig.Instance._sceneName    = "DA2_village_frost";
            JDConfig.Instance._roomType     = RoomType.RTYPE_VILLAGE;
            
            rpc = new RPCContext();        
            yield return StartCoroutine(EnterVillageRoom(rpc)); // 내부에서 connect()가 수행된다.
            
            // On failure EnterVillageRoom has already shown its own dialog, so this only clears
            // the top content and stops.
            if (RPCContext.RPCError.OK != rpc._errorCode || rpc._userErrorCode > 0)
            {
                _topContent = string.Empty;
                yield break;
            }
            
            // Recorded only after the village entry succeeded, so a failed reconnect leaves the
            // next transition still seeing a type change.
            _gameServerType = obritia.Common.GameServerType.GAME_DUNGEON;
            
            Transform preLoadingPage = UnityUtil.FindChild(UIManager.instance.uiCameras[0].camera.transform, "PreLoadingPage");
            if (null != preLoadingPage)
            {
                preLoadingPage.gameObject.SetActive(true);
            }
            
            // Automatic control of the local character is switched off before the scene change.
            Transform localPC = ObjectManager.Instance.GetLocalPC();
            if (null != localPC)
            {
                TorchPCLocalController localPCController = localPC.GetComponent<TorchPCLocalController>();
                if(null != localPCController && localPCController.IsAutoControl())
                {
                    localPCController.ToggleAutoControl(false);
                }
            }
            
            // The asset bundle is loaded first, the level is loaded asynchronously behind the
            // spinner, and only then is the bundle released.
            yield return StartCoroutine(AssetBundleManager.Instance.processLoadScene("DA2_village_frost"));
            
            TorchSpinner.Instance.ShowSpinner();
            AsyncOperation op = Application.LoadLevelAsync("DA2_village_frost");
            yield return op;
            AssetBundleManager.Instance.unloadScene("DA2_village_frost");
            TorchSpinner.Instance.ShowSpinner(false);						
        }
        // Same-server
        else
        {
            // Same server type and same server: no reconnect or scene change, and the stage UI is
            // shown on the current scene.
            yield return StartCoroutine(TopMenuController.GetCurrentCtrl().Process_showStageSafely());
        }
        
        yield return null;
        
        RPCContext rpc2 = new RPCContext();
        
        // stageIndex is 0 and roomNo is passed through. A non-zero roomNo makes Process_EnterRoom
        // ask for that specific room with fastEnter false.
        yield return StartCoroutine(Process_EnterRoom(rpc2, RoomType.RTYPE_CRACK, 0, roomNo));
        // Transport failure: the dialog's callback closes it and returns to the village.
        if (RPCContext.RPCError.OK != rpc2._errorCode)
        {
            _topContent = string.Empty;
            
            ErrorDialog.ShowConnectionFailed(delegate(DialogBackground db)
                                             {
                DialogBackground.DEFAULT_CALLBACK(db);
                StartCoroutine(GoToVillage());			
                return;
            });
            yield break;				
        }
        
        // Game error from the server: the error is shown with its code, and closing the dialog
        // goes back to the village.
        if (rpc2._userErrorCode > 0)
        {
            _topContent = string.Empty;
            
            ErrorDialog.ShowCommonError(
                (ErrorCode)rpc2._userErrorCode, 
                delegate(DialogBackground db) 
                {
                DialogBackground.DEFAULT_CALLBACK(db);
                StartCoroutine(GoToVillage());
                return;
            }, 
                null);
            yield break;
        }
        
        yield return null;
        
        // Polls once per frame until the stage UI is shown. There is no timeout, so the coroutine
        // keeps waiting if the stage never appears.
        while (StageController.IsShow() == false)
        {
            yield return null;
        }
        StageController.ShowStartCrackDialogWithFriendInfo();
        
        // The ready request uses a fresh context, and its result is not inspected here.
        rpc2 = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_ReadyGameReq(rpc2, true));
    }
    
    /// <summary>
    /// Enters a daily dungeon stage and loads its game scene; a call while _inTransaction is set
    /// ends immediately. inDungeon selects how a game error is handled. Inside a dungeon, the error
    /// dialog leads back to the village. From elsewhere, the village room is re-entered first and
    /// the error is shown afterwards without a callback.
    /// </summary>
    public IEnumerator ProcessStartDailyDungeon(uint stageIndex, bool inDungeon = false)
    {
        if (_inTransaction)
        {
		    yield break;
        }
		
        RPCContext rpc = new RPCContext();
        
	    _inTransaction = true;
        yield return StartCoroutine(Instance.Process_EnterRoom(rpc, RoomType.RTYPE_DAILYDUNGEON, stageIndex, 0));
	    _inTransaction = false;

        // If CheckDefaultError reports the transport error as handled, the start stops here.
        if (RPCContext.RPCError.OK != rpc._errorCode)
        {
			if (true == ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
        }
        if (rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
			if(inDungeon)
			{
				ErrorDialog.ShowCommonError(
                	(ErrorCode)rpc._userErrorCode, 
                	delegate(DialogBackground db) 
                	{
                    DialogBackground.DEFAULT_CALLBACK(db);
                    Instance.StartCoroutine(GoToVillage());
                    return;
					}, 
                	null);
			}
            else
            {
                yield return StartCoroutine(EnterVillageRoom(new RPCContext(), false));
                ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
            }
            yield break;
        }
        
        // created room
        EnterRoomAns ans = (EnterRoomAns)rpc.Data;		
        if (ans.stageContext != null)
        {
            foreach (ItemInfo itemInfo in ans.stageContext.items)
            {
                JDGameData.UpdateSelCharItem(itemInfo);
            }
        }
        
        JDGameData.Energy = ans.restEnergy;
        TopMenuController.UpdateStat();
        
        CampaignManager.Instance.Init();
        
        // useDefaultGameType false keeps the RTYPE_DAILYDUNGEON room type that Process_EnterRoom
        // wrote into JDConfig, instead of taking the stage table's first type.
        yield return Instance.StartCoroutine(Instance.EnterGameSceneAsync(false));
    }
	
	/// <summary>
	/// Same flow as ProcessStartDailyDungeon, but for RTYPE_LABYRINTH, with floor handed to
	/// Process_EnterRoom as the mode context. Here a game error always re-enters the village room
	/// and then shows the error.
	/// </summary>
	public IEnumerator ProcessStartLabyrinth(uint stageIndex, uint floor)
    {
        if (_inTransaction)
        {
		    yield break;
        }
		
        RPCContext rpc = new RPCContext();
        
	    _inTransaction = true;
        yield return StartCoroutine(Instance.Process_EnterRoom(rpc, RoomType.RTYPE_LABYRINTH, stageIndex, 0, floor));
	    _inTransaction = false;

        if (RPCContext.RPCError.OK != rpc._errorCode)
        {
			if (true == ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
        }
        if (rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
			
			yield return StartCoroutine(EnterVillageRoom(new RPCContext(), false));
            ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
       
            yield break;
        }
        
        // created room
        EnterRoomAns ans = (EnterRoomAns)rpc.Data;		
        if (ans.stageContext != null)
        {
            foreach (ItemInfo itemInfo in ans.stageContext.items)
            {
                JDGameData.UpdateSelCharItem(itemInfo);
            }
        }
        
        JDGameData.Energy = ans.restEnergy;
        TopMenuController.UpdateStat();
        
        CampaignManager.Instance.Init();
        
        yield return Instance.StartCoroutine(Instance.EnterGameSceneAsync(false));
    }
	
    /// <summary>
    /// Looks the server up by number across server types and returns false when it is unknown. The
    /// found server is passed on only when its number differs from the current one. Its
    /// gameServerType is passed in every case, so the coroutine can switch type without switching
    /// server.
    /// </summary>
    public bool WarpToOneOnOneRoom(uint serverNo, uint roomNo, MatchType matchType)
    {
        ServerItem serverItem = LoginClient.Instance.GetGameServer(serverNo);
        if (serverItem == null)
        {
            return false;
        }
        
        bool serverChanged = serverNo > 0 && Network.Instance.ServerInfo.serverNo != serverNo ? true : false;
        StartCoroutine(WarpToOneOnOneRoom(serverChanged ? serverItem : null, roomNo, serverItem.gameServerType, matchType));		
        return true;
    }
    
    /// <summary>
    /// Moves into a one-on-one death match room. It leaves the current room and switches connection
    /// type and server when needed. It then enters the death match menu or the village, through
    /// GoToDeathMatch or GoToVillage depending on the target type. Finally it enters the room,
    /// fills DeathMatchContext from the answer, opens the one-on-one room scene and readies the
    /// game.
    /// </summary>
    IEnumerator WarpToOneOnOneRoom(obritia.Common.ServerItem serverItem, uint roomNo, obritia.Common.GameServerType gameServerType, MatchType matchType)
    {
        _topContent = string.Empty;
        
        // 1. Previous room exit
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        // 2. Direct-server or normal-server?
        bool serverTypeChanged = _gameServerType != gameServerType ? true : false;
        bool serverNoChanged   = serverItem != null ? true : false;
        RPCContext rpc;
        if (serverTypeChanged || serverNoChanged)
        {
            rpc = new RPCContext();
            
            Network.Instance.GracefulClose();
            if (serverTypeChanged)
            {
                Network.Instance.SetGameType(gameServerType);
            }
            
            if (serverNoChanged)
            {
                Network.Instance.ServerInfo = serverItem;
            }
        }
        
        // For a dungeon-type target, the village level index and scene are preset to the same
        // values GoToVillage uses.
        if (gameServerType == obritia.Common.GameServerType.GAME_DUNGEON)
        {
            JDConfig.Instance._levelIndex = 9;
            JDConfig.Instance._sceneName  = "DA2_village_frost";
        }
		
        Transform preLoadingPage = UnityUtil.FindChild(UIManager.instance.uiCameras[0].camera.transform, "PreLoadingPage");
        if (null != preLoadingPage)
        {
            preLoadingPage.gameObject.SetActive(true);
        }
        
        // The tab passed to GoToDeathMatch depends on whether the current context is a guild
        // ladder match. Neither value equals DEATHMATCH_TAB_ONEONONE, so the regular menu room is
        // entered.
        string deathMatchMenuName = ( false == DeathMatchContext.Instance.IsGuildLadderMatch ) ? "DEATHMATCH_TAB_PERSONAL" : "DEATHMATCH_TAB_GUILD";
        rpc = new RPCContext();
        
        yield return StartCoroutine( ( gameServerType == obritia.Common.GameServerType.GAME_DEATHMATCH ) ? 
                                    GoToDeathMatch(deathMatchMenuName, serverItem) : GoToVillage(null, serverItem)); // 내부에서 connect()가 수행된다.


        if (RPCContext.RPCError.OK != rpc._errorCode || rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
            yield break;
        }
        
        // Recorded as the target type here, so later transitions compare against it.
        _gameServerType = gameServerType;
        
        yield return null;
        
        rpc = new RPCContext();
        // The match type travels to the server inside a DeathMatchContext request object passed as
        // Process_EnterRoom's mode context. After success it is copied into
        // DeathMatchContext.Instance.
        EnterRoomReq.DeathMatchContext dmc = new EnterRoomReq.DeathMatchContext();
        dmc.matchType = matchType;
        yield return StartCoroutine(Process_EnterRoom(rpc, RoomType.RTYPE_DEATHMATCH, 0, roomNo, dmc));
        
        if (RPCContext.RPCError.OK != rpc._errorCode || rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
            
            // Transport failure: the connection-failed dialog's callback goes back to the village.
            if (RPCContext.RPCError.OK != rpc._errorCode)
            {
                _topContent = string.Empty;
                
                ErrorDialog.ShowConnectionFailed(delegate(DialogBackground a) { StartCoroutine(GoToVillage()); return; });
                yield break;				
            }
            
            if (rpc._userErrorCode > 0)
            {
                _topContent = string.Empty;
                
                ErrorDialog.ShowCommonError(
                    (ErrorCode)rpc._userErrorCode, 
                    delegate(DialogBackground db) 
                    {
                        DialogBackground.DEFAULT_CALLBACK(db);
                        StartCoroutine(GoToVillage());						
                        return;
                    }, 
                    null);
                yield break;
            }
        }
        
        EnterRoomAns ans = (EnterRoomAns)rpc.Data;
        
		DeathMatchContext.Instance.MatchType = dmc.matchType;
		
        // Server-sent timings replace the context's values only when the answer carries a death
        // match context. An unstableNetworkCheckTick of 0 leaves the configured tick unchanged: 0
        // keeps the old value, while 5 sets it to 5.
        if(ans.deathMatchContext != null)
        {
            DeathMatchContext.Instance.ResurrectCountDown = ans.deathMatchContext.resurrectTimeSec;
            DeathMatchContext.Instance.StartCountDown     = ans.deathMatchContext.startCountDownSec;
            DeathMatchContext.Instance.MinStartPlayerCount= ans.deathMatchContext.minStartPlayer;
            
            if (ans.deathMatchContext.unstableNetworkCheckTick > 0)
            {   
                JDConfig.UnstableNetworkTick = ans.deathMatchContext.unstableNetworkCheckTick;
            }
        }
        
        yield return null;
        
        // OpenDeathMatchScene loads the death match level synchronously with this tag as the top
        // content. The loop below waits frame by frame until the one-on-one room controller is
        // enabled, before anything touches it.
        OpenDeathMatchScene("UISTACK_ONEONONEMATCHROOM");
        
        while (false == OneOnOneRoomController.IsEnabled())
        {
            yield return null;
        }
        // Players from the answer are registered only after the room UI exists. Then the list is
        // refreshed, the controller readies the game, the online state is sent and the season data
        // is stored.
        DeathMatchContext.Instance.AddPlayers(ans);
        RefreshPlayerList();
        
        OneOnOneRoomController ctrl = OneOnOneRoomController.GetCtrl();
        if (ctrl != null)
        {
            ctrl.ReadyGame();
        }
        
        CommClient.Instance.SendSetOnlineStateReq();
        DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
    }
	
    /// <summary>
    /// Same server lookup and change test as WarpToOneOnOneRoom, here feeding the multi-player room
    /// coroutine.
    /// </summary>
    public bool WarpToDeathMatchRoom(uint serverNo, uint roomNo, MatchType matchType)
    {
        ServerItem serverItem = LoginClient.Instance.GetGameServer(serverNo);
        if (serverItem == null)
        {
            return false;
        }
        
        bool serverChanged = serverNo > 0 && Network.Instance.ServerInfo.serverNo != serverNo ? true : false;
        StartCoroutine(WarpToDeathMatchRoom(serverChanged ? serverItem : null, roomNo, serverItem.gameServerType, matchType));
        return true;
    }
    
    /// <summary>
    /// Multi-player variant of WarpToOneOnOneRoom. The menu tab follows matchType: MT_PERSONAL
    /// gives the personal tab, and any other value the guild tab. The room scene uses the
    /// UISTACK_DEATHMATCHROOM tag. After the players are added only the online state is sent, with
    /// no list refresh, ready call or season init.
    /// </summary>
    IEnumerator WarpToDeathMatchRoom(obritia.Common.ServerItem serverItem, uint roomNo, obritia.Common.GameServerType gameServerType, MatchType matchType)
    {
        _topContent = string.Empty;
        
        // 1. Previous room exit
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        // 2. Direct-server or normal-server?
        bool serverTypeChanged = _gameServerType != gameServerType ? true : false;
        bool serverNoChanged   = serverItem != null ? true : false;
        RPCContext rpc;
        if (serverTypeChanged || serverNoChanged)
        {
            rpc = new RPCContext();
            
            Network.Instance.GracefulClose();
            if (serverTypeChanged)
            {
                Network.Instance.SetGameType(gameServerType);
            }
            
            if (serverNoChanged)
            {
                Network.Instance.ServerInfo = serverItem;
            }
        }
        
        if (gameServerType == obritia.Common.GameServerType.GAME_DUNGEON)
        {
            JDConfig.Instance._levelIndex = 9;
            JDConfig.Instance._sceneName  = "DA2_village_frost";
        }
        
        Transform preLoadingPage = UnityUtil.FindChild(UIManager.instance.uiCameras[0].camera.transform, "PreLoadingPage");
        if (null != preLoadingPage)
        {
            preLoadingPage.gameObject.SetActive(true);
        }
        
        string deathMatchMenuName = ( matchType == MatchType.MT_PERSONAL ) ? "DEATHMATCH_TAB_PERSONAL" : "DEATHMATCH_TAB_GUILD";
        rpc = new RPCContext();
        
        yield return StartCoroutine( ( gameServerType == obritia.Common.GameServerType.GAME_DEATHMATCH ) ? 
                                    GoToDeathMatch(deathMatchMenuName, serverItem) : GoToVillage(null, serverItem));
        
        if (RPCContext.RPCError.OK != rpc._errorCode || rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
            yield break;
        }
        
        _gameServerType = gameServerType;
        
        yield return null;
        
        rpc = new RPCContext();
        EnterRoomReq.DeathMatchContext dmc = new EnterRoomReq.DeathMatchContext();
        dmc.matchType = matchType;
        yield return StartCoroutine(Process_EnterRoom(rpc, RoomType.RTYPE_DEATHMATCH, 0, roomNo, dmc));
        
        if (RPCContext.RPCError.OK != rpc._errorCode || rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
            
            if (RPCContext.RPCError.OK != rpc._errorCode)
            {
                _topContent = string.Empty;
                
                ErrorDialog.ShowConnectionFailed(delegate(DialogBackground a) { StartCoroutine(GoToVillage()); return; });
                yield break;
            }
            
            if (rpc._userErrorCode > 0)
            {
                _topContent = string.Empty;
                
                ErrorDialog.ShowCommonError(
                    (ErrorCode)rpc._userErrorCode, 
                    delegate(DialogBackground db) 
                    {
                        DialogBackground.DEFAULT_CALLBACK(db);
                        StartCoroutine(GoToVillage());
                        return;
                    }, 
                    null);
                yield break;
            }
        }
        
        EnterRoomAns ans = (EnterRoomAns)rpc.Data;
        
        DeathMatchContext.Instance.MatchType = dmc.matchType;
        
        if(ans.deathMatchContext != null)
        {
            DeathMatchContext.Instance.ResurrectCountDown = ans.deathMatchContext.resurrectTimeSec;
            DeathMatchContext.Instance.StartCountDown     = ans.deathMatchContext.startCountDownSec;
            DeathMatchContext.Instance.MinStartPlayerCount= ans.deathMatchContext.minStartPlayer;
            
            if (ans.deathMatchContext.unstableNetworkCheckTick > 0)
            {
                JDConfig.UnstableNetworkTick = ans.deathMatchContext.unstableNetworkCheckTick;
            }
        }
        
        yield return null;
        
        OpenDeathMatchScene("UISTACK_DEATHMATCHROOM");
        
        while (false == DeathMatchRoomController.IsEnabled())
        {
            yield return null;
        }
        DeathMatchContext.Instance.AddPlayers(ans);
        
        CommClient.Instance.SendSetOnlineStateReq();
    }

    /// <summary>
    /// Shared enter-room step for the mode coroutines. Results travel through rpc: _errorCode holds
    /// the transport result, _userErrorCode receives the answer's error code, and on success Data
    /// holds the EnterRoomAns, which callers cast back. It loads no scene; each caller decides that
    /// from the result.
    /// </summary>
    public IEnumerator Process_EnterRoom(RPCContext rpc, RoomType roomType, uint stageIndex, uint roomNo = 0, object modeContext = null)
    {
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        // Without a room number the request asks for fast entry. A given room number such as 42
        // asks for that room, with fastEnter false.
        bool  fastEnter = (roomNo == 0) ? true : false;
        
        // Campaign state is cleared before the request, so callers re-initialise it with
        // CampaignManager.Init after success.
        CampaignManager.Instance.Clear();
        
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        // modeContext is forwarded untouched. Depending on the room type, callers pass a floor
        // number, a DeathMatchContext request or nothing.
        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, roomNo, fastEnter, roomType, false, stageIndex, modeContext));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        
        // Transport error: _errorCode is left for the caller to read, and nothing else is set.
        if (RPCContext.RPCError.OK != rpc._errorCode)
        {
            yield break;
        }
        
        EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
        // Game error: the code is copied into _userErrorCode, which callers test with > 0, and
        // Data is not set.
        if (ans.errorCode != ErrorCode.CE_NONE)
        {
            rpc._userErrorCode = (uint)ans.errorCode;
            yield break;
        }
        
        // Network state, Data, online state and JDConfig are updated only after a clean answer.
        // The answer's stage index becomes the level index, and the stage number is reset to 0.
        Network.Instance.HandleEnterRoomAns(ans);
        
        rpc.Data = ans;
        
        CommClient.Instance.SendSetOnlineStateReq();

        JDConfig.Instance._levelIndex = ans.stageIndex;
        JDConfig.Instance._stageNo    = 0;
        JDConfig.Instance._roomType   = roomType;

        // Crack entries also record the room's end time and level for CrackEndTime and CrackLevel.
        if (roomType == RoomType.RTYPE_CRACK)
        {
            _crackEndTime = ans.endTime;
            _crackLevel = ans.roomLevel;
        }
    }
    
    /// <summary>
    /// Dialog callback, like moveToVillage and moveToBossraid below. Each closes the dialog with
    /// DEFAULT_CALLBACK, closes the game connection, and then moves to the character scene, the
    /// village or the boss raid menu respectively.
    /// </summary>
    public void moveToCharScene(DialogBackground temp)
    {
        DialogBackground.DEFAULT_CALLBACK(temp);		
        Network.Instance.GracefulClose();
        Instance.OpenCharScene();
    }
    
    public void moveToVillage(DialogBackground temp)
    {
        DialogBackground.DEFAULT_CALLBACK(temp);		
        
        Network.Instance.GracefulClose();
        StartCoroutine(Instance.GoToVillage());
    }
    
    public void moveToBossraid(DialogBackground temp)
    {
        DialogBackground.DEFAULT_CALLBACK(temp);		
        
        Network.Instance.GracefulClose();
        StartCoroutine(Instance.GoToBossRaid());
    }
    
    /// <summary>
    /// Dialog callback that leaves the current room and re-enters the village room on the same
    /// connection, without loading a scene.
    /// </summary>
    void reenterVillage(DialogBackground temp)
    {
        DialogBackground.DEFAULT_CALLBACK(temp);		
        // send exit, enter village
        
        Network.Instance.SendLeaveRoom();
        StartCoroutine(EnterVillageRoom(new RPCContext()));
    }
    
    /// <summary>
    /// Returns the player to the village. It leaves the room, reconnects to a dungeon-type server
    /// when the type or server changes, and enters the village room. It then reloads shop product
    /// info, stops auto control, and loads the frost village scene behind either the loading page
    /// or the spinner. Last, it places the local character and recalculates stats.
    /// </summary>
    public IEnumerator GoToVillage(string contentName = null, obritia.Common.ServerItem serverItem = null, bool showLoading = true)
    {
        _topContent = (contentName == null) ? string.Empty : contentName;
        
        // Previous room exit
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        bool serverTypeChanged = _gameServerType != obritia.Common.GameServerType.GAME_DUNGEON ? true : false;
        bool serverNoChanged   = serverItem != null ? true : false;
        if (serverTypeChanged || serverNoChanged)
        {
            RPCContext rpc = new RPCContext();
            
            Network.Instance.GracefulClose();
            if (serverTypeChanged)
            {
                Network.Instance.SetGameType(obritia.Common.GameServerType.GAME_DUNGEON);
            }
            
            if (serverNoChanged)
            {
                Network.Instance.ServerInfo = serverItem;
            }
        }
        
        // defaults
        JDConfig.Instance._levelIndex = 9;
        // JDConfig._sceneName is the scene loaded further down, while the bundle calls use a
        // literal name, so the two must keep naming the same scene.
        JDConfig.Instance._sceneName = "DA2_village_frost";
        JDConfig.Instance._roomType = RoomType.RTYPE_VILLAGE;
        
        // REAL work		
        {       
            RPCContext rpc = new RPCContext();        
            yield return StartCoroutine(EnterVillageRoom(rpc)); // 내부에서 connect()가 수행된다.

            // On failure EnterVillageRoom has already shown a dialog that leads to the character
            // scene. The village load is abandoned, and _gameServerType keeps its old value.
            if (RPCContext.RPCError.OK != rpc._errorCode || rpc._userErrorCode > 0)
            {
                yield break;
            }
        }
        _gameServerType = obritia.Common.GameServerType.GAME_DUNGEON;
        
        // Product info is cleared and then fetched twice, first the regular list and then the
        // avatar list, each filtered to the selected class by ProcessProductList.
        DiscountTicketTable.Instance.ClearProductInfo();
        yield return StartCoroutine(ProcessProductList(false, false));
        yield return StartCoroutine(ProcessProductList(false, true));
        
        TorchSpinner.Instance.ShowSpinner();
        RPCContext rpc2 = new RPCContext();
        TorchSpinner.Instance.ShowSpinner(false);
		
        Transform preLoadingPage = UnityUtil.FindChild(UIManager.instance.uiCameras[0].camera.transform, "PreLoadingPage");
        if (null != preLoadingPage)
        {
            preLoadingPage.gameObject.SetActive(true);
        }

        Transform localPC = ObjectManager.Instance.GetLocalPC();
        if (null != localPC)
        {
            TorchPCLocalController localPCController = localPC.GetComponent<TorchPCLocalController>();
            // Auto control is turned off before leaving the scene, and auto_setted is set true
            // only when auto control had been on.
            if(null != localPCController && localPCController.IsAutoControl())
            {
                localPCController.ToggleAutoControl(false);

                localPCController.auto_setted = true;
            }
        }

        // The boss raid context is destroyed on every village trip that reaches this point.
        BossRaidContext.DestroyInstance();
        
        // With showLoading, the loading page is shown and given the async operation to track.
        // Without it, only the spinner covers the load, and once the load completes the bundle and
        // unused assets are released and a GC pass runs.
        if (showLoading)
        {
            yield return StartCoroutine(TorchLoadingManager.Instance.ShowLoadingPage(false));
        }

        yield return StartCoroutine(AssetBundleManager.Instance.processLoadScene("DA2_village_frost"));

        AsyncOperation op = Application.LoadLevelAsync(JDConfig.Instance._sceneName);
        if (showLoading)
        {
            TorchLoadingManager.Instance.StartLoading(op, false);
        }
        else
        {
            TorchSpinner.Instance.ShowSpinner();
        }
        
        yield return op;
        if (!showLoading)
        {
            AssetBundleManager.Instance.unloadScene("DA2_village_frost");
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
            TorchSpinner.Instance.ShowSpinner(false);
        }
        
        // Character placement is skipped when the village was opened for the inventory UI.
        // needRestore false means any saved pose is not applied.
        if (TopContent != "UISTACK_INVEN")
        {
            PlaceLocalPCForVillage(false);
        }
        
        JDGameData.RecalculateAllStats();
    }

    /// <summary>
    /// Fetches the product list, or the avatar list when bAvatar is true. Each product whose
    /// classType is 0 or equals the selected character's class is stored in DiscountTicketTable.
    /// Example: with class 2 selected, products of class 0 and 2 are stored and class 3 is skipped.
    /// Transport errors and answer error codes are ignored, leaving the table as it was.
    /// </summary>
    IEnumerator ProcessProductList(bool viaLink, bool bAvatar)
    {
        uint currClassType = JDGameData.GetSelCharClassType();
            
        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_ProductListReq(rpc, viaLink, bAvatar));
        
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                ProductListAns ans = Network.Instance.Deserialize<ProductListAns>(rpc._ans);
                if (ans.errorCode != ErrorCode.CE_NONE)
                {
                    break;
                }
                foreach (ProductInfo product in ans.products)
                {
                    if (product.classType == 0 || product.classType == currClassType)
                    {
                        DiscountTicketTable.Instance.SetProductInfo(product);
                    }
                }
                break;
                
            case RPCContext.RPCError.SOCKET_ERROR:
            case RPCContext.RPCError.TIMEOUT:
            default:
                break;
        }
    }


    /// <summary>
    /// Fire-and-forget village room entry. The result context is not kept, so the caller cannot see
    /// the outcome.
    /// </summary>
    public void ProcessEnterVillageRoom()
    {
        RPCContext rpc = new RPCContext();
        StartCoroutine(Instance.EnterVillageRoom(rpc));
    } 

    #region Enter_VillageRoom
    /// <summary>
    /// Enters the village room on the current connection and copies the village answer into game
    /// data. Game errors and answer errors show a dialog that moves to the character scene. Timeout
    /// and socket errors show the connection-failed dialog with the same target. isReconnect is
    /// passed through to HandleEnterRoomAns.
    /// </summary>
    public IEnumerator EnterVillageRoom(RPCContext rpc, bool isReconnect = false)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        // Room number 0 with fast entry for RTYPE_VILLAGE. The fifth argument is true here and for
        // the other menu rooms, and false for the stage-like rooms.
        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, true, RoomType.RTYPE_VILLAGE, true, 0, null));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode > 0)
                {
                    ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode, moveToCharScene);
                    yield break;
                }
                
                EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
                if (ans.errorCode != ErrorCode.CE_NONE)
                {
                    // The answer's code is copied into the context, so callers that test
                    // _userErrorCode, such as GoToVillage and WarpToCrack, also stop.
                    rpc._userErrorCode = (uint)ans.errorCode;
                    ErrorDialog.ShowCommonError(ans.errorCode, moveToCharScene);
                    yield break;
                }
                
                Network.Instance.HandleEnterRoomAns(ans, isReconnect);
                // Village answer fields update mail, craft, reward, shop and event state in
                // JDGameData. The feature unlock levels arrive as unsigned values and are cast to
                // int into the JDConfig statics.
                PridaRix.JDGameData.SetDailyRewardInfo(ans.dailyContext, ans.returnContext);
                
                JDGameData.MailCount              = ans.villageContext.mailCount;
                JDGameData.NewCraft               = ans.villageContext.newCraft;
                JDGameData.AchivRewardCount       = ans.villageContext.achivRewardCount;
                JDGameData.MissionRewardCount     = ans.villageContext.missionRewardCount;
                JDGameData.NewProductCodes        = ans.villageContext.newProductCodes;
                JDGameData.NewAvatarProductCodes	= ans.villageContext.newAvatarCodes;
                JDGameData.HasShopEvent           = ans.villageContext.shopEvent;
                JDGameData.OpEvents               = ans.villageContext.opEvents;
                JDConfig.CRAFT_OPEN_LEVEL         = (int)ans.villageContext.craftOpenLevel;
                JDConfig.DAILYDUNGEON_OPEN_LEVEL  = (int)ans.villageContext.dailyDungeonOpenLevel;
                JDConfig.BOSSRAID_OPEN_LEVEL      = (int)ans.villageContext.bossRaidOpenLevel;
                JDConfig.COMMUNITY_CREATE_GUILD_LEVEL = (int)ans.villageContext.guildCreateLevel;
                JDConfig.DEATHMATCH_AI_OPEN_LEVEL = (int)ans.villageContext.dmAiOpenLevel;
                JDConfig.DEATHMATCH_PERSONAL_OPEN_LEVEL = (int)ans.villageContext.dmPersonalOpenLevel;
                JDConfig.DEATHMATCH_GUILD_OPEN_LEVEL    = (int)ans.villageContext.dmGuildOpenLevel;
                JDConfig.SKILL_HERO_OPEN_LEVEL    = (int)ans.villageContext.heroSkillOpenLevel;
                JDConfig.LABYRINTH_OPEN_LEVEL     = (int)ans.villageContext.labyrinthOpenLevel;
                
                // Rune, death match season and guild ladder data are refreshed from the same
                // answer, and hidden sales notices are cleared.
                RuneTable.Init(ans.villageContext.runeBreakMatCounts, ans.villageContext.runeUnequipGold);
                
                DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
                DeathMatchContext.Instance.SetGuildLadderInfo( ans.villageContext.dmGuildLadderOpen, ans.villageContext.dmGuildLadderRestTime, ans.villageContext.dmGuildLadderPointMultiplier );
                InGameSalesManager.Instance.ClearHiddenNoti();
                
                break;
                
            // Only TIMEOUT and SOCKET_ERROR are handled here. Any other transport code skips both
            // branches and still reaches the online-state send below.
            case RPCContext.RPCError.TIMEOUT:
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(moveToCharScene);
                yield break;
        }
        
        CommClient.Instance.SendSetOnlineStateReq();
    }
    #endregion
    
	/// <summary>
	/// Enters a tower battle at the given floor and loads its scene, guarded by
	/// _intower_enter_Transaction. tower_level is sent as the stage index and floor as the mode
	/// context. Each exit after the guard is taken hides the spinner and clears the guard.
	/// </summary>
	public IEnumerator ProcessStartTowerBattle(uint floor, uint tower_level)
    {
        if (_intower_enter_Transaction)
        {
		    yield break;
        }
        
		TorchSpinner.Instance.ShowSpinner();
        RPCContext rpc = new RPCContext();
        
	    _intower_enter_Transaction = true;
        yield return StartCoroutine(Instance.Process_EnterRoom(rpc, RoomType.RTYPE_TOWER_BATTLE, tower_level, 0, floor));
		TorchSpinner.Instance.ShowSpinner();

        if (RPCContext.RPCError.OK != rpc._errorCode)
        {
			if (true == ErrorDialog.CheckDefaultError(rpc._errorCode))
			{
				TorchSpinner.Instance.ShowSpinner(false);
				_intower_enter_Transaction = false;
			    yield break;
            }
        }
        
		// The floor is stored in TowerContext before the game-error check, so it holds the
		// requested floor even when entry fails.
		MonobehaviourSingleton<TowerContext>.Instance.floor = (int)floor;
        if (rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
			yield return StartCoroutine(EnterVillageRoom(new RPCContext(), false));
            ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
			
			TorchSpinner.Instance.ShowSpinner(false);
			_intower_enter_Transaction = false;
            yield break;
        }
        
        // created room
        EnterRoomAns ans = (EnterRoomAns)rpc.Data;		
        if (ans.stageContext != null)
        {
            foreach (ItemInfo itemInfo in ans.stageContext.items)
            {
                JDGameData.UpdateSelCharItem(itemInfo);
            }
        }
        
        // The gem balance is taken from the answer only when the guild tower has a gem cost and
        // restGem is non-zero. A restGem of 0 leaves the balance unchanged.
        if (GuildEmblemManager.Instance.guildTowerInfo.towerPlayGemCost > 0 && ans.restGem != 0 )
        {
            JDGameData.Gem = ans.restGem;
        }
        TopMenuController.UpdateStat();
        
		CampaignManager.Instance.Init();
                
		yield return StartCoroutine(EnterGameSceneAsync(false));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_intower_enter_Transaction = false;
	}
    
    /// <summary>
    /// Stage number last entered by GoToStage. Process_EndStage resets it to 0 when a success
    /// raises the highest available stage.
    /// </summary>
    uint _lastPlayedStageNo = 0;
    public uint LastPlayedStageNo { get { return _lastPlayedStageNo; } }
    
    public void ClearLastPlayedStageNo()
    {
        _lastPlayedStageNo = 0;
    }
    
    /// <summary>
    /// Enters a normal stage by index and loads it. A transport error is passed to
    /// CheckDefaultError, and the online state is still sent. A game error in the context sends the
    /// player to the character scene. An error inside the answer is handled by HandleEnterStageAns,
    /// whose dialog re-enters the village on close.
    /// </summary>
    public IEnumerator GoToStage(uint stageIndex, uint stageNo, obritia.Game.EnterRoomReq.StageContext context = null)
    {
        CampaignManager.Instance.Clear();
        
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        
        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, true, RoomType.RTYPE_STAGE, false, stageIndex, context));
        
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;		

        if (RPCContext.RPCError.OK != rpc._errorCode)
        {
			ErrorDialog.CheckDefaultError(rpc._errorCode);
        }
        else
        {
            if(rpc._userErrorCode > 0)
            {
                ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, moveToCharScene);
                yield break;
            }
            
            if(HandleEnterStageAns(Network.Instance.Deserialize<EnterRoomAns>(rpc._ans)))
            {
                // JDConfig and the last-played number are set only after the answer was applied.
                // stageNo is kept because Process_EndStage uses it to look up the stage record for
                // challenge rewards.
                JDConfig.Instance._levelIndex = stageIndex;
                JDConfig.Instance._stageNo    = stageNo;
                JDConfig.Instance._roomType   = RoomType.RTYPE_STAGE;
                _lastCompletedAchievements    = (int)PridaRix.JDGameData.AchivRewardCount;
                
                _lastPlayedStageNo = stageNo;
                yield return StartCoroutine(EnterGameSceneAsync(false));
            }
        }
        
        CommClient.Instance.SendSetOnlineStateReq();
    }
    
    /// <summary>
    /// Applies a stage entry answer. It updates the network room state, replaces stage items,
    /// energy and top-menu stats, initialises campaign state with the stage ticket and drop data,
    /// and sets the calculated character stats. On an error code it shows a dialog whose callback
    /// re-enters the village, and returns false. It reads stageContext whenever errorCode is
    /// CE_NONE, so a successful answer needs one.
    /// </summary>
    bool HandleEnterStageAns(EnterRoomAns ans)
    {
        if (ErrorCode.CE_NONE != ans.errorCode)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, reenterVillage);
            return false;
        }
        
        Network.Instance.HandleEnterRoomAns(ans);
        foreach (ItemInfo itemInfo in ans.stageContext.items)
        {
            JDGameData.UpdateSelCharItem(itemInfo);
        }
        
        JDGameData.Energy = ans.restEnergy;
        TopMenuController.UpdateStat();
        
        CampaignManager.Instance.Init(ans.stageContext.ticketId, ans.stageContext.dropData);
        
        JDGameData.CharStat.SetCalculatedStats(ans.stageContext.pcStats);
        
        return true;
    }
    
    /// <summary>
    /// Fire-and-forget entry into the death match menu room.
    /// </summary>
    public void ProcessEnterDeathMatchMenu()
    {
        RPCContext rpc = new RPCContext();
        StartCoroutine(Instance.EnterDeathMatchMenuRoom(rpc));
    }

    /// <summary>
    /// Enters the death match menu room on the current connection. Errors show a dialog whose
    /// callback goes back to the village, and CE_RANK_BATCH_IN_PROGRESS gets its own dialog with
    /// the remaining batch time. On success the answer is stored in rpc.Data and applied, and
    /// season, ladder and rank reward data are loaded into DeathMatchContext.
    /// </summary>
    public IEnumerator EnterDeathMatchMenuRoom(RPCContext rpc)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, true, RoomType.RTYPE_DEATHMATCH_MENU, true, 0, null));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode > 0)
                {
                    ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, onFailedToChangeScene);
                    yield break;
                }
                break;
                
            // Transport codes other than OK, TIMEOUT and SOCKET_ERROR fall through to
            // deserialisation.
            case RPCContext.RPCError.TIMEOUT:
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(onFailedToChangeScene);
                yield break;
        }
        
        EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.CE_NONE)
        {
            if (ans.errorCode == ErrorCode.CE_RANK_BATCH_IN_PROGRESS)
            {
				ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, onFailedToChangeScene);
            }
			else
			{
	            ErrorDialog.ShowCommonError(ans.errorCode, onFailedToChangeScene);
           	}
			// Copied into the context so GoToDeathMatch, which tests _userErrorCode, stops before
			// opening the scene.
			rpc._userErrorCode = (uint)ans.errorCode;
			yield break;
        }
        
        rpc.Data = ans;
        Network.Instance.HandleEnterRoomAns(ans);
		
        DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
		DeathMatchContext.Instance.SetRankRewards(ans.userRankReward, ans.guildRankReward, ans.seasonRankReward);
        CommClient.Instance.SendSetOnlineStateReq();
    }

    /// <summary>
    /// Same as EnterDeathMatchMenuRoom but for RTYPE_ONEONONE_MENU; GoToDeathMatch picks it for the
    /// DEATHMATCH_TAB_ONEONONE tab.
    /// </summary>
    public IEnumerator EnterDeathMatchSoloMenuRoom(RPCContext rpc)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, true, RoomType.RTYPE_ONEONONE_MENU, true, 0, null));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode > 0)
                {
                    ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, onFailedToChangeScene);
                    yield break;
                }
                break;
                
            case RPCContext.RPCError.TIMEOUT:
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(onFailedToChangeScene);
                yield break;
        }
        
        EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.CE_NONE)
        {
            if (ans.errorCode == ErrorCode.CE_RANK_BATCH_IN_PROGRESS)
            {
				ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, onFailedToChangeScene);
            }
			else
			{
	            ErrorDialog.ShowCommonError(ans.errorCode, onFailedToChangeScene);
           	}
			rpc._userErrorCode = (uint)ans.errorCode;
			yield break;
        }
        
        rpc.Data = ans;
        Network.Instance.HandleEnterRoomAns(ans);
		
        DeathMatchContext.Instance.Init(ans.deathMatchSeasonInfo, ans.deathMatchLadderRec);
		DeathMatchContext.Instance.SetRankRewards(ans.userRankReward, ans.guildRankReward, ans.seasonRankReward);
        CommClient.Instance.SendSetOnlineStateReq();
    }	

    /// <summary>
    /// Switches to the death match server type, enters a menu room and opens the death match scene
    /// with menuName as the top content. Unlike GoToVillage, it writes _gameServerType before the
    /// room entry, so the field reads GAME_DEATHMATCH even when the entry fails.
    /// </summary>
    public IEnumerator GoToDeathMatch(string menuName = null, ServerItem serverItem = null)
    {
        // Previous room exit
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        bool serverTypeChanged = _gameServerType != GameServerType.GAME_DEATHMATCH ? true : false;
        bool serverNoChanged   = serverItem != null ? true : false;
        if (serverTypeChanged || serverNoChanged)
        {            
            Network.Instance.GracefulClose();
            
            if (serverTypeChanged)
            {
                Network.Instance.SetGameType(GameServerType.GAME_DEATHMATCH);
            }
            
            if (serverNoChanged)
            {
                Network.Instance.ServerInfo = serverItem;
            }
        }
        
        _gameServerType = GameServerType.GAME_DEATHMATCH;
        
        RPCContext rpc = new RPCContext();
        
        // Only DEATHMATCH_TAB_ONEONONE uses the solo menu room. Any other name, including null,
        // uses the regular menu room; for example, DEATHMATCH_TAB_GUILD enters
        // RTYPE_DEATHMATCH_MENU.
        if( menuName != "DEATHMATCH_TAB_ONEONONE")
		{
            yield return StartCoroutine(EnterDeathMatchMenuRoom(rpc));
        }
		else
		{
			yield return StartCoroutine(EnterDeathMatchSoloMenuRoom(rpc));
		}	
		
        if (RPCContext.RPCError.OK != rpc._errorCode || rpc._userErrorCode > 0)
        {
            _topContent = string.Empty;
            yield break;
        }
        
        OpenDeathMatchScene(menuName == null ? string.Empty : menuName);
    }
    
    /// <summary>
    /// Loads the death match level synchronously after storing menuName in JDConfig._menuName and
    /// as the top content. It then asks Unity to unload unused assets and runs a GC pass. It does
    /// no networking itself, and its callers here enter the room first.
    /// </summary>
    public void OpenDeathMatchScene(string menuName = "deathmatch")
    {
        _gameServerType = GameServerType.GAME_DEATHMATCH;
        
        JDConfig.Instance._menuName = menuName;
        _topContent = menuName;
        
        Transform preLoadingPage = UnityUtil.FindChild(UIManager.instance.uiCameras[0].camera.transform, "PreLoadingPage");
        if (null != preLoadingPage)
        {
            preLoadingPage.gameObject.SetActive(true);
        }
        
        Application.LoadLevel("DA2_deathmatch");
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    
    /// <summary>
    /// Dialog callback for failed menu entries: closes the dialog and returns to the village.
    /// </summary>
    void onFailedToChangeScene(DialogBackground temp)
    {
        DialogBackground.DEFAULT_CALLBACK(temp);		
        StartCoroutine(Instance.GoToVillage());
    }
    
    /// <summary>
    /// Reports the end of the current stage and applies the rewards. The request uses
    /// JDConfig._levelIndex, so this must run while that field still holds the stage's index.
    /// Timeouts and socket errors offer a retry that reruns this whole coroutine with the same
    /// arguments. Game errors send the player to the character scene or back to the village.
    /// funcEndStage receives the answer only after all updates are applied.
    /// </summary>
    public IEnumerator Process_EndStage(
        EndStageReq.EndType endType, 
        uint rankGrade, 
        bool challengeCleared, 
        OnEndStage funcEndStage)
    {
        // Gold pick-up on the local character is switched off before the request; this step needs
        // a local character to exist.
        TorchPCLocalController localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        localPc.ActivatePickGold(false);
        
        RPCContext rpc = new RPCContext();
        
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        yield return StartCoroutine(Network.Instance.RPC_EndStageReq(rpc, 
                                                                     JDConfig.Instance._levelIndex, 
                                                                     endType, 
                                                                     rankGrade, 
                                                                     challengeCleared));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        
        // The retry delegate captures the original arguments, so a retry sends an identical
        // end-stage request.
        RetryProcess retryFunc = delegate()
        {
            return Process_EndStage(endType, rankGrade, challengeCleared, funcEndStage);
        };
        
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode > 0)
                {
                    ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, moveToCharScene);
                    yield break;
                }
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
            case RPCContext.RPCError.TIMEOUT:
                showRetryPopup(retryFunc);
                yield break;
            default:
                break;
        }
        
        
        EndStageAns ans = Network.Instance.Deserialize<EndStageAns>(rpc._ans);
        if(ans.errorCode != ErrorCode.CE_NONE)
        {
            ErrorDialog.ShowCommonError(ans.errorCode, reenterVillage);
            yield break;
        }
        
        // Loot whose itemType equals 900005 is credited to Gold by its stackCount; every other
        // item goes into the selected character's items.
        foreach (ItemInfo itemInfo in ans.lootItems)
        {
            if (itemInfo.itemType == 900005)
            {
                JDGameData.Gold += itemInfo.stackCount;
            }
            else
            {
                JDGameData.AddSelCharItem(itemInfo);
            }
        }
        
        
        // A challenge reward item also brings challengeRewardGold and marks the current stage
        // record as challenge-cleared. That record is looked up by JDConfig._stageNo and the
        // room's section type.
        if (ans.challengeRewardItem != null)
        {
            JDGameData.AddSelCharItem(ans.challengeRewardItem);
            JDGameData.Gold += ans.challengeRewardGold;
            StageInfo stage = JDGameData.GetSelCharStage(
                JDConfig.Instance._stageNo,
                (uint)Network.Instance._roomContext.sectionType_);		
            if (stage != null)
            {
                stage.challengeCleared = true;
            }
        }
        
        if (ans.updatedItems != null)
        {
            foreach (ItemInfo item in ans.updatedItems)
            {
                JDGameData.UpdateSelCharItem(item);
            }
        }
        
        // Skills learnt automatically and avatar items from the answer are written into the
        // selected character.
        foreach (SkillInfo skill in ans.autoLearnSkills)
        {
            JDGameData.SetSelCharSkill(skill);
        }
        
        foreach (ItemInfo item in ans.avatarItems)
        {
            JDGameData.UpdateSelCharItem(item);
        }
        
        JDGameData.SetSelCharStage(ans.stageInfo);
        
        if (endType == EndStageReq.EndType.ET_SUCCESS)
        {
            // The next stage is one past the finished stage, never below the current Stage and
            // never above AvailStage. Example: finishing stage 15 with Stage 15 and AvailStage 60
            // gives min(max(16, 15), 60) = 16. Replaying stage 3 with Stage 20 keeps 20.
            uint nextStage = (uint)Mathf.Min(
                Mathf.Max((int)ans.stageInfo.stageNo + 1, (int)JDGameData.Stage),
                (int)JDConfig.Instance.AvailStage);
                
            // Only when the highest stage rises is the last played number reset, and reaching
            // stage 16, 31 or 46 queues the matching theme banner.
            if (nextStage> JDGameData.Stage)
            {
                _lastPlayedStageNo = 0;
                switch (nextStage)
                {
                    case 16:
                        AddPendingBanner(PendingBannerType.PB_OPEN_THEME_2);
                        break;
                    case 31:
                        AddPendingBanner(PendingBannerType.PB_OPEN_THEME_3);
                        break;
                    case 46:
                        AddPendingBanner(PendingBannerType.PB_OPEN_THEME_4);
                        break;    
                    default:
                        break;
                }
            }
            
            JDGameData.Stage = nextStage;
        }
        
        if (funcEndStage != null)
        {
            funcEndStage(ans);
        }
    }
    
    /// <summary>
    /// Callback type that receives the EndStageAns after a successful end-stage.
    /// </summary>
    public delegate void OnEndStage(EndStageAns ans);
    
    /// <summary>
    /// Factory that builds a fresh coroutine for a retry. A new IEnumerator is needed because a
    /// finished iterator cannot be restarted.
    /// </summary>
    delegate IEnumerator RetryProcess();
    
    /// <summary>
    /// Shows a one-button error dialog with the localized error and sync-data-error texts. Pressing
    /// retry closes it and starts the coroutine returned by retryFunc. There is no cancel button,
    /// so the player can only retry.
    /// </summary>
    void showRetryPopup(RetryProcess retryFunc)
    {
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        db._TitleText.Text   = TorchStringTable.Instance.GetString("error");
        db._ContentText.Text = TorchStringTable.Instance.GetString("sync_data_error");
        
        db._ButtonInfos = new DialogBackground.ButtonInfo[1]
            {
                new DialogBackground.ButtonInfo(
            TorchStringTable.Instance.GetString("retry"), 
						string.Empty, true, 0)
            };
        
        db._Callback = delegate(DialogBackground temp) 
        {
            DialogBackground.DEFAULT_CALLBACK(db);
			
            StartCoroutine(retryFunc());
            
            return;
        };
        
        db.Apply();
        db.Show();
    }
    
    // ------------  Bossraid ---------
    
    public bool WarpToBossRaidRoom(uint serverNo, uint roomNo)
    {
        // Looks up a boss raid server by number and returns false if it is unknown. As with the
        // other warps, the server item is handed on only when its number differs from the current
        // connection's.
        ServerItem serverItem = LoginClient.Instance.GetGameServer(
            obritia.Common.GameServerType.GAME_BOSSRAID_SERVER,
            serverNo);
        
        if (serverItem == null)
        {
            return false;
        }
        
        bool serverChanged = serverNo > 0 && Network.Instance.ServerInfo.serverNo != serverNo ? true : false;
        StartCoroutine(WarpToBossRaidRoom(serverChanged ? serverItem : null, roomNo));		
        return true;
    }
    
    /// <summary>
    /// Moves into a boss raid room. It switches to the boss raid server type and server when
    /// needed, and enters the boss raid menu and scene through GoToBossRaid. It then enters the
    /// room by number and fills BossRaidContext with the boss, players and game options from the
    /// answer.
    /// </summary>
    IEnumerator WarpToBossRaidRoom(ServerItem serverItem, uint roomNo)
    {
        _topContent = string.Empty;
        
        // 1. Previous room exit
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        // 2. Direct-server or normal-server?
        bool serverTypeChanged = _gameServerType != obritia.Common.GameServerType.GAME_BOSSRAID_SERVER ? true : false;
        bool serverNoChanged = serverItem != null ? true : false;
        if (serverTypeChanged || serverNoChanged)
        {
            RPCContext rpc = new RPCContext();
            
            Network.Instance.GracefulClose();
            if (serverTypeChanged)
            {
                Network.Instance.SetGameType(obritia.Common.GameServerType.GAME_BOSSRAID_SERVER);
            }
            
            if (serverNoChanged)
            {
                Network.Instance.ServerInfo = serverItem;
            }
        }
        
        Transform preLoadingPage = UnityUtil.FindChild(UIManager.instance.uiCameras[0].camera.transform, "PreLoadingPage");
        if (null != preLoadingPage)
        {
            preLoadingPage.gameObject.SetActiveRecursively(true);
        }
        
        RPCContext rpc2 = new RPCContext();
        
        yield return StartCoroutine(GoToBossRaid(null, serverItem));
        if (RPCContext.RPCError.OK != rpc2._errorCode || rpc2._userErrorCode > 0)
        {
            _topContent = string.Empty;
            yield break;
        }	
        
        _gameServerType = obritia.Common.GameServerType.GAME_BOSSRAID_SERVER;
        
        yield return null;
        
        rpc2 = new RPCContext();
        yield return StartCoroutine(Process_EnterRoom(rpc2, RoomType.RTYPE_BOSSRAID, 0, roomNo));
        
        if (RPCContext.RPCError.OK != rpc2._errorCode || rpc2._userErrorCode > 0)
        {
            _topContent = string.Empty;
            
            if (RPCContext.RPCError.OK != rpc2._errorCode)
            {
                _topContent = string.Empty;
                
                ErrorDialog.ShowConnectionFailed(delegate(DialogBackground a) { StartCoroutine(GoToVillage()); return; });
                yield break;				
            }
            
            // User error 1034 gets the not-enough-stone dialog quoting
            // PriceTable.BossRaidAwakenEnterCost instead of the generic error dialog. Both dialogs
            // go back to the village.
            if (rpc2._userErrorCode == 1034)
            {
                ErrorDialog.ShowNotEnoughStoneError(
                    PriceTable.BossRaidAwakenEnterCost,
                    delegate(DialogBackground db) 
                    {
                        DialogBackground.DEFAULT_CALLBACK(db);
                        StartCoroutine(GoToVillage());
                        return;
                    });
                yield break;
            }
            
            if (rpc2._userErrorCode > 0)
            {
                _topContent = string.Empty;                    
                ErrorDialog.ShowCommonError(
                    (ErrorCode)rpc2._userErrorCode, 
                    delegate(DialogBackground db) 
                    {
                        DialogBackground.DEFAULT_CALLBACK(db);
                        StartCoroutine(GoToVillage());
                        return;
                    }, 
                    null);
                yield break;
            }
        }
        
        yield return null;
        
        
        // The boss is chosen by the answer's stage index, players are registered by object id, and
        // each option is applied by name and value.
        EnterRoomAns ans = (EnterRoomAns)rpc2.Data;
        BossRaidContext.Instance.SetCurBossByStageIndex(ans.stageIndex);
        BossRaidRoomController.ShowBossRaidRoom();

        foreach (obritia.Game.CharacterTotalInfo player in ans.players)
        {
            BossRaidContext.Instance.AddPlayer(player.instanceInfo.objectId);
        }
        
        foreach (obritia.Game.ChangeOptionReq.OptionInfo option in ans.options)
        {
            BossRaidContext.Instance.SetGameOption(option.opName, option.val);
        }
    }

    /// <summary>
    /// Switches the connection to the boss raid server type and enters the boss raid menu room. It
    /// then initialises BossRaidContext with raid info and rank rewards and opens the boss raid
    /// scene with menuName as the top content. _gameServerType is set before the room entry. The
    /// error dialogs shown here lead back to the village.
    /// </summary>
    public IEnumerator GoToBossRaid(string menuName = "UISTACK_BOSSRAID", ServerItem serverItem = null)
    {                
        // Previous room exit
        if(Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        bool serverTypeChanged = _gameServerType != obritia.Common.GameServerType.GAME_BOSSRAID_SERVER ? true : false;
        bool serverNoChanged   = serverItem != null ? true : false;
        if (serverTypeChanged || serverNoChanged)
        {
            Network.Instance.GracefulClose();
            if (serverTypeChanged)
            {
                Network.Instance.SetGameType(obritia.Common.GameServerType.GAME_BOSSRAID_SERVER);
            }
            
            if (serverNoChanged)
            {
                Network.Instance.ServerInfo = serverItem;
            }
        }
        
        _gameServerType = obritia.Common.GameServerType.GAME_BOSSRAID_SERVER;
        
        RPCContext rpc  = new RPCContext();
        
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, true, RoomType.RTYPE_BOSSRAID_MENU, true, 0, null));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode > 0)
                {
                    ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, onFailedToChangeScene);
                    yield break;
                }
                break;
                
            case RPCContext.RPCError.TIMEOUT:
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(onFailedToChangeScene);
                yield break;
        }
        
        EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.CE_NONE)
        {
            if (ans.errorCode == ErrorCode.CE_RANK_BATCH_IN_PROGRESS)
            {
                ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, onFailedToChangeScene);
            }
            else
            {
                ErrorDialog.ShowCommonError(ans.errorCode, onFailedToChangeScene);
            }
            yield break;
        }
        
        Network.Instance.HandleEnterRoomAns(ans);
        BossRaidContext.Instance.Init(ans.bossRaidInfo, ans.userRankReward, ans.guildRankReward);
        
        CommClient.Instance.SendSetOnlineStateReq();
        
        OpenBossRaidScene(menuName == null ? string.Empty : menuName);
    }
    
    /// <summary>
    /// Re-enters the boss raid menu room on the current connection and applies the answer to the
    /// network state only. No server switch, BossRaidContext init or scene load happens.
    /// </summary>
    public IEnumerator Process_ReenterBossraid()
    {
        RPCContext rpc  = new RPCContext();
        
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();
        yield return StartCoroutine(Network.Instance.RPC_EnterRoomReq(rpc, 0, true, RoomType.RTYPE_BOSSRAID_MENU, true, 0, null));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;
        
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode > 0)
                {
                    ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode, onFailedToChangeScene);
                    yield break;
                }
                break;
                
            case RPCContext.RPCError.TIMEOUT:
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(onFailedToChangeScene);
                yield break;
        }
        
        EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.CE_NONE)
        {
            if (ans.errorCode == ErrorCode.CE_RANK_BATCH_IN_PROGRESS)
            {
                ErrorDialog.ShowRankBatchError(ans.rankBatchRestTime, onFailedToChangeScene);
            }
            else
            {
                ErrorDialog.ShowCommonError(ans.errorCode, onFailedToChangeScene);
            }
            yield break;
        }
        
        Network.Instance.HandleEnterRoomAns(ans);
    }    
    
    
    /// <summary>
    /// Loads the boss raid level synchronously after setting the server type, menu name, top
    /// content and menu phase, then frees unused assets and runs a GC pass. Like
    /// OpenDeathMatchScene, it does no networking.
    /// </summary>
    public void OpenBossRaidScene(string menuName = "UISTACK_BOSSRAID")
    {
        _gameServerType = obritia.Common.GameServerType.GAME_BOSSRAID_SERVER;		
        JDConfig.Instance._menuName = menuName;
        _topContent = menuName;
        JDConfig.Instance.SetMenuPhase(true, true);

        Application.LoadLevel("DA2_bossraid");
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    
    /// <summary>
    /// Loads the game scene for JDConfig._levelIndex. The stage table gives the scene name, the
    /// common game scene is opened as a single scene through OpenSceneAsync, and the stage scene is
    /// then loaded additively on top of it. The coroutine ends once loading is handed to
    /// TorchLoadingManager, not when the stage scene is ready. A missing stage record stops it
    /// before any change; a null scene name stops it after the top content was cleared.
    /// </summary>
    public IEnumerator EnterGameSceneAsync(bool useDefaultGameType = true)
    {
        obritia.Client.TableStageData.Record stageContext = 
            StageTable.Instance.GetStageContextByStageIndex(JDConfig.Instance._levelIndex);
		
		if (null == stageContext ) 
			yield break;
        
        ClearTopContent();
        
        string sceneName = stageContext.sceneName;
        if (sceneName == null)
        {
            yield break;
        }
        
        JDConfig.Instance._sceneName = sceneName;
        // With useDefaultGameType, the room type comes from the first entry of the stage's
        // stageTypes. Callers that already set a room type pass false.
        if (useDefaultGameType)
        {
            JDConfig.Instance._roomType   = (RoomType)stageContext.stageTypes[0]; 
        }
        
        yield return StartCoroutine(TorchLoadingManager.Instance.ShowLoadingPage(false));
        yield return StartCoroutine(SceneManager.Instance.OpenSceneAsync("JawDropper_GameCommon"));
        
        yield return StartCoroutine(AssetBundleManager.Instance.processLoadScene(sceneName));
        
        AsyncOperation op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        TorchLoadingManager.Instance.StartLoading(op, false);
    }
    
    /// <summary>
    /// Folds boss raid level indices onto two base stages before loading: 902 to 921 become 902,
    /// 922 to 931 become 922, and anything else is used as is. Example: 915 loads stage 902, 925
    /// loads 922, and 932 is unchanged.
    /// </summary>
    public IEnumerator EnterBossRaidScene()
    {
        if (JDConfig.Instance._levelIndex >= 902 && JDConfig.Instance._levelIndex < 922)
        {
            JDConfig.Instance._levelIndex = 902;
        }
        else if (JDConfig.Instance._levelIndex >= 922 && JDConfig.Instance._levelIndex < 932)
        {
            JDConfig.Instance._levelIndex = 922;
        }
		
        yield return StartCoroutine(EnterGameSceneAsync(false));
    }
    
    /// <summary>
    /// Equips charData on the local character, or on localPC when one is given. Nothing happens
    /// when charData is null or the character has no TorchPCLocalController.
    /// </summary>
    public static void EquipAllParts(JDSaveData_v1.PerCharData charData, Transform localPC = null)
    {
        if (localPC == null)
        {
            localPC = ObjectManager.Instance.GetLocalPC();
        }
        
        if (charData != null)
        {
            TorchPCLocalController pcController = localPC.GetComponent<TorchPCLocalController>();
            if (pcController != null)
            {
                pcController.EquipAllParts(charData);
            }
        }
    }

    /// <summary>
    /// Replaces any existing local character with a new one of objectType at the origin, keeping
    /// the local object id. The first Light found among its children is disabled, the object
    /// survives scene loads, and EquipAllParts(null) is called on its controller.
    /// </summary>
    public static Transform CreateLocalPC(uint objectType)
    {
        ObjectManager objectManager = ObjectManager.Instance;
        
        Transform pc = objectManager.GetLocalPC();
        if (pc != null)
        {
            objectManager.DestroyLocalPC();
        }
        
        pc = objectManager.SpawnLocalPC(objectType, objectManager.GetLocalPCObjectId(), Vector3.zero, Quaternion.identity);

        Light l = pc.GetComponentInChildren<Light>();
        if (l != null)
        {
            l.enabled = false;
        }
        
        DontDestroyOnLoad(pc.gameObject);

        // Equip all parts
        TorchPCLocalController pcController = pc.GetComponent<TorchPCLocalController>();
        if (pcController != null)
        {
            pcController.EquipAllParts(null);
        }
        
        return pc;
    }

    /// <summary>
    /// Moves the character layer between the main camera and the first UI camera. Example with
    /// layerMask 0b100 in the main scene: a main-camera mask of 0b011 becomes 0b111, and a
    /// UI-camera mask of 0b101 becomes 0b001. The other case does the reverse.
    /// </summary>
    static void changePCDrawingCamera(bool isMainScene)
    {
        int layerMask = TorchCharacterController.charPCLayerMask;
        if (isMainScene)
        {
            Camera.main.cullingMask |= layerMask;
            UIManager.instance.uiCameras[0].camera.cullingMask &= ~layerMask;
        }
        else
        {
            Camera.main.cullingMask &= ~layerMask;
            UIManager.instance.uiCameras[0].camera.cullingMask |= layerMask;
        }
    }

    // in UI
    public static void PlaceSimulatedPCForUI(Transform placeholder, Transform simPC, bool isAvatar = false)
    {
        // Shows a simulated character in the UI: the UI camera draws the character layer, and
        // IsStopPlaying is set. Without a placeholder, the character is detached and parked at z
        // -1000 with unit scale. Otherwise it is parented to the placeholder, turned 180 degrees,
        // scaled per race, and given weapon and legend effects, a rim light and the nidle
        // animation.
        changePCDrawingCamera(false);
        JDConfig.Instance.IsStopPlaying = true;

        if (placeholder == null)
        {
            simPC.parent = null;
            simPC.localPosition = new Vector3(0, 0, 
                                              -1000);
            simPC.localScale = Vector3.one;
        }
        else
        {
            simPC.parent = placeholder;
            simPC.localPosition = Vector3.zero;
            simPC.localRotation = Quaternion.Euler(0, 180, 0);
            simPC.localScale = Vector3.one; 
            
            enableMainCharLight(false);
            
            TorchPCSimulatedController controller = simPC.GetComponent<TorchPCSimulatedController>();
            if (controller != null)
            {
                simPC.localScale = getInvenAttackPCScale(controller.GetObjectType());

                // In PVP, boss raid or crack with a visible avatar weapon, only the elemental
                // effect is hidden and the weapon effect is left as it is; otherwise both effects
                // are switched on.
                if (controller.IsAvatarWeaponVisible() && (JDConfig.Instance.IsPVP() || JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsCrack()))
                {
                    controller.ShowWeaponElementalEffect(false);
                }
                else
                {
                    controller.ShowWeaponEffect(true);
                    controller.ShowWeaponElementalEffect(true);
                }
         
                controller.ApplyLegendSetItemEffect(true);
                controller.SetRimLightConfig(Color.black, 1.0f, 0.0f);

                controller.SetMove(simPC.transform.position);
                controller.PlayNIdle();
            }            
        }
    }
    
    /// <summary>
    /// Records the local character's parent, world position, world rotation and local scale once.
    /// It returns the character, or null, whether or not it saved. A second call before
    /// restoreCharPos keeps the first pose.
    /// </summary>
    protected Transform saveCharPos()
    {
        Transform pc = ObjectManager.Instance.GetLocalPC();
        if (!_charPosSaved && pc)
        {
            _charPosSaved   = true;
            _prevCharParent = pc.parent;
            _prevCharPos    = pc.position;
            _prevCharRot    = pc.rotation;
            _prevCharScale  = pc.localScale;
        }
        return pc;
    }
    
    /// <summary>
    /// Puts the saved pose back and clears the saved flag, or returns false with no change when
    /// there is no local character or nothing saved. The parent is set before the world position
    /// and rotation, so reparenting does not shift the restored world pose, and the saved local
    /// scale belongs to that same parent.
    /// </summary>
    protected bool restoreCharPos()
    {
        Transform pc = ObjectManager.Instance.GetLocalPC();
        if (pc && _charPosSaved)
        {
            pc.parent   = _prevCharParent;
            pc.position = _prevCharPos;
            pc.rotation = _prevCharRot;
            pc.localScale = _prevCharScale;
            _charPosSaved = false;
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Toggles each light on a direct child of the main camera whose culling mask shares any bit
    /// with the character layer mask. Other lights and deeper children are left alone.
    /// </summary>
    public static void enableMainCharLight(bool enable)
    {
        for (int j=0; j<Camera.main.transform.childCount; ++j)
        {
            Light light = Camera.main.transform.GetChild(j).GetComponent<Light>();
            if(null != light)
            {
                if ((light.cullingMask & TorchCharacterController.charPCLayerMask) != 0)
                {
                    light.enabled = enable;
                }
                    
            }
        }
    }

    /// <summary>
    /// Per-race display scale for the inventory view: warrior 1.1, kunoichi and shaman 1.2, every
    /// other race 1. Example: a shaman placed in a placeholder gets a local scale of (1.2, 1.2,
    /// 1.2).
    /// </summary>
    public static Vector3 getInvenAttackPCScale(TorchRaceContext.eRaceID raceID)
    {
        Vector3 localScale;
        switch (raceID)
        {
            case TorchRaceContext.eRaceID.e_Warrior:
                localScale =  Vector3.one * 1.1f;        
                break;
            case TorchRaceContext.eRaceID.e_Kunoichi:
            case TorchRaceContext.eRaceID.e_Shaman:
                localScale =  Vector3.one * 1.2f;        
                break;
            default:
                localScale =  Vector3.one;
                break;
        }
		
        return localScale;
    }
    
    // in World
    public static void PlaceLocalPCForUI(Transform placeholder = null, bool isAvatar = false)
    {
        // Moves the real local character into a UI view. Its pose is saved first for
        // PlaceLocalPCForVillage to restore, IsStopPlaying is set, and the character layer is
        // switched to the UI camera at the end. A null placeholder, or the DonDestoryObjectManager
        // transform, parks the character detached at (-1000, 0, -1000) with its effects off.
        SceneManager sm = SceneManager.Instance;
        if (sm == null)
        {
            return;
        }
        
        Transform pc = sm.saveCharPos(); 
        JDConfig.Instance.IsStopPlaying = true;
        
        if (pc == null)
        {
            return;
        }
        
        TorchPCLocalController localController = pc.GetComponent<TorchPCLocalController>();
        if (placeholder == null || placeholder == DonDestoryObjectManager.Instance.transform)
        {
            pc.parent = null;
            pc.localPosition = new Vector3(-1000, 0,
                                           -1000);
            pc.localScale = Vector3.one;
            
            if (localController != null)
            {
                localController.ShowWeaponEffect(false);
                localController.ShowWeaponElementalEffect(false);
                localController.ApplyLegendSetItemEffect(false);
                
                localController.PlayIdle();
            }
        }
        else
        {
            pc.parent = placeholder;
            pc.localPosition = Vector3.zero;
            pc.localRotation = Quaternion.Euler(0, 180, 0);
            pc.localScale = Vector3.one; 
            
            if (localController != null)
            {
                enableMainCharLight(false);
                {
                    pc.localScale = getInvenAttackPCScale(localController.GetObjectType());

                    if (localController.IsAvatarWeaponVisible() && 
                        (JDConfig.Instance.IsPVP() || 
                        JDConfig.Instance.IsBossRaid() || 
                        JDConfig.Instance.IsCrack()))
                    {
                        localController.ShowWeaponElementalEffect(false);
                    }
                    else
                    {
                        localController.ShowWeaponEffect(true);
                        localController.ShowWeaponElementalEffect(true);
                    }
               
                    localController.ApplyLegendSetItemEffect(true);
                    localController.SetRimLightConfig(Color.black, 1.0f, 0.0f);
                    
                    // Avatar views play av_idle, and other views play nidle.
                    if (isAvatar)
                    {
                        localController.PlayIdle("av_idle");
                    }
                    else
                    {
                        localController.PlayIdle("nidle");
                    }
                }
            }
        }
        
        // Change camera
        changePCDrawingCamera(false);
    }
	
    
    // in World
    public static void PlaceLocalPCForVillage(bool needRestore = true)
    {
        // Returns the local character to world play. It clears IsStopPlaying, optionally restores
        // the saved pose, and turns the main-camera character lights on. It applies the level's
        // rim setting when a ProtoLevelSceneHandler exists, hides weapon and legend effects,
        // re-enables the collider, resets body colour and plays idle. Last, it gives the character
        // layer back to the main camera.
        SceneManager sm = SceneManager.Instance;
        if (sm == null)
        {
            return;
        }
        
        JDConfig.Instance.IsStopPlaying = false;
        
        Transform pc = ObjectManager.Instance.GetLocalPC();
        if (pc != null)
        {
            TorchPCLocalController localController = pc.GetComponent<TorchPCLocalController>();
            // The restore result is not used. With needRestore false the saved pose stays saved,
            // so the next saveCharPos keeps that older pose.
            if (needRestore && !sm.restoreCharPos())
            {
            }
            
            if (localController != null)
            {
                enableMainCharLight(true);
                if (ProtoLevelSceneHandler.Instance != null)
                {
                    localController.ApplyLevelRimSetting(ProtoLevelSceneHandler.Instance._lightSetting);
                }
                localController.ShowWeaponEffect(false);
                localController.ApplyLegendSetItemEffect(false);
                localController.gameObject.GetComponent<Collider>().enabled = true;
                localController.ResetBodyColor();
                
                localController.PlayIdle(null);
            }
        
            changePCDrawingCamera(true);
        }
        
    }
}
