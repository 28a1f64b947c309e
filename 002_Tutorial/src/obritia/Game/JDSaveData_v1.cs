/*
 * Data holder for saved game state: a list of per-character records plus a current character
 * number, a last run day and a star-grade flag. Each PerCharData keeps level and exp in SecureUInt
 * fields, converting to and from uint in its properties. Lists are created with the object and
 * exposed through getter-only properties, so callers change their contents in place but cannot
 * replace them. The dirty flags and the new item and rune id lists carry no logic here; nothing in
 * this class sets or clears them.
 */
using System.Collections.Generic;
using UnityEngine;
using SecureTypeForUnity;

using obritia.Common;

namespace obritia.Game
{
	public class JDSaveData_v1 {
		public class PerCharData {
			/// <summary>
			/// Each list starts empty, and because no property replaces a list, the class itself
			/// never makes one null.
			/// </summary>
			private List<SetItemInfo> 	_setItemInfos = new List<SetItemInfo>();
			private string 				_name;
			private Lang 				_langId;
			/// <summary>
			/// Starts from 0 through a conversion to SecureUInt; the level and exp getters cast
			/// back to uint.
			/// </summary>
			private SecureUInt 			_level = 0;
			private SecureUInt 			_exp = 0;
			private List<ItemInfo> 		_items = new List<ItemInfo>();
			private uint 				_classType;
			private uint 				_slotNo;
			private List<SkillInfo>		_skills = new List<SkillInfo>();
			private List<RuneInfo>		_runes = new List<RuneInfo>();
			private uint				_curStageNo;
			private bool				_dirtyInven;
			private bool				_dirtySkill;
			private uint				_charNo;
			private List<StageInfo>		_stages = new List<StageInfo>();
			private uint				_invenSize;
			private List<uint>			_relocDirtySkills = new List<uint>();

			/// <summary>
			/// Ids of newly gained items and runes, held as 64-bit values separate from the items
			/// and runes lists.
			/// </summary>
			private List<ulong>			_newItemIIDs = new List<ulong>();
			private List<ulong>			_newRuneIIDs = new List<ulong>();

			private uint				_runeSetNo;


			public List<SetItemInfo> setItemInfos
			{
				get { return _setItemInfos; }
			}

			public Lang langId {
				get { return _langId; } 
				set { _langId = value; }
			}
			
			public string name {			
				get { return _name; }
				set { _name = value; }
			}

			public uint level {			
				get { return (uint)_level; }
				set { _level = value; }
			}

			public uint exp {
				get { return (uint)_exp; }
				set { _exp = value; }
			}

			public List<ItemInfo> items {
				get { return _items; }
			}

			public uint classType {
				get { return _classType; }
				set { _classType = value; }
			}

			public uint slotNo {
				get { return _slotNo; }
				set { _slotNo = value; }
			}

			public List<SkillInfo> skills {
				get { return _skills; }
			}
			
			public List<RuneInfo> runes {
				get { return _runes; }
			}

			public uint curStageNo {
				get { return _curStageNo; }
				set { _curStageNo = value; }
			}

			public bool dirtyInven {
				get { return _dirtyInven; }
				set { _dirtyInven = value; }
			}

			public bool dirtySkill {
				get { return _dirtySkill; }
				set { _dirtySkill = value; }
			}

			public uint charNo {
				get { return _charNo; }
				set { _charNo = value; }
			}

			public List<StageInfo> stages {
				get { return _stages; }
			}

			public uint invenSize {
				get { return _invenSize; }
				set { _invenSize = value; }
			}

			public List<uint> relocDirtySkills {
				get { return _relocDirtySkills; }
			}

			public List<ulong>	newItemIIDs {
				get { return _newItemIIDs; }
			}

			public List<ulong> newRuneIIDs {
				get { return _newRuneIIDs; }
			}

			public uint runeSetNo {
				get { return _runeSetNo; }
				set { _runeSetNo = value; }
			}
		}
		
		
		/// <summary>
		/// curCharNo is stored on its own and is not checked against this list.
		/// </summary>
		private List<PerCharData> 	_chars = new List<PerCharData>();
		private uint			 	_curCharNo;
		private uint				_lastRunDay;
		private bool				_recvStarGrade;
		
		/// <summary>
		/// Leaves every field at its default: an empty character list, zeros and false.
		/// </summary>
		public JDSaveData_v1() { 
		}

		public List<PerCharData> chars {
			get { return _chars; }	
		}
		
		public uint curCharNo	{ 			
			set { _curCharNo = value; } 
			get { return _curCharNo;  }
		}

		public uint lastRunDay {
			set { _lastRunDay = value; } 
			get { return _lastRunDay;  }
		}

		public bool recvStarGrade {
			set { _recvStarGrade = value; } 
			get { return _recvStarGrade;  }
		}
		
		
	}

} // end namespace
