/*
 * Runs a boss-raid boss that swaps scene objects by phase and plays a flee cutscene. Each
 * PhaseSpecificVisibleInfo ties a phase number to object roots. SetMeshAccordingToPhase
 * deactivates the roots of other phases before activating the matching ones and starting their
 * animation and music, and DestroyMeshAfterCinematic removes chosen roots by index. When
 * BossRaidContext reports SkipIntro, intro animations are sped up to fit _customIntroDuration, and
 * DoSkipIntroWhiteOut blinks the overlay for the same time. Process_Flee hides the players, places
 * the boss at a flee point, runs the flee camera and stage-clear banner, then goes to the boss
 * raid scene.
 */
using obritia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TorchAIStrategy_Bossraid : TorchAIStrategy
{
	[Serializable]
	public class PhaseSpecificVisibleInfo
	{
		public int phase;

		/// <summary>
		/// Names only; objRoots starts empty here and is the list the methods below read.
		/// </summary>
		public string[] objRootNames;

		[HideInInspector]
		public List<GameObject> objRoots = new List<GameObject>();

		/// <summary>
		/// Positions in objRoots, indexed directly by DestroyMeshAfterCinematic, so each must be
		/// below objRoots.Count.
		/// </summary>
		public int[] idxCinematicDestroy;
	}

	public TorchAIStrategy_Bossraid.PhaseSpecificVisibleInfo[] _phaseVisibleInfos;

	public TorchMobSpawner.SpawnCinematicContext _phase1TransitCinematic;

	public TorchMobSpawner.SpawnCinematicContext _phase2TransitCinematic;

	public TorchMobSpawner.SpawnCinematicContext _phase3TransitCinematic;

	public TorchMobSpawner.SpawnCinematicContext _phase4TransitCinematic;

	public TorchMobSpawner.SpawnCinematicContext _fleeCinematic;

	/// <summary>
	/// Defaults to -1. It is used as the divisor for skipped-intro playback speed and as the
	/// overlay blink duration.
	/// </summary>
	protected float _customIntroDuration = -1f;

	/// <summary>
	/// Deactivation runs over all infos before activation, so a root listed under both another
	/// phase and this one ends up active.
	/// </summary>
	protected virtual void SetMeshAccordingToPhase(int phaseIndex)
	{
		TorchAIStrategy_Bossraid.PhaseSpecificVisibleInfo[] infos = this._phaseVisibleInfos;
		for (int i = 0; i < infos.Length; i++)
		{
			TorchAIStrategy_Bossraid.PhaseSpecificVisibleInfo info = infos[i];
			if (info.phase != phaseIndex)
			{
				for (int j = 0; j < info.objRoots.Count; j++)
				{
					if (!(null == info.objRoots[j]))
					{
						info.objRoots[j].SetActiveRecursively(false);
					}
				}
			}
		}
		for (int k = 0; k < infos.Length; k++)
		{
			TorchAIStrategy_Bossraid.PhaseSpecificVisibleInfo info = infos[k];
			if (info.phase == phaseIndex)
			{
				for (int l = 0; l < info.objRoots.Count; l++)
				{
					if (!(null == info.objRoots[l]))
					{
						info.objRoots[l].SetActiveRecursively(true);
						Animation anim = info.objRoots[l].GetComponent<Animation>();
						if (null != anim)
						{
							AnimationClip clip = anim.clip;
							// On skip, a non-looping clip gets speed length / _customIntroDuration
							// so it ends within that time; a 6 s clip with a 2 s duration plays at
							// speed 3. Looping clips and normal intros play at speed 1.
							if (BossRaidContext.Instance.SkipIntro && anim[clip.name].wrapMode != WrapMode.Loop)
							{
								anim[clip.name].speed = clip.length / this._customIntroDuration;
							}
							else
							{
								anim[clip.name].speed = 1f;
							}
							anim.Play();
						}
						TorchMusicPlayer musicPlayer = info.objRoots[l].GetComponent<TorchMusicPlayer>();
						if (null != musicPlayer)
						{
							musicPlayer.PlayBGM();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Destroys the roots of this phase listed in idxCinematicDestroy and skips null entries.
	/// </summary>
	protected void DestroyMeshAfterCinematic(int phaseIndex)
	{
		TorchAIStrategy_Bossraid.PhaseSpecificVisibleInfo[] infos = this._phaseVisibleInfos;
		for (int i = 0; i < infos.Length; i++)
		{
			TorchAIStrategy_Bossraid.PhaseSpecificVisibleInfo info = infos[i];
			if (info.phase == phaseIndex)
			{
				int[] idxCinematicDestroy = info.idxCinematicDestroy;
				for (int j = 0; j < idxCinematicDestroy.Length; j++)
				{
					int rootIndex = idxCinematicDestroy[j];
					if (!(null == info.objRoots[rootIndex]))
					{
						UnityEngine.Object.Destroy(info.objRoots[rootIndex].gameObject, 0f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false with no effect unless the intro is skipped. Otherwise it blinks the camera's
	/// overlay if there is one and returns true either way.
	/// </summary>
	protected bool DoSkipIntroWhiteOut()
	{
		if (!BossRaidContext.Instance.SkipIntro)
		{
			return false;
		}
		ScreenOverlay component = Camera.main.GetComponent<ScreenOverlay>();
		if (null != component)
		{
			component.DoBlinkOverlay(this._customIntroDuration);
		}
		return true;
	}

	/// <summary>
	/// Toggles the character of each room player found by object id, then the party name labels.
	/// </summary>
	protected void ShowPlayersInPhaseTrans(bool show)
	{
		foreach (Network.PlayerContext current in Network.Instance._roomContext.players_)
		{
			Transform transform = ObjectManager.Instance.FindObject(current.player.instanceInfo.objectId);
			if (!(null == transform))
			{
				TorchCharacterController component = transform.GetComponent<TorchCharacterController>();
				if (!(null == component))
				{
					component.ShowCharacter(show, true);
				}
			}
		}
		UIRootController.Instance.ActivatePartyPCNameDisplay(show);
	}

	/// <summary>
	/// The main camera must have an IsometricCameraController for anything up to the reappearance
	/// of the players to run. The scene change at the end runs in either case.
	/// </summary>
	public IEnumerator Process_Flee()
	{
		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		if (null != camController)
		{
			this.startFleeCutScene();
			this.ShowPlayersInPhaseTrans(false);
			GameObject bossFleePos = null;
			// Takes the first object tagged BossRaid_BossPos that is named Boss_flee_pos. The
			// placement below needs that object to exist.
			GameObject[] array = GameObject.FindGameObjectsWithTag("BossRaid_BossPos");
			for (int i = 0; i < array.Length; i++)
			{
				GameObject gameObject = array[i];
				if (gameObject.name == "Boss_flee_pos")
				{
					bossFleePos = gameObject;
					break;
				}
			}
			int priority = 10;
			this._aiController.StopAllCoroutines();
			this.StopAllCoroutines();
			base.transform.localScale = Vector3.one;
			base.transform.position = bossFleePos.transform.position;
			base.transform.rotation = bossFleePos.transform.rotation;
			base.GetComponent<Animation>().CrossFade("levelup_end", 0f, PlayMode.StopAll);
			this._fleeCinematic._context_FollowMaxCam._baseObj = base.transform;
			this._fleeCinematic._context_FollowMaxCam._overridePCPos = false;
			this._fleeCinematic._context_FollowMaxCam._camAnimPlaySpeed = 1f;
			this._fleeCinematic._context_FollowMaxCam._isUsingOverlayBlend = true;
			this._fleeCinematic._context_FollowMaxCam._camAnimClampForever = true;
			camController.ChangeCamMode_FollowMaxCam(this._fleeCinematic._context_FollowMaxCam, priority);
			// playTime is clip length over play speed. The banner starts 3.5 s before the end, and
			// players reappear 0.3 s after it. A 10 s clip waits 6.5 s, then 3.8 s; a 2 s clip
			// waits 0 s, then 2.3 s.
			float playTime = this._fleeCinematic._context_FollowMaxCam._camAnim.length / this._fleeCinematic._context_FollowMaxCam._camAnimPlaySpeed;
			float bannerAppearDelay = Mathf.Max(playTime - 3.5f, 0f);
			// When the delay is zero the wait is skipped, so the banner starts in the same frame.
			if (bannerAppearDelay > Mathf.Epsilon)
			{
				yield return new WaitForSeconds(bannerAppearDelay);
			}
			base.StartCoroutine(UIRootController.Instance.Process_ShowStageClearEffect(false));
			yield return new WaitForSeconds(playTime - bannerAppearDelay + 0.3f);
			this.ShowPlayersInPhaseTrans(true);
		}
		SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToBossRaid("UISTACK_BOSSRAID", null));
	}

	/// <summary>
	/// Hook for subclasses, called before the players are hidden; empty here.
	/// </summary>
	protected virtual void startFleeCutScene()
	{
	}
}
