using UnityEngine;

/// <summary>
/// A trigger area that fires when the local player walks into it (the way-points the map
/// indicator follows); the server can also set it off (Network's trigger notice).
/// </summary>
public class ActivateTrigger : TorchTrigger
{
	void OnTriggerEnter(Collider other)
	{
		if (other.transform != ObjectManager.Instance.GetLocalPC())
			return;

		ForcelySetTriggered();
	}
}
