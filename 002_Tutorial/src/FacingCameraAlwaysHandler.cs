/*
 * Turns this object to face the main camera every frame. A positive _showDuration hides it once
 * that many seconds have passed since it was enabled, while the default -1 never hides it.
 */
using UnityEngine;

public class FacingCameraAlwaysHandler : MonoBehaviour {

	private Vector3		_camDir;

	public float _showDuration = -1.0f;
	private float _currShowDuration;

	void OnEnable()
	{
		_currShowDuration = _showDuration;
	}

	// Update is called once per frame
	void Update () {
		if (_showDuration > 0 && _currShowDuration <= 0)
		{
			transform.gameObject.SetActive(false);
		}

		_camDir					= Camera.main.transform.position - transform.position;
		transform.rotation 		= Quaternion.LookRotation(_camDir);

		_currShowDuration -= Time.deltaTime;
	}
}
