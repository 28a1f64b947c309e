/*
 * Plays a list of conversation lines from a mob dialog context on the UI camera. The portrait and
 * title switch between the local player and the mob. Init quits by destroying itself if the local
 * character is under auto control. Otherwise it resets input, shows the first line and pauses the
 * campaign in single normal mode. A background touch made after _delay seconds advances the line.
 * Past the last line the dialog restores time scale, stops the camera look-at and destroys itself.
 */
using UnityEngine;
using PridaRix;

using obritia.Common;

public class MobConversationController : MonoBehaviour
{
	public SpriteText _title;
	public SpriteText _desc;
	public UIButton _thumbnail;
	public float _delay;
	public Material _matMobPortrait;
	public Texture2D[] _texPC;
	
	private int _currIndex;
	private System.DateTime _switchTime;
	private TorchMobSpawner.MobDialogContext _dialogContext;
	private TorchPCLocalController _localPCController;
	
	public void Init(TorchMobSpawner.MobDialogContext dialogCtx)
	{
		var camUI = UIManager.instance.uiCameras[0].camera;
		transform.parent = camUI.transform;
		transform.localRotation = Quaternion.identity;
		transform.localPosition = new Vector3(0f, 0f, 5f);
		
		// Text width is 1024 minus the thumbnail width plus 150: a 200-wide thumbnail leaves 674.
		_desc.maxWidth = 1024f - (_thumbnail.width + 150);
		
		_localPCController = ObjectManager.Instance.GetLocalPCController();
		if(null != _localPCController)
		{
			if(_localPCController.IsAutoControl())
			{
				DestroyObject(transform.gameObject);
				StopCamLookAt();
				return;
			}
			else
			{
				_localPCController.ResetJoystickState();
				_localPCController.ResetSkillBtnState();
			}
		}
		
		_dialogContext = dialogCtx;	
		displayConversation(0);
		
		if(JDConfig.Instance.IsSingleNormal())
		{
			CampaignManager.Instance.PauseGame();
		}
	}
	
	void OnDestroy()
	{
		if(null != _localPCController)
		{
			_localPCController.ResetJoystickState();
			_localPCController.ResetSkillBtnState();
		}
		
		// Resumes only a game that is actually paused, mirroring the pause in Init.
		if(JDConfig.Instance.IsSingleNormal() && CampaignManager.Instance.IsPauseGame)
		{
			CampaignManager.Instance.ResumeGame();
		}
	}
	
	void displayConversation(int index)
	{
		var conversations = _dialogContext._conversations;
		
		// A per-class list replaces the default when its class matches the local character; the
		// first match wins.
		if( null != _localPCController && null != _dialogContext._perclassConversations)
		{
			foreach(var convPerClass in _dialogContext._perclassConversations)
			{
				if(convPerClass._class == _localPCController.GetObjectType())
				{
					conversations = convPerClass._conversations;
					break;
				}
			}
		}
		
		// An index past either end closes the dialog, so advancing past the last line is how it
		// ends.
		if(index < 0 || index >= conversations.Length)
		{
			if(!_dialogContext._doNotPause)
			{
				Time.timeScale = 1f;
			}
			StopCamLookAt();
			DestroyObject(transform.gameObject);
			return;
		}		
		
		_currIndex = index;
		// Wall-clock time keeps advancing while Time.timeScale is 0, which the touch delay check
		// relies on.
		_switchTime = System.DateTime.Now;		

		var conv = conversations[_currIndex];
		_desc.Text = TorchStringTable.Instance.GetString(conv._say);
		
		if(conv._isPCSaying)
		{
			//PC의 사진으로!
			var pc = ObjectManager.Instance.GetLocalPCController();
			// The portrait texture is picked by race; a race not listed leaves the previous
			// texture in place.
			switch(pc.GetObjectType())
			{
			case TorchRaceContext.eRaceID.e_Warrior:
				_matMobPortrait.mainTexture = _texPC[0];
				break;
			case TorchRaceContext.eRaceID.e_Kunoichi:
				_matMobPortrait.mainTexture = _texPC[1];
				break;
			case TorchRaceContext.eRaceID.e_DevilHunter:
				_matMobPortrait.mainTexture = _texPC[2];
				break;
			case TorchRaceContext.eRaceID.e_Shaman:
				_matMobPortrait.mainTexture = _texPC[3];
				break;
			case TorchRaceContext.eRaceID.e_Savage:
				_matMobPortrait.mainTexture = _texPC[4];
				break;
			}
			_title.Text = PridaRix.JDGameData.Name;
		}
		else
		{
			//mob의 사진으로..
			_matMobPortrait.mainTexture = _dialogContext._mobPortrait;
			_title.Text = TorchStringTable.Instance.GetString(conv._title, false);
		}
		
		if(!_dialogContext._doNotPause)
		{
			Time.timeScale = 0f;
		}
	}

	private static void StopCamLookAt()
	{
		var camCont = Camera.main.GetComponent<IsometricCameraController>();
		if(null != camCont)
		{
			camCont.StopCamMode_LookAt();
		}
	}
	
	void OnBackgroundTouch()
	{
		// Touches within _delay seconds of the last switch are ignored; with _delay 1.5 that is
		// 1500 ms.
		if( (System.DateTime.Now - _switchTime).TotalMilliseconds < _delay*1000f)
		{
			//showing
			return;
		}
		
		displayConversation(_currIndex+1);
	}
}
