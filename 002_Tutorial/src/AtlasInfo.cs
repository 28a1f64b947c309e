/*
 * Parses a tab-separated atlas description and caches one parsed copy per TextAsset. GetInfo
 * builds the entry on the first request and returns a region scaled from the atlas size to the
 * real texture size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class AtlasInfo
{
	private int lastHash = 0;
	private float atlasWidth = 1.0f;
	private float atlasHeight = 1.0f;
	private Dictionary<string, Rect> infoMap = new Dictionary<string, Rect>();
	
	private AtlasInfo( TextAsset asset )
	{
		rebuild( asset.text );
	}
	
	private static Dictionary<TextAsset, AtlasInfo> atlasInfoMap = new Dictionary<TextAsset, AtlasInfo>();
	
	private void rebuild( string txt )
	{
		lastHash = txt.GetHashCode();
		
		infoMap.Clear();
		
		// The first line must hold the atlas width and height in fields 1 and 2. Each later line
		// with exactly five fields is read as id, x, y, width, height; other lines are skipped,
		// and a repeated id makes Add throw.
		string[] all = txt.Split( '\n' );
		string[] line = all[0].Split( '\t' );
		
		atlasWidth = float.Parse( line[1] );
		atlasHeight = float.Parse( line[2] );
		
		for( int i=1; i<all.Length; ++i )
		{
			line = all[i].Split( '\t' );
			if( line.Length != 5 )
				continue;
			
			infoMap.Add( line[0], new Rect( int.Parse( line[1] ), int.Parse( line[2] ), int.Parse( line[3] ), int.Parse( line[4] ) ) );
		}
	}
	
	private bool getInfo( string id, float texWidth, float texHeight, ref Rect rect )
	{
		Rect rect2 = new Rect();

        if (true == this.infoMap.TryGetValue(id, out rect2))
		{
			// Example: for an atlas 1024 wide and a texture 512 wide, region x 100 gives x 50; a
			// missing id returns false and leaves rect untouched.
			rect.Set( rect2.x * texWidth / atlasWidth, rect2.y * texHeight / atlasHeight, rect2.width * texWidth / atlasWidth, rect2.height * texHeight / atlasHeight );
			return true;
		}
		return false;
	}
	
	public static bool GetInfo( TextAsset asset, string id, float texWidth, float texHeight, ref Rect rect )
	{
		if( asset != null && id != null )
		{
			AtlasInfo info;

            if (true == atlasInfoMap.TryGetValue(asset, out info))
			{
			}
			else
			{
				info = new AtlasInfo( asset );
				atlasInfoMap.Add( asset, info );
			}
			
			return info.getInfo( id, texWidth, texHeight, ref rect );
		}
		return false;
	}
}
