/*
 * Builds a nine-slice sprite from nine child objects named part_0 to part_8, each an
 * AtlasMappedSprite showing one cell of a 3x3 tiling of the same atlas entry. Awake reuses the
 * existing children when all nine are found with that component. Otherwise it deletes any that
 * exist and creates a fresh set in init. Start then calls refresh, which sizes the center cell
 * from width and height and places the eight outer cells on its corners and edges. It also
 * stretches the four edge cells along the center's length, so the corner cells keep their own
 * size.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NinePatchSprite : MonoBehaviour {
	/// <summary>
	/// Slot i holds the child named part_i with InitialTileIndex i, so the name lookups in Awake
	/// and deleteAllParts find the same slot that init filled.
	/// </summary>
	private AtlasMappedSprite[] parts = new AtlasMappedSprite[9];
	public TextAsset AtlasMap;
	public string AtlasMappedID;

	public float origianalWidth; 
	public float origianalHeight;
	public float width;  
	public float height;
	public bool stretch;

	public Material mat;

    private void Awake()
    {
    	// The search stops at the first missing child or component, and any gap rebuilds all nine
    	// parts.
    	bool partNotFound = false;
    	for(int i = 0; i < parts.Length; i++)
    	{
    		var tr = transform.FindChild(string.Format("part_{0}", i));
    		if(null == tr)
    		{
    			partNotFound = true;
    			break;
    		}
    		parts[i] = tr.GetComponent<AtlasMappedSprite>();
    		if(null == parts[i])
    		{
    			partNotFound = true;
    			break;
    		}
    	}
		
    	if(partNotFound)
    	{
    		deleteAllParts();
    		init();
    	}
    }
	
    private void Start() 
    {
    	refresh();
    }

	private void deleteAllParts()
	{
		for(int i = 0; i < parts.Length; i++)
		{
			var tr = transform.FindChild(string.Format("part_{0}", i));
    		if(null != tr)
    		{
    			// In play mode Destroy is deferred to the end of the frame, so the old parts still exist
    			// while init adds the new ones.
    			if(Application.isPlaying)
    				Destroy(tr.gameObject);
    			else
    				DestroyImmediate(tr.gameObject);
    		}
		}
	}

    private void init()
    {
    	for(int i = 0; i < parts.Length; i++)
    	{
    		GameObject part = new GameObject();
    		part.name = string.Format("part_{0}", i);
    		part.transform.parent = transform;
			part.transform.localPosition = Vector3.zero;
			// Copying the parent's layer lets the parts be culled and rendered by the same cameras
			// as the parent.
			part.layer = gameObject.layer;
    		
    		parts[i] = part.AddComponent<AtlasMappedSprite>();
			
    		parts[i].AtlasMap = AtlasMap;
    		parts[i].AtlasMappedID = AtlasMappedID;
			parts[i].SetMaterial(mat);
    		parts[i].TilesX = 3;
    		parts[i].TilesY = 3;
    		parts[i].InitialTileIndex = i;
			// Each cell starts at a third of the original size; an original of 90 by 60 gives
			// cells of 30 by 20.
			parts[i].width = origianalWidth / 3f;
			parts[i].height = origianalHeight / 3f;
    	}
    	
    	// Each outer cell is anchored on the side that faces the center, so when refresh puts it
    	// on the center cell's corner or edge it extends outward; part 0, placed at the center's
    	// top-left corner, is anchored bottom-right and grows up and to the left.
    	parts[0].Anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT;
    	parts[1].Anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER;
    	parts[2].Anchor = SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT;
    	
    	parts[3].Anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT;
    	parts[4].Anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
    	parts[5].Anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT;
    	
    	parts[6].Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT;
    	parts[7].Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_CENTER;
    	parts[8].Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_LEFT;
    }

	private void worldScreenHeight()
	{
	}

	private void refresh()
	{ 
		// With stretch on, width and height are scaled by sizeBy1024.x / 1024 and sizeBy1024.y /
		// 768; for example, width 512 with sizeBy1024.x 20 gives 10, and minus two side cells of 2
		// the middle becomes 6.
		var sizeBy1024 = UIUtility.GetScreenSizeByWorldUnit();
		var middleSprite = parts[4];
		if(stretch)
		{
			middleSprite.width = width * (sizeBy1024.x / 1024f) - parts[0].width - parts[2].width;
			middleSprite.height = height * (sizeBy1024.y / 768f) - parts[0].height - parts[2].height;
		}
		else
		{
			// Without stretch, width and height are the total size; the middle gets what remains
			// after the two side cells, so width 100 with side cells of 30 leaves 40.
			middleSprite.width = width - parts[0].width - parts[2].width;
			middleSprite.height = height - parts[0].height - parts[2].height;
		}

		var halfSize = new Vector2(middleSprite.width, middleSprite.height) / 2f;
		// All positions are relative to part 4's own local position, which init sets to zero; a 40
		// by 20 middle puts part 0 at (-20, 10).
		var center = middleSprite.transform.localPosition;
    	parts[0].transform.localPosition = new Vector3(center.x - halfSize.x,	center.y + halfSize.y,	center.z);
    	parts[1].transform.localPosition = new Vector3(center.x,				center.y + halfSize.y,	center.z);
    	parts[2].transform.localPosition = new Vector3(center.x + halfSize.x,	center.y + halfSize.y,	center.z);
    	
    	parts[3].transform.localPosition = new Vector3(center.x - halfSize.x,	center.y,				center.z);
    	parts[5].transform.localPosition = new Vector3(center.x + halfSize.x,	center.y,				center.z);
    	
    	parts[6].transform.localPosition = new Vector3(center.x - halfSize.x,	center.y - halfSize.y,	center.z);
    	parts[7].transform.localPosition = new Vector3(center.x,				center.y - halfSize.y,	center.z);
    	parts[8].transform.localPosition = new Vector3(center.x + halfSize.x,	center.y - halfSize.y,	center.z);
    	
    	// Edge cells take the center's length along their edge while keeping their thickness, and
    	// the corner cells are left at their size.
    	parts[1].SetSize(middleSprite.width, parts[1].height);
    	parts[3].SetSize(parts[3].width, middleSprite.height);
    	parts[5].SetSize(parts[5].width, middleSprite.height);
    	parts[7].SetSize(middleSprite.width, parts[7].height);
	}
}
