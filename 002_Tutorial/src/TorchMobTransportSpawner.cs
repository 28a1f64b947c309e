/*
 * Spawner variant whose mobs arrive on a TorchMobTransporter. Start registers
 * OnTransporterIsBroken as the transporter's break callback. Triggering activates the transporter
 * and spawns mobs with the inherited run and cancel ids. When the transporter breaks, spawning is
 * cancelled and every living character found above ground is flagged to ring out and killed,
 * except the attacker. The local PC is also moved to the transporter's safe position.
 */
using UnityEngine;
using System.Collections.Generic;

public class TorchMobTransportSpawner : TorchMobSpawner
{
	public TorchMobTransporter _mobTransporter;
	/// <summary>
	/// When false, mobs share the spawner's facing except for a jitter of at most ±0.1 degrees.
	/// </summary>
	public bool _applyRandomLookDir = false;
	
	void Start()
	{
		if(null != _mobTransporter) {
			// Without a transporter no break callback is registered.
			_mobTransporter._callBack_TransporterIsBroken = new TorchMobTransporter.OnDelegate_TransporterIsBroken(OnTransporterIsBroken);
		}
	}
	
	public void OnTransporterIsBroken(Transform attacker) {
		// Same cancel mechanics as CancelMobSpawn, but gates are not processed.
		_isSpawnEnded = true;
		_cancelId++;
		
		foreach(System.Collections.DictionaryEntry entry in ObjectManager.Instance.GetObjectTable()) {
			Transform character = entry.Value as Transform;
			if(null == character)
				continue;
			
			TorchCharacterController controller = character.GetComponent<TorchCharacterController>();
			if(null == controller || controller.IsDeadReserved())
				continue;
			
			// 대상이 바닥 위에 있으면, 나락으로 떨군다.
			RaycastHit hitInfo;
			// Casts 15 units downward from 10 units above the character, so only ground within 5
			// units below its position counts.
			if(Physics.Raycast(character.position + 10.0f * Vector3.up, 
			                   Vector3.down, 
			                   out hitInfo, 
			                   15.0f, 
			                   TorchCharacterController.charInteractiveObjLayerMask)) {
				
				controller._isWaitForRingOut = true;
				// The attacker is spared; everyone else on the ground, including the local PC, is
				// killed.
				if(attacker != controller.transform)
					controller.Kill(null, character.position);
				
				// PC는 Choke Point로 유도해준다.
				if(character == ObjectManager.Instance.GetLocalPC())
					controller.SetCollisionSafePos(_mobTransporter._pcSafePos.position);
			}
		}
	}
	
	//여러번 가능
	public void OnTriggered(object triggerObject) {
		// Routes triggers to the transport spawn path instead of the base SpawnMobs.
		SpawnMobs_Transport((Transform)triggerObject, false);
	}
	
	public void SpawnMobs_Transport(Transform triggerObj, bool isSummon) {
		// Under server control nothing runs, so _isSpawnEnded keeps its previous value.
		if(JDConfig.Instance.IsServerControl())
			return;

		// The return value is ignored, so _cinematicApplied is not updated. No dialog or music is
		// started on this path.
		ApplySpawnCinematic();
		StartCoroutine(Process_RepeatMobSpawn(triggerObj, isSummon));
		
		ProcessGate();
	}
	private System.Collections.IEnumerator Process_RepeatMobSpawn(Transform triggerObj, bool isSummon)	{
		// The transporter is activated before the initial delay.
		if(null != _mobTransporter)
			_mobTransporter.ActivateTransporter();
		
		_isSpawnEnded = false;
		int runId = ++_spawnRunId;
		int cancelId = _cancelId;

		// 스폰 전 Delay
		if( _spawnContext._initialSpawnDelay > 0.01f)
			yield return new WaitForSeconds(_spawnContext._initialSpawnDelay);
		
		// 몹 스폰
		for(int i = 0; i < _spawnContext._mobCount ; i++) {
			
			if(_isSpawnEnded || cancelId != _cancelId)
				yield break;
			
			// 3. 몹 생성
			// 3-1. 스폰 위치 및 회전 계산
			float magnitude = _spawnContext._spawnRadii * i / _spawnContext._mobCount;
			float randYaw = _applyRandomLookDir ? UnityEngine.Random.Range(0, 360) : 0;
			// The float Random.Range includes both ends, so the facing jitter is ±30 degrees or
			// ±0.1 degrees.
			float randLookYaw = _applyRandomLookDir ? 30 : 0.1f;
			Quaternion rndRot = Quaternion.Euler(0, randYaw, 0);
			Quaternion rndLookDir = Quaternion.Euler(0, 
			                                         (_spawnContext._mobCount == 1) ? 0.0f : UnityEngine.Random.Range(-randLookYaw, randLookYaw), 
			                                         0);
			
			// 3-2. 스폰
			Transform mob = ObjectManager.Instance.SpawnObject((uint)(int)_spawnContext._mobRace, 
			                                                   this.transform.position + rndRot * (magnitude * Vector3.forward),
			                                                   rndLookDir * this.transform.rotation,
			                                                   _spawnContext._spawnType,
			                                                   _spawnContext._enchantType);
			if(null != mob) {
				TorchMobAIController controller = mob.GetComponent<TorchMobAIController>();
				
				if(null == controller) {
					// This continue also skips the per-mob delay below, so the next mob spawns
					// immediately.
					continue;
				}
				if(_spawnContext._customSightDist > 0.0f)
					controller.aiContext._aiSightDist = _spawnContext._customSightDist;
				if(_spawnContext._customApproachDist > 0.0f )
					controller.aiContext._customMinDistToTarget = _spawnContext._customApproachDist;
				
				// Misc
				if(!controller.SetOnFloor())
					mob.position = this.transform.position;
				
				// Summon sight, drop boxes and summon contexts are not applied on this path; the
				// drop list is only cleared.
				controller.aiContext._hpBarType = _spawnContext._hpBarType;
			
				controller.Level = _spawnContext._mobLevel;
				
				if(isSummon) {
					controller._gainedExpWhenKill = 0;
					controller._isSummonedMob = true;
				}
				
				// drop item setting
				controller.ClearItemDropList();
				
				//add enviorenment for judge mob
				controller.SetMobSpawnInfo(triggerObj == null ? null : triggerObj.GetComponent<TorchTrigger>(), this);
			}
			// 스폰 사이 Delay
			if(_spawnContext._spawnDelayPerMob > 0.01f)
				yield return new WaitForSeconds(_spawnContext._spawnDelayPerMob);
		}
		// Same rule as the base class: only the latest run marks the spawn ended.
		if(runId == _spawnRunId)
			_isSpawnEnded = true;
	}
}
