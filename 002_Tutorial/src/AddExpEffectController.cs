/*
 * Plays the experience-gain banner after the player earns experience and passes level-ups on to
 * other controllers. Show compares the new total with the stored one, applies the gain to the
 * local character, then queues a banner whose setup delegate starts an animation coroutine on the
 * banner controller. That coroutine eases the value over half a second through animateExp, which
 * fills the gauge within the current level and reports level changes. One instance is kept in a
 * static field, set by Awake and by the Instance getter.
 */
using UnityEngine;
using System.Collections;
using PridaRix;

public class AddExpEffectController : MonoBehaviour {
	
	public	AudioClip		_soundBanner;
	
	private static AddExpEffectController _instance = null;
	
	public static AddExpEffectController Instance
	{
		get
		{
			// Instance reuses the stored component or one found in the scene. Failing both, it
			// instantiates the UI_AddExpEffect prefab from Resources and searches again.
			if ( null == _instance)
			{
				_instance = FindObjectOfType( typeof( AddExpEffectController)) as AddExpEffectController;
				if ( null == _instance)
				{
					GameObject prefab = Resources.Load( "UI_AddExpEffect") as GameObject;
					GameObject go = GameObject.Instantiate( prefab) as GameObject;
					_instance = FindObjectOfType( typeof( AddExpEffectController)) as AddExpEffectController;
					
					prefab = null;
				}
			}
			return _instance;
		}
	}
	
	public static void	DestroyInstance()
	{
		if ( null != _instance)
		{
			GameObject.Destroy( _instance.gameObject);
			_instance = null;
		}
	}
	
	void Awake()
	{
		_instance = this;
	}
	
	public void Show( uint curExp)
	{
		RalraTialageController.UpdateLevelupBless();
		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
		if ( null != localPC && curExp > 0)
		{
			uint beforeExp = JDGameData.Exp;
			uint beforeLevel = JDGameData.Level;
			// The gain is the difference from the stored total; a zero or negative gain returns
			// before anything changes.
			int gain = (int)curExp - (int)beforeExp;
			if (gain <= 0)
				return;
			
			localPC.UpdateExp(gain, false);
			
			enqueueExpBanner(beforeExp, curExp, beforeLevel);
			
			// beforeLevel was read before UpdateExp and before the banner was queued; a higher
			// current level triggers the level-up checks.
			if (beforeLevel < JDGameData.Level)
			{
				TopMenuController.CheckLevelup();
				StageController.CheckPendingBanner(_soundBanner);
			}
		}
	}
	
	static IEnumerator	processLevelUpAnim(GameObject contentRoot, SpriteText content, 
		SpriteRoot gauge, SpriteText gaugeValue, SpriteText lev, SpriteText levFx,
		uint beforeExp, uint afterExp, uint prevLev)
	{
		// The numbers start after this delay, and the eased count-up then lasts 0.5 seconds.
		yield return new WaitForSeconds(0.6f);
		
		TorchStringTable	st = TorchStringTable.Instance;
		float				expGain = (float)(afterExp - beforeExp);
		bool				showingLevelup = false;
		
		contentRoot.SetActive(true);
		content.Text = string.Format("{0} [#FFFF00]+{1}[#]", st.GetString("exp"), afterExp - beforeExp);
		lev.Text = string.Format(st.GetString("level_f"), prevLev);
		
		if (expGain > 0.0f)
		{
			float	accumTime = 0.0f;
			EZAnimation.Interpolator interpolator = EZAnimation.GetInterpolator( EZAnimation.EASING_TYPE.QuarticOut);
			uint	oldLevel = 0;
			
			while (accumTime < 0.500f)
			{
				accumTime += Time.deltaTime;
				// Each frame's eased exp value, moving from beforeExp toward afterExp with
				// QuarticOut, drives the gauge; a non-null result is the level reached when it
				// differs from the starting level.
				uint?	levelUp = animateExp((int)beforeExp, (int)interpolator( accumTime, beforeExp, expGain, 0.5f), gauge, gaugeValue);
					
				if (levelUp.HasValue && levelUp.Value != oldLevel)
				{
					lev.Text = string.Format(st.GetString("level_f"), levelUp.Value);
					levFx.Text = lev.Text;

					SpriteTransitionHandler		fx = levFx.gameObject.GetComponent<SpriteTransitionHandler>();
					if (fx != null)
					{
						fx.Play(0);
					}
					
					oldLevel = levelUp.Value;
				}
				
				// The level-up banner is queued once, on the first frame that reports a new level.
				if (showingLevelup == false && levelUp.HasValue)
				{
					showingLevelup = true;
					BannerController.EnqueueBannerAt(contentRoot.transform, "Game_Banner_Level_Up");
				}
					
				yield return null;
			}
		}
		
		// The final pass sets the gauge and labels to the exact end values.
		animateExp((int)beforeExp, (int)afterExp, gauge, gaugeValue);
		lev.Text = string.Format(st.GetString("level_f"), JDGameData.Level);
	}

	protected static uint?	animateExp(int startExp, int currExp, SpriteRoot gauge, SpriteText gaugeValue)
	{
		uint	lStart = JDLevelUpTable.GetLevel((uint)startExp);
		uint	lCurr = JDLevelUpTable.GetLevel((uint)currExp);
		uint	maxLevel = JDLevelUpTable.GetMaxLevel();
		
		uint	baseExp = 0, roundMin = 0;
		float	progress = 1.0f;
		
		// At the maximum level the previous level's range is looked up and the gauge stays full.
		// Otherwise progress is the fraction of the current level's range; for example, 150 within
		// 100..200 gives 0.5 and "50.0%".
		if (lCurr == maxLevel)
		{
			if (JDLevelUpTable.GetExp(lCurr - 1, ref baseExp, ref roundMin) == false)
			{
				return null;
			}
		}
		else
		{
			if (JDLevelUpTable.GetExp(lCurr, ref baseExp, ref roundMin) == false)
			{
				return null;
			}
			progress = (float)(currExp - baseExp) / (float)(roundMin - baseExp);
		}
		
		gauge.TruncateRight(progress);
		gaugeValue.Text = string.Format("{0:0.0}%", 100.0f * progress);
		
		// Returns null both when the table lookup fails and when the level has not changed.
		return (lStart != lCurr) ? lCurr : (uint?)null;
	}
	
	void enqueueExpBanner(uint beforeExp, uint afterExp, uint prevLevel)
	{
		BannerController.EnqueueBanner("Banner_Feature_Exp", delegate(BannerController ctrl) {

			// Banner slots: object 0 is the class icon, 1 the content root and 2 the gauge; texts
			// 0 to 3 are the content, gauge value, level and level effect.
			AutoSimpleSprite		charIcon = ctrl._objs[0].GetComponent<AutoSimpleSprite>();
			GameObject				contentRoot = ctrl._objs[1];
			
			charIcon.gameObject.SetActive(true);
			// Class types 2 to 5 select tiles 6 to 9; any other class uses tile 5.
			switch (JDGameData.GetSelCharClassType())
			{
			case 2:	charIcon.TileIndex = 6;	break;
			case 3:	charIcon.TileIndex = 7;	break;
			case 4:	charIcon.TileIndex = 8;	break;
			case 5:	charIcon.TileIndex = 9;	break;
			default:	charIcon.TileIndex = 5;	break;
			}
			
			ctrl._bannerSound = _soundBanner;
			// The content stays hidden until the coroutine's initial delay ends; the coroutine
			// runs on the banner controller.
			contentRoot.SetActive(false);
			ctrl.StartCoroutine(processLevelUpAnim(contentRoot, ctrl._texts[0], ctrl._objs[2].GetComponent<SpriteRoot>(), ctrl._texts[1], ctrl._texts[2], ctrl._texts[3], beforeExp, afterExp, prevLevel));
		});
	}
}
