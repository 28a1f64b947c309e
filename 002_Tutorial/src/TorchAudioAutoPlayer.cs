/*
 * Starts the assigned background music each time the object is enabled.
 */
using UnityEngine;

public class TorchAudioAutoPlayer : MonoBehaviour {
	public AudioClip _bgm;
	public float _volume = 0.8f;
	
	void OnEnable() {
		if(_bgm != null) {
			AudioManager.Instance.PlayBackGroundMusic(_bgm, 0.5f, _volume);
	    }
	}
}
