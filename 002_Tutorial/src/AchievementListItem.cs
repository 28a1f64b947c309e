/*
 * Drives one row of a scrolling achievement list, which shows in one of three layouts: a single
 * wide center panel, a left and right pair of panels, or a compact list line for one achievement
 * or mission. A caller picks the layout with an InitAs method. For the panel layouts it then feeds
 * entries through AddItemInfo and calls Apply, which sorts them and lays out the reward icons,
 * progress bar and notice count. Each InitAs resets the panels it does not use, stores one reward
 * callback and clears the other. Button handlers either toggle a panel open or closed and
 * reposition the scroll list, or pass the clicked entry back to the stored callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PridaRix;
using obritia.Common;

public class AchievementListItem : UIListItemContainer
{
	// ------------------------------------------------
	// serialize fields
	// ------------------------------------------------
	[SerializeField] public ItemPanel	_centerItemPanel;
	[SerializeField] public ItemPanel	_leftItemPanel;
	[SerializeField] public ItemPanel	_rightItemPanel;
	[SerializeField] public ListPanel	_listPanel;

	// ------------------------------------------------
	// colors
	// ------------------------------------------------
	public Color				TEXT_ITEM_NORMAL;
	public Color				TEXT_ITEM_SELECTED;
	/// <summary>
	/// List-mode colors for the title and stat, chosen in ListPanel.initImpl: doing before the
	/// goal, done once the goal is reached but not claimed, rewarded once claimed.
	/// </summary>
	public Color				TEXT_LIST_DOING;
	public Color				TEXT_LIST_DONE;
	public Color				TEXT_LIST_REWARDED;
	
	// ------------------------------------------------
	// types
	// ------------------------------------------------
	[Serializable]
	public class ListRewardIcon
	{
		// fields
		[SerializeField] public GameObject	Panel;
		[SerializeField] public GameObject	ActiveFrame;
		[SerializeField] public Transform	IconPlaceholder;
		[SerializeField] public AtlasMappedSprite	Overlay;
		[SerializeField] public GameObject	RewardButton;
		[SerializeField] public SpriteText	Stat;

		/// <summary>
		/// Holds Stat's character size as read on the first Show, so later sizes are computed from
		/// that base and do not compound.
		/// </summary>
		private bool	_statBaseSizeSet;
		private float	_statBaseSize;

		/// <summary>
		/// Both Show overloads pull the same four values from their info type and share showImpl,
		/// so achievement and mission rewards are drawn the same way.
		/// </summary>
		public void	Show(AchivInfo info)
		{
			this.showImpl(info.curPoint, info.goalPoint, info.rewarded, info.rewardItemInfo);
		}
		
		public void	Show(MissionInfo info)
		{
			this.showImpl(info.curPoint, info.goalPoint, info.rewarded, info.rewardItemInfo);
		}
		
		private void	showImpl(UInt32 curPoint, UInt32 goalPoint, bool rewarded, ItemInfo rewardInfo)
		{
			// A reward is claimable only when progress has reached the goal and it is not yet
			// claimed. For example, 10/10 unclaimed shows the frame and button, while 10/10
			// claimed or 7/10 shows the overlay instead.
			bool	activated = curPoint >= goalPoint;
			bool	canReward = activated && !rewarded;
			
			Panel.SetActive(true);
			ActiveFrame.SetActive(canReward);
			RewardButton.SetActive(canReward);
			
			if (canReward)
			{
				Overlay.gameObject.SetActive(false);
			}
			else
			{
				Overlay.gameObject.SetActive(true);
				// The overlay uses tile 1 for a claimed reward and tile 0 for one still in
				// progress.
				Overlay.TileIndex = rewarded ? 1 : 0;
			}
			
			// update icon & stat
			UInt32 stack = rewardInfo.stackCount;
			// The font shrinks for long counts, for example 4 points smaller from six digits
			// (100000) and 2 points smaller from five digits. It shrinks from the size the icon
			// had on its first Show, so repeated Shows on the same icon give the same size.
			if (!_statBaseSizeSet)
			{
				_statBaseSize = Stat.characterSize;
				_statBaseSizeSet = true;
			}
			if (stack >= 100000)
			{
				Stat.SetCharacterSize(_statBaseSize - 4.0f);
			}
			else
			if (stack >= 10000)
			{
				Stat.SetCharacterSize(_statBaseSize - 2.0f);
			}
			else
			{
				Stat.SetCharacterSize(_statBaseSize);
			}
			Stat.Text = stack.ToString();
			
			// The icon is built only when the item table returns data for the type; otherwise this
			// call leaves the placeholder untouched.
			TorchItemDef.ItemData	data = JDItemTable.GetItemData(rewardInfo.itemType);
			if (data != null)
			{
				InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, data, TorchItemDef.ItemIconType.IconType_Inven);
			}
		}
		
		/// <summary>
		/// Removes the icon placed under IconPlaceholder and hides the whole panel; it is virtual
		/// so ProgressRewardIcon can also hide its checkpoint.
		/// </summary>
		public virtual void	Hide()
		{
			InventoryController.ClearPrevIcon(IconPlaceholder);
			Panel.SetActive(false);
		}
	}
	
	[Serializable]
	public class ProgressRewardIcon : ListRewardIcon
	{
		[SerializeField] public SpriteText			Title;
		[SerializeField] public AtlasMappedSprite	Checkpoint;
		
		/// <summary>
		/// Places the checkpoint marker along the bar in proportion to accumPoint/maxPoint. With
		/// progressBase 10, progressWidth 200, accumPoint 50 and maxPoint 100, x becomes 10 +
		/// 200*50/100 = 110. The multiplication is done in float before the division, so the
		/// integer inputs are not truncated.
		/// </summary>
		public void	Show(AchivInfo info, UInt32 accumPoint, UInt32 maxPoint, float progressBase, float progressWidth)
		{
			Show(info);
			Title.Text = accumPoint.ToString();
			Checkpoint.gameObject.SetActive(true);
			Vector3		localpos = Checkpoint.transform.localPosition;
			localpos.x = progressBase + progressWidth * accumPoint / maxPoint;
			Checkpoint.transform.localPosition = localpos;
		}

		public override void Hide()
		{
			base.Hide();
			Checkpoint.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Callbacks receive this row and the entry whose reward icon was clicked; each InitAs sets at
	/// most one of the two.
	/// </summary>
	public delegate void AchievementRewardCallback(AchievementListItem item, AchivInfo info);
	public delegate void MissionRewardCallback(AchievementListItem item, MissionInfo info);
	
	[Serializable]
	public class ItemPanel
	{
		// serialize fields
		[SerializeField] public SpriteText		PanelTitle;
		[SerializeField] public GameObject[]	ClosedBackgrounds;
		[SerializeField] public GameObject[]	OpenBackgrounds;
		[SerializeField] public SpriteRoot		ProgressBar;
		[SerializeField] public SpriteText		ProgressText;
		[SerializeField] public GameObject		RewardIconContainer;
		[SerializeField] public ProgressRewardIcon[]	RewardIcons;
		[SerializeField] public SpriteText		NotifyText;
		
		// private fields
		private List<AchivInfo>					_infoList = new List<AchivInfo>();
		/// <summary>
		/// _donePoint is the highest curPoint among the added entries, and _accumPoint is the
		/// maxPoint passed with the latest one; together they fill the bar and the "done/total"
		/// text.
		/// </summary>
		private UInt32							_accumPoint;
		private UInt32							_donePoint;
		/// <summary>
		/// An _itemType of 0 marks the panel as unused: Occupied is false and Apply does nothing.
		/// </summary>
		private UInt32							_itemType;
		
		// properties
		public UInt32	AchievementType { get { return _itemType; } }
		public bool		Occupied { get { return _itemType != 0; } }
		/// <summary>
		/// Opened reads the active state of the first open background, so OpenBackgrounds needs at
		/// least one element.
		/// </summary>
		public bool		Opened { get { return OpenBackgrounds[0].activeSelf; } }
		public List<AchivInfo>	Info { get { return _infoList; } }

		// methods
		public void		ShowOpened() { this.showImpl(false, 1.0f, true, 1.0f); }
		
		/// <summary>
		/// Closed shows only the closed backgrounds, while the open backgrounds and reward icons
		/// are hidden and squashed to 0.1 vertical scale. ShowOpened is the reverse at full scale,
		/// and Hide turns everything off.
		/// </summary>
		public void		ShowClosed() { this.showImpl(true, 1.0f, false, 0.1f); }
		
		public void		Hide() { this.showImpl(false, 0.1f, false, 0.1f); }
		
		/// <summary>
		/// The title and progress bar stay visible in both the open and closed states and disappear
		/// only when both flags are false, as in Hide. The reward icon container always follows the
		/// open flag and its scale.
		/// </summary>
		private void	showImpl(bool closeShow, float closeScaleY, bool openShow, float openScaleY)
		{
			bool	titleShow = closeShow || openShow;
			PanelTitle.gameObject.SetActive(titleShow);
			ProgressBar.gameObject.SetActive(titleShow);

			foreach (GameObject background in ClosedBackgrounds)
			{
				Vector3		scale = background.transform.localScale;
				scale.y = closeScaleY;
				background.transform.localScale = scale;
				background.SetActive(closeShow);
			}
			foreach (GameObject background in OpenBackgrounds)
			{
				Vector3		scale = background.transform.localScale;
				scale.y = openScaleY;
				background.transform.localScale = scale;
				background.SetActive(openShow);
			}
			
			Vector3		rewardScale = RewardIconContainer.transform.localScale;
			rewardScale.y = openScaleY;
			RewardIconContainer.transform.localScale = rewardScale;
			RewardIconContainer.SetActive(openShow);
		}
		
		/// <summary>
		/// Resets the entries and counters and sets the panel's type; the default of 0 leaves it
		/// unoccupied. All reward icons stay hidden until Apply shows them.
		/// </summary>
		public void		Init(UInt32 itemType = 0)
		{
			_infoList.Clear();
			_donePoint = 0;
			_accumPoint = 0;
			_itemType = itemType;
			NotifyText.gameObject.SetActive(false);
			
			// hide all panels 
			foreach (var panel in RewardIcons)
			{
				panel.Hide();
			}
		}
		
		// return true if current item type uses this item panel
		public bool		AddInfo(AchivInfo info, UInt32 maxPoint)
		{
			// Entries of another type are refused, which lets AddItemInfo try the next panel.
			if (info.type != _itemType)
			{
				return false;
			}
			
			// The done count is the largest curPoint seen, not a sum.
			_donePoint = (UInt32)Mathf.Max((int)_donePoint, (int)info.curPoint);
			_accumPoint = maxPoint;
			
			// replace existing info
			bool	replaced = false;
			// An entry with the same type and level updates the stored one in place, copying only
			// the points, so each level appears once in the list.
			foreach (AchivInfo old in _infoList)
			{
				if (old.type == info.type && old.level == info.level)
				{
					replaced = true;
					old.curPoint = info.curPoint;
					old.goalPoint = info.goalPoint;
					break;
				}
			}
			
			if (!replaced)
			{
				_infoList.Add(info);
			}
			
			return true;
		}
		
		/// <summary>
		/// Returns false for an unoccupied panel, which lets the row's Apply fall back to the left
		/// and right panels.
		/// </summary>
		public bool		Apply()
		{
			if (_itemType == 0)
			{
				return false;
			}
			
			// order by slot level
			_infoList.Sort(delegate (AchivInfo x, AchivInfo y) { return (int)(x.level - y.level); });
			
			// Sorting by level in place also fixes the order of Info, so button index n in
			// callbackL and callbackR maps to the nth icon shown here.
			int		i;
			float	progressWidth = ProgressBar.width;
			int		assertCount = 0;
			for (i = 0; i < _infoList.Count; i++)
			{
				AchivInfo	info = _infoList[i];
				
				// Icons are filled in level order. Filling stops at the first entry with no reward
				// item or when the icons run out, and the loop below hides every remaining icon.
				if (info.rewardItemInfo.itemType == 0)		// empty reward
				{
					break;
				}
				if (i >= RewardIcons.Length)				// limit reward icons
				{
					break;
				}
				
				ProgressRewardIcon	iconPanel = RewardIcons[i];
				// The checkpoint's current offset from the progress bar becomes the base to which
				// Show adds this entry's share of the bar width.
				Vector3				relpos = UIUtility.GetRelativeLocalPosition(ProgressBar.transform, iconPanel.Checkpoint.transform);
				iconPanel.Show(info, info.goalPoint, _accumPoint, relpos.x, progressWidth);
				// Counts rewards that are reached but not claimed; a nonzero count appears in
				// NotifyText and forces the panel open.
				if (info.curPoint >= info.goalPoint && !info.rewarded)
				{
					++assertCount;
				}
			}
			
			// proceeding items turned off
			for (; i < RewardIcons.Length; i++)
			{
				RewardIcons[i].Hide();
			}
			
			PanelTitle.Text = getTypeString(_itemType);
			ProgressText.Text = string.Format("{0}/{1}", _donePoint, _accumPoint);
			// A zero total gives an empty bar instead of a division by zero; for example, 30 done
			// of 120 fills a quarter and reads "30/120".
			float	progress = (_accumPoint == 0) ? 0 : (float)_donePoint / (float)_accumPoint;
			ProgressBar.TruncateRight(progress);
			
			
			NotifyText.gameObject.SetActive(assertCount > 0);
			if (assertCount > 0)
			{
				NotifyText.Text = assertCount.ToString();
				ShowOpened();
			}
			
			return true;
		}
		
		/// <summary>
		/// Hides the reward icons only; the entries and type stay until the next Init.
		/// </summary>
		public void		Clear()
		{
			foreach (ProgressRewardIcon panel in RewardIcons)
			{
				panel.Hide();
			}
		}
	}
	
	/// <summary>
	/// Single-line layout for one achievement or one mission; Init records which one it holds and
	/// sets the other to null.
	/// </summary>
	[Serializable]
	public class ListPanel
	{
		// serialize fields
		[SerializeField] public GameObject			Panel;
		[SerializeField] public SpriteText			PanelTitle;
		[SerializeField] public SpriteText			PanelStat;
		[SerializeField] public SpriteRoot			ProgressBar;
		[SerializeField] public ListRewardIcon		RewardIcon;

		// private fields
		private AchivInfo							_achivInfo;
		private MissionInfo							_missionInfo;
		
		// properties
		public AchivInfo				AchievementInfo { get { return _achivInfo; } }
		public MissionInfo				MissionInfo { get { return _missionInfo; } }

		// methods
		public void		Show(bool v)
		{
			Panel.SetActive(v);
		}
		
		public void		Init(AchivInfo info, Color doingColor, Color doneColor, Color rewardedColor)
		{
			_achivInfo = info;
			_missionInfo = null;
			
			RewardIcon.Show(info);
			PanelTitle.Text = getTypeString(info);
			
			initImpl(info.curPoint, info.goalPoint, info.rewarded, doingColor, doneColor, rewardedColor);
		}
			
		public void		Init(MissionInfo info, Color doingColor, Color doneColor, Color rewardedColor)
		{
			_achivInfo = null;
			_missionInfo = info;

			RewardIcon.Show(info);
			PanelTitle.Text = getTypeString(info);
			
			initImpl(info.curPoint, info.goalPoint, info.rewarded, doingColor, doneColor, rewardedColor);
		}
		
		private void	initImpl(UInt32 curPoint, UInt32 goalPoint, bool rewarded, Color doingColor, Color doneColor, Color rewardedColor)
		{
			// Below the goal the color is doingColor; at or past the goal it is rewardedColor if
			// claimed and doneColor otherwise.
			bool	activated = curPoint >= goalPoint;
			
			Color	itemColor = activated ? (rewarded ? rewardedColor : doneColor) : doingColor;
			
			PanelTitle.SetColor(itemColor);
			
			// The shown count is capped at the goal, so 12 of 10 reads "10/10".
			PanelStat.Text = string.Format("{0}/{1}", Mathf.Min(curPoint, goalPoint), goalPoint);
			PanelStat.SetColor(itemColor);
			
			ProgressBar.TruncateRight((float)curPoint / (float)goalPoint);
		}
		
		public void		Clear()
		{
			RewardIcon.Hide();
		}
	}

	// fields
	private AchievementRewardCallback			_achievementRewardCallback;
	private MissionRewardCallback				_missionRewardCallback;

	// methods
	void	makeCenterItem(bool open)
	{
		// The center layout hides the list line and both side panels before showing the center
		// panel open or closed.
		_listPanel.Show(false);
		_leftItemPanel.Hide();
		_rightItemPanel.Hide();
		
		if (open)
		{
			_centerItemPanel.ShowOpened();
		}
		else
		{
			_centerItemPanel.ShowClosed();
		}
	}
	
	/// <summary>
	/// Center rows start closed. Only the center panel gets a type, so AddItemInfo and Apply send
	/// everything to it.
	/// </summary>
	public void	InitAsCenter(UInt32 type, AchievementRewardCallback cb)
	{
		_achievementRewardCallback = cb;
		_missionRewardCallback = null;
		
		makeCenterItem(false);
		_leftItemPanel.Init();
		_rightItemPanel.Init();
		_centerItemPanel.Init(type);
	}
	
	void	makeDualItem(bool leftOpen, bool rightOpen)
	{
		_centerItemPanel.Hide();
		_listPanel.Show(false);

		if (leftOpen)
		{
			_leftItemPanel.ShowOpened();
		}
		else
		{
			_leftItemPanel.ShowClosed();
		}

		if (rightOpen)
		{
			_rightItemPanel.ShowOpened();
		}
		else 
		{
			_rightItemPanel.ShowClosed();
		}
	}
	
	/// <summary>
	/// A side with type 0 is hidden right after being set closed, which leaves a single panel on
	/// the other side.
	/// </summary>
	public void	InitAsDual(UInt32 leftType, UInt32 rightType, AchievementRewardCallback cb)
	{
		_achievementRewardCallback = cb;
		_missionRewardCallback = null;
		
		makeDualItem(false, false);
		_centerItemPanel.Init();
		_leftItemPanel.Init(leftType);
		_rightItemPanel.Init(rightType);
		
		// turn off empty sides
		if (leftType == 0)
		{
			_leftItemPanel.Hide();
		}
		if (rightType == 0)
		{
			_rightItemPanel.Hide();
		}
	}

	void	makeListItem()
	{
		_leftItemPanel.Hide();
		_rightItemPanel.Hide();
		_centerItemPanel.Hide();
		_listPanel.Show(true);
	}
	
	/// <summary>
	/// List rows give every panel type 0, so the row's Apply lays out no panel.
	/// </summary>
	public void		InitAsList(AchivInfo info, AchievementRewardCallback cb)
	{
		_achievementRewardCallback = cb;
		_missionRewardCallback = null;
		makeListItem();

		_centerItemPanel.Init();
		_leftItemPanel.Init();
		_rightItemPanel.Init();
		_listPanel.Init(info, TEXT_LIST_DOING, TEXT_LIST_DONE, TEXT_LIST_REWARDED);
	}
	
	public void		InitAsList(MissionInfo info, MissionRewardCallback cb)
	{
		_achievementRewardCallback = null;
		_missionRewardCallback = cb;
		makeListItem();
		
		_centerItemPanel.Init();
		_leftItemPanel.Init();
		_rightItemPanel.Init();
		_listPanel.Init(info, TEXT_LIST_DOING, TEXT_LIST_DONE, TEXT_LIST_REWARDED);
	}
	
	/// <summary>
	/// An occupied center takes every entry. Otherwise the left panel takes entries of its own
	/// type, and the rest are offered to the right panel, which drops any that do not match its
	/// type.
	/// </summary>
	public void		AddItemInfo(AchivInfo info, UInt32 maxPoint)
	{
		if (_centerItemPanel.Occupied)
		{
			_centerItemPanel.AddInfo(info, maxPoint);
		}
		else
		if (_leftItemPanel.AddInfo(info, maxPoint))
		{
			// left	accept
		}
		else 
		{
			_rightItemPanel.AddInfo(info, maxPoint);
		}
	}
	
	/// <summary>
	/// The center and side panels are exclusive: the sides are laid out only when the center has no
	/// type. ScanChildren runs afterwards in every case.
	/// </summary>
	public void		Apply()
	{
		if (_centerItemPanel.Apply() == false)
		{
			_leftItemPanel.Apply();
			_rightItemPanel.Apply();
		}
		
		this.ScanChildren();
	}
	
	public void		Clear()
	{
		_leftItemPanel.Clear();
		_rightItemPanel.Clear();
		_listPanel.Clear();
		
		this.ScanChildren();
	}
	
	/// <summary>
	/// A toggle changes the scale of the panel's backgrounds, so the owning scroll list repositions
	/// its items afterwards.
	/// </summary>
	void	onLeftToggleButton()
	{
		if (_leftItemPanel.Opened)
		{
			_leftItemPanel.ShowClosed();
		}
		else
		{
			_leftItemPanel.ShowOpened();
		}
		this.GetScrollList().RepositionItems();
	}
	
	void	onRightToggleButton()
	{
		// The right toggle also serves the center layout: it acts on the center panel whenever
		// that panel has a type.
		ItemPanel	item = _centerItemPanel.Occupied ? _centerItemPanel : _rightItemPanel;
		
		if (item.Opened)
		{
			item.ShowClosed();
		}
		else
		{
			item.ShowOpened();
		}
		this.GetScrollList().RepositionItems();
	}
	
	/// <summary>
	/// The index is the icon slot number and matches the level-sorted Info list built by Apply;
	/// only the achievement callback is served here.
	/// </summary>
	void	callbackL(int index)
	{
		if (_achievementRewardCallback != null)
		{
			ItemPanel	item = _centerItemPanel.Occupied ? _centerItemPanel : _leftItemPanel;
			_achievementRewardCallback(this, item.Info[index]);
		}
	}
	
	void	callbackR(int index)
	{
		if (_achievementRewardCallback != null)
		{
			ItemPanel	item = _centerItemPanel.Occupied ? _centerItemPanel : _rightItemPanel;
			_achievementRewardCallback(this, item.Info[index]);
		}
	}
	
	// SimpleButton event handler
	void	onItemIconButtonL1()
	{
		// Each handler passes its slot number, 0 to 3, to its side's callback.
		callbackL(0);
	}
	
	void	onItemIconButtonL2()
	{
		callbackL(1);
	}
	
	void	onItemIconButtonL3()
	{
		callbackL(2);
	}
	
	void	onItemIconButtonL4()
	{
		callbackL(3);
	}
	
	void	onItemIconButtonR1()
	{
		callbackR(0);
	}
	
	void	onItemIconButtonR2()
	{
		callbackR(1);
	}
	
	void	onItemIconButtonR3()
	{
		callbackR(2);
	}
	
	void	onItemIconButtonR4()
	{
		callbackR(3);
	}
	
	void	onListIconButton()
	{
		// A list row holds either an achievement or a mission, so whichever callback is set
		// decides which entry is passed back.
		if (_achievementRewardCallback != null)
		{
			_achievementRewardCallback(this, _listPanel.AchievementInfo);
		}
		else
		if (_missionRewardCallback != null)
		{
			_missionRewardCallback(this, _listPanel.MissionInfo);
		}
	}
	
	static string	getTypeString(UInt32 type)
	{
		return TorchStringTable.Instance.GetString(string.Format("AT_{0}_desc", type));
	}
	
	static string	getDifficultyString(UInt32 section)
	{
		// Sections 1 to 3 map to the normal, hard and very hard difficulty strings; any other
		// value gives an empty string, which blanks the {1} placeholder.
		if (section == 1) 
		{
			return TorchStringTable.Instance.GetString("stage_difficulty_normal");
		}
		else 
		if (section == 2) 
		{
			return TorchStringTable.Instance.GetString("stage_difficulty_hard");
		}
		else 
		if (section == 3) 
		{
			return TorchStringTable.Instance.GetString("stage_difficulty_veryhard");
		}
		
		return string.Empty;
	}
	
	static string	getTypeString(AchivInfo info)
	{
		TorchStringTable	table = TorchStringTable.Instance;
		
		string				typeDesc = string.Format("AT_{0}_{1}_desc", info.type, info.level);
		// A level-specific description is used when the table has one; otherwise the per-type text
		// is used.
		if (table.ContainsKey(typeDesc))
		{
			typeDesc = table.GetString(typeDesc);
		}
		else
		{
			typeDesc = table.GetString(string.Format("AT_{0}_desc", info.type));
		}
		// Folds arg2 into a stage number from 1 to 15: arg2 of 17 gives (16 % 15) + 1 = 2, and
		// arg2 of 15 stays 15.
		UInt32				stage = (info.arg2 - 1) % 15 + 1;
		
		// Placeholders are replaced as literal text rather than through string.Format, so other
		// braces in the description are left alone.
		typeDesc = typeDesc.Replace("{0}", info.goalPoint.ToString());
		typeDesc = typeDesc.Replace("{1}", getDifficultyString(info.arg1).ToString());
		typeDesc = typeDesc.Replace("{2}", stage.ToString());
		
		return typeDesc;
	}
	
	static string	getTypeString(MissionInfo info)
	{
		TorchStringTable	table = TorchStringTable.Instance;
		
		string				typeDesc = string.Format("AT_{0}_desc", info.achivType);
		typeDesc = table.GetString(typeDesc);
		// Missions use only the per-type key but fill the same three placeholders.
		UInt32				stage = (info.arg2 - 1) % 15 + 1;
		
		typeDesc = typeDesc.Replace("{0}", info.goalPoint.ToString());
		typeDesc = typeDesc.Replace("{1}", getDifficultyString(info.arg1).ToString());
		typeDesc = typeDesc.Replace("{2}", stage.ToString());
		
		return typeDesc;
	}
}
