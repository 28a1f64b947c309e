/*
 * Shows the result screen after a labyrinth floor. It locks the local character's joystick
 * movement, lists the floor's rewards, and plays a score animation. showResult fills every static
 * field and then restarts two named coroutines. processResultAnim grows the gauge, counts the
 * score up and the leftover time down, and spawns up to three stars. The close and next-floor
 * buttons are enabled only when the animation finishes. processCheckArrow keeps the scroll arrows
 * in step with the reward list. The dialog is always destroyed on hide, and OnDisable gives
 * joystick movement back.
 */
using UnityEngine;
using System.Collections;

public class GameLabyrinthResultDialogController : UIStackContent {
	// Normal graphics
	public SpriteText _stageTitle;
	public SpriteText _clearTime;
	public SpriteText _leftTime;
	public SpriteText _scoreAdjust;
	public SpriteText _scoreReceived;
	public SpriteRoot _scoreGauge;
	public BatchAnimationController _scoreAnim;
	public Transform[] _starPos;
	public GameObject _leftArrow;
	public GameObject _rightArrow;
	public GameResultDialogControllerBase.ItemEntry[] _itemEntries;

//	extern
	public UIScrollList _itemList;
	public TileButtonHandler _closeButton;
	public TileButtonHandler _enterNextButton;
	public SpriteText _enterNextPriceValue;
	
	public Transform _starAnimPrefab;
	// members
	private int _clearedPoint;
	private float _restTime;
	/// <summary>
	/// Stage index of the next floor; 0 means there is no next floor.
	/// </summary>
	private uint _nextStageIndex;
	/// <summary>
	/// Distance in scroll units the list must be from an edge before that edge's arrow is shown.
	/// </summary>
	public float _arrowVisibleThreshold = 10.0f;
	
	// Avatar
	[System.Serializable]
	public class AvatarPoint
	{
		public GameObject Obj;
		public GameObject PointUp;
		public GameObject PointMax;
	}
	
	public GameObject _avatarPoint;
	public AvatarPoint[] _avatarPointTop;
	public AvatarPoint[] _avatarPointBottom;
	
	// internal members
	private void OnDisable()
	{
		// Undoes the joystick lock that showResult applied, whenever the dialog is disabled or
		// destroyed.
		TorchPCLocalController localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		
		if (localPc != null) {
			localPc._isJoystickMoveMode = true;
		}
	}
	
	/// <summary>
	/// Spawns the star effect as a child of the star anchor, offset 0.1 along the anchor's negative
	/// local z axis. The prefab's own scale is copied back after parenting.
	/// </summary>
	protected void animateStar(Transform star) {
		Transform obj = Object.Instantiate(_starAnimPrefab, star.position, star.rotation) as Transform;
		if (null != obj) {
			obj.parent = star;
			obj.localPosition = -0.1f*Vector3.forward;
			obj.localRotation = Quaternion.identity;
			obj.localScale = _starAnimPrefab.localScale;
		}
	}
	
	/// <summary>
	/// Unlike the deathmatch dialog, this one is always destroyed rather than cached.
	/// </summary>
	protected void hide(UIStackManager uim) {
		StopCoroutine("processCheckArrow");
		StopCoroutine("processResultAnim");
		if (null != uim) {
			uim.RemoveByObject(this.gameObject);
		}
		this.gameObject.SetActive(false);
		GameObject.Destroy(this.gameObject);
		
		JDConfig.Instance.SetMenuPhase(true, false);
	}
	
	// event handlers
	private void onCloseButton () {
		if (!_closeButton.controlIsEnabled) {
			return;
		}
		UIUtility.SetButtonEnabled(_closeButton, false);
		TorchPCLocalController torchLocalPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (torchLocalPc != null) {
			torchLocalPc.EnableInvincible(torchLocalPc, false);
		}
		StartCoroutine(SceneManager.Instance.GoToVillageWithContent("UISTACK_LABYRINTH") );
	}
	/// <summary>
	/// Switches off avatar AI when the character is under auto control, then starts the next floor.
	/// The load runs on SceneManager so that it outlives this dialog.
	/// </summary>
	private void onNextButton () {
		if (!_enterNextButton.controlIsEnabled) {
			return;
		}
		UIUtility.SetButtonEnabled(_enterNextButton, false);
		TorchPCLocalController localPcCtrl = ObjectManager.Instance.GetLocalPCController();
		if (null != localPcCtrl && localPcCtrl.IsAutoControl())
		{
			TorchPCAvatarLocal avatarCtrl = UnityUtil.GetOrAddComponent<TorchPCAvatarLocal>(localPcCtrl.gameObject);
			if (null != avatarCtrl)
			{
				avatarCtrl.ActivateAvatarAI(false);
			}
		}
		SceneManager.Instance.StartCoroutine(SceneManager.Instance.ProcessStartDailyDungeon(_nextStageIndex));
	}
    /// <summary>
    /// Back acts as close. While the animation runs, close is still disabled, so the key is
    /// consumed with no effect.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        onCloseButton();
        return true;
    }

	// helper functions
	private void refreshDailyReward(obritia.Game.EndGameNoti noti) {
		uint gxpAmount = 0;//Final GXP value , GXP icon will use last index
		int _itemsamount = 0;
		foreach (obritia.Common.ItemInfo item in noti.rewards) {
			
			TorchItemDef.ItemData itemDef = PridaRix.JDItemTable.GetItemData(item.itemType);
			if (itemDef == null) {
				continue;
			}
			if (itemDef.category == TorchItemDef.ItemCategory.Gold) {
				gxpAmount += item.stackCount;
				continue;
			}
			
			GameResultDialogControllerBase.ItemEntry entry = _itemEntries[_itemsamount++];
			entry.Assign(item, itemDef, TorchItemDef.ItemIconType.IconType_Inven, true);
		}

		if (gxpAmount > 0) {
			_itemEntries[_itemsamount++].Assign(PridaRix.JDItemTable.GetItemData(900005), TorchItemDef.ItemIconType.IconType_Inven, (int)gxpAmount, true);
		}

		for (; _itemsamount < _itemEntries.Length; ++_itemsamount) {
			_itemEntries[_itemsamount].Clear(true);
		}
	}
	
	private void showResult(obritia.Game.EndGameNoti endNoti) {
		//AI pause , Character can't move in labyrinth
		TorchPCLocalController torchLocalPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (torchLocalPc == null) {
			return;
		}
		
		torchLocalPc.ResetJoystickState();
		torchLocalPc._isJoystickMoveMode = false;
		
		JDConfig.Instance.SetMenuPhase(true, false);
		UIUtility.SetButtonEnabled(_closeButton, false);
		UIUtility.SetButtonEnabled(_enterNextButton, false);
		refreshDailyReward(endNoti);

		_itemList.gameObject.SetActive(true);
		// Sizes the list to the screen width and resets the scroll, so that processCheckArrow
		// reads fresh extents.
		_itemList.viewableArea.x = UIUtility.GetScreenDimension().x;
        (_itemList.GetItem(0) as UIListItemContainer).ScanChildren();// forceInit
		_itemList.UpdateCamera();
		_itemList.ScrollToItem(0);

		_restTime = TimeAttackContext.Instance.GetRestTime();
		_scoreGauge.TruncateRight(0.0f);
		TorchStringTable textTable = TorchStringTable.Instance;
		int timeCost = (int)CampaignManager.Instance.PlayTime;
		obritia.Game.EndGameNoti.DailyDungeonContext dailyEndCtx = endNoti.dailyDungeonCtx;
		_clearedPoint = (int)dailyEndCtx.point;
		_stageTitle.Text = string.Format(textTable.GetString("labyrinth_result_title_f"), dailyEndCtx.floor);
		// Formats the play time as minutes and seconds. Example: 125 s gives 2 and 5.
		_clearTime.Text = string.Format(textTable.GetString("result_clear_f"), timeCost/60, timeCost%60);
		_leftTime.Text = string.Format("{0:0.0}", _restTime);
		_scoreReceived.Text = "0";
		// Picks the multiplier text by points: below 30 shows x1.0, 30 to 89 shows x1.5, and 90 or
		// more shows "-".
		if (_clearedPoint < 30) {
			_scoreAdjust.Text = "x1.0";
		} else if (_clearedPoint < 90) {
			_scoreAdjust.Text = "x1.5";
		} else {
			_scoreAdjust.Text = "-";
		}

		_nextStageIndex = endNoti.dailyDungeonCtx.nextFloorStageIndex;
		if (_nextStageIndex == 0) {
			_enterNextButton.gameObject.SetActive(false);
		} else {

			_enterNextButton.Text = string.Format(textTable.GetString("dungeon_start_floor_f") ,endNoti.dailyDungeonCtx.nextFloor.ToString())+"\n ";
			_enterNextButton.gameObject.SetActive(true);
			// Shown but left disabled until the score animation ends.
			UIUtility.SetButtonEnabled(_enterNextButton, false);
		}
		UIUtility.SetTextWithIconOnLeft(_enterNextPriceValue, PriceTable.Labyrinth_Energy);

		// Each avatar weapon or costume first updates the stored character item. It then lights a
		// marker. A weapon uses top slot 0 and a costume uses top slot 1, unless either top slot
		// is already active, in which case bottom slot 0 or 1 is used. Example: a weapon, then a
		// costume, lights top 0 and bottom 1. PointUp shows when experience remains before the
		// next level; otherwise PointMax shows.
		if (endNoti.avatarItems.Count > 0) {
			_avatarPoint.SetActive(true);
			
			foreach (obritia.Common.ItemInfo item in endNoti.avatarItems) {
				AvatarEnchantTable avatarTable = AvatarEnchantTable.Instance;
				PridaRix.JDGameData.UpdateSelCharItem(item);
			
				TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(item.itemType);
				if (itemData.category == TorchItemDef.ItemCategory.AvatarWeapon) {
					if (_avatarPointTop[0].Obj.activeInHierarchy == true || _avatarPointTop[1].Obj.activeInHierarchy == true) {
						_avatarPointBottom[0].Obj.SetActive(true);
						
						if (getAvatarExp(item) == true) {
							_avatarPointBottom[0].PointUp.SetActive(true);
						} else {
							_avatarPointBottom[0].PointMax.SetActive(true);
						}
				
					} else {
						_avatarPointTop[0].Obj.SetActive(true);
						
						if (getAvatarExp(item) == true) {
							_avatarPointTop[0].PointUp.SetActive(true);
						} else {
							_avatarPointTop[0].PointMax.SetActive(true);
						}
					}
				}
				
				if (itemData.category == TorchItemDef.ItemCategory.AvatarCostume) {
					if (_avatarPointTop[0].Obj.activeInHierarchy == true || _avatarPointTop[1].Obj.activeInHierarchy == true) {
						_avatarPointBottom[1].Obj.SetActive(true);
						
						if (getAvatarExp(item) == true) {
							_avatarPointBottom[1].PointUp.SetActive(true);
						} else {
							_avatarPointBottom[1].PointMax.SetActive(true);
						}
				
					} else {
						_avatarPointTop[1].Obj.SetActive(true);
						
						if (getAvatarExp(item) == true) {
							_avatarPointTop[1].PointUp.SetActive(true);
						} else {
							_avatarPointTop[1].PointMax.SetActive(true);
						}
					}
				}
			}
		}

		StopCoroutine("processCheckArrow");
		StartCoroutine("processCheckArrow");
		StopCoroutine("processResultAnim");
		StartCoroutine("processResultAnim");
	}
	
	/// <summary>
	/// Returns true while the item's experience within its current level is below that level's
	/// requirement. Level 0 compares raw experience with the first threshold. Levels 1 to 4
	/// subtract the previous cumulative threshold from both values. Example: thresholds 100 and 250
	/// at level 2 with exp 180 give 80 &lt; 150, so true. Levels 5 and above compare 1 with 1 and
	/// report max.
	/// </summary>
	private bool getAvatarExp(obritia.Common.ItemInfo info) {
		AvatarEnchantTable avatarTable = AvatarEnchantTable.Instance;
		uint enchantLevel = 0;
		uint levelUpExp = 0;
		uint curExp = 0;
		
		enchantLevel = info.enchantLevel;
		if (enchantLevel < 1) {
			levelUpExp = avatarTable.GetAvatarLevelUpPoint(enchantLevel);
			curExp = info.exp;
		} else if (enchantLevel >= 1 && enchantLevel <= 4) {
			levelUpExp = avatarTable.GetAvatarLevelUpPoint(enchantLevel) - avatarTable.GetAvatarLevelUpPoint(enchantLevel - 1);
			curExp = info.exp - avatarTable.GetAvatarLevelUpPoint(enchantLevel - 1);
		} else {
			levelUpExp = 1;
			curExp = 1;
		}
		
		if (curExp < levelUpExp) {
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Polls every 0.2 s while the list has content hidden. Example: 200 hidden units with the
	/// scroll at 0.5 gives left = 100, so with a threshold of 10 both arrows show. Once everything
	/// fits, both arrows are hidden and polling stops.
	/// </summary>
	private IEnumerator processCheckArrow() {
		while(_itemList.UnviewableArea > 0.0f) {
			float left = _itemList.ScrollPosition*_itemList.UnviewableArea;
			_leftArrow.SetActive(left > _arrowVisibleThreshold);
			_rightArrow.SetActive(left < _itemList.UnviewableArea - _arrowVisibleThreshold);
			yield return new WaitForSeconds(0.2f);
		}
		_leftArrow.SetActive(false);
		_rightArrow.SetActive(false);
	}
	
	private IEnumerator processResultAnim () {
		// The animation lasts 0.02 s per point. Example: 90 points takes 1.8 s.
		float totalTime = 0.02f*_clearedPoint;
		float accumTime = 0.0f;
		bool secondTriggered = false;
		bool thirdTriggered = false;

		yield return StartCoroutine(_scoreAnim.ProcessBatchPlay(0.0f));
		animateStar(_starPos[0]);
		while(accumTime < totalTime) {
			// The gauge fills to accumTime * 0.5, which ends at points / 100, so 100 points would
			// fill it completely. The score text, accumTime * 50, ends at the point total.
			_scoreGauge.TruncateRight(accumTime*0.5f);
			_scoreReceived.Text = string.Format("{0:0.0}", accumTime*0.5f*100.0f);
			_leftTime.Text = string.Format("{0:0.0}", _restTime*(totalTime - accumTime)/totalTime);
			// Star thresholds of about 0.6 s and 1.8 s correspond to roughly 30 and 90 points,
			// matching the multiplier bands.
			if (!secondTriggered && accumTime >= 0.59999996f) {
				secondTriggered = true;
				animateStar(_starPos[1]);
			}
			if (!thirdTriggered && accumTime >= 1.8f) {
				thirdTriggered = true;
				animateStar(_starPos[2]);
			}
			yield return null;
			// The frame step is capped at 1/30 s, so a hitch can't skip the count-up. With 0
			// points the loop never runs, and the division by totalTime is not reached.
			accumTime += Mathf.Min(Time.deltaTime, 1.0f/30.0f);
		}
		// Snaps the final values exactly before enabling the buttons, since the loop stops within
		// one frame step of the end.
		_scoreGauge.TruncateRight(totalTime*0.5f);
		_scoreReceived.Text = _clearedPoint.ToString();
		_leftTime.Text = string.Format("{0:0.0}", 0.0f);
		UIUtility.SetButtonEnabled(_closeButton, true);
		if (_nextStageIndex != 0) {
			UIUtility.SetButtonEnabled(_enterNextButton, true);
		}
		_enterNextPriceValue.gameObject.SetActive(true);
	}

	/// <summary>
	/// Creates a fresh instance each call, registers it under "UISTACK_GRESULT" and fills it.
	/// Returns false when the manager, prefab or controller is missing.
	/// </summary>
	public static bool ShowResult(obritia.Game.EndGameNoti dailyEndNoti) {
		UIStackManager uim = UIStackManager.Instance;
		GameLabyrinthResultDialogController ctrl = null;
		
		if (null != uim) {
			GameObject obj = uim.InstantiateWithCachedPrefab ("Game_Dialog_Labyrinth_Result");
			if (null != obj) {
				uim.AddNearest("UISTACK_GRESULT", obj, 0);
				ctrl = obj.GetComponent <GameLabyrinthResultDialogController>();
				if (null != ctrl) {
					ctrl.showResult(dailyEndNoti);
					uim.Position(false);
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Asynchronous variant; unlike ShowResult it positions the stack before filling the dialog.
	/// Failures are silently dropped.
	/// </summary>
	public static void ShowResultAsync(obritia.Game.EndGameNoti dailyEndNoti) {
		UIStackManager uim = UIStackManager.Instance;
		if (null == uim) {
			return;
		}
		
		uim.InstantiateWithCachedPrefabAsync("Game_Dialog_Labyrinth_Result", (GameObject rdObj)=>{
			if (null == rdObj) {
				return;
			}
			GameLabyrinthResultDialogController cObj = rdObj.GetComponent<GameLabyrinthResultDialogController>();
			if (null == cObj) {
				return;
			}
			uim.AddNearest("UISTACK_GRESULT", rdObj, 0);
			uim.Position(false);
			cObj.showResult(dailyEndNoti);
		});
	}
	
	/// <summary>
	/// Lookup only; it never creates the dialog.
	/// </summary>
	private static GameLabyrinthResultDialogController getCtrl (UIStackManager uim) {
		if (null != uim) {
			GameObject obj = uim.ObjectByTag("UISTACK_GRESULT");
			if (null != obj) {
				return obj.GetComponent <GameLabyrinthResultDialogController>();
			}
		}
		return null;
	}
	
	public static bool Showing () {
		GameLabyrinthResultDialogController ctrl = getCtrl (UIStackManager.Instance);
		return null != ctrl ? ctrl.gameObject.activeSelf : false;
	}
	
	/// <summary>
	/// Does nothing when no result dialog is registered.
	/// </summary>
	public static void HideResult () {
		UIStackManager uim = UIStackManager.Instance;
		GameLabyrinthResultDialogController ctrl = getCtrl (uim);
		if (null != ctrl) {
			ctrl.hide(uim);
		}
	}
}
