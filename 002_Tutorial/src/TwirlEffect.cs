using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Twirl")]
public class TwirlEffect : ImageEffectBase
{
	/// <summary>
	/// All three values are passed unchanged to ImageEffects.RenderDistortion every frame; the
	/// center defaults to 0.5, 0.5.
	/// </summary>
	public Vector2 radius = new Vector2(0.3F, 0.3F);
	public float  angle = 50;
	public Vector2 center = new Vector2(0.5F, 0.5F);
	
	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
