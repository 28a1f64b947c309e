/*
 * When triggered, hands the inspector-set per-character combat camera settings to the main
 * camera's isometric controller, if the camera has one.
 */
using UnityEngine;

public class CombatAdaptiveCameraController : MonoBehaviour 
{
	public IsometricCameraController.CharCombatCameraSetting[]	_charCombatCamSettings;
	public bool _revertToDefaultCombatSetting;

	public void OnTriggered(object triggerObject)
	{
		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		
		if( null != camController )
		{
			if (_revertToDefaultCombatSetting)
			{
				// Each flag is written into the setting objects held by this array, so the flags
				// stay set for later triggers.
				foreach (var setting in _charCombatCamSettings)
				{
					setting._revertToDefault = true;
				}
			}
			
			camController.ChangeCombatAdaptiveSetting(_charCombatCamSettings);
		}
	}
}
