/*
 * Shows last season's rank and its reward items in a modal dialog, and claims the reward on
 * request. Show fills the texts, adds an icon row for each reward item found in the item table,
 * and positions the dialog. OnBtnRecvReward sends a request and waits for its callback for up to
 * RECV_TIMEOUT_SEC seconds. If an answer arrives, the dialog closes and is destroyed; otherwise a
 * request-failed error is shown and the dialog stays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using obritia.Game;
using obritia.Common;
using PridaRix;

public class RecvRankRewardDialog : MonoBehaviour
{
	// UI
	public UIButton			_btnBackground;
	public UIButton			_btnRecvReward;
	public SpriteText		_txtDesc;
	public SpriteText		_txtRank;
	public UIScrollList		_scrItems;
	public GameObject		_prefabItem;

	bool _isUserRankReward;

	void Awake()
	{
	}
	
	public void Show(bool isUserRankReward, RankReward rankReward)
	{
		_btnBackground.Text = isUserRankReward ?
		    TorchStringTable.Instance.GetString("user_rank_reward") :
			TorchStringTable.Instance.GetString("guild_rank_reward");

		_txtDesc.Text = TorchStringTable.Instance.GetString("prev_season_rank_reward_desc");

		// rankPer is printed with one decimal, so 12.345 becomes "12.3".
		_txtRank.Text = string.Format(TorchStringTable.Instance.GetString("rank_per_a_b"), rankReward.rank, rankReward.rankPer.ToString("0.0"));
		_btnRecvReward.Text = TorchStringTable.Instance.GetString("reward_recv");

		_isUserRankReward = isUserRankReward;
		
		foreach (var item in rankReward.rewardItem)
		{
		    TorchItemDef.ItemData itemData = JDItemTable.GetItemData(item.itemType);
		    if (itemData == null)
		        continue;

		    DialogItemListItemContainer ctrl = _scrItems.CreateItem(_prefabItem) as DialogItemListItemContainer;

            // 아이템 아이콘
            if (ctrl != null)
            {
                GameObject obj = TorchItemManager.CreateItemIconObject(itemData, TorchItemDef.ItemIconType.IconType_Reward);
                if (obj != null)
                {
                    // The icon's local position and rotation are reset after parenting so it sits
                    // exactly on the placeholder.
                    obj.transform.parent = ctrl.IconPlaceholder;
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localRotation = Quaternion.identity;
                    ctrl.AddChild(obj);
                    ctrl.Unclip();
                }
                ctrl.GradeBackground.TileIndex = (int)itemData.grade;
            }
		}

		EZScreenPlacement sp = _btnBackground.gameObject.GetComponent<EZScreenPlacement>();
		sp.PositionOnScreen();

		UIRootController.ShowLikeModal(transform, true);
	}

	void OnBtnRecvReward()
	{
		StartCoroutine(Process_RecvReward());
	}

	IEnumerator Process_RecvReward()
	{
		RecvRankRewardAns recvAns = null;
		// Only the death-match rank types are claimed here; the flag picks user or guild.
		RankType rankType = _isUserRankReward ? RankType.RANK_USER_DEATH_MATCH : RankType.RANK_GUILD_DEATH_MATCH;

		TorchSpinner.Instance.ShowSpinner(true);
		bool sent = Network.Instance.SendRankRewardReq((uint)rankType, delegate(RecvRankRewardAns ans) { recvAns = ans; });

		// The answer comes through the callback; without one in time the request counts as failed.
		float waited = 0f;
		// If the send fails, the loop is skipped and recvAns stays null, which is reported as a
		// failed request.
		while (sent && null == recvAns && waited < RECV_TIMEOUT_SEC)
		{
			yield return null;
			waited += Time.deltaTime;
		}
		TorchSpinner.Instance.ShowSpinner(false);

		if (null == recvAns)
		{
			ErrorDialog.ShowRequestFailed();
			yield break;
		}

		Hide();
	}

	const float RECV_TIMEOUT_SEC = 10f;

	void Hide()
	{
		UIRootController.ShowLikeModal(transform, false);
		UIManager.instance.RemoveTopMostCtrl(transform);
		Destroy(gameObject);	// no pool!
	}
}
