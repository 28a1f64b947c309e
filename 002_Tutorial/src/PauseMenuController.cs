/*
 * Handles the back button and pause requests during play, and shows speech-bubble help. OnPause
 * opens the pause dialog for the current game mode, but only outside a loading page, cut-scene
 * view or menu phase. Info finds the pause menu under the UI root and shows the help bubbles.
 * Those bubbles slow time and lock input until the next tap.
 */
using UnityEngine;
using PridaRix;

public class PauseMenuController : UIStackContent {

	public SpeechBubbleDialogController[] _speechDialogs;
	
	void Awake()
	{

	}

	public override bool OnUIStackManagerBack()
	{
		// In the intro, it returns false without opening any pause dialog.
		if(JDConfig.Instance.IsIntro())
			return false;

		OnPause();

		return true;
	}
	
	public void OnPause()
	{
		if(null != TorchLoadingManager.Instance.GetCurrLoadingPage())
			return;
		
		// A UI camera mask equal to the cut-scene mask means a cut scene is showing, so no pause
		// opens.
		if(UIManager.instance.uiCameras[0].camera.cullingMask == TorchCharacterController.uiCutSceneLayerMask)
			return;
		
		JDConfig jdConfig = JDConfig.Instance;
		
		if(!jdConfig.MenuPhase)
		{
			// Modes are checked in order and the first match wins; if no mode matches, nothing
			// opens.
			if(jdConfig.IsSingleNormal())
				GameSingleResurrectDialogController.ShowPause();
			else if (jdConfig.IsCrack())
				GameCrackResurrectDialogController.ShowPause();
			else if (jdConfig.IsDailyDungeon())
				GameDailyDungeonResurrectDialogController.ShowPause();
			else if(jdConfig.IsLabyrinthOrTowerRoom())
				GameLabyrinthResurrectDialogController.ShowPause();
			else if (jdConfig.IsPVP())
				GameDeathResurrectDialogController.ShowPause();
			else if (jdConfig.IsBossRaid())
				GameBossResurrectDialogController.ShowPause();
		}
	}

	void showInfo()
	{
		foreach (SpeechBubbleDialogController dialog in _speechDialogs)
		{
			dialog.Show();
		}
		// Time is slowed to 0.001 rather than stopped while the bubbles show; onScreenTouch
		// restores a scale of 1.
		Time.timeScale = 0.001f;
		UIManager.instance.AddMouseTouchPtrListener(onScreenTouch);
		UIManager.instance.LockInput();
	}

	void onScreenTouch(POINTER_INFO ptr)
	{
		// Only a tap closes the bubbles; other pointer events leave them on screen.
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
			return;

		foreach (SpeechBubbleDialogController dialog in _speechDialogs)
		{
			dialog.Hide();
		}

		Time.timeScale = 1f;
		UIManager.instance.RemoveMouseTouchPtrListener(onScreenTouch);
		UIManager.instance.UnlockInput();
	}

	void OnTestKillAll()
	{
	}

	public static void Info()
	{
		UIRootController rootController = UIRootController.Instance;
		if( null != rootController )
		{
			// Looks only for a direct child named "UI_PauseMenu"; if there is no UI root or no
			// such child, nothing happens.
			Transform transform = rootController.transform.FindChild("UI_PauseMenu");
			if( null != transform )
			{
				PauseMenuController controller = transform.GetComponent<PauseMenuController>();

				controller.showInfo();
			}
		}
	}
}
