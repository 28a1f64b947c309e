/*
 * Walks the local player to pos using path finding. preparePath finds the player's controller and
 * adds a Seeker once. It then finds the ground point under pos and requests a path asynchronously.
 * OnPathComplete stores the path and sends the player to the first waypoint. Update keeps retrying
 * preparation until a request is made, then advances through the waypoints and calls End after the
 * last one.
 */
using System;
using UnityEngine;

namespace Tutorial
{
	public class ForceMoveAction : ActionBase
	{
		/// <summary>
		/// This is a ground-plane target: x maps to world X and y maps to world Z.
		/// </summary>
		public Vector2 pos;

		private bool _isPrepared = false;
        private Seeker _pathFinderLogic;
        private TorchPCLocalController localPCCtrl;
        private Pathfinding.Path _foundPath;
		/// <summary>
		/// A value of -1 means there are no waypoints to follow yet.
		/// </summary>
		private int _currWayPointIndex = -1;

		public ForceMoveAction()
		{}

		public override void Start ()
		{
			preparePath();

			base.Start();
		}

		/// <summary>
		/// Returns false while there is no local controller or the downward ray misses. Update
		/// calls it again each frame until it succeeds.
		/// </summary>
		private bool preparePath()
		{
			if (_isPrepared)
			{
				return true;
			}

			if (null==localPCCtrl)
			{
				localPCCtrl = ObjectManager.Instance.GetLocalPCController();
				if (null==localPCCtrl)
				{
					return false;
				}
			}

			if (null == _pathFinderLogic)
            {
				_pathFinderLogic  = localPCCtrl.gameObject.AddComponent<Seeker>();
            }
			
            // The ray starts at height 10 and points down, so it only finds background ground
            // below that height.
            Vector3 playerDestPos = new Vector3(pos.x, 10f, pos.y); //윗 방향으로 쏴서 높이를 정해주는 편법 수단.
            RaycastHit hitInfo;
            if (Physics.Raycast(playerDestPos, Vector3.down, out hitInfo, Mathf.Infinity, TorchCharacterController.bgLayerMask))
            {
            	// This is set before the path arrives, so Update does not issue a second request
            	// while one is pending.
            	_isPrepared = true;
            	playerDestPos = hitInfo.point;
            	_pathFinderLogic.StartPath(localPCCtrl.transform.position, playerDestPos, OnPathComplete);
            	return true;
            }

            return false;
		}

		private void OnPathComplete(Pathfinding.Path path)
		{
			// On a path error, the flag is cleared and a new request goes out at once. This
			// repeats until a path succeeds or the raycast fails.
			if (path.error)
			{
				_isPrepared = false;
				preparePath();
				return;
			}

			_foundPath = path;

			// An empty path leaves the index at -1. HandleMovePathFinding then returns false and
			// Update returns false.
			if (_foundPath.vectorPath.Count > 0)
			{
				_currWayPointIndex = 0;
				localPCCtrl.MoveToPos(_foundPath.vectorPath[_currWayPointIndex], true);
			}

		}

		// return false if nothing processed.(ex. no way path)
		private bool HandleMovePathFinding()
		{
			if (-1 == _currWayPointIndex)
			{
				return false;
			}

			float moveSpeed = localPCCtrl._animContext.runSpeed;
			Vector3 wayPoint = _foundPath.vectorPath[_currWayPointIndex];
			float movingAmount = moveSpeed * Time.deltaTime;
			var diffVec = wayPoint - localPCCtrl.transform.position;
			diffVec.y = 0;
			var estimateDiffVec = wayPoint - (localPCCtrl.transform.position + movingAmount * localPCCtrl.transform.forward);
			estimateDiffVec.y = 0;

			// A waypoint counts as reached within 0.2 seconds of running distance horizontally;
			// runSpeed 5 gives 1 unit. It also counts as reached once the dot of the current and
			// predicted offsets drops below -0.97, meaning the next step passes it.
			float feasibleDist = 0.2f * moveSpeed;
			
			if (diffVec.sqrMagnitude < feasibleDist * feasibleDist
				|| Vector3.Dot(diffVec, estimateDiffVec) < -0.97f)
			{
				_currWayPointIndex++;
				// After the last waypoint, End runs and no further move is issued.
				if (_currWayPointIndex == _foundPath.vectorPath.Count)
				{
					End();
					return true;
				}
				localPCCtrl.MoveToPos(_foundPath.vectorPath[_currWayPointIndex], true);
			}

			return true;
		}

		public override bool Update()
		{
			if (!_isPrepared)
			{
				preparePath();
			}

			if (null == _foundPath)
			{
				return false;
			}

			if (!HandleMovePathFinding())
			{
				return false;
			}
			return base.Update();
		}
	}
}
