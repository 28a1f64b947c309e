/*
 * Runs the player HUD: HP and MP gauges with lagging background bars, an experience gauge, a
 * vertical rage gauge with a flush effect at its fill line, a rage combo counter and booster
 * icons. Awake fetches the background animators and calls Reset to set defaults. Start records the
 * combo digits' and face's rest positions, which the combo animations restore. Update slides each
 * background bar down toward its front gauge over a fixed 0.4 seconds: linearly for HP and with a
 * cubic-in ease for MP.
 */
using UnityEngine;
using obritia.Common;

public class InGameCharStatController : MonoBehaviour
{
	public AutoSimpleSprite 	CharFace;
	public SpriteTransitionHandler CharFaceFx;
	public SpriteText 			CharName;
	public SpriteText 			CharLevel;
	public SpriteRoot 			CharHPGauge;
	public SpriteRoot 			CharHPGaugeBG;
	public SpriteRoot 			CharMPGauge;
	public SpriteRoot 			CharMPGaugeBG;
	public SpriteRoot 			CharExpGauge;

	public GameObject			Exp2xIcon;
	public GameObject			Speed2xIcon;         // Jira.BGT3K-1360
	
	/// <summary>
	/// Looked up under the face on the first Reset, and destroyed if found.
	/// </summary>
	private UIButton			TestButton;

	private float 				hpGauge = 1.0f;
	private float				hpBgAnimStart;
	private float 				hpBgGaugeStart = 1.0f, 
								hpBgGaugeNow = 1.0f;
	private SpriteTransitionHandler
								hpGaugeBgAnim;

	private float 				mpGauge = 1.0f;
	private float				mpBgAnimStart;
	private float 				mpBgGaugeStart = 1.0f, 
								mpBgGaugeNow = 1.0f;
	private SpriteTransitionHandler
								mpGaugeBgAnim;
	
	private float 				expGauge = 1.0f;
	
	public AutoSimpleSprite		RageGaugeBackground;
	public AutoSimpleSprite		RageGaugeForeground;
	public float				RageGaugeOffsetTop;
	public float				RageGaugeOffsetBottom;
	public TileAnimationHandler RageFlushAnimation;
	
	public GameObject			RageComboX;
	public AutoSimpleSprite		RageCombo1;
	public AutoSimpleSprite		RageCombo10;
	public AutoSimpleSprite		RageCombo100;

	protected bool				rageActiveValue;
	protected float				rageGaugeValue;
	protected int				rageComboCountValue;
	
	/// <summary>
	/// Rest positions captured in Start. They are restored before each combo animation and when its
	/// scale tween ends, because the punch tween shifts the digit sideways.
	/// </summary>
	private Vector3				posCombo1;
	private Vector3				posCombo10;
	private Vector3				posCombo100;
	private Vector3				posFace;
	
	/// <summary>
	/// The fill is mapped into the band between the bottom and top offsets. For example, height
	/// 100, top 10, bottom 20 and value 0.5 give (70 × 0.5 + 20) / 100 = 0.55. Value 0 gives 0.2
	/// and value 1 gives 0.9.
	/// </summary>
	public float RageGauge
	{
		get { return rageGaugeValue; }
		set 
		{
			rageGaugeValue = Mathf.Clamp01(value);
			SpriteRoot		sr = RageGaugeForeground.GetComponent<SpriteRoot>();
			float			truncateTopNow = (sr.height - RageGaugeOffsetTop - RageGaugeOffsetBottom) * rageGaugeValue;
			truncateTopNow = (truncateTopNow + RageGaugeOffsetBottom) / sr.height;
			sr.TruncateTop(truncateTopNow);
			
			if(rageActiveValue) { repositionFlushAnimation(); }
		}
	}

	/// <summary>
	/// Negative counts become 0, which hides the whole counter.
	/// </summary>
	public int RageComboCount
	{
		get { return rageComboCountValue; }
		set 
		{ 
			rageComboCountValue = value;
			if(rageComboCountValue < 0) { rageComboCountValue = 0; }
			if(rageComboCountValue == 0)
			{
				RageComboX.SetActive(false);
				RageCombo1.gameObject.SetActive(false);
				RageCombo10.gameObject.SetActive(false);
				RageCombo100.gameObject.SetActive(false);
			}
			else
			{
				RageComboX.SetActive(true);
				RageCombo1.transform.localPosition = posCombo1;
				RageCombo10.transform.localPosition = posCombo10;
				RageCombo100.transform.localPosition = posCombo100;
				
				// Digits fill from the RageCombo100 slot outward. Below 10, that slot shows the
				// ones digit. For 10–99 it shows tens and RageCombo10 shows ones. For 257, the
				// slots show 2, 5 and 7 in RageCombo100, RageCombo10 and RageCombo1.
				if(rageComboCountValue < 10)
				{
					RageCombo1.gameObject.SetActive(false);
					RageCombo10.gameObject.SetActive(false);
					animateComboCount(RageCombo100, rageComboCountValue);
				}
				else if(rageComboCountValue < 100)
				{
					RageCombo1.gameObject.SetActive(false);
					animateComboCount(RageCombo10, rageComboCountValue % 10);
					animateComboCount(RageCombo100, rageComboCountValue / 10);
				}
				else
				{
					animateComboCount(RageCombo1, rageComboCountValue % 10);
					animateComboCount(RageCombo10, (rageComboCountValue / 10) % 10);
					animateComboCount(RageCombo100, rageComboCountValue / 100);
				} 
			} 
		}
	}

	public float HPGauge
	{
		get { return hpGauge; }
		set 
		{
			hpGauge = Mathf.Clamp01(value);
			CharHPGauge.TruncateRight(hpGauge);
			
			// Same lag rule as the boss bar: a rise snaps the background, while a drop restarts
			// the slide from its current position.
			if(hpGauge >= hpBgGaugeStart)
			{
				hpBgGaugeStart = hpGauge;
				hpBgGaugeNow = hpGauge;
			}
			else
			{
				hpBgGaugeStart = hpBgGaugeNow;
				hpBgAnimStart = Time.time;
				// The handler came from GetComponent in Awake and may be absent, in which case
				// only Update's slide runs.
				if (hpGaugeBgAnim != null)
                    hpGaugeBgAnim.Play(0.0f);
			}
		}
	}

	public float MPGauge
	{
		get { return mpGauge; }
		set 
		{
			mpGauge = Mathf.Clamp01(value);
			CharMPGauge.TruncateRight(mpGauge);
			if(mpGauge >= mpBgGaugeStart)
			{
				mpBgGaugeStart = mpGauge;
				mpBgGaugeNow = mpGauge;
			}
			else
			{
				mpBgGaugeStart = mpBgGaugeNow;
				mpBgAnimStart = Time.time;
				if (mpGaugeBgAnim != null)
                    mpGaugeBgAnim.Play(0.0f);
			}
		}
	}

	public float ExpGauge
	{
		get { return expGauge; }
		set 
		{
			expGauge = Mathf.Clamp01(value);
			CharExpGauge.TruncateRight(expGauge);
		}
	}

	public string Name
	{
		set { CharName.Text = value; }
		get { return CharName.Text; }
	}
	
	public string Level
	{
		set { CharLevel.Text = value; }
		get { return CharLevel.Text; }
	}

	public bool RageActive
	{
		get { return rageActiveValue; }
		set
		{
			// Applies only on a change, so the face animation does not replay for repeated sets.
			if(rageActiveValue != value)
			{
				setRageActiveImpl(value);
			}
		}
	}

	void Awake()
	{
        hpGaugeBgAnim = CharHPGaugeBG.gameObject.GetComponent<SpriteTransitionHandler>();
        mpGaugeBgAnim = CharMPGaugeBG.gameObject.GetComponent<SpriteTransitionHandler>();
		// Reset runs before Start has cached positions; that is fine because setting the combo
		// count to 0 only hides objects.
		Reset();
	}
	
	void Start()
	{
		posCombo1 = RageCombo1.transform.localPosition;
		posCombo10 = RageCombo10.transform.localPosition;
		posCombo100 = RageCombo100.transform.localPosition;
		posFace = CharFace.transform.localPosition;
	}

	void Update()
	{
		if(hpGauge < hpBgGaugeNow)
		{
			EZAnimation.Interpolator 	ip = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear);
			
			// Duration is fixed at 0.4 here, unlike the boss bar, which reads it from its
			// transition handler.
			hpBgGaugeNow = ip(Time.time - hpBgAnimStart, hpBgGaugeStart, hpGauge - hpBgGaugeStart, 0.4f);
			CharHPGaugeBG.TruncateRight(hpBgGaugeNow);
		}
		if(mpGauge < mpBgGaugeNow)
		{
			EZAnimation.Interpolator 	ip = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.CubicIn);
			
			mpBgGaugeNow = ip(Time.time - mpBgAnimStart, mpBgGaugeStart, mpGauge - mpBgGaugeStart, 0.4f);
			CharMPGaugeBG.TruncateRight(mpBgGaugeNow);
		}
	}

	private void setRageActiveImpl(bool value, bool withAnim = true)
	{
		rageActiveValue = value;
		if(value)
		{
			// Active rage uses tiles 2 and 3 for background and foreground; inactive uses 0 and 1.
			RageGaugeBackground.TileIndex = 2;
			RageGaugeForeground.TileIndex = 3;
			if(withAnim) { animateFace(1); }
		}
		else
		{
			RageGaugeBackground.TileIndex = 0;
			RageGaugeForeground.TileIndex = 1;
			if(withAnim) { animateFace(0); }
		}
		refreshFlushAnimation();
	}
	
	public void Reset()
	{
		HPGauge = 1.0f;
		MPGauge = 1.0f;
		ExpGauge = 1.0f;
		
		Level = "1";

		// Calls the implementation directly so the state is forced off even if already false, and
		// without the face animation.
		setRageActiveImpl(false, false);
		RageComboCount = 0;
		// Set after rage is turned off, so the flush effect is not repositioned.
		RageGauge = 0;
		
		// 경험치 부스터.
		if (JDConfig.Instance.IsSingleNormal() == true)
			Exp2xIcon.SetActive(CampaignManager.Instance.IsExpBooster());
		else
			Exp2xIcon.SetActive(false);
        
        // Jira.BGT3K-1360
        if (JDConfig.Instance.IsSingleNormal() == true)
        {
			// The speed icon sits right of the experience icon when that is shown, and takes the
			// experience icon's place otherwise.
			Speed2xIcon.SetActive(CampaignManager.Instance.IsSpdBooster());
            
            if (Exp2xIcon.activeSelf)
                UIUtility.PositionObject(Exp2xIcon, UIUtility.PositionDir.DIR_RIGHT, Speed2xIcon, 0.0f);
            else
				UIUtility.MoveToTransform2D(Speed2xIcon.transform, Exp2xIcon.transform);
        }
        else
			Speed2xIcon.SetActive(false);

		
		
		if(null == TestButton)
		{
			TestButton = CharFace.transform.GetComponentInChildren<UIButton>();
			if(null != TestButton)
			{
				GameObject.Destroy(TestButton.gameObject);
				TestButton = null;
			}
		}
	}
	
	public void HideRageGauge()
	{
		RageGaugeBackground.gameObject.SetActive(false);
	}
	
	private void animateComboCount(AutoSimpleSprite sprite, int spriteIndex)
	{
		GameObject		cobj = sprite.gameObject;
		// Any running tween on the digit is stopped first. The digit then scales from 2× to 1×
		// over 0.6s with a cubic-out ease while punching 40 units right.
		sprite.TileIndex = spriteIndex;
		cobj.SetActive(true);
		EZAnimator.instance.Stop(cobj);
		AnimateScale.Do(	
			cobj, EZAnimation.ANIM_MODE.FromTo, 2.0f * Vector3.one, Vector3.one,
			EZAnimation.cubicOut, 0.6f, 0.0f, null, animateComboCountEnd);
		PunchPosition.Do(
			cobj, 40 * Vector3.right, 0.6f, 0.0f, null, null);
	}
	
	private void animateComboCountEnd(EZAnimation anim)
	{
		// Only the scale tween carries this callback. Its subject identifies which digit to put
		// back at its rest position.
		AnimateScale 	animate = anim as AnimateScale;
		if(animate != null)
		{
			GameObject		cobj = (GameObject)animate.GetSubject();
			if(cobj == RageCombo1.gameObject) { cobj.transform.localPosition = posCombo1; }
			else if(cobj == RageCombo10.gameObject) { cobj.transform.localPosition = posCombo10; }
			else if(cobj == RageCombo100.gameObject) { cobj.transform.localPosition = posCombo100; }
		}
	}

	protected void repositionFlushAnimation()
	{
		Vector3		pos = RageFlushAnimation.transform.localPosition;
		SpriteRoot	srFore = RageGaugeForeground.GetComponent<SpriteRoot>();
		SpriteRoot	srFlush = RageFlushAnimation.GetComponent<SpriteRoot>();
		
		// Places the flush effect at the fill line, raised by half its own height. With height
		// 100, top 10, bottom 20 and value 0, y is 10 − 70 + half the flush height.
		pos.y = RageGaugeOffsetTop - (srFore.height - RageGaugeOffsetTop - RageGaugeOffsetBottom) * (1 - rageGaugeValue) + (srFlush.height / 2);
		RageFlushAnimation.transform.localPosition = pos;
	}
	
	protected void refreshFlushAnimation()
	{
		if(rageActiveValue)
		{
			RageFlushAnimation.gameObject.SetActive(true);
			repositionFlushAnimation();
			// Started only if idle, so repeated refreshes while rage is active do not restart the
			// animation.
			if(RageFlushAnimation.Playing == false) { RageFlushAnimation.Play(0); }
		}
		else
		{
			RageFlushAnimation.Stop();
			RageFlushAnimation.gameObject.SetActive(false);
		}
	}
	
	private void animateFace(int spriteIndex)
	{
		// Tile 1 is the rage face and tile 0 the normal face.
		CharFace.TileIndex = spriteIndex;
		CharFaceFx.Play(0.0f);
	}
}
