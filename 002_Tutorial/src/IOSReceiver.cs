/*
 * Keeps one receiver alive across scene loads; its memory-warning method unloads unused assets and
 * forces a garbage collection, ignoring the message.
 */
using UnityEngine;

public class IOSReceiver : MonoBehaviour
{
    public IOSReceiver() { }

    //////////////////////////////////////////////////////////////////////////////
    // Singleton
    private static IOSReceiver _instance = null;

    /// <summary>
    /// A later duplicate destroys its own object and returns before the persistence calls.
    /// </summary>
    void Awake()
    {
        if (null == _instance)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Debug.Log("############## delete duplicated IOSReceiver");
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(transform.gameObject);
        DontDestroyOnLoad(this);
    }

    // method to receive iOS memory warning
    public void iOSMemoryWarningReceiver(string msg)
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Debug.Log("############## unity GC!!");
	}
}
