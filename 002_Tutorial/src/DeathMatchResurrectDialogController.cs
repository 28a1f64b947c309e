/*
 * Shows a death-match revive dialog. StartCountDown opens it, enters menu phase and starts a
 * one-second countdown coroutine that writes into CountDown, which clamps the value and animates a
 * single digit sprite. OnButtonResurrect compares the gem balance with the solo or team price,
 * stops the countdown and sends a resurrect request. On success the local character gets its hp,
 * mp, skill cooldown, position and facing, and the dialog is destroyed. An insufficient-gem answer
 * from the server restarts the countdown from its current value, and OnDestroy leaves menu phase.
 */
using UnityEngine;
using System.Collections;

public class DeathMatchResurrectDialogController : MonoBehaviour {
	public GameObject _dialogRoot;
	public SpriteText _textDesc;
	public AutoSimpleSprite _countDownNumber;
	public UIButton _resurrectButton;
	public SpriteText _resurrectGem;
#region CONUTDOWN
	/// <summary>
	/// Starts at int.MaxValue, which no clamped value can equal, so the first assignment always
	/// shows or hides the digit.
	/// </summary>
	int lastCountDown = int.MaxValue;
	int currCountDown = 0;
	public int CountDown{
		get {return currCountDown;}
		set {
			currCountDown = value;
			// Clamps into -1..9: for example 12 becomes 9 and -5 becomes -1; -1 hides the digit.
			if(currCountDown < -1)
				currCountDown = -1;
			else if(currCountDown >= 10)
				currCountDown = 9;
			
			// Acts only on a change, so setting the same value again does not restart the digit
			// animation.
			if(lastCountDown != currCountDown)
			{
				lastCountDown = currCountDown;
				if(currCountDown == -1)
				{
					_countDownNumber.gameObject.SetActive(false);
				}
				else
				{
					_countDownNumber.gameObject.SetActive(true);
					animateCount(_countDownNumber, currCountDown);
				}
			}
		}
	}
#endregion
	
	
	/// <summary>
	/// Rest position of the digit, captured in Awake and restored by animateCountEnd after the
	/// punch moves it.
	/// </summary>
	Vector3 posCountDown = Vector3.zero;
	
	TorchPCLocalController _localPCController;
		
	void Awake()
	{
		_textDesc.Text = TorchStringTable.Instance.GetString("death_resurrect_remain_time");
		_resurrectButton.Text = TorchStringTable.Instance.GetString("resurrect_now");
		
		// The displayed price uses the same solo/team choice that OnButtonResurrect uses for its
		// gem check.
		if(JDConfig.Instance.IsPVP_Solo())
		{
			_resurrectGem.Text = PriceTable.DeathMatchSoloResurrect_Gem.ToString();
		}
		else
		{
			_resurrectGem.Text = PriceTable.DeathMatchResurrect_Gem.ToString();
		}
		
		posCountDown = _countDownNumber.transform.localPosition;
		_localPCController = ObjectManager.Instance.GetLocalPCController();
	}
	
	void OnDestroy()
	{
		JDConfig.Instance.SetMenuPhase(false, true);
		
		EZAnimator.instance.Stop(_countDownNumber.gameObject);
	}
	
	void showNotEnoughGemError()
	{
		if(false == NoticeManager.Instance.IsShowing())
		{
			NoticeManager.Instance.QueueMessage(
				TorchStringTable.Instance.GetString(obritia.Common.ErrorCode.INSUFFICIENT_GEM.ToString()),
				NoticeManager.NoticeType.e_SystemNotice, 2f);
		}
	}
	void OnButtonResurrect() 
	{
		if(JDConfig.Instance.IsPVP_Solo())
		{
			if(	PridaRix.JDGameData.Gem < PriceTable.DeathMatchSoloResurrect_Gem)
			{
				showNotEnoughGemError();
				return;
			}
		}
		else
		{
			if(	PridaRix.JDGameData.Gem < PriceTable.DeathMatchResurrect_Gem)
			{
				showNotEnoughGemError();
				return;
			}
		}
	
		// Both coroutines are started by name, so this string overload can stop the running
		// countdown while the request is pending.
		StopCoroutine("process_countdown");
		
		StartCoroutine("Process_AccountBasedResurrect");
	}
	
	IEnumerator Process_AccountBasedResurrect()
	{
		TorchSpinner.Instance.ShowSpinner();
		
		var rpc = new RPCContext();
		rpc.AutoReconnect = false;
		yield return StartCoroutine(Network.Instance.RPC_ResurrectReq(rpc, true, 0));
		
		TorchSpinner.Instance.ShowSpinner(false);
		
		// A timeout, a socket error, or OK with a nonzero user error code ends the coroutine here
		// without a message.
		switch(rpc._errorCode)
		{
		case RPCContext.RPCError.OK:
			if(0 != rpc._userErrorCode)
			{
				yield break;
			}
			break;
			
		case RPCContext.RPCError.TIMEOUT:
		case RPCContext.RPCError.SOCKET_ERROR:
			yield break;
		}
		
		var ans = Network.Instance.Deserialize< obritia.Game.ResurrectAns >(rpc._ans);
		if(obritia.Common.ErrorCode.OK != ans.errorCode)
		{
			if(obritia.Common.ErrorCode.INSUFFICIENT_GEM ==  ans.errorCode)
			{
				showNotEnoughGemError();
				// The countdown was stopped before the request; it resumes from the last value
				// written to CountDown.
				StartCoroutine("process_countdown", CountDown);
			}
			else
			{
				ErrorDialog.ShowCommonError(ans.errorCode);
			}
			yield break;
		}
		
		// The balance is replaced with the server's remaining gems instead of being reduced
		// locally.
		PridaRix.JDGameData.Gem = ans.rest;
		
		if(null != _localPCController)
		{
			_localPCController.Resurrect((int)ans.resultHp, (int)ans.resultMp);
			// The cooldown in the answer is applied only when it targets the local character.
			if(ans.skillCoolTimeInfo.objectId == ObjectManager.Instance.GetLocalPCObjectId())
			{
				_localPCController.SetSkillCoolTime(ans.skillCoolTimeInfo.skillGroup, ans.skillCoolTimeInfo.coolTime);
			}
			_localPCController.SetPositionForcely(Network.ToVector(ans.pos));
			_localPCController.transform.rotation = Quaternion.Euler(0f, ans.rot_y, 0f);
			
			var camController = Camera.main.GetComponent<IsometricCameraController>();
			if(null != camController)
			{
				camController.ModifyCameraFrontAngleRespectToTarget(ProtoLevelSceneHandler.Instance._levelConfig._sphericalFrontAngle);
			}
		}
		
		// Destroying the dialog triggers OnDestroy, which leaves menu phase.
		DestroyObject(transform.gameObject);
	}
	
	/// <summary>
	/// A negative argument takes the duration from DeathMatchContext. If the result menu is visible
	/// and the game has ended, the dialog destroys itself; otherwise the result menu is hidden.
	/// Stopping before starting keeps only one countdown running.
	/// </summary>
	public void StartCountDown(int initialCount = -1)
	{
		if(initialCount < 0)
		{
			initialCount = (int)DeathMatchContext.Instance.ResurrectCountDown;
		}
		
		var menuCtrl = DeathMatchHUD.Instance.GetResultMenuController();
		if(null != menuCtrl && menuCtrl.gameObject.activeSelf)
		{
			if(DeathMatchContext.Instance.IsGameEnded())
			{
				DestroyObject(transform.gameObject);
				return;
			}
			
			menuCtrl.gameObject.SetActive(false);
		}
		
		JDConfig.Instance.SetMenuPhase(true, true);
		_dialogRoot.SetActive(true);
		StopCoroutine("process_countdown");
		StartCoroutine("process_countdown", initialCount);
	}
	
	/// <summary>
	/// Sets the tile to the digit, stops earlier animations on it, then scales it from 2x to 1x and
	/// punches it 40 units right, both over 0.6 seconds.
	/// </summary>
	void animateCount(AutoSimpleSprite sprite, int spriteIndex)
	{
		var go = sprite.gameObject;
		sprite.TileIndex = spriteIndex;
		go.SetActive(true);
		
		EZAnimator.instance.Stop(go);
		
		AnimateScale.Do(go, EZAnimation.ANIM_MODE.FromTo, Vector3.one*2f, Vector3.one , 
						new EZAnimation.Interpolator(EZAnimation.cubicOut), 0.6f, 0, null,animateCountEnd);
		PunchPosition.Do(go, Vector3.right*40, 0.6f, 0, null, null);
	}
	/// <summary>
	/// Only the scale animation calls this; it snaps the digit back to its rest position, undoing
	/// any offset left by the punch.
	/// </summary>
	void animateCountEnd(EZAnimation anim)
	{
		var anim_scale = anim as AnimateScale;
		if(null != anim_scale)
		{
			var subject = (GameObject)anim_scale.GetSubject();
			if(subject == _countDownNumber.gameObject)
			{
				subject.transform.localPosition = posCountDown;
			}
		}
	}
	
	/// <summary>
	/// Counts from initialCount down to 0, once a second: with 5 it shows 5, 4, 3, 2, 1, 0 over
	/// about six seconds and hides the button when 1 appears. With 0 the button stays visible.
	/// </summary>
	IEnumerator process_countdown(int initialCount)
	{
		for(var i = initialCount ; i >= 0  ; i--)
		{
			CountDown = i;
			if(1 == i)
			{
				_resurrectButton.gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
}
