/*
 * A dialog variant with fixed-width buttons, extra left and right patches that follow the button
 * row, and a static pool of hidden dialogs. Create takes a pooled dialog or builds one from the
 * prefab, and resets only its size and depth. DEFAULT_CALLBACK hides the dialog and puts it back
 * in the pool.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DialogBackgroundClassic : DialogBackground
{
	#region constant

	/// <summary>
	/// Hides the base width of 600. DEFAULT_CONTENT_HEIGHT still comes from the base (200).
	/// </summary>
	public new const float DEFAULT_CONTENT_WIDTH = 640f;

	#endregion


	#region members

	public Transform		_patchBBGL, _patchBBGR;

    #endregion

    #region overridable

    protected override bool fillButtonWidth { get { return false; } }
    public override float DefaultButtonWidth { get { return 144f; } }

    #endregion

    #region implementation

    /// <summary>
    /// Holds hidden dialogs for Create to reuse. A pooled dialog keeps fields such as _ButtonInfos,
    /// _Callback and the texts from its last use.
    /// </summary>
    private static Stack<DialogBackgroundClassic> _classicDialogs = new Stack<DialogBackgroundClassic>();
	
	/// <summary>
	/// Without an icon, only the button text is set and no alignment is done.
	/// </summary>
	protected override void setButtonInfo(TileButtonHandler button, AutoSimpleSprite valueIcon, SpriteText valueText, AutoSimpleSprite valueIcon2, SpriteText valueText2, ButtonInfo info, int[] margin_list = null)
	{
		if (info.IsIconTypeNone())
		{
			//버튼 정보만 채워넣는다.
			button.Text=info.ButtonText;
			
			valueIcon.gameObject.SetActive(false);
			valueText.gameObject.SetActive(false);
            if(valueIcon2 != null) {
                valueIcon2.gameObject.SetActive(false);
                valueText2.gameObject.SetActive(false);
            }
				return;
		}
		else
		{
			//버튼 정보는 일단 텅텅 비우고.
			button.Text=info.ButtonText+"\n ";
		}
		
		valueIcon.gameObject.SetActive(true);
	    info.SetIconSprite((AtlasMappedSprite)valueIcon);
		
		valueText.gameObject.SetActive(true);
	    valueText.SetColor(info.GetTextColor(_InfoTypeColor));

		if (info.InfoText2 != string.Empty)
		{
			valueIcon2.gameObject.SetActive(true);
			valueIcon2.TileIndex = (int)info.IconType2;

			valueText2.gameObject.SetActive(true);
			// The second text's colour is indexed directly by IconType2, not through GetTextColor.
			valueText2.SetColor(_InfoTypeColor[(int)info.IconType2]);
			
			valueText.Text = info.InfoText;
			valueText2.Text = info.InfoText2;
            
            UIUtility.AlignComponentsHorizontallyToCenter( new Transform[] { button.spriteText.transform, valueIcon.transform, valueText.transform, valueIcon2.transform, valueText2.transform },
                                                           button.transform, true, 0, margin_list);
		}
		else
		{
			UIUtility.SetTextWithIconOnLeft(valueText, info.InfoText);
		}
	}
	
	/// <summary>
	/// accumW is the total button row width from positionButtons. For example, 298 puts the patches
	/// at -149 and +149.
	/// </summary>
	protected override void resizeImpl(float accumW)
	{
		//좌우의 BBG패치 배치.
		Vector3 pos;
		
		pos = _patchBBGL.transform.localPosition;
		_patchBBGL.transform.localPosition = new Vector3(-accumW / 2f, pos.y, pos.z);
		pos = _patchBBGR.transform.localPosition;
		_patchBBGR.transform.localPosition = new Vector3(+accumW / 2f, pos.y, pos.z);
		
		base.resizeImpl(accumW);
	}

    public static void DEFAULT_CALLBACK(DialogBackgroundClassic db)
    {
        db.Hide();
        
        // A dialog already in the pool is not pushed twice, so Create cannot hand out the same
        // instance to two callers.
        foreach (var d in _classicDialogs)
        {
            if (d == db)
                return;
        }
        
        _classicDialogs.Push(db);
    }

    public static DialogBackgroundClassic Create()
    {
        DialogBackgroundClassic dialog = null;
        // Unity objects destroyed while pooled compare equal to null and are skipped.
        while (_classicDialogs.Count > 0)
        {
            dialog = _classicDialogs.Pop();
            if (dialog != null)
                break;
        }
        
        if (dialog == null)
            dialog = UIStackManager.Instance.InstantiateWithCachedPrefab("Dialog_Background_Classic", null).GetComponent<DialogBackgroundClassic>();
        
        dialog._ContentWidth = DEFAULT_CONTENT_WIDTH;
        dialog._ContentHeight = DEFAULT_CONTENT_HEIGHT;
        dialog._ContentMinDepth = 0f;
        return dialog;
    }

    #endregion
}
