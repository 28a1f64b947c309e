/*
 * Runs a boss's special behaviour. The attack04 "land impact" coroutine turns off the boss's
 * collider and shadow casting during a warning delay. It then pins the boss to a spot just in
 * front of the target while the shadow darkens, and spawns an impact effect at that spot. On
 * death, it hides the HP bar, plays an optional camera cinematic and an Inn-only dialog, and
 * brings in a ShelobQueen with this mob's drop boxes. After a delay, the boss's renderers are
 * hidden and the queen is revealed at _dieQueenBody.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_Shelob : TorchAIStrategy
{
    public TorchMobSpawner.SpawnCinematicContext _dieCinematic;
    public TorchMobSpawner.MobDialogContext _dieDialogContext;

    /// <summary>
    /// Seconds from the start of attack04 until the impact position is locked and the shadow is
    /// shown again.
    /// </summary>
    public float _groundImpactWarningTime;
    /// <summary>
    /// Total seconds from the start of attack04 to the impact, measured from the same start as the
    /// warning time, so the locked phase lasts _groundImpactTime - _groundImpactWarningTime.
    /// </summary>
    public float _groundImpactTime;
    public Transform _groundImpactEffect;

    /// <summary>
    /// Set in NotifyKillStart and read later by Process_DissolveMesh.
    /// </summary>
    private Transform _spawnedQueen;
    public float _dieDissolveDelay;
    public Transform _dieQueenBody;

    private bool _isGroundImpactPosLocked;
    /// <summary>
    /// Seconds spent in the locked phase; reset when the lock starts and advanced only while a
    /// shadow component exists.
    /// </summary>
    private float _isGroundImpactWaitAccumTime;
    private Vector3 _groundImpactPos = Vector3.zero;
    private TorchCharacterShadow _charDynamicShadow;

	protected override void Start()
	{
        base.Start();

        if (null != _aiController._dynamicShadow)
        {
            // Cached so the attack coroutine and LateUpdate can change cast distance and
            // lightness; it stays null when the controller has no dynamic shadow.
            _charDynamicShadow = _aiController._dynamicShadow.GetComponent<TorchCharacterShadow>();
        }
	}

	// 최초 타격 시 Dying 코드로 빠지면서 무적 등의 특수 구현
    public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
    {
        // searh 패턴
        if (ctx.attackAnim.name != "attack04")   // probSwitch로 구분된게 아니라 단순히 이번 attackAnim이 무엇인가로 분기
        {
            return;
        }
        StartCoroutine(Process_LandImpactAttack(currTarget, ctx));
    }
    IEnumerator Process_LandImpactAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
    {
        _aiController.EnableCharShadow(false);

        float originalShadowCastDist = 0.0f;
        if (null != _charDynamicShadow)
        {
            originalShadowCastDist = _charDynamicShadow._shadowCastDist;
            _charDynamicShadow._shadowCastDist = 0.0f;
        }
        // The collider stays off until the impact moment, so the boss can't be hit or collide
        // during the approach.
        transform.GetComponent<Collider>().enabled = false;

        if (_groundImpactWarningTime > 0.0f)
        {
            yield return new WaitForSeconds(_groundImpactWarningTime);
        }

        if (null != _charDynamicShadow)
        {
            _charDynamicShadow._shadowCastDist = originalShadowCastDist;
        }
        // The landing spot is fixed at this moment, 1.5 units ahead of where the target faces, so
        // later target movement doesn't change it.
        _groundImpactPos = currTarget.position + 1.5f * currTarget.forward;
        _isGroundImpactPosLocked = true;
        _isGroundImpactWaitAccumTime = 0.0f;

        // 몹도 가리도록 설정
        _aiController.EnableCharShadow(true);

        // Example: impact 2.0 and warning 0.5 give 1.5 seconds of locked wait; if impact is not
        // larger than warning, the impact happens right away.
        float waitTime = _groundImpactTime - _groundImpactWarningTime;
        if (waitTime > 0.0f)
        {
            yield return new WaitForSeconds(waitTime);
        }
        transform.GetComponent<Collider>().enabled = true;
        if (null != _groundImpactEffect)
        {
            GameObject.Instantiate(_groundImpactEffect, _groundImpactPos, Quaternion.identity);
        }
        // Releasing the lock stops LateUpdate from snapping the position and changing shadow
        // lightness.
        _isGroundImpactPosLocked = false;
    }

    void ApplyDieCinematic()
    {
        if (_dieCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam)
        {
            return;
        }
        // The camera follows this boss's transform during the cinematic.
        _dieCinematic._context_FollowMaxCam._baseObj = transform;
        _dieCinematic._context_FollowMaxCam._overridePCPos = true;

        // UI에게 혼동을 주지 않도록 즉시 transition
        _camController.ChangeCamMode_FollowMaxCam(_dieCinematic._context_FollowMaxCam, 8);
    }

    void ApplyDieConversation()
    {
        if (Network.Instance._roomContext.sectionType_ != obritia.Common.SectionType.eSection_Inn)
        {
            return;
        }
        // Stopping by the same string name first keeps only one dialog coroutine running if death
        // is reported twice.
        StopCoroutine("Process_ConversationDialog");
        StartCoroutine("Process_ConversationDialog");
    }
    IEnumerator Process_ConversationDialog()
    {
        if (_dieDialogContext._showDelay > 0)
        {
            yield return new WaitForSeconds(_dieDialogContext._showDelay);
        }

        // The dialog appears at the boss's position and rotation and is set up with the whole die
        // dialog context.
        Transform dialogInst = GameObject.Instantiate(_dieDialogContext._dialogPrefab, transform.position, transform.rotation) as Transform;
        if (null != dialogInst)
        {
            MobConversationController conversationController = dialogInst.GetComponent<MobConversationController>();
            if (null != conversationController)
            {
                conversationController.Init(_dieDialogContext);
            }
        }
    }
	
    public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
    {
        // ui hide
        InGameBossHPController.SetVisible(false);

        // The HP bar is hidden on every client; the cinematic, dialog and queen handling are
        // skipped when the server controls this mob.
        if (JDConfig.Instance.IsServerControl())
        {
            return;
        }

        // 카메라 연출
        ApplyDieCinematic();
        ApplyDieConversation();

        bool spawnLevelProcessed = true;

        // A nonzero id means the queen already exists as an object; it is moved here and
        // activated, and keeps its own level. If it can't be found, the method returns and no
        // dissolve runs.
        if (_aiController.aiContext.killSpawnObjectId != 0)
        {
            _spawnedQueen = ObjectManager.Instance.FindObject(_aiController.aiContext.killSpawnObjectId);
            if (null == _spawnedQueen)
            {
                return;
            }
            _spawnedQueen.transform.position = transform.position;
            _spawnedQueen.transform.rotation = transform.rotation;
            _spawnedQueen.gameObject.SetActive(true);

            spawnLevelProcessed = false;
        }
        else
        {
            // With no id, a queen is spawned locally with this mob's enchant type, and its level
            // is copied from this mob below.
            _spawnedQueen = ObjectManager.Instance.SpawnObject((uint)TorchRaceContext.eRaceID.e_ShelobQueen, transform.position, transform.rotation, 0/*client*/, _aiController.aiContext._currEnchantType);
        }

        if (null != _spawnedQueen)
        {
            TorchMobAIController spawnedController = _spawnedQueen.GetComponent<TorchMobAIController>();
            if (null != spawnedController)
            {
                if (spawnLevelProcessed)
                {
                    spawnedController.Level = _aiController.Level;
                }

                // The queen is marked as warping until Process_DissolveMesh places it.
                spawnedController.aiContext._isWarping = true;
                for (int i = 0; i < _aiController._dropBoxIds.Count; ++i)
                {
                    spawnedController._dropBoxIds.Add(_aiController._dropBoxIds[i]);
                }

                // The drop box ids are moved to the queen so drops come from it rather than from
                // this dying mob.
                _aiController.ClearItemDropList();
            }
        }

        // Zero scale hides the queen until the dissolve delay ends.
        _spawnedQueen.localScale = Vector3.zero;
        StartCoroutine("Process_DissolveMesh");
    }
    IEnumerator Process_DissolveMesh()
    {
        if (_dieDissolveDelay > 0)
        {
            yield return new WaitForSeconds(_dieDissolveDelay);
        }

        Renderer[] meshRenderers = transform.GetComponentsInChildren<Renderer>();
        if (null != meshRenderers)
        {
            foreach (Renderer renderer in meshRenderers)
            {
                // Every child renderer is turned off, which makes the boss body vanish as the
                // queen appears.
                renderer.enabled = false;
            }
        }

        // 마지막 collider활성화 타이밍과 어긋나지 않도록 유지한다.
        _spawnedQueen.localScale = Vector3.one;
        _spawnedQueen.position = _dieQueenBody.position;
        _spawnedQueen.rotation = transform.rotation;

        TorchMobAIController controller = _spawnedQueen.GetComponent<TorchMobAIController>();
        if (null != controller)
        {
            controller.aiContext._isWarping = false;
            // If the queen can't be set on the floor at the body position, it falls back to this
            // boss's own position.
            if (!controller.SetOnFloor())
            {
                _spawnedQueen.position = transform.position;
            }
        }
    }

    public override void NotifyKillEnd()
    {
        // HP바 등 이펙트 없이 즉시 사라지도록 숨겨버렸기에 따로 visible을 갱신해줄 필요가 없다.        
    }

    void LateUpdate()
    {
        if (_isGroundImpactPosLocked)
        {
            // Snapping in LateUpdate overrides any movement applied earlier in the frame.
            transform.position = _groundImpactPos;

            if (null != _charDynamicShadow)
            {
                float addtionalWaitTime = _groundImpactTime - _groundImpactWarningTime;
                // Mathf.Lerp clamps its factor to 0..1. Example: with a 1.5 second wait, after
                // 0.75 seconds the factor is 0.5 and lightness is 0.675; after 1.5 seconds it
                // stays at 0.4.
                _charDynamicShadow._shadowLightness = Mathf.Lerp(0.95f, 0.4f, _isGroundImpactWaitAccumTime / addtionalWaitTime);
                _isGroundImpactWaitAccumTime += Time.deltaTime;
            }
        }
    }
}
