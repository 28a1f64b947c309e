/*
 * Gives the mob a timed ghost form. Every half second while alive, a loop checks that the mob is
 * free to act or running, has a target, is off cooldown and passes a random roll, then runs the
 * ghost sequence and waits for it to finish. The sequence makes the mob invincible, hides its HP
 * bar, speeds it up and fades a ghost material in and later out. While invincible, local hits show
 * a dodge on the UI and the attack-power multiplier rises.
 */
using UnityEngine;
using System.Collections;
using obritia.Common;

public class TorchAIStrategy_Ghoul : TorchAIStrategy
{
	[System.Serializable]
	public class GhostContext
	{
		/// <summary>
		/// A chance from 0 to 1, compared against a roll in 0.01 steps from 0.00 to 0.99.
		/// </summary>
		public float		_probability;
		public float		_duration;
		public float		_cooltime;
		public Material		_material;

        public float        _rageSpeedRate;
        public float        _attackPowerAddRate;

		/// <summary>
		/// Runtime state; _lastAt feeds the cooldown check.
		/// </summary>
		[HideInInspector] public float	_lastAt;
		[HideInInspector] public bool	_isGhosting;
	}

	public GhostContext		_ghostContext;

	UIRootController	_uiController;

	protected override void Start()
	{
		base.Start();

		Camera	uiCamera = UIManager.instance.uiCameras[0].camera;
		if (null != uiCamera)
		{
		    _uiController = uiCamera.GetComponent<UIRootController>();
        }

        StartCoroutine("Process_GhostLoop");
	}

    IEnumerator Process_GhostLoop()
    {
        while (!_aiController.IsDeadReserved())
        {
            Random.seed = (int)System.DateTime.Now.Ticks;

            if (_aiController.IsCancelableState() || _aiController._charState == TorchCharacterController.eCharState.e_Move_Running)
            {
                if (_aiController.GetTargetObjectId() != 0 && CanBeGhost())
                {
                    ResetGhostMode();
                    StopCoroutine("Process_Ghost");
			        // Yielding on the started coroutine blocks the loop until the whole ghost
			        // sequence ends.
			        yield return StartCoroutine("Process_Ghost");
			    }
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

	IEnumerator Process_Ghost()
	{
		// This stops the controller's own coroutines, not this component's.
		_aiController.StopAllCoroutines();

		_aiController.aiState = TorchMobAIController.AIState.Spawning;

		SetGhostMode();
		GetComponent<Animation>().CrossFade("change", 0.2f, PlayMode.StopAll);

		yield return StartCoroutine(Process_GhsotTransit(true, 1.33f));

		yield return new WaitForSeconds(1.0f);
		_aiController.aiState = TorchMobAIController.AIState.Idle;
		// The two 1.33 s transitions and the 1 s pause are subtracted so the whole form lasts
		// _duration, e.g. 8 s leaves a 4.34 s middle wait.
		yield return new WaitForSeconds(_ghostContext._duration - (2 * 1.33f + 1.0f));

		yield return StartCoroutine(Process_GhsotTransit(false, 1.33f));

		ResetGhostMode();
	}

	IEnumerator Process_GhsotTransit(bool beGhost, float transitionTime)
	{
		float	accum = 0.0f;

		if (beGhost)
			_aiController.SetMaterial(_ghostContext._material, TorchCharacterController.PART_MATERIAL_TYPE.ALL);

		while (accum < transitionTime)
		{
			if (beGhost)
			{
				_aiController.SetMaterialValue("_TexWeight", 1.0f - accum / transitionTime);
			}
			else
			{
				_aiController.SetMaterialValue("_TexWeight", accum / transitionTime);
			}

			yield return null;
			accum += Time.deltaTime;
		}

		if (beGhost)
		{
			// Set after the loop because the last frame may end before the weight reaches its
			// final value.
			_aiController.SetMaterialValue("_TexWeight", 0.0f);
		}
		else
		{
			_aiController.SetMaterial(null, TorchCharacterController.PART_MATERIAL_TYPE.ALL);
			// Leaving the ghost form also restores the white character colour.
			_aiController.SetCharColor(Color.white);
		}
	}

	void SetGhostMode()
	{
		_ghostContext._lastAt = Time.time;
		_ghostContext._isGhosting = true;

		_aiController.ClearAllSkillBuffStates();
		_aiController.StopAllDebuffEffects();
		_aiController.EnableInvincible.Invoke(_aiController, true);
		_aiController.HideHPBar();

		_aiController.SetSpeedModifier(0.5f);
		_aiController.IgnoreFlockingAttack = true;

		// E.g. a _rageSpeedRate of 0.3 gives a speed modifier of 1.3.
		_aiController.SetSpeedModifier(1.0f + _ghostContext._rageSpeedRate);
	}

	void ResetGhostMode()
	{
		_ghostContext._isGhosting = false;
	
		_aiController.ResetSpeedModifier();
		_aiController.EnableInvincible.Invoke(_aiController, false);
		_aiController.SetMaterial(null, TorchCharacterController.PART_MATERIAL_TYPE.ALL);
	
		_aiController.IgnoreFlockingAttack = false;
	}

	bool CanBeGhost()
	{
		if (_ghostContext._lastAt + _ghostContext._cooltime > Time.time)
			return false;

		// Range(0, 100) yields 0 to 99, so p runs 0.00 to 0.99; e.g. a _probability of 0.25 passes
		// about a quarter of rolls.
		float p = 0.01f * (float)Random.Range(0, 100);

		if (p > _ghostContext._probability)
			return false;

		return true;
	}



    public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex,
                                            TorchCharacterController.DamageType damageType, int damage,
                                            TorchCharacterController.HitStatusAttr applyAttr,
                                            bool isProjectile, bool isCritical, 
											Vector3 skillStartPos, float skillStartRotY)
	{
		// The hit is still accepted; only the dodge display is added.
		if (_aiController.IsInvincible.Invoke(_aiController) && _uiController)
			_uiController.ShowDefenseInfo(transform, TorchRaceContext.eRaceID.e_None, UIRootController.DefenseType.e_Dodge);
		return true;
	}




    public override float AddAttackPer
    {
        get
        {
            // E.g. an _attackPowerAddRate of 0.5 gives 1.5 while invincible.
            return _aiController.IsInvincible.Invoke(_aiController) ? 1.0f + _ghostContext._attackPowerAddRate : base.AddAttackPer;
        }
    }


}
