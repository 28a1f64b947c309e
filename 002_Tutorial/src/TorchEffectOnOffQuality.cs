/*
 * Hides this object tree at Awake unless quality is high.
 */
using UnityEngine;

public class TorchEffectOnOffQuality : MonoBehaviour
{
	void Awake()
	{
		if (!TorchQualitySetting.Instance.IsHighQuality())
		{
			this.transform.gameObject.SetActiveRecursively(false);
		}
	}
}
