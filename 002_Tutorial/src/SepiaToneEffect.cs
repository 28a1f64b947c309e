/*
 * Renders each camera frame through the inherited material's shader before it reaches the
 * destination.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Sepia Tone")]
public class SepiaToneEffect : ImageEffectBase
{
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// With no pass index given, Blit draws every pass of the material.
		Graphics.Blit (source, destination, material);
	}
}
