/*
 * Drives the resurrect dialog shown after the local player dies. When enabled, it picks one of
 * three layouts: resurrect limit reached, boss raid, or otherwise a scrollable list of the gold
 * and items looted so far. StartCountDown activates the object and runs process_countdown, which
 * lowers CountDown once a second and calls GiveUp after zero. Pressing resurrect stops that
 * coroutine and runs Process_AccountBasedResurrect, which sends the resurrect request, then
 * revives and places the character. On failure it shows a retry popup or restarts the countdown
 * from the value where it stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using obritia.Common;
using obritia.Game;

using PridaRix;

public class ResurrectDialogController : MonoBehaviour
{
	/// <summary>
	/// Item code whose item-table entry supplies the grade and name colouring for the looted-gold
	/// row.
	/// </summary>
	private const uint GOLD_TOKEN_CODE = 900005u;
	/// <summary>
	/// Account item counted to choose between item and gem resurrect; after a success its count is
	/// replaced by the answer's rest value.
	/// </summary>
	private const uint ACCOUNT_RESURRECT_ITEM_CODE = 900009u;

	public GameObject	_dialogRoot;
	public SpriteText	_textItemsTitle;
	public SpriteText	_textDesc;
	public SpriteText	_textDesc2;
	public SpriteText	_textDescSub;
	public SpriteText	_textResurrectItemTitle;
	public AutoSimpleSprite	_resurrectItemIcon;
	public AutoSimpleSprite	_countDownNumber;
	public UIButton		_giveUpButton;
	public UIButton		_resurrectButton;
	public GameObject	_decoBar;
	public EZScreenPlacement	_anchorLeft;
	public EZScreenPlacement	_anchorRight;
	public Transform	_leftMarker;
	public Transform	_rightMarker;
	public UIScrollList	_itemList;
	public PauseMenuController _pauseMenuController;
	public GameObject	_pauseButton;

	public GameObject	_itemPrefab;

	private bool		didAwake = false;
	/// <summary>
	/// StartCountDown sets this before SetVisible(true), so an Awake triggered by that first
	/// activation keeps the object active instead of hiding it.
	/// </summary>
	private bool		pendingCountdown = false;
	/// <summary>
	/// The loot list is built only once while this is true; a successful resurrect clears it so the
	/// next death rebuilds the list.
	/// </summary>
	private bool		itemAdded = false;
	private bool		buttonPressed = false;

	/// <summary>
	/// Starts at int.MaxValue so the first assignment to CountDown always updates the number
	/// sprite.
	/// </summary>
	private int			lastCountDown = int.MaxValue;
	private int			currCountDown = 0;
	public int CountDown
	{
		get { return currCountDown; }
		// Clamps to -1..9, so 12 becomes 9 and -5 becomes -1; -1 hides the number, and any other
		// changed value shows it and replays the pop animation.
		set
		{
			currCountDown = value;
			if(currCountDown < -1)
				currCountDown = -1;
			else if(10 <= currCountDown)
				currCountDown = 10 - 1;

			if( lastCountDown != currCountDown )
			{
				lastCountDown = currCountDown;
				if( currCountDown == -1 )
				{
					_countDownNumber.gameObject.SetActive(false);
				}
				else
				{
					_countDownNumber.gameObject.SetActive(true);
					animateCount(_countDownNumber, currCountDown);
				}
			}
		}
	}

	/// <summary>
	/// True when the campaign reports at least one looted item; the scroll markers are refreshed
	/// only then.
	/// </summary>
	private bool				hasItems;
	/// <summary>
	/// Resting local position of the count sprite, captured in Awake and restored after each scale
	/// animation because PunchPosition shifts it.
	/// </summary>
	private Vector3				posCountDown;

	/// <summary>
	/// Set by updateResurrectItemIcon: true in a boss raid or when no resurrect items remain.
	/// </summary>
	private bool	_useGem = false;

	// MonoBehaviour

	void Awake()
	{
		// Awake may already have run, so the string setup and position capture happen only once.
		if(didAwake) return;

		if( pendingCountdown )
			pendingCountdown = false;
		else
			gameObject.SetActive(false);

		_textItemsTitle.Text		= TorchStringTable.Instance.GetString("resurrect_items");
		_textDesc.Text				= TorchStringTable.Instance.GetString("resurrect_question");
		_textDescSub.Text			= TorchStringTable.Instance.GetString("resurrect_desc");

		_giveUpButton.Text			= TorchStringTable.Instance.GetString("resurrect_no");
		_resurrectButton.Text		= TorchStringTable.Instance.GetString("resurrect_yes");

		_textResurrectItemTitle.Text = string.Empty;
		updateResurrectItemIcon();

		posCountDown		= _countDownNumber.transform.localPosition;

		didAwake = true;
	}

	void OnEnable()
	{
		// Enters the menu phase; OnDisable makes the matching call with false.
		JDConfig.Instance.SetMenuPhase(true, true);

		if(_pauseButton != null)
			_pauseButton.gameObject.SetActive(false);

		_dialogRoot.SetActive(true);

		TorchPCLocalController cont = ObjectManager.Instance.GetLocalPCController();
		// Limit reached: only _textDesc2 stays visible and both buttons are hidden, so the dialog
		// just waits for the countdown to end in GiveUp.
		if(cont.ResurrectCount >= Network.Instance._roomContext.resurrectLimit_)
		{
			_textDesc2.Text				= TorchStringTable.Instance.GetString("resurrect_count_exhausted");
			_textDesc.gameObject.SetActive(false);
			_textItemsTitle.gameObject.SetActive(false);
			_textDescSub.gameObject.SetActive(false);
			_decoBar.SetActive(false);
			_itemList.gameObject.SetActive(false);
			_leftMarker.gameObject.SetActive(false);
			_rightMarker.gameObject.SetActive(false);
			_giveUpButton.gameObject.SetActive(false);
			_resurrectButton.gameObject.SetActive(false);
		}
		else if(JDConfig.Instance.IsBossRaid())
		{
			// Remaining resurrects = limit minus used, e.g. limit 3 and 1 used shows 2.
			string format = TorchStringTable.Instance.GetString("common_resurrect_remain_count");
			if(format != null)
				_textDesc.Text				= string.Format(format,
						Network.Instance._roomContext.resurrectLimit_ - ObjectManager.Instance.GetLocalPCController().ResurrectCount);
			else
				_textDesc.Text = "missing string key(\"common_resurrect_remain_count\"";
			
			_textDesc2.Text				= TorchStringTable.Instance.GetString("resurrect_question");
			_textItemsTitle.gameObject.SetActive(false);
			_textDescSub.gameObject.SetActive(false);
			_decoBar.SetActive(false);
			_itemList.gameObject.SetActive(false);
			_leftMarker.gameObject.SetActive(false);
			_rightMarker.gameObject.SetActive(false);
		}
		else
		{
			// Normal campaign layout: the question text plus the looted-item list.
			_textDesc2.gameObject.SetActive(false);
			_textDesc.Text				= TorchStringTable.Instance.GetString("resurrect_question");
			showDroppedItems();
		}
	}

	void Update()
	{
		refreshMarker();
	}

	void OnDisable()
	{
		JDConfig.Instance.SetMenuPhase(false, true);

		if(_pauseButton != null)
			_pauseButton.SetActive(true);
	}

	void refreshMarker()
	{
		// Markers apply only once the list is built, non-empty and wider than its view.
		if(itemAdded && 0 < _itemList.Count && 0 < _itemList.UnviewableArea)
		{
			float	currPos			= _itemList.ScrollPosition;

			// Thresholds scale with item count: with 4 items, a position below 0.125 shows only
			// the right marker, above 0.375 only the left, and both in between.
			if(currPos < 0.5f / (float)_itemList.Count)
			{
				_leftMarker.gameObject.SetActive(false);
				_rightMarker.gameObject.SetActive(true);
			}
			else if(currPos > 0.5f * ((float)_itemList.Count - 1) / (float)_itemList.Count)
			{
				_leftMarker.gameObject.SetActive(true);
				_rightMarker.gameObject.SetActive(false);
			}
			else
			{
				_leftMarker.gameObject.SetActive(true);
				_rightMarker.gameObject.SetActive(true);
			}
		}
	}

	public void SetVisible(bool b)
	{
		// Activates or deactivates this object together with all its children.
		gameObject.SetActiveRecursively(b);
	}

	void OnButtonResurrect()
	{
		// Halts the timer so it cannot reach GiveUp while the request is in flight.
		StopCoroutine("process_countdown");

		TorchPCLocalController	ctrl	= ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if(ctrl == null)
		{
			resumeCountDown();
			return ;
		}

		StartCoroutine("Process_AccountBasedResurrect", ctrl);
	}

	void resumeCountDown()
	{
		// Restarts from the value where the countdown stopped, using 0 if it had reached -1;
		// StartCountDown still forces 3 when the limit is reached.
		StartCountDown( Mathf.Max(0, CountDown) );
	}

	DialogItemListItemContainer createDialogItem(TorchItemDef.ItemData itemData, TorchItemDef.ItemIconType iconType)
	{
		// The as-cast yields null if the created item is not a DialogItemListItemContainer, and
		// the method then returns null without setting it up.
		DialogItemListItemContainer itemContainer = _itemList.CreateItem(_itemPrefab) as DialogItemListItemContainer;
		if(itemContainer != null)
		{
			GameObject icon = InventoryController.CreateAndPlaceInvenIcon(itemContainer.IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);

			if(icon != null)
			{
				itemContainer.AddChild(icon);
				itemContainer.Unclip();
			}
			// The item grade selects the grade background tile.
			itemContainer.GradeBackground.TileIndex = (int)itemData.grade;
		}

		return itemContainer;
	}

	void showDroppedItems()
	{
		if(!itemAdded)
		{
			DialogItemListItemContainer itemContainer = null;

			itemAdded = true;

			_itemList.ClearList(true);

			hasItems = CampaignManager.Instance.GetLootedItemCount() > 0;

			// Gold is shown first as a single row, using the gold token's item data for its grade.
			if(0 < CampaignManager.Instance.LootedGold)
			{
				TorchItemDef.ItemData gold = JDItemTable.GetItemData(GOLD_TOKEN_CODE);

				itemContainer = createDialogItem(gold, TorchItemDef.ItemIconType.IconType_Shop);
				if(itemContainer != null)
				{
					itemContainer.Text = TorchColorTag.ColoredItemName(gold.grade, string.Format(TorchStringTable.Instance.GetString("resurrect_gold_f"), CampaignManager.Instance.LootedGold), ItemStatus.NSTATUS_NONE, 1, false);
				}
			}

			// Items with no table entry are skipped, as are gold-category items, since gold
			// already has its own row.
			List<ItemInfo>	lootedItemList	= CampaignManager.Instance.GetStackedLootedItems(true);
			foreach(ItemInfo itemInfo in lootedItemList)
			{
				TorchItemDef.ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);

				if(itemData == null)
					continue;

				if(itemData.category == TorchItemDef.ItemCategory.Gold)
					continue;

				itemContainer = createDialogItem(itemData, TorchItemDef.ItemIconType.IconType_Reward);
				if(itemContainer != null)
				{
					itemContainer.Text = TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, ItemStatus.NSTATUS_NONE, 1, false);
				}
			}

			Vector2	area	= _itemList.viewableArea;
			// View width is twice the gap between the right anchor's local x and its screen x,
			// e.g. 200 - 20 gives 360.
			area.x			= (_anchorRight.transform.localPosition.x - _anchorRight.screenPos.x) * 2.0f;
			_itemList.viewableArea = area;

			_itemList.UpdateCamera();
			_itemList.ScrollToItem(0, 0.0f);
		}

		// Both markers start hidden; refreshMarker shows them again only if the list overflows its
		// view.
		_leftMarker.gameObject.SetActive(false);
		_rightMarker.gameObject.SetActive(false);

		if(hasItems)
			refreshMarker();
	}

	void showRetryPopup()
	{
		TorchSpinner.Instance.ShowSpinner(false);
		// In server-controlled mode no popup appears, and the countdown simply resumes.
		if(JDConfig.Instance.IsServerControl())
		{
			resumeCountDown();
			return;
		}
		DialogBackground bgInfo = DialogBackground.CreateClassicDialogBackground();

		bgInfo._TitleText.Text = TorchStringTable.Instance.GetString("error");
		bgInfo._ContentText.Text = TorchStringTable.Instance.GetString("network_error");

		bgInfo._ButtonInfos = new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(
				TorchStringTable.Instance.GetString("cancel"),
				"DIALOG_BACKGROUND_NO",
				true),
			new DialogBackground.ButtonInfo(
				TorchStringTable.Instance.GetString("retry"),
				"DIALOG_BACKGROUND_YES",
				true)
		};

		// Retry reruns the request coroutine; cancel or any other result resumes the countdown.
		bgInfo._Callback = delegate(DialogBackground temp)
		{
			DialogBackground.DEFAULT_CALLBACK(temp);

			if(temp.Result == "DIALOG_BACKGROUND_YES")
			{
				TorchPCLocalController	ctrl	= ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
				StartCoroutine("Process_AccountBasedResurrect", ctrl);
			}
			else
			{
				resumeCountDown();
			}
		};

		bgInfo.Apply();
		bgInfo.Show(false);
	}

	IEnumerator Process_AccountBasedResurrect(TorchPCLocalController ctrl)
	{
		TorchSpinner.Instance.ShowSpinner(true);

		// Gems are requested whenever the account holds no resurrect item at request time.
		bool useGem = JDGameData.GetItemCount(ACCOUNT_RESURRECT_ITEM_CODE) <= 0;

		RPCContext rpc = new RPCContext();
		rpc.AutoReconnect = ! JDConfig.Instance.IsServerControl();
		yield return StartCoroutine(Network.Instance.RPC_ResurrectReq(rpc, useGem, 0));

		TorchSpinner.Instance.ShowSpinner(false);

		// A transport failure, or an OK reply with a nonzero user error code, leads to the retry
		// popup; other error codes fall through to deserialising the answer.
		switch(rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if(rpc._userErrorCode != 0)
			{
				showRetryPopup();
				yield break;
			}
			break;
		case RPCContext.RPCError.TIMEOUT:
			showRetryPopup();
			yield break;
		case RPCContext.RPCError.SOCKET_ERROR:
			showRetryPopup();
			yield break;
		}

		ResurrectAns ans = Network.Instance.Deserialize<ResurrectAns>(rpc._ans);

		// A server-side refusal shows the common error dialog and lets the countdown continue.
		if(ans.errorCode != ErrorCode.SUCCESS)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			resumeCountDown();
			yield break;
		}

		// The answer's rest value replaces whichever balance was spent: gems or the item count.
		if(useGem)
			JDGameData.Gem						= ans.rest;
		else
			JDGameData.SetItemCount(ACCOUNT_RESURRECT_ITEM_CODE, ans.rest);

		Transform	targetObj	= ObjectManager.Instance.GetLocalPC();
		if(null == targetObj)
		{
			resumeCountDown();
			yield break;
		}

		TorchCharacterController	controller	= targetObj.GetComponent<TorchCharacterController>();
		// Server-controlled games take HP, MP and position from the answer; otherwise the
		// character is revived at full HP and mana and snapped to ground locally.
		if(controller._isPC)
		{
			if(JDConfig.Instance.IsServerControl())
			{
				controller.Resurrect((int)ans.resultHp, (int)ans.resultMp);
				controller.SetPositionForcely(Network.ToVector(ans.pos));
			}
			else
			{
				controller.Resurrect((int)controller._MaxHP, (int)controller._MaxMana);

				Vector3 safePos = controller.GetCollisionSafePos();
				RaycastHit	hitInfo;
				// Casting from 10 units above, down 13 units, finds ground up to 3 units below the
				// safe position.
				Vector3 checkPosOrigin = safePos + 10 * Vector3.up;
				if(Physics.Raycast(checkPosOrigin, Vector3.down, out hitInfo, 10.0f + 3, TorchCharacterController.bgLayerMask))
				{
					controller.SetPositionForcely(hitInfo.point);
				}
				else
				{
					// Attempt to search side ground.
					Vector3[] directions = new Vector3[] { Vector3.forward, Vector3.back, Vector3.right, Vector3.left };
					// Falls back to probes 10 units away in four directions; the first hit wins,
					// and if none hits the position is left unchanged.
					for(int i = 0; i < directions.Length; ++i)
					{
						RaycastHit	hitDir;
						if(Physics.Raycast(checkPosOrigin + 10 * directions[i], Vector3.down, out hitDir, 10 + 3, TorchCharacterController.bgLayerMask))
						{
							controller.SetPositionForcely(hitDir.point);
							break;
						}
					}
				}
				
				if(JDConfig.Instance.IsSingleTimeAttack())
				{
					TimeAttackContext.Instance.ResumeTimer();
				}
			}
		}

		// Ends the resurrect state on the controller and marks the loot list for a rebuild on the
		// next death.
		ctrl.StopResurrectUI();

		itemAdded = false;
	}

	void OnButtonGiveUp()
	{
		// The give-up button takes the same path as a confirmed dialog, passing no dialog.
		OnGiveUpConfirm(null);
	}

	public void OnGiveUpConfirm(ModalDialogController dialog)
	{
		GiveUp();
	}

	void GiveUp()
	{
		// Hides the dialog content before the controller handles the give-up.
		_dialogRoot.SetActive(false);

		TorchPCLocalController	ctrl	= ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		ctrl.GiveUp();
	}

	public void StartCountDown(int initialCount = 9)
	{
		// Held true across SetVisible so a first-time Awake does not deactivate the object;
		// OnEnable then chooses the layout.
		pendingCountdown = true;

		SetVisible(true);

		TorchPCLocalController cont = ObjectManager.Instance.GetLocalPCController();

		updateResurrectItemIcon();

		// When the limit is reached the count is shortened to 3, whatever was passed in.
		if(cont.ResurrectCount >= Network.Instance._roomContext.resurrectLimit_)
		{
			initialCount = 3; // 3초동안 표시만.
		}

		// Stopping by name first keeps only one countdown running, since both calls use the string
		// form.
		StopCoroutine("process_countdown");
		StartCoroutine("process_countdown", initialCount);
		pendingCountdown = false;
	}

	void updateResurrectItemIcon()
	{
		bool isBossRaid = JDConfig.Instance.IsBossRaid();
		int resserectItemCount = JDGameData.GetItemCount(ACCOUNT_RESURRECT_ITEM_CODE);
		_useGem = isBossRaid || resserectItemCount == 0;
		
		if(_useGem)
		{
			_resurrectButton.Text = TorchStringTable.Instance.GetString("resurrect_yes_gem");
			// Gem mode uses icon tile 0 and shows the gem price for a boss raid or a campaign;
			// item mode uses tile 1 and shows the remaining item count.
			_resurrectItemIcon.GetComponent<IndexedSpriteHandler>().TileIndex = 0;
			UIUtility.SetTextWithIconOnLeft(_textResurrectItemTitle,
				isBossRaid ? PriceTable.BossRaidResurrect_Gem.ToString() : PriceTable.CampaignResurrect_Gem.ToString());
		}
		else
		{
			_resurrectButton.Text = TorchStringTable.Instance.GetString("resurrect_yes");
			_resurrectItemIcon.GetComponent<IndexedSpriteHandler>().TileIndex = 1;
			UIUtility.SetTextWithIconOnLeft(_textResurrectItemTitle,
				string.Format(TorchStringTable.Instance.GetString("resurrect_remain_f"), resserectItemCount));
		}
	}

	void animateCount(AutoSimpleSprite sprite, int spriteIndex)
	{
		GameObject subject = sprite.gameObject;

		sprite.TileIndex	= spriteIndex;
		subject.SetActive(true);

		EZAnimator.instance.Stop(subject);
		// Scales from 2x down to 1x over 0.6 seconds with a cubic ease-out, then calls
		// animateCountEnd; at the same time the punch shakes the sprite sideways.
		AnimateScale.Do(subject,
			EZAnimation.ANIM_MODE.FromTo, 2.0f * Vector3.one, Vector3.one,
			EZAnimation.cubicOut,
			0.6f, 0.0f, null, animateCountEnd);
		PunchPosition.Do(subject,
			40.0f * Vector3.right,
			0.6f);
	}

	void animateCountEnd(EZAnimation anim)
	{
		AnimateScale	animScale	= anim as AnimateScale;
		if(animScale != null)
		{
			GameObject	subject		= (GameObject)animScale.GetSubject();
			// Only the count sprite's position is restored; other scale animations are ignored.
			if(subject == _countDownNumber.gameObject)
			{
				subject.transform.localPosition = posCountDown;
			}
		}
	}

	IEnumerator process_countdown(int initialCount)
	{
		// If the main camera has no such controller, there is no cinematic wait.
		IsometricCameraController camController = Camera.main.transform.GetComponent<IsometricCameraController>();

		// Counts from initialCount down to 0 inclusive, each step lasting at least one second plus
		// any cinematic time, so the default 9 gives ten ticks before GiveUp.
		for(int i = initialCount; i >= 0; --i)
		{
			CountDown = i;

			while(null != camController && camController.IsInCinematicMode())
			{
				yield return null;
			}

			yield return new WaitForSeconds(1); 
			
		}

		GiveUp();
	}
}
