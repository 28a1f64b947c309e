/*
 * Keeps one AudioClip in a public field for other components to read.
 */
using UnityEngine;

public class AudioClipHolder : MonoBehaviour {

	public AudioClip	_clip;
	
}
