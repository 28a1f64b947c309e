/*
 * Runs the stage-end sequence once per game. NoticeGameEnd latches the end state, stops a
 * time-attack timer and kills the local PC on failure, then starts the Process_GameResult
 * coroutine. On a success outside server control, that coroutine plays slow-motion end cameras and
 * an optional boss win-pose cutscene. In every case it then shows the clear effect and waits for
 * title messages. A success leads to a countdown, restored PC state, an optional win pose and the
 * result dialog; a failure ends the stage and returns to the village.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using obritia.Game;

public class TorchGameResult : MonoBehaviour {
	/// <summary>
	/// Per-camera settings; boss stages play up to four of these in order, other stages pick one at
	/// random.
	/// </summary>
	[System.Serializable]
	public class EndCameraContext
	{
		public AnimationClip _endCamAnim = null;
		public float _endCamFov;
	}
	
	[System.Serializable]
	public class StageEndCinematicContext
	{
		public float _slowFadeOutTime;
		public bool _isBossStage = false;
		public EndCameraContext[] _endCamContexts;
		[HideInInspector]
		public TorchMobSpawner.SpawnCinematicContext _cinematicContext;
	};
	
	public StageEndCinematicContext _stageEndCinematic;
	
	/// <summary>
	/// Reused for both win-pose shots; Start fills its fixed settings, and each use only overwrites
	/// the target, clip and PC animation.
	/// </summary>
	TorchMobSpawner.SpawnCinematicContext _pcWinPoseCinematic = new TorchMobSpawner.SpawnCinematicContext();
	public AnimationClip[] _pcWinPosCameraList = null;
	public string _pcWinPosAnimName;
	
	/// <summary>
	/// Latched by NoticeGameEnd so later calls are ignored, and read together with _success by
	/// IsSuccessfulGameEnd.
	/// </summary>
	bool _isGameEnd = false;
	bool _success = true;
	
	
	/// <summary>
	/// Static, so the UI controller found by the first instance is shared by every later one and
	/// looked up only once.
	/// </summary>
	protected static UIRootController _uiController = null;
	void Start()
	{
		// Without a UI manager or UI camera, Start returns before configuring the win-pose
		// cinematic, leaving it with its default settings.
		if( null == UIManager.instance )
		{
			return;
		}

		if( null == _uiController )
		{
			Camera uiCamera = UIManager.instance.uiCameras[0].camera;
			if( null == uiCamera )
			{
				return;
			}
			_uiController = uiCamera.GetComponent<UIRootController>();
		}
		
		
		_pcWinPoseCinematic._camMode 				= IsometricCameraController.CameraMode.CamMode_Follow_MaxCam;
		_pcWinPoseCinematic._context_FollowMaxCam 	= new IsometricCameraController.CameraData_FollowMaxCam();
		_pcWinPoseCinematic._context_FollowMaxCam._overridePCPos 		= true;
		_pcWinPoseCinematic._context_FollowMaxCam._camAnimClampForever 	= true;
		_pcWinPoseCinematic._context_FollowMaxCam._isUsingOverlayBlend 	= true;
		_pcWinPoseCinematic._context_FollowMaxCam._cameraFOV = 26;
	}
	
	/// <summary>
	/// Scales playback so the clip spans showTime in scaled game time. Example: a 2-second clip,
	/// timeScale 0.05 and showTime 1 give speed 2 / 0.05 / 1 = 40; waiting 2 / 40 = 0.05 scaled
	/// seconds then takes one real second.
	/// </summary>
	float GetAdjustedCamAnimSpeed( TorchPCLocalController pcController, AnimationClip camAnim, float showTime )
	{
		float camAnimSpeed;
		camAnimSpeed = camAnim.length / Time.timeScale / showTime;
		return camAnimSpeed;
	}
	
	/// <summary>
	/// Callers reach this through NoticeGameEnd, which runs it once as a coroutine; resultShowDelay
	/// is the total wait before the result, counted from after the clear effect.
	/// </summary>
	IEnumerator Process_GameResult( bool isSuccess, float resultShowDelay )
	{
		// 감성 캠으로 PC잡고, 이펙트 발동하고, 결과창 나오고, 
		// 메시지 부터 나온다. 
		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();		
			
		Transform localPC = ObjectManager.Instance.GetLocalPC();
		
		TorchPCLocalController pcController = localPC.GetComponent<TorchPCLocalController>();
		
		// The cinematic part runs only for a success that the client controls itself and only when
		// end cameras are set; every other case goes straight to the clear effect.
		if( isSuccess && false == JDConfig.Instance.IsServerControl() && null != _stageEndCinematic._endCamContexts )
		{
			_stageEndCinematic._cinematicContext._camMode = IsometricCameraController.CameraMode.CamMode_Follow_MaxCam;
			

			// Input state, rage mode and pending animation time events are cleared so nothing
			// fires while the cameras take over.
			pcController.ResetSkillBtnState();
			pcController.ResetJoystickState();
			
			pcController.SetActivateRageMode( false );
			
			TorchAnimEvents animEvent = localPC.GetComponent<TorchAnimEvents>();
			if( null != animEvent )
			{
				animEvent.ClearTimeEvent();
			}
			

			if( null != camController && false == pcController.IsDeadReserved() )
			{
				IsometricCameraController.CameraData_FollowMaxCam maxCamContext = _stageEndCinematic._cinematicContext._context_FollowMaxCam;
				maxCamContext._baseObj = localPC;
				maxCamContext._overridePCPos = false;
				maxCamContext._camAnimPlaySpeed = 1.0f;
				maxCamContext._blendMode = ScreenOverlay.OverlayBlendMode.AddSub;
				
				
				// Slow motion for the end cameras; GetAdjustedCamAnimSpeed divides by this value
				// so each shot still lasts its intended length.
				Time.timeScale = 0.05f;
				
				_uiController.ShowGameInfoText( false );
				
				AudioManager.Instance.StopBackGroundMusic( 0.8f );
				if( _stageEndCinematic._isBossStage )
				{
					// Each shot gets priority 5 + i, so later shots outrank earlier ones.
					const int STAGE_END_CAMERA_PRIORITY = 5;
					// 최대 카메라의 수 
					int maxPlayCamCount 				= Mathf.Min( 4, _stageEndCinematic._endCamContexts.Length );
					
					
					float playTime = 0;
					for( int i = 0; i < maxPlayCamCount; ++i )
					{
						maxCamContext._camAnim = _stageEndCinematic._endCamContexts[i]._endCamAnim;
						maxCamContext._cameraFOV = _stageEndCinematic._endCamContexts[i]._endCamFov;
						
						// Four seconds are split evenly among the shots: with two cameras each
						// lasts two seconds, with four each lasts one.
						playTime = 4.0f / maxPlayCamCount;
						maxCamContext._camAnimPlaySpeed = GetAdjustedCamAnimSpeed( pcController, maxCamContext._camAnim, playTime );
						
						camController.ChangeCamMode_FollowMaxCam( maxCamContext, 
										STAGE_END_CAMERA_PRIORITY + i
									);
						
						// Clip length divided by play speed equals playTime times the time scale,
						// which is playTime in real seconds while timeScale stays at 0.05.
						yield return new WaitForSeconds( maxCamContext._camAnim.length / maxCamContext._camAnimPlaySpeed );
					}
					
					Time.timeScale = 1;
					
					// Finds the first object whose AI strategy has a boss death camera clip; the
					// break after its cutscene means only one boss is shown.
					foreach( DictionaryEntry mobEntry in ObjectManager.Instance.GetObjectTable() )
					{
						Transform mob = mobEntry.Value as Transform;
						if( null == mob )
							continue;
						
						
						TorchAIStrategy aiStrategy = mob.GetComponent<TorchAIStrategy>();
						if( null != aiStrategy && null != aiStrategy._bossCutSceneDieCamClip )
						{
							GameObject winPosePlayPos = GameObject.FindGameObjectWithTag( "CampaignEndCamPos" );
							if( null != winPosePlayPos )
							{
								// 좌표를 강제로 CampaignEndCamPos 의 주인공 포지션에 맞춤 
								mob.GetComponent<TorchMobAIController>().SetPositionForcely( winPosePlayPos.transform.position, false, false );
								mob.rotation = winPosePlayPos.transform.rotation;
								
								// 일단 스케일을 1.0 으로 조정 
								// 승리포즈 나온 다음 다시 원래 비율로 되돌림 
								Vector3 originalScale = mob.transform.localScale;
								mob.transform.localScale = Vector3.one;
								
								_pcWinPoseCinematic._context_FollowMaxCam._blendMode = ScreenOverlay.OverlayBlendMode.AddSub;
								_pcWinPoseCinematic._context_FollowMaxCam._baseObj = winPosePlayPos.transform;
								_pcWinPoseCinematic._context_FollowMaxCam._camAnim = aiStrategy._bossCutSceneDieCamClip;
								_pcWinPoseCinematic._context_FollowMaxCam._customPCAnimName = string.Empty;
								// Unlike the normal win pose, no custom PC animation is named
								// here; the PC uses its village idle instead.
								_pcWinPoseCinematic._context_FollowMaxCam._applyPCVillageIdle = true;
								// 마지막 연출은 PC가 우아하게 승리포즈 취하면서 브레이킹 
								camController.ChangeCamMode_FollowMaxCam( _pcWinPoseCinematic._context_FollowMaxCam, 10 );
								
								AnimationClip combatIdle = null;
								
								TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
								
								if( null != localPCController )
								{
									combatIdle = localPCController._animContext.idleAnim;
									// The idle animation is swapped to the after-win loop for the
									// cutscene and restored afterwards from combatIdle.
									localPCController._animContext.idleAnim = localPCController._afterWinPoseLoopMotion;
								}
								
								yield return new WaitForSeconds( 0.5f );
								
								// 승리포즈 후 보스대사 
								if( 1 >= JDConfig.Instance._stage_difficulty )
								{
									Transform dialogInst = aiStrategy.RunBossDieConversation();
									
									while( null != dialogInst )
									{
										yield return new WaitForSeconds( 0.1f );
									}
								}
								
								
								// combatIdle uses Unity's object truth test, so the original idle
								// is put back only if one was saved.
								if( null != localPCController && combatIdle )
								{
									localPCController._animContext.idleAnim = combatIdle;
								}
								
								mob.transform.localScale = originalScale;
								
								camController.StopCamMode_FollowMaxCam( 0.1f );
								break;
							}
						}
					}
				}
				else if( 0 < _stageEndCinematic._endCamContexts.Length )
				{
					int randIndex = Random.Range( 0, _stageEndCinematic._endCamContexts.Length );
					maxCamContext._camAnim = _stageEndCinematic._endCamContexts[randIndex]._endCamAnim;
					maxCamContext._cameraFOV = _stageEndCinematic._endCamContexts[randIndex]._endCamFov;
					
					// 3초동안 이동한다. 
					float playTime = 3.0f;
					maxCamContext._camAnimPlaySpeed = GetAdjustedCamAnimSpeed( pcController, maxCamContext._camAnim, playTime );
					camController.ChangeCamMode_FollowMaxCam( maxCamContext, 8 );
					
					yield return new WaitForSeconds( maxCamContext._camAnim.length / maxCamContext._camAnimPlaySpeed );
				}
				

				_uiController.ShowGameInfoText( true );

				pcController.ResetSkillBtnState();
				pcController.ResetJoystickState();
			}
		
			
			// Normal speed is restored here as well, which also covers the branch where the
			// cameras were skipped because the PC was dead or no camera controller exists.
			Time.timeScale = 1;
			
			ScreenOverlay screenOverlay = Camera.main.GetComponent<ScreenOverlay>();
			if( null != screenOverlay )
			{
				screenOverlay.DoBlinkOverlay( _stageEndCinematic._slowFadeOutTime );
			}
		}

        AudioManager.Instance.StopBackGroundMusic(0.8f);
		yield return StartCoroutine( 
			_uiController.Process_ShowStageClearEffect( isSuccess ) 
		);
		
		float elapsed = 0;
		// Time spent waiting for queued or showing title messages is counted so it can be taken
		// off the result delay.
		while( false == TorchTitleMessage.Instance.Empty() || TorchTitleMessage.Instance.IsShowing() )
		{
			yield return null;
			elapsed += Time.deltaTime;
		}
		
		if( isSuccess )
		{
			_uiController._btnTimer.gameObject.SetActive( false );
			
			// Rounds the remaining delay to whole seconds. Example: resultShowDelay 5 and elapsed
			// 1.2 give (int)(3.8 + 0.5) = 4 ticks.
			int delay = (int)(resultShowDelay-elapsed+0.5f);			
			_uiController._btnCampaignResultCountdown.gameObject.SetActive( true );
			for( int i = delay; i >= 1; --i )
			{
				// Each tick shows one tile, counting down i - 1: for four ticks the tiles are 3,
				// 2, 1, 0.
				_uiController._btnCampaignResultCountdown.TileIndex = ( i - 1 ) % (int)resultShowDelay;
				yield return new WaitForSeconds( 1 );
			}

			_uiController._btnCampaignResultCountdown.gameObject.SetActive( false );
			
			
			TorchPCAvatarLocal pcLocalAvatar = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCAvatarLocal>();
			if( null != pcLocalAvatar )
			{
				// Auto control is switched off for the result screen, and its previous state is
				// kept in auto_setted.
				bool auto = pcController.IsAutoControl();
				
				if (auto)
				{
					pcController.ToggleAutoControl(false);
				}
				
				pcController.auto_setted = auto;
			}
			
			
			pcController.HideAllSkillButtons();
			
			
			pcController.HideAllPotionButtons();
			
			pcController.ResetSkillBtnState();
			pcController.ResetJoystickState();
			
			
			// When the client controls the game, the PC is brought back to full health, through
			// Resurrect if it is marked for death.
			if( !JDConfig.Instance.IsServerControl() )
			{
				pcController.StopAllDebuffEffects();
				
				if( pcController.IsDeadReserved() )
				{
					pcController.Resurrect( (int)pcController._MaxHP, (int) pcController._MaxMana, false );
				}
				else
				{
					pcController._currHP = pcController._MaxHP;
				}
			}
		
			// The win pose plays only in single normal mode, with a living PC and a camera
			// controller present.
			if( JDConfig.Instance.IsSingleNormal() && null != camController && false == pcController.IsDeadReserved() )
			{
				GameObject winPosePlayPos = GameObject.FindGameObjectWithTag( "CampaignEndCamPos" );
				
				if( null != winPosePlayPos )
				{
					_pcWinPoseCinematic._context_FollowMaxCam._blendMode = ScreenOverlay.OverlayBlendMode.AddSub;
					_pcWinPoseCinematic._context_FollowMaxCam._baseObj = winPosePlayPos.transform;
					// One of the win-pose camera clips is chosen at random.
					_pcWinPoseCinematic._context_FollowMaxCam._camAnim = _pcWinPosCameraList[ Random.Range( 0, _pcWinPosCameraList.Length ) ];
					_pcWinPoseCinematic._context_FollowMaxCam._customPCAnimName = _pcWinPosAnimName;
					
					// 승리모션 큐$에 대한 감성 캠 
					camController.ChangeCamMode_FollowMaxCam( _pcWinPoseCinematic._context_FollowMaxCam, 10 );
					
					// 승리모션에 대한 연출 
					TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
					localPCController.SetRimLightConfig( Color.black, 1.0f, 0 );
					
					MobileBloom bloomScript = Camera.main.GetComponent<MobileBloom>();
					if( null != bloomScript )
					{
						bloomScript.SetActivateBloom(false);
					}
					
					
					// The wait uses the length of the named win animation, after which the PC is
					// cross-faded into the looping win idle.
					AnimationState winAnimState = localPCController.GetComponent<Animation>()[ _pcWinPosAnimName ];
					
					yield return new WaitForSeconds( winAnimState.length );
					
					// 승리 루프를 돌린다, 
					localPCController.GetComponent<Animation>().CrossFade( localPCController._animContext._winPoseIdle.name, 0, PlayMode.StopAll );

				}
			}

			GameSingleResultDialogController.ShowResultAsync();
		}
		else
		{
			// A failure waits out the rest of the delay, then reports the failed stage; the
			// village move starts only in the answer callback.
			yield return new WaitForSeconds( (resultShowDelay-elapsed) );
			
			yield return StartCoroutine( 
				SceneManager.Instance.Process_EndStage( EndStageReq.EndType.Failed, 0, false,
					delegate( EndStageAns ans ) {
						StartCoroutine( SceneManager.Instance.GoToVillageWithContent( "UISTACK_STAGE" , null ) );
					} 
				)
			);
	
		}
		
		
		// Clears a custom material if one is applied, otherwise resets the body color; both paths
		// run after success and failure alike.
		if( pcController.IsAppliedCustomMaterial() )
		{
			pcController.SetMaterial( null, TorchCharacterController.PART_MATERIAL_TYPE.ALL );
		}
		else
		{
			pcController.ResetBodyColor( false, false );			
		}
	}
	
	public bool IsSuccessfulGameEnd() {
		return _isGameEnd && _success;
	}
	
	public void NoticeGameEnd( bool isSuccess, float resultShowDelay )
	{
		// A second end notice, such as a success after a death, is ignored so the first result
		// stands.
		if( _isGameEnd ) {
			return;  // 이미 호출 되었으므로 노터치! 
		}

		_isGameEnd = true;
		_success = isSuccess;
		
		TorchPCLocalController pcController = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();

		CampaignManager.Instance.IsEndGame = true;
		
		if( JDConfig.Instance.IsSingleTimeAttack() && TimeAttackContext.Instance.IsStarted() )
		{
			TimeAttackContext.Instance.StopTimer( false );
			if( !isSuccess )
			{
				// Damage of MaxHP + 0.1, truncated to an int, brings HP to zero before Kill, so
				// the PC is dead when the failed result runs.
				pcController.ChangeHp( null, -(int)(pcController._MaxHP + 0.1f), false, TorchCharacterController.DamageType.Damage_Physical, TorchCharacterController.DebuffType.Debuff_None, 0 );
				pcController.Kill( null, pcController.transform.position );
			}
		}
		
		StartCoroutine( Process_GameResult( isSuccess, resultShowDelay ) );
	}
}
