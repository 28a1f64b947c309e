/*
 * Square dialog background, pooled through a static stack like the other variants. Create resets
 * _tabReady to false. resizeImpl then uses that flag: when set, it activates _patchBTS and picks
 * tile 1 of _tabRelated; when not, it hides _patchBTS and uses tile 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DialogBackgroundSquare : DialogBackground
{
	static Stack<DialogBackgroundSquare> _squareDialogs = new Stack<DialogBackgroundSquare>();

	public GameObject _patchBTS;
	public MultiSimpleSprite _tabRelated;
	public bool _tabReady;

	public override float DefaultButtonWidth { get { return 1f; } }

	protected override void resizeImpl(float accumW)
	{
		base.resizeImpl(accumW);
		_patchBTS.SetActive(_tabReady);
		_tabRelated.TileIndex = _tabReady ? 1 : 0;
	}

	public static void DEFAULT_CALLBACK(DialogBackgroundSquare db)
	{
		db.Hide();
		_squareDialogs.Push(db);
	}

	public static new DialogBackgroundSquare Create()
	{
		DialogBackgroundSquare db = null;
		// Destroyed instances left on the stack compare equal to null and are thrown away.
		while(_squareDialogs.Count > 0)
		{
			db = _squareDialogs.Pop();
			if(db != null)
			{
				break;
			}
		}
		if(db == null)
		{
			db = UIStackManager.Instance.
				InstantiateWithCachedPrefab(
						name : "Dialog_Background_Square",
						parent : null).
				GetComponent<DialogBackgroundSquare>();
		}

		db._ContentWidth = DEFAULT_CONTENT_WIDTH;
		db._ContentHeight = 200f;
		db._ContentMinDepth = 0f;
		db._tabReady = false;
		return db;
	}
}
