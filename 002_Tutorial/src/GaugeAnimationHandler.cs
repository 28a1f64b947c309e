/*
 * Fills a sprite by truncating its right edge: a fraction advances by a fixed step each frame from
 * _startPer until it reaches _endPer. With _autoStart, each OnEnable restarts the fill.
 */
using UnityEngine;

public class GaugeAnimationHandler : MonoBehaviour {
	public float _incRatePerFrame = 0.05f;
	public float _startPer;
	public float _endPer = 1f;
	public bool _autoStart;

	private SpriteRoot _sprite;
	private float _currentPer;
	private bool _active;
	
	void Start () {
		_sprite = gameObject.GetComponent<SpriteRoot>();
		_currentPer = _startPer;
		_sprite.TruncateRight(_currentPer);	
	}
	void OnEnable()
	{
		if(_autoStart)
		{
			_active = true;
			_currentPer = _startPer;
		}
	}
	public void SetActive(bool active)
	{
		_active = active;
	}
	
	// Update is called once per frame
	void Update () {
		if(!_active)
		{
			return;
		}
		
		if(_currentPer >= _endPer)
		{
			return;
		}
		
		_currentPer += _incRatePerFrame;
		// The step is per frame, so fill speed follows the frame rate. The % 1.01 keeps the value
		// below 1.01; for example, 1.02 becomes about 0.01.
		_sprite.TruncateRight(_currentPer%1.01f);
	}
}
