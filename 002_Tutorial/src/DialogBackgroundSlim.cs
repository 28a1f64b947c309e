/*
 * Slim dialog background, pooled through a static stack in the same way as the shop variant. It
 * allows zero buttons, turns off fillButtonWidth and gives each button a default width of 180.
 * resizeImpl shows the title backgrounds and repositions the title only when the title text is
 * non-empty. It also toggles the button separator from _showSeparator.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DialogBackgroundSlim : DialogBackground
{
	static Stack<DialogBackgroundSlim> _slimDialogs = new Stack<DialogBackgroundSlim>();

	public AnchoredManipulator _titleAnchored;
	public GameObject[] _titleBGs;
	public GameObject _buttonSeparator;
	public bool _showSeparator = true;

	protected override bool allowNoButton { get { return true; } }
	protected override bool fillButtonWidth { get { return false; } }
	public override float DefaultButtonWidth { get { return 180f; } }

	protected override void resizeImpl(float accumW)
	{
		base.resizeImpl(accumW);
		// Only text that is exactly empty hides the title backgrounds; whitespace still counts as
		// a title.
		if(_TitleText.Text.Equals(string.Empty))
		{
			for(int i = 0, cnt = _titleBGs.Length; i < cnt; i++)
			{
				_titleBGs[i].SetActive(false);
			}
		}
		else
		{
			for(int i = 0, cnt = _titleBGs.Length; i < cnt; i++)
			{
				_titleBGs[i].SetActive(true);
			}
			_titleAnchored.Position();
		}

		_buttonSeparator.SetActive(_showSeparator);
	}

	public static void DEFAULT_CALLBACK(DialogBackgroundSlim db)
	{
		db.Hide();
		_slimDialogs.Push(db);
	}

	public static new DialogBackgroundSlim Create()
	{
		DialogBackgroundSlim db = null;
		while(_slimDialogs.Count > 0)
		{
			db = _slimDialogs.Pop();
			if(db != null)
			{
				break;
			}
		}
		if(db == null)
		{
			db = UIStackManager.Instance.
				InstantiateWithCachedPrefab(
						name : "Dialog_Background_Slim",
						parent : null).
				GetComponent<DialogBackgroundSlim>();
		}

		db._ContentWidth = DEFAULT_CONTENT_WIDTH;
		db._ContentHeight = 200f;
		db._ContentMinDepth = 0f;
		// A reused instance keeps its last value, so the flag is reset here; the helper sets its
		// own value after Create.
		db._showSeparator = true;
		return db;
	}
}
