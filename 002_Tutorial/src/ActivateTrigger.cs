using UnityEngine;

/// <summary>
/// A trigger of the level (a way point, a generator) that fires when the local PC walks into it,
/// or when the server names it (Network's TriggerNoti).
/// </summary>
public class ActivateTrigger : TorchTrigger
{
	void OnTriggerEnter(Collider other)
	{
		if (!TriggerEnable())
			return;

		if (!_localOnlyTrigger && JDConfig.Instance.IsServerControl())
			return;

		if (null == other.GetComponent<TorchPCLocalController>())
			return;

		_triggered = true;
		triggerActions();
	}
}
