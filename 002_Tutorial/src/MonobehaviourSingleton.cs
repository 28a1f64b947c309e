using UnityEngine;

/// <summary>
/// One component of type T: the one in the scene, or else one made on a new object named after
/// T. The object survives scene loads unless the component's Awake clears don_destroy_enable.
/// </summary>
public class MonobehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	public static bool don_destroy_enable = true;

	private static T _instance = null;
	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(T)) as T;
				if (_instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					_instance = go.AddComponent<T>();
					if (don_destroy_enable)
						DontDestroyOnLoad(go);
				}
			}
			return _instance;
		}
	}
}
