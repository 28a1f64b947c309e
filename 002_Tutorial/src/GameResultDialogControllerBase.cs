/*
 * Base class for stage result dialogs living in the UI stack. It supplies shared pieces: effects
 * spawned under star and bonus-stamp anchors, experience gauge drawing, and two row helpers,
 * ItemEntry for rewards and RankEntry for ranking lines. ItemEntry.Refresh fills a fixed array of
 * entries from CampaignManager's looted gold and items and clears whatever is left. The close and
 * retry buttons disable themselves on the first press, turn off the local player's invincibility,
 * and then leave for the village or retry the stage. The back key is routed to close.
 */
using UnityEngine;
using obritia.Common;

public abstract class GameResultDialogControllerBase : UIStackContent {
  // leftpanel
  public SpriteText             _enterNextPriceValue;
  public SpriteText             _stageTitle;
  public SpriteText             _clearTime;
  public SpriteText             _damageDone;
  public SpriteText             _damageReceived;

  public SpriteText             _expUp;
  public GameObject             _exp2xIcon;
  public SpriteText             _expAnimValue;
  public SpriteRoot             _expAnimGaugeBottom;
  public SpriteRoot             _expAnimGaugeTop;

  // starevalluation
  public BatchAnimationController _statAnim;

  public SpriteText             _levelLow;
  public SpriteText             _levelHigh;

  public Transform[]            _starPos;
  public Transform              _bonusStampPos;

  // rightpanel
  [System.Serializable]
  public class ItemEntry {
    public Transform      Panel;
    public SpriteText     ItemName;

    public AutoSimpleSprite  GradeBackground;
    public Transform      IconPlaceholder;

    /// <summary>
    /// The x position restored by assignImpl when position is true; Clear moves the panel to x 0
    /// instead.
    /// </summary>
    public float          DefaultPosition;

    private bool          assigned = false;
    public bool Assigned {
      get { return this.assigned; }
    }

    /// <summary>
    /// The displayed name is built from both the item data and this particular item instance.
    /// </summary>
    public void Assign(
      ItemInfo          itemInfo,
      TorchItemDef.ItemData   itemData,
      TorchItemDef.ItemIconType   iconType,
      bool              position = true
    ) {
      this.assignImpl(itemData, iconType, position, TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, true));
    }

    /// <summary>
    /// Used for amounts; the display name includes stackCount.
    /// </summary>
    public void Assign(
        TorchItemDef.ItemData   itemData,
        TorchItemDef.ItemIconType   iconType,
        int               stackCount = 1,
        bool              position = true
        )
    {
        this.assignImpl(itemData, iconType, position, TorchColorTag.ColoredItemName(itemData.grade, itemData.displayName, 0, (uint)stackCount, itemData.IsGemGoldBP()));
    }

    /// <summary>
    /// Turns the panel on and optionally restores its x position. It then sets the name, uses the
    /// grade value as the background tile index and places a new icon under IconPlaceholder, and
    /// only then marks the slot assigned.
    /// </summary>
    private void assignImpl(
      TorchItemDef.ItemData   itemData,
      TorchItemDef.ItemIconType   iconType,
      bool              position,
        string itemName
    ) {
      this.Panel.gameObject.SetActive(true);
      if (position) {
        Vector3 pos = Panel.transform.localPosition; 
        pos.x  = this.DefaultPosition;
        Panel.transform.localPosition = pos;
      }
      this.ItemName.Text = itemName;
      this.GradeBackground.TileIndex = (int)itemData.grade;
      InventoryController.CreateAndPlaceInvenIcon(
        this.IconPlaceholder,
        itemData,
        iconType
      );
      this.assigned = true;
    }

    /// <summary>
    /// Hides the panel, optionally resets x to 0, and removes the icon created by assignImpl.
    /// </summary>
    public void Clear(bool position = true) {
      this.Panel.gameObject.SetActive(false);
      if (position) {
        Vector3 pos = Panel.transform.localPosition; 
        pos.x = 0.0f;
        Panel.transform.localPosition = pos;
      }
      InventoryController.ClearPrevIcon(this.IconPlaceholder);
      this.assigned = false;
    }

    /// <summary>
    /// Gold goes first into slot 0, with no bounds check, so the array needs at least one entry
    /// whenever gold is positive. Stacked looted items follow, skipping those without data and
    /// those of Gold category so gold is not shown twice, and stopping when the array is full.
    /// Leftover slots are cleared. For example, 4 entries, 50 gold and 2 items fill slots 0 to 2,
    /// clear slot 3, and return true.
    /// </summary>
    public static bool Refresh(
        ItemEntry[] entries
    ) {
        int i = 0;
        bool hasItems = false;

        int nGold = CampaignManager.Instance.LootedGold;
        if (nGold > 0) {
            entries[i++].Assign(
                    PridaRix.JDItemTable.GetItemData(900005),
                    TorchItemDef.ItemIconType.IconType_Inven,
                    nGold
                    );
            hasItems = true;
        }

        foreach (ItemInfo itemInfo in CampaignManager.Instance.GetStackedLootedItems(true)) {
            TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
            if (itemData == null) {
                continue;
            }
            if (itemData.category == TorchItemDef.ItemCategory.Gold) {
                continue;
            }
            if (i >= entries.Length) {
                break;
            }

            entries[i++].Assign(
                    itemInfo,
                    itemData,
                    TorchItemDef.ItemIconType.IconType_Inven
                    );
            hasItems = true;
        }

        for (; i < entries.Length; i++) {
            entries[i].Clear();
        }

        return hasItems;
    }
  }

  // actionpanel
  public TileButtonHandler      _closeButton;
  public TileButtonHandler      _retryButton;

  public Transform              _starAnimPrefab;
  public GameObject             _bonusExpPrefab;
  public GameObject             _bonusGoldPrefab;
  public GameObject             _bonusItemPrefab;

  //키우기관련
  [System.Serializable]
  public class AvatarPoint {
    public GameObject Obj;
    public GameObject PointUp;
    public GameObject PointMax;
  }
  public GameObject             _avatarPoint;                  
  public AvatarPoint[]          _avatarPointTop;               
  public AvatarPoint[]          _avatarPointBottom;


  [System.Serializable]
  public class RankEntry {
    public GameObject     Panel;
    public AutoSimpleSprite  ClassIcon;
    public SpriteText     CharName;
    public SpriteText     GuildName;
    public SpriteText     ScoreValue;

    public void Assign(obritia.Game.CharacterSimpleInfo player, string score) {
      string guild = player.guildName;
      this.CharName.gameObject.SetActive(true);
      this.CharName.SetLangId((Lang)player.langId);

      if (guild != null) {
        this.GuildName.gameObject.SetActive(true);
        this.GuildName.SetLangId((Lang)player.guildLangId);
        this.GuildName.Text = guild;

        // With a guild, the name gets an extra line so it sits above the guild text.
        this.CharName.Text = player.name + "\n ";
      }
      else {
        this.GuildName.gameObject.SetActive(false);
        this.CharName.Text = player.name;
      }

      // Maps the five class object types to icon tiles 0 to 4; any other type hides the icon.
      int classIndex = -1;
      switch (player.objectType) {
        case (uint)TorchObject.ObjectType.Warrior:
          classIndex = 0;
          break;
        case (uint)TorchObject.ObjectType.Archor:
          classIndex = 1;
          break;
        case (uint)TorchObject.ObjectType.Mage:
          classIndex = 2;
          break;
        case (uint)TorchObject.ObjectType.Cleric:
          classIndex = 3;
          break;
        case (uint)TorchObject.ObjectType.Specialized:
          classIndex = 4;
          break;
      }
      if (classIndex >= 0) {
        this.ClassIcon.gameObject.SetActive(true);
        this.ClassIcon.TileIndex = classIndex;
      }
      else {
        this.ClassIcon.gameObject.SetActive(false);
      }

      this.ScoreValue.gameObject.SetActive(true);
      this.ScoreValue.Text = score;
    }

    /// <summary>
    /// Hides the four text and icon parts; Panel itself stays as it is.
    /// </summary>
    public virtual void Clear() {
      this.ClassIcon.gameObject.SetActive(false);
      this.CharName.gameObject.SetActive(false);
      this.GuildName.gameObject.SetActive(false);
      this.ScoreValue.gameObject.SetActive(false);
    }
  }


  /// <summary>
  /// Removes the object from the stack before destroying it, so the stack does not hold a destroyed
  /// object. It then sets the menu phase, unloads unused assets and runs a garbage collection.
  /// </summary>
  protected virtual void hide(UIStackManager uim) {
    if (uim != null) {
      uim.RemoveByObject(this.gameObject);
    }
    this.gameObject.SetActive(false);
    GameObject.Destroy(this.gameObject);
    JDConfig.Instance.SetMenuPhase(true, false);
    Resources.UnloadUnusedAssets();
    System.GC.Collect();
  }

  /// <summary>
  /// Parenting through transform.parent keeps world scale, so the prefab's local scale is set again
  /// afterwards. The -0.1 z offset places the effect slightly in front of the star.
  /// </summary>
  protected void animateStar(Transform star) {
    Transform starAnim = GameObject.Instantiate(
      this._starAnimPrefab, 
      star.position, 
      star.rotation) as Transform;
    if (starAnim != null) {
      starAnim.parent       = star;
      starAnim.localPosition  = -0.1f * Vector3.forward;
      starAnim.localRotation  = Quaternion.identity;
      starAnim.localScale   = this._starAnimPrefab.localScale;
    }
  }


  /// <summary>
  /// None, or a type with no case, spawns nothing. The stamp is parented to _bonusStampPos with the
  /// same offset and scale handling as animateStar.
  /// </summary>
  protected void animateBonusStamp(StageBonusTable.BonusType i_eType) {
    
    if (i_eType == StageBonusTable.BonusType.None) {
      return;
    }

    GameObject  genObj = null;
    Vector3     scale = Vector3.one;
    switch (i_eType) {
    case StageBonusTable.BonusType.Exp:
      genObj = Instantiate(
        this._bonusExpPrefab, 
        this._bonusStampPos.position, 
        this._bonusStampPos.rotation) as GameObject;
      scale  = this._bonusExpPrefab.transform.localScale;
      break;
    case StageBonusTable.BonusType.Gold:
      genObj = Instantiate(
        this._bonusGoldPrefab, 
        this._bonusStampPos.position, 
        this._bonusStampPos.rotation) as GameObject;
      scale  = this._bonusGoldPrefab.transform.localScale;
      break;
    case StageBonusTable.BonusType.Item:
      genObj = Instantiate(
        this._bonusItemPrefab, 
        this._bonusStampPos.position, 
        this._bonusStampPos.rotation) as GameObject;
      scale  = this._bonusGoldPrefab.transform.localScale;
      break;
    }

    if (genObj == null) {
      return;
    }

    genObj.transform.parent        = this._bonusStampPos;
    genObj.transform.localPosition = -0.1f * Vector3.forward;
    genObj.transform.localRotation = Quaternion.identity;
    genObj.transform.localScale    = scale;
  }

  /// <summary>
  /// Same gauge logic as the uint version, with int inputs cast to uint. At max level it shows
  /// max-1 and max at 100.0%. Otherwise progress is (current - exp0) / (exp1 - exp0), so 1250
  /// between 1000 and 1500 shows "50.0%". A failed table lookup returns without touching the
  /// labels.
  /// </summary>
  protected void animateExp(
    int         startExp,
    int         currExp,
    string      levelStr
  ) {
    uint lvStart = PridaRix.JDLevelUpTable.GetLevel((uint)startExp);
    uint lvCurr = PridaRix.JDLevelUpTable.GetLevel((uint)currExp);

    uint maxLV = PridaRix.JDLevelUpTable.GetMaxLevel();

    uint exp0 = 0, exp1 = 0;

    string lvLow;
    string lvHigh;
    string expAnim;

    if (lvCurr == maxLV) {
      if (PridaRix.JDLevelUpTable.GetExp(lvCurr - 1u, ref exp0, ref exp1) == false) {
        return;
      }

      lvLow   = System.String.Format(levelStr, maxLV-1);
      lvHigh  = System.String.Format(levelStr, maxLV);

      this._expAnimGaugeBottom.TruncateRight(1.0f);
      this._expAnimGaugeTop.gameObject.SetActive(false);

      expAnim = System.String.Format("{0:0.0}%", 100.0f);
    }
    else {

      if (PridaRix.JDLevelUpTable.GetExp(lvCurr, ref exp0, ref exp1) == false) {
        return;
      }

      float fExpNormalized = (currExp - exp0) / (float)(exp1 - exp0);

      lvLow   = System.String.Format(levelStr, lvCurr);
      lvHigh  = System.String.Format(levelStr, lvCurr + 1);

      // A level crossed since startExp fills the bottom gauge and shows new-level progress on the
      // top gauge.
      if (lvStart < lvCurr) {
        this._expAnimGaugeBottom.TruncateRight(1.0f);
        this._expAnimGaugeTop.gameObject.SetActive(true);
        this._expAnimGaugeTop.TruncateRight(fExpNormalized);
      }
      else {
        this._expAnimGaugeTop.gameObject.SetActive(false);
        this._expAnimGaugeBottom.TruncateRight(fExpNormalized);
      }

      expAnim = System.String.Format("{0:0.0}%", 100.0f * fExpNormalized);
    }

    // Writes only changed text, since this is called repeatedly while animating.
    if (!lvLow.Equals(this._levelLow.Text)) {
      this._levelLow.Text = lvLow;
    }
    if (!lvHigh.Equals(this._levelHigh.Text)) {
      this._levelHigh.Text = lvHigh;
    }
    if (!expAnim.Equals(this._expAnimValue.Text)) {
      this._expAnimValue.Text = expAnim;
    }
  }

  /// <summary>
  /// Checking and then disabling the button ignores repeated presses while the village transition
  /// starts.
  /// </summary>
  public void onCloseButton() {
    if (!this._closeButton.controlIsEnabled) {
      return;
    }

    UIUtility.SetButtonEnabled(this._closeButton, false);

		TorchPCLocalController pcLocal = 
			ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (pcLocal != null) {
			pcLocal.EnableInvincible(pcLocal, false);
		}

    StartCoroutine(SceneManager.Instance.GoToVillageWithContent("UISTACK_STAGE"));
  }

	/// <summary>
	/// The lambda passed in re-enables the button if entry is refused. The retry starts only when
	/// the check returns false.
	/// </summary>
	public void onRetryButton() {
    if (!this._retryButton.controlIsEnabled) {
      return;
    }

    UIUtility.SetButtonEnabled(this._retryButton, false);

		TorchPCLocalController pcLocal = 
			ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		if (pcLocal != null) {
			pcLocal.EnableInvincible(pcLocal, false);
		}

    if (!StageController.CheckEnterSingleStageDisable(null, StageController._last_difficulty,
            () => { UIUtility.SetButtonEnabled(this._retryButton, true); }
            )) {
      StageController.goToStageRetry();
    }
  }

  /// <summary>
  /// The back key behaves like the close button, and true reports the back event as handled.
  /// </summary>
  public override bool OnUIStackManagerBack() {
    this.onCloseButton();

    return true;
  }
}
