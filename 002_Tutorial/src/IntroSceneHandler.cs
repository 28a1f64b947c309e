/*
 * Runs the tutorial intro level as UI stack content. It marks the intro as played, waits for the
 * main camera, the level handler and the local player, starts a follow camera, attaches the
 * caption overlay to the first UI camera and adds intro clips to the player. A joystick tutorial
 * shows speech bubbles if the player has not used the joystick within _tutorialWaitTime.
 * OnTriggered runs the cut-scene: it fades through the overlay, swaps backgrounds, applies
 * boss-stage light and fog, moves the player, then starts the intro dragon's next phase and the
 * post narration. Back input opens a quit dialog that slows time until it is answered.
 */
using UnityEngine;
using System;
using System.Collections;


public class IntroSceneHandler : UIStackContent {

	/// <summary>
	/// Instantiated in Start under the UI camera; the cut-scene drives its IntroScenarioHandler for
	/// fades and narration.
	/// </summary>
	public Transform 	_introScenarioPrefab;
	private Transform	_introScenarioInst;
	/// <summary>
	/// First UI camera; the joystick tutorial polls its culling mask.
	/// </summary>
	private Camera		_uiCamera;

	// pc intro animation
	public AnimationClip[]	_introClipList;

    // boss fight scene
    public IsometricCameraController.CameraData_FollowMaxCam _introCinematic;
    /// <summary>
    /// Seconds between moving the player to the boss and the dragon's phase change; zero or less
    /// skips the wait.
    /// </summary>
    public float        _bossFightDuration;
    public Transform	_introStartPos;	
	public GameObject	_introBg1;	
	public GameObject	_introBg2;
	/// <summary>
	/// Seconds between the background swap and placing the player at _bossMeetPcPos.
	/// </summary>
	public float 		_introBg2CutSceneDuration;
	public Transform	_bossMeetPcPos;
    public Color		_bossStageFogClr = Color.black;
    public float		_bossStageFogStart = 300f;
    public float		_bossStageFogEnd = 500f;
	public Color		_bossStageAmbientColor = Color.black;
	public Color		_bossStageLowEndAmbientColor = Color.black;
    public Color		_bossStageCharLightColor = Color.black;
    public float		_bossStageCharLightIntensity = 1f;
    public Vector3		_bossStageCharLightEulerRot = Vector3.up;
    public Transform	_debrisEffect;
	public Color		_ambientClr = Color.black;
	public SpeechBubbleDialogController[] _tutorialBubbles;
	/// <summary>
	/// Seconds the player has to use the joystick before the tutorial bubbles appear.
	/// </summary>
	public float		_tutorialWaitTime = 5.0f;
	
	/// <summary>
	/// Open quit dialog; while it is non-null, showQuitDialog opens no second one.
	/// </summary>
	private DialogBackground _db;

	private void Awake () {
		Resources.UnloadUnusedAssets();
		GC.Collect();

		if (null != _introBg1) {
			_introBg1.SetActive(true);
		}

		if (null != _introBg2) {
			_introBg2.SetActive(false);
		}

		// Sets the ambient colour for the first background before Start runs.
		RenderSettings.ambientLight = _ambientClr;
	}

	private void OnDestroy() {
	}

	/// <summary>
	/// Start runs as a coroutine, so its waits span frames without blocking other scripts.
	/// </summary>
	private IEnumerator Start () {

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// The played flag is written and flushed before any waiting, so it is saved even if the
		// intro is left early.
		PridaRix.JDGameData.IntroPlayed = true;
		PridaRix.JDGameData.FlushSettings();

		// Polled every frame because the steps below use both the main camera and the level
		// handler.
		while ( (null == Camera.main) || (null == ProtoLevelSceneHandler.Instance) ) {
			yield return null;
		}

		// The loading page stays up until the level's intro settings have been applied.
		yield return StartCoroutine( ProtoLevelSceneHandler.Instance.Process_ApplyIntroSetting() );

		GameObject loadingPage = TorchLoadingManager.Instance.GetCurrLoadingPage();
		if ( null != loadingPage ) {
			LoadingController loadingController = loadingPage.GetComponent<LoadingController>();
			if ( null != loadingController ) {
				loadingController.HideLoadingPage();
			}
		}

		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		if ( null != camController ) {
			// The camera follows the start point rather than the player's position.
			_introCinematic._baseObj = _introStartPos;
			_introCinematic._overridePCPos = false;
			camController.ChangeCamMode_FollowMaxCam( _introCinematic, 10 );
		}

		// instantiate scenario		
		// overlay canvas
		if (null != UIManager.instance) {	
			_uiCamera = UIManager.instance.uiCameras[0].camera; 
			_introScenarioInst = Instantiate(_introScenarioPrefab, Vector3.zero, Quaternion.identity) as Transform;
			_introScenarioInst.parent = _uiCamera.transform;
			// Keeps the prefab's own offset, now relative to the UI camera.
			_introScenarioInst.localPosition = _introScenarioPrefab.localPosition;
			_introScenarioInst.localRotation = Quaternion.identity;
			EZScreenPlacement placement = _introScenarioInst.GetComponentInChildren<EZScreenPlacement>();
			if (null != placement) {
				// Placement is recomputed against the UI camera so the overlay sits correctly on
				// screen.
				placement.RenderCamera = _uiCamera;
				placement.PositionOnScreen();
			}
		}

		// pc animation
		while ( null == ObjectManager.Instance.GetLocalPC() ) {
			// Waits for the local player object to spawn.
			yield return null;
		}

		// setup animation clip
		TorchPCLocalController localPcController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		foreach (AnimationClip introClip in _introClipList) {
			// Each clip is registered under its own name so it can be played by that name.
			localPcController.GetComponent<Animation>().AddClip(introClip, introClip.name);
		}
		localPcController.enabled = true;

		if ( null != _debrisEffect ) {
			_debrisEffect.GetComponent<FollowParent>()._parent = localPcController.transform;
		}

		StartCoroutine( process_JoystickTutorial() );
	}

	/// <summary>
	/// Only taps and presses count; the first one hides every bubble and removes this listener,
	/// which works with a new delegate because delegates compare equal by target and method.
	/// </summary>
	private void onScreenTouch(POINTER_INFO ptr) {

		if ( (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) && (ptr.evt != POINTER_INFO.INPUT_EVENT.PRESS) ) {
			return;
		}

		foreach (SpeechBubbleDialogController controller in _tutorialBubbles) {
			controller.Hide();
		}

		UIManager.instance.RemoveMouseTouchPtrListener(new UIManager.PointerInfoDelegate( onScreenTouch) );
	}

	private IEnumerator process_JoystickTutorial() {

		// wait until ui camera is turned on
		while ( (_uiCamera.cullingMask & TorchCharacterController.uiLayerMask) == 0 ) {
			yield return new WaitForSeconds(0.1f);
		}

		TorchPCLocalController localPcController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();

		float	accumTime = 0;
		// If the joystick is used within the wait time, the tutorial ends without showing
		// anything.
		while ( accumTime < _tutorialWaitTime ) {

			if (localPcController.IsJoystickEnabled) {
				yield break;
			}

			yield return null;
			accumTime += Time.deltaTime;
		}

		// The listener is added before the bubbles appear, so the first touch can hide them.
		UIManager.instance.AddMouseTouchPtrListener( new UIManager.PointerInfoDelegate( onScreenTouch ) );

		foreach (SpeechBubbleDialogController controller in _tutorialBubbles) {
			controller.Show();
		}		
		
		// The joystick is forced to a fixed spot and kept visible to show the player where it is.
		localPcController.ForceJoystickToPos(200, 200);
		localPcController._alwaysJoystickShown = true;

		GameObject joystickObj = localPcController.JoystickObj;
		joystickObj.gameObject.SetActive(true);
		// Checked each frame; once the joystick is in use, the forced visibility is released.
		while ( true ) {
			yield return null;

			if (localPcController.IsJoystickEnabled) {
				localPcController._alwaysJoystickShown = false;
				break;
			}
		}
		yield break;
	}
	
	
	public void OnTriggered (object triggerObject) {
		StartCoroutine("Process_CutSceneFade");
	}

	private IEnumerator Process_CutSceneFade () {
		float fadeDuration = 1.0f;
		// The whole cut-scene depends on this handler; without it nothing below runs.
		IntroScenarioHandler scenarioHandler = _introScenarioInst.GetComponent(typeof(IntroScenarioHandler)) as IntroScenarioHandler;
		if (null != scenarioHandler) {
			scenarioHandler.FadeOut(fadeDuration);
			// Waits for the full fade-out so the background swap happens behind an opaque overlay.
			yield return new WaitForSeconds(fadeDuration);
			if (null != _introBg1) {
				_introBg1.SetActiveRecursively(false);
			}
			if (null != _introBg2) {
				_introBg2.SetActiveRecursively(true);				
			}

			TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
			if (null != localPCController) {
				localPCController.ResetJoystickState();
				localPCController.ResetSkillBtnState();

				// Resets joystick and skill-button input and changes the rim light before the boss
				// stage.
				localPCController.SetRimLightConfig( Color.black, 10.0f, 0);
			}

			scenarioHandler.FadeIn(fadeDuration);

			// Only the first child light not named BgDir_Light gets the boss-stage settings; the
			// loop stops there.
			Light[] dirLights = Camera.main.GetComponentsInChildren<Light>();
			foreach (Light dirLight in dirLights) {
				if (dirLight.transform.name != "BgDir_Light") {
					dirLight.color = _bossStageCharLightColor;
					dirLight.intensity = _bossStageCharLightIntensity;
					dirLight.transform.localEulerAngles = _bossStageCharLightEulerRot;
					break;
				}
			}
			// Low quality uses its own ambient colour.
			bool isLowEnd = (TorchQualitySetting.Quality.Low == TorchQualitySetting.Instance.GetCurrSetting()) ? true : false;
			RenderSettings.ambientLight = isLowEnd ? _bossStageLowEndAmbientColor : _bossStageAmbientColor;
			RenderSettings.fogColor = _bossStageFogClr;
			RenderSettings.fogStartDistance = _bossStageFogStart;
			RenderSettings.fogEndDistance = _bossStageFogEnd;

			yield return new WaitForSeconds(_introBg2CutSceneDuration);
			if (null != localPCController) {
				localPCController.SetPositionForcely(_bossMeetPcPos.position, true, false);
				localPCController.transform.rotation = _bossMeetPcPos.rotation;
				// After the move, the level's rim light settings are applied to the player.
				localPCController.ApplyLevelRimSetting(ProtoLevelSceneHandler.Instance._lightSetting);
			}

			if (_bossFightDuration > 0) { 
				yield return new WaitForSeconds(_bossFightDuration);
			}

			if (null != localPCController) {
				localPCController.SetRimLightConfig( Color.black, 10.0f, 0);
			}

			// Finds the first object in the table with a mob of the intro dragon race, moves it to
			// phase 2 and starts the post narration.
			foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable()) {
				Transform obj = entry.Value as Transform;
				if (null == obj) {
					continue;
				}

				TorchMobAIController mobController = obj.GetComponent<TorchMobAIController>();
				if ( (null != mobController) && (mobController.GetObjectType() == TorchRaceContext.eRaceID.e_IntroDoubleDragon) ) {
					mobController.StartPhaseTransit(2, -1);
					scenarioHandler.NarratePostScenario();
					break;
				}
			}
		}
	}
	
	void showQuitDialog() {
		if (_db != null) {
			return;
		}
		
		_db = DialogBackground.CreateClassicDialogBackground();
		
		
		_db._TitleText.Text = TorchStringTable.Instance.GetString("notice");
		_db._ContentText.Text = TorchStringTable.Instance.GetString("exit_game_confirm");
		string[] buttonTaglist = new string[] {"DIALOG_BACKGROUND_BACK", "DIALOG_BACKGROUND_YES"};
		string[] buttonNamelist = new string[] {TorchStringTable.Instance.GetString("cancel"), TorchStringTable.Instance.GetString("yes") };
		_db._ButtonInfos = new DialogBackground.ButtonInfo[2] {
			new DialogBackground.ButtonInfo(buttonNamelist[0], buttonTaglist[0], true),
			new DialogBackground.ButtonInfo(buttonNamelist[1], buttonTaglist[1], true)
		};		
		
		// _db is cleared before the default callback, so a later back press can open a new dialog;
		// Yes pauses audio and exits, any other result restores normal time.
		_db._Callback = 
				delegate ( DialogBackground db ) {
					string resultTag = db.Result;
					_db = null;
					DialogBackground.DEFAULT_CALLBACK(db);

					if (true == resultTag.Equals("DIALOG_BACKGROUND_YES")) {
						AudioManager.Instance.Pause();
						Hive.ExitGame();
					}
					else {
						Time.timeScale = 1f;
					}
				};	
		
		_db.Apply();
		_db.Show(false);
		// Time is slowed to almost nothing rather than 0 while the dialog is open.
		Time.timeScale = 0.001f;
	}
	
	/// <summary>
	/// Returns false, leaving back unhandled, when there is no camera controller or a cinematic is
	/// playing; otherwise it opens the quit dialog and returns true.
	/// </summary>
	public override bool OnUIStackManagerBack() {
		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		if ( (null == camController) || camController.IsInCinematicMode() ) {
			return false;
		}		

		showQuitDialog();
		return true;
	}
} // end of class
