/*
 * Shows the end-of-play result dialog for three cases: a normal or time-attack stage, a crack run
 * (both use the single layout), and a boss raid (which uses its own layout). Each public Show
 * method sets the dialog type first, then calls SetVisible, blocks player input and fills the
 * labels. The single and crack paths also store a damage rate and start the process_animate
 * coroutine. That coroutine awards one to three stars from the rate and, outside crack mode,
 * reports the stage end to the server, whose answer fills the extra reward slots and reveals the
 * close button. Closing the dialog unregisters it from the top-most control stack and loads the
 * village or the boss raid scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps its state (dialog type, damage rate, list-built flag) in fields, so one instance is reused
/// across results and each Show call overwrites what the previous call set.
/// </summary>
public class ResultDialogController : MonoBehaviour {

    /// <summary>
    /// Star thresholds on damageRate (damage received divided by max HP). A rate of 3.2 or less
    /// earns a second star, and 2 or less earns a third. For example, a rate of 2.5 gives two
    /// stars.
    /// </summary>
    const float star2DamageRate = 3.2f;
    const float star3DamageRate = 2f;

    /// <summary>
    /// TYPE_SINGLE covers both normal stages and crack results. It selects which of the two
    /// visibility groups SetVisible turns on.
    /// </summary>
    private enum DialogType {
        TYPE_SINGLE = 0,
        TYPE_BOSSRAID = 1,
    }

    public EZScreenPlacement _anchorLeft;
    public EZScreenPlacement _anchorRight;
    // Main root
    public GameObject _dialogRoot;

    /// <summary>
    /// Turned on only for TYPE_SINGLE. _bossRaidVisibles is turned on only for TYPE_BOSSRAID.
    /// </summary>
    public GameObject[] _singleVisibles;
    public GameObject[] _bossRaidVisibles;

    public GameObject _singleAnimateObj;

    // Stage
    public SpriteText _stageTitle;
    public SpriteText _crackTitle;
    public SpriteText _crackSubTitle;
    public SpriteText _totalScoreTitle;

    // Mission
    public SpriteText _clearTimeTitle;
    public SpriteText _clearTimeValue;
    public SpriteText _damageDoneTitle;
    public SpriteText _damageDoneValue;
    public SpriteText _damageReceivedTitle;
    public SpriteText _damageReceivedValue;
    
    // RewardSection
    public SpriteText _additionalItemsTitle;

    /// <summary>
    /// The Pos and Fail transforms are hidden per mode: the single result hides the Fail pair and
    /// the crack result hides the Pos pair.
    /// </summary>
    public Transform _additionalItemPos1;
    public Transform _additionalItemFail1;
    public Transform _additionalItemPos2;
    public Transform _additionalItemFail2;

    /// <summary>
    /// Item 1 always holds the challenge gold reward and item 2 the challenge item reward.
    /// handleEndStageAns shows each one only when the server answer contains it.
    /// </summary>
    public DialogItemListItemContainer additionalItem1;
    public DialogItemListItemContainer additionalItem2;

    public GameObject _itemPrefab;

    public Transform _challengesBlock;
    public SpriteText _challengesTitle;
    
    // Star
    public Transform _starAnimPrefab;
    public Transform _star1;
    public Transform _star2;
    public Transform _star3;

    // Dropped Items
    public SpriteText _itemsTitle;
    public UIScrollList _itemList;
    public GameObject _leftMarker;
    public GameObject _rightMarker;

    // BossRaid
    public SpriteText _brStageTitle;
    public SpriteText _brClearTitle;
    public SpriteText _brClearTime;
    public AutoSimpleSprite _brFlag;
    /// <summary>
    /// Fixed slots for the local player's boss raid rewards. Rewards beyond the slot count are
    /// dropped.
    /// </summary>
    public Transform[] _brItemPlaceholders;

    public SpriteText _brRankingRankTitle;
    public SpriteText _brRankingNameTitle;
    public SpriteText _brRankingScoreTitle;

    [System.Serializable]
    public class RankingItem {
        public GameObject ItemPanel;
        public AutoSimpleSprite ClassIcon;
        public SpriteText NameValue;
        public SpriteText ScoreValue;
        public TileButtonHandler DetailButton;

        private uint _csn;

        /// <summary>
        /// Toggles the row's four child widgets together and stores csn. Show(false) resets csn to
        /// 0, which also disables the tap action on a hidden row.
        /// </summary>
        public void Show(bool v, uint csn = 0) {
            ClassIcon.gameObject.SetActive(v);
            NameValue.gameObject.SetActive(v);
            ScoreValue.gameObject.SetActive(v);
            DetailButton.gameObject.SetActive(v);
            _csn = csn;
        }

        /// <summary>
        /// Reacts only to taps. A csn of 0 means the row is empty, so nothing opens.
        /// </summary>
        public void onCharInfoDelegate( ref POINTER_INFO ptr )
        {
            if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

            if (_csn > 0) {
                CharDetailDialogController.ShowCharDetail( _csn );
            }
        }
    }
    public RankingItem[] _brRankingItems;


    // Buttons
    public UIButton _closeButton;

    // Private members
    private bool didAwake;
    /// <summary>
    /// Set by ShowSingleResult or ShowCrackResult and read by process_animate, so it must be
    /// assigned before that coroutine starts. If the local PC is missing on the single path, the
    /// previous value stays in place.
    /// </summary>
    private float damageRate;
    private uint goldReceived;
    /// <summary>
    /// Set the first time showDroppedItems builds the list and never cleared in this class. Later
    /// calls reuse the existing list.
    /// </summary>
    private bool itemAdded;
    /// <summary>
    /// True only when looted non-gold items exist. It decides whether the scroll markers are
    /// refreshed and whether the inventory is marked dirty.
    /// </summary>
    private bool hasItems;

    private DialogType dialogType;

    /// <summary>
    /// Can run twice: once from SetVisible before Unity has woken the object, and again when
    /// activation triggers Unity's own Awake. didAwake makes the second run return early. The
    /// object starts inactive until SetVisible turns it on.
    /// </summary>
    void Awake() {
        if (didAwake)
            return;
        gameObject.SetActive(false);

        TorchStringTable myText = TorchStringTable.Instance;
        _clearTimeTitle.Text = myText.GetString("result_clear_time");
        _closeButton.Text = myText.GetString("result_close");
        _damageDoneTitle.Text = myText.GetString("result_damage_done");
        _damageReceivedTitle.Text = myText.GetString("result_damage_received");
        _additionalItemsTitle.Text = myText.GetString("result_additional_reward");
        _challengesTitle.Text = myText.GetString("result_challenge_fail");
        _itemsTitle.Text = myText.GetString("result_items_received");
        _challengesTitle.Text = myText.GetString("result_challenge_fail");
        // The boss name is read only when the config says boss raid. Otherwise the title is left
        // empty, and it is not refreshed on later shows.
        _brStageTitle.Text = JDConfig.Instance.IsBossRaid() ? BossRaidContext.Instance.GetCurBossName() : string.Empty;
        _brClearTitle.Text = myText.GetString("result_clear_time");
        _brRankingRankTitle.Text = myText.GetString("ranking");
        _brRankingNameTitle.Text = myText.GetString("name");
        _brRankingScoreTitle.Text = myText.GetString("score");
        _closeButton.Text = myText.GetString("result_close");

        didAwake = true;
    }

	// Update is called once per frame
	void Update () {
        // Runs every frame so the arrows follow the player's scrolling. refreshMarker does nothing
        // until the list is built and can scroll.
        refreshMarker();
	}

    /// <summary>
    /// Undoes the joystick lock set by each Show method when the dialog is hidden or destroyed. If
    /// the component is missing, nothing is restored.
    /// </summary>
    void OnDisable() {
        var localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if (localPc != null) {
            localPc._isJoystickMoveMode = true;
        }
    }

    /// <summary>
    /// Shows arrows pointing to the parts of the list still hidden. With 4 items, a position below
    /// 0.125 shows only the right arrow, one above 0.375 shows only the left arrow, and anything
    /// between shows both. It acts only when the list exceeds its viewable area, so a list that
    /// fits keeps whatever state showDroppedItems left (both hidden).
    /// </summary>
    private void refreshMarker() {
        if (itemAdded && _itemList.Count > 0 && _itemList.UnviewableArea > 0) {
            float scrollPosition = _itemList.ScrollPosition;
            if (scrollPosition < 0.5f / _itemList.Count) {
                _leftMarker.SetActive(false);
                _rightMarker.SetActive(true);
            }
            else if (scrollPosition > 0.5f * (_itemList.Count - 1) / _itemList.Count) {
                _leftMarker.SetActive(true);
                _rightMarker.SetActive(false);
            }
            else {
                _leftMarker.SetActive(true);
                _rightMarker.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The Show methods set dialogType before calling this, because the visibility groups below are
    /// chosen from it. Registering as top-most routes the back button to OnClickBackButton until
    /// OnCloseButton removes it.
    /// </summary>
    public void SetVisible(bool b) {

        if (!didAwake)
            Awake();
        gameObject.SetActive(b);
        if (b) {
            UIManager.instance.SetTopMostCtrl(transform, OnClickBackButton);
            foreach (var obj in _singleVisibles) {
                obj.SetActive(dialogType == DialogType.TYPE_SINGLE);
            }
            foreach (var obj in _bossRaidVisibles) {
                obj.SetActive(dialogType == DialogType.TYPE_BOSSRAID);
            }
            // The single layout slides in from 512 units left to its rest position over 0.45 s
            // with a quartic ease, then gets a 50-unit rightward punch. endPunchPosition puts it
            // back at the origin when the punch ends.
            if (null != _singleAnimateObj && dialogType == DialogType.TYPE_SINGLE)
            {
                AnimatePosition.Do(_singleAnimateObj, EZAnimation.ANIM_MODE.FromTo, new Vector3( -512f, 0f, 0f),
                    Vector3.zero, EZAnimation.quarticIn, 0.45f, 0f, null );
                PunchPosition.Do(_singleAnimateObj, 50f * Vector3.right, 1.0f, 0.5f, null, endPunchPosition );
            }
        }
    }

    /// <summary>
    /// Resets the subject to a local position of zero so a punch that ends off-centre does not
    /// leave the panel shifted.
    /// </summary>
    private void endPunchPosition( EZAnimation anim )
    {
        PunchPosition pp = anim as PunchPosition;
        if (null != pp) {
            GameObject target = pp.GetSubject() as GameObject;
            target.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Adds one entry to the dropped-items scroll list. The inventory icon goes into the entry's
    /// placeholder and the grade picks the background tile. If the list returns no container, null
    /// is returned and callers skip setting text.
    /// </summary>
    private DialogItemListItemContainer createDialogItem(TorchItemDef.ItemData itemData, TorchItemDef.ItemIconType iconType) {
        DialogItemListItemContainer container = _itemList.CreateItem(_itemPrefab) as DialogItemListItemContainer;
        if (container != null) {
                GameObject icon = InventoryController.CreateAndPlaceInvenIcon(container.IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
                if (icon != null) {
                    container.AddChild(icon);
                    container.Unclip();
                }
                container.GradeBackground.TileIndex = (int)itemData.grade;
        }
        return container;
    }

    /// <summary>
    /// Copies the campaign's looted gold into goldReceived so the gold row text uses it.
    /// </summary>
    private void applyClear(TorchPCLocalController ctrl) {
        goldReceived = (uint)CampaignManager.Instance.LootedGold;
    }

    /// <summary>
    /// Builds the dropped-items list only on the first call: a gold row first when any gold was
    /// looted, then each stacked looted item. Items missing from the item table and gold-category
    /// items are skipped, so gold appears once, as the summary row.
    /// </summary>
    private void showDroppedItems() {
        var ctrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();

        if (!itemAdded) {
            itemAdded = true;

            _itemList.ClearList(true);

            hasItems = CampaignManager.Instance.GetLootedItemCount() > 0;

            applyClear(ctrl);

            if (CampaignManager.Instance.LootedGold > 0) {
                // Item 900005 supplies the icon and grade for the gold summary row. The same id is
                // used for every gold row in this class.
                var itemData = PridaRix.JDItemTable.GetItemData(900005u);
                var container = createDialogItem(itemData, TorchItemDef.ItemIconType.IconType_Shop);
                if (container != null) {
                    container.Text = TorchColorTag.ColoredItemName(itemData.grade, 
                                                                   string.Format(TorchStringTable.Instance.GetString("resurrect_gold_f"), goldReceived),
                                                                   obritia.Common.ItemStatus.IsNormal,
                                                                   1,
                                                                   false);
                }
            }

            var lootedList = CampaignManager.Instance.GetStackedLootedItems(true);
            foreach (obritia.Common.ItemInfo itemInfo in lootedList) {
                var itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
                if (itemData == null) {
                    continue;
                }

                if (itemData.category == TorchItemDef.ItemCategory.Gold)
                    continue;

                var container = createDialogItem(itemData, TorchItemDef.ItemIconType.IconType_Reward);
                if (container != null) {
                    container.Text = TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true);
                }
            }

            // viewableArea X증가
            var viewableArea = _itemList.viewableArea;
            viewableArea.x = (_anchorRight.transform.localPosition.x - _anchorRight.screenPos.x) * 2f;
            _itemList.viewableArea = viewableArea;
            _itemList.UpdateCamera();
            _itemList.ScrollToItem(0, 0);
        }
        // Both arrows start hidden on every call. refreshMarker turns them back on only when there
        // are items and the list overflows.
        _leftMarker.gameObject.SetActive(false);
        _rightMarker.gameObject.SetActive(false);
        if (hasItems) {
            // Marks the inventory for reload because looted items were added.
            PridaRix.JDGameData.DirtyInven = true;
            refreshMarker();
        }
    }

    /// <summary>
    /// Called by the back button through OnClickBackButton. It removes the dialog from the top-most
    /// stack before the scene change starts.
    /// </summary>
    private void OnCloseButton() {
        UIManager.instance.RemoveTopMostCtrl(transform);
        switch (dialogType) {
            case DialogType.TYPE_SINGLE:
            {
                // Crack runs end with invincibility switched off on the local PC before returning
                // to the village.
                if (JDConfig.Instance.IsCrack()) {
                    var localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
                    if (null != localPc) {
                        localPc.EnableInvincible(localPc, false);
                    }
                }
                StartCoroutine(SceneManager.Instance.GoToVillageWithContent("UISTACK_STAGE"));

                break;
            }
            case DialogType.TYPE_BOSSRAID:
            {
                // For a boss raid, abnormal item state is cleared on the local PC before going
                // back to the boss raid scene.
                var localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
                if (null != localPc) {
                    localPc.RemoveItemAbnormal();
                }
                StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID"));
                break;
            }
        }
    }

    /// <summary>
    /// Result for a normal or time-attack stage. StopCoroutine by name stops only runs started by
    /// name, which matches the StartCoroutine("process_animate") calls here, so an earlier
    /// animation cannot overlap the new one.
    /// </summary>
    public void ShowSingleResult() {
        dialogType = DialogType.TYPE_SINGLE;
        this.SetVisible(true);
        StopCoroutine("process_animate");

        JDConfig.Instance.SetMenuPhase(true); // set to true when to stop action
        var localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if (localPc != null) {
            localPc.ResetJoystickState();
            localPc._isJoystickMoveMode = false;
        }

        var isTimeAttack = JDConfig.Instance.IsSingleTimeAttack();
        var myText = TorchStringTable.Instance;

        // The stage title is filled only for normal and time-attack modes. In other modes the
        // title widgets keep whatever state the last result left.
        if (JDConfig.Instance.IsSingleNormal() || isTimeAttack) {
            var stageContext = StageTable.Instance.GetStageContextByStageIndex(JDConfig.Instance._levelIndex);
            string diffString, stageString;
            CampaignManager.GetStageString(stageContext, out diffString, out stageString);

            _crackSubTitle.gameObject.SetActive(false);
            _crackTitle.gameObject.SetActive(false);
            _stageTitle.gameObject.SetActive(true);

            _stageTitle.Text = string.Format(myText.GetString("result_title_f"), stageString);
        }

        // Play time is truncated to whole seconds and split into minutes and seconds. For example,
        // 125.7 s becomes 125, passed as 2 and 5.
        int clearTime = (int)CampaignManager.Instance.PlayTime;     // In seconds;
        _clearTimeValue.Text = string.Format(TorchStringTable.Instance.GetString("result_clear_f"),
                                                  clearTime / 60, clearTime % 60);

        _damageDoneValue.Text = CampaignManager.Instance.TotalDamage.ToString();
        _damageReceivedValue.Text = CampaignManager.Instance.TotalDamageFrom.ToString();

        if (localPc != null) {
            // A float division, so taking 150 damage with 100 max HP gives 1.5, which is three
            // stars. A zero max HP gives an infinite or NaN rate, which fails both threshold
            // comparisons and leaves one star.
            damageRate = (float)CampaignManager.Instance.TotalDamageFrom / localPc._MaxHP;
        }

        //Show UI
        _dialogRoot.SetActive(true);
        _additionalItemsTitle.gameObject.SetActive(false);
        _additionalItemFail1.gameObject.SetActive(false);
        _additionalItemFail2.gameObject.SetActive(false);
        
        // Hide but will be visible in animation
        _challengesBlock.gameObject.SetActive(false);
        _closeButton.gameObject.SetActive(false);
        additionalItem1.gameObject.SetActive(false);
        additionalItem2.gameObject.SetActive(false);
        
        // Must come after the widgets are reset because it also resets the scroll markers.
        showDroppedItems();

        StartCoroutine("process_animate");
    }

    /// <summary>
    /// Crack result built from the server's end-game notice. Rewards go straight into the item
    /// list, and showDroppedItems is not used here.
    /// </summary>
    public void ShowCrackResult(obritia.Game.EndGameNoti noti) {
        dialogType = DialogType.TYPE_SINGLE;
        this.SetVisible(true);
        StopCoroutine("process_animate");

        JDConfig.Instance.SetMenuPhase(true); // set to true when to stop action
        var localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if (localPc != null) {
            localPc.ResetJoystickState();
            localPc._isJoystickMoveMode = false;
        }

        // The round number sets the rate to a value just inside one star band: 3 or more gives 1.9
        // (three stars), round 2 gives 3.1 (two stars), and lower rounds give 3.3 (one star).
        if (noti.roundNo >= 3) {
            damageRate = 2f - 0.1f;
        }
        else if (noti.roundNo == 2) {
            damageRate = star2DamageRate - 0.1f;
        }
        else {
            damageRate = star3DamageRate + 1.3f;
        }

        // The inner key is built from the level index. The resulting string is then formatted with
        // the crack level and placed into the clear title.
        string crackTitle = string.Format(TorchStringTable.Instance.GetString(string.Format("STD_CRACK_{0}", JDConfig.Instance._levelIndex)),
                                          SceneManager.Instance.CrackLevel);
        _crackSubTitle.gameObject.SetActive(true);
        _crackTitle.gameObject.SetActive(true);
        _stageTitle.gameObject.SetActive(false);

        _crackTitle.text = string.Format(TorchStringTable.Instance.GetString("STD_CRACK_CLEAR"), crackTitle);
        _crackSubTitle.text = string.Format(TorchStringTable.Instance.GetString("STD_CRACK_CLEAR_ROUND"), noti.roundNo);

        // Gold rewards are summed by stack count and shown as one row after all the items. For
        // example, stacks of 100 and 50 produce a single 150 gold row.
        uint gold = 0;
        foreach (var itemInfo in noti.rewards) {
            var itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
            if (itemData == null) {
                continue;
            }
            if (itemData.category == TorchItemDef.ItemCategory.Gold) {
                gold += itemInfo.stackCount;
                continue;
            }

            var container = createDialogItem(itemData, TorchItemDef.ItemIconType.IconType_Reward);
            if (container != null) {
                container.Text = TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true);
            }

            // viewableArea X증가
            var viewableArea = _itemList.viewableArea;
            viewableArea.x = (_anchorRight.transform.localPosition.x - _anchorRight.screenPos.x) * 2f;
            _itemList.viewableArea = viewableArea;
            _itemList.UpdateCamera();
            _itemList.ScrollToItem(0, 0);
        }
        if (gold > 0) {
            var itemData = PridaRix.JDItemTable.GetItemData(900005u);
            var container = createDialogItem(itemData, TorchItemDef.ItemIconType.IconType_Shop);
            if (container != null) {
                container.Text = TorchColorTag.ColoredItemName(itemData.grade,
                                                               string.Format(TorchStringTable.Instance.GetString("resurrect_gold_f"), gold),
                                                               obritia.Common.ItemStatus.IsNormal,
                                                               1,
                                                               false);
            }
        }

        int clearTime = (int)CampaignManager.Instance.PlayTime;     // In seconds;
        _clearTimeValue.Text = string.Format(TorchStringTable.Instance.GetString("result_clear_f"),
                                                  clearTime / 60, clearTime % 60);

        _damageDoneValue.Text = CampaignManager.Instance.TotalDamage.ToString();
        _damageReceivedValue.Text = CampaignManager.Instance.TotalDamageFrom.ToString();

        //Show UI
        _dialogRoot.SetActive(true);
        _additionalItemsTitle.gameObject.SetActive(false);
        _additionalItemPos1.gameObject.SetActive(false);
        _additionalItemPos2.gameObject.SetActive(false);

        // Hide but will be visible in animation
        _challengesBlock.gameObject.SetActive(false);
        _closeButton.gameObject.SetActive(false);
        additionalItem1.gameObject.SetActive(false);
        additionalItem2.gameObject.SetActive(false);
        
        // Must start last, after damageRate and the hidden widgets are set, since the coroutine
        // reads the rate and reveals the close button.
        StartCoroutine("process_animate");
    }







    /// <summary>
    /// Star 1 is always awarded. Each further star needs the previous one and a rate at or below
    /// its threshold, with a 0.5 s pause after each star.
    /// </summary>
    IEnumerator process_animate() {
        uint star = 1;

        animateStar(_star1);
        yield return new WaitForSeconds(0.5f);

        if (damageRate <= star2DamageRate) {
            star = 2;
            animateStar(_star2);
            yield return new WaitForSeconds(0.5f);
            
            if (damageRate <= star3DamageRate) {
                star = 3;
                animateStar(_star3);
                yield return new WaitForSeconds(0.5f);
            }
        }
        
        // Crack results skip the server stage report, so the close button is enabled here
        // directly.
        if (JDConfig.Instance.IsCrack()) {
            _closeButton.gameObject.SetActive(true);
        }
        else {
            // Looks up the stored stage record for the current stage and difficulty. If none
            // exists, one is created from the stage table with grade 0 and stored. If the table
            // has no entry either, the coroutine ends here without enabling the close button.
            var selCharStage = PridaRix.JDGameData.GetSelCharStage(JDConfig.Instance._stageNo, (uint)Network.Instance._roomContext.sectionType_);
            if (null == selCharStage) {
                var stageContext = StageTable.Instance.GetStageContext((int)JDConfig.Instance._stageNo, (StageTable.Difficulty)Network.Instance._roomContext.sectionType_);
                if (null == stageContext) {
                    yield break;
                }
                selCharStage = new obritia.Common.StageInfo();
                selCharStage.stageIndex = stageContext.stageIndex;
                selCharStage.grade = 0u;
                selCharStage.stageNo = stageContext.stageNo;
                selCharStage.section = stageContext.section;
                PridaRix.JDGameData.SetSelCharStage(selCharStage);
            }
            // Grade 0 means the stage has not been graded yet, so these banners and notices are
            // queued only on that clear. Section 1 stage 8 opens hard difficulty, stages 9 and 12
            // queue an evaluation notice, and section 2 stage 45 opens very hard.
            if (selCharStage.grade == 0) {
                if (selCharStage.section == 1u) {
                    if (selCharStage.stageNo == 8u) {
                        SceneManager.Instance.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_DIFFICULTY_HARD);
                    }
                    else if (selCharStage.stageNo == 9u || selCharStage.stageNo == 12u) {
                        SceneManager.Instance.AddPendingNoti(SceneManager.PendingNotiType.PB_NOTI_EVAL);
                    }
                }
                if (selCharStage.section == 2 && selCharStage.stageNo == 45u) {
                    SceneManager.Instance.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_DIFFICULTY_VERY_HARD);
                }
            }
            // Only normal mode updates the grade, and it keeps the best result. A stored grade of
            // 3 stays 3 after a 2-star clear.
            if (JDConfig.Instance.IsSingleNormal()) {
                selCharStage.grade = (uint)Mathf.Max(star, selCharStage.grade);
            }
            // The challenge is reported only if the stage record has not already cleared it and
            // the campaign reports success this run. The coroutine waits until the end-stage
            // exchange finishes and handleEndStageAns has run.
            var reqChallengeComplete = !selCharStage.challengeCleared && CampaignManager.Instance.IsSuccessChallenge();
            yield return StartCoroutine(SceneManager.Instance.Process_EndStage(obritia.Game.EndStageReq.EndType.Clear, star, reqChallengeComplete, handleEndStageAns));
        }
    }

    /// <summary>
    /// Callback from the end-stage request. It enables the close button first, whatever rewards
    /// came back.
    /// </summary>
    private void handleEndStageAns(obritia.Game.EndStageAns ans) {
        _closeButton.gameObject.SetActive(true);
        // The icon and text are filled only when the item exists in the table. If it does not, the
        // slot is shown without new content.
        if (ans.challengeRewardItem != null) {
            additionalItem2.gameObject.SetActive(true);
            var itemData = PridaRix.JDItemTable.GetItemData(ans.challengeRewardItem.itemType);
            if (itemData != null) {
                var icon = InventoryController.CreateAndPlaceInvenIcon(additionalItem2.IconPlaceholder,
                                                                       itemData,
                                                                       TorchItemDef.ItemIconType.IconType_Inven);
                additionalItem2.GradeBackground.TileIndex = (int)itemData.grade;
                additionalItem2.Text = TorchColorTag.PrefixedColoredItemName(itemData,
                                                                             ans.challengeRewardItem,
                                                                             true);
            }
        }
        // Any non-zero challenge gold goes into slot 1 as a gold row, using the same item-table
        // entry as the dropped-gold row.
        if (ans.challengeRewardGold != 0) {
            additionalItem1.gameObject.SetActive(true);
            var itemData = PridaRix.JDItemTable.GetItemData(900005u);
            var icon = InventoryController.CreateAndPlaceInvenIcon(additionalItem1.IconPlaceholder,
                                                                   itemData,
                                                                   TorchItemDef.ItemIconType.IconType_Inven);
            additionalItem1.GradeBackground.TileIndex = (int)itemData.grade;
            additionalItem1.Text = TorchColorTag.ColoredItemName(itemData.grade,
                                                                 string.Format(TorchStringTable.Instance.GetString("resurrect_gold_f"), ans.challengeRewardGold),
                                                                 obritia.Common.ItemStatus.IsNormal,
                                                                 1,
                                                                 false);
        }
        // The reward title appears only if at least one of the two challenge rewards was granted.
        _additionalItemsTitle.gameObject.SetActive((ans.challengeRewardItem != null || ans.challengeRewardGold != 0));
    }

    /// <summary>
    /// Receives the control currently on top. The dialog closes only when that control is this
    /// dialog.
    /// </summary>
    void OnClickBackButton(Transform topMostCtrl) {
        if (transform == topMostCtrl) {
            OnCloseButton();
        }
    }

    /// <summary>
    /// Spawns the star effect at the star's world position, then parents it under the star.
    /// Assigning parent keeps world values, so local position, rotation and scale are reset
    /// afterwards. The effect sits one unit back along local z and keeps the prefab's own scale.
    /// </summary>
    private void animateStar( Transform star ) {
		Transform animStar = (Transform)Object.Instantiate(_starAnimPrefab, star.position, star.rotation);
		if( null != animStar )
		{
			animStar.parent = star;
			animStar.localPosition = -1f * Vector3.forward;
			animStar.localRotation = Quaternion.identity;
			animStar.localScale = this._starAnimPrefab.localScale;
		}
	}


    /// <summary>
    /// Boss raid result: fills the ranking rows from the notice's records, the local player's
    /// reward slots, and the clear time. No animation coroutine is started and no stars are
    /// awarded.
    /// </summary>
    public void ShowBossRaidResult(obritia.Game.BossRaidEndNoti noti) {
        dialogType = DialogType.TYPE_BOSSRAID;
        this.SetVisible(true);
        StopCoroutine("process_animate");

        JDConfig.Instance.SetMenuPhase(true); // set to true when to stop action
        var localPc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if (localPc != null) {
            localPc.ResetJoystickState();
            localPc._isJoystickMoveMode = false;
        }

        foreach (var item in _brItemPlaceholders) {
            item.gameObject.SetActive(false);
        }

        // The local PC's id is compared with each record's object id to find the player's own row,
        // which gets a highlighted name and the reward slots.
        var oid = ObjectManager.Instance.GetLocalPCObjectId();
        var myText = TorchStringTable.Instance;
        int rankIdx = 0;
        int recordIdx = 0;
        foreach ( var rewardInfo in noti.rewards ) {
            // Records are read in step with rewards, while rankIdx only advances when a row is
            // filled, so a skipped player does not consume a ranking row.
            var record = noti.records[recordIdx++];
            var trx = record.objectId;
            var go = ObjectManager.Instance.FindObject(trx);
            if (null == go) {
                continue;
            }

            // Once every ranking row is used, the remaining rewards are ignored.
            if ( rankIdx >= _brRankingItems.Length ) break;
            obritia.Game.CharacterTotalInfo character = null;
            var rankItem = _brRankingItems[rankIdx++];

            string charName;
            if ( trx == oid ) {
                var pc = go.GetComponent<TorchPCLocalController>();
                character = pc._info;
                charName = string.Format("[#FEE600]{0}[#]", character.simpleInfo.name);

            }
            else {
                var pc = go.GetComponent<TorchPCSimulatedController>();
                character = pc._info;
                charName = character.simpleInfo.name;
            }

            rankItem.Show( true, character.simpleInfo.charNo );
            rankItem.NameValue.SetLangId(character.simpleInfo.langId);
            rankItem.NameValue.Text = charName;
            // Shows the record's points followed by the reward's rank points in brackets. For
            // example, 1200 points and 30 rank points shows as "1200 (30)".
            rankItem.ScoreValue.Text = record.point.ToString() + " (" + rewardInfo.rankPoint.ToString() + ")";

            // objectType 1 picks tile 0 and type 2 picks tile 1. Any other type hides the class
            // icon.
            switch (character.simpleInfo.objectType) {
                case 1:
                    rankItem.ClassIcon.gameObject.SetActive(true);
                    rankItem.ClassIcon.TileIndex = 0;
                    break;
                case 2:
                    rankItem.ClassIcon.gameObject.SetActive(true);
                    rankItem.ClassIcon.TileIndex = 1;
                    break;
                default:
                    rankItem.ClassIcon.gameObject.SetActive(false);
                    break;
            }

            if ( trx == ObjectManager.Instance.GetLocalPCObjectId() ) {

                List<obritia.Common.ItemInfo> items = new List<obritia.Common.ItemInfo>();

                // Base rewards come first, then the best reward if there is one. Slots are filled
                // in that order.
                items.AddRange( rewardInfo.baseRewardItems );
                if ( null != rewardInfo.bestRewardItem ) {
                    items.Add( rewardInfo.bestRewardItem );
                }
            
                int idx = 0;
                foreach( var itemInfo in items ) {
                    var placeholder = _brItemPlaceholders[idx].GetComponent<DialogItemListItemContainer>();
                    placeholder.gameObject.SetActive( true );

                    var itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
                    // An item missing from the table hides the slot and leaves idx unchanged, so
                    // the next item reuses that slot.
                    if (itemData == null) {
                        placeholder.gameObject.SetActive( false );
                        continue;
                    }
                    var icon = InventoryController.CreateAndPlaceInvenIcon(
                        placeholder.IconPlaceholder, 
                        itemData,
                        TorchItemDef.ItemIconType.IconType_BossReward );
                    placeholder.GradeBackground.TileIndex = (int)itemData.grade;
                    placeholder.Text = TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true);
                    // Counts only filled slots and stops once every placeholder holds an item.
                    if (++idx >= _brItemPlaceholders.Length) {
                        break;
                    }
                }
            }
        }
        // Hides the unused ranking rows and clears their character numbers so taps on them do
        // nothing.
        for (; rankIdx < _brRankingItems.Length; rankIdx++) {
            _brRankingItems[rankIdx].Show(false);
        }

        float clearTime = BossRaidContext.Instance.PlayTime;     // In seconds
        int min = (int)clearTime / 60;
        // Minutes are whole and seconds keep one decimal. For example, 75.3 s gives min 1 and
        // shows "01:15.3".
        _brClearTime.Text = string.Format("{0:00}:{1:00.0}", min, clearTime - min*60);

        // Hides the boss raid leaderboard so it does not show behind the result dialog.
        BossRaidContext.Instance.ShowLeaderBoard(false);
    }
}
