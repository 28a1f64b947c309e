/*
 * Keeps a list of BgBreakableBehaviour objects with no duplicates. Add and Remove maintain the
 * list, and Enumarator yields the registered objects one at a time.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// Break object manager.
/// </summary>
public class BreakObjectManager : MonobehaviourSingleton<BreakObjectManager>
{
    private List<BgBreakableBehaviour> obj_list = new List<BgBreakableBehaviour>();

    public void Awake()
    {
        don_destroy_enable = false;
    }

    public void Add(BgBreakableBehaviour obj)
    {
        if (!obj_list.Contains(obj))
        {
            obj_list.Add(obj);
        }
    }

    public void Remove(BgBreakableBehaviour obj)
    {
        obj_list.Remove(obj);
    }

    /// <summary>
    /// The enumeration reads the live list, so calling Add or Remove during the loop makes List
    /// throw an InvalidOperationException.
    /// </summary>
    public IEnumerable<BgBreakableBehaviour> Enumarator(float dist_check = float.MaxValue)
    {
        foreach (BgBreakableBehaviour p in obj_list)
        {
            yield return p;
        }
    }
}
