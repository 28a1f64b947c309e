/*
 * Drives a local player avatar automatically. Under server control, activation starts a coroutine
 * that runs once per frame. Each pass picks a target: dropped items, usable background objects,
 * hostile characters, breakable obstacles, or a mob used as a waypoint. It then moves toward that
 * target through MovePathBehaviour and fires skills on the local controller when the target is in
 * range. Otherwise, activation is handed to an AutoAIController. The helper methods rewrite the
 * shared target state together: `_currTarget`, its enemy and breakable flags, and the path
 * behaviour's waypoint flag. Combo and charge skills start follow-up coroutines that keep feeding
 * input while the controller attacks.
 */
using System.Collections;
using System;
using UnityEngine;

public class TorchPCAvatarLocal : MonoBehaviour
{
    /// <summary>
    /// Looked up in ActivateAvatarAI, not Awake, so it stays null until activation is called; the
    /// coroutine and every helper that touches the controller depend on that call having happened.
    /// </summary>
    protected   TorchPCLocalController  _pcLocalController;

    /// <summary>
    /// What the avatar is currently heading for. The two flags below and
    /// move_path_behaviour._currTargetIsWayPoint say how to treat it; when all are false, it is
    /// walked to and touched rather than attacked.
    /// </summary>
    public      Transform           _currTarget;
    /// <summary>
    /// Set true by FindBestCurrTarget, ChangeTargetToMob and the hit-state attacker switch;
    /// together with the breakable flag it selects the fighting branch of the loop.
    /// </summary>
    protected   bool                _currTargetIsEnemy = false;
    /// <summary>
    /// Set true by CheckBreakObject when an obstacle on the way becomes the target.
    /// </summary>
    protected   bool                _currTargetIsBreakable = false;

    /// <summary>
    /// Throttle stamp for ChangeTargetToMob. It uses wall-clock time, so Time.timeScale does not
    /// affect the 0.1 s gap.
    /// </summary>
    protected   DateTime last_mob_change_time = DateTime.Now;

    private AutoAIController auto_ai_contoller;

    protected int                   _targetingLayerMask = 
                                        TorchCharacterController.charMobLayerMask |
                                        TorchCharacterController.charPCLayerMask | 
                                        TorchCharacterController.bgObjLayerMask |
                                        TorchCharacterController.spawnLayerMask |
                                        TorchCharacterController.itemLayerMask;

    /// <summary>
    /// Captured when the AI is activated; the arrival code reads its waypoint list to mark
    /// waypoints reached.
    /// </summary>
    protected   TorchLevelConfig    _currLevelConfig;

    /// <summary>
    /// Records whether the last handled controller state was attack; the hit and dead branches set
    /// it back to false.
    /// </summary>
    protected   bool                _isPrevAttackState = false;

    /// <summary>
    /// Obtained in Awake; holds the path, movement and waypoint-flag state that this class drives.
    /// </summary>
    protected   MovePathBehaviour move_path_behaviour;

    public float delay_frame_time = 0.1f;
    /// <summary>
    /// Seconds to idle after a failed search before the next pass searches again.
    /// </summary>
    public float wait_time_for_target_cannot_find = 0.1f;
    /// <summary>
    /// Radius of the item scan done while fighting; any item found there takes over as the target.
    /// </summary>
    public float find_item_distance = 20f;

    /// <summary>
    /// When true, the fight branch may sidestep an attacking mob, as decided by isNeedToEvadeMove.
    /// </summary>
    public bool evade_move_enable = false;

    /// <summary>
    /// Chance in [0, 1] of firing an available skill while still outside combat distance. At 1 it
    /// fires whenever a skill is available; at 0 it fires only on a target in hit state.
    /// </summary>
    public float skill_fire_ratio = 1f;
    /// <summary>
    /// A breakable or non-attack target farther away than this yields to a mob found within this
    /// radius.
    /// </summary>
    public float search_mob_distance = 15f;

    /// <summary>
    /// Non-item targets farther away than this make the loop try a mob or a fresh search before
    /// moving on, unless the level is cleared.
    /// </summary>
    public float bg_object_targeting_distance_for_rechekecking = 5.0f;

    /// <summary>
    /// Percent chance per hit-state pass of switching to the attacker. It is compared with
    /// Random.Range(0, 100), which yields 0..99, so 30 means rolls 0..29, i.e. 30 %.
    /// </summary>
    public float target_change_to_attacker_ratio = 30.0f;

    /// <summary>
    /// Avatar position from the previous loop pass, used for stuck detection.
    /// </summary>
    private  Vector3 last_position = 
        new Vector3(0f,0f,0f);

    /// <summary>
    /// Time spent in path-moving state without changing position. Once it exceeds 0.20 s the loop
    /// searches again; it drops back to zero whenever no path is active.
    /// </summary>
    private TimeSpan path_disable_time = 
        TimeSpan.FromSeconds(0);

    public void Awake()
    {
        // Guarantees the path component exists before any target or movement call uses it.
        move_path_behaviour = 
            MovePathBehaviour.GetOrAddMovePathBehaviour(gameObject);
    }

    /// <summary>
    /// 아바타 AI 활성화/비활성화
    /// </summary>
    /// <param name="active"></param>
    public void ActivateAvatarAI(bool active)
    {
        _pcLocalController = transform.GetComponent<TorchPCLocalController>();

        // Server control runs this class's own coroutine; otherwise the AutoAIController on the
        // controller's object takes over.
        if(JDConfig.Instance.IsServerControl()) //항상 동기화 - 서버
        {
            // Stopped by name first so repeated activation never leaves two loops running; the
            // string must match the one passed to StartCoroutine.
            StopCoroutine("Process_LocalAvatar");

            if (active) //활성화
            {
                _currLevelConfig = ProtoLevelSceneHandler.Instance._levelConfig;
                // Without a level config the loop is not started, so activation then has no
                // effect.
                if (null != _currLevelConfig)
                {
                    StartCoroutine("Process_LocalAvatar");
                }
            }
            else//비활성화 모션
            {
                // On deactivation only a moving avatar is halted; attack or other states are left
                // to finish.
                if(_pcLocalController.IsMovingState())
                    SetIdleMotion(true);
            }
        }
        else
        {
            // The component is added if missing, and Init must come before ActiveAi so the
            // controller is known.
            auto_ai_contoller = UnityUtil.GetOrAddComponent<AutoAIController>(_pcLocalController.gameObject);
            auto_ai_contoller.Init(_pcLocalController);
            auto_ai_contoller.ActiveAi(active);

            if(!active)
            {
                // Clears skill button state when auto play is turned off.
                _pcLocalController.ResetSkillBtnState();
            }
        } 
    }

    /// <summary>
    /// Excluded from Unity serialization, so scene or prefab data never sets it.
    /// </summary>
    [System.NonSerialized]
    public bool use_org_ai = false;

    /// <summary>
    /// Makes the target reset in ProcessQuestEndAction happen once per coroutine run;
    /// Process_LocalAvatar clears it at start.
    /// </summary>
    private bool resetTargetWhenEnd = false;
    /// <summary>
    /// Runs on each loop pass after the level is cleared; returning true ends the coroutine. Each
    /// collider within 50 units is picked up if it is an item, then the gate check runs, then the
    /// collider is offered to CheckBgObject. Unless the gate check returns first, the last accepted
    /// collider in array order ends up as the target.
    /// </summary>
    private bool ProcessQuestEndAction()
    {
        if(!resetTargetWhenEnd)
        {
            ResetCurrTarget();
            // First search after clearing skips breakables and never advances the waypoint.
            FindBestCurrTarget(true, true);
            resetTargetWhenEnd = true;
        }
            
        Collider[] nearby_colliders = ObjectFinder.FindItemAndBgObj(transform.position, 50.0f);
        if(nearby_colliders.Length > 0)
        {
            foreach (Collider col in nearby_colliders)
            {
                CheckAndEatDropItem(col);

                // The gate check does not depend on the collider, so it either succeeds on the
                // first collider or never; on success the avatar has already been idled.
                if (CheckGateOpen())
                {
                    return true;
                }
                
                CheckBgObject(col);
            }
        }

        return false;
    }

    /// <summary>
    /// Main loop. Each pass handles one situation (paused, level cleared, target lost, approaching,
    /// fighting, walking to a non-attack target, attacking, hit, dead) and then yields or waits.
    /// The UseSkill branches continue without a yield.
    /// </summary>
    private IEnumerator Process_LocalAvatar()
    {
        resetTargetWhenEnd = false;

        IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();

        int collisionLayerMask = TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;

        ResetCurrTarget();

        // The loop exits when auto use is no longer allowed; the avatar is then idled if its state
        // can be cancelled.
        while (JDConfig.Instance.CanUseAuto())
        {
            if(TorchLoadingManager.Instance.IsShow())
            {
                // Polls every 0.1 s while the loading screen is shown.
                yield return new WaitForSeconds(0.1f);
                continue;
            }

            if (camController.IsInCinematicMode())//연출모드일때
            {
                // Waits in 1 s steps while the camera is in cinematic mode.
                yield return new WaitForSeconds(1.0f);
                continue;
            }

            if(ProtoLevelSceneHandler.Instance._levelConfig.IsLevelCleared())
            {
                if(ProcessQuestEndAction())
                {
                    yield break;
                }
                else
                {
                    // With no target after clearing, it waits 3 s and searches once more; if that
                    // also fails, the avatar idles and the coroutine ends.
                    if (null == _currTarget)
                    {
                        yield return new WaitForSeconds(3.0f);
                        FindBestCurrTarget(true, true);

                        if (null == _currTarget)
                        {
                            SetIdleMotion(true);
                            yield break;
                        }
                    }
                }
            }

            // Stuck detection: a path is active but the position did not change this frame. At 60
            // fps, about 13 such frames (13 × 0.0167 s) push the total past the 0.20 s limit used
            // below.
            if (move_path_behaviour.IsMoving())
            {
                Vector3 distance_from_last_position = transform.position - last_position;

                if (distance_from_last_position.sqrMagnitude < float.Epsilon)
                    path_disable_time += TimeSpan.FromSeconds(Time.deltaTime);
            }
            else
            {
                path_disable_time = TimeSpan.FromSeconds(0);
            }

            last_position = transform.position;

            // A deactivated target triggers a default search, which may advance to the next
            // waypoint if nothing else is found.
            if(null != _currTarget && !_currTarget.gameObject.activeSelf)//타겟이 비활성화 된 경우
            {
                FindBestCurrTarget();
            }


            TorchCharacterController currTargetController = null;
            if(null != _currTarget)
            {
                currTargetController = _currTarget.GetComponent<TorchCharacterController>();
            }

           
            // A dying target lets the AI react even when the controller is not in a cancelable
            // state.
            bool isDead = (null != currTargetController && currTargetController.IsDeadReserved());
            if (_pcLocalController.IsCancelableState() || isDead)
            {
                // Searches again when there is no target, or when an attack target is dying; a
                // dying non-attack target is kept.
                if(null == _currTarget || ((_currTargetIsEnemy || _currTargetIsBreakable) && isDead))//타겟이 사라진 경우 OR 타겟이 있다면 죽은경우 다시 찾는다.
                {
                    FindBestCurrTarget();
                    if (null != _currTarget)
                    {
                        Vector3 toCurrTargetVec = transform.position - UnityUtil.GetSafeColliderPos(_currTarget);
                        // A new target more than 5 units away, with the default skill selected,
                        // resets the attack state before the path starts.
                        if (toCurrTargetVec.magnitude > 5.0f && _pcLocalController._selectedSkillIndex == 0)
                        {
                            _pcLocalController.ResetAttackState(0.0f);
                        }

                        currTargetController = _currTarget.GetComponent<TorchCharacterController>();

                        move_path_behaviour.ResetPathFinding();
                        move_path_behaviour.PathStart(_currTarget);
                        // Path restarted toward the new target; one frame passes before the next
                        // decision.
                        yield return null;
                    }
                    else //타겟을 못찾았을 때
                    {
                        // No target found: drop the default attack, idle, and wait before
                        // retrying.
                        if (_pcLocalController._selectedSkillIndex == 0)
                        {
                            _pcLocalController.ResetAttackState(0.0f);
                        }
                        SetIdleMotion(true);
                        yield return new WaitForSeconds(wait_time_for_target_cannot_find);
                        continue;
                    }
                }
                else //타겟을 추종하면서 스킬을 사용한다.
                {
                    Vector3 distToTarget = (UnityUtil.GetSafeColliderPos(_currTarget) - transform.position);

                    // Height is ignored, so targetDist is the horizontal distance used for every
                    // range check in this branch.
                    distToTarget.y = 0.0f;
                    float targetDist = distToTarget.magnitude;

                    if (IsTargetIsAttackable())
                    {

                        // A breakable farther than search_mob_distance is dropped in favour of a
                        // mob within that radius, if ChangeTargetToMob finds one.
                        if (_currTargetIsBreakable && targetDist > search_mob_distance && ChangeTargetToMob(search_mob_distance))
                        {
                            yield return null;
                            continue;
                        }

                        // A nearby item preempts the fight. SetTarget clears both flags, so the
                        // next pass takes the non-attack branch and walks to the item.
                        Transform items = ObjectFinder.FindItem(transform.position, find_item_distance);

                        if (null != items)
                        {
                            SetTarget(items);
                            yield return null;
                            continue;
                        }

                        // -1 means no skill can be used at this distance, as the checks below
                        // assume.
                        int skillIndex = _pcLocalController.GetAvailableSkillInRange(_currTarget, targetDist);

                        // Combat distance is the z extents of both colliders plus a 1.0 margin.
                        // For example, extents 0.5 and 1.5 give 3.0; the Kunoichi race drops the
                        // margin, giving 2.0.
                        Bounds my_bound = GetComponent<Collider>().bounds;
                        float my_size = my_bound.extents.z;
                        Bounds target_bound = _currTarget.transform.GetComponent<Collider>().bounds;
                        float target_size = target_bound.extents.z;

                        float bounding_size = my_size + target_size + 1.0f;

                        if (_pcLocalController.GetObjectType() == TorchRaceContext.eRaceID.e_Kunoichi)
                        {
                            bounding_size = my_size + target_size;
                        }

                        float minCombatDist = bounding_size;
                        // Evasion picks a direction 90–270° from the avatar's facing, so somewhere
                        // behind it, at a distance of 7–15 units. It is used only if a ray from 3
                        // units above that point finds background within 5 units below.
                        if (evade_move_enable && isNeedToEvadeMove(currTargetController, skillIndex))
                        {
                            Vector3 wanderDir = Quaternion.Euler(0, UnityEngine.Random.Range(90f, 270f), 0) * transform.forward;
                            float wanderDist = UnityEngine.Random.Range(7.0f, 15.0f);

                            Vector3 wanderDestPos = _pcLocalController.transform.position + wanderDist * wanderDir;

                            RaycastHit hit;
                            if (Physics.Raycast(wanderDestPos + 3.0f * Vector3.up, Vector3.down, out hit, 5.0f, TorchCharacterController.bgLayerMask))
                            {
                                move_path_behaviour.MoveAvatar(wanderDestPos, true);
                                // Waits roughly the travel time. For example, 10 units at runSpeed
                                // 5 gives 2.0 s plus 0.3 s.
                                yield return new WaitForSeconds((wanderDist / _pcLocalController._animContext.runSpeed) + 0.3f);
                                continue;
                            }

                        }

                        if (skillIndex != -1) //쓸수 있는 스킬이 있다.
                        {
                            // Before reaching combat distance, a skill fires with probability
                            // skill_fire_ratio, or always when the target is in hit state.
                            if (UnityEngine.Random.Range(0.0f, 1.0f) < skill_fire_ratio || currTargetController.IsHitState())
                            {
                                UseSkill(skillIndex);
                                continue;
                            }
                        }
                        
                        if (targetDist > minCombatDist) //몬스터에게 적당한 거리 유지
                        {
                            RaycastHit hit;
                            // Blocked means an obstacle lies on the straight line at 1 unit
                            // height, or there is no ground 3 units below a point 1 unit ahead.
                            // When only the ground ray fails, `hit` has no transform, and
                            // CheckBreakObject returns false.
                            bool isCollision = 
                                Physics.Raycast(transform.position + 1.0f * Vector3.up, distToTarget.normalized, out hit, distToTarget.magnitude, collisionLayerMask)
                                || !Physics.Raycast(transform.position + 1.0f * Vector3.up + transform.forward, Vector3.down, out hit, 3.0f , TorchCharacterController.bgLayerMask);

                            if (isCollision)
                            {
                                // A breakable obstacle in the way becomes the target, with a
                                // one-frame yield.
                                if (CheckBreakObject(hit))
                                {
                                    yield return null;
                                    continue;
                                }

                                if (!move_path_behaviour.IsMoving())
                                {
                                    move_path_behaviour.PathStart(_currTarget);
                                }
                                else
                                {
                                    // While pathing: a true result from HandleMovePathFinding
                                    // triggers a new search. Otherwise, once stuck for more than
                                    // 0.20 s, the avatar searches again and restarts the path.
                                    if(move_path_behaviour.HandleMovePathFinding())
                                    {
                                        FindBestCurrTarget(false, true);
                                    }
                                    else
                                    {
                                        if(path_disable_time.TotalSeconds > 0.20f)
                                        {
                                            FindBestCurrTarget(false, true);
                                            if(_currTarget != null)
                                            {
                                                move_path_behaviour.PathStart(_currTarget);
                                            }
                                        }
                                    }
                                    yield return null;
                                    continue;
                                }
                            }   
                            else
                            {
                                //패스문제 때문에 가만히 두는 것보다는 갈 수 있는 무빙노드로 적당히 이동시켜주는게 낫다.
                                move_path_behaviour.ResetPathFinding();
                                // Clear line: move straight to a point (minCombatDist − 0.5) short
                                // of the target along the approach line. With minCombatDist 3.0
                                // that is 2.5 units, inside combat distance, so the next pass
                                // enters the in-range branch.
                                move_path_behaviour.MoveAvatar(UnityUtil.GetSafeColliderPos(_currTarget) - ( minCombatDist -0.5f )* distToTarget.normalized, true);
                            }

                            yield return null;
                        }
                        else//몬스터와의 최적 거리에 도달
                        {
                            // Within combat distance: fire if possible, otherwise stand still.
                            if (skillIndex != -1)
                            {
                                UseSkill(skillIndex);
                                continue;
                            }
                            else//가만히 있음.
                            {
                                SetIdleMotion(true);
                            }
                            
                            yield return null;
                        }
                    }
                    else
                    {
                        Vector3 targetPos = UnityUtil.GetSafeColliderPos(_currTarget);
                        // Unity objects convert to true when the component exists, so this tests
                        // whether the target is an item.
                        bool isItem = (bool) _currTarget.GetComponent<TorchItemBehaviour>();

                        // Far non-item targets and waypoints first try a mob within
                        // search_mob_distance, throttled to one attempt per 0.1 s. The same
                        // condition then allows a general search, and the loop yields only if that
                        // search changed the target.
                        if ((move_path_behaviour._currTargetIsWayPoint || (!isItem && targetDist > bg_object_targeting_distance_for_rechekecking && !ProtoLevelSceneHandler.Instance._levelConfig.IsLevelCleared() ) ))
                        {
                            if (ChangeTargetToMob(search_mob_distance))
                            {
                                yield return null;
                                continue;
                            }
                        }

                        if (move_path_behaviour._currTargetIsWayPoint || (!isItem && targetDist > bg_object_targeting_distance_for_rechekecking && !ProtoLevelSceneHandler.Instance._levelConfig.IsLevelCleared()))
                        {
                            Transform prev_target = _currTarget;
                            FindBestCurrTarget(false, true);

                            if(prev_target != _currTarget)
                            {
                                yield return null;
                                continue;
                            }
                        }

                        BgObjBehaviour bgObjBehaviour = _currTarget.GetComponent<BgObjBehaviour>();
                        // A used background object is abandoned, and the avatar idles 1.5 s before
                        // searching again.
                        if (null != bgObjBehaviour && bgObjBehaviour.IsUsed()) //봉인 되어.. 처리업씀.
                        {
                            ResetCurrTarget();
                            SetIdleMotion(true);
                            yield return new WaitForSeconds(1.5f);
                            continue;
                        }

                        Vector3 targetDirVec = distToTarget.normalized;
                            
                        int verticalCollisionLayerMask = collisionLayerMask;

                        // For targets that are not background objects, background objects on the
                        // way also count as blockers.
                        if (_currTarget.gameObject.layer != TorchCharacterController.bgObjLayer)
                        {
      
                            verticalCollisionLayerMask |= TorchCharacterController.bgObjLayerMask;
                        }

                        // Arrival radius: 5 for waypoints, 1.5 otherwise; for background objects
                        // it is replaced below from collider bounds.
                        float minDist = move_path_behaviour._currTargetIsWayPoint ? 5.0f : 1.5f;

                        RaycastHit hit;

                        bool collision_check =
                            Physics.Raycast(
                                transform.position + 1.0f * Vector3.up,
                                targetDirVec, out hit, targetDist, verticalCollisionLayerMask);

                        // Saved before `hit` is overwritten by the ground ray below, so
                        // CheckBreakObject sees the obstacle.
                        Transform collision_obj = hit.transform;

                        // Obstacles count only beyond the arrival radius, while a missing floor
                        // ahead always forces path-finding.
                        if ((targetDist > minDist && collision_check)
                            || !Physics.Raycast(transform.position + 1.0f * Vector3.up + transform.forward, Vector3.down, out hit, 3.0f, TorchCharacterController.bgLayerMask))
                        {
                            if (CheckBreakObject(collision_obj)) // tower 
                            {
                                yield return null;
                                continue;
                            }

                            if (!move_path_behaviour.IsMoving())
                            {
                                move_path_behaviour.PathStart(targetPos);
                            }
                            else
                            {
                                if (move_path_behaviour.HandleMovePathFinding())
                                {
                                    FindBestCurrTarget(false, true);
                                }

                                yield return null;
                                continue;
                            }

                            // Reached only right after a path was started; stuck time from earlier
                            // frames can then force a new search.
                            if(path_disable_time.TotalSeconds > 0.20f)
                            {
                                FindBestCurrTarget(false, true);
                                if (_currTarget != null)
                                {
                                    move_path_behaviour.PathStart(_currTarget);
                                }
                            }
                        }
                        else
                        {
                            
                            bool isBgObj = false;
                            if (null != bgObjBehaviour)
                            {
                                Bounds my_bound = GetComponent<Collider>().bounds;
                                float my_size = my_bound.extents.z;
                                Bounds target_bound = _currTarget.transform.GetComponent<Collider>().bounds;
                                float target_size = target_bound.extents.z;

                                // Background objects are reached at the sum of both z extents plus
                                // 0.5.
                                minDist = my_size + target_size + 0.5f;
                                isBgObj = true;
                            }

                            if (targetDist < minDist)
                            {
                                // On arrival an item is collected. A waypoint mob is instead
                                // walked onto for one more frame and marked reached in the level's
                                // list, matched by Transform.
                                bool eat_item = CheckAndEatDropItem(_currTarget);

                                //타겟이 waypoint라면 거기까지 도달하도록 하게함
                                if(!eat_item && move_path_behaviour._currTargetIsWayPoint)
                                {
                                    move_path_behaviour.MoveAvatar(targetPos, true);
                                    yield return null;
                                    TorchLevelConfig.TorchAvatarWayPoint[] wayPoints = _currLevelConfig._wayPointsList;

                                    foreach(TorchLevelConfig.TorchAvatarWayPoint point in wayPoints)
                                    {
                                        if(_currTarget == point._wayPoint)
                                        {
                                            point._isReached = true;
                                            break;
                                        }
                                    }
                                }

                                // The target is cleared on every arrival, so the next pass
                                // searches again; background objects also idle for 2 s.
                                ResetCurrTarget();

                                if (isBgObj)
                                {
                                    SetIdleMotion(true);
                                    yield return new WaitForSeconds(2.0f);
                                    continue;
                                }
                            }
                            else if (Physics.Raycast(transform.position + 1.0f * Vector3.up, targetDirVec, out hit, targetDist, TorchCharacterController.bgObjLayerMask | verticalCollisionLayerMask))
                            {
                                // Here a background object or obstacle lies within the remaining
                                // distance; a breakable becomes the target, otherwise path-finding
                                // proceeds as above.
                                if(CheckBreakObject(hit))
                                {
                                    yield return null;
                                    continue;
                                }

                                if (!move_path_behaviour.IsMoving()) 
                                {
                                    move_path_behaviour.PathStart(targetPos);
                                }
                                else
                                {
                                    if (move_path_behaviour.HandleMovePathFinding())
                                    {
                                        FindBestCurrTarget(false, true);
                                    }

                                    yield return null;
                                    continue;
                                }
                                
                            }
                            else 
                            {
                                // No obstacle and not yet arrived: drop any path and move straight
                                // at the target.
                                move_path_behaviour.ResetPathFinding();

                                move_path_behaviour.MoveAvatar(targetPos, true);
                            }
                        }

                        yield return null;
                    }

                }
            }
            else if (_pcLocalController.IsAttackState())
            {
                // While attacking, re-checks after a random 0.1–0.2 s.
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.2f));
                _isPrevAttackState = true;
                continue;
            }
            else if (_pcLocalController.IsHitState())
            {
                // On a successful roll the target switches to the current attacker, but only if it
                // is a simulated PC. Rage mode is considered only when the roll fails.
                if (UnityEngine.Random.Range(0, 100) < target_change_to_attacker_ratio) //타겟을 공격한 유저에게 전환한다.
                {
                    Transform attacker = _pcLocalController.GetCurrAttacker();
                    if (null != attacker)
                    {
                        TorchPCSimulatedController simCtrl = attacker.GetComponent<TorchPCSimulatedController>();
                        if (null != simCtrl)
                        {
                            _currTarget = attacker;
                            _currTargetIsEnemy = true;
                            _currTargetIsBreakable = false;
                            move_path_behaviour._currTargetIsWayPoint = false;
                        }
                    }
                }
                else if (_pcLocalController.IsRageModeReady && !_pcLocalController.IsRageMode())
                {
                    _pcLocalController.SetActivateRageMode(true);
                }
                _isPrevAttackState = false;

                yield return null;
            }
            else if(_pcLocalController.IsDeadReserved())
            {
                // While death is pending, path and target are cleared and the loop waits 3 s per
                // pass.
                move_path_behaviour.ResetPathFinding();
                ResetCurrTarget();
                _isPrevAttackState = false;
                yield return new WaitForSeconds(3f);
            }
            else
            {
                yield return null;
            }
            
        }

        if (_pcLocalController.IsCancelableState())
        {
            SetIdleMotion(true);
        }

        yield break;
    }

    private bool CheckBreakObject(RaycastHit hit)
    {
        return CheckBreakObject(hit.transform);
    }

    private bool CheckBreakObject(Transform target)
    {
        if (null != target)
        {
            BgBreakableBehaviour breakableObj = target.GetComponent<BgBreakableBehaviour>();

            if (null == breakableObj)
                breakableObj = target.GetComponentInParent<BgBreakableBehaviour>();

            // A breakable found on the hit object or its parents, and different from the current
            // target, becomes the target with a fresh path; true tells the caller to yield a
            // frame.
            if (null != breakableObj && breakableObj.transform != _currTarget)//브레이크 가능 오브젝트 - 목표 재타겟팅 - 패스중지
            {
                _currTarget = breakableObj.transform;
                _currTargetIsBreakable = true;
                move_path_behaviour.ResetPathFinding();
                move_path_behaviour.PathStart(_currTarget);

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Returns true for DireElf and Tribe_Hunter races (and their Champ forms) while the mob is in
    /// phase index 0, and for Desert_Hall in any phase.
    /// </summary>
    private static bool IsSkipTargetObj(TorchMobAIController aiAttackerController, TorchRaceContext.eRaceID targetRaceId)
    {
        bool bResult = false;
        if (
            TorchRaceContext.eRaceID.e_DireElf == targetRaceId
            || TorchRaceContext.eRaceID.e_DireElf_Champ == targetRaceId
            )
        {
            if (0 == aiAttackerController.aiContext._currPhaseIndex)
                bResult = true;
        }
        else if (
            TorchRaceContext.eRaceID.e_Tribe_Hunter == targetRaceId
            || TorchRaceContext.eRaceID.e_Tribe_Hunter_Champ == targetRaceId
            )
        {
            if (0 == aiAttackerController.aiContext._currPhaseIndex)
                bResult = true;
        }
        else if(
            TorchRaceContext.eRaceID.e_Desert_Hall == targetRaceId
            )
        {
            bResult = true;
        }

        return bResult;
    }

    private bool IsTargetIsAttackable()
    {
        return (_currTargetIsEnemy || _currTargetIsBreakable);
    }

    private void SetTarget(Transform item)
    {
        // Makes the item a non-attack target; the waypoint flag is left as it was.
        _currTargetIsBreakable = false;
        _currTargetIsEnemy = false;
        _currTarget = item;
    }

    // 제자리에서 대기 모션을 취함.
    private void SetIdleMotion(bool applyAutoStop = true)//몬스터의 공격가능 타겟이 없을 때 idle
    {
        // Idles by ordering a move to the avatar's own position.
        move_path_behaviour.MoveAvatar(transform.position, applyAutoStop);
    }

    private bool CheckBgObject(Collider col)
    {
        // Accepts any collider that is not a shrine and is either not a background object or one
        // not yet used. The collider becomes a plain non-attack target.
        BgObjBehaviour bgObj = col.transform.GetComponent<BgObjBehaviour>();
        ShrineBehaviour shrine =  bgObj as ShrineBehaviour;

        if(null == shrine && (null == bgObj || !bgObj.IsUsed()))
        {
            _currTarget = col.transform;
            _currTargetIsEnemy = false;
            _currTargetIsBreakable = false;
            move_path_behaviour._currTargetIsWayPoint = false;

            return true;
        }

        return false;
    }

    //tower 게이트를 근처에 열 수 있는가
    private bool CheckGateOpen()
    {
        // Succeeds only for a gate openable within 1 unit, idling the avatar first.
        if (ObjectFinder.IsGateOpenable(transform, 1f))
        {
            SetIdleMotion(true);
            return true;
        }
        return false;
    }

    //걸어가기만 하면 먹어버리는 아이템
    private bool CheckAndEatDropItem(Collider col)
    {
        return CheckAndEatDropItem(col.transform);
    }

    private bool CheckAndEatDropItem(Transform trans)
    {
        TorchItemBehaviour item = trans.GetComponent<TorchItemBehaviour>();

        if (null != item)
        {
            // Forces the item's trigger with this avatar, so it is collected without walking over
            // it; returns whether the transform was an item.
            item.ForcelyTriggerEnter(transform); 
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scans a sphere and scores each collider by horizontal distance plus adjustments; the lowest
    /// score below 1000 wins. Ladders get −30, ballistas −20, simulated PCs −30, other characters
    /// +50 under server control, and chests a further −25. For example, a ladder 35 units away
    /// scores 5 and beats a mob at 10.
    /// </summary>
    private Transform FindTarget(float targetingRadii, int targetLayerMask, bool excludeObj = true, Transform targetToExcept = null, bool check_objectacle = false)
    {
        Transform nextTarget = null;
        float minDist = 1000.0f;
        float distAdj = 0.0f;
        Vector3 currDist = Vector3.zero;

        Collider[] getColliders = Physics.OverlapSphere(transform.position, targetingRadii, targetLayerMask);

        for (int i = 0; i < getColliders.Length; ++i)
        {
            //자기 자신 타겟 x
            if (getColliders[i].transform == targetToExcept)
                continue;

            distAdj = 0.0f;

            //캐릭터 타겟팅.
            if ((targetLayerMask & TorchCharacterController.charPCLayerMask) != 0
                || (targetLayerMask & TorchCharacterController.charMobLayerMask) != 0
                || (targetLayerMask & TorchCharacterController.bgObjLayerMask) != 0)
            {
                TorchCharacterController aiCharacter = getColliders[i].transform.GetComponent<TorchCharacterController>();

                // When character or background layers are searched, a collider needs a living
                // TorchCharacterController on another team, not waiting for ring-out and not a
                // transporter.
                if (null == aiCharacter
                   || aiCharacter.IsDeadReserved()
                    || aiCharacter.GetTeamID() == _pcLocalController.GetTeamID()
                    || aiCharacter._isWaitForRingOut)
                    continue;

                if(null != getColliders[i].transform.GetComponent<TorchMobTransporter>()) //타게팅 되면 안됨
                    continue;

                //몹으로 타겟팅 했다.
                TorchMobAIController aiAttackerController = aiCharacter as TorchMobAIController;
                if (null != aiAttackerController)
                {
                    if (ObjectFinder.IsMobAttackDisabled(aiAttackerController, false))
                        continue;

                    TorchRaceContext.eRaceID targetRaceId = aiAttackerController.GetObjectType();
                    if (targetRaceId == TorchRaceContext.eRaceID.e_Ladder)
                        distAdj = -30.0f;
                    else if (targetRaceId == TorchRaceContext.eRaceID.e_Ballista)
                        distAdj = -20.0f;
                }
                else if (null != aiCharacter as TorchPCSimulatedController)//타켓 가중치
                {
                    distAdj = -30.0f;
                }
                else
                {
                    // Other characters get a penalty under server control. Otherwise dummies and
                    // used background objects are skipped, as are breakables (all of them when
                    // excludeObj is set, only broken ones when it is not).
                    if (JDConfig.Instance.IsServerControl())
                    {
                        distAdj = 50.0f;
                    }
                    else
                    {
                        RingOutObjBehaviour isDummy = aiCharacter as RingOutObjBehaviour;
                        if(null != isDummy)//더미는 타겟에서 제외
                            continue;


                        BgObjBehaviour bgObj = aiCharacter as BgObjBehaviour;
                        //타겟 제외 오브젝트
                        if(null != bgObj && bgObj.IsUsed())
                            continue;

                        //오브젝트를 타겟팅 목표에서 제외한다.
                        BgBreakableBehaviour breakableObj = aiCharacter as BgBreakableBehaviour;
                        if (excludeObj)
                        {
                            
                            if (null != breakableObj)
                            {
                                // 파괴 ojb
                                continue;
                            }
                        }
                        else
                        {
                            if (null != breakableObj && breakableObj._isBreaked)
                                continue;
                        }

                    }
                }
            }

            currDist = getColliders[i].transform.position - transform.position;
            currDist.y = 0;

            // 실질적으로 타겟팅.
            float targetDist = 0.0f;
            float currDistMag = (float)(currDist.magnitude + distAdj);

            if (null != getColliders[i].transform.GetComponent<ChestBehaviour>())
                currDistMag -= 25.0f;

            // With obstacle checking and breakables allowed, a breakable counts only if no dynamic
            // obstacle lies between it and the avatar and it is within 12 units (sqrMagnitude
            // 144).
            if (check_objectacle)
            {
                //mob pc 는 check exception
                bool isCharacter =
                    null != getColliders[i].transform.GetComponent<TorchMobAIController>()
                    || null != getColliders[i].transform.GetComponent<TorchPCSimulatedController>();

                if (!isCharacter && !excludeObj)
                {
                    //장애물 감지.
                    BgBreakableBehaviour breakableObj = getColliders[i].transform.GetComponent<BgBreakableBehaviour>();
                    if (null != breakableObj)
                    {
                        Vector3 dirVec = getColliders[i].transform.position - transform.position;
                        dirVec.y = 0;

                        RaycastHit hit;
                        if (!Physics.Raycast(transform.position + 1.0f * Vector3.up, dirVec.normalized, out hit, dirVec.magnitude, TorchCharacterController.bgDynamicObstacleLayerMask))
                        {
                            if (dirVec.sqrMagnitude > 144)
                                continue;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            
            targetDist = currDistMag;

            if (targetDist < minDist)
            {
                minDist = targetDist;
                nextTarget = getColliders[i].transform;
            }
            
        }

        return nextTarget;
    }

    /// <summary>
    /// Priority order: collect items within 60 units, then the first usable background object, then
    /// FindTarget on characters. After that come the nearest mob at any range, then a mob flagged
    /// as waypoint, and finally, unless ignoreWayPoint, the next waypoint. ignoreBgObj reaches only
    /// FindTarget's excludeObj. If everything fails with ignoreWayPoint, _currTarget keeps its old
    /// value with all flags cleared.
    /// </summary>
    private void FindBestCurrTarget(bool ignoreBgObj = false, bool ignoreWayPoint = false)
    {
        _currTargetIsEnemy = false;
        _currTargetIsBreakable = false;
        move_path_behaviour._currTargetIsWayPoint = false;

        Collider[] nearby_colliders;
        nearby_colliders = Physics.OverlapSphere(transform.position, 60.0f, TorchCharacterController.itemLayerMask);
        if(nearby_colliders.Length > 0)
        {
            foreach (Collider col in nearby_colliders)
            {
                CheckAndEatDropItem(col);
            }
        }

        // 50 in labyrinth or tower rooms and 20 elsewhere; both searches add 10, giving 60 or 30.
        float find_adj_distance = JDConfig.Instance.IsLabyrinthOrTowerRoom() ? 50f : 20f;

        nearby_colliders = Physics.OverlapSphere(transform.position, find_adj_distance + 10.0f, TorchCharacterController.bgObjLayerMask);
        if (nearby_colliders.Length > 0)
        {
            Vector3 distVec = Vector3.zero;

            foreach (Collider col in nearby_colliders)
            {
                distVec = col.transform.position - transform.position;
                distVec.y = 0;

                //tower 게이트를 근처에 열 수 있는가
                if (ObjectFinder.IsGateOpenable(transform, distVec.magnitude))
                    continue;

                if (CheckBgObject(col))
                {
                    return;
                }
            }
        }

        Transform nextTarget = 
            FindTarget(find_adj_distance + 10.0f, TorchCharacterController.charLayerMask, ignoreBgObj, null, true);

        if (null == nextTarget)
        {
            // The result of this call becomes an enemy target; the call with true as first
            // argument instead sets a waypoint target.
            TorchMobAIController normalMobController = ObjectManager.Instance.GetNearByMob(false, false, float.MaxValue, null);
            if(normalMobController != null)
            {
                nextTarget = normalMobController.transform;
            }
            else
            {
                //waypoint로 설정.
                TorchMobAIController monsterController = ObjectManager.Instance.GetNearByMob(true, false, float.MaxValue, null);
                if (null != monsterController)
                {
                    _currTarget = monsterController.transform;
                    move_path_behaviour._currTargetIsWayPoint = true;

                    return;
                }
            }
        }

        if (null != nextTarget)
        {
            _currTarget = nextTarget;
            _currTargetIsEnemy = true;
            return;
        }

        if(ignoreWayPoint)
        {
            return;
        }

        //else move to next waypoint
        move_path_behaviour.SetNextWayPointToTarget(false);
    }

    /// <summary>
    /// Skips unless 0.1 s have passed since the last attempt or force is set; the stamp advances
    /// even when nothing is found. Only a TorchMobAIController result, never breakables, is
    /// accepted.
    /// </summary>
    private bool ChangeTargetToMob(float searchDist, bool force = false)
    {
        

        if((DateTime.Now - last_mob_change_time).TotalSeconds <(double)0.1f && (!force))
            return false;

        last_mob_change_time = DateTime.Now;

        Transform nextTarget =
            FindTarget(searchDist, TorchCharacterController.charLayerMask, true);

        if(null != nextTarget && null != nextTarget.GetComponent<TorchMobAIController>())
        {
            _currTarget = nextTarget;
            _currTargetIsEnemy = true;
            _currTargetIsBreakable = false;
            move_path_behaviour._currTargetIsWayPoint = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only for a mob target. It evades only when a chosen skill exists and is not invincible, and
    /// the mob is attacking with a hit-state resist priority above eBody; it then evades with 40 %
    /// chance.
    /// </summary>
    private bool isNeedToEvadeMove(TorchCharacterController targetController, int currSkillIndex)
    {
        TorchMobAIController aiAttackerController = targetController as TorchMobAIController;
        if (null == aiAttackerController) //몹이 아니라면 도주 안함
            return false;

        const float EvadeProbability = 0.40f;

        if (currSkillIndex != -1 && !_pcLocalController._skillList[currSkillIndex]._isInvincible)
        {
            var mobCtx = aiAttackerController._currAttackContext;

            if (aiAttackerController.IsAttackState() && mobCtx.resistPriority._hitStateResistPriority > (int)TorchCharacterController.eResistLevel.eBody)
                return (UnityEngine.Random.Range(0.0f, 1.0f) < EvadeProbability);
        }

        return false;    
    }

    /// <summary>
    /// Clears the target, all flags and the current path in one step.
    /// </summary>
    public void ResetCurrTarget()
    {
        _currTarget = null;
        _currTargetIsEnemy = false;
        _currTargetIsBreakable = false;
        move_path_behaviour._currTargetIsWayPoint = false;
        move_path_behaviour.ResetPathFinding();
    }

    private void UseSkill(int skillIndex)
    {
        // Marks the target on the controller, drops the path, then starts the skill.
        if (null != _currTarget)
            _pcLocalController.MarkAsTarget(_currTarget);

        move_path_behaviour.ResetPathFinding();
        _pcLocalController.StartSkillAttack(skillIndex);

        TorchPCSkillMgr.Skill skillToUse = _pcLocalController._skillList[skillIndex];
        // Multi-step melee combos and projectile combos get the combo coroutine, restarted by name
        // so only one runs. Charge skills get the charge coroutine. The combo test comes first, so
        // a skill matching both gets only combo handling.
        if ((skillToUse._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee
               && skillToUse._meleeContext._combos.Length > 1)
            || 
                (skillToUse._skillCategory == TorchPCSkillMgr.SkillCategory.e_Projectile 
                && skillToUse._projContext._isProjectileCombo))
        {
            StopCoroutine("Process_SequentialComboAttack");
            StartCoroutine("Process_SequentialComboAttack", skillToUse);
        }
        else if (skillToUse._chargeContext._isChargeSkill)
        {
            StartCoroutine(Process_ChargeFire(skillIndex, skillToUse));
        }
    }

    /// <summary>
    /// Every 0.3 s while attacking, continues the combo when the roll exceeds 0.45, i.e. about 55 %
    /// of the time.
    /// </summary>
    private IEnumerator Process_SequentialComboAttack(TorchPCSkillMgr.Skill skillToUse)
    {
        float probToCancel = 0.45f;

        while (_pcLocalController.IsAttackState())
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) > probToCancel)
            {
                _pcLocalController.ContinueAvatarCombos();
            }

            yield return new WaitForSeconds(0.3f);
        }
    }

    private IEnumerator Process_ChargeFire(int skillIndex,TorchPCSkillMgr.Skill chargeSkill)
    {
        // Waits the charge-to-end transition scaled by the animation speed, skipping waits of 0.01
        // s or less. For example, 0.6 s at speed 1.5 waits 0.4 s before firing.
        float delay = chargeSkill._chargeContext._chargingToEndTransitTime;
        if (0.01f < delay)
            yield return new WaitForSeconds(delay / chargeSkill._projContext._animPlaySpeed);
        _pcLocalController.ChargeFireByAutoControl();
        yield break;
    }

    public class TargetInfo
    {
    }
}
