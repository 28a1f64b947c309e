/*
 * Schedules and fires timed presentation events for a pooled object: camera shake, radial blur, 3D
 * sound, spawned effects and global time-scale changes. Each event is a serializable context
 * subclass whose GetContextType tag lets PlayAnimEvent send it to the matching OnFire handler.
 * AddAnimEvent fires a context at once when its delay is near zero; otherwise it queues the
 * context in a wrapper that holds the remaining time, which checkExpiredEvent tests. Replay and
 * Recycle are the pool hooks that set up and reset this shared state, including Time.timeScale
 * when an adjustment is cut short.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TorchBaseEvents : ReusableBehaviour
{
	/// <summary>
	/// Tag returned by each context's GetContextType, which PlayAnimEvent switches on; a new
	/// context kind needs a value here and a case there.
	/// </summary>
	public enum ContextType
	{
		e_CamShakeContextType = 0,
		e_BlurContextType,
		e_AudioContextType,
		e_EffectContextType,
		e_TimeAdjustContextType
	}
	
	[Serializable()]
	public abstract class ContextBase 
	{
		/// <summary>
		/// Seconds before the event fires; a value below Mathf.Epsilon, zero or negative included,
		/// fires it immediately in AddAnimEvent.
		/// </summary>
		public float _delay;

		#region ABSTRACT FUNCTIONS
		public abstract ContextType GetContextType();
		#endregion
	}
	
	[Serializable()]
	public class CamShakeContext : ContextBase
	{
		public string _camShakeName;
		public float _camShakeDuration;
		
		#region ABSTRACT FUNCTIONS
		public override ContextType GetContextType()
		{
			return ContextType.e_CamShakeContextType;
		}
		#endregion
	}
	
	[Serializable()]
	public class BlurContext : ContextBase
	{
		public float _blurDuration;
		public Transform _blurCenterObj;
		public float _sampleDist = 15.0f;
		public float _sampleStrength = 0.6f;

		#region ABSTRACT FUNCTIONS
		public override ContextType GetContextType()
		{
			return ContextType.e_BlurContextType;
		}
		#endregion
	}
	
	[Serializable()]
	public class AudioContext : ContextBase
	{
		public AudioClip _audio;
		public float _customMinDist;
		public float _customMaxDist;
		public float _volumeMultiplier = 1.0f;
		
		#region ABSTRACT FUNCTIONS
		public override ContextType GetContextType()
		{
			return ContextType.e_AudioContextType;
		}
		#endregion
	}
	
	[Serializable()]
	public class EffectContext : ContextBase
	{
		public Transform _effect;
		public Transform _attachParent;
		public Vector3 _position;
		
		#region ABSTRACT FUNCTIONS
		public override ContextType GetContextType()
		{
			return ContextType.e_EffectContextType;
		}
		#endregion
	}

	[Serializable()]
	public class TimeAdjustContext : ContextBase
	{
		public float _blendInDuration;
		public float _stayDuration;
		public float _blendOutDuration;
		public float _timeScale = 1.0f;
		
		#region ABSTRACT FUNCTIONS
		public override ContextType GetContextType()
		{
			return ContextType.e_TimeAdjustContextType;
		}
		#endregion
	}
	
	/// <summary>
	/// Queued entry for a delayed context; checkExpiredEvent reports it due once _remainingTime
	/// falls below Mathf.Epsilon.
	/// </summary>
	public class ContextWrapper
	{
		public ContextBase _ctx;
		public float _remainingTime;
		public AnimationClip _anim;
	}

	protected IsometricCameraController _camController;
	public List<ContextWrapper> _animEventRemainFireTimes = new List<ContextWrapper>();
	protected bool _isStarted;
	private bool _isAdjustingTime;

	#region UNITY INITIALIZE
	// Use this for initialization
	protected virtual void Start()
	{
		// Pooled instances skip this, because the pool calls Replay itself when it hands the
		// object out.
		if(!EffectFactory.IsForReuse(gameObject))
		{
			Replay();
		}
	}
	#endregion

	protected void AddAnimEvent(ContextBase ctx, AnimationClip anim)
	{
		if(ctx._delay <Mathf.Epsilon)
		{
			PlayAnimEvent(ctx);
			return;
		}
		
		// The wrapper's countdown starts at the full delay and is tracked apart from the context,
		// so the serialized _delay stays untouched.
		ContextWrapper ctxWrap = new ContextWrapper();
		ctxWrap._ctx = ctx;
		ctxWrap._remainingTime = ctx._delay;
		ctxWrap._anim = anim;
		_animEventRemainFireTimes.Add(ctxWrap);
	}
	
	protected void PlayAnimEvent(ContextBase ctx)
	{
		switch(ctx.GetContextType())
		{
		case ContextType.e_CamShakeContextType:
			OnFire_CamShake(ctx);
			break;
			
		case ContextType.e_BlurContextType:
			OnFire_Blur(ctx);
			break;
			
		case ContextType.e_AudioContextType:
			OnFire_PlaySound(ctx);
			break;
			
		case ContextType.e_EffectContextType:
			OnFire_PlayEffect(ctx);
			break;

		case ContextType.e_TimeAdjustContextType:
			OnFire_AdjustTime(ctx);
			break;
			
		default:
			break;
		}
	}
	
	protected bool checkExpiredEvent(ContextWrapper wrapper)
	{
		return wrapper._remainingTime < Mathf.Epsilon;
	}
	
	#region EVENT CALLBACKS
	private void OnFire_CamShake(ContextBase obj)
	{
		// In PVP, only the local player's own events shake the camera.
		if(JDConfig.Instance.IsPVP() && transform != ObjectManager.Instance.GetLocalPC())
		{
			return;
		}
		
		CamShakeContext ctx = obj as CamShakeContext;
		
		// Recycle and a failed Replay leave this null, so it is fetched again on first use.
		if(null == _camController)
		{
			_camController = Camera.main.GetComponent<IsometricCameraController>();
		}
		
		_camController.AddCamShake_iTweenPath(ctx._camShakeName, ctx._camShakeDuration, 0f, true);	//for iTween
	}

	private void OnFire_Blur(ContextBase obj)
	{
		BlurContext ctx = obj as BlurContext;
		
		// Blur is skipped silently when the main camera has no MobileRadialBlur; the blur centers
		// on _blurCenterObj, or on this object when that is unset.
		MobileRadialBlur radialBlur = Camera.main.GetComponent<MobileRadialBlur>();
		if(null != radialBlur)
		{
			radialBlur.StartRadialBlur(ctx._blurDuration, 
										null != ctx._blurCenterObj ? ctx._blurCenterObj : transform,
										Vector3.zero, 
										ctx._sampleDist, 
										ctx._sampleStrength);
		}
	}
	
	private void OnFire_PlaySound(ContextBase obj)
	{
		AudioContext ctx = obj as AudioContext;
		AudioManager.Instance.Play3DSound( 	ctx._audio, 
											transform.position, 
											ctx._volumeMultiplier, 
											UnityEngine.Random.Range(0.98f, 1.02f), 
											ctx._customMinDist,
											ctx._customMaxDist);
	}
	
	private void OnFire_PlayEffect(ContextBase obj)
	{
		EffectContext ctx = obj as EffectContext;
		if(null == ctx._effect)
		{ 
			return; 
		}

		Vector3 attachPos = (null != ctx._attachParent)? ctx._attachParent.position : transform.position;
		
		// _position is an offset in this object's rotated frame: offset (0,0,1) on an object
		// facing world +X spawns the effect one unit along +X from the anchor.
		GameObject retEffect = EffectFactory.Instance.BorrowObject(ctx._effect, attachPos + transform.rotation*ctx._position, transform.rotation);
		if(null != retEffect)
		{
			FollowParent[] followPScript = retEffect.GetComponentsInChildren<FollowParent>();
			foreach(FollowParent e in followPScript)
			{
				if(null != e)
				{
					// Effects follow the same anchor they were spawned at.
					e._parent = (null!=ctx._attachParent)? ctx._attachParent: transform;
				}
			}
			EffectFactory.ReplayRecursively(retEffect);
		}
	}

	private void OnFire_AdjustTime(ContextBase obj)
	{
		if(JDConfig.Instance.IsServerControl())
		{
			return;
		}

		TimeAdjustContext ctx = obj as TimeAdjustContext;
		// Starting by string name lets this string StopCoroutine end an earlier run, so a new
		// adjustment replaces the old one and blends from whatever scale is current.
		StopCoroutine("Process_AdjustTime");
		StartCoroutine("Process_AdjustTime", ctx);
	}
	#endregion

	public void ClearTimeEvent()
	{
		StopCoroutine("Process_AdjustTime");
		_isAdjustingTime = false;
	}

	IEnumerator Process_AdjustTime(TimeAdjustContext ctx)
	{
		_isAdjustingTime = true;
		float currTimeScale = Time.timeScale;
		float accumTime = 0;
		while(accumTime < ctx._blendInDuration)
		{
			yield return null;
			// Dividing by the current scale turns scaled delta back into real seconds, so blend
			// durations are in real time.
			accumTime += Time.deltaTime / Time.timeScale;

			// Example: blending from 1.0 to 0.2 over 0.5 s gives a scale of 0.6 after 0.25 real
			// seconds.
			Time.timeScale = Mathf.Lerp(currTimeScale, ctx._timeScale, accumTime/ctx._blendInDuration);
		}

		Time.timeScale = ctx._timeScale;
		if(ctx._stayDuration > 0)
		{
			// WaitForSeconds counts scaled time, so scaling by the held timeScale makes the hold
			// about _stayDuration real seconds: at 0.2, a 1 s stay waits 0.2 scaled seconds.
			yield return new WaitForSeconds(ctx._stayDuration * Time.timeScale);
		}

		accumTime = 0;
		while(accumTime < ctx._blendOutDuration)
		{
			yield return null;
			accumTime += Time.deltaTime / Time.timeScale;

			Time.timeScale = Mathf.Lerp(ctx._timeScale, 1.0f, accumTime/ctx._blendOutDuration);
		}

		// The blend-out always ends at normal speed, whatever scale was in effect before the
		// adjustment began.
		Time.timeScale = 1.0f;
		_isAdjustingTime = false;
	}

	#region ITEM POOL CALLBACK
	public override void Recycle()
	{
		// Pending delayed events are dropped, so a reused object never fires events left over from
		// its previous use.
		_animEventRemainFireTimes.Clear();
		_camController = null;
		_isStarted = false;

		// This also halts a running time adjustment, so Time.timeScale is restored to normal here.
		StopAllCoroutines();
		if(_isAdjustingTime)
		{
			Time.timeScale = 1.0f;
			_isAdjustingTime = false;
		}
	}

	public override void Replay()
	{
		if(null != Camera.main)
		{
			// Without a main camera, _camController stays null until OnFire_CamShake looks it up.
			_camController = Camera.main.GetComponent<IsometricCameraController>();
		}
		
		_isStarted = true;
	}
	#endregion
}
