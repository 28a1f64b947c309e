/*
 * Builds and shows the game's modal notice and error dialogs as static helpers over
 * DialogBackground. Most helpers create a classic dialog, fill its title, content and buttons from
 * TorchStringTable keys, set a result callback, then call Apply before Show. CheckDefaultError
 * turns RPC transport failures into dialogs and tells the caller whether to stop. ShowCommonError
 * sends a server ErrorCode either to a TopMenuController dialog or to a generic error box, and
 * GetStringKeyByErrorCode picks the message key. The energy-shortage path runs as a coroutine that
 * fetches the product list before it offers a gem purchase, and a shared static field keeps the
 * disconnect dialog to one instance.
 */
using UnityEngine;
using obritia.Common;
using System.Collections;

public class ErrorDialog : MonoBehaviour
{
    private const string RESULT_OK = "ERROR_DIALOG_OK";
    /// <summary>
    /// Holds the open disconnect dialog, or null when none is showing. ShowNetworkClosed sets it,
    /// and the callback installed there sets it back to null.
    /// </summary>
    static DialogBackground _dbNetClose = null;
    
    // common error process return is false
    // common error process return is true - parent func stop;
    public static bool CheckDefaultError(RPCContext.RPCError error_code,
        DialogBackground.DialogCallback callback = null,
        bool time_out_process_to_common_dialog = false,
        bool common_error_check = false)
    {
        switch (error_code)
        {
            // A TIMEOUT shows either the common error dialog with CLIENT_TIMEOUT or the plain
            // request-failed notice. Only the first of these is handed the caller's callback.
            case RPCContext.RPCError.TIMEOUT:
                if (time_out_process_to_common_dialog)
                {
                    ShowCommonError(ErrorCode.CLIENT_TIMEOUT, callback);
                }
                else
                {
                    // ShowRequestFailed takes no callback, so the caller's callback is not invoked
                    // on this path.
                    ShowRequestFailed();
                }
                return true;
            case RPCContext.RPCError.SOCKET_ERROR:
                ShowConnectionFailed(callback);
                return true;
            default:
                // Any other code is shown only when the caller opts in, and its numeric value is
                // cast straight to ErrorCode. NONE, or any code when the flag is off, falls
                // through to false so the caller handles the response itself.
                if (common_error_check && error_code != RPCContext.RPCError.NONE)
                {
                    ShowCommonError((ErrorCode)error_code, callback);
                    return true;
                }
                break;
        }
       
        return false;
    }


    public static void ShowNetworkClosed(DialogBackground.DialogCallback callback = null)
    {
        // Only one disconnect dialog may be open at once. Repeated disconnect events are dropped
        // until its callback clears the field.
        if (null != _dbNetClose)
        {
            Debug.Log("closed popup - already show");
            return;
        }

        _dbNetClose = DialogBackground.CreateClassicDialogBackground();
        _dbNetClose._TitleText.Text = TorchStringTable.Instance.GetString("notice");
        _dbNetClose._ContentText.Text = TorchStringTable.Instance.GetString("disconnected_pvp");
        _dbNetClose._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok")),
        };
        if (callback == null)
        {
            // The default path closes the dialog, returns to the village and then releases the
            // single-instance guard. A caller-supplied callback releases it before it runs.
            _dbNetClose._Callback = delegate(DialogBackground temp) { 
				DialogBackground.DEFAULT_CALLBACK(temp); 
				SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToVillage()); 
				_dbNetClose = null;
			};
        }
        else
        {
            _dbNetClose._Callback = delegate(DialogBackground temp) {
				_dbNetClose = null;
				callback(temp);
			};
        }
        // Apply commits title, content, buttons and callback before Show displays the dialog.
        // Every helper here that builds its own dialog keeps this order.
        _dbNetClose.Apply();
        _dbNetClose.Show(false);
        // While a loading page is up, the dialog and all its children move to the cut-scene UI
        // layer and the dialog sits at local position (0, 0, 20), which is what Vector3.forward *
        // 20f gives.
        if (TorchLoadingManager.Instance.GetCurrLoadingPage() != null)
        {
           _dbNetClose.SetLayerRecursively(_dbNetClose.transform, TorchCharacterController.uiCutSceneLayer);
            _dbNetClose.transform.localPosition = Vector3.forward * 20f;
        }
    }

    /// <summary>
    /// There is no single-instance guard here, so every call opens a new dialog. Without a
    /// callback, DEFAULT_CALLBACK only closes it.
    /// </summary>
    public static void ShowConnectionFailed(DialogBackground.DialogCallback callback = null)
    {
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();
        var st = TorchStringTable.Instance;
        string message = st.GetString("connect_fail");
        db._TitleText.Text = st.GetString("notice");
        db._ContentText.Text = message;
        db._ButtonInfos = new DialogBackground.ButtonInfo[]{new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok"))};
        db._Callback = callback != null ? callback :(new DialogBackground.DialogCallback(DialogBackground.DEFAULT_CALLBACK));
        db.Apply();
        db.Show(false);
        if (TorchLoadingManager.Instance.GetCurrLoadingPage() != null)
        {
            db.SetLayerRecursively(db.transform, TorchCharacterController.uiCutSceneLayer);
            db.transform.localPosition = Vector3.forward * 20f;
        }   
    }
	
	#region SECURITY
	public static void ShowBlockNoti()
	{
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		
		string message = TorchStringTable.Instance.GetString("E_BLOCK_ID");
		db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
		db._ContentText.Text = message;
		db._ButtonInfos = new DialogBackground.ButtonInfo[]{new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok"))};
		// The callback ignores the result, so any result that reaches it exits the game.
		db._Callback = (temp)=> Hive.ExitGame();
		
		db.Apply();
		db.Show(false);
		
	}
	public static void ShowBanNoti()
	{
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		
		string message = TorchStringTable.Instance.GetString("ban_dup_user");
		db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
		db._ContentText.Text = message;
		// The button reports RESULT_YES, so DEFAULT_EXIT_CALLBACK exits the game when it is
		// pressed.
		db._ButtonInfos = new DialogBackground.ButtonInfo[]{new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok"),DialogBackground.RESULT_YES)};
		db._Callback = DEFAULT_EXIT_CALLBACK;				
		db.Apply();
		db.Show(false);
	}
	#endregion
	
	#region YES_OR_NO
    public static void ShowInvenFull()
    {
        // No callback is passed, so ShowCommonError first tries the inventory-expand dialog before
        // it falls back to an error box.
        ShowCommonError(ErrorCode.COMMON_INSUFFICIENT_SPACE);
    }

    public static void ShowRequestFailed()
    {
        DialogBackground.ShowOKDialog("notice", "request_failed");
    }

    public static void ShowBossRaidClosed()
    {
		DialogBackground.ShowOKDialog("notice", "boss_closed");
    }    
	
	public static void ShowInputCharName()
	{
		DialogBackground.ShowOKDialog("notice", "please_input_char_name");
	}

	public static System.Collections.IEnumerator ShowNotEnoughEnergyCorutine(delay_func callback = null)
	{
		Debug.Log("ShowNotEnoughEnergyCorutine is called");

		// The spinner is hidden right after the RPC returns, before any error check, so it is
		// cleared on every later exit path.
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc = new RPCContext();
		yield return UnityUtil.StartCoroutineGlobal(Network.Instance.RPC_ProductListReq(rpc));

		TorchSpinner.Instance.ShowSpinner(false);
		
        // Only TIMEOUT and SOCKET_ERROR stop here, because common_error_check keeps its default of
        // false. Other transport codes go on to deserialize the answer.
        if (ErrorDialog.CheckDefaultError(rpc._errorCode))
        {
            yield break;
        }

		uint price = 0;
		
		obritia.Shop.ProductListAns ans = Network.Instance.Deserialize<obritia.Shop.ProductListAns>(rpc._ans);
		uint currClassType = PridaRix.JDGameData.GetSelCharClassType();
		
		// A server-side error inside the answer is shown as a common error dialog, and no offer
		// follows.
		if(ans.errorCode != 0)
		{
			ShowCommonError(ans.errorCode);			
			yield break;
		}
		
		// The friend point total from the answer is stored before the product search, whether or
		// not an offer follows.
		PridaRix.JDGameData.FriendPoint = ans.friendPoint;		
		
		obritia.Shop.ProductInfo item_data = null;
		
		// Takes the first product whose itemType is 900007 and keeps its sale price for the buy
		// button and the gem check. If none matches, the coroutine ends with no dialog and the
		// caller's callback never runs.
		foreach(var product in ans.products)
		{
			if(product.itemType == 900007)  //900007 : 에너지 회복(+20)			
			{
				price = product.priceInfo.priceSale;
				item_data = product;
				break;
			}
		}

		if(item_data == null)
		{
			yield break;
		}

        DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		
        var st = TorchStringTable.Instance;
        db._TitleText.Text = st.GetString("notice");
        db._ContentText.Text = st.GetString("stage_low_energy_ask");
        // Close reports RESULT_BACK. Buy reports RESULT_YES and shows the price beside a gem icon,
        // so a sale price of 50 appears as "50".
        db._ButtonInfos = new DialogBackground.ButtonInfo[]{
            new DialogBackground.ButtonInfo(st.GetString("close"),DialogBackground.RESULT_BACK),
            new DialogBackground.ButtonInfo(st.GetString("buy"),DialogBackground.RESULT_YES,true,0,DialogBackground.InfoIconType.TYPE_GEM, price.ToString())};
        db._Callback = (sdb)=>
		{
			// Result is copied before DEFAULT_CALLBACK handles the dialog, and the branch below
			// tests that copy.
			string result = sdb.Result;
			DialogBackground.DEFAULT_CALLBACK(sdb);
			if(result.Equals(DialogBackground.RESULT_YES))
			{
				// Gems are checked on the client before any purchase. With a price of 50 and 30
				// gems, the not-enough-gem flow runs instead and nothing is bought.
				if(PridaRix.JDGameData.Gem < price)
				{
					ErrorDialog.ShowNotEnoughGem ();
					return;
				}				
				
				PurchaseManager.Instance.Purchase(
					item_data, 
					(info, promoted)=>
					{
						// The table key is built from the product code, so code 12 gives
						// "product_12". Its text fills the buy-complete notice, and only then does
						// the caller's callback run.
						string key = string.Format("product_{0}", info.productCode);
						string item = TorchStringTable.Instance.GetString(key);
	                    DialogBackground.ShowOKDialog("notice", "buy_complete_a", item);
						if(callback != null) {
							callback();
						}
					});				
			}
        };
        db.Apply();
        db.Show(false);
	}

	#region common shop

	/// <summary>
	/// 에너지 부족 팝업 (에너지 20 구입 팝업 띄움)
	/// </summary>
	public static void ShowNotEnoughEnergy(delay_func callback = null)
	{
		// Starts the coroutine through UnityUtil's global runner and returns at once, so the
		// caller waits neither for the product list nor for the player's choice.
		UnityUtil.StartCoroutineGlobal(ShowNotEnoughEnergyCorutine(callback));
	}

	public static void ShowNotEnoughGold()
	{
        // Like the other shop helpers below, this passes no callback, so ShowCommonError first
        // tries the TopMenuController dialog for the code.
        ShowCommonError(ErrorCode.COMMON_NOT_ENOUGH_GOLD);
    }

	public static void ShowNotEnoughGem()
	{
        ShowCommonError(ErrorCode.COMMON_NOT_ENOUGH_GEM);
	}
	
	public static void ShowNotEnoughPVPTicket()
	{
        ShowCommonError(ErrorCode.PVP_NOMORE_TICKET);
	}

	public static void ShowNeedRepairItem()
	{		
        ShowCommonError(ErrorCode.COMMON_NEED_REPAIR_ITEM);
	}
	
	public static void ShowNotEnoughPassTicket()
    {
        ShowCommonError(ErrorCode.STORY_NOMORE_PASSTICKET);        
    }
    #endregion

    public static void ShowCrackClosed()
    {
        DialogBackground.ShowOKDialog("notice", "host_close_crack");
    }

    public static void ShowInvitationDeny()
    {
        DialogBackground.ShowOKDialog("notice", "invitation_deny");
    }

	public static void ShowRankBatchError(uint restTime, DialogBackground.DialogCallback callback = null)
	{
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		
		// restTime is treated as seconds, and integer division turns it into whole minutes rounded
		// down: 150 gives 2.
		string message = TorchStringTable.Instance.GetString(ErrorCode.COMMON_REWARD_DELAY.ToString()) + "\n\n" +
			string.Format(TorchStringTable.Instance.GetString("common_rest_minutes"), restTime/60);
		
		db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
		db._ContentText.Text = message;
		db._ButtonInfos = new DialogBackground.ButtonInfo[]{new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok"))};
		// Without a callback, the dialog keeps whichever callback CreateClassicDialogBackground
		// gave it.
		if(callback != null)
			db._Callback = callback;
				
		db.Apply();
		db.Show(false);
	}

	public static void ShowCannotEnterDeathMatchByPenaltyError(uint restTime, DialogBackground.DialogCallback callback = null)
	{
        TorchStringTable st = TorchStringTable.Instance;
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        // The template is the table entry named after the ErrorCode. Minutes round to nearest: 150
        // s gives 2.5 + 0.5 = 3.0, which becomes 3, and 89 s gives about 1.48 + 0.5, which becomes
        // 1.
        string message = string.Format(st.GetString(ErrorCode.COMMON_DM_DP_IS_OVER.ToString()),
                                       (int)((float)restTime / 60 + 0.5f));

        db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
        db._ContentText.Text = message;
		db._ButtonInfos = new DialogBackground.ButtonInfo[]
		{new DialogBackground.ButtonInfo(st.GetString("ok"),
			DialogBackground.RESULT_YES)};
		if(callback != null)
			db._Callback = callback;
				
		db.Apply();
		db.Show(false);
	}

    public static void ShowDeathMatchPenaltyError(uint penaltPoint, uint restTime)
    {
        TorchStringTable st = TorchStringTable.Instance;
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        // Uses the same round-to-nearest minutes as above, and penaltPoint fills the second format
        // argument.
        string message = string.Format(st.GetString("dm_dis_cooltime"),
            (int)((float)restTime / 60 + 0.5f), penaltPoint);

        db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
        db._ContentText.Text = message;
        db._ButtonInfos = new DialogBackground.ButtonInfo[]
		{new DialogBackground.ButtonInfo(st.GetString("ok"),
			DialogBackground.RESULT_YES)};

        db.Apply();
        db.Show(false);
    }

    public static void ShowException(string content, DialogBackground.DialogCallback callback = null)
    {
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        // The title is the literal "exception", not a table key. Smaller left-aligned text and a
        // content height of 500 leave room for long content.
        db._TitleText.Text = "exception";
        db._ContentText.SetCharacterSize(18f);
        db._ContentText.SetAlignment(SpriteText.Alignment_Type.Left);
        db._ContentText.Text = content;
        db._ContentHeight = 500.0f;
        db._ButtonInfos = new DialogBackground.ButtonInfo[]{new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok"),DialogBackground.RESULT_YES)};
        db._Callback = (callback == null) ? (new DialogBackground.DialogCallback(DialogBackground.DEFAULT_CALLBACK)) : callback;
        db.Apply();
        db.Show(false);
    }

	public static void ShowNotEnoughStoneError(int cost, DialogBackground.DialogCallback callback = null)
	{
        NotEnoughStoneDialogHelper.Show(cost, callback);
	}

    public static void ShowCommonError(uint errorCode, DialogBackground.DialogCallback callback = null, Transform inGameParentUI = null)
    {
        // Casts the raw server value to ErrorCode, so a value with no enum name still reaches the
        // generic dialog path.
        ShowCommonError((ErrorCode)errorCode, callback, inGameParentUI);
    }
    /// <summary>
    /// Returns the string table key for an error. COMMON_INVALID_EMBLEM_LEVEL has a fixed override;
    /// otherwise it returns the first enum name for that value that the table contains, else
    /// ToString(). ShowCommonError then checks whether the table holds that key.
    /// </summary>
    public static string GetStringKeyByErrorCode(ErrorCode error_code)
    {
        switch (error_code)
        {

            case ErrorCode.COMMON_INVALID_EMBLEM_LEVEL:
                return "set_upgrade_fail_message";
        }
        // A value has several names and ToString() gives any one of them: take the one the table holds.
        foreach (string name in System.Enum.GetNames(typeof(ErrorCode)))
            if (System.Enum.Parse(typeof(ErrorCode), name).Equals(error_code) && TorchStringTable.Instance.ContainsKey(name))
                return name;
        return error_code.ToString();
    }
    
    public static void ShowCommonError(ErrorCode errorCode,
        DialogBackground.DialogCallback callback = null, Transform inGameParentUI = null)
    {
        // When set, the OK button exits the game and any caller callback is ignored.
        bool isExitOK = false;

        // These codes are offered to TopMenuController only when the caller gave no callback. A
        // true return from its Show call ends the method with no error box, and a false return
        // falls through to the generic dialog.
        if (callback == null)
        {
            switch (errorCode)
            {
                case ErrorCode.COMMON_INSUFFICIENT_SPACE:
                    if (TopMenuController.ShowInvenExpandDialog())
                        return;
                    break;
				case ErrorCode.INVEN_EXPAND_WARN_EMBLEM_MAIN_ITEM:
					// This code opens the same expand dialog as insufficient space, but with true
					// passed to it.
					if (TopMenuController.ShowInvenExpandDialog(true))
						return;
					break;
                case ErrorCode.COMMON_NOT_ENOUGH_ENERGY:

                    if (TopMenuController.ShowLowEnergyDialog())
                        return;
                    break;
                case ErrorCode.PVP_NOMORE_TICKET:

                    if (TopMenuController.ShowLowPvpTicketDialog())
                        return;
                    break;

                case ErrorCode.COMMON_NOT_ENOUGH_GEM:
                    
                    if (TopMenuController.ShowLowGemDialog())
                        return;

                    break;
                case ErrorCode.COMMON_NOT_ENOUGH_GOLD:

                    if (TopMenuController.ShowLowGoldDialog())
                        return;
                    break;
                case ErrorCode.COMMON_NEED_REPAIR_ITEM:

                    if (TopMenuController.ShowConfirmRepair())
                        return;
                    break;
                case ErrorCode.STORY_NOMORE_PASSTICKET:

                    if (TopMenuController.ShowLowPassTicketDialog())
                        return;
                    break;
            }
        }

        switch (errorCode)
        {
            // A cancelled match shows nothing, and the callback never runs.
            case ErrorCode.COMMON_MATCHING_CANCELED:

                return;

            // These codes get the exit callback below, so pressing OK closes the game.
            case ErrorCode.COMMON_DB_FAIL:
            case ErrorCode.COMMON_WRONG_JSON:
            case ErrorCode.COMMON_INTERNAL_LOGIC_ERROR:
            case ErrorCode.COMMON_NOT_EXISTED_IN_DB:
            case ErrorCode.COMMON_ALREADY_USED_PASSTICKET:
                isExitOK = true;
                break;
        }

        TorchStringTable st = TorchStringTable.Instance;
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        db._TitleText.Text = st.GetString("error");
        string key = GetStringKeyByErrorCode(errorCode);
        if (st.ContainsKey(key))
        {
			// For SUPPORTLANG_COMM, the table text is followed by each supported language's table
			// string, each with a trailing space.
			if (errorCode == ErrorCode.SUPPORTLANG_COMM) {
				string cur = st.GetString(key);
				foreach(Lang support in LoginClient.Instance._supportLanguages)
				{
					cur = cur + st.GetString(support.ToString()) + " ";
				}
				 
				db._ContentText.Text = cur;
				
			} else {
				db._ContentText.Text = st.GetString(key);
			}
        }
		else if (errorCode == ErrorCode.COMMON_ALREADY_ACCEPTED_FRIEND) {
			db._ContentText.Text = st.GetString("comm_friend_point_max");
		}
        else
        {
            // A key missing from the table shows not_expected_error, with the code's integer value
            // as format argument 0.
            db._ContentText.Text = string.Format(st.GetString("not_expected_error"), (int)errorCode);
        }

        db._ButtonInfos = new DialogBackground.ButtonInfo[]{new DialogBackground.ButtonInfo(st.GetString("ok"),DialogBackground.RESULT_YES)};
        db._Callback = isExitOK ? new DialogBackground.DialogCallback(DEFAULT_EXIT_CALLBACK) :
            ((callback == null) ? (new DialogBackground.DialogCallback(DialogBackground.DEFAULT_CALLBACK)) : callback);
        db.Apply();
        // Unlike the disconnect and connection dialogs, only the root object's layer changes here
        // and the position is left as it is.
        GameObject tempObj = TorchLoadingManager.Instance.GetCurrLoadingPage();
        if (null != tempObj)
        {
            db.gameObject.layer = TorchCharacterController.uiCutSceneLayer;
        }
        db.Show(false);

    }
    #endregion

    public static void ShowQuitDialog(DialogBackground.DialogCallback cb = null)
    {
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();

        db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
        db._ContentText.Text = TorchStringTable.Instance.GetString("exit_game_confirm");

        db._ButtonInfos = new DialogBackground.ButtonInfo[]{
			new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("cancel"),DialogBackground.RESULT_BACK),			
			new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("yes"),DialogBackground.RESULT_YES)
		};
        // Cancel reports RESULT_BACK and yes reports RESULT_YES. With no cb, DEFAULT_EXIT_CALLBACK
        // exits only on yes.
        db._Callback = (cb == null) ? (new DialogBackground.DialogCallback(DEFAULT_EXIT_CALLBACK)) : cb;
        db.Apply();
        db.Show(false);
    }

    /// <summary>
    /// Shared exit handler. On RESULT_YES it pauses audio and turns on the energy-full push before
    /// exiting; any other result just closes the dialog through DEFAULT_CALLBACK.
    /// </summary>
    public static void DEFAULT_EXIT_CALLBACK(DialogBackground db)
    {
        if (db.Result.Equals(DialogBackground.RESULT_YES)) // DialogBackground.RESULT_YES = "DIALOG_BACKGROUND_YES"
        {
            AudioManager.Instance.Pause();
            PushManager.SetPushWhenEnergyFull(true);
            Hive.ExitGame();
        }
        else
        {
            DialogBackground.DEFAULT_CALLBACK(db);
        }

    }


    /// <summary>
    /// 북마크된 컨텐츠 미오픈 용
    /// </summary>
    public static void ShowContentLocked(int level)
    {
        string title = TorchStringTable.Instance.GetString("notice");
        // The required-level line follows a blank line behind a colour tag, and level fills the
        // common_required_level format.
        string message = TorchStringTable.Instance.GetString("E_CONTENT_CLOSED") + "\n\n[#a9a9a9]" +
            string.Format(TorchStringTable.Instance.GetString("common_required_level"), level); 

		DialogBackground.ShowOKDialogSimple(title, message);
    }
}
