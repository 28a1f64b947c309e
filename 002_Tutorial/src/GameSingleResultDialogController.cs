/*
 * Shows the single-player stage result dialog. ShowResult or ShowResultAsync instantiates it,
 * registers it under the UISTACK_GRESULT tag and calls showResult. showResult tears down in-game
 * objects, fills the stats text and starts two coroutines: one toggles the scroll arrows and the
 * other plays the result animation. The animation coroutine takes a star grade from damage
 * received relative to max HP and reports the stage end through SceneManager.Process_EndStage,
 * which is given refreshRewards. It then animates experience, stars, the bonus stamp and rewards
 * before it enables the buttons again. hide and OnDisable stop the coroutines and restore joystick
 * move mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia.Common;
using obritia.Client;
using obritia.Game;

public class GameSingleResultDialogController : GameResultDialogControllerBase
{
    /// <summary>
    /// These are thresholds on _damageRate, damage received divided by max HP: at most 2.0 gives
    /// three stars, at most 3.2 gives two, and anything above gives one.
    /// </summary>
    protected const float _star2DamageRate = 3.2f; //받은 데미지 % 
    protected const float _star3DamageRate = 2.0f;

    public GameObject _rewardPanel;
    public ItemEntry[] _rewards;
    public BatchAnimationController[] _rewardAnim;
    public GameObject _leftArrow;
    public GameObject _rightArrow;
    public ItemEntry[] _itemEntries;

    public UIScrollList _itemList;
    public float _arrowVisibleThreshold = 10.0f;
    /// <summary>
    /// Set in showResult and read by processResultAnim for the grade it sends and the stars it
    /// plays.
    /// </summary>
    protected float _damageRate = 1.0f;

    /// <summary>
    /// Undoes the _isJoystickMoveMode = false that showResult sets, whenever the dialog is
    /// disabled.
    /// </summary>
    private void OnDisable()
    {
        TorchPCLocalController pc =
            ((Component)ObjectManager.Instance.GetLocalPC()).GetComponent<TorchPCLocalController>();

        if (pc != null)
        {
            pc._isJoystickMoveMode = true;
        }
    }

    protected override void hide(UIStackManager uim)
    {
        // Both coroutines are started by string name, so they are stopped by the same names before
        // the base hide.
        StopCoroutine("processCheckArrow");
        StopCoroutine("processResultAnim");
        base.hide(uim);
    }

    private void showResult()
    {
        TorchStringTable table = TorchStringTable.Instance;

        _retryButton.Text = table.GetString("result_retry", true);
        int energyCost = (int)StageController.getEnergyCost((obritia.Common.SectionType)StageController._last_difficulty);
        UIUtility.SetTextWithIconOnLeft(_enterNextPriceValue, energyCost);

        TorchPCLocalController pc =
            ((Component)ObjectManager.Instance.GetLocalPC()).GetComponent<TorchPCLocalController>();

        // Without a local player controller, the retry text and energy cost are set, but nothing
        // else is filled or started.
        if (pc == null)
            return;

        // In-game pools, objects and UI instances are torn down here, so the result screen runs
        // with the gameplay scene emptied.
        if (null != GameObjectPoolManager.Instance)
            GameObject.Destroy(GameObjectPoolManager.Instance.gameObject, 0);

        ObjectManager.Instance.DestroyAllObjects(true);

        if (null != UIRootController.Instance)
            UIRootController.Instance.ClearInGameInstances();

        pc.ResetJoystickState();
        pc._isJoystickMoveMode = false;

        JDConfig.Instance.SetMenuPhase(true, false);

        _rewardPanel.SetActive(false);

        ItemEntry.Refresh(_itemEntries);

        _itemList.gameObject.SetActive(true);
        // The width is set to the full screen before the list rescans its first container and
        // refreshes its camera, so the scroll limits match the screen.
        _itemList.viewableArea.x = UIUtility.GetScreenDimension(null).x;
        (_itemList.GetItem(0) as UIListItemContainer).ScanChildren();
        _itemList.UpdateCamera();
        _itemList.ScrollToItem(0);

        CampaignManager cm = CampaignManager.Instance;

        TableStageData.Record stageContext = StageTable.Instance.
                                              GetStageContextByStageIndex(JDConfig.Instance._levelIndex);

        int playTime = (int)cm.PlayTime;
        string difficultyStr, stageStr;
        CampaignManager.GetStageString(stageContext, out difficultyStr, out stageStr);
        _stageTitle.Text = string.Format(table.GetString("result_title_f", true),
                                         stageStr);
        _clearTime.Text = string.Format(table.GetString("result_clear_f", true),
                                        playTime / 60, playTime % 60);
        _damageDone.Text = cm.TotalDamage.ToString();
        _damageReceived.Text = cm.TotalDamageFrom.ToString();
        // Example: 2500 damage taken with 1000 max HP gives 2.5, which earns two stars.
        _damageRate = cm.TotalDamageFrom / (float)pc._MaxHP;

        _expUp.Text = cm.TotalExp.ToString();
        if (CampaignManager.Instance.IsExpBooster())
        {
            _exp2xIcon.SetActive(true);
            UIUtility.AlignComponentsHorizontallyToLeft(new Transform[] { _expUp.transform, _exp2xIcon.transform },
                                                        _expUp.transform);
        }
        else
        {
            _exp2xIcon.SetActive(false);
        }
        DebugExpManager.Instance.DebugLog();
        DebugExpManager.Instance.Clear();

        // Each coroutine is stopped before it starts, so a repeated showResult does not run two
        // copies.
        StopCoroutine("processCheckArrow");
        StartCoroutine("processCheckArrow");
        StopCoroutine("processResultAnim");
        StartCoroutine("processResultAnim");

        CheckCrackPendingBanner();
    }

    /// <summary>
    /// Queues a stage banner whose setup lambda puts the title string in texts[0] and the content
    /// string in texts[1], formatted with arg when one is given, and shows _objs[0] as the icon
    /// tile.
    /// </summary>
    private static void enqueueStageBanner(string titleKey, string contentKey, UIConst.Menu.StageBannerIconType iconIndex, AudioClip sound, string arg = null)
    {
        BannerController.EnqueueBanner("Banner_Feature_Stage",
                            (ctrl) =>
                            {
                                TorchStringTable table = TorchStringTable.Instance;

                                AutoSimpleSprite _bannerIcon = ctrl._objs[0].GetComponent<AutoSimpleSprite>();

                                ctrl._texts[0].Text = table.GetString(titleKey, true);

                                if (arg == null)
                                    ctrl._texts[1].Text = table.GetString(contentKey, true);
                                else
                                    ctrl._texts[1].Text = string.Format(table.GetString(contentKey, true), arg);

                                ctrl._bannerSound = sound;

                                _bannerIcon.gameObject.SetActive(true);
                                _bannerIcon.TileIndex = (int)iconIndex;
                            }
                         );
    }

    /// <summary>
    /// Called at the end of both showResult and processResultAnim; it does nothing when no crack
    /// banner is pending.
    /// </summary>
    public static void CheckCrackPendingBanner()
    {
        int crack, value;
        SceneManager mgr = SceneManager.Instance;
        if (mgr.GetPendingBannerByType(SceneManager.PendingBannerType.PB_OPEN_CRACK, out crack, out value))
        {
            // The argument is itself formatted: crack 3 looks up STD_CRACK_3 and fills it with
            // value.
            enqueueStageBanner("STD_CRACK_OPEN_TITLE", "STD_CRACK_OPEN_DESC", UIConst.Menu.StageBannerIconType.TYPE_OPEN_CRACK, StageController._soundBanner_global, string.Format(TorchStringTable.Instance.GetString(string.Format("STD_CRACK_{0}", crack), true), value));
        }
    }

    private IEnumerator processCheckArrow()
    {
        // Loops only while the list has content beyond its view; once there is none, both arrows
        // are hidden.
        while (_itemList.UnviewableArea > 0.0f)
        {
            // Example: with an unviewable area of 200 and a scroll position of 0.5, left is 100
            // and both arrows show under threshold 10; at position 0 only the right arrow shows.
            float left = _itemList.ScrollPosition * _itemList.UnviewableArea;

            _leftArrow.SetActive(left > _arrowVisibleThreshold);
            _rightArrow.SetActive(left < _itemList.UnviewableArea - _arrowVisibleThreshold);

            yield return new WaitForSeconds(0.2f);
        }
        _leftArrow.SetActive(false);
        _rightArrow.SetActive(false);
    }

    private void refreshRewards(EndStageAns ans)
    {
        // Fills _rewards from the front, gold before item, so assigned slots stay contiguous; the
        // display loop in processResultAnim stops at the first unassigned slot. Entries start with
        // their panels hidden, and leftover slots are cleared at the end.
        int i = 0;

        if (ans.challengeRewardGold > 0)
        {
            ItemEntry entry = _rewards[i++];
            entry.Assign(JDItemTable.GetItemData(900005), TorchItemDef.ItemIconType.IconType_Inven, (int)ans.challengeRewardGold);
            entry.Panel.gameObject.SetActive(false);
        }

        if (ans.challengeRewardItem != null)
        {
            ItemEntry entry = _rewards[i++];
            entry.Assign(ans.challengeRewardItem, JDItemTable.GetItemData(ans.challengeRewardItem.itemType), TorchItemDef.ItemIconType.IconType_Inven);
            entry.Panel.gameObject.SetActive(false);
        }

        // A weapon goes to top slot 0 and a costume to top slot 1, unless either top slot is
        // already active, in which case the bottom slot with the same index is used. PointUp shows
        // while experience is still below the next threshold, and PointMax shows otherwise.
        if (ans.avatarItems.Count > 0)
        {
            _avatarPoint.SetActive(true);

            foreach (ItemInfo itemAvatar in ans.avatarItems)
            {
                AvatarEnchantTable AvatarTable = AvatarEnchantTable.Instance;
                TorchItemDef.ItemData info = JDItemTable.GetItemData(itemAvatar.itemType);

                if (info.category == TorchItemDef.ItemCategory.AvatarWeapon)
                {
                    if (_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy)
                    {
                        _avatarPointBottom[0].Obj.SetActive(true);

                        if (getAvatarExp(itemAvatar))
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

                        if (getAvatarExp(itemAvatar))
                        {
                            _avatarPointTop[0].PointUp.SetActive(true);
                        }
                        else
                        {
                            _avatarPointTop[0].PointMax.SetActive(true);
                        }
                    }
                }

                if (info.category == TorchItemDef.ItemCategory.AvatarCostume)
                {
                    if (_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy)
                    {
                        _avatarPointBottom[1].Obj.SetActive(true);

                        if (getAvatarExp(itemAvatar))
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

                        if (getAvatarExp(itemAvatar))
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

        for (; i < _rewards.Length; ++i)
            _rewards[i].Clear();
    }

    // 숙련도 다 차면false
    private bool getAvatarExp(ItemInfo info)
    {
        // Compares experience within the current level against that level's span. At enchantLevel
        // 0 the raw exp is compared with the first threshold; at 1 to 4 both values have the
        // previous threshold subtracted; from 5 on it compares 1 with 1, which always reports
        // full.
        AvatarEnchantTable AvatarTable = AvatarEnchantTable.Instance;
        uint exp = 0;
        uint point = 0;
        uint oldPoint = 0;

        exp = info.enchantLevel;

        if (exp < 1) // 1단계 이하일때
        {
            point = AvatarTable.GetAvatarLevelUpPoint(exp); // 다음 레벨업 경험치
            oldPoint = info.exp; // 기존 경험치
        }
        else if (exp >= 1 && exp <= 4) // 2단계 에서 5단계일때 까지
        {
            point = AvatarTable.GetAvatarLevelUpPoint(exp) - AvatarTable.GetAvatarLevelUpPoint(exp - 1); // 다음 레벨업 경험치 - 전 레벨업 경험치
            oldPoint = info.exp - AvatarTable.GetAvatarLevelUpPoint(exp - 1); // 기존 경험치 - 전 레벨업 경험치
        }
        else
        {
            point = 1;
            oldPoint = 1;
        }

        return oldPoint < point ? true : false;
    }

    private IEnumerator processResultAnim()
    {
        // oldExp is this run's TotalExp and deltaExp is JDGameData.Exp minus it; the gauge first
        // shows deltaExp, then eases up by oldExp.
        int oldExp = (int)CampaignManager.Instance.TotalExp;
        int deltaExp = (int)PridaRix.JDGameData.Exp - oldExp;
        string levelStr = TorchStringTable.Instance.GetString("level_f", true);

        // Both buttons stay disabled until the whole animation finishes.
        UIUtility.SetButtonEnabled(_closeButton, false);
        UIUtility.SetButtonEnabled(_retryButton, false);

        _expUp.gameObject.SetActive(false);
        _expAnimGaugeTop.gameObject.SetActive(false);
        animateExp(deltaExp, deltaExp, levelStr);

        // 보상은 GameEnd 후에만 얻어져서 따로 호출합니다.
        StageTable.Difficulty currentRoomMode = (StageTable.Difficulty)Network.Instance._roomContext.sectionType_;
        obritia.Common.StageInfo currentStageInfo = JDGameData.GetSelCharStage(JDConfig.Instance._stageNo, (uint)currentRoomMode);
        SceneManager mgr = SceneManager.Instance;
        // Uses the same thresholds as the star animation below, so the grade sent matches the
        // stars shown.
        uint cStarGrade = (uint)(_damageRate <= _star3DamageRate ? 3 : _damageRate <= _star2DamageRate ? 2 : 1);


        // With no stored stage info, one is built from the stage table with grade 0 and stored. If
        // the table has no entry either, the coroutine ends there and the buttons stay disabled.
        if (currentStageInfo == null)
        {
            TableStageData.Record currentTable = StageTable.Instance.GetStageContext(
                                                                                 (int)JDConfig.Instance._stageNo,
                                                                                 currentRoomMode);

            if (currentTable != null)
            {
                currentStageInfo = new obritia.Common.StageInfo();
                currentStageInfo.stageIndex = currentTable.stageIndex;
                currentStageInfo.grade = 0; // 현재 배너 전체 출력에 대한 기획이 부재하므로 0.
                currentStageInfo.stageNo = currentTable.stageNo;
                currentStageInfo.section = currentTable.section;

                JDGameData.SetSelCharStage(currentStageInfo);
            }
            else
            {
                yield break;
            }
        }

        // Grade 0 means no earlier clear is recorded, so the unlock banners and the notification
        // are queued only on that first clear; the grade is raised right after.
        if (currentStageInfo.grade == 0)
        {
            if (currentStageInfo.section == (uint)StageTable.Difficulty.Normal)
            {
                switch (currentStageInfo.stageNo)
                {
                    case 8:
                        mgr.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_DIFFICULTY_HARD);
                        break;
                    case 9:
                    case 12:
                        mgr.AddPendingNoti(SceneManager.PendingNotiType.PB_NOTI_EVAL);
                        break;
                }
            }

            if (currentStageInfo.section == (uint)StageTable.Difficulty.Hard && currentStageInfo.stageNo == 45)
            {
                mgr.AddPendingBanner(SceneManager.PendingBannerType.PB_OPEN_DIFFICULTY_VERY_HARD);
            }
        }

        // Keeps the best grade: a stored 3 stays 3 after a one-star run.
        currentStageInfo.grade = (uint)Mathf.Max((int)cStarGrade, (int)currentStageInfo.grade);

        // True only when the challenge succeeds now and was not cleared before.
        bool challengeCleared = !currentStageInfo.challengeCleared &&
                                    CampaignManager.Instance.IsSuccessChallenge(null);

        // refreshRewards is passed as the callback that takes the EndStageAns.
        yield return StartCoroutine(mgr.Process_EndStage(EndStageReq.EndType.STAGE_CLEAR_FOR_SINGLE,
                                                            cStarGrade,
                                                            challengeCleared,
                                                            refreshRewards));

        yield return StartCoroutine(_statAnim.ProcessBatchPlay());

        _expUp.gameObject.SetActive(true);

        // With oldExp 0 there is nothing to ease, so the gauge keeps showing deltaExp.
        if (oldExp > 0)
        {
            int finalExp = (int)PridaRix.JDGameData.Exp;
            float current = 0.0f;
            EZAnimation.Interpolator func = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuarticOut);

            while (current < 1.0f)
            {
                current += Time.deltaTime;
                // The interpolator arguments are elapsed time, start deltaExp, change oldExp and a
                // duration of 1 second; the call after the loop sets the exact final total.
                animateExp(deltaExp, (int)func(current, deltaExp, oldExp, 1), levelStr);
                yield return null;
            }

            animateExp(deltaExp, finalExp, levelStr);
        }

        // The first star always plays; the second and third play only under their damage
        // thresholds.
        animateStar(_starPos[0]);
        yield return new WaitForSeconds(0.3f);


        if (_damageRate <= _star2DamageRate)
        {
            animateStar(_starPos[1]);
            yield return new WaitForSeconds(0.3f);
        }

        if (_damageRate <= _star3DamageRate)
        {
            animateStar(_starPos[2]);
            yield return new WaitForSeconds(0.3f);
        }

        TableStageData.Record stageContext = StageTable.Instance.
                                              GetStageContextByStageIndex(JDConfig.Instance._levelIndex);
        StageBonusTable.BonusType bonusType = StageBonusTable.Instance.GetBonusType((int)stageContext.stageNo);

        animateBonusStamp(bonusType);

        // Slot 0 is assigned whenever any reward was, because refreshRewards fills from the front.
        if (_rewards[0].Assigned)
        {
            _rewardPanel.SetActive(true);

            for (int i = 0; i < _rewards.Length; ++i)
            {
                if (!_rewards[i].Assigned)
                    break;

                yield return StartCoroutine(_rewardAnim[i].ProcessBatchPlay());
            }
        }

        UIUtility.SetButtonEnabled(_closeButton, true);
        UIUtility.SetButtonEnabled(_retryButton, true);

        CheckCrackPendingBanner();
    }
    #region StaticMethod
    /// <summary>
    /// Synchronous variant: returns false if the stack manager, the instance or the controller is
    /// missing.
    /// </summary>
    public static bool ShowResult()
    {
        UIStackManager uim = UIStackManager.Instance;

        if (uim != null)
        {
            GameObject resultObj = uim.InstantiateWithCachedPrefab("Game_Dialog_Single_Result");

            if (resultObj != null)
            {
                GameSingleResultDialogController ctrl = resultObj.GetComponent<GameSingleResultDialogController>();

                if (ctrl != null)
                {
                    // getCtrl looks up this same tag for Showing and HideResult.
                    uim.AddNearest("UISTACK_GRESULT", resultObj);
                    uim.Position();
                    ctrl.showResult();

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Does the same steps as ShowResult after an asynchronous instantiate, and silently drops a
    /// null object or a missing controller.
    /// </summary>
    public static void ShowResultAsync()
    {
        UIStackManager uim = UIStackManager.Instance;

        if (uim == null)
            return;

        uim.InstantiateWithCachedPrefabAsync("Game_Dialog_Single_Result",
                                                (rdObj) =>
                                                {
                                                    if (rdObj == null)
                                                        return;

                                                    GameSingleResultDialogController ctrl = rdObj.GetComponent<GameSingleResultDialogController>();

                                                    if (ctrl == null)
                                                        return;

                                                    uim.AddNearest("UISTACK_GRESULT", rdObj);
                                                    uim.Position();
                                                    ctrl.showResult();
                                                });
    }

    private static GameSingleResultDialogController getCtrl(UIStackManager uim)
    {
        if (uim != null)
        {
            GameObject resultObj = uim.ObjectByTag("UISTACK_GRESULT");

            if (resultObj != null)
                return resultObj.GetComponent<GameSingleResultDialogController>();
        }

        return null;
    }

    public static bool Showing()
    {
        GameSingleResultDialogController ctrl = getCtrl(UIStackManager.Instance);
        // Reports false when no dialog is registered under the tag.
        return (ctrl != null) ? ctrl.gameObject.activeSelf : false;
    }

    public static void HideResult()
    {
        UIStackManager uim = UIStackManager.Instance;
        GameSingleResultDialogController ctrl = getCtrl(uim);

        if (ctrl != null)
        {
            ctrl.hide(uim);
        }
    }
    #endregion
}
