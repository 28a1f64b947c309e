/*
 * Keeps the account and session state as one persistent MonoBehaviour and runs the login sequence
 * as coroutines. StartLogin or RetryLogin stores the callbacks and starts Process_Login.
 * Process_Login connects to the login server, then polls until OnServerLoginOK sets the logged-in
 * flag. It then connects to the game server and fetches the character list. Each failure path
 * reports through the stored fail callback, and success sets the completed flag and fires the OK
 * callback. The character helpers turn server answers into JDGameData save records.
 */
using PridaRix;
using obritia.Common;
using obritia.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AccountManager : MonoBehaviour
{
    /// <summary>
    /// Filled only by OnServerLoginOK and reset to zero by Clear.
    /// </summary>
    private ulong _authKey;
	/// <summary>
	/// Set both by the Instance getter and by Awake, so whichever component wakes first becomes the
	/// shared instance.
	/// </summary>
	private static AccountManager _instance = null;
    private uint _usn;
    /// <summary>
    /// Becomes true in OnServerLoginOK. RPC_LoginToLoginServer polls this flag to know when the
    /// login-server reply has arrived, so every new attempt must reset it to false first.
    /// </summary>
    private bool _logined;
    /// <summary>
    /// Set only in OnLoginComplete, after the character list has been applied.
    /// </summary>
    private bool _loginCompleted;
    private LoginFailCallback _onLoginFailed;
    private LoginOKCallback _onLoginOK;
    /// <summary>
    /// Holds the running login-server wait coroutine so RetryLogin can stop it by reference.
    /// </summary>
    private Coroutine _RPC_LoginServer;
    private GameObject _loginObj;
    
    private string _id = string.Empty;
    private string _userName = string.Empty;
    private string _authCode = string.Empty;
    private string _accessToken = string.Empty;
    private string _serverId = string.Empty;
    private bool _checkAntiAddiction = true;
    
    public static AccountManager Instance
    {
        get
        {
            // Lazy lookup: reuse a component already in the scene, otherwise create a host
            // GameObject for one.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(AccountManager)) as AccountManager;
                if (_instance == null)
                {
                    new GameObject
                    {
                        name = "AccountManager"
                    }.AddComponent<AccountManager>();
                    // AddComponent runs Awake, which already assigns _instance; the second search
                    // finds that same component.
                    _instance = FindObjectOfType(typeof(AccountManager)) as AccountManager;
                }
            }
            return _instance;
        }
    }

    public static void DestroyInstance()
    {
        if (null != _instance)
        {
            // Clearing the field means the next Instance access builds a fresh manager.
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    public string Id
    {
        get
        {
            return _id;
        }
    }

    public string UserName
    {
        get
        {
            return _userName;
        }
    }

    public string AuthCode
    {
        get
        {
            return _authCode;
        }
    }

    public string AccessToken
    {
        get
        {
            return _accessToken;
        }
    }

    public uint USN
    {
        get
        {
            return _usn;
        }
        set
        {
            _usn = value;
        }
    }

    public ulong AuthKey
    {
        get
        {
            return _authKey;
        }
    }

    public string ServerId
    {
        get
        {
            return _serverId;
        }
        set
        {
            _serverId = value;
        }
    }
    
    public bool IsLogined()
    {
        return _logined;
    }

    public bool IsLoginCompleted()
    {
        return _loginCompleted;
    }

    public bool CheckAntiAddiction
    {
        get
        {
            return this._checkAntiAddiction;
        }
        set
        {
            this._checkAntiAddiction = value;
        }
    }

    /// <summary>
    /// Names the stages of a resource-download flow: confirm, download, failure, end.
    /// </summary>
    public enum DownloadStatus
    {
        ConfirmDownload,
        DownloadResources,
        DownloadFailed,
        End
    }

    /// <summary>
    /// errorCode360 carries a secondary numeric code. It is non-zero only when OnClientLoginFail
    /// passes one through; the other failure paths send 0 and an empty message.
    /// </summary>
    public delegate void LoginFailCallback(ErrorCode errorCode, int errorCode360, string errorMsg);

    public delegate void LoginOKCallback();

    private void Awake()
    {
        _instance = this;
        // Keeps the manager and its login state alive across scene loads.
        DontDestroyOnLoad(transform.gameObject);
        UnityEngine.Object.DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Resets account and session values but leaves the stored callbacks and _serverId untouched.
    /// </summary>
    public void Clear()
    {
        _id = string.Empty;
        _userName = string.Empty;
        _authCode = string.Empty;
        _accessToken = string.Empty;
        _authKey = 0UL;
        _usn = 0;
        _logined = false;
        _loginCompleted = false;
        _checkAntiAddiction = true;
    }

    public void OnClientLoginOK(string id, string authCode)
    {
        string serverIp = string.Empty;
        _id = id;
        _authCode = authCode;
        serverIp = JDGameData.ServerUrl;
        JDGameData.ServerUrl = serverIp;
        // Started by name rather than by handle so that RetryLogin, OnClientLoginFail and
        // OnServerLoginFail can stop it with StopCoroutine("Process_Login").
        StartCoroutine("Process_Login", serverIp);
    }

    public void RetryLogin()
    {
        // Both coroutines are stopped before restarting, so two login sequences never poll the
        // same _logined flag at once.
        if (_RPC_LoginServer != null)
        {
            StopCoroutine(_RPC_LoginServer);
        }
        StopCoroutine("Process_Login");
        _logined = false;
        // Reuses the stored id and the current Hive session key, and keeps the callbacks from the
        // last StartLogin.
        OnClientLoginOK(_id, Hive.Instance.sessionKey);
    }

    public void StartLogin(string id, string authCode, LoginOKCallback onLoginOK, LoginFailCallback onLoginFailed)
    {
        _logined = false;
        _onLoginOK = onLoginOK;
        _onLoginFailed = onLoginFailed;
        // The auth code sent onward is the Hive session key.
        OnClientLoginOK(id, Hive.Instance.sessionKey);
    }

    public void OnClientLoginFail(int errorCode, string errorMsg)
    {
        StopCoroutine("Process_Login");
        TorchSpinner.Instance.ShowSpinner(false);
        if (_onLoginFailed != null)
        {
            // Reported as an auth failure, with the caller's numeric code passed in the
            // errorCode360 slot.
            _onLoginFailed(ErrorCode.ERRORCODE_CLIENT_FAIL_AUTH, errorCode, errorMsg);
        }
    }

    public void OnServerLoginOK(string id, string accessToken, string userName, ulong authKey)
    {
        UIManager.instance.EnableTopMostControl(true);
        _id = id;
        _accessToken = accessToken;
        _userName = userName;
        _authKey = authKey;
        // Setting this ends the polling loop in RPC_LoginToLoginServer, which then reports OK.
        _logined = true;
        // The login-server connection is closed because Process_Login next connects to the game
        // server through Network.
        LoginClient.Instance.GracefulClose();
    }

    public void OnServerLoginFail(ErrorCode errorCode)
    {
        // Also reached from Process_Login when the game server answers with a user error code.
        StopCoroutine("Process_Login");
        TorchSpinner.Instance.ShowSpinner(false);
        LoginClient.Instance.GracefulClose();
        if (_onLoginFailed != null)
        {
            _onLoginFailed(errorCode, 0, string.Empty);
        }
    }

    public void OnLogout()
    {
        PushManager.SetPushWhenEnergyFull(true);
        Hive.ExitGame();
    }

    private IEnumerator RPC_LoginToLoginServer(RPCContext rpc, string userId)
    {
        if (!LoginClient.Instance.SendLoginToLoginServer(_id, userId, _authCode))
        {
            rpc._errorCode = RPCContext.RPCError.SOCKET_ERROR;
        }
        else
        {
            TorchSpinner.Instance.ShowSpinner(true);
            var count = 0;
            // Polls every 0.1 seconds rather than waiting on an event, and checks for a timeout
            // and a dropped socket on each pass.
            while (!_logined)
            {
                // The counter is raised before the compare, so the 201st check fails. That allows
                // about 200 waits of 0.1 seconds, roughly 20 seconds, before TIMEOUT.
                if (200 < (count = count + 1))
                {
                    TorchSpinner.Instance.ShowSpinner(false);
                    rpc._errorCode = RPCContext.RPCError.TIMEOUT;
                    yield break;
                }

                // A closed socket ends the wait at once as SOCKET_ERROR instead of waiting out the
                // timeout.
                if (!LoginClient.Instance.GetSocket().IsConnected())
                {
                    TorchSpinner.Instance.ShowSpinner(false);
                    rpc._errorCode = RPCContext.RPCError.SOCKET_ERROR;
                    yield break;
                }

                yield return new WaitForSeconds(0.1f);
            }
            
            TorchSpinner.Instance.ShowSpinner(false);
            rpc._errorCode = RPCContext.RPCError.OK;
        }
    }

    private IEnumerator Process_Login(string serverIp)
    {
        LogoController.ShowProgressText(TorchStringTable.Instance.GetString("login_login_server", true));

        // Allows at most two attempts: a socket error on the first closes the socket and loops
        // once more. A connect failure or a timeout stops the sequence with no retry, and OK
        // leaves the loop.
        for (int i = 0; i < 2; i++)
        {
            var rpcLogin = new RPCContext();
            // A fresh RPCContext per attempt keeps an earlier attempt's error code from leaking
            // into the next check.
            yield return StartCoroutine(LoginClient.Instance.RPC_Connect(rpcLogin, serverIp, 10000));
            
            if (rpcLogin._errorCode != RPCContext.RPCError.OK)
            {
                if (null != _onLoginFailed)
                {
                    _onLoginFailed(ErrorCode.ERRORCODE_CLIENT_FAIL_CONNECT, 0, string.Empty);
                }
                yield break;
            }
            
            string userId = string.Empty;
            
            userId = Hive.Instance.userId;
            _RPC_LoginServer = StartCoroutine(RPC_LoginToLoginServer(rpcLogin, userId));
            yield return _RPC_LoginServer;

            if (rpcLogin._errorCode == RPCContext.RPCError.SOCKET_ERROR)
            {
                if (i > 0 && null != _onLoginFailed)
                {
                    _onLoginFailed(ErrorCode.ERRORCODE_CLIENT_FAIL_CONNECT, 0, string.Empty);
                    yield break;
                }
                
                // Closing here lets the second RPC_Connect open a new connection.
                LoginClient.Instance.GetSocket().Close();
            }
            else if (rpcLogin._errorCode == RPCContext.RPCError.TIMEOUT)
            {
                if (null != _onLoginFailed)
                {
                    _onLoginFailed(ErrorCode.ERRORCODE_CLIENT_FAIL_CONNECT_LOGIN_SERVER, 0, string.Empty);
                }

                yield break;
            }
            else
            {
                break;
            }
        }
        
        LogoController.ShowProgressText(TorchStringTable.Instance.GetString("login_game_server", true));
        var rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_ConnectAndLoginReq(rpc, GameServerType.GAME_SERVER));
        
        if (rpc._errorCode != RPCContext.RPCError.OK)
        {
            if (null != _onLoginFailed)
            {
                // A socket error maps to the generic connect failure. Any other transport error,
                // such as a timeout, maps to the login-server connect failure.
                _onLoginFailed((rpc._errorCode == RPCContext.RPCError.SOCKET_ERROR) ? ErrorCode.ERRORCODE_CLIENT_FAIL_CONNECT : ErrorCode.ERRORCODE_CLIENT_FAIL_CONNECT_LOGIN_SERVER, 0, string.Empty);
            }
            yield break;
        }
        
        // The transport succeeded but the server refused the login. Its code is cast to ErrorCode
        // and sent through OnServerLoginFail, which also closes the login client.
        if (rpc._userErrorCode != 0U)
        {
            OnServerLoginFail((ErrorCode) rpc._userErrorCode);
            yield break;
        }

        // A new context keeps the game-login result fields from being read as the character-list
        // result.
        rpc = new RPCContext();
        JDSaveData_v1.PerCharData selectedChar = null;
        yield return StartCoroutine(Network.Instance.RPC_CharListReq(rpc));
        
        // A failed character-list request calls only the fail callback and stops here. No slot
        // is saved.
        if (rpc._errorCode != RPCContext.RPCError.OK)
        {
            CallOnLoginFailed((rpc._errorCode == RPCContext.RPCError.SOCKET_ERROR) ? ErrorCode.ERRORCODE_CLIENT_FAIL_CONNECT : ErrorCode.ERRORCODE_CLIENT_FAIL_CONNECT_LOGIN_SERVER);
            yield break;
        }
        else
        {
            CharListAns ans = Network.Instance.Deserialize<CharListAns>(rpc._ans);
            selectedChar = SetCharList(ans);
        }

        // Null when the list is empty. The saved slot is then left
        // unchanged.
        if (selectedChar != null)
        {
            JDGameData.SaveSlotNo(selectedChar.slotNo);
        }
        // Reached whether or not any character exists.
        OnLoginComplete();
    }

    private void OnLoginComplete()
    {
        // Every path through Process_Login ends with the spinner hidden, including success.
        TorchSpinner.Instance.ShowSpinner(false);
        _loginCompleted = true;
        if (null != _onLoginOK)
        {
            _onLoginOK();
        }
    }

    private void CallOnLoginFailed(ErrorCode errorCode)
    {
        TorchSpinner.Instance.ShowSpinner(false);
        if (null != _onLoginFailed)
        {
            // The game-server connection is closed only when a fail callback is registered.
            Network.Instance.GracefulClose();
            _onLoginFailed(errorCode, 0, string.Empty);
        }
    }
    
    /// <summary>
    /// Rebuilds the local character list from the server answer and returns the first character in
    /// answer order, or null when the list is empty.
    /// </summary>
    public JDSaveData_v1.PerCharData SetCharList(CharListAns ans)
    {
        JDGameData.ClearChars();
        JDSaveData_v1.PerCharData charData = null;
        // Each record is added to JDGameData before its fields are filled.
        foreach (var c in ans.chars)
        {
            var charData2 = new JDSaveData_v1.PerCharData();
            charData2.slotNo = c.slotNo;
            JDGameData.AddChar(charData2);
            charData2.charNo = c.csn;
            charData2.classType = c.classType;
            charData2.exp = 0U;
            charData2.level = c.level;
            charData2.langId = c.langId;
            charData2.name = c.name;
            charData2.slotNo = c.slotNo;
            charData2.curStageNo = 0U;
            // Stage progress is the highest stage number plus one. For example, stages 3, 7 and 5
            // give 8, and no stages give 1.
            foreach (var stageInfo in charData2.stages)
            {
                charData2.curStageNo = Math.Max(stageInfo.stageNo, charData2.curStageNo);
            }
            charData2.curStageNo++;
            if (charData == null)
            {
                charData = charData2;
            }
            // Equipped items are appended only when no item with the same iid is already present.
            // If two entries share iid 42, only the first is kept.
            foreach (var itemInfo in c.euipqedItems)
            {
                var flag = false;
                foreach (var itemInfo2 in charData2.items)
                {
                    if (itemInfo2.iid == itemInfo.iid)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    charData2.items.Add(itemInfo);
                }
            }
            
        }
        // Class-unlock data must be initialised from the same answer before the item lookup below
        // can return anything.
        ClassUnlockManager.Init(ans);
        var itemInfo3 = ClassUnlockManager.GetItemInfo(5000000U);
        if (itemInfo3 != null)
        {
            // When the unlock data holds this item, its stack count is added to the available slot
            // number.
            JDConfig.Instance.AvailSlotNo += itemInfo3.stackCount;
        }
        return charData;
    }

    /// <summary>
    /// AddRange appends to toData's lists, so callers pass an empty record, as SetCharInfo does, to
    /// avoid mixing in old entries.
    /// </summary>
    public static void CopyCharData(CharacterTotalInfo fromData, JDSaveData_v1.PerCharData toData)
    {
        toData.charNo = fromData.simpleInfo.charNo;
        toData.classType = fromData.simpleInfo.objectType;
        toData.exp = fromData.simpleInfo.exp;
        toData.invenSize = fromData.simpleInfo.invenSize;
        toData.items.AddRange(fromData.items);
        toData.level = fromData.simpleInfo.level;
        toData.langId = fromData.simpleInfo.langId;
        toData.name = fromData.simpleInfo.name;
        toData.skills.AddRange(fromData.skills);
        toData.slotNo = fromData.simpleInfo.slotNo;
        toData.stages.AddRange(fromData.stages);
        toData.setItemInfos.AddRange(fromData.setItemInfos);
        toData.runes.AddRange(fromData.runeInfos);
        toData.runeSetNo = fromData.runeSetNo;
        toData.curStageNo = 0U;
        
        foreach (var stageInfo in fromData.stages)
        {
            toData.curStageNo = Math.Max(stageInfo.stageNo, toData.curStageNo);
        }
        // Same rule as SetCharList: the highest stage number plus one, or 1 with no stages.
        toData.curStageNo++;
    }
    
    /// <summary>
    /// Applies a character-select answer only when it carries no error, and returns false otherwise
    /// without touching saved data.
    /// </summary>
    public bool SetCharInfo(CharSelectAns ans)
    {
        if (ans.errorCode == ErrorCode.ERRORCODE_NONE)
        {
            var charData2 = new JDSaveData_v1.PerCharData();
            CopyCharData(ans.charData, charData2);
            // Deleting the slot first makes the add replace that slot's character instead of
            // duplicating it.
            JDGameData.DeleteChar(charData2.slotNo);
            JDGameData.AddChar(charData2);
            JDGameData.SelectChar(ans.charData.simpleInfo.slotNo);
            JDGameData.VIPLevel = ans.userData.vipLevel;
            // A zero end time means no active subscription and is stored as DateTime.MinValue. Any
            // other value is converted to local time.
            JDGameData.MonthSolEndDateTime = ans.monthSolEndTime > 0U ? TimeUtil.ToDateTimeLocal(ans.monthSolEndTime) : DateTime.MinValue;
            JDGameData.MonthSolPlusEndDateTime = ans.monthSolPlusEndTime > 0U ? TimeUtil.ToDateTimeLocal(ans.monthSolPlusEndTime) : DateTime.MinValue;
            return true;
        }
        return false;
    }
}
