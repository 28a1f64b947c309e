/// <summary>
/// What the local PC's auto play (StageGoalCheck) is after.
/// </summary>
public enum AI_GOAL_TYPE
{
	idle,
	move_to_trigger,
	break_object,
	attack_monster,
	eat_item
}
