/*
 * Shows the pass-ticket result dialog and fills it. ShowTicketResult reuses the content object
 * parked in the UI stack under its tag, or instantiates the prefab if there is none. It then wraps
 * that object in a classic dialog background and hands the rewards, avatar items and experience
 * numbers to Apply. Apply stores the start and gained experience, updates the stored player
 * experience or plays the level-up effect, and builds one title row plus item rows per reward. It
 * then switches on avatar markers and starts two coroutines: one eases the experience gauge over
 * about one second through animateExp, the other scrolls the list. Closing runs onDialogCallback,
 * which hides the object and parks it back in the stack under the same tag so the next call reuses
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;

public class GamePassTicketResultDialogController : MonoBehaviour {
  [System.Serializable]
  public class AvatarPoint {
    public GameObject Obj;
    public GameObject PointUp;
    public GameObject PointMax;
  }

  public UIScrollList   _contentList;
  public GameObject     _contentPrefab;
  public GameObject     _contentTitle;

  public SpriteText     _expUp;
  public GameObject     _exp2xIcon;
  public SpriteText     _expAnimValue;
  public SpriteRoot     _expAnimGaugeBottom;
  public SpriteRoot     _expAnimGaugeTop;

  public SpriteText     _levelLow;
  public SpriteText     _levelHigh;

  /// <summary>
  /// Set by Apply before processExpAnim starts; the coroutine reads this and m_unExpGain every
  /// frame.
  /// </summary>
  private uint          m_unExpStart;
  private uint          m_unExpGain;

  /// <summary>
  /// Assigned just before Apply and read only in onDialogCallback, where null is allowed.
  /// </summary>
  private StageController m_cParent;
  //키우기관련
  public GameObject             _avatarPoint;                  
  /// <summary>
  /// Index 0 holds a weapon and index 1 a costume; Apply indexes both directly, so each array needs
  /// at least two entries.
  /// </summary>
  public AvatarPoint[]          _avatarPointTop;               
  public AvatarPoint[]          _avatarPointBottom;               

  public static void ShowTicketResult(
    List<RewardInfo>    i_liRewardList,
    List<ItemInfo>      avatarItems,
    uint                i_unStartExp,
    uint                i_unGainExp,
    bool                i_bUseExpBooster,
    StageController     i_cParent
  ) {
    UIStackManager	uim = UIStackManager.Instance;
    if ( uim != null ) {
			// A cached object is removed from the stack so it can be reused; onDialogCallback adds
			// it back with this tag.
			GameObject uod = uim.ObjectByTag("UISTACK_TICKET_RESULT");
			if (uod == null) {
				uod = uim.InstantiateWithCachedPrefab("Game_Dialog_Pass_Ticket_Single_Result", null);
			}
			else {
				uim.RemoveByObject(uod);
			}

      GamePassTicketResultDialogController i_cContent =
        uod.GetComponent<GamePassTicketResultDialogController>();
      DialogBackground    i_cDialog = DialogBackground.CreateClassicDialogBackground();

      i_cDialog._TitleText.Text    = string.Empty;
      i_cDialog._ContentText.Text  = string.Empty;

      i_cDialog._ContentRoot       = i_cContent.gameObject;
      i_cDialog._ContentWidth      = 826.0f;
      i_cDialog._ContentHeight     = 450.0f;
      i_cDialog._ButtonInfos       = new DialogBackground.ButtonInfo[]{
        new DialogBackground.ButtonInfo(
          TorchStringTable.Instance.GetString("close", true),
          "DIALOG_BACKGROUND_BACK"
        )
      };
      i_cDialog._Callback          = i_cContent.onDialogCallback;

      TorchStringTable strTable = TorchStringTable.Instance;

      i_cDialog._TitleText.Text    = string.Format(
        strTable.GetString("Pass_Ticket_Reward_Title", true),
        i_liRewardList.Count
      );

      // show(true) must run before Apply, because Apply starts coroutines and Unity cannot start a
      // coroutine on an inactive GameObject.
      i_cDialog.Apply();
      i_cDialog.Show(false);
      i_cContent.show(true);

      i_cContent.m_cParent = i_cParent;
      i_cContent.Apply(i_liRewardList, avatarItems, i_unStartExp, i_unGainExp, i_bUseExpBooster);
    }
  }

  private void show(bool v) {
    this.gameObject.SetActive(v);
  }

  /// <summary>
  /// Draws the start state first. If there is a gain, it adds Time.deltaTime each frame and
  /// evaluates a QuarticOut curve as (elapsed, start, change, duration 1.0). The last frame can
  /// overshoot 1.0, so the exact end value is drawn after the loop; for example, start 1000 and
  /// gain 200 always finish at 1200.
  /// </summary>
  private System.Collections.IEnumerator processExpAnim() {
    string levelStr = TorchStringTable.Instance.GetString("level_f", true);

    animateExp(m_unExpStart, m_unExpStart, levelStr);
    if (m_unExpGain > 0) {
      int endExp = (int)(m_unExpStart + m_unExpGain);
      float accumTime = 0.0f;
      EZAnimation.Interpolator interpolator = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuarticOut);
      while (accumTime < 1.0f) {
        accumTime += Time.deltaTime;
        animateExp(m_unExpStart, (uint)interpolator(accumTime, m_unExpStart, m_unExpGain, 1.0f), levelStr);
        yield return null;
      }
      animateExp(m_unExpStart, (uint)endExp, levelStr);
    }
  }

  /// <summary>
  /// Shows the current level and the next one, with progress inside the current level. A bottom
  /// gauge and a top gauge distinguish progress with and without a level crossed since the start
  /// value. If the level table lookup fails, it returns early and leaves the labels unchanged.
  /// </summary>
  protected void animateExp(
    uint        i_unStartExp,
    uint        i_unCurrExp,
    string      i_strLevel
  ) {
    uint lvStart = PridaRix.JDLevelUpTable.GetLevel(i_unStartExp);
    uint lvCurr = PridaRix.JDLevelUpTable.GetLevel(i_unCurrExp);

    uint maxLV = PridaRix.JDLevelUpTable.GetMaxLevel();

    uint exp0 = 0, exp1 = 0;

    string lvLow;
    string lvHigh;
    string expAnim;

    // At max level there is no next level, so it shows max-1 and max with a full bottom bar and
    // 100.0%.
    if (lvCurr == maxLV) {
      if (PridaRix.JDLevelUpTable.GetExp(lvCurr - 1, ref exp0, ref exp1) == false) {
        return;
      }

      lvLow = System.String.Format(i_strLevel, maxLV - 1);
      lvHigh = System.String.Format(i_strLevel, maxLV);

      _expAnimGaugeBottom.TruncateRight(1.0f);
      _expAnimGaugeTop.gameObject.SetActive(false);

      expAnim = System.String.Format("{0:0.0}%", 100.0f);
    }
    else {
      if (PridaRix.JDLevelUpTable.GetExp(lvCurr, ref exp0, ref exp1) == false) {
        return;
      }

      // Progress inside the level's range [exp0, exp1); for example, exp0 1000, exp1 1500 and
      // current 1250 give 0.5, shown as "50.0%".
      float fExpNormalized = (float)(i_unCurrExp - exp0) / (float)(exp1 - exp0);

      lvLow   = System.String.Format(i_strLevel, lvCurr);
      lvHigh  = System.String.Format(i_strLevel, lvCurr + 1u);

      // A level gained since the start fills the bottom bar and shows the new level's progress on
      // the top gauge.
      if (lvStart < lvCurr) {
        _expAnimGaugeBottom.TruncateRight(1.0f);
        _expAnimGaugeTop.gameObject.SetActive(true);
        _expAnimGaugeTop.TruncateRight(fExpNormalized);
      }
      else {
        _expAnimGaugeTop.gameObject.SetActive(false);
        _expAnimGaugeBottom.TruncateRight(fExpNormalized);
      }

      expAnim = System.String.Format("{0:0.0}%", 100.0f * fExpNormalized);
    }

    // Each label is written only when its text changes, since this runs every animation frame.
    if (!lvLow.Equals(_levelLow.Text)) {
      _levelLow.Text = lvLow;
    }
    if (!lvHigh.Equals(_levelHigh.Text)) {
      _levelHigh.Text = lvHigh;
    }
    if (!expAnim.Equals(_expAnimValue.Text)) {
      _expAnimValue.Text = expAnim;
    }
  }

  /// <summary>
  /// Fills the whole dialog. The order matters: experience state is set first, then the coroutine
  /// that reads it is started, then the list is rebuilt and avatar markers are set.
  /// </summary>
  private void Apply(List<RewardInfo> i_liReward, List<ItemInfo> avatarItems, uint i_unStartExp, uint i_unGainExp, bool i_bUseExpBooster) {
    this.m_unExpGain    = i_unGainExp;
    this.m_unExpStart   = i_unStartExp;

    _expUp.Text = i_unGainExp.ToString();

    if (i_bUseExpBooster) {
      UIUtility.AlignComponentsHorizontallyToLeft(
        new Transform[] {
          _expUp.transform,
          _exp2xIcon.transform
        },
        _expUp.transform
      );
    }
    _exp2xIcon.SetActive(i_bUseExpBooster);

    // 유저 경험치 동기화 및 UI 핸들링
    uint lvOld = PridaRix.JDLevelUpTable.GetLevel(PridaRix.JDGameData.Exp);
    uint lvNew = PridaRix.JDLevelUpTable.GetLevel(this.m_unExpStart + this.m_unExpGain);

    // On a level-up, the stored experience is left untouched here and the effect is shown with the
    // new total. Otherwise the total is written straight into JDGameData.Exp.
    if (lvNew > lvOld) {
      // 경험치 Pop-Up...이펙트 아티스트 요청에 따라 로컬에서 레벨업 체크
      AddExpEffectController.Instance.Show(this.m_unExpStart + this.m_unExpGain);
      RalraTialageController.UpdateNotify();
    }
    else {
      PridaRix.JDGameData.Exp = this.m_unExpStart + this.m_unExpGain;
    }

    StartCoroutine(processExpAnim());

		// 완주 보상
    this._contentList.ClearList(true);
    this._contentList.ScrollPosition = 0.0f;

    TorchStringTable strTable = TorchStringTable.Instance;

    // Each reward gets a title row with a 1-based number, then item rows. remainEntry counts the
    // free slots in the current row.
    for (int ii = 0; ii < i_liReward.Count; ++ii) {
			UIListItemContainer uic = _contentList.CreateItem(_contentTitle) as UIListItemContainer;
      uic.Text = string.Format(
        strTable.GetString("Pass_Ticket_Reward_Name", true),
        ii + 1
      );

      PassResultListItem listItem = null;
      int                remainEntry = 0;

			// One item row is always created per reward, even when it has no gold and no items.
			listItem = _contentList.CreateItem(_contentPrefab) as PassResultListItem;
      remainEntry = listItem.m_arItemEntries.Length;
      foreach (PassResultListItem.ItemEntry entry in listItem.m_arItemEntries) {
        entry.Clear(true);
      }

      // The gold amount goes into slot 0 as the stack count, using the item data for the fixed id
      // as its icon.
      if (i_liReward[ii].nGold > 0) {
        TorchItemDef.ItemData data = PridaRix.JDItemTable.GetItemData(900005);

        listItem.m_arItemEntries[0].Assign(
          data,
          TorchItemDef.ItemIconType.IconType_Inven,
          (int)i_liReward[ii].nGold
        );
        listItem.ScanChildren();
        --remainEntry;
      }

      for (int jj = 0; jj < i_liReward[ii].liLootedItems.Count; ++jj) {
        ItemInfo ii_ItemInfo = i_liReward[ii].liLootedItems[jj];

        // When the current row is full, a new row is created and all its entries are cleared.
        if (remainEntry == 0) {
          listItem = _contentList.CreateItem(_contentPrefab) as PassResultListItem;
          foreach (PassResultListItem.ItemEntry emptyEntry in listItem.m_arItemEntries) {
            emptyEntry.Clear(true);
          }
          remainEntry = listItem.m_arItemEntries.Length;
        }

        TorchItemDef.ItemData data = PridaRix.JDItemTable.GetItemData(ii_ItemInfo.itemType);

        // The next free slot is Length minus remainEntry. With 4 slots and gold in slot 0,
        // remainEntry is 3, so the first looted item lands in slot 1.
        PassResultListItem.ItemEntry entry = listItem.m_arItemEntries[
          listItem.m_arItemEntries.Length - remainEntry
        ];

        entry.Assign(
          ii_ItemInfo,
          data,
          TorchItemDef.ItemIconType.IconType_Inven
        );
        listItem.ScanChildren();
        --remainEntry;
      }
    }

    // Jumps to the first item now; processScrollToItem then scrolls to the last one a frame later.
    _contentList.UpdateCamera();
    _contentList.ScrollToItem(0, 0);
    StartCoroutine(processScrollToItem());

    //아바타성장
    if(avatarItems.Count > 0){
      _avatarPoint.SetActive(true);

      // 아바타 포인트 초기화
      _avatarPointTop[0].Obj.SetActive(false);
      _avatarPointTop[1].Obj.SetActive(false);
      _avatarPointBottom[0].Obj.SetActive(false);
      _avatarPointBottom[1].Obj.SetActive(false);
      _avatarPointTop[0].PointUp.SetActive(false);
      _avatarPointTop[0].PointMax.SetActive(false);
      _avatarPointTop[1].PointUp.SetActive(false);
      _avatarPointTop[1].PointMax.SetActive(false);
      _avatarPointBottom[0].PointUp.SetActive(false);
      _avatarPointBottom[0].PointMax.SetActive(false);
      _avatarPointBottom[1].PointUp.SetActive(false);
      _avatarPointBottom[1].PointMax.SetActive(false);

      // Each item is also written into the selected character's game data. A weapon takes slot 0
      // and a costume slot 1 of the top row, but if either top slot is already on, it goes to the
      // bottom row instead. For example, costume then weapon gives top[1] and bottom[0]. Other
      // categories show nothing.
      foreach(ItemInfo info in avatarItems){
        AvatarEnchantTable avata = AvatarEnchantTable.Instance;
        PridaRix.JDGameData.UpdateSelCharItem(info);
        TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.itemType);
        if(itemData.category == TorchItemDef.ItemCategory.AvatarWeapon){
          if(_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy){
            _avatarPointBottom[0].Obj.SetActive(true);
            if(getAvatarExp(info)){
              _avatarPointBottom[0].PointUp.SetActive(true);
            }else{
              _avatarPointBottom[0].PointMax.SetActive(true);
            }
          }else{
            _avatarPointTop[0].Obj.SetActive(true);
            if(getAvatarExp(info)){
              _avatarPointTop[0].PointUp.SetActive(true);
            }else{
              _avatarPointTop[0].PointMax.SetActive(true);
            }
          }
        }else if(itemData.category == TorchItemDef.ItemCategory.AvatarCostume){
          if(_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy){
            _avatarPointBottom[1].Obj.SetActive(true);
            if(getAvatarExp(info)){
              _avatarPointBottom[1].PointUp.SetActive(true);
            }else{
              _avatarPointBottom[1].PointMax.SetActive(true);
            }
          }else{
            _avatarPointTop[1].Obj.SetActive(true);
            if(getAvatarExp(info)){
              _avatarPointTop[1].PointUp.SetActive(true);
            }else{
              _avatarPointTop[1].PointMax.SetActive(true);
            }
          }
        }
      }
    }
    else{
      _avatarPoint.SetActive(false);
    }
  }

  /// <summary>
  /// Waits one frame so the rebuilt list is laid out, then scrolls to the last item; the second
  /// argument grows with Count.
  /// </summary>
  private System.Collections.IEnumerator processScrollToItem() {
    yield return 0;

    _contentList.ScrollToItem(_contentList.Count - 1, _contentList.Count * 1.0f);
  }

  /// <summary>
  /// Refreshes the parent's buttons if there is a parent, hides the content, and runs the default
  /// dialog callback. It then parks the object in the UI stack under the tag that ShowTicketResult
  /// looks up.
  /// </summary>
  private void onDialogCallback(DialogBackground db) {
    if (this.m_cParent != null) {
      this.m_cParent.RefreshBunttonValue();
    }
    show(false);
    DialogBackground.DEFAULT_CALLBACK(db);
		UIStackManager.Instance.AddFarthest(
			"UISTACK_TICKET_RESULT",
			this.gameObject,
			0.0f
		);
  }

  /// <summary>
  /// Returns true when the item's experience inside its current enchant level is below what that
  /// level needs, and false otherwise. Level 0 uses the raw values. For levels 1 to 4, both values
  /// are measured from the previous threshold: thresholds 100 and 300 at levels 1 and 2 with exp
  /// 250 give need 200 and now 150, so true. Levels above 4 force 1 against 1, so false.
  /// </summary>
  private bool getAvatarExp(ItemInfo info)
  {
    AvatarEnchantTable avata = AvatarEnchantTable.Instance;
    uint nowLevel = 0, needExp = 0, nowExp = 0;

    nowLevel = info.enchantLevel;
    if (nowLevel < 1)
    {
      needExp = avata.GetAvatarLevelUpPoint(nowLevel);
      nowExp = info.exp;
    }
    else if (nowLevel >= 1 && nowLevel <= 4)
    {
      needExp = avata.GetAvatarLevelUpPoint(nowLevel) - avata.GetAvatarLevelUpPoint(nowLevel - 1);
      nowExp = info.exp - avata.GetAvatarLevelUpPoint(nowLevel - 1);
    }
    else
    {
      needExp = 1;
      nowExp = 1;
    }

    if (nowExp < needExp) return true;
    return false;
  }

	/// <summary>
	/// One reward: its gold and its looted items. Apply gives each instance its own numbered title
	/// row.
	/// </summary>
	public class RewardInfo {
		public uint         nGold = 0;
		public List<ItemInfo> liLootedItems = new List<ItemInfo>();
	}
}
