/*
 * Plays a sprite-sheet animation on this object's material and then destroys the object. Start
 * shifts and turns the object, then starts a coroutine that scales the texture to one tile. The
 * coroutine walks the tile offset across each row, starting from the top row, and destroys the
 * object once duration has passed.
 */
using UnityEngine;
using System.Collections;

public class AnimateTextureHandler : MonoBehaviour {
    public float duration;
    public int tilesX;
    public int tilesY;
    public Vector3 spawnOffset       = Vector3.zero;
    public float spawnEulerRotY      = 90.0f;
    Vector2 currTextureOffset = Vector2.zero;

	void Start() {
        // The offset is rotated by the current rotation, so it is local to the spawn orientation,
        // and it is applied before the extra yaw is added.
        transform.position += transform.rotation * spawnOffset;
        transform.rotation = Quaternion.Euler(0.0f, spawnEulerRotY, 0.0f) * transform.rotation;

        StartCoroutine("Animate_Texture");
    }

    IEnumerator Animate_Texture() {
        float accumTime = 0.0f;
        float stepOffsetX = 1.0f / tilesX;
        float stepOffsetY = 1.0f / tilesY;
        // Each tile is shown for duration divided by the tile count. For example, a duration of 2
        // with 4x4 tiles gives 2 * 0.25 * 0.25 = 0.125 seconds per tile.
        float animateStep = duration * stepOffsetX * stepOffsetY;
        float textureSetTime = 0;

        int currTileX = 0;
        // Row 0 is the bottom of the texture in UV space, so the sheet starts from its top row.
        int currTileY = tilesY - 1;

        transform.GetComponent<Renderer>().material.mainTextureScale = new Vector2(stepOffsetX, stepOffsetY);
        currTextureOffset.x = 0.0f;
        currTextureOffset.y = currTileY * stepOffsetY;
        while(accumTime < duration) {
            transform.GetComponent<Renderer>().material.mainTextureOffset = currTextureOffset;
            
            yield return null;
            accumTime += Time.deltaTime;
            if(accumTime - textureSetTime > animateStep) {
                if(currTileX == (tilesX - 1)) {
                    currTileX = 0;
                    currTileY = Mathf.Max(currTileY - 1, 0);
                }
                else {
                    ++currTileX;
                }

                currTextureOffset.x = currTileX * stepOffsetX;
                currTextureOffset.y = currTileY * stepOffsetY;
                textureSetTime = accumTime;
            }
        }
        Destroy(transform.gameObject);
    }
}
