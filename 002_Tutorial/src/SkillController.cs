/*
 * SkillController is a bottom-menu screen with three tabs: active skills, passive skills and a
 * hero tab of rune slots and a rune inventory. Nested panel classes turn SkillTable level data and
 * the character's saved SkillInfo into button labels, prices and descriptions. The controller
 * collects panels into maps keyed by SkillIndex, reapplies saved skills when a dirty flag is set,
 * and fills its buttons from the selected panel. Every purchase, equip or rune action runs as a
 * coroutine that sets _inTransaction, shows a spinner and awaits an RPC. On success it writes the
 * result into JDGameData and refreshes the affected panels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using obritia.Common;
using obritia.Client;
using obritia.Game;
using obritia.Shop;
using PridaRix;

using JDSaveData = obritia.Game.JDSaveData_v1;

/// <summary>
/// A single instance holds the state for all three tabs, and _tabType decides which refresh path
/// refreshWithMode runs.
/// </summary>
public class SkillController : BottomMenuController {
	#region Declaration

	/// <summary>
	/// Sort order of the hero rune inventory. OnButtonSort switches between the two values, and
	/// _sortInvenWithType picks the matching comparer, button label and icon tile.
	/// </summary>
	private enum SortInvenType {
		SORT_EXP_DESC,
		SORT_EXP_ASC,
	}

	/// <summary>
	/// Chooses the branch in refreshWithMode. OnActiveTab, OnPassiveTab and OnHeroTab set it and
	/// return early when it already matches.
	/// </summary>
	private enum TabType {
		TYPE_ACTIVE,
		TYPE_PASSIVE,
		TYPE_HERO,
	}
	
	/// <summary>
	/// Click callbacks take the base SkillPanel so one handler can serve every panel type. Icon
	/// callbacks need ActiveSkillPanel because they read IconMaterial.
	/// </summary>
	public delegate void SkillPanelCallback (SkillPanel sp);
	public delegate void ActiveSkillPanelCallback (ActiveSkillPanel sp);

	#region Active

	[System.Serializable]
	public class SkillPanel {
		public SpriteRoot SkillIcon;
		public AutoSimpleSprite SkillFace;
		public TileButtonHandler SkillButton;
		public GameObject SkillUpgradable;

		/// <summary>
		/// Set in the inspector. It keys the panel maps and SkillTable lookups, so it must be
		/// unique within a map, because Collect and initializePassiveMode use Dictionary.Add, which
		/// throws on a duplicate key.
		/// </summary>
		public int SkillIndex = 0;

		protected SkillPanelCallback clickCallback = null;
		protected bool upgradable = false;
		protected SkillInfo skillInfo = null;
		protected SkillLevelDataBase nextSkillData = null;
		/// <summary>
		/// Stays 1 until init reads the real maximum from SkillTable, so Refresh and SkillDesc give
		/// wrong fractions if called before init.
		/// </summary>
		protected uint maxSkillLevel = 1;
		protected bool useSkillSelector = true;

		internal virtual int SkillGroup { get { return 0; } }
		/// <summary>
		/// 0 means there is no next level to buy. OnLearnGem and OnLearnGold treat 0 as nothing to
		/// purchase.
		/// </summary>
		internal int NextSkillLevel { get { return nextSkillData != null ? (int)nextSkillData.SkillLevel : 0; } }
		/// <summary>
		/// The price getters read the next-level data, so both prices drop to 0 once Apply clears
		/// nextSkillData at the maximum level.
		/// </summary>
		internal int GemPrice { get { return nextSkillData != null ? nextSkillData.Gem : 0; } }
		internal int GoldPrice { get { return nextSkillData != null ? nextSkillData.Gold : 0; } }
		internal virtual bool Equipped { get { return skillInfo != null && skillInfo.status == SkillStatus.SKILL_STATUS_EQUIPPED; } }
		internal virtual bool CanEquip { get { return skillInfo != null; } }
		internal bool CanUpgrade { get { return upgradable; } }
		internal bool UseSkillSelector { get { return useSkillSelector; } }
		internal string SkillName { get { return nextSkillData != null ? nextSkillData.SkillName : null; } }
		internal virtual string SkillDesc { get { return string.Empty; } }

		/// <summary>
		/// Must run before Refresh, because it loads maxSkillLevel and routes button taps to
		/// clickCallback. The upgradable marker and the enabled face start off until Refresh sets
		/// them.
		/// </summary>
		protected void init(SkillPanelCallback ccb) {
			clickCallback = ccb;
			SkillButton.SetInputDelegate (this.clickHandler);
			SkillUpgradable.SetActive (false);
			setButtonFaceEnabled (false);
			maxSkillLevel = SkillTable.Instance.GetMaxSkillLevel ((uint)SkillIndex);
		}
		/// <summary>
		/// Tile 0 is the learned face and tile 1 the not-learned face. UpgradeSkillPanel overrides
		/// this with tiles 2 and 3.
		/// </summary>
		protected virtual void setButtonFaceEnabled(bool enabled) {
			SkillFace.TileIndex = enabled ? 0 : 1;
		}

		/// <summary>
		/// Picks the label from three cases. A learned skill at level 2 of max 5 shows "2/5". A
		/// skill that is not learned but upgradable shows "0/5" and keeps the face enabled.
		/// Otherwise the face is disabled and the label is either the red required character level
		/// from PCLevelCap, such as "Lv.12", or "5/5" when no next data exists.
		/// </summary>
		internal virtual void Refresh() {
			string skillLvStr = string.Empty;
			bool skillLearned = true;
			if (skillInfo != null) {
				skillLvStr = string.Format ("{0}/{1}", skillInfo.skillLevel, maxSkillLevel);
			}
			else if (upgradable) {
				skillLvStr = string.Format ("{0}/{1}", 0, maxSkillLevel);
			}
			else {
				if (nextSkillData != null)
					skillLvStr = string.Format ("[#FF0000]Lv.{0}[#]", nextSkillData.PCLevelCap);
				else
					skillLvStr = string.Format ("{0}/{1}", maxSkillLevel, maxSkillLevel);
					
				skillLearned = false;
			}
			SkillButton.Text = skillLvStr;
			this.setButtonFaceEnabled (skillLearned);
			// The upgradable marker mirrors CanUpgrade on every refresh.
			SkillUpgradable.SetActive (CanUpgrade);
		}

		/// <summary>
		/// The base class only stores the reference. Subclass overrides then recompute the
		/// next-level data and upgradable from it.
		/// </summary>
		internal virtual void Apply(SkillInfo info) {
			skillInfo = info;
		}

		/// <summary>
		/// Only TAP events reach the click callback. Other pointer events are ignored.
		/// </summary>
		private void clickHandler(ref POINTER_INFO pi) {
			if (pi.evt == POINTER_INFO.INPUT_EVENT.TAP) {
				clickCallback(this);
			}
		}
	}

	[System.Serializable]
	public class ActiveSkillPanel : SkillPanel {
		protected Material iconMat = null;
		protected ActiveSkillPanelCallback iconCallback = null;

		/// <summary>
		/// Normally set together with the base nextSkillData through activeNextSkillData. At the
		/// maximum level Apply clears only nextSkillData, so this field keeps its last value and
		/// SkillGroup still returns the group.
		/// </summary>
		private ActiveSkillLevelData _activeNextSkillData = null;

		public Material IconMaterial { get { return iconMat; } }
		/// <summary>
		/// 0 until Assign or Apply loads level data. Process_EquipSkill and _equippedSkillPanelMap
		/// key on this value.
		/// </summary>
		internal override int SkillGroup { get { return _activeNextSkillData != null ? _activeNextSkillData.SkillGroup : 0; } }

		/// <summary>
		/// Current level is the next level minus 1. For next level 3 this gives currLv 2 and adds a
		/// "next" section comparing level 2 with level 3. For an unlearned skill (next level 1)
		/// currLv becomes 0 and is forced to 1, with no next section. At the maximum level (no next
		/// data) the text describes maxSkillLevel only.
		/// </summary>
		internal override string SkillDesc {
			get {
				bool checkNextSkill = false;
				uint currLv;
				if (nextSkillData == null)
					currLv = maxSkillLevel;
				else {
					currLv = (uint)(nextSkillData.SkillLevel - 1);
					if (currLv == 0) {
						currLv = 1u;
					}
					else
						checkNextSkill = true;
				}

				// Current-level stats are looked up by the selected character's class type, this
				// panel's SkillIndex and currLv.
				ActiveSkillLevelData currSkillData = SkillTable.Instance.GetActiveSkillLevelData (
					(TorchRaceContext.eRaceID)PridaRix.JDGameData.GetSelectedCharData ().classType,
					(uint)SkillIndex, currLv);

				StringBuilder sb = new StringBuilder();
				TorchStringTable strTable = TorchStringTable.Instance;
				sb.AppendFormat(strTable.GetString("skill_curr_desc", true), strTable.GetString(currSkillData.SkillName + "_name", true), currLv, maxSkillLevel);
				
				// Set to true once any stat has been written, so each later stat is preceded by "
				// / ". Stats with a zero value are left out.
				bool empty = false;
				if (currSkillData.DamageRate100 > 0) {
					empty = true;
					sb.AppendFormat(strTable.GetString("skill_curr_damage_desc", true), currSkillData.DamageRate100);
				}

				if (currSkillData.ManaCost > 0) {
					if (empty)
						sb.Append (" / ");
					else
						empty = true;
					sb.AppendFormat (strTable.GetString ("skill_curr_mana_desc", true), currSkillData.ManaCost);
				}
				
				if (currSkillData.Cooltime > 0f) {
					if (empty)
						sb.Append (" / ");
					else
						empty = true;
					sb.AppendFormat (strTable.GetString ("skill_curr_cooltime_desc", true), currSkillData.Cooltime);
				}

				// The skill's own description comes from the string table on a new line inside a
				// colour tag.
				sb.AppendFormat ("\n[#FED131]{0}[#]", strTable.GetString (currSkillData.SkillName + "_desc", true));
				
				// The next-level header uses a different string key when the purchase isn't
				// allowed yet. Both keys receive PCLevelCap as the format argument.
				if (checkNextSkill) {
					bool textEmpty = false;
					sb.Append ("\n\n");
					sb.AppendFormat (strTable.GetString ((upgradable) ? "skill_next_desc" : "skill_next_desc_limited", true), nextSkillData.PCLevelCap);
					sb.AppendLine ();

					// Each stat appears only when the two levels differ, and it shows next minus
					// current. For example, damage 120 at the current level and 150 at the next
					// shows 30.
					if ((SecureTypeForUnity.SecureTypeBase)currSkillData.DamageRate100 != (int)activeNextSkillData.DamageRate100) {
						textEmpty = true;
						sb.AppendFormat(strTable.GetString("skill_next_damage_desc", true), activeNextSkillData.DamageRate100 - currSkillData.DamageRate100);
					}

					if ((SecureTypeForUnity.SecureTypeBase)currSkillData.ManaCost != (int)activeNextSkillData.ManaCost) {
						if (textEmpty)
							sb.Append (" / ");
						else
							textEmpty = true;
						sb.AppendFormat (strTable.GetString ("skill_next_mana_desc", true), activeNextSkillData.ManaCost - currSkillData.ManaCost);
					}

					if ((SecureTypeForUnity.SecureTypeBase)currSkillData.Cooltime != (float)activeNextSkillData.Cooltime) {
						if (textEmpty)
							sb.Append (" / ");
						else
							textEmpty = true;
						sb.AppendFormat(strTable.GetString("skill_next_cooltime_desc", true), (float)activeNextSkillData.Cooltime - (float)currSkillData.Cooltime);
					}

					// Buff values are compared as a difference scaled by 100. From 0.05 to 0.08
					// gives 3 and uses the whole-number key. From 0.05 to 0.052 gives 0.2, which
					// is under 1, so the "_flt" key is used. Buff types the switch does not list
					// leave buffKeyName empty and add no segment.
					if ((SecureTypeForUnity.SecureTypeBase)currSkillData.BuffValue != (float)activeNextSkillData.BuffValue) {
						string buffKeyName = string.Empty;
						float buffValueDiff = ((float)activeNextSkillData.BuffValue - (float)currSkillData.BuffValue)*100f;
						switch(currSkillData.BuffType) {
						case TorchCharacterController.SkillBuffType.Buff_AddArmor:buffKeyName="Buff_AddArmor";break;
						case TorchCharacterController.SkillBuffType.Buff_AddHP:buffKeyName="Buff_AddHP";break;
						case TorchCharacterController.SkillBuffType.Buff_AddMP:buffKeyName="Buff_AddMP";break;
						case TorchCharacterController.SkillBuffType.Buff_Inc_AttackSpeed:buffKeyName="Buff_Inc_AttackSpeed";break;
						case TorchCharacterController.SkillBuffType.Buff_Inc_MoveSpeed:buffKeyName="Buff_Inc_MoveSpeed";break;
						case TorchCharacterController.SkillBuffType.Buff_Inc_OverallSpeed:buffKeyName="Buff_Inc_OverallSpeed";break;
						case TorchCharacterController.SkillBuffType.Buff_AddAttack:buffKeyName="Buff_AddAttack";break;
						}
						if (buffKeyName != string.Empty) {
							if (textEmpty)
								sb.Append (" / ");
							else
								textEmpty = true;
							if (Mathf.Abs(buffValueDiff) < 1f)
								sb.AppendFormat(strTable.GetString("skill_next_buff_desc_flt", true), strTable.GetString(buffKeyName, true), buffValueDiff);
							else
								sb.AppendFormat(strTable.GetString("skill_next_buff_desc", true), strTable.GetString(buffKeyName, true), buffValueDiff);
						}
					}

					// Buff duration is reported as a plain difference, next minus current, without
					// scaling.
					if ((SecureTypeForUnity.SecureTypeBase)currSkillData.BuffDuration != (float)activeNextSkillData.BuffDuration) {
						if (textEmpty)
							sb.Append (" / ");
						else
							textEmpty = true;
						sb.AppendFormat(strTable.GetString("skill_next_buffdur_desc", true), (float)activeNextSkillData.BuffDuration - (float)currSkillData.BuffDuration);
					}
				}

				return sb.ToString ();
			}
		}

		/// <summary>
		/// The setter writes both fields so the base getters (NextSkillLevel, prices, SkillName)
		/// read the same data as the typed getters here.
		/// </summary>
		protected ActiveSkillLevelData activeNextSkillData {
			get { return _activeNextSkillData; }
			set { _activeNextSkillData = value; nextSkillData = value; }
		}

		/// <summary>
		/// The icon stays hidden until Assign or Apply supplies a material.
		/// </summary>
		internal virtual void Init(SkillPanelCallback ccb, ActiveSkillPanelCallback icb) {
			init (ccb);
			iconCallback = icb;
			SkillIcon.gameObject.SetActive(false);
		}

		/// <summary>
		/// After the base refresh, an equipped panel reports itself to iconCallback so its group's
		/// SelectedIcon can show this skill's material.
		/// </summary>
		internal override void Refresh() {
			base.Refresh ();
			if (this.Equipped && iconCallback != null) iconCallback (this);
		}

		/// <summary>
		/// Clears upgradable when the character already holds the skill at prevSkill.SkillIndex at
		/// a level above prevSkill.SkillLevel. For example, prevSkill level 2 with that saved skill
		/// at level 3 blocks the upgrade, while level 2 against 2 keeps it. It expects
		/// nextSkillData to be set whenever upgradable is true.
		/// </summary>
		private void checkUpgradableWithPrevSkill () {
			if (upgradable) {
				SkillLevelDataBase prevSkill = SkillTable.Instance.GetSkillLevelData ((uint)nextSkillData.SkillId);
				if (prevSkill != null) {
					SkillInfo prevSkillInfo = PridaRix.JDGameData.GetSelCharSkill ((uint)prevSkill.SkillIndex);
					if (prevSkillInfo != null && prevSkill.SkillLevel < prevSkillInfo.skillLevel) {
						upgradable = false;
					}
				}
			}
		}

		/// <summary>
		/// Called once per skill from initializeActiveMode, before any Apply. It treats level 1 as
		/// the next purchase. For example, character level 10 against a PCLevelCap of 12 leaves
		/// upgradable false, so Refresh shows the red "Lv.12" label.
		/// </summary>
		internal virtual void Assign(TorchPCSkillMgr.Skill skill) {
			JDSaveData.PerCharData selCharData = PridaRix.JDGameData.GetSelectedCharData();
			iconMat = skill._uiMat;
			// The cooldown material is shown straight away when present. Apply later swaps in
			// iconMat once the skill is learned.
			if (skill._uiCooltimeMat != null) {
				SkillIcon.gameObject.SetActive(true);
				SkillIcon.SetMaterial(skill._uiCooltimeMat);
			}
			activeNextSkillData = SkillTable.Instance.GetActiveSkillLevelData ((TorchRaceContext.eRaceID)selCharData.classType, (uint)SkillIndex, 1u);
			// Dereferences the level-1 data, so SkillTable must have level-1 data for every skill
			// the manager lists for this class.
			upgradable = (selCharData.level >= nextSkillData.PCLevelCap);
			checkUpgradableWithPrevSkill ();
			Refresh();
		}

		/// <summary>
		/// For a learned skill below its maximum, the next level is the saved level plus 1. Level 2
		/// of 5 loads level-3 data and rechecks the character-level cap. At the maximum, next data
		/// and upgradable are cleared, so prices and NextSkillLevel read 0.
		/// </summary>
		internal override void Apply(SkillInfo info) {
			base.Apply(info);
			if (iconMat != null) {
				SkillIcon.gameObject.SetActive(true);
				SkillIcon.SetMaterial(iconMat);
			}
			if (info.skillLevel < maxSkillLevel) {
				activeNextSkillData = SkillTable.Instance.GetActiveSkillLevelData ((TorchRaceContext.eRaceID)PridaRix.JDGameData.GetSelCharClassType (), info.skillIndex, info.skillLevel + 1u);
				upgradable = (PridaRix.JDGameData.GetSelectedCharData().level >= nextSkillData.PCLevelCap) && skillInfo.skillLevel < maxSkillLevel;
				checkUpgradableWithPrevSkill ();
			} else {
				nextSkillData = null;
				upgradable = false;
			}
			// Apply does not call Refresh itself. reloadActiveSkills refreshes every group after
			// applying all saved skills.
			if (this.Equipped && iconCallback != null) iconCallback (this);
		}

		/// <summary>
		/// Changes only the local status. It returns false for an unlearned skill, which makes
		/// Process_EquipSkill stop before equipping the new one.
		/// </summary>
		internal virtual bool Unequip() {
			if (skillInfo != null) {
				skillInfo.status = SkillStatus.SKILL_STATUS_NONE;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reports the newly equipped panel to iconCallback right away, so the group icon updates
		/// before the next Refresh.
		/// </summary>
		internal virtual bool Equip() {
			if (skillInfo != null) {
				skillInfo.status = SkillStatus.SKILL_STATUS_EQUIPPED;
				if (iconCallback != null) iconCallback (this);
				return true;
			}
			return false;
		}
	}

	[System.Serializable]
	public class BasicSkillPanel : ActiveSkillPanel {
		#region Overridden
		internal override bool Equipped { get { return skillInfo != null; } }
		internal override bool CanEquip { get { return false; } }
		#endregion
	}

	[System.Serializable]
	public class BasicSkillGroup {
		public SpriteText GroupName = null;
		public BasicSkillPanel Level1 = null;
		public AutoSimpleSprite Arrow12 = null;
		public BasicSkillPanel Level2 = null;
		public AutoSimpleSprite Arrow23 = null;
		public BasicSkillPanel Level3 = null;

		internal void Init(SkillPanelCallback cb) {
			Level1.Init (cb, null);
			Level2.Init (cb, null);
			Level3.Init (cb, null);
		}

		/// <summary>
		/// Dictionary.Add throws if two levels share a SkillIndex or if the index is already in the
		/// map from another group.
		/// </summary>
		internal void Collect(Dictionary<int, ActiveSkillPanel> panelMap) {
			panelMap.Add (Level1.SkillIndex, Level1);
			panelMap.Add (Level2.SkillIndex, Level2);
			panelMap.Add (Level3.SkillIndex, Level3);
		}

		internal void Refresh() {
			Level1.Refresh ();
			Level2.Refresh ();
			Level3.Refresh ();

			Arrow12.TileIndex = Level2.Equipped ? 4 : 3;
			Arrow23.TileIndex = Level3.Equipped ? 4 : 3;
		}
	}

	[System.Serializable]
	public class SpecialSkillPanel : ActiveSkillPanel {
		public GameObject SkillEquipped;
		public Transform SkillCheckPos;

		/// <summary>
		/// Invoked without a null check, so the three-argument Init must run before Equip or
		/// Unequip.
		/// </summary>
		protected SkillPanelCallback equipCallback = null;

		/// <summary>
		/// Calls the virtual two-argument Init, so on an UpgradeSkillPanel its override also runs
		/// and switches off useSkillSelector.
		/// </summary>
		internal void Init(SkillPanelCallback ccb, ActiveSkillPanelCallback icb, SkillPanelCallback ecb) {
			Init(ccb, icb);
			equipCallback = ecb;
			SkillEquipped.SetActive (false);
		}

		internal override void Refresh() {
			base.Refresh ();
			SkillEquipped.SetActive (Equipped);
		}

		#region Overriden
		internal override bool Equip() {
			if (base.Equip()) {
				equipCallback (this);
				return true;
			}
			return false;
		}

		internal override bool Unequip() {
			if (base.Unequip()) {
				equipCallback (this);
				return true;
			}
			return false;
		}
		#endregion
	}

	[System.Serializable]
	public class UpgradeSkillPanel : SpecialSkillPanel {
		internal override void Init(SkillPanelCallback ccb, ActiveSkillPanelCallback icb) {
			base.Init (ccb, icb);
			useSkillSelector = false;
		}

		#region Overriden
		protected override void setButtonFaceEnabled(bool enabled) {
			SkillFace.TileIndex = enabled ? 2 : 3;
		}
		#endregion
	}
		
	[System.Serializable]
	public class ActiveSkillGroup {
		public SpriteRoot SelectedIcon = null;
		public GameObject CheckIcon = null;
		public AutoSimpleSprite Line = null;
		public SpecialSkillPanel RootSkill = null;
		public UpgradeSkillPanel LeftUpgrade = null;
		public UpgradeSkillPanel RightUpgrade = null;

		internal void Init(SkillPanelCallback cb) {
			SelectedIcon.gameObject.SetActive (false);
			CheckIcon.SetActive (false);
			RootSkill.Init (cb, this.onSkillPanelIcon, this.onSkillPanelEquip);
			LeftUpgrade.Init (cb, this.onSkillPanelIcon, this.onSkillPanelEquip);
			RightUpgrade.Init (cb, this.onSkillPanelIcon, this.onSkillPanelEquip);
		}

		internal void Collect(Dictionary<int, ActiveSkillPanel> panelMap) {
			panelMap.Add (RootSkill.SkillIndex, RootSkill);
			panelMap.Add (LeftUpgrade.SkillIndex, LeftUpgrade);
			panelMap.Add (RightUpgrade.SkillIndex, RightUpgrade);
		}

		internal void Refresh() {
			RootSkill.Refresh ();
			LeftUpgrade.Refresh ();
			RightUpgrade.Refresh ();

			this.refreshCheckIcon ();
		}

		/// <summary>
		/// Checks in the order Left, Right, Root. Line tile 1 goes with Left and tile 2 with Right.
		/// Otherwise tile 0 is used, with the check on Root if it is equipped, and the check is
		/// hidden when none is.
		/// </summary>
		private void refreshCheckIcon() {
			int tileIndex;
			Transform checkedPos = null;
			if (LeftUpgrade.Equipped) {
				tileIndex = 1;
				checkedPos = LeftUpgrade.SkillCheckPos;
			}
			else if (RightUpgrade.Equipped) {
				tileIndex = 2;
				checkedPos = RightUpgrade.SkillCheckPos;
			}
			else {
				tileIndex = 0;
				if (RootSkill.Equipped) {
					checkedPos = RootSkill.SkillCheckPos;
				}
			}
			Line.TileIndex = tileIndex;
			this.CheckIcon.SetActive (checkedPos != null);
			if (checkedPos != null)
				UIUtility.MoveToTransform2D (this.CheckIcon.transform, checkedPos);
		}
		
		#region Delegates
		/// <summary>
		/// Reached from Refresh, Apply and Equip only for equipped panels. SelectedIcon therefore
		/// ends up showing the material of the last equipped panel that reported, and keeps its old
		/// material when the reporting panel has none.
		/// </summary>
		private void onSkillPanelIcon(ActiveSkillPanel sp) {
			Material iconMat = sp.IconMaterial;
			this.SelectedIcon.gameObject.SetActive (sp.Equipped && iconMat != null);
			if (iconMat != null)
				this.SelectedIcon.SetMaterial (iconMat);
		}

		/// <summary>
		/// Any equip or unequip in the group moves the check mark by recomputing it from all three
		/// panels.
		/// </summary>
		private void onSkillPanelEquip(SkillPanel sp) {
			this.refreshCheckIcon ();
		}
		#endregion
	}

	#endregion

	#region Passive
	[System.Serializable]
	public class PassiveSkillPanel : SkillPanel {
		public GameObject ActiveIcon;

		private PassiveSkillLevelData _passiveNextSkillData = null;

		/// <summary>
		/// Uses the same current-level rule as the active panel. Each option of the current level
		/// is formatted by OptionString and joined with " / ". The next section lists all options
		/// of the next level as they are, not the differences.
		/// </summary>
		internal override string SkillDesc {
			get {
				bool checkNextSkill = false;
				uint currLv;
				if (nextSkillData == null)
					currLv = maxSkillLevel;
				else {
					currLv = (uint)(nextSkillData.SkillLevel - 1);
					if (currLv == 0) {
						currLv = 1u;
					}
					else
						checkNextSkill = true;
				}

				PassiveSkillLevelData currSkillData = SkillTable.Instance.GetPassiveSkillLevelData ((uint)SkillIndex, currLv);

				StringBuilder sb = new StringBuilder();
				TorchStringTable strTable = TorchStringTable.Instance;
				sb.AppendFormat(strTable.GetString("skill_curr_desc", true), strTable.GetString(currSkillData.SkillName + "_name", true), currLv, maxSkillLevel);
				bool empty = false;
				foreach(obritia.Client.TableSkillData_Passive.SkillOption opt in currSkillData.SkillOptions) {
					if (empty)
						sb.Append (" / ");
					else
						empty = true;
					sb.Append (TorchItemDef.ItemData.OptionString ((TorchItemDef.ItemData.OptionName)opt.index, opt.val));
				}

				sb.AppendFormat ("\n[#FED131]{0}[#]", strTable.GetString (currSkillData.SkillName + "_desc", true));

				if (checkNextSkill) {
					bool textEmpty = false;
					sb.Append ("\n\n");
					sb.AppendFormat (strTable.GetString ((upgradable) ? "skill_next_desc" : "skill_next_desc_limited", true), nextSkillData.PCLevelCap);
					sb.AppendLine ();
					
					foreach (obritia.Client.TableSkillData_Passive.SkillOption opt in passiveSkillData.SkillOptions) {
						if (textEmpty)
							sb.Append (" / ");
						else
							textEmpty = true;
						sb.Append (TorchItemDef.ItemData.OptionString ((TorchItemDef.ItemData.OptionName)opt.index, opt.val));
					}
				}
				
				return sb.ToString ();
			}
		}

		/// <summary>
		/// The setter keeps the base nextSkillData in step, so the base price and level getters
		/// work for passive panels.
		/// </summary>
		protected PassiveSkillLevelData passiveSkillData {
			get { return _passiveNextSkillData; }
			set { _passiveNextSkillData = value; nextSkillData = value; }
		}

		/// <summary>
		/// Loads level-1 data and decides upgradable from the character level during Init. The
		/// dereference at the end needs level-1 data to exist for this SkillIndex.
		/// </summary>
		internal void Init(SkillPanelCallback ccb) {
			init (ccb);
			ActiveIcon.SetActive (false);
			passiveSkillData = SkillTable.Instance.GetPassiveSkillLevelData((uint)SkillIndex, 1);
			upgradable = (PridaRix.JDGameData.GetSelectedCharData().level >= nextSkillData.PCLevelCap);
		}

		/// <summary>
		/// Hides SkillIcon and shows ActiveIcon once learned. The next level is the saved level
		/// plus 1, and both next data and upgradable are cleared at the maximum level.
		/// </summary>
		internal override void Apply(SkillInfo info) {
			base.Apply(info);
			SkillIcon.gameObject.SetActive (false);
			ActiveIcon.SetActive (true);
			if (info.skillLevel < maxSkillLevel) {
				passiveSkillData = SkillTable.Instance.GetPassiveSkillLevelData ((uint)SkillIndex, info.skillLevel + 1u);
				upgradable = (PridaRix.JDGameData.GetSelectedCharData().level >= nextSkillData.PCLevelCap) && skillInfo.skillLevel < maxSkillLevel;
			} else {
				nextSkillData = null;
				upgradable = false;
			}
		}
	}
	#endregion

	#region Hero
	[System.Serializable]
	public class RuneSlot {
		internal enum State {
			STATE_OCCUPIED,
			STATE_OPEN,
			STATE_OPEN_TARGET,
			STATE_LOCKED_GOLD,
			STATE_LOCKED_GEM,
			STATE_INVALID,
		}

		public TileButtonHandler SlotButton = null;
		public SpriteText OptionText = null;
		public Transform IconPlaceholder = null;
		public SpriteText Desc = null;
		public GameObject InIcon = null;
		public SpriteText LockLevel = null;
		public SpriteText GoldPrice = null;
		public SpriteText GemPrice = null;
		
		/// <summary>
		/// Kept for the dialogs and coroutines, which read setNo, slotNo, runeIid and unlock costs
		/// from it.
		/// </summary>
		internal RuneInfo _info = null;
		internal State _state = State.STATE_INVALID;

		/// <summary>
		/// Clears the slot first, then fills in the name, icon and option text. If the item or its
		/// table data can't be found, it returns after clearing, with no name, icon or option text
		/// set. The option text uses only the item's first option.
		/// </summary>
		internal void Occupied(RuneInfo info) {
			_state = State.STATE_OCCUPIED;
			_info = info;
			UIUtility.SetButtonEnabled (SlotButton, true);
			Desc.gameObject.SetActive (true);
			InventoryController.ClearPrevIcon (IconPlaceholder);
			InIcon.SetActive (false);
			LockLevel.gameObject.SetActive (false);
			GoldPrice.gameObject.SetActive (false);
			GemPrice.gameObject.SetActive (false);
			
			ItemInfo ii = PridaRix.JDGameData.GetSelCharItem (_info.runeIid);
			if (ii == null)
				return;
			
			TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData (ii.itemType);
			if (itemData == null)
				return;
			
			Desc.Text = TorchColorTag.PrefixedColoredItemName (itemData, ii);
			InventoryController.CreateAndPlaceInvenIcon (IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
			
			ItemOption opt = ii.options[0];
			{
				string optionName, optionValue;
				TorchItemDef.ItemData.OptionString ((TorchItemDef.ItemData.OptionName)opt.index, opt.val, out optionName, out optionValue);
				OptionText.Text = string.Format ("{0} {1}", optionName, optionValue);
			}
		}

		/// <summary>
		/// Open slots start as non-targets. refreshButtonsForHero may promote one slot with
		/// OpenTarget(true).
		/// </summary>
		internal void Open(RuneInfo info) {
			_info = info;
			UIUtility.SetButtonEnabled (SlotButton, false);
			OpenTarget(false);
		}
		
		/// <summary>
		/// With b true, this slot becomes the one onRuneEquipButton fills, and InIcon is shown.
		/// With b false, it goes back to a plain open slot.
		/// </summary>
		internal void OpenTarget(bool b) {
			if (b) {
				_state = State.STATE_OPEN_TARGET;
				Desc.gameObject.SetActive (false);
				InventoryController.ClearPrevIcon (IconPlaceholder);
				InIcon.SetActive (true);
				LockLevel.gameObject.SetActive (false);
				GoldPrice.gameObject.SetActive (false);
				GemPrice.gameObject.SetActive (false);
			}
			else {
				_state = State.STATE_OPEN;
				Desc.gameObject.SetActive (false);
				InventoryController.ClearPrevIcon (IconPlaceholder);
				InIcon.SetActive (false);
				LockLevel.gameObject.SetActive (false);
				GoldPrice.gameObject.SetActive (false);
				GemPrice.gameObject.SetActive (false);
			}
		}
		
		/// <summary>
		/// Used when the slot's minimum level has been reached. It shows the gold unlock cost
		/// beside its icon.
		/// </summary>
		internal void CanOpenWithGold(RuneInfo info) {
			_state = State.STATE_LOCKED_GOLD;
			_info = info;
			UIUtility.SetButtonEnabled (SlotButton, true);
			Desc.gameObject.SetActive (false);
			InventoryController.ClearPrevIcon (IconPlaceholder);
			InIcon.gameObject.SetActive (false);
			LockLevel.gameObject.SetActive (false);
			GoldPrice.gameObject.SetActive (true);
			UIUtility.SetTextWithIconOnLeft (GoldPrice, info.unlockGoldCost);
			GemPrice.gameObject.SetActive (false);
		}
		
		/// <summary>
		/// Used when the slot's minimum level is above the character level. It shows the formatted
		/// level requirement and the gem unlock cost.
		/// </summary>
		internal void CanOpenWithGem(RuneInfo info, string minLevel) {
			_state = State.STATE_LOCKED_GEM;
			_info = info;
			UIUtility.SetButtonEnabled (SlotButton, true);
			Desc.gameObject.SetActive (false);
			InventoryController.ClearPrevIcon (IconPlaceholder);
			InIcon.gameObject.SetActive (false);
			LockLevel.gameObject.SetActive (true);
			LockLevel.Text = minLevel;
			GoldPrice.gameObject.SetActive (false);
			GemPrice.gameObject.SetActive (true);
			UIUtility.SetTextWithIconOnLeft (GemPrice, info.unlockGemCost);
		}
		
		/// <summary>
		/// Returns the slot to STATE_INVALID with no RuneInfo. showHeroMode resets all slots before
		/// refreshRunePanel fills them for the shown set.
		/// </summary>
		internal void Reset() {
			_state = State.STATE_INVALID;
			_info = null;
			UIUtility.SetButtonEnabled (SlotButton, false);
			Desc.gameObject.SetActive (false);
			InventoryController.ClearPrevIcon (IconPlaceholder);
			InIcon.gameObject.SetActive (false);
			LockLevel.gameObject.SetActive (false);
			GoldPrice.gameObject.SetActive (false);
			GemPrice.gameObject.SetActive (false);
		}
	}


	#endregion
	#endregion

	#region Instance Variables
	/// <summary>
	/// CustomPlayerPrefs key that records the hero tab notice as seen. NeedHeroTabNoti reads it and
	/// ShownHeroTabNoti writes it.
	/// </summary>
	private const string SHOWN_HERO_TAB_OPEN = "skill_shown_hero_tab";

	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;

	/// <summary>
	/// Every root is moved vertically together by setTransformY during the show and hide
	/// animations.
	/// </summary>
	public GameObject[] _animRoots = null;

	#region Active
	public AnchoredManipulator[] _activeAnchored;
	public BasicSkillGroup _basicSkillGroup = null;
	public ActiveSkillGroup[] _activeSkillGroups;
	#endregion

	#region Passive
	public AnchoredManipulator[] _passiveAnchored;
	public PassiveSkillPanel[] _PassiveSkills;
	#endregion

	#region Inventory
	public GameObject _invenItemPrefab;
	public UIScrollList _invenList;
	public Transform _invenBackground;
	#endregion

	#region Tab
	public TileButtonHandler _activeTabButton;
	public TileButtonHandler _passiveTabButton;
	public TileButtonHandler _heroTabButton;
	public GameObject _heroTabLockedIcon;
	public GameObject _passiveTabDirty;
	public GameObject _heroTabNoti;
	#endregion

	#region Button
	public TileButtonHandler _equipActiveButton;
	public TileButtonHandler _learnGemButton;
	public SpriteText _learnGemPrice;
	public TileButtonHandler _learnGoldButton;
	public SpriteText _learnGoldPrice;
	#endregion

	#region Components
	public GameObject[] _activeVisibles;
	public GameObject[] _passiveVisibles;
	public GameObject[] _heroVisibles;

	public UIScrollList _skillDescArea;

	public Transform _skillSelectFrame;
	public Transform _upgradeSelectFrame;
	#endregion

	#region Hero
	public SpriteText _heroRuneMaterials;
	public RuneSlot[] _heroRuneSlots;
	public TileButtonHandler.StateInfo[] _heroRuneSlotBlank;
	public TileButtonHandler.StateInfo[] _heroRuneSlotOccupied;
	public TileButtonHandler _heroCheckButton;
	public AutoSimpleSprite _heroCheckIcon;
	public UIScrollList _heroStatArea;

	public TileButtonHandler _heroTabSet1;
	public GameObject _heroTabSet1Checked;
	public TileButtonHandler _heroTabSet2;
	public GameObject _heroTabSet2Checked;
	#endregion

	#region Inventory
	public GameObject _heroPanel;
	public InventoryController.ResizableButton[] _resizableButtons;
	public InventoryController.ResizableButton[] _optionalButtons;
	public TileButtonHandler _sortInvenButton;
	public AutoSimpleSprite _sortInvenIcon;
	public SpriteText _invenSizeValue;

	public TileButtonHandler _combineRuneButton;
	public TileButtonHandler _breakRuneButton;
	public SpriteText _breakPriceValue;
	public TileButtonHandler _equipRuneButton;
	public TileButtonHandler _infoButton;
	#endregion

	public Color _heroStatTitleColor;
	public Color _heroStatActiveColor;
	public Color _heroStatInactiveColor;
	
	public DialogBackgroundHelper _breakDialogContent;
	public SpriteText _breakDialogContentText;
	public AutoSimpleSprite _breakDialogDailyCheck;
	public Transform _breakDialogIconPlaceHolder;
	public AutoSimpleSprite _breakDialogIconGrade;

	public DialogBackgroundHelper _unequipDialogContent;
	public SpriteText _unequipDialogContentText;
	public Transform _unequipDialogIconPlaceholder;
	public AutoSimpleSprite _unequipDialogIconGrade;
	#endregion

	private TabType _tabType = TabType.TYPE_ACTIVE;

	/// <summary>
	/// Null means the active panels have not been collected and initialised yet. Show sets it back
	/// to null on a level-up so Assign runs again with the new character level.
	/// </summary>
	private Dictionary<int, ActiveSkillPanel> _activeSkillPanelMap = null;
	/// <summary>
	/// When true, reloadActiveSkills reapplies every saved skill and rebuilds
	/// _equippedSkillPanelMap.
	/// </summary>
	private bool _activeDirty = true;
	private SkillPanel _activeSelected = null;
	/// <summary>
	/// Keyed by SkillGroup, so it holds at most one panel per group. Process_EquipSkill uses it to
	/// unequip the group's previous skill.
	/// </summary>
	private Dictionary<int, ActiveSkillPanel> _equippedSkillPanelMap = new Dictionary<int, ActiveSkillPanel>();

	private Dictionary<int, PassiveSkillPanel> _passiveSkillPanelMap = null;
	private bool _passiveDirty = true;
	private SkillPanel _passiveSelected = null;
	
	private SortInvenType _sortHeroType = SortInvenType.SORT_EXP_DESC;
	/// <summary>
	/// Display order of the rune inventory. Each entry's panel field points at the list cell that
	/// shows it.
	/// </summary>
	private List<ModifyController.InvenItemForSort> _sortedInven = new List<ModifyController.InvenItemForSort>();
	/// <summary>
	/// Filled only for items with a non-zero iid.
	/// </summary>
	private Dictionary<ulong, ModifyController.InvenItemForSort> _mappedInven = new Dictionary<ulong, ModifyController.InvenItemForSort>();
	private InvenItemListItemContainer.InvenItemInfo _selectedIP = null;
	/// <summary>
	/// Containers taken out of the list on reload are kept here and re-added, so list items are not
	/// recreated each time.
	/// </summary>
	private Stack<InvenItemListItemContainer> _invenItemPool = new Stack<InvenItemListItemContainer>();
	
	/// <summary>
	/// Set while an RPC coroutine is running. Handlers check it so a second request isn't started.
	/// </summary>
	private bool _inTransaction = false;
	/// <summary>
	/// Menu phase and stop-playing flags saved on Show and restored on hide.
	/// </summary>
	private bool _lastMenuPhase;
	private bool _lastIsStopPlaying;

	private uint _lastLevel = 0;
	/// <summary>
	/// The rune set shown on screen, 1 or 2. It can differ from JDGameData.RuneSetNo, which is the
	/// set the server marks as active.
	/// </summary>
	private uint _runeSetIndex = 1u;
	/// <summary>
	/// True when the shown set has an opened slot with no rune. It enables the equip button and the
	/// target-slot logic.
	/// </summary>
	private bool _runeSetHasBlank = false;
	private bool _runeNeedReload = true;
	/// <summary>
	/// Holds every rune iid placed in a slot of any set: the RuneSlot for the shown set, null for
	/// other sets. invenFilterHero excludes these keys from the inventory.
	/// </summary>
	private Dictionary<ulong, RuneSlot> _iidToRuneSlot = new Dictionary<ulong, RuneSlot>();
	/// <summary>
	/// The slot unlock dialog currently open. While set, it blocks slot and equip actions, and Show
	/// closes it if it is still open.
	/// </summary>
	private DialogBackground _tempDB = null;
	/// <summary>
	/// Iid to select after the next inventory reload. 0 means none, and it is reset to 0 once
	/// matched.
	/// </summary>
	private ulong _needSelectedIID = 0;
	
	#region Show/Hide
	/// <summary>
	/// On show it saves and overrides the menu phase, closes leftover dialogs, resets the maps
	/// after a level-up, greys the hero tab while it is locked, then refreshes the current tab
	/// before animating. On hide it restores the saved phase.
	/// </summary>
	public override void Show(bool show, bool withAnim) {
		JDConfig config = JDConfig.Instance;
		if (show) {
			gameObject.SetActive(true);
			_lastMenuPhase = config.MenuPhase;
			_lastIsStopPlaying = config.IsStopPlaying;

			config.SetMenuPhase (true, true);
			_runeNeedReload = true;
			if (_tempDB != null) {
				DialogBackground.DEFAULT_CALLBACK (_tempDB);
				_tempDB = null;
			}
			// close dialog
			_breakDialogContent.Hide ();
			_unequipDialogContent.Hide ();

			// For example, going from level 9 to 10 clears both maps so panels are rebuilt and
			// upgradable is recomputed against the new level.
			if (_lastLevel < PridaRix.JDGameData.Level) {
				_lastLevel = PridaRix.JDGameData.Level;
				_activeSkillPanelMap = null;
				_activeDirty = true;
				_passiveSkillPanelMap = null;
				_passiveDirty = true;
			}
			// State 0 gets grey text while the hero tab is locked and otherwise copies state 1's
			// colour. The modified array is applied back to the button.
			TileButtonHandler.StateInfo[] states = _heroTabButton._stateInfo;
			if ((long)PridaRix.JDGameData.Level < JDConfig.SKILL_HERO_OPEN_LEVEL) {
				_heroTabLockedIcon.SetActive (true);
				states[0].TextColor = Color.gray;
			}
			else {
				_heroTabLockedIcon.SetActive (false);
				states[0].TextColor = states[1].TextColor;
			}
			_heroTabButton.SetStateInfo (states);
			
			refreshWithMode ();
			if (withAnim)
				StartCoroutine (processShowAnimation ());
			else {
				// Without animation the character is placed and the roots reset at once. With
				// animation, processShowAnimation does both at its end.
				SceneManager.PlaceLocalPCForUI(null, false);
				initAnimation ();
			}
		} else {
			this._skillSelectFrame.gameObject.SetActive (false);
			this._upgradeSelectFrame.gameObject.SetActive (false);
			config.SetMenuPhase (_lastMenuPhase, _lastIsStopPlaying);
			// Village placement is restored only when no other bottom menu is still open.
			if (!TopMenuController.HaveBottomMenu ())
				SceneManager.PlaceLocalPCForVillage(true);
			if (withAnim)
				StartCoroutine (processHideAnimation ());
			else
				this.gameObject.SetActive (false);
		}
	}
	#endregion
	
	#region RefreshWith
	/// <summary>
	/// Each tab runs show, initialize, reload and refresh in that order, because initialize builds
	/// the maps the reload steps read. The shown tab's notification is cleared, and the hero tab
	/// uses _heroTabNoti's state as its flag. If any flag changed, the top menu updates its badges.
	/// </summary>
	private void refreshWithMode() {
		SceneManager sceneManager = SceneManager.Instance;
		bool hasActiveMask = sceneManager.HasEventMask (SceneManager.EventMask.MASK_SKILL_ACTIVE);
		bool hasPassiveMask = sceneManager.HasEventMask (SceneManager.EventMask.MASK_SKILL_PASSIVE);
		bool hasHeroMask = this._heroTabNoti.activeSelf;
		bool checkMasks = hasActiveMask || hasPassiveMask || hasHeroMask;
		switch (_tabType) {
		case TabType.TYPE_ACTIVE:
			showActiveMode ();
			initializeActiveMode ();
			reloadActiveSkills ();
			refreshActiveButtons ();
			
			
			if (hasActiveMask) {
				sceneManager.ClearEventMask (SceneManager.EventMask.MASK_SKILL_ACTIVE);
				hasActiveMask = false;
			}
			break;
		case TabType.TYPE_PASSIVE:
			showPassiveMode ();
			initializePassiveMode ();
			reloadPassiveSkills ();
			refreshPassiveButtons ();
			
			if (hasPassiveMask) {
				sceneManager.ClearEventMask (SceneManager.EventMask.MASK_SKILL_PASSIVE);
				hasPassiveMask = false;
			}
			
			break;
		case TabType.TYPE_HERO:
			showHeroMode ();
			initializeHeroMode ();
			// For the hero tab, refreshRunePanel must come before reloadInvenForHero, because it
			// fills _iidToRuneSlot, which the inventory filter reads.
			refreshRunePanel ();
			reloadInvenForHero ();
			refreshButtonsForHero ();
			if (hasHeroMask) {
				this._heroTabNoti.SetActive (false);
				ShownHeroTabNoti();
				hasHeroMask = false;
			}
			break;
		}
		if (checkMasks != (hasActiveMask || hasPassiveMask || hasHeroMask))
			TopMenuController.UpdateStat ();
	}
	#endregion
	
	#region Visible
	/// <summary>
	/// Marks every object of the other two groups for hiding, then unmarks and activates the
	/// requested group. An object that appears in more than one array therefore stays visible.
	/// </summary>
	private void showVisibles(GameObject[] visibles) {
		Dictionary<GameObject, bool> dicHide = new Dictionary<GameObject, bool>();
		
		if (_activeVisibles != visibles)
			foreach(GameObject go in _activeVisibles) dicHide[go] = true;
		
		if (_passiveVisibles != visibles)
			foreach(GameObject go in _passiveVisibles) dicHide[go] = true;
		
		if (_heroVisibles != visibles)
			foreach(GameObject go in _heroVisibles) dicHide[go] = true;
		
		foreach(GameObject go in visibles) {
			dicHide[go] = false;
			if (!go.activeSelf)
				go.SetActive(true);
		}
		
		foreach(KeyValuePair<GameObject, bool> kp in dicHide) {
			if (kp.Value)
				kp.Key.SetActive(false);
		}
	}
	
	#endregion
	
	#region Components
	
	private void showActiveMode() {
		showVisibles(_activeVisibles);
		UIUtility.SetButtonEnabled (_activeTabButton, false);
		UIUtility.SetButtonEnabled (_passiveTabButton, true);
		UIUtility.SetButtonEnabled (_heroTabButton, true);
		_passiveTabDirty.SetActive (SceneManager.Instance.HasEventMask(SceneManager.EventMask.MASK_SKILL_PASSIVE));
		_heroTabNoti.SetActive (NeedHeroTabNoti ());
		
		this._anchorLeft.PositionOnScreen ();
		this._anchorRight.PositionOnScreen ();
	}

	/// <summary>
	/// The description area gets the space between the anchors minus a 20-unit margin and a
	/// 424-unit column. For anchors at -640 and 640, width is 1280, the area is 836 wide and its
	/// centre x is 438. The text is cleared and wrapped to the new width.
	/// </summary>
	private void repositionDesc(float leftPos, float rightPos) {
		float width = rightPos - leftPos;
		Vector3 desclPos = this._skillDescArea.transform.localPosition;
		Vector2 descRect = this._skillDescArea.viewableArea;
		descRect.x = width - 20f - 424f;
		desclPos.x = 20f + descRect.x / 2;
		UIListItemContainer descItem = this._skillDescArea.GetItem (0) as UIListItemContainer;
		descItem.TextObj.maxWidth = descRect.x;
		descItem.Text = string.Empty;
		this._skillDescArea.transform.localPosition = desclPos;
		this._skillDescArea.viewableArea = descRect;
		this._skillDescArea.UpdateCamera ();
	}

	/// <summary>
	/// Builds the active panels once per map lifetime: it collects and inits every group, then
	/// assigns each manager skill whose index has a panel (skills without a panel are skipped) and
	/// lays out the anchors. Scroll position, selection frames and selection are reset on every
	/// call.
	/// </summary>
	private void initializeActiveMode() {
		if (_activeSkillPanelMap == null) {
			float leftPos = this._anchorLeft.transform.localPosition.x - this._anchorLeft.screenPos.x;
			float rightPos = this._anchorRight.transform.localPosition.x - this._anchorRight.screenPos.x;

			_activeSkillPanelMap = new Dictionary<int, ActiveSkillPanel>();
			this._basicSkillGroup.Collect (this._activeSkillPanelMap);
			this._basicSkillGroup.Init(onActiveSkillPanelClick);
			
			foreach (ActiveSkillGroup skillGroup in this._activeSkillGroups) {
				skillGroup.Collect (this._activeSkillPanelMap);
				skillGroup.Init (onActiveSkillPanelClick);
			}
			
			foreach (TorchPCSkillMgr.Skill skill in TorchPCSkillMgr.Instance.GetSkillList ((TorchRaceContext.eRaceID)PridaRix.JDGameData.GetSelCharClassType (), false)) {
				ActiveSkillPanel sp;
				if (_activeSkillPanelMap.TryGetValue (skill._skillIndex, out sp)) {
					sp.Assign (skill);
				}
			}
			
			foreach (AnchoredManipulator am in this._activeAnchored) {
				am.Position ();
			}

			this.repositionDesc (leftPos, rightPos);
		}
		this._skillDescArea.ScrollListTo (0f);
		this._skillSelectFrame.gameObject.SetActive (false);
		this._upgradeSelectFrame.gameObject.SetActive (false);
		_activeSelected = null;
	}
	
	/// <summary>
	/// When dirty, it applies each saved skill to its panel and records equipped ones by group. A
	/// later equipped skill in the same group replaces an earlier one in the map. Groups are
	/// refreshed every time so labels and icons match the panels.
	/// </summary>
	private void reloadActiveSkills() {
		if(this._activeDirty) {
			this._activeDirty = false;
			this._equippedSkillPanelMap.Clear ();
			foreach (SkillInfo skillInfo in PridaRix.JDGameData.GetSelectedCharData().skills) {
				ActiveSkillPanel sp;
				if (_activeSkillPanelMap.TryGetValue ((int)skillInfo.skillIndex, out sp)) {
					sp.Apply(skillInfo);
					if (skillInfo.status == SkillStatus.SKILL_STATUS_EQUIPPED)
						this._equippedSkillPanelMap[sp.SkillGroup] = sp;
				}
			}
		}
		
		this._basicSkillGroup.Refresh ();
		foreach (ActiveSkillGroup g in this._activeSkillGroups) {
			g.Refresh ();
		}
	}
	
	/// <summary>
	/// Skill panels use _skillSelectFrame and upgrade panels use _upgradeSelectFrame. The chosen
	/// frame is moved over the clicked button before the buttons are refreshed.
	/// </summary>
	private void onActiveSkillPanelClick (SkillPanel sp) {
		_activeSelected = sp;
		if (_activeSelected == null) {
			this._skillSelectFrame.gameObject.SetActive (false);
			this._upgradeSelectFrame.gameObject.SetActive (false);
		}
		else {
			Transform selFrame;
			if (_activeSelected.UseSkillSelector) {
				selFrame = this._skillSelectFrame.transform;
				this._skillSelectFrame.gameObject.SetActive (true);
				this._upgradeSelectFrame.gameObject.SetActive (false);
			}
			else {
				selFrame = this._upgradeSelectFrame.transform;
				this._skillSelectFrame.gameObject.SetActive (false);
				this._upgradeSelectFrame.gameObject.SetActive (true);
			}
			UIUtility.MoveToTransform2D (selFrame, _activeSelected.SkillButton.transform);
		}
		this.refreshActiveButtons ();
	}

	/// <summary>
	/// The gem learn button is enabled whenever the selected panel has a gem price, even when
	/// upgradable is false. Gold learning also requires CanUpgrade. Equip needs CanEquip and not
	/// already equipped. The extra line in a button's text leaves room for its price label.
	/// </summary>
	private void refreshActiveButtons() {
		bool equip = false;
		bool learnGem = false;
		bool learnGold = false;
		bool equipped = false;
		string currDesc = string.Empty;
		TorchStringTable st = TorchStringTable.Instance;
		if (_activeSelected != null) {
			bool canUpgrade = _activeSelected.CanUpgrade;
			equip = _activeSelected.CanEquip;
			equipped = _activeSelected.Equipped;
			learnGem = _activeSelected.GemPrice > 0;
			learnGold = canUpgrade && _activeSelected.GoldPrice > 0;
			currDesc = _activeSelected.SkillDesc;
		}
		UIListItemContainer descItem = this._skillDescArea.GetItem (0) as UIListItemContainer;
		SpriteText descText = descItem.TextObj;
		descText.Text = currDesc;
		this._skillDescArea.RepositionItems ();

		UIUtility.SetButtonEnabled (_equipActiveButton, equip && !equipped);
		if (equipped)
			_equipActiveButton.Text = st.GetString ("skill_active_equipped", true);
		else
			_equipActiveButton.Text = st.GetString ("skill_active_equip", true);
		_learnGemPrice.gameObject.SetActive (learnGem);
		_learnGoldPrice.gameObject.SetActive (learnGold);
		UIUtility.SetButtonEnabled (_learnGemButton, learnGem);
		UIUtility.SetButtonEnabled (_learnGoldButton, learnGold);
		
		if (learnGem) {
			_learnGemButton.Text = st.GetString ("skill_active_learn", true) + "\n ";
			UIUtility.SetTextWithIconOnLeft (_learnGemPrice, _activeSelected.GemPrice);
		} else {
			_learnGemButton.Text = st.GetString ("skill_active_learn", true);
		}
		
		if (learnGold) {
			_learnGoldButton.Text = st.GetString ("skill_active_learn", true) + "\n ";
			UIUtility.SetTextWithIconOnLeft (_learnGoldPrice, _activeSelected.GoldPrice);
		} else {
			_learnGoldButton.Text = st.GetString ("skill_active_learn", true);
		}
	}

	/// <summary>
	/// Reselecting the current tab returns early, so the selection and scroll position are not
	/// reset.
	/// </summary>
	private void OnActiveTab() {
		if (_tabType == TabType.TYPE_ACTIVE)
			return;
		_tabType = TabType.TYPE_ACTIVE;
		refreshWithMode ();
	}
	
	private void OnPassiveTab() {
		if (_tabType == TabType.TYPE_PASSIVE)
			return;
		_tabType = TabType.TYPE_PASSIVE;
		refreshWithMode ();
	}
	
	private void OnHeroTab() {
		// The level gate is checked before the same-tab check, so a locked hero tab always shows
		// the locked-content dialog.
		if (PridaRix.JDGameData.Level < JDConfig.SKILL_HERO_OPEN_LEVEL) {
			ErrorDialog.ShowContentLocked((int)JDConfig.SKILL_HERO_OPEN_LEVEL);
			return;
		}

		if (_tabType == TabType.TYPE_HERO)
			return;
		_tabType = TabType.TYPE_HERO;
		refreshWithMode ();
	}

	/// <summary>
	/// A two-button confirm dialog. The learn button carries the gem price and returns
	/// "DIALOG_BACKGROUND_YES".
	/// </summary>
	private void showGemConfirmDialog(string skillName, int gemPrice, DialogBackground.DialogCallback callback) {
		DialogBackground db = DialogBackground.CreateClassicDialogBackground ();
		TorchStringTable strTable = TorchStringTable.Instance;
		db._TitleText.Text = strTable.GetString ("skill_learn_confirm_title", true);
		db._ContentText.Text = string.Format (strTable.GetString("skill_learn_confirm_f", true), strTable.GetString(skillName + "_name", true));
		db._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(strTable.GetString("close", true), "DIALOG_BACKGROUND_BACK", true),
			new DialogBackground.ButtonInfo(strTable.GetString("skill_active_learn", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, gemPrice.ToString())
		};
		db._Callback = callback;
		db.Apply ();
		db.Show ();
	}

	/// <summary>
	/// Gem purchases ask for confirmation first and check the gem balance only after "yes". The
	/// callback reads the current selection at confirm time, and no CanUpgrade check is made on
	/// this path.
	/// </summary>
	private void OnLearnGem() {
		switch (_tabType) {
		case TabType.TYPE_ACTIVE:
			if (_inTransaction || _activeSelected == null || _activeSelected.NextSkillLevel == 0)
				return;
			showGemConfirmDialog (_activeSelected.SkillName, _activeSelected.GemPrice,
				(DialogBackground sdb) => {
					string actionResult = sdb.Result;
					DialogBackground.DEFAULT_CALLBACK (sdb);
					if (actionResult.Equals ("DIALOG_BACKGROUND_YES")) {
						if (PridaRix.JDGameData.Gem < _activeSelected.GemPrice) {
							ErrorDialog.ShowNotEnoughGem ();
							return ;
						}
						StartCoroutine (Process_BuySkill (_activeSelected.SkillIndex, _activeSelected.NextSkillLevel, true));
					}
				});
			break;
		case TabType.TYPE_PASSIVE:
			if (_inTransaction || _passiveSelected == null || _passiveSelected.NextSkillLevel == 0)
				return;
			showGemConfirmDialog (_passiveSelected.SkillName, _passiveSelected.GemPrice,
				(DialogBackground sdb) => {
					string actionResult = sdb.Result;
					DialogBackground.DEFAULT_CALLBACK (sdb);
					if (actionResult.Equals ("DIALOG_BACKGROUND_YES")) {
						if (PridaRix.JDGameData.Gem < _passiveSelected.GemPrice) {
							ErrorDialog.ShowNotEnoughGem ();
							return ;
						}
						StartCoroutine (Process_BuySkill (_passiveSelected.SkillIndex, _passiveSelected.NextSkillLevel, true));
					}
				});
			break;
		}
	}
	
	/// <summary>
	/// Gold purchases skip confirmation. They need CanUpgrade and enough gold before the coroutine
	/// starts.
	/// </summary>
	private void OnLearnGold() {
		switch (_tabType) {
		case TabType.TYPE_ACTIVE:
			if (_inTransaction || _activeSelected == null || !_activeSelected.CanUpgrade || _activeSelected.NextSkillLevel == 0)
				return;
			if (PridaRix.JDGameData.Gold < _activeSelected.GoldPrice) {
				ErrorDialog.ShowNotEnoughGold ();
				return;
			}
			StartCoroutine(Process_BuySkill (_activeSelected.SkillIndex, _activeSelected.NextSkillLevel, false));
			break;
		case TabType.TYPE_PASSIVE:
			if (_inTransaction || _passiveSelected == null || !_passiveSelected.CanUpgrade || _passiveSelected.NextSkillLevel == 0)
				return;
			if (PridaRix.JDGameData.Gold < _passiveSelected.GoldPrice) {
				ErrorDialog.ShowNotEnoughGold ();
				return;
			}
			StartCoroutine(Process_BuySkill (_passiveSelected.SkillIndex, _passiveSelected.NextSkillLevel, false));
			break;
		}
	}

	/// <summary>
	/// Reconnect is turned off. Socket and timeout errors send the player to the character scene,
	/// while server errors only show a dialog. On success the remaining balance of the used
	/// currency is stored and the skill is learned locally. The matching tab is then marked dirty,
	/// reloaded and reselected.
	/// </summary>
	private IEnumerator Process_BuySkill(int skillIndex, int nextSkillLevel, bool isGem) {
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner (true);
		RPCContext rpc = new RPCContext ();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_BuySkillReq (rpc, (uint)skillIndex, isGem));
		TorchSpinner.Instance.ShowSpinner (false);
		_inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		BuySkillAns ans = Network.Instance.Deserialize<BuySkillAns> (rpc._ans);
		if (ans.errorCode != ErrorCode.OK) {
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		if (isGem) {
			PridaRix.JDGameData.Gem = ans.rest;
		} else {
			PridaRix.JDGameData.Gold = ans.rest;
		}
		TopMenuController.UpdateStat ();
		// If the local learn step fails, the panels are not reloaded.
		if (!PridaRix.JDGameData.LearnSkill ((uint)skillIndex, (uint)nextSkillLevel))
			yield break;

		if (SkillTable.Instance.IsPassiveSkill ((uint)skillIndex)) {
			_passiveDirty = true;
			reloadPassiveSkills ();
			// The map indexer throws KeyNotFoundException if no panel has this index. The map also
			// must already be built, which holds because the purchase starts from a panel on that
			// tab.
			_passiveSelected = this._passiveSkillPanelMap [skillIndex];
			refreshPassiveButtons ();
		} else {
			_activeDirty = true;
			reloadActiveSkills ();
			_activeSelected = this._activeSkillPanelMap[skillIndex];
			refreshActiveButtons ();

			// The auto-equip prompt appears only after the first purchase (level 1) of a non-basic
			// active skill and not while the tutorial runs.
			if (nextSkillLevel == 1 && !TutorialManager.Instance.IsRunning()
				&& !(_activeSelected is BasicSkillPanel)) {
				showAutoEquipDialog ();
			}
		}
	}

	/// <summary>
	/// The "yes" choice calls OnActiveEquip, which equips whatever is selected at that moment and
	/// only on the active tab.
	/// </summary>
	private void showAutoEquipDialog() {
		DialogBackground db = DialogBackground.CreateClassicDialogBackground ();
		TorchStringTable strTable = TorchStringTable.Instance;
		db._TitleText.Text = strTable.GetString ("skill_equip_confirm_title", true);
		db._ContentText.Text = string.Format (strTable.GetString("skill_equip_confirm_f", true), strTable.GetString(_activeSelected.SkillName + "_name", true));
		db._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(strTable.GetString("close", true), "DIALOG_BACKGROUND_BACK", true),
			new DialogBackground.ButtonInfo(strTable.GetString("skill_active_equip", true), "DIALOG_BACKGROUND_YES", true)
		};
		db._Callback = (DialogBackground sdb) => {
			string actionResult = db.Result;
			DialogBackground.DEFAULT_CALLBACK (sdb);
			if (actionResult.Equals ("DIALOG_BACKGROUND_YES")) {
				OnActiveEquip ();
			}
		};
		db.Apply ();
		db.Show ();
	}

	/// <summary>
	/// Requires the active tab, no running transaction and a selection. For basic panels the button
	/// stays disabled.
	/// </summary>
	private void OnActiveEquip() {
		if (_tabType != TabType.TYPE_ACTIVE || _inTransaction || _activeSelected == null)
			return;
		StartCoroutine (Process_EquipSkill (_activeSelected.SkillIndex, _activeSelected.SkillGroup));
	}

	/// <summary>
	/// After a reconnect the panels are refreshed and the selection is dropped before the answer is
	/// checked. On success it unequips the group's previous panel, equips the new one, records it
	/// for the group and saves the game data. The local character's skill list is then
	/// reinitialised.
	/// </summary>
	private IEnumerator Process_EquipSkill(int skillIndex, int skillGroup) {
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner (true);
		RPCContext rpc = new RPCContext ();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_EquipSkillReq (rpc, (uint)skillIndex));
		TorchSpinner.Instance.ShowSpinner (false);
		_inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		EquipSkillAns ans = Network.Instance.Deserialize<EquipSkillAns> (rpc._ans);

		if (rpc._reconnected) {
			this.reloadActiveSkills ();
			this._activeSelected = null;
		}

		if (ans.errorCode != ErrorCode.OK) {
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		// The loop runs at most once and lets each failed step leave through break.
		while (true) {
			ActiveSkillPanel asp;
			if (this._equippedSkillPanelMap.TryGetValue (skillGroup, out asp)) {
				if (!asp.Unequip ()) {
					break;
				}
				asp.Refresh ();
			}
			if (!this._activeSkillPanelMap.TryGetValue (skillIndex, out asp))
				break;
			if (!asp.Equip ()) {
				break;
			}
			asp.Refresh ();
			this._equippedSkillPanelMap [skillGroup] = asp;
			this._activeSelected = asp;
			
			PridaRix.JDGameData.SetDirty ();
			PridaRix.JDGameData.Flush ();
			// Marks the data dirty so the next reloadActiveSkills rebuilds the equipped map from
			// saved data.
			this._activeDirty = true;
			this.refreshActiveButtons ();
			break;
		}
		TorchPCLocalController localPc = ObjectManager.Instance.GetLocalPC ().GetComponent<TorchPCLocalController> ();
		localPc.InitSkillList ();
	}
	
	/// <summary>
	/// Clears the passive-tab marker because the tab is now open. This path positions the anchors
	/// recursively, unlike the active and hero paths.
	/// </summary>
	private void showPassiveMode() {
		showVisibles(_passiveVisibles);
		UIUtility.SetButtonEnabled (_activeTabButton, true);
		UIUtility.SetButtonEnabled (_passiveTabButton, false);
		UIUtility.SetButtonEnabled (_heroTabButton, true);
		_passiveTabDirty.SetActive (false);
		_heroTabNoti.SetActive (NeedHeroTabNoti ());
		this._anchorLeft.PositionOnScreenRecursively ();
		this._anchorRight.PositionOnScreenRecursively ();
	}
	
	/// <summary>
	/// Builds the passive map once and inits each panel, which also loads its level-1 data.
	/// Dictionary.Add throws on a duplicate SkillIndex. Selection frames and selection are reset on
	/// every call.
	/// </summary>
	private void initializePassiveMode() {
		if (_passiveSkillPanelMap == null) {
			float leftPos = this._anchorLeft.transform.localPosition.x - this._anchorLeft.screenPos.x;
			float rightPos = this._anchorRight.transform.localPosition.x - this._anchorRight.screenPos.x;

			_passiveSkillPanelMap = new Dictionary<int, PassiveSkillPanel>();
			
			foreach(PassiveSkillPanel ps in this._PassiveSkills) {
				ps.Init(onPassiveSkillPanelClick);
				_passiveSkillPanelMap.Add(ps.SkillIndex, ps);
			}
			
			foreach (AnchoredManipulator am in this._passiveAnchored) {
				am.Position ();
			}

			this.repositionDesc (leftPos, rightPos);
		}
		this._skillSelectFrame.gameObject.SetActive (false);
		this._upgradeSelectFrame.gameObject.SetActive (false);
		_passiveSelected = null;
	}
	
	/// <summary>
	/// Applies saved skills only when dirty, because Apply recomputes next-level data. Panels are
	/// refreshed every time.
	/// </summary>
	private void reloadPassiveSkills() {
		if(this._passiveDirty) {
			this._passiveDirty = false;
			foreach(SkillInfo skillInfo in PridaRix.JDGameData.GetSelectedCharData().skills) {
				PassiveSkillPanel sp;
				if (_passiveSkillPanelMap.TryGetValue ((int)skillInfo.skillIndex, out sp)) {
					sp.Apply(skillInfo);
				}
			}
		}
		
		foreach (PassiveSkillPanel sp in _PassiveSkills) {
			sp.Refresh ();
		}
	}

	/// <summary>
	/// Same rules as refreshActiveButtons without the equip button: gem learning depends only on a
	/// gem price, and gold learning also needs CanUpgrade.
	/// </summary>
	private void refreshPassiveButtons() {
		bool learnGem = false;
		bool learnGold = false;
		string currDesc = string.Empty;
		
		if (_passiveSelected != null) {
			bool canUpgrade = _passiveSelected.CanUpgrade;
			learnGem = _passiveSelected.GemPrice > 0;
			learnGold = canUpgrade && _passiveSelected.GoldPrice > 0;
			currDesc = _passiveSelected.SkillDesc;
		}
		UIListItemContainer descItem = this._skillDescArea.GetItem (0) as UIListItemContainer;
		SpriteText descText = descItem.TextObj;
		descText.Text = currDesc;
		this._skillDescArea.RepositionItems ();

		_learnGemPrice.gameObject.SetActive (learnGem);
		_learnGoldPrice.gameObject.SetActive (learnGold);
		UIUtility.SetButtonEnabled (_learnGemButton, learnGem);
		UIUtility.SetButtonEnabled (_learnGoldButton, learnGold);
		
		if (learnGem) {
			_learnGemButton.Text = TorchStringTable.Instance.GetString ("skill_active_learn", true) + "\n ";
			UIUtility.SetTextWithIconOnLeft (_learnGemPrice, _passiveSelected.GemPrice);
		} else {
			_learnGemButton.Text = TorchStringTable.Instance.GetString ("skill_active_learn", true);
		}
		
		if (learnGold) {
			_learnGoldButton.Text = TorchStringTable.Instance.GetString ("skill_active_learn", true) + "\n ";
			UIUtility.SetTextWithIconOnLeft (_learnGoldPrice, _passiveSelected.GoldPrice);
		} else {
			_learnGoldButton.Text = TorchStringTable.Instance.GetString ("skill_active_learn", true);
		}
	}

	/// <summary>
	/// Passive panels always use the skill selection frame.
	/// </summary>
	private void onPassiveSkillPanelClick(SkillPanel sp) {
		_passiveSelected = sp;
		if (_passiveSelected == null) {
			this._skillSelectFrame.gameObject.SetActive (false);
		}
		else {
			this._skillSelectFrame.gameObject.SetActive (true);
			UIUtility.MoveToTransform2D (this._skillSelectFrame.transform, _passiveSelected.SkillButton.transform);
		}
		refreshPassiveButtons ();
	}

	/// <summary>
	/// Lays out the inventory from the distance between the anchors: the inventory width is that
	/// width minus 384. For width 1280 that gives 896, the background at x -910 and the list
	/// centred at x -448. All rune slots are reset so refreshRunePanel starts from a blank state.
	/// </summary>
	private void showHeroMode() {
		showVisibles(_heroVisibles);
		UIUtility.SetButtonEnabled (_activeTabButton, true);
		UIUtility.SetButtonEnabled (_passiveTabButton, true);
		UIUtility.SetButtonEnabled (_heroTabButton, false);
		
		this._anchorLeft.PositionOnScreen ();
		this._anchorRight.PositionOnScreen ();
		float leftPos = this._anchorLeft.transform.localPosition.x - this._anchorLeft.screenPos.x;
		float rightPos = this._anchorRight.transform.localPosition.x - this._anchorRight.screenPos.x;
		float width = rightPos - leftPos;
		float invenWidth = width - 384f;
		Vector2 invenViewableArea = this._invenList.viewableArea;
		Vector3 localPos = this._invenBackground.localPosition;
		localPos.x = 370 - width;
		this._invenBackground.localPosition = localPos;
		localPos = this._invenList.transform.localPosition;

		invenViewableArea.x = invenWidth;
		this._invenList.viewableArea = invenViewableArea;
		localPos.x = -invenWidth / 2;
		this._invenList.transform.localPosition = localPos;
		this._invenList.UpdateCamera ();
		
		InventoryController.ResizableButton.Apply (_resizableButtons, _optionalButtons, _heroPanel.transform, invenWidth);
		
		string fmt = TorchStringTable.Instance.GetString ("skill_rune_set_f", true);
		this._heroTabSet1.Text = string.Format (fmt, 1);
		this._heroTabSet2.Text = string.Format (fmt, 2);
		foreach(RuneSlot slot in _heroRuneSlots) {
			slot.Reset ();
		}
	}
	
	private void initializeHeroMode() {
		this._skillSelectFrame.gameObject.SetActive (false);
		this._upgradeSelectFrame.gameObject.SetActive (false);
	}
	
	/// <summary>
	/// Clears the highlight through the selected cell's container and forgets the selection.
	/// </summary>
	private void clearInvenSelected() {
		if (_selectedIP != null) {
			_selectedIP.Parent.ClearSelect();
			_selectedIP = null;
		}
	}
	
	/// <summary>
	/// The count turns red when the inventory is over capacity, for example 52/50.
	/// </summary>
	private void refreshInvenSize() {
		uint size = PridaRix.JDGameData.CurRuneInvenSize;
		uint max = PridaRix.JDGameData.MaxRuneInvenSize;
		this._invenSizeValue.Text = (size > max ? TorchColorTag.Red : TorchColorTag.White) + string.Format ("{0}/{1}", size, max);
	}
	
	/// <summary>
	/// Re-sorts without rebuilding cells. It records each item's icon and the cells in their
	/// current order, clears them, sorts, then shows each item in the cell at its new position with
	/// its own icon. For A in cell 0 and B in cell 1 sorted to B, A, cell 0 shows B with B's icon.
	/// </summary>
	private void refreshSortedInven(SkillController.SortInvenType sortType) {
		Dictionary<ItemInfo, Transform> iconGoMap = new Dictionary<ItemInfo, Transform>();
		List<InvenItemListItemContainer.InvenItemInfo> spList = new List<InvenItemListItemContainer.InvenItemInfo>();
		foreach(ModifyController.InvenItemForSort invenItem in _sortedInven) {
			iconGoMap.Add (invenItem.itemInfo, invenItem.panel.Icon);
			spList.Add (invenItem.panel);
			invenItem.panel.Clear (false);
		}
		clearInvenSelected ();
		_sortInvenWithType (sortType);

		for (int invenIndex = 0; invenIndex < _sortedInven.Count; ++invenIndex) {
			ModifyController.InvenItemForSort invenItem = _sortedInven[invenIndex];
			InvenItemListItemContainer.InvenItemInfo invenPanel = spList[invenIndex];
			invenPanel.Show (invenItem.itemInfo, invenItem.itemData, iconGoMap[invenItem.itemInfo]);
			invenItem.panel = invenPanel;
		}
	}
	
	/// <summary>
	/// Orders by category ascending, then grade from high to low, then id from high to low. Within
	/// one category, grade 5 comes before grade 3.
	/// </summary>
	private static int sortGradeDesc(ModifyController.InvenItemForSort lhs, ModifyController.InvenItemForSort rhs) {
		int retval = (int)lhs.itemData.category - (int)rhs.itemData.category;
		if (retval != 0)
			return retval;
		if (lhs.itemData.grade != rhs.itemData.grade)
			return (int)rhs.itemData.grade - (int)lhs.itemData.grade;
		return (int)(rhs.itemData.id - lhs.itemData.id);
	}
	
	/// <summary>
	/// Orders by category ascending, then grade from low to high, then id from high to low.
	/// </summary>
	private static int sortGradeAsc(ModifyController.InvenItemForSort lhs, ModifyController.InvenItemForSort rhs) {
		int retval = (int)lhs.itemData.category - (int)rhs.itemData.category;
		if (retval != 0)
			return retval;
		if (lhs.itemData.grade != rhs.itemData.grade)
			return (int)lhs.itemData.grade - (int)rhs.itemData.grade;
		return (int)(rhs.itemData.id - lhs.itemData.id);
	}
	
	/// <summary>
	/// Flips the order, re-sorts the cells in place, refreshes the buttons and scrolls back to the
	/// top with nothing selected.
	/// </summary>
	private void OnButtonSort() {
		if (_sortHeroType == SortInvenType.SORT_EXP_DESC)
			_sortHeroType = SortInvenType.SORT_EXP_ASC;
		else
			_sortHeroType = SortInvenType.SORT_EXP_DESC;
		refreshSortedInven(_sortHeroType);
		this.refreshButtonsForHero();
		_invenList.SelectedItem = null;
		_invenList.ScrollToItem(0, 1f);
	}
	
	/// <summary>
	/// Besides sorting, it updates the sort button label and icon: tile 4 for descending, tile 5
	/// for ascending.
	/// </summary>
	private void _sortInvenWithType(SortInvenType sortType) {
		switch (sortType) {
		case SortInvenType.SORT_EXP_DESC:
			_sortedInven.Sort (sortGradeDesc);
			_sortInvenButton.Text = TorchStringTable.Instance.GetString ("skill_rune_sort_desc", true);
			_sortInvenIcon.TileIndex = 4;
			break;
		case SortInvenType.SORT_EXP_ASC:
			_sortedInven.Sort (sortGradeAsc);
			_sortInvenButton.Text = TorchStringTable.Instance.GetString ("skill_rune_sort_asc", true);
			_sortInvenIcon.TileIndex = 5;
			break;
		}
	}
	
	private delegate bool InvenFilter (ItemInfo itemInfo, TorchItemDef.ItemData itemData);
	/// <summary>
	/// Keeps only runes not placed in any slot of any set, which depends on refreshRunePanel having
	/// filled _iidToRuneSlot.
	/// </summary>
	private bool invenFilterHero(ItemInfo itemInfo, TorchItemDef.ItemData itemData) {
		return itemData.IsRune() && !this._iidToRuneSlot.ContainsKey (itemInfo.iid);
	}
	
	/// <summary>
	/// Rebuilds the list from the saved items that pass the filter. All current containers go back
	/// to the pool first. Each container holds two items: an even position takes a pooled or new
	/// container's Top cell, and the following odd position takes the same container's Bottom. Five
	/// runes therefore use three containers, with the last Bottom left empty.
	/// </summary>
	private void reloadInvenImpl(InvenFilter filter, SortInvenType sortType) {
		InvenItemListItemContainer container = null;
		_sortedInven.Clear ();
		_mappedInven.Clear ();
		foreach(ItemInfo itemInfo in PridaRix.JDGameData.GetSelectedCharData().items) {
			TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
			if (itemData == null)
				continue;
			if (!filter.Invoke (itemInfo, itemData))
				continue;
			
			ModifyController.InvenItemForSort invenItem = new ModifyController.InvenItemForSort (itemInfo, itemData);
			_sortedInven.Add (invenItem);
			if (itemInfo.iid > 0ul)
				_mappedInven.Add (itemInfo.iid, invenItem);
		}
		_sortInvenWithType(sortType);
		
		for (int i = 0; i < _invenList.Count; ++i) {
			InvenItemListItemContainer c = _invenList.GetItem (i) as InvenItemListItemContainer;
			c.Clear ();
			_invenItemPool.Push (c);
		}
		_invenList.ClearList (false);
		_selectedIP = null;
		int invenIndex = 0;
		foreach(ModifyController.InvenItemForSort invenItem in _sortedInven) {
			InvenItemListItemContainer.InvenItemInfo panel;
			
			if (invenIndex ++ % 2 == 0) {
				if (_invenItemPool.Count > 0) {
					container = _invenItemPool.Pop ();
					_invenList.AddItem (container);
				} else {
					// Only newly created containers get the click handler. Pooled ones already
					// have it from when they were created.
					container = _invenList.CreateItem(_invenItemPrefab) as InvenItemListItemContainer;
					container.ClickHandler += this.onInvenClick;
					container.Init (false);
				}
				panel = container.Top;
			}
			else {
				panel = container.Bottom;
			}

			invenItem.panel = panel;
			panel.Show(invenItem.itemInfo, invenItem.itemData);

			// Restores a pending selection, for example the rune just taken out of a slot, and
			// then clears the pending iid.
			if (invenItem.itemInfo.iid == _needSelectedIID) {
				_selectedIP = panel;
				this._needSelectedIID = 0;
			}
		}
		if (this._selectedIP != null) {
			_selectedIP.Selected = true;
			_invenList.ScrollToItem (_selectedIP.Parent, 1f);
		}
		this.refreshInvenSize ();
	}

	/// <summary>
	/// A first click selects the cell and refreshes the buttons. A second click on the same cell
	/// opens the info dialog. The old selection is cleared through its container only when it lies
	/// in another container.
	/// </summary>
	private void onInvenClick(InvenItemListItemContainer container, InvenItemListItemContainer.InvenItemInfo clicked) {
		if (clicked != _selectedIP) {
			if (this._selectedIP != null && this._selectedIP.Parent != container)
				_selectedIP.Parent.ClearSelect ();
			_selectedIP = clicked;
			_selectedIP.InfoLayer.SetActive(true);
			this.refreshButtonsForHero ();
		} else {
			this.onRuneInfoButton ();
		}
		_invenList.ScrollToItem (container, 0.5f);
	}
	
	/// <summary>
	/// Skips the rebuild unless a reload is pending or forced. Actions that change the rune
	/// inventory pass force.
	/// </summary>
	private void reloadInvenForHero(bool force = false) {
		if (_runeNeedReload || force) {
			this.reloadInvenImpl (new InvenFilter (this.invenFilterHero), this._sortHeroType);
			_runeNeedReload = false;
		}
	}

	private void refreshRuneMaterial() {
		this._heroRuneMaterials.Text = PridaRix.JDGameData.GetItemCount (4010000u).ToString ();
	}
	
	/// <summary>
	/// Walks the character's runes. Runes of the shown set whose slotNo fits set slot slotNo-1
	/// (slot 1 is index 0). A locked slot offers gem unlock when its minimum level is above the
	/// character level and gold unlock otherwise. An opened slot without a rune is blank, and one
	/// with a rune is occupied and counted per item setId. Runes in other sets are only recorded as
	/// placed.
	/// </summary>
	private void refreshRunePanel() {
		JDSaveData.PerCharData pcData = PridaRix.JDGameData.GetSelectedCharData ();
		uint level = PridaRix.JDGameData.Level;
		TorchStringTable stringTable = TorchStringTable.Instance;
		string levelFmt = stringTable.GetString("level_f", true);
		
		Dictionary<uint, int> pieceMap = new Dictionary<uint, int>();
		this._runeSetHasBlank = false;
		this._iidToRuneSlot.Clear ();
		
		this.refreshRuneMaterial ();
		foreach(RuneInfo info in pcData.runes) {
			if (this._runeSetIndex == info.setNo && info.slotNo <= this._heroRuneSlots.Length) {
				RuneSlot rs = this._heroRuneSlots[info.slotNo-1];
				if (info.slotStatus == RuneInfo.SlotStatus.SLOT_STATUS_LOCKED) {
					if (info.minLevel > level) {
						rs.CanOpenWithGem(info, string.Format(levelFmt, info.minLevel));
					} else {
						rs.CanOpenWithGold(info);
					}
					rs.SlotButton.SetStateInfo (_heroRuneSlotBlank);
				} else if (info.runeIid == 0ul) {
					this._runeSetHasBlank = true;
					rs.Open (info);
					rs.SlotButton.SetStateInfo (_heroRuneSlotBlank);
				} else {
					ItemInfo ii = PridaRix.JDGameData.GetSelCharItem (info.runeIid);
					rs.Occupied (info);
					rs.SlotButton.SetStateInfo (_heroRuneSlotOccupied);
					// Dictionary.Add throws if the same rune iid appears in two slots.
					_iidToRuneSlot.Add (info.runeIid, rs);
					
					if (ii != null) {
						TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(ii.itemType);
						if (itemData != null && itemData.setId > 0) {
							if (pieceMap.ContainsKey(itemData.setId))
								pieceMap[itemData.setId] ++;
							else
								pieceMap.Add(itemData.setId, 1);
						}
					}
				}
			} else if (info.runeIid > 0ul) {
				_iidToRuneSlot.Add(info.runeIid, null);
			}
		}
		
		UIListItemContainer statItem = this._heroStatArea.GetItem (0) as UIListItemContainer;
		// Set bonuses are listed only for sets with at least two placed pieces. With 3 pieces of a
		// set whose options need 2 and 4, the "[2/4]" line uses the active colour and "[4/4]" the
		// inactive colour, under a title such as "(3/4)".
		if (pieceMap.Count > 0) {
			StringBuilder sb = new StringBuilder();
			bool firstText = true;
			foreach(KeyValuePair<uint, int> kp in pieceMap) {
				SetItemInfo sii = PridaRix.JDGameData.GetSetItemInfo(kp.Key);
				int pieceCount = kp.Value;
				if (sii == null || pieceCount <= 1)
					continue;
				int maxPieceCount = (int)sii.maxPieceCount;
				if (!firstText)
					sb.AppendLine();
				sb.AppendLine(string.Format("[{0}]{1}: {2}({3}/{4})[#]", TorchColorTag.ToColorCode(this._heroStatTitleColor)
					, stringTable.GetString("set_item", true), stringTable.GetString(string.Format("set_name_{0}",kp.Key), true)
					, pieceCount, sii.maxPieceCount));
				string op, val;
				for (int i=0; i<sii.options.Count; ++i) {
					ItemOption opt = sii.options[i];
					uint reqPieceCount = sii.optionsPiece[i];
					TorchItemDef.ItemData.OptionString((TorchItemDef.ItemData.OptionName)opt.index, opt.val, out op, out val);
					sb.AppendLine(string.Format("[{0}]  {1} {2} {3}[#]", TorchColorTag.ToColorCode(pieceCount >= reqPieceCount ? this._heroStatActiveColor : this._heroStatInactiveColor)
						, string.Format("[{0}/{1}]", reqPieceCount, maxPieceCount), op, val));
				}
				firstText = false;
			}
			statItem.Text = sb.ToString();
		} else {
			statItem.Text = string.Empty;
		}
		this._heroStatArea.UpdateCamera ();
		this.refreshRuneSetCheck ();
	}
	
	/// <summary>
	/// A set tab is disabled while it is the shown set. Its check mark follows the server's active
	/// set. The activate button is disabled when the shown set is already active.
	/// </summary>
	private void refreshRuneSetCheck() {
		uint rsn = PridaRix.JDGameData.RuneSetNo;
		TorchStringTable strTable = TorchStringTable.Instance;
		
		UIUtility.SetButtonEnabled (this._heroTabSet1, this._runeSetIndex != 1);
		this._heroTabSet1Checked.SetActive (rsn == 1);
		UIUtility.SetButtonEnabled (this._heroTabSet2, this._runeSetIndex != 2);
		this._heroTabSet2Checked.SetActive (rsn == 2);
		
		if (this._runeSetIndex  == rsn) {
			string activatedFmt = strTable.GetString("skill_rune_activated_set_f", true);
			UIUtility.SetButtonEnabled (this._heroCheckButton, false);
			this._heroCheckIcon.TileIndex = 1;
			this._heroCheckButton.Text = string.Format(activatedFmt, this._runeSetIndex);
		} else {
			string activateFmt = strTable.GetString("skill_rune_activate_set_f", true);
			UIUtility.SetButtonEnabled (this._heroCheckButton, true);
			this._heroCheckIcon.TileIndex = 0;
			this._heroCheckButton.Text = string.Format(activateFmt, this._runeSetIndex);
		}

		this._heroTabSet1Checked.SetActive (rsn == 1);
		this._heroTabSet2Checked.SetActive (rsn == 2);
	}
	
	/// <summary>
	/// With a rune selected and a blank slot present, the loop leaves exactly one target: the first
	/// slot, in array order, that is open or already a target. Any later target is demoted. Break
	/// shows the material yield for the rune's grade, and combine is allowed only below ANCIENT
	/// grade. Without a selection, the first target found is demoted.
	/// </summary>
	private void refreshButtonsForHero() {
		if (this._selectedIP != null) {
			if (this._runeSetHasBlank) {
				bool e = false;
				foreach(RuneSlot rs in _heroRuneSlots) {
					if (rs._state == RuneSlot.State.STATE_OPEN_TARGET) {
						if (e) {
							rs.OpenTarget(false);
						} else {
							e = true;
						}
					}
					if (!e && rs._state == RuneSlot.State.STATE_OPEN) {
						rs.OpenTarget(true);
						e = true;
					}
				}
			}
			UIUtility.SetButtonEnabled (this._equipRuneButton, this._runeSetHasBlank);
			
			UIUtility.SetButtonEnabled (this._breakRuneButton, true);
			this._breakRuneButton.Text = TorchStringTable.Instance.GetString ("inven_break", true) + "\n ";
			this._breakPriceValue.gameObject.SetActive (true);
			UIUtility.SetTextWithIconOnLeft (this._breakPriceValue, RuneTable.GetBreakRuneResultMaterialCount ((int)this._selectedIP.ItemData.grade));
			
			UIUtility.SetButtonEnabled (this._combineRuneButton,
			                            this._selectedIP.ItemData.grade
			                            < TorchItemDef.ItemData.Grade.ANCIENT);
			UIUtility.SetButtonEnabled (this._infoButton, true);
		} else {
			if (this._runeSetHasBlank) {
				foreach(RuneSlot rs in _heroRuneSlots) {
					if (rs._state == RuneSlot.State.STATE_OPEN_TARGET) {
						rs.OpenTarget(false);
						break;
					}
				}
			}
			UIUtility.SetButtonEnabled (this._equipRuneButton, false);
			
			UIUtility.SetButtonEnabled (this._breakRuneButton, false);
			this._breakRuneButton.Text = TorchStringTable.Instance.GetString ("inven_break", true);
			this._breakPriceValue.gameObject.SetActive (false);
			
			UIUtility.SetButtonEnabled (this._combineRuneButton, false);
			UIUtility.SetButtonEnabled (this._infoButton, false);
		}
	}
	
	/// <summary>
	/// Switching the shown set rebuilds the slots and set text, then reselects a target slot for
	/// the new set.
	/// </summary>
	private void onRuneSetTab1() {
		if (this._runeSetIndex == 1)
			return;
		this._runeSetIndex = 1;
		this.refreshRunePanel ();
		this.refreshButtonsForHero ();
	}
	
	private void onRuneSetTab2() {
		if (this._runeSetIndex == 2)
			return;
		this._runeSetIndex = 2;
		this.refreshRunePanel ();
		this.refreshButtonsForHero ();
	}
	
	/// <summary>
	/// Ignored while an RPC is running or either slot dialog is open. Open slots do nothing, and
	/// occupied ones ask to unequip.
	/// </summary>
	private void runeSlotButtonImpl(int index) {
		if (this._inTransaction || this._tempDB != null || this._unequipDialogContent.DB != null)
			return;
		RuneSlot slot = this._heroRuneSlots [index];
		switch (slot._state) {
		case RuneSlot.State.STATE_LOCKED_GEM:
			this.showSlotOpenDialog (slot._info, false);
			break;
		case RuneSlot.State.STATE_LOCKED_GOLD:
			this.showSlotOpenDialog (slot._info, true);
			break;
		case RuneSlot.State.STATE_OPEN:
			// no action
			break;
		case RuneSlot.State.STATE_OCCUPIED:
			this.showUnequipRuneDialog(slot._info);
			break;
		}
	}
	
	/// <summary>
	/// The gold variant offers a gold button returning "NO" and a gem button returning "YES". The
	/// gem-only variant offers only the gem button. With too little currency, the dialog stays open
	/// and _tempDB stays set. Every other path clears _tempDB before closing.
	/// </summary>
	private void showSlotOpenDialog(RuneInfo info, bool openGold) {
		TorchStringTable st = TorchStringTable.Instance;
		this._tempDB = DialogBackground.CreateClassicDialogBackground ();
		this._tempDB._TitleText.Text = st.GetString ("skill_rune_unlock_gold", true);
		this._tempDB._ContentText.Text = st.GetString ("skill_rune_open", true);
		
		if (openGold)
			this._tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(st.GetString("close", true), "DIALOG_BACKGROUND_BACK", true),
				new DialogBackground.ButtonInfo(st.GetString("skill_rune_unlock_gold", true), "DIALOG_BACKGROUND_NO", true, 0f, DialogBackground.InfoIconType.TYPE_GOLD, info.unlockGoldCost.ToString ()),
				new DialogBackground.ButtonInfo(st.GetString("skill_rune_unlock_gold", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, info.unlockGemCost.ToString ())
			};
		else
			this._tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(st.GetString("close", true), "DIALOG_BACKGROUND_BACK", true),
				new DialogBackground.ButtonInfo(st.GetString("skill_rune_unlock_gem", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GEM, info.unlockGemCost.ToString ())
			};
		this._tempDB._Callback = delegate (DialogBackground sdb) {
			string actionResult = sdb.Result;
			if (actionResult.Equals ("DIALOG_BACKGROUND_YES")) {
				if (PridaRix.JDGameData.Gem < info.unlockGemCost) {
					ErrorDialog.ShowNotEnoughGem ();
					return;
				}
				_tempDB = null;
				DialogBackground.DEFAULT_CALLBACK (sdb);
				StartCoroutine (this.processUnlockRuneSlot(info.setNo, info.slotNo, true));
			} else if (actionResult.Equals ("DIALOG_BACKGROUND_NO")) {
				if (PridaRix.JDGameData.Gold < info.unlockGoldCost) {
					ErrorDialog.ShowNotEnoughGold ();
					return;
				}
				_tempDB = null;
				DialogBackground.DEFAULT_CALLBACK (sdb);
				StartCoroutine (this.processUnlockRuneSlot(info.setNo, info.slotNo, false));
			} else {
				_tempDB = null;
				DialogBackground.DEFAULT_CALLBACK (sdb);
			}
			
		};
		this._tempDB.Apply ();
		this._tempDB.Show ();
	}
	
	/// <summary>
	/// Asks to unequip for a gold fee that depends on the rune's grade. With too little gold, the
	/// dialog stays open. Otherwise it closes and the unequip RPC starts with the slot's set, slot
	/// and iid.
	/// </summary>
	private void showUnequipRuneDialog(RuneInfo info) {
		TorchStringTable st = TorchStringTable.Instance;
		ItemInfo ii = PridaRix.JDGameData.GetSelCharItem (info.runeIid);
		if (ii == null)
			return;
		TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(ii.itemType);
		if (itemData == null)
			return;

		this._unequipDialogContentText.Text = string.Format (st.GetString ("skill_rune_unequip_f", true), TorchColorTag.PrefixedColoredItemName (itemData, ii));

		InventoryController.ClearPrevIcon(this._unequipDialogIconPlaceholder);
		GameObject go = InventoryController.CreateAndPlaceInvenIcon (this._unequipDialogIconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
		if (go != null)
			this._unequipDialogIconGrade.TileIndex = (int)itemData.grade;

		uint unequipPrice = RuneTable.GetUnequipRuneGold ((int)itemData.grade);
		this._unequipDialogContent.Show (new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(st.GetString("close", true), "DIALOG_BACKGROUND_BACK", true),
			new DialogBackground.ButtonInfo(st.GetString("skill_rune_unequip_title", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_GOLD, unequipPrice.ToString())
		}, delegate(DialogBackground db) {
			string dbr = db.Result;
			if (dbr.Equals("DIALOG_BACKGROUND_YES")) {
				if (PridaRix.JDGameData.Gold < unequipPrice) {
					ErrorDialog.ShowNotEnoughGold ();
					return;
				}
				this._unequipDialogContent.Hide ();
				this.StartCoroutine(this.processRuneUnequip(info.setNo, info.slotNo, info.runeIid));
			} else {
				this._unequipDialogContent.Hide ();
			}
		});
	}
	
	/// <summary>
	/// The four slot buttons map to _heroRuneSlots indices 0 to 3.
	/// </summary>
	private void onRuneSlotButton1() {
		runeSlotButtonImpl (0);
	}
	
	private void onRuneSlotButton2() {
		runeSlotButtonImpl (1);
	}
	
	private void onRuneSlotButton3() {
		runeSlotButtonImpl (2);
	}
	
	private void onRuneSlotButton4() {
		runeSlotButtonImpl (3);
	}
	
	/// <summary>
	/// Activates the shown set only when it differs from the active one and no RPC is running.
	/// </summary>
	private void onRuneCheckActivate() {
		if (PridaRix.JDGameData.RuneSetNo != this._runeSetIndex && !this._inTransaction) {
			this.StartCoroutine(this.processChangeRuneSet(this._runeSetIndex));
		}
	}
	
	private void onRuneShopButton() {
		RuneShopDialogController.ShowRuneShop ();
	}
	
	private void onRuneInfoButton() {
		if (this._selectedIP != null) {
			ItemInfo itemInfo = this._selectedIP.ItemInfo;
			TorchItemDef.ItemData itemData = this._selectedIP.ItemData;
			ItemDetailDialogController.ShowDetailForModify (itemInfo, itemData);
		}
	}
	
	private void onRuneCombineButton() {
		if (!_inTransaction && this._selectedIP != null)
			this.StartCoroutine (this.processCombineInfo (this._selectedIP.ItemInfo));
	}
	
	/// <summary>
	/// Equips the selected rune into the slot that refreshButtonsForHero marked as the target. If
	/// no slot is a target, nothing happens.
	/// </summary>
	private void onRuneEquipButton() {
		if (_inTransaction || this._tempDB != null || !_runeSetHasBlank || this._selectedIP == null)
			return;
		foreach (RuneSlot rs in this._heroRuneSlots) {
			if (rs._state == RuneSlot.State.STATE_OPEN_TARGET) {
				RuneInfo info = rs._info;
				StartCoroutine (processRuneEquip (info.setNo, info.slotNo, _selectedIP.ItemInfo.iid));
				break;
			}
		}
	}
	
	/// <summary>
	/// Tile 1 means the "don't ask again today" box is ticked, and tile 0 means it is not.
	/// </summary>
	private void onBreakDialogDailyCheckButton() {
		this._breakDialogDailyCheck.TileIndex = this._breakDialogDailyCheck.TileIndex == 1 ? 0 : 1;
	}
	
	/// <summary>
	/// When the daily flag is already set, the rune is broken without a dialog. Otherwise a confirm
	/// dialog shows the material yield, and confirming with the box ticked sets the daily flag. The
	/// rune is captured when the button is clicked.
	/// </summary>
	private void onRuneBreakButton() {
		if (_inTransaction || _selectedIP == null)
			return;
		ItemInfo ii = _selectedIP.ItemInfo;
		if (UIUtility.GetDailyChecked ("skill_break_check")) {
			StartCoroutine(processRuneBreak(ii.iid));
		} else {
			TorchStringTable st = TorchStringTable.Instance;
			TorchItemDef.ItemData itemData = _selectedIP.ItemData;
			_breakDialogContentText.Text = string.Format (st.GetString ("skill_rune_break_f", true), TorchColorTag.PrefixedColoredItemName (itemData, ii));
			this._breakDialogDailyCheck.TileIndex = 0;

			GameObject go = InventoryController.CreateAndPlaceInvenIcon (_breakDialogIconPlaceHolder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
			if (go != null)
				this._breakDialogIconGrade.TileIndex = (int)itemData.grade;

			this._breakDialogContent.Show (new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(st.GetString("cancel", true), "DIALOG_BACKGROUND_BACK", true),
				new DialogBackground.ButtonInfo(st.GetString("inven_break", true), "DIALOG_BACKGROUND_YES", true, 0f, DialogBackground.InfoIconType.TYPE_MATERIAL, RuneTable.GetBreakRuneResultMaterialCount ((int)itemData.grade).ToString ())
			}, delegate(DialogBackground db) {
				_breakDialogContent.Hide ();
				InventoryController.ClearPrevIcon (this._breakDialogIconPlaceHolder);
				if (db.Result.Equals("DIALOG_BACKGROUND_YES")) {
					if (_breakDialogDailyCheck.TileIndex == 1) {
						UIUtility.MakeDailyChecked ("skill_break_check", true);
					}
					StartCoroutine(processRuneBreak(ii.iid));
				}
			});
		}
	}
	
	/// <summary>
	/// On success, stores the new active set and the server's set-item infos, recalculates stats
	/// and refreshes the slots and check button.
	/// </summary>
	private IEnumerator processChangeRuneSet(uint setNo) {
		this._inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_ChangeRuneSetReq(rpc, setNo));
		TorchSpinner.Instance.ShowSpinner(false);
		this._inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		ChangeRuneSetAns ans = Network.Instance.Deserialize<ChangeRuneSetAns>(rpc._ans);
		
		if (ans.errorCode != (uint)ErrorCode.OK) {
			ErrorDialog.ShowCommonError((ErrorCode)ans.errorCode);
			yield break;
		}
		
		PridaRix.JDGameData.RuneSetNo = setNo;
		foreach (SetItemInfo sii in ans.setItemInfos)
			PridaRix.JDGameData.SetSetItemInfo (sii);
		
		PridaRix.JDGameData.RecalculateAllStats ();
		this.refreshRunePanel ();
		this.refreshRuneSetCheck ();
	}
	
	/// <summary>
	/// Stores the balance of whichever currency the server reports as used and marks the matching
	/// local slot as opened, then rebuilds the slots and buttons.
	/// </summary>
	private IEnumerator processUnlockRuneSlot(uint setNo, uint slotNo, bool useGem) {
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_UnlockRuneSlotReq(rpc, setNo, slotNo, useGem));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		UnlockRuneSlotAns ans = Network.Instance.Deserialize<UnlockRuneSlotAns>(rpc._ans);
		
		if (ans.errorCode != (uint)ErrorCode.OK) {
			ErrorDialog.ShowCommonError((ErrorCode)ans.errorCode);
			yield break;
		}
		if (ans.useGem) {
			PridaRix.JDGameData.Gem = ans.restGem;
		} else {
			PridaRix.JDGameData.Gold = ans.restGold;
		}
		
		foreach (RuneInfo info in PridaRix.JDGameData.GetSelectedCharData().runes) {
			if (info.setNo == setNo && info.slotNo == slotNo) {
				info.slotStatus = RuneInfo.SlotStatus.SLOT_STATUS_OPENED;
				break;
			}
		}
		TopMenuController.UpdateStat ();
		refreshRunePanel ();
		refreshButtonsForHero ();
	}

	/// <summary>
	/// Updates the local rune placement, set info and stats. The slots are refreshed before the
	/// forced inventory reload, so the filter already excludes the newly placed rune.
	/// </summary>
	private IEnumerator processRuneEquip(uint setNo, uint slotNo, ulong iid) {
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_EquipRuneReq(rpc, setNo, slotNo, iid));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		EquipRuneAns ans = Network.Instance.Deserialize<EquipRuneAns>(rpc._ans);
		
		if (ans.errorCode != (uint)ErrorCode.OK) {
			ErrorDialog.ShowCommonError((ErrorCode)ans.errorCode);
			yield break;
		}
		
		PridaRix.JDGameData.EquipRune(setNo, slotNo, iid);
		PridaRix.JDGameData.SetSetItemInfo(ans.setItemInfo);
		PridaRix.JDGameData.RecalculateAllStats();

		refreshRunePanel ();
		this.reloadInvenForHero (true);
		refreshButtonsForHero ();
	}

	/// <summary>
	/// Stores the remaining gold, removes the rune locally and recalculates stats. _needSelectedIID
	/// makes the forced reload select the rune that was taken out.
	/// </summary>
	private IEnumerator processRuneUnequip(uint setNo, uint slotNo, ulong iid) {
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_UnequipRuneReq(rpc, setNo, slotNo));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		UnequipRuneAns ans = Network.Instance.Deserialize<UnequipRuneAns>(rpc._ans);
		
		if (ans.errorCode != (uint)ErrorCode.OK) {
			ErrorDialog.ShowCommonError((ErrorCode)ans.errorCode);
			yield break;
		}
		PridaRix.JDGameData.Gold = ans.restGold;
		TopMenuController.UpdateStat ();

		PridaRix.JDGameData.UnequipRune(setNo, slotNo);
		PridaRix.JDGameData.SetSetItemInfo(ans.setItemInfo);
		PridaRix.JDGameData.RecalculateAllStats();
		refreshRunePanel ();
		_needSelectedIID = iid;
		this.reloadInvenForHero (true);
		refreshButtonsForHero ();
	}

	/// <summary>
	/// Adds the server's result item, removes the broken rune, then reloads the inventory and
	/// updates the material count.
	/// </summary>
	private IEnumerator processRuneBreak(ulong iid) {
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_BreakRuneReq(rpc, iid));
		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction = false;
		
		switch(rpc._errorCode) {
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		BreakRuneAns ans = Network.Instance.Deserialize<BreakRuneAns>(rpc._ans);
		
		if (ans.errorCode != (uint)ErrorCode.OK) {
			ErrorDialog.ShowCommonError((ErrorCode)ans.errorCode);
			yield break;
		}

		PridaRix.JDGameData.AddSelCharItem (ans.resultItem);
		PridaRix.JDGameData.RemoveSelCharItem (iid);

		this.reloadInvenForHero (true);
		refreshButtonsForHero ();
		refreshRuneMaterial ();
		TopMenuController.UpdateStat ();
	}
	
	/// <summary>
	/// Also treats a user error code on a successful transport as a failure. After a reconnect it
	/// reloads the inventory and looks the rune up again, stopping if it is gone. Then it opens the
	/// combine view with the server's answer.
	/// </summary>
	private IEnumerator processCombineInfo(ItemInfo itemInfo) {
		this._inTransaction = true;
		TorchSpinner.Instance.ShowSpinner (true);
		RPCContext rpc = new RPCContext ();
		rpc.AutoReconnect = false;
		yield return this.StartCoroutine (Network.Instance.RPC_FusionRuneInfoReq (rpc, itemInfo.iid));
		TorchSpinner.Instance.ShowSpinner (false);
		this._inTransaction = false;
		
		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0) {
				// User Error
				ErrorDialog.ShowCommonError ((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError (ErrorCode.RECV_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
		
		FusionRuneInfoAns ans = Network.Instance.Deserialize<FusionRuneInfoAns> (rpc._ans);
		
		if (rpc._reconnected) {
			reloadInvenForHero (true);
			itemInfo = PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
			if (itemInfo == null)
				yield break;
		}
		
		if (ans.errorCode != (uint)ErrorCode.OK) {
			ErrorDialog.ShowCommonError (ans.errorCode);
			yield break;
		}
		
		CombineController.ShowCombine (itemInfo.iid, ans);
	}
	
	/// <summary>
	/// True only when the top bottom-menu content has a SkillController component.
	/// </summary>
	public static bool IsTopContent() {
		BottomMenuController bmc = TopMenuController.GetTopContent ();
		if (bmc != null)
			return bmc.gameObject.GetComponent<SkillController>() != null;
		return false;
	}

	/// <summary>
	/// Static entry for other screens. It does nothing if no SkillController is found on the UI
	/// stack.
	/// </summary>
	public static void MakeRuneReloaded(ulong needSelectIID) {
		SkillController instance = getCtrl ();
		if (instance != null)
			instance.makeRuneReloaded (needSelectIID);
	}

	/// <summary>
	/// Finds the controller through the "UISTACK_SKILL" tag on the UI stack. It returns null when
	/// the stack manager or the tagged object is missing.
	/// </summary>
	private static SkillController getCtrl() {
		UIStackManager stackMgr = UIStackManager.Instance;
		if (stackMgr != null) {
			GameObject stackTop = stackMgr.ObjectByTag("UISTACK_SKILL");
			if (stackTop != null) {
				return stackTop.GetComponent<SkillController> ();
			}
		}
		return null;
	}
	
	public static void RefreshInvenSize() {
		SkillController instance = getCtrl ();
		if (instance != null)
			instance.refreshInvenSize();
	}
	
	public static void UpdateStat() {
		SkillController instance = getCtrl ();
		if (instance != null)
			instance.updateStat();
	}
	
	/// <summary>
	/// The notice is due once the character reaches the hero-tab level and the seen flag has not
	/// been saved yet.
	/// </summary>
	public static bool NeedHeroTabNoti() {
		return ((long)PridaRix.JDGameData.Level >= JDConfig.SKILL_HERO_OPEN_LEVEL) && !CustomPlayerPrefs.GetBool (SHOWN_HERO_TAB_OPEN, false);
	}
	
	public static void ShownHeroTabNoti() {
		CustomPlayerPrefs.SetBool (SHOWN_HERO_TAB_OPEN, true);
		CustomPlayerPrefs.Flush ();
	}


	private void updateStat() {
		this.refreshRuneMaterial ();
	}

	private void setTransformY(float y) {
		foreach (GameObject animRoot in _animRoots) {
			Vector3 pos = animRoot.transform.localPosition;
			pos.y = y;
			animRoot.transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Puts every animated root back at y 0.
	/// </summary>
	private void initAnimation() {
		setTransformY (0f);
	}
	
	/// <summary>
	/// Holds the roots at y -684 for 0.2 s, eases them up to 0 over 0.15 s, then punches around 0
	/// with amplitude 60 until 1.2 s. Each frame advances at most 1/30 s, so a 0.1 s frame adds
	/// only about 0.033 and no phase is skipped. Input stays locked throughout.
	/// </summary>
	private IEnumerator processShowAnimation() {
		UIManager.instance.LockInput ();
		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator (EZAnimation.EASING_TYPE.QuadraticOut);
		EZAnimation.Interpolator punchAnimInterp = EZAnimation.GetInterpolator (EZAnimation.EASING_TYPE.Punch);

		float accumTime = 0;
		
		while (accumTime < 1.2f) {
			if (accumTime < 0.2f) {
				setTransformY (-684f);
			} else if (accumTime < 0.35f) {
				setTransformY (posAnimInterp(accumTime - 0.2f, -684f, 684f, 0.15f));
			} else {
				setTransformY (punchAnimInterp(accumTime - 0.35f, 0f, 60f, 0.85f));
			}
			
			yield return null;
			
			accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
		}

		initAnimation ();
		TopMenuController.OnBottomMenuAnimationDone ();
		SceneManager.PlaceLocalPCForUI(null, false);
		UIManager.instance.UnlockInput ();
	}
	
	/// <summary>
	/// Eases the roots from 0 down to -684 over 0.15 s with the same per-frame cap, then
	/// deactivates the screen.
	/// </summary>
	private IEnumerator processHideAnimation() {
		UIManager.instance.LockInput ();
		
		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator (EZAnimation.EASING_TYPE.QuadraticIn);
		float accumTime = 0;
		
		while (accumTime < 0.15f) {
			setTransformY (posAnimInterp(accumTime, 0f, -684f, 0.15f));
			yield return null;
			accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
		}
		
		UIManager.instance.UnlockInput ();
		
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Reloads right away only when this screen is on top and showing the hero tab. Otherwise it
	/// flags a reload for the next hero refresh. A non-zero iid is kept for selection either way.
	/// </summary>
	private void makeRuneReloaded(ulong needSelectIID) {
		if (needSelectIID > 0ul)
			_needSelectedIID = needSelectIID;
		if (IsTopContent () && this._tabType == TabType.TYPE_HERO) {
			reloadInvenForHero (true);
			refreshButtonsForHero ();
		} else {
			this._runeNeedReload = true;
		}
	}
	#endregion
}
