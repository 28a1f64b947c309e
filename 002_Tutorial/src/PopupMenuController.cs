/*
 * Lays out a popup menu of tile buttons and reports which one was pressed. Apply copies entry
 * titles onto buttons, spaces the used buttons evenly around zero along one axis, moves the head
 * and tail markers to the ends, repositions the body and hides spare buttons. Show stores a
 * callback and subscribes to pointer input. Each press records the matching entry's Result, and
 * then either the callback keeps the menu open or Hide closes it and unsubscribes.
 */
using UnityEngine;
using System;


[ExecuteInEditMode]
public class PopupMenuController : MonoBehaviour
{
    /// <summary>
    /// Return true to keep the popup open after a press; false, or no callback at all, lets it
    /// close.
    /// </summary>
    public delegate bool PopupCallback(PopupMenuController ctrl);

    [System.Serializable]
    public class MenuEntry
    {
        public string Title;
        public string Result;
        TileButtonHandler _button;
        public TileButtonHandler Button
        { get { return _button; } set { _button = value; } }
        
        public MenuEntry(string title, string result)
        {
            Title = title;
            Result = result;
        }
    }

	public Transform _menuHeadPos;
	public Transform _menuTailPos;
	public AnchoredSpriteResizer _menuBodyResizer;
	public float _menuStep;
	public TileButtonHandler[] _menuButtons;
	public MenuEntry[] _menuEntry;
    public bool _isVertical = true;
    /// <summary>
    /// Empty when the last press hit no active menu button.
    /// </summary>
    string _result = string.Empty;
    public string Result { get { return _result; } }
	PopupCallback _callback = null;

	public void Apply()
	{
        // i outlives the first loop and becomes the count of shown buttons, the smaller of the two
        // array lengths; later steps use it for the menu size and for hiding the rest.
        int i=0;
        for (; i<_menuButtons.Length && i < _menuEntry.Length; ++i)
        {
            TileButtonHandler h = _menuButtons[i];
            MenuEntry en = _menuEntry[i];
            h.gameObject.SetActive(true);
            h.Text = en.Title;
        }

        float xlen = i*_menuStep;
        Vector3 v;
        if (_isVertical) {
            v = _menuHeadPos.localPosition;
            _menuHeadPos.localPosition = new Vector3(v.x, xlen/2, v.z);
            v = _menuTailPos.localPosition;
            _menuTailPos.localPosition = new Vector3(v.x, -xlen/2, v.z);

            Transform tr;
            // Buttons are centred on zero: with 3 entries and step 2, xlen is 6, the head goes to
            // y 3, the tail to y -3, and the buttons land at y 2, 0 and -2.
            float ypos = (i-1)*_menuStep/2;
            for (int j=0; j<i; ++j) {
                 tr = _menuButtons[j].transform;
                 v = tr.localPosition;
     	         tr.localPosition = new Vector3(v.x, ypos, v.z);
                 ypos -= _menuStep;
            }
        } else {
            v = _menuHeadPos.localPosition;
            _menuHeadPos.localPosition = new Vector3(-xlen/2, v.y, v.z);
            v = _menuTailPos.localPosition;
            _menuTailPos.localPosition = new Vector3(xlen/2, v.y, v.z);

            Transform tr;
            // Runs left to right, mirroring the vertical case: 3 entries at step 2 give x -2, 0
            // and 2.
            float xpos =  - ((i-1)*_menuStep/2);
            for (int j=0; j<i; ++j) {
                 tr = _menuButtons[j].transform;
                 v = tr.localPosition;
     	         tr.localPosition = new Vector3(xpos, v.y, v.z);
                 xpos += _menuStep;
            }
        }
		_menuBodyResizer.Position();

        for (; i<_menuButtons.Length; ++i)
        {
            _menuButtons[i].gameObject.SetActive(false);
        }
	}

	void onInput(POINTER_INFO ptr)
	{
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.PRESS)
			return;
		
		IUIObject target = ptr.targetObj;
        _result = string.Empty;
		if(target != null)
		{
			GameObject go = target.gameObject;
            for (int i=0; i<_menuEntry.Length && i<_menuButtons.Length; ++i)
            {
                TileButtonHandler h = _menuButtons[i];
                // Apply hides only trailing buttons, so the first inactive one ends the search.
                if ( ! h.gameObject.activeSelf)
                    break;
                else
                {
                    if (h.gameObject == go)
                    {
                        _result = _menuEntry[i].Result;
                        break;
                    }
                }
            }
		}
		if(_callback != null) {
			if (_callback(this)) {
				return;
			}
		}
		Hide();
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);	
		UIManager.instance.RemoveMouseTouchPtrListener(onInput);
		
	}
	
	public void Show(PopupCallback cb)
	{
		_callback = cb;
		UIManager.instance.AddMouseTouchPtrListener(onInput);
		gameObject.SetActive(true);
	}
	

}
