/*
 * Announces the current tower level with a blue title message when triggered, then restarts the
 * time-attack timer with the two inspector-set limits; Start caches the first UI camera's
 * UIRootController in a static field shared by every instance.
 */
using UnityEngine;

public class TowerLevelStartNotifier : MonoBehaviour 
{
	/// <summary>
	/// Both limits go unchanged to StartTimeAttack on every trigger; the defaults are 120 total and
	/// 60 at start.
	/// </summary>
	public int _totalTimeLimit = 120;
	public int _timeLimitAtStart = 60;
	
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
		// The localized string is a format pattern whose first placeholder receives
		// TimeAttackContext's TowerLevel.
		string message = string.Format(TorchStringTable.Instance.GetString("tower_level_start_a", true), 
			TimeAttackContext.Instance.TowerLevel);
	    TorchTitleMessage.Instance.QueueMessage(message, TorchTitleMessage.BackColor.e_Blue, 2.0f);

	    TimeAttackContext.Instance.StopTimer( false );
	    TimeAttackContext.Instance.StartTimeAttack( _totalTimeLimit, _timeLimitAtStart );
	}
}
