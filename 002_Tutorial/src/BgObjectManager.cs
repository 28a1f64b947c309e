/*
 * Keeps a registry of usable background objects. Each object adds itself in Awake and removes
 * itself in OnDestroy. BgObjectEnumator lazily yields the objects not yet used, optionally only
 * those within a radius of the local player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


class BgObjectManager : MonobehaviourSingleton<BgObjectManager>
{
    List<BgObjBehaviour> chest_list = new List<BgObjBehaviour>();

    public void Start()
    {
        MonobehaviourSingleton<BgObjectManager>.don_destroy_enable = false;
    }

    public void AddBgObject(BgObjBehaviour chest)
    {
        chest_list.Add(chest);
    }

	public void RemoveBgObject(BgObjBehaviour chest)
    {
        chest_list.Remove(chest);
    }

    public IEnumerable<BgObjBehaviour> BgObjectEnumator(float dist_check = float.MaxValue)
    {
        // The radius is squared once so it can be compared with sqrMagnitude; for example 10
        // becomes 100. float.MaxValue means no distance limit.
        if (dist_check != float.MaxValue)
            dist_check *= dist_check;

        foreach (BgObjBehaviour bg_object in chest_list)
        {
            // Destroyed Unity objects compare equal to null, so they are skipped.
            if (bg_object == null)
                continue;

            if (bg_object.IsUsed())
                continue;

            if (dist_check != float.MaxValue)
            {
                if ((ObjectManager.Instance.GetLocalPCController().transform.position - bg_object.transform.position).sqrMagnitude > dist_check)
                    continue;
            }

            yield return bg_object;
        }
    }
}
