/*
 * Runs a town roulette NPC. Entering books the roulette with the server, points the camera at it
 * and shows the spin and out buttons. A spin, paid with gems after a confirmation dialog when
 * required, asks the server for a result and plays the animation clip named after the returned
 * position index. The inherited _inTransaction flag keeps the request coroutines from overlapping,
 * and _state moves between entering and entered. Leaving sends an unbook request and hands the NPC
 * back to RalraTialageController. The static instance also replays other players' spins from
 * notifications and posts jackpot news.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Collections;
using PridaRix;
using obritia;
using obritia.Common;
using obritia.Game;
using obritia.Comm;
using SecureTypeForUnity;

public class TownRouletteHandler : VillageNPCBase
{
	public GameObject       _roulettePanel;
	public TileButtonHandler _rouletteSpinButton;
	public SpriteText		_rouletteSpinPrice;
	public TileButtonHandler _rouletteOutButton;
	public TileButtonHandler _roulletSkipButton;
	
	public SpriteRoot		_rouletteGaugeBar;
	public float			_rouletteGaugeHeight;

	public float 		 _spinDuration;
	private string		 _currSpinAnimName;

	public AudioClip	 _spinSound;

	private DialogBackground _gemDB;

	/// <summary>
	/// Set in Awake to the most recently awakened instance; SimulatedSpinRoulette does nothing
	/// while it is null.
	/// </summary>
	private static TownRouletteHandler _instance = null;
	
	public static TownRouletteHandler Instance
	{
		get { return _instance; }		
	}
	
	private void Awake()
	{
		_instance = this;

		// The panel stays hidden until entering succeeds.
		if(_roulettePanel != null)
			_roulettePanel.SetActive(false);
	}
	
	/// <summary>
	/// Decides whether the next spin costs gems. It comes from the book answer on entering and is
	/// set true after each completed spin.
	/// </summary>
	private bool	_useGem = false;
	
	public bool UseGem
	{
		get { return _useGem; }
		set { _useGem = value; }
	}

	/// <summary>
	/// Skip handler: hides the skip button and restores the entered state. After 0.2 s, it runs the
	/// current spin clip at speed 150 so the clip races to its end.
	/// </summary>
	public void StopRoulette()
	{
		_state = State.STATE_ENTERED;
		_roulletSkipButton.gameObject.SetActive(false);
		UIStackManager.Instance.RemoveByTag("UI_ROULETTE_SKIP");
		
		StartCoroutine(processStopAnim());
		// ResetRoulette clears _stopAnim, so it must run before the flag is set on the next line;
		// the flag then ends the wait loop in processRouletteSpin early.
		ResetRoulette();
		_stopAnim = true;
	}
	
	private IEnumerator processStopAnim()
	{
		yield return new WaitForSeconds(0.2f);

		// Looks up the clip by the name remembered in Process_SpinRoulette; if none matches,
		// nothing changes.
		foreach(AnimationState aState in GetComponent<Animation>())
		{
			if(aState.name == _currSpinAnimName)
			{
				aState.weight = 1.0f;
				aState.speed = 150.0f;
				break;
			}
		}
	}
	
	private bool	_stopAnim = false;
	
	/// <summary>
	/// Plays the clip named by the number as text, so 3 plays the state named "3". If no clip
	/// matches, nothing plays, but _spinDuration is still returned and callers wait the full time.
	/// </summary>
	public float SpinRoulette(int	number)
	{
		foreach(AnimationState a in GetComponent<Animation>())
		{
			if(a.name == number.ToString())
			{
				// Stopping by name first keeps an earlier spin coroutine from later setting a
				// clip's speed to 0.
				StopCoroutine("Process_SpinRoulette");
				StartCoroutine("Process_SpinRoulette", a);
				break;
			}
		}

		return _spinDuration;
	}
	
	/// <summary>
	/// Clears the skip flag and sets the current spin clip back to weight 1 and speed 1 without
	/// rewinding it.
	/// </summary>
	public void ResetRoulette()
	{
		_stopAnim = false;
		
		foreach(AnimationState aState in GetComponent<Animation>())
		{
			if(aState.name == _currSpinAnimName)
			{
				aState.weight = 1.0f;
				aState.speed = 1.0f;
				break;
			}
		}
	}
	
	/// <summary>
	/// Restarts the clip from time 0 and plays the spin sound 0.2 s in. When _spinDuration has
	/// passed in total, it sets speed 0 to hold the reached pose; with a duration of 5, the sound
	/// comes at 0.2 s and the freeze at 5.0 s.
	/// </summary>
	IEnumerator Process_SpinRoulette(AnimationState	selectAnim)
	{
		GetComponent<Animation>().Stop();
		
		selectAnim.time = 0;
		selectAnim.speed = 1;
		_currSpinAnimName = selectAnim.name;
		
		GetComponent<Animation>().CrossFade(_currSpinAnimName, 0.0f, PlayMode.StopAll);

		yield return new WaitForSeconds(0.2f);
		
		if(null != _spinSound)
		{
			AudioManager.Instance.Play3DSound(_spinSound, transform.position, 1, 1.0f, -1, -1);
		}
		
		yield return new WaitForSeconds( _spinDuration-0.2f);
		
		selectAnim.speed = 0f;
	}
	
	/// <summary>
	/// Does nothing when already entered; otherwise marks the roulette as entering and starts the
	/// book request.
	/// </summary>
	public override void MakeEnter()
	{
		if(_state != State.STATE_ENTERED)
		{
			_state = State.STATE_ENTERING;
		
			StartCoroutine(processRouletteIn());
		}
	}

	/// <summary>
	/// Returns true for every hit object and in every state.
	/// </summary>
	public override bool OnUIClick(GameObject hitObj)
	{
		if(_state == State.STATE_ENTERED)
		{
			if(hitObj == _rouletteSpinButton.gameObject ||
			   hitObj == _rouletteOutButton.gameObject)
			{
				return true;
			}
			
			if(_gemDB != null)
			{
				BoxCollider[] colliders = _gemDB.GetComponents<BoxCollider>();
				
				if(colliders != null)
				{
					foreach(BoxCollider collider in colliders)
					{
						if(hitObj == collider.gameObject)
						{
						return true;
						}
					}
				}
				
				BoxCollider[] childColliders = _gemDB.GetComponentsInChildren<BoxCollider>();
				
				if(childColliders != null)
				{
					foreach(BoxCollider childCollider in childColliders)
					{
						if(hitObj == childCollider.gameObject)
						{
						return true;
						}
					}
				}
			}
		}

		return true;
	}
	
	public override void MakeInactive()
	{
		showRouletteButtons(false);

		_state = State.STATE_INACTIVE;
	}
	
	/// <summary>
	/// Does nothing while the spin button is disabled. A gem spin with fewer gems than
	/// PriceTable.Roulette_Gem closes the roulette and shows an error; otherwise the confirmation
	/// dialog decides. A free spin disables the button and requests at once.
	/// </summary>
	private void onRouletteSpin()
	{
		if( !_rouletteSpinButton.controlIsEnabled )
		{
			return;	
		}
			
		if( _useGem )
		{
			if( JDGameData.Gem < PriceTable.Roulette_Gem )
			{
				onRouletteOut();
				ErrorDialog.ShowNotEnoughGem();
			}
			else
			{
				showGemDialog();
			}
		}
		else
		{
			UIUtility.SetButtonEnabled(_rouletteSpinButton, false);
			rouletteSpinImpl();
		}
	}

	private void rouletteSpinImpl()
	{
		UIStackManager uim = UIStackManager.Instance;

		// The skip button replaces the roulette panel during the spin. It is registered in the UI
		// stack under a tag so the same tag can remove it later.
		_roulletSkipButton.gameObject.SetActive(true);
		
		showRouletteButtons(false);
		uim.AddNearest("UI_ROULETTE_SKIP", _roulletSkipButton.gameObject);
		uim.Position(false);
		
		StartCoroutine(processRouletteSpin());
	}

	private void showGemDialog()
	{
		TorchStringTable string_table = TorchStringTable.Instance;
		
		// _gemDB stays set while the dialog is open, so OnUIClick and processRouletteOut can find
		// it.
		_gemDB = DialogBackground.CreateClassicDialogBackground();

		_gemDB._TitleText.Text = string_table.GetString("notice", true);
		_gemDB._ContentText.Text = string.Format(string_table.GetString("roulette_gem_confirm_f", true), PriceTable.Roulette_Gem);
		_gemDB._ButtonInfos = new DialogBackground.ButtonInfo[] { 
			new DialogBackground.ButtonInfo(string_table.GetString("cancel", true), "DIALOG_BACKGROUND_BACK", true), 
			new DialogBackground.ButtonInfo(string_table.GetString("roulette_spin", true), "DIALOG_BACKGROUND_YES", true,
			                                0f, DialogBackground.InfoIconType.TYPE_GEM, 
			                                PriceTable.Roulette_Gem.ToString())};
		
		_gemDB._Callback = delegate(DialogBackground db)
		{

			// Result is read before DEFAULT_CALLBACK runs, and _gemDB is cleared whichever button
			// was pressed; only DIALOG_BACKGROUND_YES starts the spin.
			string result = db.Result;
			DialogBackground.DEFAULT_CALLBACK(db);
			_gemDB = null;
	
			if( result.Equals("DIALOG_BACKGROUND_YES") )
			{
				rouletteSpinImpl();
			}

			return;
		};
		
		_gemDB.Apply();
		_gemDB.Show(false);
	}
	
	private IEnumerator processRouletteSpin()
	{
		if(_inTransaction)
			yield break;

		_inTransaction = true;

		RPCContext rpc 	= new RPCContext();
		
		TorchSpinner.Instance.ShowSpinner(true);

		yield return StartCoroutine( Network.Instance.RPC_RouletteReq(rpc, _useGem) );

		TorchSpinner.Instance.ShowSpinner(false);
	
		// A transport error that CheckDefaultError reports closes the roulette; other transport
		// errors fall through to deserializing the answer.
		if( default(RPCContext.RPCError) != rpc._errorCode )
        {
			if(ErrorDialog.CheckDefaultError(rpc._errorCode))
			{
				_inTransaction = false;
				UIManager.instance.blockInput = false;
				
				rouletteOut();
				
				yield break;
			}
		}
		
		RouletteAns ans = Network.Instance.Deserialize<RouletteAns>(rpc._ans);
		// A server-side failure restores the buttons without closing, so the player can try again.
		if( ErrorCode.Success != ans.errorCode )
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			_inTransaction = false;
			_roulletSkipButton.gameObject.SetActive(false);
			UIStackManager.Instance.RemoveByTag("UI_ROULETTE_SKIP");
			showRouletteButtons(true);
			yield break;
		}

		// The price is taken off locally first and later overwritten by ans.rest, the balance the
		// server returns.
		if( _useGem )
		{
			JDGameData.Gem -= (uint)PriceTable.Roulette_Gem;
			TopMenuController.UpdateStat(false);
		}

		float duration = SpinRoulette((int)ans.posIndex);

		float elpasedTime = 0.0f;
		// Waits out the duration frame by frame so StopRoulette can cut it short through
		// _stopAnim.
		while(elpasedTime < duration)
		{
			elpasedTime += Time.deltaTime;
			
			if(_stopAnim)
			{
				elpasedTime = duration;
				break;
			}
			
			yield return null;
		}

		yield return new WaitForSeconds(0.2f);
		_useGem = true;
		
		TorchItemDef.ItemData itemData = JDItemTable.GetItemData(ans.itemInfo.itemType);
		// Gacha tickets are not added to the selected character's items here.
		if( null != itemData
		&& !itemData.IsGachaTicket() )
		{
			JDGameData.AddSelCharItem(ans.itemInfo, false);
		}

		JDGameData.Gem = ans.rest;
		TopMenuController.UpdateStat(false);

		UIStackManager uim = UIStackManager.Instance;
		
		_roulletSkipButton.gameObject.SetActive(false);
		uim.RemoveByTag("UI_ROULETTE_SKIP");

		showRouletteButtons(true);
		_state = State.STATE_ENTERED;
	
		ItemReceiveDialogController.ShowItemReceive("village_roulette_receive", ans.itemInfo);

		// luckGauge is a percentage of _rouletteGaugeHeight, so 40 on a 200-unit bar gives 80;
		// ApplyGaugeHeight caps anything above 100%.
		ApplyGaugeHeight(_rouletteGaugeBar, (uint)(_rouletteGaugeHeight * ((float)ans.luckGauge / 100.0f)));

		// Puts the clip's speed back to 1 after it was frozen at 0 or raised to 150 by a skip.
		ResetRoulette();
		
		_inTransaction = false;
	}
	
	private void onRouletteOut()
	{
		StartCoroutine(processRouletteOut());
	}

	/// <summary>
	/// Books the roulette. _inTransaction is cleared as soon as the reply arrives, so an error only
	/// ends this coroutine.
	/// </summary>
	private IEnumerator processRouletteIn()
	{
		if(_inTransaction)
			yield break;

		RPCContext rpc 	= new RPCContext();
		
		_inTransaction = true;

		TorchSpinner.Instance.ShowSpinner(true);

		yield return StartCoroutine( Network.Instance.RPC_RouletteBookReq(rpc, true) );

		TorchSpinner.Instance.ShowSpinner(false);
	
		_inTransaction = false;
		
		if( default(RPCContext.RPCError) != rpc._errorCode )
		{
			if(ErrorDialog.CheckDefaultError(rpc._errorCode))
			{
				_inTransaction = false;
				yield break;
			}
		}
		
		RouletteBookAns ans = Network.Instance.Deserialize<RouletteBookAns>(rpc._ans);
		
		if( ErrorCode.Success != ans.errorCode )
		{
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		_gemDB = null;

		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		
		if( null != camController )
		{
			_state = State.STATE_ENTERING;
			camController.ChangeCamMode_LookAt(transform, 5.0f, 80.0f, 0.4f, false, false, 5);
		}

		// This wait equals the 0.4 passed to the camera call above, so the buttons appear after
		// it.
		yield return new WaitForSeconds(0.4f);
		
		_useGem = ans.useGem;
		showRouletteButtons(true);
		
		_state = State.STATE_ENTERED;

		ApplyGaugeHeight(_rouletteGaugeBar, (uint)(_rouletteGaugeHeight * ((float)ans.luckGauge / 100.0f)));
	}

	/// <summary>
	/// Shows or hides the panel and adds it to or removes it from the UI stack, keyed by the
	/// panel's hash code as text. With gems, the label gets a trailing line break and the gem price
	/// label is shown.
	/// </summary>
	private void showRouletteButtons(bool show)
	{
		UIStackManager uim = UIStackManager.Instance;
		
		_roulettePanel.SetActive(show);

		if(show)
		{

			if( _useGem )
			{				
				_rouletteSpinButton.Text = TorchStringTable.Instance.GetString("roulette_spin", true) + "\n ";

				_rouletteSpinPrice.gameObject.SetActive(true);
				UIUtility.SetTextWithIconOnLeft(_rouletteSpinPrice, PriceTable.Roulette_Gem);
			}
			else
			{
				_rouletteSpinButton.Text = TorchStringTable.Instance.GetString("roulette_spin", true);
				_rouletteSpinPrice.gameObject.SetActive(false);
			}

			UIUtility.SetButtonEnabled(_rouletteSpinButton, true);
			UIUtility.SetButtonEnabled(_rouletteOutButton, true);
			
			uim.AddNearest(_roulettePanel.GetHashCode().ToString(), _roulettePanel);
			uim.Position(false);
		}
		else
		{
			uim.RemoveByObject(_roulettePanel);
		}
	}
	
	/// <summary>
	/// Starts the leave request after 10 s.
	/// </summary>
	private IEnumerator processCheckRouletteTimeout()
	{
		yield return new WaitForSeconds(10.0f);
		
		StartCoroutine(processRouletteOut());
	}
	
	/// <summary>
	/// Returns without leaving while a request runs. Otherwise it closes any open gem dialog and
	/// sends the unbook request. It leaves whether or not that succeeds, and an error only shows a
	/// dialog.
	/// </summary>
	private IEnumerator processRouletteOut()
	{
		if(_inTransaction)
		{
			yield break;	
		}

		if(_gemDB != null)
		{
			DialogBackground.DEFAULT_CALLBACK(_gemDB);
			_gemDB = null;
		}
		
		RPCContext rpc 	= new RPCContext();

		_inTransaction = true;

		TorchSpinner.Instance.ShowSpinner(true);

		yield return StartCoroutine( Network.Instance.RPC_RouletteBookReq(rpc, false) );
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		_inTransaction = false;
	
		if( default(RPCContext.RPCError) != rpc._errorCode )
        {
			ErrorDialog.CheckDefaultError(rpc._errorCode);
		}
		else
		{
		
			RouletteBookAns ans = Network.Instance.Deserialize<RouletteBookAns>(rpc._ans);
			
			if( ErrorCode.Success != ans.errorCode )
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
			}
		}
			
		rouletteOut();
	}

	/// <summary>
	/// Undoes the camera look-at only while the camera is still in that mode, then hands the NPC
	/// back to RalraTialageController.
	/// </summary>
	private void rouletteOut()
	{
		showRouletteButtons(false);
		
		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		
		if( null != camController
		&& IsometricCameraController.CameraMode.CamMode_LookAt == camController._currentCamMode )
		{
			camController.StopCamMode_LookAt(true);
		}
		
		RalraTialageController.TriggerNPC(this);		
		
	}
	
	private void simulatedSpinRoulette(RouletteNoti noti)
	{
		StartCoroutine(processSimulatedSpinRoulette(noti));
	}
	
	/// <summary>
	/// Replays a spin the server announced; no gems or items change here. A jackpot posts a news
	/// chat message naming the player from the room context, and players not found there are
	/// skipped.
	/// </summary>
	private IEnumerator processSimulatedSpinRoulette(RouletteNoti noti)
	{
		float duration = SpinRoulette((int)noti.posIndex);
		
		yield return new WaitForSeconds(duration);
		
		TorchItemDef.ItemData itemData = JDItemTable.GetItemData(noti.itemInfo.itemType);
		
		if(itemData != null && noti.jackpot == true)
		{
			string itemName = TorchColorTag.PrefixedColoredItemName(itemData, noti.itemInfo, true);
			Network.PlayerContext playerCtx = Network.Instance._roomContext.GetPlayer(noti.objectId);
			
			if(playerCtx != null)
			{
			
				CommClient.Instance.AddSystemMessage(
					ChatType.eChatType_News,
					ChatType.eChatArea_All,
					string.Format(TorchStringTable.Instance.GetString("roulette_jackpot_news", true), playerCtx.player.simpleInfo.name, itemName), 
					playerCtx.player.simpleInfo.langId);
					
			}
		}
		
		// Holds the result on screen for 1 s before resetting the clip's speed.
		yield return new WaitForSeconds(1.0f);
		ResetRoulette();
	}
	
	public static void SimulatedSpinRoulette(RouletteNoti noti)
	{
		if(_instance != null)
		{
			_instance.simulatedSpinRoulette(noti);	
		}
	}

	/// <summary>
	/// Caps the height at _rouletteGaugeHeight and keeps the width, so 250 on a 200-unit bar
	/// becomes 200.
	/// </summary>
	private void ApplyGaugeHeight(SpriteRoot gauge, uint height)
	{
		if(height <= _rouletteGaugeHeight)
		{
			gauge.SetSize(gauge.width, (float)height);
		}
		else
		{
			gauge.SetSize(gauge.width, _rouletteGaugeHeight);
		}
	}
}
