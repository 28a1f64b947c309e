/*
 * Fires _expireTime seconds after its predecessor trigger fires, and can show the remaining time
 * in the shared UI timer label. Time accumulates only on frames where the predecessor has fired,
 * and expiry stays set once reached.
 */
using UnityEngine;

public class TorchTimeTrigger : TorchTrigger {
	public float _expireTime;
	public bool _showTimer = false;
	
	float _elapsed = 0;
	SpriteText _btnTimer = null;
	TorchPCLocalController _pcController = null;
	bool _expired = false;
	
	protected static UIRootController _uiController = null;
	void Start()
	{
		if( null == UIManager.instance )
		{
			return;
		}

		if( null == _uiController )
		{
			Camera uiCamera = UIManager.instance.uiCameras[0].camera;
			if( null == uiCamera )
			{
				return;
			}
			_uiController = uiCamera.GetComponent<UIRootController>();
		}
		
		if( null == _pcController )
		{
			Transform pcObjTr = ObjectManager.Instance.GetLocalPC();
			_pcController = pcObjTr.GetComponent<TorchPCLocalController>();
		}
	}
	
	void OnDisable() {
		// Hides and clears the shared label, which is only fetched after the trigger has shown it
		// once.
		if( _showTimer && _btnTimer ) {
			_btnTimer.gameObject.SetActive( false );
			_btnTimer.Text = string.Empty;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if( !isPrevTriggered() ) {
			return;
		}
		
		if( _showTimer ) {
			if( null == _btnTimer ) {
				_btnTimer = _uiController._btnTimer;
			}
			
			_btnTimer.gameObject.SetActive( true );
			float remainSecond = _expireTime - _elapsed;
			if( remainSecond < 0 ) {
				remainSecond = 0;
			}
	         
	         
			// Splits the remaining time into minutes and whole seconds, e.g. 125.4 seconds passes
			// 2 and 5 to the min_sec format string.
			string timerText = string.Format( TorchStringTable.Instance.GetString( "min_sec" , true ), (int)(remainSecond/60), (int)(remainSecond%60) );
			
			_btnTimer.Text = TorchStringTable.Instance.GetString( "remain_time", true ) + " " + timerText;
		}
		
		if( isExpired() ) {
			// Expiry sets _triggered only when this trigger decides locally; triggerActions still
			// runs every frame but broadcasts just once.
			if( _localOnlyTrigger || !JDConfig.Instance.IsServerControl() )
			{
				_triggered = true;
			}
		}
		
		triggerActions();
	}
	
	bool isExpired() {
		if( _expired ) {
			return true;
		}
		
		_elapsed += Time.deltaTime;
		if( _elapsed >= _expireTime ) {
			_expired = true;
			
			return true;
		}
		
		return false;
	}
}
