/*
 * When the flee attack starts and no ground lies straight away from the target, probes one side
 * and then the other, and Update turns the mob toward the chosen facing until the attack ends or
 * is cancelled.
 */
using UnityEngine;

public	class	TorchAIStrategy_Flee : TorchAIStrategy
{
	public	string	_fleeAttackName;
	public	float	_fleeDist;

	private	bool	_fleeDirAdjusting;
	private	Quaternion	_fleeDirRot = Quaternion.identity;

	public override void StartAttack(Transform target, TorchMobAIController.AttackContext ctx)
	{
		if (ctx.attackAnim.name != _fleeAttackName)
		{
			_fleeDirAdjusting = false;
			return;
		}

		// Flee
		Vector3	toFlee = transform.position - target.position;
		toFlee.y = 0.0f;

		RaycastHit	hitInfo;
		// Each probe casts 5 units down from 3 above a point _fleeDist away, finding ground from 3
		// above to 2 below; ground straight away means no turn.
		if (!Physics.Raycast(transform.position + _fleeDist * toFlee.normalized + 3.0f * Vector3.up, Vector3.down, out hitInfo, 5.0f, TorchCharacterController.bgLayerMask))
		{
			Vector3	targetLeft = Vector3.Cross(toFlee, Vector3.up);
			targetLeft.y = 0.0f;

			if (!Physics.Raycast(transform.position + _fleeDist * targetLeft.normalized + 3.0f * Vector3.up, Vector3.down, out hitInfo, 5.0f, TorchCharacterController.bgLayerMask))
			{
				Vector3	targetRight = -targetLeft;
				if (!Physics.Raycast(transform.position + _fleeDist * targetRight.normalized + 3.0f * Vector3.up, Vector3.down, out hitInfo, 5.0f, TorchCharacterController.bgLayerMask))
				{
					_fleeDirAdjusting = false;
					return;
				}
				else
				{
					// The facing is the reverse of the probed side that found ground.
					_fleeDirRot = Quaternion.LookRotation(-targetRight);
				}
			}
			else
			{
				_fleeDirRot = Quaternion.LookRotation(-targetLeft);
			}
		}
		else
		{
			_fleeDirAdjusting = false;
			return;
		}

		// Reached only when a side probe found ground.
		_fleeDirAdjusting = true;
	}

	public override void EndAttack(Transform currTarget, TorchMobAIController.AttackContext ctx)
	{
		_fleeDirAdjusting = false;
	}

	public override void CancelAttack(Transform currTarget)
	{
		_fleeDirAdjusting = false;
	}

	void Update()
	{
		if (_fleeDirAdjusting)
		{
			// Turns at up to 900 degrees per second.
			transform.rotation = Quaternion.RotateTowards(transform.rotation, _fleeDirRot, 900.0f * Time.deltaTime);
		}
	}
}
