/*
 * Draws a filled sphere in _color with radius _radius at this object's position, as an editor
 * gizmo.
 */
using UnityEngine;

public class MyGizmo : MonoBehaviour 
{
    public Color _color = Color.yellow;
    public float _radius = 2f;
    
    private void OnDrawGizmos() 
    {
        Gizmos.color = _color;
        Gizmos.DrawSphere(transform.position, _radius);
    }
}
