/*
 * Runs a mailbox dialog that fetches mail from the server, sorts it, and splits it into three tab
 * lists: ordinary mail, gacha tickets and friend points. The three lists hold at most
 * MAILBOX_CAPACITY mails together, and the rest wait in a queue. Tab callbacks rebuild the scroll
 * list from these lists. Row buttons and receive-all start coroutines that send receive requests,
 * credit the returned items to game data, drop the mail and pull the next queued one in. One
 * _inTransaction flag serializes the network coroutines, so a request started while another runs
 * is dropped, not queued. ShowMailbox builds the dialog frame and calls show(true), and closing
 * runs onDialogCallback, which calls show(false).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MailboxDialogController : MonoBehaviour
{
  /// <summary>
  /// Minimum seconds between non-forced fetches in processUpdateMailList; reopening the dialog
  /// within this window keeps the lists already held.
  /// </summary>
  private const float LIST_UPDATE_INTERVAL = 5.0f;
  /// <summary>
  /// Total mails placed in the three tab lists after a fetch; later mails in sort order wait in
  /// _overflowQueue. Also the denominator of the capacity text.
  /// </summary>
  private const int MAILBOX_CAPACITY = 50;

  public TileButtonHandler _tabMailbox;
  public SpriteText _tabMailboxNotify;
  public TileButtonHandler _tabGacha;
  public SpriteText _tabGachaNotify;
  public TileButtonHandler _tabFriendPoint;
  public SpriteText _tabFriendPointNotify;
  public TileButtonHandler _receiveAllButton;
  public SpriteText _capacityText;

  public UIScrollList _contentList;
  public GameObject _contentPrefab;
  
  public AudioClip _goldSoundClip;
  public AudioClip _gemSoundClip;

  public DialogBackgroundHelper _buyGachaSelectDialogContent;
  public SpriteText _bgsdItemName;
  public SpriteText _bgsdItemDesc;
  public ItemIcon _bgsdItemIcon;
  /// <summary>
  /// Part toggles for the select-ticket dialog; entry i is marked when part index i+1 is chosen.
  /// </summary>
  public SelectIcon[] _bgsdAvailableItems;
  
  /// <summary>
  /// Inspector-serializable icon widget: Show stores the item data and builds an inventory icon
  /// under IconPlaceholder, and Hide turns the root off and forgets the item.
  /// </summary>
  [System.Serializable]
  public class ItemIcon
  {
    public GameObject IconRoot;
    public AutoSimpleSprite GradeBackground;
    public Transform IconPlaceholder;
    private TorchItemDef.ItemData _itemData;
    public TorchItemDef.ItemData ItemData { get { return this._itemData; } }
    
    public void Show(TorchItemDef.ItemData itemData)
    {
      this._itemData = itemData;
      this.IconRoot.SetActive(true);
      
      // GradeBackground is optional; ReferenceEquals tests for a plain null reference without
      // Unity's overloaded equality.
      if (!GameObject.ReferenceEquals(this.GradeBackground, null))
      {
        // The grade enum value is used directly as the sprite tile index.
        this.GradeBackground.TileIndex = (int)itemData.grade;
      }
      InventoryController.CreateAndPlaceInvenIcon(this.IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
    }
    
    public void Hide()
    {
      this.IconRoot.SetActive(false);
      this._itemData = null;
    }
  }
  
  /// <summary>
  /// One selectable part entry in the select-ticket dialog; Selected is the highlight object.
  /// </summary>
  [System.Serializable]
  public class SelectIcon
  {
    public GameObject IconRoot;
    public GameObject Selected;
    
    public void SetSelected(bool i_bSel)
    {
      this.Selected.SetActive(i_bSel);
    }
  }

  /// <summary>
  /// Decides which list refreshTab shows and which list onReceiveAllButton scans.
  /// </summary>
  private enum TabType
  {
    MailType = 0,
    GachaType,
    FriendPointType,
  }
  TabType currentTab;

  /// <summary>
  /// Ordinary mail, including any mail whose giftType has no item table entry.
  /// </summary>
  private List<obritia.Common.MailInfo> _mailList = new List<obritia.Common.MailInfo>();
  /// <summary>
  /// Gacha ticket mails; these are only received one at a time, since refreshTab hides the
  /// receive-all button on this tab.
  /// </summary>
  private List<obritia.Common.MailInfo> _gachaList = new List<obritia.Common.MailInfo>();
  private List<obritia.Common.MailInfo> _friendPointList = new List<obritia.Common.MailInfo>();
  /// <summary>
  /// Mails past capacity, in sorted order. Each removal from a tab list dequeues one into
  /// addNewMailInfo, so the shown count stays at capacity while the queue has entries.
  /// </summary>
  private Queue<obritia.Common.MailInfo> _overflowQueue = new Queue<obritia.Common.MailInfo>();

  /// <summary>
  /// IsStopPlaying as it was before show(true), put back by show(false).
  /// </summary>
  private bool _lastIsStopPlaying = false;
  /// <summary>
  /// Time.time of the last successful fetch; 0 means no fetch yet, which bypasses the throttle.
  /// </summary>
  private float _lastListUpdateTime = 0.0f;
  /// <summary>
  /// Set while a network coroutine runs; processReceiveAll, processRequestMailReward and
  /// processUpdateMailList all exit at once if it is already set.
  /// </summary>
  private bool _inTransaction = false;
  /// <summary>
  /// Part chosen in the select dialog, stored as its int index 1 to 8; None while nothing is
  /// picked.
  /// </summary>
  private TorchItemDef.ItemCategory _gachaSelParts;
  /// <summary>
  /// Mail waiting on the select dialog's answer; cleared in onRecvGachaSelectCallback.
  /// </summary>
  private obritia.Common.MailInfo _gachaSelMailInfo;

  private void OnDestroy()
  {
  }

  // monobehaviour overrides

  private void clearCachedMailItem()
  {
    // Run at each refreshTab so rows are rebuilt from scratch.
    this._contentList.ClearList(true);
  }

  private MailboxListItem getCachedMailItem()
  {
    // The as-cast yields null if the created item is not a MailboxListItem.
    return this._contentList.CreateItem(this._contentPrefab) as MailboxListItem;
  }

  private void show(bool v)
  {
    gameObject.SetActive(v);

    if (v)
    {
      // The dialog always opens on the mail tab.
      currentTab = TabType.MailType;
      // The fetch may end at once when throttled or busy. The refreshTab call right after shows
      // the lists already held, and a completed fetch calls refreshTab again.
      StartCoroutine(processUpdateMailList(false));
      refreshTab();

      this._lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
      // Gameplay stays stopped while the dialog is open.
      JDConfig.Instance.IsStopPlaying = true;
    }
    else
    {
      JDConfig.Instance.IsStopPlaying = this._lastIsStopPlaying;

      // set notify with item counts
      PridaRix.JDGameData.MailCount = (uint)(_mailList.Count + _gachaList.Count + _overflowQueue.Count);
      // Before this, MailCount is set from the mail, gacha and overflow counts, so the outside
      // notification matches what is left.
      RalraTialageController.UpdateNotify();
    }
  }

  // callbacks

  private void onTabMailbox()
  {
    // Clicking the active tab does nothing; refreshTab also disables that button.
    if (currentTab == TabType.MailType)
    {
      return;
    }

    currentTab = TabType.MailType;
    refreshTab();
  }

  private void onTabGacha()
  {
    if (currentTab == TabType.GachaType)
    {
      return;
    }

    currentTab = TabType.GachaType;
    refreshTab();
  }

  private void onTabFriendPoint()
  {
    if (currentTab == TabType.FriendPointType)
    {
      return;
    }

    currentTab = TabType.FriendPointType;
    refreshTab();
  }

  private void onReceiveAllButton()
  {
    // Only mails with a gift (giftType above 0) are collected. The friend point tab scans its own
    // list, and every other tab scans _mailList.
    List<obritia.Common.MailInfo> bonusMailList = new List<obritia.Common.MailInfo>();

    if (currentTab == TabType.FriendPointType)
    {
      foreach (obritia.Common.MailInfo info in _friendPointList)
      {
        if (info.giftType > 0)
        {
          bonusMailList.Add(info);
        }
      }
    }
    else
    {
      //全メールで対象メールを探す
      foreach (obritia.Common.MailInfo info in _mailList)
      {
        if (info.giftType > 0)
        {
          bonusMailList.Add(info);
        }
      }
    }

    // With nothing to receive, no coroutine starts.
    if (bonusMailList.Count == 0)
    {
      return;
    }

    StartCoroutine(processReceiveAll(bonusMailList));
  }

  /// <summary>
  /// Sends one receive request per mail in order, waiting for each answer. A transport or server
  /// error skips that mail without a message and moves on to the next.
  /// </summary>
  private IEnumerator processReceiveAll(List<obritia.Common.MailInfo> list)
  {
    if (this._inTransaction)
    {
      yield break;
    }
    this._inTransaction = true;

    // The spinner covers the whole batch, not each request.
    TorchSpinner.Instance.ShowSpinner(true);

    foreach (obritia.Common.MailInfo info in list)
    {
      RPCContext rpc = new RPCContext();
      yield return StartCoroutine(Network.Instance.RPC_RecvMailReq(rpc, info.mailNo, TorchItemDef.ItemCategory.None));

      if (rpc._errorCode != RPCContext.RPCError.OK)
      {
        continue;
      }

      obritia.Game.RecvMailAns ans = Network.Instance.Deserialize<obritia.Game.RecvMailAns>(rpc._ans);
      if (ans.errorCode != obritia.Common.ErrorCode.OK)
      {
        continue;
      }

      PridaRix.JDGameData.AddSelCharItem(ans.itemInfo, true);

      // The list searched follows currentTab when each answer arrives.
      if (currentTab == TabType.FriendPointType)
      {
        foreach (obritia.Common.MailInfo info_ in _friendPointList)
        {
          if (info_.mailNo == info.mailNo)
          {
            // The break right after Remove is required, because continuing a foreach over a
            // modified List throws.
            _friendPointList.Remove(info_);

            // add first from overflow queue
            if (_overflowQueue.Count > 0)
            {
              // The dequeued mail is classified again, so it may land in any of the three lists.
              addNewMailInfo(_overflowQueue.Dequeue());
            }

            break;
          }
        }
      }
      else
      {
        foreach (obritia.Common.MailInfo info_ in _mailList)
        {
          if (info_.mailNo == info.mailNo)
          {
            _mailList.Remove(info_);

            // add first from overflow queue
            if (_overflowQueue.Count > 0)
            {
              addNewMailInfo(_overflowQueue.Dequeue());
            }

            break;
          }
        }
      }

      // The exp effect plays once per received mail that grants exp.
      if (ans.resultExp > 0)
      {
        AddExpEffectController.Instance.Show(ans.resultExp);
      }

      // スキル自動取得の反映
      if (ans.autoLearnSkills != null)
      {
        foreach (obritia.Common.SkillInfo skillInfo in ans.autoLearnSkills)
        {
          PridaRix.JDGameData.SetSelCharSkill(skillInfo);
        }
      }
    }

    // Counts, stats and rows are refreshed once after the whole batch.
    TorchSpinner.Instance.ShowSpinner(false);
    this._inTransaction = false;

    // update
    TopMenuController.UpdateStat(false);
    RalraTialageController.UpdateNotify();
    refreshTab();

    yield break;
  }

  /// <summary>
  /// Hides the badge for a zero count and otherwise shows the number.
  /// </summary>
  private static void applyTabNotify(SpriteText st, int count)
  {
    if (count == 0)
    {
      st.gameObject.SetActive(false);
    }
    else
    {
      st.gameObject.SetActive(true);
      st.Text = count.ToString();
    }
  }

  /// <summary>
  /// Rebuilds badges, tab buttons, the capacity text and all rows from the lists. It is called
  /// after every list change.
  /// </summary>
  private void refreshTab()
  {
    applyTabNotify(this._tabMailboxNotify, this._mailList.Count);
    applyTabNotify(this._tabGachaNotify, this._gachaList.Count);
    applyTabNotify(this._tabFriendPointNotify, this._friendPointList.Count);

    // change by current tab

    UIUtility.SetButtonEnabled(this._tabMailbox, !(this.currentTab == TabType.MailType));
    // The active tab's button is disabled, so it reads as selected and cannot be clicked again.
    UIUtility.SetButtonEnabled(this._tabGacha, !(this.currentTab == TabType.GachaType));
    UIUtility.SetButtonEnabled(this._tabFriendPoint, !(this.currentTab == TabType.FriendPointType));
    // The queue is not counted: for example, 50 shown mails and 7 queued display as "50/50".
    this._capacityText.Text = string.Format("{0}/{1}", _mailList.Count + _gachaList.Count + _friendPointList.Count, MAILBOX_CAPACITY);

    clearCachedMailItem();

    switch (this.currentTab)
    {
      case TabType.MailType:
        {
          bool bIsReceiveAll = false;

          foreach (obritia.Common.MailInfo info in _mailList)
          {
            MailboxListItem listItem = getCachedMailItem();
            listItem.Apply(info, new MailboxListItem.ActionCallback(this.onItemActionButton));

            // Receive-all is enabled only if at least one mail on this tab carries a gift;
            // giftType 0 mails can only be deleted.
            if (info.giftType > 0)
            {
              bIsReceiveAll = true;
            }
          }

          // 一括受け取りボタン
          _receiveAllButton.gameObject.SetActive(true);
          UIUtility.SetButtonEnabled(this._receiveAllButton, bIsReceiveAll);
        }
        break;
      case TabType.GachaType:
        {
          foreach (obritia.Common.MailInfo info in _gachaList)
          {
            MailboxListItem listItem = getCachedMailItem();
            listItem.Apply(info, new MailboxListItem.ActionCallback(this.onItemActionButton));
          }

          // ガチャの場合は受け取りボタンは非表示
          _receiveAllButton.gameObject.SetActive(false);
        }
        break;
      case TabType.FriendPointType:
        {
          bool bIsReceiveAll = false;

          foreach (obritia.Common.MailInfo info in _friendPointList)
          {
            MailboxListItem listItem = getCachedMailItem();
            listItem.Apply(info, new MailboxListItem.ActionCallback(this.onItemActionButton));

            if (info.giftType > 0)
            {
              bIsReceiveAll = true;
            }
          }

          // 一括受け取りボタン
          _receiveAllButton.gameObject.SetActive(true);
          UIUtility.SetButtonEnabled(this._receiveAllButton, bIsReceiveAll);
        }
        break;
    }

    // Rows are repositioned after all are added, then the list scrolls back to the first item.
    this._contentList.RepositionItems();
    this._contentList.ScrollToItem(0, 1.0f);
  }

  /// <summary>
  /// Builds a classic two-button dialog with cancel listed first and yes second. When info resolves
  /// to a known item, its colored name is added below the content.
  /// </summary>
  private static void showYesCancelDialog(string titleKey, string contentKey, string yesKey, string cancelKey, obritia.Common.MailInfo info, DialogBackground.DialogCallback callback)
  {
    DialogBackground db = DialogBackground.CreateClassicDialogBackground();
    TorchStringTable st = TorchStringTable.Instance;

    // for gacha, item name must be set
    string itemName = string.Empty;
    if (info != null)
    {
      // A temporary ItemInfo carrying the mail's gift type and count is built only to pass to the
      // name formatter.
      TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.giftType);
      if (itemData != null)
      {
        obritia.Common.ItemInfo itemInfo = new obritia.Common.ItemInfo();
        itemInfo.itemType = info.giftType;
        itemInfo.stackCount = info.giftCount;

        itemName = TorchColorTag.PrefixedColorItemNameOnly(itemData, itemInfo);
      }
    }

    db._TitleText.Text = st.GetString(titleKey);
    db._ContentText.Text = st.GetString(contentKey);
    if (itemName.Length > 0)
    {
      db._ContentText.Text += string.Format("\n\n[{0}]", itemName);
    }
    db._Callback = callback;
    db._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(st.GetString(cancelKey), "DIALOG_BACKGROUND_BACK"),
			new DialogBackground.ButtonInfo(st.GetString(yesKey), "DIALOG_BACKGROUND_YES"),
		};
    db.Apply();
    db.Show();
  }

  /// <summary>
  /// Routes a row press by gift. giftType 0 asks to delete, an unknown item does nothing, a select
  /// ticket opens the part dialog, other gacha tickets ask for confirmation and then show the
  /// result, and any other gift is received at once with no dialog.
  /// </summary>
  private void onItemActionButton(obritia.Common.MailInfo info)
  {
    // 運営メールか否か
    if (info.giftType == 0)
    {
      // 運営メールは削除のみ

      showYesCancelDialog(
        "mail_delete_title",
        "mail_delete_content",
        "delete",
        "cancel",
        null,
        delegate(DialogBackground db) {
          // Only the yes result sends the request; any other result just falls through to the
          // default callback.
          if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
          {
            // request delete
            StartCoroutine(processRequestMailReward(info, false));
          }
          // The default callback runs for every result, yes or not.
          DialogBackground.DEFAULT_CALLBACK(db);
        }
        );
    }
    else
    {
      // Gift mails whose item is missing from the table are ignored here.
      TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.giftType);
      if (itemData == null)
      {
        return;
      }

      if (itemData.IsGachaTicket())
      {
        if (itemData.category == TorchItemDef.ItemCategory.GachaTicket_Select)
        {
          showGachaSelectDialogImpl(info);
        }
        else
        {
          showYesCancelDialog(
            "mail_gacha_title",
            "mail_gacha_content",
            "mail_gacha_do",
            "cancel",
            info,
            delegate(DialogBackground db) {
              if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
              {
                // request select
                StartCoroutine(processRequestMailReward(info, true));
              }
              DialogBackground.DEFAULT_CALLBACK(db);
            }
            );
        }
      }
      else
      {
        // request select
        StartCoroutine(processRequestMailReward(info, false));
      }
    }
  }

  /// <summary>
  /// Shows the receive dialog with an identify effect, waits 2.4 seconds, then hides it. If the
  /// effect fails to instantiate, the dialog is hidden in the same frame.
  /// </summary>
  private IEnumerator showItemChangeEffect(string titleKey, TorchItemDef.ItemData itemData)
  {
    ItemReceiveDialogController ircd = ItemReceiveDialogController.ShowItemReceiveForIdentify(titleKey, itemData);

    Transform identifyEffect = TopMenuController.InstantiateEffect(TopMenuController.UIEffectType.TYPE_IDENTIFY);
    if (null != identifyEffect)
    {
      // The parent is set first, so the position, rotation and scale below are in the dialog's
      // local space.
      identifyEffect.parent = ircd.transform;
      identifyEffect.localPosition = -100.0f * Vector3.forward;
      identifyEffect.localRotation = Quaternion.identity;
      identifyEffect.localScale = 100.0f * Vector3.one;
      yield return new WaitForSeconds(2.4f);
    }

    ircd.Hide();
  }

  /// <summary>
  /// Receives or deletes a single mail. gachaParts carries the chosen part for select tickets and
  /// is None otherwise.
  /// </summary>
  private IEnumerator processRequestMailReward(obritia.Common.MailInfo info, bool showReceivedItem, TorchItemDef.ItemCategory gachaParts = TorchItemDef.ItemCategory.None)
  {
    if (this._inTransaction)
    {
      yield break;
    }
    bool bNeedRefresh = false;
    this._inTransaction = true;

    TorchSpinner.Instance.ShowSpinner(true);

    RPCContext rpc = new RPCContext();
    // With auto reconnect off, a socket error or timeout instead shows a dialog whose action moves
    // to the character scene.
    rpc.AutoReconnect = false;
    yield return StartCoroutine(Network.Instance.RPC_RecvMailReq(rpc, info.mailNo, gachaParts));

    TorchSpinner.Instance.ShowSpinner(false);
    // Any other error code falls through to deserializing the answer.
    switch (rpc._errorCode)
    {
      case RPCContext.RPCError.OK:
        // The transport succeeded but the server reported an error; it is shown with no follow-up
        // action.
        if (rpc._userErrorCode != 0)
        {
          ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode, null);
          this._inTransaction = false;
          yield break;
        }
        break;
      case RPCContext.RPCError.SOCKET_ERROR:
        ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
        this._inTransaction = false;
        yield break;
      case RPCContext.RPCError.TIMEOUT:
        ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.MAILBOX_TIMEOUT, SceneManager.Instance.moveToCharScene);
        this._inTransaction = false;
        yield break;
    }

    obritia.Game.RecvMailAns ans = Network.Instance.Deserialize<obritia.Game.RecvMailAns>(rpc._ans);
    if (ans.errorCode != obritia.Common.ErrorCode.OK)
    {
      ErrorDialog.ShowCommonError(ans.errorCode);
      this._inTransaction = false;
      yield break;
    }

    // succeed
    do
    {
      // The do/while(false) lets a break skip the list removal and sounds below and go straight to
      // the update step. giftType 0, a delete, never enters this block.
      if (info.giftType > 0)
      {
        TorchItemDef.ItemData recvitemData = null;
        if (ans.itemInfo != null)
        {
          recvitemData = TorchItemManager.Instance.GetItemData(ans.itemInfo.itemType);
        }

        // ガチャだが、ガチャ券以外の場合
        // 一括受け取りでしか発生しない
        const uint BRONZE_GACHA_ITEM = 1600301U;
        const uint SILVER_GACHA_ITEM = 1600302U;
        const uint GOLD_GACHA_ITEM = 1600303U;
        const uint PLATINUM_GACHA_ITEM = 1600304U;
        const uint FRIENDPOINT_GACHA_ITEM = 1600401U;
        // For PLATINUM_GACHA_ITEM, a missing or ticket-type result is not credited; bNeedRefresh
        // instead forces a new fetch at the end.
        if (info.giftType == PLATINUM_GACHA_ITEM &&
            (recvitemData == null || recvitemData.IsGachaTicket()))
        {
          bNeedRefresh = true;
        }
        else
        {

          // Credits the received item, then any set item info from the answer.
          PridaRix.JDGameData.AddSelCharItem(ans.itemInfo, true);

          if (ans.setItemInfo != null)
          {
            PridaRix.JDGameData.SetSetItemInfo(ans.setItemInfo);
          }
        }

        // Only the gacha confirmation paths pass true. Gacha mails leave _gachaList only here, and
        // no overflow mail is dequeued for them.
        if (showReceivedItem)
        {
          bool isGacha = false;
          foreach (obritia.Common.MailInfo info_ in _gachaList)
          {
            if (info_.mailNo == info.mailNo)
            {
              _gachaList.Remove(info_);
              isGacha = true;
              break;
            }
          }

          if (isGacha)
          {
            // do gacha anim
            TorchItemDef.ItemData gachaItemData = PridaRix.JDItemTable.GetItemData(info.giftType);

            // An answer with no known item plays the item change effect instead of the box
            // animation.
            if (recvitemData == null || recvitemData.IsWing() ||
                info.giftType == BRONZE_GACHA_ITEM ||
                info.giftType == SILVER_GACHA_ITEM ||
                info.giftType == GOLD_GACHA_ITEM ||
                info.giftType == PLATINUM_GACHA_ITEM ||
                info.giftType == FRIENDPOINT_GACHA_ITEM)
            {
              // show item change message
              IEnumerator proc = showItemChangeEffect(gachaItemData.name, gachaItemData);
              // Driving the nested iterator with MoveNext yields each of its steps from this
              // coroutine, so the code below waits until the effect ends.
              while (proc.MoveNext())
              {
                yield return proc.Current;
              }
            }
            else
            {
              // search regarding asset bundle name
              string path = TorchItemManager.GetGachaBoxPrefabPath(gachaItemData, gachaParts);
              // The asset name is the last path segment; for example, "a/b/box" gives "box".
              string[] parts = path.Split ('/');
              string assetName = parts[parts.Length - 1];

              // load regarding asset bundle
              yield return StartCoroutine(AssetBundleManager.Instance.processLoadAssetBundleByAssetName(assetName));

              // If the prefab lookup returns null, no animation plays.
              GameObject gachaBoxPrefab = AssetBundleManager.Instance.getGameObject(assetName);
              if (null != gachaBoxPrefab)
              {
                Transform gachaBoxInst = Instantiate(gachaBoxPrefab.transform, Vector3.zero, Quaternion.identity) as Transform;

                GachaAnimController gachaController = gachaBoxInst.GetComponent<GachaAnimController>();
                if (null != gachaController)
                {
                  // recvitemData is non-null here, since a null result takes the effect branch
                  // above. EPIC or higher grades get the epic animation.
                  bool epic = ((int)recvitemData.grade >= (int)TorchItemDef.ItemData.Grade.EPIC);

                  StartCoroutine(gachaController.ShowEffect(epic));
                  // Polled once per frame until the static animation state reports a stop.
                  while (!GachaAnimController.CurrentAnimIsStop())
                  {
                    yield return null;
                  }
                }

                // The bundle is unloaded only after the animation has finished.
                AssetBundleManager.Instance.unloadAssetBundleByAssetName(assetName);
              }
            }
          }

          if (ans.itemInfo != null)
          {
            // Then break skips the ordinary mail handling below.
            ItemDetailDialogController.ShowDetailForCharDetail(ans.itemInfo, null);
          }

          // skip effect
          break;
        }
      }

      // Reached for deletes, for non-gacha gifts and for gifts received without the result
      // display.
      foreach (obritia.Common.MailInfo info_ in _mailList)
      {
        if (info_.mailNo == info.mailNo)
        {
          // As in the other loops, break must follow Remove before the enumeration continues.
          _mailList.Remove(info_);

          // add first from overflow queue
          if (_overflowQueue.Count > 0)
          {
            addNewMailInfo(_overflowQueue.Dequeue());
          }

          // 報酬で獲得したアイテムのタイプによって再生する音を変更する
          TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.giftType);
          if (itemData != null)
          {
            // Only gold and gem rewards play a sound.
            switch (itemData.category)
            {
              case TorchItemDef.ItemCategory.Gold:
                AudioManager.Instance.Play2DSound(this._goldSoundClip, 1.0f, 1.0f);
                break;
              case TorchItemDef.ItemCategory.Gem:
                AudioManager.Instance.Play2DSound(this._gemSoundClip, 1.0f, 1.0f);
                break;
            }
          }

          if (ans.resultExp > 0)
          {
            AddExpEffectController.Instance.Show(ans.resultExp);
          }

          // スキル自動取得の反映
          if (ans.autoLearnSkills != null)
          {
            foreach (obritia.Common.SkillInfo skillInfo in ans.autoLearnSkills)
            {
              PridaRix.JDGameData.SetSelCharSkill(skillInfo);
            }
          }

          break;
        }
      }

      // The friend point list is searched as well, because this path serves rows from either tab.
      foreach (obritia.Common.MailInfo info_ in _friendPointList)
      {
        if (info_.mailNo == info.mailNo)
        {
          _friendPointList.Remove(info_);

          // add first from overflow queue
          if (_overflowQueue.Count > 0)
          {
            addNewMailInfo(_overflowQueue.Dequeue());
          }

          break;
        }
      }
    } while (false);

    // update
    TopMenuController.UpdateStat(false);
    RalraTialageController.UpdateNotify();
    refreshTab();

    // The flag is cleared before the forced fetch below, so that fetch is not dropped as busy.
    this._inTransaction = false;

    if (bNeedRefresh)
    {
      // A forced fetch ignores the time throttle.
      StartCoroutine(processUpdateMailList(true));
      refreshTab();
    }

    yield break;
  }

  /// <summary>
  /// Reloads all lists from the server, throttled to LIST_UPDATE_INTERVAL unless i_bForce is true.
  /// </summary>
  private IEnumerator processUpdateMailList(bool i_bForce = false)
  {
    // For example, with the last fetch at 10.0, a call at 13.0 is skipped (3 < 5), but a call at
    // 15.5 runs.
    if (!i_bForce && this._lastListUpdateTime > 0.0f &&
       (Time.time - this._lastListUpdateTime) < LIST_UPDATE_INTERVAL)
    {
      yield break;
    }

    if (this._inTransaction)
    {
      yield break;
    }
    this._inTransaction = true;

    TorchSpinner.Instance.ShowSpinner(true);

    RPCContext rpc = new RPCContext();
    rpc.AutoReconnect = false;
    yield return StartCoroutine(Network.Instance.RPC_MailListReq(rpc));

    TorchSpinner.Instance.ShowSpinner(false);
    switch (rpc._errorCode)
    {
      case RPCContext.RPCError.OK:
        if (rpc._userErrorCode != 0)
        {
          ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode, null);
          this._inTransaction = false;
          yield break;
        }
        break;
      case RPCContext.RPCError.SOCKET_ERROR:
        ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
        this._inTransaction = false;
        yield break;
      case RPCContext.RPCError.TIMEOUT:
        ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.MAILBOX_TIMEOUT, SceneManager.Instance.moveToCharScene);
        this._inTransaction = false;
        yield break;
    }

    obritia.Game.MailListAns ans = Network.Instance.Deserialize<obritia.Game.MailListAns>(rpc._ans);
    if (ans.errorCode != obritia.Common.ErrorCode.OK)
    {
      ErrorDialog.ShowCommonError(ans.errorCode);
      this._inTransaction = false;
      yield break;
    }

    // A successful answer replaces every list and the queue; nothing is merged.
    _mailList.Clear();
    _gachaList.Clear();
    _friendPointList.Clear();
    _overflowQueue.Clear();

    // max count is 50
    int count = 0;

    // Sorting comes before capping, so the queue holds the mails that sort last.
    ans.mails.Sort(compareMailInfo);
    foreach (obritia.Common.MailInfo info in ans.mails)
    {
      // For example, 53 mails give 50 classified and 3 queued, in order.
      if (count == MAILBOX_CAPACITY)
      {
        _overflowQueue.Enqueue(info);
        continue;
      }

      addNewMailInfo(info);
      count++;
    }

    refreshTab();

    // Stamped only after success. MailCount is then set from the full answer, queued mails
    // included.
    this._lastListUpdateTime = Time.time;

    // set notify with item counts
    PridaRix.JDGameData.MailCount = (uint)ans.mails.Count;

    this._inTransaction = false;
    yield break;
  }

  /// <summary>
  /// Puts a mail in one list: a gacha ticket is checked before a friend point, and a gift with no
  /// item data goes to _mailList.
  /// </summary>
  private void addNewMailInfo(obritia.Common.MailInfo info)
  {
    TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.giftType);
    if (itemData != null)
    {
      if (itemData.IsGachaTicket())
      {
        _gachaList.Add(info);
      }
      else if (itemData.IsFriedPoint())
      {
        _friendPointList.Add(info);
      }
      else
      {
        _mailList.Add(info);
      }
    }
    else
    {
      _mailList.Add(info);
    }
  }

  /// <summary>
  /// Larger restTime sorts first, and ties go by ascending mailType. For example, lhs 300 and rhs
  /// 100 gives 100 - 300 = -200, so lhs comes first.
  /// </summary>
  private static int compareMailInfo(obritia.Common.MailInfo lhs, obritia.Common.MailInfo rhs)
  {
    if (lhs.restTime == rhs.restTime)
    {
      return (int)lhs.mailType - (int)rhs.mailType;
    }
    return (int)rhs.restTime - (int)lhs.restTime;
  }

  /// <summary>
  /// On close: show(false), the default callback, then the object is registered under
  /// UISTACK_MAILBOX so ShowMailbox can find and reuse it.
  /// </summary>
  void onDialogCallback(DialogBackground db)
  {
    this.show(false);
    DialogBackground.DEFAULT_CALLBACK(db);

    UIStackManager.Instance.AddFarthest("UISTACK_MAILBOX", this.gameObject, 0.0f);
  }

  /// <summary>
  /// Stores the mail, fills the name, description and icon, clears all part marks and opens the
  /// content with cancel and do buttons.
  /// </summary>
  private void showGachaSelectDialogImpl(obritia.Common.MailInfo info)
  {
    _gachaSelMailInfo = info;
    TorchStringTable sst = TorchStringTable.Instance;
    // onItemActionButton calls this only after this lookup returned an item.
    TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(info.giftType);

    string pdescKey = string.Format("pdesc_{0}", itemData.name);
    if (!sst.ContainsKey(pdescKey))
    {
      pdescKey = string.Format("pdesc_{0}", itemData.name);
    }

    // The item name doubles as the string table key for the shown name.
    this._bgsdItemName.Text = sst.GetString(itemData.name);
    this._bgsdItemDesc.Text = sst.GetString(pdescKey);
    this._bgsdItemIcon.Show(itemData);

    for (int i = 0; i < this._bgsdAvailableItems.Length; ++i)
    {
      this._bgsdAvailableItems[i].SetSelected(false);
    }

    DialogBackground.ButtonInfo gachaButtonInfo = new DialogBackground.ButtonInfo(
      sst.GetString("buy"),
      "DIALOG_BACKGROUND_YES", true, 0.6f,
      DialogBackground.InfoIconType.TYPE_NONE, null,
      DialogBackground.InfoIconType.TYPE_NONE, null);
    this._buyGachaSelectDialogContent.Show(new DialogBackground.ButtonInfo[] 
              {
                new DialogBackground.ButtonInfo(sst.GetString("cancel"), "DIALOG_BACKGROUND_NO"),
                new DialogBackground.ButtonInfo(sst.GetString("mail_gacha_do"), "DIALOG_BACKGROUND_YES"),
              }, new DialogBackground.DialogCallback(this.onRecvGachaSelectCallback));
  }
  /// <summary>
  /// Maps a part button to its index. A repeated press of the current part does nothing; otherwise
  /// toggle i lights when i equals index - 1, so index 3 lights entry 2.
  /// </summary>
  private void onGachaSelectImpl(int index)
  {
    if ((int)this._gachaSelParts == index)
    {
      return;
    }
    this._gachaSelParts = (TorchItemDef.ItemCategory)index;

    for (int i = 0; i < this._bgsdAvailableItems.Length; ++i)
    {
      if (i == (index - 1))
      {
        this._bgsdAvailableItems[i].SetSelected(true);
      }
      else
      {
        this._bgsdAvailableItems[i].SetSelected(false);
      }
    }
  }
  /// <summary>
  /// Fixed-index handlers, one per part button, each forwarding to onGachaSelectImpl.
  /// </summary>
  private void onGachaSelect1()
  {
    this.onGachaSelectImpl(1);
  }
  private void onGachaSelect2()
  {
    this.onGachaSelectImpl(2);
  }
  private void onGachaSelect3()
  {
    this.onGachaSelectImpl(3);
  }
  private void onGachaSelect4()
  {
    this.onGachaSelectImpl(4);
  }
  private void onGachaSelect5()
  {
    this.onGachaSelectImpl(5);
  }
  private void onGachaSelect6()
  {
    this.onGachaSelectImpl(6);
  }
  private void onGachaSelect7()
  {
    this.onGachaSelectImpl(7);
  }
  private void onGachaSelect8()
  {
    this.onGachaSelectImpl(8);
  }
  /// <summary>
  /// Yes with no part in 1 to 8 shows a notice and returns, keeping the dialog and its state so a
  /// part can still be picked. Any other outcome hides and resets the dialog, and only yes sends
  /// the request.
  /// </summary>
  private void onRecvGachaSelectCallback(DialogBackground db)
  {
    string result = db.Result;
    if (result.Equals("DIALOG_BACKGROUND_YES"))
    {
      // 購入部位指定
      if ((int)this._gachaSelParts < 1 || (int)this._gachaSelParts > 8)
      {
        TorchStringTable sst = TorchStringTable.Instance;
        DialogBackground.ShowOKDialogSimple(sst.GetString("notice"), sst.GetString("parts_select_message"), null, 0, 0);
        return;
      }
    }
    this._buyGachaSelectDialogContent.Hide();
    this._bgsdItemIcon.Hide();
    for (int i = 0; i < this._bgsdAvailableItems.Length; ++i)
    {
      this._bgsdAvailableItems[i].SetSelected(false);
    }
    if (result.Equals("DIALOG_BACKGROUND_YES"))
    {
      // The iterator takes its arguments when called, so resetting the fields just after does not
      // affect the request.
      this.StartCoroutine(this.processRequestMailReward(this._gachaSelMailInfo, true, this._gachaSelParts));
    }
    this._gachaSelMailInfo = null;
    this._gachaSelParts = TorchItemDef.ItemCategory.None;
  }

  // static functions

  public static void ShowMailbox()
  {
    // Opens the mailbox, reusing the cached dialog object if one exists.
    UIStackManager uiStack = UIStackManager.Instance;
    if (uiStack != null)
    {
      // A found object is taken off the UI stack while it is shown; otherwise a new one comes from
      // the cached prefab.
      GameObject object_ = uiStack.ObjectByTag("UISTACK_MAILBOX");
      if (object_ == null)
      {
        object_ = uiStack.InstantiateWithCachedPrefab("Dialog_Mailbox");
      }
      else
      {
        uiStack.RemoveByObject(object_);
      }

      MailboxDialogController mailbox = object_.GetComponent<MailboxDialogController>();
      DialogBackground db = DialogBackground.CreateClassicDialogBackground();
      db._TitleText.Text = string.Empty;
      db._ContentText.Text = string.Empty;
      // The mailbox object becomes the frame's content, sized 888 by 506.
      db._ContentRoot = mailbox.gameObject;
      db._ContentWidth = 888.0f;
      db._ContentHeight = 506.0f;
      db._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("close"), "DIALOG_BACKGROUND_BACK"),
			};
      db._Callback = new DialogBackground.DialogCallback(mailbox.onDialogCallback);
      db.Apply();
      db.Show();

      // Called after the frame is shown, so the fetch and the pause start with the dialog up.
      mailbox.show(true);
    }
  }
}
