/*
 * Wraps the C2SModule platform SDK as a persistent singleton MonoBehaviour. It covers
 * initialization, guest and platform login, SNS sessions and invites, in-app purchases, push and
 * promotion popups, plus Android activity calls and the app pause/resume flow. Most SDK requests
 * are asynchronous: a method stores its HiveCallback in a field, issues the request, and usually
 * reports a synchronous rejection straight to that callback. The real outcome arrives in
 * ResultDelegate, registered by the first Init, which updates shared state (did, vid, sessionKey,
 * login status, product list) and then invokes the stored callback. Init must therefore run before
 * Login or AutoLogin, and AutoLogin depends on the auto-login type that Init's result sets. Two
 * coroutines fill caller-supplied objects with the version file and the server and CDN addresses,
 * and resume handling decides between restarting at the logo scene, recharging items through the
 * game server, or sending a keep-alive.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using MiniJSON;
using PridaRix;


public class Hive : MonoBehaviour
{
    /// <summary>
    /// Lazy accessor: it first reuses any Hive already in the scene, and creates a GameObject named
    /// "Hive" with the component only when none exists. AddComponent runs Awake at once, which
    /// already assigns _instance; the second FindObjectOfType just reads back that same object.
    /// </summary>
    public static Hive Instance
	{
        get {
				if (_instance == null) 
				{
					_instance = FindObjectOfType(typeof(Hive)) as Hive;
					if (_instance == null) 
					{
						GameObject new_go = new GameObject();
						new_go.AddComponent<Hive>();
						new_go.name = "Hive";
						_instance = FindObjectOfType(typeof(Hive)) as Hive;
					}
				}
				return _instance;
			}
	}
	/// <summary>
	/// Destroys the singleton's GameObject and nulls the static reference, so the next Instance
	/// access creates a fresh Hive whose _inited flag is false again.
	/// </summary>
	public static void DestroyInstance()
	{
		if(null != _instance)
		{
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}

	/// <summary>
	/// Per-version patch number looked up in _patchVers with JDConfig.GameVersion itself as the
	/// key; a missing key yields 0 instead of throwing.
	/// </summary>
	public int PatchVersion {
		get {
			return _patchVers.ContainsKey(JDConfig.GameVersion) ? _patchVers[JDConfig.GameVersion] : 0;
		}
	}
	/// <summary>
	/// Same lookup as PatchVersion but with "p" appended to the key, so for a GameVersion of "105"
	/// it reads the entry "105p". It also falls back to 0.
	/// </summary>
	public int PatchListVersion {
		get {
			string key = JDConfig.GameVersion.ToString() + "p";
			return _patchVers.ContainsKey(key) ? _patchVers[key] : 0;
		}
	}
		
	/// <summary>
	/// Whether the latest Login or AutoLogin request asked for a guest account; this is the intent,
	/// set before the SDK answers.
	/// </summary>
	public bool IsGuestReq {
		get {
			return _isGuest;
		}
	}
		
	/// <summary>
	/// True only after a guest login has completed in ResultDelegate, unlike IsGuestReq, which is
	/// set before the request is answered.
	/// </summary>
	public bool GuestLogin
	{
		get {
			return (_loginStatus == LoginStatus.LoginStatus_GuestLogin) ? true : false;
		}
	}
	
	public bool UseLebi
	{
        get { return _useLebi; }
	}

    /// <summary>
    /// Filled from the "isAuthorized" field of the Social_Initialize result, and set to false when
    /// that field is absent.
    /// </summary>
    public bool isAuthorized = false;
    /// <summary>
    /// Session token stored from "sessionToken" on a successful Sns_Login. Sns_Session also
    /// overwrites it, but only when Facebook is not authorized; Clear empties it.
    /// </summary>
    public string sessionKey;
	
	// Creating 'persistent gameobject' in singleton way
    private static Hive _instance = null;
	/// <summary>
	/// Device id taken from the Social_Initialize result.
	/// </summary>
	public string did = string.Empty;
	/// <summary>
	/// Account id taken from "vid" on a successful Sns_Login. It is compared with the next login's
	/// vid to detect a guest switching accounts, and it is passed to MATPurchaseCompleted.
	/// </summary>
	public string vid = string.Empty;
	public string uid = string.Empty;
	public string userId = string.Empty;
	/// <summary>
	/// Set from the "uid" of a Facebook Sns_User result, and reset to empty when that result
	/// carries no uid.
	/// </summary>
	public string facebookId = string.Empty;
	public bool isFacebookLogined = false;
	/// <summary>
	/// Replaced, not appended to, by the "facebookId" list of a successful Facebook Sns_Message
	/// result.
	/// </summary>
	public List<object> invitedFbIds = new List<object>();
    /// <summary>
    /// Maps market product ids to the alternate ids used when _useLebi is on; filled by
    /// createLebiProductMap and read by GetMarketProductInfo.
    /// </summary>
    public Dictionary<string, string> lebiPidMap = new Dictionary<string, string>();
    /// <summary>
    /// Patch numbers keyed by version string; PatchVersion and PatchListVersion read it with
    /// different keys.
    /// </summary>
    public Dictionary<string, int> _patchVers = new Dictionary<string, int>();
    /// <summary>
    /// Store product details gathered from Inapp_Description results. Entries are appended without
    /// clearing, and IsMarketInited treats any entry as "market ready".
    /// </summary>
    public List<MarketProductInfo> products = new List<MarketProductInfo>();

	/// <summary>
	/// Completion signature for SDK requests: a null error means success, otherwise the SDK error
	/// object.
	/// </summary>
	public delegate void HiveCallback(C2SModule.Error error);
	
	/// <summary>
	/// Set only when Social.Initialize accepts the request. Later Init calls then skip SDK setup
	/// and answer immediately.
	/// </summary>
	private bool _inited = false;
	private bool _isGuest = false;
	private LoginStatus _loginStatus = LoginStatus.LoginStatus_Logout;
	/// <summary>
	/// Cached result of NPlayGetToken. Once it is non-empty, later calls return it without asking
	/// the Android activity again.
	/// </summary>
	private string _cpqToken = string.Empty;
	/// <summary>
	/// When true, Prepare skips the SDK call and completes at once with a null error.
	/// </summary>
	private bool _isPrepared = false;
	/// <summary>
	/// Switches GetMarketProductInfo to also match products through lebiPidMap.
	/// </summary>
	private bool _useLebi = false;
	/// <summary>
	/// Staging flag passed to the Inapp, Push and Promotion sections and to Prepare. Init sends
	/// false for the top level and Sns sections regardless of this field.
	/// </summary>
	private bool _useStaging = false;
    private bool _showLog = false;
	/// <summary>
	/// Decides which kind of login AutoLogin issues; it is updated from the SDK's reported login
	/// type in setAutoLoginType.
	/// </summary>
	private AutoLoginType _autoLoginType = AutoLoginType.Login_First;

	/// <summary>
	/// Completed login state, written only by ResultDelegate (Sns_Login and Sns_Logout) and by
	/// Clear.
	/// </summary>
	public enum LoginStatus : int
	{
		LoginStatus_Logout,
		LoginStatus_GuestLogin,
		LoginStatus_HiveLogin
	}
	
	public enum AutoLoginType : int
	{
		Login_First,				// try login in first session
		Login_HiveAuto,				// proc hive account auto login
		Login_GuestAuto,			// proc guest account auto login
		Login_HiveManually			// proc hive account manually login
	}

	/// <summary>
	/// Target service for SnsInvite; only SNS_Type_Facebook produces a request.
	/// </summary>
	public enum SNSType : int
	{
		SNS_Type_Base,
		SNS_Type_Facebook
	}

	/// <summary>
	/// One store product as reported by Inapp_Description. Amount is in whole currency units,
	/// derived from the store's micro-units.
	/// </summary>
	public class MarketProductInfo
	{
		public double amount = 0;
		public string pid = string.Empty;
		public string formattedString = string.Empty;
		public string localizedTitle = string.Empty;
		public string localizedDescription = string.Empty;
		public string currencyCode = string.Empty;
	}

    /// <summary>
    /// Result holder for the CheckSubMissionVersion coroutine, which cannot return a value; the
    /// caller passes an instance in and reads its fields after the coroutine ends. Error is set
    /// only on a download failure.
    /// </summary>
    public class VersionGVS
    {
        public string rawData;
        public string deviceType;
        public string deviceType2;
        public string kind;
        public string version;
        public string serverUrl;
        public string error;
    }

    /// <summary>
    /// Result holder for the GetServerUrl coroutine. Result is 1 on success, 88 on a download error
    /// and 99 when a required XML node is missing; resultMsg carries the matching text.
    /// </summary>
    public class CDSResult
    {
        public int result = 0;
        public string connIp = string.Empty;
        public string langISO_639_1 = string.Empty;
        public string resultMsg = string.Empty; 
        public string serverUrl = string.Empty;
        public string cdnUrl = string.Empty;
        public string rawData = string.Empty;
    }

    /// <summary>
    /// Base address of the version file downloaded in CheckSubMissionVersion.
    /// </summary>
    public const string CDN_Global = "https://dl-global.cdn.example/";
    public const string CDN_QCloud = "https://dl-cn.cdn.example/";

	/// <summary>
	/// Stored completion callbacks, one per kind of asynchronous SDK request. ResultDelegate
	/// invokes the matching one when the SDK reports back, and a new request of the same kind
	/// replaces the older one.
	/// </summary>
	private HiveCallback _onInited;
	private HiveCallback _onLogined;
	private HiveCallback _onSnsUser;
	private HiveCallback _onSnsSession;
	private HiveCallback _onPrepare;
	private HiveCallback _onSnsInvite;

	// for android
	private string _hashVal = null;

	/// <summary>
	/// Time of the last real pause. OnResumeGame measures the time spent in the background from it,
	/// and Awake seeds it with the start time.
	/// </summary>
	private DateTime _pauseTime;
	/// <summary>
	/// True from a non-intro pause until resume handling finishes. In the village it stays true
	/// until processRechargeItem completes.
	/// </summary>
	private bool _inPauseResume = false;

#region ManageAppLifecycle

	/// <summary>
	/// Claims the singleton slot and survives scene loads, so SDK callbacks and pause events reach
	/// the same object for the whole session.
	/// </summary>
	void Awake()
	{
		_instance = this;
		_pauseTime = System.DateTime.Now;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Resets identity and login state to logged out and first-time auto login. Products, Facebook
	/// fields and _inited are kept, so the SDK is not initialized again.
	/// </summary>
	public void Clear()
	{
		vid = string.Empty;
		did = string.Empty;
		uid = string.Empty;
		sessionKey = string.Empty;
		_isGuest = false;
		_loginStatus = LoginStatus.LoginStatus_Logout;
		_autoLoginType = AutoLoginType.Login_First;
	}

	/// <summary>
	/// Product details arrive asynchronously after initialization, so this turns true only once
	/// Inapp_Description has added at least one entry.
	/// </summary>
	public bool IsMarketInited()
	{
		return products.Count > 0 ? true : false;
	}

	/// <summary>
	/// Scans products for a direct pid match. When _useLebi is on, the same entry also matches if
	/// its pid equals the mapped id of productId, so a store id that maps to "040101030001" finds
	/// the entry whose pid is "040101030001". It returns null when nothing matches, including when
	/// the list is empty.
	/// </summary>
	public MarketProductInfo GetMarketProductInfo(string productId)
	{
		foreach(var info in products)
		{
			if (info.pid == productId)
				return info;

			if (_useLebi && lebiPidMap.ContainsKey(productId))
			{
				string lebiPid = lebiPidMap[productId];
				if (info.pid == lebiPid)
					return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns whether the SDK accepted initialization. The actual result arrives later through
	/// ResultDelegate's Social_Initialize case, which calls initCallback.
	/// </summary>
	public bool Init(HiveCallback initCallback, HiveCallback loginCallback)
	{	
		// Repeat call, for example after a restart inside the app: it swaps in the new callbacks,
		// refreshes the auto-login type from the SDK's current login type, and reports success
		// synchronously without initializing again.
		if (_inited) 
		{
			_onInited = initCallback;
			_onLogined = loginCallback;
			
			// 재시작시에도 hive 정보를 가져오도록.
			var authType = C2SModule.Sns.GetLoginType();
			setAutoLoginType(authType);

			_onInited(null);
			return true;
		}

		// Every asynchronous SDK result is routed through ResultDelegate; this has to be
		// registered before Initialize so the init result is not lost.
		C2SModule.Social.SetCommonResultDelegate(ResultDelegate);

		// Nested configuration: the top level holds the common flags, and "Sns", "Inapp", "Push"
		// and "Promotion" each hold a sub-parameter for that module.
		C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["showLog"] = _showLog;
		arg["useStaging"] = false;
		arg["serverId"] = JDGameData.ServerName;

		C2SModule.Parameter argSns = new C2SModule.Parameter();
		argSns["useStaging"] = false;
		argSns["showLog"] = _showLog;
		arg["Sns"] = argSns;
		
		C2SModule.Parameter argInapp = new C2SModule.Parameter();
		// Store product ids the Inapp module should query. Details for them come back in
		// Inapp_Description and fill the products field, which this local list shadows.
		List<string> products = new List<string>();

		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.30gems");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.50gems");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.100gems");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.300gems");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.500gems");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.1000gems");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_3");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_5");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pack_10");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_30");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_50");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_100");		
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_25_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_50_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_weapon_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_weapon_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hair_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hair_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_armor_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_armor_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hand_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hand_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_boots_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_boots_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_amulet_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_amulet_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_ring_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_ring_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_talisman_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_talisman_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_stone_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_stone_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.energy_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.energy_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.pvpticket_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.pvpticket_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.enchantmat_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.enchantmat_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_100_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_300_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_500_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_1000_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak1");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak2");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak3");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_dh_pak");		
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_25_pak_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_50_pak_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_weapon_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hair_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_armor_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hand_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_boots_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_amulet_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_ring_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_talisman_pak1_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_dh_pak_s");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_launch_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.newuser_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.returnuser_pak_a");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.returnuser_pak_b");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.returnuser_pak_c");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.month_pak_a");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.month_pak_b");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.month_pak_c");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.month_pak_jp");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.levelup_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.royal_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.levelup_bless");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.pass_ticket_month5_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.new_return_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.legend_special_pak");
		
		
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.month_300_s2_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.month_500_s2_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.month_1000_s2_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.royal_s2_pak");
		
		
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.platinum_300_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.platinum_500_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.platinum_1000_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_4");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.levelup_s2_pak");
		
		
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.essence_pak_a");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.essence_pak_b");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.essence_pak_c");
		
		
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.special_evolve_pak_a");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.special_evolve_pak_b");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.special_evolve_pak_c");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.royal_powerup_pak");
		products.Add("com.ralratia.darknessreborn2.android.google.global.normal.special_second_pak");
		
		argInapp["pidList"] = products;
		argInapp["useStaging"] = _useStaging;
        argInapp["showLog"] = _showLog;
		// Purchases are not verified automatically by the SDK; completed purchases are closed
		// explicitly with Finish.
		argInapp["autoVerify"] = false;
		arg["Inapp"] = argInapp;

		C2SModule.Parameter argPush = new C2SModule.Parameter();
		argPush["useStaging"] = _useStaging;
        argPush["showLog"] = _showLog;
		arg["Push"] = argPush;

		C2SModule.Parameter argPromotion = new C2SModule.Parameter();
		argPromotion["useStaging"] = _useStaging;
        argPromotion["showLog"] = _showLog;
		arg["Promotion"] = argPromotion;
		
		// Callbacks are assigned before Initialize, so ResultDelegate finds them even if the SDK
		// reports the result at once.
		_onInited = initCallback;
		_onLogined = loginCallback;
		
		C2SModule.Error err;
		
        // On rejection the init callback gets the error synchronously and _inited stays false, so
        // a later Init repeats the full setup, including delegate registration.
        if(!C2SModule.Social.Initialize(arg, out err)){
            Log("Social.Initialize", err);
            _onInited(err);
            return false;
        }else{
            _inited = true;
        }
		return true;
	}
		
	public AutoLoginType GetAutoLoginType()
	{
		return _autoLoginType;
	}
	
	/// <summary>
	/// Starts a platform login when isGuest is false (null parameter) or a guest login otherwise.
	/// _isGuest is recorded so ResultDelegate can set the matching login status. A rejected request
	/// reports the error to the callback synchronously; otherwise the result comes through
	/// ResultDelegate's Sns_Login case.
	/// </summary>
	public bool Login(bool isGuest, HiveCallback callback)
	{
		_onLogined = callback;
		_isGuest = isGuest;

		C2SModule.Parameter arg = null;

		if (isGuest)
		{
			arg = new C2SModule.Parameter();
			arg["type"] = "guest";
		}
		
		C2SModule.Error err;
		
		if(!C2SModule.Sns.Login(arg, out err))
		{
			Log("Login", err);
			_onLogined(err);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Login driven by the stored auto-login type. Only Login_GuestAuto sends a guest request;
	/// Login_First, Login_HiveAuto and Login_HiveManually all send a platform login with a null
	/// parameter.
	/// </summary>
	public bool AutoLogin(HiveCallback callback)
	{
		_onLogined = callback;
			
		C2SModule.Parameter arg = null;

		switch(_autoLoginType)
		{
        case AutoLoginType.Login_GuestAuto:
            {
                arg = new C2SModule.Parameter();
                arg["type"] = "guest";
                _isGuest = true;
            }
            break;

        default:
				_isGuest = false;
				break;
		}

		C2SModule.Error err;

		if(!C2SModule.Sns.Login(arg, out err))
        {
			Log("Login", err);
			_onLogined(err);
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Asks the Promotion module for the full banner, passing the server name as a small JSON
	/// string in additionalInfo. It is the only promotion call here with forced set to false.
	/// Failures are only logged.
	/// </summary>
	public void ShowMainBanner()
	{
        C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["type"] = "fullBanner";
        arg["forced"] = false;
        arg["additionalInfo"] = "{ \"server\" : \"" + JDGameData.ServerName + "\" }"; 
        C2SModule.Error err;
		if (!C2SModule.Promotion.Show(arg, out err))
		{
			Log("ShowMainBanner", err);
		}
	}

    /// <summary>
    /// Notice popup with forced set to true, built like ShowMainBanner. Failures are only logged
    /// and nothing is reported to the caller.
    /// </summary>
    public void ShowNotice()
    {
        C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["type"] = "notice";
        arg["forced"] = true;
        arg["additionalInfo"] = "{ \"server\" : \"" + JDGameData.ServerName + "\" }";
        C2SModule.Error err;
        if (!C2SModule.Promotion.Show(arg, out err))
        {
            Log("ShowNotice", err);
        }
    }

    /// <summary>
    /// Event popup, same request shape as ShowNotice except for the type.
    /// </summary>
    public void ShowEvent()
    {
        C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["type"] = "event";
        arg["forced"] = true;
        arg["additionalInfo"] = "{ \"server\" : \"" + JDGameData.ServerName + "\" }";
        C2SModule.Error err;
        if (!C2SModule.Promotion.Show(arg, out err))
        {
            Log("ShowEvent", err);
        }
    }

    /// <summary>
    /// Offerwall popup, same request shape as ShowNotice except for the type.
    /// </summary>
    public void ShowOfferwall()
    {
        C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["type"] = "offerwall";
        arg["forced"] = true;
        arg["additionalInfo"] = "{ \"server\" : \"" + JDGameData.ServerName + "\" }";
        C2SModule.Error err;
        if (!C2SModule.Promotion.Show(arg, out err))
        {
            Log("ShowOfferwall", err);
        }
    }
	
	/// <summary>
	/// Guest sessions are refused before the SDK is called. On success the handler passes only the
	/// error to the callback, and the switch to LoginStatus_Logout happens in ResultDelegate's
	/// Sns_Logout case. A rejected request returns false without calling the callback.
	/// </summary>
	public bool Logout(HiveCallback callback)
	{
		if(GuestLogin) {
			Debug.LogError("cannot logout!! - now guest login");
			
			return false;
		}
		
		C2SModule.Error err;
		
		// The SDK completion handler gets (parameter, error); the lambda drops the parameter and
		// forwards only the error.
		if (!C2SModule.Sns.Logout(null, out err, delegate(C2SModule.Parameter arg, C2SModule.Error error){ callback(error); }))
		{
			Log("Logout", err);
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Requests user info, from Facebook when isFacebook is true and otherwise from the platform
	/// account. ResultDelegate's Sns_User case stores facebookId or userId before calling the
	/// callback.
	/// </summary>
	public bool SnsUser(HiveCallback callback, bool isFacebook = false)
	{
		_onSnsUser = callback;
		
		C2SModule.Parameter arg = new C2SModule.Parameter();
		
		if (isFacebook)
		{
			arg["type"] = "facebook";	
		}
		
		C2SModule.Error err;
		
		if(!C2SModule.Sns.User(arg, out err))
		{
			Log("SnsUser", err);
			_onSnsUser(err);
			return false;
		}
		
		return true;
	}

	public bool SnsFacebookSession(HiveCallback callback)
	{
		// Without a caller callback, the default handler continues to a Facebook user lookup and a
		// server login once the session is authorized.
		_onSnsSession = (null == callback) ? onSnsFacebookSessionCallback : callback;

		C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["type"] = "facebook";
			
		C2SModule.Error err;

		if(!C2SModule.Sns.Session(arg, out err))
		{
			Log("SnsSession", err);
			_onSnsSession(err);
			return false;
		}
		
		return true;
	}

    /// <summary>
    /// Default Facebook session continuation: on success, when ResultDelegate has marked Facebook
    /// as authorized, it fetches the Facebook user and then sends the Facebook login request to the
    /// game server only if that lookup also succeeded. Errors end the chain silently.
    /// </summary>
    private void onSnsFacebookSessionCallback(C2SModule.Error error)  
    {
        if (null != error)
            return;

        // isFacebookLogined was refreshed from the session result by ResultDelegate's Sns_Session
        // case just before this callback ran.
        if (Instance.isFacebookLogined) {

            SnsUser(delegate(C2SModule.Error error2)
                {
                    if (null == error2) {
                        Network.Instance.SendFBUserLoginReq();
                    }
                },
                true);
        }
    }
	
	/// <summary>
	/// Opens an SNS invite dialog. Only Facebook is supported, and any other type returns false
	/// without calling the callback. The message is a localized template with the selected
	/// character's name filled in, and the result, including the invited ids, comes through
	/// ResultDelegate's Sns_Message case.
	/// </summary>
	public bool SnsInvite(SNSType snsType, HiveCallback callback)
	{
		_onSnsInvite = callback;
		
		C2SModule.Parameter arg = new C2SModule.Parameter();
		C2SModule.Error err;
		
		TorchStringTable st = TorchStringTable.Instance;

		switch(snsType)
		{
		case SNSType.SNS_Type_Facebook:		
			arg["service"] = "facebook";
			arg["type"] = "inviteDialog";
			arg["message"] = string.Format(st.GetString("comm_invite_snsbody_f", true), JDGameData.GetSelectedCharData().name);
			break;
		default:
			return false;		
		}
		
		if(!C2SModule.Sns.Message(arg, out err))
		{
			Log("SnsInvite", err);
			_onSnsInvite(err);
			return false;
		}

		
		return true;
	}
	
	/// <summary>
	/// Shows the terms screen through the Social module, unlike ShowAsk and ShowHive, which use
	/// Sns.Show. Failure is only logged and returned as false.
	/// </summary>
	public bool ShowTerms()
	{
		C2SModule.Parameter arg = new C2SModule.Parameter();
		arg["type"] = "terms";
			
		C2SModule.Error err;
		
		if(!C2SModule.Social.Show(arg, out err)){
			Log("ShowTerms", err);
			return false;
		}
		
		return true;
	}
		
	/// <summary>
	/// Opens the inquiry screen through Sns.Show; the result is whether the SDK accepted the
	/// request.
	/// </summary>
	public bool ShowAsk()
	{
		C2SModule.Parameter arg = new C2SModule.Parameter();
		arg["type"] = "inquiry";
	
		C2SModule.Error err;
	
		if(!C2SModule.Sns.Show(arg, out err)){
			Log("ShowAsk", err);
			return false;
		}
	
		return true;
	}
	
	/// <summary>
	/// Opens the platform's home screen through Sns.Show.
	/// </summary>
	public bool ShowHive()
	{
		C2SModule.Parameter arg = new C2SModule.Parameter();
		arg["type"] = "home";
	
		C2SModule.Error err;
	
		if(!C2SModule.Sns.Show(arg, out err)){
			Log("ShowHive", err);
			return false;
		}
	
		return true;
	}

    /// <summary>
    /// Asks the store to restore unfinished purchases; results go to the given completion handler.
    /// False means the request itself was rejected.
    /// </summary>
    public bool Restore(C2SModule.CompletionHandler callback)
    {
		C2SModule.Error err;
		
		if(!C2SModule.Inapp.Restore(null, out err, callback))
		{
			Log("Restore", err);
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Starts a store purchase for productId. On rejection the player is told with a dialog:
	/// OperationPending gets a message asking to restore first, and any other error names the
	/// product. Only a null or non-pending error reaches the general dialog, which uses empty
	/// strings for missing error details.
	/// </summary>
	public bool Purchase(string productId, string productCode, C2SModule.CompletionHandler callback)
	{
		// productId should not be translated;
		
		C2SModule.Parameter arg = new C2SModule.Parameter();
		arg["pid"] = productId;
			
		C2SModule.Error err;
		
		if(!C2SModule.Inapp.Purchase(arg, out err, callback)) {
			Log("Purchase", err);
			
			if (null != err && C2SModule.Error.Code.OperationPending == err.code)
			{
				DialogBackground.ShowOKDialog("notice", "hive_iap_error_need_restore", new object[0]);
			}
			else
			{
				// The product's display name comes from the string table key "product_" plus
				// productCode, so a code of "gem30" reads "product_gem30".
				string productNameId = string.Format("product_{0}", productCode);
				string productName = TorchStringTable.Instance.GetString(productNameId, true);
				DialogBackground.ShowOKDialog("notice", "hive_iap_error",
					new object[] { productName, null == err ? string.Empty : err.code.ToString(), null == err ? string.Empty : err.message });
			}
			
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Closes a purchase transaction for productId once the caller has handled it; ResultDelegate's
	/// Inapp_Finish case only logs the outcome.
	/// </summary>
	public bool Finish(string productId)
	{
		// productId should not be translated;
		
		C2SModule.Parameter arg = new C2SModule.Parameter();
		arg["pid"] = productId;
			
		C2SModule.Error err;
		
		if(!C2SModule.Inapp.Finish(arg, out err)) {
			Log("Finish", err);
			
			return false;
		}
		
		return true;
	}
	
    /// <summary>
    /// Prepares the alternate product catalogue. When already prepared it completes synchronously
    /// with a null error. On rejection it shows the purchase error dialog only when productCode is
    /// non-empty, and it does not call onPrepare in that case.
    /// </summary>
    public bool Prepare(HiveCallback onPrepare, string productCode)
    {
		_onPrepare = onPrepare;
		
		if (_isPrepared)
		{
			_onPrepare(null);
			return true;
		}
		
		C2SModule.Parameter arg = new C2SModule.Parameter();
		
		// These ids are the values of lebiPidMap in the same order as the entries in
		// createLebiProductMap.
		List<string> products = new List<string>();
		
		products.Add("040101030001");
		products.Add("040101030002");
		products.Add("040101030003");
		products.Add("040101030004");
		products.Add("040101030005");
		products.Add("040101030006");
		products.Add("040101030007");
		products.Add("040101030008");
		products.Add("040101030009");
		products.Add("040101030010");
		products.Add("040101030011");
		products.Add("040101030012");
		products.Add("040101030013");
		products.Add("040101030014");
		products.Add("040101030015");
		products.Add("040101030016");
		products.Add("040101030017");
		products.Add("040101030018");
		products.Add("040101030019");
		products.Add("040101030020");
		products.Add("040101030021");
		products.Add("040101030022");
		products.Add("040101030023");
		products.Add("040101030024");
		products.Add("040101030025");
		products.Add("040101030026");
		products.Add("040101030027");
		products.Add("040101030028");
		products.Add("040101030029");
		products.Add("040101030030");
		products.Add("040101030031");
		products.Add("040101030032");
		products.Add("040101030033");
		products.Add("040101030034");
		products.Add("040101030035");
		products.Add("040101030036");
		products.Add("040101030037");
		products.Add("040101030038");
		products.Add("040101030039");
		products.Add("040101030040");
		products.Add("040101030041");
		products.Add("040101030042");
		products.Add("040101030043");
		products.Add("040101030044");
		products.Add("040101030045");
		products.Add("040101030046");
		products.Add("040101030047");
		products.Add("040101030059");
		products.Add("040101030049");
		products.Add("040101030050");
		products.Add("040101030051");
		products.Add("040101030052");
		products.Add("040101030053");
		products.Add("040101030054");
		products.Add("040101030055");
		products.Add("040101030056");
		products.Add("040101030057");
		products.Add("040101030058");
		products.Add("040101030048");
		products.Add("040101030060");
		
		
		
		arg["pidList"] = products;
		arg["useStaging"] = _useStaging;
        arg["showLog"] = _showLog;
		
        C2SModule.Error err;

        if (!C2SModule.Inapp.Prepare(arg, out err))
        {
            Log("Prepare", err);
			if (productCode.Length > 0)
			{
				string productNameId = string.Format("product_{0}", productCode);
				string productName = TorchStringTable.Instance.GetString(productNameId, true);
				DialogBackground.ShowOKDialog("notice", "hive_iap_error",
					new object[] { productName, null == err ? string.Empty : err.code.ToString(), null == err ? string.Empty : err.message });
			}
			return false;
        }
		
        return true;
    }
	
	// 마켓 purchase id 와 lebi 의 purchase id 를 매핑시킨다. 
	// 만드는 과정에서 key 목록에서 어떤 값이 누락되었는지 나중에 확인하는데 유용할 듯. 
	void createLebiProductMap()
	{
		// Rebuilt from scratch so calling it again does not hit duplicate-key exceptions from
		// Dictionary.Add.
		lebiPidMap.Clear();
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.30gems"			, "040101030001");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.50gems"			, "040101030002");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.100gems"			, "040101030003");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.300gems"			, "040101030004");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.500gems"			, "040101030005");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.1000gems"			, "040101030006");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_launch_pak"	, "040101030007");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_1"		, "040101030008");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_3"		, "040101030009");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_5"		, "040101030010");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pack_10"		, "040101030011");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_30"		, "040101030012");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_50"		, "040101030013");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_pak_100"		, "040101030014");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_25_pak"		, "040101030015");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_50_pak"		, "040101030016");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_weapon_pak1"	, "040101030017");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_weapon_pak2"	, "040101030018");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hair_pak1"		, "040101030019");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hair_pak2"		, "040101030020");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_armor_pak1"		, "040101030021");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_armor_pak2"		, "040101030022");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hand_pak1"		, "040101030023");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hand_pak2"		, "040101030024");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_boots_pak1"		, "040101030025");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_boots_pak2"		, "040101030026");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_amulet_pak1"	, "040101030027");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_amulet_pak2"	, "040101030028");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_ring_pak1"		, "040101030029");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_ring_pak2"		, "040101030030");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_talisman_pak1"	, "040101030031");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_talisman_pak2"	, "040101030032");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_stone_pak1"	, "040101030033");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_stone_pak2"		, "040101030034");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.energy_pak1"		, "040101030035");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.energy_pak2"		, "040101030036");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.pvpticket_pak1"	, "040101030037");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.pvpticket_pak2"	, "040101030038");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.enchantmat_pak1"	, "040101030039");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.enchantmat_pak2"	, "040101030040");
		
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_100_pak"		, "040101030041");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_300_pak"		, "040101030042");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_500_pak"		, "040101030043");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.sol_1000_pak"		, "040101030044");
		
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak1"	, "040101030045");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak2"	, "040101030046");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak3"	, "040101030047");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_dh_pak"		, "040101030059");		
		
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_25_pak_s"	, "040101030049");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.level_50_pak_s"	, "040101030050");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_weapon_pak1_s"	, "040101030051");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hair_pak1_s"	, "040101030052");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_armor_pak1_s"	, "040101030053");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_hand_pak1_s"	, "040101030054");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_boots_pak1_s"	, "040101030055");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_amulet_pak1_s"	, "040101030056");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_ring_pak1_s"	, "040101030057");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.ga_talisman_pak1_s", "040101030058");
		
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_xmas_pak_s"	, "040101030048");
		lebiPidMap.Add("com.ralratia.darknessreborn2.android.google.global.normal.event_dh_pak_s"	, "040101030060");				
	}

    /// <summary>
    /// Sends the push preferences. Push itself is always on, sound and the GCM and local operations
    /// are always off, and only notice, night and vibrate follow the arguments.
    /// </summary>
    public bool SetPushState(bool notiPush, bool nightPush, bool vibrate = false)
    {
		Debug.Log(string.Format("set push state - vibrate = {0}, notiPush = {1}, nightPush = {2}", vibrate, notiPush, nightPush));
		
        C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["usePush"] = true;
        arg["useNotice"] = notiPush;
        arg["useNight"] = nightPush;
        arg["sound"] = false;
        arg["vibrate"] = vibrate;
        arg["operationGCM"] = false;
        arg["operationLocal"] = false;

        C2SModule.Error err;
        if (!C2SModule.Push.Description(arg, out err))
        {
            Log("SetPushState", err);
			
            return false;
        }

		Debug.Log(string.Format("set push state  ok " ));
		
        return true;
    }

    /// <summary>
    /// Schedules local notification pushId, replacing any earlier one with the same id. The
    /// existing one is removed before the settings check, so when local push is disabled this call
    /// still clears it and then returns false.
    /// </summary>
    public bool RegisterPush(int pushId, string title, string message, long alarmTime, bool showInGame = false, bool vibrate = false)
    {
        UnregisterPush(pushId); //Unregister first

        if (!JDGameData.Settings_PushLocal)
            return false;

        C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["pushId"] = pushId;
        arg["title"] = title;
        arg["message"] = message;
        arg["ticker"] = string.Empty;
        arg["type"] = "bar";
        arg["icon"] = string.Empty;
        arg["sound"] = string.Empty;
        arg["active"] = "app";
        // alarmTime is passed through unchanged as the SDK's "after" value.
        arg["after"] = alarmTime;
        // showInGame becomes the "operationLocal" flag of this push.
        arg["operationLocal"] = showInGame;
        arg["vibrate"] = vibrate;

        C2SModule.Error err;
        if (!C2SModule.Push.Register(arg, out err))
        {
            Log("RegisterPush", err);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Cancels local notification pushId; returns false only when the SDK rejects the request.
    /// </summary>
    public bool UnregisterPush(int pushId)
    {
        C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["pushId"] = pushId;

        C2SModule.Error err;
        if (!C2SModule.Push.Unregister(arg, out err))
        {
            Log("UnregisterPush", err);

            return false;
        }

        return true;
    }
	
	/// <summary>
	/// Coroutine that downloads the version JSON and fills gvs. The raw text is stored even on
	/// error; on a download error only gvs.error is set. Missing keys or a body that isn't a JSON
	/// object leave the other fields untouched.
	/// </summary>
	public IEnumerator CheckSubMissionVersion(VersionGVS gvs)
    {
        // The query value changes every minute to bypass caches. Because "hh" is the 12-hour hour,
        // the same minute in the morning and in the evening of one day give the same value.
        var cdnUrl = Hive.CDN_Global + "version.gvs?nocache=" + System.DateTime.Now.ToString("MMddhhmm");
        Debug.Log("version url - " + cdnUrl);
        using(var www = new WWW(cdnUrl))
        {
			yield return www;

			Debug.Log(www.text);

			gvs.rawData = www.text;
	        if (!string.IsNullOrEmpty(www.error))
	        {
				gvs.error = www.error;
				yield break;	// give-up if error
	        }

			var dict = MiniJSON.Json.Deserialize(gvs.rawData) as Dictionary<string, object>;
			if(null != dict)
			{
                if (dict.ContainsKey("DeviceType"))
                    gvs.deviceType = dict["DeviceType"] as string;

                if (dict.ContainsKey("DeviceType2"))
                    gvs.deviceType2 = dict["DeviceType2"] as string;

                if (dict.ContainsKey("kind"))
                    gvs.kind = dict["kind"] as string;

                if (dict.ContainsKey("version"))
                    gvs.version = dict["version"] as string;

                if (dict.ContainsKey("ServerUrl"))
                    gvs.serverUrl = dict["ServerUrl"] as string;
			}
			
			yield break;
		}		
	}
	
    /// <summary>
    /// Coroutine that asks the CDS endpoint which game server and CDN to use for the device's MCC
    /// name and language, and fills cds. Callers check cds.result, where only 1 means the URL
    /// fields were filled.
    /// </summary>
    public IEnumerator GetServerUrl(CDSResult cds)
    {
		// The query carries the MCC name and ISO 639-1 language, which fall back to "KR" and "ko"
		// off Android.
		string cdsUrl = string.Format("https://cds.platform.example/mcc/mcc_check_v2.php?searchgid=YOUR_GAME_ID&searchmcc={0}&searchlge={1}", Hive.Instance.GetMccName(), Hive.Instance.GetLanguageIOS_639_1());
		Debug.Log(string.Format("cds_url={0}", cdsUrl));
		using (WWW www = new WWW(cdsUrl))
		{
			yield return www;

			cds.rawData = www.text;

            if (!string.IsNullOrEmpty(www.error))
            {
                cds.result = 88;
                cds.resultMsg = www.error;
                yield break;
            }

            // parse xml
            XmlDocument doc = new XmlDocument();
            // External entity resolution is disabled, so the response is parsed without fetching
            // anything it references.
            doc.XmlResolver = null;
            doc.LoadXml(www.text);

            // /mcc/result_value
            {
                XmlNode nodeResult = doc.SelectSingleNode("/mcc/result_value");
                if (null == nodeResult)
                {
                    cds.result = 99;
                    cds.resultMsg = "Parse error - /mcc/result_value";
                    yield break;
                }
                // result_value and result_msg are required even for a failing answer; the
                // remaining nodes are read only when the result is 1.
                cds.result = int.Parse(nodeResult.InnerText);
            }

            // /mcc/result_msg
            {
                XmlNode nodeResult = doc.SelectSingleNode("/mcc/result_msg");
                if(null == nodeResult)
                {
                    cds.result = 99;
                    cds.resultMsg = "Parse error - /mcc/result_msg";
                    yield break;
                }
                cds.resultMsg = nodeResult.InnerText;
            }

            // Any server result other than 1 ends here with the server's own code and message
            // kept.
            if (1 != cds.result)
                yield break;

			// /mcc/conn_ip
			{
				// conn_ip and language are optional and keep their empty defaults when absent,
				// while cloud_url and cdn_url are required.
				XmlNode nodeResult = doc.SelectSingleNode("/mcc/conn_ip");
				if(null != nodeResult)
				{
					cds.connIp = nodeResult.InnerText;
				}
			}
			
			// /mcc/language
			{
				XmlNode nodeResult = doc.SelectSingleNode("/mcc/language");
				if(null != nodeResult)
				{
					cds.langISO_639_1 = nodeResult.InnerText;
				}
			}
			
            // /mcc/cloud_url
            {
                XmlNode nodeResult = doc.SelectSingleNode("/mcc/cloud_url");
                if (null == nodeResult)
                {
                    cds.result = 99;
                    cds.resultMsg = "Parse error - /mcc/cloud_url";
                    yield break;
                }
                cds.serverUrl = nodeResult.InnerText;
            }

			// /mcc/cdn_url
			{
				XmlNode nodeResult = doc.SelectSingleNode("/mcc/cdn_url");
				if (null == nodeResult)
				{
					cds.result = 99;
					cds.resultMsg = "Parse error - /mcc/cdn_url";
					yield break;
				}
				cds.cdnUrl = nodeResult.InnerText;
			}
		}
	}
	
    /// <summary>
    /// Language string from the Android activity's getLanguage; off Android it returns an empty
    /// string.
    /// </summary>
    public string GetSystemLanguage()
    {
		if (Application.platform == RuntimePlatform.Android) 
		{
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    return currentActivity.Call<string>("getLanguage");
                }
            }
        }

        return string.Empty;
    }
	
	/// <summary>
	/// ISO 639-1 language from the activity. Off Android it falls back to "ko", which CDNRefix and
	/// GetServerUrl then see.
	/// </summary>
	public string GetLanguageIOS_639_1()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    return currentActivity.Call<string>("getLanguageISO_639_1");
                }
            }
        }

        return "ko";
    }

    /// <summary>
    /// Mobile country code from the activity; off Android it returns "0".
    /// </summary>
    public string GetMcc()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
					return currentActivity.Call<string>("getMcc");
                }
            }
        }

		return "0";
    }
	
	/// <summary>
	/// Country name from the activity's MCC; off Android it falls back to "KR". CDNRefix compares
	/// it with lowercase "cn" case-sensitively.
	/// </summary>
	public string GetMccName()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
					return currentActivity.Call<string>("getMccName");
                }
            }
        }
        
		return "KR";
    }
	
	/// <summary>
	/// Forwards the text to the activity's setToastText; it does nothing off Android.
	/// </summary>
	public void SetToastText(string i_strText)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
					currentActivity.Call("setToastText", i_strText);
                }
            }
        }
	}

	/// <summary>
	/// Passes the existing-user flag to the activity's MATInitSDK. The flag is logged on every
	/// platform, though the call is made only on Android.
	/// </summary>
	public void MATInitSDK()
	{
		bool isExistingUser = JDGameData.IsExistingUser;
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
    					currentActivity.Call("MATInitSDK", isExistingUser);
				}
			}
		}
		Debug.Log(string.Format("Unity: Existing user - {0}", isExistingUser));
	}

	/// <summary>
	/// Reports a completed purchase to the activity together with the current vid; it does nothing
	/// off Android.
	/// </summary>
	public void MATPurchaseCompleted(string productId, float price, string currencyCode, string orderId)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					currentActivity.Call("MATPurchaseCompleted", Hive.Instance.vid, productId, price, currencyCode, orderId);
				}
			}
		}
	}

	/// <summary>
	/// Returns the cached token when it is non-empty. Otherwise it asks the Android activity,
	/// caches the answer, and sets isFirstSet when that answer is non-empty or null (null is stored
	/// as empty). An empty answer leaves isFirstSet false, so the next call asks again. Off
	/// Android, or when the bridge throws, it returns an empty string.
	/// </summary>
	public string NPlayGetToken(out bool isFirstSet)
	{
		isFirstSet = false;

		try
		{
			if(_cpqToken.Length > 0)
				return _cpqToken;

			if (Application.platform == RuntimePlatform.Android)
			{
				using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
					{
						if(null == currentActivity)
						{
							Debug.LogError("currentActivity is null");
						}
						_cpqToken = currentActivity.Call<string>("NPlayGetToken");
						if(null == _cpqToken)
						{
							Debug.LogError("_cpqToken is null 2");
						}
						if(null == _cpqToken || _cpqToken.Length > 0)
						{
							if(null == _cpqToken)
							{
								_cpqToken = string.Empty;
							}
							isFirstSet = true;
						}

						return _cpqToken;
					}
				}
			}
		}
		catch (Exception)
		{
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Has the Android activity encrypt text and returns the result, with null turned into an empty
	/// string. Off Android or on any bridge exception it returns an empty string.
	/// </summary>
	public string VMPEncrypt(string text)
	{
		string encrypt_string = string.Empty;
		
		try
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
					{
						if(null == currentActivity)
						{
							Debug.LogError("currentActivity is null");
						}
						encrypt_string = currentActivity.Call<string>("VMPEncrypt", text);
						if(null == encrypt_string)
						{
							Debug.LogError("encrypt_string is null 2");
						}
						if(null == encrypt_string || encrypt_string.Length > 0)
						{
							if(null == encrypt_string)
							{
								encrypt_string = string.Empty;
							}
						}
						
						return encrypt_string;
					}
				}
			}
		}
		catch (Exception)
		{
		}
		
		return string.Empty;
	}

    /// <summary>
    /// App path from the activity's getAppPath; off Android it returns an empty string.
    /// </summary>
    public string GetAppPath()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
			using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
                    var app_path = currentActivity.Call<string>("getAppPath");
                    return app_path;
				}
			}
        }

        return string.Empty;
    }

	// android only
	public string GetMetaInfHash()
	{
		// Computed once per run on Android; later calls return the cached value.
		if (null != _hashVal)
			return _hashVal;
		
		if (Application.platform == RuntimePlatform.Android)
		{
			var now = System.DateTime.Now;
			using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					try	{
						_hashVal = currentActivity.Call<string>("getMetaInfHash");
					}
					catch
					{
						// When the activity lacks the method, the marker text is cached and
						// returned in place of a hash.
						_hashVal = "exception: no method";
					}
					
					var elapsed = System.DateTime.Now - now;
					
					return _hashVal;
				}
			}
		}
		
		// Off Android nothing is cached, and the result is an empty string on every call.
		return string.Empty;
	}

	/// <summary>
	/// For Chinese devices (MCC name "cn" or language "zh"), a stored CDN URL containing a
	/// particular host name is cleared once. The CDNRefix flag blocks a repeat, and FlushSettings
	/// persists both values.
	/// </summary>
	public void CDNRefix(){
		if(this.GetMccName() == "cn" || this.GetLanguageIOS_639_1() == "zh")
		{
			if(JDGameData.CDNUrl.Contains("ralratiausa") && JDGameData.CDNRefix == false)
			{
				JDGameData.CDNUrl = string.Empty;
				JDGameData.CDNRefix = true;
				JDGameData.FlushSettings();
                Debug.Log("CDN refixed");
                
			}
		}
	}

#endregion ManageAppLifecycle

#region PAUSE_RESUME
	/// <summary>
	/// Unity sends true when the app goes to the background and false when it returns.
	/// </summary>
	void OnApplicationPause(bool flag)
	{
		if (flag) 
		{
			OnPauseGame();
		}
		else
		{
			OnResumeGame();
		}
	}

	void OnApplicationQuit()
	{
	}

	public bool InPauseResume
	{
        get { return _inPauseResume; }
	}

	/// <summary>
	/// Intro scenes only pause audio and leave _inPauseResume and _pauseTime unchanged. Otherwise
	/// it raises the pause flag, arms the energy-full push for logged-in players, and shows the
	/// pause version of the resurrection dialog for the current game mode.
	/// </summary>
	public void OnPauseGame()
	{
		var jdConfig = JDConfig.Instance;
        if (jdConfig.IsIntro()) 
		{
			AudioManager.Instance.Pause();
            return;   // twice times calling (nothings to do)
        }

        _inPauseResume = true;

		Debug.Log("start pause");
		if (AccountManager.Instance.IsLogined ())
		{
			PushManager.SetPushWhenEnergyFull (true);			
		}

		#region TryResurrectionPopup
		// Resurrection pause dialogs apply only in gameplay, not in menus, and only when the local
		// player object has a TorchPCLocalController.
		if(!jdConfig.MenuPhase)
		{
			var localPC = ObjectManager.Instance.GetLocalPC();
			if(null != localPC)
			{
				TorchPCLocalController pc = localPC.GetComponent<TorchPCLocalController>();
				if(null != pc)
				{
					if(jdConfig.IsSingleNormal())
					{
						GameSingleResurrectDialogController.ShowPause();
					}
					else if(jdConfig.IsCrack())
					{
						GameCrackResurrectDialogController.ShowPause();
					}
					else if(jdConfig.IsPVP())
					{
						GameDeathResurrectDialogController.ShowPause();
					}
					else if(jdConfig.IsBossRaid())
					{
						GameBossResurrectDialogController.ShowPause();
					}
				}		
			}
		}
		#endregion TryResurrectionPopup

        AudioManager.Instance.Pause();
		// Recorded last, as the start of the background interval that OnResumeGame measures.
		_pauseTime = System.DateTime.Now;

	}

	/// <summary>
	/// Picks what to do after returning from the background. Intro resumes audio only. A newly
	/// obtained token sends the game to the logo scene, and so does a pause at or above the
	/// timeout. Otherwise the village recharges items through the server, server-controlled and PVP
	/// or boss-raid menus send a keep-alive, and single-player hides the pause dialog during
	/// cutscenes.
	/// </summary>
	public void OnResumeGame()
	{
        if (JDConfig.Instance.IsIntro())
        {
            _inPauseResume = false;
            AudioManager.Instance.Resume();
            return;	// twice times calling (nothings to do)
        }

		if (AccountManager.Instance.IsLogined ())
		{
			// Reverses the energy-full push that OnPauseGame armed.
			PushManager.SetPushWhenEnergyFull (false);			
		}
        
        AudioManager.Instance.Resume();

        bool is_first_set = false;
        string cpq_token = NPlayGetToken(out is_first_set);
        if (is_first_set)	// 잘못된 웹뷰 사용
        {
            _inPauseResume = false;
            // The scene is not reloaded when the logo scene is already active.
            if (Application.loadedLevelName != "DA2_logo")
            {
                SceneManager.GoToLogo();
            }
            return;
		}

		var totalSeconds = 0;
		var elapsedTime = (System.DateTime.Now - _pauseTime);
		totalSeconds = (int)elapsedTime.TotalSeconds;

		// Compared in minutes, while totalSeconds goes on to processRechargeItem: a 20-second
		// pause in the village stays below the timeout and arrives there as 20.
		if (elapsedTime.TotalMinutes >= JDConfig.PAUSE_TIMEOUT_MIN)
        {
            _inPauseResume = false;
            SceneManager.GoToLogo();
            return;
        }
        else
        {
            if(JDConfig.Instance.IsVillage())
            {
                // The coroutine clears _inPauseResume itself when it ends, so this path returns
                // before the final reset.
                StartCoroutine(processRechargeItem(totalSeconds));
                return;
            }
            else if (JDConfig.Instance.IsServerControl() || JDConfig.Instance.IsPVPMenu() || JDConfig.Instance.IsBossRaidMenu())
            {
                if (!Network.Instance.SendKeepAlive())
                    ErrorDialog.ShowNetworkClosed();
            }
            else if (JDConfig.Instance.IsSingleNormal())
            {
                // The pause dialog is hidden only while the UI camera shows exactly the cutscene
                // layer mask.
                if (UIManager.instance.uiCameras[0].camera.cullingMask == TorchCharacterController.uiCutSceneLayerMask)
                {
					GameSingleResurrectDialogController.HidePause();
                }
            }
            
            Debug.Log("resume");
        }

		_inPauseResume = false;
	}
	
	/// <summary>
	/// Shared guard for processRechargeItem and processGetSelectedCharInfoByVid; while one of them
	/// runs, the other ends at once on entry.
	/// </summary>
	private bool _inTransaction = false;

	/// <summary>
	/// Resync after a village resume: for long pauses it drops the game and community sockets, asks
	/// the game server to recharge items, then sends a keep-alive to the community server. A
	/// transport error leaves the scene (to the character menu from the village), and a user error
	/// code only shows a popup.
	/// </summary>
	private IEnumerator processRechargeItem(int elapsed)
    {
        if (_inTransaction)
            yield break;
        _inTransaction = true;

		// Strictly more than 15 seconds: a pause of 16 closes both sockets, while 15 keeps them.
		if (elapsed > 15) // close force
		{
			Network.Instance.GetSocket().Close();
			CommClient.Instance.GetSocket().Close();
            Debug.Log(string.Format("[OnResumeGame] close socket - pause time {0}", elapsed));
		}
		
		RPCContext rpc = new RPCContext();
		
        TorchSpinner.Instance.ShowSpinner(true);
        yield return StartCoroutine(Network.Instance.RPC_RechargeItemReq(rpc));
        TorchSpinner.Instance.ShowSpinner(false);
		
		if (RPCContext.RPCError.OK != rpc._errorCode)
		{
            if (JDConfig.Instance.IsVillage())
            {
                Debug.LogError("[OnResumeGame] reconnect failed -> goto char menu");
                SceneManager.Instance.OpenCharScene(TorchItemDef.CharClass.All);
            }
            else
            {
                // 다른 상태에서는 팝업으로 안내 후 마을로 이동한다. 여기서는 마을로 이동시킨다.
                Debug.LogError("[OnResumeGame] reconnect failed -> goto village");
                yield return StartCoroutine(SceneManager.Instance.GoToVillage());
            }
		}
		else if (0 != rpc._userErrorCode)
		{
            Debug.LogError("[OnResumeGame] reconnect failed -> error popup");
            ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
		}
		
		// The same RPC context is reused for the keep-alive, so the recharge results are cleared
		// first.
		rpc.Clear();

        yield return StartCoroutine(CommClient.Instance.RPC_KeepAliveReq(rpc));
        if (RPCContext.RPCError.OK == rpc._errorCode)
        {
            Debug.Log("[OnResumeGame] community server connected");
        }
        else
        {
            Debug.LogError("[OnResumeGame] community server reconenect failed.");
        }

        Debug.Log("resume in recharge energy coroutine");
        _inTransaction = false;

        _inPauseResume = false;
	}
#endregion RESUME

#region UTIL
	/// <summary>
	/// Lets the Android activity run its GameExit before Unity quits; other platforms only call
	/// Application.Quit.
	/// </summary>
	public static void ExitGame()
	{
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = cls.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    currentActivity.Call("GameExit");
                }
            }
        }
        
        Application.Quit();
	}
	
    /// <summary>
    /// Null errors are ignored, so callers can pass the out error from any SDK call. Otherwise it
    /// logs "name: error log( code ) : message" as an error.
    /// </summary>
    public static void Log(string funcName, C2SModule.Error error)
    {
        if (null == error)
            return;

		string str = funcName + ": error log( " + error.code + " ) : " + error.message;
		Debug.LogError(str);
    }
#endregion UTIL

#region C2SMODULE_CALLER
	/// <summary>
	/// True only when the device's system language is Korean.
	/// </summary>
	private static bool CheckAgreement() {
		return (SystemLanguage.Korean == Application.systemLanguage);
	}
#endregion C2SMODULE_CALLER
	
#region AGENT

	/// <summary>
	/// Handles the SDK's account-selection login: the game server provides a summary of the
	/// character on usedVid, and both accounts are sent back to the SDK with Sns.Login type
	/// "select". The player's pick returns through ResultDelegate's Sns_Login case, and a rejected
	/// request goes to the stored login callback.
	/// </summary>
	private IEnumerator processGetSelectedCharInfoByVid(string currentVid, string usedVid) {
		if(_inTransaction)
			yield break;
        _inTransaction = true;
		
        TorchSpinner.Instance.ShowSpinner(true);
        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_HiveSelectedCharInfoReq(rpc, usedVid));
        TorchSpinner.Instance.ShowSpinner(false);
		
		// The guard is released right after the RPC, before any error dialog or SDK call.
		_inTransaction = false;
		
		// An RPC error other than OK, TIMEOUT or SOCKET_ERROR falls through to deserialization
		// below.
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (0 != rpc._userErrorCode)
			{
                ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		case RPCContext.RPCError.TIMEOUT:
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowRequestFailed();
			yield break;
		}
        var ans = Network.Instance.Deserialize<obritia.Game.HiveSelectedCharInfoAns>(rpc._ans);

		if(ans.errorCode != obritia.Common.ErrorCode.OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		
		C2SModule.Parameter argCurrent = new C2SModule.Parameter();
       	argCurrent["vid"] = currentVid;

       	C2SModule.Parameter currentData = new C2SModule.Parameter();
		var st = TorchStringTable.Instance;
       	// Each account summary maps localized labels to display values, so the keys are translated
       	// strings. A character shows as name, class and level, e.g. "Name (Class Lv.30)".
       	currentData[st.GetString("common_last_play_char", true)] = string.Format("{0} ({1} Lv.{2})", JDGameData.Name, JDGameData.GetClassTypeName(JDGameData.GetSelCharClassType()), JDGameData.Level);
		currentData[st.GetString("common_char_count", true)] = JDGameData.GetCharCount().ToString();
		currentData[st.GetString("Gem", true)] = JDGameData.Gem.ToString();
		currentData[st.GetString("Gold", true)] = JDGameData.Gold.ToString();
		argCurrent["data"] = currentData;

       	C2SModule.Parameter argUsed = new C2SModule.Parameter();
       	argUsed["vid"] = usedVid;

       	C2SModule.Parameter usedData = new C2SModule.Parameter();
		// When the other account has no character, the localized "not_exist" text is shown in
		// place of its name.
		string charName = TorchStringTable.Instance.GetString("not_exist", true);
		if (ans.charName.Length > 0)
		{
			charName = string.Format("{0} ({1} Lv.{2})", ans.charName, JDGameData.GetClassTypeName(ans.classType), ans.level);
		}
       	usedData[st.GetString("common_last_play_char", true)] = charName;
		usedData[st.GetString("common_char_count", true)] = ans.charCount.ToString();
		usedData[st.GetString("Gem", true)] = ans.gem.ToString();
		usedData[st.GetString("Gold", true)] = ans.gold.ToString();
		argUsed["data"] = usedData;

		C2SModule.Parameter arg = new C2SModule.Parameter();
        arg["type"] = "select";
        arg["currentVidData"] = argCurrent;
        arg["usedVidData"] = argUsed;

        C2SModule.Error err;
		
        if (!C2SModule.Sns.Login(arg, out err))
        {
            Log("Api.Sns_Login(Select)", err);
            _onLogined(err);
        }
	}

#endregion AGENT

#region C2SMODULE_CALLBACK_HANDLER
	/// <summary>
	/// Maps the SDK's login type text: "platform" to Login_HiveAuto, "guest" to Login_GuestAuto,
	/// "authorized" to Login_HiveManually. Null or anything else gives Login_First.
	/// </summary>
	private void setAutoLoginType(string authType)
	{
		if(null != authType && authType.Equals("platform"))
		{
			_autoLoginType = AutoLoginType.Login_HiveAuto;
		}
		else if(null != authType && authType.Equals("guest"))
		{
			_autoLoginType = AutoLoginType.Login_GuestAuto;
		}
		else if(null != authType && authType.Equals("authorized"))
		{
			_autoLoginType = AutoLoginType.Login_HiveManually;
		}
		else
		{
			_autoLoginType = AutoLoginType.Login_First;
		}
	}
	
    /// <summary>
    /// Single handler for every asynchronous SDK result. Each case updates this object's state from
    /// the result and then calls the callback stored by the matching request method; cases without
    /// a stored callback return early. Any error is logged once at the start and may be logged
    /// again inside its case.
    /// </summary>
    private void ResultDelegate(C2SModule.Api api, C2SModule.Parameter arg, C2SModule.Error error)
    {
        Log("ResultDelegate", error);
		

		switch (api)
		{
		case C2SModule.Api.Social_Initialize:
			{
				// Without an init callback the result is dropped, and did and isAuthorized stay
				// unchanged.
				if(null == _onInited)
					return;
					
				if(null != error)
				{
					Log("Api.Social_Initialize", error);
					_onInited(error);
				}					
				else
				{
					if(arg.ContainsKey("isAuthorized"))
					{
						isAuthorized = (bool)arg["isAuthorized"];
                    }
                    else
                    {
                        isAuthorized = false;
                    }
					did = arg["did"] as string;
					
					// The init callback runs before the auto-login type below is updated, so
					// GetAutoLoginType read inside that callback still returns the previous value.
					_onInited(null);
					
					if(arg.ContainsKey("autoLoginType"))
					{
						string authType = arg["autoLoginType"] as string;
						setAutoLoginType(authType);
					}
                    else
                    {
						_autoLoginType = AutoLoginType.Login_First;
					}

                    Debug.Log(string.Format("[HiveInit] autoLoginType = {0}", _autoLoginType));
				}						
			}
			break;
		case C2SModule.Api.Sns_Login:
			{
				if(null == _onLogined)
				{
					Debug.LogError("[HiveLogin] login callback not specified");
					return;
				}
					
				if(null != error)
				{
					Log("Api.Sns_Login", error);
					_onLogined(error);
				}
				else
				{	
					// select char login
					if(arg.ContainsKey("type"))
					{
						string type = arg["type"] as string;
						if(null != type && type.Equals("select"))
						{
							string currentVid = arg["currentVid"] as string;
							string usedVid = arg["usedVid"] as string;
							StartCoroutine(processGetSelectedCharInfoByVid(currentVid, usedVid));
							return;
						}
					}

					string vidRet = arg["vid"] as string;

					// 게스트 상황에서 계정 전환. 정리 로직 구현되어 있지 않으니, 모두 지웁니다. 
					if(_loginStatus == LoginStatus.LoginStatus_GuestLogin && vid.Length > 0 && vid != vidRet)
					{
						Debug.Log(string.Format("[Api.Sns_Login] delete guest {0}, login {1}", vid, vidRet));
						this.Clear();
						JDGameData.ClearChars();
						AccountManager.Instance.Clear();
						Network.Instance.GracefulClose();
						CommClient.Instance.GracefulClose();

						DialogBackground.ShowOKDialogSimple(TorchStringTable.Instance.GetString("notice", true),
							TorchStringTable.Instance.GetString("hive_relogin_ok", true), ErrorDialog.DEFAULT_EXIT_CALLBACK);
						
						return;
					}
					
					// The status comes from the request's _isGuest flag, not from the result
					// itself.
					_loginStatus = _isGuest ? LoginStatus.LoginStatus_GuestLogin : LoginStatus.LoginStatus_HiveLogin;
					
					vid = vidRet;
					sessionKey = arg["sessionToken"] as string;
					// uid is optional in the result; when absent, the previous value is kept.
					if(arg.ContainsKey("uid"))
						uid = arg["uid"] as string;
                    _onLogined(null);
				}					
			}
			break;
		case C2SModule.Api.Sns_Logout:
			if(null == error)
			{
				_loginStatus = LoginStatus.LoginStatus_Logout;
			}
			break;
		case C2SModule.Api.Inapp_Description:
			if(null == error)
			{
				// Each list entry is expected to be a dictionary with the listed keys. A missing
				// list is logged and the results are dropped.
				List<object> itemList = arg["list"] as List<object>;
				if(null == itemList)
				{
					Debug.LogError("Api.Inapp_Description: itemList is null");
					return;
				}

				Debug.Log(string.Format("Inapp_Description OK. {0}", itemList.Count));

				foreach(var item in itemList)
				{
					var dict = item as Dictionary<string, object>;

					var info = new Hive.MarketProductInfo();
					info.pid = dict["pid"] as string;
					info.formattedString = dict["formattedString"] as string;
					info.localizedTitle = dict["localizedTitle"] as string;
					info.localizedDescription = dict["localizedDescription"] as string;
					info.currencyCode = dict["currencyCode"] as string;

					var amountMicros = (long)dict["amountMicros"];
					// Prices arrive in micro-units: 1990000 becomes 1.99.
					info.amount = (double)amountMicros / 1000000.0;

					products.Add(info);
				}				
			}
			else
			{
				Log("Api.Inapp_Description", error);
			}
			break;
		case C2SModule.Api.Sns_User:
			if (null == _onSnsUser)
				return;

			if (null != error)
			{
				Log("Api.Sns_User", error);
				_onSnsUser(error);
			}
			else
			{
				bool isFacebook = false;

				// A result tagged with service "facebook" updates the Facebook fields; any other
				// result reads the platform user list.
				if (arg.ContainsKey("service") && arg["service"].Equals("facebook"))
				{
					isFacebook = true;
				}

				if(isFacebook)
				{
						if (arg.ContainsKey("uid"))
						{
                            isFacebookLogined = true;
			                facebookId = arg["uid"] as string;
                        }
						else
						{
                            facebookId = string.Empty;
						}
				}
				else
				{		
					// Only the first entry's nickName is used as userId; an empty list leaves
					// userId as it was.
					var list = arg["list"] as List<object>;
					if(null == list){
						_onSnsUser(error);
						break;
					}

					foreach(var item in list)
					{
						var dict = item as Dictionary<string,object>;
						userId = dict["nickName"] as string;
						break;
					}
				}

				_onSnsUser(error);
			}
			break;
		case C2SModule.Api.Sns_Session:
			{
				if(null == _onSnsSession)
					return;
									
				if(null != error)
				{
					Log("Api.Sns_Session", error);
					_onSnsSession(error);						
				}
				else
				{
					// Facebook counts as logged in only when the result has a true "isAuthorized";
					// a missing flag resets it to false.
					isFacebookLogined = false;
					
					if(arg.ContainsKey("isAuthorized") && (bool)arg["isAuthorized"])
					{
						isFacebookLogined = true;
					}
					
					// The session token replaces sessionKey only when Facebook is not authorized.
					if(!isFacebookLogined)
					{
						if (arg.ContainsKey("sessionToken"))
						{
							sessionKey = arg["sessionToken"] as string;						
						}
					}

					_onSnsSession(error);						
				}					
			}
			break;
		case C2SModule.Api.Sns_Message:
			{
            	if(null == _onSnsInvite)
					return;
				
				if(null != error)
				{
					Log("Api.Sns_Message", error);
					_onSnsInvite(error);
				}
				else
				{
					if(arg.ContainsKey("service"))
					{
						string snsType = arg["service"] as string;

						// Only Facebook results carrying "facebookId" replace the invited id list;
						// other results keep the old list.
						if(snsType == "facebook" && arg.ContainsKey("facebookId"))
						{
							invitedFbIds = arg["facebookId"] as List<object>;
						}					
					}
					_onSnsInvite(error);
				}
			}
			break;
		case C2SModule.Api.Inapp_Purchase:
			{
				// Purchase outcomes go to the completion handler passed to Purchase; here they are
				// only logged.
				if(null != error)
				{
					Log("Api.Inapp_Purchase", error);
				}
			}
			break;
		case C2SModule.Api.Inapp_Finish:
			{
				if(null == error)
				{
					Debug.Log("Api.Inapp_Finish: OK");
				}
				else
				{
					Log("Api.Inapp_Finish", error);
				}
			}						
			break;
		default:
			break;
        }
    }
#endregion C2SMODULE_CALLBACK_HANDLER

#region DEBUG

    /// <summary>
    /// Recursively flattens a parameter tree into "path = value" lines. List items add "[index]"
    /// and dictionary entries add "&gt;[key]" to the prefix, and empty containers print "{}". For
    /// example a dictionary holding "a" mapped to a list of 1 and 2, with an empty prefix, gives
    /// "&gt;[a][0] = 1" and "&gt;[a][1] = 2".
    /// </summary>
    private static void logParameterImpl(StringBuilder sb, object param, string prefix)
    {
        if (null == param)
        {
            sb.AppendLine(string.Format("{0} = null", prefix));
            return;
        }

        var list = (param as List<object>);
        if (null != list)
        {
            if (0 == list.Count)
            {
                sb.AppendLine(string.Format("{0} = {{}}", prefix));
                return;
            }

            for (var i = 0; i < list.Count; ++i)
            {
                logParameterImpl(sb, list[i], string.Format("{0}[{1}]", prefix, i));
            }
            return;
        }

        var dict = (param as Dictionary<string, object>);
        if (null != dict)
        {
            if (0 == dict.Count)
            {
                sb.AppendLine(string.Format("{0} = {{}}", prefix));
                return;
            }

            foreach (var o in dict)
            {
                logParameterImpl(sb, o.Value, string.Format("{0}>[{1}]", prefix, o.Key));
            }
            return;
        }

        sb.AppendLine(string.Format("{0} = {1}", prefix, param.ToString()));
    }

    /// <summary>
    /// Starts the buffer with msg and walks param through the same list and dictionary checks,
    /// using an empty prefix when none is given.
    /// </summary>
    private static void logParameter(C2SModule.Parameter param, string msg, string prefix = null)
    {
        if (null == prefix)
            prefix = string.Empty;

        var sb = new StringBuilder();
        sb.AppendLine(msg);

        logParameterImpl(sb, param, prefix);
    }

#endregion DEBUG

}
