/*
 * Drives a recruit NPC conversation. Entering moves the camera to look at the NPC, opens the
 * recruit dialog and a description panel on the UI stack, sets each of three recruit buttons from
 * whether the matching item is owned, and plays the NPC's interact clip. hideUI undoes this: it
 * closes stacked dialogs newest first, restores the camera and the player's weapon and set-item
 * effects, and takes the panel off the UI stack. hideUI runs on leaving, on activation, on
 * deactivation and at the start of entering. _isNpcInteracting makes clicks a no-op while the
 * enter sequence plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PridaRix;

public class NPCController : VillageNPCBase
{
	public Transform _npcMesh;
	public AnimationClip _npcInteractClip;
	public AnimationClip _npcIdleAfterInteractClip;
	public AnimationClip _npcLeaveClip;
	public AnimationClip _npcIdleClip;

	public DialogBackgroundHelper _recruitContent;
	public UIScrollList _recruitContentList;
	public TileButtonHandler _recruitDHButton;
	public TileButtonHandler _recruitSHButton;
	public TileButtonHandler _recruitSAButton;
	public GameObject _recruitDescPanel;
	public SpriteText _rdName;
	public SpriteText _rdDesc;

	private bool _isNpcInteracting = false;

	public float _lookAtDist = 6.0f;
	public float _lookUpAngle = 75.0f;
	public float _lookAtDuration = 0.5f;
	public float _lookAtFOV = 45.0f;

	/// <summary>
	/// Dialogs open over the recruit content, walked from last to first both when they are closed
	/// and when clicks are tested.
	/// </summary>
	private LinkedList<DialogBackground> _dbStack = new LinkedList<DialogBackground>();

	void Awake()
	{
		_recruitContent.gameObject.SetActive(false);
		_recruitDescPanel.SetActive(false);
	}

	public override void MakeEnter()
	{
		if( _state != State.STATE_ENTERED )
		{
			_state = State.STATE_ENTERING;
			StartCoroutine(processMakeEntered());
		}
	}

	private void hideUI(bool playLeaveAnim)
	{
		if( playLeaveAnim )
		{
			// The leave clip stops every other clip, and idle is queued to follow it.
			_npcMesh.GetComponent<Animation>().CrossFade(_npcLeaveClip.name, 0.1f, PlayMode.StopAll);
			_npcMesh.GetComponent<Animation>().CrossFadeQueued(_npcIdleClip.name, 0.1f);
		}

		for(LinkedListNode<DialogBackground> it = _dbStack.Last ; it != null ; it = it.Previous)
		{
			// Closes dialogs newest first, in the reverse of the order they were added to the
			// list.
			DialogBackground.DEFAULT_CALLBACK(it.Value);
		}
		_dbStack.Clear();
		_recruitContent.Hide();
		
		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		if( null != camController )
		{
			camController.StopCamMode_LookAt(true);
		}

		TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
		if( (localPCController != null) )
		{
			localPCController.ShowWeaponElementalEffect(true);
			localPCController.ApplyLegendSetItemEffect(true);
		}

		_recruitDescPanel.SetActive(false);

		UIStackManager uim = UIStackManager.Instance;
		if( uim != null )
		{
			uim.RemoveByObject(_recruitDescPanel);
		}

		_isNpcInteracting = false;
	}

	/// <summary>
	/// True when hitObj is the object of any box collider on the dialog or on its children; a null
	/// dialog gives false.
	/// </summary>
	private static bool checkDBClick(GameObject hitObj, DialogBackground db)
	{
		if( db != null )
		{
			BoxCollider[] bcs = db.GetComponents<BoxCollider>();
			foreach( BoxCollider bc in bcs )
			{
				if( hitObj == bc.gameObject )
				{
					return true;
				}
			}

			bcs = db.GetComponentsInChildren<BoxCollider>();
			foreach( BoxCollider bc in bcs )
			{
				if( hitObj == bc.gameObject )
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returning true keeps the UI open. A click during the enter sequence, or a click on a stacked
	/// dialog or the recruit content, is consumed; any other click hides the UI, playing the leave
	/// clip only if the state is entered.
	/// </summary>
	public override bool OnUIClick(GameObject hitObj)
	{
		bool forLeave = false;
		if( _isNpcInteracting )		// to prevent double click.
		{
			return true;
		}
		else if( _state == State.STATE_ENTERED )
		{
			for(LinkedListNode<DialogBackground> it = _dbStack.Last ; it != null ; it = it.Previous)
			{
				if( checkDBClick(hitObj, it.Value) )
				{
					return true;
				}
			}
			if( checkDBClick(hitObj, _recruitContent.DB) )
			{
				return true;
			}
			forLeave = true;
		}
		hideUI(forLeave);
		return false;
	}

	public override void MakeActive()
	{
		// The leave clip plays only if the NPC was actually entered.
		hideUI(_state == State.STATE_ENTERED);
		base.MakeActive();
	}

	public override void MakeInactive()
	{
		hideUI(_state == State.STATE_ENTERED);
		_state = State.STATE_INACTIVE;
	}

	private IEnumerator processMakeEntered()
	{
		Camera.main.fieldOfView = _lookAtFOV;
		// Clears anything left from an earlier visit; because it resets _isNpcInteracting, the
		// flag has to be set again afterwards.
		hideUI(false);
		_isNpcInteracting = true;

		TorchStringTable tt = TorchStringTable.Instance;

		IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
		TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
		if( (localPCController != null) )
		{
			localPCController.ShowWeaponElementalEffect(false);
			localPCController.ApplyLegendSetItemEffect(false);
		}
		if( null != camController )
		{
			camController.ChangeCamMode_LookAt(transform, _lookAtDist, _lookUpAngle, _lookAtDuration, 
											true,
											true, 5);

			// The state becomes entered only after the camera move finishes, or right away when
			// there is no camera controller.
			yield return new WaitForSeconds(_lookAtDuration);
		}

		_state = State.STATE_ENTERED;

		UIStackManager uim = UIStackManager.Instance;
		if( uim != null )
		{
			// The panel's hash code string is its stack tag, so the panel is added once and
			// brought to the front on later visits.
			string hash = _recruitDescPanel.GetHashCode().ToString();
			if( uim.ObjectByTag(hash) == null )
			{
				uim.AddNearest(hash, _recruitDescPanel);
			}
			else
			{
				uim.MakeNearest(_recruitDescPanel);
			}

			_rdName.Text = tt.GetString("Hero_Recruit_NPC");
			_rdDesc.Text = tt.GetString("Hero_Recruit_NPC_desc");
		}

		// Closing the recruit content hides it and passes this NPC to the controller's TriggerNPC.
		_recruitContent.Show(delegate(DialogBackground db) { _recruitContent.Hide(); RalraTialageController.TriggerNPC(this); }, false);

		// A button reads Char_Recruit and stays enabled only while its item count is zero; any
		// owned count shows Hero_Recruit_done and disables it.
		bool dhLocked = JDGameData.GetItemCount(5100000) == 0;
		_recruitDHButton.Text = tt.GetString( (dhLocked ? "Char_Recruit" : "Hero_Recruit_done") );
		UIUtility.SetButtonEnabled(_recruitDHButton, dhLocked);

		bool shLocked = JDGameData.GetItemCount(5100001) == 0;
		_recruitSHButton.Text = tt.GetString( (shLocked ? "Char_Recruit" : "Hero_Recruit_done") );
		UIUtility.SetButtonEnabled(_recruitSHButton, shLocked);

		bool saLocked = JDGameData.GetItemCount(5100002) == 0;
		_recruitSAButton.Text = tt.GetString( (saLocked ? "Char_Recruit" : "Hero_Recruit_done") );
		UIUtility.SetButtonEnabled(_recruitSAButton, saLocked);
		
		_recruitDescPanel.SetActive(true);
		// Runs after the button texts change and the panel is shown, so the list lays out the
		// updated items.
		_recruitContentList.RepositionItems();

		if( (null != _npcMesh) && (null != _npcInteractClip) )
		{
			// ClampForever holds the last frame until the idle clip takes over.
			_npcMesh.GetComponent<Animation>()[_npcInteractClip.name].wrapMode = WrapMode.ClampForever;
			_npcMesh.GetComponent<Animation>().CrossFade(_npcInteractClip.name, 0.1f, PlayMode.StopAll);
			
			yield return new WaitForSeconds(_npcInteractClip.length);

			// If hideUI ran during the wait, the flag is already false and the after-interact idle
			// is skipped.
			if( (null != _npcIdleAfterInteractClip) && _isNpcInteracting )
			{
				_npcMesh.GetComponent<Animation>()[_npcIdleAfterInteractClip.name].wrapMode = WrapMode.Loop;
				_npcMesh.GetComponent<Animation>().CrossFade(_npcIdleAfterInteractClip.name, 0.1f);
			}
			_isNpcInteracting = false;
		}
	}

	private void onRecruitSA()
	{
		// Disabling the button before opening the character scene stops a second press from
		// opening it again.
		if( !_recruitSAButton.controlIsEnabled )
		{
			return;
		}

		bool saLocked = JDGameData.GetItemCount(5100002) == 0;
		if( saLocked )
		{
			UIUtility.SetButtonEnabled(_recruitSAButton, false);
			SceneManager.Instance.OpenCharScene(TorchItemDef.CharClass.Savage);
		}
	}
}
