/*
 * Login dialog content that holds inspector references; its back action shows the quit dialog and
 * reports the back press as handled.
 */
using UnityEngine;

public class LoginDialogController : UIStackContent
{
    public GameObject _background;
    public LogoController.BIInfo[] _logoBIs;
    public UITextField _serverIPField;
    public UITextField _IDField;
    public TileButtonHandler _changeServerButton;
    public TileButtonHandler _loginButton;

    public override bool OnUIStackManagerBack()
    {
        ErrorDialog.ShowQuitDialog();
        return true;
    }
}
