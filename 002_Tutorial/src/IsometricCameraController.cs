/*
 * Drives the main game camera around a target Transform. By default it orbits at a spherical angle
 * and distance; on request it switches to scripted modes: baked animation camera paths, a blended
 * look-at on another object, a sinusoidal shake, an enemy-facing follow, and additive shake
 * layers. Public ChangeCamMode_* calls accept a mode only when its priority beats the current one.
 * They start named coroutines that animate shared state (current angle, distance, FOV, helper
 * Transforms and flags). LateUpdate then composes the final pose from that state every frame, and
 * SetDefaultCamMode returns everything to priority 0 when a mode ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class IsometricCameraController : MonoBehaviour
{
    /// <summary>
    /// Yaw, in degrees, of the orbit direction around the world Y axis; every orbit-based placement
    /// uses it.
    /// </summary>
    public float _sphericalFrontAngle = 45;
    /// <summary>
    /// Tilt from straight up used by the non-action view: 0 puts the camera directly above the
    /// focus point, 90 puts it level with it.
    /// </summary>
    public float _sphericalUpAngle = 45;
    /// <summary>
    /// Added to every target position to get the point the camera looks at.
    /// </summary>
    public Vector3 _cameraFocusOffset = Vector3.up;
    public float _minDistance = 1.5f;
    public float _maxDistance = 12;
	/// <summary>
	/// Orbit distance copied into _currDistance by the non-action view.
	/// </summary>
	public float _distance = 8;

    /// <summary>
    /// Per-character-class camera override read by Process_CombatAdaptiveCamera; the first entry
    /// whose class matches the target is used.
    /// </summary>
    [System.Serializable]
    public class CharCombatCameraSetting
    {
        public TorchRaceContext.eRaceID _charClass;
		[HideInInspector]
		public bool _revertToDefault = false;
        public float _sphericalUpAngle = 56;
        public float _camDist = 12;
        public float _camFOV = 50;
    }

    /// <summary>
    /// Live orbit tilt and distance that UpdateCameraPos reads; ChangeCameraView and the combat
    /// coroutine write them.
    /// </summary>
    private float _currSphericalUpAngle = 45;
    private float _currDistance = 15;
    /// <summary>
    /// Playback speed for the additive max-cam clip, and the divisor of its wait time.
    /// </summary>
    private float _currentCamAnimSpeed = 1;
    
    /// <summary>
    /// Full circle in radians, used to turn normalized time into sine phase for the oscillation
    /// shake.
    /// </summary>
    private const float PIx2 = Mathf.PI * 2;
    
    /// <summary>
    /// The followed object. LateUpdate does nothing while it is unset, and most coroutines read its
    /// position without a null check.
    /// </summary>
    private Transform _target;

    private float _scrollMoveAmount;

    private float _lastf0f1Dist;

    [System.Serializable]
    public enum CameraEasingType
    {
        CamEasing_Linear = 0,
        CamEasing_QuadraticInOut,
    }

    [System.Serializable]
    public enum CameraMode
    {
        CamMode_Default = 0,
        CamMode_Follow_MaxCam,
        CamMode_Add_MaxCam,
        CamMode_LookAt,
        CamMode_Add_Oscillation,
        CamMode_FacingEnemy_Always,
    }

    public CameraMode _currentCamMode = CameraMode.CamMode_Default;

    // Max cam related members
    [System.Serializable]
    public class CameraData_FollowMaxCam
    {
        [HideInInspector]
        public Transform _baseObj;
        public AnimationClip _camAnim;
		[HideInInspector]
		public float _camAnimPlaySpeed = 0f;
        public string _customPCAnimName;
		[HideInInspector]
		public bool _applyPCVillageIdle = false;
		[HideInInspector]
		public bool _camAnimClampForever = false;

        /// <summary>
        /// Picks the branch in Process_CamMode_FollowMaxCam: true cuts with a screen overlay, false
        /// eases the camera in and out.
        /// </summary>
        public bool _isUsingOverlayBlend = false;
		[HideInInspector]
		public bool _doNotApplyScreenOverlay = false;

		[HideInInspector]
		public bool _overridePCPos = true;

        public bool _hideInGameUI = false;
		[HideInInspector]
		public bool _applyCamDataAdditive = false;
        public CameraEasingType _camEasingType = CameraEasingType.CamEasing_Linear;
		public float _easingInOutDuration = 0.3f;
        public ScreenOverlay.OverlayBlendMode _blendMode = ScreenOverlay.OverlayBlendMode.AlphaBlend;
        public float _cameraFOV = 45;
    }
    /// <summary>
    /// True while the local player character is moved to the path's placement point; it also marks
    /// that the player's scale must be restored.
    /// </summary>
    public bool _isOverridingPCPos = false;
    private bool _isPlayingCustomPcAnim = false;
    /// <summary>
    /// True while an iTween path shake is applying _camPathObj_iTweenPath's offset; it is set only
    /// after the shake's delay.
    /// </summary>
    private bool _isAdditiveiTweenPath = false;
    /// <summary>
    /// Marks an additive max-cam shake started by AddCamShake_MaxCam, which layers on top of
    /// another mode and leaves that mode in place when it ends.
    /// </summary>
    private bool _isAdditiveMaxCam = false;

    /// <summary>
    /// Animated helper objects: the animation clips move them, and LateUpdate reads their local or
    /// world pose as offsets.
    /// </summary>
    public Transform _camPathObj_MaxCamera;
    public Transform _camPathObj_MaxAdditiveCamera;
    public Transform _camPathObj_iTweenPath;

    /// <summary>
    /// Child of the max-cam rig that carries the camera pose; its position is treated as an offset
    /// in the base object's frame.
    /// </summary>
    public Transform _camPath_CameraMoveObj;
    /// <summary>
    /// Child of the max-cam rig that marks where the player character is placed, in the same
    /// base-relative frame.
    /// </summary>
    public Transform _camPath_PCPlaceObj;
    public Transform _camPath_MaxCam_FadeInOutOverlayObj;
    public Transform _camPath_MaxAdditiveCam_FadeInOutOverlayObj;


    /// <summary>
    /// Anchor of the current max-cam path, taken from CameraData_FollowMaxCam._baseObj.
    /// </summary>
    private Transform _camPathBaseObj;

    // LookAt related spec
    private bool _applyFollowMaxCamData_Additive = false;
    private Transform _lookAtTarget;
    private float _lookAtTargetDist;
    private float _lookAtTargetUpAngle;
    /// <summary>
    /// Set by StopCamMode_LookAt to let Process_CamMode_LookAt leave its hold phase and blend back.
    /// </summary>
    private bool _blendOutLookAtTarget = false;
    private bool _facelookAtTargetFront = false;
    /// <summary>
    /// When true, the player layer is removed from Camera.main's culling mask for the look-at shot.
    /// </summary>
    private bool _isCullingPCLayerMask = false;

    private Transform _facingEnemyTarget;
    /// <summary>
    /// Y component swapped into the target-to-enemy direction. Because the camera is placed
    /// opposite that direction, a positive value lowers the camera.
    /// </summary>
    public float _facingTargetHeightOffset;

    /// <summary>
    /// Priority of the active mode. A request is accepted only when its priority is strictly
    /// higher, and SetDefaultCamMode resets it to 0. Example: during LookAt (5), an oscillation (2)
    /// is ignored but FollowMaxCam (8) takes over.
    /// </summary>
    private int _camModePriority = 0;

	/// <summary>
	/// While true, EZAnimation tweens own the camera transform and LateUpdate's max-cam branch
	/// leaves it alone.
	/// </summary>
	private bool _isEasingCamera = false;

    private bool _isOscillation = false;

    protected AdditiveiTweenContext _addiTweenCtx = new AdditiveiTweenContext();

    /// <summary>
    /// Parameters of the sine shake. The shake runs in `step` stages, each with a larger amplitude
    /// and frequency.
    /// </summary>
    private class CameraData_Oscillation
    {
        public Vector3 mag;
        public float oscillations;
        public float duration;
        public float delay;
        public int step;
    }
    private CameraData_Oscillation _camDataOscillation = new CameraData_Oscillation();
    private Vector3 _oscillationMag = Vector3.zero;
    /// <summary>
    /// A negative value means no blend-out has been requested; StopCamMode_Oscillation sets it to a
    /// positive duration to end the shake smoothly.
    /// </summary>
    private float _oscillationBlendOutTime = -1;
    private float _oscillationBlendOutNumber = 3;

    /// <summary>
    /// Parameters copied by AddCamShake_iTweenPath and read by Process_AddShake_iTweenPath when it
    /// starts.
    /// </summary>
    public class AdditiveiTweenContext
    {
        public string pathName;
        public float duration;
        public float delay;
    }

	/// <summary>
	/// Player scale captured before a max-cam shot, written back when that shot ends or is reset.
	/// </summary>
	private Vector3 _originalPCScale = Vector3.one;

    /// <summary>
    /// UI sprites this class switched off for a cinematic, kept so that exactly those sprites are
    /// turned back on later.
    /// </summary>
    private List<SpriteRoot> _disabledUIList = new List<SpriteRoot>();

    /// <summary>
    /// Initializes the UI root controller on the first UI camera, then applies the stored
    /// action-camera setting.
    /// </summary>
    public void SetGameCamera()
    {
        Transform uiCamTransform = UIManager.instance.uiCameras[0].camera.transform;
        UIRootController uiController = uiCamTransform.GetComponent<UIRootController>();
        if (null != uiController)
        {
            uiController.Initialize();
        }

        ChangeCameraView(PridaRix.JDGameData.Settings_ActionCamera);

    }

    /// <summary>
    /// Sets the target first because ChangeCameraView(false) only starts the combat-adaptive blend
    /// when a target exists.
    /// </summary>
    public void SetGameCameraInEditorView(Transform lookAtTarget)
    {

        SetTarget(lookAtTarget);
        
        ChangeCameraView(false);
    }

    /// <summary>
    /// The action camera uses a fixed tilt of 57 and distance of 12 and starts no adaptive blend.
    /// The default view copies the inspector values and then starts the per-class blend from them,
    /// if the level config has settings.
    /// </summary>
    public void ChangeCameraView(bool isActionCamera = false)
    {

        if (isActionCamera)
        {
            _currSphericalUpAngle = 57;
            _currDistance = 12; 
        }
        else
        {
            _currSphericalUpAngle = _sphericalUpAngle;
            _currDistance = _distance;

            if (null != _target && null != ProtoLevelSceneHandler.Instance)
            {
                TorchLevelConfig levelConfig = ProtoLevelSceneHandler.Instance._levelConfig;
                if (null != levelConfig && null != levelConfig._charCombatCamSettings)
                {
                    // Coroutines are started by name so they can be stopped by the same string; a
                    // StopCoroutine(string) call reaches only coroutines started that way.
                    StopCoroutine("Process_CombatAdaptiveCamera");
                    StartCoroutine("Process_CombatAdaptiveCamera", levelConfig._charCombatCamSettings);
                }
            }
        }
    }

    /// <summary>
    /// Ignored during FollowMaxCam or LookAt shots, so a class change cannot pull the camera out of
    /// a cinematic.
    /// </summary>
    public void ChangeCombatAdaptiveSetting(CharCombatCameraSetting[] charCombatCamSettings)
    {
        if (IsInCinematicMode())
        {
            return;
        }

        StopCoroutine("Process_CombatAdaptiveCamera");
        StartCoroutine("Process_CombatAdaptiveCamera", charCombatCamSettings);
    }

    /// <summary>
    /// Blends tilt, distance and FOV over 1.2 seconds from their current values to the matching
    /// class setting, or to the level defaults when _revertToDefault is set. It exits without
    /// changes on null settings, no target, no character controller, or no matching entry.
    /// </summary>
    private IEnumerator Process_CombatAdaptiveCamera(CharCombatCameraSetting[] charCombatCamSettings)
    {
        if (null == charCombatCamSettings)
        {
            yield break;
        }

        // Fallbacks used only when no level config exists: the current FOV, a tilt of 45 and a
        // distance of 15.
        float defaultFOV = Camera.main.fieldOfView;
        float defaultSphericalAngle = 45;
        float defaultDist = 15;


        if (null != ProtoLevelSceneHandler.Instance)
        {
            TorchLevelConfig levelConfig = ProtoLevelSceneHandler.Instance._levelConfig;
            if (null != levelConfig)
            {
                defaultFOV = levelConfig._cameraFOV;
                defaultSphericalAngle = levelConfig._sphericalUpAngle;
                defaultDist = levelConfig._cameraDist;
            }
        }

        if(_target == null)
        {
            yield break;
        }

        TorchCharacterController targetController = _target.GetComponent<TorchCharacterController>();
        if (null == targetController)
        {
            yield break;
        }

        CharCombatCameraSetting currCombatCamSetting = null;
        foreach (CharCombatCameraSetting camSetting in charCombatCamSettings)
        {
            // A Warrior entry also matches a Kunoichi target, and the first match in array order
            // wins. So a Warrior entry listed before a Kunoichi entry is used for Kunoichi.
            if (camSetting._charClass == targetController._objectType ||
                (camSetting._charClass == TorchRaceContext.eRaceID.e_Warrior && 
                targetController._objectType == TorchRaceContext.eRaceID.e_Kunoichi))
            {
                currCombatCamSetting = camSetting;
                break;
            }
        }

        if (currCombatCamSetting == null)
        {
            yield break;
        }

        // The start values are captured once so that each frame lerps from a fixed origin instead
        // of compounding.
        float currSphericalUpAngle = _currSphericalUpAngle;
        float currDistance = _currDistance;
        float currFOV = Camera.main.fieldOfView;

        float animTime = 1.2f;
        float accumTime = 0;

        while (accumTime < animTime)
        {
            // Example: after 0.6 seconds the ratio is 0.5, so a tilt moving from 45 to 56 reads
            // 50.5.
            float ratio = accumTime / animTime;

            if (currCombatCamSetting._revertToDefault)
            {
                _currSphericalUpAngle = Mathf.Lerp(currSphericalUpAngle, defaultSphericalAngle, ratio);
                _currDistance = Mathf.Lerp(currDistance, defaultDist, ratio);
                Camera.main.fieldOfView = Mathf.Lerp(currFOV, defaultFOV, ratio);
            }

            else
            {
                _currSphericalUpAngle = Mathf.Lerp(currSphericalUpAngle, currCombatCamSetting._sphericalUpAngle, ratio);
                _currDistance = Mathf.Lerp(currDistance, currCombatCamSetting._camDist, ratio);
                Camera.main.fieldOfView = Mathf.Lerp(currFOV, currCombatCamSetting._camFOV, ratio);
            }

            yield return null;
            accumTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Stores the target and snaps the camera to its orbit pose at once; the target must not be
    /// null.
    /// </summary>
    public void SetTarget(Transform lookAtTarget)
    {
        _target = lookAtTarget;

        UpdateCameraPos(_target.position);
    }

    public void ModifyCameraFrontAngleRespectToTarget(float newFrontAngle)
    {
    }

    /// <summary>
    /// Undoes what a max-cam shot changed: the player's scale (only when its position was
    /// overridden), the hidden sprites and their colliders, and the UI root's hidden elements.
    /// Destroyed sprites in the list are skipped.
    /// </summary>
    public void ResetFollowMaxCamState()
    {
		if (_isOverridingPCPos)
		{
			ObjectManager.Instance.GetLocalPC().localScale = _originalPCScale;
		}

        foreach (SpriteRoot sprite in _disabledUIList)
        {
            if (null == sprite)
            {
                continue;
            }
            sprite.enabled = true;

            Collider spriteCollider = sprite.transform.GetComponent<Collider>();
            if (null != spriteCollider)
            {
                spriteCollider.enabled = true;
            }
        }
        _disabledUIList.Clear();

        UIRootController.Instance.ShowHiddenUI();
    }

    /// <summary>
    /// Bypasses the priority check and forces priority 6. It cancels adaptive, additive, max-cam
    /// and oscillation coroutines first, so no leftover flag keeps adding offsets. The LookAt
    /// coroutine is not stopped here.
    /// </summary>
    public void ChangeCamMode_FacingEnemy_Always(Transform target, float targetViewOffset = 0f)
    {
        StopCoroutine("Process_CombatAdaptiveCamera");

        StopCoroutine("Process_CamMode_AddMaxCam");
        StopCoroutine("Process_AddShake_iTweenPath");
        _isAdditiveiTweenPath = false;
        _isAdditiveMaxCam = false;

        StopCoroutine("Process_CamMode_FollowMaxCam");
        StopCoroutine("Process_CamMode_Oscillation");

        ResetFollowMaxCamState();

        _facingEnemyTarget = target;
        _facingTargetHeightOffset = targetViewOffset;
        _camModePriority = 6;

        _currentCamMode = CameraMode.CamMode_FacingEnemy_Always;
    }

    /// <summary>
    /// Frames destTarget from lookAtDist along a direction tilted by lookUpAngle. With
    /// faceTargetFront it uses the target's own yaw, otherwise the shared orbit yaw. The blend in
    /// and out each take interpDuration seconds.
    /// </summary>
    public void ChangeCamMode_LookAt(Transform destTarget, 
            float lookAtDist, float lookUpAngle, float interpDuration, 
            bool faceTargetFront = false,
            bool cullingPC = false,
            int priority = 5)
    {
        if (priority <= _camModePriority)
        {
            return;
        }

        StopCoroutine("Process_CombatAdaptiveCamera");
        StopCoroutine("Process_CamMode_Oscillation");

        _camModePriority = priority;
        _currentCamMode = CameraMode.CamMode_LookAt;
        _lookAtTarget = destTarget;
        _lookAtTargetDist = lookAtDist;
        _lookAtTargetUpAngle = lookUpAngle;
        _blendOutLookAtTarget = false;
        _isOverridingPCPos = false;
        _facelookAtTargetFront = faceTargetFront;
        _isCullingPCLayerMask = cullingPC;

        StopCoroutine("Process_CamMode_LookAt");
        StartCoroutine("Process_CamMode_LookAt", interpDuration);
    }

    /// <summary>
    /// The culling mask is restored before the mode check, so the player layer becomes visible
    /// again even if the look-at already ended. With blend-out the coroutine finishes the
    /// transition; without it the camera snaps back to the orbit at once.
    /// </summary>
    public void StopCamMode_LookAt(bool applyBlendOut = true)
    {
        if (_isCullingPCLayerMask)
        {
            Camera.main.cullingMask |= TorchCharacterController.charPCLayerMask;
        }

        if (_currentCamMode != CameraMode.CamMode_LookAt)
        {
            return;
        }

        RevertFOV();

        if (applyBlendOut)
        {
            _blendOutLookAtTarget = true;
        }
        else
        {
            StopCoroutine("Process_CamMode_LookAt");

            UpdateCameraPos(_target.position);

            SetDefaultCamMode();
        }
    }

    /// <summary>
    /// Runs in three phases: it blends from the orbit pose to the look-at pose, holds on the
    /// look-at target until a blend-out is requested, and then blends back. If the look-at target
    /// is destroyed, it skips the hold phase.
    /// </summary>
    private IEnumerator Process_CamMode_LookAt(float interpDuration)
    {
        float accumTime = 0;
        float ratio = 0;

        int pcLayerMask = TorchCharacterController.charPCLayerMask;
        if (_isCullingPCLayerMask)
        {
            Camera.main.cullingMask &= ~pcLayerMask;
        }

        Vector3 lookAtTargetFocusPos = _lookAtTarget.position + _cameraFocusOffset;
        Vector3 targetFocusPos = _target.position + _cameraFocusOffset;

        // Both directions are computed once at the start, so yaw or tilt changes made during the
        // shot do not affect it.
        Vector3 lookCamDir = Quaternion.Euler(0, _facelookAtTargetFront ? _lookAtTarget.eulerAngles.y : _sphericalFrontAngle, 0) * Quaternion.Euler(_lookAtTargetUpAngle, 0, 0) * Vector3.up;
        Vector3 camDir = Quaternion.Euler(0, _sphericalFrontAngle, 0) * Quaternion.Euler(_currSphericalUpAngle, 0, 0) * Vector3.up;
        while (accumTime <= interpDuration && null != _lookAtTarget)
        {
            ratio = accumTime / interpDuration;

            lookAtTargetFocusPos = _lookAtTarget.position + _cameraFocusOffset;
            targetFocusPos = _target.position + _cameraFocusOffset;

            // Camera position and look point are lerped separately, so the view turns smoothly
            // while it travels.
            transform.position = Vector3.Lerp(targetFocusPos + _currDistance * camDir, lookAtTargetFocusPos + _lookAtTargetDist * lookCamDir, ratio);
            transform.LookAt(Vector3.Lerp(targetFocusPos, lookAtTargetFocusPos, ratio));


            yield return null;
            accumTime += Time.deltaTime;
        }

        if (null != _lookAtTarget)
        {
            while (!_blendOutLookAtTarget && null != _lookAtTarget)
            {
                lookAtTargetFocusPos = _lookAtTarget.position + _cameraFocusOffset;

                transform.position = lookAtTargetFocusPos + _lookAtTargetDist * lookCamDir;
                transform.LookAt(lookAtTargetFocusPos);

                yield return null;
            }
        }


        // The blend-out reuses the focus positions last captured, so the target's position at the
        // start of the blend-out is the end point, even if it moves.
        accumTime = 0;
        while (accumTime <= interpDuration)
        {
            ratio = accumTime / interpDuration;

            transform.position = Vector3.Lerp(lookAtTargetFocusPos + _lookAtTargetDist * lookCamDir, targetFocusPos + _currDistance * camDir, ratio);
            transform.LookAt(Vector3.Lerp(lookAtTargetFocusPos, targetFocusPos, ratio));

            yield return null;
            accumTime += Time.deltaTime;
        }

        if (_isCullingPCLayerMask)
        {
            Camera.main.cullingMask |= pcLayerMask;
        }

        SetDefaultCamMode();
    }

    /// <summary>
    /// Rotating Vector3.up by the tilt about X and then by the yaw about Y gives the orbit
    /// direction. Example: tilt 45, yaw 45 gives (0.5, 0.707, 0.5); at distance 8 the camera sits
    /// at target + (0,1,0) + (4, 5.66, 4) and looks at target + (0,1,0).
    /// </summary>
    private void UpdateCameraPos(Vector3 targetPos)
    {
        Vector3 camDir = Quaternion.Euler(0, _sphericalFrontAngle, 0) * Quaternion.Euler(_currSphericalUpAngle, 0, 0) * Vector3.up;

        transform.position = targetPos + _cameraFocusOffset + _currDistance * camDir;
        transform.LookAt(targetPos + _cameraFocusOffset);
    }

    /// <summary>
    /// Starts in the default orbit mode with priority 0.
    /// </summary>
    void Awake()
    {
        SetDefaultCamMode();
    }

    /// <summary>
    /// Clears the mode, priority, player override and blend-out flag. It is the common exit of
    /// every mode coroutine.
    /// </summary>
    public void SetDefaultCamMode()
    {
        _currentCamMode = CameraMode.CamMode_Default;
        _camModePriority = 0;
        _isOverridingPCPos = false;
        _blendOutLookAtTarget = false;
    }

    /// <summary>
    /// Accepted only when priority beats the current one. The shake stays the active mode until its
    /// coroutine ends.
    /// </summary>
    public void ChangeCamMode_Oscillation(Vector3 mag, float oscillations, float duration, float delay, int step, int priority = 2)
    {
        if (priority <= _camModePriority)
        {
            return;
        }

        _camModePriority = priority;

        _currentCamMode = CameraMode.CamMode_Add_Oscillation;

        _isOverridingPCPos = false;

        _camDataOscillation.mag = mag;
        _camDataOscillation.oscillations = oscillations;
        _camDataOscillation.duration = duration;
        _camDataOscillation.delay = delay;
        _camDataOscillation.step = step;

        StopCoroutine("Process_CamMode_Oscillation");
        StartCoroutine("Process_CamMode_Oscillation");
    }

    /// <summary>
    /// Only takes effect once the shake is running: the coroutine resets the blend-out time to -1
    /// after its delay, so a stop requested during the delay is discarded. A value of 0 ends every
    /// stage at once without a blend-out.
    /// </summary>
    public void StopCamMode_Oscillation(float blendOutOscillation, float blendOutTime)
    {
        _oscillationBlendOutNumber = blendOutOscillation;
        _oscillationBlendOutTime = blendOutTime;
    }

    /// <summary>
    /// Re-centres on the orbit pose each frame and adds a sine offset. Example: step 4, duration 2,
    /// oscillations 8, mag (0,1,0) gives 0.5-second stages with amplitudes 0.25, 0.5, 0.75 and 1.
    /// At 0.25 seconds in stage 1 the phase is sin(π/2), giving an offset of +0.25 on Y.
    /// </summary>
    private IEnumerator Process_CamMode_Oscillation()
    {
        if (_camDataOscillation.delay > 0)
        {
            yield return new WaitForSeconds(_camDataOscillation.delay);
        }

        _isOscillation = true;

        _oscillationBlendOutTime = -1;

        float factor = 1;
        Vector3 pos = Vector3.zero;
        float reciprocal = 1 / (float)_camDataOscillation.step;

        Vector3 stepVec = reciprocal * _camDataOscillation.mag;
        float stepDuration = reciprocal * (float)_camDataOscillation.duration;
        float stepOscillation = reciprocal * (float)_camDataOscillation.oscillations;

        float accumTime = 0;
        int i = 1;
        for (i = 1; i <= _camDataOscillation.step; ++i)
        {
            float currStep = i;
            Vector3 currStepVec = currStep * stepVec;
            // A stage ends when its time slice is used up or a blend-out is requested; accumTime
            // carries over between stages.
            while (accumTime < currStep * stepDuration && _oscillationBlendOutTime < 0)
            {
                factor = Mathf.Sin(accumTime / _camDataOscillation.duration * PIx2 * currStep * stepOscillation);
 
                UpdateCameraPos(_target.position);

                transform.position = transform.position + factor * currStepVec;

                yield return null;
                accumTime += Time.deltaTime;
            }

            if (_oscillationBlendOutTime > 0)
            {
                break;
            }
        }

        if (_oscillationBlendOutTime > 0)
        {
            accumTime = 0;

            // Starting strength scales with the stage reached. Example: breaking in stage 2 of 4
            // gives 0.9; with a 0.5-second blend-out the amplitude starts at 0.45 × mag and falls
            // linearly to 0.
            float originalRatio = 1.8f * ((float)i / (float)_camDataOscillation.step);

            while (accumTime < _oscillationBlendOutTime)
            {
                float timeRatio = (_oscillationBlendOutTime - accumTime);
                float lastRatio = originalRatio * timeRatio;
                factor = lastRatio * Mathf.Sin(accumTime / _oscillationBlendOutTime * PIx2 * _oscillationBlendOutNumber);

                UpdateCameraPos(_target.position);

                transform.position = transform.position + factor * _camDataOscillation.mag;

                yield return null;
                accumTime += Time.deltaTime;
            }
        }

        _oscillationBlendOutTime = -1;

        SetDefaultCamMode();
    }

    /// <summary>
    /// FollowMaxCam and LookAt count as cinematic; combat-adaptive changes are refused while either
    /// is active.
    /// </summary>
    public bool IsInCinematicMode()
    {
        return _currentCamMode == CameraMode.CamMode_Follow_MaxCam || _currentCamMode == CameraMode.CamMode_LookAt;
    }

    /// <summary>
    /// Layers a vertical shake from a named iTween path over whatever mode is active. With
    /// overridePrevShake false it is ignored while a path shake is applying; during another shake's
    /// delay it still restarts it.
    /// </summary>
    public void AddCamShake_iTweenPath(string pathName, float duration = 0.5f, float delay = 0, bool overridePrevShake = true)
    {
        if (_isAdditiveiTweenPath && !overridePrevShake)
        {
            return;
        }

        _addiTweenCtx.pathName = pathName;
        _addiTweenCtx.duration = duration;
        _addiTweenCtx.delay = delay;

        StopCoroutine("Process_AddShake_iTweenPath");
        StartCoroutine("Process_AddShake_iTweenPath");
    }

    /// <summary>
    /// Resets Camera.main's FOV to the level config value; it does nothing when there is no scene
    /// handler or config.
    /// </summary>
    private void RevertFOV()
    {
        if (null != ProtoLevelSceneHandler.Instance)
        {
            TorchLevelConfig levelConfig = ProtoLevelSceneHandler.Instance._levelConfig;
            if (null != levelConfig)
            {
                Camera.main.fieldOfView = levelConfig._cameraFOV;
            }
        }
    }

    /// <summary>
    /// Ends a max-cam shot at once, restores UI, mode and FOV, stops the overlay, and shows a blink
    /// overlay when fadeOutTime is positive.
    /// </summary>
    public void StopCamMode_FollowMaxCam(float fadeOutTime = 0.01f)
    {
        StopCoroutine("Process_CamMode_FollowMaxCam");

        ResetFollowMaxCamState();

        SetDefaultCamMode();
        
        RevertFOV();

        ScreenOverlay screenOverlay = transform.GetComponent<ScreenOverlay>();
        if (null != screenOverlay)
        {
            screenOverlay.StopScreenOverlay();

            if (fadeOutTime > 0)
            {
                screenOverlay.DoBlinkOverlay(fadeOutTime);
            }
        }
    }

    /// <summary>
    /// Cancels every other camera coroutine and both additive flags before starting, so no earlier
    /// offset or mode outlives the shot.
    /// </summary>
    public void ChangeCamMode_FollowMaxCam(CameraData_FollowMaxCam camData, int priority = 8)
    {
        if (priority <= _camModePriority)
        {
            return;
        }

        StopCoroutine("Process_CombatAdaptiveCamera");


        StopCoroutine("Process_CamMode_AddMaxCam");
        StopCoroutine("Process_AddShake_iTweenPath");
        _isAdditiveiTweenPath = false;
        _isAdditiveMaxCam = false;

        StopCoroutine("Process_CamMode_FollowMaxCam");
        StopCoroutine("Process_CamMode_Oscillation");

        _camModePriority = priority;
        _currentCamMode = CameraMode.CamMode_Follow_MaxCam;
        _camPathBaseObj = camData._baseObj;
        _isOverridingPCPos = camData._overridePCPos;

        _isPlayingCustomPcAnim = false;

		_applyFollowMaxCamData_Additive = camData._applyCamDataAdditive;

        StartCoroutine("Process_CamMode_FollowMaxCam", camData);
    }

    /// <summary>
    /// Plays the baked camera clip and drives the camera through it. The overlay branch cuts in
    /// under a screen overlay and waits out the clip. The other branch eases the camera onto the
    /// clip's first pose with the clip frozen, plays it, then eases back to the pose it started
    /// from. Player pose, FOV and UI are restored at the end.
    /// </summary>
    private IEnumerator Process_CamMode_FollowMaxCam(CameraData_FollowMaxCam camData)
    {

        float defaultFOV = Camera.main.fieldOfView;

        Camera.main.fieldOfView = camData._cameraFOV;

        string animName = camData._camAnim.name;
        // Rewinds the clip and samples it so the helper objects hold the first frame before
        // anything reads their pose.
        _camPathObj_MaxCamera.GetComponent<Animation>()[animName].time = 0;
        _camPathObj_MaxCamera.GetComponent<Animation>()[animName].speed = camData._camAnimPlaySpeed > 0 ? camData._camAnimPlaySpeed : 1;

        _camPathObj_MaxCamera.GetComponent<Animation>().CrossFade(animName,
            0,
            PlayMode.StopAll);

        _camPathObj_MaxCamera.GetComponent<Animation>().Sample();

        Transform uiCamTransform = UIManager.instance.uiCameras[0].camera.transform;
        UIRootController uiController = uiCamTransform.GetComponent<UIRootController>();
        if (camData._hideInGameUI)
        {
            SpriteRoot[] spriteRoots = uiCamTransform.GetComponentsInChildren<SpriteRoot>();
            foreach (SpriteRoot sprite in spriteRoots)
            {
                // Sprites on the cut-scene layer stay visible; the rest are disabled along with
                // their colliders and recorded for restoring.
                if (sprite.gameObject.layer == TorchCharacterController.uiCutSceneLayer)
                {
                    continue;
                }

                _disabledUIList.Add(sprite);
                sprite.enabled = false;

                Collider spriteCollider = sprite.transform.GetComponent<Collider>();
                if (null != spriteCollider)
                {
                    spriteCollider.enabled = false;
                }
            }

            if (null != uiController)
            {
                uiController.HideAllUI();
            }
        }

        // The player's pose and scale are saved so they can be restored after the shot.
        Transform localPC = ObjectManager.Instance.GetLocalPC();
        Vector3 prevPCPos = localPC.position;
        Quaternion prevPCRot = localPC.rotation;
		_originalPCScale = localPC.localScale;

        if (_isOverridingPCPos)
        {
			if (!camData._applyCamDataAdditive)
			{
				localPC.localScale = Vector3.one;
			}
            TorchPCLocalController localPCController = localPC.GetComponent<TorchPCLocalController>();
            if (null != localPCController)
            {
                if (!string.IsNullOrEmpty(camData._customPCAnimName))
                {
                    _isPlayingCustomPcAnim = true;
                    localPCController.PlayCinematicAnim(camData._customPCAnimName, _camPathObj_MaxCamera.GetComponent<Animation>()[animName].speed, _camPathBaseObj.position, _camPathBaseObj.rotation);
                }
                else
                {
                    // The placement child's position is treated as an offset in the base object's
                    // frame; only the yaw of the combined rotation is kept, so the player stays
                    // upright.
                    localPCController.SetPositionForcely(_camPathBaseObj.position + _camPathBaseObj.rotation * _camPath_PCPlaceObj.position, true, camData._applyPCVillageIdle);

                    Quaternion newRot = _camPathBaseObj.rotation * _camPath_PCPlaceObj.localRotation;
                    localPC.rotation = Quaternion.Euler(0, newRot.eulerAngles.y, 0);
                }
            }
        }


        if (camData._isUsingOverlayBlend)
        {
            _isEasingCamera = false;

            // Wall-clock length is the clip length divided by playback speed. The overlay call is
            // given duration / Time.timeScale.
            float duration = camData._camAnimClampForever ? 10000 : camData._camAnim.length / _camPathObj_MaxCamera.GetComponent<Animation>()[animName].speed;

            ScreenOverlay overlay = transform.GetComponent<ScreenOverlay>();
            overlay.DoScreenOverlay(camData._blendMode, _camPath_MaxCam_FadeInOutOverlayObj, duration / Time.timeScale);

            // LateUpdate follows the animated rig during this wait because _isEasingCamera is
            // false.
            yield return new WaitForSeconds(duration);

            _camPathObj_MaxCamera.GetComponent<Animation>().Stop();

            Camera.main.fieldOfView = defaultFOV;


            if (_isOverridingPCPos)
            {
                localPC.position = prevPCPos;
                localPC.rotation = prevPCRot;
				localPC.localScale = _originalPCScale;
            }
        }

        else
        {
			_isEasingCamera = true;

            Vector3 startPos = transform.position;
            Vector3 startRotEuler = transform.rotation.eulerAngles;

			// Destination is the rig's camera pose in the base object's frame, which is the pose
			// LateUpdate would apply on the first frame.
			Vector3 destPos = _camPathBaseObj.position + _camPathBaseObj.rotation * _camPath_CameraMoveObj.position;
			Vector3 destRotEuler = (_camPathBaseObj.rotation * _camPath_CameraMoveObj.localRotation).eulerAngles;

			EZAnimation.Interpolator interpolater = (camData._camEasingType == CameraEasingType.CamEasing_QuadraticInOut) ?
				EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticInOut) : EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear);

			AnimatePosition.Do(transform.gameObject, EZAnimation.ANIM_MODE.To, destPos, interpolater, camData._easingInOutDuration);
			AnimateRotation.Do(transform.gameObject, EZAnimation.ANIM_MODE.To, destRotEuler, interpolater, camData._easingInOutDuration);


			// Freezing the clip keeps that destination still while the tweens run.
			_camPathObj_MaxCamera.GetComponent<Animation>()[animName].speed = 0;

			yield return new WaitForSeconds(camData._easingInOutDuration);

			_isEasingCamera = false;
			// After easing, the clip restarts from 0 at speed 1 and LateUpdate takes over the
			// transform.
			_camPathObj_MaxCamera.GetComponent<Animation>()[animName].speed = 1;
			_camPathObj_MaxCamera.GetComponent<Animation>()[animName].time = 0;
			_camPathObj_MaxCamera.GetComponent<Animation>().CrossFade(animName, 0, PlayMode.StopAll);

			if (camData._camAnimClampForever)
			{
				// The coroutine stays here until it is stopped by name, which keeps the max-cam
				// mode active.
				while (true)
				{
					yield return new WaitForSeconds(10);
				}
			}

            yield return new WaitForSeconds(camData._camAnim.length);

            _camPathObj_MaxCamera.GetComponent<Animation>().Stop();

            Camera.main.fieldOfView = defaultFOV;


            if (_isOverridingPCPos)
            {
                localPC.position = prevPCPos;
                localPC.rotation = prevPCRot;
				localPC.localScale = _originalPCScale;
            }

            // Eases back to the pose held before the shot, so a moved target is not followed
            // during this final tween.
            _isEasingCamera = true;

            AnimatePosition.Do(transform.gameObject, EZAnimation.ANIM_MODE.To, startPos, interpolater, camData._easingInOutDuration);
            AnimateRotation.Do(transform.gameObject, EZAnimation.ANIM_MODE.To, startRotEuler, interpolater, camData._easingInOutDuration);

            yield return new WaitForSeconds(camData._easingInOutDuration);

            _isEasingCamera = false;

        }

        if (camData._hideInGameUI)
        {
            foreach (SpriteRoot sprite in _disabledUIList)
            {
                if (null == sprite)
                {
                    continue;
                }
                sprite.enabled = true;

                Collider spriteCollider = sprite.transform.GetComponent<Collider>();
                if (null != spriteCollider)
                {
                    spriteCollider.enabled = true;
                }
            }

            if (null != uiController)
            {
                uiController.ShowHiddenUI();
            }
        }
        // The list is cleared on every exit path, even when no UI was hidden.
        _disabledUIList.Clear();


        SetDefaultCamMode();
    }

    /// <summary>
    /// Registers the clip on the additive rig under its own name the first time, then plays it as a
    /// layered shake without changing the current mode or priority.
    /// </summary>
    public void AddCamShake_MaxCam(AnimationClip animClip, float animSpeed)
    {
        if (null == _camPathObj_MaxAdditiveCamera.GetComponent<Animation>().GetClip(animClip.name))
        {
            _camPathObj_MaxAdditiveCamera.GetComponent<Animation>().AddClip(animClip, animClip.name);
        }

        _currentCamAnimSpeed = animSpeed;
        _isAdditiveMaxCam = true;

        StopCoroutine("Process_CamMode_AddMaxCam");
        StartCoroutine("Process_CamMode_AddMaxCam", animClip.name);
    }

    /// <summary>
    /// Makes the additive shake the active mode, re-centred on the orbit each frame. Because
    /// _isAdditiveMaxCam stays unset here, finishing the clip returns to the default mode.
    /// </summary>
    public void ChangeCamMode_AdditiveMaxCam(string camShakeName, float animSpeed, int priority = 1)
    {
        if (priority <= _camModePriority)
        {
            return;
        }

        _camModePriority = priority;
        _currentCamMode = CameraMode.CamMode_Add_MaxCam;
        _currentCamAnimSpeed = animSpeed;

        StopCoroutine("Process_CamMode_AddMaxCam");
        StartCoroutine("Process_CamMode_AddMaxCam", camShakeName);
    }

    /// <summary>
    /// Resets the rig's pose, plays the named clip at _currentCamAnimSpeed and waits its length
    /// divided by that speed. With no clip of that name it stops straight away.
    /// </summary>
    private IEnumerator Process_CamMode_AddMaxCam(string camShakeName)
    {
        _camPathObj_MaxAdditiveCamera.position = Vector3.zero;
        _camPathObj_MaxAdditiveCamera.rotation = Quaternion.identity;

        foreach (AnimationState camAnimState in _camPathObj_MaxAdditiveCamera.GetComponent<Animation>())
        {
            if (camAnimState.name == camShakeName)
            {
                camAnimState.time = 0;
                camAnimState.speed = _currentCamAnimSpeed;
                _camPathObj_MaxAdditiveCamera.GetComponent<Animation>().CrossFade(camShakeName, 0, PlayMode.StopAll);

                ScreenOverlay overlay = transform.GetComponent<ScreenOverlay>();
                overlay.DoScreenOverlay(ScreenOverlay.OverlayBlendMode.AddSub, _camPath_MaxAdditiveCam_FadeInOutOverlayObj, camAnimState.length);

                yield return new WaitForSeconds(camAnimState.length / _currentCamAnimSpeed);
                break;
            }
        }

        _camPathObj_MaxAdditiveCamera.GetComponent<Animation>().Stop();

        // A layered shake only clears its flag, while a mode-level shake hands control back to the
        // default mode.
        if (_isAdditiveMaxCam)
        {
            _isAdditiveMaxCam = false;
        }
        else
        {
            SetDefaultCamMode();
        }

    }

    /// <summary>
    /// Treats each path point's x as normalized time and y as an offset along the camera's up.
    /// Example: points (0,0), (0.5,1), (1,0) with duration 0.5; at 0.125 seconds the normalized
    /// time is 0.25, which is halfway through the first segment, giving an offset of 0.5 up.
    /// </summary>
    private IEnumerator Process_AddShake_iTweenPath()
    {

        Vector3[] camShakePaths = iTweenPath.GetPath(_addiTweenCtx.pathName);
        float accumTime = 0;

        if (_addiTweenCtx.delay > 0)
        {
            yield return new WaitForSeconds(_addiTweenCtx.delay);
        }

        _isAdditiveiTweenPath = true;
        while (accumTime < _addiTweenCtx.duration)
        {
            float normalizedTime = accumTime / _addiTweenCtx.duration;

            // Points must be in ascending x. When no segment contains the time, the previous
            // offset is kept.
            for (int i = 0; i < camShakePaths.Length - 1; ++i)
            {
                float startTime = camShakePaths[i].x;
                float endTime = camShakePaths[i + 1].x;
                float timeDuration = endTime - startTime;

                if (normalizedTime >= startTime && normalizedTime <= endTime)
                {
                    _camPathObj_iTweenPath.position = Mathf.Lerp(camShakePaths[i].y, camShakePaths[i + 1].y, (normalizedTime - startTime) / timeDuration) * transform.TransformDirection(Vector3.up);
                    break;
                }
            }

            yield return null;
            accumTime += Time.deltaTime;
        }

        _isAdditiveiTweenPath = false;

    }

    /// <summary>
    /// Runs after the coroutines that resume on yield null in the same frame, so it can add offsets
    /// on top of the positions they set without them accumulating.
    /// </summary>
    void LateUpdate()
    {

        if (!_target)
        {
            return;
        }

        // While play is stopped, only a non-easing max-cam shot keeps tracking its rig; every
        // other mode freezes.
        if (JDConfig.Instance.IsStopPlaying)
        {
            if (_currentCamMode == CameraMode.CamMode_Follow_MaxCam && !_isEasingCamera)
            {
                if (null != _camPathBaseObj && null != _camPath_CameraMoveObj)
                {
                    transform.position = _camPathBaseObj.position + _camPathBaseObj.rotation * _camPath_CameraMoveObj.position;
                    transform.rotation = _camPathBaseObj.rotation * _camPath_CameraMoveObj.localRotation;
                }
            }
            return;
        }

        if (_currentCamMode == CameraMode.CamMode_Follow_MaxCam)
        {
            if (!_isEasingCamera)
            {
				// In additive mode the rig's offset and rotation are applied in the orbit camera's
				// own frame instead of the base object's frame.
				if (_applyFollowMaxCamData_Additive)
				{
					UpdateCameraPos(_target.position);
					transform.position = transform.position + transform.rotation * _camPath_CameraMoveObj.position;
					transform.rotation = transform.rotation * _camPath_CameraMoveObj.localRotation;
				}
				else
				{
					transform.position = _camPathBaseObj.position + _camPathBaseObj.rotation * _camPath_CameraMoveObj.position;
					transform.rotation = _camPathBaseObj.rotation * _camPath_CameraMoveObj.localRotation;
				}
                

                // Pins the player to the rig's placement point every frame unless a custom
                // cinematic animation is moving it.
                if (_isOverridingPCPos && !_isPlayingCustomPcAnim)
                {
                    TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
                    if (null != localPCController)
                    {
                        localPCController.SetPositionForcely(_camPathBaseObj.position + _camPathBaseObj.rotation * _camPath_PCPlaceObj.position, true, false);
                    }
                }

            }
        }

        else if (_currentCamMode == CameraMode.CamMode_Add_MaxCam)
        {
            UpdateCameraPos(_target.position);

            // The rig's local position is rotated into camera space, so the shake moves relative
            // to the view rather than the world.
            transform.position = transform.position + transform.rotation * _camPathObj_MaxAdditiveCamera.position;
            transform.rotation = transform.rotation * _camPathObj_MaxAdditiveCamera.localRotation;

            if (_isAdditiveiTweenPath)
            {
                transform.position = transform.position + _camPathObj_iTweenPath.position;
            }
        }

        else if (_currentCamMode == CameraMode.CamMode_Add_Oscillation || 
            _currentCamMode == CameraMode.CamMode_LookAt)
        {
            // These poses are written each frame by their coroutines, so only the path shake
            // offset is added here.
            if (_isAdditiveiTweenPath)
            {
                transform.position = transform.position + _camPathObj_iTweenPath.position;
            }
        }

        else if (_currentCamMode == CameraMode.CamMode_FacingEnemy_Always)
        {
            if (null == _facingEnemyTarget)
            {
                return;
            }

            // Places the camera on the far side of the target from the enemy. Example: target at
            // origin, enemy at (3,0,4), offset 0, distance 12 gives direction (0.6,0,0.8) and a
            // camera at (-7.2, 1, -9.6).
            Vector3 oppoDir = _facingEnemyTarget.position - _target.position;
            oppoDir.y = _facingTargetHeightOffset;

            transform.position = _target.position + _cameraFocusOffset - _currDistance * (oppoDir.normalized);
            transform.LookAt(_target.position + _cameraFocusOffset);

            // Only one additive layer applies here, and the path shake takes precedence over the
            // max-cam shake.
            if (_isAdditiveiTweenPath)
            {
                transform.position = transform.position + _camPathObj_iTweenPath.position;
            }
            else if (_isAdditiveMaxCam)
            {
                transform.position = transform.position + transform.rotation * _camPathObj_MaxAdditiveCamera.position;
                transform.rotation = transform.rotation * _camPathObj_MaxAdditiveCamera.localRotation;
            }
        }

        else
        {
            _scrollMoveAmount = 0;
            bool isContinuouslyScrolling = false;

            UpdateCameraPos(_target.position);


            if (_isAdditiveiTweenPath)
            {
                transform.position = transform.position + _camPathObj_iTweenPath.position;
            }

            // Loading page follows the camera rotation
            if (null != TorchLoadingManager.Instance.GetCurrLoadingPage())
            {
                // Keeps the current loading page facing the same way as the camera.
                TorchLoadingManager.Instance.GetCurrLoadingPage().transform.rotation = transform.rotation;
            }

        }
        
    }
    
}
