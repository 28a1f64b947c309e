/*
 * Accumulates experience per MobInfo key in a lazily created singleton. AddExp either starts an
 * entry with a count of one or replaces it with one whose count and total are raised, while race
 * and original experience are overwritten by the latest call. Clear empties the table, and
 * DebugLog has no body.
 */
using System.Collections.Generic;
using obritia.Common;

public class DebugExpManager
{
	public struct stElement
	{
		public int nCount;
        public int nTotalExp;
        public TorchRaceContext.eRaceID m_eRaceID;
        public int nOriExp;
        public stElement(int nExp, TorchRaceContext.eRaceID i_eRaceID, int i_nOriExp)
        {
            nOriExp = i_nOriExp;
            nCount = 1;
            m_eRaceID = i_eRaceID;
            nTotalExp = nExp;
        }

        public stElement(int i_nCount, int nExp, TorchRaceContext.eRaceID i_eRaceID, int i_nOriExp)
        {
            nOriExp = i_nOriExp;
            m_eRaceID = i_eRaceID;
            nCount = i_nCount;
            nTotalExp = nExp;
        }
	}
	Dictionary<MobInfo, stElement> m_dicDebugExpt = new Dictionary<MobInfo, stElement>();

    private DebugExpManager()
	{

	}

    private static DebugExpManager _instance = null;
    public static DebugExpManager Instance
	{
		get
		{
			if (_instance == null)
			{
                _instance = new DebugExpManager();
			}

			return _instance;
		}
	}

	public void AddExp(MobInfo i_cMobInfo, int nExp, TorchRaceContext.eRaceID i_eRaceID, int i_nOriExp)
	{
		if (!m_dicDebugExpt.ContainsKey(i_cMobInfo))
		{
			m_dicDebugExpt[i_cMobInfo] = new stElement(nExp, i_eRaceID, i_nOriExp);
		}
		else
		{
            // stElement is a struct, so the entry is rebuilt and stored back instead of being
            // changed in place; e.g. count 2 and total 30, plus nExp 10, becomes count 3 and total
            // 40.
            m_dicDebugExpt[i_cMobInfo] = new stElement(m_dicDebugExpt[i_cMobInfo].nCount + 1, m_dicDebugExpt[i_cMobInfo].nTotalExp + nExp, i_eRaceID, i_nOriExp);
		}
	}

	public void Clear()
	{
		m_dicDebugExpt.Clear();
	}

	public void DebugLog()
	{
	}
}
