/*
 * Shows the achievement and mission lists in a dialog and claims their rewards. ShowAchievement
 * returns null without a UIStackManager; otherwise it gets the controller, wraps it in a classic
 * dialog background and starts processList. processList fetches the list over RPC, keeps it in
 * _ans and calls refreshList, which rebuilds the scroll list for the current tab. A tapped reward
 * goes through processReward, which sends the claim and then runs processList again, so the list
 * always comes from a fresh answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;
using obritia.Game;

/// <summary>
/// The achievement and mission dialog, opened from the top menu and the village. It asks the
/// server for the list, shows the achievements two types a row (each with its levels) and the
/// missions one a row, and claims a reward when its icon is tapped.
/// </summary>
public class AchievementDialogController : MonoBehaviour
{
	public enum TabType
	{
		TYPE_ALL,
		TYPE_MISSION
	}

	public UIScrollList _list;
	public GameObject _itemPrefab;
	public TileButtonHandler _tabAll;
	public TileButtonHandler _tabMission;

	TabType _tabType = TabType.TYPE_ALL;
	/// <summary>
	/// Null until the first list arrives without error; until then refreshList only clears the
	/// list.
	/// </summary>
	AchivListAns _ans;
	/// <summary>
	/// True only while a claim RPC is pending; reward taps are ignored meanwhile, so one claim is
	/// in flight at a time.
	/// </summary>
	bool _inTransaction;

	public static AchievementDialogController ShowAchievement(TabType tabType)
	{
		UIStackManager uim = UIStackManager.Instance;
		if (uim == null)
			return null;

		// An instance already tagged on the stack is reused after RemoveByObject, so reopening
		// does not instantiate a second one.
		GameObject obj = uim.ObjectByTag(UIConst.Menu.STACK_TAG_ACHIEVEMENT);
		if (obj == null)
			obj = uim.InstantiateWithCachedPrefab(UIConst.Menu.PREFAB_NAME_ACHIEVEMENT);
		else
			uim.RemoveByObject(obj);

		AchievementDialogController ctrl = obj.GetComponent<AchievementDialogController>();
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		db._TitleText.Text = TorchStringTable.Instance.GetString("top_achievement");
		db._ContentText.Text = string.Empty;
		db._ContentRoot = ctrl.gameObject;
		db._ContentWidth = UIConst.Menu.ACHIEVEMENT_DIALOG_WIDTH;
		db._ContentHeight = UIConst.Menu.ACHIEVEMENT_DIALOG_HEIGHT;
		db._ButtonInfos = new DialogBackground.ButtonInfo[]
		{
			new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("close"), DialogBackground.RESULT_BACK, true)
		};
		db._Callback = DialogBackground.DEFAULT_CALLBACK;
		db.Apply();
		db.Show(false);

		// The tab is set before the list arrives; refreshList reads _tabType only once the
		// coroutine has the answer.
		ctrl._tabType = tabType;
		ctrl.StartCoroutine(ctrl.processList());
		return ctrl;
	}

	void onTabAll()
	{
		changeTab(TabType.TYPE_ALL);
	}

	void onTabMission()
	{
		changeTab(TabType.TYPE_MISSION);
	}

	void changeTab(TabType tabType)
	{
		// Tapping the tab already shown does nothing; switching tabs rebuilds from _ans without a
		// new request.
		if (_tabType == tabType)
			return;
		_tabType = tabType;
		refreshList();
	}

	IEnumerator processList()
	{
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_AchivListReq(rpc));
		TorchSpinner.Instance.ShowSpinner(false);

		// On an RPC error the coroutine stops and _ans keeps its earlier value, so a failed
		// refetch after a claim leaves the old list.
		if (ErrorDialog.CheckDefaultError(rpc._errorCode, SceneManager.Instance.moveToCharScene, true))
			yield break;

		AchivListAns ans = Network.Instance.Deserialize<AchivListAns>(rpc._ans);
		if (ans.errorCode != 0)
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		_ans = ans;
		refreshList();
	}

	void refreshList()
	{
		UIUtility.SetButtonEnabled(_tabAll, _tabType != TabType.TYPE_ALL);
		UIUtility.SetButtonEnabled(_tabMission, _tabType != TabType.TYPE_MISSION);

		// The list is cleared before the null check, so it stays empty until an answer is stored.
		_list.ClearList(true);
		if (_ans == null)
			return;

		if (_tabType == TabType.TYPE_MISSION)
		{
			foreach (MissionInfo info in _ans.missionInfos)
			{
				AchievementListItem item = _list.CreateItem(_itemPrefab) as AchievementListItem;
				item.InitAsList(info, onMissionReward);
				item.Apply();
			}
			return;
		}

		// The levels of one achievement type share a panel; its bar runs to the highest goal.
		List<uint> types = new List<uint>();
		// Types keep first-seen order and maxPoints keeps the highest goal per type; TryGetValue
		// leaves maxPoint at 0 for a new type. E.g. infos of type 3 (goal 10), 3 (goal 50), 5
		// (goal 20) give types [3, 5] and maxPoints {3: 50, 5: 20}.
		Dictionary<uint, uint> maxPoints = new Dictionary<uint, uint>();
		foreach (AchivInfo info in _ans.achivInfos)
		{
			uint maxPoint;
			if (!maxPoints.TryGetValue(info.type, out maxPoint))
				types.Add(info.type);
			maxPoints[info.type] = Math.Max(maxPoint, info.goalPoint);
		}
		for (int i = 0; i < types.Count; i += 2)
		{
			AchievementListItem item = _list.CreateItem(_itemPrefab) as AchievementListItem;
			// With an odd number of types the last row gets 0 on the right, e.g. types [3, 5, 7]
			// give rows (3, 5) and (7, 0).
			uint right = (i + 1 < types.Count) ? types[i + 1] : 0;
			item.InitAsDual(types[i], right, onAchievementReward);
			foreach (AchivInfo info in _ans.achivInfos)
			{
				if (info.type == types[i] || info.type == right)
					item.AddItemInfo(info, maxPoints[info.type]);
			}
			item.Apply();
		}
	}

	void onAchievementReward(AchievementListItem item, AchivInfo info)
	{
		// Claimed entries and unfinished ones are ignored, e.g. curPoint 9 against goalPoint 10
		// sends nothing.
		if (_inTransaction || info.rewarded || info.curPoint < info.goalPoint)
			return;
		StartCoroutine(processReward(info, null));
	}

	void onMissionReward(AchievementListItem item, MissionInfo info)
	{
		if (_inTransaction || info.rewarded || info.curPoint < info.goalPoint)
			return;
		StartCoroutine(processReward(null, info));
	}

	/// <summary>
	/// Claims one achievement level or one mission, then asks for the list again.
	/// </summary>
	IEnumerator processReward(AchivInfo achiv, MissionInfo mission)
	{
		_inTransaction = true;
		TorchSpinner.Instance.ShowSpinner(true);
		RPCContext rpc = new RPCContext();
		if (achiv != null)
			yield return StartCoroutine(Network.Instance.RPC_AchivRewardReq(rpc, achiv.type, achiv.level));
		else
			yield return StartCoroutine(Network.Instance.RPC_MissionRewardReq(rpc, mission.missionId));
		TorchSpinner.Instance.ShowSpinner(false);
		// Cleared before the result is checked, so a failed claim can be retried.
		_inTransaction = false;

		if (ErrorDialog.CheckDefaultError(rpc._errorCode, SceneManager.Instance.moveToCharScene, true))
			yield break;

		ErrorCode errorCode = (achiv != null)
			? Network.Instance.Deserialize<AchivRewardAns>(rpc._ans).errorCode
			: Network.Instance.Deserialize<MissionRewardAns>(rpc._ans).errorCode;
		if (errorCode != 0)
		{
			ErrorDialog.ShowCommonError(errorCode);
			yield break;
		}

		// The reward is added to the local data before the list is asked for again.
		ItemInfo reward = (achiv != null) ? achiv.rewardItemInfo : mission.rewardItemInfo;
		if (reward != null)
			PridaRix.JDGameData.AddSelCharItem(reward, true);
		TopMenuController.UpdateStat();
		yield return StartCoroutine(processList());
	}
}
