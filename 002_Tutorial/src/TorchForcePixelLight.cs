/*
 * At start, when the quality setting reports High or VeryHigh, switches each Light on this
 * GameObject that is forced to vertex lighting over to forced per-pixel rendering, and leaves
 * other modes alone.
 */
using UnityEngine;

public class TorchForcePixelLight : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		bool is_high_quality = TorchQualitySetting.Instance.IsHighQuality();
		if ( is_high_quality )
		{
			Light[] light_component_list = transform.GetComponents<Light>() as Light[];
			foreach ( Light light_component in light_component_list )
			{
				if ( light_component.renderMode == LightRenderMode.ForceVertex )
				{
					light_component.renderMode = LightRenderMode.ForcePixel;
				}
			}
		}
	}	
}
