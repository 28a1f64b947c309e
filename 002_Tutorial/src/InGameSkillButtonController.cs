/*
 * Runs one skill button. Init(skill) stores the active and cooldown materials, and Init(delegate)
 * caches the icon sprite and routes touches to the shared delegate. Both must run before
 * SetEnabled, which swaps materials, shows the rounded-up cooldown and starts the activate effect
 * near the end of the cooldown.
 */
using UnityEngine;

public class InGameSkillButtonController : MonoBehaviour
{
	public int SkillInputIndex;

	public TileButtonHandler SkillButton;
	public float ActivateEffectStart;
	public TileAnimationHandler ActivateEffect;
	public TileAnimationHandler TouchEffect;

	public SpriteText CoolText;
	
	protected AutoSimpleSprite iconSprite;
	protected Material activeMat, coolMat;
	protected GameCommonController.SkillInputDelegate inputDelegate;

	protected int prevCoolTime = -1;
	protected bool isEnabled;

	public void Init(TorchPCSkillMgr.Skill skill)
	{
		activeMat = skill._uiMat;
		coolMat = skill._uiCooltimeMat;
	}
	
	public void Init(GameCommonController.SkillInputDelegate del)
	{
		inputDelegate = del;
		iconSprite = SkillButton.gameObject.GetComponent<AutoSimpleSprite>();

		SkillButton.SetInputDelegate(inputDelegateImpl);
		if(ActivateEffect)
		{ ActivateEffect.gameObject.SetActive(false); }
		if(TouchEffect)
		{ TouchEffect.gameObject.SetActive(false); }
	}
	
	public void SetEnabled(bool b, float cooltime)
	{
		iconSprite.ReplaceMaterial( b ? activeMat : coolMat );
		// Cooldowns at or below Mathf.Epsilon count as finished and hide the text.
		if(cooltime > Mathf.Epsilon)
		{
			if(CoolText)
			{
				CoolText.gameObject.SetActive(true);
				// Rounds up for display: 2.3 seconds shows 3. The text is rewritten only when that
				// number changes.
				int intCooltime = (int)cooltime + 1;
				if(intCooltime != prevCoolTime)
				{
					prevCoolTime = intCooltime;
					CoolText.Text = intCooltime.ToString();
				}
			}
			if(ActivateEffect && cooltime < ActivateEffectStart && !ActivateEffect.Playing)
			{
				// The effect starts partway in. With ActivateEffectStart 1.0 and cooldown 0.4,
				// Play receives 0.6.
				ActivateEffect.Play(ActivateEffectStart - cooltime);
			}
		}
		else
		{
			if(CoolText) CoolText.gameObject.SetActive(false);
		}
		isEnabled = b;
	}
	
	public void SetVisible(bool b)
	{
		SkillButton.gameObject.SetActive(b);
	}

	public virtual void StartTouchAnimation()
	{
		if(TouchEffect.Playing == false) { TouchEffect.Play(0); }
	}

	/// <summary>
	/// Empty in the base class; the input controller override stops its press effects.
	/// </summary>
	public virtual void StopTouchAnimation()
	{
	}

	private void inputDelegateImpl(ref POINTER_INFO ptr)
	{
		// Adds this button's SkillInputIndex so the shared delegate knows which skill was touched.
		inputDelegate(ref ptr, SkillInputIndex);
	}

	public void StartActivateAnimation()
	{
		if(ActivateEffect)
		{
			if(ActivateEffect.Playing == false)
			{ ActivateEffect.Play(0); }
		}
	}
}
