/*
 * Fires once the watched character's HP drops below 0.01, after any predecessor trigger has fired,
 * using the controller on the same object when none is assigned.
 */
using UnityEngine;

public class TorchDeadTrigger : TorchTrigger {
	public TorchCharacterController _char;
	
	void Awake() {
		if( null == _char ) {
			_char = gameObject.GetComponent<TorchCharacterController>();
		}
	}
	
	// Update is called once per frame
	void Update() {
		if( !isPrevTriggered() ) {
			return;
		}
		
		if( _localOnlyTrigger || !JDConfig.Instance.IsServerControl() )
		{
			if( null == _char ) {
				return;
			}
			
			if( _char._currHP < 0.01f )  {
				_triggered = true;
			}
		}
		
		triggerActions();
	}
}
