using UnityEngine;

public class ParticleAlphaFader : ReusableBehaviour
{
	public float _initialDelay = 0f;
	
	public float _fadeSpeed = 0.1f;
    
	public float _beginAlpha = 0.5f;
	
	public bool _isTintColor = true;
	
	private float _alpha;
	
	private float _accumTime = 0f;

	private Color _color;
	 
	private string _colorParameterName;
	
	/// <summary>
	/// Runs again on Recycle so a pooled instance restarts at _beginAlpha with a cleared timer.
	/// </summary>
	private void Init()
	{
		_accumTime = 0f;
		_colorParameterName = _isTintColor ? "_TintColor" : "_Color";
		
		_color = this.GetComponent<Renderer>().material.GetColor(_colorParameterName);
		// A negative _beginAlpha is clamped to 0 for display, but _alpha keeps the raw value.
		_color.a = Mathf.Max(0, _beginAlpha);
		_alpha = _beginAlpha;
		
		this.GetComponent<Renderer>().material.SetColor(_colorParameterName, _color);
	}

	// Use this for initialization
	void Start()
	{
		Init();
	}
	
	// Update is called once per frame
	void Update()
	{
		// if the particle has been shown (since the actual start), start to fade the particle
		_accumTime += Time.deltaTime;
		if (_accumTime >= _initialDelay)
		{
			// Fades linearly; at 0.1 per second, 0.5 alpha reaches zero 5 s after the delay.
			_alpha -= Time.deltaTime * _fadeSpeed;
			_color.a = Mathf.Max(0, _alpha);
			this.GetComponent<Renderer>().material.SetColor(_colorParameterName, _color);
		}
	}
	
	public override void Recycle()
	{
		base.Recycle();
		Init();
	}
}
