/*
 * Plays the gacha cut-scene with the same camera, skip-button and sound set-up and restore as the
 * enchant animation, but it times itself. Awake starts a countdown of _skipTransitTime, and Update
 * destroys the object once the countdown runs out or the skip button sets bStop. ShowEffect, run
 * as a coroutine, points the isometric camera at this object, waits _effectShowDuration, then
 * spawns the high- or low-grade effect as a child. currentAnim exposes the latest instance so that
 * CurrentAnimIsStop can be polled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PridaRix;

public class GachaAnimController : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake and not reset in OnDestroy. Because Unity's != treats a destroyed
    /// component as null, CurrentAnimIsStop still reports true afterwards.
    /// </summary>
    public static GachaAnimController currentAnim = null;
    public IsometricCameraController.CameraData_FollowMaxCam _camData;
    public Transform _lowGradeEffect;
    public Transform _highGradeEffect;
    public float _skipTransitTime = 5.3f;
    public float _effectShowDuration = 2.8f;
    public Transform _skipButton;

    private int _mainCameraCullingMask;
    private int _uiCameraCullingMask;
    private int _uiCameraRayMask; 
    private Color _mainCameraBgClr = Color.black;
    private Vector3 _originalCamPos = Vector3.zero;
    private Quaternion _originalCamRot = Quaternion.identity;
    private AudioSource _gachaSoundSource = null;

    public bool bStop = false;
    float seconds;
    GameObject gradeEffectObj = null;
    bool isHigh = false;
    private void Awake()
    {
        changeItemDrawingCamera(true);
        currentAnim = this;

        //  Skip Button
        if (null != _skipButton)
        {
            _skipButton.parent = UIManager.instance.uiCameras[0].camera.transform;
            _skipButton.localPosition = 2.0f * Vector3.forward;
            _skipButton.localRotation = Quaternion.identity;
            EZScreenPlacement screenPlacement = _skipButton.GetComponentInChildren<EZScreenPlacement>();
            if (null != screenPlacement)
            {
                screenPlacement.RenderCamera = UIManager.instance.uiCameras[0].camera;
                screenPlacement.PositionOnScreen();
            }
        }

        //  SoundSource
        _gachaSoundSource = transform.GetComponent<AudioSource>();
        if (null != _gachaSoundSource)
        {
            //  Sound Option
            if (JDGameData.Settings_EffectSound == AudioManager.VolumeType.TYPE_OFF)
            {
                _gachaSoundSource.volume = 0.0f;
            }
            else if (JDGameData.Settings_EffectSound == AudioManager.VolumeType.TYPE_25P)
            {
                _gachaSoundSource.volume = 0.25f;
            }
            else if (JDGameData.Settings_EffectSound == AudioManager.VolumeType.TYPE_50P)
            {
                _gachaSoundSource.volume = 0.5f;
            }
        }  

        // With the default 5.3 s, Update destroys the object about 5.3 s of scaled time after
        // Awake, because it counts down with Time.deltaTime.
        seconds = _skipTransitTime;
    }

    /// <summary>
    /// The spawned grade effect is destroyed explicitly, and any coroutines running on this
    /// component are stopped last.
    /// </summary>
    void OnDestroy()
    {
        if(gradeEffectObj != null)
        {
            Destroy(gradeEffectObj);
        }

        Time.timeScale = 1.0f;

        if (null != _skipButton)
        {
            _skipButton.parent = transform;
            _skipButton.gameObject.SetActive(false);
        }

        IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
        if (null != camController)
        {
            camController.StopCamMode_FollowMaxCam(0.01f);
        }

        changeItemDrawingCamera(false);
        StopAllCoroutines();
    }

    public float GetEffectDuration()
    {
        return (_camData._camAnim.length);
    }

    public void OnButtonSkip()
    {
        bStop = true;
    }
    public void Update()
    {
        seconds -= Time.deltaTime;

        if (seconds < 0.0f)
        {
            bStop = true;
        }

        if (bStop)
        {
            Destroy(gameObject);
        }
    }
    public IEnumerator ShowEffect(bool isHighGrade)
    {

        isHigh = isHighGrade;
        
        _camData._baseObj = transform;
        _camData._overridePCPos = false;
        _camData._blendMode = ScreenOverlay.OverlayBlendMode.AddSub;
        IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
        if (null != camController)
        {
            camController.ChangeCamMode_FollowMaxCam(_camData, 10);
        }
        
        // With the defaults, the grade effect appears at 2.8 s, before the 5.3 s countdown in
        // Update ends the show.
        yield return new WaitForSeconds(_effectShowDuration);
        Process_ShowEffect(isHigh);
    }
     

    private void Process_ShowEffect(bool isHighGrade)
    {
        // Skipped if the show was stopped during the wait, so no effect is spawned on an object
        // that is being destroyed.
        if (bStop)
        {
            return;
        }

        // Spawned at this object's pose, then parented to it with a zero local offset, so it
        // follows this object and is removed in OnDestroy.
        Object gradeEffectPrepab = Instantiate(isHighGrade ? _highGradeEffect.gameObject : _lowGradeEffect.gameObject, transform.position, transform.rotation);
        gradeEffectObj = (GameObject)gradeEffectPrepab;
        gradeEffectObj.transform.parent = transform;
        gradeEffectObj.transform.localPosition = Vector3.zero;
        gradeEffectObj.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Follows the same save-then-restore rule as the enchant version: the true call must come
    /// first, because the false call writes back only what true saved.
    /// </summary>
    void changeItemDrawingCamera(bool show)
    {
        int itemLayerMask = TorchCharacterController.itemLayerMask;
        if (show)
        {
            _mainCameraCullingMask = Camera.main.cullingMask;
            _mainCameraBgClr = Camera.main.backgroundColor;
            _uiCameraCullingMask   = UIManager.instance.uiCameras[0].camera.cullingMask;
            _uiCameraRayMask       = (int)UIManager.instance.rayMask;
            Camera.main.cullingMask = itemLayerMask;
            Camera.main.backgroundColor = Color.black;
            UIManager.instance.uiCameras[0].camera.cullingMask = TorchCharacterController.uiCutSceneLayerMask;
            UIManager.instance.ChangeCameraRayMask(TorchCharacterController.uiCutSceneLayerMask);
            RenderSettings.fog = false;

            _originalCamPos = Camera.main.transform.position;
            _originalCamRot = Camera.main.transform.rotation;
        }
        else
        {
            Camera.main.cullingMask = _mainCameraCullingMask;
            Camera.main.backgroundColor = _mainCameraBgClr;
            UIManager.instance.uiCameras[0].camera.cullingMask = _uiCameraCullingMask;
            UIManager.instance.ChangeCameraRayMask(_uiCameraRayMask);
            RenderSettings.fog = true;
            Camera.main.transform.position = _originalCamPos;
            Camera.main.transform.rotation = _originalCamRot;
        }
    }

    void LateUpdate()
    {
        // Once the default clip reaches _skipTransitTime, every frame sets the time scale to 1 and
        // matches the sound's pitch to it.
        if (GetComponent<Animation>()[GetComponent<Animation>().clip.name].time >= _skipTransitTime)
        {
            Time.timeScale = 1.0f;
            if (null != _gachaSoundSource)
            {
                _gachaSoundSource.pitch = Time.timeScale;
            }
        }
    }
    
    /// <summary>
    /// Returns true when no live instance is registered, so an absent or destroyed animation reads
    /// as stopped.
    /// </summary>
    public static bool CurrentAnimIsStop()
    {
        if ( currentAnim != null )
        {
            return currentAnim.bStop;
        }
        else
        {
            return true;            
        }
    }
}
