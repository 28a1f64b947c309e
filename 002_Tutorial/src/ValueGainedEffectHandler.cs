/*
 * Flies an effect object from where it spawned to the world point behind a UI element on screen.
 * It then tells the death match HUD or the time-attack context that the gain effect has finished,
 * and destroys itself. SetUITarget starts the flight after the given delay. Awake turns off the
 * trail when the quality setting is not high.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ValueGainedEffectHandler : MonoBehaviour
{
    public Transform _trailRoot;

	// Use this for initialization
	void Awake () 
    {
            if(null != _trailRoot && !TorchQualitySetting.Instance.IsHighQuality())
            {
                _trailRoot.gameObject.SetActiveRecursively(false);
            }
	}
    public void SetUITarget(Transform uiCtrl, float duration, float delay)
    {
        StartCoroutine(UpdateTrail(uiCtrl, duration, delay));
    }

    IEnumerator UpdateTrail(Transform targetCtrl, float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        float accumTime = 0.0f;

        float lookAtDist = 0f;
        Vector3 screenPos = Vector3.zero;

        Vector3 targetPos = Vector3.zero;
        Vector3 currPos = Vector3.zero;

        Vector3 intialPos = transform.position;

        IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
        if(null != camController)
        {
            // Without the camera controller the distance stays 0, so the target point is the ray's
            // own origin.
            lookAtDist = camController._distance;
        }

        // The target is worked out again every frame, so it follows the UI element even when the
        // camera moves. The UI camera gives the element's screen spot, and the main camera casts
        // that spot back into the world.
        while (accumTime <= duration)
        {
            // transform screen pos to world pos
            screenPos = UIManager.instance.uiCameras[0].camera.WorldToScreenPoint(targetCtrl.position);
            Ray ray = Camera.main.ScreenPointToRay(screenPos);
            targetPos = ray.GetPoint(lookAtDist);

            // Clamping keeps the ease at its end value on the last step; at half the duration the
            // ratio is 0.5.
            float ratio = Mathf.Min(1.0f, accumTime / duration);
            currPos.x = TorchEaseFunctions.easeInCubic(intialPos.x, targetPos.x, ratio);
            currPos.y = TorchEaseFunctions.easeInCubic(intialPos.y, targetPos.y, ratio);
            currPos.z = TorchEaseFunctions.easeInCubic(intialPos.z, targetPos.z, ratio);
            transform.position = currPos;
            
            yield return null;

            accumTime += Time.deltaTime;
        }

        if(JDConfig.Instance.IsPVP_JuggernautMode())
        {
            DeathMatchHUD.Instance.OnFinishMyScoreGainEffect();
        }
        else
        {
            TimeAttackContext.Instance.OnFinishTimeGainEffect();
        }

        Destroy(transform.gameObject, 0.0f);
    }

}
