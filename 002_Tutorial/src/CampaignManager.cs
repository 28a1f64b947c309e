/*
 * Tracks one stage run for the result screen in a single scene-surviving instance: experience,
 * kills per mob key, play time, damage, potion use and loot taken from the stage's drop data. Init
 * resets the run through Clear, loads the potion counts and registers with Network as a room
 * handler. The overload that takes drop data attaches the stage's boxes afterwards. Drop moves a
 * box from the pending list to the dropped list, and PickUp can only claim items inside dropped
 * boxes. Setters for values a challenge depends on refresh the challenge HUD. End-of-game
 * notifications start a per-mode result coroutine that plays the clear effect, then returns to the
 * village or shows a result dialog and applies rewards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SecureTypeForUnity;

using static Network;
using PridaRix;
using obritia.Common;
using obritia.Game;
using obritia.Client;

public class CampaignManager : MonoBehaviour, IRoomHandler
{
	private static CampaignManager _instance;
	/// <summary>
	/// Looks for an instance in the scene first. If there is none, it creates a GameObject named
	/// CampaignManager carrying this component. Awake also stores the new instance, so the second
	/// lookup finds it.
	/// </summary>
	public static CampaignManager Instance {
		get {
			if (null == _instance) {
				_instance = FindObjectOfType (typeof(CampaignManager)) as CampaignManager;
				if (_instance == null) {
					var obj = new GameObject ();
					obj.AddComponent<CampaignManager> ();
					obj.name = "CampaignManager";
					_instance = FindObjectOfType (typeof(CampaignManager)) as CampaignManager;
				}
			}
			return _instance;
		}
	}

	// -- Result 용도 ---------------

	private uint _ticketId;
	/// <summary>
	/// Holds the boxes that have not been opened yet. Drop moves each opened box into
	/// _droppedBoxInfos, and that second list is the only one PickUp searches.
	/// </summary>
	private StageDropData _dropData;
	private List<StageDropData.DropBoxInfo> _droppedBoxInfos = new List<StageDropData.DropBoxInfo> ();

	public uint CurExp { get { return _curExp; } set { _curExp = value; } }
	public uint TotalExp { get { return _totalExp; } set { _totalExp = value; } }

	/// <summary>
	/// Only setting the value to true refreshes the challenge HUD; setting it to false just stores
	/// the flag.
	/// </summary>
	public bool IsEndGame {
		get { return _isEndGame; }
		set { 
			_isEndGame = value;
			if (_isEndGame) {
				UpdateChallenge ();
			}
		}
	}

	/// <summary>
	/// Refreshes the HUD only when the whole-second part changes, and does so before storing the
	/// new value. For example, 4.2 to 4.9 skips the refresh, while 4.9 to 5.1 triggers it.
	/// </summary>
	public float PlayTime {
		get { return _playTime; }
		set { 
			if ((uint)value != (uint)_playTime) {
				UpdateChallenge ();
			}
			_playTime = value;
		}
	}

	public int DeadCount { get { return _deadCount; } set { _deadCount = value; } }
	public int TotalDamage { get { return _totalDamage; } set { _totalDamage = value; } }
	public int MaxDeal { get { return _maxDeal; } set { _maxDeal = value; } }
	public int TotalDamageFrom {
		get { return _totalDamageFrom; }
		set { 
			_totalDamageFrom = value;
			UpdateChallenge ();
		}
	}

	public uint TicketId { get { return _ticketId; } }
	public int LootedGold { get { return _lootedGold; } }

	/// <summary>
	/// The remaining potion count drops by the increase in the used count. With 3 potions left,
	/// setting 0 to 1 leaves 2; setting a lower used count raises the remaining count again.
	/// </summary>
	public int UseHpPotion {
		get { return _useHpPotion; }
		set { 
			_curHpPotion -= value - _useHpPotion;
			_useHpPotion = value;
			UpdateChallenge ();
		}
	}

	public int UseMpPotion {
		get { return _useMpPotion; }
		set { 
			_curMpPotion -= value - _useMpPotion;
			_useMpPotion = value;
			UpdateChallenge ();
		}
	}

	public int CurHpPotion { get { return _curHpPotion; } }
	public int CurMpPotion { get { return _curMpPotion; } }

	public bool CheatExp { get { return _cheatExp; } set { _cheatExp = value; } }
	/// <summary>
	/// False whenever no drop data is attached, for example after Clear or a plain Init().
	/// </summary>
	public bool GoldenChest { get { return (null != _dropData && _dropData.goldenChest); } }

	private uint _curExp;
	private uint _totalExp;
	private bool _isEndGame = false;
	private int _deadCount = 0;
    private float _playTime;
	private int _totalDamage = 0;
	private int _totalDamageFrom = 0;
	private int _lootedGold = 0;
	private SecureInt _maxDeal = 0;
	/// <summary>
	/// Keys come from GetMobKey, so kills are counted separately per race, enchant type and level.
	/// </summary>
	private Dictionary<string, uint> _mobKillCount = new Dictionary<string, uint> ();
	/// <summary>
	/// Keyed by the packed server item id, so each item can be picked up once; PickUp refuses an id
	/// already present here.
	/// </summary>
	private Dictionary<int, ItemInfo> _pickupItems = new Dictionary<int, ItemInfo> ();
	private int _useHpPotion = 0;
	private int _useMpPotion = 0;
	private int _curHpPotion = 0;
	private int _curMpPotion = 0;
	private bool _cheatExp = false;


	void Awake ()
	{
		_instance = this;
		// Both the GameObject and the component are kept across scene loads, so the run's data
		// survives stage transitions.
		DontDestroyOnLoad (gameObject);
		DontDestroyOnLoad (this);
	}

	public uint GetAllKillCount ()
	{
		uint allKillCount = 0;
		foreach (var item in _mobKillCount) {
			allKillCount += item.Value;
		}
		return allKillCount;
	}

	/// <summary>
	/// Builds a key from the numeric race id, enchant type and level joined by dots, e.g. 3, 1 and
	/// 20 give "3.1.20".
	/// </summary>
	private string GetMobKey (TorchRaceContext.eRaceID mobType, uint enchantType, uint mobLevel)
	{
		return ((uint)mobType) + "." + enchantType + "." + mobLevel;
	}

	/// <summary>
	/// Expects the three dot-separated unsigned numbers that GetMobKey produces, and fills the out
	/// values in the same order.
	/// </summary>
	public void ParseMobKey (string mobKey, out TorchRaceContext.eRaceID mobType, out uint enchantType, out uint mobLevel)
	{
		string[] strs = mobKey.Split ('.');

		mobType = (TorchRaceContext.eRaceID)uint.Parse (strs [0]);
		enchantType = uint.Parse (strs [1]);
		mobLevel = uint.Parse (strs [2]);
	}

	/// <summary>
	/// Uses the dictionary indexer, so it throws when no kill has been recorded for that
	/// combination.
	/// </summary>
	public uint GetKillCount (TorchRaceContext.eRaceID mobType, uint enchantType, uint mobLevel)
	{
		string mobKey = GetMobKey (mobType, enchantType, mobLevel);
		return _mobKillCount [mobKey];
	}

	public void AddKillCount (TorchRaceContext.eRaceID mobType, uint enchantType, uint mobLevel, uint objectId)
	{
		string mobKey = GetMobKey (mobType, enchantType, mobLevel);

		if (!_mobKillCount.ContainsKey (mobKey)) {
			_mobKillCount.Add (mobKey, 1);
		} else {
			_mobKillCount [mobKey]++;
		}
	}

	public Dictionary<string, uint> GetMobKillCountMap ()
	{
		return _mobKillCount;
	}

	/// <summary>
	/// Clear unregisters from Network and then this re-registers, so calling Init repeatedly leaves
	/// one registration.
	/// </summary>
	public void Init ()
	{
		Clear ();

		ItemInfo itemInfo1 = JDGameData.GetSelCharItem (1700000);
		// Starting potion counts come from the selected character's inventory, capped at 3, and
		// are zero when the item is absent; Clear does not touch these counts.
		_curHpPotion = (null == itemInfo1) ? 0 : System.Math.Min ((int)itemInfo1.stackCount, 3);

		ItemInfo itemInfo2 = JDGameData.GetSelCharItem (1800000);
		_curMpPotion = (null == itemInfo2) ? 0 : System.Math.Min ((int)itemInfo2.stackCount, 3);

		registerNetwork ();
	}

	public void Init (uint ticketId, StageDropData dropData)
	{
		// Init must run first, because Clear resets the id and drop data; assigning them before
		// the call would be wiped.
		Init ();

		this._ticketId = ticketId;
		this._dropData = dropData;

		UpdateChallenge ();
	}

	public void Clear ()
	{
		// Experience starts from the player's current value in JDGameData, while the gained total
		// restarts at zero.
		_curExp = JDGameData.Exp;
		_totalExp = 0;
		_isEndGame = false;
		_mobKillCount.Clear ();
		_deadCount = 0;
		_playTime = 0.0f;
		_lootedGold = 0;
		_totalDamage = 0;
		_totalDamageFrom = 0;
		_maxDeal = 0;
		_ticketId = 0;
		_dropData = null;
		_droppedBoxInfos.Clear ();
		_pickupItems.Clear ();
		_useHpPotion = 0;
		_useMpPotion = 0;
		_cheatExp = false;
        _pauseGame = false;

		unregisterNetwork ();
	}

	public bool IsExpBooster ()
	{
		if (null != _dropData && _dropData.addExpBoostRate > 0) {
			return true;
		}
		return false;
	}

	public float GetAddExpBoostRate ()
	{
		// The drop data stores whole percentages, so a rate of 25 gives 0.25; with no drop data
		// the rate is 0.
		if (null != _dropData) {
			return (float)_dropData.addExpBoostRate / 100.0f;
		}
		return 0.0f;
	}

	public bool IsSpdBooster ()
	{
		if (null != _dropData && _dropData.addMoveSpdBoostRate > 0) {
			return true;
		}
		return false;
	}

	public float GetAddMoveSpdBoostRate ()
	{
		if (null != _dropData) {
			return (float)_dropData.addMoveSpdBoostRate / 100.0f;
		}
		return 0.0f;
	}

	public float GetAddAttackSpdBoostRate ()
	{
		if (null != _dropData) {
			return (float)_dropData.addAttackSpdBoostRate / 100.0f;
		}
		return 0.0f;
	}

	/// <summary>
	/// Finds the box with the given id, removes it from the pending list and records it as dropped.
	/// A second call for the same id, or an unknown id, returns null with dropBoxIndex left at -1.
	/// </summary>
	public List<ItemInfo> Drop (int dropBoxId, out int dropBoxIndex)
	{
		StageDropData.DropBoxInfo dropBoxInfo = null;
		dropBoxIndex = -1;

		foreach (var item in _dropData.dropBoxInfos) {
			if (item.dropBoxId == dropBoxId) {
				dropBoxIndex = (int)item.index;
				dropBoxInfo = item;
				break;
			}
		}
		if (null == dropBoxInfo) {
			return null;
		}

		_dropData.dropBoxInfos.Remove (dropBoxInfo);
		_droppedBoxInfos.Add (dropBoxInfo);

		return dropBoxInfo.items;
	}

	/// <summary>
	/// Returns null for an id already picked up, for a box not yet dropped or for an item index
	/// beyond the box's list. Otherwise it records the pick and returns the item.
	/// </summary>
	public ItemInfo PickUp (int serverItemId)
	{
		if (_pickupItems.ContainsKey (serverItemId)) {
			return null;
		}

		// The id packs the box index in the hundreds and the item index in the last two digits;
		// for example, 305 is item 5 in box 3.
		int boxIndex = serverItemId / 100; 
		int itemIndex = serverItemId % 100; 

		foreach (var item in _droppedBoxInfos) {
			if (item.index == boxIndex) {
				if (itemIndex >= item.items.Count) {
					return null;
				}

				ItemInfo itemInfo = item.items [itemIndex];

				TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData (itemInfo.itemType);
				if (null != itemData) {
					// Gold items add their stack count to _lootedGold at pickup, while still being
					// recorded in _pickupItems like any other item.
					if (itemData.category == TorchItemDef.ItemCategory.Gold) {
						_lootedGold += (int)itemInfo.stackCount;
					}
				}
					
				_pickupItems.Add (serverItemId, itemInfo);
				return itemInfo;
			}
		}

		return null;
	}

	/// <summary>
	/// Unpacks each picked-up id back into its box and item index (305 gives box 3, item 5) for the
	/// end-of-stage request.
	/// </summary>
	public List<EndStageReq.LootItem> GetLootedItems ()
	{
		var lootItems = new List<EndStageReq.LootItem> ();

		foreach (var item in _pickupItems) {
			int serverItemId = item.Key;
			ItemInfo itemInfo = item.Value;

			EndStageReq.LootItem lootItem = new EndStageReq.LootItem ();
			lootItem.dropBoxIndex = (uint)(serverItemId / 100); 
			lootItem.itemIndex = (uint)(serverItemId % 100); 
			lootItem.itemInfo = itemInfo;
			lootItems.Add (lootItem);
		}

		return lootItems;
	}

	/// <summary>
	/// Items with no table entry are skipped, and gold items are also skipped unless exceptGold is
	/// false.
	/// </summary>
	public List<ItemInfo> GetStackedLootedItems (bool exceptGold = true)
	{
		var stackedLootItems = new List<ItemInfo> ();

		foreach (var item in _pickupItems) {
			int serverItemId = item.Key;
			ItemInfo itemInfo = item.Value;

			var itemData = PridaRix.JDItemTable.GetItemData (itemInfo.itemType);
			if (itemData == null) {
				continue;
			}

			if (exceptGold && itemData.category == TorchItemDef.ItemCategory.Gold) { // exceptGold
				continue;
			}

			if (itemData.IsStackable ()) {
				// Merging creates a new ItemInfo holding the summed count instead of changing the
				// stored one, so the entries in _pickupItems keep their own counts. The merged
				// entry moves to the end of the list.
				var matchItem = stackedLootItems.Find (obj => (obj.itemType == itemInfo.itemType));
				if (null != matchItem) {
					ItemInfo stackedItemInfo = new ItemInfo ();
					stackedItemInfo.itemType = matchItem.itemType;
					stackedItemInfo.stackCount = matchItem.stackCount + itemInfo.stackCount;
					stackedLootItems.Remove (matchItem);
					stackedLootItems.Add (stackedItemInfo);
				} else {
					stackedLootItems.Add (itemInfo);
				}
			} else {
				stackedLootItems.Add (itemInfo);
			}
		}

		return stackedLootItems;
	}

	public int GetLootedItemCount ()
	{
		return _pickupItems.Count;
	}

	/// <summary>
	/// Each hundred-wide stageIndex range is a theme, and the stage number is offset by 15 per
	/// theme to give the point within it. For example, stageIndex 250 with stageNo 20 gives theme
	/// 2, point 5; indexes outside 100–499 return false with both values 0.
	/// </summary>
	public static bool GetStageConst (uint stageIndex, uint stageNo, out int themeNo, out int pointNo)
	{
		if (stageIndex >= 100 && stageIndex < 200) {
			themeNo = 1;
			pointNo = (int)stageNo;
		} else if (stageIndex >= 200 && stageIndex < 300) {
			themeNo = 2;
			pointNo = (int)stageNo - 15;
		} else if (stageIndex >= 300 && stageIndex < 400) {
			themeNo = 3;
			pointNo = (int)stageNo - 30;
		} else if (stageIndex >= 400 && stageIndex < 500) {
			themeNo = 4;
			pointNo = (int)stageNo - 45;
		} else {
			themeNo = 0;
			pointNo = 0;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Looks up the theme name under STMT_{theme} and formats the STT_{theme}_f string with the
	/// point number; it returns empty strings and false when GetStageConst rejects the stage.
	/// </summary>
	public static bool GetStageString (TableStageData.Record stageContext, out string themeName, out string stageTitle)
	{
		int themeNo, pointNo;
		if (false == GetStageConst (stageContext.stageIndex, stageContext.stageNo, out themeNo, out pointNo)) {
			themeName = string.Empty;
			stageTitle = string.Empty;
			return false;
		}

		var stringTable = TorchStringTable.Instance;

		themeName = stringTable.GetString (string.Format ("STMT_{0}", themeNo));
		stageTitle = string.Format (stringTable.GetString (string.Format ("STT_{0}_f", themeNo)), pointNo);
		return true;
	}

	/// <summary>
	/// Returns an empty string when the stage has no challenge or its type is 0. Otherwise it
	/// formats the type's description string with the challenge value.
	/// </summary>
	public string GetChallengeDesc (TableStageData.Record stageContext, bool ingame = false)
	{
		if (null == stageContext.chalInfo || 0 == stageContext.chalInfo.chalType) {
			return string.Empty;
		}
		var stringTable = TorchStringTable.Instance;
		var fmt = stringTable.GetString ("stage_info_challenge_" + stageContext.chalInfo.chalType);
		return string.Format (fmt, stageContext.chalInfo.chalVal);
	}
	/// <summary>
	/// Without an argument it uses the stage for JDConfig's current level index. It reads the run
	/// values through Instance, and an unknown challenge type counts as failed.
	/// </summary>
	public bool IsSuccessChallenge (TableStageData.Record stageContext = null)
	{
		if (null == stageContext) {
			stageContext = StageTable.Instance.GetStageContextByStageIndex (JDConfig.Instance._levelIndex);
			if (null == stageContext) {
				return false;
			}
		}

		if (null == stageContext.chalInfo) {
			return false;
		}

		switch ((StageTable.ChallengeType)stageContext.chalInfo.chalType) {
		case StageTable.ChallengeType.TimeAttack:
			return (uint)stageContext.chalInfo.chalVal - Instance.PlayTime > 0 ? true : false;
		case StageTable.ChallengeType.DamageAttack:
			// Succeeds only while the damage taken stays below the challenge value, and only if no
			// HP or MP potion was used in the NoPotion case.
			return Instance.TotalDamageFrom < stageContext.chalInfo.chalVal ? true : false;
		case StageTable.ChallengeType.NoPotion:
			return (0 == Instance.UseHpPotion && 0 == Instance.UseMpPotion ? true : false);
		default:
			break;				
		}
		return false;
	}

	public void UpdateChallenge ()
	{
		// Does nothing when the UI root or its challenge HUD is missing, so setters can call this
		// safely outside a stage scene.
		UIRootController uiRoot = UnityUtil.GetUIRootController ();
		if (null == uiRoot || null == uiRoot._chalHud) {
			return;
		}
        // Start(싱글 시나리오) 타입만 업데이트한다
        if (false == JDConfig.Instance.IsSingleNormal())
        {
            return;
        }

		uiRoot._chalHud.UpdateUI ();
	}

	#region Network

	private void registerNetwork ()
	{
		// Paired with unregisterNetwork in Clear, so the handler is only attached between Init and
		// the next reset.
		Network.Instance.AddView (this);
	}

	private void unregisterNetwork ()
	{
		Network.Instance.RemoveView (this);
	}

	private bool isRoomWait ()
	{
		// True while the network room context is in its WAIT state.
		return (Network.Instance._roomContext.state_ == RoomState.WAIT);
	}

	public void handleEnterRoomNoti (EnterRoomNoti noti)
	{
	}

	public void handleLeaveRoomNoti (PlayerContext pc, bool isHost)
	{
		// Turns off gold pickup on the local player whenever a player leaves the room.
		var localPc = ObjectManager.Instance.GetLocalPC ().GetComponent<TorchPCLocalController> ();
		localPc.ActivatePickGold (false);

		if (!JDConfig.Instance.IsCrack ()) {
			return;
		}
		if (isRoomWait ()) {
			return;
		}
	}

	public void handleReadyGameNoti (ReadyGameNoti noti)
	{
	}

	public void handleStartGameNoti (StartGameNoti noti)
	{
	}

	/// <summary>
	/// Chooses the result flow from the current game mode. In crack, daily dungeon and labyrinth
	/// modes, a host-kill ending skips the result. Outside these modes and tower mode, it only
	/// turns off gold pickup.
	/// </summary>
	public void handleEndGameNoti (EndGameNoti noti)
	{
		if (JDConfig.Instance.IsCrack ()) {
			if (noti.endType == EndGameNoti.EndType.ENDTYPE_KILLHOST) { // 호스트 패배시 결과 팝업을 띄우지 않는다. (시나리오 플레이할 때, 아이템에서 뽑았으므로)
				return;
			}
			StartCoroutine (Process_CrackResult (noti));
		} else if (JDConfig.Instance.IsDailyDungeon ()) {
			if (noti.endType == EndGameNoti.EndType.ENDTYPE_KILLHOST) { // 호스트 패배시 결과 팝업을 띄우지 않는다. (시나리오 플레이할 때, 아이템에서 뽑았으므로)
				return;
			}
			StartCoroutine (Process_DailyDungeonResult (noti));
		} else if (JDConfig.Instance.IsLabyrinth ()) {
			if (noti.endType == EndGameNoti.EndType.ENDTYPE_KILLHOST) { // 호스트 패배시 결과 팝업을 띄우지 않는다. (시나리오 플레이할 때, 아이템에서 뽑았으므로)
				return;
			}
			StartCoroutine (Process_LabyrinthResult (noti));
		} else if (JDConfig.Instance.IsTower ()) {
		} else {
			var localPc = ObjectManager.Instance.GetLocalPC ().GetComponent<TorchPCLocalController> ();
			localPc.ActivatePickGold (false);
			return;
		}
	}

    /// <summary>
    /// Stops a running time-attack timer, marking it as finished, before the tower result flow
    /// starts.
    /// </summary>
    public void EndGuildTowerEnd(GuildTowerEndNoti noti)
    {
        if (null != TimeAttackContext.Instance && TimeAttackContext.Instance.IsStarted())
        {
            TimeAttackContext.Instance.StopTimer(true);
        }

        if (noti.endType == GuildTowerEndNoti.EndType.ENDTYPE_KILLHOST) { // 호스트 패배시 결과 팝업을 띄우지 않는다. (시나리오 플레이할 때, 아이템에서 뽑았으므로)
            return;	
        }
        StartCoroutine(Process_TowerResult(noti));
    }

	public void handleLoadSceneCompleteAns (LoadSceneCompleteAns ans)
	{
	}

	public void handleLoadSceneCompleteNoti (LoadSceneCompleteNoti noti)
	{
	}

	public void handlePingNoti (PingNoti noti)
	{
	}

	/// <summary>
	/// The local player stays invincible during the result sequence, and the timer and its button
	/// are stopped and hidden first.
	/// </summary>
	private IEnumerator Process_CrackResult (EndGameNoti noti)
	{
		var localPc = ObjectManager.Instance.GetLocalPC ().GetComponent<TorchPCLocalController> ();
		localPc.EnableInvincible (localPc, true);

		_timer = false;
        TimeAttackContext.Instance.StopTimer(false);

		UIRootController.Instance._btnTimer.gameObject.SetActive (false);
		GameCrackResurrectDialogController.HideResurrect (true);
		// The clear effect gets true only when the game ended with the guest killed, and the
		// coroutine waits for the effect to finish before the 3-second pause.
		yield return StartCoroutine (UIRootController.Instance.Process_ShowStageClearEffect (noti.endType == EndGameNoti.EndType.ENDTYPE_KILLGUEST));

		yield return new WaitForSeconds (3.0f);

		// A round number of 0 sends the player back to the village and lifts invincibility. Any
		// other round shows the result dialog and applies the rewards.
		if (0 == noti.roundNo) {
			// NOTE: 크랙던전 다 깼다
			StartCoroutine (SceneManager.Instance.GoToVillageWithContent ("UISTACK_STAGE"));

			localPc.EnableInvincible (localPc, false);
		} else {
			GameCrackResultDialogController.ShowResultAsync (noti);

			foreach (var item in noti.rewards) {
				// NOTE: 골드는 JDGameData에 곧바로 계산
				if (item.itemType == 900005) {
					JDGameData.Gold += item.stackCount;
				} else {
					JDGameData.AddSelCharItem (item);
				}
			}
		}
	}

	private IEnumerator Process_DailyDungeonResult (EndGameNoti noti)
	{
		var localPc = ObjectManager.Instance.GetLocalPC ().GetComponent<TorchPCLocalController> ();
		localPc.EnableInvincible (localPc, true);

		_timer = false;
        TimeAttackContext.Instance.StopTimer(false);

		UIRootController.Instance._btnTimer.gameObject.SetActive (false);
		GameDailyDungeonResurrectDialogController.HideResurrect (true);
		yield return StartCoroutine (UIRootController.Instance.Process_ShowStageClearEffect (noti.endType == EndGameNoti.EndType.ENDTYPE_KILLGUEST));

		yield return new WaitForSeconds (3.0f);

		if (0 == noti.roundNo) {
			StartCoroutine (SceneManager.Instance.GoToVillageWithContent ("UISTACK_DAILY"));

			localPc.EnableInvincible (localPc, false);
		} else {
			GameDailyDungeonResultDialogController.ShowResultAsync (noti);

			foreach (var item in noti.rewards) {
				// NOTE: 골드는 JDGameData에 곧바로 계산
				if (item.itemType == 900005) {
					JDGameData.Gold += item.stackCount;
				} else {
					JDGameData.AddSelCharItem (item);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the crack and daily flows, this one branches on the end type rather than the round
	/// number. Only a guest-kill ending shows the result dialog and grants rewards.
	/// </summary>
	private IEnumerator Process_LabyrinthResult (EndGameNoti noti)
	{
		var localPc = ObjectManager.Instance.GetLocalPC ().GetComponent<TorchPCLocalController> ();
		localPc.EnableInvincible (localPc, true);

		_timer = false;
        TimeAttackContext.Instance.StopTimer(false);

		UIRootController.Instance._btnTimer.gameObject.SetActive (false);
		GameLabyrinthResurrectDialogController.HideResurrect (true);
		yield return StartCoroutine (UIRootController.Instance.Process_ShowStageClearEffect (noti.endType == EndGameNoti.EndType.ENDTYPE_KILLGUEST));

		yield return new WaitForSeconds (3.0f);

		if (noti.endType != EndGameNoti.EndType.ENDTYPE_KILLGUEST) {
			StartCoroutine (SceneManager.Instance.GoToVillageWithContent ("UISTACK_LABYRINTH"));

			localPc.EnableInvincible (localPc, false);
		} else {
			GameLabyrinthResultDialogController.ShowResultAsync (noti);

			foreach (var item in noti.rewards) {
				// NOTE: 골드는 JDGameData에 곧바로 계산
				if (item.itemType == 900005) {
					JDGameData.Gold += item.stackCount;
				} else {
					JDGameData.AddSelCharItem (item);
				}
			}
		}
	}

	/// <summary>
	/// Always plays the clear effect as a success and always shows the tower result dialog. Clear
	/// rewards are applied only when the list is present and not empty.
	/// </summary>
	private IEnumerator Process_TowerResult (GuildTowerEndNoti noti)
	{
		var localPc = ObjectManager.Instance.GetLocalPC ().GetComponent<TorchPCLocalController> ();
		localPc.EnableInvincible (localPc, true);

		_timer = false;
        TimeAttackContext.Instance.StopTimer(false);

		UIRootController.Instance._btnTimer.gameObject.SetActive (false);
		GameLabyrinthResurrectDialogController.HideResurrect (true);
		yield return StartCoroutine (UIRootController.Instance.Process_ShowStageClearEffect (true));

		yield return new WaitForSeconds (3.0f);

		GameTowerResultDialogController.ShowResultAsync (noti);

		if (null != noti.clearRewards && noti.clearRewards.Count > 0) {
			foreach (var item in noti.clearRewards) {
				// NOTE: 골드는 JDGameData에 곧바로 계산
				if (item.itemType == 900005) {
					JDGameData.Gold += item.stackCount;
				} else {
					JDGameData.AddSelCharItem (item);
				}
			}
		}
	}

	#endregion
    private bool _pauseGame = false;
    /// <summary>
    /// Every result coroutine sets this to false before stopping the time-attack timer.
    /// </summary>
    public bool _timer = false;

    public bool IsPauseGame { get { return _pauseGame;  } }

    /// <summary>
    /// The pause flag is set in every mode, but the timer is stopped only in single time-attack
    /// mode when a timer context exists.
    /// </summary>
    public void PauseGame()
    {
        _pauseGame = true;
        if (JDConfig.Instance.IsSingleTimeAttack() && null != TimeAttackContext.Instance)
        {
            TimeAttackContext.Instance.StopTimer(false);
        }
    }
    /// <summary>
    /// Mirrors PauseGame: it clears the flag and resumes the timer only under the same mode and
    /// context check.
    /// </summary>
    public void ResumeGame()
    {
        _pauseGame = false;
        if (JDConfig.Instance.IsSingleTimeAttack() && null != TimeAttackContext.Instance)
        {
            TimeAttackContext.Instance.ResumeTimer();
        }
    }
}
