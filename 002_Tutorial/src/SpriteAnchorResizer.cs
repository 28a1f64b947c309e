/*
 * Stretches the SpriteRoot on the same object so that its edges follow the anchor transforms held
 * by AnchoredManipulator, plus per-edge offsets. positionImpl starts from the sprite's current
 * edges and replaces each edge whose anchor is set. It then moves the sprite's pivot to match its
 * Anchor setting and resizes the sprite to the new span. Start and Position both run it, and
 * Position does nothing on objects without a SpriteRoot.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteAnchorResizer : AnchoredManipulator {
	public float _offsetLeft;
	public float _offsetRight;
	public float _offsetTop;
	public float _offsetBottom;
	
    void Start()
    {
        Position();
    }
	
	private void positionImpl(SpriteRoot s){
		Vector3 v = s.transform.localPosition;
		// The corners are relative to the sprite, so adding its local position puts them in the
		// same space as localPosition; mina holds the left and top edges and maxa the right and
		// bottom, and an unanchored edge keeps its current value.
		Vector3 mina = s.UnclippedTopLeft + v;
		Vector3 maxa = s.UnclippedBottomRight + v;
		if(_anchorLeft != null){
			mina.x = UIUtility.GetRelativeLocalPosition(_anchorLeft, transform).x + _offsetLeft;
		}
		if(_anchorRight != null){
			maxa.x = UIUtility.GetRelativeLocalPosition(_anchorRight, transform).x + _offsetRight;
		}
		if(_anchorTop != null){
			mina.y = UIUtility.GetRelativeLocalPosition(_anchorTop, transform).y + _offsetTop;
		}
		if(_anchorBottom != null){
			maxa.y = UIUtility.GetRelativeLocalPosition(_anchorBottom, transform).y + _offsetBottom;
		}
		
		// The pivot goes to the edge named by the anchor, or to the midpoint otherwise; with left
		// -2 and right 4, a center anchor gives x = 1.
		switch(s.Anchor){
		case SpriteRoot.ANCHOR_METHOD.UPPER_LEFT:
		case SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
			v.x = mina.x;
			break;
		case SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT:
		case SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
			v.x = maxa.x;
			break;
		default:
			v.x = (mina.x + maxa.x) / 2;
			break;
		}
		
		switch(s.Anchor){
		case SpriteRoot.ANCHOR_METHOD.UPPER_LEFT:
		case SpriteRoot.ANCHOR_METHOD.UPPER_CENTER:
		case SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT:
			v.y = mina.y;
			break;
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER:
		case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
			v.y = maxa.y;
			break;
		default:
			v.y = (mina.y + maxa.y) / 2;
			break;
		}
		
		s.transform.localPosition = v;
		s.width = maxa.x - mina.x;
		// y grows upward, so height is top minus bottom; top 3 and bottom -1 give a height of 4,
		// and left -2 and right 4 give a width of 6.
		s.height = mina.y - maxa.y;
		
		s.SetSize(s.width, s.height);
	}
	
	public override void Position() {
		var s = gameObject.GetComponent<SpriteRoot>();
		if(s != null) {
			positionImpl(s);
		}
	}
}
