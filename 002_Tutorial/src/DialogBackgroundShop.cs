/*
 * Shop-style dialog background that keeps hidden instances on a static stack for reuse. Create
 * pops instances until it finds a live one, or else instantiates the cached prefab, and then
 * resets size, depth and the border flag. DEFAULT_CALLBACK hides an instance and pushes it back.
 * resizeImpl picks tile 1 of the border sprites when _hasBorder is set and tile 0 when it is not.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DialogBackgroundShop : DialogBackground
{
	static Stack<DialogBackgroundShop> _shopDialogs = new Stack<DialogBackgroundShop>();

	public MultiSimpleSprite _borderSprites;
	public bool _hasBorder;

	public override float DefaultButtonWidth { get { return 1f; } }

	protected override void resizeImpl(float accumW)
	{
		base.resizeImpl(accumW);
		_borderSprites.TileIndex = _hasBorder ? 1 : 0;
	}

	public static void DEFAULT_CALLBACK(DialogBackgroundShop db)
	{
		db.Hide();
		_shopDialogs.Push(db);
	}

	public static new DialogBackgroundShop Create()
	{
		DialogBackgroundShop db = null;
		// Entries whose object has been destroyed compare equal to null in Unity, so they are
		// popped and skipped.
		while(_shopDialogs.Count > 0)
		{
			db = _shopDialogs.Pop();
			if(db != null)
			{
				break;
			}
		}
		if(db == null)
		{
			db = UIStackManager.Instance.
				InstantiateWithCachedPrefab(
						name : "Dialog_Background_Shop",
						parent : null).
				GetComponent<DialogBackgroundShop>();
		}

		db._ContentWidth = DEFAULT_CONTENT_WIDTH;
		db._ContentHeight = 200f;
		db._ContentMinDepth = 0f;
		db._hasBorder = true;
		return db;
	}
}
