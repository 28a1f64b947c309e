/*
 * Steps a sprite's tile index from StartIndex toward EndIndex over AnimatingDuration seconds in a
 * coroutine, and is exposed to batch animation drivers. Play restarts the coroutine and Stop
 * cancels it. Both a finished run and Stop return the tile to StartIndex and can hide the object.
 * Index ranges that pass IndexMax wrap around.
 */
using UnityEngine;
using System.Collections;

public class TileAnimationHandler : BatchAnimationControllable
{
	
	#region Public Fields
	public float AnimatingDuration = 1.0f;
	
	public int StartIndex = 0;
	public int EndIndex = 0;
	
	public int IndexMax = 0;
	
	public bool AutoStart = false;
	public bool Looping = false;
	
	public bool HideWhenNotAnimating = false;
	
	public bool UseFixedTime = false;
	#endregion
	
	#region Non-Editor Fields
	bool _awaken = false;
	/// <summary>
	/// Resolved by ensureAwaken, which tries MultiSimpleSprite first and then AutoSimpleSprite.
	/// </summary>
	TileContent _tileContent;
	#endregion
	
	/// <summary>
	/// Both Width and Height read 0 until the sprite has been resolved.
	/// </summary>
	public float Width {
		get {
			return null == _tileContent ? 0f : (_tileContent.UnclippedBottomRight - _tileContent.UnclippedTopLeft).x;
		}
	}
	
	public float Height {
		get {
			return null == _tileContent ? 0f : (_tileContent.UnclippedTopLeft - _tileContent.UnclippedBottomRight).y;
		}
	}
	
	#region Non-Public Methods
	
	private void ensureAwaken() {
		if (_awaken) {
			return;
		}
		_tileContent = gameObject.GetComponent(typeof(MultiSimpleSprite)) as TileContent;
		if (null == _tileContent) {
			_tileContent = gameObject.GetComponent(typeof(AutoSimpleSprite)) as TileContent;
		}
		_awaken = true;
	}
	
	#endregion
	
	private void Awake() {
		ensureAwaken();
	}
	
	
	private void OnEnable() {
		if (AutoStart) {
			Play();
		}
	}
	
	private void OnDisable() {
		Stop();
	}

	public bool Playing {
		get { return playing; }
	}

	#region Public Methods
	
	/// <summary>
	/// The object is activated first because a coroutine cannot start on an inactive object. If a
	/// parent is inactive, nothing starts.
	/// </summary>
	public void Play(float offset = 0f) {
		StopCoroutine("ProcessPlay");
		gameObject.SetActive(true);
		if (gameObject.activeInHierarchy) {
			StartCoroutine("ProcessPlay", offset);
		}
	}
	
	public void Stop() {
		StopCoroutine("ProcessPlay");
		ensureAwaken();
		reset();
	}
	
	#endregion

	private void reset() {
		applyTransition(StartIndex);
		playing = false;
		if (HideWhenNotAnimating) {
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns false once a non-looping run reaches AnimatingDuration. Looping runs fold the
	/// position back into range. Example: StartIndex 6, EndIndex 2, IndexMax 8 and duration 1 give
	/// indexLen 4. At 0.75 that is 6 + 3 = 9, which wraps to 9 - 8 = 1.
	/// </summary>
	private bool calcIndex(int indexLen, ref float animatingPos, out int currIndex) {
		if (Looping || animatingPos < AnimatingDuration) {
			while (animatingPos > AnimatingDuration) {
				animatingPos -= AnimatingDuration;
			}
			currIndex = StartIndex + (int)(indexLen * animatingPos / AnimatingDuration);
			if (currIndex > IndexMax) {
				currIndex -= IndexMax;
			}
			return true;
		} else {
			animatingPos = 0f;
			currIndex = StartIndex;
			return false;
		}
	}
	
	private void applyTransition(int tileIndex) {
		_tileContent.TileIndex = tileIndex;
	}

	bool playing = false;
	public IEnumerator ProcessPlay(float offset = 0f) {
		// An end at or before the start means the range wraps through IndexMax, so IndexMax is
		// added to the length.
		int indexLen = EndIndex - StartIndex;
		if (indexLen <= 0) {
			indexLen += IndexMax;
		}
		float animatingPos = offset;
		
		int currIndex = StartIndex;
		int lastIndex = -1;
		ensureAwaken();
		playing = true;
		while (playing) {
			if (!calcIndex(indexLen, ref animatingPos, out currIndex)) {
				break;
			}
			// The tile is written only when the index changes, not every frame.
			if (lastIndex != currIndex) {
				applyTransition(currIndex);
				lastIndex = currIndex;
			}
			yield return null;
			float deltaTime = Time.deltaTime;
			// Dividing by timeScale turns scaled time back into real time; for example, 0.01 at
			// scale 0.5 becomes 0.02. The check skips the division when the scale is near zero.
			if (UseFixedTime && Time.timeScale > Mathf.Epsilon) {
				deltaTime /= Time.timeScale;
			}
			animatingPos += deltaTime;
		}
		// A finished run ends back on StartIndex, hidden if HideWhenNotAnimating is set.
		reset();
	}

	/// <summary>
	/// Looping animations report 0 because they have no end.
	/// </summary>
	public override float GetBatchDuration() {
		return Looping ? 0f : AnimatingDuration;
	}

	public override void BatchPlay(float offset = 0) {
		Play(offset);
	}

	public override void BatchStop() {
		Stop();
	}
}
