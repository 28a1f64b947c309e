/*
 * Caches GetComponent results per GameObject and component type, so repeated lookups of the same
 * pair skip Unity's search. A component that is not found is never stored, so that lookup searches
 * again each time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

class UnityComponentFinder : MonobehaviourSingleton<UnityComponentFinder>
{
	Dictionary<GameObject, Dictionary<Type, Component>> com_list = new Dictionary<GameObject, Dictionary<Type, Component>>();
	public void Start()
	{
		don_destroy_enable = false;
	}

	public T GetComponent<T>(GameObject obj, bool no_error = true) where T : Component
	{
		if (obj == null)
        {
            return null;
        }

		// A cached component that has since been destroyed compares equal to null, so it is
		// fetched again and overwritten.
		if ( com_list.ContainsKey(obj) && com_list[obj].ContainsKey(typeof(T)) && com_list[obj][typeof(T)] != null )
		{
			return (T)com_list[obj][typeof(T)];
		}


		//-------------------
		if ( !com_list.ContainsKey( obj ) )
		{
			com_list[obj] = new Dictionary<Type, Component>();
		}
		Component com = obj.GetComponent<T>();
		if (com == null)
		{
			if (!no_error)
			{
			}
            return null;
		}
        
		com_list[obj][typeof(T)] = com;
		return (T)com_list[obj][typeof(T)];
	}
}
