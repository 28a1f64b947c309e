/*
 * Runs the enchant cut-scene on the object it is attached to. Awake saves and replaces the main
 * and UI camera settings so that only the item layer and the cut-scene UI are drawn. It also moves
 * the skip button under the UI camera and sets the sound volume from the effect-volume setting.
 * Start passes the camera data to IsometricCameraController, schedules this object's destruction
 * after the camera clip's length, fits the field of view to the screen and starts ramping up the
 * door's glow. OnDestroy resets the time scale, puts the skip button back and restores the saved
 * camera state; the skip button calls EnchantEffectController.StopShow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PridaRix;

public class EnchantAnimController : MonoBehaviour {
    
    public Transform _enchantDoor;
    public IsometricCameraController.CameraData_FollowMaxCam _camData;
    public float _illumStartDelay;
    public float _illumBlendInDuration;
    public float _illumBoost = 2.5f;
    /// <summary>
    /// The animation time after which LateUpdate forces Time.timeScale back to 1.
    /// </summary>
    public float _skipTransitTime = 5.3f;
    public Transform _skipButton;

    /// <summary>
    /// Camera values saved by changeCameraSetting(true) and written back by
    /// changeCameraSetting(false).
    /// </summary>
    private int _mainCameraCullingMask;
    private int _uiCameraCullingMask;
    private int _uiCameraRayMask; 
    private Color _mainCameraBgClr = Color.black;
    private Vector3 _originalCamPos = Vector3.zero;
    private Quaternion _originalCamRot = Quaternion.identity;
    private AudioSource _enchantSoundSource = null;


    
    private void Awake()
    {
        //  Camera셋팅
        changeCameraSetting(true);

        //  Skip Button
        if (null != _skipButton)
        {
            // Placed two units in front of the UI camera as its child, then EZScreenPlacement
            // re-anchors it against that camera.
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
        _enchantSoundSource = transform.GetComponent<AudioSource>();
        if (null != _enchantSoundSource)
        {
            //  Sound Option
            if (JDGameData.Settings_EffectSound == AudioManager.VolumeType.TYPE_OFF)
            {
                _enchantSoundSource.volume = 0.0f;
            }
            else if (JDGameData.Settings_EffectSound == AudioManager.VolumeType.TYPE_25P)
            {
                _enchantSoundSource.volume = 0.25f;
            }
            else if (JDGameData.Settings_EffectSound == AudioManager.VolumeType.TYPE_50P)
            {
                _enchantSoundSource.volume = 0.5f;
            }
        }        
    }

    void Start ()
    {
        _camData._baseObj = transform;
        _camData._overridePCPos = false;
        IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
        if (null != camController)
        {
            camController.ChangeCamMode_FollowMaxCam(_camData, 8);
            // Self-destruction is scheduled only when the camera controller is found; otherwise
            // this object stays until something else removes it.
            Destroy(transform.gameObject, _camData._camAnim.length);
        }
        // Scales the configured FOV by 1.777 over the screen aspect. A _cameraFOV of 40 on an
        // aspect of 1.333 gives about 53.3, so narrower screens get a wider view, while an aspect
        // of 1.777 keeps 40.
        Camera.main.fieldOfView = _camData._cameraFOV * 1.777f / Camera.main.aspect;

        StartCoroutine("Process_IllumChange");        
    }

    public void OnDestroy()
    {
        // The time scale is reset here as well, so normal speed returns even when the object is
        // destroyed before LateUpdate has done it.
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
        changeCameraSetting(false);
    }

    public float GetEffectDuration()
    {
        return (_camData._camAnim.length);
    }
    
    /// <summary>
    /// Counts the field _illumStartDelay down to zero in place, then lerps the door material's
    /// _IllumBoost from 0 to _illumBoost over _illumBlendInDuration. With the default boost of 2.5
    /// and a 1 s blend, 0.5 s in gives 1.25. The last line sets the exact target, and a zero
    /// duration skips the loop and jumps straight to it.
    /// </summary>
    IEnumerator Process_IllumChange()
    {
        float accumTime = 0.0f;
        float boostFactor = 0.0f;

        //  Wait Effect Start Delay
        while (_illumStartDelay > 0.0f)
        {
            yield return null;
            _illumStartDelay -= Time.deltaTime;
        }
        
        //  Illumination Change
        while (accumTime < _illumBlendInDuration)
        {
            boostFactor = Mathf.Lerp(0.0f, _illumBoost, accumTime / _illumBlendInDuration);
            // Renderer.material returns this renderer's own material instance, so only this door's
            // glow changes.
            _enchantDoor.GetComponent<Renderer>().material.SetFloat("_IllumBoost", boostFactor);
            
            yield return null;

            accumTime += Time.deltaTime;
        }
        _enchantDoor.GetComponent<Renderer>().material.SetFloat("_IllumBoost", _illumBoost);
    }

    /// <summary>
    /// The true branch must run before the false branch, because restoring uses only the fields
    /// saved by true. Calling false first would write the field defaults: zero masks and a black
    /// background. The restore always turns fog back on, whatever it was before.
    /// </summary>
    public void changeCameraSetting(bool show)
    {
        int itemLayerMask = TorchCharacterController.itemLayerMask;

        if (show)
        {
            _mainCameraCullingMask = Camera.main.cullingMask;
            _mainCameraBgClr       = Camera.main.backgroundColor;
            _uiCameraCullingMask   = UIManager.instance.uiCameras[0].camera.cullingMask;
            _uiCameraRayMask       = (int) UIManager.instance.rayMask;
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
    
    public void OnButtonSkip()
    {
        EnchantEffectController.StopShow ();
    }

    void LateUpdate()
    {
        // Reads the time of the Animation's default clip. Once it reaches _skipTransitTime, every
        // frame sets the time scale to 1 and matches the sound's pitch to it.
        if (GetComponent<Animation>()[GetComponent<Animation>().clip.name].time >= _skipTransitTime)
        {
            Time.timeScale = 1.0f;
            if (null != _enchantSoundSource)
            {
                _enchantSoundSource.pitch = Time.timeScale;
            }
        }
    }
}
