/*
 * Prepares a level scene and puts the local player into it. Awake activates the child of
 * "LevelRoot" whose numeric name matches JDConfig's level index, picks a light setting for the
 * platform, and either registers fixed intro mob stats or creates drop item pools. The Start
 * coroutine scans the A* graph, waits for a main camera, builds mob pools outside the village, and
 * calls Init if _autoStart is set. Init places the local player, offline at "starting_point" or
 * through Network when the server controls the room, and then sets audio, the random seed and
 * auto-play. The _awaken and _initialized flags make Awake and Init safe to call more than once,
 * and Init runs Awake itself if Unity has not yet done so.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Game;
using obritia.Common;

public class ProtoLevelSceneHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it refers to the handler that awoke most recently.
    /// </summary>
    public static ProtoLevelSceneHandler Instance = null;


    /// <summary>
    /// Level chosen by EnableSelectedLevel. It is null when the scene has no LevelRoot or no
    /// child's name matches the level index. CreateAdditionalMobPool_InLevelTrigger,
    /// CollectMobDatas, Process_ApplyIntroSetting and the PVP branch of StartNetworkPlay all read
    /// it, so they expect a level to have been found.
    /// </summary>
    [HideInInspector]
    public TorchLevelConfig _levelConfig;

    /// <summary>
    /// Filled by setLightSettingForTargetPlatform during level selection; it stays null if no
    /// setting fits the platform.
    /// </summary>
    [HideInInspector]
    public TorchLightSetting _lightSetting;

    /// <summary>
    /// Awake can run twice, once from Unity and once from Init, and this flag makes the second run
    /// return at once.
    /// </summary>
    private bool _awaken = false;

    private bool _initialized = false;

    /// <summary>
    /// When false, Start still builds mob pools but stops there, and other code has to call Init.
    /// </summary>
    public bool _autoStart = true;

    void Awake()
    {
        if (_awaken)
        {
            return;
        }


        // Before the intro has been played, JDConfig is switched to level 1 of the intro scene.
        // This happens before EnableSelectedLevel, so the child named "1" is the one activated.
        if (!PridaRix.JDGameData.IntroPlayed)
        {
            JDConfig.Instance._levelIndex = 1;
            JDConfig.Instance._sceneName = "DA2_level_intro";
            JDConfig.Instance._roomType = obritia.Game.RoomType.RDUNGEON;
        }

        Instance = this;
        _levelConfig = EnableSelectedLevel();
        // Waypoint flags are cleared on every load, so a reused config does not begin with
        // waypoints already marked as reached.
        TorchLevelConfig.TorchAvatarWayPoint[] ws = (null != _levelConfig) ? _levelConfig._wayPointsList : null;
        if (null != ws)
        {
            foreach (TorchLevelConfig.TorchAvatarWayPoint w in ws)
            {
                w._isReached = false;
            }
        }

        JDConfig.Instance.SetMenuPhase(false);

        TorchRaceContext.Instance.UnloadAllPrefab(true);

        // The intro scene gets its mob stats from AddIntroMob instead of the server, and each call
        // adds one MobTable entry at the given level.
        if (JDConfig.Instance.IsIntro())
        {
            this.AddIntroMob(TorchRaceContext.eRaceID.e_Orc_Sword, 27);
            this.AddIntroMob(TorchRaceContext.eRaceID.e_Orc_Archer, 20);
            this.AddIntroMob(TorchRaceContext.eRaceID.e_Ladder, 15);
            this.AddIntroMob(TorchRaceContext.eRaceID.e_IntroDoubleDragon, 36);
        }
        else
        {
            PreLoadDropItems();

            Transform localPlayerTr = ObjectManager.Instance.GetLocalPC();
        }

        RenderSettings.fog = true;

        AudioManager.Instance.ApplySettings();

        _awaken = true;
    }


    /// <summary>
    /// Shows the spinner for the length of the RPC and hides it before checking the result, so it
    /// goes away on both success and failure. A transport error shows the default error dialog and
    /// ends the coroutine; otherwise the deserialized answer goes to HandleTestGetMobData.
    /// </summary>
    IEnumerator Process_TestGetMobData(uint stageIndex, List<TestGetMobDataReq.MobData> mobDatas)
    {
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();

        yield return StartCoroutine(Network.Instance.RPC_TestGetMobDataReq(rpc, stageIndex, mobDatas));

        TorchSpinner.Instance.ShowSpinner(false);

        RPCContext.RPCError error = rpc._errorCode;
        if (RPCContext.RPCError.NONE != error)
        {
            ErrorDialog.CheckDefaultError(rpc._errorCode);
            yield break;
        }

        TestGetMobDataAns ans = Network.Instance.Deserialize<TestGetMobDataAns>(rpc._ans);
        this.HandleTestGetMobData(ans);
    }

    /// <summary>
    /// The answer has its own errorCode apart from the RPC error. Only when it is NONE is every
    /// returned MobInfo added to MobTable.
    /// </summary>
    private void HandleTestGetMobData(TestGetMobDataAns ans)
    {
        if (ans.errorCode != ErrorCode.NONE)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            return;
        }

        foreach (MobInfo mobInfo in ans.mobInfos)
        {
            MobTable.Instance.AddMobInfo(mobInfo);
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Checks the settings in hierarchy order. The first platform-only match returns at once, and
    /// among "All" entries the last one seen is kept. For example, [All A, IOS_Only B, Android_Only
    /// C] gives C on Android, B on iOS and A in any other player; with no match the field ends up
    /// null.
    /// </summary>
    void setLightSettingForTargetPlatform(GameObject levelRoot)
    {
        TorchLightSetting[] settings = levelRoot.GetComponentsInChildren<TorchLightSetting>();
        bool isAndroid = (Application.platform == RuntimePlatform.Android);
        bool isIOS = (Application.platform == RuntimePlatform.IPhonePlayer);
        TorchLightSetting defaultSetting = null;
        foreach (TorchLightSetting setting in settings)
        {
            if (isAndroid && setting._lightTargetPlatform == TorchLightSetting.TargetPlatform.Android_Only)
            {
                _lightSetting = setting;
                return;
            }
            if (isIOS && setting._lightTargetPlatform == TorchLightSetting.TargetPlatform.IOS_Only)
            {
                _lightSetting = setting;
                return;
            }
            if (setting._lightTargetPlatform == TorchLightSetting.TargetPlatform.All)
            {
                defaultSetting = setting;
            }
        }
        _lightSetting = defaultSetting;
        return;
    }

    TorchLevelConfig EnableSelectedLevel()
    {
        // Returns null when the scene has no LevelRoot, and Awake then skips the waypoint reset
        // for that null result.
        GameObject levelRoot = GameObject.Find("LevelRoot");
        if (null == levelRoot)
            return null;

        // The light setting is chosen from the whole LevelRoot before children are destroyed, so
        // settings under level children that are about to be removed are still candidates.
        setLightSettingForTargetPlatform(levelRoot);
        TorchLevelConfig selectedLevel = null;

        // For children "common", "1", "2" and "props" with level index 2: "common" is activated,
        // "1" is destroyed, "2" is selected and activated, and "props" is deactivated. Only the
        // first matching config is selected.
        int count = levelRoot.transform.childCount;


        for (int i = 0; i < count; ++i)
        {
            Transform levelTr = levelRoot.transform.GetChild(i);
            if (levelTr.name == "common")
            {
                levelTr.gameObject.SetActive(true);
                continue;
            }
            TorchLevelConfig levelConfig = levelTr.GetComponent<TorchLevelConfig>();
            if (null == selectedLevel && null != levelConfig)
            {
                // UInt32.Parse throws when a config object's name is not a plain unsigned number.
                // Names are only parsed until a level has been selected.
                uint id = UInt32.Parse(levelConfig.name);
                if (id == JDConfig.Instance._levelIndex)
                {
                    selectedLevel = levelConfig;
                    levelTr.gameObject.SetActive(true);
                    continue;
                }
            }
            if (null != levelConfig)
            {
                // Children with a config that was not selected are destroyed, while children
                // without a config are only deactivated.
                GameObject.Destroy(levelTr.gameObject, 0);
                continue;
            }
            levelTr.gameObject.SetActive(false);

        }
        return selectedLevel;
    }

    /// <summary>
    /// Limits A* logging to errors and rescans the graph. It does nothing when no AstarPath is
    /// active.
    /// </summary>
    void CheckAstarScan()
    {
        if (null != AstarPath.active)
        {
            AstarPath.active.logPathResults = PathLog.OnlyErrors;
            Debug.Log("AstarPath.active.Scan");
            AstarPath.active.Scan();
        }
    }
    /// <summary>
    /// Returns the first TorchLevelConfig under LevelRoot whose GameObject is active, or null when
    /// there is no LevelRoot or no such config.
    /// </summary>
    TorchLevelConfig GetEnabledLevel()
    {
        GameObject levelRoot = GameObject.Find("LevelRoot");
        if (null == levelRoot)
            return null;
        TorchLevelConfig[] levels = levelRoot.GetComponentsInChildren<TorchLevelConfig>();
        foreach (TorchLevelConfig level in levels)
        {
            if (level.gameObject.active)
            {
                return level;
            }
        }
        return null;
    }

    IEnumerator Start()
    {
        // The scan runs before the first yield, in the same frame that Start begins.
        CheckAstarScan();

        // Waits one frame at a time until a main camera exists, because StartNetworkPlay reads
        // Camera.main in PVP rooms.
        while (null == Camera.main)
        {
            yield return null;
        }

        if( !JDConfig.Instance.IsVillage() )
        {
            // The village builds no mob pools. Init waits for this coroutine to finish.
            yield return StartCoroutine(this.Process_PreLoadMobs());
        }

        if (_autoStart)
        {
            this.Init();
        }
    }

    /// <summary>
    /// Collects each distinct mobIndex from the room context. For every race without a pool it
    /// loads the prefab from its asset bundle and creates a pool of size 1. Afterwards it unloads
    /// the bundles with Unload(false), which keeps assets already loaded, such as the pooled
    /// prefabs, and releases only the bundle data.
    /// </summary>
    IEnumerator Process_PreLoadMobs()
    {
        List<uint> mobTypes = new List<uint>();
        foreach (MobInfo mobInfo in Network.Instance._roomContext.mobInfos_)
        {
            if (false == mobTypes.Contains(mobInfo.mobIndex))
            {
                mobTypes.Add(mobInfo.mobIndex);
            }
        }

        List<AssetBundleManager.AssetBundleRef> assetBundlesToRelease = new List<AssetBundleManager.AssetBundleRef>();
        foreach (uint mobIndex in mobTypes)
        {
            TorchRaceContext.eRaceID mobRace = (TorchRaceContext.eRaceID)mobIndex;
            GameObjectPool pool = GameObjectPoolManager.Instance.GetMobPool(mobRace);
            if (null == pool)
            {
                AssetBundleManager.ObjectBundle objBundle = new AssetBundleManager.ObjectBundle();
                yield return StartCoroutine(AssetBundleManager.Instance.processGetMobPrefab(mobRace, objBundle, false));
                // If a race's prefab cannot be loaded, that race gets no pool and no bundle is
                // recorded for release.
                if (null == objBundle.prefab)
                    continue;
                assetBundlesToRelease.Add(objBundle.abr);
                GameObjectPoolManager.Instance.CreateMobPool(mobRace, objBundle.prefab, 1);
            }
        }
        foreach (AssetBundleManager.AssetBundleRef abr in assetBundlesToRelease)
        {
            if (null != abr.assetBundle)
            {
                abr.assetBundle.Unload(false);
                abr.assetBundle = null;
            }
        }
        // Runs after all pools exist, because it only works on races that GetMobPool can find.
        CreateAdditionalMobPool_InLevelTrigger();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Does the same pool building as Process_PreLoadMobs, but takes its mob list from the level's
    /// triggers through CollectMobDatas instead of the room context. A null or empty list skips
    /// everything, including the extra trigger pools and UnloadUnusedAssets.
    /// </summary>
    IEnumerator Process_PreLoadMobs_Single()
    {
        var mobDatas = this.CollectMobDatas();
        if (mobDatas != null && mobDatas.Count > 0)
        {
            List<AssetBundleManager.AssetBundleRef> assetBundlesToRelease = new List<AssetBundleManager.AssetBundleRef>();
            foreach (TestGetMobDataReq.MobData mobData in mobDatas)
            {
                TorchRaceContext.eRaceID mobRace = (TorchRaceContext.eRaceID)mobData.mobIndex;
                GameObjectPool pool = GameObjectPoolManager.Instance.GetMobPool(mobRace);
                if (null == pool)
                {
                    AssetBundleManager.ObjectBundle objBundle = new AssetBundleManager.ObjectBundle();
                    yield return StartCoroutine(AssetBundleManager.Instance.processGetMobPrefab(mobRace, objBundle, false));
                    if (null == objBundle.prefab)
                        continue;
                    assetBundlesToRelease.Add(objBundle.abr);
                    GameObjectPoolManager.Instance.CreateMobPool(mobRace, objBundle.prefab, 1);
                }
            }

            foreach (AssetBundleManager.AssetBundleRef abr in assetBundlesToRelease)
            {
                if (null != abr.assetBundle)
                {
                    abr.assetBundle.Unload(false);
                    abr.assetBundle = null;
                }
            }
            assetBundlesToRelease.Clear();

            CreateAdditionalMobPool_InLevelTrigger();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Safe to call from outside when _autoStart is false, since it runs Awake first if needed and
    /// returns at once after the first full run.
    /// </summary>
    public void Init()
    {
        if (_initialized)
            return;

        if (false == _awaken)
            Awake();

        SetTargetFrameRate();
        // Offline play places the player at "starting_point". Server control spawns through
        // Network instead and reports that the scene has loaded.
        if (!JDConfig.Instance.IsServerControl())
            OnPressOffLineStart();
        else
            StartNetworkPlay();
        
        // In server-controlled rooms, every BgHitableBehaviour object in the scene is destroyed.
        if (JDConfig.Instance.IsServerControl())
        {
            BgHitableBehaviour[] bgHitables = GameObject.FindObjectsOfType<BgHitableBehaviour>();
            foreach (BgHitableBehaviour bgHitable in bgHitables)
            {
                GameObject.Destroy(bgHitable.gameObject);
            }
        }

        // Expects the local player to exist at this point with an AudioListener component
        // attached.
        enablePCAudioListener();

        TorchItemManager.Instance.Clear();

        // DateTime ticks are a long, and the cast to int keeps only the low 32 bits for the seed.
        UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;

        // The flag is set before the auto-play check, so IsInited is already true when the delayed
        // callback runs.
        _initialized = true;

        if (!JDConfig.Instance.IsVillage())
        {
            TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();
            if (pc.auto_setted == true)
            {
                // One second later, auto mode is turned on through the first UIRootController
                // found, but only when the local controller's auto_setted is true.
                UnityUtil.DelayCallBack(1.0f, delegate ()
                {
                    GameObject.FindObjectOfType<UIRootController>().OnBtnAuto(true);
                }
                , null);
            }
        }
    }

    public bool IsInited()
    {
        return _initialized;
    }


    void enablePCAudioListener()
    {
        AudioListener al = ObjectManager.Instance.GetLocalPC().GetComponent<AudioListener>();
        al.enabled = true;
    }

    /// <summary>
    /// Needs a "starting_point" object and logs an error and returns if there is none. In the
    /// intro, a special player is spawned and placed there, and the controller handling below is
    /// skipped.
    /// </summary>
    public void OnPressOffLineStart()
    {
        GameObject startingPointGo = GameObject.Find("starting_point");
        if (null == startingPointGo)
        {
            DebugConsole.LogError(" failed to find starting_point ");
            return;
        }

        Transform localPCTr = null;
        if (JDConfig.Instance.IsIntro())
        {
            localPCTr = ObjectManager.Instance.SpawnLocalPC_Intro();
            localPCTr.position = startingPointGo.transform.position;
            localPCTr.rotation = startingPointGo.transform.rotation;
            return;
        }

        localPCTr = ObjectManager.Instance.GetLocalPC();
        // An existing local player is reused. A new one is created only when none exists, using
        // the selected character class.
        if (null == localPCTr)
        {
            localPCTr = SceneManager.CreateLocalPC(PridaRix.JDGameData.GetSelCharClassType());
        }

        localPCTr.position = startingPointGo.transform.position;
        localPCTr.rotation = startingPointGo.transform.rotation;
        TorchPCLocalController controller = localPCTr.GetComponent<TorchPCLocalController>();
        // A disabled controller is enabled, and one that is already enabled has Init called on it
        // instead.
        if (false == controller.enabled)
        {
            controller.enabled = true;
        }
        else
        {
            controller.Init();
        }
    }

    void SetTargetFrameRate()
    {
        TorchQualitySetting.Quality currQuality = TorchQualitySetting.Instance.GetCurrSetting();
        if (TorchQualitySetting.Instance.IsHighQuality())
        {
            // Both quality branches set the same 45 fps target.
            Application.targetFrameRate = 45;
        }
        else
        {
            Application.targetFrameRate = 45;
        }
    }

    /// <summary>
    /// Spawns the local player through Network and hides background objects. In server-controlled
    /// PVP it turns the main camera by the level's spherical front angle, then sends
    /// SendLoadSceneCompleteReq(false).
    /// </summary>
    void StartNetworkPlay()
    {
        Network.Instance.SpawnLocalPC();
        HideBgObjects();
        
        if (JDConfig.Instance.IsServerControl())
        {
            if (JDConfig.Instance.IsPVP())
            {
                IsometricCameraController cameraController = Camera.main.GetComponent<IsometricCameraController>();
                if (null != cameraController)
                {
                    cameraController.ModifyCameraFrontAngleRespectToTarget(_levelConfig._sphericalFrontAngle);
                }
            }
            Network.Instance.SendLoadSceneCompleteReq(false);
        }
    }


    //! PreLoad Asset
    void PreLoadDropItems()
    {
        // The drop item with id 1000000 gets a pool of 3 in every non-intro room, and PVP rooms
        // add six more ids with a pool of 1 each.
        GameObjectPoolManager.Instance.CreateDropItemPool(1000000, 3);
        if (JDConfig.Instance.IsPVP())
        {
            GameObjectPoolManager.Instance.CreateDropItemPool(900901, 1);
            GameObjectPoolManager.Instance.CreateDropItemPool(900902, 1);
            GameObjectPoolManager.Instance.CreateDropItemPool(900904, 1);
            GameObjectPoolManager.Instance.CreateDropItemPool(900903, 1);
            GameObjectPoolManager.Instance.CreateDropItemPool(900905, 1);
            GameObjectPoolManager.Instance.CreateDropItemPool(900906, 1);
        }
    }

    /// <summary>
    /// Skips an entry whose index and level are both already in the list. Indexes 2402, 2501 and
    /// 3501 also add a companion entry at the same level, so (2402, 5) adds (2402, 5) and then
    /// (2404, 5).
    /// </summary>
    void AddMob(List<TestGetMobDataReq.MobData> mobDatas, uint mobIndex, uint mobLevel)
    {
        foreach (TestGetMobDataReq.MobData data in mobDatas)
        {
            if (data.mobIndex == mobIndex && data.mobLevel == mobLevel)
            {
                // already exists
                return;
            }
        }

        TestGetMobDataReq.MobData newMobData = new TestGetMobDataReq.MobData();
        newMobData.mobIndex = mobIndex;
        newMobData.mobLevel = mobLevel;
        mobDatas.Add(newMobData);
        if (2402 == mobIndex)
        {
            newMobData = new TestGetMobDataReq.MobData();
            newMobData.mobIndex = 2404;
            newMobData.mobLevel = mobLevel;
            mobDatas.Add(newMobData);
        }
        if (2501 == mobIndex)
        {
            newMobData = new TestGetMobDataReq.MobData();
            newMobData.mobIndex = 2502;
            newMobData.mobLevel = mobLevel;
            mobDatas.Add(newMobData);
        }
        if (3501 == mobIndex)
        {
            newMobData = new TestGetMobDataReq.MobData();
            newMobData.mobIndex = 3502;
            newMobData.mobLevel = mobLevel;
            mobDatas.Add(newMobData);
        }
    }

    /// <summary>
    /// Returns false for a spawner with a mob count of zero or less or a race of e_None. Otherwise
    /// it returns true, even when AddMob found the entry already listed.
    /// </summary>
    bool AddMob(List<TestGetMobDataReq.MobData> mobDatas, TorchMobSpawner mobSpawner)
    {
        if (mobSpawner._spawnContext._mobCount <= 0)
            return false;

        if (TorchRaceContext.eRaceID.e_None == mobSpawner._spawnContext._mobRace)
            return false;

        this.AddMob(mobDatas, (uint)mobSpawner._spawnContext._mobRace, (uint)mobSpawner._spawnContext._mobLevel);
        return true;
    }

    void CreateAdditionalMobPool_InLevelTrigger()
    {
        // Daily dungeons, labyrinth or tower rooms and non-high quality settings get no extra
        // spawns.
        if (JDConfig.Instance.IsDailyDungeon() || JDConfig.Instance.IsLabyrinthOrTowerRoom())
            return;

        if (false == TorchQualitySetting.Instance.IsHighQuality())
            return;

        // Total counts per race from every trigger spawner are capped at 3 in single normal rooms
        // and 1 otherwise. A race with 5 mobs across its triggers therefore spawns 3 in single
        // normal and 1 elsewhere, and ladders are excluded.
        int maxCount = JDConfig.Instance.IsSingleNormal() ? 3 : 1;
        Dictionary<TorchRaceContext.eRaceID, int> dicMobCount = new Dictionary<TorchRaceContext.eRaceID, int>();

        if (_levelConfig._triggerQueueList == null)
            return;
        foreach (TorchLevelConfig.TorchLevelTriggerQueue queue in _levelConfig._triggerQueueList)
        {
            if (null == queue || null == queue._triggers)
                continue;

            foreach (TorchLevelConfig.TorchLevelTrigger trigger in queue._triggers)
            {
                if (null == trigger || null == trigger._triggerObjs)
                    continue;

                foreach (Transform triggerObj in trigger._triggerObjs)
                {
                    int childCount = triggerObj.childCount;
                    for (int i = 0; i < childCount; ++i)
                    {
                        Transform childTr = triggerObj.GetChild(i);
                        TorchMobSpawner mobSpawner = childTr.GetComponent<TorchMobSpawner>();
                        if (null == mobSpawner || TorchRaceContext.eRaceID.e_None == mobSpawner._spawnContext._mobRace || TorchRaceContext.eRaceID.e_Ladder == mobSpawner._spawnContext._mobRace)
                            continue;

                        if (dicMobCount.ContainsKey(mobSpawner._spawnContext._mobRace))
                        {
                            dicMobCount[mobSpawner._spawnContext._mobRace] += mobSpawner._spawnContext._mobCount;
                        }
                        else
                        {
                            dicMobCount.Add(mobSpawner._spawnContext._mobRace, mobSpawner._spawnContext._mobCount);
                        }
                    }
                }
            }
        }

        foreach (KeyValuePair<TorchRaceContext.eRaceID, int> pair in dicMobCount)
        {
            GameObjectPool pool = GameObjectPoolManager.Instance.GetMobPool(pair.Key);

            if (null != pool)
            {
                // Spawns up to the cap at the origin, then calls DestroyAll(false) on the pool.
                // Races without a pool are skipped.
                int spawnCount = Mathf.Min(pair.Value, maxCount);
                for (int i = 0; i < spawnCount; ++i)
                {
                    pool.Spawn(Vector3.zero, Quaternion.identity);
                }

                pool.DestroyAll(false);
            }
        }
    }

    /// <summary>
    /// Walks queues, triggers, trigger objects and their direct children, and adds each spawner's
    /// mob. It returns null when the level has no trigger queue list, and otherwise a list that may
    /// be empty.
    /// </summary>
    List<TestGetMobDataReq.MobData> CollectMobDatas()
    {
        if (_levelConfig._triggerQueueList == null)
            return null;

        List<TestGetMobDataReq.MobData> mobDatas = new List<TestGetMobDataReq.MobData>();
        foreach (TorchLevelConfig.TorchLevelTriggerQueue queue in _levelConfig._triggerQueueList)
        {
            if (null == queue)
                continue;

            if (null == queue._triggers)
                continue;

            foreach (TorchLevelConfig.TorchLevelTrigger trigger in queue._triggers)
            {
                if (null == trigger)
                    continue;

                if (null == trigger._triggerObjs)
                    continue;

                foreach (Transform triggerObj in trigger._triggerObjs)
                {
                    int childCount = triggerObj.childCount;
                    for (int i = 0; i < childCount; ++i)
                    {
                        Transform childTr = triggerObj.GetChild(i);
                        TorchMobSpawner mobSpawner = childTr.GetComponent<TorchMobSpawner>();
                        if (null == mobSpawner || TorchRaceContext.eRaceID.e_None == mobSpawner._spawnContext._mobRace)
                            continue;

                        // When a spawner is rejected, for example because its count is zero, its
                        // summon spawners are skipped as well.
                        if (false == this.AddMob(mobDatas, mobSpawner))
                            continue;

                        if (null != mobSpawner._spawnContext._summonContexts)
                        {
                            foreach (TorchMobSpawner.SummonMobContext context in mobSpawner._spawnContext._summonContexts)
                            {
                                if (null != context._summonSpawnerContexts)
                                {
                                    // Summons are followed only one level down: each summon
                                    // spawner's own mob is added, but its summon contexts are not
                                    // read.
                                    foreach (TorchMobAIController.SummonSpawnerContext spawnerContext in context._summonSpawnerContexts)
                                    {
                                        TorchMobSpawner summoningSpawner = spawnerContext._summonSpawner.GetComponent<TorchMobSpawner>();
                                        if (null == summoningSpawner)
                                            continue;

                                        this.AddMob(mobDatas, summoningSpawner);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return mobDatas;
    }

    /// <summary>
    /// Clears ObjectManager's background objects, then hides each object tagged "SpawnArea" that
    /// has no ActivateTrigger. Objects that do have one are left visible.
    /// </summary>
    void HideBgObjects()
    {
        ObjectManager.Instance.ClearBgObjects();
        GameObject[] spawnAreaObjs = GameObject.FindGameObjectsWithTag("SpawnArea");
        foreach (GameObject spawnAreaObj in spawnAreaObjs)
        {
            ActivateTrigger trigger = spawnAreaObj.GetComponent<ActivateTrigger>();
            if (null != trigger)
                continue;
            ObjectManager.Instance.HideBgObject(spawnAreaObj);
        }
    }

    /// <summary>
    /// Fixed intro stats: armor and resist values are the same for every mob, and attack and hp
    /// depend on the race. Any race not listed, such as e_Ladder, falls to the default and gets 450
    /// attack and 12000 hp. The method always returns true.
    /// </summary>
    bool AddIntroMob(TorchRaceContext.eRaceID mobType, uint mobLevel)
    {
        MobInfo mobInfo = new MobInfo();
        mobInfo.mobIndex = (uint)mobType;
        mobInfo.level = mobLevel;
        mobInfo.section = 0;
        mobInfo.armor = 10;
        mobInfo.baseArmor = 90;
        mobInfo.fireResist = 10;
        mobInfo.iceResist = 10;
        mobInfo.poisonResist = 10;
        mobInfo.lightResist = 10;
        mobInfo.baseResist = 90;
        switch (mobType)
        {
            case TorchRaceContext.eRaceID.e_IntroDoubleDragon:
            {
                mobInfo.att = 900;
                mobInfo.hp = 1000000;
                break;
            }
            case TorchRaceContext.eRaceID.e_Orc_Archer:
            {
                mobInfo.att = 350;
                mobInfo.hp = 12000;
                break;
            }
            case TorchRaceContext.eRaceID.e_Orc_Sword:
            default:
            {
                mobInfo.att = 450;
                mobInfo.hp = 12000;
                break;
            }
        }

        MobTable.Instance.AddMobInfo(mobInfo);
        return true;
    }


    /// <summary>
    /// Applies the level's camera setting, then builds pools from the level's triggers. It needs
    /// _levelConfig to be set.
    /// </summary>
    public IEnumerator Process_ApplyIntroSetting()
    {
        // set camera
        _levelConfig.ApplySceneCameraSetting();

        yield return StartCoroutine(this.Process_PreLoadMobs_Single());
    }
}
