// Stand-in for EZ GUI's EZAnimation, its AnimatePosition/Scale/Rotation, PunchPosition and
// FadeSprite, and the EZAnimator that runs them: each runs over the frames of its duration,
// eased by its interpolator, and ends by setting the final value and calling its delegate.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class EZAnimation
{
	public enum ANIM_MODE { To, FromTo, By }

	public enum EASING_TYPE
	{
		Linear, QuadraticIn, QuadraticOut, QuadraticInOut, CubicIn, CubicOut,
		QuarticIn, QuarticOut, ExponentialIn, easeInSine, Punch
	}

	public delegate float Interpolator(float time, float start, float delta, float duration);

	public delegate void CompletionDelegate(EZAnimation anim);

	protected ANIM_MODE m_mode;
	protected Interpolator m_interp;
	protected float m_duration;
	protected float m_delay;
	protected float m_elapsed;
	protected bool m_started;
	protected CompletionDelegate m_startDel;
	protected CompletionDelegate m_endDel;

	public abstract object GetSubject();

	// Takes the start value (for To and By modes) when the delay has passed.
	protected abstract void Begin();

	// Sets the value at eased progress t (0..1 of the duration); t is 1 at the end.
	protected abstract void Apply(float elapsed, bool end);

	protected void Setup(ANIM_MODE mode, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		m_mode = mode;
		m_interp = interp ?? linear;
		m_duration = dur;
		m_delay = delay;
		m_startDel = startDel;
		m_endDel = del;
		EZAnimator.instance.Add(this);
	}

	/// <summary>Advances by dt; true once the animation has ended.</summary>
	internal bool Step(float dt)
	{
		UnityEngine.Object subject = GetSubject() as UnityEngine.Object;
		if (subject == null)
			return true;
		m_elapsed += dt;
		if (m_elapsed < m_delay)
			return false;
		if (!m_started)
		{
			m_started = true;
			Begin();
			if (m_startDel != null)
				m_startDel(this);
		}
		float t = m_elapsed - m_delay;
		bool end = t >= m_duration;
		Apply(end ? m_duration : t, end);
		if (end && m_endDel != null)
			m_endDel(this);
		return end;
	}

	protected float Ease(float elapsed, float start, float end)
	{
		if (m_duration <= 0f)
			return end;
		return m_interp(elapsed, start, end - start, m_duration);
	}

	protected Vector3 Ease(float elapsed, Vector3 start, Vector3 end)
	{
		return new Vector3(Ease(elapsed, start.x, end.x), Ease(elapsed, start.y, end.y), Ease(elapsed, start.z, end.z));
	}

	public static Interpolator GetInterpolator(EASING_TYPE type)
	{
		switch (type)
		{
			case EASING_TYPE.QuadraticIn: return quadraticIn;
			case EASING_TYPE.QuadraticOut: return quadraticOut;
			case EASING_TYPE.QuadraticInOut: return quadraticInOut;
			case EASING_TYPE.CubicIn: return cubicIn;
			case EASING_TYPE.CubicOut: return cubicOut;
			case EASING_TYPE.QuarticIn: return quarticIn;
			case EASING_TYPE.QuarticOut: return quarticOut;
			case EASING_TYPE.ExponentialIn: return exponentialIn;
			case EASING_TYPE.easeInSine: return easeInSine;
			case EASING_TYPE.Punch: return punch;
			default: return linear;
		}
	}

	// The easing curves: value at time t of a change by c from b over duration d.
	public static float linear(float t, float b, float c, float d) { return c * t / d + b; }

	public static float quadraticIn(float t, float b, float c, float d) { t /= d; return c * t * t + b; }

	public static float quadraticOut(float t, float b, float c, float d) { t /= d; return -c * t * (t - 2f) + b; }

	public static float quadraticInOut(float t, float b, float c, float d)
	{
		t /= d * 0.5f;
		if (t < 1f)
			return c * 0.5f * t * t + b;
		t -= 1f;
		return -c * 0.5f * (t * (t - 2f) - 1f) + b;
	}

	public static float cubicIn(float t, float b, float c, float d) { t /= d; return c * t * t * t + b; }

	public static float cubicOut(float t, float b, float c, float d) { t = t / d - 1f; return c * (t * t * t + 1f) + b; }

	public static float quarticIn(float t, float b, float c, float d) { t /= d; return c * t * t * t * t + b; }

	public static float quarticOut(float t, float b, float c, float d) { t = t / d - 1f; return -c * (t * t * t * t - 1f) + b; }

	public static float exponentialIn(float t, float b, float c, float d)
	{
		return t <= 0f ? b : c * Mathf.Pow(2f, 10f * (t / d - 1f)) + b;
	}

	public static float easeInSine(float t, float b, float c, float d)
	{
		return -c * Mathf.Cos(t / d * (Mathf.PI * 0.5f)) + c + b;
	}

	/// <summary>Swings around b with an amplitude c that dies away, back at b at the end.</summary>
	public static float punch(float t, float b, float c, float d)
	{
		if (t <= 0f || t >= d)
			return b;
		float p = t / d;
		return b + c * Mathf.Sin(p * Mathf.PI * 4f) * (1f - p);
	}
}

public class AnimatePosition : EZAnimation
{
	protected GameObject m_subject;
	protected Vector3 m_start;
	protected Vector3 m_end;
	protected bool m_hasStart;

	public override object GetSubject() { return m_subject; }

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimatePosition a = new AnimatePosition();
		a.m_subject = sub;
		a.m_end = dest;
		a.Setup(mode, interp, dur, delay, startDel, del);
		return a;
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimatePosition a = Do(sub, mode, dest, interp, dur, delay, startDel, del);
		a.m_start = begin;
		a.m_hasStart = mode == ANIM_MODE.FromTo;
		return a;
	}

	protected override void Begin()
	{
		Vector3 cur = m_subject.transform.localPosition;
		if (!m_hasStart)
			m_start = cur;
		if (m_mode == ANIM_MODE.By)
			m_end = m_start + m_end;
	}

	protected override void Apply(float elapsed, bool end)
	{
		m_subject.transform.localPosition = end ? m_end : Ease(elapsed, m_start, m_end);
	}
}

public class AnimateScale : AnimatePosition
{
	public static new AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateScale a = new AnimateScale();
		a.m_subject = sub;
		a.m_start = begin;
		a.m_hasStart = mode == ANIM_MODE.FromTo;
		a.m_end = dest;
		a.Setup(mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void Begin()
	{
		if (!m_hasStart)
			m_start = m_subject.transform.localScale;
		if (m_mode == ANIM_MODE.By)
			m_end = new Vector3(m_start.x * m_end.x, m_start.y * m_end.y, m_start.z * m_end.z);
	}

	protected override void Apply(float elapsed, bool end)
	{
		m_subject.transform.localScale = end ? m_end : Ease(elapsed, m_start, m_end);
	}
}

public class AnimateRotation : AnimatePosition
{
	public static new AnimateRotation Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateRotation a = new AnimateRotation();
		a.m_subject = sub;
		a.m_end = dest;
		a.Setup(mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void Begin()
	{
		m_start = m_subject.transform.localEulerAngles;
		if (m_mode == ANIM_MODE.By)
			m_end = m_start + m_end;
		else
			m_end = new Vector3(m_start.x + Mathf.DeltaAngle(m_start.x, m_end.x),
				m_start.y + Mathf.DeltaAngle(m_start.y, m_end.y), m_start.z + Mathf.DeltaAngle(m_start.z, m_end.z));
	}

	protected override void Apply(float elapsed, bool end)
	{
		m_subject.transform.localEulerAngles = end ? m_end : Ease(elapsed, m_start, m_end);
	}
}

public class PunchPosition : AnimatePosition
{
	public static PunchPosition Do(GameObject sub, Vector3 mag, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		PunchPosition a = new PunchPosition();
		a.m_subject = sub;
		a.m_end = mag;
		a.Setup(ANIM_MODE.By, punch, dur, delay, startDel, del);
		return a;
	}

	protected override void Begin()
	{
		m_start = m_subject.transform.localPosition;
	}

	protected override void Apply(float elapsed, bool end)
	{
		m_subject.transform.localPosition = end ? m_start : new Vector3(
			punch(elapsed, m_start.x, m_end.x, m_duration),
			punch(elapsed, m_start.y, m_end.y, m_duration),
			punch(elapsed, m_start.z, m_end.z, m_duration));
	}
}

public class FadeSprite : EZAnimation
{
	protected SpriteRoot m_subject;
	protected Color m_start;
	protected Color m_end;

	public override object GetSubject() { return m_subject; }

	public static FadeSprite Do(SpriteRoot sub, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		FadeSprite a = new FadeSprite();
		a.m_subject = sub;
		a.m_start = begin;
		a.m_end = dest;
		a.Setup(mode, interp, dur, delay, startDel, del);
		return a;
	}

	protected override void Begin()
	{
		if (m_mode != ANIM_MODE.FromTo)
			m_start = m_subject.Color;
		if (m_mode == ANIM_MODE.By)
			m_end = m_start + m_end;
	}

	protected override void Apply(float elapsed, bool end)
	{
		m_subject.SetColor(end ? m_end : new Color(
			Ease(elapsed, m_start.r, m_end.r), Ease(elapsed, m_start.g, m_end.g),
			Ease(elapsed, m_start.b, m_end.b), Ease(elapsed, m_start.a, m_end.a)));
	}
}

/// <summary>Runs the running animations each frame.</summary>
public class EZAnimator : MonoBehaviour
{
	static EZAnimator s_instance;

	readonly List<EZAnimation> m_anims = new List<EZAnimation>();

	public static EZAnimator instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("EZAnimator");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<EZAnimator>();
			}
			return s_instance;
		}
	}

	internal void Add(EZAnimation anim)
	{
		m_anims.Add(anim);
	}

	/// <summary>Stops every animation of subject where it stands.</summary>
	public void Stop(object subject)
	{
		m_anims.RemoveAll(a => Equals(a.GetSubject(), subject));
	}

	void Update()
	{
		float dt = Time.unscaledDeltaTime;
		foreach (EZAnimation anim in m_anims.ToArray())
		{
			if (m_anims.Contains(anim) && anim.Step(dt))
				m_anims.Remove(anim);
		}
	}
}
