/*
 * Persistent singleton holding per-weapon effect prefabs for the left and right hand, in in-game
 * and menu variants. Instance first searches the scene. If nothing is found, it instantiates the
 * AvatarEffect_Prefabs resource and searches again, expecting that object to carry this component.
 * Awake registers the instance and keeps it across scene loads.
 */
using System;
using UnityEngine;

public class TorchAvatarPrefabs : MonoBehaviour
{
	private static TorchAvatarPrefabs _instance = null;
	
	public static TorchAvatarPrefabs Instance 
	{ 
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(TorchAvatarPrefabs)) as TorchAvatarPrefabs;
				if (_instance == null)
					{
						// Promise that the prefab resources are not used in the individual scene
						GameObject prefabResource = Resources.Load("AvatarEffect_Prefabs") as GameObject;
						GameObject prefab = GameObject.Instantiate(prefabResource) as GameObject;
						
						// Awake of the new object runs during Instantiate, so this search can find
						// it.
						_instance = FindObjectOfType(typeof(TorchAvatarPrefabs)) as TorchAvatarPrefabs;
						
						prefabResource = null;
					}
			}
			
			return _instance;
		}
	}
	
	
	
	[Serializable]
	public class EffectSetting
	{
		public string weaponName;
		public Transform leftInGameEffectPrefab;
		public Transform leftMenuEffectPrefab;
		public Transform rightInGameEffectPrefab;
		public Transform rightMenuEffectPrefab;
	}
	
	public EffectSetting[] _weaponEffectSettings;
	
	void Awake()
	{
		_instance = this;
		
		DontDestroyOnLoad(transform.gameObject);
		DontDestroyOnLoad(this);
	}
	
	public Transform GetPrefab_LeftWeapon(string weaponName, bool isMenu)
	{
		// Linear scan: the first matching name wins, and null means no entry.
		foreach (EffectSetting weaponEffectSetting in _weaponEffectSettings)
		{
			if (weaponEffectSetting.weaponName == weaponName)
			{
				if (isMenu)
					return weaponEffectSetting.leftMenuEffectPrefab;
				else
					return weaponEffectSetting.leftInGameEffectPrefab;
			}
		}
		
		return null;
	}
	
	public Transform GetPrefab_RightWeapon(string weaponName, bool isMenu)
	{
		foreach (EffectSetting weaponEffectSetting in _weaponEffectSettings)
		{
			if (weaponEffectSetting.weaponName == weaponName)
			{
				if (isMenu)
					return weaponEffectSetting.rightMenuEffectPrefab;
				else
					return weaponEffectSetting.rightInGameEffectPrefab;
			}
		}
		
		return null;
	}
}
