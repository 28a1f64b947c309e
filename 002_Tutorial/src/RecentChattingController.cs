/*
 * Registers with CommClient as a view and shows the latest chat message, either as a banner for
 * system, notice and news or as a balloon with the sender and a channel color. The friend, guild,
 * whisper and invite callbacks are empty. DisplayMessage filters each message, activates the
 * object, routes it by chat type and plays the dimmer.
 */
using UnityEngine;
using obritia.Common;
using obritia.Comm;
using obritia.Game;

public class RecentChattingController : MonoBehaviour, CommClient.IUIObject
{
	public SpriteTransitionHandler _dimmer;
	public ChattingBalloonController _balloon;
	public SpriteText _senderName;
	public MultiSimpleSprite _banner;
	public AutoSimpleSprite _bannerCenter;
	public AutoSimpleSprite _bannerLeft;
	public SpriteText _bannerText;
	
	public Transform _leftmostPos;
	
	public UnityEngine.Color _myBGColor;
	public UnityEngine.Color _normalBGColor;
	public UnityEngine.Color _whisperBGColor;
	public UnityEngine.Color _partyBGColor;
	public UnityEngine.Color _guildBGColor;
	
	public UnityEngine.Color _noticeTextColor;
	public UnityEngine.Color _newsTextColor;
	
	public bool _skipPartyChatting;
	
	void Awake()
	{
		// Registration and hiding happen only when Application.isPlaying is true.
		if(Application.isPlaying)
		{
			CommClient.Instance.AddView(this);
			_balloon.gameObject.SetActive(false);
			_banner.gameObject.SetActive(false);
		}
	}
	void OnDestroy()
	{
		// Unregisters only while the CommClient instance still exists.
		if(null != CommClient.Instance)
		{
			CommClient.Instance.RemoveView(this);
		}
	}
	
	public void UpdateFriendsList()
	{
	}
	
	public void UpdateGuildMemberList()
	{
	}
	
	public void SelectWhisperTarget(uint csn, string charName, Lang langId)
	{
	}
	
	public void InviteUser(CommClient.InviteState state, FriendInfo info, 
						uint roomNo, MatchType matchType, uint energyTicket, 
						uint crackIndex, uint crackLevel)
	{
	}
	
	void showBanner(string text, int bgIndex, UnityEngine.Color textColor, Lang langID)
	{
		var nativeDefFont = TorchStringTable.Instance.GetDefaultFontMaterial();
		var langFont = TorchStringTable.Instance.GetFontMaterial(langID);
		// A banner in a language whose font differs from the default font is skipped; LOCAL is
		// always shown.
		if(langID != Lang.LOCAL && nativeDefFont != langFont)
		{
			return;
		}
		
		// The code treats relPos.x as negative, so -relPos.x is the width. With -400, the center
		// moves to -200 with width 400, the left cap goes to -400, and the text wraps at 400.
		var relPos = UIUtility.GetRelativeLocalPosition(_leftmostPos, _bannerCenter.transform);
		var pos = _bannerCenter.transform.localPosition;
		
		_balloon.gameObject.SetActive(false);
		_banner.gameObject.SetActive(true);
		
		_bannerCenter.transform.localPosition = new Vector3(relPos.x/2f, pos.y, pos.z);
		_bannerCenter.SetSize(-relPos.x, _bannerCenter.height);
		
		pos = _bannerLeft.transform.localPosition;
		_bannerLeft.transform.localPosition = new Vector3(relPos.x , pos.y, pos.z);
		
		// Tile 0 is used for system and notice messages, tile 1 for news.
		_banner.TileIndex = bgIndex;
		
		_bannerText.maxWidth = -relPos.x;
		_bannerText.Color = textColor;
		// LOCAL is resolved to the string table's current language before it is applied.
		_bannerText.SetLangId(langID == Lang.LOCAL ? TorchStringTable.Instance.GetLangId() : langID);
		_bannerText.Text = text;
	}
		
	void showBalloon(string name, string text, UnityEngine.Color bgColor, Lang langID)
	{
		var relPos = UIUtility.GetRelativeLocalPosition(_leftmostPos, _balloon.transform);
		
		_balloon.gameObject.SetActive(true);
		_banner.gameObject.SetActive(false);
		_senderName.gameObject.SetActive(true);
		
		_senderName.SetLangId( langID);
		_senderName.Text = name;
		
		_balloon._text.gameObject.SetActive(true);
		_balloon._text.SetLangId(langID);
		// The balloon text wraps at the same distance to _leftmostPos that the banner uses.
		_balloon._text.maxWidth = -relPos.x;
		
		_balloon._text.Text = text;
		
		_balloon._panelColor = bgColor;
		_balloon.ShowBalloon();
	}
	
	public void DisplayMessage(CommClient.ChatItem chatItem)
	{
		// Drops error items, all chat when the setting is off, NOTIFY messages, and party tab
		// messages when _skipPartyChatting is set.
		if(chatItem.error 
		|| false == PridaRix.JDGameData.Settings_ShowChat
		|| chatItem.chatType == ChatType.NOTIFY
		|| (_skipPartyChatting && chatItem.tabType == ChatType.PARTY))
		{
			return;
		}
		
		gameObject.SetActive(true);
		
		switch(chatItem.chatType)
		{
		case ChatType.SYSTEM:
		case ChatType.NOTICE:
			showBanner(chatItem.msg, 0,  _noticeTextColor, chatItem.langId);
			break;
			
		case ChatType.NEWS:
			showBanner(chatItem.msg, 1,  _newsTextColor, chatItem.langId);
			break;
			
		case ChatType.WHISPER:
			showBalloon(chatItem.sender, chatItem.msg, _whisperBGColor, chatItem.langId);
			break;
			
		case ChatType.PARTY:
			showBalloon(chatItem.sender, chatItem.msg, _partyBGColor, chatItem.langId);
			break;
			
		case ChatType.GUILD:
			showBalloon(chatItem.sender, chatItem.msg, _guildBGColor, chatItem.langId);
			break;
			
		default: 
			// Other types use _myBGColor when the sender's csn equals the selected character
			// number, and _normalBGColor otherwise.
			showBalloon(chatItem.sender, chatItem.msg,  chatItem.csn == PridaRix.JDGameData.GetSelCharNo()? _myBGColor : _normalBGColor , chatItem.langId);
			break;
		}
		
		// The dimmer replays after every message that is shown.
		_dimmer.Play();
	}
	
	


}
