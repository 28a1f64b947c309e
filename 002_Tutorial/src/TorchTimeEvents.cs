/*
 * Schedules timed animation events from serialized contexts each time Replay runs: camera shakes,
 * blurs, sounds, effects and time-scale changes. Events with no delay fire at once. Delayed ones
 * are wrapped with a countdown in a shared list, which Update decrements each frame while started,
 * firing each event when its time runs out. Preload asks EffectFactory to preload every effect the
 * contexts reference.
 */
using UnityEngine;

public class TorchTimeEvents : TorchBaseEvents {

	[System.Serializable]
	public class AnimEventContext
	{
		public	CamShakeContext[]		_camShakeContexts;
		public 	BlurContext[]			_blurContxts;
		public	AudioContext[]			_audioContexts;
		public	EffectContext[]			_effectContexts;
		public	TimeAdjustContext[]		_timeContexts;
	}
	
	public AnimEventContext[]			_animEventContexts;

	protected override void Start()
	{
		base.Start();
	}
	
	private void AddAnimEvent(ContextBase ctx, AnimationClip anim)
	{
		// instant
		if(ctx._delay < Mathf.Epsilon)
		{
			PlayAnimEvent(ctx);
			return;
		}
		
		// delayed
		ContextWrapper wrap = new ContextWrapper();
		wrap._ctx = ctx;
		wrap._remainingTime = ctx._delay;
		
		_animEventRemainFireTimes.Add(wrap);
	}

	private void Update()
	{
		if(!_isStarted)
			return;
		
		if(_animEventRemainFireTimes.Count > 0)
		{
			float	dt = Time.deltaTime;

			foreach(ContextWrapper wrap in _animEventRemainFireTimes)
			{
				wrap._remainingTime -= dt;
				
				// With a 0.5 s delay and a steady 0.03 s frame, the remainder reaches about -0.01
				// on the 17th Update, which fires the event.
				if(wrap._remainingTime < Mathf.Epsilon)
				{
					PlayAnimEvent(wrap._ctx);
				}
			}
			
			// Expired wrappers are removed after the loop, because changing a List inside its own
			// foreach throws.
			_animEventRemainFireTimes.RemoveAll(checkExpiredEvent);
		}
	}
	
	#region Virtual Functions
	public override void Replay()
	{
		base.Replay();
		
		// Add TimeEvents
		for(int i=0; i<_animEventContexts.Length; ++i)
		{
			AnimEventContext	context = _animEventContexts[i];
			
			// shake camera
			foreach(CamShakeContext shake in context._camShakeContexts)
			{
				// A shake needs a name and a positive duration, and a blur needs a positive
				// duration; otherwise it is skipped.
				if(!string.IsNullOrEmpty(shake._camShakeName) && shake._camShakeDuration > 0.0f)
				{
					AddAnimEvent(shake, null);
				}
			}
			
			// blurring
			foreach(BlurContext blur in context._blurContxts)
			{
				if(blur._blurDuration > 0.0f)
				{
					AddAnimEvent(blur, null);
				}
			}

			// play sound
			foreach(AudioContext audio in context._audioContexts)
			{
				// A near-zero volume multiplier is overwritten with 1 in the serialized context
				// itself, so it stays 1 on later replays.
				if(audio._volumeMultiplier < float.Epsilon)
					audio._volumeMultiplier = 1.0f;

				AddAnimEvent(audio, null);
			}
			
			// affect effect
			foreach(EffectContext effect in context._effectContexts)
			{
				AddAnimEvent(effect, null);
			}
			
			// time scale
			foreach(TimeAdjustContext timeCtx in context._timeContexts)
			{
				AddAnimEvent(timeCtx, null);
			}
		}
	}
	
	public override void Preload(Vector3 dummyPos, Quaternion dummyRot, bool checkDup = false)
	{
		for(int i=0; i<_animEventContexts.Length; ++i)
		{
			AnimEventContext	context = _animEventContexts[i];

			// look ahead effects
			foreach(EffectContext effect in context._effectContexts)
			{
				EffectFactory.Instance.PreloadObject(effect._effect, dummyPos, dummyRot, false);
			}
		}
	}
	#endregion
}
