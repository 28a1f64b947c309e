/*
 * Reports characters caught by a turning arc. Each frame it takes the yaw turned since the last
 * frame and gathers colliders on the character layer within _radius. It drops those inside
 * _excludeRadius and fires OnTriggered for each one whose bearing lies between the old and new
 * yaw.
 */
using UnityEngine;

public class ArcTriggerDetector : TriggerDetector 
{
    public float _radius;
    public float _excludeRadius;

    private float _prevRotationY;

    void Start()
    {
        _prevRotationY = transform.eulerAngles.y;
    }
    
    void Update()
	{
        Vector3 triggerPos = transform.position;
        float currAngle = transform.eulerAngles.y;
        float prevAngle = _prevRotationY;
        float angleDelta = currAngle - prevAngle;

        bool rotCrossed = false;        
        // A change of more than 180 degrees means the yaw wrapped past 0/360. Adding 360 to the
        // smaller angle keeps the range continuous, so 355 to 15 becomes 355 to 375, a delta of
        // 20.
        if (Mathf.Abs(angleDelta) > 180f)
        {
            rotCrossed = true;
            if (prevAngle > 180f) // ex) 355 -> 15
            {
                // shift currAngle
                currAngle += 360f;
            }
            else // ex) 15 -> 355
            {
                // shift prevAngle
                prevAngle += 360f;
            }
            angleDelta = currAngle - prevAngle;
        }
        
        Collider[] hittedColliders = Physics.OverlapSphere(triggerPos, _radius, TorchCharacterController.charLayerMask);        
        foreach (Collider col in hittedColliders)
        {
            Vector3 deltaPos = col.transform.position - triggerPos;
            if (deltaPos.magnitude <= _excludeRadius)
            {
                continue;
            }

            float angle = Quaternion.LookRotation(deltaPos).eulerAngles.y;
            if (rotCrossed)
            {
                // In a wrapped sweep, bearings under 180 get the same +360 shift, so a collider at
                // 5 degrees is tested as 365.
                if (angle < 180f)
                {
                    // if 355 <- 15, shift 15 to 375
                    angle += 360f;
                }
            }
            if ((angleDelta > 0 && angle >= prevAngle && angle < currAngle)
                || (angleDelta < 0 && angle <= prevAngle && angle > currAngle))
            {                
                OnTriggered(col);
            }
        }

        _prevRotationY = transform.eulerAngles.y;
    }
}
