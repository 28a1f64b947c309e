/*
 * Fills one reward list row with the rank range a band covers and the names of its reward items.
 * The range is derived from this band's rankMax and the previous band's rankMax, or from rank 1
 * for the first band.
 */
using UnityEngine;
using obritia.Game;
using obritia.Common;
using PridaRix;

public class RankRewardListItemContainer : UIListItemContainer
{
	public SpriteText _txtRankRange;
	public SpriteText _txtRewardList;
	
	// data
	RankRewardList.RewardPerRank _prevRankReward;
	RankRewardList.RewardPerRank _reward;
	
	public void Init(RankRewardList.RewardPerRank prevRankReward, RankRewardList.RewardPerRank curRankReward)
	{
		_prevRankReward = prevRankReward;
		_reward = curRankReward;
		
		_txtRankRange.Text = rankRangeString();
		_txtRewardList.Text = rewardListString();
		
		ScanChildren();
	}
	
	string getRankString(uint rank)
	{
		// Only ranks 1 to 3 in English get ordinal suffixes; every other rank uses the number
		// followed by the localized rank unit.
		if (rank >= 1 && rank <= 3)
		{
			// 언어가 영어 일 때에 한해서, 1,2,3 등의 이름을 로컬라이징한다.
			if (TorchStringTable.Instance.GetLangId() == Lang.LANG_EN_US)
			{
				switch (rank)
				{
				case 1: return "1st";
				case 2: return "2nd";
				case 3: return "3rd";
				}
			}
		}
		
		return string.Format("{0}{1}", rank, TorchStringTable.Instance.GetString("rank_unit"));
	}

	string rankRangeString()
	{
		string strRank1 = string.Empty;
		string strRank2 = string.Empty;
		string rangeDelimiter = (TorchStringTable.Instance.GetLangId() == Lang.LANG_EN_US) ? "-" : "~";	// 언어별로 다른 구분자 사용.
		
		if (_reward.percent == false)
		{
			strRank2 = getRankString(_reward.rankMax);
			
			if (_prevRankReward == null)
			{
				if (_reward.rankMax != 1)
					strRank1 = getRankString(1);
			}
			else
			{
				// With a previous max of 3 and this max of 10, the range runs from 4 to 10; with
				// this max at 4 there is no gap, so only the single rank is shown.
				if (_prevRankReward.rankMax+1 < _reward.rankMax)
					strRank1 = getRankString(_prevRankReward.rankMax+1);
			}
			
			if (strRank1.Length > 0)
				return strRank1 + rangeDelimiter + strRank2;
			return strRank2;
		}
		
		// 상위 n %
		return rangeDelimiter + _reward.rankMax + "%";
	}
	
	string rewardListString()
	{
		string str = string.Empty;

		int itemCount = _reward.rewardItem.Count;
		for (int i=0; i < itemCount; ++i)
		{
			ItemInfo item = _reward.rewardItem[i];
			 TorchItemDef.ItemData itemData = JDItemTable.GetItemData(item.itemType);
			 if (itemData == null)
			 	continue;
			
			str += TorchColorTag.PrefixedColoredItemName(itemData, item);
			if (i != itemCount-1)
			{
				str += " / ";
			}
		}
	
		return str;
	}
}
