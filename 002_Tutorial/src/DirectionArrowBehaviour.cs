/*
 * Points an arrow at a gate for one flicker interval. SetTargetGate stores the horizontal start
 * direction and starts Process_ArrowFlicker. Each frame, that coroutine blends color and scale
 * from their start to end values and turns the arrow toward the gate on the ground plane. It stops
 * early if the direction turns more than 90 degrees from the start, then hides the arrow and drops
 * the gate reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DirectionArrowBehaviour : MonoBehaviour
{
    private Transform _targetGate;
    public float _flickerInterval = 0.2f;
    public Color _startColor = Color.white, _endColor = Color.white;
    
    public Vector3 _startScale = Vector3.one, _endScale = Vector3.one;

    private Vector3 _initialTargetDir = Vector3.zero;

    void Start()
    {
    }

    public void SetTargetGate(Transform targetGate)
    {
        _targetGate = targetGate;

        // Initial direction to _targetGate (Y값은 무시한다!)
        _initialTargetDir = _targetGate.position - transform.position;
        _initialTargetDir.y = 0.0f;

        StartCoroutine("Process_ArrowFlicker");
    }

    protected IEnumerator Process_ArrowFlicker()
    {
        float accumTime = 0.0f;
        float ratio = 0.0f;
        // With a 0.2 s interval and 0.05 s frames, the ratio runs 0, 0.25, 0.5, 0.75 and stops
        // before reaching 1.
        while (accumTime < _flickerInterval)
        {
            ratio = (accumTime / _flickerInterval);
            transform.GetComponent<Renderer>().material.color = Color.Lerp(_startColor, _endColor, ratio);
            transform.localScale = Vector3.Lerp(_startScale, _endScale, ratio);

            // Direction to _targetGate
            Vector3 currDirToTarget = _targetGate.position - transform.position;
            currDirToTarget.y = 0.0f;

            // Change direction is not allowed.
            if (Vector3.Dot(_initialTargetDir, currDirToTarget) < 0.0f)
                break;

            transform.rotation = Quaternion.LookRotation(currDirToTarget);
            
            yield return null;
            accumTime += Time.deltaTime;
        }

        _targetGate = null;
        transform.gameObject.SetActive(false);
    }
}
