/*
 * Drives the death-match HUD from DeathMatchContext: scores, the match clock, one timed notice
 * line and the pause menu. Awake registers the instance, and OnDestroy clears it only if it is
 * still the registered one. UpdateUI copies RestTime from the context, SyncTime overwrites it, and
 * Update counts it down locally each frame while it is above zero and the game has not ended.
 * Notices from SyncTime, players, items and PvP feedback share the one _textNotice; a newer one
 * replaces the text and restarts the three-second timer after which Update hides it.
 */
using UnityEngine;
using obritia.Game;

/// <summary>
/// The death-match HUD (prefab Game_Hud_PVP, placed under the in-game UI root): team scores, the
/// match clock, the kill/join/item notices, the PvP action feedback, and the pause/result menu.
/// </summary>
public class DeathMatchHUD : MonoBehaviour
{
	public enum PVPActionFeedback
	{
		e_Recover,
		e_LifeSaver,
		e_Savior,
		e_KillSteal,
	}

	public SpriteText _textRedScore;
	public SpriteText _textBlueScore;
	public SpriteText _textMyScore;
	public SpriteText _textTime;
	public SpriteText _textNotice;
	public DeathMatchResultMenuController _resultMenu;

	private float _restTime = 0;
	private float _noticeTime = 0;
	private const float NOTICE_DURATION = 3.0f;

	private static DeathMatchHUD _instance = null;
	public static DeathMatchHUD Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	void Update()
	{
		if (_restTime > 0 && !DeathMatchContext.Instance.IsGameEnded())
		{
			// Clamped at 0: with 0.01 s left and a 0.02 s frame, _restTime becomes 0, the clock
			// shows 0 min 0 s, and the countdown stops since _restTime is no longer above 0.
			_restTime = Mathf.Max(0, _restTime - Time.deltaTime);
			showTime();
		}

		if (_noticeTime > 0)
		{
			_noticeTime -= Time.deltaTime;
			if (_noticeTime <= 0 && null != _textNotice)
				_textNotice.gameObject.SetActive(false);
		}
	}

	public void Show(bool show)
	{
		gameObject.SetActive(show);
		if (show)
			UpdateUI();
	}

	public DeathMatchResultMenuController GetResultMenuController()
	{
		return _resultMenu;
	}

	/// <summary>
	/// show opens the menu as a pause during the match; false closes it (the match end does this
	/// before the result dialog opens).
	/// </summary>
	public void ShowResult(bool show)
	{
		if (null == _resultMenu)
			return;

		// The menu gets the local team from DeathMatchContext and a null second argument; Hide is
		// called only while the menu is active.
		if (show)
			_resultMenu.Show(DeathMatchContext.Instance.IsRedTeam, null);
		else if (_resultMenu.gameObject.activeSelf)
			_resultMenu.Hide();
	}

	public void UpdateUI()
	{
		DeathMatchContext context = DeathMatchContext.Instance;
		_restTime = context.RestTime;
		showScores();
		showTime();

		InGameLeaderBoard leaderBoard = UIRootController.Instance._leaderBoard;
		if (null != leaderBoard)
		{
			leaderBoard.Init();
			leaderBoard.UpdateLeaderBoard();
		}

		UpdatePartyPCNameColor();
	}

	public void SyncTime(float restTime, bool juggernautBountyUp)
	{
		_restTime = restTime;
		showTime();

		if (juggernautBountyUp)
			showNotice(TorchStringTable.Instance.GetString("juggernaut_bounty_up"));
	}

	public void AddKillNotice(DeathMatchKillNoti noti)
	{
		showScores();

		InGameLeaderBoard leaderBoard = UIRootController.Instance._leaderBoard;
		// The leader board is rebuilt here only while it is visible; UpdateUI initialises and
		// rebuilds it regardless.
		if (null != leaderBoard && leaderBoard.gameObject.activeSelf)
			leaderBoard.UpdateLeaderBoard();
	}

	public void AddPlayerNotice(TorchPCSimulatedController pc, bool entered)
	{
		string format = TorchStringTable.Instance.GetString(entered ? "deathmatch_player_enter" : "deathmatch_player_leave");
		showNotice(string.Format(format, pc._OwnerNetId));
	}

	public void AddItemNotice(TorchCharacterController cont, TorchItemDef.ItemData item)
	{
		showNotice(string.Format("{0} : {1}", cont._OwnerNetId, item.displayName));
	}

	public void AddPvPActionFeedback(PVPActionFeedback feedback, int count = 0, int point = 0)
	{
		// The key comes from the enum name: e_KillSteal drops "e_" and is lowercased to
		// "pvp_feedback_killsteal".
		string text = TorchStringTable.Instance.GetString("pvp_feedback_" + feedback.ToString().Substring(2).ToLower());
		// Only a positive point is appended, e.g. point 5 adds " +5"; 0 leaves the text bare.
		if (point > 0)
			text += string.Format(" +{0}", point);
		showNotice(text);
	}

	public void OnFinishMyScoreGainEffect()
	{
		showScores();
	}

	public void UpdatePartyPCNameColor()
	{
		foreach (Network.PlayerContext pc in Network.Instance._roomContext.players_)
		{
			// Players for whom no object is found are skipped.
			Transform player = ObjectManager.Instance.FindObject(pc.player.instanceInfo.objectId);
			if (null != player)
				UIRootController.Instance.UpdatePartyPCNameColor(player);
		}
	}

	private void showScores()
	{
		DeathMatchContext context = DeathMatchContext.Instance;
		if (null != _textRedScore)
			_textRedScore.Text = context.RedScore.ToString();
		if (null != _textBlueScore)
			_textBlueScore.Text = context.BlueScore.ToString();
		if (null != _textMyScore)
		{
			DeathMatchInfoNoti.PerUserInfo me = context.GetPlayer(ObjectManager.Instance.GetLocalPCObjectId(), context.IsRedTeam);
			// With no entry for the local PC the score shows 0.
			_textMyScore.Text = (null != me) ? me.point.ToString() : "0";
		}
	}

	private void showTime()
	{
		if (null == _textTime)
			return;

		// Whole minutes and leftover seconds: 125.7 s gives 2 and 5 for the min_sec format.
		_textTime.Text = string.Format(TorchStringTable.Instance.GetString("min_sec", true), (int)(_restTime / 60), (int)(_restTime % 60));
	}

	private void showNotice(string text)
	{
		if (null == _textNotice)
			return;

		_textNotice.gameObject.SetActive(true);
		_textNotice.Text = text;
		_noticeTime = NOTICE_DURATION;
	}
}
