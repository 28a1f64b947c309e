// Stand-ins for the motion helpers the game calls: RootMotionComputer (root motion from the
// legacy animation; animation is inert here, so the motion is zero), iTween and iTweenPath
// (tweens, run through EZ GUI's animator), and SkinnedMeshTools (moving a skinned part onto a
// skeleton, here a plain object under the parent).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum RootMotionComputationMode { ZTranslation, XZTranslation, XYZTranslation }

public class RootMotionComputer : MonoBehaviour
{
	public Transform pelvis;
	public bool applyMotion = true;
	public bool isManagedExternally;
	public bool computeRotation;
	public RootMotionComputationMode computationMode;
	public Vector3 deltaPosition;
	public Quaternion deltaRotation = Quaternion.identity;

	public void Initialize()
	{
		deltaPosition = Vector3.zero;
		deltaRotation = Quaternion.identity;
	}

	/// <summary>The root's motion since the last frame: none, as no animation moves the bones.</summary>
	public void ComputeRootMotion()
	{
		deltaPosition = Vector3.zero;
		deltaRotation = Quaternion.identity;
	}
}

public static class iTween
{
	/// <summary>Key, value, key, value... into a table.</summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			h[args[i]] = args[i + 1];
		return h;
	}

	/// <summary>Moves target to args["position"] (world space) over args["time"] seconds.</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		if (target == null || !args.ContainsKey("position"))
			return;
		Vector3 dest = (Vector3)args["position"];
		if (target.transform.parent != null)
			dest = target.transform.parent.InverseTransformPoint(dest);
		float time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		AnimatePosition.Do(target, EZAnimation.ANIM_MODE.To, dest, EZAnimation.linear, time);
	}
}

public class iTweenPath : MonoBehaviour
{
	static readonly Dictionary<string, iTweenPath> s_paths = new Dictionary<string, iTweenPath>();

	public string pathName = string.Empty;
	public List<Vector3> nodes = new List<Vector3>();

	void OnEnable()
	{
		s_paths[pathName] = this;
	}

	void OnDisable()
	{
		if (s_paths.ContainsKey(pathName) && s_paths[pathName] == this)
			s_paths.Remove(pathName);
	}

	/// <summary>The nodes of the path of that name in the scene; empty when there is none.</summary>
	public static Vector3[] GetPath(string requestedName)
	{
		iTweenPath p;
		if (requestedName != null && s_paths.TryGetValue(requestedName, out p) && p != null)
			return p.nodes.ToArray();
		return new Vector3[0];
	}
}

public static class SkinnedMeshTools
{
	/// <summary>An object for the part under parent, its renderer rooted at rootBone.</summary>
	public static GameObject ProcessBonedObject(SkinnedMeshRenderer thisRenderer, Transform rootBone, Transform parent)
	{
		GameObject go = new GameObject(thisRenderer.gameObject.name);
		go.transform.parent = parent;
		go.AddComponent<SkinnedMeshRenderer>().rootBone = rootBone;
		return go;
	}
}
