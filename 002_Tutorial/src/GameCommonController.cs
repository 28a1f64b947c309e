/*
 * Keeps the in-game HUD up to date: the player's HP, MP and experience gauges, the portrait, the
 * charge gauge, hurt effects, name tags over other player characters, and floating HP bars over
 * mobs. Name tags and HP bars are pooled. A tag or bar is taken from its stack or instantiated
 * when first shown, tracked in a dictionary keyed by character or object ID, and pushed back when
 * hidden. Callers drive HP bars through ShowHP. Each bar then stays on screen for a timer that
 * ShowHP resets, and LateUpdate moves the bar above its target every frame and returns it to the
 * pool once the timer runs out or the target is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameCommonController : UIStackContent
{
	public enum SkillGroup
	{
		GROUP_NORMAL		= 0,
		GROUP_ESCAPE		= 1,
		GROUP_DEALING		= 2,
		GROUP_UTIL			= 3,
		GROUP_ULTIMATE		= 4
	};

	public enum DefenseType
	{
		TYPE_BLOCK			= 0,
		TYPE_DODGE			= 1,
		TYPE_RESIST			= 2
	};

	/// <summary>
	/// The value of each entry is the tile index of the HP bar background, so the order must match
	/// the tiles in the sprite.
	/// </summary>
	protected enum MobHPType
	{
		TYPE_NORMAL			= 0,
		TYPE_CHIEF			= 1,
		TYPE_ELITE			= 2
	};

	[System.Serializable]
	public class SkillButtonController
	{
		public int					SkillGroup;
		public TileButtonHandler	SkillButton;
		public float				ActivateEffectStart;
		public TileAnimationHandler	ActivateEffect;
		public TileAnimationHandler	TouchEffect;
		public SpriteText			CoolText;
		protected SkillInputDelegate	inputDelegate;
	};

	//////////////////////////////////////////////////////////////////////////
	// class MobHPInfo
	//////////////////////////////////////////////////////////////////////////
	protected class MobHPInfo
	{
		private const float	HPShowDuration			= 5f;
		private const float	HPDisplayOffsetRatio	= 1.25f;

		// HP bar
		public SpriteRoot			HPBar;
		public AutoSimpleSprite		HPBG;

		public Transform			Target;
		public float				ShowDuration;
		public bool					UseColliderCenter;
		/// <summary>
		/// Key into _mobObjIDToInfo. It must still hold the bound ID when the bar is released, so
		/// that the dictionary entry can be found.
		/// </summary>
		public uint					ObjectID;		// for garbage

		/// <summary>
		/// Parents the bar instance under the HUD and aligns it. The background sprite is taken
		/// from the first child, so the prefab must have at least one child with an
		/// AutoSimpleSprite.
		/// </summary>
		public MobHPInfo(Transform trans, Transform parent)
		{
			trans.parent	= parent;
			trans.position	= parent.position;
			trans.rotation	= parent.rotation;
			HPBar			= trans.GetComponent<SpriteRoot>();
			HPBG			= trans.GetChild(0).GetComponent<AutoSimpleSprite>();
		}

		/// <summary>
		/// Picks a scale and background tile from the mob grade: elite gets 1.30 and tile 2, chief
		/// gets 1.16 and tile 1, and every other grade or non-mob keeps 1.0 and tile 0.
		/// </summary>
		public void Apply(TorchCharacterController ctrl)
		{
			float f		= 1.0f;
			int tileIdx	= 0;

			// setup 
			ObjectID	= ctrl.GetObjectId();
			Target		= ctrl.transform;

			// is mobAI
			TorchMobAIController mobAI	= ctrl as TorchMobAIController;
			if (mobAI != null)
			{
				UseColliderCenter		= mobAI._displayHPColliderCenter;
				switch( mobAI.aiGrade )
				{
				case TorchMobAIController.AIGrade.Grade_Elite:
					f				= 1.30f;
					tileIdx			= (int)MobHPType.TYPE_ELITE;
					break;
				case TorchMobAIController.AIGrade.Grade_Chief:
					f				= 1.16f;
					tileIdx			= (int)MobHPType.TYPE_CHIEF;
					break;
				
				}
			}
			else
			{
				UseColliderCenter			= false;
			}

			// inits
			HPBar.transform.localScale	= Vector3.one * f;
			HPBG.TileIndex				= tileIdx;
			HPBar.gameObject.SetActive( true );
		}

		/// <summary>
		/// Each HP change restarts the 5-second display timer. The background is cut to the HP
		/// ratio, so 30 of 120 HP shows the left quarter.
		/// </summary>
		public void Update(float currHP, float maxHP)
		{
			ShowDuration				= HPShowDuration;
			HPBG.TruncateRight( currHP/maxHP );
		}

		/// <summary>
		/// Returns false once the timer has run out or the target is destroyed, which tells the
		/// controller's LateUpdate to release this bar.
		/// </summary>
		public bool LateUpdate()
		{
			if (ShowDuration > 0 && Target != null)
			{
				ShowDuration	-= Time.deltaTime;

				Vector3 pos;
				if (UseColliderCenter)
				{
					pos			= Target.GetComponent<Collider>().bounds.center;
					pos.y		= Target.position.y;
				}
				else
				{
					pos			= Target.position;
				}
				// Raises the bar by 1.25 times the collider height, so a collider 2 units tall
				// puts the bar 2.5 units above its base point. The target is expected to have a
				// Collider.
				HPBar.transform.position	= pos + HPDisplayOffsetRatio * Target.GetComponent<Collider>().bounds.size.y * Vector3.up;

				return	true;
			}
			return	false;
		}

		/// <summary>
		/// Clearing ObjectID and Target makes a pooled bar idle until Apply binds it again.
		/// </summary>
		public void Clear()
		{
			ObjectID		= 0;
			Target			= null;
			HPBar.gameObject.SetActive( false );
		}
	};

	//////////////////////////////////////////////////////////////////////////
	// public field
	//////////////////////////////////////////////////////////////////////////
	public delegate void SkillInputDelegate(ref POINTER_INFO ptr, int skillInputIndex);

	//////////////////////////////////////////////////////////////////////////
	// reference
	//////////////////////////////////////////////////////////////////////////
	// Character HP, MP
	private float _hpGauge					= 1.0f;
	/// <summary>
	/// Values are clamped to 0..1 before the sprite is truncated, so 1.4 shows a full bar and -0.2
	/// an empty one.
	/// </summary>
	public float HPGauge
	{
		get { return _hpGauge; }
		set
		{
			_hpGauge					= Mathf.Clamp01( value );
			_charHPGauge.TruncateRight( _hpGauge );
		}
	}

	private float _mpGauge					= 1.0f;
	public float MPGauge
	{
		get { return _mpGauge; }
		set
		{
			_mpGauge					= Mathf.Clamp01( value );
			_charMPGauge.TruncateRight( _mpGauge );
		}
	}

	private float _expGauge					= 1.0f;
	public float ExpGauge
	{
		get { return _expGauge; }
		set
		{
			_expGauge					= Mathf.Clamp01( value );
			_charExpGauge.TruncateRight( _expGauge );
		}
	}

	public string CharLevel
	{
		get { return _charLevel.Text; }
		set
		{
			_charLevel.Text				= value;
		}
	}

	// Character Level
	public AutoSimpleSprite _charFace;
	public SpriteTransitionHandler _charFaceAnim;
	public SpriteText _charLevel;
	public SpriteRoot _charHPGauge;
	public SpriteRoot _charMPGauge;
	public SpriteRoot _charExpGauge;

	// Joystick Position
	public GameObject _joystickBase;
	public GameObject _joystickKnob;

	// PC name prefab
	public GameObject _pcNamePrefab;
	
	// Character class
	private TorchItemDef.CharClass _charClass;

	/// <summary>
	/// Name tags that are not attached to any character, ready for reuse.
	/// </summary>
	private Stack<GamePCNameController>	_pcNameStack					= new Stack<GamePCNameController>();
	private Dictionary<TorchPCSimulatedController, GamePCNameController> _pcToName	= new Dictionary<TorchPCSimulatedController, GamePCNameController>();

	/// <summary>
	/// Sets the portrait's base tile: 0 for Warrior and 2 for Kunoichi. Any other class hides the
	/// portrait.
	/// </summary>
	public TorchItemDef.CharClass CharClass
	{
		get { return _charClass; }
		set
		{
			_charClass	= value;

			switch( _charClass )
			{
			case TorchItemDef.CharClass.Warrior:
				_charFace.TileIndex		= 0;
				_charFace.gameObject.SetActive( true );
				break;
			case TorchItemDef.CharClass.Kunoichi:
				_charFace.TileIndex		= 2;
				_charFace.gameObject.SetActive( true );
				break;
			default:
				_charFace.gameObject.SetActive( false );
				break;
			}
		}
	}

	protected bool	_rageActive				= false;
	/// <summary>
	/// Acts only on an actual change. Rage moves the portrait one tile past its class base (Warrior
	/// 0 to 1, Kunoichi 2 to 3). Other classes return before the face animation plays.
	/// </summary>
	public virtual bool RageActive
	{
		get { return _rageActive; }
		set
		{
			if (_rageActive != value)
			{
				_rageActive					= value;

				switch (_charClass)
				{
				case TorchItemDef.CharClass.Warrior:
					_charFace.TileIndex		= _rageActive ? 1 : 0;
					break;
				case TorchItemDef.CharClass.Kunoichi:
					_charFace.TileIndex		= _rageActive ? 3 : 2;
					break;
				default:
					return;
				}

				_charFaceAnim.Play();
			}
		}
	}

	private bool	_initialized			= false;

	//////////////////////////////////////////////////////////////////////////
	// charge attack gauge
	//////////////////////////////////////////////////////////////////////////
	public SpriteRoot _chargeGauge;

	public GameObject _hurtHit;
	public SpriteTransitionHandler _hurtLowHP;

	private float _chargeGaugeValue			= 0.0f;

	//////////////////////////////////////////////////////////////////////////
	// mob hp stack (pool)
	//////////////////////////////////////////////////////////////////////////
	public GameObject	_mobHPPrefab;
	/// <summary>
	/// Idle HP bars, the bars currently shown keyed by object ID, and a per-frame scratch list used
	/// by LateUpdate.
	/// </summary>
	private Stack<MobHPInfo>					_mobHPPool				= new Stack<MobHPInfo>();
	private Dictionary<uint, MobHPInfo>			_mobObjIDToInfo			= new Dictionary<uint, MobHPInfo>();
	private List<MobHPInfo>						_mobHPList				= new List<MobHPInfo>();

	//////////////////////////////////////////////////////////////////////////
	// instance
	//////////////////////////////////////////////////////////////////////////
	public static GameCommonController		Instance
	{
		get
		{
			UIStackManager uim	= UIStackManager.Instance;

			if (uim != null)
			{
				GameObject _obj	= uim.ObjectByTag( "UISTACK_GCOMMON" );
				if (_obj != null)
				{
					return _obj.GetComponent<GameCommonController>();
				}
			}
			return null;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// api
	//////////////////////////////////////////////////////////////////////////
	public override bool OnUIStackManagerBack()
	{
		return	false;
	}

	/// <summary>
	/// On show, reuses the tag already attached to the character or takes one from the pool
	/// (instantiating only when the pool is empty), and attaches it under the character. Refresh
	/// runs on every show call, while Show runs only on first attachment. On hide, the tag is
	/// parented back to the HUD and pooled.
	/// </summary>
	public void ShowPCName(TorchPCSimulatedController ctrl, bool v)
	{
		GamePCNameController nameCtrl;
		if (v)
		{
			if (!_pcToName.TryGetValue( ctrl, out nameCtrl ))
			{
				if (_pcNameStack.Count > 0)
				{
					nameCtrl		= _pcNameStack.Pop();
				}
				else
				{
					GameObject newNameObj	= GameObject.Instantiate( _pcNamePrefab ) as GameObject;
					nameCtrl				= newNameObj.GetComponent<GamePCNameController>();
				}

				_pcToName.Add( ctrl, nameCtrl );

				Transform nameTr		= nameCtrl.transform;
				nameTr.parent			= ctrl.transform;
				nameTr.localPosition	= Vector3.zero;
				nameTr.localRotation	= Quaternion.identity;

				nameCtrl.Show( ctrl );
			}

			nameCtrl.Refresh( ctrl );
		}
		else if (_pcToName.TryGetValue( ctrl, out nameCtrl ))
		{
			Transform nameTr		= nameCtrl.transform;
			nameTr.parent			= transform;
			_pcToName.Remove( ctrl );

			_pcNameStack.Push( nameCtrl );
		}
	}

	public void ShowHurtHit()
	{
		_hurtHit.SetActive( true );
	}

	/// <summary>
	/// Hiding also deactivates the effect's object, so a later Play must run on an object whose
	/// activation is handled elsewhere.
	/// </summary>
	public void ShowHurtLowHP(bool v)
	{
		if (v)
		{
			_hurtLowHP.Play();
		}
		else
		{
			_hurtLowHP.Stop();
			_hurtLowHP.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Starting and stopping by name is what lets StopCoroutine find the earlier run, so only one
	/// charge gauge runs at a time.
	/// </summary>
	public void StartChargeGauge(float maxDuration)
	{
		StopCoroutine( "processChargeGauge" );
		StartCoroutine( "processChargeGauge", maxDuration );
	}

	public float GetCharged()
	{
		return	_chargeGaugeValue;
	}

	/// <summary>
	/// Leaves _chargeGaugeValue as it was, so GetCharged keeps returning the last charge after a
	/// reset.
	/// </summary>
	public void ResetChargeGauge()
	{
		StopCoroutine( "processChargeGauge" );
		_chargeGauge.gameObject.SetActive( false );
	}

	/// <summary>
	/// Fills the gauge by elapsed time. With maxDuration 2 and 0.5 s elapsed, the value is 0.25.
	/// The loop ends before it computes a ratio at or past maxDuration, so the stored value stays
	/// below 1.
	/// </summary>
	IEnumerator	processChargeGauge(float maxDuration)
	{
		float accumTime		= 0;
		TorchPCLocalController pcCtrl = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
		_chargeGaugeValue	= 0;

		_chargeGauge.gameObject.SetActive( true );
		while (accumTime < maxDuration)
		{
			_chargeGaugeValue	= Mathf.Min( accumTime/maxDuration, 1f );
			_chargeGauge.TruncateRight( _chargeGaugeValue );
			yield return null;
			accumTime		+= Time.deltaTime;
		}

		_chargeGauge.gameObject.SetActive( false );
	}

	/// <summary>
	/// Reuses an idle bar when there is one. Otherwise it instantiates the prefab and parents it
	/// under this HUD.
	/// </summary>
	private MobHPInfo getCachedHPInfo(Transform targetTrans)
	{
		MobHPInfo info;
		if (_mobHPPool.Count > 0)
		{
			info			= _mobHPPool.Pop();
		}
		else
		{
			info			= new MobHPInfo( (Instantiate( _mobHPPrefab, Vector3.zero, Quaternion.identity ) as GameObject).transform, transform );
		}

		return info;
	}

	/// <summary>
	/// The dictionary entry must be removed before Clear, because Clear zeroes the ObjectID used as
	/// the key.
	/// </summary>
	private void releaseHPInfo(MobHPInfo info)
	{
		_mobObjIDToInfo.Remove( info.ObjectID );
		info.Clear();
		_mobHPPool.Push( info );
	}

	/// <summary>
	/// A bar that is already shown is released instead of updated when HP falls below 0.01. A new
	/// bar is bound and registered before its first Update. Hiding a character that has no bar does
	/// nothing.
	/// </summary>
	public void ShowHP(TorchCharacterController target, bool v)
	{
		TorchCharacterController ctrl	= target.GetComponent<TorchCharacterController>();

		if (v)
		{
			uint objID					= 0;
			float currHP				= 0;
			float maxHP					= 1;

			if (ctrl != null)
			{
				objID					= ctrl.GetObjectId();
				currHP					= ctrl._currHP;
				maxHP					= ctrl._MaxHP;
			}

			MobHPInfo info;
			if (_mobObjIDToInfo.TryGetValue( objID, out info ))
			{
				if (currHP < 0.01f)
				{
					releaseHPInfo( info );
					return;
				}
			}
			else
			{
				info					= getCachedHPInfo( target.transform );
				info.Apply( ctrl );

				_mobObjIDToInfo.Add( objID, info );
			}

			info.Update( currHP, maxHP );
		}
		else if (ctrl != null)
		{
			MobHPInfo info;
			uint objID					= ctrl.GetObjectId();

			if (_mobObjIDToInfo.TryGetValue( objID, out info ))
			{
				releaseHPInfo( info );
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// Function
	//////////////////////////////////////////////////////////////////////////
	void LateUpdate()
	{
		// Works on a copy of the values because releaseHPInfo removes entries from the dictionary,
		// and changing it during enumeration would throw.
		_mobHPList.AddRange( _mobObjIDToInfo.Values );

		foreach (MobHPInfo info in _mobHPList)
		{
			if (!info.LateUpdate())
			{
				releaseHPInfo( info );
			}
		}

		_mobHPList.Clear();
	}
}
