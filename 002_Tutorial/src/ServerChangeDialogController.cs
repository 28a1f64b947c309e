/*
 * Lets the player pick a game server from the list in game data and, on confirm, switches the
 * server URL and restarts at the logo scene. ShowSelectServer reuses the object tagged
 * "UISTACK_SELECET_SERVER" or instantiates the prefab, wraps it in a classic dialog and calls
 * show(true), which runs Init. Taps go to InputDelegate, which records the chosen domain in
 * _strChangeServer. On close the dialog callback applies the change only for the yes result, then
 * puts the object back on the UI stack under the same tag so the next call can reuse it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ServerChangeDialogController : MonoBehaviour
{
    [System.Serializable]
    public class ServerInfo
    {
        public GameObject _root;
        public TileButtonHandler _button;
        public AutoSimpleSprite _spriteCheck;
        public SpriteText _textServerName;
    };

    public ServerInfo[] _serverInfo;
   
    /// <summary>
    /// Domain picked by the last tap; it stays empty until a tap, and an empty value makes
    /// ChangeSever do nothing.
    /// </summary>
    private string _strChangeServer = string.Empty;
    /// <summary>
    /// Slot i is paired with server list entry i. The tapped button is disabled to mark the
    /// selection and all other buttons are re-enabled.
    /// </summary>
    void InputDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            List<obritia.Login.LoginAns.SelectServer> listServer =
                     PridaRix.JDGameData.GetSelectServerList();

            for (int i = 0; i < _serverInfo.Length; i++)
            {
                if (ptr.targetObj.gameObject == _serverInfo[i]._button.gameObject)
                {
                    _strChangeServer = listServer[i].domain;
                    UIUtility.SetButtonEnabled(_serverInfo[i]._button, false);
                }
                else
                {
                    UIUtility.SetButtonEnabled(_serverInfo[i]._button, true);
                }
            }
        }
    }

    /// <summary>
    /// Slots beyond the server count are hidden. The button for the current server is disabled,
    /// comparing URLs without regard to case.
    /// </summary>
    void Init()
    {
        List<obritia.Login.LoginAns.SelectServer> listServer =
                     PridaRix.JDGameData.GetSelectServerList();

        for (int i = 0; i < _serverInfo.Length; i++)
        {
            if (i >= listServer.Count)
            {
                _serverInfo[i]._root.SetActive(false);
            }
            else
            {
                _serverInfo[i]._root.SetActive(true);
                _serverInfo[i]._button.SetInputDelegate(InputDelegate);
                _serverInfo[i]._textServerName.Text = TorchStringTable.Instance.GetString(listServer[i].region);
                if (PridaRix.JDGameData.ServerUrl.ToLower() == listServer[i].domain.ToLower())
                {
                    UIUtility.SetButtonEnabled(_serverInfo[i]._button, false);
                }
                else
                {
                    UIUtility.SetButtonEnabled(_serverInfo[i]._button, true);
                }
            }
        }
    }
    /// <summary>
    /// Hiding pushes the object to the back of the UI stack instead of deactivating it.
    /// </summary>
    void show(bool bShow)
    {
        if (bShow)
        {
            Init();
        }
        else
        {
            UIStackManager.Instance.MakeFarthest(gameObject);
        }
    }
    void onClose(DialogBackground db)
    {
        show(false);
        
        if (db != null)
        {
            DialogBackground.DEFAULT_CALLBACK(db);
        }
    }

    /// <summary>
    /// Does nothing when no server was picked or the pick matches the current URL in any case;
    /// otherwise it stores the new URL and restarts from the logo scene.
    /// </summary>
    void ChangeSever()
    {
        if (PridaRix.JDGameData.ServerUrl.ToLower() == _strChangeServer.ToLower() || string.IsNullOrEmpty(_strChangeServer))
        {
            return;
        }

        PridaRix.JDGameData.ServerUrl = _strChangeServer;
        SceneManager.GoToLogo();
    }

    public static void ShowSelectServer()
    {
        UIStackManager uim = UIStackManager.Instance;
        
        if (uim != null)
        {
            GameObject selServer = uim.ObjectByTag("UISTACK_SELECET_SERVER");
            TorchStringTable strTable = TorchStringTable.Instance;
            if (selServer == null)
            {
                selServer = uim.InstantiateWithCachedPrefab("Dialog_ServerList", null);
            }
            else
            {
                // A reused object is taken off the stack here and re-added under its tag when the
                // dialog closes.
                uim.RemoveByObject(selServer);
            }

            ServerChangeDialogController selServerCtrl = selServer.GetComponent<ServerChangeDialogController>();

            DialogBackgroundClassic db =
                DialogBackgroundClassic.Create();

            db._TitleText.Text = strTable.GetString("server_dialog_title");

            db._ContentText.Text = string.Empty;

            db._ContentRoot = selServer;

            db._ContentWidth = 560f;
            db._ContentHeight = 254f;
            db._ButtonInfos = new DialogBackground.ButtonInfo[]
            {
                new DialogBackground.ButtonInfo(strTable.GetString("cancel"), "DIALOG_BACKGROUND_BACK"),
                new DialogBackground.ButtonInfo(strTable.GetString("ok"),
                "DIALOG_BACKGROUND_YES")
            };

            // The change is applied only for the yes result; closing and re-adding to the stack
            // happen for both buttons.
            db._Callback = sdb =>
                {
                    string result = db.Result;
                    if (result.Equals("DIALOG_BACKGROUND_YES"))
                    {
                        selServerCtrl.ChangeSever();
                    }
                    selServerCtrl.onClose(sdb);
                    uim.AddFarthest("UISTACK_SELECET_SERVER", selServer, 0f);
                };

            db.Apply();
            db.Show(false);

            selServerCtrl.show(true);
        }
    }
}
