/*
 * Drives a simulated player character from the avatar AI. The base controller decides when to
 * move, pick targets and attack, and these overrides send each decision to a
 * TorchPCSimulatedController on the same object, which plays the action locally; movement is also
 * sent to the server through Network. A grade sets how eagerly the character attacks. Targeting
 * adds score for candidates that living teammates already chase. Skills fire according to their
 * category, and an idle character turns each frame to face its current target.
 */
using System.Collections;
using UnityEngine;

public class TorchPCAvatarSimulated : TorchPCAvatarController
{
	public int _avatarGrade;

	protected TorchPCSimulatedController _pcSimulController;

	protected override void Start()
	{
		base.Start();
		// The other overrides use _pcSimulController, so it must be looked up here in Start first.
		_pcSimulController = base.transform.GetComponent<TorchPCSimulatedController>();
	}

	public void SetAvatarGrade(int avatarGrade)
	{
		_avatarGrade = avatarGrade;
		// Grade 0, and any grade above 3, leaves the context values as they are. Higher grades
		// attack more often, with shorter gaps and more wandering after attacks: grade 3 gives
		// probability 1 and no minimum interval.
		if (_avatarGrade == 0)
		{
			return;
		}
		if (_avatarGrade == 1)
		{
			_avatarContext._probAttack = 0.65f;
			_avatarContext._minAttackInterval = 0.8f;
			_avatarContext._probWanderAfterAttack = 0.75f;
		}
		else if (_avatarGrade == 2)
		{
			_avatarContext._probAttack = 0.8f;
			_avatarContext._minAttackInterval = 0.35f;
			_avatarContext._probWanderAfterAttack = 0.85f;
		}
		else if (_avatarGrade == 3)
		{
			_avatarContext._probAttack = 1f;
			_avatarContext._minAttackInterval = 0f;
			_avatarContext._probWanderAfterAttack = 1f;
		}
	}

	protected override void MoveAvatar(Vector3 targetPos)
	{
		_pcSimulController.MoveChar_Simulated(targetPos);
		// Sends the start position, destination and run speed, so the server gets the move that
		// the local simulation just began.
		Network.Instance.SendMoveReq(base.transform.position, targetPos, _pcSimulController._animContext.runSpeed, _pcSimulController.GetObjectId());
	}

	protected override int GetAttackSkillIndex(float dist)
	{
		return _pcSimulController.GetAvailableSkillInRange(dist);
	}

	protected override float GetTargetingScoreBias(Transform target, float currentScore)
	{
		float num = 0f;
		Collider[] array = Physics.OverlapSphere(base.transform.position, 12f, _targetingLayerMask);
		for (int i = 0; i < array.Length; i++)
		{
			TorchCharacterController component = array[i].transform.GetComponent<TorchCharacterController>();
			// Each counted character must be alive, on this team, not waiting for ring-out, not
			// this character, and have the candidate as its main target. Each one adds 10, so two
			// teammates on the same target give 20. currentScore is ignored.
			if (!(null == component) && component.GetCharState() != TorchCharacterController.eCharState.e_Dead && component.GetTeamID() == _charController.GetTeamID() && !component._isWaitForRingOut && array[i].transform != base.transform && component.GetMainTarget() == target)
			{
				num += 10f;
			}
		}
		return num;
	}

	protected override void UseSkill(int skillIndex)
	{
		base.UseSkill(skillIndex);
		TorchPCSkillMgr.Skill skill = _pcSimulController._skillList[skillIndex];
		if (skill._skillCategory == TorchPCSkillMgr.SkillCategory.e_Melee)
		{
			if (skill._meleeContext._isCounterAttack)
			{
				// A counter attack fires once, with combo index 0.
				_pcSimulController.Skill_Simulated(base.transform.position, _currTarget, _currTarget.position, base.transform.rotation.eulerAngles.y, skillIndex, 0u, 1f, Network.Instance._currRoomSyncTick);
				return;
			}
			int comboCount = skill._meleeContext._combos.Length;
			// Every combo step is issued at once, each with its own index and the same sync tick.
			for (int i = 0; i < comboCount; i++)
			{
				_pcSimulController.Skill_Simulated(base.transform.position, _currTarget, _currTarget.position, base.transform.rotation.eulerAngles.y, skillIndex, (uint)i, 1f, Network.Instance._currRoomSyncTick);
			}
		}
		else if (skill._chargeContext._isChargeSkill)
		{
			// A charge skill needs a delay between starting and releasing, so it runs as a
			// coroutine.
			StartCoroutine(Process_ChargeFire(skillIndex, skill));
		}
		else if (skill._projContext._isProjectileCombo)
		{
			int projComboCount = skill._projContext._projCombos.Length;
			for (int j = 0; j < projComboCount; j++)
			{
				_pcSimulController.Skill_Simulated(base.transform.position, _currTarget, _currTarget.position, base.transform.rotation.eulerAngles.y, skillIndex, (uint)j, 1f, Network.Instance._currRoomSyncTick);
			}
		}
		else
		{
			_pcSimulController.Skill_Simulated(base.transform.position, _currTarget, _currTarget.position, base.transform.rotation.eulerAngles.y, skillIndex, 0u, 1f, Network.Instance._currRoomSyncTick);
		}
	}

	private IEnumerator Process_ChargeFire(int skillIndex, TorchPCSkillMgr.Skill chargeSkill)
	{
		if (null == _currTarget)
		{
			yield break;
		}
		// This first call starts the charge, and the second call below releases it.
		_pcSimulController.Skill_Simulated(base.transform.position, _currTarget, _currTarget.position, base.transform.rotation.eulerAngles.y, skillIndex, 0u, 1f, Network.Instance._currRoomSyncTick);
		float num = chargeSkill._chargeContext._chargingToEndTransitTime;
		if (num > 0.01f)
		{
			// The delay is the transit time divided by the projectile animation speed. For
			// example, 0.5 at speed 2 waits 0.25 seconds. Times of 0.01 or less skip the wait.
			yield return new WaitForSeconds(num / chargeSkill._projContext._animPlaySpeed);
		}
		// The target may be gone after the wait, so the release then aims at the character's own
		// position.
		_pcSimulController.Skill_Simulated(base.transform.position, _currTarget, (!(null != _currTarget)) ? base.transform.position : _currTarget.position, base.transform.rotation.eulerAngles.y, skillIndex, 0u, 1f, Network.Instance._currRoomSyncTick);
	}

	private void LateUpdate()
	{
		if (_pcSimulController.GetCharState() == TorchCharacterController.eCharState.e_Idle && null != _currTarget)
		{
			Vector3 vector = _currTarget.position - base.transform.position;
			// Height is dropped so the character only turns about the vertical axis. A zero vector
			// is skipped because LookRotation needs a direction.
			vector.y = 0f;
			if (vector != Vector3.zero)
			{
				// Turns at most twice rotateSpeed degrees per second toward the target.
				base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.LookRotation(vector), 2f * _pcSimulController._animContext.rotateSpeed * Time.deltaTime);
			}
		}
	}
}
