/*
 * Shows one tile of a TilesX-by-TilesY texture atlas by setting the material's texture scale and
 * offset, and redoes this only when TileIndex changes.
 */
using UnityEngine;

public class IndexedSpriteHandler : MonoBehaviour
{
	public int TileIndex	= 0;
	public int TilesX		= 1;
	public int TilesY		= 1;

	protected int lastTileIndex = int.MaxValue;
	
	void Update()
	{
		refreshIndex();
	}

	protected void refreshIndex()
	{
		if(lastTileIndex != TileIndex)
		{
			TileIndex %= TilesX * TilesY;
			lastTileIndex = TileIndex;

			// Tile sequence
			// 0 1 2
			// 3 4 5
			// 6 7 8

			float	u	= TileIndex %	TilesX;
			// Rows count from the top, but texture v grows upward, so with 3x3 tiles index 1 gives
			// v = 2.
			float	v	= TilesY - 1 -	TileIndex / TilesX;

			Material	material = transform.GetComponent<Renderer>().material;
			if(material != null)
			{
				material.mainTextureScale = new Vector2(1.0f / TilesX, 1.0f / TilesY);
				material.mainTextureOffset = new Vector2(u / TilesX, v / TilesY);
			}
		}
	}
}
