using UnityEngine;
using System.Collections;
using obritia.Common;

public class TorchAIStrategy : MonoBehaviour {
    #region declaration
    public WeaponTrailContext[] _weaponTrailContexts;

    public TorchMobSpawner.MobDialogContext _bossDieDialogContext;

    public AnimationClip _bossCutSceneDieCamClip;
    public AnimationClip _bossCutSceneDieStartClip;
    public AnimationClip _bossCutSceneDieLoopClip;

    public AnimationClip _deadTogetherClip;

    public CamShakeContext[] _shakeContexts;

    public bool _enableSummonWithoutAnim = true;

    //몹 머리위에 별도로 뜨는 국지적인 HP 라벨
    //원래는 prefab을 지정하여 Instantiate하여 문제가 없었지만,
    //프리팹에 HP 컨틀롤러를 짜니까 메모리 부족 에러가 발생하여 name을 통하여 검색, 생성하는 방식으로 전환
    public string _bossHPName = string.Empty;
    #endregion

    void Awake() {
        _aiController = transform.GetComponent<TorchMobAIController>();
    }

    protected virtual void Start() {
        // Trails and their animation events are set up only at high quality, so at other quality
        // settings the trail callbacks never fire.
        if (TorchQualitySetting.Instance.IsHighQuality()) {
            if (null != _weaponTrailContexts) {
                int ii = 0;
                foreach(WeaponTrailContext ctx in _weaponTrailContexts) {
                    if (null != ctx._weaponTrail) {
                        ctx._weaponTrail.Initialize();
                        ctx._weaponTrail.Use = false;
                    }

                    //  이벤트 추가중에 이벤트 추가가 일어날 수 있으니 조심
                    AnimationEvent startEvent = new AnimationEvent();
                    // These strings must match OnStartWeaponTrail and OnEndWeaponTrail, because
                    // the animation event calls the method by name.
                    startEvent.functionName = "OnStartWeaponTrail";
                    // The event index is the entry's position in the array, and
                    // SetActivateWeaponTrail uses it to look the entry up. The index advances even
                    // when the trail is null.
                    startEvent.time = ctx._trailStartTime;
                    startEvent.intParameter = ii;
                    ctx._anim.AddEvent(startEvent);

                    AnimationEvent endEvent = new AnimationEvent();
                    endEvent.functionName = "OnEndWeaponTrail";
                    endEvent.time = ctx._trailEndTime;
                    endEvent.intParameter = ii;
                    ctx._anim.AddEvent(endEvent);

                    ++ii;
                }
            }
        }

        _camController = Camera.main.GetComponent<IsometricCameraController>();

        //보스는 HP 컨트롤러가 boss 타입인 Prefab으로 생성시켜준다
        if (!_bossHPName.Equals(string.Empty)) {
            // The HP bar is made by name rather than from a prefab reference, and only bosses set
            // _bossHPName.
            InGameBossHPController.CreateBossHP(_bossHPName, false);
            showBossEnchantIcons();

            RefreshBossHPContext();
        }

        if (JDConfig.Instance.IsServerControl() && null != _deadTogetherClip) {
            // Under server control the shared death clip replaces the standing death animation.
            _aiController._animContext.dead_standingAnim = _deadTogetherClip;
        }
    }

    // Update is called once per frame
    protected virtual void Update() {
    }

    protected void showBossEnchantIcons() {
        if (!_bossHPName.Equals(string.Empty)) {
            InGameBossHPController.ShowEnchant(_aiController.aiContext);
        }

    }

    void OnDisable() {
        // The bar is destroyed only when this component is disabled or the object is destroyed.
        // Deactivating the GameObject leaves activeSelf false, so the bar stays.
        if (gameObject.activeSelf) {
            if (!_bossHPName.Equals(string.Empty)) {
                InGameBossHPController.DestroyBossHP();
            }
        }
    }

    protected void SetActivateWeaponTrail(int index, bool active) {
        WeaponTrailContext weapTrailCtx = _weaponTrailContexts[index];
        if (null == weapTrailCtx._weaponTrail) {
            return;
        }
        weapTrailCtx._weaponTrail.Emit = active;
        if (active)
        {
            weapTrailCtx._weaponTrail.Use = true;
        }
        else
        {
            // Clearing on stop drops the old segments so the next swing does not join onto the
            // last one.
            weapTrailCtx._weaponTrail.Clear();
            weapTrailCtx._weaponTrail.Use = false;
        }
    }

    void OnStartWeaponTrail(int index) {
        SetActivateWeaponTrail(index, true);
    }

    void OnEndWeaponTrail(int index) {
        SetActivateWeaponTrail(index, false);
    }



    #region iPhase_callbacks

    /// <summary>
    /// Called after choosing Attack Context before jumping State. 
    /// Could decide whether this attack would be executed or not.
    /// </summary>
    /// <param name="ctx">Context.</param>
    public virtual bool IsAttackable(TorchMobAIController.AttackContext ctx) {
        // The default allows every attack. Subclasses return false to veto one before the state
        // change.
        return true;
    }

    public virtual void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx) {
    }

    public virtual void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx) {
    }

    public virtual void CancelAttack(Transform currTarget) {
    }

    /// <summary>
    /// Raises the attack hit event.
    /// </summary>
    public virtual void AttackHit_Local(TorchCharacterController targetController, uint skillIndex, uint comboIndex, uint hitDetectIndex, int damage, TorchCharacterController.HitStatusAttr applyAttr) {

    }

    /// <summary>
    /// Calculates the damage.
    /// </summary>
    public virtual void CalcDamage(Transform attacker, TorchCharacterController.DamageType damageType, ref int damage, ref bool isCritical, TorchCharacterController.HitStatusAttr attr) {

    }

    /// <summary>
    /// Processs the hit_ status attribute.
    /// </summary>
    /// <returns><c>true</c>, if hit_ status attribute was processed, <c>false</c> otherwise.</returns>
    /// <param name="attr">Attr.</param>
    public virtual bool ProcessHit_StatusAttr(TorchCharacterController.HitStatusAttr attr) {
        // Each processed hit refreshes the boss bar, so it follows _currHP.
        RefreshBossHPContext();

        return true; 
    }

    public virtual void RefreshBossHPContext() {
        if (false == string.IsNullOrEmpty(this._bossHPName))
            InGameBossHPController.SetHP(_aiController._currHP, _aiController._MaxHP);
    }

    /// <summary>
    /// Processes the custom hit notify.
    /// </summary>
    /// <returns><c>true</c>, 디폴트 notify 처리까지 하고 싶다면 true 리턴, <c>false</c>Process_NotifyParade, Process_HitFly 같이 커스터마이징 한 후, 디폴트 처리까지 하고 싶지 않다면 false 리턴하면 된다.</returns>
    /// <param name="attacker">Attacker.</param>
    /// <param name="applyAttr">Apply attr.</param>
    public virtual bool Process_CustomHitNotify(Transform attacker, TorchCharacterController.HitStatusAttr applyAttr, TorchCharacterController.DamageType damageType) {
        return false;
    }

    public virtual bool Process_CustomDebuff(TorchCharacterController.DebuffType debuffType, float duration) {
        return false;
    }

    public virtual bool ProcessHit_Simulated(Transform attacker, Vector3 attackPos, uint skillIndex, uint comboIndex, uint hitDetectIndex, obritia.Game.DamageNoti.TargetInfo targetInfo, obritia.Common.DebuffInfo debuffInfo) {
        return true;
    }

    /// <summary>
    /// Processes the hit_ local.
    ///
    /// Recommand returns true.
    /// </summary>
    /// <returns><c>true</c>, if hit_ local was processed, <c>false</c> otherwise.</returns>
    /// <param name="attacker">Attacker.</param>
    /// <param name="damageType">Damage type.</param>
    /// <param name="applyAttr">Hit attr.</param>
    public virtual bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, TorchCharacterController.DamageType damageType, int damage, TorchCharacterController.HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY) {
        return true;
    }

    /// <summary>
    /// Raises the dead start event.
    /// </summary>
    public virtual void NotifyKillStart(Transform attacker, Vector3 attackPos) {
        if (!_bossHPName.Equals(string.Empty)) {
            InGameBossHPController.SetVisible(false);
        }

        if (JDConfig.Instance.IsSingleNormal() && null != _bossCutSceneDieStartClip) {
            // The start clip goes into whichever death slot is in use: the fly slot if it holds a
            // clip, otherwise the standing slot. That makes the death state play it.
            if (null != _aiController._animContext.dead_FlyAnim) {
                _aiController._animContext.dead_FlyAnim = _bossCutSceneDieStartClip;
            }
            else {
                _aiController._animContext.dead_standingAnim = _bossCutSceneDieStartClip;
            }
            // The coroutine is started by its name, so renaming Process_SeqBossKillAnim breaks
            // this call.
            StartCoroutine("Process_SeqBossKillAnim");
        }
    }

    IEnumerator Process_SeqBossKillAnim() {
        // The wait ends 0.1 s early to match the 0.1 s cross-fade. A 2.5 s start clip waits 2.4 s
        // and then blends into the loop. The clip must be registered on the Animation component.
        yield return new WaitForSeconds(_aiController.GetComponent<Animation>()[_bossCutSceneDieStartClip.name].length - 0.1f);

        if (null != _bossCutSceneDieLoopClip) {
            _aiController.GetComponent<Animation>().CrossFade(_bossCutSceneDieLoopClip.name, 0.1f, PlayMode.StopAll);
        }
    }

    public Transform RunBossDieConversation() {
        Transform conversation = Instantiate(_bossDieDialogContext._dialogPrefab, transform.position, transform.rotation) as Transform;
        if (null != conversation) {
            MobConversationController mobConv = conversation.GetComponent<MobConversationController>();
            if (null != mobConv) {
                mobConv.Init(_bossDieDialogContext);
            }
        }

        return conversation;
    }

    public virtual void NotifyKillEnd() {

    }

    public virtual void EndHitState(TorchCharacterController.HitStatusAttr hitAttr) {
    }

    public virtual void Recycle() {
    }

    public virtual void StartWarp() {

    }

    public virtual void EndWarp() {

    }

    public virtual void StartPhaseTrans(TorchMobAIController.PhaseTransContext ctx) {

    }

    public virtual void EndPhaseTrans() {

    }

    public virtual void SpawnEnd() {
    }
    #endregion

    #region Protected Interface
    protected TorchMobAIController _aiController;
    protected IsometricCameraController _camController;
    #endregion

    #region SubClass
    [System.Serializable]
    public class WeaponTrailContext {
        public MeleeWeaponTrail _weaponTrail;
        public AnimationClip _anim;
        public float _trailStartTime;
        public float _trailEndTime;
    }

    //  animator가 cameraShake 이벤트를 나타내는 자료구조 이지만 AIStrategy에 있을 필요가 있다.
    //  animator와 별개로 cameraShake가 필요한 goods가 있기 때문이다.
    [System.Serializable]
    public class CamShakeContext {
        public AnimationClip _anim;
        public float _shakeTime;

        //카메라 쉐이크 효과 이름
        //여러개의 shake가 동시에 일어날 수 있다.
        public string _camShakeName;
        public float _camShakeDuration;
        //카메라 쉐이크를 동반하는 사운드
        //동시에 사운드가 나면 platform사운드가 많이 깨지니까 그냥 하나로 통일한다.
        public AudioClip _sound;

        //blur 효과 지속시간
        public float _blurDuration;
    }
    #endregion

    public virtual bool DisplayCustomHitDamage(Transform hitDamage, int damageSeqIndex) { return false; }
#region Override
    /// <summary>
    /// The base value is 1.0. Subclasses override it per mob.
    /// </summary>
    public virtual float AddAttackPer { get { return 1.0f; } }
#endregion
}
