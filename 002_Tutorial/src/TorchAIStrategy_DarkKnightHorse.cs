/*
 * Runs a mob whose kill spawns a follow-up mob that appears later at a set point. NotifyKillStart
 * hides the boss HP bar. Unless the server controls play, it also runs the death camera and, in
 * quest sections, a delayed dialog, then spawns object 3502 at this mob. The spawned mob gets this
 * mob's level and drop boxes and is shrunk to zero scale with warping on. Process_DissolveMesh
 * later hides this mob's renderers, restores the spawned mob's scale, and moves it to
 * _darkKnightSpawnCenter facing this mob's way.
 */
using obritia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TorchAIStrategy_DarkKnightHorse : TorchAIStrategy
{
	public TorchMobSpawner.SpawnCinematicContext _dieCinematic;

	public TorchMobSpawner.MobDialogContext _dieDialogContext;

	public float _darkKnightAppearTime;

	public Transform _darkKnightSpawnCenter;

	private Transform _spawnedDarkKnight;

	private TorchCharacterShadow _charDynamicShadow;

	/// <summary>
	/// Holds the spawned mob's real scale while it sits at zero scale, until Process_DissolveMesh
	/// restores it.
	/// </summary>
	private Vector3 _darkKnightlocalScale = Vector3.one;

	protected override void Start()
	{
		base.Start();
		if (null != this._aiController._dynamicShadow)
		{
			this._charDynamicShadow = this._aiController._dynamicShadow.GetComponent<TorchCharacterShadow>();
		}
	}

	/// <summary>
	/// Applies only when the death cinematic uses follow-max-cam mode. It runs at priority 8 with
	/// the player position overridden.
	/// </summary>
	private void ApplyDieCinematic()
	{
		if (this._dieCinematic._camMode != IsometricCameraController.CameraMode.CamMode_Follow_MaxCam)
		{
			return;
		}
		this._dieCinematic._context_FollowMaxCam._baseObj = base.transform;
		this._dieCinematic._context_FollowMaxCam._overridePCPos = true;
		this._camController.ChangeCamMode_FollowMaxCam(this._dieCinematic._context_FollowMaxCam, 8);
	}

	private void ApplyDieConversation()
	{
		if (Network.Instance._roomContext.sectionType_ != SectionType.Quest)
		{
			return;
		}
		// Stopping first keeps a single dialog coroutine running.
		base.StopCoroutine("Process_ConversationDialog");
		base.StartCoroutine("Process_ConversationDialog");
	}

	/// <summary>
	/// Waits only for a positive delay, then creates the dialog prefab at this mob and initializes
	/// its conversation controller with the same context.
	/// </summary>
	private IEnumerator Process_ConversationDialog()
	{
		if (this._dieDialogContext._showDelay > 0f)
		{
			yield return new WaitForSeconds(this._dieDialogContext._showDelay);
		}
		Transform dialogInst = UnityEngine.Object.Instantiate(this._dieDialogContext._dialogPrefab, base.transform.position, base.transform.rotation) as Transform;
		if (null != dialogInst)
		{
			MobConversationController conversationController = dialogInst.GetComponent<MobConversationController>();
			if (null != conversationController)
			{
				conversationController.Init(this._dieDialogContext);
			}
		}
		yield break;
	}

	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
	{
		InGameBossHPController.SetVisible(false);
		// Under server control, only the HP bar is hidden; the cinematic, dialog and spawn are
		// skipped.
		if (JDConfig.Instance.IsServerControl())
		{
			return;
		}
		this.ApplyDieCinematic();
		this.ApplyDieConversation();
		this._spawnedDarkKnight = ObjectManager.Instance.SpawnObject(3502u, base.transform.position, base.transform.rotation, 0, this._aiController.aiContext._currEnchantType);
		if (null != this._spawnedDarkKnight)
		{
			TorchMobAIController component = this._spawnedDarkKnight.GetComponent<TorchMobAIController>();
			if (null != component)
			{
				component.Level = this._aiController.Level;
				component.aiContext._isWarping = true;
				// Drop box ids are copied to the spawned mob and this mob's drop list is cleared,
				// so the drops move to the follow-up.
				for (int i = 0; i < this._aiController._dropBoxIds.Count; i++)
				{
					component._dropBoxIds.Add(this._aiController._dropBoxIds[i]);
				}
				this._aiController.ClearItemDropList();
			}
		}
		if (null == this._spawnedDarkKnight)
		{
			return;
		}
		this._darkKnightlocalScale = this._spawnedDarkKnight.localScale;
		// Zero scale keeps the spawned mob invisible until the delayed coroutine restores it.
		this._spawnedDarkKnight.localScale = Vector3.zero;
		base.StartCoroutine("Process_DissolveMesh");
	}

	private IEnumerator Process_DissolveMesh()
	{
		if (this._darkKnightAppearTime > 0f)
		{
			yield return new WaitForSeconds(this._darkKnightAppearTime);
		}
		Renderer[] meshRenderers = base.transform.GetComponentsInChildren<Renderer>();
		Renderer[] array = meshRenderers;
		for (int i = 0; i < array.Length; i++)
		{
			Renderer renderer = array[i];
			renderer.enabled = false;
		}
		this._spawnedDarkKnight.localScale = this._darkKnightlocalScale;
		this._spawnedDarkKnight.position = this._darkKnightSpawnCenter.position;
		this._spawnedDarkKnight.rotation = base.transform.rotation;
		TorchMobAIController controller = this._spawnedDarkKnight.GetComponent<TorchMobAIController>();
		if (null != controller)
		{
			controller.aiContext._isWarping = false;
			// If SetOnFloor fails at the spawn center, the spawned mob goes to this mob's position
			// instead.
			if (!controller.SetOnFloor())
			{
				this._spawnedDarkKnight.position = base.transform.position;
			}
		}
		yield break;
	}

	public override void NotifyKillEnd()
	{
	}
}
