/*
 * Drives the boss health bar, which is found in the UI stack by tag and is built from a cached
 * prefab only by CreateBossHP. The static entry points look up the instance each time and do
 * nothing if no bar exists. setBossHP moves the front gauge at once. Update then slides a shadow
 * gauge down to the new value over the transition's duration. Enchant icons are filled from the
 * boss AI context.
 */
using UnityEngine;

public class InGameBossHPController : MonoBehaviour
{
	public SpriteText		_bossName;
	public SpriteRoot		_bossHPGauge;
	public SpriteRoot		_bossShadowGauge;
	public SpriteTransitionHandler _bossHPAnim;
	public AutoSimpleSprite[] _bossEnchantIcon;
	
	private float		hpBgAnimStart;
	private float		hpGauge = 1.0f;
	private float		hpBgGaugeStart = 1.0f;
	private float		hpBgGaugeNow = 1.0f;
	private float 		hpBgAnimDuration = 0.4f;


    void Awake()
    {
        // The shadow slide takes the transition handler's batch duration, replacing the 0.4
        // default, so it matches the played animation.
        hpBgAnimDuration = _bossHPAnim.GetBatchDuration();
    }

	void Update()
	{
		// Runs only while the shadow is above the front gauge. It stops once the interpolated
		// value reaches or passes hpGauge.
		if(hpGauge < hpBgGaugeNow)
		{
			EZAnimation.Interpolator 	ip = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear);
			
			// The linear interpolator takes elapsed time, start, change and duration. For example,
			// with start 1.0, hpGauge 0.6 and duration 0.4, at 0.2s the shadow is at 1.0 + (-0.4 ×
			// 0.5) = 0.8.
			hpBgGaugeNow = ip(Time.time - hpBgAnimStart, hpBgGaugeStart, hpGauge - hpBgGaugeStart, hpBgAnimDuration);
			_bossShadowGauge.TruncateRight(hpBgGaugeNow);
		}
	}

	/// <summary>
	/// With force, the text is shown as given. Otherwise a boss raid builds the name from the mob
	/// type plus a formatted level, prefixed by the awaken string when awakened. Any other mode
	/// treats extBossName as a string table key.
	/// </summary>
	void initBossHP(string extBossName, bool force = false) //if force => extBossName = manual
	{
		TorchStringTable stringTable = TorchStringTable.Instance;

		if(force)
		{
			_bossName.Text = extBossName;
		}
		else
		{
			string bossName;
			if(JDConfig.Instance.IsBossRaid() == true)
			{
				var bossInfo	= BossRaidContext.Instance.BossInfo;

				bossName = string.Format(
					"{0} {1}",
					TorchRaceContext.GetBossName(bossInfo.mobType),
					string.Format(stringTable.GetString("level_f", true), bossInfo.bossLevel));

				if (BossRaidContext.Instance.IsAwaken())
					bossName = string.Format("[{0}]{1}", stringTable.GetString("awaken", true), bossName);
			}
			else
			{ bossName = stringTable.GetString(extBossName, true); }

			_bossName.Text = bossName;
		}
	}

	void setBossHP(float curr, float max)
	{
		// The HP fraction is clamped to 0..1. For example, 300 of 1000 gives 0.3.
		hpGauge = Mathf.Clamp01(curr / max);
		_bossHPGauge.TruncateRight(hpGauge);
		
		// A rise or no change snaps the shadow to the front gauge. A drop restarts the slide from
		// where the shadow currently is, so a hit mid-slide continues from that point rather than
		// jumping back.
		if(hpGauge >= hpBgGaugeStart)
		{
			hpBgGaugeStart = hpGauge;
			hpBgGaugeNow = hpGauge;
		}
		else
		{
			hpBgGaugeStart = hpBgGaugeNow;
			hpBgAnimStart = Time.time;
			_bossHPAnim.Play(0.0f);
		}
	}

	void showBossHPEnchant(TorchMobAIController.AIContext aiContext)
	{
		int 		sprIndex = 0;

		// Icons come from the first enchant whose index equals the current enchant type. A type of
		// zero or less shows none.
		int enchantIndex = aiContext._currEnchantType;
		if(enchantIndex > 0)
		{
			foreach(TorchMobAIController.EnchantContext enchant in aiContext._enchantList)
			{
				if(enchant.enchantIndex == enchantIndex)
				{
					foreach(int icon in enchant._enchantIconList)
					{
						AutoSimpleSprite 	spr = _bossEnchantIcon[sprIndex++];
						spr.gameObject.SetActive(true);
						spr.TileIndex = icon;
					}
					break;
				}
			}
		}
		// Carries on from the last filled slot and hides every remaining icon.
		for( ; sprIndex < _bossEnchantIcon.Length; sprIndex++)
		{
			_bossEnchantIcon[sprIndex].gameObject.SetActive(false);
		}
	}
	
	static public void HideBossHPEnchantAll()
	{
		var ctrl = getCtrl(false);
		if(ctrl == null) { return; }
		for(int sprIndex = 0; sprIndex < ctrl._bossEnchantIcon.Length; sprIndex++)
		{
			ctrl._bossEnchantIcon[sprIndex].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns null when there is no UI stack or no tagged object. Only with forceCreate does it
	/// instantiate the prefab, register it under the tag, place it behind the pause camera layer
	/// and reposition the stack.
	/// </summary>
	static InGameBossHPController getCtrl(bool forceCreate = false)
	{
		UIStackManager	uiStack = UIStackManager.Instance;
		if(uiStack != null)
		{
			GameObject	hpObj = uiStack.ObjectByTag("UISTACK_GBOSSHP");
			if(hpObj == null && forceCreate)
			{
				hpObj = uiStack.InstantiateWithCachedPrefab("Game_BossHP");
				if(hpObj != null)
				{
					uiStack.AddNearest("UISTACK_GBOSSHP", hpObj);
					uiStack.MakeFarther(hpObj, "UICAM_PAUSE");
					uiStack.Position();
				}
			}

			if(hpObj != null)
			{ return hpObj.GetComponent<InGameBossHPController>(); }
		}

		return null;
	}

	static public void CreateBossHP(string extBossName, bool force = false) //if force => extBossName = manual
	{
		// This is the only caller that creates the bar.
		var ctrl = getCtrl(true);
		if(ctrl != null) { ctrl.initBossHP(extBossName, force); }
	}
	
	static public void DestroyBossHP()
	{
		var ctrl		= getCtrl(false);
		var uiStack 	= UIStackManager.Instance;
		if(ctrl != null && uiStack != null)
		{
			// Removed from the UI stack before destruction so the stack no longer lists it.
			uiStack.RemoveByObject(ctrl.gameObject);
			Destroy(ctrl.gameObject);
		}
	}
	
	static public void SetVisible(bool v)
	{
		var ctrl = getCtrl(false);
		if(ctrl != null) { ctrl.gameObject.SetActive(v); }
	}
	
	static public void ShowEnchant(TorchMobAIController.AIContext aiContext)
	{
		var ctrl = getCtrl(false);
		if(ctrl != null)
		{
			// Showing enchants also reactivates a bar hidden by SetVisible(false).
			ctrl.gameObject.SetActive(true);
			ctrl.showBossHPEnchant(aiContext);
		}
	}

	static public void SetHP(float curr, float max)
	{
		var ctrl = getCtrl(false);
		if(ctrl != null) { ctrl.setBossHP(curr, max); }
	}
}
