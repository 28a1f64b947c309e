/*
 * Runs the single-player resurrect and pause dialog, which is one prefab with two panels
 * (_resurrectPos and _pausePos) shown through the static ShowResurrect, ShowPause, HideResurrect
 * and HidePause calls. getCtrl finds or creates the instance on the UI stack under the
 * "UISTACK_GRESURRECT" tag. showResurrect fills in the item-or-gem price and starts the countdown.
 * Accepting runs processResurrect, which sends the resurrect request, updates the local stock and
 * revives and repositions the local character. Network failures open a retry popup that either
 * restarts processResurrect or resumes the countdown. showPause slows Time.timeScale to 0.001, and
 * hideImpl sets it back to 1.
 */
using System.Collections;

using UnityEngine;
using PridaRix;
using obritia.Common;
using obritia.Game;

public class GameSingleResurrectDialogController : GameResurrectDialogControllerBase
{
	/// <summary>
	/// Scroll hints: processCheckArrow turns these on and off to show whether the item list can
	/// scroll further left or right.
	/// </summary>
	public GameObject _leftArrow;
	public GameObject _rightArrow;

	public SpriteText _resurrectAsk;

	public SpriteText _resurrectDesc;

	public GameResultDialogControllerBase.ItemEntry[] _itemEntries;
	public UIScrollList _itemList;
	/// <summary>
	/// Anchors for the resurrect panel. showResurrect moves the panel to one or the other depending
	/// on whether ItemEntry.Refresh reports items to show.
	/// </summary>
	public Transform _resurrectPosWithItem;
	public Transform _resurrectPosWithoutItem;

	public TileButtonHandler _infoButton;
	/// <summary>
	/// Same with-item and without-item anchors, used by showPause for the pause panel.
	/// </summary>
	public Transform _pausePosWithItem;
	public Transform _pausePosWithoutItem;

	/// <summary>
	/// How many scroll units from either end of the item list the matching arrow stays hidden.
	/// </summary>
	public float _arrowVisibleThreshold = 10;

	protected override void hideImpl(UIStackManager uim, bool destroy)
	{
		// Stopping by name works only because the coroutine is always started by its name string.
		StopCoroutine("processCheckArrow");
		base.hideImpl(uim, destroy);
		// Undoes the 0.001 time scale that showPause sets, so every way of hiding the dialog
		// restores normal speed.
		Time.timeScale = 1f;
	}

	protected override void exitImpl()
	{
		// The village transition starts only from the EndStage answer callback, so the stage end
		// request is handled first.
		StartCoroutine(SceneManager.Instance.Process_EndStage(EndStageReq.EndType.EndType_STAGE_END, 0, false, (ans) => { StartCoroutine(SceneManager.Instance.GoToVillageWithContent("UISTACK_STAGE")); }));
	}

	protected void showRetryPopup()
	{
		// When the countdown has already run out, the player gives up at once instead of being
		// offered a retry.
		if(_currCountDown < 0)
		{
			//이미 끝났다
			giveUp();
			return;
		}

		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		TorchStringTable tst = TorchStringTable.Instance;
		db._TitleText.Text = tst.GetString("error");
		db._ContentText.Text = tst.GetString("network_error");
		db._ButtonInfos = new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(tst.GetString("cancel"), "DIALOG_BACKGROUND_NO"),
			new DialogBackground.ButtonInfo(tst.GetString("retry"), "DIALOG_BACKGROUND_YES"),
		};
		// Retry restarts the whole resurrect request. Cancel only resumes the countdown and leaves
		// the dialog open.
		db._Callback = (sdb) => {
			DialogBackground.DEFAULT_CALLBACK(sdb);
			if(sdb.Result == "DIALOG_BACKGROUND_YES")
			{
				StartCoroutine("processResurrect");
			}
			else
			{
				resumeCountDown();
			}
		};
		db.Apply();
		db.Show(false);
	}

	IEnumerator processResurrect()
	{
		// Chosen with the same zero-count test that showResurrect uses for its gem label. It
		// decides both the request and whether the answer's rest value updates gems or item
		// 900009.
		bool useGem = JDGameData.GetItemCount(900009) == 0;

		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpcCtx = new RPCContext();
		rpcCtx.AutoReconnect = true;

		// These three stats are captured before the request. They are written back after it only
		// while the matching campaign booster is active, so CharStat keeps its pre-request values
		// for those fields.
		float addXpPer = JDGameData.CharStat.AddXPPer;
		float moveSpdRate = JDGameData.CharStat.MoveSpeedRate;
		float attackSpdRate = JDGameData.CharStat.AttackSpeedRate;
		yield return StartCoroutine(Network.Instance.RPC_ResurrectReq(rpcCtx, useGem));
		TorchSpinner.Instance.ShowSpinner(false);

		if (CampaignManager.Instance.IsExpBooster()) {
			JDGameData.CharStat.AddXPPer = addXpPer;
		}
		if (CampaignManager.Instance.IsSpdBooster()) {
			JDGameData.CharStat.MoveSpeedRate = moveSpdRate;
			JDGameData.CharStat.AttackSpeedRate = attackSpdRate;
		}

		// Timeouts, socket errors and nonzero user error codes all go to the retry popup. Other
		// transport results fall through to deserialization.
		if(rpcCtx._errorCode == RPCContext.RPCError.TIMEOUT)
		{
			showRetryPopup();
			yield break;
		}
		else if(rpcCtx._errorCode == RPCContext.RPCError.SOCKET_ERROR)
		{
			showRetryPopup();
			yield break;
		}
		else if(rpcCtx._errorCode == RPCContext.RPCError.OK)
		{
			if(rpcCtx._userErrorCode != 0)
			{
				showRetryPopup();
				yield break;
			}
		}

		ResurrectAns ans = Network.Instance.Deserialize<ResurrectAns>(rpcCtx._ans);

		// A game-level error shows the common error dialog, and the countdown resumes once that
		// dialog closes.
		if (ans.errorCode != ErrorCode.OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode, (db) => { DialogBackground.DEFAULT_CALLBACK(db); resumeCountDown(); });
			yield break;
		}

		if(useGem)
		{
			JDGameData.Gem = ans.rest;
		}
		else
		{
			JDGameData.SetItemCount(900009, ans.rest);
		}

		TorchCharacterController localPCCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchCharacterController>();
		if (localPCCtrl != null && localPCCtrl._isPC )
		{
			// The safe position is read before Resurrect so the raycasts start from where the
			// character was, not from wherever Resurrect leaves it.
			Vector3 safePos = localPCCtrl.GetCollisionSafePos();
			localPCCtrl.Resurrect((int)localPCCtrl._MaxHP, (int)localPCCtrl._MaxMana);

			RaycastHit hit;

			// The ray starts 10 units above the safe point and runs 13 down, so it finds
			// background ground up to 3 units below the point.
			if ( Physics.Raycast( safePos + 10 * Vector3.up, Vector3.down, out hit, 13, TorchCharacterController.bgLayerMask ) ){
				localPCCtrl.SetPositionForcely( hit.point );
			}
			else {
				// If nothing is found straight down, the same downward ray is tried 10 units away
				// in each of the four directions and the first hit wins. When all four miss, no
				// repositioning happens here.
				Vector3[] dirs = new Vector3[] { Vector3.forward, Vector3.back, Vector3.right, Vector3.left };
				foreach(Vector3 dir in dirs)
				{
					RaycastHit hitDir;
					if ( Physics.Raycast( safePos + 10 * dir + 10 * Vector3.up, Vector3.down, out hitDir, 13, TorchCharacterController.bgLayerMask ) ){
						localPCCtrl.SetPositionForcely( hitDir.point );
						break;
					}
				}
			}
		}

		hideImpl(UIStackManager.Instance, false);
	}

	private IEnumerator processCheckArrow()
	{
		while(_itemList.UnviewableArea > 0)
		{
			// left is how far the list has scrolled. With UnviewableArea 100 and ScrollPosition
			// 0.05, left is 5: the left arrow stays hidden under the threshold of 10, and the
			// right arrow shows because 5 is less than 90.
			float left = _itemList.ScrollPosition * _itemList.UnviewableArea;
			_leftArrow.SetActive(left > _arrowVisibleThreshold);
			_rightArrow.SetActive(left < _itemList.UnviewableArea - _arrowVisibleThreshold);
			yield return new WaitForSeconds(0.2f);
		}
		// Arrows stay hidden once the list fits on screen, either at the start or after it
		// shrinks.
		_leftArrow.SetActive(false);
		_rightArrow.SetActive(false);
	}

	private void showResurrect()
	{
		int itemCount = JDGameData.GetItemCount(900009);

		TorchStringTable tst = TorchStringTable.Instance;

		gameObject.SetActive(true);
		JDConfig.Instance.SetMenuPhase(true, true);
		_resurrectPos.gameObject.SetActive(true);
		_pausePos.gameObject.SetActive(false);

		// Refresh decides the layout. With items, the list is sized to the screen width, rescanned
		// and scrolled back to the first entry.
		if(GameResultDialogControllerBase.ItemEntry.Refresh(_itemEntries))
		{
			UIUtility.MoveToTransform2D(_resurrectPos, _resurrectPosWithItem);
			_itemList.gameObject.SetActive(true);
			_itemList.viewableArea.x = UIUtility.GetScreenDimension().x;
			(_itemList.GetItem(0) as UIListItemContainer).ScanChildren();
			_itemList.UpdateCamera();
			_itemList.ScrollToItem(0);
		}
		else
		{
			UIUtility.MoveToTransform2D(_resurrectPos, _resurrectPosWithoutItem);
			_itemList.gameObject.SetActive(false);
		}

		// The appended newline and space keep the question text two lines tall.
		_resurrectAsk.Text = tst.GetString("resurrect_question") + "\n ";

		_resurrectDesc.gameObject.SetActive(true);

		StopCoroutine("processCheckArrow");
		StartCoroutine("processCheckArrow");

		// No item in stock means paying with gems, shown with price tile 0 and the campaign gem
		// price. Otherwise tile 1 shows how many items remain.
		if(itemCount == 0)
		{
			//젬을 써야함
			_resurrectButton.Text = tst.GetString("resurrect_yes_gem");
			_resurrectPrice.TileIndex = 0;
			UIUtility.SetTextWithIconOnLeft(_resurrectLeft, PriceTable.CampaignResurrect_Gem);
		}
		else
		{
			_resurrectButton.Text = tst.GetString("resurrect_yes");
			_resurrectPrice.TileIndex = 1;
			UIUtility.SetTextWithIconOnLeft(_resurrectLeft, string.Format(tst.GetString("resurrect_remain_f"), itemCount));
		}

		// Each showing restarts the countdown at 9 with both buttons re-enabled.
		_currCountDown = 9;
		UIUtility.SetButtonEnabled(_giveUpButton, true);
		UIUtility.SetButtonEnabled(_resurrectButton, true);
		resumeCountDown();
	}

	private void onInfo()
	{
		// Info is ignored unless the pause panel is visible and the info button is enabled.
		if(_pausePos.gameObject.activeSelf == false || _infoButton.controlIsEnabled == false)
			return;

		// The dialog is hidden first, which also restores the time scale, before the info screen
		// opens.
		hideImpl(UIStackManager.Instance, false);

		PauseMenuController.Info();
	}

	private void showPause()
	{
		gameObject.SetActive(true);
		JDConfig.Instance.SetMenuPhase(true, true);
		_resurrectPos.gameObject.SetActive(false);
		_pausePos.gameObject.SetActive(true);
		UIUtility.SetButtonEnabled(_continueButton, true);
		UIUtility.SetButtonEnabled(_exitButton, true);
		UIUtility.SetButtonEnabled(_infoButton, true);

		if(GameResultDialogControllerBase.ItemEntry.Refresh(_itemEntries))
		{
			UIUtility.MoveToTransform2D(_pausePos, _pausePosWithItem);
			_itemList.gameObject.SetActive(true);
			_itemList.viewableArea.x = UIUtility.GetScreenDimension().x;
			(_itemList.GetItem(0) as UIListItemContainer).ScanChildren();
			_itemList.UpdateCamera();
			_itemList.ScrollToItem(0);
		}
		else
		{
			UIUtility.MoveToTransform2D(_pausePos, _pausePosWithoutItem);
			_itemList.gameObject.SetActive(false);
		}

		StopCoroutine("processCheckArrow");
		StartCoroutine("processCheckArrow");

		// Time is slowed to 0.001 rather than stopped. hideImpl puts it back to 1.
		Time.timeScale = 0.001f;
		_infoButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Returns the tagged instance after raising it to the top. When none exists, it instantiates
	/// the prefab and adds it under the tag only if needCreate is set, otherwise it returns null.
	/// </summary>
	private static GameSingleResurrectDialogController getCtrl(UIStackManager uim, bool needCreate)
	{
		while(uim != null)
		{
			GameObject go = uim.ObjectByTag("UISTACK_GRESURRECT");

			if(go == null)
			{
				if(needCreate == false)
					break;

				go = uim.InstantiateWithCachedPrefab("Game_Dialog_Single_Resurrect");
				uim.AddNearest("UISTACK_GRESURRECT", go, 0);
			}
			else
			{
				uim.MakeNearest(go);
			}

			if(go != null)
			{
				return go.GetComponent<GameSingleResurrectDialogController>();
			}
		}
		return null;
	}

	public static bool ShowResurrect()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameSingleResurrectDialogController ctrl = getCtrl(uim, true);
		if(ctrl != null)
		{
			ctrl.showResurrect();
			uim.Position(false);
			return true;
		}
		return false;
	}

	public static void HideResurrect(bool destroy = false)
	{
		UIStackManager uim = UIStackManager.Instance;
		// Hiding never creates the dialog. When none exists, this does nothing.
		GameSingleResurrectDialogController ctrl = getCtrl(uim, false);
		if(ctrl != null)
		{
			ctrl.hideImpl(uim, destroy);
		}
	}

	public static bool ShowPause()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameSingleResurrectDialogController ctrl = getCtrl(uim, true);
		if(ctrl != null)
		{
			ctrl.showPause();
			uim.Position(false);
			return true;
		}
		return false;
	}

	public static void HidePause()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameSingleResurrectDialogController ctrl = getCtrl(uim, false);
		if(ctrl != null)
		{
			// Pause hides keep the object for reuse and never destroy it.
			ctrl.hideImpl(uim, false);
		}
	}
}
