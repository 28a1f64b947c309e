/*
 * Drives a character along A* paths from a Seeker and supplies ObjectFinder's physics and
 * targeting queries. PathStart throttles requests and asks the Seeker for a route. OnPathComplete
 * keeps the result, or a one-point straight line to the target, sets is_path_to_target_enable and
 * turns toward the first point through MoveToPos. Each frame the owner calls UpdateMovement. It
 * re-paths when the target has moved, checks for being stuck, turns and eases the speed. MoveTo
 * then either follows waypoints with CalculateVelocity or walks straight along _targetDirection,
 * and moveWithCollisionCheck undoes blocked steps or sidesteps them. The path object behind
 * _foundPath stays claimed as prev_path until it is replaced or the component is disabled.
 */
using System;
using System.Collections.Generic;
using SecureTypeForUnity;
using UnityEngine;

/// <summary>
/// Static helpers for overlap and ray queries, gate and trigger checks, path reachability, and
/// target scoring by race and type.
/// </summary>
internal static class ObjectFinder
{
    public static Collider[] FindItemAndBgObj(Vector3 pos, float radius)
    {
        // The two layer masks are OR-ed, so colliders on either layer are returned in one query.
        return ObjectFinder.Find(pos, radius, TorchCharacterController.itemLayerMask | TorchCharacterController.bgObjLayerMask);
    }

    public static Collider[] Find(Vector3 pos, float radius, int lay_mask)
    {
        return Physics.OverlapSphere(pos, radius, lay_mask);
    }

    public static Transform FindItem(Vector3 pos, float radius)
    {
        // Returns the transform of the first collider the overlap reports on the item layer, or
        // null when the sphere holds none.
        Collider[] array = ObjectFinder.Find(pos, 20f, TorchCharacterController.itemLayerMask);
        if (array.Length > 0)
        {
            return array[0].transform;
        }
        return null;
    }

    public static bool IsPcFrontOfGate(float dist)
    {
        return ObjectFinder.IsGateOpenable(ObjectManager.Instance.GetLocalPC(), dist);
    }

    /// <summary>
    /// Casts one ray from 1 unit above the feet along the facing for dist, against dynamic
    /// obstacles and vertical collision. Only the first hit counts: a wall in front of a gate gives
    /// false, and so does a gate whose _isOpened is already set.
    /// </summary>
    public static bool IsGateOpenable(Transform transform, float dist)
    {
        RaycastHit raycastHit;
        if (Physics.Raycast(transform.position + 1f * Vector3.up, transform.forward, out raycastHit, dist, TorchCharacterController.bgDynamicObstacleLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask))
        {
            GateBehaviour componentInParent = raycastHit.transform.GetComponentInParent<GateBehaviour>();
            if (null != componentInParent && !componentInParent._isOpened)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same ray test as the overload above, but the closed gate found must also be the given target
    /// transform.
    /// </summary>
    public static bool IsGateOpenable(Transform transform, Transform target, float dist)
    {
        RaycastHit raycastHit;
        if (Physics.Raycast(transform.position + 1f * Vector3.up, transform.forward, out raycastHit, dist, TorchCharacterController.bgDynamicObstacleLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask))
        {
            GateBehaviour componentInParent = raycastHit.transform.GetComponentInParent<GateBehaviour>();
            if (null != componentInParent && !componentInParent._isOpened && componentInParent.transform == target)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null controller gives false. With include_spawning false, aiState 0 counts as disabled,
    /// and so does an inactive GameObject. Dire elves and tribe hunters are disabled in phase 0,
    /// and leopards while spawn type 2 is at state index 0. Both desert hall types are always
    /// disabled.
    /// </summary>
    public static bool IsMobAttackDisabled(TorchMobAIController mobController, bool include_spawning = false)
    {
        if (null != mobController)
        {
            if (mobController.aiState == 0 && !include_spawning)
            {
                return true;
            }
            if (!mobController.gameObject.activeSelf)
            {
                return true;
            }
            TorchRaceContext.eRaceID objectType = mobController.GetObjectType();
            if (objectType == TorchRaceContext.eRaceID.e_DireElf || objectType == TorchRaceContext.eRaceID.e_DireElf_Champ)
            {
                if (mobController.aiContext._currPhaseIndex == 0)
                {
                    return true;
                }
            }
            else if (objectType == TorchRaceContext.eRaceID.e_Leopard || objectType == TorchRaceContext.eRaceID.e_Leopard_Champ)
            {
                if (mobController.aiContext._currSpawnType == 2 && mobController.aiContext._spawnTypes[2]._currStateIndex == 0)
                {
                    return true;
                }
            }
            else if (objectType == TorchRaceContext.eRaceID.e_Tribe_Hunter || objectType == TorchRaceContext.eRaceID.e_Tribe_Hunter_Champ)
            {
                if (mobController.aiContext._currPhaseIndex == 0)
                {
                    return true;
                }
            }
            else if (objectType == TorchRaceContext.eRaceID.e_Desert_Hall || objectType == TorchRaceContext.eRaceID.e_Desert_Hall_Krogoth)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A simulated PC or a ladder gets 3, a ballista gets 2, and every other race gets 0.
    /// </summary>
    public static int GetAttackPriority(TorchCharacterController target)
    {
        if (target is TorchPCSimulatedController) 
        {
            return 3;
        }
        TorchRaceContext.eRaceID objectType = target.GetObjectType();
        switch (objectType) 
        {
        case TorchRaceContext.eRaceID.e_Ladder:
            return 3;
        case TorchRaceContext.eRaceID.e_Ballista:
            return 2;
        default:
            return 0;
        }
    }

    /// <summary>
    /// Starts at 1. A chest drops to -24, but the branches below can override that. A mob whose
    /// attack is disabled returns 0, a ladder mob gets -30 and a ballista mob -20. A simulated PC
    /// gets -30. Any other object gets 50 under server control. Otherwise a ring-out object, a used
    /// background object or a broken breakable returns 0.
    /// </summary>
    public static float GetScoreBias(TorchCharacterController character_controller)
    {
        float num = 1f;
        if (character_controller is ChestBehaviour)
        {
            num -= 25f;
        }
        TorchMobAIController torchMobAIController = character_controller as TorchMobAIController;
        if (null != torchMobAIController)
        {
            if (ObjectFinder.IsMobAttackDisabled(torchMobAIController, false))
            {
                return 0f;
            }
            TorchRaceContext.eRaceID objectType = torchMobAIController.GetObjectType();
            switch (objectType) 
            {
            case TorchRaceContext.eRaceID.e_Ladder:
                num = -30f;
                break;
            case TorchRaceContext.eRaceID.e_Ballista:
                num = -20f;
                break;
            }
        }
        else if (null != (character_controller as TorchPCSimulatedController))
        {
            num = -30f;
        }
        else if (JDConfig.Instance.IsServerControl())
        {
            num = 50f;
        }
        else
        {
            RingOutObjBehaviour ringOutObjBehaviour = character_controller as RingOutObjBehaviour;
            if (null != ringOutObjBehaviour)
            {
                return 0f;
            }
            BgObjBehaviour bgObjBehaviour = character_controller as BgObjBehaviour;
            if (null != bgObjBehaviour && bgObjBehaviour.IsUsed())
            {
                return 0f;
            }
            BgBreakableBehaviour bgBreakableBehaviour = character_controller as BgBreakableBehaviour;
            if (null != bgBreakableBehaviour && bgBreakableBehaviour._isBreaked)
            {
                return 0f;
            }
        }
        return num;
    }

    /// <summary>
    /// Compares squared distances to avoid a square root. The trigger fires only when its collider
    /// position lies within the local PC's bound radius and its TorchTrigger reports TriggerEnable.
    /// It then returns true after forcing the trigger.
    /// </summary>
    public static bool CheckTrigger(Transform trigger)
    {
        float safeBoundRadius = UnityUtil.GetSafeBoundRadius(ObjectManager.Instance.GetLocalPC());
        if (safeBoundRadius * safeBoundRadius >= (UnityUtil.GetSafeColliderPos(trigger.transform) - ObjectManager.Instance.GetLocalPC().position).sqrMagnitude)
        {
            TorchTrigger component = trigger.transform.GetComponent<TorchTrigger>();
            if (component != null && component.TriggerEnable())
            {
                component.ForcelySetTriggered();
                return true;
            }
        }
        return false;
    }

    public static bool IsPcPathToTargetEnable(Transform target, float ignore_range = 5f)
    {
        TorchCharacterController localPCController = ObjectManager.Instance.GetLocalPCController();
        // Uses the local PC's Seeker, so this overload always measures from the local PC's
        // position, whatever target is passed.
        Seeker componentInCache = UnityExpand.GetComponentInCache<Seeker>(localPCController, true);
        // GetNewPath only builds the path object, so it is queued and waited for here; the claim
        // keeps its vectorPath valid until the check below has read it.
        Pathfinding.Path newPath = componentInCache.GetNewPath(ObjectManager.Instance.GetLocalPC().position, target.position);
        newPath.Claim(componentInCache);
        AstarPath.StartPath(newPath, false);
        AstarPath.WaitForPath(newPath);
        bool result = ObjectFinder.IsPcPathToTargetEnable(target, newPath.vectorPath, ignore_range);
        // Release balances the Claim above once the path has been read.
        newPath.Release(componentInCache, false);
        return result;
    }

    public static bool IsPcPathToTargetEnable(Transform target, List<Vector3> path, float ignore_range = 5f)
    {
        return ObjectFinder.IsPcPathToTargetEnable(target.transform.position, path, ignore_range);
    }

    /// <summary>
    /// Squared distance on the ground plane, ignoring height. For example, (0,5,0) and (3,0,4) give
    /// 9 + 16 = 25.
    /// </summary>
    public static float XZSqrMagnitude(Vector3 a, Vector3 b)
    {
        float num = b.x - a.x;
        float num2 = b.z - a.z;
        return num * num + num2 * num2;
    }

    /// <summary>
    /// Squares ignore_range once so it can be compared with XZ squared distances.
    /// </summary>
    public static bool IsPcPathToTargetEnable(Vector3 pos, List<Vector3> path, float ignore_range = 5f)
    {
        ignore_range *= ignore_range;
        bool flag = true;
        if (path == null)
        {
            flag = false;
        }
        else if (path.Count == 0)
        {
            flag = false;
        }
        else if (ObjectFinder.XZSqrMagnitude(path[path.Count - 1], pos) >= ignore_range)
        {
            flag = false;
        }
        return flag;
    }
}

/// <summary>
/// Component that requests paths, follows them or walks straight, and keeps a character from
/// passing through background collision. It works with the IMoveEnableObject on the same
/// GameObject.
/// </summary>
public class MovePathBehaviour : MonoBehaviour
{
    /// <summary>
    /// Counts consecutive blocked moves where both sidesteps also hit something. After more than 10
    /// of them the path is reset.
    /// </summary>
    private int wall_front_tick;

    /// <summary>
    /// Looked up lazily from Camera.main the first time a non-empty path arrives.
    /// </summary>
    private IsometricCameraController camController;

    /// <summary>
    /// Mob component of the current target, if any. Touching it within 0.1 units ends path
    /// following.
    /// </summary>
    private TorchMobAIController target_mob;

	public bool log_path;

	public bool _isMoveAdjusting;

	protected IMoveEnableObject moveable_obj;

	/// <summary>
	/// Waypoints being followed. After a successful search this is the path object's own vectorPath
	/// list, and CalculateVelocity may insert the start position into it.
	/// </summary>
	protected List<Vector3> _foundPath;

	/// <summary>
	/// True while a Seeker request is pending. IsMoving and IsPathTotargetEnable both treat a
	/// pending request as moving and reachable.
	/// </summary>
	public bool path_find_start;

	protected bool _isMoveAlongPath;

	/// <summary>
	/// Awake adds a Seeker when this is still null.
	/// </summary>
	protected Seeker _pathFinderLogic;

    public Transform target_character;

	private CharacterController _charController;

	public Vector3 _targetDirection;

	public float _moveSpeed;

	protected Vector3 lastFoundWaypointPosition;

	public bool _currTargetIsWayPoint;

    public SecureFloat _runSpeed;

	private float blendOutTime = 0.1f;

	/// <summary>
	/// Horizontal radius within which a waypoint counts as passed and the next one is taken.
	/// </summary>
	public float pickNextWaypointDist = 2f;

    /// <summary>
    /// Vector3.zero means no free position has been recorded yet. The next collision-checked move
    /// only records its position.
    /// </summary>
    public Vector3 last_move_enable_position = Vector3.zero;

	public Vector3 prev_virtual_pos = default(Vector3);

	public Vector3 virtual_pos = default(Vector3);

	/// <summary>
	/// Lower limit on the facing factor in CalculateVelocity, so a character facing away from its
	/// target still creeps forward while turning.
	/// </summary>
	protected float minMoveScale = 0.05f;

	/// <summary>
	/// Target of the latest accepted request. The throttle, the re-path distance check and every
	/// fallback straight line use it.
	/// </summary>
	private Vector3 last_target_path_pos = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// -1 when no path is followed. CalculateVelocity clamps it to at least 1.
	/// </summary>
	protected int _currWayPointIndex = -1;

	/// <summary>
	/// Time of the latest accepted request, used for the roughly 0.1 second throttle in PathStart.
	/// </summary>
	protected DateTime last_path_find = DateTime.Now;

	protected List<Transform> _sortedWayPointList = new List<Transform>();

	public float _moveSyncInterval = 0.15f;

	public float _moveSyncIntervalPVP = 0.1f;

	public Vector3 _moveDestPos = Vector3.zero;

    /// <summary>
    /// Path that stays claimed while _foundPath may still point into its list. It is released when
    /// replaced on success and in OnDisable.
    /// </summary>
    private Pathfinding.Path prev_path;

    public bool is_path_to_target_enable = true;

	public Vector3 _moveDirection = Vector3.zero;

	public float endReachedDistance = 0.2f;

	protected float lastFoundWaypointTime = -9999f;

	public float slowdownDistance = 0.6f;

	public float forwardLook = 1f;

    private Vector3 last_move_position = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// Counts consecutive frames without movement. After more than 4 of them,
    /// is_path_to_target_enable is cleared.
    /// </summary>
    private int move_check_count;

	public bool IsMoving()
	{
		return this.path_find_start || this._isMoveAlongPath;
	}

	public static MovePathBehaviour GetOrAddMovePathBehaviour(GameObject obj)
	{
		MovePathBehaviour movePathBehaviour = obj.GetComponent<MovePathBehaviour>();
		if (movePathBehaviour == null)
		{
			movePathBehaviour = obj.AddComponent<MovePathBehaviour>();
		}
		return movePathBehaviour;
	}

	public void Awake()
	{
        this.moveable_obj = base.GetComponent<IMoveEnableObject>();
        if (null == this._pathFinderLogic)
		{
			this._pathFinderLogic = base.gameObject.AddComponent<Seeker>();
		}
		this._charController = base.GetComponent<CharacterController>();
		if (!this._charController)
		{
			DebugConsole.LogError("can`t find character controller component");
		}
	}

	public bool HandleMovePathFinding()
	{
		// Always returns true. If an attack combo does not accept move input, nothing moves.
		// Otherwise the attack is reset and the run starts. The move request reuses _moveDestPos
		// from an earlier MoveToPos and, unlike MoveToPos, does not check server control.
		if (this.moveable_obj.IsAttackState())
		{
			if (this.moveable_obj.isAcceptableMoveInputInCombo)
			{
				this.moveable_obj.ResetAttackState(this.blendOutTime);
			}
			else
			{
				return true;
			}
			this.startMove(this.blendOutTime);
			if (this.moveable_obj.IsOwnedByLocalPC())
			{
				Network.Instance.SendMoveReq(base.transform.position, this._moveDestPos, this._runSpeed, this.moveable_obj.GetObjectId());
			}
		}
        else if (this.moveable_obj.IsIdleState())
        {
            this.startMove(this.blendOutTime);
            if (this.moveable_obj.IsOwnedByLocalPC())
            {
                Network.Instance.SendMoveReq(base.transform.position, this._moveDestPos, this._runSpeed, this.moveable_obj.GetObjectId());
            }
        }
		return true;
	}

	/// <summary>
	/// Expects _foundPath to be set. True when the path is empty or its last point is farther than
	/// dist from pos; the default 5 compares against 25.
	/// </summary>
	public bool IsTargetMoved(Vector3 pos, float dist = 5f)
	{
		return this._foundPath.Count == 0 || (this._foundPath[this._foundPath.Count - 1] - pos).sqrMagnitude > dist * dist;
	}

	/// <summary>
	/// Does not cancel a request already in flight, so a later OnPathComplete can still install a
	/// new path. It also leaves prev_path claimed.
	/// </summary>
	public void ResetPathFinding()
	{
		if (this.log_path)
		{
			DebugConsole.Log("MovePathBehaviour ResetPathFinding");
		}
		this.target_character = null;
		this._isMoveAlongPath = false;
		this._foundPath = new List<Vector3>();
		this._currWayPointIndex = -1;
	}

	public void MoveAvatar(Vector3 targetPos, bool applyAutoStop = true)
	{
		this.MoveToPos(targetPos, applyAutoStop);
	}

	/// <summary>
	/// Sets target_character before requesting the path, so ReCheckTargetMovement can re-path when
	/// the target moves. The stuck counters restart for the new target.
	/// </summary>
	public void PathStart(Transform target)
	{
        this.wall_front_tick = 0;
		if (this.log_path)
		{
			DebugConsole.Log("MovePathBehaviour PathStart Trans");
		}
		this.target_character = target;
        this.last_move_position = base.transform.position;
        this.move_check_count = 0;
        this.target_mob = UnityExpand.GetComponentInCache<TorchMobAIController>(this.target_character, true);
		this.PathStart(UnityUtil.GetSafeColliderPos(this.target_character));
	}

	public void PathStart(Vector3 targetPos)
	{
		if (this.log_path)
		{
			DebugConsole.Log("MovePathBehaviour PathStart Pos");
		}
        // Drops a request made within about 0.1 seconds of the last one to essentially the same
        // position. A call repeated in the same frame with the same target is ignored, while a
        // different target still goes through.
        if ((DateTime.Now - this.last_path_find).TotalSeconds < 0.10000000149011612 && (this.last_target_path_pos - targetPos).sqrMagnitude < float.Epsilon)
        {
            return;
        }
		// PathStart resets both virtual positions to the current position here.
		this.virtual_pos = base.transform.position;
		this.prev_virtual_pos = this.virtual_pos;
		this.last_target_path_pos = targetPos;
		this.path_find_start = true;
		this.last_path_find = DateTime.Now;
		this._pathFinderLogic.StartPath(base.transform.position, targetPos, new OnPathDelegate(this.OnPathComplete));
	}

    private void OnPathComplete(Pathfinding.Path p)
    {
        if (this.log_path)
        {
            DebugConsole.Log("MovePathBehaviour OnPathComplete " + p.error.ToString());
        }
        // Claims the path so its vectorPath list stays valid while _foundPath or prev_path refers
        // to it.
        this.path_find_start = false;
        p.Claim(this);
        if (p.error)
        {
            // The local PC moves straight to the target only when a horizontal ray from 1 unit up
            // reaches it without hitting obstacle layers. If the ray hits, it gives up the path
            // and its current target. The failed path is released because it is not kept.
            if (this.moveable_obj.IsOwnedByLocalPC())
            {
                int mask = TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;
                Vector3 direction = this.last_target_path_pos;
                Vector3 a = direction - base.transform.position;
                a.y = 0f;
                RaycastHit raycastHit;
                if (!Physics.Raycast(base.transform.position + 1f * Vector3.up, a.normalized, out raycastHit, a.magnitude, mask))
                {
                    this.MoveAvatar(direction, false);
                }
                else
                {
                    this.ResetPathFinding();
                    this.moveable_obj.ResetCurrTarget();
                }
                p.Release(this, false);
            }
            else
            {
                // Other objects always fall back to a one-point straight path toward the target.
                // The ray test only decides whether the target is reported as reachable.
                this._isMoveAlongPath = true;
                MovePathBehaviour movePathBehaviour = this;
                List<Vector3> list = new List<Vector3>();
                list.Add(this.last_target_path_pos);
                movePathBehaviour._foundPath = list;
                this.MoveAvatar(this.last_target_path_pos, false);
                this.prev_path = p;
                Vector3 a2 = this.last_target_path_pos - base.transform.position;
                a2.y = 0f;
                int mask2 = TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;
                RaycastHit raycastHit2;
                if (!Physics.Raycast(base.transform.position + 1f * Vector3.up, a2.normalized, out raycastHit2, a2.magnitude, mask2))
                {
                    this.is_path_to_target_enable = true;
                }
                else
                {
                    this.is_path_to_target_enable = false;
                }
            }
        }
        else
        {
            // Releases the previously held path only after taking the new list, then keeps the new
            // path claimed in its place.
            this._foundPath = p.vectorPath;
            if (this.prev_path != null)
            {
                this.prev_path.Release(this, false);
            }
            this.prev_path = p;
            if (this._foundPath.Count > 0)
            {
                if (this.camController == null)
                {
                    this.camController = Camera.main.GetComponent<IsometricCameraController>();
                }
                // Abandons any path that arrives while the camera is in cinematic mode.
                if (this.camController.IsInCinematicMode())
                {
                    this.ResetPathFinding();
                }
                else
                {
                    this._currWayPointIndex = 0;
                    this._isMoveAlongPath = true;
                    // If the path ends at least about 1.41 units (squared 2) from the requested
                    // target and the straight line is clear, the direct target replaces the path.
                    // For example, an end at (3,0,0) with the target at (4,0,1) gives 1 + 1 = 2.
                    if (ObjectFinder.XZSqrMagnitude(this._foundPath[this._foundPath.Count - 1], this.last_target_path_pos) >= 2f)
                    {
                        Vector3 last_target_path_pos = this.last_target_path_pos;
                        Vector3 a3 = last_target_path_pos - base.transform.position;
                        a3.y = 0f;
                        int mask3 = TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask;
                        RaycastHit raycastHit3;
                        if (!Physics.Raycast(base.transform.position + 1f * Vector3.up, a3.normalized, out raycastHit3, a3.magnitude, mask3))
                        {
                            MovePathBehaviour movePathBehaviour2 = this;
                            List<Vector3> list = new List<Vector3>();
                            list.Add(last_target_path_pos);
                            movePathBehaviour2._foundPath = list;
                            this.is_path_to_target_enable = true;
                            this.MoveAvatar(this.last_target_path_pos, false);
                            return;
                        }
                    }
                    // Heads for the first waypoint. The target counts as reachable only if the
                    // path ends within 5 units of it horizontally.
                    this.MoveAvatar(this._foundPath[this._currWayPointIndex], false);
                    this.is_path_to_target_enable = ObjectFinder.IsPcPathToTargetEnable(this.last_target_path_pos, this._foundPath, 5f);
                }
            }
            else
            {
                // An empty successful path stops following and marks the target unreachable.
                this._isMoveAlongPath = false;
                this.is_path_to_target_enable = false;
            }
        }
    }

	public bool IsPathTotargetEnable()
	{
		return this.path_find_start || this.is_path_to_target_enable;
	}

	/// <summary>
	/// Targets the current stage's next waypoint or gate from the level config. The list is cleared
	/// on every call and gets at most that one entry.
	/// </summary>
	public void SetNextWayPointToTarget(bool exceptCurrTarget = false)
	{
		TorchLevelConfig levelConfig = ProtoLevelSceneHandler.Instance._levelConfig;
		if (null == levelConfig)
		{
			return;
		}
		this._sortedWayPointList.Clear();
		Transform currStageNextWayPointOrGate = levelConfig.GetCurrStageNextWayPointOrGate();
		if (currStageNextWayPointOrGate != null)
		{
			TorchTrigger componentInCache = UnityExpand.GetComponentInCache<TorchTrigger>(currStageNextWayPointOrGate, true);
			// Under server control, a waypoint that is inactive or already triggered is skipped.
			if (JDConfig.Instance.IsServerControl() && (!currStageNextWayPointOrGate.gameObject.activeSelf || (componentInCache != null && componentInCache.IsTriggered())))
			{
				return;
			}
			// When the waypoint is already the current target and exceptCurrTarget is set, the
			// method ends without changing anything.
			if (exceptCurrTarget && currStageNextWayPointOrGate.transform == this.moveable_obj._currTarget)
			{
				currStageNextWayPointOrGate = null;
			}
			else
			{
				// If the local PC is already in range, the trigger is fired at once instead of
				// walking to it.
				if (ObjectFinder.CheckTrigger(currStageNextWayPointOrGate))
				{
					return;
				}
                // The waypoint becomes the target only when no closed gate stands within 1 unit
                // directly ahead of this object.
                if (!ObjectFinder.IsGateOpenable(base.transform, 1f))
                {
                    this._sortedWayPointList.Add(currStageNextWayPointOrGate.transform);
                    this.moveable_obj._currTarget = currStageNextWayPointOrGate;
                    this._currTargetIsWayPoint = true;
                }
			}
		}
	}

	public void MoveToPos(Vector3 destPos, bool applyAutoStop = false)
	{
		// Holds the previous direction only so that direction changes can be logged.
		Vector3 targetDirection = new Vector3();
		if (this.log_path)
		{
			targetDirection = this._targetDirection;
			if ((destPos - this._moveDestPos).sqrMagnitude > float.Epsilon)
			{
				DebugConsole.Log(string.Format("MovePathBehaviour {0} MoveToPos {1}", base.tag, destPos));
			}
		}
		this._moveDestPos = destPos;
		this._targetDirection = this._moveDestPos - base.transform.position;
		this._targetDirection.y = 0f;
		float sqrMagnitude = this._targetDirection.sqrMagnitude;
		// The limit applies to the squared distance, so it is about 0.45 units. For example, a
		// destination 0.3 units away gives 0.09 and takes the stop branch.
		float num = 0.2f;
		if (applyAutoStop && sqrMagnitude < num)
		{
			// The object is snapped to its current position only when it is still moving faster
			// than 0.1 or is essentially on the spot. Otherwise nothing happens.
			if (this._moveSpeed > 0.1f || sqrMagnitude < Mathf.Epsilon)
			{
				this.moveable_obj.SetPositionForcely(base.transform.position, true, false);
			}
		}
		else
		{
			this._targetDirection.Normalize();
			if (this.log_path && (this._targetDirection - targetDirection).sqrMagnitude > float.Epsilon)
			{
				DebugConsole.Log(string.Format("MovePathBehaviour {0} MoveToPos _targetDirection {1}", base.tag, this._targetDirection));
			}
			// Same attack gating as HandleMovePathFinding: a combo that refuses move input leaves
			// the object where it is.
			if (this.moveable_obj.IsAttackState())
			{
				if (this.moveable_obj.isAcceptableMoveInputInCombo)
				{
					this.moveable_obj.ResetAttackState(this.blendOutTime);
				}
				else
				{
					return;
				}
			}
			this.startMove(this.blendOutTime);
			// Move requests are sent here only under server control and for objects owned by the
			// local PC.
			if (JDConfig.Instance.IsServerControl() && this.moveable_obj.IsOwnedByLocalPC())
			{
				Network.Instance.SendMoveReq(base.transform.position, this._moveDestPos, this._runSpeed, this.moveable_obj.GetObjectId());
			}
		}
	}

	public void startMove(float blendOutTime)
	{
		// Stopping by name only affects coroutines started by the string "MoveToIdle". Dropping
		// the blend time to 0 makes the run begin immediately when leaving that transition.
		if (this.moveable_obj.isMoveToIdleTransit())
		{
			base.StopCoroutine("MoveToIdle");
			blendOutTime = 0f;
		}
		this.moveable_obj.SetRunAniAndState(blendOutTime);
	}

	protected float XZSqrMagnitude(Vector3 a, Vector3 b)
	{
		float dx = b.x - a.x;
		float dz = b.z - a.z;
		return dx * dx + dz * dz;
	}

	/// <summary>
	/// Returns a point on segment a→b at p's height, ahead of p's projection by whatever part of
	/// forwardLook is left after p's distance from the segment. With a=(0,0,0), b=(10,0,0),
	/// p=(2,0,0.5) and forwardLook 1: factor 0.2, distance 0.5, look-ahead 0.5, offset 0.25, result
	/// (2.5,0,0). A zero-length segment returns a.
	/// </summary>
	protected Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
	{
		a.y = p.y;
		b.y = p.y;
		float magnitude = (a - b).magnitude;
		if (magnitude == 0f)
		{
			return a;
		}
		float factor = Mathf.Clamp01(Pathfinding.VectorMath.ClosestPointOnLineFactor(a, b, p));
		Vector3 closest = (b - a) * factor + a;
		float distance = (closest - p).magnitude;
		// If p is forwardLook or more from the segment, the look-ahead is 0 and the target is the
		// closest point itself, which steers back onto the path.
		float lookAhead = Mathf.Clamp(this.forwardLook - distance, 0f, this.forwardLook);
		float offset = lookAhead / magnitude;
		offset = Mathf.Clamp(offset + factor, 0f, 1f);
		return (b - a) * offset + a;
	}

	/// <summary>
	/// Returns a per-second velocity along the current facing, so turning is left to the rotation
	/// in UpdateMovement.
	/// </summary>
	protected Vector3 CalculateVelocity()
	{
		if (this._foundPath.Count == 0)
		{
			return Vector3.zero;
		}
		Vector3 position = base.transform.position;
		if (this._foundPath.Count == 1)
		{
			// A one-point path gets the current position inserted as its start, so there is always
			// a segment from index-1 to index.
			this._foundPath.Insert(0, position);
		}
		if (this._currWayPointIndex >= this._foundPath.Count)
		{
			this._currWayPointIndex = this._foundPath.Count - 1;
		}
		if (this._currWayPointIndex <= 1)
		{
			this._currWayPointIndex = 1;
		}
		// Skips waypoints within pickNextWaypointDist horizontally but never the last one. Each
		// advance calls MoveAvatar, which may start the run again and send a move request.
		while (this._currWayPointIndex < this._foundPath.Count - 1)
		{
			float sqrDist = this.XZSqrMagnitude(this._foundPath[this._currWayPointIndex], position);
			if (sqrDist >= this.pickNextWaypointDist * this.pickNextWaypointDist)
			{
				break;
			}
			this.lastFoundWaypointPosition = position;
			this.lastFoundWaypointTime = Time.time;
			this._currWayPointIndex++;
			this.MoveAvatar(this._foundPath[this._currWayPointIndex], false);
		}
		Vector3 targetPoint = this.CalculateTargetPoint(position, this._foundPath[this._currWayPointIndex - 1], this._foundPath[this._currWayPointIndex]);
		Vector3 direction = targetPoint - position;
		direction.y = 0f;
		float magnitude = direction.magnitude;
		// Slows near the target point: 0.3 units left with slowdownDistance 0.6 gives a factor of
		// 0.5.
		float slowdown = Mathf.Clamp01(magnitude / this.slowdownDistance);
		this._targetDirection = direction;
		this._moveDestPos = targetPoint;
		// Arrival only counts on the last segment within endReachedDistance. Following then ends
		// and the velocity is zero.
		if (this._currWayPointIndex == this._foundPath.Count - 1 && magnitude <= this.endReachedDistance)
		{
			if (this._isMoveAlongPath)
			{
				this.ResetPathFinding();
			}
			return Vector3.zero;
		}
		Vector3 forward = base.transform.forward;
		float dot = Vector3.Dot(direction.normalized, forward);
		float speed = this._moveSpeed * Mathf.Max(dot, this.minMoveScale) * slowdown;
		if (Time.deltaTime > 0f)
		{
			// Caps speed so one frame covers at most half the remaining distance. With 1 unit left
			// and deltaTime 0.02 the cap is 25 units per second.
			speed = Mathf.Clamp(speed, 0f, magnitude / (Time.deltaTime * 2f));
		}
		return forward * speed;
	}

    public void moveWithCollisionCheck(Vector3 movement, bool checkCollision)
    {
        // During ring-out the object moves freely, with no collision checks.
        if (this.moveable_obj.IsRingOutState())
        {
            base.transform.position += movement;
        }
        else
        {
            this.moveable_obj.prevPos = base.transform.position;
            base.transform.Translate(movement, Space.World);
            RaycastHit raycastHit;
            bool flag = false;
            // Casts from the old position along the step, at least 0.1 long. A hit on any of the
            // four collision layers undoes the step.
            if (Physics.Raycast(this.moveable_obj.prevPos, movement.normalized, out raycastHit, Mathf.Max(0.1f, movement.magnitude), TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask | TorchCharacterController.pcCheckVerticalCollisionLayerMask))
            {
                base.transform.position = this.moveable_obj.prevPos;
                flag = true;
            }
            if (this.last_move_enable_position == Vector3.zero)
            {
                this.last_move_enable_position = base.transform.position;
                this.wall_front_tick = 0;
            }
            else if (flag || ((movement - Vector3.zero).sqrMagnitude > float.Epsilon && (base.transform.position - this.moveable_obj.prevPos).sqrMagnitude < float.Epsilon))
            {
                float num = this._moveSpeed * Time.deltaTime;
                if (!Physics.Raycast(base.transform.position, base.transform.right, out raycastHit, num, TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask | TorchCharacterController.pcCheckVerticalCollisionLayerMask))
                {
                    base.transform.position += num * base.transform.right;
                    this.wall_front_tick = 0;
                }
                else if (!Physics.Raycast(base.transform.position, -base.transform.right, out raycastHit, Mathf.Max(0.1f, movement.magnitude), TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask | TorchCharacterController.pcCheckVerticalCollisionLayerMask))
                {
                    base.transform.position += num * -base.transform.right;
                    this.wall_front_tick = 0;
                }
                else
                {
                    this.wall_front_tick++;
                    // The eleventh consecutive fully blocked call resets path following.
                    if (this.wall_front_tick > 10)
                    {
                        this.ResetPathFinding();
                    }
                }
            }
            else
            {
                this.wall_front_tick = 0;
                this.last_move_enable_position = base.transform.position;
            }
            // Slides along the wall the controller last hit. Normal × up is horizontal and lies
            // along the wall, and it is flipped to agree with _targetDirection. The object goes
            // back to prevPos and moves 85% of a speed step. That move is undone if a ray finds an
            // obstacle within it.
            if (!checkCollision && this.moveable_obj.IsMoveStateAndNotHit())
            {
                Vector3 normalized = Vector3.Cross(this.moveable_obj.colliderHit.normal, Vector3.up);
                normalized.y = 0f;
                if (Vector3.Dot(this._targetDirection, normalized) < 0f)
                {
                    normalized = -normalized;
                }
                this._isMoveAdjusting = true;
                base.transform.position = this.moveable_obj.prevPos;
                Vector3 b = normalized.normalized;
                float d = 0.85f * this._moveSpeed * Time.deltaTime;
                this._charController.Move(d * b);
                if (Physics.Raycast(this.moveable_obj.prevPos, b, out raycastHit, d, TorchCharacterController.bgObjLayerMask | TorchCharacterController.bgVerticalCollisionLayerMask | TorchCharacterController.bgDynamicObstacleLayerMask | TorchCharacterController.pcCheckVerticalCollisionLayerMask))
                {
                    base.transform.position = this.moveable_obj.prevPos;
                }
                this.moveable_obj.moveStucked = false;
            }
            this._isMoveAdjusting = false;
        }
    }

	private void MoveTo()
	{
		if (!this.moveable_obj.IsRunningState())
		{
			return;
		}
		// Waypoints are followed only for the local PC under auto control or for other objects. A
		// manually controlled local PC walks straight along _targetDirection.
		if (this._isMoveAlongPath && (ObjectManager.Instance.GetLocalPCController().IsAutoControl() || !this.moveable_obj.IsLocalPC()))
		{
			Vector3 movement = this.CalculateVelocity();
			this.moveWithCollisionCheck(movement * Time.deltaTime, false);
		}
		else
		{
			float d = this._moveSpeed * Time.deltaTime;
			this.moveWithCollisionCheck(d * this._targetDirection, false);
		}
	}

	public void UpdateMovement()
	{
		if (this.moveable_obj.IsRunningState())
		{
			// Re-checks the target first, so a request for a moved target is made before this
			// frame's movement.
			this.ReCheckTargetMovement();
            if (this.target_mob != null && UnityUtil.ColliderContactCheck(base.transform, this.target_mob.transform, 0.1f))
            {
                this.ResetPathFinding();
            }
            // Five consecutive frames without movement while moving toward a reachable target mark
            // the target unreachable.
            if (this.is_path_to_target_enable && this.IsMoving())
            {
                if ((this.last_move_position - base.transform.position).sqrMagnitude < float.Epsilon)
                {
                    this.move_check_count++;
                    if (this.move_check_count > 4)
                    {
                        this.is_path_to_target_enable = false;
                    }
                }
                else
                {
                    this.move_check_count = 0;
                }
            }
            this.last_move_position = base.transform.position;
			if (this._targetDirection.sqrMagnitude > Mathf.Epsilon)
			{
				// rotateSpeed is in degrees per second; Mathf.Deg2Rad converts it to radians for
				// RotateTowards.
				this._moveDirection = Vector3.RotateTowards(this._moveDirection, this._targetDirection, this.moveable_obj.rotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 1000f);
			}
			// Eases toward run speed scaled by MoveSpeedFactor.
			this._moveSpeed = Mathf.Lerp(this._moveSpeed, this.moveable_obj.MoveSpeedFactor * this._runSpeed, this.moveable_obj.speedSmoothing * Time.deltaTime);
			// Faces along the smoothed move direction. MoveTo then moves along this facing.
			base.transform.rotation = Quaternion.LookRotation(this._moveDirection);
			this.MoveTo();
		}
		else if (this.moveable_obj.IsIdleState())
		{
			// Speed drops to zero at once in idle instead of easing down.
			this._moveSpeed = 0f;
		}
	}

	private void ReCheckTargetMovement()
	{
		// Re-paths when the target's collider position has moved more than 2 units (squared 4)
		// from the last requested target. PathStart's throttle still applies.
		if (this.target_character != null && (UnityUtil.GetSafeColliderPos(this.target_character) - this.last_target_path_pos).sqrMagnitude > 4f)
		{
			this.PathStart(this.target_character);
		}
	}

	public void OnDisable()
	{
		// Releases the claimed path so it is not held while the component is disabled.
		if (this.prev_path != null)
		{
			this.prev_path.Release(this, false);
		}
		this.prev_path = null;
	}
}
