/*
 * Drives the local player's automatic play by choosing one goal at a time: attack a monster, go
 * for a background object, break an object, or move to a waypoint or trigger. Each goal is pursued
 * by pointing the shared path mover and the auto-AI target at it. Check is the per-call entry. It
 * picks up nearby drops and ages the ignore list, then, at most once per 0.1 seconds unless
 * forced, acts on the current goal. Each Check* target method returns true when it finds a target,
 * and calls SetPath and sets the goal only when that target differs from the current one.
 * SetIdleAndReCheck clears the goal and the target and asks the player controller to re-check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageGoalCheck : MonobehaviourSingleton<StageGoalCheck>
{
	private bool log_stage_goal;

	private AutoAIController auto_ai_controller;

	private AI_GOAL_TYPE _cur_goal;

	/// <summary>
	/// When true, attack_monster chases out to 30 units instead of 15. Check sets it after picking
	/// a monster beside an openable gate, and every write to cur_goal clears it.
	/// </summary>
	private bool force_afar_monster_target;

	private MovePathBehaviour move_path_behaviour;

	private TorchPCLocalController local_pc_controller;

	/// <summary>
	/// Targets the path mover could not reach, handed to the monster and background-object
	/// searches. IgnoreCountTick removes an entry once its ignore_tick drops to zero or below.
	/// </summary>
	public Dictionary<Transform, IgnoreTargetInfo> ignore_list = new Dictionary<Transform, IgnoreTargetInfo>();

	/// <summary>
	/// Start of the current 0.1-second throttle window in CheckProcessInterval.
	/// </summary>
	private DateTime last_check_time = DateTime.Now;

	private IsometricCameraController camController;

	private AI_GOAL_TYPE cur_goal
	{
		get
		{
			return this._cur_goal;
		}
		set
		{
			this._cur_goal = value;
			this.force_afar_monster_target = false;
		}
	}

	public AI_GOAL_TYPE cur_goal_public
	{
		get
		{
			return this.cur_goal;
		}
	}

	/// <summary>
	/// Needs the local player to exist. AutoAIController and MovePathBehaviour are added to the
	/// player's object if it lacks them, and both components share that object.
	/// </summary>
	public void Awake()
	{
		MonobehaviourSingleton<StageGoalCheck>.don_destroy_enable = false;
		this.camController = Camera.main.GetComponent<IsometricCameraController>();
		this.auto_ai_controller = UnityUtil.GetOrAddComponent<AutoAIController>(ObjectManager.Instance.GetLocalPC().gameObject);
		this.move_path_behaviour = UnityUtil.GetOrAddComponent<MovePathBehaviour>(ObjectManager.Instance.GetLocalPC().gameObject);
		this.local_pc_controller = ObjectManager.Instance.GetLocalPCController();
	}

	/// <summary>
	/// The radius is 50 in labyrinth or tower rooms and 20 elsewhere. FindBgObject builds its range
	/// on top of it.
	/// </summary>
	private float GetSearchDistance()
	{
		return (float)((!JDConfig.Instance.IsLabyrinthOrTowerRoom()) ? 20 : 50);
	}

	/// <summary>
	/// Returns true when the waypoint target is already the current target, or when it is at least
	/// 1 unit away, in which case pathing starts and the goal becomes move_to_trigger. Closer than
	/// that it returns false, so Check's idle branch stops the player.
	/// </summary>
	public bool CheckWaypointTarget()
	{
		Transform waypointTarget = this.GetWaypointTarget();
		if (waypointTarget != null)
		{
			if (this.auto_ai_controller._currTarget != null)
			{
				if (waypointTarget == this.auto_ai_controller._currTarget)
				{
					return true;
				}
			}
			// Squared distance under 1 means closer than 1 unit. For example, an offset of (0.6,
			// 0, 0.6) gives 0.72 and counts as reached.
			if ((UnityUtil.GetSafeColliderPos(waypointTarget.transform) - this.local_pc_controller.transform.position).sqrMagnitude < 1f)
			{
				return false;
			}
			this.SetPath(waypointTarget, true);
			this.cur_goal = AI_GOAL_TYPE.move_to_trigger;
			return true;
		}
		return false;
	}

	/// <summary>
	/// A mob found by GetNearByMob at unlimited range takes priority over the level waypoint. That
	/// mob is returned only while its collider is not in contact with the player's (0.11
	/// tolerance), and null otherwise. With no such mob, the stage's next waypoint or gate is
	/// returned unless ObjectFinder reports it as triggered or as openable within 1 unit.
	/// </summary>
	public Transform GetWaypointTarget()
	{
		TorchMobAIController nearByMob = ObjectManager.Instance.GetNearByMob(true, false, float.MaxValue, null);
		if (nearByMob != null)
		{
			if (!UnityUtil.ColliderContactCheck(this.move_path_behaviour.transform, nearByMob.transform, 0.11f))
			{
				return nearByMob.transform;
			}
			return null;
		}
		else
		{
			TorchLevelConfig levelConfig = ProtoLevelSceneHandler.Instance._levelConfig;
			if (null == levelConfig)
			{
				return null;
			}
			Transform currStageNextWayPointOrGate = levelConfig.GetCurrStageNextWayPointOrGate();
			if (currStageNextWayPointOrGate != null)
			{
				if (ObjectFinder.CheckTrigger(currStageNextWayPointOrGate))
				{
					return null;
				}
				if (ObjectFinder.IsGateOpenable(this.move_path_behaviour.transform, currStageNextWayPointOrGate, 1f))
				{
					return null;
				}
				return currStageNextWayPointOrGate;
			}
			else
			{
				return null;
			}
		}
	}

	public TorchMobAIController GetMonsterTarget(float check_range = float.MaxValue)
	{
		return ObjectManager.Instance.GetNearByMob(false, true, check_range, this.ignore_list);
	}

	/// <summary>
	/// Runs on every Check call, before the throttle. It calls ForcelyTriggerEnter with the
	/// player's transform on each non-null item the drop manager enumerates for 60f.
	/// </summary>
	public void CheckItemEat()
	{
		foreach (TorchItemBehaviour current in TorchItemManager.Instance.DropItemObjEnumate(60f))
		{
			if (current != null)
			{
				current.ForcelyTriggerEnter(this.local_pc_controller.transform);
			}
		}
	}

	public void ReCheckAutoTarget()
	{
		this.Check(true);
	}

	/// <summary>
	/// The default range is search distance plus 10, and another 10 is added at the call. So 20
	/// becomes 40 normally and 50 becomes 70 in labyrinths, while an explicit check_range of 15
	/// becomes 25.
	/// </summary>
	public BgObjBehaviour FindBgObject(float check_range = float.MaxValue)
	{
		float searchRange = this.GetSearchDistance() + 10f;
		if (check_range != float.MaxValue)
		{
			searchRange = check_range;
		}
		BgObjBehaviour nearbyBackgroundObj = ObjectManager.Instance.GetNearbyBackgroundObj(searchRange + 10f, true, this.ignore_list);
		return nearbyBackgroundObj;
	}

	public BgBreakableBehaviour FindBreakableObjInRange(float radius = 3f)
	{
		BgBreakableBehaviour nearByBreakableObj = ObjectManager.Instance.GetNearByBreakableObj(radius, true);
		return nearByBreakableObj;
	}

	/// <summary>
	/// With no argument, float.MaxValue is passed as the radius, not FindBreakableObjInRange's own
	/// default of 3.
	/// </summary>
	public bool CheckBreakableObject(float check_range = float.MaxValue)
	{
		BgBreakableBehaviour bgBreakableBehaviour = this.FindBreakableObjInRange(check_range);
		if (bgBreakableBehaviour != null)
		{
			if (this.auto_ai_controller._currTarget != null)
			{
				if (bgBreakableBehaviour.transform == this.auto_ai_controller._currTarget)
				{
					return true;
				}
			}
			this.SetPath(bgBreakableBehaviour.transform, true);
			this.cur_goal = AI_GOAL_TYPE.break_object;
			return true;
		}
		return false;
	}

	/// <summary>
	/// A monster that is not already the current target becomes the path target with goal
	/// attack_monster.
	/// </summary>
	public bool CheckMonsterAttack(float check_range = float.MaxValue)
	{
		TorchMobAIController monsterTarget = this.GetMonsterTarget(check_range);
		if (monsterTarget != null)
		{
			if (this.auto_ai_controller._currTarget != null)
			{
				if (monsterTarget.transform == this.auto_ai_controller._currTarget)
				{
					return true;
				}
			}
			this.SetPath(monsterTarget.transform, true);
			this.cur_goal = AI_GOAL_TYPE.attack_monster;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Restarts path finding toward the given transform, records it as the shared auto-AI target,
	/// and resets a basic attack. The result is always true, and prev_target_enable is not read.
	/// </summary>
	private bool SetPath(Transform mob, bool prev_target_enable = true)
	{
		this.move_path_behaviour.ResetPathFinding();
		this.move_path_behaviour.PathStart(mob);
		this.auto_ai_controller._currTarget = mob;
		this.CancelAttakMotion();
		return true;
	}

	private void CancelAttakMotion()
	{
		// Only attack states with selected skill index 0 or 100 are reset. Attacks with any other
		// index keep playing.
		if ((this.local_pc_controller._selectedSkillIndex == 0 && this.local_pc_controller.IsAttackState()) || (this.local_pc_controller._selectedSkillIndex == 100 && this.local_pc_controller.IsAttackState()))
		{
			this.local_pc_controller.ResetAttackState(0f);
		}
	}

	/// <summary>
	/// Background objects are pursued under goal eat_item. On later passes, Check then tests
	/// whether an item on the target was eaten or a chest on it was used.
	/// </summary>
	public bool CheckBgObjectTarget(float check_range = float.MaxValue)
	{
		BgObjBehaviour bgObjBehaviour = this.FindBgObject(check_range);
		if (bgObjBehaviour != null)
		{
			if (this.auto_ai_controller._currTarget != null)
			{
				if (bgObjBehaviour.transform == this.auto_ai_controller._currTarget)
				{
					return true;
				}
			}
			this.SetPath(bgObjBehaviour.transform, true);
			this.cur_goal = AI_GOAL_TYPE.eat_item;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ages the ignore list first. It then adds the current target when the mover is moving but
	/// reports no usable path to it. A target that is already listed keeps its existing countdown.
	/// </summary>
	public void CheckIgnoreTarget()
	{
		this.IgnoreCountTick();
		if (this.auto_ai_controller._currTarget != null)
		{
			if (this.move_path_behaviour.IsMoving())
			{
				if (!this.move_path_behaviour.IsPathTotargetEnable())
				{
					if (!this.ignore_list.ContainsKey(this.auto_ai_controller._currTarget))
					{
						this.ignore_list[this.auto_ai_controller._currTarget] = new IgnoreTargetInfo
						{
							last_check_time = DateTime.Now,
							transform = this.auto_ai_controller._currTarget
						};
					}
				}
			}
		}
	}

	/// <summary>
	/// Values are decremented in place, which compiles only because IgnoreTargetInfo is a class.
	/// Expired keys are collected and removed after the loop because a Dictionary cannot change
	/// while it is enumerated.
	/// </summary>
	private void IgnoreCountTick()
	{
		List<Transform> list = new List<Transform>();
		foreach (KeyValuePair<Transform, IgnoreTargetInfo> current in this.ignore_list)
		{
			current.Value.ignore_tick--;
			if (current.Value.ignore_tick <= 0)
			{
				list.Add(current.Key);
			}
		}
		foreach (Transform current2 in list)
		{
			this.ignore_list.Remove(current2);
		}
	}

	/// <summary>
	/// Passes when more than 0.1 seconds (the float 0.1 widened to double) have elapsed, or when
	/// forced, and restarts the window. For example, after a pass at time 0, a call at 0.05 s is
	/// rejected and one at 0.12 s passes.
	/// </summary>
	public bool CheckProcessInterval(bool force = false)
	{
		if ((DateTime.Now - this.last_check_time).TotalSeconds > 0.10000000149011612 || force)
		{
			this.last_check_time = DateTime.Now;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stops movement by moving the avatar to its own position. It then ends an attack only when
	/// the combo accepts move input (0.1 delay), or, if the player is running, stops and restarts
	/// MoveToIdle so a single copy runs.
	/// </summary>
	private void SetIdleMotion(bool applyAutoStop = true)
	{
		this.move_path_behaviour.MoveAvatar(this.local_pc_controller.transform.position, applyAutoStop);
		if (this.local_pc_controller.IsAttackState())
		{
			if (this.local_pc_controller.isAcceptableMoveInputInCombo)
			{
				this.local_pc_controller.ResetAttackState(0.1f);
			}
		}
		else if (this.local_pc_controller.IsRunningState())
		{
			this.local_pc_controller.StopCoroutine("MoveToIdle");
			this.local_pc_controller.StartCoroutine("MoveToIdle");
		}
	}

	/// <summary>
	/// Does nothing while time is effectively paused (scale under 0.01), the player is marked dead,
	/// or the camera is in cinematic mode. The camera controller is looked up again if the stored
	/// reference is null.
	/// </summary>
	public void Check(bool force = false)
	{
		if (Time.timeScale < 0.01f)
		{
			return;
		}
		if (this.auto_ai_controller.ai_actor.IsDeadReserved())
		{
			return;
		}
		if (this.camController == null)
		{
			this.camController = Camera.main.GetComponent<IsometricCameraController>();
		}
		if (this.camController.IsInCinematicMode())
		{
			return;
		}
		// Item pickup and ignore-list ageing run on every call. Only the goal logic below is
		// throttled.
		this.CheckItemEat();
		this.CheckIgnoreTarget();
		if (!this.CheckProcessInterval(force))
		{
			return;
		}
		switch (this.cur_goal)
		{
		// Idle takes the first goal found in priority order: monster, then background object, then
		// waypoint. If none is found, the player is stopped.
		case AI_GOAL_TYPE.idle:
			if (this.CheckMonsterAttack(float.MaxValue) || this.CheckBgObjectTarget(float.MaxValue) || this.CheckWaypointTarget())
			{
				return;
			}
			this.SetIdleMotion(true);
			return;
		// Non-combat goals first test whether the target is finished, which can clear it. A
		// cleared target sends the goal back to idle.
		case AI_GOAL_TYPE.move_to_trigger:
		case AI_GOAL_TYPE.eat_item:
		case AI_GOAL_TYPE.break_object:
			if (this.auto_ai_controller._currTarget != null)
			{
				if (this.cur_goal == AI_GOAL_TYPE.eat_item)
				{
					this.CheckItemEated();
				}
				if (this.cur_goal == AI_GOAL_TYPE.move_to_trigger)
				{
					this.CheckTriggerActived();
				}
			}
			if (this.auto_ai_controller._currTarget == null)
			{
				this.SetIdleAndReCheck();
			}
			else
			{
				// When the path to a target of any other goal is not usable, a breakable object
				// within 5 units takes over.
				if (this.cur_goal != AI_GOAL_TYPE.break_object)
				{
					if (!this.move_path_behaviour.IsPathTotargetEnable())
					{
						if (this.CheckBreakableObject(5f))
						{
							return;
						}
					}
				}
				// While breaking, a monster within 14 units interrupts only if the breakable is
				// more than 5 units away (squared distance 25).
				if (this.cur_goal == AI_GOAL_TYPE.break_object)
				{
					if ((this.move_path_behaviour.transform.position - this.auto_ai_controller._currTarget.transform.position).sqrMagnitude > 25f && this.CheckMonsterAttack(14f))
					{
						return;
					}
				}
				else
				{
					// Other goals scan 14 units for monsters, doubled to 28 beside an openable
					// gate. The flag is stored after CheckMonsterAttack because setting cur_goal
					// inside it clears force_afar_monster_target.
					float monsterRange = 14f;
					bool force_afar_monster_target = false;
					if (ObjectFinder.IsGateOpenable(this.move_path_behaviour.transform, 1f))
					{
						monsterRange *= 2f;
						force_afar_monster_target = true;
					}
					if (this.CheckMonsterAttack(monsterRange))
					{
						this.force_afar_monster_target = force_afar_monster_target;
						return;
					}
				}
				// Neither moving nor attacking means nothing is pursuing the target any more, so
				// the goal resets.
				if (!this.move_path_behaviour.IsMoving() && !this.local_pc_controller.IsAttackState())
				{
					this.SetIdleAndReCheck();
				}
				else
				{
					// A trigger goal whose target is now an openable gate within 1 unit stops the
					// player and resets.
					if (this.cur_goal == AI_GOAL_TYPE.move_to_trigger)
					{
						if (ObjectFinder.IsGateOpenable(this.move_path_behaviour.transform, this.auto_ai_controller._currTarget, 1f))
						{
							this.SetIdleMotion(true);
							this.SetIdleAndReCheck();
						}
					}
				}
			}
			break;
		case AI_GOAL_TYPE.attack_monster:
		{
			// The goal falls back to idle when the target is gone, has no character controller, or
			// is marked dead.
			TorchCharacterController torchCharacterController = null;
			if (this.auto_ai_controller._currTarget != null)
			{
				torchCharacterController = this.auto_ai_controller._currTarget.GetComponentInCache<TorchCharacterController>(true);
			}
			if (this.auto_ai_controller._currTarget == null || torchCharacterController == null || torchCharacterController.IsDeadReserved())
			{
				this.SetIdleAndReCheck();
				return;
			}
			// Retargeting is considered only outside the attack state. During an attack the target
			// is kept.
			if (!this.local_pc_controller.IsAttackState())
			{
				if (this.CheckBreakableObject(5f))
				{
					return;
				}
				if (this.local_pc_controller.IsRageModeReady)
				{
					if (!this.local_pc_controller.IsRageMode())
					{
						this.local_pc_controller.SetActivateRageMode(true);
					}
				}
				// The chase range is 15 units, or 30 for a monster picked near a gate. It is
				// compared squared, so against 225 or 900.
				float chaseRange = 15f;
				if (this.force_afar_monster_target)
				{
					chaseRange *= 2f;
				}
				// When IsTargetMoved reports movement past 5, or the target leaves chase range,
				// the nearest monster within 15 is sought again, then a background object within
				// 15.
				if (this.move_path_behaviour.IsTargetMoved(torchCharacterController.transform.position, 5f) || (this.auto_ai_controller._currTarget.transform.position - this.auto_ai_controller.transform.position).sqrMagnitude > chaseRange * chaseRange)
				{
					if (!this.CheckMonsterAttack(15f))
					{
						if (!this.CheckBgObjectTarget(15f))
						{
							return;
						}
					}
					return;
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Clears the shared target once an item on it has been eaten or a chest on it has been used.
	/// </summary>
	private void CheckItemEated()
	{
		TorchItemBehaviour componentInCache = this.auto_ai_controller._currTarget.GetComponentInCache<TorchItemBehaviour>(true);
		if (componentInCache != null && componentInCache.IsEated())
		{
			this.auto_ai_controller._currTarget = null;
		}
		ChestBehaviour componentInCache2 = this.auto_ai_controller._currTarget.GetComponentInCache<ChestBehaviour>(true);
		if (componentInCache2 != null && componentInCache2.IsUsed())
		{
			this.auto_ai_controller._currTarget = null;
		}
	}

	/// <summary>
	/// Clears the target when its trigger has fired, or when a mob on it is marked dead or
	/// ObjectFinder.IsMobAttackDisabled returns false for it.
	/// </summary>
	private void CheckTriggerActived()
	{
		TorchTrigger componentInCache = this.auto_ai_controller._currTarget.GetComponentInCache<TorchTrigger>(true);
		if (componentInCache != null && componentInCache.IsTriggered())
		{
			this.auto_ai_controller._currTarget = null;
		}
		TorchMobAIController componentInCache2 = this.auto_ai_controller._currTarget.GetComponentInCache<TorchMobAIController>(true);
		if ((componentInCache2 != null && componentInCache2.IsDeadReserved()) || (componentInCache2 != null && !ObjectFinder.IsMobAttackDisabled(componentInCache2, false)))
		{
			this.auto_ai_controller._currTarget = null;
		}
	}

	/// <summary>
	/// Setting the goal through the property also clears force_afar_monster_target before the
	/// player controller re-checks.
	/// </summary>
	public void SetIdleAndReCheck()
	{
		this.cur_goal = AI_GOAL_TYPE.idle;
		this.auto_ai_controller._currTarget = null;
		this.local_pc_controller.ReCheckAutoTarget();
	}
}
