/*
 * Carries the prefab instance ID that EffectFactory uses as a pool key.
 */
using UnityEngine;

public class ReuseMarkScript : MonoBehaviour { 

	private int _prefabId;
	public int PrefabId {
		get {
			return _prefabId;
		}
		set {
			_prefabId = value;
		}
	}
}
