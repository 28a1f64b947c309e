/*
 * Schedules camera shake, blur, audio, effect and time-adjust events on animation clips, and
 * queues them each time a clip starts or loops. LateUpdate watches each configured clip's
 * normalized time. When that time drops below the previous frame's value, it queues the clip's
 * event contexts through AddAnimEvent. Update counts down the queued events' remaining time,
 * scaled by clip speed, and plays them through PlayAnimEvent. Replay must build the per-clip time
 * array before LateUpdate reads it, and Recycle drops that array.
 */
using System;
using UnityEngine;

public class TorchAnimEvents : TorchBaseEvents
{
    [System.Serializable]
    public class AnimEventContext
    {
        public AnimationClip _anim;

        public CamShakeContext[]    _camShakeContexts;
        public BlurContext[]        _blurContxts;
        public AudioContext[]       _audioContexts;
        public EffectContext[]      _effectContexts;
        public TimeAdjustContext[]  _timeContexts;
    }

    public AnimEventContext[] _animEventContexts;
    /// <summary>
    /// One entry per _animEventContexts element, holding the last normalized time seen. It is null
    /// until Replay and again after Recycle.
    /// </summary>
    private float[]           _animPrevFrameNomalizedTime;


    void Update()
    {
        if (!_isStarted)
            return;

        if (_animEventRemainFireTimes.Count > 0)
        {
            float deltaTime = Time.deltaTime;
            foreach (ContextWrapper ctxWrapper in _animEventRemainFireTimes)
            {
                // The countdown uses the clip's playback speed, so a clip at speed 2 reaches its
                // events in half the real time.
                float animSpeed = this.GetComponent<Animation>()[ctxWrapper._anim.name].speed;
                // Paused or reversed clips, and clips that are not playing, keep their remaining
                // time unchanged.
                if (this.GetComponent<Animation>().IsPlaying(ctxWrapper._anim.name) && animSpeed > Mathf.Epsilon)
                {
                    ctxWrapper._remainingTime -= deltaTime * animSpeed;
                    // An event fires only if its clip still contributes more than 0.1 weight; a
                    // clip that has mostly faded out does not fire it.
                    if (ctxWrapper._remainingTime < Mathf.Epsilon && this.GetComponent<Animation>()[ctxWrapper._anim.name].weight > 0.1f)
                    {
                        PlayAnimEvent(ctxWrapper._ctx);
                    }
                }
            }

            _animEventRemainFireTimes.RemoveAll(checkExpiredEvent);
        }
    }

    void LateUpdate()
    {
        if (!_isStarted)
            return;

        for (int i = 0; i < _animEventContexts.Length; ++i)
        {
            AnimEventContext aectx = _animEventContexts[i];
            // The Animation indexer returns null for a clip not added to the component, and that
            // context is skipped.
            AnimationState animState = this.GetComponent<Animation>()[aectx._anim.name];
            if (null == animState)
            {
                continue;
            }

            float normalTime = animState.normalizedTime;
            if (animState.wrapMode == WrapMode.Loop)
                normalTime %= 1.0001f;
            if (this.GetComponent<Animation>().IsPlaying(aectx._anim.name))
            {
                // A drop in time means the clip restarted or wrapped. Replay sets the previous
                // value to 1.0, so the first playing frame after it also queues the events.
                if (_animPrevFrameNomalizedTime[i] > normalTime)
                {
                    foreach (CamShakeContext ctx in aectx._camShakeContexts)
                    {
                        if (string.IsNullOrEmpty(ctx._camShakeName) || ctx._camShakeDuration <= 0)
                            continue;

                        AddAnimEvent(ctx, aectx._anim);
                    }

                    foreach (BlurContext ctx in aectx._blurContxts)
                    {
                        if (ctx._blurDuration <= 0)
                            continue;

                        AddAnimEvent(ctx, aectx._anim);
                    }

                    foreach (AudioContext ctx in aectx._audioContexts)
                    {                                                
                        // A near-zero volume multiplier is rewritten to 1 on the shared context,
                        // so later passes see 1 as well.
                        if (Mathf.Epsilon > ctx._volumeMultiplier)
                            ctx._volumeMultiplier = 1.0f;

                        AddAnimEvent(ctx, aectx._anim);
                    }

                    foreach (EffectContext ctx in aectx._effectContexts)
                    {
                        AddAnimEvent(ctx, aectx._anim);
                    }

                    foreach (TimeAdjustContext ctx in aectx._timeContexts)
                    {
                        AddAnimEvent(ctx, aectx._anim);
                    }
                }

                // Updated only while the clip plays, so a stopped clip keeps its last value until
                // it plays again.
                _animPrevFrameNomalizedTime[i] = normalTime;
            }
        }
    }

    public override void Recycle()
    {
        base.Recycle();
        _animPrevFrameNomalizedTime = null;
    }

    public override void Replay()
    {
       	base.Replay();

        // Rebuilt on every replay so its length matches the current number of contexts.
        _animPrevFrameNomalizedTime = new float[_animEventContexts.Length];
        for (int i = 0; i < _animEventContexts.Length; ++i)
        {
            _animPrevFrameNomalizedTime[i] = 1.0f;
        }
    }

    public override void Preload(Vector3 dummyPos, Quaternion dummyRot, bool checkDup = false)
    {
        // Preloads each effect context's effect at the dummy pose, passing checkDup through to
        // EffectFactory.
        for (int i = 0; i < _animEventContexts.Length; ++i)
        {
            AnimEventContext aectx = _animEventContexts[i];
            foreach (EffectContext ctx in aectx._effectContexts)
            {
                EffectFactory.Instance.PreloadObject(ctx._effect, dummyPos, dummyRot, checkDup);
            }
        }
    }
}
