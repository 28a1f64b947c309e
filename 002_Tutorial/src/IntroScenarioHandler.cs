/*
 * Shows a series of localized captions that each fade in, hold and fade out, while a separate
 * full-screen overlay object is faded by changing its material alpha. Awake plays the intro list
 * after a 2-second overlay fade-in, and NarratePostScenario plays the post list alongside a timed
 * overlay fade-out and fade-in. FadeIn and FadeOut share _targetAlpha and restart the single
 * Process_Fade coroutine by name, so a new fade replaces any fade in progress and continues from
 * the material's current alpha.
 */
using UnityEngine;
using System.Collections;

public class IntroScenarioHandler : MonoBehaviour {
	
	public Transform		_fadeOutObj;
	public SpriteText		_textScript;
	public ScenarioContext[]	_scenarioList;
	public ScenarioContext[]	_postScenarioList;
	[System.Serializable]
	public class ScenarioContext {		
		public float	_fadeInTime;
		public float	_stayTime;
		public float	_fadeOutTime;
		public string	_scenarioKey;
	}
	
	/// <summary>
	/// Alpha that Process_Fade heads toward: 0 for FadeIn (overlay clear), 1 for FadeOut (overlay
	/// opaque).
	/// </summary>
	private float	_targetAlpha;

	private void Awake () {
		StartCoroutine(Process_Scenario(2, false));
	}

	/// <summary>
	/// waitTime delays the first caption; for the intro it is also the overlay fade-in duration.
	/// </summary>
	private IEnumerator Process_Scenario (float waitTime, bool isPostScenario) {	
		Color  clrTransWhite = new Color(1, 1, 1, 0);
		Camera.main.nearClipPlane = 0.1f;

		if (!isPostScenario) {
			FadeIn(waitTime);
		}
		yield return new WaitForSeconds(waitTime);	

		ScenarioContext[] scenarioList = (isPostScenario == true) ? _postScenarioList : _scenarioList;

		foreach (ScenarioContext ctx in scenarioList) {
			_textScript.Text = TorchStringTable.Instance.GetString(ctx._scenarioKey);

			float accumTime = 0;
			while (accumTime < ctx._fadeInTime) {
				// With _fadeInTime 1 and accumTime 0.5 the text alpha is 0.5; the loop ends just
				// short of 1, so the next line snaps to full white, and a zero duration skips the
				// loop.
				_textScript.SetColor( Color.Lerp( clrTransWhite, Color.white, accumTime / ctx._fadeInTime));
				yield return null;
				accumTime += Time.deltaTime;
			}
			_textScript.SetColor(Color.white);
			yield return new WaitForSeconds(ctx._stayTime);
							
			accumTime = 0;
			while (accumTime < ctx._fadeOutTime) {
				_textScript.SetColor( Color.Lerp( Color.white, clrTransWhite, accumTime / ctx._fadeOutTime));
				yield return null;
				accumTime += Time.deltaTime;
			}
			_textScript.SetColor(clrTransWhite);
		}
		// Intro only: hide the overlay and reset the far clip plane of the first UI camera.
		if (!isPostScenario) {
			_fadeOutObj.gameObject.SetActiveRecursively(false);
			UIManager.instance.uiCameras[0].camera.farClipPlane = 1000;
		}
	}

	public void NarratePostScenario() {
		// Timeline from this call: the overlay goes opaque over 10.33 to 11.0 seconds, clears over
		// 16.7 to 18.7 seconds, and the post captions start at 12 seconds.
		StartCoroutine("Process_PostFadeIn");
		StartCoroutine(Process_Scenario(12.0f, true));
	}
	private IEnumerator Process_PostFadeIn() {		
		yield return new WaitForSeconds(10.333333f);
		FadeOut(0.6666667f);
		yield return new WaitForSeconds(6.3666663f);
		FadeIn(2);
		yield return new WaitForSeconds(8.6f);
	}


	public void FadeIn (float duration) {
		_targetAlpha = 0;
		// The string overload of StopCoroutine only stops coroutines started by name, which is why
		// Process_Fade is always started by its name.
		StopCoroutine("Process_Fade");
		StartCoroutine("Process_Fade", duration);
	}

	public void FadeOut (float duration) {
		_targetAlpha = 1;
		StopCoroutine("Process_Fade");
		StartCoroutine("Process_Fade", duration);
	}
	
	private IEnumerator Process_Fade(float duration) {
		// The fade starts from the material's current alpha, so an interrupted fade continues
		// without a jump.
		_fadeOutObj.gameObject.SetActiveRecursively(true);
		float	accumTime = 0;
		Color	fadeClr = _fadeOutObj.GetComponent<Renderer>().material.GetColor("_Color");
		float	initialAlpha = fadeClr.a;

		while (accumTime < duration) {
			fadeClr.a = Mathf.Lerp(initialAlpha, _targetAlpha, accumTime / duration);
			_fadeOutObj.GetComponent<Renderer>().material.SetColor("_Color", fadeClr);
			yield return null;
			accumTime += Time.deltaTime;
		}
		fadeClr.a = _targetAlpha;
		_fadeOutObj.GetComponent<Renderer>().material.SetColor("_Color", fadeClr);
		// A fully transparent overlay is deactivated; an opaque one stays active.
		if (_targetAlpha < Mathf.Epsilon) {
			_fadeOutObj.gameObject.SetActiveRecursively(false);
		}			
	}	
} // end of class
