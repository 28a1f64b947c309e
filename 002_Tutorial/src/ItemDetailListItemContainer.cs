/*
 * A list row that renders one line of an item detail view: a plain or range option, an inherent
 * stat with a typed icon, a socket slot, a set title or set effect, an attack or defense group
 * header, or a bare separator. Each public InitAs method picks the title colour, builds its text
 * through the TorchItemDef.ItemData string helpers or TorchStringTable, and then hands off to
 * initAsOptionImpl or initAsSlotImpl, which choose the visible child widgets and lay them out.
 * initDiffImpl adds or hides the comparison value after the stat. Widgets that a given InitAs
 * method does not touch keep the state the prefab or an earlier call left them in.
 */
using UnityEngine;
using System.Text;
using obritia.Common;
using TorchItemDef;

public class ItemDetailListItemContainer : UIListItemContainer
{
	public GameObject ContentRoot;
    public SpriteText StatTitle;
    public AutoSimpleSprite StatTitleIcon;
	public AutoSimpleSprite InherentIcon;
    public SpriteText StatValue;
    public SpriteText StatDiff;
    public AutoSimpleSprite StatBackground;
	public GameObject attack_group_root;
	public SpriteText attack_group_title;
	public GameObject defense_group_root;
	public SpriteText defense_group_title;

    public Color StatColor;
    public Color SlotColor;
    public Color SetTitleColor;
    public Color SetActiveColor;
    public Color SetDeactiveColor;
    /// <summary>
    /// Indexed by inherentType in the inherent methods, and that same number is the InherentIcon
    /// tile, so inherentType must be below this array's length.
    /// </summary>
    public Color[] InherentColor;

    /// <summary>
    /// Shared layout for rows without any icon: both icons are hidden, and an empty value hides
    /// StatValue while still assigning its text.
    /// </summary>
    void initAsOptionImpl(string title, string value)
    {
        StatTitleIcon.gameObject.SetActive(false);
		InherentIcon.gameObject.SetActive(false);
        StatTitle.Text = title;
        // string.Empty.Equals(null) is false, so a null value leaves StatValue shown.
        StatValue.gameObject.SetActive(!string.Empty.Equals(value));
        StatValue.Text = value;
        // The title is moved using the hidden StatTitleIcon's transform as the target, so it is
        // positioned from the icon's slot rather than left where it was.
        UIUtility.MoveToTransform2D(StatTitle.transform, StatTitleIcon.transform);
    }

    /// <summary>
    /// A diff of zero hides StatDiff. Any other value is formatted by OptionDiffString, using the
    /// option's index, and placed after StatValue.
    /// </summary>
    void initDiffImpl(ItemOption option, int diff)
    {
        if (diff == 0)
        {
            StatDiff.gameObject.SetActive(false);
            // With the diff hidden, StatValue is moved to StatDiff's transform.
            UIUtility.MoveToTransform2D(StatValue.transform, StatDiff.transform);
        }
        else
        {
            StatDiff.gameObject.SetActive(true);
            string diffString;
            TorchItemDef.ItemData.OptionDiffString((TorchItemDef.ItemData.OptionName)option.index, diff, out diffString);
            StatDiff.Text = diffString;
            // StatValue and StatDiff are aligned horizontally to the right, anchored on StatDiff.
            UIUtility.AlignComponentsHorizontallyToRight(new[] { StatValue.transform, StatDiff.transform }, StatDiff.transform);
        }
    }

    /// <summary>
    /// OptionString turns option.index, cast to OptionName, and option.val into a display name and
    /// a value string.
    /// </summary>
    public void InitAsOption(ItemOption option, int diff)
    {
        string optionName;
        string optionValue;
        TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)option.index, option.val, out optionName, out optionValue);
        StatTitle.Color = StatColor;
        initAsOptionImpl(optionName, optionValue);
        initDiffImpl(option, diff);
    }


	/// <summary>
	/// Repeats the steps of initAsOptionImpl inline, but shows InherentIcon and also colours
	/// StatValue, both chosen by inherentType.
	/// </summary>
	public void InitAsInherent(ItemOption option, int inherentType, int diff)
	{
		string optionName;
		string optionValue;
		TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)option.index, option.val, out optionName, out optionValue);
		StatTitle.Color = InherentColor[inherentType];
        StatTitleIcon.gameObject.SetActive(false);
		StatTitle.Text = optionName;
		StatValue.gameObject.SetActive(!string.Empty.Equals(optionValue));
        StatValue.Color = InherentColor[inherentType];
		StatValue.Text = optionValue;
		InherentIcon.TileIndex = inherentType; 
		InherentIcon.gameObject.SetActive(true);
		// The icon and then the title are laid out left to right, starting from StatTitleIcon's
		// transform.
		UIUtility.AlignComponentsHorizontallyToLeft(new[] {InherentIcon.transform, StatTitle.transform}, StatTitleIcon.transform);
		initDiffImpl(option, diff);
	}


	public void InitAsInherentRange(ItemOption option, int inherentType = 0)
	{
		string optionName;
		string optionValue;
		TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)option.index, option.val, out optionName, out optionValue);
		// The value from OptionString is overwritten by the min–max range text; only the name from
		// the first call is kept. No diff is applied here.
		TorchItemDef.ItemData.OptionRangeString((TorchItemDef.ItemData.OptionName)option.index, option.minVal, option.maxVal, out optionValue);
		StatTitle.Color = InherentColor[inherentType];
		StatTitleIcon.gameObject.SetActive(false);
		StatTitle.Text = optionName;
		StatValue.gameObject.SetActive(!string.Empty.Equals(optionValue));
		StatValue.Color = InherentColor[inherentType];
		StatValue.Text = optionValue;
		InherentIcon.TileIndex = inherentType; 
		InherentIcon.gameObject.SetActive(true);
		UIUtility.AlignComponentsHorizontallyToLeft(new[] {InherentIcon.transform, StatTitle.transform}, StatTitleIcon.transform);
	}

    /// <summary>
    /// Title-only row. The empty value hides StatValue, and StatDiff is hidden directly because
    /// initDiffImpl is not called.
    /// </summary>
    public void InitAsOptionalOption(string title)
    {
        StatTitle.Color = StatColor;
        initAsOptionImpl(title, string.Empty);
        StatDiff.gameObject.SetActive(false);
    }

	/// <summary>
	/// Header row: hides the stat texts, shows the attack group root and titles it from the string
	/// table.
	/// </summary>
	public void InitAsAttackGroup()
	{
		StatTitle.gameObject.SetActive(false);
		StatValue.gameObject.SetActive(false);
		attack_group_root.gameObject.SetActive(true);
		attack_group_title.Text = TorchStringTable.Instance.GetString("socket_weapon_option");
	}

	public void InitAsDefenseGroup()
	{
		StatTitle.gameObject.SetActive(false);
		StatValue.gameObject.SetActive(false);
		defense_group_root.gameObject.SetActive(true);
		defense_group_title.Text = TorchStringTable.Instance.GetString("socket_armor_option");
	}

    /// <summary>
    /// Same range overwrite as InitAsInherentRange. Because initDiffImpl is not called, StatDiff
    /// keeps its previous state.
    /// </summary>
    public void InitAsRangeOption(ItemOption option)
    {
        string optionName;
        string optionValue;
        TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)option.index, option.val, out optionName, out optionValue);
        TorchItemDef.ItemData.OptionRangeString((TorchItemDef.ItemData.OptionName)option.index, option.minVal, option.maxVal, out optionValue);
        StatTitle.Color = StatColor;
        initAsOptionImpl(optionName, optionValue);
    }

    public void InitAsSetTitle(uint setID, int activeCount, int totalCount)
    {
        TorchStringTable strTable = TorchStringTable.Instance;
        StatTitle.Color = SetTitleColor;
        // For example, setID 12 looks up the key "set_name_12". With 2 of 4 active this gives
        // "<set_item text>: <set name>(2/4)".
        initAsOptionImpl(string.Format("{0}: {1}({2}/{3})", strTable.GetString("set_item"), strTable.GetString(string.Format("set_name_{0}", setID)), activeCount, totalCount), string.Empty);

    }

    public void InitAsSetEffect(ItemOption option, int piece, int total, bool force_active)
    {
        string optionName;
        string optionValue;
        TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)option.index, option.val, out optionName, out optionValue);
        // Disabled effects get SetDeactiveColor unless force_active is set. The value uses the
        // same colour as the title.
        StatTitle.Color = (!option.disable || force_active) ? SetActiveColor : SetDeactiveColor;
        StatValue.Color = StatTitle.Color;
        // The title gets a "[piece/total]" prefix, so piece 2 of 4 gives "[2/4] <option name>".
        initAsOptionImpl(string.Format("{0} {1}", string.Format("[{0}/{1}]", piece, total), optionName), optionValue);
    }

    /// <summary>
    /// Separator row: hides the icon, title and value. StatDiff and the group roots are left
    /// unchanged.
    /// </summary>
    public void InitAsLine()
    {
        StatTitleIcon.gameObject.SetActive(false);
        StatTitle.gameObject.SetActive(false);
		StatValue.gameObject.SetActive(false);
    }

    /// <summary>
    /// Socket layout: shows StatTitleIcon with tile iconIndex and lays out icon then title
    /// left-aligned.
    /// </summary>
    void initAsSlotImpl(int iconIndex, string title, string value)
    {
        StatTitleIcon.gameObject.SetActive(true);
        StatTitleIcon.TileIndex = iconIndex;
        StatTitle.Text = title;
        StatValue.gameObject.SetActive(value != string.Empty);
        StatValue.Text = value;
        UIUtility.AlignComponentsHorizontallyToLeft(new[] { StatTitleIcon.transform, StatTitle.transform }, StatTitleIcon.transform);
    }

    public void InitAsEmptySlot(string value)
    {
        StatTitle.Color = SlotColor;
        // Tile 0 is used for the empty-socket icon.
        initAsSlotImpl(0, TorchStringTable.Instance.GetString("empty_socket"), value);
    }

    public void InitAsFillSlot(ItemOption option, int iconIndex)
    {
        string optionName;
        string optionValue;
        TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)option.index, option.val, out optionName, out optionValue);
        StatTitle.Color = StatColor;
        initAsSlotImpl(iconIndex, optionName, optionValue);
    }
}
