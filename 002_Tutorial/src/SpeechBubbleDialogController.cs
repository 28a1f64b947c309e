/*
 * Builds a speech bubble from a cached prefab and keeps it inactive until Show. Show lays out and
 * fills the text from _ctx, which must be set beforehand, then opens the balloon. Hide closes the
 * balloon before deactivating.
 */
using UnityEngine;

/// <summary>
/// A speech bubble: shows the string of _ctx.key, wrapped at _ctx.maxWidth, in a balloon that
/// points from _ctx.dir.
/// </summary>
public class SpeechBubbleDialogController : MonoBehaviour
{
	public SpriteText _text;
	public ChattingBalloonController _balloon;
	public SpeechBubbleContext _ctx = new SpeechBubbleContext();

	public static SpeechBubbleDialogController Create()
	{
		GameObject go = UIStackManager.Instance.InstantiateWithCachedPrefab("Dialog_SpeechBubble", null);
		SpeechBubbleDialogController ctrl = go.GetComponent<SpeechBubbleDialogController>();
		// Left inactive so the caller can fill _ctx before Show activates it.
		go.SetActive(false);
		return ctrl;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		// Without a key, the text keeps what it last showed, along with its old width and
		// alignment.
		if (null != _ctx.key && null != _text)
		{
			_text.maxWidth = _ctx.maxWidth;
			// Any direction other than the two left ones aligns the text right.
			bool left = _ctx.dir == SpeechBubbleContext.Dir.TOP_LEFT || _ctx.dir == SpeechBubbleContext.Dir.BOTTOM_LEFT;
			_text.SetAlignment(left ? SpriteText.Alignment_Type.Left : SpriteText.Alignment_Type.Right);
			_text.Text = TorchStringTable.Instance.GetString(_ctx.key);
		}
		if (null != _balloon)
		{
			_balloon.ShowBalloon();
		}
	}

	public void Hide()
	{
		if (null != _balloon)
		{
			_balloon.HideBalloon();
		}
		gameObject.SetActive(false);
	}
}
