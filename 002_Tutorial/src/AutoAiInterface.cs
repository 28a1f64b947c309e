using UnityEngine;

/// <summary>
/// The character that AutoAIController drives (the local PC when it plays by itself).
/// </summary>
public interface AutoAiInterface
{
	bool IsDeadReserved();
	TorchCharacterController.TeamID GetTeamID();
	Transform transform { get; }
}
