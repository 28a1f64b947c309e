/*
 * List item container that holds an icon placeholder transform and a grade background sprite.
 */
using UnityEngine;

public class DialogItemListItemContainer : UIListItemContainer
{
	public Transform IconPlaceholder;
	public AutoSimpleSprite GradeBackground;
}
