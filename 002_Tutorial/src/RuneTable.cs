/*
 * Holds two lookup lists indexed by grade, supplied through Init. Queries return 0 when a list was
 * never set or the grade is past its end.
 */
using System.Collections.Generic;

// 룬 관련해서 서버에서 상수로 가져오는 데이터 (기본 값에서)
public class RuneTable 
{
    private static List<uint> _runeBreakMatCounts;
    private static List<uint> _runeUnequipNeedGolds;

    /// <summary>
    /// A null or empty argument is ignored, so a list set earlier stays in place.
    /// </summary>
    public static void Init(List<uint> runeBreakMatCounts, List<uint> runeUnequipNeedGolds)
    {
        if (null != runeBreakMatCounts && runeBreakMatCounts.Count > 0)
        {
            _runeBreakMatCounts = runeBreakMatCounts;
        }

        if (null != runeUnequipNeedGolds && runeUnequipNeedGolds.Count > 0)
        {
            _runeUnequipNeedGolds = runeUnequipNeedGolds;
        }
    }

    /// <summary>
    /// Example: with counts [1,3,5], grade 2 gives 5 and grade 3 gives 0.
    /// </summary>
    public static uint GetBreakRuneResultMaterialCount(int grade)
    {
        if (null == _runeBreakMatCounts)
        {
            return 0;
        }
        if (grade >= _runeBreakMatCounts.Count)
        {
            return 0;
        }

        return _runeBreakMatCounts[grade];
    }

    public static uint GetUnequipRuneGold(int grade)
    {
        if (null == _runeUnequipNeedGolds)
        {
            return 0;
        }
        if (grade >= _runeUnequipNeedGolds.Count)
        {
            return 0;
        }

        return _runeUnequipNeedGolds[grade];
    }
}
