/*
 * Gives the mover read access to the character's state (running, idle, attack, ring-out,
 * ownership) and move tuning, and lets it reset attacks, place the character, start its run
 * animation and write back its target, previous position and stuck flag.
 */
using UnityEngine;

/// <summary>
/// The character that a MovePathBehaviour moves.
/// </summary>
public interface IMoveEnableObject
{
	bool IsRunningState();
	bool IsIdleState();
	bool isMoveToIdleTransit();
	bool IsAttackState();
	uint GetObjectId();

	bool isAcceptableMoveInputInCombo { get; }
	void ResetAttackState(float blendOutTime = 0.0f);
	bool IsOwnedByLocalPC();
	void ResetCurrTarget();
	Transform _currTarget { get; set; }
	void SetPositionForcely(Vector3 pos, bool forceIdle = true, bool applyVillageAnim = false);
	void SetRunAniAndState(float blendOutTime);
	bool IsRingOutState();
	Vector3 prevPos { get; set; }
	bool IsMoveStateAndNotHit();
	ControllerColliderHit colliderHit { get; }
	bool moveStucked { get; set; }
	bool IsLocalPC();
	float rotateSpeed { get; }
	float MoveSpeedFactor { get; }
	float speedSmoothing { get; }
}
