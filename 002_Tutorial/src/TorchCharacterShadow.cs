using UnityEngine;

/// <summary>
/// The dynamic shadow of a character, drawn by its shadow camera: TorchCharacterShadowHelper
/// hands on that camera's callbacks. The engine renders nothing, so the callbacks have nothing
/// to draw; the settings stay for the code that tunes them.
/// </summary>
public class TorchCharacterShadow : MonoBehaviour
{
	public float _shadowCastDist = 10.0f;
	public float _shadowLightness = 0.95f;

	public void OnPreCull()
	{
	}

	public void OnPostRender()
	{
	}
}
