/*
 * Handles the crack mode dialog that serves as both the resurrect prompt and the pause menu, by
 * switching between two panels of one object. getCtrl finds that object on the UI stack by tag and
 * brings it nearest, or creates it when asked. The static Show and Hide methods are built on
 * getCtrl. processResurrect sends a resurrect request that pays with item 900009u, or with gems
 * when none are left. On success it stores the remaining amount, revives the local player at the
 * position sent by the server and hides the dialog. On failure it resumes the countdown.
 */
using UnityEngine;
using System.Collections;

public class GameCrackResurrectDialogController : GameResurrectDialogControllerBase
{
	//////////////////////////////////////////////////////////////////////////
	// abstract implementation
	//////////////////////////////////////////////////////////////////////////
	protected override void hideImpl(UIStackManager uim, bool destroy)
	{
		base.hideImpl( uim, destroy );
		JDConfig.Instance.SetMenuPhase(false,true);
	}

	protected override void exitImpl()
	{
		ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>().GiveUp();

	}

	IEnumerator processResurrect()
	{
		// Gems pay only when no item 900009u is held. The answer's rest value then updates the gem
		// total or that item's count.
		bool useGem	= PridaRix.JDGameData.GetItemCount( 900009u ) == 0;

		TorchSpinner.Instance.ShowSpinner( true );

		RPCContext rpc			= new RPCContext();
		rpc.AutoReconnect		= false;
		// Auto reconnect is off, so a timeout or socket error comes straight back here and resumes
		// the countdown. An OK reply with a non-zero user error code also resumes the countdown.
		yield return StartCoroutine( Network.Instance.RPC_ResurrectReq( rpc, useGem, 0 ) );

		TorchSpinner.Instance.ShowSpinner(false);

		switch (rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0u)
			{
				resumeCountDown();
				yield break;
			}
			break;
		case RPCContext.RPCError.TIMEOUT:
		case RPCContext.RPCError.SOCKET_ERROR:
			resumeCountDown();
			yield break;
		}

		obritia.Game.ResurrectAns ans	= Network.Instance.Deserialize< obritia.Game.ResurrectAns > (rpc._ans);
		// A game error shows the common error dialog, and the countdown resumes only after that
		// dialog's callback runs.
		if (ans.errorCode != obritia.Common.ErrorCode.NONE)
		{
			ErrorDialog.ShowCommonError( ans.errorCode,
									delegate(DialogBackground db) {
										DialogBackground.DEFAULT_CALLBACK(db);
										resumeCountDown();
									}, null ); 
			yield break;
		}

		if (useGem)
		{
			PridaRix.JDGameData.Gem	= ans.rest;
		}
		else
		{
			PridaRix.JDGameData.SetItemCount( 900009u, ans.rest );
		}

		TorchCharacterController localPCCtrl	= ObjectManager.Instance.GetLocalPC().GetComponent<TorchCharacterController>();

		// Only a PC is revived. It is then moved to the position sent by the server.
		if (localPCCtrl != null && localPCCtrl._isPC)
		{
			localPCCtrl.Resurrect( (int)ans.resultHp, (int)ans.resultMp, true );

			// 서버상 부활 위치로 이동
			localPCCtrl.SetPositionForcely( Network.ToVector( ans.pos ), true, false );
		}

		hideImpl( UIStackManager.Instance, false );
	}

	//////////////////////////////////////////////////////////////////////////
	// api
	//////////////////////////////////////////////////////////////////////////
	// show resurrect dialog for crack mode
	private void showResurrect()
	{
		int remainItemCount			= PridaRix.JDGameData.GetItemCount( 900009u );
		TorchStringTable stringTable					= TorchStringTable.Instance;

		gameObject.SetActive( true );
		JDConfig.Instance.SetMenuPhase(true,false);
		_resurrectPos.gameObject.SetActive( true );
		_pausePos.gameObject.SetActive( false );

		if (remainItemCount == 0)
		{
			_resurrectButton.Text					= stringTable.GetString( "resurrect_yes_gem", true );
			_resurrectPrice.TileIndex				= 0;
			UIUtility.SetTextWithIconOnLeft( _resurrectLeft, PriceTable.CampaignResurrect_Gem );
		}
		else
		{
			_resurrectButton.Text					= stringTable.GetString( "resurrect_yes", true );
			_resurrectPrice.TileIndex				= 1;
			UIUtility.SetTextWithIconOnLeft( _resurrectLeft, string.Format( stringTable.GetString( "resurrect_remain_f", true ), remainItemCount ) );
		}

		_currCountDown								= 9;
		UIUtility.SetButtonEnabled( _giveUpButton, true );
		UIUtility.SetButtonEnabled( _resurrectButton, true );

		resumeCountDown();
	}

	// show pause dialog for crack mode
	private void showPause()
	{
		gameObject.SetActive( true );
		JDConfig.Instance.SetMenuPhase(true,true);
		_resurrectPos.gameObject.SetActive( false );
		_pausePos.gameObject.SetActive( true );

		UIUtility.SetButtonEnabled( _continueButton, true );
		UIUtility.SetButtonEnabled( _exitButton, true );
	}

	// get stack controller
	private static GameCrackResurrectDialogController getCtrl(UIStackManager uim, bool needCreate)
	{
		while (uim != null)
		{
			GameObject rdObj			= uim.ObjectByTag( "UISTACK_GRESURRECT" );
			if (rdObj == null)
			{
				if (!needCreate)
				{
					break;
				}

				rdObj					= uim.InstantiateWithCachedPrefab( "Game_Dialog_Crack_Resurrect", null );
				uim.AddNearest( "UISTACK_GRESURRECT", rdObj, 0f );
			}
			else
			{
				uim.MakeNearest( rdObj );
			}

			if (rdObj != null)
			{
				return rdObj.GetComponent<GameCrackResurrectDialogController>();
			}
		}

		return	null;
	}

	public static bool ShowResurrect()
	{
		UIStackManager uim				= UIStackManager.Instance;
		GameCrackResurrectDialogController ctrl	= getCtrl( uim, true );
		if (ctrl != null)
		{
			ctrl.showResurrect();
			uim.Position( false );

			return	true;
		}
		return	false;
	}

	/// <summary>
	/// Never creates the dialog. When none exists, the call does nothing.
	/// </summary>
	public static void HideResurrect(bool destroy = false)
	{
		UIStackManager uim				= UIStackManager.Instance;
		GameCrackResurrectDialogController ctrl	= getCtrl( uim, false );
		if (ctrl != null)
		{
			ctrl.hideImpl( uim, destroy );
		}
	}

	public static bool ShowPause()
	{
		UIStackManager uim				= UIStackManager.Instance;
		GameCrackResurrectDialogController ctrl	= getCtrl( uim, true );
		if (ctrl != null)
		{
			ctrl.showPause();
			uim.Position( false );

			return	true;
		}
		return	false;
	}

	public static void HidePause()
	{
		UIStackManager uim				= UIStackManager.Instance;
		GameCrackResurrectDialogController ctrl	= getCtrl( uim, false );
		if (ctrl != null)
		{
			ctrl.hideImpl( uim, false );
		}
	}
}
