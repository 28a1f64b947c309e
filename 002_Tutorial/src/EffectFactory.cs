/*
 * Pools effect instances per prefab so they can be borrowed, returned and reused instead of
 * rebuilt. BorrowObject pops an inactive copy from the stack keyed by the prefab's instance ID, or
 * builds one through NsEffectManager and tags it with a ReuseMarkScript holding that ID, then
 * activates and replays it. ReturnObject reads the tag, resets particles and ReusableBehaviour
 * components, deactivates the object and pushes it back. PreloadObject fills a pool ahead of time
 * through the same steps. A prefab counts as reusable only when its root has a ReusableBehaviour
 * without _doNotReuse; other prefabs are plainly instantiated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Each stack holds inactive copies of one prefab, so the most recently returned copy is served
/// first.
/// </summary>
public class EffectFactory : MonoBehaviour {
    // pooling system using generic objects
	Dictionary< int, Stack<GameObject> > _objPoolDic = new Dictionary<int, Stack<GameObject> >();


    private static EffectFactory _instance = null;
    /// <summary>
    /// Finds a factory in the scene, or creates one on a new object; the second lookup picks up the
    /// component just added.
    /// </summary>
    public static EffectFactory Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(EffectFactory)) as EffectFactory;
                if (_instance == null) {
                    GameObject obj = new GameObject("EffectFactory");
                    obj.AddComponent<EffectFactory>();
                    _instance = FindObjectOfType(typeof(EffectFactory)) as EffectFactory;
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// With a null prefab nothing happens. For a reusable prefab, one new copy ends up inactive in
    /// the pool.
    /// </summary>
    public void PreloadObject(Transform prefab, Vector3 position, Quaternion rotation, bool checkDup = false) {
		if (null == prefab) {
			return;
		}
		// preload for object have no reusablebehavior script
		if (false == IsReusable(prefab)) {
			// For a non-reusable prefab, the temporary copy only runs its quality decision and is
			// then destroyed, so nothing is pooled.
			Transform temp = Instantiate(prefab, position, rotation) as Transform;
			if (null == temp) {
				return;
			}
            TorchEffectQuality tempQuality = temp.GetComponent<TorchEffectQuality>();
            if (null != tempQuality) {
                tempQuality.DecideQuality(true);
            }
            Destroy(temp.gameObject);
			return;
		}

        // With checkDup, an existing pooled copy counts as preloaded; popping it to check removes
        // it, so a found copy is pushed straight back onto its stack.
        if (checkDup) {
            GameObject pooled = getObjectFromPool(prefab.GetInstanceID());
            if (null != pooled) {
                _objPoolDic[prefab.GetInstanceID()].Push(pooled);
                return;
            }
        }

		// The copy is built and tagged the same way BorrowObject does it, and then ReturnObject
		// resets it and stores it inactive.
		GameObject obj = NsEffectManager.CreateReplayEffect(prefab.gameObject);
		// attach reuse tag
		ReuseMarkScript mark = obj.GetComponent<ReuseMarkScript>();
		if (null == mark) {
			mark = obj.AddComponent<ReuseMarkScript>();

		}
		mark.PrefabId = prefab.GetInstanceID();
        TorchEffectQuality quality = obj.GetComponent<TorchEffectQuality>();
        if (null != quality) {
            quality.DecideQuality(true);
        }
        // This includes inactive children. With ReuseState true, Start in those behaviours leaves
        // playback to Replay, as IsForReuse reports.
        ReusableBehaviour[] behaviors = obj.GetComponentsInChildren<ReusableBehaviour>(true);
		foreach (ReusableBehaviour behavior in behaviors) {
			behavior.ReuseState = true;
			behavior.Preload(position, rotation);
		}

		ReturnObject(obj);
	}


    /// <summary>
    /// Both reused and newly built copies are activated and replayed. The caller keeps the object
    /// until it is handed to ReturnObject.
    /// </summary>
    public GameObject BorrowObject(Transform prefab) {
        if ( null == prefab ) {
            return null;
        }

        GameObject result = null;

        if (IsReusable(prefab)) {
            result = getObjectFromPool(prefab.GetInstanceID());
            if (null == result) {
                result = NsEffectManager.CreateReplayEffect(prefab.gameObject);
                if (null == result) {
                    // If NsEffectManager yields nothing, a plain copy without a ReuseMarkScript is
                    // returned, so ReturnObject takes its unmarked branch for it.
                    return ((Transform)Instantiate(prefab)).gameObject;
                }
                ReuseMarkScript mark = result.GetComponent<ReuseMarkScript>();
                if (null == mark) {
                    mark = result.AddComponent<ReuseMarkScript>();
                    
                }
                mark.PrefabId = prefab.GetInstanceID();

                ReusableBehaviour[] behaviors = result.GetComponentsInChildren<ReusableBehaviour>(true);
                foreach (ReusableBehaviour behavior in behaviors) {
                    behavior.ReuseState = true;
                }
            }

            result.SetActive(true);

            NsEffectManager.RunReplayEffect(result, true);

        }
        else {
            result = ((Transform)Instantiate(prefab)).gameObject;
        }
        return result;
    }

    /// <summary>
    /// Works like the overload above, but sets position and rotation before activation so the
    /// effect starts at the requested pose.
    /// </summary>
    public GameObject BorrowObject(Transform prefab, Vector3 position, Quaternion rotation) {
        if ( null == prefab ) {
            return null;
        }

        GameObject result = null;

        if (IsReusable(prefab)) {
            result = getObjectFromPool(prefab.GetInstanceID());
            if (null == result) {
                result = NsEffectManager.CreateReplayEffect(prefab.gameObject);
                if ( null == result ) {
                    return ((Transform)Instantiate(prefab, position, rotation)).gameObject;
                }
                ReuseMarkScript mark = result.GetComponent<ReuseMarkScript>();
                if (null == mark) {
                    mark = result.AddComponent<ReuseMarkScript>();
                    
                }
                mark.PrefabId = prefab.GetInstanceID();
                ReusableBehaviour[] behaviors = result.GetComponentsInChildren<ReusableBehaviour>(true);
                foreach (ReusableBehaviour behavior in behaviors) {
                    behavior.ReuseState = true;
                }
            }
            
            result.transform.position = position;
            result.transform.rotation = rotation;
            result.SetActive(true);

            NsEffectManager.RunReplayEffect(result, true);

            return result;
        }
        return ((Transform)Instantiate(prefab, position, rotation)).gameObject;
    }

	/// <summary>
	/// A nonzero prefab ID from the tag selects the pool; its stack is created on first use.
	/// </summary>
	public void ReturnObject(GameObject obj) {
		int instanceId = GetPrefabId(obj);
		if (0 != instanceId) {
			Stack<GameObject> objects;
			if (_objPoolDic.ContainsKey(instanceId)) {
				objects = _objPoolDic[instanceId];
			}
			else {
				objects = new Stack<GameObject>();
				_objPoolDic.Add(instanceId, objects);
			}
			
			// reset particle system
			ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>(true);
			// Particle systems are rewound, stopped and cleared so a reused copy starts with no
			// leftover particles.
			foreach (ParticleSystem particle in particles) {
				particle.time = 0f;
				particle.Stop();
				particle.Clear();
			}
			ParticleEmitter[] emmiters = obj.GetComponentsInChildren<ParticleEmitter>(true);
			foreach (ParticleEmitter emmiter in emmiters) {
				emmiter.emit = false;
				emmiter.ClearParticles();
			}
            ReusableBehaviour[] behaviors = obj.GetComponentsInChildren<ReusableBehaviour>(true);
			foreach (ReusableBehaviour behavior in behaviors) {
				behavior.Recycle();
			}
			
			// This runs after Recycle, so the object ends up inactive even when an override such
			// as DisableThisTime.Recycle reactivates it. Detaching keeps the pooled copy from
			// being destroyed along with a former parent.
			obj.transform.parent = null;
			obj.SetActive(false);
			objects.Push(obj);
		}
		else {
			// For an untagged object, only the root's ReusableBehaviour is checked. It is
			// destroyed unless that component has ReuseState true, in which case it is only
			// deactivated and is not pooled.
			ReusableBehaviour behavior = obj.GetComponent<ReusableBehaviour>();
			if (null == behavior || false == behavior.ReuseState) {
				Destroy(obj);
			}
			else {
				obj.SetActive(false);
			}
		}
	} 
	
	/// <summary>
	/// Returns 0 when the object has no ReuseMarkScript; ReturnObject treats 0 as untagged.
	/// </summary>
	public int GetPrefabId(GameObject obj) {
		ReuseMarkScript mark = obj.GetComponent<ReuseMarkScript>();
		if (mark) {
			return mark.PrefabId;
		}
		return 0;
	}
	
	/// <summary>
	/// Only the prefab's root object is checked, so a ReusableBehaviour on a child alone does not
	/// make it reusable.
	/// </summary>
	public bool IsReusable(Transform prefab) {
		ReusableBehaviour behavior = prefab.GetComponent<ReusableBehaviour>();
		return (null != behavior) && (false == behavior._doNotReuse);
	}
	
	/// <summary>
	/// Returns null when the prefab has no stack yet or its stack is empty; otherwise it pops,
	/// which removes the copy from the pool.
	/// </summary>
	private GameObject getObjectFromPool(int instanceId) {
		if (_objPoolDic.ContainsKey(instanceId)) {
			Stack<GameObject> objects = _objPoolDic[instanceId];
			if (objects.Count > 0) {
				return objects.Pop();
			}
			else {
				return null;
			}
		}
		else {
			return null;
		}
	}

	public static void ReplayRecursively(Transform obj) {
		ReplayRecursively(obj.gameObject);
	}
	
	/// <summary>
	/// Replays depth first, first the behaviours on this object and then each child's subtree in
	/// child order, including inactive children.
	/// </summary>
	public static void ReplayRecursively(GameObject obj) {
        ReusableBehaviour[] behaviors = obj.GetComponents<ReusableBehaviour>();
		foreach (ReusableBehaviour behavior in behaviors) {
			behavior.Replay();
		}
		for (int i = 0; i < obj.transform.childCount; ++i) {
			ReplayRecursively(obj.transform.GetChild(i).gameObject);
		}
	}

	
	/// <summary>
	/// Reads only the first ReusableBehaviour on the root and returns false when there is none.
	/// </summary>
	public static bool IsForReuse(GameObject obj) {
        ReusableBehaviour behavior = obj.GetComponent<ReusableBehaviour>();
		if (null == behavior) {
			return false;
		}
		return behavior.ReuseState;
	}
	
}
