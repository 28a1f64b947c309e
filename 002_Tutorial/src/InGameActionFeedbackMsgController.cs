/*
 * Shows action feedback messages in a fixed pool of slots. AddActionFeedbackMsg either raises the
 * multiplier of a live slot with the same case or claims a slot whose case is e_None, sets its
 * texture and plays a slide-in or a counter animation. If no slot matches or is free, the message
 * is dropped. LateUpdate counts each slot's time down and starts a slide-out near the end. The
 * slide-out's callback frees the slot.
 */
using UnityEngine;
using System;

public class InGameActionFeedbackMsgController : MonoBehaviour 
{
    #region Class Variables
	/// <summary>
	/// The pool of slots; its length caps how many messages can show at once.
	/// </summary>
	public ActionFeedbackContext[] _feedbackMsgList;
	
	/// <summary>
	/// Maps a case to its texture; the first match wins, and with no match the slot keeps its
	/// previous texture.
	/// </summary>
	public ActionFeedBackTextureMapper[] _mappingMsgToTex;
	
	public Transform _feedbackMsgAnimStartPos;
	public Transform _feedbackMsgAnimEndPos;
	private Vector3 _feedbackMsgPunchMag = new Vector3(45, 18, 0);
	/// <summary>
	/// Each message lives for the show time plus the fade time, 3 + 0.1 = 3.1 seconds.
	/// </summary>
	private float _msgShowDuration = 3;
	private float _msgFadeDuration = 0.1f;
	#endregion

    #region Class Methods
    void Start()
	{
		for(int i = 0; i < _feedbackMsgList.Length; ++i)
		{
			// Rest positions are saved so that later punch animations can reset to them instead of
			// drifting.
			_feedbackMsgList[i]._originalHeight = _feedbackMsgList[i]._btnMsg.transform.parent.localPosition.y;
			_feedbackMsgList[i]._originalBtnCount10Pos = _feedbackMsgList[i]._btnCount10.transform.localPosition;
			_feedbackMsgList[i]._originalBtnCount1Pos = _feedbackMsgList[i]._btnCount1.transform.localPosition;
			_feedbackMsgList[i]._btnMsg.transform.parent.gameObject.SetActive(false);
		}
	}
	
	public void AddActionFeedbackMsg(TorchPCActionFeedbacker.ActionFeedbackCase feedbackCase)
	{
		int feedbackContextID = -1;
		
		for(int i = 0; i < _feedbackMsgList.Length; ++i)
		{
			// A slot counts as live only while its time is above zero; a slot that is fading out
			// has time 0 and will not stack.
			if(_feedbackMsgList[i]._case == feedbackCase && _feedbackMsgList[i]._remainTime > 0)
			{
				feedbackContextID = i;
				break;
			}
		}
		
		if(feedbackContextID != -1)
		{
			_feedbackMsgList[feedbackContextID]._multiplierCount++;
		}
		else
		{
			// A fading slot still holds its case, so it stays unavailable until OnMsgFadeOutEnd
			// sets it to e_None.
			for(int i = 0; i < _feedbackMsgList.Length; ++i)
			{
				if(_feedbackMsgList[i]._case == TorchPCActionFeedbacker.ActionFeedbackCase.e_None)
				{
					feedbackContextID = i;
					break;
				}
			}
		}
		
		if(feedbackContextID < 0)
			return;
		
		ActionFeedbackContext feedbackContext = _feedbackMsgList[feedbackContextID];
		
		feedbackContext._case = feedbackCase;
		
		Transform parent = feedbackContext._btnMsg.transform.parent;
		parent.gameObject.SetActive(true);
		foreach(ActionFeedBackTextureMapper element in _mappingMsgToTex)
		{
			if(element._case == feedbackContext._case)
			{
				feedbackContext._btnMsg.SetTexture(
					element._tex);
				break;
			}
		}
		
		// A repeat refreshes the lifetime and animates only the counter, since the message is
		// already on screen.
		if(feedbackContext._multiplierCount > 1)
		{
			feedbackContext._remainTime = _msgShowDuration + _msgFadeDuration;
			feedbackContext._btnMultiplier.gameObject.SetActive(true);
			feedbackContext._btnCount10.gameObject.SetActive(true);
			
			// Each digit shifts the texture U offset by 0.0909 per step, offset by one. For a
			// count of 23, _btnCount10 uses 0.0909*3 and _btnCount1 uses 0.0909*4.
			if(feedbackContext._multiplierCount >= 10)
			{
				feedbackContext._btnCount1.gameObject.SetActive(true);
				feedbackContext._btnCount10.transform.GetComponent<Renderer>().material.SetTextureOffset(
					"_MainTex",new Vector2(0.0909f * (feedbackContext._multiplierCount / 10 + 1), 0));
				feedbackContext._btnCount1.transform.GetComponent<Renderer>().material.SetTextureOffset(
					"_MainTex",new Vector2(0.0909f * (feedbackContext._multiplierCount % 10 + 1), 0));
				
				
				
				// Positions are reset before each punch so that repeated punches start from the
				// same place.
				feedbackContext._btnCount10.transform.localPosition = feedbackContext._originalBtnCount10Pos;
				feedbackContext._btnCount1.transform.localPosition = feedbackContext._originalBtnCount1Pos;
				
				PunchPosition.Do(feedbackContext._btnCount10.gameObject,_feedbackMsgPunchMag, 0.6f, 0, null, null);
				AnimateScale.Do(feedbackContext._btnCount10.gameObject, EZAnimation.ANIM_MODE.FromTo, 
					Vector3.one*2 , Vector3.one , new EZAnimation.Interpolator(EZAnimation.cubicOut), 
					0.6f, 0, null,null);
				
				PunchPosition.Do(feedbackContext._btnCount1.gameObject,_feedbackMsgPunchMag, 0.6f, 0, null, null);
				AnimateScale.Do(feedbackContext._btnCount1.gameObject, EZAnimation.ANIM_MODE.FromTo, 
					Vector3.one*2 , Vector3.one , new EZAnimation.Interpolator(EZAnimation.cubicOut), 
					0.6f, 0, null,null);
			}
			else
			{
				// Below 10, _btnCount10 alone shows the count: for 7 its offset is 0.0909*8, and
				// _btnCount1 is hidden.
				feedbackContext._btnCount10.transform.GetComponent<Renderer>().material.SetTextureOffset(
					"_MainTex",new Vector2(0.0909f * (feedbackContext._multiplierCount + 1), 0));
				
				feedbackContext._btnCount10.transform.localPosition = feedbackContext._originalBtnCount10Pos;
				
				PunchPosition.Do(feedbackContext._btnCount10.gameObject,_feedbackMsgPunchMag, 0.6f, 0, null, null);
				AnimateScale.Do(feedbackContext._btnCount10.gameObject, EZAnimation.ANIM_MODE.FromTo, 
					Vector3.one*2 , Vector3.one , new EZAnimation.Interpolator(EZAnimation.cubicOut), 
					0.6f, 0, null,null);
					
					feedbackContext._btnCount1.gameObject.SetActive(false);
			}
		}
		else
		{
			feedbackContext._btnMultiplier.gameObject.SetActive(false);
			feedbackContext._btnCount10.gameObject.SetActive(false);
			feedbackContext._btnCount1.gameObject.SetActive(false);
			
			// First showing: the message slides from the start x to the end x at its saved height
			// over the fade time. After a 0.15-second delay it is punched and scaled from 1.7x to
			// 1x.
			feedbackContext._remainTime = _msgShowDuration + _msgFadeDuration;
			AnimatePosition.Do(parent.gameObject,EZAnimation.ANIM_MODE.FromTo, 
				new Vector3(_feedbackMsgAnimStartPos.localPosition.x, feedbackContext._originalHeight, parent.localPosition.z), 
				new Vector3(_feedbackMsgAnimEndPos.localPosition.x, feedbackContext._originalHeight, parent.localPosition.z), 
				EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.ExponentialIn), _msgFadeDuration, 0, null,null);
			PunchPosition.Do(parent.gameObject,_feedbackMsgPunchMag, 0.45f, _msgFadeDuration + 0.05f, null, OnPosScaleDone);
			AnimateScale.Do(parent.gameObject, EZAnimation.ANIM_MODE.FromTo, 
				Vector3.one*1.7f , Vector3.one , new EZAnimation.Interpolator(EZAnimation.cubicOut), 
				0.25f, _msgFadeDuration + 0.05f, null, null);
		}
	}
	
	/// <summary>
	/// When the punch ends, the message snaps to the end x and keeps its current y.
	/// </summary>
	protected void OnPosScaleDone(EZAnimation anim)
	{
		PunchPosition anim_pp = anim as PunchPosition;
		if(null != anim_pp)
		{
			GameObject subject = (GameObject)anim_pp.GetSubject();
			Vector3 pos = _feedbackMsgAnimEndPos.localPosition;
			pos.y = subject.transform.localPosition.y;
			subject.transform.localPosition = pos;
		}
	}
	
	void LateUpdate()
	{
		for(int i = 0; i < _feedbackMsgList.Length; ++i)
		{
			if(_feedbackMsgList[i]._case == TorchPCActionFeedbacker.ActionFeedbackCase.e_None)
				continue;
			
			if(_feedbackMsgList[i]._remainTime > 0)
			{
				_feedbackMsgList[i]._remainTime -= Time.deltaTime;
			}
			
			// End of life comes when the remaining time drops below the fade time and no fade is
			// running. Zeroing the time stops stacking, the multiplier resets to 1, and the
			// message slides to 150 units left of the start x. The non-null _fadeOutAnim prevents
			// a second fade from starting.
			if(_feedbackMsgList[i]._remainTime < _msgFadeDuration && _feedbackMsgList[i]._fadeOutAnim == null)
			{
				//End of life
				_feedbackMsgList[i]._remainTime = 0;
				_feedbackMsgList[i]._multiplierCount = 1;
				Transform parent = _feedbackMsgList[i]._btnMsg.transform.parent;
				_feedbackMsgList[i]._fadeOutAnim = AnimatePosition.Do(parent.gameObject, EZAnimation.ANIM_MODE.FromTo, 
					new Vector3(_feedbackMsgAnimEndPos.localPosition.x, parent.localPosition.y, parent.localPosition.z), 
					new Vector3(_feedbackMsgAnimStartPos.localPosition.x - 150, parent.localPosition.y, parent.localPosition.z), 
					EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut), _msgFadeDuration, 0, null,OnMsgFadeOutEnd);
			}
		}
	}
	
	protected void OnMsgFadeOutEnd(EZAnimation anim)
	{
		// The slot is found by its fade animation instance, then it is freed and hidden.
		for(int i = 0; i < _feedbackMsgList.Length; ++i)
		{
			if(_feedbackMsgList[i]._fadeOutAnim == anim)
			{
				_feedbackMsgList[i]._case = TorchPCActionFeedbacker.ActionFeedbackCase.e_None;
				_feedbackMsgList[i]._fadeOutAnim = null;
				_feedbackMsgList[i]._btnMsg.transform.parent.gameObject.SetActive(false);
				break;
			}
		}
	}
    #endregion

	#region Class ActionFeedbackContext
	/// <summary>
	/// Per-slot data: the button references are set in the inspector, and the hidden fields hold
	/// runtime state.
	/// </summary>
	[Serializable]
	public class ActionFeedbackContext
	{
		public UIButton _btnMsg;
		public UIButton _btnMultiplier;
		public UIButton _btnCount10;
		public UIButton _btnCount1;
		[HideInInspector]
		public TorchPCActionFeedbacker.ActionFeedbackCase _case;
		[HideInInspector]
		public float _remainTime;
		[HideInInspector]
		public float _originalHeight;
		[HideInInspector]
		public EZAnimation _fadeOutAnim;
		[HideInInspector]
		public int _multiplierCount = 1;
		//First digit number position of btnMultiplier
		[HideInInspector]
		public Vector3 _originalBtnCount10Pos = Vector3.zero;
		//Second digit number position of btnMultiplier
		[HideInInspector]
		public Vector3 _originalBtnCount1Pos = Vector3.zero;
	}
	#endregion

	#region Class ActionFeedBackTextureMapper
	[Serializable]
	public class ActionFeedBackTextureMapper
	{
		public TorchPCActionFeedbacker.ActionFeedbackCase _case;
		public Texture2D _tex;
	}
	#endregion
}
