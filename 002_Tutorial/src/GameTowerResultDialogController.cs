/*
 * Shows the guild tower result dialog after a tower run. ShowResult, or ShowResultAsync through a
 * prefab load callback, adds the prefab to the UI stack under "UISTACK_GRESULT" and calls
 * showResult. showResult locks joystick movement, fills the shared reward entries from the join
 * and clear reward lists, and starts two coroutines: one toggles the scroll arrows, and the other
 * animates the HP gauge over three seconds. Only the end of that animation enables the close
 * button, which sends the player back to the village. hide destroys the dialog, and OnDisable
 * gives the joystick move mode back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using PridaRix;
using obritia.Game;
using obritia.Common;

public class GameTowerResultDialogController : UIStackContent {
	#region AvatarPoint class
	[Serializable]
	public class AvatarPoint {
		/// <summary>
		/// One avatar marker with its "point up" and "point max" child objects, set up in the
		/// inspector.
		/// </summary>
		public GameObject Obj;
		public GameObject PointUp;
		public GameObject PointMax;
	}
	#endregion

	#region UI DATA
	public SpriteText _stageTitle;
	public SpriteText _scoreReceived;
	public SpriteText _resultTip;
	public SpriteText _textJoinItemDesc;
	public SpriteText _textClearItemDesc;
	public Transform ClearRewardText;

	public SpriteRoot _scoreGauge;
	public BatchAnimationController _scoreAnim;

	public GameObject _leftArrow;
	public GameObject _rightArrow;

	public GameResultDialogControllerBase.ItemEntry[] _itemEntries;
	public UIScrollList _itemList;

	public TileButtonHandler _closeButton;
	public TileButtonHandler _enterNextButton;
	public GameObject _avatarPoint;
	public AvatarPoint[] _avatarPointTop;
	public AvatarPoint[] _avatarPointBottom;
	public SpriteText _enterNextPriceValue;
	#endregion

	/// <summary>
	/// HP values copied from the end notice. processResultAnim reads them to size the gauge and
	/// count up the score.
	/// </summary>
	int start_hp;
	int end_hp;
	int max_hp;

	float _restTime;
	uint _nextStageIndex;

	/// <summary>
	/// How many scroll units from either end of the item list the matching arrow stays hidden.
	/// </summary>
	public float _arrowVisibleThreshold = 10;

	void OnDisable() 
	{
		// Undoes the _isJoystickMoveMode = false set in showResult whenever this dialog's object
		// is disabled, which hide does before destroying it.
		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if( localPC != null) localPC._isJoystickMoveMode = true;
	}

	protected void hide(UIStackManager uim)
	{
		StopCoroutine("processCheckArrow");
		StopCoroutine("processResultAnim");

		if(uim != null)
			uim.RemoveByObject(gameObject);
		
		gameObject.SetActive(false);
		// The dialog is destroyed rather than cached, so each ShowResult makes a new instance.
		GameObject.Destroy(gameObject);
		
		JDConfig.Instance.SetMenuPhase(true, false);
	}

	void onCloseButton()
	{
		// The button is disabled until processResultAnim finishes and again after the first press,
		// so early taps and repeat taps are ignored.
		if(_closeButton.controlIsEnabled == false)
		{
			return;
		}

		UIUtility.SetButtonEnabled(_closeButton, false);

		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if(localPC != null)
		{
			localPC.EnableInvincible((TorchCharacterController)localPC, false);	
		}

		// The invincibility of the local character is turned off first, then the village loads
		// with the guild tower content.
		StartCoroutine(SceneManager.Instance.GoToVillageWithContent("UISTACK_GUILDTOWER"));
	}

	void onNextButton()
	{
		if(_enterNextButton.controlIsEnabled == false)
		{
			return;
		}

		UIUtility.SetButtonEnabled(_enterNextButton, false);

		TorchPCLocalController localPCCtrl = ObjectManager.Instance.GetLocalPCController();

		// When the character is on auto control, its avatar AI is switched off before the next
		// dungeon starts.
		if( null != localPCCtrl && localPCCtrl.IsAutoControl() )
		{
			TorchPCAvatarLocal local = UnityUtil.GetOrAddComponent<TorchPCAvatarLocal>(localPCCtrl.gameObject);

			if( null != local )
				local.ActivateAvatarAI(false);
		}

		// The coroutine runs on SceneManager, so it keeps going after this dialog is destroyed.
		SceneManager.Instance.StartCoroutine(SceneManager.Instance.ProcessStartDailyDungeon(_nextStageIndex));
	}

	public override bool OnUIStackManagerBack()
	{
		// Back is routed to the close handler, so it does nothing until the result animation has
		// enabled the close button.
		onCloseButton();
		return true;
	}

	void refreshDailyReward(GuildTowerEndNoti noti)
	{
		// j is shared by both reward lists. Clear rewards fill the entries after the join rewards,
		// and any left over are cleared at the end.
		int j = 0;
		if(noti.joinRewards != null && noti.joinRewards.Count > 0)
		{
			uint gold = 0;
			
			// Items with no table data are skipped. Gold stacks are summed and shown as one entry
			// at the end of their list. For example, join rewards of gold 100, item A and gold 50
			// put A in entry 0 and a single 150 gold entry in entry 1.
			foreach(ItemInfo info in noti.joinRewards)
			{
				var data = JDItemTable.GetItemData(info.itemType);
				if(data == null)
				{
					continue;
				}

				if(data.category == TorchItemDef.ItemCategory.Gold)
				{
					gold += info.stackCount;
				}
				else
				{
					GameResultDialogControllerBase.ItemEntry entry = _itemEntries[j++];
					entry.Assign(info, data, TorchItemDef.ItemIconType.IconType_Inven);
				}
			}

			if(gold > 0)
			{
				_itemEntries[j++].Assign(JDItemTable.GetItemData(900005), TorchItemDef.ItemIconType.IconType_Inven, (int)gold);
			}

		}

		if(noti.clearRewards != null && noti.clearRewards.Count > 0)
		{
			uint gold = 0;

			// The clear-reward heading shows only when the clear list has entries.
			ClearRewardText.gameObject.SetActive(true);
			
			foreach(ItemInfo info in noti.clearRewards)
			{
				var data = JDItemTable.GetItemData(info.itemType);
				if(data == null)
				{
					continue;
				}
				
				if(data.category == TorchItemDef.ItemCategory.Gold)
				{
					gold += info.stackCount;
				}
				else
				{
					GameResultDialogControllerBase.ItemEntry entry = _itemEntries[j++];
					entry.Assign(info, data, TorchItemDef.ItemIconType.IconType_Inven);
				}
			}
			
			if(gold > 0)
			{
				_itemEntries[j++].Assign(JDItemTable.GetItemData(900005), TorchItemDef.ItemIconType.IconType_Inven, (int)gold);
			}
			
		} 
		else 
		{
			ClearRewardText.gameObject.SetActive(false);
		}
		
		for(; j < _itemEntries.Length; j++)
			_itemEntries[j].Clear();
	}

	void showResult(GuildTowerEndNoti endNoti)
	{
		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();

		// Nothing is shown when there is no local character controller.
		if( localPC == null) return;

		localPC.ResetJoystickState();
		localPC._isJoystickMoveMode = false;

		JDConfig.Instance.SetMenuPhase(true, false);
		
		UIUtility.SetButtonEnabled(_closeButton, false);
		UIUtility.SetButtonEnabled(_enterNextButton, false);
		
		refreshDailyReward(endNoti);
		
		_itemList.gameObject.SetActive(true)	;
		_itemList.viewableArea.x = UIUtility.GetScreenDimension().x;
		(_itemList.GetItem(0) as UIListItemContainer).ScanChildren();
		_itemList.UpdateCamera();
		_itemList.ScrollToItem(0);
		
		_restTime = TimeAttackContext.Instance.GetRestTime();
		
		// The gauge starts empty, and processResultAnim sets it from the HP values on its first
		// frame.
		_scoreGauge.TruncateRight(0f);

		TorchStringTable tst = TorchStringTable.Instance;
		uint playTime =  (uint)CampaignManager.Instance.PlayTime;

		end_hp = (int)endNoti.endHp;
		max_hp = (int)endNoti.maxHp;
		start_hp = (int)endNoti.startHp;
		
		_stageTitle.Text = string.Format(tst.GetString("victory_tower_stage"), MonobehaviourSingleton<TowerContext>.Instance.floor);
			
		_scoreReceived.Text = "0";
		
		_resultTip.Text = tst.GetString("victory_tower_reward_description");
		_textJoinItemDesc.Text = TorchStringTable.Instance.GetString( "victory_tower_join_reward", false );
		_textClearItemDesc.Text = TorchStringTable.Instance.GetString( "victory_tower_clear_reward", false );

		// The next-floor button stays hidden, and only the close button is enabled later.
		if(_enterNextButton != null)
		{
			_enterNextButton.gameObject.SetActive(false);
		}

		StopCoroutine("processCheckArrow");
		StartCoroutine("processCheckArrow");
		
		StopCoroutine("processResultAnim");
		StartCoroutine("processResultAnim");

		BossRaidContext.Instance.ShowLeaderBoard( false );
	}
	
	/// <summary>
	/// Tells whether the avatar's exp is short of its current level's span. Levels 1 to 4 measure
	/// both values from the previous level's threshold, and level 0 uses the raw values. For
	/// example, with thresholds 10 at level 0 and 25 at level 1, level 1 with exp 20 gives span 15
	/// and progress 10, so the result is true. Above level 4 both values are 1, so the result is
	/// false.
	/// </summary>
	private bool getAvatarExp(ItemInfo info)
	{
		AvatarEnchantTable tb = AvatarEnchantTable.Instance;
		uint enchantLevel = 0;
		uint guide_count = 0;
		uint exp_count = 0;

		enchantLevel = info.enchantLevel;

		if(enchantLevel < 1) {
			guide_count = tb.GetAvatarLevelUpPoint(enchantLevel);
			exp_count = info.exp;
		} else if(enchantLevel >= 1 && enchantLevel <= 4) {
			guide_count = tb.GetAvatarLevelUpPoint(enchantLevel) - tb.GetAvatarLevelUpPoint(enchantLevel-1);
			exp_count = info.exp - tb.GetAvatarLevelUpPoint(enchantLevel-1);
		} else {
			guide_count = 1;
			exp_count = 1;
		}

		if(exp_count < guide_count)
			return true;
		else
			return false;
	}

	private IEnumerator processCheckArrow()
	{
		while(_itemList.UnviewableArea > 0)
		{
			// left is the scrolled distance: ScrollPosition 0.5 with UnviewableArea 100 gives 50,
			// which shows both arrows at threshold 10.
			float left = _itemList.ScrollPosition * _itemList.UnviewableArea;
			_leftArrow.SetActive(left > _arrowVisibleThreshold);
			_rightArrow.SetActive(left < _itemList.UnviewableArea - _arrowVisibleThreshold);
			yield return new WaitForSeconds(0.2f);
		}
		_leftArrow.SetActive(false);
		_rightArrow.SetActive(false);
	}

	private IEnumerator processResultAnim()
	{
		// Real time from DateTime is used instead of Time, so the animation length does not depend
		// on Time.timeScale.
		DateTime cur_time = DateTime.Now;
		float end_time = 3f;	

		// With start 80, end 50 and max 100, start_ratio is 0.8 and hp_diff_ratio is 0.3. Halfway
		// through, the gauge is at 0.65 and the text shows 15.
		float hp_diff = (start_hp - end_hp);
		float hp_diff_ratio = hp_diff / max_hp;

		float start_ratio = ((float)start_hp / (float)max_hp);

		while((DateTime.Now - cur_time).TotalSeconds <= end_time)
		{
			float ratio = (float)((DateTime.Now - cur_time).TotalSeconds / end_time);

			_scoreGauge.TruncateRight(start_ratio - hp_diff_ratio * ratio);
			_scoreReceived.Text = string.Format("{0:0}", (int)(hp_diff * ratio));

			yield return null;
		}
				
		// The final values are set after the loop because the last frame inside it may stop short
		// of ratio 1. The gauge ends at end_hp / max_hp, 0.5 in the example.
		_scoreGauge.TruncateRight(start_ratio - hp_diff_ratio);
		_scoreReceived.Text = hp_diff.ToString();
				
		// Only here does the close button, and with it the back handling, become usable.
		UIUtility.SetButtonEnabled(_closeButton, true);

		_enterNextPriceValue.gameObject.SetActive(true);
	}

	public static bool ShowResult(GuildTowerEndNoti dailyEndNoti)
	{
		UIStackManager uim = UIStackManager.Instance;
		GameTowerResultDialogController ctrl = null;

		if(uim != null)
		{
			GameObject go = uim.InstantiateWithCachedPrefab("Game_Dialog_Tower_Result");
			if(go != null)
			{
				// The dialog is added to the stack before showResult runs. ShowResultAsync does
				// the same in its load callback, after checking that the component exists.
				uim.AddNearest("UISTACK_GRESULT", go, 0f);
				ctrl = go.GetComponent<GameTowerResultDialogController>();	
				if(ctrl != null)
				{
					ctrl.showResult(dailyEndNoti);
					uim.Position(false);
					return true;
				}
			}
		}
		return false;
	}

	public static void ShowResultAsync(GuildTowerEndNoti dailyEndNoti)
	{
		UIStackManager uim = UIStackManager.Instance;
		if(uim == null) return;

		uim.InstantiateWithCachedPrefabAsync("Game_Dialog_Tower_Result", (rdObj) => 
		{
			if(rdObj == null) return;
			GameTowerResultDialogController ctrl = rdObj.GetComponent<GameTowerResultDialogController>();
			if(ctrl == null) return;
			uim.AddNearest("UISTACK_GRESULT", rdObj, 0f);
			uim.Position(false);
			ctrl.showResult(dailyEndNoti);
		}, true);
		return;
	}

	private static GameTowerResultDialogController getCtrl(UIStackManager uim)
	{
		if(uim != null)
		{
			GameObject go = uim.ObjectByTag("UISTACK_GRESULT");
			if(go != null)
			{
				return go.GetComponent<GameTowerResultDialogController>();
			}
		}
		return null;
	}

	public static bool Showing()
	{
		GameTowerResultDialogController ctrl = getCtrl(UIStackManager.Instance);
		// Reports false both when no tagged dialog exists and when one exists but is inactive.
		return ctrl != null ? ctrl.gameObject.activeSelf : false;
	}

	public static void HideResult()
	{
		UIStackManager uim = UIStackManager.Instance;
		GameTowerResultDialogController ctrl = getCtrl(uim);
		if(ctrl != null)
		{
			ctrl.hide(uim);
		}
	}


}
