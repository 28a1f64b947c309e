/*
 * Runs the settings dialog. ShowSetting reuses or creates the dialog object, wraps it in a square
 * dialog background and calls show(true), which clears the change flags, records the values needed
 * for restoring, and draws the current tab. Each button handler writes its choice straight into
 * PridaRix.JDGameData, sets one or more change flags, and redraws its button group, so the buttons
 * always mirror the stored values. Closing runs onClose. If chat changed, it first goes through a
 * server round trip that calls onClose again. Otherwise it sends the online state, flushes the
 * settings, pushes the push state to Hive, restores JDConfig's stop flag and returns the object to
 * the UI stack.
 */
using UnityEngine;
using obritia.Common;
using obritia.Comm;
using obritia.Game;
using System;
using System.Collections.Generic;
/// <summary>
/// Controller for the settings dialog. Edits go straight into PridaRix.JDGameData as buttons are
/// pressed, and are only flushed, sent to the server or pushed to Hive in onClose.
/// </summary>
public class SettingDialogController : MonoBehaviour
{
	/// <summary>
	/// Pairs a language button with the language it selects. initTabGeneral overwrites LangID from
	/// the supported-language list for every button within that list's length.
	/// </summary>
	[Serializable]
	public class LangInfo {
		public TileButtonHandler	LangButton = null;
		public obritia.Common.Lang		LangID = 0;
	}
	public	TileButtonHandler		_tabGeneralButton	= null;
	public	TileButtonHandler		_tabChattingButton	= null;
	public	TileButtonHandler		_tabAccountButton	= null;
	public	TileButtonHandler		_tabCommunityButton	= null;
	
	public	GameObject				_tabGeneralContent	= null;
	public	SpriteText				_tgGraphicsTitle	= null;
	public	TileButtonHandler		_tgGraphicsLowButton	= null;
	public	TileButtonHandler		_tgGraphicsMidButton	= null;
	public	TileButtonHandler		_tgGraphicsHighButton	= null;
	public	TileButtonHandler		_tgGraphicsVHighButton	= null;
	public	SpriteText				_tgBGMTitle			= null;
	public	TileButtonHandler		_tgBGMLowButton	= null;
	public	TileButtonHandler		_tgBGMMidButton	= null;
	public	TileButtonHandler		_tgBGMHighButton	= null;
	public	TileButtonHandler		_tgBGMVHighButton	= null;
	public	SpriteText				_tgSFXTitle			= null;
	public	TileButtonHandler		_tgSFXLowButton	= null;
	public	TileButtonHandler		_tgSFXMidButton	= null;
	public	TileButtonHandler		_tgSFXHighButton	= null;
	public	TileButtonHandler		_tgSFXVHighButton	= null;
	public	GameObject				_tgOpenSource		= null;
	public	GameObject				_tgLangTitle		= null;
	public	TileButtonHandler		_tgLangButton		= null;
	public	GameObject				_tgLangPanel		= null;
	public	LangInfo[]				_tgLangButtons		= null;
	
	public	GameObject				_tabChattingContent	= null;
	public	GameObject				_tgPushTitle		= null;
	public	GameObject				_tgPushGameTitle	= null;
	public	GameObject				_tgPushNotiTitle	= null;
	public	GameObject				_tgPushNightTitle	= null;
	public	TileButtonHandler		_tgPushOffButton	= null;
	public	TileButtonHandler		_tgPushOnButton		= null;
	public	TileButtonHandler		_tgGameOffButton	= null;
	public	TileButtonHandler		_tgGameOnButton		= null;
	public	TileButtonHandler		_tgNotiOffButton	= null;
	public	TileButtonHandler		_tgNotiOnButton		= null;
	public	TileButtonHandler		_tgNightOffButton	= null;
	public	TileButtonHandler		_tgNightOnButton	= null;
	
	public	TileButtonHandler		_tcChatOffButton	= null;
	public	TileButtonHandler		_tcChatOnButton		= null;
	public	TileButtonHandler		_tcFilterOffButton	= null;
	public	TileButtonHandler		_tcFilterOnButton	= null;
	public	GameObject				_tcConsoleGroup		= null;
	public	TileButtonHandler		_tcConsoleOffButton	= null;
	public	TileButtonHandler		_tcConsoleOnButton	= null;
	
	public	GameObject				_tabAccountContent	= null;
	public	SpriteText				_taAccountInfo		= null;
	public	TileButtonHandler		_taLogOutButton		= null;
	public	TileButtonHandler		_taHiveButton		= null;
	public	SpriteText				_taGameVersion		= null;
	public	GameObject				_taKoreaGroup		= null;
	public	GameObject				_taOtherCountriesGroup	= null;

	public GameObject				_gameCenterButton	= null;
	public GameObject				_playGamesButton	= null;


	/// <summary>
	/// These three flags make each tab's init method run once per instance. Because ShowSetting
	/// reuses the same object, a tab is not rebuilt when the dialog is opened again.
	/// </summary>
	private bool					_tgInitialized		= false;
	private bool					_tcInitialized		= false;
	private bool					_taInitialized		= false;
	/// <summary>
	/// Set by every handler that writes a graphics, sound, push, chat or invite value. The language
	/// handler sets only _hasLangChange, which is why onClose checks both flags before flushing.
	/// </summary>
	private bool					_hasChanges			= false;
	/// <summary>
	/// Each of these flags selects one separate close action in onClose: Hive push state, the
	/// language notice, the chat server request and the online-state send.
	/// </summary>
	private bool					_hasPushChange			= false;
	private bool					_hasLangChange			= false;
	private bool					_hasChatChange		= false;
	private bool					_hasGameInviteChange= false;
	/// <summary>
	/// Holds JDConfig's IsStopPlaying from before show(true) forced it to true. show(false) writes
	/// it back.
	/// </summary>
	private bool					_lastIsStopPlaying	= false;
	/// <summary>
	/// Stops processSetHiveUserId from starting a second server request while one is still pending.
	/// </summary>
	private bool					_inTransaction		= false;
	/// <summary>
	/// Values recorded on open. processSaveSettings writes them back when the chat switch request
	/// fails.
	/// </summary>
	private bool					_lastNotiChat		= false;
	private bool					_lastGameInvite		= false;
	
	/// <summary>
	/// refreshTab's switch handles general and chatting explicitly and sends any other value to the
	/// account tab.
	/// </summary>
	private enum TabType {
		TAB_GENERAL,
		TAB_CHATTING,
		TAB_ACCOUNT,

	}
	
	private TabType		_currTab = TabType.TAB_GENERAL;

	/// <summary>
	/// Fills the account line once per instance: guests get the localized guest label, others their
	/// HIVE ID, and both forms show the CS code. Only the Play Games button is left visible.
	/// </summary>
	private void Awake()
	{
        if (Hive.Instance.GuestLogin)
        {
            _taAccountInfo.Text =
                string.Format("{0}\nCS CODE: {1}",
                TorchStringTable.Instance.GetString("logo_login_guest"),
                Hive.Instance.vid);
        }
        else
        {
            _taAccountInfo.Text =
                string.Format("HIVE ID: {0}\nCS CODE: {1}",
                Hive.Instance.userId,
                Hive.Instance.vid);
        }
		_playGamesButton.SetActive (true);
		_gameCenterButton.SetActive (false);
	}
	
	/// <summary>
	/// Removes the global touch listener that onTGLButton may have registered, so it does not
	/// outlive this object.
	/// </summary>
	private void OnDestroy() {
		closeLangPanel();
	}
	
	// 설정 - 일반 (그래픽, 사운드, 언어/지역, 제작정보 )
	private void initTabGeneral() {
		if (_tgInitialized) {
			return;
		}
		TorchStringTable ts = TorchStringTable.Instance;
		
		Lang currSettingLang = (Lang)PridaRix.JDGameData.Settings_Lang;
		List<Lang> supportLangs = LoginClient.Instance._supportLanguages;
		int idx = 0;
		foreach (LangInfo li in _tgLangButtons) {
			if (idx < supportLangs.Count) {
				li.LangID = supportLangs[idx];
				li.LangButton.Text = ts.GetString(li.LangID.ToString());
				li.LangButton.AddInputDelegate(onLangButtonsInput);
				if (currSettingLang == li.LangID) {
					_tgLangButton.Text = li.LangButton.Text;
				}
			} else {
				li.LangButton.Text = string.Empty;
			}
			++idx;
		}
		
		// Decided by the string table's active language, not by Settings_Lang. A language picked
		// in this dialog therefore does not change this visibility on the same run.
		switch (ts.GetLangId())
		{
		case Lang.zh_TW:
		case Lang.zh_CN:
			_tgOpenSource.SetActive(false);
			break;
		default:
			_tgOpenSource.SetActive(true);
			break;
		}

		_tcConsoleGroup.SetActive(false);
		
		_tgInitialized = true;
	}
	
	/// <summary>
	/// Hides the night-push row for any UI language other than ko_KR. The push handlers and
	/// refreshPushGroup touch night controls only under ko_KR, so the row stays hidden for other
	/// languages.
	/// </summary>
	private void initTabChatting() {
		if (_tcInitialized) {
			return;
		}
		
		if (TorchStringTable.Instance.GetLangId() != Lang.ko_KR)
		{
			_tgPushNightTitle.gameObject.SetActive(false);
		}
		_tcInitialized = true;
	}

	/// <summary>
	/// The logout button label depends on the guest state at first init. Since this runs only once,
	/// onHiveLogin relabels the button itself after a guest logs in.
	/// </summary>
	private void initTabAccount() {

		if (_taInitialized) {
			return;
		}
		
		TorchStringTable ts = TorchStringTable.Instance;
		UIUtility.SetTextWithIconOnLeft(_taLogOutButton.spriteText, 
		    Hive.Instance.GuestLogin ? ts.GetString("login") : ts.GetString("setting_ta_logout"));
		UIUtility.SetTextWithIconOnLeft(_taHiveButton.spriteText, ts.GetString("setting_ta_hive"));
		_taGameVersion.Text = string.Format(ts.GetString("setting_ta_version_f"), JDConfig.GameVersion);
		// Appends the server name in parentheses. For example, if the formatted line is "Version
		// 1.0" and ServerName is "S1", the text becomes "Version 1.0 (S1)".
		_taGameVersion.Text += string.Format(" ({0})", PridaRix.JDGameData.ServerName);		
		if (ts.GetLangId() == Lang.ko_KR)
		{
			_taKoreaGroup.SetActive(true);
			_taOtherCountriesGroup.SetActive(false);
		}
		else
		{
			_taKoreaGroup.SetActive(false);
			_taOtherCountriesGroup.SetActive(true);
		}
		_taInitialized = true;
	}
	
	/// <summary>
	/// The object is activated in both branches. Opening clears all change flags, so they
	/// accumulate across tab switches until the next close. Closing leaves the object active and
	/// only moves it to the far end of the UI stack.
	/// </summary>
	private void show(bool v) {
		gameObject.SetActive(true);
		
		if (v)	{
			_hasChanges = false;
			_hasPushChange = false;
			_hasLangChange = false;
			_hasChatChange = false;
			_hasGameInviteChange = false;
			_lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
			_lastNotiChat = PridaRix.JDGameData.Settings_ShowChat;
			_lastGameInvite = PridaRix.JDGameData.Settings_GameInvite;
			// Forced on for as long as the dialog is open; show(false) restores the recorded
			// value.
			JDConfig.Instance.IsStopPlaying = true;
			
			refreshTab();
		}
		else {
			JDConfig.Instance.IsStopPlaying = _lastIsStopPlaying;
			UIStackManager.Instance.MakeFarthest(gameObject);
		}
	}
	
	/// <summary>
	/// Works like a radio group. The selected tab's button is disabled and the others enabled, and
	/// only the selected content is active. The chosen tab is then lazily initialized and its
	/// groups redrawn from stored values. Drawing the General tab also closes the language panel.
	/// </summary>
	private void refreshTab() {
		UIUtility.SetButtonEnabled(_tabGeneralButton, (_currTab != TabType.TAB_GENERAL));
		_tabGeneralContent.SetActive(_currTab == TabType.TAB_GENERAL);
		
		UIUtility.SetButtonEnabled(_tabChattingButton, (_currTab != TabType.TAB_CHATTING));
		_tabChattingContent.SetActive(_currTab == TabType.TAB_CHATTING);
		
		UIUtility.SetButtonEnabled(_tabAccountButton, (_currTab != TabType.TAB_ACCOUNT));
		_tabAccountContent.SetActive(_currTab == TabType.TAB_ACCOUNT);
		
		switch (_currTab) {
		case TabType.TAB_GENERAL:
			initTabGeneral();
			refreshGraphicsGroup();
			refreshBGMGroup();
			refreshSFXGroup();
			refreshLangGroup();
			closeLangPanel();
			break;
		case TabType.TAB_CHATTING:
			initTabChatting();
			refreshPushGroup();
			refreshChatGroup();
			refreshFilterGroup();
			break;
		default:
			initTabAccount();

			break;
		}
	}
	
	/// <summary>
	/// The early return avoids a redundant redraw, which would close an open language panel.
	/// </summary>
	private void onGeneralTab() {
		if (_currTab == TabType.TAB_GENERAL) {
			return;
		}
		_currTab = TabType.TAB_GENERAL;
		refreshTab();
	}
	
	/// <summary>
	/// Selects the chatting tab.
	/// </summary>
	private void onNoticeTab() {
		if (_currTab == TabType.TAB_CHATTING) {
			return;
		}
		_currTab = TabType.TAB_CHATTING;
		refreshTab();
	}
	
	private void onAccountTab() {
		if (_currTab == TabType.TAB_ACCOUNT) {
			return;
		}
		_currTab = TabType.TAB_ACCOUNT;
		refreshTab();
	}
	
	/// <summary>
	/// The button for the stored quality is disabled and the rest enabled. For example, Medium
	/// disables only the mid button. Only button states are set here; the quality itself is not
	/// applied.
	/// </summary>
	private void refreshGraphicsGroup() {
		TorchQualitySetting.Quality	s = PridaRix.JDGameData.Settings_GraphicQuality;
		
		UIUtility.SetButtonEnabled(_tgGraphicsLowButton, (s != TorchQualitySetting.Quality.Low));
		UIUtility.SetButtonEnabled(_tgGraphicsMidButton, (s != TorchQualitySetting.Quality.Medium));
		UIUtility.SetButtonEnabled(_tgGraphicsHighButton, (s != TorchQualitySetting.Quality.High));
		UIUtility.SetButtonEnabled(_tgGraphicsVHighButton, (s != TorchQualitySetting.Quality.VeryHigh));
	}
	
	/// <summary>
	/// The four graphics handlers store the level, mark a change and redraw. Saving waits for
	/// onClose's flush.
	/// </summary>
	private void onTGGLowButton() {
		PridaRix.JDGameData.Settings_GraphicQuality = TorchQualitySetting.Quality.Low;
		_hasChanges = true;
		refreshGraphicsGroup();
	}
	
	private void onTGGMidButton() {
		
		PridaRix.JDGameData.Settings_GraphicQuality = TorchQualitySetting.Quality.Medium;
		_hasChanges = true;
		refreshGraphicsGroup();
	}
	
	private void onTGGHighButton() {
		PridaRix.JDGameData.Settings_GraphicQuality = TorchQualitySetting.Quality.High;
		_hasChanges = true;
		refreshGraphicsGroup();
	}
	
	private void onTGGVeryHighButton() {
		
		PridaRix.JDGameData.Settings_GraphicQuality = TorchQualitySetting.Quality.VeryHigh;
		_hasChanges = true;
		refreshGraphicsGroup();
	}

	private void onGameCenterButton() {
		SocialManager.Instance.ShowAchivementsUIWithAuthentication ();
	}

	private void onPlayGamesButton() {
		SocialManager.Instance.ShowAchivementsUIWithAuthentication ();
	}

	/// <summary>
	/// Besides the button states, this pushes the stored volume to AudioManager, so a change is
	/// audible at once. It is also reapplied whenever the General tab is drawn. The buttons map Low
	/// to off, Mid to 25%, High to 50% and VHigh to 100%.
	/// </summary>
	private void refreshBGMGroup() {
		AudioManager.VolumeType	s = PridaRix.JDGameData.Settings_BgSound;
		
		UIUtility.SetButtonEnabled(_tgBGMLowButton, (s != AudioManager.VolumeType.TYPE_OFF));
		UIUtility.SetButtonEnabled(_tgBGMMidButton, (s != AudioManager.VolumeType.TYPE_25P));
		UIUtility.SetButtonEnabled(_tgBGMHighButton, (s != AudioManager.VolumeType.TYPE_50P));
		UIUtility.SetButtonEnabled(_tgBGMVHighButton, (s != AudioManager.VolumeType.TYPE_100P));
		AudioManager.Instance.SetBGSoundVolume(s);
	}
	
	private void onTGBLowButton() {
		PridaRix.JDGameData.Settings_BgSound = AudioManager.VolumeType.TYPE_OFF;
		_hasChanges = true;
		refreshBGMGroup();
	}
	
	private void onTGBMidButton() {
		
		PridaRix.JDGameData.Settings_BgSound = AudioManager.VolumeType.TYPE_25P;
		_hasChanges = true;
		refreshBGMGroup();
	}
	
	private void onTGBHighButton() {
		PridaRix.JDGameData.Settings_BgSound = AudioManager.VolumeType.TYPE_50P;
		_hasChanges = true;
		refreshBGMGroup();
	}
	
	private void onTGBVeryHighButton() {
		
		PridaRix.JDGameData.Settings_BgSound = AudioManager.VolumeType.TYPE_100P;
		_hasChanges = true;
		refreshBGMGroup();
	}
	
	/// <summary>
	/// Same pattern as the background-music group, but for the effect volume, applied through
	/// Set3DSoundVolume.
	/// </summary>
	private void refreshSFXGroup() {
		AudioManager.VolumeType	s = PridaRix.JDGameData.Settings_EffectSound;
		
		UIUtility.SetButtonEnabled(_tgSFXLowButton, (s != AudioManager.VolumeType.TYPE_OFF));
		UIUtility.SetButtonEnabled(_tgSFXMidButton, (s != AudioManager.VolumeType.TYPE_25P));
		UIUtility.SetButtonEnabled(_tgSFXHighButton, (s != AudioManager.VolumeType.TYPE_50P));
		UIUtility.SetButtonEnabled(_tgSFXVHighButton, (s != AudioManager.VolumeType.TYPE_100P));
		AudioManager.Instance.Set3DSoundVolume(s);
	}
	
	private void onTGSLowButton() {
		PridaRix.JDGameData.Settings_EffectSound = AudioManager.VolumeType.TYPE_OFF;
		_hasChanges = true;
		refreshSFXGroup();
	}
	
	private void onTGSMidButton() {
		
		PridaRix.JDGameData.Settings_EffectSound = AudioManager.VolumeType.TYPE_25P;
		_hasChanges = true;
		refreshSFXGroup();
	}
	
	private void onTGSHighButton() {
		PridaRix.JDGameData.Settings_EffectSound = AudioManager.VolumeType.TYPE_50P;
		_hasChanges = true;
		refreshSFXGroup();
	}
	
	private void onTGSVeryHighButton() {
		
		PridaRix.JDGameData.Settings_EffectSound = AudioManager.VolumeType.TYPE_100P;
		_hasChanges = true;
		refreshSFXGroup();
	}
	
	/// <summary>
	/// Opens a fixed license page in the external browser.
	/// </summary>
	private void onTGOSButton() {
		Application.OpenURL("http://publisher.example/license/apache/");
	}
	
	private void onTGCreditsButton() {
		StaffController.ShowStaff();
	}

	/// <summary>
	/// Three on/off pairs mirror PushNoti, PushLocal and PushRemote; in each pair, the button for
	/// the current state is disabled. The night pair is drawn only under ko_KR, and its title is
	/// hidden when remote push is off. This method never re-shows the title; the On handlers do
	/// that.
	/// </summary>
	private void refreshPushGroup() {
		bool	onOff = PridaRix.JDGameData.Settings_PushNoti;
		
		UIUtility.SetButtonEnabled(_tgPushOffButton, (onOff != false));
		UIUtility.SetButtonEnabled(_tgPushOnButton, (onOff != true));
		
		onOff = PridaRix.JDGameData.Settings_PushLocal;
		UIUtility.SetButtonEnabled(_tgGameOffButton, (onOff != false));
		UIUtility.SetButtonEnabled(_tgGameOnButton, (onOff != true));
		
		onOff = PridaRix.JDGameData.Settings_PushRemote;
		UIUtility.SetButtonEnabled(_tgNotiOffButton, (onOff != false));
		UIUtility.SetButtonEnabled(_tgNotiOnButton, (onOff != true));

        if (TorchStringTable.Instance.GetLangId() == Lang.ko_KR)
        {
            onOff = PridaRix.JDGameData.Settings_PushNight;
            UIUtility.SetButtonEnabled(_tgNightOffButton, (onOff != false));
            UIUtility.SetButtonEnabled(_tgNightOnButton, (onOff != true));
            if (!PridaRix.JDGameData.Settings_PushRemote)
            {
                _tgPushNightTitle.gameObject.SetActive(false);
            }
        }
	}
	
	/// <summary>
	/// Clears the master, game and remote flags. Under ko_KR it also clears night push and shows a
	/// toast formatted with today's year, month and day.
	/// </summary>
	private void onPushAllOffButton() {
		PridaRix.JDGameData.Settings_PushNoti = false;
		_hasChanges = true;
		_hasPushChange = true;
		
		PridaRix.JDGameData.Settings_PushLocal = false;
		PridaRix.JDGameData.Settings_PushRemote = false;
        if (TorchStringTable.Instance.GetLangId() == Lang.ko_KR)
        {
            PridaRix.JDGameData.Settings_PushNight = false;
            Hive.Instance.SetToastText(string.Format(TorchStringTable.Instance.GetString("push_noti_toast_off"), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
        }
		refreshPushGroup();
	}
	
	/// <summary>
	/// Sets the master, game and remote flags but leaves night push as it was. Under ko_KR the
	/// night row is shown again.
	/// </summary>
	private void onPushAllOnButton() {
		PridaRix.JDGameData.Settings_PushNoti = true;
		_hasChanges = true;
		_hasPushChange = true;
		
		PridaRix.JDGameData.Settings_PushLocal = true;
		PridaRix.JDGameData.Settings_PushRemote = true;
        if (TorchStringTable.Instance.GetLangId() == Lang.ko_KR)
        {
            Hive.Instance.SetToastText(string.Format(TorchStringTable.Instance.GetString("push_noti_toast_on"), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
            _tgPushNightTitle.SetActive(true);
        }
		refreshPushGroup();
	}
	
	/// <summary>
	/// Changes only PushLocal; the master PushNoti flag is not recalculated from the individual
	/// flags.
	/// </summary>
	private void onPushGameOffButton() {
		PridaRix.JDGameData.Settings_PushLocal = false;
		_hasChanges = true;
		_hasPushChange = true;
		refreshPushGroup();
	}
	
	private void onPushGameOnButton() {
		PridaRix.JDGameData.Settings_PushLocal = true;
		_hasChanges = true;
		_hasPushChange = true;
		refreshPushGroup();
	}
	
	/// <summary>
	/// Under ko_KR, turning remote push off also clears night push and hides its row, matching
	/// refreshPushGroup's rule that night depends on remote.
	/// </summary>
	private void onPushNotiOffButton() {
		PridaRix.JDGameData.Settings_PushRemote = false;
		_hasChanges = true;
		_hasPushChange = true;

        if (TorchStringTable.Instance.GetLangId() == Lang.ko_KR)
        {
            PridaRix.JDGameData.Settings_PushNight = false;
            Hive.Instance.SetToastText(string.Format(TorchStringTable.Instance.GetString("push_noti_toast_off"), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
            _tgPushNightTitle.SetActive(false);
        }
		refreshPushGroup();
	}
	
	/// <summary>
	/// Redraws before re-showing the night row, so refreshPushGroup sees remote on and leaves the
	/// row alone. The night value itself is not restored.
	/// </summary>
	private void onPushNotiOnButton() {
		PridaRix.JDGameData.Settings_PushRemote = true;
		_hasChanges = true;
		_hasPushChange = true;
		refreshPushGroup();
        if (TorchStringTable.Instance.GetLangId() == Lang.ko_KR)
        {
            Hive.Instance.SetToastText(string.Format(TorchStringTable.Instance.GetString("push_noti_toast_on"), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
            _tgPushNightTitle.SetActive(true);
        }
	}
	
	/// <summary>
	/// The night handlers change only PushNight. Their toasts appear under ko_KR, which is the only
	/// language in which the row is visible.
	/// </summary>
	private void onPushNightOffButton() {
		PridaRix.JDGameData.Settings_PushNight = false;
		_hasChanges = true;
		_hasPushChange = true;
		refreshPushGroup();
        if (TorchStringTable.Instance.GetLangId() == Lang.ko_KR)
        {
            Hive.Instance.SetToastText(string.Format(TorchStringTable.Instance.GetString("push_noti_night_toast_off"), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
        }
	}
	
	private void onPushNightOnButton() {
		PridaRix.JDGameData.Settings_PushNight = true;
		_hasChanges = true;
		_hasPushChange = true;
		refreshPushGroup();
        if (TorchStringTable.Instance.GetLangId() == Lang.ko_KR)
        {
            Hive.Instance.SetToastText(string.Format(TorchStringTable.Instance.GetString("push_noti_night_toast_on"), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
        }
	}

	/// <summary>
	/// Only hides the language title; the selector's label is set in initTabGeneral.
	/// </summary>
	private void refreshLangGroup() {
		_tgLangTitle.SetActive(false);
	}

	/// <summary>
	/// Toggles the panel. Opening it registers a global touch listener so that a press elsewhere
	/// closes the panel; closeLangPanel removes that listener.
	/// </summary>
	private void onTGLButton() {
		if (_tgLangPanel.activeSelf) {
			closeLangPanel();
		} else {
			UIManager.instance.AddMouseTouchPtrListener(onLangButtonInput);
			_tgLangPanel.SetActive(true);
		}
	}
	
	/// <summary>
	/// Registered on each in-range language button and acts on TAP only. The setting is written
	/// only when it differs from the stored one. The string table language is not switched here;
	/// onClose compares the two and shows a notice.
	/// </summary>
	void onLangButtonsInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {
			return;
		}
		
		foreach (LangInfo li in _tgLangButtons) {
			if (ptr.targetObj.gameObject == li.LangButton.gameObject) {
				if (PridaRix.JDGameData.Settings_Lang != (int)li.LangID) {
					PridaRix.JDGameData.Settings_Lang = (int)li.LangID;
					_hasLangChange = true;
					refreshLangGroup();
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// A global press listener. Presses with no target, on the selector, or on a language button
	/// leave the panel open, and the selector's own handler does the toggling. Any other press
	/// closes the panel.
	/// </summary>
	void onLangButtonInput(POINTER_INFO ptr) {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			if (ptr.targetObj == null || ptr.targetObj.gameObject == _tgLangButton.gameObject) {
				return;
			}
			
			foreach (LangInfo li in _tgLangButtons) {
				if (ptr.targetObj.gameObject == li.LangButton.gameObject) {
					return;
				}
			}
			closeLangPanel();
		}
	}
	
	/// <summary>
	/// The check for a missing UIManager matters because this also runs from OnDestroy.
	/// </summary>
	void closeLangPanel() {
		UIManager	uiManager = UIManager.instance;
		
		if (uiManager != null) {
			uiManager.RemoveMouseTouchPtrListener(onLangButtonInput);
		}
		_tgLangPanel.SetActive(false);
	}
	
	/// <summary>
	/// The button for the current chat state is disabled and the other enabled.
	/// </summary>
	private void refreshChatGroup() {
		bool	onOff = PridaRix.JDGameData.Settings_ShowChat;
		
		UIUtility.SetButtonEnabled(_tcChatOffButton, (onOff != false));
		UIUtility.SetButtonEnabled(_tcChatOnButton, (onOff != true));
	}
	
	/// <summary>
	/// _hasChatChange routes the next close through processSaveSettings, so the server confirms the
	/// value before anything else is saved.
	/// </summary>
	private void onTCCOffButton() {
		PridaRix.JDGameData.Settings_ShowChat = false;
		_hasChanges = true;
		_hasChatChange = true;
		refreshChatGroup();
	}
	
	private void onTCCOnButton() {
		PridaRix.JDGameData.Settings_ShowChat = true;
		_hasChanges = true;
		_hasChatChange = true;
		refreshChatGroup();
	}

	private void refreshConsoleGroup() {
		_tcConsoleOnButton.gameObject.SetActive(false);
		_tcConsoleOffButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Mirrors Settings_GameInvite on the filter button pair.
	/// </summary>
	private void refreshFilterGroup() {
		bool	onOff = PridaRix.JDGameData.Settings_GameInvite;
		
		UIUtility.SetButtonEnabled(_tcFilterOffButton, (onOff != false));
		UIUtility.SetButtonEnabled(_tcFilterOnButton, (onOff != true));
	}
	
	/// <summary>
	/// _hasGameInviteChange makes onClose send the online state once and then clear the flag.
	/// </summary>
	private void onTCFOffButton() {
		PridaRix.JDGameData.Settings_GameInvite = false;
		_hasChanges = true;
		_hasGameInviteChange = true;
		refreshFilterGroup();
	}
	
	private void onTCFOnButton() {
		PridaRix.JDGameData.Settings_GameInvite = true;
		_hasChanges = true;
		_hasGameInviteChange = true;
		refreshFilterGroup();
	}

	/// <summary>
	/// Closes the network connection gracefully before opening the character scene for all classes.
	/// </summary>
	private void onTAChangeCharButton() {
		Network.Instance.GracefulClose();
		SceneManager.Instance.OpenCharScene(TorchItemDef.CharClass.All);
	}
	/// <summary>
	/// A guest goes through Login, which continues in onHiveLogin. Others go through Logout, and
	/// the spinner is shown only when Logout returns true; onHiveLogout hides it.
	/// </summary>
	private void onTALogoutButton() {
		if (Hive.Instance.GuestLogin) {
			Hive.Instance.Login(false, onHiveLogin);
		} else if (Hive.Instance.Logout(onHiveLogout)) {
			TorchSpinner.Instance.ShowSpinner(true);
		}
	}

	private void onTAChangeServerButton() {
		ServerChangeDialogController.ShowSelectServer();
	}
	
	/// <summary>
	/// On success it shows a notice, relabels the logout button (initTabAccount will not run
	/// again), then requests the SNS user to get the new ID. On failure it logs and shows an error
	/// with the code and message.
	/// </summary>
	private void onHiveLogin(C2SModule.Error error) {
		Debug.Log("onHiveLogin - setting dialog");
		if (error == null) {
			DialogBackground.ShowOKDialog(
				"notice", "hive_data_transferred");
			_taLogOutButton.Text
				= TorchStringTable.Instance.GetString("setting_ta_logout");
			Hive.Instance.SnsUser(onHiveGetUserId, false);
		} else {
			Hive.Log("SettingDialog.onHiveLogin", error);
			DialogBackground.ShowOKDialog(
				"error", "hive_login_failed",
				error.code, error.message);
		}
	}
	/// <summary>
	/// On success it rewrites the account line in HIVE ID form and then reports the ID to the
	/// server. On failure it only logs.
	/// </summary>
	private void onHiveGetUserId(C2SModule.Error error) {
		Debug.Log("onHiveGetUserId");
		if (error == null) {
            _taAccountInfo.Text =
                string.Format("HIVE ID: {0}\nCS CODE: {1}",
                Hive.Instance.userId, 
				Hive.Instance.vid);
			StartCoroutine(processSetHiveUserId());
		} else {
			Hive.Log("onHiveGetUserId", error);
		}
	}
	/// <summary>
	/// _inTransaction is cleared as soon as the reply arrives, so every exit path below leaves it
	/// reset. Results are only logged. A user error code with an OK reply, a timeout or a socket
	/// error ends early; any other transport code reaches the deserialize step like OK.
	/// </summary>
	private System.Collections.IEnumerator processSetHiveUserId() {
		if (_inTransaction) {
			yield break;
		}
		_inTransaction = true;
		
		// ask server
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext	rpc = new RPCContext();
		yield return StartCoroutine(
            Network.Instance.RPC_HiveGuestToIdReq(rpc, Hive.Instance.userId, string.Empty));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0) {
				Debug.Log(string.Format("[SetHiveUserId] error = {0}", ((ErrorCode)rpc._userErrorCode)));
				yield break;
			}
			break;
		case RPCContext.RPCError.TIMEOUT:
		case RPCContext.RPCError.SOCKET_ERROR:
			Debug.Log(string.Format("[SetHiveUserId] rpc error = {0}", rpc._errorCode));
			yield break;
		}
		// succeeded
		HiveGuestToIdAns	ans = Network.Instance.Deserialize<HiveGuestToIdAns>(rpc._ans);
		if (ans.errorCode != ErrorCode.ERR_NO_ERROR) {
			Debug.Log(string.Format("[SetHiveUserId] error = {0}", ans.errorCode));
			yield break;
		}
		Debug.Log(string.Format("[SetHiveUserId] ok - userId {0}", Hive.Instance.userId));
		yield break;
	}
	/// <summary>
	/// Hides the spinner shown by onTALogoutButton. Success goes to the logo scene; failure is only
	/// logged, and the dialog stays as it is.
	/// </summary>
	private void onHiveLogout(C2SModule.Error error) {
		TorchSpinner.Instance.ShowSpinner(false);
		Debug.Log("onHiveLogout");
		if (error == null) {
			SceneManager.GoToLogo();
		} else {
			Hive.Log("onHiveLogout", error);
		}
	}
    /// <summary>
    /// Opens the Hive page.
    /// </summary>
    private void onTAHIVEButton()
    {
        Hive.Instance.ShowHive();
    }
    /// <summary>
    /// Opens the Hive inquiry page.
    /// </summary>
    private void onTAAskButton()
    {
        Hive.Instance.ShowAsk();
    }
    private void onTATermsButton()
    {
        Hive.Instance.ShowTerms();
    }
    private void onTAPrivacyButton()
    {
        Hive.Instance.ShowTerms();
    }
    /// <summary>
    /// Picks a community page by the string table's language, with the first value as the default
    /// for any language not listed.
    /// </summary>
    private void onTabCommunity()
    {
        string GV_RL_KO = "https://forum.example/forums/forumdisplay.php?783-Darkness-Reborn";
        switch (TorchStringTable.Instance.GetLangId())
        {
            case Lang.ko_KR:
                {
                    GV_RL_KO = "https://cafe.community.example/kr";
                    break;
                }
            case Lang.ja_JP:
                {
                    GV_RL_KO = "http://blog.community.example/archives/13842550.html";
                    break;
                }
            case Lang.zh_CN:
                {
                    GV_RL_KO = "https://social-cn.community.example/official";
                    break;
                }
            case Lang.zh_TW:
                {
                    GV_RL_KO = "https://social-tw.community.example/official";
                    break;
                }
        }
        Application.OpenURL(GV_RL_KO);
    }
	
	/// <summary>
	/// Runs in two phases. With a chat change pending, the whole close is deferred to
	/// processSaveSettings, which calls this again after clearing the flag on success. On failure
	/// the dialog stays open. Otherwise the online state is sent, settings are flushed, and the
	/// push state goes to Hive before show(false) and the default callback.
	/// </summary>
	private void onClose(DialogBackground db) {
		if (_hasChatChange) {
			StartCoroutine(processSaveSettings(db));
		} else {
			if (_hasGameInviteChange) {
				CommClient.Instance.SendSetOnlineStateReq();
				_hasGameInviteChange = false;
			}
			
			if (_hasChanges || _hasLangChange) {
				PridaRix.JDGameData.FlushSettings();
			}

			if (_hasPushChange) {
				Hive.Instance.SetPushState(PridaRix.JDGameData.Settings_PushRemote, PridaRix.JDGameData.Settings_PushNight, true);
				if ( PridaRix.JDGameData.Settings_PushLocal == false )
				{
					// Reached only when game push is off after a push change.
					Hive.Instance.UnregisterPush( 1 );
				}
			}
			
			show(false);
			if (db != null) {
				DialogBackground.DEFAULT_CALLBACK(db);
			}
            
            
			// Compares the stored language with the active one. For example, opening in ko_KR,
			// picking ja_JP and then ko_KR again leaves _hasLangChange true but the values equal,
			// so no notice is shown.
			if (_hasLangChange && PridaRix.JDGameData.Settings_Lang != (int)TorchStringTable.Instance.GetLangId()) {
				DialogBackground.ShowOKDialog("notice", "setting_lang_changed");
			}

		}
	}
	
	/// <summary>
	/// Sends the chosen chat state. On OK it stores the server's returned value, which may differ
	/// from the request, and re-enters onClose. On any other code it reports the error, restores
	/// the chat and invite values recorded on open, and redraws. _hasChanges and
	/// _hasGameInviteChange stay set, so a later close still flushes the settings and sends the
	/// online state.
	/// </summary>
	private System.Collections.IEnumerator processSaveSettings(DialogBackground db) {
		TorchSpinner.Instance.ShowSpinner(true);
		
		RPCContext	rpc = new RPCContext();
		yield return StartCoroutine(CommClient.Instance.RPC_SwitchChatReq(rpc, PridaRix.JDGameData.Settings_ShowChat));
		
		TorchSpinner.Instance.ShowSpinner(false);
		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			SwitchChatAns	ans = CommClient.Instance.Deserialize<SwitchChatAns>(rpc._ans);
			
			PridaRix.JDGameData.Settings_ShowChat = ans.onOff;
			_hasChatChange = false;
			onClose(db);
			yield break;
		}
		ErrorDialog.CheckDefaultError(rpc._errorCode);
		PridaRix.JDGameData.Settings_ShowChat = _lastNotiChat;
		PridaRix.JDGameData.Settings_GameInvite = _lastGameInvite;
		_hasChatChange = false;
		
		refreshChatGroup();
		refreshFilterGroup();
		yield break;
	}
	
	/// <summary>
	/// Reuses the object tagged UISTACK_SETTING, taking it out of the stack, or else instantiates
	/// it from the cached prefab. It wraps the object in a 582 by 450 square background with one
	/// close button. The callback runs onClose and then adds the object back under the same tag, so
	/// the next call finds it. show(true) runs last, recording the open-time values.
	/// </summary>
	public static void ShowSetting() {
		UIStackManager	uim = UIStackManager.Instance;
		
		if (uim != null) {
			GameObject	settingObj = uim.ObjectByTag("UISTACK_SETTING");
			TorchStringTable	ts = TorchStringTable.Instance;
			
			if (settingObj == null) {
				settingObj = uim.InstantiateWithCachedPrefab("Dialog_Setting");
			} else {
				uim.RemoveByObject(settingObj);
			}
			SettingDialogController	settingCtrl = settingObj.GetComponent < SettingDialogController >();
			
			DialogBackgroundSquare	d = DialogBackgroundSquare.Create();
			
			d._TitleText.Text = ts.GetString("setting_title");
			d._ContentText.Text = string.Empty;
			d._ContentRoot = settingObj;
			d._ContentWidth = 582.0f;
			d._ContentHeight = 450.0f;
			d._tabReady = true;
			d._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(
					ts.GetString("setting_close"), "DIALOG_BACKGROUND_BACK", true, 0.0f)
			};
			d._Callback = sdb => {
				settingCtrl.onClose(sdb);
				uim.AddFarthest("UISTACK_SETTING", settingObj, 0);
			};
			d.Apply();
			d.Show (false);
			settingCtrl.show(true);			
			
		}
	}
}
