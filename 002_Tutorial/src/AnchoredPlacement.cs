/*
 * Moves a list of transforms so each one sits at a fraction of the space between paired anchors.
 * Position first measures the horizontal and vertical spans between the anchor pairs. It then sets
 * each target's x from the left anchor and its y from the top anchor, scaled by the target's Ratio
 * and shifted by its Offset.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AnchoredPlacement : AnchoredManipulator
{
	#region member variables
	public PlacementInfo[] _placements = null;
	#endregion

	#region interface for MonoBehaviour
	void Start()
	{
		Position();
	}
	#endregion

	#region implementation of AnchoredManipulator
	public override void Position()
	{
		// Both spans stay 0 unless the whole anchor pair is set, and in that case the matching
		// axis of every target is left as it was.
		float widthOffset = 0;
		float heightOffset = 0;


		if( _placements == null )
			return;

		if(_anchorLeft != null && _anchorRight != null )
		{	// find width offset
			widthOffset = _anchorRight.transform.localPosition.x - UIUtility.GetRelativeLocalPosition( _anchorLeft, _anchorRight ).x;
		}

		if( _anchorTop != null && _anchorBottom != null )
		{	// find height offset
			heightOffset = _anchorTop.transform.localPosition.y - UIUtility.GetRelativeLocalPosition( _anchorBottom, _anchorTop ).y;
		}

		foreach( PlacementInfo info in _placements )
		{
			Vector3 position = info.Target.localPosition;

			// Example: with a span of 200, Ratio.x 0.5 and Offset.x 10, x becomes the
			// left-relative x plus 110.
			if(_anchorLeft != null && _anchorRight != null )
			{
				// X
				position.x = UIUtility.GetRelativeLocalPosition( _anchorLeft, info.Target ).x + widthOffset * info.Ratio.x + info.Offset.x;
			}

			if( _anchorTop != null && _anchorBottom != null )
			{
				// Y
				position.y = UIUtility.GetRelativeLocalPosition( _anchorTop, info.Target ).y - heightOffset * info.Ratio.y + info.Offset.y; // 세로는 내려가야 찾는 방향이기 때문에 -를 붙인다
			}

			// 적용
			info.Target.localPosition = position;
		}
	}
	#endregion

	#region inner class
	[Serializable] public class PlacementInfo
	{
		public Transform Target;
		public Vector2 Ratio;
		public Vector2 Offset;
	}
	#endregion
}
