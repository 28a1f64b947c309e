/*
 * Base for components that EffectFactory pools. ReuseState marks copies made for the pool,
 * _doNotReuse excludes a prefab from pooling, and Recycle, Replay and Preload are the hooks the
 * factory calls.
 */
using UnityEngine;
using System.Collections;

public class ReusableBehaviour : MonoBehaviour {

    public bool _doNotReuse = false;

    private bool _reuseState = false;


	public virtual void Recycle() {
		gameObject.SetActive(false);
        StopCoroutine("Process_Return");
	}

	public virtual void Replay() {
		gameObject.SetActive(true);
	}

	public bool ReuseState {
		get {
			return _reuseState;
		}
		set {
			_reuseState = value;
		}
	}
    /// <summary>
    /// Started by name elsewhere; Recycle stops it by the same name.
    /// </summary>
    public IEnumerator Process_Return(float t)
    {
        yield return new WaitForSeconds(t);

        EffectFactory.Instance.ReturnObject(gameObject);
    }


    public virtual void Preload( Vector3 dummyPos, Quaternion dummyRot, bool checkDup = false) { 
    }
}
