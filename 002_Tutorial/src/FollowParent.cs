/*
 * In each LateUpdate, this places the object at _parent plus _offset, with the offset rotated by
 * the parent's rotation if _applyParentRotation is set, and optionally copies the parent's
 * rotation. Nothing happens while _parent is null.
 */
using UnityEngine;

public class FollowParent : MonoBehaviour {
    public Transform _parent;
    public Vector3 _offset;
    public bool _followRotation;
    public bool _applyParentRotation = true;

    void LateUpdate() {
        if(null != _parent)
        {
            if (_applyParentRotation)
            {
                transform.position = _parent.position + _parent.rotation * _offset;
            }
            else
            {
                transform.position = _parent.position + _offset;
            }
            if(_followRotation) {
                transform.rotation = _parent.rotation;
            }
        }
    }
}
