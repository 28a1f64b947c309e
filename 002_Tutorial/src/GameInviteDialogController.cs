/*
 * Runs the game-invite dialog in two modes: receiving a friend's invitation, which the player
 * accepts or denies, and sending invitations, where the dialog tracks each invited friend's reply.
 * ShowRecvInvite or ShowSendInvite builds the prefab inside a slim dialog background, calls
 * initReceive or initSend to load state, then show(true) fills the texts and starts the
 * processTimer countdown. In send mode the controller registers with CommClient, whose InviteUser
 * callbacks update the per-friend status list and may close or convert the dialog. Only one dialog
 * lives at a time through the static _dialog, and HideInvite tears it down.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PridaRix;
using obritia.Game;
using obritia.Common;

public class GameInviteDialogController : MonoBehaviour, CommClient.IUIObject
{
	/// <summary>
	/// One invited friend and their reply; each entry starts as STATUS_SENT until an accept or deny
	/// arrives for the same csn.
	/// </summary>
	private class SendInfo
	{
		public FriendInfo Info;
		public SendStatus Status;

		public SendInfo(FriendInfo i)
		{
			Info = i;
			Status = SendStatus.STATUS_SENT;
		}
	}

	private enum SendStatus
	{
		STATUS_SENT,
		STATUS_ACCEPTED,
		STATUS_REFUSED
	}

	public SpriteText _txtCharName;
	public SpriteText _txtGameType;
	public SpriteText _txtDesc;
	public SpriteText _txtRestTime;
	public SpriteText _txtRefusal;
	public SpriteRoot _gaugeRestTime;
	public Color _txtColorCrack;
	public Color _txtColorDeathMatch;
	public Color _txtColorBossRaid;
	public Color _txtColorOneOnOne;
	private DialogBackground _db;
	private FriendInfo _info;
	private uint _roomNo;
	private MatchType _matchType;
	private uint _energyTicket;
	private bool _inTransaction;
	private uint _crackIndex;
	private uint _crackLevel;
	/// <summary>
	/// _acceptedCount and _refusedCount are recounted from _sendInfoList by refreshSentNames, so
	/// they match the list only after that call.
	/// </summary>
	private int _acceptedCount;
	public int _refusedCount;
	/// <summary>
	/// The single live dialog; a Show call while it is active is turned away, and HideInvite clears
	/// it.
	/// </summary>
	private static GameInviteDialogController _dialog;
	private List<SendInfo> _sendInfoList = new List<SendInfo>();
	/// <summary>
	/// Seconds left and the starting value used for the gauge; show(true) resets both to 15 when
	/// receiving or 17 when sending.
	/// </summary>
	private float _restTime = 15f;
	private float _restTimeMax = 15f;
	/// <summary>
	/// True in receive mode, false in send mode; decides whether InviteUser reacts and whether
	/// CommClient registration must be removed.
	/// </summary>
	private bool _recvInvite = true;

	void CommClient.IUIObject.UpdateFriendsList()
	{
	}

	void CommClient.IUIObject.UpdateGuildMemberList()
	{
	}

	void CommClient.IUIObject.DisplayMessage(CommClient.ChatItem chatItem)
	{
	}

	void CommClient.IUIObject.SelectWhisperTarget(uint csn, string charName, Lang langId)
	{
	}

	/// <summary>
	/// Receive mode ignores every state, and an inactive dialog ignores everything. A reply sets
	/// the status of the first entry whose csn matches, refreshSentNames recounts, and once every
	/// entry has answered the dialog closes, unless all refused, in which case it stays open with
	/// the refusal text.
	/// </summary>
	void CommClient.IUIObject.InviteUser(CommClient.InviteState state, FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel)
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		switch (state)
		{
		case CommClient.InviteState.SendInvite:
			if (_recvInvite)
			{
				break;
			}
			// Each SendInvite appends an entry, so the same friend invited twice appears twice.
			_sendInfoList.Add(new SendInfo(info));
			refreshSentNames();
			break;
		case CommClient.InviteState.RecvAccept:
			if (_recvInvite)
			{
				break;
			}
			foreach (SendInfo sendInfo in _sendInfoList)
			{
				if (sendInfo.Info.csn == info.csn)
				{
					sendInfo.Status = SendStatus.STATUS_ACCEPTED;
					break;
				}
			}
			refreshSentNames();
			// Counts are fresh from refreshSentNames; e.g. 2 accepted and 1 refused of 3 sent
			// gives 3 >= 3, so the dialog hides.
			if (_acceptedCount + _refusedCount >= _sendInfoList.Count)
			{
				HideInvite();
			}
			break;
		case CommClient.InviteState.RecvDeny:
			if (_recvInvite)
			{
				break;
			}
			foreach (SendInfo sendInfo2 in _sendInfoList)
			{
				if (sendInfo2.Info.csn == info.csn)
				{
					sendInfo2.Status = SendStatus.STATUS_REFUSED;
					break;
				}
			}
			refreshSentNames();
			if (_acceptedCount + _refusedCount >= _sendInfoList.Count)
			{
				// Every invitee refused: the timer stops, the gauge gives way to the refusal text,
				// and the cancel button becomes a single close button, so the player dismisses it
				// instead of it vanishing.
				if (_refusedCount == _sendInfoList.Count && _db != null)
				{
					StopCoroutine("processTimer");
					_txtRefusal.gameObject.SetActive(true);
					_gaugeRestTime.gameObject.SetActive(false);
					_db._ButtonInfos = new DialogBackground.ButtonInfo[1]
					{
						new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("close"), "DIALOG_BACKGROUND_BACK", true)
					};
					_db.Apply();
				}
				else
				{
					HideInvite();
				}
			}
			break;
		}
	}

	private void Awake()
	{
		TorchStringTable instance = TorchStringTable.Instance;
		_txtRefusal.Text = instance.GetString("invitation_deny");
	}

	/// <summary>
	/// initSend registered send-mode dialogs with CommClient, so destruction unregisters them; the
	/// null check skips this when no CommClient instance exists.
	/// </summary>
	private void OnDestroy()
	{
		if (!_recvInvite && null != CommClient.Instance)
		{
			CommClient.Instance.RemoveView(this);
		}
	}

	/// <summary>
	/// show reads _info and _recvInvite, so this must run before show(true).
	/// </summary>
	private void initReceive(DialogBackground db, FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel)
	{
		_sendInfoList.Clear();
		_recvInvite = true;
		_db = db;
		_info = info;
		_roomNo = roomNo;
		_matchType = matchType;
		_energyTicket = energyTicket;
		_crackIndex = crackIndex;
		_crackLevel = crackLevel;
	}

	/// <summary>
	/// Seeds send mode with the first invitee, if any, and registers for InviteUser callbacks;
	/// _info stays null because show reads it only in receive mode.
	/// </summary>
	private void initSend(DialogBackground db, FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel)
	{
		_sendInfoList.Clear();
		_recvInvite = false;
		_db = db;
		_info = null;
		if (info != null)
		{
			_sendInfoList.Add(new SendInfo(info));
		}
		_roomNo = roomNo;
		_matchType = matchType;
		_energyTicket = energyTicket;
		_crackIndex = crackIndex;
		_crackLevel = crackLevel;
		CommClient.Instance.AddView(this);
	}

	/// <summary>
	/// Rebuilds the space-separated name line and recounts replies. The first entry seeds the
	/// counts and sets the name text's language. The description shows answered over total, e.g.
	/// one accept and one deny of four invitees gives "2/4". With an empty list the names are
	/// cleared and the description gets an empty argument.
	/// </summary>
	private void refreshSentNames()
	{
		if (_sendInfoList.Count == 0)
		{
			_txtCharName.Text = string.Empty;
			_txtDesc.Text = string.Format(TorchStringTable.Instance.GetString("inviting_friend"), string.Empty);
			return;
		}
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		SendInfo sendInfo = _sendInfoList[0];
		_acceptedCount = ((sendInfo.Status == SendStatus.STATUS_ACCEPTED) ? 1 : 0);
		_refusedCount = ((sendInfo.Status == SendStatus.STATUS_REFUSED) ? 1 : 0);
		_txtCharName.SetLangId(sendInfo.Info.langId);
		stringBuilder.Append(sendInfo.Info.charName);
		for (int i = 1; i < _sendInfoList.Count; i++)
		{
			sendInfo = _sendInfoList[i];
			switch (sendInfo.Status)
			{
			case SendStatus.STATUS_ACCEPTED:
				_acceptedCount++;
				break;
			case SendStatus.STATUS_REFUSED:
				_refusedCount++;
				break;
			}
			stringBuilder.Append(" ");
			stringBuilder.Append(sendInfo.Info.charName);
		}
		_txtCharName.Text = stringBuilder.ToString();
		_txtDesc.Text = string.Format(TorchStringTable.Instance.GetString("inviting_friend"), string.Format("{0}/{1}", _acceptedCount + _refusedCount, _sendInfoList.Count));
	}

	/// <summary>
	/// show(true) fills the game-type label, description and countdown by mode and starts
	/// processTimer; show(false) unregisters a send-mode view, stops the timer and hands the
	/// background to DEFAULT_CALLBACK, nulling _db.
	/// </summary>
	private void show(bool v)
	{
		base.gameObject.SetActive(v);
		if (v)
		{
			TorchStringTable instance = TorchStringTable.Instance;
			if (_recvInvite)
			{
				_txtCharName.SetLangId(_info.langId);
				_txtCharName.Text = _info.charName;
				// Receive mode labels the game by the inviter's game type; send mode uses the
				// configured room type. Crack rooms look up a format by _crackIndex and fill it
				// with _crackLevel; other types look up the enum name.
				switch ((RoomType)_info.gameType)
				{
				case RoomType.CrackRoomType:
					_txtGameType.Text = string.Format(instance.GetString(string.Format("STD_CRACK_{0}", _crackIndex)), _crackLevel);
					_txtGameType.Color = _txtColorCrack;
					break;
				// Receiving a one-on-one invite uses the death-match color; only send mode uses
				// _txtColorOneOnOne.
				case RoomType.OneOnOneType:
					_txtGameType.Text = instance.GetString("top_vs_1on1_title");
					_txtGameType.Color = _txtColorDeathMatch;
					break;
				case RoomType.DeathMatchType:
					_txtGameType.Text = instance.GetString("DeathMatch");
					_txtGameType.Color = _txtColorDeathMatch;
					break;
				case RoomType.BossRaidType:
					_txtGameType.Text = instance.GetString("BossRaid");
					_txtGameType.Color = _txtColorBossRaid;
					break;
				default:
					_txtGameType.Text = instance.GetString(((RoomType)_info.gameType).ToString());
					_txtGameType.Color = _txtColorDeathMatch;
					break;
				}
				_txtGameType.UpdateMesh();
				_txtDesc.Text = instance.GetString("waiting_friend");
				_restTime = 15f;
			}
			else
			{
				RoomType roomType = JDConfig.Instance._roomType;
				switch (roomType)
				{
				case RoomType.CrackRoomType:
					_txtGameType.Text = string.Format(instance.GetString(string.Format("STD_CRACK_{0}", _crackIndex)), _crackLevel);
					_txtGameType.Color = _txtColorCrack;
					break;
				case RoomType.OneOnOneType:
					_txtGameType.Text = instance.GetString("top_vs_1on1_title");
					_txtGameType.Color = _txtColorOneOnOne;
					break;
				case RoomType.DeathMatchType:
					_txtGameType.Text = instance.GetString("DeathMatch");
					_txtGameType.Color = _txtColorDeathMatch;
					break;
				case RoomType.BossRaidType:
					_txtGameType.Text = instance.GetString("BossRaid");
					_txtGameType.Color = _txtColorBossRaid;
					break;
				default:
					_txtGameType.Text = instance.GetString(roomType.ToString());
					_txtGameType.Color = _txtColorDeathMatch;
					break;
				}
				_txtGameType.UpdateMesh();
				refreshSentNames();
				_restTime = 17f;
			}
			_restTimeMax = _restTime;
			_txtRefusal.gameObject.SetActive(false);
			_gaugeRestTime.gameObject.SetActive(true);
			// Draws the full gauge and starting seconds before the first tick.
			refreshGauge(instance.GetString("rest_n_sec"));
			StartCoroutine("processTimer");
		}
		else
		{
			if (!_recvInvite)
			{
				CommClient.Instance.RemoveView(this);
			}
			StopCoroutine("processTimer");
			if (_db != null)
			{
				DialogBackground.DEFAULT_CALLBACK(_db);
				_db = null;
			}
		}
	}

	/// <summary>
	/// Shrinks the gauge by elapsed fraction: with a 15 second maximum and 6 seconds left,
	/// (15-6)/15 = 0.6 is truncated. An empty format leaves the seconds text unchanged.
	/// </summary>
	private void refreshGauge(string sec_f)
	{
		_gaugeRestTime.TruncateRight((_restTimeMax - _restTime) / _restTimeMax);
		if (sec_f != string.Empty)
		{
			_txtRestTime.Text = string.Format(sec_f, (uint)_restTime);
		}
	}

	/// <summary>
	/// Counts _restTime down each frame until zero, or in send mode outside the village once the
	/// room holds six or more players. The seconds text is rewritten only when the whole-second
	/// value changes, e.g. 5.02 to 4.98 turns 5 into 4. Timeout hands the background to
	/// DEFAULT_CALLBACK.
	/// </summary>
	private IEnumerator processTimer()
	{
		bool timeout = false;
		string sec_f = TorchStringTable.Instance.GetString("rest_n_sec");
		while (!timeout)
		{
			uint prevSec = (uint)_restTime;
			yield return null;
			_restTime -= Time.deltaTime;
			if (_restTime < 0f)
			{
				_restTime = 0f;
				timeout = true;
			}
			if (!_recvInvite && !JDConfig.Instance.IsVillage() && Network.Instance._roomContext.players_.Count >= 6)
			{
				timeout = true;
			}
			refreshGauge(((uint)_restTime == prevSec) ? string.Empty : sec_f);
		}
		DialogBackground.DEFAULT_CALLBACK(_db);
		_db = null;
	}

	/// <summary>
	/// Accepting checks inventory room, then the cost for the game type: energy for boss raid and
	/// crack, PVP tickets for one-on-one and death match unless the match is an event. A failed
	/// check or unknown type turns the answer into a refusal. The inviter is notified with the
	/// final answer before the dialog hides.
	/// </summary>
	private void onReceiveCallback(DialogBackground db)
	{
		StopCoroutine("processTimer");
		bool flag = db.Result == "DIALOG_BACKGROUND_YES";
		if (flag)
		{
			// A full inventory answers with a refusal and closes before any cost check.
			if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
			{
				ErrorDialog.ShowInvenFull();
				CommClient.Instance.SendInviteCharNoti(_info.csn, _info.gameServerNo, ErrorCode.OK, false);
				HideInvite();
				return;
			}
			switch ((RoomType)_info.gameType)
			{
			case RoomType.BossRaidType:
				if (JDGameData.Energy < _energyTicket)
				{
					flag = false;
					ErrorDialog.ShowNotEnoughEnergy();
				}
				else
				{
					SceneManager.PlaceLocalPCForUI();
					SceneManager.Instance.WarpToBossRaidRoom(_info.gameServerNo, _roomNo);
				}
				break;
			case RoomType.CrackRoomType:
				if (JDGameData.Energy < _energyTicket)
				{
					flag = false;
					ErrorDialog.ShowNotEnoughEnergy();
				}
				else
				{
					SceneManager.PlaceLocalPCForUI();
					SceneManager.Instance.WarpToCrack(_info.gameServerNo, _roomNo);
				}
				break;
			case RoomType.OneOnOneType:
				if (_matchType != MatchType.EVENT && JDGameData.PvpTicket < _energyTicket)
				{
					flag = false;
					ErrorDialog.ShowNotEnoughPVPTicket();
				}
				else
				{
					SceneManager.PlaceLocalPCForUI();
					SceneManager.Instance.WarpToOneOnOneRoom(_info.gameServerNo, _roomNo, _matchType);
					// The shared match type is set to the invited match type after the warp call,
					// for one-on-one only.
					DeathMatchContext.Instance.MatchType = _matchType;
				}
				break;
			case RoomType.DeathMatchType:
				if (_matchType != MatchType.EVENT && JDGameData.PvpTicket < _energyTicket)
				{
					flag = false;
					ErrorDialog.ShowNotEnoughPVPTicket();
				}
				else
				{
					SceneManager.PlaceLocalPCForUI();
					SceneManager.Instance.WarpToDeathMatchRoom(_info.gameServerNo, _roomNo, _matchType);
				}
				break;
			default:
				flag = false;
				break;
			}
		}
		CommClient.Instance.SendInviteCharNoti(_info.csn, _info.gameServerNo, ErrorCode.OK, flag);
		HideInvite();
	}

	private void onSendCallback(DialogBackground db)
	{
		StopCoroutine("processTimer");
		HideInvite();
	}

	/// <summary>
	/// An invite arriving while a dialog is open is declined automatically.
	/// </summary>
	public static void ShowRecvInvite(FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex, uint crackLevel)
	{
		if (null != _dialog && _dialog.gameObject.activeSelf)
		{
			CommClient.Instance.SendInviteCharNoti(info.csn, info.gameServerNo, ErrorCode.OK, false);
			return;
		}
		UIStackManager instance = UIStackManager.Instance;
		if (instance != null)
		{
			GameObject gameObject = instance.InstantiateWithCachedPrefab("Dialog_GameInvite");
			GameInviteDialogController component = gameObject.GetComponent<GameInviteDialogController>();
			TorchStringTable instance2 = TorchStringTable.Instance;
			DialogBackgroundSlim dialogBackgroundSlim = DialogBackgroundSlim.Create();
			dialogBackgroundSlim._TitleText.Text = instance2.GetString("common_game_invitation");
			dialogBackgroundSlim._ContentText.Text = string.Empty;
			dialogBackgroundSlim._ContentRoot = gameObject;
			dialogBackgroundSlim._ContentWidth = 580f;
			dialogBackgroundSlim._ContentHeight = 186f;
			dialogBackgroundSlim._ButtonInfos = new DialogBackground.ButtonInfo[2]
			{
				new DialogBackground.ButtonInfo(instance2.GetString("deny"), "DIALOG_BACKGROUND_BACK", true),
				new DialogBackground.ButtonInfo(instance2.GetString("accept"), "DIALOG_BACKGROUND_YES", true)
			};
			// Deny returns DIALOG_BACKGROUND_BACK and accept DIALOG_BACKGROUND_YES, which
			// onReceiveCallback compares against.
			dialogBackgroundSlim._Callback = component.onReceiveCallback;
			dialogBackgroundSlim.Apply();
			dialogBackgroundSlim.Show(false);
			component.initReceive(dialogBackgroundSlim, info, roomNo, matchType, energyTicket, crackIndex, crackLevel);
			component.show(true);
			_dialog = component;
		}
	}

	/// <summary>
	/// Unlike receive mode, a request while a dialog is open is simply dropped. The only button
	/// cancels, ending the wait through onSendCallback.
	/// </summary>
	public static void ShowSendInvite(FriendInfo info, uint roomNo, MatchType matchType, uint energyTicket, uint crackIndex = 0u, uint crackLevel = 0u)
	{
		if (null != _dialog && _dialog.gameObject.activeSelf)
		{
			return;
		}
		UIStackManager instance = UIStackManager.Instance;
		if (instance != null)
		{
			GameObject gameObject = instance.InstantiateWithCachedPrefab("Dialog_GameInvite");
			GameInviteDialogController component = gameObject.GetComponent<GameInviteDialogController>();
			TorchStringTable instance2 = TorchStringTable.Instance;
			DialogBackgroundSlim dialogBackgroundSlim = DialogBackgroundSlim.Create();
			dialogBackgroundSlim._TitleText.Text = instance2.GetString("invite_party");
			dialogBackgroundSlim._ContentText.Text = string.Empty;
			dialogBackgroundSlim._ContentRoot = gameObject;
			dialogBackgroundSlim._ContentWidth = 580f;
			dialogBackgroundSlim._ContentHeight = 186f;
			dialogBackgroundSlim._ButtonInfos = new DialogBackground.ButtonInfo[1]
			{
				new DialogBackground.ButtonInfo(instance2.GetString("cancel"), "DIALOG_BACKGROUND_BACK", true)
			};
			dialogBackgroundSlim._Callback = component.onSendCallback;
			dialogBackgroundSlim.Apply();
			dialogBackgroundSlim.Show(false);
			component.initSend(dialogBackgroundSlim, info, roomNo, matchType, energyTicket, crackIndex, crackLevel);
			component.show(true);
			_dialog = component;
		}
	}

	/// <summary>
	/// show(false) runs first to unregister, stop the timer and release the background; then the
	/// object is destroyed and the slot cleared so a new dialog may open.
	/// </summary>
	public static void HideInvite()
	{
		if (null != _dialog)
		{
			_dialog.show(false);
			Object.Destroy(_dialog.gameObject);
			_dialog = null;
		}
	}
}
