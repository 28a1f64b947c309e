/*
 * Turns physics trigger callbacks into the EvtCollisionTrigger event. Enter always raises it and
 * makes the local player re-check its auto target. Stay raises it only in TriggerEnterAndStay
 * mode, and FixedUpdate throttles it to about once per _triggerStayStep.
 */
using UnityEngine;
using System;

public class TriggerDetector : MonoBehaviour
{
    [Serializable]
    public enum TriggerType { TriggerEnter, TriggerEnterAndStay }

    public TriggerType _triggerType;

    public delegate
    void OnCollisionTriggered(Collider other);
    public event OnCollisionTriggered EvtCollisionTrigger;

    bool _bCheckFrame = false;
    
    public float _triggerStayStep = 0.4f;
    float _currTriggerAccum = -1f;

    void OnTriggerEnter(Collider other)
    {
        if (EvtCollisionTrigger != null)
        {
            EvtCollisionTrigger(other);
        }
        // Entering restarts the stay timer, so the first stay event comes one full step after
        // entry.
        _currTriggerAccum = 0.0f;
        _bCheckFrame = false;        
        ObjectManager.Instance.GetLocalPCController().ReCheckAutoTarget();
    }

    void OnTriggerStay(Collider other)
    {
        if (_bCheckFrame == false)
            return;

        if (EvtCollisionTrigger != null && _triggerType == TriggerType.TriggerEnterAndStay)
        {
            EvtCollisionTrigger(other);
        }
    }

    /// <summary>
    /// With a step of 0.4, the flag turns true on the fixed step where the timer reaches 0.4, and
    /// the next FixedUpdate clears it and resets the timer.
    /// </summary>
    void FixedUpdate()
    {
        // 매 frame마다 collision trigger callback이 들어오는 문제를 고침
        // _triggerStayStep 마다 한번씩만 oncollisiontrigger에 전달되도록 
        if (_bCheckFrame == true)
        {
            _bCheckFrame = false;
            _currTriggerAccum = 0.0f;
        }

        _currTriggerAccum += Time.fixedDeltaTime;
        if (_currTriggerAccum >= _triggerStayStep)
        {
            _bCheckFrame = true;
        }
    }

    /// <summary>
    /// Lets subclasses raise the event directly, skipping the stay throttle and the auto-target
    /// re-check.
    /// </summary>
    protected void OnTriggered(Collider col)
    {
        if (EvtCollisionTrigger != null)
        {
            EvtCollisionTrigger(col);
        }
    }
}
