/*
 * Builds the result dialog shown at the end of a crack run. showResult fills in the reward items,
 * titles and stats, then starts two coroutines. One toggles the scroll arrows of the reward list.
 * The other plays the stat, experience and star animations, and enables the close button only when
 * they finish. The static ShowResult and ShowResultAsync load the dialog prefab, push it onto the
 * UI stack under the UISTACK_GRESULT tag and call showResult. Showing and HideResult find the
 * dialog again through that tag. showResult turns off joystick move mode for the local player, and
 * OnDisable turns it back on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameCrackResultDialogController : GameResultDialogControllerBase
{
	public SpriteText			_crackSubTitle;
	public GameObject			_leftArrow;
	public GameObject			_rightArrow;
	public GameResultDialogControllerBase.ItemEntry[]	_itemEntries;
	public UIScrollList			_itemList;

	/// <summary>
	/// Scroll distance in list units that must be hidden on a side before that side's arrow
	/// appears.
	/// </summary>
	public float				_arrowVisibleThreshold	= 10f;

	/// <summary>
	/// Number of rounds cleared, taken from the end-game notice. It decides how many stars play
	/// (one to three).
	/// </summary>
	private int					_clearedRoundCount		= 1;
	//////////////////////////////////////////////////////////////////////////
	// override
	//////////////////////////////////////////////////////////////////////////
	void OnDisable()
	{
		TorchPCLocalController pcCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (pcCtrl != null)
		{
			pcCtrl._isJoystickMoveMode	= true;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// abstract implementation
	//////////////////////////////////////////////////////////////////////////
	protected override void hide(UIStackManager uim)
	{
		StopCoroutine( "processCheckArrow" );
		StopCoroutine( "processResultAnim" );

		base.hide( uim );
	}

	/// <summary>
	/// Non-gold rewards fill the entries in order. Gold stacks are summed into one extra entry, and
	/// any entries left over are cleared. For example, rewards of a sword, 50 gold and 30 gold give
	/// entry 0 the sword, entry 1 80 gold, and clear the rest. Types missing from the item table
	/// are skipped.
	/// </summary>
	private void refreshCrackReward(obritia.Game.EndGameNoti noti)
	{
		uint goldInc				= 0;
		int startIdx				= 0;

		foreach (obritia.Common.ItemInfo itemInfo in noti.rewards)
		{
			TorchItemDef.ItemData data	= PridaRix.JDItemTable.GetItemData( itemInfo.itemType );
			if (data == null)
			{
			}
			else if (data.category == TorchItemDef.ItemCategory.Gold)
			{
				goldInc					+= itemInfo.stackCount;
			}
			else
			{
				ItemEntry entry			= _itemEntries[startIdx++];
				
				entry.Assign( itemInfo, data, TorchItemDef.ItemIconType.IconType_Inven, true );
			}
		}

		if (goldInc > 0u)
		{
			// gold
			_itemEntries[startIdx++].Assign( PridaRix.JDItemTable.GetItemData( 900005u ), TorchItemDef.ItemIconType.IconType_Inven, (int)goldInc, true );
		}

		// clear others
		for ( ; startIdx < _itemEntries.Length; startIdx++)
		{
			_itemEntries[startIdx].Clear( true );
		}


		// Weapons use slot index 0 and costumes slot index 1. An item goes to the bottom row when
		// either top slot is already active, otherwise to the top row. Each slot then shows
		// PointUp or PointMax depending on getAvatarExp.
		if (noti.avatarItems.Count > 0)
		{
			
			_avatarPoint.SetActive(true);
			
			foreach (obritia.Common.ItemInfo itemInfo in noti.avatarItems)
			{
				AvatarEnchantTable avaEnchantTable = AvatarEnchantTable.Instance;
				
				PridaRix.JDGameData.UpdateSelCharItem(itemInfo);
				
				TorchItemDef.ItemData data	= PridaRix.JDItemTable.GetItemData( itemInfo.itemType );
				
				if(data.category == TorchItemDef.ItemCategory.AvatarWeapon )
				{
					if(_avatarPointTop[0].Obj.activeInHierarchy == true || _avatarPointTop[1].Obj.activeInHierarchy == true)
					{
						_avatarPointBottom[0].Obj.SetActive(true);
						
						if(getAvatarExp(itemInfo))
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
						
						if(getAvatarExp(itemInfo))
						{
							_avatarPointTop[0].PointUp.SetActive(true);
						}
						else
						{
							_avatarPointTop[0].PointMax.SetActive(true);
						}
						
					}
				}
				
				if(data.category == TorchItemDef.ItemCategory.AvatarCostume)
				{
					
					if(_avatarPointTop[0].Obj.activeInHierarchy == true || _avatarPointTop[1].Obj.activeInHierarchy == true)
					{
						
						_avatarPointBottom[1].Obj.SetActive(true);
						
						if(getAvatarExp(itemInfo))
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
						
						if(getAvatarExp(itemInfo))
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
	/// Returns true while the experience gained within the current enchant level is below that
	/// level's cost. For example, with level-up points of 100 at level 1 and 300 at level 2, an
	/// item at level 2 with 250 exp has 150 of 200, so it returns true. Levels above 4 set both
	/// values to 1 and return false.
	/// </summary>
	private bool getAvatarExp(obritia.Common.ItemInfo info)
	{
		AvatarEnchantTable avaEnchantTable = AvatarEnchantTable.Instance;
		
		uint avatarLevel			= 0;
		uint avatarPoint				= 0;
		uint myPoint				= 0;
		
		avatarLevel	= info.enchantLevel;
		
		if(avatarLevel < 1)
		{
			avatarPoint = avaEnchantTable.GetAvatarLevelUpPoint(avatarLevel);
			myPoint = info.exp;
		}
		else if(avatarLevel >= 1 && avatarLevel <= 4)
		{
			avatarPoint = avaEnchantTable.GetAvatarLevelUpPoint(avatarLevel) - avaEnchantTable.GetAvatarLevelUpPoint(avatarLevel -1);
			myPoint = info.exp - avaEnchantTable.GetAvatarLevelUpPoint(avatarLevel -1);
		}
		else
		{
			avatarPoint = 1;
			myPoint = 1;	
		}
		
		return myPoint < avatarPoint ? true : false;
	}
	
	/// <summary>
	/// Does nothing if the local player has no TorchPCLocalController. Otherwise it resets the
	/// joystick and turns off move mode before filling the dialog.
	/// </summary>
	private void showResult(obritia.Game.EndGameNoti crackEndNoti)
	{
		TorchPCLocalController pcCtrl		= ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (pcCtrl == null)
		{
			return;
		}

		pcCtrl.ResetJoystickState();
		pcCtrl._isJoystickMoveMode			= false;

		JDConfig.Instance.SetMenuPhase(true,false);

		refreshCrackReward( crackEndNoti );

		_itemList.gameObject.SetActive( true );
		// Widens the list to the screen width and rescans the first item so the new entries are
		// measured. The list then starts scrolled to its first item.
		_itemList.viewableArea.x			= UIUtility.GetScreenDimension( null ).x;
		(_itemList.GetItem( 0 ) as UIListItemContainer).ScanChildren();
		_itemList.UpdateCamera();
		_itemList.ScrollToItem( 0, 0f );

		// set title
		TorchStringTable stringTable		= TorchStringTable.Instance;
		CampaignManager campaign			= CampaignManager.Instance;

		int playTime						= (int)campaign.PlayTime;

		// The stage name comes from a key chosen by level index, formatted with the crack level,
		// and is then placed inside the clear title.
		string stageTitle = string.Format( stringTable.GetString(string.Format( "STD_CRACK_{0}", JDConfig.Instance._levelIndex ), true), SceneManager.Instance.CrackLevel );
		_stageTitle.Text					= string.Format( stringTable.GetString( "STD_CRACK_CLEAR", true ), stageTitle );
		_crackSubTitle.gameObject.SetActive( true );
		_crackSubTitle.Text					= string.Format( stringTable.GetString( "STD_CRACK_CLEAR_ROUND", true ), crackEndNoti.roundNo );
		// Play time is in seconds and is split into minutes and seconds, so 125 s is passed as 2
		// and 5.
		_clearTime.Text						= string.Format( stringTable.GetString("result_clear_f", true), playTime / 60, playTime % 60 );
		_damageDone.Text					= campaign.TotalDamage.ToString();
		_damageReceived.Text				= campaign.TotalDamageFrom.ToString();
		_expUp.Text							= campaign.TotalExp.ToString();

		_clearedRoundCount					= (int)crackEndNoti.roundNo;

		StopCoroutine( "processCheckArrow" );
		StartCoroutine( "processCheckArrow" );

		StopCoroutine( "processResultAnim" );
		StartCoroutine( "processResultAnim" );
	}

	//////////////////////////////////////////////////////////////////////////
	// process
	//////////////////////////////////////////////////////////////////////////
	IEnumerator	processCheckArrow()
	{
		while (_itemList.UnviewableArea > 0)
		{
			float left			= (_itemList.ScrollPosition * _itemList.UnviewableArea);
			_leftArrow.SetActive( left > _arrowVisibleThreshold );
			_rightArrow.SetActive( left < _itemList.UnviewableArea - _arrowVisibleThreshold );
			yield return new WaitForSeconds( 0.2f );
		}

		_leftArrow.SetActive( false );
		_rightArrow.SetActive( false );
	}

	/// <summary>
	/// Stored experience already includes this run's gain, so the animation starts from the stored
	/// value minus the gain.
	/// </summary>
	IEnumerator processResultAnim()
	{
		int expGain			= (int)CampaignManager.Instance.TotalExp;
		int expStart		= (int)PridaRix.JDGameData.Exp - expGain;

		string levelStr		= TorchStringTable.Instance.GetString( "level_f", true );

		// default : disable close button
		UIUtility.SetButtonEnabled( _closeButton, false );

		// 보너스 exp, guage는 비홭성
		_expUp.gameObject.SetActive( false );
		_expAnimGaugeTop.gameObject.SetActive( false );

		// 시작할 때, 이전 exp 상태를 그대로 반영
		animateExp( expStart, expStart, levelStr );

		// clear stats
		yield return StartCoroutine( _statAnim.ProcessBatchPlay( 0f ) );

		_expUp.gameObject.SetActive( true );

		// exp anim
		if (expGain > 0)
		{
			int endExp			= (int)PridaRix.JDGameData.Exp;
			float accumTime		= 0f;

			EZAnimation.Interpolator interpolator	= EZAnimation.GetInterpolator( EZAnimation.EASING_TYPE.QuarticOut );
			// Eases from expStart to expStart plus the gain over one second. After the loop, the
			// exact final experience is set, so no value is left mid-ease.
			while (accumTime < 1f)
			{
				accumTime		+= Time.deltaTime;

				animateExp( expStart, (int)interpolator.Invoke( accumTime, expStart, expGain, 1.0f ), levelStr );

				yield return null;
			}

			animateExp( expStart, endExp, levelStr );
		}

		// star anim
		{
			animateStar( _starPos[0] );
			yield return new WaitForSeconds(0.3f);

			// The first star always plays. The second needs more than one cleared round, and the
			// third more than two.
			if (_clearedRoundCount > 1)
			{
				animateStar( _starPos[1] );
				yield return new WaitForSeconds(0.3f);

				if (_clearedRoundCount > 2)
				{
					animateStar( _starPos[2] );
					yield return new WaitForSeconds(0.3f);
				}
			}
		}

		// enable close button
		UIUtility.SetButtonEnabled( _closeButton, true );
	}

	//////////////////////////////////////////////////////////////////////////
	// api
	//////////////////////////////////////////////////////////////////////////
	public static bool ShowResult(obritia.Game.EndGameNoti crackEndNoti)
	{
		UIStackManager uim				= UIStackManager.Instance;
		if (uim != null)
		{
			GameObject rdObj			= uim.InstantiateWithCachedPrefab( "Game_Dialog_Crack_Result", null );

			if (rdObj != null)
			{
				uim.AddNearest( "UISTACK_GRESULT", rdObj, 0f );

				GameCrackResultDialogController ctrl	= rdObj.GetComponent<GameCrackResultDialogController>();
				if (ctrl != null)
				{
					ctrl.showResult( crackEndNoti );
					uim.Position( false );

					return	true;
				}
			}
		}
		return	false;
	}

	/// <summary>
	/// Loads the prefab asynchronously. If the load yields nothing or the instance has no
	/// controller, the callback returns without touching the stack. Here the stack is positioned
	/// before the dialog is filled.
	/// </summary>
	public static void ShowResultAsync(obritia.Game.EndGameNoti crackEndNoti)
	{
		UIStackManager uim				= UIStackManager.Instance;
		if (uim == null)
		{
			return;
		}

		uim.InstantiateWithCachedPrefabAsync( "Game_Dialog_Crack_Result", delegate (GameObject rdObj) {
			if (rdObj == null)
			{
				return;
			}

			GameCrackResultDialogController ctrl	= rdObj.GetComponent<GameCrackResultDialogController>();
			if (ctrl == null)
			{
				return;
			}

			uim.AddNearest( "UISTACK_GRESULT", rdObj, 0f );
			uim.Position( false );
			ctrl.showResult( crackEndNoti );

		}, true, null );
	}

	private static GameCrackResultDialogController getCtrl(UIStackManager uim)
	{
		if (uim != null)
		{
			GameObject rdObj		= uim.ObjectByTag( "UISTACK_GRESULT" );
			if (rdObj != null)
			{
				return rdObj.GetComponent<GameCrackResultDialogController>();
			}
		}

		return	null;
	}

	/// <summary>
	/// False when no dialog is on the stack. Otherwise the result is the dialog object's own active
	/// flag.
	/// </summary>
	public static bool Showing()
	{
		GameCrackResultDialogController ctrl	= getCtrl( UIStackManager.Instance );
		return ctrl != null ? ctrl.gameObject.activeSelf : false;

	}

	public static void HideResult()
	{
		UIStackManager uim			= UIStackManager.Instance;
		GameCrackResultDialogController ctrl	= getCtrl( uim );
		if (ctrl != null)
		{
			ctrl.hide( uim );
		}
	}
}
