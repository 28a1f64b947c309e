/*
 * Plays a sprite-sheet animation by stepping the material's texture offset through a grid of
 * tilesX by tilesY frames, with an optional spin effect and an optional alpha pulse. StartAnim
 * launches the frame coroutine first. The spin and pulse coroutines run only while the _isPlaying
 * flag set by the frame coroutine stays true, so they end once the frames finish or StopAnim
 * clears the flag. With _autoStart set, enabling the object starts playback and disabling it stops
 * playback.
 */
using UnityEngine;
using System.Collections;

public class SpriteAnimHandler : MonoBehaviour {

	public int tilesX;
	public int tilesY;

	public bool _autoStart;

	public	bool	_isRotate = false;	// 원형 Gage 인지...
	public	bool	_isShrink = false;	// Click 하도록 유도하기 위한 기능
	public	bool	_hideEnd = false;

	[HideInInspector]
	public	float	duration;
	private bool	_isPlaying = false;

	// deprecated. use duration instead.
	public	float	_loopDuration = 1.0f;
	public	bool	_isLooping = true;

	private Vector2 currTextureOffset = Vector2.zero;
	
	void OnEnable()
	{
		if( _autoStart )
			StartAnim(_loopDuration, _isLooping);
	}

	void OnDisable()
	{
		StopAnim();
	}

	public void StartAnim(float loopDuration, bool isLooping = true) {
		_isLooping = isLooping;
		UpdateAnimSpeed(loopDuration);

		// Must start first: the coroutine sets _isPlaying before its first yield, and the rotation
		// and shrink loops check that flag immediately.
		StartCoroutine("Animate_Texture");
		if(_isRotate) {
			StartCoroutine("Animate_Rotation");
		}

		if(_isShrink) {
			StartCoroutine("Animate_Shrink");
		}
	}

	public void UpdateAnimSpeed(float loopDuration)
	{
		duration = loopDuration;
	}

	public void StopAnim() {
		StopCoroutine("Animate_Texture");
		StopCoroutine("Animate_Rotation");
		_isPlaying = false;
	}
	
	public bool IsPlaying() {
		return _isPlaying;
	}
	
	private IEnumerator Animate_Texture() {
		_isPlaying = true;
		float stepOffsetX = 1.0f / tilesX;
		float stepOffsetY = 1.0f / tilesY;
		do {
			int currTileX = 0;
			int currTileY = tilesY - 1;

			renderer.material.mainTextureScale = new Vector2(stepOffsetX, stepOffsetY);

			// 처음 시작은 가장 상단에서 시작
			currTextureOffset.x = 0;
			currTextureOffset.y = currTileY * stepOffsetY;
			
			for (int i = 0; i < tilesX * tilesY; ++i) {
				renderer.material.mainTextureOffset = currTextureOffset;
				
				// Frame time divides duration across all tiles. For example, tilesX = 4, tilesY =
				// 2 and duration = 1 give 0.125 s per frame and one second per pass.
				float animateStep = duration * stepOffsetX * stepOffsetY;
				yield return new WaitForSeconds(animateStep);
				
				if(currTileX == tilesX - 1) {
					currTileX = 0;
					// Mathf.Max keeps the row at 0 after the final frame, when the wrap would
					// otherwise move it to -1.
					currTileY = Mathf.Max(currTileY - 1, 0);
				} else {
					currTileX++;
				}
				
				currTextureOffset.x = currTileX * stepOffsetX;
				currTextureOffset.y = currTileY * stepOffsetY;
				
			}
		}
		while(_isLooping);

		_isPlaying = false;

		// Reached only when looping is off.
		if( _hideEnd ) {
			gameObject.SetActive(false);
		}
	}

	private IEnumerator Animate_Rotation() {
		while(_isPlaying) {
			yield return null;

			// Turns one full rotation per second, in the negative direction about the forward
			// axis.
			float rotateStep = 360.0f * Time.deltaTime;
			transform.Rotate(Vector3.forward, -rotateStep);
		}
	}

	private IEnumerator Animate_Shrink() {
		bool phase = true;
		while(_isPlaying) {
			yield return null;

			Color c = renderer.material.color;
			if(phase) {
				// Alpha changes by 1/1.5 per second and swings between about 0.5 and 1.0, so each
				// half of the pulse takes roughly 0.75 s.
				c.a -= Time.deltaTime / 1.5f;
				if(c.a < 0.5f) {
					phase = false;
				}
			} else {
				c.a += Time.deltaTime / 1.5f;
				if(c.a > 1.0f) {
					phase = true;
				}
			}
			renderer.material.color = c;
		}
	}
}
