using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps a mob in its spawn phase until the local player comes close, then moves it to phase 1.
/// </summary>
public class TorchAIStrategy_SpawnAttack : TorchAIStrategy
{
    public bool _faceTarget;
    public bool _applyHitStateTransit;

    public int _spawnType = 3;

    private float _transitDistToTarget;
    private float _originalMinDistToTarget;

    protected override void Start()
    {
        base.Start();

        StartSpawnAttack();
    }

    void StartSpawnAttack()
    {
        // Only mobs spawned with the matching spawn type use this strategy; others turn it off.
        if (_aiController.aiContext._currSpawnType != _spawnType)
        {
            _aiController.aiContext._doNotFaceMainTarget = false;
            enabled = false;
            return;
        }

        TorchMobAIController.SpawnType stype = _aiController.aiContext._spawnTypes[(int)_aiController.aiContext._currSpawnType];
        if (null != stype)
        {
            // dummy state
            _transitDistToTarget = stype._states[0]._endCaseArg;
        }
        _originalMinDistToTarget = _aiController.aiContext._customMinDistToTarget;  // 거미자식 spawn 이후에 원상복구.

        // transit 조건을 위해 target에서 충분히 멀어지도록 만들어야 되는데,
        // (transitDist)는 SpawnType별로 다를 수 있으므로 무작정 강제로 멀리 떨어지도록 min dist 강제 1000.0f 조정.
        _aiController.aiContext._customMinDistToTarget = 1000.0f;
        _aiController.aiContext._aiSightDist = 100.0f;   // sleeping mode인 경우 대비. _customMinDistToTarget로 인해 반복 진입 및 이탈 phenomenon 발생
        _aiController.aiContext.prob_SpecialAttack = 1.0f;
        _aiController.aiContext._doNotFaceMainTarget = !_faceTarget;

        // Settings above are made before this check, but a dying mob does not start the phase
        // transit or the distance watch.
        if (_aiController.IsDeadReserved())
        {
            return;
        }

        _aiController.StartPhaseTransit(0, -1.0f);   // leap은 start attack 코드에 있는 특별 spawn_pos를 활용해야하므로 declared transit으로 강제.
        StartCoroutine("Process_CheckPhaseTransit");
    }

    public override void Recycle()
    {
        StartSpawnAttack();
    }

    public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, TorchCharacterController.DamageType damageType, int damage, TorchCharacterController.HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY)
    {
        // idle에서 공격 받았을 경우는 transit 코드가 packet을 보내는 상황이다.
        // idle로 돌아간 뒤에 process hit을 통해 transit이 들어온 경우만 client가 hit state로 전환한다. 리턴 false의 의미는 auto processing 중단
        if (_aiController.aiContext._currPhaseIndex == 0 &&
            !_applyHitStateTransit)
        {
            return false;
        }
        return true;
    }


    IEnumerator Process_CheckPhaseTransit()
    {
        while (true)
        {
            Transform localPCTransform = ObjectManager.Instance.GetLocalPC();
            Vector3 toTargetVec = localPCTransform.position - transform.position;
            toTargetVec.y = 0.0f;

            // In auto control the trigger range is doubled, since the squared distance is compared
            // against four times the squared range.
            float factor = ObjectManager.Instance.GetLocalPCController().IsAutoControl() ? 4.0f : 1.0f;  // 관전 모드
            // Polls every 0.1 s; it stops once the player is in range or, with
            // _applyHitStateTransit, once the mob is in a hit state.
            if (toTargetVec.sqrMagnitude > factor * _transitDistToTarget * _transitDistToTarget &&
                (!_applyHitStateTransit || !_aiController.IsHitState()))
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                break;
            }
        }

        // SpawnAttack start 시점에서 IsAttacking()의 미인지로 phase transit이 처리되지 않은 상황에서 DeadReserved가 걸리면 처리 꼬임.
        if (_aiController.IsDeadReserved())
        {
            yield break;
        }

        // The values forced at spawn are restored before phase 1 begins.
        _aiController.aiContext._customMinDistToTarget = _originalMinDistToTarget;
        _aiController.aiContext.prob_SpecialAttack = 0.0f;
        _aiController.aiContext._doNotFaceMainTarget = false;
        _aiController.StartPhaseTransit(1, -1.0f);
    }
}
