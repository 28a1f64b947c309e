/*
 * Shows a loading screen that survives scene loads and follows the UI camera. While it is visible,
 * the world camera renders nothing and the UI camera and ray mask are limited to the cut-scene
 * layer. Show calls init, which saves the camera and ray masks. Monitor then hands over the
 * AsyncOperation, and Update polls it every frame to turn calcProgress into the bar and text.
 * Update calls Done once loading finishes. Done usually ends in HideLoadingPage, which restores
 * the saved masks and destroys the object. In server-controlled rooms, the final tenth of the bar
 * waits for SetPCSpawnComplete and for every player's skill preload.
 */
using UnityEngine;
using System.Collections;

public class LoadingController : MonoBehaviour
{
	public EZScreenPlacement[] _anchors;                // place anchored to the screen
	public AnchoredManipulator [] _anchored;            // placed to centered on the anchors
	public SpriteRoot _bar;                             // gauge
	public SpriteText _barPercentText;                  // just percentage value
	public SpriteText _tipText;                         // description about gameplay
	public GameObject _logoReborn;                      // west logo
	public GameObject _logoAvenger;                     // east logo
	public AutoSimpleSprite _background;                // background
	public string _bgMaterialName;                      // background material
	
	/// <summary>
	/// Null until Monitor is called; Update does nothing while it is null.
	/// </summary>
	protected AsyncOperation _op;
	protected Transform _uiCamera;
	/// <summary>
	/// These three masks are saved by init, or later by refreshPosition, and HideLoadingPage writes
	/// them back, so they must be captured before the overrides are applied.
	/// </summary>
	private int _originalUICullingMask;
	private int _originalMainCullingMask;
	private int _originalRayMask;

	/// <summary>
	/// Done runs only when done turns from false to true. If Done returns false, Update returns
	/// before this flag is updated, so Done is tried again on the next frame.
	/// </summary>
	private bool _prevFrameLoadingDone;
	/// <summary>
	/// Set by Show; it picks the intro text in Show and the intro branch in Done.
	/// </summary>
	private bool _isIntro = false;
	
	/// <summary>
	/// progress value
	/// </summary>
	protected float _progress = 0.0f;
	
	/// <summary>
	/// loading time
	/// </summary>
	private float _accLoadingTime = 0.0f;
	
	/// <summary>
	/// dogc
	/// </summary>
	private bool _doGc = false;
	
	/// <summary>
	/// time after loading progress req
	/// </summary>
	private float _elapseTimeAfterLoadingProgressReq = 0.0f;
	
	/// <summary>
	/// すキャラクターのスポーンが完了しているか
	/// </summary>
	private bool _pcSpawnComplete = false;
	
	protected virtual void Awake()
	{
		DontDestroyOnLoad(transform.gameObject);	// root 	
		DontDestroyOnLoad(this);					// this		
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// isIntro
	/// </summary>
	public virtual void Show(bool isIntro = false)
	{
		// The flag is stored before init runs, and init saves the masks and activates the object
		// before any text or logo is set.
		_isIntro = isIntro;
		init();
		if(isIntro)
		{
			if (_tipText != null)
			{
				_tipText.Text = TorchStringTable.Instance.GetString("intro_is_now_loading");
			}
			AudioManager.Instance.StopBackGroundMusic(0.5f);
		}
		else
		{
			// Exactly one of the two logos is active, chosen by the region check.
			bool isEast = JDConfig.Instance.IsEastAsia();
			// create logo
			if(null != _logoAvenger)
			{
				_logoAvenger.SetActive(isEast);
			}
			if(null != _logoReborn)
			{
				_logoReborn.SetActive(!isEast);
			}	
			if(null != _tipText)
			{
				_tipText.Text = getTip();
			}
			if (!string.IsNullOrEmpty(_bgMaterialName))
			{
				Material mat = AssetBundleManager.Instance.getMaterial(_bgMaterialName);
				_background.GetComponent<Renderer>().material = mat;
				// Assigning TileIndex to itself runs its setter again for the current index after
				// the material is swapped.
				_background.TileIndex = _background.TileIndex;
			}
		}
	}
	
	/// <summary>
	/// pct is a 0–1 fraction that is stored in _progress, and Update compares that value with 1.0.
	/// When text is null, the label shows pct*100 rounded with no decimals, so 0.456 shows as
	/// "46%". Otherwise the given text replaces the percentage.
	/// </summary>
	protected virtual void setProgress(float pct	
	                                   , string text = null
	)
	{
		_progress = pct;
		if(null != _bar)
		{
			_bar.TruncateRight(pct);
		}
		
		if(null != _barPercentText)
		{
			if(null == text)
			{
				_barPercentText.Text = string.Format("{0:0}%",pct*100.0f); 
			}
			else
			{
				_barPercentText.Text = text;
			}
		}
	}
	protected virtual void init()
	{
		// The masks are saved before they are overwritten. After this, the main camera renders
		// nothing, and both the UI camera and the ray mask see only the cut-scene layer.
		_originalUICullingMask = UIManager.instance.uiCameras[0].camera.cullingMask;
		_originalMainCullingMask = Camera.main.cullingMask;
		_originalRayMask = (int)UIManager.instance.rayMask;
		UIManager.instance.uiCameras[0].camera.cullingMask = TorchCharacterController.uiCutSceneLayerMask;
		Camera.main.cullingMask = 0;
		UIManager.instance.ChangeCameraRayMask(TorchCharacterController.uiCutSceneLayerMask);
				
		_uiCamera = UIManager.instance.uiCameras[0].camera.transform;
		// Parenting to the UI camera, setting the local pose and then unparenting places the
		// screen 2 units in front of the camera, facing the same way, without leaving it attached.
		transform.parent = _uiCamera;
		transform.localRotation = Quaternion.identity;
		transform.localPosition = Vector3.forward * 2.0f;
		transform.parent = null;

		// This resets the bar, the timer and the one-time collection flag, so a reused controller
		// starts from zero.
		setProgress(0.0f);

		_accLoadingTime = 0.0f;
		
		_doGc = false;
		
		gameObject.SetActive(true);

		// place items on anchors
		foreach(EZScreenPlacement anchor in _anchors)
		{
			anchor.PositionOnScreen();
		}
		
		foreach(AnchoredManipulator a in _anchored)
		{
			a.Position();
		}
		_elapseTimeAfterLoadingProgressReq = 0.0f;
		
		_pcSpawnComplete = false;
	}

	/// <summary>
	/// Update polls the stored operation. Unused assets are unloaded and memory is collected here,
	/// before polling starts.
	/// </summary>
	public void Monitor(AsyncOperation op)
	{
		_op = op;

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	/// <summary>
	/// This restores the masks saved by init and sets timeScale back to 1, which undoes the
	/// slowdown from Done. It then destroys this object, so each later load needs a fresh
	/// controller.
	/// </summary>
	public void HideLoadingPage()
	{
		UIManager.instance.uiCameras[0].camera.cullingMask = _originalUICullingMask;
		Camera.main.cullingMask = _originalMainCullingMask;
		Debug.Log("ChangeCameraRayMask");
		UIManager.instance.ChangeCameraRayMask(_originalRayMask);
		
		Time.timeScale = 1.0f;
		
		System.GC.Collect();

		gameObject.SetActive(false);
		DestroyImmediate(gameObject);
		
		AssetBundleManager.Instance.UnloadLoadingAsset();
		if(false == JDConfig.Instance.IsVillage())
		{
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Returns true at once outside server-controlled rooms, in the village, and in crack rooms.
	/// Otherwise it needs a finished spawn, the local PC's preload, and the preload of every other
	/// listed player whose object is already found. A found object without a simulated controller
	/// counts as not ready, and players whose object is not found yet are skipped.
	/// </summary>
	private bool isPreloadComplete()
	{
		// 2013/08/15 スキルプリロードを入れたケースの処理がサーバ発動のみだった		
		if (false == JDConfig.Instance.IsServerControl() || JDConfig.Instance.IsVillage()) return true;
		if (JDConfig.Instance.IsCrack()) return true;
		// _pcSpawnCompleteのリセットはinitで行うので注意
		if (_pcSpawnComplete == false) return false;
		
		TorchPCLocalController localPC = ObjectManager.Instance.GetLocalPCController();
		if (null != localPC && localPC._isPreloadSkillComplete)
		{
			bool preloadComplete = true;
			foreach (Network.PlayerContext player in Network.Instance._roomContext.players_)
			{
				if (player.player.instanceInfo.objectId == localPC.GetObjectId()) continue;
				Transform character = ObjectManager.Instance.FindObject(player.player.instanceInfo.objectId);
				if (null != character)
				{
					TorchPCSimulatedController simulatedPC = character.GetComponent<TorchPCSimulatedController>();
					preloadComplete = preloadComplete && simulatedPC && simulatedPC._isPreloadSkillComplete;
				}
			}
			return preloadComplete;
		}
		return false;
	}

	/// <summary>
	/// スキル発動ロードがある場合、アセットバンドルのプログレスを考慮
	/// </summary>
	/// <returns></returns>
	private float calcProgress()
	{
		// For example, op.progress is 1.0 while a preload is still pending, so this returns 0.9.
		// _progress then stays below 1.0 and done stays false. Once _accLoadingTime passes 60
		// seconds, the cap is lifted whatever the preload state.
		if (!isPreloadComplete() && _accLoadingTime < 60.0f)
		{
			// スキルロードが終わってないので、90パーセントどめにしておく
			return _op.progress * 0.9f;
		}
		else
		{
			return _op.progress;
		}
	}
	
	/// <summary>
	/// update
	/// </summary>
	protected virtual	void Update ()
	{
		// Nothing runs until Monitor has given an operation.
		if(null == _op)
		{
			return;
		}
		
		// done if whole process done.
		var done = _op.isDone && _progress >= 1.0f;
		
		// wait one cycle to delay-load
		if (done && null!=ProtoLevelSceneHandler.Instance && false==ProtoLevelSceneHandler.Instance.IsInited())
		{
			// While the level handler is not yet initialised, the frame returns before time is
			// added or Done is tried.
			return;
		}
		
		// Normal frames add deltaTime. Very short frames divide by timeScale to get real seconds,
		// so a deltaTime of 0.005 at a timeScale of 0.1 adds 0.05.
		if (Time.deltaTime > 0.01f)
		{
			// リアルタイムで加算する
			// Loadingの実行中にTimeScaleが変わってしまっても無視する
			_accLoadingTime += Time.deltaTime;
		}
		else
		{
			// スロー再生中のんびりLoadingしているのを対策
			_accLoadingTime += Time.deltaTime / Time.timeScale;
		}
		
		// set text
		if (done && !_isIntro)
		{
			// When loading is done outside the intro, PvP without avatars and boss raid show the
			// waiting text, and client-controlled rooms show the touch text. Any other done case
			// leaves the bar unchanged that frame.
			if ((JDConfig.Instance.IsPVP() && !JDConfig.Instance.IsPVP_Avatar())
				|| JDConfig.Instance.IsBossRaid())
			{
				// 対戦モード：他のプレイヤーを待っています
				setProgress(calcProgress()
				            , TorchStringTable.Instance.GetString("common_wait_other_players")
				            );
			}
			else if(false == JDConfig.Instance.IsServerControl())
			{
				// クライアント主導の時に「タッチしてスタート」
				setProgress(calcProgress()
				            , TorchStringTable.Instance.GetString("touch_screen")
				            );
			}
		}
		else
		{
			setProgress(calcProgress(), null);
		}

		// Memory is collected once per init, on the first frame that progress reaches half.
		if (_progress >= 0.5f && _doGc == false)
		{
			_doGc = true;
			System.GC.Collect();
		}
		
		// Done is called only on the frame where done first becomes true.
		if (done && !_prevFrameLoadingDone)
		{
			if(false == Done())
			{
				return;
			}
		}

		_prevFrameLoadingDone = done;
	}

	/// <summary>
	/// Raises the late update event.
	/// </summary>
	private void LateUpdate()
	{
		// The screen is placed again every frame after Update, so it tracks the UI camera as that
		// camera moves.
		refreshPosition();
	}

	/// <summary>
	/// 座標リフレッシュ
	/// </summary>
	private void refreshPosition()
	{
		// ノービスへのダイレクトDLの場合には_uiCameraが取れないことがあるので
		// 取れていなければcullingMaskなども含め記録して見直す
		if (null == _uiCamera && null != UIManager.instance && 0 != UIManager.instance.uiCameras.Length)
		{
			// Same capture and override as in init, done late when init had no camera. The screen
			// is placed 30 units ahead here, not the 2 used by init.
			this._uiCamera = UIManager.instance.uiCameras[0].camera.transform;
			this._originalUICullingMask = UIManager.instance.uiCameras[0].camera.cullingMask;
			this._originalMainCullingMask = Camera.main.cullingMask;
			this._originalRayMask = (int)UIManager.instance.rayMask;
			UIManager.instance.uiCameras[0].camera.cullingMask = TorchCharacterController.uiCutSceneLayerMask;
			Camera.main.cullingMask = 0;
			UIManager.instance.ChangeCameraRayMask(TorchCharacterController.uiCutSceneLayerMask);
			transform.parent = this._uiCamera;
			transform.localRotation = Quaternion.identity;
			transform.localPosition = Vector3.forward * 30.0f;
			transform.parent = null;
		}
		else
		{
			// If _uiCamera is still null, there is no parent, so the local values act as world
			// position and rotation.
			transform.parent = _uiCamera;
			transform.localRotation = Quaternion.identity;
			transform.localPosition = Vector3.forward * 30.0f;
			transform.parent = null;
		}
	}
	
	/// <summary>
	/// 完了
	/// </summary>
	/// <returns></returns>
	protected virtual bool Done()
	{
		// The return value tells Update whether finishing succeeded; false makes it retry next
		// frame. Normal single play slows time, then hides the page and unloads the scene. The
		// intro leaves the page up and only marks loading as done. Daily dungeon and labyrinth
		// rooms hide after a delay.
		if (!_isIntro && JDConfig.Instance.IsSingleNormal())
		{
			if (_barPercentText != null)
			{
				SpriteTransitionHandler curStr = _barPercentText.gameObject.GetComponent<SpriteTransitionHandler>();
				if (null != curStr)
				{
					curStr.enabled = true;
					curStr.Play(0.0f);
				}

				// 一瞬しか表示しないが、文字が止まって見えるのを回避
				Time.timeScale = 0.001f;
			}
			
			HideLoadingPage();
			AssetBundleManager.Instance.unloadScene(JDConfig.Instance._sceneName);
		}
		else
		{
			if(_isIntro)
			{
				AssetBundleManager.Instance.unloadScene("DA2_level_intro");
				_prevFrameLoadingDone = true;
				return true;
			}
			else if(JDConfig.Instance.IsVillage())
			{
				AssetBundleManager.Instance.unloadScene("DA2_village_frost");
				HideLoadingPage();
				return true;
			}
			else if (JDConfig.Instance.IsDailyDungeon()
			         || JDConfig.Instance.IsLabyrinthOrTowerRoom())
			{
				Time.timeScale = 1.0f;
				// The coroutine is started by name on this component with a 2-second delay.
				StartCoroutine("processHideLoading", 2.0f);
				return true;
			}
			else
			{
				HideLoadingPage();
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// After a wait in scaled time, daily dungeon and labyrinth rooms send a start-game request and
	/// wait for it to finish. On an RPC error or a user error code, an error dialog is shown and
	/// the loading page stays visible. Otherwise the page is hidden.
	/// </summary>
	private IEnumerator processHideLoading(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (JDConfig.Instance.IsDailyDungeon()
		    || JDConfig.Instance.IsLabyrinthOrTowerRoom())
		{
			RPCContext rpc = new RPCContext();
			yield return StartCoroutine(Network.Instance.RPC_StartGameReq(rpc, false));
			if (RPCContext.RPCError.OK != rpc._errorCode || 0 != rpc._userErrorCode)
			{
				obritia.Game.StartGameAns buyAns
					= (obritia.Game.StartGameAns)rpc.Data;
				
				ErrorDialog.ShowCommonError(buyAns.errorCode);
				yield break;
			}
		}
		
		HideLoadingPage();
		yield break;
	}
		
	/// <summary>
	/// number of consecutive tip keys for the given format
	/// </summary>
	/// <param name="keyFormat"></param>
	/// <returns></returns>
	private int getTipMaxNum(string keyFormat)
	{
		// Counts keys from index 0 up to the first one missing, with a limit of 10. If "br_tip_0"
		// and "br_tip_1" exist but "br_tip_2" does not, the result is 2.
		int i = 0;
		for (; i < 10; ++i)
		{
			string key = string.Format(keyFormat, i);
			if (false == TorchStringTable.Instance.ContainsKey(key))
			{
				break;
			}
		}
		return i;
	}
	
	private string getTip()
	{	
		// Keys are chosen by room type. Single stages first try a key for the exact level, then
		// one for its group by hundreds: level 305 tries "single_tip_305_{0}" and then
		// "single_tip_3xx_{0}". Daily dungeons assume 3 tips without checking.
		string key = string.Empty;
		int maxNum = 0;
		switch (JDConfig.Instance._roomType)
		{
		case obritia.Game.RoomType.RT_SINGLE_STAGE:		
		{
			// リリースビルドでは骨格レベルでもちゃんと出るようにする
			key = "single_tip_" + JDConfig.Instance._levelIndex + "_{0}";
			maxNum = getTipMaxNum(key);
			if (0 >= maxNum)
			{
				key = "single_tip_" + (JDConfig.Instance._levelIndex / 100) + "xx_{0}";
				maxNum = getTipMaxNum(key);
			}
		}
			break;
		case obritia.Game.RoomType.RT_SINGLE_ERROR_SHORT:		
		{			
			key = "crack_tip_{0}";
			maxNum = getTipMaxNum(key);
		}
			break;
		case obritia.Game.RoomType.RT_BOSS_RAID_BATTLE:
		case obritia.Game.RoomType.RT_BOSS_RAID:
		{
			key = "br_tip_{0}";
			maxNum = getTipMaxNum(key);
		}
			break;
		case obritia.Game.RoomType.RT_ETERNAL_HELL:
		case obritia.Game.RoomType.RT_DEATH_MATCH:
		case obritia.Game.RoomType.RT_BOSS_RAID_DEATHMATCH:
		case obritia.Game.RoomType.RT_BOSS_RAID_DOMINATE:		
		case obritia.Game.RoomType.RT_GUERRILLA_ARENA_DEATHMATCH:		
		{
			key = "dm_tip_{0}";
			maxNum = getTipMaxNum(key);						
		}
			break;
		case obritia.Game.RoomType.RT_DAILY_DUNGEON:
		{
			key = "dd_tip_{0}";
			maxNum = 3;
		}
			break;
		default:
			break;
		}
		
		// Falls back to the general tips when no key was chosen or no numbered key was found.
		if (string.Empty == key || maxNum <= 0)
		{
			key = "etc_tip_{0}";
			maxNum = getTipMaxNum(key);
		}
		
		// The integer Random.Range excludes its upper bound, so with maxNum 3 it picks an index
		// from 0 to 2.
		return TorchStringTable.Instance.GetString(string.Format(key, Random.Range(0, maxNum)));
	}
	
	/// <summary>
	/// ロードの進捗状況をサーバーに通知
	/// </summary>
	public virtual void UpdateLoadingProgress(uint objectId, uint progress)
	{
	}
	
	/// <summary>
	/// すべてのキャラクターのスポーンが完了した
	/// </summary>
	public void SetPCSpawnComplete()
	{
		// Lets isPreloadComplete get past its spawn check. Only init clears the flag again.
		_pcSpawnComplete = true;

		// もう使わないアセットは更新しまくりたいです
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
}
