/*
 * Tracks the enchant effect that is currently playing, so other code can stop it or ask whether it
 * has stopped. ProcessShow shows a spinner while the "EnchantEffect" prefab loads from an asset
 * bundle, then instantiates it. That instance's Awake registers itself in currentEffect and takes
 * its lifetime from the EnchantAnimController on the same object.
 */
using UnityEngine;
using System.Collections;

public class EnchantEffectController : MonoBehaviour {
    public static EnchantEffectController currentEffect = null;

	// Use this for initialization
	void Awake () {

        EnchantAnimController effectController = GetComponent<EnchantAnimController>();
        if( effectController == null )
        {
            Debug.LogWarning( "EnchantEffect Controller is null, can't get a EffectDuration" );
        }

        currentEffect = this;
        seconds = effectController.GetEffectDuration();
    }
		
    public static IEnumerator ProcessShow ()
    {
        TorchSpinner.Instance.ShowSpinner(true);

        GameObject fxPrefab = null;
        string assetName = "EnchantEffect";      
        yield return AssetBundleManager.Instance.StartCoroutine( AssetBundleManager.Instance.processLoadAssetBundleByAssetName(assetName) );        
        AssetBundleRequest request = AssetBundleManager.Instance.getGameObjectAsync(assetName, null); 
        yield return request;
        fxPrefab = request.asset as GameObject;
        TorchSpinner.Instance.ShowSpinner(false);
        Instantiate(fxPrefab.transform, Vector3.zero, Quaternion.identity);
    }

    private bool bStop = false;
    private float seconds;
    /// <summary>
    /// Destroys the effect only when a stop is requested while time remains. With an 8 s duration,
    /// StopShow at 3 s removes it on the next frame. After 8 s, seconds is negative, and removal is
    /// left to EnchantAnimController's timed Destroy.
    /// </summary>
    public void Update()
    {
        seconds -= Time.deltaTime;

        if (seconds >= 0.0f && bStop)
        {
            bStop = true;
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        currentEffect = null;
    }

    public static void StopShow()
    {
        if ( currentEffect != null )
        {
            currentEffect.bStop = true;
        }
    }
    
    /// <summary>
    /// Returns true when no effect is registered, so having nothing playing reads as stopped.
    /// </summary>
    public static bool CurrentEffectIsStop()
    {
        if ( currentEffect != null )
        {
            return currentEffect.bStop;
        }
        else
        {
            return true;            
        }
    }
}
