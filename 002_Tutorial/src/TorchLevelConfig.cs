/*
 * Drives a level's progression as queues of trigger stages. Awake keeps only the config object
 * whose name parses to the current level index and applies its camera values. Start waits for the
 * scene handler, builds one sequence number per queue, and StartLevelTriggers gathers each stage's
 * spawners and enables the first stage of each queue. Each frame UpdateLevelTriggers tests the
 * active stage's end case, hides that stage, shows the next and runs its end gates; after a
 * queue's last stage it either arms the next sequential queue or reports the game end. Signals and
 * indicator lookups read the same _currentActiveTrigger state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TorchLevelConfig : MonoBehaviour
{
	/// <summary>
	/// How an active stage decides it is finished, tested in UpdateLevelTriggers; _endCaseArg
	/// serves as the mob threshold or as the seconds to wait.
	/// </summary>
	public enum TorchLevelTriggerEndCase
	{
		e_MobsAreAllKilled = 0,
		e_MobsAreRemained,
		e_TimeIsExpired,
		e_WaitSignal,
	}
	
	/// <summary>
	/// One gate handled when its stage ends: _openGate picks open or close, and
	/// _processWhenApproached hands the action to the gate with the local player's transform and a
	/// distance (_approachDist when opening, a fixed 2.5 when closing).
	/// </summary>
	[Serializable]
	public class GateControlContext
	{
		public Transform _gate;
		public bool _openGate;
		public Transform[] _notifyGateEffects;
		public bool _processWhenApproached = true;
		public float _approachDist = 4.0f;
	}
	
	/// <summary>
	/// One stage of a queue: its trigger objects are switched on together, spawners under them are
	/// gathered into _mobSpawnList when the level is armed, and _endCase decides when the queue
	/// moves past it.
	/// </summary>
	[Serializable]
	public class TorchLevelTrigger
	{
		public Transform[] _triggerObjs;
		public GateControlContext[] _endGateControls;
		public TorchLevelTriggerEndCase _endCase = TorchLevelTriggerEndCase.e_MobsAreAllKilled;
		/// <summary>
		/// For e_MobsAreRemained this is truncated to an int mob count; for e_TimeIsExpired it is
		/// the number of seconds compared with _currEndArg.
		/// </summary>
		public float _endCaseArg;
		[HideInInspector]
		public float _currEndArg;
		/// <summary>
		/// Set by SetSignalToCurrentWaitTrigger; an e_WaitSignal stage ends on the next update
		/// after it turns true.
		/// </summary>
		public bool _isSignaled;
		[HideInInspector]
		public List<TorchMobSpawner> _mobSpawnList = new List<TorchMobSpawner>();
		
		public bool[] _mapIndicatorPass;
		
		/// <summary>
		/// Resets the signal and empties the spawner list so that rearming does not add spawners
		/// twice, then clears the TorchTrigger on each trigger object, skipping null slots.
		/// </summary>
		public void Clear()
		{
			_isSignaled = false;
			_mobSpawnList.Clear();
			if (_triggerObjs != null)
			{
				foreach (Transform eachTrigger in _triggerObjs)
				{
					if (eachTrigger == null)
						continue;
					
					TorchTrigger triggerComponent = eachTrigger.GetComponent<TorchTrigger>();
					if (null != triggerComponent)
					{
						triggerComponent.Clear();
					}	
				}
			}
		}	
	}
	
	/// <summary>
	/// A chain of stages that advances one at a time; _currentActiveTrigger indexes _triggers, and
	/// reaching _triggers.Length means the chain has run out.
	/// </summary>
	[Serializable]
	public class TorchLevelTriggerQueue
	{
		public TorchLevelTrigger[] _triggers;
		/// <summary>
		/// When this trigger reports triggered, the whole queue ends at once, whatever stage is
		/// active.
		/// </summary>
		public TorchTrigger _globalEndCheckTrigger;
		[HideInInspector]
		public int _currentActiveTrigger;
		[HideInInspector]
		public bool _thisTriggerQueueEnded;
		public TorchGameResult _endResult;
		/// <summary>
		/// Order key in sequential mode; -1 means the queue's position in _triggerQueueList is used
		/// instead (see Start).
		/// </summary>
		public int _sequentialIndex = -1;
		
		/// <summary>
		/// Hides every trigger object of every stage; StartLevelTriggers calls it for queues that
		/// are not in the current sequential turn.
		/// </summary>
		public void DeActivateAll()
		{
			foreach (var trigger in _triggers)
			{
				foreach (var triggerObj in trigger._triggerObjs)
				{
					triggerObj.gameObject.SetActive(false);	
				}
			}
		}
	}
	
	[Serializable]
	public class TorchAvatarWayPoint
	{
		public Transform _wayPoint;
		[HideInInspector]
		public bool _isReached;
	}

	public IsometricCameraController.CharCombatCameraSetting[] _charCombatCamSettings;
	/// <summary>
	/// Copied to the main camera's IsometricCameraController by ApplySceneCameraSetting, together
	/// with the distance and field of view below.
	/// </summary>
	public float _sphericalFrontAngle = 45.0f;
	public float _sphericalUpAngle = 45.0f;
	public float _cameraDist = 15.0f;
	public float _cameraFOV = 55.0f;
	public TorchCharacterController _defaultTarget;
	public float _goldRate = 1.0f;
	public int _maxEquipmentDropCount = 3;
	public int[] _dropBoxIdByMobGrade;
	/// <summary>
	/// Both time-attack values go to TimeAttackContext.StartTimeAttack in Start, but only in single
	/// time-attack mode.
	/// </summary>
	public float _timeAttackLimitTime = 600.0f;
	public float _timeAttackLimitAtStart = 120.0f;
	/// <summary>
	/// In sequential mode only the queue whose sequence number equals _isSequentialLoopIndex runs;
	/// a loop count of -1 lets the queues cycle without limit.
	/// </summary>
	public bool _isSequentialTriggerQueue;
	public int _isSequentialLoopCount = -1;
	private int _isSequentialLoopIndex = 0;
	
	/// <summary>
	/// Keeps Update idle until StartLevelTriggers has run at least once.
	/// </summary>
	private bool _isTriggerCheckStarted = false;
	
	public TorchLevelTriggerQueue[] _triggerQueueList;
	public TorchAvatarWayPoint[] _wayPointsList;
	
	public bool IsLevelCleared()
	{
			// Only the first queue's end result counts, and only in single normal mode.
			return JDConfig.Instance.IsSingleNormal() && _triggerQueueList[0]._endResult.IsSuccessfulGameEnd();
	}

	/// <summary>
	/// Arms the level: each queue in play is reset to stage 0, every stage is cleared and its
	/// spawners are collected and their mob counts summed, and only stage 0 is left active.
	/// AdvanceSequencialTriggerQueue calls it again to arm the next queue.
	/// </summary>
	private void StartLevelTriggers()
	{
		if (_triggerQueueList == null)
			return;
		
		int totalMobCount = 0;
		// The bound is the sequence list that Start builds with one entry per queue, so nothing is
		// armed before Start has filled it.
		for (int i = 0; i < _listTriggerQueueSequence.Count; i++)
		{
			var eachQueue = _triggerQueueList[i];
			
			// Queues outside the current turn are hidden and skipped; e.g. with sequence numbers
			// [0, 1, 2] and loop index 1, only the second queue is armed.
			if (_isSequentialTriggerQueue &&
				_listTriggerQueueSequence[i] != _isSequentialLoopIndex)
			{
				eachQueue.DeActivateAll();
			    continue;
			}
			
			eachQueue._currentActiveTrigger = 0;
			eachQueue._thisTriggerQueueEnded = false;
			for (int k = 0; k < eachQueue._triggers.Length; k++)
			{
				bool bActivate = (k == eachQueue._currentActiveTrigger);
				var eachTrigger = eachQueue._triggers[k];
				eachTrigger.Clear();
				foreach (Transform triggerObj in eachTrigger._triggerObjs)
				{
					if (triggerObj == null)
						continue;
					
					// Activate&Deactivate Current Trigger
						triggerObj.gameObject.SetActive(true);
						// GetComponentsInChildren skips inactive objects by default, which is why
						// the object was switched on just above before its spawners are collected.
						TorchMobSpawner[] spawners = triggerObj.GetComponentsInChildren<TorchMobSpawner>();
						foreach (TorchMobSpawner eachSpawner in spawners)
						{
							// The total covers every stage, not only the active one, so time
							// attack receives the mob count for the whole level.
							totalMobCount += eachSpawner._spawnContext._mobCount;
							eachTrigger._mobSpawnList.Add(eachSpawner);
						}
						
						// After collection only the stage at _currentActiveTrigger (stage 0 here)
						// stays visible.
						triggerObj.gameObject.SetActive(bActivate);
					
						if (bActivate)
						{
							TorchTrigger triggerComponent = triggerObj.GetComponent<TorchTrigger>();
							// A force-triggered first stage fires at once, except when the server
							// controls progression.
							if ((null != triggerComponent) && triggerComponent._forceTrigger && !JDConfig.Instance.IsServerControl())
							{
								triggerComponent.ForcelySetTriggered();	
							}
						}
				}
			
				// Restarts the e_TimeIsExpired clock for every stage.
				eachTrigger._currEndArg = 0.0f;
			}
		}
		if (JDConfig.Instance.IsSingleTimeAttack())
			TimeAttackContext.Instance.SetTotalMobCount(totalMobCount);
		_isTriggerCheckStarted = true;
	}
	
	void Update()
	{
		if (!_isTriggerCheckStarted) return;
		
		UpdateLevelTriggers();
	}
	
	/// <summary>
	/// Returns the first trigger object of the first queue's active stage whose ActivateTrigger is
	/// not yet enabled; returns null once that queue is past its last stage or no object qualifies.
	/// </summary>
	public Transform GetCurrStageNextWayPoint()
	{
		// Overwrite for indicator - Temporary cuz of single player game
		var currQueue = _triggerQueueList[0];
		
		if (currQueue._currentActiveTrigger >= currQueue._triggers.Length)
			return null;
		
		Transform[] triggerObjs = currQueue._triggers[currQueue._currentActiveTrigger]._triggerObjs;
		foreach (Transform eachTrigger in triggerObjs)
		{
			if (eachTrigger == null)
				continue;
		
			ActivateTrigger triggerComponent = eachTrigger.GetComponent<ActivateTrigger>();
			if (null != triggerComponent && !triggerComponent.TriggerEnable())
			{
				return eachTrigger;
			}			
		}
		
		return null;
	}

	/// <summary>
	/// Indicator target for the first queue: an active-stage trigger whose TorchTrigger is enabled
	/// comes first, then the first end gate that is not open, then the fallbacks below.
	/// </summary>
	public Transform GetCurrStageNextWayPointOrGate()
	{
		// Overwrite for indicator - Temporary cuz of single player game
		var currQueue = _triggerQueueList[0];

		if (currQueue._currentActiveTrigger >= currQueue._triggers.Length)
			return null;

		Transform[] triggerObjs = currQueue._triggers[currQueue._currentActiveTrigger]._triggerObjs;
		foreach(Transform eachTrigger in triggerObjs)
		{
			if (eachTrigger == null)
				continue;

			TorchTrigger triggerComponent = eachTrigger.GetComponent<TorchTrigger>();
			if (null != triggerComponent && triggerComponent.TriggerEnable())
			{
				return eachTrigger;
			}
		}

		if (currQueue._triggers[currQueue._currentActiveTrigger]._endGateControls.Length > 0)
		{
			GateControlContext[] gateContexts = currQueue._triggers[currQueue._currentActiveTrigger]._endGateControls;
			foreach(GateControlContext gateContext in gateContexts)
			{
				if (null == gateContext._gate)
					continue;
				GateBehaviour gateComponent = gateContext._gate.GetComponent<GateBehaviour>();
				if(null != gateComponent)
				{
					if (!gateComponent._isOpened)
						return gateContext._gate;
				}
			}
		}

		// Fallback order: the last listed end gate if the stage has any, else its last trigger
		// object, else null.
		if (currQueue._triggers[currQueue._currentActiveTrigger]._endGateControls.Length > 0)
		{
			return currQueue._triggers[currQueue._currentActiveTrigger]._endGateControls[currQueue._triggers[currQueue._currentActiveTrigger]._endGateControls.Length - 1]._gate;
		}
		else if (currQueue._triggers[currQueue._currentActiveTrigger]._triggerObjs.Length > 0)
		{
			return currQueue._triggers[currQueue._currentActiveTrigger]._triggerObjs[currQueue._triggers[currQueue._currentActiveTrigger]._triggerObjs.Length - 1];	
		}
		return null;
	}

	/// <summary>
	/// Per-frame stage progression, skipped under server control or after the campaign has ended.
	/// For each queue in the current turn it first marks the queue ended on its global trigger or
	/// on time-attack expiry, then tests the active stage.
	/// </summary>
	void UpdateLevelTriggers()
	{
		if (_triggerQueueList == null)
			return;
		
		if (JDConfig.Instance.IsServerControl())
			return;
		
		if (CampaignManager.Instance.IsEndGame)
			return;
		
		for (int i = 0; i < _listTriggerQueueSequence.Count; i++)
		{
			var eachQueue = _triggerQueueList[i];

			if (_isSequentialTriggerQueue &&
				_listTriggerQueueSequence[i] != _isSequentialLoopIndex)
				continue;
			if (eachQueue._thisTriggerQueueEnded)
				continue;
			
			// Becomes true only when the queue ended by finishing its last stage, not through the
			// global trigger or time expiry; it is passed to NoticeGameEnd.
			bool bQueueEndNoticed = false;
			// Check global end, in this level trigger Queue
			if (null != eachQueue._globalEndCheckTrigger)
			{
				if (eachQueue._globalEndCheckTrigger.IsTriggered())
				{
					eachQueue._thisTriggerQueueEnded = true;
				}
			}
			
			if (JDConfig.Instance.IsSingleTimeAttack())
				eachQueue._thisTriggerQueueEnded = eachQueue._thisTriggerQueueEnded || TimeAttackContext.Instance.IsTimeExpired();
			
			// Check current active level trigger
			for (int k = 0; k < eachQueue._triggers.Length; k++)
			{
				// Only the active stage is tested, so each queue advances at most one stage per
				// frame.
				if (k!= eachQueue._currentActiveTrigger ||
					eachQueue._thisTriggerQueueEnded)
					continue;
				
				bool bActivateNext = false;
				var eachTrigger = eachQueue._triggers[k];
				
				if (eachTrigger._endCase == TorchLevelTriggerEndCase.e_MobsAreAllKilled ||
					eachTrigger._endCase == TorchLevelTriggerEndCase.e_MobsAreRemained)
				{
					// All-killed uses a threshold of 0; e.g. e_MobsAreRemained with _endCaseArg
					// 2.7 gives a threshold of 2, so the stage ends once 2 or fewer counted mobs
					// are alive.
					int thresMobCount = eachTrigger._endCase == TorchLevelTriggerEndCase.e_MobsAreAllKilled ? 0 :(int)eachTrigger._endCaseArg;
					bActivateNext = IsMobsAreRemained_InThisLevelTrigger(eachTrigger, thresMobCount);	
				} 
				else if (eachTrigger._endCase == TorchLevelTriggerEndCase.e_TimeIsExpired)
				{
					bActivateNext = IsTimeExpired_InThisLevelTrigger(eachTrigger);
				}
				else if (eachTrigger._endCase == TorchLevelTriggerEndCase.e_WaitSignal)
				{
					bActivateNext = eachTrigger._isSignaled;
				}
				
				if (bActivateNext)
				{
					// Deactivate Current
					foreach (Transform triggerObj in eachTrigger._triggerObjs)
					{
						if (triggerObj == null)
							continue;
						
						triggerObj.gameObject.SetActive(false);
					}
					
					// Go Next
					eachQueue._currentActiveTrigger++;
					if (eachQueue._currentActiveTrigger < eachQueue._triggers.Length)
					{
						// Activate Next
						foreach (Transform triggerObj in eachQueue._triggers[eachQueue._currentActiveTrigger]._triggerObjs)
						{
							if (triggerObj == null)
								continue;
							
							triggerObj.gameObject.SetActive(true);
							
							TorchTrigger triggerComponent = triggerObj.GetComponent<TorchTrigger>();
							// This does not check server control the way StartLevelTriggers does,
							// because this method has already returned early in that case.
							if ((null != triggerComponent) && triggerComponent._forceTrigger)
								triggerComponent.ForcelySetTriggered();
						}
					}
					else
					{
						// Call an end of this queue.
						if (AdvanceSequencialTriggerQueue())
							return;
						// Reached only when no further sequential queue was started; when one was,
						// the return above ends this update before the gates or end results are
						// handled.
						eachQueue._thisTriggerQueueEnded = true;
						bQueueEndNoticed = true;
					}
					
					// control associated gates
					ControlEndTriggeredGate(eachTrigger);
				}	
			}
			
			// Ended queues are skipped at the top of the loop on later frames, so the end notice
			// and the spawner shutdown happen once per queue.
			if (eachQueue._thisTriggerQueueEnded &&
				null != eachQueue._endResult)
			{
				eachQueue._endResult.NoticeGameEnd(bQueueEndNoticed, 5.0f);
				disableAllSpawners();
			}
		}
	}
	
	/// <summary>
	/// Scratch list of table keys whose value is not a Transform; they are removed after the loop
	/// because a collection cannot be changed while it is being enumerated.
	/// </summary>
	private List<object> _mobListToRemove = new List<object>();
	/// <summary>
	/// One sequence number per queue, filled in Start; its index lines up with _triggerQueueList.
	/// </summary>
	private List<int> _listTriggerQueueSequence = new List<int>();

	/// <summary>
	/// Moves sequential mode to the next queue, sets the time-attack wave back to 1 and rearms the
	/// triggers. It returns false when the mode is not sequential or the loop count is used up, and
	/// the caller then ends the queue. E.g. with 3 queues and count -1, index 2 becomes (2+1)%3 =
	/// 0; with count 2 the index steps 0, 1, 2 and then stops advancing.
	/// </summary>
	public bool AdvanceSequencialTriggerQueue()
	{
		if (_isSequentialTriggerQueue)
		{
			if ((_isSequentialLoopCount == -1) || (_isSequentialLoopIndex < _isSequentialLoopCount))
			{
				_isSequentialLoopIndex = (_isSequentialLoopIndex + 1) % _triggerQueueList.Length;
				TimeAttackContext.Instance.Wave = 1;
				StartLevelTriggers();
	            return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// True when every spawner of the stage has finished and the living mobs number no more than
	/// the threshold. It counts living mobs in the whole object table, not only those from this
	/// stage, leaving out dead ones and the ladder and both desert hall race IDs; entries that are
	/// not Transforms are pruned from the table as it goes.
	/// </summary>
	bool IsMobsAreRemained_InThisLevelTrigger(TorchLevelTrigger trigger, int thresMobCount)
	{
		// Unless mob spawn is ended, it's never end.
		bool bIfSpawnEnd = true;
		// A stage with no spawners counts as finished spawning and goes straight to the count of
		// living mobs.
		for (int i = 0; i < trigger._mobSpawnList.Count; i++)
		{
			if (!trigger._mobSpawnList[i].IsSpawnEnded())
			{
				bIfSpawnEnd = false;
				break;
			}
		}
		if (!bIfSpawnEnd)
			return false;
			
		_mobListToRemove.Clear();
		int aliveMobCount = 0;
		foreach(DictionaryEntry entry in ObjectManager.Instance.GetObjectTable())    
		{
		    
		    var mob = entry.Value as Transform;
		    if (null != mob)
		    {
		    	TorchMobAIController aiController = mob.GetComponent<TorchMobAIController>();
		    	if ((null != aiController)
						&& (aiController.GetCharState() != TorchCharacterController.eCharState.e_Dead)
						&& aiController.GetObjectType() != TorchRaceContext.eRaceID.e_Ladder 
						&& aiController.GetObjectType() != TorchRaceContext.eRaceID.e_Desert_Hall
		    	        && aiController.GetObjectType() != TorchRaceContext.eRaceID.e_Desert_Hall_Krogoth)
		    	{
					aliveMobCount++;
		    	}
		    }
		    else
		    {
		    	_mobListToRemove.Add(entry.Key);
		    }
		}
		
		for (int i = 0; i < _mobListToRemove.Count; i++)
			ObjectManager.Instance.GetObjectTable().Remove(_mobListToRemove[i]);
		
		// E.g. 3 alive with threshold 0 keeps the stage running; 0 alive ends it.
		bool bRet = aliveMobCount <= thresMobCount;
		
		return bRet;
	}
	
	/// <summary>
	/// Adds frame time only on calls, which happen while the stage is active; e.g. _endCaseArg 10
	/// ends the stage after about 10 seconds.
	/// </summary>
	bool IsTimeExpired_InThisLevelTrigger(TorchLevelTrigger trigger)
	{
		trigger._currEndArg += Time.deltaTime;
		return trigger._currEndArg >= trigger._endCaseArg;
	}
	
	/// <summary>
	/// Applies each gate context of a finished stage, skipping empty slots and gates without
	/// GateBehaviour. It needs a local PC that has a TorchPCLocalController, whose transform the
	/// gate uses in approach mode.
	/// </summary>
	void ControlEndTriggeredGate(TorchLevelTrigger trigger)
	{
		if (trigger._endGateControls == null)
			return;
		
		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		foreach (GateControlContext gateContext in trigger._endGateControls)
		{
			if (null == gateContext._gate)
				continue;
			
			GateBehaviour gateComponent = gateContext._gate.GetComponent<GateBehaviour>();
			if (null == gateComponent)
				continue;
			
			if (gateContext._openGate)
			{
				if (gateContext._processWhenApproached)
					gateComponent.Process_WhenApproached(localPC.transform, gateContext._approachDist, true, gateContext._notifyGateEffects);
				else
					gateComponent.Open(gateContext._notifyGateEffects);
			}
			else
			{
				if (gateContext._processWhenApproached)
					gateComponent.Process_WhenApproached(localPC.transform, 2.5f, false, null);
				else
					gateComponent.Close();
			}
		}
	}
	
	void Awake()
	{
		if (JDConfig.Instance.IsIntro())
			return;
		
		// The object's name must be the level number: one named "3" stays only when the configured
		// level index is 3. A name that is not numeric makes int.Parse throw.
		int levelIndex = int.Parse(gameObject.name);
		
		if (levelIndex != JDConfig.Instance._levelIndex)
		{
			gameObject.SetActive(false);
			return;
		}
		
		ApplySceneCameraSetting();
	}
	
	public void ApplySceneCameraSetting()
	{
		var cameraController = Camera.main.GetComponent<IsometricCameraController>();
		cameraController._sphericalFrontAngle = _sphericalFrontAngle;
		cameraController._sphericalUpAngle = _sphericalUpAngle;
		
		cameraController._distance = _cameraDist;
		Camera.main.fieldOfView = _cameraFOV;
		
	}
	
	/// <summary>
	/// A coroutine, so it can wait frame by frame until the scene handler exists and reports itself
	/// initialised; it builds the sequence list before StartLevelTriggers reads it.
	/// </summary>
	IEnumerator Start() {
		
		while (null == ProtoLevelSceneHandler.Instance || false == ProtoLevelSceneHandler.Instance.IsInited())
			yield return null;

		int autoIndex = 0;
		foreach (var triggerQueue in _triggerQueueList)
		{
			// E.g. queues with _sequentialIndex [-1, 0, -1] get the sequence [0, 0, 2].
			_listTriggerQueueSequence.Add(triggerQueue._sequentialIndex == -1 ? autoIndex : triggerQueue._sequentialIndex);
			autoIndex++;
		}
	
		// Under server control the triggers are never armed here, so Update stays idle.
		if (!JDConfig.Instance.IsServerControl())
		{
			if (null != _defaultTarget)
			{
				TorchAIManager_Single.Instance.AddAITarget(_defaultTarget.transform);		    
			}
			
			// Start Time Attack.
			if (JDConfig.Instance.IsSingleTimeAttack())
			{
				TimeAttackContext.Instance.StartTimeAttack(_timeAttackLimitTime, _timeAttackLimitAtStart);
			}
			
			StartLevelTriggers();
		}
		yield break;
	}
	
	/// <summary>
	/// Linear search by GameObject name over every stage of every queue; the first match wins, and
	/// null means none.
	/// </summary>
	public Transform FindTrigger(string triggerName)
	{
		foreach (TorchLevelTriggerQueue eachQueue in _triggerQueueList)
		{
			for (int k = 0; k < eachQueue._triggers.Length; k++)
			{
				TorchLevelTrigger eachTrigger = eachQueue._triggers[k];
				foreach (Transform triggerObj in eachTrigger._triggerObjs)
				{
					if (triggerObj == null)
						continue;
						
					if (triggerName == triggerObj.name)
						return triggerObj;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Sets the signal on the active stage of the first queue that has not ended and waits for a
	/// signal, then returns true; returns false if no queue qualifies. It checks only the ended
	/// flag, not the sequential turn.
	/// </summary>
	public bool SetSignalToCurrentWaitTrigger()
	{
		if (_triggerQueueList == null)
			return false;
		
		foreach (TorchLevelTriggerQueue eachQueue in _triggerQueueList)
		{
			if (eachQueue._thisTriggerQueueEnded)
				continue;
			
			// Check current active level trigger
			for (int k = 0; k < eachQueue._triggers.Length; k++)
			{
				if (k!= eachQueue._currentActiveTrigger ||
					eachQueue._thisTriggerQueueEnded)
					continue;
				
				var eachTrigger = eachQueue._triggers[k];
				if (eachTrigger._endCase == TorchLevelTriggerEndCase.e_WaitSignal)
				{
					eachTrigger._isSignaled = true;
					return true;
				}
			}
		}
		
		return false;
	}

	void disableAllSpawners()
	{
		// disable all children mob spawners except ladder spawners.
		var triggersTr = UnityUtil.FindChild(transform, "triggers");
		if (null != triggersTr)
		{
			TorchTrigger[] triggers = triggersTr.GetComponentsInChildren<TorchTrigger>();
			foreach(TorchTrigger trigger in triggers)
			{
				TorchMobSpawner[] spawners = trigger.GetComponentsInChildren<TorchMobSpawner>();
				foreach (TorchMobSpawner spawner in spawners)
				{
					spawner.gameObject.SetActive(false);
				}
			}
		}
	}
}
