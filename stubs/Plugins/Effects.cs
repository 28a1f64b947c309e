// Inert stand-ins for the visual-effect assets the game calls: MobileBloom and MobileRadialBlur
// (screen effects), the Standard Assets image effects (ImageEffectBase, ImageEffects),
// MeleeWeaponTrail (weapon trails), Xffect (XffectComponent) and FXMaker (NsEffectManager).
// Nothing is rendered here; each call the game makes is present and keeps its state.
using UnityEngine;

public class MobileBloom : MonoBehaviour
{
	public float intensity;
	public float threshhold;

	public void SetActivateBloom(bool b)
	{
		enabled = b;
	}
}

public class MobileRadialBlur : MonoBehaviour
{
	/// <summary>Blurs the screen radially around center for duration seconds (nothing is drawn).</summary>
	public void StartRadialBlur(float duration, Transform center, Vector3 centerOffset, float dist, float strength)
	{
	}
}

public class ImageEffectBase : MonoBehaviour
{
	/// <summary>The effect's material (none: no shader is loaded here).</summary>
	protected Material material;
}

public static class ImageEffects
{
	public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
	{
		Graphics.Blit(source, destination, material);
	}
}

public class MeleeWeaponTrail : MonoBehaviour
{
	public bool Use;
	public bool Emit;

	public void Initialize()
	{
	}

	public void Clear()
	{
	}
}

public class XffectComponent : MonoBehaviour
{
	/// <summary>Fades the effect's emitters out over fadeTime seconds (nothing is drawn).</summary>
	public void StopSmoothly(float fadeTime)
	{
	}

	public void SetScale(Vector3 scale, string eflName)
	{
	}
}

public static class NsEffectManager
{
	/// <summary>A clone of the effect prefab, inactive until it is run.</summary>
	public static GameObject CreateReplayEffect(GameObject srcPrefab)
	{
		GameObject go = (GameObject)Object.Instantiate(srcPrefab);
		go.SetActive(false);
		return go;
	}

	/// <summary>Restarts the effect from its beginning (nothing to replay here).</summary>
	public static void RunReplayEffect(GameObject go, bool bClearOldParticle)
	{
	}
}
