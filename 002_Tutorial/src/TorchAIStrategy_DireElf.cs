/*
 * Keeps a mob in phase 0 until enough mobs from other spawners have died, then moves it to phase
 * 1. Start runs only for spawn type 1. It reads the count threshold, shrinks the minimum distance
 * to target and starts the polling coroutine. Process_CheckPhaseTransit restores that distance and
 * starts phase 1 once the count drops to the threshold.
 */
using UnityEngine;
using System.Collections;

public class TorchAIStrategy_DireElf : TorchAIStrategy
{
    #region Member variables

    protected int   _remainingMobCount = 0;
    protected float _originalMinDistToTarget;

    #endregion

    #region Unity built-in callbacks

    protected override void Start()
    {
        base.Start();

        // For any other spawn type the strategy unhooks itself from the controller and disables
        // itself, so none of the logic below runs.
        if(_aiController.aiContext._currSpawnType != 1)
        {
            _aiController._aiStrategy = null;
            enabled = false;
            return;
        }

        TorchMobAIController.SpawnType spawnSetting = _aiController.aiContext._spawnTypes[_aiController.aiContext._currSpawnType];
        if(null != spawnSetting)
        {
            // This threshold of other living mobs comes from the first state's end-case argument.
            _remainingMobCount = (int)spawnSetting._states[0]._endCaseArg;
        }

        _originalMinDistToTarget = _aiController.aiContext._customMinDistToTarget;
        // The original value is kept so the coroutine can restore it when phase 1 starts.
        _aiController.aiContext._customMinDistToTarget = 0.01f;

        if (_aiController.IsDeadReserved()) return;
        _aiController.StartPhaseTransit(0);

        StartCoroutine("Process_CheckPhaseTransit");
    }
    #endregion

    #region Overrides
    public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, TorchCharacterController.DamageType damageType, int damage, TorchCharacterController.HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY)
    {
        // Returns false during phase 0 and true in every other phase.
        if(_aiController.aiContext._currPhaseIndex == 0) return false;
        return true;
    }
    #endregion

    #region Coroutines
    protected IEnumerator Process_CheckPhaseTransit()
    {
        // Waits 5 s before the first count, then recounts every second.
        yield return new WaitForSeconds(5.0f);

        while(true)
        {
            int mobCount = 0;

            Hashtable mobTable = ObjectManager.Instance.GetObjectTable();
            foreach(DictionaryEntry entry in mobTable)
            {
                Transform currMob = entry.Value as Transform;
                if(null == currMob || currMob == transform) continue;

                TorchMobAIController mobController = currMob.GetComponent<TorchMobAIController>();
                if(null == mobController) continue;

                // Counts only mobs from other spawners whose death is not pending. The mob itself
                // is skipped above.
                if(mobController._mobSpawner != _aiController._mobSpawner && !mobController.IsDeadReserved())
                {
                    ++mobCount;
                }
            }

            // For example, with _remainingMobCount 3, five such mobs keep the loop polling and
            // three end it.
            if(mobCount <= _remainingMobCount) break;

            yield return new WaitForSeconds(1.0f);
        }

        // If the mob is dying, phase 1 is not started and the original distance is not restored.
        if (_aiController.IsDeadReserved()) yield break;
        _aiController.aiContext._customMinDistToTarget = _originalMinDistToTarget;
        _aiController.StartPhaseTransit(1);
    }
    #endregion
}
