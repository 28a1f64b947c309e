/*
 * Vetoes the left, right and backward move attacks when a raycast against background,
 * vertical-collision and dynamic-obstacle layers finds something in the way; every other attack,
 * and any attack under server control, is allowed.
 */
using UnityEngine;

public class TorchAIStrategy_Orc_Blood : TorchAIStrategy 
{	
	public float _moveDist = 0.0f;
	
	public override bool IsAttackable (TorchMobAIController.AttackContext ctx)
	{
		if(JDConfig.Instance.IsServerControl())		return true;
		
		if(ctx.attackAnim.name == "move_l")			return IsMovableInDirection(-1.0f * transform.right, _moveDist);
		else if(ctx.attackAnim.name == "move_r")	return IsMovableInDirection(transform.right, _moveDist);
		else if(ctx.attackAnim.name == "move_b")	return IsMovableInDirection(-1.0f * transform.forward, _moveDist);
		
		return true;
	}
	
	bool IsMovableInDirection(Vector3 dir, float dist)
	{
		int checkLayerMask = TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;
		
		RaycastHit hitInfo;
		// The ray starts one unit behind the mob and one unit up and runs dist plus one, so it
		// covers exactly dist ahead of the mob.
		return !Physics.Raycast(transform.position - dir + 1.0f * Vector3.up, dir, out hitInfo, dist + 1.0f, checkLayerMask);
	}
}
