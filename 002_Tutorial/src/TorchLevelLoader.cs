/*
 * Destroys its own GameObject on Awake, disabling itself first in intro mode.
 */
using UnityEngine;

public class TorchLevelLoader : MonoBehaviour
{
	void Awake()
	{
		if (JDConfig.Instance.IsIntro())
			this.enabled = false;
		
		GameObject.Destroy(this.gameObject);
	}
}
