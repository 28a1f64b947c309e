using UnityEngine;

/// <summary>
/// Base for a panel that reacts to the back key; the manager looks for it on each active panel from
/// nearest down.
/// </summary>
public abstract class UIStackContent : MonoBehaviour
{
    //return true means the UIStackManager will pop the stack
    public abstract bool OnUIStackManagerBack();
}
