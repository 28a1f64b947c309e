/*
 * Holds per-scene lighting and render values set in the inspector. Init copies the fog colour and
 * range into RenderSettings, picks the ambient light by quality level, sets the main camera's
 * background colour, and replaces the far clip plane only when a custom value is given.
 */
using UnityEngine;

public class TorchLightSetting : MonoBehaviour
{
	public enum TargetPlatform
	{
		All,
		IOS_Only,
		Android_Only,
	}
	
	[System.Serializable]
	public class CharClassLightSetting
	{
		public TorchRaceContext.eRaceID _charClass;
		public float _dirLightIntensity;
		public Color _dirLightColor;
	}
	
	[System.Serializable]
	public class CharClassRimSetting
	{
		public TorchRaceContext.eRaceID _charClass;
		public Color _rimColor;
		public float _rimPower;
		public float _rimIntensity;		
	}	
	
	public TargetPlatform _lightTargetPlatform;
	public Color _fogColor = new Color(0.5058824f, 0.16862746f, 0.16862746f);
	public float _fogStartDistance = 20.0f;
	public float _fogEndDistance = 80.0f;
	
	public Color _ambientColor = new Color(0.14117648f, 0.023529412f, 0.023529412f);
	public Color _cameraBgColor = Color.black;
	
	public float _charDirLightIntensity = 1.09f;
	public Color _charDirLightColor = new Color(1.0f, 0.827451f, 0.84705883f);
	public Vector3 _charDirLightEulerRot = new Vector3(21.31407f, 343.8151f, 350.6035f);

	public CharClassLightSetting[] _charClassLightSetting;

	public Color _charDefaultRimColor = new Color(0.78431374f, 0.78431374f, 0.78431374f);
	public float _charDefaultRimPower = 5.0f;
	public float _charDefaultRimIntensity = 1.0f;
	
	public CharClassRimSetting[] _charClassRimSetting;
	
	public float _bgFarDirLightIntensity = 1.6f;
	public Color _bgFarDirLightColor = new Color(1f, 0.827451f, 0.9137255f);

	public bool _useLightMap = false;

	public Color _lowEndAmbientColor = new Color(0.39215687f, 0.39215687f, 0.39215687f, 1.0f);

	public float _bloomIntensity = 0.3f;
	public float _bloomThreshold = 0.22f;
	/// <summary>
	/// The default of -1 keeps the camera's own far clip plane, because Init applies the value only
	/// above 0.1.
	/// </summary>
	public float _customFarClipPlane = -1;



	/// <summary>
	/// TorchQualitySetting and Camera.main must both exist when this is called.
	/// </summary>
	public void Init()
	{
		RenderSettings.fogColor = _fogColor;
		RenderSettings.fogStartDistance = _fogStartDistance;
		RenderSettings.fogEndDistance = _fogEndDistance;

		bool lowQuality = (TorchQualitySetting.Instance.GetCurrSetting() == TorchQualitySetting.Quality.Low);

		// Low quality uses _lowEndAmbientColor; every other quality level uses _ambientColor.
		RenderSettings.ambientLight = lowQuality ? _lowEndAmbientColor : _ambientColor;

		Camera.main.backgroundColor = _cameraBgColor;

		if (_customFarClipPlane > 0.1f)
		{
			Camera.main.farClipPlane = _customFarClipPlane;
		}
	}
}
