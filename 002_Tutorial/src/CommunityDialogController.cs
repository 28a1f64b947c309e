/*
 * Runs the community dialog, with four tabs for friends, invites, the guild and pending requests,
 * and sends every server action from it as a coroutine. ShowCommunity reuses or creates the dialog
 * object and calls show(true), which registers it as a CommClient view, starts a friend, guild and
 * invite-reward update, and calls refreshTab. refreshTab empties every list and the csn-to-row
 * map, then fills only the current tab from CommClient and JDGameData. Row buttons come back
 * through onItemListCallback and lead to coroutines that raise _inTransaction and the spinner,
 * wait for an RPC, check the transport error and then the answer's errorCode, and only then change
 * local caches and lists. Confirmation dialogs share _tempDB, so only one can be open at a time.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PridaRix;
using obritia.Game;
using obritia.Common;
using obritia.Comm;


/// <summary>
/// Implements CommClient.IUIObject so CommClient can push friend and guild list changes into this
/// dialog. This works only between show(true), which calls AddView, and show(false), which calls
/// RemoveView.
/// </summary>
public class CommunityDialogController : MonoBehaviour, CommClient.IUIObject
{
    /// <summary>
    /// Read only by show(true), which sets _facebookListRequested to its negative, -300.
    /// </summary>
    private const float FACEBOOK_LIST_REFRESH_DURATION = 300.0f;
    private const int FACEBOOK_LIST_ITEM_PER_BATCH = 10;
    private const int SNS_COLS_PER_ROW = 2;

    /// <summary>
    /// Dialog frame around the whole window. ShowCommunity gives it the close callback that runs
    /// show(false).
    /// </summary>
    public DialogBackgroundHelper _communityDialog;
    /// <summary>
    /// One popup menu shared by the friend-detail and member-detail actions. onItemListCallback
    /// rebuilds its entries and moves it next to the clicked row each time.
    /// </summary>
    public PopupMenuController _dialogPopup;
    /// <summary>
    /// Shows JDGameData.FriendPoint through refreshFriendPoint, which skips the update when this
    /// reference is unset.
    /// </summary>
    public SpriteText _titleHeartCount;

    /// <summary>
    /// Each tab button is disabled by refreshTab while its own tab is current, so the active tab
    /// cannot be selected again.
    /// </summary>
    public TileButtonHandler _tabFriend;
    /// <summary>
    /// Awake hides all three notify labels. Of these, only _tabManageNotify is turned back on, by
    /// refreshManageNotify.
    /// </summary>
    public SpriteText _tabFriendNotify;
    public TileButtonHandler _tabInvite;
    public TileButtonHandler _tabGuild;
    public SpriteText _tabGuildNotify;
    public TileButtonHandler _tabManage;
    public SpriteText _tabManageNotify;
    /// <summary>
    /// Search field whose placeholder is the "comm_config_friend_name" string. onSearchName treats
    /// that placeholder the same as empty input.
    /// </summary>
    public UITextField _tabFindField;

    public GameObject _tabFriendContent;
    public SpriteText _tfFriendCount;
    public GameObject _tfFriendItemPrefab;
    public UIScrollList _tfFriendList;
    /// <summary>
    /// Horizontal offset added to the row position when the shared popup is placed, for both friend
    /// and guild member rows.
    /// </summary>
    public float _tfPopupHOffset;

    public GameObject _tabInviteContent;
    public SpriteText _tiInvitedCount;
    public TileButtonHandler _tiFacebookButton;
    public TileButtonHandler _tiEtcButton;
    /// <summary>
    /// refreshInviteReward fills these slots in order from _inviteRewardList. Slots left over are
    /// hidden, and rewards beyond the slot count are not shown.
    /// </summary>
    public InviteMission[] _tiMissions;
    public UIScrollList _tiFriendList;
    public GameObject _tiFriendListPrefab;

    public GameObject _tabGuildContent;
    public SpriteText _tgMemberCount;
    public GameObject _tgMemberItemPrefab;
    public UIScrollList _tgMemberList;
    public SpriteText _tgNameValue;
    public SpriteText _tgStatValue;
    public SpriteText _tgMasterTitle;
    public SpriteText _tgMasterValue;
    public SpriteText _tgVSRankingTitle;
    public SpriteText _tgVSRankingValue;
    public SpriteText _tgBRRankingTitle;
    public SpriteText _tgBRRankingValue;
    /// <summary>
    /// Its label is set by refreshGuildTab. The click handler onGuildAction picks its dialog from
    /// GuildMemberInfo.authLevel, not from this label.
    /// </summary>
    public TileButtonHandler _tgActionButton;

    public GameObject _tabManageContent;
    public GameObject _tmRequestItemPrefab;
    /// <summary>
    /// Holds guild invites and friend requests together, built by refreshManageTab.
    /// </summary>
    public UIScrollList _tmRequestList;
    public GameObject _tmRecommendItemPrefab;
    public UIScrollList _tmRecommendList;

    /// <summary>
    /// Content roots that the remove-member, leave, dismiss and create dialogs plug into
    /// _tempDB._ContentRoot. Their texts are filled before the dialog is shown.
    /// </summary>
    public GameObject _delMemberDialogContent;
    public SpriteText _dmdContentText;
    public GameObject _guildOutContent;
    public SpriteText _goContentText;
    public GameObject _guildDismissContent;
    public SpriteText _gdContentText;
    public GameObject _guildCreateContent;
    public UITextField _gcNameField;
    public SpriteText _gcCheckDupText;
    public SpriteText _gcDescText;

    /// <summary>
    /// Serializable so the _tiMissions array can be filled in the inspector. Each element groups
    /// the widgets of one invite-reward slot.
    /// </summary>
    [Serializable]
    public class InviteMission
    {
        public Transform InviteCenter;
        public SpriteText InviteCount;
        public GameObject InviteCheckIcon;
        public SpriteText RewardName;
        public Transform IconPlaceholder;

        /// <summary>
        /// Shows one reward slot. done switches on the check icon and changes the layout, and the
        /// reward icon and name come from looking up itemInfo.itemType in the item table.
        /// </summary>
        public void Show(ItemInfo itemInfo, string inviteText, bool done)
        {
            InviteCheckIcon.SetActive(done);
            InviteCount.gameObject.SetActive(true);
            InviteCount.Text = inviteText;

            // When done, the check icon and the count are centred as a pair on InviteCenter.
            // Otherwise the count alone moves there, because the icon was just made inactive.
            if (done)
            {
                UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { InviteCheckIcon.transform,
                                                                                InviteCount.transform },
                                                              InviteCenter, true, 0, null);
            }
            else
                UIUtility.MoveToTransform2D(InviteCount.transform, InviteCenter);

            // An item type with no table entry clears any earlier icon and hides the name, so a
            // reused slot never keeps the previous reward.
            TorchItemDef.ItemData item = JDItemTable.GetItemData(itemInfo.itemType);
            if (item != null)
            {
                InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, item,
                                                            TorchItemDef.ItemIconType.IconType_Inven);
                RewardName.gameObject.SetActive(true);
                RewardName.Text = TorchColorTag.GetItemName(item.displayName, itemInfo.stackCount,
                                                            item.IsGemGoldBP());
            }
            else
            {
                InventoryController.ClearPrevIcon(IconPlaceholder);
                RewardName.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Used by Awake for every slot, so nothing shows before the invite answer arrives, and by
        /// refreshInviteReward for slots with no reward.
        /// </summary>
        public void Hide()
        {
            InviteCheckIcon.SetActive(false);
            InviteCount.gameObject.SetActive(false);
            RewardName.gameObject.SetActive(false);
            InventoryController.ClearPrevIcon(IconPlaceholder);
        }
    }

    /// <summary>
    /// Contract for the thumbnail download queue. ThumbKey is the cache key, ThumbURL is fetched,
    /// and MarkThumbSet receives the texture, or null when the download failed.
    /// </summary>
    public interface ThumbEntry
    {
        MeshRenderer ThumbRenderer { get; }
        string ThumbKey { get; }
        string ThumbURL { get; }
        void MarkThumbSet(Texture2D tex = null);
    }

    /// <summary>
    /// The numeric values are fixed to 0 to 3. show defaults to TYPE_FRIEND, and refreshTab sends
    /// any value outside the four cases to the manage branch.
    /// </summary>
    public enum TabType
    {
        TYPE_FRIEND = 0,
        TYPE_INVITE = 1,
        TYPE_GUILD = 2,
        TYPE_MANAGE = 3
    }
    /// <summary>
    /// _initTab keeps the tab show was opened with. _currTab is the tab on display, changed by the
    /// tab handlers before they call refreshTab.
    /// </summary>
    private TabType _initTab;
    private TabType _currTab;
    /// <summary>
    /// True while an RPC coroutine is waiting. The delete, recommend, create and name-check paths
    /// test it to avoid overlapping requests. Each coroutine clears it right after the RPC returns,
    /// before any error check, so a failed request does not leave it set.
    /// </summary>
    private bool _inTransaction;
    /// <summary>
    /// IsStopPlaying as it was before show(true) forced it to true, written back by show(false).
    /// </summary>
    private bool _lastIsStopPlaying;
    /// <summary>
    /// The four initialized flags let each initialize* method run its body once per component
    /// lifetime. Only initializeGuild does real work, setting the fixed titles.
    /// </summary>
    private bool _friendTabInitialized;
    private bool _inviteTabInitialized;
    private bool _guildTabInitialized;
    private bool _manageTabInitialized;
    /// <summary>
    /// Set when CommClient reports a list change while neither tab that shows that list is current.
    /// </summary>
    private bool _needFriendListUpdate;
    private bool _needGuildListUpdate;
    /// <summary>
    /// The one confirmation dialog currently open. Every opener returns early while it is non-null,
    /// and each dialog callback sets it back to null.
    /// </summary>
    private DialogBackground _tempDB;
    /// <summary>
    /// True only after processCheckGuildNameDup succeeds. Focusing the name field and opening the
    /// create dialog both reset it, so any new text needs a new check.
    /// </summary>
    private bool _createGuildDupChecked;

    /// <summary>
    /// Maps a character serial number to its row so processUpdateHeart can reach every friend row.
    /// refreshTab clears it on each rebuild. Dictionary.Add throws if the same csn is added twice
    /// before the next clear.
    /// </summary>
    private Dictionary<uint, CommunityItemListContainer> _csnToItem = new Dictionary<uint, CommunityItemListContainer>();
    private float _facebookListRequested = 0.0f;
    /// <summary>
    /// Total invites and reward tiers taken from the FBFriendListAns in processTriggerCommUpdate,
    /// and read by refreshInviteReward.
    /// </summary>
    private int _invitedFriendCount;
    private List<FBFriendListAns.RewardInfo> _inviteRewardList = new List<FBFriendListAns.RewardInfo>();
    /// <summary>
    /// Invite sub-tab choice. refreshInviteTab uses it to pick the Facebook flow or to just clear
    /// the list.
    /// </summary>
    private Hive.SNSType _tiTabType = Hive.SNSType.SNS_Type_Facebook;
    /// <summary>
    /// Thumbnail textures keyed by ThumbKey. A download result is stored even when its row has
    /// gone, so later requests for the same key skip the download.
    /// </summary>
    private Dictionary<string, Texture2D> _snsThumbCache = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Entries waiting for processDownloadThumb, which downloads them one at a time in FIFO order.
    /// </summary>
    private Queue<ThumbEntry> _downloadQueue = new Queue<ThumbEntry>();

    /// <summary>
    /// Both the friend tab and the manage tab, which lists friend requests, show friend data, so
    /// either one is rebuilt at once. Any other tab only records that an update is pending.
    /// </summary>
    void CommClient.IUIObject.UpdateFriendsList()
    {
        if (_currTab == TabType.TYPE_FRIEND ||
            _currTab == TabType.TYPE_MANAGE)
        {
            refreshTab();
        }
        else
            _needFriendListUpdate = true;
    }

    /// <summary>
    /// The guild tab shows members and the manage tab shows guild invites, so both are rebuilt on a
    /// guild change. Any other tab only records the flag.
    /// </summary>
    void CommClient.IUIObject.UpdateGuildMemberList()
    {
        if (_currTab == TabType.TYPE_GUILD ||
            _currTab == TabType.TYPE_MANAGE)
        {
            refreshTab();
        }
        else
            _needGuildListUpdate = true;
    }

    void CommClient.IUIObject.DisplayMessage(CommClient.ChatItem chatItem)
    {
        // Not needed in this dialog.
    }

    void CommClient.IUIObject.SelectWhisperTarget(uint csn, string charName, Lang langId)
    {
        // Not needed in this dialog.
    }

    void CommClient.IUIObject.InviteUser(CommClient.InviteState state, FriendInfo info,
                                         uint roomNo, MatchType matchType, uint energyTicket,
                                         uint crackIndex, uint crackLevel)
    {
    }

    /// <summary>
    /// Puts the dialog into a neutral state before its first show: badges hidden, placeholder texts
    /// set, one focus handler shared by both text fields, and every reward slot hidden.
    /// </summary>
    void Awake()
    {
        TorchStringTable tst = TorchStringTable.Instance;

        _tabFriendNotify.gameObject.SetActive(false);
        _tabGuildNotify.gameObject.SetActive(false);
        _tabManageNotify.gameObject.SetActive(false);

        _tabFindField.Text = tst.GetString("comm_config_friend_name");
        _tabFindField.AddFocusDelegate(onFocusName);

        _gcNameField.AddFocusDelegate(onFocusName);
        // Limits the field to 12 characters. The name checks in onCreateGuildCheckButton and
        // onCreateDialogCallback separately require 4 to 12 bytes as counted by
        // StringUtil.countBytes.
        _gcNameField.maxLength = 12;
        _gcNameField.Text = tst.GetString("touch_and_input");
        foreach (InviteMission im in _tiMissions)
        {
            im.Hide();
        }
    }

    /// <summary>
    /// Removes the focus handlers added in Awake. Each null check skips a field whose object is
    /// already gone.
    /// </summary>
    void OnDestroy()
    {
        if (_tabFindField != null)
            _tabFindField.RemoveFocusDelegate(onFocusName);

        if (_gcNameField != null)
            _gcNameField.RemoveFocusDelegate(onFocusName);
    }

    /// <summary>
    /// Focus handler shared by both text fields. Gaining focus always empties the field,
    /// placeholder or typed text alike. Losing focus with nothing typed puts back the placeholder
    /// for that particular field.
    /// </summary>
    void onFocusName(UITextField textName, bool gotFocus)
    {
        TorchStringTable tst = TorchStringTable.Instance;

        if (gotFocus)
        {
            textName.Text = string.Empty;

            // A name being edited may differ from the one already checked, so the duplicate-check
            // state is cleared and the create buttons are disabled again.
            if (textName == _gcNameField)
            {
                _gcCheckDupText.Text = tst.GetString("comm_guild_create_needcheck");
                _createGuildDupChecked = false;
                // This call dereferences _tempDB and its button array, so it relies on the create
                // dialog being the open _tempDB.
                refreshCreateGuildButtonTargets();
            }
        }
        else
        {
            if (textName.Text.Length == 0)
            {
                textName.Text = tst.GetString(textName == _tabFindField ?
                                              "comm_config_friend_name" : "touch_and_input");
            }
        }
    }

    /// <summary>
    /// Opens or closes the dialog. Opening resets the tab state, pauses play while saving the
    /// previous setting, closes any leftover confirmation, registers with CommClient and builds the
    /// first tab. Closing stops work, clears the friend list, unregisters and restores the pause
    /// setting.
    /// </summary>
    void show(bool v, TabType initTab = TabType.TYPE_FRIEND)
    {
        gameObject.SetActive(v);

        if (v)
        {
            CommClient cc = CommClient.Instance;
            _initTab = initTab;
            _currTab = _initTab;
            _facebookListRequested = -FACEBOOK_LIST_REFRESH_DURATION;
            // Saved before it is overwritten on the next line, so show(false) can restore the
            // value the game had.
            _lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
            JDConfig.Instance.IsStopPlaying = true;

            // A confirmation left over from an earlier visit is closed through DEFAULT_CALLBACK
            // and not through its own _Callback, so its confirm action never runs.
            if (_tempDB != null)
            {
                DialogBackground.DEFAULT_CALLBACK(_tempDB);
                _tempDB = null;
            }

            // The invite tab is hidden for guest logins and when the config flag is set. Only the
            // button is hidden here; _currTab can still be TYPE_INVITE if it was passed in.
            bool showInviteTab = !Hive.Instance.GuestLogin && !JDConfig.Instance.HideInviteTab;
            _dialogPopup.Hide();
            _tabInvite.gameObject.SetActive(showInviteTab);
            cc.AddView(this);
            // Runs alongside refreshTab. The tab is first built from cached CommClient data, and
            // the invite rewards fill in once this coroutine's answers arrive.
            StartCoroutine(processTriggerCommUpdate());
            refreshTab();

            // A pending CommClient request flag is consumed once here, and the top menu stats are
            // refreshed for it.
            if (cc.RequestDirty)
            {
                cc.RequestDirty = false;
                TopMenuController.UpdateStat();
            }
        }
        else
        {
            StopCoroutine("processAddSNSFriend");
            _tfFriendList.ClearList(true);
            CommClient.Instance.RemoveView(this);

            JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
            // Restoring IsStopPlaying happens before the object is pushed to the far end of the UI
            // stack.
            UIStackManager.Instance.MakeFarthest(gameObject);
        }
    }

    /// <summary>
    /// The manage badge shows guild invites plus friend requests, and a null list counts as zero.
    /// For example, 2 guild invites and 3 friend requests show "5", while 0 hides the badge.
    /// </summary>
    void refreshManageNotify()
    {
        CommClient cc = CommClient.Instance;
        int count = 0;

        List<GuildInfo> listGuildInfo = cc.GetGuildsReqList();
        if (listGuildInfo != null)
            count += listGuildInfo.Count;
        List<FriendInfo> friends = cc.GetFriendsReqList();
        if (friends != null)
            count += friends.Count;

        _tabManageNotify.gameObject.SetActive(count > 0);
        if (count > 0)
            _tabManageNotify.Text = count.ToString();
    }

    void refreshFriendPoint()
    {
        if (_titleHeartCount != null)
        {
            _titleHeartCount.Text = JDGameData.FriendPoint.ToString();
        }
    }

    /// <summary>
    /// Central rebuild, called on show, on tab switches, on CommClient pushes and after guild
    /// changes. It first syncs the tab buttons and content roots, then empties all four lists and
    /// the csn map so old rows and keys cannot linger, and then fills only the current tab.
    /// </summary>
    void refreshTab()
    {
        UIUtility.SetButtonEnabled(_tabFriend, _currTab != TabType.TYPE_FRIEND);
        _tabFriendContent.SetActive(_currTab == TabType.TYPE_FRIEND);

        UIUtility.SetButtonEnabled(_tabInvite, _currTab != TabType.TYPE_INVITE);
        _tabInviteContent.SetActive(_currTab == TabType.TYPE_INVITE);

        UIUtility.SetButtonEnabled(_tabGuild, _currTab != TabType.TYPE_GUILD);
        _tabGuildContent.SetActive(_currTab == TabType.TYPE_GUILD);

        UIUtility.SetButtonEnabled(_tabManage, _currTab != TabType.TYPE_MANAGE);
        _tabManageContent.SetActive(_currTab == TabType.TYPE_MANAGE);

        // Every list is cleared, not only the old tab's, because rows left in a hidden list would
        // reappear when that tab is shown again.
        if (_tfFriendList.Count > 0)
            _tfFriendList.ClearList(true);

        if (_tgMemberList.Count > 0)
            _tgMemberList.ClearList(true);

        if (_tmRequestList.Count > 0)
            _tmRequestList.ClearList(true);

        if (_tmRecommendList.Count > 0)
            _tmRecommendList.ClearList(true);

        _csnToItem.Clear();
        // StopCoroutine with a string stops only coroutines started with the same string, so
        // processUpdateHeart is always started by name below.
        StopCoroutine("processUpdateHeart");
        refreshManageNotify();
        refreshFriendPoint();

        switch (_currTab)
        {
            case TabType.TYPE_FRIEND:
                initializeFriend();
                refreshFriendTab();
                StartCoroutine("processUpdateHeart");
                break;
            case TabType.TYPE_INVITE:
                initializeInvite();
                refreshInviteTab();
                break;
            case TabType.TYPE_GUILD:
                initializeGuild();
                refreshGuildTab();
                break;
            // Any unknown tab value lands here too. The recommendation request returns at once if
            // another transaction is running.
            case TabType.TYPE_MANAGE:
            default:
                initializeManage();
                refreshManageTab();
                StartCoroutine(processFriendRecommend());
                break;
        }
    }

    /// <summary>
    /// Waits for CommClient to update the friend and guild lists, then asks for the Facebook invite
    /// summary. The summary's count and reward tiers go into the reward slots. The invite tab
    /// itself is refreshed only if it is the tab on display.
    /// </summary>
    IEnumerator processTriggerCommUpdate()
    {
        yield return StartCoroutine(CommClient.Instance.Process_UpdateFriendGuildList());

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_FBFriendListReq(rpc));
        // Same pattern as every RPC here: a transport error ends the coroutine only when
        // CheckDefaultError returns true. Otherwise execution goes on to deserialize rpc._ans.
        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        FBFriendListAns ans = CommClient.Instance.Deserialize<FBFriendListAns>(rpc._ans);
        if (ans.errorCode != 0)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        _invitedFriendCount = (int)ans.totalCount;
        _inviteRewardList.Clear();
        _inviteRewardList.AddRange(ans.rewards);
        refreshInviteReward();

        if (_currTab == TabType.TYPE_INVITE)
            refreshInviteTab();
    }

    // -----------------------------------------------------------
    // friend tab
    // -----------------------------------------------------------

    void initializeFriend()
    {
        // Only records that the friend tab was set up. The tab needs no one-time setup.
        if (_friendTabInitialized)
            return;

        _friendTabInitialized = true;
    }

    /// <summary>
    /// Builds one friend row per entry, online friends first, registers each row in _csnToItem, and
    /// writes the online/total count.
    /// </summary>
    void refreshFriendTab()
    {
        CommClient cc = CommClient.Instance;
        List<FriendInfo> friends = cc.GetFriendsList();
        float updateTime = cc.LastFriendListUpdateTime;
        int onlineCount = 0;
        int friendCount = 0;

        if (friends != null)
        {
            friendCount = friends.Count;
            // Sorts the list returned by CommClient in place. Equal online states compare as 0,
            // and List.Sort is not stable, so order within each group is not kept. For example,
            // [off A, on B, off C, on D] yields B and D ahead of A and C, with the label "2/4".
            friends.Sort((FriendInfo lhs, FriendInfo rhs) =>
            {
                if (lhs.online == rhs.online)
                    return 0;
                return lhs.online ? -1 : 1;
            });
            foreach (FriendInfo friend in friends)
            {
                if (friend.online)
                    onlineCount++;

                    CommunityItemListContainer item = _tfFriendList.CreateItem(_tfFriendItemPrefab) as
                                                      CommunityItemListContainer;
                    item.InitAsFriend(friend, updateTime, onItemListCallback);
                    // Needed so processUpdateHeart can refresh this row every five seconds.
                    _csnToItem.Add(friend.csn, item);
            }

            _tfFriendList.ScrollToItem(0);
        }
        // A null friend list leaves both counts at zero, so the label reads "0/0".
        _tfFriendCount.Text = string.Format("{0}/{1}", onlineCount, friendCount);
    }

    /// <summary>
    /// Asks for confirmation before removing a friend. The request is refused while an RPC is
    /// running or another confirmation is open. The callback closes the dialog and clears _tempDB
    /// before starting the delete, so a second confirmation can open while the request runs.
    /// </summary>
    void showDelFriendDialog(CommunityItemListContainer cont)
    {
        if (_inTransaction || _tempDB != null)
            return;

        TorchStringTable tst = TorchStringTable.Instance;

        _tempDB = DialogBackground.CreateClassicDialogBackground();
        _tempDB._TitleText.Text = tst.GetString("comm_quick_remove_friend");
        _tempDB._ContentText.Text = string.Format(tst.GetString("comm_del_friend_content"),
                                                  cont.InfoFriend.charName);
        _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(tst.GetString("cancel"),
                                            DialogBackground.RESULT_BACK),
            new DialogBackground.ButtonInfo(tst.GetString("comm_del_friend"),
                                            DialogBackground.RESULT_YES)
        };

        _tempDB._ContentWidth = 700.0f;
        _tempDB._ContentHeight = 200.0f;
        _tempDB._Callback = delegate(DialogBackground db)
        {
            DialogBackground.DEFAULT_CALLBACK(db);
            _tempDB = null;
            if (db.Result.Equals(DialogBackground.RESULT_YES))
            {
                StartCoroutine(processDeleteFriend(cont));
            }
        };
        _tempDB.Apply();
        _tempDB.Show(false);
    }

    /// <summary>
    /// Removes a friend on the server. Only after both error checks pass does it drop the friend
    /// from CommClient and remove and reposition the row.
    /// </summary>
    IEnumerator processDeleteFriend(CommunityItemListContainer cont)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_DeleteFriendReq(rpc, cont.InfoFriend.csn));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        DeleteFriendAns ans = CommClient.Instance.Deserialize<DeleteFriendAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        CommClient.Instance.DeleteFriend(cont.InfoFriend);
        _tfFriendList.RemoveItem(cont, true);
        _tfFriendList.RepositionItems();
    }

    /// <summary>
    /// Every 5 seconds, refreshes the heart state of every row in _csnToItem while the friend tab
    /// stays current. A tab switch ends the loop after the next wait, and refreshTab also stops it
    /// by name.
    /// </summary>
    IEnumerator processUpdateHeart()
    {
        while (_currTab == TabType.TYPE_FRIEND)
        {
            yield return new WaitForSeconds(5.0f);

            foreach (KeyValuePair<uint, CommunityItemListContainer> kvp in _csnToItem)
            {
                kvp.Value.RefreshHeart();
            }
        }
    }

    /// <summary>
    /// Fills the recommendation list. Failures are silent: no error dialog is shown for any case
    /// here.
    /// </summary>
    IEnumerator processFriendRecommend()
    {
        if (_inTransaction)
            yield break;

        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_FriendRecommendReq(rpc));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        // OK with a user error code, socket errors and timeouts stop here. Any other RPCError
        // value falls through to deserialization.
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (rpc._userErrorCode != 0)
                    yield break;
                
                break;
            case RPCContext.RPCError.SOCKET_ERROR:
                yield break;

            case RPCContext.RPCError.TIMEOUT:
                yield break;
        }

        FriendRecommendAns ans = CommClient.Instance.Deserialize<FriendRecommendAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            yield break;
        }

        // Recommendation rows are not added to _csnToItem, since only heart refresh uses that map.
        foreach (FriendInfo info in ans.friends)
        {
            CommunityItemListContainer cont = _tmRecommendList.CreateItem(_tmRecommendItemPrefab) as
                                              CommunityItemListContainer;
            cont.InitAsRecommend(info, onItemListCallback);
        }
    }

    // -----------------------------------------------------------
    // invite tab
    // -----------------------------------------------------------

    void refreshInviteReward()
    {
        // Fills reward slots in reward order and formats each goal into the count text. For
        // example, goals 1, 3 and 5 with 3 invites mark the first two done and the third not done.
        // With only three slots a fourth reward is not shown, and unused slots are hidden.
        int i = 0;
        TorchStringTable tst = TorchStringTable.Instance;
        string inviteText = tst.GetString("comm_invite_count_f");

        _tiInvitedCount.Text = string.Format(tst.GetString("comm_invite_invited_f"), _invitedFriendCount);

        foreach (FBFriendListAns.RewardInfo ri in _inviteRewardList)
        {
            if (i >= _tiMissions.Length)
                break;
            _tiMissions[i].Show(ri.rewardItemInfo, string.Format(inviteText, ri.goalCount),
                                _invitedFriendCount >= ri.goalCount);
            ++i;
        }

        while(i < _tiMissions.Length)
        {
            _tiMissions[i].Hide();
            ++i;
        }
    }

    /// <summary>
    /// Only records that the invite tab was set up.
    /// </summary>
    void initializeInvite()
    {
        if (_inviteTabInitialized)
            return;

        _inviteTabInitialized = true;
    }

    /// <summary>
    /// Enables the sub-tab button that is not selected. For Facebook it turns the spinner on and
    /// logs in first if needed. The spinner stays on until a later callback turns it off, unless
    /// SnsUser returns false at once.
    /// </summary>
    void refreshInviteTab()
    {
        UIUtility.SetButtonEnabled(_tiFacebookButton, _tiTabType != Hive.SNSType.SNS_Type_Facebook);
        UIUtility.SetButtonEnabled(_tiEtcButton, _tiTabType != Hive.SNSType.SNS_Type_Base);

        switch (_tiTabType)
        {
            case Hive.SNSType.SNS_Type_Facebook:
                TorchSpinner.Instance.ShowSpinner(true);
                if (Hive.Instance.isFacebookLogined)
                {
                    // Already logged in, so the login callback is called directly with no error to
                    // reach the same path.
                    onSnsFacebookLogin(null);
                }
                else
                    if (!Hive.Instance.SnsUser(onSnsFacebookLogin, true))
                    {
                        TorchSpinner.Instance.ShowSpinner(false);
                    }
                break;
            default:
                _tiFriendList.ClearList(true);
                break;
        }
    }

    /// <summary>
    /// Continues the Facebook flow after login. An error or a still-missing login just turns the
    /// spinner off.
    /// </summary>
    void onSnsFacebookLogin(C2SModule.Error error)
    {
        if (error != null &&
            error.code != C2SModule.ErrorCodes.OK)
        {
            TorchSpinner.Instance.ShowSpinner(false);
            return;
        }

        if (!Hive.Instance.isFacebookLogined)
        {
            TorchSpinner.Instance.ShowSpinner(false);
            return;
        }

        // Started by name. No shown code stops this coroutine.
        StartCoroutine("processShowFBInviteDialog");
    }

    /// <summary>
    /// Before showing the dialog to send invite, need to send user
    /// login request to game server to activate 'L_SOCIAL_LOG_SENDWAY'.
    /// </summary>
    IEnumerator processShowFBInviteDialog()
    {
        // Waits for Hive to finish pausing or resuming, turning the spinner back on each frame if
        // something else turned it off.
        while (Hive.Instance.InPauseResume)
        {
            yield return null;

            if (!TorchSpinner.Instance.IsSpinnerOn())
                TorchSpinner.Instance.ShowSpinner(true);
        }

        // The server-side login must succeed before the invite dialog opens. A failed send ends
        // the flow with a connection dialog.
        if (!Network.Instance.SendFBUserLoginReq())
        {
            TorchSpinner.Instance.ShowSpinner(false);
            ErrorDialog.ShowConnectionFailed();
            yield break;
        }

        // When SnsInvite starts, the spinner stays on until onSnsInviteCallback handles the
        // result.
        if (!Hive.Instance.SnsInvite(Hive.SNSType.SNS_Type_Facebook, onSnsInviteCallback))
        {
            TorchSpinner.Instance.ShowSpinner(false);
            ErrorDialog.ShowRequestFailed();
        }
    }

    /// <summary>
    /// Handles the invite dialog result. An error or zero invited ids ends quietly. Otherwise the
    /// ids are copied into a string list, an element that is not a string being added as null, and
    /// reported to the server.
    /// </summary>
    void onSnsInviteCallback(C2SModule.Error error)
    {
        if (error != null &&
            error.code != C2SModule.ErrorCodes.OK)
        {
            TorchSpinner.Instance.ShowSpinner(false);
            return;
        }

        if (Hive.Instance.invitedFbIds.Count == 0)
        {
            TorchSpinner.Instance.ShowSpinner(false);
            return;
        }

        List<string> fbids = new List<string>();
        foreach (object fbid in Hive.Instance.invitedFbIds)
            fbids.Add(fbid as string);

        // Started by name with the id list as its single argument.
        StartCoroutine("processReportInvite", fbids);
    }

    /// <summary>
    /// Reports the invited Facebook ids after any pause or resume has finished, then shows a
    /// success notice. The invited count and reward slots are not refreshed here.
    /// </summary>
    IEnumerator processReportInvite(List<string> fbids)
    {
        while (Hive.Instance.InPauseResume)
        {
            yield return null;

            if (!TorchSpinner.Instance.IsSpinnerOn())
                TorchSpinner.Instance.ShowSpinner(true);
        }

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(Network.Instance.RPC_FBSendFriendReq(rpc, fbids));

        TorchSpinner.Instance.ShowSpinner(false);

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        FBSendFriendAns ans = CommClient.Instance.Deserialize<FBSendFriendAns>(rpc._ans);
        if (ans.errorCode != 0)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        DialogBackground.ShowOKDialog("notice", "comm_invite_sns_success");
    }

    /// <summary>
    /// Empties only the texture cache. Queued downloads still go ahead and put their textures back
    /// into it.
    /// </summary>
    void purgeThumbnailCache()
    {
        _snsThumbCache.Clear();
    }

    /// <summary>
    /// A cached non-null texture is applied at once. A miss, or a cached null, goes into the
    /// download queue.
    /// </summary>
    void enqueueThumbnail(ThumbEntry entry)
    {
        Texture2D tex;
        if (_snsThumbCache.TryGetValue(entry.ThumbKey, out tex) && tex != null)
        {
            entry.MarkThumbSet(tex);
            return;
        }

        _downloadQueue.Enqueue(entry);
        // The drain coroutine starts only when the queue goes from empty to one entry. Later
        // entries are picked up by the loop that is already running.
        if (_downloadQueue.Count == 1)
            StartCoroutine(processDownloadThumb());
    }

    /// <summary>
    /// Downloads queued thumbnails one at a time. On success the texture is cached and applied if
    /// the row still has a renderer. On failure MarkThumbSet(null) is called and nothing is cached,
    /// so a later request for that key downloads again.
    /// </summary>
    IEnumerator processDownloadThumb()
    {
        while (_downloadQueue.Count > 0)
        {
            ThumbEntry entry = _downloadQueue.Dequeue();
            WWW www = new WWW(entry.ThumbURL);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                _snsThumbCache[entry.ThumbKey] = www.texture;
                if (entry != null && entry.ThumbRenderer != null)
                    entry.MarkThumbSet(www.texture);
            }
            else
                entry.MarkThumbSet(null);

            // Waits one frame between downloads.
            yield return null;
        }
    }


    // -----------------------------------------------------------
    // guild tab
    // -----------------------------------------------------------

    void initializeGuild()
    {
        // Sets the fixed guild titles from the string table once per component lifetime.
        if (_guildTabInitialized)
            return;

        TorchStringTable tst = TorchStringTable.Instance;

        _tgMasterTitle.Text = tst.GetString("comm_config_guild_master");
        _tgVSRankingTitle.Text = tst.GetString("comm_config_guild_vsrank");
        _tgBRRankingTitle.Text = tst.GetString("comm_config_guild_bossrank");
        _guildTabInitialized = true;
    }

    /// <summary>
    /// Builds the member rows, online first as in refreshFriendTab, then fills the guild panel from
    /// JDGameData and CommClient. With no guild info every value shows "-" and the action button
    /// offers guild creation.
    /// </summary>
    void refreshGuildTab()
    {
        CommClient cc = CommClient.Instance;
        List<FriendInfo> members = cc.GetGuildMemberList();
        int onlineCount = 0;
        int memberCount = 0;

        if (members != null)
        {
            memberCount = members.Count;
            members.Sort((FriendInfo lhs, FriendInfo rhs) =>
            {
                if (lhs.online == rhs.online)
                    return 0;
                return lhs.online ? -1 : 1;
            });
            foreach (FriendInfo member in members)
            {
                if (member.online)
                    onlineCount++;

                CommunityItemListContainer item = _tgMemberList.CreateItem(_tgMemberItemPrefab) as
                                                  CommunityItemListContainer;
                item.InitAsGuild(member, onItemListCallback);
                // Member rows share _csnToItem with friend rows. Both kinds are never built in the
                // same refreshTab pass.
                _csnToItem.Add(member.csn, item);
            }

            _tgMemberList.ScrollToItem(0);
        }

        TorchStringTable tst = TorchStringTable.Instance;
        GuildInfo gi = JDGameData.GetGuildInfo();
        bool inGuild = (gi != null);

        if (inGuild)
        {
            _tgNameValue.SetLangId(gi.guildLangId);
            _tgNameValue.Text = gi.guildName;
            
            // Member count over CommClient's maximum, for example "7/30". A null member list
            // counts as 0.
            _tgStatValue.Text = string.Format("{0}/{1}", memberCount, cc.GetMaxGuildCount());
            // A rank of 0 is shown as "-".
            _tgVSRankingValue.Text = (cc.GetGuildDeathMatchRank() == 0) ? "-": cc.GetGuildDeathMatchRank().ToString();
            _tgBRRankingValue.Text = (cc.GetGuildBossRaidRank() == 0) ? "-" : cc.GetGuildBossRaidRank().ToString();

            FriendInfo masterInfo = cc.GetGuildMasterInfo();
            if (masterInfo != null)
            {
                _tgMasterValue.SetLangId(masterInfo.langId);
                _tgMasterValue.Text = masterInfo.charName;

                // The label depends on whether the master's csn is the selected character, while
                // onGuildAction chooses by authLevel. The two rules are kept apart.
                if (masterInfo.csn == JDGameData.GetSelCharNo())
                    _tgActionButton.Text = tst.GetString("comm_guild_dismiss_title");
                else
                    _tgActionButton.Text = tst.GetString("comm_guild_out_title");
            }
            else
                _tgMasterValue.Text = "-";

            _tgMemberCount.Text = string.Format("{0}/{1}", onlineCount, memberCount);
        }
        else
        {
            _tgNameValue.Text = "-";
            _tgStatValue.Text = "-";
            _tgMasterValue.Text = "-";
            _tgVSRankingValue.Text = "-";
            _tgBRRankingValue.Text = "-";
            _tgActionButton.Text = tst.GetString("comm_guild_create_title");
            _tgMemberCount.Text = tst.GetString("comm_guild_not_in");
        }
    }

    /// <summary>
    /// Single handler for every row button, dispatched on the callback type. Each case reads the
    /// row's InfoFriend or InfoGuild.
    /// </summary>
    void onItemListCallback(CommunityItemListContainer cont,
                            CommunityItemListContainer.CallbackType type)
    {
        switch(type)
        {
            case CommunityItemListContainer.CallbackType.FRIEND_HEART:
                FriendInfo info = cont.InfoFriend;
                float updateTime = CommClient.Instance.LastFriendListUpdateTime;
                float currTime = Time.time;
                // A heart can be sent when restTime is 0 or has run out since the last list
                // update. For example, an update at 100 s with restTime 50 allows sending once
                // Time.time passes 150. Otherwise the tap is ignored.
                if ((info.restTime == 0) || (updateTime + info.restTime < currTime))
                {
                    StartCoroutine(processFriendPoint(cont));
                }
                break;
            case CommunityItemListContainer.CallbackType.FRIEND_DETAIL:
                TorchStringTable tst = TorchStringTable.Instance;
                List<PopupMenuController.MenuEntry> menuEntries = new List<PopupMenuController.MenuEntry>();
                FriendInfo fi = cont.InfoFriend;

                // Whisper is offered only for online friends. Character info and removal are
                // always offered.
                if (fi.online)
                    menuEntries.Add(new PopupMenuController.MenuEntry(tst.GetString("comm_quick_whisper"),
                                                                       PopupMenuResult.RESULT_WHISPER.ToString()));
                menuEntries.Add(new PopupMenuController.MenuEntry(tst.GetString("comm_quick_charinfo"),
                                                                   PopupMenuResult.RESULT_CHARINFO.ToString()));
                menuEntries.Add(new PopupMenuController.MenuEntry(tst.GetString("comm_quick_remove_friend"),
                                                                   PopupMenuResult.RESULT_REMOVEFRIEND.ToString()));

                _dialogPopup._menuEntry = menuEntries.ToArray();
                _dialogPopup.Apply();

                // Places the popup at the row's info overlay, expressed in the popup's local space
                // and shifted by _tfPopupHOffset. The popup keeps its own z.
                Vector3 rowPos = UIUtility.GetRelativeLocalPosition(cont._infoOverlay.transform,
                                                                    _dialogPopup.transform);
                Vector3 dialogLocalPos = _dialogPopup.transform.localPosition;
                _dialogPopup.transform.localPosition = new Vector3(rowPos.x + _tfPopupHOffset,
                                                                   rowPos.y,
                                                                   dialogLocalPos.z);
                _dialogPopup.Show(delegate(PopupMenuController ctrl)
                {
                    string result = ctrl.Result;
                    // The row's click state is cleared before any action, so the row resets even
                    // when the menu is dismissed.
                    cont.ClearInfoClick();

                    // The loop body runs once. The breaks act only as an exit from the if-chain.
                    while (true)
                    {
                        if (result.Equals(PopupMenuResult.RESULT_WHISPER.ToString()))
                        {
                            ChattingController.ShowChatting(ChatType.CTYPE_WHISPER);
                            CommClient.Instance.SelectWhisperTarget(fi.csn, fi.charName, fi.langId);
                        }
                        else if (result.Equals(PopupMenuResult.RESULT_CHARINFO.ToString()))
                        {
                            CharDetailDialogController.ShowCharDetail(fi.csn);
                        }
                        else if (result.Equals(PopupMenuResult.RESULT_REMOVEFRIEND.ToString()))
                        {
                            showDelFriendDialog(cont);
                            break;
                        }
                        break;
                    }

                    return false;
                });
                break;
            // Member menu: whisper only for an online member other than yourself, and removal only
            // when your own authLevel is "M" and the target is not yourself. Removal reuses
            // RESULT_REMOVEFRIEND but leads to showDelMemberDialog.
            case CommunityItemListContainer.CallbackType.MEMBER_DETAIL:
                TorchStringTable tstMD = TorchStringTable.Instance;
                List<PopupMenuController.MenuEntry> menuEntriesMD = new List<PopupMenuController.MenuEntry>();
                FriendInfo fiMD = cont.InfoFriend;

                bool isSelChar = (fiMD.csn == JDGameData.GetSelCharNo());

                if (fiMD.online && !isSelChar)
                    menuEntriesMD.Add(new PopupMenuController.MenuEntry(tstMD.GetString("comm_quick_whisper"),
                                                                   PopupMenuResult.RESULT_WHISPER.ToString()));
                menuEntriesMD.Add(new PopupMenuController.MenuEntry(tstMD.GetString("comm_quick_charinfo"),
                                                                   PopupMenuResult.RESULT_CHARINFO.ToString()));

                GuildMemberInfo gmiMD = JDGameData.GetGuildMemberInfo();
                if (gmiMD != null && gmiMD.authLevel.Equals("M") && !isSelChar)
                    menuEntriesMD.Add(new PopupMenuController.MenuEntry(tstMD.GetString("comm_quick_remove_member"),
                                                                        PopupMenuResult.RESULT_REMOVEFRIEND.ToString()));

                _dialogPopup._menuEntry = menuEntriesMD.ToArray();
                _dialogPopup.Apply();

                Vector3 rowPosMD = UIUtility.GetRelativeLocalPosition(cont._infoOverlay.transform,
                                                                    _dialogPopup.transform);
                Vector3 dialogLocalPosMD = _dialogPopup.transform.localPosition;
                _dialogPopup.transform.localPosition = new Vector3(rowPosMD.x + _tfPopupHOffset,
                                                                   rowPosMD.y,
                                                                   dialogLocalPosMD.z);
                _dialogPopup.Show(delegate(PopupMenuController ctrl)
                {
                    string result = ctrl.Result;
                    cont.ClearInfoClick();

                    while (true)
                    {
                        if (result.Equals(PopupMenuResult.RESULT_WHISPER.ToString()))
                        {
                            ChattingController.ShowChatting(ChatType.CTYPE_WHISPER);
                            CommClient.Instance.SelectWhisperTarget(fiMD.csn, fiMD.charName, fiMD.langId);
                        }
                        else if (result.Equals(PopupMenuResult.RESULT_CHARINFO.ToString()))
                        {
                            CharDetailDialogController.ShowCharDetail(fiMD.csn);
                        }
                        else if (result.Equals(PopupMenuResult.RESULT_REMOVEFRIEND.ToString()))
                        {
                            showDelMemberDialog(cont);
                            break;
                        }
                        break;
                    }

                    return false;
                });
                break;
            // Accept and decline go to the same coroutine, told apart by the flag.
            case CommunityItemListContainer.CallbackType.REQUEST_FRIEND_YES:
                StartCoroutine(processAcceptFriend(cont, true));
                break;
            case CommunityItemListContainer.CallbackType.REQUEST_FRIEND_NO:
                StartCoroutine(processAcceptFriend(cont, false));
                break;
            case CommunityItemListContainer.CallbackType.REQUEST_GUILD_YES:
                StartCoroutine(processAcceptGuild(cont, true));
                break;
            case CommunityItemListContainer.CallbackType.REQUEST_GUILD_NO:
                StartCoroutine(processAcceptGuild(cont, false));
                break;
            // Recommendation rows only open the character detail for their csn.
            case CommunityItemListContainer.CallbackType.RECOMM_DETAIL:
                CharDetailDialogController.ShowCharDetail(cont.InfoFriend.csn);
                break;
        }
    }

    /// <summary>
    /// Sends a heart to a friend. If item 900013 has no table entry it stops silently. If
    /// FriendPoint has already reached that item's maxStackSize it shows a notice and sends
    /// nothing.
    /// </summary>
    IEnumerator processFriendPoint(CommunityItemListContainer cont)
    {
        TorchItemDef.ItemData item = JDItemTable.GetItemData(900013);
        if (item == null) yield break;
        
        if (JDGameData.FriendPoint >= item.maxStackSize)
        {
            DialogBackground.ShowOKDialog("notice", "comm_friend_point_max");
            yield break;
        }
        
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_FriendPointReq(rpc, cont.InfoFriend.csn));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        FriendPointAns ans = CommClient.Instance.Deserialize<FriendPointAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        // The server's remaining count replaces the local value and is not computed on the client.
        JDGameData.FriendPoint = ans.rest;

        // Marks the row as sent, passing 86400 to SentHeart.
        cont.SentHeart(86400);

        refreshFriendPoint();
    }

    /// <summary>
    /// Confirmation for removing a guild member, with the same guards as showDelFriendDialog. It
    /// uses _delMemberDialogContent as the body, so the formatted text goes into _dmdContentText
    /// and not _ContentText.
    /// </summary>
    void showDelMemberDialog(CommunityItemListContainer cont)
    {
        if (_inTransaction || _tempDB != null)
            return;

        TorchStringTable tst = TorchStringTable.Instance;

        _tempDB = DialogBackground.CreateClassicDialogBackground();
        _tempDB._TitleText.Text = tst.GetString("comm_quick_remove_member");
        _tempDB._ContentText.Text = string.Empty;
        _tempDB._ContentRoot = _delMemberDialogContent;
        _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(tst.GetString("cancel"),
                                            DialogBackground.RESULT_BACK),
            new DialogBackground.ButtonInfo(tst.GetString("comm_del_member"),
                                            DialogBackground.RESULT_YES)
        };

        _tempDB._ContentWidth = 700.0f;
        _tempDB._ContentHeight = 200.0f;
        _tempDB._Callback = delegate(DialogBackground db)
        {
            DialogBackground.DEFAULT_CALLBACK(db);
            _tempDB = null;
            if (db.Result.Equals(DialogBackground.RESULT_YES))
            {
                StartCoroutine(processDeleteGuildMember(cont));
            }
        };
        _dmdContentText.Text = string.Format(tst.GetString("comm_del_member_content"),
                                                  cont.InfoFriend.charName);
        _tempDB.Apply();
        _tempDB.Show(false);
    }

    /// <summary>
    /// Removes another member chosen from a row. On success it updates CommClient and removes that
    /// row. The overload taking a csn handles leaving or dismissing your own guild.
    /// </summary>
    IEnumerator processDeleteGuildMember(CommunityItemListContainer cont)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_DeleteGuildMemberReq(rpc, cont.InfoFriend.csn));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        DeleteGuildMemberAns ans = CommClient.Instance.Deserialize<DeleteGuildMemberAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        CommClient.Instance.DeleteGuildMember(cont.InfoFriend);
        _tgMemberList.RemoveItem(cont, true);
        _tgMemberList.RepositionItems();
        yield break;
    }

    // -----------------------------------------------------------
    // management tab
    // -----------------------------------------------------------

    void initializeManage()
    {
        // Only records that the manage tab was set up.
        if (_manageTabInitialized)
            return;

        _manageTabInitialized = true;
    }

    /// <summary>
    /// Lists guild invites first and friend requests after them in the same request list. Only
    /// friend request rows are added to _csnToItem.
    /// </summary>
    void refreshManageTab()
    {
        CommClient cc = CommClient.Instance;
        List<GuildInfo> guilds = cc.GetGuildsReqList();
        if (guilds != null)
        {
            foreach (GuildInfo guild in guilds)
            {
                CommunityItemListContainer item = _tmRequestList.CreateItem(_tmRequestItemPrefab) as
                                                  CommunityItemListContainer;
                item.InitAsRequest(guild, onItemListCallback);
            }
        }

        List<FriendInfo> friends = cc.GetFriendsReqList();
        if (friends != null)
        {
            foreach(FriendInfo friend in friends)
            {
                CommunityItemListContainer item = _tmRequestList.CreateItem(_tmRequestItemPrefab) as
                                                  CommunityItemListContainer;
                item.InitAsRequest(friend, onItemListCallback);
                _csnToItem.Add(friend.csn, item);
            }
        }

        _tmRequestList.ScrollToItem(0);
    }

    /// <summary>
    /// Answers a friend request with isAccept. After both error checks pass, the request row is
    /// removed for accept and decline alike.
    /// </summary>
    IEnumerator processAcceptFriend(CommunityItemListContainer cont, bool isAccept)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_AcceptFriendReq(rpc,
                                                                             cont.InfoFriend.csn, isAccept));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        AcceptFriendAns ans = CommClient.Instance.Deserialize<AcceptFriendAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        CommClient.Instance.AcceptFriend(cont.InfoFriend, isAccept);
        _tmRequestList.RemoveItem(cont, true);
        _tmRequestList.RepositionItems();
    }

    /// <summary>
    /// Answers a guild invite. Success stores the answer's guild info, updates CommClient, removes
    /// the row, and after an accept waits for a fresh member list.
    /// </summary>
    IEnumerator processAcceptGuild(CommunityItemListContainer cont, bool isAccept)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_AcceptInviteGuildReq(rpc,
                                                                                 cont.InfoGuild.gsn, isAccept));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        AcceptInviteGuildAns ans = CommClient.Instance.Deserialize<AcceptInviteGuildAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            // This error shows the wait before the player may join again, in days and hours. For
            // example, rejoinRestTime 90000 gives 1 day and 1 hour, and minutes are dropped.
            if (ans.errorCode == ErrorCode.E_ALREADY_CANCEL_GUILD)
            {
                TimeSpan ts = TimeSpan.FromSeconds(ans.rejoinRestTime);
                string title = TorchStringTable.Instance.GetString("notice");
                string content = TorchStringTable.Instance.GetString(ans.errorCode.ToString()) +
                                 "\n\n" + TorchColorTag.Grey + string.Format(
                                     TorchStringTable.Instance.GetString("common_rest_days_hours"),
                                     ts.Days, ts.Hours);
                DialogBackground.ShowOKDialogSimple(title, content, null);
            }
            else
            {
                ErrorDialog.ShowCommonError(ans.errorCode);
            }
            yield break;
        }

        // SetGuildInfo runs for accept and decline alike, with whatever the answer carries.
        JDGameData.SetGuildInfo(ans.guildInfo, ans.guildMemberInfo);
        CommClient.Instance.AcceptInviteGuild(cont.InfoGuild, isAccept);
        _tmRequestList.RemoveItem(cont, true);
        _tmRequestList.RepositionItems();

        if (isAccept)
            yield return StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
    }

    // -----------------------------------------------------------
    // popup
    // -----------------------------------------------------------

    enum PopupMenuResult
    {
        /// <summary>
        /// Menu results are passed as the enum names through ToString(), and the popup callbacks
        /// compare against those same strings.
        /// </summary>
        RESULT_WHISPER = 0,
        RESULT_CHARINFO = 1,
        RESULT_REMOVEFRIEND = 2
    }

    // -----------------------------------------------------------
    // events
    // -----------------------------------------------------------

    void onTabFriend()
    {
        if (_currTab == TabType.TYPE_FRIEND)
            return;

        _currTab = TabType.TYPE_FRIEND;
        refreshTab();
    }

    /// <summary>
    /// Switching to the tab already shown does nothing, so its lists are not rebuilt.
    /// </summary>
    void onTabInvite()
    {
        if (_currTab == TabType.TYPE_INVITE)
            return;

        _currTab = TabType.TYPE_INVITE;
        refreshTab();
    }

    void onTabGuild()
    {
    }

    /// <summary>
    /// Same pattern as the other tab handlers: no rebuild when the tab is already current.
    /// </summary>
    void onTabManage()
    {
        if (_currTab == TabType.TYPE_MANAGE)
            return;

        _currTab = TabType.TYPE_MANAGE;
        refreshTab();
    }

    // -----------------------------------------------------------
    // Guild tab
    // -----------------------------------------------------------

    void onGuildAction()
    {
        // One confirmation at a time. authLevel "M" leads to the dismiss dialog and any other
        // level to the leave dialog. With no member info, guild creation is offered.
        if (_tempDB != null)
            return;

        GuildMemberInfo gmi = JDGameData.GetGuildMemberInfo();

        // if we are in a guild, dismiss or leave guild.
        if (gmi != null)
        {
            if (gmi.authLevel.Equals("M"))
                showDismissDialog();
            else
                showOutDialog();
        }
        else
        {
            showCreateDialog();
        }
    }

    /// <summary>
    /// Confirms dismissing the guild. The body text reads JDGameData.GetGuildInfo().guildName
    /// directly, so guild info must be present. On YES it starts the request for your own csn only
    /// if no transaction is running and guild info still exists, then closes the dialog.
    /// </summary>
    void showDismissDialog()
    {
        TorchStringTable tst = TorchStringTable.Instance;

        _tempDB = DialogBackground.CreateClassicDialogBackground();
        _tempDB._TitleText.Text = tst.GetString("comm_guild_dismiss_title");
        _tempDB._ContentText.Text = string.Empty;
        _tempDB._ContentRoot = _guildDismissContent;
        _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(tst.GetString("cancel"),
                                            DialogBackground.RESULT_BACK),
            new DialogBackground.ButtonInfo(tst.GetString("comm_guild_dismiss"),
                                            DialogBackground.RESULT_YES)
        };

        _tempDB._ContentWidth = 700.0f;
        _tempDB._ContentHeight = 200.0f;
        _gdContentText.Text = string.Format(tst.GetString("comm_guild_dismiss_content"),
                                            JDGameData.GetGuildInfo().guildName);
        _tempDB._Callback = delegate(DialogBackground db)
        {
            if (db.Result.Equals(DialogBackground.RESULT_YES))
            {
                GuildInfo gi = JDGameData.GetGuildInfo();
                if (!_inTransaction && gi != null)
                {
                    StartCoroutine(processDeleteGuildMember(JDGameData.GetSelCharNo(), gi.guildName,
                                                            isDismiss: true));
                }
            }

            DialogBackground.DEFAULT_CALLBACK(db);
            _tempDB = null;
        };

        _tempDB.Apply();
        _tempDB.Show(false);
    }

    /// <summary>
    /// Same as showDismissDialog except for the texts, the slightly taller body, and isDismiss
    /// being false, which selects the "out" success message.
    /// </summary>
    void showOutDialog()
    {
        TorchStringTable tst = TorchStringTable.Instance;

        _tempDB = DialogBackground.CreateClassicDialogBackground();
        _tempDB._TitleText.Text = tst.GetString("comm_guild_out_title");
        _tempDB._ContentText.Text = string.Empty;
        _tempDB._ContentRoot = _guildOutContent;
        _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(tst.GetString("cancel"),
                                            DialogBackground.RESULT_BACK),
            new DialogBackground.ButtonInfo(tst.GetString("comm_guild_out"),
                                            DialogBackground.RESULT_YES)
        };
        _tempDB._ContentWidth = 700.0f;
        _tempDB._ContentHeight = 210.0f;
        _goContentText.Text = string.Format(tst.GetString("comm_guild_out_content"),
                                            JDGameData.GetGuildInfo().guildName);
        _tempDB._Callback = delegate(DialogBackground db)
        {
            if (db.Result.Equals(DialogBackground.RESULT_YES))
            {
                GuildInfo gi = JDGameData.GetGuildInfo();
                if (!_inTransaction && gi != null)
                {
                    StartCoroutine(processDeleteGuildMember(JDGameData.GetSelCharNo(), gi.guildName,
                                                            isDismiss: false));
                }
            }

            DialogBackground.DEFAULT_CALLBACK(db);
            _tempDB = null;
        };

        _tempDB.Apply();
        _tempDB.Show(false);
    }

    /// <summary>
    /// Three buttons: cancel, create for gold (RESULT_NO) and create for gem (RESULT_YES). Indices
    /// 1 and 2 are the ones refreshCreateGuildButtonTargets enables once the name passes the
    /// duplicate check.
    /// </summary>
    void showCreateDialog()
    {
        TorchStringTable tst = TorchStringTable.Instance;

        _tempDB = DialogBackground.CreateClassicDialogBackground();
        _tempDB._TitleText.Text = tst.GetString("comm_guild_create_title");
        _tempDB._ContentText.Text = string.Empty;
        _tempDB._ContentRoot = _guildCreateContent;
        _tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
        {
            new DialogBackground.ButtonInfo(tst.GetString("cancel"),
                                            DialogBackground.RESULT_BACK),
            new DialogBackground.ButtonInfo(tst.GetString("create"),
                                            DialogBackground.RESULT_NO,
                                            true, 0.0f,
                                            DialogBackground.InfoIconType.TYPE_GOLD,
                                            PriceTable.CreateGuild_Gold.ToString()),
            new DialogBackground.ButtonInfo(tst.GetString("create"),
                                            DialogBackground.RESULT_YES,
                                            true, 0.0f,
                                            DialogBackground.InfoIconType.TYPE_GEM,
                                            PriceTable.CreateGuild_Gem.ToString())
        };
        _tempDB._ContentWidth = 700.0f;
        _tempDB._ContentHeight = 240.0f;
        _tempDB._Callback = onCreateDialogCallback;
        _gcNameField.Text = tst.GetString("touch_and_input");
        UIUtility.SetTextWithIconOnLeft(_gcDescText,
                                        string.Format(TorchStringTable.Instance.GetString("comm_guild_create_desc_f"),
                                                      JDConfig.COMMUNITY_CREATE_GUILD_LEVEL,
                                                      PriceTable.CreateGuild_Gold,
                                                      PriceTable.CreateGuild_Gem));
        // The dialog opens with the check cleared. The refresh call disables both create buttons
        // and applies the dialog, so no separate Apply is needed before Show.
        _createGuildDupChecked = false;
        refreshCreateGuildButtonTargets();

        _tempDB.Show(false);
    }

    /// <summary>
    /// Any result other than back validates the name first. A failed check returns without closing,
    /// so the dialog and the typed text stay. Each create path then checks for a running
    /// transaction, character level and funds, and any failure also leaves the dialog open. Only
    /// cancel or a started request closes it.
    /// </summary>
    void onCreateDialogCallback(DialogBackground db)
    {
        bool back = db.Result.Equals(DialogBackground.RESULT_BACK);

        if (!back)
        {
            int nameByteCount = StringUtil.countBytes(_gcNameField.Text);
            // A negative byte count is the case treated as a special-character error.
            if (nameByteCount < 0)
            {
                DialogBackground.ShowOKDialog("notice", "char_name_special_char_error");
                return;
            }
            // The valid range is 4 to 12 bytes inclusive: 3 is rejected, 4 and 12 pass, 13 is
            // rejected.
            if (nameByteCount < 4 ||
                nameByteCount > 12)
            {
                DialogBackground.ShowOKDialog("notice", "guild_name_count_error");
                return;
            }
        }

        if (db.Result.Equals(DialogBackground.RESULT_YES))
        {
            if (_inTransaction)
                return;
            if (JDGameData.GetSelectedCharData().level < JDConfig.COMMUNITY_CREATE_GUILD_LEVEL)
            {
                DialogBackground.ShowOKDialog("notice", "comm_guild_create_fail_level");
                return;
            }
            if (JDGameData.Gem < PriceTable.CreateGuild_Gem)
            {
                ErrorDialog.ShowNotEnoughGem();
                return;
            }
            StartCoroutine(processCreateGuild(useGem: true));
        }
        else if (db.Result.Equals(DialogBackground.RESULT_NO))
        {
            if (_inTransaction)
                return;
            if (JDGameData.GetSelectedCharData().level < JDConfig.COMMUNITY_CREATE_GUILD_LEVEL)
            {
                DialogBackground.ShowOKDialog("notice", "comm_guild_create_fail_level");
                return;
            }
            if (JDGameData.Gold < PriceTable.CreateGuild_Gold)
            {
                ErrorDialog.ShowNotEnoughGold();
                return;
            }
            StartCoroutine(processCreateGuild(useGem: false));
        }

        DialogBackground.DEFAULT_CALLBACK(db);
        _tempDB = null;
    }

    /// <summary>
    /// Checks the typed name on the server. Empty text or the placeholder is ignored without a
    /// message, and the same byte rules as the create callback apply before any request is sent.
    /// </summary>
    void onCreateGuildCheckButton()
    {
        if (_inTransaction)
            return;
        string guildName = _gcNameField.Text;
        if (guildName.Length == 0 ||
            guildName.Equals(TorchStringTable.Instance.GetString("touch_and_input")))
        {
            return;
        }
        int nameByteCount = StringUtil.countBytes(guildName);
        if (nameByteCount < 0)
        {
            DialogBackground.ShowOKDialog("notice", "char_name_special_char_error");
            return;
        }
        if (nameByteCount < 4 ||
            nameByteCount > 12)
        {
            DialogBackground.ShowOKDialog("notice", "guild_name_count_error");
            return;
        }
        StartCoroutine(processCheckGuildNameDup());
    }

    /// <summary>
    /// Both create buttons are enabled only when the name has passed the duplicate check and the
    /// player's level reaches COMMUNITY_CREATE_GUILD_LEVEL. The status text depends only on the
    /// check flag.
    /// </summary>
    void refreshCreateGuildButtonTargets()
    {
        bool enabled = (_createGuildDupChecked && !(JDGameData.Level < JDConfig.COMMUNITY_CREATE_GUILD_LEVEL));
        _gcCheckDupText.Text = TorchStringTable.Instance.GetString(_createGuildDupChecked ?
                                                                     "comm_guild_create_nodup" :
                                                                     "comm_guild_create_needcheck");
        _tempDB._ButtonInfos[1].Enabled = enabled;
        _tempDB._ButtonInfos[2].Enabled = enabled;
        _tempDB.Apply();
    }

    /// <summary>
    /// Uses the create-guild request with checkGuildNameDup set. Only a plain success marks the
    /// name as checked and enables the buttons.
    /// </summary>
    IEnumerator processCheckGuildNameDup()
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_CreateGuildReq(rpc, _gcNameField.Text,
                                                                           useGem: false,
                                                                           checkGuildNameDup: true));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        // With a clean transport result, a non-zero user error code is shown as a common error
        // before the answer is read.
        if (rpc._errorCode == RPCContext.RPCError.OK && rpc._userErrorCode != 0)
        {
            ErrorDialog.ShowCommonError((ErrorCode)(int)rpc._userErrorCode);
            yield break;
        }

        CreateGuildAns ans = CommClient.Instance.Deserialize<CreateGuildAns>(rpc._ans);
        // Both name-taken codes only update the status text under the field, leaving the dialog
        // open for another name.
        if (ans.errorCode == ErrorCode.E_EXIST_GUILD_NAME)
        {
            _gcCheckDupText.Text = TorchStringTable.Instance.GetString("comm_guild_create_founddup");
            yield break;
        }
        if (ans.errorCode == ErrorCode.E_ALREADY_EXIST_GUILD_NAME)
        {
            _gcCheckDupText.Text = TorchStringTable.Instance.GetString("E_ALREADY_EXIST_GUILD_NAME");
            yield break;
        }
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        _createGuildDupChecked = true;
        refreshCreateGuildButtonTargets();
        yield break;
    }

    /// <summary>
    /// Creates the guild with gem or gold. On success it stores the new guild, adds a local
    /// FriendInfo for yourself as the first member, clears pending guild invites and takes the new
    /// balance from ans.rest. It then refreshes the stats, the tabs and chat, and shows a success
    /// message.
    /// </summary>
    IEnumerator processCreateGuild(bool useGem)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_CreateGuildReq(rpc, _gcNameField.Text,
                                                                           useGem, checkGuildNameDup: false));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        CreateGuildAns ans = CommClient.Instance.Deserialize<CreateGuildAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            if (ans.errorCode == ErrorCode.E_ALREADY_CANCEL_GUILD)
            {
                TimeSpan ts = TimeSpan.FromSeconds(ans.rejoinRestTime);
                string title = TorchStringTable.Instance.GetString("notice");
                string content = TorchStringTable.Instance.GetString(ans.errorCode.ToString()) +
                                 "\n\n" + TorchColorTag.Grey + string.Format(
                                     TorchStringTable.Instance.GetString("common_rest_days_hours"),
                                     ts.Days, ts.Hours);
                DialogBackground.ShowOKDialogSimple(title, content, null);
            }
            else
            {
                ErrorDialog.ShowCommonError(ans.errorCode);
            }
            yield break;
        }

        JDGameData.SetGuildInfo(ans.guildInfo, ans.guildMemberInfo);
        // Built from local game data, because the answer carries only the guild and your member
        // record.
        FriendInfo myinfo = new FriendInfo();
        myinfo.charName = JDGameData.Name;
        myinfo.classType = JDGameData.GetSelCharClassType();
        myinfo.csn = JDGameData.GetSelCharNo();
        myinfo.gameServerNo = Network.Instance.GameServerNo;
        myinfo.gameType = (uint)JDConfig.Instance._roomType;
        myinfo.guildMemberInfo = ans.guildMemberInfo;
        myinfo.level = JDGameData.Level;
        myinfo.online = true;
        myinfo.restTime = 0;
        myinfo.usn = AccountManager.Instance.USN;
        CommClient.Instance.AddGuildMember(myinfo);
        CommClient.Instance.ClearGuildsReqList();

        // ans.useGem chooses which currency gets the server's remaining amount.
        if (ans.useGem)
            JDGameData.Gem = ans.rest;
        else
            JDGameData.Gold = ans.rest;
        TopMenuController.UpdateStat();

        refreshTab();
        refreshManageTab();
        ChattingController.NotifyChatting(false, true);
        DialogBackground.ShowOKDialog("comm_guild_create_title", "comm_guild_create_success",
                                      ans.guildInfo.guildName, JDGameData.Name);
    }

    /// <summary>
    /// Leaves or dismisses the guild for the given csn. On success the local guild info is cleared,
    /// the tab rebuilt, chat notified and CommClient's member list emptied. guildName is captured
    /// before the request, so the message can still name the guild after the local info is gone.
    /// </summary>
    IEnumerator processDeleteGuildMember(uint csn, string guildName, bool isDismiss)
    {
        _inTransaction = true;
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_DeleteGuildMemberReq(rpc, csn));

        TorchSpinner.Instance.ShowSpinner(false);
        _inTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK &&
            ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;

        DeleteGuildMemberAns ans = CommClient.Instance.Deserialize<DeleteGuildMemberAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.OK)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }

        JDGameData.SetGuildInfo(null, null);
        refreshTab();
        ChattingController.NotifyChatting(false, true);
        CommClient.Instance.ClearGuildMemberList();

        DialogBackground.ShowOKDialog("notice", isDismiss ?
                                                "comm_guild_dismiss_success" :
                                                "comm_guild_out_success", guildName);
        yield break;
    }

    /// <summary>
    /// Opens character detail by name. Empty text or the placeholder does nothing.
    /// </summary>
    void onSearchName()
    {
        string name = _tabFindField.Text;
        if (name.Length == 0 ||
            name.Equals(TorchStringTable.Instance.GetString("comm_config_friend_name")))
        {
            return;
        }

        CharDetailDialogController.ShowCharDetail(name);
    }

    // -----------------------------------------------------------
    // static functions
    // -----------------------------------------------------------

    public static void ShowCommunity(TabType tab = TabType.TYPE_FRIEND)
    {
        // Finds the community dialog by its stack tag or creates it from the cached prefab. An
        // existing one is taken off the stack first, then the frame's close handler is wired and
        // show(true, tab) is called.
        UIStackManager uim = UIStackManager.Instance;
        if (uim == null) return;

        GameObject commObj = uim.ObjectByTag("UISTACK_COMMUNITY");
        if (commObj == null)
        {
            commObj = uim.InstantiateWithCachedPrefab("Dialog_Community");
        }
        else
            uim.RemoveByObject(commObj);

        CommunityDialogController commCtrl = commObj.GetComponent<CommunityDialogController>();
        if (commCtrl != null)
        {
            if (commCtrl._communityDialog != null)
                commCtrl._communityDialog.Show(delegate(DialogBackground db)
                {
                    // Closing is refused while the spinner is on, which keeps the dialog open
                    // while a request is waiting.
                    if (TorchSpinner.Instance.IsSpinnerOn()) return;

                    commCtrl.show(false);
                    commCtrl._communityDialog.Hide();
                    // Re-added under the same tag so the next ShowCommunity call finds and reuses
                    // this object instead of creating another.
                    uim.AddFarthest("UISTACK_COMMUNITY", commObj);
                });

            commCtrl.show(true, tab);
        }
    }
}
