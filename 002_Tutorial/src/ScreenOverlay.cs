using UnityEngine;
using System.Collections;

/// <summary>
/// Camera image effect that is enabled only while an overlay runs. Each coroutine disables it again
/// when its time is up.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ScreenOverlay : MonoBehaviour
{
	public Material _matOverlay;
	private float _intensity;
	private bool _isSupported;
	public OverlayBlendMode _blendMode = OverlayBlendMode.Overlay;
	private Transform _overlayObj;
	private Material _overlayMat;
	/// <summary>
	/// The order of these values matters: OnRenderImage casts the mode to int and uses it as the
	/// pass index of the overlay material.
	/// </summary>
	[System.Serializable]
	public enum OverlayBlendMode
	{
		AddSub,
		ScreenBlend,
		Multiply,
		Overlay,
		AlphaBlend,
	}

	bool CheckSupport()
	{
		var isSupported = true;

		if(!SystemInfo.supportsImageEffects)
			isSupported = false;

		if(!_overlayMat || !_overlayMat.shader.isSupported)
		{
			isSupported = false;
		}

		return isSupported;
	}

	// Performs one of the screen overlay effects, depending on the given blend mode.
	public void DoScreenOverlay(OverlayBlendMode blendMode, Transform overlayObj, float duration)
	{
		// Only the AddSub and Multiply modes are supported here.
		if(blendMode != OverlayBlendMode.AddSub && blendMode != OverlayBlendMode.Multiply)
		{
			return;
		}
		// This must be assigned before CheckSupport, which reads _overlayMat.
		_overlayMat = _matOverlay;

		// Disable the effect if is not supported.
		if(!_isSupported)
		{
			// Support is checked once; after it succeeds, later calls skip the check.
			_isSupported = CheckSupport();
			if(!_isSupported)
			{
				enabled = false;
				return;
			}
		}

		enabled = true;
		_blendMode = blendMode;
		_overlayObj = overlayObj;

		// Stopping by name first keeps a single overlay coroutine running, so a new call restarts
		// the timer.
		StopCoroutine("Process_ScreenOverlay");
		StartCoroutine("Process_ScreenOverlay", duration);
	}

	// Ends the current screen overlay effect (whatever it is and whatever its blend mode).
	// Allows us to manually stop the effect.
	public void StopScreenOverlay()
	{
		if(enabled)
		{
			StopCoroutine("Process_ScreenOverlay");
			enabled = false;
		}
	}

	public void DoBlinkOverlay(float duration)
	{
		_blendMode = OverlayBlendMode.AddSub;

		_overlayMat = _matOverlay;

		// Disable the effect if is not supported.
		if(!_isSupported)
		{
			_isSupported = CheckSupport();
			if(!_isSupported)
			{
				enabled = false;
				return;
			}
		}

		enabled = true;

		StopCoroutine("Process_BlinkOverlay");
		StartCoroutine("Process_BlinkOverlay", duration);
	}

	IEnumerator Process_BlinkOverlay(float duration)
	{
		// A 0.8 -> 0.0 lerp as a function of time, independent of the time scale.
		var accumTime = 0f;
		// Dividing by timeScale gives unscaled time: at timeScale 0.5, a real 0.02 s frame has
		// deltaTime 0.01 and still adds 0.02. A duration of zero or less skips the loop.
		while(accumTime < duration)
		{
			// For example, halfway through the duration the intensity is 0.4.
			_intensity = Mathf.Lerp(0.8f, 0.0f, accumTime / duration);
			yield return null;

			if(Time.timeScale > Mathf.Epsilon)	// Keep the effect always ticking - only freeze if pausing the game.
				accumTime += Time.deltaTime / Time.timeScale;
		}

		enabled = false;
	}

	IEnumerator Process_ScreenOverlay(float duration)
	{
		// The intensity follows the overlay object's horizontal scale.
		var accumTime = 0f;
		while(accumTime < duration)
		{
			// overlayObj must stay non-null for the whole duration, because it is read every
			// frame.
			_intensity = _overlayObj.localScale.x;
			yield return null;

			if(Time.timeScale > Mathf.Epsilon)	// Keep the effect always ticking - only freeze if pausing the game.
				accumTime += Time.deltaTime / Time.timeScale;
		}

		enabled = false;
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// Don't do anything if material is not ready.
		if(!_isSupported || _intensity < Mathf.Epsilon)
		{
			Graphics.Blit(source, destination);
			return;
		}

		_overlayMat.SetFloat("_Intensity", _intensity);

		// This blit uses the pass of the overlay material that matches the current blend mode.
		Graphics.Blit(source, destination, _overlayMat, (int) _blendMode);
	}
}
