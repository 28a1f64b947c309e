/*
 * Each frame, places the camera on a fixed spherical offset from a target, aims it at a point
 * above the target, and optionally keeps a background in front of the camera.
 */
using UnityEngine;

public class RenderTextureCameraController : MonoBehaviour
{
    private Transform _target;
	public Transform _bg;
    public float _sphericalFrontAngle = 45;
    public float _sphericalUpAngle = 45;
    public Vector3 _cameraFocusOffset = Vector3.up;
    public float _distance = 8;
	public float _bgDist = 10;

    public void SetTarget(Transform target)
    {
        _target = target;
    }

    void LateUpdate()
    {
        if (null == _target)
        {
            return;
        }

        // With both angles at 45, up becomes about (0.5, 0.71, 0.5), so at distance 8 the camera
        // sits about (4, 5.66, 4) from the focus point.
        var rot = Quaternion.Euler(0, _sphericalFrontAngle, 0) * Quaternion.Euler(_sphericalUpAngle, 0, 0);
        var rotatedVec = rot * Vector3.up;
        var targetPos = _target.position;
        this.transform.position = targetPos + _cameraFocusOffset + _distance * rotatedVec;
        this.transform.LookAt(targetPos + _cameraFocusOffset);
		
		if(null != _bg)
		{
			// With the defaults, 10 exceeds 8, so the background lies just past the focus point
			// and faces the same way as the camera.
			_bg.position = this.transform.position + this.transform.forward * _bgDist;
			_bg.rotation = this.transform.rotation;
		}
    }
}
