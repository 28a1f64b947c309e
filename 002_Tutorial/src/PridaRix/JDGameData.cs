/*
 * Holds the client's static game state in two layers. Device settings and launch metadata are read
 * from and written to CustomPlayerPrefs keys. An in-memory save object holds the character list,
 * one of which is the selected character. Most per-character members act on the character chosen
 * by SelectChar or SelectChar_Intro, and many expect one to be selected. Changes to items, skills,
 * equipment, level or stage set the shared _dirty flag. Changes that affect stats call
 * RecalculateAllStats, which rebuilds CharStat and pushes max HP and MP to the local player
 * controller. GetInstallId detects a fresh install, wipes prefs and seeds the save data.
 */
using System;
using System.Collections.Generic;
using obritia;
using obritia.Common;
using obritia.Game;
using UnityEngine;
using TorchItemDef;

namespace PridaRix
{
	public class JDGameData
	{
		/// <summary>
		/// Stored as an int under the "tutorial" pref key; AdvanceTutorial steps through these
		/// values in declaration order by adding one.
		/// </summary>
		public enum TutorialPhase
		{
			e_CharCreate	= 0,
			e_SinglePlay	= 1,
			e_Complete		= 2,
		}

		/// <summary>
		/// Cached install id, valid only when exactly 32 characters long; GetInstallId reloads it
		/// from prefs or generates a new one otherwise.
		/// </summary>
		public static string _install_id;

		/// <summary>
		/// These three flags live only in memory, so they start false on every launch and are not
		/// persisted.
		/// </summary>
		private static bool _logoPlayed = false;
		private static bool _titlePlayed = false;
		private static bool _googlePlayed = false;

		/// <summary>
		/// When true, ServerUrl reads and writes _submissionServerUrl in memory instead of the
		/// "server_url" pref, so that URL does not survive a restart.
		/// </summary>
		public static bool Submission = false;
		private static string _submissionServerUrl = string.Empty;

		public static bool LogoPlayed
		{
			get { return _logoPlayed; }
			set { _logoPlayed = value;}
		}

		public static bool TitlePlayed
		{
			get { return _titlePlayed; }
			set { _titlePlayed = value; }
		}

		public static bool GooglePlayed
		{
			get { return _googlePlayed; }
			set { _googlePlayed = value; }
		}

		/// <summary>
		/// Set to true only by GetInstallId when it generates a new id; until then IsExistingUser
		/// reports true.
		/// </summary>
		public static bool _newUser = false;
		public static bool IsExistingUser
		{
			get { return (false == _newUser); }
		}

		public static int PatchVer
		{
			get { return CustomPlayerPrefs.GetInt("patch_ver", 0); }
			set { CustomPlayerPrefs.SetInt("patch_ver", value); }
		}
		public static int Settings_Lang
		{
			get { return CustomPlayerPrefs.GetInt("lang", 0); }
			set { CustomPlayerPrefs.SetInt("lang", value); }
		}

		public static bool IntroPlayed
		{
			get { return CustomPlayerPrefs.GetBool("intro", false); }

			set { CustomPlayerPrefs.SetBool("intro", value); }
		}

		/// <summary>
		/// Defaults to true when the key is absent, unlike IntroPlayed, which defaults to false.
		/// </summary>
		public static bool AvatarIntro
		{
			get { return CustomPlayerPrefs.GetBool("avatar_intro", true); }

			set { CustomPlayerPrefs.SetBool("avatar_intro", value); }
		}

		//	배경음 설정
		public static AudioManager.VolumeType Settings_BgSound
		{
			get
			{
				// A missing key yields 3; any stored value outside 0..3 is treated as invalid,
				// e.g. a stored 7 returns TYPE_50P instead of being cast.
				int volType = CustomPlayerPrefs.GetInt("bg_sound", 3);
				if(volType >= 0 && volType <= 3)
				{
					return (AudioManager.VolumeType)volType;
				}
				return AudioManager.VolumeType.TYPE_50P;
			}
			set { CustomPlayerPrefs.SetInt("bg_sound", (int)value); }
		}
		//	효과음 설정
		public static AudioManager.VolumeType Settings_EffectSound
		{
			get
			{
				// Same range guard as the background volume: values outside 0..3 fall back to
				// TYPE_50P.
				int effectSound = CustomPlayerPrefs.GetInt("effect_sound", 3);
				if(effectSound >= 0 && effectSound <= 3)
				{
					return (AudioManager.VolumeType)effectSound;
				}
				return AudioManager.VolumeType.TYPE_50P;
			}
			set { CustomPlayerPrefs.SetInt("effect_sound", (int)value); }
		}

		public static bool Settings_PushNoti
		{
			get { return CustomPlayerPrefs.GetBool("push_noti", true); }
			set { CustomPlayerPrefs.SetBool("push_noti", value); }
		}

		public static bool Settings_PushLocal
		{
			get { return CustomPlayerPrefs.GetBool("push_local", true); }
			set { CustomPlayerPrefs.SetBool("push_local", value); }
		}

		public static bool Settings_PushRemote
		{
			get { return CustomPlayerPrefs.GetBool("push_remote", true); }
			set { CustomPlayerPrefs.SetBool("push_remote", value); }
		}

		//	이브닝 푸시 
		public static bool Settings_PushNight
		{
			get {
				// For any language other than Korean the getter reports true regardless of the
				// stored value; the setter still writes it, so the choice only takes effect while
				// the language is Korean, where the default is false.
				if (TorchStringTable.Instance.GetLangId() != Lang.KOREAN)
					return true;
				return CustomPlayerPrefs.GetBool("push_night", false); 
			}
			set { CustomPlayerPrefs.SetBool("push_night", value); }
		}

		public static string ServerUrl
		{
			get {
				if( Submission )
				{
					return _submissionServerUrl;
				}
				else
				{
					// An empty string is returned when no server URL has been stored yet.
					return CustomPlayerPrefs.GetString("server_url", string.Empty);
				}
			}
			set {
				if( Submission )
				{
					_submissionServerUrl = value;
				}
				else
				{
					CustomPlayerPrefs.SetString("server_url", value);
				}
			}
		}

		public static string CDNUrl
		{
			get {
				// Every read removes whatever is stored under "cdn_url", so only the "cdn_url_1"
				// key is ever used for the CDN base.
				CustomPlayerPrefs.DeleteKey("cdn_url");
				return CustomPlayerPrefs.GetString("cdn_url_1", string.Empty);
			}
			set { CustomPlayerPrefs.SetString("cdn_url_1", value); }
		}

		public static bool CDNRefix
		{
			get { return CustomPlayerPrefs.GetBool("cdn_refix", false); }
			set { CustomPlayerPrefs.SetBool("cdn_refix", value); }
		}

		/// <summary>
		/// Derives a short server label from the current ServerUrl by splitting on '-'. Fewer than
		/// three tokens returns the whole URL. Otherwise it returns the second token, with "us" and
		/// "sub" both reported as "sub". For example "x-kr-y" gives "kr", "x-us-y" gives "sub", and
		/// "host" gives "host".
		/// </summary>
		public static string ServerName
		{
			get {
				string url = ServerUrl;
				string[] tokens = url.Split('-');
				if (null == tokens || 2 >= tokens.Length)
					return url;

				string serverStr = tokens[1];
				if (serverStr == "us" || serverStr == "sub")
					return "sub";

				return serverStr;
			}
		}

		public static bool Settings_ActionCamera
		{
			get { return CustomPlayerPrefs.GetBool("action_cam", false); }
			set { CustomPlayerPrefs.SetBool("action_cam", value); }
		}

		//	채팅창 보이기
		public static bool Settings_ShowChat
		{
			get { return CustomPlayerPrefs.GetBool("show_chat", true); }
			set { CustomPlayerPrefs.SetBool("show_chat", value); }
		}

		//	게임초대 받기
		public static bool Settings_GameInvite
		{
			get { return CustomPlayerPrefs.GetBool("game_invite", true); }
			set { CustomPlayerPrefs.SetBool("game_invite", value); }
		}

		public static TorchQualitySetting.Quality Settings_GraphicQuality
		{
			get
			{
				// -1 marks a quality that was never chosen; the first read asks
				// TorchQualitySetting to detect one and persists it, so later reads return the
				// stored choice.
				int qual = -1;
				qual = CustomPlayerPrefs.GetInt("graphic", -1);
				if ( qual == -1 )
				{
					qual = (int)TorchQualitySetting.Instance.CheckQuality();
					CustomPlayerPrefs.SetInt("graphic", qual);
				}
				return (TorchQualitySetting.Quality)qual;
			}
			set
			{
				// The setter persists the value and applies it immediately through
				// TorchQualitySetting.
				CustomPlayerPrefs.SetInt("graphic", (int)value);
				TorchQualitySetting.Instance.SetQuality(value);
			}
		}

		public static void FlushSettings()
		{
			CustomPlayerPrefs.Flush();
		}

		/// <summary>
		/// Chooses a server host and CDN base from the language group, with any unlisted language
		/// falling into the final default group. Taiwanese shares the Chinese server host but uses
		/// the common CDN, while Chinese alone gets a separate CDN.
		/// </summary>
		public static void SelectServerUrlLocally(Lang langId)
		{
			string serverUrl = "da2-usa-front.publisher.example";
			string cdnUrl = "https://cdn.publisher.example/";

			if (langId == Lang.KOREAN)
			{
				serverUrl = "da2-kr-front.publisher.example";
				cdnUrl = "https://cdn.publisher.example/";
			}
			else if (langId == Lang.JAPANESE)
			{
				serverUrl = "da2-ja-front.publisher.example";
				cdnUrl = "https://cdn.publisher.example/";
			}
			else if (langId == Lang.CHINESE)
			{
				serverUrl = "da2-zh-front.publisher.example";
				cdnUrl = "https://cdn.publisher-cn.example/";
			}
			else if (langId == Lang.TW)
			{
				serverUrl = "da2-zh-front.publisher.example";
				cdnUrl = "https://cdn.publisher.example/";
			}
			//	EU 언어셋
			else if (langId == Lang.GERMAN || langId == Lang.ENGLISB ||
					 langId == Lang.ITALIAN || langId == Lang.FRENCH  ||
					 langId == Lang.RUSSIAN || langId == Lang.HUNGARY )
			{
				serverUrl = "da2-eu-front.publisher.example";
				cdnUrl = "https://cdn.publisher.example/";
			}
			//	SEA팀 언어셋
			else if (langId == Lang.SEA_ASIA || langId == Lang.SEA_INDO ||
					 langId == Lang.SEA_PORT)
			{
				serverUrl = "da2-sea-front.publisher.example";
				cdnUrl = "https://cdn.publisher.example/";
			}
			//	그 외 언어셋
			else
			{
				serverUrl = "da2-usa-front.publisher.example";
				cdnUrl = "https://cdn.publisher.example/";
			}

			// Assigning through the properties matters: in Submission mode the server URL stays in
			// memory only, while the CDN URL is always written to prefs before the flush.
			ServerUrl = serverUrl;
			
			CDNUrl = cdnUrl;

			FlushSettings();
		}

		/// <summary>
		/// Resolves the install id in three steps. It first uses the cached value, then the
		/// "install_id" pref. Only when neither holds 32 characters is this treated as a new
		/// install: _newUser is set, every pref is deleted, including settings, slot number and
		/// tutorial phase, and a new id is generated and saved. initGameData then seeds the save
		/// data.
		/// </summary>
		public static string GetInstallId()
		{
			if (_install_id == null || _install_id.Length != 32)
			{
				_install_id = CustomPlayerPrefs.GetString("install_id");

				if (_install_id == null || _install_id.Length != 32)
				{
					_newUser = true;

					// DeleteAll must run before saveMetaData, otherwise the freshly saved id would
					// be wiped as well.
					CustomPlayerPrefs.DeleteAll();
					// Guid.ToString() gives 36 characters including four dashes; removing them
					// leaves 32, which is exactly what the length checks accept.
					_install_id = Guid.NewGuid().ToString().Replace("-", string.Empty);
					saveMetaData();

					initGameData();
				}
			}
			return _install_id;
		}

		/// <summary>
		/// In-memory save data shared by every character method; Flush and saveMetaData write only
		/// the install id and slot number, not this object.
		/// </summary>
		private static obritia.Game.JDSaveData_v1 _saveData = new obritia.Game.JDSaveData_v1();

		private static MessageSerializer _serializer = new MessageSerializer();
		/// <summary>
		/// Set by mutating members to mark that the save data has changed.
		/// </summary>
		private static bool _dirty = false;

		/// <summary>
		/// 0 means no character is selected; SelectChar treats slot 0 as a request to restore the
		/// last stored slot.
		/// </summary>
		private static uint _selSlotNo = 0;
		private static obritia.Game.JDSaveData_v1.PerCharData _selCharData = null;

		/// <summary>
		/// Replaced with a new instance by Clear, so a reference held from before Clear no longer
		/// reflects the selected character.
		/// </summary>
		public static CharStatBuilder CharStat = new CharStatBuilder();

		private static uint	_vipLevel = 0;
		private static float _energyRestTime = 0.0f;
		private static float _pvpTicketRestTime = 0.0f;
		private static uint _mailCount = 0;
		private static bool _newCraft = false;
		private static uint _achivRewardCount = 0;
		private static uint _missionRewardCount = 0;
		private static List<string> _newProductCodes = new List<string>();
		private static List<string> _newAvatarProductCodes = new List<string>();
		private static List<obritia.Login.LoginAns.SelectServer> _selectServer = null;
		private static bool _hasShopEvent = false;
		private static List<OpEvent> _opEvents = new List<OpEvent>();
		/// <summary>
		/// DateTime.MinValue means no end time was set; UsingMonthSol and UsingMonthSolPlus treat
		/// it as not active.
		/// </summary>
		private static DateTime _monthSolEndDateTime = DateTime.MinValue;
		private static DateTime _monthSolPlusEndDateTime = DateTime.MinValue;

		public static int GetCharCount()
		{
			return _saveData.chars.Count;
		}
		
		/// <summary>
		/// Linear search that returns the first character with this slot number, or null when there
		/// is none.
		/// </summary>
		public static JDSaveData_v1.PerCharData GetCharData(uint slotNo)
		{
			foreach(JDSaveData_v1.PerCharData data in _saveData.chars)
			{
				if (data.slotNo == slotNo)
					return data;
			}
			return null;
		}

		public static JDSaveData_v1.PerCharData GetCharDataByCharNo(uint charNo)
		{
			foreach(JDSaveData_v1.PerCharData data in _saveData.chars)
			{
				if (data.charNo == charNo)
					return data;
			}
			return null;
		}

		/// <summary>
		/// Selects the given data directly, without checking that it belongs to the character list
		/// and without writing the slot number to prefs.
		/// </summary>
		public static void SelectChar_Intro(JDSaveData_v1.PerCharData charData)
		{
			_selSlotNo = charData.slotNo;
			_selCharData = charData;
			RecalculateAllStats();
		}

		/// <summary>
		/// A nonzero slotNo selects that character. A slotNo of 0 restores the slot stored under
		/// "slot_no" and fails when none is stored. If the stored slot is not in the list, the
		/// method returns false, but _selSlotNo already holds the stored number while _selCharData
		/// is left unchanged.
		/// </summary>
		public static bool SelectChar(uint slotNo)
		{
			// Set Slot No from PlayerPrefs
			if (slotNo == 0)
			{
				_selSlotNo = (uint)CustomPlayerPrefs.GetInt("slot_no", 0);
				if (_selSlotNo == 0)
				{
					return false;
				}
				slotNo = _selSlotNo;
			}

			foreach(JDSaveData_v1.PerCharData data in _saveData.chars)
			{
				if (data.slotNo == slotNo)
				{
					_selSlotNo = slotNo;
					_selCharData = data;
					RecalculateAllStats();
					return true;
				}
			}

			return false;
		}

		public static JDSaveData_v1.PerCharData GetSelectedCharData()
		{
			return _selCharData;
		}

		public static uint GetSelectedSlotNo()
		{
			return _selSlotNo;
		}

		public static uint GetSelCharClassType()
		{
			if (_selCharData != null)
				return _selCharData.classType;
			return 0;
		}

		public static uint GetSelCharNo()
		{
			if (_selCharData != null)
				return _selCharData.charNo;
			return 0;
		}

		/// <summary>
		/// Returns the first item of this type, which for stackable types is the stack. Overload
		/// choice matters: a uint argument searches by type, while a ulong selects the iid search
		/// below.
		/// </summary>
		public static ItemInfo GetSelCharItem(uint itemType)
		{
			if (_selCharData != null)
			{
				foreach(ItemInfo info in _selCharData.items)
				{
					if (info.itemType == itemType)
						return info;
				}
			}
			return null;
		}

		public static ItemInfo GetSelCharItem(ulong iid)
		{
			if (_selCharData != null)
			{
				for (int i = 0, count = _selCharData.items.Count; i < count; ++i)
				{
					if (_selCharData.items[i].iid == iid)
						return _selCharData.items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The stackable check runs inside the loop. For a stackable type the first iteration calls
		/// SetItemCount and returns true, whatever its result and whatever the iids. Other items
		/// replace the entry whose iid matches. An empty item list returns false without either
		/// check.
		/// </summary>
		public static bool UpdateSelCharItem(obritia.Common.ItemInfo newItemInfo)
		{
			for (int i = 0, count = _selCharData.items.Count; i < count; ++i)
			{
				TorchItemDef.ItemData itemData = JDItemTable.GetItemData(newItemInfo.itemType);
				if (null != itemData && itemData.IsStackable())
				{
					SetItemCount(itemData.id, newItemInfo.stackCount);
					return true;
				}

				if (_selCharData.items[i].iid == newItemInfo.iid)
				{
					_selCharData.items[i] = newItemInfo;
					return true;
				}
			}

			return (false);
		}

		/// <summary>
		/// Matches by GetHashCode, so the result depends on how ItemInfo defines it; returns -1
		/// when nothing matches.
		/// </summary>
		public static int GetSelCharItemIndex(ItemInfo itemInfo)
		{
			for (int i = 0, count = _selCharData.items.Count; i < count; ++i)
			{
				if (_selCharData.items[i].GetHashCode() == itemInfo.GetHashCode())
					return i;
			}
			return -1;
		}

		public static SkillInfo GetSelCharSkill(uint skillIndex)
		{
			foreach(SkillInfo info in _selCharData.skills)
			{
				if (info.skillIndex == skillIndex)
					return info;
			}
			return null;
		}

		/// <summary>
		/// Updates level and status in place when the skill exists, otherwise adds the given
		/// instance; it neither marks the data dirty nor recalculates stats.
		/// </summary>
		public static void SetSelCharSkill(SkillInfo skillInfo)
		{
			SkillInfo info = GetSelCharSkill(skillInfo.skillIndex);
			if (info == null)
			{
				_selCharData.skills.Add(skillInfo);
			}
			else
			{
				info.skillLevel = skillInfo.skillLevel;
				info.status = skillInfo.status;
			}
		}

		public static void DelSelCharSkill(uint skillIndex)
		{
			SkillInfo info = null;
			// The match is removed after the loop ends, because removing from the list while
			// enumerating it would throw.
			foreach(SkillInfo tinfo in _selCharData.skills)
			{
				if (tinfo.skillIndex == skillIndex)
				{
					info = tinfo;
					break;
				}
			}
			if (info != null)
			{
				_selCharData.skills.Remove(info);
			}
		}
		
		private static void AddNewSkill(uint skillIndex, bool equipNow)
		{
			obritia.Common.SkillInfo newSkillInfo = new obritia.Common.SkillInfo();
			newSkillInfo.skillIndex = skillIndex;
			newSkillInfo.skillLevel = 1;
			// New skills always start at level 1; equipNow only decides between equipped and
			// unequipped status.
			newSkillInfo.status = equipNow ? SkillStatus.EQUIP_ITEM : SkillStatus.UNEQUIP_ITEM;
			_selCharData.skills.Add(newSkillInfo);
			SetDirty();
		}


		/// <summary>
		/// Does nothing when the skill is already known, so repeated auto-learn calls do not create
		/// duplicates or reset levels.
		/// </summary>
		public static void SaveAutoLearnedSkill(uint skillIndex, bool equipNow)
		{
			// If there is same skillIndex, return
			foreach(SkillInfo dumbinfo in _selCharData.skills)
			{
				if (dumbinfo.skillIndex == skillIndex)
				{
					return;
				}
			}

			AddNewSkill(skillIndex, equipNow);
		}

		/// <summary>
		/// A new skill can only be learned at level 1 and must have level-1 table data. Passive
		/// skills are always added equipped; active ones are equipped only when their data is
		/// AutoLearn. An existing skill only accepts the next level, e.g. current level 3 accepts 4
		/// and rejects 3 or 5. Passive changes trigger a stat recalculation.
		/// </summary>
		public static bool LearnSkill(uint skillIndex, uint skillLevel)
		{
			obritia.Common.SkillInfo checkInfo = GetSelCharSkill (skillIndex);
			if(null == checkInfo) {
				if (skillLevel != 1)
					return false;

				if (SkillTable.Instance.IsPassiveSkill(skillIndex))
				{
					PassiveSkillLevelData data = SkillTable.Instance.GetPassiveSkillLevelData(skillIndex, 1);
					if (data == null)
					{
						return false;
					}
					AddNewSkill(skillIndex, true);
				}
				else
				{
					// The class type is cast through int to the race id that the active-skill
					// table is keyed by.
					ActiveSkillLevelData data = SkillTable.Instance.GetActiveSkillLevelData((TorchRaceContext.eRaceID)(int)(_selCharData.classType), skillIndex, 1);
					if (data == null)
					{
						return false;
					}
					AddNewSkill(skillIndex, data.AutoLearn);
				}
			}
			else
			{
				// uint arithmetic: a requested level of 0 wraps to uint.MaxValue here, which never
				// equals a stored level, so it is rejected.
				if (skillLevel - 1 != checkInfo.skillLevel)
					return false;
				checkInfo.skillLevel++;

				SetDirty();
			}

			if (SkillTable.Instance.IsPassiveSkill(skillIndex))
			{
				RecalculateAllStats();
			}

			return true;
		}

		public static int GetItemCount(uint itemType)
		{
			ItemInfo itemInfo = GetSelCharItem(itemType);
			if (itemInfo != null)
				return (int)itemInfo.stackCount;
			return 0;
		}

		/// <summary>
		/// Only updates an existing stack and returns false when the selected character has no item
		/// of this type; it does not mark the save data dirty.
		/// </summary>
		public static bool SetItemCount(uint itemType, uint count)
		{
			ItemInfo itemInfo = GetSelCharItem(itemType);
			if (itemInfo != null)
			{
				itemInfo.stackCount = count;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds an item to the selected inventory. Unknown types return false. EXP-category items
		/// are not stored at all and return true. For a stackable type that already has a stack,
		/// the count is merged and the method returns false, e.g. a stack of 5 plus 3 becomes 8 and
		/// the incoming ItemInfo is discarded. True therefore means a new entry was added.
		/// </summary>
		public static bool AddSelCharItem(ItemInfo itemInfo, bool setNewMark = false)
		{
			TorchItemDef.ItemData itemData = TorchItemManager.Instance.GetItemData(itemInfo.itemType);
			if (itemData == null)
				return false;

			if (itemData.category == TorchItemDef.ItemCategory.EXP_item )
				return true;

			// Items hidden from the inventory never get a new mark, even when the caller asks for
			// one.
			setNewMark = setNewMark && !itemData.hideInven;
			// DirtyInven's setter dereferences the selected character, so a character must be
			// selected before adding items.
			DirtyInven = true;
			// Check if it is stackable
			if (itemData.IsStackable())
			{
				ItemInfo targetItem = GetSelCharItem(itemInfo.itemType);
				if (targetItem != null)
				{
					targetItem.stackCount += itemInfo.stackCount;
					if (setNewMark && !_selCharData.newItemIIDs.Contains(targetItem.iid))
						_selCharData.newItemIIDs.Add(targetItem.iid);
					_dirty = true;
					return false;
				}
			}

			// Add to the inventory
			_selCharData.items.Add(itemInfo);

			if (setNewMark)
			{
				// Runes are tracked in their own new-mark collection; the merge path above only
				// ever marks into newItemIIDs.
				if( itemData.IsRune() )
					_selCharData.newRuneIIDs.Add(itemInfo.iid);
				else
					_selCharData.newItemIIDs.Add(itemInfo.iid);
			}

			_dirty = true;
			return true;
		}

		public static bool RemoveSelCharItem(uint itemType)
		{
			foreach(ItemInfo itemInfo in _selCharData.items)
			{
				if (itemInfo.itemType == itemType)
				{
					// Returning right after Remove keeps the foreach from continuing over a list
					// that has just changed.
					if (_selCharData.items.Remove(itemInfo))
					{
						_dirty = true;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Delegates to the iid overload, so two entries of the same type are told apart by iid.
		/// </summary>
		public static bool RemoveSelCharItem(ItemInfo itemInfo)
		{
			return RemoveSelCharItem(itemInfo.iid);
		}

        public static bool RemoveSelCharItem(ulong iid)
		{
            foreach (ItemInfo info in _selCharData.items)
            {
                // An iid of 0 never matches, so entries that were created without an iid cannot be
                // removed through this overload.
                if (iid != 0 && info.iid == iid)
                {
                    if (_selCharData.items.Remove(info))
                    {
                        _dirty = true;
                        return true;
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// Returns the first item whose table category matches and whose status is EQUIP_ITEM;
		/// items with no table data are skipped.
		/// </summary>
		public static ItemInfo GetSelCharEquipedItem(ItemCategory category)
		{
			foreach(ItemInfo info in _selCharData.items)
			{
				ItemData data = JDItemTable.GetItemData(info.itemType);
				if (data == null)
				{
					continue;
				}

				if (data.category == category && info.status == ItemStatus.EQUIP_ITEM)
				{
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Same search as GetSelCharEquipedItem, but for WEAR_ITEM status, which Wear and Unwear
		/// use for avatar items.
		/// </summary>
		public static ItemInfo GetSelCharWearedItem(ItemCategory category)
		{
			foreach(ItemInfo info in _selCharData.items)
			{
				ItemData data = JDItemTable.GetItemData(info.itemType);
				if (data == null)
				{
					continue;
				}

				if (data.category == category && info.status == ItemStatus.WEAR_ITEM)
				{
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds CharStat from the selected character, feeding class and level, then items with
		/// runes, set infos and skills before Recalculate. It then pushes the new max HP and MP to
		/// the local player controller when a local player exists. With no selection it does
		/// nothing.
		/// </summary>
		public static void RecalculateAllStats()
		{
			if (_selCharData == null)
				return;

			CharStat.SetChar(_selCharData.classType, _selCharData.level);
			CharStat.SetItems(_selCharData.items, _selCharData.runeSetNo, _selCharData.runes);
			CharStat.SetSetItemInfos(_selCharData.setItemInfos);
			CharStat.SetSkills(_selCharData.skills);
			CharStat.Recalculate();
			Transform localPcTransform = ObjectManager.Instance.GetLocalPC();
			if((null != localPcTransform))
			{
				TorchPCLocalController pcController = localPcTransform.GetComponent<TorchPCLocalController>();
				pcController.SetMaxHpMp( (uint)CharStat.MaxHP, (uint)CharStat.MaxMP );
			}
		}

		/// <summary>
		/// Applies an item to the local player. With saveData set, it first updates equip or wear
		/// status. Weapon and cloth visuals load only while the matching avatar part is hidden.
		/// Avatar items are stored on the controller and shown only while the avatar is visible.
		/// Only the cloth branch returns true, so other successful paths also return false.
		/// </summary>
		public static bool ChangeParts(ItemInfo itemInfo, bool saveData = true, Transform localPc = null)
		{
			// A null localPc means the current local player from ObjectManager.
			if (null == localPc)
				localPc = ObjectManager.Instance.GetLocalPC();

			TorchPCLocalController pcController = localPc.GetComponent<TorchPCLocalController>();
			if (null == pcController)
				return false;

			TorchCharacterCustomizer customizer = localPc.GetComponent<TorchCharacterCustomizer>();
			if (null == customizer)
				return false;

			ItemData itemData = TorchItemManager.Instance.GetItemData(itemInfo.itemType);
			if (itemData == null)
				return false;

			bool		result = false;

			if (itemData.IsWeapon() && !pcController.IsAvatarWeaponVisible())
			{
				if (saveData && !Equip(itemData, itemInfo))
					return false;
				customizer.LoadWeapon(itemData.name, itemData.GetItemElementalOption(itemInfo.options)); 
			}
			else if (itemData.IsWing())
			{
				if (saveData && !Equip(itemData, itemInfo))
					return false;
				customizer.LoadWing(itemData.name);
			}
			else if (itemData.IsSeal())
			{
				if (saveData && !Equip(itemData, itemInfo))
					return false;
			}
			else if (itemData.IsCloth() && !pcController.IsAvatarCostumeVisible())
			{
				if (saveData && !Equip(itemData, itemInfo))
					return false;
				customizer.LoadCustomizingPart(itemData);
				
				result = true;
			}
			else if (itemData.IsAccessory())
			{
				if (saveData && !Equip(itemData, itemInfo))
					return false;
			}
			else if (itemData.IsAvatarWeapon())
			{
				if (saveData && !Wear(itemData, itemInfo))
					return false;
				pcController.AvatarWeaponItemData = itemData;
				if (pcController.IsAvatarVisible())
					customizer.LoadAvatarWeapon(itemData);
			}
			else if (itemData.IsAvatarCostume())
			{
				if (saveData && !Wear(itemData, itemInfo))
					return false;

				pcController.AvatarCostumeItemData = itemData;
				if (pcController.IsAvatarVisible())
					customizer.LoadAvatarCostume(itemData);
			}

			// Runs for every item that got this far, including one that matched no branch, so the
			// controller's mesh list is refreshed either way.
			pcController.CollectAllSkinnedMeshes();

			return (result);
		}

		/// <summary>
		/// Only wings, avatar weapons and avatar costumes are handled; any other item type only
		/// refreshes the mesh list.
		/// </summary>
		public static void UnequipParts(ItemInfo itemInfo, bool saveData = true, Transform localPc = null)
		{
			if (null == localPc)
				localPc = ObjectManager.Instance.GetLocalPC();

			TorchPCLocalController pcController = localPc.GetComponent<TorchPCLocalController>();
			if (null == pcController)
				return;

			TorchCharacterCustomizer customizer = localPc.GetComponent<TorchCharacterCustomizer>();
			if (null == customizer)
				return;

			ItemData itemData = TorchItemManager.Instance.GetItemData(itemInfo.itemType);
			if (itemData == null)
				return;
			
			if (itemData.IsWing())
			{
				if (saveData && !Unequip(itemData, itemInfo))
					return;
				customizer.UnloadWing();
			}
			else if (itemData.IsAvatarWeapon())
			{
				if (saveData && !Unwear(itemData, itemInfo))
					return;

				// Wing state is captured before EquipAllParts(null) so that, if no wing was
				// attached beforehand, any wing attached by that call is unloaded again.
				bool wasWingVisible = pcController._attachedWing != null;
				pcController.AvatarWeaponItemData = null;
				pcController.EquipAllParts (null);
				if (!wasWingVisible)
					customizer.UnloadWing();
			}
			else if (itemData.IsAvatarCostume())
			{
				if (saveData && !Unwear(itemData, itemInfo))
					return;

				bool wasWingVisible = pcController._attachedWing != null;
				pcController.AvatarCostumeItemData = null;
				customizer.UnloadAvatarCostume();
				pcController.EquipAllParts (null);
				if (!wasWingVisible)
					customizer.UnloadWing();
			}

			pcController.CollectAllSkinnedMeshes();
		}

		/// <summary>
		/// Each class helper adds five starter items with stack count 1, enchant level 0 and
		/// equipped status; no iid is assigned to them.
		/// </summary>
		private static void addKunoichiDefaultItem(obritia.Game.JDSaveData_v1.PerCharData charData)
		{
			//20100100	루비아칼	매화의 검	1	0	1
			obritia.Common.ItemInfo info = new obritia.Common.ItemInfo();
			info.itemType = 20100100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//20200100	블라우스	쿠노이치의 옷	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 20200100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//20300100	-	은추	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 20300100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//20400100	은혈	은혈	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 20400100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//20500100	앞치마	조각조각 칼 토시	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 20500100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);
		}

		private static void addWarriorDefaultItem(obritia.Game.JDSaveData_v1.PerCharData charData)
		{
			//10100100	파리스페일	노비스 블레이드	1	0	1
			obritia.Common.ItemInfo info = new obritia.Common.ItemInfo();
			info.itemType = 10100100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//10200100	레더 타운 가슴보호대	위클리 가죽슴을 덧씌운 방채 철갑옷	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 10200100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//10300100	-	철제 팔보호대	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 10300100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//10400100	파리스팔라딘	정의구현자 파리스	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 10400100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//10500100	앞치마	도신의 팔토시	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 10500100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);
		}

		private static void addDevilHunterDefaultItem(obritia.Game.JDSaveData_v1.PerCharData charData)
		{
			//30100100	스펠시트	무질서의 책	1	0	1
			obritia.Common.ItemInfo info = new obritia.Common.ItemInfo();
			info.itemType = 30100100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//30200100	빈프 팬츠	빈프	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 30200100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//30300100	정의의 판관	정의의 판관	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 30300100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//30400100	에스퍼로드	에스퍼로드	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 30400100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//30500100	앞치마	도신의 팔토시	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 30500100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);
		}

		private static void addSorceressDefaultItem(obritia.Game.JDSaveData_v1.PerCharData charData)
		{
			//40100100	마나틱 퍼스	어둠의 지팡이	1	0	1
			obritia.Common.ItemInfo info = new obritia.Common.ItemInfo();
			info.itemType = 40100100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//40200100	웜 레더 아머	어둠의 로브	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 40200100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//40300100	정신집중 주술서	정신집중 주술서	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 40300100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//40400100	르들의 성배	르들의 성배	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 40400100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//40500100	앞치마	도신의 팔토시	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 40500100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);
		}

		private static void addSavageDefaultItem(obritia.Game.JDSaveData_v1.PerCharData charData)
		{
			//50100100	야만참	형벌 도구	1	0	1
			obritia.Common.ItemInfo info = new obritia.Common.ItemInfo();
			info.itemType = 50100100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//50200100	해장 무두질 아머	아칸토마왕	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 50200100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//50300100	       문어 손타래	립토리	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 50300100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//50400100	야만의 도끼	해이	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 50400100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);

			//50500100	앞치마	도신의 팔토시	1	0	1
			info = new obritia.Common.ItemInfo();
			info.itemType = 50500100;
			info.stackCount = 1;
			info.enchantLevel = 0;
			info.status = obritia.Common.ItemStatus.EQUIP_ITEM;
			charData.items.Add(info);
		}

		/// <summary>
		/// Builds a level 1 character with 0 exp at stage 1 and the class's starter items.
		/// CharClass.Shaman gets the items from addSorceressDefaultItem. Any class without a helper
		/// returns null, which CreateChar treats as failure.
		/// </summary>
		public static JDSaveData_v1.PerCharData GetDefaultCharData(CharClass classType)
		{
			obritia.Game.JDSaveData_v1.PerCharData charData = new obritia.Game.JDSaveData_v1.PerCharData();
			charData.classType = (uint)classType;
			charData.exp = 0;
			charData.level = 1;
			charData.curStageNo = 1;
			charData.dirtyInven = false;
			charData.dirtySkill = false;

			if (classType == CharClass.Warrior)
			{
				addWarriorDefaultItem(charData);
			}
			else if (classType == CharClass.Kunoichi)
			{
				addKunoichiDefaultItem(charData);
			}
			else if (classType == CharClass.DevilHunter)
			{
				addDevilHunterDefaultItem(charData);
			}
			else if (classType == CharClass.Shaman)
			{
				addSorceressDefaultItem(charData);
			}
			else if (classType == CharClass.Savage)
			{
				addSavageDefaultItem(charData);
			}
			else
			{
				return null;
			}

			return charData;
		}

		/// <summary>
		/// Fails when the slot is already taken or the class has no defaults. Otherwise it appends
		/// the character and marks the save data dirty; it does not select the new character.
		/// </summary>
		public static bool CreateChar(uint slotNo, CharClass classType, string name, Lang langId, uint charNo, uint invenSize)
		{
			foreach (JDSaveData_v1.PerCharData data in _saveData.chars)
			{
				if (data.slotNo == slotNo)
					return false;
			}

			JDSaveData_v1.PerCharData charData = GetDefaultCharData(classType);
			if (charData == null)
				return false;

			charData.name = name;
			charData.langId = langId;
			charData.slotNo = slotNo;
			charData.charNo = charNo;
			charData.invenSize = invenSize;
			charData.curStageNo = 1;
			_saveData.chars.Add(charData);
			_dirty = true;
			return true;
		}

		/// <summary>
		/// Resets the character list, the selection, the stats builder and the session counters.
		/// Product codes, operation events, subscription end times, guild data and the server list
		/// are kept.
		/// </summary>
		public static void Clear()
		{
			ClearChars();
			CharStat = new CharStatBuilder();
			_vipLevel = 0;
			_energyRestTime = 0.0f;
			_pvpTicketRestTime = 0.0f;
			_mailCount = 0;
			_newCraft = false;
			_achivRewardCount = 0;
			_missionRewardCount = 0;
		}

		public static void ClearChars()
		{
			_selSlotNo = 0;
			_selCharData = null;
			_saveData.chars.Clear();
		}

		/// <summary>
		/// Removes and returns the first character in the slot, clearing the selection when it was
		/// the selected one; returning at once avoids enumerating the changed list.
		/// </summary>
		public static JDSaveData_v1.PerCharData DeleteChar(uint slotNo)
		{
			foreach(JDSaveData_v1.PerCharData data in _saveData.chars)
			{
				if (data.slotNo == slotNo)
				{
					_saveData.chars.Remove(data);
					if (_selSlotNo == slotNo)
					{
						_selSlotNo = 0;
						_selCharData = null;
					}
					_dirty = true;
					return data;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Ignores null and any character whose slot is already taken; unlike CreateChar it does
		/// not mark the save data dirty.
		/// </summary>
		public static void AddChar(obritia.Game.JDSaveData_v1.PerCharData newCharData)
		{
			if (newCharData == null)
				return;

			foreach (obritia.Game.JDSaveData_v1.PerCharData data in _saveData.chars)
			{
				if (data.slotNo == newCharData.slotNo)
					return;
			}

			_saveData.chars.Add(newCharData);
		}

		public static uint GetCharExp()
		{
			if (_selCharData != null)
				return _selCharData.exp;
			return 0;
		}

		public static string GetClassTypeName(uint classType)
		{
			// The enum member name is used as the string table key; a value with no named member
			// becomes its number as text.
			return TorchStringTable.Instance.GetString(((TorchItemDef.CharClass)classType).ToString(), true);
		}

		/// <summary>
		/// Moves equip status within one category. The currently equipped item is set unequipped,
		/// then the given one is equipped, followed by a stat recalculation. Re-equipping the item
		/// that is already equipped ends with it still equipped. Always returns true.
		/// </summary>
		public static bool Equip(TorchItemDef.ItemData itemData, obritia.Common.ItemInfo itemInfo)
		{
			obritia.Common.ItemInfo equipedItemInfo = GetSelCharEquipedItem(itemData.category);
			if (equipedItemInfo != null)
			{
				equipedItemInfo.status = obritia.Common.ItemStatus.UNEQUIP_ITEM;
			}

			itemInfo.status = obritia.Common.ItemStatus.EQUIP_ITEM;

			SetDirty();
			
			RecalculateAllStats();

			return true;
		}

		public static bool Unequip(TorchItemDef.ItemData itemData, obritia.Common.ItemInfo itemInfo)
		{
			obritia.Common.ItemInfo equipedItemInfo = GetSelCharEquipedItem(itemData.category);
			// Succeeds only when the equipped item in this category is the same iid, so
			// unequipping an item that is not worn changes nothing.
			if (equipedItemInfo != null && equipedItemInfo.iid == itemInfo.iid)
			{
				equipedItemInfo.status = obritia.Common.ItemStatus.UNEQUIP_ITEM;
				SetDirty();
				RecalculateAllStats();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mirrors Equip for WEAR_ITEM status, but without a stat recalculation; Unwear does
		/// recalculate.
		/// </summary>
		public static bool Wear(TorchItemDef.ItemData itemData, obritia.Common.ItemInfo itemInfo)
		{
			obritia.Common.ItemInfo wearedItemInfo = GetSelCharWearedItem(itemData.category);
			if (wearedItemInfo != null)
			{
				wearedItemInfo.status = obritia.Common.ItemStatus.UNEQUIP_ITEM;
			}

			itemInfo.status = obritia.Common.ItemStatus.WEAR_ITEM;
			SetDirty();
			return true;
		}

		public static bool Unwear(TorchItemDef.ItemData itemData, obritia.Common.ItemInfo itemInfo)
		{
			obritia.Common.ItemInfo wearedItemInfo = GetSelCharWearedItem(itemData.category);
			if (wearedItemInfo != null && wearedItemInfo.iid == itemInfo.iid)
			{
				wearedItemInfo.status = obritia.Common.ItemStatus.UNEQUIP_ITEM;
				SetDirty();
				RecalculateAllStats();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes an iid into an existing rune slot entry for the set and slot; 0 empties it.
		/// Entries are never created, so an unknown set or slot returns false. The save data is not
		/// marked dirty.
		/// </summary>
		public static bool EquipRune(uint setNo, uint slotNo, ulong iid)
		{
			foreach(RuneInfo info in _selCharData.runes)
			{
				if (setNo == info.setNo && slotNo == info.slotNo)
				{
					info.runeIid = iid == 0 ? 0 : iid;
					return true;
				}
			}
			return false;
		}

		public static bool UnequipRune(uint setNo, uint slotNo)
		{
			return EquipRune(setNo, slotNo, 0);
		}


		/// <summary>
		/// Counts equipped items that have table data and the given setId, optionally only cloth.
		/// E.g. an equipped weapon and two armor pieces of the set give 3, or 2 with onlyArmor.
		/// </summary>
		public static uint GetEquipedSetItemCount(uint setId, bool onlyArmor = false)
		{
			uint count = 0;
			if (_selCharData == null)
				return 0;
			foreach (obritia.Common.ItemInfo itemInfo in _selCharData.items)
			{
				if (itemInfo.status != obritia.Common.ItemStatus.EQUIP_ITEM)
					continue;

				TorchItemDef.ItemData itemData = JDItemTable.GetItemData(itemInfo.itemType);
				if (itemData == null)
					continue;

				if (onlyArmor && !itemData.IsCloth())
					continue;

				if (itemData.setId == setId)
				{
					++count;
				}
			}
			return count;
		}

		public static SetItemInfo GetSetItemInfo(uint setId)
		{
			if (_selCharData == null)
				return null;
			foreach (obritia.Common.SetItemInfo setItemInfo in _selCharData.setItemInfos)
			{
				if (setItemInfo.setId == setId)
				{
					return setItemInfo;
				}
			}
			return null;
		}

		public static bool SetSetItemInfo(obritia.Common.SetItemInfo setItemInfo)
		{
			if (_selCharData == null)
				return false;
			// foreach has no index, so i tracks the position for the in-place replacement;
			// returning right after the assignment stops the enumeration.
			int i = 0;
			foreach (obritia.Common.SetItemInfo info in _selCharData.setItemInfos)
			{
				if (info.setId == setItemInfo.setId)
				{
					_selCharData.setItemInfos[i] = setItemInfo;
					return true;
				}
				++i;
			}
			// Appends when no entry shares the setId, so the method returns true whenever a
			// character is selected.
			_selCharData.setItemInfos.Add(setItemInfo);
			return true;
		}

		public static void SetDirty()
		{
			_dirty = true;
		}

		/// <summary>
		/// Writes only the install id and slot number, then flushes prefs.
		/// </summary>
		public static void Flush()
		{
			saveMetaData();
		}

		public static uint VIPLevel
		{
			get { return _vipLevel; }
			set { _vipLevel = value;}
		}

		/// <summary>
		/// Stored as the stack count of item type 900005 in the selected inventory. The setter
		/// creates that entry without an iid when it is missing, and does not mark the save data
		/// dirty. Gold, Gem, Essence and Dcoin return silently without a selection.
		/// </summary>
		public static uint Gold
		{
			get
			{
				ItemInfo item = GetSelCharItem(900005);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(900005);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					if (_selCharData == null)
						return;
					item = new ItemInfo();
					item.itemType = 900005;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		public static uint Gem
		{
			get
			{
				ItemInfo item = GetSelCharItem(900006);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(900006);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					if (_selCharData == null)
						return;
					item = new ItemInfo();
					item.itemType = 900006;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		public static uint Essence
		{
			get
			{
				ItemInfo item = GetSelCharItem(4300101);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(4300101);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					if (_selCharData == null)
						return;
					item = new ItemInfo();
					item.itemType = 4300101;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		public static uint Dcoin
		{
			get
			{
				ItemInfo item = GetSelCharItem(3900101);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(3900101);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					if (_selCharData == null)
						return;
					item = new ItemInfo();
					item.itemType = 3900101;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		/// <summary>
		/// Same pattern with its own item type, but without the selection check, so Energy,
		/// PassTicket, PvpTicket, FriendPoint and SummonStone setters need a selected character.
		/// </summary>
		public static uint Energy
		{
			get
			{
				ItemInfo item = GetSelCharItem(900007);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(900007);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					item = new ItemInfo();
					item.itemType = 900007;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		public static uint PassTicket
		{
			get
			{
				ItemInfo item = GetSelCharItem(3800001);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(3800001);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					item = new ItemInfo();
					item.itemType = 3800001;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		/// <summary>
		/// Plain session values that are not saved; Clear resets both to zero.
		/// </summary>
		public static float EnergyRestTime
		{
			get { return _energyRestTime; }
			set { _energyRestTime = value; }
		}

		public static float TicketRestTime
		{
			get { return _pvpTicketRestTime; }
			set { _pvpTicketRestTime = value; }
		}

		public static uint PvpTicket
		{
			get
			{
				ItemInfo item = GetSelCharItem(900008);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(900008);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					item = new ItemInfo();
					item.itemType = 900008;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}
		
		public static uint FriendPoint
		{
			get
			{
				ItemInfo item = GetSelCharItem(900013);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(900013);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					item = new ItemInfo();
					item.itemType = 900013;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		public static uint SummonStone
		{
			get
			{
				ItemInfo item = GetSelCharItem(900014);
				if (item != null)
					return item.stackCount;
				return 0;
			}
			set
			{
				ItemInfo item = GetSelCharItem(900014);
				if (item != null)
				{
					item.stackCount = value;
				}
				else
				{
					item = new ItemInfo();
					item.itemType = 900014;
					item.stackCount = value;
					_selCharData.items.Add(item);
				}
			}
		}

		/// <summary>
		/// Kept on the save data itself rather than per character, so it is shared by all
		/// characters.
		/// </summary>
		public static bool StarGrade
		{
			get { return _saveData.recvStarGrade; }
			set { _saveData.recvStarGrade = value; _dirty = true;}
		}

		public static uint Exp
		{
			get
			{
				if (_selCharData == null)
					return 0;
				return _selCharData.exp;
			}
			// Setting exp also derives the level from JDLevelUpTable, which recalculates stats
			// only when the level actually changes.
			set
			{
				_selCharData.exp = value;
				Level = JDLevelUpTable.GetLevel(value);
				_dirty = true;
			}
		}

		public static uint Level
		{
			get
			{
				if (_selCharData == null)
					return 0;
				return _selCharData.level;
			}
			// Acts only on a real change. AddXPPer is saved before RecalculateAllStats and
			// restored afterwards, so that value is kept across the rebuild.
			set
			{
				if (_selCharData.level != value)
				{
					_selCharData.level = value;
					_dirty = true;
					float restorePer = CharStat.AddXPPer;
					RecalculateAllStats();
					CharStat.AddXPPer = restorePer;
				}
			}
		}

		public static string Name
		{
			get
			{
				if (_selCharData == null)
					return string.Empty;
				return _selCharData.name;
			}
		}

		public static uint Stage
		{
			get
			{
				// Caps the reported stage at JDConfig's AvailStage without changing the stored
				// value, e.g. stored 12 with AvailStage 10 reads as 10.
				return (uint)Mathf.Min(_selCharData.curStageNo,JDConfig.Instance.AvailStage);
			}
			set
			{
				if (_selCharData.curStageNo != value)
				{
					_selCharData.curStageNo = value;
					_dirty = true;
				}
			}
		}

		public static bool DirtyInven
		{
			get
			{
				if (_selCharData == null)
					return false;
				return _selCharData.dirtyInven;
			}
			set
			{
				// Marks the save data dirty only when the flag actually changes; DirtySkill
				// follows the same rule.
				if (_selCharData.dirtyInven != value)
				{
					_selCharData.dirtyInven = value;
					_dirty = true;
				}
			}
		}

		public static bool HasNewItem
		{
			get {
				return _selCharData != null && _selCharData.newItemIIDs.Count > 0;
			}
		}

		public static bool DirtySkill
		{
			get
			{
				if (_selCharData == null)
					return false;
				return _selCharData.dirtySkill;
			}
			set
			{
				if (_selCharData.dirtySkill != value)
				{
					_selCharData.dirtySkill = value;
					_dirty = true;
				}
			}
		}

		/// <summary>
		/// Requires a selected character, because the loop dereferences it without a check.
		/// </summary>
		public static uint CurInvenSize
		{
			get
			{
				// Count items except hidden ones and empty stacks, as the bag lists them.
				uint itemCount = 0;
				foreach (obritia.Common.ItemInfo itemInfo in _selCharData.items)
				{
					ItemData data = JDItemTable.GetItemData(itemInfo.itemType);
					if (data == null || data.hideInven || data.IsDiscountTicket() || itemInfo.stackCount < 1)
						continue;
					++itemCount;
				}
				return itemCount;
			}
		}

		public static uint MaxInvenSize
		{
			get
			{
				if (_selCharData == null)
					return 0;
				// Enforces a floor of 20 on read, writing it back and marking the data dirty, e.g.
				// a stored 0 becomes 20. The setter has no floor, so a smaller value is raised on
				// the next read.
				if (_selCharData.invenSize < 20)
				{
					_selCharData.invenSize = 20;
					_dirty = true;
				}
				return _selCharData.invenSize;
			}
			set
			{
				_selCharData.invenSize = value;
				_dirty = true;
			}
		}

		/// <summary>
		/// Counts rune items in the inventory minus rune slots that hold an iid, never below 0.
		/// E.g. 10 rune items with 3 filled slots give 7.
		/// </summary>
		public static uint CurRuneInvenSize
		{
			get
			{
				if( _selCharData == null )
					return 0;
				int itemCount = 0;
				foreach (obritia.Common.ItemInfo itemInfo in _selCharData.items)
				{
					ItemData data = JDItemTable.GetItemData(itemInfo.itemType);
					if (data != null && data.IsRune())
						++itemCount;
				}

				foreach (RuneInfo runeInfo in _selCharData.runes)
				{
					if (runeInfo.runeIid > 0)
						--itemCount;
				}

				return (uint)Math.Max(0,itemCount);
			}
		}

		/// <summary>
		/// Stored as the stack count of item type 5300000; the setter changes nothing when the
		/// character has no such item.
		/// </summary>
		public static uint MaxRuneInvenSize
		{
			get { return (uint)GetItemCount(5300000); }
			set { SetItemCount(5300000, value); }
		}

		public static uint RuneSetNo
		{
			get
			{
				if (_selCharData == null)
					return 0;
				return _selCharData.runeSetNo;
			}
			// Without a selection the assignment is dropped; the save data is not marked dirty.
			set
			{
				if (_selCharData != null)
					_selCharData.runeSetNo = value;
			}
		}

		public static uint MailCount
		{
			get { return _mailCount; }
			set { _mailCount = value;}
		}

		public static bool NewCraft
		{
			get { return _newCraft; }
			set { _newCraft = value;}
		}

		public static uint AchivRewardCount
		{
			get { return _achivRewardCount; }
			set { _achivRewardCount = value;}
		}

		public static uint MissionRewardCount
		{
			get { return _missionRewardCount; }
			set { _missionRewardCount = value;}
		}

		public static List<string> NewProductCodes
		{
			get {return _newProductCodes; }
			// The setter copies into the existing list, so references obtained from the getter
			// stay valid; a null value makes AddRange throw.
			set
			{
				_newProductCodes.Clear();
				_newProductCodes.AddRange(value);
			}
		}

		public static List<string> NewAvatarProductCodes
		{
			get {return _newAvatarProductCodes; }
			set
			{
				_newAvatarProductCodes.Clear();
				_newAvatarProductCodes.AddRange(value);
			}
		}

		public static bool HasShopEvent
		{
			get { return _hasShopEvent; }
			set { _hasShopEvent = value; }
		}

		public static List<OpEvent> OpEvents
		{
			get { return _opEvents;}
			set
			{
				_opEvents.Clear();
				_opEvents.AddRange(value);
			}
		}

		public static DateTime MonthSolEndDateTime
		{
			get { return _monthSolEndDateTime; }
			set { _monthSolEndDateTime = value; }
		}

		public static DateTime MonthSolPlusEndDateTime
		{
			get { return _monthSolPlusEndDateTime; }
			set { _monthSolPlusEndDateTime = value; }
		}

		public static bool UsingMonthSol
		{
			// Compared against local DateTime.Now; the subscription counts as active only when the
			// end time was set and has not passed yet.
			get
			{
				if (DateTime.Now > _monthSolEndDateTime) return false;
				return _monthSolEndDateTime != DateTime.MinValue;
			}
		}

		public static bool UsingMonthSolPlus
		{
			get
			{
				if (DateTime.Now > _monthSolPlusEndDateTime) return false;
				return _monthSolPlusEndDateTime != DateTime.MinValue;
			}
		}

		/// <summary>
		/// Always writes the install id but only writes a slot number above 0, so an empty
		/// selection does not overwrite the stored slot; then flushes.
		/// </summary>
		private static void saveMetaData()
		{
			CustomPlayerPrefs.SetString("install_id", _install_id);
			if (_selSlotNo > 0)
			{
				CustomPlayerPrefs.SetInt("slot_no", (int)_selSlotNo);
			}
			CustomPlayerPrefs.Flush();
		}

		/// <summary>
		/// Cached phase; GetTutorialPhase refreshes it from prefs, while AdvanceTutorial works from
		/// this cached value.
		/// </summary>
		private static TutorialPhase _tutorial = TutorialPhase.e_CharCreate;

		/// <summary>
		/// Seeds a fresh save: character counter 1, last run day set to today's day of year, and
		/// the tutorial phase reset to character creation in prefs.
		/// </summary>
		private static void initGameData()
		{
			_saveData.curCharNo = 1;
			_saveData.lastRunDay = (uint)DateTime.Now.DayOfYear;

			_tutorial = TutorialPhase.e_CharCreate;
			CustomPlayerPrefs.SetInt("tutorial", (int)_tutorial);

			_dirty = true;
		}

		/// <summary>
		/// Clears the character list and reseeds defaults; unlike ClearChars, the selection fields
		/// are left as they are.
		/// </summary>
		public static void ResetGameData()
		{
			_saveData.chars.Clear();
			initGameData();
		}

		/// <summary>
		/// Day of year, from 1 to 366, so the same day in different years gives the same value.
		/// </summary>
		public static uint LastRunDate
		{
			get { return _saveData.lastRunDay; }
		}

		public static void SaveLastRunDate()
		{
			_saveData.lastRunDay = (uint)DateTime.Now.DayOfYear;
			_dirty = true;
		}

		/// <summary>
		/// Looks a stage up by number and section; the single-argument overload looks it up by
		/// stageIndex instead.
		/// </summary>
		public static obritia.Common.StageInfo GetSelCharStage(uint stageNo, uint section)
		{
			if (_selCharData == null)
				return null;

			foreach(obritia.Common.StageInfo stageInfo in _selCharData.stages)
			{
				if (stageInfo.stageNo == stageNo && stageInfo.section == section)
					return stageInfo;
			}
			return null;
		}

		/// <summary>
		/// Matches by stageIndex and updates clear state, end time and grade in place, or adds the
		/// given instance; the save data is not marked dirty.
		/// </summary>
		public static void SetSelCharStage(StageInfo stageInfo)
		{
			StageInfo info = GetSelCharStage(stageInfo.stageIndex);
			if (info == null)
			{
				_selCharData.stages.Add(stageInfo);
			}
			else
			{
				info.challengeCleared = stageInfo.challengeCleared;
				info.endTime = stageInfo.endTime;
				info.grade = stageInfo.grade;
			}
		}

		public static obritia.Common.StageInfo GetSelCharStage(uint stageIndex)
		{
			if (_selCharData == null)
				return null;

			foreach(obritia.Common.StageInfo stageInfo in _selCharData.stages)
			{
				if (stageInfo.stageIndex == stageIndex)
					return stageInfo;
			}
			return null;
		}

		/// <summary>
		/// One shared dictionary is cleared and refilled on each call, so an earlier result is
		/// overwritten by the next call; for duplicate indexes the first entry wins.
		/// </summary>
		private static Dictionary<uint, obritia.Common.StageInfo> _tempStageTable = new Dictionary<uint, obritia.Common.StageInfo>();
		public static Dictionary<uint, obritia.Common.StageInfo> GetSelCharStageInfos()
		{
			_tempStageTable.Clear();
			foreach (obritia.Common.StageInfo info in _selCharData.stages)
			{
				if (!_tempStageTable.ContainsKey(info.stageIndex))
				{
					_tempStageTable.Add(info.stageIndex, info);
				}
			}
			return _tempStageTable;
		}

		/// <summary>
		/// Updates only the slot number, not _selCharData, and persists and flushes it so
		/// SelectChar(0) can restore it later.
		/// </summary>
		public static void SaveSlotNo(uint slotNo)
		{
			_selSlotNo = slotNo;
			CustomPlayerPrefs.SetInt("slot_no", (int)_selSlotNo);
			CustomPlayerPrefs.Flush();
		}

		public static bool IsNewItem(ulong iid)
		{
			// Find IID in set
			if (_selCharData != null)
				return _selCharData.newItemIIDs.Contains(iid);
			return false;
		}

		public static bool IsNewRune(ulong iid)
		{
			// Find IID in set
			if (_selCharData != null)
				return _selCharData.newRuneIIDs.Contains(iid);
			return false;
		}

		/// <summary>
		/// Marks the save data dirty only when an iid was actually removed.
		/// </summary>
		public static bool ClearNewItem(ulong iid)
		{
			// Remove IID from set
			if (_selCharData != null && _selCharData.newItemIIDs.Remove(iid))
			{
				_dirty = true;
				return true;
			}
			return false;
		}

		public static bool ClearNewRuneItem(ulong iid)
		{
			// Remove IID from set
			if (_selCharData != null && _selCharData.newRuneIIDs.Remove(iid))
			{
				_dirty = true;
				return true;
			}
			return false;
		}

		#region Tutorial

		public static TutorialPhase GetTutorialPhase()
		{
			// Re-reads prefs on every call, defaulting to character creation, and refreshes the
			// cached phase.
			_tutorial = (TutorialPhase)CustomPlayerPrefs.GetInt("tutorial", (int)TutorialPhase.e_CharCreate);
			return _tutorial;
		}

		/// <summary>
		/// Increments the cached phase rather than re-reading prefs, e.g. e_SinglePlay becomes
		/// e_Complete. Calling it at e_Complete stores 3, which has no named value.
		/// </summary>
		public static void AdvanceTutorial()
		{
			_tutorial = (TutorialPhase)((int)_tutorial+1);
			CustomPlayerPrefs.SetInt("tutorial", (int)_tutorial);
			CustomPlayerPrefs.Flush();
		}

		public static void SetTutorialCompleted()
		{
			_tutorial = TutorialPhase.e_Complete;
			CustomPlayerPrefs.SetInt("tutorial", (int)_tutorial);
			CustomPlayerPrefs.Flush();
		}

		#endregion

		#region GetSaveData

		/// <summary>
		/// Returns the live save object; changes made through it bypass the dirty flag.
		/// </summary>
		public static obritia.Game.JDSaveData_v1 GetSaveData()
		{
			return _saveData;
		}

		#endregion

		private static obritia.Common.GuildInfo _guildInfo = null;
		private static obritia.Common.GuildMemberInfo _guildMemberInfo = null;

		/// <summary>
		/// Clearing the guild also blanks the guild name and language on the local player's info,
		/// when that player and info exist.
		/// </summary>
		public static void SetGuildInfo(obritia.Common.GuildInfo guildInfo)
		{
			_guildInfo = guildInfo;
			if (null == _guildInfo)
			{
				TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
				if (null != localPC && null != localPC._info)
				{
					localPC._info.simpleInfo.guildName = string.Empty;
					localPC._info.simpleInfo.guildLangId = (Lang)0;
				}
			}
		}

		public static void SetGuildInfo(obritia.Common.GuildInfo guildInfo, obritia.Common.GuildMemberInfo guildMemberInfo)
		{
			_guildInfo = guildInfo;
			_guildMemberInfo = guildMemberInfo;

			// This overload blanks the local player's guild fields only when both guild and member
			// info are null.
			if (null == _guildInfo && null == _guildMemberInfo)
			{
				TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
				if (null != localPC && null != localPC._info)
				{
					localPC._info.simpleInfo.guildName = string.Empty;
					localPC._info.simpleInfo.guildLangId = (Lang)0;
				}
			}
		}

		public static obritia.Common.GuildInfo GetGuildInfo()
		{
			return _guildInfo;
		}

		public static obritia.Common.GuildMemberInfo GetGuildMemberInfo()
		{
			return _guildMemberInfo;
		}

		public static bool IsGuildMember()
		{
			// Any authLevel other than "I" counts as a member; no member info means false.
			if (null != _guildMemberInfo)
				return _guildMemberInfo.authLevel != "I";
			return false;
		}

		private static obritia.Game.EnterRoomAns.DailyContext _dailyRewardContext = null;
		private static obritia.Game.EnterRoomAns.DailyContext _returnRewardContext = null;

		public static void SetDailyRewardInfo(obritia.Game.EnterRoomAns.DailyContext dContext, obritia.Game.EnterRoomAns.DailyContext rContext)
		{
			_dailyRewardContext = dContext;
			_returnRewardContext = rContext;
		}

		public static obritia.Game.EnterRoomAns.DailyContext GetDailyRewardInfo()
		{
			return _dailyRewardContext;
		}

		public static obritia.Game.EnterRoomAns.DailyContext GetReturnRewardInfo()
		{
			return _returnRewardContext;
		}

		/// <summary>
		/// Returns true as soon as any new-marked item in the selected inventory belongs to one of
		/// the given categories; an empty argument list returns false.
		/// </summary>
		public static bool IsNewItemCategory(params TorchItemDef.ItemCategory[] i_arCategory)
		{
			foreach (TorchItemDef.ItemCategory cateEntry in i_arCategory)
			{
				// Checks every category against every new-marked item. New iids no longer in the
				// inventory are skipped; the rest are expected to have table data.
				foreach (ulong iid in _selCharData.newItemIIDs)
				{
					obritia.Common.ItemInfo itemInfo = GetSelCharItem(iid);

					if (itemInfo != null && cateEntry == TorchItemManager.Instance.GetItemData(itemInfo.itemType).category)
					{
						return true;
					}
				}
			}
			return false;
		}

		public static List<obritia.Login.LoginAns.SelectServer> GetSelectServerList()
		{
			return _selectServer;
		}

		public static void SetSelectServer(obritia.Login.LoginAns i_ans)
		{
			// Keeps a reference to the answer's list rather than a copy.
			_selectServer = i_ans.selectServerList;
		}
	}
}
