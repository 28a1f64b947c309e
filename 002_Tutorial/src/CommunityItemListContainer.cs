/*
 * Fills one row of a community list (friend, invite, guild member, friend or guild request,
 * recommendation) from a FriendInfo or GuildInfo and turns the row's clicks into calls to a single
 * Callback. Each InitAs method first stores the data and callback, mostly through initImplCommon,
 * then sets the row's name, icon and overlay. Click handlers fire only while a callback is held;
 * Clear drops it along with the data. The heart cooldown is a deadline in Time.time that the owner
 * must refresh by calling RefreshHeart.
 */
using UnityEngine;
using System;
using obritia.Common;
using obritia.Game;
using PridaRix;

public class CommunityItemListContainer : UIListItemContainer
{
	public MultiSimpleSprite _itemBackground;
	public AutoSimpleSprite _charClassIcon;
	public SpriteText _charName;
	public SpriteText _charClassLevel;
	public SpriteText _charStatus;
	public SpriteText _charDesc;
	public GameObject _selectFrame;
	public AutoSimpleSprite _inviteCheck;
	public AutoSimpleSprite _heartIcon;
	public SpriteText _heartTime;
	public GameObject _infoOverlay;
	public GameObject _infoButton;
	
	/// <summary>
	/// At most one of these is set: the guild request init sets only _infoGuild, every other init
	/// sets only _infoFriend, and the request yes/no handlers pick their callback type by whether
	/// _infoGuild is null.
	/// </summary>
	private FriendInfo _infoFriend = null;
	private GuildInfo _infoGuild = null;
	/// <summary>
	/// Time.time when a heart can be sent again; 0 means it can be sent now, which is what
	/// onHeartClick checks.
	/// </summary>
	private float _nextHeartTime;
	private Callback _cb = null;
	
	public bool Checked
	{
		get { return _selectFrame != null && _selectFrame.activeSelf; }
	}
	
	public FriendInfo InfoFriend
	{
		get { return _infoFriend; }
	}
	
	public GuildInfo InfoGuild
	{
		get { return _infoGuild; }
	}

	#region Comm user info

	/// <summary>
	/// Shared setup: stores the data and callback, sets the background tile and the level text,
	/// then builds the status text (online, invite state, or offline with last-connect age for
	/// guild rows) and the description (attendance for guild rows, the current room type
	/// otherwise).
	/// </summary>
	private void initImplCommon(FriendInfo info, Callback cb, int bgIndex, bool isInvite = false, bool isGuild = false)
	{
		TorchStringTable tst = TorchStringTable.Instance;

		_infoFriend = info;
		_infoGuild = null;
		_cb = cb;
		_itemBackground.TileIndex = bgIndex;
		if (isGuild)
			_charClassLevel.Text = string.Format("Lv {0}", info.level);
		else
			_charClassLevel.Text = string.Format("{0} Lv{1}", JDGameData.GetClassTypeName(info.classType), info.level);

		if (_charStatus != null)
		{
			if (info.online)
			{
				if (isInvite)
				{
					// A comVersion of 0 is accepted as well as 146; any other value shows the
					// mismatch text instead of the invite state.
					if (info.comVersion != 0 && info.comVersion != 146)
					{
						_charStatus.Text = tst.GetString("comm_user_stat_version_mismatch");
					}
					else if (!info.availGameInvite)
					{
						_charStatus.Text = tst.GetString("comm_user_stat_invite_deny");

					}
					else
					{
						_charStatus.Text = tst.GetString("comm_user_stat_online");
					}
				}
				else
				{
					_charStatus.Text = tst.GetString("comm_user_stat_online");
				}
			}
			else
			{
				_charStatus.Text = tst.GetString("comm_user_stat_offline");

				if(isGuild)
				{
					DateTime curTime = TimeUtil.serverDateTime;											
					TimeSpan sp = curTime - TimeUtil.ToDateTimeUtc(info.lastConnTime);

					// Largest unit wins: for example, 2 days 5 hours gives the day text with 2,
					// and 0 days 3 hours 40 minutes gives the hour text with 3.
					if(sp.Days >= 1)
					{
						if(sp.Days >= 30)
						{
							_charStatus.Text = string.Format(TorchStringTable.Instance.GetString("last_connect_30day_after"));
						}
						else
						{
							_charStatus.Text = string.Format(TorchStringTable.Instance.GetString("last_connect_day"), sp.Days);
						}
					}
					else if(sp.Hours >= 1)
					{
						_charStatus.Text = string.Format(TorchStringTable.Instance.GetString("last_connect_hour"), sp.Hours);
					}
					else
					{
						_charStatus.Text = string.Format(TorchStringTable.Instance.GetString("last_connect_minute"), sp.Minutes);
					}
				}
			}
		}

		if (_charDesc != null)
		{
			if(isGuild)
			{
				if(info.guildMemberInfo != null)
				{
					if(GuildAttendanceCheck (info.guildMemberInfo.attendanceTime ))
					{
						_charDesc.Text = tst.GetString("guild_check_true");
					}
					else
					{
						_charDesc.Text = tst.GetString("guild_check_false");
					}
				}				
			}
			else
			{
				string stDesc = string.Empty;
				if (info.online && !isGuild)
				{			
					// Only these six room types get a description; any other gameType leaves the
					// text empty.
					switch ((RoomType)(int)info.gameType)
					{
					case RoomType.ROOM_TYPE_SINGLE:
					case RoomType.ROOM_TYPE_COUPLE:
					case RoomType.ROOM_TYPE_FRIEND:
					case RoomType.ROOM_TYPE_PUBLIC:
					case RoomType.ROOM_TYPE_RAID:
					case RoomType.ROOM_TYPE_PROWLING:
						stDesc = tst.GetString(((RoomType)((int)info.gameType)).ToString());
						break;
					}
				}
				_charDesc.Text = stDesc;
			}
		}
	}

	/// <summary>
	/// True only when the local player's guild member info exists and the attendance timestamp
	/// falls on the same calendar day, month and year as the server time.
	/// </summary>
	bool GuildAttendanceCheck(uint attendance)
	{
		GuildMemberInfo guildInfo = JDGameData.GetGuildMemberInfo();

		if(guildInfo != null)
		{			
			DateTime guildCheckTime = TimeUtil.ToDateTimeUtc(attendance);
			DateTime serverTime = TimeUtil.serverDateTime;
																				
			if (guildCheckTime.Day == serverTime.Day && guildCheckTime.Month == serverTime.Month && guildCheckTime.Year == serverTime.Year)
				
			{
				return true;
			}
		}

		return false;
	}

	public void InitAsFriend(FriendInfo info, float updateTime, Callback cb)
	{
		initImplCommon(info, cb, 0);
		_charName.SetLangId(info.langId);
		_charName.Text = info.charName;
		// Class types start at 1 while tiles start at 0, so class 1 shows tile 0.
		_charClassIcon.TileIndex = (int)info.classType - 1;
		// restTime of 0 means ready; otherwise the deadline is updateTime plus restTime seconds,
		// later compared with Time.time.
		_nextHeartTime = info.restTime == 0 ? 0f : updateTime + info.restTime;
		RefreshHeart();
		_infoOverlay.SetActive(false);
	}

	private void onHeartClick()
	{
		if (_nextHeartTime == 0f && _cb != null)
		{
			_cb(this, CallbackType.FRIEND_HEART);
		}
	}

	/// <summary>
	/// Shows the remaining cooldown as hours:minutes, with seconds dropped: 3725 seconds left gives
	/// minute 62 and the text "01:02". Tile 0 shows the cooldown, tile 1 the ready heart.
	/// </summary>
	public void RefreshHeart()
	{
		if (_nextHeartTime != 0f)
		{
			int sec = (int)(_nextHeartTime - Time.time);
			if (sec >= 0)
			{
				int minute = sec / 60;
				_heartIcon.TileIndex = 0;
				_heartTime.gameObject.SetActive(true);
				_heartTime.Text = string.Format("{0:00}:{1:00}", minute / 60, minute % 60);
				return;
			}
			// The deadline has passed, so the heart resets to ready and later clicks are accepted.
			_nextHeartTime = 0f;
		}
		_heartIcon.TileIndex = 1;
		_heartTime.gameObject.SetActive(false);
	}

	/// <summary>
	/// Restarts the cooldown from now and stores the duration in restTime, so the FriendInfo
	/// carries the value a later InitAsFriend reads.
	/// </summary>
	public void SentHeart(int duration)
	{
		_nextHeartTime = Time.time + duration;
		_infoFriend.restTime = (uint)duration;
		RefreshHeart();
	}

	private void onFriendInfoClick()
	{
		_infoOverlay.SetActive(true);
		if (_cb != null)
			_cb(this, CallbackType.FRIEND_DETAIL);
	}

	public void ClearInfoClick()
	{
		_infoOverlay.SetActive(false);
	}

	public void InitAsInvite(FriendInfo info, bool isGuild, Callback cb)
	{
		initImplCommon(info, cb, isGuild ? 1 : 0, true);
		_charName.SetLangId(info.langId);
		_charName.Text = info.charName;
		_charClassIcon.TileIndex = (int)info.classType - 1;
		MakeChecked(false);
	}

	public void MakeChecked(bool b)
	{
		_selectFrame.SetActive(b);
		_inviteCheck.TileIndex = b ? 1 : 0;
	}

	private void onInviteClick()
	{
		if (_selectFrame != null && _inviteCheck != null && _cb != null)
		{
			string refWord;

			if(!InviteDialogController.IsInvitable(_infoFriend, out refWord))
			{
				DialogBackground.ShowOKDialogSimple(TorchStringTable.Instance.GetString("notice"), refWord, null);
			}
			else
			{
				// Reports the frame's current state and does not toggle it: INVITE_ON while the
				// frame is shown, INVITE_OFF while it is hidden.
				_cb (this, _selectFrame.activeSelf ? CallbackType.INVITE_ON : CallbackType.INVITE_OFF);
			}
		}
	}

	public void InitAsGuild(FriendInfo info, Callback cb)
	{
		initImplCommon(info, cb, 1, false, true);
		_charName.SetLangId(info.langId);
		_charName.Text = info.charName;
		_charClassIcon.TileIndex = (int)info.classType - 1;
		_infoOverlay.SetActive(false);
		// Hides the info button on the row whose character number matches the selected character.
		_infoButton.SetActive(!(info.csn == JDGameData.GetSelCharNo()));
	}

	private void onMemberInfoClick()
	{
		_infoOverlay.SetActive(true);
		if (_cb != null)
			_cb(this, CallbackType.MEMBER_DETAIL);
	}

	public void InitAsRequest(FriendInfo info, Callback cb)
	{
		initImplCommon(info, cb, 0);
		_charName.SetLangId(info.langId);
		_charName.Text = info.charName + "(" + TorchStringTable.Instance.GetString("friend_request") +")";
	}

	/// <summary>
	/// Skips initImplCommon, so status and description are left as they were and _infoFriend is
	/// null.
	/// </summary>
	public void InitAsRequest(GuildInfo info, Callback cb)
	{
		_infoFriend = null;
		_infoGuild = info;
		_cb = cb;
		_itemBackground.TileIndex = 1;
		_charName.SetLangId(info.guildLangId);
		_charName.Text = info.guildName;
		_charClassLevel.Text = TorchStringTable.Instance.GetString("comm_guild_invited");
	}

	private void onRequestYesClick()
	{
		if (_cb != null)
			_cb(this, _infoGuild == null ? CallbackType.REQUEST_FRIEND_YES : CallbackType.REQUEST_GUILD_YES);
	}

	private void onRequestNoClick()
	{
		if (_cb != null)
			_cb(this, _infoGuild == null ? CallbackType.REQUEST_FRIEND_NO : CallbackType.REQUEST_GUILD_NO);
	}

	public void InitAsRecommend(FriendInfo info, Callback cb)
	{
		initImplCommon(info, cb, 0);
		_charName.SetLangId(info.langId);
		_charName.Text = info.charName;
	}
	
	private void onRecommendClick()
	{
		if (_cb != null)
		{
			_cb(this, CallbackType.RECOMM_DETAIL);
		}
	}

	#endregion

	#region Common

	/// <summary>
	/// After this, every click handler does nothing, because each one first checks _cb.
	/// </summary>
	public void Clear()
	{
		_infoFriend = null;
		_infoGuild = null;
		_cb = null;
		_infoOverlay.SetActive(false);
	}

	public delegate void Callback(CommunityItemListContainer cont, CallbackType type);
	public enum CallbackType
	{
		FRIEND_HEART,
		FRIEND_DETAIL,
		MEMBER_DETAIL,
		INVITE_ON,
		INVITE_OFF,
		REQUEST_FRIEND_YES,
		REQUEST_FRIEND_NO,
		REQUEST_GUILD_YES,
		REQUEST_GUILD_NO,
		RECOMM_DETAIL
	}

	#endregion
}
