/*
 * Evolve handling for the inventory screen. It fills the before/after comparison rows of the
 * evolve dialog, sends the evolve request, and writes the server's answer into local game data
 * before refreshing the bag. It also lets the player pick how many of item types 3200000 and
 * 4610101 to spend to raise the shown success rate. The two use counts are shared fields, and each
 * one narrows the other's allowed range, so every change refreshes both. Holding a plus or minus
 * button runs an easing coroutine that steps a count, while a tap applies one step if no eased
 * step landed. It also prices instant-evolve materials from a ratio table, routes the enchant and
 * option buttons, and builds the option dialog the first time it is needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;
using obritia.Game;

public partial class InventoryController : BottomMenuController
{
    /// <summary>
    /// Fills the five _evolveDescs comparison rows, with the left item as the current state and the
    /// right item as the evolve result. Jewel pairs use rows 1 to 3 for GS, option and enchant.
    /// Other items use row 0 for GS, rows 1 and 2 for the item's main stat, row 3 for option and
    /// row 4 for enchant. minValue and maxValue are written into rightInfo partway through, so the
    /// order of the reads matters.
    /// </summary>
    private void fillEvolveDesc(TorchStringTable st, TorchItemDef.ItemData leftData, ItemInfo leftInfo, TorchItemDef.ItemData rightData, ItemInfo rightInfo, bool maxGS, bool changeOption, uint minValue, uint maxValue, uint maxResultGs)
    {
        // Default row layout for non-jewel items: GS in row 0, option in row 3, enchant in row 4.
        // Rows 1 and 2 are filled inside the else branch.
        int leftIndex = 0;
        int rightIndex1 = 3;
        int rightIndex2 = 4;

        // True when the result GS can still rise above rightInfo.itemLevel. For example, itemLevel
        // 50 with maxResultGs 53 gives true, so the right-hand values gain a "+" and the GS text
        // becomes "50-53".
        bool nextPlus = rightInfo.itemLevel < maxResultGs;

        // Jewel pairs show no stat rows, so the three remaining rows move up to 1-3 and rows 0 and
        // 4 are hidden.
        if (leftData.IsJewel() && rightData.IsJewel() == true)
        {
            leftIndex = 1;
            rightIndex1 = 2;
            rightIndex2 = 3;

            _evolveDescs[0].Hide();
            _evolveDescs[4].Hide();
        }
        else
        {
            string leftLabel = string.Empty;
            string rightLabel = string.Empty;
            string rightSubLabel = string.Empty;
            bool ring = false;
            // Adding 0.5 before the int cast rounds to the nearest whole number for non-negative
            // values. For example, 12.5 becomes 13 and 12.4 becomes 12.
            int dispLeft = (int)(leftData.GetDisplayValue(leftInfo) + 0.5f);
            if (leftData.IsWeapon())
            {
                leftLabel = st.GetString("inven_evolve_dps");
                rightLabel = st.GetString("inven_evolve_dps_max");
            }
            else if (leftData.category == TorchItemDef.ItemCategory.Ring)
            {
                leftData.GetDisplayTitleString(leftInfo, out leftLabel, out rightSubLabel);
                ring = true;
            }
            else if (leftData.category == TorchItemDef.ItemCategory.Talisman)
            {
                leftData.GetDisplayTitleString(leftInfo, out leftLabel, out rightSubLabel);
                ring = true;
            }
            else if (leftData.category == TorchItemDef.ItemCategory.Amulet)
            {
                leftData.GetDisplayTitleString(leftInfo, out leftLabel, out rightSubLabel);
                ring = true;
            }
            else
            {
                leftLabel = st.GetString("inven_stat_defense");
                rightLabel = st.GetString("inven_evolve_def_max");
            }

            // Ring, talisman and amulet items take their labels from GetDisplayTitleString rather
            // than the string table, and they use a single stat row. Row 2 is therefore hidden
            // instead of filled.
            if (ring)
            {
                string tempSub = string.Empty;
                // leftLabel is overwritten with the right item's title. The left value shown is
                // the sub label taken from the left item, and the right value is the sub label
                // taken from the right item plus an optional "+".
                rightData.GetDisplayTitleString(rightInfo, out leftLabel, out tempSub);
                _evolveDescs[1].Show(leftLabel, rightSubLabel, string.Format("{0}{1}", tempSub, nextPlus ? "+" : string.Empty), false, _evolveSameColor, _evolveBetterColor);
                rightInfo.minVal = minValue;
                rightInfo.maxVal = maxValue;
                _evolveDescs[2].HideControl();
            }
            else
            {
                // Row 1's right value is read from rightInfo before minValue and maxValue are
                // stored on it. Row 2's is read after, so only row 2 sees those bounds through
                // GetDisplayValue.
                _evolveDescs[1].Show(leftLabel, string.Format("{0}", dispLeft),
                                    string.Format("{0}{1}", (int)(rightData.GetDisplayValue(rightInfo, false) + 0.5f), nextPlus ? "+" : string.Empty),
                                    false, _evolveSameColor, _evolveBetterColor);
                rightInfo.minVal = minValue;
                rightInfo.maxVal = maxValue;
                _evolveDescs[2].Show(rightLabel, string.Format("{0}", (int)dispLeft),
                                    string.Format("{0}{1}", (int)(rightData.GetDisplayValue(rightInfo, false) + 0.5f), nextPlus ? "+" : string.Empty),
                                    true, _evolveSameColor, _evolveBetterColor);
            }
        }

        // When the GS can still rise, the text shows a range such as "50-53"; otherwise it is the
        // bare level.
        string gsValueText = nextPlus ? string.Format("{0}-{1}", rightInfo.itemLevel, maxResultGs) : rightInfo.itemLevel.ToString();
        // At max GS the right side becomes the level followed by the string-table "max" text in
        // parentheses, such as "53(…)", which replaces the range text.
        _evolveDescs[leftIndex].Show("GS",
                                     leftInfo.itemLevel,
                                     maxGS ? string.Format("{0}({1})", rightInfo.itemLevel, st.GetString("inven_evolve_max")) : gsValueText,
                                     true, _evolveSameColor, _evolveBetterColor);
        // The left side always shows the "prev" option text. The right side switches to the "next"
        // text only when changeOption is set, and changeOption is also passed as the row's flag.
        _evolveDescs[rightIndex1].Show(st.GetString("inven_evolve_option"),
                                       st.GetString("inven_evolve_option_prev"),
                                       st.GetString(changeOption ? "inven_evolve_option_next" : "inven_evolve_option_prev"),
                                       changeOption, _evolveSameColor, _evolveBetterColor);
        // Both sides show enchant progress as "current/max", for example "3/10" on the left.
        _evolveDescs[rightIndex2].Show(st.GetString("modify_enchant_step"),
                                       string.Format("{0}/{1}", leftInfo.enchantLevel, leftInfo.maxEnchantLevel),
                                       string.Format("{0}/{1}", rightInfo.enchantLevel, rightInfo.maxEnchantLevel), true, _evolveSameColor, _evolveBetterColor);
    }

    /// <summary>
    /// Runs one evolve request for the item with the chosen stone counts and gem flag. On success
    /// or failure it shows the effect and a detail dialog, then updates gem, gold, stone counts and
    /// items from the answer before rebuilding the bag.
    /// </summary>
    IEnumerator processEvolveItem(ItemInfo itemInfo, int subCount, int subSpecialCount, bool use_gem)
    {
        // While this flag is set, OnButtonEnchant ignores clicks, so a second evolve cannot start
        // during the request. It is cleared as soon as the RPC returns, before any error handling.
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner();

        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_EvolveItemReq(rpc, itemInfo.iid, (uint)subCount, (uint)subSpecialCount, use_gem));
        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        // A transport or default error ends the coroutine here. The scene-change callback is
        // handed to the error check, and no local data has been changed yet.
        if (ErrorDialog.CheckDefaultError(rpc._errorCode, SceneManager.Instance.moveToCharScene, true))
        {
            yield break;
        }

        EvolveItemAns ans = Network.Instance.Deserialize<EvolveItemAns>(rpc._ans);

        // After a reconnect the bag is reloaded before the answer is applied.
        if (rpc._reconnected)
        {
            reloadInven(true, true);
        }

        // A game-level error code shows a message and stops before the effect plays or any local
        // data changes.
        if (ans.errorCode != 0)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        // The effect coroutine is stepped by hand, and each of its yields is passed on through
        // this coroutine. This means the detail dialog below appears only after the effect has
        // finished.
        var step = showItemChangeEffect("inven_evolve_process", itemInfo);
        while (step.MoveNext())
        {
            yield return step.Current;
        }

        // On success the detail dialog receives both the new and old item info. On failure it
        // shows the unchanged item, and its close callback brings up any pending sales.
        if (ans.success == true)
        {
            ItemDetailDialogController.ShowDetailForEvolve(ans.itemInfo, itemInfo);
        }
        else
        {
            ItemDetailDialogController.ShowDetailForCharDetail(itemInfo, (ctrl, result) =>
            {
                InGameSalesManager.Instance.ShowPendingSales();
                return false;
            });
        }

        // need_gem is only tested for being above zero. It marks jewels whose current level falls
        // on level step 10, which also take the gem balance from the answer even when use_gem is
        // false.
        int need_gem = 0;
        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
        if (ItemLevelStepTable.Instance.GetItemLevelStep(itemInfo.itemLevel) == 10 && itemData.IsJewel() == true)
            need_gem = 300;

        if (use_gem == true || need_gem > 0)
        {
            PridaRix.JDGameData.Gem = ans.restGem;
        }
        // Gold is always replaced with the server's remaining amount, whether the evolve succeeded
        // or failed.
        PridaRix.JDGameData.Gold = ans.restGold;

        // Each returned item is written back, so materials used by the evolve show their new
        // state.
        int itemCount = ans.restItemInfos.Count;
        for (int i = 0; i < itemCount; ++i)
        {
            PridaRix.JDGameData.UpdateSelCharItem(ans.restItemInfos[i]);
        }

        // A stone count is overwritten only if that stone type was actually requested. Otherwise
        // the local count stays as it was.
        if (subCount > 0)
            PridaRix.JDGameData.SetItemCount(3200000, ans.restSubStone);     //소모가 일어났으면 차감
        if (subSpecialCount > 0)
            PridaRix.JDGameData.SetItemCount(4610101, ans.restSpecialSubStone);     //소모가 일어났으면 차감

        TopMenuController.UpdateStat(false);
        RefreshEssenceUI();

        if (ans.success)
        {
            // evolvedGs is the GS gained. For example, 50 going to 52 gives 2, which counts as a
            // great success for non-jewel items and is formatted into the message. A gain of 1, or
            // any gain on a jewel, gives the plain success message.
            int evolvedGs = (int)(ans.itemInfo.itemLevel - itemInfo.itemLevel);
            bool greateSuccess = (itemData.IsJewel() == false && evolvedGs >= 2);

            PridaRix.JDGameData.UpdateSelCharItem(ans.itemInfo);
            NoticeManager.Instance.QueueMessage(
                greateSuccess
                ? string.Format(TorchStringTable.Instance.GetString("inven_evolve_great_success"), evolvedGs)
                : TorchStringTable.Instance.GetString("inven_evolve_success"));
        }
        else
        {
            NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("inven_evolve_fail"));
        }

        // The bag's list is rebuilt, so a used-up stone leaves its row and the count at once (as after a fusion).
        reloadInven(true, true);
        // The selection is restored by the iid the item had before the evolve.
        refreshSelected(itemInfo.iid);
        yield break;
    }

    /// <summary>
    /// Writes the current essence amount into the "EssenceMatValue" child. The lookup includes
    /// hidden objects, so the text is kept current even when that part of the UI is not shown.
    /// </summary>
    public void RefreshEssenceUI()
    {
        Transform transRoot = UnityExpand.FindChildWithHided(transform, "EssenceMatValue");
        SpriteText textMyHave = UnityExpand.GetComponentInCache<SpriteText>(transRoot, true);
        textMyHave.Text = PridaRix.JDGameData.Essence.ToString();
    }

    /// <summary>
    /// Fetches evolve costs for the item, then opens the evolve dialog; confirming with a count
    /// starts processEvolveItem. StartEvolveUIFromOtherUi holds that flow.
    /// </summary>
    IEnumerator processGetEvolveItemInfo(ItemInfo itemInfo)
    {
        return StartEvolveUIFromOtherUi(itemInfo);
    }

    /// <summary>
    /// Recomputes the upper limit for the type 3200000 count, clamps the count, enables or disables
    /// its plus and minus buttons, and shows the success rate from that count alone. The limit
    /// leaves room for whatever the special count already adds.
    /// </summary>
    private void refreshEvolveSub()
    {
        // 현재 가진 재료 수량에서 현재 환원석 수 만도으로 채우기 위해 몇개가 필요한지
        int stoneRest = PridaRix.JDGameData.GetItemCount(3200000);
        int specialStoneRest = PridaRix.JDGameData.GetItemCount(4610101);
        // Headroom is the gap between the rate cap and the default rate, further limited so the
        // total with the special stones cannot pass 100. For example, with default 30, max 80, add
        // 5 and 4 special stones, headroom is min(50, 100 - 50) = 50, giving a limit of 10. With
        // 12 special stones it is min(50, 10) = 10, giving a limit of 2.
        float MaxAddSummonRatio = _evolveSuccessRateMax - _evolveSuccessRateDefault;
        MaxAddSummonRatio = Math.Min(100.0f - (_evolveSuccessRateAdd * _evolveSubSpecialUseCount + _evolveSuccessRateDefault), MaxAddSummonRatio);
        int maxSubUse = _evolveSuccessRateAdd > 0.0f ? (int)Mathf.Ceil(MaxAddSummonRatio / _evolveSuccessRateAdd) : 0;
        // After Ceil the product is normally at least the headroom. This adds one more stone when
        // float rounding leaves the product just short of it.
        if (MaxAddSummonRatio - (maxSubUse * _evolveSuccessRateAdd) > 0.0f)
            maxSubUse++;

        // A negative count is treated as "not yet chosen" and replaced by the full limit.
        if (_evolveSubUseCount < 0)
            _evolveSubUseCount = maxSubUse;

        // The count is clamped to the stones owned but not to maxSubUse. The plus button is
        // disabled at either bound, so taps cannot go past the limit.
        if (_evolveSubUseCount > stoneRest)
            _evolveSubUseCount = stoneRest;
        UIUtility.SetButtonEnabled(_evolveSubMinusButton, _evolveSubUseCount > 0);
        UIUtility.SetButtonEnabled(_evolveSubPlusButton, _evolveSubUseCount < stoneRest && _evolveSubUseCount < maxSubUse);

        _evolveMaterials[3].SetCount(_evolveSubUseCount, maxSubUse, _evolveMatSufficientColor, _evolveMatSufficientColor);

        // The rate is the default plus the per-stone bonus times the count, capped at 100 and
        // shown with one decimal. For example, 30 + 5 × 10 gives "80.0%".
        _evolveSuccessRatio.Text = string.Format("{0:0.0}%", Math.Min(100.0f, _evolveSuccessRateDefault + (_evolveSuccessRateAdd * _evolveSubUseCount)));
    }

    /// <summary>
    /// Mirror of refreshEvolveSub for type 4610101. Its headroom starts from 100 minus the default
    /// rate rather than the configured maximum, and it is reduced by what the type 3200000 count
    /// already adds.
    /// </summary>
    private void refreshEvolveSubSpecial()
    {
        int specialStoneRest = PridaRix.JDGameData.GetItemCount(4610101);
        int stoneRest = PridaRix.JDGameData.GetItemCount(3200000);

        // For example, with default 30, add 5 and 10 normal stones, headroom is min(70, 100 - 80)
        // = 20, which allows 4 special stones.
        float MaxAddSummonRatio = 100.0f - _evolveSuccessRateDefault;

        MaxAddSummonRatio = Math.Min(100.0f - (_evolveSuccessRateAdd * _evolveSubUseCount + _evolveSuccessRateDefault), MaxAddSummonRatio);

        int maxSpecialUse = _evolveSuccessRateAdd > 0.0f ? (int)Mathf.Ceil(MaxAddSummonRatio / _evolveSuccessRateAdd) : 0;
        if (MaxAddSummonRatio - (maxSpecialUse * _evolveSuccessRateAdd) > 0.0f)
            maxSpecialUse++;

        if (_evolveSubSpecialUseCount < 0)
            _evolveSubSpecialUseCount = maxSpecialUse;

        if (_evolveSubSpecialUseCount > specialStoneRest)
            _evolveSubSpecialUseCount = specialStoneRest;
        UIUtility.SetButtonEnabled(_evolveSubSpecialMinusButton, _evolveSubSpecialUseCount > 0);
        UIUtility.SetButtonEnabled(_evolveSubSpecialPlusButton, _evolveSubSpecialUseCount < specialStoneRest && _evolveSubSpecialUseCount < maxSpecialUse);

        _evolveMaterials[4].SetCount(_evolveSubSpecialUseCount, maxSpecialUse, _evolveMatSufficientColor, _evolveMatSufficientColor);
        // This label shows only the bonus from special stones, without the default rate. For
        // example, 4 stones at 5 each gives "20.0%".
        _evolveSuccessRatioSpecial.Text = string.Format("{0:0.0}%", Math.Min(100.0f, _evolveSuccessRateAdd * _evolveSubSpecialUseCount));
    }

    private void onEvolveSubMinusButton()
    {
    }

    private void onEvolveSubPlusButton()
    {
    }

    /// <summary>
    /// On press, any running easing for either count is stopped before a new plus-direction easing
    /// starts for the normal count. On release or tap, easing stops. If easing never moved the
    /// count, a single step of one is applied instead.
    /// </summary>
    private void onEvolveSubPlusButtonPress(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                // StopCoroutine by name affects only coroutines started by name, which is how both
                // easing coroutines are started here.
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                StartCoroutine("processEvolveSubCountEasing", true);
                break;

            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                // _tempAddSubCount stays 0 when the hold was too short for the easing to reach
                // even one stone. This is what makes a quick tap still count as a single step.
                if (_tempAddSubCount == 0)
                {
                    addEvolveSubCount(true, 1, getMaxSubCount());
                }
                break;
        }
    }

    private void onEvolveSubMinusButtonPress(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                StartCoroutine("processEvolveSubCountEasing", false);
                break;

            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                if (_tempAddSubCount == 0)
                {
                    addEvolveSubCount(false, 1, getMaxSubCount());
                }
                break;
        }
    }

    /// <summary>
    /// Moves the normal count by delta and clamps it to 0..maxSubCount. Hitting a bound returns
    /// false and skips the refresh and animation, which is how the easing loop knows to stop. A
    /// delta of 0 still refreshes both rows.
    /// </summary>
    private bool addEvolveSubCount(bool isPlus, int delta, int maxSubCount)
    {
        if (isPlus == true)
        {
            _evolveSubUseCount += delta;
            if (_evolveSubUseCount > maxSubCount)
            {
                _evolveSubUseCount = maxSubCount;
                return false;
            }
        }
        else
        {
            _evolveSubUseCount -= delta;
            if (_evolveSubUseCount < 0)
            {
                _evolveSubUseCount = 0;
                return false;
            }
        }

        // Both rows are refreshed because this count reduces the special count's headroom.
        refreshEvolveSub();
        refreshEvolveSubSpecial();

        // The animation plays for any positive step, decreases included.
        if (delta > 0)
            _evolveSubPlusAnim.Play();
        return true;
    }


    /// <summary>
    /// Same press, release and tap handling as for the normal count, but the easing runs on the
    /// special count. Both easings are stopped first, so only one count is ever easing at a time.
    /// </summary>
    private void onEvolveSubSpecialPlusButtonPress(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                StartCoroutine("processEvolveSubSpecialCountEasing", true);
                break;

            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                if (_tempAddSubSpecialCount == 0)
                {
                    addEvolveSubSpecialCount(true, 1, getMaxSubSpecialCount());
                }
                break;
        }
    }

    private void onEvolveSubSpecialMinusButtonPress(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                StartCoroutine("processEvolveSubSpecialCountEasing", false);
                break;

            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                StopCoroutine("processEvolveSubCountEasing");
                StopCoroutine("processEvolveSubSpecialCountEasing");
                if (_tempAddSubSpecialCount == 0)
                {
                    addEvolveSubSpecialCount(false, 1, getMaxSubSpecialCount());
                }
                break;
        }
    }

    /// <summary>
    /// Special-count counterpart of addEvolveSubCount, with the same clamping and false return at 0
    /// or maxSubCount.
    /// </summary>
    private bool addEvolveSubSpecialCount(bool isPlus, int delta, int maxSubCount)
    {
        if (isPlus == true)
        {
            _evolveSubSpecialUseCount += delta;
            if (_evolveSubSpecialUseCount > maxSubCount)
            {
                _evolveSubSpecialUseCount = maxSubCount;
                return false;
            }
        }
        else
        {
            _evolveSubSpecialUseCount -= delta;
            if (_evolveSubSpecialUseCount < 0)
            {
                _evolveSubSpecialUseCount = 0;
                return false;
            }
        }
        refreshEvolveSubSpecial();
        refreshEvolveSub(); //special이 채우는 것보다 더 쎄게 먹어서 반대로 refresh를 해줘야함

        if (delta > 0)
            _evolveSubSpecialPlusAnim.Play();
        return true;
    }

    /// <summary>
    /// Gives the limit used by taps and easing on the normal count. It uses the same headroom as
    /// refreshEvolveSub without the extra float increment, and caps the result by the owned count
    /// of type 3200000.
    /// </summary>
    private int getMaxSubCount()
    {
        int specialStoneRest = PridaRix.JDGameData.GetItemCount(4610101);
        int stoneRest = PridaRix.JDGameData.GetItemCount(3200000);

        //_evolveSuccessRateAdd          : 환원석 1개당 수치
        //_evolveSubSpecialUseCount      : 신의 환원석 사용 갯수
        //_evolveSuccessRateMax          : 진화 성공 확률 맥스 수치
        //_evolveSuccessRateDefault      : 진화 성공 디폴트 수치 

        float MaxAddSummonRatio = _evolveSuccessRateMax - _evolveSuccessRateDefault;
        MaxAddSummonRatio = Math.Min(100.0f - (_evolveSuccessRateAdd * _evolveSubSpecialUseCount + _evolveSuccessRateDefault), MaxAddSummonRatio);
        // If the per-stone bonus is zero or less the limit is 0, which avoids a division by zero.
        // Negative headroom gives a negative limit.
        int maxSpecialUse = _evolveSuccessRateAdd > 0.0f ? (int)Mathf.Ceil(MaxAddSummonRatio / _evolveSuccessRateAdd) : 0;
        //둘 중 적은 갯수를 선택해서 최대 사용 갯수 선정
        maxSpecialUse = Math.Min(maxSpecialUse, stoneRest);

        return maxSpecialUse;
    }

    /// <summary>
    /// Limit for the special count, computed the same way as in refreshEvolveSubSpecial and capped
    /// by the owned count of type 4610101.
    /// </summary>
    private int getMaxSubSpecialCount()
    {
        int specialStoneRest = PridaRix.JDGameData.GetItemCount(3200000); //환원석
        int stoneRest = PridaRix.JDGameData.GetItemCount(4610101);      //신의 환원석

        //_evolveSuccessRateAdd          : 환원석 1개당 수치
        //_evolveSubUseCount             : 환원석 사용 갯수
        //_evolveSuccessRateMax          : 진화 성공 확률 맥스 수치
        //_evolveSuccessRateDefault      : 진화 성공 디폴트 수치 

        float MaxAddSummonRatio = 100.0f - _evolveSuccessRateDefault;

        MaxAddSummonRatio = Math.Min(100.0f - (_evolveSuccessRateAdd * _evolveSubUseCount + _evolveSuccessRateDefault), MaxAddSummonRatio);

        int maxSpecialUse = _evolveSuccessRateAdd > 0.0f ? (int)Mathf.Ceil(MaxAddSummonRatio / _evolveSuccessRateAdd) : 0;
        //maxSpecialUse가 성공 최대치-특수환원석에 수치만큼 달성할 특수환원석 사용갯수, stoneRest가 당장 소요 가능한 환원석갯수
        //둘 중 적은 갯수를 선택해서 최대 사용 갯수 선정
        maxSpecialUse = Math.Min(maxSpecialUse, stoneRest);

        return maxSpecialUse;
    }

    /// <summary>
    /// Fills instant-evolve slot "Mat{index+1}" with an item cost. For example, index 0 targets
    /// "Mat1". It returns the cash price shown in the slot, or 0 when the slot is hidden.
    /// </summary>
    private int SetEnvolveInstantMaterialUI(int index, uint type, int require_count)
    {
        TorchItemDef.ItemData item = PridaRix.JDItemTable.GetItemData(type);

        // 이순금 동전
        // 칠성급 아이템
        // 이순금 보석 

        Transform transParent = _evolveInstantMaterialContent.transform;

        Transform transTarget = UnityExpand.FindChildWithHided(transParent, "Mat" + (index + 1));
         
        // A missing item definition or a zero requirement hides the slot and adds nothing to the
        // price.
        if (item == null || require_count == 0)
        {
            transTarget.gameObject.SetActive(false);
            return 0;
        }

        transTarget.gameObject.SetActive(true);

        Transform transIconPlaceholder = transTarget.Find("IconPlaceholder");
        transIconPlaceholder.gameObject.SetActive(true);

        SpriteText textDesc = UnityExpand.GetComponentInCache<SpriteText>(transTarget.Find("desc"), true);

        Transform transGemIcon = transTarget.Find("gem");

        Transform transGoldIcon = transTarget.Find("gold");
        transGoldIcon.gameObject.SetActive(false);
        
        SpriteText textCount = UnityExpand.GetComponentInCache<SpriteText>(transTarget.Find("gem_count"), true);

        CreateAndPlaceInvenIcon(transIconPlaceholder, item, TorchItemDef.ItemIconType.IconType_Inven);

        // 이순금 동전 (8개) (상점구매 비용)
        textDesc.Text = string.Format(TorchStringTable.Instance.GetString("modify_dialog_evolve_instant_material"), TorchColorTag.PrefixedColorItemNameOnly(item), require_count, string.Empty);

        // The price comes from the shared ratio lookup, using the price_ratio_table field.
        int count = InstantEvolveMaterialCashPrice(type, require_count, price_ratio_table);
        textCount.Text = count.ToString();

        return count;
    }

    /// <summary>
    /// Same slot layout as the material version, but for a gold requirement. The item icon is
    /// hidden and the gold icon is shown instead.
    /// </summary>
    private int SetEnvolveInstantMoneylUI(int index, int require_count)
    {
        Transform transParent = _evolveInstantMaterialContent.transform;

        Transform transTarget = UnityExpand.FindChildWithHided(transParent, "Mat" + (index + 1));
         
        if (require_count == 0)
        {
            transTarget.gameObject.SetActive(false);
            return 0;
        }

        transTarget.gameObject.SetActive(true);

        Transform transIconPlaceholder = transTarget.Find("IconPlaceholder");
        transIconPlaceholder.gameObject.SetActive(false);

        Transform transGemIcon = transTarget.Find("gem");

        Transform transGoldIcon = transTarget.Find("gold");
        transGoldIcon.gameObject.SetActive(true);

        SpriteText textDesc = UnityExpand.GetComponentInCache<SpriteText>(transTarget.Find("desc"), true);
        SpriteText textCount = UnityExpand.GetComponentInCache<SpriteText>(transTarget.Find("gem_count"), true);

        // 이순금 동전 (8개) (상점구매 비용)
        textDesc.Text = string.Format(TorchStringTable.Instance.GetString("modify_dialog_evolve_instant_gold"), require_count, string.Empty);

        // Gold is priced through the same ratio lookup, as item type 900005.
        int count = InstantEvolveMaterialCashPrice(900005, require_count, price_ratio_table);
        textCount.Text = count.ToString();

        return count;
    }

    /// <summary>
    /// While a plus or minus button is held, this moves the normal count along an ease-in curve, so
    /// it starts slowly and speeds up. The curve reaches the full limit after about three seconds.
    /// </summary>
    IEnumerator processEvolveSubCountEasing(bool isPlus)
    {
        _tempAddSubCount = 0;
        int maxSubCount = getMaxSubCount();
        int oldAddVal = 0;

        float ratio = 0.0f;
        while (true)
        {
            // Dividing the frame time by 3 makes the ratio climb from 0 to 1 over three seconds,
            // whatever the frame rate.
            ratio += Time.deltaTime / 3.0f;

            float val = TorchEaseFunctions.easeInQuad(0.0f, 1.0f, ratio);
            // The target is the eased fraction of the limit, rounded to the nearest stone. For
            // example, a limit of 20 at an eased value of 0.25 gives 5.
            _tempAddSubCount = (int)(val * maxSubCount + 0.5f);

            // Only the change since the last frame is applied. If the previous target was 3 and
            // the new one is 5, delta is 2, so the total applied tracks the target. The loop ends
            // when a bound is hit, or when a release stops it by name.
            if (addEvolveSubCount(isPlus, _tempAddSubCount - oldAddVal, maxSubCount) == false)
                break;
            oldAddVal = _tempAddSubCount;
            yield return null;
        }
    }

    /// <summary>
    /// Same easing as processEvolveSubCountEasing, applied to the special count and its own limit.
    /// The limit is read once when the hold begins.
    /// </summary>
    IEnumerator processEvolveSubSpecialCountEasing(bool isPlus)
    {
        _tempAddSubSpecialCount = 0;
        int maxSubCount = getMaxSubSpecialCount();
        int oldAddVal = 0;

        float ratio = 0.0f;
        while (true)
        {
            ratio += Time.deltaTime / 3.0f;

            float val = TorchEaseFunctions.easeInQuad(0.0f, 1.0f, ratio);
            _tempAddSubSpecialCount = (int)(val * maxSubCount + 0.5f);

            if (addEvolveSubSpecialCount(isPlus, _tempAddSubSpecialCount - oldAddVal, maxSubCount) == false)
                break;
            oldAddVal = _tempAddSubSpecialCount;
            yield return null;
        }
    }

    /// <summary>
    /// Converts a required amount into a cash price by multiplying it by a ratio and rounding up.
    /// The passed table takes precedence, then the built-in cases apply, and any other type keeps a
    /// ratio of 1.
    /// </summary>
    public static int InstantEvolveMaterialCashPrice(uint item_type, int count, Dictionary<uint, double> price_ratio_table)
    {
        double ratio = 1.0f;

        // An entry in the table overrides the built-in ratio for the same type.
        if (price_ratio_table.ContainsKey(item_type) == true)
        {
            ratio = price_ratio_table[item_type];
        }
        else
        {
            switch (item_type)
            {
                case 3010000:
                    ratio = 0.1f;
                    break;
                case 3020000:
                    ratio = 1;
                    break;
                case 3030000:
                    ratio = 20;
                    break;
                case 3040000:
                    ratio = 100;
                    break;
                case 3050000:
                    ratio = 1000;
                    break;
                case 900005:
                    ratio = 0.001f;
                    break;
                case 3100000:
                    ratio = 10;
                    break;
            }
        }

        // Rounding up means any fractional cost is charged as a whole unit. For example, a ratio
        // of 0.1 with count 25 gives 3, and a ratio of 0.001 with 12500 gold gives 13. A count of
        // 0 gives 0.
        return (int)Math.Ceiling(ratio * count);
    }

    /// <summary>
    /// Clicks are ignored while an evolve request is pending. Items that cannot be enchanted but
    /// can be evolved go to the evolve flow instead. Items that can do neither do nothing.
    /// </summary>
    private void OnButtonEnchant()
    {
        if (_inTransaction)
        {
            return;
        }
        if (_selectedInvenPanel != null)
        {
            ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
            TorchItemDef.ItemData itemData = _selectedInvenPanel.ItemData;
            if (itemData.IsEnchantable(itemInfo) == false)
            {
                bool evolvable = itemData.IsEvolvable(itemInfo);
                if (evolvable)
                {
                    StartCoroutine(processGetEvolveItemInfo(itemInfo));
                }
                return;
            }

            ModifyController.ShowEnchant(itemInfo.iid);
        }
    }

    /// <summary>
    /// Opens the option dialog on the normal tab, without the "new" marker.
    /// </summary>
    private void OnButtonOption()
    {
        cur_option_change_type = OPTION_CHANGE_TYPE.noraml;

        onButtonOptionImpl(false);
    }

    /// <summary>
    /// Starts an option change straight away unless some option carries a jewel with a real icon
    /// category. In that case a warning must be confirmed first.
    /// </summary>
    void startChangeOption(ItemInfo itemInfo, bool useGem)
    {
        bool hasJewel = false;

        foreach (ItemOption itemOption in itemInfo.options)
        {
            // Options with index 34 or no jewel type are skipped, so they never trigger the
            // warning.
            if (itemOption.index == 34 || itemOption.jewelItemType == 0)
            {
                // 추가옵션 기타효과
                continue;
            }

            TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemOption.jewelItemType);
            if (UIConst.Menu.GetJewelCategoryToIcon(itemData.category) == UIConst.Menu.JewelIcon.ICON_BLANK)
                continue;
            hasJewel = true;
            break;
        }

        if (hasJewel == true)
        {

            // The default callback runs for whichever button was pressed. The change starts only
            // on the YES result.
            confirmYesNo("inven_option", "inven_option_warning", 0, (db) =>
            {
                string result = db.Result;

                DialogBackground.DEFAULT_CALLBACK(db);

                if (result.Equals("DIALOG_BACKGROUND_YES") == true)
                {
                    StartCoroutine(processChangeOption(itemInfo, useGem));
                }
                return;
            });
        }
        else
        {
            StartCoroutine(processChangeOption(itemInfo, useGem));
        }
    }

    /// <summary>
    /// Hides both dialog roots first, then shows the one for the current type. The normal and
    /// unique types share the default root.
    /// </summary>
    private void UiInit()
    {
        UnityExpand.FindChildWithHided(_optionDialogContent.transform, "set_upgrade_root").gameObject.SetActive(false);
        UnityExpand.FindChildWithHided(_optionDialogContent.transform, "default_option_change").gameObject.SetActive(false);

        switch(cur_option_change_type)
        {
            case OPTION_CHANGE_TYPE.noraml:
                UnityExpand.FindChildWithHided(_optionDialogContent.transform,"default_option_change").gameObject.SetActive(true);
                break;
            case OPTION_CHANGE_TYPE.unique_option:
                UnityExpand.FindChildWithHided(_optionDialogContent.transform, "default_option_change").gameObject.SetActive(true);
                break;
            case OPTION_CHANGE_TYPE.set_upgrade:
                UnityExpand.FindChildWithHided(_optionDialogContent.transform, "set_upgrade_root").gameObject.SetActive(true);
                break;
        }
    }
    /// <summary>
    /// Opens or refreshes the option dialog for the selected item. It sets the state of the
    /// set-upgrade and ancient tabs, then starts the info coroutine for the current change type.
    /// Items that cannot be equipped, or that are below Epic grade, are ignored.
    /// </summary>
    private void onButtonOptionImpl(bool setNew)
    {
        // The dialog has to exist before the tab lookups below go through _optionDialogContent.
        CheckDialogInstancing();

        if (_selectedInvenPanel != null)
        {
            ItemInfo itemInfo = _selectedInvenPanel.ItemInfo;
            TorchItemDef.ItemData itemData = _selectedInvenPanel.ItemData;
            if (itemData.IsEquipable() == false || itemData.grade < TorchItemDef.EquipGrade.Epic)
                return;

            _optionNewNoti.SetActive(setNew);

            StopCoroutine(processChangeOptionInfo(itemInfo));
            StopCoroutine(processChangeUniqueOptionInfo(itemInfo));
            StopCoroutine(processChangeSetUpgradeOptionInfo(itemInfo));

            // Set items below sub grade 3 get an active set-upgrade tab. Sub grade 3 or higher
            // disables the tab fully. Non-set items below sub grade 3 keep the tab visible but
            // disabled.
            if (itemData.setId > 0 && itemData.subGrade < 3)
                UIUtility.SetButtonEnabled(UnityExpand.GetComponentInCache<TileButtonHandler>(UnityExpand.FindChildWithHided(_optionDialogContent.transform, "set_upgrade_tab"), true), true);
            else if(itemData.subGrade >= 3)
            {
                UIUtility.SetButtonEnabled(UnityExpand.GetComponentInCache<TileButtonHandler>(UnityExpand.FindChildWithHided(_optionDialogContent.transform, "set_upgrade_tab"), true), false);
            }
            else
            {
                UIUtility.SetButtonEnabledOnlyDisplay(UnityExpand.GetComponentInCache<TileButtonHandler>(UnityExpand.FindChildWithHided(_optionDialogContent.transform, "set_upgrade_tab"), true), false);
            }


            //고대 등급 스킵
            if ((int)itemData.grade <= (int)TorchItemDef.EquipGrade.Ancient)
            {
                // The grade enum is compared as an int, so every grade at or below Ancient only
                // shows the tab as disabled.
                UIUtility.SetButtonEnabledOnlyDisplay(UnityExpand.GetComponentInCache<TileButtonHandler>(UnityExpand.FindChildWithHided(_optionDialogContent.transform, "ancient_option_tab"), true), false);
            }
            else
            {
                UIUtility.SetButtonEnabled(UnityExpand.GetComponentInCache<TileButtonHandler>(UnityExpand.FindChildWithHided(_optionDialogContent.transform, "ancient_option_tab"), true), true);
            }


            // Exactly one info coroutine is started, chosen by the current change type.
            switch (cur_option_change_type)
            {
                case OPTION_CHANGE_TYPE.noraml:
                    StartCoroutine(processChangeOptionInfo(itemInfo));
                    break;
                case OPTION_CHANGE_TYPE.unique_option:
                    StartCoroutine(processChangeUniqueOptionInfo(itemInfo));
                    break;
                case OPTION_CHANGE_TYPE.set_upgrade:
                    StartCoroutine(processChangeSetUpgradeOptionInfo(itemInfo));
                    break;
            }
        }
    }

    /// <summary>
    /// Switching to the normal tab reopens the dialog with the "new" marker shown. Clicking the tab
    /// that is already active does nothing.
    /// </summary>
    private void normal_option_tap_click()
    {
        if (cur_option_change_type == OPTION_CHANGE_TYPE.noraml)
            return;

        cur_option_change_type = OPTION_CHANGE_TYPE.noraml;
        onButtonOptionImpl(true);
    }

    /// <summary>
    /// Creates the option dialog and its result panel from their prefabs, parents both to this
    /// object at the local origin, runs their init methods, and leaves them inactive. The check is
    /// on _optionDialogContent, so the instancing repeats on each call until that field holds a
    /// value.
    /// </summary>
    private void CheckDialogInstancing()
    {
        if (_optionDialogContent == null)
        {
            GameObject obj = GameObject.Instantiate(_optionDialogContentPrefab) as GameObject;
            GameObject ObjectResult = GameObject.Instantiate(_optionResultContentPrefab) as GameObject;
            obj.transform.parent = transform;
            obj.transform.localPosition = Vector3.zero;

            ObjectResult.transform.parent = transform;
            ObjectResult.transform.localPosition = Vector3.zero;

            ChangeOptionUIInit(obj, ObjectResult);
            SetUpgradeUIInit(obj);

            obj.SetActive(false);
            ObjectResult.SetActive(false);
        }
    }
}
