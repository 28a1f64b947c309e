/*
 * Drives the one-on-one waiting-room view. Show lays out the room, fills the character panels from
 * the current room context and shows the invite button only for friendly matches. RefreshRoom
 * rebuilds the shared object-id-to-panel map, which the static StartGame later walks to place each
 * player's model again with no placeholder. ReadyGame hides the invite button and sends a ready
 * request guarded against overlap, and the ready and start notifications drive the versus dialog
 * in friendly matches only. Going back stops the ping check, detaches the local PC and leaves for
 * the death match tab or the village.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using obritia.Game;

public class OneOnOneRoomController : OneOnOneMatchController
{
    #region Inspector members
    public GameObject _pendingDialogContent;
    public AtlasMappedSprite _countNum;
    public TileButtonHandler _inviteButton;
    #endregion

    #region Member Variables
    /// <summary>
    /// Reset to 1 on each refresh and increased once per listed player, so it ends at the player
    /// count plus one.
    /// </summary>
    private int _currAssigned = 0;

    /// <summary>
    /// True while a ready request is in flight; processReadyGame exits at once while it is set.
    /// </summary>
    bool _readyGameTransaction = false;
    #endregion

    #region Message Handler
    private void Start()
    {
        DeathMatchContext.Instance.AddView(this.gameObject);
    }   

    #endregion

    #region Public interfaces
    /// <summary>
    /// Hides the invite button before redrawing the panels.
    /// </summary>
    public void RefreshPlayerList()
    {
        SetInviteButton(false);
        RefreshRoom();        
    }

    /// <summary>
    /// Showing lays out the titles before filling the panels, then mutes the local PC's audio
    /// listener. Hiding only restores the system sleep timeout.
    /// </summary>
    public override void Show(bool show, bool withAnim)
    {
        if (show)
        {
            this.gameObject.SetActive(true);
            InitializeRoom();
            RefreshRoom();
            DisableAudioListener();

            TopMenuController.OnBottomMenuAnimationDone();

            if (DeathMatchContext.Instance.IsFriendlyMatch == true)
            {
                _inviteButton.gameObject.SetActive(true);
                UIUtility.SetButtonEnabled(_inviteButton, true);
            }
            else
            {
                _inviteButton.gameObject.SetActive(false);
                UIUtility.SetButtonEnabled(_inviteButton, false);
            }
        }
        else
        {            
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
    #endregion

    #region Message Handler     


    protected override void InitializeRoom()
    {
        base.InitializeRoom();
        TorchStringTable stringTable = TorchStringTable.Instance;
        if (stringTable != null)
        {
            string mapName;
            // Friendly rooms prefix the room number with the game server number: server 3 and room
            // 45 display 30045. Other rooms show roomNo_ alone.
            uint roomNoDisplay = DeathMatchContext.Instance.IsFriendlyMatch == true ? Network.Instance._roomContext.roomNo_ + 10000 * Network.Instance.GameServerNo : Network.Instance._roomContext.roomNo_;

            // Only level index 2004 gets a map name, the skyarena title string; every other index
            // shows N/A.
            switch (JDConfig.Instance._levelIndex)
            {
                case 2004:
                    mapName = stringTable.GetString("map_title_skyarena", true);
                    break;

                default:
                    mapName = "N/A";
                    break;
            }

            if (_roomTitle != null)
                _roomTitle.Text = string.Format("{0}. {1}", roomNoDisplay, stringTable.GetString("versus_mode_1on1", true));

            if (_mapTitle != null)
                _mapTitle.Text = string.Format(stringTable.GetString("death_info_map_f", true), mapName);
        }
    }

    /// <summary>
    /// Needs a room context. Blue-team players fill panels from index 0 and all others from the
    /// middle, so with 4 panels blue uses 0 and 1 and the rest use 2 and 3. Unused panels on each
    /// side are cleared.
    /// </summary>
    public void RefreshRoom()
    {  
        Network.RoomContext roomCtxt = Network.Instance._roomContext;
        int blueIndex = 0;
        int halfcount = _charPanels.Length / 2;
        int redIndex = halfcount;
        uint host_object_id = roomCtxt.hostObjectId_;
        _currAssigned = 1;

        // Emptied first so the map holds only players from this refresh.
        _objIDToCharPanel.Clear();
        foreach (Network.PlayerContext player in roomCtxt.players_)
        {
            CharPanel target;
            uint object_id = player.player.instanceInfo.objectId;

            if (player.teamId == (uint)TorchCharacterController.TeamID.e_BlueTeam)
                target = _charPanels[blueIndex++];
            else
                target = _charPanels[redIndex++];

            // Scores appear only outside friendly matches. The player's first ladder record is
            // shown, then for the local player _myPoint overwrites it.
            if (DeathMatchContext.Instance.IsFriendlyMatch == false)
            {
                foreach (DeathMatchRecord record in roomCtxt.deathMatchRecs_)
                {
                    if (record.objectId == object_id)
                    {
                        target.PointAssign(record.ladderPoint);
                        break;
                    }
                }
                if (ObjectManager.Instance.GetLocalPCObjectId() == object_id)
                    target.PointAssign((uint)_myPoint);
            }
            ++_currAssigned;
            target.Assign(player);

            // Dictionary.Add throws if two players share an object id.
            _objIDToCharPanel.Add(object_id, target);
        }

        // Clears unused blue panels up to the halfway index, then unused red panels to the end of
        // the array.
        for (; blueIndex < halfcount; ++blueIndex)
        {
            CharPanel target = _charPanels[blueIndex];
            target.Clear();
        }

        for (; redIndex < _charPanels.Length; ++redIndex)
        {
            CharPanel target = _charPanels[redIndex];
            target.Clear();
        }
    }

    /// <summary>
    /// Always reports the back press as handled. The local PC is unparented first so it is detached
    /// from any UI object it was placed under.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        DeathMatchContext.Instance.StopPingCheck();

        Transform onORoomCtrlObj = ObjectManager.Instance.GetLocalPC();
        if (onORoomCtrlObj != null)
        {
            onORoomCtrlObj.parent = null;
        }

        // Ranked PvP returns to the one-on-one death match tab; friendly matches and non-PvP
        // levels go to the village.
        if (JDConfig.Instance.IsPVP() == true &&
            DeathMatchContext.Instance.IsFriendlyMatch == false)
        {
            StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE", null));
        }
        else
        {
            StartCoroutine(SceneManager.Instance.GoToVillageWithContent(null, null));
        }
        return true;
    }
    #endregion

    #region Private Routines
    /// <summary>
    /// Static, so it works without a controller instance. It uses the map filled by the last
    /// RefreshRoom and places each model with a null placeholder.
    /// </summary>
    public static void StartGame()
    {
        ObjectManager objectManager = ObjectManager.Instance;
        uint localID = objectManager.GetLocalPCObjectId();
        foreach (KeyValuePair<uint, CharPanel> card in _objIDToCharPanel)
        {
            uint object_id = card.Value.PlayerInfo.player.instanceInfo.objectId;
            if (object_id == localID)
            {
                SceneManager.PlaceLocalPCForUI(null, false);
            }
            else
            {
                Transform player = objectManager.FindObject(object_id);
                if (null != player)
                {
                    SceneManager.PlaceSimulatedPCForUI(null, player, false);
                }
            }
        }
    }

    /// <summary>
    /// Counts panels without a player and opens the invite dialog for that many slots, passing the
    /// guild ladder flag. When every panel is filled, nothing opens.
    /// </summary>
    public void OnInviteButton()
    {
        int emptyCount = 0;
        foreach (CharPanel panel in _charPanels)
        {
            if (panel.Assigned == false)
            {
                ++emptyCount;
            }
        }

        if (emptyCount > 0)
        {
            bool bGuildLadder = DeathMatchContext.Instance.IsGuildLadderMatch;
            InviteDialogController.ShowInvite(emptyCount, bGuildLadder);
        }
    }

    /// <summary>
    /// True when the UI stack holds an object tagged as the one-on-one match room.
    /// </summary>
    public static bool IsEnabled()
    {
        UIStackManager stackMgr = UIStackManager.Instance;
        if (stackMgr != null)
        {            
            return (stackMgr.ObjectByTag("UISTACK_ONEONONEMATCHROOM") != null);
        }

        return false;
    }

    /// <summary>
    /// The flag is cleared right after the response so a failed request can be sent again. A
    /// response error shows its user error unless that is NONE; other errors go to the default
    /// check.
    /// </summary>
    IEnumerator processReadyGame()
    {
        if (_readyGameTransaction)
            yield break;

        _readyGameTransaction = true;

        RPCContext rpc = new RPCContext();

        yield return StartCoroutine(Network.Instance.RPC_ReadyGameReq(rpc, true));

        _readyGameTransaction = false;

        if (RPCContext.RPCError.RPC_ERROR_RESPONSE == rpc._errorCode)
        {
            obritia.Common.ErrorCode userErr = (obritia.Common.ErrorCode)rpc._userErrorCode;
            if (obritia.Common.ErrorCode.NONE != userErr)
            {
                ErrorDialog.ShowCommonError(userErr);
            }
            yield break;
        } 

        if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false))
            yield break;

        yield break;
    }

    /// <summary>
    /// Hides the invite button before the ready request starts.
    /// </summary>
    public void ReadyGame()
    {
        SetInviteButton(false);
        StartCoroutine(processReadyGame());
    }

    public void SetInviteButton(bool active)
    {
        _inviteButton.gameObject.SetActive(active);
    }

    /// <summary>
    /// Returns null when the UI stack or the tagged room object is missing.
    /// </summary>
    public static OneOnOneRoomController GetCtrl()
    {
        UIStackManager stackMgr = UIStackManager.Instance;
        if( null != stackMgr )
        {
            GameObject controllerObj = stackMgr.ObjectByTag( "UISTACK_ONEONONEMATCHROOM" );
            if( controllerObj != null )
            {
                return controllerObj.GetComponent<OneOnOneRoomController>();
            }
        }

        return null;
    }

    /// <summary>
    /// Only in friendly matches, this calls StartGame(true) on the versus dialog when the dialog
    /// exists.
    /// </summary>
    public void onMessageReadyGameNoti()
    {
        if (DeathMatchContext.Instance.IsFriendlyMatch == true)
        {
            //상대가 준비완료 했습니다.
            VersusDialogController dialog = VersusDialogController.GetCtrl();
            if (dialog != null)
            {
                dialog.StartGame(true);
            }
        }
    }

    /// <summary>
    /// In friendly matches, a start notice marked unsuccessful stops here; otherwise the versus
    /// dialog gets StartGame(false). A null message skips the success check.
    /// </summary>
    public void onMessageStartGameNoti(object s)
    {
        if (DeathMatchContext.Instance.IsFriendlyMatch == true)
        {
            StartGameNoti message = (StartGameNoti)s;
            if (null != message)
            {
                //게임을 시작하지 못했을경우
                if (!message.success)
                {
                    return;
                }
            }

            VersusDialogController dialog = VersusDialogController.GetCtrl();
            if (dialog != null)
            {
                dialog.StartGame(false);
            }
        }
    }
    #endregion
}
