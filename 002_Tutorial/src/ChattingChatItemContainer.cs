/*
 * Lays out one chat list entry in one of three modes: a left name and chat balloon, a right pair,
 * or a centred notice. Init picks the mode from the chat type and the requested alignment. Each
 * layout method shows its own balloons and hides the others, clearing their text so a reused item
 * shows nothing stale. All widths come from GetScrollList().viewableArea, so the item must belong
 * to a scroll list when Init runs. SetNameClick stores the callback that onClickName invokes with
 * this transform and the stored chat item, and enables both name buttons only when a callback is
 * given.
 */
using UnityEngine;
using obritia.Comm;
using obritia.Common;

[ExecuteInEditMode]	
public class ChattingChatItemContainer : UIListItemContainer 
{
	#region callback	
	public enum ChatAlign
	{
		ALIGN_LEFT,
		ALIGN_RIGHT,
		ALIGN_CHATTING,
	};

	public delegate void ClickCallback(Transform pos, CommClient.ChatItem item);
	#endregion
	
	#region Variables
	public ChattingBalloonController 	_leftName;
	public TileButtonHandler			_leftNameButton;
	public ChattingBalloonController 	_leftChatting;

	public ChattingBalloonController 	_rightName;
	public TileButtonHandler			_rightNameButton;
	public ChattingBalloonController 	_rightChatting;
		
	public ChattingBalloonController 	_notice;
	public MultiSimpleSprite			_noticeBG;	

	public float 	_namePadding;
	public float 	_chattingPadding;	
	/// <summary>
	/// Caps a chat bubble's text width as a fraction of the container width, e.g. 0.7 of 400 gives
	/// 280 unless the name leaves less room.
	/// </summary>
	public float	_chattingBubbleRatio = 0.7f;
	public float	_noticeOffset;
	
	public Color	_myBGColor;
	public Color	_normalBGColor;
	public Color	_whisperBGColor;
	public Color	_partyBGColor;
	public Color	_guildBGColor;
	public Color	_normalChattingColor;
	public Color	_whisperChattingColor;
	public Color	_noticeTextColor;
	public Color	_newsTextColor;

	public ClickCallback 	_clickCallback;

	private CommClient.ChatItem	_chatItem;
	#endregion

	#region Methods
	/// <summary>
	/// System notice, guild and time types use notice background tile 0 and news uses tile 1. Other
	/// types go to a side: with ALIGN_CHATTING the selected character's own messages go left
	/// without a name and others go right with the sender. With an explicit side, own messages
	/// still get an empty name.
	/// </summary>
	public void Init(CommClient.ChatItem chat, ChatAlign ca = ChatAlign.ALIGN_CHATTING)
	{
		_chatItem = chat;
		gameObject.SetActive(true);
		switch (chat.chatType)
		{
		case ChatType.CHAT_TYPE_SYSTEM_NOTICE:
		case ChatType.CHAT_TYPE_SYSTEM_GUILD:
		case ChatType.CHAT_TYPE_SYSTEM_TIME:
			initNotice(chat.msg, 0, _noticeTextColor);
			break;
		case ChatType.CHAT_TYPE_SYSTEM_NEWS:
			initNotice(chat.msg, 1, _newsTextColor);
			break;
		default:
			switch (ca)
			{
			case ChatAlign.ALIGN_LEFT:
				initLeft((_chatItem.csn == PridaRix.JDGameData.GetSelCharNo())? string.Empty : _chatItem.sender,
					_chatItem.msg, (Lang)_chatItem.langId, chat.chatType);				
				break;			
			case ChatAlign.ALIGN_RIGHT:
				initRight((_chatItem.csn == PridaRix.JDGameData.GetSelCharNo())? string.Empty : _chatItem.sender,
					_chatItem.msg, (Lang)_chatItem.langId, chat.chatType);			
				break;
			default:
				if (_chatItem.csn == PridaRix.JDGameData.GetSelCharNo())
				{
					initLeft(string.Empty, _chatItem.msg, (Lang)_chatItem.langId, chat.chatType);
				}
				else
				{
					initRight(_chatItem.sender, _chatItem.msg, (Lang)_chatItem.langId, chat.chatType);
				}
				break;
			}
			break;
		}
	}

	/// <summary>
	/// Whisper changes both text and background colours; party and guild change only the
	/// background; any other type uses the normal pair.
	/// </summary>
	private void chatTypeToColors(ChatType chatType, out Color textColor, out Color bgColor)
	{
		switch (chatType)
		{
		case ChatType.CHAT_TYPE_WHISPER:			
			textColor = _whisperChattingColor;
			bgColor = _whisperBGColor;
			break;
		case ChatType.CHAT_TYPE_PARTY:
			textColor = _normalChattingColor;
			bgColor = _partyBGColor;
			break;
		case ChatType.CHAT_TYPE_GUILD:
			textColor = _normalChattingColor;
			bgColor = _guildBGColor;
			break;
		default:
			textColor = _normalChattingColor;
			bgColor = _normalBGColor;
			break;
		}
	}

	/// <summary>
	/// An empty name marks the player's own message: nameWidth stays 0, the my-background colour is
	/// used and chatTypeToColors is skipped, so whisper colours never apply to it.
	/// </summary>
	private void initLeft(string name, string content, Lang langID, ChatType chatType)
	{
		float containerWidth = GetScrollList().viewableArea.x;
		float nameWidth = 0;

		Vector3 position;
		Color chattingColor, bgColor;
		SpriteText chattingText = _leftChatting._text;
		if (name == string.Empty) {
			_leftName.gameObject.SetActive(false);
			_leftName.HideBalloon();
			chattingColor = _normalChattingColor;
			bgColor = _myBGColor;
		}
		else {
			_leftName.gameObject.SetActive(true);
			_leftName._text.gameObject.SetActive(true);
			_leftName._text.SetLangId(langID);
			_leftName._text.Text = name;
			_leftName.ShowBalloon();

			chatTypeToColors(chatType, out chattingColor, out bgColor);

			position = _leftName.transform.localPosition;
			// nameWidth includes one _namePadding, and the name balloon sits that far in from the
			// left edge.
			nameWidth = _namePadding + _leftName._text.TotalWidth;
			position.x = -containerWidth/2 + nameWidth;
			_leftName.transform.localPosition = position;
		}

		position = _leftChatting.transform.localPosition;
		// E.g. container 400, no name, paddings 4 and 6: x = -200 + 0 + 4 + 6 = -190.
		position.x = -containerWidth/2 + nameWidth + 
			_namePadding + _chattingPadding;
		_leftChatting.transform.localPosition = position;
		_leftChatting.gameObject.SetActive(true);

		// The smaller of the ratio cap and the room left, e.g. width 400, nameWidth 60, paddings 4
		// and 6: min(280, 400-60-4-12=324) = 280.
		chattingText.maxWidth = Mathf.Min(containerWidth * _chattingBubbleRatio, 
			containerWidth - nameWidth - _namePadding - 2 * _chattingPadding);
		chattingText.gameObject.SetActive(true);
		chattingText.SetLangId(langID);
		chattingText.Color = chattingColor;
		chattingText.Text = content;

		// Set before ShowBalloon because initBalloon applies _panelColor to every panel as its
		// last step.
		_leftChatting._panelColor = bgColor;
		_leftChatting.ShowBalloon();

		// Clears the opposite side and the notice so only the left layout stays visible on a
		// reused item.
		_rightName.HideBalloon();
		_rightChatting._text.Text = string.Empty;
		_rightChatting.HideBalloon();

		_notice._text.Text = string.Empty;
		_notice.HideBalloon();		
	}

	/// <summary>
	/// Mirror of initLeft: offsets are measured in from the right edge, so x decreases as the name
	/// and paddings grow.
	/// </summary>
	private void initRight(string name, string content, Lang langID, ChatType chatType)
	{
		float containerWidth = GetScrollList().viewableArea.x;
		float nameWidth = 0;

		Vector3 position;
		Color chattingColor, bgColor;
		SpriteText chattingText = _rightChatting._text;
		if (name == string.Empty) {
			_rightName.gameObject.SetActive(false);
			_rightName.HideBalloon();
			chattingColor = _normalChattingColor;
			bgColor = _myBGColor;
		}
		else {
			_rightName.gameObject.SetActive(true);
			_rightName._text.gameObject.SetActive(true);
			_rightName._text.SetLangId(langID);
			_rightName._text.Text = name;
			_rightName.ShowBalloon();
			chatTypeToColors(chatType, out chattingColor, out bgColor);

			position = _rightName.transform.localPosition;
			nameWidth = _namePadding + _rightName._text.TotalWidth;
			position.x = containerWidth/2 - nameWidth;
			_rightName.transform.localPosition = position;			
		}

		position = _rightChatting.transform.localPosition;
		position.x = containerWidth/2 - nameWidth - 
			_namePadding - _chattingPadding;
		_rightChatting.transform.localPosition = position;
		_rightChatting.gameObject.SetActive(true);

		chattingText.maxWidth = Mathf.Min(containerWidth * _chattingBubbleRatio, 
			containerWidth - nameWidth - _namePadding - 2 * _chattingPadding);
		chattingText.gameObject.SetActive(true);
		chattingText.SetLangId(langID);
		chattingText.Color = chattingColor;
		chattingText.Text = content;		
		_rightChatting._panelColor = bgColor;
		_rightChatting.ShowBalloon();

		_leftName.HideBalloon();
		_leftChatting._text.Text = string.Empty;
		_leftChatting.HideBalloon();

		_notice._text.Text = string.Empty;
		_notice.HideBalloon();
	}

	private void initNotice(string msg, int bgIndex, Color color)
	{
		float containerWidth = GetScrollList().viewableArea.x;

		_leftName.HideBalloon();
		_leftChatting._text.Text = string.Empty;
		_leftChatting.HideBalloon();

		_rightName.HideBalloon();
		_rightChatting._text.Text = string.Empty;
		_rightChatting.HideBalloon();

		_noticeBG.TileIndex = bgIndex;
		// The same width serves as wrap limit and minimum balloon width, so a notice balloon
		// always spans the container minus _noticeOffset on each side.
		_notice._text.maxWidth = containerWidth - 2 * _noticeOffset;
		_notice._text.Color = color;
		_notice._text.Text = msg;
		_notice.ShowBalloon(containerWidth - 2 * _noticeOffset);
	}

	private void onClickName()
	{
		if ( _clickCallback != null )
		{
			_clickCallback(this.transform, _chatItem);
		}
	}

	public void SetNameClick(ClickCallback cb)
	{
		// A null callback disables both name buttons, so onClickName is reached only when a
		// callback is set.
		bool enable = (cb != null);
		_clickCallback = cb;
		UIUtility.SetButtonEnabled(_leftNameButton, enable);
		UIUtility.SetButtonEnabled(_rightNameButton, enable);
	}
	#endregion
}
