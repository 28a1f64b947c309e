/*
 * Deactivates this object once its horizontal distance to the local player exceeds _activateRange,
 * comparing squared lengths; nothing here reactivates it.
 */
using UnityEngine;

public class RangeBasedActivator : MonoBehaviour
{
	public float _activateRange = 15f;
	private Vector3 _distToPC = Vector3.zero;
	
	// Update is called once per frame
	void LateUpdate()
	{
		Transform pcTransform = ObjectManager.Instance.GetLocalPC();
		if (null != pcTransform)
		{
			_distToPC = transform.position - pcTransform.position;
			_distToPC.y = 0;
			if (_distToPC.sqrMagnitude > _activateRange * _activateRange)
			{
				transform.gameObject.SetActive(false);
			}
		}
	}
}
