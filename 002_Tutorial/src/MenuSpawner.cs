/*
 * When triggered, unless play is stopped, it pushes the local player character back by 1.5.
 */
using UnityEngine;

public class MenuSpawner : MonoBehaviour
{
	public string	_menuName;
	
	public void OnTriggered( object triggerObject )
	{
		if( JDConfig.Instance.IsStopPlaying )
			return;

		Transform pc = ObjectManager.Instance.GetLocalPC();
		TorchPCLocalController pcCtrler = pc.GetComponent<TorchPCLocalController>();

		pcCtrler.StepBack(1.5f);
	}
}
