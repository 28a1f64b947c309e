using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using obritia.Common;
using PridaRix;
using MiniJSON;

public class LogoController : UIStackContent
{
    #region Member Variables

    private const float _resizeBaseWidth = 1024.0f;

    [Serializable]
    public class BIInfo
    {
        public obritia.Common.Lang Lang;
        public GameObject LargeBI;
        public GameObject SmallBI;

        public static void Apply( BIInfo[] infos, obritia.Common.Lang langID )
        {
            BIInfo info = null;
            foreach ( BIInfo bi in infos )
            {
                if ( bi.Lang == langID )
                {
                    info = bi;
                }
                else
                {
                    if ( bi.LargeBI.activeSelf )
                    {
                        bi.LargeBI.SetActive(false);
                    }
                    if ( ( bi.SmallBI != null ) && bi.SmallBI.activeSelf )
                    {
                        bi.SmallBI.SetActive(false);
                    }
                }
            }

            if ( info != null )
            {
                info.LargeBI.SetActive(true);
                if ( info.SmallBI != null )
                {
                    info.SmallBI.SetActive(true);
                }
            }
        }
    }
    public BatchAnimationController _logoAnim;
    public BatchAnimationController _titleAnim;
    public Transform[] _resizees;
    public BIInfo[] _logoBIs;
    public SpriteText _copyrightText;
    public SpriteText _versionText;
    public GameObject _privacyButton;
    public TileButtonHandler _startButton;
    public Transform _bgmPlayer;
    public AudioClip _mainBGM;
    public TileButtonHandler _testLoginButton;
    public TileButtonHandler _hiveLoginButton;
    public TileButtonHandler _guestLoginButton;
    public SpriteText _progressNotice;
    public DialogBackgroundHelper _guestWarningContent;
    public DialogBackgroundHelper _serverSelectContent;
    public GameObject _btnServerKorea;
    public GameObject _btnServerJapan;

    private bool _okCDS = false;
    private bool _ok = false;

    #endregion

    #region Lifecycle

    void Awake()
    {
        Debug.Log("@@@@@" + gameObject.name);
        
        clearCommonObjects();
        
        enableStartButton(false);

        Camera cam = UIManager.instance.uiCameras[0].camera;
        float ratio = cam.orthographicSize * 2.0f * cam.aspect  / _resizeBaseWidth;

        foreach ( Transform resizee in _resizees )
        {
            resizee.localScale = new Vector3(ratio, ratio, 1.0f);
        }

        Hive.Instance.MATInitSDK();

        if(Screen.width > 1280)
        {
            int height = (int)(1280 / Camera.main.aspect);
            int mod = height % 4;
            height = (mod == 3) ? height + 1 : height - mod;

            Screen.SetResolution(1280, height, true);
        }

        if (!JDGameData.GooglePlayed)
        {
            JDGameData.GooglePlayed = true;

            Handheld.PlayFullScreenMovie("googleplay.mp4", Color.white, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.Fill);
        }


    }

    IEnumerator Start()
    {
        Hive.Instance.CDNRefix();

        if ((JDGameData.ServerName == "sub") || (JDGameData.ServerName == "zhreview"))
        {
            JDGameData.ServerUrl = string.Empty;
            JDGameData.FlushSettings();
            Debug.LogWarning("#### clear server url");
        }

        _okCDS = true;
        _ok = true;

        yield return StartCoroutine(processGetServerAddress());

        if (!_ok)
        {
            Debug.LogError(string.Format("failed to get patch ver cds - okCDS {0}", _okCDS));
            yield break;
        }

        Debug.Log("hive init");
        
        Hive.Instance.Init(
            delegate(C2SModule.Error error)
            {
                if (error == null)
                    StartCoroutine(processShowLogo());
                else
                {
                    TorchStringTable st = TorchStringTable.Instance;
                    DialogBackground.ShowOKDialogSimple(st.GetString("notice"), string.Format(st.GetString("hive_init_failed"), error.code, error.message),
                        delegate(DialogBackground temp)
                        {
                            Hive.ExitGame();
                        });
                }
            },
            OnHiveLogined);
        Partytrack.start(0, "PARTYTRACK_APP_KEY");
        Partytrack.openDebugInfo();
    }

    #endregion

    #region Union
    #region Login

    IEnumerator processGetServerAddress()
    {
        TorchStringTable st = TorchStringTable.Instance;

        Hive.VersionGVS gvs = new Hive.VersionGVS();
        yield return StartCoroutine(Hive.Instance.CheckSubMissionVersion(gvs));

        if ( gvs.error != null )
        {
            DialogBackground.ShowOKDialogSimple(st.GetString("notice"),
                                                st.GetString("hive_cannot_find_version"),
                                                delegate(DialogBackground temp)
                                                {
                                                    Hive.ExitGame();
                                                });
            Debug.Log(string.Format("gvs error = {0}", gvs.error));
            _ok = false;
            yield break;
        }

        bool platformCheck = false;
        
        platformCheck = ( gvs.deviceType == "AD" || gvs.deviceType2 == "AD" );
        if ( platformCheck && gvs.kind == "review" && gvs.version == JDConfig.GameVersion )
        {
            JDGameData.Submission = true;
        }

        if ( (JDGameData.ServerUrl.Length == 0) || (JDGameData.CDNUrl.Length == 0) )
        {
            Debug.Log("start get server url");
            Hive.CDSResult cds = new Hive.CDSResult();
            yield return StartCoroutine( Hive.Instance.GetServerUrl(cds) );
            if ( cds.result != 1 )
            {
                Debug.LogError(string.Format("CDS failed - {0}:{1}", cds.result, cds.resultMsg));

                _okCDS = false;
            }
            else
            {
                JDGameData.ServerUrl = cds.serverUrl;
                JDGameData.CDNUrl = cds.cdnUrl;
                JDGameData.FlushSettings();
                Debug.Log(string.Format("[DownloadedServerUrl] url = {0}, cdn = {1}, serverName = {2}", cds.serverUrl, cds.cdnUrl, JDGameData.ServerName));
            }
        }
        
        if ( JDGameData.Submission )
        {
            Debug.Log(string.Format("submission build : change server url {0} -> {1}", JDGameData.ServerUrl, gvs.serverUrl));
            JDGameData.ServerUrl = gvs.serverUrl;
            if ( !_okCDS )
            {
                // CDS가 실패했을 때
                JDGameData.CDNUrl = "https://cdn.example/";
                _okCDS = true;
            }
        }

        // patch version
        string platformName = "android";
        string url = string.Format("https://cdn.example/{0}/patch.ver?nocache={1}", platformName, DateTime.Now.ToString("MMddhhmm"));

        Debug.Log("start get patch.ver - " + url);
        using ( WWW www = new WWW(url) )
        {
            yield return www;
            Debug.Log(www.text);

            if ( www.error != null && www.error.Length > 0 )
            {
                DialogBackground.ShowOKDialogSimple(st.GetString("notice"),
                                                    st.GetString("hive_cannot_find_version"),
                                                    delegate(DialogBackground temp)
                                                    {
                                                        Hive.ExitGame();
                                                    });
                Debug.Log("cannot find patch.ver file = " + www.error);
                _ok = false;
                yield break;
            }

            Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
            if ( dict != null )
            {
                foreach ( var kvp in dict )
                {
                    int ver = 0;
                    #if UNITY_EDITOR
                    int.TryParse(kvp.Value as string, out ver);
                    #else
                    Int32.TryParse(kvp.Value as string, out ver);
                    #endif
                    if ( ver == 0 )
                    {
                        Debug.LogError(string.Format("#### patch.ver : invalid version number - app_ver={0}, patch_ver={1}", kvp.Key, kvp.Value as string));
                    }
                    else if ( Hive.Instance._patchVers.ContainsKey(kvp.Key) )
                    {
                        Hive.Instance._patchVers[kvp.Key] = ver;
                    }
                    else
                    {
                        Hive.Instance._patchVers.Add(kvp.Key, ver);
                    }
                }
            }
        }
    }

    // Public Interface
    public void showProgressText(string text)
    {
        _progressNotice.Text = text;
    }
    #endregion

    #region UI
    private void enableStartButton(bool enable)
    {
        _progressNotice.gameObject.SetActive(!enable);

        var isHiveLogined = (enable && Hive.Instance.GetAutoLoginType() == Hive.AutoLoginType.Login_First);
        var isAutoLogin = (enable && Hive.Instance.GetAutoLoginType() != Hive.AutoLoginType.Login_First);

        if ( isHiveLogined )
        {
            _hiveLoginButton.Text = TorchStringTable.Instance.GetString("logo_login_hive");
            _guestLoginButton.Text = TorchStringTable.Instance.GetString("logo_login_guest");
        }

        _hiveLoginButton.gameObject.SetActive(isHiveLogined);
        _guestLoginButton.gameObject.SetActive(isHiveLogined);
        _startButton.gameObject.SetActive(isAutoLogin);

        showProgressText(string.Empty);
    }

    #region Logo

    IEnumerator processShowLogo()
    {
        if ( !JDGameData.LogoPlayed )
        {
            yield return StartCoroutine(_logoAnim.ProcessBatchPlay());
            JDGameData.LogoPlayed = true;
        }

		TorchStringTable st = TorchStringTable.Instance;
        Lang langID = TorchStringTable.Instance.GetLangId();

        BIInfo.Apply( _logoBIs, langID );

        _versionText.Text = string.Format("v {0}", JDConfig.GameVersion);

        _startButton.Text = st.GetString("touch_screen");

        bool needShow = false;

        if (Application.systemLanguage == SystemLanguage.English || langID == obritia.Common.Lang.LANG_KOREAN)
        {
            needShow = true;
        }

        _privacyButton.SetActive(needShow);

        JDGameData.GetInstallId();

        TorchQualitySetting.Instance.CheckQuality();

        yield return StartCoroutine(_titleAnim.ProcessBatchPlay());
        yield return new WaitForSeconds(1.0f); // Q/A/X : XGUI1-148 로그인 기다림 최소 1초 보장
        
        if (Hive.Instance.PatchVersion == 0)
        {
            DialogBackground.ShowOKDialogSimple(TorchStringTable.Instance.GetString("notice"),
                TorchStringTable.Instance.GetString("login_patch_version_fail") + "\nv " + JDConfig.GameVersion,
                delegate(DialogBackground temp)
                {
                    Hive.ExitGame();
                });
            yield break;
        }

#if !UNITY_WEBPLAYER
        ShowProgressText(TorchStringTable.Instance.GetString("login_check_download"));

        Screen.sleepTimeout = (int)UnityEngine.SleepTimeout.NeverSleep;

        yield return StartCoroutine(Process_DownloadAssets());

        if (AssetBundleManager.Instance.GetErrorString() != null)
        {
            onLoginFail(ErrorCode.ERROR_CODE_DOWNLOAD_FAILED, 0, string.Empty);
            yield break;
        }

        DownloadDialogController.Done();
#endif

        PreloadDataTables();

        if ( !_okCDS )
        {
            _serverSelectContent.Show(
                delegate(DialogBackground db)
                {
                    if ( JDGameData.ServerUrl.Length > 0 )
                    {
                        _serverSelectContent.Hide();
                    }
                },
                false
                );

            // Q/A/G&X WEBP-14, CS창구 개선 : 일본 요청사항
            if (langID == obritia.Common.Lang.LANG_JAPANESE || langID == obritia.Common.Lang.LANG_VIETNAM)
            {
                _btnServerJapan.gameObject.SetActive(false);
                _btnServerKorea.gameObject.SetActive(false);
            }
        }
        enableStartButton(true);

        if (null != _bgmPlayer)
        {
            DontDestroyOnLoad(_bgmPlayer.gameObject);
        }

        if (null != _mainBGM)
        {
            AudioManager.Instance.PlayBackGroundMusic(_mainBGM, 0.3f, 0.5f);
        }
    }
	#endregion

    #region Event Handler
    public override bool OnUIStackManagerBack()
    {
        // Q/A/X : 로그인창에서 종료시 배경 스톱되서 종료창 안보이는 문제 방지, 게임시작전 종료창 보이면 다시 로그인창 보이도록
        if (_startButton.gameObject.activeSelf)
        {
            enableStartButton(false);
            ErrorDialog.ShowQuitDialog(new DialogBackground.DialogCallback(onQuitDialogCallback));
        }
        return true;
    }

    void onQuitDialogCallback(DialogBackground db)
    {
        // Exit game
        if (!db.Result.Equals("DIALOG_BACKGROUND_YES"))
        {
            enableStartButton(true);
        }

        ErrorDialog.DEFAULT_EXIT_CALLBACK(db);
    }

    void onPrivacyButton()
    {
        OpenPrivacyURL();
    }

    public static void OpenPrivacyURL()
    {
        Hive.Instance.ShowTerms();
    }

    private void OnHiveLogined(C2SModule.Error error)
    {
        TorchSpinner.Instance.ShowSpinner(false);
        if (error == null)
        {
            Hive.Instance.ShowMainBanner();
            Hive.Instance.SetPushState(JDGameData.Settings_PushRemote, JDGameData.Settings_PushNight);

            if (Hive.Instance.IsGuestReq)
            {
                OnHiveGetUserId(null);
            }
            else if (Hive.Instance.SnsUser(OnHiveGetUserId) == false)
            {
                enableStartButton(true);
            }
            else
            {
                TorchSpinner.Instance.ShowSpinner(true);
                showProgressText(TorchStringTable.Instance.GetString("login_get_userid"));
            }
        }
        else
        {
            enableStartButton(true);
        }
    }

    private void OnHiveGetUserId(C2SModule.Error error)
    {
        TorchSpinner.Instance.ShowSpinner(false);
        if (error == null)
        {
            AccountManager am = AccountManager.Instance;
            if (!am.IsLoginCompleted())
            {
                AccountManager.Instance.StartLogin(Hive.Instance.vid, Hive.Instance.sessionKey, onLoginSuccessCallback, onLoginFail);
            }
        }
        else
        {
            enableStartButton(true);
        }
    }

    void onLoginFail(ErrorCode errorCode, int errorCode360, string errorMsg)
    {
        TorchSpinner.Instance.ShowSpinner(false);

        if (errorCode360 != 0)
        {
            DialogBackground.ShowOKDialog("notice", "login_fail_f", "360-" + errorCode360, errorMsg);
        }
        else
        {
            ErrorDialog.ShowCommonError(errorCode);
        }

        enableStartButton(true);
    }

    void onStartButton()
    {
        enableStartButton(false);
        TorchSpinner.Instance.ShowSpinner(true);
        showProgressText(TorchStringTable.Instance.GetString("login_hive"));

        Hive.Instance.AutoLogin(OnHiveLogined);
    }

    #endregion
    #endregion

    #region Asset Download

    IEnumerator Process_DownloadAssets()
    {
        TorchSpinner.Instance.ShowSpinner(true);
        yield return StartCoroutine(AssetBundleManager.Instance.downloadAssetListFile());
        TorchSpinner.Instance.ShowSpinner(false);

        if (AssetBundleManager.Instance.GetErrorString() != null)
        {
            yield break;
        }

        if (AssetBundleManager.Instance.getNeedDownloadAssetCount() > 0)
        {
            ShowProgressText(string.Empty);

            if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                DownloadDialogController.ShowConfirm((int)(AssetBundleManager.Instance.getNeedDownloadAssetSizeKb() / 1000.0f));
                while (DownloadDialogController.GetState() == DownloadDialogController.State.STATE_CONFIRM_WAITING)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                if (DownloadDialogController.GetState() == DownloadDialogController.State.STATE_CONFIRM_NO)
                {
                    Hive.ExitGame();
                    yield break;
                }
            }

            while (true)
            {
                DownloadDialogController.ShowDownloading(0);
                yield return StartCoroutine(AssetBundleManager.Instance.downloadAllAssets(
                        delegate(float progress)
                        {
                            if (AssetBundleManager.Instance.getNeedDownloadAssetCount() == 0)
                            {
                                DownloadDialogController.ShowDownloading(1.0f);
                            }
                            else
                            {
                                float amount = (AssetBundleManager.Instance.getDownloadedAssetCount() + progress) / AssetBundleManager.Instance.getNeedDownloadAssetCount();
                                DownloadDialogController.ShowDownloading(amount);
                            }
                        }
                    )
                );

                if (AssetBundleManager.Instance.GetErrorString() != null)
                {
                    DownloadDialogController.ShowRetry();
                    while (DownloadDialogController.GetState() == DownloadDialogController.State.STATE_RETRY_WAITING)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }

                    if (DownloadDialogController.GetState() == DownloadDialogController.State.STATE_RETRY_NO)
                    {
                        Hive.ExitGame();
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }
        else
        {
            TorchSpinner.Instance.ShowSpinner(true);
            // 다운받을건 없지만 에셋번들 load는 해줘야함
            yield return StartCoroutine(AssetBundleManager.Instance.downloadAllAssets(delegate(float progress) { }));
            TorchSpinner.Instance.ShowSpinner(false);
        }
    }

    void onServerButton1()
    {
        _serverSelectContent.Hide();
        JDGameData.SelectServerUrlLocally(obritia.Common.Lang.LANG_KOREAN);
    }

    void onServerButton2()
    {
        _serverSelectContent.Hide();
        JDGameData.SelectServerUrlLocally(obritia.Common.Lang.LANG_TAIWAN);
    }

    void onServerButton3()
    {
        _serverSelectContent.Hide();
        JDGameData.SelectServerUrlLocally(obritia.Common.Lang.LANG_JAPANESE);
    }
    void onServerButton4()
    {
        _serverSelectContent.Hide();
        JDGameData.SelectServerUrlLocally(obritia.Common.Lang.LANG_VIETNAM);
    }
    void onServerButton5()
    {
        _serverSelectContent.Hide();
        JDGameData.SelectServerUrlLocally(obritia.Common.Lang.LANG_ENGLISH);
    }

    void onServerButton6()
    {
        _serverSelectContent.Hide();
        JDGameData.SelectServerUrlLocally(obritia.Common.Lang.LANG_SIMPLIFIED_CHINESE);
    }

    void onHiveLoginButton()
    {
        TorchSpinner.Instance.ShowSpinner(true);
        showProgressText(TorchStringTable.Instance.GetString("login_hive"));

        Hive.Instance.Login(false, OnHiveLogined);
    }

    void onGuestLoginButton()
    {
        _guestWarningContent.Show(
            delegate(DialogBackground sdb)
            {
                string result = sdb.Result;
                _guestWarningContent.Hide();

                if (result.Equals("DIALOG_BACKGROUND_YES"))
                {
                    TorchSpinner.Instance.ShowSpinner(true);
                    showProgressText(TorchStringTable.Instance.GetString("login_hive"));

                    Hive.Instance.Login(true, OnHiveLogined);
                }
            },
            false
            );
    }
    private void onLoginSuccessCallback()
    {
        StartCoroutine(processLoginSuccess());
    }
    IEnumerator processLoginSuccess()
    {
        yield return StartCoroutine(CharBackgroundController.ProcessLoadPrefab());
        if (!JDGameData.IntroPlayed)
        {
            yield return StartCoroutine(TorchLoadingManager.Instance.ShowLoadingPage());
            yield return StartCoroutine(AssetBundleManager.Instance.processLoadScene("DA2_level_intro"));
            AsyncOperation op = Application.LoadLevelAsync("DA2_level_intro");
            TorchLoadingManager.Instance.StartLoading(op, true);
        }
        else
        {
            CharBackgroundController.CreateBackgroundObj(false);
            UnityEngine.SceneManagement.SceneManager.LoadScene("DA2_char");
        }
    }

    #endregion

    void clearCommonObjects()
    {
        ItemEnchantTable.DestroyInstance();
        ItemLevelStepTable.DestroyInstance();
        ItemLevelStatsTable.DestroyInstance();
        ItemPrefixTable.DestroyInstance();
        ItemRepairCostTable.DestroyInstance();
        ItemSellCostTable.DestroyInstance();
        AccountManager.DestroyInstance();
    }
    #endregion

    #region public Static

    public static void ShowProgressText(string text)
    {
        UIStackManager stackMgr = UIStackManager.Instance;
        if (stackMgr != null)
        {
            GameObject obj = stackMgr.ObjectByTag("UISTACK_LOGO_ROOT");
            if (obj != null)
            {
                LogoController ctrl = obj.GetComponent<LogoController>();
                ctrl.showProgressText(text);
            }
        }
    }
#endregion

    #region Private Method
    private void PreloadDataTables()
    {
        InvenExpandCostTable.DestroyInstance();
        InvenExpandCostTable invenExpandCostTable = InvenExpandCostTable.Instance;

        ItemEnchantTable.DestroyInstance();
        ItemEnchantTable itemEnchantTable = ItemEnchantTable.Instance;

        ItemLevelStatsTable.DestroyInstance();
        ItemLevelStatsTable itemLevelStatsTable = ItemLevelStatsTable.Instance;

        ItemLevelStepTable.DestroyInstance();
        ItemLevelStepTable itemLevelStepTable = ItemLevelStepTable.Instance;

        ItemPrefixTable.DestroyInstance();
        ItemPrefixTable itemPrefixTable = ItemPrefixTable.Instance;

        ItemRepairCostTable.DestroyInstance();
        ItemRepairCostTable itemRepairCostTable = ItemRepairCostTable.Instance;

        ItemSellCostTable.DestroyInstance();
        ItemSellCostTable itemSellCostTable = ItemSellCostTable.Instance;

        JewelEquipCostTable.DestroyInstance();
        JewelEquipCostTable jewelEquipCostTable = JewelEquipCostTable.Instance;

        MobTable.DestroyInstance();
        MobTable mobTable = MobTable.Instance;

        SkillTable.DestroyInstance();
        SkillTable skillTable = SkillTable.Instance;

        VIPTable.DestroyInstance();
        VIPTable vipTable = VIPTable.Instance;

        YokTable.DestroyInstance();
        YokTable yokTable = YokTable.Instance;

        // Q/A/X : XGUI1-285
        StageBonusTable.DestroyInstance();
        StageBonusTable stageBonusTable = StageBonusTable.Instance;

        JDItemTable.Clear();
        JDItemTable.CreateItemDataTable();

    }
    #endregion
}
