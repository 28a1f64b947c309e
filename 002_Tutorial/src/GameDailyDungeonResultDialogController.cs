/*
 * Builds and runs the daily-dungeon result dialog shown when a run ends. ShowResult or
 * ShowResultAsync creates the cached prefab, pushes it onto the UI stack under "UISTACK_GRESULT"
 * and calls showResult. showResult stops joystick movement, fills the reward slots and labels from
 * the EndGameNoti, and starts two named coroutines. processResultAnim counts the score gauge up
 * and the remaining time down, fires the star effects, and is what re-enables the close and
 * next-floor buttons that showResult disabled. Close returns to the village and Next starts the
 * next floor; HideResult stops both coroutines and destroys the dialog, and OnDisable turns
 * joystick move mode back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PridaRix;
using TorchItemDef;
using obritia.Common;
using obritia.Game;

public class GameDailyDungeonResultDialogController : UIStackContent
{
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
	/// <summary>
	/// Reward slots, filled in order by refreshDailyReward: non-gold rewards first, then one merged
	/// gold slot, and every leftover slot is cleared, so the array must hold all non-gold rewards
	/// plus one.
	/// </summary>
	public GameResultDialogControllerBase.ItemEntry[] _itemEntries;
	public UIScrollList _itemList;
	public TileButtonHandler _closeButton;
	public TileButtonHandler _enterNextButton;
	public SpriteText _enterNextPriceValue;
	public Transform _starAnimPrefab;
	public GameObject _avatarPoint;
	/// <summary>
	/// Index 0 shows an avatar weapon and index 1 an avatar costume, in this row and in
	/// _avatarPointBottom.
	/// </summary>
	public AvatarPoint[] _avatarPointTop;
    public AvatarPoint[] _avatarPointBottom;
	/// <summary>
	/// Scroll distance from either end of the reward list within which that end's arrow stays
	/// hidden.
	/// </summary>
	public float _arrowVisibleThreshold = 10.0f;

	// 획득점수
	private int _clearedPoint;
	/// <summary>
	/// Remaining time-attack time, read in showResult and counted down to zero on screen by
	/// processResultAnim.
	/// </summary>
	private float _restTime;
	/// <summary>
	/// Zero means there is no next floor, which hides the Next button and keeps it disabled.
	/// </summary>
	private uint _nextStageIndex;

	[Serializable]
    public class AvatarPoint
    {
        public GameObject Obj;
        public GameObject PointUp;
        public GameObject PointMax;
    }

	/// <summary>
	/// Restores the joystick move mode that showResult switched off.
	/// </summary>
	void OnDisable()
	{
		TorchPCLocalController lctrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if ( lctrl != null )
		{
			lctrl._isJoystickMoveMode = true;
		}
	}

	/// <summary>
	/// Spawns the star effect as a child of the star slot, 0.1 units back along its local forward
	/// axis. Scale is set again after parenting because Unity keeps world scale when the parent
	/// changes.
	/// </summary>
	protected void animateStar(Transform star)
	{
		Transform tr = Instantiate(_starAnimPrefab, star.position, star.rotation) as Transform;
		if ( tr != null )
		{
			tr.parent = star;
			tr.localPosition = -0.1f * Vector3.forward;
			tr.localRotation = Quaternion.identity;
			tr.localScale = _starAnimPrefab.localScale;
		}
	}

	/// <summary>
	/// Both coroutines were started by name, which is what lets StopCoroutine(string) stop them
	/// here. SetActive(false) runs OnDisable before the object is destroyed.
	/// </summary>
	protected void hide(UIStackManager uim)
	{
		StopCoroutine("processCheckArrow");
		StopCoroutine("processResultAnim");

		if(uim != null)
		{
			uim.RemoveByObject(this.gameObject);
		}

		gameObject.SetActive(false);
		Destroy(gameObject);

		JDConfig.Instance.SetMenuPhase(true, false);
	}

	/// <summary>
	/// Checking the enabled state and then disabling the button blocks a second press while the
	/// village scene loads.
	/// </summary>
	void onCloseButton()
	{
		if ( ! _closeButton.controlIsEnabled )
			return;

		UIUtility.SetButtonEnabled(_closeButton, false);

		TorchPCLocalController pcCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if ( pcCtrl != null )
			pcCtrl.EnableInvincible(pcCtrl,false);

		StartCoroutine(SceneManager.Instance.GoToVillageWithContent("UISTACK_DAILY"));
	}

	/// <summary>
	/// Auto battle is turned off before the next floor starts. The coroutine runs on SceneManager,
	/// so it keeps running after this dialog is gone.
	/// </summary>
	void onNextButton()
	{
		if ( ! _enterNextButton.controlIsEnabled)
			return;

		UIUtility.SetButtonEnabled(_enterNextButton, false);
		
		// 자동 전투 해제
		TorchPCLocalController pcCtrl = ObjectManager.Instance.GetLocalPCController();
		if ( null!=pcCtrl && pcCtrl.IsAutoControl() )
		{
			TorchPCAvatarLocal pc = UnityUtil.GetOrAddComponent<TorchPCAvatarLocal>(pcCtrl.gameObject);
			if ( pc != null )
			{
				pc.ActivateAvatarAI(false);
			}
		}

		SceneManager.Instance.StartCoroutine(SceneManager.Instance.ProcessStartDailyDungeon(_nextStageIndex, true));
	}

	// 뒤로가기 버튼
	public override bool OnUIStackManagerBack()
	{
		// 배경 다이얼로그 닫기
		onCloseButton();
		// Back goes through onCloseButton, so it does nothing while the close button is disabled
		// during the score animation.
		return true;
	}

	/// <summary>
	/// Example: rewards [gold 100, potion, gold 50] with 4 slots put the potion in slot 0 and 150
	/// gold (item 900005) in slot 1, and clear slots 2 and 3. Rewards missing from the item table
	/// are skipped.
	/// </summary>
	private void refreshDailyReward(EndGameNoti noti)
	{
		uint gold = 0;
		int num = 0;

		foreach (var itemInfo in noti.rewards)
		{
			ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
			if ( null==itemData )
				continue;

			if ( itemData.category == ItemCategory.Gold )
			{
				// 골드는 별도 처리
				gold += itemInfo.stackCount;
			}
			else
			{
				GameResultDialogControllerBase.ItemEntry itemEntry = _itemEntries[num++];
				itemEntry.Assign(itemInfo, itemData, ItemIconType.IconType_Inven, true/*black*/);
			}
		}
		if ( gold > 0 )
		{
			GameResultDialogControllerBase.ItemEntry itemEntry = _itemEntries[num++];
			itemEntry.Assign( JDItemTable.GetItemData(900005), ItemIconType.IconType_Inven, (int)gold, true/*black*/);
		}
		for ( ; num<_itemEntries.Length; ++num)
		{
			_itemEntries[num].Clear(true);
		}

        // Each avatar item goes to the top row unless either top slot is already active, and then
        // to the bottom row. Example: a weapon then a costume lights top[0], then bottom[1].
        // PointUp shows while getAvatarExp is true; otherwise PointMax shows.
        if (noti.avatarItems.Count > 0)
        {
            _avatarPoint.SetActive(true);

			foreach( var itemInfo in noti.avatarItems )
			{
                AvatarEnchantTable avtEnchant = AvatarEnchantTable.Instance;

                // info 로컬 데이터에 갱신 해주고 룸에 보낸다
                JDGameData.UpdateSelCharItem(itemInfo);
                ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);

				if (itemData.category == ItemCategory.AvatarWeapon)
				{
                    if (_avatarPointTop[0].Obj.activeInHierarchy
                        || _avatarPointTop[1].Obj.activeInHierarchy)
                    {
                        _avatarPointBottom[0].Obj.SetActive(true);

                        if (getAvatarExp(itemInfo))
                        {
                            _avatarPointBottom[0].PointUp.SetActive(true);
                        }
                        else
                        {
                            _avatarPointBottom[0].PointMax.SetActive(true);
                        }
                    }
                    else
                    {
                        _avatarPointTop[0].Obj.SetActive(true);

                        if (getAvatarExp(itemInfo))
                        {
                            _avatarPointTop[0].PointUp.SetActive(true);
                        }
                        else
                        {
                            _avatarPointTop[0].PointMax.SetActive(true);
                        } 
                    }
				}

				if (itemData.category == ItemCategory.AvatarCostume)
				{
                    if (_avatarPointTop[0].Obj.activeInHierarchy
                        || _avatarPointTop[1].Obj.activeInHierarchy)
                    {
                        _avatarPointBottom[1].Obj.SetActive(true);

                        if (getAvatarExp(itemInfo))
                        {
                            _avatarPointBottom[1].PointUp.SetActive(true);
                        }
                        else
                        {
                            _avatarPointBottom[1].PointMax.SetActive(true);
                        }
                    }
                    else
                    {
                        _avatarPointTop[1].Obj.SetActive(true);

                        if (getAvatarExp(itemInfo))
                        {
                            _avatarPointTop[1].PointUp.SetActive(true);
                        }
                        else
                        {
                            _avatarPointTop[1].PointMax.SetActive(true);
                        } 
                    }
				}
			}
        }
	}

    /// <summary>
    /// Returns true while the item's exp is still short of its next level. For levels 1 to 4, both
    /// the span and the progress are measured from the previous level's threshold. Example:
    /// thresholds 100 for level 1 and 250 for level 2, level 2, exp 180 gives progress 80 against a
    /// span of 150, so true. Levels above 4 compare 1 with 1 and return false.
    /// </summary>
    private bool getAvatarExp(ItemInfo info)
    {
        AvatarEnchantTable avtEnchant = AvatarEnchantTable.Instance;

        uint level = 0;
        uint levelUpPoint = 0;
        uint exp = 0;

        level = info.enchantLevel;

        if (level < 1)
        {
            levelUpPoint = avtEnchant.GetAvatarLevelUpPoint(level);
            exp = info.exp;
        }
        else if (level >= 1 && level <= 4)
        {
            levelUpPoint = avtEnchant.GetAvatarLevelUpPoint(level)
                - avtEnchant.GetAvatarLevelUpPoint(level-1);
            exp = info.exp - avtEnchant.GetAvatarLevelUpPoint(level-1);
        }
        else
        {
            levelUpPoint = 1;
            exp = 1;
        }

        return (exp < levelUpPoint) ? true : false;
    }

	/// <summary>
	/// Returns without showing anything if the local PC has no TorchPCLocalController. Both buttons
	/// stay disabled until processResultAnim finishes.
	/// </summary>
	private void showResult(EndGameNoti dailyEndNoti)
	{
		TorchPCLocalController pcCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if ( pcCtrl == null )
			return;

		pcCtrl.ResetJoystickState();
		pcCtrl._isJoystickMoveMode = false;

		JDConfig.Instance.SetMenuPhase(true, false);

		UIUtility.SetButtonEnabled(_closeButton, false);
		UIUtility.SetButtonEnabled(_enterNextButton, false);

		refreshDailyReward(dailyEndNoti);

		_itemList.gameObject.SetActive(true);
		// Widens the list to the screen, rescans the first container's children, refreshes the
		// list camera, and jumps to the first item.
		_itemList.viewableArea.x = UIUtility.GetScreenDimension(null).x;
		(_itemList.GetItem(0) as UIListItemContainer).ScanChildren();
		_itemList.UpdateCamera();
		_itemList.ScrollToItem(0, 0.0f);

		_restTime = TimeAttackContext.Instance.GetRestTime();

		// 보상 표시
		_scoreGauge.TruncateRight(0.0f);

		TorchStringTable stbl = TorchStringTable.Instance;
		
		// Play time is shown in whole seconds as minutes and seconds. Example: 125 gives 2 and 5.
		int pt = (int)CampaignManager.Instance.PlayTime;
		obritia.Game.EndGameNoti.DailyDungeonContext dc = dailyEndNoti.dailyDungeonCtx;

		_clearedPoint = (int)dc.point;

		_stageTitle.Text = string.Format(stbl.GetString("result_title_f"), 
			string.Format("{0} {1}", stbl.GetString("dungeon_name_" + dc.dungeonType), string.Format(stbl.GetString("level_f"), dc.floor)) );
		_clearTime.Text = string.Format(stbl.GetString("result_clear_f"), pt/60, pt%60);
		_leftTime.Text = string.Format("{0:0.0}", _restTime);

		_scoreReceived.Text = "0";
		// Multiplier label: below 600 points "x1.0", 600 to 899 "x1.5", 900 or more "-".
		if ( _clearedPoint < 600 )
			_scoreAdjust.Text = "x1.0";
		else if ( _clearedPoint < 900 )
			_scoreAdjust.Text = "x1.5";
		else
			_scoreAdjust.Text = "-";

		// When a next floor exists, the button is shown with its floor label but stays disabled
		// until the animation ends.
		_nextStageIndex = dailyEndNoti.dailyDungeonCtx.nextFloorStageIndex;
		if ( _nextStageIndex == 0 )
		{
			_enterNextButton.gameObject.SetActive(false);
		}
		else
		{
			_enterNextButton.Text = string.Format(stbl.GetString("dungeon_start_floor_f"), dailyEndNoti.dailyDungeonCtx.nextFloor.ToString()) + "\n ";

			_enterNextButton.gameObject.SetActive(true);
			UIUtility.SetButtonEnabled(_enterNextButton, false);
		}

		UIUtility.SetTextWithIconOnLeft(_enterNextPriceValue, PriceTable.DailyDungeon_Energy);

		// Stopping before starting means a repeated showResult restarts each coroutine instead of
		// running a second copy.
		StopCoroutine("processCheckArrow");
		StartCoroutine("processCheckArrow");
		StopCoroutine("processResultAnim");
		StartCoroutine("processResultAnim");
	}

	/// <summary>
	/// Polls every 0.2 s while the list content is wider than the view. Example: unviewable 100,
	/// threshold 10, scroll 0.5 gives left 50, so both arrows show; at scroll 0 only the right
	/// arrow shows. Once the content fits, both arrows are hidden and the loop ends.
	/// </summary>
	private IEnumerator processCheckArrow()
	{
		while ( _itemList.UnviewableArea > 0.0f )
		{
			float left = _itemList.ScrollPosition * _itemList.UnviewableArea;
			_leftArrow.SetActive( left > _arrowVisibleThreshold );
			_rightArrow.SetActive( left < _itemList.UnviewableArea - _arrowVisibleThreshold );

			yield return new WaitForSeconds(0.2f);
		}
		_leftArrow.SetActive(false);
		_rightArrow.SetActive(false);
	}

	/// <summary>
	/// Runs for 0.002 s per point, and a full gauge (2.4 s) is 1200 points. The shown score is
	/// accumTime × 500, so 900 points take 1.8 s. Stars fire after the batch animation, at 1.2 s
	/// (600 points) and at just over 1.8 s; each fires only while the loop is still running. With 0
	/// points the loop is skipped and values are set directly.
	/// </summary>
	private IEnumerator processResultAnim()
	{
		float totalTime = 0.002f * _clearedPoint;
		float accumTime = 0.0f;
		
		bool secondTriggered = false;
		bool thirdTriggered = false;

		yield return StartCoroutine(_scoreAnim.ProcessBatchPlay());
		animateStar( _starPos[0] );

		while ( accumTime < totalTime )
		{
			_scoreGauge.TruncateRight( accumTime / 2.4f );
			_scoreReceived.Text = string.Format("{0:0.0}", accumTime / 2.4f * 1200); 
			_leftTime.Text = string.Format("{0:0.0}", _restTime * (totalTime - accumTime) / totalTime);

			if ( !secondTriggered && accumTime >= 1.2f )
			{
                secondTriggered = true;
				animateStar( _starPos[1] );
			}

			if ( !thirdTriggered && accumTime >= 1.8000001f )
			{
				thirdTriggered = true;
				animateStar( _starPos[2] );
			}
			yield return null;

			// Each step is capped at 1/30 s, so a long frame cannot jump past a star threshold.
			accumTime += Mathf.Min(Time.deltaTime, 1.0f/30.0f);
		}
		
		// Sets the exact final gauge, score and time, since the loop stops one step short.
		_scoreGauge.TruncateRight( totalTime / 2.4f );
		_scoreReceived.Text = _clearedPoint.ToString();
		_leftTime.Text = string.Format("{0:0.0}", 0);

		UIUtility.SetButtonEnabled(_closeButton, true);
		_enterNextPriceValue.gameObject.SetActive(true);
		if ( _nextStageIndex != 0 )
		{
			UIUtility.SetButtonEnabled(_enterNextButton, true);
		}
	}

	// 보상 UI
	public static bool ShowResult(EndGameNoti dailyEndNoti)
	{
		// Synchronous path. It returns false if the stack, prefab or component is missing; the
		// object is pushed onto the stack before the component is checked.
		UIStackManager uim = UIStackManager.Instance;
		GameDailyDungeonResultDialogController ctrl = null;
		if (uim != null)
		{
			GameObject rdObj = uim.InstantiateWithCachedPrefab("Game_Dialog_DailyDungeon_Result");
			if ( rdObj != null )
			{
				uim.AddNearest("UISTACK_GRESULT", rdObj);
				ctrl = rdObj.GetComponent<GameDailyDungeonResultDialogController>();
				if (ctrl != null)
				{
					ctrl.showResult(dailyEndNoti);
					uim.Position();
					return true;
				}
			}
		}

		return false;
	}

	// 보상 UI
	public static void ShowResultAsync(EndGameNoti dailyEndNoti)
	{
		UIStackManager uim = UIStackManager.Instance;
		if (uim == null)
			return;

		// Unlike ShowResult, the component is checked before the object is pushed, and Position
		// runs before showResult.
		uim.InstantiateWithCachedPrefabAsync("Game_Dialog_DailyDungeon_Result", delegate(GameObject rdObj)
		{
			if (rdObj == null)
				return;

			GameDailyDungeonResultDialogController ctrl = rdObj.GetComponent<GameDailyDungeonResultDialogController>();
			if (ctrl == null)
				return;

			uim.AddNearest("UISTACK_GRESULT", rdObj);
			uim.Position();

			ctrl.showResult(dailyEndNoti);
		});
	}

	/// <summary>
	/// Finds the dialog by its stack tag, or returns null if none exists.
	/// </summary>
	private static GameDailyDungeonResultDialogController getCtrl(UIStackManager uim)
	{
		if (uim != null)
		{
			GameObject rdObj = uim.ObjectByTag("UISTACK_GRESULT");
			if (rdObj != null)
			{
				return rdObj.GetComponent<GameDailyDungeonResultDialogController>();
			}
		}
		return null;
	}

	public static bool Showing()
	{
		GameDailyDungeonResultDialogController ctrl = getCtrl(UIStackManager.Instance);
		// True only when the dialog exists and is active itself.
		return ctrl != null ? ctrl.gameObject.activeSelf : false;
	}

	public static void HideResult()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameDailyDungeonResultDialogController ctrl = getCtrl(uim);
		if (ctrl != null)
		{
			ctrl.hide(uim);
		}
	}
}
