/*
 * Holds the chosen graphics quality tier and answers whether it counts as high. Instance finds an
 * existing component or builds a GameObject named QualitySetting to host one. Awake then claims
 * the static slot and loads the tier from PridaRix.JDGameData.Settings_GraphicQuality.
 * CheckQuality only suggests a tier from system memory and never changes the stored one.
 */
using UnityEngine;

public class TorchQualitySetting : MonoBehaviour
{
    public enum Quality
    {
         Low = 0,
         Medium,
         High,
         VeryHigh,
         /// <summary>
         /// Num_Of_Qualities equals 4, the number of tiers listed above it.
         /// </summary>
         Num_Of_Qualities
    }
    
    //---------------
    private static TorchQualitySetting _instance = null ;
    /// <summary>
    /// This flag is static, so a TorchQualitySetting created later in the same run does not lower
    /// the level a second time.
    /// </summary>
    private static bool _levelDecreased = false ;
    //---------------
    private Quality _quality = Quality.High ;
    //---------------
    public static TorchQualitySetting Instance
    {
        get
        {
            if ( _instance == null )
            {
                _instance = FindObjectOfType( typeof( TorchQualitySetting ) ) as TorchQualitySetting;
                
                if ( _instance==null )
                {
                    GameObject gameObj = new GameObject();
                    gameObj.AddComponent<TorchQualitySetting>();
                    gameObj.name = "QualitySetting";
                
                    // AddComponent runs Awake straight away, which already sets _instance, so this
                    // lookup finds that same component.
                    _instance = FindObjectOfType( typeof( TorchQualitySetting ) ) as TorchQualitySetting;
                }
            }
               
            return _instance ;
        }
    }

    //---------------
    void Awake()
	{
		_instance = this;
		_quality = PridaRix.JDGameData.Settings_GraphicQuality;
		// On 1 GB or less the Unity quality level drops one step once per run, regardless of _quality.
		if ( !_levelDecreased && SystemInfo.systemMemorySize <= 1024 ) // if mem size <= 1GB
		{
			_levelDecreased = true;
			QualitySettings.DecreaseLevel( false );	// do not apply expensive to setting
		}
	}
	
	//---------------
	// Use this for initialization
	void Start ()
	{
	}
	
	//---------------
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	//---------------
	public bool IsHighQuality()
	{
	   // Low and Medium both return false.
	   if ( _quality == Quality.High || _quality == Quality.VeryHigh )
	   {
           return true;   
       }
       
       return false;
	}
	
	//---------------
	public void SetQuality( Quality quality )
	{
		_quality = quality;
	}

	//---------------
	public Quality CheckQuality()
	{
		//--------------
		Quality quality = Quality.High;
		int mem_size = SystemInfo.systemMemorySize;
		// For example, 768 MB gives Medium and 2048 MB gives High, while a reading of 0 or less
		// falls through to High.
		if ( mem_size > 0  &&  mem_size <= 512 )     // mem <= 512MB
		{
			quality = Quality.Low;
		}
		else if ( mem_size > 512  &&  mem_size <= 1024 )  // 512MB < mem <= 1024MB
		{
			quality = Quality.Medium;
		}

		return quality;
	}
	
	//---------------
	public Quality GetCurrSetting()
	{
	   return _quality;
	}
}
