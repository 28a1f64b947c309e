/*
 * Fills one row of a chat user list from a FriendInfo and reports taps to a caller-supplied
 * callback. Init must run before CheckUpdate, SetSelect or a tap can do anything useful.
 * CheckUpdate lets the owner refresh only rows whose level, online flag or game type changed.
 */
using UnityEngine;
using obritia.Common;
using obritia.Game;

public class ChattingUserItemContainer : UIListItemContainer
{
    /// <summary>
    /// Receives the row itself, so the listener can read InfoFriend and call SetSelect on it.
    /// </summary>
    public delegate void SelectCallback(ChattingUserItemContainer item);

    public TileButtonHandler _button;
    public GameObject _selectedBG;
    public SpriteText _charClassText;
    public SpriteText _charStatusText;
    public SpriteText _charStatusDescText;

    private FriendInfo    _userInfo;
    private SelectCallback _selectCallback;

    public FriendInfo InfoFriend {
        get { return _userInfo; }
    }

    /// <summary>
    /// A tap before Init, or after Init with a null callback, does nothing.
    /// </summary>
    void onButtonTap()
    {
        if(_selectCallback != null) _selectCallback(this);
    }

    public void Init(FriendInfo info, SelectCallback cb)
    {
        _userInfo = info;
        _selectCallback = cb;

        // Rows start unselected, so a reused row does not keep an earlier highlight.
        SetSelect(false);

        // Info
        TextObj.SetLangId(info.langId);
        Text = info.charName;
        // For example, level 12 gives "Lv12 " followed by the class name from the game data.
        _charClassText.Text = string.Format("Lv{0} {1}", info.level, PridaRix.JDGameData.GetClassTypeName(info.classType));
        _charStatusText.Text = TorchStringTable.Instance.GetString(info.online ? "comm_user_stat_online" : "comm_user_stat_offline");

        // Only these six room types get a description, looked up in the string table by the enum
        // name. Offline users and any other room get an empty line.
        if (info.online) {
            RoomType room = (RoomType)info.gameType;
            switch (room) {
                case RoomType.PlayGround:
                case RoomType.ProtectTheGold:
                case RoomType.DefenceBattle:
                case RoomType.Quest:
                case RoomType.SubQuest:
                case RoomType.EventQuest:
                    _charStatusDescText.Text = TorchStringTable.Instance.GetString(room.ToString());
                    break;
                default:
                    _charStatusDescText.Text = string.Empty;
                    break;
            }
        } else
            _charStatusDescText.Text = string.Empty;
    }

    /// <summary>
    /// Returns true when no info is stored yet or any compared field differs. The name and class
    /// are not compared, so a change to only those returns false.
    /// </summary>
    public bool CheckUpdate(FriendInfo info)
    {
        if (_userInfo != null && _userInfo.level == info.level && _userInfo.online == info.online && _userInfo.gameType == info.gameType ) return false;
        return true;
    }

    /// <summary>
    /// While a row is selected its button is disabled and the highlight background is shown.
    /// </summary>
    public void SetSelect(bool b)
    {
        UIUtility.SetButtonEnabled(_button, !b);
        _selectedBG.SetActive(b);
    }
}
