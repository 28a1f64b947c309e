/*
 * Follows a transform found by name under a root: it snaps to that transform plus _offset,
 * optionally rotated, and can copy its rotation. Nothing follows until Init finds the target.
 */
using UnityEngine;

public class FollowParentByName : MonoBehaviour {
    public string _parentName;
    public Vector3 _offset;
    public bool _followRotation;

    Transform   _root;
    Transform   _parent;
    public bool _applyParentRotation = true;

    /// <summary>
    /// The lookup runs again only when the root changes or the previous search found nothing.
    /// Calling it repeatedly with the same root is cheap once a match exists.
    /// </summary>
    public void Init(Transform rootTransform) {
        if(_root != rootTransform || null == _parent) {
            _root = rootTransform;
            _parent = UnityUtil.FindChild(rootTransform, _parentName);
        }
    }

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
