/*
 * Fills a PC name plate. Show sets fonts for the player's language, writes the name and guild, and
 * hides the guild line when it is empty. Refresh colours the name with the team colour when the PC
 * is on the local player's team, and with the enemy colour otherwise.
 */
using UnityEngine;
using obritia.Common;

public class GamePCNameController : UnityEngine.MonoBehaviour
{
  public SpriteText _nameText;
  public SpriteText _guildText;
  public Color _teamColor;
  public Color _enemyColor;
  public Color _villageColor;
  
  public void Show(TorchPCSimulatedController ctrl)
  {
    TorchStringTable tst = TorchStringTable.Instance;
    obritia.Common.Lang lang = ctrl.LangID;
    TextAsset fnt = tst.GetFont(lang);
    Material fntMt = tst.GetFontMaterial(lang);
    _nameText.SetFont(fnt, fntMt);
    _guildText.SetFont(fnt, fntMt);
    _nameText.Text = ctrl._OwnerNetId;
    _guildText.Text = ctrl._info.simpleInfo.guildName;
    _guildText.gameObject.SetActive(_guildText.Text.Length > 0);
  }

  public void Refresh(TorchPCSimulatedController ctrl)
  {
    _nameText.SetColor(ctrl.IsLocalPCTeam() ? _teamColor : _enemyColor);
  }
}
