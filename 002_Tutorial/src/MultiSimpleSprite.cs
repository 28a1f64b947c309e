/*
 * Drives a group of sprites from one shared index: each row of TileIndexSet lists one tile index
 * per entry in Sprites, and selecting a row pushes those indices onto the sprites in order.
 * reloadIndexSet clamps InitialTileIndex into the row range and seeds the current row from it on
 * first use. It writes the sprites and recomputes the bounds only when the row actually changed.
 * The bounds are the union of every non-null sprite's corners mapped into this object's local
 * space, read through UnclippedTopLeft and UnclippedBottomRight and recomputed on request by
 * MarkBoundChange.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MultiSimpleSprite : MonoBehaviour, TileContent {

	[System.Serializable]
	public class TileIndexRow
	{
		public int[] TileIndexColumn;
	}

	public AutoSimpleSprite[] Sprites;
	public TileIndexRow[] TileIndexSet;
	public int InitialTileIndex;

	/// <summary>
	/// Both indices start at -1, meaning no row has been applied yet, so the first reload always
	/// applies a row.
	/// </summary>
	private int lastTileIndex = -1;
	private int currTileIndex = -1;

	private Vector3 topLeft = Vector3.zero;
	private Vector3 bottomRight = Vector3.zero;

    private void reloadIndexSet()
    {
		bool changed = false;
    	if(TileIndexSet == null)
    		return;
    	int tilesetLen = TileIndexSet.Length;
		
    	if(tilesetLen == 0)
    		return;
    	// Clamping counts as a change; with 3 rows, an InitialTileIndex of 5 becomes 2 and -1
    	// becomes 0.
    	if(InitialTileIndex < 0){
    		changed = true;
    		InitialTileIndex = 0;
    	}else if(InitialTileIndex >= tilesetLen){
    		changed = true;
    		InitialTileIndex = tilesetLen - 1;
    	}
    	if(currTileIndex < 0){
    		changed = true;
    		currTileIndex = InitialTileIndex;
    	}
		changed = changed || (currTileIndex != lastTileIndex);
		if(changed){
			lastTileIndex = currTileIndex;
	    	var tiles = TileIndexSet[currTileIndex].TileIndexColumn;
			int count = 0;
	    	// Row entries past Sprites.Length are ignored, sprites past the row's length keep
	    	// their old tile, and a null sprite still consumes its entry.
	    	foreach(int tiledElement in tiles){
	    		if(count >= Sprites.Length) 
	    			break;
	    		var s = Sprites[count++];
	    		if(s != null)
					s.TileIndex = tiledElement;
	    	}
			recalcBound();
		}
    }
	
	void Awake(){
		reloadIndexSet();
	}

	public int TileIndex{
		get{
			return currTileIndex;
		}
		// Before the first reload the setter only changes InitialTileIndex, which the Awake reload
		// then picks up; afterwards it selects the row directly and reapplies it.
		set{
			if(currTileIndex == -1){
				InitialTileIndex = value;
			}else{
				currTileIndex = value;
				reloadIndexSet();
			}
		}
	}
	
	public Vector3 UnclippedTopLeft{
		get{
			return topLeft;
		}
	}

	public Vector3 UnclippedBottomRight{
		get{
			return bottomRight;
		}
	}

	private void recalcBound(){
		int count = 0;
		var parentTransMat = transform.worldToLocalMatrix;
		// With no non-null sprite the loop never runs, so both corners stay at localPosition.
		topLeft = transform.localPosition;
		bottomRight = transform.localPosition;
		foreach(var sprite in Sprites){
			if(sprite == null)
				continue;
			var spriteTransMat = sprite.gameObject.transform.localToWorldMatrix;
			Vector3 vmin = parentTransMat.MultiplyPoint3x4(spriteTransMat.MultiplyPoint3x4(sprite.UnclippedTopLeft));
			Vector3 vmax = parentTransMat.MultiplyPoint3x4(spriteTransMat.MultiplyPoint3x4(sprite.UnclippedBottomRight));
			// Top-left takes the smallest x but the largest y and z, and bottom-right the
			// opposite; for example, top-lefts (0,2) and (1,3) merge to (0,3).
			if(count++ == 0){
				topLeft = vmin;
				bottomRight = vmax;
			}else{
				topLeft = new Vector3(Mathf.Min(topLeft.x, vmin.x), Mathf.Max(topLeft.y, vmin.y), Mathf.Max(topLeft.z, vmin.z));
				bottomRight = new Vector3(Mathf.Max(bottomRight.x, vmax.x), Mathf.Min(bottomRight.y, vmax.y), Mathf.Min(bottomRight.z, vmax.z));
			}
		}
	}
	
	public void MarkBoundChange(){
		recalcBound();
	}
	
	GameObject TileContent.gameObject{
		get{
			return  gameObject;
		}
	}
}
