/*
 * Runs a bottom-menu screen for one target item in two modes: enchanting, where other inventory
 * items and an adjustable sol count are fed in for experience, and jewel socketing, where jewels
 * are equipped into option slots or removed. ShowEnchant and ShowJewel push the menu and call
 * setMode, which stores the item id and calls refreshModify; that runs the chosen mode's chain of
 * visuals, one-time strings, header, inventory list and buttons. Inventory items are filtered and
 * sorted into _sortedInven and laid out two per row in pooled list containers. Selections
 * recompute costs and a predicted experience total that Update animates on a layered gauge.
 * Confirm dialogs held in _tempDB start request coroutines that write the answer into the local
 * game data and redraw, with _inTransaction and _tempDB blocking overlapping input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia.Common;
using obritia.Game;
using obritia.Shop;
using UnityEngine;

/// <summary>
/// Holds one target item (_iid, _itemInfo, _itemData) and a current _mode. Most public fields are
/// UI references assigned in the scene. State such as _tempDB, _inTransaction, the selections and
/// the sorted inventory is shared by both modes, so switching modes clears selections and closes
/// any open dialog.
/// </summary>
public class ModifyController : BottomMenuController {
    /// <summary>
    /// Selects which panel is live; refreshModify, the tab handlers, the sort button and the input
    /// guards all branch on it.
    /// </summary>
    public enum ModifyMode {
        MODE_JEWEL,
        MODE_ENCHANT,
    }
    /// <summary>
    /// Length in seconds of one experience-gauge tween run by EnchantAniUpdate.
    /// </summary>
    private const   float      _enchantAnimDuration       = 1f;
    /// <summary>
    /// Option index marking an open, empty socket: refreshEnchantPanel gives it icon tile 0 and
    /// refreshJewelPanel opens the socket with OpenEmpty instead of OpenEquipped.
    /// </summary>
    private const   uint       AWAKEN_SLOT_OPTION_INDEX   = 34;

    public                  SpriteText     _jewelEnchantText;
    public                  AutoSimpleSprite _jewelEnchantIcon;
    /// <summary>
    /// Extra units added to an enchant. Each unit adds 200 experience through GetSolExp and appears
    /// as a gem amount in the confirm dialogs. It is kept between 0 and the GetEnchantMaximumGem
    /// result, sent with every enchant request, and reset to 0 after a successful enchant and on
    /// every inventory reload.
    /// </summary>
    public int sol_enchant_count = 0;

    /// <summary>
    /// Objects shown only in enchant mode; showEnchant and showJewel toggle this array against
    /// _jewelVisibles.
    /// </summary>
    public                  GameObject[]   _enchantVisibles;
    public                  SpriteText     _enchantNameText;
    public                  SpriteText     _enchantLevelText;
    public                  SpriteText     _enchantEnchantText;
    public                  AutoSimpleSprite _enchantEnchantIcon;
    public                  AutoSimpleSprite _enchantGradeBG;
    public                  Transform      _enchantIconPlaceholder;
    /// <summary>
    /// One icon per option that is an open socket or holds a jewel; refreshEnchantPanel indexes it
    /// up to _jewelSlotButtons.Length, so it needs at least that many entries.
    /// </summary>
    public                  AutoSimpleSprite[] _enchantSlotIcons;
    /// <summary>
    /// Three stacked gauge layers plus a blink overlay: the middle layer marks stored experience,
    /// the bottom layer shows gained or completed experience, and the top layer shows progress
    /// inside a newly reached level.
    /// </summary>
    public                  SpriteRoot     _enchantGaugeBottom;
    public                  SpriteRoot     _enchantGaugeMiddle;
    public                  SpriteRoot     _enchantGaugeTop;
    public                  SpriteRoot     _enchantGaugeBlink;
    /// <summary>
    /// Full gauge width in UI units; applyGaugeWidth multiplies it by a 0..1 fraction.
    /// </summary>
    public                  float          _enchantGaugeWidth;
    public                  SpriteText     _enchantExpValue;
    public                  SpriteText     _enchantEnchantTitle;
    public                  SpriteText     _enchantEnchantValue;
    public                  SpriteText     _enchantMaxTitle;
    public                  SpriteText     _enchantMaxValue;
    public                  SpriteText     _enchantMinTitle;
    public                  SpriteText     _enchantMinValue;
    public                  SpriteText     _jewelEnchantDesc;
    /// <summary>
    /// Colours cycled per level crossed in the gauge: index 0 for the current level, index 1 for
    /// the next, and further levels wrap modulo the array length.
    /// </summary>
    public                  Color[]        _enchantGaugeColor;
    public                  TileButtonHandler _enchantGoldButton;
    public                  SpriteText     _enchantGoldPriceText;
    public                  TileButtonHandler _enchantGemButton;
    public                  TileButtonHandler _enchantMaxButton;
    public                  SpriteText     _enchantGemPriceText;
    public                  SpriteText     _enchantMaximumGemPriceText;
    public                  GameObject     _enchantNormalDialogContent;
    public                  SpriteText     _enchantNormalDialogContentText;
    public                  SpriteText     _enchantNormalDialogContentValue;
    public                  SpriteText     _enchantNormalDialogContentDesc;
    public                  TileButtonHandler _enchantNormalDialogDailyCheckButton;
    public                  AutoSimpleSprite _enchantNormalDialogDailyCheck;
    public                  GameObject     _enchantSpecialDialogContent;
    public                  SpriteText     _enchantSpecialDialogContentText;
    public                  SpriteText     _enchantSpecialDialogContentValue;
    public                  SpriteText     _enchantSpecialDialogContentDesc;
    /// <summary>
    /// Set by initializeEnchant so the enchant title strings are written once per controller.
    /// </summary>
    private                 bool           _initializedEnchant                   = false;
    public                  GameObject     _enchantMaxDialogContent;
    public                  SpriteText     _enchantMaxDialogContentText;
    public                  SpriteText     _enchantMaxDialogContentValue;
    public                  SpriteText     _enchantMaxDialogContentDesc;
    /// <summary>
    /// Totals from the last refreshButtonsForEnchant: the gold cost of checked materials, the gem
    /// price derived from that gold, and the gem price of the max-level option. The confirm dialogs
    /// and processEnchant read these, so they are only current after a button refresh.
    /// </summary>
    private                 uint           _accumEnchantGold;
    private                 uint           _accumEnchantGem;
    private                 uint           _accumEnchantMaximunGem;
    /// <summary>
    /// Instance ids of checked materials, cleared and rebuilt by getEnchantGoldNGem on every button
    /// refresh and handed to processEnchant as the list to consume.
    /// </summary>
    private                 List<ulong>    _enchantMaterials                     = new List<ulong>();
    /// <summary>
    /// True when any checked material is EPIC, LEGEND or ANCIENT grade; OnButtonEnchant then asks
    /// for confirmation before normal and gem enchants.
    /// </summary>
    private                 bool           _enchantMaterialsWithEpic;
    /// <summary>
    /// Tween state in experience units: the value when the tween started, the value drawn this
    /// frame, and the target set by triggerEnchantAnim. The target also bounds the sol count
    /// through GetEnchantMaximumGem.
    /// </summary>
    private                 float          _enchantAnimStartVal;
    private                 float          _enchantAnimCurrVal;
    private                 float          _enchantAnimEndVal;
    /// <summary>
    /// Starts past the duration so EnchantAniUpdate draws nothing until triggerEnchantAnim sets the
    /// clock to 0.
    /// </summary>
    private                 float          _enchantAnimCurrTime                  = _enchantAnimDuration + 0.1f;
    /// <summary>
    /// Enchant-mode sort order; SortInchant flips it between experience descending and ascending.
    /// </summary>
    private                 SortInvenType  _sortEnchantType                     = SortInvenType.SORT_EXP_DESC;
    /// <summary>
    /// True when the predicted level, counting materials and sol experience, reaches
    /// maxEnchantLevel; it blocks checking more materials and refuses the max-level enchant.
    /// </summary>
    private                 bool           _isMaxEnchantLevel                    = false;
    // soulanchant begin --------------------
    InvenItemListItemContainer sol_enchant_list_item;
    // soulanchant end -----------------------

    public static void ShowEnchant(ulong iid) {
        // Pushes the modify menu onto the top-menu stack; the callback receives the controller and
        // switches it to enchant mode for this item id, which runs the full enchant refresh.
        TopMenuController.PushBottomMenu<ModifyController>("Menu_Modify", "UISTACK_MODIFY",
                                                           ctrl =>
                                                           {
                                                               ctrl.setMode(ModifyMode.MODE_ENCHANT, iid);
                                                           });
    }

    //
    // Animation
    //
    public                  EZScreenPlacement _anchorLeft;
    /// <summary>
    /// Screen-edge anchors: showCommon measures usable width from their offsets and the show and
    /// hide animations use their distance as screen width.
    /// </summary>
    public                  EZScreenPlacement _anchorRight;
    /// <summary>
    /// Panels moved by processShowAnimation and processHideAnimation; initAnimation returns both to
    /// local x = 0.
    /// </summary>
    public                  GameObject     _bottomLeftPanel;
    public                  GameObject     _bottomRightPanel;

    /// <summary>
    /// Restarts the tween from whatever value is drawn now toward endExp, so a new selection during
    /// a tween continues from the current bar instead of jumping back.
    /// </summary>
    private void triggerEnchantAnim(float endExp) {
        _enchantAnimCurrTime  = 0f;
        _enchantAnimStartVal  = _enchantAnimCurrVal;
        _enchantAnimEndVal    = endExp;
    }
    /// <summary>
    /// Draws the enchant gauge each frame while a tween is running: eases the drawn experience,
    /// converts it to an enchant level through ItemEnchantTable, then picks one of three layouts
    /// depending on whether that level is the item's current level, the next one, or further.
    /// </summary>
    private void EnchantAniUpdate() {
        // Runs only in enchant mode with a loaded item and while the clock is below the duration;
        // the frame that passes the duration pins the final value, after which the gauge stays as
        // drawn.
        if (_mode == ModifyMode.MODE_ENCHANT && _itemInfo != null && _itemData != null && _enchantAnimCurrTime < _enchantAnimDuration) {
            // QuarticOut easing moves quickly at first and settles on the target.
            EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuarticOut);
            ItemEnchantTable         eet = ItemEnchantTable.Instance;

            _enchantAnimCurrTime += Time.deltaTime;
            if (_enchantAnimCurrTime < _enchantAnimDuration) {
                // The interpolator takes time, start, change and duration; the change adds
                // GetSolExp on top of the material target. Example: start 100, target 300 and 2
                // sol units give a change of 300 + 400 - 100 = 600, ending at 700.
                _enchantAnimCurrVal = posAnimInterp((float) _enchantAnimCurrTime, _enchantAnimStartVal, _enchantAnimEndVal + GetSolExp() - _enchantAnimStartVal, _enchantAnimDuration);
            } else {
                // 일정 값 이상(재료만 먹었을 때 MAX Exp가 된다던지...)에서 가져오기 방지
                _enchantAnimCurrVal = Mathf.Min(_itemInfo.maxExp, _enchantAnimEndVal + GetSolExp());
            }

            // Rounds the drawn value to the nearest whole point before the level lookup, e.g.
            // 249.6 becomes 250.
            uint currExp        = (uint)(_enchantAnimCurrVal + 0.5f);
            uint enchantLevel   = eet.GetEnchantLevel(_itemData, _itemInfo.itemLevel, currExp);
            uint currMinExp     = eet.GetMinExp(_itemData, _itemInfo.itemLevel, enchantLevel);
            uint nextMinExp     = 0;
            // The top level has no next threshold, so the display steps back one level and shows
            // it full: both currExp and nextMinExp become the top level's minimum and currMinExp
            // becomes the previous level's minimum.
            if (enchantLevel == _itemInfo.maxEnchantLevel) {
                enchantLevel --;
                currExp     = currMinExp;
                nextMinExp  = currMinExp;
                currMinExp  = eet.GetMinExp(_itemData, _itemInfo.itemLevel, enchantLevel);
            } else {
                nextMinExp  = eet.GetMinExp(_itemData, _itemInfo.itemLevel, enchantLevel + 1);
            }

            // Span of the displayed level, used as the fraction denominator; e.g. thresholds 1000
            // and 1500 with 1250 drawn give a span of 500 and expPct 0.5.
            uint expRange       = nextMinExp - currMinExp;
            float expPct        = (_enchantAnimCurrVal - currMinExp) / expRange;

            // Progress inside the displayed level; the example above shows "250/500".
            _enchantExpValue.Text = String.Format("{0}/{1}", (int) (_enchantAnimCurrVal - currMinExp + 0.5f), nextMinExp - currMinExp);

            // Still on the item's current level: the middle layer shows stored experience, and
            // once the drawn value passes it the bottom layer and blink extend to show the gain.
            // The top layer is not needed.
            if (enchantLevel == _itemInfo.enchantLevel) {
                _enchantGaugeMiddle.Color = _enchantGaugeColor[0];
                // Drawn value at or below stored experience: only the middle layer is shown, at
                // the drawn fraction, with bottom and blink hidden.
                if (_enchantAnimCurrVal <= _itemInfo.exp) {
                    _enchantGaugeBottom.gameObject.SetActive(false);
                    applyGaugeWidth(_enchantGaugeMiddle, expPct);
                    _enchantGaugeBlink.gameObject.SetActive(false);
                } else {
                    _enchantGaugeBottom.Color = _enchantGaugeColor[0];
                    // Middle stays at stored experience while the bottom layer and blink follow
                    // the drawn value.
                    applyGaugeWidth(_enchantGaugeMiddle, (float)(_itemInfo.exp - currMinExp) / expRange);
                    matchBlinkWidth(_enchantGaugeBottom, expPct);
                }
                _enchantGaugeTop.gameObject.SetActive(false);
            } else if (enchantLevel == (_itemInfo.enchantLevel + 1)) {
                uint    prevMinExp  = eet.GetMinExp(_itemData, _itemInfo.itemLevel, _itemInfo.enchantLevel);
                // Stored experience as a fraction of the previous level's span; e.g. thresholds
                // 1000 to 1500 with 1250 stored give 0.5.
                float   originPct   = (float)(_itemInfo.exp - prevMinExp) / (currMinExp - prevMinExp);
                _enchantGaugeBottom.Color = _enchantGaugeColor[0];
                applyGaugeWidth(_enchantGaugeBottom, 1f);
                // While new-level progress is below that fraction the middle marker is hidden;
                // otherwise it stays at originPct in the first colour.
                if (expPct < originPct) {       // Gauge가 줄어들 때
                    _enchantGaugeMiddle.gameObject.SetActive(false);
                } else {
                    _enchantGaugeMiddle.Color = _enchantGaugeColor[0];
                    applyGaugeWidth(_enchantGaugeMiddle, originPct);
                }
                _enchantGaugeTop.Color = _enchantGaugeColor[1];
                matchBlinkWidth(_enchantGaugeTop, expPct);
            } else {
                // Two or more levels up: colours cycle by levels gained, bottom in the previous
                // colour and full, top in the current colour. Example: 4 colours and 5 levels
                // gained give index 1 for the top and (1 + 4 - 1) % 4 = 0 for the bottom.
                int     arraySize       = _enchantGaugeColor.Length;
                long    currLevelInArr  = (enchantLevel - _itemInfo.enchantLevel) % arraySize;

                _enchantGaugeBottom.Color = _enchantGaugeColor[(currLevelInArr + arraySize - 1) % arraySize];
                applyGaugeWidth(_enchantGaugeBottom, 1f);
                _enchantGaugeMiddle.gameObject.SetActive(false);
                _enchantGaugeTop.Color = _enchantGaugeColor[currLevelInArr];
                matchBlinkWidth(_enchantGaugeTop, expPct);
            }
        }
    }

    /// <summary>
    /// Enchant refresh chain. Order matters: refreshEnchantPanel loads _itemInfo and _itemData,
    /// which the inventory reload and button refresh read, and fromInit true lets the button
    /// refresh seed the drawn gauge value when nothing is checked.
    /// </summary>
    private void RefreshEnchantModify() {
        showEnchant();
        initializeEnchant();
        refreshEnchantPanel(false);
        reloadInvenForEnchant();
        refreshButtonsForEnchant(true);
    }

    /// <summary>
    /// Switches visible objects and tab buttons to enchant mode; the active tab's button is
    /// disabled. 396 is the offset showCommon subtracts from the description width.
    /// </summary>
    private void showEnchant() {
        foreach (GameObject go in _jewelVisibles) {
            go.SetActive(false);
        }
        foreach (GameObject go in _enchantVisibles) {
            go.SetActive(true);
        }
        showCommon(396f);

        _infoDescText.Text = TorchStringTable.Instance.GetString("modify_enchant_info_desc");

        UIUtility.SetButtonEnabled(_enchantTabButton, false);
        UIUtility.SetButtonEnabled(_jewelTabButton, true);
    }

    /// <summary>
    /// One-time string setup; initializeCommon runs first so the shared tab captions are also set.
    /// </summary>
    private void initializeEnchant() {
        if (_initializedEnchant) {
            return;
        }

        initializeCommon();
        TorchStringTable stringTable = TorchStringTable.Instance;

        _modifyTitle.Text               = stringTable.GetString("modify_enchant_title");
        _infoTitleText.Text             = stringTable.GetString("modify_enchant_info_title");
        _infoDescText.Text              = stringTable.GetString("modify_enchant_info_desc");
        _jewelEnchantDesc.Text          = stringTable.GetString("modify_enchant_jewel_desc");

        _initializedEnchant = true;
    }

    /// <summary>
    /// Sends one enchant request and applies the answer. It snapshots the item, blocks input with
    /// _inTransaction and a spinner during the call, and leaves for the character scene on socket
    /// error or timeout. On success it writes the new values into the stored item, removes consumed
    /// materials, updates currency, redraws, waits for the effect and then shows the result
    /// messages.
    /// </summary>
    private IEnumerator processEnchant(ulong iid, ENCHANT_TYPE type, uint cost, List<ulong> materials) {
        // Deep copy taken before the request so the detail dialog can compare the values from
        // before the enchant with the refreshed _itemInfo.
        ItemInfo _prevItemInfo = UIUtility.DeepCopy(_itemInfo) as ItemInfo;

        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        // Automatic reconnection is turned off for this call; the error branch below still reacts
        // to _reconnected.
        rpc.AutoReconnect = false;
        // The boolean argument is true only for gem enchants; the sol count goes with every type,
        // and cost is whichever total the caller passed.
        yield return StartCoroutine(Network.Instance.RPC_EnchantItemReq(rpc, iid, type == ENCHANT_TYPE.gem, (uint)sol_enchant_count, cost, materials));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        // Transport failures end the coroutine after routing back to the character scene; any
        // other RPC state falls through to decode the answer.
        switch (rpc._errorCode) {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.FAILED_GENERIC, SceneManager.Instance.moveToCharScene);
                yield break;
        }

        EnchantItemAns ans = Network.Instance.Deserialize<EnchantItemAns>(rpc._ans);
        if (ans.errorCode == ErrorCode.NO_ERROR) {
            // Normal and gem enchants consume the listed materials, so each is removed from the
            // character's items; a max-level enchant only clears the material list.
            if (type != ENCHANT_TYPE.max_level) {
                foreach (ulong miid in materials) {
                    JDGameData.RemoveSelCharItem(miid);
                }
            } else {
                _enchantMaterials.Clear();
            }
            // Copies the server's enchant level, experience, min and max values and evolvable flag
            // into the stored item; an equipped item then needs a full stat recalculation.
            ItemInfo itemInfo = JDGameData.GetSelCharItem(iid);
            itemInfo.enchantLevel   = ans.enchantLevel;
            itemInfo.exp            = ans.exp;
            itemInfo.minVal         = ans.minVal;
            itemInfo.maxVal         = ans.maxVal;
            itemInfo.evolvable      = ans.evolvable;

            if (itemInfo.status == ItemStatus.ITEM_STATUS_EQUIPPED) {
                JDGameData.RecalculateAllStats();
            }
            // Each balance is replaced from the answer only when that currency was charged.
            if (ans.cost != 0) {
                JDGameData.Gold = ans.rest;
            }
            if (ans.costGem != 0) {
                JDGameData.Gem = ans.restGem;
            }
            // The sol count was spent by the request and resets before the redraw reads it.
            sol_enchant_count = 0;

            TopMenuController.UpdateStat();

            // Redraw order: mark the main inventory stale, reload the header with a forced lookup,
            // rebuild the list without the consumed items, then recompute buttons, costs and the
            // gauge target.
            InventoryController.MarkInvenForReload();
            refreshEnchantPanel(true);
            reloadInvenForEnchant();
            refreshButtonsForEnchant();
            // The effect runs as its own coroutine; this one continues at once into the wait
            // below.
            StartCoroutine(EnchantEffectController.ProcessShow()); // 파티클 효과 추가

            while(EnchantEffectController.CurrentEffectIsStop()) // 연출이 끝나기 전에 팝업 처리 안함.
            {
            	yield return null;
            }
            string key = null;
            // Maps the answer's luck state to a message key; any other state leaves key null, so
            // no notice is queued, but the detail dialog still opens.
            switch (ans.factor.state) {
                case EnchantItemAns.LuckyState.LuckyState_Normal:
                    key = "modify_dialog_enchant_result_normal";
                    break;
                case EnchantItemAns.LuckyState.LuckyState_Lucky:
                    key = "modify_dialog_enchant_result_lucky";
                    break;
                case EnchantItemAns.LuckyState.LuckyState_Jack:
                    key = "modify_dialog_enchant_result_jackpot";
                    break;
            }
            if (key != null) {
                // The message is formatted with the sum of base and added experience percentages,
                // e.g. 100 and 50 give 150.
                NoticeManager.Instance.QueueMessage(
                        String.Format(TorchStringTable.Instance.GetString(key),
                                      ans.factor.baseExpPer + ans.factor.addExpPer),
                        NoticeManager.NoticeType.e_Etc, 2.0f);
            }
            // Opens the result dialog with the pre-request snapshot, the refreshed item, the luck
            // state and the same summed percentage.
            ItemDetailDialogController.ShowDetailForAfterModify(_prevItemInfo, _itemInfo, ans.factor.state, ans.factor.baseExpPer + ans.factor.addExpPer);
        } else {
            // After a reconnect the header and list are reloaded from stored data before the
            // server's error is shown; without one only the error dialog appears.
            if (rpc._reconnected) {
                refreshEnchantPanel(true);
                reloadInvenForEnchant();
                InventoryController.MarkInvenForReload();
            }
            ErrorDialog.ShowCommonError(ans.errorCode);
        }
    }

    //
    // Enchant dialog callback
    //
    private void onEnchantNormalDailyCheckButton() {
        // Toggles the ask-once mark between tiles 0 and 1; the normal dialog's callback treats
        // tile 1 as checked.
        _enchantNormalDialogDailyCheck.TileIndex = _enchantNormalDialogDailyCheck.TileIndex == 1 ? 0 : 1;
    }
    /// <summary>
    /// Checks only gold against the material total, then starts a normal enchant with the current
    /// material list; the sol count travels inside processEnchant.
    /// </summary>
    private void startEnchantGold() {
        if (JDGameData.Gold < _accumEnchantGold) {
            ErrorDialog.ShowNotEnoughGold();
            return;
        }

        StartCoroutine(processEnchant(_itemInfo.iid, ENCHANT_TYPE.normal, _accumEnchantGold, _enchantMaterials));
    }

    //
    // Enchant button callback
    //
    private void showEnchant(ENCHANT_TYPE type) {
        // Builds and shows the confirm dialog for one enchant type. A normal enchant skips the
        // dialog when its daily check is set, and any type skips it while the tutorial runs; both
        // cases go straight to startEnchantGold, which sends a normal enchant.
        if ((UIUtility.GetDailyChecked("modify_enchant_check") && type == ENCHANT_TYPE.normal) || TutorialManager.Instance.IsRunning()) {
            startEnchantGold();
            return;
        }

        TorchStringTable        stringTable = TorchStringTable.Instance;
        // The max-level option is refused when the predicted level already reaches the cap.
        if (type == ENCHANT_TYPE.max_level && _isMaxEnchantLevel) {
            ErrorDialog.ShowCommonError(ErrorCode.MAX_ENCHANT_LEVEL);
            return;
        }

        // The dialog is kept in _tempDB; while it is set the enchant, slot, equip and info
        // handlers ignore input. Each callback clears it.
        _tempDB = DialogBackground.CreateSquareDialogBackground();
        _tempDB._ContentText.Text       = string.Empty;
        _tempDB._ContentWidth           = 700;
        _tempDB._ContentHeight          = 240;

        switch (type) {
            case ENCHANT_TYPE.normal:
                _tempDB._TitleText.Text             = stringTable.GetString("modify_dialog_enchant_normal_title");
                _tempDB._ContentRoot                = _enchantNormalDialogContent;
                // With a sol count the confirm button shows two costs, gold for materials and the
                // sol count as gems, and a margin list is supplied for that layout.
                if (sol_enchant_count > 0) {
                    _tempDB.margin_list                 = new int[2][]
                    {
                        new int[5] { 0, 0, 0, 0, 0}, 
                        new int[5] { 0, 0, 30, 0, 0}
                    };
                    _tempDB._ButtonInfos = new[] { new DialogBackground.ButtonInfo(stringTable.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
                                                  new DialogBackground.ButtonInfo(stringTable.GetString("inven_enchant"),
                                                                                  "DIALOG_BACKGROUND_YES", true, 0f,
                                                                                  DialogBackground.InfoIconType.TYPE_GOLD,
                                                                                  _accumEnchantGold.ToString(),
                                                                                  DialogBackground.InfoIconType.TYPE_GEM,
                                                                                  sol_enchant_count.ToString())
                                              };

                } else {
                    _tempDB._ButtonInfos = new[] { new DialogBackground.ButtonInfo(stringTable.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
                                                  new DialogBackground.ButtonInfo(stringTable.GetString("inven_enchant"),
                                                                                  "DIALOG_BACKGROUND_YES", true, 0f,
                                                                                  DialogBackground.InfoIconType.TYPE_GOLD,
                                                                                  _accumEnchantGold.ToString(),
                                                                                  DialogBackground.InfoIconType.TYPE_NONE,
                                                                                  null)};

                }
                


                // The result is read before DEFAULT_CALLBACK, and the daily check is saved only on
                // confirmation, so cancelling never suppresses later dialogs.
                _tempDB._Callback                    = db =>
                                                           {
                                                               string result = db.Result;
                                                               _tempDB = null;
                                                               DialogBackground.DEFAULT_CALLBACK(db);
                                                               if (result.Equals("DIALOG_BACKGROUND_YES")) {
                                                                   if (_enchantNormalDialogDailyCheck.TileIndex == 1) {
                                                                       UIUtility.MakeDailyChecked("modify_enchant_check");
                                                                   }
                                                                   startEnchantGold();
                                                               }
                                                           };
                _enchantNormalDialogContentText.Text = stringTable.GetString("modify_dialog_enchant_normal_content");
                _enchantNormalDialogContentDesc.Text = stringTable.GetString("modify_dialog_enchant_normal_desc");
                _enchantNormalDialogContentValue.Text = stringTable.GetString("modify_dialog_enchant_normal_value");
                _enchantNormalDialogDailyCheckButton.Text = stringTable.GetString("inven_dialog_ask_once");
                // The ask-once mark starts unticked every time this dialog opens.
                _enchantNormalDialogDailyCheck.TileIndex = 0;
                break;
            // Shown price is the gold-derived gem total plus one gem per sol unit; the balance
            // check on confirm uses that sum, while the cost argument passed is _accumEnchantGem.
            case ENCHANT_TYPE.gem:
                _tempDB._TitleText.Text             = stringTable.GetString("modify_dialog_enchant_special_title");
                _tempDB._ContentRoot                = _enchantSpecialDialogContent;
                _tempDB._ButtonInfos                = new[] { new DialogBackground.ButtonInfo(stringTable.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
                                                              new DialogBackground.ButtonInfo(stringTable.GetString("inven_enchant"),
                                                                                              "DIALOG_BACKGROUND_YES", true, 0f,
                                                                                              DialogBackground.InfoIconType.TYPE_GEM,
                                                                                              (_accumEnchantGem + sol_enchant_count).ToString())
                                                              };
                _tempDB._Callback                    = db =>
                                                           {
                                                               string result = db.Result;
                                                               DialogBackground.DEFAULT_CALLBACK(db);
                                                               _tempDB = null;
                                                               if (result.Equals("DIALOG_BACKGROUND_YES")) {
                                                                   if (JDGameData.Gem < (_accumEnchantGem + sol_enchant_count)) {
                                                                       ErrorDialog.ShowNotEnoughGem();
                                                                       return;
                                                                   }
                                                                   StartCoroutine(processEnchant(_itemInfo.iid, ENCHANT_TYPE.gem, _accumEnchantGem, _enchantMaterials));
                                                               }
                                                           };
                _enchantSpecialDialogContentText.Text = stringTable.GetString("modify_dialog_enchant_special_content");
                _enchantSpecialDialogContentDesc.Text = stringTable.GetString("modify_dialog_enchant_special_desc");
                _enchantSpecialDialogContentValue.Text = stringTable.GetString("modify_dialog_enchant_special_value");
                break;
            // Price comes from _accumEnchantMaximunGem; the material list is passed, but
            // processEnchant only clears it for this type rather than removing items.
            case ENCHANT_TYPE.max_level:
                _tempDB._TitleText.Text             = stringTable.GetString("modify_dialog_enchant_maximum_title");
                _tempDB._ContentRoot                = _enchantMaxDialogContent;
                _tempDB._ButtonInfos                = new[] { new DialogBackground.ButtonInfo(stringTable.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
                                                              new DialogBackground.ButtonInfo(stringTable.GetString("inven_enchant"),
                                                                                              "DIALOG_BACKGROUND_YES", true, 0f,
                                                                                              DialogBackground.InfoIconType.TYPE_GEM,
                                                                                              _accumEnchantMaximunGem.ToString())
                                                              };
                _tempDB._Callback                    = db =>
                                                           {
                                                               string result = db.Result;
                                                               DialogBackground.DEFAULT_CALLBACK(db);
                                                               _tempDB = null;
                                                               if (result.Equals("DIALOG_BACKGROUND_YES")) {
                                                                   if (JDGameData.Gem < _accumEnchantMaximunGem) {
                                                                       ErrorDialog.ShowNotEnoughGem();
                                                                       return;
                                                                   }
                                                                   StartCoroutine(processEnchant(_itemInfo.iid, ENCHANT_TYPE.max_level, _accumEnchantMaximunGem, _enchantMaterials));
                                                               }
                                                           };
                _enchantMaxDialogContentText.Text = stringTable.GetString("modify_dialog_enchant_maximum_content");
                _enchantMaxDialogContentDesc.Text = stringTable.GetString("modify_dialog_enchant_maximum_desc");
                _enchantMaxDialogContentValue.Text = stringTable.GetString("modify_dialog_enchant_maximum_value");
                break;
        }
        _tempDB.Apply();
        _tempDB.Show(false);
    }

    /// <summary>
    /// Shared entry for the three enchant buttons: ignored outside enchant mode, during a request,
    /// or while a dialog is open. A high-grade material adds a confirm step before normal and gem
    /// enchants; max-level enchants skip it.
    /// </summary>
    private void OnButtonEnchant(ENCHANT_TYPE type) {
        if (_mode != ModifyMode.MODE_ENCHANT || _inTransaction || _tempDB != null)
            return;

        if (_enchantMaterialsWithEpic && type != ENCHANT_TYPE.max_level) {
            // The callback reads the result before the default handler and clears _tempDB, so
            // after a cancel the buttons accept input again.
            showEpicLostImpl(db => {
                string result = db.Result;
                DialogBackground.DEFAULT_CALLBACK(db);
                _tempDB = null;
                if (result.Equals("DIALOG_BACKGROUND_YES")) {
                    showEnchant(type);
                }
            });
        } else {
            showEnchant(type);
        }
    }
    /// <summary>
    /// Button targets, each mapping to one ENCHANT_TYPE.
    /// </summary>
    private void OnButtonEnchantGold()      { OnButtonEnchant(ENCHANT_TYPE.normal); }
    private void OnButtonEnchantGem()       { OnButtonEnchant(ENCHANT_TYPE.gem); }
    private void OnButtonEnchantMax()       { OnButtonEnchant(ENCHANT_TYPE.max_level); }

    /// <summary>
    /// Shows the high-grade material warning and stores it in _tempDB so other enchant input waits
    /// for the answer.
    /// </summary>
    private void showEpicLostImpl(DialogBackground.DialogCallback callback) {
        TorchStringTable stringTable = TorchStringTable.Instance;
        _tempDB = DialogBackground.ShowYesNoDialogSimple(stringTable.GetString("Enchant_epic_confirm_title"),
                                                         stringTable.GetString("Enchant_epic_confirm_desc"),
                                                         callback);
    }

    //
    // Enchant process
    //
    private void OnEnchantTab() {
        // Clicks on the active tab are ignored; switching clears both selections before the
        // refresh so no jewel-mode choice carries into enchanting.
        if (_mode == ModifyMode.MODE_ENCHANT) {
            return;
        }

        _mode = ModifyMode.MODE_ENCHANT;

        clearSlotSelected();
        clearInvenSelected();

        refreshModify();
    }

    /// <summary>
    /// Chooses the material filter from the target: jewels take jewels, seals take seals, anything
    /// else takes non-seal equipment. Every branch asks for the sol entry, which reloadInvenImpl
    /// still leaves out for seal targets.
    /// </summary>
    public void reloadInvenForEnchant()
    {
        if (_itemData.IsJewel()) reloadInvenImpl(invenFilterEnchantJewel, _sortEnchantType, true);
        else if (_itemData.IsSeal()) reloadInvenImpl(invenFilterSealEnchant, _sortEnchantType, true);
        else reloadInvenImpl(invenFilterEnchant, _sortEnchantType, true);
    }

    /// <summary>
    /// Materials for ordinary targets: equipable, in normal status, not locked, not the target
    /// itself, and not a seal.
    /// </summary>
    private bool invenFilterEnchant(ItemInfo itemInfo, TorchItemDef.ItemData itemData) {
        return    itemData.IsEquipable()
               && itemInfo.status == ItemStatus.ITEM_STATUS_NORMAL
               && !UIUtility.IsItemLock(itemInfo.iid)
               && _iid != itemInfo.iid 
               && !itemData.IsSeal();
    }

    /// <summary>
    /// Same as invenFilterEnchant except the material must be in the Seal category.
    /// </summary>
    private bool invenFilterSealEnchant(ItemInfo itemInfo, TorchItemDef.ItemData itemData) {
        return itemData.IsEquipable()
               && itemInfo.status == ItemStatus.ITEM_STATUS_NORMAL
               && !UIUtility.IsItemLock(itemInfo.iid)
               && itemData.category == TorchItemDef.ItemCategory.Seal
               && _iid != itemInfo.iid;
    }

    /// <summary>
    /// Jewel materials: any unlocked jewel other than the target; status is not checked here.
    /// </summary>
    private bool invenFilterEnchantJewel(ItemInfo itemInfo, TorchItemDef.ItemData itemData)
    {
        return itemData.IsJewel() && _iid != itemInfo.iid && !UIUtility.IsItemLock(itemInfo.iid);
    }

    /// <summary>
    /// Flips the enchant sort and reorders existing cells; buttons are refreshed afterwards because
    /// the reorder clears the current selection.
    /// </summary>
    private void SortInchant() {
        if (_sortEnchantType == SortInvenType.SORT_EXP_DESC) {
            _sortEnchantType = SortInvenType.SORT_EXP_ASC;
        } else {
            _sortEnchantType = SortInvenType.SORT_EXP_DESC;
        }
        refreshSortedInven(_sortEnchantType);
        refreshButtonsForEnchant();
    }

    /// <summary>
    /// Fills the enchant header. With no item id it blanks the texts. Otherwise it looks the item
    /// up among the selected character's items when nothing is cached or force is set, and returns
    /// early if the lookup finds nothing.
    /// </summary>
    private void refreshEnchantPanel(bool force) {
        if (_iid == 0) {
            _enchantNameText.Text                       = string.Empty;
            _enchantLevelText.Text                      = string.Empty;
            _enchantEnchantText.Text                    = string.Empty;
            _enchantEnchantIcon.TileIndex               = 0;

            return;
        }

        // force is passed after server updates so the header reads the newly stored values.
        if (_itemInfo == null || _itemData == null || force) {
            foreach (ItemInfo itemInfo in JDGameData.GetSelectedCharData().items) {
                if (itemInfo.iid == _iid) {
                    _itemInfo = itemInfo;
                    _itemData = JDItemTable.GetItemData(itemInfo.itemType);
                    break;
                }
            }

            if (_itemInfo == null || _itemData == null) {
                return;
            }
        }

        _enchantNameText.Text                           = TorchColorTag.PrefixedColoredItemName(_itemData, _itemInfo);
        _enchantGradeBG.TileIndex                       = (int)_itemData.grade;
        _enchantEnchantIcon.TileIndex                   = _itemInfo.evolveItem ? 1 : 0;

        // Weapons show min and max attack titles, cloth shows defense only, and jewels hide the
        // stat titles and show the jewel description; each branch also decides whether the jewel
        // tab is offered.
        if (_itemData.IsWeapon()) {
            _enchantEnchantTitle.gameObject.SetActive(true);
            _enchantLevelText.Text                      = _itemInfo.itemLevel.ToString();

            _enchantMaxTitle.Text                       = TorchStringTable.Instance.GetString("modify_enchant_max_attack");
            _enchantMinTitle.Text                       = TorchStringTable.Instance.GetString("modify_enchant_min_attack");
            _enchantMinTitle.gameObject.SetActive(true);
            _jewelTabButton.gameObject.SetActive(true);
            _jewelEnchantDesc.gameObject.SetActive(false);
        } else if (_itemData.IsCloth()) {
            _enchantEnchantTitle.gameObject.SetActive(true);
            _enchantLevelText.Text                      = _itemInfo.itemLevel.ToString();

            _enchantMaxTitle.Text                       = TorchStringTable.Instance.GetString("inven_stat_defense");
            _enchantMinTitle.gameObject.SetActive(false);
            _jewelTabButton.gameObject.SetActive(true);
            _jewelEnchantDesc.gameObject.SetActive(false);
        } else if (_itemData.IsJewel()) {
            _enchantEnchantTitle.gameObject.SetActive(false);
            _enchantLevelText.Text                      = _itemInfo.itemLevel.ToString();
            _enchantMaxTitle.Text                       = String.Empty;
            _enchantMinTitle.gameObject.SetActive(false);
            _jewelTabButton.gameObject.SetActive(false);
            _jewelEnchantDesc.gameObject.SetActive(true);
        }


        // Packs socket icons from index 0: only open sockets (tile 0) and options holding a jewel
        // get an icon, and a jewel type missing from the item table gets the blank icon.
        int i = 0;
        foreach (ItemOption opt in _itemInfo.options) {
            int icon = -1;
            if (opt.index == AWAKEN_SLOT_OPTION_INDEX) {
                icon = 0;
            } else if (opt.jewelItemType != 0) {
                TorchItemDef.ItemData   itemData    = JDItemTable.GetItemData(opt.jewelItemType);
                icon = itemData != null ? (int) UIConst.Menu.GetJewelCategoryToIcon(itemData.category) : (int) UIConst.Menu.JewelIcon.ICON_BLANK;
            }

            if (icon >= 0) {
                AutoSimpleSprite optionIcon = _enchantSlotIcons[i++];
                optionIcon.TileIndex = icon;
                optionIcon.gameObject.SetActive(true);
            }
        }

        // Hides the remaining icons up to the jewel socket count.
        for (; i < _jewelSlotButtons.Length; i++) {
            _enchantSlotIcons[i].gameObject.SetActive(false);
        }

        // The target icon is created once and reused until setMode destroys it; here it moves
        // under the enchant placeholder with its local transform reset.
        if (_itemIcon == null) {
            GameObject go = TorchItemManager.CreateItemIconObject(_itemData, TorchItemDef.ItemIconType.IconType_Inven);
            _itemIcon = go != null ? go.transform : null;
        }
        if (_itemIcon != null) {
            _itemIcon.parent        = _enchantIconPlaceholder;
            _itemIcon.localPosition = Vector3.zero;
            _itemIcon.localRotation = Quaternion.identity;
            _itemIcon.localScale    = Vector3.one;
        }
    }

    /// <summary>
    /// Central recompute after any selection change: rebuilds materials and costs from checked
    /// cells, enables buttons, sets the gauge target, decides _isMaxEnchantLevel, fills the stat
    /// preview and updates the max-level price. fromInit seeds the drawn gauge value when nothing
    /// is checked.
    /// </summary>
    private void refreshButtonsForEnchant(bool fromInit = false) {
        bool               selectable = _selectedIP       != null;
        uint               gold       = 0;
        uint               nextExp    = _itemInfo.exp;
        bool               canEnchant = false;
        ItemEnchantTable   eet        = ItemEnchantTable.Instance;
        TorchStringTable   stringTable = TorchStringTable.Instance;

        UIUtility.SetButtonEnabled(_infoButton, selectable);

        _enchantMaterials.Clear();
        _enchantMaterialsWithEpic = false;

        // nextExp starts at stored experience and gains each checked material's experience; gold
        // sums their gold costs.
        canEnchant = getEnchantGoldNGem(out gold, ref nextExp);
        
        // The gold button is also enabled with only a sol count and no materials; the gem button
        // and both price labels need at least one material.
        UIUtility.SetButtonEnabled(_enchantGoldButton, sol_enchant_count > 0 ? true : canEnchant);
        _enchantGoldPriceText.gameObject.SetActive(canEnchant);

        UIUtility.SetButtonEnabled(_enchantGemButton, canEnchant);
        _enchantGemPriceText.gameObject.SetActive(canEnchant);
        if (canEnchant) {
            _accumEnchantGold                = gold;
            // Gem price is gold divided by 300, rounded up; see enchantByGemCalcurate.
            _accumEnchantGem                 = enchantByGemCalcurate(gold);
            _enchantGoldButton.Text          = stringTable.GetString("inven_enchant") + "\n ";
            UIUtility.SetTextWithIconOnLeft(_enchantGoldPriceText, _accumEnchantGold);

            _enchantGemButton.Text          = stringTable.GetString("modify_enchant_double") + "\n ";            
            UIUtility.SetTextWithIconOnLeft(_enchantGemPriceText, _accumEnchantGem);
        } else {
            _accumEnchantGold                = gold;
            _accumEnchantGem                 = enchantByGemCalcurate(gold);
            _enchantGoldButton.Text          = stringTable.GetString("inven_enchant");
            _enchantGemButton.Text           = stringTable.GetString("modify_enchant_double");
            if (fromInit) {
                // Only on the initial refresh with nothing checked, so the tween below starts from
                // the current level's minimum rather than a value left over from an earlier item.
                _enchantAnimCurrVal = eet.GetMinExp(_itemData, _itemInfo.itemLevel, _itemInfo.enchantLevel);
            }
        }

        // First pass without sol experience: caps nextExp at the top level's minimum so the gauge
        // target never goes past it, then starts the tween.
        uint    enchant = Math.Min(eet.GetEnchantLevel(_itemData, _itemInfo.itemLevel, nextExp), _itemInfo.maxEnchantLevel);
        //  이미 강화가 다된 경우라면
        if (enchant == _itemInfo.maxEnchantLevel) {
            _isMaxEnchantLevel  = true;
            nextExp             = Math.Min(nextExp, eet.GetMinExp(_itemData, _itemInfo.itemLevel, enchant));
        } else {
            _isMaxEnchantLevel  = false;
        }
        triggerEnchantAnim(nextExp);

        // Second pass adds sol experience and decides the final cap flag and predicted level for
        // the texts. Example: stored 900, materials worth 300 and 2 sol units look up the level at
        // 1600.
        enchant             = Math.Min(eet.GetEnchantLevel(_itemData, _itemInfo.itemLevel, (uint)(nextExp + GetSolExp())), _itemInfo.maxEnchantLevel);
        //  이미 강화가 다된 경우라면
        if (enchant == _itemInfo.maxEnchantLevel) {
            _isMaxEnchantLevel  = true;
            nextExp             = Math.Min(nextExp + (uint)GetSolExp(), eet.GetMinExp(_itemData, _itemInfo.itemLevel, enchant));
        } else {
            _isMaxEnchantLevel  = false;
        }

        // No level gain predicted: current value and level only. Otherwise the preview shows the
        // predicted-level value followed by the gain in green.
        if (_itemInfo.enchantLevel == enchant) {
            _enchantEnchantValue.Text = ((int)(_itemData.GetDisplayValue(_itemInfo, false, true) + 0.5f)).ToString();
            _enchantEnchantText.Text                    = String.Format("{0}/{1}", _itemInfo.enchantLevel, _itemInfo.maxEnchantLevel);
        } else {
            // Both display values are rounded to the nearest integer before subtracting; e.g.
            // 120.4 now and 131.6 predicted show 132 with a gain of 12.
            int tempVal             = (int)(_itemData.GetDisplayValue(_itemData.CloneWithEnchant(_itemInfo, enchant), false, true) + 0.5f);
            _enchantEnchantValue.Text = String.Format("{0:0}[#00FF00](ⓤ{1:0})[#]", tempVal, tempVal - (int)(_itemData.GetDisplayValue(_itemInfo, false, true) + 0.5f));
            _enchantEnchantText.Text                    = String.Format("{0}[#00FF00](ⓤ{1})[#]/{2}", _itemInfo.enchantLevel, enchant - _itemInfo.enchantLevel, _itemInfo.maxEnchantLevel);
        }

        // Preview scales the base min value by 3% per predicted level: base 100 at level 5 gives
        // 100 * 1.15 + 0.5 = 115.5, truncated to 115.
        uint    nextMin                 = (uint)(_itemData.GetMinVal(_itemInfo.itemLevel) * (1.0f + enchant * 0.03f) + 0.5f);
        if (_itemData.IsWeapon()) {
            uint    nextMax         = (uint)(_itemData.GetMaxVal(_itemInfo.itemLevel) * (1.0f + enchant * 0.03f) + 0.5f);

            _enchantEnchantTitle.Text = stringTable.GetString("inven_dialog_detail_dps");
            _enchantMaxTitle.Text    = stringTable.GetString("modify_enchant_max_attack");
            _enchantMinTitle.Text    = stringTable.GetString("modify_enchant_min_attack");
            _enchantMinTitle.gameObject.SetActive(true);
            _enchantMinValue.gameObject.SetActive(true);
            // Gains are shown only when the predicted level is above the current one.
            if (_itemInfo.enchantLevel < enchant) {
                _enchantMaxValue.Text = String.Format("{0}[#00FF00](ⓤ{1})[#]", _itemInfo.maxVal, nextMax - _itemInfo.maxVal);
                _enchantMinValue.Text = String.Format("{0}[#00FF00](ⓤ{1})[#]", _itemInfo.minVal, nextMin - _itemInfo.minVal);
            } else {
                _enchantMaxValue.Text = _itemInfo.maxVal.ToString();
                _enchantMinValue.Text = _itemInfo.minVal.ToString();
            }
        } else {
            // Non-weapons show a single defense line, taken from minVal.
            _enchantEnchantTitle.Text = stringTable.GetString("inven_dialog_detail_armor");
            _enchantMaxTitle.Text    = stringTable.GetString("inven_stat_defense");
            _enchantMinTitle.gameObject.SetActive(false);
            _enchantMinValue.gameObject.SetActive(false);
            if (_itemInfo.enchantLevel < enchant) {
                _enchantMaxValue.Text = String.Format("{0}[#00FF00](ⓤ{1})[#]", _itemInfo.minVal, nextMin - _itemInfo.minVal);
            } else {
                _enchantMaxValue.Text = _itemInfo.minVal.ToString();
            }
        }

        // The max-level price is derived from the gauge target, so this call has to follow
        // triggerEnchantAnim.
        RefreshEnchantMuximumButtonPrice();
    }

    /// <summary>
    /// Recomputes the max-level gem price from the experience still missing after the current gauge
    /// target and writes it to its label.
    /// </summary>
    private void RefreshEnchantMuximumButtonPrice()
    {
        var stringTable = TorchStringTable.Instance;
        _accumEnchantMaximunGem          = GetEnchantMaximumGem(_itemInfo, _enchantAnimEndVal);
        UIUtility.SetTextWithIconOnLeft(_enchantMaximumGemPriceText, _accumEnchantMaximunGem);
    }

    /// <summary>
    /// Walks the sorted list in display order and, for each checked cell, adds its gold cost and
    /// material experience and appends its id to _enchantMaterials. The caller clears that list and
    /// the epic flag first. Returns whether anything is checked; the sol entry is not in
    /// _sortedInven and never counts.
    /// </summary>
    private bool getEnchantGoldNGem(out uint gold, ref uint nextExp) {
        bool                hasMaterial     = false;
        ItemEnchantTable    eet             = ItemEnchantTable.Instance;

        gold                                = 0;
        nextExp                             = _itemInfo.exp;
        foreach (InvenItemForSort ip in _sortedInven) {
            InvenItemListItemContainer.InvenItemInfo    info        = ip.panel;
            if (info.Checked) {
                TorchItemDef.ItemData                   itemData    = info.ItemData;
                ItemInfo          itemInfo    = info.ItemInfo;

                gold += eet.GetEnchantCost_Gold(itemData, itemInfo.itemLevel);
                nextExp += eet.GetMaterialExp(itemData, itemInfo);
                _enchantMaterials.Add(itemInfo.iid);
                hasMaterial = true;

                // Any EPIC, LEGEND or ANCIENT material raises the flag; lower grades leave it as
                // it is.
                switch (info.ItemData.grade) {
                    case TorchItemDef.ItemData.Grade.EPIC:
                    case TorchItemDef.ItemData.Grade.LEGEND:
                    case TorchItemDef.ItemData.Grade.ANCIENT:
                        _enchantMaterialsWithEpic = true;
                        break;
                }
            }
        }

        return hasMaterial;
    }

    /// <summary>
    /// Integer ceiling of gold divided by 300: 600 gives 2, 601 gives 3, 0 gives 0.
    /// </summary>
    private static uint enchantByGemCalcurate(uint gold)
    {
        uint  per       = gold / 300;
        int   rePer     = gold % 300 > 0 ? 1 : 0;
        return per + (uint)rePer;
    }

    /// <summary>
    /// Enchant-mode click; returns true when the click is consumed without a toggle, which also
    /// skips the scroll. Gem-category items are never toggled. A new click moves the selection,
    /// clearing the old highlight when it is in another container. At the cap unchecked cells
    /// cannot be checked, but checked ones can still be unchecked.
    /// </summary>
    private bool EnchantInvenClick(InvenItemListItemContainer container, InvenItemListItemContainer.InvenItemInfo clicked) {
        if (clicked.ItemData.category == TorchItemDef.ItemCategory.Gem) {
            return true;
        }

        if (clicked != _selectedIP) {
            if (_selectedIP != null && _selectedIP.Parent != container) {
                _selectedIP.Parent.ClearSelect();
            }
            _selectedIP = clicked;
        }

        if (!_selectedIP.Checked && _isMaxEnchantLevel) {
            ErrorDialog.ShowCommonError(ErrorCode.MAX_ENCHANT_LEVEL);
            return true;
        }

        // Order matters: refreshButtonsForEnchant sets the gauge target that ReCheckSolCount
        // measures against, so adding material lowers the room left for sol units before they are
        // reclamped.
        _selectedIP.Checked = !_selectedIP.Checked;
        refreshButtonsForEnchant();

        ReCheckSolCount();
        RefreshSolPrice();
        return false;
    }

    // common

    public override void Show(bool show, bool withAnim) {
        // Showing activates the object, clears the cap flag and refreshes; with animation the
        // panels slide in and the coroutine finishes placement, without it they are placed at
        // once. Hiding flushes saved preferences and clears both selections before hiding.
        if (show) {
            gameObject.SetActive(true);
            _isMaxEnchantLevel = false;
            refreshModify();

            if (withAnim) {
                StartCoroutine(processShowAnimation());
            } else {
                initAnimation();
                SceneManager.PlaceLocalPCForUI();
            }
        } else {
            CustomPlayerPrefs.Flush();
            clearInvenSelected();
            clearSlotSelected();

            if (withAnim) {
                StartCoroutine(processHideAnimation());
            } else {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnDestroy() {
        if (_initializedCommon) {
        }
    }

    /// <summary>
    /// Activates a layer and sets its width to the fraction of the full width, keeping its height;
    /// width 400 at 0.25 gives 100.
    /// </summary>
    private void applyGaugeWidth(SpriteRoot gauge, float pct) {
        gauge.gameObject.SetActive(true);
        gauge.SetSize(_enchantGaugeWidth * pct, gauge.height);
    }
    /// <summary>
    /// Sizes a layer and the blink overlay alike, then puts the blink at the layer's position
    /// offset by -0.01 on z.
    /// </summary>
    private void matchBlinkWidth(SpriteRoot gauge, float pct) {
        applyGaugeWidth(gauge, pct);
        applyGaugeWidth(_enchantGaugeBlink, pct);
        _enchantGaugeBlink.transform.localPosition = gauge.transform.localPosition + Vector3.back * 0.01f;
    }
    /// <summary>
    /// Drives the gauge tween every frame; EnchantAniUpdate does nothing outside a running tween.
    /// </summary>
    void Update() {
        EnchantAniUpdate();
    }
    /// <summary>
    /// Runs the current mode's refresh; jewel mode does the same steps inline: visuals, one-time
    /// strings, header, inventory, buttons.
    /// </summary>
    private void refreshModify() {
        switch (_mode) {
            case ModifyMode.MODE_JEWEL:
                showJewel();
                initializeJewel();
                refreshJewelPanel(false);
                reloadInvenForJewel();
                refreshButtonsForJewel();
                break;
            case ModifyMode.MODE_ENCHANT:
                RefreshEnchantModify();
                break;
        }
    }

    /// <summary>
    /// Lays out the inventory list for the current screen width: anchors are placed first, width is
    /// measured from their offsets, 384 units are reserved, and the list area and description width
    /// follow. Example: a 1280 span gives a 896-wide list centred at x = -448, the background at
    /// 370 - 1280 = -910, and with offset 396 a 500-wide description.
    /// </summary>
    private void showCommon(float descRightOffset) {
        _anchorLeft.PositionOnScreenRecursively();
        _anchorRight.PositionOnScreenRecursively();
        float   xStart              = _anchorLeft.transform.localPosition.x - _anchorLeft.screenPos.x;
        float   xEnd                = _anchorRight.transform.localPosition.x - _anchorRight.screenPos.x;
        float   widthOrig            = xEnd - xStart;
        float   width                = widthOrig - 384f;

        Vector2     area        = _invenList.viewableArea;
        Vector3     pos         = _invenBackground.localPosition;
        pos.x                   = 370 - widthOrig;
        _invenBackground.localPosition = pos;
        pos                     = _invenList.transform.localPosition;
        area.x                  = width;
        _invenList.viewableArea = area;
        pos.x                   = -width / 2;
        _invenList.transform.localPosition = pos;
        _invenList.UpdateCamera();

        _infoDescText.maxWidth  = width - descRightOffset;

        // Any open dialog is closed through the default callback and forgotten, so no dialog from
        // the previous mode stays tracked in _tempDB.
        if (_tempDB != null) {
            DialogBackground.DEFAULT_CALLBACK(_tempDB);
            _tempDB = null;
        }
    }

    /// <summary>
    /// Jewel-mode counterpart of showEnchant, with a description offset of 254.
    /// </summary>
    private void showJewel() {
        foreach (GameObject go in _enchantVisibles) {
            go.SetActive(false);
        }
        foreach (GameObject go in _jewelVisibles) {
            go.SetActive(true);
        }
        showCommon(254f);

        _infoDescText.Text = TorchStringTable.Instance.GetString("modify_jewel_info_desc");

        UIUtility.SetButtonEnabled(_enchantTabButton, true);
        UIUtility.SetButtonEnabled(_jewelTabButton, false);
    }

    /// <summary>
    /// Level orders serve jewel mode and experience orders enchant mode; _sortInvenWithType maps
    /// each to a comparer, caption and icon tile.
    /// </summary>
    private enum SortInvenType {
        SORT_LEVEL_DESC, SORT_LEVEL_ASC, SORT_EXP_DESC, SORT_EXP_ASC
    }

    // Jewel Panel
    public                  GameObject[]   _jewelVisibles;
    /// <summary>
    /// Header widgets for jewel mode, filled by refreshJewelPanel.
    /// </summary>
    public                  SpriteText     _jewelNameText;
    public                  SpriteText     _jewelLevelText;
    public                  AutoSimpleSprite _jewelGradeBG;
    public                  Transform      _jewelIconPlaceholder;

    /// <summary>
    /// One jewel socket on the target item: tracks whether it is open, holds a jewel, or is chosen
    /// as equip target, and drives its button, icons and background. Closed sockets hide the
    /// button, open empty ones show a selectable button, equipped ones show the jewel's option text
    /// and icon.
    /// </summary>
    [Serializable]
    public class SlotButtonPanel {
        public                  AutoSimpleSprite _itemSlotIcon;
        public                  TileButtonHandler _equipButton;
        public                  Transform      _iconPlaceholder;
        public                  AutoSimpleSprite _stoneLevelIcon;
        public                  AutoSimpleSprite _stoneLevelIcon2;
        public                  MultiSimpleSprite _buttonBackground;
        public                  GameObject     _equipTargetIcon;

        /// <summary>
        /// State changes only through OpenEmpty, OpenEquipped, Select and Close.
        /// </summary>
        private                 bool           _selected                       = false;
        private                 bool           _equipped                       = false;
        private                 bool           _open                           = false;
        private                 Transform      _icon;
        private                 ItemOption     _option;
        private                 TorchItemDef.ItemData         _itemData;

        public                  bool           Equipped        { get { return _equipped; } }
        public                  bool           Selected        { get { return _selected; } }
        public                  bool           Open            { get { return _open; } }
        public                  TorchItemDef.ItemData    ItemData        { get { return _itemData; } }
        /// <summary>
        /// 0 when no option is attached; otherwise the option number sent with equip and removal
        /// requests.
        /// </summary>
        public                  uint           OptionNo        { get { return _option == null ? 0 : _option.optionNo; } }

        /// <summary>
        /// Marks an open, empty socket: clears caption and state art, shows slot tile 0, hides
        /// level icons and the item icon, and drops any jewel data.
        /// </summary>
        public void OpenEmpty(ItemOption option) {
            _equipped                   = false;
            _selected                   = false;
            _open                       = true;
            _option                     = option;
            _equipButton.gameObject.SetActive(true);
            _equipButton.Text           = String.Empty;
            _equipButton.SetStateInfo(null);
            _equipTargetIcon.SetActive(false);
            _itemSlotIcon.gameObject.SetActive(true);
            _itemSlotIcon.TileIndex     = 0;
            _stoneLevelIcon.gameObject.SetActive(false);
            _stoneLevelIcon2.gameObject.SetActive(false);
            _iconPlaceholder.gameObject.SetActive(false);
            _itemData                   = null;
            _buttonBackground.TileIndex = 0;
        }

        /// <summary>
        /// Marks a socket holding a jewel of itemType. If the type is missing from the item table
        /// it returns right after setting the flags, leaving the earlier art. Otherwise it shows
        /// the option text, category and grade icons, and replaces any previous icon object so only
        /// one stays under the placeholder.
        /// </summary>
        public void OpenEquipped(uint itemType, ItemOption option, TileButtonHandler.StateInfo[] stateInfo) {
            _equipped                                               = true;
            _selected                                               = false;
            _open                                                   = true;
            _option                                                 = option;
            _equipButton.gameObject.SetActive(true);
            _itemSlotIcon.gameObject.SetActive(true);

            _itemData = JDItemTable.GetItemData(itemType);
            if (_itemData == null)
                return;

            _equipButton.Text                                       = TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)_option.index, _option.val);

            _equipButton.SetStateInfo(stateInfo);
            _equipTargetIcon.SetActive(false);
            _itemSlotIcon.TileIndex                                 = (int)UIConst.Menu.GetJewelCategoryToIcon(_itemData.category);
            _stoneLevelIcon.gameObject.SetActive(true);
            SetStonLevelIcon((int)UIConst.Menu.GetJewelGradeToIcon(_itemData), _stoneLevelIcon, _stoneLevelIcon2);
            _iconPlaceholder.gameObject.SetActive(true);
            if (_icon != null) {
                _icon.parent = null;
                Destroy(_icon.gameObject);
                _icon = null;
            }
            GameObject              go              = InventoryController.CreateAndPlaceInvenIcon(_iconPlaceholder, _itemData);
            _icon                                   = go != null ? go.transform : null;
        }

        /// <summary>
        /// Sets the grade tile; index 10 is drawn as tile 9 plus a second sprite at tile 0, and
        /// every other index hides the second sprite.
        /// </summary>
        public static void SetStonLevelIcon(int index, AutoSimpleSprite _stoneLevelIcon, AutoSimpleSprite _stoneLevelIcon2)
        {
            _stoneLevelIcon.TileIndex = index;
            if (index == 10) { // ancient일 경우
                _stoneLevelIcon.TileIndex = 9;
                _stoneLevelIcon2.TileIndex = 0;
                _stoneLevelIcon2.gameObject.SetActive(true);
            } else {
                _stoneLevelIcon2.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Equipped sockets keep their art; only open sockets show selection with background tile 1
        /// and the target icon.
        /// </summary>
        public void Select(bool select) {
            _selected = select;
            if (!_equipped) {
                _buttonBackground.TileIndex = _selected ? 1 : 0;
                _equipTargetIcon.SetActive(_selected);
            }
        }

        /// <summary>
        /// Hides the socket and resets its state; the icon object, level icons and placeholder are
        /// left as they are.
        /// </summary>
        public void Close() {
            _equipped                               = false;
            _selected                               = false;
            _open                                   = false;
            _option                                 = null;
            _equipButton.gameObject.SetActive(false);
            _equipTargetIcon.SetActive(false);
            _itemSlotIcon.gameObject.SetActive(false);
            _itemData                               = null;
        }
    }

    /// <summary>
    /// Predicate reloadInvenImpl uses to decide which character items are listed.
    /// </summary>
    private delegate bool InvenFilter(ItemInfo itemInfo, TorchItemDef.ItemData itemData);

    public                  SpriteText     _modifyTitle;
    /// <summary>
    /// Sockets in display order; refreshJewelPanel fills them from the item's options and the slot
    /// buttons index into them.
    /// </summary>
    public                  SlotButtonPanel[] _jewelSlotButtons;
    /// <summary>
    /// Button state art passed to OpenEquipped for sockets holding a jewel.
    /// </summary>
    public                  TileButtonHandler.StateInfo[] _equippedSlotStateInfo;
    public                  TileButtonHandler _jewelEquipButton;
    public                  SpriteText     _jewelEquipPriceText;
    public                  TileButtonHandler _enchantTabButton;
    public                  TileButtonHandler _jewelTabButton;
    public                  TileButtonHandler _infoButton;
    public                  GameObject     _invenItemPrefab;
    public                  UIScrollList   _invenList;                          // item interface has to implement IUIListObject
    public                  Transform      _invenBackground;
    public                  TileButtonHandler _sortLevelButton;
    public                  AutoSimpleSprite _sortLevelIcon;
    public                  SpriteText     _infoTitleText;
    public                  SpriteText     _infoDescText;

    // Separate dialog
    public                  GameObject     _separateDialogContent;
    public                  SpriteText     _separateDialogContentText;
    public                  SpriteText     _separateDialogDescText;
    public                  Transform      _separateDialogIconPlaceholder;
    public                  AutoSimpleSprite _separateDialogIconLevel;
    public                  AutoSimpleSprite _separateDialogIconLevel2;
    public                  GameObject     _separateAncientDialogContent;
    public                  SpriteText     _separateAncientDialogContentText;
    public                  SpriteText     _separateAncientDialogDescText1;
    public                  SpriteText     _separateAncientDialogDescText2;
    public                  Transform      _separateAncientDialogIconPlaceholder;
    public                  AutoSimpleSprite _separateAncientDialogIconLevel;
    public                  AutoSimpleSprite _separateAncientDialogIconLevel2;
    public                  AutoSimpleSprite _separateAncientDialogGemIcon;

    private                 ModifyMode     _mode                           = ModifyMode.MODE_JEWEL;
    /// <summary>
    /// True while an enchant or jewel request is in flight; buttons and dialog callbacks check it
    /// so a second request is not started.
    /// </summary>
    private                 bool           _inTransaction;
    private                 bool           _initializedCommon;
    private                 bool           _initializedJewel;
    /// <summary>
    /// Last clicked inventory cell; in enchant mode the cell whose check mark toggles, in jewel
    /// mode the jewel to equip.
    /// </summary>
    private                 InvenItemListItemContainer.InvenItemInfo _selectedIP;
    /// <summary>
    /// Target item id; 0 makes both header refreshes blank their texts and return.
    /// </summary>
    private                 ulong          _iid;
    /// <summary>
    /// Cached target record and definition; setMode clears them and the header refreshes reload
    /// them.
    /// </summary>
    private                 ItemInfo       _itemInfo;
    private                 TorchItemDef.ItemData          _itemData;
    /// <summary>
    /// Target icon shared by both headers and moved between their placeholders.
    /// </summary>
    private                 Transform      _itemIcon;
    /// <summary>
    /// _selectedBP is the open socket chosen for equipping; _separateBP the equipped socket chosen
    /// for removal.
    /// </summary>
    private                 SlotButtonPanel                _selectedBP;
    private                 SlotButtonPanel                _separateBP;
    /// <summary>
    /// The gem reward shown in the ancient-jewel removal dialog; no table of the program gives it,
    /// so the dialog shows 0.
    /// </summary>
    private                 int            ancient_jewel_unequip_reward    = 0;
    /// <summary>
    /// The dialog currently open; while set it blocks the enchant, slot, equip and info handlers.
    /// Dialog callbacks and showCommon clear it.
    /// </summary>
    private                 DialogBackground    _tempDB;

    // Jewel procedure
    private                 Stack< InvenItemListItemContainer> _invenItemPool = new Stack< InvenItemListItemContainer>();
    private                 SortInvenType  _sortJewelType = SortInvenType.SORT_LEVEL_DESC;
    /// <summary>
    /// Listed items in display order; each entry's panel is the cell showing it. _mappedInven
    /// indexes the same entries by instance id, skipping id 0, and _invenItemPool holds row
    /// containers removed from the list for reuse.
    /// </summary>
    private                 List<InvenItemForSort>  _sortedInven = new List<InvenItemForSort>();
    private                 Dictionary< ulong, InvenItemForSort>    _mappedInven = new Dictionary<ulong, InvenItemForSort>();

    //
    // Inventory procedures
    //
    private void initializeCommon() {
        // Sets the tab captions once; both mode initializers call this first.
        if (_initializedCommon) {
            return;
        }

        _jewelTabButton.Text                 = TorchStringTable.Instance.GetString("inven_jewel");
        _enchantTabButton.Text               = TorchStringTable.Instance.GetString("inven_enchant");

        _initializedCommon = true;
    }

    private void initializeJewel() {
        // One-time jewel-mode strings, guarded like initializeEnchant.
        if (_initializedJewel) {
            return;
        }

        initializeCommon();
        TorchStringTable stringTable = TorchStringTable.Instance;

        _modifyTitle.Text               = stringTable.GetString("modify_jewel_title");
        _infoTitleText.Text             = stringTable.GetString("modify_jewel_info_title");
        _infoDescText.Text              = stringTable.GetString("modify_jewel_info_desc");

        _initializedJewel = true;
    }

    /// <summary>
    /// Click handler attached to every row container. Enchant mode delegates to EnchantInvenClick,
    /// which may consume the click. Jewel mode moves the selection and refreshes the equip button.
    /// Unless consumed, the list then scrolls to the clicked row.
    /// </summary>
    private void onInvenClick(InvenItemListItemContainer container, InvenItemListItemContainer.InvenItemInfo clicked) {

        if (_mode == ModifyMode.MODE_ENCHANT) {
            if (EnchantInvenClick(container, clicked)) {
                return;
            }
        }
        else if (clicked != _selectedIP) {
           if (_selectedIP != null && _selectedIP.Parent != container) {
                _selectedIP.Parent.ClearSelect();
            }
            _selectedIP = clicked;
            // With no socket chosen, picks the first open, empty, unselected socket, so one click
            // can enable equipping; if none qualifies the equip button stays off.
            if (_selectedBP == null) {
                foreach (SlotButtonPanel bp in _jewelSlotButtons) {
                    if (bp.Open && !bp.Equipped && !bp.Selected) {
                        _selectedBP = bp;
                        _selectedBP.Select(true);
                        break;
                    }
                }
            }
            refreshButtonsForJewel();
        }

        _invenList.ScrollToItem(container, 0.5f);
    }

    /// <summary>
    /// Equip needs both a jewel and a target socket, info needs only a jewel; the price comes from
    /// JewelEquipCostTable for the selected jewel.
    /// </summary>
    private void refreshButtonsForJewel() {
        bool selectable                         = _selectedIP != null;
        bool selectable2                        = selectable && _selectedBP != null;

        UIUtility.SetButtonEnabled(_jewelEquipButton, selectable2);
        UIUtility.SetButtonEnabled(_infoButton, selectable);

        _jewelEquipPriceText.gameObject.SetActive(selectable2);
        if (selectable2) {
            uint  equipGoldCost = JewelEquipCostTable.Instance.GetEquipGoldCost(_selectedIP.ItemData);
            _jewelEquipButton.Text          = TorchStringTable.Instance.GetString("inven_equip") + "\n ";
            UIUtility.SetTextWithIconOnLeft(_jewelEquipPriceText, equipGoldCost);
        } else {
            _jewelEquipButton.Text          = TorchStringTable.Instance.GetString("inven_equip");
        }
    }

    /// <summary>
    /// Fills the jewel header and sockets: looks up the item as refreshEnchantPanel does, shows
    /// enchant progress only when maxEnchantLevel is above 0, then maps options to sockets in
    /// order, open-slot options through OpenEmpty and jewel options through OpenEquipped, and
    /// closes the rest.
    /// </summary>
    private void refreshJewelPanel(bool force) {
        if (_iid == 0) {
            _jewelNameText.Text                         = String.Empty;
            _jewelLevelText.Text                        = String.Empty;
            _jewelEnchantText.Text                      = String.Empty;
            _jewelEnchantIcon.TileIndex                 = 0;

            return;
        }

        // The jewel tab is shown here, while refreshEnchantPanel hides it for jewel targets.
        _jewelTabButton.gameObject.SetActive(true);
        if (_itemInfo == null || _itemData == null || force) {
            foreach (ItemInfo itemInfo in JDGameData.GetSelectedCharData().items) {
                if (itemInfo.iid == _iid) {
                    _itemInfo = itemInfo;
                    _itemData = JDItemTable.GetItemData(itemInfo.itemType);
                    break;
                }
            }

            if (_itemInfo == null || _itemData == null) {
                return;
            }
        }

        _jewelNameText.Text                             = TorchColorTag.PrefixedColoredItemName(_itemData, _itemInfo);
        _jewelGradeBG.TileIndex                         = (int)_itemData.grade;

        if (_itemData.IsWeapon()) {
            _jewelLevelText.Text                        = _itemInfo.itemLevel.ToString();
        } else if (_itemData.IsCloth()) {
            _jewelLevelText.Text                        = _itemInfo.itemLevel.ToString();
        }

        if (_itemInfo.maxEnchantLevel > 0) {
            _jewelEnchantText.Text                      = String.Format("{0}/{1}", _itemInfo.enchantLevel, _itemInfo.maxEnchantLevel);
            _jewelEnchantIcon.TileIndex                 = _itemInfo.evolveItem ? 1 : 0;
        }

        int             i = 0;
        foreach (ItemOption opt in _itemInfo.options) {
            // Options beyond the socket count are skipped rather than indexed.
            if (i >= _jewelSlotButtons.Length)
                continue;

            if (opt.index == AWAKEN_SLOT_OPTION_INDEX) {
                _jewelSlotButtons[i++].OpenEmpty(opt);
                
            } else if (opt.jewelItemType != 0) {
                _jewelSlotButtons[i++].OpenEquipped(opt.jewelItemType, opt, _equippedSlotStateInfo);
            }
        }

        for (; i < _jewelSlotButtons.Length; i++) {
            _jewelSlotButtons[i].Close();
        }

        if (_itemIcon == null) {
            GameObject go = TorchItemManager.CreateItemIconObject(_itemData, TorchItemDef.ItemIconType.IconType_Inven);
            _itemIcon = go != null ? go.transform : null;
        }
        if (_itemIcon != null) {
            _itemIcon.parent        = _jewelIconPlaceholder;
            _itemIcon.localPosition = Vector3.zero;
            _itemIcon.localRotation = Quaternion.identity;
            _itemIcon.localScale    = Vector3.one;
        }
    }

    private void clearSlotSelected() {
        if (_selectedBP != null) {
            _selectedBP.Select(false);
            _selectedBP = null;
        }
    }

    /// <summary>
    /// Clears the highlight inside the selected cell's container and forgets the selection.
    /// </summary>
    private void clearInvenSelected() {
        if (_selectedIP != null) {
            _selectedIP.Parent.ClearSelect();
            _selectedIP = null;
        }
    }

    /// <summary>
    /// Pairs one listed item with its definition and, once placed, the cell showing it; sorting
    /// reorders these entries and refreshSortedInven then rebinds cells.
    /// </summary>
    public class InvenItemForSort {
        public ItemInfo                         itemInfo;
        public TorchItemDef.ItemData            itemData;
        public InvenItemListItemContainer.InvenItemInfo panel;

        public InvenItemForSort(ItemInfo info, TorchItemDef.ItemData data) {
            itemInfo    = info;
            itemData    = data;
            panel       = null;
        }
    }

    /// <summary>
    /// Reorders the list without rebuilding it: records each item's icon and the cells in their old
    /// order, clears the cells, sorts, then shows the i-th sorted item in the i-th old cell with
    /// its own icon. Example: cells A, B holding x, y, sorted to y, x, leave A showing y.
    /// </summary>
    private void refreshSortedInven(SortInvenType sortType) {
        Dictionary< ItemInfo, Transform> mappedIcon     = new Dictionary< ItemInfo, Transform>();
        List< InvenItemListItemContainer.InvenItemInfo> sortedPanel = new List< InvenItemListItemContainer.InvenItemInfo>();

        foreach (InvenItemForSort ifs in _sortedInven) {
            // Keyed by item record, so each record may appear only once in _sortedInven; a
            // duplicate makes Add throw.
            mappedIcon.Add(ifs.itemInfo, ifs.panel.Icon);
            sortedPanel.Add(ifs.panel);
            ifs.panel.Clear(false);
        }
        clearInvenSelected();

        _sortInvenWithType(sortType);

        for (int i = 0; i < _sortedInven.Count; i++) {
            InvenItemForSort invenItem      = _sortedInven[i];
            InvenItemListItemContainer.InvenItemInfo        info    = sortedPanel[i];
            info.Show(invenItem.itemInfo, invenItem.itemData, mappedIcon[invenItem.itemInfo]);
            invenItem.panel                 = info;
        }
    }

    //
    // Inventory sort functions
    //
    private static int sortInvenAll(InvenItemForSort lhs, InvenItemForSort rhs)
    {
        // Tie-break order: category ascending, then grade descending, then id descending. Example:
        // same category with grades 3 and 5 returns 2, so the grade-5 item comes first.
        int         lCat        = (int)lhs.itemData.category;
        int         rCat        = (int)rhs.itemData.category;
        if (lCat != rCat) {
            return lCat - rCat;
        }
        if (lhs.itemData.grade != rhs.itemData.grade) {
            return (int)rhs.itemData.grade - (int)lhs.itemData.grade;
        }
        return (int)(rhs.itemData.id - lhs.itemData.id);

    }
    /// <summary>
    /// Higher material experience first, falling back to sortInvenAll. The difference is taken in
    /// uint and cast to int: lExp 50 and rExp 80 give 30, placing the 80 item first, and the
    /// reverse wraps back to -30.
    /// </summary>
    private static int sortExpDesc(InvenItemForSort lhs, InvenItemForSort rhs) {
        ItemEnchantTable    eet     = ItemEnchantTable.Instance;
        uint                lExp    = eet.GetMaterialExp(lhs.itemData, lhs.itemInfo);
        uint                rExp    = eet.GetMaterialExp(rhs.itemData, rhs.itemInfo);
       

        return (int) (lExp != rExp ? rExp - lExp : (uint)sortInvenAll(lhs, rhs));
    }
    /// <summary>
    /// Mirror of sortExpDesc with lower experience first.
    /// </summary>
    private static int sortExpAsc(InvenItemForSort lhs, InvenItemForSort rhs) {
        ItemEnchantTable    eet     = ItemEnchantTable.Instance;
        uint                lExp    = eet.GetMaterialExp(lhs.itemData, lhs.itemInfo);
        uint                rExp    = eet.GetMaterialExp(rhs.itemData, rhs.itemInfo);
        return (int)(lExp != rExp ? lExp - rExp : (uint)sortInvenAll(lhs, rhs));
    }

    /// <summary>
    /// Higher item level first, then sortInvenAll.
    /// </summary>
    private static int sortLevelDesc(InvenItemForSort lhs, InvenItemForSort rhs) {
        return lhs.itemInfo.itemLevel != rhs.itemInfo.itemLevel ? (int)(rhs.itemInfo.itemLevel - lhs.itemInfo.itemLevel) : sortInvenAll(lhs, rhs);
    }
    /// <summary>
    /// Lower item level first, then sortInvenAll.
    /// </summary>
    private static int sortLevelAsc(InvenItemForSort lhs, InvenItemForSort rhs) {
        return lhs.itemInfo.itemLevel != rhs.itemInfo.itemLevel ? (int)(lhs.itemInfo.itemLevel - rhs.itemInfo.itemLevel) : sortInvenAll(lhs, rhs);
    }

    /// <summary>
    /// Toggles the current mode's sort and scrolls back to the first row; enchant mode goes through
    /// SortInchant, jewel mode flips the level order here.
    /// </summary>
    private void OnButtonSort() {
        switch (_mode) {
            case ModifyMode.MODE_JEWEL:
                _sortJewelType = _sortJewelType == SortInvenType.SORT_LEVEL_DESC ? SortInvenType.SORT_LEVEL_ASC : SortInvenType.SORT_LEVEL_DESC;
                refreshSortedInven(_sortJewelType);
                refreshButtonsForJewel();
                break;

            case ModifyMode.MODE_ENCHANT:
                SortInchant();
                break;
        }

        _invenList.SelectedItem = null;
        _invenList.ScrollToItem(0, 1);
    }

    /// <summary>
    /// Sorts _sortedInven and sets the sort button caption and icon tile, 4 for descending and 5
    /// for ascending; any value other than the first three is treated as level ascending.
    /// </summary>
    private void _sortInvenWithType(SortInvenType sortType) {
        switch (sortType) {
            case SortInvenType.SORT_EXP_DESC:
                _sortedInven.Sort(sortExpDesc);
                _sortLevelButton.Text = TorchStringTable.Instance.GetString("modify_enchant_sort_desc");
                _sortLevelIcon.TileIndex = 4;
                break;
            case SortInvenType.SORT_EXP_ASC:
                _sortedInven.Sort(sortExpAsc);
                _sortLevelButton.Text = TorchStringTable.Instance.GetString("modify_enchant_sort_asc");
                _sortLevelIcon.TileIndex = 5;
                break;
            case SortInvenType.SORT_LEVEL_DESC:
                _sortedInven.Sort(sortLevelDesc);
                _sortLevelButton.Text = TorchStringTable.Instance.GetString("modify_jewel_sort_desc");
                _sortLevelIcon.TileIndex = 4;
                break;
            default:
                _sortedInven.Sort(sortLevelAsc);
                _sortLevelButton.Text = TorchStringTable.Instance.GetString("modify_jewel_sort_asc");
                _sortLevelIcon.TileIndex = 5;
                break;
        }
    }

    /// <summary>
    /// Jewel mode lists every jewel, without status or lock checks.
    /// </summary>
    private static bool invenFilterJewel(ItemInfo itemInfo, TorchItemDef.ItemData itemData) {
        return itemData.IsJewel();
    }
    
    //-------------------------------
    // soulanchant
    //----------------------------
    private void on_up_sol_button_press(ref POINTER_INFO ptr)
    {
        // Press starts the hold coroutine by name so StopCoroutine with the same name can end it;
        // release, tap or release-off stops it, and if the hold moved nothing a single unit is
        // added.
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                StartCoroutine("process_on_up_sol_button_press", true);
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                StopCoroutine("process_on_up_sol_button_press");
                if (_tempAddSubCount == 0)
                {
                    AddEnchantSolCount(1);
                }
                       
                break;
            default:
                break;
        }
    }

    private void on_down_sol_button_press(ref POINTER_INFO ptr)
    {
        // Same as the up handler, but the hold coroutine runs with isPlus false and a short press
        // removes one unit.
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                StartCoroutine("process_on_up_sol_button_press", false);
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                StopCoroutine("process_on_up_sol_button_press");
                if (_tempAddSubCount == 0)
                {
                    AddEnchantSolCount(-1);
                }
                break;
            default:
                break;
        }
       
    }

    /// <summary>
    /// Applies a delta, clamps it, updates the entry texts and reruns the full enchant button
    /// refresh; returns false when the clamp hit either bound, which ends a held press.
    /// </summary>
    private bool AddEnchantSolCount(int delta)
    {
        sol_enchant_count += delta;
        bool re = ReCheckSolCount();
        RefreshSolPrice();
        refreshButtonsForEnchant();
        return re;

    }



    /// <summary>
    /// Units moved so far by the current hold; a release with 0 means the press was short.
    /// </summary>
    private int _tempAddSubCount = 0;
    /// <summary>
    /// Hold-to-repeat: over three seconds the moved total eases from 0 toward the max sol count,
    /// and each frame only the increase since the last frame is applied. Example: an eased value of
    /// 0.25 with max 10 gives (int)(2.5 + 0.5) = 3. It ends when the clamp stops it or the release
    /// handler stops the coroutine.
    /// </summary>
    private IEnumerator process_on_up_sol_button_press(bool isPlus)
    {
        _tempAddSubCount = 0;
        uint max_sub_count = GetEnchantMaximumGem(_itemInfo, _enchantAnimEndVal); // ReAssessable을 넘지 않는 Max값

        int oldAddVal = 0;
        float ratio = 0f;
        while (true)
        {
            ratio += Time.deltaTime / 3f;
            float val = TorchEaseFunctions.easeInQuad(0f, 1f, ratio);
            _tempAddSubCount = (int)((val  * (float)max_sub_count) + 0.5f);
            int plus_operator = isPlus ? 1 : -1;
            if (!AddEnchantSolCount(plus_operator * (_tempAddSubCount - oldAddVal)))
            {
                break;
            }

            oldAddVal = _tempAddSubCount;

            yield return null;
        }
        yield break;

    }

    /// <summary>
    /// Rebuilds the list from the selected character's items: filters and sorts into _sortedInven,
    /// returns every row container to the pool, clears the list, optionally places the sol entry in
    /// the first cell, then lays out sorted items two per row. It also resets the sol count, gold
    /// total and material list, which the enchant callers follow with a button refresh.
    /// </summary>
    private void reloadInvenImpl(InvenFilter filter, SortInvenType sortType, bool add_sol_inchant = false) {
        InvenItemListItemContainer   currCol        = null;
        
        _sortedInven.Clear();
        _mappedInven.Clear();
        JDSaveData_v1.PerCharData charData = JDGameData.GetSelectedCharData();

        foreach (ItemInfo itemInfo in charData.items) {
            TorchItemDef.ItemData              itemData      = JDItemTable.GetItemData(itemInfo.itemType);
            // Items without a definition in the item table are never listed.
            if (itemData == null) {
                continue;
            }

            if (!filter(itemInfo, itemData)) {
                continue;
            }

            InvenItemForSort    invenItemForSort    = new InvenItemForSort(itemInfo, itemData);
            _sortedInven.Add(invenItemForSort);

            // Only nonzero ids go into the id map; the item is still listed.
            if (itemInfo.iid > 0) {
                _mappedInven.Add(itemInfo.iid, invenItemForSort);
            }
        }

        _sortInvenWithType(sortType);

        // Existing rows are cleared and pooled before ClearList so AddListItem can reuse them.
        for (int index = 0; index  < _invenList.Count; index++) {
            InvenItemListItemContainer container = _invenList.GetItem(index) as InvenItemListItemContainer;
            container.Clear();
            _invenItemPool.Push(container);
        }
        _invenList.ClearList(false);
        // The old selection pointed at cleared cells, so it is dropped.
        _selectedIP             = null;

        int i = 0;
        //soulanchant
        
        if (add_sol_inchant && !_itemData.IsSeal())
        {
            // Builds the entry from a fixed item type looked up both among the character's items
            // and in the item table. It fills the first cell but is not added to _sortedInven, so
            // sorting, removal and cost totals never see it.
            InvenItemForSort sol_ifs = new InvenItemForSort(JDGameData.GetSelCharItem(900006), JDItemTable.GetItemData(900006));

            AddListItem(ref currCol, ref i, sol_ifs, true);

            // The first row is kept so RefreshSolPrice can update its counters later.
            sol_enchant_list_item = currCol;

            #region 솔 아이템에 대해서는  Control 객체 Show 후 패치
            // Sol아이템 Placeholder
            Transform solPlaceholder = sol_enchant_list_item.transform.FindChildWithHided("sol_item_root");
            // AddListItem has just hidden sol_item_root for this row, as it does for every new
            // row, so it is re-enabled here after the cell is shown.
            solPlaceholder.gameObject.SetActive(true);

            // Up/Down 버튼
            Transform upSolButton = sol_enchant_list_item.transform.FindChildWithHided("up_sol_button");
            // Input delegates route presses on the up and down buttons to the hold handlers.
            upSolButton.GetComponentInCache<TileButtonHandler>(true).scriptWithMethodToInvoke = this;
            upSolButton.GetComponentInCache<TileButtonHandler>(true).SetInputDelegate(on_up_sol_button_press);

            Transform downSolButton = sol_enchant_list_item.transform.FindChildWithHided("down_sol_button");
            downSolButton.GetComponentInCache<TileButtonHandler>(true).scriptWithMethodToInvoke = this;
            downSolButton.GetComponentInCache<TileButtonHandler>(true).SetInputDelegate(on_down_sol_button_press);

            // 믹스 수량
            Transform soleValue = sol_enchant_list_item.transform.FindChildWithHided("sol_value");
            soleValue.GetComponentInCache<SpriteText>(true).Text = "0";

            // Exp Value
            Transform expValue = sol_enchant_list_item.transform.FindChildWithHided("exp_value");
            expValue.GetComponentInCache<SpriteText>(true).Text = "EXP 0";
            

            // Max Button
            Transform maxSoleButton = sol_enchant_list_item.transform.FindChildWithHided("max_sol_button");
            maxSoleButton.GetComponentInCache<TileButtonHandler>(true).scriptWithMethodToInvoke = this;
            // The max button calls max_sol_button by method name on this component.
            maxSoleButton.GetComponentInCache<TileButtonHandler>(true).methodToInvoke = "max_sol_button";

            //  Place Holder 객체에 Component 붙이지 말것.
            Transform SolIcon = sol_enchant_list_item.transform.FindChildWithHided("SolPlaceHolder");
            // Moves the first child of the cell's default icon placeholder, if any, into the sol
            // placeholder and resets its position and scale.
            Transform defaultIcon = SolIcon.parent.parent.FindChildWithHided("IconPlaceholder");
            Transform solInvenComponent = null;
            if (defaultIcon.childCount > 0) {
                solInvenComponent = defaultIcon.transform.GetChild(0);
            }

            if (solInvenComponent != null)
            {
                solInvenComponent.parent = SolIcon;

                solInvenComponent.localPosition = Vector3.zero;
                solInvenComponent.localScale = new Vector3(1, 1, 1);
            }
            Transform nameValue = SolIcon.parent.parent.FindChildWithHided("NameValue");
            nameValue.GetComponentInCache<SpriteText>(true).Text = TorchStringTable.Instance.GetString("pull_enchant_title");
            maxSoleButton.GetComponentInCache<TileButtonHandler>(true).Text = TorchStringTable.Instance.GetString("pull_enchant_button");
            #endregion
            // Counters start at zero for the fresh entry; the branch without the entry resets the
            // same values.
            sol_enchant_count = 0;
            _accumEnchantGold = 0;
            _enchantMaterials.Clear();
        }
        else
        {
            sol_enchant_list_item = null;
            sol_enchant_count = 0;
            _accumEnchantGold = 0;
            _enchantMaterials.Clear();
        }
        

        // Sorted items continue from cell index i, so with the extra entry they start in the
        // bottom cell of the first row.
        foreach (InvenItemForSort ifs in _sortedInven) {
            InvenItemListItemContainer.InvenItemInfo item_info = AddListItem(ref currCol, ref i, ifs);
        }
    }

    /// <summary>
    /// Hides the extra controls in a row; called for every row AddListItem starts.
    /// </summary>
    public void RemoveSolEnchantUI(InvenItemListItemContainer currCol)
    {
        Transform  child = currCol.transform.FindChildWithHided("sol_item_root");
        child.gameObject.SetActive(false);
    }

    /// <summary>
    /// Single-step increase, throttled by CheckSolContinueButton, then reclamped and redrawn.
    /// </summary>
    public void up_sol_button()
    {
        if (CheckSolContinueButton())
        {
            sol_enchant_count++;
            ReCheckSolCount();
            RefreshSolPrice();
            refreshButtonsForEnchant();
        }
    }

    /// <summary>
    /// Throttled single-step decrease, floored at 0 here rather than through ReCheckSolCount.
    /// </summary>
    public void down_sol_button()
    {
        if (CheckSolContinueButton())
        {
            sol_enchant_count--;
            if (sol_enchant_count < 0)
                sol_enchant_count = 0;

            RefreshSolPrice();
            refreshButtonsForEnchant();
        }
    }

    /// <summary>
    /// Time of the last accepted single-step press, read by the throttle.
    /// </summary>
    DateTime last_click_sol_button = DateTime.Now;
    DateTime first_click_sol_button = DateTime.Now;
    bool continues_sol_button_start = false;
    bool continues_sol_button_first = true;
    /// <summary>
    /// Accepts a press only when at least 0.05 s passed since the last accepted one, then records
    /// the new time; rejected presses leave it unchanged. Example: presses at 0, 0.03 and 0.06 s
    /// accept the first and third.
    /// </summary>
    private bool CheckSolContinueButton()
    {

        bool result = false;

        if ((DateTime.Now - last_click_sol_button).TotalSeconds < 0.05)
        {
            result = false;
        }
        else {
            
            last_click_sol_button = DateTime.Now;
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Clamps the sol count to 0..max, where max is the gem count for the experience still missing
    /// after the gauge target, and stores that max as the max-level price; returns false whenever
    /// it had to clamp.
    /// </summary>
    private bool ReCheckSolCount() {

        if (sol_enchant_count < 0)
        {
            sol_enchant_count = 0;
            return false;
        }
        _accumEnchantMaximunGem = GetEnchantMaximumGem(_itemInfo, _enchantAnimEndVal); // ReAssessable을 넘지 않는 Max값
        if (sol_enchant_count > _accumEnchantMaximunGem)
        {
            sol_enchant_count = (int)_accumEnchantMaximunGem;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Writes the count and its experience, 200 per unit (3 gives EXP 600), into the entry, then
    /// recentres icon and count; does nothing when the list has no entry.
    /// </summary>
    private void RefreshSolPrice()
    {
        if (sol_enchant_list_item != null)
        {
            Transform soleValue = sol_enchant_list_item.transform.FindChildWithHided("sol_value");
            Transform soleIcon = sol_enchant_list_item.transform.FindChildWithHided("sol_icon");
            soleValue.GetComponentInCache<SpriteText>(true).Text = sol_enchant_count.ToString();

            Transform expValue = sol_enchant_list_item.transform.FindChildWithHided("exp_value");
            expValue.GetComponentInCache<SpriteText>(true).Text = "EXP " + (sol_enchant_count * 200).ToString();

            UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { soleIcon, soleValue }, soleValue.parent, true, 5);
        }
    }

    /// <summary>
    /// Experience added by the sol count; the gauge tween, predicted level and entry text all use
    /// this figure.
    /// </summary>
    private int GetSolExp()
    {
        return sol_enchant_count * 200;
    }



    /// <summary>
    /// Sets the count straight to the GetEnchantMaximumGem result without ReCheckSolCount, then
    /// refreshes texts and buttons.
    /// </summary>
    public void max_sol_button()
    {
       
        _accumEnchantMaximunGem = GetEnchantMaximumGem(_itemInfo, _enchantAnimEndVal); // ReAssessable을 넘지 않는 Max값
        sol_enchant_count = (int)_accumEnchantMaximunGem ;
        RefreshSolPrice();
        refreshButtonsForEnchant();
    }

    /// <summary>
    /// Places one entry in the next cell. Even indices start a row container, taken from the pool
    /// when possible or created with the click handler and initialised, and use its top cell; odd
    /// indices use the current row's bottom cell. Example: indices 0 and 1 fill the first row,
    /// index 2 opens the second.
    /// </summary>
    private InvenItemListItemContainer.InvenItemInfo AddListItem(ref InvenItemListItemContainer currCol, ref int i, InvenItemForSort ifs, bool is_sol_inchant = false) {

        InvenItemListItemContainer.InvenItemInfo result;

        if (i++ % 2 == 0) {
            if (_invenItemPool.Count > 0) {
                currCol = _invenItemPool.Pop();
                _invenList.AddItem(currCol);
            } else {
                currCol = _invenList.CreateItem(_invenItemPrefab) as InvenItemListItemContainer;
                currCol.ClickHandler += onInvenClick;
                currCol.Init(false);
            }

            // i was already incremented, so this holds for every new row; the extra controls are
            // hidden and the reload turns them back on for the first row only when wanted.
            if (i != 0)
            {
                RemoveSolEnchantUI(currCol);
            }
            result = currCol.Top;
        } else {
            result = currCol.Bottom;
        }

        // The extra entry is shown with an explicit null icon; ordinary entries use the
        // two-argument Show.
        if (is_sol_inchant == true)
        {
            ifs.panel = result;
            result.Show(ifs.itemInfo, ifs.itemData, null);
        }
        else
        {
            ifs.panel = result;
            result.Show(ifs.itemInfo, ifs.itemData);
        }

        return result;
    }

    //
    // Jewel procedures
    //
    private void reloadInvenForJewel() {
        // Jewel mode lists all jewels in the jewel sort order without the extra entry.
        reloadInvenImpl(invenFilterJewel, _sortJewelType);
    }

    //
    // Button click function
    //
    private void slotButtonTab(int index) {
        // Only equipped sockets react: the socket is stored for removal, marked selected, and the
        // removal dialog opens; open or closed sockets do nothing here.
        if (index >= _jewelSlotButtons.Length)
            return;

        SlotButtonPanel     bp     = _jewelSlotButtons[index];
        if (bp.Equipped) {
            _separateBP = bp;
            bp.Select(true);
            showUnequipDialog();
        }
    }
    /// <summary>
    /// Slot button targets; blocked outside jewel mode or while a dialog is open.
    /// </summary>
    private void OnButtonSlot1()                    { if (_mode != ModifyMode.MODE_JEWEL || _tempDB != null) return; slotButtonTab(0); }
    private void OnButtonSlot2()                    { if (_mode != ModifyMode.MODE_JEWEL || _tempDB != null) return; slotButtonTab(1); }
    private void OnButtonSlot3()                    { if (_mode != ModifyMode.MODE_JEWEL || _tempDB != null) return; slotButtonTab(2); }
    /// <summary>
    /// Button entry; the bool overload is re-entered with true after the ancient-grade confirm.
    /// </summary>
    private void OnButtonEquip()                    { OnButtonEquip(false); }
    /// <summary>
    /// Equips the selected jewel into the chosen socket. ANCIENT and higher grades confirm first
    /// and re-enter with the flag set. A jewel with experience shows a warning and sends the
    /// request only on yes; otherwise the request starts now. In these last two paths the equip
    /// button is turned off right away.
    /// </summary>
    private void OnButtonEquip(bool acient_confirm) {
        if (_mode != ModifyMode.MODE_JEWEL || _tempDB != null)
            return;

        if (_inTransaction || _selectedBP == null || _selectedIP == null) {
            return;
        }

        if (acient_confirm == false && _selectedIP.ItemData.grade >= TorchItemDef.ItemData.Grade.ANCIENT)
        {
            DialogBackground.ShowYesNoDialogSimple(TorchStringTable.Instance.GetString("notice"),
           TorchStringTable.Instance.GetString("ancient_jewel_equip_confirm"),
           db =>
           {
               DialogBackground.DEFAULT_CALLBACK(db);
               if (db.Result == "DIALOG_BACKGROUND_YES")
               {
                   OnButtonEquip(true);
               }
           });
            return;
        }

        if (_selectedIP.ItemInfo.exp > 0) {
            DialogBackground.ShowYesNoDialogSimple(TorchStringTable.Instance.GetString("notice"),
                                                   TorchStringTable.Instance.GetString("modify_jewel_equip_warning"),
                                                   db =>
                                                       {
                                                           DialogBackground.DEFAULT_CALLBACK(db);
                                                           if (db.Result == "DIALOG_BACKGROUND_YES") {
                                                               // Ids are read when the player confirms, so they
                                                               // reflect the selection at that moment.
                                                               StartCoroutine(processEquipJewel(_itemInfo.iid, _selectedIP.ItemInfo.iid,
                                                                                                _selectedBP.OptionNo));
                                                           }
                                                       }
                                                  );
        } else {
            StartCoroutine(processEquipJewel(_itemInfo.iid, _selectedIP.ItemInfo.iid, _selectedBP.OptionNo));
        }
        // Turned off even while the warning is still open; the next refreshButtonsForJewel sets it
        // again.
        UIUtility.SetButtonEnabled(_jewelEquipButton, false);
        _jewelEquipPriceText.gameObject.SetActive(false);
        _jewelEquipButton.Text = TorchStringTable.Instance.GetString("inven_equip");
    }
    /// <summary>
    /// Opens item details for the selected cell; ignored while a dialog is open or nothing is
    /// selected.
    /// </summary>
    private void OnButtonInfo() {
        if (_tempDB != null)
            return;

        if (_selectedIP != null) {
            ItemDetailDialogController.ShowDetailForModify(_selectedIP.ItemInfo, _selectedIP.ItemData);
        }
    }

    /// <summary>
    /// Removes one listed item without rebuilding: each later item shifts back one cell with its
    /// icon, and the last used cell ends empty. If that cell is the top of its row, the row leaves
    /// the list and is pooled. Unknown ids do nothing. Example: items in cells 0 to 4, remove cell
    /// 1, items move to cells 1 to 3, and cell 4's row is pooled.
    /// </summary>
    private void removeInvenItemWithInfo(ulong iid) {
        InvenItemForSort    removal     = null;
        int                 i;
        for (i = 0; i < _sortedInven.Count; i++) {
            if (_sortedInven[i].itemInfo.iid == iid) {
                removal = _sortedInven[i];
                break;
            }
        }

        if (removal == null)
            return;

        _sortedInven.RemoveAt(i);
        InvenItemListItemContainer.InvenItemInfo    last    = removal.panel;
        last.Clear(true);

        for (; i < _sortedInven.Count; i++) {
            InvenItemForSort                        ifs             = _sortedInven[i];
            ItemInfo                                itemInfo        = ifs.itemInfo;
            TorchItemDef.ItemData                            itemData        = ifs.itemData;
            InvenItemListItemContainer.InvenItemInfo                info            = ifs.panel;
            Transform                               pIcon           = info.Icon;
            info.Clear(false);
            last.Show(itemInfo, itemData, pIcon);
            ifs.panel   = last;
            last        = info;
        }

        InvenItemListItemContainer  removeFrom  = last.Parent;
        if (removeFrom.Top == last) {
            _invenList.RemoveItem(removeFrom, false);
            removeFrom.Clear();

            _invenItemPool.Push(removeFrom);
        }
    }

    /// <summary>
    /// Sends an equip request; returns at once if another is in flight and leaves for the character
    /// scene on transport failure. On success it removes the jewel from stored items and the list,
    /// stores the updated target, recalculates stats for an equipped target, retargets to the
    /// answer's id, redraws header and sockets, sets gold and queues a notice.
    /// </summary>
    private IEnumerator processEquipJewel(ulong iidItem, ulong iidJewel, uint optionNo) {
        if (_inTransaction) {
            yield break;
        }

        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_EquipJewelReq(rpc, iidItem, iidJewel, optionNo));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode) {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.FAILED_GENERIC, SceneManager.Instance.moveToCharScene);
                yield break;
        }

        EquipJewelAns ans = Network.Instance.Deserialize<EquipJewelAns>(rpc._ans);
        if (ans.errorCode == ErrorCode.NO_ERROR) {
            // After a reconnect the list is rebuilt from stored data; otherwise only the selection
            // is cleared, since the jewel is removed from the list in place just below.
            if (rpc._reconnected) {
                reloadInvenForJewel();
                InventoryController.MarkInvenForReload();
            } else {
                clearInvenSelected();
            }

            JDGameData.RemoveSelCharItem(iidJewel);
            removeInvenItemWithInfo(iidJewel);
            JDGameData.UpdateSelCharItem(ans.itemInfo);
            InventoryController.MarkInvenForReload();
            if (ans.itemInfo.status == ItemStatus.ITEM_STATUS_EQUIPPED) {
                JDGameData.RecalculateAllStats();
            }

            _iid = ans.itemInfo.iid;
            clearSlotSelected();
            refreshJewelPanel(true);

            // Gold is replaced by the returned balance on every successful equip.
            JDGameData.Gold = ans.rest;

            TopMenuController.UpdateStat();
            string key = "modify_dialog_equip_jewel_success";
            NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString(key),
                                                NoticeManager.NoticeType.e_Etc, 2.0f);
        } else {
            if (rpc._reconnected) {
                refreshJewelPanel(true);
                reloadInvenForJewel();
            }

            ErrorDialog.ShowCommonError(ans.errorCode);
        }
    }

    /// <summary>
    /// Sends a removal request for one socket's jewel, paid with gems or gold. The answer's item
    /// replaces the stored target. When success is set the jewel returns as an item and a notice is
    /// queued; list, header and buttons are rebuilt either way and the balance goes to gems or gold
    /// by the answer's useGem. Without success, an ancient removal writes the balance to gems and
    /// any other shows the failure dialog.
    /// </summary>
    private IEnumerator processUnequipJewel(ulong iidItem, uint jewelItemType, uint optionNo, bool useGem, bool ancient_jewel) {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_UnequipJewelReq(rpc, iidItem, jewelItemType,
                                                                         optionNo, useGem));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        switch (rpc._errorCode) {
            case RPCContext.RPCError.SOCKET_ERROR:
                ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
                yield break;
            case RPCContext.RPCError.TIMEOUT:
                ErrorDialog.ShowCommonError(ErrorCode.FAILED_GENERIC, SceneManager.Instance.moveToCharScene);
                yield break;
        }

        UnequipJewelAns     ans         = Network.Instance.Deserialize<UnequipJewelAns>(rpc._ans);
        if (ans.errorCode == ErrorCode.NO_ERROR) {
            JDGameData.UpdateSelCharItem(ans.itemInfo);
            if (ans.itemInfo.status == ItemStatus.ITEM_STATUS_EQUIPPED) {
                JDGameData.RecalculateAllStats();
            }
            if (ans.success) {
                JDGameData.AddSelCharItem(ans.jewelItemInfo, false);
                string key = "modify_dialog_unequip_jewel_success";
                NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString(key),
                                                    NoticeManager.NoticeType.e_Etc, 2.0f);
            }
            InventoryController.MarkInvenForReload();

            // Target id taken from the answer before the redraw so the header lookup finds the
            // updated item.
            _iid    = ans.itemInfo.iid;
            clearSlotSelected();
            reloadInvenForJewel();
            refreshJewelPanel(true);
            refreshButtonsForJewel();
            if (ans.useGem) {
                JDGameData.Gem = ans.rest;
            } else {
                JDGameData.Gold = ans.rest;
            }
            TopMenuController.UpdateStat();

            if (!ans.success) {
                if (ancient_jewel)
                {
                    JDGameData.Gem = ans.rest;
                }
                else
                DialogBackground.ShowOKDialog("modify_dialog_separate_fail_title", "modify_dialog_separate_fail_content");
            }
        } else {
            if (rpc._reconnected) {
                refreshJewelPanel(true);
                reloadInvenForJewel();
                InventoryController.MarkInvenForReload();
            }

            ErrorDialog.ShowCommonError(ans.errorCode);
        }
    }

    //
    // for bottom menu controller
    //
    protected void setMode(ModifyMode mode, ulong iid) {
        // Retargets the menu: clears the cached record and definition so the refresh reloads them,
        // and destroys the previous icon so one is created for this item.
        _mode       = mode;
        _iid        = iid;
        _itemInfo   = null;
        _itemData   = null;
        if (_itemIcon != null) {
            _itemIcon.parent = null;
            Destroy(_itemIcon.gameObject);
            _itemIcon = null;
        }
        
        refreshModify();
    }

    /// <summary>
    /// Jewel-mode counterpart of OnEnchantTab.
    /// </summary>
    private void OnJewelTab() {
        if (_mode == ModifyMode.MODE_JEWEL) {
            return;
        }

        _mode = ModifyMode.MODE_JEWEL;
        clearInvenSelected();
        clearSlotSelected();

        refreshModify();
    }

    //
    // Dialog callback
    //

    private void showUnequipDialog() {
        // Opens the removal dialog for _separateBP. ANCIENT and higher grades get an OK/cancel
        // confirm that starts a non-gem removal flagged as ancient. Lower grades offer a gold
        // removal and a protected gem removal, each checking inventory space and balance first.
        if (_separateBP == null)
            return;

        TorchItemDef.ItemData itemData = _separateBP.ItemData;

        if (_separateBP.ItemData.grade >= TorchItemDef.ItemData.Grade.ANCIENT)
        {
            TorchStringTable    stringTable = TorchStringTable.Instance;

            uint        goldCost        = JewelEquipCostTable.Instance.GetUnequipGoldCost(itemData);
            uint        gemCost         = JewelEquipCostTable.Instance.GetUnequipGemCost(itemData);
            _tempDB = DialogBackground.CreateSquareDialogBackground();
            _tempDB._TitleText.Text = stringTable.GetString("modify_jewel_separate_title");
            _tempDB._ContentText.Text = string.Empty;

            _tempDB._ContentRoot = _separateAncientDialogContent;
            _tempDB._ButtonInfos = new[] { new DialogBackground.ButtonInfo(stringTable.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
                                          new DialogBackground.ButtonInfo(stringTable.GetString("ok"),
                                                                          "DIALOG_BACKGROUND_YES") };
            _tempDB._ContentWidth   = 700;
            _tempDB._ContentHeight  = 220;
            _tempDB._Callback       = db =>
            {
                string              result  = db.Result;
                DialogBackground.DEFAULT_CALLBACK(db);
                _tempDB = null;
                if (result.Equals("DIALOG_BACKGROUND_YES")) {
                    // Rechecked at confirm time, since a request may have started or the socket
                    // been cleared while the dialog was open.
                    if (_inTransaction || _separateBP == null) {
                        return;
                    }

                    StartCoroutine(processUnequipJewel(_iid, _separateBP.ItemData.id, _separateBP.OptionNo, false, true));
                }
            };

            _separateAncientDialogContentText.Text     = String.Format(stringTable.GetString("jewel_remove_confirm_message"), TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, ItemStatus.ITEM_STATUS_NORMAL));
            _separateAncientDialogDescText1.Text         = String.Format(stringTable.GetString("jewel_remove_confirm_description1") + "  ");
            _separateAncientDialogDescText2.Text         = String.Format(stringTable.GetString("jewel_remove_confirm_description2"), ancient_jewel_unequip_reward);
            // Centres the first description, gem icon and second description as one row inside the
            // content.
            UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { _separateAncientDialogDescText1.transform, _separateAncientDialogGemIcon.transform, _separateAncientDialogDescText2.transform }, _separateAncientDialogContent.transform);
            InventoryController.CreateAndPlaceInvenIcon(_separateAncientDialogIconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
            SlotButtonPanel.SetStonLevelIcon((int)UIConst.Menu.GetJewelGradeToIcon(itemData), _separateAncientDialogIconLevel, _separateAncientDialogIconLevel2);

            _tempDB.Apply();
            _tempDB.Show(false);
        }
        else 
        {
            TorchStringTable stringTable = TorchStringTable.Instance;

            uint goldCost = JewelEquipCostTable.Instance.GetUnequipGoldCost(itemData);
            uint gemCost = JewelEquipCostTable.Instance.GetUnequipGemCost(itemData);
            _tempDB = DialogBackground.CreateSquareDialogBackground();
            _tempDB._TitleText.Text = stringTable.GetString("modify_jewel_separate_title");
            _tempDB._ContentText.Text = string.Empty;

            _tempDB._ContentRoot = _separateDialogContent;
            // Result codes differ from the usual pattern: the gold option returns
            // DIALOG_BACKGROUND_NO and the gem option DIALOG_BACKGROUND_YES; cancel returns BACK
            // and does nothing.
            _tempDB._ButtonInfos = new[] { new DialogBackground.ButtonInfo(stringTable.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
                                          new DialogBackground.ButtonInfo(stringTable.GetString("modify_jewel_separate"),
                                                                          "DIALOG_BACKGROUND_NO", true, 0f,
                                                                          DialogBackground.InfoIconType.TYPE_GOLD,
                                                                          goldCost.ToString()),
                                          new DialogBackground.ButtonInfo(stringTable.GetString("modify_jewel_separate_protected"),
                                                                          "DIALOG_BACKGROUND_YES", true, 0f,
                                                                          DialogBackground.InfoIconType.TYPE_GEM,
                                                                          gemCost.ToString()) };
            _tempDB._ContentWidth   = 700;
            _tempDB._ContentHeight  = 220;
            _tempDB._Callback       = db =>
                {
                    string              result  = db.Result;
                    DialogBackground.DEFAULT_CALLBACK(db);
                    _tempDB = null;
                    if (result.Equals("DIALOG_BACKGROUND_YES")) {
                        if (_inTransaction || _separateBP == null) {
                            return;
                        }
                        // The inventory needs room for the returned jewel before either paid
                        // option proceeds.
                        if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize) {
                            ErrorDialog.ShowInvenFull();
                            return;
                        }

                        if (JDGameData.Gem < gemCost) {
                            ErrorDialog.ShowNotEnoughGem();
                            return;
                        }

                        StartCoroutine(processUnequipJewel(_iid, _separateBP.ItemData.id, _separateBP.OptionNo, true, false));
                    } else if (result.Equals("DIALOG_BACKGROUND_NO")) {
                        if (_inTransaction || _separateBP == null) {
                            return;
                        }
                        if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize) {
                            ErrorDialog.ShowInvenFull();
                            return;
                        }

                        if (JDGameData.Gold < goldCost) {
                            ErrorDialog.ShowNotEnoughGold();
                            return;
                        }
                        StartCoroutine(processUnequipJewel(_iid, _separateBP.ItemData.id, _separateBP.OptionNo, false, false));
                    }
                };
            _separateDialogContentText.Text = String.Format(stringTable.GetString("modify_jewel_separate_content"), TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, ItemStatus.ITEM_STATUS_NORMAL));
            // The failure chance from the cost table is shown as a percentage, e.g. 0.3 becomes
            // 30.
            _separateDialogDescText.Text = String.Format(stringTable.GetString("modify_jewel_separate_desc"), JewelEquipCostTable.Instance.GetUnequipFailProb(itemData) * 100.0f);
            InventoryController.CreateAndPlaceInvenIcon(_separateDialogIconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
            SlotButtonPanel.SetStonLevelIcon((int)UIConst.Menu.GetJewelGradeToIcon(itemData), _separateDialogIconLevel, _separateDialogIconLevel2);

            _tempDB.Apply();
            _tempDB.Show(false);
        }
    }

    /// <summary>
    /// Shows a one-button message whose text is formatted with per; it stays in _tempDB until
    /// closed.
    /// </summary>
    private void showLuckyJackpot(string titleKey, string msgKey, uint per) {
        _tempDB = DialogBackground.CreateClassicDialogBackground();
        _tempDB._TitleText.Text                     = TorchStringTable.Instance.GetString(titleKey);
        _tempDB._ContentText.Text                   = String.Format(TorchStringTable.Instance.GetString(msgKey), per);
        _tempDB._ButtonInfos                        = new[]{  new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok"))};
        _tempDB._Callback                           = db =>
                                                          {
                                                              _tempDB = null;
                                                              DialogBackground.DEFAULT_CALLBACK(db);
                                                          };
        _tempDB.Apply();
        _tempDB.Show(false);
    }

    //
    // Animations
    //
    private static void setTransformX(GameObject obj, float x) {
        // Sets only the local x, keeping y and z.
        Vector3         pos     = obj.transform.localPosition;
        pos.x                   = x;
        obj.transform.localPosition = pos;
    }
    /// <summary>
    /// Resting position: both panels at local x = 0.
    /// </summary>
    private void initAnimation() {
        setTransformX(_bottomLeftPanel, 0);
        setTransformX(_bottomRightPanel, 0);
    }
    /// <summary>
    /// Slide-in over 1.2 s with input locked. The left panel holds at -382 for 0.2 s, eases to 0 in
    /// 0.15 s, then runs Punch easing with change 60 over 0.85 s. The right panel starts at
    /// screenWidth - 382 (898 for a 1280 span), holds 0.1 s and eases to 0 in 0.15 s. Afterwards
    /// panels reset, the scene places the local character, the top menu is told, and input unlocks.
    /// </summary>
    private IEnumerator processShowAnimation() {
        float           screenWidth         = _anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x;

        UIManager.instance.LockInput();
        EZAnimation.Interpolator    leftPosAnimInterp   = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
        EZAnimation.Interpolator    leftPunchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);
        EZAnimation.Interpolator    rightPosAnimInterp  = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

        float           accumTime           = 0;
        float           rightStart          = screenWidth - 382;
        while (accumTime < 1.2f) {
            if (accumTime < 0.2f) {
                setTransformX(_bottomLeftPanel, -382);
            } else if (accumTime < 0.35f) {
                setTransformX(_bottomLeftPanel, leftPosAnimInterp(accumTime - 0.2f, -382, 382, 0.15f));
            } else {
                setTransformX(_bottomLeftPanel, leftPunchAnimInterp(accumTime - 0.35f, 0, 60, 0.85f));
            }

            if (accumTime < 0.1f) {
                setTransformX(_bottomRightPanel, rightStart);
            } else if (accumTime < 0.25f) {
                setTransformX(_bottomRightPanel, rightPosAnimInterp(accumTime - 0.1f, rightStart, 0 - rightStart, 0.15f));
            } else {
                setTransformX(_bottomRightPanel, 0);
            }

            yield return null;
            // Time advances after the yield, so the first frame draws the start positions; each
            // step is capped at 1/30 s so a slow frame cannot skip the motion.
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);

        }

        initAnimation();
        SceneManager.PlaceLocalPCForUI();
        TopMenuController.OnBottomMenuAnimationDone();

        UIManager.instance.UnlockInput();
        
    }
    /// <summary>
    /// Slide-out over 0.25 s with input locked: the right panel eases to screenWidth - 382 in 0.15
    /// s while the left holds 0.1 s and then eases to -382 in 0.15 s. Input unlocks before the
    /// object is deactivated.
    /// </summary>
    private IEnumerator processHideAnimation() {
        float           screenWidth         = _anchorRight.transform.localPosition.x - _anchorLeft.transform.localPosition.x;
        UIManager.instance.LockInput();
        EZAnimation.Interpolator    posAnimInterp   = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

        float           accumTime           = 0;
        float           rightEnd            = screenWidth - 382;
        while (accumTime < 0.25f) {
            if (accumTime < 0.1f) {
                setTransformX(_bottomLeftPanel, 0);
            } else {
                setTransformX(_bottomLeftPanel, posAnimInterp(accumTime - 0.1f, 0, -382, 0.15f));
            }

            if (accumTime < 0.15f) {
                setTransformX(_bottomRightPanel, posAnimInterp(accumTime, 0, rightEnd, 0.15f));
            } else {
                setTransformX(_bottomRightPanel, rightEnd);
            }

            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);

        }

        UIManager.instance.UnlockInput();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Jewel counterpart of ShowEnchant: pushes the menu and switches it to jewel mode for this
    /// item id.
    /// </summary>
    public static void ShowJewel(ulong iid) {
        TopMenuController.PushBottomMenu<ModifyController>("Menu_Modify", "UISTACK_MODIFY",
                                                           ctrl =>
                                                               {
                                                                   ctrl.setMode(ModifyMode.MODE_JEWEL, iid);
                                                               });
    }
    
    /// <summary>
    /// Gems needed to cover the experience still missing up to maxExp, at PriceTable.enchantGemExp
    /// experience per gem, rounded up; e.g. 900 missing at 250 per gem gives ceil(3.6) = 4.
    /// </summary>
    private uint GetEnchantMaximumGem(obritia.Common.ItemInfo item_info, float target_exp)
    {
        return (uint)System.Math.Ceiling((item_info.maxExp - target_exp) / PriceTable.enchantGemExp);
    }
}
