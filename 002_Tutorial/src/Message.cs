using UnityEngine;

/// <summary>
/// Message.
/// 
/// A message object contains the pertinent information associated with
/// any and all messages we wish to display.
/// </summary>
public class Message
{
    /// <summary>
    /// This is a plain data holder. Color defaults to (0,0,0,0), so set it before showing the
    /// message.
    /// </summary>
    public string text;
    public Color color;
}
