/*
 * Each time the component is enabled it activates every listed object. Update then deactivates
 * them all once, after more than time seconds have passed.
 */
using UnityEngine;
using System;

public class StartEnableDelayDeactive : MonoBehaviour {

	bool disabled = false;
	public GameObject[] DeactiveObjList = new GameObject[0];

	public float time = 10;
	public DateTime enabled_time = DateTime.Now;

	public void OnEnable() {
		SetListEnable(true);
		this.enabled_time = DateTime.Now;
		this.disabled = false;
	}

	void SetListEnable(bool enable) {
		foreach (GameObject g in this.DeactiveObjList) {
			if (g != null) {
				g.SetActive(enable);
			}
		}
	}

	// Update is called once per frame
	public void Update () {
		if (this.disabled) return;
		// DateTime.Now is wall-clock time, so Unity's time scale does not affect the countdown.
		if ((DateTime.Now - this.enabled_time).TotalSeconds > this.time) {
			this.disabled = true;
			SetListEnable(false);
		}
	}
}
