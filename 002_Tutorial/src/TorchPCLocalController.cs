/*
 * Sets up the locally controlled player character. Awake finds or adds the path-move behaviour,
 * picks idle and run clips, and stores the starting rage values. Start then calls Init, which
 * links the camera, potion buttons, joystick, per-race input buttons, stat panels, lighting and
 * bloom, starts the regen and auto-target coroutines, and resets rage and resurrection state
 * before setting _inited. replaceInputUIBtns must run before Init applies the face materials,
 * because it creates the input controller and picks myFaceMat and enemyFaceMat. MoveSpeedFactor
 * scales the base speed by the character's move-speed stat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using obritia.Common;
using obritia.Game;
using SecureTypeForUnity;
using UnityEngine;


public partial class TorchPCLocalController : TorchCharacterController, AutoAiInterface, IMoveEnableObject
{
    /// <summary>
    /// Sets the fixed length of _currMeleeVictims.
    /// </summary>
    private const int MAX_TARGET_COUNT = 20;

    /// <summary>
    /// Public numbers 1 through 6, one for each skill group; nothing in this file reads them.
    /// </summary>
    public const int NORMAL_SKILL_GROUPINDEX = 1;
    public const int EVADE_SKILL_GROUPINDEX = 2;
    public const int DEAL_SKILL_GROUPINDEX = 3;
    public const int ULTIMATE_SKILL_GROUPINDEX = 4;
    public const int UTIL_SKILL_GROUPINDEX = 5;
    public const int RAGE_SKILL_GROUPINDEX = 6;

    public bool auto_setted = false;

    [HideInInspector]
    public obritia.Game.CharacterTotalInfo _info;

    //joystick variables
    public bool _isJoystickMoveMode = true;	//joystick mode or touch point mode
    public bool _alwaysJoystickShown = false;
    /// <summary>
    /// Interval in seconds. Init lowers it to 0.01 when the game is not server-controlled.
    /// </summary>
    public float _intervalForContinuousMoveCheck = 0.55f;
    private Ray _ray = new Ray();
    private CharacterController _charController;

    //Movement related animations
    public AnimationClip _idleAnim;
    public AnimationClip _runAnim;
    protected AnimationClip _runToidleAnim;

    private bool _isTouchStarted = false;
    private float _currAccumForContinuosMove = 0f;

    private Vector3 _joystickForwardDir = Vector3.zero;
    private Vector3 _joystickRightDir = Vector3.zero;
    private Vector2 _joystickFingerDownPos = Vector2.zero;
    /// <summary>
    /// Set in Init to the UI camera's view size in world units: full height first, then width from
    /// the aspect ratio.
    /// </summary>
    private Vector2 _uiCamOrthographicSize = Vector2.zero;
    private Vector2 _joystickImageSize = Vector2.zero;
    private Vector2 _joystickDirImageSize = Vector2.zero;

    private float _rotYSpeed = 0f;
    private float _currAccumForContinuosRot = 0f;
    private int _joystickFingerId = -1;

    private MovePathBehaviour move_path_behaviour;

    //player control related
    private bool _isJoystickInputEnabled = false;
    private bool _isKeyBoardDirInputEnabled = false;
    private Vector3 _moveinputDirVec = Vector3.zero;
    private Vector2 _touchStartPos = Vector2.zero;

    public AudioClip[] _damageSounds;
    public AudioClip[] _dieSounds;
    public Transform _mainTargetIndicator;
    private Vector3 _targetDirVec = Vector3.zero;
    private Quaternion _toTargetDirRot;

    public IsometricCameraController.CameraData_FollowMaxCam _rageCinematic;

    private int _currentMultiHitIndex = -1;

    private Color _pvpCustomHitColor = Color.white;
   
    public int _rageModeEnterReqComboCnt = 24;
    /// <summary>
    /// Awake stores the Inspector value here so Init can restore it each time it runs.
    /// </summary>
    private int _saveInitialRageModeEnerReqComboCnt;
    public float _rageModeDuration = 7f;	//default : 7 seconds
    /// <summary>
    /// Init adds the AddRageDuration stat to this saved copy, so calling Init again does not add
    /// the bonus twice.
    /// </summary>
    private float _saveInitialRageModeDuration;
    public float _rageModePushDelay = 0.26f;
    private float _lastHitTime = 0f;
    private int _rageModeCurrComboCnt = 0;
    private float _rageModeCurrAccumTime = 0f;
    private bool _isRageMode = false;
    private bool _isRageModeReady = false;
    private bool is_re_check_auto_target = false;
    /// <summary>
    /// Awake fills this in: a knockdown with a forced push-back of 7.5 units over 0.2 seconds.
    /// </summary>
    private TorchCharacterController.HitStatusAttr _rageHitAttrPush = new TorchCharacterController.HitStatusAttr();

    public AnimationClip _afterWinPoseLoopMotion;
    private float _lastMoveSendTime = 0f;
    private bool _isFrameFreezing = false;
    public Transform _counterBlockEffect;

    private Transform currAttacker;

    //hurt color flicker time
    private float _hurtFlickerAccum = 0f;
    private float _hurtFlickerInterval = 1f;

    private int _hurtThresholdHP;

    private Transform _pcHurtUI;
    //hp, mp pane related
    private InGameCharStatController _charStatController;
	private InGameCharStatController _pvpEnemyStatController;
	public uint targetHp;
    private float _coolTimePotionUse = 20f;

    private AutoSimpleSprite _uiHPPotion;
    private AutoSimpleSprite _uiMPPotion;
    private SpriteText _uiHPPotionCool;
    private SpriteText _uiMPPotionCool;

    private float _currHPPotionCoolTime = 0;
    private float _currMPPotionCoolTime = 0;

    private List<Texture2D> _uiComboCntTextures = new List<Texture2D>();

    //Joystick, button input 
    private JoystickController _uiJoystickController;
    private bool _inited = false;

    //animation related
    private bool _isAutoControl = false;
    public List<TorchPCSkillMgr.Skill> _listSkills = null;

    private POINTER_INFO.INPUT_EVENT _prevInputEvt = POINTER_INFO.INPUT_EVENT.NO_CHANGE;

    //current combo info
    public bool _isNeedToContinueNextCombo = false;
    public bool _isAcceptableMoveInputInCombo = false;
    private bool _isProjectileAttackEnd = false;
    private bool _isNeedToContinueCharge = false;
    private bool _isCounterBlockCanceled = false;
    private bool _isCounterAttackSucceeded = false;

    private Vector3 _comboStartDir = Vector3.zero;

    public int _currMeleeComboInputIndex = -1;
    public int _currMeleeComboIndex = -1;
    public int _currProjectileComboInputIndex = -1;
    [HideInInspector]
    public int _currProjectileComboIndex = -1;

    /// <summary>
    /// Fixed array of MAX_TARGET_COUNT (20) slots.
    /// </summary>
    private Transform[] _currMeleeVictims = new Transform[MAX_TARGET_COUNT];
    private List<Transform> _currHitDetects = new List<Transform>();
    private List<Transform> _currProjectiles = new List<Transform>();

    private bool _isDeadAnimPlayed = false;
    public bool _isDeadAnimPlayedRingOut = false;
    private bool _isDeadAnimEnd = false;

    public SecureFloat _hpRegenRate = 0.0025f;
    public SecureFloat _manaRegenRate = 0.005f; // % per sec

    private bool _isCustomMaterialApplied = false;

    //class running time skill mgr
    public Dictionary<int, TorchPCSkillMgr.Skill> _skillList = new Dictionary<int, TorchPCSkillMgr.Skill>();
    public int _selectedSkillIndex = -1;
    private Vector3 _projSkillTargetPos = Vector3.zero;
    public int _skillInputIndex = -1;
    private List<int> _availableSkillIndexes = new List<int>();

    private System.Collections.Hashtable _owningItems = new System.Collections.Hashtable();

    //input 
    private InGameInputController _inputController;
    //end input

    public bool _isPreloadSkillComplete = false;
    public ActionFeedBackRageBoost[] _rageActionFeedBackBoost;

    //villied weapon debuff information(ex. poison...)
    private PCHitArg _pcHitArg = new PCHitArg();
    public ControllerColliderHit _colliderHit = new ControllerColliderHit();


    //callbacks
    public OnDelegate_SkillAttack _callBack_SkillAttack;

    public OnDelegate_PreHitTarget _callBack_PreHitTarget;

	public OnDelegate_HitSuccess _callBack_HitSuccess;
    public OnDelegate_TargetIsKilled _callBack_TargetIsKilled;
    public OnDelegate_ChainAttack _callBack_ChainAttack;
    public OnDelegate_ChangeHP _callBack_ChangeHP;
    public OnDelegate_PickUpItem _callBack_PickUpItem;
    
    public Transform _levelUpEffectPrefab;

    //testing
    public bool _moveStucked = false;

    //juggernaut information
    private bool _isJuggernautUsedUltimateSkill = false;

    private int _resurrectCount = 0;
    private Material myFaceMat;
    private Material enemyFaceMat;

    //complete set effect
    private Transform _setItemLegendEffect;

    //buff
    private TorchItemDef.ItemData _curBuffBall = null;
    private float _curBuffBallElapsedTime = 0.00f;

	private int _rageSkillIndex;
	
    private TorchPCAvatarLocal pcLocalAvatar;
    /// <summary>
    /// Light yellow rim colour. Its red and green channels are full and its blue channel is 0.69.
    /// </summary>
    private Color _clrInvincibleRim = new Color(1.00f, 1.00f, 0.69f);

    public WeaponDebuffContext _weaponDebuff = new WeaponDebuffContext();
	
	//스킬쿨타임
	public float _ultimate_coolTime = 0f;
    public bool is_last_combo = false;
    /// <summary>
    /// Init resets the flag behind this property to false.
    /// </summary>
    public bool IsRageModeReady
    {
        get
        {
            return _isRageModeReady;
        }
    }

    /// <summary>
    /// Works only after Init has found a "UI_JoyStick" object. Otherwise _uiJoystickController is
    /// never assigned and stays null.
    /// </summary>
    public GameObject JoystickObj
    {
        get { return _uiJoystickController.gameObject; }
    }

    //Game인스턴스가 생성된 이후에 플래그가 켜짐
    public bool Inited
    {
        // Init sets _inited to true near its end, and only if the camera setup and the
        // CharacterController lookup both succeed.
        get { return _inited; }
    }

    public bool IsDeadAnimEnd
    {
        get { return _isDeadAnimEnd; }
    }

    public int Exp
    {
        get
        {
            // Reads the value from the global game data and truncates it to int.
            return (int)PridaRix.JDGameData.Exp;
        }
    }
     
    public int Level
    {
        get
        {
            return (int)PridaRix.JDGameData.Level;
        }
    }
    
    public int ResurrectCount
    {
        get
        {
            // Init sets this back to 0.
            return _resurrectCount;
        }
    }

    // Joystick input function(raw coordinate)
    //using for blocking joystick control
    public bool IsJoystickEnabled
    {
        get
        {
            return _isJoystickInputEnabled;
        }
    }

   public float MoveSpeedFactor_
    {
        // Reads the overridden MoveSpeedFactor, so the stat scaling below applies here too.
        get { return MoveSpeedFactor;}
    }
    public override float MoveSpeedFactor
    {
        get
        {
            // Multiplies the base factor by the move-speed stat and clamps negatives to 0.
            // Example: a base of 1.2 with a rate of 0.5 gives 0.6, and any negative rate gives 0.
            float moveSpeedFactor = base.MoveSpeedFactor * PridaRix.JDGameData.CharStat.MoveSpeedRate;
            if (moveSpeedFactor < 0) moveSpeedFactor = 0f;
            return moveSpeedFactor;
        }
    } 


    protected override void Awake()
    {
        // Must be fetched before SetIdleAndMoveAnimContext below, which writes
        // move_path_behaviour._runSpeed.
        move_path_behaviour = MovePathBehaviour.GetOrAddMovePathBehaviour(gameObject);
        base.Awake();

        removeAudioListenerAttachedToMainCamera();
        disableTargetIndicator();
        disableMoveDestPosMarker();

        SetDirArrowTarget(null);

        SetIdleAndMoveAnimContext();

        // Stores the Inspector rage values before any Init call can change them.
        _saveInitialRageModeEnerReqComboCnt = _rageModeEnterReqComboCnt;
        _saveInitialRageModeDuration = _rageModeDuration;

        _rageHitAttrPush.hitStateCase = TorchCharacterController.HitStateCase.e_HitState_Knockdown;
        _rageHitAttrPush.forcePushBack = true;
        _rageHitAttrPush.pushBackDist = 7.5f;
        _rageHitAttrPush.pushBackDuration = 0.2f;
    }

  

    public bool IsRageMode()
    {
        return _isRageMode;
    }

    public bool IsAppliedCustomMaterial()
    {
        return _isCustomMaterialApplied;
    }

    public void ContinueAvatarCombos()
    {
        // Sets each input index to one past the combo step just played. For example, melee combo
        // index 2 gives input index 3, and -1 (no combo yet) gives 0.
        _currMeleeComboInputIndex = _currMeleeComboIndex + 1;
        _currProjectileComboInputIndex = _currProjectileComboIndex + 1;
        _isNeedToContinueNextCombo = true;
    }

    /// <summary>
    /// Returns 0 unless the character is in an attack state and the selected skill is a charge
    /// skill. In that case it returns that skill's final charge ratio.
    /// </summary>
    public float GetCurrChargeRatio()
    {
        float ret = 0f;
        if (IsAttackState())
        {
            // _selectedSkillIndex must be a key of _skillList whenever it is not -1, because the
            // dictionary is indexed directly.
            if (_selectedSkillIndex != -1 && _skillList[_selectedSkillIndex]._chargeContext._isChargeSkill)
            {
                ret = _skillList[_selectedSkillIndex]._chargeContext._finalChargeRatio;
            }
        }
        return ret;
    }

    public float GetRageDmgRate()
    {
        // Fixed damage multiplier that does not depend on any state.
        return 1.25f;
    }

    /// <summary>
    /// Unity calls this after a scene loads. On the "DA2_char" scene it turns off the main camera's
    /// bloom.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (Application.loadedLevelName == "DA2_char")
        {
            MobileBloom mb = Camera.main.GetComponent<MobileBloom>();
            if(null != mb)
            {
                mb.SetActivateBloom(false);
            }
        }
    }

    private void removeAudioListenerAttachedToMainCamera()
    {
        // Looks up the component by its type name string. Destroy takes effect at the end of the
        // frame.
        var audio = Camera.main.GetComponent("AudioListener");
        if ( null != audio )
            Destroy(audio);
    }

    private void disableTargetIndicator()
    {
        if ( null != _mainTargetIndicator )
            _mainTargetIndicator.gameObject.SetActive(false);
    }

    private void disableMoveDestPosMarker()
    {      
    }

    private void detachMoveDestPosMarker()
    {        
    }

    private void SetDirArrowTarget(Transform target)
    {
    }

    /// <summary>
    /// Loads the input-button prefab for this character's race. It instantiates the prefab under
    /// the UI's input parent only if no input controller exists yet, so repeated Init calls keep
    /// the first copy. A race not listed leaves _inputController unset.
    /// </summary>
    private void replaceInputUIBtns()
    {
        GameObject prefabInput = null;
        switch (_objectType)
        {
            case TorchRaceContext.eRaceID.e_Warrior:
                prefabInput = Resources.Load("Game_Input_Warrior") as GameObject;
                break;       
            case TorchRaceContext.eRaceID.e_Kunoichi:
                prefabInput = Resources.Load("Game_Input_Kunoichi") as GameObject;
                break;
            case TorchRaceContext.eRaceID.e_DevilHunter:
                prefabInput = Resources.Load("Game_Input_DevilHunter") as GameObject;
                break;
            case TorchRaceContext.eRaceID.e_Shaman:
                prefabInput = Resources.Load("Game_Input_Shaman") as GameObject;
                break;
            case TorchRaceContext.eRaceID.e_Savage:
                prefabInput = Resources.Load("Game_Input_Savage") as GameObject;
                break;            
        }

        if (null != prefabInput && null == _inputController)
        {
            GameObject cloneInputObj = Instantiate(prefabInput, Vector3.forward, Quaternion.identity) as GameObject;
            cloneInputObj.transform.parent = _uiController._inputControllerParent.transform;
            // The clone keeps the prefab's own local position under the new parent, but its
            // rotation is reset.
            cloneInputObj.transform.localPosition = prefabInput.transform.localPosition;
            cloneInputObj.transform.localRotation = Quaternion.identity;
            cloneInputObj.SetActive(true);
            _inputController = cloneInputObj.GetComponent<InGameInputController>();
        }
        Network.RoomContext rContext = Network.Instance._roomContext;
        uint id = ObjectManager.Instance.GetLocalPCObjectId ();
        // Each room player's objectType, minus 1, indexes enemyFaceMatList, so objectType 1 maps
        // to index 0. The local player fills myFaceMat from the same list. When several other
        // players are present, the last one loops over sets enemyFaceMat.
        foreach (Network.PlayerContext pContext in rContext.players_) {
			if(pContext.player.instanceInfo.objectId != id)
			{
				uint otherTypeIdx = pContext.player.simpleInfo.objectType-1;
				enemyFaceMat = _uiController.enemyFaceMatList[(int)otherTypeIdx];
			}else{
				uint typeIdx = pContext.player.simpleInfo.objectType-1;
				myFaceMat = _uiController.enemyFaceMatList[(int)typeIdx];
			}
		}
    }

    /// <summary>
    /// Finds the HP and MP potion sprites and their cooldown texts under "AnchorRT". Each is cached
    /// on first find and hidden on every call. Potions are hidden in PVP, boss raid, intro, daily
    /// dungeon and labyrinth or tower rooms. In other modes each button is pointed at this
    /// component by method name and shows the current potion count.
    /// </summary>
    private void showHpMpPotionPanel()
    {
        Transform anchorRT = _uiController.transform.FindChild("AnchorRT");
        if (null == anchorRT)
            return;

        if ( null == _uiHPPotion )
        {
            Transform potinHPTr = anchorRT.FindChild("UI_Potion_HP");
            if( potinHPTr != null )
                _uiHPPotion = potinHPTr.GetComponent<AutoSimpleSprite>();
        }

        if ( null == _uiHPPotionCool && null != _uiHPPotion )
        {
            Transform potionHPCoolTr = UnityUtil.FindChild(_uiHPPotion.transform, "HPPotion_Cool");
            if( potionHPCoolTr != null )
                _uiHPPotionCool = potionHPCoolTr.GetComponent<SpriteText>();
        }

        if( _uiHPPotionCool != null)
            _uiHPPotionCool.gameObject.SetActive(false);

        if ( null == _uiMPPotion )
        {
            Transform potinMPTr = anchorRT.FindChild("UI_Potion_MP");
            if(potinMPTr != null)
                _uiMPPotion = potinMPTr.GetComponent<AutoSimpleSprite>();
        }
        if ( null == _uiMPPotionCool && null != _uiMPPotion )
        {
            Transform potionMPCoolTr = UnityUtil.FindChild(_uiMPPotion.transform, "MPPotion_Cool");
            if( potionMPCoolTr != null )
                _uiMPPotionCool = potionMPCoolTr.GetComponent<SpriteText>();
        }

        if( _uiMPPotionCool != null )
            _uiMPPotionCool.gameObject.SetActive(false);

        //Not set
        if (JDConfig.Instance.IsPVP() || JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsIntro() ||
            JDConfig.Instance.IsDailyDungeon() || JDConfig.Instance.IsLabyrinthOrTowerRoom())
        {
            if ( null != _uiHPPotion)
                _uiHPPotion.gameObject.SetActive(false);
            if( null != _uiMPPotion)
                _uiMPPotion.gameObject.SetActive(false);
        }
        else // Set
        {
            if ( null != _uiHPPotion )
            {
                TileButtonHandler tbh = _uiHPPotion.gameObject.GetComponent<TileButtonHandler>();
                if ( null != tbh )
                { 
                    tbh.scriptWithMethodToInvoke = this;
                    // The method is given as a string, so renaming UsePotion_HP, or UsePotion_MP
                    // below, must also be changed here.
                    tbh.methodToInvoke = "UsePotion_HP";
                    tbh.spriteText.gameObject.SetActive(true);
                    tbh.Text = CampaignManager.Instance.CurHpPotion.ToString();
                }

                _uiHPPotion.gameObject.SetActive(true);
            }
            if ( null != _uiMPPotion )
            {
                TileButtonHandler tbh = _uiMPPotion.gameObject.GetComponent<TileButtonHandler>();
                if ( null != tbh )
                { 
                    tbh.scriptWithMethodToInvoke = this;
                    tbh.methodToInvoke = "UsePotion_MP";
                    tbh.spriteText.gameObject.SetActive(true);
                    tbh.Text = CampaignManager.Instance.CurMpPotion.ToString(); 
                }
                _uiMPPotion.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns true only in single normal play or solo PVP, outside the intro, and only when the
    /// stage looked up with id 102u exists with a grade of at least 1.
    /// </summary>
    private bool isRageUpdatable()
    {
        //pvp, boss raid do not check
        if (!JDConfig.Instance.IsSingleNormal() && !JDConfig.Instance.IsPVP_Solo())
        {
            return false;
        }

        if (JDConfig.Instance.IsIntro())
        {
            return false;
        }

        StageInfo info = PridaRix.JDGameData.GetSelCharStage(102u);
        if (null == info || info.grade < 1)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Always clears the rage combo count and timer. It hides the gauge only when rage is not
    /// updatable and a stat panel is present; it never shows the gauge.
    /// </summary>
    private void showRageGaugeCountUI()
    {
        _rageModeCurrComboCnt = 0;
        _rageModeCurrAccumTime = 0f;

        if (isRageUpdatable() == false && null != _charStatController)
            _charStatController.HideRageGauge();
    }

    private void showLeaderBoard()
    {
        InGameLeaderBoard lboard = UIRootController.Instance._leaderBoard;

        if (null != lboard )
        {
            // Calls Init only while the leaderboard object is inactive, so one that is already
            // showing is left as it is.
            if ( false == lboard.gameObject.activeSelf )
                lboard.Init();
        }
    }

    protected override void Start() 
    {
        base.Start();
        // Runs the full setup once base.Start has finished.
        Init();
    }

    public bool IsInited()
    {
        return _inited;
    }

    /// <summary>
    /// Uses the village clips only in a village and only when both the idle and run clips are set.
    /// The run-to-idle clip and run speed come from the same set as the clips.
    /// </summary>
    private void SetIdleAndMoveAnimContext()
    {
        if ( JDConfig.Instance.IsVillage() &&
             null != _animContext._villageAnimContext._idleAnim && 
             null != _animContext._villageAnimContext._runAnim
             )
        {
            _idleAnim = _animContext._villageAnimContext._idleAnim;
            _runAnim = _animContext._villageAnimContext._runAnim;
            _runToidleAnim = _animContext._villageAnimContext._runToIdleAnim;
            move_path_behaviour._runSpeed = _animContext._villageAnimContext._runSpeed;
        }
        else
        {
            _idleAnim = _animContext.idleAnim;
            _runAnim = _animContext.runAnim;
            _runToidleAnim = _animContext.runToIdleAnim;
            move_path_behaviour._runSpeed = _animContext.runSpeed;
        }
    }


    /// <summary>
    /// Either early return leaves _inited false. Init can run again, and it stops the death and
    /// regen coroutines by name before restarting regen.
    /// </summary>
    public void Init()
    {
        if ( false == SetCamController() )
        {
            return;
        }

         

        // Restores the base class's stored scale.
        transform.localScale = _originalLocalScale;
        _isPC = true;
		// Starts path movement facing the character's current forward direction in world space.
		move_path_behaviour._moveDirection = transform.TransformDirection(Vector3.forward);

        //Collider, CharacterController
        _charController = GetComponent<CharacterController>();
        if (!_charController)
        {
            DebugConsole.LogError("can`t find character controller component");
            return;
        }

        removeAudioListenerAttachedToMainCamera();

        disableTargetIndicator();
        disableMoveDestPosMarker();

        SetDirArrowTarget(null);

        //init left display
        ShowWeaponEffect(false);

        _camController.SetTarget(transform);
        _camController.SetGameCamera();

        TorchAIManager_Single.Instance.AddAITarget(transform);

        //panel
        showHpMpPotionPanel();

        if (_uiController._btnPause != null)
            _uiController._btnPause.gameObject.SetActive(true);

        _pcHurtUI = UIRootController.Instance._localPCHurtUI;
        if ( null != _pcHurtUI )
            _pcHurtUI.gameObject.SetActive(false);

        GameObject joystickObj = GameObject.Find("UI_JoyStick");
        if (null == joystickObj)
        {
            //no joystick
        }
        else
        {
            //cache for fast access
            _uiJoystickController = joystickObj.transform.GetComponent<JoystickController>();
            _joystickImageSize = _uiJoystickController.GetJoystickSize();
            _joystickDirImageSize = _uiJoystickController.GetJoystickDirSize();

            Camera uiCamera = UIManager.instance.uiCameras[0].camera;
            // Full height is twice orthographicSize, and width is aspect times height. Example:
            // size 1 and aspect 1.5 give (3, 2).
            _uiCamOrthographicSize.y = 2f * uiCamera.orthographicSize;
            _uiCamOrthographicSize.x = uiCamera.aspect * _uiCamOrthographicSize.y;
        }

        if ( null != UIRootController.Instance )
        {
            UIRootController.Instance.InitAutoButton();
        }

        //action feed back
        TorchPCActionFeedbacker feedbacker = transform.GetComponent<TorchPCActionFeedbacker>();
        // The action feedbacker is added and initialised only in single normal play; in other
        // modes an existing one is disabled.
        if (JDConfig.Instance.IsSingleNormal())
        {
            if (null == feedbacker)
            {
                feedbacker = gameObject.AddComponent<TorchPCActionFeedbacker>();
            }

            feedbacker.enabled = true;
            feedbacker.Init(this);
        }
        else
        {
            if (null != feedbacker)
                feedbacker.enabled = false;
        }

        showRageGaugeCountUI();

        if (false == JDConfig.Instance.IsServerControl())
        {
            // Outside server control, continuous movement is checked almost every frame instead of
            // every 0.55 seconds.
            _intervalForContinuousMoveCheck = 0.01f;
        }

        if (true == TorchRaceContext.IsUserMeeleRace(_objectType))
        {
            // Started by name, which is the only form StopCoroutine with a string can stop. Only
            // melee races get it.
            StartCoroutine("Process_SetAutoTarget");
        }

        InitLightSetting();

        //set effect to follow target root(mostly character root)
        var effectGO = GameObject.FindGameObjectWithTag("pc_env_effect");

        if (null != effectGO)
        {
            FollowParent followParent = effectGO.GetComponent<FollowParent>();
            if (null != followParent)
            {
                followParent._parent = transform;
            }
        }

        //inpug UI
        if (false == JDConfig.Instance.IsVillage())
        {
            replaceInputUIBtns();
            if (_charStatController == null)
            {
                // In solo PVP, a red-team local PC uses the enemy panel as its own and the blue
                // team uses its own panel. The other panel becomes _pvpEnemyStatController with
                // its rage gauge hidden. The team is read from ObjectManager's local PC
                // controller.
                if (JDConfig.Instance.IsPVP_Solo())
                {
                    //한 기기 피비피 일때 블루팀은 우측 레드팀은 우측에 자기 정보 보여줌 
                    TorchPCLocalController localPc = ObjectManager.Instance.GetLocalPCController();
                    if (null != localPc)
                    {
                        //red team
                        if (localPc.GetTeamID() == TeamID.e_RedTeam)
                        {
                            _charStatController = _uiController._pvpEnemyStatController;
                            if(null == _pvpEnemyStatController)
							{
								_pvpEnemyStatController = _uiController._pvpMyStatController;
								_pvpEnemyStatController.HideRageGauge();
							}
                        }
                        //blue team
                        else
                        {
                            _charStatController = _uiController._pvpMyStatController;
                            if(null == _pvpEnemyStatController)
							{
								_pvpEnemyStatController = _uiController._pvpEnemyStatController;
								_pvpEnemyStatController.HideRageGauge();
							}
                        }
                    }
                }
                else
                {
                    _charStatController = _uiController._charStatController;
                }
            }

			// The solo PVP faces come from the materials replaceInputUIBtns picked. Other modes
			// take the face from _inputController, which is created only when the race has an
			// input prefab.
			if(JDConfig.Instance.IsPVP_Solo())
			{
                if (null != _charStatController)
				{
					if(myFaceMat != null)
					{
						_charStatController.CharFace.ReplaceMaterial(myFaceMat);
					}
					
					_charStatController.Reset();
				}
					
				if(null != _pvpEnemyStatController)
				{
					if(enemyFaceMat != null)
					{
						_pvpEnemyStatController.CharFace.ReplaceMaterial(enemyFaceMat);
					}
					_pvpEnemyStatController.Reset();
				}
			}else if(null != _charStatController)
			{
				_charStatController.CharFace.ReplaceMaterial(_inputController.FaceMat);
				_charStatController.Reset();
			}

            // Runs again because on the first Init _charStatController was still null at the
            // earlier call, so the gauge could not be hidden then.
            showRageGaugeCountUI();

            //update exp
            initExpLevelStatus();

            //init skill
            InitSkillList();
        }

        SetActiveOffScreenRender(true);

        InitHpMpByLevel();

        _currMPPotionCoolTime = 0f;
        _currHPPotionCoolTime = 0f;

        _rageModeEnterReqComboCnt = _saveInitialRageModeEnerReqComboCnt;
        // Example: a saved duration of 7 with AddRageDuration 2 gives 9 on every Init.
        _rageModeDuration = _saveInitialRageModeDuration + PridaRix.JDGameData.CharStat.AddRageDuration;

        SetIdleAndMoveAnimContext();

        // _idleAnim must be set by SetIdleAndMoveAnimContext just above; it is played by clip
        // name.
        GetComponent<Animation>().Play(_idleAnim.name);

        CheckPVPInvincibleSetting();

        _inited = true;

        if (false == JDConfig.Instance.IsVillage())
        {
            // The single-play tutorial phase is advanced once here and the help coroutine starts.
            // Otherwise a normal single stage outside the intro shows the start banner.
            if (PridaRix.JDGameData.GetTutorialPhase() == PridaRix.JDGameData.TutorialPhase.e_SinglePlay)
            {
                PridaRix.JDGameData.AdvanceTutorial();
                StartCoroutine("Process_ShowHelp");

            }
            else if (JDConfig.Instance.IsSingleNormal() && !JDConfig.Instance.IsIntro())
            {
                showStartBanner();
            }

            if ( JDConfig.Instance.IsCrack() == false &&
                 JDConfig.Instance.IsDailyDungeon() == false && 
                 JDConfig.Instance.IsLabyrinthOrTowerRoom()
                )
            {
            }
              
        }

        ShowChargeGaugeButton(0f);

        showLeaderBoard();
        
        EnableDynamicShadow(true);

        // Stops any running death sequence. A reserved death is reversed with full HP and mana
        // before the resurrection count is cleared.
        StopCoroutine("Process_PCDeath");

        if ( IsDeadReserved() )
        {
            Resurrect((int)_MaxHP, (int)_MaxMana, true);
        }

        _resurrectCount = 0;

        // Stopping before starting ensures repeated Init calls leave only one regen coroutine
        // running.
        StopCoroutine("Process_RegenHpMp");
        StartCoroutine("Process_RegenHpMp");

        _isRageMode = false;
        _isRageModeReady = false;

        // joystickController 초기화
        ResetJoystickState();
        // The CharacterController is turned on last, after every other reset.
        _charController.enabled = true;
    }

    /// <summary>
    /// In PVP, restarts the post-resurrection invincibility: 2 seconds in juggernaut mode, 3
    /// otherwise. The float is passed as an object through the string overload of StartCoroutine.
    /// </summary>
    public void CheckPVPInvincibleSetting()
    {
        if ( JDConfig.Instance.IsPVP() )
        {
            //acc... dual
            float invincTime = JDConfig.Instance.IsPVP_JuggernautMode() ? 2.0f : 3.0f;
            StopCoroutine("Process_ResurrectInvincible");
            StartCoroutine("Process_ResurrectInvincible", (System.Single)invincTime);
        }
    }

   
    //setup lighting setting
    private void InitLightSetting()
    {
        var currQuality = TorchQualitySetting.Instance.GetCurrSetting();
        var lightSetting = ProtoLevelSceneHandler.Instance._lightSetting;
        lightSetting.Init();


        Light charLocalLight = transform.GetComponentInChildren<Light>();
        if (null != charLocalLight)
        {
            charLocalLight.enabled = false;
        }

        Light[] allClassDirLights = Camera.main.GetComponentsInChildren<Light>();
        foreach (Light dirLight in allClassDirLights)
        {
            var lightTr = dirLight.transform;
            //long shadow mgmt
            //reset light setting(for level 'DA2_awaken_daegu')
            if ( "BgDir_Light" == lightTr.name )
            {
                dirLight.renderMode = LightRenderMode.ForceVertex;
                dirLight.color = lightSetting._bgFarDirLightColor;
                dirLight.intensity = lightSetting._bgFarDirLightIntensity;
                // The background light is on only when quality is not Low and its intensity is
                // above zero.
                dirLight.enabled = (currQuality != TorchQualitySetting.Quality.Low) && (dirLight.intensity > Mathf.Epsilon);
            }
            //character light
            else
            {
                if ( null == lightTr.GetComponent<TorchForcePixelLight>() )
                {
                    // Lights without TorchForcePixelLight are forced to vertex rendering. This
                    // happens before the class check, so it also applies to UI lights skipped
                    // below.
                    dirLight.renderMode = LightRenderMode.ForceVertex;
                }

                //PC
                bool bLightInitialized = false;
                if (null != lightSetting._charClassLightSetting && lightSetting._charClassLightSetting.Length > 0)
                {
                    foreach (var charLight in lightSetting._charClassLightSetting)
                    {
                        if (charLight._charClass == _objectType)
                        {
                            dirLight.color = charLight._dirLightColor;
                            dirLight.intensity = charLight._dirLightIntensity;
                            bLightInitialized = true;
                            break;
                        }
                    }
                }

                if (false == bLightInitialized)
                {
                    //ui light
                    if ((dirLight.cullingMask & TorchCharacterController.uiStaticLayerMask) != 0)
                    {
                        // Skipped UI lights keep their colour, intensity and rotation.
                        continue;
                    }

                    dirLight.color = lightSetting._charDirLightColor;
                    dirLight.intensity = lightSetting._charDirLightIntensity;
                    //PC's light intensity duplicated on low setting
                    if ( null != lightTr.GetComponent<TorchForcePixelLight>() )
                    {
                        bool bLowQuailty = !TorchQualitySetting.Instance.IsHighQuality();
                        if( bLowQuailty )
                            dirLight.intensity = lightSetting._charDirLightIntensity * 4.0f;
                    }
                    // The rotation is set only on this generic path; class-specific matches keep
                    // their own rotation.
                    lightTr.localEulerAngles = lightSetting._charDirLightEulerRot;
                }
            }
        }

        //rim lights
        ApplyLevelRimSetting(lightSetting);

        //update dynamic cam
        TorchPCRangeBasedObjUpdater pcObjUpdater = transform.GetComponent<TorchPCRangeBasedObjUpdater>();
        if ( null != pcObjUpdater )
        {
            pcObjUpdater.StartRangeUpdate();
        }

        //post processing mgmt
        MobileBloom mobileBloom = Camera.main.GetComponent<MobileBloom>();
        if ( null != mobileBloom )
        {
            mobileBloom.intensity = lightSetting._bloomIntensity;
            mobileBloom.threshhold = lightSetting._bloomThreshold;
            // Bloom is turned on only when the level's bloom intensity is above 0.01.
            mobileBloom.SetActivateBloom( lightSetting._bloomIntensity > 0.01 ? true : false );
        }
    }
}
