/*
 * Drives a character-creation and selection backdrop: a prefab is loaded once from an asset bundle
 * into a static cache, instantiated as one persistent background object, and a scene-wide
 * controller instance then stages the chosen class. ProcessLoadPrefab must finish before
 * CreateBackgroundObj can return anything. SetUpChar hides other classes' props, shows the chosen
 * class's props, places the camera and character, and sets ambient light and fog. Camera arrival
 * triggers a frame animation through OnPosCamMoveDone. PlayCharSelectAnim then plays the
 * create-to-select transition, and a coroutine switches the character to its select idle once that
 * transition has run.
 */
using UnityEngine;
using System.Collections;

public class CharBackgroundController : MonoBehaviour {
    //=============================================================================


    private static GameObject _prefab;
    private static GameObject _obj;

    /// <summary>
    /// Per-class staging data; SetUpChar and the select-animation methods find the entry whose
    /// _charClass equals the class in use.
    /// </summary>
    [System.Serializable]
    public class CharacterBgInfo {
        public TorchItemDef.CharClass   _charClass;

        public Transform                _charPos;
        public Transform                _cameraPos;
        public Transform[]              _visibleObjs;
        public Transform[]              _createToSelectAnimObjs;

        public AnimationClip            _createIdle;
        public AnimationClip            _createToSelect;
        public AnimationClip            _selectIdle;

        public Color                    _ambientColor = Color.black;
        public Color                    _fogColor     = Color.black;
        public float                    _fogNear      = 300.0f;
        public float                    _fogFar       = 500.0f;
    }

    public CharacterBgInfo[]            _charBgInfos;

    public float                        _charFOV;
    public AnimationClip                _charCreateFrameAnim;
    public AnimationClip                _charSelectFrameAnim;
    public AudioClip                    _mainBgm;

    /// <summary>
    /// Camera field of view captured in Awake, put back by the static Destroy after this object is
    /// gone.
    /// </summary>
    private float                       _prevFOV;
    private TorchItemDef.CharClass      _selectedClass;
    private Transform                   _selectedChar;
    private bool                        _selectedAnimPlayed;
    private bool                        _isCreateCharFrameAnim;
    /// <summary>
    /// Set on every SetUpChar call; with _isCreateCharFrameAnim it decides which frame animation
    /// OnPosCamMoveDone plays.
    /// </summary>
    private bool                        _isNeedToPlaySelectFrameAnim = true;

    //=============================================================================

    private static CharBackgroundController _instance = null;

    /// <summary>
    /// Falls back to a scene search when Awake has not yet run or the instance was cleared; returns
    /// null if no controller exists.
    /// </summary>
    public static CharBackgroundController Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(CharBackgroundController)) as CharBackgroundController;
            }
                return _instance;
        }
    }

    //-----------------------------------------------------------------

    void Awake () {
        _instance = this;
        // Stored before SetUpChar changes the camera's field of view.
        _prevFOV = Camera.main.fieldOfView;
    }

    //-----------------------------------------------------------------

    void Start () {
        // Music restarts only when the current background clip's name differs, so re-entering with
        // the same track keeps it playing; no current clip counts as a difference.
        if (null != _mainBgm) {
            AudioClip curClip = AudioManager.Instance.GetCurBackGroundAudioClip();
            string curClipName = (null == curClip) ? string.Empty : curClip.name;
            if (curClipName != _mainBgm.name) {
                AudioManager.Instance.PlayBackGroundMusic(_mainBgm, 0.3f, 0.7f);
            }
        }
    }

    //-----------------------------------------------------------------

    static private void Destroy () {
        if (null != _instance) {
            // Read before DestroyImmediate, because the instance's fields cannot be used once its
            // object is gone.
            float prevFOV = _instance._prevFOV;
            DestroyImmediate(_instance.gameObject);
            _instance = null;
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            Camera.main.fieldOfView = prevFOV;
        }
    }

    //-----------------------------------------------------------------

    static public GameObject GetPrefab () {
        return _prefab;
    }

    //-----------------------------------------------------------------

    static public void UnloadPrefab () {
        _prefab = null;
    }

    //-----------------------------------------------------------------

    static public IEnumerator ProcessLoadPrefab () {
        // The cached prefab is reused, so a second call returns at once without touching the
        // bundle.
        if (null == _prefab) {
            string assetName = "Character_Selection_Prefab";
            yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.Instance.processLoadAssetBundleByAssetName(assetName));
            AssetBundleRequest request = AssetBundleManager.Instance.getGameObjectAsync(assetName);
            yield return request;
            // The bundle is unloaded right after the asset is taken, leaving _prefab as the only
            // reference kept.
            _prefab = request.asset as GameObject;
            AssetBundleManager.Instance.unloadAssetBundleByAssetName(assetName);
        }

        yield break;
    }

    //-----------------------------------------------------------------

    static public GameObject CreateBackgroundObj (bool isActive) {
        // Only one background object exists; later calls just change its active state.
        if (null != _obj) {
            _obj.SetActive(isActive);
            return _obj;
        }

        GameObject prefab = GetPrefab();
        if (null != prefab) {
            // Returns null while no prefab has been loaded.
            _obj = (Instantiate(prefab.transform, Vector3.zero, Quaternion.identity) as Transform).gameObject;
            _obj.SetActive(isActive);
            // Kept across scene loads, so it lasts until DestoryBackgroundObj is called.
            DontDestroyOnLoad(_obj);
            return _obj;
        }

        return null;
    }

    //-----------------------------------------------------------------

    static public void DestoryBackgroundObj () {
        if (_obj != null) {
            Destroy(_obj);
            _obj = null;
        }
    }

    //-----------------------------------------------------------------

    public void SetUpChar (TorchItemDef.CharClass classType, Transform charInst, bool isCharCreate = true, bool playCharSelFrameAnim = false) {
        // Scales the designed FOV by 1.777 over the screen aspect: _charFOV 40 stays 40 at aspect
        // 1.777 but becomes about 53.3 at 1.333, so narrower screens get a wider view.
        Camera.main.fieldOfView = _instance._charFOV * 1.777f / Camera.main.aspect;

        // Hiding every other class's props first means props shared with the chosen class end up
        // visible, because the second pass turns them back on.
        foreach (CharacterBgInfo bgInfo in _charBgInfos) {
            if (classType != bgInfo._charClass) {
                foreach (Transform tr in bgInfo._visibleObjs) {
                    tr.gameObject.SetActiveRecursively(false);
                }
            }
        }

        foreach (CharacterBgInfo bgInfo in _charBgInfos) {
            if (classType != bgInfo._charClass) {
                continue;
            }

            // The default class value means nothing has been staged yet, so the first call snaps
            // the camera and later calls glide it.
            bool moveCamera = (_selectedClass != default(TorchItemDef.CharClass));

            if (isCharCreate) {
                if (null != bgInfo._createIdle) {
                    charInst.GetComponent<Animation>().CrossFade(bgInfo._createIdle.name, 0f, PlayMode.StopAll);
                }
            } else if (null != bgInfo._selectIdle) {
                charInst.GetComponent<Animation>().CrossFade(bgInfo._selectIdle.name, 0f, PlayMode.StopAll);
            }

            foreach (Transform tr in bgInfo._visibleObjs) {
                tr.gameObject.SetActiveRecursively(true);
            }

            foreach (Transform tr in bgInfo._createToSelectAnimObjs) {
                Animation anim = tr.GetComponent<Animation>();
                if (null != anim) {
                    AnimationState state = anim[anim.clip.name];
                    // For Savage the props stay frozen at frame 0 when creating, or start at the
                    // end when selecting; other classes run their props backward at ten times
                    // speed from the end.
                    if (classType == TorchItemDef.CharClass.Savage) {
                        if (isCharCreate) {
                            state.time  = 0f;
                            state.speed = 0f;
                        } else {
                            state.time  = state.length;
                            state.speed = 1f;
                        }
                    } else {
                        state.time  = state.length;
                        state.speed = -10f;
                    }
                    anim.Play();
                }
            }

            _isCreateCharFrameAnim       = isCharCreate;
            _isNeedToPlaySelectFrameAnim = playCharSelFrameAnim;

            // Input stays locked for the 0.5 s of the camera glide; OnPosCamMoveDone runs when it
            // ends.
            if (moveCamera) {
                UIManager.instance.LockInputDuring(0.5f);
                AnimatePosition.Do(Camera.main.gameObject, EZAnimation.ANIM_MODE.FromTo, Camera.main.transform.position, bgInfo._cameraPos.position, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut), 0.5f, 0f, null, OnPosCamMoveDone);
            } else {
                Camera.main.transform.position = bgInfo._cameraPos.position;
                Camera.main.transform.rotation = bgInfo._cameraPos.rotation;
                // A snap calls the completion handler directly with null, so the frame animation
                // starts on both paths.
                OnPosCamMoveDone(null);
            }

            _selectedClass      = bgInfo._charClass;
            _selectedChar       = charInst;
            // Cleared so GetCharSelectAnimDuration reports the transition length again for this
            // character.
            _selectedAnimPlayed = false;

            charInst.transform.position = bgInfo._charPos.position;
            charInst.transform.rotation = Quaternion.identity;

            RenderSettings.ambientLight      = bgInfo._ambientColor;
            RenderSettings.fogColor          = bgInfo._fogColor;
            RenderSettings.fogStartDistance  = bgInfo._fogNear;
            RenderSettings.fogEndDistance    = bgInfo._fogFar;
        }
    }

    //-----------------------------------------------------------------

    void OnPosCamMoveDone (EZAnimation anim) {
        // Any frame animation still running is stopped first; when neither flag selects a clip,
        // the frame stays stopped.
        GetComponent<Animation>().Stop();

        // Creation uses the create frame clip; selection uses the select frame clip only when
        // SetUpChar was asked to play it.
        AnimationClip frameAnim = _isCreateCharFrameAnim ? _charCreateFrameAnim : (_isNeedToPlaySelectFrameAnim ? _charSelectFrameAnim : null);
        if (null != frameAnim) {
            AnimationState state = GetComponent<Animation>()[frameAnim.name];
            state.time = 0f;
            GetComponent<Animation>().CrossFade(state.name, 0f, PlayMode.StopAll);
        }
    }

    //-----------------------------------------------------------------

    public float GetCharSelectAnimDuration () {
        // Returns 0 when no character is staged, when the transition has already played, or when
        // the class has no transition clip.
        if (null == _selectedChar || _selectedAnimPlayed) {
            return 0f;
        }

        foreach (CharacterBgInfo bgInfo in _charBgInfos) {
            if (_selectedClass == bgInfo._charClass) {
                return (null != bgInfo._createToSelect) ? bgInfo._createToSelect.length : 0f;
            }
        }

        return 0f;
    }

    //-----------------------------------------------------------------

    public void PlayCharSelectAnim () {
        if (null == _selectedChar) {
            return;
        }

        foreach (CharacterBgInfo bgInfo in _charBgInfos) {
            if (_selectedClass == bgInfo._charClass) {
                // Both clips are needed, because the coroutine cross-fades to _selectIdle after
                // the transition; without either, nothing plays.
                if (null != bgInfo._createToSelect && null != bgInfo._selectIdle) {
                    foreach (Transform tr in bgInfo._createToSelectAnimObjs) {
                        Animation anim = tr.GetComponent<Animation>();
                        if (null != anim) {
                            // Each prop restarts its default clip forward from frame 0, undoing
                            // the frozen or reversed state SetUpChar left.
                            AnimationState state = anim[anim.clip.name];
                            state.time  = 0f;
                            state.speed = 1f;
                            anim.Play();
                        }
                    }

                    _selectedChar.GetComponent<Animation>().CrossFade(bgInfo._createToSelect.name, 0f, PlayMode.StopAll);
                    _selectedAnimPlayed = true;

                    // Stopping by name first means a repeated call restarts the wait rather than
                    // running two timers.
                    StopCoroutine("process_PlaySelectIdleAnimation");
                    StartCoroutine("process_PlaySelectIdleAnimation", bgInfo);
                }
                break;
            }
        }
    }

    //-----------------------------------------------------------------

    IEnumerator process_PlaySelectIdleAnimation (CharacterBgInfo bgInfo) {
        float accumTime = 0f;
        // Waits for the length of the character's own animation state, adding frame delta time
        // until it passes that length.
        float createToSelectAnimLength = _selectedChar.GetComponent<Animation>()[bgInfo._createToSelect.name].length;

        while (accumTime < createToSelectAnimLength) {
            yield return null;
            accumTime += Time.deltaTime;
        }

        // The character may have been destroyed while waiting.
        if (null == _selectedChar) {
            yield break;
        }

        // Uses whatever _selectedChar holds when the wait ends.
        _selectedChar.GetComponent<Animation>().CrossFade(bgInfo._selectIdle.name, 0f, PlayMode.StopAll);
    }
}
