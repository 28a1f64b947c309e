/*
 * Shows one list row as either a friend or a guild entry, with a name button, an allow button and
 * a refuse button, and passes clicks to a callback supplied by the caller. InitFriend or InitGuild
 * must run first; each one stores its info and sets the other info to null. The click handlers
 * check which info is non-null to pick between the friend and guild callback types.
 */
using UnityEngine;
using obritia.Common;

public class CommunityConfigItemContainer : UIListItemContainer
{
    public enum CallbackType
    {
        TYPE_FRIEND_USER,
        TYPE_FRIEND_ALLOW,
        TYPE_FRIEND_REFUSE,
        TYPE_GUILD_USER,
        TYPE_GUILD_ALLOW,
        TYPE_GUILD_REFUSE
    }

	public UIButton _userButton;
	public SpriteText _userDesc;
	public UIButton _allowButton;
	public UIButton _refuseButton;
	
	public Color _COLOR_USERNAME;
	public Color _COLOR_GUILD;

    public delegate void ConfigItemCallback(CommunityConfigItemContainer from, CallbackType type);

    private FriendInfo _friendInfo;

	private GuildInfo _guildInfo;

    private ConfigItemCallback _callback;
	
	public FriendInfo InfoFriend {
		get {
			return _friendInfo;
		}
	}

	public GuildInfo InfoGuild {
		get {
			return _guildInfo;
		}
	}	

    /// <summary>
    /// Both Init methods share this step, which stores the callback and sets the labels of the
    /// allow and refuse buttons from the string table.
    /// </summary>
    private void initCommon(ConfigItemCallback callback)
    {
		_callback = callback;

		_allowButton.Text = TorchStringTable.Instance.GetString("accept", true);
		_refuseButton.Text = TorchStringTable.Instance.GetString("deny", true);
    }

    public void InitFriend(FriendInfo info, ConfigItemCallback callback)
	{
		initCommon(callback);

		_friendInfo = info;
		_guildInfo = null;

		_userButton.Text = info.charName;
		_userButton.spriteText.SetColor(_COLOR_USERNAME);
		// For example, level 12 gives "Lv12 " followed by the class name.
		_userDesc.Text = string.Format("Lv{0}", info.level) + " " + PridaRix.JDGameData.GetClassTypeName(info.classType);
	}

	public void InitGuild(GuildInfo info, ConfigItemCallback callback)
	{
		initCommon(callback);

		_friendInfo = null;
		_guildInfo = info;

		_userButton.Text = info.guildName;
		_userButton.spriteText.SetColor(_COLOR_GUILD);
		_userDesc.Text = string.Empty;
	}

	void onUserButton()
	{
		// A click does nothing if no callback is set. If _friendInfo is null, which is true for a
		// guild row or before any Init has run, a guild type is sent.
		if( _callback != null )
			_callback(this, _friendInfo != null? CallbackType.TYPE_FRIEND_USER : CallbackType.TYPE_GUILD_USER);
	}

	void onAllowButton()
	{
		if( _callback != null )
			_callback(this, _friendInfo != null? CallbackType.TYPE_FRIEND_ALLOW : CallbackType.TYPE_GUILD_ALLOW);
	}

	void onRefuseButton()
	{
		if( _callback != null )
			_callback(this, _friendInfo != null? CallbackType.TYPE_FRIEND_REFUSE : CallbackType.TYPE_GUILD_REFUSE);
	}
}
