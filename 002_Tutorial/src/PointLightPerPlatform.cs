/*
 * Overrides this object's Light range, colour and intensity with the inspector values only when
 * the platform matches the target: Android_Only on Android or IOS_Only on iPhone. Any other
 * combination leaves the light unchanged.
 */
using UnityEngine;

public class PointLightPerPlatform : MonoBehaviour {
	public TorchLightSetting.TargetPlatform _lightTargetPlatform;
	public float							_range;
	public float							_intensity;
	public Color							_lightColor = Color.white;

	void Start () {
		Light l = transform.GetComponent<Light>();

		bool isAndroid	 = (Application.platform == RuntimePlatform.Android);
		bool isIos		 = (Application.platform == RuntimePlatform.IPhonePlayer);
		bool shouldReset = false;

		if ( isAndroid && (TorchLightSetting.TargetPlatform.Android_Only == _lightTargetPlatform) ) {
			shouldReset = true;
		}
		else if ( isIos && (TorchLightSetting.TargetPlatform.IOS_Only == _lightTargetPlatform) ) {
			shouldReset = true;
		}

		if ( shouldReset ) {
			l.range 	= _range;
			l.color		= _lightColor;
			l.intensity	= _intensity;
		}
	}
	
} // end of class
