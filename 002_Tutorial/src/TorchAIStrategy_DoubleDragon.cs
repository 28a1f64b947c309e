/*
 * Drives a multi-phase boss raid dragon: its colliders, scale, shadow, camera setup and player
 * placement for each phase, plus breath visual effects. Start gathers the phase meshes, hides them
 * and starts the first phase transit unless the raid is awakened. Server notices then arrive
 * through Process_BossRaidPhaseChange, which moves characters and starts a transit. The
 * StartPhaseTrans and EndPhaseTrans overrides then branch on the current phase index, 0 to 3.
 * StartAttack recognises breath animations and runs a radial blur and a neck glow coroutine.
 * LateUpdate holds the phase 1 rotation and, in phases 2 and 3, pushes the local player out of a
 * blocking sphere.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_DoubleDragon : TorchAIStrategy_Bossraid
{
    #region Custom types
    /// <summary>
    /// Says which neck breathes: left, right, both, or none for attacks that are not breaths.
    /// </summary>
    protected enum BreathCase
    {
        e_None,
        e_Left,
        e_Right,
        e_Both,
    }

    /// <summary>
    /// Selects the colour written to the neck material's _IllumColor.
    /// </summary>
    protected enum BreathElemental
    {
        e_Fire,
        e_Poison,
    }
    #endregion

    #region Member variables

    /// <summary>
    /// Ground shadow used in phase 0. It is hidden during that transit, grounded by a raycast when
    /// the transit ends, and destroyed when phase 1 or 3 starts.
    /// </summary>
    public Transform _phase1Shadow = null;

    public Vector3 _phase2ColliderCenter = Vector3.zero;
    public Vector3 _phase2ColliderSize = Vector3.one;

    public Vector3 _phase2UIDamageDisplayPos = Vector3.zero;

    public Vector3 _phase3ColliderCenter = Vector3.zero;
    public Vector3 _phase3ColliderSize = Vector3.one;
    /// <summary>
    /// Its SphereCollider, cached in EndPhaseTrans, marks the area LateUpdate keeps the local
    /// player out of in phases 2 and 3.
    /// </summary>
    public Transform _phase3PCBlockCollision = null;
    /// <summary>
    /// These distance and strength values are passed to the camera's radial blur when a breath
    /// starts.
    /// </summary>
    public float _breathRadialBlurDist = 8.0f;
    public float _breathRadialBlurStrength = 0.8f;
    public float _phase3TargetViewOffset = 2.5f;
    public float _phase3CamOffsetY = 4.0f;
    public float _phase3CamDistance = 10.5f;
    public Vector3 _phase3UIDamageDisplayPos = Vector3.zero;

    public Material _awakenMaterial;
    public Transform[] _arrowObjects = null;
    public SkinnedMeshRenderer _leftNeckRenderer;
    public SkinnedMeshRenderer _rightNeckRenderer;
    public SkinnedMeshRenderer _bodyRenderer;
    /// <summary>
    /// The boost value the neck glow fades from and back to.
    /// </summary>
    float _originalIllumBoost;
    Color _fireIllumColor = new Color(184f / 255.0f, 52f / 255.0f, 22f / 255.0f);
    Color _poisonIllumColor = new Color(88f / 255.0f, 184f / 255.0f, 22f / 255.0f);
    /// <summary>
    /// The peak _IllumBoost, reached at the end of a breath's ramp-up.
    /// </summary>
    public float _maxIllumBoost = 5.5f;

    /// <summary>
    /// The last phase notice from the server. SetBossRaidCharPositions reads its positions and
    /// objectId.
    /// </summary>
    protected obritia.Game.BossRaidPhaseNoti _phaseNoti = null;
    TorchPCLocalController _localPCController = null;
    SphereCollider _phase3PCBlockCollider = null;
    /// <summary>
    /// Captured when phase 1 begins and reapplied in every LateUpdate during that phase.
    /// </summary>
    Quaternion _phase2Rot = Quaternion.identity;
    /// <summary>
    /// Picks the height of hit effects and damage numbers: 2.5 or 3.8 for melee races, 3.5 or 4.5
    /// otherwise.
    /// </summary>
    bool _isPCMeleeClass = false;
    #endregion
    
    #region Overrides

    protected override void SetMeshAccordingToPhase(int phaseIndex)
    {
        base.SetMeshAccordingToPhase(phaseIndex);

        // In the awakened raid the arrow objects are hidden after the base class has set up the
        // phase meshes.
        if (BossRaidContext.Instance.IsAwaken())
        {
            foreach(Transform transform in _arrowObjects)
            {
                transform.gameObject.SetActive(false);
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        // LateUpdate and DisplayCustomHitDamage use this cached controller, and IsStarted reports
        // whether it was found.
        _localPCController = ObjectManager.Instance.GetLocalPCController();
        if(null != _localPCController)
        {
            TorchRaceContext.eRaceID pcClass = _localPCController.GetObjectType();

            _isPCMeleeClass = TorchRaceContext.IsUserMeeleRace(pcClass);
        }

        foreach (TorchAIStrategy_Bossraid.PhaseSpecificVisibleInfo visibleInfo in _phaseVisibleInfos)
        {
            foreach (string objRootName in visibleInfo.objRootNames)
            {
                if (string.IsNullOrEmpty(objRootName)) continue;

                // For each configured name, the first PhaseMesh-tagged object with exactly that
                // name is added to the phase's roots. Empty names are skipped.
                GameObject[] gos = GameObject.FindGameObjectsWithTag("PhaseMesh");
                foreach(GameObject go in gos)
                {
                    if(go.name == objRootName)
                    {
                        visibleInfo.objRoots.Add(go);
                        break;
                    }
                }
            }
        }

        // Once their roots are recorded above, all PhaseMesh-tagged objects start hidden.
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("PhaseMesh");
        foreach(GameObject go in gameObjects)
        {
            go.gameObject.SetActive(false);
        }
		
		// Outside the intro, a skip-intro request sets the custom intro duration to 2 s.
		if(JDConfig.Instance.IsIntro() == false && BossRaidContext.Instance.SkipIntro)
		{
			_customIntroDuration = 2.0f;
		}

        if (!BossRaidContext.Instance.IsAwaken())
        {
            // The intro begins at phase 1 and a normal raid at phase 0. An awakened raid starts no
            // transit here.
            _aiController.StartPhaseTransit(JDConfig.Instance.IsIntro() ? 1 : 0, _customIntroDuration);
        }
        else
        {
            // Awakened raids swap all three renderers to the awaken material, and then the
            // controller collects its skinned meshes again.
            _bodyRenderer.material = _awakenMaterial;
            _leftNeckRenderer.material = _awakenMaterial;
            _rightNeckRenderer.material = _awakenMaterial;

            _aiController.CollectAllSkinnedMeshes();
        }
    }
    #endregion

    #region Member functions
    public bool IsStarted()
    {
        return null != _localPCController;
    }

    void SetBossRaidCharPositions()
    {   
        foreach(obritia.Game.BossRaidPhaseNoti.Position pos in _phaseNoti.positions)
        {
            Vector3 newPos = Network.ToVector(pos.pos);

            // The boss is matched by the notice's objectId. Any other id is looked up in the
            // object manager and skipped if not found.
            TorchCharacterController controller = null;
            if(pos.objectId == _phaseNoti.objectId)
            {
                controller = _aiController;
            }
            else
            {
                Transform trans = ObjectManager.Instance.FindObject(pos.objectId);
                if(null != trans)
                {
                    controller = trans.GetComponent<TorchCharacterController>();
                }
            }
            
            if(null != controller)
            {
                // Each character is placed by force. The second argument is false for characters
                // whose death is pending.
                controller.SetPositionForcely(newPos, !controller.IsDeadReserved());
                controller.transform.rotation = Quaternion.Euler(0, pos.rot_y, 0);

                // Only the local player's new position and rotation are sent back to the server.
                if(controller.transform == ObjectManager.Instance.GetLocalPC())
                {
                    Network.Instance.SendSyncPosRotReq(controller.GetObjectId(), newPos, controller.transform.rotation, false);
                }
            }
        }        
    }

    public void Process_BossRaidPhaseChange(obritia.Game.BossRaidPhaseNoti phaseNoti)
    {
        _phaseNoti = phaseNoti;
        int newPhaseIndex = (int)phaseNoti.phaseIndex;

        // Characters are repositioned here only when entering phase 1. For phases 2 and 3 this
        // happens in EndPhaseTrans.
        if(newPhaseIndex == 1)
        {
            SetBossRaidCharPositions();
        }

        // A negative custom intro duration is passed through, and anything else becomes 0.25 s.
        // For example, 2.0 after a skipped intro still gives 0.25.
        _aiController.StartPhaseTransit(newPhaseIndex, _customIntroDuration < 0 ? _customIntroDuration : 0.25f);
    }

    public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
    {
        BreathCase breathCase = BreathCase.e_None;
        BreathElemental breathElemental = BreathElemental.e_Fire;
        // Right-neck breaths. The _poison variants are the same moves, drawn with the poison
        // colour by the check below.
        if(ctx.attackAnim.name == "attack03" || ctx.attackAnim.name == "attack06_R" || ctx.attackAnim.name == "attack03_poison" || ctx.attackAnim.name == "attack06_R_poison")
        {
            breathCase = BreathCase.e_Right;
        }
        else if(ctx.attackAnim.name == "attack04" || ctx.attackAnim.name == "attack06_L" || ctx.attackAnim.name == "attack04_poison" || ctx.attackAnim.name == "attack06_L_poison")
        {
            breathCase = BreathCase.e_Left;
        }
        else if(ctx.attackAnim.name == "attack07" || ctx.attackAnim.name == "attack07_poison")
        {
            breathCase = BreathCase.e_Both;
        }
        
        // Attacks that are not breaths get no extra effects.
        if(breathCase != BreathCase.e_None)
        {
            if(ctx.attackAnim.name.Contains("poison")) breathElemental = BreathElemental.e_Poison;

            StartCoroutine("Process_BreathBlur", ctx);
            // The glow ramps to full over 1.1 s.
            StartCoroutine(Change_IllumBoost(breathCase, breathElemental, 1.1f));
        }
    }

    IEnumerator Process_BreathBlur(TorchMobAIController.AttackContext ctx)
    {
        // The blur starts when the first projectile detector spawns and is centred on its parent.
        // If the main camera has no MobileRadialBlur, nothing happens.
        yield return new WaitForSeconds(ctx.projDetectors[0].spawnTime);

        MobileRadialBlur radialBlurScript = Camera.main.GetComponent<MobileRadialBlur>();
        if(null != radialBlurScript)
        {
            radialBlurScript.StartRadialBlur(1.2f, ctx.projDetectors[0].parent, Vector3.zero, _breathRadialBlurDist, _breathRadialBlurStrength);
        }
    }

    public override void StartPhaseTrans(TorchMobAIController.PhaseTransContext ctx)
    {
        SetMeshAccordingToPhase(_aiController.aiContext._currPhaseIndex);
        
        TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
        if(null != localPC)
        {
            // Input held on the joystick or skill buttons is cleared before each transit.
            localPC.ResetJoystickState();
            localPC.ResetSkillBtnState();
        }

        bool isIntro = JDConfig.Instance.IsIntro();
        if(_aiController.aiContext._currPhaseIndex == 0)
        {
            if(null != _phase1Shadow)
                _phase1Shadow.gameObject.SetActive(false);
            
            // In phase 0 the boss collider and the PC block are disabled and the HP bar is hidden.
            GetComponent<Collider>().enabled = false;
            if(null != _phase3PCBlockCollision) _phase3PCBlockCollision.gameObject.SetActive(false);

			InGameBossHPController.SetVisible(false);

			// When DoSkipIntroWhiteOut returns true, the method stops here, before any player
			// hiding or camera change.
			if(DoSkipIntroWhiteOut()) return;
			
			ShowPlayersInPhaseTrans(false);
            // The cinematic camera follows the boss only when it is configured for
            // CamMode_Follow_MaxCam. In the intro it also overrides the player position.
            if (_phase1TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam) return;

            _phase1TransitCinematic._context_FollowMaxCam._baseObj = transform;
            _phase1TransitCinematic._context_FollowMaxCam._overridePCPos = isIntro;
            _camController.ChangeCamMode_FollowMaxCam(_phase1TransitCinematic._context_FollowMaxCam);
        }
        else if(_aiController.aiContext._currPhaseIndex == 1)
        {
            if (null != _phase1Shadow)
                Destroy(_phase1Shadow.gameObject);

            showBossEnchantIcons();

            // The phase 1 rotation is captured as the transit starts, so LateUpdate can hold it.
            _phase2Rot = transform.rotation;

            _aiController.EnableDynamicShadow(false);
            GetComponent<Collider>().enabled = true;

            BoxCollider collider = GetComponent<BoxCollider>();
            if (null != collider)
            {
                // Phase 1 uses its own box collider bounds.
                collider.center = _phase2ColliderCenter;
                collider.size = _phase2ColliderSize;
            }

			InGameBossHPController.SetVisible(true);

			if(DoSkipIntroWhiteOut()) return;
			
			if (_phase2TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam) return;

            _phase2TransitCinematic._context_FollowMaxCam._baseObj = transform;
            _phase2TransitCinematic._context_FollowMaxCam._overridePCPos = isIntro;
            _camController.ChangeCamMode_FollowMaxCam(_phase2TransitCinematic._context_FollowMaxCam);
        }
        else if(_aiController.aiContext._currPhaseIndex == 2)
        {
            // Phase 2 resets the scale that the end of phase 1 set to 1.2.
            transform.localScale = Vector3.one;
            
            BoxCollider collider = GetComponent<BoxCollider>();
            if(null != collider)
            {
                collider.center = _phase3ColliderCenter;
                collider.size = _phase3ColliderSize;
            }

			InGameBossHPController.SetVisible(true);

			if(DoSkipIntroWhiteOut()) return;
			
			if (_phase3TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam) return;
			
			_phase3TransitCinematic._context_FollowMaxCam._baseObj = transform;
            _phase3TransitCinematic._context_FollowMaxCam._overridePCPos = isIntro;
            _camController.ChangeCamMode_FollowMaxCam(_phase3TransitCinematic._context_FollowMaxCam);

            // In the intro the player stays visible but its weapon elemental effect is hidden.
            // Otherwise all players are hidden for the cinematic.
            if (isIntro)
            {
                localPC.ShowWeaponElementalEffect(false);
            }
            else
            {
                ShowPlayersInPhaseTrans(false);
            }
        }
        else if(_aiController.aiContext._currPhaseIndex == 3)
        {
            // Phase 3 hides any current loading page. It then sets up the body as phases 1 and 2
            // do, using the phase 3 bounds.
            GameObject loadingPage = TorchLoadingManager.Instance.GetCurrLoadingPage();
            if(null != loadingPage)
            {
                LoadingController loadingController = loadingPage.GetComponent<LoadingController>();
                if(null != loadingController)
                {
                    loadingController.HideLoadingPage();
                }
            }

            transform.localScale = Vector3.one;
            GetComponent<Collider>().enabled = true;

            if (null != _phase1Shadow)
                Destroy(_phase1Shadow.gameObject);

            showBossEnchantIcons();

            _aiController.EnableDynamicShadow(false);

            BoxCollider collider = GetComponent<BoxCollider>();
            if (null != collider)
            {
                collider.center = _phase3ColliderCenter;
                collider.size = _phase3ColliderSize;
            }

			InGameBossHPController.SetVisible(true);

			if(DoSkipIntroWhiteOut()) return;

			if (_phase4TransitCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam) return;

            _phase4TransitCinematic._context_FollowMaxCam._baseObj = transform;
            _phase4TransitCinematic._context_FollowMaxCam._overridePCPos = false;
            _camController.ChangeCamMode_FollowMaxCam(_phase4TransitCinematic._context_FollowMaxCam);
			ShowPlayersInPhaseTrans(false);
            // Phase 3 also shows the awaken banner after the camera change.
            BossRaidContext.Instance.ShowAwakenBanner();
        }

    }

    public override void EndPhaseTrans()
    {
        DestroyMeshAfterCinematic(_aiController.aiContext._currPhaseIndex);

        if(_aiController.aiContext._currPhaseIndex == 0)
        {
            if (null != _phase1Shadow)
                _phase1Shadow.gameObject.SetActive(true);

            // The ray is cast from 10 units above the boss, straight down for up to 50 units on
            // the background layer. The shadow is placed where it hits.
            RaycastHit hit;
            if (Physics.Raycast(transform.position + (10.0f * Vector3.up), Vector3.down, out hit, 50.0f, TorchCharacterController.bgLayerMask))
            {
                _phase1Shadow.position = hit.point;
            }

            SpriteAnimationHandler shadowAnim = _phase1Shadow.GetComponentInChildren<SpriteAnimationHandler>();
            if(null != shadowAnim) shadowAnim.Play(0.0f);
            
			// The follow camera stops and the players reappear.
			if (null != _camController) _camController.StopCamMode_FollowMaxCam(0.01f);
			ShowPlayersInPhaseTrans(true);
        }
        else if(_aiController.aiContext._currPhaseIndex == 1)
        {
            // The phase 1 fight uses a larger scale, stops the boss turning to its main target,
            // and sets a fixed facing camera with a 45 degree field of view, 10 units away and
            // focused 4 units up.
            transform.localScale = 1.2f * Vector3.one;
            _aiController.aiContext._doNotFaceMainTarget = true;
            _aiController._uiDamageDisplayPos = _phase2UIDamageDisplayPos;

            if (null != _camController)
            {
                _camController.ChangeCamMode_FacingEnemy_Always(transform, 2.5f);

                Camera.main.fieldOfView = 45;
                _camController._cameraFocusOffset = 4.0f * Vector3.up;
                _camController._distance = 10.0f;
                _camController.ChangeCameraView(false);
            }
        }
        else if(_aiController.aiContext._currPhaseIndex == 2 || _aiController.aiContext._currPhaseIndex == 3)
        {
            // In the intro, finishing phase 2 or 3 ends the intro: music stops, character slot 0
            // is deleted and reselected, and the character scene loads. Nothing below runs.
            if(JDConfig.Instance.IsIntro())
            {
                AudioManager.Instance.StopBackGroundMusic(0.1f);

                PridaRix.JDGameData.DeleteChar(0);
                PridaRix.JDGameData.SelectChar(0);

                JDConfig.Instance._levelIndex = 0;
                JDConfig.Instance.SetMenuPhase(true, true);
                Application.LoadLevel("DA2_char");
                return;
            }

			// Outside the intro, players reappear and are placed from the last phase notice.
			ShowPlayersInPhaseTrans(true);
            SetBossRaidCharPositions();

            transform.localScale = 1.1f * Vector3.one;
            _aiController.aiContext._doNotFaceMainTarget = true;
            _aiController._uiDamageDisplayPos = _phase3UIDamageDisplayPos;

            if (null != _camController)
            {
                _camController.ChangeCamMode_FacingEnemy_Always(transform, _phase3TargetViewOffset);
                
                Camera.main.fieldOfView = 45f;
                _camController._cameraFocusOffset = _phase3CamOffsetY * Vector3.up;
                _camController._distance = _phase3CamDistance;
                _camController.ChangeCameraView(false);
            }

            // The block sphere is turned on and cached. LateUpdate acts only once this cache is
            // set.
            if(null != _phase3PCBlockCollision)
            {
                _phase3PCBlockCollision.gameObject.SetActive(true);
                _phase3PCBlockCollider = _phase3PCBlockCollision.GetComponent<SphereCollider>();
            }
        }
    }

    void LateUpdate()
    {
        // Reapplying the stored rotation after animation keeps the phase 1 boss facing one way.
        if(_aiController.aiContext._currPhaseIndex == 1)
        {
            transform.rotation = _phase2Rot;
        }
        else if(_aiController.aiContext._currPhaseIndex == 2 || _aiController.aiContext._currPhaseIndex == 3)
        {
            if(null!=_phase3PCBlockCollider)
            {
                // This is the vector from the player to the sphere centre, which is offset from
                // the boss by the collider's center.
                Vector3 currDir = transform.position + _phase3PCBlockCollider.center - _localPCController.transform.position;

                float currDist = currDir.magnitude;
                float shiftDist = _phase3PCBlockCollider.radius - currDist;
                // Players at or beyond the radius are left alone. The distance is measured in 3D,
                // but the push below is flattened.
                if (shiftDist <= 0.0f) return;

                currDir.y = 0.0f;
                currDir.Normalize();

                // The player is moved away from the centre by the overlap plus 1. For example,
                // radius 5 and distance 3 give a 3 unit shift.
                _localPCController.MoveToDirByLength(currDir, -1 * (shiftDist + 1f));
            }
        }
    }

    public override bool Process_CustomHitNotify(Transform attacker, TorchCharacterController.HitStatusAttr applyAttr, TorchCharacterController.DamageType damageType)
    {
        // Only hits by the local player get the custom effect and return false. Any other attacker
        // returns true.
        if(ObjectManager.Instance.GetLocalPC() == attacker)
        {
            _camController.AddCamShake_iTweenPath("CriticalX2");

            float hitEffectHeight = _isPCMeleeClass ? 2.5f : 3.5f;
            // The effect goes 3 units ahead of the attacker and 2.5 or 3.5 units up. It faces
            // along the flattened line from the boss toward the attacker.
            Vector3 effectPos = (3.0f * attacker.forward) + (hitEffectHeight * Vector3.up);
            Vector3 effectDir = transform.position - attacker.position;
            effectDir.y = 0.0f;

            int effectIndex = 0;
            TorchCharacterController controller = attacker.GetComponent<TorchCharacterController>();
            if(null != controller)
            {
                TorchRaceContext.eRaceID race = controller.GetObjectType();
                if(race == TorchRaceContext.eRaceID.e_Kunoichi)
                {
                    // Kunoichi attackers use the second hit effect prefab, and every other race
                    // uses the first.
                    effectIndex = 1;
                }
            }
            Transform hitEffect = Object.Instantiate(TorchGlobalPrefabs.Instance._hitEffectList[effectIndex], attacker.position + effectPos, Quaternion.LookRotation(-1 * effectDir)) as Transform;
            if (null != hitEffect)
            {
                hitEffect.localScale = 1.25f * Vector3.one;
            }
            
            return false;
        }

        return true;
    }

    public override bool Process_CustomDebuff(TorchCharacterController.DebuffType debuffType, float duration)
    {
        // Reports true for every debuff type and duration.
        return true;
    }
    #endregion

    #region Coroutines
    IEnumerator Change_IllumBoost(BreathCase breathCase, BreathElemental elemental, float duration)
    {
        // A right breath leaves the left neck unlit and a left breath leaves the right neck unlit.
        // Both necks glow for e_Both.
        SkinnedMeshRenderer smrLeft = (breathCase != BreathCase.e_Right) ? _leftNeckRenderer : null;
        SkinnedMeshRenderer smrRight = (breathCase != BreathCase.e_Left) ? _rightNeckRenderer : null;

        if(elemental == BreathElemental.e_Fire)
        {
            if (null != smrLeft) smrLeft.material.SetColor("_IllumColor", _fireIllumColor);
            if (null != smrRight) smrRight.material.SetColor("_IllumColor", _fireIllumColor);
        }
        else if(elemental == BreathElemental.e_Poison)
        {
            if (null != smrLeft) smrLeft.material.SetColor("_IllumColor", _poisonIllumColor);
            if (null != smrRight) smrRight.material.SetColor("_IllumColor", _poisonIllumColor);
        }

        float accumTime = 0f;
        float boostFactor = 0f;
        while(accumTime < duration)
        {
            // The glow ramps linearly from the original boost to _maxIllumBoost across the
            // duration, updated once per frame.
            boostFactor = Mathf.Lerp(_originalIllumBoost, _maxIllumBoost, (accumTime / duration));
            if (null != smrLeft) smrLeft.material.SetFloat("_IllumBoost", boostFactor);
            if (null != smrRight) smrRight.material.SetFloat("_IllumBoost", boostFactor);

            yield return null;
            accumTime += Time.deltaTime;
        }

        accumTime = 0f;
        while(accumTime < 5f)
        {
            // The fade also divides by duration, and Mathf.Lerp clamps t at 1. So with 1.1 s the
            // glow is back at the original value after 1.1 s and held there until the 5 s loop
            // ends.
            boostFactor = Mathf.Lerp(_maxIllumBoost, _originalIllumBoost, (accumTime / duration));
            if (null != smrLeft) smrLeft.material.SetFloat("_IllumBoost", boostFactor);
            if (null != smrRight) smrRight.material.SetFloat("_IllumBoost", boostFactor);

            yield return null;
            accumTime += Time.deltaTime;
        }

        // Leaves each lit neck at the original boost once the fade is over.
        if (null != smrLeft) smrLeft.material.SetFloat("_IllumBoost", _originalIllumBoost);
        if (null != smrRight) smrRight.material.SetFloat("_IllumBoost", _originalIllumBoost);
    }
    #endregion

    #region Overrides


    public override bool DisplayCustomHitDamage ( Transform hitDamage, int damageSeqIndex ) {

		// In phases 1 to 3 the damage number is placed 3 units ahead of the local player and
		// raised 0.5 per sequence index. A ranged player's index 2 sits at 4.5 + 1.0 = 5.5 units.
		// Phase 0 returns false and leaves the position untouched.
		if(_aiController.aiContext._currPhaseIndex == 1)
		{
			float damageDisplayHeight = _isPCMeleeClass ? 3.8f : 4.5f;
			hitDamage.position = _localPCController.transform.position + (3.0f * _localPCController.transform.forward) + ((damageSeqIndex*0.5f) + damageDisplayHeight) * Vector3.up;
			return true;
		}
		else if(_aiController.aiContext._currPhaseIndex == 2 || _aiController.aiContext._currPhaseIndex == 3)
		{
			float damageDisplayHeight = _isPCMeleeClass ? 3.8f : 4.5f;
            hitDamage.position = _localPCController.transform.position + (3.0f * _localPCController.transform.forward) + ((damageSeqIndex*0.5f) + damageDisplayHeight) * Vector3.up;
			return true;
		}
        return false;
    }

	
	protected override void startFleeCutScene()
    {
        // Sets both neck glows back to the original boost.
        _leftNeckRenderer.material.SetFloat("_IllumBoost", _originalIllumBoost);
        _rightNeckRenderer.material.SetFloat("_IllumBoost", _originalIllumBoost);
    }

	#endregion

}
