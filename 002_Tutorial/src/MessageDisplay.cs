using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pool display.
/// 
/// A single pool display consists of a GameObject that has its own transform
/// and a SpriteText component. Since pools are, in reality, pre-allocations
/// for the efficient reuse of memory, wen not being used, the pool objects
/// are tied to the main text display object as children.
/// </summary>
public class PoolDisplay
{
    /// <summary>
    /// This is a plain class without [Serializable], so Unity does not save its fields.
    /// </summary>
    public GameObject displayObject;
    public Transform displayTransform;
    public SpriteText display;
}

/// <summary>
/// Message display.
/// 
/// This is meant to be something of a very basic system for text displays,
/// particularly those used with UI Text items. A fade process on the text
/// provides a decay trail to the messages.
/// </summary>
[System.Serializable]
public class MessageDisplay
{
    /// <summary>
    /// Serializable, so Unity saves these public fields when a component holds this class as a
    /// field.
    /// </summary>
    public SpriteText messageDisplay;               // the text control
    public string thisDisplay = "New Display";      // used for reference
    public Color defaultColor = Color.white;        // default control color

    public BuildDirection buildDirection;           // Top-to-bottom or bottom-to-top
    public float fadeDelay;                         // How long to hold the string until Fading (0 is no Fading)?
    public float fadeSpeed;                         // How fast to Fade so 1/sec fades in 1 second, 3/sec in 1/3 second etc
    public bool clip;                               // Use text clipping (not typically used for UIListMessages)
    public Rect clippingRect;                       // rectangle clipping window
    public bool useScrollContainer;                 // Use a container list to put messages inside
    public bool dropShadow = true;                  // enable drop shadow
    public Vector3 dropShadowOffset = new Vector3(1f, -1f, 2f); // offset for drop shadow from main text window

    public bool pool;                               // Use memory pool for messages
    public int poolSize;                            // How many strings to pre-allocate

    /// <summary>
    /// HideInInspector only hides these fields; Unity still serializes them, and code is expected
    /// to set them.
    /// </summary>
    [HideInInspector]
    public SpriteText dropShadowDisplay;            // text control

    [HideInInspector]
    public UIListItemContainer scrollContainer;     // If we are using a container list, the container object

    [HideInInspector]
    public SpriteRoot scrollableAreaSprite;         // If we are using a scroll list, the scrollable area (sprite)

    [HideInInspector]
    public float maxScrollHeight;                   // The maximum height (above the script sprite)

    [HideInInspector]
    public float minScrollHeight;                   // The minimum height (below the script sprite)

    public int maxScrollMessageSize = 20;           // how many messages until we start sizing

    /// <summary>
    /// Neither PoolDisplay nor Message is serializable, so Unity does not save these lists; they
    /// stay null until code assigns them.
    /// </summary>
    public List<PoolDisplay> displayPool;           // Pre-allocated text area pool

    public List<Message> messages;                  // Pre-allocated message objects

    [HideInInspector]
    public UIScrollList scrollList;                 // Scroll list that holds the list container
}
