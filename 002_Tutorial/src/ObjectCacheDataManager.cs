/*
 * Maps any object key to a cached value of type T, held on a component that calls
 * DontDestroyOnLoad so the cache survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

//
// Using: inherit in scene components objects
//
public class ObjectCacheDataManager<T, T2> : MonobehaviourSingleton<T2> where T2 : MonoBehaviour
{
	private Dictionary<object, T> cached_data = new Dictionary<object, T>() ;
	
	public void Awake()
	{
	   DontDestroyOnLoad( this ) ;
	}
	
	//--- 
	public T GetCachedData( object obj, T null_data )
	{ 
        // A missing key returns the caller's null_data instead of throwing.
        if ( cached_data.ContainsKey( obj ) )
        {
            return cached_data[obj] ;
        }
        
        return null_data ;
	}

	public void SetCachedData( object obj, T data )
	{
        cached_data[obj] = data ;
	}
}
