/*
 * Spins the object about its local z axis, one full turn per RotatingDuration seconds, driven by a
 * ProcessPlay coroutine that Play restarts. Each frame calcRotate turns the elapsed time into an
 * angle. When a run that is not looping ends, or on Stop, the angle returns to zero and the object
 * can be hidden. Batch playback goes to Play and Stop, and the duration is reported as zero when
 * looping.
 */
using UnityEngine;
using System.Collections;

public class SpriteRotationHandler : BatchAnimationControllable
{
	public enum RotatingDirection{
		CW,
		CCW,
	}
	
	public float RotatingDuration;
	public RotatingDirection RotatingDir;

	public bool AutoStart = false;
	public bool Looping = false;
	public bool HideWhenNotRotating = false;
	public bool UseFixedTime = false;

	bool playing = false;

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
		applyTransition(0);
		playing = false;
		if(HideWhenNotRotating)
			gameObject.SetActive(false);
	}

	private bool calcRotate(ref float rotatingPos, out float rotatingAngle)
	{
		// Looping also needs a positive duration, so a zero duration ends the run at once instead
		// of spinning the wrap loop below.
		if((Looping && RotatingDuration > 0) || rotatingPos < RotatingDuration)
		{
			for(; rotatingPos > RotatingDuration; rotatingPos -= RotatingDuration){}
			// With a duration of 2 and a position of 0.5, CCW gives 90 degrees and CW gives 270,
			// so the two directions run through the angles in opposite orders.
			if(RotatingDir == RotatingDirection.CCW)
			  rotatingAngle = 360 * rotatingPos / RotatingDuration;
			else
			  rotatingAngle = 360 * (RotatingDuration - rotatingPos) / RotatingDuration;
			return true;
		}
		else
		{
			rotatingAngle = 0;
			return false;
		}
	}

	private void applyTransition(float rotatingAngle)
	{
		transform.localEulerAngles = new Vector3(0, 0, rotatingAngle); 
	}

	public IEnumerator ProcessPlay(float offset = 0)
	{
		float rotatingPos = offset;
		playing = true;
		while(true)
		{
			float rotatingAngle;
			if(!calcRotate(ref rotatingPos, out rotatingAngle))
				break;

			applyTransition(rotatingAngle);

			yield return null;

			// As in the flipbook handler, UseFixedTime cancels the time scale unless it is near
			// zero.
			float dt = Time.deltaTime;
			if(UseFixedTime && Time.timeScale > Mathf.Epsilon)
				dt /= Time.timeScale;
			rotatingPos += dt;
		}
		reset();
	}

	public override float GetBatchDuration()
	{
		return Looping ? 0 : RotatingDuration;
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
