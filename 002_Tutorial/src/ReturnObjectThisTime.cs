/*
 * Hands its game object back to EffectFactory destroyTime seconds after Replay. Non-pooled
 * instances start the countdown in Start, and Recycle cancels a pending countdown.
 */
using UnityEngine;
using System.Collections;

public class ReturnObjectThisTime : ReusableBehaviour {
	public float destroyTime = 5.0f;

	void Start() {
		if (false == EffectFactory.IsForReuse(this.gameObject)) {
			Replay();
		}
	}
	
	public override void Recycle() { 
		StopCoroutine("processDestroy");
	}
	
	public override void Replay() {
		StartCoroutine("processDestroy");
	}	
	
	IEnumerator processDestroy() {
		yield return new WaitForSeconds(this.destroyTime);
		EffectFactory.Instance.ReturnObject(gameObject);
	}
}
