/*
 * Multiplayer loading screen. In deathmatch and guerrilla arena deathmatch (when not intruding)
 * and in boss raid, it replaces the bar and tip with one portrait panel per player.
 * _objectIDToPlayer maps object IDs to panels, so the local progress from Update and progress
 * reported for other players reach the right bar. init also starts a coroutine that sends the
 * local progress to the server and then keep-alives. Done holds the screen in PvP and boss raid
 * until their context reports that loading has ended.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using obritia.Game;

public class LoadingMultiController : LoadingController
{
	/// <summary>
	/// One player's panel. The object ID is 0 while the panel is hidden.
	/// </summary>
	[System.Serializable]
	public class PlayerPortrait
	{
		private uint objectID;
		
		public GameObject Panel;
		public GameObject Portrait;
		public SpriteText CharName;
		public SpriteRoot ProgressBar;
		public SpriteText ProgressVal;
		
		public uint ObjectID { get { return objectID; } }
		
		public void Hide()
		{
			objectID = 0;
			Panel.SetActive(false);
		}
		
		public void Show(Network.PlayerContext pc, Texture2D[] classFaces, uint myObjectID)
		{
			CharacterSimpleInfo info = pc.player.simpleInfo;
			
			objectID = pc.player.instanceInfo.objectId;
			CharName.SetLangId(info.langId);
			// The local player's name is yellow and everyone else's is white.
			CharName.SetColor(objectID==myObjectID ? Color.yellow : Color.white);
			CharName.Text = info.name;

			switch (info.objectType)
			{
			case (int)TorchItemDef.CharClass.Warrior:
			case (int)TorchItemDef.CharClass.Kunoichi:
			case (int)TorchItemDef.CharClass.DevilHunter:
			case (int)TorchItemDef.CharClass.Shaman:
			case (int)TorchItemDef.CharClass.Savage:
				Portrait.SetActive(true);
				// classFaces is indexed by class value minus one, so it needs an entry at that
				// index for each of the five listed classes. Other types hide the portrait.
				Portrait.GetComponent<Renderer>().material.mainTexture = classFaces[info.objectType - 1];
				break;
			default:
				Portrait.SetActive(false);
				break;
			}
			
			SetProgress(0);
		}
		
		public void SetProgress(uint progress)
		{
			// Progress is a percentage: 45 cuts the bar to 0.45 of its width and shows "45%".
			ProgressBar.TruncateRight((float)progress/100.0f);
			ProgressVal.Text = string.Format("{0:0}%", progress);
		}
		
	}
	
	
	public GameObject _playersRoot;
	public PlayerPortrait[] _players;
	public GameObject _mySelected;
	public Texture2D[] _classFaces;
	
	
	/// <summary>
	/// objectIDと、プレイヤーのUI情報を結びつけておく
	/// </summary>
	protected Dictionary<uint, PlayerPortrait> _objectIDToPlayer = new Dictionary<uint, PlayerPortrait>();
	
	
	/// <summary>
	/// 初期化
	/// </summary>
	protected override void init()
	{
		// The base init runs first, so the masks are saved and the object is active before the
		// panels change.
		base.init();
		
		// The marker stays hidden unless a player setup finds the local player.
		_mySelected.SetActive(false);
		if (RoomType.RT_DEATH_MATCH == JDConfig.Instance._roomType && !DeathMatchContext.Instance.IsIntrude)
		{
			initPlayersDeathMatch();
			if (null != _playersRoot)
			{
				_playersRoot.SetActive(true);
			}
			if (null != _bar)
			{
				_bar.gameObject.SetActive(false);
			}
			if (null != _tipText)
			{
				_tipText.gameObject.SetActive(false);
			}
		}
		else if (RoomType.RT_GUERRILLA_ARENA_DEATHMATCH == JDConfig.Instance._roomType && !DeathMatchContext.Instance.IsIntrude)
		{
			initPlayersDeathMatch();
			if (null != _playersRoot)
			{
				_playersRoot.SetActive(true);
			}
			if (null != _bar)
			{
				_bar.gameObject.SetActive(false);
			}
			if (null != _tipText)
			{
				_tipText.gameObject.SetActive(false);
			}
		}
		else if (JDConfig.Instance._roomType == RoomType.RT_BOSS_RAID)
		{
			initPlayersBossRaid();
			if (null != _playersRoot)
			{
				_playersRoot.SetActive(true);
			}
			if (null != _bar)
			{
				_bar.gameObject.SetActive(false);
			}
			if (null != _tipText)
			{
				_tipText.gameObject.SetActive(false);
			}
		}
		else
		{
			foreach (PlayerPortrait p in _players)
			{
				p.Hide();
			}
			if (null != _playersRoot)
			{
				_playersRoot.SetActive(false);
			}
			if (null != _bar)
			{
				_bar.gameObject.SetActive(true);
			}
			if (null != _tipText)
			{
				_tipText.gameObject.SetActive(true);
			}
		}
		// Started on every init and reports progress until loading reaches 100, then keeps the
		// connection alive.
		StartCoroutine(process_SendLoadingProgress());
	}
	
	/// <summary>
	/// デスマッチ用の準備（デスマッチはロビーに集まるのはボスレイドなどと共通だが、
	/// ゲーム開始の瞬間だけは龍虎の対戦など固定で入るのでその準備）
	/// </summary>
	private void initPlayersDeathMatch()
	{
		// Blue team players fill even slots 0,2,4 and others fill odd slots 1,3,5. More players
		// on one side than slots throws IndexOutOfRange.
		int friendlies = 0, competitors = 1;
		uint myObjectID = ObjectManager.Instance.GetLocalPCObjectId();
		_objectIDToPlayer.Clear();
		
		foreach (Network.PlayerContext pc in Network.Instance._roomContext.players_)
		{
			PlayerPortrait portrait;
			uint objectID = pc.player.instanceInfo.objectId;
			
			if (pc.teamId == (uint)TorchCharacterController.TeamID.e_BlueTeam)
			{
				portrait = _players[friendlies];
				friendlies += 2;
			}
			else
			{
				portrait = _players[competitors];
				competitors += 2;
			}
			
			portrait.Show(pc, _classFaces, myObjectID);
			// Dictionary.Add throws if two players share an object ID.
			_objectIDToPlayer.Add(objectID, portrait);
		}
		
		// 未設定はHIDE
		for (; (friendlies<_players.Length); friendlies+=2)
		{
			_players[friendlies].Hide();
		}
		for (; (competitors<_players.Length); competitors+=2)
		{
			_players[competitors].Hide();
		}
		
		// 自分のマーカーを移動
		PlayerPortrait myPortrait;
		if (_objectIDToPlayer.TryGetValue(myObjectID, out myPortrait))
		{
			_mySelected.SetActive(true);
			UIUtility.MoveToTransform2D(_mySelected.transform, myPortrait.Panel.transform);
		}
	}
	
	/// <summary>
	/// ボスレイドの準備
	/// </summary>
	private void initPlayersBossRaid()
	{
		// Players fill slots in room order, and more players than slots throws IndexOutOfRange.
		int index = 0;
		uint myObjectID = ObjectManager.Instance.GetLocalPCObjectId();
		_objectIDToPlayer.Clear();
		
		foreach (Network.PlayerContext pc in Network.Instance._roomContext.players_)
		{
			PlayerPortrait portrait;
			uint objectID = pc.player.instanceInfo.objectId;
			
			portrait = _players[index++];
			
			portrait.Show(pc, _classFaces, myObjectID);
			_objectIDToPlayer.Add(objectID, portrait);
		}
		
		// 中央揃えで位置決め
		if (0 < index)
		{
			// The panels are spread evenly across the screen and centred on the middle. For a
			// 1200-wide screen with 5 slots, delta is 200, and 3 players are placed at x = -200, 0
			// and 200.
			float delta = UIUtility.GetScreenDimension(null).x / (_players.Length + 1);
			float pos = -(index-1) * delta / 2;
			for (int i = 0; i < index; ++i)
			{
				Transform t = _players[i].Panel.transform;
				Vector3 p = t.localPosition;
				p.x = pos;
				t.localPosition = p;
				pos += delta;
			}
		}
		// 未設定はHIDE
		for (; (index<_players.Length); ++index)
		{
			_players[index].Hide();
		}
		
		// 自分のマーカーを移動
		PlayerPortrait myPortrait;
		if (_objectIDToPlayer.TryGetValue(myObjectID, out myPortrait))
		{
			_mySelected.SetActive(true);
			UIUtility.MoveToTransform2D(_mySelected.transform, myPortrait.Panel.transform);
		}
	}
	
	protected override	void Update ()
	{
		// 自分の値は当然必ず見れるので、ここで早くに表示開始
		uint myObjectID = ObjectManager.Instance.GetLocalPCObjectId();
		PlayerPortrait myPortrait;
		if (_objectIDToPlayer.TryGetValue(myObjectID, out myPortrait))
		{
			// The local bar uses the fraction truncated to a whole percent, so 0.876 becomes 87.
			myPortrait.SetProgress((uint)(_progress*100.0f));
		}
		base.Update();
	}
	
	/// <summary>
	/// Returning false keeps Update calling this every frame until the context reports that loading
	/// has ended. A friendly match that is already in character select hides the page at once.
	/// </summary>
	protected override bool Done()
	{
		// 対戦モードの場合、ローディング終了までお待ちやす
		if (JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVP_Avatar() && !DeathMatchContext.Instance.LoadingEnd)
		{
			// ローディング終了サインが出るまで、フレンドマッチのキャラクター選択画面ならばローディングを消去する
			// 非同期対戦（フレンドマッチ）の時はローディングが終了し、キャラクター選択が終わればすぐにバトルが始まるように変更
			if (DeathMatchContext.Instance.IsFriendlyMatch && Network.Instance._roomContext.state_ == RoomState.RSTAT_CHARASELECT)
			{
				HideLoadingPage();
				return true;
			}
			return false;
		}
		else if (JDConfig.Instance.IsBossRaid() && !BossRaidContext.Instance.LoadingEnd)
		{
			// ボスレイドも一緒
			return false;
		}
		
		StopCoroutine(process_SendLoadingProgress());
		
		HideLoadingPage();
		return true;
	}
	
	/// <summary>
	/// ローディングの進捗が分かったので、
	/// </summary>
	public override void UpdateLoadingProgress(uint objectId, uint progress)
	{
		// The local player's own ID is ignored because Update already sets that bar. Unknown IDs
		// are dropped.
		if (ObjectManager.Instance.GetLocalPCObjectId() == objectId)
		{
			return;
		}
		
		PlayerPortrait p;
		if (_objectIDToPlayer.TryGetValue(objectId, out p))
		{
			p.SetProgress(progress);
		}
	}
	
	/// <summary>
	/// ロードの進捗状況をサーバーに通知
	/// </summary>
	private IEnumerator process_SendLoadingProgress()
	{
		// Progress is sent only when it changes by more than float epsilon. The loop ends once 1.0
		// has been sent.
		float lastSendingProgress = 0.0f;
		while (lastSendingProgress < 1.0f)
		{
			if (Mathf.Abs(_progress - lastSendingProgress) > Mathf.Epsilon)
			{
				Network.Instance.SendLoadingProgressReq((uint)(_progress * 100));
				lastSendingProgress = _progress;
			}
			// WaitForSeconds uses scaled time, so multiplying by timeScale keeps the interval near
			// 0.5 real seconds. At timeScale 0.5, the wait is 0.25 scaled seconds.
			yield return new WaitForSeconds(0.5f * Time.timeScale);
		}

		//ここは念のために
		while(true)
		{
			// Runs until this object is deactivated and destroyed by HideLoadingPage.
			yield return new WaitForSeconds(5.0f*Time.timeScale);
			Network.Instance.SendKeepAlive();
		}
	}
}
