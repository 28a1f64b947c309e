/*
 * Shows one HP bar for a tower character, held as a single tagged entry in the UIStackManager. The
 * static methods find that entry, and only CreatecharacterHP builds it, so the other calls do
 * nothing until it has run. setcharacterHP splits the HP fraction into five 20% bands, each with
 * its own colours and multiplier label, and fills the front gauge to the position inside the
 * current band. A shadow gauge trails behind and slides down linearly in Update, over the length
 * of the _characterHPAnim transition.
 */
using UnityEngine;

public class InGameTowerCharacterHPController : MonoBehaviour
{
	const string kUISTACK_TAG = "UISTACK_GTOWERHP";

	public SpriteText	  _characterName;
	public SpriteText       _multiply_text;
	public SpriteRoot		 _characterHPGauge;
	public SpriteRoot		 _characterHPBackGauge;
	public SpriteRoot		 _characterShadowGauge;

	public	SpriteTransitionHandler		_characterHPAnim;

	public	AutoSimpleSprite[]		_characterEnchantIcon;

	/// <summary>
	/// hpGauge holds the fill inside the current band, not overall HP; hpBgGaugeStart and
	/// hpBgGaugeNow are the shadow's slide start and current fill, and hpBgAnimStart is when the
	/// slide began.
	/// </summary>
	float		hpBgAnimStart = 0.0f;
	float		hpGauge = 1.0f;
	float		hpBgGaugeStart = 1.0f;
	float		hpBgGaugeNow = 1.0f;
	float		hpBgAnimDuration = 0.4f;

	void Awake()
	{
		// Uses the transition's length so the shadow slide ends with the played animation.
		hpBgAnimDuration = _characterHPAnim.GetBatchDuration();
	}

	void Update()
	{
		// Runs only while the shadow is above the front gauge; once it reaches or passes it, the
		// slide stops.
		if (hpGauge < hpBgGaugeNow)
		{
			EZAnimation.Interpolator _interpLiner = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear);
			hpBgGaugeNow = _interpLiner(Time.time - hpBgAnimStart, hpBgGaugeStart,
				hpGauge - hpBgGaugeStart, hpBgAnimDuration);
			_characterShadowGauge.TruncateRight(hpBgGaugeNow);
		}
	}

	void	initcharacterHP(string extcharacterName)
	{
		_characterName.Text=extcharacterName;
		setcharacterHP(1.0f, 1.0f);
	}

	void	setcharacterHP(float curr, float max)
	{
		// Example: curr 70, max 100 gives 0.7, which falls in the 0.6 band: (0.7-0.6)/0.2 = 0.5,
		// label "x4", blue front and yellow back.
		hpGauge = Mathf.Clamp01(curr / max);

		// Full HP keeps a fill of 1 with the same colour front and back.
		if (hpGauge >= 1.0f)
		{
			_multiply_text.Text = ("x5");
			_multiply_text.Color = Color.white;
			_characterHPGauge.Color = new Color(0.4392157f, 0.1882353f, 0.627451f);
			_characterHPBackGauge.Color = new Color(0.4392157f, 0.1882353f, 0.627451f);
		}
		else if (hpGauge >= 0.8f)
		{
			hpGauge = (hpGauge - 0.8f) / 0.2f;
			_multiply_text.Color = Color.white;
			_multiply_text.Text = ("x5");
			_characterHPGauge.Color = new Color(0.4392157f, 0.1882353f, 0.627451f);
			_characterHPBackGauge.Color = new Color(0.07450981f, 0.0f, 1.0f);
		}
		else if (hpGauge >= 0.6f)
		{
			_multiply_text.Color = Color.black;
			hpGauge = (hpGauge - 0.6f) / 0.2f;
			_multiply_text.Text = ("x4");
			_characterHPGauge.Color = new Color(0.07450981f, 0.0f, 1.0f);
			_characterHPBackGauge.Color = new Color(1.0f, 1.0f, 0.0f);
		}
		else if (hpGauge >= 0.4f)
		{
			_multiply_text.Color = Color.black;
			hpGauge = (hpGauge - 0.4f) / 0.2f;
			_multiply_text.Text = ("x3");
			_characterHPGauge.Color = new Color(1.0f, 1.0f, 0.0f);
			_characterHPBackGauge.Color = new Color(1.0f, 0.7529412f, 0.0f);
		}
		else if (hpGauge >= 0.2f)
		{
			_multiply_text.Color = Color.black;
			hpGauge = (hpGauge - 0.2f) / 0.2f;
			_multiply_text.Text = ("x2");
			_characterHPGauge.Color = new Color(1.0f, 0.7529412f, 0.0f);
			_characterHPBackGauge.Color = new Color(1.0f, 0.0f, 0.0f);
		}
		else
		{
			_multiply_text.Color = Color.black;
			hpGauge = hpGauge / 0.2f;
			_multiply_text.Text = (string.Empty);
			_characterHPGauge.Color = new Color(1.0f, 0.0f, 0.0f);
			_characterHPBackGauge.Color = Color.black;
		}
		_characterHPGauge.TruncateRight(hpGauge);

		// If the new fill is at or above the shadow's start, as after a heal or on entering a
		// lower band, the shadow jumps to it. Otherwise it slides from where it currently is, for
		// example from 0.5 down to 0.3.
		if (hpGauge >= hpBgGaugeStart)
		{
			hpBgGaugeStart = hpGauge;
			hpBgGaugeNow = hpGauge;
		}
		else
		{
			hpBgGaugeStart = hpBgGaugeNow;
			hpBgAnimStart = Time.time;

			_characterHPAnim.Play(0.0f);
		}
	}

    void    showcharacterHPEnchant(TorchMobAIController.AIContext aiContext)
    {
        // _idx counts filled icon slots, so each icon takes the next slot and the icon list must
        // fit in _characterEnchantIcon.
        int _idx = 0;
        int _enchType = aiContext._currEnchantType;

        // An enchant type of zero or below shows no icons.
        if (_enchType > 0)
        {
            foreach (TorchMobAIController.EnchantContext _enchCtx in aiContext._enchantList)
            {
                if (_enchCtx.enchantIndex == _enchType)
                {
                    foreach (int _enchIcon in _enchCtx._enchantIconList)
                    {
                        AutoSimpleSprite _selectedGaugeCtrl = _characterEnchantIcon[_idx++];

                        _selectedGaugeCtrl.gameObject.SetActive(true);

                        _selectedGaugeCtrl.TileIndex = _enchIcon;
                    }

                    // Only the first context whose enchantIndex matches is used.
                    break;
                }
            }
        }

        // Hides every slot not filled above.
        for(; _idx < _characterEnchantIcon.Length; ++_idx)
        {
            _characterEnchantIcon[_idx].gameObject.SetActive(false);
        }
    }

	/////////////////////////////////////////////////////////////////
	// static
	static InGameTowerCharacterHPController		getCtrl(bool forceCreate = false)
	{
		UIStackManager _instanceMng = UIStackManager.Instance;
		if (_instanceMng != null)
		{
			GameObject _ctrl = _instanceMng.ObjectByTag(kUISTACK_TAG);
			// A lookup alone never creates; only forceCreate instantiates the prefab.
			if (_ctrl == null && forceCreate)
			{
				_ctrl = _instanceMng.InstantiateWithCachedPrefab(
					"Game_TowerCharacterHP", null);

				if (_ctrl != null)
				{
					// Registers the new object under the tag, places it behind the "UICAM_PAUSE"
					// layer, then repositions the stack.
					_instanceMng.AddNearest( kUISTACK_TAG, _ctrl, 0.0f);
					_instanceMng.MakeFarther(_ctrl, "UICAM_PAUSE");
					_instanceMng.Position(false);
				}
				else
				{
					Debug.LogError("failed to load prefab :: Game_TowerCharacterHP");
				}
			}

			if (_ctrl != null)
				return _ctrl.GetComponent<InGameTowerCharacterHPController>();
		}
		else
		{
			Debug.LogError("not found UIStackManager::singleton");
		}
		return null;
	}

	public static void			CreatecharacterHP(string extcharacterName)
	{
		InGameTowerCharacterHPController _ctrl = getCtrl(true);

		if (_ctrl != null)
		{
			_ctrl.initcharacterHP(extcharacterName);
		}
	}

	public static void		DestroycharacterHP()
	{
		InGameTowerCharacterHPController _ctrl = getCtrl();
		UIStackManager _instanceMng = UIStackManager.Instance;
		if (_ctrl != null && _instanceMng != null)
		{
			// Takes the object off the stack before destroying it so the manager does not keep a
			// destroyed entry.
			_instanceMng.RemoveByObject(_ctrl.gameObject);
			GameObject.Destroy(_ctrl.gameObject);
		}
	}

	public static void		SetVisible(bool v)
    {
        InGameTowerCharacterHPController _ctrl = getCtrl();
        if (_ctrl != null )
        {
            _ctrl.gameObject.SetActive(v);
        }
    }

    public static void ShowEnchant(TorchMobAIController.AIContext aiContext)
    {
        InGameTowerCharacterHPController _ctrl = getCtrl();
        if (_ctrl != null)
        {
            // Activates the bar even if SetVisible(false) hid it.
            _ctrl.gameObject.SetActive(true);

            _ctrl.showcharacterHPEnchant(aiContext);
        }
    }

	public static void			SetHP(float curr, float max)
	{
		InGameTowerCharacterHPController _ctrl = getCtrl();
		if (_ctrl != null)
		{
			// Does nothing if the bar has not been created.
			_ctrl.setcharacterHP(curr, max);
		}
	}
}
