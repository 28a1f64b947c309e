/*
 * Converts experience to a level and back, and gives per-level armor, resistance, HP and MP
 * through static methods over fixed tables. GetLevel and GetExp share the same boundaries: the
 * minimum experience that GetExp gives for level n is the threshold that GetLevel must pass to
 * reach n, so both tables have to be edited together. HP and MP come from a per-race BaseStat that
 * GetBaseStat builds on the first request and keeps in a static cache. Later calls for the same
 * race read that cached entry.
 */
using System.Collections;
using PridaRix;
using UnityEngine;

namespace PridaRix
{
	/// <summary>
	/// The class holds no instance state. Every member except the empty constructor is static, so
	/// callers use the class name directly.
	/// </summary>
	class JDLevelUpTable
	{
		public JDLevelUpTable()
		{
		}


        /// <summary>
        /// GetBaseStat fills this cache lazily, keyed by race id. Entries are added once and are
        /// never replaced or removed in this class.
        /// </summary>
        static Hashtable	_baseStats = new Hashtable();		// 직업별 스텟 정보

		/// <summary>
		/// Walks the thresholds in ascending order and returns at the first one the experience is
		/// below, so each threshold is the first experience value of the next level. For example,
		/// 149 gives 1, 150 gives 2, and anything at or above 19960260 gives 65, the same cap that
		/// GetMaxLevel reports.
		/// </summary>
		public static uint GetLevel(uint exp)
		{			
			if ( exp < 0 ) { return 0; }
			else if ( exp < 150 ) { return 1; }
			else if ( exp < 600 ) { return 2; }
			else if ( exp < 1500 ) { return 3; }
			else if ( exp < 2700 ) { return 4; }
			else if ( exp < 5000 ) { return 5; }
			else if ( exp < 9000 ) { return 6; }
			else if ( exp < 15860 ) { return 7; }
			else if ( exp < 24820 ) { return 8; }
			else if ( exp < 36160 ) { return 9; }
			else if ( exp < 50160 ) { return 10; }
			else if ( exp < 67100 ) { return 11; }
			else if ( exp < 87260 ) { return 12; }
			else if ( exp < 110920 ) { return 13; }
			else if ( exp < 138360 ) { return 14; }
			else if ( exp < 169860 ) { return 15; }
			else if ( exp < 205700 ) { return 16; }
			else if ( exp < 246160 ) { return 17; }
			else if ( exp < 291520 ) { return 18; }
			else if ( exp < 342060 ) { return 19; }
			else if ( exp < 398060 ) { return 20; }
			else if ( exp < 459800 ) { return 21; }
			else if ( exp < 527560 ) { return 22; }
			else if ( exp < 601620 ) { return 23; }
			else if ( exp < 682260 ) { return 24; }
			else if ( exp < 769760 ) { return 25; }
			else if ( exp < 864400 ) { return 26; }
			else if ( exp < 966460 ) { return 27; }
			else if ( exp < 1076220 ) { return 28; }
			else if ( exp < 1193960 ) { return 29; }
			else if ( exp < 1319960 ) { return 30; }
			else if ( exp < 1454500 ) { return 31; }
			else if ( exp < 1597860 ) { return 32; }
			else if ( exp < 1750320 ) { return 33; }
			else if ( exp < 1912160 ) { return 34; }
			else if ( exp < 2083660 ) { return 35; }
			else if ( exp < 2265100 ) { return 36; }
			else if ( exp < 2456760 ) { return 37; }
			else if ( exp < 2658920 ) { return 38; }
			else if ( exp < 2871860 ) { return 39; }
			else if ( exp < 3095860 ) { return 40; }
			else if ( exp < 3331200 ) { return 41; }
			else if ( exp < 3578160 ) { return 42; }
			else if ( exp < 3837020 ) { return 43; }
			else if ( exp < 4108060 ) { return 44; }
			else if ( exp < 4391560 ) { return 45; }
			else if ( exp < 4687800 ) { return 46; }
			else if ( exp < 4997060 ) { return 47; }
			else if ( exp < 5319620 ) { return 48; }
			else if ( exp < 5655760 ) { return 49; }
			else if ( exp < 6005760 ) { return 50; }
			else if ( exp < 6786060 ) { return 51; }
			else if ( exp < 7597260 ) { return 52; }
			else if ( exp < 8439960 ) { return 53; }
			else if ( exp < 9314760 ) { return 54; }
			else if ( exp < 10222260 ) { return 55; }
			else if ( exp < 11163060 ) { return 56; }
			else if ( exp < 12137760 ) { return 57; }
			else if ( exp < 13146960 ) { return 58; }
			else if ( exp < 14191260 ) { return 59; }
			else if ( exp < 15271260 ) { return 60; }
			else if ( exp < 16387560 ) { return 61; }
			else if ( exp < 17540760 ) { return 62; }
			else if ( exp < 18731460 ) { return 63; }
			else if ( exp < 19960260 ) { return 64; }
			else return 65;
		}

		/// <summary>
		/// This must match the last level GetLevel returns and the last case GetExp accepts, so
		/// raising the cap means extending both tables.
		/// </summary>
		public static uint GetMaxLevel()
		{
			return 65;
		}

		/// <summary>
		/// Writes the inclusive experience range of a level into the two ref arguments and returns
		/// true. For level 0 or any level above 65 it returns false and leaves both arguments
		/// unchanged. Each maxExp is one less than the next level's minExp, so level 2 covers 150
		/// to 599, which matches GetLevel's thresholds.
		/// </summary>
		public static bool GetExp( uint level, ref uint minExp, ref uint maxExp )
		{
			switch(level)
			{
			case 1:  minExp = 0;	maxExp = 149;	break;
			case 2:  minExp = 150;	maxExp = 599;	break;
			case 3:  minExp = 600;	maxExp = 1499;	break;
			case 4:  minExp = 1500;	maxExp = 2699;	break;
			case 5:  minExp = 2700;	maxExp = 4999;	break;
			case 6:  minExp = 5000;	maxExp = 8999;	break;
			case 7:  minExp = 9000;	maxExp = 15859;	break;
			case 8:  minExp = 15860;	maxExp = 24819;	break;
			case 9:  minExp = 24820;	maxExp = 36159;	break;
			case 10:  minExp = 36160;	maxExp = 50159;	break;
			case 11:  minExp = 50160;	maxExp = 67099;	break;
			case 12:  minExp = 67100;	maxExp = 87259;	break;
			case 13:  minExp = 87260;	maxExp = 110919;	break;
			case 14:  minExp = 110920;	maxExp = 138359;	break;
			case 15:  minExp = 138360;	maxExp = 169859;	break;
			case 16:  minExp = 169860;	maxExp = 205699;	break;
			case 17:  minExp = 205700;	maxExp = 246159;	break;
			case 18:  minExp = 246160;	maxExp = 291519;	break;
			case 19:  minExp = 291520;	maxExp = 342059;	break;
			case 20:  minExp = 342060;	maxExp = 398059;	break;
			case 21:  minExp = 398060;	maxExp = 459799;	break;
			case 22:  minExp = 459800;	maxExp = 527559;	break;
			case 23:  minExp = 527560;	maxExp = 601619;	break;
			case 24:  minExp = 601620;	maxExp = 682259;	break;
			case 25:  minExp = 682260;	maxExp = 769759;	break;
			case 26:  minExp = 769760;	maxExp = 864399;	break;
			case 27:  minExp = 864400;	maxExp = 966459;	break;
			case 28:  minExp = 966460;	maxExp = 1076219;	break;
			case 29:  minExp = 1076220;	maxExp = 1193959;	break;
			case 30:  minExp = 1193960;	maxExp = 1319959;	break;
			case 31:  minExp = 1319960;	maxExp = 1454499;	break;
			case 32:  minExp = 1454500;	maxExp = 1597859;	break;
			case 33:  minExp = 1597860;	maxExp = 1750319;	break;
			case 34:  minExp = 1750320;	maxExp = 1912159;	break;
			case 35:  minExp = 1912160;	maxExp = 2083659;	break;
			case 36:  minExp = 2083660;	maxExp = 2265099;	break;
			case 37:  minExp = 2265100;	maxExp = 2456759;	break;
			case 38:  minExp = 2456760;	maxExp = 2658919;	break;
			case 39:  minExp = 2658920;	maxExp = 2871859;	break;
			case 40:  minExp = 2871860;	maxExp = 3095859;	break;
			case 41:  minExp = 3095860;	maxExp = 3331199;	break;
			case 42:  minExp = 3331200;	maxExp = 3578159;	break;
			case 43:  minExp = 3578160;	maxExp = 3837019;	break;
			case 44:  minExp = 3837020;	maxExp = 4108059;	break;
			case 45:  minExp = 4108060;	maxExp = 4391559;	break;
			case 46:  minExp = 4391560;	maxExp = 4687799;	break;
			case 47:  minExp = 4687800;	maxExp = 4997059;	break;
			case 48:  minExp = 4997060;	maxExp = 5319619;	break;
			case 49:  minExp = 5319620;	maxExp = 5655759;	break;
			case 50:  minExp = 5655760;	maxExp = 6005759;	break;
			case 51:  minExp = 6005760;	maxExp = 6786059;	break;
			case 52:  minExp = 6786060;	maxExp = 7597259;	break;
			case 53:  minExp = 7597260;	maxExp = 8439959;	break;
			case 54:  minExp = 8439960;	maxExp = 9314759;	break;
			case 55:  minExp = 9314760;	maxExp = 10222259;	break;
			case 56:  minExp = 10222260;	maxExp = 11163059;	break;
			case 57:  minExp = 11163060;	maxExp = 12137759;	break;
			case 58:  minExp = 12137760;	maxExp = 13146959;	break;
			case 59:  minExp = 13146960;	maxExp = 14191259;	break;
			case 60:  minExp = 14191260;	maxExp = 15271259;	break;
			case 61:  minExp = 15271260;	maxExp = 16387559;	break;
			case 62:  minExp = 16387560;	maxExp = 17540759;	break;
			case 63:  minExp = 17540760;	maxExp = 18731459;	break;
			case 64:  minExp = 18731460;	maxExp = 19960259;	break;
			// GetLevel has no threshold above 19960260, so it keeps returning 65 for experience
			// past this maxExp as well.
			case 65:  minExp = 19960260;	maxExp = 21227759;	break;
			default: return false;
			}
			return true;
		}

		// 리턴값 : 기본 보호력
		public static uint GetBaseArmor( uint level )
		{
			switch ( level )
			{
			case 1:  return 33;
			case 2:  return 66;
			case 3:  return 99;
			case 4:  return 132;
			case 5:  return 165;
			case 6:  return 198;
			case 7:  return 231;
			case 8:  return 264;
			case 9:  return 297;
			case 10:  return 335;
			case 11:  return 373;
			case 12:  return 411;
			case 13:  return 449;
			case 14:  return 487;
			case 15:  return 525;
			case 16:  return 563;
			case 17:  return 601;
			case 18:  return 639;
			case 19:  return 677;
			case 20:  return 720;
			case 21:  return 763;
			case 22:  return 806;
			case 23:  return 849;
			case 24:  return 892;
			case 25:  return 935;
			case 26:  return 978;
			case 27:  return 1021;
			case 28:  return 1064;
			case 29:  return 1107;
			case 30:  return 1155;
			case 31:  return 1203;
			case 32:  return 1251;
			case 33:  return 1299;
			case 34:  return 1347;
			case 35:  return 1395;
			case 36:  return 1443;
			case 37:  return 1491;
			case 38:  return 1539;
			case 39:  return 1587;
			case 40:  return 1640;
			case 41:  return 1693;
			case 42:  return 1746;
			case 43:  return 1799;
			case 44:  return 1852;
			case 45:  return 1905;
			case 46:  return 1958;
			case 47:  return 2011;
			case 48:  return 2064;
			case 49:  return 2117;
			case 50:  return 2175;
			case 51:  return 2233;
			case 52:  return 2291;
			case 53:  return 2349;
			case 54:  return 2407;
			case 55:  return 2465;
			case 56:  return 2523;
			case 57:  return 2581;
			case 58:  return 2639;
			case 59:  return 2697;
			case 60:  return 2760;
			case 61:  return 2823;
			case 62:  return 2886;
			case 63:  return 2949;
			case 64:  return 3012;
			case 65:  return 3075;
			}
			// Any level without a case, including 0 and anything above 65, gets the level-65
			// armor.
			return 3075;
		}

		// 리턴값 : 저항 
		public static uint GetBaseResist(uint level)
		{
			switch ( level )
			{
			case 1:  return 20;
			case 2:  return 20;
			case 3:  return 20;
			case 4:  return 20;
			case 5:  return 20;
			case 6:  return 20;
			case 7:  return 20;
			case 8:  return 20;
			case 9:  return 20;
			case 10:  return 21;
			case 11:  return 22;
			case 12:  return 23;
			case 13:  return 24;
			case 14:  return 25;
			case 15:  return 26;
			case 16:  return 27;
			case 17:  return 28;
			case 18:  return 29;
			case 19:  return 30;
			case 20:  return 32;
			case 21:  return 34;
			case 22:  return 36;
			case 23:  return 38;
			case 24:  return 40;
			case 25:  return 42;
			case 26:  return 44;
			case 27:  return 46;
			case 28:  return 48;
			case 29:  return 50;
			case 30:  return 53;
			case 31:  return 56;
			case 32:  return 59;
			case 33:  return 62;
			case 34:  return 65;
			case 35:  return 68;
			case 36:  return 71;
			case 37:  return 74;
			case 38:  return 77;
			case 39:  return 80;
			case 40:  return 84;
			case 41:  return 88;
			case 42:  return 92;
			case 43:  return 96;
			case 44:  return 100;
			case 45:  return 104;
			case 46:  return 108;
			case 47:  return 112;
			case 48:  return 116;
			case 49:  return 120;
			case 50:  return 125;
			case 51:  return 130;
			case 52:  return 135;
			case 53:  return 140;
			case 54:  return 145;
			case 55:  return 150;
			case 56:  return 155;
			case 57:  return 160;
			case 58:  return 165;
			case 59:  return 170;
			case 60:  return 176;
			case 61:  return 182;
			case 62:  return 188;
			case 63:  return 194;
			case 64:  return 200;
			case 65:  return 206;
			}
			// Unlisted levels, including 0 and anything above 65, fall back to the level-65
			// resistance.
			return 206;
		}

		// 최대 체력
		public static uint GetMaxHp(TorchRaceContext.eRaceID objectType, uint level)
		{
			TorchRaceContext.BaseStat		baseStat = GetBaseStat(objectType);
			return baseStat.baseHp + (level-1)*baseStat.hpUnit;
		}

		// 최대 마나
		public static uint GetMaxMp(TorchRaceContext.eRaceID objectType, uint level)
		{
			TorchRaceContext.BaseStat		baseStat = GetBaseStat(objectType);
			// Uses the same linear growth as HP, but from baseMp with mpUnit per level. For race 1
			// at level 10 this is 80 + 9 * 5 = 125.
			uint			value = (uint)baseStat.baseMp + (level-1)*baseStat.mpUnit;
			// Caps the result at maxMp. Race 1 at level 20 would get 80 + 19 * 5 = 175, which is
			// cut to 150. Mathf.Min is called with ints here, so both values are cast before the
			// comparison and the result is cast back.
			return (uint)Mathf.Min( (int)value , (int)baseStat.maxMp );
		}

		/// <summary>
		/// Returns the cached BaseStat for a race. If none is cached, it builds one from the
		/// hard-coded values below, stores it in _baseStats and returns it, so later calls for the
		/// same id take the cache path.
		/// </summary>
		public static TorchRaceContext.BaseStat GetBaseStat(TorchRaceContext.eRaceID objectType)
		{
			if( _baseStats.ContainsKey(objectType) )
				return (TorchRaceContext.BaseStat)_baseStats[objectType];
			else
			{
				TorchRaceContext.BaseStat	baseStat = new TorchRaceContext.BaseStat();
				baseStat.objectType = objectType;


				// The switch is on the numeric race id, and only ids 1 to 5 have values. Any other
				// id skips every case, so its BaseStat leaves the switch with only objectType
				// assigned here.
				switch ( (uint)objectType )
				{
				// Race 1 has the highest HP growth and base HP together with race 5, the lowest
				// attack unit and the highest defense unit.
				case 1:
					{
						baseStat.hpUnit = 90;
						baseStat.mpUnit = 5;
						baseStat.attUnit = 1;
						baseStat.defUnit = 2;
						baseStat.attSpeed = 1;
						baseStat.movSpeed = 1;
						baseStat.baseHp = 300;
						baseStat.baseMp = 80;
						baseStat.maxMp = 150;
					}
					break;

				// Race 2 has the highest attack unit, 2.5, with middle HP growth and base HP.
				case 2:
					{
						baseStat.hpUnit = 70;
						baseStat.mpUnit = 5;
						baseStat.attUnit = 2.5f;
						baseStat.defUnit = 1;
						baseStat.attSpeed = 1;
						baseStat.movSpeed = 1;
						baseStat.baseHp = 250;
						baseStat.baseMp = 80;
						baseStat.maxMp = 150;
					}
					break;

				// Races 3 and 4 use identical values in every field, so changing one of them
				// without the other makes them diverge.
				case 3:
					{
						baseStat.hpUnit = 65;
						baseStat.mpUnit = 5;
						baseStat.attUnit = 2f;
						baseStat.defUnit = 1;
						baseStat.attSpeed = 1;
						baseStat.movSpeed = 1;
						baseStat.baseHp = 220;
						baseStat.baseMp = 80;
						baseStat.maxMp = 150;
					}
					break;

				case 4:
					{
						baseStat.hpUnit = 65;
						baseStat.mpUnit = 5;
						baseStat.attUnit = 2f;
						baseStat.defUnit = 1;
						baseStat.attSpeed = 1;
						baseStat.movSpeed = 1;
						baseStat.baseHp = 220;
						baseStat.baseMp = 80;
						baseStat.maxMp = 150;
					}
					break;

				// Race 5 shares race 1's HP figures but splits attack and defense evenly at 1.5
				// each.
				case 5:
					{
						baseStat.hpUnit = 90;
						baseStat.mpUnit = 5;
						baseStat.attUnit = 1.5f;
						baseStat.defUnit = 1.5f;
						baseStat.attSpeed = 1;
						baseStat.movSpeed = 1;
						baseStat.baseHp = 300;
						baseStat.baseMp = 80;
						baseStat.maxMp = 150;
					}
					break;
				}

				// The entry is stored even for ids with no case, so later calls for such an id get
				// back the same partly filled stat.
				_baseStats.Add(objectType, baseStat);

				return baseStat;
			}
		}
	}
}
