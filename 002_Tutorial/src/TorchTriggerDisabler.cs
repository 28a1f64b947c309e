/*
 * When an OnTriggered broadcast arrives, deactivates every GameObject in _target; does nothing
 * when the array is unassigned.
 */
using UnityEngine;

// 트리거된 오브젝트가 많을 경우, action exhaust에 대한 가비지 생성 피하기 위해 
// 다른 OnTriggered 메시지 생성기 이용하는 법 
public class TorchTriggerDisabler : MonoBehaviour
{
	public Transform[] _target;
	
	public void OnTriggered( object triggerObject )
	{
		if( null == _target )
			return;
		
		foreach( Transform each in _target )
			each.gameObject.SetActive( false );
	}
}
