/*
 * Collects fixed UI values in nested static classes. These include composite format strings for
 * string.Format, many with bracketed colour markup of the form [#RRGGBB]…[#], and dialog widths
 * and heights, layout offsets and minimum depths. They also include stack tag and prefab name
 * strings, scene names, currency symbols, and enums that number icons and overlay states. Nearly
 * every member is a const, which C# copies into each use at compile time, so code in another
 * assembly sees a changed value only after it is recompiled. The only behaviour is in three
 * stateless static helpers in Menu. Two turn jewel item data into JewelIcon and JewelGradeIcon
 * values, and one splits a season grade into tier and sub-grade indexes, so they can be called in
 * any order.
 */
using UnityEngine;

/// <summary>
/// Outer container whose own members are general format strings and the reference screen size.
/// Feature-specific values sit in the nested classes below.
/// </summary>
public class UIConst
{
	/// <summary>
	/// The reference resolution is 1024 × 768, a 4:3 ratio (1024 / 768 = 1.333…). The sizes and
	/// offsets elsewhere in this class are plain numbers with no unit stated here.
	/// </summary>
	public const float DEFAULT_SCREEN_WIDTH = 1024f;
	public const float DEFAULT_SCREEN_HEIGHT = 768f;

	/// <summary>
	/// The % and s sit outside the braces, so they are literal characters and the value is not
	/// scaled by 100. The pattern after the colon only fixes the decimals and rounds: 45.6 gives
	/// "46%", "45.6%" and "45.60%" with the three percent forms.
	/// </summary>
	public const string PERCENT_D0_F = "{0:0}%";
	public const string PERCENT_D1_F = "{0:0.0}%";
	public const string PERCENT_D2_F = "{0:0.00}%";
	public const string SECOND_D0_F = "{0:0}s";
	public const string SECOND_D1_F = "{0:0.0}s";
	public const string SECOND_D2_F = "{0:0.00}s";
	/// <summary>
	/// Plain {0} and {1} placeholders apply no numeric pattern, so each argument's own text is
	/// used. For example, (3, 10) gives "3/10" with CURR_SLASH_MAX_F.
	/// </summary>
	public const string LEVEL_F = "Lv.{0}";
	public const string CURR_SLASH_MAX_F = "{0}/{1}";
	public const string DECIMAL_F = "{0:0}";
	public const string DECIMAL_D1_F = "{0:0.0}";
	public const string DECIMAL_D2_F = "{0:0.00}";
	/// <summary>
	/// The value is followed by a coloured change in round brackets: green (#00FF00) after ⓤ for
	/// INC and red (#FF0000) after ⓓ for DEC, each span closed by [#]. Neither pattern adds a sign,
	/// so (120, 15) gives "120[#00FF00](ⓤ15)[#]", and a negative second argument prints its own
	/// minus sign after the glyph.
	/// </summary>
	public const string DECIMAL_INC_F = "{0:0}[#00FF00](ⓤ{1:0})[#]";
	public const string DECIMAL_DEC_F = "{0:0}[#FF0000](ⓓ{1:0})[#]";
	/// <summary>
	/// Same colour markup as the two forms above, but for the difference alone, without the base
	/// value or the round brackets.
	/// </summary>
	public const string DECIMAL_POSITIVE_DIFF_F = "[#00FF00]ⓤ{0:0}[#]";
	public const string DECIMAL_NEGATIVE_DIFF_F = "[#FF0000]ⓓ{0:0}[#]";

	/// <summary>
	/// Bare glyphs in the same green and red markup with no placeholder, so they are complete
	/// strings without string.Format.
	/// </summary>
	public const string ARROW_UP = "[#00FF00]ⓤ[#]";
	public const string ARROW_DOWN = "[#FF0000]ⓓ[#]";
	
	/// <summary>
	/// The 00 pattern pads each part to at least two digits: (5, 3) gives "05:03" and (1, 2, 9)
	/// gives "01:02:09". Values of 100 or more keep all their digits. The string does no time
	/// arithmetic, so each part must already be computed.
	/// </summary>
	public const string HOUR_MINUTE_F = "{0:00}:{1:00}";
	public const string HOUR_MINUTE_SECOND_F = "{0:00}:{1:00}:{2:00}";
	
	public const string NOT_AVAILABLE = "-";

	/// <summary>
	/// Begins with two spaces, which separate it from whatever text it is appended to. {0} has no
	/// numeric pattern, so the argument's own text appears after ⓤ.
	/// </summary>
	public const string STAT_UP = "  [#00FF00](ⓤ{0})[#]";
	/// <summary>
	/// POSTFIX puts the newline first and the space after it, while PREFIX puts the space first and
	/// the newline after. The two are mirror images and are not interchangeable.
	/// </summary>
	public const string MULTILINE_POSTFIX = "\n ";
	public const string MULTILINE_PREFIX = " \n";

	/// <summary>
	/// Menu-side constants grouped by feature prefix (INVEN_, SHOP_, BOSSRAID_ and so on). The
	/// group covers dialog sizes, offsets, depths, page sizes, stack tags, prefab names and icon
	/// enums, plus three static helpers at the end.
	/// </summary>
	public static class Menu
	{
		public const float DOWNLOAD_CONFIRM_DIALOG_WIDTH    = 540f;
		public const float DOWNLOAD_CONFIRM_DIALOG_HEIGHT   = 200f;
		public const float DOWNLOAD_DOWNLOAD_DIALOG_WIDTH   = 460f;
		public const float DOWNLOAD_DOWNLOAD_DIALOG_HEIGHT  = 2f;

		public const float MENU_TOP_OFFSET = 84f;
		/// <summary>
		/// Puts {0} in literal square brackets followed by a space and {1}, so ("A", "hello") gives
		/// "[A] hello".
		/// </summary>
		public const string MENU_TOP_RECENT_CHAT_F = "[{0}] {1}";

		/// <summary>
		/// The list offset is 14 more than the background offset (396 − 382). The same gap of 14
		/// appears for SKILL_HERO, MODIFY and COMBINE (384 − 370), while AVATAR uses 24 (487 −
		/// 463).
		/// </summary>
		public const float INVEN_BG_LEFT_OFFSET    = 382f;
		public const float INVEN_LIST_LEFT_OFFSET  = 396f;
		public const float INVEN_SCROLL_TIME       = 0.5f;
		public const float INVEN_MIN_DEPTH         = 450f;
		/// <summary>
		/// Adds a literal plus sign in front of {0}, whatever its sign: 3 gives "+3", and −3 gives
		/// "+-3".
		/// </summary>
		public const string INVEN_ITEM_ENCHANT_F   = "+{0}";

		public const float AVATAR_BG_LEFT_OFFSET    = 463f;
		public const float AVATAR_LIST_LEFT_OFFSET  = 487f;
		public const float AVATAR_MIN_DEPTH         = 600f;
		/// <summary>
		/// Rounds to a whole number after the literal plus sign, so 12.6 gives "+13".
		/// </summary>
		public const string CHARDETAIL_AVATAR_VALUE_F = "+{0:0}";

		public const float SHOP_BUY_GACHA_DIALOG_WIDTH   = 500f;
		public const float SHOP_BUY_GACHA_DIALOG_HEIGHT  = 426f;
		public const float SHOP_BUY_PRODUCT_DIALOG_WIDTH  = 500f;
		public const float SHOP_BUY_PRODUCT_DIALOG_HEIGHT = 176f;
		public const float SHOP_VIP_INFO_DIALOG_WIDTH   = 484f;
		public const float SHOP_VIP_INFO_DIALOG_HEIGHT  = 424f;
		public const float SHOP_GM_INFO_DIALOG_WIDTH    = 620f;
		public const float SHOP_GM_INFO_DIALOG_HEIGHT   = 280f;
		/// <summary>
		/// SHOP_VIP_CLASS_MAX is plain text with no placeholder, unlike SHOP_VIP_CLASS_F, which
		/// needs one argument.
		/// </summary>
		public const string SHOP_VIP_CLASS_F = "VIP {0}";
		public const string SHOP_VIP_CLASS_MAX = "MAX";

		/// <summary>
		/// (3, 10) gives "[3/10]", the same text as CURR_SLASH_MAX_F inside square brackets.
		/// </summary>
		public const string ITEMDETAIL_PIECE_F = "[{0}/{1}]";

		public const float SKILL_DESC_LEFT_OFFSET  = 20f;
		public const float SKILL_DESC_RIGHT_OFFSET = 424f;
		/// <summary>
		/// Starts with a newline, then {0} in the colour #FED131 closed by [#], so each use adds
		/// one coloured line below the text it follows.
		/// </summary>
		public const string SKILL_DESC_F = "\n[#FED131]{0}[#]";
		public const string SKILL_DESC_SEPARATOR = " / ";
		/// <summary>
		/// Same "Lv." text as LEVEL_F, wrapped in red (#FF0000) markup.
		/// </summary>
		public const string SKILL_LIMIT_LEVEL_F = "[#FF0000]Lv.{0}[#]";
		
		public const float SKILL_HERO_BG_LEFT_OFFSET   = 370f;
		public const float SKILL_HERO_LIST_LEFT_OFFSET = 384f;
		/// <summary>
		/// The first argument goes inside the opening bracket tag, and the string ends with [#], so
		/// it takes a colour code. For example, ("#00FF00", "Set", "Blade", 2, 4) gives
		/// "[#00FF00]Set: Blade(2/4)[#]". The effect form below uses the same leading colour slot
		/// and starts its text with two spaces.
		/// </summary>
		public const string SKILL_HERO_SET_TITLE_F  = "[{0}]{1}: {2}({3}/{4})[#]";
		public const string SKILL_HERO_SET_EFFECT_F = "[{0}]  {1} {2} {3}[#]";
		
		public const float MODIFY_BG_LEFT_OFFSET   = 370f;
		public const float MODIFY_LIST_LEFT_OFFSET = 384f;

		public const float MODIFY_JEWEL_INFO_RIGHT_OFFSET                = 254f;
		public const float MODIFY_JEWEL_SEPARATE_DIALOG_WIDTH            = 700f;
		public const float MODIFY_JEWEL_SEPARATE_DIALOG_HEIGHT           = 220f;

		public const float MODIFY_ENCHANT_INFO_RIGHT_OFFSET              = 396f;
		public const float MODIFY_ENCHANT_GAUGE_WIDTH                    = 296f;
		public const string MODIFY_ENCHANT_VALUE_F                       = "{0}[#00FF00](ⓤ{1})[#]";
		/// <summary>
		/// Like MODIFY_ENCHANT_VALUE_F with a third argument after a slash: (5, 1, 10) gives
		/// "5[#00FF00](ⓤ1)[#]/10", and only the bracketed increase is coloured.
		/// </summary>
		public const string MODIFY_ENCHANT_STEP_F                        = "{0}[#00FF00](ⓤ{1})[#]/{2}";
		public const float MODIFY_ENCHANT_DIALOG_WIDTH                   = 700f;
		public const float MODIFY_ENCHANT_DIALOG_HEIGHT                  = 240f;

		public const float VERSUS_CREATE_DIALOG_WIDTH = 520f;
		public const float VERSUS_CREATE_DIALOG_HEIGHT = 350f;
		public const float VERSUS_CREATEAI_DIALOG_HEIGHT = 500f;
		
		public const float SETTING_DIALOG_WIDTH = 582f;
		public const float SETTING_DIALOG_HEIGHT = 450f;

		public const float ACHIEVEMENT_DIALOG_WIDTH  = 910f;
		public const float ACHIEVEMENT_DIALOG_HEIGHT = 554f;

		public const float MAILBOX_DIALOG_WIDTH  = 888f;
		public const float MAILBOX_DIALOG_HEIGHT = 506f;

		public const float DAILYREWARD_DIALOG_WIDTH = 888f;
		public const float DAILYREWARD_DIALOG_HEIGHT = 386f;

		public const float CHAR_WARNING_DIALOG_WIDTH = 525f;
		public const float CHAR_WARNING_DIALOG_HEIGHT = 240f;

		public const float CHAR_CREATE_DIALOG_WIDTH = 500f;
		public const float CHAR_CREATE_DIALOG_HEIGHT = 240f;

		public const float CHAR_DELETE_DIALOG_WIDTH = 525f;
		public const float CHAR_DELETE_DIALOG_HEIGHT = 240f;

		public const float CRAFT_BG_LEFT_OFFSET   = 382f;
		public const float CRAFT_DESC_RIGHT_OFFSET = 268f;
		/// <summary>
		/// Fixed text with no placeholders, shaped like HOUR_MINUTE_F and CURR_SLASH_MAX_F output
		/// with dashes in place of digits.
		/// </summary>
		public const string CRAFT_REFRESH_TIMER_STOPPED = "--:--";
		public const string CRAFT_MATERIAL_COUNT_CLEARED = "--/--";

		public const float COMBINE_BG_LEFT_OFFSET   = 370f;
		public const float COMBINE_LIST_LEFT_OFFSET = 384f;
		public const float COMBINE_DESC_RIGHT_OFFSET = 268f;

		public const float BOSSRAID_INFO_RIGHT_OFFSET = 370f;
		public const float BOSSRAID_TITLE_OFFSET = 424f;
		public const float BOSSRAID_RANKITEM_LEFT_OFFSET = 310f;
		/// <summary>
		/// Five ranks per page and a cap of 100 divide evenly, giving 100 / 5 = 20 full pages. The
		/// DEATHMATCH_, DAILYDUNGEON_ and GUILDTOWER_ groups use the same 5 and 100.
		/// </summary>
		public const int   BOSSRAID_RANKS_PER_PAGE = 5;
		public const int   BOSSRAID_MAX_DISPLAY_RANKS = 100;
		public const float BOSSRAID_MIN_DEPTH = 60f;
		/// <summary>
		/// Ends with a space after {1}, which DEATHMATCH_ROOM_TITLE_F does not have, so (3, "Room")
		/// gives "3. Room ".
		/// </summary>
		public const string BOSSRAID_ROOM_TITLE_F = "{0}. {1} ";

		public const float BOSSRAID_CREATE_ROOM_DIALOG_WIDTH = 640f;
		public const float BOSSRAID_CREATE_ROOM_DIALOG_HEIGHT = 220f;
		public const float BOSSRAID_ROOM_MIN_DEPTH = 450f;

		public const int DEATHMATCH_RANKS_PER_PAGE = 5;
		public const int DEATHMATCH_MAX_DISPLAY_RANKS = 100;
		public const float DEATHMATCH_ROOM_MIN_DEPTH = 450f;
		public const float DEATHMATCH_INFO_RIGHT_OFFSET = 230f;
		public const float DEATHMATCH_TITLE_OFFSET = 422f;
		public const float DEATHMATCH_RANKITEM_LEFT_OFFSET = 310f;
		public const string DEATHMATCH_ROOM_TITLE_F = "{0}. {1}";
		/// <summary>
		/// Each tab constant's value is its own identifier spelled out as a string.
		/// </summary>
		public const string DEATHMATCH_TAB_PERSONAL = "DEATHMATCH_TAB_PERSONAL";
		public const string DEATHMATCH_TAB_ONEONONE = "DEATHMATCH_TAB_ONEONONE";
		public const string DEATHMATCH_TAB_GUILD = "DEATHMATCH_TAB_GUILD";

		public const float DEATHMATCH_PENDING_DIALOG_WIDTH = 500f;
		public const float DEATHMATCH_PENDING_DIALOG_HEIGHT = 150f;

		public const float DAILY_INFO_RIGHT_OFFSET = 370f;

		public const int STAGE_MAX_HP_POTION = 3;
		public const int STAGE_MAX_MP_POTION = 3;
		public const float STAGE_MIN_DEPTH = 450f;
		/// <summary>
		/// ("Hard", 30) gives "Hard (Lv. 30)". There is a space after "Lv." here, which LEVEL_F
		/// does not have.
		/// </summary>
		public const string STAGE_DIFFICULTY_BUTTON_TEXT_F = "{0} (Lv. {1})";
		public const float STAGE_ENTER_DIALOG_WIDTH = 888f;
		public const float STAGE_ENTER_DIALOG_HEIGHT = 504f;
		public const float STAGE_ENTER_DIALOG_MIN_DEPTH = 450f;

		public const float SERVER_SELECT_DIALOG_WIDTH = 500f;
		public const float SERVER_SELECT_DIALOG_HEIGHT = 250f;

		public const float PARTY_RECV_INVITE_DIALOG_WIDTH = 580f;
		public const float PARTY_RECV_INVITE_DIALOG_HEIGHT = 186f;

		public const float PARTY_SEND_INVITE_DIALOG_WIDTH = 580f;
		public const float PARTY_SEND_INVITE_DIALOG_HEIGHT = 186f;
		public const float PARTY_INVITE_WAIT_TIME = 15f;

		public const float RANKREWARD_DIALOG_WIDTH = 652f;
		public const float RANKREWARD_DIALOG_HEIGHT = 430f;

		public const float SALES_DIALOG_WIDTH = 820f;
		public const float SALES_DIALOG_HEIGHT = 470f;

		public const float VIP_UPGRADE_DIALOG_WIDTH = 500f;
		public const float VIP_UPGRADE_DIALOG_HEIGHT = 460f;

		/// <summary>
		/// The title form is SKILL_HERO_SET_TITLE_F without the colour slot and closing [#], so its
		/// arguments move down by one: ("Set", "Blade", 2, 4) gives "Set: Blade(2/4)". The effect
		/// form takes two text arguments rather than three.
		/// </summary>
		public const string ITEMDETAIL_SET_TITLE_F	= "{0}: {1}({2}/{3})";
		public const string ITEMDETAIL_SET_EFFECT_F	= "{0} {1}";
		
		public const int DAILYDUNGEON_RANKS_PER_PAGE = 5;
		public const int DAILYDUNGEON_MAX_DISPLAY_RANKS = 100;
		public const float DAILYDUNGEON_MIN_DEPTH = 60f;
		
		public const float LABYRINTH_INFO_RIGHT_OFFSET = 370f;

		public const float GROWTH_DIALOG_WIDTH  = 826f;
		public const float GROWTH_DIALOG_HEIGHT = 450f;

		public const float ITEMBIBLE_WIDTH  = 927f;
		public const float ITEMBIBLE_HEIGHT = 527f;

		public const float BOSSRAID_LIST_LEFT_OFFSET = 400f;
		
		public const float VIP_WIDTH  = 710f;
		public const float VIP_HEIGHT = 480f;

		public const float SEL_SERVER_DIALOG_WIDTH = 560f;
		public const float SEL_SERVER_DIALOG_HEIGHT = 254f;

		public const int GUILDTOWER_RANKS_PER_PAGE = 5;
		public const int GUILDTOWER_MAX_DISPLAY_RANKS = 100;
		public const float GUILDTOWER_RIGHT_OFFSET = 370f;
		public const float GUILDTOWER_UPGRADE_WIDTH  = 900f;
		public const float GUILDTOWER_UPGRADE_HEIGHT = 545f;

		/// <summary>
		/// Stack tag values are all distinct across Menu, Common and Game, so a new tag needs a
		/// value not already used. A constant's name and value can differ:
		/// STACK_TAG_GUILDTOWER_LOBBY holds "UISTACK_GUILDTOWER", and
		/// STACK_TAG_DEATHMATCH_ONEONONE_ROOM holds "UISTACK_ONEONONEMATCHROOM". Search by value
		/// when tracing a tag.
		/// </summary>
		public const string STACK_TAG_LOGO               = "UISTACK_LOGO_ROOT";
		public const string STACK_TAG_TOP                = "UISTACK_TOP";
		public const string STACK_TAG_INVEN              = "UISTACK_INVEN";
		public const string STACK_TAG_SKILL              = "UISTACK_SKILL";
		public const string STACK_TAG_SHOP               = "UISTACK_SHOP";
		public const string STACK_TAG_MODIFY             = "UISTACK_MODIFY";
		public const string STACK_TAG_STAGE              = "UISTACK_STAGE";

		public const string STACK_TAG_GUILDTOWER_LOBBY   = "UISTACK_GUILDTOWER";
		public const string STACK_TAG_GUILDTOWER_CONTRIBUTE = "UISTACK_GUILDTOWER_CONTRIBUTE";
		public const string STACK_TAG_GUILDTOWER_LIST    = "UISTACK_GUILDTOWERLIST";
		public const string STACK_TAG_GUILDTOWER_UPGRADE = "UISTACK_GUILDTOWERUPGRADE";
		
		public const string STACK_TAG_BOSSRAID_LOBBY     = "UISTACK_BOSSRAID";
		public const string STACK_TAG_BOSSRAID_LIST      = "UISTACK_BOSSRAIDLIST";
		public const string STACK_TAG_BOSSRAID_ROOM      = "UISTACK_BOSSRAIDROOM";

		public const string STACK_TAG_DEATHMATCH_LOBBY              = "UISTACK_DEATHMATCH";
		public const string STACK_TAG_DEATHMATCH_ROOM               = "UISTACK_DEATHMATCHROOM";
		public const string STACK_TAG_DEATHMATCH_ONEONONE_ROOM      = "UISTACK_ONEONONEMATCHROOM";

		public const string STACK_TAG_ITEM_DETAIL        = "UISTACK_ITEMDETAIL";
		public const string STACK_TAG_SETTING            = "UISTACK_SETTING";
		public const string STACK_TAG_VERSUS             = "UISTACK_VERSUS";
		public const string STACK_TAG_CHAR               = "UISTACK_CHAR";
		public const string STACK_TAG_LOGIN              = "UISTACK_LOGIN";
		public const string STACK_TAG_LOADING            = "UISTACK_LOADING";
		public const string STACK_TAG_ACHIEVEMENT        = "UISTACK_ACHIEVEMENT";
		public const string STACK_TAG_MAILBOX            = "UISTACK_MAILBOX";
		public const string STACK_TAG_ITEMRECEIVE        = "UISTACK_ITEMRECEIVE";
		public const string STACK_TAG_DAILYREWARD        = "UISTACK_DAILYREWARD";
		public const string STACK_TAG_CRAFT              = "UISTACK_CRAFT";
		public const string STACK_TAG_STAFF              = "UISTACK_STAFF";
		public const string STACK_TAG_DOWNLOAD           = "UISTACK_DOWNLOAD";
		public const string STACK_TAG_RANKREWARD         = "UISTACK_RANKREWARD";
		public const string STACK_TAG_SALES              = "UISTACK_SALES";
		public const string STACK_TAG_VIP_UPGRADE        = "UISTACK_VIPUPGRADE";
		public const string STACK_TAG_ITEMREWARD         = "UISTACK_ITEMREWARD";
		
		public const string STACK_TAG_DAILY_LOBBY        = "UISTACK_DAILY";
		public const string STACK_TAG_COMBINE            = "UISTACK_COMBINE";
		public const string STACK_TAG_AVATAR             = "UISTACK_AVATAR";
		
		public const string STACK_TAG_RETURNREWARD       = "UISTACK_RETURNREWARD";
		public const string STACK_TAG_LABYRINTH_LOBBY    = "UISTACK_LABYRINTH";
		public const string STACK_TAG_RUNESHOP		     = "UISTACK_RUNESHOP";
		
		public const string STACK_TAG_GROWTH		     = "UISTACK_GROWTH";
		public const string STACK_TAG_TICKET_RESULT	     = "UISTACK_TICKET_RESULT";
		public const string STACK_TAG_ITEMBIBLE			 = "UISTACK_ITEMBIBLE";
		public const string STACK_TAG_VIP			     = "UISTACK_VIP";

		public const string STACK_TAG_SELECET_SERVER	 = "UISTACK_SELECET_SERVER";

		/// <summary>
		/// The Menu_, Dialog_ or Game_ prefix is part of each value and does not always match the
		/// group a constant sits in. For example, PREFAB_NAME_GUILDTOWER_UPGRADE is
		/// "Dialog_GuildTowerUpgrade", and PREFAB_NAME_PASS_RESULT is
		/// "Game_Dialog_Pass_Ticket_Single_Result".
		/// </summary>
		public const string PREFAB_NAME_TOP              = "Menu_Top";
		public const string PREFAB_NAME_INVEN            = "Menu_Inventory";
		public const string PREFAB_NAME_SKILL            = "Menu_Skill";
		public const string PREFAB_NAME_SHOP             = "Menu_Shop";
		public const string PREFAB_NAME_MODIFY           = "Menu_Modify";
		public const string PREFAB_NAME_STAGE            = "Menu_Stage";

		public const string PREFAB_NAME_GUILDTOWER_LOBBY   = "Menu_GuildTower";
		public const string PREFAB_NAME_GUILDTOWER_LIST    = "Menu_GuildTowerList";
		public const string PREFAB_NAME_GUILDTOWER_UPGRADE = "Dialog_GuildTowerUpgrade";

		public const string PREFAB_NAME_BOSSRAID_LOBBY   = "Menu_BossRaid";
		public const string PREFAB_NAME_BOSSRAID_LIST    = "Menu_BossRaidList";
		public const string PREFAB_NAME_BOSSRAID_ROOM    = "Menu_BossRaidRoom";

		public const string PREFAB_NAME_DEATHMATCH_LOBBY            = "Menu_DeathMatch";
		public const string PREFAB_NAME_DEATHMATCH_ROOM             = "Menu_DeathMatchRoom";
		public const string PREFAB_NAME_DEATHMATCH_ONEONONE_ROOM    = "Menu_OneOnOneRoom";
		
		public const string PREFAB_NAME_ITEM_DETAIL      = "Dialog_ItemDetail";
		public const string PREFAB_NAME_SETTING          = "Dialog_Setting";
		public const string PREFAB_NAME_VERSUS           = "Dialog_Versus";
		public const string PREFAB_NAME_CHAR             = "Menu_Char";
		public const string PREFAB_NAME_LOGIN            = "Dialog_Login";
		public const string PREFAB_NAME_LOADING          = "Dialog_Loading";
		public const string PREFAB_NAME_ACHIEVEMENT      = "Dialog_Achievement";
		public const string PREFAB_NAME_MAILBOX          = "Dialog_Mailbox";
		public const string PREFAB_NAME_ITEMRECEIVE      = "Dialog_ItemReceive";
		public const string PREFAB_NAME_ITEMRECEIVESLIM  = "Dialog_ItemReceiveSlim";
		public const string PREFAB_NAME_DAILYREWARD      = "Dialog_DailyReward";
		public const string PREFAB_NAME_CRAFT            = "Menu_Craft";
		public const string PREFAB_NAME_STAFF            = "Dialog_Staff";
		public const string PREFAB_NAME_DOWNLOAD         = "Dialog_Download";
		public const string PREFAB_NAME_RANKREWARD       = "Dialog_RankReward";
		public const string PREFAB_NAME_SALES            = "Dialog_Sales";
		public const string PREFAB_NAME_SALE_BUNDLES     = "Dialog_Sale_Bundles";
		public const string PREFAB_NAME_VIP_UPGRADE      = "Dialog_VIPUpgrade";
		public const string PREFAB_NAME_ITEMREWARD       = "Dialog_ItemReward";

		public const string PREFAB_NAME_DAILY_LOBBY      = "Menu_Daily";
		public const string PREFAB_NAME_COMBINE          = "Menu_Combine";
		public const string PREFAB_NAME_AVATAR           = "Menu_Avatar";

		public const string PREFAB_NAME_RETURNREWARD     = "Dialog_ReturnReward";
		public const string PREFAB_NAME_LABYRINTH_LOBBY  = "Menu_Labyrinth";
		public const string PREFAB_NAME_RUNESHOP	     = "Dialog_RuneShop";

		public const string PREFAB_NAME_GROWTH			 = "Dialog_Growth";
		public const string PREFAB_NAME_PASS_RESULT		 = "Game_Dialog_Pass_Ticket_Single_Result";
		public const string PREFAB_NAME_ITEMBIBLE		 = "Dialog_ItemBible";
		public const string PREFAB_NAME_VIP				 = "Dialog_VIP";

		public const string PREFAB_NAME_SELECT_SERVER    = "Dialog_ServerList";
				
		/// <summary>
		/// Members without an explicit value count up from the previous member, so TYPE_LOCKED is
		/// 1. The same rule sets the numbers in every enum below.
		/// </summary>
		public enum CharBlankIconType
		{
			TYPE_BLANK = 0,
			TYPE_LOCKED,
		}

		/// <summary>
		/// Values run from TYPE_OPEN_VERSUS = 0 to TYPE_FACE_SAVAGE = 9. Inserting a member shifts
		/// every later value, while appending keeps them.
		/// </summary>
		public enum CommonBannerIconType
		{
			TYPE_OPEN_VERSUS = 0,
			TYPE_OPEN_CRAFT,
			TYPE_OPEN_DAILYDUNGEON,
			TYPE_ACHIEVEMENT,
			TYPE_OPEN_BOSSRAID,
			TYPE_FACE_WARRIOR,
			TYPE_FACE_KUNOICHI,
			TYPE_FACE_DEVILHUNTER, 
			TYPE_FACE_SHAMAN,
			TYPE_FACE_SAVAGE
		}

		/// <summary>
		/// All four values are explicit, 0 to 3, so reordering the members would not change their
		/// numbers.
		/// </summary>
		public enum EnchantGauge
		{
			GAUGE_CURRENT    = 0,
			GAUGE_NEXT       = 1,
			GAUGE_OVER       = 2,
			GAUGE_BACKGROUND = 3
		}

		/// <summary>
		/// ICON_SORT_ACCESSORY is 6: it comes after DESC (4) and ASC (5), not next to the other
		/// category sorts.
		/// </summary>
		public enum InvenButtonIcon
		{
			ICON_SORT_ALL = 0,
			ICON_SORT_WEAPON,
			ICON_SORT_ARMOR,
			ICON_SORT_ETC,
			ICON_SORT_DESC,
			ICON_SORT_ASC,
			ICON_SORT_ACCESSORY,
			ICON_DETAIL_OPEN,
			ICON_DETAIL_CLOSE,
		}

		public enum InvenItemRepairIcon
		{
			ICON_RED = 0,
			ICON_YELLOW
		}

		public enum InvenItemTypeIcon
		{
			ICON_WEAPON = 0,
			ICON_ARMOR
		}

		public enum InvenStatIcon
		{
			ICON_HP = 0,
			ICON_ARMOR,
			ICON_DPS,
			ICON_MP,
			ICON_FIRE,
			ICON_WATER,
			ICON_POISON,
			ICON_LIGHTNING
		}
		
		/// <summary>
		/// GRADE_I to GRADE_XI run from 0 to 10, one less than the grade they name. GRADE_INVALID
		/// is set to −1 so that it lies outside that range instead of taking the next implicit
		/// value, 11.
		/// </summary>
		public enum JewelGradeIcon
		{
			GRADE_I  = 0,
			GRADE_II,
			GRADE_III,
			GRADE_IV,
			GRADE_V,
			GRADE_VI,
			GRADE_VII,
			GRADE_VIII,
			GRADE_IX,
			GRADE_X,
			GRADE_XI,
			
			GRADE_INVALID = -1
		}
		
		/// <summary>
		/// ICON_BLANK is 0, and the nine gems run from 1 to 9 in declaration order. ICON_RESERVED1
		/// and ICON_RESERVED2 are 10 and 11, and GetJewelCategoryToIcon never returns them.
		/// </summary>
		public enum JewelIcon
		{
			ICON_BLANK = 0,
			ICON_GARNET,
			ICON_RUBY,
			ICON_ZIRCON,
			ICON_TOPAZ,
			ICON_EMERALD,
			ICON_OPAL,
			ICON_SAPPHIRE,
			ICON_AMETHYST,
			ICON_DIAMOND,
			
			ICON_RESERVED1,
			ICON_RESERVED2
		}

		/// <summary>
		/// The value 2 marks the equipped pair and 1 marks the selected pair, so EQUIPPED_SELECTED
		/// = 2 + 1 = 3.
		/// </summary>
		public enum JewelSlotBackground
		{
			BACKGROUND_UNEQUIPPED          = 0,
			BACKGROUND_UNEQUIPPED_SELECTED = 1,
			BACKGROUND_EQUIPPED            = 2,
			BACKGROUND_EQUIPPED_SELECTED   = 3
		}

		/// <summary>
		/// Numbered like SkillItemTypeIcon: five level members from 0 to 4, then DPS 5, ARMOR 6,
		/// ENCHANT 7 and LEVEL 8.
		/// </summary>
		public enum JewelValueIcon
		{
			ICON_GEM_LEVEL1 = 0,
			ICON_GEM_LEVEL2,
			ICON_GEM_LEVEL3,
			ICON_GEM_LEVEL4,
			ICON_GEM_LEVEL5,
			ICON_VALUE_DPS,
			ICON_VALUE_ARMOR,
			ICON_VALUE_ENCHANT,
			ICON_VALUE_LEVEL
		}

		/// <summary>
		/// No explicit values, so TYPE_PROVIDER is 0 and TYPE_LEVELUPBLESS is 5.
		/// </summary>
		public enum MailboxIconType
		{
			TYPE_PROVIDER,
			TYPE_SYSTEM,
			TYPE_SHOP,
			TYPE_ROULETTE,
			TYPE_FRIEND,
			TYPE_LEVELUPBLESS
		}
		
		public enum ShopPriceType
		{
			TYPE_GEM = 0,
			TYPE_FRIEND_POINT,
			TYPE_GOLD,
			TYPE_FORTUNE_COOKIE,
			TYPE_MAGIC_DUST,
			TYPE_DCOIN
		}

		/// <summary>
		/// The explicit values are out of order. LINE_TO_LEFT and LINE_TO_RIGHT follow
		/// LINE_DISABLED (0) and become 1 and 2, so the five members cover 0 to 4 with no
		/// duplicate. A member added after LINE_TO_RIGHT would get 3, the same value as
		/// LINE_ARROW_DISABLED.
		/// </summary>
		public enum SkillActiveLines
		{
			LINE_ARROW_ENABLED = 4,
			LINE_ARROW_DISABLED = 3,
			LINE_DISABLED = 0,
			LINE_TO_LEFT,
			LINE_TO_RIGHT
		}

		public enum SkillButtonFaces
		{
			FACE_SKILL_ENABLED = 0,
			FACE_SKILL_DISABLED,
			FACE_UPGRADE_ENABLED,
			FACE_UPGRADE_DISABLED,
		}

		public enum SkillItemTypeIcon
		{
			ICON_I = 0,
			ICON_II,
			ICON_III,
			ICON_IV,
			ICON_V,
			ICON_WEAPON,
			ICON_ARMOR,
			ICON_ENCHANT,
			ICON_LEVEL
		}

		public enum StageBannerIconType
		{
			TYPE_OPEN_DIFFICULTY = 0,
			TYPE_OPEN_CRACK,
			TYPE_OPEN_THEME_2,
			TYPE_OPEN_THEME_3,
			TYPE_OPEN_THEME_4,
		}

		/// <summary>
		/// Clear overlays are 0 to 2 and complete overlays 3 to 5, so for the same star count the
		/// complete value is the clear value plus 3.
		/// </summary>
		public enum StagePointClear
		{
			OVERLAY_CLEAR_STAR_1 = 0,
			OVERLAY_CLEAR_STAR_2,
			OVERLAY_CLEAR_STAR_3,
			OVERLAY_COMPLETE_STAR_1,
			OVERLAY_COMPLETE_STAR_2,
			OVERLAY_COMPLETE_STAR_3,
		}
		
		public enum TopQuickMenuIcon
		{
			ICON_WORLD = 0,
			ICON_BOSSRAID,
			ICON_CHANGE
		}

		// static util method
		public static JewelIcon GetJewelCategoryToIcon( TorchItemDef.ItemCategory cat )
		{
			// Maps each of the nine jewel categories to its icon. Any other category, jewel or
			// not, leaves the switch without a match and returns ICON_BLANK rather than throwing.
			switch( cat )
			{
			case TorchItemDef.ItemCategory.Jewel_Garnet :  return JewelIcon.ICON_GARNET;
			case TorchItemDef.ItemCategory.Jewel_Ruby :    return JewelIcon.ICON_RUBY;
			case TorchItemDef.ItemCategory.Jewel_Zircon :  return JewelIcon.ICON_ZIRCON;
			case TorchItemDef.ItemCategory.Jewel_Topaz :   return JewelIcon.ICON_TOPAZ;
			case TorchItemDef.ItemCategory.Jewel_Emerald : return JewelIcon.ICON_EMERALD;
			case TorchItemDef.ItemCategory.Jewel_Opal :    return JewelIcon.ICON_OPAL;
			case TorchItemDef.ItemCategory.Jewel_Sapphire :return JewelIcon.ICON_SAPPHIRE;
			case TorchItemDef.ItemCategory.Jewel_Amethyst :return JewelIcon.ICON_AMETHYST;
			case TorchItemDef.ItemCategory.Jewel_Diamond : return JewelIcon.ICON_DIAMOND;
			}

			return JewelIcon.ICON_BLANK;
		}

		/// <summary>
		/// Reads the grade from the item's name text: the text is split on '_', the first part must
		/// equal "Jewel" exactly (case-sensitive), and the last part is parsed as an integer. A
		/// name such as "Jewel_Ruby_3" splits into "Jewel", "Ruby" and "3" and returns GRADE_III.
		/// "Jewel_3" gives the same result, because only the first and last parts are read.
		/// </summary>
		public static JewelGradeIcon GetJewelGradeToIcon( TorchItemDef.ItemData itemData )
		{
			string[] gradeName = itemData.name.ToString().Split( '_' );
			if( 0 < gradeName.Length )
			{
				if( "Jewel" == gradeName[ 0 ] )
				{
					
					string gradeStr = gradeName[ gradeName.Length - 1 ];
					int grade = 0;
					// A last part that is not a whole number leaves grade at 0, which has no case,
					// so "Jewel_Ruby" returns GRADE_INVALID. Numbers outside 1 to 11, such as 12,
					// fall through to GRADE_INVALID as well.
					int.TryParse( gradeStr, out grade );
					switch( grade )
					{
					case 1:  return JewelGradeIcon.GRADE_I;
					case 2:  return JewelGradeIcon.GRADE_II;
					case 3:  return JewelGradeIcon.GRADE_III;
					case 4:  return JewelGradeIcon.GRADE_IV;
					case 5:  return JewelGradeIcon.GRADE_V;
					case 6:  return JewelGradeIcon.GRADE_VI;
					case 7:  return JewelGradeIcon.GRADE_VII;
					case 8:  return JewelGradeIcon.GRADE_VIII;
					case 9:  return JewelGradeIcon.GRADE_IX;
					case 10: return JewelGradeIcon.GRADE_X;
					case 11: return JewelGradeIcon.GRADE_XI;
					}
				}
			}

			return JewelGradeIcon.GRADE_INVALID;
		}

		/// <summary>
		/// Splits a one-based season grade into groups of three with integer division: tierIndex =
		/// (grade − 1) / 3 and subGradeIndex = (grade − 1) % 3. Grade 1 gives (0, 0), 3 gives (0,
		/// 2), 4 gives (1, 0) and 8 gives (2, 1).
		/// </summary>
		public static void TierToIconIndex(uint seasonGrade, out int tierIndex, out int subGradeIndex)
		{
			// Grade 0 is handled before the subtraction because seasonGrade is unsigned, so 0 − 1
			// cannot be −1. It maps to the same (0, 0) as grade 1.
			if (seasonGrade==0)
			{
				tierIndex = 0;
				subGradeIndex = 0;
			}
			else
			{
				// The cast applies to (seasonGrade − 1) before the division, so the quotient and
				// the remainder are both computed on int values.
				tierIndex = (int)(seasonGrade-1)/3;
				subGradeIndex = (int)(seasonGrade-1)%3;
			}
		}
	}

	/// <summary>
	/// Name length limits, community, guild and invite dialog sizes, stack tags, prefab names and
	/// icon enums that sit outside the Menu group.
	/// </summary>
	public static class Common
	{
		public const int CHAR_NAME_MIN_LENGTH = 4;
		public const int CHAR_NAME_MAX_LENGTH = 12;
		public const int GUILD_NAME_MIN_LENGTH = 4;
		public const int GUILD_NAME_MAX_LENGTH = 12;

		public const string COMMUNITY_CHAT_CHANNEL_F = "CH. {0}";
		/// <summary>
		/// (30, "Warrior") gives "Lv30 Warrior" with LEVEL_CLASS_F, and CLASS_LEVEL_F takes the
		/// same two arguments the other way round. Neither form has the dot that LEVEL_F puts after
		/// "Lv".
		/// </summary>
		public const string COMMUNITY_USER_LEVEL_CLASS_F = "Lv{0} {1}";
		public const string COMMUNITY_USER_CLASS_LEVEL_F = "{0} Lv{1}";
		public const string COMMUNITY_GUILD_LEVEL_CLASS_F = "Lv {0}";

		public const float COMMUNITY_OUT_DIALOG_WIDTH    = 700f;
		public const float COMMUNITY_OUT_DIALOG_HEIGHT   = 210f;
		public const float COMMUNITY_DISMISS_DIALOG_WIDTH  = 700f;
		public const float COMMUNITY_DISMISS_DIALOG_HEIGHT = 200f;
		public const float COMMUNITY_CREATE_DIALOG_WIDTH   = 700f;
		public const float COMMUNITY_CREATE_DIALOG_HEIGHT  = 240f;
		public const float COMMUNITY_DELFRIEND_DIALOG_WIDTH   = 700f;
		public const float COMMUNITY_DELFRIEND_DIALOG_HEIGHT  = 200f;
		public const float COMMUNITY_DELMEMBER_DIALOG_WIDTH   = 700f;
		public const float COMMUNITY_DELMEMBER_DIALOG_HEIGHT  = 200f;
		public const float COMMUNITY_CHANNEL_DIALOG_WIDTH     = 380f;
		public const float COMMUNITY_CHANNEL_DIALOG_HEIGHT    = 200f;
		public const float COMMUNITY_CHAT_LEFT_OFFSET     = 230f;
		public const float COMMUNITY_CHAT_RIGHT_OFFSET    = 230f;
		public const float COMMUNITY_CHAT_HORIZONTAL_PADDING = 30f;
		public const float CHARDETAIL_MIN_DEPTH = 500f;

		public const float DIALOG_BACKGROUND_CLASSIC_DEFAULT_BUTTON_WIDTH = 144f;
		public const float DIALOG_BACKGROUND_SQUARE_DEFAULT_BUTTON_WIDTH  = 1f;
		public const float DIALOG_BACKGROUND_SHOP_DEFAULT_BUTTON_WIDTH    = 1f;
		public const float DIALOG_BACKGROUND_SLIM_DEFAULT_BUTTON_WIDTH    = 180f;
		
		public const float GUILD_EMBLEM_EDIT_WIDTH  = 906f;
		public const float GUILD_EMBLEM_EDIT_HEIGHT = 555f;

		public const float GUILD_UPGRADE_CONFIRM_WIDTH  = 600f;
		public const float GUILD_UPGRADE_CONFIRM_HEIGHT = 500f;

		/// <summary>
		/// 24 × 3600 = 86400, evaluated at compile time as an int.
		/// </summary>
		public const int COMMUNITY_HEART_REFILL_DURATION = 24 * 3600; // 하트 충전에 필요한 시간(초)

		public const float INVITE_DIALOG_WIDTH  = (612f);
		public const float INVITE_DIALOG_HEIGHT = (518f);

		public const string STACK_TAG_CHATTING        = "UISTACK_CHATTING";
		public const string STACK_TAG_COMMUNITY       = "UISTACK_COMMUNITY";
		public const string STACK_TAG_GUILD           = "UISTACK_GUILD";
		public const string STACK_TAG_COMMUNITY_CONFIG = "UISTACK_COMMUNITY_CONFIG";
		public const string STACK_TAG_CHARDETAIL      = "UISTACK_CHARDETAIL";
		public const string STACK_TAG_INVITE          = "UISTACK_INVITE";
		public const string STACK_TAG_BANNER          = "UISTACK_BANNER";

		public const string PREFAB_NAME_CHATTING       = "Menu_Chatting";
		public const string PREFAB_NAME_COMMUNITY      = "Dialog_Community";
		public const string PREFAB_NAME_GUILD          = "Dialog_Guild";
		public const string PREFAB_NAME_CHARDETAIL     = "Dialog_CharDetail";
		public const string PREFAB_NAME_INVITE         = "Dialog_Invite";
		public const string PREFAB_NAME_GAMEINVITE	   = "Dialog_GameInvite";
		public const string PREFAB_NAME_NOT_ENOUGH_STONE   = "Dialog_NotEnoughStone";

		public const string PREFAB_NAME_DIALOGBACKGROUND_CLASSIC = "Dialog_Background_Classic";
		public const string PREFAB_NAME_DIALOGBACKGROUND_SQUARE  = "Dialog_Background_Square";
		public const string PREFAB_NAME_DIALOGBACKGROUND_SHOP    = "Dialog_Background_Shop";
		public const string PREFAB_NAME_DIALOGBACKGROUND_SLIM    = "Dialog_Background_Slim";

		public const string SPEECH_BUBBLE_INVEN_TAG = "INVEN";

		public enum AchievementCheckpoint
		{
			CHECKPOINT_NOT_DONE = 0,
			CHECKPOINT_DONE,
		}

		public enum AchievementOverlay
		{
			OVERLAY_DISABLED = 0,
			OVERLAY_REWARDED,
		}

		public enum DialogIcon
		{
			ICON_CHECKED = 0,
			ICON_NOT_CHECKED,
			ICON_WARNING,
			ICON_TIP,
		}

		/// <summary>
		/// ICON_PASSTICKET is 6, and ICON_D_COIN then jumps to 11, leaving 7 to 10 without a
		/// member. The three members after it become 12, 13 and 14.
		/// </summary>
		public enum PriceIcon
		{
			ICON_GEM = 0,
			ICON_TICKET,
			ICON_GOLD,
			ICON_ENERGY,
			ICON_OPTION,
			ICON_MATERIAL,
			ICON_PASSTICKET,
			ICON_D_COIN = 11,
			ICON_GOLD_AND_GEM,
			ICON_UNIQUE_OPTION,
			ICON_SET_UPGRADE,
		}

	}

	/// <summary>
	/// Text formats, stack tags, prefab names and countdown counts for in-play screens.
	/// </summary>
	public static class Game
	{
		public const string DEATH_RESULT_POINT_F          = "{0} +{1}";
		
		public const string START_BANNER_STAGENAME_DIFFICULTY_F    = "{0} ({1})";
		public const string START_BANNER_CHALLENGE_F               = "{0}: {1}";

		/// <summary>
		/// Minutes are padded to two digits, then seconds get two integer digits and one decimal,
		/// so (2, 7.26) gives "02:07.3". The seconds are rounded, not truncated.
		/// </summary>
		public const string BOSSRAID_CLEARTIME_F          = "{0:00}:{1:00.0}";
		/// <summary>
		/// MYNAME_F wraps {0} in #FEE600 markup. The leaderboard forms add {1} in literal square
		/// brackets coloured #828282, and LEADERBOARD_MYNAME_F is LEADERBOARD_F with the MYNAME_F
		/// colour applied to {0}.
		/// </summary>
		public const string BOSSRAID_MYNAME_F             = "[#FEE600]{0}[#]";
		public const string BOSSRAID_LEADERBOARD_F        = "{0} [#828282][{1}][#]";
		public const string BOSSRAID_LEADERBOARD_MYNAME_F = "[#FEE600]{0}[#] [#828282][{1}][#]";

		/// <summary>
		/// This tag uses a UICAM_ prefix, while the other tags in this group use UISTACK_.
		/// </summary>
		public const string STACK_TAG_CAMERA_PAUSEMENU = "UICAM_PAUSE";
		public const string STACK_TAG_GAME_COMMON      = "UISTACK_GCOMMON";
		public const string STACK_TAG_GAME_PLAYABLE    = "UISTACK_GPLAYABLE";
		public const string STACK_TAG_GAME_VILLAGE     = "UISTACK_GVILLAGE";
		public const string STACK_TAG_GAME_SINGLE      = "UISTACK_GSINGLE";
		public const string STACK_TAG_GAME_DEATHMATCH  = "UISTACK_GDEATHMATCH";
		public const string STACK_TAG_GAME_BOSSRAID    = "UISTACK_GBOSSRAID";
		public const string STACK_TAG_GAME_RESURRECT   = "UISTACK_GRESURRECT";
		public const string STACK_TAG_GAME_RESULT      = "UISTACK_GRESULT";
		public const string STACK_TAG_GAME_BOSSHP      = "UISTACK_GBOSSHP";
		public const string STACK_TAG_GAME_TOWER_CHARACTER_HP		= "UISTACK_GTOWERHP";
		
		public const string PREFAB_NAME_GAME_COMMON 	= "Game_Common";
		public const string PREFAB_NAME_GAME_VILLAGE 	= "Game_Village";
		public const string PREFAB_NAME_GAME_DEATHMATCH	= "Game_DeathMatch";
		public const string PREFAB_NAME_GAME_BOSSRAID 	= "Game_BossRaid";
		
		public const string PREFAB_NAME_GAME_RESURRECT_SINGLE 		= "Game_Dialog_Single_Resurrect";
		public const string PREFAB_NAME_GAME_RESULT_SINGLE 			= "Game_Dialog_Single_Result";
		
		public const string PREFAB_NAME_GAME_RESURRECT_CRACK 		= "Game_Dialog_Crack_Resurrect";
		public const string PREFAB_NAME_GAME_RESULT_CRACK 			= "Game_Dialog_Crack_Result";
		
		public const string PREFAB_NAME_GAME_RESURRECT_DAILY 		= "Game_Dialog_DailyDungeon_Resurrect";
		public const string PREFAB_NAME_GAME_RESULT_DAILY 			= "Game_Dialog_DailyDungeon_Result";
		
		public const string PREFAB_NAME_GAME_RESURRECT_DEATH 		= "Game_Dialog_Death_Resurrect";
		public const string PREFAB_NAME_GAME_RESULT_DEATH 			= "Game_Dialog_Death_Result";
		public const string PREFAB_NAME_GAME_RESULT_ONEONONE 		= "Game_Dialog_OneOnOne_Result";
		
		public const string PREFAB_NAME_GAME_RESURRECT_BOSS 		= "Game_Dialog_Boss_Resurrect";
		public const string PREFAB_NAME_GAME_RESULT_BOSS 			= "Game_Dialog_Boss_Result";
		
		public const string PREFAB_NAME_GAME_BOSSHP		 			= "Game_BossHP";
		public const string PREFAB_NAME_TOWER_CHRACTER_HP			= "Game_TowerCharacterHP";
		
		public const string PREFAB_NAME_GAME_RESULT_LABYRINTH 		= "Game_Dialog_Labyrinth_Result";
		public const string PREFAB_NAME_GAME_RESULT_TOWER 			= "Game_Dialog_Tower_Result";
		public const string PREFAB_NAME_GAME_RESURRECT_LABYRINTH	= "Game_Dialog_Labyrinth_Resurrect";

		public const int DEATHMATCH_RESURRECT_COUNTDOWN = 9;
		public const int BOSSRAID_RESURRECT_COUNTDOWN   = 9;
		public const int BOSSRAID_RETURN_COUNTDOWN      = 3;
		public const int DAILYDUNGEON_RESURRECT_COUNTDOWN = 9;
		public const int DAILYDUNGEON_RETURN_COUNTDOWN  = 3;
		
		/// <summary>
		/// Members alternate normal and rage for each class, so the value equals ClassFace × 2 +
		/// CharStatFace. For example, FACE_KUNOICHI (1) × 2 + FACE_RAGE (1) = 3 =
		/// FACE_KUNOICHI_RAGE.
		/// </summary>
		public enum CharStatClassFace
		{
			FACE_WARRIOR = 0,
			FACE_WARRIOR_RAGE,
			FACE_KUNOICHI,
			FACE_KUNOICHI_RAGE,
		}

		public enum CharStatFace
		{
			FACE_NORMAL = 0,
			FACE_RAGE
		}
		
		/// <summary>
		/// The explicit values are out of declaration order and follow value = (active ? 2 : 0) +
		/// (foreground ? 1 : 0). For example, FOREGROUND_ACTIVE = 2 + 1 = 3.
		/// </summary>
		public enum CharStatRageGauge
		{
			FOREGROUND_ACTIVE = 3,
			FOREGROUND_INACTIVE = 1,
			BACKGROUND_ACTIVE = 2,
			BACKGROUND_INACTIVE = 0
		}
	}

	/// <summary>
	/// Scene name strings. All of them except GAMECOMMON share the DA2_ prefix.
	/// </summary>
	public static class Scene
	{
		public const string LOGO = "DA2_logo";
		public const string INTRO = "DA2_level_intro";
		public const string CHAR = "DA2_char";
		public const string VILLAGE = "DA2_village_frost";
		public const string DEATHMATCH = "DA2_deathmatch";
		public const string BOSSRAID = "DA2_bossraid";
		public const string GAMECOMMON = "JawDropper_GameCommon";
	}

	/// <summary>
	/// Declared at the top level rather than nested, and its values 0 and 1 follow the class order
	/// that Game.CharStatClassFace uses.
	/// </summary>
	public enum ClassFace
	{
		FACE_WARRIOR = 0,
		FACE_KUNOICHI
	}
	
	/// <summary>
	/// VIP_LEVEL_COLOR wraps {0} in #ffff00 markup, written in lower case unlike the other colour
	/// codes. VIP_LEVEL gives the same text as Menu.SHOP_VIP_CLASS_F.
	/// </summary>
	public static class VIP
	{
		public const string VIP_LEVEL_COLOR = "[#ffff00]{0}[#]";
		public const string VIP_LEVEL = "VIP {0}";
	}

	public static class CurrencySymbol
	{
		/// <summary>
		/// The symbols are non-ASCII characters, so the source file's encoding must keep them
		/// intact. JPY and CNY hold the same "¥", so the symbol alone cannot tell them apart, and
		/// USD is three characters long rather than one.
		/// </summary>
		public const string KRW = "₩";
		public const string EUR = "€";
		public const string EUR_OLD = "₠";
		public const string JPY = "¥";
		public const string CNY = "¥";
		public const string RU = "₽";
		public const string USD = "US$";
	}
}
