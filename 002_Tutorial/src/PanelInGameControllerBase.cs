using UnityEngine;

/// <summary>
/// The base of the in-game UI panel (UIRootController): what the local PC drives on it directly.
/// </summary>
public class PanelInGameControllerBase : MonoBehaviour
{
	public SpriteText _resurrectTime;
}
