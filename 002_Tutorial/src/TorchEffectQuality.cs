/*
 * Picks an effect quality from the global setting, the isLocalPC flag, and boss raid or PVP mode,
 * then deactivates listed effects. Low gives Low. Medium gives Medium only for the local player
 * outside those modes. High gives High for the local player, Medium for others, and Low in those
 * modes.
 */
using UnityEngine;

public class TorchEffectQuality : MonoBehaviour
{
	[System.Serializable]
	public enum EffectQuality
	{
		Low,
		Medium,
		High
	}
	
	
	public Transform[] _disableEffects_MidQuality;
	public Transform[] _disableEffects_LowQuality;
	
	public EffectQuality _quality = EffectQuality.High;
	
	public void DecideQuality(bool isLocalPC = false)
	{
		TorchQualitySetting.Quality qualitySetting = TorchQualitySetting.Instance.GetCurrSetting();
		
		if (qualitySetting == TorchQualitySetting.Quality.Low)
		{
			_quality = EffectQuality.Low;
		}
		else if (qualitySetting == TorchQualitySetting.Quality.Medium)
		{
			if (!isLocalPC)
			{
				_quality = EffectQuality.Low;
			}
			else
			{
				bool isBossRaid = JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsPVP();
				
				if (isBossRaid)
				{
					_quality = EffectQuality.Low;
				}
				else
				{
					_quality = EffectQuality.Medium;
				}
			}
		}
		else
		{
			bool isBossRaid = JDConfig.Instance.IsBossRaid() || JDConfig.Instance.IsPVP();
			if (!isLocalPC)
			{
				if (isBossRaid)
				{
					_quality = EffectQuality.Low;
				}
				else
				{
					_quality = EffectQuality.Medium;
				}
			}
			else
			{
				if (isBossRaid)
				{
					_quality = EffectQuality.Low;
				}
				else
				{
					_quality = EffectQuality.High;
				}
			}
		}
		
		refreshEffects();
	}
	
	private void refreshEffects()
	{
		// disable the effect on middle quality
		
		if (_quality <= EffectQuality.Medium)
		{
			foreach (Transform disableTrans in _disableEffects_MidQuality)
			{
				if (null == disableTrans)
					continue;
				
				disableTrans.gameObject.SetActiveRecursively(false);
			}
			
	
			// disable the effect on low quality
			if (_quality == EffectQuality.Low)
			{
				foreach (Transform disableTrans in _disableEffects_LowQuality)
				{
					if (null == disableTrans)
						continue;
			
					disableTrans.gameObject.SetActiveRecursively(false);
				}
			}
		}
	}
}
