/*
 * Builds a modal dialog with a title, body text and up to as many buttons as the prefab provides,
 * then places it on the global UI stack. A caller sets _TitleText, _ContentText, the content size
 * and _ButtonInfos, then calls Apply and then Show. Apply sizes and positions the buttons, moves
 * the frame corners and shows or hides the texts. A tap or the back key stores a result string and
 * passes the dialog to _Callback, or hides it when no callback is set. The static helpers do this
 * whole sequence on a classic dialog. The static DEFAULT_CALLBACK routes the dialog to its
 * subclass's own DEFAULT_CALLBACK.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
public class DialogBackground : UIStackContent
{
	#region types

	public delegate void DialogCallback(DialogBackground db);

	/// <summary>
	/// Values from TYPE_GEM to TYPE_D_COIN double as tile indexes in the icon sheet. TYPE_D_COIN is
	/// 11, and the two entries after it are 13 and 14.
	/// </summary>
	public enum InfoIconType
	{
		TYPE_NONE = -1,
		TYPE_GEM,		// 홍보석
		TYPE_TICKET,	// 닫힌 보물 상자 입장권
		TYPE_GOLD,		// (인게임) 골드
		TYPE_ENERGY,	// 우레 소비
		TYPE_OPTION,	// 옵션 변경
		TYPE_MATERIAL,	// 제조용 재료
		TYPE_PASSTICKET,// 이벤트 입장권
		
		TYPE_D_COIN = TYPE_TICKET + 10,		// 디멘션 게이트 입장 사용 재료
		TYPE_UNIQUE_OPTION = 13,
		TYPE_SET_UPGRADE,
	}

    [Serializable]
    public class ResizableButton
    {
        public TileButtonHandler Button;
        public SpriteRoot ButtonLeft;
        public SpriteRoot ButtonCenter;
        public SpriteRoot ButtonRight;

        public AutoSimpleSprite ValueIcon;
        public SpriteText ValueText;
        public AutoSimpleSprite ValueIcon2;
        public SpriteText ValueText2;

        [HideInInspector] public string Result;
    }

    [Serializable]
    public class ButtonInfo
    {
        public float ButtonWidth = 0;
        public string ButtonText = string.Empty;

        public string InfoText = string.Empty;
        public string InfoText2;
        private InfoIconType _IconType = InfoIconType.TYPE_NONE;
        public InfoIconType IconType2;
		
		public string Result = string.Empty;
		public bool Enabled = true;

        /// <summary>
        /// Remembers, per sprite, the first AtlasMappedID it ever had. A sprite switched to a
        /// special icon can then get its original sheet back on a later call.
        /// </summary>
        private class SpriteOrgMappedIDManager : ObjectCacheDataManager<string, SpriteOrgMappedIDManager>
        {
            public string GetCachedMappedID(AtlasMappedSprite sprite)
            {
				string nullValue = string.Empty;
				string value = GetCachedData(sprite, nullValue);
				// A stored value equal to the empty sentinel counts as not cached, so the sprite's
				// current ID is stored and returned.
				if (value == nullValue)
				{
					SetCachedData(sprite, sprite.AtlasMappedID);
					return sprite.AtlasMappedID;
				}
                return value;
            }
        }

        private class SpriteOrgTileXManager : ObjectCacheDataManager<int, SpriteOrgTileXManager>
        {
            public int GetCachedTileX(AtlasMappedSprite sprite)
            {
				// int.MinValue marks "not cached yet", so any real tile count, including 0, is
				// stored on the first call.
				int nullValue = int.MinValue;
				int value = GetCachedData(sprite, nullValue);
				if (value == nullValue)
				{
					SetCachedData(sprite, sprite.TilesX);
					return sprite.TilesX;
				}
                return value;
            }
        }

        public ButtonInfo() { }

        public ButtonInfo(string bt, string result = RESULT_YES, bool enabled = true, 
							float buttonWidth = 0, 
							InfoIconType ict = InfoIconType.TYPE_NONE, string it = null, InfoIconType ict2 = InfoIconType.TYPE_NONE, string it2 = null)
        {
            ButtonWidth = buttonWidth;
            ButtonText = bt;
			Result = result;
			
            InfoText = it == null ? string.Empty : it;
			InfoText2 = it2 == null ? string.Empty : it2;
			
			_IconType = ict;
            IconType2 = ict2;
			Enabled = enabled;
		}
		
        public bool IsIconTypeNone() { return _IconType == InfoIconType.TYPE_NONE; }
        public InfoIconType IconType { set { _IconType = value; } }

        /// <summary>
        /// An icon type whose value fits the array takes the colour at that index. The two special
        /// types borrow the TYPE_OPTION slot (index 4). Any other type past the array end gets
        /// white.
        /// </summary>
        public Color GetTextColor(Color[] colors)
        {
			if (colors.Length > (int)_IconType)
				return colors[(int)_IconType];
			
		    switch (_IconType)
		    {
		        case InfoIconType.TYPE_UNIQUE_OPTION:
		        case InfoIconType.TYPE_SET_UPGRADE:
		            return colors[4];

	            default:
	                return Color.white;
	        }
		}
		
		/// <summary>
		/// The original atlas ID and tile count are restored first, so the special cases below do
		/// not leak into later uses of the same sprite.
		/// </summary>
		public void SetIconSprite(AtlasMappedSprite sprite)
		{
		    sprite.AtlasMappedID = SpriteOrgMappedIDManager.Instance.GetCachedMappedID(sprite);
			sprite.TilesX = SpriteOrgTileXManager.Instance.GetCachedTileX(sprite);
		    
			int tileIndex = 0;

		    // For example, TYPE_GOLD selects tile 2 of the original sheet. The two types above
		    // TYPE_D_COIN switch to a one-tile sprite of their own.
		    if ((int)_IconType <= (int)InfoIconType.TYPE_D_COIN)
		    {
		        tileIndex = (int)_IconType;
		    }
		    else
		    {
		        sprite.TilesX = 1;
			    tileIndex = 0;

		        switch (_IconType)
		        {
		            case InfoIconType.TYPE_UNIQUE_OPTION:
                        sprite.AtlasMappedID = "icons_unique_optionchange";
		                break;

		            case InfoIconType.TYPE_SET_UPGRADE:
                        sprite.AtlasMappedID = "icons_set_upgrade";
		                break;
		        }
			}

		    sprite.TileIndex = tileIndex;
		}
	}

	#endregion

	#region constants

	/// <summary>
	/// Values stored in Result and read by callbacks. RESULT_BACK is used for the back key and for
	/// the "no" button of ShowYesNoDialogSimple.
	/// </summary>
	public const string RESULT_YES = "DIALOG_BACKGROUND_YES";
	public const string RESULT_NO = "DIALOG_BACKGROUND_NO";
	public const string RESULT_BACK = "DIALOG_BACKGROUND_BACK";

	public const float DEFAULT_CONTENT_WIDTH = 600f;
	public const float DEFAULT_CONTENT_HEIGHT = 200f;

	#endregion

	#region members

	public GameObject		_animRoot;
	public SpriteText		_TitleText;
	public SpriteText		_ContentText;
	public GameObject		_ContentRoot;
	public ResizableButton[]
							_buttons;
	
	public float			_ContentWidth;
	public float			_ContentHeight;
	public float			_ContentMinDepth;
	
	public ButtonInfo[]		_ButtonInfos;
	/// <summary>
	/// Optional per-button margins, picked by button index in positionButtons and passed on to the
	/// horizontal alignment.
	/// </summary>
	public int[][]			margin_list = null;

	public Color[]			_InfoTypeColor;
							
	public SpriteAnchorResizer[]
							_resizees;

	/// <summary>
	/// Corner anchors placed by resizeImpl, plus the parent that Show moves the content into.
	/// </summary>
	public Transform		_posLT, _posRT, _posLB, _posRB, _posContent;
	
	public float			_buttonBGOffsetLeft;
	public float			_buttonBGOffsetBetween;
	public float			_buttonBGOffsetRight;
	
	public DialogCallback	_Callback;
	private string			_result = string.Empty;
	public string Result { get { return _result; } }

	/// <summary>
	/// Where _ContentRoot was before Show reparented it, so Hide can put it back.
	/// </summary>
	private Transform		_contentLastParent;
	private Vector3			_contentLastPos;

	#endregion

    #region virtual

    protected virtual bool allowNoButton { get { return false; } }
    protected virtual bool fillButtonWidth { get { return true; } }
    public virtual float DefaultButtonWidth { get { return 1f; } }

    #endregion

	#region implementation
	
	//Unity 메소드
	//open/close는 각각의 dialog에서의 button에서 매개변수로 넘겨받아서 활성화/비활성화 시켜줌
	private void Awake()
	{
		// Every button shares one handler, which finds the tapped button by comparing targetObj.
		foreach (ResizableButton rb in _buttons) rb.Button.AddInputDelegate(onButtonTap);

		// The class also runs in edit mode, so the body text is cleared only in play mode and
		// stays visible in the editor.
		if (Application.isPlaying==true)
		{
			_ContentText.Text=string.Empty;
		}	
	}
	
	private void OnDestroy()
	{
		foreach (ResizableButton rb in _buttons) rb.Button.RemoveInputDelegate(onButtonTap);
	}
	//Unity 메소드 끝

	private void onButtonTap(ref POINTER_INFO pi)
	{
		// Only TAP events count. The result comes from the matching button, and the loop stops at
		// the first match.
		if (pi.evt==POINTER_INFO.INPUT_EVENT.TAP)
		{
			foreach (ResizableButton rb in _buttons)
			{
				if (pi.targetObj==rb.Button)
				{
					_result=rb.Result;

					if (_Callback!=null)
					{
						_Callback(this);
					}
					else
					{
						Hide();
					}

					break;
				}
			}	
		}
	}

    public override bool OnUIStackManagerBack()
    {
        // The back key takes the same path as a tap, with RESULT_BACK as the result.
        _result = RESULT_BACK;
        if (_Callback != null) {
            _Callback(this);
        } else {
            Hide();
        }

        return true; // back 버튼 입력 소비.
    }

	/// <summary>
	/// Picks one of three layouts: text only, text with one icon and value, or text with two icons
	/// and values. It then centres the visible parts across the button.
	/// </summary>
	protected virtual void setButtonInfo(TileButtonHandler button, AutoSimpleSprite valueIcon, SpriteText valueText, AutoSimpleSprite valueIcon2, SpriteText valueText2, ButtonInfo info, int[] margin_list = null)
	{
		button.Text = info.ButtonText;
		
		if ( info.IsIconTypeNone() )
		{
			valueIcon.gameObject.SetActive(false);
			valueText.gameObject.SetActive(false);
            if(valueIcon2 != null) {
                valueIcon2.gameObject.SetActive(false);
                valueText2.gameObject.SetActive(false);
            }
            UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { button.spriteText.transform },
                                                          button.transform, true, 0, margin_list);
        } else {
			valueIcon.gameObject.SetActive(true);
		    info.SetIconSprite((AtlasMappedSprite)valueIcon);

			valueText.gameObject.SetActive(true);
		    valueText.SetColor(info.GetTextColor(_InfoTypeColor));
		    valueText.Text = info.InfoText;

		    // The second icon's tile index is its icon type value, without the sheet switching
		    // that SetIconSprite does.
		    if (info.InfoText2 != string.Empty)
			{
				valueIcon2.gameObject.SetActive(true);
				valueIcon2.TileIndex = (int)info.IconType2;

				valueText2.gameObject.SetActive(true);
				valueText2.Text = info.InfoText2;
				
                UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { button.spriteText.transform, valueIcon.transform, valueText.transform, valueIcon2.transform, valueText2.transform },
                                                              button.transform, true, 0, margin_list);
			}
			else
			{
                if(valueIcon2 != null) {
                    valueIcon2.gameObject.SetActive(false);
                    valueText2.gameObject.SetActive(false);
                }

                UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { button.spriteText.transform, valueIcon.transform, valueText.transform },
                                                              button.transform, true, 0, margin_list);
			}
		}
	}

	/// <summary>
	/// One laid-out button: its width in content units and whether that width is absolute or a
	/// share of the leftover space.
	/// </summary>
	protected struct PositionInfo
	{
		public ResizableButton Button;
		public float Width;
		public bool IsAbsolute;
	}
	
	/// <summary>
	/// In the first pass, each button is enabled, filled and measured. Absolute widths add up in
	/// accumAbs and shares in accumRel. In the second pass, the leftover space is split among the
	/// shares. The return value is the total width used. For example: content 600, left and right
	/// offsets 20, gap 10, two buttons at the default 1. Then accumRel is 1200, accumAbs is 10,
	/// fluid is 590, each button is 295 wide, and 600 is returned.
	/// </summary>
	protected float positionButtons()
	{
	    float accumAbs = 0f;
	    float accumRel = 0f;

	    List<PositionInfo> poss = new List<PositionInfo>();

		int i = 0;
		for (; i < _buttons.Length && i < _ButtonInfos.Length; i++)
		{
			var rb = _buttons[i];
			var info = _ButtonInfos[i];
			var button = rb.Button;

            UIUtility.SetButtonEnabled(button, info.Enabled);
			button.gameObject.SetActive(true);

            //버튼의 SpriteText속성의 길이가 버튼에 주어진 길이보다 길면 버튼의 길이를 늘려준다.
            //이 코드는 자식 컴포넌트의 width값을 설정해주는 코드입니다.
            //SpriteText 는 자신의 Width가 변경되면 그에 맞게 크기가 변경됩니다.
            AtlasMappedSprite spBack = button.GetComponent<AtlasMappedSprite>();
            // Applies only when there are at least two buttons. The background is widened to the
            // text width plus 20. ButtonWidth is rewritten on the ButtonInfo itself, so a later
            // Apply sees the changed value.
            if (button.spriteText != null && spBack != null && spBack.width < button.spriteText.GetWidth(info.ButtonText) && _ButtonInfos.Length > 1)  //2버튼이상만 적용하게 조치
            {
                spBack.width = button.spriteText.GetWidth(info.ButtonText) + 20;
                if (info.ButtonWidth * _ContentWidth < spBack.width && info.ButtonWidth != 0f && info.ButtonWidth <= 1f)
                {
                    info.ButtonWidth = spBack.width / _ContentWidth;

                    if (info.ButtonWidth < 9)
                        info.ButtonWidth++;
                }
                else if(info.ButtonWidth > 1f || info.ButtonWidth == 0f)
                {
                    info.ButtonWidth = button.spriteText.GetWidth(info.ButtonText) + 20 ;
                    
                }

            }

            rb.Result = info.Result;
			
		    setButtonInfo(button, rb.ValueIcon, rb.ValueText, rb.ValueIcon2, rb.ValueText2, info, (margin_list != null && margin_list.Length > i) ? margin_list[i] : null );

		    float width;
		    width = info.ButtonWidth;
			
			PositionInfo pi = new PositionInfo();

		    // A 0 width becomes DefaultButtonWidth before the relative or absolute test. That is 1
		    // (the full content width) here and 144 pixels in the classic subclass.
		    if (width == 0f)
		        width = DefaultButtonWidth;

		    if (width <= 1f)
		    {
		        width *= _ContentWidth;
		        accumRel += width;
		        pi.IsAbsolute = false;
		    }
		    else
		    {
		        accumAbs += width;
		        pi.IsAbsolute = true;
		    }
			
			pi.Button = rb;
			pi.Width = width;
			
			poss.Add(pi);
		}

		if (i > 0)
		{
			// Gaps fall only between buttons: n buttons have n - 1 gaps.
			accumAbs += (i - 1) * _buttonBGOffsetBetween;
		}

		float empty = _ContentWidth - _buttonBGOffsetLeft + _buttonBGOffsetRight;

		float fluid = empty - accumAbs;
		// When absolute widths do not fit, _ContentWidth grows to hold them and relative buttons
		// get no space.
		if (fluid < 0)
		{
            _ContentWidth = accumAbs + _buttonBGOffsetLeft - _buttonBGOffsetRight;
            empty = accumAbs;
			fluid = 0;
		}
		
		// Buttons are laid out left to right from this x. A subclass with fillButtonWidth false
		// that has only absolute buttons centres just their total width. For example, two 144
		// buttons with a gap of 10 start at -149.
		float pos = fillButtonWidth ? -empty/2f : (accumRel == 0f ? -accumAbs / 2f : -empty / 2f);

		foreach (PositionInfo p in poss)
		{
			float width;
			if (p.IsAbsolute)
				width = p.Width;
			else
			{
				// A share takes its proportional part of fluid. It is added to accumAbs so the
				// return value includes it.
				width = p.Width*fluid/accumRel;
				accumAbs += width;
			}
			
			ResizableButton rb = p.Button;
			TileButtonHandler button = rb.Button;
			SpriteRoot bgLeft = rb.ButtonLeft;
			SpriteRoot bgCenter = rb.ButtonCenter;
			SpriteRoot bgRight = rb.ButtonRight;

		    // The left and right caps sit at plus or minus half the centre width inside the
		    // button. The button itself is placed so that its left edge lands at pos.
		    float centerWidth = width - bgLeft.width - bgRight.width;
		    float baseX = bgLeft.width + centerWidth/2;

			Vector3 pos2 = bgLeft.transform.localPosition;
			bgLeft.transform.localPosition = new Vector3(-centerWidth/2, pos2.y, pos2.z);

			bgCenter.SetSize(centerWidth, bgCenter.height);

			pos2 = bgRight.transform.localPosition;
			bgRight.transform.localPosition = new Vector3(+centerWidth/2, pos2.y, pos2.z);
			
			pos2 = button.transform.localPosition;
			button.transform.localPosition = new Vector3(pos+baseX, pos2.y, pos2.z);
			
			// The collider is updated after the resize and move, so taps match the new size.
			button.UpdateCollider();
			
			pos += width + _buttonBGOffsetBetween;
		}

		// Buttons with no ButtonInfo are hidden and their Result is cleared, so a stale result
		// cannot come from a reused dialog.
		for (; i < _buttons.Length; i++)
		{
			ResizableButton rb = _buttons[i];
			rb.Button.gameObject.SetActive(false);
			rb.Result = string.Empty;
		}

		return accumAbs;
	}
	
	/// <summary>
	/// Moves the four corner anchors to plus or minus half the content size, then repositions every
	/// resizee against them. accumW is unused here but used by subclasses.
	/// </summary>
	protected virtual void resizeImpl(float accumW)
	{
		// 각 edge 배치.
		Vector3 pos;
		
		pos = _posLT.localPosition;
		_posLT.localPosition = new Vector3(-_ContentWidth / 2f, +_ContentHeight / 2f, pos.z);

		pos = _posRT.localPosition;
		_posRT.localPosition = new Vector3(+_ContentWidth / 2f, +_ContentHeight / 2f, pos.z);

		pos = _posLB.localPosition;
		_posLB.localPosition = new Vector3(-_ContentWidth / 2f, -_ContentHeight / 2f, pos.z);

		pos = _posRB.localPosition;
		_posRB.localPosition = new Vector3(+_ContentWidth / 2f, -_ContentHeight / 2f, pos.z);

		foreach (var resizee in _resizees)
		{
		    resizee.Position();
		}
	}

    /// <summary>
    /// Does nothing when there are more infos than buttons, or when there are none and
    /// allowNoButton is false. Button layout runs before resizeImpl because it can enlarge
    /// _ContentWidth.
    /// </summary>
    public void Apply() {
		int count = _ButtonInfos.Length;
	
		if ((!allowNoButton && count == 0) || count > _buttons.Length)
		  return;

        //버튼의 대한 전체 넓이 설정
		float width = positionButtons();
		resizeImpl(width);
		
        //제목 텍스트와 본문 텍스트 영역의 설정
		_TitleText.gameObject.SetActive(_TitleText.Text.Length > 0);
		
		if (_ContentText.Text.Length == 0)
		{
			_ContentText.gameObject.SetActive(false);
		}
		else
		{
			_ContentText.gameObject.SetActive(true);
			_ContentText.maxWidth=_ContentWidth;
            // Assigning the text to itself runs the Text setter again after maxWidth has changed.
            _ContentText.Text = _ContentText.Text;
		}

        // Clears any result from an earlier use, so callbacks see only the result of the next
        // input.
        _result = string.Empty;
    }

	// 전역 stack 에 등록하여 활성화. content 는 다이얼로그 영역 재정렬.
	public void Show(bool centor_reset=false)
	{
		UIStackManager stack = UIStackManager.Instance;
		if (stack == null)
		  return;

		// Setting Transform.parent keeps the world position, so the local coordinates change.
		// centor_reset puts back the local x and y the content had under its old parent, and both
		// branches set z to 0.
		if (_ContentRoot != null)
		{
			Transform tr = _ContentRoot.transform;

			_contentLastParent = tr.parent;
			_contentLastPos = tr.localPosition;
			
			tr.parent = _posContent;
			if(centor_reset)
				tr.localPosition = new Vector3(_contentLastPos.x, _contentLastPos.y, 0f);
			else
				tr.localPosition = new Vector3(tr.localPosition.x, tr.localPosition.y, 0f);
			tr.localRotation = Quaternion.identity;
			
            _ContentRoot.SetActive(true);
		}
        
		// The stack entry key is the GameObject's hash code as text, so each dialog instance has
		// its own key.
		stack.AddNearest(gameObject.GetHashCode().ToString(), gameObject, _ContentMinDepth);
		gameObject.SetActive(true);
        stack.Position();
	}

	// 전역 stack 에서 제거되면서 비활성화.
	public void Hide()
	{
		UIStackManager stack = UIStackManager.Instance;
		
		// After putting the content back, _ContentRoot is cleared, so a later Show on this
		// instance leaves content alone unless the field is set again.
		if (_ContentRoot != null)
		{
			Transform tr = _ContentRoot.transform;
			tr.parent = _contentLastParent;
			_contentLastParent = null;
			tr.localPosition = _contentLastPos;
			_ContentRoot.SetActive(false);
			_ContentRoot = null;
		}
		
		gameObject.SetActive(false);
		
		if (stack != null)
		  stack.RemoveByObject(gameObject);
	}

    /// <summary>
    /// Checks the four subclasses in turn and calls the matching subclass's DEFAULT_CALLBACK. A
    /// dialog of none of these types is left as it is.
    /// </summary>
    public static void DEFAULT_CALLBACK(DialogBackground db)
    {
        DialogBackgroundClassic dbc = db as DialogBackgroundClassic;
        if (dbc != null)
        {
            DialogBackgroundClassic.DEFAULT_CALLBACK(dbc);
            return;
        }

        DialogBackgroundSquare dbs = db as DialogBackgroundSquare;
        if (dbs != null)
        {
            DialogBackgroundSquare.DEFAULT_CALLBACK(dbs);
            return;
        }

        DialogBackgroundShop dbo = db as DialogBackgroundShop;
        if (dbo != null)
        {
            DialogBackgroundShop.DEFAULT_CALLBACK(dbo);
        }

        DialogBackgroundSlim dbSlim = db as DialogBackgroundSlim;
        if (dbSlim != null)
        {
            DialogBackgroundSlim.DEFAULT_CALLBACK(dbSlim);
        }
    }

    public static DialogBackground CreateClassicDialogBackground()
    {
        return DialogBackgroundClassic.Create();
    }

    public static DialogBackground CreateSquareDialogBackground()
    {
        return DialogBackgroundSquare.Create();
    }

    public static DialogBackground CreateShopDialogBackground()
    {
        return DialogBackgroundShop.Create();
    }

    public static DialogBackground CreateSlimDialogBackground()
    {
        return DialogBackgroundSlim.Create();
    }
    
    // Key를 기반으로 다이얼로그 표시
    public static DialogBackground ShowOKDialog(string titleKey, string contentKey, params object[] paramList)
    {
        string content = TorchStringTable.Instance.GetString(contentKey);
        // string.Format runs only when parameters are passed, so a content string with literal
        // braces is safe without them.
        if (paramList.Length > 0)
            content = string.Format(content, paramList);

        return ShowOKDialogSimple(TorchStringTable.Instance.GetString(titleKey), content);
    }

    public static DialogBackground ShowOKDialogWidthHeight(string titleKey, string contentKey, int width = 0, int height = 0, params object[] paramList)
    {
        string content = TorchStringTable.Instance.GetString(contentKey);
        if (paramList.Length > 0)
            content = string.Format(content, paramList);

        return ShowOKDialogSimple(TorchStringTable.Instance.GetString(titleKey), content, null, width, height);
    }

	public static DialogBackground ShowOKDialogSimple(string title, string content, DialogCallback callback = null, int width=0, int height=0)
	{
		DialogBackground dialog = CreateClassicDialogBackground();
		dialog._TitleText.Text = title;
		dialog._ContentText.Text = content;
        
        // A width of 0 keeps the subclass default, 640 for classic. A height of 0 gives
        // DEFAULT_CONTENT_HEIGHT plus 100, which is 300.
        if(width != 0)
            dialog._ContentWidth = width;

        if(height != 0)
		    dialog._ContentHeight = height;
        else
            dialog._ContentHeight = DEFAULT_CONTENT_HEIGHT + 100;

		dialog._ButtonInfos = new[]
		{
			new ButtonInfo(TorchStringTable.Instance.GetString("ok"), RESULT_YES, true)
		};

		// Without a callback, a tap hides the dialog and returns a classic dialog to its reuse
		// pool.
		dialog._Callback = callback == null ? DEFAULT_CALLBACK : callback;
		dialog.Apply();

	    dialog.Show(false);

	    return dialog;
	}
	
	public static DialogBackground ShowYesNoDialogSimple(string title, string content, DialogCallback callback = null)
	{
		DialogBackground dialog = CreateClassicDialogBackground();
		dialog._TitleText.Text = title;
		dialog._ContentText.Text = content;
		dialog._ContentHeight = DEFAULT_CONTENT_HEIGHT + 100;
		// "no" returns RESULT_BACK, so a callback cannot tell that button apart from the back key.
		dialog._ButtonInfos = new[]
		{
			new ButtonInfo(TorchStringTable.Instance.GetString("no"), RESULT_BACK, true),
			new ButtonInfo(TorchStringTable.Instance.GetString("yes"), RESULT_YES, true)
		};

		dialog._Callback = callback == null ? DEFAULT_CALLBACK : callback;
		dialog.Apply();

	    dialog.Show(false);

	    return dialog;
	}

    /// <summary>
    /// Sets the layer on obj and then on each descendant, depth first.
    /// </summary>
    public void SetLayerRecursively(Transform obj, int layer)
    {
        obj.gameObject.layer = layer;
        for (int i = 0; i < obj.childCount; i++)
            SetLayerRecursively(obj.GetChild(i), layer);
    }

    #endregion
}
