/*
 * Shows a ranked list of player characters during juggernaut PvP, boss raid or tower play. Init
 * hides the whole board in any other mode, and UpdateLeaderBoard picks one of two refresh paths
 * from the current mode. Each path pulls records from its mode's context and keeps only those
 * whose object exists in the scene and is a player character. It sorts them by points, highest
 * first, and writes them into the fixed Ranker slots in order. Slots beyond the number of kept
 * players are hidden, so the board shows at most _rankers.Length entries.
 */
using UnityEngine;
using System.Collections.Generic;

using obritia.Common;
using obritia.Game;


public class InGameLeaderBoard : MonoBehaviour {

	/// <summary>
	/// Display slots in rank order; index 0 receives the highest score.
	/// </summary>
	public Ranker[] _rankers;

	[System.Serializable]
	public class Ranker
	{
		public SpriteText	_imgRank;
		public SpriteRoot	_imgHp;
	}

	/// <summary>
	/// Reused across refreshes and cleared at the start of each one, so no new list is allocated
	/// per call.
	/// </summary>
	private List<BossRaidRecord> _bossRaidPlayers = new List<BossRaidRecord> ();
	private List<DeathMatchInfoNoti.PerUserInfo> _deathMatchPlayers = new List<DeathMatchInfoNoti.PerUserInfo> ();

	public void Init () {
		bool bShow = JDConfig.Instance.IsPVP_JuggernautMode() || JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsTower();

		gameObject.SetActive(bShow);
	}

	public void UpdateLeaderBoard () {
		// The juggernaut refresh also needs the HUD instance; without it nothing is updated in
		// juggernaut mode, because the else-branch only covers boss raid and tower.
		if (null != DeathMatchHUD.Instance && JDConfig.Instance.IsPVP_JuggernautMode()) {
			UpdateLeaderBoard_Juggernaut();
		} else if (JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsTower()) {
			UpdateLeaderBoard_BossRaid();
		}
	}

	private void UpdateLeaderBoard_BossRaid () {
		Dictionary<uint, BossRaidRecord> playerRecords = BossRaidContext.Instance.GetPlayerRecords();
		_bossRaidPlayers.Clear();
		foreach (KeyValuePair<uint, BossRaidRecord> pair in playerRecords) {
			// Records can outlive their scene objects, so entries with no object, or whose object
			// is not a player character, are skipped rather than shown.
			Transform objTr = ObjectManager.Instance.FindObject(pair.Key);
			if (null == objTr) {
				continue;
			}

			TorchCharacterController character = objTr.GetComponent<TorchCharacterController>();
			if (null == character || !character._isPC) {
				continue;
			}

			_bossRaidPlayers.Add(pair.Value);
		}

		// Sorts descending by point. List.Sort is not stable, so players with equal points may
		// swap places between refreshes.
		_bossRaidPlayers.Sort(
				(BossRaidRecord a, BossRaidRecord b) => { 
					return b.point.CompareTo(a.point);
				});

		uint localPcObjectId = ObjectManager.Instance.GetLocalPCObjectId();
		for (int i = 0; i < _rankers.Length; ++i) {
			if (i >= _bossRaidPlayers.Count) {
				_rankers[i]._imgRank.gameObject.SetActiveRecursively(false);
				continue;
			}

			// This repeats the lookup from the filtering loop in the same call, so the object is
			// expected to still be present.
			TorchCharacterController character = ObjectManager.Instance.FindObject(_bossRaidPlayers[i].objectId).GetComponent<TorchCharacterController>();
			TorchPCSimulatedController simulatedPC = character as TorchPCSimulatedController;
			TorchPCLocalController localPC = character as TorchPCLocalController;
			// Uses the owning player's language when the controller is a simulated or local PC,
			// and otherwise the client's own language.
			Lang langId = (simulatedPC != null ? simulatedPC._info.simpleInfo.langId : (localPC != null ? localPC._info.simpleInfo.langId : TorchStringTable.Instance.GetLangId()));
			
			_rankers[i]._imgRank.gameObject.SetActiveRecursively(true);
			_rankers[i]._imgRank.SetLangId(langId);
			_rankers[i]._imgRank.Text = string.Format(character._objectId == localPcObjectId ? "[#FEE600]{0}[#] [#828282][{1}][#]" : "{0} [#828282][{1}][#]", character._OwnerNetId, _bossRaidPlayers[i].point);
			// The bar fill is the HP ratio; for example, 300 of 1200 HP gives 0.25.
			_rankers[i]._imgHp.TruncateRight((float)character._currHP/(float)character._MaxHP);
		}
	}

	private void UpdateLeaderBoard_Juggernaut () {
		List<DeathMatchInfoNoti.PerUserInfo> playerRecords = DeathMatchContext.Instance.GetAllPlayers();
		_deathMatchPlayers.Clear();

		foreach (DeathMatchInfoNoti.PerUserInfo pair in playerRecords) {
			Transform objTr = ObjectManager.Instance.FindObject(pair.objectId);
			if (null == objTr) {
				continue;
			}

			TorchCharacterController character = objTr.GetComponent<TorchCharacterController>();
			if (null == character || !character._isPC) {
				continue;
			}

			_deathMatchPlayers.Add(pair);
		}

		_deathMatchPlayers.Sort(
				(DeathMatchInfoNoti.PerUserInfo a, DeathMatchInfoNoti.PerUserInfo b) => { 
					return b.point.CompareTo(a.point);
				});

		for (int i = 0; i < _rankers.Length; ++i) {
			if (i >= _deathMatchPlayers.Count) {
				_rankers[i]._imgRank.gameObject.SetActiveRecursively(false);
				continue;
			}

			TorchCharacterController character = ObjectManager.Instance.FindObject(_deathMatchPlayers[i].objectId).GetComponent<TorchCharacterController>();
			
			_rankers[i]._imgRank.gameObject.SetActiveRecursively(true);
			// Unlike the boss raid path, this path sets no language and gives the local player no
			// separate color tag.
			_rankers[i]._imgRank.Text = character._OwnerNetId + " [" + _deathMatchPlayers[i].point.ToString() + "]";
			_rankers[i]._imgHp.TruncateRight((float)character._currHP/(float)character._MaxHP);

		}

	}
}
