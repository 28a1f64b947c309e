/*
 * One list row that shows up to two guild emblems, top and bottom, and reports taps on them. Set
 * fills the row from an icon number. Awake registers the two panels' input delegates and OnDestroy
 * removes them. A tap marks that half selected and passes IconNumber to the matching
 * ClickListener.
 */
using UnityEngine;

public class GuildEmblemListContainer : UIListItemContainer
{
	public delegate void ClickListener(GuildEmblemListContainer container, uint iconNumber);

	public delegate void GuildEmblemCallBack(GuildEmblemListContainer container, uint iconNumber);

	public GameObject _topEmblem;

	public GameObject _bottomEmblem;

	public AtlasMappedSprite _topEmblemIcon;

	public AtlasMappedSprite _bottomEmblemIcon;

	public GameObject _topEmblemSelect;

	public GameObject _bottomEmblemSelect;

	public GuildEmblemCallBack callback;

	public ClickListener topClickHandler;

	public ClickListener bottomClickHandler;

	public TileButtonHandler _topPanel;

	public TileButtonHandler _bottomPanel;

	private bool _topSelected;

	private bool _bottomSelected;

	private uint _iconNumber;

	/// <summary>
	/// Setting either flag also hides the other half's marker, but leaves the other flag's value
	/// unchanged.
	/// </summary>
	public bool TopSelected
	{
		get
		{
			return _topSelected;
		}
		set
		{
			_topSelected = value;
			_topEmblemSelect.SetActive(value);
			_bottomEmblemSelect.SetActive(false);
		}
	}

	public bool BottomSelected
	{
		get
		{
			return _bottomSelected;
		}
		set
		{
			_bottomSelected = value;
			_topEmblemSelect.SetActive(false);
			_bottomEmblemSelect.SetActive(value);
		}
	}

	public uint IconNumber
	{
		get
		{
			return _iconNumber;
		}
		set
		{
			_iconNumber = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		_topPanel.AddInputDelegate(OnTopPanelInput);
		_bottomPanel.AddInputDelegate(OnBottomPanelInput);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		_topPanel.RemoveInputDelegate(OnTopPanelInput);
		_bottomPanel.RemoveInputDelegate(OnBottomPanelInput);
	}

	private void OnTopPanelInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			TopSelected = true;
			NotifyTopHandler();
		}
	}

	private void OnBottomPanelInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			BottomSelected = true;
			NotifyBottomHandler();
		}
	}

	/// <summary>
	/// Turning off both flags in turn leaves both select markers hidden.
	/// </summary>
	public void Clear()
	{
		IconNumber = 0u;
		callback = null;
		TopSelected = false;
		BottomSelected = false;
	}

	/// <summary>
	/// Clear runs first so a reused row drops its old selection and callback. With isOdd, only the
	/// top panel stays active and the bottom icon gets "0". Otherwise the row pairs icn and icn +
	/// 1, so 7 shows emblems 07 and 08.
	/// </summary>
	public void Set(uint icn, bool isOdd, ClickListener topCl, ClickListener bottomCl)
	{
		Clear();
		topClickHandler = topCl;
		bottomClickHandler = bottomCl;
		IconNumber = icn;
		if (isOdd)
		{
			_topEmblemIcon.SetAtlasMappedID(GetEmblemIconNumber(IconNumber));
			_bottomEmblemIcon.SetAtlasMappedID("0");
			_topPanel.gameObject.SetActive(true);
			_bottomPanel.gameObject.SetActive(false);
		}
		else
		{
			_topEmblemIcon.SetAtlasMappedID(GetEmblemIconNumber(IconNumber));
			_bottomEmblemIcon.SetAtlasMappedID(GetEmblemIconNumber(IconNumber + 1));
			_topPanel.gameObject.SetActive(true);
			_bottomPanel.gameObject.SetActive(true);
		}
		ScanChildren();
	}

	/// <summary>
	/// Pads numbers below 10 with a zero, so 7 gives "Icon_guild_emblem_07" and 12 gives
	/// "Icon_guild_emblem_12".
	/// </summary>
	private string GetEmblemIconNumber(uint icn)
	{
		string result;
		result = ((icn >= 10) ? icn.ToString() : ("0" + icn));
		return "Icon_guild_emblem_" + result;
	}

	/// <summary>
	/// Both handlers receive the row's IconNumber, so a listener tells the halves apart by which
	/// delegate fires.
	/// </summary>
	private void NotifyTopHandler()
	{
		if (topClickHandler != null)
		{
			topClickHandler(this, IconNumber);
		}
	}

	private void NotifyBottomHandler()
	{
		if (bottomClickHandler != null)
		{
			bottomClickHandler(this, IconNumber);
		}
	}
}
