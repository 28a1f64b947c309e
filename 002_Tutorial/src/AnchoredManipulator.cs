/*
 * Holds four optional anchor transforms and runs the subclass's Position once when the component
 * starts.
 */
using UnityEngine;

public abstract class AnchoredManipulator : MonoBehaviour
{
    public Transform _anchorLeft;
    public Transform _anchorRight;
    public Transform _anchorTop;
    public Transform _anchorBottom;

    void Start()
    {
        Position();
    }

    public abstract void Position();
}
