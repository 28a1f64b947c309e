/*
 * Shows the end-of-battle result dialog for a boss raid and, when the player closes it, either
 * enters the next boss room or returns to the boss raid lobby. ShowResult or ShowResultAsync
 * creates the dialog from a cached prefab, adds it to the UI stack under "UISTACK_GRESULT" and
 * calls showResult. showResult stores the end notice in _endNoti, fills the title, rank rows,
 * reward slots and avatar markers, then runs processResultAnim. That animation enables the close
 * button and, when a next room exists, starts a five-second auto-close. onCloseButton then runs
 * processChangeRoom, or goes back to the lobby.
 */
using UnityEngine;
using System.Collections;

using obritia.Game;
using obritia.Common;

public class GameBossResultDialogController : UIStackContent
{
	/// <summary>
	/// Colour-tagged label for a rank row: clear points plus bonus on the first line, total record
	/// points in grey below. Example: clearPoint 30, rankPoint 50 and point 120 give "30+20" over
	/// "(120)".
	/// </summary>
	private const string REWARD_F = "[#00FF00]{0}+{1}\n[#BEBEBE]({2})[#]";

	public AutoSimpleSprite _raidFlag;
	public SpriteText _stageTitle;
	public SpriteText _clearTime;
	public GameObject _rewardPanel;
	/// <summary>
	/// Reward slots shown only for the local player's items. They are filled from index 0 with no
	/// gaps, so processResultAnim can stop at the first unassigned slot.
	/// </summary>
	public GameResultDialogControllerBase.ItemEntry[] _rewards;
	/// <summary>
	/// Played one per reward slot, matched by index with _rewards.
	/// </summary>
	public BatchAnimationController[] _rewardAnims;

	[System.Serializable]
	public class BossRaidRankEntry : GameResultDialogControllerBase.RankEntry
	{
		public GameObject RankNum;
		public GameObject RunawayIcon;
	}
	public BossRaidRankEntry[] _ranks;
	public TileButtonHandler[] _rankDetailButtons;
	public GameObject _firstFlowerIcon;
	public Transform _myRankSelect;

	public PopupMenuController _userPopup;
	public TileButtonHandler _closeButton;
	public SpriteText _closeText;

	public GameObject _avatarPoint;
	[System.Serializable]
	public class AvatarPoint
	{
		public GameObject Obj;
		public GameObject PointUp;
		public GameObject PointMax;
	}
	/// <summary>
	/// Index 0 is used for avatar weapons and index 1 for avatar costumes, in both the top and the
	/// bottom row.
	/// </summary>
	public AvatarPoint[] _avatarPointTop;
	public AvatarPoint[] _avatarPointBottom;

	/// <summary>
	/// Set by showResult before anything else reads it. refreshContent, processResultAnim and
	/// onCloseButton all depend on it.
	/// </summary>
	private BossRaidEndNoti _endNoti;

	/// <summary>
	/// Stops the count-up before the object is destroyed. Deactivating the object also runs
	/// OnDisable, which restores joystick movement.
	/// </summary>
	void hide(UIStackManager uim)
	{
		StopCoroutine("processResultAnim");

		if(uim != null) uim.RemoveByObject(this.gameObject);

		this.gameObject.SetActive(false);
		GameObject.Destroy(this.gameObject);

		JDConfig.Instance.SetMenuPhase(false, false);
	}

	/// <summary>
	/// Undoes the joystick lock that showResult applies, whichever way the dialog is deactivated.
	/// </summary>
	private void OnDisable()
	{
		var localPC = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (localPC != null)
			localPC._isJoystickMoveMode = true;
	}

	void refreshContent()
	{
		int idx = 0;
		ObjectManager om = ObjectManager.Instance;
		uint localPCObjId = om.GetLocalPCObjectId();
		int rewardIdx = 0;

		BossRaidBossInfo boss = BossRaidContext.Instance.BossInfo;

		if (BossRaidContext.Instance.IsAwaken())
		{
			TorchStringTable stringTable = TorchStringTable.Instance;
			_stageTitle.Text = string.Format("[{0}]{1} {2}", stringTable.GetString("awaken", true), TorchRaceContext.GetBossName(boss.mobType), string.Format(stringTable.GetString("level_f", true), boss.bossLevel));
		}
		else
			_stageTitle.Text = string.Format("{0} {1}", TorchRaceContext.GetBossName(boss.mobType), string.Format(TorchStringTable.Instance.GetString("level_f", true), boss.bossLevel));

		// Only these two mob types show the raid flag, with tile 0 or 1. Every other boss hides
		// it.
		switch (boss.mobType)
		{
			case 10601: _raidFlag.gameObject.SetActive(true); _raidFlag.TileIndex = 0; break;
			case 10603: _raidFlag.gameObject.SetActive(true); _raidFlag.TileIndex = 1; break;
			default: _raidFlag.gameObject.SetActive(false); break;
		}

		// rewards and records are walked in parallel by idx, so records must have at least as many
		// entries as rewards. _ranks must also have that many entries.
		foreach (var g in _endNoti.rewards)
		{
			var record = _endNoti.records[idx];
			var rankPanel = _ranks[idx];
			uint objId = record.objectId;
			Transform obj = om.FindObject(objId);

			// The row is hidden, and idx still advances so later rows stay aligned with their
			// records.
			if (obj == null) // 시뮬을 하던 도중에, 게임이 끝나서 비교할 대상이 없는 경우가 발생합니다.
			{
				rankPanel.Clear();
				rankPanel.Panel.SetActive(false);
				rankPanel.RankNum.SetActive(false);
				idx++;
				continue;
			}

			if (record.objectId == localPCObjId) // 나의 기록일 경우
			{
				// The local player's items are the base rewards, plus the best reward when there
				// is one.
				var rewardItems = new System.Collections.Generic.List<obritia.Common.ItemInfo>((System.Collections.Generic.IEnumerable<obritia.Common.ItemInfo>)g.baseRewardItems);
				if (g.bestRewardItem != null)
					rewardItems.Add(g.bestRewardItem);

				rankPanel.Assign(obj.GetComponent<TorchPCLocalController>()._info.simpleInfo, string.Format(REWARD_F, g.clearPoint, g.rankPoint - g.clearPoint, record.point));
				// Detail buttons are disabled on every shown row, for the local player and for
				// others.
				UIUtility.SetButtonEnabled(_rankDetailButtons[idx], false);

				foreach (var item in rewardItems)
				{
					TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(item.itemType);
					// Items missing from the item table are skipped without using a slot. Once the
					// slots run out, any remaining items are dropped.
					if (itemData == null)
						continue;

					if (rewardIdx >= _rewards.Length)
						break;

					var rewardItem = _rewards[rewardIdx++];

					rewardItem.Assign(item, itemData, TorchItemDef.ItemIconType.IconType_Inven);
					// Filled but left inactive here. processResultAnim later plays the matching
					// _rewardAnims entry for each assigned slot.
					rewardItem.Panel.gameObject.SetActive(false);
				}

				// Moves the highlight frame onto the local player's row.
				UIUtility.MoveToTransform2D(_myRankSelect, rankPanel.Panel.transform);
			}
			else
			{
				rankPanel.Assign(obj.GetComponent<TorchPCSimulatedController>()._info.simpleInfo, string.Format(REWARD_F, g.clearPoint, g.rankPoint - g.clearPoint, record.point));
				UIUtility.SetButtonEnabled(_rankDetailButtons[idx], false);
			}

			rankPanel.Panel.SetActive(true);
			rankPanel.RankNum.SetActive(true);
			rankPanel.RunawayIcon.SetActive(g.loser);
			// The first-place icon is set only from the first row, and it shows only if that
			// player did not run away. If the first record's object is missing, this line never
			// runs.
			if (idx == 0)
				_firstFlowerIcon.SetActive(!g.loser);

			idx++;
		}

		// Hides rank rows beyond the number of rewards.
		for (; idx < _ranks.Length; idx++)
		{
			var rankPanel = _ranks[idx];
			rankPanel.Clear();
			rankPanel.Panel.SetActive(false);
		}

		// Clears the unused reward slots so that Assigned is false for them, which ends the loop
		// in processResultAnim.
		for (; rewardIdx < _rewards.Length; rewardIdx++)
			_rewards[rewardIdx].Clear(true);

		if (_endNoti.avatarItems.Count > 0)
		{
			_avatarPoint.SetActive(true);

			foreach (var info in _endNoti.avatarItems)
			{
				var avatarEnchantTable = AvatarEnchantTable.Instance;

				PridaRix.JDGameData.UpdateSelCharItem(info);

				TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
				if (itemData.category == TorchItemDef.ItemCategory.AvatarWeapon)
				{
					// The first avatar item goes to the top row. If either top marker is already
					// active, the next item goes to the bottom row in the same column.
					if (_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy)
					{
						_avatarPointBottom[0].Obj.SetActive(true);

						if (getAvatarExp(info) == true)
							_avatarPointBottom[0].PointUp.SetActive(true);
						else
							_avatarPointBottom[0].PointMax.SetActive(true);
					}
					else
					{
						_avatarPointTop[0].Obj.SetActive(true);

						if (getAvatarExp(info) == true)
							_avatarPointTop[0].PointUp.SetActive(true);
						else
							_avatarPointTop[0].PointMax.SetActive(true);
					}
				}
				if (itemData.category == TorchItemDef.ItemCategory.AvatarCostume)
				{
					if (_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy)
					{
						_avatarPointBottom[1].Obj.SetActive(true);

						if (getAvatarExp(info) == true)
							_avatarPointBottom[1].PointUp.SetActive(true);
						else
							_avatarPointBottom[1].PointMax.SetActive(true);
					}
					else
					{
						_avatarPointTop[1].Obj.SetActive(true);

						if (getAvatarExp(info) == true)
							_avatarPointTop[1].PointUp.SetActive(true);
						else
							_avatarPointTop[1].PointMax.SetActive(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true while the item can still gain experience at its current level, which selects
	/// PointUp, and false otherwise, which selects PointMax. Levels 1 to 4 compare the experience
	/// earned within the level against that level's span. Example: level 2 with thresholds of 100
	/// at level 1 and 250 at level 2 gives a span of 150. An exp of 180 gives 80, which is below
	/// 150, so the result is true.
	/// </summary>
	bool getAvatarExp(ItemInfo info)
	{
		var avatarEnchantTable = AvatarEnchantTable.Instance;

		uint level = 0;
		uint initExp = 0;
		uint exp = 0;

		level = info.enchantLevel;

		if (level < 1)
		{
			initExp = avatarEnchantTable.GetAvatarLevelUpPoint(level);
			exp = info.exp;
		}
		else if (level >= 1 && level <= 4)
		{
			initExp = avatarEnchantTable.GetAvatarLevelUpPoint(level) - avatarEnchantTable.GetAvatarLevelUpPoint(level - 1);
			exp = info.exp - avatarEnchantTable.GetAvatarLevelUpPoint(level - 1);
		}
		else
		{
			// Above level 4, both values are equal, so the result is false and the marker shows as
			// maxed.
			initExp = 1;
			exp = 1;
		}

		if (exp < initExp)
			return true;
		else
			return false;
	}

	void showResult(BossRaidEndNoti noti)
	{
		_endNoti = noti;
		// Without a local PC controller, the method returns here: no content is filled and no
		// animation starts.
		var localPC = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (localPC == null)
			return;

		localPC.ResetJoystickState();
		// Locks joystick movement while the dialog is up. OnDisable unlocks it again.
		localPC._isJoystickMoveMode = false;

		JDConfig.Instance.SetMenuPhase(true, false);
		BossRaidContext.Instance.ShowLeaderBoard(false);

		_rewardPanel.SetActive(false);

		_userPopup.Hide();
		refreshContent();

		_closeText.Text = TorchStringTable.Instance.GetString("close", true);

		if (noti.canMoveNextBossRoom)
			BossRaidContext.Instance.ShowAppearAwakenBanner();

		StartCoroutine("processResultAnim");
	}

	IEnumerator processClose()
	{
		TorchStringTable st = TorchStringTable.Instance;
		int remainTime = 5;

		while (remainTime > 0)
		{
			_closeText.Text = string.Format("{0}({1})", st.GetString("close", true), remainTime);
			yield return new WaitForSeconds(1);
			remainTime--;
		}

		onCloseButton();
	}

	private IEnumerator processResultAnim()
	{
		_closeButton.gameObject.SetActive(false);
		var easeInOut = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.CubicOut);
		// Play time is truncated to whole seconds for the count-up display.
		int totalSeconds = (int)BossRaidContext.Instance.PlayTime;

		// Runs 61 steps at 0.03 s each, about 1.8 s in total. The CubicOut curve makes the clock
		// climb quickly and then settle. Step 60 reaches totalSeconds; for example, 125 is shown
		// as "02:05".
		for (int i = 0; i <= 60; i++)
		{
			float currSecond = easeInOut(i, 0, totalSeconds, 60);
			_clearTime.Text = string.Format("{0:00}:{1:00}", (int)currSecond / 60, (int)currSecond % 60);

			yield return new WaitForSeconds(0.03f);
		}

		// The reward panel appears only when the local player received at least one listed item.
		if (_rewards[0].Assigned)
		{
			_rewardPanel.SetActive(true);

			for (int i = 0; i < _rewards.Length; i++)
			{
				var rp = _rewards[i];
				if (!rp.Assigned)
					break;

				// Each slot's animation finishes before the next one starts.
				yield return StartCoroutine(_rewardAnims[i].ProcessBatchPlay(0.0f));
			}
		}

		_closeButton.gameObject.SetActive(true);
		UIUtility.SetButtonEnabled(_closeButton, true);

		// The auto-close countdown runs only when a next boss room is available. Otherwise the
		// player must press close.
		if (_endNoti.canMoveNextBossRoom)
			StartCoroutine("processClose");
	}

	/// <summary>
	/// The back key follows the close-button path, so back is ignored while the button is disabled.
	/// </summary>
	public override bool OnUIStackManagerBack()
	{
		onCloseButton();
		return true;
	}

	private void onCloseButton()
	{
		// The close button stays disabled until the result animation finishes, and onCloseButton
		// disables it again right away. This blocks early or repeated closes from the button, the
		// back key and the countdown.
		if (!_closeButton.controlIsEnabled)
			return;

		StopCoroutine("processClose");

		UIUtility.SetButtonEnabled(_closeButton, false);

		TorchPCLocalController plc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (plc != null)
			plc.RemoveItemAbnormal();

		if (_endNoti.canMoveNextBossRoom)
			SceneManager.Instance.StartCoroutine(processChangeRoom());
		else
			StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID"));
	}

	public static bool ShowResult(BossRaidEndNoti noti)
	{
		UIStackManager uim = UIStackManager.Instance;

		if (uim != null)
		{
			var rdObj = uim.InstantiateWithCachedPrefab("Game_Dialog_Boss_Result");
			if (rdObj != null)
			{
				// This synchronous path adds the object to the stack before checking for the
				// controller. ShowResultAsync checks for the controller first.
				uim.AddNearest("UISTACK_GRESULT", rdObj, 0.0f);
				var bmrrd = rdObj.GetComponent<GameBossResultDialogController>();
				if (bmrrd != null)
				{
					bmrrd.showResult(noti);
					uim.Position(false);
					return true;
				}
			}
		}

		return false;
	}

	IEnumerator processChangeRoom()
	{
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_ChangeRoomReq(rpc));
		TorchSpinner.Instance.ShowSpinner(false);

		// Transport errors go to CheckDefaultError. Processing continues only if that returns
		// false. A server-side user error shows a dialog and stops.
		if (rpc._errorCode == RPCContext.RPCError.OK)
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
		}
		else if (ErrorDialog.CheckDefaultError(rpc._errorCode))
			yield break;

		ChangeRoomAns ans = Network.Instance.Deserialize<ChangeRoomAns>(rpc._ans);
		EnterRoomAns eAns = ans.ans;

		if (eAns.errorCode != ErrorCode.OK)
		{
			// If rank batching is in progress, the error dialog sends the player to the village.
			// Any other entry error returns them to the boss raid lobby.
			if (eAns.errorCode == ErrorCode.RANK_BATCH_REST)
			{
				ErrorDialog.ShowRankBatchError(eAns.rankBatchRestTime, (db) =>
				{
					StartCoroutine(SceneManager.Instance.GoToVillage(null, null, true));
				});
			}
			else
			{
				ErrorDialog.ShowCommonError(eAns.errorCode, (db) =>
				{
					StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID"));
				});
			}

		    yield break;
		}

		// Sets up the raid context for the new room before the scene opens, then applies the
		// stage's boss info.
		BossRaidContext.Instance.Init(eAns.bossRaidInfo, eAns.userRankReward, eAns.guildRankReward);

		Network.Instance.HandleEnterRoomAns(eAns, false);

		CommClient.Instance.SendSetOnlineStateReq();

		BossRaidContext.Instance.SetBossRaidBossInfoByStageIndex(eAns.stageIndex);

		SceneManager.Instance.OpenBossRaidScene("UISTACK_BOSSRAIDROOM");

		foreach (var option in eAns.options)
			BossRaidContext.Instance.SetGameOption(option.opName, option.val);

		// Waits one frame after opening the room scene before registering players in the raid
		// context.
		yield return null;

		foreach (var player in eAns.players)
			BossRaidContext.Instance.AddPlayer(player.instanceInfo.objectId);
	}

	public static void ShowResultAsync(BossRaidEndNoti noti)
	{
		var uim = UIStackManager.Instance;
		if (uim == null)
			return;

		uim.InstantiateWithCachedPrefabAsync("Game_Dialog_Boss_Result", (rdObj) =>
		{
			if (rdObj == null)
				return;

			var bmrrd = rdObj.GetComponent<GameBossResultDialogController>();
			if (bmrrd == null)
				return;

			uim.AddNearest("UISTACK_GRESULT", rdObj, 0.0f);
			uim.Position(false);

			bmrrd.showResult(noti);
		});
	}

	static GameBossResultDialogController getCtrl(UIStackManager uim)
	{
		if(uim != null)
		{
			var obj = uim.ObjectByTag("UISTACK_GRESULT");
			if(obj != null)
				return obj.GetComponent<GameBossResultDialogController>();
		}
		return null;
	}

	public static bool Showing()
	{
		var ctrl = getCtrl(UIStackManager.Instance);
		// Reports the dialog's own active flag, not whether it is visible in the hierarchy.
		return ctrl != null ? ctrl.gameObject.activeSelf : false;
	}

	public static void HideResult()
	{
		var uim = UIStackManager.Instance;
		var ctrl = getCtrl(uim);
		if(ctrl != null)
			ctrl.hide(uim);
	}
}
