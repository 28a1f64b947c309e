/*
 * Sizes a nine-panel balloon around a SpriteText, reading _panels as a 3x3 grid in row-major
 * order, so it needs at least nine entries. ShowBalloon measures the text's unclipped bounds,
 * activates the balloon and passes the size to initBalloon. HideBalloon deactivates it and
 * collapses the layout to zero size. initBalloon stretches the middle column to the text width and
 * the middle row to the padded text height. It then moves the edge columns according to the text
 * alignment.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChattingBalloonController : MonoBehaviour 
{
	public AutoSimpleSprite[]	_panels;
	public SpriteText 			_text;
	public Color 				_panelColor;

	public float				_topPadding;
	public float				_bottomPadding;

	/// <summary>
	/// minWidth only raises the width, e.g. text 40 wide with minWidth 100 gives a 100-wide
	/// balloon; height is top y minus bottom y because y grows upward.
	/// </summary>
	public void ShowBalloon(float minWidth = 0.0f)
	{
		Vector3 topLeft = _text.UnclippedTopLeft;
		Vector3 bottomRight = _text.UnclippedBottomRight;
		gameObject.SetActive(true);
		initBalloon(Mathf.Max(bottomRight.x - topLeft.x, minWidth), topLeft.y - bottomRight.y);
	}

	public void HideBalloon()
	{
		gameObject.SetActive(false);
		initBalloon(0, 0);
	}

	private void initBalloon(float w, float h)
	{		
		AutoSimpleSprite[] topPannels = new AutoSimpleSprite[] {
			_panels[3],	_panels[4],	_panels[5],
		};
		AutoSimpleSprite[] bottomPannels = new AutoSimpleSprite[] {
			_panels[6],	_panels[7],	_panels[8],
		};
		AutoSimpleSprite[] centerPannels = new AutoSimpleSprite[] {
			_panels[1],	_panels[4],	_panels[7],
		};

		// Padded text height minus the fixed heights of panels 1 and 7, e.g. paddings 5+5, text 30
		// and panel heights 10+10 leave 20 for the middle row.
		float verticalLen = _topPadding + h + _bottomPadding - 
							_panels[1].height - _panels[7].height; 

		Vector3 textPosition = _text.transform.localPosition;
		// Places the text so its top sits top padding below the height of panel 1.
		textPosition.y = _panels[1].height - _topPadding;
		_text.transform.localPosition = textPosition;

		foreach(AutoSimpleSprite panel in centerPannels) {
			panel.SetSize(w, panel.height);
		}

		// Left keeps the left column where it is and moves panels 2, 5, 8 to x=w; Right moves 0,
		// 3, 6 to -w; any other alignment splits w evenly around zero.
		switch (_text.alignment) {
		case SpriteText.Alignment_Type.Left:
			for(int i=2; i<9; i+=3) {
				AutoSimpleSprite panel = _panels[i];
				Vector3 position = panel.transform.localPosition;
				position.x = w;
				panel.transform.localPosition = position;
			}
			break;
		case SpriteText.Alignment_Type.Right:
			for(int i=0; i<9; i+=3) {
				AutoSimpleSprite panel = _panels[i];
				Vector3 position = panel.transform.localPosition;
				position.x = -w;
				panel.transform.localPosition = position;
			}
			break;
		default:
			for(int i=0; i<9; i+=3) {
				AutoSimpleSprite panel = _panels[i];
				Vector3 position = panel.transform.localPosition;
				position.x = -w/2;
				panel.transform.localPosition = position;

				panel = _panels[i+2];
				position = panel.transform.localPosition;
				position.x = w/2;
				panel.transform.localPosition = position;
			}
			break;
		}
		
		// When the padded text fits within panels 1 and 7, the middle row is hidden at zero height
		// and the bottom row rises to y=0.
		if (verticalLen > 0) {
			foreach(AutoSimpleSprite panel in topPannels) {
				panel.gameObject.SetActive(true);
				panel.SetSize(panel.width, verticalLen);
			}
			foreach(AutoSimpleSprite panel in bottomPannels) {
				Vector3 position = panel.transform.localPosition;
				position.y = -verticalLen;
				panel.transform.localPosition = position;
			}
		}
		else {
			foreach(AutoSimpleSprite panel in topPannels) {
				panel.gameObject.SetActive(false);
				panel.SetSize(panel.width, 0);
			}
			foreach(AutoSimpleSprite panel in bottomPannels) {
				Vector3 position = panel.transform.localPosition;
				position.y = 0;
				panel.transform.localPosition = position;
			}
		}

		// Colour goes on every panel, hidden ones too, so _panelColor must be set before calling
		// ShowBalloon.
		foreach(AutoSimpleSprite panel in _panels) {
			panel.Color = _panelColor;
		}
	}
}
