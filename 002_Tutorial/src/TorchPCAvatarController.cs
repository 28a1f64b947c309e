/*
 * Drives an AI-controlled avatar from a coroutine that repeatedly picks a target and then attacks
 * it with a skill, walks straight toward it, or follows a computed path around obstacles. Targets
 * are chosen by scoring nearby colliders on distance plus how far they lie off the avatar's
 * facing, with a virtual bias hook, and items or background objects can also become targets. Path
 * requests go through the Seeker, whose callback stores the waypoints that the coroutine then
 * steps through. The found path, the waypoint index and the move-along-path flag are shared
 * between these steps and are always cleared together by ResetPathFinding. Subclasses supply the
 * actual movement, skill choice and skill use through virtual methods; the base versions do
 * nothing or report that no skill is usable.
 */
using UnityEngine;
using System.Collections;
using Pathfinding;

public class TorchPCAvatarController : MonoBehaviour
{
    /// <summary>
    /// Tuning values for the AI loop; each probability is compared against Random.Range(0,1), so 0
    /// disables the related choice and 1 makes it certain.
    /// </summary>
    public class AvatarContext
    {
        /// <summary>
        /// Time.time of the last target pick; a random target switch is only tried once more than
        /// TARGET_SWITCH_INTERVAL seconds have passed since it.
        /// </summary>
        public float _lastTargetSelectTime = 0f;

        /// <summary>
        /// Only tested for being above zero in IsNeedToFindAnotherAttackTarget; with the default 0
        /// that check always reports false.
        /// </summary>
        public float _minEnemyTargetingDist_Always = 0f;
        public float _probAttack = 0.5f;
        /// <summary>
        /// Multiplied by a random factor between 0.5 and 1.2 before a follow-up attack, so 1 gives
        /// a pause of 0.5 to 1.2 seconds; 0 skips the pause.
        /// </summary>
        public float _minAttackInterval = 1f;
        public float _probTargetSwitch = 0.3f;
        public float _probSelectTargetItem = 0.5f;
        public float _probWanderAfterAttack = 0.6f;
    };

    /// <summary>
    /// Seconds; with _probTargetSwitch at 0.3, each decision pass after these 10 seconds has a 30%
    /// chance to look for a new target.
    /// </summary>
    const float TARGET_SWITCH_INTERVAL = 10f;

    protected TorchCharacterController  _charController;

    /// <summary>
    /// Added at runtime in Start rather than expected on the object.
    /// </summary>
    protected Seeker                    _pathFinderLogic = null;
    protected Transform             _currTarget = null;
    protected Transform             _prevTarget = null;
    protected Path                  _foundPath = null;
    /// <summary>
    /// -1 means no path is being followed; otherwise it indexes the waypoint in
    /// _foundPath.vectorPath currently being walked to.
    /// </summary>
    protected int                   _currWayPointIndex = -1;
    protected bool                  _isMoveAlongPath = false;
    /// <summary>
    /// Set after a pass spent in the attack state, and makes the next skill use wait on
    /// _minAttackInterval.
    /// </summary>
    protected bool                  _isPrevAttackState = false;
    protected AvatarContext         _avatarContext = new AvatarContext();

    /// <summary>
    /// FindTarget queries only the PC and mob layers with this mask.
    /// </summary>
    protected int _targetingLayerMask = TorchCharacterController.charMobLayerMask | TorchCharacterController.charPCLayerMask;

    /// <summary>
    /// The coroutine is started by name so ActivateAvatarAI can stop it by the same string; it
    /// begins with a wait, so the controller lookup here happens before any use of it.
    /// </summary>
    protected virtual void Start()
    {
        _charController = this.transform.GetComponent<TorchCharacterController>();
        _pathFinderLogic = this.gameObject.AddComponent<Seeker>();

        StartCoroutine("Process_AvatarAI");
    }

    //--------------------------------------------------------------------------------------
    public void ActivateAvatarAI(bool active)
    {
        // Stopping first means reactivation never leaves two AI loops running; a restarted loop
        // begins again with its staggered delay.
        StopCoroutine("Process_AvatarAI");

        if(active == true)
        {
            StartCoroutine("Process_AvatarAI");
        }
    }

    //--------------------------------------------------------------------------------------
    private Transform FindItems(float targetingRadii)
    {
        // Returns the item collider nearest on the horizontal plane within the radius, or null
        // when none overlaps.
        Collider[] itemColliders = Physics.OverlapSphere(this.transform.position, targetingRadii, TorchCharacterController.itemLayerMask);
        float minDist = 10000f;
        Transform nearestItem = null;

        foreach(Collider itemCollider in itemColliders)
        {
            Vector3 dirToItem = itemCollider.transform.position - this.transform.position;
            dirToItem.y = 0f;

            float dist = dirToItem.magnitude;
            if(dist < minDist)
            {
                minDist = dist;
                nearestItem = itemCollider.transform;
            }
        }

        return nearestItem; 
    }

    /// <summary>
    /// Added to each candidate's score in FindTarget; lower scores win, so a negative bias favours
    /// a target. The base adds nothing.
    /// </summary>
    protected virtual float GetTargetingScoreBias(Transform target, float currentScore)
    {
        return 0f;
    }
    //--------------------------------------------------------------------------------------
    private void FindTarget(float targetingRadii, Transform targetToExcept = null)
    {
        // A dead avatar keeps its current and previous targets unchanged.
        if(_charController.GetCharState() == TorchCharacterController.eCharState.e_Dead)
        {
            return;
        }

        Vector3 dirAvatarCurrent = this.transform.forward;

        Transform chosenTarget = null;
        bool bIsMeele = TorchRaceContext.IsUserMeeleRace(_charController.GetObjectType());

        // Only candidates scoring below 1000 can be chosen; at a 90 radius plain scores stay near
        // 93 at most, so only a large bias excludes one.
        float minScore = 1000f;

        Collider[] targetColliders = Physics.OverlapSphere(this.transform.position, targetingRadii, _targetingLayerMask);
        for(int i=0; i<targetColliders.Length; ++i)
        {
            if(targetColliders[i].transform == targetToExcept)
            {
                continue;
            }

            TorchCharacterController opponentController = targetColliders[i].transform.GetComponent<TorchCharacterController>();

            // In labyrinth or tower rooms breakable objects are never targeted; the cast yields
            // null for any other controller type.
            if (JDConfig.Instance.IsLabyrinthOrTowerRoom())
            {
                BgBreakableBehaviour breakableBehaviour = opponentController as BgBreakableBehaviour;
                if (breakableBehaviour)
                    continue;
            }

            // Colliders on the PC, mob or background-object layers are dropped when they have no
            // controller, are dead, share this avatar's team, or are waiting for ring-out.
            if(((targetColliders[i].transform.gameObject.layer == TorchCharacterController.charPCLayer) ||
               (targetColliders[i].transform.gameObject.layer == TorchCharacterController.charMobLayer) ||
               (targetColliders[i].transform.gameObject.layer == TorchCharacterController.bgObjLayer))
               && ( (null == opponentController) ||
                   (opponentController.GetCharState() == TorchCharacterController.eCharState.e_Dead) ||
                   (opponentController.GetTeamID() == this._charController.GetTeamID()) ||
                   (opponentController._isWaitForRingOut == true) ))
            {
                continue;
            }

            // Ring-out objects are never targets.
            RingOutObjBehaviour ringOutObjBehaviour = opponentController as RingOutObjBehaviour;
            if (null != ringOutObjBehaviour)
                continue;

            Vector3 dirToTarget = targetColliders[i].transform.position - this.transform.position;
            dirToTarget.y = 0f;
            float similarity = 0f;
            float directionPriority = 0f;
            directionPriority = bIsMeele?1.5f:1f; // user는 근접 캐릭터이므로 방향성이 더 중요하다.
            similarity = Vector3.Dot(dirAvatarCurrent, dirToTarget.normalized);

            // Example: an enemy 5 units straight ahead scores 5 + 0 = 5; one 4 units behind scores
            // 4 + 1.5 × 2 = 7 for melee or 4 + 2 = 6 otherwise, so the one ahead wins either way.
            float score = dirToTarget.magnitude + directionPriority * (1f - similarity);

            float abilityBias = GetTargetingScoreBias(targetColliders[i].transform, score);
            score += abilityBias;
            if(score < minScore)
            {
                minScore = score;
                chosenTarget = targetColliders[i].transform;
            }
        }

        // Always overwritten, with null when nothing qualifies, so callers that need a fallback
        // must restore the old target themselves.
        _prevTarget = _currTarget;
        _currTarget = chosenTarget;
        _avatarContext._lastTargetSelectTime = Time.time;
    }

    //--------------------------------------------------------------------------------------
    private void HandleMovePathFinding()
    {
        // Does nothing while no path is followed; it only switches waypoints, and the steady
        // movement between them is left to MoveAvatar.
        if(_currWayPointIndex == -1)
            return;

        float speed = _charController._animContext.runSpeed;
        Vector3 nextWay = _foundPath.vectorPath[_currWayPointIndex];
        float moveDist = speed * Time.deltaTime;
        Vector3 dirToWay		= nextWay - this.transform.position;
        dirToWay.y				= 0f;

        // Vector from where the avatar will be after this frame's step to the waypoint; a dot
        // below -0.97 with dirToWay means that step would carry it past the waypoint.
        Vector3 dirToWayMove	= nextWay - (this.transform.position + (moveDist * this.transform.forward));
        dirToWayMove.y			= 0f;


        // The arrival radius scales with speed: a run speed of 5 gives 1 unit, compared squared
        // against dirToWay.
        float minMoveRadii = 0.2f * speed;
        if(dirToWay.sqrMagnitude < (minMoveRadii * minMoveRadii) || Vector3.Dot(dirToWay, dirToWayMove) < -0.97f)
        {
            ++_currWayPointIndex;
            // After the last waypoint the path is cleared, so the coroutine requests a fresh one
            // on a later pass.
            if(_currWayPointIndex == _foundPath.vectorPath.Count)
            {	
                ResetPathFinding();
            }
            else
            {
                MoveAvatar(_foundPath.vectorPath[_currWayPointIndex]);
            }
        }
    }

    /// <summary>
    /// The base does nothing; the AI calls it with the avatar's own position to make it stop.
    /// </summary>
    protected virtual void MoveAvatar(Vector3 targetPos)
    {
    }
    //--------------------------------------------------------------------------------------
    private void ResetPathFinding()
    {
        // HandleMovePathFinding depends on the index returning to -1 here to stay idle.
        _isMoveAlongPath			= false;
        _foundPath  				= null;
        _currWayPointIndex			= -1;
    }
    /// <summary>
    /// The base only drops the current route, so the avatar does not resume a stale path after a
    /// skill.
    /// </summary>
    protected virtual void UseSkill(int skillIndex)
    {
        ResetPathFinding();
    }
    //--------------------------------------------------------------------------------------
    private void FindAndChaseTarget(Transform targetToExcept = null)
    {
        // Searches a 90-unit radius, skipping the given transform.
        this.FindTarget(90f, targetToExcept);

        if(null != _currTarget)
        {
            // Clearing first keeps a stale waypoint index from being used while the new path
            // request is pending.
            ResetPathFinding();
            _pathFinderLogic.StartPath(this.transform.position, _currTarget.position, OnPathComplete);
        }
    }

    /// <summary>
    /// -1 means no skill is usable at this distance; as the base always returns it, a plain avatar
    /// never attacks.
    /// </summary>
    protected virtual int GetAttackSkillIndex(float dist)
    {
        return - 1;
    }
    //--------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------
    private IEnumerator Process_AvatarAI()
    {
        // Line-of-sight mask: vertical background walls and dynamic obstacles force pathfinding
        // instead of a direct walk.
        int collisionLayerMask = TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;

        // Staggers avatars by object id: id % 3 of 0, 1 or 2 waits 0.4, 1.6 or 2.8 seconds before
        // the first decision.
        yield return new WaitForSeconds(0.4f + 1.2f*(_charController.GetObjectId() % 3));
        while(true)
        {
            // The loop ends once the match is over, except in labyrinth or tower rooms.
            if(DeathMatchContext.Instance.IsGameEnded() && !JDConfig.Instance.IsLabyrinthOrTowerRoom())
                yield break;

            TorchCharacterController.eCharState pcState = _charController.GetCharState();
            // Decisions are only made in cancelable or moving states; the other branches merely
            // wait or react.
            if(_charController.IsCancelableState() || _charController.IsMovingState())
            {
                if(null == _currTarget)
                {
                    // Polls every 0.1 seconds until a target is found, halting any walk meanwhile.
                    while(true)
                    {
                        this.FindAndChaseTarget(null);

                        if(null != _currTarget)
                        {
                            break;
                        }

                        if(_charController.IsMovingState())
                        {
                            this.MoveAvatar(this.transform.position);
                        }
                        yield return new WaitForSeconds(0.1f);
                    }
                }
                else
                {
                    TorchCharacterController targetController = _currTarget.GetComponent<TorchCharacterController>();

                    bool isNeedToSwitchTarget = ((Random.Range(0f, 1f) < _avatarContext._probTargetSwitch) && 
                                                 ((Time.time - _avatarContext._lastTargetSelectTime) > TARGET_SWITCH_INTERVAL));
                    if(isNeedToSwitchTarget ||
                       ((null != targetController) && (targetController.IsDeadReserved() == true)))
                    {
                        Transform oldTarget = _currTarget;

                        // Searches for a different target, may then replace it with the nearest
                        // item within 30 units, and restores the old target if both searches come
                        // up empty, so _currTarget is set after this block.
                        this.FindTarget(90f, _currTarget);
                        if(Random.Range(0f, 1f) < _avatarContext._probSelectTargetItem)
                        {
                            _currTarget = FindItems(30f);
                            _avatarContext._lastTargetSelectTime = Time.time;
                        }
                        if(null == _currTarget)
                        {
                            _currTarget = oldTarget;
                        }

                        targetController  = _currTarget.GetComponent<TorchCharacterController>();
                    }

                    Vector3 distToTarget = _currTarget.position - this.transform.position;
                    distToTarget.y = 0f;
                    float targetDist = distToTarget.magnitude;

                    bool isItem = (null != _currTarget.GetComponent<TorchItemBehaviour>());
                    bool isBgObj = (null != _currTarget.GetComponent<BgObjBehaviour>());

                    // Items within 1 unit are collected on the spot, whatever the current target
                    // is.
                    Collider[] colliders = Physics.OverlapSphere(this.transform.position, 1.0f, TorchCharacterController.itemLayerMask);
                    if(colliders.Length > 0)
                    {
                        foreach(Collider col in colliders)
                        {
                            TorchItemBehaviour buffBallBehaviour = col.transform.GetComponent<TorchItemBehaviour>();
                            if(null != buffBallBehaviour)
                            {
                                buffBallBehaviour.ForcelyTriggerEnter(this.transform);
                            }
                        }
                    }

                    // Only targets with a controller that are neither items nor background objects
                    // count as enemies.
                    bool targetIsEnemy = (null != targetController) && (isBgObj == false) && (isItem == false);
                    if(targetIsEnemy)
                    {
                        int skillIndex = GetAttackSkillIndex(targetDist);
                        // Combat range is both colliders' z half-extents plus 1; extents of 0.5
                        // and 0.5 give 2 units.
                        float minCombatDist = transform.GetComponent<Collider>().bounds.extents.z + _currTarget.transform.GetComponent<Collider>().bounds.extents.z + 1;
                        // Attacks when a skill is available and either the random roll passes or
                        // the target is already being hit.
                        if((skillIndex != -1) &&
                           ((Random.Range(0f, 1f) < _avatarContext._probAttack) ||
                            (targetController.IsHitState() == true)))
                        {
                            // After an attack pass the avatar pauses; if the target dies
                            // meanwhile, the loop restarts without using the skill.
                            if((_isPrevAttackState == true) && (_avatarContext._minAttackInterval > 0f))
                            {
                                yield return new WaitForSeconds(Random.Range(0.5f, 1.2f) * _avatarContext._minAttackInterval);

                                if((null != targetController) && (targetController.IsDeadReserved() == true))
                                {
                                    yield return new WaitForSeconds(0.1f);
                                    // Continuing skips the reset of _isPrevAttackState at the end
                                    // of the pass, so the pause applies again on the next attempt.
                                    continue;
                                }
                            }
                            UseSkill(skillIndex);
                        }
                        else if(targetDist > minCombatDist)
                        {
                            RaycastHit hit;
                            // Pathfinding is used when an obstacle lies between the avatar and the
                            // target at 1 unit height, or when no ground lies within 3 units below
                            // the point one frame ahead.
                            if(Physics.Raycast(this.transform.position + (1f * Vector3.up), distToTarget.normalized, out hit, distToTarget.magnitude, collisionLayerMask) ||
                               !Physics.Raycast(this.transform.position + (1f * Vector3.up) + transform.forward*_charController._animContext.runSpeed*Time.deltaTime, Vector3.down, out hit, 3, TorchCharacterController.bgLayerMask))
                            {
                                // Requests a path when none is followed; while following,
                                // waypoints are checked every frame through yield null.
                                if(_isMoveAlongPath == false)
                                {
                                    _pathFinderLogic.StartPath(this.transform.position, _currTarget.position, OnPathComplete);
                                }
                                else
                                {
                                    HandleMovePathFinding();
                                    yield return null;
                                    continue;
                                }
                            }
                            else
                            {
                                ResetPathFinding();
                                // A direct approach stops minCombatDist - 0.5 short of the target;
                                // with a range of 2 that is 1.5 units before it.
                                MoveAvatar(_currTarget.position - (minCombatDist-0.5f) * distToTarget.normalized);
                            }

                            yield return new WaitForSeconds(0.1f);
                        }
                        else
                        {
                            // Inside combat range a usable skill is cast without the random roll,
                            // and the continue re-checks state at once with no wait.
                            if(skillIndex != -1)
                            {
                                UseSkill(skillIndex);
                                continue;
                            }
                            else
                            {
                                this.MoveAvatar(this.transform.position);
                            }

                            yield return new WaitForSeconds(0.05f);
                        }
                    }
                    else
                    {
                        // In single normal mode a non-item target other than a chest is abandoned
                        // when an enemy lies within the distance to that target.
                        if(JDConfig.Instance.IsSingleNormal() && (isItem == false))
                        {
                            bool isChest = (null != _currTarget.GetComponent<ChestBehaviour>());

                            if((isChest == false) && (IsNeedToFindAnotherAttackTarget(targetDist) == true))
                            {
                                this.FindAndChaseTarget(_currTarget);
                                yield return new WaitForSeconds(0.1f);
                                continue;
                            }
                        }

                        RaycastHit hit;
                        // Non-enemy targets only route around walls and obstacles; unlike enemies
                        // there is no ground check ahead.
                        if(Physics.Raycast(this.transform.position + (1f * Vector3.up), distToTarget.normalized, out hit, distToTarget.magnitude, collisionLayerMask))
                        {
                            if(_isMoveAlongPath == false)
                            {
                                _pathFinderLogic.StartPath(this.transform.position, _currTarget.position, OnPathComplete);
                            }
                            else
                            {
                                HandleMovePathFinding();
                                yield return null;
                                continue;
                            }
                        }
                        else
                        {
                            // Default reach distance for ordinary non-enemy targets.
                            float minDist = 1.5f;
                            float distance = distToTarget.magnitude;

                            //	Generator같은 ActivateTrigger일 경우
                            if((null != _currTarget.GetComponent<ActivateTrigger>()))
                            {
                                // A trigger object within 2 units counts as reached, and the
                                // avatar moves on to another target.
                                if(distance < 2)
                                {
                                    Transform oldObjTarget = _currTarget;
                                    this.FindAndChaseTarget(_currTarget);
                                    yield return new WaitForSeconds(0.1f);
                                    continue;
                                }
                            }
                            else if(isBgObj == true)
                            {
                                // Background objects are reached at both colliders' z half-extents
                                // plus 0.5.
                                minDist = (transform.GetComponent<Collider>().bounds.extents.z + _currTarget.transform.GetComponent<Collider>().bounds.extents.z + 0.5f);
                            }
                            if(distance < minDist)
                            {
                                // At a background object the avatar stops and waits a second
                                // before retargeting.
                                if(isBgObj == true)
                                {
                                    this.MoveAvatar(this.transform.position);
                                    yield return new WaitForSeconds(1.0f);
                                }
                                Transform oldObjTarget = _currTarget;
                                this.FindAndChaseTarget(_currTarget);
                            }
                            else
                            {
                                // Any leftover path is dropped before walking straight at the
                                // target.
                                ResetPathFinding();
                                MoveAvatar(_currTarget.position);
                            }
                        }
                        yield return new WaitForSeconds(0.1f);
                    }
                }

                // Any pass that reaches here clears the attack memory, so the next skill has no
                // pause.
                _isPrevAttackState = false;
            }
            else if(_charController.IsAttackState())
            {
                // While an attack animation runs the AI only waits, marking that the next skill
                // should pause first.
                yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));

                _isPrevAttackState = true;
            }
            else if(_charController.IsHitState())
            {
                if((_charController._isPushedByHit == true) || (_charController.IsKnockdowned() == true))
                {
                    // A push or knockdown moved the avatar, so its position and rotation are sent
                    // to the network.
                    Network.Instance.SendSyncPosRotReq(_charController.GetObjectId(), this.transform.position, this.transform.rotation, false);
                }
                // Half the time the avatar retargets whoever hit it, resetting the switch timer.
                if(Random.Range(0, 100) < 50)
                {
                    _currTarget = _charController.GetCurrAttacker();
                    _avatarContext._lastTargetSelectTime = Time.time;
                }
                yield return new WaitForSeconds(Random.Range(0.3f, 1f));

                _isPrevAttackState = false;
            }
            else if(_charController.IsDeadReserved())
            {
                // A dead-reserved avatar drops its path and target and idles for 3 seconds per
                // pass.
                this.ResetPathFinding();
                _currTarget = null;
                _isPrevAttackState = false;
                yield return new WaitForSeconds(3);
            }

            // Base pacing: each pass that falls through ends with a 0.1 second wait.
            yield return new WaitForSeconds(0.1f);
        }
    }
    /// <summary>
    /// Reports whether any living character on another team, not a background object, is within the
    /// radius; callers pass the distance to the current target, so this asks whether an enemy is at
    /// least as close. It is always false while _minEnemyTargetingDist_Always is not above zero.
    /// </summary>
    private bool IsNeedToFindAnotherAttackTarget(float searchRadii)
    {
        bool isNeedToFindAnotherTarget = false;
        if(_avatarContext._minEnemyTargetingDist_Always > 0)
        {
            Collider[] objs = Physics.OverlapSphere(this.transform.position, searchRadii, TorchCharacterController.charPCLayerMask | TorchCharacterController.charMobLayerMask);
            foreach(Collider col in objs)
            {
                TorchCharacterController opponentController = col.GetComponent<TorchCharacterController>();
                if((null != opponentController) && 
                   (opponentController.IsDeadReserved() == false) &&
                   (opponentController.GetTeamID() != TorchCharacterController.TeamID.e_BgObject) &&
                   (opponentController.GetTeamID() != this._charController.GetTeamID()))
                {
                    isNeedToFindAnotherTarget = true;
                    break;
                }
            }
        }

        return isNeedToFindAnotherTarget;
    }
    private void OnPathComplete(Path p)
    {
        // A failed path clears all path state, so the next pass requests again.
        if(p.error == true)
        {
            ResetPathFinding();
            return;
        }

        _foundPath = p;
        // An empty path is stored but starts no movement.
        if(_foundPath.vectorPath.Count > 0)
        {
            _currWayPointIndex = 0;

            _isMoveAlongPath = true;
            // Movement toward the first waypoint starts at once; HandleMovePathFinding advances
            // through the rest.
            MoveAvatar(_foundPath.vectorPath[_currWayPointIndex]);
        }
    }
}
