/*
 * Runs a sequence of TransitionItem steps on this transform; each step tweens alpha, a position
 * offset and scale over its own Duration, using an easing from EZAnimation. ProcessPlay records
 * the starting position and scale, then advances the elapsed time each frame.
 * fastForwardTransition skips past finished steps, applying each one's end state, and finds the
 * step now running, which applyTransition evaluates. After the last step the sequence restarts
 * from the recorded transform if Looping is set; otherwise reset restores that transform and may
 * hide the object. Batch playback goes to Play and Stop, with the summed step durations reported.
 */
using System.Collections;
using UnityEngine;

public class SpriteTransitionHandler : BatchAnimationControllable 
{
	[System.Serializable]
	public class TransitionItem{
		public bool Alpha = false;
		public bool AlphaRecursive = false;
		public float AlphaFrom = 1f;
		public float AlphaTo = 1f;
		public EZAnimation.EASING_TYPE AlphaEasing = EZAnimation.EASING_TYPE.easeInSine;
		public bool Offset = false;
		public Vector2 OffsetFrom = Vector2.zero;
		public Vector2 OffsetTo = Vector2.zero;
		public EZAnimation.EASING_TYPE OffsetEasing = EZAnimation.EASING_TYPE.easeInSine;
		public bool Scale = false;
		public Vector2 ScaleFrom = Vector2.one;
		public Vector2 ScaleTo = Vector2.one;
		public EZAnimation.EASING_TYPE ScaleEasing = EZAnimation.EASING_TYPE.easeInSine;
		public float Duration = 1;
	}

	public TransitionItem[] Transitions;

	public bool AutoStart = false;
	public bool Looping = false;
	public bool HideWhenNotChanging = false;
	public bool useFixedTime = false;
	
	private bool awaken = false;
	private bool playing = false;

	/// <summary>
	/// These values are captured when a run starts and are restored by reset and at each loop;
	/// offsets are measured from initialPosition.
	/// </summary>
	private Vector3 initialPosition = Vector3.zero;
	private Vector3 initialScale = Vector3.one;

	public bool Playing
	{
		get
		{
			return playing;
		}
	}

	private void Awake()
	{
		if(awaken)
			return;
		awaken = true;
	}

	void OnEnable()
	{
		if(AutoStart)
		{
			Play();
		}
	}

	void OnDisable()
	{
		Stop();
	}

	public void Play(float offset = 0)
	{
		StopCoroutine("ProcessPlay");
		gameObject.SetActive(true);
		if(gameObject.activeInHierarchy)
			StartCoroutine("ProcessPlay", offset);
	}
	
	public void Stop()
	{
		StopCoroutine("ProcessPlay");
		// Only an active run is reset, so stopping an idle object neither moves it back nor hides
		// it.
		if(playing)
			reset();
	}

	private void reset()
	{
		transform.localPosition = initialPosition;
		transform.localScale = initialScale;
		playing = false;
		if(HideWhenNotChanging)
			gameObject.SetActive(false);
	}

	public IEnumerator ProcessPlay(float offset = 0)
	{
		Awake();
		// When Play is called during a run, the transform returns to the recorded start instead of
		// recording the mid-tween state as a new start.
		if(playing)
		{
			transform.localPosition = initialPosition;
			transform.localScale = initialScale;
		}
		else
		{
        	initialPosition = transform.localPosition;
        	initialScale = transform.localScale;
		}
    	float currPos = offset;
    	int currIndex = 0;
		playing = true;
    	while(true == playing)
    	{
    		if(!fastForwardTransition(ref currPos, ref currIndex))
    			break;
			applyTransition(Transitions[currIndex], currPos);

			yield return null;

			float dt = Time.deltaTime;
			if(useFixedTime && Time.timeScale > Mathf.Epsilon)
				dt /= Time.timeScale;
			currPos += dt;
    	}
		reset();
	}

	private bool fastForwardTransition(ref float currPos, ref int currIndex)
	{
		// The scan resumes at currIndex, so earlier steps are not reapplied; with durations 1 and
		// 2, a position of 1.5 at step 0 applies step 0's end, leaving 0.5 in step 1. A position
		// equal to a step's Duration stays in that step, and null entries are skipped.
		int start = currIndex;
		do {
			for(int i = start; i < Transitions.Length; i++) {
				var tr = Transitions[i];
				if(tr != null){
					if(tr.Duration < currPos) {
						currPos -= tr.Duration;
						applyTransition(tr, tr.Duration);
					}
					else {
						currIndex = i;
						return true;
					}
				}
			}
			// After the last step the transform returns to its start; when looping, the scan
			// restarts at step 0 with the leftover time, and otherwise it returns false with
			// currIndex -1.
			start = 0;
			transform.localPosition = initialPosition;
			transform.localScale = initialScale;
		} while (Looping);
		currPos = 0;
		currIndex = -1;
		return false;
	}

	private void applyTransition(TransitionItem item, float offset)
	{
		if (item.Alpha) {
			// AlphaFrom and AlphaTo are clamped to 0..1, and a zero Duration jumps straight to
			// AlphaTo; the interpolator takes elapsed time, start value, change and duration.
			float alphaResult = Mathf.Clamp(item.AlphaTo, 0, 1);
			EZAnimation.Interpolator f = EZAnimation.GetInterpolator(item.AlphaEasing);
			if (item.Duration > 0) {
				float from = Mathf.Clamp(item.AlphaFrom, 0, 1);
				alphaResult = f(offset, from, alphaResult - from, item.Duration);
			}
			UIUtility.SetAlpha(transform, alphaResult, item.AlphaRecursive);
		}
		if (item.Scale) {
			Vector3 scale = transform.localScale;
			// sto holds ScaleFrom and sfrom holds ScaleTo, so scale runs from ScaleFrom to ScaleTo
			// as absolute x and y values, with z untouched.
			Vector2 sto = item.ScaleFrom;
			Vector2 sfrom = item.ScaleTo;
			EZAnimation.Interpolator f = EZAnimation.GetInterpolator(item.ScaleEasing);
			if (item.Duration > 0) {
				scale.x = f(offset, sto.x, sfrom.x - sto.x, item.Duration);
				scale.y = f(offset, sto.y, sfrom.y - sto.y, item.Duration);
			} else {
				scale.x = sfrom.x;
				scale.y = sfrom.y;
			}
			transform.localScale = scale;
		}
		if (item.Offset) {
			Vector3 pos = transform.localPosition;
			Vector2 pto = item.OffsetFrom;
			Vector2 pfrom = item.OffsetTo;
			EZAnimation.Interpolator f = EZAnimation.GetInterpolator(item.OffsetEasing);
			if (item.Duration > 0) {
				// The offset is added to initialPosition; with an initial x of 5, OffsetFrom 0 and
				// OffsetTo 2, x moves from 5 to 7, and a zero Duration evaluates the easing at
				// time 1 of a duration of 1.
				pos.x = f(offset, initialPosition.x + pto.x, pfrom.x - pto.x, item.Duration);
				pos.y = f(offset, initialPosition.y + pto.y, pfrom.y - pto.y, item.Duration);
			} else {
				pos.x = f(1, initialPosition.x + pto.x, pfrom.x - pto.x, 1);
				pos.y = f(1, initialPosition.y + pto.y, pfrom.y - pto.y, 1);
			}
			transform.localPosition = pos;
		}
	}

	public override float GetBatchDuration()
	{
	    float totalDur = 0;
		// A looping sequence reports zero; otherwise the result is the sum of every step's
		// Duration, such as 3 for steps of 1 and 2.
		if(!Looping)
		{
			foreach(var v in Transitions)
			{
				totalDur += v.Duration;
			}
		}
		return totalDur;
	}

	public override void BatchPlay(float offset = 0)
	{
		Play(offset);
	}
	
	public override void BatchStop()
	{
		Stop();
	}
}
