/*
 * Drives the death/pause dialog of a team deathmatch, using one prefab instance registered in the
 * UI stack under the tag "UISTACK_GRESURRECT". The resurrect section shows a countdown and a
 * gem-priced revive button. The pause section shows live team rankings with continue and give-up
 * buttons. The static Show/Hide entry points locate or create the instance through getCtrl and
 * then call the private show and hide methods, which toggle the three section roots. Coroutines
 * are started and stopped by string name, so each show stops a named coroutine before restarting
 * it. Every hide goes through hideImpl, which also leaves the menu phase.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class GameDeathResurrectDialogController : UIStackContent
{
    [Serializable]
    public class DeathRankEntry : GameResultDialogControllerBase.RankEntry
    {
        public GameObject Rank;
        public SpriteText KillValue;
        public SpriteText DeathValue;

        protected obritia.Game.DeathMatchInfoNoti.PerUserInfo userInfo = null;

        /// <summary>
        /// The base Assign receives the point total as text, and the record is stored so Comparator
        /// can rank rows later.
        /// </summary>
        public void Assign(obritia.Game.CharacterSimpleInfo player, obritia.Game.DeathMatchInfoNoti.PerUserInfo info)
        {
            Assign(player, info.point.ToString());
            userInfo = info;
            Rank.SetActive(true);
            KillValue.gameObject.SetActive(true);
            KillValue.Text = info.killCount.ToString();
            DeathValue.gameObject.SetActive(true);
            DeathValue.Text = info.deathCount.ToString();
        }

        /// <summary>
        /// Resets the row to the empty state: no record, and the rank, kill and death widgets
        /// hidden.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            userInfo = null;
            Rank.SetActive(false);
            KillValue.gameObject.SetActive(false);
            DeathValue.gameObject.SetActive(false);
        }

        /// <summary>
        /// Orders rows by descending points. Rows without a record sort after filled ones, and two
        /// empty rows compare equal. Example: points 40 and 25 give 25 - 40 = -15, so the 40-point
        /// row comes first.
        /// </summary>
        public static int Comparator(DeathRankEntry lhs, DeathRankEntry rhs)
        {
            if ((null == lhs.userInfo) || (null == rhs.userInfo))
            {
                return (lhs.userInfo == rhs.userInfo) ? 0 : ((null == lhs.userInfo) ? 1 : -1);
            }
            return (int)(rhs.userInfo.point) - (int)(lhs.userInfo.point);
        }
    }

    public Transform _resurrectPos;
    public AutoSimpleSprite _countDigit;
    public SpriteTransitionHandler _countAnim;
    public TileButtonHandler _resurrectButton;
    public SpriteText _resurrectPrice;

    public Transform _statusPos;
    public SpriteText _blueTitle;
    public SpriteText _blueScore;
    public DeathRankEntry[] _blueEntries;
    public SpriteText _redTitle;
    public SpriteText _redScore;
    public DeathRankEntry[] _redEntries;
    public Transform _myRankSelected;

    public Transform _pausePos;
    public TileButtonHandler _continueButton;
    public TileButtonHandler _giveUpButton;

    /// <summary>
    /// Next digit the countdown will show; -1 when no countdown has been set up.
    /// </summary>
    private int _currCountDown = -1;

    // resurrect
    private void resumeCountDown()
    {
        StartCoroutine("processCountDown");
    }

    /// <summary>
    /// Shared hide path for both sections. Deactivating the GameObject also halts any coroutines
    /// still running on it. The object is removed from the stack and destroyed only when a manager
    /// is given and destroy is true; otherwise the cached instance is kept for the next show.
    /// </summary>
    private void hideImpl(UIStackManager uim, bool destroy)
    {
        StopCoroutine("processRefreshRanking");
        gameObject.SetActive(false);
        JDConfig.Instance.SetMenuPhase(false, true);
        if (null != uim && destroy)
        {
            uim.RemoveByObject(this.gameObject);
            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Shows each value from _currCountDown down to 0, one per second. Example: a start of 5 shows
    /// 5, 4, 3, 2, 1, 0 over about six seconds. The camera controller is looked up once at the
    /// start.
    /// </summary>
    private IEnumerator processCountDown()
    {
        IsometricCameraController camCtrl = Camera.main.transform.GetComponent<IsometricCameraController>();
        while (_currCountDown >= 0)
        {
            // While the camera is in cinematic mode the count is frozen, so time spent in a
            // cutscene is not counted.
            while (null != camCtrl && camCtrl.IsInCinematicMode())
            {
                yield return null;
            }
            _countDigit.TileIndex = _currCountDown;
            _countAnim.Play(0.0f);
            yield return new WaitForSeconds(1);
            --_currCountDown;
        }
        yield break;
    }

    /// <summary>
    /// Sorts by descending points. The points are cast to int before subtracting, so the difference
    /// is signed.
    /// </summary>
    private static int perUserInfoComparer(obritia.Game.DeathMatchInfoNoti.PerUserInfo lhs, obritia.Game.DeathMatchInfoNoti.PerUserInfo rhs)
    {
        return (int)rhs.point - (int)lhs.point;
    }

    /// <summary>
    /// Rebuilds both team boards from the latest match notification. Each team is sorted by points,
    /// and its players are written into consecutive entry slots. Players that the room context
    /// can't resolve are skipped and take no slot. The unused slots at the tail are cleared and
    /// hidden. The number of resolved players on a team must not exceed the length of that team's
    /// entry array.
    /// </summary>
    private void refreshRanking()
    {
        DeathMatchContext deathCtx = DeathMatchContext.Instance;
        obritia.Game.DeathMatchInfoNoti noti = deathCtx._deathMatchInfo;
        Network.RoomContext roomCtx = Network.Instance._roomContext;
        List<obritia.Game.DeathMatchInfoNoti.PerUserInfo> sorter = new List<obritia.Game.DeathMatchInfoNoti.PerUserInfo>();
        uint localPCObjId = ObjectManager.Instance.GetLocalPCObjectId();

        TorchStringTable textTable = TorchStringTable.Instance;
        // The blue and red columns always keep their colour, and only their titles change so that
        // the local player's side reads as "mine".
        if (deathCtx.IsRedTeam)
        {
            _blueTitle.Text = textTable.GetString("death_team_opponent");
            _redTitle.Text = textTable.GetString("death_team_mine");
        }
        else
        {
            _blueTitle.Text = textTable.GetString("death_team_mine");
            _redTitle.Text = textTable.GetString("death_team_opponent");
        }
        _blueScore.Text = deathCtx.BlueScore.ToString(); ;
        _redScore.Text = deathCtx.RedScore.ToString(); ;

        int index = 0;
        sorter.AddRange(noti.blueTeam.userInfos);
        sorter.Sort(perUserInfoComparer);
        foreach (obritia.Game.DeathMatchInfoNoti.PerUserInfo info in sorter)
        {
            Network.PlayerContext player = roomCtx.GetPlayer(info.objectId);
            if (null == player)
            {
                continue;
            }
            DeathRankEntry entry = _blueEntries[index++];
            entry.Assign(player.player.simpleInfo, info);
            entry.Panel.SetActive(true);

            // Moves the highlight onto the local player's row. If that player appears on neither
            // team, the highlight stays where it was.
            if (info.objectId == localPCObjId)
            {
                UIUtility.MoveToTransform2D(_myRankSelected, entry.Panel.transform);
            }
        }
        for (; index < _blueEntries.Length; ++index)
        {
            DeathRankEntry entry = _blueEntries[index];
            entry.Clear();
            entry.Panel.SetActive(false);
        }

        index = 0;
        sorter.Clear();
        sorter.AddRange(noti.redTeam.userInfos);
        sorter.Sort(perUserInfoComparer);
        foreach (obritia.Game.DeathMatchInfoNoti.PerUserInfo info in sorter)
        {
            Network.PlayerContext player = roomCtx.GetPlayer(info.objectId);
            if (null == player)
            {
                continue;
            }
            DeathRankEntry entry = _redEntries[index++];
            entry.Assign(player.player.simpleInfo, info);
            entry.Panel.SetActive(true);

            if (info.objectId == localPCObjId)
            {
                UIUtility.MoveToTransform2D(_myRankSelected, entry.Panel.transform);
            }
        }
        for (; index < _redEntries.Length; ++index)
        {
            DeathRankEntry entry = _redEntries[index];
            entry.Clear();
            entry.Panel.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes the rankings every half second until it is stopped by name, either in hideImpl or
    /// on a new show.
    /// </summary>
    private IEnumerator processRefreshRanking()
    {
        while (true)
        {
            refreshRanking();
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Checks the gem balance against the solo or team resurrect price before doing anything else.
    /// The button is then disabled and the countdown stopped, so the revive request can't be sent
    /// twice.
    /// </summary>
    private void onResurrectButton()
    {
        if (!_resurrectButton.controlIsEnabled)
        {
            return;
        }
        // enough gem?
        if (JDConfig.Instance.IsPVP_Solo())
        {
            if ((long)PridaRix.JDGameData.Gem < PriceTable.DeathMatchSoloResurrect_Gem)
            {
                showNotEnoughGemError();
                return;
            }
        }
        else
        {
            if ((long)PridaRix.JDGameData.Gem < PriceTable.DeathMatchResurrect_Gem)
            {
                showNotEnoughGemError();
                return;
            }
        }
        UIUtility.SetButtonEnabled(_resurrectButton, false);
        StopCoroutine("processCountDown");
        StartCoroutine("processResurrect");
    }

    /// <summary>
    /// Queues the error only when no notice is already on screen, so repeated taps don't stack
    /// messages.
    /// </summary>
    private void showNotEnoughGemError()
    {
        if (!NoticeManager.Instance.IsShowing())
        {
            NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString(obritia.Common.ErrorCode.GEM_NOT_ENOUGH.ToString()),
                NoticeManager.NoticeType.e_SystemNotice, 2f);
        }
    }

    /// <summary>
    /// Sends the resurrect request with auto-reconnect off, behind a spinner. The answer is decoded
    /// only when the transport returned OK with no user error code. A transport failure ends the
    /// attempt right after the spinner is hidden.
    /// </summary>
    private IEnumerator processResurrect()
    {
        TorchSpinner.Instance.ShowSpinner(true);
        RPCContext rpc = new RPCContext();
        rpc.AutoReconnect = false;
        yield return StartCoroutine(Network.Instance.RPC_ResurrectReq(rpc, true, 0));
        TorchSpinner.Instance.ShowSpinner(false);
        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK:
                if (0 != rpc._userErrorCode)
                {
                    yield break;
                }
                break;
            case RPCContext.RPCError.TIMEOUT:
                yield break;
            case RPCContext.RPCError.SOCKET_ERROR:
                yield break;
        }
        obritia.Game.ResurrectAns ans = Network.Instance.Deserialize<obritia.Game.ResurrectAns>(rpc._ans);
        if (obritia.Common.ErrorCode.OK != ans.errorCode)
        {
            // When the server reports too few gems, the paused countdown resumes from its current
            // value.
            if (obritia.Common.ErrorCode.GEM_NOT_ENOUGH == ans.errorCode)
            {
                showNotEnoughGemError();
                resumeCountDown();
                yield break;
            }
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }
        // The server's remaining gem count replaces the local balance instead of subtracting the
        // price on the client.
        PridaRix.JDGameData.Gem = (uint)ans.rest;

        // set state
        TorchPCLocalController localPCCtrl = ObjectManager.Instance.GetLocalPCController();
        if (null != localPCCtrl)
        {
            // Applies the returned HP, MP, position and yaw to the local character. The camera's
            // front angle is then reset to the level's configured angle.
            localPCCtrl.Resurrect((int)ans.resultHp, (int)ans.resultMp, true);
            localPCCtrl.SetPositionForcely(Network.ToVector(ans.pos), true, false);
            localPCCtrl.transform.rotation = Quaternion.Euler(0, ans.rot_y, 0);
            IsometricCameraController camCtrl = Camera.main.GetComponent<IsometricCameraController>();
            if (null != camCtrl)
            {
                camCtrl.ModifyCameraFrontAngleRespectToTarget(ProtoLevelSceneHandler.Instance._levelConfig._sphericalFrontAngle);
            }
        }

        hideResurrect(UIStackManager.Instance, false);
        yield break;
    }

    /// <summary>
    /// Opens the resurrect section and hides the pause and status sections. The countdown starts at
    /// the match's resurrect countdown minus the character's stat reduction. Example: 10 - 3 = 7
    /// shows 7 down to 0. A result below zero shows no digits.
    /// </summary>
    private void showResurrect()
    {
        gameObject.SetActive(true);
        JDConfig.Instance.SetMenuPhase(true, true);
        _resurrectPos.gameObject.SetActive(true);
        _pausePos.gameObject.SetActive(false);
        _statusPos.gameObject.SetActive(false);

        UIUtility.SetButtonEnabled(_resurrectButton, true);
        if (JDConfig.Instance.IsPVP_Solo())
        {
            _resurrectPrice.Text = PriceTable.DeathMatchSoloResurrect_Gem.ToString();
        }
        else
        {
            _resurrectPrice.Text = PriceTable.DeathMatchResurrect_Gem.ToString();
        }

        StopCoroutine("processRefreshRanking");
        _currCountDown = (int)DeathMatchContext.Instance.ResurrectCountDown - (int)PridaRix.JDGameData.CharStat.DecMatchModeResurrectTime;
        // Stopping first keeps two countdowns from decrementing the shared counter twice per
        // second.
        StopCoroutine("processCountDown");
        StartCoroutine("processCountDown");
    }

    private void hideResurrect(UIStackManager uim, bool destroy)
    {
        StopCoroutine("processCountDown");
        hideImpl(uim, destroy);
    }

    /// <summary>
    /// Disables give-up while the confirmation is open. The button is re-enabled whatever the
    /// answer, and leaving happens only on "yes". Ladder matches use a different confirmation text.
    /// </summary>
    private void onGiveUpButton()
    {
        if (!_giveUpButton.controlIsEnabled)
        {
            return;
        }

        DeathMatchContext deathCtx = DeathMatchContext.Instance;
        TorchStringTable textTable = TorchStringTable.Instance;
        UIUtility.SetButtonEnabled(_giveUpButton, false);
        DialogBackground.ShowYesNoDialogSimple(textTable.GetString("notice"),
            (deathCtx.IsUserLadderMatch || deathCtx.IsGuildLadderMatch) ? textTable.GetString("death_exit_confirm_ladder") : textTable.GetString("death_exit_confirm"),
            (DialogBackground db) =>
            {
                string result = db.Result;
                DialogBackground.DEFAULT_CALLBACK(db);
                UIUtility.SetButtonEnabled(_giveUpButton, true);
                if (result.Equals("DIALOG_BACKGROUND_YES"))
                {
                    giveUpImpl();
                }
            });
    }

    /// <summary>
    /// Leaves the room, forces the match to end, removes item effects from the local character, and
    /// then chooses a destination. The checks run in order and the first match wins: avatar PVP or
    /// friendly PVP goes to the village; guild ladder goes to the guild tab; solo user ladder goes
    /// to the one-on-one tab; anything else goes to the personal tab.
    /// </summary>
    private void giveUpImpl()
    {
        Network.Instance.SendLeaveRoom();
        DeathMatchContext.Instance.ForceSetEndGame();
        TorchPCLocalController pc = ObjectManager.Instance.GetLocalPCController();
        if (null != pc)
        {
            pc.RemoveItemAbnormal();
        }

        if (JDConfig.Instance.IsPVP_Avatar() || (JDConfig.Instance.IsPVP() && DeathMatchContext.Instance.IsFriendlyMatch))
        {
            SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToVillage());
        }
        else if (DeathMatchContext.Instance.IsGuildLadderMatch)
        {
            SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_GUILD"));
        }
        else if (DeathMatchContext.Instance.IsUserLadderMatch && JDConfig.Instance.IsPVP_Solo())
        {
            SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE"));
        }
        else
        {
            SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToDeathMatch("DEATHMATCH_TAB_PERSONAL"));
        }
    }

    /// <summary>
    /// Closes the pause section but keeps the instance. showPause re-enables this button.
    /// </summary>
    private void onContinue()
    {
        if (!_continueButton.controlIsEnabled)
        {
            return;
        }
        UIUtility.SetButtonEnabled(_continueButton, false);
        hideImpl(UIStackManager.Instance, false);
    }

    /// <summary>
    /// Opens the pause and status sections and restarts the half-second ranking refresh.
    /// </summary>
    private void showPause()
    {
        gameObject.SetActive(true);
        JDConfig.Instance.SetMenuPhase(true, true);
        _resurrectPos.gameObject.SetActive(false);
        _pausePos.gameObject.SetActive(true);
        _statusPos.gameObject.SetActive(true);

        UIUtility.SetButtonEnabled(_giveUpButton, true);
        UIUtility.SetButtonEnabled(_continueButton, true);
        StopCoroutine("processRefreshRanking");
        StartCoroutine("processRefreshRanking");
    }

    private void hidePause(UIStackManager uim)
    {
        hideImpl(uim, false);
    }

    /// <summary>
    /// Always consumes the back key. It is ignored while resurrecting and acts as continue while
    /// paused.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        if (_resurrectPos.gameObject.activeSelf)
        {
            // do nothing
        }
        else if (_pausePos.gameObject.activeSelf)
        {
            onContinue();
        }
        return true;
    }

    // static interfaces.
    private static GameDeathResurrectDialogController getCtrl(UIStackManager uim, bool needCreate)
    {
        while (null != uim)
        {
            GameObject go = uim.ObjectByTag("UISTACK_GRESURRECT");
            if (null == go)
            {
                if (!needCreate)
                {
                    break;
                }
                go = uim.InstantiateWithCachedPrefab("Game_Dialog_Death_Resurrect");
                uim.AddNearest("UISTACK_GRESURRECT", go, 0f);
            }
            else
            {
                uim.MakeNearest(go);
            }
            if (null != go)
            {
                return go.GetComponent<GameDeathResurrectDialogController>();
            }
        }
        return null;
    }

    /// <summary>
    /// Resurrect and pause share one instance, so showing either one switches sections on the same
    /// dialog. Returns whether a controller was found.
    /// </summary>
    public static bool ShowResurrect()
    {
        UIStackManager uim = UIStackManager.Instance;
        GameDeathResurrectDialogController ctrl = getCtrl(uim, true);
        if (null != ctrl)
        {
            ctrl.showResurrect();
            uim.Position(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passing destroy removes and destroys the instance; otherwise it stays cached.
    /// </summary>
    public static void HideResurrect(bool destroy = false)
    {
        UIStackManager uim = UIStackManager.Instance;
        GameDeathResurrectDialogController ctrl = getCtrl(uim, false);
        if (null != ctrl)
        {
            ctrl.hideResurrect(uim, destroy);
        }
    }

    public static bool ShowPause()
    {
        UIStackManager uim = UIStackManager.Instance;
        GameDeathResurrectDialogController ctrl = getCtrl(uim, true);
        if (null != ctrl)
        {
            ctrl.showPause();
            uim.Position(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Never destroys the instance and never creates one just to hide it.
    /// </summary>
    public static void HidePause()
    {
        UIStackManager uim = UIStackManager.Instance;
        GameDeathResurrectDialogController ctrl = getCtrl(uim, false);
        if (null != ctrl)
        {
            ctrl.hidePause(uim);
        }
    }
}
