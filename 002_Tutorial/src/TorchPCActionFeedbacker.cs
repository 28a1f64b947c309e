/*
 * Turns gameplay events from the local player controller into action feedback messages and rage
 * gains. Init registers the handlers as the controller's callbacks and resets all counters.
 * OnPreHitTarget records back-attack and mob-attacking flags, which OnHitSuccess then reads. The
 * skill/combo indices, the hit-target id list, and the kill and evade counters are shared across
 * callbacks. ApplyActionFeedback adds the rage boost for its case and shows the message. The
 * Critical, AttackFromBehind and MultiHit cases show only the message.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class TorchPCActionFeedbacker : MonoBehaviour
{
	[Serializable]
	public enum ActionFeedbackCase : int
	{
		e_None = 0,
		e_FirstStrike,
		e_AttackFromBehind,
		e_Reversal,
		e_RingOut,
		e_Critical,
		e_ChainAction,
		e_MultiHit,
		e_Genocide,
		e_Recover,
		e_LifeSaver,
		e_Evade,
		e_Dodge,
		e_GoldDigger,
		e_TresureHunter,
		e_MaxFeedBackCase,
	}
	
	TorchPCLocalController _pcController = null;
	UIRootController _uiRootController = null;
	/// <summary>
	/// Set by the first successful hit after Init, so FirstStrike fires once per Init.
	/// </summary>
	bool	_isFirstStrikeOccured = false;
	bool 	_isBackAttackInPreHit = false;
	bool	_isAttackStateInPreHit = false;
	int		_concurrentKillTargetCnt = 0;
	int 	_currEvadeCount = 0;	
	
	float 	_lastGoldPickupTime = 0.0f;
	int 	_goldPickupCount = 1;
	
	/// <summary>
	/// A value of -1 means no skill or combo has been recorded yet. The try pair is updated on
	/// pre-hit and the success pair on successful hits.
	/// </summary>
	int _hitSuccessSkillIndex = -1;
	int _hitSuccessComboIndex = -1;	
	int _hitTrySkillIndex = -1;
	int _hitTryComboIndex = -1;	
	List<uint> _listHitTargetObjIds = new List<uint>();
	
	public void Init(TorchPCLocalController controller)
	{
		Camera mainCam = UIManager.instance.uiCameras[0].camera;
		// Returning here leaves the callbacks unregistered, so no handler below ever fires.
		if(null == mainCam) return;
		
		_uiRootController = mainCam.GetComponent<UIRootController>();		
		_pcController = controller;
		
		_pcController._callBack_SkillAttack = OnSkillAttack;
		_pcController._callBack_PreHitTarget = OnPreHitTarget;
		_pcController._callBack_HitSuccess = OnHitSuccess;	
		_pcController._callBack_TargetIsKilled = OnTargetIsKilled;
		_pcController._callBack_ChainAttack = OnChainAttack;
		_pcController._callBack_ChangeHP = OnChangeHP;
		_pcController._callBack_PickUpItem = OnPickUpItem;	
		
		_isFirstStrikeOccured = false;
		_isBackAttackInPreHit = false;
		_isAttackStateInPreHit = false;	

		_listHitTargetObjIds.Clear();
		_hitSuccessSkillIndex = -1;
		_hitSuccessComboIndex = -1;
		_hitTrySkillIndex = -1;
		_hitTryComboIndex = -1;			
		
		_concurrentKillTargetCnt = 0;
		_currEvadeCount = 0;	
		
		_lastGoldPickupTime = 0.0f;
		_goldPickupCount = 1;
	}
	
	/// <summary>
	/// EPIC or higher grades and unidentified items count as treasure. Gold builds a streak in
	/// which each pickup must come within 2 seconds of the previous one. Pickups at t=10, 11, 12,
	/// 13 and 14 give counts 1 to 5, so the fifth triggers GoldDigger and the count restarts at 1.
	/// </summary>
	public void OnPickUpItem(TorchItemDef.ItemCategory itemCategory, TorchItemDef.ItemData.Grade itemGrade) 	
	{
		if(itemCategory == TorchItemDef.ItemCategory.Unidentified || itemGrade >= TorchItemDef.ItemData.Grade.EPIC)
		{
			ApplyActionFeedback(ActionFeedbackCase.e_TresureHunter);
		}
		
		if(itemCategory == TorchItemDef.ItemCategory.Gold)
		{			
			if(Time.time - _lastGoldPickupTime > 2.0f)	_goldPickupCount = 1;
			else
			{
				++_goldPickupCount;									
				if(_goldPickupCount >= 5)
				{
					ApplyActionFeedback(ActionFeedbackCase.e_GoldDigger);
					_goldPickupCount = 1;
				}
			}
			_lastGoldPickupTime = Time.time;
		}		
	}
	
	/// <summary>
	/// A new skill start forgets the previous skill's hit targets and kill count. Any attack call
	/// breaks the evade streak.
	/// </summary>
	public void OnSkillAttack(TorchPCSkillMgr.Skill skill, bool isStart, int skillIndex, int comboIndex)
	{
		if(isStart)
		{
			_hitTrySkillIndex = -1;
			_hitSuccessSkillIndex = -1;
			_concurrentKillTargetCnt = 0;
			_listHitTargetObjIds.Clear();
		}
		
		_currEvadeCount = 0;
	}	
	
	/// <summary>
	/// A zero delta counts as an evade: the first two give Evade and the third gives Dodge, which
	/// resets the streak. Heals of at least 49% of max HP are judged by HP before the heal. For
	/// example, with max 1000, prev 40 and delta 500, the rate 0.04 gives LifeSaver, and prev 200
	/// (0.2) gives Recover. Damage does nothing here.
	/// </summary>
	public void OnChangeHP(float prevHP, float currHP, int hpDelta)
	{
		if(hpDelta == 0)
		{
			_hitTrySkillIndex = -1;
			_hitSuccessSkillIndex = -1;
			if((++_currEvadeCount) < 3)
				ApplyActionFeedback(ActionFeedbackCase.e_Evade);
			else
			{
				ApplyActionFeedback(ActionFeedbackCase.e_Dodge);
				_currEvadeCount = 0;
			}
		}
		else if(hpDelta > 0)
		{
			float recoverAmount = hpDelta/(float)_pcController._MaxHP;
			if(recoverAmount >= 0.49f)
			{
				float currHpRate = prevHP/(float)_pcController._MaxHP;
				if(currHpRate < 0.05f)
					ApplyActionFeedback(ActionFeedbackCase.e_LifeSaver);
				else if(currHpRate < 0.30f)	
					ApplyActionFeedback(ActionFeedbackCase.e_Recover);			
			}
		}		
	}
	
	/// <summary>
	/// Both flags are reset on every call, so they describe only the latest target. Players and
	/// breakables are ignored.
	/// </summary>
	public void OnPreHitTarget(TorchCharacterController targetController, int skillIndex, int comboIndex)
	{	
		_isBackAttackInPreHit = false;
		_isAttackStateInPreHit = false;
		
		if(targetController.GetTeamID() == TorchCharacterController.TeamID.e_Mob)
		{			
			if(null != (targetController as BgBreakableBehaviour))
				return;
			
			Vector3 toTarget = targetController.transform.position - gameObject.transform.position;
			toTarget.y = 0.0f;			
			// Direction to the target, flattened to the ground plane, is dotted with the target's
			// forward vector. Above 0.34 (about 70 degrees) the target is facing away from the
			// player, which counts as hit from behind. Ladder targets are excluded.
			if(Vector3.Dot(toTarget.normalized, targetController.transform.forward) > 0.34f 
					&& TorchRaceContext.eRaceID.e_Ladder != targetController.GetObjectType())
				_isBackAttackInPreHit = true;
				
			if(targetController.IsAttackState())
			{
				TorchMobAIController mobAI = targetController as TorchMobAIController;
				if(null != mobAI)
				{
					float attackAnimTime = mobAI.GetComponent<Animation>()[mobAI._currAttackContext.attackAnim.name].time;
					// A mob only counts as attacking once its attack animation has run past 0.1
					// seconds and before its hit detection ends.
					if(attackAnimTime > 0.1f && !mobAI._currAttackContext.hitDetectEnded)
						_isAttackStateInPreHit = true;
				}
			}

			// A new skill or combo resets the kill counter, so Genocide counts kills within one
			// attack.
			if(skillIndex != _hitTrySkillIndex || comboIndex != _hitTryComboIndex)
			{				
				_hitTrySkillIndex = skillIndex;
				_hitTryComboIndex = comboIndex;
				_concurrentKillTargetCnt = 0;
			}
		}
	}	
	
	public void OnTargetIsKilled(TorchCharacterController targetController)
	{				
		if(targetController._isWaitForRingOut)
			ApplyActionFeedback(ActionFeedbackCase.e_RingOut);
	
		// The fifth kill since the last reset triggers Genocide and restarts the count.
		if((++_concurrentKillTargetCnt) > 4)
		{
			ApplyActionFeedback(ActionFeedbackCase.e_Genocide);
			_concurrentKillTargetCnt = 0;
		}
	}
	
	public void OnChainAttack()
	{
		ApplyActionFeedback(ActionFeedbackCase.e_ChainAction);
	}
	
	public void OnHitSuccess(TorchPCLocalController attackerController, TorchCharacterController targetController, int skillIndex, int comboIndex, int hitDetectIndex, bool isCritical)
	{
		if(!_isFirstStrikeOccured)
		{
			_isFirstStrikeOccured = true;
			ApplyActionFeedback(ActionFeedbackCase.e_FirstStrike);
		}
		
		if(_isAttackStateInPreHit && targetController.IsHitState())
			ApplyActionFeedback(ActionFeedbackCase.e_Reversal);	
		
		if(isCritical && targetController.GetTeamID() == TorchCharacterController.TeamID.e_Mob)
			_uiRootController.AddActionFeedBackMsg(ActionFeedbackCase.e_Critical);		
		
		if(_isBackAttackInPreHit)
			_uiRootController.AddActionFeedBackMsg(ActionFeedbackCase.e_AttackFromBehind);
		
		// The list holds distinct target ids for the current skill and combo. The count is checked
		// before adding the current target, so with A, B and C recorded, a fourth hit in the same
		// combo shows MultiHit and clears the list.
		if(skillIndex != _hitSuccessSkillIndex || comboIndex != _hitSuccessComboIndex)
		{
			_hitSuccessSkillIndex = skillIndex;
			_hitSuccessComboIndex = comboIndex;
			_listHitTargetObjIds.Clear();
		}
		else if(_listHitTargetObjIds.Count >= 3)
		{
			_uiRootController.AddActionFeedBackMsg(ActionFeedbackCase.e_MultiHit);
			_listHitTargetObjIds.Clear();
		}
		
		uint objId = targetController.GetObjectId();
		if(!_listHitTargetObjIds.Contains(objId))
			_listHitTargetObjIds.Add(objId);
	}	
	
	/// <summary>
	/// Only the first boost entry matching the case adds rage. The message is shown even when no
	/// entry matches.
	/// </summary>
	void ApplyActionFeedback(ActionFeedbackCase feedbackCase)
	{
		for(int i=0; i<_pcController._rageActionFeedBackBoost.Length; ++i)
		{
			if(_pcController._rageActionFeedBackBoost[i]._case == feedbackCase)
			{
				_pcController.AddRageCount(_pcController._rageActionFeedBackBoost[i]._boostCount);
				break;
			}
		}
		_uiRootController.AddActionFeedBackMsg(feedbackCase);
	}
}
