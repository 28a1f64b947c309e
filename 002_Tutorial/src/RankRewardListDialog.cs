/*
 * Shows a modal list of rewards per rank for one ranking type. Show picks the title from the type,
 * places the dialog and registers it as top-most, hides the item template, and starts a coroutine
 * that requests the list from the server. The answer becomes one list item per rank band, and each
 * item is given the previous band so it can print where its range starts. Closing hides the modal,
 * unregisters it and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Game;
using obritia.Common;

public class RankRewardListDialog : MonoBehaviour
{
	// UI
	public UIButton			_btnBackground;
	public UIScrollList		_scrItems;
	public GameObject		_prefabItem;
	
	// data
	RankType				_rankType;
	
	void Awake()
	{
	}
	
	public void Show(RankType rankType)
	{
		string title;
		switch (rankType)
		{
		case RankType.RANK_USER_DEATH_MATCH:
			title = TorchStringTable.Instance.GetString("deathmatch_user_rank_reward");
			break;
		case RankType.RANK_GUILD_DEATH_MATCH:
			title = TorchStringTable.Instance.GetString("deathmatch_guild_rank_reward");
			break;
		case RankType.RANK_USER_BOSS_RAID:
			title = TorchStringTable.Instance.GetString("bossraid_user_rank_reward");
			break;
		case RankType.RANK_GUILD_BOSS_RAID:
			title = TorchStringTable.Instance.GetString("bossraid_guild_rank_reward");
			break;
		default:
			// Any other rank type closes and destroys the dialog before anything is shown or
			// requested.
			OnBtnClose();   // invalid type..
			return;
		}

		_rankType = rankType;
		
		_btnBackground.Text = title;
		EZScreenPlacement sp = _btnBackground.gameObject.GetComponent<EZScreenPlacement>();
		sp.PositionOnScreen();
		
		UIRootController.ShowLikeModal (transform, true);
		UIManager.instance.SetTopMostCtrl(transform, new UIManager.OnTopMostCtrlChanged(OnClickBackButton));
		
		// The template stays inactive while waiting; it is switched on only briefly while items
		// are cloned from it.
		_prefabItem.SetActiveRecursively(false);
		
		StartCoroutine(Process_GetRankRewardList());
	}

	IEnumerator Process_GetRankRewardList()
    {
        TorchSpinner.Instance.ShowSpinner(true);
            
        RPCContext context = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_RankRewardListReq(context, _rankType));

		TorchSpinner.Instance.ShowSpinner(false);
        // Transport failures, user error codes and errors in the answer body are each reported
        // separately, and each one stops the flow.
        if (context._errorCode == RPCContext.RPCError.NoError)
        {
            if (context._userErrorCode != 0)
            {
            	ErrorDialog.ShowCommonError((ErrorCode)context._userErrorCode);
            	yield break;
            }
            
            RankRewardListAns ans;
            ans = Network.Instance.Deserialize<RankRewardListAns>(context._ans);
			HandleRankRewardListAns(ans);
        }
        else
        {
            if (ErrorDialog.CheckDefaultError(context._errorCode, null))
                yield break;
        }
    }
	
	void HandleRankRewardListAns(RankRewardListAns ans)
	{
		if (ans.errorCode != 0)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			return;
		}

		// 아이템 재활성화.
		_prefabItem.SetActiveRecursively(true);
		
		int count = ans.rewards.rewards.Count;
		for (int i=0; i < count; ++i)
		{
			// The first band has no predecessor, so its item gets null and treats its range as
			// starting at rank 1.
			RankRewardList.RewardPerRank prevRankReward = (i == 0) ? null : ans.rewards.rewards[i-1];
			RankRewardList.RewardPerRank curRankReward = ans.rewards.rewards[i];
			RankRewardListItemContainer ctrl = _scrItems.CreateItem(_prefabItem) as RankRewardListItemContainer;
			ctrl.Init(prevRankReward, curRankReward);
		}

		_prefabItem.SetActiveRecursively(false);
	}

	void OnClickBackButton(Transform topMostCtrl)
	{
		// The back callback fires for whatever control is top-most, so the dialog closes only when
		// that control is this one.
		if (transform == topMostCtrl)
			OnBtnClose();
	}
	
	void OnBtnClose()
	{
		UIRootController.ShowLikeModal(transform, false);
		UIManager.instance.RemoveTopMostCtrl(transform);
		Destroy(gameObject);	// no pool!
	}
}
