/*
 * Runs a single boss-raid dialog, kept on the UI stack under "UISTACK_GRESURRECT", in two modes: a
 * resurrect prompt with a countdown, and a pause menu with a live ranking. The static Show and
 * Hide methods find the dialog through getCtrl, creating it only when showing. The resurrect
 * prompt offers a paid revival until the room's limit is reached. processResurrect sends the
 * request, resumes the countdown after a failure, and applies the new HP, MP and position on
 * success. The pause mode refreshes the ranking every half second until the dialog is hidden or
 * switched to the resurrect mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using obritia.Game;
using obritia.Common;

public class GameBossResurrectDialogController : GameResurrectDialogControllerBase
{
	public SpriteText _resurrectAsk;
	public SpriteText _resurrectDesc;

	public Transform _rankPos;
	public Transform _rankResurrectPos;
	public Transform _rankPausePos;
	public GameResultDialogControllerBase.RankEntry[] _ranks;
	public GameObject[] _rankNum;
	public Transform _myRankSelect;

	public TileButtonHandler _resurrectButtonAlone;

	/// <summary>
	/// Stops the ranking refresh before the base hide runs, so hidden panels are no longer
	/// rewritten.
	/// </summary>
	protected override void hideImpl(UIStackManager uim, bool destroy)
	{
		StopCoroutine("processRefreshRanking");

		base.hideImpl(uim, destroy);
		JDConfig.Instance.SetMenuPhase(false, true);
	}

	/// <summary>
	/// Holds at most one pending confirmation dialog. clearTempDB closes it whenever the mode
	/// changes.
	/// </summary>
	private DialogBackground _tempDB = null;

	void clearTempDB()
	{
		if (_tempDB != null)
		{
			DialogBackground.DEFAULT_CALLBACK(_tempDB);
			_tempDB = null;
		}
	}

	protected override void exitImpl()
	{
		TorchStringTable st = TorchStringTable.Instance;

		clearTempDB();

		// In the callback, the exit button is re-enabled and the reference is cleared before the
		// result is checked. Only the yes result gives up the run.
		_tempDB = DialogBackground.ShowYesNoDialogSimple(st.GetString("notice", true), st.GetString("death_exit_confirm_ladder", true), (db) =>
		{
			string ret = db.Result;
			DialogBackground.DEFAULT_CALLBACK(db);
			UIUtility.SetButtonEnabled(_exitButton, true);

			_tempDB = null;

			if (ret.Equals("DIALOG_BACKGROUND_YES"))
				giveUpImpl();
		});
	}

	void giveUpImpl()
	{
		TorchPCLocalController localPCCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		localPCCtrl.GiveUp();
	}

	IEnumerator processResurrect()
	{
		TorchSpinner.Instance.ShowSpinner(true);
		// AutoReconnect is off, so a timeout or socket error returns here at once and the
		// countdown resumes.
		RPCContext rpc = new RPCContext() { AutoReconnect = false };
		yield return StartCoroutine(Network.Instance.RPC_ResurrectReq(rpc, true, 0));
		TorchSpinner.Instance.ShowSpinner(false);

		// Other transport errors are not handled in this switch and fall through to deserializing
		// the answer.
		switch (rpc._errorCode)
		{
			case RPCContext.RPCError.OK:
				if (rpc._userErrorCode != 0)
				{
					resumeCountDown();
					yield break;
				}
				break;
			case RPCContext.RPCError.TIMEOUT: resumeCountDown(); yield break;
			case RPCContext.RPCError.SOCKET_ERROR:
				resumeCountDown();
				yield break;
		}

		ResurrectAns ans = Network.Instance.Deserialize<ResurrectAns>(rpc._ans);

		if (ans.errorCode != ErrorCode.OK)
		{
			ErrorDialog.ShowCommonError(ans.errorCode, (db) =>
			{
				DialogBackground.DEFAULT_CALLBACK(db);
				resumeCountDown();
			});
			yield break;
		}

		// Stores the remaining gem count returned by the server after the paid revival.
		PridaRix.JDGameData.Gem = ans.rest;

		TorchCharacterController localPCCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchCharacterController>();
		if (localPCCtrl != null && localPCCtrl._isPC)
		{
			localPCCtrl.Resurrect((int)ans.resultHp, (int)ans.resultMp, true);
			localPCCtrl.SetPositionForcely(Network.ToVector(ans.pos), true);
		}

		StopCoroutine("processCountDown");
		// The dialog is hidden without being destroyed, so it can be shown again by the next death
		// or pause.
		hideImpl(UIStackManager.Instance, false); 
	}

	IEnumerator processRefreshRanking()
	{
		while (true)
		{
			refreshRanking();
			yield return new WaitForSeconds(0.5f);
		}
	}

	struct RankInfo { public CharacterSimpleInfo player; public int score; public bool mine; } 
	
	/// <summary>
	/// Builds the ranking from the records whose objects still exist. The local PC is marked as
	/// mine so the highlight frame follows it. The list is sorted by score from highest to lowest:
	/// scores 120, 300 and 80 appear as 300, 120, 80. The number of rows must not exceed _ranks or
	/// _rankNum.
	/// </summary>
	void refreshRanking()
	{
		int idx = 0;
		List<RankInfo> rankData = new List<RankInfo>();

		ObjectManager om = ObjectManager.Instance;

		foreach (var record in BossRaidContext.Instance.GetPlayerRecords())
		{
			uint objId = record.Key;
			Transform obj = om.FindObject(objId);
			if (obj == null)
				continue;

			TorchPCLocalController localPC = obj.GetComponent<TorchPCLocalController>();
			if (localPC != null)
			{
				RankInfo ri;
				ri.player = localPC._info.simpleInfo;
				ri.score = (int)record.Value.point;
				ri.mine = true;

				rankData.Add(ri);
			}

			TorchPCSimulatedController simPC = obj.GetComponent<TorchPCSimulatedController>();
			if (simPC != null)
			{
				RankInfo ri;
				ri.player = simPC._info.simpleInfo; 
				ri.score = (int)record.Value.point;
				ri.mine = false;

				rankData.Add(ri);
			}
		}

		rankData.Sort((lhs, rhs) => { return rhs.score.CompareTo(lhs.score); });
		foreach (RankInfo info in rankData)
		{
			GameResultDialogControllerBase.RankEntry rankPanel = _ranks[idx];

			rankPanel.Assign(info.player, info.score.ToString());
			rankPanel.Panel.SetActive(true);
			_rankNum[idx].SetActive(true);

			if (info.mine)
				UIUtility.MoveToTransform2D(_myRankSelect, rankPanel.Panel.transform);

			idx++;

		}

		for (; idx < _ranks.Length; idx++)
		{
			GameResultDialogControllerBase.RankEntry rankPanel = _ranks[idx];
			rankPanel.Clear();
			rankPanel.Panel.SetActive(false);
			_rankNum[idx].SetActive(false);
		}
	}

	void showResurrect()
	{
		var maxCount = Network.Instance._roomContext.resurrectLimit_;
		var currCount = ObjectManager.Instance.GetLocalPCController().ResurrectCount;
		// Example: with a limit of 3 and one revival used, the prompt shows 2 remaining with a
		// 9-second countdown. Once all 3 are used, only the lone button and the exhausted message
		// appear, with a 3-second countdown.
		bool exceedLimit = currCount >= maxCount;

		var st = TorchStringTable.Instance;

		this.gameObject.SetActive(true);

		JDConfig.Instance.SetMenuPhase(true, false);

		clearTempDB();

		_resurrectPos.gameObject.SetActive(true);
		_pausePos.gameObject.SetActive(false);
		_rankPos.gameObject.SetActive(false);

		if (!exceedLimit)
		{
			_giveUpButton.gameObject.SetActive(true);
			_resurrectButton.gameObject.SetActive(true);
			_resurrectButtonAlone.gameObject.SetActive(false);
			_resurrectAsk.gameObject.SetActive(true);
			_resurrectAsk.Text = st.GetString("resurrect_question", true);
			_resurrectDesc.gameObject.SetActive(true);
			_resurrectDesc.Text = string.Format(st.GetString("common_resurrect_remain_count", true), maxCount - currCount);
			UIUtility.SetButtonEnabled(_resurrectButton, true);
			// The trailing line break leaves room for the price shown by _resurrectLeft.
			_resurrectButton.Text = st.GetString("resurrect_yes_gem", true) + "\n ";
			_resurrectPrice.TileIndex = 0;
			_resurrectLeft.gameObject.SetActive(true);
			UIUtility.SetTextWithIconOnLeft(_resurrectLeft, PriceTable.CampaignResurrect_Gem);
			_currCountDown = 9;
		}
		else
		{
			_giveUpButton.gameObject.SetActive(false);
			_resurrectButton.gameObject.SetActive(false);
			_resurrectButtonAlone.gameObject.SetActive(true);
			_resurrectAsk.gameObject.SetActive(false);
			_resurrectDesc.gameObject.SetActive(true);
			_resurrectDesc.Text = st.GetString("resurrect_count_exhausted", true);
			_resurrectLeft.gameObject.SetActive(false);
			_currCountDown = 3;
		}

		UIUtility.SetButtonEnabled(_giveUpButton, true);
		// The ranking panel is hidden in this mode, so its refresh is stopped.
		StopCoroutine("processRefreshRanking");

		resumeCountDown();
	}

	void hideResurrect(UIStackManager uim, bool destroy)
	{
		StopCoroutine("processCountDown");
		hideImpl(uim, destroy);
	}

	void showPause()
	{
		this.gameObject.SetActive(true);

		JDConfig.Instance.SetMenuPhase(true, false);

		clearTempDB();

		_resurrectPos.gameObject.SetActive(false);
		_pausePos.gameObject.SetActive(true);
		_rankPos.gameObject.SetActive(true);

		UIUtility.SetButtonEnabled(_continueButton, true);
		UIUtility.SetButtonEnabled(_exitButton, true);

		// Stopping before starting keeps only one refresh loop running when the pause is shown
		// again.
		StopCoroutine("processRefreshRanking");
		StartCoroutine("processRefreshRanking");
	}

	void hidePause(UIStackManager uim)
	{
		hideImpl(uim, false);
	}

	/// <summary>
	/// An existing dialog is moved to the nearest position on the stack. A missing one is created
	/// only when needCreate is true, so the Hide methods never create a dialog.
	/// </summary>
	static GameBossResurrectDialogController getCtrl(UIStackManager uim, bool needCreate)
	{
		while (uim != null)
		{
			var obj = uim.ObjectByTag("UISTACK_GRESURRECT");
			if (obj == null)
			{
				if (!needCreate)
					break;

				obj = uim.InstantiateWithCachedPrefab("Game_Dialog_Boss_Resurrect");
				uim.AddNearest("UISTACK_GRESURRECT", obj, 0.0f);
			}
			else
				uim.MakeNearest(obj);

			if (obj != null)
				return obj.GetComponent<GameBossResurrectDialogController>();
		}

		return null;
	}

	public static bool ShowResurrect()
	{
		var uim = UIStackManager.Instance;
		var ctrl = getCtrl(uim, true);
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
		var uim = UIStackManager.Instance;
		var ctrl = getCtrl(uim, false);
		if (ctrl != null)
			ctrl.hideResurrect(uim, destroy);
	}

	public static bool ShowPause()
	{
		var uim = UIStackManager.Instance;
		var ctrl = getCtrl(uim, true);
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
		var uim = UIStackManager.Instance;
		var ctrl = getCtrl(uim, false);
		if (ctrl != null)
			ctrl.hidePause(uim);
	}
}
