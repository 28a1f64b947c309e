/*
 * Provides static helpers for Unity scenes: searching, showing and destroying a transform's direct
 * children, rough collider distance checks, a floor raycast and delayed callbacks. Delays run as
 * coroutines on one persistent TempDisapsable host that is created on first use. A callback fires
 * only if its reference object still reports disposed as false when the wait ends. UnityExpand
 * adds single-axis local position setters, component lookups cached through UnityComponentFinder,
 * and a depth-first name search over a whole hierarchy.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Collections;
using UnityEngine;

public class UnityUtil
{
	private const int bgLayer = 10;
	/// <summary>
	/// The mask is 1 &lt;&lt; 10 = 1024, so IsInFloor's raycast hits only colliders on layer 10.
	/// </summary>
	private const int bgLayerMask = (1 << bgLayer);

	public interface DisposableObject : IDisposable
	{
		/// <summary>
		/// The delay coroutines read this just before firing, and true cancels the callback.
		/// </summary>
		bool disposed { get; }
	}

	public class TempDisapsable : MonoBehaviour, IDisposable, DisposableObject
	{
		public void Awake()
		{
			// Keeps the shared coroutine host alive across scene loads so pending delays are not
			// cut off.
			DontDestroyOnLoad(this);
		}

		public bool disposed
		{
			get
			{
				// The host never reports disposed and its Dispose does nothing, so callbacks bound
				// to it always fire once their wait ends.
				return false;
			}
		}
		public void Dispose()
		{

		}
	}

	static TempDisapsable _temp_disposiable;
	public static TempDisapsable temp_disposiable
	{
		get
		{
			// The host is built lazily, and if it has been destroyed, Unity's null comparison
			// makes the next access build a new one.
			if (_temp_disposiable == null)
			{
				GameObject obj = new GameObject("temp_disposiable");
				_temp_disposiable = obj.AddComponent<TempDisapsable>();
			}
			return _temp_disposiable;
		}
	}

	public static Coroutine StartCoroutineGlobal( IEnumerator routine )
    {
        // Lets static code run a coroutine without a MonoBehaviour of its own, and the routine
        // lives as long as the shared host.
        return temp_disposiable.StartCoroutine( routine );
    }
    
    public static Transform FindChild( Transform parent, string childName )
    {
        // Checks direct children only, not deeper descendants, and the first match in sibling
        // order wins.
        int childrenCount = parent.childCount;

        for (int i = 0; i < childrenCount; i++)
        {
            Transform child = parent.GetChild(i);
            if( child.name == childName )
            {
               return child;
            }
        }

        return null;
    }

	public static T FindChild<T>(Transform parent) where T : Component
	{
		int childrenCount = parent.childCount;

		for (int i = 0; i < childrenCount; i++)
		{
			Transform child = parent.GetChild(i);
			// Returns the first direct child in sibling order that has a T; the parent itself is
			// not checked.
			T find = child.GetComponent<T>();
			if (find != null)
			{
				return find;
			}
		}

		return null;
	}

	public static Transform[] FindChildren(Transform parent, string childName)
    {
        // Collects every direct child with that name, and returns an empty array when none match.
        List<Transform> search_list = new List<Transform>() ;

        int childrenCount = parent.childCount;

        for (int i = 0; i < childrenCount; i++)
        {
            Transform child = parent.GetChild(i);
            if(child.name == childName)
            {
                search_list.Add(child) ;
            }
        }

        return search_list.ToArray() ;
    }

	public static T[] FindChildren<T>(Transform parent) where T : Component
	{
		List<T> search_list = new List<T>();

		int childrenCount = parent.childCount;

		for (int i = 0; i < childrenCount; i++)
		{
			Transform child = parent.GetChild(i);
			// Takes at most one T from each child, because GetComponent returns a single
			// component.
			T find = child.GetComponent<T>();
			if (find != null)
			{
				search_list.Add(find);
			}
		}

		return search_list.ToArray();
	}

	public static void ShowChildren( Transform parent, bool isShow )
    {
        int childrenCount = parent.childCount ;

        for ( int i = 0 ; i < childrenCount ; i++ )
        {
            Transform child = parent.GetChild(i) ;
            // Applies the state to each child and to all of that child's descendants.
            child.gameObject.SetActiveRecursively( isShow ) ;
        }
    }
    
    public static UIRootController GetUIRootController()
    {
        //Get  UIRoot Controller
        Camera UICamera = UIManager.instance.uiCameras[0].camera;
        // Returns null when the first UI camera entry has no camera, before any UIRootController
        // lookup.
        if ( null == UICamera )
        {
            return null;
        }

        return UICamera.GetComponent<UIRootController>() ;
    }
    
    //------- 
    public static void DestroyChildren( Transform parent )
    {
        int childrenCount = parent.childCount ;

        for ( int i = 0 ; i < childrenCount ; i++ )
        {
            Transform child = parent.GetChild(i) ;
            // Destroy is deferred to the end of the frame, so childCount and child indices stay
            // stable while this loop runs.
            GameObject.Destroy( child.gameObject ) ;
        }
    }

	public static T GetOrAddComponent<T>( GameObject obj ) where T : Component
	{
		T cache = obj.GetComponent<T>();
		if ( cache == null )
		{
			cache = obj.AddComponent<T>();
		}

		return cache;
	}
	
	//---------
	public static float GetSafeBoundRadius( Transform transform )
	{
		Collider collider = transform.GetComponent<Collider>();
		if ( collider != null )
		{
			// Uses extents.z, half the world-space bounds depth, as the radius; for example, a box
			// 2 units deep gives 1.
			return collider.bounds.extents.z;
		}
		
		// GetComponentInChildren also checks this object, which is already known to have no
		// collider, and 0.1 is the last fallback.
		collider = transform.GetComponentInChildren<Collider>();
		if ( collider != null )
		{
			return collider.bounds.extents.z;
		}
		
		return 0.1f ;
	}
	//-------------------------------------
    public static void SetSafeActive( bool active, GameObject obj )
    {
        if ( obj != null )
        {
            obj.SetActive( active );    
        }
        else
        {
            return;
        }
    }
    //-----------------------------------
    public static Vector3 GetSafeColliderPos( Transform transform )
    {
        Collider collider = transform.GetComponent<Collider>() ;
        if ( collider != null )
        {
            return collider.bounds.center ;
        }
        
        // Without a collider, the transform's pivot stands in for the bounds center.
        return transform.position ;
    }
    //----
    public static float GetSafeColliderHeight( Transform transform )
    {
        Collider collider = transform.GetComponent<Collider>() ;
        if ( collider != null )
        {
            // Returns half the bounds height, or 2 when there is no collider.
            return collider.bounds.extents.y ;
        }
        //---
        
        return 2f ;
    }
    //---- Call back function when delay is time 
    public static void DelayCallBack(float time, delay_func func, DisposableObject reference_obj = null)
	{
        // A null reference binds the callback to the shared host, which never reports disposed.
        if ( reference_obj == null )
        {
            reference_obj = temp_disposiable;
        }
        
		try
		{
			// StartCoroutine runs the routine up to its first yield, and the routine yields first,
			// so func runs later, outside this try.
			temp_disposiable.StartCoroutine( DelayCallbackCorutine( time, func, reference_obj ) );		
		}
		catch (Exception ex)
		{
			ErrorDialog.ShowException(ex.Message, null);
		}
	}
	
	public static void DelayFrameCallBack( int frame, delay_func func, DisposableObject reference_obj = null )
	{
        if ( reference_obj == null )
        {
            reference_obj = temp_disposiable;
        }
        
		// With frame at 0 or less the loop never yields, so func runs inside StartCoroutine and
		// any exception it throws lands in this catch.
		try
		{
			temp_disposiable.StartCoroutine( DelayFrameCallbackCorutine( frame, func, reference_obj ) );		
		}
		catch (Exception ex)
		{
			ErrorDialog.ShowException(ex.Message, null);
		}		
	}
	
	static IEnumerator DelayCallbackCorutine(float time, delay_func func, DisposableObject reference_obj)
	{
		// WaitForSeconds uses scaled time, so a timeScale of 0 holds the callback back.
		yield return new WaitForSeconds(time);
        if (!reference_obj.disposed)
        {
            func();
        }
	}
	
	static IEnumerator DelayFrameCallbackCorutine( int frame, delay_func func, DisposableObject reference_obj )
	{
		// Post-decrement means frame = 3 waits for three end-of-frame points before func is
		// called.
		while( frame-- > 0 )
		{
			yield return new WaitForEndOfFrame();
		}
		
        if (!reference_obj.disposed)
        {
            func();
        }
	}

	public static void DirectoryCreate(string dir)
	{
		DirectoryInfo di = new DirectoryInfo(dir);
		// An existing directory is left as it is, and Create also builds any missing parent
		// folders.
		if (!di.Exists)
        {
			di.Create();
        }
	}
	
	public static bool IsInFloor( Vector3 pos, out RaycastHit hit )
	{
		// Casts down from 10 units above pos for 13 units, so it finds layer-10 ground from 10
		// above to 3 below pos; hit is filled only on success.
		return Physics.Raycast( pos + 10 * Vector3.up, Vector3.down, out hit, 10 + 3, bgLayerMask );
	}

	public static bool ColliderContactCheck( Transform left, Transform right, float extra_dist = 0 )
    {
        // Treats both objects as spheres of their z extents: radii 0.5 and 1 plus extra_dist 0.5
        // give 2, so centers up to 2 apart (squared 4) count as touching.
        float bound_size = GetSafeBoundRadius( left ) + GetSafeBoundRadius( right ) + extra_dist;
        return ( ( GetSafeColliderPos( left ) - GetSafeColliderPos( right ) ).sqrMagnitude <= bound_size * bound_size );
    }
	
	public static bool IsMonobehaviourActived<T>() where T : Component
	{
		T monobehaviour = Component.FindObjectOfType<T>();
		// Returns false when no T is found or when its own GameObject is inactive.
		return (monobehaviour != null && monobehaviour.gameObject.activeSelf);
	}
}


public static class UnityExpand
{
	public static void SetLocalX(this Transform t, float x)
	{
		// t.transform is t itself, and only the chosen axis of localPosition changes.
		t.transform.localPosition = new Vector3(x, t.transform.localPosition.y, t.transform.localPosition.z);
	}

	public static void SetLocalY(this Transform t, float y)
	{
		t.transform.localPosition = new Vector3(t.transform.localPosition.x,y, t.transform.localPosition.z);	
	}

	public static void SetLocalZ(this Transform t, float z)
	{
		t.transform.localPosition = new Vector3(t.transform.localPosition.x, t.transform.localPosition.y, z);
	}

	public static T GetComponentInCache<T>(this Component com, bool recursivelyFind = true) where T : Component
	{
		if (com == null)
		{
			return null;
		}
		// The lookup goes through the UnityComponentFinder cache, which searches only this
		// GameObject.
		return MonobehaviourSingleton<UnityComponentFinder>.Instance.GetComponent<T>(com.gameObject, recursivelyFind);
	}

	public static T GetComponentInCache<T>(this GameObject com, bool recursivelyFind = true) where T : Component
	{
		if (com == null)
		{
			return null;
		}
		return MonobehaviourSingleton<UnityComponentFinder>.Instance.GetComponent<T>(com, recursivelyFind);
	}

	public static Transform FindChildWithHided(this Transform t, string name)
	{
		// Runs an iterative depth-first search with a stack, starting at t itself. GetChild also
		// returns inactive children, so hidden objects are found too. Children are pushed in
		// order, so the last child is explored first.
		Stack<Transform> stack = new Stack<Transform>();
		stack.Push(t);
		while (stack.Count > 0)
		{
			Transform top = stack.Pop();
			if (top.name == name)
			{
				return top;
			}

			for (int i = 0; i < top.childCount; ++i)
			{
				stack.Push(top.GetChild(i));
			}
		}
		return null;
	}
}
