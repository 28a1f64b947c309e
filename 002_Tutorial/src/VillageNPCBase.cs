/*
 * Holds the shared state and request flag for village NPCs, while subclasses supply entering, UI
 * click handling and deactivation.
 */
using UnityEngine;

/// <summary>
/// Base for village NPCs. Entering the trigger activates the NPC and hands it to
/// RalraTialageController.
/// </summary>
public abstract class VillageNPCBase : MonoBehaviour
{
	public enum State
	{
		STATE_INACTIVE,
		STATE_ACTIVE,
		STATE_ENTERING,
		STATE_ENTERED,
		STATE_EXITING,		
	};

	public string	EnterTextKey;
	
	public float		_minSqrMagnitude	= 25f;
	/// <summary>
	/// Set by subclasses while a server request runs; triggers are ignored while it is set.
	/// </summary>
	protected bool		_inTransaction		= false;
	
	protected State		_state = State.STATE_INACTIVE;
	
	public State Status
	{
		get { return _state; }
	}
	
	/// <summary>
	/// Subscribes only if a TriggerDetector is on the same object; without one, HandleTrigger is
	/// never called.
	/// </summary>
	private void Start()
	{
		TriggerDetector detector = transform.GetComponent<TriggerDetector>();

		if(detector != null)
		{
			detector.EvtCollisionTrigger += HandleTrigger;
		}
	}
	
	protected virtual void HandleTrigger(Collider other)
	{
		TorchPCLocalController pcController = ObjectManager.Instance.GetLocalPCController();
		// Only the local player's collider counts, and nothing happens while playing is stopped.
		if(pcController == null
		|| _inTransaction
		|| !other.transform.Equals(pcController.transform)
		|| JDConfig.Instance.IsStopPlaying)
			return;
	
		MakeActive();
		RalraTialageController.TriggerNPC(this);
	}
	
	public virtual void MakeActive()
	{
		_state = State.STATE_ACTIVE;
	}
	public abstract void MakeEnter();
	public abstract bool OnUIClick(GameObject hitObject);
	public abstract void MakeInactive();
}
