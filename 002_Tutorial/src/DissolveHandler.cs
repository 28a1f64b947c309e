/*
 * After waiting _initialDelay seconds, this ramps the material's _SliceAmount from 0 to 1 over
 * _dissolveDuration and then disables itself.
 */
using UnityEngine;

public class DissolveHandler : MonoBehaviour {
    public float    _initialDelay;
    public float    _dissolveDuration;

    float _accumTime;

    void LateUpdate() {
        if(_accumTime >= _initialDelay) {
            float dissolveTime = _accumTime - _initialDelay;
            if(dissolveTime <= _dissolveDuration) {
                // For example, a delay of 1 and a duration of 2 at an accumulated time of 2 gives
                // 0.5.
                transform.GetComponent<Renderer>().material.SetFloat("_SliceAmount", (dissolveTime / _dissolveDuration));
            }
            else {
                this.enabled = false;   // end process.
                return;
            }
        }
        _accumTime += Time.deltaTime;
    }
}
