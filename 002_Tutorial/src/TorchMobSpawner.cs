/*
 * Spawns a configured group of mobs around the spawner's transform when triggered. It can also
 * start a camera cinematic and a dialog, open or close gates, and play background music. Each
 * spawn run is a coroutine that stamps itself with _spawnRunId and _cancelId. CancelMobSpawn bumps
 * _cancelId so running loops stop at their next iteration, and only the most recent run may set
 * _isSpawnEnded. Under server control no mobs are spawned locally. Instead a coroutine replays the
 * same delays so that IsSpawnEnded still turns true at the matching time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MobLevelData {
	public int level;
	public int attack;
	public int hp;
	public int gainExp;
	public float critProb;
	public float attackProb;
	public float rangeAttackProb;
	public float specialAttackProb;
	public float decisionInterval;
	public float chanceToHit;
	public float armor;
	public float timeEarned;
	public float blockProb;
}
public class TorchMobSpawner : MonoBehaviour
{
	/// <summary>
	/// Per-mob summon settings; entry i is copied to the i-th spawned mob's summonContext.
	/// </summary>
	[Serializable]
	public class SummonMobContext{
		public float 	_summonCheckInterval = -1.0f;
		public float	_summonCoolTime;
		public int		_summonThresMobCnt = -1;
		public TorchMobAIController.SummonSpawnerContext[] _summonSpawnerContexts;
	};

	
	[Serializable]
	public class SpawnContext
	{
		public TorchRaceContext.eRaceID _mobRace;
		/// <summary>
		/// Used as the spawn type unless a cinematic was applied and _cinematicSpawnType is 0 or
		/// more.
		/// </summary>
		public int _spawnType = 0;
		public int _enchantType = 0;
		public int _mobCount;
		/// <summary>
		/// Mob i is placed _spawnRadii * i / _mobCount from the spawner.
		/// </summary>
		public float _spawnRadii = 0.0f;
		public float _initialSpawnDelay = 0.0f;
		public float _spawnDelayPerMob = 0.0f;
		public int _cinematicSpawnType = -1;
		public bool _doNotApplyRandomRot = false;
		/// <summary>
		/// The custom sight and approach distances are applied only when greater than 0, so -1
		/// keeps the controller's own values.
		/// </summary>
		public float _customSightDist = -1.0f;
		public float _customApproachDist = -1.0f;
		public TorchMobAIController.HPBarType _hpBarType;
		public int _mobLevel = 1;
		public int _incMobLevel = 5;
		public int _dropBoxId; // -1이면 X, 0이면 default(등급에 따라 등록된 드랍박스 리스트 참고)
		public SummonMobContext[] _summonContexts;
	}
	
	[Serializable]
	public class CameraData_LookAtTarget
	{
		public float _lookAtDelay;
		public float _lookAtDist;
		public float _lookUpAngle;
		public float _interpDuration;
	}
	
	[Serializable]
	public class Conversation
	{
		public bool _isPCSaying = false;
		public string _title;
		public string _say;
	}
	
	[Serializable]
	public class ConversationPerClass
	{
		public TorchRaceContext.eRaceID _class;
		public Conversation[] _conversations;
	}
	
	[Serializable]
	public class MobDialogContext
	{
		public float _showDelay;
		public Texture2D _mobPortrait;
		public Transform _dialogPrefab;
		public Conversation[] _conversations;
		public ConversationPerClass[] _perclassConversations;
		public bool _doNotPause = false;
	}

	[Serializable]
	public class SpawnCinematicContext 
	{
		public IsometricCameraController.CameraMode _camMode;
		public IsometricCameraController.CameraData_FollowMaxCam _context_FollowMaxCam;
		public CameraData_LookAtTarget _context_LookAtTarget;
	}

	[Serializable]
	public class GateControlContext
	{
		public Transform _gate;
		public bool		_openGate;
	}

	public SpawnContext _spawnContext;
	/// <summary>
	/// Set false when a run starts; set true when the latest run finishes or a spawn is cancelled.
	/// </summary>
	protected bool _isSpawnEnded = false;
	/// <summary>
	/// Incremented by every run; a run may mark the spawn ended only if no newer run has started
	/// since.
	/// </summary>
	protected int _spawnRunId = 0;
	/// <summary>
	/// Runs capture this at start and stop when it changes.
	/// </summary>
	protected int _cancelId = 0;
	/// <summary>
	/// Records whether the last SpawnMobs call applied a cinematic; Process_MobSpawn reads it to
	/// pick the spawn type.
	/// </summary>
	private bool _cinematicApplied = false;
	public SpawnCinematicContext _cinematicContext;
	public MobDialogContext _dialogContext;
	public GateControlContext[] _gateContexts = null;
	public AudioClip _bgMusic = null;
	/// <summary>
	/// Added to the 0.85 base music volume, so -0.1 gives 0.75.
	/// </summary>
	public float _bgMusicVolumeDiff = 0.0f;
	
	public bool IsSpawnEnded() {
		return _isSpawnEnded;
	}
	
	
	
	//여러번 가능
	public void OnTriggered(object triggerObject) {
		// Casting a non-Transform argument throws; null passes through as a null trigger. Every
		// call starts another spawn coroutine.
		SpawnMobs((Transform)triggerObject, false);
	}
	
	/// <summary>
	/// Gates are still set to their configured open or closed state when spawning is cancelled.
	/// </summary>
	public void CancelMobSpawn() {
		_isSpawnEnded = true;
		_cancelId++;
		
		ProcessGate();
	}
	
	public void SpawnMobs(Transform triggerObj, bool isSummon) {
		
		// Only the end-of-spawn timing is simulated; no cinematic, dialog, gate or music handling
		// happens in this mode.
		if(JDConfig.Instance.IsServerControl()) {
			StartCoroutine(Process_CheckSpawnEndInNetworkMode());
			return;
		}

		// This must run before StartCoroutine. ApplySpawnCinematic may rewrite _initialSpawnDelay,
		// and the coroutine reads that delay and _cinematicApplied before its first yield.
		_cinematicApplied = ApplySpawnCinematic();
		ApplyDialogContext();
		StartCoroutine(Process_MobSpawn(triggerObj, isSummon));

		ProcessGate();

		if(null != _bgMusic)
			AudioManager.Instance.PlayBackGroundMusic(_bgMusic, 0.2f, 0.85f + _bgMusicVolumeDiff);
	}
	
	protected void ProcessGate()
	{
		if(null == _gateContexts)
			return;
		
		foreach(GateControlContext gateContext in _gateContexts) {
			if(null == gateContext._gate)
				continue;
			GateBehaviour gateBehaviour = gateContext._gate.GetComponent<GateBehaviour>();
			if(null != gateBehaviour) {
				if(gateContext._openGate)
					gateBehaviour.Open();
				else
					gateBehaviour.Close();
			}
		}
	}
	
	protected void ApplyDialogContext()
	{
		// Dialog is skipped when no prefab is set or while the tutorial is running.
		if(null == _dialogContext._dialogPrefab
		   || TutorialManager.Instance.IsRunning()) {
			return;
		}
		
		// Started by name so that a retrigger restarts the delay instead of stacking dialogs.
		StopCoroutine("Process_ConversationDialog");
		StartCoroutine("Process_ConversationDialog");
	}
	private System.Collections.IEnumerator Process_ConversationDialog() {
		// Delay
		if(_dialogContext._showDelay > 0.0f)
			yield return new WaitForSeconds(_dialogContext._showDelay);
		
		// Instantiate
		Transform dialogInst = Instantiate(_dialogContext._dialogPrefab, transform.position, transform.rotation) as Transform;
		// The dialog is instantiated at the spawner's position and rotation.
		if(null != dialogInst) {
			MobConversationController conversationController = dialogInst.GetComponent<MobConversationController>();
			if(null != conversationController)
				conversationController.Init(_dialogContext);
		}
	}
	
	protected bool ApplySpawnCinematic()
	{
		// Default camera mode means no cinematic, so the method returns false.
		if(_cinematicContext._camMode != IsometricCameraController.CameraMode.CamMode_Default) {
			
			if(TutorialManager.Instance.IsRunning())
				return false;
			
			TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
			IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
			if(null == camController)
				return false;
			
			
			// FollowMaxCam anchors the camera on this spawner and pauses a single-player campaign
			// for the camera animation's length.
			if(_cinematicContext._camMode == IsometricCameraController.CameraMode.CamMode_Follow_MaxCam) {
				_cinematicContext._context_FollowMaxCam._baseObj = transform;
				_cinematicContext._context_FollowMaxCam._overridePCPos = true;
				
				// The assignment stays on _spawnContext, so later triggers keep the replaced
				// delay.
				if(!_cinematicContext._context_FollowMaxCam._isUsingOverlayBlend)
					_spawnContext._initialSpawnDelay = _cinematicContext._context_FollowMaxCam._easingInOutDuration; // 연출이 없었다면 MobSpawn이 제지될 수 있으니, 연출시간을 감안해 준다???
				
				camController.ChangeCamMode_FollowMaxCam(_cinematicContext._context_FollowMaxCam, 8);
				
				float duration = _cinematicContext._context_FollowMaxCam._camAnim.length;
				StartCoroutine(Process_PauseCampaignTimer(duration));
			}
			else if(_cinematicContext._camMode == IsometricCameraController.CameraMode.CamMode_LookAt) {
				// LookAt restarts its named coroutine so that only one pending camera change
				// exists.
				StopCoroutine("Process_LookAtTarget");
				StartCoroutine("Process_LookAtTarget", camController);
			}

			// Any non-default mode counts as applied, even one that neither branch handles.
			return true;
		}
		return false;
	}

	private System.Collections.IEnumerator Process_PauseCampaignTimer(float duration)
	{
		// Outside single normal play the coroutine does nothing.
		if(JDConfig.Instance.IsSingleNormal()) {
			CampaignManager.Instance.PauseGame();
			yield return new WaitForSeconds(duration);

			// Joystick and skill button states are reset before the game resumes.
			TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
			if(null != localPCController) {	
				localPCController.ResetJoystickState();
				localPCController.ResetSkillBtnState();
			}
			CampaignManager.Instance.ResumeGame();
		}
	}
	
	private System.Collections.IEnumerator Process_LookAtTarget(IsometricCameraController camController) {
		float delay = _cinematicContext._context_LookAtTarget._lookAtDelay;
		if(delay > 0.0f)
			yield return new WaitForSeconds(delay);
		
		camController.ChangeCamMode_LookAt(this.transform, _cinematicContext._context_LookAtTarget._lookAtDist,
		                                   _cinematicContext._context_LookAtTarget._lookUpAngle, _cinematicContext._context_LookAtTarget._interpDuration);
	}
	private System.Collections.IEnumerator Process_MobSpawn(Transform triggerObj, bool isSummon) {
		_isSpawnEnded = false;
		// Snapshot the run and cancel ids so later triggers or cancels can be detected.
		int runId = ++_spawnRunId;
		int cancelId = _cancelId;
		
		// 스폰 전 Delay
		if( _spawnContext._initialSpawnDelay > 0.01f)
			yield return new WaitForSeconds(_spawnContext._initialSpawnDelay);
		
		// 몹 스폰
		for(int i = 0; i < _spawnContext._mobCount ; i++) {
			
			// A newer run that finishes sets _isSpawnEnded, which also stops this older run at
			// this check.
			if(_isSpawnEnded || cancelId != _cancelId)
				yield break;
			
			// 3. 몹 생성
			// 3-1. 스폰 위치 및 회전 계산
			float magnitude = _spawnContext._spawnRadii * i / _spawnContext._mobCount;
			// The integer Random.Range excludes its maximum, giving whole-degree yaws from 0 to
			// 359.
			float randYaw = _spawnContext._doNotApplyRandomRot ? 0.0f : UnityEngine.Random.Range(0, 360);
			Quaternion rndRot = Quaternion.Euler(0, randYaw, 0);
			// Facing varies by -30 to 29 degrees around the spawner's rotation. It stays at 0 when
			// there is a single mob or random rotation is disabled.
			Quaternion rndLookDir = Quaternion.Euler(0, 
			                                         (_spawnContext._mobCount == 1 || _spawnContext._doNotApplyRandomRot) ? 0.0f : UnityEngine.Random.Range(-30, 30), 
			                                         0);
			
			// 3-2. 스폰
			int spawnType = _spawnContext._spawnType;
			if(_cinematicApplied && _spawnContext._cinematicSpawnType >= 0) {
				spawnType = _spawnContext._cinematicSpawnType;
			}
			Transform mob = ObjectManager.Instance.SpawnObject((uint)(int)_spawnContext._mobRace, 
			                                                   this.transform.position + rndRot * (magnitude * Vector3.forward),
			                                                   rndLookDir * this.transform.rotation,
			                                                   spawnType,
			                                                   _spawnContext._enchantType);
			if(null != mob) {
				
				TorchMobAIController controller = mob.GetComponent<TorchMobAIController>();
				
				if(null != controller) {
					// Custom
					if(_spawnContext._customSightDist > 0.0f)
						controller.aiContext._aiSightDist = _spawnContext._customSightDist;
					if(_spawnContext._customApproachDist > 0.0f )
						controller.aiContext._customMinDistToTarget = _spawnContext._customApproachDist;
					
					// Misc
					if(!controller.SetOnFloor())
						mob.position = this.transform.position;
					
					// Summoned mobs get a sight of 100, which overrides any custom sight set
					// above.
					if(isSummon)
						controller.aiContext._aiSightDist = 100.0f;
					controller.aiContext._hpBarType = _spawnContext._hpBarType;

					controller.Level = _spawnContext._mobLevel;
					
					if(isSummon) {
						controller._gainedExpWhenKill = 0;
						controller._isSummonedMob = true;
					}
					
					// drop item setting
					controller.ClearItemDropList();
					// Drop boxes are added only for non-summoned mobs that are not Dust grade, and
					// only when _dropBoxId is not -1.
					if(!isSummon && _spawnContext._dropBoxId != -1 && controller.aiGrade != TorchMobAIController.AIGrade.Grade_Dust ) {
						if(_spawnContext._dropBoxId > 0) { // 지정 되어 있으면 그걸 쓰도록
							controller.AddItemDropList(_spawnContext._dropBoxId);
						}
						else {
							// Default drop box, indexed by the mob's grade in the level config.
							controller.AddItemDropList(ProtoLevelSceneHandler.Instance._levelConfig._dropBoxIdByMobGrade[(int)controller.aiGrade]);
						}
					}
					
					
					// summon context
					if(_spawnContext._summonContexts != null
					   && i < _spawnContext._summonContexts.Length
					   && _spawnContext._summonContexts[i] != null) {
						controller.summonContext._summonCheckInterval 	= _spawnContext._summonContexts[i]._summonCheckInterval;
						controller.summonContext._summonCoolTime 		= _spawnContext._summonContexts[i]._summonCoolTime;
						controller.summonContext._summonThresMobCnt		= _spawnContext._summonContexts[i]._summonThresMobCnt;
						
						controller.summonContext._summonSpawnerContexts = 
							new TorchMobAIController.SummonSpawnerContext[_spawnContext._summonContexts[i]._summonSpawnerContexts.Length];
						// The controller now references the spawner's own array, so changes made
						// through either reference affect both.
						controller.summonContext._summonSpawnerContexts = _spawnContext._summonContexts[i]._summonSpawnerContexts;
					}
					
					
					//add enviorenment for judge mob
					controller.SetMobSpawnInfo(triggerObj == null ? null : triggerObj.GetComponent<TorchTrigger>(), this);
				}
			}
			// 스폰 사이 Delay
			if(_spawnContext._spawnDelayPerMob > 0.01f)
				yield return new WaitForSeconds(_spawnContext._spawnDelayPerMob);
		}
		// An older run that finishes after a newer one has started leaves the flag alone.
		if(runId == _spawnRunId)
			_isSpawnEnded = true;
	}
	
	/// <summary>
	/// Mirrors the local spawn timing without creating mobs. The per-mob wait here has no
	/// 0.01-second threshold.
	/// </summary>
	private System.Collections.IEnumerator Process_CheckSpawnEndInNetworkMode() {
		_isSpawnEnded = false;
		int runId = ++_spawnRunId;
		
		if( _spawnContext._initialSpawnDelay > 0.01f) {
			yield return new WaitForSeconds(_spawnContext._initialSpawnDelay);
		}
		
		for(int i = 0; i < _spawnContext._mobCount ; i++) {
			yield return new WaitForSeconds(_spawnContext._spawnDelayPerMob);
		}
		if(runId == _spawnRunId)
			_isSpawnEnded = true;
	}
}
