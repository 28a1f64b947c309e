/*
 * Plays a flipbook by showing one cell of a TilesX by TilesY sheet at a time, through the renderer
 * material's texture scale and offset. Play restarts the ProcessPlay coroutine, which each frame
 * maps elapsed time to a cell from StartIndex onward and applies it only when the cell changes.
 * When a run finishes, or on Stop, StartIndex is shown again and the object can be hidden. Batch
 * playback goes to Play and Stop, and the duration is reported as zero when looping.
 */
using System.Collections;
using UnityEngine;

public class SpriteAnimationHandler : BatchAnimationControllable 
{
	public int TilesX = 1;
	public int TilesY = 1;
	public int StartIndex = 0;
	public int EndIndex = 0;
	public float AnimatingDuration = 1;

	public bool AutoStart = false;
	public bool Looping = false;
	public bool HideWhenNotAnimating = false;
	public bool UseFixedTime = false;

	bool playing = false;

	public bool Playing
	{
		get
		{
			return playing;
		}
	}

	void OnEnable()
	{
		if(AutoStart)
		{
			Play();
		}
	}

	void OnDisable()
	{
		Stop();
	}

	public void Play(float offset = 0)
	{
		StopCoroutine("ProcessPlay");
		gameObject.SetActive(true);
		if(gameObject.activeInHierarchy)
		StartCoroutine("ProcessPlay", offset);
	}

	public void Stop()
	{
		StopCoroutine("ProcessPlay");
		reset();
	}

	private void reset()
	{
		applyTransition(StartIndex);
		playing = false;
		if(HideWhenNotAnimating)
			gameObject.SetActive(false);
	}

	private bool calcIndex(int indexLen, ref float animatingPos, out int currIndex)
	{
		if(Looping || animatingPos < AnimatingDuration)
		{
			// The loop wraps a looping position back into one duration by repeated subtraction;
			// with a duration of 1, a position of 2.3 becomes 0.3.
			for(; animatingPos > AnimatingDuration; animatingPos -= AnimatingDuration){}
			
			// Example: StartIndex 14, indexLen 4 and position 0.6 of 1 give 14 + 2 = 16, which on
			// a 16-cell sheet wraps to cell 0.
			currIndex = StartIndex + (int)( indexLen * animatingPos / AnimatingDuration);
			if(currIndex >= TilesX * TilesY)
				currIndex = currIndex - TilesX * TilesY;
			return true;
		}
		else
		{
			animatingPos = 0;
			currIndex = StartIndex;
			return false;
		}
	}

	private void applyTransition(int tileIndex)
	{
		// Cells are counted from the top row while texture offsets start at the bottom, so the row
		// is flipped; with 4 by 2 cells, index 5 gives u 1 and v 0, so the offset is (0.25, 0) and
		// the scale is (0.25, 0.5).
		float u = tileIndex % TilesX;
		float v = TilesY - 1 - tileIndex / TilesX;
		var mat = transform.GetComponent<Renderer>().material;
		if(mat != null)
		{
	    	mat.mainTextureScale = new Vector2(1.0f / TilesX, 1.0f / TilesY);
	    	mat.mainTextureOffset = new Vector2((float)(u) / TilesX, (float)(v) / TilesY);
		}
	}

	public IEnumerator ProcessPlay(float offset = 0)
	{
		// EndIndex is excluded from the range; when it is not past StartIndex, one sheet length is
		// added, so the range runs past the last cell and wraps, and equal indices play the whole
		// sheet.
		int indexLen = EndIndex - StartIndex;
		if(indexLen <= 0){
    		indexLen += TilesX * TilesY;
    	}
		float animatingPos = offset;
		int currIndex = StartIndex;
		int lastIndex = -1;
		playing = true;
		while(true)
		{
			if(!calcIndex(indexLen, ref animatingPos, out currIndex))
				break;

			if (lastIndex != currIndex)
			{
				applyTransition(currIndex);
				lastIndex = currIndex;
			}

			yield return null;

			float dt = Time.deltaTime;
			// UseFixedTime removes Time.timeScale from the step, so the animation keeps real-time
			// speed; the check against Epsilon avoids dividing by zero while paused.
			if(UseFixedTime && Time.timeScale > Mathf.Epsilon)
				dt /= Time.timeScale;
			animatingPos += dt;
		}
		reset();
	}

	public override float GetBatchDuration()
	{
		return Looping ? 0 : AnimatingDuration;
	}

	public override void BatchPlay(float offset = 0)
	{
		Play(offset);
	}

	public override void BatchStop()
	{
		Stop();
	}
}
