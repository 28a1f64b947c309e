/*
 * Holds the definition of one item type (name key, category, grade, stack size, level) and derives
 * classification, base stats and display text from it. Static category predicates, each with an
 * instance wrapper that passes this item's category, decide which level-table lookup supplies base
 * min/max values in GetMinVal and GetMaxVal, and which total GetDisplayValue reads from a single
 * shared stat builder. Three static switches turn an OptionName and a raw integer into text: a
 * title and value, a coloured difference, and a min~max range. Percentage and second kinds are
 * stored in tenths and divided by 10 for display. GetDisplayTitleString chains the category
 * checks, GetDisplayType, GetDisplayValue and OptionString, while Clone and CloneWithEnchant build
 * modified ItemInfo copies for previews.
 */
using System.Collections.Generic;
using UnityEngine;
using PridaRix;
using obritia.Common;

namespace TorchItemDef
{
    /// <summary>
    /// Unity's serializer handles the public fields below; the private _level has no SerializeField
    /// attribute, so it is not among them.
    /// </summary>
    [System.Serializable]
    public class ItemData
    {
        /// <summary>
        /// Whole-number difference formats. The value is always passed as a non-negative magnitude,
        /// and the marker glyph plus colour tag carry the direction.
        /// </summary>
        private const string POSITIVE_DIFF_F = "[#00FF00](ⓤ{0})[#]";
        private const string NEGATIVE_DIFF_F = "[#FF0000](ⓓ{0})[#]";

        /// <summary>
        /// Percentage difference with no explicit sign. It is used only for the ADD_DEBUFF_*
        /// options, whose OptionString text also has no leading plus.
        /// </summary>
        private const string POSITIVE_PDIFF_F = "[#00FF00](ⓤ{0:0.0}%)[#]";
        private const string NEGATIVE_PDIFF_F = "[#FF0000](ⓓ{0:0.0}%)[#]";

        /// <summary>
        /// Percentage difference with an explicit sign, for the "+x.x%" option kinds. A value of 25
        /// tenths renders its number part as "+2.5%", or "-2.5%" when negative.
        /// </summary>
        private const string POSITIVE_PPDIFF_F = "[#00FF00](ⓤ+{0:0.0}%)[#]";
        private const string NEGATIVE_PMDIFF_F = "[#FF0000](ⓓ-{0:0.0}%)[#]";

        /// <summary>
        /// One-decimal formats for the DEC_*_SEC options. These are swapped in use: a positive raw
        /// value picks the NEGATIVE format with a "+" sign, and a non-positive one picks the
        /// POSITIVE format with "-".
        /// </summary>
        private const string POSITIVE_INV_DIFF_D1_F = "[#00FF00](ⓤ-{0:0.0})[#]";
        private const string NEGATIVE_INV_DIFF_D1_F = "[#FF0000](ⓓ+{0:0.0})[#]";

        /// <summary>
        /// Range formats for OptionRangeString. They take min then max. The percentage ones expect
        /// values already divided by 10.
        /// </summary>
        private const string POSITIVE_RANGE_F    = "+{0}~{1}";
        private const string POSITIVE_PRANGE_F   = "{0:0.0}%~{1:0.0}%";
        private const string POSITIVE_PPRANGE_F  = "+{0:0.0}%~{1:0.0}%";

        /// <summary>
        /// String-table key rather than shown text; displayName resolves it through
        /// TorchStringTable.
        /// </summary>
        public string         name;
        public uint           subGrade;
        public uint           setId;
        /// <summary>
        /// Drives nearly every predicate in this class, so the category value decides how the
        /// item's stats are fetched and shown.
        /// </summary>
        public ItemCategory   category;
        public uint           id;
        public bool           hideInven;
        public float          duration;
        /// <summary>
        /// IsStackable compares this against 1, so 0 and 1 both mean a single item per slot.
        /// </summary>
        public int            maxStackSize;
        /// <summary>
        /// Compared numerically against Grade.ANCIENT in several places, so Grade's declared order
        /// matters.
        /// </summary>
        public Grade          grade;
        private int           _level;
        public  ItemReqs      req;

        /// <summary>
        /// Looked up on every read and not cached, so a language change in TorchStringTable shows
        /// up on the next access.
        /// </summary>
        public string displayName { get { return TorchStringTable.Instance.GetString(this.name, true); } }

        /// <summary>
        /// True only for the Gold, Gem and BuffBall categories. It differs from IsGemGoldBP only by
        /// also including BuffBall.
        /// </summary>
        public bool   useImmediate
        {
            get
            {
                switch (category)
                {
                    case ItemCategory.Gold:
                    case ItemCategory.Gem:
                    case ItemCategory.BuffBall:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Base low value for the item at the given level. The branch order matters: weapons get
        /// minimum attack, cloth categories (including Wing and Seal) get armour, and only
        /// ANCIENT-grade Amulet, Ring or Talisman items get a table value. Everything else gets 0.
        /// </summary>
        public uint GetMinVal(uint itemLevel)
        {
            if (IsWeapon())
                return ItemLevelStatsTable.Instance.GetMinAttack(this, itemLevel);

            if (IsCloth())
                return ItemLevelStatsTable.Instance.GetArmor(this, itemLevel);

            // Accessories below ANCIENT fall through to 0 here. Their displayed values come from
            // the stat builder in GetDisplayValue instead.
            if (grade == Grade.ANCIENT)
            {
                if (category == ItemCategory.Amulet)
                    return ItemLevelStatsTable.Instance.GetHP(this, itemLevel);

                if (category == ItemCategory.Ring)
                    return ItemLevelStatsTable.Instance.GetPVPAttackArmor(this, itemLevel);

                if (category == ItemCategory.Talisman)
                    return ItemLevelStatsTable.Instance.GetAllElemAttack(this, itemLevel);
            }

            // Also covers categories such as Jewel, Rune or consumables. CloneWithEnchant
            // therefore gives them minVal 0 regardless of enchant level.
            return 0;
        }

        /// <summary>
        /// Mirrors GetMinVal branch for branch. Only the weapon case differs, reading maximum
        /// attack, so the two must be kept in step when a category is added.
        /// </summary>
        public uint GetMaxVal(uint itemLevel)
        {
            if (IsWeapon())
                return ItemLevelStatsTable.Instance.GetMaxAttack(this, itemLevel);

            // Cloth has a single armour figure, so minVal and maxVal come out equal for these
            // categories.
            if (IsCloth())
                return ItemLevelStatsTable.Instance.GetArmor(this, itemLevel);

            if (grade == Grade.ANCIENT)
            {
                if (category == ItemCategory.Amulet)
                    return ItemLevelStatsTable.Instance.GetHP(this, itemLevel);

                if (category == ItemCategory.Ring)
                    return ItemLevelStatsTable.Instance.GetPVPAttackArmor(this, itemLevel);

                if (category == ItemCategory.Talisman)
                    return ItemLevelStatsTable.Instance.GetAllElemAttack(this, itemLevel);
            }

            return 0;
        }

        /// <summary>
        /// Plain accessor over _level with no validation or clamping.
        /// </summary>
        public int level
        {
            get { return _level; }
            set { _level = value; }
        }

        public ItemData()
        {
        }

        #region DisplayValue
        /// <summary>
        /// One builder shared by every ItemData and every call. Each use runs Clear, AddItem and
        /// Recalculate in that order before reading one total, so a result must be read before the
        /// next display call reuses it.
        /// </summary>
        private static CharStatBuilder _stat = new CharStatBuilder();

        /// <summary>
        /// Convenience form that joins title and value with one space. Example: ADD_CRIT_PER with
        /// 125 gives the crit title followed by "+12.5%".
        /// </summary>
        public static string OptionString(OptionName name, int val)
        {
            string optionTitle;
            string optionText;

            OptionString(name, val, out optionTitle, out optionText);

            // When the value text is empty (INF_DURABILITY, JEWEL_SOCKET, or an unlisted option)
            // only the title is returned. For unlisted options that is itself empty.
            return optionText == string.Empty ? optionTitle : string.Format("{0} {1}", optionTitle, optionText);
        }

        /// <summary>
        /// Maps each option to a string-table title and a value text. Flat options print the
        /// integer with a plus sign, while percentage and second options treat val as tenths. Both
        /// out parameters are assigned on every path, including the default.
        /// </summary>
        public static void OptionString(OptionName name, int val, out string optionTitle, out string optionText)
        {
            switch (name)
            {
                // Flat kind: val 35 becomes "+35" with no scaling.
                case OptionName.ADD_MIN_ATTACK:
                    optionTitle = TorchStringTable.Instance.GetString("min_attack", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_MAX_ATTACK:
                    optionTitle = TorchStringTable.Instance.GetString("max_attack", true);
                    optionText = string.Format("+{0}", val);
                    break;

                // Tenths kind: val 125 becomes 12.5f and prints "+12.5%". Negative values print as
                // "+-12.5%" because the plus is literal.
                case OptionName.ADD_CRIT_PER:
                    optionTitle = TorchStringTable.Instance.GetString("crit_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_CRIT_DMG_PER:
                    optionTitle = TorchStringTable.Instance.GetString("crit_dmg", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_FIRE_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("fire_attack", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_POISON_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("poison_attack", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_ICE_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("ice_attack", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_LIGHT_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("light_attack", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_ALL_ELEM_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("elem_attack", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_WEAPON_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("weapon_attack", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_PVP_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("pvp_attack", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_ARMOR_PIERCING_PER:
                    optionTitle = TorchStringTable.Instance.GetString("armor_piercing", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_ELEM_RESIST_PIERCING_PER:
                    optionTitle = TorchStringTable.Instance.GetString("elem_piercing", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_ARMOR:
                    optionTitle = TorchStringTable.Instance.GetString("armor", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_ARMOR_PER:
                    optionTitle = TorchStringTable.Instance.GetString("armor", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_FIRE_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("fire_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_POISON_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("poison_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_ICE_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("ice_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_LIGHT_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("light_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_ALL_ELEM_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("elem_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_PVP_ARMOR_PER:
                    optionTitle = TorchStringTable.Instance.GetString("pvp_armor", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_HP:
                    optionTitle = TorchStringTable.Instance.GetString("hp", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_MP:
                    optionTitle = TorchStringTable.Instance.GetString("mp", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_HP_PER:
                    optionTitle = TorchStringTable.Instance.GetString("hp", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_MP_PER:
                    optionTitle = TorchStringTable.Instance.GetString("mp", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_HP_REGEN:
                    optionTitle = TorchStringTable.Instance.GetString("hp_regen", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_MP_REGEN:
                    optionTitle = TorchStringTable.Instance.GetString("mp_regen", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_GOLD_DROP_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_gold_drop", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_XP_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_xp", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_MAGIC_ITEM_DROP_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_magic_drop", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_DURABILITY:
                    optionTitle = TorchStringTable.Instance.GetString("durability", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.DEC_ABNORMAL_PER:
                    optionTitle = TorchStringTable.Instance.GetString("dec_abnormal", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                // Presence-only options carry no number, so val is ignored and the text stays
                // empty.
                case OptionName.INF_DURABILITY:
                    optionTitle = TorchStringTable.Instance.GetString("inf_durability", true);
                    optionText = string.Empty;
                    break;

                case OptionName.JEWEL_SOCKET:
                    optionTitle = TorchStringTable.Instance.GetString("empty_socket", true);
                    optionText = string.Empty;
                    break;

                case OptionName.ADD_HP_POTION_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_hp_potion_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_MP_POTION_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_mp_potion_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_RAGE_DURATION:
                    optionTitle = TorchStringTable.Instance.GetString("add_rage_duration", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_ATTACK_SPEED_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_attack_speed_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                // The four debuff options print the percentage without a leading plus, matching
                // POSITIVE_PDIFF_F and POSITIVE_PRANGE_F.
                case OptionName.ADD_DEBUFF_FIRE:
                    optionTitle = TorchStringTable.Instance.GetString("add_debuff_fire", true);
                    optionText = string.Format("{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_DEBUFF_ICE:
                    optionTitle = TorchStringTable.Instance.GetString("add_debuff_ice", true);
                    optionText = string.Format("{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_DEBUFF_POISON:
                    optionTitle = TorchStringTable.Instance.GetString("add_debuff_poison", true);
                    optionText = string.Format("{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_DEBUFF_LIGHT:
                    optionTitle = TorchStringTable.Instance.GetString("add_debuff_light", true);
                    optionText = string.Format("{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_MOVE_SPEED_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_move_speed_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_PVP_ATTACK_ARMOR_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_pvp_attack_armor_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_ARMOR_ELEM_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_armor_elem_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;
                case OptionName.ADD_ATTACK_ATTACK_SPEED_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_attack_attack_speed_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_ATTACK_CRIT_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_attack_crit_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_CRIT_CRIT_DMG_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_crit_crit_dmg_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;

                case OptionName.ADD_FIRE_ICE_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_fire_ice_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_FIRE_POISON_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_fire_poison_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_FIRE_LIGHT_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_fire_light_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_ICE_POISON_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_ice_poison_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_ICE_LIGHT_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_ice_light_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;

                case OptionName.ADD_POISON_LIGHT_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_poison_light_resist", true);
                    optionText = string.Format("+{0}", val);
                    break;
                case OptionName.ADD_ENCHANT_EXP_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_enchant_exp_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_EVADE_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_evade_attack_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_DEAL_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_deal_attack_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_ULTIMATE_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_ultimate_attack_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                // Seconds are also stored in tenths: val 15 prints "1.5s".
                case OptionName.DEC_DEAL_COOLTIME_SEC:
                    optionTitle = TorchStringTable.Instance.GetString("dec_deal_cooltime_sec", true);
                    optionText = string.Format("{0:0.0}s", val / 10.0f);
                    break;
                case OptionName.ADD_BOSSRAID_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_bossraid_attack_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_BOSSRAID_ARMOR_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_bossraid_armor_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_DUNGEON_ATTACK_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_dungeon_attack_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_DUNGEON_ARMOR_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_dungeon_armor_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.DEC_MATCHMODE_RESURRECT_TIME_SEC:
                    optionTitle = TorchStringTable.Instance.GetString("add_matchmode_resurrect_time_sec", true);
                    optionText = string.Format("{0:0.0}s", val / 10.0f);
                    break;
                case OptionName.ADD_CRIT_RESIST:
                    optionTitle = TorchStringTable.Instance.GetString("add_critical_damage_resist_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_ATTACK_ARMOR_PIERCING:
                    optionTitle = TorchStringTable.Instance.GetString("add_attack_armor_piercing", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_PVP_DAMAGE_PER_HP_RECOVERY:
                    optionTitle = TorchStringTable.Instance.GetString("add_pvp_damage_per_hp_recovery", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                case OptionName.ADD_EVADE_PER:
                    optionTitle = TorchStringTable.Instance.GetString("add_evade_per", true);
                    optionText = string.Format("+{0:0.0}%", val / 10.0f);
                    break;
                // Unlisted options, including ALL_OP and MAX_OPTION, produce two empty strings,
                // and callers treat that as "show nothing".
                default:
                    optionTitle = string.Empty;
                    optionText = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Formats the change in one option's value between two items, in the same units
        /// OptionString uses. Any value that is not greater than zero takes the negative branch, so
        /// a zero difference is rendered with the negative colour and a magnitude of 0.
        /// </summary>
        public static void OptionDiffString(OptionName name, int val, out string diffText)
        {
            switch (name)
            {
                case OptionName.ADD_MIN_ATTACK:
                case OptionName.ADD_MAX_ATTACK:
                case OptionName.ADD_ARMOR:
                case OptionName.ADD_FIRE_RESIST:
                case OptionName.ADD_ICE_RESIST:
                case OptionName.ADD_POISON_RESIST:
                case OptionName.ADD_LIGHT_RESIST:
                case OptionName.ADD_ALL_ELEM_RESIST:
                case OptionName.ADD_HP:
                case OptionName.ADD_MP:
                case OptionName.ADD_DURABILITY:
                case OptionName.ADD_RAGE_DURATION:
                case OptionName.ADD_ARMOR_ELEM_RESIST:
                case OptionName.ADD_FIRE_ICE_RESIST:
                case OptionName.ADD_FIRE_POISON_RESIST:
                case OptionName.ADD_FIRE_LIGHT_RESIST:
                case OptionName.ADD_ICE_POISON_RESIST:
                case OptionName.ADD_ICE_LIGHT_RESIST:
                case OptionName.ADD_POISON_LIGHT_RESIST:
                    // Flat kinds: val 7 gives the positive format with 7, and val -7 gives the
                    // negative format with 7, since the sign is removed before formatting.
                    diffText = val > 0 ? string.Format(POSITIVE_DIFF_F, val) : string.Format(NEGATIVE_DIFF_F, -val);
                    break;

                case OptionName.ADD_CRIT_PER:
                case OptionName.ADD_CRIT_DMG_PER:
                case OptionName.ADD_FIRE_ATTACK_PER:
                case OptionName.ADD_ICE_ATTACK_PER:
                case OptionName.ADD_POISON_ATTACK_PER:
                case OptionName.ADD_LIGHT_ATTACK_PER:
                case OptionName.ADD_ALL_ELEM_ATTACK_PER:
                case OptionName.ADD_WEAPON_ATTACK_PER:
                case OptionName.ADD_PVP_ATTACK_PER:
                case OptionName.ADD_ARMOR_PIERCING_PER:
                case OptionName.ADD_ELEM_RESIST_PIERCING_PER:
                case OptionName.ADD_ARMOR_PER:
                case OptionName.ADD_PVP_ARMOR_PER:
                case OptionName.ADD_HP_PER:
                case OptionName.ADD_MP_PER:
                case OptionName.ADD_HP_REGEN:
                case OptionName.ADD_MP_REGEN:
                case OptionName.ADD_GOLD_DROP_PER:
                case OptionName.ADD_XP_PER:
                case OptionName.ADD_MAGIC_ITEM_DROP_PER:
                case OptionName.DEC_ABNORMAL_PER:
                case OptionName.ADD_HP_POTION_PER:
                case OptionName.ADD_MP_POTION_PER:
                case OptionName.ADD_ATTACK_SPEED_PER:
                case OptionName.ADD_MOVE_SPEED_PER:
                case OptionName.ADD_PVP_ATTACK_ARMOR_PER:
                case OptionName.ADD_ATTACK_ATTACK_SPEED_PER:
                case OptionName.ADD_ATTACK_CRIT_PER:
                case OptionName.ADD_CRIT_CRIT_DMG_PER:
                case OptionName.ADD_ENCHANT_EXP_PER:
                case OptionName.ADD_EVADE_ATTACK_PER:
                case OptionName.ADD_DEAL_ATTACK_PER:
                case OptionName.ADD_ULTIMATE_ATTACK_PER:
                case OptionName.ADD_BOSSRAID_ATTACK_PER:
                case OptionName.ADD_BOSSRAID_ARMOR_PER:
                case OptionName.ADD_DUNGEON_ATTACK_PER:
                case OptionName.ADD_DUNGEON_ARMOR_PER:
                case OptionName.ADD_CRIT_RESIST:
                case OptionName.ADD_ATTACK_ARMOR_PIERCING:
                    // Percentage kinds: val -25 becomes -(-25)/10f = 2.5 in the negative format,
                    // whose text supplies the minus sign.
                    diffText = val > 0 ? string.Format(POSITIVE_PPDIFF_F, val / 10.0f) : string.Format(NEGATIVE_PMDIFF_F, -val / 10.0f);
                    break;

                case OptionName.DEC_DEAL_COOLTIME_SEC:
                case OptionName.DEC_MATCHMODE_RESURRECT_TIME_SEC:
                    // For these decreasing-time options a larger raw value is shown with the
                    // negative colour. Example: val 15 formats 1.5 with the NEGATIVE_INV format
                    // and a "+" sign.
                    diffText = val > 0 ? string.Format(NEGATIVE_INV_DIFF_D1_F, val / 10.0f) : string.Format(POSITIVE_INV_DIFF_D1_F, -val / 10.0f);
                    break;

                case OptionName.ADD_DEBUFF_FIRE:
                case OptionName.ADD_DEBUFF_ICE:
                case OptionName.ADD_DEBUFF_POISON:
                case OptionName.ADD_DEBUFF_LIGHT:
                    // The debuff options use the unsigned percentage pair. Only the colour and
                    // marker show direction.
                    diffText = val > 0 ? string.Format(POSITIVE_PDIFF_F, val / 10.0f) : string.Format(NEGATIVE_PDIFF_F, -val / 10.0f);
                    break;

                // ADD_PVP_DAMAGE_PER_HP_RECOVERY, ADD_EVADE_PER, INF_DURABILITY, JEWEL_SOCKET and
                // any other unlisted option give an empty difference.
                default:
                    diffText = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Formats a possible-value span for an option. minVal and maxVal are used as given;
        /// nothing checks that min does not exceed max.
        /// </summary>
        public static void OptionRangeString(OptionName name, int minVal, int maxVal, out string rangeText)
        {
            switch (name)
            {
                case OptionName.ADD_MIN_ATTACK:
                case OptionName.ADD_MAX_ATTACK:
                case OptionName.ADD_ARMOR:
                case OptionName.ADD_FIRE_RESIST:
                case OptionName.ADD_ICE_RESIST:
                case OptionName.ADD_POISON_RESIST:
                case OptionName.ADD_LIGHT_RESIST:
                case OptionName.ADD_ALL_ELEM_RESIST:
                case OptionName.ADD_HP:
                case OptionName.ADD_MP:
                case OptionName.ADD_DURABILITY:
                case OptionName.ADD_RAGE_DURATION:
                case OptionName.ADD_ARMOR_ELEM_RESIST:
                case OptionName.ADD_FIRE_ICE_RESIST:
                case OptionName.ADD_FIRE_POISON_RESIST:
                case OptionName.ADD_FIRE_LIGHT_RESIST:
                case OptionName.ADD_ICE_POISON_RESIST:
                case OptionName.ADD_ICE_LIGHT_RESIST:
                case OptionName.ADD_POISON_LIGHT_RESIST:
                    // Flat range: 10 and 20 give "+10~20".
                    rangeText = string.Format(POSITIVE_RANGE_F, minVal, maxVal);
                    break;

                case OptionName.ADD_CRIT_PER:
                case OptionName.ADD_CRIT_DMG_PER:
                case OptionName.ADD_FIRE_ATTACK_PER:
                case OptionName.ADD_ICE_ATTACK_PER:
                case OptionName.ADD_POISON_ATTACK_PER:
                case OptionName.ADD_LIGHT_ATTACK_PER:
                case OptionName.ADD_ALL_ELEM_ATTACK_PER:
                case OptionName.ADD_WEAPON_ATTACK_PER:
                case OptionName.ADD_PVP_ATTACK_PER:
                case OptionName.ADD_ARMOR_PIERCING_PER:
                case OptionName.ADD_ELEM_RESIST_PIERCING_PER:
                case OptionName.ADD_ARMOR_PER:
                case OptionName.ADD_PVP_ARMOR_PER:
                case OptionName.ADD_HP_PER:
                case OptionName.ADD_MP_PER:
                case OptionName.ADD_HP_REGEN:
                case OptionName.ADD_MP_REGEN:
                case OptionName.ADD_GOLD_DROP_PER:
                case OptionName.ADD_XP_PER:
                case OptionName.ADD_MAGIC_ITEM_DROP_PER:
                case OptionName.DEC_ABNORMAL_PER:
                case OptionName.ADD_HP_POTION_PER:
                case OptionName.ADD_MP_POTION_PER:
                case OptionName.ADD_ATTACK_SPEED_PER:
                case OptionName.ADD_MOVE_SPEED_PER:
                case OptionName.ADD_PVP_ATTACK_ARMOR_PER:
                case OptionName.ADD_ATTACK_ATTACK_SPEED_PER:
                case OptionName.ADD_ATTACK_CRIT_PER:
                case OptionName.ADD_CRIT_CRIT_DMG_PER:
                case OptionName.ADD_ENCHANT_EXP_PER:
                case OptionName.ADD_EVADE_ATTACK_PER:
                case OptionName.ADD_DEAL_ATTACK_PER:
                case OptionName.ADD_ULTIMATE_ATTACK_PER:
                case OptionName.ADD_BOSSRAID_ATTACK_PER:
                case OptionName.ADD_BOSSRAID_ARMOR_PER:
                case OptionName.ADD_DUNGEON_ATTACK_PER:
                case OptionName.ADD_DUNGEON_ARMOR_PER:
                case OptionName.ADD_CRIT_RESIST:
                case OptionName.ADD_ATTACK_ARMOR_PIERCING:
                    // Tenths range with a sign: 50 and 120 give "+5.0%~12.0%".
                    rangeText = string.Format(POSITIVE_PPRANGE_F, minVal / 10.0f, maxVal / 10.0f);
                    break;

                case OptionName.ADD_DEBUFF_FIRE:
                case OptionName.ADD_DEBUFF_ICE:
                case OptionName.ADD_DEBUFF_POISON:
                case OptionName.ADD_DEBUFF_LIGHT:
                case OptionName.DEC_DEAL_COOLTIME_SEC:
                case OptionName.DEC_MATCHMODE_RESURRECT_TIME_SEC:
                    // The debuff and DEC_*_SEC options share the unsigned percentage range format,
                    // so a seconds option is also shown with "%" here.
                    rangeText = string.Format(POSITIVE_PRANGE_F, minVal / 10.0f, maxVal / 10.0f);
                    break;

                // Options outside the three groups, such as ADD_EVADE_PER, yield an empty range.
                default:
                    rangeText = string.Empty;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The instance predicates below all delegate to the static overloads with this item's
        /// category, so a category rule is changed in one place.
        /// </summary>
        public bool   IsWeapon()
        {
            return IsWeapon(category);
        }

        public bool   IsCloth()
        {
            return IsCloth(category);
        }

        public bool   IsAccessory()
        {
            return IsAccessory(category);
        }

        public bool   IsEvolveAbleAccessory()
        {
            return IsEvolveAbleAccessory(category);
        }

        public bool   IsEquipable()
        {
            return IsEquipable(category);
        }

        public bool   IsAvatar()
        {
            return IsAvatar(category);
        }

        public bool   IsAvatarWeapon()
        {
            return IsAvatarWeapon(category);
        }

        public bool   IsAvatarCostume()
        {
            return IsAvatarCostume(category);
        }

        public bool   IsJewel()
        {
            return IsJewel(category);
        }

        public bool   IsSeal()
        {
            return IsSeal(category);
        }

        public bool   IsWing()
        {
            return IsWing(category);
        }

        public bool   IsRune()
        {
            return IsRune(category);
        }

        /// <summary>
        /// 미감정상태 아이템인지 체크 (변경시 클라 서버 모두 체크 바람)
        /// </summary>
        public bool   IsUnidentifiedWeapon()
        {
            // Identification here is by exact item id rather than category. The numeric ids are
            // matched as they stand.
            return (id == 1900001) ? true : false; 
        }

        public bool   IsDiscountTicket()
        {
            return IsDiscountTicket(category);
        }

        /// <summary>
        /// 미감정상태 아이템인지 체크 (변경시 클라 서버 모두 체크 바람)
        /// </summary>
        public bool   IsUnidentifiedCloth()
        {
            // Five specific ids count as unidentified cloth. GetDisplayValue checks these before
            // any category branch.
            switch(id)
            {
                case 1900002:
                case 1900005:
                case 1900006:
                case 1900007:
                case 1900009:
                    return true;
                default:
                    return false;
            }            
        }

        /// <summary>
        /// Weapons, cloth (including Wing and Seal), accessories and jewels carry options; avatars,
        /// runes and consumables do not.
        /// </summary>
        public bool   HasOption()
        {
            if (IsEquipable() || IsJewel())
                return true;

            return false;
        }

        /// <summary>
        /// Only Gold and Gem match; BuffBall is not included.
        /// </summary>
        public bool   IsGemGoldBP()
        {
            switch (category)
            {
                case ItemCategory.Gold:
                case ItemCategory.Gem:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Needs the ItemInfo because enchantability depends on the instance's level and current
        /// enchant level, not only on the type.
        /// </summary>
        public bool   IsEnchantable(ItemInfo itemInfo)
        {
            if(IsJewel())
            {
                // 보석해제해 봤자 얻을 수 있는 것이 없고
                // 서버에서 보석에 대한 인챈트 요청시 문제가 많으므로
                uint level = ItemLevelStepTable.Instance.GetItemLevelStep(itemInfo.itemLevel);
                // The threshold applies to the step returned by ItemLevelStepTable for itemLevel,
                // not to itemLevel itself.
                if (level >= 11)
                    return false;
            }

            // Seal is already part of IsCloth, so listing it again does not change the result. An
            // item already at maxEnchantLevel is never enchantable.
            return (IsWeapon() || IsCloth() || IsJewel() || IsSeal()) && itemInfo.enchantLevel < itemInfo.maxEnchantLevel;
        }

        /// <summary>
        /// Either the instance flag or the category is enough. Amulet, Ring and Talisman are always
        /// evolvable whatever the flag says.
        /// </summary>
        public bool   IsEvolvable(ItemInfo itemInfo)
        {
            if (itemInfo.evolvable || IsEvolveAbleAccessory())
                return true;

            return false;
        }

        /// <summary>
        /// Returns the first option in list order whose index is 39 to 42, which are
        /// ADD_DEBUFF_FIRE through ADD_DEBUFF_LIGHT in OptionName. A null list throws when the
        /// foreach starts.
        /// </summary>
        public OptionName GetItemElementalOption(List<ItemOption> options)
        {
            foreach (ItemOption option in options)
            {
                if (39 == option.index || 40 == option.index || 41 == option.index || 42 == option.index)
                    return (OptionName)option.index;
            }

            // MAX_OPTION serves as the "none found" result, both for an empty list and for a list
            // without debuff options.
            return OptionName.MAX_OPTION;
        }

        /// <summary>
        /// Display value for an item type at a given level without a real inventory item. It builds
        /// a one-item ItemInfo, fills minVal and maxVal from the level tables, and reuses the
        /// instance overload.
        /// </summary>
        public static float GetDisplayValue(uint itemType, uint itemLevel, ItemCategory sub_category = ItemCategory.None)
        {
            ItemInfo info = new ItemInfo();

            info.itemType = itemType;
            info.stackCount = 1;

            // The definition comes from JDItemTable, so the ItemData that computes the result is
            // the table's instance, not this class.
            ItemData itemData = PridaRix.JDItemTable.GetItemData(itemType);

            // Unknown item types yield 0 rather than throwing.
            if (itemData == null)
                return 0;

            // Only minVal and maxVal are filled. info.itemLevel stays at its default, so
            // level-dependent steps must not read it from this temporary info.
            RecalBaseValue(itemLevel, info, itemData);

            // evolve_option is false, so ANCIENT accessories show their builder total rather than
            // the raw table value.
            return itemData.GetDisplayValue(info, false, true, sub_category);
        }

        /// <summary>
        /// Writes the level-table base values straight into the given ItemInfo, replacing whatever
        /// minVal and maxVal it held.
        /// </summary>
        static void RecalBaseValue(uint itemLevel, ItemInfo itemInfo, ItemData itemData)
        {
            itemInfo.minVal = itemData.GetMinVal(itemLevel);
            itemInfo.maxVal = itemData.GetMaxVal(itemLevel);
        }

        /// <summary>
        /// Picks one number to represent an item. The first matching rule wins: unidentified ids,
        /// then weapon, cloth, Amulet, Ring, Talisman and discount ticket. sub_category lets a
        /// caller force a category branch for an item whose own category differs.
        /// </summary>
        public float GetDisplayValue(ItemInfo itemInfo, bool evolve_option = false, bool recal_base_value = true, ItemCategory sub_category = ItemCategory.None)
        {
            // Average of the base range. Example: minVal 10 and maxVal 15 give 12.5.
            if(IsUnidentifiedWeapon())
                return ((float)itemInfo.minVal + (float)itemInfo.maxVal) / 2;

            // Unidentified cloth shows only minVal, which for cloth equals maxVal when it was
            // filled by GetMinVal and GetMaxVal.
            if (IsUnidentifiedCloth())
                return (float)itemInfo.minVal;

            // Weapons are scored by the builder's damage-per-second after the single item is
            // added, so options on itemInfo can affect the result too.
            if (IsWeapon() || IsWeapon(sub_category))
            {
                _stat.Clear();
                _stat.AddItem(itemInfo);
                _stat.Recalculate();

                return _stat.DamagePerSecond;
            }

            if (IsCloth() || IsCloth(sub_category))
            {
                _stat.Clear();
                _stat.AddItem(itemInfo);
                _stat.Recalculate();

                return _stat.TotalArmor;
            }

            // Accessories go through the builder even when the evolve path returns early below.
            // The order of Clear, AddItem and Recalculate is the same in every branch.
            if (category == ItemCategory.Amulet || sub_category == ItemCategory.Amulet)
            {
                _stat.Clear();
                _stat.AddItem(itemInfo);
                _stat.Recalculate();
                // Grades at or above ANCIENT (ANCIENT and GRADE_MAX) show the raw minVal on the
                // evolve path. For ANCIENT that value is the HP table figure from GetMinVal.
                if(evolve_option && ((int)grade>=(int)ItemData.Grade.ANCIENT))
                {
                    return (float)itemInfo.minVal;
                }

                return _stat.MaxHP;
            }

            // Outside the evolve path a Ring is represented by MaxMP, while its ANCIENT evolve
            // value comes from the PVP attack/armour table, matching GetDisplayType's ADD_MP and
            // ADD_PVP_ATTACK_PER.
            if (category == ItemCategory.Ring || sub_category == ItemCategory.Ring)
            {
                _stat.Clear();
                _stat.AddItem(itemInfo);
                _stat.Recalculate();

                if(evolve_option && ((int)grade>=(int)ItemData.Grade.ANCIENT))
                {
                    return (float)itemInfo.minVal;
                }

                return _stat.MaxMP;
            }

            // Talisman: AllResist normally, or the all-element attack table value on the ANCIENT
            // evolve path.
            if (category == ItemCategory.Talisman || sub_category == ItemCategory.Talisman)
            {
                _stat.Clear();
                _stat.AddItem(itemInfo);
                _stat.Recalculate();

                if(evolve_option && ((int)grade>=(int)ItemData.Grade.ANCIENT))
                {
                    return (float)itemInfo.minVal;
                }

                return _stat.AllResist;
            }

            // Discount tickets report the order field of their table entry, so the value is a
            // ranking figure rather than a stat.
            if (category == ItemCategory.Discount_Ticket || sub_category == ItemCategory.Discount_Ticket)
                return (float)DiscountTicketTable.Instance.GetDiscountTicketInfo(itemInfo.itemType).order;

            // Every other category, including jewels, seals reached without cloth and runes,
            // returns 0.
            return 0;
        }

        /// <summary>
        /// Produces a title and value pair for tooltips. Weapons and cloth use fixed titles with a
        /// rounded-up value, and other categories are routed through GetDisplayType and
        /// OptionString so the value carries option units.
        /// </summary>
        public void GetDisplayTitleString(ItemInfo info, out string title, out string value, bool is_evolve = false, ItemCategory sub_category = ItemCategory.None)
        {        
            // The weapon and cloth values are rounded up with Mathf.Ceil and printed as integers,
            // so 12.1 DPS shows as "13".
            if (IsWeapon() || IsWeapon(sub_category))
            {
                title = TorchStringTable.Instance.GetString("inven_evolve_dps_max", true);
                value = Mathf.Ceil(GetDisplayValue(info, false, true, sub_category)).ToString();
            }
            else if (IsCloth() || IsCloth(sub_category))
            {
                title = TorchStringTable.Instance.GetString("inven_evolve_def_max", true);
                value = Mathf.Ceil(GetDisplayValue(info, false, true, sub_category)).ToString();
            }
            else
            {
                // Seal already matched IsCloth above, so in this branch the type comes from
                // Amulet, Ring or Talisman, or ALL_OP for everything else.
                OptionName optionName = GetDisplayType(is_evolve, sub_category);

                if (optionName != OptionName.ALL_OP)
                {
                    // The ceilinged value is passed as an int and OptionString applies that
                    // option's scaling. Example: an ANCIENT Talisman with is_evolve and minVal 150
                    // maps to ADD_ALL_ELEM_ATTACK_PER and prints "+15.0%".
                    OptionString(optionName, (int)Mathf.Ceil(GetDisplayValue(info, is_evolve, true, sub_category)), out title, out value);
                }
                else
                {
                    // ALL_OP means no option-style display applies, so both outputs are empty
                    // rather than left to OptionString's default.
                    title = string.Empty;
                    value = string.Empty;
                }
            }  
        }

        /// <summary>
        /// Maps an accessory or seal to the option whose units should format its display value.
        /// Checks run in the order Amulet, Ring, Talisman, Seal, and either category or
        /// sub_category can match.
        /// </summary>
        public OptionName GetDisplayType(bool is_show_base_attribute,ItemCategory sub_category = ItemCategory.None)
        {
            // Amulets return ADD_HP on both paths, so the grade test has no effect on the result
            // here.
            if (category == ItemCategory.Amulet || sub_category == ItemCategory.Amulet)
            {
                if(((int)grade>=(int)ItemData.Grade.ANCIENT) && is_show_base_attribute)
                {
                    return OptionName.ADD_HP;
                }

                return OptionName.ADD_HP;
            }
            
            // Ring switches from ADD_MP to ADD_PVP_ATTACK_PER only when both conditions hold:
            // grade at least ANCIENT and the base-attribute flag set.
            if (category == ItemCategory.Ring || sub_category == ItemCategory.Ring)
            {
                if(((int)grade>=(int)ItemData.Grade.ANCIENT) && is_show_base_attribute)
                {
                    return OptionName.ADD_PVP_ATTACK_PER;
                }

                return OptionName.ADD_MP;
            }

            // Talisman switches from resist to element-attack units under the same grade and flag
            // rule as Ring.
            if (category == ItemCategory.Talisman || sub_category == ItemCategory.Talisman)
            {
                if(((int)grade>=(int)ItemData.Grade.ANCIENT)&& is_show_base_attribute)
                {
                    return OptionName.ADD_ALL_ELEM_ATTACK_PER;
                }

                return OptionName.ADD_ALL_ELEM_RESIST;
            }

            // Seal has no grade-dependent variant and always uses flat armour units.
            if (category == ItemCategory.Seal || sub_category == ItemCategory.Seal)
                return OptionName.ADD_ARMOR;

            // ALL_OP is the "no option type" result that GetDisplayTitleString checks for.
            return OptionName.ALL_OP;
        }

        /// <summary>
        /// Field-by-field copy of an ItemInfo. The new item gets its own options list, filled from
        /// the source list's entries, so adding or removing options on the copy leaves the source
        /// list unchanged.
        /// </summary>
        public static ItemInfo Clone(ItemInfo info)
        {
            ItemInfo item = new ItemInfo();

            item.itemType = info.itemType;
            item.stackCount = info.stackCount;
            item.enchantLevel = info.enchantLevel;
            item.minVal = info.minVal;
            item.maxVal = info.maxVal;

            // AddRange appends to the list the new ItemInfo already holds, so that list must exist
            // after construction.
            item.options.AddRange(info.options);

            item.iid = info.iid;
            item.prefixType = info.prefixType;
            item.maxEnchantLevel = info.maxEnchantLevel;
            item.status = info.status;
            item.durability = info.durability;
            item.maxDurability = info.maxDurability;
            item.exp = info.exp;
            item.maxExp = info.maxExp;
            item.itemLevel = info.itemLevel;
            item.itemReqLevel = info.itemReqLevel;
            item.maxCount = info.maxCount;
            item.lastRechargeTime = info.lastRechargeTime;

            return item;
        }

        /// <summary>
        /// 강화 레벨이 적용된 새로운 ItemInfo를 게산하여 반환. 원본은 변경하지 않음.
        /// </summary>
        public ItemInfo CloneWithEnchant(ItemInfo info, uint enchantLev)
        {
            // The maxEnchantLevel used for clamping is the source's, which Clone also copied to
            // the result.
            ItemInfo item = Clone(info);
            ItemEnchantTable enchantTable = ItemEnchantTable.Instance;

            // Requests above the item's cap are clamped, not rejected.
            if(enchantLev > info.maxEnchantLevel)
                enchantLev = info.maxEnchantLevel;

            item.enchantLevel = enchantLev;
            // Each enchant level adds 3% to the level-table base, and +0.5 before the uint cast
            // rounds to nearest. Example: base 100 at level 5 gives 100 × 1.15 + 0.5 = 115.5,
            // which truncates to 115. The current info.minVal is ignored.
            item.minVal = (uint)(GetMinVal(info.itemLevel) * (1f + (float)enchantLev * 0.03f) + 0.5f);
            item.maxVal = (uint)(GetMaxVal(info.itemLevel) * (1f + (float)enchantLev * 0.03f) + 0.5f);
            // Experience is reset to the table minimum for the new enchant level, so any progress
            // held in the source item is not carried over.
            item.exp = enchantTable.GetMinExp(this, info.itemLevel, enchantLev);

            return item;
        }

        /// <summary>
        /// Reads the durability bonus option and returns 0 when the item has none.
        /// </summary>
        public static int GetAddDurabilityVal(ItemInfo itemInfo)
        {
            return GetOptionVal(itemInfo, OptionName.ADD_DURABILITY);
        }

        /// <summary>
        /// Linear search by option index that returns the first match. An absent option and an
        /// option with value 0 both give 0, and duplicate indices beyond the first are ignored.
        /// </summary>
        public static int GetOptionVal(ItemInfo itemInfo, OptionName optionName)
        {
            foreach (ItemOption option in itemInfo.options)
            {
                if (option.index == (uint)optionName)
                {
                    return option.val;
                }
            }

            return 0;
        }

        #region static function
        /// <summary>
        /// Only the single Weapon category counts. AvatarWeapon does not.
        /// </summary>
        public static bool IsWeapon(ItemCategory category)
        {
            if (category == ItemCategory.Weapon)
                return true;

            return false;
        }

        public static bool IsCloth(ItemCategory category)
        {
            // Relies on the declared order of ItemCategory: any value from Helmet to Boots
            // inclusive counts as cloth, so a category inserted into that span becomes cloth
            // automatically. Wing and Seal are added explicitly.
            if ((ItemCategory.Helmet <= category && category <= ItemCategory.Boots) || IsWing(category) || IsSeal(category))
                return true;

            return false;
        }

        public static bool IsWing(ItemCategory category)
        {
            return (category == ItemCategory.Wing) ? true : false;
        }

        public static bool IsAccessory(ItemCategory category)
        {
            // Wing and Seal count both as accessories and as cloth, so code that checks IsCloth
            // first, like GetMinVal and GetDisplayValue, treats them as cloth.
            if (category == ItemCategory.Amulet || category == ItemCategory.Ring || category == ItemCategory.Talisman || category == ItemCategory.Wing || category == ItemCategory.Seal)
                return true;

            return false;
        }

        public static bool IsEvolveAbleAccessory(ItemCategory category)
        {
            // The evolvable subset of accessories: it leaves out Wing and Seal.
            if (category == ItemCategory.Amulet || category == ItemCategory.Ring || category == ItemCategory.Talisman)
                return true;

            return false;
        }

        /// <summary>
        /// HealthPotion and ManaPotion only. There is no instance wrapper for this predicate.
        /// </summary>
        public static bool IsPotion(ItemCategory category)
        {
            if (category == ItemCategory.HealthPotion || category == ItemCategory.ManaPotion)
                return true;

            return false;
        }

        public static bool IsUnidentified(ItemCategory category)
        {
            if (category == ItemCategory.Unidentified)
                return true;

            return false;
        }

        /// <summary>
        /// Equipable means weapon, cloth or accessory. Avatar items and jewels are not equipable
        /// under this rule.
        /// </summary>
        public static bool IsEquipable(ItemCategory category)
        {
            if (false == IsWeapon(category)
                && false == IsCloth(category)
                && false == IsAccessory(category))
                return false;

            return true;
        }

        /// <summary>
        /// Covers both avatar categories; the two predicates after it split them apart.
        /// </summary>
        public static bool IsAvatar(ItemCategory category)
        {
            if (category == ItemCategory.AvatarWeapon || category == ItemCategory.AvatarCostume)
                return true;

            return false;
        }

        public static bool IsAvatarWeapon(ItemCategory category)
        {
            return category == ItemCategory.AvatarWeapon;
        }

        public static bool IsAvatarCostume(ItemCategory category)
        {
            return category == ItemCategory.AvatarCostume;
        }

        public static bool IsJewel(ItemCategory category)
        {
            // Like IsCloth, this depends on category order: every value from RedGem through
            // BlackPearl inclusive is a jewel.
            return (ItemCategory.RedGem <= category && category <= ItemCategory.BlackPearl);
        }

        public static bool IsSeal(ItemCategory category)
        {
            return (category == ItemCategory.Seal);
        }

        public static bool IsRune(ItemCategory category)
        {
            return (category == ItemCategory.Rune);
        }

        /// <summary>
        /// Instance-only check against FriendPoint, with no static overload.
        /// </summary>
        public bool IsFriedPoint()
        {
            return (category == ItemCategory.FriendPoint);
        }

        /// <summary>
        /// Both gacha ticket categories count.
        /// </summary>
        public bool IsGachaTicket()
        {
            return (category == ItemCategory.GachaTicket || category == ItemCategory.GachaTicket_Select);
        }

        public static bool IsDiscountTicket(ItemCategory category)
        {
            return (category == ItemCategory.Discount_Ticket);
        }

        /// <summary>
        /// The repair cost table receives the full ItemInfo as well as level and grade, so instance
        /// state such as durability can affect the price.
        /// </summary>
        public uint GetRepairGoldPrice(ItemInfo itemInfo)
        {
            return ItemRepairCostTable.Instance.GetCost(itemInfo.itemLevel, grade, itemInfo);
        }

        public uint GetSellGoldPrice(ItemInfo itemInfo)
        {
            // Unit price from the table times stackCount. A stack of 0 sells for 0, and the uint
            // product wraps on overflow in the default unchecked context.
            return ItemSellCostTable.Instance.GetCost(itemInfo.itemLevel, grade, category) * itemInfo.stackCount;
        }

        /// <summary>
        /// Any maxStackSize of 2 or more makes the item stackable.
        /// </summary>
        public bool   IsStackable(){ return maxStackSize > 1 ? true : false; }
        /// <summary>
        /// True when itemType is at least 10000000, meaning the digits above the lowest seven are
        /// non-zero.
        /// </summary>
        public static bool   IsClassItem(uint itemType){ return itemType / 10000000 > 0 ? true : false; }
        /// <summary>
        /// Replaces the digits above the lowest seven with classType and leaves the rest. Example:
        /// itemType 23000456 with classType 1 gives 3000456 + 10000000 = 13000456. Types below
        /// 10000000 come back unchanged.
        /// </summary>
        public static uint   ChangeItemClass(uint itemType, uint classType)
        {
            // classType values above 429 overflow uint in this product and wrap in an unchecked
            // context.
            if (IsClassItem(itemType))
                return itemType % 10000000 + classType * 10000000;
            return itemType;
        }

        /// <summary>
        /// Values are compared numerically, for example (int)grade &gt;= ANCIENT, so new grades
        /// must keep their ascending order. GRADE_MAX also passes those ANCIENT checks.
        /// </summary>
        public enum Grade
        {
            NORMAL     = 0,
            MAGIC      = 1,
            RARE       = 2,
            EPIC       = 3,
            LEGEND     = 4,
            ANCIENT    = 5,
            GRADE_MAX,
        }

        /// <summary>
        /// The numeric values are matched against ItemOption.index by GetOptionVal and
        /// GetItemElementalOption, so existing numbers must not be shifted. 39 to 42 are also
        /// hard-coded in GetItemElementalOption.
        /// </summary>
        public enum OptionName
        {
            ALL_OP                           = 0,
            ADD_MIN_ATTACK                   = 1,
            ADD_MAX_ATTACK                   = 2,
            ADD_CRIT_PER                     = 3,
            ADD_CRIT_DMG_PER                 = 4,
            ADD_FIRE_ATTACK_PER              = 5,
            ADD_ICE_ATTACK_PER               = 6,
            ADD_POISON_ATTACK_PER            = 7,
            ADD_LIGHT_ATTACK_PER             = 8,
            ADD_ALL_ELEM_ATTACK_PER          = 9,
            ADD_WEAPON_ATTACK_PER            = 10,
            ADD_PVP_ATTACK_PER               = 11,
            ADD_ARMOR_PIERCING_PER           = 12,
            ADD_ELEM_RESIST_PIERCING_PER     = 13,
            ADD_ARMOR                        = 14,
            ADD_ARMOR_PER                    = 15,
            ADD_FIRE_RESIST                  = 16,
            ADD_ICE_RESIST                   = 17,
            ADD_POISON_RESIST                = 18,
            ADD_LIGHT_RESIST                 = 19,
            ADD_ALL_ELEM_RESIST              = 20,
            ADD_PVP_ARMOR_PER                = 21,
            ADD_HP                           = 22,
            ADD_MP                           = 23,
            ADD_HP_PER                       = 24,
            ADD_MP_PER                       = 25,
            ADD_HP_REGEN                     = 26,
            ADD_MP_REGEN                     = 27,
            ADD_GOLD_DROP_PER                = 28,
            ADD_XP_PER                       = 29,
            ADD_MAGIC_ITEM_DROP_PER          = 30,
            ADD_DURABILITY                   = 31,
            DEC_ABNORMAL_PER                 = 32,
            INF_DURABILITY                   = 33,
            JEWEL_SOCKET                     = 34,
            ADD_HP_POTION_PER                = 35,
            ADD_MP_POTION_PER                = 36,
            ADD_RAGE_DURATION                = 37,
            ADD_ATTACK_SPEED_PER             = 38,
            ADD_DEBUFF_FIRE                  = 39,
            ADD_DEBUFF_ICE                   = 40,
            ADD_DEBUFF_POISON                = 41,
            ADD_DEBUFF_LIGHT                 = 42,
            ADD_MOVE_SPEED_PER               = 43,
            ADD_PVP_ATTACK_ARMOR_PER         = 44,
            ADD_ARMOR_ELEM_RESIST            = 45,
            ADD_ATTACK_ATTACK_SPEED_PER      = 46,
            ADD_ATTACK_CRIT_PER              = 47,
            ADD_CRIT_CRIT_DMG_PER            = 48,
            ADD_FIRE_ICE_RESIST              = 49,
            ADD_FIRE_POISON_RESIST           = 50,
            ADD_FIRE_LIGHT_RESIST            = 51,
            ADD_ICE_POISON_RESIST            = 52,
            ADD_ICE_LIGHT_RESIST             = 53,
            ADD_POISON_LIGHT_RESIST          = 54,
            ADD_ENCHANT_EXP_PER              = 55,
            ADD_EVADE_ATTACK_PER             = 56,
            ADD_DEAL_ATTACK_PER              = 57,
            ADD_ULTIMATE_ATTACK_PER          = 58,
            DEC_DEAL_COOLTIME_SEC            = 59,
            ADD_BOSSRAID_ATTACK_PER          = 60,
            ADD_BOSSRAID_ARMOR_PER           = 61,
            ADD_DUNGEON_ATTACK_PER           = 62,
            ADD_DUNGEON_ARMOR_PER            = 63,
            DEC_MATCHMODE_RESURRECT_TIME_SEC = 64,
            ADD_CRIT_RESIST                  = 65,
            ADD_ATTACK_ARMOR_PIERCING        = 66,
            ADD_PVP_DAMAGE_PER_HP_RECOVERY   = 67,
            ADD_EVADE_PER                    = 68,
            /// <summary>
            /// Serves as the "not found" result in GetItemElementalOption, not as a real option.
            /// </summary>
            MAX_OPTION                       = 69,
        }

        /// <summary>
        /// 최대 표출할 수 있는 옵션 갯수
        /// </summary>
        public uint GetMaxOptionCount()
        {
            // Jewels get 2 regardless of grade, and this check runs before the grade switch.
            if (IsJewel())
                return 2;
            
            if (IsEquipable())
            {
                // NORMAL and GRADE_MAX have no case, so equipable items of those grades fall
                // through to 0.
                switch(grade)
                {
                    case Grade.MAGIC:                    
                        return 2;                    
                    case Grade.RARE:                    
                        return 3;
                    case Grade.EPIC:
                        return 4;
                    case Grade.LEGEND:
                        // 레전드 장비는 강화옵션 5개 + 진화 1개 조합
                        return 6;
                    case Grade.ANCIENT:
                        return 6;
                }
            }

            // Non-equipable, non-jewel items, and equipable items with an unlisted grade, have no
            // option slots.
            return 0;
        }
        #endregion
    }
}
