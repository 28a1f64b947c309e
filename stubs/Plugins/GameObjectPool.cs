// Stand-in for the GameObjectPool utility: a pool of clones of one prefab. Spawn hands out an idle
// clone (or a new one), Destroy takes a clone back and deactivates it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool
{
	readonly Transform m_prefab;
	readonly Action<GameObject> m_setActive;
	readonly bool m_setActiveRecursively;
	readonly Stack<GameObject> m_available = new Stack<GameObject>();
	readonly List<GameObject> m_spawned = new List<GameObject>();

	public GameObjectPool(Transform prefab, uint initialCapacity, Action<GameObject> setActive, bool setActiveRecursively)
	{
		m_prefab = prefab;
		m_setActive = setActive;
		m_setActiveRecursively = setActiveRecursively;
	}

	/// <summary>Idle clones ready to spawn.</summary>
	public int numAvailable
	{
		get { return m_available.Count; }
	}

	public GameObject Spawn(Vector3 position, Quaternion rotation)
	{
		GameObject go = null;
		while (go == null && m_available.Count > 0)
			go = m_available.Pop();
		if (go == null)
			go = ((Transform)UnityEngine.Object.Instantiate(m_prefab, position, rotation)).gameObject;
		go.transform.position = position;
		go.transform.rotation = rotation;
		m_spawned.Add(go);
		SetActive(go, true);
		return go;
	}

	/// <summary>Takes a clone of this pool back; false for any other object.</summary>
	public bool Destroy(GameObject target)
	{
		if (!m_spawned.Remove(target))
			return false;
		SetActive(target, false);
		m_available.Push(target);
		return true;
	}

	/// <summary>Takes every spawned clone back, or destroys them when destroy is set.</summary>
	public void DestroyAll(bool destroy)
	{
		foreach (GameObject go in m_spawned.ToArray())
		{
			if (destroy)
			{
				m_spawned.Remove(go);
				if (go != null)
					UnityEngine.Object.Destroy(go);
			}
			else
				Destroy(go);
		}
	}

	/// <summary>Forgets every clone, destroying them when destroy is set.</summary>
	public void Clear(bool destroy)
	{
		if (destroy)
		{
			foreach (GameObject go in m_spawned)
				if (go != null)
					UnityEngine.Object.Destroy(go);
			foreach (GameObject go in m_available)
				if (go != null)
					UnityEngine.Object.Destroy(go);
		}
		m_spawned.Clear();
		m_available.Clear();
	}

	void SetActive(GameObject go, bool active)
	{
		if (m_setActive != null && active)
			m_setActive(go);
		else if (m_setActiveRecursively)
			go.SetActiveRecursively(active);
		else
			go.SetActive(active);
	}
}
