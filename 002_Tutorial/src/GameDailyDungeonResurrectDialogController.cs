/*
 * Handles the daily-dungeon resurrect and pause dialog: one prefab kept under "UISTACK_GRESURRECT"
 * with a resurrect panel and a pause panel. ShowResurrect and ShowPause get or create it through
 * getCtrl and switch panels; the Hide calls look it up without creating it. processResurrect sends
 * a gem resurrect request, resumes the countdown on any failure, and on success stores the gem
 * count, revives and moves the local PC, then hides without destroying. Every hide then sets menu
 * phase (false, true).
 */
using System.Collections;
using UnityEngine;
using PridaRix;
using TorchItemDef;
using obritia.Common;
using obritia.Game;

public class GameDailyDungeonResurrectDialogController : GameResurrectDialogControllerBase
{
	public SpriteText _resurrectDesc;
	public TileButtonHandler _resurrectButtonAlone;

	protected override void hideImpl(UIStackManager uim, bool destroy)
	{
		base.hideImpl(uim, destroy);
		JDConfig.Instance.SetMenuPhase(false, true);
	}

	/// <summary>
	/// Leaving from this dialog gives up the run through the local PC controller.
	/// </summary>
	protected override void exitImpl()
	{
		TorchPCLocalController lCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		lCtrl.GiveUp();
	}

	private IEnumerator processResurrect()
	{
		bool useGem = true;

		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext context = new RPCContext();
		context.AutoReconnect = false;
		yield return StartCoroutine( Network.Instance.RPC_ResurrectReq( context, useGem, 0 ) );
		
		TorchSpinner.Instance.ShowSpinner(false);
		// Transport failures and user error codes resume the countdown instead of closing the
		// dialog.
		switch ( context._errorCode )
		{
		case RPCContext.RPCError.OK:
			if ( context._userErrorCode != 0 )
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

		// A server error shows the common error dialog and resumes the countdown only after it is
		// dismissed.
		ResurrectAns ans = Network.Instance.Deserialize<ResurrectAns>(context._ans);
		if ( ans.errorCode != ErrorCode.OK )
		{
			ErrorDialog.ShowCommonError(ans.errorCode, delegate(DialogBackground db)
			{
				DialogBackground.DEFAULT_CALLBACK(db);
				resumeCountDown();
			});
			yield break;
		}

		if (useGem)
		{
			// ans.rest is the remaining count for the currency spent: gems here, item 900009
			// otherwise.
			JDGameData.Gem = ans.rest;
		}
		else
		{
			// 부활석 개수 갱신
			JDGameData.SetItemCount(900009, ans.rest);
		}

		TorchCharacterController localPCCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchCharacterController>();
		if ( localPCCtrl != null && localPCCtrl._isPC )
		{
			localPCCtrl.Resurrect( (int)ans.resultHp, (int)ans.resultMp, true );
			localPCCtrl.SetPositionForcely( Network.ToVector(ans.pos), true );
		}

		// Hides without destroying, so the same object is reused on the next death.
		hideImpl(UIStackManager.Instance, false);
	}
	
	
	private void showResurrect()
	{
		uint resurrectLimit = Network.Instance._roomContext.resurrectLimit_;
		int resurrectCount = ObjectManager.Instance.GetLocalPCController().ResurrectCount;

		TorchStringTable stbl = TorchStringTable.Instance;
		
		gameObject.SetActive(true);
		JDConfig.Instance.SetMenuPhase(true, false);
		_resurrectPos.gameObject.SetActive(true);
		_pausePos.gameObject.SetActive(false);

		// Below the limit, paid resurrect and give-up are offered with a 9 countdown. Example:
		// limit 3 and count 1 shows 2 remaining. At the limit, only the lone button shows, with a
		// 3 countdown.
		if ( resurrectCount < resurrectLimit )
		{
			_resurrectButton.gameObject.SetActive(true);
			_giveUpButton.gameObject.SetActive(true);
			_resurrectButtonAlone.gameObject.SetActive(false);

			_resurrectButton.Text = stbl.GetString("resurrect_yes_gem");
			_resurrectDesc.Text = string.Format(stbl.GetString("common_resurrect_remain_count"), resurrectLimit-resurrectCount);
			_resurrectPrice.TileIndex = 0;
			UIUtility.SetTextWithIconOnLeft(_resurrectLeft, PriceTable.CampaignResurrect_Gem);
			_currCountDown = 9;
		}
		else
		{
			_resurrectButton.gameObject.SetActive(false);
			_giveUpButton.gameObject.SetActive(false);
			_resurrectButtonAlone.gameObject.SetActive(true);

			_resurrectDesc.Text = stbl.GetString("resurrect_count_exhausted");
			_currCountDown = 3;
		}

		resumeCountDown();
	}

	/// <summary>
	/// Uses menu phase (true, true), unlike the resurrect panel's (true, false), and re-enables
	/// both pause buttons each time.
	/// </summary>
	private void showPause()
	{
		gameObject.SetActive(true);
		JDConfig.Instance.SetMenuPhase(true, true);
		_resurrectPos.gameObject.SetActive(false);
		_pausePos.gameObject.SetActive(true);
		UIUtility.SetButtonEnabled( _continueButton, true );
		UIUtility.SetButtonEnabled( _exitButton, true );
	}

	/// <summary>
	/// An existing dialog is moved nearest on the stack; a missing one is created only when
	/// needCreate is set, and otherwise null is returned.
	/// </summary>
	private static GameDailyDungeonResurrectDialogController getCtrl(UIStackManager uim, bool needCreate)
	{
		while (uim != null)
		{
			GameObject rdObj = uim.ObjectByTag("UISTACK_GRESURRECT");
			if (rdObj == null)
			{
				if (!needCreate)
					break;

				rdObj = uim.InstantiateWithCachedPrefab("Game_Dialog_DailyDungeon_Resurrect");
				uim.AddNearest("UISTACK_GRESURRECT", rdObj);
			}
			else
			{
				uim.MakeNearest(rdObj);
			}
			if (rdObj != null)
			{
				return rdObj.GetComponent<GameDailyDungeonResurrectDialogController>();
			}
		}
		return null;
	}

	public static bool ShowResurrect()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameDailyDungeonResurrectDialogController ctrl = getCtrl(uim, true);
		if ( ctrl != null )
		{
			ctrl.showResurrect();
			uim.Position();
			return true;
		}
		return false;
	}

	/// <summary>
	/// destroy defaults to false, so the dialog normally stays for reuse.
	/// </summary>
	public static void HideResurrect(bool destroy = false)
	{
		UIStackManager uim = UIStackManager.Instance;
		GameDailyDungeonResurrectDialogController ctrl = getCtrl(uim, false);
		if (ctrl != null)
		{
			ctrl.hideImpl(uim, destroy);
		}
	}

	public static bool ShowPause()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameDailyDungeonResurrectDialogController ctrl = getCtrl(uim, true);
		if ( ctrl != null )
		{
			ctrl.showPause();
			uim.Position();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The pause panel is always hidden without destroying.
	/// </summary>
	public static void HidePause()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameDailyDungeonResurrectDialogController ctrl = getCtrl(uim, false);
		if (ctrl != null)
		{
			ctrl.hideImpl(uim, false);
		}
	}
}
