/*
 * On trigger, sets each assigned background object active or inactive according to _isShow, and
 * skips empty slots.
 */
using UnityEngine;

public class BgObjectOccluder : MonoBehaviour
{
    public Transform[] _bgObjs;
    public bool _isShow; // for inverse case.

    public void OnTriggered(object triggerObject)
    {
        foreach (Transform bgObj in _bgObjs)
        {
            if (null == bgObj)
                continue;

            bgObj.gameObject.SetActive(_isShow);
        }
    }
}
