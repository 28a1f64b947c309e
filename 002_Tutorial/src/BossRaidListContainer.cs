/*
 * List row describing one raid boss. Set resets the row, fills its labels from the string table
 * and the boss info, then picks one of three level panels, a difficulty label and a portrait. When
 * the boss is not exposed, the row is locked, its handlers are dropped and the reward button is
 * disabled. Tapping the panel marks the row selected, and the stored delegates report this row
 * with its boss info.
 */
using UnityEngine;
using obritia.Game;

public class BossRaidListContainer : UIListItemContainer 
{	
	public delegate void BossCallBack(BossRaidListContainer container, BossRaidBossInfo info);

	public delegate void ClickListener(BossRaidListContainer container, BossRaidBossInfo info);
	#region Enums

	
	enum BossType
	{
		/// <summary>
		/// These values index the _bossType array, which must hold the disabled, normal and
		/// awakened panels in that order.
		/// </summary>
		TAB_DISABLE = 0,
		TAB_NORMAL = 1,
		TAB_AWAKEN = 2,
	};

	enum MobType
	{
		TYPE_KROGOTH = 10603,
		TYPE_DDRAGON = 10601,
		TYPE_THANATUS = 10604,
	}
	
	#endregion
	
	#region Private Field
	private bool _selected = false;
	#endregion
	
	#region Member Field
	public GameObject _commingSoon;

	public SpriteText _targetName;
	public SpriteText _targetLevel;
	public SpriteText _targetAwakenLevel;	// 각성의 제단
	public SpriteText _targetDisableLevel;	// 잠금일 경우
	public SpriteText _targetHPTitle;
	public SpriteText _targetAttrTitle;
	public SpriteText _targetLevelLimitTitle;
	public SpriteText _targetLevelRecommTitle;
	public SpriteText _targetAwakenTitle; // 각성의 제단
	public SpriteText _targetHPValue;
	public SpriteText _targetAttrValue;
	public SpriteText _targetLevelLimitValue;
	public SpriteText _targetLevelRecommValue;
	public SpriteText _targetAwakenValue; // 각성의 제단
	public GameObject _targetAwaken;	// 각성의 제단
	public SpriteText _rewardButtonTitle;
	public GameObject[] _bossType = new GameObject[3]; // 보스 종류에 따른 레벨 정보란
	public GameObject[] _bossPortrait = new GameObject[3]; // 보스 종류에 따른 이미지
	public GameObject SelectedFrame;
	public TileButtonHandler _panel;
	public TileButtonHandler _buttonReward;
	#endregion
	
	#region Resource Info

	public BossRaidBossInfo info;
	private BossCallBack callback;
	public ClickListener clickHandler;
	

	public bool Selected
	{
		get { return _selected; } 
		set
		{
			_selected = value;
			// The frame follows the flag, so SelectedFrame must be assigned before Selected is
			// set.
			SelectedFrame.SetActive(value);
		}
	}
	#endregion

	#region Override
	protected override void Awake()
	{
		base.Awake();
		// The handler is registered here and removed in OnDestroy so the panel keeps no handler
		// for a destroyed row.
		_panel.AddInputDelegate(this.onPanelInput);		
	}

	public override void OnDestroy()
	{		
		base.OnDestroy();
		_panel.RemoveInputDelegate(this.onPanelInput);
	}
	#endregion
	
	#region Delegate
	private void onPanelInput(ref POINTER_INFO ptr)
	{
		// A tap only selects this row; nothing here deselects other rows.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			Selected = true;
		}
	}
	#endregion
	
	#region Method

	public void Clear()
	{
		info = null;
		callback = null;
		
		Selected = false;		
		_commingSoon.SetActive(false);
	}
	
	public void Set(BossRaidBossInfo bossInfo, BossCallBack bc, ClickListener cl, bool bExpose)
	{
		// Clear resets the selection and hides the coming-soon marker before new data is applied.
		Clear();
		
		info = bossInfo;

		TorchStringTable stringTable = TorchStringTable.Instance;
		BossRaidContext brci = BossRaidContext.Instance;

		_targetHPTitle.Text = stringTable.GetString("boss_target_hp");
		_targetAttrTitle.Text = stringTable.GetString("boss_target_attr");
		_targetLevelLimitTitle.Text = stringTable.GetString("boss_target_levellimit");
		_targetLevelRecommTitle.Text = stringTable.GetString("boss_target_levelrecomm");
		_rewardButtonTitle.Text = stringTable.GetString("boss_target_reward");

		_targetAwakenTitle.Text = stringTable.GetString("boss_target_awaken");
		_targetAwakenValue.Text = stringTable.GetString("boss_target_can_find");

		// The awakening row shows only when the boss has a positive availAwakePer100.
		_targetAwaken.SetActive(bossInfo.availAwakePer100 > 0 ? true : false);

		// Locked rows keep no delegates, so onBossReward and notifyHandler do nothing for them.
		if(!bExpose)
		{
			callback	= null;
			clickHandler = null;
			
			_panel.gameObject.SetActive(false);
			_bossType[(int)BossType.TAB_DISABLE].SetActive(true);
			_bossType[(int)BossType.TAB_NORMAL].SetActive(false);
			_bossType[(int)BossType.TAB_AWAKEN].SetActive(false);
			UIUtility.SetButtonEnabled(_buttonReward, false);

			if(bossInfo.bossType == BossRaidBossInfo.BossType.BOSS) // 각성의 제단
			{
				_targetDisableLevel.Text = string.Format(stringTable.GetString("awaken"));
			}
			else
			{
				_targetDisableLevel.Text = string.Format(stringTable.GetString("level_f"), bossInfo.bossLevel);
			}
		}
		else
		{
			callback = bc;
			clickHandler = cl;
			
			_panel.gameObject.SetActive(true);

			
			if(bossInfo.bossType == BossRaidBossInfo.BossType.BOSS) // 각성의 제단
			{
				_bossType[(int)BossType.TAB_DISABLE].SetActive(false);
				_bossType[(int)BossType.TAB_NORMAL].SetActive(false);
				_bossType[(int)BossType.TAB_AWAKEN].SetActive(true);


				_targetAwakenLevel.Text = TorchStringTable.Instance.GetString("awaken");
			}
			else
			{
				_bossType[(int)BossType.TAB_DISABLE].SetActive(false);
				_bossType[(int)BossType.TAB_NORMAL].SetActive(true);
				_bossType[(int)BossType.TAB_AWAKEN].SetActive(false);


				_targetLevel.Text = string.Format(stringTable.GetString("level_f"), bossInfo.bossLevel);
			}

		}
		
		_targetName.Text = TorchRaceContext.GetBossName(bossInfo.mobType);
		_targetHPValue.Text = bossInfo.bossHp.ToString();
		_targetAttrValue.Text = GetBossAttr(bossInfo); 
		_targetLevelLimitValue.Text = bossInfo.reqLevel.ToString();

		uint userLevel = PridaRix.JDGameData.Level;
		string difficult;

		// Example: at user level 30, a recommended level of 35 or more is hard, below 25 is easy,
		// and 25 to 34 is medium.
		if(bossInfo.recommendLevel >= userLevel + 5)  
			difficult = "difficulty_hard";
		else if(bossInfo.recommendLevel + 5 < userLevel)	  
			difficult = "difficulty_easy";
		else
			difficult = "difficulty_medium";
		
		_targetLevelRecommValue.Text = string.Format("{0} ({1})", bossInfo.recommendLevel, stringTable.GetString(difficult));

		// An unknown mob type leaves all portraits as they were.
		switch(bossInfo.mobType)
		{
		case (uint)MobType.TYPE_KROGOTH:
			_bossPortrait[0].SetActive(true);
			_bossPortrait[1].SetActive(false);
			_bossPortrait[2].SetActive(false);
			
			break;
		case (uint)MobType.TYPE_DDRAGON:
			_bossPortrait[0].SetActive(false);
			_bossPortrait[1].SetActive(true);
			_bossPortrait[2].SetActive(false);
			
			break;
		case (uint)MobType.TYPE_THANATUS:
			_bossPortrait[0].SetActive(false);
			_bossPortrait[1].SetActive(false);
			_bossPortrait[2].SetActive(true);
			break;

		default:
			break;
		}

		ScanChildren();
	}

	public string GetBossAttr(BossRaidBossInfo bossInfo)
	{
		// Keys are looked up exactly as split, so "fire,ice" yields two translated names joined by
		// ", ", while a space after a comma becomes part of the next key.
		string[] attrStrKey = bossInfo.attackAttrDesc.Split(',');
		string attrStr = string.Empty;

		for(int i = 0;i < attrStrKey.Length;i++)
		{
			attrStr += TorchStringTable.Instance.GetString(attrStrKey[i]);
			if(i < attrStrKey.Length - 1)
			{
				attrStr += ", ";
			}
		}

		return attrStr;
	}

	#endregion


	#region Event

	void onBossReward()
	{
		// Both notifiers pass this row and its boss info, and do nothing when no delegate is
		// stored.
		if(callback != null) {
			callback(this, info);
		}
	}

	private void notifyHandler()
	{
		if( clickHandler != null ) {
			clickHandler( this, info );
		}
	}
	#endregion
}
