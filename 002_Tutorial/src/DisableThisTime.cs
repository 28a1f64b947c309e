/*
 * Hides its game object destroyTime seconds after Replay. Instances created directly start the
 * timer in Start, pooled copies wait for Replay, and Recycle cancels a pending timer.
 */
using System.Collections;
using UnityEngine;

public class DisableThisTime : ReusableBehaviour {
    public float destroyTime = 5.0f;

    void Start() {
        if ( ! EffectFactory.IsForReuse(this.gameObject)) {
            Replay();
        }
    }
	IEnumerator processDisalbe() {
		yield return new WaitForSeconds(this.destroyTime);
		this.gameObject.SetActive(false);
	}
    public override void Replay() {
        gameObject.SetActive(true);
        StartCoroutine("processDisalbe");
    }
    public override void Recycle() {
        gameObject.SetActive(true);
        StopCoroutine("processDisalbe");
    }
}
