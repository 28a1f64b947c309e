/*
 * Builds display strings for items from localized text and inline tags of the form [#RRGGBB],
 * closed by [#] or by a white tag. The name helpers stack subgrade, set and enhancement prefixes
 * in front of the display name. ColoredItemName then colors that name by grade and places the
 * stack count in a language-dependent position. The category and grade helpers share the private
 * colorTag switch, which maps each item grade to a tag and a localized grade word.
 */
using UnityEngine;


using obritia.Common;

/// <summary>
/// Responsible for producing bbcode-like color tags supplemented with localized color-related strings.
/// Currently displays various item-related strings:
///   PrefixedItemName, ColoredItemName, (Colored)Itemcategory, etc.
/// 
///  c.f.
///  - TorchItemDef for json parsing
///  - ItemMessageResolver for real-time chat
/// </summary>
public class TorchColorTag
{
	public static string Grey			{ get { return "[#a9a9a9]"; } }
	public static string DarkGrey		{ get { return "[#787878]"; } }
	public static string White			{ get { return "[#FFFFFF]"; } }
	public static string Blue			{ get { return "[#2778ff]"; } }
	public static string GreyBlue		{ get { return "[#2778bb]"; } }
	public static string Red			{ get { return "[#FF0000]"; } }
	public static string GreyRed		{ get { return "[#bb0000]"; } }
	public static string Green			{ get { return "[#00C500]"; } }


	/// 
	/// String
	/// 

	private static string subGradeStr(TorchStringTable st, uint subGrade) {
		// Subgrade 0 adds nothing. Any other value is looked up as a localized key and bracketed;
		// for example, subgrade 2 reads the key item_subgrade_2.
		return subGrade > 0 ? string.Format("[{0}]", st.GetString("item_subgrade_" + subGrade.ToString())) : string.Empty;
	}

	// No color tags.
	public static string PrefixedItemName(TorchItemDef.ItemData itemData, ItemInfo itemInfo, bool needSetPrefix = true) {
		TorchStringTable st = TorchStringTable.Instance;

		// Sets come first
		string setPrefix = needSetPrefix && itemData.setId > 0 ? string.Format("[{0}]", st.GetString("set_item")) : string.Empty;

		// Enhanced
		string prefix = itemInfo != null && itemInfo.prefixType != 0 ? string.Format("{0} ", ItemPrefixTable.Instance.GetPrefix(itemInfo.prefixType)) : string.Empty;

		// The order is subgrade, set marker, enhancement prefix (which carries its own trailing
		// space), then display name, e.g. "[sub][set]Prefix Name".
		return string.Format("{0}{1}{2}{3}", subGradeStr(st, itemData.subGrade), setPrefix, prefix, itemData.displayName);
	}

	// fully colored, including stackCount flag. the output color matches <grade> from local client's perspective
	public static string PrefixedColoredItemName(TorchItemDef.ItemData itemData, ItemInfo itemInfo, bool needSetPrefix = true) {
		// itemInfo must be non-null here, because status and stack count are read from it
		// directly.
		return ColoredItemName (itemData.grade,
		                       PrefixedItemName (itemData, itemInfo, needSetPrefix), 
		                       itemInfo.status,
		                       itemInfo.stackCount,
		                       itemData.IsGemGoldBP ());
	}

	public static string PrefixedColorItemNameOnly(TorchItemDef.ItemData itemData, ItemInfo itemInfo = null) {
		// ignore status, stackCount, gem/gold staackCount syntax
		return ColoredItemName (itemData.grade, 
		                       PrefixedItemName (itemData, itemInfo),
		                       default(ItemStatus),
		                       (uint)1, 
		                       false);
	}

	// - ex) [Fire]Rare Weapon			if WithColor is true or not specified
	// - ex) [Fire]Rare Weapon			otherwise
	private static string prefixedItemCategoryImpl(TorchStringTable st, string subGrade, TorchItemDef.ItemData.Grade itemGrade, TorchItemDef.ItemCategory cat, bool withColor) {
		// Categories other than jewel, weapon, cloth, accessory, rune or materials leave this
		// empty, so only the grade text remains.
		string catStr = string.Empty;
		if (TorchItemDef.ItemData.IsJewel(cat)) {
			catStr = st.GetString("Jewel");
		} else if(TorchItemDef.ItemData.IsWeapon(cat) || 
		          TorchItemDef.ItemData.IsCloth(cat) || 
		          TorchItemDef.ItemData.IsAccessory(cat) ||
		          TorchItemDef.ItemData.IsRune(cat)) {
			catStr = st.GetString(cat.ToString());
		} else if (cat == TorchItemDef.ItemCategory.Materials) {
			catStr = st.GetString("craft_material_title");
		}

		string grade, colorTag;
		TorchColorTag.colorTag(st, itemGrade, out colorTag, out grade);
		// A space is added only when there is a grade word, so items in the default grade get no
		// stray space before the category.
		if (!grade.Equals(string.Empty)) {
			grade += " ";
		}

		return withColor ? string.Format("{0}{1}{2}{3}[#]", colorTag, subGrade, grade, catStr) : string.Format("{0}{1}{2}", subGrade, grade, catStr);
	}

	/// This function seperated from IsCloth because it will be (often) changed
	public static string PrefixedItemCategory(TorchItemDef.ItemData itemData, bool withColor = true) {
		TorchStringTable st = TorchStringTable.Instance;
		return prefixedItemCategoryImpl(st, subGradeStr(st, itemData.subGrade), itemData.grade, itemData.category, withColor);
	}

	public static string PrefixedItemGrade(TorchItemDef.ItemData itemData, bool withColor = true) {
		TorchStringTable st = TorchStringTable.Instance;

		string grade, colorTag;
		string subGrade = subGradeStr(st, itemData.subGrade);

		TorchColorTag.colorTag(st, itemData.grade, out colorTag, out grade);
		return withColor ? string.Format("{0}{1}{2}[#]", colorTag, subGrade, grade) : string.Format("{0}{1}", subGrade, grade);
	}

	public static string ColoredItemCategory(TorchItemDef.ItemData.Grade grade, TorchItemDef.ItemCategory cat) {
		// Passes no subgrade text, so only the grade and the category appear.
		return prefixedItemCategoryImpl(TorchStringTable.Instance, string.Empty, grade, cat, true);
	}

	///--- Static Helper ---

	// e.g. 	colorTag="[#FF6400]", 
	// 			grade="Legend"
	private static void colorTag(TorchStringTable st, TorchItemDef.ItemData.Grade itemGrade, out string colorTag, out string gradeStr) {
		switch (itemGrade) {
		case TorchItemDef.ItemData.Grade.MAGIC:
			gradeStr = st.GetString("item_grade_magic");
			colorTag = "[#00A500]";
			break;
		case TorchItemDef.ItemData.Grade.RARE:
			gradeStr = st.GetString("item_grade_rare");
			colorTag = "[#2778ff]";
			break;
		case TorchItemDef.ItemData.Grade.EPIC:
			gradeStr = st.GetString("item_grade_epic");
			colorTag = "[#A811FF]";
			break;
		case TorchItemDef.ItemData.Grade.LEGEND:
			gradeStr = st.GetString("item_grade_legend");
			colorTag = "[#FF6400]";
			break;
		case TorchItemDef.ItemData.Grade.ANCIENT:
			gradeStr = st.GetString("item_grade_ancient");
			colorTag = "[#FF0000]";
			break;
		// Any other grade gets an empty grade word and a fallback tag.
		default:
			gradeStr = string.Empty;
			colorTag = "[#B4B4B4]";
			break;
		}
	}

	// statucCount == 1 -> itemName + "[#FFFFFF]"
	// else -> itemName + "[#FFFFFF] * " + stackCount (EN)
	//		or
	// 		   stackCount + "[#FFFFFF] " + itemName(KR, JA)
	public static string ColoredItemName (TorchItemDef.ItemData.Grade itemGrade, string itemName, ItemStatus status = default(ItemStatus), uint stackCount = 1, bool isGemGold = false)
	{
		string colorTag;
		
		// Unidentified items hide their real name and grade color, whatever itemGrade is.
		if (status == ItemStatus.UNIDENTIFIED) {
			// langId should be configured by server, maybe it will be nice to change this code after completing server's
			colorTag = "[#FFFF00]";
			itemName = TorchStringTable.Instance.GetString ("unidentified_item");
		} else {
			string gradeStr;
			TorchColorTag.colorTag (TorchStringTable.Instance, itemGrade, out colorTag, out gradeStr);
		}
		
		// For the Spanish plural, when there is more than one of a non-gem/gold item, an s is
		// appended unless the name already ends in s. The white tag closes the grade color.
		if (TorchStringTable.Instance.GetLangId() == Lang.SPANISH && !isGemGold && stackCount > 1) {
			if ( !string.IsNullOrEmpty(itemName) && itemName[itemName.Length-1] !='s') {
				colorTag += itemName + "s[#FFFFFF]";
			}
			else{
				colorTag += itemName + "[#FFFFFF]";
			}
		}
		else
			colorTag += itemName + "[#FFFFFF]";
		
		// stackCount == 1 -> itemName
		// else ->  itemName + stackCount + countStrKey
		if (stackCount > 1) {
			// Gem/gold items and Spanish put the count first, e.g. "3 " before the tagged name. In
			// any other language the count follows, so three potions become the tagged name, then
			// " 3", then the localized "gae" string.
			if (isGemGold | TorchStringTable.Instance.GetLangId() == Lang.SPANISH) {
				// Flip string order for gem/gold, unless lang != en (kr, jp)
				colorTag =  stackCount.ToString()+ " " + colorTag;
			}
			else {
				colorTag += " " + stackCount.ToString() + TorchStringTable.Instance.GetString ("gae");
			}
		}
		
		return colorTag;
	}

	public static string GetItemName(string itemName, uint stackCount, bool isGemGold = false)
	{
		if ( isGemGold ) {
			// Plain-text version of the count placement in ColoredItemName, with no tags and no
			// localized suffix.
			return stackCount.ToString() + " " + itemName;
		}
		else {
			return itemName + " " + stackCount.ToString();
		}
	}

	public static string GuildNameColor { get { return "[#42C03E]"; } }
	
	public static string ToColorCode(Color c)
	{		
		// Each channel in 0..1 is scaled by 255 and truncated, so Color(1, 0.5, 0) gives
		// "#FF7F00". Alpha is ignored.
		return string.Format("#{0:X2}{1:X2}{2:X2}", (int)(c.r*255), (int)(c.g*255), (int)(c.b*255));
	}
}
