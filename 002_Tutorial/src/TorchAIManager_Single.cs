/*
 * Runs mob AI for a single-player mode from one scene-wide component. Each UpdateEnv_Interval
 * seconds, when the client is not server-controlled, it walks the object table, picks a target for
 * every mob that has an AI controller and hands it to ChaseTarget, counting mobs in the chase-run
 * state. Path-finding requests are queued by object id and served one per interval. Flocking
 * attacks are throttled per race and skill by their last request time, then spread to nearby
 * eligible mobs of that race. Net_AttackTarget acts only under server control.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using obritia.Game;

public class TorchAIManager_Single : MonoBehaviour {
    #region Singleton

    private static TorchAIManager_Single _instance = null;
    /// <summary>
    /// Prefers a component already in the scene; if there is none, a new GameObject is created with
    /// the component and looked up again. Awake also assigns _instance when the component is added.
    /// </summary>
    public static TorchAIManager_Single Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(TorchAIManager_Single)) as TorchAIManager_Single;

                if (_instance == null) {
                    GameObject container = new GameObject();
                    container.AddComponent<TorchAIManager_Single>();
                    container.name = "SingleMode_TorchAIManager";
                    _instance = FindObjectOfType(typeof(TorchAIManager_Single)) as TorchAIManager_Single;
                }
            }
            return _instance;
        }
    }

    #endregion

    /// <summary>
    /// Seconds since the last environment update. It is reset to zero rather than reduced by the
    /// interval, so leftover time is dropped.
    /// </summary>
    private float _currAccumInterval;

    public float UpdateEnv_Interval = 0.1f;

    //  서버가 패킷 보내기 전에 몬스터 차이나는 현상 방지
    private int _currTargetChasingAICount;

    //  길찾기가 순간적으로 부하가 큰 점을 감안해서, 큐에 넣어뒀다가 인터벌을 사용해서 나눠서 한번에 몇대만 처리
    private Queue<uint> _pathFindingReqs = new Queue<uint>();
    /// <summary>
    /// Time gathered toward the next dequeue. It resets when the queue is empty, so a new request
    /// waits a full _interval_PathFinding.
    /// </summary>
    private float _currAccum_PathFinding = 0.0f;
    /// <summary>
    /// Candidates for SelectTarget. AddAITarget and RemoveAITarget keep duplicates out.
    /// </summary>
    private List<Transform> _aiTargets = new List<Transform>();
    /// <summary>
    /// At 0.3 s, roughly three queued requests are served per second.
    /// </summary>
    float _interval_PathFinding = 0.3f;

    #region FlockingAttack

    /// <summary>
    /// One record per race and skill pair holds the Time.time of the last accepted flocking
    /// request. Nothing in this class removes records.
    /// </summary>
    class FlockingAttackContext {
        public TorchRaceContext.eRaceID _raceId;
        public int _skillIndex;

        public float _lastReqTime;
    }
   
    private List<FlockingAttackContext> _flockingAttacks = new List<FlockingAttackContext>();

    #endregion

    #region Unity Event Function

    void Awake() {
        _instance = this;
    }

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        _currAccumInterval += Time.deltaTime;
        if (_currAccumInterval >= UpdateEnv_Interval) {
            // Under server control the local scan is skipped, but the timer still resets.
            if (JDConfig.Instance.IsServerControl()==false)
                UpdateEnvironment();

            _currAccumInterval = 0.0f;
        }
        
        // Path finding runs every frame, independent of the environment interval.
        UpdatePathFindingReqs();
    }


    #endregion


    #region UpdatePremiere

    void UpdatePathFindingReqs() {
        if (_pathFindingReqs.Count > 0) {
            // The comparison is strictly greater. Time is added only on frames that don't dequeue,
            // so the dequeuing frame adds none.
            if (_currAccum_PathFinding > _interval_PathFinding) {
                uint objId = _pathFindingReqs.Dequeue();

                // Ids whose objects are gone or lack an AI controller are still removed from the
                // queue, with no path finding.
                Transform obj = ObjectManager.Instance.FindObject(objId);
                if (null != obj) {
                    TorchMobAIController ai_controller = obj.GetComponent<TorchMobAIController>();
                    if (null != ai_controller) {
                        ai_controller.ProcessPathFinding();
                    }
                }

                _currAccum_PathFinding = 0.0f;
            }
            else {
                _currAccum_PathFinding += Time.deltaTime;
            }

        } else {
            _currAccum_PathFinding = 0.0f;
        }
    }

    //  for emergency reload
    public void ForceAllKillMobs() {
    }

    /// <summary>
    /// Duplicate ids are not filtered, so the same object can be served twice.
    /// </summary>
    public void RequestPathFinding(uint objectId) {
        _pathFindingReqs.Enqueue(objectId);
    }

    /// <summary>
    /// A transform without TorchCharacterController is ignored.
    /// </summary>
    public void OnNotifyMobCharDestroy(Transform mob) {
        TorchCharacterController chrCtrl = mob.GetComponent<TorchCharacterController>();
        if (null != chrCtrl) {
            ObjectManager.Instance.DestroyObject(chrCtrl.GetObjectId());
        }
    }

    public void AddAITarget(Transform target) {
        if (!_aiTargets.Contains(target))
            _aiTargets.Add(target);
    }
    public void RemoveAITarget(Transform target) {
        if (_aiTargets.Contains(target))
            _aiTargets.Remove(target);
    }


    /// <summary>
    /// Scores each living, non-allied target by flat distance plus a facing penalty of (1 - dot) *
    /// 8, so a target straight behind adds 16. The lowest score below 1000 wins. Example: a target
    /// 5 ahead scores 5, and one 3 behind scores 3 + 16 = 19, so the one ahead is chosen. Returns
    /// null when the mob has no AI controller or nothing qualifies.
    /// </summary>
    private Transform SelectTarget(Transform mob) {
        bool enjoySightSkip = true;
        Transform bestTarget = null;
        TorchMobAIController mobAI = mob.GetComponent<TorchMobAIController>();
        if (null == mobAI)
            return bestTarget;

        // Sight range applies only while the mob is not engaged and IsSingleNormal() returns true,
        // matching enjoySightSkip.
        bool willTryCheckSight = (mobAI.IsEngagedWithTaget() == false) && (enjoySightSkip == JDConfig.Instance.IsSingleNormal());
        // The value is squared at the comparison, so a sight distance of 10 rejects targets more
        // than 10 units away horizontally.
        float sightDistSq = mobAI.aiContext._aiSightDist;
        float bestComputedDist = 1000.0f;
        Vector3 diff = Vector3.zero;
        for (int ii = 0; ii < _aiTargets.Count; ++ii) {
            TorchCharacterController chrCtrl = _aiTargets[ii].GetComponent<TorchCharacterController>();
            if (null == chrCtrl || chrCtrl.GetCharState() == TorchCharacterController.eCharState.e_Dead)
                continue;
            if (chrCtrl.GetTeamID() == mobAI.GetTeamID())
                continue;   //  같은 팀에서는 적이 될 수 없다.

            diff = _aiTargets[ii].position - mob.position;
            // Height is ignored for range, facing and score.
            diff.y = 0.0f;
            if (willTryCheckSight && sightDistSq * sightDistSq < diff.sqrMagnitude)
                continue;

            float dot = Vector3.Dot(mob.forward, diff.normalized);
            float compScore = diff.magnitude + (1.0f - dot) * 8.0f;

            if (compScore < bestComputedDist) {
                bestComputedDist = compScore;
                bestTarget = _aiTargets[ii];
            }
        }

        return bestTarget;
    }

    /// <summary>
    /// Does nothing while there is no local PC. The chase count is rebuilt during the scan, so mobs
    /// earlier in the table pass a smaller count to EngageTarget than later ones.
    /// </summary>
    private void UpdateEnvironment() {
        Transform localPC = ObjectManager.Instance.GetLocalPC();
        if (null == localPC)
            return;

        _currTargetChasingAICount = 0;

        foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable()) {
            Transform mob = entry.Value as Transform;
            if (null == mob)
                continue;

            TorchMobAIController ai_controller = mob.GetComponent<TorchMobAIController>();
            if (null != ai_controller) {
                Transform aiTarget = SelectTarget(mob);
                if (null != aiTarget) {
                    ChaseTarget(mob, aiTarget);
                }

                if (ai_controller.aiState == TorchMobAIController.AIState.AckEnemy_Chase_Run)
                    _currTargetChasingAICount++;
            }
        }
    }

    /// <summary>
    /// EngageTarget is called only when Update_ChaseDecision returns true, and it receives the
    /// running count of chasing mobs.
    /// </summary>
    public void ChaseTarget(Transform mob, Transform target) {
        TorchMobAIController ai_controller = mob.GetComponent<TorchMobAIController>();
        if (null != ai_controller) {
            if(ai_controller.Update_ChaseDecision(target)) {
                ai_controller.EngageTarget(target, _currTargetChasingAICount);
            }
        }
    }

    #endregion

    /// <summary>
    /// Skipped for mobs whose death is reserved.
    /// </summary>
    public void Net_AttackTarget(Transform mob, uint skillIndex, bool critical, float preAttackDelay) {
        if (!JDConfig.Instance.IsServerControl())
            return;

        TorchMobAIController ai_controller = mob.GetComponent<TorchMobAIController>();
        if (null != ai_controller && false == ai_controller.IsDeadReserved()) {
            ai_controller.AttackTarget(skillIndex, critical, preAttackDelay, true, -1.0f);
        }
    }

    /// <summary>
    /// Gets the flocking type attacks.
    /// </summary>
    /// <returns><c>true</c>, if flock try, <c>false</c> otherwise.</returns>
    /// <param name="raceId">Race identifier.</param>
    /// <param name="flockingCtx">Flocking context.</param>
    public bool RequestFlockingAttack(TorchRaceContext.eRaceID raceId, int skillIndex, TorchMobAIController.AttackContext flockingCtx) {
        // Returns false only when a matching record exists and fewer than
        // retryIntervalForFlockingAttack seconds have passed. E.g. with a 2 s retry and a last
        // request at 10 s, a call at 11 s returns false; a call at 12.5 s updates the time and
        // proceeds.
        bool found_flocking_ctx = false;
        for (int ii = 0; ii < _flockingAttacks.Count; ++ii) {
            FlockingAttackContext ctx = _flockingAttacks[ii];
            if (ctx._raceId == raceId && ctx._skillIndex == skillIndex) {
                found_flocking_ctx = true;

                //  할려는 동작이 최근 기록의 리트라이 시간보다 짧으면 안한다.
                if (Time.time - ctx._lastReqTime < flockingCtx.retryIntervalForFlockingAttack) {
                    return false;
                }

                ctx._lastReqTime = Time.time;
                break;
            }
        }

        // The first request for a pair always proceeds and records its time.
        if (false == found_flocking_ctx) {
            FlockingAttackContext temp = new FlockingAttackContext();
            temp._raceId = raceId;
            temp._skillIndex = skillIndex;
            temp._lastReqTime = Time.time;

            _flockingAttacks.Add(temp);
        }

        //  시도(또는 추가)를 했으니, 몹들 돌면서 동참시킨다.
        foreach (DictionaryEntry entry in ObjectManager.Instance.GetObjectTable()) {
            Transform mob = entry.Value as Transform;
            if (null == mob)
                continue;

            TorchMobAIController ai_controller = mob.GetComponent<TorchMobAIController>();
            // Only mobs whose GetObjectType equals the race id join.
            if (null == ai_controller || ai_controller.GetObjectType() != raceId)
                continue;
            // Mobs join only if they are cancelable or idle after an attack.
            if (ai_controller.IsCancelableState() || ai_controller.aiState == TorchMobAIController.AIState.AckEnemy_IdleAfterAttack) {
                Transform mobTarget = ai_controller.GetMainTarget();
                if (null != mobTarget) {
                    Vector3 diff = mob.position - mobTarget.position;
                    diff.y = 0.0f;

                    // The threshold is maxDist² + 1.5². E.g. maxDist 3 gives 9 + 2.25 = 11.25,
                    // about 3.35 units, measured from each mob to its own main target.
                    float sqDist = flockingCtx.maxDist * flockingCtx.maxDist + 1.5f * 1.5f; // 공격거리 시작부분, 범위 원 반지름
                    if (diff.sqrMagnitude < sqDist) {
                        // Joined attacks use no critical hit, no pre-attack delay and false for
                        // the fourth argument, unlike Net_AttackTarget.
                        ai_controller.AttackTarget((uint)skillIndex, false, 0.0f, false, -1.0f);
                    }
                }
            }
        }

        // True is returned even when no mob joined.
        return true;
    }
}
