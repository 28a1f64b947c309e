/*
 * Shows a red title message with the localized "tower_boss_spawn" string whenever OnTriggered is
 * called; Start only caches the first UI camera's UIRootController in a static field shared by
 * every instance.
 */
using UnityEngine;

public class TowerBossSpawnNotifier : MonoBehaviour 
{
	protected static UIRootController _uiController = null;
	
	void Start() 
	{
		if(null == UIManager.instance) return;
		
		if(null == _uiController)
		{
			Camera cam = UIManager.instance.uiCameras[ 0 ].camera;
			if(null == cam) return;
			
			_uiController = cam.GetComponent<UIRootController>();
		}
	}
	
	public void OnTriggered( object triggerObject )
	{
	    string message = TorchStringTable.Instance.GetString("tower_boss_spawn", true);

	    TorchTitleMessage.Instance.QueueMessage(message, TorchTitleMessage.BackColor.e_Red, 1.0f);
	}
}
