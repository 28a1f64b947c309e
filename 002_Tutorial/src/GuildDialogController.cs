/*
 * Runs the guild dialog. ShowGuild finds or creates the dialog object on the UI stack. Show
 * registers it as a CommClient view, pauses play and starts a member-list update, and
 * UpdateGuildMemberList and RefreshTab rebuild the top box and the active tab from JDGameData and
 * CommClient. Member rows, the create/leave/dismiss action, attendance, the notice, the tower-join
 * setting and the emblem editor each open a confirmation dialog or start a Process_ coroutine.
 * Each coroutine wraps one RPC in the spinner, handles transport and answer errors, then updates
 * local data and the view. One confirmation dialog at a time is kept in _tempDB, and changes the
 * server accepted during this session live in the _temp fields, which override JDGameData in later
 * refreshes until Show(false) clears their flags.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using PridaRix;


using obritia.Comm;
using obritia.Common;
using obritia.Game;

/// <summary>
/// Implements CommClient.IUIObject so that, once registered through AddView in Show, it can receive
/// community callbacks; only UpdateGuildMemberList has a body here, and the others are empty.
/// </summary>
public class GuildDialogController : MonoBehaviour, CommClient.IUIObject
{
	/// <summary>
	/// RefreshTab fills content only for the first two values; with TYPE_GUILD_DONATION both tab
	/// buttons end up enabled, both tab contents hidden, and neither the guild box nor any list is
	/// refilled.
	/// </summary>
	public enum TabType
	{
		TYPE_GUILD = 0,
		TYPE_NOTICE = 1,
		TYPE_GUILD_DONATION = 2,
	}

	/// <summary>
	/// Popup entries carry ToString() of these names as their result ids, and the popup callback
	/// matches them by string equality, so renaming a member changes the id on both sides together.
	/// </summary>
	private enum PopupMenuResult
	{
		RESULT_WHISPER = 0,
		RESULT_CHARINFO,
		RESULT_REMOVEFRIEND,
		RESULT_GUILDMASTER,
		RESULT_GUILDVICEMASTER,
	}

	/// <summary>
	/// Holds the emblem last saved in this session; RefreshGuildEmblem draws it instead of the
	/// GuildInfo mark values while _tempEmblemChange is set.
	/// </summary>
	private class TempEmblemSave
	{
		public uint tempBGColor;
		public uint tempIconColor;
		public uint tempIconType;
	}

	//guild dialog
	public DialogBackgroundHelper _guildDialog;
	public TileButtonHandler _tabGuild;
	public TileButtonHandler _tabNotice;
	public GameObject _tabGuildContent;
	public GameObject _tabNoticeContent;

	//top box
	public GameObject _guildBox;
	public AtlasMappedSprite _gbEmblemBG;
	public AtlasMappedSprite _gbEmblemIcon;
	public TileButtonHandler _gbEmblemButton;
	public SpriteText _gbGuildNameValue;
	public SpriteText _gbMemberCount;
	public SpriteText _gbGuildMasterTitle;
	public SpriteText _gbGuildMasterValue;
	public SpriteText _gbGuildVSRankingTitle;
	public SpriteText _gbGuildVSRankingValue;
	public SpriteText _gbGuildBRRankingTitle;
	public SpriteText _gbGuildBRRankingValue;
	public TileButtonHandler _gbActionButton;
	public SpriteText _gbTowerTitle;
	public TileButtonHandler _gbTowerManageButton;
	public TileButtonHandler _gbTowerEnterButton;

	//guild tab
	public PopupMenuController _tgDialogPopup;
	/// <summary>
	/// Added to the x coordinate, not the y, when the member popup is placed beside a row's info
	/// overlay in OnItemListCallback.
	/// </summary>
	public float _tgPopupHeightOffset = 0.0f;
	public SpriteText _tgMemberCount;
	public TileButtonHandler _tgAttendanceButton;
	public TileButtonHandler _tgAttendanceRewardButton;
	public TileButtonHandler _tgAttendanceRewardListButton;
	public UIScrollList _tgMemberList;
	public GameObject _tgMemberItemPrefab;
	public TileButtonHandler _tgContributeButton;
	public SpriteText _tgPlugTitle;
	public TileButtonHandler _tgPlugButton;

	//attendanceReward dialog
	public DialogBackgroundHelper _attendanceRewardDialogContent;
	public SpriteText _ardCountTitle;
	public SpriteText _ardRewardTitle;
	public UIScrollList _ardRewardList;
	public GameObject _ardRewardListPrefab;
	
	//changeMember dialog
	public GameObject _changeMemberDialogContent;
	public SpriteText _cmdContentText;
	
	//delMember dialog
	public GameObject _delMemberDialogContent;
	public SpriteText _dmdContentText;
	
	//createGuild dialog
	public GameObject _guildCreateContent;
	public UITextField _gcNameField;
	public SpriteText _gcCheckDupText;
	public SpriteText _gcDescText;
	
	//dismissGuild dialog
	public GameObject _guildDismissContent;
	public SpriteText _gdContentText;
	
	//outGuild dialog
	public GameObject _guildOutContent;
	public SpriteText _goContentText;

	//gtJoin dialog
	public GameObject _gtJoinDialogContent;

	//notice tab
	public UITextField _tnNoticeTextField;
	public SpriteText _tnNotice;
	public TileButtonHandler _tnNoticeSaveButton;

	/// <summary>
	/// The single confirmation dialog currently open. Most Show*Dialog methods and OnGuildAction
	/// return early while it is set, each dialog callback sets it back to null, and Show(true)
	/// closes any one left over from an earlier opening.
	/// </summary>
	private DialogBackground _tempDB = null;
	private TabType _currTab = TabType.TYPE_GUILD;
	/// <summary>
	/// Maps a member's csn to its list row; RefrshGuildMemberInfo adds to it and RefreshTab clears
	/// it first, so each csn must occur once per fill because Dictionary.Add throws on a repeated
	/// key.
	/// </summary>
	private Dictionary <uint, CommunityItemListContainer> _csnToItem = new Dictionary <uint, CommunityItemListContainer>();
	/// <summary>
	/// The IsStopPlaying value found when the dialog opened, written back by Show(false) so closing
	/// restores whatever state the caller had.
	/// </summary>
	private bool _lastIsStopPlaying = false;
	/// <summary>
	/// True while the accept, delete, change-master, name-check or create coroutine waits for its
	/// RPC; dialog openers and create callbacks check it to refuse a second request. The
	/// attendance, notice, tower and emblem coroutines do not set it.
	/// </summary>
	private bool _inTransaction = false;
	/// <summary>
	/// Reset each time the create dialog opens and set only after a successful name check; together
	/// with the level requirement it decides whether the two create buttons are enabled.
	/// </summary>
	private bool _createGuildDupChecked = false;
	private bool guildTowerInfoTransaction = false;

	private string _tempNoticeMessage = string.Empty;
	/// <summary>
	/// Each flag records a change the server accepted that JDGameData may not show yet; the refresh
	/// methods read the matching temp value while the flag is set, and Show(false) turns these five
	/// flags off.
	/// </summary>
	private bool _tempEmblemChange = false;
	private bool _tempNoticeChange = false;
	private bool _tempGuildAttendance = false;
	private bool _tempGuildAttendanceReward = false;
	private bool _tempGuildPlugOn = false;
	// 1=on / 0=off
	private int _tempGuildTowerJoin = 1;

	//emblemEdit dialog
	public GameObject _emblemEditDialogContent;
	public UIScrollList _eedEmblemIconList;
	public GameObject _eedEmblemListPrefab;
	public AtlasMappedSprite _eedSelectedEmblemBG;
	public AtlasMappedSprite _eedSelectedEmblemIcon;
	public TileButtonHandler _eedRefreshButton;
	public TileButtonHandler _eedSaveButton;
	public SpriteText _eedIconTypeTitle;
	public SpriteText _eedBGColorTitle;
	public SpriteText _eedIconColorTitle;

	public GameObject _bgColorPickSelect;
	public GameObject _iconColorPickSelect;

	/// <summary>
	/// Each panel button's GameObject name is parsed as a number; the chosen color id is that
	/// number plus one (see OnColorPanelInput and OnBGColorPanelInput).
	/// </summary>
	public TileButtonHandler[] _colorPanel;
	public TileButtonHandler[] _bgColorPanel;

	public delegate void ClickListener(Color color);
	public ClickListener colorClickHandler;

	private bool _bgColorSelected = false;
	private bool _iconColorSelected = false;

	/// <summary>
	/// The emblem being edited: seeded from GuildInfo by AwakeEmblemEdit and OnEmblemReset, changed
	/// by color-panel taps and icon-row clicks, and sent as-is by OnEmblemSave.
	/// </summary>
	private uint currentBGColor;
	private uint currentIconColor;
	private uint currentIconType;

	private TempEmblemSave tempEmblem = new TempEmblemSave();

	void CommClient.IUIObject.UpdateFriendsList()
	{
	}

	/// <summary>
	/// Rebuilds the view when the member list changes, but only for the guild and notice tabs; any
	/// other tab value is left untouched.
	/// </summary>
	void CommClient.IUIObject.UpdateGuildMemberList()
	{
		if (_currTab == TabType.TYPE_GUILD ||
		    _currTab == TabType.TYPE_NOTICE)
		{
			RefreshTab();
		}
	}

	void CommClient.IUIObject.DisplayMessage(CommClient.ChatItem chatItem)
	{
	}

	void CommClient.IUIObject.SelectWhisperTarget(uint csn, string charName, obritia.Common.Lang langId)
	{
	}

	void CommClient.IUIObject.InviteUser(CommClient.InviteState state, obritia.Common.FriendInfo info, uint roomNo, obritia.Game.MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel)
	{
	}
	
	/// <summary>
	/// Labels the two tab buttons from the string table; without a table they keep their prefab
	/// text.
	/// </summary>
	private void Awake()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts != null)
		{
			_tabGuild.Text = ts.GetString("comm_config_guild");
			_tabNotice.Text = ts.GetString("guild_notify");
		}
	}
	
	/// <summary>
	/// Destroys the GuildEmblemManager instance together with this dialog.
	/// </summary>
	private void OnDestroy()
	{
		GuildEmblemManager.DestroyInstance();
	}

	//====================================================================================
	//Common

	//shorthand to show this prefab from any place
	public static void ShowGuild(TabType tab = TabType.TYPE_GUILD)
	{
		// Reuses an object tagged UISTACK_GUILD if the stack has one, taking it off the stack
		// while it is shown; otherwise instantiates the cached Dialog_Guild prefab. Nothing
		// happens without a UIStackManager.
		UIStackManager uim = UIStackManager.Instance;
		if (uim != null)
		{
			GameObject commObj = uim.ObjectByTag ("UISTACK_GUILD");
			if (commObj == null)
			{
				commObj = uim.InstantiateWithCachedPrefab ("Dialog_Guild");
			}
			else
			{
				uim.RemoveByObject (commObj);
			}
			
			GuildDialogController commCtrl = commObj.GetComponent <GuildDialogController>();
			if (commCtrl != null)
			{
				if (commCtrl._guildDialog != null)
				{
					// Back handler: ignored while the spinner is up so a pending RPC cannot lose
					// its dialog; otherwise it deactivates the controller, hides the background
					// and parks the object at the far end of the stack, where the next ShowGuild
					// finds it again.
					commCtrl._guildDialog.Show(delegate(DialogBackground db)
					{
						if (TorchSpinner.Instance.IsSpinnerOn()) return;
						
						commCtrl.Show(false);
						commCtrl._guildDialog.Hide();
						uim.AddFarthest("UISTACK_GUILD", commObj);
					});
				}
				
				commCtrl.Show(true, tab);
			}
		}
	}
	
	/// <summary>
	/// Does nothing at all without a CommClient, not even SetActive. Opening registers the view,
	/// saves and sets IsStopPlaying, closes a leftover _tempDB, picks the tab and starts a
	/// member-list update; closing clears the session flags, unregisters and restores
	/// IsStopPlaying.
	/// </summary>
	private void Show(bool active, TabType tab = TabType.TYPE_GUILD)
	{
		CommClient communityclient = CommClient.Instance;
		if (communityclient == null)
			return;

		gameObject.SetActive(active);
		
		if (active)
		{
			communityclient.AddView(this);
			
			_lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
			JDConfig.Instance.IsStopPlaying = true;
			
			// A confirmation dialog from an earlier opening is closed through its default callback
			// so _tempDB starts empty and the Show*Dialog guards do not block.
			if (_tempDB != null)
			{
				DialogBackground.DEFAULT_CALLBACK(_tempDB);
				_tempDB = null;
			}
			
			_currTab = tab;
			
			StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
			// Members are not refreshed directly here; their tab is built when
			// UpdateGuildMemberList is called, while non-members have no list to wait for and are
			// drawn at once.
			if (!JDGameData.IsGuildMember()) RefreshTab();
		}
		else
		{
			// _tempNoticeMessage and _tempGuildTowerJoin are not reset here; they only take effect
			// again once their flags are set by a later success.
			_tempEmblemChange = false;
			_tempNoticeChange = false;
			_tempGuildAttendance = false;
			_tempGuildAttendanceReward = false;
			_tempGuildPlugOn = false;

			communityclient.RemoveView(this);

			JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
		}
	}

	/// <summary>
	/// The current tab's button is disabled so it cannot be pressed again, and only its content
	/// object is active. The member list and _csnToItem are emptied before the guild box refills
	/// them, which keeps rows from doubling and Add from meeting an existing csn.
	/// </summary>
	private void RefreshTab()
	{
		UIUtility.SetButtonEnabled(_tabGuild, (_currTab != TabType.TYPE_GUILD));
		_tabGuildContent.SetActive(_currTab == TabType.TYPE_GUILD);

		UIUtility.SetButtonEnabled(_tabNotice, (_currTab != TabType.TYPE_NOTICE));
		_tabNoticeContent.SetActive(_currTab == TabType.TYPE_NOTICE);

		if (_tgMemberList.Count > 0) _tgMemberList.ClearList(true);
		_csnToItem.Clear();

		_guildBox.SetActive(true);
		_gbActionButton.gameObject.SetActive(true);
		// The emblem edit button starts hidden on each refresh; RefreshGuildBox shows it again
		// only for an authLevel of "M".
		_gbEmblemButton.gameObject.SetActive(false);

		switch (_currTab)
		{
		case TabType.TYPE_GUILD:
			_tgAttendanceButton.gameObject.SetActive(true);
			_tgAttendanceRewardButton.gameObject.SetActive(true);
			_tgAttendanceRewardListButton.gameObject.SetActive(true);
			RefreshGuildBox();
			RefreshGuildTab();
			break;
		case TabType.TYPE_NOTICE:
			_tgAttendanceButton.gameObject.SetActive(false);
			_tgAttendanceRewardButton.gameObject.SetActive(false);
			_tgAttendanceRewardListButton.gameObject.SetActive(false);
			RefreshGuildBox();
			RefreshNoticeTab();
			break;
		}
	}

	/// <summary>
	/// Sets the static labels, then builds the member list to get the member count, then fills
	/// name, counts, ranks and master from RefreshGuildInfo and the emblem from RefreshGuildEmblem.
	/// Returns before any of that if the string table is missing.
	/// </summary>
	private void RefreshGuildBox()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;

		//name/member/action
		_gbGuildMasterTitle.Text = ts.GetString("comm_config_guild_master");
		_gbGuildVSRankingTitle.Text = ts.GetString("comm_config_guild_vsrank");
		_gbGuildBRRankingTitle.Text = ts.GetString("comm_config_guild_bossrank");

		_gbTowerTitle.Text = ts.GetString("victory_tower_title");

		_gbEmblemButton.Text = ts.GetString ("emblem_edit_button");

		_gbTowerManageButton.Text = ts.GetString ("victory_tower_manage");
		_gbTowerEnterButton.Text = ts.GetString ("victory_tower_enter");

		// Also fills _tgMemberList and _csnToItem as a side effect, so this runs on the notice tab
		// too (inside hidden content) and must follow the clearing in RefreshTab.
		int memberTotalCount = RefrshGuildMemberInfo();

		RefreshGuildInfo(memberTotalCount);
		RefreshGuildEmblem();

		_gbEmblemButton.gameObject.SetActive (false);

		GuildMemberInfo mi = JDGameData.GetGuildMemberInfo();

		if (mi != null)
		{
			if (mi.authLevel.Equals ("M")) 
			{
				_gbEmblemButton.gameObject.SetActive (true);
			}
		}
	}

	/// <summary>
	/// The plug button shows gi.towerJoin unless a join-flag change succeeded this session, in
	/// which case _tempGuildTowerJoin wins. Both steps need member and guild info; the attendance
	/// checks run regardless.
	/// </summary>
	private void RefreshGuildTab()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;

		//Guild tab
		_tgAttendanceButton.Text = ts.GetString ("guild_check_button");
		_tgAttendanceRewardButton.Text = ts.GetString ("guild_check_reward_button");

		_tgPlugTitle.Text = ts.GetString ("victory_tower_joinable_setting");
		_tgContributeButton.Text = ts.GetString ("victory_tower_contribution_button");

		GuildMemberInfo mi = JDGameData.GetGuildMemberInfo();
		GuildInfo gi = JDGameData.GetGuildInfo ();

		if (mi != null && gi != null)
		{
			// Only the value 1 counts as on here: towerJoin 1 gives the "joinable_on" label, and 0
			// or any other value gives "joinable_off".
			_tgPlugButton.Text = gi.towerJoin == 1 ?ts.GetString ("victory_tower_joinable_on") : ts.GetString ("victory_tower_joinable_off");

			if (_tempGuildPlugOn)
			{
				_tgPlugButton.Text = _tempGuildTowerJoin == 1 ?ts.GetString ("victory_tower_joinable_on") : ts.GetString ("victory_tower_joinable_off");
			}

			// 마스터 경우는 텍스트가 변경되는 버튼이지만 마스터가 아닌 경우는 텍스트만 설정해 주고 버튼 비활성화
			if (mi.authLevel.Equals ("M")) UIUtility.SetButtonEnabled (_tgPlugButton, true);
			else UIUtility.SetButtonEnabled (_tgPlugButton, false);
		}

		GuildAttendanceCheck();
		GuildAttendanceRewardCheck();
	}

	/// <summary>
	/// Shows the stored notice, or the message saved this session when _tempNoticeChange is set,
	/// and an empty text without guild info. The read-only text is shown and the edit field and
	/// save button hidden, then members with authLevel "M" or "V" get the field and a save button
	/// that stays disabled until OnNoticeEdit enables it.
	/// </summary>
	private void RefreshNoticeTab()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;

		//notice tab
		GuildInfo gi = JDGameData.GetGuildInfo ();
		if(gi != null)
		{
			_tnNotice.Text = gi.notice;
			if(_tempNoticeChange)
			{
				_tnNotice.Text = _tempNoticeMessage;
			}
		}
		else
		{
			_tnNotice.Text = string.Empty;
		}
		
		_tnNotice.gameObject.SetActive(true);
		_tnNoticeTextField.gameObject.SetActive(false);
		_tnNoticeSaveButton.Text = ts.GetString ("guild_notify_save_button");
		_tnNoticeSaveButton.gameObject.SetActive(false);
		UIUtility.SetButtonEnabled(_tnNoticeSaveButton, false);
		
		GuildMemberInfo mi = JDGameData.GetGuildMemberInfo();
		if(mi != null)
		{
			if(mi.authLevel.Equals("M") || mi.authLevel.Equals("V"))
			{
				_tnNoticeSaveButton.gameObject.SetActive(true);
				_tnNoticeTextField.gameObject.SetActive(true);
				// Focus changes on the field go to OnNoticeEdit, which clears the field and
				// enables the save button when editing starts.
				_tnNoticeTextField.SetFocusDelegate(OnNoticeEdit);
				
				// With no notice, the field shows the description string as a hint; with a notice,
				// it starts empty so the displayed text stays readable.
				if(_tnNotice.Text == string.Empty)
				{
					_tnNoticeTextField.Text = ts.GetString("guild_notify_description");
				}
				else
				{
					_tnNoticeTextField.Text = string.Empty;
				}
				
			}
		}
	}

	/// <summary>
	/// Colors and icon come from GuildInfo's mark fields, then are overwritten by tempEmblem when a
	/// save succeeded this session; without guild info index 0 is used for all three. A null atlas
	/// id leaves the icon sprite as it was.
	/// </summary>
	private void RefreshGuildEmblem()
	{
		CommClient communityclient = CommClient.Instance;
		if (communityclient == null)
			return;

		GuildEmblemManager GEM = GuildEmblemManager.Instance;
		if (GEM == null)
			return;

		GuildInfo gi = JDGameData.GetGuildInfo();

		if (gi != null)
		{
			_gbEmblemBG.SetColor (GEM.GetBGColor (gi.markBGColor));
			_gbEmblemIcon.SetColor (GEM.GetIconColor (gi.markColor));

			string str = GEM.GetIconAtlasID (gi.markType);
			
			if(str != null)
			{
				_gbEmblemIcon.SetAtlasMappedID (str);
			}

			if(_tempEmblemChange)
			{
				_gbEmblemBG.SetColor (GEM.GetBGColor (tempEmblem.tempBGColor));
				_gbEmblemIcon.SetColor (GEM.GetIconColor (tempEmblem.tempIconColor));
				str = GEM.GetIconAtlasID (tempEmblem.tempIconType);

				if(str != null)
				{
					_gbEmblemIcon.SetAtlasMappedID (str);
				}
			}
		}
		else
		{
			_gbEmblemBG.SetColor (GEM.GetBGColor (0));
			_gbEmblemIcon.SetColor (GEM.GetIconColor (0));
			string str = GEM.GetIconAtlasID (0);

			if(str != null)
			{
				_gbEmblemIcon.SetAtlasMappedID (str);
			}
		}
	}
	
	/// <summary>
	/// Needs both the community client and the string table. With guild info it fills name, the
	/// "members/max" counts, ranks and master, and enables both tower buttons; without it, it shows
	/// placeholders and the create label.
	/// </summary>
	private void RefreshGuildInfo(int memberTotalCount)
	{
		CommClient communityclient = CommClient.Instance;
		if (communityclient == null)
			return;

		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;

		GuildInfo gi = JDGameData.GetGuildInfo();

		if (gi != null)
		{
			_gbGuildNameValue.SetLangId (gi.guildLangId);
			_gbGuildNameValue.Text = gi.guildName;
			// The count is the total entries in the member list, offline members included: 12
			// entries with a maximum of 30 shows "12/30", in both the tab and the box.
			_tgMemberCount.Text = string.Format ("{0}/{1}", memberTotalCount, communityclient.GetMaxGuildCount ());
			_gbMemberCount.Text = string.Format ("{0}/{1}", memberTotalCount, communityclient.GetMaxGuildCount ());
			// A rank of 0 is shown as "-"; any other value is printed as the number.
			_gbGuildVSRankingValue.Text = communityclient.GetGuildDeathMatchRank() == 0 ? "-" : communityclient.GetGuildDeathMatchRank().ToString();
			_gbGuildBRRankingValue.Text = communityclient.GetGuildBossRaidRank() == 0 ? "-" : communityclient.GetGuildBossRaidRank().ToString();

			UIUtility.SetButtonEnabled (_gbTowerEnterButton, true);
			UIUtility.SetButtonEnabled (_gbTowerManageButton, true);

			// When no master info is known the action button keeps its previous label;
			// OnGuildAction chooses by authLevel, not by this label.
			FriendInfo fi = communityclient.GetGuildMasterInfo();

			if (fi != null)
			{
				_gbGuildMasterValue.SetLangId (fi.langId);
				_gbGuildMasterValue.Text = fi.charName;
				if (fi.csn == JDGameData.GetSelCharNo())
				{
					_gbActionButton.Text = ts.GetString ("comm_guild_dismiss_title");
				}
				else
				{
					_gbActionButton.Text = ts.GetString ("comm_guild_out_title");
				}
			}
			else
			{
				_gbGuildMasterValue.Text = "-";
			}
		}
		else
		{
			_gbGuildNameValue.Text = "-";
			_tgMemberCount.Text = "-";
			_gbMemberCount.Text = ts.GetString ("comm_guild_not_in");
			_gbGuildVSRankingValue.Text = "-";
			_gbGuildBRRankingValue.Text = "-";

			_gbGuildMasterValue.Text = "-";
			_gbActionButton.Text = ts.GetString ("comm_guild_create_title");

			// Without a guild, the tower buttons are disabled here; a guild's info enables them again.
			UIUtility.SetButtonEnabled (_gbTowerEnterButton, false);
			UIUtility.SetButtonEnabled (_gbTowerManageButton, false);
		}
	}
	
	/// <summary>
	/// The button is enabled only when the last check-in and the server time differ in day or
	/// month; a check-in on day 5 and a server time on day 5 of the same month keep it disabled,
	/// and day 6 enables it. Without member info it is disabled.
	/// </summary>
	private void GuildAttendanceCheck()
	{
		GuildMemberInfo mi = JDGameData.GetGuildMemberInfo();
		if(mi != null)
		{
			DateTime lastTime = TimeUtil.ToDateTimeUtc(mi.attendanceTime);
			DateTime nowTime = TimeUtil.serverDateTime;

			if (lastTime.Day == nowTime.Day && lastTime.Month == nowTime.Month)
			{
				UIUtility.SetButtonEnabled (_tgAttendanceButton, false);
			}
			else
			{
				UIUtility.SetButtonEnabled (_tgAttendanceButton, true);
			}
		}
		else
		{
			UIUtility.SetButtonEnabled (_tgAttendanceButton, false);
		}

		// A check-in made while the dialog is open keeps the button disabled whatever
		// attendanceTime currently holds.
		if(_tempGuildAttendance)
		{
			UIUtility.SetButtonEnabled (_tgAttendanceButton, false);
		}
	}
	
	/// <summary>
	/// Uses the same day-and-month test on rewardRecvTime; when the reward was not taken that day,
	/// GuildRewardCheck decides from the guild's reward value. Without member info both reward
	/// buttons are disabled.
	/// </summary>
	private void GuildAttendanceRewardCheck()
	{
		GuildMemberInfo mi = JDGameData.GetGuildMemberInfo();
		if(mi != null)
		{
			DateTime lastTime = TimeUtil.ToDateTimeUtc (mi.rewardRecvTime);
			DateTime nowTime = TimeUtil.serverDateTime;
			
			if (lastTime.Day == nowTime.Day && lastTime.Month == nowTime.Month)
			{
				UIUtility.SetButtonEnabled (_tgAttendanceRewardButton, false);
			}
			else
			{
				GuildRewardCheck();
			}
		}
		else
		{
			// The reward-list button is changed only here and by GuildRewardCheck's non-zero
			// branch; in every other path it keeps its previous state.
			UIUtility.SetButtonEnabled (_tgAttendanceRewardButton, false);
 			UIUtility.SetButtonEnabled (_tgAttendanceRewardListButton, false);
		}

		if(_tempGuildAttendanceReward)
		{
			UIUtility.SetButtonEnabled (_tgAttendanceRewardButton, false);
		}
	}
	
	/// <summary>
	/// A non-zero attendanceReward enables both the reward and the reward-list buttons; zero
	/// disables only the reward button, and missing guild info changes neither.
	/// </summary>
	private void GuildRewardCheck()
	{

		GuildInfo gi = JDGameData.GetGuildInfo ();

		if(gi != null)
		{
			if(gi.attendanceReward != 0)
			{
				UIUtility.SetButtonEnabled (_tgAttendanceRewardButton, true);
				UIUtility.SetButtonEnabled (_tgAttendanceRewardListButton, true);
			}
			else
			{
				UIUtility.SetButtonEnabled (_tgAttendanceRewardButton, false);
			}
		}
	}

	//guild memberlist
	private int RefrshGuildMemberInfo()
	{
		// Returns 0 without a client or list. Otherwise the total is the list's Count, which
		// includes null entries that are skipped when rows are created.
		CommClient communityclient = CommClient.Instance;
		if (communityclient == null)
			return 0;

		int memberTotalCount = 0;
		int memberLogInCount = 0;
		
		List<FriendInfo> memberList = communityclient.GetGuildMemberList();
		if(memberList != null)
		{
			memberTotalCount = memberList.Count;
			// Online members sort first: lhs online and rhs offline gives -1, the reverse gives 1,
			// equal status gives 0. List.Sort is not stable, so members with equal status may
			// change order between refreshes.
			memberList.Sort(delegate(FriendInfo lhs, FriendInfo rhs)
				{
					if(lhs.online == rhs.online) return 0;
					return lhs.online ? -1 : 1;
				});
			
			foreach (FriendInfo fi in memberList)
			{
				if (fi == null) 
					continue;
				
				if(fi.online) memberLogInCount ++;
				
				// Each row gets OnItemListCallback, so every tap on a member row comes back to
				// this controller with the row and a callback type.
				CommunityItemListContainer iobj = _tgMemberList.CreateItem (_tgMemberItemPrefab) as CommunityItemListContainer;
				iobj.InitAsGuild (fi, OnItemListCallback);
				_csnToItem.Add (fi.csn, iobj);
			}
			
			// Returns the list view to its first row after a rebuild.
			_tgMemberList.ScrollToItem(0, 1.0f);
		}

		return memberTotalCount;
	}
	
	/// <summary>
	/// MEMBER_DETAIL builds and shows a permission-dependent popup at the tapped row; the
	/// guild-request answers start Process_AcceptGuild, and RECOMM_DETAIL opens character details
	/// directly.
	/// </summary>
	private void OnItemListCallback(CommunityItemListContainer cont, CommunityItemListContainer.CallbackType type)
	{
		switch (type)
		{
		case CommunityItemListContainer.CallbackType.MEMBER_DETAIL:
		{
			TorchStringTable ts = TorchStringTable.Instance;
			List<PopupMenuController.MenuEntry> menuEntry = new List<PopupMenuController.MenuEntry>();
			FriendInfo fi = cont.InfoFriend;
			// Compared with the selected character's number; a player never gets whisper, remove
			// or delegate entries for their own row.
			bool isMyself = (fi.csn == JDGameData.GetSelCharNo());
			
			// Whisper is offered only for online members; character info is added for every row.
			if (fi.online && !isMyself)
				menuEntry.Add(new PopupMenuController.MenuEntry(ts.GetString("comm_quick_whisper"), PopupMenuResult.RESULT_WHISPER.ToString()));
			
			menuEntry.Add(new PopupMenuController.MenuEntry(ts.GetString("comm_quick_charinfo"), PopupMenuResult.RESULT_CHARINFO.ToString()));
			
			GuildMemberInfo mi = JDGameData.GetGuildMemberInfo();
			if(mi != null)
			{
				// An "M" member gets remove and master delegation for others, plus vice delegation
				// unless the target already has "V"; a "V" member gets only remove, and only for
				// targets that are neither "M" nor "V".
				if(mi.authLevel.Equals("M") && !isMyself)
				{
					menuEntry.Add(new PopupMenuController.MenuEntry(ts.GetString("comm_quick_remove_member"), PopupMenuResult.RESULT_REMOVEFRIEND.ToString()));
					menuEntry.Add(new PopupMenuController.MenuEntry(ts.GetString("guild_guild_master_delegate"), PopupMenuResult.RESULT_GUILDMASTER.ToString()));
					if(!fi.guildMemberInfo.authLevel.Equals("V"))
						menuEntry.Add(new PopupMenuController.MenuEntry(ts.GetString("guild_guild_submaster_delegate"), PopupMenuResult.RESULT_GUILDVICEMASTER.ToString()));
				}
				else if(mi.authLevel.Equals("V") && !isMyself  && !fi.guildMemberInfo.authLevel.Equals("M") && !fi.guildMemberInfo.authLevel.Equals("V"))
				{
					menuEntry.Add(new PopupMenuController.MenuEntry(ts.GetString("comm_quick_remove_member"), PopupMenuResult.RESULT_REMOVEFRIEND.ToString()));
				}
			}
			
			_tgDialogPopup._menuEntry = menuEntry.ToArray();
			_tgDialogPopup.Apply();
			
			// The popup is placed at the row's info overlay, converted into the popup's local
			// space, keeping the popup's own z.
			Vector3 offset = UIUtility.GetRelativeLocalPosition (cont._infoOverlay.transform, _tgDialogPopup.transform);

			Vector3 orgPosition = _tgDialogPopup.transform.localPosition;
			_tgDialogPopup.transform.localPosition = new Vector3 (offset.x + _tgPopupHeightOffset, offset.y, orgPosition.z);

			_tgDialogPopup.Show(delegate(PopupMenuController ctrl)
			{
				string result = ctrl.Result;
				
				// The row's info-click state is cleared before dispatching, for every result
				// including none.
				cont.ClearInfoClick();
				
				if (result.Equals(PopupMenuResult.RESULT_WHISPER.ToString()))
				{
					ChattingController.ShowChatting(obritia.Comm.ChatType.CHAT_TYPE_WHISPER);
					CommClient.Instance.SelectWhisperTarget(fi.csn, fi.charName, fi.langId);
				}
				else if (result.Equals(PopupMenuResult.RESULT_CHARINFO.ToString()))
				{
					CharDetailDialogController.ShowCharDetail(fi.csn);
				}
				else if (result.Equals(PopupMenuResult.RESULT_REMOVEFRIEND.ToString()))
				{
					ShowDelMemberDialog(cont);
				}
				else if (result.Equals(PopupMenuResult.RESULT_GUILDMASTER.ToString()))
				{
					ShowChangeGuildMasterDialog(true, cont);
				}
				else if (result.Equals(PopupMenuResult.RESULT_GUILDVICEMASTER.ToString()))
				{
					ShowChangeGuildMasterDialog(false, cont);
				}
				
				return false;
			});
		}
			break;
		case CommunityItemListContainer.CallbackType.REQUEST_GUILD_YES:
			StartCoroutine(Process_AcceptGuild(cont, true));
			break;
		case CommunityItemListContainer.CallbackType.REQUEST_GUILD_NO:
			StartCoroutine(Process_AcceptGuild(cont, false));
			break;
		case CommunityItemListContainer.CallbackType.RECOMM_DETAIL:
			CharDetailDialogController.ShowCharDetail(cont.InfoFriend.csn);
			break;
		}
	}
	
	/// <summary>
	/// Shows the spinner and holds _inTransaction around the RPC. On a transport error, processing
	/// stops when CheckDefaultError returns true and otherwise continues to the answer. An answer
	/// error ends the coroutine after a message; success stores the guild info, tells CommClient
	/// the outcome, and after an accept also waits for a member-list update.
	/// </summary>
	private IEnumerator Process_AcceptGuild(CommunityItemListContainer cont, bool isAccept)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_AcceptInviteGuildReq(rpc, cont.InfoGuild.gsn, isAccept));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		
		if (true)
		{
			AcceptInviteGuildAns ans = CommClient.Instance.Deserialize <AcceptInviteGuildAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				if(ans.errorCode == ErrorCode.E_USER_REJOIN_GUILD_FIX_TIME)
				{
					// The wait is shown in whole days and remaining hours: 90000 seconds gives 1
					// day 1 hour, and any minutes are dropped.
					System.TimeSpan ts = System.TimeSpan.FromSeconds(ans.rejoinRestTime);
					
					string title = TorchStringTable.Instance.GetString("notice");
					string content = TorchStringTable.Instance.GetString(ans.errorCode.ToString()) + "\n\n" + TorchColorTag.Grey + string.Format(TorchStringTable.Instance.GetString("common_rest_days_hours"), ts.Days, ts.Hours);
					DialogBackground.ShowOKDialogSimple(title, content, null);
				}
				else
				{
					ErrorDialog.ShowCommonError(ans.errorCode);
				}
				yield break;
			}
			
			// Guild data is stored before CommClient is told, so anything the following
			// member-list update triggers reads the new guild.
			JDGameData.SetGuildInfo (ans.guildInfo, ans.guildMemberInfo);
			CommClient.Instance.AcceptInviteGuild(cont.InfoGuild, isAccept);
			
			if (isAccept)
				yield return StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
		}
	}
	
	/// <summary>
	/// Refused while a transaction runs or another confirmation is open. The YES result starts the
	/// removal; the callback first closes the dialog and clears _tempDB so the next dialog can
	/// open.
	/// </summary>
	private void ShowDelMemberDialog(CommunityItemListContainer cont)
	{
		if (_inTransaction) return;
		if (_tempDB != null) return;
		
		TorchStringTable ts = TorchStringTable.Instance;
		
		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = ts.GetString("comm_quick_remove_member");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _delMemberDialogContent;
		_tempDB._ButtonInfos =
			new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(ts.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
			new DialogBackground.ButtonInfo(ts.GetString("comm_del_member"), "DIALOG_BACKGROUND_YES")
		};
		_tempDB._ContentWidth = 700;
		_tempDB._ContentHeight = 200;
		_tempDB._Callback =
			delegate(DialogBackground db)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
			
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				StartCoroutine(Process_DeleteGuildMember(cont));
			}
		};
		
		// The message text sits in the custom content root, so it is set before Apply and Show
		// draw the dialog.
		_dmdContentText.Text = string.Format (ts.GetString("comm_del_member_content"), cont.InfoFriend.charName);
		_tempDB.Apply();
		_tempDB.Show();
	}
	
	/// <summary>
	/// On success the member leaves CommClient's list and its row is removed and the rest
	/// repositioned; _csnToItem keeps the entry until the next RefreshTab clears it.
	/// </summary>
	private IEnumerator Process_DeleteGuildMember(CommunityItemListContainer cont)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_DeleteGuildMemberReq(rpc, cont.InfoFriend.csn));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		
		if (true)
		{
			DeleteGuildMemberAns ans = CommClient.Instance.Deserialize <DeleteGuildMemberAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
			
			CommClient.Instance.DeleteGuildMember (cont.InfoFriend);
			_tgMemberList.RemoveItem(cont);
			_tgMemberList.RepositionItems();
		}
	}

	/// <summary>
	/// isMaster picks the title and message and which level is requested; the cancel and OK buttons
	/// are the same for both. Refused while a transaction runs or a confirmation is open.
	/// </summary>
	private void ShowChangeGuildMasterDialog(bool isMaster, CommunityItemListContainer cont)
	{
		if (_inTransaction) return;
		if (_tempDB != null) return;
		
		TorchStringTable ts = TorchStringTable.Instance;
		
		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = isMaster ? ts.GetString("guild_guild_master_delegate") : ts.GetString("guild_guild_submaster_delegate"); ;
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _changeMemberDialogContent;

		if(isMaster)
		{
			_tempDB._ButtonInfos =
				new DialogBackground.ButtonInfo[]
			{
				new DialogBackground.ButtonInfo(ts.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
				new DialogBackground.ButtonInfo(ts.GetString("ok"), "DIALOG_BACKGROUND_YES")
			};
		}
		else
		{
			_tempDB._ButtonInfos =
				new DialogBackground.ButtonInfo[]
			{
				new DialogBackground.ButtonInfo(ts.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
				new DialogBackground.ButtonInfo(ts.GetString("ok"), "DIALOG_BACKGROUND_YES")
			};
		}

		_tempDB._ContentWidth = 700;
		_tempDB._ContentHeight = 200;
		_tempDB._Callback =
			delegate(DialogBackground db)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
			
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				// Confirming sends the level "M" for master delegation and "V" for vice
				// delegation, for the row's csn.
				if(isMaster)
					StartCoroutine(Process_ChangeMaster(cont.InfoFriend.csn, "M"));
				else StartCoroutine(Process_ChangeMaster(cont.InfoFriend.csn, "V"));
			}
		};
		
		_cmdContentText.Text = isMaster ? string.Format(ts.GetString("guild_guild_master_delegate_confirm"), cont.InfoFriend.charName) : string.Format(ts.GetString("guild_guild_submaster_delegate_confirm"), cont.InfoFriend.charName);
		_tempDB.Apply();
		_tempDB.Show();
	}
	
	/// <summary>
	/// On success no row is edited here; the member-list update that follows is what refreshes the
	/// view with the new levels.
	/// </summary>
	private IEnumerator Process_ChangeMaster(uint csn, string authLevel)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_ChangeGuildMemberAuthLevelReq(rpc, csn, authLevel));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		
		if (true)
		{
			AcceptInviteGuildAns ans = CommClient.Instance.Deserialize <AcceptInviteGuildAns> (rpc._ans);

         if (ans.errorCode != ErrorCode.NoError)
         {
            ErrorDialog.ShowCommonError(ans.errorCode);
         }
         else
         {
            yield return StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
         }
		}
	}

	/// <summary>
	/// A tap on the tab already shown is ignored, so the list is not rebuilt for nothing.
	/// </summary>
	public void OnTabGuild()
	{
		if (_currTab == TabType.TYPE_GUILD)
			return;
		
		_currTab = TabType.TYPE_GUILD;
		
		RefreshTab();
	}
	
	public void OnTabNotice()
	{
		if (_currTab == TabType.TYPE_NOTICE)
			return;
		
		_currTab = TabType.TYPE_NOTICE;
		
		RefreshTab();
	}
	
	/// <summary>
	/// Chooses by the local member's authLevel: "M" gets the dismiss dialog, any other member the
	/// leave dialog, and a player without member info the create dialog. Nothing opens while
	/// _tempDB is set.
	/// </summary>
	public void OnGuildAction()
	{
		if (_tempDB != null)
		{
			return;
		}
		
		GuildMemberInfo mi = JDGameData.GetGuildMemberInfo();
		if(mi != null)
		{
			if(mi.authLevel.Equals("M"))
				ShowDismissDialog();
			else ShowOutDialog();
		}
		else
		{
			ShowCreateDialog();
		}
	}

	/// <summary>
	/// Reads the guild name from GuildInfo without a null check to build the message, so it expects
	/// guild info to exist. The callback re-reads the guild and starts the removal of the player's
	/// own csn only when no transaction runs.
	/// </summary>
	private void ShowDismissDialog()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;
		
		if (_tempDB != null) return;

		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = ts.GetString("comm_guild_dismiss_title");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _guildDismissContent;
		_tempDB._ButtonInfos =
			new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(ts.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
			new DialogBackground.ButtonInfo(ts.GetString("comm_guild_dismiss"), "DIALOG_BACKGROUND_YES")
		};
		_tempDB._ContentWidth = 700;
		_tempDB._ContentHeight = 200;
		_gdContentText.Text = string.Format(ts.GetString("comm_guild_dismiss_content"),  JDGameData.GetGuildInfo ().guildName);
		_tempDB._Callback =
			delegate(DialogBackground db)
		{
			// Here the coroutine starts before the dialog is closed and _tempDB cleared, the
			// reverse of the member-removal callback.
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				GuildInfo gi = JDGameData.GetGuildInfo ();
				if (!_inTransaction && gi != null)
					StartCoroutine(Process_DeleteGuildMember(JDGameData.GetSelCharNo(), gi.guildName, true));
			}
			
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
		};
		
		_tempDB.Apply();
		_tempDB.Show();
	}
	
	/// <summary>
	/// Shared by dismiss and leave: both remove the player's own csn, and isDismiss only picks the
	/// success message.
	/// </summary>
	private IEnumerator Process_DeleteGuildMember(uint csn, string guildName, bool isDismiss)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_DeleteGuildMemberReq(rpc, csn));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		
		if (true)
		{
			DeleteGuildMemberAns ans = CommClient.Instance.Deserialize <DeleteGuildMemberAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
			
			// Guild info is cleared before RefreshTab so the box redraws in its no-guild state
			// with the create label and disabled tower buttons; the local member list is cleared
			// afterwards.
			JDGameData.SetGuildInfo(null, null);
			RefreshTab();
			ChattingController.NotifyChatting(false, true, false);
			
			CommClient.Instance.ClearGuildMemberList();
			DialogBackground.ShowOKDialog("notice", isDismiss ? "comm_guild_dismiss_success" : "comm_guild_out_success", guildName);
		}
	}
	
	/// <summary>
	/// Relies on OnGuildAction for the _tempDB check, since it does not check it itself. Like the
	/// dismiss dialog it reads the guild name directly and re-checks guild and transaction state in
	/// the callback.
	/// </summary>
	private void ShowOutDialog()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;
		
		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = ts.GetString("comm_guild_out_title");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _guildOutContent;
		_tempDB._ButtonInfos =
			new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(ts.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
			new DialogBackground.ButtonInfo(ts.GetString("comm_guild_out"), "DIALOG_BACKGROUND_YES")
		};
		_tempDB._ContentWidth = 700;
		_tempDB._ContentHeight = 210;
		_goContentText.Text = string.Format(ts.GetString("comm_guild_out_content"),  JDGameData.GetGuildInfo ().guildName);
		_tempDB._Callback =
			delegate(DialogBackground db)
		{
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				GuildInfo gi = JDGameData.GetGuildInfo ();
				if (!_inTransaction && gi != null)
					StartCoroutine(Process_DeleteGuildMember(JDGameData.GetSelCharNo(), gi.guildName, false));
			}
			
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
		};
		
		_tempDB.Apply();
		_tempDB.Show();
	}
	
	/// <summary>
	/// Opens the create dialog with cancel, a gold button (result NO) and a gem button (result
	/// YES), both create buttons disabled until a name check passes. The name field starts with the
	/// input hint, which OnCreateGuildCheckButton ignores as a name.
	/// </summary>
	private void ShowCreateDialog()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;
		
		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = ts.GetString("comm_guild_create_title");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _guildCreateContent;
		// The order matters: RefreshCreateGuildButtonTargets enables entries 1 and 2 as the two
		// create buttons.
		_tempDB._ButtonInfos =
			new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(ts.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
			new DialogBackground.ButtonInfo(ts.GetString("create"), "DIALOG_BACKGROUND_NO", true,
			                                0.0f,
			                                DialogBackground.InfoIconType.TYPE_GOLD,
			                                PriceTable.CreateGuild_Gold.ToString()),
			new DialogBackground.ButtonInfo(ts.GetString("create"), "DIALOG_BACKGROUND_YES", true,
			                                0.0f,
			                                DialogBackground.InfoIconType.TYPE_GEM,
			                                PriceTable.CreateGuild_Gem.ToString())
		};
		_tempDB._ContentWidth = 700;
		_tempDB._ContentHeight = 240;
		_tempDB._Callback = OnCreateDialogCallback;

		_gcNameField.Text = ts.GetString("touch_and_input");

		// The description is filled with the required level, the gold price and the gem price, in
		// that order.
		UIUtility.SetTextWithIconOnLeft(_gcDescText, string.Format(TorchStringTable.Instance.GetString("comm_guild_create_desc_f"), JDConfig.COMMUNITY_CREATE_GUILD_LEVEL, PriceTable.CreateGuild_Gold, PriceTable.CreateGuild_Gem));
		_createGuildDupChecked = false;
		RefreshCreateGuildButtonTargets();
		
		_tempDB.Show();
	}
	
	/// <summary>
	/// The create buttons are enabled only when the name check passed and the level meets the
	/// requirement; at level 19 with a requirement of 20 they stay disabled even after a passed
	/// check. It must run while _tempDB is the create dialog.
	/// </summary>
	private void RefreshCreateGuildButtonTargets()
	{
		bool isEnable = _createGuildDupChecked && (JDGameData.Level >= JDConfig.COMMUNITY_CREATE_GUILD_LEVEL);

		_gcCheckDupText.Text = TorchStringTable.Instance.GetString (
			_createGuildDupChecked ? "comm_guild_create_nodup" : "comm_guild_create_needcheck");
		_tempDB._ButtonInfos[1].Enabled = isEnable;
		_tempDB._ButtonInfos[2].Enabled = isEnable;
		
		_tempDB.Apply();
	}
	
	/// <summary>
	/// Any result other than BACK first re-validates the name. Each failed check returns without
	/// closing, so the dialog stays open for a correction; only reaching the end closes it and
	/// clears _tempDB.
	/// </summary>
	private void OnCreateDialogCallback(DialogBackground db)
	{
		if (!db.Result.Equals("DIALOG_BACKGROUND_BACK"))
		{
			int len = StringUtil.countBytes(_gcNameField.Text);
			
			// A negative count from countBytes is treated as an invalid character; otherwise the
			// count must lie between 4 and 12, so 3 is rejected and 12 accepted.
			if (len < 0)
			{
				DialogBackground.ShowOKDialog("notice", "char_name_special_char_error");
				return;
			}
			
			if (len < 4 || len > 12)
			{
				DialogBackground.ShowOKDialog("notice", "guild_name_count_error");
				return;
			}
		}
		
		// YES pays with gems and NO with gold; both check the transaction flag, the level and the
		// balance before starting the request.
		if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
		{
			if (_inTransaction) {
				return;
			}
			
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
			
			StartCoroutine(Process_CreateGuild(true));
		}
		else if (db.Result.Equals("DIALOG_BACKGROUND_NO"))
		{
			if (_inTransaction) {
				return;
			}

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
			
			StartCoroutine(Process_CreateGuild(false));
		}
		
		DialogBackground.DEFAULT_CALLBACK(db);
		_tempDB = null;
	}
	
	/// <summary>
	/// Ignores an empty field and the untouched input hint, then applies the same character and
	/// length rules as the create callback before asking the server.
	/// </summary>
	private void OnCreateGuildCheckButton()
	{
		if (_inTransaction)
			return;
		
		string name = _gcNameField.Text;
		if (name.Length == 0 || name.Equals(TorchStringTable.Instance.GetString("touch_and_input")))
			return;
		
		int len = StringUtil.countBytes(name);
		if (len < 0)
		{
			DialogBackground.ShowOKDialog("notice", "char_name_special_char_error");
			return;
		}
		
		if (len < 4 || len > 12)
		{
			DialogBackground.ShowOKDialog("notice", "guild_name_count_error");
			return;
		}
		
		StartCoroutine(Process_CheckGuildNameDup());
	}
	
	/// <summary>
	/// Uses the create request with the name alone, without gems and with the last flag set, as the
	/// name check. A non-zero user error shows a common error; otherwise the answer decides.
	/// </summary>
	private IEnumerator Process_CheckGuildNameDup()
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_CreateGuildReq(rpc, _gcNameField.Text, false, true));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		else
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
		}
		
		if (true)
		{
			CreateGuildAns ans = CommClient.Instance.Deserialize <CreateGuildAns> (rpc._ans);
			
			// Both name-taken codes only change the status text under the field, with no popup,
			// and leave the create buttons disabled.
			if (ans.errorCode == ErrorCode.E_ALREADY_EXIST_GUILD_NAME_UNUSED)
			{
				_gcCheckDupText.Text = TorchStringTable.Instance.GetString ("comm_guild_create_founddup");
				yield break;
			}
			else if (ans.errorCode == ErrorCode.E_ALREADY_EXIST_GUILD_NAME)
			{
				_gcCheckDupText.Text= TorchStringTable.Instance.GetString("E_ALREADY_EXIST_GUILD_NAME");
				yield break;
			}
			else if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
			
			// Only a clean answer marks the name as checked and enables the create buttons.
			_createGuildDupChecked = true;
			RefreshCreateGuildButtonTargets();
		}
	}
	
	/// <summary>
	/// useGem picks the currency for the request. A rejoin wait is shown in days and hours as in
	/// Process_AcceptGuild, and any other answer error in a common error dialog.
	/// </summary>
	private IEnumerator Process_CreateGuild(bool useGem)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_CreateGuildReq(rpc, _gcNameField.Text, useGem, false));
		
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		
		if (true)
		{
			CreateGuildAns ans = CommClient.Instance.Deserialize <CreateGuildAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				if(ans.errorCode == ErrorCode.E_USER_REJOIN_GUILD_FIX_TIME)
				{
					System.TimeSpan ts = System.TimeSpan.FromSeconds(ans.rejoinRestTime);

					string title = TorchStringTable.Instance.GetString("notice");
					string content = TorchStringTable.Instance.GetString(ans.errorCode.ToString()) + "\n\n" + TorchColorTag.Grey + string.Format(TorchStringTable.Instance.GetString("common_rest_days_hours"), ts.Days, ts.Hours);
					DialogBackground.ShowOKDialogSimple(title, content, null);
				}
				else
				{
					ErrorDialog.ShowCommonError(ans.errorCode);
				}
				yield break;
			}
			
			// The local member list gets the creator as its first entry at once, built from local
			// data; the server's list, with the guild's member limit, follows.
			JDGameData.SetGuildInfo(ans.guildInfo, ans.guildMemberInfo);
			
			FriendInfo friendInfo = new FriendInfo();
			friendInfo.charName = JDGameData.Name;
			friendInfo.classType = JDGameData.GetSelCharClassType ();
			friendInfo.csn = JDGameData.GetSelCharNo();
			friendInfo.gameServerNo = Network.Instance.GameServerNo;
			friendInfo.gameType = (uint)JDConfig.Instance._roomType;
			friendInfo.guildMemberInfo = ans.guildMemberInfo;
			friendInfo.level = JDGameData.Level;
			friendInfo.online = true;
			friendInfo.restTime = 0;
			friendInfo.usn = AccountManager.Instance.USN;
			
			CommClient.Instance.AddGuildMember(friendInfo);
			CommClient.Instance.ClearGuildsReqList();
			// The member-list update is started but not awaited, so the code below runs with only
			// the creator's entry in the list.
			StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
			
			// The answer's useGem, not this coroutine's argument, decides whether the remaining
			// amount goes to gems or gold.
			if (ans.useGem)
				JDGameData.Gem = ans.rest;
			else
				JDGameData.Gold = ans.rest;
			
			TopMenuController.UpdateStat();
			RefreshTab();
			ChattingController.NotifyChatting(false, true, false);
			DialogBackground.ShowOKDialog("comm_guild_create_title", "comm_guild_create_success",
			                              ans.guildInfo.guildName, JDGameData.Name);
		}
	}

	/// <summary>
	/// Taps are ignored while the button component's enabled flag is off, so an attendance check
	/// already made that day cannot be sent again from here.
	/// </summary>
	public void OnAttendGuild()
	{
		if (!_tgAttendanceButton.enabled)
			return;
		
		StartCoroutine(Process_AttendGuild());
	}
	
	/// <summary>
	/// Does not set _inTransaction. When a transport error is not taken by CheckDefaultError, the
	/// coroutine ends with no further step, since the answer is read only when there was no
	/// transport error.
	/// </summary>
	private IEnumerator Process_AttendGuild()
	{
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_AttendGuildReq(rpc));
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if(ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		else
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}

			AttendanceGuildAns ans = Network.Instance.Deserialize <AttendanceGuildAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}

			// Disabling the button and setting the flag keeps it off through the refresh that the
			// member-list update causes.
			UIUtility.SetButtonEnabled (_tgAttendanceButton, false);
			_tempGuildAttendance = true;

			yield return StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
		}
	}
	
	public void OnRewardGuildAttendance()
	{
		if (!_tgAttendanceRewardButton.enabled)
			return;
		
		StartCoroutine(Process_RewardGuildAttendance());
	}
	
	/// <summary>
	/// Same flow as Process_AttendGuild for the reward: on success the reward button is disabled
	/// and _tempGuildAttendanceReward keeps it disabled in later checks.
	/// </summary>
	private IEnumerator Process_RewardGuildAttendance()
	{
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_RewardGuildAttendanceReq(rpc));
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if(ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		else
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			
			AttendanceGuildRewardAns ans = Network.Instance.Deserialize <AttendanceGuildRewardAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
			
			UIUtility.SetButtonEnabled (_tgAttendanceRewardButton, false);
			_tempGuildAttendanceReward = true;
			
			yield return StartCoroutine(CommClient.Instance.Process_UpdateGuildMemberList());
		}
	}
	

	public void OnRewardList()
	{
		if (!_tgAttendanceRewardListButton.enabled)
			return;

		StartCoroutine(Process_GuildAttendanceRewardList());
	}

	/// <summary>
	/// Fetches the reward table and hands it to ShowRankingReward; errors end the coroutine as in
	/// the other attendance requests.
	/// </summary>
	private IEnumerator Process_GuildAttendanceRewardList()
	{
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_GuildAttendanceRewardListReq(rpc));
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if(ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		else
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}

			GuildAttendanceRewardListAns ans = Network.Instance.Deserialize <GuildAttendanceRewardListAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
			
			ShowRankingReward(ans.rewards);
		}
	}
		
	/// <summary>
	/// Does nothing while the reward dialog is already shown. Rows are numbered from 1 in list
	/// order; a row is marked when its count equals the guild's attendanceReward, so with counts 5,
	/// 10 and 15 and attendanceReward 10 the second row is marked.
	/// </summary>
	private void ShowRankingReward(List <GuildAttendanceRewardListAns.AttendanceReward> infoList)
	{
		if (_attendanceRewardDialogContent.DB != null)
			return;
		
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;

		_attendanceRewardDialogContent._titleKey = "guil_check_reward_description";
		DialogBackground db = _attendanceRewardDialogContent.Show((DialogBackground.DialogCallback)null);

		_ardCountTitle.Text = ts.GetString("guil_check_member");
		_ardRewardTitle.Text = ts.GetString("guil_check_reward");
		
		_ardRewardList.ClearList(true);
		
		GuildRewardListContainer item = null;
		int index = 1;
		foreach (GuildAttendanceRewardListAns.AttendanceReward info in infoList)
		{
			item = _ardRewardList.CreateItem(_ardRewardListPrefab) as GuildRewardListContainer;
			
			bool group = false;
			GuildInfo gi = JDGameData.GetGuildInfo ();
			if(gi != null)
			{
				if(gi.attendanceReward == info.count)
					group = true;
			}

			// Each row receives the dialog's first and third info colors.
			item.Set(info, db._InfoTypeColor[0], db._InfoTypeColor[2], index, group);
			index++;
		}
		
		_ardRewardList.RepositionItems();
		_ardRewardList.ScrollToItem(0, 1);
	}

	/// <summary>
	/// Gaining focus starts a fresh message: field and temp message are emptied, the shown notice
	/// is hidden and save is enabled. Losing focus copies the field text into _tempNoticeMessage,
	/// which is the text saving sends.
	/// </summary>
	public void OnNoticeEdit(UITextField textMessage, bool gotFocus)
	{
		if (gotFocus)
		{
			_tempNoticeMessage = string.Empty;
			textMessage.Text = string.Empty;
			_tnNotice.gameObject.SetActive(false);
			UIUtility.SetButtonEnabled (_tnNoticeSaveButton, true);
		}
		else
		{
			_tempNoticeMessage = textMessage.Text;
		}
	}
	
	/// <summary>
	/// The 200-character limit is checked on the field's current text; the message sent is
	/// _tempNoticeMessage as captured at the last focus loss, passed through ScreenYok.
	/// </summary>
	public void OnNoticeSave()
	{
		if(_tnNoticeTextField.Text.Length > 200)
		{
			ShowPopup("guild_notify_edit_fail");
			return;
		}
		
		_tempNoticeMessage = YokTable.Instance.ScreenYok(_tempNoticeMessage);
		
		StartCoroutine(Process_GuildNoticeSave(_tempNoticeMessage));
	}
	
	private IEnumerator Process_GuildNoticeSave(string notice)
	{
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_GuildNotice(rpc, notice));
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if(ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		else
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			
			NoticeGuildAns ans = Network.Instance.Deserialize <NoticeGuildAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
			
			// Setting the flag makes RefreshNoticeTab show this message instead of GuildInfo's
			// notice for the rest of the session.
			_tempNoticeChange = true;
			
			_tnNotice.Text = _tempNoticeMessage;
			_tnNoticeTextField.Text = string.Empty;
			_tnNotice.gameObject.SetActive(true);

			UIUtility.SetButtonEnabled (_tnNoticeSaveButton, false);
		}
	}
	
	/// <summary>
	/// A standalone OK dialog that is not kept in _tempDB, so it neither blocks nor is blocked by
	/// the confirmation dialogs.
	/// </summary>
	private void ShowPopup(string contentKey)
	{
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		string content = TorchStringTable.Instance.GetString(contentKey);
		db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
		db._ContentText.Text = content;
		db._ButtonInfos =
			new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("ok"), DialogBackground.RESULT_YES)
		};
		db.Apply();
		
		db.Show();
	}

	// 버튼 클릭시 강팀여부 체크 - on/off 선택에 따라 처리
	// on 선택시 - 바로 강팀에 참여하지 않겠다는 확인 메시지 창
	public void OnGuildTowerJoin()
	{
		// The current state is _tempGuildTowerJoin once a change succeeded, otherwise
		// gi.towerJoin. With towerJoin 1 and no change yet, a click opens the dialog, OK sends
		// false and stores 0, and the next click sends true without a dialog.
		GuildInfo gi = JDGameData.GetGuildInfo ();

		if(gi != null)
		{
			if(_tempGuildPlugOn)
			{
				if(_tempGuildTowerJoin == 1)
					ShowGuildTowerJoinDialog();
				else
					StartCoroutine(Process_GuildTowerJoinFlag(true));
			}
			else
			{
				if(gi.towerJoin == 1) ShowGuildTowerJoinDialog();
				else StartCoroutine(Process_GuildTowerJoinFlag(true));
			}
		}
	}
	
	/// <summary>
	/// Refused while a transaction runs or a confirmation is open. The dialog has a single OK
	/// button; only the YES result sends the off request, and only while guild info still exists.
	/// </summary>
	private void ShowGuildTowerJoinDialog()
	{
		if (_inTransaction)
			return;
		
		if (_tempDB != null)
			return;
		
		TorchStringTable ts = TorchStringTable.Instance;

		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = ts.GetString("victory_tower_join_setting_title");
		_tempDB._ContentRoot = _gtJoinDialogContent;
		_tempDB._ContentText.Text = ts.GetString("victory_tower_join_setting_description");

		_tempDB._ButtonInfos =
			new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(ts.GetString("ok"), "DIALOG_BACKGROUND_YES")
		};
		_tempDB._ContentWidth = 700;
		_tempDB._ContentHeight = 200;
		_tempDB._Callback =
			delegate(DialogBackground db)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
			
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				GuildInfo gi = JDGameData.GetGuildInfo ();

				if(gi != null)
				{
					StartCoroutine(Process_GuildTowerJoinFlag(false));
				}
			}
		};
		
		_tempDB.Apply();
		_tempDB.Show();
	}
	
	/// <summary>
	/// No change is made locally unless the server accepted it; the button label and stored state
	/// are updated only when the string table is present.
	/// </summary>
	private IEnumerator Process_GuildTowerJoinFlag(bool onOff)
	{
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_GuildTowerJoinFlagReq(rpc, onOff));
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if(ErrorDialog.CheckDefaultError(rpc._errorCode)) yield break;
		}
		else
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			
			SetGuildTowerJoinFlagAns ans = Network.Instance.Deserialize <SetGuildTowerJoinFlagAns> (rpc._ans);
			
			if (ans.errorCode != ErrorCode.NoError)
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}

			TorchStringTable ts = TorchStringTable.Instance;
			
			if (ts != null)
			{
				_tgPlugButton.Text = onOff ? ts.GetString("victory_tower_joinable_on") : ts.GetString("victory_tower_joinable_off");
				_tempGuildPlugOn = true;
				// The stored value follows the state just sent: sending true stores 1, and
				// sending false stores 0. OnGuildTowerJoin reads 1 to mean the next click
				// should ask for confirmation before turning participation off. RefreshGuildTab
				// also reads 1 as "on". Any change to this mapping has to keep both readers
				// consistent.
				_tempGuildTowerJoin = onOff == true ? 1 : 0;
			}
		}
	}

	/// <summary>
	/// The spinner is hidden separately on each exit path. A transport error not taken by
	/// CheckDefaultError still falls through to reading the answer.
	/// </summary>
	private IEnumerator Process_ManageGuildTowerInfo ()
	{
		guildTowerInfoTransaction = true;
		TorchSpinner.Instance.ShowSpinner (true);

		RPCContext rpc = new RPCContext ();

		yield return StartCoroutine (Network.Instance.RPC_GuildTowerInfoReq (rpc, GuildTowerInfoReq.GuildTowerInfoType.GTI_GUILD_TOWER_MANAGE));

		if (rpc._errorCode != RPCContext.RPCError.NoError) {
			if (ErrorDialog.CheckDefaultError (rpc._errorCode)) {
				TorchSpinner.Instance.ShowSpinner (false);
				yield break;
			}
		}

		GuildTowerInfoAns ans = Network.Instance.Deserialize <GuildTowerInfoAns> (rpc._ans);

		if (ans.errorCode != ErrorCode.NoError) {
			ErrorDialog.ShowCommonError (ans.errorCode);
			TorchSpinner.Instance.ShowSpinner (false);
			yield break;
		}

		// The tower list and recover count are handed over before the upgrade dialog opens;
		// without a GuildEmblemManager the dialog does not open.
		GuildEmblemManager GEM = GuildEmblemManager.Instance;

		if (GEM != null) {
			GEM.guildTowerInfos = null;
			GEM.guildTowerInfos = ans.guildTowerInfos;

			GuildTowerUpgradeDialogController.my_tower_recover_count = (int)ans.towerRecoverCount;

			GuildTowerUpgradeDialogController.ShowGuildTowerUpgrade ();
		}

		guildTowerInfoTransaction = false;
		TorchSpinner.Instance.ShowSpinner (false);

		// The rank reward dialog opens after the spinner is hidden, only when the answer carries
		// one.
		if(ans.guildRankReward != null)
		{
			RankRewardDialogController.ShowRankReward ("victory_tower_rank_reward", ans.guildRankReward);
		}
	}

	/// <summary>
	/// Ignored while the manage button is disabled, which RefreshGuildInfo does for players without
	/// a guild.
	/// </summary>
	public void OnGuildTowerManage ()
	{
		if (!_gbTowerManageButton.enabled)
		{
			return;
		}

		StartCoroutine (Process_ManageGuildTowerInfo ());
	}
	
	/// <summary>
	/// Hides the guild dialog and opens the tower menu under the UISTACK_GUILDTOWER stack tag;
	/// OnGuildContribute opens the same menu under its own tag.
	/// </summary>
	public void OnGuildTowerEnter ()
	{
		if (!_gbTowerEnterButton.enabled)
		{
			return;
		}

		_guildDialog.Hide ();

		JDConfig.Instance._menuName = "UISTACK_GUILDTOWER";
		TopMenuController.PushBottomMenu <GuildTowerDialogController> ("Menu_GuildTower", "UISTACK_GUILDTOWER");
	}
	
	public void OnGuildContribute ()
	{
		if (!_tgContributeButton.enabled)
		{
			return;
		}

		_guildDialog.Hide ();

		JDConfig.Instance._menuName = "UISTACK_GUILDTOWER_CONTRIBUTE";
		TopMenuController.PushBottomMenu <GuildTowerDialogController> ("Menu_GuildTower", "UISTACK_GUILDTOWER_CONTRIBUTE");
	}

	/// <summary>
	/// Setting the flag also shows or hides the background-color marker, so the two cannot get out
	/// of step; IconColorSelected does the same for the icon color.
	/// </summary>
	public bool BGColorSelected
	{
		get { return _bgColorSelected; }
		set { _bgColorSelected = value; _bgColorPickSelect.SetActive(value); }
	}
	
	public bool IconColorSelected
	{
		get { return _iconColorSelected; }
		set { _iconColorSelected = value; _iconColorPickSelect.SetActive(value); }
	}

	/// <summary>
	/// Refused while another confirmation is open. After the dialog is shown, the editor is seeded
	/// from GuildInfo, the icon list is built, tap handlers are attached to the color panels, and
	/// the preview shows the saved emblem with save disabled.
	/// </summary>
	public void OnEmblemEditDialog()
	{
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;
		
		if (_tempDB != null) return;
		
		_tempDB = DialogBackground.CreateClassicDialogBackground();
		_tempDB._TitleText.Text = ts.GetString ("emblem_edit_button");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _emblemEditDialogContent;
		_tempDB._ButtonInfos =
			new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(ts.GetString("close"), "DIALOG_BACKGROUND_BACK")
		};
		
		_tempDB._ContentWidth = 906;
		_tempDB._ContentHeight = 555;
		_tempDB._Callback =
			delegate(DialogBackground db)
		{
			if (db.Result.Equals("DIALOG_BACKGROUND_YES"))
			{
				BGColorSelected = false;
				IconColorSelected = false;

				RefreshEmblemIcon ();
			}
			
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
		};
		
		_tempDB.Apply();
		_tempDB.Show ();

		// AwakeEmblemEdit must run before GetGuildEmblemEdit, since it fills current* that a save
		// would send before any change.
		AwakeEmblemEdit ();
		RefreshEmblemIcon ();
		SetColorClicked ();
		GetGuildEmblemEdit ();
	}

	//setting
	private void AwakeEmblemEdit()
	{
		// Without guild info the current* fields keep their previous values; both color markers
		// are hidden for a fresh start.
		TorchStringTable ts = TorchStringTable.Instance;
		if (ts == null)
			return;

		GuildInfo gi = JDGameData.GetGuildInfo();

		if (gi != null)
		{
			currentIconType = gi.markType;
			currentIconColor = gi.markColor;
			currentBGColor = gi.markBGColor;
		}
		
		_eedIconTypeTitle.Text = ts.GetString ("emblem_list_description");
		_eedIconColorTitle.Text = ts.GetString ("emblem_color_description");
		_eedBGColorTitle.Text = ts.GetString ("emblem_backcolor_description");

		_eedRefreshButton.Text = ts.GetString ("emblem_edit_reset_button");
		_eedSaveButton.Text = ts.GetString ("emblem_edit_apply_button");


		BGColorSelected = false;
		IconColorSelected = false;
	}

	/// <summary>
	/// Each row holds two icons, i on top and i+1 below, with i stepping 1, 3, 5. The loop runs
	/// while GetIconData reports i-1; when icon i is missing, a last row is added with the true
	/// flag and the loop stops.
	/// </summary>
	private void RefreshEmblemIcon()
	{
		GuildEmblemManager GEM = GuildEmblemManager.Instance;

		if(GEM == null)
		{
			return;
		}

		_eedEmblemIconList.ClearList (true);

		uint i = 1;
		GuildEmblemListContainer item = null;

		// Example: with icons 0 to 4 reported, rows start at 1 and 3, then at i=5 icon 4 exists
		// but 5 does not, so row 5 is added with true. With icons 0 to 5, row 5 is added normally
		// and the loop ends at i=7.
		while (GEM.GetIconData(i-1))
		{
			if(!GEM.GetIconData(i))
			{
				item = _eedEmblemIconList.CreateItem(_eedEmblemListPrefab) as GuildEmblemListContainer;
				item.Set (i, true, OnTopClicked, OnBottomClicked);
				break;
			}
			
			item = _eedEmblemIconList.CreateItem(_eedEmblemListPrefab) as GuildEmblemListContainer;
			item.Set (i, false, OnTopClicked, OnBottomClicked);
			
			i += 2;
		}

		_eedEmblemIconList.RepositionItems();
		_eedEmblemIconList.ScrollToItem(0, 1);
	}
	
	/// <summary>
	/// Draws the preview from GuildInfo's saved mark; save is disabled until a tap or click changes
	/// something.
	/// </summary>
	private void GetGuildEmblemEdit()
	{
		GuildEmblemManager GEM = GuildEmblemManager.Instance;

		if(GEM == null)
		{
			return;
		}

		GuildInfo gi = JDGameData.GetGuildInfo();
		
		if (gi != null)
		{
			_eedSelectedEmblemBG.SetColor (GEM.GetBGColor (gi.markBGColor));
			_eedSelectedEmblemIcon.SetColor (GEM.GetIconColor (gi.markColor));

			string str = GEM.GetIconAtlasID (gi.markType);

			if(str != null)
			{
				_eedSelectedEmblemIcon.SetAtlasMappedID (str);
			}
		}
	
		UIUtility.SetButtonEnabled (_eedSaveButton, false);
	}

	/// <summary>
	/// Builds the resource name from the number padded to two digits (7 gives
	/// "Icon_guild_emblem_07.png") and returns whether Resources.Load finds it.
	/// </summary>
	private bool GetEmblemIconNumber(uint iconNumber)
	{
		string iconName = "Icon_guild_emblem_";
		
		if(iconNumber < 10)
		{
			iconName = iconName + "0" + iconNumber.ToString() + ".png";
		}
		else
		{
			iconName = iconName + iconNumber.ToString() + ".png";
		}
		
		UnityEngine.Object iconFile = Resources.Load (iconName, typeof(UnityEngine.Object));
		
		if(iconFile == null)
		{
			return false;
		}
		
		return true;
	}

	////////handler setting
	private void SetColorClicked()
	{
		// Attaches the tap handlers to every icon-color and background-color button; this runs
		// each time the editor opens.
		foreach (TileButtonHandler c in _colorPanel)
		{
			c.AddInputDelegate(OnColorPanelInput);
		}

		foreach (TileButtonHandler c in _bgColorPanel)
		{
			c.AddInputDelegate(OnBGColorPanelInput);
		}
	}

	/// <summary>
	/// Only taps count. The button's GameObject name is parsed as a number and the color id is that
	/// number plus one: a button named "3" selects 4. A name that does not parse leaves 0, so it
	/// selects 1.
	/// </summary>
	private void OnBGColorPanelInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			uint num = 0;
			uint.TryParse (ptr.targetObj.gameObject.name, out num);
			
			GuildEmblemManager GEM = GuildEmblemManager.Instance;
			
			if(GEM != null)
			{
				BGColorSelected = true;
				_bgColorPickSelect.transform.position = ptr.targetObj.transform.position;
				_eedSelectedEmblemBG.SetColor (GEM.GetBGColor (num+1));
				currentBGColor = num+1;
				UIUtility.SetButtonEnabled (_eedSaveButton, true);
			}
		}
	}
	
	/// <summary>
	/// Same mapping as the background panel: the parsed button name plus one becomes
	/// currentIconColor, the marker moves to the button, and save is enabled.
	/// </summary>
	private void OnColorPanelInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			uint num = 0;
			uint.TryParse (ptr.targetObj.gameObject.name, out num);
			
			GuildEmblemManager GEM = GuildEmblemManager.Instance;
			
			if(GEM != null)
			{
				IconColorSelected = true;
				_iconColorPickSelect.transform.position = ptr.targetObj.transform.position;
				_eedSelectedEmblemIcon.SetColor (GEM.GetIconColor (num+1));
				currentIconColor = num+1;
				UIUtility.SetButtonEnabled (_eedSaveButton, true);
			}
		}
	}
	
	public void NotifyColorHandler()
	{
	}
	
	/// <summary>
	/// Marks the row whose IconNumber equals ic as top-selected and clears the top mark on every
	/// other row, leaving bottom marks alone. Save is enabled only when a row matches; with no
	/// match the list scrolls to row 0.
	/// </summary>
	public void OnTopClicked(GuildEmblemListContainer container, uint ic)
	{
		int selectedIndex = 0;

		if (_eedEmblemIconList.Count > 0)
		{
			for (int i = 0; i < _eedEmblemIconList.Count; ++i)
			{
				GuildEmblemListContainer item = _eedEmblemIconList.GetItem(i) as GuildEmblemListContainer;
				
				if (item.IconNumber == ic)
				{
					selectedIndex = i;
					item.TopSelected = true;
					UIUtility.SetButtonEnabled (_eedSaveButton, true);
				}
				else
				{
					item.TopSelected = false;
				}
			}
		}

		// The top icon of a row is its own number, so row 3 previews "Icon_guild_emblem_03" and
		// sets currentIconType to 3.
		_eedSelectedEmblemIcon.SetAtlasMappedID (GetEmblemIconID (ic));
		_eedEmblemIconList.ScrollToItem (selectedIndex, 1);
		currentIconType = ic;
	}

	/// <summary>
	/// Works like OnTopClicked, but the bottom icon is the row number plus one: clicking below row
	/// 3 previews "Icon_guild_emblem_04" and sets currentIconType to 4.
	/// </summary>
	public void OnBottomClicked(GuildEmblemListContainer container, uint ic)
	{
		int selectedIndex = 0;
		
		if (_eedEmblemIconList.Count > 0)
		{
			for (int i = 0; i < _eedEmblemIconList.Count; ++i)
			{
				GuildEmblemListContainer item = _eedEmblemIconList.GetItem(i) as GuildEmblemListContainer;
				
				if (item.IconNumber == ic)
				{
					selectedIndex = i;
					item.BottomSelected = true;
					UIUtility.SetButtonEnabled (_eedSaveButton, true);
				}
				else
				{
					item.BottomSelected = false;
				}
			}
		}
		
		_eedSelectedEmblemIcon.SetAtlasMappedID (GetEmblemIconID (ic+1));
		_eedEmblemIconList.ScrollToItem (selectedIndex, 1);
		currentIconType = ic+1;
	}

	/// <summary>
	/// Pads numbers below 10 to two digits: 4 gives "Icon_guild_emblem_04", 12 gives
	/// "Icon_guild_emblem_12".
	/// </summary>
	private string GetEmblemIconID (uint icn)
	{
		string str = string.Empty;
		if(icn<10)
		{
			str = "0" + icn.ToString();
		}
		else
		{
			str = icn.ToString();
		}
		
		string atlasId = "Icon_guild_emblem_" + str;
		return atlasId;
	}

	/// <summary>
	/// Returns to GuildInfo's mark values, not to an emblem saved earlier in this session, hides
	/// both markers, redraws the preview with save disabled, and rebuilds the icon list so no row
	/// stays marked.
	/// </summary>
	public void OnEmblemReset()
	{
		GuildInfo gi = JDGameData.GetGuildInfo();
		
		if (gi != null)
		{
			currentIconType = gi.markType;
			currentIconColor = gi.markColor;
			currentBGColor = gi.markBGColor;
		}

		BGColorSelected = false;
		IconColorSelected = false;

		GetGuildEmblemEdit ();
		RefreshEmblemIcon ();
	}

	/// <summary>
	/// Ignored while save is disabled; otherwise sends the three current* values as they stand.
	/// </summary>
	public void OnEmblemSave ()
	{
		if (!_eedSaveButton.enabled)
		{
			return;
		}
		
		StartCoroutine (Process_EmblemEditSave (currentIconType, currentIconColor, currentBGColor));
	}
	
	/// <summary>
	/// A transport error or non-zero user error ends the coroutine; otherwise the edited emblem is
	/// copied into tempEmblem and shown in the top box.
	/// </summary>
	private IEnumerator Process_EmblemEditSave (uint emblemIconType, uint emblemIconColor, uint emblemBGColor)
	{
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_ChangeGuildEmblemReq(rpc, emblemIconType, emblemIconColor, emblemBGColor));
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		if (rpc._errorCode != RPCContext.RPCError.NoError)
		{
			if(ErrorDialog.CheckDefaultError(rpc._errorCode))
				yield break;
		}
		else
		{
			if (rpc._userErrorCode != 0)
			{
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			
			ChangeGuildMarkAns ans = Network.Instance.Deserialize<ChangeGuildMarkAns>(rpc._ans);

			// Setting the flag makes later RefreshGuildEmblem calls draw tempEmblem instead of the
			// mark values in GuildInfo.
			_tempEmblemChange = true;

			GuildEmblemManager GEM = GuildEmblemManager.Instance;

			if (GEM != null)
			{
				tempEmblem.tempBGColor = currentBGColor;
				tempEmblem.tempIconColor = currentIconColor;
				tempEmblem.tempIconType = currentIconType;

				_gbEmblemBG.SetColor (GEM.GetBGColor (tempEmblem.tempBGColor));
				_gbEmblemIcon.SetColor (GEM.GetIconColor (tempEmblem.tempIconColor));
				
				string str = GEM.GetIconAtlasID (tempEmblem.tempIconType);
				
				if(str != null)
				{
					_gbEmblemIcon.SetAtlasMappedID (str);
				}
			}

			UIUtility.SetButtonEnabled (_eedSaveButton, false);

			// If the editor is still open it is closed through the stack's back action once the
			// save went through.
			if (_tempDB != null)
			{
				_tempDB.OnUIStackManagerBack();
			}
		}
	}
}
