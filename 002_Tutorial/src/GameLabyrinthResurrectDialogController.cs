/*
 * Runs one dialog that works in two modes, resurrect and pause, and finds or creates it on the UI
 * stack under the tag UISTACK_GRESURRECT. The static Show and Hide methods go through getCtrl. The
 * Show methods switch between the two panels and set the menu phase, and the Hide methods route
 * through hideImpl. In resurrect mode, the resurrect count is compared with the room limit to pick
 * the button layout and the countdown length. processResurrect asks the server to resurrect the
 * player. On success it applies the returned balance, HP, MP and position to the local PC; on any
 * failure it resumes the countdown.
 */
using UnityEngine;
using System.Collections;
using obritia;
using obritia.Common;

public class GameLabyrinthResurrectDialogController : GameResurrectDialogControllerBase
{
	public SpriteText _resurrectDesc;
	public TileButtonHandler _resurrectButtonAlone;

	/// <summary>
	/// Runs the base hide first, then resets the menu phase with (false, true). The static Hide
	/// methods and a successful processResurrect all end here.
	/// </summary>
	protected override void hideImpl(UIStackManager uim, bool destroy)
	{
		base.hideImpl(uim, destroy);
		JDConfig.Instance.SetMenuPhase(false, true);
	}

	protected override void exitImpl()
	{
		// Giving up is delegated to the local PC's TorchPCLocalController.
		ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>().GiveUp();
	}

	/// <summary>
	/// Shows the spinner for the whole RPC, with AutoReconnect turned off. Every failure path calls
	/// resumeCountDown, so the dialog keeps ticking instead of hanging.
	/// </summary>
	IEnumerator processResurrect()
	{
		bool useGem = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_ResurrectReq(rpc, useGem));
		TorchSpinner.Instance.ShowSpinner(false);
		// Only OK, TIMEOUT and SOCKET_ERROR are handled here; any other transport code falls
		// through to deserializing the answer.
		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != (uint)ErrorCode.OK)
			{
				resumeCountDown();
				yield break;
			}
			break;
		case RPCContext.RPCError.TIMEOUT:
			resumeCountDown();
			yield break;
		case RPCContext.RPCError.SOCKET_ERROR:
			resumeCountDown();
			yield break;
		}
		obritia.Game.ResurrectAns ans = Network.Instance.Deserialize<obritia.Game.ResurrectAns>(rpc._ans);
		// The countdown resumes only after the player dismisses the error dialog, because it is
		// called inside the dialog callback.
		if (ans.errorCode != ErrorCode.OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode, delegate(DialogBackground db)
			{
				DialogBackground.DEFAULT_CALLBACK(db);
				resumeCountDown();
			});
			yield break;
		}
		// The server's remaining amount (rest) replaces the local balance outright rather than
		// being subtracted locally.
		if (useGem)
		{
			PridaRix.JDGameData.Gem = ans.rest;
		}
		else
		{
			PridaRix.JDGameData.SetItemCount(900009u, ans.rest);
		}
		TorchCharacterController localPCCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchCharacterController>();
		// The revive is applied only when the local object has a TorchCharacterController flagged
		// _isPC; hp and mp come back from the server as unsigned values and are cast to int.
		if (localPCCtrl != null && localPCCtrl._isPC)
		{
			localPCCtrl.Resurrect((int)ans.resultHp, (int)ans.resultMp, true);
			localPCCtrl.SetPositionForcely(Network.ToVector(ans.pos), true, false);
		}
		// Hides without destroying, so the cached instance can be reused the next time the dialog
		// is shown.
		hideImpl(UIStackManager.Instance, false);
	}

	void showResurrect()
	{
		uint maxCount = Network.Instance._roomContext.resurrectLimit_;
		int currCount = ObjectManager.Instance.GetLocalPCController().ResurrectCount;
		TorchStringTable tst = TorchStringTable.Instance;
		gameObject.SetActive(true);
		JDConfig.Instance.SetMenuPhase(true, false);
		_resurrectPos.gameObject.SetActive(true);
		_pausePos.gameObject.SetActive(false);
		// Example: with a limit of 3 and 1 resurrect used, the text shows 2 remaining and the
		// player gets the gem button, the give-up button and a 9-tick countdown. At 3 of 3, only
		// the lone button remains, with a 3-tick countdown.
		if (currCount < maxCount)
		{
			_resurrectButton.gameObject.SetActive(true);
			_giveUpButton.gameObject.SetActive(true);
			_resurrectButtonAlone.gameObject.SetActive(false);
			_resurrectButton.Text = tst.GetString("resurrect_yes_gem");
			_resurrectDesc.Text = string.Format(tst.GetString("common_resurrect_remain_count"), (maxCount - currCount));
			_resurrectPrice.TileIndex = 0;
			UIUtility.SetTextWithIconOnLeft(_resurrectLeft, PriceTable.LabyrinthResurrect_Gem);
			_currCountDown = 9;
		}
		else
		{
			_resurrectButton.gameObject.SetActive(false);
			_giveUpButton.gameObject.SetActive(false);
			_resurrectButtonAlone.gameObject.SetActive(true);
			_resurrectDesc.Text = tst.GetString("resurrect_count_exhausted");
			_currCountDown = 3;
		}
		resumeCountDown();
	}

	void showPause()
	{
		gameObject.SetActive(true);
		JDConfig.Instance.SetMenuPhase(true, true);
		_resurrectPos.gameObject.SetActive(false);
		_pausePos.gameObject.SetActive(true);
		UIUtility.SetButtonEnabled(_continueButton, true);
		UIUtility.SetButtonEnabled(_exitButton, true);
	}

	/// <summary>
	/// The loop body either breaks or returns once it has an object. If no tagged object exists, it
	/// instantiates and registers one only when needCreate is true; an existing one is moved
	/// nearest on the stack instead. Returns null when uim is null or nothing exists and creation
	/// was not requested.
	/// </summary>
	static GameLabyrinthResurrectDialogController getCtrl(UIStackManager uim, bool needCreate)
	{
		while (uim != null)
		{
			GameObject go = uim.ObjectByTag("UISTACK_GRESURRECT");
			if (go == null)
			{
				if (!needCreate)
				{
					break;
				}
				go = uim.InstantiateWithCachedPrefab("Game_Dialog_Labyrinth_Resurrect", null);
				uim.AddNearest("UISTACK_GRESURRECT", go);
			}
			else
			{
				uim.MakeNearest(go);
			}
			if (go != null)
			{
				return go.GetComponent<GameLabyrinthResurrectDialogController>();
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns false when no controller could be found or created. Otherwise it fills the resurrect
	/// panel before repositioning the stack.
	/// </summary>
	public static bool ShowResurrect()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameLabyrinthResurrectDialogController ctrl = getCtrl(uim, true);
		if (ctrl != null)
		{
			ctrl.showResurrect();
			uim.Position();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Passes false to getCtrl, so hiding never creates a dialog that is not already on the stack.
	/// </summary>
	public static void HideResurrect(bool destroy = false)
	{
		UIStackManager uim = UIStackManager.Instance;
		GameLabyrinthResurrectDialogController ctrl = getCtrl(uim, false);
		if (ctrl != null)
		{
			ctrl.hideImpl(uim, destroy);
		}
	}
	
	public static bool ShowPause()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameLabyrinthResurrectDialogController ctrl = getCtrl(uim, true);
		if (ctrl != null)
		{
			ctrl.showPause();
			uim.Position();
			return true;
		}
		return false;
	}
	
	public static void HidePause()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameLabyrinthResurrectDialogController ctrl = getCtrl(uim, false);
		if (ctrl != null)
		{
			ctrl.hideImpl(uim, false);
		}
	}
}
