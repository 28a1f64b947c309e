/*
 * Persistent singleton exposing sword elemental and debuff effect prefabs; Instance falls back to
 * a scene search and returns null when none exists.
 */
using UnityEngine;

public class TorchEffectPrefabs : MonoBehaviour
{
	private static TorchEffectPrefabs _instance = null;
	
	public static TorchEffectPrefabs Instance 
	{ 
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(TorchEffectPrefabs)) as TorchEffectPrefabs;
				if (_instance == null)
				{
					return null;
				}
			}
			
			return _instance;
		}
	}
	
	public Transform _swordElemental_Fire;
	public Transform _swordElemental_Ice;
	public Transform _swordDebuff_Poison;
	
	void Awake()
	{
		_instance = this;
		
		DontDestroyOnLoad(transform.gameObject);
		DontDestroyOnLoad(this);
	}
}
