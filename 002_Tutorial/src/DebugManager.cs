/*
 * DebugMode reads a flag that starts false; its setter discards the assigned value.
 */
using UnityEngine;

public class DebugManager : MonoBehaviour
{
    static bool _debugMode = false;
    public static bool DebugMode
    {
        get
        {
            return _debugMode;
        }
        set
        {
        }
    }
}
