/*
 * Fills in and runs the death match result dialog. showResult stores the end notification and
 * enters menu phase. It then resets the layout and reward slots and calls refreshContent.
 * refreshContent fills in the result title, the point breakdown, ladder tier progress and rank,
 * the avatar enchant markers, both team rosters and the reward slots. processResultAnim keeps the
 * close button disabled while the stat and reward animations play. onCloseButton leaves the room
 * and sends the player on to the village, a new room or a death match tab, and hide removes and
 * destroys the dialog. _endNoti is the state shared between showResult and refreshContent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PridaRix;
using obritia;
using obritia.Common;
using obritia.Game;

public partial class GameDeathResultDialogController : UIStackContent
{
    public EZScreenPlacement[]      _anchors;
    public AutoSimpleSprite         _resultTitle;

    public SpriteText               _blueTitle;
    public SpriteText               _blueScore;
    public DeathRankEntry[]         _blueEntries;

    public SpriteText               _redTitle;
    public SpriteText               _redScore;
    public DeathRankEntry[]         _redEntries;

    public AnchoredManipulator[]    _anchored;
    public Transform                _myRankSelected;
    public PopupMenuController      _userPopup;

    public SpriteText               _pointWin;
    public SpriteText               _pointUser;
    public SpriteText               _pointBonus;
    public SpriteText               _pointTotal;

    public SpriteText               _currPoint;
    public SpriteRoot               _pointGauge;
    public SpriteText               _rankChange;
    public AutoSimpleSprite         _prevGrade;
    public AutoSimpleSprite         _prevSubGrade;
    public AutoSimpleSprite         _currGrade;
    public AutoSimpleSprite         _currSubGrade;

    public BatchAnimationController _statAnim;
    public GameObject               _rewardPanel;
    public GameResultDialogControllerBase.ItemEntry[] _rewardEntries;
    public BatchAnimationController[]     _rewardAnims;
    public TileButtonHandler        _closeButton;

    public GameObject               _avatarPoint;
    public AvatarPoint[]            _avatarPointTop;
    public AvatarPoint[]            _avatarPointBottom;

    private DeathMatchEndNoti       _endNoti;
    private int                     _totalGradePoint;

    /// <summary>
    /// Runs on the SetActive(false) in hide, among other cases, and turns joystick move mode back
    /// on for the local PC's controller. It is skipped when that controller component is absent.
    /// </summary>
    private void OnDisable()
    {
        TorchPCLocalController _controller = ObjectManager.Instance.GetLocalPC().GetComponent<TorchPCLocalController>();
        if( _controller != null ) 
        {
            _controller._isJoystickMoveMode = true;
        }
    }

    /// <summary>
    /// Takes the dialog off the UI stack when a manager exists. It then reverses the
    /// SetMenuPhase(true, false) made in showResult, and deactivates the object before destroying
    /// it, so OnDisable runs first.
    /// </summary>
    private void hide(UIStackManager uim)
    {
        if (uim != null)
            uim.RemoveByObject(gameObject);
        
        JDConfig.Instance.SetMenuPhase(false, true);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Sorts by point in descending order by returning rhs minus lhs, for example lhs 30 and rhs 50
    /// gives 20, so lhs sorts after rhs.
    /// </summary>
    static private int perUserInfoComparer(DeathMatchInfoNoti.PerUserInfo lhs, DeathMatchInfoNoti.PerUserInfo rhs)
    {
        return (int)(rhs.point - lhs.point);
    }

    /// <summary>
    /// Builds the whole dialog from DeathMatchContext, the room context and, when present,
    /// _endNoti. pointDict maps objectId to the point info from the end notification and feeds both
    /// the local breakdown and each row's reward column. rewards stays null on a draw or without an
    /// end notification, so the reward slots stay cleared.
    /// </summary>
    private void refreshContent()
    {
        DeathMatchContext match;

        // Gather data relevant to death match
        match = DeathMatchContext.Instance;
        
        
        // Gather data from DeathMatchInfo
        DeathMatchInfoNoti info = match._deathMatchInfo;

        // Gather other player data
        Network.RoomContext room;
        room = Network.Instance._roomContext;

        List<DeathMatchInfoNoti.PerUserInfo> tmpInfoList;
        tmpInfoList = new List<DeathMatchInfoNoti.PerUserInfo>();

        Dictionary<uint, DeathMatchEndNoti.PointInfo> pointDict;
        pointDict = new Dictionary<uint, DeathMatchEndNoti.PointInfo>();

        uint localPCObject;
        localPCObject = ObjectManager.Instance.GetLocalPCObjectId();

        List<ItemInfo> rewards;
        rewards = null;


        // Get peer rewards if message presents
        if (_endNoti != null)
        {
            TorchStringTable s = TorchStringTable.Instance;


            // Each objectId is expected once, because Dictionary.Add throws on a repeated key.
            foreach (DeathMatchEndNoti.PointInfo pt in _endNoti.pointInfos)
            {
                pointDict.Add(pt.objectId, pt);
            }


            // determine endMessage
            if (match.IsRedTeam)
            {
                switch (_endNoti.winner)
                {
                    case DeathMatchEndNoti.Winner.RedWin:    // Match Win
                        _resultTitle.TileIndex = 1;
                        rewards = _endNoti.winRewards;
                        break;

                    case DeathMatchEndNoti.Winner.BlueWin:    // Match Lose
                        _resultTitle.TileIndex = 0;
                        rewards = _endNoti.loseRewards;
                        break;

                    case DeathMatchEndNoti.Winner.Draw:    // Match Draw
                    default:
                        _resultTitle.TileIndex = 2;
                        break;
                }
            }
            else
            {
                switch (_endNoti.winner)
                {
                    case DeathMatchEndNoti.Winner.RedWin:    // Match Lose
                        _resultTitle.TileIndex = 0;
                        rewards = _endNoti.loseRewards;
                        break;

                    case DeathMatchEndNoti.Winner.BlueWin:    // Match Win
                        _resultTitle.TileIndex = 1;
                        rewards = _endNoti.winRewards;
                        break;

                    case DeathMatchEndNoti.Winner.Draw:    // Match Draw
                    default:
                        _resultTitle.TileIndex = 2;
                        break;
                }
            }


            // score point information
            DeathMatchEndNoti.PointInfo myInfo;
            // TryGetValue leaves myInfo null when the local player has no point entry, and the
            // branch below then shows zeros.
            pointDict.TryGetValue(localPCObject, out myInfo);
            if (myInfo != null)
            {
                // Each line is a localized label followed by "+value", for example a win point of
                // 30 gives the label then "+30".
                _pointWin.Text      = string.Format("{0} +{1}", s.GetString("death_rank_point_win", true),   myInfo.winLosePoint);
                _pointUser.Text     = string.Format("{0} +{1}", s.GetString("death_rank_point_user", true),  myInfo.killBonusPoint);
                _pointBonus.Text    = string.Format("{0} +{1}", s.GetString("death_rank_point_bonus", true), myInfo.starBonusPoint);
                _pointTotal.Text    = myInfo.totalPoint.ToString();

                _totalGradePoint    = (int)myInfo.totalPoint;
            }
            else
            {
                string zeroString = "0";

                _pointWin.Text      = zeroString;
                _pointUser.Text     = zeroString;
                _pointBonus.Text    = zeroString;
                _pointTotal.Text    = zeroString;

                _totalGradePoint    = 0;
            }


            // Ranking data
            foreach (DeathMatchRecord rec in _endNoti.deathMatchRecs)
            {
                if (rec.objectId != localPCObject)
                    continue;

                // 1. previous tier information
                int mainGrade, subGrade;
                DeathMatchLadderRecord nx;
                nx = DeathMatchContext.Instance.LadderRecord;

                // The icons come from the record's ladderGrade. TierToIconIndex splits that grade
                // into a main tile and a sub tile.
                UIConst.Menu.TierToIconIndex(rec.ladderGrade, out mainGrade, out subGrade);
                _prevGrade.TileIndex    = mainGrade;
                _prevSubGrade.TileIndex = subGrade;

                // 2. remaining
                float tierSpan = (float)(rec.nextLadderGradePoint - rec.nowLadderGradePoint);
                float tierProg = (float)(rec.ladderPoint - rec.nowLadderGradePoint);
                _currPoint.Text         = string.Format("{0:0.0}%", tierProg * 100.0f / tierSpan);
                _pointGauge.TruncateRight(tierProg / tierSpan);

                // 3. next tier information
                if (rec.nextLadderGradePoint == 0)
                {
                    // take the MAX grade
                    UIConst.Menu.TierToIconIndex(rec.ladderGrade, out mainGrade, out subGrade);
                    _currGrade.TileIndex      = mainGrade;
                    _currSubGrade.TileIndex   = subGrade;

                    // take the MAX point, because there is no point more than that
                    _currPoint.Text         = "MAX";
                    _pointGauge.TruncateRight(1.0f);
                }
                else
                {
                    // Below the top tier, the right-hand icon shows the next grade, ladderGrade +
                    // 1.
                    UIConst.Menu.TierToIconIndex(rec.ladderGrade + 1, out mainGrade, out subGrade);
                    _currGrade.TileIndex    = mainGrade;
                    _currSubGrade.TileIndex = subGrade;
                }


                // 4. rank information
                if (rec.nextLadderGradeRank != 0)
                {
                    string arrow = "-";
                    int rankDiff = (int)nx.seasonRank - (int)rec.ladderRank;
                    if (rankDiff > 0)
                        arrow = string.Format("{0}{1}", "[#00FF00]ⓤ[#]", rankDiff);
                    else if (rankDiff < 0)
                        arrow = string.Format("{0}{1}", "[#FF0000]ⓓ[#]", -rankDiff);

                    _rankChange.gameObject.SetActive(true);
                    _rankChange.Text = string.Format("{0} {1}({2})/{3}", s.GetString("ranking", true),
                        rec.ladderRank, arrow, rec.nextLadderGradeRank);
                }
                else
                {
                    _rankChange.gameObject.SetActive(false);
                }


                // update user's ladder information
                DeathMatchContext.Instance.GradeDirty = (rec.ladderGrade > nx.seasonGrade);
                nx.seasonGrade  = rec.ladderGrade;
                nx.ladderStreak = rec.ladderStreak;
                nx.seasonPoint  = rec.ladderPoint;
                nx.seasonRank   = rec.ladderRank;

                break;
            }


            // avatar enchant point
            if (_endNoti.avatarItems.Count > 0)
            {
                _avatarPoint.SetActive(true);

                foreach (ItemInfo item in _endNoti.avatarItems)
                {
                    AvatarEnchantTable enchantTable = AvatarEnchantTable.Instance;
                    JDGameData.UpdateSelCharItem(item);

                    TorchItemDef.ItemData avatarData = JDItemTable.GetItemData(item.itemType);
                    if (avatarData.category == TorchItemDef.ItemCategory.AvatarWeapon)
                    {
                        // check if already showing something
                        if (_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy)
                        {
                            // switch to lower line
                            _avatarPointBottom[0].Obj.SetActive(true);

                            if (getAvatarExp(item))     _avatarPointBottom[0].PointUp.SetActive(true);
                            else                        _avatarPointBottom[0].PointMax.SetActive(true);
                        }
                        else
                        {
                            // Default item placement
                            _avatarPointTop[0].Obj.SetActive(true);

                            if (getAvatarExp(item))     _avatarPointTop[0].PointUp.SetActive(true);
                            else                        _avatarPointTop[0].PointMax.SetActive(true);
                        }
                    }
                    else if (avatarData.category == TorchItemDef.ItemCategory.AvatarCostume)
                    {
                        // check if already showing something
                        if (_avatarPointTop[0].Obj.activeInHierarchy || _avatarPointTop[1].Obj.activeInHierarchy)
                        {
                            // switch to lower line
                            _avatarPointBottom[1].Obj.SetActive(true);

                            if (getAvatarExp(item))         _avatarPointBottom[1].PointUp.SetActive(true);
                            else                            _avatarPointBottom[1].PointMax.SetActive(true);
                        }
                        else
                        {
                            // Default item placement
                            _avatarPointTop[1].Obj.SetActive(true);

                            if (getAvatarExp(item))      _avatarPointTop[1].PointUp.SetActive(true);
                            else                        _avatarPointTop[1].PointMax.SetActive(true);
                        }
                    }
                }
            }
        }
        else
        {
            // Without an end notification the title shows the draw tile and the point texts are
            // blanked.
            _resultTitle.TileIndex = 2;
            _pointWin.Text      = string.Empty;
            _pointUser.Text     = string.Empty;
            _pointBonus.Text    = string.Empty;
            _pointTotal.Text    = string.Empty;

            _totalGradePoint    = 0;
        }


        // Check if red team result
        TorchStringTable str = TorchStringTable.Instance;
        // Blue and red headers are labelled mine or opponent by the local team, and the scores
        // come straight from the context.
        if (match.IsRedTeam)
        {
            _blueTitle.Text = str.GetString("death_team_opponent", true);
            _redTitle.Text  = str.GetString("death_team_mine", true);
        }
        else
        {
            _blueTitle.Text = str.GetString("death_team_mine", true);
            _redTitle.Text  = str.GetString("death_team_opponent", true);
        }

        _blueScore.Text     = match.BlueScore.ToString();
        _redScore.Text      = match.RedScore.ToString();

        // Register blue team
        int ptr = 0;
        tmpInfoList.AddRange(info.blueTeam.userInfos);
        tmpInfoList.Sort(perUserInfoComparer);

        foreach (DeathMatchInfoNoti.PerUserInfo i in tmpInfoList)
        {
            Network.PlayerContext ctx = room.GetPlayer(i.objectId);
            if (ctx == null)
                continue;

            DeathMatchEndNoti.PointInfo pi;
            DeathRankEntry e = _blueEntries[ptr++];

            pointDict.TryGetValue(i.objectId, out pi);
            e.Assign(ctx.player.simpleInfo, i, pi == null ? 0 : (int)pi.totalPoint);
            e.Panel.SetActive(true);

            if (i.objectId == localPCObject)
                UIUtility.MoveToTransform2D(_myRankSelected, e.Panel.transform);
        }

        // Rows left over after the last filled one are cleared and hidden.
        for (; ptr < _blueEntries.Length; ptr++)
        {
            _blueEntries[ptr].Clear();
            _blueEntries[ptr].Panel.SetActive(false);
        }

        // Register red team
        ptr = 0;
        tmpInfoList.Clear();
        tmpInfoList.AddRange(info.redTeam.userInfos);
        tmpInfoList.Sort(perUserInfoComparer);
        foreach (DeathMatchInfoNoti.PerUserInfo i in tmpInfoList)
        {
            Network.PlayerContext ctx = room.GetPlayer(i.objectId);
            if (ctx == null)
                continue;

            DeathMatchEndNoti.PointInfo pi;
            DeathRankEntry e = _redEntries[ptr++];
    
            pointDict.TryGetValue(i.objectId, out pi);
            e.Assign(ctx.player.simpleInfo, i, pi == null ? 0 : (int)pi.totalPoint);
            e.Panel.SetActive(true);

            if (i.objectId == localPCObject)
                UIUtility.MoveToTransform2D(_myRankSelected, e.Panel.transform);
        }

        for (; ptr < _redEntries.Length; ptr++)
        {
            _redEntries[ptr].Clear();
            _redEntries[ptr].Panel.SetActive(false);
        }



        // Fill the rewards here (if available)
        if (rewards != null)
        {
            int rptr = 0;
            foreach (ItemInfo itemInfo in rewards)
            {
                if (rptr >= _rewardEntries.Length) break;

                TorchItemDef.ItemData idef = JDItemTable.GetItemData(itemInfo.itemType);

                if (idef == null)
                {
                    continue;
                }

                GameResultDialogControllerBase.ItemEntry ent = _rewardEntries[rptr++];
                ent.Assign(itemInfo, idef, TorchItemDef.ItemIconType.IconType_Inven, false);
                ent.Panel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns true when the item's exp is still below the cap for its enchant level. At level 0
    /// the cap is the table point for level 0. For levels 1 to 4 the cap and the exp are both taken
    /// relative to the previous level's threshold. For example, thresholds of 100 and 300 with
    /// level 1 and exp 250 give a cap of 200 and exp 150, so true. Level 5 compares 1 with 1, and
    /// higher levels compare 0 with 0, so both return false.
    /// </summary>
    private bool getAvatarExp(ItemInfo info)
    {
        AvatarEnchantTable table = AvatarEnchantTable.Instance;

        uint maxExp = 0;
        uint nowExp = 0;
        uint level  = 0;

        level = info.enchantLevel;

        if (level < 1)
        {
            maxExp = table.GetAvatarLevelUpPoint(level);
            nowExp = info.exp;
        }
        else if (level >= 1 && level <= 4)
        {
            maxExp = table.GetAvatarLevelUpPoint(level) - table.GetAvatarLevelUpPoint(level - 1);
            nowExp = info.exp - table.GetAvatarLevelUpPoint(level - 1);
        }
        else if (level == 5)
        {
            maxExp = 1;
            nowExp = 1;
        }

        if (nowExp < maxExp) return true;
        else return false;
    }

    /// <summary>
    /// _endNoti must be set before refreshContent reads it. Reward slots are cleared first so their
    /// Assigned flags describe only this result when processResultAnim checks them. The coroutine
    /// is stopped by name before being started so repeated calls run only one animation.
    /// </summary>
    private void showResult(DeathMatchEndNoti endNoti)
    {
        _endNoti = endNoti;
        JDConfig.Instance.SetMenuPhase(true, false);

        _totalGradePoint = 0;
        _userPopup.Hide();

        foreach (EZScreenPlacement e in _anchors)
            e.PositionOnScreen();

        foreach (GameResultDialogControllerBase.ItemEntry e in _rewardEntries)
            e.Clear(false);

        foreach (AnchoredManipulator m in _anchored)
            m.Position();

        // Collect and fill the contents
        refreshContent();
        StopCoroutine("processResultAnim");
        StartCoroutine("processResultAnim");
    }

    /// <summary>
    /// The close button stays disabled until every animation has finished. The stat animation is
    /// hidden and skipped in avatar PVP or in a friendly PVP match, since &amp;&amp; binds before
    /// ||. Reward animations play one after another for each assigned slot, starting at 0 and
    /// stopping at the first unassigned one, so _rewardAnims must match _rewardEntries.
    /// </summary>
    private IEnumerator processResultAnim()
    {
        UIUtility.SetButtonEnabled(_closeButton, false);

        if (JDConfig.Instance.IsPVP_Avatar() ||
            JDConfig.Instance.IsPVP() && DeathMatchContext.Instance.IsFriendlyMatch )
        {
            _statAnim.gameObject.SetActive(false);
        }
        else
        {
            _statAnim.gameObject.SetActive(true);
            yield return StartCoroutine(_statAnim.ProcessBatchPlay());
        }


        if (_rewardEntries[0].Assigned)
        {
            for (int i = 0; i < _rewardEntries.Length; ++i ) 
            {
                if (!_rewardEntries[i].Assigned) break;
                yield return StartCoroutine(_rewardAnims[i].ProcessBatchPlay());
            }
        }

        UIUtility.SetButtonEnabled(_closeButton, true);
    }

    /// <summary>
    /// The enabled check and the immediate disable stop repeated presses from running this twice. A
    /// guild ladder match does not leave the room here; processChangeRoom handles it instead.
    /// Routing is tried in order: avatar or friendly PVP, then guild ladder, then solo user ladder
    /// to the one-on-one tab, and anything else to the personal tab.
    /// </summary>
    private void onCloseButton()
    {
        if (!_closeButton.controlIsEnabled)
        {
            return;
        }

        UIUtility.SetButtonEnabled(_closeButton, false);

  	    // Death match 
  	    if (!DeathMatchContext.Instance.IsGuildLadderMatch)
        	Network.Instance.SendLeaveRoom();

        TorchPCLocalController controller = ObjectManager.Instance.GetLocalPCController();
        if (controller != null)
           controller.RemoveItemAbnormal();

        // everything is ok
        SceneManager sm = SceneManager.Instance;

        if( JDConfig.Instance.IsPVP_Avatar() ||
            JDConfig.Instance.IsPVP() && DeathMatchContext.Instance.IsFriendlyMatch )
        {
            // 아바타 대전 또는 친선전은 다시 마을 UI 켜주기
            sm.StartCoroutine(sm.GoToVillage(null, null, true));
        }
        else if( DeathMatchContext.Instance.IsGuildLadderMatch )
        {
            sm.StartCoroutine( processChangeRoom() );
        }
        else if(DeathMatchContext.Instance.IsUserLadderMatch &&  JDConfig.Instance.IsPVP_Solo() )
        {
            sm.StartCoroutine(sm.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE", null));
        }
        else
        {
            sm.StartCoroutine(sm.GoToDeathMatch("DEATHMATCH_TAB_PERSONAL", null));
        }
    }

    /// <summary>
    /// Shows the spinner around the change-room RPC. A transport error that CheckDefaultError
    /// handles ends the coroutine. A user error shows the common error dialog and turns the close
    /// button back on so the player can press it again. On success the answer is deserialized and
    /// applied, the scene opens, and AddPlayers runs one frame later.
    /// </summary>
    private IEnumerator processChangeRoom()
    {
        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext          ctx;
        ctx = new RPCContext();

        yield return StartCoroutine(Network.Instance.RPC_ChangeRoomReq(ctx));

        TorchSpinner.Instance.ShowSpinner(false);

        // error handling
        if (ctx._errorCode != RPCContext.RPCError.Success)
        {
            if (ErrorDialog.CheckDefaultError(ctx._errorCode))
            {
                yield break;
            }
        }
        else
        {
            if (ctx._userErrorCode != (UInt32)ErrorCode.Success)
            {
                ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)ctx._userErrorCode);
                UIUtility.SetButtonEnabled(_closeButton, true);
                yield break;
            }
        }

        // everything is ok
        ChangeRoomAns pkt = Network.Instance.Deserialize<ChangeRoomAns>(ctx._ans);
        Network.Instance.HandleEnterRoomAns(pkt.ans, false);
        CommClient.Instance.SendSetOnlineStateReq();
        SceneManager.Instance.OpenDeathMatchScene("UISTACK_DEATHMATCHROOM");

        // collect me & other joined players if player context is reset
        yield return null;

        DeathMatchContext.Instance.AddPlayers(pkt.ans);
        yield break;
    }
}
