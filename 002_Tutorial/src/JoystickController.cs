/*
 * Holds the on-screen joystick graphic and decides whether a screen touch should drive it. Awake
 * caches half the sprite sizes of the base image and the optional direction image, Start hides
 * both, and SetActive later shows or hides them together. IsJoystickInputAvailable accepts only
 * touches inside a screen region given as fractions of the screen size.
 */
using UnityEngine;


public class JoystickController : MonoBehaviour 
{
	public	Transform				_joystickDir;
	public	Vector2					_normalizedInputArea = Vector2.one;

	private Vector2					_joystickImageSize = Vector2.zero;
	private Vector2					_joystickDirImageSize = Vector2.zero;

	private Vector2					_inputPos = Vector2.zero;

	void Awake ()
	{
		SimpleSprite joystickImg = GetComponent<SimpleSprite>();
		// Stores half extents, so a 200x200 sprite yields (100, 100).
		_joystickImageSize.x = 0.5f * joystickImg.width;
		_joystickImageSize.y = 0.5f * joystickImg.height;

		if( null != _joystickDir ) {
			joystickImg = _joystickDir.GetComponent<SimpleSprite>();
			_joystickDirImageSize.x = 0.5f * joystickImg.width;
			_joystickDirImageSize.y = 0.5f * joystickImg.height;
		}
	}

	// Use this for initialization
	void Start () 
	{
		renderer.enabled = false;

		if( null != _joystickDir )
			_joystickDir.renderer.enabled = false;
	}

	public bool IsJoystickInputAvailable(float inputPosX, float inputPosY)
	{
		if (TorchLoadingManager.Instance.IsShow()) {
			return false;
		}

		float nomalizedX = inputPosX / Screen.width;
		float nomalizedY = inputPosY / Screen.height;

		// Coordinates are compared as fractions from the bottom-left. With an area of (0.5, 0.5)
		// on a 1920x1080 screen, a touch at (800, 400) gives 0.42 and 0.37 and passes.
		if( nomalizedX < _normalizedInputArea.x	&& 
			nomalizedY < _normalizedInputArea.y	) {

			// Outside the tutorial and while in game, the UI raycast is skipped and the touch is
			// accepted.
			if( TutorialManager.Instance.IsRunning()==false &&
				JDConfig.Instance.IsInGame()==true ) {
				return true;
			}

			_inputPos.x = inputPosX;
			_inputPos.y = inputPosY;

			Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay(_inputPos);

			// A hit on the UI layer means the touch landed on UI, so the joystick ignores it.
			if( Physics.Raycast(ray, Mathf.Infinity, TorchCharacterController.uiLayerMask) ) {

				return false;
			}
			
			return true;
		}

		return false;
	}

	public Vector2 GetJoystickSize()
	{
		return _joystickImageSize;
	}

	public Vector2 GetJoystickDirSize()
	{
		return _joystickDirImageSize;
	}

	public void	SetActive(bool bActive)
	{
		if( renderer.enabled == bActive )
			return;

		renderer.enabled = bActive;

		if( null != _joystickDir ) {
			_joystickDir.renderer.enabled = bActive;
			// Each show or hide recentres the direction image.
			_joystickDir.localPosition = new Vector3(0, 0, 1);
		}
	}
}
