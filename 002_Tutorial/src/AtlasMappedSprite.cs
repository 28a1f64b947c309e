/*
 * Tile sprite whose texture region comes from an atlas description instead of the whole texture,
 * with optional extra width on wide screens.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AtlasMappedSprite : AutoSimpleSprite
{
	/// <summary>
	/// 텍스쳐 정보파일
	/// </summary>
	public TextAsset AtlasMap;
	/// <summary>
	/// 원하는 이미지 코드
	/// </summary>
	public string AtlasMappedID;
	/// <summary>
	/// 스프라이트 폭을 넓힙니다.
	/// </summary>
	public float FixedAdditionalWidth;
	
	protected string _atlasMappedID;
	
	protected override bool refreshTexCoord()
	{
		Renderer ren = transform.GetComponent<Renderer>();
		Texture tex = null;
		if( ren != null )
		{
			Material mat = ren.material;
			if( mat != null )
			{
				tex = mat.mainTexture;
			}
		}
		
		Rect result = new Rect();
		if( tex != null && AtlasMap != null && AtlasMappedID != null && AtlasMappedID.Length > 0 )
		{
			AtlasInfo.GetInfo( AtlasMap, AtlasMappedID, tex.width, tex.height, ref result );
		}
		
		// Returning true only on a change lets reloadPixelDimension skip rebuilding coordinates;
		// with missing inputs the region is an empty rect.
		if( !result.Equals( texCoord ) )
		{
			texCoord.Set( result.x, result.y, result.width, result.height );
			return true;
		}
		return false;
	}

	public override void SetSize(float w, float h)
	{
		if (this.applyStretchByAspectRatio == true &&
		    this.imageIsStretched == false &&
			Application.isPlaying == true &&
		    null != UIManager.instance)
		{
			float maxRatio = 4.0f / 3.0f;	// 4:3
			// The extra width is FixedAdditionalWidth times (1 - (4/3) / aspect): at 16:9 the
			// factor is 0.25, at 4:3 it is 0, and narrower screens make it negative.
			float addWidth = this.FixedAdditionalWidth * (1 - 1 / ((UIManager.instance.uiCameras[0].camera.aspect / maxRatio)));
       		base.SetSize(w + addWidth, h);
		}
		else
		{
       		base.SetSize(w, h);
		}
	}

    public void SetAtlasMappedID(string id)
    {
        var oldID = this.AtlasMappedID;
        // Null becomes an empty string, and pixel dimensions reload only when the id actually
        // changed.
        this.AtlasMappedID = (null == id) ? string.Empty : id;

        if (AtlasMappedID.Equals(oldID) == false)
            reloadPixelDimension();
    }
}
