/*
 * Shows the result of a one-on-one death match. ShowResultAsync instantiates the prefab and puts
 * it on the UI stack under UISTACK_GRESULT, then calls ShowResult with the end notification.
 * ShowResult stores that notification, clears the reward slots and calls refreshContent.
 * refreshContent fills the win/lose title and rewards, the point breakdown and ladder gauge, the
 * avatar experience markers and the win-streak offer, and it resets the local PC for display.
 * processResultAnim then plays the stat and reward animations with all three buttons disabled.
 * SetPoint also writes the new ladder values back into the shared DeathMatchContext ladder record.
 * Close and replay leave the room and change scene; keep-streak spends gems through an RPC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia;
using obritia.Common;
using obritia.Game;
using UnityEngine;

public class GameOneOnOneResultDialogController : UIStackContent
{
  public EZScreenPlacement[] _anchors;
  public AutoSimpleSprite _resultTitle;
  public AutoSimpleSprite _prevGrade;
  public AutoSimpleSprite _prevSubGrade;
  public AutoSimpleSprite _currGrade;
  public AutoSimpleSprite _currSubGrade;
  public TileButtonHandler _closeButton;
  public TileButtonHandler _replayButton;
  public TileButtonHandler _winStreakButton;
  public SpriteText _pointWin;
  public SpriteText _pointUser;
  public SpriteText _pointBonus;
  public SpriteText _pointTotal;
  public SpriteText _currPoint;
  public SpriteRoot _pointGauge;
  public SpriteText _rankChange;
  public SpriteText _streakWinNum;
  public SpriteText _streakWinGem;
  public GameObject _rewardPanel;
  public BatchAnimationController _statAnim;
  /// <summary>
  /// Paired with _rewardEntries by index: processResultAnim plays _rewardAnims[i] for each assigned
  /// _rewardEntries[i].
  /// </summary>
  public BatchAnimationController[] _rewardAnims;
  public GameResultDialogControllerBase.ItemEntry[] _rewardEntries;
  /// <summary>
  /// Only element 0 is ever filled or hidden by this class.
  /// </summary>
  public GameResultDialogControllerBase.ItemEntry[] _bonusRewradEntries;
  public Transform _charPlaceholder;

  /// <summary>
  /// Set by ShowResult. When it is null, refreshContent shows the empty fallback layout, and
  /// getDeathMatchRecord returns null.
  /// </summary>
  private DeathMatchEndNoti _endNoti;
  private int _totalGradePoint;
  /// <summary>
  /// The running result animation, kept so that a repeated ShowResult can stop it before starting a
  /// new one.
  /// </summary>
  private Coroutine _resultAnim;
  /// <summary>
  /// True only while the keep-streak RPC is in flight.
  /// </summary>
  private bool _keepStreakTransaction;

  public GameObject _avatarPoint;
  /// <summary>
  /// Index 0 holds the avatar weapon marker and index 1 the avatar costume marker;
  /// _avatarPointBottom uses the same layout.
  /// </summary>
  public AvatarPoint[] _avatarPointTop;
  public AvatarPoint[] _avatarPointBottom;
  [System.Serializable]
  public class AvatarPoint
  {
    public GameObject Obj;
    public GameObject PointUp;
    public GameObject PointMax;
  }
  /// <summary>
  /// The back key behaves exactly like the close button and always reports that it was handled.
  /// </summary>
  public override bool OnUIStackManagerBack()
  {
    OnCloseButton();
    return true;
  }
  
  public void OnCloseButton()
  {
    // The enabled state doubles as a guard. Presses are ignored while processResultAnim runs and
    // after the first close, because the buttons are disabled below before leaving.
    if (!_closeButton.controlIsEnabled)
    {
      return;
    }
    TorchPCLocalController ctrl = ObjectManager.Instance.GetLocalPCController();
    if (ctrl != null)
    {
      ctrl.EquipAllParts();
    }

    UIUtility.SetButtonEnabled(_closeButton, false);
    UIUtility.SetButtonEnabled(_replayButton, false);
    UIUtility.SetButtonEnabled(_winStreakButton, false);
    Network.Instance.SendLeaveRoom();
    SceneManager.PlaceLocalPCForUI();
    SceneManager ss = SceneManager.Instance;
    if (ss != null)
    {
      // Solo PVP ladder matches return to the one-on-one tab of the death match scene. Friendly
      // matches and every other case go back to the village.
      if (JDConfig.Instance.IsPVP_Solo() && DeathMatchContext.Instance.IsFriendlyMatch)
      {
        ss.StartCoroutine(ss.GoToVillage());
      }
      else if (JDConfig.Instance.IsPVP_Solo() && DeathMatchContext.Instance.IsUserLadderMatch)
      {
        ss.StartCoroutine(ss.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE"));
      }
      else
      {
        ss.StartCoroutine(ss.GoToVillage());
      }
    }
  }
  
  public void OnReplay()
  {
    if (!_replayButton.controlIsEnabled)
    {
      return;
    }
    // Sets the static replay flag, then reuses the normal close path, so the replay is triggered
    // by the same room leave and scene change.
    DeathMatchController.is_replay = true;
    OnCloseButton();
  }

  public void OnKeepStreak()
  {
    if (!_winStreakButton.controlIsEnabled)
    {
      return;
    }
    uint objectId = ObjectManager.Instance.GetLocalPCObjectId();
    obritia.Game.DeathMatchRecord dmRec = getDeathMatchRecord(objectId);
    if (dmRec != null)
    {
      // Compares the locally cached gem balance with the record's price before calling the server.
      // The server can still reject the spend with the same error, which processKeepStreakWin
      // handles.
      if (JDGameData.Gem < dmRec.keepStreakGem)
      {
        showNotEnoughGemError();
      }
      else
      {
        StartCoroutine(processKeepStreakWin(dmRec.keepStreakGem));
      }
    }
  }

  void showNotEnoughGemError()
  {
    // Queues the notice only when nothing is already showing, so repeated presses do not stack
    // copies.
    if (!NoticeManager.Instance.IsShowing())
    {
      NoticeManager.Instance.QueueMessage(
        TorchStringTable.Instance.GetString(ErrorCode.Game__LADDER_HAS_NOT_ENOUGH_GEM.ToString()),
        NoticeManager.NoticeType.e_SystemNotice,
        2);
    }
  }

  System.Collections.IEnumerator processKeepStreakWin(uint gemPrice)
  {
    _keepStreakTransaction = true;
    TorchSpinner.Instance.ShowSpinner(true);
    RPCContext rpc = new RPCContext();
    rpc.AutoReconnect = false;
    yield return StartCoroutine(Network.Instance.RPC_KeepStreakReq(rpc, gemPrice));
    TorchSpinner.Instance.ShowSpinner(false);
    _keepStreakTransaction = false;    
    // Transport failures show the RPC-failed error and close the connection once the dialog is
    // dismissed. Other transport codes fall through to deserialization.
    switch (rpc._errorCode)
    {
    case RPCContext.RPCError.OK:
      break;
    case RPCContext.RPCError.TIMEOUT:
    case RPCContext.RPCError.SOCKET_ERROR:
      ErrorDialog.ShowCommonError(ErrorCode.Network__RPC_FAILED, delegate(DialogBackground temp) 
      {
        DialogBackground.DEFAULT_CALLBACK(temp);
		    Network.Instance.GracefulClose();
      });
      yield break;
    }
    KeepStreakAns ans = Network.Instance.Deserialize<KeepStreakAns>(rpc._ans);
    if (ans.errorCode != ErrorCode.OK)
    {
      if (ans.errorCode == ErrorCode.Game__LADDER_HAS_NOT_ENOUGH_GEM)
      {
        showNotEnoughGemError();
      }
      else
      {
        ErrorDialog.ShowCommonError(ans.errorCode);
      }
      yield break;
    }
    // The price is deducted locally. For example, 120 gems with a price of 50 leaves 70. Only the
    // streak count is taken from the answer.
    JDGameData.Gem = (uint)(JDGameData.Gem - gemPrice);    
    TorchStringTable st = TorchStringTable.Instance;
    if (st != null)
    {     
      _streakWinNum.Text = string.Format(st.GetString("winstreak_success"), ans.streak);
      // The button is hidden after a successful keep, so the offer cannot be bought twice.
      _winStreakButton.gameObject.SetActive(false);
    }
  }
  
  void refreshContent()
  {
    // Replay is hidden in friendly matches before either layout is chosen.
    if (DeathMatchContext.Instance.IsFriendlyMatch)
    {
      _replayButton.gameObject.SetActive(false);
    }
    if (_endNoti != null)
    {
      SetResultTitle();
      SetPoint();
      CalulateAvaterPoint();
      SetStreakWin();
    }
    else
    {
      // Without a notification, title tile 2 is shown (the same tile used for non-win, non-loss
      // outcomes), all point texts are blanked, and the streak and reward UI are hidden.
      _resultTitle.TileIndex = 2;
      _pointWin.Text = string.Empty;
      _pointUser.Text = string.Empty;
      _pointBonus.Text = string.Empty;
      _pointTotal.Text = string.Empty;
      _streakWinNum.Text = string.Empty;
      _totalGradePoint = 0;
      _winStreakButton.gameObject.SetActive(false);
      _rewardPanel.gameObject.SetActive(false);
    }
    // The local PC is stripped of its wing, state and item abnormal before being placed in the
    // dialog's character placeholder.
    TorchPCLocalController ctrl = ObjectManager.Instance.GetLocalPCController();
    if (ctrl != null)
    {
      var customizer = ctrl.gameObject.GetComponent<TorchCharacterCustomizer>();
      if (customizer != null)
      {
        customizer.UnloadWing();
      }
      ctrl.ResetPCState();
      ctrl.RemoveItemAbnormal();      
    }
    if (_charPlaceholder != null)
    {
      SceneManager.PlaceLocalPCForUI(_charPlaceholder);
    }
  }

  void SetResultTitle()
  {
    DeathMatchContext dm = DeathMatchContext.Instance;
    if (dm != null)
    {
      List<ItemInfo> rewardItems = null;
      List<ItemInfo> bonusItems = null;

      // The winner field is read from the red team's point of view. A red-team player with e_Loser
      // sees tile 1 and loseRewards, while a blue-team player with e_Loser sees tile 0 and
      // winRewards. Tile 0 therefore means the local player won, and tile 1 means they lost. Any
      // other value gives tile 2 with no rewards.
      if (dm.IsRedTeam)
      {        
        switch (_endNoti.winner)
        {
        case obritia.Game.DeathMatchEndNoti.Winner.e_Loser: // red team is loser
          _resultTitle.TileIndex = 1;
          rewardItems = _endNoti.loseRewards;
          bonusItems = _endNoti.streakItems;
          break;
        case obritia.Game.DeathMatchEndNoti.Winner.e_Winner: // red team is winner
          _resultTitle.TileIndex = 0;
          rewardItems = _endNoti.winRewards;
          bonusItems = _endNoti.streakItems;
          break;
        default:
          _resultTitle.TileIndex = 2;
          break;          
        }
      }
      else
      {        
        switch (_endNoti.winner)
        {
        case obritia.Game.DeathMatchEndNoti.Winner.e_Loser:
          _resultTitle.TileIndex = 0;
          rewardItems = _endNoti.winRewards;
          bonusItems = _endNoti.streakItems;
          break;
        case obritia.Game.DeathMatchEndNoti.Winner.e_Winner:
          _resultTitle.TileIndex = 1;
          rewardItems = _endNoti.loseRewards;
          bonusItems = _endNoti.streakItems;
          break;
        default:
          _resultTitle.TileIndex = 2;
          break;
        }  
      } 

      // Slots fill in order from index 0. Items missing from the item table are skipped without
      // using a slot, and filling stops when the slots run out. For example, 3 items with the
      // second unknown and 4 slots fill slots 0 and 1. Each assigned panel starts inactive.
      if (rewardItems != null && rewardItems.Count > 0)
      {
        int index = 0;
        foreach (ItemInfo i in rewardItems)
        {
          if (index >= _rewardEntries.Length)
          {
            break;
          }
          TorchItemDef.ItemData item = JDItemTable.GetItemData(i.itemType);  
          if (item == null)
          {
            continue;
          }
          GameResultDialogControllerBase.ItemEntry entry = _rewardEntries[index++];
          entry.Assign(i, item, TorchItemDef.ItemIconType.IconType_Inven);
          entry.Panel.gameObject.SetActive(false);
        }
      }
      else
      {
        // With no rewards the whole reward panel is hidden, including the slots.
        _rewardPanel.gameObject.SetActive(false);
      }
      //bonus item
      if (bonusItems != null && bonusItems.Count > 0)
      {
        
        if (bonusItems.Count > 0)
        {
          // Every known bonus item is assigned to the same single entry, so only the last known
          // item in the list stays displayed.
          foreach (ItemInfo i in bonusItems)
          {
            TorchItemDef.ItemData item = JDItemTable.GetItemData(i.itemType);
            if (item == null)
            {
              continue;
            }
            GameResultDialogControllerBase.ItemEntry entry = _bonusRewradEntries[0];
            entry.Assign(i, item, TorchItemDef.ItemIconType.IconType_Inven);
          }
        }
        else
        {
          _bonusRewradEntries[0].Panel.gameObject.SetActive(false);
        }
      }
      else
      {
        _bonusRewradEntries[0].Panel.gameObject.SetActive(false);
      }
    }
  }
  
  void SetPoint()
  {
    TorchStringTable st = TorchStringTable.Instance;
    // Index of point entries by object id. A duplicate objectId in pointInfos makes Dictionary.Add
    // throw.
    Dictionary<uint, DeathMatchEndNoti.PointInfo> ptInfos = new Dictionary<uint, DeathMatchEndNoti.PointInfo>();
    uint objectId = ObjectManager.Instance.GetLocalPCObjectId();

    if (st != null)
    {
      foreach (DeathMatchEndNoti.PointInfo p in _endNoti.pointInfos)
      {
        ptInfos.Add(p.objectId, p);  
      }
      DeathMatchEndNoti.PointInfo pointInfo;      
      ptInfos.TryGetValue(objectId, out pointInfo);
      // When the local player has no point entry, every line shows +0 and the total is 0.
      if (pointInfo != null)
      {
        _pointWin.Text = string.Format("{0} +{1}",
          st.GetString("death_rank_point_win"),
          pointInfo.oneVsOneWinPoint);
        _pointUser.Text = string.Format("{0} +{1}",
          st.GetString("death_rank_point_user"),
          pointInfo.killBonusPoint);
        _pointBonus.Text = string.Format("{0} +{1}",
          st.GetString("death_rank_point_bonus"),
          pointInfo.starBonusPoint);
        _pointTotal.Text = pointInfo.totalPoint.ToString();
        _totalGradePoint = (int)pointInfo.totalPoint;
      }
      else
      {
        _pointWin.Text = string.Format("{0} +{1}", st.GetString("death_rank_point_win"), 0);
        _pointUser.Text = string.Format("{0} +{1}", st.GetString("death_rank_point_user"), 0);
        _pointBonus.Text = string.Format("{0} +{1}", st.GetString("death_rank_point_bonus"), 0);
        _pointTotal.Text = "0";
        _totalGradePoint = 0;
      }
    }
    // Only the first record whose objectId matches the local PC is used; the break at the end
    // stops the loop.
    foreach (obritia.Game.DeathMatchRecord dmRec in _endNoti.deathMatchRecs)
    {
      if (dmRec.objectId != objectId)
      {
        continue;
      }
      int prevGrade, prevSubGrade;
      DeathMatchLadderRecord lr = DeathMatchContext.Instance.LadderRecord;
      // The left icons show the record's current ladderGrade. The right icons show the next grade,
      // or the same grade when already at the top.
      UIConst.Menu.TierToIconIndex(dmRec.ladderGrade, out prevGrade, out prevSubGrade);
      _prevGrade.TileIndex = prevGrade;
      _prevSubGrade.TileIndex = prevSubGrade;

      // Progress is measured inside the current grade's band. For example, now=1000, next=1500 and
      // point=1200 give 200/500, shown as "40.0%" with the gauge truncated to 0.4.
      var gradeGage = (float)(dmRec.nextLadderGradePoint - dmRec.nowLadderGradePoint);
      var inGradeGage = (float)(dmRec.ladderPoint - dmRec.nowLadderGradePoint);
      _currPoint.Text = string.Format("{0:0.0}%", inGradeGage * 100 / gradeGage);
      _pointGauge.TruncateRight(inGradeGage / gradeGage);
      // A nextLadderGradePoint of 0 marks the top grade. The text becomes MAX and the gauge is
      // forced full, overwriting the values computed just above.
      if (dmRec.nextLadderGradePoint == 0)
      {
        UIConst.Menu.TierToIconIndex(dmRec.ladderGrade, out prevGrade, out prevSubGrade);
        _currGrade.TileIndex = prevGrade;
        _currSubGrade.TileIndex = prevSubGrade;
        _currPoint.Text = "MAX";
        _pointGauge.TruncateRight(1.0f);
      }
      else
      {
        UIConst.Menu.TierToIconIndex(dmRec.ladderGrade + 1, out prevGrade, out prevSubGrade);
        _currGrade.TileIndex = prevGrade;
        _currSubGrade.TileIndex = prevSubGrade;
      }
      if (dmRec.nextLadderGradeRank != 0)
      {
        string rankDir = "-";
        // The old seasonRank minus the new rank is positive when the player climbed. For example,
        // 50 to 42 gives a green marker with 8, a drop gives a red marker with the magnitude, and
        // no change shows "-".
        int rankChange = (int)(lr.seasonRank - dmRec.ladderRank);
        if (rankChange > 0)
        {          
          rankDir = string.Format("{0}{1}", "[#00FF00]ⓤ[#]", rankChange);
        }
        else if (rankChange < 0)
        {
          rankDir = string.Format("{0}{1}", "[#FF0000]ⓓ[#]", -rankChange);
        }

        _rankChange.gameObject.SetActive(true);
        _rankChange.Text = string.Format("{0} {1}({2})/{3}",
          st.GetString("ranking"),
          dmRec.ladderRank, rankDir, dmRec.nextLadderGradeRank);
      }
      else
      {
        _rankChange.gameObject.SetActive(false);
      }
      // These comparisons read the old seasonGrade and seasonRank, so they must stay before the
      // record fields are overwritten. GradeDirty becomes true only when the grade went up.
      DeathMatchContext.Instance.GradeDirty = dmRec.ladderGrade > lr.seasonGrade;
      lr.seasonGrade = dmRec.ladderGrade;
      lr.ladderStreak = dmRec.ladderStreak;
      lr.seasonPoint = dmRec.ladderPoint;
      lr.seasonRank = dmRec.ladderRank;
      break;
    }
  }

  /// <summary>
  /// Each avatar item first updates the selected character's data. A weapon marker goes to top slot
  /// 0 unless a top slot is already active, in which case it goes to bottom slot 0; costumes use
  /// slot 1 the same way. For example, a weapon then a costume gives top[0], then bottom[1]. Each
  /// marker shows PointUp when GetAvatarExp says the item can still gain experience, and PointMax
  /// otherwise.
  /// </summary>
  void CalulateAvaterPoint()
  {
    if (_endNoti.avatarItems.Count > 0)
    {
      // The parent is activated first because the placement test checks activeInHierarchy, which
      // is false for every child while the parent is inactive.
      _avatarPoint.SetActive(true);
      foreach (ItemInfo item in _endNoti.avatarItems)
      {
        AvatarEnchantTable aet = AvatarEnchantTable.Instance;
        JDGameData.UpdateSelCharItem(item);
        TorchItemDef.ItemData item_table = JDItemTable.GetItemData(item.itemType);
        
        if (item_table.category == TorchItemDef.ItemCategory.AvatarWeapon)
        {
          if (_avatarPointTop[0].Obj.activeInHierarchy == true || _avatarPointTop[1].Obj.activeInHierarchy == true)
          {
            _avatarPointBottom[0].Obj.SetActive(true);
            if (GetAvatarExp(item))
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
            if (GetAvatarExp(item))
            {
              _avatarPointTop[0].PointUp.SetActive(true);
            }
            else
            {
              _avatarPointTop[0].PointMax.SetActive(true);
            }
          }
        }
        if (item_table.category == TorchItemDef.ItemCategory.AvatarCostume)
        {
          if (_avatarPointTop[0].Obj.activeInHierarchy == true || _avatarPointTop[1].Obj.activeInHierarchy == true)
          {
            _avatarPointBottom[1].Obj.SetActive(true);
            if (GetAvatarExp(item))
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
            if (GetAvatarExp(item))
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
  /// Returns true when the item's experience within its current level is below that level's span.
  /// The table values are treated as cumulative: level 0 compares exp to point(0), and levels 1 to
  /// 4 subtract point(lv-1). For example, with point(1)=100 and point(2)=250, level 2 at exp 220
  /// gives 120 &lt; 150, so the result is true. Levels above 4 compare 1 with 1 and return false.
  /// </summary>
  bool GetAvatarExp(ItemInfo info)
  {
    AvatarEnchantTable aet = AvatarEnchantTable.Instance;
    uint e_lv;
    uint e_exp;
    uint e_max_exp;
    e_lv = info.enchantLevel;
    if (e_lv < 1)
    {
      e_max_exp = aet.GetAvatarLevelUpPoint(e_lv);
      e_exp = info.exp;
    }
    else if (e_lv >= 1 && e_lv <= 4)
    {
      e_max_exp = aet.GetAvatarLevelUpPoint(e_lv ) - aet.GetAvatarLevelUpPoint(e_lv - 1);
      e_exp = info.exp - aet.GetAvatarLevelUpPoint(e_lv - 1);
    }
    else
    {
      e_max_exp = 1;
      e_exp = 1;
    }
    if (e_exp < e_max_exp)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Friendly matches hide all streak UI. A nonzero streak shows the success text with no button. A
  /// zero streak shows the keep offer with its gem price only when keepStreakGem is nonzero;
  /// otherwise the text is blank.
  /// </summary>
  void SetStreakWin()
  {
    if (DeathMatchContext.Instance.IsFriendlyMatch)
    {
      _streakWinNum.gameObject.SetActive(false);
      _winStreakButton.gameObject.SetActive(false);
      return;
    }
    uint objectId = ObjectManager.Instance.GetLocalPCObjectId();
    obritia.Game.DeathMatchRecord dmRec = getDeathMatchRecord(objectId);
    if (dmRec != null)
    {      
      TorchStringTable st = TorchStringTable.Instance;
      if (st != null)
      {
        if (dmRec.ladderStreak != 0)
        {          
          _streakWinNum.Text = string.Format(st.GetString("winstreak_success"), dmRec.ladderStreak);
          _winStreakButton.gameObject.SetActive(false);
        }
        else
        {
          if (dmRec.keepStreakGem == 0)
          {
            _streakWinNum.Text = string.Empty;
            _winStreakButton.gameObject.SetActive(false);
          }
          else
          {
            _winStreakButton.gameObject.SetActive(true);
            _streakWinGem.Text = dmRec.keepStreakGem.ToString();
            _streakWinNum.Text = st.GetString("winstreak_fail");
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Returns the first record with a matching objectId, or null when there is no notification or no
  /// match.
  /// </summary>
  obritia.Game.DeathMatchRecord getDeathMatchRecord(uint objectId)
  {
    if (_endNoti == null)
    {
      return null;
    }
    foreach (obritia.Game.DeathMatchRecord dmRec in _endNoti.deathMatchRecs)
    {
      if (dmRec.objectId != objectId)
      {
        continue;
      }
      return dmRec;
    }
    return null;
  }
  
  System.Collections.IEnumerator processResultAnim()
  {
    UIUtility.SetButtonEnabled(_closeButton, false);
    UIUtility.SetButtonEnabled(_replayButton, false);
    UIUtility.SetButtonEnabled(_winStreakButton, false);
    if (_statAnim != null)
    {
      // The stat animation is skipped for avatar PVP and for friendly PVP matches.
      if (JDConfig.Instance.IsPVP_Avatar() ||
          (JDConfig.Instance.IsPVP() && DeathMatchContext.Instance.IsFriendlyMatch))
      {
        _statAnim.gameObject.SetActive(false);
      }
      else
      {
        _statAnim.gameObject.SetActive(true);
        yield return StartCoroutine(_statAnim.ProcessBatchPlay());
      }      
    }
    if (_rewardEntries[0].Assigned)
    {
      // Reward animations play one after another and stop at the first unassigned slot. This
      // relies on SetResultTitle filling slots contiguously from 0.
      for (int index = 0; index < _rewardEntries.Length; index++)
      {
        if (!_rewardEntries[index].Assigned)
        {
          break;
        }
        yield return StartCoroutine(_rewardAnims[index].ProcessBatchPlay());
      }
    }    
    // All three buttons are re-enabled even if hidden; the hidden ones keep their GameObject
    // inactive, so they stay unusable.
    UIUtility.SetButtonEnabled(_closeButton, true);
    UIUtility.SetButtonEnabled(_replayButton, true);
    UIUtility.SetButtonEnabled(_winStreakButton, true);
  }

  /// <summary>
  /// The result is dropped silently if the stack manager, the instantiated object or its controller
  /// is missing. The UISTACK_GRESULT tag is what GetCtrl and Showing look up later.
  /// </summary>
  public static void ShowResultAsync(DeathMatchEndNoti endNoti)
  {
      UIStackManager uim = UIStackManager.Instance;

      if (uim == null)
      {
        return;
      }

      uim.InstantiateWithCachedPrefabAsync("Game_Dialog_OneOnOne_Result", delegate(GameObject resultObj)
      {
        if (resultObj == null)
        {
          return;
        }
        GameOneOnOneResultDialogController ctrl = resultObj.GetComponent<GameOneOnOneResultDialogController>();
        if (ctrl == null)
        {
          return;
        }
        uim.AddNearest("UISTACK_GRESULT", resultObj);
        uim.Position();
        ctrl.ShowResult(endNoti);
      });
  }

  void ShowResult(DeathMatchEndNoti endNoti)
  {
    JDConfig.Instance.SetMenuPhase(true, false);
    // The notification must be stored and the entries cleared before refreshContent runs.
    // Otherwise Assigned flags left over from a previous showing would make processResultAnim play
    // stale reward slots.
    _endNoti = endNoti;
    _totalGradePoint = 0;
    foreach (EZScreenPlacement anchor in _anchors)
    {
      anchor.PositionOnScreen();
    }
    foreach (GameResultDialogControllerBase.ItemEntry entry in _rewardEntries)
    {
      entry.Clear();
    }
    refreshContent();
    if (_resultAnim != null)
    {
      StopCoroutine(_resultAnim);
    }
    _resultAnim = StartCoroutine(processResultAnim());
  }
  
  public static bool Showing()
  {
    GameOneOnOneResultDialogController ctrl = GetCtrl(UIStackManager.Instance);
    // Reports false when no tagged dialog exists; otherwise it reflects the object's own active
    // flag.
    return ctrl != null ? ctrl.gameObject.activeSelf : false;
  }

  static GameOneOnOneResultDialogController GetCtrl(UIStackManager uim)
  {
    if (uim != null)
    {
      GameObject go = uim.ObjectByTag("UISTACK_GRESULT");
      if (go != null)
      {
        return go.GetComponent<GameOneOnOneResultDialogController>();
      }      
    }
    return null;
  }
}
