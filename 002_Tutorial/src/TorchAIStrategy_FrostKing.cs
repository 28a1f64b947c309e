/*
 * Drives a boss with three mesh sets, each set's skinned meshes and particle systems shown for one
 * phase; set 2 also appears during "rolling_attack" and after death. A local invincibility flag
 * turns simulated hits into a shield effect and a zero HP change. Phase transitions switch the
 * controller's own invincibility on for their duration and restore the current phase's meshes when
 * they end. _isKillStarted, set on death and cleared by Recycle, keeps attack end or cancel from
 * swapping meshes back.
 */
using UnityEngine;
using obritia.Common;
using obritia.Game;

public class TorchAIStrategy_FrostKing : TorchAIStrategy
{
	public Transform[]	_phase1VisibleMeshes;
	public Transform[]	_phase2VisibleMeshes;
	public Transform[]	_phase3VisibleMeshes;

	private	bool		_isInvincibleState;
	private	bool		_isKillStarted;

	protected override void Start()
	{
		// Without a UI manager the method returns before base.Start, so none of the setup below
		// happens.
		if (null == UIManager.instance)
			return;

		base.Start();

		_aiController.aiContext._currPhaseIndex = 0;
		ShowMeshesAccordingToPhase(_aiController.aiContext._currPhaseIndex);
		
		_camController = Camera.main.GetComponent<IsometricCameraController>();
	}

	/// <summary>
	/// Every set is hidden first, so at most one set is visible afterwards; indices other than 0, 1
	/// and 2 leave all hidden, and every array element must be non-null.
	/// </summary>
	void ShowMeshesAccordingToPhase(int phaseIndex)
	{
		// Hide all
		for (int i = 0; i < _phase1VisibleMeshes.Length; i++)
		{
			SkinnedMeshRenderer sRenderer = _phase1VisibleMeshes[i].GetComponent<SkinnedMeshRenderer>();
			if (null != sRenderer) sRenderer.enabled = false;

			ParticleSystem pSystem = _phase1VisibleMeshes[i].GetComponent<ParticleSystem>();
			// Clear(true) also empties child systems so leftover particles vanish at once.
			if (null != pSystem) { pSystem.enableEmission = false; pSystem.Clear(true); }
		}
		for (int i = 0; i < _phase2VisibleMeshes.Length; i++)
		{
			SkinnedMeshRenderer sRenderer = _phase2VisibleMeshes[i].GetComponent<SkinnedMeshRenderer>();
			if (null != sRenderer) sRenderer.enabled = false;

			ParticleSystem pSystem = _phase2VisibleMeshes[i].GetComponent<ParticleSystem>();
			if (null != pSystem) { pSystem.enableEmission = false; pSystem.Clear(true); }
		}
		for (int i = 0; i < _phase3VisibleMeshes.Length; i++)
		{
			SkinnedMeshRenderer sRenderer = _phase3VisibleMeshes[i].GetComponent<SkinnedMeshRenderer>();
			if (null != sRenderer) sRenderer.enabled = false;

			ParticleSystem pSystem = _phase3VisibleMeshes[i].GetComponent<ParticleSystem>();
			if (null != pSystem) { pSystem.enableEmission = false; pSystem.Clear(true); }
		}

		if (phaseIndex == 0)
		{
			for (int i = 0; i < _phase1VisibleMeshes.Length; i++)
			{
				SkinnedMeshRenderer sRenderer = _phase1VisibleMeshes[i].GetComponent<SkinnedMeshRenderer>();
				if (null != sRenderer) sRenderer.enabled = true;

				ParticleSystem pSystem = _phase1VisibleMeshes[i].GetComponent<ParticleSystem>();
				if (null != pSystem) { pSystem.enableEmission = true; pSystem.Play(true); }
			}
		}
		else if (phaseIndex == 1)
		{
			for (int i = 0; i < _phase2VisibleMeshes.Length; i++)
			{
				SkinnedMeshRenderer sRenderer = _phase2VisibleMeshes[i].GetComponent<SkinnedMeshRenderer>();
				if (null != sRenderer) sRenderer.enabled = true;

				ParticleSystem pSystem = _phase2VisibleMeshes[i].GetComponent<ParticleSystem>();
				if (null != pSystem) { pSystem.enableEmission = true; pSystem.Play(true); }
			}
		}
		else if (phaseIndex == 2)
		{
			for (int i = 0; i < _phase3VisibleMeshes.Length; i++)
			{
				SkinnedMeshRenderer sRenderer = _phase3VisibleMeshes[i].GetComponent<SkinnedMeshRenderer>();
				if (null != sRenderer) sRenderer.enabled = true;

				ParticleSystem pSystem = _phase3VisibleMeshes[i].GetComponent<ParticleSystem>();
				if (null != pSystem) { pSystem.enableEmission = true; pSystem.Play(true); }
			}
		}
	}

	public override bool ProcessHit_StatusAttr(TorchCharacterController.HitStatusAttr attr)
	{
		return base.ProcessHit_StatusAttr(attr);
	}

    public override bool ProcessHit_Simulated(Transform attacker, Vector3 attackPos,
                                                uint skillIndex, uint comboIndex, uint hitDetectIndex,
                                                DamageNoti.TargetInfo targetInfo, DebuffInfo debuffInfo)
	{
		
		// Hits with a null attacker are accepted even while invincible.
		if (_isInvincibleState && null != attacker)
		{
			TorchPCSimulatedController	pcSimulator = attacker.GetComponent<TorchPCSimulatedController>();
			if (null != pcSimulator)
			{
				// The shield effect restarts only for hits from a simulated player character.
				StopCoroutine("WaitForShieldHitEffect");
				StartCoroutine("WaitForShieldHitEffect");
			}

			// A zero-amount HP change is passed to the controller in place of the hit's damage,
			// and returning false rejects the hit.
			_aiController.ChangeHp(attacker, 0, false, TorchCharacterController.DamageType.Damage_Physical, TorchCharacterController.DebuffType.Debuff_None, -1);
	
			return false;
		}

		return true;
	}

	public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex,
                                            TorchCharacterController.DamageType damageType, int damage, 
                                            TorchCharacterController.HitStatusAttr applyAttr,
                                            bool isProjectile, bool isCritical,
											Vector3 skillStartPos, float skillStartRotY)
	{
		// Accepts every local hit; the invincibility flag applies only to simulated hits.
		return true;
	}

	public override void NotifyKillStart(Transform attacker, Vector3 attackPos)
	{
		base.NotifyKillStart(attacker, attackPos);

		// Cleared on death so later simulated hits are no longer blocked.
		SetInvincibleState(false);

		MobileRadialBlur radialBlur = Camera.main.GetComponent<MobileRadialBlur>();
		if (null != radialBlur)
		{
			radialBlur.StartRadialBlur(3.0f, transform, Vector3.zero, 20.0f, 1.0f);
		}

		// Set before the meshes change, so later calls leave the death set visible.
		_isKillStarted = true;
		ShowMeshesAccordingToPhase(2);
	}

	/// <summary>
	/// Empty, so no base kill-end behaviour runs for this boss.
	/// </summary>
	public override void NotifyKillEnd()
	{
	}

	public override void Recycle()
	{
		// Lets a reused boss swap meshes on attacks again.
		_isKillStarted = false;
	}

	public override void StartPhaseTrans(TorchMobAIController.PhaseTransContext ctx)
	{
		// The controller's invincibility covers the transition while the local shield flag is
		// switched off.
		_aiController.EnableInvincible.Invoke(_aiController, true);
		SetInvincibleState(false);
	}

	public override void EndPhaseTrans()
	{
        _aiController.EnableInvincible.Invoke(_aiController, false);

		// Shows the set for whatever phase index the controller holds when the transition ends.
		ShowMeshesAccordingToPhase(_aiController.aiContext._currPhaseIndex);
	}

	void ShowSwordMeshWhenSpecialAttack(bool bShow)
	{		
        // Under server control mesh swapping is skipped.
        if (JDConfig.Instance.IsServerControl())
            return;

		// Once killed, the death-time mesh set is kept.
		if (_isKillStarted)
			return;

		// Ending a special attack goes back to the meshes of the current phase.
		ShowMeshesAccordingToPhase(bShow ? 2 : Mathf.Max(0, _aiController.aiContext._currPhaseIndex));
	}
	
	public override void StartAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		if (ctx.attackAnim.name == "rolling_attack")
		{
			ShowSwordMeshWhenSpecialAttack(true);
		}
	}

	public void SetInvincibleState(bool enable)
	{
		_isInvincibleState = enable;

        if (enable)
        {
            // Only enabling shows the red "boss_invincible" title message.
            TorchTitleMessage.Instance.QueueMessage(TorchStringTable.Instance.GetString("boss_invincible", true),
                                                    TorchTitleMessage.BackColor.e_Red,
                                                    0.8f);
        }
	}

	public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		ShowSwordMeshWhenSpecialAttack(false);
	}

	public override void CancelAttack(Transform currTarget)
	{
		ShowSwordMeshWhenSpecialAttack(false);
	}


}
