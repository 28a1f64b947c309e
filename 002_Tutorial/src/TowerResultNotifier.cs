/*
 * Stops the time-attack timer when triggered and, unless the local PC is flagged dead-reserved,
 * waits one second and then places the tower result menu under the first UI camera at zero local
 * position and rotation. The menu prefab is loaded from Resources once and shared through a static
 * field.
 */
using UnityEngine;
using System.Collections;

public class TowerResultNotifier : MonoBehaviour 
{
	private static GameObject _uiResultMenuPrefab = null;
	void Start() 
	{
		if( null == _uiResultMenuPrefab )
		{
			_uiResultMenuPrefab = Resources.Load( "UI_TowerResultMenu" ) as GameObject;
		}

	}

	public void OnTriggered( object triggerObject )
	{
		TimeAttackContext.Instance.StopTimer(false);

		TorchPCLocalController pc = ((Component)ObjectManager.Instance.GetLocalPC()).GetComponent<TorchPCLocalController>();
		if( null != pc && pc.IsDeadReserved() )
		{
			return;
		}

		// The coroutine is started by its name string, so renaming Process_PopupResult would stop
		// the popup from appearing without any compile error.
		StartCoroutine( "Process_PopupResult");
	}

	System.Collections.IEnumerator Process_PopupResult()
	{
		yield return new WaitForSeconds( 1.0f );

		GameObject resultMenu = GameObject.Instantiate( _uiResultMenuPrefab ) as GameObject;
		resultMenu.transform.parent = UIManager.instance.uiCameras[ 0 ].camera.transform;
		resultMenu.transform.localPosition = Vector3.zero;
		resultMenu.transform.localRotation = Quaternion.identity;
	}
}
