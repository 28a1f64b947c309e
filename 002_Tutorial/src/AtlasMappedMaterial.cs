/*
 * Points a renderer's material at one atlas region by setting its main texture offset and scale.
 * The lookup runs only once, from whichever of Awake, Start or OnEnable comes first.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AtlasMappedMaterial : MonoBehaviour
{
/// <summary>
/// 텍스쳐 정보파일
/// </summary>
public TextAsset AtlasMap;
/// <summary>
/// 원하는 이미지 코드
/// </summary>
public string AtlasMappedID;

private bool initialized = false;

	public AtlasMappedMaterial()
		: base()
	{}

	void Awake() {
		if( !initialized )
			refreshCoordinates();
	}

	// Use this for initialization
	void Start() 
	{
		if( !initialized )
			refreshCoordinates();
	}
	
	void OnEnable()
	{
		if( !initialized )
			refreshCoordinates();
	}

	void refreshCoordinates()
	{
		Material mat = gameObject.GetComponent<Renderer>().material;
		Texture tex = mat.mainTexture;
		Rect rect = new Rect();
		if( tex != null && AtlasMap != null && AtlasMappedID != null && AtlasMappedID.Length > 0 )
		{
			AtlasInfo.GetInfo( AtlasMap, AtlasMappedID, tex.width, tex.height, ref rect );
			
			// The formula reads region y as counted from the top and converts it to a bottom-based
			// offset; e.g. texture height 512, region y 0 and height 128 give offset y 0.75.
			Vector2 offset = new Vector2( rect.x / tex.width, (tex.height - rect.y - rect.height) / tex.height );
			Vector2 scale = new Vector2( rect.width / tex.width, rect.height / tex.height );
		
			if( !mat.mainTextureOffset.Equals( offset ) )
				mat.mainTextureOffset = offset;
			
			if( !mat.mainTextureScale.Equals( scale ) )
				mat.mainTextureScale = scale;
		}
		
		// This is set even when inputs are missing, so later changes to AtlasMappedID are not
		// reapplied by these callbacks.
		initialized = true;
	}
}
