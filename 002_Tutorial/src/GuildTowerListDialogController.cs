/*
 * A bottom-menu dialog that lists the guild tower floors, shows the defender of the chosen floor
 * and starts a tower battle. Show saves and overrides the menu phase, positions the anchors,
 * rebuilds the floor list from GuildEmblemManager and slides the panel in; hiding restores the
 * menu phase and slides it out. TowerListSet builds one row per floor with graded sky colours and
 * finishes through OnClicked, which updates the selection and the current floor and stage index,
 * then requests the defender's character details over RPC. The reply is turned into stats by
 * CharStatBuilder and written to the defender panel. OnStartGuildTower launches the battle with
 * the floor and stage index stored last.
 */
using System.Collections;
using System.Collections.Generic;
using obritia.Client;
using obritia.Comm;
using obritia.Common;
using UnityEngine;

public class GuildTowerListDialogController : BottomMenuController
{
    // Anchor
    public EZScreenPlacement _anchorLeft;
    public EZScreenPlacement _anchorRight;
    public AnchoredManipulator[] _anchored;

    public uint NUM_TOWER_FLOORS = 10;
    /// <summary>
    /// The number of sky colours built per row; the row prefab indexes this array once for each of
    /// its sky sprites.
    /// </summary>
    public uint NUM_TOWER_SLICE = 5;

    public GameObject[] _animRoots;

    //guild tower
    public SpriteText _gtTitleText;
    public SpriteText _gtFloorText;
    public UIScrollList _guildTowerList;
    public GameObject _guildTowerListPrefab;
    public TileButtonHandler _buttonGTEnter;  
    
    
    public Color skyBackgroundColorStart;
    public Color skyBackgroundColorEnd;

    List<GuildTowerInfo> guildTowerInfos;
    
    /// <summary>
    /// Saved by Show(true) and written back by Show(false).
    /// </summary>
    bool lastMenuPhase;
    bool lastIsStopPlaying;
    
    /// <summary>
    /// Passed to ProcessStartTowerBattle; updated by TowerListSet and OnClicked.
    /// </summary>
    uint currentTowerFloor = 1;
    uint currentTowerStageIndex = 1;


    // defender info
    public AutoSimpleSprite _defenderClassIcon;
    public SpriteText _defenderName;
    public SpriteText _defenderHPValue;
    public SpriteText _defenderDPSValue;
    public SpriteText _defenderDEFValue;
    public SpriteText _defenderPoisonValue;
    public SpriteText _defenderLightningValue;
    public SpriteText _defenderIceValue;
    public SpriteText _defenderFireValue;

    // animation processing guard
    public bool Process_HideAnimation_start = false;
    public bool Process_ShowAnimation_start = false;

    /// <summary>
    /// True while the defender detail request is in flight.
    /// </summary>
    bool defenderInfoTransaction = false;

    public List<GuildTowerInfo> GuildTowerInfos
    {
        get { return guildTowerInfos; }
        set { guildTowerInfos = value; }
    }
    

    
    /// <summary>
    /// Unity stops a MonoBehaviour's coroutines when its object is deactivated, so an interrupted
    /// animation never reaches its own UnlockInput; this releases the lock in its place.
    /// </summary>
    public void OnDisable()
    {
        if (Process_HideAnimation_start && UIManager.instance.blockInput)
        {
            Process_HideAnimation_start = false;
            UIManager.instance.UnlockInput();
        }

        if (Process_ShowAnimation_start && UIManager.instance.blockInput)
        {
            Process_ShowAnimation_start = false;
            UIManager.instance.UnlockInput();
        }
    }

    /// <summary>
    /// If the string table is not available, the title keeps its prefab text.
    /// </summary>
    void Awake()
    {
        TorchStringTable stringTable = TorchStringTable.Instance;
        if (stringTable != null)
        {
            _gtTitleText.Text = stringTable.GetString("victory_tower_title");
        }
    }

    public override void Show(bool show, bool withAnim)
    {
        JDConfig cfg = JDConfig.Instance;
        if (show)
        {
            gameObject.SetActive(true);
            // Saved before the override so that hiding can restore the previous menu phase.
            lastMenuPhase = cfg.MenuPhase;
            lastIsStopPlaying = cfg.IsStopPlaying;
            cfg.SetMenuPhase(true, true);
      
            InitializeMenu();
            
            // The list is rebuilt on every show, so the floor data is re-read each time.
            TowerListSet((uint)GuildEmblemManager.Instance.GetTowerFloorCount());

            if (withAnim)
            {
                StartCoroutine(Process_ShowAnimation());
            }
            else
            {
                // Without animation, the panel snaps to its resting height at once.
                SceneManager.PlaceLocalPCForUI(null, false);
                
                InitAnimation();
            }
        }
        else 
        {
            cfg.SetMenuPhase(lastMenuPhase, lastIsStopPlaying);


            if (withAnim)
            {
                // The slide-out runs while the next screen is set up: the guild tower menu is
                // pushed again if _menuName is "UISTACK_GUILDTOWER", and otherwise the menu name
                // is cleared and the player is placed back in the village.
                StartCoroutine(Process_HideAnimation());


                // Return to prev scene on BottomMenu HideAnimation

                if (JDConfig.Instance._menuName == "UISTACK_GUILDTOWER")
                {
                    TopMenuController.PushBottomMenu<GuildTowerDialogController>("Menu_GuildTower", "UISTACK_GUILDTOWER", null);
                }
                else
                {
                    JDConfig.Instance._menuName = string.Empty;
                    SceneManager.PlaceLocalPCForVillage(true);
                }
            }
            else
            {
                // A hide without animation only deactivates the object; no other menu is pushed
                // and no village placement is done.
                gameObject.SetActive(false);
            }
        }
    }


    IEnumerator Process_ShowAnimation()
    {
        Process_ShowAnimation_start = true;

        UIManager.instance.LockInput();
        // The FX overlay is placed at a z that is 2 less than the TowerPanelTop child.
        TopMenuController.FxOverControlShow(true, UnityExpand.FindChildWithHided(transform, "TowerPanelTop").transform.position.z - 2f);
        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);
        EZAnimation.Interpolator punchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

        // Timeline: for 0 to 0.2 s the panel is held at -684; from 0.2 to 0.35 s it eases up by
        // 684 to 0; from 0.35 to 1.2 s it punches around 0 with amplitude 60 over 0.85 s.
        float accumTime = 0f;
        while (accumTime < 1.2f)
        {
            if (accumTime < 0.2f)
            {
                SetTransformY(-684.0f);
            }
            else if (accumTime < 0.35f)
            {
                SetTransformY(posAnimInterp(accumTime - 0.2f, -684.0f, 684.0f, 0.15f));
            }
            else
            {
                SetTransformY(punchAnimInterp(accumTime - 0.35f, 0.0f, 60.0f, 0.85f));
            }
            
            yield return null;
            
            // Each step is capped at 1/30 s, so a hitch slows the animation instead of skipping
            // phases; a 0.5 s frame advances it by only about 0.033 s.
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f);
        }
       
        // Snaps to exactly 0, because the last punch sample taken before 1.2 s need not be 0.
        InitAnimation();
       
        TopMenuController.OnBottomMenuAnimationDone();
        SceneManager.PlaceLocalPCForUI(null, false);
        // The overlay is placed again after the player character has been moved for the UI.
        TopMenuController.FxOverControlShow(true, UnityExpand.FindChildWithHided(transform, "TowerPanelTop").transform.position.z - 2f);

        UIManager.instance.UnlockInput();
        Process_ShowAnimation_start = false;
    }

    IEnumerator Process_HideAnimation()
    {
        Process_HideAnimation_start = true;
        UIManager.instance.LockInput();

        EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);

        float accumTime = 0f;
        // Slides from 0 down by 684 over 0.15 s, easing in.
        while (accumTime < 0.15f)
        {
            SetTransformY(posAnimInterp(accumTime, 0f, -684.0f, 0.15f));
            yield return null;
            accumTime += Mathf.Min(Time.deltaTime, 0.033333335f );
        }

        UIManager.instance.UnlockInput();
        Process_HideAnimation_start = false;
        // The flag is cleared and the input unlocked before SetActive(false) fires OnDisable, so
        // the lock is not released a second time.
        gameObject.SetActive(false);
        TopMenuController.FxOverControlShow(false,0f);
    }

    void InitAnimation()
    {
        SetTransformY(0f);
    }

    /// <summary>
    /// Every animation root gets the same local Y; X and Z are kept.
    /// </summary>
    void SetTransformY(float y) 
    {
        foreach (GameObject root in _animRoots)
        {
            Vector3 pos = root.transform.localPosition;
            pos.y = y;
            root.transform.localPosition = pos;
        }
    }

    private void InitializeMenu()
    {
        _anchorLeft.PositionOnScreen();
        _anchorRight.PositionOnScreen();
        foreach (AnchoredManipulator anchor in _anchored)
        {
            anchor.Position();
        }
    }
    /// <summary>
    /// Rows are created from the highest floor down. For zero-based floor i and slice j, each
    /// channel is start - step * (NUM_TOWER_SLICE*i - j), with step = (start - end) / (floors *
    /// slices). With 10 floors and 5 slices the step is 1/50 of the difference: floor 1, slice 0
    /// gets the start colour, and floor 10, slice 0 is 45 steps toward the end colour.
    /// </summary>
    private void TowerListSet(uint numTowerFloors)
    {
        _guildTowerList.ClearList(true);
        GuildTowerListContainer result = null;
        // A single array is refilled for each row. Set copies the Color struct values into the
        // sprites before the next iteration overwrites them.
        Color[] floorSkyColor = new Color[NUM_TOWER_SLICE];
        
        float start_r_minus_end_r = (skyBackgroundColorStart.r - skyBackgroundColorEnd.r) / (numTowerFloors * NUM_TOWER_SLICE);
        float start_g_minus_end_g = (skyBackgroundColorStart.g - skyBackgroundColorEnd.g) / (numTowerFloors * NUM_TOWER_SLICE);
        float start_b_minus_end_b = (skyBackgroundColorStart.b - skyBackgroundColorEnd.b) / (numTowerFloors * NUM_TOWER_SLICE);
        GuildTowerListContainer selectedItem = null;
        
        for (int i = (int)numTowerFloors -1; i >=0 ; i--)
        {
            GuildTowerInfo gti = null;
            for (int j = 0; j < NUM_TOWER_SLICE; j++)
            {
                floorSkyColor[j].r = skyBackgroundColorStart.r - start_r_minus_end_r * (NUM_TOWER_SLICE * (i) - j);
                floorSkyColor[j].b = skyBackgroundColorStart.b - start_b_minus_end_b * (NUM_TOWER_SLICE * (i) - j);
                floorSkyColor[j].g = skyBackgroundColorStart.g - start_g_minus_end_g * (NUM_TOWER_SLICE * (i) - j);
                floorSkyColor[j].a = 255.0f;
            }
            GuildEmblemManager guildManager = GuildEmblemManager.Instance;
            if(guildManager != null && guildManager.guildTowerInfos != null)
            {
                // The first entry whose floor equals i + 1 is used; if none matches, the row gets
                // null info and shows no tower data.
                foreach(GuildTowerInfo p in guildManager.guildTowerInfos)
                {
                    if(p.floor == i + 1)
                    {
                        gti = p;
                        break;
                    }
                }
            }
            result = _guildTowerList.CreateItem(_guildTowerListPrefab) as GuildTowerListContainer;
            result.Set((uint)(i + 1), gti, OnClicked, floorSkyColor);
            // This is the floor 1 row, passed to OnClicked after the loop.
            if (i == 0) selectedItem = result;
            // The selection made here is overridden by the OnClicked call at the end, which
            // selects floor 1 and deselects every other row.
            if (i == numTowerFloors-1)
            {
                result.Selected =true;
                currentTowerFloor = 1;
                if (result.TowerInfo != null)
                {
                    currentTowerStageIndex = result.TowerInfo.stageIndex;
                    _gtFloorText.Text = string.Format(TorchStringTable.Instance.GetString("victory_tower_base_info"), 1, result.TowerInfo.level);
                }
            }

        }

        // The list is repositioned once all rows exist, so each CreateItem does not trigger a
        // re-layout.
        _guildTowerList.RepositionItems();

        OnClicked(selectedItem, 1);
        
    }
    
    /// <summary>
    /// Rows are matched by floor number, not by the container argument. Each row that does not
    /// match is deselected and has its HP label hidden.
    /// </summary>
    public void OnClicked(GuildTowerListContainer container, uint towerFloor)
    {
        if (_guildTowerList.Count > 0)
        {
            for (int i = 0; i < _guildTowerList.Count; ++i)
            {
                GuildTowerListContainer cont = _guildTowerList.GetItem(i) as GuildTowerListContainer;
                if (cont != null)
                {
                    
                    if(cont.TowerFloor == towerFloor)
                    {
                        cont.Selected = true;
                    
                        // 확인해당 스테이지가 몇층에 위치하는지 뿌려주기 위해 Floor 정보를 넣어줌
                        currentTowerFloor = towerFloor;

                        // A row without tower info is still selected and becomes the current
                        // floor, but the floor text and defender panel keep their previous
                        // contents.
                        if (cont.TowerInfo != null)
                        {
                            currentTowerStageIndex = cont.TowerInfo.stageIndex;
                            _gtFloorText.Text = string.Format(TorchStringTable.Instance.GetString("victory_tower_base_info"), towerFloor, cont.TowerInfo.level);
                            ClickedTowerDispaly(cont.TowerInfo);
                        }
                    }
                    else
                    {
                        cont.Selected = false;
                        cont.SetHpPercent(cont.TowerInfo, false);
                    }
                }
            }
        }

        // Rows are ordered highest floor first, so floor f sits at index count - f; with 10
        // floors, floor 1 is at index 9.
        _guildTowerList.ScrollToItem(GuildEmblemManager.Instance.GetTowerFloorCount() - (int)towerFloor, 1.0f);
    }
    
    private void ClickedTowerDispaly(GuildTowerInfo towerInfo)
    {
        if (towerInfo != null)
        {
            StartCoroutine(Process_GetDefenderInfo(towerInfo));
        }
    }


    /// <summary>
    /// Each click starts its own request. A transport error goes to CheckDefaultError, an error
    /// code in the answer goes to ShowCommonError, and only a clean answer reaches stat building
    /// and display.
    /// </summary>
    IEnumerator Process_GetDefenderInfo(GuildTowerInfo towerInfo)
    {
        defenderInfoTransaction = true;


        TorchSpinner.Instance.ShowSpinner(true);

        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(CommClient.Instance.RPC_CharDetailReq(rpc, towerInfo.defender, false));

        TorchSpinner.Instance.ShowSpinner(false);



        defenderInfoTransaction = false;

        if (rpc._errorCode != RPCContext.RPCError.OK)
        {
            // Whatever this returns, nothing is displayed on the error path.
            if (ErrorDialog.CheckDefaultError(rpc._errorCode, null, false, false) == true)
            {
                yield break;
            }
        }
        else
        {
            CharDetailAns ans = CommClient.Instance.Deserialize<CharDetailAns>(rpc._ans);
            if (ans.errorCode != ErrorCode.None)
            {
                ErrorDialog.ShowCommonError(ans.errorCode, null, null);
                yield break;
            }

            CharStatBuilder statBuilder = DefenderStatBuild(ans);

            DefenderInfoDisplay(ans, towerInfo, statBuilder);
        }
    }

    /// <summary>
    /// Class and level, equipped items, and the optional skills and set items are fed in;
    /// Recalculate must run before any stat is read.
    /// </summary>
    private CharStatBuilder DefenderStatBuild(CharDetailAns defenderInfo)
    {
        CharBriefInfo cbi = defenderInfo.charInfo;

        // setting the stat for inspector
        CharStatBuilder statBuilder = new CharStatBuilder();
        statBuilder.Clear();
        statBuilder.SetChar(cbi.classType, cbi.level);
        statBuilder.SetItems(cbi.euipqedItems);
        if (defenderInfo.skills != null)
        {
            statBuilder.SetSkills(defenderInfo.skills);
        }
        if(defenderInfo.setItemInfos != null)
        {
            statBuilder.SetSetItemInfos(defenderInfo.setItemInfos);
        }
        statBuilder.Recalculate();
        return statBuilder;
    }
    private void DefenderInfoDisplay(CharDetailAns defenderInfo, GuildTowerInfo towerInfo, CharStatBuilder statBuilder)
    {
        if (defenderInfo != null)
        {
            CharBriefInfo cbi = defenderInfo.charInfo;

            if (statBuilder != null)
            {
                _defenderName.Text = cbi.name;
                _defenderClassIcon.TileIndex = (int)cbi.classType - 1;

                TableGuildTowerStats.Record stageInfo = GuildTowerStatsTable.Instance.GetStageInfo(towerInfo.level);

                // The maximum is the base MaxHP raised by the stage's hp percent and rounded, e.g.
                // 2000 with 50 gives 3000. It is written into the shared tower info so the row's
                // percentage uses it. A zero HP on a status other than 2 shows as that maximum.
                uint curHp = (uint)((towerInfo.hp == 0 && towerInfo.status != 2) ? Mathf.RoundToInt(statBuilder.MaxHP + statBuilder.MaxHP * stageInfo.hp * 0.01f) : (int)towerInfo.hp);
                towerInfo.maxHp = (uint)Mathf.RoundToInt(statBuilder.MaxHP + statBuilder.MaxHP * stageInfo.hp * 0.01f);

                for (int i = 0; i < _guildTowerList.Count; i++)
                {
                    GuildTowerListContainer cont = _guildTowerList.GetItem(i) as GuildTowerListContainer;
                    if (cont != null && cont.TowerFloor == towerInfo.floor)
                    {
                        // Only the matching floor's row shows its HP label; OnClicked hid the
                        // labels of the other rows.
                        cont.SetHpPercent(towerInfo, true);
                    }
                }
                
                _defenderHPValue.Text = string.Format("{0}/{1}",curHp,Mathf.RoundToInt(towerInfo.maxHp));
                // DPS, armour and the four resistances are scaled the same way, using the stage's
                // dps, def and allResist percents.
                _defenderDPSValue.Text = Mathf.RoundToInt(statBuilder.DamagePerSecond + statBuilder.DamagePerSecond * stageInfo.dps* 0.01f).ToString();
                _defenderDEFValue.Text = Mathf.RoundToInt(statBuilder.TotalArmor + statBuilder.TotalArmor * stageInfo.def * 0.01f).ToString();
                _defenderFireValue.Text = Mathf.RoundToInt( statBuilder.FireResist + statBuilder.FireResist * stageInfo.allResist * 0.01f).ToString();
                _defenderIceValue.Text = Mathf.RoundToInt(statBuilder.IceResist + statBuilder.IceResist * stageInfo.allResist * 0.01f).ToString();
                _defenderPoisonValue.Text = Mathf.RoundToInt(statBuilder.PoisonResist + statBuilder.PoisonResist * stageInfo.allResist * 0.01f).ToString();
                _defenderLightningValue.Text = Mathf.RoundToInt(statBuilder.LightResist + statBuilder.LightResist * stageInfo.allResist * 0.01f).ToString();

                // Entry is disabled for status 2 and enabled for every other status.
                if(towerInfo.status == 2)
                {
                    UIUtility.SetButtonEnabled(_buttonGTEnter, false);    
                }
                else
                {
                    UIUtility.SetButtonEnabled(_buttonGTEnter, true);
                }
                
                

                Transform gemIcon = UnityExpand.FindChildWithHided(_buttonGTEnter.transform, "sol_icon");


                // While free entries remain, the button shows their count with the gem icon hidden
                // and centres the text alone; otherwise it shows the gem cost and centres the icon
                // and the text together.
                if(GuildEmblemManager.Instance.guildTowerInfo.towerRestPlayCount > 0)
                {
                    gemIcon.gameObject.SetActive(false);
                    _buttonGTEnter.Text = string.Format(TorchStringTable.Instance.GetString("victory_tower_enter_daily"), GuildEmblemManager.Instance.guildTowerInfo.towerRestPlayCount);

                    UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { _buttonGTEnter.spriteText.transform }, _buttonGTEnter.transform, true, 0, null);
                }
                else
                {
                    gemIcon.gameObject.SetActive(true);
                    _buttonGTEnter.Text = string.Format("{0}", GuildEmblemManager.Instance.guildTowerInfo.towerPlayGemCost);

                    UIUtility.AlignComponentsHorizontallyToCenter(new Transform[] { gemIcon, _buttonGTEnter.spriteText.transform }, _buttonGTEnter.transform, true, 0, null);
                }

            }
        }
    }

    public void OnStartGuildTower()
    {
        // The gem balance is checked only when no free entries remain.
        if(GuildEmblemManager.Instance.guildTowerInfo.towerRestPlayCount <= 0 && GuildEmblemManager.Instance.guildTowerInfo.towerPlayGemCost > PridaRix.JDGameData.Gem)
        {
            ErrorDialog.ShowCommonError(ErrorCode.NotEnoughGem, null);
            return;
        }

        // The coroutine runs on SceneManager, so it keeps going if this dialog is deactivated.
        SceneManager.Instance.StartCoroutine(SceneManager.Instance.ProcessStartTowerBattle(currentTowerFloor, currentTowerStageIndex));
    }
}
