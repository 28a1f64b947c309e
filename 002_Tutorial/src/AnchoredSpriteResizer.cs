/*
 * Stretches SpriteRoot sprites so their edges follow anchor transforms. Position walks the list
 * and skips entries without a target. For each one, positionImpl rebuilds the sprite's bounding
 * box, moves the sprite's position to match its anchor method, and then resizes it with SetSize.
 * Unlike AnchoredPlacement, each anchor works alone: an edge with no anchor keeps the sprite's
 * current bound.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AnchoredSpriteResizer : AnchoredManipulator
{
	#region member variables
	public ResizeInfo[] _resizeInfos = null;
	#endregion

	#region interface for MonoBehaviour
	void Start()
	{
		Position();
	}
	#endregion

	#region private methods
	private void positionImpl( ResizeInfo info )
	{
		SpriteRoot spriteRoot = info.Target;

		// The corners are offset by the current local position so they can be compared with, and
		// written back into, localPosition below.
		Vector3 targetPosition = spriteRoot.transform.localPosition;
		Vector3 resultBoundTopLeft = spriteRoot.UnclippedTopLeft + targetPosition;
		Vector3 resultBoundBottomRight = spriteRoot.UnclippedBottomRight + targetPosition;

		// Anchor positions are measured against this component's transform, not the sprite's, and
		// then shifted by the per-edge offset.
		if( _anchorLeft != null )
		{	// left가 있음 -> width와 position.x 변경됨
			// set left
			resultBoundTopLeft.x = UIUtility.GetRelativeLocalPosition( _anchorLeft, transform ).x + info.OffsetLeft;
		}

		if ( _anchorRight != null )
		{	// right가 있음 -> width와 position.x 변경됨
			// set right
			resultBoundBottomRight.x = UIUtility.GetRelativeLocalPosition( _anchorRight, transform ).x + info.OffsetRight;
		}

		if ( _anchorTop != null )
		{	// top가 있음 -> height와 position.y 변경됨
			// set top
			resultBoundTopLeft.y = UIUtility.GetRelativeLocalPosition( _anchorTop, transform ).y + info.OffsetTop;
		}

		if ( _anchorBottom != null )
		{	// bottom가 있음 -> height와 position.y 변경됨
			// set bottom
			resultBoundBottomRight.y = UIUtility.GetRelativeLocalPosition( _anchorBottom, transform ).y + info.OffsetBottom;
		}

		// 4모서리에 정확히 맞추기
		switch( spriteRoot.Anchor )
		{
		// Left-anchored sprites take the left edge as x, right-anchored sprites take the right
		// edge, and any other anchor takes the midpoint; e.g. edges at -100 and 100 with a centred
		// anchor give x 0.
		case SpriteRoot.ANCHOR_METHOD.UPPER_LEFT:
		case SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
			targetPosition.x = resultBoundTopLeft.x;
			break;

		case SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT:
		case SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
			targetPosition.x = resultBoundBottomRight.x;
			break;

		default:
			targetPosition.x = (resultBoundTopLeft.x + resultBoundBottomRight.x) / 2;
			break;
		}

		switch( spriteRoot.Anchor )
		{
		// The same choice is made on y: upper anchors use the top edge, bottom anchors use the
		// bottom edge, and the rest use the midpoint.
		case SpriteRoot.ANCHOR_METHOD.UPPER_LEFT:
		case SpriteRoot.ANCHOR_METHOD.UPPER_CENTER:
		case SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT:
			targetPosition.y = resultBoundTopLeft.y;
			break;
			
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
			targetPosition.y = resultBoundBottomRight.y;
			break;
			
		default:
			targetPosition.y = (resultBoundTopLeft.y + resultBoundBottomRight.y) / 2;
			break;
		}

		spriteRoot.transform.localPosition = targetPosition;
		// Width is right minus left and height is top minus bottom, so the example above gives a
		// width of 200; SetSize then rebuilds the sprite at that size.
		spriteRoot.width = resultBoundBottomRight.x - resultBoundTopLeft.x;
		spriteRoot.height = resultBoundTopLeft.y - resultBoundBottomRight.y;

		spriteRoot.SetSize(spriteRoot.width, spriteRoot.height);
	}
	#endregion

	#region implementation of AnchoredManipulator
	public override void Position()
	{
		if (_resizeInfos == null)
			return;

		foreach( ResizeInfo info in _resizeInfos )
		{
			if (info.Target != null)
			{
				positionImpl( info );
			}
		}
	}
	#endregion

	#region inner class
	[Serializable] public class ResizeInfo
	{
		public SpriteRoot Target;
		public float OffsetLeft;
		public float OffsetRight;
		public float OffsetTop;
		public float OffsetBottom;
	}
	#endregion
}
