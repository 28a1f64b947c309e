/*
 * Works like the worm strategy, with attack_spawn and skill index 3 for the end of the chase. In
 * chase mode the run speed and clips are swapped, a child effect is added, the HP bar is hidden,
 * and both invincibility and the collider are toggled. LateUpdate, client only, starts attack 3
 * once the worm is within about 1.73 units or the chase time runs out. A hit from skill 3 moves
 * the worm onto its target and restarts the idle effect's particles.
 */
using UnityEngine;

public class TorchAIStrategy_Worm_Krogoth : TorchAIStrategy
{
  /// <summary>
  /// Attack index that LateUpdate triggers and that AttackHit_Local checks for.
  /// </summary>
  private const int SKILL_INDEX_GROUND_CHASE_SPAWN = 3;
  
  public Transform _wormIdleEffect;
  public AnimationClip _groundIdleAnim;
  public AnimationClip _groundMoveAnim;
  public Transform _groundChasePrefab;
  /// <summary>
  /// Chase effect made when a chase begins and destroyed with a delay when it ends.
  /// </summary>
  private Transform _groundChaseInst;
  private float _accumGroundChaseTime;

  /// <summary>
  /// The surfaced clips, saved at Start so they can be put back when a chase ends.
  /// </summary>
  private AnimationClip _normalIdleAnim;
  private AnimationClip _normalMoveAnim;

  private bool _isGroundChasing;
  public float _groundChaseSpeed = 9f;
  public float _maxGroundChaseTime = 5.0f;

  // ==================================================================================
  // life cycle
  // ==================================================================================
  protected override void Start()
  {
    base.Start();
    _normalIdleAnim = _aiController._animContext.idleAnim;
    _normalMoveAnim = _aiController._animContext.runAnim;
  }

  public override void Recycle()
  { }

  /// <summary>
  /// attack_spawn is allowed only while chasing, and every other attack only while surfaced.
  /// </summary>
  public override bool IsAttackable(TorchMobAIController.AttackContext ctx)
  {
    // server only interest to attack_spawn
    if (ctx.attackAnim.name == "attack_spawn")
    {
      return _isGroundChasing;
    }
    else
    {
      return (!_isGroundChasing);
    }
  }

  public override void SpawnEnd()
  {
    if (null != _wormIdleEffect)
    {
      _wormIdleEffect.gameObject.SetActive(true);
    }
  }

  private void SetGroundChaseContext(bool isGroundChase)
  {
    _isGroundChasing = isGroundChase;

    // Run speed is _groundChaseSpeed while chasing and 0 while surfaced.
    _aiController._animContext.runSpeed = _isGroundChasing ? _groundChaseSpeed : 0;
    _aiController._animContext.idleAnim = _isGroundChasing ? _groundIdleAnim : _normalIdleAnim;
    _aiController._animContext.runAnim = _isGroundChasing ? _groundMoveAnim : _normalMoveAnim;

    if (_isGroundChasing)
    {
      _groundChaseInst = Instantiate(_groundChasePrefab, transform.position, transform.rotation) as Transform;
      _groundChaseInst.parent = transform;
      _groundChaseInst.localPosition = 0.1f * Vector3.up;

      _aiController.HideHPBar();
    }
    else
    {
      if (null != _groundChaseInst)
      {
        // Destroyed after a 0.4 second delay; the reference is cleared at once.
        Destroy(_groundChaseInst.gameObject, 0.4f);
        _groundChaseInst = null;
      }
    }

    if (null != _wormIdleEffect)
    {
      _wormIdleEffect.gameObject.SetActiveRecursively(!isGroundChase);
    }

    _aiController.EnableInvincible(_aiController, _isGroundChasing);
    // The collider is turned off for the chase as well as the invincibility; this requires a
    // Collider on the same object.
    GetComponent<Collider>().enabled = !_isGroundChasing;
    _accumGroundChaseTime = 0;
  }

  public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
  {
    if (ctx.attackAnim.name == "attack_spawn")
    {
      SetGroundChaseContext(false);
    }
  }

  public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
  {
    if (ctx.attackAnim.name == "disappear")
    {
      SetGroundChaseContext(true);
    }
  }

  public override void AttackHit_Local(TorchCharacterController targetController,
                                       uint skillIndex, uint comboIndex, uint hitDetectIndex,
                                       int damage, TorchCharacterController.HitStatusAttr applyAttr)
  {
    // On a hit from skill 3, the worm moves to the target and Clear then Play restarts its idle
    // particles.
    if (skillIndex == SKILL_INDEX_GROUND_CHASE_SPAWN)
    {
      _aiController.SetPositionForcely(targetController.transform.position, false, false);

      if (null != _wormIdleEffect)
      {
        ParticleSystem[] emitter = _wormIdleEffect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem em in emitter)
        {
          em.Clear();
          em.Play();
        }
      }
    }
  }

  private void LateUpdate()
  {
    // Under server control the chase is not timed or ended from here.
    if (JDConfig.Instance.IsServerControl())
      return;

    Transform mainTarget = _aiController.GetMainTarget();
    if (_isGroundChasing && (null != mainTarget))
    {
      _accumGroundChaseTime += Time.deltaTime;

      Vector3 targetPos = _aiController.GetMainTarget().position;
      Vector3 diff = targetPos - transform.position; diff.y = 0;
      // A squared distance below 3.0 means within about 1.73 units; for example, (1,0,1) gives 2,
      // which counts as near.
      bool nearTarget = diff.sqrMagnitude < 3.0f;

      if (nearTarget || (_accumGroundChaseTime >= _maxGroundChaseTime)) // reached to target or time out
      {
        // This runs on every frame the condition holds, until the start of attack_spawn clears the
        // chase flag.
        _aiController.AttackTarget(SKILL_INDEX_GROUND_CHASE_SPAWN, false, 0, true, -1f);
      }
    }
  }
}
