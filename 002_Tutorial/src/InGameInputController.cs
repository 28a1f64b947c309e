/*
 * Owns the row of skill buttons, indexed by skill group minus one, and is itself a skill button
 * with extra press effects. Init first gives each equipped skill's materials to its button, then
 * wires the shared input delegate into every button. The group-based methods forward to the
 * matching button.
 */
using UnityEngine;
using System.Collections.Generic;

public class InGameInputController :  InGameSkillButtonController
{
	public InGameSkillButtonController[] Skills;
	public SpriteRotationHandler PressEffectInner;
	public SpriteRotationHandler PressEffectOuter;
	public Material FaceMat;
	protected bool touchAnimationOn;
	
	public void Init(Dictionary<int, TorchPCSkillMgr.Skill> skillList, GameCommonController.SkillInputDelegate del)
	{
		foreach(var skill in skillList)
		{
			UpdateSkill(skill.Value);
		}

		foreach(var skill in Skills)
		{
			skill.Init(del);
		}
	}

	public void UpdateSkill(TorchPCSkillMgr.Skill skill)
	{
		if(skill._levelData == null) { return; }
		
		if(skill._equiped == true)
		{
			// SkillGroup is 1-based, so group 1 maps to Skills[0].
			Skills[skill._levelData.SkillGroup - 1].Init(skill);
		}
	}
	
	public void SetSkillGroupEnabled(int group, bool b, float cooltime = 0)
	{
		// Group 1 is never enabled or disabled here. Groups past the array length are ignored.
		if(group == 1) { return; }
		if(Skills.Length < group) { return; }
		Skills[(group - 1)].SetEnabled(b, cooltime);
	}
	
	public void SetSkillGroupVisible(int group, bool b)
	{
		Skills[group - 1].SetVisible(b);
	}
	
	public bool IsSkillGroupVisible(int group)
	{
		if(Skills.Length < group) { return false; }
		return Skills[group - 1].gameObject.activeSelf;
	}
	
	public void HideAllSkillButtons()
	{
		foreach(var skill in Skills)
		{
			skill.SetVisible(false);
		}
	}

	public void StartTouchAnimation(int group)
	{
		if(Skills.Length < group) { return; }
		InGameSkillButtonController btn = Skills[group - 1];
		// Unity's object test also skips a destroyed button.
		if(btn)
		{ btn.StartTouchAnimation(); }
	}

	public void StopTouchAnimation(int group)
	{
		if(Skills.Length < group) { return; }
		InGameSkillButtonController btn = Skills[group - 1];
		if(btn)
		{ btn.StopTouchAnimation(); }
	}

	public override void StartTouchAnimation()
	{
		// Guarded so the press effects are not restarted while a touch is already animating.
		if(!touchAnimationOn)
		{
			base.StartTouchAnimation();
			PressEffectInner.Play(0);
			PressEffectOuter.Play(0);
			touchAnimationOn = true;
		}
	}

	public override void StopTouchAnimation()
	{
		// Stopping is unconditional, so it also clears the flag after a stop without a start.
		PressEffectOuter.Stop();
		PressEffectInner.Stop();
		base.StopTouchAnimation();
		touchAnimationOn = false;
	}
}
