using UnityEngine;

/// <summary>
/// Content drawn by tile index (AutoSimpleSprite, MultiSimpleSprite) that a TileButtonHandler or
/// TileAnimationHandler on the same object switches, and whose bounds size the button's collider.
/// </summary>
public interface TileContent {
	int TileIndex { get; set; }
	Vector3 UnclippedTopLeft { get; }
	Vector3 UnclippedBottomRight { get; }
	GameObject gameObject { get; }
	void MarkBoundChange();
}
