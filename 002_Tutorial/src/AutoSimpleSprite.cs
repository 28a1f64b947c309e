/*
 * Sprite that shows one cell of a TilesX by TilesY grid laid over a texture region, optionally
 * flipped. A currTileIndex below 0 marks the sprite as not yet set up, and Awake, Start and
 * OnEnable all lead into reloadPixelDimension until it is. refreshTexCoord supplies the region,
 * which subclasses can narrow. reloadPixelDimension turns the region, tile and modifier into the
 * sprite's pixel coordinates.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AutoSimpleSprite : SimpleSprite, TileContent
{
	public int TilesX = 1;
	public int TilesY = 1;
	public int InitialTileIndex = 0;
	public SpriteModifier InitialModifier = SpriteModifier.MODIFY_NONE;
	
	private int lastTileIndex = -1;
	protected int currTileIndex = -1;
	private SpriteModifier lastModifier = SpriteModifier.MODIFY_NONE;
	private SpriteModifier currModifier = SpriteModifier.MODIFY_NONE;
	private int lastTilesX = 1;
	private int lastTilesY = 1;
    protected Rect texCoord = new Rect();

	public enum SpriteModifier
	{
		MODIFY_NONE = 0,
		MODIFY_CW180 = 1,
		MODIFY_MIRROR_H = 2,
		MODIFY_MIRROR_V = 3
	}

    protected override void Awake()
    {
        // Once a tile index is set, setup has run and repeated calls return early.
        if (0 <= this.currTileIndex)
        {
            return;
        }

        reloadPixelDimension();
        base.Awake();
    }

	public override void Start()
	{
        if (this.currTileIndex < 0)
        {
            this.Awake();
        }

		base.Start();
	}
	
	protected override void OnEnable()
	{
        if (this.currTileIndex < 0)
        {
            this.Awake();
        }
    }

	protected virtual bool refreshTexCoord()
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
		
		if( tex != null )
		{
	    	// The default region is the whole texture in pixels; this returns true only when the
	    	// texture size differs from the stored region.
	    	if (texCoord.width != tex.width || texCoord.height != tex.height)
			{
				texCoord.Set( 0, 0, tex.width, tex.height );
				return true;
			}
		}
		return false;
	}

	protected bool reloadPixelDimension()
	{
		bool rechange = refreshTexCoord();
		
		if( TilesX < 1 )
		{
			rechange = true;
			TilesX = 1;
		}
		if( TilesY < 1 )
		{
			rechange = true;
			TilesY = 1;
		}
		
		rechange = rechange || TilesX != lastTilesX || TilesY != lastTilesY;
		
		lastTilesX = TilesX;
		lastTilesY = TilesY;

		// On the first run the initial index is clamped into 0 to TilesX*TilesY - 1 and the
		// initial modifier is copied.
		if( currTileIndex < 0 )
		{
			rechange = true;
			if( InitialTileIndex < 0 )
				InitialTileIndex = 0;
			else if( InitialTileIndex >= TilesX * TilesY )
				InitialTileIndex = TilesX * TilesY - 1;
				
			currTileIndex = InitialTileIndex;
			currModifier = InitialModifier;
		}
		
		// Later indices wrap around the tile count, e.g. index 9 on a 4 by 2 grid becomes 1.
		currTileIndex = currTileIndex % ( TilesX * TilesY );
		rechange = rechange || lastTileIndex != currTileIndex || currModifier != lastModifier;
		
		lastTileIndex = currTileIndex;
		lastModifier = currModifier;

		if( rechange )
		{
			// Example: for a region 256 by 128, a 4 by 2 grid and index 5, integer division gives
			// column 1 and row 1. That yields x = 64 and y = 128, i.e. (row + 1) cell heights,
			// with each cell 64 by 64.
			float index = currTileIndex % TilesX;
			float line = currTileIndex / TilesX;
			
			Vector2 rectSize = new Vector2( texCoord.x + texCoord.width * index / TilesX, texCoord.y + texCoord.height * ( line + 1 ) / TilesY );
			Vector2 texDimension = new Vector2( texCoord.width / TilesX, texCoord.height / TilesY );
			
			// Flips move the origin to the opposite edge of the cell and negate that dimension:
			// MIRROR_V negates width, MIRROR_H negates height, and CW180 negates both.
			switch( currModifier )
			{
			case SpriteModifier.MODIFY_MIRROR_V:
				rectSize = new Vector2( rectSize.x + texDimension.x, rectSize.y );
				texDimension = new Vector2( -texDimension.x, texDimension.y );
				break;
			case SpriteModifier.MODIFY_MIRROR_H:
				rectSize = new Vector2( rectSize.x, rectSize.y - texDimension.y );
				texDimension = new Vector2( texDimension.x, -texDimension.y );
				break;
			case SpriteModifier.MODIFY_CW180:
				rectSize = new Vector2( rectSize.x + texDimension.x, rectSize.y - texDimension.y );
				texDimension = new Vector2( -texDimension.x, -texDimension.y );
				break;
			}
			
			if( m_spriteMesh != null )
			{
				Setup( width, height, rectSize, texDimension );
			}
			else
			{
				lowerLeftPixel = rectSize;
				pixelDimensions = texDimension;
			}
		}

		return rechange;
	}

	public int TileIndex
	{
		get
		{
			return currTileIndex < 0 ? InitialTileIndex : currTileIndex;
		}
		set
		{
			// Before setup, writes go to the initial values, which the first reloadPixelDimension
			// picks up.
			if( currTileIndex < 0 )
				InitialTileIndex = value;
			else
			{
				currTileIndex = value;
				reloadPixelDimension();
			}
		}
	}

	public SpriteModifier Modifier
	{
		get
		{
			return currTileIndex < 0 ? InitialModifier : currModifier;
		}
		set
		{
			if( currTileIndex < 0 )
				InitialModifier = value;
			else
			{
				currModifier = value;
				reloadPixelDimension();
			}
		}
	}
	public void MarkBoundChange()
	{}

	public Material ReplaceMaterial(Material mat)
	{
		Material prev = GetComponent<Renderer>().material;
		// The loop runs once, with break acting as an early exit. A null material disables the
		// renderer. A different material is assigned, the renderer is enabled if none was set
		// before, and tile coordinates reload for the new texture. The previous material is always
		// returned.
		while(true)
		{
			if( mat == null )
			{
				if( prev != null )
				{
					GetComponent<Renderer>().enabled = false;
					GetComponent<Renderer>().material = null;
				}
				break;
			}
			if( !mat.Equals( prev ) )
			{
				GetComponent<Renderer>().material = mat;
				if( prev == null )
				{
					GetComponent<Renderer>().enabled = true;
				}
				
				reloadPixelDimension();
			}
			break;
		}
		
		return prev;
	}
    Vector3 TileContent.UnclippedTopLeft
    {
        get
        {
            return base.UnclippedTopLeft;
        }
    }
    Vector3 TileContent.UnclippedBottomRight
    {
        get
        {
            return base.UnclippedBottomRight;
        }
    }
    GameObject TileContent.gameObject
    {
        get
        {
            return base.gameObject;
        }
    }
}
