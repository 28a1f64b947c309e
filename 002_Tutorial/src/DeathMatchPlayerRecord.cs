using UnityEngine;

/// <summary>
/// One player's row in the death-match record table of DeathMatchResultMenuController.
/// </summary>
public class DeathMatchPlayerRecord : MonoBehaviour
{
	public SpriteText _textGuildName;
	public SpriteText _textCharName;
	public SpriteText _textKill;
	public SpriteText _textDeath;
	public SpriteText _textScore;
	public SpriteText _textReward;
	public UIButton _btnClass;
}
