// Stand-in for the A* Pathfinding Project 3.x (Seeker, AstarPath, Path, VectorMath): no graph is
// scanned, so every path is the straight line from the start to the end point.
using System.Collections.Generic;
using UnityEngine;

public delegate void OnPathDelegate(Pathfinding.Path p);

public enum PathLog { None, Normal, OnlyErrors }

/// <summary>The scene's path finder; active while one is in the scene.</summary>
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public PathLog logPathResults = PathLog.Normal;

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this)
			active = null;
	}

	/// <summary>Rebuilds the graphs (there are none: paths are straight lines).</summary>
	public void Scan()
	{
	}

	/// <summary>Searches p: the straight line from its start to its end point.</summary>
	public static void StartPath(Pathfinding.Path p, bool pushToFront = false)
	{
		p.vectorPath.Clear();
		p.vectorPath.Add(p.startPoint);
		p.vectorPath.Add(p.endPoint);
	}

	/// <summary>Waits until p is searched; StartPath searches at once.</summary>
	public static void WaitForPath(Pathfinding.Path p)
	{
	}
}

/// <summary>Finds paths for the object it sits on.</summary>
public class Seeker : MonoBehaviour
{
	/// <summary>A path not yet searched: its vectorPath is empty.</summary>
	public Pathfinding.Path GetNewPath(Vector3 start, Vector3 end)
	{
		return new Pathfinding.Path { startPoint = start, endPoint = end };
	}

	/// <summary>Finds the path from start to end and hands it to callback.</summary>
	public Pathfinding.Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
	{
		Pathfinding.Path p = GetNewPath(start, end);
		AstarPath.StartPath(p);
		if (callback != null)
			callback(p);
		return p;
	}
}

namespace Pathfinding
{
	public class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		public Vector3 startPoint;
		public Vector3 endPoint;
		public bool error;

		readonly List<object> m_claimedBy = new List<object>();

		/// <summary>Marks the path as kept by o, so it is not reused until o releases it.</summary>
		public void Claim(object o)
		{
			m_claimedBy.Add(o);
		}

		public void Release(object o, bool silent = false)
		{
			if (!m_claimedBy.Remove(o) && !silent)
				Debug.LogWarning("Path released by an object that did not claim it");
		}
	}

	public static class VectorMath
	{
		/// <summary>
		/// Where the point nearest to point lies on the line through lineStart and lineEnd, as a
		/// factor of the segment (0 at lineStart, 1 at lineEnd, unclamped).
		/// </summary>
		public static float ClosestPointOnLineFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			Vector3 dir = lineEnd - lineStart;
			float sqr = dir.sqrMagnitude;
			if (sqr <= 0.000001f)
				return 0f;
			return Vector3.Dot(point - lineStart, dir) / sqr;
		}
	}
}
