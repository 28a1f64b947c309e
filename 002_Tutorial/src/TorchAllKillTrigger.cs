/*
 * Fires its trigger once no living mob remains, then notifies the local PC and opens or closes the
 * configured gates. It runs only after its predecessor trigger has fired and polls the
 * ObjectManager table every _checkTime seconds. Because triggerActions returns true only once, the
 * gate work happens a single time.
 */
using UnityEngine;
using System.Collections;

using obritia.Game;
using obritia.Common;

/// <summary>
///  모든 몹을 잡았을 때 이벤트 
/// </summary>
public class TorchAllKillTrigger : TorchTrigger {
	[System.Serializable]
	public class GateControlContext
	{
		public Transform _gate;
		public bool _openGate = false;
		public bool _processWhenApproached = true;
	}
	
	public GateControlContext[] _gateContexts = null;
	
	float _elapsed = 0;
	bool _expired = false;
	public float _checkTime = 0.5f;
	
	void Update() {
		// Unlike the other triggers here, this one never runs without a predecessor trigger
		// assigned.
		if( null == _checkPrevTrigger || !isPrevTriggered() ) {
			return;
		}
		
		_elapsed += Time.deltaTime;
		if( _elapsed >= _checkTime )
		{
			_elapsed = 0;
			// Mobs are counted only when this trigger decides locally; otherwise _triggered must
			// be set by other code, such as ForcelySetTriggered.
			if( _localOnlyTrigger || !JDConfig.Instance.IsServerControl() )
			{
				
				int aliveMobCount = 0;
				// Counts only entries whose TorchMobAIController is not dead and ignores other
				// objects, so a table with no mobs counts as zero and fires the trigger.
				foreach( DictionaryEntry DE in ObjectManager.Instance.GetObjectTable() )
				{
					Transform obj = DE.Value as Transform;
					if( null == obj ) 
						continue;
					
					TorchMobAIController aiController = obj.GetComponent<TorchMobAIController>();
					
					if( null != aiController && aiController.GetCharState() != TorchCharacterController.eCharState.e_Dead )
					{
						++aliveMobCount;
					}
				}
				
				if( 0 == aliveMobCount )
				{
					_triggered = true;
				}
			}
		}
		
		if( triggerActions() )
		{
			
			TorchPCLocalController pc = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
			if( null != pc && null != _targeObj )
			{
				pc.OnNotifyAllKill( _targeObj.transform, false );
			}
			
			if( null == _gateContexts )
				return;
			
			foreach( GateControlContext gateContext in _gateContexts )
			{
				if( null == gateContext._gate )
					continue;
			
				GateBehaviour gateBehaviour = gateContext._gate.GetComponent<GateBehaviour>();
				if( null == gateBehaviour )
					continue;
				
				if( gateContext._openGate )
				{
					if( gateContext._processWhenApproached )
					{
						// The numeric argument is 4 when opening and 2.5 when closing below.
						gateBehaviour.Process_WhenApproached( pc.transform, 4, true, null );
					}
					else
					{
						gateBehaviour.Open( null );
					}
				}
				else
				{
					if( gateContext._processWhenApproached )
					{
						gateBehaviour.Process_WhenApproached( pc.transform, 2.5f, false, null );
					}
					else
					{
						gateBehaviour.Close();
					}
				}
			}
		}
	}
}
