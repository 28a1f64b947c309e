/*
 * Drives a character screen with two modes, chosen by _selectMode. Select mode fills up to five
 * slot widgets from saved character data and shows the selected character's model. Create mode
 * shows a cached preview model for the chosen class and handles the name check, creation and class
 * unlock. Every handler that changes mode sets _selectMode first and then calls refreshMode, which
 * rebuilds visibility, slots and animations. Modal dialogs are held in _tempDB. Server work runs
 * as coroutines that show a spinner, call an RPC, check transport and user error codes, then
 * deserialize the answer and update the local save data.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Content pushed on the UI stack; OnUIStackManagerBack decides what the back action does in each
/// mode.
/// </summary>
public class CharController : UIStackContent {
	/// <summary>
	/// A slot has three states: assigned (_data set), closed (empty and open for creation) or
	/// locked (empty and past the available slot count).
	/// </summary>
	[Serializable]
	public class CharSlot {
		public SpriteText NameValue;
		public SpriteText LevelClassValue;
		public AutoSimpleSprite ClassIcon;
		public AutoSimpleSprite BlankIcon;
		public GameObject Selected;
		public SpriteText DescValue;

		/// <summary>
		/// Null means the slot holds no character; Assigned is derived from this field alone.
		/// </summary>
		private obritia.Game.JDSaveData_v1.PerCharData _data;
		/// <summary>
		/// Only read when _data is null; Assign and MakeClosed both clear it.
		/// </summary>
		private bool locked;
		public obritia.Game.JDSaveData_v1.PerCharData Data {
			get { return _data; }
		}
		public bool Assigned {
			get { return _data != null; }
		}
		public bool Locked {
			get { return locked; }
		}

		/// <summary>
		/// Each state setter writes both fields and then calls Refresh, so the widgets always match
		/// the new state.
		/// </summary>
		public void Assign(obritia.Game.JDSaveData_v1.PerCharData data) {
			_data = data;
			locked = false;
			Refresh();
		}

		public void MakeClosed() {
			_data = null;
			locked = false;
			Refresh();
		}

		public void MakeLocked() {
			_data = null;
			locked = true;
			Refresh();
		}

		/// <summary>
		/// An empty slot shows BlankIcon tile 1 plus the "locked" text when locked, or tile 0 plus
		/// the "create" text when closed. A filled slot shows the name, level and class icon.
		/// LevelClassValue is never toggled here, only rewritten.
		/// </summary>
		public void Refresh() {
			if (_data == null) {
				Selected.SetActive(false);
				NameValue.gameObject.SetActive(false);
				ClassIcon.gameObject.SetActive(false);
				BlankIcon.gameObject.SetActive(true);
				DescValue.gameObject.SetActive(true);
				if (locked) {
					BlankIcon.TileIndex = 1;
					DescValue.Text = TorchStringTable.Instance.GetString("char_slot_locked");
				}
				else {
					BlankIcon.TileIndex = 0;
					DescValue.Text = TorchStringTable.Instance.GetString("char_slot_create");
				}
			}
			else {
				// Compared against the globally selected slot number, so a selection change needs
				// both the old and the new slot refreshed, as onCharSlot does.
				Selected.SetActive(PridaRix.JDGameData.GetSelectedSlotNo() == _data.slotNo);
				NameValue.gameObject.SetActive(true);
				ClassIcon.gameObject.SetActive(true);
				BlankIcon.gameObject.SetActive(false);
				DescValue.gameObject.SetActive(false);
				// The name uses the character's own language id, which may differ from the current
				// UI language (see onStartButton).
				NameValue.SetLangId(_data.langId);
				NameValue.Text = _data.name;
				LevelClassValue.Text = string.Format("Lv{0} {1}",
					_data.level, UIUtility.GetClassName(_data.classType));
				// Icon tiles start at 0 while classType is offset by one: classType 3 shows tile
				// 2.
				ClassIcon.TileIndex = (int)_data.classType - 1;
			}
		}
	}
	
	public EZScreenPlacement _anchorLeft;
	public EZScreenPlacement _anchorRight;
	/// <summary>
	/// refreshMode activates _selectVisibles in select mode and _createVisibles in create mode,
	/// never both.
	/// </summary>
	public GameObject[] _selectVisibles;
	public GameObject[] _createVisibles;

	/// <summary>
	/// Slot number N is stored at index N-1; onCharSlot and processDeleteChar index the array that
	/// way.
	/// </summary>
	public CharSlot[] _charSlots;
	public TileButtonHandler _charDeleteButton;
	public TileButtonHandler _charSelectButton;

	public GameObject _classButtonPanel;
	public GameObject[] _classButtonSelected;
	public SpriteText _classSavageLevel;
	public TileButtonHandler _prevClassButton;
	public TileButtonHandler _nextClassButton;
	public TileButtonHandler _selectClassButton;
	public GameObject _unlockPanel;
	public TileButtonHandler _unlockGoldButton;
	public SpriteText _unlockGoldPrice;
	public GameObject _unlockGoldLocked;
	public TileButtonHandler _unlockGemButton;
	public SpriteText _unlockGemPrice;

	public SpriteText _charDescTitle;
	public SpriteText _charDescValue;

	/// <summary>
	/// Show scales every transform in _aspectRatioResizees by camera aspect divided by this value.
	/// </summary>
	public float _defaultAspectRatio;
	public Transform[] _aspectRatioResizees;

	public SpriteTransitionHandler _selectInAnim;
	public SpriteTransitionHandler _selectOutAnim;
	public SpriteTransitionHandler _classInfoInAnim;
	public SpriteTransitionHandler _classInfoOutInAnim;
	public SpriteTransitionHandler _classInfoOutAnim;

	public GameObject _warningDialogContent;
	public SpriteText _wdDesc;
	public SpriteText _wdWarning;

	public GameObject _createDialogContent;
	public SpriteText _cdDesc;
	public UITextField _cdNameField;
	public UITextField _cdLevelField;
	public SpriteText _cdWarning;

	public GameObject _deleteDialogContent;
	public SpriteText _ddDesc;
	public SpriteText _ddCode;
	public UITextField _ddCodeField;
    public TileButtonHandler _earnGemButton;

	/// <summary>
	/// True shows the slot list; false shows class creation.
	/// </summary>
	private bool _selectMode = true;
	/// <summary>
	/// The slot that was selected when the screen opened; reset to 0 when that slot's character is
	/// deleted.
	/// </summary>
	private uint _lastCharSlot = 0;
	/// <summary>
	/// Set while a character-select request is running; slot clicks and further select requests
	/// return early while it is set.
	/// </summary>
	private bool _inSelectTransaction = false;
	private bool _inDeleteTransaction = false;
	/// <summary>
	/// The single dialog this screen has open. Delete and select handlers do nothing while it is
	/// set, and clearTempDB closes it.
	/// </summary>
	private DialogBackground _tempDB;

	/// <summary>
	/// 1-based slot the new character is created in; 0 means no empty slot was found.
	/// </summary>
	private uint _createCharSlot = 0;
	private TorchItemDef.CharClass _createClass = TorchItemDef.CharClass.Warrior;
	/// <summary>
	/// The background select animation plays once before the first create dialog;
	/// classChangeButtonImpl clears this flag so it replays after a class change.
	/// </summary>
	private bool _createCharAnimPlayed = false;
	private bool _inCreateTransaction = false;
	/// <summary>
	/// True only after the server has accepted the current name. Focusing the name field or
	/// reopening the dialog clears it.
	/// </summary>
	private bool _canCreate = false;
	/// <summary>
	/// Preview models cached per class at index class-1, built on demand by refreshCreateClassInfo
	/// and destroyed in OnDestroy.
	/// </summary>
	private Transform[] _charModels = new Transform[5];
	/// <summary>
	/// Unlock prices and level requirement for the previewed class; null when no unlock panel is
	/// shown, which makes both unlock handlers return.
	/// </summary>
	private obritia.Game.CharListAns.ClassUnlockInfo _unlockInfo;
	private bool _unlockLevelPass = false;
	/// <summary>
	/// Random code the user must retype to confirm a deletion.
	/// </summary>
	private string _passNo = string.Empty;

	/// <summary>
	/// Registers the focus callbacks that OnDestroy removes, and resets every slot to closed before
	/// Show fills the real states.
	/// </summary>
	void Awake() {
		_ddCodeField.AddFocusDelegate(onFocusCodeField);
		_cdNameField.AddFocusDelegate(onFocusNameField);
		// Caps the character count; checkValidName separately requires 4 to 12 bytes as counted by
		// StringUtil.countBytes.
		_cdNameField.maxLength = 12;

		JDConfig.Instance.SetMenuPhase(true, true);

		foreach (CharSlot slot in _charSlots) {
			slot.MakeClosed();
		}

		Show();
	}

    /// <summary>
    /// If the scene's default class is cc and still locked, this enters create mode for it in the
    /// first empty slot among 1 to 5 and returns true. It returns false when the class is not the
    /// default, is already unlocked, or all five slots are full.
    /// </summary>
    bool checkUnlockChar(TorchItemDef.CharClass cc)
    {
        if (SceneManager.Instance.DefaultCharClass == cc && !ClassUnlockManager.IsUnlockedClass(cc))
        {
            _createCharSlot = 0;
            // The scan covers slots 1 to 5 whatever AvailSlotNo is.
            for (uint i = 1; i <= 5; ++i)
            {
                if (PridaRix.JDGameData.GetCharData(i) == null)
                {
                    _createCharSlot = i;
                    break;
                }
            }
            if (_createCharSlot > 0)
            {
                _selectMode = false;
                _createClass = cc;
                refreshMode();
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Example: a camera aspect of 2.0 with a default of 1.5 scales x and y by about 1.333, while z
	/// stays 1.
	/// </summary>
	void Show() {
		float screenAspect = UIManager.instance.uiCameras[0].camera.aspect;
		float resizeRatio = screenAspect / _defaultAspectRatio;
		Vector3 scale = new Vector3(resizeRatio, resizeRatio, 1);
		foreach (Transform resizee in _aspectRatioResizees) {
			resizee.localScale = scale;
		}

		TorchStringTable st = TorchStringTable.Instance;
        _earnGemButton.Text = st.GetString("shop_earn_free_gem");

        // When the unlock path already entered create mode, showImpl's own mode choice is skipped.
        if (checkUnlockChar(TorchItemDef.CharClass.Savage))
            return;

        showImpl();
	}

    void showImpl()
    {
        // 캐릭터가 한명도 없으면 생성모드로 바로 들어간다
        if (PridaRix.JDGameData.GetCharCount() == 0)
        {
            _selectMode = false;
            _createCharSlot = 1;
        }
        else
        {
            // A saved selected slot with no class type loaded is selected again, so
            // refreshSelectClassInfo has a class to build a model for.
            _lastCharSlot = PridaRix.JDGameData.GetSelectedSlotNo();
            if (_lastCharSlot > 0 && PridaRix.JDGameData.GetSelCharClassType() == 0)
                PridaRix.JDGameData.SelectChar(_lastCharSlot);
        }

        refreshMode();
    }

	/// <summary>
	/// Removes the focus callbacks, the background object and every cached preview model created by
	/// this screen.
	/// </summary>
	void OnDestroy() {
		if (_ddCodeField != null) {
			_ddCodeField.RemoveFocusDelegate(onFocusCodeField);
		}
 		if (_cdNameField != null) {
			_cdNameField.RemoveFocusDelegate(onFocusNameField);
		}

		CharBackgroundController.DestoryBackgroundObj();
		foreach (Transform model in _charModels) {
			if (model != null) {
				Destroy(model.gameObject);
			}
		}
	}

	/// <summary>
	/// Parks a model far off at z -1000 instead of deactivating it, so the cached instance is
	/// reused later. Null entries are allowed because the cache fills on demand.
	/// </summary>
	static void hideLocalPC(Transform t) {
		if (t != null)
			t.position = new Vector3(0, 0, -1000);
	}

	/// <summary>
	/// Closes the dialog through DEFAULT_CALLBACK and clears the field so a new dialog can be
	/// opened.
	/// </summary>
	void clearTempDB() {
		if (_tempDB != null) {
			DialogBackground.DEFAULT_CALLBACK(_tempDB);
			_tempDB = null;
		}
	}

	void refreshMode() {
		foreach (GameObject go in _selectVisibles) {
			go.SetActive(_selectMode);
		}
		foreach (GameObject go in _createVisibles) {
			go.SetActive(!_selectMode);
		}

		clearTempDB();

		if (_selectMode) {
			// Slots past min(AvailSlotNo, 5) are locked. With AvailSlotNo 3, slots 1-3 are filled
			// or closed and slots 4-5 are locked.
			int availableSlotCount = (int)Mathf.Min(JDConfig.Instance.AvailSlotNo, 5);
			foreach (Transform model in _charModels) {
				hideLocalPC(model);
			}
			// Activated here so that create mode, which only plays it when it is active, can
			// animate the list out later.
			_selectOutAnim.gameObject.SetActive(true);
			for (int i = 0; i < _charSlots.Length; ++i) {
				CharSlot target = _charSlots[i];
				if (i < availableSlotCount) {
					obritia.Game.JDSaveData_v1.PerCharData data = PridaRix.JDGameData.GetCharData((uint)(i + 1));
					if (data == null) {
						target.MakeClosed();
					}
					else {
						target.Assign(data);
					}
				}
				else {
					target.MakeLocked();
				}
			}
			// Active only after create mode has run playClassInfoOut, so this out-animation plays
			// only when coming back from create mode.
			if (_classInfoOutAnim.gameObject.activeSelf) {
				_classInfoOutAnim.Play(0);
			}
			_selectInAnim.Play(0);

			// Delete is enabled only when a character is selected, and only then is its model set
			// up.
			bool charExist = PridaRix.JDGameData.GetSelectedCharData() != null;
			UIUtility.SetButtonEnabled(_charDeleteButton, charExist);
			if (charExist) {
				refreshSelectClassInfo();
			}
		}
		else {
			// Hides the selected character's model so that only the class preview stays visible.
			hideLocalPC(ObjectManager.Instance.GetLocalPC());
			if (_selectOutAnim.gameObject.activeSelf) {
				_selectOutAnim.Play(0);
			}
			refreshCreateClassInfo();
			StartCoroutine(playClassInfoOut());
		}
	}

	/// <summary>
	/// Class buttons stay hidden until the in-animation ends. Activating _classInfoOutAnim lets a
	/// later return to select mode play it.
	/// </summary>
	IEnumerator playClassInfoOut() {
		hideClassButtons();
		_classInfoOutAnim.gameObject.SetActive(true);
		yield return StartCoroutine(_classInfoInAnim.ProcessPlay());
		refreshClassButtons();
	}

	/// <summary>
	/// classType 0 leaves the labels unchanged. Otherwise the description key is built from the
	/// number: class 2 reads "char_class_desc_2".
	/// </summary>
	void refreshClassInfo(uint classType) {
		if (classType == 0) {
			return;
		}

		_charDescTitle.gameObject.SetActive(true);
		_charDescTitle.Text = UIUtility.GetClassName(classType);
		_charDescValue.gameObject.SetActive(true);
		_charDescValue.Text = TorchStringTable.Instance.GetString(
			string.Format("char_class_desc_{0}" , classType));
	}

	/// <summary>
	/// Builds the local PC for the selected class when none exists and gives it to the background
	/// controller. Passing 0 leaves the description labels as they were.
	/// </summary>
	void refreshSelectClassInfo() {
		uint classType = PridaRix.JDGameData.GetSelCharClassType();
		if (classType > 0) {
			Transform localPC = ObjectManager.Instance.GetLocalPC();
			if (localPC == null) {
				localPC = SceneManager.CreateLocalPC(classType);
			}
			CharBackgroundController.Instance.SetUpChar((TorchItemDef.CharClass)classType, localPC, false, true);
		}
		refreshClassInfo(0);
	}

	/// <summary>
	/// On first use for a class, this instantiates the race's local prefab, turns off its
	/// controller and AudioListener, and equips the default parts. It then caches the model and
	/// parks all the other models.
	/// </summary>
	void refreshCreateClassInfo() {
		int classIndex = ((int)_createClass - 1);
		Transform t = _charModels[classIndex];
		if (t == null) {
			t = GameObject.Instantiate(
				TorchRaceContext.Instance.GetRacePrefab((TorchRaceContext.eRaceID)_createClass).racePrefab_Local,
				Vector3.zero,
				Quaternion.identity)	as Transform;
			t.GetComponent<TorchPCLocalController>().enabled = false;
			// Unity expects one active AudioListener per scene, so the preview copy's listener is
			// turned off.
			t.GetComponent<AudioListener>().enabled = false;

			SceneManager.EquipAllParts(PridaRix.JDGameData.GetDefaultCharData(_createClass), t);

			_charModels[classIndex] = t;
		}
		foreach (Transform model in _charModels) {
			if (model != t) {
				hideLocalPC(model);
			}
		}
		CharBackgroundController.Instance.SetUpChar(_createClass, t, true, false);
		refreshClassInfo((uint)_createClass);
	}

	/// <summary>
	/// Ignores the press while a back action is already in progress.
	/// </summary>
	void onCloseButton() {
		if (UIStackManager.Instance.IsTriggerBack()) {
			return;
		}
		UIStackManager.Instance.TriggerBack();
	}

	/// <summary>
	/// Clicking the selected slot does nothing. Clicking a filled slot selects it, rebuilds the
	/// model and refreshes both affected slot widgets. Clicking a closed slot opens create mode.
	/// Clicking a locked slot does nothing.
	/// </summary>
	void onCharSlot(uint slotNo) {
		if (_inSelectTransaction) {
			return;
		}

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		uint prevSelSlotNo = PridaRix.JDGameData.GetSelectedSlotNo();
		if (slotNo == prevSelSlotNo) {
			return;
		}

		// slotNo 1 to 5 maps to index 0 to 4.
		CharSlot slot = _charSlots[slotNo - 1];
		if (slot.Assigned) {
			PridaRix.JDGameData.SelectChar(slotNo);

			// The old model is destroyed so that refreshSelectClassInfo creates one for the new
			// class.
			ObjectManager.Instance.DestroyLocalPC();
			if (prevSelSlotNo > 0) {
				_charSlots[prevSelSlotNo - 1].Refresh();
			}
			slot.Refresh();
			refreshSelectClassInfo();
		}
		else if (!slot.Locked) {
			// A new character always starts with Warrior preselected.
			_createCharSlot = slotNo;
			_selectMode = false;
			_createClass = TorchItemDef.CharClass.Warrior;
			refreshMode();
		}
	}

	/// <summary>
	/// Parameterless wrappers, one per slot button, each passing its slot number.
	/// </summary>
	void onCharSlot1() {
		onCharSlot(1);
	}

	void onCharSlot2() {
		onCharSlot(2);
	}

	void onCharSlot3() {
		onCharSlot(3);
	}

	void onCharSlot4() {
		onCharSlot(4);
	}

	void onCharSlot5() {
		onCharSlot(5);
	}

	/// <summary>
	/// First of two confirmation dialogs: a warning whose Yes leads to onWarningDialogCallback.
	/// </summary>
	void onDeleteButton() {
		if (_tempDB != null) {
			return;
		}

		TorchStringTable st = TorchStringTable.Instance;

		_wdDesc.Text = st.GetString("char_warning_desc");
		UIUtility.SetTextWithIconOnLeft(_wdWarning, st.GetString("char_warning_warning"));

		_tempDB = DialogBackground.CreateSquareDialogBackground();
		_tempDB._TitleText.Text = st.GetString("char_warning_title");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentWidth = 525.0f;
		_tempDB._ContentHeight = 240.0f;
		_tempDB._ContentRoot = _warningDialogContent;
		_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK),
			new DialogBackground.ButtonInfo(st.GetString("delete"), DialogBackground.RESULT_YES)
		};
		_tempDB._Callback = onWarningDialogCallback;
		_tempDB.Apply();
		_tempDB.Show(false);
	}

	void onWarningDialogCallback(DialogBackground db) {
		// The result is read before DEFAULT_CALLBACK runs, and _tempDB is cleared so the second
		// dialog can take its place.
		string result = db.Result;
		DialogBackground.DEFAULT_CALLBACK(db);
		_tempDB = null;

		if (result.Equals(DialogBackground.RESULT_YES)) {
			TorchStringTable st = TorchStringTable.Instance;

			// Unity's integer Random.Range excludes the maximum, so the code lies between 1000 and
			// 9998 and always has four digits.
			_passNo = UnityEngine.Random.Range(1000, 9999).ToString();
			_ddDesc.Text = st.GetString("char_delete_desc");
			_ddCode.Text = string.Format("- {0} -", _passNo);
            _ddCodeField.Text = string.Empty;

            _tempDB = DialogBackground.CreateSquareDialogBackground();
			_tempDB._TitleText.Text = st.GetString("char_delete_title");
			_tempDB._ContentText.Text = string.Empty;
			_tempDB._ContentRoot = _deleteDialogContent;
			_tempDB._ContentWidth = 525.0f;
			_tempDB._ContentHeight = 240.0f;
			_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK),
				new DialogBackground.ButtonInfo(st.GetString("delete"), DialogBackground.RESULT_YES),
			};
			// A wrong code shows a notice and returns without closing, so the user can try again.
			// A matching code starts the deletion, then closes the dialog.
			_tempDB._Callback = (DialogBackground idb) => {
				if (idb.Result.Equals(DialogBackground.RESULT_YES)) {
					if (!_ddCodeField.Text.Equals(_passNo)) {
						DialogBackground.ShowOKDialog("notice", "char_delete_fail");
						return;
					}

					StartCoroutine(processDeleteChar());
				}

				DialogBackground.DEFAULT_CALLBACK(idb);
				_tempDB = null;
			};
			_tempDB.Apply();
			_tempDB.Show(false);
		}
	}

	/// <summary>
	/// Focusing the code field empties it.
	/// </summary>
	void onFocusCodeField(UITextField field, bool gotFocus) {
		if (gotFocus) {
			field.Text = string.Empty;
		}
	}

	void onStartButton() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		obritia.Game.JDSaveData_v1.PerCharData charData = PridaRix.JDGameData.GetSelectedCharData();

		if (charData != null) {
			AudioManager.Instance.StopBackGroundMusic();
			GameObject amb = GameObject.FindGameObjectWithTag("ambientsound");
			if (amb != null) {
				Destroy(amb);
			}

			// If the name is not alphanumeric and was made under a different language than the
			// current UI, the user is asked to switch to that language before entering. Otherwise
			// the game is entered directly.
			if (!StringUtil.isAlphaNumeric(charData.name) && charData.langId != TorchStringTable.Instance.GetLangId()) {
				DialogBackground ddb = DialogBackground.ShowYesNoDialogSimple(
					TorchStringTable.Instance.GetString("notice"),
					string.Format(
						TorchStringTable.Instance.GetString("char_lang_change"),
						TorchStringTable.Instance.GetString(charData.langId.ToString())),
					(DialogBackground db) => {
						DialogBackground.DEFAULT_CALLBACK(db);
						if (db.Result == DialogBackground.RESULT_YES) {
							StartCoroutine(processChangeLangAndCharSelect(
								(obritia.Common.Lang)charData.langId, charData.charNo));
						}
					});
			}
			else {
				StartCoroutine(processCharSelect(charData.charNo));
			}
		}
		else {
			// No selected character: delete is disabled and the user is told to create one first.
			UIUtility.SetButtonEnabled(_charDeleteButton, false);
			DialogBackground.ShowOKDialog("notice", "char_create_hero_first");
		}
	}

	/// <summary>
	/// Rebuilds the string table for the character's language and then the item prefix table, then
	/// runs the normal select flow.
	/// </summary>
	IEnumerator processChangeLangAndCharSelect(obritia.Common.Lang langId, uint charNo) {
		if (_inSelectTransaction) {
			yield break;
		}
		_inSelectTransaction = true;

		TorchSpinner.Instance.ShowSpinner();
			yield return StartCoroutine(
				TorchStringTable.Instance.processBuildLookUpTable(langId));
		TorchSpinner.Instance.ShowSpinner(false);

		// Cleared before processCharSelect, which checks this flag and sets it itself.
		_inSelectTransaction = false;

		ItemPrefixTable.Instance.RebuildTable();
		yield return StartCoroutine(processCharSelect(charNo));
	}

	void hideClassButtons() {
		_selectClassButton.gameObject.SetActive(false);
		_classButtonPanel.SetActive(false);
		_unlockPanel.SetActive(false);
	}

	/// <summary>
	/// The gold option needs some existing character within the available slots at or above
	/// levelByGoldUnlock. With a requirement of 30 and characters at levels 12 and 31, gold is
	/// enabled. The gem option is always enabled.
	/// </summary>
	void setupUnlockPanel(obritia.Game.CharListAns.ClassUnlockInfo info) {
		float availableSlotCount = Mathf.Min(JDConfig.Instance.AvailSlotNo, 5);

		_unlockInfo = info;
		_unlockLevelPass = false;

		_unlockPanel.SetActive(true);
		_selectClassButton.gameObject.SetActive(false);

		for (uint i = 1; i <= availableSlotCount; ++i) {
			obritia.Game.JDSaveData_v1.PerCharData data = PridaRix.JDGameData.GetCharData(i);
			if (data == null) {
				continue;
			}
			if (data.level >= info.levelByGoldUnlock) {
				_unlockLevelPass = true;
				break;
			}
		}

		TorchStringTable st = TorchStringTable.Instance;

		string tileName = st.GetString("Char_Recruit");

		if (_unlockLevelPass) {
			_unlockGoldButton.Text = tileName;
			_unlockGoldLocked.SetActive(false);
			UIUtility.SetButtonEnabled(_unlockGoldButton, true);
		}
		else {
			// The locked label adds the required level, formatted with the "level_f" string.
			_unlockGoldButton.Text = string.Format("{0}({1})",
				tileName, string.Format(st.GetString("level_f"), info.levelByGoldUnlock));
			_unlockGoldLocked.SetActive(true);
			UIUtility.SetButtonEnabled(_unlockGoldButton, false);
		}
		UIUtility.SetButtonEnabled(_unlockGemButton, true);

		UIUtility.SetTextWithIconOnLeft(_unlockGoldPrice, info.goldPrice);
		_unlockGemButton.Text = tileName;
		UIUtility.SetTextWithIconOnLeft(_unlockGemPrice, info.gemPrice);
	}

	/// <summary>
	/// Clears the unlock state and shows the select button in place of the unlock panel.
	/// </summary>
	void hideUnlockPanel() {
		_unlockInfo = null;
		_unlockLevelPass = false;

		_unlockPanel.SetActive(false);
		_selectClassButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Only Savage can show the unlock panel; every other class gets the select button. The class
	/// picker appears only when the scene forces no default class, and it highlights index class-1.
	/// </summary>
	void refreshClassButtons() {
		TorchItemDef.CharClass defChar = SceneManager.Instance.DefaultCharClass;
		bool unlockPanelActive = false;
		switch (_createClass) {
		case TorchItemDef.CharClass.Savage:
			unlockPanelActive = !ClassUnlockManager.IsUnlockedClass(_createClass);
			if (unlockPanelActive) {
				setupUnlockPanel(ClassUnlockManager.GetClassUnlockInfo(_createClass));
			}
			else {
				hideUnlockPanel();
			}
			break;
		default:
			hideUnlockPanel();
			break;
		}

		if (defChar == TorchItemDef.CharClass.Unknown) {
			_classButtonPanel.SetActive(true);
			for (int i = 0; i < _classButtonSelected.Length; ++i) {
				_classButtonSelected[i].SetActive((int)_createClass - 1 == i);
			}

            _classSavageLevel.Text = TorchStringTable.Instance.GetString("char_select_jump_30");
        }
		else {
			_classButtonPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Checks the balance, then disables the button before the request; processUnlockClass enables
	/// both unlock buttons again.
	/// </summary>
	void onUnlockGoldButton() {
		if (!_unlockGoldButton.controlIsEnabled || _unlockInfo == null) {
			return;
		}

		if (ClassUnlockManager.Gold < _unlockInfo.goldPrice) {
			ErrorDialog.ShowNotEnoughGold();
			return;
		}

		UIUtility.SetButtonEnabled(_unlockGoldButton, false);

		StartCoroutine(processUnlockClass(_createClass, false));
	}

	/// <summary>
	/// A gem purchase needs one more confirmation. Cancelling enables the gem button again, and Yes
	/// starts the purchase.
	/// </summary>
	void onUnlockGemButton() {
		if (!_unlockGemButton.controlIsEnabled || _unlockInfo == null) {
			return;
		}

		if (ClassUnlockManager.Gem < _unlockInfo.gemPrice) {
			ErrorDialog.ShowNotEnoughGem();
			return;
		}

		UIUtility.SetButtonEnabled(_unlockGemButton, false);

		TorchStringTable st = TorchStringTable.Instance;
		DialogBackground db = DialogBackground.CreateClassicDialogBackground();
		db._TitleText.Text = st.GetString("Char_Recruit_popup_title");
		db._ContentText.Text = string.Format(st.GetString("Char_Recruit_popup_desc"), _unlockInfo.gemPrice);
		db._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK),
			new DialogBackground.ButtonInfo(st.GetString("Char_Recruit"), DialogBackground.RESULT_YES,
				true, 0, DialogBackground.InfoIconType.TYPE_GEM, _unlockInfo.gemPrice.ToString())
		};
		db._Callback = (DialogBackground sdb) => {
			string result = sdb.Result;
			DialogBackground.DEFAULT_CALLBACK(sdb);

			if (result.Equals(DialogBackground.RESULT_YES)) {
				StartCoroutine(processUnlockClass(_createClass, true));
			}
			else {
				UIUtility.SetButtonEnabled(_unlockGemButton, true);
			}
		};
		db.Apply();
		db.Show(false);
	}

	/// <summary>
	/// Buys the class on the server. On success it stores the remaining gold or gem balance, marks
	/// the class unlocked and updates the slot count. It then looks for an empty slot, so creation
	/// can continue with the bought class.
	/// </summary>
	IEnumerator processUnlockClass(TorchItemDef.CharClass charClass, bool useGem) {
		_inCreateTransaction = true;

		TorchSpinner.Instance.ShowSpinner();
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(
			Network.Instance.RPC_BuyClassReq(rpc, (uint)charClass, useGem));
		TorchSpinner.Instance.ShowSpinner(false);

		_inCreateTransaction = false;
		// Both buttons are enabled again before the error checks, so they stay usable after a
		// failed purchase.
		UIUtility.SetButtonEnabled(_unlockGoldButton, true);
		UIUtility.SetButtonEnabled(_unlockGemButton, true);

		// A user error on a good transport shows its dialog and stops. Any other transport error
		// stops only when CheckDefaultError reports it handled; otherwise the answer is still
		// read.
		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0) {
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		default:
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) {
				yield break;
			}
			break;
		}

		obritia.Game.BuyClassAns ans = Network.Instance.Deserialize<obritia.Game.BuyClassAns>(rpc._ans);

		if (ans.errorCode != 0) {
			ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)ans.errorCode);
			yield break;
		}

		if (useGem) {
			PridaRix.JDGameData.Gem = ans.rest;
		}
		else {
			PridaRix.JDGameData.Gold = ans.rest;
		}

		ClassUnlockManager.UpdateUnlockItem(ans.unlockItemType);
		// Example: a base of 3 and 1 added gives AvailSlotNo 4.
		JDConfig.Instance.AvailSlotNo = ans.baseSlotCount + ans.addSlotCount;

		uint availableSlotCount = (uint)Mathf.Min(JDConfig.Instance.AvailSlotNo, 5);

		_createCharSlot = 0;
		for (uint i = availableSlotCount; i >= 0; --i) {
			if (PridaRix.JDGameData.GetCharData(i) == null) {
				_createCharSlot = i;
				break;
			}
		}

		// With no empty slot, the normal flow runs again through showImpl.
		if (_createCharSlot == 0) {
			showImpl();
		}
		else {
			_selectMode = false;
			_createClass = charClass;
			// refreshClassButtons now sees the class as unlocked and swaps the unlock panel for
			// the select button.
			refreshClassButtons();
		}
	}

	#region create char modal

	/// <summary>
	/// The dialog coroutine is started by name because Unity's StopCoroutine(string) can only stop
	/// coroutines started with a string. This restarts it cleanly if it is already waiting on the
	/// animation.
	/// </summary>
	void onSelectButton() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		if (_tempDB != null) {
			return;
		}
		StopCoroutine("processShowCreateDialog");
		_selectClassButton.gameObject.SetActive(false);
		StartCoroutine("processShowCreateDialog");
	}

	/// <summary>
	/// A negative count from countBytes means disallowed characters. Otherwise 4 to 12 bytes pass:
	/// 3 bytes shows the count error.
	/// </summary>
	bool checkValidName() {
		int byteCount = StringUtil.countBytes(_cdNameField.Text);
		if (byteCount < 0) {
			_cdWarning.gameObject.SetActive(true);
			UIUtility.SetTextWithIconOnLeft(_cdWarning,
				TorchStringTable.Instance.GetString("char_name_special_char_error"));
			return false;
		}
		if (byteCount < 4 || byteCount > 12) {
			_cdWarning.gameObject.SetActive(true);
			UIUtility.SetTextWithIconOnLeft(_cdWarning,
				TorchStringTable.Instance.GetString("char_name_count_error"));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Empty text is ignored and the placeholder text is rejected. The local byte check runs before
	/// the server duplicate check.
	/// </summary>
	void onCheckDupButton() {
		if (_cdNameField.Text.Length == 0) {
			return;
		}

		if (_cdNameField.Text == TorchStringTable.Instance.GetString("input_char_name")) {
			_cdWarning.gameObject.SetActive(true);
			_cdWarning.SetColor(Color.red);
			_cdWarning.Text = TorchStringTable.Instance.GetString("E_INVALID_NAME");
			return;
		}

		if (!checkValidName()) {
			return;
		}

		StartCoroutine("processCheckDupName");
	}

	/// <summary>
	/// Gaining focus clears the text, the warning and any earlier approval. Losing focus runs the
	/// name check.
	/// </summary>
	void onFocusNameField(UITextField field, bool gotFocus) {
		if (gotFocus) {
			field.Text = string.Empty;
			_cdWarning.gameObject.SetActive(false);
			_canCreate = false;
		}
		else {
			onCheckDupButton();
		}
	}

	/// <summary>
	/// _canCreate is reset before the branches, so only an E_OK answer allows creation. A duplicate
	/// name or an invalid name shows a red warning; other errors open a dialog.
	/// </summary>
	IEnumerator processCheckDupName() {
		_inCreateTransaction = true;

		TorchSpinner.Instance.ShowSpinner();
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(
			Network.Instance.RPC_CharNameCheckReq(rpc, _cdNameField.Text));
		TorchSpinner.Instance.ShowSpinner(false);

		_inCreateTransaction = false;

		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0) {
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		default:
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) {
				yield break;
			}
			break;
		}

		TorchStringTable st = TorchStringTable.Instance;
		obritia.Game.CreateCharAns ans = Network.Instance.Deserialize<obritia.Game.CreateCharAns>(rpc._ans);
		_canCreate = false;
		if (ans.errorCode == obritia.Common.ErrorCode.E_OK) {
			_cdWarning.SetColor(Color.green);
			_cdWarning.Text = st.GetString("char_create_avail_name");
			_cdWarning.gameObject.SetActive(true);
			_canCreate = true;
		}
		else if (ans.errorCode == obritia.Common.ErrorCode.E_CHAR_NAME_DUPLICATED) {
			_cdWarning.SetColor(Color.red);
			_cdWarning.Text = st.GetString("char_create_warning");
			_cdWarning.gameObject.SetActive(true);
		}
		else if (ans.errorCode == obritia.Common.ErrorCode.E_INVALID_NAME) {
			_cdWarning.SetColor(Color.red);
			_cdWarning.Text = st.GetString(ans.errorCode.ToString());
			_cdWarning.gameObject.SetActive(true);
		}
		else {
			ErrorDialog.ShowCommonError(ans.errorCode);
		}
		yield break;
	}

	/// <summary>
	/// On the first open after a class choice, this plays the background animation and waits its
	/// length plus 0.5 seconds. It then resets the dialog fields and opens the create dialog.
	/// </summary>
	IEnumerator processShowCreateDialog() {
		if (!_createCharAnimPlayed) {
			CharBackgroundController ctrl = CharBackgroundController.Instance;
			float animDur = ctrl.GetCharSelectAnimDuration();
			ctrl.PlayCharSelectAnim();
			_createCharAnimPlayed = true;
			if (animDur > 0) {
				yield return new WaitForSeconds(animDur + 0.5f);
			}
		}

		_canCreate = false;
		TorchStringTable st = TorchStringTable.Instance;
		_cdDesc.Text = st.GetString("char_create_desc");
		_cdWarning.gameObject.SetActive(false);
		// The placeholder is set as real text; onCheckDupButton rejects it if it is submitted.
		_cdNameField.Text = st.GetString("input_char_name");
		_cdLevelField.gameObject.SetActive(false);
		_cdWarning.Text = st.GetString("char_create_warning");

		_tempDB = DialogBackground.CreateSquareDialogBackground();
		_tempDB._TitleText.Text = st.GetString("char_create_title");
		_tempDB._ContentText.Text = string.Empty;
		_tempDB._ContentRoot = _createDialogContent;
		_tempDB._ContentWidth = 500.0f;
		_tempDB._ContentHeight = 240.0f;
		_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(st.GetString("cancel"), DialogBackground.RESULT_BACK),
			new DialogBackground.ButtonInfo(st.GetString("create"), DialogBackground.RESULT_YES)
		};
		_tempDB._Callback = onCreateDialogCallback;
		_tempDB.Apply();
		_tempDB.Show(false);
		yield break;
	}

	/// <summary>
	/// Yes without an approved name shows an error and leaves the dialog open. Yes with a valid
	/// name starts creation unless one is already running, and createDialogDone closes the dialog
	/// on the server answer. Cancel closes the dialog and shows the select button again.
	/// </summary>
	void onCreateDialogCallback(DialogBackground db) {
		if (db.Result.Equals(DialogBackground.RESULT_YES)) {
			if (!_canCreate) {
				ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.E_INVALID_NAME);
				return;
			}
			if (!checkValidName()) {
				return;
			}

			if (!_inCreateTransaction) {
				StartCoroutine(processCreateChar());
			}
		}
		else {
			_selectClassButton.gameObject.SetActive(true);
			DialogBackground.DEFAULT_CALLBACK(db);
			_tempDB = null;
		}
	}

	/// <summary>
	/// Cancels a pending create dialog and closes any open one, then swaps the preview model during
	/// the out-in animation. The buttons are shown again only once the animation ends.
	/// </summary>
	private IEnumerator classChangeButtonImpl() {
		StopCoroutine("processShowCreateDialog");
		clearTempDB();

		_createCharAnimPlayed = false;

		hideClassButtons();
		refreshCreateClassInfo();
		yield return StartCoroutine(_classInfoOutInAnim.ProcessPlay());
		refreshClassButtons();
	}

	void onCharSelectImpl(TorchItemDef.CharClass cc) {
		// Choosing the class already shown does nothing.
		if (_createClass == cc) {
			return;
		}

		_createClass = cc;

		StartCoroutine(classChangeButtonImpl());
	}

	/// <summary>
	/// One handler per class button, mapping the button to its class.
	/// </summary>
	void onCharSelect0() {
		onCharSelectImpl(TorchItemDef.CharClass.Warrior);
	}

	void onCharSelect1() {
		onCharSelectImpl(TorchItemDef.CharClass.Kunoichi);
	}

	void onCharSelect2() {
		onCharSelectImpl(TorchItemDef.CharClass.DevilHunter);
	}

	void onCharSelect3() {
		onCharSelectImpl(TorchItemDef.CharClass.Shaman);
	}

	void onCharSelect4() {
		onCharSelectImpl(TorchItemDef.CharClass.Savage);
	}

	/// <summary>
	/// Selects the character on the server and loads its info and icon assets. It then initializes
	/// or switches the comm client, restores tutorial progress if needed, and enters the village.
	/// Any failure shows an error and stays on this screen.
	/// </summary>
	IEnumerator processCharSelect(uint charNo) {
		if (_inSelectTransaction) {
			yield break;
		}
		_inSelectTransaction = true;

		TorchSpinner.Instance.ShowSpinner();
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(
			Network.Instance.RPC_CharSelectReq(rpc, charNo));
		TorchSpinner.Instance.ShowSpinner(false);

		_inSelectTransaction = false;

		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0) {
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		default:
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) {
				yield break;
			}
			break;
		}

		{
			obritia.Game.CharSelectAns ans = Network.Instance.Deserialize<obritia.Game.CharSelectAns>(rpc._ans);

			// When SetCharInfo rejects the answer, the answer's own error code is shown.
			if (!AccountManager.Instance.SetCharInfo(ans)) {
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
		}

		AssetBundleManager.Instance.UnloadAllIconAssets();
		yield return StartCoroutine(
			AssetBundleManager.Instance.LoadIconAssets(
				(TorchRaceContext.eRaceID)PridaRix.JDGameData.GetSelCharClassType()
		));

		// The first selection initializes the client; later selections call ChangeChar.
		if (!CommClient.Instance.IsInited()) {
			CommClient.Instance.Init();
		}
		else {
			CommClient.Instance.ChangeChar();
		}

		TutorialManager.Instance.LoadTutorialData();
		// Tutorial progress is fetched only while some tutorial is not yet cleared.
		if (!TutorialManager.Instance.AllCleared()) {
			_inSelectTransaction = true;

			TorchSpinner.Instance.ShowSpinner();
			rpc = new RPCContext();
			yield return StartCoroutine(
				Network.Instance.RPC_TutorialInfoReq(rpc));
			TorchSpinner.Instance.ShowSpinner(false);

			_inSelectTransaction = false;

			switch (rpc._errorCode) {
			case RPCContext.RPCError.OK:
				if (rpc._userErrorCode != 0) {
					ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
					yield break;
				}
				break;
			default:
				if (ErrorDialog.CheckDefaultError(rpc._errorCode)) {
					yield break;
				}
				break;
			}

			obritia.Game.TutorialInfoAns ans = Network.Instance.Deserialize<obritia.Game.TutorialInfoAns>(rpc._ans);

			if (ans.errorCode == obritia.Common.ErrorCode.E_OK) {
				TutorialManager.Instance.RestoreTutorialSavePoint(ans.tutorialInfos);
			}
			else {
				ErrorDialog.ShowCommonError(ans.errorCode);
				yield break;
			}
		}

		SceneManager sm = SceneManager.Instance;
		// Started on SceneManager, so Unity ties the coroutine to that component and not to this
		// screen.
		yield return sm.StartCoroutine(sm.GoToVillage(null, null, true));
	}

	/// <summary>
	/// The selected character is captured before the request and its number, name and slot are
	/// sent. After server and local deletion, the lowest remaining slot becomes selected; with none
	/// left, the screen switches to create mode in slot 1.
	/// </summary>
	IEnumerator processDeleteChar() {
		obritia.Game.JDSaveData_v1.PerCharData selectedCharData = PridaRix.JDGameData.GetSelectedCharData();

		_inDeleteTransaction = true;

		TorchSpinner.Instance.ShowSpinner();
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(
			Network.Instance.RPC_CharDeleteReq(rpc,
				selectedCharData.charNo,
				selectedCharData.name,
				selectedCharData.slotNo
		));
		TorchSpinner.Instance.ShowSpinner(false);
		_inDeleteTransaction = false;

		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0) {
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		default:
			if (ErrorDialog.CheckDefaultError(rpc._errorCode)) {
				yield break;
			}
			break;
		}

		obritia.Game.DeleteCharAns ans = Network.Instance.Deserialize<obritia.Game.DeleteCharAns>(rpc._ans);

		if (ans.errorCode != obritia.Common.ErrorCode.E_OK) {
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		obritia.Game.JDSaveData_v1.PerCharData charData = PridaRix.JDGameData.DeleteChar(selectedCharData.slotNo);

		float availableSlotCount = Mathf.Min(JDConfig.Instance.AvailSlotNo, 5);

		// If the local delete returns null, the UI is not refreshed and nothing is flushed.
		if (charData == null) {
			yield break;
		}

		// NOTE: after delete operation, _lastCharSlot must be reseted if delete slot was _lastCharSlot.
		if (selectedCharData.slotNo == _lastCharSlot) {
			_lastCharSlot = 0;
		}

		ObjectManager.Instance.DestroyLocalPC();

		charData = null;
		// Example: with slots 1 and 3 filled, deleting slot 1 selects slot 3.
		for (uint i = 1; i <= availableSlotCount; ++i) {
			charData = PridaRix.JDGameData.GetCharData(i);
			if (charData != null) {
				break;
			}
		}

		if (charData == null) {
			PridaRix.JDGameData.SaveSlotNo(0);
			_createCharSlot = 1;
			_selectMode = false;
			refreshMode();
		}
		else {
			PridaRix.JDGameData.SaveSlotNo(charData.slotNo);
			PridaRix.JDGameData.SelectChar(charData.slotNo);
			// Only the deleted slot and the newly selected slot are redrawn.
			_charSlots[selectedCharData.slotNo - 1].MakeClosed();
			_charSlots[charData.slotNo - 1].Assign(charData);
			_lastCharSlot = PridaRix.JDGameData.GetSelectedSlotNo();
			refreshSelectClassInfo();
		}
		

		PridaRix.JDGameData.Flush();
	}

	/// <summary>
	/// Closes the create dialog and shows the character select button again.
	/// </summary>
	void createDialogDone() {
		clearTempDB();
		_charSelectButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Creates a level 1 character whose starting experience is the table's minimum for that level.
	/// Socket and timeout failures close the dialog with an error. Name errors keep it open with a
	/// warning.
	/// </summary>
	IEnumerator processCreateChar() {
		uint minExp = 0;
		uint maxExp = 0;
		uint level = 1;
		PridaRix.JDLevelUpTable.GetExp(level, ref minExp, ref maxExp);

		_inCreateTransaction = true;

		TorchSpinner.Instance.ShowSpinner();
		RPCContext rpc = new RPCContext();
		yield return StartCoroutine(
			Network.Instance.RPC_CharCreateReq(rpc,
				_cdNameField.Text,
				(uint)_createClass,
				_createCharSlot,
				level,
				minExp
		));
		TorchSpinner.Instance.ShowSpinner(false);

		_inCreateTransaction = false;

		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != 0) {
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
		case RPCContext.RPCError.SOCKET_ERROR:
			createDialogDone();
			ErrorDialog.ShowConnectionFailed();
			yield break;
		case RPCContext.RPCError.TIMEOUT:
			createDialogDone();
			ErrorDialog.ShowRequestFailed();
			yield break;
		}

		obritia.Game.CreateCharAns ans = Network.Instance.Deserialize<obritia.Game.CreateCharAns>(rpc._ans);

		// Name errors show their error-named string and leave the dialog open for a new name; E_OK
		// closes it, and any other error closes it and shows a dialog.
		switch (ans.errorCode) {
		case obritia.Common.ErrorCode.E_CHAR_NAME_DUPLICATED:
		case obritia.Common.ErrorCode.E_INVALID_NAME:
			_cdWarning.gameObject.SetActive(true);
			UIUtility.SetTextWithIconOnLeft(_cdWarning,
				TorchStringTable.Instance.GetString(ans.errorCode.ToString()));
			yield break;
		case obritia.Common.ErrorCode.E_OK:
			createDialogDone();
			break;
		default:
			createDialogDone();
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}

		obritia.Common.CharBriefInfo charInfo = ans.info;
		PridaRix.JDGameData.CreateChar(
			charInfo.slotNo,
			(TorchItemDef.CharClass)charInfo.classType,
			charInfo.name,
			charInfo.langId,
			charInfo.csn,
			ans.invenSize);

		PridaRix.JDGameData.SelectChar(charInfo.slotNo);
		// The item list is emptied before the server's equipped items are added, so it holds
		// exactly those items.
		PridaRix.JDGameData.GetSelectedCharData().items.Clear();

		foreach (obritia.Common.ItemInfo itemInfo in charInfo.euipqedItems) {
			PridaRix.JDGameData.AddSelCharItem(itemInfo, true);
		}
		PridaRix.JDGameData.Exp = ans.exp;
		PridaRix.JDGameData.Flush();

		// The old model is removed so that select mode builds the new character's model.
		ObjectManager.Instance.DestroyLocalPC();

		_selectMode = true;
		refreshMode();

		yield break;
	}

    void onButtonEarnGem()
    {
        Hive.Instance.ShowOfferwall();
    }
	#endregion

	/// <summary>
	/// In create mode with a class forced by the scene, back enters the game with the selected
	/// character, creating its model if it is missing. Without a forced class, back returns to the
	/// list. In select mode it offers to quit. It always returns true.
	/// </summary>
	public override bool OnUIStackManagerBack() {
		if (!_selectMode) {
			if (SceneManager.Instance.DefaultCharClass != TorchItemDef.CharClass.Unknown) {
				if (null == ObjectManager.Instance.GetLocalPC() &&
					PridaRix.JDGameData.GetSelCharClassType() != 0) {
					SceneManager.CreateLocalPC(PridaRix.JDGameData.GetSelCharClassType());
				}
				onStartButton();
				return true;
			}

			_selectMode = true;
			refreshMode();
		}
		else {
			ErrorDialog.ShowQuitDialog();
		}
		return true;
	}
}
