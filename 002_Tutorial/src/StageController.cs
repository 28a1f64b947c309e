using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PridaRix;
using obritia.Client;
using obritia.Common;
using obritia.Game;
using obritia.Comm;


public class StageController : BottomMenuController, Network.IRoomHandler
{
	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;
	public GameObject _animRoot;
	public GameObject _scrollRoot;
	public StageInfo[] _stages;
	public BatchAnimationController _selectPoint;
	public GameObject _prevStageButton;
	public GameObject _nextStageButton;

	public TileButtonHandler.StateInfo[] _normalPointButtonStates;
	public TileButtonHandler.StateInfo[] _hardPointButtonStates;
	public TileButtonHandler.StateInfo[] _veryHardPointButtonStates;
	public TileButtonHandler.StateInfo[] _disabledPointButtonStates;

	// single stage start dialog
	public GameObject _startDialogContent;
	public SpriteText _sdTitle;
	public TileButtonHandler _sdLeftButton;
	public GameObject _sdDifficultyPanel;
	public TileButtonHandler _sdDifficultyNormal;
	public TileButtonHandler _sdDifficultyHard;
	public GameObject _sdDifficultyHardLocked;
	public TileButtonHandler _sdDifficultyVeryHard;
	public GameObject _sdDifficultyVeryHardLocked;
	public GameObject _sdCrackTipRoot;
	public SpriteText _sdCrackTipDesc;
	public TileButtonHandler.StateInfo[] _normalDifficultyButtonStates;
	public TileButtonHandler.StateInfo[] _easyDifficultyButtonStates;
	public TileButtonHandler.StateInfo[] _easierDifficultyButtonStates;
	public TileButtonHandler.StateInfo[] _hardDifficultyButtonStates;
	public TileButtonHandler.StateInfo[] _disabledDifficultyButtonStates;
	public AquirablePanel[] _sdAquirableItems;
	public GameObject _sdInvitePanel;
	public Transform _sdInviteModelPlaceholder;
	public SpriteText _sdInviteLevelText;
	public SpriteText _sdInviteGuildText;
	public SpriteText _sdInviteNameText;
	public TileButtonHandler _sdInviteButton;
	public TileButtonHandler _sdInviteRandomButton;

    public AutoSimpleSprite _sdStagePreview;
	public SpriteText _sdStageDesc;
	Color _sdStageDescDefaultColor;
	public SpriteText _sdStageChallengeTitle;
	public SpriteText _sdStageChallengeDesc;
	public AquirablePanel _sdStageChallengeRewardItem;
	public SpriteText _sdStageChallengeRewardItemStatDiff;
	public GameObject _sdStageObjectivePanel_C;
	public SpriteText _sdStageObjectiveTitle_C;
	public SpriteText _sdStageObjectiveDesc_C;

	public TileButtonHandler _sdItemButton;
	public TileButtonHandler _sdItemBuyHPButton;
	public SpriteText _sdItemBuyHPGold;
	public SpriteText _sdItemBuyHPValue;
	public TileButtonHandler _sdItemBuyMPButton;
	public SpriteText _sdItemBuyMPGold;
	public SpriteText _sdItemBuyMPValue;
	public GameObject _sdExpBoosterContent;
	public TileButtonHandler _sdItemBuyExpButton;
	public SpriteText _sdItemBuyExpGem;
	public SpriteText _sdItemExpCount;
	public TileButtonHandler _sdItemUseExpButton;
	public AutoSimpleSprite _sdItemUseExpCheck;
	public TileButtonHandler _sdItemBuySpeedButton;
	public SpriteText _sdItemBuySpeedGem;
	public SpriteText _sdItemSpeedCount;
	public TileButtonHandler _sdItemUseSpeedButton;
	public AutoSimpleSprite _sdItemUseSpeedCheck;

	// evaldialog
	public DialogBackgroundHelper _evalDialog;

	// bonus type mark added 2014-08-26
	public GameObject _bonusExpMark;
	public GameObject _bonusItemMark;
	public GameObject _bonusGoldMark;

	public AudioClip _soundBanner;
	public static AudioClip _soundBanner_global;

	PointInfo _selectedPoint;
	CrackPointInfo _selectedCrackPoint;
	int _currPage;
	Dictionary<IUIObject, PointInfo> _buttonToPoint;
	Dictionary<IUIObject, CrackPointInfo> _buttonToCrackPoint;
	bool _inTransaction;
	DialogBackground _startDB;
	bool _lastMenuPhase;
	bool _lastIsStopPlaying;
	HashSet<uint> _clearedStageIndex;

	StageTable.Difficulty _difficulty = StageTable.Difficulty.Normal;
    public static StageTable.Difficulty _last_difficulty = StageTable.Difficulty.Normal;

	static uint last_stageIndex = 0;
	static uint last_stageNo = 0;
	static bool last_useExpBooster = false;
	static bool last_lastExpBooster = false;
	static bool last_useSpeedBooster = false;
	static bool last_lastSpeedBooster = false;

	private const string STAGE_SINGLE_USED_EXP_BOOSTER = "stage_single_used_exp_booster";
	private const string STAGE_SINGLE_USED_SPEED_BOOSTER = "stage_single_used_speed_booster";
	private string USE_PASS_TICKET = "use_pass_ticket";
	private string USE_PASS_TICKET_FIVE = "use_pass_ticket_five";

	[Serializable]
	public class PointInfo
	{
		public TileButtonHandler PointButton;
		public AtlasMappedSprite PointClear;
        public int StageNo;
        public int PreviewNo;

        private obritia.Common.StageInfo infoNormal;
        private obritia.Common.StageInfo infoHard;
        private obritia.Common.StageInfo infoVeryHard;
		int index;
		int pageNum;
		bool forceOpen;

		public int Index { get { return index; }}
		public int PageNum { get { return pageNum; } }
		public bool NormalCleared { get { return infoNormal != null && infoNormal.grade != 0; } }
		public bool HardCleared { get { return infoHard != null && infoHard.grade != 0; } }
		public bool VeryHardCleared { get { return infoVeryHard != null && infoVeryHard.grade != 0; } }

		public void Init(int page, int idx, obritia.Common.StageInfo iNormal, obritia.Common.StageInfo iHard, obritia.Common.StageInfo iVeryHard)
        {
			pageNum = page;
            index = idx;
			infoNormal = iNormal;
			infoHard = iHard;
			infoVeryHard = iVeryHard;
		}

        void setClear(uint rank, bool challengeDone)
        {
            switch (rank)
            {
				case 3:
                    PointClear.gameObject.SetActive(true);
					PointClear.TileIndex = challengeDone ? 5 : 2;
					break;
				case 2:
                    PointClear.gameObject.SetActive(true);
					PointClear.TileIndex = challengeDone ? 4 : 1;
					break;
				case 1:
                    PointClear.gameObject.SetActive(true);
					PointClear.TileIndex = challengeDone ? 3 : 0;
					break;
				default:
                    PointClear.gameObject.SetActive(false);
					break;
            }
		}

		public void MakeOpen()
		{
			forceOpen = true;
		}

		public void Show(TileButtonHandler.StateInfo[] normalState, TileButtonHandler.StateInfo[] hardState, TileButtonHandler.StateInfo[] veryHardState, TileButtonHandler.StateInfo[] disabledState)
        {
            PointButton.gameObject.SetActive(true);
			if (infoVeryHard != null && infoVeryHard.grade != 0) {
				PointButton.SetStateInfo(veryHardState);
				setClear(infoVeryHard.grade, infoVeryHard.challengeCleared);
			} else if (infoHard != null && infoHard.grade != 0) {
				PointButton.SetStateInfo(hardState);
				setClear(infoHard.grade, infoHard.challengeCleared);
			} else if (infoNormal != null) {
				PointButton.SetStateInfo(normalState);
				setClear(infoNormal.grade, infoNormal.challengeCleared);
			} else
            {
				PointButton.SetStateInfo(forceOpen ? normalState : disabledState);
				setClear(0, false);
			}
		}

		public void Hide()
        {
			PointButton.gameObject.SetActive(false);
		}
	}

	[Serializable]
	public class CrackPointInfo
	{
        public TileButtonHandler CrackButton;
        public BatchAnimationController CrackEffect;
		public int StageIndex;
        public int PreviewNo;
		[HideInInspector] public DateTime EndTime = new DateTime(2014, 7, 17, 20, 0, 0);

	}

	[Serializable]
	public class StageBossMob
	{
		public TorchRaceContext.eRaceID bossRace;
		public Transform attachParent;
		public Transform bossInst;
	}

	[Serializable]
	public class StageInfo
	{
        public SpriteRoot Stage;
        public SpriteText Title;
        public PointInfo[] Points;
        public CrackPointInfo[] CrackPoints;
		bool _open;

		public bool Open {
			get { return _open; }
		}

		public void MakeOpen() {
			_open = true;
		}

		public void ShowPoints(TileButtonHandler.StateInfo[] normalState, TileButtonHandler.StateInfo[] hardState, TileButtonHandler.StateInfo[] veryHardState, TileButtonHandler.StateInfo[] disabledState)
		{
            var clearedStageinfos = JDGameData.GetSelCharStageInfos();
            foreach (CrackPointInfo info in CrackPoints)
            {
                if (clearedStageinfos.ContainsKey((uint)info.StageIndex))
                {
                    info.EndTime = TimeUtil.ToDateTimeUtc( clearedStageinfos[(uint)info.StageIndex].endTime );
                    if (info.EndTime < TimeUtil.serverDateTime)
                        continue;

                    info.CrackButton.gameObject.SetActive(true);                   
                }
            }

            foreach (PointInfo info in Points)
            {
				info.Show(normalState, hardState, veryHardState, disabledState);
            }
		}

		public void HidePoints()
		{
            foreach (CrackPointInfo info in CrackPoints)
            {
                info.CrackButton.gameObject.SetActive(false);
            }

            foreach(PointInfo info in Points)
            {
				info.Hide();
			}
		}

		public void SetVisible(bool v)
		{
            Stage.gameObject.SetActive(v);
		}
	}

	[Serializable]
	public class AquirablePanel
	{
		public GameObject Panel;
        public AutoSimpleSprite GradeBackground;
		public Transform IconPlaceholder;

		TorchItemDef.ItemData _itemData;

		public TorchItemDef.ItemData ItemData { get { return _itemData; } }

		public void Show(TorchItemDef.ItemData itemData)
		{
			_itemData = itemData;
			Panel.SetActive(true);
            GradeBackground.TileIndex = (int)itemData.grade;
			InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
		}

		public void Hide()
        {
			Panel.SetActive(false);
			_itemData = null;
		}
	}

#region MonoBehaviour

    protected void Awake()
    {
		TorchStringTable st = TorchStringTable.Instance;
		
        _sdStageDesc.Text = string.Empty;
		_sdStageDescDefaultColor = _sdStageDesc.Color;
	    _sdStageChallengeTitle.Text = string.Empty;
		_sdStageChallengeDesc.Text = string.Empty;
        _sdItemButton.Text = st.GetString("stage_item", true);
        UIUtility.SetButtonEnabled(_sdItemButton, false);
		_sdItemBuyHPButton.Text = st.GetString("stage_item_health", true) + "\n ";
		_sdItemBuyMPButton.Text = st.GetString("stage_item_mana", true) + "\n ";
		
		_evalDialog.gameObject.SetActive(false);

		_soundBanner_global = _soundBanner;
	}

	protected void OnDestroy() {

		var network = Network.Instance;
		if (network != null) {
			network.RemoveView(this);
		}

	}

	void clearStartDB()
	{
		if (_startDB != null)
		{
			DialogBackground.DEFAULT_CALLBACK(_startDB);
			_startDB = null;
		}
	}

#endregion

#region BottomMenu overrides

    public override bool NeedTopAtFront { get { return true; } }
    public override bool NeedTopMenu { get { return true; } }
    public override void Show(bool show, bool withAnim)
    {
		if (_supressAnim) {
			withAnim = false;
			_supressAnim = false;
		}

		if (show)
		{
            gameObject.SetActive(true);
			var network = Network.Instance;
			network.AddView(this);

            initMap();

            clearStartDB();

			_lastMenuPhase = JDConfig.Instance.MenuPhase;
			_lastIsStopPlaying = JDConfig.Instance.IsStopPlaying;
			JDConfig.Instance.SetMenuPhase(true, true);


            refreshPage();

            refreshWithSelected(true);
			refreshWithBonusMark();
            if (withAnim)
            {
				refreshPageButtons(false);
				StartCoroutine(processShowAnimation());
			}
			else
			{
				SceneManager.PlaceLocalPCForUI();
				refreshPageButtons(true);
				initAnimation();
				CheckPendingBanner(_soundBanner);
				checkPendingNoti();
            }
			
			StopCoroutine("processCheckCrackClose");
			StartCoroutine("processCheckCrackClose");

        }
        else
        {
			var network = Network.Instance;
			network.RemoveView(this);

			JDConfig.Instance.SetMenuPhase(_lastMenuPhase, _lastIsStopPlaying);
			if (!TopMenuController.HaveBottomMenu())
			{
				SceneManager.PlaceLocalPCForVillage();
			}
			if (withAnim)
            {
				StartCoroutine(processHideAnimation());
            }
			else
			{
                gameObject.SetActive(false);
			}
			StopCoroutine("processCheckCrackClose");
        }
    }
#endregion


#region UI
    private void onPointInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
            return;

        PointInfo info;
        if (_buttonToPoint.TryGetValue(ptr.targetObj, out info))
        {
			if (info.StageNo > JDGameData.Stage) return;
            
			if (info != _selectedPoint )
            {
                _selectedPoint = info;
                refreshWithSelected(false);
            }
            showStartDialog();

        }
    }

    void onBreakInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
            return;

        if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
        {
            ErrorDialog.ShowInvenFull();
            return;
        }
        CrackPointInfo info;
		if (_buttonToCrackPoint.TryGetValue(ptr.targetObj, out info))
		{
            _selectedCrackPoint = info;
            StartCoroutine(processCreateCrackRoom(_selectedCrackPoint));
        }
    }

    IEnumerator processCreateCrackRoom(CrackPointInfo crackPoint)
    {
        if (_inTransaction)
            yield break;

		RPCContext rpc = new RPCContext();
        _inTransaction = true;
        yield return StartCoroutine( SceneManager.Instance.Process_EnterRoom(rpc, RoomType.Crack2, (uint)crackPoint.StageIndex, 0) );
        _inTransaction = false;

        switch (rpc._errorCode)
        {
            case RPCContext.RPCError.OK: break;
            default:
                if (ErrorDialog.CheckDefaultError(rpc._errorCode))
                    yield break;
                break;
        }

        if (rpc._userErrorCode != 0)
        {
            yield return StartCoroutine(processLeaveCrackRoom());
            ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
            yield break;
        }

		showStartCrackDialog((uint)crackPoint.StageIndex, true);
    }

    IEnumerator processStartCrackRoom()
    {
        if (_inTransaction)
            yield break;

        _inTransaction = true;
        
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(Network.Instance.RPC_StartGameReq(rpc, false));

		TorchSpinner.Instance.ShowSpinner(false);

		_inTransaction = false;

        switch (rpc._errorCode)
        {
			case RPCContext.RPCError.OK:
				if (rpc._userErrorCode != 0)
				{
					yield return StartCoroutine(processLeaveCrackRoom());
					ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
					yield break;
				}
				break;
            default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode))
					yield break;
				break;
		}

        var ans = Network.Instance.Deserialize<StartGameAns>(rpc._ans);
		if (ans.errorCode != obritia.Common.ErrorCode.ERR_None)
        {
            yield return StartCoroutine(processLeaveCrackRoom());
            ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

        clearStartDB();
		if (_sdInviteModelPlaceholder.childCount > 0)
        {
			Transform t = _sdInviteModelPlaceholder.GetChild(0);
			if (null != t)
			{
				t.parent = null;
				t.localScale = Vector3.one;
			}
		}

        JDGameData.Energy = ans.restEnergy;
        TopMenuController.UpdateStat();

		CampaignManager.Instance.Init();
		yield return SceneManager.Instance.StartCoroutine(SceneManager.Instance.EnterGameSceneAsync());
    }

	IEnumerator processLeaveCrackRoom()
    {
        if (ObjectManager.Instance.GetLocalPCObjectId() != Network.Instance._roomContext.hostObjectId_)
        {
			SceneManager.PlaceLocalPCForUI();
	        clearStartDB();
        }

        if (Network.Instance._roomContext.roomNo_ > 0)
        {
            Network.Instance.SendLeaveRoom();
        }
        
        JDConfig.Instance._levelIndex = 9;
        JDConfig.Instance._sceneName = "DA2_village_frost";
        JDConfig.Instance._roomType = RoomType.Village;
        RPCContext rpc = new RPCContext();
        yield return StartCoroutine(SceneManager.Instance.EnterVillageRoom(rpc));
        if (rpc._errorCode != RPCContext.RPCError.OK || rpc._userErrorCode !=0) {
            yield break;
        }

        refreshWithSelected(true);
    }
	
	private void refreshPageButtons(bool showButtons = true)
    {
		_prevStageButton.SetActive(showButtons && (_currPage > 0));
		_nextStageButton.SetActive(showButtons && _currPage < _stages.Length -1);
	}

    private void refreshPage()
    {
		for (int i = 0; i < _stages.Length; i++)
		{
			StageInfo stage = _stages[i];
			if (i < _currPage - 1 || i > _currPage + 1)
			{
                stage.SetVisible(false);
				continue;
			}
			stage.SetVisible(true);
			if (i == _currPage)
			{
				stage.ShowPoints(_normalPointButtonStates, _hardPointButtonStates, _veryHardPointButtonStates, _disabledPointButtonStates);
			} else {
				stage.HidePoints();	
			}
		}
    }

    private void refreshWithSelected(bool startAnim = true)
    {
        if (_selectedPoint != null && _selectedPoint.PageNum == _currPage)
        {
            UIUtility.MoveToTransform2D(_selectPoint.transform, _selectedPoint.PointButton.transform);
            _selectPoint.gameObject.SetActive(true);

            if (startAnim)
            {
                _selectPoint.Play();
            }
        }
        else
        {
            _selectPoint.Stop();
            _selectPoint.gameObject.SetActive(false);
        }
    }

	// added 2014-08-26
	void refreshWithBonusMark() {
		var inf = _stages[_currPage];
		foreach(var p in inf.Points)  {
			switch(StageBonusTable.Instance.GetBonusType(p.StageNo)) {
			case StageBonusTable.BonusType.Exp:
				UIUtility.MoveToTransform2D(_bonusExpMark.transform, p.PointButton.transform);
				_bonusExpMark.gameObject.SetActive(true);
				break;
			case StageBonusTable.BonusType.Gold:
				UIUtility.MoveToTransform2D(_bonusGoldMark.transform, p.PointButton.transform);
				_bonusGoldMark.gameObject.SetActive(true);
				break;
			case StageBonusTable.BonusType.Item:
				UIUtility.MoveToTransform2D(_bonusItemMark.transform, p.PointButton.transform);
				_bonusItemMark.gameObject.SetActive(true);
				break;
			}
		}
	}

	void onPrevPageButton() {
		if (_currPage <= 0) {
			return;
		}
		
		_currPage--;
		_stages[_currPage].SetVisible(true);

		StartCoroutine(processPageAnimation());
	}

	void onNextPageButton() {
		int total = _stages.Length;
		if (_currPage >= total - 1) {
			return;
		}

		_currPage++;
		_stages[_currPage].SetVisible(true);
		
		StartCoroutine(processPageAnimation());
	}

	IEnumerator processPageAnimation() {
		UIManager.instance.LockInput();

		StageInfo stage = _stages[_currPage];
		stage.ShowPoints(_normalPointButtonStates, _hardPointButtonStates, _veryHardPointButtonStates, _disabledPointButtonStates);
		_prevStageButton.SetActive(false);
		_nextStageButton.SetActive(false);
		
		_bonusExpMark.SetActive(false);
		_bonusItemMark.SetActive(false);
		_bonusGoldMark.SetActive(false);
		
		if(_selectPoint.gameObject.activeSelf) {
			_selectPoint.Stop();
			_selectPoint.gameObject.SetActive(false);
		}

		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
		EZAnimation.Interpolator punchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

		float accumTime = 0f;

		Vector3 pos = _scrollRoot.transform.localPosition;
		float posStart = pos.x;
		float posEnd = -stage.Stage.transform.localPosition.x;

		while (accumTime < 1f) {
			if (accumTime < 0.25f) {
				pos.x = posAnimInterp.Invoke(accumTime, posStart, posEnd - posStart, 0.25f);
			} else {
				pos.x = punchAnimInterp.Invoke(accumTime - 0.25f, posEnd, 20f, 0.75f);
			}
			_scrollRoot.transform.localPosition = pos;
			
			yield return null;
			accumTime += Mathf.Min(Time.deltaTime, 1f / 30f);
		}

		pos.x = posEnd;
		_scrollRoot.transform.localPosition = pos;
		
		refreshPage();
		refreshPageButtons();
		refreshWithSelected(true);
		refreshWithBonusMark();
		
		UIManager.instance.UnlockInput();
	}

	bool _supressAnim;
	private void initMap()
    {
		if (_buttonToPoint == null)
		{
			Dictionary<uint, List<obritia.Common.StageInfo>> clearedStages = new Dictionary<uint, List<obritia.Common.StageInfo>>();

            uint lastPlayed = SceneManager.Instance.LastPlayedStageNo;
			uint lastAvail = JDConfig.Instance.AvailStage;

			_anchorLeft.PositionOnScreen();
			_anchorRight.PositionOnScreen();

			float width = _anchorRight.transform.localPosition.x + _anchorRight.screenPos.x -
				(_anchorLeft.transform.localPosition.x + _anchorLeft.screenPos.x);

			_clearedStageIndex = new HashSet<uint>();

			_currPage = 0;
			_selectedPoint = null;
			int nLastCompletedNormalStageNo = 0;
			int nLastCompletedHardStageNo = 0;
			int nLastCompletedVHardStageNo = 0;
			foreach (obritia.Common.StageInfo info in JDGameData.GetSelectedCharData().stages)
			{
				if (info.stageNo > lastAvail)
					continue;

				List<obritia.Common.StageInfo> difficultyStages;
				if (!clearedStages.TryGetValue(info.stageNo, out difficultyStages))
				{
					difficultyStages = new List<obritia.Common.StageInfo>();
					clearedStages.Add(info.stageNo, difficultyStages);
				}
				difficultyStages.Add(info);

				if (info.grade > 0)
				{
					_clearedStageIndex.Add(info.stageIndex);

					switch ((StageTable.Difficulty)info.section)
					{
						case StageTable.Difficulty.Hard: nLastCompletedHardStageNo = Math.Max(nLastCompletedHardStageNo, (int)info.stageNo); break;
						case StageTable.Difficulty.VeryHard: nLastCompletedVHardStageNo = Math.Max(nLastCompletedVHardStageNo, (int)info.stageNo); break;
						default: nLastCompletedNormalStageNo = Math.Max(nLastCompletedNormalStageNo, (int)info.stageNo); break;
					}
				}
			}

			//선택된 이전 stage가 없을 경우 새로운 이전 Stage 선택
			if (lastPlayed == 0)
			{
				if (nLastCompletedNormalStageNo < lastAvail)
				{
					lastPlayed = (uint)(nLastCompletedNormalStageNo + 1);
				}
				else if (nLastCompletedHardStageNo < lastAvail)
				{
					lastPlayed = (uint)(nLastCompletedHardStageNo + 1);
				}
				else if (nLastCompletedVHardStageNo > 0)
				{
					lastPlayed = (uint)Math.Min(nLastCompletedVHardStageNo + 1, lastAvail);
				}
				else if (nLastCompletedHardStageNo > 0)
				{
					if (nLastCompletedHardStageNo == lastAvail)
						lastPlayed = (uint)1;
					else
						lastPlayed = (uint)Math.Min(nLastCompletedHardStageNo + 1, lastAvail);
				}
				else
				{
					if (nLastCompletedNormalStageNo == lastAvail)
						lastPlayed = (uint)1;
					else
						lastPlayed = (uint)Math.Min(nLastCompletedNormalStageNo + 1, lastAvail);
				}
			}

			_buttonToPoint = new Dictionary<IUIObject, PointInfo>();
			_buttonToCrackPoint = new Dictionary<IUIObject, CrackPointInfo>();

			TorchStringTable st = TorchStringTable.Instance;
			for (int pageNum = 0; pageNum < _stages.Length; pageNum++)
			{
				StageInfo stage = _stages[pageNum];
				SpriteRoot r = stage.Stage;
				int order = 0;

				var p = r.transform.localPosition;
				var scale = width / r.width;

				stage.Title.Text = st.GetString(string.Format("STMT_{0}", pageNum + 1), true);
                p.x = pageNum * width;
                r.transform.localPosition = p;
				r.SetSize(width, r.height);
                foreach (CrackPointInfo info in stage.CrackPoints)
                {
                    info.CrackButton.SetInputDelegate(onBreakInput);
                    _buttonToCrackPoint.Add(info.CrackButton, info);
                }

				foreach (PointInfo info in stage.Points) {
					obritia.Common.StageInfo normalStageInfo = null;
					obritia.Common.StageInfo hardStageInfo = null;
					obritia.Common.StageInfo veryHardStageInfo = null;
					info.PointButton.SetInputDelegate(onPointInput);
					_buttonToPoint.Add(info.PointButton, info);

					List<obritia.Common.StageInfo> list;
					if (clearedStages.TryGetValue((uint)info.StageNo, out list))
					{
						foreach (obritia.Common.StageInfo inf in list)
						{
							switch (inf.section)
							{
								case (int)obritia.Common.SectionType.Hard: hardStageInfo = inf; break;
								case (int)obritia.Common.SectionType.VeryHard: veryHardStageInfo = inf; break;
								default: normalStageInfo = inf; break;
							}
						}
					}

		            info.Init(pageNum, ++order, normalStageInfo, hardStageInfo, veryHardStageInfo);

					if (normalStageInfo != null || hardStageInfo != null || veryHardStageInfo != null)
					{
						stage.MakeOpen();
					}
					if (info.StageNo == JDGameData.Stage)
					{
						stage.MakeOpen();
						info.MakeOpen();
					}

					if (info.StageNo == lastPlayed)
					{
						_selectedPoint = info;
						_currPage = pageNum;
					}

					p = info.PointButton.transform.localPosition;
					p.x *= scale;

					
		            info.PointButton.transform.localPosition = p;

		        }
        	}


		}
		else
		{
			uint lastPlayed = SceneManager.Instance.LastPlayedStageNo;
            if (lastPlayed == 0)
            {
				lastPlayed = JDGameData.Stage;
            }
			for(int pageNum = 0; pageNum < _stages.Length && _selectedPoint == null; pageNum++)
			{
                var stage = _stages[pageNum];
                foreach (PointInfo info in stage.Points)
                {
                    if (info.StageNo == lastPlayed)
                    {
						info.MakeOpen();
                        _selectedPoint = info;
                        _currPage = pageNum;
                        break;
                    }
                }
            }
        }


		var o = _scrollRoot.transform.localPosition;
		o.x = -_stages[_currPage].Stage.transform.localPosition.x;
		_scrollRoot.transform.localPosition = o;

        for (int i = 0; i < _stages.Length; i++)
        {
            StageInfo stage = _stages[i];
            if (i < _currPage - 1 || i > _currPage + 1)
            {
                stage.SetVisible(false);
                continue;
            }

            stage.SetVisible(true);
            stage.HidePoints();
        }
    }
    
    public override bool NeedTopBackground { get { return false; } }

	void setTransformX(float x)
    {
		Vector3 o = _animRoot.transform.localPosition;
		o.x = x;
		_animRoot.transform.localPosition = o;
	}

	void initAnimation()
    {
		setTransformX(0);
	}


	IEnumerator processShowAnimation()
	{
		UIManager.instance.LockInput();

		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticIn);
		EZAnimation.Interpolator punchAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Punch);

		const float totalTime = 1.35f;
		float accumTime = 0.0f;
		while (accumTime < totalTime)
        {
			if (accumTime < 0.35f)
            {
				setTransformX(posAnimInterp.Invoke(accumTime, -1024f*3f, 1024f*3f, 0.35f));
			}
            else
            {
				setTransformX(punchAnimInterp.Invoke(accumTime - 0.35f, 0, 50, 1f));
			}



			yield return null;
			accumTime += Mathf.Min(Time.deltaTime, 1f / 30f);


		}

        SceneManager.PlaceLocalPCForUI();

		initAnimation();

		CheckPendingBanner(_soundBanner);
		checkPendingNoti();


		TopMenuController.OnBottomMenuAnimationDone();

		refreshPageButtons();

		UIManager.instance.UnlockInput();	}

	IEnumerator processHideAnimation()
    {
		UIManager.instance.LockInput();

		for(int i = 0; i < _stages.Length; i++) {
			if (i == _currPage) continue;
			_stages[i].SetVisible(false);
		}

		refreshPageButtons(false);

		EZAnimation.Interpolator posAnimInterp = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.QuadraticOut);

		const float totalTime = 0.3f;
		float accumTime = 0.0f;
		while (accumTime < totalTime)
        {
			 setTransformX(posAnimInterp.Invoke(accumTime, 0, -1024f * 3f, 0.3f));

			yield return null;

			accumTime += Mathf.Min(Time.deltaTime, 1f / 30f);
		}

		UIManager.instance.UnlockInput();
        gameObject.SetActive(false);
    }
#endregion

	static void enqueueCommonBanner(string titleKey, string contentKey, UIConst.Menu.CommonBannerIconType iconIndex, AudioClip sound, string arg = null)
	{
		BannerController.EnqueueBanner("Banner_Feature_Common", (ctrl) =>
		{
			TorchStringTable st = TorchStringTable.Instance;
			AutoSimpleSprite icon = ctrl._objs[0].GetComponent<AutoSimpleSprite>();
			ctrl._texts[0].Text = st.GetString(titleKey, true);
			ctrl._texts[1].Text = (arg == null) ? st.GetString(contentKey, true) : string.Format(st.GetString(contentKey, true), arg);
			ctrl._bannerSound = sound;
			icon.gameObject.SetActive(true);
			icon.TileIndex = (int)iconIndex;
		});
	}

	static void enqueueStageBanner(string titleKey, string contentKey, UIConst.Menu.StageBannerIconType iconIndex, AudioClip sound, string arg = null)
	{
		BannerController.EnqueueBanner("Banner_Feature_Stage", (ctrl) =>
		{
			TorchStringTable st = TorchStringTable.Instance;
			AutoSimpleSprite icon = ctrl._objs[0].GetComponent<AutoSimpleSprite>();
			ctrl._texts[0].Text = st.GetString(titleKey, true);
			ctrl._texts[1].Text = (arg == null) ? st.GetString(contentKey, true) : string.Format(st.GetString(contentKey, true), arg);
			ctrl._bannerSound = sound;
			icon.gameObject.SetActive(true);
			icon.TileIndex = (int)iconIndex;
		});
	}

	static void enqueueActiveSkillBanner(SkillTable sk, int skillIndex, AudioClip sound)
	{
		ActiveSkillLevelData levelData = sk.GetActiveSkillLevelData((TorchRaceContext.eRaceID)JDGameData.GetSelCharClassType(), (uint)skillIndex, 1);
		TorchPCSkillMgr.Skill skill = TorchPCSkillMgr.Instance.GetSkill((TorchRaceContext.eRaceID)JDGameData.GetSelCharClassType(), skillIndex, false);
		if (levelData == null || skill == null)
			return;

		BannerController.EnqueueBanner("Banner_ActiveSkill", (ctrl) =>
		{
			TorchStringTable st = TorchStringTable.Instance;
			GameObject icon = ctrl._objs[0];
			MeshRenderer iconRenderer = icon.GetComponent<MeshRenderer>();
			ctrl._texts[0].Text = st.GetString("banner_feature_title_skill", true);
			ctrl._texts[1].Text = st.GetString(levelData.SkillName + "_name", true);
			ctrl._bannerSound = sound;
			icon.SetActive(true);
			iconRenderer.material = skill._uiMat;
		});
	}

	static void enqueuePassiveSkillBanner(SkillTable sk, int skillIndex, AudioClip sound)
	{
		PassiveSkillLevelData levelData = sk.GetPassiveSkillLevelData((uint)skillIndex, 1);
		if (levelData == null)
			return;

		BannerController.EnqueueBanner("Banner_PassiveSkill", (ctrl) =>
		{
			TorchStringTable st = TorchStringTable.Instance;
			AutoSimpleSprite icon = ctrl._objs[0].GetComponent<AutoSimpleSprite>();
			ctrl._texts[0].Text = st.GetString("banner_feature_title_passive", true);
			ctrl._texts[1].Text = st.GetString(levelData.SkillName + "_name", true);
			ctrl._bannerSound = sound;
			icon.gameObject.SetActive(true);
			icon.TileIndex = levelData.IconIndex;
		});
	}

	public static void CheckPendingBanner(AudioClip soundBanner)
	{
		SceneManager.PendingBannerType type;
		int i1, i2;

		TorchStringTable rt = TorchStringTable.Instance;
		int bannerCount = 0;		
		while (SceneManager.Instance.GetPendingBanner(out type, out i1, out i2))
		{
			switch (type)
            {
				case SceneManager.PendingBannerType.PB_OPEN_DIFFICULTY_HARD:
                    enqueueStageBanner("banner_feature_title_content", "banner_feature_content_hard", UIConst.Menu.StageBannerIconType.TYPE_OPEN_DIFFICULTY, soundBanner);
                    break;
				case SceneManager.PendingBannerType.PB_OPEN_DIFFICULTY_VERY_HARD:
					enqueueStageBanner("banner_feature_title_content", "banner_feature_content_veryhard", UIConst.Menu.StageBannerIconType.TYPE_OPEN_DIFFICULTY, soundBanner);
					break;

				case SceneManager.PendingBannerType.PB_OPEN_SKILL:
				{
					SkillTable sk = SkillTable.Instance;
					if (sk.IsPassiveSkill((uint)i1))
                    {
						enqueuePassiveSkillBanner(sk, i1, soundBanner);
                    }
					else
                    {
						enqueueActiveSkillBanner(sk, i1, soundBanner);
					}
					break;
				}

				case SceneManager.PendingBannerType.PB_OPEN_CRACK:
					enqueueStageBanner("STD_CRACK_OPEN_TITLE", "STD_CRACK_OPEN_DESC", UIConst.Menu.StageBannerIconType.TYPE_OPEN_CRACK, soundBanner,
						string.Format(rt.GetString( string.Format("STD_CRACK_{0}", i1), true ), i2));
                    break;

				case SceneManager.PendingBannerType.PB_OPEN_VS_AI:
                    enqueueCommonBanner("banner_feature_title_content", "banner_feature_content_ai", UIConst.Menu.CommonBannerIconType.TYPE_OPEN_VERSUS, soundBanner);
                    break;
				case SceneManager.PendingBannerType.PB_OPEN_VS_FRIENDLY:
					enqueueCommonBanner("banner_feature_title_content", "banner_feature_content_friendly", UIConst.Menu.CommonBannerIconType.TYPE_OPEN_VERSUS, soundBanner);
					break;
				case SceneManager.PendingBannerType.PB_OPEN_VS_PERSONAL:
					enqueueCommonBanner("banner_feature_title_content", "banner_feature_content_personal", UIConst.Menu.CommonBannerIconType.TYPE_OPEN_VERSUS, soundBanner);
					break;
				case SceneManager.PendingBannerType.PB_OPEN_VS_GUILD:
					enqueueCommonBanner("banner_feature_title_content", "banner_feature_content_guild", UIConst.Menu.CommonBannerIconType.TYPE_OPEN_VERSUS, soundBanner);
					break;
				case SceneManager.PendingBannerType.PB_OPEN_CRAFT:
                    enqueueCommonBanner("banner_feature_title_content", "craft_title", UIConst.Menu.CommonBannerIconType.TYPE_OPEN_CRAFT, soundBanner);
                    break;
				case SceneManager.PendingBannerType.PB_OPEN_BOSSRAID:
                    enqueueCommonBanner("banner_feature_title_content", "boss_title", UIConst.Menu.CommonBannerIconType.TYPE_OPEN_BOSSRAID, soundBanner);
                    break;

				case SceneManager.PendingBannerType.PB_OPEN_THEME_2:
					enqueueStageBanner("banner_feature_title_content", "STMT_2", UIConst.Menu.StageBannerIconType.TYPE_OPEN_THEME_2, soundBanner);
					break;
				case SceneManager.PendingBannerType.PB_OPEN_THEME_3:
					enqueueStageBanner("banner_feature_title_content", "STMT_3", UIConst.Menu.StageBannerIconType.TYPE_OPEN_THEME_3, soundBanner);
					break;

				case SceneManager.PendingBannerType.PB_OPEN_DAILYDUNGEON:
					enqueueCommonBanner("banner_feature_title_content", "dungeon_title", UIConst.Menu.CommonBannerIconType.TYPE_OPEN_DAILYDUNGEON, soundBanner);
					break;
				case SceneManager.PendingBannerType.PB_OPEN_THEME_4:
					enqueueStageBanner("banner_feature_title_content", "STMT_4", UIConst.Menu.StageBannerIconType.TYPE_OPEN_THEME_4, soundBanner);
					break;

				default:
                    continue;
            }

			bannerCount++;
        }

		if (bannerCount < 3)
		{
			int latestAchvIndex = SceneManager.Instance.LastCompletedAchievements;
			if (latestAchvIndex >= 0 && latestAchvIndex < JDGameData.AchivRewardCount)
			{
				enqueueCommonBanner("banner_feature_title_achievement",
									"banner_feature_content_achievement_f",
									UIConst.Menu.CommonBannerIconType.TYPE_ACHIEVEMENT, soundBanner,
									(JDGameData.AchivRewardCount - latestAchvIndex).ToString());
			}
		}
		SceneManager.Instance.ClearLastCompletedAchievements();
	}

	void checkPendingNoti() {
		SceneManager.PendingNotiType type;

		var st = TorchStringTable.Instance;
		while (SceneManager.Instance.GetPendingNoti(out type))
		{
			switch (type)
			{
				case SceneManager.PendingNotiType.PB_NOTI_FARMING_AREA:
					if (JDGameData.GetSelCharStage(8, 1) == null ||
						JDGameData.GetSelCharStage(8, 1).grade == 0)
						break;

					uint lastNoti = (uint)CustomPlayerPrefs.GetInt("last_farming_noti_at");
					uint today = TimeUtil.DateToTimeStamp(DateTime.Now);
					if (today - lastNoti > 3600)
					{
						ScenarioDialogController.Instance.EnqueueScenario(st.GetString("NPC_helper"), st.GetString("info_lead_difficulty_hard1"), null, null);
						ScenarioDialogController.Instance.EnqueueScenario(st.GetString("NPC_helper"), st.GetString("info_lead_difficulty_hard2"), null, null);

						CustomPlayerPrefs.SetInt("last_farming_noti_at", (int)today);
						CustomPlayerPrefs.Flush();
					}
					break;

				case SceneManager.PendingNotiType.PB_NOTI_EVAL:
					if (CustomPlayerPrefs.GetBool("eval_done") == false)
					{
						_evalDialog.Show(evalDialogCallback);
					}
					break;

				default:
					break;
			}
		}
	}

	void evalDialogCallback(DialogBackground db)
	{
		string result = db.Result;
		_evalDialog.Hide();
		if (result.Equals(DialogBackground.RESULT_YES))
		{
			CustomPlayerPrefs.SetBool("eval_done", true);
			Application.OpenURL("http://crossevent.publisher.example/redirect/index.html?seq=414");
		}
	}

	void refreshChallengeDesc()
	{
		TableStageData.Record st = StageTable.Instance.GetStageContext(_selectedPoint.StageNo, _difficulty);
		var info = JDGameData.GetSelCharStage((uint)_selectedPoint.StageNo, (uint)_difficulty);
		bool isChallengeCleared = (info != null && info.challengeCleared);
		if (st != null && st.chalInfo != null && st.chalInfo.chalType != 0)
		{
			TorchStringTable rt = TorchStringTable.Instance;

			string chalDesc = CampaignManager.Instance.GetChallengeDesc(st, false);
            _sdStageChallengeTitle.gameObject.SetActive(true);
			_sdStageChallengeTitle.Text = rt.GetString("stage_info_challenge", true);
			_sdStageChallengeDesc.Text = (isChallengeCleared == true) ? string.Format(rt.GetString("stage_info_challenge_cleared_f"), chalDesc) : chalDesc;
			refreshChallengeAcquirableItemIcons(st.chalInfo);
		}
		else
		{
            _sdStageChallengeTitle.gameObject.SetActive(false);
            _sdStageChallengeRewardItem.Panel.SetActive(false);
			_sdStageChallengeTitle.Text = string.Empty;
			_sdStageChallengeDesc.Text = string.Empty;

		}
	}

	void refreshChallengeAcquirableItemIcons(TableStageData.ChallengeInfo chalInfo)
	{
		if(chalInfo == null || chalInfo.acquirableItems.Count < 1)
        {
			_sdStageChallengeRewardItem.Hide();
			return;
        }

		uint itemType = chalInfo.acquirableItems[0];
		if (TorchItemDef.ItemData.IsClassItem(itemType))
        {
			itemType = TorchItemDef.ItemData.ChangeItemClass(itemType, JDGameData.GetSelCharClassType());
        }

		TorchItemDef.ItemData itemData = JDItemTable.GetItemData(itemType);
		if (itemData == null)
		{
			_sdStageChallengeRewardItem.Hide();
			return;
        }

		_sdStageChallengeRewardItem.Show(itemData);

        // 아이템 성능 비교
		// 보상 아이템에 대한 성능
        uint thisEquipPubValueTemp = (uint)TorchItemDef.ItemData.GetDisplayValue(itemData.id, (uint)itemData.level, TorchItemDef.ItemCategory.None);
        if (thisEquipPubValueTemp == 0)
        {
            _sdStageChallengeRewardItemStatDiff.Text = string.Empty;
        }
		else
        {
			// 현재 장착된 아이템에 대한 성능
			ItemInfo otherItemInfo = JDGameData.GetSelCharEquipedItem(itemData.category);
			if (otherItemInfo != null)
            {
				TorchItemDef.ItemData otherItemData = JDItemTable.GetItemData(otherItemInfo.itemType);
				uint otherEquipPubValueTemp = (uint)(otherItemData.GetDisplayValue(otherItemInfo) + 0.5f);

				if (thisEquipPubValueTemp > otherEquipPubValueTemp)
				{
					_sdStageChallengeRewardItemStatDiff.Text = string.Format("[#00FF00]ⓤ" + "{0:0}" + "[#]", (thisEquipPubValueTemp - otherEquipPubValueTemp));
				}
				else if (thisEquipPubValueTemp == otherEquipPubValueTemp)
				{
					_sdStageChallengeRewardItemStatDiff.Text = string.Empty;
				}
				else
				{
					_sdStageChallengeRewardItemStatDiff.Text = string.Format("[#FF0000]ⓓ" + "{0:0}" + "[#]", (otherEquipPubValueTemp - thisEquipPubValueTemp));
				}
            }
			else
			{
                _sdStageChallengeRewardItemStatDiff.Text = string.Empty;
            }
        }
    }

	private void refreshAcquirableItemIcons(uint stageIndex)
	{
		TableStageData.Record st = StageTable.Instance.GetStageContextByStageIndex(stageIndex);
		if (st == null) return;
		refreshAcquirableItemIcons(st);
	}

	void refreshAcquirableItemIcons()
	{
		TableStageData.Record st = StageTable.Instance.GetStageContext(_selectedPoint.StageNo, _difficulty);
		if (st == null) return;
		refreshAcquirableItemIcons(st);
	}

	void refreshAcquirableItemIcons(TableStageData.Record stageContext)
	{
		if (stageContext == null) return;

		int i = 0;
		foreach (AquirablePanel panel in _sdAquirableItems)
        {
			if (i < stageContext.acquirableItems.Count)
            {
				panel.Panel.SetActive(true);

				uint itemType = stageContext.acquirableItems[i];
				if (TorchItemDef.ItemData.IsClassItem(itemType))
				{
					itemType = TorchItemDef.ItemData.ChangeItemClass(itemType, JDGameData.GetSelCharClassType());
				}

				TorchItemDef.ItemData itemData = JDItemTable.GetItemData(itemType);
				if (itemData == null)
				{
					panel.Hide();
					continue;
				}

				panel.Show(itemData);
			}
			else
			{
				panel.Hide();
				continue;
			}
			i++;
		}
	}

	public void RefreshBunttonValue()
	{
		_startDB._buttons[2].ValueText.Text = "1/" + JDGameData.PassTicket;
		_startDB._buttons[3].ValueText.Text = "5/" + JDGameData.PassTicket;

		// added 2014-10-10
		int itemCount = JDGameData.GetItemCount(BaseItem.EXP_BOOST_TYPE);
		_sdExpBoosterContent.SetActive(true);
		_sdItemExpCount.Text = itemCount.ToString();
		UIUtility.SetTextWithIconOnLeft(_sdItemBuyExpGem, PriceTable.ExpBooster_Gem);
		_sdItemUseExpButton.gameObject.SetActive(itemCount > 0);
	}

	void refreshDifficultyButtons()
    {
		StageTable st = StageTable.Instance;
		
		setDifficultyButton(_sdDifficultyNormal, null, true, (_difficulty == StageTable.Difficulty.Normal), "stage_difficulty_normal", st.GetStageContext(_selectedPoint.StageNo, StageTable.Difficulty.Normal));
		setDifficultyButton(_sdDifficultyHard, _sdDifficultyHardLocked, false, (_difficulty == StageTable.Difficulty.Hard), "stage_difficulty_hard", st.GetStageContext(_selectedPoint.StageNo, StageTable.Difficulty.Hard));
		setDifficultyButton(_sdDifficultyVeryHard, _sdDifficultyVeryHardLocked, false, (_difficulty == StageTable.Difficulty.VeryHard), "stage_difficulty_veryhard", st.GetStageContext(_selectedPoint.StageNo, StageTable.Difficulty.VeryHard));
	}

	void setDifficultyButton(TileButtonHandler button, GameObject lockIcon, bool forceOpen, bool selected, string key, TableStageData.Record stageInfo)
	{
		bool opened = true;
		if (stageInfo == null)
		{
			button.gameObject.SetActive(false);
			return;
		}
		button.gameObject.SetActive(true);

		if (!forceOpen && stageInfo.prevStageIndex > 0 && !_clearedStageIndex.Contains(stageInfo.prevStageIndex))
		{
			opened = false;
		}

		if (opened)
		{
			string text = TorchStringTable.Instance.GetString(key, true);
			if (stageInfo != null)
			{
				int lvDiff = (int)stageInfo.recommendLevel - (int)JDGameData.Level;
				text += string.Format(" (Lv. {0})", stageInfo.recommendLevel);
				if (lvDiff >= 3)                
				{
					button.SetStateInfo(_hardDifficultyButtonStates);
				}
				else if (lvDiff >= 0)
				{
					button.SetStateInfo(_normalDifficultyButtonStates);
				}
				else if (lvDiff >= -5)
				{
					button.SetStateInfo(_easyDifficultyButtonStates);
				}
				else
				{
					button.SetStateInfo(_easierDifficultyButtonStates);
				}
			}
			else
			{
				button.SetStateInfo(_normalDifficultyButtonStates);
			}

			if (lockIcon != null)
				lockIcon.SetActive(false);

			button.Text = text;
			UIUtility.SetButtonEnabled(button, !selected);
		}
		else
		{
			if (lockIcon != null)
				lockIcon.SetActive(true);

			button.SetStateInfo(_disabledDifficultyButtonStates);
			button.Text = TorchStringTable.Instance.GetString(key, true);
			UIUtility.SetButtonEnabled(button, true);
		}
	}

	void refreshPotionButtons()
	{
		int potionHP = 0, potionMP = 0;
		foreach (ItemInfo item in JDGameData.GetSelectedCharData().items)
		{
			switch (item.itemType)
			{
				case 1700000: potionHP = Mathf.Min((int)(uint)item.stackCount, 3); break;
				case 1800000: potionMP = Mathf.Min((int)(uint)item.stackCount, 3); break;
			}
		}

		UIUtility.SetButtonEnabled(_sdItemBuyHPButton, potionHP < 3);
		_sdItemBuyHPValue.Text = string.Format("{0}/{1}", potionHP, 3);
		UIUtility.SetTextWithIconOnLeft(_sdItemBuyHPGold, PriceTable.HPPotion_Gold);
        UIUtility.SetButtonEnabled(_sdItemBuyMPButton, potionMP < 3);
        _sdItemBuyMPValue.Text = string.Format("{0}/{1}", potionMP, 3);
		UIUtility.SetTextWithIconOnLeft(_sdItemBuyMPGold, PriceTable.MPPotion_Gold);
      
        if (JDConfig.Instance.IsCrack())
        {
            _sdExpBoosterContent.SetActive(false);
            return;
        }
        if (JDConfig.GameVersion.CompareTo("1.1.1") <= 0)
        {
            System.String lang = AccountManager.Instance.ServerId;
            if (lang.Equals("zh") || lang.Equals("jp"))
            {
                _sdExpBoosterContent.SetActive(false);
                return;
            }
        }
        int itemCount = JDGameData.GetItemCount(BaseItem.EXP_BOOST_TYPE);
        _sdExpBoosterContent.SetActive(true);
        _sdItemExpCount.Text = itemCount.ToString();
        UIUtility.SetTextWithIconOnLeft(_sdItemBuyExpGem, PriceTable.ExpBooster_Gem);
        _sdItemUseExpButton.gameObject.SetActive(itemCount > 0);

        int itemCount2 = JDGameData.GetItemCount(BaseItem.SPEED_BOOST_TYPE);
        _sdItemSpeedCount.Text = itemCount2.ToString();
        UIUtility.SetTextWithIconOnLeft(_sdItemBuySpeedGem, PriceTable.SpdBooster_Gem);
        _sdItemUseSpeedButton.gameObject.SetActive(itemCount2 > 0);
    }

 	void refreshInvitePanel()
    {
		Network.PlayerContext friend = getFriendContext();
		if (friend != null)
		{
			_sdInviteGuildText.Text = string.Empty;
            _sdInviteGuildText.gameObject.SetActive(true);
			_sdInviteLevelText.Text = string.Format(TorchStringTable.Instance.GetString("level_f"), friend.player.simpleInfo.level);
            _sdInviteLevelText.gameObject.SetActive(true);
			_sdInviteNameText.Text = friend.player.simpleInfo.name;
			_sdInviteNameText.gameObject.SetActive(true);

			_sdInviteButton.gameObject.SetActive(false);
			_sdInviteRandomButton.gameObject.SetActive(false);
			Transform pc = ObjectManager.Instance.FindObject(friend.player.instanceInfo.objectId);
			if (null != pc)
			{
				SceneManager.PlaceSimulatedPCForUI(_sdInviteModelPlaceholder, pc);
			}
		}
		else
        {
			TorchStringTable st = TorchStringTable.Instance;
            _sdLeftButton.Text = st.GetString("stage_friend");
            _sdInviteGuildText.Text = string.Empty;
            _sdInviteGuildText.gameObject.SetActive(false);
            _sdInviteLevelText.Text = string.Empty;
            _sdInviteLevelText.gameObject.SetActive(false);
            _sdInviteNameText.Text = string.Empty;
            _sdInviteNameText.gameObject.SetActive(false);

            _sdInviteButton.gameObject.SetActive(true);
			_sdInviteRandomButton.gameObject.SetActive(true);
		}
    }

	public static int getEnergyCost(obritia.Common.SectionType sectionType)
	{
		switch (sectionType)
		{
			case obritia.Common.SectionType.Crack: return PriceTable.CampaignCrack_Energy;
			case obritia.Common.SectionType.Normal: return PriceTable.CampaignNormal_Energy;
			case obritia.Common.SectionType.Hard: return PriceTable.CampaignHard_Energy;
			default: return PriceTable.CampaignVeryHard_Energy;
		}
	}

	void showStartDialog()
    {
        if (_startDB != null)
            return;

		StopCoroutine("processCrackRemainTimeDisplay");
        if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
        {
            ErrorDialog.ShowInvenFull();
            return;
        }
        TorchStringTable st = TorchStringTable.Instance;
        _selectPoint.Stop();
        _sdTitle.Text = string.Format(st.GetString(string.Format("STT_{0}_f", _currPage + 1), true), _selectedPoint.Index);
        _sdCrackTipRoot.gameObject.SetActive(false);
        _sdLeftButton.Text = st.GetString("stage_difficulty");

        _sdStageObjectivePanel_C.SetActive(false);
        
		string key = string.Format("STD_{0}_{1}", _currPage + 1, _selectedPoint.Index);
		if (st.ContainsKey(key))
		{
			_sdStageDesc.Text = st.GetString(key);
		}
		else
		{
			_sdStageDesc.Text = string.Empty;
		}

		_sdStageDesc.SetColor(_sdStageDescDefaultColor);
		
		if (_selectedPoint.PreviewNo == 0) {
			_sdStagePreview.gameObject.SetActive(false);
		} else {
			_sdStagePreview.gameObject.SetActive(true);
			_sdStagePreview.TileIndex = _selectedPoint.PreviewNo - 1;
		}

		StageTable stageTable = StageTable.Instance;

		while (true)
		{
			TableStageData.Record sr = stageTable.GetStageContext(_selectedPoint.StageNo, StageTable.Difficulty.VeryHard);
			if (sr != null && _clearedStageIndex.Contains(sr.prevStageIndex))
			{
				_difficulty = StageTable.Difficulty.VeryHard;
				break;
			}
			sr = stageTable.GetStageContext(_selectedPoint.StageNo, StageTable.Difficulty.Hard);
			if (sr != null && _clearedStageIndex.Contains(sr.prevStageIndex))
			{
				_difficulty = StageTable.Difficulty.Hard;
				break;
			}

			_difficulty = StageTable.Difficulty.Normal;
			break;
		}

		refreshChallengeDesc();
		refreshAcquirableItemIcons();
		refreshDifficultyButtons();
		refreshPotionButtons();

		// 지난번 사용 여부 설정
		bool lastUsedExpBooster = CustomPlayerPrefs.GetBool(STAGE_SINGLE_USED_EXP_BOOSTER, false);
		bool lastUsedSpeedBooster = CustomPlayerPrefs.GetBool(STAGE_SINGLE_USED_SPEED_BOOSTER, false);
		
		bool expBoosterAvailable = JDGameData.GetItemCount(BaseItem.EXP_BOOST_TYPE) > 0;
		bool speedBoosterAvailable = JDGameData.GetItemCount(BaseItem.SPEED_BOOST_TYPE) > 0;
		
		_sdItemUseExpCheck.TileIndex = (lastUsedExpBooster && expBoosterAvailable) ? 1 : 0;
		_sdItemUseSpeedCheck.TileIndex = (lastUsedSpeedBooster && speedBoosterAvailable) ? 1 : 0;

		_sdDifficultyPanel.SetActive(true);
        _sdInvitePanel.SetActive(false);
        UIUtility.SetButtonEnabled(_sdLeftButton, true);

        _startDB = DialogBackground.CreateClassicDialogBackground();
        _startDB._TitleText.Text = string.Empty;
        _startDB._ContentText.Text = string.Empty;
        _startDB._ContentRoot = _startDialogContent;
        _startDB._ContentWidth = 888.0f;
        _startDB._ContentHeight = 504.0f;
        _startDB._ButtonInfos = new DialogBackground.ButtonInfo[]{
            new DialogBackground.ButtonInfo(st.GetString("close"), DialogBackground.RESULT_BACK, true, 0.0f),
            new DialogBackground.ButtonInfo(st.GetString("game_start"), DialogBackground.RESULT_YES, true, 0.0f, DialogBackground.InfoIconType.TYPE_ENERGY, getEnergyCost((obritia.Common.SectionType)_difficulty).ToString()),
            new DialogBackground.ButtonInfo(st.GetString("use_pass_ticket"), USE_PASS_TICKET, true, 0.0f, DialogBackground.InfoIconType.TYPE_PASSTICKET, "1/" + JDGameData.PassTicket),
			new DialogBackground.ButtonInfo(st.GetString("use_pass_ticket_five"), USE_PASS_TICKET_FIVE, true, 0.0f, DialogBackground.InfoIconType.TYPE_PASSTICKET, "5/" + JDGameData.PassTicket),
                                                                        };
        _startDB._Callback = (db) =>
        {
			string result = db.Result;
			if (result.Equals(DialogBackground.RESULT_BACK))
			{
				DialogBackground.DEFAULT_CALLBACK(db);
				_startDB = null;
			}
			else if (result.Equals(DialogBackground.RESULT_YES))
			{
				StartSingleStage(db, lastUsedExpBooster, lastUsedSpeedBooster);
			}
			else if (result.Equals(USE_PASS_TICKET) || result.Equals(USE_PASS_TICKET_FIVE))
			{
				int nPassCountTemp = result.Equals(USE_PASS_TICKET) ? 1 : 5;

				if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
				{
					ErrorDialog.ShowInvenFull();
					return;
				}

				if (JDGameData.PassTicket < nPassCountTemp)
				{
					TopMenuController.ShowLowPassTicketDialog();
					return;
				}

				if (SceneManager.Instance.IsInTransaction || _selectedPoint == null)
					return;

				int energysCost = getEnergyCost((obritia.Common.SectionType)_difficulty) * nPassCountTemp;
				if (energysCost > JDGameData.Energy)
				{
					DialogBackground.DEFAULT_CALLBACK(db);
					_startDB = null;
					ErrorDialog.ShowNotEnoughEnergy();
					return;
				}

				for (TorchItemDef.ItemCategory eItemCategory = TorchItemDef.ItemCategory.Weapon; eItemCategory <= TorchItemDef.ItemCategory.PassTicket; ++eItemCategory)
				{
					var item = JDGameData.GetSelCharEquipedItem(eItemCategory);
					if (item != null && item.durability == 0)
					{
						DialogBackground.DEFAULT_CALLBACK(db);
						_startDB = null;
						ErrorDialog.ShowNeedRepairItem();
						return;
					}
				}

                bool useExpBooster = _sdItemUseExpCheck.TileIndex == 1 && JDGameData.GetItemCount(BaseItem.EXP_BOOST_TYPE) > 0;
                bool useSpeedBooster = _sdItemUseSpeedCheck.TileIndex == 1 && JDGameData.GetItemCount(BaseItem.SPEED_BOOST_TYPE) > 0;

				TableStageData.Record stageContext = StageTable.Instance.GetStageContext(_selectedPoint.StageNo, _difficulty);
				if (stageContext == null)
				{
					DialogBackground.DEFAULT_CALLBACK(db);
					_startDB = null;
					return;
				}

				if (!_clearedStageIndex.Contains(stageContext.stageIndex))
				{
					int stgNo;
                    int nSubStgNo = 0;
					if (!CampaignManager.GetStageConst(stageContext.stageIndex, stageContext.stageNo, out stgNo, out nSubStgNo))
					{
						return;
					}

					string difficultyKey;
					switch ((StageTable.Difficulty)stageContext.section)
					{
						case StageTable.Difficulty.Hard: difficultyKey = "stage_difficulty_hard"; break;
						case StageTable.Difficulty.VeryHard: difficultyKey = "stage_difficulty_veryhard"; break;
						default: difficultyKey = "stage_difficulty_normal"; break;
					}

					DialogBackground.ShowOKDialog("notice", "stage_need_clear_f",
							new object[]
						{
							string.Format(st.GetString(string.Format("STT_{0}_f", stgNo), true), nSubStgNo),
							st.GetString(difficultyKey, true)
						});
					return;
				}

				StartCoroutine(processTicket(stageContext.stageIndex, (uint)nPassCountTemp, useExpBooster, lastUsedExpBooster));
			}
            else
            {
				_selectPoint.Play();
			}
        };

		_startDB.Apply();
		_startDB.Show(false);
    }

	delegate System.Collections.IEnumerator RetryProcess();

	static public bool CheckEnterSingleStageDisable(DialogBackground db, StageTable.Difficulty difficulty, delay_func energy_charge_callback = null)
    {		
        if (getEnergyCost((obritia.Common.SectionType)difficulty) > JDGameData.Energy)
        {
            if (db != null)
				DialogBackground.DEFAULT_CALLBACK(db);
            ErrorDialog.ShowNotEnoughEnergy(energy_charge_callback);
            return true;
        }

        for (TorchItemDef.ItemCategory category = TorchItemDef.ItemCategory.Weapon; category <= TorchItemDef.ItemCategory.PassTicket; ++category)
        {
            var item = JDGameData.GetSelCharEquipedItem(category);
            if (item != null && item.durability == 0)
            {
                if (db != null)
					DialogBackground.DEFAULT_CALLBACK(db);
                ErrorDialog.ShowNeedRepairItem();
                return true;
            }
        }

        if (JDGameData.CurInvenSize >= JDGameData.MaxInvenSize)
        {
            ErrorDialog.ShowInvenFull();
            return true;
        }

        return false;
    }

	public void StartSingleStage(DialogBackground db, bool lastUsedExpBooster, bool lastUsedSpeedBooster)
	{
		DialogBackground.DEFAULT_CALLBACK(db);
		_startDB = null;

		if (SceneManager.Instance.IsInTransaction || _selectedPoint == null) {
			return;
		}

        if (CheckEnterSingleStageDisable(db, _difficulty))
		{
			_startDB = null;
			return;
		}

		TableStageData.Record stageContext = StageTable.Instance.GetStageContext(_selectedPoint.StageNo, _difficulty);
		if (stageContext == null)
		{
			DialogBackground.DEFAULT_CALLBACK(db);
			_startDB = null;
			return;
		}

		bool useExpBooster = _sdItemUseExpCheck.TileIndex == 1 && JDGameData.GetItemCount(BaseItem.EXP_BOOST_TYPE) > 0;
        bool useSpeedBooster = _sdItemUseSpeedCheck.TileIndex == 1 && JDGameData.GetItemCount(BaseItem.SPEED_BOOST_TYPE) > 0;

        goToStage(stageContext.stageIndex, (uint)_selectedPoint.StageNo, useExpBooster, lastUsedExpBooster, useSpeedBooster, lastUsedSpeedBooster, _difficulty);
    }

	void showRetryPopup(RetryProcess retryFunc)
    {
        DialogBackground db = DialogBackground.CreateClassicDialogBackground();
        db._TitleText.Text = TorchStringTable.Instance.GetString("error");
        db._ContentText.Text = TorchStringTable.Instance.GetString("sync_data_error");
        db._ButtonInfos = new DialogBackground.ButtonInfo[]{
            new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("retry"), string.Empty),
        };
        db._Callback = (t) =>
        {
			DialogBackground.DEFAULT_CALLBACK(db);
            StartCoroutine(retryFunc());
        };
		db.Apply();
        db.Show(false);
    }

	private IEnumerator processTicket(uint i_nStageIndex, uint i_nPassCount, bool i_bBooster, bool i_bLastUseBooster)
	{
        if( i_bBooster != i_bLastUseBooster ) {
            CustomPlayerPrefs.SetBool(STAGE_SINGLE_USED_EXP_BOOSTER, i_bBooster);
        }

		RetryProcess retryFunc = () => processTicket(i_nStageIndex, i_nPassCount, i_bBooster, i_bLastUseBooster);
		RPCContext rpc = new RPCContext();

		TorchSpinner.Instance.ShowSpinner(true);

		yield return StartCoroutine(Network.Instance.RPC_EndStageByPassTicketReq(rpc, (uint)1, i_nStageIndex, i_nPassCount, i_bBooster));

		TorchSpinner.Instance.ShowSpinner(false);

		EndStageByPassTicketAns ans = null;
		switch (rpc._errorCode)
        {
			case RPCContext.RPCError.OK:
				ans = Network.Instance.Deserialize<EndStageByPassTicketAns>(rpc._ans);
				if (ans.errorCode != ErrorCode.ERR_None)
				{
					ErrorDialog.ShowCommonError(ans.errorCode);
					yield break;
				}
				break;
			case RPCContext.RPCError.SOCKET_ERROR:
				showRetryPopup(retryFunc);
				yield break;
			case RPCContext.RPCError.TIMEOUT:
				showRetryPopup(retryFunc);
				yield break;
			default:
				break;
		}

		List<GamePassTicketResultDialogController.RewardInfo> liReward = new List<GamePassTicketResultDialogController.RewardInfo>();
		uint unGainExp = 0, curLevel = 0, unStartExp = JDGameData.Exp;
		foreach (SkillInfo skillInfo in ans.autoLearnSkills)
		{
			JDGameData.SetSelCharSkill(skillInfo);
		}
		foreach(var cContext in ans.endStageContexts)
        {
			GamePassTicketResultDialogController.RewardInfo cReward = new GamePassTicketResultDialogController.RewardInfo();
			cReward.nGold = 0;

			unGainExp = (cContext.curExp - unStartExp) > unGainExp ? (cContext.curExp - unStartExp) : unGainExp;
			curLevel = curLevel < cContext.curLevel ? cContext.curLevel : curLevel;

			foreach (ItemInfo itemInfo in cContext.lootItems)
			{
				if (itemInfo.itemType == 900005)
				{
					JDGameData.Gold += itemInfo.stackCount;
					cReward.nGold += itemInfo.stackCount;
				}
				else
				{
					JDGameData.AddSelCharItem(itemInfo, true);
					cReward.liLootedItems.Add(itemInfo);
				}
			}

			liReward.Add(cReward);
		}

		if (ans.updatedItems != null)
		{
			foreach (ItemInfo item in ans.updatedItems)
			{
				JDGameData.UpdateSelCharItem(item);
			}
		}

		GamePassTicketResultDialogController.ShowTicketResult(liReward, ans.avatarItems, unStartExp, unGainExp, i_bBooster, this);
		TopMenuController.UpdateStat();
	}

    public static void goToStageRetry()
    {
		goToStage(last_stageIndex, last_stageNo, last_useExpBooster, last_lastExpBooster, last_useSpeedBooster, last_lastSpeedBooster, _last_difficulty);
    }

	public static void goToStage(uint stageIndex, uint stageNo, bool useExpBooster, bool lastExpBooster, bool useSpeedBooster, bool lastSpeedBooster, StageTable.Difficulty difficulty)
    {
        if (JDGameData.GetItemCount(BaseItem.EXP_BOOST_TYPE) <= 0)
        {
            useExpBooster = false;
        }
        if (JDGameData.GetItemCount(BaseItem.SPEED_BOOST_TYPE) <= 0)
        {
            useSpeedBooster = false;
        }
        _last_difficulty = difficulty;
        last_stageIndex = stageIndex;
        last_stageNo = stageNo;
        last_useExpBooster = useExpBooster;
        last_lastExpBooster = lastExpBooster;
        last_useSpeedBooster = useSpeedBooster;
        last_lastSpeedBooster = lastSpeedBooster;
		
		EnterRoomReq.StageContext ctx = null;
        if (useExpBooster || useSpeedBooster)
        {
            ctx = new EnterRoomReq.StageContext();
            ctx.useExpBoosterGem = useExpBooster;
            ctx.useSpdBoosterGem = useSpeedBooster;
        }
        
        if (useExpBooster != lastExpBooster)
        {
			CustomPlayerPrefs.SetBool(STAGE_SINGLE_USED_EXP_BOOSTER, useExpBooster);
        }
        if (useSpeedBooster != lastSpeedBooster)
        {
			CustomPlayerPrefs.SetBool(STAGE_SINGLE_USED_SPEED_BOOSTER, useSpeedBooster);
        }
		CustomPlayerPrefs.Flush();

		SceneManager.Instance.StartCoroutine(SceneManager.Instance.GoToStage(stageIndex, stageNo, ctx));
    }

	CrackPointInfo findCrackPointInfoByLevelIndex(uint levelIndex)
	{
		foreach (StageInfo stage in _stages)
		{
			foreach (CrackPointInfo info in stage.CrackPoints)
			{
				if (info.StageIndex == levelIndex)
				{
					return info;
				}
			}
		}
		return null;
	}

#region Crack - IRoomHandler
	Network.PlayerContext getFriendContext()
    {
		foreach(Network.PlayerContext pc in Network.Instance._roomContext.players_)
		{
			if (pc.player.instanceInfo.objectId != Network.Instance._roomContext.hostObjectId_)
			{
				return pc;
			}
		}
		return null;
	}

	void showStartCrackDialog(uint levelIndex, bool isHost)
	{
		if (_startDB != null)
        {
			_startDB.Hide();
        }

		TorchStringTable st = TorchStringTable.Instance;
		_selectPoint.Stop();

		CrackPointInfo info = findCrackPointInfoByLevelIndex(levelIndex);
		if (info == null)
            return;

		string sTitle = string.Format(st.GetString(string.Format("STD_CRACK_{0}", info.StageIndex), true), SceneManager.Instance.CrackLevel);
		_sdTitle.Text = sTitle;

		_sdCrackTipRoot.gameObject.SetActive(true);
		_sdCrackTipDesc.Text = st.GetString("stage_difficulty_tip");

		_sdLeftButton.Text = st.GetString("stage_friend");
		
		_sdStageObjectivePanel_C.SetActive(true);
		_sdStageObjectiveTitle_C.Text = st.GetString("stage_info_objective");
		_sdStageObjectiveDesc_C.Text = st.GetString("stage_info_objective_break");
		
		StopCoroutine("processCrackRemainTimeDisplay");
		StartCoroutine("processCrackRemainTimeDisplay", SceneManager.Instance.CrackEndTime);

		if ( info.PreviewNo == 0 )
		{
            _sdStagePreview.gameObject.SetActive(false);
		} else {
            _sdStagePreview.gameObject.SetActive( true );
		    _sdStagePreview.TileIndex = info.PreviewNo - 1;
		}

		refreshAcquirableItemIcons(levelIndex);
		refreshInvitePanel();
		refreshPotionButtons();

        _sdDifficultyPanel.SetActive(false);
		UIUtility.SetButtonEnabled(_sdLeftButton, false);
		_sdInvitePanel.SetActive(true);
		_sdInviteButton.Text = st.GetString("boss_invite");
		_sdInviteRandomButton.Text = st.GetString("boss_invite_random");

		_startDB = DialogBackground.CreateClassicDialogBackground();

        _startDB._TitleText.Text = string.Empty;
        _startDB._ContentText.Text = string.Empty;
        _startDB._ContentRoot = _startDialogContent;
        _startDB._ContentWidth = 888.0f;
        _startDB._ContentHeight = 504.0f;
		_startDB._ContentMinDepth = 450;
        _startDB._ButtonInfos = new DialogBackground.ButtonInfo[]{
            new DialogBackground.ButtonInfo(st.GetString("close"), DialogBackground.RESULT_BACK, true, 0.0f),
            new DialogBackground.ButtonInfo(st.GetString("game_start"), DialogBackground.RESULT_YES, isHost, 0.0f, DialogBackground.InfoIconType.TYPE_ENERGY, getEnergyCost(SectionType.Crack).ToString()),
                                                                     };
		_startDB._Callback = (db) =>
		{
			StopCoroutine("processCrackRemainTimeDisplay");

			DialogBackground.DEFAULT_CALLBACK(db);
			_startDB = null;

			string result = db.Result;
			if (result.Equals(DialogBackground.RESULT_YES))
			{
				if (_inTransaction)
					return;

				int energysCost = getEnergyCost(SectionType.Crack);
				if (energysCost > JDGameData.Energy)
				{
					ErrorDialog.ShowNotEnoughEnergy();
				}
				else
				{
					StartCoroutine(processStartCrackRoom());
				}
			}
			else
			{
				StartCoroutine(processLeaveCrackRoom());
			}
		};

		_startDB.Apply();
		_startDB.Show(false);

		if (!isHost)
        {
			SceneManager.PlaceLocalPCForUI(_sdInviteModelPlaceholder);
        }
	}

	IEnumerator processCrackRemainTimeDisplay(uint endTime)
    {
		TorchStringTable st = TorchStringTable.Instance;
		while (true)
        {
			var t = TimeUtil.ToDateTimeUtc(endTime) - TimeUtil.serverDateTime;
			if (t < TimeSpan.Zero)
			{
				_sdStageDesc.Text = st.GetString("E_TIME_OVER");
				_sdStageDesc.SetColor(new Color(231f/255f, 37f/255f, 47f/255f));
				break;
			}
		
			_sdStageDesc.Text = string.Format("{0}: {1:D2}:{2:D2}:{3:D2}", st.GetString("remain_time"), t.Days * 24 + t.Hours, t.Minutes, t.Seconds);
			_sdStageDesc.SetColor(new Color(154f/255f, 94f/255f, 204f/255f));
			yield return new WaitForSeconds(1);
		}
    }

	IEnumerator processCheckCrackClose()
	{
		while (true)
		{		 
			foreach(StageInfo stage in _stages)
			{
				foreach(CrackPointInfo crackPoint in stage.CrackPoints)
				{
					if (crackPoint.EndTime - TimeUtil.serverDateTime < TimeSpan.Zero)
					{			
						crackPoint.CrackButton.gameObject.SetActive(false);
					}
				}
			}
		 
		yield return new WaitForSeconds(1);

		}
	}

	void onLeftTitleButton()
    {
    }

	void onInviteBreakButton()
	{
		InviteDialogController.ShowInvite(1, false);
	}

	void onInviteBreakRandomButton()
    {
        StartCoroutine(processInviteRandom());
    }

	IEnumerator processInviteRandom()
	{
		if (_inTransaction)
			yield break;

		_inTransaction = true;

		RPCContext rpc = new RPCContext();

		TorchSpinner.Instance.ShowSpinner(true);

		yield return StartCoroutine(CommClient.Instance.RPC_InviteRandomCharReq(rpc));

		TorchSpinner.Instance.ShowSpinner(false);

		_inTransaction = false;

		switch (rpc._errorCode)
        {
			case RPCContext.RPCError.OK:
				if (rpc._userErrorCode != 0)
				{
					ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
					yield break;
				}
				break;
			default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode))
					yield break;
				break;
		}

		var ans = Network.Instance.Deserialize<InviteCharAns>(rpc._ans);
		if (ans.errorCode != obritia.Common.ErrorCode.ERR_None)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		GameInviteDialogController.ShowSendInvite(ans.guestInfo, Network.Instance._roomContext.roomNo_, obritia.Game.MatchType.Crack2, Network.Instance._roomContext.energyCost_, JDConfig.Instance._levelIndex, SceneManager.Instance.CrackLevel);
	}

	void onItemTitleButton()
    {

    }

	void refreshStartButton()
    {
		if (_startDB == null)
        {
			return;
        }

        _startDB._ButtonInfos[1].InfoText = getEnergyCost((obritia.Common.SectionType)_difficulty).ToString();
		_startDB.Apply();
	}

	void onDifficultyNormalButton()
    {
		if (_selectedPoint == null)
		{
			return;
		}

		_difficulty = StageTable.Difficulty.Normal;
		refreshDifficultyButtons();
		refreshChallengeDesc();
		refreshAcquirableItemIcons();
		refreshStartButton();
		RefreshBunttonValue();
	}

	bool checkPrevStageCleared(StageTable.Difficulty difficulty)
	{
		var info = JDGameData.GetSelCharStage((uint)_selectedPoint.StageNo, (uint)difficulty);
		if (info == null || info.grade == 0)
		{
			TableStageData.Record nextStage = StageTable.Instance.GetStageContext(_selectedPoint.StageNo, difficulty);
			if (nextStage == null)
				return false;

			if (nextStage.prevStageIndex > 0 && !(_clearedStageIndex.Contains(nextStage.prevStageIndex)))
            {
				nextStage = StageTable.Instance.GetStageContextByStageIndex(nextStage.prevStageIndex);
				int stgNo, subStgNo;
                if (!CampaignManager.GetStageConst(nextStage.stageIndex, nextStage.stageNo, out stgNo, out subStgNo))
                {
					return false;
                }

				TorchStringTable st = TorchStringTable.Instance;
				string difficultyKey;
				switch ((StageTable.Difficulty)nextStage.section)
				{
					case StageTable.Difficulty.Hard: difficultyKey = "stage_difficulty_hard"; break;
					case StageTable.Difficulty.VeryHard: difficultyKey = "stage_difficulty_veryhard"; break;
					default: difficultyKey = "stage_difficulty_normal"; break;
				}

				DialogBackground.ShowOKDialog("notice", "stage_need_clear_f", new object[] { string.Format(st.GetString(string.Format("STT_{0}_f", stgNo), true), subStgNo), st.GetString(difficultyKey, true) });
				return false;
            }
		}

		return true;
	}

	void onDifficultyHardButton()
    {
		if (_selectedPoint == null)
		{
			return;
		}

		if (checkPrevStageCleared(StageTable.Difficulty.Hard))
		{
			_difficulty = StageTable.Difficulty.Hard;
			refreshDifficultyButtons();
			refreshChallengeDesc();
			refreshAcquirableItemIcons();
			refreshStartButton();
			RefreshBunttonValue();
		}
	}

	void onDifficultyVeryHardButton()
    {
		if (_selectedPoint == null)
		{
			return;
		}

		if (checkPrevStageCleared(StageTable.Difficulty.VeryHard))
		{
			_difficulty = StageTable.Difficulty.VeryHard;
			refreshDifficultyButtons();
			refreshChallengeDesc();
			refreshAcquirableItemIcons();
			refreshStartButton();
			RefreshBunttonValue();
		}
	}

	void showRewardDialog(AquirablePanel ap)
	{
		TorchItemDef.ItemData itemData = ap.ItemData;
		if (itemData != null)
		{
			ItemRewardDialogController.ShowItemReward(itemData);
		}
	}

	void onChallengeReward()
	{
		showRewardDialog(_sdStageChallengeRewardItem);
	}

	void onClearReward0()
	{
		showRewardDialog(_sdAquirableItems[0]);
	}

	void onClearReward1()
	{
		showRewardDialog(_sdAquirableItems[1]);
	}

	void onClearReward2()
	{
		showRewardDialog(_sdAquirableItems[2]);
	}

	void onBuyHPButton()
    {
        if (_inTransaction)
            return;

		// if number of available potion reaches max, show error
		ItemInfo item = JDGameData.GetSelCharItem(BaseItem.HP_POTION_TYPE);
		if (item != null && item.stackCount >= 3)
		{
			ErrorDialog.ShowCommonError(ErrorCode.ERR_Item_Already_Full);
			return;
		}

		if (JDGameData.Gold < PriceTable.HPPotion_Gold)
		{
			ErrorDialog.ShowNotEnoughGold();
			return;
		}

		StartCoroutine(processBuyItem(BaseItem.HP_POTION_TYPE));
	}

	void onBuyMPButton()
    {
		if (_inTransaction)
			return;

		// if number of available potion reaches max, show error
		ItemInfo item = JDGameData.GetSelCharItem(BaseItem.MP_POTION_TYPE);
		if (item != null && item.stackCount >= 3)
		{
			ErrorDialog.ShowCommonError(ErrorCode.ERR_Item_Already_Full);
			return;
		}

		if (JDGameData.Gold < PriceTable.MPPotion_Gold)
		{
			ErrorDialog.ShowNotEnoughGold();
			return;
		}

        StartCoroutine(processBuyItem(BaseItem.MP_POTION_TYPE));
	}

	void onBuyExpButton()
    {
		if (_inTransaction)
			return;

        DialogBackground db = DialogBackground.CreateClassicDialogBackground();
        
		TorchStringTable st = TorchStringTable.Instance;
        db._TitleText.Text = st.GetString("notice");
        db._ContentText.Text = string.Format( st.GetString("stage_item_buy"), PriceTable.ExpBooster_Gem, st.GetString("EXPBooster_S") );
        db._ButtonInfos = new DialogBackground.ButtonInfo[] {
#if UNITY_WIN
		new DialogBackground.ButtonInfo( st.GetString("close"), DialogBackground.RESULT_BACK, true ),
        new DialogBackground.ButtonInfo( st.GetString("buy"), DialogBackground.RESULT_YES, true, 0.0f, DialogBackground.InfoIconType.TYPE_GEM, PriceTable.ExpBooster_Gem.ToString() ),                                                                
#else
        new DialogBackground.ButtonInfo( st.GetString("del_item"), DialogBackground.RESULT_NO, false ),
        new DialogBackground.ButtonInfo( st.GetString("use_item"), DialogBackground.RESULT_YES, true ),
#endif	
        };
        db._Callback = (sdb) =>
        {
            string result = sdb.Result;
            DialogBackground.DEFAULT_CALLBACK(sdb);
            if (result.Equals(DialogBackground.RESULT_YES))
            {
#if UNITY_WIN
                if (JDGameData.Gem < PriceTable.ExpBooster_Gem)
                {
                    ErrorDialog.ShowNotEnoughGem();
                    return;
                }                
                StartCoroutine(processBuyItem(BaseItem.EXP_BOOST_TYPE));	  
#endif	
            }
        };
        db.Apply();
        db.Show(false);
    }

	// added 2014-10-10
	void onCheckExpButton()
    {
		if(_sdItemUseExpCheck.TileIndex == 0) {
			if(JDGameData.GetItemCount(BaseItem.EXP_BOOST_TYPE) > 0) {
				_sdItemUseExpCheck.TileIndex = 1;
			}
		} else {
			_sdItemUseExpCheck.TileIndex = 0;
		}
    }

	void onBuySpeedButton()
    {
		if (_inTransaction)
			return;

        DialogBackground db = DialogBackground.CreateClassicDialogBackground();
        
		TorchStringTable st = TorchStringTable.Instance;
        db._TitleText.Text = st.GetString("notice");
        db._ContentText.Text = string.Format( st.GetString("stage_item_buy"), PriceTable.SpdBooster_Gem, st.GetString("Speed_Booster") );
        db._ButtonInfos = new DialogBackground.ButtonInfo[] {
#if UNITY_WIN
		new DialogBackground.ButtonInfo( st.GetString("close"), DialogBackground.RESULT_BACK, true ),
        new DialogBackground.ButtonInfo( st.GetString("buy"), DialogBackground.RESULT_YES, true, 0.0f, DialogBackground.InfoIconType.TYPE_GEM, PriceTable.SpdBooster_Gem.ToString() ),                                                                
#else
        new DialogBackground.ButtonInfo( st.GetString("del_item"), DialogBackground.RESULT_NO, false ),
        new DialogBackground.ButtonInfo( st.GetString("use_item"), DialogBackground.RESULT_YES, true ),
#endif	
        };
        db._Callback = (sdb) =>
        {
            string result = sdb.Result;
            DialogBackground.DEFAULT_CALLBACK(sdb);
            if (result.Equals(DialogBackground.RESULT_YES))
            {
#if UNITY_WIN
				if (JDGameData.Gem < PriceTable.SpdBooster_Gem)
				{
					ErrorDialog.ShowNotEnoughGem();
					return;
				}

				StartCoroutine(processBuyItem(BaseItem.SPEED_BOOST_TYPE));	
#endif	
            }
        };
        db.Apply();
        db.Show(false);
    }

	// added 2014-10-10
	void onCheckSpeedButton()
    {
		if(_sdItemUseSpeedCheck.TileIndex == 0) {
			if(JDGameData.GetItemCount(BaseItem.SPEED_BOOST_TYPE) > 0) {
				_sdItemUseSpeedCheck.TileIndex = 1;
			}

		} else {
			_sdItemUseSpeedCheck.TileIndex = 0;
		}
    }


	IEnumerator processBuyItem(uint itemType)
	{
		if (_inTransaction) yield break;
		_inTransaction = true;
		RPCContext rpc = new RPCContext();

		TorchSpinner.Instance.ShowSpinner(true);

		yield return StartCoroutine(Network.Instance.RPC_BuyItemReq(rpc, itemType));

		TorchSpinner.Instance.ShowSpinner(false);

		_inTransaction = false;

		switch (rpc._errorCode)
        {
			case RPCContext.RPCError.OK:
				if (rpc._userErrorCode != 0)
				{
					ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
					yield break;
				}
				break;
			default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode))
					yield break;
				break;
		}

        var ans = Network.Instance.Deserialize<BuyItemAns>(rpc._ans);
        if (ans.errorCode != ErrorCode.ERR_None)
        {
            ErrorDialog.ShowCommonError(ans.errorCode);
            yield break;
        }
		/// added 2014-10-10
        if (ans.isGem) {
            JDGameData.Gem = ans.rest;
        } else {
            JDGameData.Gold = ans.rest;
        }

		JDGameData.AddSelCharItem(ans.itemInfo, false);

		switch(ans.itemInfo.itemType) {
		case (uint)BaseItem.EXP_BOOST_TYPE:
			_sdItemUseExpCheck.TileIndex = 1;
			break;
		case (uint)BaseItem.SPEED_BOOST_TYPE:
			_sdItemUseSpeedCheck.TileIndex = 1;
			break;
		}

		refreshPotionButtons();
		TopMenuController.UpdateStat();
	}
#endregion

    public static void ShowStartCrackDialogWithFriendInfo()
    {
		UIStackManager sm = UIStackManager.Instance;
		if (sm != null)
		{
			GameObject o = sm.ObjectByTag("UISTACK_STAGE");
			if (null == o)
				return;

			StageController c = o.GetComponent<StageController>();
			if (c != null)
			{
				c.showStartCrackDialog(JDConfig.Instance._levelIndex, false);
			}
		}
    }

	public static bool IsShow()
	{
		UIStackManager sm = UIStackManager.Instance;
		if (sm != null)
		{
			GameObject o = sm.ObjectByTag("UISTACK_STAGE");
			if (null != o)
				return true;
		}

		return false;
	}

#region IRoomHandler
    public void handleEnterRoomNoti(EnterRoomNoti noti)
    {
		if (_startDB == null)
			return;

		Network.PlayerContext pc = Network.Instance._roomContext.GetPlayer(noti.player.instanceInfo.objectId);

		TorchPCSimulatedController obj = Network.Instance.SpawnSimulatedPC(pc);
		TorchPCSimulatedController simPC = obj.GetComponent<TorchPCSimulatedController>();
		simPC.PlayNIdle();

		refreshInvitePanel();
	}
    
    public void handleLeaveRoomNoti(Network.PlayerContext pc, bool isHost)
    {
		if (!JDConfig.Instance.IsCrack())
			return;

		if (_startDB == null)
			return;

		if (isHost)
		{
			SceneManager.PlaceLocalPCForUI();
			clearStartDB();

			ErrorDialog.ShowCrackClosed();

			StartCoroutine(processLeaveCrackRoom());
		}
		else
		{
			refreshInvitePanel();
		}
	}

    public void handleReadyGameNoti(ReadyGameNoti noti)
    {
		if (!JDConfig.Instance.IsCrack())
			return;

		if (_startDB == null)
			return;

		Network.PlayerContext pc = Network.Instance._roomContext.GetPlayer(noti.objectId);
        if (pc == null)
            return;

		_startDB._ButtonInfos[1].Enabled = true;
		_startDB.Apply();
	}

    public void handleStartGameNoti(StartGameNoti noti)
	{

		if (!JDConfig.Instance.IsCrack())
			return;

		if (_startDB == null)
			return;

		if (!noti.success)
			return;

		if (noti.timer)
			return;

		for (int i = 0; i < noti.restItems.Count; ++i)
		{
			StartGameNoti.RestItem restItem = noti.restItems[i];
			if (restItem.csn == JDGameData.GetSelCharNo())
			{
				JDGameData.Energy = restItem.restEnergy;
				TopMenuController.UpdateStat();
				break;
			}
		}

		SceneManager.PlaceLocalPCForUI();
		clearStartDB();

		CampaignManager.Instance.Init();
		SceneManager.Instance.StartCoroutine(SceneManager.Instance.EnterGameSceneAsync());
	}

	public void RefreshWithPage(int pageIdx)
	{
		if (pageIdx == _currPage) return;

		if (pageIdx < 0 || pageIdx >= _stages.Length) return;

		_currPage = pageIdx;
		_stages[_currPage].SetVisible(true);

		StartCoroutine(processPageAnimation());
	}

	public bool IsCrackOpened()
	{
		foreach(var s in _stages)
		{
			foreach(var c in s.CrackPoints)
			{
				if(c.EndTime > TimeUtil.serverDateTime)
				{
					return true;
				}
			}
		}

		return false;
	}

    public void handleEndGameNoti(EndGameNoti noti) { }
    public void handleLoadSceneCompleteAns(LoadSceneCompleteAns ans) { }
    public void handleLoadSceneCompleteNoti(LoadSceneCompleteNoti noti) { }
    public void handlePingNoti(PingNoti noti) { }
#endregion

	public static void ShowStage(bool withAnim = true)
	{
		TopMenuController.PushBottomMenu<StageController>("Menu_Stage", "UISTACK_STAGE", withAnim ? (TopMenuController.BottomMenuModifier<StageController>)null : (ctrl) =>
		{
			ctrl._supressAnim = true;
		}, 450.0f);
	}
}
